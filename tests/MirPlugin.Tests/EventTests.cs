using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using MirPlugin.Event;
using MirPlugin.Event.UserAttributeCache;
using Xunit;

namespace MirPlugin.Tests
{
    /// <summary>
    /// Player attributes, login and ghost, ability recalculation, attacks.
    /// </summary>
    public class EventTests
    {
        /// <summary>
        /// The record holds 64 ints. Ability byte offsets 16, 32, 40 and 48 are indexes 4, 8, 10
        /// and 12.
        /// </summary>
        private static int[] Record(IntPtr record)
        {
            var values = new int[64];
            Marshal.Copy(record, values, 0, 64);
            return values;
        }

        /// <summary>One worn slot: item index (1-based), inlays, customs {ValueIndex, Type, Value}.</summary>
        private static void Wear(Player p, int slot, int index, short[] inlays = null, params int[] customs)
        {
            // Each slot is 64 bytes: the index at 0, inlay shorts from 20, and customs ints from
            // 28. Nine customs ints fill the slot.
            var at = IntPtr.Add(OutDLL.TSmartObject_UseItems(p.Ptr), slot * 64);
            Marshal.WriteInt32(at, 0, index);
            for (int i = 0; inlays != null && i < inlays.Length; i++) Marshal.WriteInt16(at, 20 + i * 2, inlays[i]);
            for (int i = 0; i < customs.Length; i++) Marshal.WriteInt32(at, 28 + i * 4, customs[i]);
        }

        [Fact]
        public void UtSetAndGetReadBackAndAnEventTypeJumpsToItsLabel()
        {
            var p = new Player();
            // Arguments are type 1004, category, valueType, value. N1 = 15 + 5 from two
            // categories; N2 = 30 from valueType 1.
            Assert.Equal(1, p.Run("$ut_set 1004 3 0 15 0"));
            Assert.Equal(1, p.Run("$ut_set 1004 4 0 5 0"));
            Assert.Equal(1, p.Run("$ut_set 1004 3 1 30 0"));
            Assert.Equal(1, p.Run("$ut_get 1004 N1 N2"));
            Assert.Equal("20", p["N1"]);
            Assert.Equal("30", p["N2"]);
            // $ut_async has the host recalculate now: AC +50 reaches the working record.
            Assert.Equal(1, p.Run("$ut_set 4 1 0 50 0"));
            Assert.Equal(1, p.Run("$ut_async"));
            Assert.Equal(50, Record(OutDLL.TBaseObject_WAbility(p.Ptr))[4]);

            // Nothing set for the type: both variables get 0.
            Assert.Equal(1, p.Run("$ut_get 1005 N1 N2"));
            Assert.Equal("0", p["N1"]);
            Assert.Equal("0", p["N2"]);

            // A type above 10000 with a row jumps to its label and puts the type in N0.
            Assert.Equal(1, p.Run("$ut_set 14401 1 0 1 0"));
            Assert.Equal(new[] { "g4_@ut_event" }, p.Labels);
            Assert.Equal("14401", p["N0"]);
            // A type above 10000 with no AttributeEventDetail row: N0 = 0, no jump.
            Assert.Equal(1, p.Run("$ut_set 14499 1 0 1 0"));
            Assert.Equal("0", p["N0"]);
            Assert.Single(p.Labels);
        }

        [Fact]
        public void LoginAndGhostDropCachedAttributesAndCallTheHostsHandlers()
        {
            var p = new Player();
            p.Run("$ut_set 1004 1 0 15 0");
            // Counting host calls before and after shows the host's own handler runs exactly once.
            var logins = Host.Host_PreviousCalls("UserLogin1");
            Assert.Equal(1, Host.Host_Login(p.Ptr));
            Assert.Equal(logins + 1, Host.Host_PreviousCalls("UserLogin1"));
            p.Run("$ut_get 1004 N1 N2");
            Assert.Equal("0", p["N1"]);

            p.Run("$ut_set 1004 1 0 15 0");
            var ghosts = Host.Host_PreviousCalls("BaseObjectMakeGhost");
            Assert.Equal(1, Host.Host_Ghost(p.Ptr));
            Assert.Equal(ghosts + 1, Host.Host_PreviousCalls("BaseObjectMakeGhost"));
            p.Run("$ut_get 1004 N1 N2");
            Assert.Equal("0", p["N1"]);
        }

        [Fact]
        public void RecalcWritesWornItemsInlaysCustomsAndScriptAttributesOnce()
        {
            var p = new Player();
            var ability = OutDLL.TBaseObject_Ability(p.Ptr);
            Marshal.WriteInt32(ability, 0, 500);  // Human_HP, no AttributePositions row
            Marshal.WriteInt32(ability, 16, 25);  // Human_AC
            Marshal.WriteInt32(ability, 32, 30);  // Human_DC
            Marshal.WriteInt32(ability, 40, 40);  // Human_MC
            Marshal.WriteInt32(ability, 48, 20);  // Human_SC
            // Item 4401 (AC +10 and +50%, event 14402) with inlay 4411 (DC +7); customs MC +6,
            // SC +50% and a ValueIndex 7 entry that is not a custom; an empty slot whose inlay
            // must not count; item 4421 (DC +3) in slot 5.
            Wear(p, 0, 4401, new short[] { 4411 }, 8, 0, 6, 7, 0, 100, 9, 1, 50);
            Wear(p, 1, 0, new short[] { 4411 });
            Wear(p, 5, 4421);
            p.Run("$ut_set 12 5 0 9 0");
            p.Run("$ut_set 0 5 0 99 0");
            p.Run("$ut_set 12 1500 0 4 0");  // SC +4 in a category above 1000

            var calls = Host.Host_PreviousCalls("StopRecalcAbilitys");
            Assert.Equal(1, Host.Host_Recalc(p.Ptr));
            Assert.Equal(calls + 1, Host.Host_PreviousCalls("StopRecalcAbilitys"));
            var first = Record(OutDLL.TBaseObject_WAbility(p.Ptr));
            // AC 25 + 10 + 12 (50% of 25, cut down). DC 30 + 7 + 3; the empty slot's inlay adds
            // nothing. SC 20 + 9 + 10 + 4. HP stays 500 despite the 99 on type 0.
            Assert.Equal(new[] { 500, 25 + 10 + 12, 30 + 7 + 3, 40 + 6, 20 + 9 + 10 + 4 }, new[] { first[0], first[4], first[8], first[10], first[12] });
            Assert.Equal(new[] { "g4_@worn_event" }, p.Labels);
            Assert.Equal("14402", p["N0"]);

            // A second recalc gives the same record, so nothing stacks; the base Ability keeps 25.
            Host.Host_Recalc(p.Ptr);
            Assert.Equal(first, Record(OutDLL.TBaseObject_WAbility(p.Ptr)));
            Assert.Equal(25, Record(ability)[4]);
            Assert.Single(p.Labels);

            // Taking the item off: its attributes go, the script's stay, the dropped event is reported.
            Wear(p, 0, 0);
            Host.Host_Recalc(p.Ptr);
            var off = Record(OutDLL.TBaseObject_WAbility(p.Ptr));
            // AC is back to 25. DC 30 + 3 from slot 5, MC 40, SC 20 + 9 + 4.
            Assert.Equal(new[] { 25, 33, 40, 33 }, new[] { off[4], off[8], off[10], off[12] });
            Assert.Equal(2, p.Labels.Length);
        }

        [Fact]
        public void AttackAndStruckAttributesChangePhysicalAndMagicDamage()
        {
            var a = new Player();
            var d = new Player();
            a.Run("$ut_set 1004 1 0 15 0");   // real damage +15
            a.Run("$ut_set 1005 1 1 20 0");   // all damage +20% of the hit
            a.Run("$ut_set 1001 1 0 10 0");   // drain hp 10 + 50%
            a.Run("$ut_set 1001 1 1 50 0");
            a.Run("$ut_set 1002 1 0 4 0");    // drain mp 4, resisted by 5
            a.Run("$ut_set 1030 1 0 25 0");   // armor break (physical)
            a.Run("$ut_set 3012 1 1 50 0");   // skill 12 +50%
            d.Run("$ut_set 2002 1 0 5 0");
            d.Run("$ut_set 2003 1 0 5 0");    // shield -5
            d.Run("$ut_set 2010 1 1 10 0");   // parry -10% of the hit
            d.Run("$ut_set 2009 1 0 75 0");   // armor (physical)
            d.Run("$ut_set 2012 1 0 50 0");   // magic resistance (magic)
            d.Run("$ut_set 5012 1 1 20 0");   // skill 12 -20%

            // 100 +15 +20 -5 -10 = 120; armor 75 - 25 = 50 -> 120 * (1 - 0.6 / 1.6) = 75
            Assert.Equal(75, Host.Host_Attack(a.Ptr, d.Ptr, 12, 100, 0));
            Assert.Equal(15, Host.Host_Gained(a.Ptr, 0));
            // The MP drain of 4 is fully resisted by the defender's 5 on 2002.
            Assert.Equal(0, Host.Host_Gained(a.Ptr, 1));
            // 135 +67 (skill) -5 -10 = 187, -37 (skill) = 150; resistance 50 -> 93.75
            Assert.Equal(93, Host.Host_Attack(a.Ptr, d.Ptr, 12, 100, 1));
            // Cumulative: 15 from each attack.
            Assert.Equal(30, Host.Host_Gained(a.Ptr, 0));
        }

        [Fact]
        public void MonstersUseMonsterAttributeAndBossRulesApplyToBossesOnly()
        {
            var mon = new Player("g4_mon", 50);
            var boss = new Player("g4_boss", 50);
            var p = new Player();
            p.Run("$ut_set 1003 1 1 50 0");   // boss damage +50%
            p.Run("$ut_set 2013 1 1 20 0");   // resist boss -20%
            Assert.Equal(150, Host.Host_Attack(p.Ptr, boss.Ptr, 0, 100, 0));
            Assert.Equal(100, Host.Host_Attack(p.Ptr, mon.Ptr, 0, 100, 0));
            Assert.Equal(80, Host.Host_Attack(boss.Ptr, p.Ptr, 0, 100, 0));
            // No boss rule applies here; the 30 extra comes from g4_mon's MonsterAttribute rows.
            Assert.Equal(130, Host.Host_Attack(mon.Ptr, p.Ptr, 0, 100, 0));
        }

        [Fact]
        public void DamageIsAtLeastOneAndNegativeArmorRaisesIt()
        {
            var a = new Player();
            var d = new Player();
            a.Run("$ut_set 1030 1 0 25 0");   // armor -25 -> a = -5: 100 * (1 + 0.3 / 1.3)
            Assert.Equal(123, Host.Host_Attack(a.Ptr, d.Ptr, 0, 100, 0));
            d.Run("$ut_set 2003 1 0 500 0");
            // A shield far above the hit still leaves 1.
            Assert.Equal(1, Host.Host_Attack(a.Ptr, d.Ptr, 0, 100, 1));
            d.Run("$ut_set 2003 1 0 0 0");
            d.Run("$ut_set 2011 1 0 10000 0"); // dodge on the 0..10000 scale: always
            // A certain dodge still leaves 1, not 0.
            Assert.Equal(1, Host.Host_Attack(new Player().Ptr, d.Ptr, 0, 100, 0));
        }

        [Fact]
        public void MemoryCacheExpiresReplacesAndPivots()
        {
            var cache = new UserAttributeMemoryCache();
            cache.Set(IntPtr.Zero, "g4_c", 1, 5, 0, 3, TimeSpan.FromSeconds(1));
            cache.Set(IntPtr.Zero, "g4_c", 1, 6, 0, 4, TimeSpan.MinValue);
            cache.Set(IntPtr.Zero, "g4_c", 1, 6, 0, 8, TimeSpan.MinValue);   // replaces 4
            cache.Set(IntPtr.Zero, "g4_c", 2, 6, 0, 1, TimeSpan.MinValue);   // another type adds
            cache.Set(IntPtr.Zero, "g4_c", 1, 6, 1, 25, TimeSpan.MinValue);
            cache.Set(IntPtr.Zero, "g4_c", 1, 6, 2, 70, TimeSpan.MinValue);  // neither column
            var all = cache.QueryAttritube(IntPtr.Zero, "g4_c");
            Assert.Equal(Tuple.Create(3m, 0m), all[5]);
            Assert.Equal(Tuple.Create(9m, 25m), all[6]);
            // Longer than the 1 second life of the attrType 5 item.
            Thread.Sleep(1100);
            all = cache.QueryAttritube(IntPtr.Zero, "g4_c");
            Assert.False(all.ContainsKey(5));
            Assert.Equal(Tuple.Create(9m, 25m), all[6]);
            Assert.Empty(cache.QueryAttritube(IntPtr.Zero, "g4_nobody"));
        }
    }

    /// <summary>
    /// The plug-in's menu and its logs.
    /// </summary>
    public class MenuLogTests
    {
        private static bool Debug { get { return ConfigHelper.GetBool(ConfigHelper.Instance, ConfigConst.debug); } }

        private static string Log(string level)
        {
            // Shared read-write and delete access lets the logger keep its own file open while
            // this reads.
            using (var s = new FileStream(Path.Combine(Plugin.BaseDir, "logs", level + ".log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var r = new StreamReader(s)) return r.ReadToEnd();
        }

        /// <summary>
        /// Depth-first search; the first matching caption wins.
        /// </summary>
        private static IntPtr Find(IntPtr item, string caption)
        {
            for (int i = 0; i < OutDLL.TMainMenu_MenuItem_Count(item); i++)
            {
                var child = OutDLL.TMainMenu_MenuItem_Get(item, i);
                var found = Marshal.PtrToStringAnsi(OutDLL.TMainMenu_MenuItem_GetCaption(child)) == caption ? child : Find(child, caption);
                if (found != IntPtr.Zero) return found;
            }
            return IntPtr.Zero;
        }

        [Fact]
        public void EntriesStandUnderThePluginItemAndClicksRunThem()
        {
            var item = Find(OutDLL.TMainMenu_MenuItem(), "try plugin(&S)");
            Assert.NotEqual(IntPtr.Zero, item);
            var captions = Enumerable.Range(0, OutDLL.TMainMenu_MenuItem_Count(item))
                .Select(i => Marshal.PtrToStringAnsi(OutDLL.TMainMenu_MenuItem_GetCaption(OutDLL.TMainMenu_MenuItem_Get(item, i))));
            // Sorted ordinally, so the order does not depend on culture.
            Assert.Equal(new[] { "Clear SQL values", "Clear log", "Execute all", "Reload attributes", "Reload points", "Reload resources", "Reset caches", "Toggle debug" }, captions.OrderBy(s => s, StringComparer.Ordinal));

            var debug = Debug;
            var attributes = AttributePosition.Instance;
            Assert.Equal(1, Host.Host_ClickMenu("Execute all"));
            // Execute all leaves debug as it was but replaces AttributePosition.Instance.
            Assert.Equal(debug, Debug);
            Assert.NotSame(attributes, AttributePosition.Instance);
            Assert.Contains("Reload points successfully", Plugin.HostMessages);
            try
            {
                Assert.Equal(1, Host.Host_ClickMenu("Toggle debug"));
                Assert.Equal(!debug, Debug);
            }
            finally
            {
                // Toggles back even when an assert fails, so later tests see the original setting.
                Host.Host_ClickMenu("Toggle debug");
            }
            Assert.Equal(debug, Debug);

            OutDLL.ExecuteClick("g4_nokey");
            Assert.Contains("execute click by :g4_nokey but not find key", Plugin.HostMessages);
        }

        [Fact]
        public void EachLevelHasItsFileDebugAndSqlNeedDebugAndClearEmptiesThem()
        {
            Assert.All(new[] { "info", "error", "debug", "warn", "sql" }, s => Assert.True(File.Exists(Path.Combine(Plugin.BaseDir, "logs", s + ".log"))));
            // Debug must be off here; Debug and SQL writes are dropped while it is off.
            Assert.False(Debug);
            LogHelper.Debug("g4_debug_off");
            LogHelper.SQL("g4_sql_off");
            LogHelper.Error("g4_error");
            try
            {
                ConfigHelper.Instance.Set(ConfigConst.debug, "1");
                LogHelper.Debug("g4_debug_on");
                LogHelper.SQL("g4_sql_on");
            }
            finally
            {
                ConfigHelper.Instance.Set(ConfigConst.debug, "0");
            }
            Assert.DoesNotContain("g4_debug_off", Log("debug"));
            Assert.DoesNotContain("g4_sql_off", Log("sql"));
            Assert.Contains("g4_debug_on", Log("debug"));
            Assert.Contains("g4_sql_on", Log("sql"));
            Assert.Contains("g4_error", Log("error"));
            Assert.DoesNotContain("g4_error", Log("info"));

            // Empties every file, then writes the clear notice to info.
            LogHelper.Clear();
            Assert.Equal("", Log("debug"));
            Assert.Equal("", Log("error"));
            Assert.Contains("clear log successfull!", Log("info"));
            LogHelper.Info("g4_after_clear");
            Assert.Contains("g4_after_clear", Log("info"));
        }
    }
}
