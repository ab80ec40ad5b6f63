/*
 * Represents one order as the server returns it and as a row of the local OrderWater table stores
 * it. OrderWaterRepository derives the column names and SQL types from these properties by
 * reflection. The table is created only when it is absent, so a property added later has no column
 * in an existing database file.
 */
namespace MelreRo.FenneVex.Domain.Model
{
    /// <summary>
    /// 一条订单流水；时间为 Unix 秒，null 表示未知
    /// </summary>
    public class OrderItem
    {
        /// <summary>
        /// Primary key of the local table and the conflict target of the upsert.
        /// </summary>
        public string OrderId { get; set; }
        public int? AddTime { get; set; }
        public string Buyer_Account { get; set; }
        public string Company { get; set; }
        public string NickName { get; set; }
        public string ShopName { get; set; }
        /// <summary>
        /// Holds either a pay type's value or its name; AddRow maps either form to the value.
        /// </summary>
        public string Payment { get; set; }
        public int? PayType { get; set; }
        public int? PayStatus { get; set; }
        public int? PayTime { get; set; }
        public float? PayMoney { get; set; }
        public float? Pri_Paymoney { get; set; }
        public float? CouponDiscount { get; set; }
        public float? StoreDiscount { get; set; }
        public string Dis_Name { get; set; }
        public float? TotalMoney { get; set; }
        public int? Is_Refund { get; set; }
        public float? RefundMoney { get; set; }
        public int? RefundTime { get; set; }
        public string Reason { get; set; }
        public string Remarks { get; set; }
        public string TradeNo { get; set; }
        /// <summary>
        /// SuNum through CancelMoney are totals that SummaryPrint sums over a list.
        /// </summary>
        public int? SuNum { get; set; }
        public float? SuMoney { get; set; }
        public int? RefundNum { get; set; }
        public int? CancelNum { get; set; }
        public float? CancelMoney { get; set; }
    }
}
