/*
 * Filled from the Data of a successful order.cancel reply; any field missing from the JSON stays
 * null.
 */
namespace MelreRo.FenneVex.Domain.Entity
{
    /// <summary>
    /// 撤销后服务端返回的订单状态
    /// </summary>
    public class OrderStatus
    {
        public string OrderId { get; set; }
        public int? Is_Refund { get; set; }
        public float? RefundMoney { get; set; }
        public float? Pri_PayMoney { get; set; }
        public int? RefundTime { get; set; }
    }
}
