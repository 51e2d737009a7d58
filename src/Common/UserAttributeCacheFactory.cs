/*
 * Keeps user and monster attribute bonuses in two tables on the memory SQLite connection. Register
 * drops and recreates both tables with unique indexes, then copies MonsterAttribute rows from the
 * persistent database into memory; Clear reruns it. User rows are written by the two Set overloads
 * with an expiry time, zeroed by CleanType, and removed by DeleteEmpty and OfflineUser. The Query
 * methods sum the rows per attrType, splitting the totals by valueType. Every statement is built
 * by string formatting, with names passed through Escape; GotoEvent sends an object to an event
 * label for types above 10000.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MirPlugin.Event;

namespace MirPlugin.Common
{
    public static class UserAttributeCacheFactory
    {
        /// <summary>
        /// Fetched from LeastCacheFactory on each access. Every method here runs against it, except
        /// the read in Register, which uses the persistent database.
        /// </summary>
        public static Data.SqliteData SqlConnection
        {
            get { return LeastCacheFactory.GetMemorySqliteDataConnection(); }
        }

        /// <summary>
        /// Doubles single quotes so a name can sit inside a '...' literal, e.g. a'b becomes a''b.
        /// Null stays null, and string.Format then writes it as an empty string.
        /// </summary>
        static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Drops the table only if it exists. A failure is logged as a warning and not thrown, so
        /// Register goes on to recreate the table.
        /// </summary>
        static void DropUserAttributeTable()
        {
            if (SqlConnection.IsExist("UserAttribute"))
            {
                var sql = "drop table UserAttribute";
                try { SqlConnection.Execute(sql); }
                catch (Exception ex) { LogHelper.Warn("DropTable UserAttribute, ex:" + ex.Message); }
            }
        }

        static void CreateUserAttributeTable()
        {
            // The four-column primary key allows one row per (userName,type,attrType,valueType),
            // which is what lets REPLACE INTO in Set overwrite rather than add. expireDate is
            // stored as 'yyyy-MM-dd HH:mm:ss' text, the same shape that
            // datetime('now','localtime') returns, so the Query methods can compare the two
            // directly.
            var sql = @"create table UserAttribute
                (
                    userName varchar(20) not null,
                    type int not null,
                    attrType int,
                    valueType int,
                    value decimal(15,2),
                    expireDate datetime,
                   primary key (userName,type,attrType,valueType)
                )";
            try { SqlConnection.Execute(sql); }
            catch (Exception ex) { LogHelper.Warn("CreateTable UserAttribute, ex:" + ex.Message); }
        }

        static void CreateUserAttributeIndex()
        {
            if (SqlConnection.IsExist("UserAttribute"))
            {
                // Covers the same columns as the primary key. If creation fails, it is only
                // logged.
                var sql = "CREATE UNIQUE INDEX index_UserAttribute ON UserAttribute(userName,type,attrType,valueType)";
                try { SqlConnection.Execute(sql); }
                catch (Exception ex) { LogHelper.Warn("CreateIndex UserAttribute, ex:" + ex.Message); }
            }
        }

        static void DropMonsterAttributeTable()
        {
            if (SqlConnection.IsExist("MonsterAttribute"))
            {
                var sql = "drop table MonsterAttribute";
                try { SqlConnection.Execute(sql); }
                catch (Exception ex) { LogHelper.Warn("DropTable MonsterAttribute, ex:" + ex.Message); }
            }
        }

        static void CreateMonsterAttributeTable()
        {
            // Has no expireDate column, so the monster queries apply no time filter.
            var sql = @"create table MonsterAttribute
                (
                    monName varchar(20) not null,
                    type int not null,
                    attrType int,
                    valueType int,
                    value decimal(15,2),
                   primary key (monName,type,attrType,valueType)
                )";
            try { SqlConnection.Execute(sql); }
            catch (Exception ex) { LogHelper.Warn("CreateTable MonsterAttribute, ex:" + ex.Message); }
        }

        static void CreateMonsterAttributeIndex()
        {
            if (SqlConnection.IsExist("MonsterAttribute"))
            {
                var sql = "CREATE UNIQUE INDEX index_MonsterAttribute ON MonsterAttribute(monName,type,attrType,valueType)";
                try { SqlConnection.Execute(sql); }
                catch (Exception ex) { LogHelper.Warn("CreateIndex MonsterAttribute, ex:" + ex.Message); }
            }
        }

        /// <summary>
        /// Deletes all of the user's rows, expired or not. Errors are logged and not thrown.
        /// </summary>
        public static void OfflineUser(string userName)
        {
            var sql = string.Format("delete from UserAttribute where userName ='{0}'", Escape(userName));
            try { SqlConnection.Execute(sql); }
            catch (Exception ex)
            {
                LogHelper.Warn("OfflineUser UserAttribute, ex:" + ex.Message);
            }
        }

        /// <summary>
        /// Runs in a fixed order: drop, create, index. Each call therefore starts from empty tables
        /// and loses every user row before the monster rows are copied in. The copy runs only when
        /// the persistent database has a MonsterAttribute table.
        /// </summary>
        public static void Register(IConfig getConfig)
        {
            DropUserAttributeTable();
            CreateUserAttributeTable();
            CreateUserAttributeIndex();

            DropMonsterAttributeTable();
            CreateMonsterAttributeTable();
            CreateMonsterAttributeIndex();

            if (Data.SqlFactory.Instance.IsExist("MonsterAttribute"))
            {
                try
                {
                    var sql = "select monName,type,attrType,valueType,value from MonsterAttribute";
                    // Reads monster bonuses from the persistent database (SqlFactory.Instance),
                    // not the memory connection. Column 4 is read with ConvertDecimal, so a
                    // fractional value is carried over.
                    var list = Data.SqlFactory.Instance.Reader(sql,
                        (seg) => new UserAttributeItem(Data.SqlFactory.Instance.ConvertString(seg, 0),
                                                       Data.SqlFactory.Instance.ConvertInt(seg, 1),
                                                       Data.SqlFactory.Instance.ConvertInt(seg, 2), Data.SqlFactory.Instance.ConvertInt(seg, 3), Data.SqlFactory.Instance.ConvertDecimal(seg, 4)));
                    // Builds a single begin…commit script with one insert per row and runs it in
                    // one Execute. With no rows the script is just begin and commit.
                    // InvariantCulture keeps the decimal point, so 1.5 is not written as 1,5. The
                    // monster name travels in the item's userName.
                    sql = "begin;\n";
                    sql += string.Join("", list.Select(s => string.Format(CultureInfo.InvariantCulture, "insert into MonsterAttribute values('{0}',{1},{2},{3},{4});\n", Escape(s.userName), s.type, s.attrType, s.valueType, s.value)));
                    sql += "commit;";
                    SqlConnection.Execute(sql);
                }
                catch (Exception ex)
                {
                    // A failure here is only logged. The info line below is written whether or not
                    // the copy succeeded.
                    LogHelper.Warn("reader MonsterAttribute ,ex:" + ex.StackTrace);
                    LogHelper.Warn("reader MonsterAttribute ,ex:" + ex.Message);
                }
            }
            LogHelper.Info("load sqlite memory cache successfull");
        }

        /// <summary>
        /// Reruns Register with ConfigHelper.Instance, so every user row is wiped and the monster
        /// rows are reloaded from the persistent database.
        /// </summary>
        public static void Clear()
        {
            Register(ConfigHelper.Instance);
        }

        /// <summary>
        /// Returns the user's type 0 rows with attrType above 10000, one tuple per row. The rows
        /// are not summed and not filtered by expireDate.
        /// </summary>
        public static IEnumerable<Tuple<int, int, decimal>> QueryUserItem(string userName)
        {
            var sql = string.Format("select attrType,valueType,value from UserAttribute where userName = '{0}' AND type=0 and attrType > 10000", Escape(userName));
            return SqlConnection.Reader(sql, (seg) => new Tuple<int, int, decimal>
                                    (SqlConnection.ConvertInt(seg, 0),
                                    SqlConnection.ConvertInt(seg, 1),
                                    SqlConnection.ConvertDecimal(seg, 2)
                                    ));
        }

        /// <summary>
        /// Removes the user's rows whose value is 0, such as rows zeroed by CleanType, across every
        /// type, expired or not.
        /// </summary>
        public static void DeleteEmpty(IntPtr baseObject, string userName)
        {
            var sql = string.Format("delete from UserAttribute where value = 0 AND userName = '{0}'", Escape(userName));
            SqlConnection.Execute(sql);
        }

        /// <summary>
        /// Sets value to 0 for every row of this type instead of deleting. The rows and their
        /// expireDate stay until DeleteEmpty, OfflineUser or Register removes them.
        /// </summary>
        public static void CleanType(IntPtr baseObject, string userName, int type)
        {
            var sql = string.Format("update UserAttribute set value = 0 where type = {0} AND userName = '{1}'", type, Escape(userName));
            SqlConnection.Execute(sql);

        }

        /// <summary>
        /// Zeroes values in the half-open attrType range [begin,to) across every type. For example,
        /// begin 100 and to 200 zeroes attrType 100 to 199.
        /// </summary>
        public static void CleanType(IntPtr baseObject, string userName, int begin, int to)
        {
            var sql = string.Format(@"update UserAttribute set value = 0 where
                                        userName = '{0}' AND
                                        attrType >= {1} AND
                                        attrType < {2}", Escape(userName), begin, to);
            SqlConnection.Execute(sql);
        }

        /// <summary>
        /// An empty or null source returns without touching the table. Each item becomes " select
        /// Type,ValueType,Value ", and the items are joined with UNION ALL. For example, items
        /// (5,0,10) and (6,1,2.5) give " select 5,0,10 UNION ALL select 6,1,2.5 ".
        /// </summary>
        public static void Set(IntPtr baseObject, string userName, int type, IEnumerable<AttributeIdxDetail> source, TimeSpan timeSpan)
        {
            if (source == null || !source.Any()) { return; }

            var sqlunion = string.Join("UNION ALL",
                source.Select(s => string.Format(CultureInfo.InvariantCulture, " select {0},{1},{2} ", s.Type, s.ValueType, s.Value)));
            // The seed row (-1,0,0) gives the derived table its column names and is removed by
            // attrType >= 0. Any item with a negative Type is dropped the same way. SELECT *
            // supplies attrType, typeValue and value, which are inserted by position into
            // attrType, valueType and value.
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
            // The expiry is the local time now plus timeSpan. REPLACE overwrites a row with the
            // same key, including its expiry, so it does not add to the old value.
            sql = string.Format(sql, Escape(userName), type, sqlunion, DateTime.Now.Add(timeSpan).ToString("yyyy-MM-dd HH:mm:ss"));
            try { SqlConnection.Execute(sql); }
            catch (Exception ex)
            {
                LogHelper.Warn("set UserAttribute, ex:" + ex.Message);
            }
        }

        /// <summary>
        /// Only types above 10000 do anything. The event index is type minus 10000, e.g. 10003
        /// gives 3. When a label is found, N0 is set to the full type (10003) before the jump;
        /// otherwise N0 is set to 0 and no jump happens.
        /// </summary>
        public static void GotoEvent(IntPtr baseObject, int type)
        {
            if (type > 10000)
            {
                int eventIndex = type - 10000;
                string label = AttributePosition.Instance.GetAttributeEventDetail(eventIndex);
                IntPtr normNpc = OutDLL.TUserEngine_FunctionNPC();
                IntPtr p = baseObject;
                if (!string.IsNullOrEmpty(label))
                {
                    UserVarValue.SetVal(normNpc, p, "N0", type);
                    OutDLL.TNormNpc_GotoLable(normNpc, p, label, false);
                }
                else { UserVarValue.SetVal(normNpc, p, "N0", 0); }
            }
        }

        /// <summary>
        /// Writes one row that expires at now plus timeSpan. The decimal uses InvariantCulture. A
        /// row with the same four key values is replaced, value and expiry both.
        /// </summary>
        public static void Set(IntPtr baseObject, string userName, int type, int attrType, int valueType, decimal value, TimeSpan timeSpan)
        {
            DateTime overTime = DateTime.Now + timeSpan;
            string sql = string.Format(CultureInfo.InvariantCulture, @"REPLACE INTO UserAttribute (
                               userName,
                               type,
                               attrType,
                               valueType,
                               value,
                               expireDate
                           )
                           VALUES ('{0}',{1},{2},{3},{4},'{5}'
                           );", Escape(userName), type, attrType, valueType, value, overTime.ToString("yyyy-MM-dd HH:mm:ss"));
            try { SqlConnection.Execute(sql); }
            catch (Exception ex)
            {
                LogHelper.Warn("set UserAttribute, ex:" + ex.Message);
            }
        }

        /// <summary>
        /// The attrType values are joined into the IN list. Rows of every type are summed together.
        /// An attrType with no unexpired rows is missing from the dictionary. For example, rows
        /// (5,vt0,10), (5,vt0,5) and (5,vt1,2) give {5: (15, 2)}. GROUP BY attrType keeps the keys
        /// unique for ToDictionary.
        /// </summary>
        public static Dictionary<int, Tuple<decimal, decimal>> QueryAttritube(string userName, params int[] attrType)
        {
            string types = string.Join(",", attrType);
            // The inner query sums values per (attrType,valueType). The outer query pivots them:
            // t1 is the valueType 0 total and t2 is the valueType 1 total. Any other valueType is
            // counted in neither. Only rows whose expireDate is later than the local time now count.
            string sql = string.Format(@"SELECT attrType,
                           sum(CASE valueType WHEN 0 THEN v ELSE 0 END) t1,
                           sum(CASE valueType WHEN 1 THEN v ELSE 0 END) t2
                      FROM (
                               SELECT attrType,
                                      valueType,
                                      sum(value) v
                                 FROM UserAttribute
                                WHERE userName = '{0}' AND
                                      attrType IN ({1}) AND
                                      expireDate > datetime('now','localtime')
                                GROUP BY attrType,
                                         valueType
                           )
                           t
                     GROUP BY attrType;", Escape(userName), types);
            return SqlConnection.Reader(sql,
                       (seg) => new Tuple<int, decimal, decimal>(SqlConnection.ConvertInt(seg, 0), SqlConnection.ConvertDecimal(seg, 1), SqlConnection.ConvertDecimal(seg, 2))
                       ).ToDictionary(s => s.Item1, s => new Tuple<decimal, decimal>(s.Item2, s.Item3));
        }

        /// <summary>
        /// Same pivot over the half-open range [begin,to). Expired rows are skipped here but stay
        /// in the table until DeleteEmpty (only if zeroed), OfflineUser or Register removes them.
        /// </summary>
        public static Dictionary<int, Tuple<decimal, decimal>> QueryAttritube(string userName, int begin, int to)
        {
            string sql = string.Format(@"SELECT attrType,
                           sum(CASE valueType WHEN 0 THEN v ELSE 0 END) t1,
                           sum(CASE valueType WHEN 1 THEN v ELSE 0 END) t2
                      FROM (
                               SELECT attrType,
                                      valueType,
                                      sum(value) v
                                 FROM UserAttribute
                                WHERE userName = '{0}' AND
                                        attrType >= {1} AND
                                        attrType < {2} AND
                                      expireDate > datetime('now','localtime')
                                GROUP BY attrType,
                                         valueType
                           )
                           t
                     GROUP BY attrType;", Escape(userName), begin, to);
            return SqlConnection.Reader(sql,
                       (seg) => new Tuple<int, decimal, decimal>(SqlConnection.ConvertInt(seg, 0), SqlConnection.ConvertDecimal(seg, 1), SqlConnection.ConvertDecimal(seg, 2))
                       ).ToDictionary(s => s.Item1, s => new Tuple<decimal, decimal>(s.Item2, s.Item3));
        }

        /// <summary>
        /// Same pivot over MonsterAttribute with no expiry filter. It reads the in-memory copy made
        /// by Register, so later changes in the persistent database are not seen until Clear runs.
        /// </summary>
        public static Dictionary<int, Tuple<decimal, decimal>> QueryMonsterAttritube(string name, params int[] attrType)
        {
            string types = string.Join(",", attrType);
            string sql = string.Format(@"SELECT attrType,
                           sum(CASE valueType WHEN 0 THEN v ELSE 0 END) t1,
                           sum(CASE valueType WHEN 1 THEN v ELSE 0 END) t2
                      FROM (
                               SELECT attrType,
                                      valueType,
                                      sum(value) v
                                 FROM MonsterAttribute
                                WHERE monName = '{0}' AND
                                      attrType IN ({1})
                                GROUP BY attrType,
                                         valueType
                           )
                           t
                     GROUP BY attrType;", Escape(name), types);
            return SqlConnection.Reader(sql,
                       (seg) => new Tuple<int, decimal, decimal>(SqlConnection.ConvertInt(seg, 0), SqlConnection.ConvertDecimal(seg, 1), SqlConnection.ConvertDecimal(seg, 2))
                       ).ToDictionary(s => s.Item1, s => new Tuple<decimal, decimal>(s.Item2, s.Item3));
        }

        /// <summary>
        /// Range form of the monster query, with attrType in [begin,to). It sums valueType 0 into
        /// the first total and valueType 1 into the second.
        /// </summary>
        public static Dictionary<int, Tuple<decimal, decimal>> QueryMonsterAttritube(string name, int begin, int to)
        {
            string sql = string.Format(@"SELECT attrType,
                           sum(CASE valueType WHEN 0 THEN v ELSE 0 END) t1,
                           sum(CASE valueType WHEN 1 THEN v ELSE 0 END) t2
                      FROM (
                               SELECT attrType,
                                      valueType,
                                      sum(value) v
                                 FROM MonsterAttribute
                                WHERE monName = '{0}' AND
                                        attrType >= {1} AND
                                        attrType < {2}
                                GROUP BY attrType,
                                         valueType
                           )
                           t
                     GROUP BY attrType;", Escape(name), begin, to);
            return SqlConnection.Reader(sql,
                       (seg) => new Tuple<int, decimal, decimal>(SqlConnection.ConvertInt(seg, 0), SqlConnection.ConvertDecimal(seg, 1), SqlConnection.ConvertDecimal(seg, 2))
                       ).ToDictionary(s => s.Item1, s => new Tuple<decimal, decimal>(s.Item2, s.Item3));
        }
    }
}
