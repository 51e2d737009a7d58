/*
 * Script commands are registered by name to handlers that all share one long parameter list and
 * return a bool. The query handlers pass the first argument to GetSQLString, which splits it into
 * '|'-separated items of comma-separated fields. Each item is looked up with
 * DataCacheFactory.GetResourceCache, and the entry's Resource is run through SqlFactory. The
 * results are either written to player variables through UserVarValue.SetVal or compared against
 * the other arguments. The $sv_ handlers instead hand a lowercased table name to the shared
 * SQLValue.Instance, and three of them also pass a player name. QueryList can keep formatted JSON
 * in LeastCacheFactory.TemplateLFUCache, so a repeat call with the same format and query string
 * skips the queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MirPlugin.Common;
using MirPlugin.Data;

namespace MirPlugin
{
    public static class SQLUserCmd
    {
        /// <summary>
        /// Pairs each command name with its kind, Action or Condition, and its handler; being an
        /// iterator, entries are created only as the caller enumerates them.
        /// </summary>
        public static IEnumerable<EventUserCmdItem> RegisterCmd()
        {
            yield return new EventUserCmdItem("$s_gets_str", UserCmdType.Action, QueryList);
            yield return new EventUserCmdItem("$s_get_int", UserCmdType.Action, QueryInt);
            yield return new EventUserCmdItem("$s_check_str", UserCmdType.Condition, CheckQueryString);
            yield return new EventUserCmdItem("$s_check_int", UserCmdType.Condition, CheckQueryInt);
            yield return new EventUserCmdItem("$s_execute", UserCmdType.Condition, Execute);
            yield return new EventUserCmdItem("$sv_get", UserCmdType.Action, SqlValueGet);
            yield return new EventUserCmdItem("$sv_getsum", UserCmdType.Action, SqlValueGetSum);
            yield return new EventUserCmdItem("$sv_set", UserCmdType.Action, SqlValueSet);
            yield return new EventUserCmdItem("$sv_save", UserCmdType.Action, SqlValueSave);
            yield return new EventUserCmdItem("$sv_clear", UserCmdType.Action, SqlValueClear);
        }

        /// <summary>
        /// clear sql value context
        /// </summary>
        /// <param name="sParam1">table name</param>
        public static bool SqlValueClear(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        { //xxxx/sqlValue
            // A null or empty table name is logged and yields false. Otherwise the name is
            // lowercased, so "Items" and "items" reach SQLValue as the same table.
            if (string.IsNullOrEmpty(sParam1))
            {
                LogHelper.Msg("tabel name is empty");
                return false;
            }
            else
            {
                SQLValue.Instance.Clear(sParam1.ToLower());
                return true;
            }            
        }

        /// <summary>
        /// save value to db
        /// </summary>
        /// <param name="sParam1">table name</param>
        public static bool SqlValueSave(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // Same table-name guard as SqlValueClear; true is returned once SaveValue returns,
            // without inspecting any result from it.
            if (string.IsNullOrEmpty(sParam1))
            {
                LogHelper.Msg("tabel name is empty");
                return false;
            }
            else
            {
                SQLValue.Instance.SaveValue(sParam1.ToLower());
                return true;
            }
        }

        /// <summary>
        /// save value to mem
        /// </summary>
        /// <param name="sParam1">table name</param>
        /// <param name="sParam2">player name</param>
        /// <param name="sParam3">key</param>
        /// <param name="sParam4">val</param>
        /// <param name="sParam5">sequlth</param>
        public static bool SqlValueSet(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        { //xxxx/sqlValue/user/key/val
            if (string.IsNullOrEmpty(sParam1))
            {
                LogHelper.Msg("tabel name is empty");
                return false;
            }
            else {
                string val = sParam2;

                // Only the exact, case-sensitive string "global" is kept as the owner. Anything
                // else, including empty, is replaced by the caller's USERNAME variable, so
                // "Global" and "bob" both become the current player's own name.
                if (string.IsNullOrEmpty(val) || val != "global")
                {
                  val = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
                }
                // sParam3, sParam4 and sParam5 are lowercased without a null check, so they must
                // be supplied. The value itself is lowercased too, so "Abc" reaches SQLValue as
                // "abc".
                SQLValue.Instance.SetValue(sParam1.ToLower(), val, sParam3.ToLower(), sParam4.ToLower(), sParam5.ToLower());
                return true;
            }

        }

        /// <summary>
        /// get sql value from mem
        /// </summary>
        /// <param name="sParam1">table name</param>
        /// <param name="sParam2">name</param>
        /// <param name="sParam3">key</param>
        /// <param name="sParam4">param</param>
        /// <param name="sParam6">is spilt</param>
        public static bool SqlValueGet(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        { //xxxx/sqlValue/user/key

            if (string.IsNullOrEmpty(sParam1))
            {
                LogHelper.Msg("tabel name is empty");
                return false;
            }
            else {
                string val = sParam2;
                // Owner resolution is the same as in SqlValueSet: only "global" stays shared.
                if (string.IsNullOrEmpty(val) || val != "global")
                {
                    val = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
                }
                
                // The variable that receives the result is named by the raw fifth argument rather
                // than sParam5.
                var valName = sRawParam5;               

                // With no sixth argument, sParam4 is a single name and one value is stored.
                // Otherwise sParam4 is split into several names.
                if (string.IsNullOrEmpty(sParam6))
                {
                    string result = SQLValue.Instance.GetValue(sParam1.ToLower(), val, sParam3.ToLower(), sParam4.ToLower());
                    UserVarValue.SetVal(npc, PlayObject, valName, result);
                }
                else
                {
                    // Only the first character of sParam6 is the separator, so ",;" splits on ','.
                    // For example, sParam4 "Hp,Mp" with sParam6 "," looks up "hp" and "mp" and
                    // stores both results, joined by ',' in the order GetValue returns them, in
                    // one variable.
                    var separator = sParam6.FirstOrDefault();
                    var vals = sParam4.Split(separator).Select(s => s.ToLower());
                    var result = SQLValue.Instance.GetValue(sParam1.ToLower(), val, sParam3.ToLower(), vals);                
                    UserVarValue.SetVal(npc, PlayObject, valName, string.Join(separator.ToString(), result));
                }
                return true;
            }
        }

        /// <summary>
        /// save sum
        /// </summary>
        /// <param name="sParam1">table name</param>
        /// <param name="sParam2">name</param>
        /// <param name="sParam3">key </param>
        /// <param name="sParam4">save name</param>
        public static bool SqlValueGetSum(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        { //xxxx/sqlValue/user/key
            if (string.IsNullOrEmpty(sParam1))
            {
                LogHelper.Msg("tabel name is empty");
                return false;
            }
            else {
                string val = sParam2;
                if (string.IsNullOrEmpty(val) || val != "global")
                {
                    val = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
                }

                // Here the target variable is named by the raw fourth argument, and the integer
                // from GetValueSum is stored as its value.
                var valName = sRawParam4;
                int result = SQLValue.Instance.GetValueSum(sParam1.ToLower(), val, sParam3.ToLower());
                UserVarValue.SetVal(npc, PlayObject, valName, result);
                return true;
            }
        }

        /// <summary>
        /// Runs only the first parsed item through SqlFactory.Execute and returns its result;
        /// further '|' items are ignored. A failed parse, a missing resource entry or an exception
        /// thrown by Execute all yield false.
        /// </summary>
        public static bool Execute(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        { //xxxx/sql file key
            string sSql = sParam1;
            var expr = GetSQLString(sSql);
            if (expr.success)
            {
                var sqlExpr = expr.ProcExpressionItems.FirstOrDefault();

                if (sqlExpr == null) return false;

                var sqlCacheVal = DataCacheFactory.GetResourceCache(sqlExpr);
                if (sqlCacheVal == null) return false;

                try
                {
                    return SqlFactory.Execute(sqlCacheVal.Resource);
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// check string
        /// </summary>
        /// <param name="sParam1">sqlstr</param>
        /// <param name="sParam2">condition</param>
        /// <param name="sParam3">content</param>
        public static bool CheckQueryString(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {

            var sSql = sParam1;
            // sParam2 is lowercased, so "Equal" and "EQUAL" select the same comparison; it must
            // not be null.
            var sCondition = sParam2.ToLower();
            var sContent = sParam3;

            var expr = GetSQLString(sSql);
            string sVal = string.Empty;
            if (expr.success)
            {
                var sqlExpr = expr.ProcExpressionItems.FirstOrDefault();

                if (sqlExpr == null) return false;

                var sqlCacheVal = DataCacheFactory.GetResourceCache(sqlExpr);
                if (sqlCacheVal == null) return false;

                // The entry's Cache flag is passed with the SQL text, and the returned string is
                // then compared with sContent.
                sVal = SqlFactory.QuerySQLString(sqlCacheVal.Resource, sqlCacheVal.Cache);
                
                // Plain names test the query value against sContent case-sensitively. Suffix 2
                // does the same after lowercasing both, 3 swaps the roles so sContent is the
                // string searched, and 4 is the swapped, lowercased form. For example, with sVal
                // "abc" and sContent "xabcy", contains is false and contains3 is true. Unknown
                // names are logged and yield false.
                switch (sCondition)
                {
                    case "equal":
                        return sContent == sVal;
                    case "equal2":
                        return sContent.ToLower() == sVal.ToLower();
                    case "contains":
                        return sVal.Contains(sContent);
                    case "contains2":
                        return sVal.ToLower().Contains(sContent.ToLower());
                    case "contains3":
                        return sContent.Contains(sVal);
                    case "contains4":
                        return sContent.ToLower().Contains(sVal.ToLower());
                    case "startswith":
                        return sVal.StartsWith(sContent);
                    case "startswith2":
                        return sVal.ToLower().StartsWith(sContent.ToLower());
                    case "startswith3":
                        return sContent.StartsWith(sVal);
                    case "startswith4":
                        return sContent.ToLower().StartsWith(sVal.ToLower());
                    case "endswith":
                        return sVal.EndsWith(sContent);
                    case "endswith2":
                        return sVal.ToLower().EndsWith(sContent.ToLower());
                    case "endswith3":
                        return sContent.EndsWith(sVal);
                    case "endswith4":
                        return sContent.ToLower().EndsWith(sVal.ToLower());
                    default:
                        LogHelper.Msg(string.Format("命令输入错误,符号{0}不支持", sCondition));
                        return false;
                }
            }

            return false;
        }


        /// <summary>
        /// Runs the first parsed item as an integer query. sParam2 picks the operator, nParam3 is
        /// the compared value, and nParam4 is the upper bound for the range operators.
        /// </summary>
        public static bool CheckQueryInt(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var sSql = sParam1;
            var sCondition = sParam2.ToLower();
            var nContent = nParam3;
            var nContentEx = nParam4;

            var expr = GetSQLString(sSql);
            int sVal = 0;
            if (expr.success)
            {
                var sqlExpr = expr.ProcExpressionItems.FirstOrDefault();

                if (sqlExpr == null) return false;

                var sqlCacheVal = DataCacheFactory.GetResourceCache(sqlExpr);
                if (sqlCacheVal == null) return false;

                sVal = SqlFactory.QuerySQLInt(sqlCacheVal.Resource, sqlCacheVal.Cache);

                // "()" is an open interval and "()=" a closed one; "!()" and "!()=" are their
                // negations. With bounds 10 and 20, a value of 15 passes "()" while 10 and 20 fail
                // it. 10 and 20 pass "()=" and fail "!()=", and "!()" is true for both.
                switch (sCondition)
                {
                    case ">":
                        return sVal > nContent;
                    case "<":
                        return sVal < nContent;
                    case "=":
                        return sVal == nContent;
                    case ">=":
                        return sVal >= nContent;
                    case "<=":
                        return sVal <= nContent;
                    case "!=":
                        return sVal != nContent;
                    case "()":
                        return sVal > nContent && sVal < nContentEx;
                    case "!()":
                        return sVal <= nContent || !(sVal < nContentEx);
                    case "()=":
                        return sVal >= nContent && !(sVal > nContentEx);
                    case "!()=":
                        return sVal < nContent || sVal > nContentEx;
                    default:
                        LogHelper.Msg(string.Format("命令输入错误,符号{0}不支持", sCondition));
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// query
        /// </summary>
        /// <param name="sParam1">sql path</param>
        /// <param name="sParam2">setter key</param>
        public static bool QueryInt(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // The raw second argument names the player variable that receives the number.
            var sSql = sParam1;
            var sKey = sRawParam2;
            var expr = GetSQLString(sSql);
            // Every failure path still writes 0 to the variable before returning false, so the
            // variable is overwritten rather than left holding an earlier value.
            int sVal = 0;
            if (expr.success)
            {
                var sqlExpr = expr.ProcExpressionItems.FirstOrDefault();

                if (sqlExpr == null) {
                    UserVarValue.SetVal(npc, PlayObject, sKey, sVal);
                    return false;
                };

                var sqlCacheVal = DataCacheFactory.GetResourceCache(sqlExpr);
                if (sqlCacheVal == null)
                {
                    UserVarValue.SetVal(npc, PlayObject, sKey, sVal);
                    return false;
                };

                sVal = SqlFactory.QuerySQLInt(sqlCacheVal.Resource, sqlCacheVal.Cache);
                UserVarValue.SetVal(npc, PlayObject, sKey, sVal);
                return true;
            }

            UserVarValue.SetVal(npc, PlayObject, sKey, sVal);
            return false;
        } 

        /// <summary>
        /// str and arry
        /// </summary>
        /// <param name="sParam1">sql path</param>
        /// <param name="sParam2">val</param>
        /// <param name="sParam3">is json</param>
        public static bool QueryList(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var sSql = sParam1;
            var sKey = sRawParam2;
            var sIsJson = sParam3;

            // The key joins the format argument and the query string with "&&": format "t1" with
            // "a|b" gives "t1&&a|b". The same queries under another format are cached separately.
            var cacheKey = sIsJson + "&&" + sSql;

            // The template cache is consulted only when a format is given. A non-empty cached
            // string goes straight to the variable and no query runs; without a format, results
            // are never cached.
            if (!string.IsNullOrEmpty(sIsJson))
            {
                 if ( LeastCacheFactory.TemplateLFUCache != null )
                 {
                      var templateCache = LeastCacheFactory.TemplateLFUCache.GetOrDefault(cacheKey);
                      if (!string.IsNullOrEmpty(templateCache))
                      {
                          UserVarValue.SetVal(npc, PlayObject, sKey, templateCache);
                          return true;
                      }
                  }
            }

            var expr = GetSQLString(sSql);
            if (expr.success)
            {
                var resArry = new List<List<string[]>>();

                // Each '|' item is looked up and queried in turn. Items without a resource entry
                // are skipped, and the index suffix below still uses the item's position i.
                for (var i = 0; i < expr.ProcExpressionItems.Length; i++)
                {
                    var sqlExpr = expr.ProcExpressionItems[i];

                    var sqlCacheVal = DataCacheFactory.GetResourceCache(sqlExpr);
                    if (sqlCacheVal == null) continue;

                    // Len is passed to the query and also serves as the number of columns
                    // SetArrayValue reads from each row.
                    var sVal = SqlFactory.QuerySQLList(sqlCacheVal.Resource, sqlCacheVal.Len, sqlCacheVal.Cache);

                    if (string.IsNullOrEmpty(sIsJson))
                    {
                        // A single item writes its rows under sKey itself. With several items,
                        // each uses sKey plus its position, so key "R" with two items gives
                        // R0[i][j] and R1[i][j]. Null cells are stored as empty strings.
                        if (expr.ProcExpressionItems.Length == 1)
                        {

                            SetArrayValue(sVal, sqlCacheVal.Len, sKey, (s, o) =>
                            {
                                UserVarValue.SetVal(npc, PlayObject, s, o == null ? string.Empty : o.ToString());
                            });
                        }
                        else
                        {
                            SetArrayValue(sVal, sqlCacheVal.Len, sKey + i.ToString(), (s, o) =>
                            {
                                UserVarValue.SetVal(npc, PlayObject, s, o == null ? string.Empty : o.ToString());
                            });
                        }
                    }
                    else
                    {
                        resArry.Add(sVal);
                    }
                }

                // JSON is built only when the format path collected at least one result list. If
                // every item was skipped, nothing is written or cached.
                if (resArry.Count > 0)
                {
                    var jsonVal = JsManage.JsFormat(cacheKey, sIsJson, resArry);
                    // Cached under the same key checked at the start, so the next call with this
                    // format and query string returns without querying.
                    if (LeastCacheFactory.TemplateLFUCache != null) LeastCacheFactory.TemplateLFUCache.Add(cacheKey, jsonVal);
                    UserVarValue.SetVal(npc, PlayObject, sKey, jsonVal);
                }

            }
            else
            {
                // A failed parse is only logged; the method still returns true.
                LogHelper.Msg("exec sql :" + sSql +" error");
            }
            return true;
        }


        /// <summary>
        /// str arry 
        /// </summary>
        public static void SetArrayValue(IList<string[]> items, int length, string key, Action<string, object> set)
        {
            // Cells go to key[i][j], then key.len gets the row count, key.type 2 and key.cnt the
            // column count. Two rows of three columns under "R" give R[0][0] to R[1][2], R.len 2
            // and R.cnt 3. A null list writes len 0 but still reports length as cnt.
            if (items == null)
            {
                set(string.Format("{0}.len", key), 0);
                set(string.Format("{0}.type", key), 2);
                set(string.Format("{0}.cnt", key), length);
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Each row must hold at least length entries, since j runs up to length-1
                    // without checking the row's size.
                    for (int j = 0; j < length; j++)
                    {
                        set(string.Format("{0}[{1}][{2}]", key, i, j), items[i][j]);
                    }
                }
                set(string.Format("{0}.len", key), items.Count);
                set(string.Format("{0}.type", key), 2);
                set(string.Format("{0}.cnt", key), length);
            }
        }

        /// <summary>
        /// str arry
        /// </summary>
        public static void SetArrayValue(string[] items, string key, Action<string, object> set)
        {
            // One-dimensional form: key[0] to key[n-1] hold the items, key.len is always 1,
            // key.type is 1 and key.cnt is the item count. For example, {"a","b"} under "S" gives
            // S[0], S[1], len 1 and cnt 2. items must not be null.
            for (int i = 0; i < items.Length; i++)
            {
                set(string.Format("{0}[{1}]", key, i), items[i]);
            }
            set(string.Format("{0}.len", key), 1);
            set(string.Format("{0}.type", key), 1);
            set(string.Format("{0}.cnt", key), items.Length);
        }

        /// <summary>
        /// 处理字符串
        /// </summary>
        public static ProcExpression GetSQLString(string sql)
        {
            // '|' separates items and ',' separates an item's key from its parameters: "q1,a,b|q2"
            // gives q1 with parameters {a,b} and q2 with none.
            ProcExpression processExpression = new ProcExpression();
            // Null or empty input returns one item keyed by that input with success false, so
            // ProcExpressionItems is set on every path and callers that check success do no
            // lookup.
            if (string.IsNullOrEmpty(sql))
            {
                processExpression.ProcExpressionItems = new ProcExpressionItem[]
                {
                    new ProcExpressionItem()
                    {
                        ProcKey = sql,
                        ProcParams = new string[] {}
                    }
                };
                processExpression.success = false;
                return processExpression;
            }

            processExpression.success = true;
            try
            {
                // Empty segments are kept, so "a||b" yields three items with an empty middle key,
                // which QueryList then looks up like any other.
                var items = sql.Split('|').Select(s => s.Split(','));
                processExpression.ProcExpressionItems = items.Select(s => new ProcExpressionItem()
                {
                    ProcKey = s.Length < 1 ? string.Empty : s[0],
                    ProcParams = s.Length < 2 ? new string[] { } : s.Skip(1).ToArray()
                }).ToArray();
            }
            catch (Exception ex)
            {
                LogHelper.Msg("Parsing string information failure, ex:" + ex.Message);           
                LogHelper.Warn("Parsing string information failure, ex:" + ex.StackTrace);
                
                processExpression.success = false;
            }
            return processExpression;
        }

        /// <summary>
        /// str expr
        /// </summary>
        public class ProcExpression
        {
            public bool success { get; set; }

            public ProcExpressionItem[] ProcExpressionItems { get; set; }
        }

        /// <summary>
        /// item expr
        /// </summary>
        public class ProcExpressionItem
        {
            /// <summary>
            /// The first comma-separated field; callers pass the whole item, key and parameters, to
            /// DataCacheFactory.GetResourceCache.
            /// </summary>
            public string ProcKey { get; set; }

            public string[] ProcParams { get; set; }
        }
    }
}
