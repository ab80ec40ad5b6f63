/*
 * Groups of settings that Json.NET fills from Settings.json through GlobalCacheService.
 */
namespace MelreRo.FenneVex.Domain.Config
{
    /// <summary>
    /// 订单服务端的接入参数与本地流水库路径
    /// </summary>
    public class ProgramConfig
    {
        /// <summary>
        /// Key and SecretKey are sent as app_key and secret_key on every server request.
        /// </summary>
        public string Key { get; set; }
        public string SecretKey { get; set; }
        public string ServerUrl { get; set; }
        /// <summary>
        /// Combined with the program directory; a rooted path is used as it stands.
        /// </summary>
        public string DbPath { get; set; }
    }

    /// <summary>
    /// 门店信息，同步时写入每条流水
    /// </summary>
    public class ShopConfig
    {
        public string Company { get; set; }
        public string NickName { get; set; }
        public string ShopName { get; set; }
    }

    /// <summary>
    /// 打印机设置；PrintName 为“关闭打印功能”时不打印
    /// </summary>
    public class PrintConfig
    {
        /// <summary>
        /// Set as PrinterName on every printed document.
        /// </summary>
        public string PrintName { get; set; }
        public bool IsPrintHeader { get; set; }
        /// <summary>
        /// Folder under the program directory that holds one "&lt;payment&gt;.png" logo per pay
        /// type.
        /// </summary>
        public string LogoPath { get; set; }
    }
}
