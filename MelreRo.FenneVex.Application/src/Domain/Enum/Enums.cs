/*
 * Declares two enumerations, one of payment methods and one of receipt kinds, with no logic of
 * their own.
 */
namespace MelreRo.FenneVex.Domain.Enum
{
    /// <summary>
    /// 支付方式；CashPay 查询现金订单，UnKnown 查询全部
    /// </summary>
    public enum PayTypeEnum
    {
        /// <summary>
        /// Members get integer values by position from zero, so inserting or reordering any of them
        /// changes their numeric values.
        /// </summary>
        alipay,
        bdpay,
        wxpay,
        cash,
        best,
        CashPay,
        UnKnown
    }

    /// <summary>
    /// 小票种类
    /// </summary>
    public enum PrintTypeEnum
    {
        MerchantReceipt,
        UserReceipt,
        RefundVoucher,
        Revoked
    }
}
