/*
 * Fills a text template once per result row, replacing each "$[i]$" marker with column i, and
 * joins the filled copies with no separator.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace MirPlugin
{
    public class MirTemplete
    {
        public int id { get; set; }
        public int len
        {
            get;
            set;
        }
        public string templete { get; set; }
        public string sql { get; set; }

        public IEnumerable<string[]> execRet { get; set; }


        public override string ToString()
        {
            if (execRet != null)
            {
                StringBuilder builder = new StringBuilder();
                foreach (var row in execRet)
                {
                    string filled = templete;
                    for (int i = 0; i < row.Length; i++)
                    {
                        // For example the template "<$[0]$=$[1]$>" with rows {"a","1"} and
                        // {"b","2"} yields "<a=1><b=2>". Markers beyond a row's length stay in the
                        // text unchanged.
                        filled = filled.Replace("$[" + i + "]$", row[i]);
                    }
                    builder.Append(filled);
                }
                return builder.ToString();
            }
            return string.Empty;
        }
    }
}
