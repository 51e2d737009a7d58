/*
 * Defines six script commands for dates and times, registered through RegisterCmd, each binding a
 * command name to a handler with the host's fixed callback signature. Times travel between
 * commands as DateTime tick counts in decimal text. $d_get and $d_set produce ticks, and $d_add
 * returns shifted ticks. $d_add, $d_diff, $d_part and $d_convert read their tick input through
 * ConvertClass.DateTickWrapper. Each handler writes its result through UserVarValue.SetVal to a
 * destination taken from one raw parameter and returns true. The four handlers that read ticks
 * write null there when the input can't be read or formatting throws.
 */
namespace MirPlugin
{
    using System;
    using System.Collections.Generic;
    using MirPlugin.Data;

    public static class DateUserCmd
    {
        /// <summary>
        /// 自定义命令注册
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<EventUserCmdItem> RegisterCmd()
        {
            #region 获取时间
            /*
             *    设置时间 TIME
             *       @API 设置时间 psey 
             *      返回 sRawParam1
             */
            yield return new EventUserCmdItem("$d_set", UserCmdType.Action, Set);

            /*
             *    获取时间
             *       @API 获取时间 psey 
             *      返回 sRawParam1
             */
            yield return new EventUserCmdItem("$d_get", UserCmdType.Action, Get);

            // $d_part writes one component of a tick value to the destination in sRawParam3.
            yield return new EventUserCmdItem("$d_part", UserCmdType.Action, Part);

            // $d_add shifts a tick value and writes the new ticks to the destination in
            // sRawParam4.
            yield return new EventUserCmdItem("$d_add", UserCmdType.Action, Add);

            // $d_diff writes the truncated difference between two tick values, in the unit named
            // by sParam3, to the destination in sRawParam4.
            yield return new EventUserCmdItem("$d_diff", UserCmdType.Action, Diff);

            /*
             *    时间转换
             *       @API 时间操作 psey 
             *      返回 sRawParam3
             */
            yield return new EventUserCmdItem("$d_convert", UserCmdType.Action, Convert);


            #endregion
        }

        /// <summary>
        /// 时间转换
        /// </summary>
        public static bool Convert(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // The destination comes from the raw parameter, while the inputs come from the parsed
            // ones: sParam1 is the tick value and sParam2 the .NET format string.
            var sVal = sRawParam3;


            var format = sParam2;
            var tic = sParam1;

            var dt = ConvertClass.DateTickWrapper(tic);
            // An empty format sends control to the else branch, so a format is required; for
            // example, a format of 'yyyy-MM-dd' turns a tick value into its date text.
            if (dt.HasValue && !string.IsNullOrEmpty(format))
            {
                try
                {
                    var s = dt.Value.ToString(string.IsNullOrEmpty(format) ? "yyyy-MM-dd HH:mm:ss" : format);
                    UserVarValue.SetVal(npc, PlayObject, sVal, s);
                }catch (Exception)
                {
                    // An invalid format string throws a FormatException, which clears the
                    // destination instead of leaving its old value.
                    UserVarValue.SetVal(npc, PlayObject, sVal, (string)null);
                    LogHelper.Msg("Parameter error！");
                }
            }
            else
            {
                UserVarValue.SetVal(npc, PlayObject, sVal, (string)null);
            }

            // Returns true on every path; problems show only as a null destination and a log line.
            return true;
        }

        /// <summary>
        /// 时间差
        /// </summary>
        public static bool Diff(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // The destination is sRawParam4; sParam1 and sParam2 are the two tick values and
            // sParam3 is the unit name.
            var sVal = sRawParam4;
            var part = sParam3;
            var t2 = sParam2;
            var t1 = sParam1;
            var dt1 = ConvertClass.DateTickWrapper(t1);
            var dt2 = ConvertClass.DateTickWrapper(t2);
            if (dt1.HasValue && dt2.HasValue && !string.IsNullOrEmpty(part))
            {
                part = part.ToLower();
                // The difference is sParam1 minus sParam2, so it is negative when the first time
                // is earlier; for example, 10:00 minus 12:30 in 'hh' is -2.5 hours, stored as -2.
                var tm = dt1.Value - dt2.Value;
                double ts = 0;
                // Units are matched after lowercasing, so 'MM' also means minutes here. A unit not
                // listed leaves ts at 0, and 0 is stored.
                switch (part)
                {
                    case "hh":
                    case "hour":
                        ts = tm.TotalHours;
                        break;
                    case "mm":
                    case "min":
                    case "minutes":
                        ts = tm.TotalMinutes;
                        break;
                    case "ss":
                    case "seconds":
                        ts = tm.TotalSeconds;
                        break;
                    case "dd":
                    case "day":
                        ts = tm.TotalDays;
                        break;
                    case "ssss":
                    case "milliseconds":
                        ts = tm.TotalMilliseconds;
                        break;

                }
                try
                {
                    // The cast truncates toward zero. For example, 90 seconds asked in "mm" is 1.5
                    // minutes and stores 1, and -1.5 stores -1. A result beyond the int range throws,
                    // and the catch below clears the variable.
                    UserVarValue.SetVal(npc, PlayObject, sVal, checked((int)ts));
                }
                catch (Exception)
                {
                    UserVarValue.SetVal(npc, PlayObject, sVal, (string)null);
                    LogHelper.Msg("Parameter error！");
                }
            }
            else
            {
                // An unreadable time or an empty unit clears the destination.
                UserVarValue.SetVal(npc, PlayObject, sVal, (string)null);
            }

            return true;
        }



        /// <summary>
        /// 时间增加
        /// </summary>
        public static bool Add(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // The destination is sRawParam4; sParam1 is the starting tick value, sParam2 the unit
            // and nParam3 the signed amount, so a negative nParam3 moves the time backwards.
            var sVal = sRawParam4;
            var part = sParam2;
            var size = nParam3;
            var t = sParam1;
            var dt = ConvertClass.DateTickWrapper(t);
            if (dt.HasValue && !string.IsNullOrEmpty(part))
            {
                // Only the exact spelling 'MM' keeps its case and means months. Every other unit
                // is lowercased, so 'Mm' or 'mm' means minutes and 'YEAR' becomes 'year'.
                part = part == "MM" ? part : part.ToLower();
                // A unit not listed matches no case and leaves dt unchanged, so the original ticks
                // are written back.
                switch (part)
                {
                    case "yyyy":
                    case "year":
                        dt = dt.Value.AddYears(size);
                        break;
                    case "MM":
                    case "month":
                        // AddMonths clamps to the last day of the target month; for example, 31
                        // January plus 1 month gives 28 or 29 February.
                        dt = dt.Value.AddMonths(size);
                        break;
                    case "dd":
                    case "day":
                        dt = dt.Value.AddDays(size);
                        break;
                    case "hh":
                    case "hour":
                        dt = dt.Value.AddHours(size);
                        break;
                    case "mm":
                    case "min":
                    case "minutes":
                        dt = dt.Value.AddMinutes(size);
                        break;
                    case "ss":
                    case "seconds":
                        dt = dt.Value.AddSeconds(size);
                        break;
                }
                try
                {
                    // Written as the decimal tick count, the same form that $d_get and $d_set
                    // write.
                    UserVarValue.SetVal(npc, PlayObject, sVal, dt.Value.Ticks.ToString());
                }
                catch (Exception)
                {
                    UserVarValue.SetVal(npc, PlayObject, sVal, (string)null);
                    LogHelper.Msg("Parameter error！");
                }
            }
            else
            {
                UserVarValue.SetVal(npc, PlayObject, sVal, (string)null);
            }

            return true;
        }


        /// <summary>
        /// 时间获取
        /// </summary>
        public static bool Part(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // The destination is sRawParam3; sParam1 is the tick value and sParam2 is a part name
            // or a format string.
            var sVal = sRawParam3;
            var part = sParam2;
            var tic = sParam1;
            var dt = ConvertClass.DateTickWrapper(tic);
            if (dt.HasValue && !string.IsNullOrEmpty(part))
            {
                // Lowercasing happens before the mapping, so 'MM' becomes 'mm' (minutes); months
                // must be requested as 'month'. Names not listed below pass through as a custom
                // format string; for example, 'yyyy' gives the four-digit year.
                part = part.ToLower();

                // Week and weekday become numbers wrapped in single quotes, which ToString treats
                // as literal text, so the number is output unchanged; for example, a Tuesday gives
                // "'3'" and writes 3.
                if (part == "year")
                {
                    part = "yyyy";
                }
                else if (part == "month")
                {
                    part = "MM";
                }
                else if (part == "day")
                {
                    part = "dd";
                }
                else if (part == "week")
                {
                    // Week of the year, the week of 1 January being week 1, weeks starting on Sunday.
                    part = "'" + System.Globalization.CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(dt.Value, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Sunday) + "'";
                }
                else if (part == "weekday")
                {
                    // Day of the week, Sunday = 1 to Saturday = 7.
                    part = "'" + ((int)dt.Value.DayOfWeek + 1) + "'";
                }
                else if (part == "hour")
                {
                    part = "HH";
                }
                else if (part == "minute")
                {
                    part = "mm";
                }
                else if (part == "second")
                {
                    part = "ss";
                }
                try
                {
                    // A single letter such as 'd' or 'y' is read by DateTime.ToString as a
                    // standard format rather than a part, so it yields a whole date pattern or
                    // throws; a failure clears the destination.
                    UserVarValue.SetVal(npc, PlayObject, sVal, dt.Value.ToString(part));
                }
                catch (Exception)
                {
                    UserVarValue.SetVal(npc, PlayObject, sVal, (string)null);
                    LogHelper.Msg("Parameter error！");
                }
            }
            else
            {
                UserVarValue.SetVal(npc, PlayObject, sVal, (string)null);
            }

            return true;
        }
        /// <summary>
        /// 获取时间戳
        /// </summary>
        public static bool Get(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // DateTime.Now is local time, so the ticks depend on the server's time zone.
            var time = DateTime.Now.Ticks;
            var sVal = sRawParam1;
            UserVarValue.SetVal(npc, PlayObject, sVal, time.ToString());
            return true;
        }
        /// <summary>
        /// 设置时间
        /// </summary>
        public static bool Set(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var sVal = sRawParam1;
            // The constructor takes nParam2 to nParam7 in order as year, month, day, hour, minute
            // and second, each passed through IntegerWrapper. An impossible date, such as month
            // 13, makes the constructor throw, and no catch surrounds it here.
            var time = new DateTime(
                Data.ConvertClass.IntegerWrapper(nParam2),
                Data.ConvertClass.IntegerWrapper(nParam3),
                Data.ConvertClass.IntegerWrapper(nParam4),
                Data.ConvertClass.IntegerWrapper(nParam5),
                Data.ConvertClass.IntegerWrapper(nParam6),
                Data.ConvertClass.IntegerWrapper(nParam7)
                ).Ticks;
            // Stored as the decimal tick count, the same form that $d_get writes.
            UserVarValue.SetVal(npc, PlayObject, sVal, time.ToString());
            return true;
        }
    }
}
