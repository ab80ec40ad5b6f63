/*
 * Fetches one time range of orders from a remote order source, turns them into OrderItem records
 * and saves them through the order water repository, reporting the outcome in resultMsg. Four
 * repository calls are made first: two return JSON text (all pay types, and cash pay only) and two
 * return a ResponseModel, and all four must report success before anything is written. The
 * all-types list and the cash list are mapped the same way, merged into one OrderInfo, and each
 * item is stamped with the shop's own details before the batch save. The whole fetch-and-save runs
 * under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MelreRo.FenneVex.Common;
using MelreRo.FenneVex.Domain;
using MelreRo.FenneVex.Domain.Enum;
using MelreRo.FenneVex.Domain.Model;
using MelreRo.FenneVex.Infrastructure;

namespace MelreRo.FenneVex.Application
{
    public partial class CashService : ICashService, ICashWaterService, IService
    {
        /// <summary>
        /// resultMsg is assigned on every return path, whether the sync fails, finds nothing or
        /// saves records; limit and start are not read by this method.
        /// </summary>
        public void SyncData(out string resultMsg, int limit = 0, int start = 0, string startTime = "", string endTime = "")
        {
            // With no range given, the sync covers the current local day from midnight through its
            // last second.
            if (string.IsNullOrWhiteSpace(startTime))
            {
                startTime = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
            }
            if (string.IsNullOrWhiteSpace(endTime))
            {
                endTime = DateTime.Now.ToString("yyyy-MM-dd 23:59:59");
            }
            // Only one thread at a time can run the fetch-and-save below on the same SyncDatalock
            // object.
            lock (SyncDatalock)
            {
                // DateTime.Parse throws on caller text it cannot read as a date, and it does so
                // before any request is sent; the range travels to every call as Unix time in text
                // form.
                startTime = UnixTimeUtil.GetUnixTime(DateTime.Parse(startTime)).ToString();
                endTime = UnixTimeUtil.GetUnixTime(DateTime.Parse(endTime)).ToString();

                // Page 1 with a page size of 1000000 asks for the whole range in a single page.
                string resultData = _orderRepository.GetNewOrderList(
                    GlobalCacheService.Instance.ProgramConfig.Key,
                    GlobalCacheService.Instance.ProgramConfig.SecretKey, "order.list",
                    GlobalCacheService.Instance.ProgramConfig.Key, "",
                    GlobalCacheService.Instance.GuidValue, startTime, endTime,
                    new Page { CurrentPage = 1, PageSize = 1000000 });
                // The JSON is read dynamically, so int.Parse throws if status is missing or not
                // numeric.
                var jsonData = JsonHelper.Deserialize(resultData);

                int resultCode = int.Parse(jsonData.status.ToString());
                string resultMessage = jsonData.message.ToString();

                // Same request as above, restricted to PayTypeEnum.CashPay.
                string cashResultData = _orderRepository.GetNewOrderListOnce(
                    GlobalCacheService.Instance.ProgramConfig.Key,
                    GlobalCacheService.Instance.ProgramConfig.SecretKey, "order.list",
                    GlobalCacheService.Instance.ProgramConfig.Key, "",
                    GlobalCacheService.Instance.GuidValue, startTime, endTime,
                    new Page { CurrentPage = 1, PageSize = 1000000 },
                    PayTypeEnum.CashPay);
                var cashJsonData = JsonHelper.Deserialize(cashResultData);

                int cashCode = int.Parse(cashJsonData.status.ToString());
                string cashMsg = cashJsonData.message.ToString();


                // These two calls are used only through their Status, which must be 1 for the sync
                // to continue.
                ResponseModel resultModel = _orderRepository.GetAllOrderList(
                    GlobalCacheService.Instance.ProgramConfig.Key,
                    GlobalCacheService.Instance.ProgramConfig.SecretKey,
                    new Page { CurrentPage = 1, PageSize = 1000000 }, startTime, endTime, "", PayTypeEnum.UnKnown);
                ResponseModel cashResultModel = _orderRepository.GetOrderList(
                    GlobalCacheService.Instance.ProgramConfig.Key,
                    GlobalCacheService.Instance.ProgramConfig.SecretKey,
                    new Page { CurrentPage = 1, PageSize = 1000000 }, startTime, endTime, "", PayTypeEnum.CashPay);

                // The full list must succeed, and the cash call must succeed or answer 1002 (empty).
                if (resultCode != 10000 || resultMessage != "SUCCESS" || (cashCode != 10000 && cashCode != 1002))
                {
                    // Returning here leaves the repository untouched.
                    resultMsg = "服务端获取数据失败！";
                    return;
                }

                if (resultModel.Status != 1 || cashResultModel.Status != 1)
                {
                    resultMsg = "服务端获取数据失败！";
                    return;
                }

                // A 1002 answer carries no lists, so the marker text is kept instead and checked
                // when the cash list is chosen below.
                dynamic cashResultContent = cashCode == 1002 ? "暂无数据" : cashJsonData.lists;

                OrderInfo resultInfo = JsonHelper.Deserialize<OrderInfo>(resultModel.Data);
                OrderInfo cashResultInfo = JsonHelper.Deserialize<OrderInfo>(cashResultModel.Data);

                // Each dynamic entry goes through ToString before int.Parse or float.Parse, so
                // values sent as JSON numbers or as numeric strings both parse; a missing or
                // non-numeric field throws and ends the sync.
                var itemList = jsonData.lists as List<object>;
                List<OrderItem> allResponseListData = new List<OrderItem>();
                itemList.ForEach((dynamic d) =>
                {
                    allResponseListData.Add(new OrderItem
                    {
                        AddTime = int.Parse(d.order_time.ToString()),
                        Buyer_Account = d.buyer_account,
                        Company = d.company,
                        CouponDiscount = float.Parse(d.coupon_fee.ToString()),
                        Is_Refund = int.Parse(d.is_refund.ToString()),
                        NickName = d.nickname,
                        OrderId = d.orderid,
                        PayMoney = float.Parse(d.paymoney.ToString()),
                        PayStatus = int.Parse(d.paystatus.ToString()),
                        PayTime = int.Parse(d.paytime.ToString()),
                        PayType = int.Parse(d.paytype.ToString()),
                        Pri_Paymoney = float.Parse(d.pri_paymoney.ToString()),
                        Remarks = d.remarks,
                        ShopName = d.shopname,
                        Payment = this.GetPayTypeName(d.m_paytype),
                        TradeNo = d.trade_no
                    });
                });

                // The OrderInfo now holds only the mapped items from the all-types response.
                resultInfo = new OrderInfo();
                resultInfo.List = allResponseListData;

                // Count comes from total_items and CountPage from current_no of the all-types
                // response.
                resultInfo.Count = int.Parse(jsonData.total_items.ToString());
                resultInfo.CountPage = int.Parse(jsonData.current_no.ToString());

                // When the marker is present the cash list is empty, so no cash items are mapped.
                List<object> cashItemList = "暂无数据".Equals(cashResultContent) ? new List<object>() : cashJsonData.lists;


                List<OrderItem> cashResponseListData = new List<OrderItem>();
                cashItemList.ForEach((dynamic d) =>
                {
                    cashResponseListData.Add(new OrderItem
                    {
                        AddTime = int.Parse(d.order_time.ToString()),
                        Buyer_Account = d.buyer_account,
                        Company = d.company,
                        CouponDiscount = float.Parse(d.coupon_fee.ToString()),
                        Is_Refund = int.Parse(d.is_refund.ToString()),
                        NickName = d.nickname,
                        OrderId = d.orderid,
                        PayMoney = float.Parse(d.paymoney.ToString()),
                        PayStatus = int.Parse(d.paystatus.ToString()),
                        PayTime = int.Parse(d.paytime.ToString()),
                        PayType = int.Parse(d.paytype.ToString()),
                        Pri_Paymoney = float.Parse(d.pri_paymoney.ToString()),
                        Remarks = d.remarks,
                        ShopName = d.shopname,
                        Payment = this.GetPayTypeName(d.m_paytype),
                        TradeNo = d.trade_no
                    });
                });


                cashResultInfo = new OrderInfo();
                cashResultInfo.List = cashResponseListData;
                // An empty cash list sets both numbers to 0 without reading total_items or
                // current_no, which a 1002 answer may lack.
                cashResultInfo.Count = cashResponseListData.Count() == 0 ? 0 : int.Parse(cashJsonData.total_items.ToString());
                cashResultInfo.CountPage = cashResponseListData.Count() == 0 ? 0 : int.Parse(cashJsonData.current_no.ToString());

                if (resultInfo == null)
                {
                    resultInfo = cashResultInfo;
                }
                else if (cashResultInfo != null && cashResultInfo.List != null)
                {
                    foreach (var item in cashResultInfo.List)
                    {
                        resultInfo.List.Add(item);
                    }
                    resultInfo.Count = resultInfo.Count + cashResultInfo.Count;
                }

                if (resultInfo == null)
                {
                    resultMsg = "获取订单信息失败！";
                    return;
                }

                // An empty merged list ends the sync with a message, and nothing is saved.
                if (resultInfo.List == null || resultInfo.List.Count <= 0)
                {
                    resultMsg = "暂无定数据！";
                    return;
                }

                int operateRecordNum = 0;

                resultInfo.List.ForEach(item =>
                {
                    // The company, nickname and shop name from the response are replaced by the
                    // values in ShopConfig.
                    item.Company = GlobalCacheService.Instance.ShopConfig.Company;
                    item.NickName = GlobalCacheService.Instance.ShopConfig.NickName;
                    item.ShopName = GlobalCacheService.Instance.ShopConfig.ShopName;

                    // A TotalMoney of exactly 0 is rebuilt as PayMoney plus StoreDiscount, so
                    // PayMoney 12.5 and StoreDiscount 2 give 14.5; a null TotalMoney fails the ==
                    // 0 test and stays null.
                    if (item.TotalMoney == 0 && item.TotalMoney != null)
                    {
                        item.TotalMoney = item.PayMoney + item.StoreDiscount;
                    }

                    // Each item with a positive payment counts as one order whose amount is its
                    // PayMoney.
                    if (item.PayMoney > 0 && item.PayMoney != null)
                    {
                        item.SuMoney = item.PayMoney;
                        item.SuNum = 1; //单数
                    }

                    // RefundNum is set only when Is_Refund is positive; otherwise it keeps
                    // whatever value it had.
                    if (item.Is_Refund > 0 && item.Is_Refund != null)
                    {
                        item.RefundNum = item.Is_Refund.HasValue ? item.Is_Refund.Value : 0;
                    }

                });

                // The whole merged list goes to the repository in one batch, and the count it
                // returns is what the message reports.
                operateRecordNum += _orderWaterRepository.AddOrUpdateOrderWaterItemBatch(resultInfo.List);

                resultMsg = string.Format("操作记录：{0}条", operateRecordNum);
            }
        }
    }
}
