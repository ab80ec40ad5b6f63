// Stand-in for the order platform's server (not the real service): a small HttpListener program that
// keeps the orders of a JSON file in memory and answers order.list, order.query, order.detail and
// order.cancel with real filtering, paging, key checks and revoking.
// Usage: mono OrderServer.exe <port> <orders.json>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OrderServer
{
    public static class Program
    {
        private static JObject data;

        public static void Main(string[] args)
        {
            data = JObject.Parse(File.ReadAllText(args[1]));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", args[0]));
            listener.Start();
            Console.WriteLine("订单服务端（替身）监听端口 {0}", args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Answer(HttpUtility.ParseQueryString(reader.ReadToEnd()))));
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
        }

        private static object Answer(NameValueCollection form)
        {
            string method = form["method"];
            bool keyOk = form["app_key"] == (string)data["app_key"] && form["secret_key"] == (string)data["secret_key"];
            if (method == "order.list" || method == "order.query")
            {
                // Orders in [start_time, end_time] of the pay type asked for (all when empty), one page of them.
                List<JObject> found = data["orders"].Cast<JObject>()
                    .Where(o => (long)o["order_time"] >= long.Parse(form["start_time"]) && (long)o["order_time"] <= long.Parse(form["end_time"]))
                    .Where(o => string.IsNullOrEmpty(form["pay_type"]) || (string)o["m_paytype"] == form["pay_type"])
                    .OrderBy(o => (long)o["order_time"]).ToList();
                int pageNo = int.Parse(form["page_no"]);
                int pageSize = int.Parse(form["page_size"]);
                List<JObject> page = found.Skip((pageNo - 1) * pageSize).Take(pageSize).ToList();
                if (method == "order.query")
                {
                    return keyOk
                        ? (object)new { Status = 1, Message = "SUCCESS", Data = JsonConvert.SerializeObject(new { List = page.Select(ToItem), Count = found.Count, CountPage = pageNo }) }
                        : new { Status = 0, Message = "app_key或secret_key错误" };
                }
                if (!keyOk)
                {
                    return new { status = 1001, message = "app_key或secret_key错误" };
                }
                if (found.Count == 0 && !string.IsNullOrEmpty(form["pay_type"]))
                {
                    return new { status = 1002, message = "暂无数据" };
                }
                return new { status = 10000, message = "SUCCESS", total_items = found.Count, current_no = pageNo, lists = page };
            }
            if (!keyOk)
            {
                return new { Status = 0, Message = "app_key或secret_key错误" };
            }
            JObject order = data["orders"].Cast<JObject>().FirstOrDefault(o => (string)o["orderid"] == form["order_id"]);
            if (order == null || (method != "order.detail" && method != "order.cancel"))
            {
                return new { Status = 0, Message = "订单不存在" };
            }
            if (method == "order.cancel")
            {
                if ((int)order["is_refund"] != 0)
                {
                    return new { Status = 0, Message = "订单已撤销或已退款" };
                }
                order["is_refund"] = 1;
                order["refundmoney"] = order["paymoney"];
                order["refundtime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
            return new { Status = 1, Message = "SUCCESS", Data = ToItem(order).ToString() };
        }

        /// <summary>
        /// The order under the client's OrderItem names: the other fields already match them but for case.
        /// </summary>
        private static JObject ToItem(JObject order)
        {
            JObject item = (JObject)order.DeepClone();
            item["AddTime"] = order["order_time"];
            item["CouponDiscount"] = order["coupon_fee"];
            item["Payment"] = order["m_paytype"];
            item["TradeNo"] = order["trade_no"];
            return item;
        }
    }
}
