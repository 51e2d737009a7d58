/*
 * Registers string commands for the script engine and implements them over per-player script
 * variables, which are read and written through UserVarValue. Conditions test a string's length,
 * equality, emptiness or the position of a character. Actions join or format strings, split
 * strings into variables, or run a JavaScript formatter. A list is stored as name[i] plus
 * name.len; $split writes it and $format2 reads it. A table is stored as name[i][j] plus name.len
 * (rows) and name.cnt (columns); $split2 writes it, and $format3 and $js_lview read it, so the
 * table must be filled first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using MirPlugin.Data;

namespace MirPlugin
{
    public static class StringUserCmd
    {
        /// <summary>
        /// Yields the command table. Every action here returns true, while each condition returns
        /// the outcome of its test.
        /// </summary>
        public static IEnumerable<EventUserCmdItem> RegisterCmd()
        {
            yield return new EventUserCmdItem("$len", UserCmdType.Condition, Len);
            yield return new EventUserCmdItem("$compare", UserCmdType.Condition, Compare);
            yield return new EventUserCmdItem("$empty", UserCmdType.Condition, Empty);

            yield return new EventUserCmdItem("$join", UserCmdType.Action, Join);
            yield return new EventUserCmdItem("$split", UserCmdType.Action, Split);
            yield return new EventUserCmdItem("$split2", UserCmdType.Action, SplitEx);
            yield return new EventUserCmdItem("$indexof", UserCmdType.Condition, IndexOf);
            yield return new EventUserCmdItem("$format", UserCmdType.Action, Format);
            yield return new EventUserCmdItem("$format2", UserCmdType.Action, Format2);
            yield return new EventUserCmdItem("$format3", UserCmdType.Action, Format3);

            yield return new EventUserCmdItem("$js_view", UserCmdType.Action, JSView);
            yield return new EventUserCmdItem("$js_lview", UserCmdType.Action, JSListView);
        }

        #region 动作区域
        /// <summary>
        /// $js_lview[sParam1][sRawParam2][sRawParam3]
        /// </summary>
        public static bool JSListView(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // Rebuilds the table named by sRawParam2 into one string array per row. For a table
            // with len 2 and cnt 3, this reads name[0][0] through name[1][2].
            var strJS = sParam1;
            var valName = sRawParam2;
            // Rows and columns come from the .len and .cnt variables that $split2 writes. When
            // either count is zero the loops do nothing, so the script gets an empty list or empty
            // rows.
            var valLen = ConvertClass.IntegerWrapper(UserVarValue.GetString(npc, PlayObject, valName + ".len"));
            var valCnt = ConvertClass.IntegerWrapper(UserVarValue.GetString(npc, PlayObject, valName + ".cnt"));
            var lstParams = new List<string[]>();
            for (var i = 0; i < valLen; i++)
            {
                var paramArr = new string[valCnt];
                for (var j = 0; j < valCnt; j++)
                {
                    paramArr[j] = UserVarValue.GetString(npc, PlayObject, key: $"{valName}[{i}][{j}]");
                }
                lstParams.Add(paramArr);
            }

            var valCode = sRawParam3;
            // The engine name joins a fixed prefix with the script text, so the same script used
            // by $js_view and by $js_lview gets two distinct names.
            var engineName = $"jsListView&&{strJS}";
            var sResult = Common.JsManage.JsFormat(engineName, strJS, lstParams);
            // The result goes to the variable whose name is given raw in sRawParam3, not to its
            // expanded value.
            UserVarValue.SetVal(npc, PlayObject, valCode, sResult);
            return true;
        }

        /// <summary>
        /// $js_view[sParam1][sParam2][sRawParam3]
        /// </summary>
        public static bool JSView(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var strJS = sParam1;
            var strPar = sParam2;
            var lstParams = new string[0];
            // The literal $empty$ stands for no arguments. Any other text, even an empty string,
            // is split on commas, so "a,b" gives two arguments and "" gives one empty argument.
            if (strPar == "$empty$")
            {
                lstParams = new string[0];
            }
            else
            {
                lstParams = strPar.Split(',');
            }
            var valCode = sRawParam3;
            var engineName = $"jsView&&{strJS}";
            var sResult = Common.JsManage.JsFormat(engineName, strJS, lstParams);
            UserVarValue.SetVal(npc, PlayObject, valCode, sResult);
            return true;
        }


        /// <summary>
        /// [&$format3<"{0}.{1}", sRawParam1[*], sRawParam3]
        /// </summary>
        public static bool Format3(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var varName = sRawParam1;

            var formatStr = sParam2;
            var resultVar = sRawParam3;

            // len is the row count and cnt the column count of the table, as written by $split2.
            var varLen = ConvertClass.IntegerWrapper(UserVarValue.GetString(npc, PlayObject, $"{varName}.len"));
            var varCnt = ConvertClass.IntegerWrapper(UserVarValue.GetString(npc, PlayObject, $"{varName}.cnt"));

            var resultStr = new System.Text.StringBuilder();
            // Each row is formatted on its own and appended with no separator. With format
            // "{0}.{1};" and rows (a,b),(c,d), the result is "a.b;c.d;".
            for (int i = 0; i < varLen; i++)
            {
                var values = new String[varCnt];
                for (int j = 0; j < varCnt; j++)
                {
                    values[j] = UserVarValue.GetString(npc, PlayObject, key: $"{varName}[{i}][{j}]");
                }

                // Null cells become empty strings first. The format may use placeholders only up
                // to {cnt-1}; a higher index makes string.Format throw a FormatException.
                resultStr.Append(string.Format(formatStr, values.Select(s => s ?? string.Empty).ToArray()));
            }

            // The result variable is written even when the table has no rows, and in that case it
            // becomes an empty string.
            UserVarValue.SetVal(npc, PlayObject, resultVar, resultStr.ToString());
            return true;
        }

        /// <summary>
        /// [&$format2<"{0}", sRawParam1, sParam2, sRawParam3[*]>]
        /// $format2[sRawParam1][sParam2][sRawParam3]
        /// </summary>
        public static bool Format2(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // Unlike $format, the result variable is the first parameter, and the values come from
            // the list named by sRawParam3, as written by $split.
            var formatStr = sParam2;
            var resultVar = sRawParam1;
            var valNames = sRawParam3;

            // With list.len 3, this passes list[0], list[1] and list[2] as {0} to {2}. Null
            // entries are replaced with empty strings.
            var valLen = ConvertClass.IntegerWrapper(UserVarValue.GetString(npc, PlayObject, $"{valNames}.len"));
            var values = new String[valLen];
            for (var i = 0; i < valLen; i++)
            {
                values[i] = UserVarValue.GetString(npc, PlayObject, key: $"{valNames}[{i}]");
            }
            UserVarValue.SetVal(npc, PlayObject, resultVar, string.Format(formatStr, values.Select(s => s ?? string.Empty).ToArray()));
            return true;
        }

        /// <summary>
        /// [&$format< "{0}", sRawParam1, sParam2, sParam3, sParam4, sParam5, sParam6, sParam7][$split< "\n",sParam10[*],sRawParam11]]
        /// </summary>
        public static bool Format(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // The format string is sParam2, and the result goes to the variable named raw by
            // sRawParam1.
            var formatStr = sParam2;
            var resultVar = sRawParam1;
            // Values are sParam3 to sParam10 in order, but null or empty ones are dropped before
            // formatting, so placeholder numbers follow the remaining values. With sParam3 empty
            // and sParam4 "x", {0} becomes "x".
            var valParams = new List<String>();
            valParams.Add(sParam3);
            valParams.Add(sParam4);
            valParams.Add(sParam5);
            valParams.Add(sParam6);
            valParams.Add(sParam7);
            valParams.Add(sParam8);
            valParams.Add(sParam9);
            valParams.Add(sParam10);
            UserVarValue.SetVal(npc, PlayObject, resultVar, string.Format(formatStr, valParams.Where(s => !string.IsNullOrEmpty(s)).ToArray()));
            return true;
        }

        //[&indexof $TokenMessage(a,"|",1) $count(|)]
        /// <summary>
        /// [sParam1, sParam2, sParam3, sParam4, sRawParam5]
        /// </summary>
        public static bool IndexOf(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var strValue = sParam1;
            // Only the first character of sParam2 is searched for. IndexOf gives its zero-based
            // position, or -1 when it is absent, so "<" with 0 tests that the character is
            // missing.
            var charSplit = sParam2.FirstOrDefault();
            var index = strValue.IndexOf(charSplit);

            var operatorStr = sParam3;
            var targetIndex = nParam4;
            // Compares that position with nParam4 using the operator text in sParam3. Any other
            // operator makes the condition false.
            switch (operatorStr)
            {
                case ">":
                    return index > targetIndex;
                case ">=":
                    return index >= targetIndex;
                case "=":
                    return index == targetIndex;
                case "<":
                    return index < targetIndex;
                case "<=":
                    return index <= targetIndex;
            }

            return false;
        }

        //$split<"|",sRawParam1,"+",sRawParam2>
        /// <summary>
        /// $split2[sRawParam1][sParam2][sParam3][sRawParam4]
        /// </summary>
        public static bool SplitEx(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var strValue = sParam1;
            // Only the first character of sParam2 and of sParam3 is used. If either parameter is
            // empty, no cells are written and len and cnt are both set to 0.
            var charSplit1 = sParam2.FirstOrDefault();
            var charSplit2 = sParam3.FirstOrDefault();
            var resultVar = sRawParam4;

            var tmpLength = 0;
            var finalLength = 0;
            if (charSplit1 != 0 && charSplit2 != 0)
            {
                // The first separator splits rows and the second splits columns. "a+b|c+d" with |
                // and + writes name[0][0]=a, name[0][1]=b, name[1][0]=c and name[1][1]=d, with len
                // 2 and cnt 2.
                var values = strValue.Split(charSplit1);
                tmpLength = values.Length;
                for (var i = 0; i < tmpLength; i++)
                {
                    var tmpValue = values[i];
                    var tmpValues = tmpValue.Split(charSplit2);
                    // cnt is taken from the first row. A later row with a different number of
                    // pieces is logged and is still written with all of its own pieces.
                    if (finalLength != 0 && finalLength != tmpValues.Length) LogHelper.Msg("字符串格式不一致!");
                    else if (finalLength == 0) finalLength = tmpValues.Length;
                    for (var j = 0; j < tmpValues.Length; j++)
                    {
                        UserVarValue.SetVal(npc, PlayObject, key: $"{resultVar}[{i}][{j}]", value: tmpValues[j]);
                    }
                }
            }
            // len and cnt are always written last, so a call with an empty separator still sets
            // both to 0.
            UserVarValue.SetVal(npc, PlayObject, key: $"{resultVar}.len", value: tmpLength);
            UserVarValue.SetVal(npc, PlayObject, key: $"{resultVar}.cnt", value: finalLength);
            return true;
        }

        //$split<"|",sRawParam1,"+",sRawParam2>
        /// <summary>
        /// $split[sParam1][sParam2][sRawParam3]
        /// </summary>
        public static bool Split(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var strValue = sParam1;
            // Only the first character of sParam2 splits. When it is empty, nothing is written
            // except name.len = 0.
            var charSplit = sParam2.FirstOrDefault();
            var resultVar = sRawParam3;
            var tmpLength = 0;
            if (charSplit != 0)
            {
                // "a|b|" split on | gives three entries, the last one empty, so name[2] is set to
                // an empty string and name.len to 3.
                var values = strValue.Split(charSplit);
                tmpLength = values.Length;
                for (var i = 0; i < tmpLength; i++)
                {
                    UserVarValue.SetVal(npc, PlayObject, key: $"{resultVar}[{i}]", value: values[i]);
                }
            }

            UserVarValue.SetVal(npc, PlayObject, key: $"{resultVar}.len", value: tmpLength);
            return true;
        }
        //$join<" ","$",Sysmsg[1][*]>
        //$join[sParam1][sParam2][sRawParam3]
        /// <summary>
        /// [sParam1][sParam2][sRawParam3][sParam4][sParam5][sParam6][sParam7][sParam8][sParam9][sParam10]
        /// </summary>
        public static bool Join(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // The separator is sParam2, and the result is stored in the variable named raw by
            // sRawParam1.
            var strSplit = sParam2;
            var resultVar = sRawParam1;
            // The pieces are sParam3 to sParam10, and null or empty ones are skipped. With
            // separator "-" and pieces a, empty, b, the result is "a-b".
            var valParams = new List<String>();
            valParams.Add(sParam3);
            valParams.Add(sParam4);
            valParams.Add(sParam5);
            valParams.Add(sParam6);
            valParams.Add(sParam7);
            valParams.Add(sParam8);
            valParams.Add(sParam9);
            valParams.Add(sParam10);
            UserVarValue.SetVal(npc, PlayObject, key: resultVar, value: string.Join(strSplit, valParams.Where(s => !string.IsNullOrEmpty(s)).ToArray()));
            return true;
        }
        #endregion

        #region 比较区域
        // $empty<sParam1>
        public static bool Empty(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var valBase = sParam1;
            return string.IsNullOrEmpty(valBase);
        }

        // $compare<$TokenMessage(coik),"<value>",1>
        public static bool Compare(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var valL = sParam1;
            var valR = sParam2;
            var valCase = nParam3;

            // When nParam3 converts to true, both sides are lowered so the match ignores case.
            // Otherwise it is an exact ordinal comparison.
            if (ConvertClass.BooleanWrapper(valCase)) return valL.ToLower() == valR.ToLower();
            else return valL == valR;
        }

        // $len<$TokenMessage(coik),>,26>
        // $len[sParam1][sParam2][sNum3]
        public static bool Len(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var valBase = sParam1;
            var operatorChar = sParam2;
            var len = nParam3;
            // Compares the character count of sParam1 with nParam3 using the operator text in
            // sParam2; an unknown operator gives false. For example, "abc" with >= and 3 is true.
            switch (operatorChar)
            {
                case ">":
                    return valBase.Length > len;
                case ">=":
                    return valBase.Length >= len;
                case "=":
                    return valBase.Length == len;
                case "<":
                    return valBase.Length < len;
                case "<=":
                    return valBase.Length <= len;
            }

            return false;
        }
        #endregion
    }
}
