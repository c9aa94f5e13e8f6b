/*
 * Reads and writes appSettings in the program's .config file. The file is reopened on every call,
 * so a value saved by UpdateAppConfig is seen by the next read. One lock serialises all calls
 * within this process.
 */
using System;
using System.Configuration;

namespace irisHelper
{
    /// <summary>
    /// 读写程序.config文件的appSettings
    /// </summary>
    public static class ConfigHelper
    {
        private static readonly object locker = new object();

        private static Configuration OpenConfig()
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        public static string GetAppConfig(string key)
        {
            lock (locker)
            {
                KeyValueConfigurationElement e = OpenConfig().AppSettings.Settings[key];
                // A missing key gives null rather than an exception.
                return e == null ? null : e.Value;
            }
        }

        public static void UpdateAppConfig(string key, string value)
        {
            lock (locker)
            {
                Configuration config = OpenConfig();
                // Adds the key when it is absent and overwrites it otherwise; Modified saves only
                // what changed.
                if (config.AppSettings.Settings[key] == null)
                    config.AppSettings.Settings.Add(key, value);
                else
                    config.AppSettings.Settings[key].Value = value;
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
    }
}
