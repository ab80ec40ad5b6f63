/*
 * Turns an order, or a list of orders, into lines of text and prints them on the printer named in
 * GlobalCacheService.Instance.PrintConfig. PrintVoucher, PrintTitle and SummaryPrint each build a
 * list of strings and pass it, with a logo or null, to the shared Print method. Print draws the
 * logo at the top margin and then one line per string below it. Voucher text reads OrderItem
 * fields directly, so null fields print as empty text, and times go through
 * UnixTimeUtil.GetTimeString. Settings must be loaded before any call, because the printer name
 * and the title lines come from the global instance.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

using MelreRo.FenneVex.Common;
using MelreRo.FenneVex.Domain;
using MelreRo.FenneVex.Domain.Enum;
using MelreRo.FenneVex.Domain.Model;

namespace MelreRo.FenneVex.Application
{
    public partial class CashService
    {
        /// <summary>
        /// Heading that opens every voucher and title; indexing with any PrintTypeEnum value other
        /// than these four throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<PrintTypeEnum, string> PrintTypeNames = new Dictionary<PrintTypeEnum, string>
        {
            { PrintTypeEnum.MerchantReceipt, "商户联" }, { PrintTypeEnum.UserReceipt, "客户联" }, { PrintTypeEnum.RefundVoucher, "退款凭证" }, { PrintTypeEnum.Revoked, "撤销凭证" }
        };

        /// <summary>
        /// 打印小票：商户联、客户联为收款明细，退款凭证、撤销凭证为退款明细；isReprint 时注明重打印
        /// </summary>
        public void PrintVoucher(OrderItem orderItem, PrintTypeEnum printType, Dictionary<string, Image> formartDic, bool isReprint = true)
        {
            // Lines common to every voucher type; string.Format prints a null value, such as a
            // missing PayMoney, as empty text.
            List<string> lines = new List<string>
            {
                PrintTypeNames[printType],
                string.Format("订单号：{0}", orderItem.OrderId),
                string.Format("支付方式：{0}", GetPayTypeName(orderItem.Payment)),
                string.Format("订单金额：{0}", orderItem.PayMoney)
            };
            // Merchant and customer copies get the payment details; every other print type takes
            // the refund branch.
            if (printType == PrintTypeEnum.MerchantReceipt || printType == PrintTypeEnum.UserReceipt)
            {
                // Index 1 puts the shop line right under the heading, ahead of the order number.
                lines.Insert(1, string.Format("门店：{0}", orderItem.ShopName));
                lines.Add(string.Format("优惠券：{0}  店铺优惠：{1}  {2}", orderItem.CouponDiscount, orderItem.StoreDiscount, orderItem.Dis_Name));
                lines.Add(string.Format("总金额：{0}", orderItem.TotalMoney));
                lines.Add(string.Format("实收金额：{0}", orderItem.Pri_Paymoney));
                lines.Add(string.Format("买家账号：{0}", orderItem.Buyer_Account));
                lines.Add(string.Format("收银员：{0}", orderItem.NickName));
                // A null or zero time prints as an empty value after the label.
                lines.Add(string.Format("下单时间：{0}", UnixTimeUtil.GetTimeString(orderItem.AddTime)));
                lines.Add(string.Format("支付时间：{0}", UnixTimeUtil.GetTimeString(orderItem.PayTime)));
            }
            else
            {
                lines.Add(string.Format("退款金额：{0}", orderItem.RefundMoney));
                lines.Add(string.Format("退款时间：{0}", UnixTimeUtil.GetTimeString(orderItem.RefundTime)));
                lines.Add(string.Format("原因：{0}", orderItem.Reason));
            }
            // isReprint defaults to true, so a first print must pass false to leave out the
            // reprint mark.
            if (isReprint)
            {
                lines.Add("重打印");
            }
            // formartDic must hold a "logo" key or the indexer throws; a null value under that key
            // just prints no logo.
            Print(orderItem.OrderId, formartDic["logo"], lines);
        }

        /// <summary>
        /// 打印小票抬头：标志、公司、门店和联名
        /// </summary>
        public void PrintTitle(OrderItem orderItem, PrintTypeEnum printType, Dictionary<string, Image> formartDic)
        {
            // Only the order id is taken from orderItem, and only as the document name; the
            // company and shop come from ShopConfig.
            Print(orderItem.OrderId, formartDic["logo"], new List<string>
            {
                GlobalCacheService.Instance.ShopConfig.Company, GlobalCacheService.Instance.ShopConfig.ShopName, PrintTypeNames[printType]
            });
        }

        /// <summary>
        /// 汇总打印：时间段及列表合计的成功、退款、撤销笔数和金额
        /// </summary>
        public void SummaryPrint(List<OrderItem> summarymodel, string startTime, string endTime)
        {
            // Nullable Sum skips null counters and gives 0 for an empty list, so counts of 3 and
            // null sum to 3; this printout has no logo.
            Print(string.Format("{0} - {1}", startTime, endTime), null, new List<string>
            {
                "收银汇总",
                string.Format("开始时间：{0}", startTime),
                string.Format("结束时间：{0}", endTime),
                string.Format("成功笔数：{0}  金额：{1}", summarymodel.Sum(i => i.SuNum), summarymodel.Sum(i => i.SuMoney)),
                string.Format("退款笔数：{0}  金额：{1}", summarymodel.Sum(i => i.RefundNum), summarymodel.Sum(i => i.RefundMoney)),
                string.Format("撤销笔数：{0}  金额：{1}", summarymodel.Sum(i => i.CancelNum), summarymodel.Sum(i => i.CancelMoney))
            });
        }

        /// <summary>
        /// 在 PrintConfig.PrintName 打印机上打印：先画标志（有时），再逐行画文字
        /// </summary>
        private static void Print(string documentName, Image logo, List<string> lines)
        {
            PrintDocument document = new PrintDocument { DocumentName = documentName };
            document.PrinterSettings.PrinterName = GlobalCacheService.Instance.PrintConfig.PrintName;
            // The handler never sets HasMorePages, so all lines go on one page.
            document.PrintPage += (sender, e) =>
            {
                float y = e.MarginBounds.Top;
                if (logo != null)
                {
                    e.Graphics.DrawImage(logo, e.MarginBounds.Left, y);
                    // Moves the cursor below the logo so the first text line does not overlap it.
                    y += logo.Height;
                }
                // The font is created for each page and disposed once the lines are drawn.
                using (Font font = new Font(FontFamily.GenericSansSerif, 10))
                {
                    foreach (string line in lines)
                    {
                        e.Graphics.DrawString(line, font, Brushes.Black, e.MarginBounds.Left, y);
                        // GetHeight gives the line spacing in the page's units, so each line sits
                        // directly under the previous one.
                        y += font.GetHeight(e.Graphics);
                    }
                }
            };
            // Print raises PrintPage, and the handler draws from the logo and lines captured in
            // the closure.
            document.Print();
        }
    }
}
