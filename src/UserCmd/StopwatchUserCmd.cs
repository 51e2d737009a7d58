/*
 * Times an interval separately for each player through two script commands. $sw_start creates or
 * restarts a Stopwatch stored under the player pointer in a shared concurrent dictionary. $sw_stop
 * stops that player's watch and reports the elapsed time, either into a script variable or as a
 * system message. Start has to run before Stop for a useful reading; otherwise Stop measures a new
 * watch that was never started and reports zero.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;

namespace MirPlugin.UserCmd
{
    /// <summary>
    /// Each player has a stopwatch of its own, so a start from one player's script does not restart
    /// another's.
    /// </summary>
    public static class StopwatchUserCmd
    {
        /// <summary>
        /// watch, per player
        /// </summary>
        public static ConcurrentDictionary<IntPtr, Stopwatch> watches { get; } = new ConcurrentDictionary<IntPtr, Stopwatch>();
        /// <summary>
        /// 注册秒表指令
        /// </summary>
        public static IEnumerable<EventUserCmdItem> RegisterCmd()
        {
            // Each entry binds a script command name to its handler; both commands are actions
            // that return true.
            yield return new EventUserCmdItem("$sw_start", UserCmdType.Action, Start);
            yield return new EventUserCmdItem("$sw_stop", UserCmdType.Action, Stop);
        }
        /// <summary>
        /// 秒表开始
        /// 参数格式:$sw_start()
        /// </summary>
        public static bool Start(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
            string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            Stopwatch watch;
            // The first start for a player stores a new running watch; later starts reuse the
            // stored one.
            if (!watches.TryGetValue(PlayObject, out watch))
            {
                watches[PlayObject] = Stopwatch.StartNew();
            }
            else
            {
                // Restart sets the elapsed time back to zero and starts counting again, so a
                // second $sw_start discards the earlier interval.
                watch.Restart();
            }
            return true;
        }

        /// <summary>
        /// 秒表结束
        /// 参数格式:$sw_stop(结果变量参数,单位s表示返回结果是毫秒，单位m表示返回结果是秒，其它则提示秒)
        /// </summary>
        public static bool Stop(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
            string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            Stopwatch watch;
            // With no prior $sw_start for this player, a temporary unstarted watch is used and not
            // stored, so every unit reports 0.
            if (!watches.TryGetValue(PlayObject, out watch))
            {
                watch = new Stopwatch();
            }
            // The stopped watch stays in the dictionary, so repeated $sw_stop calls report the
            // same frozen total until the next $sw_start.
            watch.Stop();
            //结果变量参数
            string resultParam = sRawParam1;
            //单位s表示返回结果是毫秒，单位m表示返回结果是秒，其它则提示秒
            var unit = sParam2;
            // The unit is compared in lower case, so "S" and "s" match; empty or unrecognised
            // units fall through to the chat message.
            if (!string.IsNullOrEmpty(unit))
            {
                unit = unit.ToLower();
                if (unit == "s")
                {
                    UserVarValue.SetVal(npc, PlayObject, resultParam, (int)(watch.ElapsedMilliseconds));
                    return true;
                }
                else if (unit == "m")
                {
                    // Float division then int cast truncates, e.g. 2500 ms gives 2.5 and stores 2.
                    UserVarValue.SetVal(npc, PlayObject, resultParam, (int)(watch.ElapsedMilliseconds / 1000f));
                    return true;
                }
            }
            // This path writes no variable and always reports whole seconds, truncated the same
            // way as unit "m".
            OutDLL.TBaseObject_SysMsg(PlayObject, "时钟运行时间:" + (int)(watch.ElapsedMilliseconds / 1000f) + "秒", 0, 255, SysMsgType.t_System);
            return true;
        }
    }
}
