/*
 * Builds and holds two process-wide caches, one mapping keys to strings and one mapping keys to
 * lists of string rows, plus one shared in-memory SQLite connection for the SQLite-backed caches.
 * Register disposes any existing caches, then reads the size, age and kind of each from
 * configuration and passes them to CreateCache. ClearLFUCache is just Register called with the
 * global config. A cache whose configured size is zero or negative stays null, so callers must
 * check for null before use.
 */
using System;
using System.Collections.Generic;
using System.Web;
using MirPlugin.Data;

namespace MirPlugin.Common
{
    public static class LeastCacheFactory
    {
        public const string LFUTYPE = "lfu";
        public const string LRUTYPE = "lru";
        public const string SQLITE = "sqlite";
        public static LeastCache<string, string> TemplateLFUCache { get; private set; }
        public static LeastCache<string, List<string[]>> SqlSearchLFUCache { get; private set; }


        /// <summary>
        /// Created lazily and shared by every SqliteMemory cache built here.
        /// CloseMemorySqliteDataConnection disposes it and clears the field, so the next Get call
        /// opens a new connection.
        /// </summary>
        static SqliteData SqliteDataConnection = null;
        public static void CloseMemorySqliteDataConnection()
        {
            if (SqliteDataConnection != null)
            {
                SqliteDataConnection.Dispose();
                SqliteDataConnection = null;
            }
        }
        public static SqliteData GetMemorySqliteDataConnection()
        {
            if (SqliteDataConnection == null)
            {
                SqliteDataConnection = new SqliteData();
            }
            return SqliteDataConnection;
        }
        public static void ClearLFUCache()
        {

            LeastCacheFactory.Register(ConfigHelper.Instance);
        }

        public static void Register(IConfig getConfig)
        {
            // Both caches are disposed and set to null first. If creating a replacement then
            // throws, the properties are left null rather than pointing at disposed caches.
            if (TemplateLFUCache != null)
            {
                TemplateLFUCache.Dispose();
                TemplateLFUCache = null;
            }
            if (SqlSearchLFUCache != null)
            {
                SqlSearchLFUCache.Dispose();
                SqlSearchLFUCache = null;
            }
            // Size and maximum age come from config strings turned into integers by
            // IntegerWrapper. A size of 0 yields null and logs a warning.
            TemplateLFUCache = CreateCache<string>(
                MirPlugin.Data.ConvertClass.IntegerWrapper(ConfigConst.GetConfig(ConfigConst.JsLFUMax)),
                MirPlugin.Data.ConvertClass.IntegerWrapper(ConfigConst.GetConfig(ConfigConst.JsLFUMaxAge)),
                "TemplateLFUCache",
                ConfigConst.GetConfig(ConfigConst.JsLFUType));
            if (TemplateLFUCache == null)
                LogHelper.Warn("TemplateLFUCache is null");
            else
                LogHelper.Info("loding SqlSearchLFUCache successfull,type:TemplateLFUCache");

            SqlSearchLFUCache = CreateCache<System.Collections.Generic.List<String[]>>(
                 MirPlugin.Data.ConvertClass.IntegerWrapper(ConfigConst.GetConfig(ConfigConst.ProcLFUMax)),
                  MirPlugin.Data.ConvertClass.IntegerWrapper(ConfigConst.GetConfig(ConfigConst.ProcLFUMaxAge)),
                 "SqlSearchLFUCache", ConfigConst.GetConfig(ConfigConst.ProcLFUType));
            if (SqlSearchLFUCache == null)
                LogHelper.Warn("SqlSearchLFUCache is null");
            else
                LogHelper.Info("loding SqlSearchLFUCache successfull,type:SqlSearchLFUCache");

        }

        /// <summary>
        /// Returns null when max is zero or negative. The type is lowered before matching, so "LRU"
        /// selects LRUCache. Any value other than lfu or lru, including sqlite, gets a SqliteMemory
        /// named by key on the shared connection.
        /// </summary>
        public static LeastCache<string, T> CreateCache<T>(int max,
             int age,
             string key,
             string type)
        {
            if (max > 0)
            {
                type = type.ToLower();
                switch (type)
                {
                    case LeastCacheFactory.LFUTYPE: return new LFUCache<string, T>(max, age);
                    case LeastCacheFactory.LRUTYPE: return new LRUCache<string, T>(max, age);
                    case LeastCacheFactory.SQLITE: return new SqliteMemory<string, T>(key, GetMemorySqliteDataConnection(), max, age);
                    default: return new SqliteMemory<string, T>(key, GetMemorySqliteDataConnection(), max, age);
                }
            }
            return null;
        }
    }
}
