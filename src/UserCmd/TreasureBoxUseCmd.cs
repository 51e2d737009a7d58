/*
 * Implements $box_open, which draws items from a treasure box for a player. It loads the box's
 * rows with an SQL text taken from a resource cache keyed by box id, or else with a built-in
 * query, and maps each row into a TreasureBoxItem by column position. A TreasureBox built from
 * those rows is opened with the current value of the player's count variable. The returned decimal
 * is written back to that variable, and the drawn items go as three-column rows into the result
 * array variable. Adpat and Adpats parse a comma- and pipe-delimited text form of the same items.
 */
using MirPlugin.Common;
using MirPlugin.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MirPlugin.UserCmd
{
    /// <summary>
    /// 宝匣指令
    /// </summary>
    public static class TreasureBoxUseCmd
    {
        /// <summary>
        /// 注册宝匣指令
        /// </summary>
        public static IEnumerable<EventUserCmdItem> RegisterCmd()
        {
            yield return new EventUserCmdItem("$box_open", UserCmdType.Action, OpenSQL);
        }

        /// <summary>
        /// 打开宝箱
        /// 参数格式:$box_open(置返回值的变量,宝箱id,消耗的标识(可为空),概率密度,是否绑定,幸运值,失败通知(可为0))
        /// </summary>
        public static bool OpenSQL(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
            string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            //置返回值的变量
            string resultParam = sRawParam1;
            //宝箱id
            int boxIdx = nParam2;
            //消耗的标识
            string countParam = sRawParam3;
            //概率密度
            int probabilityPercentage = nParam4;
            // The probability density has a floor of 100, e.g. 50 becomes 100 while 500 is kept.
            if (probabilityPercentage < 100)
            {
                probabilityPercentage = 100;
            }
            //是否绑定
            bool isBind = nParam5 > 0;
            //幸运值
            int luck = nParam6;
            //返回物品
            string sql = string.Empty;
            // When a cached resource exists for this box id, its text replaces the built-in query,
            // so it must return the same nine columns in the same order.
            var cache = Common.DataCacheFactory.GetResourceCache(ConfigConst.GetConfig(ConfigConst.treasureBoxSetSql), boxIdx);
            if (cache != null)
            {
                sql = cache.Resource;
            }
            else
            {
                // Columns here appear in the order the mapper below reads them (idx, type, srcIdx,
                // name, count, probability, luck, fail, sort). boxIdx is an int, so only digits
                // are inserted into the text.
                sql = string.Format(@"select box.idx,box.type,box.srcIDx,std.name,box.count,box.probability,box.luck,box.fail,box.sort from treasureBox box
                    join stditems std on std.idx = srcIdx
                    where box.idx = {0}
                    order by type,sort", boxIdx);
            }
            LogHelper.SQL("open box sql:" + sql);
            // Each field is read by an incrementing position, so adding or reordering selected
            // columns requires the same change in this mapper.
            var items = Data.SqlFactory.Instance.Reader<Common.TreasureBoxItem>(sql, (seg, o) =>
             {
                 int index = 0;
                 o.idx = Data.SqlFactory.Instance.ConvertInt(seg, index++);
                 o.type = Data.SqlFactory.Instance.ConvertInt(seg, index++);
                 o.srcIdx = Data.SqlFactory.Instance.ConvertInt(seg, index++);
                 o.name = Data.SqlFactory.Instance.ConvertString(seg, index++);
                 o.count = Data.SqlFactory.Instance.ConvertInt(seg, index++);
                 o.probability = Data.SqlFactory.Instance.ConvertDecimal(seg, index++);
                 o.luck = Data.SqlFactory.Instance.ConvertInt(seg, index++);
                 o.fail = Data.SqlFactory.Instance.ConvertInt(seg, index++);
                 o.sort = Data.SqlFactory.Instance.ConvertInt(seg, index++);
             });
            // Only building and opening the box are inside this block; errors from the query above
            // reach the caller instead of being logged here.
            try
            {
                TreasureBox box = new Common.TreasureBox(items);
                // The value of the countParam variable is passed to Open, and the first value of
                // the result is written back to that same variable.
                Tuple<decimal, IList<TreasureBoxItem>> result = box.Open(UserVarValue.GetInt(npc, PlayObject, countParam), isBind, probabilityPercentage, luck);
                // A null result writes no variables but still counts as success.
                if (result != null)
                {
                    UserVarValue.SetVal(npc, PlayObject, countParam, result.Item1.ToString());
                    if (result.Item2 != null)
                    {
                        // Items with an empty name are dropped. Each remaining item becomes {
                        // srcIdx, name, count }, e.g. an item with id 10, name "X" and count 2
                        // gives { "10", "X", "2" }.
                        List<string[]> sets = result.Item2.Where(s => !string.IsNullOrEmpty(s.name)).Select(s => new string[] { s.srcIdx.ToString(), s.name, s.count.ToString() }).ToList();
                        SQLUserCmd.SetArrayValue(sets, 3, resultParam, (s, o) =>
                        {
                            // The callback writes each generated variable name and value for the
                            // player, storing null as an empty string.
                            UserVarValue.SetVal(npc, PlayObject, s, o == null ? string.Empty : o.ToString());
                        });
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The message goes to the normal log and the stack trace to the warning log, and
                // the command then returns false.
                LogHelper.Msg("open Treasure Box error,ex:" + ex.Message);
                LogHelper.Warn("open Treasure Box error,ex:" + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// npc自定义变量解析为类
        /// </summary>
        private static TreasureBoxItem Adpat(string str)
        {
            string[] arr = str.Split('|');
            TreasureBoxItem item = new TreasureBoxItem();
            // Fewer than three pipe fields throws, so idx and srcIdx are always present and only
            // fields four to nine can fall back to defaults.
            if (arr.Length <= 2)
            {
                throw new Exception("Adpat TreasureBoxItem error,str:" + str);
            }
            // This text form puts srcIdx second and type third, unlike the SQL column order. For
            // example, "1|2|3" gives idx 1, srcIdx 2, type 3, with the rest empty or 0.
            item.idx = arr.Length >= 1 ? ConvertClass.IntegerWrapper(arr[0]) : 0;
            item.srcIdx = arr.Length >= 2 ? ConvertClass.IntegerWrapper(arr[1]) : 0;
            item.type = arr.Length >= 3 ? ConvertClass.IntegerWrapper(arr[2]) : 0;
            item.name = arr.Length >= 4 ? ConvertClass.StringWrapper(arr[3]) : string.Empty;
            item.count = arr.Length >= 5 ? ConvertClass.IntegerWrapper(arr[4]) : 0;
            item.probability = arr.Length >= 6 ? ConvertClass.DecimalWrapper(arr[5]) : 0;
            item.luck = arr.Length >= 7 ? ConvertClass.IntegerWrapper(arr[6]) : 0;
            item.fail = arr.Length >= 8 ? ConvertClass.IntegerWrapper(arr[7]) : 0;
            item.sort = arr.Length >= 9 ? ConvertClass.IntegerWrapper(arr[8]) : 0;
            return item;
        }

        /// <summary>
        /// npc自定义变量解析为类
        /// </summary>
        private static IEnumerable<TreasureBoxItem> Adpats(string str)
        {
            // Empty segments from stray commas are skipped. The query is lazy, so parse exceptions
            // from Adpat appear only when the result is enumerated, in sort then type order.
            var items = str.Split(',').Where(s => !string.IsNullOrEmpty(s)).Select(s => Adpat(s)).OrderBy(s => s.sort).ThenBy(s => s.type);
            return items;
        }
    }
}
