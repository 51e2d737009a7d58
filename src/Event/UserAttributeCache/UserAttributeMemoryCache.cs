using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MirPlugin.Data;

namespace MirPlugin.Event.UserAttributeCache
{
    /// <summary>
    /// In-process store of attribute items per character name, and of MonsterAttribute rows per
    /// monster name.
    /// </summary>
    public class UserAttributeMemoryCache : IUserAttributeCacheEvent
    {
        /// <summary>
        /// Each character's list is locked on itself for every read and write.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<UserAttrItem>> Users = new ConcurrentDictionary<string, List<UserAttrItem>>();

        /// <summary>
        /// Replaced as a whole by Init and never changed in place, so a reader sees either the old
        /// dictionary or the new one.
        /// </summary>
        private Dictionary<string, List<UserAttrItem>> Monsters = new Dictionary<string, List<UserAttrItem>>();

        /// <summary>
        /// Drops every user entry and reloads MonsterAttribute; a failed load is only logged.
        /// </summary>
        public void Init()
        {
            // Users are dropped before the load, so even a failed load clears them.
            Users.Clear();
            try
            {
                // When the table is missing, the load fails, or SqlFactory.Instance is null, the
                // previous Monsters stays.
                if (SqlFactory.Instance != null && SqlFactory.Instance.IsExist("MonsterAttribute"))
                {
                    var sql = "select monName,type,attrType,valueType,value from MonsterAttribute";
                    // The monster name is stored in userName. expireDate MaxValue means these rows
                    // never expire.
                    Monsters = SqlFactory.Instance.Reader(sql, seg => new UserAttrItem
                    {
                        userName = SqlFactory.Instance.ConvertString(seg, 0),
                        type = SqlFactory.Instance.ConvertInt(seg, 1),
                        attrType = SqlFactory.Instance.ConvertInt(seg, 2),
                        valueType = SqlFactory.Instance.ConvertInt(seg, 3),
                        value = SqlFactory.Instance.ConvertDecimal(seg, 4),
                        expireDate = DateTime.MaxValue
                    }).GroupBy(s => s.userName).ToDictionary(s => s.Key, s => s.ToList());
                }
                // Logged even when the table does not exist.
                LogHelper.Info("load memory attribute cache successfull");
            }
            catch (Exception ex)
            {
                LogHelper.Warn($"reader MonsterAttribute ,ex:{ex.Message}");
            }
        }

        public void Clear()
        {
            Init();
        }

        public void DeleteExpire()
        {
            foreach (var items in Users.Values)
            {
                lock (items) items.RemoveAll(s => s.expireDate <= DateTime.Now);
            }
        }

        public void OfflineUser(IntPtr baseObject, string userName)
        {
            List<UserAttrItem> items;
            Users.TryRemove(userName, out items);
        }

        private List<UserAttrItem> GetItems(string userName)
        {
            // Only writers create a list. Query uses TryGetValue, so reading an unknown name adds
            // nothing.
            return Users.GetOrAdd(userName, s => new List<UserAttrItem>());
        }

        /// <summary>
        /// Unexpired items of the character that match where (all when where is null).
        /// </summary>
        private List<UserAttrItem> Query(string userName, Func<UserAttrItem, bool> where)
        {
            List<UserAttrItem> items;
            if (!Users.TryGetValue(userName, out items)) return new List<UserAttrItem>();
            lock (items)
            {
                // Expired items are filtered out but stay in the list until DeleteExpire or
                // DeleteItem removes them. The results are Copy() values taken under the lock.
                return items.Where(s => s.expireDate > DateTime.Now && (where == null || where(s))).Select(s => s.Copy()).ToList();
            }
        }

        public IEnumerable<UserAttrItem> QueryUserItem(IntPtr baseObject, string userName, Func<UserAttrItem, bool> where = null)
        {
            return Query(userName, where);
        }

        public void DeleteItem(IntPtr baseObject, string userName, Func<UserAttrItem, bool> where = null)
        {
            var items = GetItems(userName);
            // A null where removes every item of the character, expired ones included.
            lock (items) items.RemoveAll(s => where == null || where(s));
        }

        public void CleanTypeValue(IntPtr baseObject, string userName, Func<UserAttrItem, bool> where = null)
        {
            var items = GetItems(userName);
            lock (items)
            {
                // Items stay with value 0 and keep their expiry, so the keys remain present.
                foreach (var item in items.Where(s => where == null || where(s))) item.value = 0;
            }
        }

        public void Set(IntPtr baseObject, string userName, int type, IEnumerable<AttributeIdxDetail> source, TimeSpan timeSpan)
        {
            if (source == null) return;
            // Entries with a negative Type are skipped.
            foreach (var s in source.Where(s => s.Type >= 0))
            {
                Set(baseObject, userName, type, s.Type, s.ValueType, s.Value, timeSpan);
            }
        }

        public void Set(IntPtr baseObject, string userName, int type, int attrType, int valueType, decimal value, TimeSpan timeSpan)
        {
            // One item per (type, attrType, valueType): a new Set replaces the old item, while a
            // different type adds another.
            var items = GetItems(userName);
            lock (items)
            {
                items.RemoveAll(s => s.type == type && s.attrType == attrType && s.valueType == valueType);
                // TimeSpan.MinValue means never expires; any other span expires at now plus the
                // span.
                items.Add(new UserAttrItem
                {
                    userName = userName,
                    type = type,
                    attrType = attrType,
                    valueType = valueType,
                    value = value,
                    expireDate = timeSpan == TimeSpan.MinValue ? DateTime.MaxValue : DateTime.Now.Add(timeSpan)
                });
            }
        }

        /// <summary>
        /// Per attrType: Item1 sums the valueType 0 values, Item2 the valueType 1 values.
        /// </summary>
        private static Dictionary<int, Tuple<decimal, decimal>> Pivot(IEnumerable<UserAttrItem> items)
        {
            // Example: for attrType 6, valueType 0 values 8 and 1 and valueType 1 value 25 give
            // (9, 25). A valueType 2 value is ignored.
            return items.GroupBy(s => s.attrType).ToDictionary(s => s.Key, s => Tuple.Create(
                s.Where(t => t.valueType == 0).Sum(t => t.value),
                s.Where(t => t.valueType == 1).Sum(t => t.value)));
        }

        public Dictionary<int, Tuple<decimal, decimal>> QueryAttritube(IntPtr baseObject, string userName, Func<UserAttrItem, bool> where = null)
        {
            return Pivot(Query(userName, where));
        }

        public Dictionary<int, Tuple<decimal, decimal>> QueryMonsterAttritube(IntPtr baseObject, string userName, Func<UserAttrItem, bool> where = null)
        {
            List<UserAttrItem> items;
            // A null or unknown monster name gives an empty result. Monster rows are not filtered
            // by expiry.
            if (userName == null || !Monsters.TryGetValue(userName, out items)) return new Dictionary<int, Tuple<decimal, decimal>>();
            return Pivot(items.Where(s => where == null || where(s)));
        }
    }
}
