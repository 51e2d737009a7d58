using System;
using System.Collections.Generic;
using System.Linq;

namespace MirPlugin.Common
{
    /// <summary>
    /// Holds at most max entries; an entry older than age seconds is gone (0: no age limit).
    /// When full, the entry with the lowest Rank is evicted first.
    /// </summary>
    public abstract class LeastCacheBase<TKey, TValue> : LeastCache<TKey, TValue>
    {
        /// <summary>
        /// LastUse is a tick of the cache's own Clock, not a time. Hits starts at 1 on Add and
        /// grows on each read.
        /// </summary>
        protected class Entry
        {
            public TValue Value;
            public DateTime Created;
            public long LastUse;
            public long Hits;
        }

        private readonly Dictionary<TKey, Entry> Entries = new Dictionary<TKey, Entry>();
        private readonly int Max;
        private readonly int Age;
        /// <summary>
        /// Rises by one on every Add and every successful read, which gives a strict order of use.
        /// </summary>
        private long Clock;

        protected LeastCacheBase(int max, int age)
        {
            Max = max;
            Age = age;
        }

        /// <summary>
        /// The entry with the lowest rank is evicted first.
        /// </summary>
        protected abstract IComparable Rank(Entry entry);

        private bool Expired(Entry entry)
        {
            // An Age of zero or less turns expiry off. Ages are measured on the local clock.
            return Age > 0 && (DateTime.Now - entry.Created).TotalSeconds > Age;
        }

        public void Add(TKey key, TValue val)
        {
            lock (Entries)
            {
                // Expired entries are purged first, so they make room before any live entry is
                // evicted.
                foreach (var old in Entries.Where(s => Expired(s.Value)).Select(s => s.Key).ToList()) Entries.Remove(old);
                // Replacing an existing key never evicts. With Max at zero or below, an Add still
                // keeps the one new entry.
                if (!Entries.ContainsKey(key) && Entries.Count >= Max && Entries.Count > 0)
                {
                    Entries.Remove(Entries.OrderBy(s => Rank(s.Value)).First().Key);
                }
                // Re-adding a key resets its Created time and its Hits.
                Entries[key] = new Entry { Value = val, Created = DateTime.Now, LastUse = ++Clock, Hits = 1 };
            }
        }

        public TValue GetOrDefault(TKey key)
        {
            lock (Entries)
            {
                Entry entry;
                if (!Entries.TryGetValue(key, out entry)) return default(TValue);
                // Expired entries are removed lazily, here and in Add.
                if (Expired(entry))
                {
                    Entries.Remove(key);
                    return default(TValue);
                }
                entry.LastUse = ++Clock;
                entry.Hits++;
                return entry.Value;
            }
        }

        public TValue[] Values()
        {
            // Expired entries are skipped here but stay stored until Add or a read removes them.
            lock (Entries) return Entries.Values.Where(s => !Expired(s)).Select(s => s.Value).ToArray();
        }

        public int Count()
        {
            lock (Entries) return Entries.Values.Count(s => !Expired(s));
        }

        public void Dispose()
        {
            lock (Entries) Entries.Clear();
        }
    }

    /// <summary>
    /// 最近最少使用: the entry used longest ago goes first
    /// </summary>
    public class LRUCache<TKey, TValue> : LeastCacheBase<TKey, TValue>
    {
        public LRUCache(int max, int age) : base(max, age) { }

        protected override IComparable Rank(Entry entry)
        {
            return entry.LastUse;
        }
    }
}
