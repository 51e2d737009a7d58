/*
 * Keeps per-player and per-monster attribute rows in the SqliteData that LeastCacheFactory hands
 * out. Init, also reached through Clear, drops and recreates both tables and their unique indexes,
 * then copies every MonsterAttribute row from the SqlFactory.Instance database into the new table
 * in one transaction. The Set overloads write player rows with an expiry time, and QueryAttritube
 * sums the unexpired values per attrType. The clean, delete and offline methods zero or remove a
 * player's rows, and names pass through Escape before they are placed in SQL literals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MirPlugin.Common;
using MirPlugin.Data;

namespace MirPlugin.Event.UserAttributeCache
{
    partial class UserAttributeSqliteCache
    {
        /// <summary>
        /// Fetched from LeastCacheFactory on every access rather than stored in the instance.
        /// </summary>
        public SqliteData SqlConnection
        {
            get
            {
                return LeastCacheFactory.GetMemorySqliteDataConnection();
            }
        }
        /// <summary>
        /// Doubles single quotes so the value stays inside a quoted SQL literal, e.g. a'b becomes
        /// a''b. A null value stays null and interpolates as empty text.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }
        private void DropUserAttributeTable()
        {
            if (SqlConnection.IsExist("UserAttribute"))
            {
                string sql = @"drop table UserAttribute";
                try
                {
                    SqlConnection.Execute(sql);
                }
                catch (Exception ex)
                {
                    LogHelper.Warn($"DropTable UserAttribute, ex:{ex.Message}");
                }
            }
        }
        private void CreateUserAttributeTable()
        {
            // The four-column primary key is what lets REPLACE INTO in Set overwrite an existing
            // row instead of adding a second one.
            string sql = @"create table UserAttribute
                    (
                        userName varchar(20) not null,
                        type int not null,
                        attrType int,
                        valueType int,
                        value decimal(15,2),
                        expireDate datetime,
                       primary key (userName,type,attrType,valueType)
                    )";
            try
            {
                SqlConnection.Execute(sql);
            }
            catch (Exception ex)
            {
                LogHelper.Warn($"CreateTable UserAttribute, ex:{ex.Message}");
            }
        }
        private void CreateUserAttributeIndex()
        {
            if (SqlConnection.IsExist("UserAttribute"))
            {
                // Covers the same four columns as the primary key.
                string sql = @"CREATE UNIQUE INDEX index_UserAttribute ON UserAttribute(userName,type,attrType,valueType)";
                try
                {
                    SqlConnection.Execute(sql);
                }
                catch (Exception ex)
                {
                    LogHelper.Warn($"CreateIndex UserAttribute, ex:{ex.Message}");
                }
            }
        }

        #region MonsterAttribute
        private void DropMonsterAttributeTable()
        {
            if (SqlConnection.IsExist("MonsterAttribute"))
            {
                string sql = @"drop table MonsterAttribute";
                try
                {
                    SqlConnection.Execute(sql);
                }
                catch (Exception ex)
                {
                    LogHelper.Warn($"DropTable MonsterAttribute, ex:{ex.Message}");
                }
            }
        }
        private void CreateMonsterAttributeTable()
        {
            // Unlike UserAttribute, this table has no expireDate, so monster rows are never
            // filtered by time in QueryMonsterAttritube.
            string sql = @"create table MonsterAttribute
                    (
                        monName varchar(20) not null,
                        type int not null,
                        attrType int,
                        valueType int,
                        value decimal(15,2),
                       primary key (monName,type,attrType,valueType)
                    )";
            try
            {
                SqlConnection.Execute(sql);
            }
            catch (Exception ex)
            {
                LogHelper.Warn($"CreateTable MonsterAttribute, ex:{ex.Message}");
            }
        }
        private void CreateMonsterAttributeIndex()
        {
            if (SqlConnection.IsExist("MonsterAttribute"))
            {
                string sql = @"CREATE UNIQUE INDEX index_MonsterAttribute ON MonsterAttribute(monName,type,attrType,valueType)";
                try
                {
                    SqlConnection.Execute(sql);
                }
                catch (Exception ex)
                {
                    LogHelper.Warn($"CreateIndex MonsterAttribute, ex:{ex.Message}");
                }
            }
        }
        #endregion
    }

    partial class UserAttributeSqliteCache
    {
        /// <summary>
        /// 清理该大类型内的值
        /// </summary>
        /// <param name="baseObject"></param>
        /// <param name="userName"></param>
        /// <param name="type"></param>
        public void CleanTypeValue(IntPtr baseObject, string userName, int type)
        {
            // Zeroes every row of this type for the player. The rows stay in the table until
            // DeleteEmpty removes them, and the result of Execute is not checked.
            string sql = $@"update UserAttribute set value = 0 where type = {type} AND userName = '{Escape(userName)}'";
            int ret = SqlConnection.Execute(sql);
        }
        /// <summary>
        /// 清理该大类型内的值
        /// </summary>
        /// <param name="baseObject"></param>
        /// <param name="userName"></param>
        /// <param name="begin">from type</param>
        /// <param name="to">to type</param>
        public void CleanTypeValue(IntPtr baseObject, string userName, int begin, int to)
        {
            // Filters on attrType in the half-open range [begin, to), not on the type column:
            // begin 100 and to 200 zero attrType 100 through 199 across all types.
            string sql = $@"update UserAttribute set value = 0 where
                                                userName = '{Escape(userName)}' AND
                                                attrType >= {begin} AND
                                                attrType < {to}";
            int ret = SqlConnection.Execute(sql);
        }

    }

    partial class UserAttributeSqliteCache
    {
        public void Clear()
        {
            // Rebuilding the tables drops every player row as well and reloads monster rows from
            // the source database.
            Init();
        }
        public void DeleteEmpty(IntPtr baseObject, string userName)
        {
            // Removes rows zeroed by CleanTypeValue or written with value 0.
            string sql = $"delete from UserAttribute where value = 0 AND userName = '{Escape(userName)}'";
            int ret = SqlConnection.Execute(sql);
        }
        public void GotoEvent(IntPtr baseObject, int type)
        {
            // Only types above 10000 do anything: type 10003 gives index 3. If an event entry
            // exists for that index, N0 is set to the full type through UserVarValue and
            // TNormNpc_GotoLable is called with that entry; otherwise N0 is set to 0.
            if (type > 10000)
            {
                int index = type - 10000;
                string eventNpcEntry = AttributePosition.Instance.GetAttributeEventDetail(index);
                var npc = OutDLL.TUserEngine_FunctionNPC();
                var player = baseObject;

                if (!String.IsNullOrEmpty(eventNpcEntry))
                {
                    UserVarValue.SetVal(npc, player, "N0", type);
                    OutDLL.TNormNpc_GotoLable(npc, player, eventNpcEntry, false);
                }
                else UserVarValue.SetVal(npc, player, "N0", 0);
            }
        }
        /// <summary>
        /// 初始化时重建内存表并载入怪物属性
        /// </summary>
        public void Init()
        {
            //drop table
            DropUserAttributeTable();
            // Each table is dropped before it is created because the create statements have no IF
            // NOT EXISTS. Each index is created after its table because the index step is skipped
            // when the table is missing.
            CreateUserAttributeTable();
            CreateUserAttributeIndex();

            DropMonsterAttributeTable();
            CreateMonsterAttributeTable();
            CreateMonsterAttributeIndex();

            //monster table
            if (SqlFactory.Instance.IsExist("MonsterAttribute"))
            {
                try
                {
                    // Rows come from the database behind SqlFactory.Instance and are copied into
                    // the table just recreated on SqlConnection.
                    string sql = $@"select monName,type,attrType,valueType,value from MonsterAttribute";
                    var data = SqlFactory.Instance.Reader(sql, seg =>
                     {
                         // The five-argument constructor stores monName in userName, which is then
                         // escaped and written back as the first column.
                         return new UserAttributeItem(SqlFactory.Instance.ConvertString(seg, 0), SqlFactory.Instance.ConvertInt(seg, 1),SqlFactory.Instance.ConvertInt(seg, 2), SqlFactory.Instance.ConvertInt(seg, 3), SqlFactory.Instance.ConvertDecimal(seg, 4));

                     });
                    // All inserts go to sqlite3_exec as one script wrapped in begin and commit, so
                    // they share one transaction; with no source rows the script is just begin and
                    // commit. InvariantCulture keeps a dot as the decimal separator, so 2.5 is
                    // never written as 2,5.
                    sql = "begin;\n";
                    sql += string.Join("", data.Select(s => $"insert into MonsterAttribute values('{Escape(s.userName)}',{s.type},{s.attrType},{s.valueType},{s.value.ToString(CultureInfo.InvariantCulture)});\n"));
                    sql+="commit;";
                    var ret = SqlConnection.Execute(sql);
                }
                catch (Exception ex)
                {
                    LogHelper.Warn($"reader MonsterAttribute ,ex:{ex.StackTrace}");
                    LogHelper.Warn($"reader MonsterAttribute ,ex:{ex.Message}");
                }
            }

            LogHelper.Info("load sqlite memory cache successfull");
        }
        public void OfflineUser(IntPtr baseObject, string userName)
        {
            // Removes every row for the player, whatever its type or expiry.
            string sql = $"delete from UserAttribute where userName ='{Escape(userName)}'";
            try
            {
                SqlConnection.Execute(sql);
            }
            catch (Exception ex)
            {
                LogHelper.Warn($"OfflineUser UserAttribute, ex:{ex.Message}");
            }
        }
        public Dictionary<int, Tuple<decimal, decimal>> QueryAttritube(IntPtr baseObject, string userName)
        {
            // The inner query sums values per attrType and valueType for unexpired rows. The outer
            // query pivots them into t1 for valueType 0 and t2 for valueType 1, and any other
            // valueType adds 0. Rows (5,0,10), (5,0,3) and (5,1,2) give {5: (13, 2)}. expireDate
            // is compared as text with datetime('now','localtime'), which uses the same yyyy-MM-dd
            // HH:mm:ss layout that Set writes, so the comparison follows time order. A NULL
            // expireDate never matches.
            string sql = $@"SELECT attrType,
                           sum(CASE valueType WHEN 0 THEN v ELSE 0 END) t1,
                           sum(CASE valueType WHEN 1 THEN v ELSE 0 END) t2
                      FROM (
                               SELECT attrType,
                                      valueType,
                                      sum(value) v
                                 FROM UserAttribute
                                WHERE userName = '{Escape(userName)}' AND
                                      expireDate > datetime('now','localtime')
                                GROUP BY attrType,
                                         valueType
                           )
                           t
                     GROUP BY attrType;";

            var data = SqlConnection.Reader(sql, seg =>

            {
                return new Tuple<int, decimal, decimal>(SqlConnection.ConvertInt(seg, 0), SqlConnection.ConvertDecimal(seg, 1), SqlConnection.ConvertDecimal(seg, 2));

            })
            .ToDictionary(s => s.Item1, s => new Tuple<decimal, decimal>(s.Item2, s.Item3));

            return data;
        }
        public Dictionary<int, Tuple<decimal, decimal>> QueryMonsterAttritube(IntPtr baseObject, string name)
        {
            // Same pivot as QueryAttritube, but keyed on monName and with no expiry filter.
            string sql = $@"SELECT attrType,
                           sum(CASE valueType WHEN 0 THEN v ELSE 0 END) t1,
                           sum(CASE valueType WHEN 1 THEN v ELSE 0 END) t2
                      FROM (
                               SELECT attrType,
                                      valueType,
                                      sum(value) v
                                 FROM MonsterAttribute
                                WHERE monName = '{Escape(name)}' 
                                GROUP BY attrType,
                                         valueType
                           )
                           t
                     GROUP BY attrType;";

            var data = SqlConnection.Reader(sql, seg =>

            {
                return new Tuple<int, decimal, decimal>(SqlConnection.ConvertInt(seg, 0), SqlConnection.ConvertDecimal(seg, 1), SqlConnection.ConvertDecimal(seg, 2));

            })
            .ToDictionary(s => s.Item1, s => new Tuple<decimal, decimal>(s.Item2, s.Item3));

            return data;
        }
        public IEnumerable<Tuple<int, int, decimal>> QueryUserItem(IntPtr baseObject, string userName)
        {
            // Returns raw rows, not sums, of type 0 with attrType above 10000 for the player.
            // Expiry is not checked here.
            string sql = $@"select attrType,valueType,value from UserAttribute where userName = '{Escape(userName)}' AND type=0 and attrType > 10000";

            var data = SqlConnection.Reader(sql, seg =>
            {
                return new Tuple<int, int, decimal>(SqlConnection.ConvertInt(seg, 0), SqlConnection.ConvertInt(seg, 1), SqlConnection.ConvertDecimal(seg, 2));
            });
            return data;
        }
        /// <summary>
        /// 设置用户的属性
        /// type == 0时用于存放用户的背包数据
        /// </summary>
        /// <param name="baseObject"></param>
        /// <param name="userName"></param>
        /// <param name="type"></param>
        /// <param name="source"></param>
        /// <param name="timeSpan"></param>
        public void Set(IntPtr baseObject, string userName, int type, IEnumerable<AttributeIdxDetail> source, TimeSpan timeSpan)
        {
            // A null or empty source writes nothing and leaves existing rows untouched.
            if (source == null || !source.Any()) return;
            // Each detail becomes one select row, and the rows are joined with UNION ALL: details
            // (3,0,1.5) and (4,1,2) give " select 3,0,1.5 UNION ALL select 4,1,2 ".
            var multiSource = string.Join("UNION ALL",
                               source.Select(s =>
                               $" select {s.Type},{s.ValueType},{s.Value.ToString(CultureInfo.InvariantCulture)} "));


            // The seed row names the columns attrType, typeValue and value for the whole union,
            // and is then removed by attrType >= 0, which also drops any detail with a negative
            // Type. The * expands to those three columns in order, so typeValue lands in valueType
            // by position.
            string sql = @"REPLACE INTO UserAttribute (
                                        userName,
                                        type,
                                        attrType,
                                        valueType,
                                        value,
                                        expireDate
                                    )
                                    SELECT '{0}' userName,
                                           {1} type,
                                           *,
                                           '{3}' spanTime
                                      FROM (
                                               SELECT -1 attrType,
                                                     0 typeValue,
                                                     0 value
                                               UNION ALL
                                               {2}
                                           )
                                           source
                                     WHERE source.attrType >= 0;
                         ";
            // {0} is the escaped name, {1} the type, {2} the union and {3} the expiry, which is
            // now plus timeSpan in the layout that QueryAttritube compares as text.
            sql = string.Format(sql, Escape(userName), type, multiSource, DateTime.Now.Add(timeSpan).ToString("yyyy-MM-dd HH:mm:ss"));

            try
            {
                var ret = SqlConnection.Execute(sql);
            }
            catch (Exception ex)
            {
                LogHelper.Warn($"set UserAttribute, ex:{ex.Message}");
            }
        }

        public void Set(IntPtr baseObject, string userName, int type, int attrType, int valueType, decimal value, TimeSpan timeSpan)
        {
            DateTime date = DateTime.Now + timeSpan;

            // REPLACE keys on the four primary-key columns, so a repeated call overwrites both the
            // value and the expiry of the existing row.
            string sql = $@"REPLACE INTO UserAttribute (
                                       userName,
                                       type,
                                       attrType,
                                       valueType,
                                       value,
                                       expireDate
                                   )
                                   VALUES ('{Escape(userName)}',{type},{attrType},{valueType},{value.ToString(CultureInfo.InvariantCulture)},'{date.ToString("yyyy-MM-dd HH:mm:ss")}'
                                   );";

            try
            {
                SqlConnection.Execute(sql);
            }
            catch (Exception ex)
            {
                LogHelper.Warn($"set UserAttribute, ex:{ex.Message}");
            }
        }
    }
}

namespace MirPlugin.Common
{
    /// <summary>
    /// One attribute row. Both constructors set expireDate to DateTime.MinValue, and the
    /// three-argument one leaves userName empty and type 0.
    /// </summary>
    public struct UserAttributeItem
    {
        public string userName;
        public int type;
        public int attrType;
        public int valueType;
        public decimal value;
        public DateTime expireDate;

        public UserAttributeItem(int attrType, int valueType, decimal value)
        {
            this.attrType = attrType;
            this.valueType = valueType;
            this.value = value;
            userName = string.Empty;
            type = 0;
            expireDate = DateTime.MinValue;
        }

        public UserAttributeItem(string name, int type, int attrType, int valueType, decimal value)
        {
            this.attrType = attrType;
            this.valueType = valueType;
            this.value = value;
            userName = name;
            this.type = type;
            expireDate = DateTime.MinValue;
        }
    }
}
