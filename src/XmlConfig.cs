using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.IO;

namespace MirPlugin
{
    /// <summary>
    /// Reads appSettings from a .config file and caches every read. A missing key is cached as an
    /// empty string.
    /// </summary>
    public class XmlConfig : IConfig
    {
        private System.Configuration.Configuration config { get; set; }
        protected Dictionary<string, string> ConfigMapping = new Dictionary<string, string>();

        public XmlConfig(string baseDir, string xmlFile, string envirDir, string ext)
        {
            var curDicPath = baseDir;
            var curXmlName = xmlFile;
            // Example: baseDir "C:\gate", xmlFile "plugin.xml" and ext ".config" give
            // C:\gate\plugin.config.
            var curConfig = new FileInfo(curDicPath + "\\" + Path.GetFileNameWithoutExtension(curXmlName) + ext).FullName;
            if (!File.Exists(curConfig))
            {
                throw new Exception("config not find");
            }
            ExeConfigurationFileMap curFileMap = new ExeConfigurationFileMap { ExeConfigFilename = curConfig }; 
            config = ConfigurationManager.OpenMappedExeConfiguration(curFileMap, ConfigurationUserLevel.None);
            // Empties the resource password on every load. Set also clears the read cache, so
            // OfflineConfig.Get can supply the license password later.
            Set(ConfigConst.ResourcePassword, "");
        }

        public virtual string Get(string keyName)
        {
            if (ConfigMapping == null)
            {
                ConfigMapping = new Dictionary<string, string>();
            }
            if (!ConfigMapping.ContainsKey(keyName))
            {
                // A missing key yields an empty string, never null.
                var value = config.AppSettings.Settings[keyName]?.Value ?? string.Empty;
                ConfigMapping.Add(keyName, value);
            }
            return ConfigMapping[keyName];
        }

        public void Refresh()
        {
            if (ConfigMapping != null)
            {
                ConfigMapping.Clear();
                ConfigMapping = new Dictionary<string, string>();
            }
        }

        public void Save()
        {

            if (config == null)
                return;
            // Modified mode writes only the settings that changed.
            config.Save(ConfigurationSaveMode.Modified);
        }

        public void Set(string keyName, string value)
        {
            if (config == null)
            {
                LogHelper.Msg("config is null");
                return;
            }
            if (config.AppSettings == null)
            {
                LogHelper.Msg("config.AppSettings is null");
                return;
            }
            if (config.AppSettings.Settings == null)
            {
                LogHelper.Msg("config.AppSettings.Settings is null");
                return;
            }
            if (config.AppSettings.Settings.AllKeys.Where(s => s == keyName).Any())
            {
                config.AppSettings.Settings[keyName].Value = value;
            }
            else
            {
                config.AppSettings.Settings.Add(keyName, value);
            }
            Refresh();
        }

        /// <summary>
        /// Unlike Set, this leaves the read cache alone, so an earlier read keeps its old value
        /// until Refresh.
        /// </summary>
        public void SetNotRefresh(string keyName, string value)
        {
            if (!config.AppSettings.Settings.AllKeys.Where(s => s == keyName).Any())
            {
                config.AppSettings.Settings.Add(keyName, value);
            }
            else
                config.AppSettings.Settings[keyName].Value = value;
        }

        private bool AppSettingsKeyExists(string strKey, System.Configuration.Configuration config)
        {
            foreach (string key in config.AppSettings.Settings.AllKeys)
            {
                if (key == strKey)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
