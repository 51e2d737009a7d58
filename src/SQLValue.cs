/*
 * Keeps named key-value tables from the database in memory, with each row addressed by user name,
 * type and key, and writes them back on request. The first access to a table reads all its rows
 * into a list held in SQLValues. The Get and Set methods then query and change that list. Reading
 * a key that does not exist adds an empty row for it, so that row is written on the next save.
 * SaveValue emits one replace statement per cached row, runs them as one batch and drops the table
 * from the cache, so the next access reloads it.
 */
using MirPlugin.Data;
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace MirPlugin
{
    /// <summary>
    /// One cached row. TabelName records which table the row came from and is not one of the saved
    /// columns.
    /// </summary>
    public class SQLValueItem
    {
        public string TabelName
        {
            get;
            set;
        }
        public string Type
        {
            get;
            set;
        }
        public string UserName
        {
            get;
            set;
        }
        public string Key
        {
            get;
            set;
        }
        public string Value
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Process-wide cache of value tables, loaded lazily per table and written back by SaveValue.
    /// Reads, writes and saves of the cached rows take the lock on SQLValues, so a value set while
    /// a save runs lands either in that save or in the cache that follows it.
    /// </summary>
    public class SQLValue
    {
        public static SQLValue Instance { get; private set; }

        static SQLValue()
        {
            Instance = new SQLValue();
        }

        private ConcurrentDictionary<string, List<SQLValueItem>> SQLValues = new ConcurrentDictionary<string, List<SQLValueItem>>();




        /// <summary>
        /// The select lists its columns in the same order the callback reads them by index 0 to 3,
        /// so changing one requires changing the other. The table name is placed into the SQL text
        /// as given.
        /// </summary>
        public IEnumerable<SQLValueItem> ReaderItemsSQL(string tableName)
        {
            string sql = string.Format("select userName,type,key,value from {0}", tableName);
            var ret = SqlFactory.Instance.Reader<SQLValueItem>(sql,
                (seg, obj) =>
                {
                    int index = 0;
                    obj.UserName = SqlFactory.Instance.ConvertString(seg, index++);
                    obj.Type = SqlFactory.Instance.ConvertString(seg, index++);
                    obj.Key = SqlFactory.Instance.ConvertString(seg, index++);
                    obj.Value = SqlFactory.Instance.ConvertString(seg, index++);
                    obj.TabelName = tableName;
                }
                );

            return ret;
        }



        /// <summary>
        /// Loads a table on first use. If two callers miss at the same time, both may read the
        /// database, but TryAdd keeps only the first list and both callers then get that list
        /// through TryGetValue. The returned list is the cached one itself, so changes made to it
        /// change the cache.
        /// </summary>
        public List<SQLValueItem> GetTableSQLValue(string tableName)
        {
            if (!SQLValues.ContainsKey(tableName))
            {
                SQLValues.TryAdd(tableName, ReaderItemsSQL(tableName).ToList());
            }
            List<SQLValueItem> items = null;
            SQLValues.TryGetValue(tableName, out items);
            return items;
        }

        /// <summary>
        /// Returns one string per key, in the order of keys, with an empty string where no value is
        /// found. For keys {"a","b"}, where only "a" exists with the value "7", the result is
        /// {"7",""} and an empty row for "b" is added to the table.
        /// </summary>
        public IEnumerable<string> GetValue(string tableName, string userName, string type, IEnumerable<string> keys)
        {
            lock (SQLValues)
            {
                string[] ret = new string[keys.Count()];
                for (int i = 0; i < ret.Length; i++)
                {
                    ret[i] = string.Empty;
                }
                var tab = GetTableSQLValue(tableName);
                if (tab != null)
                {
                    // The filter is lazy and runs again for each key inside the loop, so rows
                    // added for missing keys earlier in the loop are seen by later lookups.
                    var curs =
                        tab
                        .Where(s => s.UserName == userName)
                        .Where(s => s.Type == type)
                        .Where(s => keys.Contains(s.Key))
                        ;
                    if (curs != null)
                    {
                        int index = 0;
                        foreach (var key in keys)
                        {
                            // If the cache holds duplicate rows for a key, the first one in list
                            // order wins.
                            string value = curs.Where(s => s.Key == key).Select(s => s.Value).FirstOrDefault();
                            if (value != null)
                            {
                                ret[index] = value;
                            }
                            else
                            {
                                tab.Add(new SQLValueItem()
                                {
                                    TabelName = tableName,
                                    UserName = userName,
                                    Type = type,
                                    Key = key,
                                    Value = string.Empty
                                });
                            }
                            index++;
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Performs the same lookup for a single key. It returns the key's value, or adds an empty
        /// row and returns an empty string when the row is missing.
        /// </summary>
        public string GetValue(string tableName, string userName, string type, string key)
        {
            lock (SQLValues)
            {
                var tab = GetTableSQLValue(tableName);
                if (tab != null)
                {
                    var cur =
                        tab
                        .Where(s => s.UserName == userName)
                        .Where(s => s.Type == type)
                        .Where(s => s.Key == key).FirstOrDefault();
                    if (cur != null)
                    {
                        return cur.Value;
                    }
                    tab.Add(new SQLValueItem()
                    {
                        TabelName = tableName,
                        UserName = userName,
                        Type = type,
                        Key = key,
                        Value = string.Empty
                    });
                    return string.Empty;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Adds up the values of every row for the user and type, each converted by
        /// Data.ConvertClass.IntegerWrapper; a user and type with no rows give 0.
        /// </summary>
        public int GetValueSum(string tableName, string userName, string type)
        {
            lock (SQLValues)
            {
                var tab = GetTableSQLValue(tableName);
                if (tab != null)
                {
                    var cur =
                        tab
                        .Where(s => s.UserName == userName)
                        .Where(s => s.Type == type);
                    if (cur != null)
                    {
                        return cur.Sum(s => Data.ConvertClass.IntegerWrapper(s.Value));
                    }

                    return 0;
                }
                return 0;
            }
        }
        /// <summary>
        /// Updates the first matching row or appends a new row. The change lives only in the cache
        /// until SaveValue runs for that table.
        /// </summary>
        public void SetValue(string tableName, string userName, string type, string key, string value)
        {
            lock (SQLValues)
            {
                var tab = GetTableSQLValue(tableName);
                if (tab != null)
                {
                    var cur =
                        tab
                        .Where(s => s.UserName == userName)
                        .Where(s => s.Type == type)
                        .Where(s => s.Key == key).FirstOrDefault();
                    if (cur != null)
                    {
                        cur.Value = value;
                    }
                    else
                    {
                        tab.Add(new SQLValueItem()
                        {
                            TabelName = tableName,
                            UserName = userName,
                            Type = type,
                            Value = value,
                            Key = key
                        });
                    }
                }
            }
        }




        /// <summary>
        /// Nothing is written to the database until this method runs. If the table was never
        /// loaded, it is read from the database here before being written back, and the cache is
        /// cleared after Execute returns.
        /// </summary>
        public void SaveValue(string tableName)
        {
            lock (SQLValues)
            {
                var tab = GetTableSQLValue(tableName);
                if (tab != null)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (var item in tab)
                    {
                        // Each value goes through Escape, which doubles single quotes, so a value
                        // such as O'Neil is written as 'O''Neil' inside the literal.
                        builder.AppendLine(string.Format("replace into {0}(userName,type,key,value) values('{1}','{2}','{3}','{4}');",
                            tableName, Escape(item.UserName), Escape(item.Type), Escape(item.Key), Escape(item.Value)));
                    }
                    var sql = builder.ToString();

                    SqlFactory.Instance.Execute(sql);
                    Clear(tableName);
                }
            }
        }

        /// <summary>
        /// A null value stays null, which string.Format renders as an empty string between the
        /// quotes.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// A null or empty table name clears the whole cache; otherwise only that table is dropped,
        /// and a later access reloads it from the database. Unlike the other members, this method
        /// does not take the SQLValues lock itself.
        /// </summary>
        public void Clear(string tableName)
        {
            LogHelper.Info("clear SQLValue cache:" + tableName);
            if (string.IsNullOrEmpty(tableName))
            {
                SQLValues.Clear();
                return;
            }

            if (SQLValues.ContainsKey(tableName))
            {
                List<SQLValueItem> ret = null;
                SQLValues.TryRemove(tableName, out ret);
            }
        }


    }
}
