/*
 * Looks up an appSettings value by key; ConfigurationManager returns null when the key is missing.
 */
using System.Configuration;

namespace GarroRa.Utils
{
    /// <summary>
    /// 读取程序配置文件（exe.config）的 appSettings
    /// </summary>
    public static class ConfigUtils
    {
        public static string GetConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
