using System;
using System.Linq;
using System.Threading;
using MirPlugin.Common;
using MirPlugin.Data;
using Xunit;

namespace MirPlugin.Tests
{
    /// <summary>
    /// Auto values, tokens, points, treasure box, stopwatch and red packets.
    /// Seed rows: Data/account.sql.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public void AutoValueSumChangesJumpToTheTypeLabelWithTheSum()
        {
            var p = new Player();
            // Declares type g3_hp with jump label g3_hp_changed; the next two lines bind the
            // values g3_a and g3_b to it.
            Assert.Equal(1, p.Run("$at_tvar g3_hp g3_hp_changed"));
            Assert.Equal(1, p.Run("$at_vvar g3_a g3_hp"));
            Assert.Equal(1, p.Run("$at_vvar g3_b g3_hp"));

            // The last argument 1 allows the jump when the sum changes.
            Assert.Equal(1, p.Run("$at_set g3_a 5 = 1"));
            Assert.Equal(new[] { "@g3_hp_changed" }, p.Labels);
            Assert.Equal("5", p["N$ResultSum"]);
            p.Run("$at_set g3_b 3 + 1");
            Assert.Equal("8", p["N$ResultSum"]);
            p.Run("$at_set g3_a 5 = 1");        // sum unchanged: no jump
            Assert.Equal(2, p.Labels.Length);
            p.Run("$at_set g3_b 0 ++ 0");       // parameter 4 is 0: no jump
            Assert.Equal(2, p.Labels.Length);
            // g3_a 5 * 2 = 10, plus g3_b, which ++ raised from 3 to 4, gives 14. This is the third
            // jump.
            p.Run("$at_set g3_a 2 * 1");
            Assert.Equal("14", p["N$ResultSum"]);
            // An unknown value name still returns 1 but does not jump, so the count stays at 3.
            Assert.Equal(1, p.Run("$at_set g3_nosuch 1 = 1"));
            Assert.Equal(3, p.Labels.Length);

            // a global value set by another player jumps for that player, into the given variable
            var q = new Player();
            // Here the sum goes into N8 instead of N$ResultSum.
            p.Run("$at_tvar g3_gt g3_global_changed N8 global");
            p.Run("$at_vvar g3_gv g3_gt sv_values global");
            Assert.Equal(1, q.Run("$at_set g3_gv 7 = 1 global"));
            Assert.Equal(new[] { "@g3_global_changed" }, q.Labels);
            Assert.Equal("7", q["N8"]);
            // The jump goes to the player who set the value, not to p, who declared it.
            Assert.Equal(3, p.Labels.Length);
            Assert.Equal("7", SqlFactory.QuerySQLString("select value from sv&ampvalues where userName='global' and key='g3&ampgv' and type='g3&ampgt'", false));

            // a table value starts from its row and each change is written back
            var b = new Player("g3auto");
            b.Run("$at_tvar g3gold g3_gold_sum");
            b.Run("$at_vvar g3g g3gold sv_values");
            b.Run("$at_set g3g 1 + 1");
            Assert.Equal("41", b["N$ResultSum"]);
            Assert.Equal("41", SqlFactory.QuerySQLString("select value from sv&ampvalues where userName='g3auto' and key='g3g'", false));
        }

        [Fact]
        public void TokensAreCheckedForTheirUsesAndCleaned()
        {
            var p = new Player();
            // Two uses. The token is 32 lowercase hex characters.
            Assert.Equal(1, p.Run("$token_apply S1 2"));
            var token = p["S1"];
            Assert.Matches("^[0-9a-f]{32}$", token);
            Assert.Equal(1, p.Check("$token_check S1"));
            Assert.Equal(token, p["S1"]);
            // After the second use the token no longer passes, even when it is put back in the
            // variable.
            Assert.Equal(1, p.Check("$token_check S1"));   // last use empties the variable
            Assert.Equal("", p["S1"]);
            p["S1"] = token;
            Assert.Equal(0, p.Check("$token_check S1"));

            p.Run("$token_apply S2 0");
            var old = p["S2"];
            // A fresh apply makes the old token fail in any variable.
            p.Run("$token_apply S2 5");                     // a new token replaces the old one
            p["S3"] = old;
            Assert.Equal(0, p.Check("$token_check S3"));
            var fresh = p["S2"];
            p["S2"] = old;
            Assert.Equal(0, p.Check("$token_check S2"));
            p["S2"] = fresh;
            // Clean empties the variable and invalidates the token; a second clean returns 0.
            Assert.Equal(1, p.Run("$token_clean S2"));
            Assert.Equal("", p["S2"]);
            p["S2"] = fresh;
            Assert.Equal(0, p.Check("$token_check S2"));
            Assert.Equal(0, p.Run("$token_clean S2"));

            // tokens are kept per player unless "global"
            var q = new Player();
            p.Run("$token_apply S4 1 global");
            p.Run("$token_apply S5 1");
            q["S4"] = p["S4"];
            q["S5"] = p["S5"];
            // A per-player token fails for another player. A global one passes only when checked
            // with global.
            Assert.Equal(0, q.Check("$token_check S5"));
            Assert.Equal(1, q.Check("$token_check S4 global"));
        }

        [Fact]
        public void PointsAreBookedScaledAndNeverOverdrawn()
        {
            var p = new Player();
            Assert.Equal(1, p.Run("$pa_init"));
            Assert.Contains("@g3_gold_changed", p.Labels);
            // Clears the logs so that the labels below come from the sets only.
            Host.Host_ClearLogs(p.Ptr);

            Assert.Equal(1, p.Check("$pa_set g3_buy 10"));
            Assert.Equal(new[] { "@g3_gold_changed" }, p.Labels);
            // Gold goes from 10 to 20, so g3_double books 5 as 10.
            Assert.Equal(1, p.Check("$pa_set g3_double 5"));
            Assert.Equal(1, p.Check("$pa_get g3_gold = 20 N1"));
            Assert.Equal("20", p["N1"]);
            Assert.Equal(0, p.Check("$pa_get g3_gold > 20"));
            Assert.Equal(20, PointManagent.Instance.GetSum(p.Name, PointManagent.Instance.GetServiceByName("g3_buy")));

            // -21 would overdraw the balance of 20, so it is refused and the balance stays 20.
            // Exactly 0 is allowed below.
            Assert.Equal(0, p.Check("$pa_set g3_buy -21"));
            Assert.Equal(1, p.Run("$pa_get2 g3_gold N2"));
            Assert.Equal("20", p["N2"]);
            Assert.Equal(1, p.Run("$pa_set2 g3_buy -20"));
            p.Run("$pa_get2 g3_gold N2");
            Assert.Equal("0", p["N2"]);

            // not audited: the balance moves, no audit rows
            Assert.Equal(1, p.Check("$pa_set g3_half 8"));
            p.Run("$pa_get2 g3_silver N3");
            Assert.Equal("4", p["N3"]);
            Assert.Equal(0, PointManagent.Instance.GetSum(p.Name, PointManagent.Instance.GetServiceByName("g3_half")));

            Host.Host_ClearLogs(p.Ptr);
            Assert.Equal(1, p.Run("$pa_sync g3_buy"));
            Assert.Equal(1, p.Run("$pa_sync g3_half"));
            Assert.Equal(0, p.Check("$pa_set g3_nosuch 5"));
            // Of the three commands, only one jump to @g3_gold_changed is logged.
            Assert.Equal(new[] { "@g3_gold_changed" }, p.Labels);
        }

        [Fact]
        public void PointBalancesAreRebuiltFromAuditsOnlyForAuditedTypes()
        {
            var old = new Player("g3_old");
            old.Run("$pa_init");
            old.Run("$pa_get2 g3_gold N1");
            old.Run("$pa_get2 g3_silver N2");
            Assert.Equal("12", old["N1"]);
            Assert.Equal("4", old["N2"]);

            var stale = new Player("g3_stale");
            // Gold is audited and rebuilt from audit rows to 9. Silver is not audited, so the
            // update returns 0 and the balance stays 6.
            Assert.Equal(1, stale.Run("$pa_update g3_gold"));
            Assert.Equal(0, stale.Run("$pa_update g3_silver"));
            stale.Run("$pa_get2 g3_gold N1");
            stale.Run("$pa_get2 g3_silver N2");
            Assert.Equal("9", stale["N1"]);
            Assert.Equal("6", stale["N2"]);

            // a system type books under its system account, whoever pays
            var a = new Player();
            var b = new Player();
            // The system account starts at 50. b's tax of 5 raises it to 55 for a as well.
            Assert.Equal(1, a.Run("$pa_initsys"));
            a.Run("$pa_get2 g3_sys N1");
            Assert.Equal("50", a["N1"]);
            Assert.Equal(1, b.Check("$pa_set g3_tax 5"));
            a.Run("$pa_get2 g3_sys N1");
            Assert.Equal("55", a["N1"]);
        }

        // Halves are kept in the balance and written with a decimal point whatever the culture.
        [Fact]
        public void PointFractionsAreKeptUnderACommaCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var p = new Player();
                p.Run("$pa_init");
                // Each set books 4.5 silver, 9 in all. Rounding or truncating each half would show
                // 10 or 8 instead.
                Assert.Equal(1, p.Check("$pa_set g3_half 9"));
                Assert.Equal(1, p.Check("$pa_set g3_half 9"));
                p.Run("$pa_get2 g3_silver N1");
                Assert.Equal("9", p["N1"]);
                Assert.Equal(1, p.Check("$pa_set g3_gold_half 3"));
                // de-DE writes decimals with a comma; the stored value must still read 1.5.
                Assert.Equal("1.5", SqlFactory.QuerySQLString($"select Balance from PointAudit where AccountID='{p.Name}'", false));
                Assert.Equal("4.5,4.5,1.5", SqlFactory.QuerySQLString($"select group&ampconcat(Balance) from PointAuditLog where AccountID='{p.Name}'", false));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BoxOpenGivesItemsAndKeepsTheFailCountInItsVariable()
        {
            var p = new Player();
            // S9 collects rows {index, name, count} across opens, and N5 carries the fail count
            // from one open to the next.
            Assert.Equal(1, p.Run("$box_open S9 3001 N5 100 0 0"));
            Assert.Equal("1", p["S9.len"]);
            Assert.Equal(new[] { "30001", "g3_sword", "1" }, new[] { p["S9[0][0]"], p["S9[0][1]"], p["S9[0][2]"] });
            Assert.Equal("1", p["N5"]);

            p.Run("$box_open S9 3001 N5 100 0 0");   // second failure: the fail item, count reset
            Assert.Equal("2", p["S9.len"]);
            Assert.Equal(new[] { "30003", "g3_stone", "3" }, new[] { p["S9[1][0]"], p["S9[1][1]"], p["S9[1][2]"] });
            Assert.Equal("0", p["N5"]);

            p.Run("$box_open S8 3001 N6 100 0 100");
            Assert.Equal("g3_ring", p["S8[1][1]"]);
            Assert.Equal("0", p["N6"]);

            // An unknown box still returns 1 and adds no rows.
            Assert.Equal(1, p.Run("$box_open S7 3999 N7 100 0 0"));
            Assert.Equal("0", p["S7.len"]);
        }

        [Fact]
        public void TreasureBoxDrawsOncePerTypeWithLuckAndFailCount()
        {
            Func<int, int, string, decimal, int, int, TreasureBoxItem> item = (type, sort, name, probability, luck, fail) =>
                new TreasureBoxItem { type = type, sort = sort, name = name, probability = probability, luck = luck, fail = fail };

            // Both type 2 rows are certain, yet only b1 comes out: one item per type. A draw that
            // gives items leaves the count at 5.
            var result = new TreasureBox(new[] { item(2, 2, "b2", 100, 0, 0), item(2, 1, "b1", 100, 0, 0), item(1, 1, "a1", 100, 0, 0) }).Open(5, false, 100, 0);
            Assert.Equal(new[] { "a1", "b1" }, result.Item2.Select(s => s.name).OrderBy(s => s));
            Assert.Equal(5, result.Item1);

            // Both probabilities are 0. With the last argument at 100, the row with luck wins.
            result = new TreasureBox(new[] { item(1, 1, "plain", 0, 0, 0), item(1, 2, "lucky", 0, 1, 0) }).Open(0, false, 100, 100);
            Assert.Equal(new[] { "lucky" }, result.Item2.Select(s => s.name));

            var box = new TreasureBox(new[] { item(1, 1, "none", 0, 0, 0), item(1, 2, "pity", 0, 0, 3) });
            // Nothing drawn: the count goes from 1 to 2. At the next open it reaches 3, the fail
            // value of pity, which is then given and the count resets to 0.
            result = box.Open(1, false, 100, 0);
            Assert.Empty(result.Item2);
            Assert.Equal(2, result.Item1);
            result = box.Open(2, false, 100, 0);
            Assert.Equal(new[] { "pity" }, result.Item2.Select(s => s.name));
            Assert.Equal(0, result.Item1);
        }

        [Fact]
        public void StopwatchMeasuresFromTheLastStart()
        {
            var p = new Player();
            Assert.Equal(1, p.Run("$sw_start"));
            Thread.Sleep(200);
            // Units as shown: s and S store milliseconds, m stores whole seconds (ms / 1000), and
            // an unknown unit leaves the variable and still returns 1.
            Assert.Equal(1, p.Run("$sw_stop N1 s"));
            var ms = int.Parse(p["N1"]);
            Assert.InRange(ms, 200, 100000);
            // Once stopped, the watch keeps returning the same time.
            p.Run("$sw_stop N2 S");                  // stopped: the same time
            Assert.Equal(ms, int.Parse(p["N2"]));
            p.Run("$sw_stop N3 m");
            Assert.Equal((ms / 1000).ToString(), p["N3"]);
            p["N4"] = "-1";
            Assert.Equal(1, p.Run("$sw_stop N4 x"));
            Assert.Equal("-1", p["N4"]);
            Assert.Equal(new[] { "时钟运行时间:" + ms / 1000 + "秒" }, p.Messages);

            // each player has a watch of its own
            var q = new Player();
            p.Run("$sw_start");
            Thread.Sleep(100);
            q.Run("$sw_start");
            p.Run("$sw_stop N5 s");
            // p restarted 100 ms before this stop, so the result is under the first time; q's
            // start does not touch p's watch.
            Assert.InRange(int.Parse(p["N5"]), 100, ms - 1);
        }

        [Fact]
        public void RedPacketsAreSharedAmongClaimers()
        {
            var c = new Player();
            var others = new[] { new Player(), new Player(), new Player() };
            // Two shares of 300.
            Assert.Equal(1, c.Check("$lp_set 2 300 0"));
            Assert.Equal(1, c.Check("$lp_check"));
            Assert.Equal(0, others[0].Check("$lp_check"));

            Assert.Equal(1, others[0].Check($"$lp_get {c.Name} N1"));
            Assert.Equal("1", others[0]["N1.cnt"]);
            var first = int.Parse(others[0]["N1.money"]);
            // Every share is at least 1, so the first share is between 1 and 299.
            Assert.InRange(first, 1, 299);
            Assert.Equal(1, others[0].Check($"$lp_get {c.Name} N2"));   // no repeat claims
            Assert.Equal("0", others[0]["N2.money"]);

            Assert.Equal(1, others[1].Check($"$lp_get {c.Name} N1"));
            Assert.Equal(300, first + int.Parse(others[1]["N1.money"]));
            Assert.Equal("0", others[1]["N1.cnt"]);
            Assert.Equal(0, c.Check("$lp_check"));
            // A failed claim overwrites the preset cnt with 0.
            others[2]["N1.cnt"] = "9";
            Assert.Equal(0, others[2].Check($"$lp_get {c.Name} N1"));
            Assert.Equal("0", others[2]["N1.cnt"]);
            // Set takes 0.29 and the claim reports 29: the script side counts hundredths.
            LeftMoneyFactory.Set("g3_odd", 1, 0.29, false);
            Assert.Equal(1, others[2].Check("$lp_get g3_odd N2"));
            Assert.Equal("29", others[2]["N2.money"]);

            // Zero shares are refused and nothing is stored.
            Assert.Equal(0, c.Check("$lp_set 0 300 0"));
            Assert.Equal(0, c.Check("$lp_check"));

            // amounts keep their hundredths; $lp_list gives creator, shares left and money left
            Assert.Equal(1, c.Check("$lp_set 1 250 0"));
            Assert.Equal(1, c.Run("$lp_list SL"));
            var row = Enumerable.Range(0, int.Parse(c["SL.len"])).First(i => c[$"SL[{i}][0]"] == c.Name);
            Assert.Equal(new[] { "1", "250", "3" }, new[] { c[$"SL[{row}][1]"], c[$"SL[{row}][2]"], c["SL.cnt"] });
            others[0].Check($"$lp_get {c.Name} N3");
            Assert.Equal("250", others[0]["N3.money"]);
            // Clearing the store empties the list.
            LeftMoneyFactory.LeftMoneyPackages.Clear();
            c.Run("$lp_list SL");
            Assert.Equal("0", c["SL.len"]);
        }

        [Fact]
        public void RedPacketSharesAddUpAndRefuseRepeatClaims()
        {
            // Zero shares or zero money are refused, and nothing is stored.
            Assert.False(LeftMoneyFactory.Set("g3_r0", 0, 5, false));
            Assert.False(LeftMoneyFactory.Set("g3_r0", 2, 0, false));
            Assert.Null(LeftMoneyFactory.Get("g3_r0"));

            // three claimers of three cents get one each
            Assert.True(LeftMoneyFactory.Set("g3_r1", 3, 0.03, false));
            var p = LeftMoneyFactory.Get("g3_r1");
            Assert.Equal(0.01, LeftMoneyFactory.get(p, "a"), 9);
            Assert.Equal(0, LeftMoneyFactory.get(p, "a"));
            Assert.Equal(2, p.Size);
            Assert.Equal(0.01, LeftMoneyFactory.get(p, "b"), 9);
            Assert.Equal(0.01, LeftMoneyFactory.get(p, "c"), 9);
            Assert.Equal(0, p.Size);
            Assert.Equal(0, LeftMoneyFactory.get(p, "d"));

            // repeat: one claimer takes every share; the last one takes the rest
            LeftMoneyFactory.Set("g3_r2", 3, 10, true);
            p = LeftMoneyFactory.Get("g3_r2");
            var shares = Enumerable.Range(0, 3).Select(i => LeftMoneyFactory.get(p, "a")).ToList();
            Assert.All(shares, s => Assert.True(s >= 0.01));
            Assert.Equal(10, shares.Sum(), 9);
            Assert.Equal(0, p.Money, 9);
            Assert.Equal(0, LeftMoneyFactory.get(p, "a"));
        }
    }
}
