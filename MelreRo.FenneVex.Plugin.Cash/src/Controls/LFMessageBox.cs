/*
 * Shows a plain Windows Forms message box, passing the text and caption straight through.
 */
using System.Windows.Forms;

namespace MelreRo.FenneVex.Plugin.Cash.Controls
{
    /// <summary>
    /// 插件的提示框
    /// </summary>
    public static class LFMessageBox
    {
        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }
    }
}
