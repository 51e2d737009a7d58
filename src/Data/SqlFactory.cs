/*
 * Holds the process-wide database connection and a few string-based query helpers that run through
 * it. Register resolves a configured SQLite path, relative to baseDir when it is not rooted, and
 * stores the opened connection in Instance. Every query helper reads through Instance, so Register
 * must run first. QuerySQLList is the core reader: it decodes escape tokens in the SQL, may
 * consult an LFU cache, and reads a fixed number of columns per row as strings. The single-value
 * helpers are built on it.
 */
using MirPlugin.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MirPlugin.Data
{
    /// <summary>
    /// Abstracts a database behind a row handle TSeg. Reader runs a query and maps each row through
    /// the delegate, and the Convert methods read a column of the current row by zero-based index.
    /// </summary>
    public abstract class IDataBase<TSeg>
    {
        public abstract IEnumerable<T> Reader<T>(string sql, Action<TSeg, T> action) where T : new();
        public abstract IEnumerable<T> Reader<T>(string sql, Func<TSeg, T> func);
        public abstract int Execute(string sql);
        public abstract int ConvertInt(TSeg obj, int index);
        public abstract string ConvertString(TSeg obj, int index);
        public abstract string ConvertString2(TSeg obj, int index);
        public abstract DateTime ConvertDate(TSeg obj, int index);
        public abstract decimal ConvertDecimal(TSeg obj, int index);
        public abstract bool IsExist(string tableName);
    }
    public class SqlFactory
    {
        //当前默认数据连接
        public static IDataBase<IntPtr> Instance { get; private set; }

        /// <summary>
        /// With an empty sqlitePath nothing is registered and Instance keeps its previous value,
        /// which is null at startup.
        /// </summary>
        public static void Register(IConfig getConfig)
        {
            LogHelper.Info("Register additional database services");
            string sqlitePath = getConfig.Get(ConfigConst.sqlitePath);
            bool isRooted = Path.IsPathRooted(sqlitePath);
            if (!string.IsNullOrEmpty(sqlitePath))
            {
                if (!isRooted)
                {
                    string baseDir = getConfig.Get(ConfigConst.baseDir);
                    sqlitePath = Path.Combine(baseDir, sqlitePath);
                }
                if (!string.IsNullOrEmpty(sqlitePath))
                {
                    sqlitePath = Path.GetFullPath(sqlitePath);
                    // SqliteInit returns null when opening fails, so Instance can be null after a
                    // logged error.
                    SqlFactory.Instance = SqlFactory.SqliteInit(sqlitePath);
                }
                else
                {
                    LogHelper.Msg("Register additional database services error,path is empty");
                }
            }
        }

        public static IDataBase<IntPtr> SqliteInit(string path)
        {
            try
            {
                LogHelper.Info("Loading the database link: " + path);
                return new SqliteData(path, false);
            }
            catch (Exception ex)
            {
                // The message and the stack trace are logged at different levels before null is
                // returned.
                LogHelper.Msg("Loading the database link error:ex " + ex.Message);
                LogHelper.Warn("Loading the database link error:ex " + ex.StackTrace);
            }
            return null;
        }
        /// <summary>
        /// 执行返回对于的对象
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="lineCount"></param>
        /// <param name="canCache"></param>
        /// <returns></returns>
        public static List<string[]> QuerySQLList(string sql, int lineCount, bool canCache = false)
        {
            // Tokens are decoded in this order: every underscore becomes a space first, then &amp
            // becomes an underscore, &lt becomes { and &gt becomes }. For example, "select_a&ampb"
            // becomes "select a_b". The order matters, because the underscores produced from &amp
            // must not be turned into spaces.
            sql = sql.Replace('_', ' ').Replace("&amp", "_").Replace("&lt", "{").Replace("&gt", "}");
            if (!string.IsNullOrEmpty(sql))
            {
                if (canCache)
                {
                    if (LeastCacheFactory.SqlSearchLFUCache != null)
                    {
                        // Cache keys are the decoded SQL text, so two inputs that decode to the
                        // same SQL share an entry.
                        var cache = LeastCacheFactory.SqlSearchLFUCache.GetOrDefault(sql);
                        if (cache != null)
                        {
                            return cache;
                        }
                    }
                }
                // Each row is read as exactly lineCount string columns starting at index 0, so
                // lineCount should match the number of selected columns.
                var rows = Instance.Reader<string[]>(sql, (seg) =>
                {
                    int i = 0;
                    var strs = new string[lineCount];
                    for (int k = 0; k < lineCount; ++k)
                    {
                        strs[k] = Instance.ConvertString(seg, i++);
                    }
                    return strs;
                });
                if (rows == null)
                {
                    rows = new List<string[]>();
                }
                var list = rows.ToList();
                // In debug mode every row is logged as comma-joined values.
                if (ConfigHelper.GetBool(ConfigHelper.Instance, ConfigConst.debug))
                {
                    foreach (var item in rows)
                    {
                        LogHelper.SQL("The result of the execution of SQL is:" + string.Join(",", item));
                    }
                }
                // Results are cached only when the caller asked for caching and a cache exists.
                if (canCache)
                {
                    if (LeastCacheFactory.SqlSearchLFUCache != null)
                    {
                        LeastCacheFactory.SqlSearchLFUCache.Add(sql, list);
                    }
                }
                return list;
            }
            else
            {
                LogHelper.Warn("The execution of the sql string is empty!");
                return new List<string[]>();
            }
        }
        /// <summary>
        /// 执行返回对于的对象
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="cache"></param>
        /// <returns></returns>
        public static string QuerySQLString(string sql, bool cache)
        {
            // Returns the first column of the first row, or null when the query yields no rows.
            string[] arr = QuerySQLList(sql, 1, cache).FirstOrDefault();
            return arr == null ? null : arr.FirstOrDefault();
        }
        /// <summary>
        /// 执行返回对于的对象
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="separator"></param>
        /// <param name="cache"></param>
        /// <returns></returns>
        public static string QuerySQLStringJoin(string sql, string separator, bool cache)
        {
            // Joins the first column of every row with the separator; no rows gives an empty
            // string.
            return string.Join(separator, QuerySQLList(sql, 1, cache).Select(s => s.FirstOrDefault()));
        }
        public static int QuerySQLInt(string sql, bool cache)
        {
            string[] arr = QuerySQLList(sql, 1, cache).FirstOrDefault();
            // When there are no rows, IntegerWrapper receives null.
            return ConvertClass.IntegerWrapper(arr == null ? null : arr.FirstOrDefault());
        }
        /// <summary>
        /// 执行不返回参数
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static bool Execute(string sql)
        {
            // Returns true only when the statement affected at least one row, so an UPDATE that
            // matches nothing reports false.
            return Instance.Execute(sql) > 0;
        }
    }
}
