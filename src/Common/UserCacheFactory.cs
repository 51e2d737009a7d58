/*
 * Keeps a process-wide map from user name to a native player pointer. The map is a SQLite-backed
 * cache on the memory connection from LeastCacheFactory. Register replaces the cache, and
 * GetUserCache creates it on first use. Pointers are stored as Int64 and handed back wrapped in
 * IntPtr.
 */
namespace MirPlugin.Common
{
    using MirPlugin.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class UserCacheFactory
    {
        private static LeastCache<string, long> UserCache { get; set; }
        private static SqliteData SqliteDataConnection => LeastCacheFactory.GetMemorySqliteDataConnection();
        public static LeastCache<string, long> GetUserCache()
        {
            // Same construction as Register, so a read before Register still gets a working cache.
            if (UserCache == null)
                UserCache = new SqliteMemory<string, long>("userCache", UserCacheFactory.SqliteDataConnection, -1, -1);
            return UserCache;
        }

        public static void Register(IConfig getConfig)
        {
            UserCache = new SqliteMemory<string, long>("userCache", UserCacheFactory.SqliteDataConnection, -1, -1);
        }


        public static void InsertUser(string userName, IntPtr p)
        {
            GetUserCache()?.Add(userName, p.ToInt64());
        }

        public static IEnumerable<IntPtr> GetUsers()
        {
            return GetUserCache()?.Values().Select(s => new IntPtr(s));
        }

        public static IntPtr GetUser(string userName)
        {
            // A null cache falls through ?? to 0, giving a zero pointer.
            return new IntPtr(GetUserCache()?.GetOrDefault(userName) ?? 0);
        }
    }
}
