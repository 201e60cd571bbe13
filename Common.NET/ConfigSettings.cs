using System.Configuration;
using System.Xml;

namespace Common.NET
{
    public class ConfigSettings
    {
        /// <summary>
        /// Sets an appSettings value in the running program's configuration file and saves it. The
        /// entry is written into the file as XML, since Mono cannot save an appSettings section
        /// that names a file of its own (the licence manager needs that name).
        /// </summary>
        public static void WriteSetting(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            XmlDocument doc = new XmlDocument();
            doc.Load(config.FilePath);
            XmlNode section = doc.DocumentElement.SelectSingleNode("appSettings")
                ?? doc.DocumentElement.AppendChild(doc.CreateElement("appSettings"));
            XmlElement entry = (XmlElement)section.SelectSingleNode("add[@key='" + key + "']");
            if (entry == null)
            {
                entry = (XmlElement)section.AppendChild(doc.CreateElement("add"));
                entry.SetAttribute("key", key);
            }
            entry.SetAttribute("value", value);
            doc.Save(config.FilePath);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
