using MirPlugin.Common;
using MirPlugin.Data;
using System;
using System.Collections.Generic;

namespace MirPlugin
{
    /// <summary>
    /// HtmlMapping holds the settings, and ConfigMapping caches what Get has read from it.
    /// </summary>
    public class OnlineConfig : IConfig
    {
        private Dictionary<string, string> HtmlMapping = new Dictionary<string, string>();
        private Dictionary<string, string> ConfigMapping = new Dictionary<string, string>();

        public OnlineConfig(string baseDir, string xmlFile, string envirDir, string ext)
        {
            try
            {
                RSACryption hander = new RSACryption();
                //获取硬盘序列号
                var hardSeriNumber = hander.GetHardDiskSerialNumber();
                if (string.IsNullOrEmpty(hardSeriNumber))
                {
                    throw new Exception("Authentication failure");
                }
                // Writes the disk serial to the client output.
                LogHelper.Msg("HardDiskSerialNumber:" + hardSeriNumber);

                var url = @"https://config.example/" + hardSeriNumber + ext;
                //下载远程文件
                var text = hander.DownloadFile(url);
                //解码
                text = hander.RsaDecrypt(text, "RSA_KEY_PLACEHOLDER");
                //格式化
                var configs = JsManage.Deserialize<Dictionary<string, string>>(text);
            }
            catch (Exception ex)
            {
                throw new Exception("Authentication failure,ex:" + ex.Message);
            }
        }

        /// <summary>
        /// A missing key is cached as an empty string. A later SetNotRefresh of that key stays
        /// unseen until Refresh.
        /// </summary>
        public string Get(string key)
        {
            if (ConfigMapping == null)
            {
                ConfigMapping = new Dictionary<string, string>();
            }
            if (!ConfigMapping.ContainsKey(key))
            {
                var value = HtmlMapping.ContainsKey(key) ? HtmlMapping[key] : string.Empty;
                ConfigMapping.Add(key, value);
            }
            return ConfigMapping[key];
        }

        public void Refresh()
        {
            if (ConfigMapping != null)
            {
                ConfigMapping.Clear();
                ConfigMapping = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Copies every cached read back into HtmlMapping, including the empty strings cached for
        /// missing keys.
        /// </summary>
        public void Save()
        {
            //按修改的保存
            foreach (var m in ConfigMapping)
            {
                if (HtmlMapping.ContainsKey(m.Key))
                {
                    HtmlMapping[m.Key] = m.Value;
                }
                else
                {
                    HtmlMapping.Add(m.Key, m.Value);
                }
            }
        }

        /// <summary>
        /// Set clears the read cache. SetNotRefresh leaves it, so earlier reads stay stale.
        /// </summary>
        public void Set(string key, string value)
        {
            if (HtmlMapping.ContainsKey(key))
            {
                HtmlMapping[key] = value;
            }
            else
            {
                HtmlMapping.Add(key, value);
            }
            Refresh();
        }

        public void SetNotRefresh(string keyName, string value)
        {
            if (HtmlMapping.ContainsKey(keyName))
            {
                HtmlMapping[keyName] = value;
            }
            else
            {
                HtmlMapping.Add(keyName, value);
            }
        }
    }
}
