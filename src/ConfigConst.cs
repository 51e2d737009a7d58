using MirPlugin.Common;
using System;

namespace MirPlugin
{
    /// <summary>
    /// These fields hold config key names, not values. Read the values with GetConfig.
    /// </summary>
    public static class ConfigConst
    {
        /// <summary>
        /// Reads through ConfigHelper.Instance, so ConfigInit must have run first.
        /// </summary>
        public static string GetConfig(this string str)
        {
            return ConfigHelper.Instance.Get(str);
        }

        /// <summary>
        /// 配置文件存放环境目录
        /// </summary>
        public static string envirDir = "envirDir";

        /// <summary>
        /// 网关物理目录
        /// </summary>
        public static string baseDir = "baseDir";

        /// <summary>
        /// Xml物理目录
        /// </summary>
        public static string xmlFile = "xmlFile";

        /// <summary>
        /// 调试开关
        /// </summary>
        public static string debug = "root.debug";

        public static string userCmdIdentityIndex = "root.userCmdIdentityIndex";

        /// <summary>
        /// 离线授权文件
        /// </summary>
        public static string configFile = "mirplugin.offline";

        /// <summary>
        /// sqlite path
        /// </summary>
        public static string sqlitePath = "sqlite.path";

        /// <summary>
        /// sqlite 转储到内存中
        /// </summary>
        public static string sqliteMemoryPath = "sqlite.memory";

        /// <summary>
        /// 资源路径
        /// </summary>
        public static string ResourcePath = "resource.path";

        /// <summary>
        /// 资源密码
        /// </summary>
        public static string ResourcePassword = "resource.pass";

        /// <summary>
        ///格式化Sqlite文本
        /// </summary>
        public static string sqliteFormat = "sqlite.sqliteFormat";

        public static string moduleName = "moduleName";

        /// <summary>
        /// Each ConfigGuid names two keys, "&lt;key&gt;.name" and "&lt;key&gt;.guid". ConfigInit
        /// fills a missing ".guid" with a fresh GUID.
        /// </summary>
        public static ConfigGuid SQLValueCache = new ConfigGuid("sqlvaluecache");
        public static ConfigGuid ResourceCache = new ConfigGuid("resourceCache");
        public static ConfigGuid LRUCache = new ConfigGuid("lrucache");
        public static ConfigGuid SQLSelectCache = new ConfigGuid("sqlselectcache");
        public static ConfigGuid PointManagentCache = new ConfigGuid("pointmanagentcache");
        public static ConfigGuid debugCache = new ConfigGuid("debug");
        public static ConfigGuid executeAll = new ConfigGuid("executeall");
        public static ConfigGuid clearLog = new ConfigGuid("clearlog");
        public static ConfigGuid clearAttribute = new ConfigGuid("clearattribute");

        /// <summary>
        /// These are key names only. Their values are read elsewhere.
        /// </summary>
        public static string JsLFUMaxAge = "jslru.maxAge";
        public static string JsLFUMax = "jslru.max";
        public static string JsLFUType = "jslru.type";
        public static string ProcLFUMaxAge = "proclru.maxAge";
        public static string ProcLFUMax = "proclru.max";
        public static string ProcLFUType = "proclru.type";
        public static string treasureBoxGetSql = "treasurebox.getsql";
        public static string treasureBoxSetSql = "treasurebox.setsql";
        public static string logStartUPClear = "log.startupclear";
    }

    /// <summary>
    /// Example: new ConfigGuid("debug") gives Name "debug.name" and Guid "debug.guid".
    /// </summary>
    public class ConfigGuid
    {
        public string Name { get; set; }
        public string Guid { get; set; }

        public ConfigGuid(string key)
        {
            Name = key + ".name";
            Guid = key + ".guid";
        }
    }
}
