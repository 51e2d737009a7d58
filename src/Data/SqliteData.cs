/*
 * Calls the native sqlite3 library through P/Invoke to open a database, run SQL and read rows. A
 * constructor opens either a file path or an in-memory database and stores the handle in
 * Connection. Execute runs a whole SQL text and returns the changed-row count or a negative code.
 * The Reader overloads prepare one statement, step through its rows and map each one with a
 * delegate. The Convert methods take the statement handle that a Reader delegate receives and read
 * one column of the current row, and Dispose closes the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace MirPlugin.Data
{
    public class SqliteData : IDataBase<IntPtr>, IDisposable
    {
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_changes", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_changes(IntPtr db);
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_open", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_open([MarshalAs(UnmanagedType.LPUTF8Str)] string path, out IntPtr db);
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_close", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_close(IntPtr db);
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_exec", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_exec(IntPtr db, [MarshalAs(UnmanagedType.LPUTF8Str)] string str, IntPtr callback, IntPtr p, out IntPtr errorMsg);
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_free", CallingConvention = CallingConvention.Cdecl)]
        private static extern void sqlite3_free(IntPtr p);
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_exec", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_reader(IntPtr db, [MarshalAs(UnmanagedType.LPUTF8Str)] string str, ReaderCallBack callback, IntPtr p, out IntPtr errorMsg);
        /// <summary>
        /// Native database handle. IntPtr.Zero means it was never opened or has been disposed, and
        /// Execute and Reader then return early without calling sqlite.
        /// </summary>
        public IntPtr Connection = IntPtr.Zero;
        /// <summary>
        /// True only after the parameterless constructor. While it is false, Execute and Reader
        /// remove every lowercase "drop" from the SQL text.
        /// </summary>
        public bool IsMemory = false;
        public delegate int ReaderCallBack(object p, int cnt, object[] values, object[] names);

        /// <summary>
        /// Opens a database file. With canDel, an existing file is deleted first so the database
        /// starts empty. If the sqliteFormat setting is non-empty, it is used as a string.Format
        /// pattern whose {0} receives the path, and sqlite3_open gets the result.
        /// </summary>
        public SqliteData(String path, bool canDel = false)
        {
            if (canDel && System.IO.File.Exists(path))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(path);
                fi.Delete();
            }
            // For a file path this check is false, so the parent directory is created;
            // CreateDirectory does nothing when that directory already exists.
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(new System.IO.FileInfo(path).DirectoryName);
            }
            string format = MirPlugin.ConfigHelper.Instance.Get(MirPlugin.ConfigConst.sqliteFormat);

            if (!String.IsNullOrEmpty(format))
                path = string.Format(format, path);

            string utf8_connection_string = String2UTF8(path);

            SqliteDataInit(utf8_connection_string);
        }

        /// <summary>
        /// With no sqliteMemoryPath setting the database lives only in memory. Otherwise the file
        /// at that path is always deleted and reopened fresh, following the same steps as the path
        /// constructor. IsMemory is set in both cases.
        /// </summary>
        public SqliteData()
        {
            string sqliteMem = ConfigConst.GetConfig(ConfigConst.sqliteMemoryPath);
            if (String.IsNullOrEmpty(sqliteMem))
            {
                SqliteDataInit(":memory:");
            }
            else
            {
                #region bool
                bool canDel = true;
                string path = sqliteMem;
                if (canDel && System.IO.File.Exists(path))
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(path);
                    fi.Delete();
                }
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(new System.IO.FileInfo(path).DirectoryName);
                }
                string format = MirPlugin.ConfigHelper.Instance.Get(MirPlugin.ConfigConst.sqliteFormat);

                if (!String.IsNullOrEmpty(format))
                    path = string.Format(format, path);

                string utf8_connection_string = String2UTF8(path);

                SqliteDataInit(utf8_connection_string);
                #endregion
            }

            IsMemory = true;
        }

        /// <summary>
        /// Logs the text at SQL level, then round-trips it through UTF-8. Valid text comes back
        /// unchanged, while an unpaired surrogate becomes the replacement character.
        /// </summary>
        public string String2UTF8(String str)
        {
            MirPlugin.LogHelper.SQL("execute sql :" + str);

            byte[] bytes = SQLEncoding.GetBytes(str);
            return SQLEncoding.GetString(bytes);
        }


        /// <summary>
        /// Shared by every instance for the round trip above and for decoding text columns.
        /// </summary>
        public static System.Text.UTF8Encoding SQLEncoding { get; set; } = new System.Text.UTF8Encoding();

        /// <summary>
        /// The return code of sqlite3_open is not checked. If the call throws, for example because
        /// sqlite3.dll cannot be loaded, only the stack trace is logged and Connection keeps its
        /// previous value, which is IntPtr.Zero for a new instance.
        /// </summary>
        public void SqliteDataInit(String connectionString)
        {
            try
            {
                sqlite3_open(connectionString, out Connection);
            }
            catch (Exception ex)
            {
                MirPlugin.LogHelper.Warn(ex.StackTrace);
            }
        }

        /// <summary>
        /// Does not read the column: every call returns ConvertClass.MiniDateTime.
        /// </summary>
        public override DateTime ConvertDate(IntPtr obj, int index)
        {
            return ConvertClass.MiniDateTime;

        }

        /// <summary>
        /// obj is a statement positioned on a row by sqlite3_step, and index is the zero-based
        /// column. The value passes through a double, so digits beyond double precision are lost.
        /// </summary>
        public override decimal ConvertDecimal(IntPtr obj, int index)
        {
            return ConvertClass.DecimalWrapper(sqlite3_column_double(obj, index));
        }

        public override int ConvertInt(IntPtr obj, int index)
        {
            return ConvertClass.IntegerWrapper(sqlite3_column_int(obj, index));
        }
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_column_int", CallingConvention = CallingConvention.Cdecl)]
        static extern int sqlite3_column_int(IntPtr ppStmt, int index);
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_column_text", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr sqlite3_column_text(IntPtr ppStmt, int index);
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_column_text", CallingConvention = CallingConvention.Cdecl)]
        private static extern string sqlite3_column_text2(IntPtr ppStmt, int index);

        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_column_double", CallingConvention = CallingConvention.Cdecl)]
        static extern double sqlite3_column_double(IntPtr ppStmt, int index);
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_column_value", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr sqlite3_column_value(IntPtr ppStmt, int index);

        /// <summary>
        /// A NULL column yields a null pointer, which StringFromNativeUtf8 turns into an empty
        /// string before StringWrapper sees it.
        /// </summary>
        public override string ConvertString(IntPtr obj, int index)
        {
            return ConvertClass.StringWrapper(StringFromNativeUtf8(sqlite3_column_text(obj, index)));
        }
        /// <summary>
        /// Decodes UTF-8, as ConvertString does. A NULL column gives an empty string.
        /// </summary>
        public override string ConvertString2(IntPtr obj, int index)
        {
            IntPtr ptr = sqlite3_column_text(obj, index);
            if (ptr != IntPtr.Zero)
            {
                return StringFromNativeUtf8(ptr);
            }
            return String.Empty;
        }

        /// <summary>
        /// Primary sqlite3 result codes. Execute compares results against SQLITE_OK, and the Reader
        /// overloads compare against SQLITE_OK and SQLITE_ROW.
        /// </summary>
        public int SQLITE_OK = 0;   /* Successful result */
        public int SQLITE_ERROR = 1;   /* SQL error or missing database */
        public int SQLITE_INTERNAL = 2; /* Internal logic error in SQLite */
        public int SQLITE_PERM = 3;   /* Access permission denied */
        public int SQLITE_ABORT = 4;   /* Callback routine requested an abort */
        public int SQLITE_BUSY = 5;   /* The database file is locked */
        public int SQLITE_LOCKED = 6;   /* A table in the database is locked */
        public int SQLITE_NOMEM = 7;   /* A malloc() failed */
        public int SQLITE_READONLY = 8;   /* Attempt to write a readonly database */
        public int SQLITE_INTERRUPT = 9;   /* Operation terminated by sqlite3_interrupt()*/
        public int SQLITE_IOERR = 10;   /* Some kind of disk I/O error occurred */
        public int SQLITE_CORRUPT = 11;   /* The database disk image is malformed */
        public int SQLITE_NOTFOUND = 12;   /* NOT USED. Table or record not found */
        public int SQLITE_FULL = 13;   /* Insertion failed because database is full */
        public int SQLITE_CANTOPEN = 14;   /* Unable to open the database file */
        public int SQLITE_PROTOCOL = 15;   /* NOT USED. Database lock protocol error */
        public int SQLITE_EMPTY = 16;   /* Database is empty */
        public int SQLITE_SCHEMA = 17;   /* The database schema changed */
        public int SQLITE_TOOBIG = 18;   /* Too much data for one row of a table */
        public int SQLITE_CONSTRAINT = 19; /* Abort due to contraint violation */
        public int SQLITE_MISMATCH = 20;   /* Data type mismatch */
        public int SQLITE_MISUSE = 21;   /* Library used incorrectly */
        public int SQLITE_NOLFS = 22;   /* Uses OS features not supported on host */
        public int SQLITE_AUTH = 23;   /* Authorization denied */
        public int SQLITE_FORMAT = 24;   /* Auxiliary database format error */
        public int SQLITE_RANGE = 25;   /* 2nd parameter to sqlite3_bind out of range */
        public int SQLITE_NOTADB = 26;   /* File opened that is not a database file */
        public int SQLITE_ROW = 100;  /* sqlite3_step() has another row ready */
        public int SQLITE_DONE = 101;  /* sqlite3_step() has finished executing */


        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_finalize", CallingConvention = CallingConvention.Cdecl)]
        static extern void sqlite3_finalize(IntPtr ppStmt);
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_errmsg", CallingConvention = CallingConvention.Cdecl)]
        private static extern string sqlite3_errmsg(IntPtr db);

        /// <summary>
        /// Returns -1000 when no connection is open, -999 when a managed exception is caught, the
        /// negated sqlite code when sqlite3_exec fails (SQLITE_ERROR 1 gives -1), and otherwise
        /// sqlite3_changes. sqlite3_exec runs every semicolon-separated statement in order and
        /// stops at the first failure.
        /// </summary>
        public override int Execute(string sql)
        {
            if (Connection == IntPtr.Zero)
            {
                MirPlugin.LogHelper.Warn("Connection is null");
                return -1000;
            }
            try
            {
                if (!IsMemory)
                {
                    // The removal is case-sensitive and matches anywhere in the text, literals and
                    // identifiers included: "dropped" becomes "ped", while "DROP" is left alone.
                    sql = sql.Replace("drop", "");
                }
                string utf8_sql = String2UTF8(sql);
                IntPtr errorMsg = IntPtr.Zero;
                int ret = sqlite3_exec(Connection, utf8_sql, IntPtr.Zero, IntPtr.Zero, out errorMsg);
                if (ret != SQLITE_OK)
                {
                    // SQLite's message is logged, then freed.
                    MirPlugin.LogHelper.Warn($"执行失败sql:{sql},ret:{ret},error:{StringFromNativeUtf8(errorMsg)}");
                    sqlite3_free(errorMsg);
                    return  -1 * ret;
                }
                // sqlite3_changes reports the most recently completed INSERT, UPDATE or DELETE.
                // After a script it reflects the last such statement, and after pure DDL it can be
                // a count left over from earlier work.
                int effectRows = sqlite3_changes(Connection);
                return effectRows;
            }
            catch (Exception ex)
            {
                MirPlugin.LogHelper.Warn(ex.Message);
                MirPlugin.LogHelper.Warn(ex.StackTrace);
                return -999;
            }
            finally
            {
            }
        }

        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_prepare_v2", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_prepare_v2(IntPtr db, [MarshalAs(UnmanagedType.LPUTF8Str)] string zSql, int nByte, out IntPtr ppStmpt, IntPtr pzTail);
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_step", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_step(IntPtr ppStmt);

        /// <summary>
        /// Passing -1 as nByte makes sqlite read the SQL up to its terminator, but only the first
        /// statement is compiled because the tail pointer is ignored. Rows are collected until
        /// sqlite3_step returns anything other than SQLITE_ROW, so an error partway through ends
        /// the loop and returns the rows gathered so far. A failure before that point yields an
        /// empty array.
        /// </summary>
        public override IEnumerable<T> Reader<T>(string sql, Func<IntPtr, T> func)
        {
            if (Connection == IntPtr.Zero)
            {
                MirPlugin.LogHelper.Warn("Connection is null");
                return new T[] { };
            }
            if (!IsMemory)
            {
                sql = sql.Replace("drop", "");
            }
            List<T> res = new List<T>();
            IntPtr pstmt = IntPtr.Zero;
            string utf8_sql = String2UTF8(sql);
            try
            {
                int ret = sqlite3_prepare_v2(Connection, utf8_sql, -1, out pstmt, IntPtr.Zero);
                if (ret == SQLITE_OK)
                {
                    while (sqlite3_step(pstmt) == SQLITE_ROW)
                    {
                        // func must read its columns here, because the values sqlite returns for a
                        // row stay valid only until the next step.
                        res.Add(func(pstmt));
                    }
                }
                else
                {
                    MirPlugin.LogHelper.Warn($"execute sql error,ret:{ret}");
                    return new T[] { };
                }
                return res;
            }
            catch (Exception ex)
            {
                MirPlugin.LogHelper.Warn(ex.Message);
                MirPlugin.LogHelper.Warn(ex.StackTrace);
                return new T[] { };
            }
            finally
            {
                // The statement is finalized on every exit path, including the early returns and
                // caught exceptions.
                if (pstmt != IntPtr.Zero)
                {
                    sqlite3_finalize(pstmt);
                }
            }
        }

        /// <summary>
        /// Same flow as the overload above, except that each row gets a fresh new T, which action
        /// fills in place before it is added.
        /// </summary>
        public override IEnumerable<T> Reader<T>(string sql, Action<IntPtr, T> action)
        {
            if (Connection == IntPtr.Zero)
            {
                MirPlugin.LogHelper.Warn("Connection is null");
                return new T[] { };
            }
            if (!IsMemory)
            {
                sql = sql.Replace("drop", "");
            }
            List<T> res = new List<T>();
            IntPtr pstmt = IntPtr.Zero;
            string utf8_sql = String2UTF8(sql);
            try
            {
                int ret = sqlite3_prepare_v2(Connection, utf8_sql, -1, out pstmt, IntPtr.Zero);
                if (ret == SQLITE_OK)
                {
                    while (sqlite3_step(pstmt) == SQLITE_ROW)
                    {
                        T obj = new T();
                        action(pstmt, obj);
                        res.Add(obj);
                    }
                }
                else
                {
                    MirPlugin.LogHelper.Warn($"execute sql error,ret:{ret}");
                    return new T[] { };
                }
                return res;
            }
            catch (Exception ex)
            {
                MirPlugin.LogHelper.Warn(ex.Message);
                MirPlugin.LogHelper.Warn(ex.StackTrace);
                return new T[] { };
            }
            finally
            {
                if (pstmt != IntPtr.Zero)
                {
                    sqlite3_finalize(pstmt);
                }
            }
        }

        /// <summary>
        /// Counts sqlite_master entries of type table with the trimmed name, with quotes doubled so
        /// a name like O'Brien stays inside the literal. The = comparison is case-sensitive. If the
        /// query fails, Reader returns nothing, FirstOrDefault gives 0 and the result is false.
        /// </summary>
        public override bool IsExist(string tableName)
        {
            string sql = "select count(*) as c from sqlite_master where type ='table' and name ='" + tableName.Trim().Replace("'", "''") + "'";
            return Reader<int>(sql, seg =>
            {
                return ConvertInt(seg, 0);
            }).FirstOrDefault() != 0;
        }

        /// <summary>
        /// Finds the terminating zero by growing the buffer one byte at a time and copying again
        /// from the start on each pass. For the bytes of "ab" followed by 0, passes of length 1, 2
        /// and 3 end with len 3. The zero is then trimmed and the remaining 2 bytes decode to "ab".
        /// </summary>
        static string StringFromNativeUtf8(IntPtr nativeUtf8)
        {
            if (nativeUtf8 == IntPtr.Zero) return String.Empty;
            int len = 0;
            byte[] bytesTmp = new byte[0];
            do
            {
                len++;
                Array.Resize(ref bytesTmp, len);
                Marshal.Copy(nativeUtf8, bytesTmp, 0, len);
            } while (bytesTmp[len - 1] != 0x00);
            if (1 == len)
            {
                // Nothing but trailing 0
                return String.Empty;
            }
            // Don't copy the trailing 0 to the result string
            Array.Resize(ref bytesTmp, len - 1);
            return SQLEncoding.GetString(bytesTmp);
        }

        #region IDisposable Support
        private bool disposedValue = false; // 要检测冗余调用

        /// <summary>
        /// disposedValue makes repeated calls harmless. The native handle is closed once, and
        /// Connection is reset to IntPtr.Zero so later Execute or Reader calls return early.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }
                if (Connection != IntPtr.Zero)
                {
                    sqlite3_close(Connection);
                }
                Connection = IntPtr.Zero;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

    }


}
