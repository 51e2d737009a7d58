using System;

namespace MirPlugin.Data
{
    /// <summary>
    /// 数据类型转换,转换失败时返回默认值
    /// </summary>
    public static class ConvertClass
    {
        /// <summary>
        /// 最小时间
        /// </summary>
        public static DateTime MiniDateTime { get; } = new DateTime(1900, 1, 1);

        /// <summary>
        /// null, empty or bad text give 0; decimal text is truncated, as ConfigHelper.ConvertInt does.
        /// </summary>
        public static int IntegerWrapper(this object obj)
        {
            return ConfigHelper.ConvertInt(obj);
        }

        public static decimal DecimalWrapper(this object obj)
        {
            decimal res;
            if (obj == null || DBNull.Value == obj || !decimal.TryParse(obj.ToString(), out res))
            {
                return 0;
            }
            return res;
        }

        public static string StringWrapper(object obj)
        {
            return obj == null || DBNull.Value == obj ? string.Empty : obj.ToString();
        }

        public static bool BooleanWrapper(object obj)
        {
            return IntegerWrapper(obj) != 0;
        }

        /// <summary>
        /// Ticks text gives its DateTime; anything else gives null.
        /// </summary>
        public static DateTime? DateTickWrapper(string ticks)
        {
            long tick;
            if (long.TryParse(ticks, out tick) && tick >= DateTime.MinValue.Ticks && tick <= DateTime.MaxValue.Ticks)
            {
                return new DateTime(tick);
            }
            return null;
        }
    }
}
