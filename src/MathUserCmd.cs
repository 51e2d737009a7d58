/*
 * Provides the numeric script commands: two conditions that test a number, and four actions that
 * compute a number and write it to a script variable. RegisterCmd pairs each handler with its '$'
 * key and command type. The registry in MirEvent.cs gives each pair an ID and dispatches calls by
 * ID to these handlers. Every handler takes the same host argument list. Lists arrive as
 * comma-separated text in the sParam slots and are converted entry by entry. The nParam slots are
 * used as integers, and sRawParam slots name the variables that actions write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MirPlugin.Data;

namespace MirPlugin
{
    public static class MathUserCmd
    {
        /// <summary>
        /// Iterator method, so each enumeration creates new item objects. Condition entries return
        /// their test result to the script, while Action entries write a variable.
        /// </summary>
        public static IEnumerable<EventUserCmdItem> RegisterCmd()
        {
            yield return new EventUserCmdItem("$contains", UserCmdType.Condition, Contains);
            yield return new EventUserCmdItem("$checkInt", UserCmdType.Condition, Check);
            yield return new EventUserCmdItem("$max", UserCmdType.Action, Max);
            yield return new EventUserCmdItem("$min", UserCmdType.Action, Min);
            yield return new EventUserCmdItem("$range", UserCmdType.Action, Range);
            yield return new EventUserCmdItem("$percentage", UserCmdType.Action, Percentage);
        }


        /// <summary>
        /// Writes nParam1, scaled by the sum of the percentages listed in sParam2, into the
        /// variable named by sRawParam3. For example, "50,50" sums to 100, so the variable receives
        /// nParam1 unchanged. Always reports success.
        /// </summary>
        public static bool Percentage(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject
          , int nCmdCode
          , string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10
          , string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            int val = nParam1;
            var targetVar = sRawParam3;


            // A null or empty sParam2 is split as an empty string, which yields one empty entry
            // rather than no entries.
            var percentageSum = (string.IsNullOrEmpty(sParam2) ? string.Empty : sParam2).Split(',').Select(s => ConvertClass.DecimalWrapper(s)).Sum();
            // The cast to int drops any fractional part of the scaled value.
            var newVal = (int)(val * (percentageSum / 100));
            UserVarValue.SetVal(npc, PlayObject, targetVar, newVal);


            return true;
        }


        // $range[1,5|6,7|8,9|10,9999,100,200,300|400][var1,var2]
        public static bool Range(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject
        , int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4
        , string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // Parses sParam1 into bound pairs: '|' separates pairs and ',' separates the low bound
            // from the high bound, so "1,5|6,7" becomes {1,5} and {6,7}.
            var numberRange = sParam1.Split('|').Select(s => s.Split(',').Select(t => ConvertClass.IntegerWrapper(t)).ToArray()).ToArray();
            // Any group without exactly two numbers stops the command with a logged message and a
            // false result, before any variable is written.
            if (numberRange.Where(s => s.Length != 2).Any())
            {
                LogHelper.Msg($"参数1必须是1,5|6,7|8,9|10,9999格式!");
                return false;
            }

            var defValArr = sParam2.Split(',');
            // sParam2 must list one output value per pair, matched by position.
            if (numberRange.Count() != defValArr.Length)
            {
                LogHelper.Msg($"参数1和参数2不匹配!");
                return false;
            }

            var val = nParam3;
            var targetVar = sRawParam4;

            // Without a fifth raw argument, an unmatched value writes -1; otherwise nParam5 is the
            // fallback.
            var defVal = -1;
            if (!string.IsNullOrEmpty(sRawParam5))
            {
                defVal = nParam5;
            }

            // Bounds are inclusive and pairs are tried in order, so with overlapping pairs the
            // first one wins. Example: with sParam1 "1,5|6,7", sParam2 "100,200" and nParam3 6,
            // the value fails 1..5, matches 6..7, and writes 200.
            for (int i = 0; i < defValArr.Length; i++)
            {
                if (val < numberRange[i][0] || val > numberRange[i][1])
                    continue;
                UserVarValue.SetVal(npc, PlayObject, targetVar, ConvertClass.IntegerWrapper(defValArr[i]));
                return true;
            }

            // Reached only when no pair contains the value; the command still succeeds.
            UserVarValue.SetVal(npc, PlayObject, targetVar, defVal);
            return true;
        }



        // $min[1,2,3,4][var1]
        public static bool Min(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject
          , int nCmdCode
          , string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10
          , string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4
          , string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // Writes the smallest listed number into the variable named by sRawParam2, so "3,1,2"
            // writes 1. Split always yields at least one entry, so Min always has input.
            var numArr = sParam1.Split(',').Select(s => ConvertClass.IntegerWrapper(s));
            UserVarValue.SetVal(npc, PlayObject, sRawParam2, numArr.Min());
            return true;
        }

        // $max[1,2,3,4][var1]
        public static bool Max(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject
          , int nCmdCode
          , string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10
          , string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4
          , string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // Parses the list the same way as Min; "3,1,2" writes 3.
            var numArr = sParam1.Split(',').Select(s => ConvertClass.IntegerWrapper(s));
            UserVarValue.SetVal(npc, PlayObject, sRawParam2, numArr.Max());
            return true;
        }


        // 数字型判断
        // $checkInt[1,<,2]
        public static bool Check(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject
          , int nCmdCode
          , string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10
          , string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4
          , string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // Compares nParam1 with nParam3, and the two-bound operators also use nParam4 as the
            // upper bound. sParam2 must match an operator exactly.
            int val = nParam1;
            var comparison = sParam2;
            int val2 = nParam3;
            int val3 = nParam4;
            switch (comparison)
            {
                case ">":
                    {
                        return val > val2;
                    }
                case "<":
                    {
                        return val < val2;
                    }
                case "=":
                    {
                        return val == val2;
                    }
                case ">=":
                    {
                        return val >= val2;
                    }
                case "<=":
                    {
                        return val <= val2;
                    }
                case "!=":
                    {
                        return val != val2;
                    }
                // Parentheses mean both bounds are excluded, and a trailing '=' means both are
                // included. The '!' forms are the exact negations. With bounds 1 and 5, the value
                // 5 fails "()" but passes "()=".
                case "()":
                    {
                        return val > val2 && val < val3;
                    }
                case "!()":
                    {
                        return val <= val2 || val >= val3;
                    }
                case "()=":
                    {
                        return val >= val2 && val <= val3;
                    }
                case "!()=":
                    {
                        return val < val2 || val > val3;
                    }
                // An unknown operator logs the symbol and fails the condition.
                default:
                    {
                        LogHelper.Msg($"命令输入错误,符号{comparison}不支持");

                        return false;
                    }
            }
        }

        // 数字型包含
        public static bool Contains(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject
          , int nCmdCode
          , string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10
          , string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4
          , string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // True when nParam1 equals any comma-separated entry of sParam2 after conversion, so 3
            // against "1,3,5" gives true.
            int val = nParam1;
            string val2 = sParam2;
            var collection = val2.Split(',').Select(s => ConvertClass.IntegerWrapper(s));
            return collection.Contains(val);
        }
    }




}
