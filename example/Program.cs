/*
 * Runs the host's Windows Forms message loop with the cash plugin window as its main form.
 */
using System;

using MelreRo.FenneVex.Plugin.Cash;

namespace MelreRo.FenneVex.Example
{
    /// <summary>
    /// 宿主程序的部分：只是打开收银插件窗口
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            System.Windows.Forms.Application.Run(new CashPlugInFrm());
        }
    }
}
