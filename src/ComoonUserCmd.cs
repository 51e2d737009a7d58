/*
 * Script command extensions for an NPC script engine. RegisterCmd yields a table of command names,
 * each mapped to a handler that takes native NPC and player pointers plus raw and parsed
 * parameters. Handlers read those parameters, compute, pick at random or query, and then either
 * write results into script variables through UserVarValue or jump the player to script labels
 * through OutDLL. The SQL commands parse their text with SQLUserCmd.GetSQLString, run each
 * expression through DataCacheFactory and SqlFactory, and spread rows into variable arrays with
 * SQLUserCmd.SetArrayValue. TestOnline records a player in UserCacheFactory, and TestOnlineList
 * later sends every recorded player to @testOnline. All handlers return true except Regex, which
 * reports its match, and Compute, which returns false on an empty expression.
 */
namespace MirPlugin
{
    using MirPlugin.Common;
    using MirPlugin.Data;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Comoon的用户扩充命令
    /// </summary>
    public static class ComoonUserCmd
    {
        /// <summary>
        /// Backing field for DataTable; one instance is shared by every Compute call.
        /// </summary>
        public static System.Data.DataTable _dataTable;

        /// <summary>
        /// 注册脚本命令
        /// </summary>
        public static IEnumerable<EventUserCmdItem> RegisterCmd()
        {
            // Each item pairs a script command name with its handler; $regex is the only
            // Condition, and all the others are Actions.
            yield return new EventUserCmdItem("$ip", UserCmdType.Action, GetIP);
            yield return new EventUserCmdItem("$each", UserCmdType.Action, Each);
            yield return new EventUserCmdItem("$eachSQL", UserCmdType.Action, EachSQL);
            yield return new EventUserCmdItem("$compute", UserCmdType.Action, Compute);
            yield return new EventUserCmdItem("$random", UserCmdType.Action, Random);
            yield return new EventUserCmdItem("$randomRang", UserCmdType.Action, RandomRang);
            yield return new EventUserCmdItem("$randomSQL", UserCmdType.Action, RandomSQL);
            yield return new EventUserCmdItem("$regex", UserCmdType.Condition, Regex);
            yield return new EventUserCmdItem("$guid", UserCmdType.Action, Guid);
            yield return new EventUserCmdItem("$executeGuid", UserCmdType.Action, ExcuteGuid);
            yield return new EventUserCmdItem("$help", UserCmdType.Action, Help);
            yield return new EventUserCmdItem("$testOnline", UserCmdType.Action, TestOnline);
        }

        /// <summary>
        /// Created on first read and used only as an expression evaluator through
        /// DataTable.Compute; no rows are stored in it.
        /// </summary>
        public static System.Data.DataTable DataTable
        {
            get
            {
                if (_dataTable == null)
                    _dataTable = new System.Data.DataTable();
                return _dataTable;
            }
        }

        /// <summary>
        /// One weighted candidate for a draw: id identifies it, probability is its weight, values
        /// carries extra columns, and SetOffset lays it onto the integer range [min, max).
        /// </summary>
        private class RandomEntity
        {
            public int id { get; set; }

            public decimal probability { get; set; }

            public string[] values { get; set; }

            public int min { get; set; }

            public int max { get; set; }

            /// <summary>
            /// Places this entry right after offset and returns the new running offset; both bounds
            /// are scaled by rate and then truncated. Example: offset 0.3, probability 0.25 and
            /// rate 100 give min 30 and max 55, and the method returns 0.55.
            /// </summary>
            public decimal SetOffset(decimal offset, int rate = 1)
            {
                var end = offset + this.probability;
                this.min = (int)(offset * rate);
                this.max = (int)(end * rate);
                return offset + this.probability;
            }
        }

        /// <summary>
        /// 获取IP
        /// </summary>
        public static bool GetIP(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject,
            int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // The raw first parameter names the variable that receives the player's IP address.
            UserVarValue.SetVal(npc, PlayObject, sRawParam1, OutDLL.TPlayObject_sIPaddr(PlayObject));
            return true;
        }


        /// <summary>
        /// 注册用户缓存
        /// </summary>
        public static bool TestOnline(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject,
            int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // The player's name comes from the USERNAME script variable and becomes the cache key
            // for this player's pointer.
            var name = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
            UserCacheFactory.InsertUser(name, PlayObject);
            return true;
        }

        /// <summary>
        /// 触发在线列表
        /// </summary>
        public static void TestOnlineList()
        {
            // Reads whatever pointers the cache holds at this moment; the null and Any checks skip
            // the loop when nothing is stored.
            var users = UserCacheFactory.GetUsers();
            if (users != null && users.Any())
            {
                foreach (var item in users)
                {
                    // Each stored pointer is sent to the @testOnline label of the NPC returned by
                    // TUserEngine_FunctionNPC, not of a calling NPC.
                    OutDLL.TNormNpc_GotoLable(OutDLL.TUserEngine_FunctionNPC(), item, "@testOnline", false);
                }
            }
        }

        /// <summary>
        /// 帮助支持
        /// </summary>
        public static bool Help(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject,
            int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // Help text is read from the key help.<first parameter>, so sParam1 "shop" reads
            // help.shop; a missing or empty entry sends nothing.
            var help = ConfigHelper.Instance.Get($"help.{sParam1}");
            if (!string.IsNullOrEmpty(help))
            {
                // Splits only on CRLF, so text that uses bare LF arrives as one message; empty
                // lines are skipped instead of being sent as blank messages.
                var lines = help.Split(new[] { "\r\n" }, StringSplitOptions.None);
                foreach (var line in lines)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        OutDLL.TBaseObject_SysMsg(PlayObject, line, 0, 255, SysMsgType.t_System);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 执行默认点击
        /// </summary>
        public static bool ExcuteGuid(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject,
            int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // Hands the first parameter straight to OutDLL.ExecuteClick; the NPC and player
            // pointers are not used.
            OutDLL.ExecuteClick(sParam1);
            return true;
        }

        /// <summary>
        /// 获取guid
        /// </summary>
        public static bool Guid(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject,
            int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // Format "N" gives 32 hex digits with no hyphens.
            UserVarValue.SetVal(npc, PlayObject, sRawParam1, System.Guid.NewGuid().ToString("N"));
            return true;
        }

        /// <summary>
        /// 正则
        /// </summary>
        public static bool Regex(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject,
            int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var src = sParam1;
            var reg = sParam2;
            // A new Regex is built on every call from sParam2. No anchors are added, so a match
            // anywhere in sParam1 makes the condition true.
            var p = new System.Text.RegularExpressions.Regex(reg);
            return p.IsMatch(src);
        }

        /// <summary>
        /// SQL 随机
        /// </summary>
        public static bool RandomSQL(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject,
            int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // Parameters: sParam1 is the SQL text, sRawParam2 names the result array, and nParam3
            // is how many rows to draw, where zero or less becomes 1.
            var sql = sParam1;
            var lab = sRawParam2;
            var count = nParam3;
            count = count <= 0 ? 1 : count;
            var sqlsTmp = SQLUserCmd.GetSQLString(sql);
            if (sqlsTmp.success)
            {
                var ds = new List<string[]>();
                foreach (var item in sqlsTmp.ProcExpressionItems)
                {
                    // Expressions that have no cached resource are skipped.
                    var resource = DataCacheFactory.GetResourceCache(item);
                    if (resource == null)
                    {
                        continue;
                    }
                    else if (resource.Len < 3)
                    {
                        // A resource with Len below 3 ends the command at once: an empty array is
                        // written to the label and nothing is drawn.
                        LogHelper.Msg($"exec sql :{sql} error,format small 3");
                        SQLUserCmd.SetArrayValue(new List<string[]>(), 1, lab, (s, o) => UserVarValue.SetVal(npc, PlayObject, s, o == null ? string.Empty : o.ToString()));
                        return true;
                    }
                    var rows = SqlFactory.QuerySQLList(resource.Resource, resource.Len, resource.Cache);
                    ds.AddRange(rows);
                }

                // This takes the shortest row length. It is 0 when no rows were
                // read, and SetArrayValue below then gets -1.
                var minLen = ds == null || !ds.Any() ? 0 : ds.Min(s => s.Length);
                LogHelper.Debug($"rand sql count :{ds.Count}");
                // Rows with fewer than 2 columns are dropped. Column 0 becomes the id, column 1
                // the weight, and the remaining columns become values.
                var randoms = ds.Where(s => s.Length >= 2).Select(item => new RandomEntity { id = item[0].IntegerWrapper(), probability = item[1].DecimalWrapper(), values = item.Skip(2).ToArray() }).ToList();
                LogHelper.Debug($"randoms count :{randoms.Count}");
                var results = new List<string[]>();
                // Each pass draws one row without replacement, so the result holds at most count
                // rows and never more than the pool.
                for (int i = 0; i < count; i++)
                {
                    if (!randoms.Any())
                    {
                        break;
                    }
                    // The shuffle changes where each row sits in the range, but each row's span
                    // still matches its weight.
                    randoms = randoms.OrderBy(s => System.Guid.NewGuid()).ToList();
                    decimal offset = 0;
                    randoms.ForEach(s =>
                    {
                        // Weights are scaled by 100. For example, weights 0.2 and 0.5 in that
                        // order give the ranges [0,20) and [20,70).
                        offset = s.SetOffset(offset, 100);
                    });
                    // The draw spans [0, largest max), so the weights do not need to add up
                    // to any fixed total. Rows that scale to an empty range, such as a probability
                    // below 0.01, can never be hit.
                    var value = RandomCommon.Get(0, randoms.Any() ? randoms.Max(s => s.max) - 1 : 0);
                    LogHelper.Debug($"rand value :{value}");
                    // If no range holds the value, the pass adds nothing but still counts toward
                    // count.
                    var rand = randoms.Where(s => s.min <= value && s.max > value).FirstOrDefault();
                    if (rand != null)
                    {
                        // Removing the winner keeps it from being drawn again; the next pass
                        // rebuilds the ranges from the rows that remain.
                        randoms.Remove(rand);
                        // The output row is the id followed by the extra values, without the
                        // probability column.
                        results.Add(new[] { rand.id.ToString() }.Concat(rand.values).ToArray());
                        LogHelper.Debug($"results count :{results.Count}");
                    }
                }
                // The width passed is the shortest source row less the dropped probability column.
                // For example, source rows of 4 columns give 3: the id and two values.
                SQLUserCmd.SetArrayValue(results, minLen - 1, lab, (s, o) => UserVarValue.SetVal(npc, PlayObject, s, o == null ? string.Empty : o.ToString()));
            }
            else
            {
                LogHelper.Msg($"exec sql :{sql} error");
                // When parsing fails, an empty array is still written to the label.
                SQLUserCmd.SetArrayValue(new List<string[]>(), 4, lab, (s, o) => UserVarValue.SetVal(npc, PlayObject, s, o == null ? string.Empty : o.ToString()));
            }
            return true;
        }


        /// <summary>
        /// 概率事件
        /// </summary>
        public static bool RandomRang(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject,
            int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // sParam1 is a comma list of weights, and each entry's position in the list becomes
            // its id. Zero weights are dropped and the rest are shuffled.
            var rang = sParam1;
            var lab = sRawParam2;
            var kvs = rang.Split(',').Select((s, i) => new RandomEntity { id = i, probability = s.DecimalWrapper() }).Where(s => s.probability != 0).OrderBy(s => System.Guid.NewGuid()).ToList();
            decimal offset = 0;
            // A weight of -1 marks the remainder. Every -1 entry is replaced by a single entry
            // with id -1 whose weight is 100 minus the sum of the others. Example: "30,-1,50"
            // keeps ids 0 and 2 and adds id -1 with weight 20.
            if (kvs.Where(s => s.probability == -1).Any())
            {
                kvs = kvs.Where(s => s.probability != -1).ToList();
                // If only -1 entries were given, the remainder weight is 0, so its range is empty
                // and it can never be hit.
                kvs.Add(new RandomEntity { id = -1, probability = (kvs.Any() ? 100 - kvs.Sum(s => s.probability) : 0) });
            }
            kvs.ForEach(s =>
            {
                // With rate 100 each weight unit spans 100 integers: "30,-1,50" gives widths 3000,
                // 5000 and 2000, a total of 10000.
                offset = s.SetOffset(offset, 100);
            });
            // Draws across the full span of the laid-out ranges, so weights that do not add up to
            // 100 still work.
            var value = RandomCommon.Get(0, kvs.Any() ? kvs.Max(s => s.max) - 1 : 0);
            var item = kvs.Where(s => s.min <= value && s.max > value).FirstOrDefault();
            // Writes the chosen id, or -1 when no range holds the value; a hit on the remainder
            // entry also writes -1.
            UserVarValue.SetVal(npc, PlayObject, lab, item == null ? -1 : item.id);
            return true;
        }


        /// <summary>
        /// 随机
        /// </summary>
        public static bool Random(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject,
            int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // sRawParam1 names the result variable, and nParam2 and nParam3 are the bounds passed
            // to RandomCommon.Get.
            var lab = sRawParam1;
            var start = nParam2;
            var end = nParam3;
            // An end of 0 turns the single number into an upper bound, so nParam2 5 with nParam3 0
            // calls Get(0, 5).
            if (end == 0)
            {
                end = start;
                start = 0;
            }
            UserVarValue.SetVal(npc, PlayObject, lab, RandomCommon.Get(start, end));
            return true;
        }

        /// <summary>
        /// 简易计算
        /// </summary>
        public static bool Compute(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject,
            int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // sParam1 is the expression, sParam2 holds comma-separated arguments or the marker
            // $empty$, and sRawParam3 names the result variable.
            string exp = sParam1;
            var lab = sRawParam3;
            if (string.IsNullOrEmpty(exp))
            {
                LogHelper.Msg("cmd is empty");
                return false;
            }
            try
            {
                // Underscores stand for spaces, so 1_+_2 becomes 1 + 2.
                exp = exp.Replace("_", " ");
                if (sParam2 != "$empty$")
                {
                    // The arguments fill the {0}, {1}… placeholders: "{0}*{1}" with "3,4" becomes
                    // "3*4", which evaluates to 12.
                    exp = string.Format(exp, sParam2.Split(','));
                }
                LogHelper.Debug($"Compute:{exp}");
                // DataTable.Compute evaluates the text with ADO.NET expression syntax; no row
                // filter is given.
                var value = DataTable.Compute(exp, null);
                UserVarValue.SetVal(npc, PlayObject, lab, value == null ? string.Empty : value.ToString());
            }
            catch (Exception ex)
            {
                // Any formatting or evaluation error sets the result variable to an empty string,
                // so the old value does not carry over.
                LogHelper.Msg($"Compute Calculation error！exp:{exp}");
                LogHelper.Debug($"Compute Calculation error！ex:{ex.Message}");
                UserVarValue.SetVal(npc, PlayObject, lab, string.Empty);
            }

            return true;
        }

        /// <summary>
        /// 循环指令
        /// </summary>
        public static bool Each(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject,
            int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // sParam1 is the label to jump to, nParam2 is the number of repetitions, and
            // sRawParam3 is an optional loop variable name. A count of zero or less makes no
            // jumps.
            var lab = sParam1;
            var count = nParam2;
            var loopVar = sRawParam3;
            for (int i = 0; i < count; i++)
            {
                if (!string.IsNullOrEmpty(loopVar))
                {
                    // The loop variable is read back from the second jump on. If the label sets
                    // it to count or higher, the loop stops early. When no variable is named, the
                    // label simply runs count times.
                    if (i > 0 && UserVarValue.GetInt(npc, PlayObject, loopVar) >= count)
                    {
                        break;
                    }
                    // The index is set before each jump, so the label sees 0 through count-1.
                    UserVarValue.SetVal(npc, PlayObject, loopVar, i);
                }
                OutDLL.TNormNpc_GotoLable(npc, PlayObject, lab, false);
            }
            return true;
        }
        /// <summary>
        /// 循环查询结果指令
        /// </summary>
        public static bool EachSQL(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject,
            int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // sParam1 is the label run once per row, sParam2 is the SQL text, and sRawParam3 names
            // the array that receives each row.
            var lab = sParam1;
            var sql = sParam2;
            var arrayLabel = sRawParam3;
            var sqlsTmp = SQLUserCmd.GetSQLString(sql);
            if (sqlsTmp.success)
            {
                var ds = new List<string[]>();
                foreach (var item in sqlsTmp.ProcExpressionItems)
                {
                    var resource = DataCacheFactory.GetResourceCache(item);
                    if (resource == null)
                    {
                        continue;
                    }
                    else if (resource.Len < 0)
                    {
                        LogHelper.Msg($"exec sql :{sql} error,format small 0");
                        SQLUserCmd.SetArrayValue(new string[] { }, arrayLabel, (s, o) => UserVarValue.SetVal(npc, PlayObject, s, o == null ? string.Empty : o.ToString()));
                        return true;
                    }
                    var rows = SqlFactory.QuerySQLList(resource.Resource, resource.Len, resource.Cache);
                    ds.AddRange(rows);
                }

                var minLen = ds == null || !ds.Any() ? 0 : ds.Min(s => s.Length);
                foreach (var selectItem in ds)
                {
                    // Each row is written into the array before the jump, so the label reads the
                    // current row; rows follow the order of the expressions and of each query's
                    // results.
                    SQLUserCmd.SetArrayValue(selectItem, arrayLabel, (s, o) => UserVarValue.SetVal(npc, PlayObject, s, o == null ? string.Empty : o.ToString()));
                    OutDLL.TNormNpc_GotoLable(npc, PlayObject, lab, false);
                }
            }
            else
            {
                LogHelper.Msg($"exec sql :{sql} error");
                // When parsing fails, an empty array is written and no label runs.
                SQLUserCmd.SetArrayValue(new string[] { }, arrayLabel, (s, o) => UserVarValue.SetVal(npc, PlayObject, s, o == null ? string.Empty : o.ToString()));
            }
            return true;
        }
    }
}
