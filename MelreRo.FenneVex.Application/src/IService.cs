/*
 * Splits CashService's public surface into two contracts: one for server queries, cancelling and
 * voucher printing, and one for syncing, local records and summary printing. CashPlugInFrm stores
 * one CashService in a field of each type, so the class implements both.
 */
using System.Collections.Generic;
using System.Drawing;

using MelreRo.FenneVex.Domain.Entity;
using MelreRo.FenneVex.Domain.Enum;
using MelreRo.FenneVex.Domain.Model;

namespace MelreRo.FenneVex.Application
{
    /// <summary>
    /// 应用层服务的标记接口
    /// </summary>
    public interface IService
    {
    }

    /// <summary>
    /// 收银：订单查询、撤销
    /// </summary>
    public interface ICashService
    {
        ResultModel<OrderItem> GetOrderDetail(string orderId, PayTypeEnum payType);
        ResultModel<OrderStatus> CancelOrder(string orderId, PayTypeEnum payType);
        /// <summary>
        /// Default values bind to the static type, so calls made through this interface use its
        /// default of true.
        /// </summary>
        void PrintVoucher(OrderItem orderItem, PrintTypeEnum printType, Dictionary<string, Image> formartDic, bool isReprint = true);
        void PrintTitle(OrderItem orderItem, PrintTypeEnum printType, Dictionary<string, Image> formartDic);
    }

    /// <summary>
    /// 收银流水：同步、本地读写
    /// </summary>
    public interface ICashWaterService
    {
        /// <summary>
        /// QueryClick passes 0, 0 and the two picker times, and reads the message back through the
        /// out parameter.
        /// </summary>
        void SyncData(out string resultMsg, int limit = 0, int start = 0, string startTime = "", string endTime = "");
        OrderItem GetOrderItemByOrderId(string orderId);
        OrderItem GetOrderItemByOrderIdFromServer(string orderId);
        void UpdateOrderWaterItem(OrderItem orderItem);
        void AddOrderWaterItem(OrderItem orderItem);
        /// <summary>
        /// Both times are text in "yyyy-MM-dd HH:mm:ss" form, parsed with DateTime.Parse.
        /// </summary>
        List<OrderItem> GetOrderWaterList(string startTime, string endTime);
        void SummaryPrint(List<OrderItem> summarymodel, string startTime, string endTime);
    }
}
