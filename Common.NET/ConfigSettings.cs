using System.Configuration;

namespace Common.NET
{
    public class ConfigSettings
    {
        /// <summary>
        /// Sets an appSettings value in the running program's configuration file and saves it, so
        /// the next read through ConfigurationManager.AppSettings sees it.
        /// </summary>
        public static void WriteSetting(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config.AppSettings.Settings[key] == null)
                config.AppSettings.Settings.Add(key, value);
            else
                config.AppSettings.Settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
