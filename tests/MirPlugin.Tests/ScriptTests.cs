using System;
using System.Collections.Generic;
using System.Linq;
using MirPlugin.Common;
using Xunit;

namespace MirPlugin.Tests
{
    /// <summary>
    /// Common, math, date and string commands: script lines through the stand-in host.
    /// </summary>
    public class ScriptTests
    {
        /// <summary>The next draws of RandomCommon's pool; a fresh pool is shuffled after them.</summary>
        private static void Draws(params int[] values)
        {
            // The padding keeps the queue long, so the values given here come out first and in
            // order.
            RandomCommon.randomList = new Queue<int>(values.Concat(Enumerable.Repeat(0, 2001)));
        }

        [Fact]
        public void CommonCommandsSetVariablesJumpToLabelsAndSendHelp()
        {
            var p = new Player(ip: "10.0.0.7");
            // The command returns 1 and stores the address the player was made with.
            Assert.Equal(1, p.Run("$ip S1"));
            Assert.Equal("10.0.0.7", p["S1"]);
            p.Run("$guid S2");
            p.Run("$guid S3");
            // Each call gives a new GUID as 32 lowercase hex digits with no dashes.
            Assert.Matches("^[0-9a-f]{32}$", p["S2"]);
            Assert.NotEqual(p["S2"], p["S3"]);
            // The pattern is tested against the whole text. A match checks as 1 and a miss as 0.
            Assert.Equal(1, p.Check("$regex g2abc12 ^g2[a-z]+\\d+$"));
            Assert.Equal(0, p.Check("$regex abc ^\\d+$"));

            // $each jumps count times, numbering the loop variable; a value left from an earlier loop does not stop it.
            p.Run("$each @g2_loop 3 N1");
            // N1 holds a value from the first loop here, yet the second loop still makes its two
            // jumps.
            p.Run("$each @g2_again 2 N1");
            // $eachSQL jumps once a row, the row's columns in the array variable.
            p.Run("$eachSQL @g2_row g2_each SE");
            // A key with no rows makes no jump.
            p.Run("$eachSQL @g2_none g2_no_such_key SF");
            Assert.Equal(new[] { "@g2_loop", "@g2_loop", "@g2_loop", "@g2_again", "@g2_again", "@g2_row", "@g2_row" }, p.Labels);
            Assert.Equal("1", p["N1"]);
            Assert.Equal(new[] { "y", "2", "2" }, new[] { p["SE[0]"], p["SE[1]"], p["SE.cnt"] });

            // A known topic sends its lines. An unknown one sends nothing.
            p.Run("$help sv");
            p.Run("$help g2_no_such_topic");
            Assert.Equal(new[] { "$sv_set table name type key value", "$sv_get table name type key variable [separator]", "$sv_save table, $sv_clear table" }, p.Messages);

            var q = new Player();
            // The command itself returns 1. The jump to @testOnline only shows once TestOnlineList
            // runs.
            Assert.Equal(1, q.Run("$testOnline"));
            ComoonUserCmd.TestOnlineList();
            Assert.Contains("@testOnline", q.Labels);

            // $executeGuid runs a menu entry by its GUID: the debug toggle, twice.
            var debug = ConfigHelper.GetBool(ConfigHelper.Instance, ConfigConst.debug);
            // The config is shared by all tests. Running the toggle twice leaves debug as the
            // other tests found it.
            p.Run("$executeGuid " + ConfigConst.GetConfig(ConfigConst.debugCache.Guid));
            Assert.Equal(!debug, ConfigHelper.GetBool(ConfigHelper.Instance, ConfigConst.debug));
            p.Run("$executeGuid " + ConfigConst.GetConfig(ConfigConst.debugCache.Guid));
            Assert.Equal(debug, ConfigHelper.GetBool(ConfigHelper.Instance, ConfigConst.debug));
            // An unknown GUID changes nothing and leaves a host message.
            p.Run("$executeGuid g2_no_such_guid");
            Assert.Contains("execute click by :g2_no_such_guid but not find key", Plugin.HostMessages);
        }

        [Fact]
        public void RandomCommandsPickFromTheirWeights()
        {
            var p = new Player();
            try
            {
                // Equal bounds give that bound.
                Assert.Equal(1, p.Run("$random N1 7 7"));
                Assert.Equal("7", p["N1"]);
                // One bound is the end of 0..bound; the last draw of the pool gives the end.
                Draws(99999);
                p.Run("$random N2 5");
                Assert.Equal("5", p["N2"]);
                // Ids are positions, weight 0 drops out; the middle of the range is id 3's in either order.
                Draws(50000);
                p.Run("$randomRang 0,30,0,70 N3");
                Assert.Equal("3", p["N3"]);
                // The last draw of the pool still falls in a range.
                Draws(99999);
                p.Run("$randomRang 0.01,0.01 N4");
                Assert.Contains(p["N4"], new[] { "0", "1" });
                // Rows (id, weight, value): the middle goes to weight 3, then only id 1 is left.
                Draws(50000, 0);
                // Asking for 2 gives two different rows, in draw order.
                Assert.Equal(1, p.Run("$randomSQL g2_rand SR 2"));
                Assert.Equal(new[] { "2", "2", "b", "1", "a" }, new[] { p["SR.len"], p["SR[0][0]"], p["SR[0][1]"], p["SR[1][0]"], p["SR[1][1]"] });
                Draws(99999);
                p.Run("$randomSQL g2_rand SS 1");
                Assert.Equal("1", p["SS.len"]);
                // A resource with fewer than 3 columns gives an empty array and a message.
                p.Run("$randomSQL g2_rand_short SQ 1");
                Assert.Equal("0", p["SQ.len"]);
                Assert.Contains("exec sql :g2_rand_short error,format small 3", Plugin.HostMessages);
            }
            finally
            {
                // This empties the pool so later tests do not draw the fixed values left here.
                RandomCommon.randomList = new Queue<int>();
            }
        }

        [Fact]
        public void ComputeFillsPlaceholdersReadsUnderscoresAsSpacesAndClearsOnErrors()
        {
            var p = new Player();
            // Underscores read as spaces: (3 + 4) * 2 = 14.
            p.Run("$compute ({0}_+_{1})_*_2 3,4 N1");
            // $empty$ stands for no arguments: 7 % 4 = 3.
            p.Run("$compute 7_%_4 $empty$ N2");
            // A comparison stores the .NET bool text, "False".
            p.Run("$compute {0}>{1} 2,10 S1");
            Assert.Equal(new[] { "14", "3", "False" }, new[] { p["N1"], p["N2"], p["S1"] });
            p["S2"] = "old";
            p["S3"] = "old";
            // An expression that fails clears the variable rather than keeping "old". It also
            // leaves a host message.
            p.Run("$compute 1_+ $empty$ S2");
            // A placeholder that is not a number also fails and clears the variable.
            p.Run("$compute {x}+1 1 S3");
            Assert.Equal(new[] { "", "" }, new[] { p["S2"], p["S3"] });
            Assert.Contains("Compute Calculation error！exp:1 +", Plugin.HostMessages);
            // With no arguments the command returns 0.
            Assert.Equal(0, p.Run("$compute"));
        }

        [Fact]
        public void RandomGetStaysWithinItsBoundsAndReachesBothEnds()
        {
            try
            {
                // The pool in order: draws 0 to 97999, then a fresh shuffle.
                RandomCommon.randomList = new Queue<int>(Enumerable.Range(0, 100000));
                // Both bounds are inclusive: 98000 draws reach both 5 and 10.
                var small = Enumerable.Range(0, 98000).Select(i => RandomCommon.Get(5, 10)).ToList();
                Assert.Equal(5, small.Min());
                Assert.Equal(10, small.Max());
                // The pool is refilled so the wide range starts again from draw 0.
                RandomCommon.randomList = new Queue<int>(Enumerable.Range(0, 100000));
                var wide = Enumerable.Range(0, 98000).Select(i => RandomCommon.Get(50000, 150000)).ToList();
                Assert.Equal(50000, wide.Min());
                // No draw here is 100000 or more, so the top is 50000 + 97999 = 147999, not
                // 150000.
                Assert.Equal(147999, wide.Max());
                Assert.Equal(7, RandomCommon.Get(7, 7));
            }
            finally
            {
                RandomCommon.randomList = new Queue<int>();
            }
        }

        [Fact]
        public void JsFormatCallsTheFunctionWithArraysAndKeepsOneEnginePerKey()
        {
            // A string array arrives as a JS array.
            Assert.Equal("b", JsManage.JsFormat("g2_one", "function(a){return a[1]}", new[] { "a", "b" }));
            // A list of arrays arrives as an array of arrays: 2 rows, and the second row has 3
            // items.
            Assert.Equal("2:3", JsManage.JsFormat("g2_list", "function(r){return r.length+':'+r[1].length}", new List<string[]> { new[] { "a" }, new[] { "b", "c", "d" } }));
            Assert.Equal("x", JsManage.JsFormat("g2_lists", "function(t){return t[1][0][0]}", new List<List<string[]>> { new List<string[]>(), new List<string[]> { new[] { "x" } } }));
            // A function that returns nothing gives "".
            Assert.Equal("", JsManage.JsFormat("g2_none", "function(a){}", new string[0]));
            // A key keeps its first function, and its globals, in its own engine.
            Assert.Equal("b", JsManage.JsFormat("g2_one", "function(a){return a[0]}", new[] { "a", "b" }));
            const string count = "function(a){n=(typeof n=='undefined'?0:n)+1;return n}";
            // n is a global of the g2_count1 engine, so it keeps counting there. The g2_count2
            // engine starts again at 1.
            Assert.Equal("1", JsManage.JsFormat("g2_count1", count, new string[0]));
            Assert.Equal("2", JsManage.JsFormat("g2_count1", count, new string[0]));
            Assert.Equal("1", JsManage.JsFormat("g2_count2", count, new string[0]));
        }

        [Fact]
        public void MathCommandsCompareAndPick()
        {
            var p = new Player();
            // The value must equal one item of the comma list.
            Assert.Equal(1, p.Check("$contains 3 1,2,3"));
            Assert.Equal(0, p.Check("$contains 4 1,2,3"));
            // "()=" includes both ends, "()" excludes them, so 5 fails on 1..5.
            Assert.Equal(1, p.Check("$checkInt 5 ()= 1 5"));
            Assert.Equal(0, p.Check("$checkInt 5 () 1 5"));
            Assert.Equal(1, p.Check("$checkInt 3 >= 3"));
            // An unknown symbol checks as 0.
            Assert.Equal(0, p.Check("$checkInt 1 ~ 2"));
            p.Run("$max 3,9,-2 N1");
            p.Run("$min 3,9,-2 N2");
            // 10% and 5% of 250 are 25 and 12.5; 37 is stored.
            p.Run("$percentage 250 10,5 N3");
            // Ranges are inclusive, first match wins; outside them the default, or -1 without one.
            p.Run("$range 1,5|6,7 100,200 6 N4");
            p.Run("$range 1,5|6,7 100,200 9 N5 7");
            p.Run("$range 1,5|6,7 100,200 9 N6");
            Assert.Equal(new[] { "9", "-2", "37", "200", "7", "-1" }, new[] { p["N1"], p["N2"], p["N3"], p["N4"], p["N5"], p["N6"] });
            p["N7"] = "5";
            // A range with one number fails the whole command and leaves N7 as it was.
            Assert.Equal(0, p.Run("$range 1,5|6 100,200 6 N7"));
            // Fewer values than ranges also fails.
            Assert.Equal(0, p.Run("$range 1,5|6,7 100 6 N7"));
            Assert.Equal("5", p["N7"]);
        }

        [Fact]
        public void DateCommandsPassTicksBetweenThem()
        {
            var p = new Player();
            var before = DateTime.Now.Ticks;
            // The current time is stored as DateTime ticks.
            p.Run("$d_get S0");
            Assert.InRange(long.Parse(p["S0"]), before, DateTime.Now.Ticks);

            Assert.Equal(1, p.Run("$d_set S1 2024 2 29 13 45 30"));
            Assert.Equal(new DateTime(2024, 2, 29, 13, 45, 30).Ticks.ToString(), p["S1"]);
            var parts = new[] { "year", "month", "day", "hour", "minute", "second", "week", "weekday" };
            // Month and day are zero-padded. Week counts Sunday-start weeks: 29 Feb 2024 is in
            // week 9. Weekday runs from Sunday = 1, so Thursday is 5.
            Assert.Equal(new[] { "2024", "02", "29", "13", "45", "30", "9", "5" },
                parts.Select(s => { p.Run($"$d_part <$STR(S1)> {s} S2"); return p["S2"]; }));

            p.Run("$d_add <$STR(S1)> MM 1 S3");
            // Adding a year to 29 Feb gives 28 Feb, because 2025 has no 29 Feb.
            p.Run("$d_add <$STR(S1)> year 1 S4");
            p.Run("$d_add <$STR(S1)> ss 90 S5");
            p.Run("$d_convert <$STR(S3)> yyyy-MM-dd S3");
            p.Run("$d_convert <$STR(S4)> yyyy-MM-dd S4");
            Assert.Equal(new[] { "2024-03-29", "2025-02-28" }, new[] { p["S3"], p["S4"] });
            // First minus second, truncated toward zero.
            p.Run("$d_diff <$STR(S5)> <$STR(S1)> mm N1");
            p.Run("$d_diff <$STR(S1)> <$STR(S5)> mm N2");
            p.Run("$d_diff <$STR(S5)> <$STR(S1)> seconds N3");
            Assert.Equal(new[] { "1", "-1", "90" }, new[] { p["N1"], p["N2"], p["N3"] });
            // 30 days in milliseconds is past the int range: no number is stored.
            p.Run("$d_add <$STR(S1)> dd 30 S7");
            p["N4"] = "5";
            // 30 × 86,400,000 = 2,592,000,000 ms, which is above 2,147,483,647. The command still
            // returns 1 and N4 reads 0.
            Assert.Equal(1, p.Run("$d_diff <$STR(S7)> <$STR(S1)> ssss N4"));
            Assert.Equal("0", p["N4"]);

            // Text that is no ticks gives an empty result.
            p["S6"] = "old";
            p.Run("$d_convert g2_no_ticks yyyy S6");
            Assert.Equal("", p["S6"]);
        }

        [Fact]
        public void DatePartWeekCountsSundayWeeksFromTheFirstOfJanuary()
        {
            var p = new Player();
            // The date is given directly as ticks.
            Func<DateTime, string, string> part = (d, s) => { p.Run($"$d_part {d.Ticks} {s} S1"); return p["S1"]; };
            // 2022-01-01 is a Saturday, the next day starts week 2; 2022-12-31 is in week 53.
            Assert.Equal(new[] { "1", "7" }, new[] { part(new DateTime(2022, 1, 1), "week"), part(new DateTime(2022, 1, 1), "weekday") });
            Assert.Equal(new[] { "2", "1" }, new[] { part(new DateTime(2022, 1, 2), "week"), part(new DateTime(2022, 1, 2), "weekday") });
            Assert.Equal(new[] { "53", "7" }, new[] { part(new DateTime(2022, 12, 31), "week"), part(new DateTime(2022, 12, 31), "weekday") });
        }

        [Fact]
        public void StringCommandsCheckSplitFormatAndRunJavaScript()
        {
            var p = new Player();
            Assert.Equal(1, p.Check("$len hello = 5"));
            Assert.Equal(0, p.Check("$len hello > 5"));
            // An unknown symbol checks as 0.
            Assert.Equal(0, p.Check("$len hello ~ 5"));
            // A third argument of 1 compares without case. Without it, case counts.
            Assert.Equal(1, p.Check("$compare Abc abc 1"));
            Assert.Equal(0, p.Check("$compare Abc abc"));
            // An unset variable reads as empty.
            Assert.Equal(1, p.Check("$empty <$STR(SNONE)>"));
            Assert.Equal(0, p.Check("$empty x"));
            // "|" is at index 2 of "ab|c".
            Assert.Equal(1, p.Check("$indexof ab|c | = 2"));
            // When the text is not found the index is -1.
            Assert.Equal(1, p.Check("$indexof abc | < 0"));

            // Empty arguments drop out of $join and $format.
            p.Run("$join S1 - a <$STR(SNONE)> b");
            p.Run("$format S2 {0}-{1} <$STR(SNONE)> x y");
            // The empty piece between "||" is kept, so SA has 4 items.
            p.Run("$split a|b||c | SA");
            // {2} is that empty piece, so the result is "c..a".
            p.Run("$format2 S3 {3}.{2}.{0} SA");
            // A two-level split gives 2 rows of 2 columns. SB[1][0] is "b".
            p.Run("$split2 a+1|b+2 | + SB");
            // The template is applied to each row and the results are joined with nothing between
            // them.
            p.Run("$format3 SB {0}={1}; S4");
            Assert.Equal(new[] { "a-b", "x-y", "4", "c..a", "2", "2", "b", "a=1;b=2;" },
                new[] { p["S1"], p["S2"], p["SA.len"], p["S3"], p["SB.len"], p["SB.cnt"], p["SB[1][0]"], p["S4"] });

            p.Run("$js_view function(a){return(a[0]*a[1])} 6,7 S5");
            p.Run("$js_view function(a){return(a.length)} $empty$ S6");
            // Each row reaches JS as an array, and join(';') turns each one into "a,1".
            p.Run("$js_lview function(r){return(r.join(';'))} SB S7");
            Assert.Equal(new[] { "42", "0", "a,1;b,2" }, new[] { p["S5"], p["S6"], p["S7"] });
        }
    }
}
