/*
 * Exercises CashService against the fixture's order server and journal: syncing one day into the
 * journal, the message of each sync branch, order detail and revoke, and partial journal updates.
 * One fixture serves the whole class, so a change made on the server, such as the revoke of
 * D20261201002, stays in place for the class's later tests. xUnit builds a new class instance, and
 * with it a new CashService, for each test.
 */
using System.Linq;

using MelreRo.FenneVex.Application;
using MelreRo.FenneVex.Domain;
using MelreRo.FenneVex.Domain.Const;
using MelreRo.FenneVex.Domain.Enum;
using MelreRo.FenneVex.Domain.Model;
using Xunit;

namespace MelreRo.FenneVex.Tests
{
    public class CashServiceTests : IClassFixture<ServerFixture>
    {
        private readonly CashService service = new CashService();

        [Fact]
        public void SyncDataFillsTheJournal()
        {
            string message;
            // Syncs the fixture's day, from 00:00:00 to 23:59:59 on 2026-12-01, into the journal
            // and reports the result through message.
            service.SyncData(out message, 0, 0, ServerFixture.Day, ServerFixture.DayEnd);

            // Five orders, two of them cash: the cash rows are written a second time.
            Assert.Equal("操作记录：7条", message);
            // Reads the journal back for the same range; the assertion also fixes the order of the
            // rows by OrderId.
            var rows = service.GetOrderWaterList(ServerFixture.Day, ServerFixture.DayEnd);
            Assert.Equal(new[] { "D20261201001", "D20261201002", "D20261201003", "D20261201004", "D20261201005" }, rows.Select(r => r.OrderId));
            OrderItem first = rows[0];
            // Journal rows carry the shop name from the cached shop config, not from the server.
            Assert.Equal(GlobalCacheService.Instance.ShopConfig.ShopName, first.ShopName);
            Assert.Equal("支付宝", first.Payment);
            Assert.Equal(1, first.SuNum);
            Assert.Equal(18.5f, first.SuMoney);
            // rows[3] is D20261201004; it counts as one refund here.
            Assert.Equal(1, rows[3].RefundNum);
        }

        /// <summary>
        /// Covers three cases: a day with one order, a day with no orders, and a key the server
        /// rejects, which the client reports as a failed fetch.
        /// </summary>
        [Theory]
        [InlineData("2026-12-02 00:00:00", "fennevex-key", "操作记录：1条")]
        [InlineData("2026-11-30 00:00:00", "fennevex-key", "暂无定数据！")]
        [InlineData("2026-12-01 00:00:00", "wrong-key", "服务端获取数据失败！")]
        public void SyncDataBranches(string day, string key, string expected)
        {
            string message;
            // The key lives in a process-wide singleton, so it is restored in finally; otherwise
            // the later tests in this run would keep the wrong key.
            GlobalCacheService.Instance.ProgramConfig.Key = key;
            try
            {
                // The end of the range is the same day at 23:59:59, for example "2026-12-02
                // 23:59:59".
                service.SyncData(out message, 0, 0, day, day.Replace("00:00:00", "23:59:59"));
            }
            finally
            {
                GlobalCacheService.Instance.ProgramConfig.Key = "fennevex-key";
            }
            Assert.Equal(expected, message);
        }

        [Fact]
        public void DetailAndRevoke()
        {
            ResultModel<OrderItem> detail = service.GetOrderDetail("D20261201002", PayTypeEnum.wxpay);
            Assert.Equal(ResultCode.Success, detail.Result);
            Assert.Equal("wxpay", detail.Data.Payment);
            Assert.Equal(30f, detail.Data.PayMoney);

            // The server sets is_refund to 1 and copies paymoney into refundmoney, which gives
            // RefundMoney 30 for an order paid 30.
            var revoked = service.CancelOrder("D20261201002", PayTypeEnum.wxpay);
            Assert.Equal(ResultCode.Success, revoked.Result);
            Assert.Equal(1, revoked.Data.Is_Refund);
            Assert.Equal(30f, revoked.Data.RefundMoney);

            // A second revoke of the same order reaches the server's already-refunded branch, so
            // the result is not Success and carries that message.
            var again = service.CancelOrder("D20261201002", PayTypeEnum.wxpay);
            Assert.NotEqual(ResultCode.Success, again.Result);
            Assert.Equal("订单已撤销或已退款", again.Message);
            Assert.Equal("订单不存在", service.CancelOrder("NO-SUCH-ORDER", PayTypeEnum.alipay).Message);
            // An order the server does not know gives null rather than an empty item.
            Assert.Null(service.GetOrderItemByOrderIdFromServer("NO-SUCH-ORDER"));
        }

        [Fact]
        public void JournalUpdateKeepsFieldsTheItemLeavesNull()
        {
            service.AddOrderWaterItem(new OrderItem { OrderId = "L001", PayMoney = 9.5f, Payment = "cash", AddTime = 1796117400 });
            // The update item sets only the refund fields; PayMoney and Payment stay null in it.
            service.UpdateOrderWaterItem(new OrderItem { OrderId = "L001", Is_Refund = 1, RefundMoney = 9.5f });

            OrderItem row = service.GetOrderItemByOrderId("L001");
            // The fields the update left null keep their journal values.
            Assert.Equal(9.5f, row.PayMoney);
            Assert.Equal("cash", row.Payment);
            Assert.Equal(1, row.Is_Refund);
            // An id with no journal row gives null.
            Assert.Null(service.GetOrderItemByOrderId("L002"));
        }
    }
}
