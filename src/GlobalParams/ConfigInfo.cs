using System.Configuration;
using System.IO;

namespace GlobalParams
{
    public static class ConfigInfo
    {
        #region 设定值
        /// <summary>识别后是否保留图片副本</summary>
        public static bool IsSave;
        /// <summary>推送图片的目录</summary>
        public static string OcrPath;
        #endregion

        /// <summary>
        /// 读取设定档 (OCR3_4.exe.config)
        /// </summary>
        public static void InitalParm()
        {
            // OpenExeConfiguration reads the file AppStartFile + ".config", so AppStartFile must
            // be set first.
            Configuration config = ConfigurationManager.OpenExeConfiguration(GlobalStatic.AppStartFile);
            KeyValueConfigurationElement item = config.AppSettings.Settings["IsSave"];
            // 没有此项时保留启动器设定的值
            if (item != null)
            {
                // bool.Parse throws on anything but "true" or "false", case ignored.
                IsSave = bool.Parse(item.Value);
            }
            // Rebuilt from AppData on every call.
            OcrPath = Path.Combine(GlobalStatic.AppData, "OCR3_4");
        }
    }
}
