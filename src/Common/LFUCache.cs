using System;

namespace MirPlugin.Common
{
    /// <summary>
    /// 最不经常使用: the entry used least often goes first, the one used longest ago among equals
    /// </summary>
    public class LFUCache<TKey, TValue> : LeastCacheBase<TKey, TValue>
    {
        public LFUCache(int max, int age) : base(max, age) { }

        protected override IComparable Rank(Entry entry)
        {
            return Tuple.Create(entry.Hits, entry.LastUse);
        }
    }
}
