/*
 * Holds all settings in one static instance. Its initializer reads Settings.json on first use of
 * the type, so a missing or malformed file surfaces as TypeInitializationException.
 */
using System;
using System.IO;

using MelreRo.FenneVex.Common;
using MelreRo.FenneVex.Domain.Config;

namespace MelreRo.FenneVex.Domain
{
    /// <summary>
    /// 全局设置，首次使用时从程序目录下的 Settings.json 读取；GuidValue 每次运行新生成
    /// </summary>
    public class GlobalCacheService
    {
        public static GlobalCacheService Instance { get; set; } = JsonHelper.Deserialize<GlobalCacheService>(
            File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.json")));

        public ProgramConfig ProgramConfig { get; set; }
        public ShopConfig ShopConfig { get; set; }
        public PrintConfig PrintConfig { get; set; }
        /// <summary>
        /// Json.NET runs this initializer when it creates the object, and a GuidValue in the file
        /// would overwrite the new value.
        /// </summary>
        public string GuidValue { get; set; } = Guid.NewGuid().ToString();
    }
}
