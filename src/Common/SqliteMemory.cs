/*
 * Stores key/value pairs in a SQLite table through SqliteData. Values are serialized with
 * JsManage, and each write is stamped with the local time in exp. The constructor creates the
 * table. Add writes a row and, once the row count passes CapacityMax, cuts the table back to the
 * Capacity most recently written rows. GetOrDefault, Values and Count read the data back, and
 * Dispose drops the table. Keys are stored as strings cleaned by Adapt, so keys that differ only
 * in removed characters share one row.
 */
using System;
using System.Linq;
using MirPlugin.Data;

namespace MirPlugin.Common
{
    public class SqliteMemory<TKey, TValue> : LeastCache<TKey, TValue>
    {
        /// <summary>
        /// 记录当前使用中数据表的名称
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 记录本机的sqlite对应关系
        /// </summary>
        public SqliteData SqliteDataConnection { get; set; }

        /// <summary>
        /// 记录当前的容量
        /// </summary>
        public int Capacity { get; set; }

        /// <summary>
        /// 记录当前的最大容量
        /// </summary>
        public int CapacityMax { get; set; }

        /// <summary>
        /// 构造方法，传入参数是到时候使用到的表，给定表名字
        /// </summary>
        /// <param name="table">表名</param>
        public SqliteMemory(string table,SqliteData sqliteDataConnection,int capacity,decimal capacityMax)
        {
            this.TableName = table;
            this.SqliteDataConnection = sqliteDataConnection;
            this.Capacity = capacity;

            // capacityMax works as a percentage margin over capacity, and values below 10 are
            // raised to 10.
            if (capacityMax < 10)
                capacityMax = 10;

            // Example: capacity 200 and capacityMax 10 give 10*200/100+200 = 220, so trimming
            // starts when rows exceed 220. The cast below truncates any fraction.
            capacityMax = (capacityMax * capacity / 100 )+ capacity;

            this.CapacityMax = (int)capacityMax;

            // key is the primary key, so replace into in Add overwrites a duplicate key instead of
            // adding a row.
            var sql = string.Format("create table if not exists {0}(key nvarchar(2048) primary key , value Text,exp datetime)", this.TableName);
            this.SqliteDataConnection.Execute(sql);
        }

        private string Adapt(TKey key)
        {
            // A null key maps to an empty string. Quotes, spaces, line breaks and tabs are removed
            // from the key's ToString text.
            return key == null ? String.Empty : key.ToString().Replace("'", "").Replace(" ", "").Replace("\"'", "").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace("\t", "");
        }
        /// <summary>
        /// 向memory中添加key的值
        /// 通过语句replace into来实现
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        public void Add(TKey key, TValue val)
        {
            var skey = this.Adapt(key);
            var sval = JsManage.Serialize(val);
            // Single quotes are doubled so the serialized value stays inside the quoted SQL
            // literal.
            sval = sval == null ? null : sval.Replace("'", "''");

            // replace into overwrites any row with the same key and refreshes its exp, the local
            // date and time of the write.
            var sql = string.Format("replace into {0}(key, value,exp) VALUES('{1}', '{2}',datetime('now','Localtime'))", this.TableName, skey, sval);
            SqliteDataConnection.Execute(sql);

            // A Capacity of 0 or less turns trimming off. Otherwise a count query runs after every
            // write.
            if (this.Capacity > 0)
            {
                var rows = this.Count();
                if (rows > this.CapacityMax)
                {
                    // Keeps only the Capacity rows with the latest exp. With capacity 200 and a
                    // maximum of 220, the 221st row cuts the table back to 200.
                    sql = string.Format("delete from {1} where key not in (select key from {1} order by exp desc limit {0})",this.Capacity, this.TableName);
                    this.SqliteDataConnection.Execute(sql);
                }
            }
        }

        public void Dispose()
        {
            // The existence check means a second Dispose issues no drop statement.
            if (this.SqliteDataConnection.IsExist(this.TableName))
            {
                var sql = "drop table " + this.TableName;
                this.SqliteDataConnection.Execute(sql);
            }
        }

        /// <summary>
        /// 从memory中获得key对应的值
        /// </summary>
        /// <param name="key"></param>
        public TValue GetOrDefault(TKey key)
        {
            var skey = this.Adapt(key);
            var sql = "select value from " + this.TableName + " where key = '" + skey + "'";
            var listData = this.SqliteDataConnection.Reader(sql, seg => SqliteDataConnection.ConvertString2(seg, 0));

            if (listData.Any())
            {
                // Because key is the primary key, at most one row can match.
                return JsManage.Deserialize<TValue>(listData.FirstOrDefault());
            }

            // A missing key yields default(TValue), such as null for reference types or 0 for int.
            return default(TValue);
        }

        /// <summary>
        /// 获取当前内存中的所有数据量
        /// </summary>
        /// <returns>数据行数</returns>
        public int Count()
        {
            var sql = "select count(*) from " + this.TableName;
            var listData = this.SqliteDataConnection.Reader(sql, seg => SqliteDataConnection.ConvertInt(seg, 0));

            // If the reader yields no rows, FirstOrDefault returns 0.
            return listData.FirstOrDefault();
        }

        /// <summary>
        /// 获取当前内存中的所有值
        /// </summary>
        /// <returns>TValue</returns>
        public TValue[] Values()
        {
            var sql = "select value from " + this.TableName;

            return this.SqliteDataConnection.Reader(sql, seg => JsManage.Deserialize<TValue>(SqliteDataConnection.ConvertString2(seg, 0))).ToArray();
        }
    }
}
