/*
 * Acts as a client for the order server. Each public method builds the form fields of one call,
 * and Post adds app_key, secret_key and method before POSTing them to ServerUrl with WebClient;
 * the reply is decoded as UTF-8. List calls return the raw reply text or a ResponseModel. Detail
 * and cancel return a ResponseModel whose Data is still JSON text for the caller to deserialize.
 */
using System.Collections.Specialized;
using System.Net;
using System.Text;

using MelreRo.FenneVex.Common;
using MelreRo.FenneVex.Domain;
using MelreRo.FenneVex.Domain.Enum;
using MelreRo.FenneVex.Domain.Model;

namespace MelreRo.FenneVex.Infrastructure
{
    /// <summary>
    /// 订单服务端接口：表单字段 app_key、secret_key、method 及各接口参数 POST 到 ProgramConfig.ServerUrl
    /// </summary>
    public class OrderRepository
    {
        /// <summary>
        /// order.list 全部支付方式，返回应答原文
        /// </summary>
        public string GetNewOrderList(string appKey, string secretKey, string method, string userId, string shopId, string guid, string startTime, string endTime, Page page)
        {
            // UnKnown makes pay_type empty, which asks for every pay type.
            return GetNewOrderListOnce(appKey, secretKey, method, userId, shopId, guid, startTime, endTime, page, PayTypeEnum.UnKnown);
        }

        /// <summary>
        /// 按支付方式查询订单列表，返回应答原文；UnKnown 表示全部
        /// </summary>
        public string GetNewOrderListOnce(string appKey, string secretKey, string method, string userId, string shopId, string guid, string startTime, string endTime, Page page, PayTypeEnum payType)
        {
            // page must not be null; its numbers go out as text, so page 2 of size 20 becomes
            // page_no "2" and page_size "20". pay_type is empty for UnKnown, "cash" for CashPay,
            // and the enum member's name otherwise.
            return Post(appKey, secretKey, method, new NameValueCollection
            {
                { "start_time", startTime },
                { "end_time", endTime },
                { "page_no", page.CurrentPage.ToString() },
                { "page_size", page.PageSize.ToString() },
                { "pay_type", payType == PayTypeEnum.UnKnown ? string.Empty : payType == PayTypeEnum.CashPay ? "cash" : payType.ToString() }
            });
        }

        /// <summary>
        /// order.query：Data 为 OrderInfo 的 JSON 文本
        /// </summary>
        public ResponseModel GetAllOrderList(string appKey, string secretKey, Page page, string startTime, string endTime, string orderId, PayTypeEnum payType)
        {
            // Sends order.query with null user, shop and guid, and deserializes the whole reply
            // into a ResponseModel.
            return JsonHelper.Deserialize<ResponseModel>(GetNewOrderListOnce(appKey, secretKey, "order.query", null, null, null, startTime, endTime, page, payType));
        }

        public ResponseModel GetOrderList(string appKey, string secretKey, Page page, string startTime, string endTime, string orderId, PayTypeEnum payType)
        {
            // Makes the same call as GetAllOrderList with the same arguments.
            return GetAllOrderList(appKey, secretKey, page, startTime, endTime, orderId, payType);
        }

        /// <summary>
        /// order.detail：Data 为订单的 JSON 文本
        /// </summary>
        public ResponseModel GetOrderDetail(string appKey, string secretKey, string orderId)
        {
            return JsonHelper.Deserialize<ResponseModel>(Post(appKey, secretKey, "order.detail", new NameValueCollection { { "order_id", orderId } }));
        }

        /// <summary>
        /// order.cancel：撤销订单，Data 为撤销后的订单状态
        /// </summary>
        public ResponseModel CancelOrder(string appKey, string secretKey, string orderId)
        {
            return JsonHelper.Deserialize<ResponseModel>(Post(appKey, secretKey, "order.cancel", new NameValueCollection { { "order_id", orderId } }));
        }

        /// <summary>
        /// Post adds three fields to the collection it is given, and Add appends rather than
        /// replaces, so each call needs a fresh collection or those fields would repeat.
        /// </summary>
        private string Post(string appKey, string secretKey, string method, NameValueCollection fields)
        {
            fields.Add("app_key", appKey);
            fields.Add("secret_key", secretKey);
            fields.Add("method", method);
            using (WebClient client = new WebClient())
            {
                // UploadValues sends the fields form-encoded and throws WebException on a network
                // or HTTP failure; nothing here catches it.
                return Encoding.UTF8.GetString(client.UploadValues(GlobalCacheService.Instance.ProgramConfig.ServerUrl, fields));
            }
        }
    }
}
