/*
 * Handles receipt printing, order status refresh, order cancellation and pay type name conversion
 * for the selected row of the cash plugin form. Printing builds an OrderItem from the row's
 * columns, after first loading it from the local record or else from the server, then picks a
 * receipt kind from the row's status text. Status refresh and cancellation call the cash service
 * on a background task and write the result to the local store. They then use Invoke to update the
 * row, the preview list and the counters on the UI thread. Each sets a busy state on the active
 * list with StartRightKeyStatus and clears it in a finally block. Column positions differ between
 * the flow list and the preview list, chosen by plWaterContentContainer.Visible.
 */
using MelreRo.FenneVex.Application;
using MelreRo.FenneVex.Domain;
using MelreRo.FenneVex.Domain.Config;
using MelreRo.FenneVex.Domain.Const;
using MelreRo.FenneVex.Domain.Entity;
using MelreRo.FenneVex.Domain.Enum;
using MelreRo.FenneVex.Domain.Model;
using MelreRo.FenneVex.PluginApi;
using MelreRo.FenneVex.Plugin.Cash.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MelreRo.FenneVex.Plugin.Cash
{
    public partial class CashPlugInFrm : BaseForm
    {
        /// <summary>
        /// Prints a receipt for the selected row. The row's column values override the fields of
        /// the stored order so the receipt matches the list. The sender must be a
        /// ToolStripMenuItem, because its Text chooses between the merchant copy and the user copy.
        /// </summary>
        private void PrintClick(object sender, EventArgs e)
        {
            ListViewItem row = GetCurrentListSelectRow();
            if (null != row)
            {
                PrintConfig printConfig = GlobalCacheService.Instance.PrintConfig;
                // Printing counts as switched off when the configured printer name equals this
                // sentinel text. In that case the else branch asks the user to turn printing on.
                if (printConfig.PrintName != "关闭打印功能")
                {
                    // Empty columns become 0, and other text is parsed with float.Parse. For
                    // example "12.50" gives 12.5, while text that is not a number throws.
                    float payMoney = !string.IsNullOrWhiteSpace(row.SubItems[2].Text) ? float.Parse(row.SubItems[2].Text) : 0.00f;
                    float pri_payMoney = !string.IsNullOrWhiteSpace(row.SubItems[3].Text) ? float.Parse(row.SubItems[3].Text) : 0.00f;
                    float refundMoney = !string.IsNullOrWhiteSpace(row.SubItems[13].Text) ? float.Parse(row.SubItems[13].Text) : 0.00f;
                    int refund_Time = !string.IsNullOrWhiteSpace(row.SubItems[14].Text) ? Convert.ToInt32(row.SubItems[14].Text) : 0;

                    // The discount and total columns go through ConvertToType rather than
                    // float.Parse.
                    float couponDiscount = !string.IsNullOrWhiteSpace(row.SubItems[16].Text) ? ConvertToType<float>(row.SubItems[16].Text) : 0.00f;
                    float storeDiscount = !string.IsNullOrWhiteSpace(row.SubItems[17].Text) ? ConvertToType<float>(row.SubItems[17].Text) : 0.00f;
                    string dis_Name = !string.IsNullOrWhiteSpace(row.SubItems[18].Text) ? row.SubItems[18].Text : string.Empty;
                    float total_payMoney = !string.IsNullOrWhiteSpace(row.SubItems[19].Text) ? ConvertToType<float>(row.SubItems[19].Text) : 0.00f;
                    // The local record is tried first and the server only if that fails. If both
                    // return null, the user is told and nothing is printed.
                    var orderItem = _cashWaterService.GetOrderItemByOrderId(row.SubItems[1].Text);
                    if (orderItem == null)
                    {
                        orderItem = _cashWaterService.GetOrderItemByOrderIdFromServer(row.SubItems[1].Text);
                    }
                    if (orderItem == null)
                    {
                        LFMessageBox.Show("未找到该订单，无法打印", "提示");
                        return;
                    }
                    // The shop name is read from the Tag of column 1, not from its text.
                    orderItem.ShopName = row.SubItems[1].Tag.ToString();
                    orderItem.OrderId = row.SubItems[1].Text;
                    orderItem.PayMoney = payMoney;
                    // The column layout depends on which list is showing. When the flow panel is
                    // visible, the account and pay type sit in different columns than in the
                    // preview list.
                    orderItem.Buyer_Account = plWaterContentContainer.Visible ? row.SubItems[7].Text : row.SubItems[4].Text;
                    // The add time comes from the Tag of column 5. In the preview list the text of
                    // that column holds only a shortened formatted time.
                    orderItem.AddTime = Convert.ToInt32(row.SubItems[5].Tag);
                    orderItem.NickName = row.SubItems[8].Text;
                    // The pay time is in column 9 in both lists. If it is not a number, the stored
                    // pay time is kept.
                    int payTime;
                    if (int.TryParse(row.SubItems[9].Text, out payTime))
                    {
                        orderItem.PayTime = payTime;
                    }
                    // The flow list holds the display name in column 4, so GetPayTypeValue turns
                    // it into a code, for example "微信" into "wxpay". The preview list keeps the
                    // value in column 10.
                    orderItem.Payment = plWaterContentContainer.Visible ? GetPayTypeValue(row.SubItems[4].Text) : row.SubItems[10].Text;
                    // When column 11 is empty, PayType defaults to 2.
                    orderItem.PayType = string.IsNullOrEmpty(row.SubItems[11].Text) ? 2 : Convert.ToInt32(row.SubItems[11].Text);
                    orderItem.RefundMoney = refundMoney;
                    orderItem.RefundTime = refund_Time;
                    orderItem.Reason = row.SubItems[15].Text;
                    orderItem.Pri_Paymoney = pri_payMoney;
                    orderItem.CouponDiscount = couponDiscount;
                    orderItem.StoreDiscount = storeDiscount;
                    orderItem.Dis_Name = dis_Name;//优惠名称
                    orderItem.TotalMoney = total_payMoney;
                    Dictionary<string, Image> formartDic = new Dictionary<string, Image>();
                    // The logo image is handed to the print calls under the key "logo".
                    formartDic["logo"] = GetPayTypeLogo(orderItem.Payment, printConfig);
                    // The row's status text picks the receipt. Rows in any other state, such as
                    // failed or waiting for payment, print nothing.
                    switch (row.SubItems[6].Text)
                    {
                        case "成功":
                            orderItem.PayStatus = 1;
                            // The menu text "商户联" selects the merchant receipt, and any other text
                            // selects the user receipt.
                            _cashService.PrintVoucher(orderItem, ((ToolStripMenuItem)sender).Text == "商户联" ? PrintTypeEnum.MerchantReceipt : PrintTypeEnum.UserReceipt, formartDic);
                            if (printConfig.IsPrintHeader)
                            {
                                // The title is printed after the voucher, only for successful
                                // payments and only when IsPrintHeader is set.
                                _cashService.PrintTitle(orderItem, ((ToolStripMenuItem)sender).Text == "商户联" ? PrintTypeEnum.MerchantReceipt : PrintTypeEnum.UserReceipt, formartDic);
                            }
                            break;
                        case "已退款":
                            // Refunded and revoked rows both get PayStatus 2 before their voucher
                            // is printed.
                            orderItem.PayStatus = 2;
                            _cashService.PrintVoucher(orderItem, PrintTypeEnum.RefundVoucher, formartDic);
                            break;
                        case "已撤销":
                            orderItem.PayStatus = 2;
                            _cashService.PrintVoucher(orderItem, PrintTypeEnum.Revoked, formartDic);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    LFMessageBox.Show("打印功能被关闭,请开启动打印功能", "提示");
                }
            }
        }

        /// <summary>
        /// Prints an OrderItem that is already built, without reading the list. It returns at once
        /// when the order is null or the status is blank. Unlike PrintClick it leaves PayStatus as
        /// it is and passes false as the fourth PrintVoucher argument.
        /// </summary>
        private void PrintDataInfo(OrderItem orderItem = null, string payStatus = "", string payType = "")
        {
            if (orderItem == null || string.IsNullOrWhiteSpace(payStatus)) return;
            PrintConfig printConfig = GlobalCacheService.Instance.PrintConfig;
            if (printConfig.PrintName != "关闭打印功能")
            {
                Dictionary<string, Image> formartDic = new Dictionary<string, Image>();
                formartDic["logo"] = GetPayTypeLogo(orderItem.Payment, printConfig);
                switch (payStatus)
                {
                    case "成功":
                        // payType plays the part that the menu text plays in PrintClick: "商户联"
                        // gives the merchant copy, and anything else, including the default empty
                        // string, gives the user copy.
                        _cashService.PrintVoucher(orderItem, payType.Equals("商户联") ? PrintTypeEnum.MerchantReceipt : PrintTypeEnum.UserReceipt, formartDic, false);
                        if (printConfig.IsPrintHeader)
                        {
                            _cashService.PrintTitle(orderItem, payType.Equals("商户联") ? PrintTypeEnum.MerchantReceipt : PrintTypeEnum.UserReceipt, formartDic);
                        }
                        break;
                    case "已退款":
                        // For a refunded or a revoked status alike, a payType of "已退款" selects the
                        // refund voucher and any other payType selects the revoked voucher.
                        _cashService.PrintVoucher(orderItem, payType.Equals("已退款") ? PrintTypeEnum.RefundVoucher : PrintTypeEnum.Revoked, formartDic, false);
                        break;
                    case "已撤销":
                        _cashService.PrintVoucher(orderItem, payType.Equals("已退款") ? PrintTypeEnum.RefundVoucher : PrintTypeEnum.Revoked, formartDic, false);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 点击汇总打印按钮
        /// </summary>
        private void SummaryPrint()
        {

            // summarymodel must already be filled. When it is null, the user is asked to run the
            // summary query first and nothing is printed.
            if (summarymodel != null)
            {
                PrintConfig printConfig = GlobalCacheService.Instance.PrintConfig;
                if (printConfig.PrintName != "关闭打印功能")
                {
                    #region 汇总打票
                    //收银流水查询中点击汇总打印
                    _cashWaterService.SummaryPrint(summarymodel, summarytime_s, summarytime_e);

                    #endregion
                    return;
                }
                else
                {
                    MessageBox.Show("打印功能被关闭,请启动打印功能！");
                    return;
                }
            }
            else
            {
                MessageBox.Show("请先查询汇总，再打印！");
                return;
            }
        }

        /// <summary>
        /// Fetches the order's current state from the service and brings the selected row, the
        /// local store and the counters up to date.
        /// </summary>
        private void UpdateStatusClick(object sender, EventArgs e)
        {
            ListViewItem row = GetCurrentListSelectRow();
            if (null != row)
            {
                // The same list is used to start the busy state here and to stop it in the finally
                // block, so the busy state is cleared on the list where it was set.
                ListView lvControl = plWaterContentContainer.Visible ? lvWaterList : lvWaterPreview;
                StartRightKeyStatus(lvControl);
                // The service call runs off the UI thread. Every change to a control is marshalled
                // back through Invoke, and each Invoke first checks that the form has not been
                // disposed.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // The text of column 4 goes straight to GetPayTypeEnum, which accepts both
                        // display names and codes. Any value it does not know maps to alipay.
                        ResultModel<OrderItem> orderRet = _cashService.GetOrderDetail(row.SubItems[1].Text, GetPayTypeEnum(row.SubItems[4].Text));
                        if (orderRet.Result == ResultCode.Success)
                        {
                            var orderItem = orderRet.Data;
                            // The local store is updated before the form is checked, so the
                            // fetched state is saved even if the form has been closed.
                            UpdateLocalDBDataInfo(orderItem);
                            // The row is refreshed only while its order id still equals the id
                            // that came back, so a reply for another order never overwrites it.
                            if (this != null && !this.IsDisposed && orderItem != null && row.SubItems[1].Text == orderItem.OrderId)
                            {
                                Invoke(new Action(() =>
                                {
                                    if (plWaterContentContainer.Visible)
                                    {
                                        // In the flow view the matching preview row is refreshed
                                        // too. Passing false means no new preview row is added
                                        // when none matches.
                                        SetWaterPreviewDataInfo(orderItem, false);
                                    }
                                    row.Tag = orderItem;
                                    // Column 3 is cleared for an order that is not refunded and
                                    // has PayStatus 0 or 2. Otherwise it shows Pri_Paymoney when
                                    // both values are set. For example, Is_Refund 0, PayStatus 1
                                    // and Pri_Paymoney 9.9 give "9.9".
                                    row.SubItems[3].Text = orderItem.Is_Refund == 0 && (orderItem.PayStatus == 0 || orderItem.PayStatus == 2) ? string.Empty :
                                                           orderItem.Is_Refund != null && orderItem.Pri_Paymoney != null ? orderItem.Pri_Paymoney.ToString() : string.Empty;
                                    row.SubItems[lvControl == lvWaterPreview ? 7 : 4].Text = GetPayTypeName(orderItem.Payment);
                                    string payStatus = row.SubItems[6].Text;
                                    // An Is_Refund of 1 means revoked and 2 means refunded. With
                                    // 0, PayStatus 1 means success and 2 means failure. Any other
                                    // value keeps the status text the row already has.
                                    switch (orderItem.Is_Refund)
                                    {
                                        case 0:
                                            switch (orderItem.PayStatus)
                                            {
                                                case 1:
                                                    // The counters are raised only when the row first
                                                    // turns into a success, so refreshing a row that
                                                    // already succeeded does not count it twice.
                                                    if (payStatus == "成功") break;
                                                    payStatus = "成功";
                                                    if (lvControl.Name == "lvWaterPreview")
                                                    {
                                                        // Only the preview list's labels change. For
                                                        // example, a count of "3" and an amount of "100"
                                                        // with a PayMoney of 20 become "4" and "120".
                                                        lblSuccessCount.Text = (Convert.ToInt32(lblSuccessCount.Text) + 1).ToString();
                                                        lblCashAmount.Text = (float.Parse(lblCashAmount.Text) + orderItem.PayMoney).ToString();
                                                    }
                                                    break;
                                                case 2:
                                                    payStatus = "失败";
                                                    break;
                                                default:
                                                    break;
                                            }
                                            break;
                                        case 1:
                                            payStatus = "已撤销";
                                            break;
                                        case 2:
                                            payStatus = "已退款";
                                            break;
                                    }
                                    row.SubItems[6].Text = payStatus;
                                    row.SubItems[9].Text = orderItem.PayTime.ToString();
                                    row.SubItems[12].Text = orderItem.Is_Refund.ToString();
                                    row.SubItems[13].Text = orderItem.RefundMoney.ToString();
                                    row.SubItems[14].Text = orderItem.RefundTime.ToString();
                                    row.SubItems[15].Text = orderItem.Reason;
                                    row.SubItems[16].Text = ConvertToType<float>(orderItem.CouponDiscount).ToString();
                                    row.SubItems[17].Text = ConvertToType<float>(orderItem.StoreDiscount).ToString();
                                    row.SubItems[18].Text = orderItem.Dis_Name;
                                    row.SubItems[19].Text = ConvertToType<float>(orderItem.TotalMoney).ToString();
                                }));
                            }
                        }
                        else if (this != null && !this.IsDisposed)
                        {
                            // A result that is not a success shows the service's message, or the
                            // default failure text when the message is blank.
                            Invoke(new Action(() => MessageBox.Show(string.IsNullOrWhiteSpace(orderRet.Message) ? "更新状态失败" : orderRet.Message)));
                        }
                    }
                    catch (Exception ex)
                    {
                        if (this != null && !this.IsDisposed)
                        {
                            Invoke(new Action(() => MessageBox.Show(string.Format("更新状态失败：{0}", ex.Message))));
                        }
                    }
                    finally
                    {
                        // The busy state is cleared after success, failure or an exception alike,
                        // as long as the form still exists.
                        if (this != null && !this.IsDisposed)
                        {
                            Invoke(new Action(() =>
                            {
                                StopRightKeyStatus(lvControl);
                            }));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Writes the order to the local store, and does nothing when the order is null.
        /// </summary>
        private void UpdateLocalDBDataInfo(OrderItem orderItem = null)
        {
            if (orderItem != null)
            {
                _cashWaterService.UpdateOrderWaterItem(orderItem);
            }
        }

        /// <summary>
        /// Scans every preview row for the order id in column 1, trimmed, and updates and selects
        /// each match. When there is no match, isAddWaterPreview decides whether a new record and
        /// row are created.
        /// </summary>
        private void SetWaterPreviewDataInfo(OrderItem orderItem = null, bool isAddWaterPreview = false)
        {
            ListView.ListViewItemCollection rows = lvWaterPreview.Items;
            bool isExist = false;
            for (int i = 0; i < rows.Count; i++)
            {
                ListViewItem row = rows[i];
                if (orderItem != null && row.SubItems[1].Text.Trim().Equals(orderItem.OrderId))
                {
                    isExist = true;
                    row.Selected = true;
                    row.SubItems[1].Tag = orderItem.ShopName ?? string.Empty;
                    row.SubItems[8].Text = orderItem.NickName != null? orderItem.NickName: string.Empty;
                    // Column 3 is cleared only when Is_Refund and PayStatus are both 0. Otherwise
                    // it shows Pri_Paymoney when that value and PayStatus are set, and an empty
                    // string when they are not.
                    row.SubItems[3].Text = orderItem.Is_Refund == 0 && orderItem.PayStatus == 0 ? string.Empty :
                                           orderItem.Pri_Paymoney != null && orderItem.PayStatus != null ? orderItem.Pri_Paymoney.ToString() : "";
                    row.SubItems[4].Text = orderItem.Buyer_Account ?? string.Empty;
                    // The first five characters of the formatted add time are dropped. When the
                    // time cannot be formatted, the column shows "0".
                    row.SubItems[5].Text = !string.IsNullOrWhiteSpace(ConvertTimeToString(orderItem.AddTime)) ? ConvertTimeToString(orderItem.AddTime).Substring(5) : "0";
                    // The status text comes from the same mapping that UpdateStatusClick uses,
                    // with the pending text as its fallback.
                    string orderStatus = GetOrderStatus(orderItem.Is_Refund, orderItem.PayStatus);
                    row.SubItems[6].Text = orderStatus;
                    //窗格列 隐藏
                    row.SubItems[12].Text = orderItem.Is_Refund.ToString();
                    row.SubItems[13].Text = orderItem.RefundMoney.ToString();
                    row.SubItems[14].Text = orderItem.RefundTime.ToString();
                    row.SubItems[16].Text = ConvertToType<float>(orderItem.CouponDiscount).ToString();
                    row.SubItems[17].Text = ConvertToType<float>(orderItem.StoreDiscount).ToString();
                    row.SubItems[18].Text = orderItem.Dis_Name;
                    row.SubItems[19].Text = ConvertToType<float>(orderItem.TotalMoney).ToString();
                }
            }
            // When a row already exists, nothing is added. A new local record and list entry are
            // created only when isAddWaterPreview is true.
            if (isExist) return;
            if (isAddWaterPreview)
            {
                // A new order is stored locally first and then added to the list through
                // AddPayRecord.
                _cashWaterService.AddOrderWaterItem(orderItem);
                AddPayRecord(orderItem);
            }
        }

        /// <summary>
        /// Turns the refund flag and the pay status into the status text shown in column 6. For
        /// example, (0,1) gives success, (0,2) gives failure, (0,0) gives the pending text "待付款",
        /// and (2, any value) gives refunded. The action runs only on the success path.
        /// </summary>
        private string GetOrderStatus(int? ordStatus = 0, int? payStatus = 0, Action action = null)
        {
            string retStr = "待付款";
            // When either value is null, the result is the pending text, before any case is
            // checked.
            if (ordStatus == null || payStatus == null) return retStr;
            switch (ordStatus)
            {
                case 0:
                    switch (payStatus)
                    {
                        case 1:
                            retStr = "成功";
                            if (action != null) action();
                            break;
                        case 2:
                            retStr = "失败";
                            break;
                        default:
                            break;
                    }
                    break;
                case 1:
                    retStr = "已撤销";
                    break;
                case 2:
                    retStr = "已退款";
                    break;
                default:
                    break;
            }
            return retStr;
        }

        /// <summary>
        /// Maps a display name or a code to the enum. "翼支付" is matched only by its display name.
        /// Anything not listed, including an empty string, falls back to alipay.
        /// </summary>
        private PayTypeEnum GetPayTypeEnum(string payType)
        {
            switch (payType)
            {
                case "支付宝":
                case "alipay":
                    return PayTypeEnum.alipay;
                case "百度钱包":
                case "bdpay":
                    return PayTypeEnum.bdpay;
                case "微信":
                case "wxpay":
                    return PayTypeEnum.wxpay;
                case "现金":
                case "cash":
                case "现金支付":
                    return PayTypeEnum.cash;
                case "翼支付":
                    return PayTypeEnum.best;
                default:
                    return PayTypeEnum.alipay;
            }
        }

        /// <summary>
        /// Turns a code into its display name and gives an empty string for an unknown code. For
        /// the five listed types it is the inverse of GetPayTypeValue.
        /// </summary>
        private string GetPayTypeName(string payType)
        {
            switch (payType)
            {
                case "alipay":
                    return "支付宝";
                case "bdpay":
                    return "百度钱包";
                case "wxpay":
                    return "微信";
                case "cash":
                    return "现金";
                case "best":
                    return "翼支付";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Turns a display name into its code and gives an empty string for an unknown name.
        /// </summary>
        private string GetPayTypeValue(string payType)
        {
            switch (payType)
            {
                case "支付宝":
                    return "alipay";
                case "百度钱包":
                    return "bdpay";
                case "微信":
                    return "wxpay";
                case "现金":
                    return "cash";
                case "翼支付":
                    return "best";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Revokes the selected order after the user confirms in a modal CancelFrm, then updates
        /// the local store, the row and the cancel counter.
        /// </summary>
        private void CancelClick(object sender, EventArgs e)
        {
            ListViewItem row = GetCurrentListSelectRow();
            if (null != row)
            {
                CancelFrm cancelFrm = new CancelFrm(row) { TopMost = true};
                DialogResult dialogResult = cancelFrm.ShowDialog();
                if (dialogResult == DialogResult.OK)
                {
                    ListView lvControl = plWaterContentContainer.Visible ? lvWaterList : lvWaterPreview;
                    StartRightKeyStatus(lvControl);
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // Column 4 passes through name to code to enum. For example "支付宝"
                            // gives "alipay" and then alipay, while text that is already a code,
                            // such as "wxpay", gives an empty string and so falls back to alipay.
                            ResultModel<OrderStatus> orderRet = _cashService.CancelOrder(row.SubItems[1].Text, GetPayTypeEnum(GetPayTypeValue(row.SubItems[4].Text.Trim())));
                            if (orderRet.Result == ResultCode.Success)
                            {
                                OrderStatus status = orderRet.Data;
                                // Only the id, the refund flag, a PayStatus of 1 and the refund
                                // money are set before the local update. The other fields are
                                // filled in afterwards from the row, on the UI thread.
                                OrderItem orderItem = new OrderItem();
                                orderItem.OrderId = status.OrderId;
                                orderItem.Is_Refund = status.Is_Refund;
                                orderItem.PayStatus = 1;
                                orderItem.RefundMoney = status.RefundMoney;
                                UpdateLocalDBDataInfo(orderItem);
                                if (this != null && !this.IsDisposed)
                                {
                                    Invoke(new Action(() =>
                                    {
                                        // Both Tag values are turned into strings before they are
                                        // checked for blanks.
                                        orderItem.ShopName = !string.IsNullOrWhiteSpace(row.SubItems[1].Tag.ToString()) ? row.SubItems[1].Tag.ToString() : string.Empty;
                                        orderItem.AddTime = !string.IsNullOrWhiteSpace(row.SubItems[5].Tag.ToString()) ? Convert.ToInt32(row.SubItems[5].Tag.ToString()) : 0;
                                        orderItem.PayMoney = !string.IsNullOrWhiteSpace(row.SubItems[2].Text) ? float.Parse(row.SubItems[2].Text) : 0.00f;
                                        // A revoked order counts as one cancellation, and its
                                        // cancelled amount equals the pay amount from column 2.
                                        orderItem.CancelNum = 1;
                                        orderItem.CancelMoney = !string.IsNullOrWhiteSpace(row.SubItems[2].Text) ? float.Parse(row.SubItems[2].Text) : 0.00f;
                                        orderItem.NickName = !string.IsNullOrWhiteSpace(row.SubItems[8].Text) ? row.SubItems[8].Text : string.Empty;
                                        orderItem.PayTime = !string.IsNullOrWhiteSpace(row.SubItems[9].Text) ? Convert.ToInt32(row.SubItems[9].Text) : 0;
                                        orderItem.Pri_Paymoney = !string.IsNullOrWhiteSpace(row.SubItems[3].Text) ? float.Parse(row.SubItems[3].Text) : 0.00f;
                                        // The account is read from column 7 when the active list
                                        // is the flow list, and from column 4 otherwise.
                                        orderItem.Buyer_Account = !string.IsNullOrWhiteSpace(row.SubItems[lvControl == lvWaterList ? 7 : 4].Text) ? row.SubItems[lvControl == lvWaterList ? 7 : 4].Text : string.Empty;

                                        if (plWaterContentContainer.Visible)
                                        {
                                            // In the flow view the revoked order is passed on with
                                            // isAddWaterPreview set to true, so it is added to the
                                            // preview list and the local store when no preview row
                                            // matches.
                                            SetWaterPreviewDataInfo(orderItem, true);
                                        }
                                    }));
                                }
                                // A second Invoke updates the row itself, but only when the
                                // returned status carries the same order id as the row.
                                if (status != null && row.SubItems[1].Text == status.OrderId && this != null && !this.IsDisposed)
                                {
                                    Invoke(new Action(() =>
                                    {
                                        row.SubItems[6].Text = "已撤销";
                                        // When Pri_PayMoney is null, column 3 shows "0".
                                        row.SubItems[3].Text = status.Pri_PayMoney == null ? "0" : status.Pri_PayMoney.ToString();
                                        row.SubItems[12].Text = status.Is_Refund.ToString();
                                        row.SubItems[13].Text = status.RefundMoney.ToString();
                                        row.SubItems[14].Text = status.RefundTime.ToString();

                                        // The cancel counter goes up for whichever list is active.
                                        lblCancelCount.Text = (int.Parse(lblCancelCount.Text) + 1).ToString();
                                    }));
                                }
                            }
                            else
                            {
                                if (this != null && !this.IsDisposed)
                                {
                                    Invoke(new Action(() =>
                                    {
                                        string message = "撤销失败";
                                        if (!string.IsNullOrWhiteSpace(orderRet.Message))
                                        {
                                            message = orderRet.Message;
                                        }
                                        MessageBox.Show(message);
                                    }));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (this != null && !this.IsDisposed)
                            {
                                Invoke(new Action(() => MessageBox.Show(string.Format("撤销失败：{0}", ex.Message))));
                            }
                        }
                        finally
                        {
                            if (this != null && !this.IsDisposed)
                            {
                                Invoke(new Action(() =>
                                {
                                    StopRightKeyStatus(lvControl);
                                }));
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs once for each start, because it stops the timer at once. While a refund is marked
        /// as running, it clears the busy state on the list that is currently shown.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            if (isRefunding && this != null && !this.IsDisposed)
            {
                ListView lvControl = plWaterContentContainer.Visible ? lvWaterList : lvWaterPreview;
                Invoke(new Action(() =>
                {
                    StopRightKeyStatus(lvControl);
                }));
            }
        }
    }
}
