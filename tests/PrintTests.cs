/*
 * Checks printed output by polling the folder where CUPS's PDF printer writes its files,
 * extracting each new PDF's text with pdftotext and searching it for a marker. Each test notes the
 * time just before it prints, prints through CashService, then asserts on the text of the first
 * newer PDF that holds its marker. WindowTests reuses WaitForPdf for the prints made from the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

using MelreRo.FenneVex.Application;
using MelreRo.FenneVex.Domain.Enum;
using MelreRo.FenneVex.Domain.Model;
using Xunit;

namespace MelreRo.FenneVex.Tests
{
    public class PrintTests : IClassFixture<ServerFixture>
    {
        private readonly CashService service = new CashService();

        /// <summary>
        /// The text of the first PDF that CUPS's PDF printer wrote after since and that holds marker.
        /// </summary>
        public static string WaitForPdf(DateTime since, string marker)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // The loop polls up to 120 times with 500 ms between rounds, so it waits about 60
            // seconds before giving up.
            for (int i = 0; i < 120; i++)
            {
                // A missing folder counts as no files yet, so the loop keeps waiting instead of
                // throwing.
                foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf") : new string[0])
                {
                    // PDFs older than since come from earlier prints and are skipped.
                    if (File.GetLastWriteTime(file) < since)
                    {
                        continue;
                    }
                    // The "-" argument makes pdftotext write the text to standard output, which is
                    // read here.
                    Process process = Process.Start(new ProcessStartInfo("pdftotext", string.Format("\"{0}\" -", file)) { UseShellExecute = false, RedirectStandardOutput = true });
                    string text = process.StandardOutput.ReadToEnd();
                    // Several new PDFs can exist at once, so the marker, such as an order id,
                    // picks the one this test printed.
                    if (text.Contains(marker))
                    {
                        return text;
                    }
                }
                Thread.Sleep(500);
            }
            // On timeout the result is empty, so the Contains assertions that follow fail.
            return string.Empty;
        }

        [Fact]
        public void MerchantReceiptPrintsTheOrder()
        {
            // The start is set one second back so that a PDF stamped at, or just before, the print
            // call still counts as new.
            DateTime since = DateTime.Now.AddSeconds(-1);
            OrderItem order = service.GetOrderItemByOrderIdFromServer("D20261201003");
            // The logo entry is present but holds null.
            service.PrintVoucher(order, PrintTypeEnum.MerchantReceipt, new Dictionary<string, Image> { { "logo", null } });

            string text = WaitForPdf(since, "D20261201003");
            Assert.Contains("商户联", text);
            // D20261201003 is a cash order of 12, so the receipt shows amount 12 and the cash
            // payment name.
            Assert.Contains("订单金额：12", text);
            Assert.Contains("支付方式：现金", text);
        }

        [Fact]
        public void SummarySumsTheList()
        {
            DateTime since = DateTime.Now.AddSeconds(-1);
            // The summary should add up the list: success count 1+1=2 and amount 12+8.5=20.5,
            // cancels 1 with 8.5, and refunds 0 because neither item sets them.
            service.SummaryPrint(new List<OrderItem>
            {
                new OrderItem { OrderId = "S1", SuNum = 1, SuMoney = 12f },
                new OrderItem { OrderId = "S2", SuNum = 1, SuMoney = 8.5f, CancelNum = 1, CancelMoney = 8.5f }
            }, "2026-11-01 00:00:00", "2026-11-30 23:59:59");

            // The end time is printed on the summary, which makes it this print's marker.
            string text = WaitForPdf(since, "2026-11-30 23:59:59");
            Assert.Contains("成功笔数：2", text);
            Assert.Contains("金额：20.5", text);
            Assert.Contains("撤销笔数：1", text);
            Assert.Contains("金额：8.5", text);
            Assert.Contains("退款笔数：0", text);
        }
    }
}
