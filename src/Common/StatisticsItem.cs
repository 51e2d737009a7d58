/*
 * StatisticsGroupItem is one rule: a previous action, a current action and a maximum gap in
 * milliseconds. StatisticsItem keeps a user's last action and its time. Add measures the gap to
 * the new action. If a rule matches the pair within its Interval, Add writes the details to the
 * player's script variables and jumps to the configured label. It then stores the new action and
 * returns the gap and the previous action.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Design;
using System.Linq;
using MirPlugin;
using MirPlugin.Data;

namespace MirPlugin.Common
{
    public class StatisticsGroupItem
    {
        /// <summary>
        /// 当前的动作
        /// </summary>
        public int CurrentAction { get; set; }

        /// <summary>
        /// 之前的动作
        /// </summary>
        public int BeforeAction { get; set; }

        /// <summary>
        /// 时间间隔
        /// </summary>
        public int Interval { get; set; }
    }

    public class StatisticsItem
    {
        /// <summary>
        /// 上次的日期
        /// </summary>
        public DateTime LastDate { get; set; }

        /// <summary>
        /// 动作
        /// </summary>
        public int Action { get; set; }

        public Tuple<int, int> Add(IntPtr baseObject, int action)
        {
            var now = DateTime.Now;
            // Elapsed milliseconds since the previous action, truncated to int; a longer gap
            // counts as int.MaxValue.
            var tick = (int)Math.Min((now - LastDate).TotalMilliseconds, int.MaxValue);
            // Only the first matching rule, in GroupItem's sorted order, is used.
            var matches = StatisticsFactory.GroupItem.Where(s => s.CurrentAction == action).Where(s => s.BeforeAction == this.Action);
            var filter = matches.FirstOrDefault();
            if (filter != null)
            {
                // Example: with rule 1>500>3, action 1 followed by action 3 400 ms later gives
                // tick 400 <= 500 and triggers. A 600 ms gap does not.
                if (tick <= filter.Interval && !String.IsNullOrEmpty(StatisticsFactory.GotoLabel))
                {
                    if (!String.IsNullOrEmpty(StatisticsFactory.GotoParams))
                    {
                        // The four variables are written before the jump below.
                        UserVarValue.SetVal(StatisticsFactory.QFunction, baseObject, StatisticsFactory.GotoParams + ".CurrentAction", filter.CurrentAction);
                        UserVarValue.SetVal(StatisticsFactory.QFunction, baseObject, StatisticsFactory.GotoParams + ".BeforeAction", filter.BeforeAction);
                        UserVarValue.SetVal(StatisticsFactory.QFunction, baseObject, StatisticsFactory.GotoParams + ".Interval", filter.Interval);
                        UserVarValue.SetVal(StatisticsFactory.QFunction, baseObject, StatisticsFactory.GotoParams + ".tick", tick);
                    }

                    OutDLL.TNormNpc_GotoLable(StatisticsFactory.QFunction, baseObject, StatisticsFactory.GotoLabel, false);
                }
            }

            // The state is updated whether or not a rule fired.
            var before = this.Action;
            this.Action = action;
            this.LastDate = now;
            return new Tuple<int,int>(tick,before);
        }
    }
}
