/*
 * Holds shared state for tracking each user's consecutive actions. Register reads filter rules
 * from config into GroupItem. Insert records each action by user name in Items and passes repeat
 * users to StatisticsItem.Add. Add checks GroupItem and may send the player to GotoLabel. Register
 * must run before Insert for any rule to match.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using MirPlugin;
using MirPlugin.Data;

namespace MirPlugin.Common
{
    public static class StatisticsFactory
    {
        static IntPtr _qFunction = IntPtr.Zero;

        public static String GotoLabel = String.Empty;

        public static String GotoParams = String.Empty;

        public static Dictionary<string, StatisticsItem> Items = new Dictionary<string, StatisticsItem>();

        public static IList<StatisticsGroupItem> GroupItem = new List<StatisticsGroupItem>();
        /// <summary>
        /// QFunction
        /// </summary>
        public static IntPtr QFunction
        {
            get
            {
                // The engine handle is fetched on first read and cached. A zero result is fetched
                // again on the next read.
                if (_qFunction == IntPtr.Zero)
                {
                    _qFunction = OutDLL.TUserEngine_FunctionNPC();
                }
                return _qFunction;
            }
        }

        public static void Register(IConfig getConfig)
        {
            GotoLabel = getConfig.Get("statisticsLabel");
            GotoParams = getConfig.Get("statisticsParams");

            if (string.IsNullOrEmpty(GotoLabel))
            {
                GotoLabel = "@defaultTick";
            }

            // Reads statisticsFilter_1 up to statisticsFilter_99 and stops at the first empty key,
            // so the numbering must be contiguous.
            for (int i = 1; i < 100; i++)
            {
                var filter = getConfig.Get("statisticsFilter_" + i);
                if (string.IsNullOrEmpty(filter)) break;
                
                // The format is before>interval>current, with spaces removed. For example,
                // "1,2>500>3" yields the pairs (1,3) and (2,3) with interval 500.
                var parts = filter.Replace(" ", string.Empty).Split('>');
                if (parts.Length != 3) {
                    // A malformed entry stops the reading of later filters, but filters already
                    // loaded are kept.
                    LogHelper.Warn("filter error:" + filter); break; 
                }

                var interval = parts[1].IntegerWrapper();
                if (interval == 0)
                {
                    LogHelper.Warn("filter error:" + filter); break;
                }

                // Entries that convert to 0 are dropped from the action lists.
                var actionBefore = parts[0].Split(',').Select(s => s.IntegerWrapper()).Where(s => s!=0);
                var actionCurrent = parts[2].Split(',').Select(s => s.IntegerWrapper()).Where(s => s!=0);

                foreach (var before in actionBefore)
                {
                    foreach (var current in actionCurrent)
                    {
                        GroupItem.Add(new StatisticsGroupItem() { BeforeAction = before, CurrentAction = current, Interval = interval });
                    }
                }
            }

            // OrderBy is stable, so duplicate pairs keep their config order. StatisticsItem uses
            // the first match, so the earliest filter's interval wins.
            GroupItem = GroupItem.OrderBy(s => s.CurrentAction).ThenBy(s => s.BeforeAction).ToList();
            LogHelper.Info("load filter count(" + GroupItem.Count + ")");
        }

        public static Tuple<int, int> Insert(IntPtr baseObject, string userName, int action)
        {
            // A user's first action only records the action and time, and returns (0,0) without
            // checking any filter.
            if (!Items.ContainsKey(userName))
            {
                Items.Add(userName, new StatisticsItem() { LastDate = DateTime.Now, Action = action });
                return new Tuple<int, int>(0, 0);
            }

            return Items[userName].Add(baseObject,action);
        }
    }
}
