using System;
using System.Collections.Generic;
using System.Linq;

namespace MirPlugin.Common
{
    /// <summary>
    /// 宝匣物品
    /// </summary>
    public class TreasureBoxItem
    {
        public int idx;
        public int type;
        public int srcIdx;
        public string name;
        public int count;
        public decimal probability;
        public int luck;
        public int fail;
        public int sort;
    }

    /// <summary>
    /// 宝匣: each type is one draw among its items
    /// </summary>
    public class TreasureBox
    {
        private readonly IEnumerable<TreasureBoxItem> Items;

        public TreasureBox(IEnumerable<TreasureBoxItem> items)
        {
            Items = items ?? new TreasureBoxItem[0];
        }

        /// <summary>
        /// Each draw rolls 0 to density - 1 and wins the first item whose running probability
        /// (plus luck where the item takes luck) passes the roll. A draw that wins nothing adds 1
        /// to count and gives the group's fail item once count has reached its fail value, which
        /// resets count to 0. Item1 is the count after opening, Item2 the items won.
        /// </summary>
        public Tuple<decimal, IList<TreasureBoxItem>> Open(decimal count, bool isBind, int density, int luck)
        {
            IList<TreasureBoxItem> result = new List<TreasureBoxItem>();
            foreach (var group in Items.GroupBy(s => s.type))
            {
                var items = group.OrderBy(s => s.sort).ToList();
                var roll = RandomCommon.Get(0, density - 1);
                decimal sum = 0;
                var won = items.FirstOrDefault(s => (sum += s.probability + (s.luck != 0 ? luck : 0)) > roll);
                if (won == null)
                {
                    count++;
                    won = items.FirstOrDefault(s => s.fail > 0 && s.fail <= count);
                    if (won != null) count = 0;
                }
                if (won != null) result.Add(won);
            }
            return Tuple.Create(count, result);
        }
    }
}
