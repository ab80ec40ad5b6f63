/*
 * Holds the event handlers and row building for the cash plugin form. On load it lists today's
 * local records in the preview list and counts the successful ones into the top labels. The 收银流水
 * button shows the query panel, where Query syncs the chosen range from the server, reloads that
 * range from the local store into the list and keeps it for summary printing. Each row carries its
 * OrderItem in Tag and its raw fields in hidden columns for the context menu handlers to read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using MelreRo.FenneVex.Application;
using MelreRo.FenneVex.Domain.Config;
using MelreRo.FenneVex.Domain.Model;
using MelreRo.FenneVex.Plugin.Cash.Controls;

namespace MelreRo.FenneVex.Plugin.Cash
{
    public partial class CashPlugInFrm
    {
        private readonly ICashService _cashService;
        private readonly ICashWaterService _cashWaterService;

        /// <summary>
        /// 最近一次查询的流水和时间段，汇总打印用
        /// </summary>
        private List<OrderItem> summarymodel;
        /// <summary>
        /// summarytime_s and summarytime_e are set by QueryClick in "yyyy-MM-dd HH:mm:ss" form and
        /// stay null until the first query.
        /// </summary>
        private string summarytime_s;
        private string summarytime_e;

        /// <summary>
        /// 退款进行中；本插件没有退款流程
        /// </summary>
        private bool isRefunding;

        public CashPlugInFrm()
        {
            // Must run first so the controls exist; it also hooks up Load.
            InitializeComponent();
            // One instance serves both interfaces, so they share the same repositories.
            CashService cashService = new CashService();
            _cashService = cashService;
            _cashWaterService = cashService;
        }

        private void CashPlugInFrm_Load(object sender, EventArgs e)
        {
            // Covers today from 00:00:00 to 23:59:59 local time, as text that GetOrderWaterList
            // parses back.
            foreach (OrderItem orderItem in _cashWaterService.GetOrderWaterList(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"), DateTime.Now.ToString("yyyy-MM-dd 23:59:59")))
            {
                AddPayRecord(orderItem);
            }
        }

        private void WaterClick(object sender, EventArgs e)
        {
            // The panel is docked to fill and sits above the preview in z-order, so showing it
            // covers the preview.
            plWaterContentContainer.Visible = true;
        }

        private void BackClick(object sender, EventArgs e)
        {
            plWaterContentContainer.Visible = false;
        }

        /// <summary>
        /// 同步所选时间段的订单，再把该时间段的本地流水列入收银流水列表，留作汇总打印
        /// </summary>
        private void QueryClick(object sender, EventArgs e)
        {
            string resultMsg;
            // Uses the same format that GetOrderWaterList parses.
            summarytime_s = dtpStart.Value.ToString("yyyy-MM-dd HH:mm:ss");
            summarytime_e = dtpEnd.Value.ToString("yyyy-MM-dd HH:mm:ss");
            // Runs synchronously on the UI thread, so the form waits until the sync returns.
            _cashWaterService.SyncData(out resultMsg, 0, 0, summarytime_s, summarytime_e);
            // The local list below is loaded whatever the message says.
            LFMessageBox.Show(resultMsg, "提示");
            // Kept for SummaryPrint together with the two times.
            summarymodel = _cashWaterService.GetOrderWaterList(summarytime_s, summarytime_e);
            // Clearing restarts the sequence numbers at 1, because AddRow numbers rows from the
            // item count.
            lvWaterList.Items.Clear();
            foreach (OrderItem orderItem in summarymodel)
            {
                // No callback is passed here, so this list does not change the top counters.
                AddRow(lvWaterList, orderItem, GetOrderStatus(orderItem.Is_Refund, orderItem.PayStatus));
            }
        }

        private void SummaryPrintClick(object sender, EventArgs e)
        {
            SummaryPrint();
        }

        /// <summary>
        /// 当前显示的列表中选中的行，没有时为 null
        /// </summary>
        private ListViewItem GetCurrentListSelectRow()
        {
            // Both lists share one context menu, so the visible list decides which selection
            // counts.
            ListView lvControl = plWaterContentContainer.Visible ? lvWaterList : lvWaterPreview;
            return lvControl.SelectedItems.Count > 0 ? lvControl.SelectedItems[0] : null;
        }

        /// <summary>
        /// LogoPath 下的“支付方式值.png”，没有时为 null
        /// </summary>
        private Image GetPayTypeLogo(string payment, PrintConfig printConfig)
        {
            // For example, a LogoPath of "logo" and a payment of "wxpay" give logo/wxpay.png under
            // the program directory.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, printConfig.LogoPath, payment + ".png");
            // Image.FromFile keeps the file open until the image is disposed.
            return File.Exists(path) ? Image.FromFile(path) : null;
        }

        /// <summary>
        /// 预览列表加一行；成功的订单计入成功笔数和收款金额
        /// </summary>
        private void AddPayRecord(OrderItem orderItem)
        {
            AddRow(lvWaterPreview, orderItem, GetOrderStatus(orderItem.Is_Refund, orderItem.PayStatus, () =>
            {
                // The counters live only in the label text and are parsed back for each increment.
                lblSuccessCount.Text = (Convert.ToInt32(lblSuccessCount.Text) + 1).ToString();
                lblCashAmount.Text = (float.Parse(lblCashAmount.Text) + orderItem.PayMoney).ToString();
            }));
        }

        /// <summary>
        /// 按列表的列加一行：收银流水列表第 4 列为支付方式、第 7 列为买家账号，预览列表相反
        /// </summary>
        private void AddRow(ListView lvControl, OrderItem orderItem, string orderStatus)
        {
            // Synced rows keep the pay type's name in Payment, refreshed ones its value.
            string payment = GetPayTypeName(orderItem.Payment) != string.Empty ? orderItem.Payment : GetPayTypeValue(orderItem.Payment);
            // payment is normalised to the value, and the display name is looked up from that
            // value.
            string payTypeName = GetPayTypeName(payment);
            // The two lists differ only in where the pay type and buyer account columns go.
            bool isWaterList = lvControl == lvWaterList;
            string time = ConvertTimeToString(orderItem.AddTime);
            // The 20 values match the designer's 20 columns; the columns after the ninth have
            // width 0 and carry the raw fields. Substring(5) drops the first five characters of
            // the time, and an empty time shows "0" instead because Substring(5) would throw on
            // it.
            ListViewItem row = new ListViewItem(new[]
            {
                (lvControl.Items.Count + 1).ToString(), orderItem.OrderId, orderItem.PayMoney.ToString(), orderItem.Pri_Paymoney.ToString(),
                isWaterList ? payTypeName : orderItem.Buyer_Account, time == string.Empty ? "0" : time.Substring(5), orderStatus,
                isWaterList ? orderItem.Buyer_Account : payTypeName, orderItem.NickName, orderItem.PayTime.ToString(), payment,
                orderItem.PayType.ToString(), orderItem.Is_Refund.ToString(), orderItem.RefundMoney.ToString(), orderItem.RefundTime.ToString(),
                orderItem.Reason, orderItem.CouponDiscount.ToString(), orderItem.StoreDiscount.ToString(), orderItem.Dis_Name, orderItem.TotalMoney.ToString()
            });
            // ShopName rides on the order number cell, empty when null.
            row.SubItems[1].Tag = orderItem.ShopName ?? string.Empty;
            // The raw AddTime rides on the time cell, 0 when null.
            row.SubItems[5].Tag = orderItem.AddTime ?? 0;
            // The full OrderItem, for handlers that start from the selected row.
            row.Tag = orderItem;
            lvControl.Items.Add(row);
        }
    }
}
