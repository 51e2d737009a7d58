using System;
using System.IO;
using MirPlugin.Common;
using MirPlugin.Data;

namespace MirPlugin
{
    public static class ConfigHelper
    {
        public static IConfig Instance { get; set; }

        /// <summary>
        /// The extension of xmlFile picks the backend, compared in lower case: ".online",
        /// ".offline", or anything else for XmlConfig.
        /// </summary>
        public static ConfigFactory ConfigInit(string baseDir, string xmlFile, string envirDir)
        {
            var ext = Path.GetExtension(xmlFile).ToLower();
            switch (ext)
            {
                case ".online":
                    Instance = new OnlineConfig(baseDir, xmlFile, envirDir, ext);
                    break;
                case ".offline":
                    Instance = new OfflineConfig(baseDir, xmlFile, envirDir, ext);
                    break;
                default:
                    Instance = new XmlConfig(baseDir, xmlFile, envirDir, ext);
                    break;
            }
            if (Instance == null)
            {
                throw new Exception("not find config");
            }
            // These writes skip the read cache. Refresh further down clears the cache, so later
            // reads see them.
            Instance.SetNotRefresh(ConfigConst.envirDir, envirDir);
            Instance.SetNotRefresh(ConfigConst.baseDir, baseDir);
            Instance.SetNotRefresh(ConfigConst.xmlFile, xmlFile);

            //初始化 缓存key
            Action<string> init = s =>
            {
                // Only missing or empty keys get a new GUID, so a saved GUID survives restarts.
                // The "N" format is 32 hex digits without hyphens.
                if (string.IsNullOrEmpty(Instance.Get(s)))
                {
                    Instance.SetNotRefresh(s, Guid.NewGuid().ToString("N"));
                }
            };

            init(ConfigConst.debugCache.Guid);
            init(ConfigConst.executeAll.Guid);
            init(ConfigConst.PointManagentCache.Guid);
            init(ConfigConst.ResourceCache.Guid);
            init(ConfigConst.SQLSelectCache.Guid);
            init(ConfigConst.SQLValueCache.Guid);
            init(ConfigConst.clearLog.Guid);
            init(ConfigConst.LRUCache.Guid);
            init(ConfigConst.clearAttribute.Guid);

            // Save runs before Refresh so that the generated GUIDs are persisted before the cache
            // is rebuilt.
            Instance.Save();
            Instance.Refresh();

            return new ConfigFactory(Instance);
        }

        /// <summary>
        /// 从资源目录获取资源
        /// </summary>
        /// <param name="dir">需要存放的目录</param>
        /// <param name="file">物理目录</param>
        public static string GetFiles(string dir, string file)
        {
            try
            {
                FileInfo info = new FileInfo(dir);
                // A ".pak" path raises an exception here, which the catch below logs before
                // returning an empty string.
                if (info.Extension != ".pak")
                {
                    var resourceDir = ConfigConst.GetConfig(ConfigConst.baseDir);
                    resourceDir = resourceDir + "\\" + dir;
                    bool rooted = Path.IsPathRooted(file);
                    // An empty file name returns an empty string without reading anything.
                    if (!string.IsNullOrEmpty(file))
                    {
                        if (!rooted)
                        {
                            // A relative file is resolved under baseDir\dir.
                            file = resourceDir + "\\" + file;
                        }
                        file = Path.GetFullPath(file);
                        LogHelper.Info("loding file:" + file);
                        using (StreamReader sr = new StreamReader(file))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
                else
                {
                    throw new Exception("pak not reader!");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Msg("reader file error,file:" + file + ",ex:" + ex.Message);
                LogHelper.Warn("reader file error,file:" + file + ",ex:" + ex.StackTrace);
            }
            return string.Empty;
        }

        public static int GetInt(this IConfig config, string keyName)
        {
            return ConvertInt(config.Get(keyName));
        }

        public static bool GetBool(this IConfig config, string keyName)
        {
            var value = config.Get(keyName);
            // Only "1" or "true" in any case counts as true. A missing key reads as empty and
            // gives false.
            return value == "1" || value.ToLower() == "true";
        }

        /// <summary>
        /// Parses through decimal, then truncates: "3.7" gives 3 and "-2.5" gives -2. Null, DBNull
        /// and non-numeric text give 0. Numbers outside the int range throw OverflowException.
        /// </summary>
        public static int ConvertInt(object obj)
        {
            if (obj == null) return 0;
            if (DBNull.Value == obj) return 0;
            var value = obj.ToString();
            decimal res = 0;
            if (decimal.TryParse(value, out res))
            {
                return (int)res;
            }

            return 0;
        }
    }
}
