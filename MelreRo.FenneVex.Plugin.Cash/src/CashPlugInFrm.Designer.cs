using System.Drawing;
using System.Windows.Forms;

namespace MelreRo.FenneVex.Plugin.Cash
{
    public partial class CashPlugInFrm
    {
        private System.ComponentModel.IContainer components = new System.ComponentModel.Container();
        private FlowLayoutPanel plTop;
        private Label lblSuccessCount;
        private Label lblCashAmount;
        private Label lblCancelCount;
        private ListView lvWaterPreview;
        private Panel plWaterContentContainer;
        private FlowLayoutPanel plQuery;
        private DateTimePicker dtpStart;
        private DateTimePicker dtpEnd;
        private ListView lvWaterList;
        private ContextMenuStrip cmsWater;
        private Timer timer;

        /// <summary>
        /// 上方为今日统计和“收银流水”，下方为今日流水预览；收银流水面板盖在预览上，默认隐藏
        /// </summary>
        private void InitializeComponent()
        {
            plTop = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            lblSuccessCount = new Label { Text = "0", AutoSize = true };
            lblCashAmount = new Label { Text = "0", AutoSize = true };
            lblCancelCount = new Label { Text = "0", AutoSize = true };
            lvWaterPreview = new ListView { Name = "lvWaterPreview" };
            plWaterContentContainer = new Panel { Dock = DockStyle.Fill, Visible = false };
            plQuery = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            dtpStart = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 170, Value = System.DateTime.Today };
            dtpEnd = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 170, Value = System.DateTime.Today.AddDays(1).AddSeconds(-1) };
            lvWaterList = new ListView { Name = "lvWaterList" };
            cmsWater = new ContextMenuStrip(components);
            timer = new Timer(components);
            timer.Tick += timer_Tick;

            ToolStripMenuItem tsmiPrint = new ToolStripMenuItem("打印");
            tsmiPrint.DropDownItems.Add("商户联", null, PrintClick);
            tsmiPrint.DropDownItems.Add("客户联", null, PrintClick);
            cmsWater.Items.Add(tsmiPrint);
            cmsWater.Items.Add("更新状态", null, UpdateStatusClick);
            cmsWater.Items.Add("撤销", null, CancelClick);

            string[] headers = { "序号", "订单号", "订单金额", "实收金额", "买家账号", "时间", "状态", "支付方式", "收银员" };
            foreach (ListView listView in new[] { lvWaterPreview, lvWaterList })
            {
                listView.Dock = DockStyle.Fill;
                listView.View = View.Details;
                listView.FullRowSelect = true;
                listView.MultiSelect = false;
                listView.HideSelection = false;
                listView.ContextMenuStrip = cmsWater;
                for (int i = 0; i < 20; i++)
                {
                    listView.Columns.Add(i < headers.Length ? headers[i] : string.Empty, i < headers.Length ? 100 : 0);
                }
            }
            lvWaterList.Columns[4].Text = "支付方式";
            lvWaterList.Columns[7].Text = "买家账号";

            plTop.Controls.Add(new Label { Text = "成功笔数：", AutoSize = true });
            plTop.Controls.Add(lblSuccessCount);
            plTop.Controls.Add(new Label { Text = "收款金额：", AutoSize = true });
            plTop.Controls.Add(lblCashAmount);
            plTop.Controls.Add(new Label { Text = "撤销笔数：", AutoSize = true });
            plTop.Controls.Add(lblCancelCount);
            plTop.Controls.Add(NewButton("收银流水", WaterClick));

            plQuery.Controls.Add(dtpStart);
            plQuery.Controls.Add(dtpEnd);
            plQuery.Controls.Add(NewButton("查询", QueryClick));
            plQuery.Controls.Add(NewButton("汇总打印", SummaryPrintClick));
            plQuery.Controls.Add(NewButton("返回", BackClick));
            plWaterContentContainer.Controls.Add(lvWaterList);
            plWaterContentContainer.Controls.Add(plQuery);

            Controls.Add(plWaterContentContainer);
            Controls.Add(lvWaterPreview);
            Controls.Add(plTop);
            ClientSize = new Size(960, 540);
            Text = "收银";
            Load += CashPlugInFrm_Load;
        }

        private static Button NewButton(string text, System.EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }
    }
}
