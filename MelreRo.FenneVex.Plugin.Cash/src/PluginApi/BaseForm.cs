using System;
using System.Windows.Forms;

using MelreRo.FenneVex.Common;

namespace MelreRo.FenneVex.PluginApi
{
    /// <summary>
    /// 插件窗口的基类：类型转换、时间显示、列表右键菜单的忙碌状态
    /// </summary>
    public class BaseForm : Form
    {
        /// <summary>
        /// 转成 T；null 或空文本得 T 的默认值
        /// </summary>
        protected T ConvertToType<T>(object value)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                return default(T);
            }
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Unix 秒转 "yyyy-MM-dd HH:mm:ss" 本地时间，无时间为空串
        /// </summary>
        protected string ConvertTimeToString(int? time)
        {
            return UnixTimeUtil.GetTimeString(time);
        }

        /// <summary>
        /// 请求进行中：停用列表的右键菜单
        /// </summary>
        protected void StartRightKeyStatus(ListView listView)
        {
            listView.ContextMenuStrip.Enabled = false;
        }

        /// <summary>
        /// 请求结束：恢复列表的右键菜单
        /// </summary>
        protected void StopRightKeyStatus(ListView listView)
        {
            listView.ContextMenuStrip.Enabled = true;
        }
    }
}
