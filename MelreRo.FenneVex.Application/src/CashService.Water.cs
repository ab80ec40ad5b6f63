/*
 * Forms the data side of CashService. Server calls go through OrderRepository with the Key and
 * SecretKey from ProgramConfig, and ToResult turns each ResponseModel into a ResultModel. Local
 * reads and writes go through OrderWaterRepository. Each instance creates its own pair of
 * repositories in the constructor.
 */
using System;
using System.Collections.Generic;

using MelreRo.FenneVex.Common;
using MelreRo.FenneVex.Domain;
using MelreRo.FenneVex.Domain.Const;
using MelreRo.FenneVex.Domain.Entity;
using MelreRo.FenneVex.Domain.Enum;
using MelreRo.FenneVex.Domain.Model;
using MelreRo.FenneVex.Infrastructure;

namespace MelreRo.FenneVex.Application
{
    public partial class CashService
    {
        /// <summary>
        /// 所有实例共用的同步锁
        /// </summary>
        private static readonly object SyncDatalock = new object();

        /// <summary>
        /// Keys are payment values, and the default comparer is case-sensitive, so "wxpay" maps to
        /// a name but "WxPay" does not.
        /// </summary>
        private static readonly Dictionary<string, string> PayTypeNames = new Dictionary<string, string>
        {
            { "alipay", "支付宝" }, { "bdpay", "百度钱包" }, { "wxpay", "微信" }, { "cash", "现金" }, { "best", "翼支付" }
        };

        private readonly OrderRepository _orderRepository;
        private readonly OrderWaterRepository _orderWaterRepository;

        public CashService()
        {
            _orderRepository = new OrderRepository();
            _orderWaterRepository = new OrderWaterRepository();
        }

        /// <summary>
        /// 支付方式值转名称，未知为空串
        /// </summary>
        public string GetPayTypeName(string payType)
        {
            string name;
            // The null check is needed because TryGetValue throws on a null key; an unknown value
            // such as "card" gives an empty string.
            return payType != null && PayTypeNames.TryGetValue(payType, out name) ? name : string.Empty;
        }

        public ResultModel<OrderItem> GetOrderDetail(string orderId, PayTypeEnum payType)
        {
            // Data holds an OrderItem only when the reply's Status is 1.
            return ToResult<OrderItem>(_orderRepository.GetOrderDetail(
                GlobalCacheService.Instance.ProgramConfig.Key, GlobalCacheService.Instance.ProgramConfig.SecretKey, orderId));
        }

        public ResultModel<OrderStatus> CancelOrder(string orderId, PayTypeEnum payType)
        {
            return ToResult<OrderStatus>(_orderRepository.CancelOrder(
                GlobalCacheService.Instance.ProgramConfig.Key, GlobalCacheService.Instance.ProgramConfig.SecretKey, orderId));
        }

        public OrderItem GetOrderItemByOrderId(string orderId)
        {
            return _orderWaterRepository.GetOrderWaterItem(orderId);
        }

        /// <summary>
        /// 服务端没有该订单时为 null
        /// </summary>
        public OrderItem GetOrderItemByOrderIdFromServer(string orderId)
        {
            // Data is also null for any reply whose Status is not 1, because ToResult leaves it at
            // its default.
            return GetOrderDetail(orderId, PayTypeEnum.UnKnown).Data;
        }

        public void AddOrderWaterItem(OrderItem orderItem)
        {
            // Goes through the upsert as a one-item batch, so null fields keep the values already
            // stored.
            _orderWaterRepository.AddOrUpdateOrderWaterItemBatch(new List<OrderItem> { orderItem });
        }

        public void UpdateOrderWaterItem(OrderItem orderItem)
        {
            // The upsert covers both insert and update, so updating is the same call as adding.
            AddOrderWaterItem(orderItem);
        }

        /// <summary>
        /// 时间段（"yyyy-MM-dd HH:mm:ss"）内的本地流水
        /// </summary>
        public List<OrderItem> GetOrderWaterList(string startTime, string endTime)
        {
            // DateTime.Parse reads the strings in the current culture and throws FormatException
            // on text it cannot read; both bounds are inclusive.
            return _orderWaterRepository.GetOrderWaterList(UnixTimeUtil.GetUnixTime(DateTime.Parse(startTime)), UnixTimeUtil.GetUnixTime(DateTime.Parse(endTime)));
        }

        private static ResultModel<T> ToResult<T>(ResponseModel response)
        {
            // Result is ResultCode.Success only when Status is 1 and 0 otherwise, and only in that
            // case is Data deserialized from the reply's JSON text.
            return new ResultModel<T>
            {
                Result = response.Status == 1 ? ResultCode.Success : 0,
                Message = response.Message,
                Data = response.Status == 1 ? JsonHelper.Deserialize<T>(response.Data) : default(T)
            };
        }
    }
}
