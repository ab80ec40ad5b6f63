/*
 * Drives CashPlugInFrm on the test thread. Private controls are read by field name through
 * reflection, and a WinForms timer answers the modal dialogs that a click opens. Most tests first
 * run Query, which switches to the flow view and queries the fixture's day. They then select rows,
 * use the buttons or the cmsWater menu, wait for the lists, labels or menu to change, and check
 * the journal through CashService or the printout through PrintTests.WaitForPdf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using MelreRo.FenneVex.Application;
using MelreRo.FenneVex.Common;
using MelreRo.FenneVex.Domain;
using MelreRo.FenneVex.Domain.Enum;
using MelreRo.FenneVex.Domain.Model;
using MelreRo.FenneVex.Plugin.Cash;
using Xunit;

namespace MelreRo.FenneVex.Tests
{
    /// <summary>
    /// Drives the cashier window as a user does: its buttons and its lists' menu, with each dialog answered.
    /// </summary>
    public class WindowTests : IClassFixture<ServerFixture>
    {
        private readonly CashService service = new CashService();

        private static T Field<T>(CashPlugInFrm form, string name)
        {
            // The name must match a private instance field of CashPlugInFrm; otherwise GetField
            // gives null and the call throws.
            return (T)typeof(CashPlugInFrm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static CashPlugInFrm Open()
        {
            CashPlugInFrm form = new CashPlugInFrm();
            // Show raises the form's Load, and DoEvents handles the messages queued so far before
            // the test reads the controls.
            form.Show();
            System.Windows.Forms.Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Clicks the button or menu item with this text, answering each modal dialog with answer
        /// until the click returns and then until until holds; returns the dialogs' captions.
        /// </summary>
        private static List<string> Click(CashPlugInFrm form, string text, DialogResult answer = DialogResult.OK, Func<bool> until = null)
        {
            List<string> dialogs = new List<string>();
            // A WinForms timer ticks on the UI thread; the modal dialog's own message loop keeps
            // pumping while the click is blocked, so the tick can answer the dialog.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // The open modal forms are copied with ToList first, because setting DialogResult
                // closes a dialog and changes OpenForms.
                foreach (Form dialog in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    dialogs.Add(dialog.Text);
                    // Setting DialogResult on a modal form closes it and returns that value from
                    // its ShowDialog.
                    dialog.DialogResult = answer;
                }
            };
            timer.Start();
            // Buttons are searched first; if none has the text, the search moves to cmsWater's top
            // items and their first-level sub-items, and First throws when nothing matches.
            Button button = FindButton(form, text);
            if (button != null)
            {
                button.PerformClick();
            }
            else
            {
                Field<ContextMenuStrip>(form, "cmsWater").Items.Cast<ToolStripMenuItem>()
                    .SelectMany(i => i.DropDownItems.Cast<ToolStripItem>().Concat(new[] { i })).First(i => i.Text == text).PerformClick();
            }
            if (until != null)
            {
                WaitFor(until);
            }
            // Dialogs that open after this point are no longer answered.
            timer.Stop();
            return dialogs;
        }

        private static Button FindButton(Control parent, string text)
        {
            foreach (Control child in parent.Controls)
            {
                // A control whose text matches but is not a Button gives null from as, and its
                // children are then not searched.
                Button found = child.Text == text ? child as Button : FindButton(child, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static void WaitFor(Func<bool> done)
        {
            // The loop tries up to 300 times, 50 ms apart, for about 15 seconds while pumping
            // messages; it returns quietly on timeout, so the assertions that follow catch that
            // case.
            for (int i = 0; i < 300 && !done(); i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        private static ListView Query(CashPlugInFrm form)
        {
            // The flow view must be shown before its date pickers and list are used.
            Click(form, "收银流水");
            Field<DateTimePicker>(form, "dtpStart").Value = DateTime.Parse(ServerFixture.Day);
            Field<DateTimePicker>(form, "dtpEnd").Value = DateTime.Parse(ServerFixture.DayEnd);
            // A query that succeeds opens exactly one dialog, captioned 提示.
            Assert.Equal(new[] { "提示" }, Click(form, "查询"));
            return Field<ListView>(form, "lvWaterList");
        }

        [Fact]
        public void QueryFillsTheFlowListAndSummaryPrintsIt()
        {
            CashPlugInFrm form = Open();
            ListView list = Query(form);

            Assert.Equal(5, list.Items.Count);
            // The columns hold the row number, order id, two amounts, pay name, MM-dd time,
            // status, buyer and cashier; for example, 18.5 paid by 支付宝 at 12-01 09:30:00.
            Assert.Equal(new[] { "1", "D20261201001", "18.5", "18.5", "支付宝", "12-01 09:30:00", "成功", "buyer01@example.com", "收银员01" },
                list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Take(9).Select(c => c.Text));
            // Row 3 is D20261201004, shown as revoked.
            Assert.Equal("已撤销", list.Items[3].SubItems[6].Text);

            DateTime since = DateTime.Now.AddSeconds(-1);
            // With a filled list, summary printing opens no dialog; with an empty list it opens
            // one, as checked at the end of this class.
            Assert.Empty(Click(form, "汇总打印"));
            string text = PrintTests.WaitForPdf(since, "结束时间：2026-12-01 23:59:59");
            Assert.Contains("收银汇总", text);
            Assert.Contains("成功笔数：5", text);
            form.Dispose();
        }

        [Fact]
        public void PrintsTheSelectedRowsReceipt()
        {
            CashPlugInFrm form = Open();
            // A row must be selected before the receipt menu has an order to print.
            Query(form).Items[0].Selected = true;

            DateTime since = DateTime.Now.AddSeconds(-1);
            Click(form, "客户联");
            string text = PrintTests.WaitForPdf(since, "D20261201001");
            Assert.Contains("客户联", text);
            Assert.Contains("收银员：收银员01", text);
            Assert.Contains("支付时间：2026-12-01 09:30:20", text);
            form.Dispose();
        }

        [Fact]
        public void RevokesTheSelectedRow()
        {
            // ServerUrl is saved so that the unreachable URL set later can be undone in finally.
            string serverUrl = GlobalCacheService.Instance.ProgramConfig.ServerUrl;
            CashPlugInFrm form = Open();
            ListViewItem row = Query(form).Items[1];
            row.Selected = true;

            // The revoke asks for confirmation once, in a dialog captioned 撤销订单, which is answered
            // OK.
            Assert.Equal(new[] { "撤销订单" }, Click(form, "撤销"));
            Label lblCancelCount = Field<Label>(form, "lblCancelCount");
            // The revoke finishes after Click returns, so the test waits for the cancel count
            // label to reach 1.
            WaitFor(() => lblCancelCount.Text == "1");

            Assert.Equal("已撤销", row.SubItems[6].Text);
            // Column 13 holds the refund amount, here the full 30 paid.
            Assert.Equal("30", row.SubItems[13].Text);
            OrderItem stored = service.GetOrderItemByOrderId("D20261201002");
            Assert.Equal(1, stored.Is_Refund);
            // The revoke keeps the buyer account in the journal, and the preview list shows it
            // too.
            Assert.Equal("wx_buyer02", stored.Buyer_Account);
            ListViewItem preview = Field<ListView>(form, "lvWaterPreview").Items.Cast<ListViewItem>().Single(r => r.SubItems[1].Text == "D20261201002");
            Assert.Equal("wx_buyer02", preview.SubItems[4].Text);

            // With the server out of reach the revoke says so, and the menu comes back.
            GlobalCacheService.Instance.ProgramConfig.ServerUrl = "http://localhost:1/";
            try
            {
                // Nothing listens on port 1, so the confirmation is followed by an error dialog
                // with an empty caption; the wait lasts until cmsWater is enabled again, after the
                // request ends.
                Assert.Equal(new[] { "撤销订单", "" }, Click(form, "撤销", DialogResult.OK, () => Field<ContextMenuStrip>(form, "cmsWater").Enabled));
            }
            finally
            {
                GlobalCacheService.Instance.ProgramConfig.ServerUrl = serverUrl;
            }
            form.Dispose();
        }

        [Fact]
        public void RefreshesTheStatusOfTodaysRow()
        {
            // Today's journal row of an order that another till has revoked since.
            service.AddOrderWaterItem(new OrderItem { OrderId = "D20261201005", AddTime = UnixTimeUtil.GetUnixTime(DateTime.Now), PayMoney = 45f, Is_Refund = 0, PayStatus = 0, Buyer_Account = "bd_buyer05" });
            // Revoking on the server directly leaves the journal row saying unpaid while the
            // server says revoked.
            service.CancelOrder("D20261201005", PayTypeEnum.bdpay);
            CashPlugInFrm form = Open();
            // On opening, the preview list already holds today's journal rows.
            ListViewItem row = Field<ListView>(form, "lvWaterPreview").Items.Cast<ListViewItem>().Single(r => r.SubItems[1].Text == "D20261201005");
            // PayStatus 0 with no refund shows as 待付款 until the status is refreshed.
            Assert.Equal("待付款", row.SubItems[6].Text);
            row.Selected = true;

            Click(form, "更新状态");
            // The test waits for both the new status and the re-enabled menu, which marks the end
            // of the request.
            WaitFor(() => row.SubItems[6].Text == "已撤销" && Field<ContextMenuStrip>(form, "cmsWater").Enabled);

            Assert.Equal("已撤销", row.SubItems[6].Text);
            Assert.Equal("bd_buyer05", row.SubItems[4].Text);
            // Column 7 shows the pay type's display name; bdpay shows as 百度钱包.
            Assert.Equal("百度钱包", row.SubItems[7].Text);
            Assert.Equal(1, service.GetOrderItemByOrderId("D20261201005").Is_Refund);
            form.Dispose();
        }

        [Fact]
        public void HandlersCheckTheirPreconditions()
        {
            CashPlugInFrm form = Open();
            Click(form, "收银流水");
            // With no row selected, 商户联 and 撤销 do nothing and open no dialog, while summary
            // printing of the empty list opens one.
            Assert.Empty(Click(form, "商户联"));
            Assert.Empty(Click(form, "撤销"));
            Assert.Single(Click(form, "汇总打印"));

            Query(form).Items[0].Selected = true;
            // This printer name turns printing off, so printing the receipt opens a single 提示
            // dialog instead.
            GlobalCacheService.Instance.PrintConfig.PrintName = "关闭打印功能";
            try
            {
                Assert.Equal(new[] { "提示" }, Click(form, "商户联"));
            }
            finally
            {
                // The name is restored to PDF, the printer the other print tests read from.
                GlobalCacheService.Instance.PrintConfig.PrintName = "PDF";
            }
            form.Dispose();
        }
    }
}
