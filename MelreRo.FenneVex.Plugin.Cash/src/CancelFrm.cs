/*
 * Shows a modal confirmation, built in code, before an order is cancelled. It displays the order
 * number and amount from the row and closes with OK or Cancel through its buttons' DialogResult.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MelreRo.FenneVex.Plugin.Cash
{
    /// <summary>
    /// 撤销确认：显示订单号和金额，确定返回 OK，取消返回 Cancel
    /// </summary>
    public class CancelFrm : Form
    {
        public CancelFrm(ListViewItem row)
        {
            Button btnOk = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(100, 70) };
            Button btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(190, 70) };
            // The row needs at least three sub-items; AddRow puts the order number at index 1 and
            // the order amount at index 2.
            Controls.Add(new Label { Text = string.Format("订单号：{0}\n金额：{1}", row.SubItems[1].Text, row.SubItems[2].Text), Location = new Point(12, 12), AutoSize = true });
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            // Enter presses OK and Esc presses Cancel.
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(280, 105);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = "撤销订单";
        }
    }
}
