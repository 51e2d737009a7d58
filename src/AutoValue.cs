using MirPlugin;
using MirPlugin.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace MirPlugin
{
    /// <summary>
    /// Holds integer variables by key, optionally persisted to a table and grouped by type. When a
    /// type's total changes, SetValue jumps to that type's label.
    /// </summary>
    public class AutoValue
    {
        /// <summary>
        /// Keys is indexed by type name and Values by variable key alone. A key already present is
        /// not added again, even for another user name.
        /// </summary>
        public ConcurrentDictionary<string, AutoValueType> Keys { get; private set; } = new ConcurrentDictionary<string, AutoValueType>();
        public ConcurrentDictionary<string, AutoValueValue> Values { get; private set; } = new ConcurrentDictionary<string, AutoValueValue>();

        public Action<IntPtr, string, string, int> SendLabel;

        public AutoValue(Action<IntPtr, string, string, int> sendLabel)
        {
            SendLabel = sendLabel;
        }
        /// <summary>
        /// 变量
        /// </summary>
        /// <param name="type">关联类型，可不传</param>
        /// <param name="tableName">储存的表名</param>
        public void VarValue(string userName, string key, string type = null, string tableName = "")
        {
            // Calling this again for a registered key changes nothing. Its type, table and user
            // name stay as first given.
            if (!Values.ContainsKey(key))
            {
                var value = new AutoValueValue()
                {
                    Value = 0,
                    Type = type,
                    Table = tableName,
                    Key = key,
                    UserName = userName
                };
                // The starting value is loaded before the entry is published in Values.
                value.Value = GetValue(value);
                Values.TryAdd(key, value);
                if (!string.IsNullOrEmpty(type))
                {
                    // The type must already be registered through VarType. Otherwise the value is
                    // stored but never counted in any type's sum.
                    var att = GetType(type);
                    if (att != null)
                    {
                        att.Keys.Add(value);
                    }
                }
            }
        }
        /// <summary>
        /// 获取初始值
        /// </summary>
        /// <param name="v"></param>
        private int GetValue(AutoValueValue v)
        {
            int result = 0;
            // With no table the value starts at 0, and nothing is read or written.
            if (!string.IsNullOrEmpty(v.Table))
            {
                var sqlselect = string.Format("select value from {0}  where userName = '{1}' and key='{2}' ", v.Table, v.UserName, v.Key)
                    + (string.IsNullOrEmpty(v.Type) ? "" : " and type='" + v.Type + "'");
                int? stored = SqlFactory.Instance.Reader<int?>(sqlselect, seg => SqlFactory.Instance.ConvertInt(seg, 0)).FirstOrDefault();
                // If no row exists, one is written with value 0 so that later updates from
                // SetValue have a row to change.
                if (!stored.HasValue)
                {
                    sqlselect = string.Format("replace into {0} (userName,key,value{1}) values('{2}','{3}',0{4});", v.Table, string.IsNullOrEmpty(v.Type) ? "" : ",type", v.UserName, v.Key, (string.IsNullOrEmpty(v.Type) ? "" : ",'" + v.Type + "'"));
                    SqlFactory.Execute(sqlselect);
                }

                result = stored ?? 0;
            }
            return result;
        }
        private AutoValueType GetType(string type)
        {
            if (string.IsNullOrEmpty(type)) return null;
            if (Keys.ContainsKey(type))
            {
                AutoValueType att = null;
                Keys.TryGetValue(type, out att);
                return att;
            }
            return null;
        }
        private AutoValueValue GetValue(string key)
        {
            if (Values.ContainsKey(key))
            {
                AutoValueValue val = null;
                Values.TryGetValue(key, out val);
                return val;
            }
            return null;
        }
        /// <summary>
        /// 绑定类型
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="label">跳转的标签</param>
        /// <param name="resultKey">赋值的变量，默认为 "N$ResultSum"</param>
        public void VarType(string type, string label, string resultKey = "")
        {
            // The first registration of a type wins, and an empty label registers nothing. The
            // label gets a leading "@", so "Main" becomes "@Main". The result key defaults to
            // "N$ResultSum".
            if (!Keys.ContainsKey(type) && !string.IsNullOrEmpty(label))
            {
                Keys.TryAdd(type, new AutoValueType()
                {
                    GotoLabel = label.StartsWith("@") ? label : "@" + label,
                    Keys = new HashSet<AutoValueValue>(),
                    ResultKey = string.IsNullOrEmpty(resultKey) ? "N$ResultSum" : resultKey,
                    Sum = 0
                });
            }
        }
        public void SetValue(IntPtr userInstance, string key, decimal value, string symbol = null, bool send = true)
        {
            var v = GetValue(key);
            // A null or empty symbol means assignment. An unknown symbol leaves the value as it
            // was, but the table write and label check still run.
            if (string.IsNullOrEmpty(symbol)) symbol = "=";
            if (v != null)
            {
                switch (symbol)
                {
                    // "++" and "--" ignore the value argument.
                    case "++":
                        v.Value++;
                        break;
                    case "--":
                        v.Value--;
                        break;
                    case "=":
                        // Casting decimal to int truncates toward zero: 2.9 gives 2.
                        v.Value = (int)value;
                        break;
                    case "-":
                        v.Value -= (int)value;
                        break;
                    case "+":
                        v.Value += (int)value;
                        break;
                    case "*":
                        // The product is truncated after multiplying: 5 * 1.5 gives 7. A value of
                        // 0 for "%" throws DivideByZeroException.
                        v.Value = (int)(v.Value * value);
                        break;
                    case "%":
                        v.Value = (int)(v.Value % value);
                        break;
                }
                // The stored row is rewritten after every call that finds the key.
                if (!string.IsNullOrEmpty(v.Table))
                {
                    var sqlupdate = string.Format("update {0} set value = {1} where userName = '{2}' and key='{3}' ", v.Table, v.Value, v.UserName, v.Key)
                            + (string.IsNullOrEmpty(v.Type) ? "" : " and type='" + v.Type + "'");
                    SqlFactory.Execute(sqlupdate);
                }
                // Passing send = false skips this check and leaves att.Sum as it was. The next
                // check then compares against that older sum.
                if (SendLabel != null && send && !string.IsNullOrEmpty(v.Type))
                {
                    var att = GetType(v.Type);
                    if (att != null)
                    {
                        // This totals every value registered under the type, whatever its user
                        // name.
                        var sum = att.Keys.Sum(s => s.Value);
                        // The label fires only when the total differs from the last one sent.
                        // Since Sum starts at 0, a total of 0 never fires first.
                        if (sum != att.Sum)
                        {
                            att.Sum = sum;
                            SendLabel(userInstance, att.GotoLabel, att.ResultKey, sum);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 自动变量类型,合计变化时跳转到标签
    /// </summary>
    public class AutoValueType
    {
        public string GotoLabel { get; set; }
        public HashSet<AutoValueValue> Keys { get; set; }
        public string ResultKey { get; set; }
        /// <summary>
        /// The last total passed to SendLabel, starting at 0.
        /// </summary>
        public int Sum { get; set; }
    }

    /// <summary>
    /// 自动变量的值
    /// </summary>
    public class AutoValueValue
    {
        public int Value { get; set; }
        public string Type { get; set; }
        public string Table { get; set; }
        public string Key { get; set; }
        public string UserName { get; set; }
    }
}
