using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MirPlugin.Common;
using Xunit;

namespace MirPlugin.Tests
{
    /// <summary>
    /// SQL queries from the resource cache and SQL values; seed: Data/sql.sql.
    /// </summary>
    public class SqlTests
    {
        // Each $s_* command through the plug-in, on the ResourceCache table's resources.
        [Fact]
        public void QueryCommandsRunTheTablesResources()
        {
            var p = new Player();
            // The same key with other parameters gives a new result: 2 + 3, then 4 + 5.
            Assert.Equal(1, p.Run("$s_get_int g1_add,2,3 N1"));
            Assert.Equal("5", p["N1"]);
            Assert.Equal(1, p.Run("$s_get_int g1_add,4,5 N1"));
            Assert.Equal("9", p["N1"]);

            Assert.Equal(1, p.Run("$s_gets_str g1_list S1"));
            Assert.Equal(new[] { "axe", "1", "Bow", "2" }, new[] { p["S1[0][0]"], p["S1[0][1]"], p["S1[1][0]"], p["S1[1][1]"] });
            // len counts rows and cnt counts columns.
            Assert.Equal(new[] { "2", "2", "2" }, new[] { p["S1.len"], p["S1.cnt"], p["S1.type"] });

            Assert.Equal(1, p.Check("$s_check_int g1_add,2,3 = 5"));
            Assert.Equal(0, p.Check("$s_check_int g1_add,2,3 > 5"));
            Assert.Equal(1, p.Check("$s_check_str g1_name,2 equal Bow"));
            Assert.Equal(0, p.Check("$s_check_str g1_name,1 equal Bow"));

            // g1_log and g1_unlog each give 1 the first time.
            Assert.Equal(1, p.Check("$s_execute g1_log,hello"));
            Assert.Equal(1, p.Check("$s_execute g1_unlog,hello"));
            // A second g1_unlog for the same text gives 0, so the result depends on the data, not
            // only on the key being known.
            Assert.Equal(0, p.Check("$s_execute g1_unlog,hello"));
        }

        // Harmless mistakes: an unknown key, an empty expression, an unknown condition.
        [Fact]
        public void UnknownKeysAndEmptyExpressionsFail()
        {
            var p = new Player();
            p["N2"] = "7";
            // An unknown key returns 0 and sets the variable to 0, not leaving 7.
            Assert.Equal(0, p.Run("$s_get_int g1_nokey N2"));
            Assert.Equal("0", p["N2"]);
            p["N2"] = "7";
            // An empty expression behaves the same way.
            Assert.Equal(0, p.Run("$s_get_int <$STR(S9)> N2"));
            Assert.Equal("0", p["N2"]);
            Assert.Equal(0, p.Check("$s_check_int g1_nokey = 0"));
            Assert.Equal(0, p.Check("$s_check_str g1_nokey equal"));
            Assert.Equal(0, p.Check("$s_execute g1_nokey"));
            Assert.Equal(0, p.Check("$s_execute"));
            // "=>" is not a known symbol.
            Assert.Equal(0, p.Check("$s_check_int g1_add,1,1 => 2"));
            // "same" is not a known condition.
            Assert.Equal(0, p.Check("$s_check_str g1_name,1 same axe"));
            // $s_gets_str leaves the variable alone when nothing matches.
            p["S3"] = "old";
            Assert.Equal(1, p.Run("$s_gets_str g1_nokey S3"));
            Assert.Equal("old", p["S3"]);
        }

        // Several '|' expressions: one array each (key + index, a gap for an unknown key), or one
        // JS template call over all of them; a resource with no parameters keeps its braces.
        [Fact]
        public void ListQueriesWithSeveralExpressionsAndJsTemplate()
        {
            var p = new Player();
            // Each expression gets its own array, named by the variable plus its index. The
            // unknown key's S21 stays empty, and so does S2 itself.
            Assert.Equal(1, p.Run("$s_gets_str g1_list|g1_nokey|g1_val,9 S2"));
            Assert.Equal("Bow", p["S20[1][0]"]);
            Assert.Equal("", p["S21.len"]);
            Assert.Equal(new[] { "9", "1", "1" }, new[] { p["S22[0][0]"], p["S22.len"], p["S22.cnt"] });
            Assert.Equal("", p["S2[0][0]"]);

            // The unknown key is left out of the JS data: three expressions give two joined parts.
            Assert.Equal(1, p.Run("$s_gets_str g1_list|g1_nokey|g1_val,9 S4 function(d){return(d.map(function(t){return(t.map(function(r){return(r.join('='));}).join(';'));}).join('|'));}"));
            Assert.Equal("axe=1;Bow=2|9", p["S4"]);
            // A single expression is still wrapped, so d.length is 1.
            Assert.Equal(1, p.Run("$s_gets_str g1_name,1 S4 function(d){return(d[0][0][0]+d.length);}"));
            Assert.Equal("axe1", p["S4"]);

            Assert.Equal(1, p.Run("$s_gets_str g1_val S5"));
            Assert.Equal("{0}", p["S5[0][0]"]);

            // A template's result is kept in the template cache: the same query gives it again.
            Assert.Equal(1, p.Run("$s_gets_str g1_count S6 function(d){return(d[0][0][0]);}"));
            var count = p["S6"];
            // This row would change g1_count's result. The repeat below still gives the cached
            // text.
            Assert.Equal(1, p.Check("$s_execute g1_log,g1tpl"));
            Assert.Equal(1, p.Run("$s_gets_str g1_count S6 function(d){return(d[0][0][0]);}"));
            Assert.Equal(count, p["S6"]);
            // This removes the row so that the count tests see no trace of it.
            Assert.Equal(1, p.Check("$s_execute g1_unlog,g1tpl"));
        }

        // Every comparison branch of $s_check_int and $s_check_str, at the range edges.
        [Fact]
        public void CheckConditionsCompareAsEachSymbolSays()
        {
            var p = new Player();
            // "()" excludes both ends. "!()" holds outside the range or on an end. "()=" includes
            // the ends. "!()=" holds only strictly outside.
            var cases = new Dictionary<string, int>
            {
                { "4 > 3", 1 }, { "3 > 3", 0 }, { "3 < 4", 1 }, { "3 >= 3", 1 }, { "2 >= 3", 0 },
                { "3 <= 3", 1 }, { "4 <= 3", 0 }, { "3 != 3", 0 }, { "3 != 4", 1 },
                { "10 () 10 20", 0 }, { "11 () 10 20", 1 }, { "19 () 10 20", 1 }, { "20 () 10 20", 0 },
                { "10 !() 10 20", 1 }, { "15 !() 10 20", 0 }, { "20 !() 10 20", 1 },
                { "10 ()= 10 20", 1 }, { "20 ()= 10 20", 1 }, { "21 ()= 10 20", 0 }, { "9 ()= 10 20", 0 },
                { "9 !()= 10 20", 1 }, { "10 !()= 10 20", 0 }, { "20 !()= 10 20", 0 }, { "21 !()= 10 20", 1 },
            };
            foreach (var c in cases)
            {
                // g1_val returns its parameter, so the left number is the value checked.
                Assert.True(c.Value == p.Check("$s_check_int g1_val," + c.Key), c.Key);
            }

            // The condition name ignores case. Suffix 2 ignores the case of the text. Suffix 3
            // turns the test around onto the argument. Suffix 4 does both.
            var strings = new Dictionary<string, int>
            {
                { "equal bow", 0 }, { "EQUAL Bow", 1 }, { "equal2 bOW", 1 },
                { "contains ow", 1 }, { "contains OW", 0 }, { "contains2 OW", 1 }, { "contains3 Bowl", 1 }, { "contains3 bowl", 0 }, { "contains4 BOWL", 1 },
                { "startswith Bo", 1 }, { "startswith bo", 0 }, { "startswith2 bo", 1 }, { "startswith3 Bowl", 1 }, { "startswith4 BOWL", 1 }, { "startswith3 B", 0 },
                { "endswith ow", 1 }, { "endswith OW", 0 }, { "endswith2 OW", 1 }, { "endswith3 aBow", 1 }, { "endswith4 ABOW", 1 }, { "endswith3 ow", 0 },
            };
            foreach (var c in strings)
            {
                Assert.True(c.Value == p.Check("$s_check_str g1_name,2 " + c.Key), c.Key);
            }
        }

        // Cache = 1 serves a query's first result again; Cache = 0 queries each time.
        [Fact]
        public void CachedResourcesKeepTheirFirstResult()
        {
            var p = new Player();
            p.Run("$s_get_int g1_count N1");
            p.Run("$s_get_int g1_countc N2");
            // Before any change the cached and uncached keys agree.
            Assert.Equal(p["N1"], p["N2"]);
            var before = int.Parse(p["N1"]);
            Assert.Equal(1, p.Check("$s_execute g1_log,cached"));
            p.Run("$s_get_int g1_count N1");
            p.Run("$s_get_int g1_countc N2");
            // Only the uncached key sees the new log row: before + 1.
            Assert.Equal((before + 1).ToString(), p["N1"]);
            Assert.Equal(before.ToString(), p["N2"]);
        }

        // The expression parser: '|' splits expressions, ',' a key from its parameters.
        [Fact]
        public void ParserSplitsExpressionsAndRejectsEmptyText()
        {
            // Empty and null text both fail and still give one item with no parameters.
            foreach (var text in new[] { "", null })
            {
                var empty = SQLUserCmd.GetSQLString(text);
                Assert.False(empty.success);
                Assert.Empty(Assert.Single(empty.ProcExpressionItems).ProcParams);
            }
            // "b" has no parameters. The trailing comma of "c," gives one empty parameter.
            var expr = SQLUserCmd.GetSQLString("a,1,2|b|c,");
            Assert.True(expr.success);
            Assert.Equal(new[] { "a", "b", "c" }, System.Array.ConvertAll(expr.ProcExpressionItems, s => s.ProcKey));
            Assert.Equal(new[] { "1", "2" }, expr.ProcExpressionItems[0].ProcParams);
            Assert.Empty(expr.ProcExpressionItems[1].ProcParams);
            Assert.Equal(new[] { "" }, expr.ProcExpressionItems[2].ProcParams);
        }

        // Resource sources: a row's File (under the resource folder) replaces its text unless the
        // file is missing; resource.path naming a JSON file replaces the table; a missing JSON file
        // leaves no resources; "resource" brings the table back.
        [Fact]
        public void ResourcesComeFromTheTableItsFilesOrAJsonFile()
        {
            var p = new Player();
            var folder = Path.Combine(Plugin.BaseDir, "resource");
            var sqlFile = Path.Combine(folder, "g1_file.sql");
            var json = Path.Combine(Plugin.BaseDir, "g1_resource.json");
            Directory.CreateDirectory(folder);
            File.WriteAllText(sqlFile, "select 41");
            File.WriteAllText(json, "[{\"Key\":\"g1_json\",\"Resource\":\"select 42\",\"Len\":1},{\"Key\":\"g1_add\",\"Resource\":\"select {0}*{1}\",\"Len\":1}]");
            try
            {
                // The cache is cleared so the new file is read.
                DataCacheFactory.ClearResourceCacheItems();
                p.Run("$s_get_int g1_file N1");
                Assert.Equal("41", p["N1"]);
                // The g1_nofile row names a file that does not exist, so its own text gives 7.
                p.Run("$s_get_int g1_nofile N1");
                Assert.Equal("7", p["N1"]);

                // With the JSON file, g1_add multiplies: 2 * 3 = 6. The table's g1_file no longer
                // exists.
                ConfigHelper.Instance.Set(ConfigConst.ResourcePath, "g1_resource.json");
                DataCacheFactory.ClearResourceCacheItems();
                Assert.Equal(1, p.Run("$s_get_int g1_json N1"));
                Assert.Equal("42", p["N1"]);
                Assert.Equal(1, p.Run("$s_get_int g1_add,2,3 N1"));
                Assert.Equal("6", p["N1"]);
                Assert.Equal(0, p.Run("$s_get_int g1_file N1"));

                ConfigHelper.Instance.Set(ConfigConst.ResourcePath, "g1_none.json");
                DataCacheFactory.ClearResourceCacheItems();
                Assert.Equal(0, p.Run("$s_get_int g1_json N1"));
                // A missing JSON file leaves no resources and a host message.
                Assert.Contains(Plugin.HostMessages, s => s.StartsWith("not find file") && s.EndsWith("g1_none.json"));
            }
            finally
            {
                File.Delete(sqlFile);
                File.Delete(json);
                // The path is a shared setting. It is set back and the cache cleared so other
                // tests see the table again.
                ConfigHelper.Instance.Set(ConfigConst.ResourcePath, "resource");
                DataCacheFactory.ClearResourceCacheItems();
            }
            Assert.Equal(1, p.Run("$s_get_int g1_add,2,3 N1"));
            Assert.Equal("5", p["N1"]);
            Assert.Equal(0, p.Run("$s_get_int g1_json N1"));
        }

        // Values per player and "global", read one at a time, split, or summed.
        [Fact]
        public void SqlValuesAreKeptPerPlayerAndGlobal()
        {
            var p = new Player();
            var q = new Player();
            // "anyone" also writes to this player's values: the sum for me is 10 + 5 = 15.
            Assert.Equal(1, p.Run("$sv_set sv_values me g1a hp 10"));
            Assert.Equal(1, p.Run("$sv_set sv_values anyone g1a mp 5"));
            Assert.Equal(1, p.Run("$sv_set sv_values global g1a hp 3"));
            Assert.Equal(1, p.Run("$sv_get sv_values me g1a hp S1"));
            Assert.Equal("10", p["S1"]);
            // Table and key names ignore case. The missing xp gives an empty piece after the last
            // separator.
            Assert.Equal(1, p.Run("$sv_get SV_Values me G1A hp,mp,xp S1 ,"));
            Assert.Equal("10,5,", p["S1"]);
            Assert.Equal(1, p.Run("$sv_getsum sv_values me g1a N1"));
            Assert.Equal("15", p["N1"]);

            // "me" is per player, so q sees nothing there. q does see the global value.
            q.Run("$sv_get sv_values me g1a hp S1");
            Assert.Equal("", q["S1"]);
            q.Run("$sv_get sv_values global g1a hp S1");
            Assert.Equal("3", q["S1"]);
            q.Run("$sv_getsum sv_values global g1a N1");
            Assert.Equal("3", q["N1"]);
        }

        // Harmless mistake: no table name.
        [Fact]
        public void SqlValueCommandsWithoutTableFail()
        {
            var p = new Player();
            // HostMessages is shared, so the count from before is taken first.
            var count = Plugin.HostMessages.FindAll(s => s == "tabel name is empty").Count;
            foreach (var cmd in new[] { "$sv_set", "$sv_get", "$sv_getsum", "$sv_save", "$sv_clear" })
            {
                Assert.Equal(0, p.Run(cmd));
            }
            // Each command adds exactly one message.
            Assert.Equal(count + 5, Plugin.HostMessages.FindAll(s => s == "tabel name is empty").Count);
        }

        // $sv_clear drops what was not saved; $sv_save writes the table (quotes too) and later
        // reads come back from the database.
        [Fact]
        public void SqlValuesSurviveAClearOnlyOnceSaved()
        {
            var p = new Player();
            p.Run("$sv_set sv_values me g1save k1 1");
            // The clear drops k1 because it was never saved.
            Assert.Equal(1, p.Run("$sv_clear sv_values"));
            p.Run("$sv_get sv_values me g1save k1 S1");
            Assert.Equal("", p["S1"]);

            p.Run("$sv_set sv_values me g1save k1 4");
            p.Run("$sv_set sv_values me g1save k2 6");
            p.Run("$sv_set sv_values me g1save k3 it's");
            p.Run("$sv_set sv_values global g1save k1 7");
            Assert.Equal(1, p.Run("$sv_save sv_values"));
            // 4 + 6 = 10 for this player. The global 7 is summed apart.
            p.Run("$s_get_int g1_svsum,<$USERNAME>,g1save N1");
            Assert.Equal("10", p["N1"]);
            p.Run("$s_get_int g1_svsum,global,g1save N1");
            Assert.Equal("7", p["N1"]);

            Assert.Equal(1, p.Run("$sv_clear sv_values"));
            // After the clear, the values come back from the database. The ";" separator splits
            // both the keys and the result.
            p.Run("$sv_get sv_values me g1save k1;k3 S1 ;");
            Assert.Equal("4;it's", p["S1"]);
        }

        // Values set from several threads while saves run all reach the table.
        [Fact]
        public void SqlValuesSetWhileOthersSaveAreAllKept()
        {
            System.GC.KeepAlive(Plugin.Result);
            var errors = new System.Collections.Concurrent.ConcurrentBag<System.Exception>();
            // 4 threads × 100 keys = 400 rows. Each thread saves after every 25 sets, while the
            // others keep setting.
            var threads = Enumerable.Range(0, 4).Select(t => new Thread(() =>
            {
                try
                {
                    for (int i = 0; i < 100; i++)
                    {
                        SQLValue.Instance.SetValue("sv_values", "g1many", "t" + t, "k" + i, i.ToString());
                        if (i % 25 == 24) SQLValue.Instance.SaveValue("sv_values");
                    }
                }
                catch (System.Exception ex) { errors.Add(ex); }
            })).ToList();
            threads.ForEach(s => s.Start());
            threads.ForEach(s => s.Join());
            Assert.Empty(errors);
            // A last save so that no set is left waiting.
            SQLValue.Instance.SaveValue("sv_values");
            Assert.Equal("400", Data.SqlFactory.QuerySQLString("select count(*) from sv&ampvalues where userName='g1many'", false));
        }

        // A sqlite cache over its max keeps the rows written last, by date and time.
        [Fact]
        public void SqliteCacheKeepsTheRowsWrittenLast()
        {
            System.GC.KeepAlive(Plugin.Result);
            // Max 1, age 0.
            var cache = LeastCacheFactory.CreateCache<int>(1, 0, "g1trim", "sqlite");
            var db = LeastCacheFactory.GetMemorySqliteDataConnection();
            // This row is written a day ago, straight into the table.
            db.Execute("replace into g1trim(key, value, exp) values('old', '1', datetime('now','localtime','-1 day'))");
            cache.Add("new", 2);
            // Adding "new" goes over the max and "old" is gone. A missing int reads as 0.
            Assert.Equal(new[] { 0, 2 }, new[] { cache.GetOrDefault("old"), cache.GetOrDefault("new") });
            Assert.Equal(1, db.Reader("select count(*) from g1trim where date(exp) = date('now','localtime')", seg => db.ConvertInt(seg, 0)).First());
            cache.Dispose();
        }

        // At max entries LRU drops the entry used longest ago, LFU the one used least often
        // (longest ago among equals); adding a held key evicts nothing.
        [Fact]
        public void LruAndLfuEvictTheirOwnVictims()
        {
            // Max 2, age 0. "a" is read twice and "b" once, and "b" is read last.
            LeastCache<string, int> lru = new LRUCache<string, int>(2, 0), lfu = new LFUCache<string, int>(2, 0);
            foreach (var cache in new[] { lru, lfu })
            {
                cache.Add("a", 1);
                cache.Add("b", 2);
                cache.GetOrDefault("a");
                cache.GetOrDefault("a");
                cache.GetOrDefault("b");
                cache.Add("c", 3);
                Assert.Equal(2, cache.Count());
            }
            // LRU drops "a", which was used longest ago.
            Assert.Equal(new[] { 0, 2, 3 }, new[] { lru.GetOrDefault("a"), lru.GetOrDefault("b"), lru.GetOrDefault("c") });
            // LFU drops "b", which was used less often.
            Assert.Equal(new[] { 1, 0, 3 }, new[] { lfu.GetOrDefault("a"), lfu.GetOrDefault("b"), lfu.GetOrDefault("c") });

            var ties = new LFUCache<string, int>(2, 0);
            ties.Add("a", 1);
            ties.Add("b", 2);
            // Adding a held key replaces its value, and nothing is evicted.
            ties.Add("b", 5);
            Assert.Equal(new[] { 1, 5 }, ties.Values().OrderBy(s => s));
            // Adding "c" evicts "a".
            ties.Add("c", 3);
            Assert.Equal(new[] { 0, 5, 3 }, new[] { ties.GetOrDefault("a"), ties.GetOrDefault("b"), ties.GetOrDefault("c") });
        }

        // An entry older than age seconds is gone; age 0 keeps entries.
        [Fact]
        public void CacheEntriesExpireAfterAgeUnlessAgeIsZero()
        {
            // Age 1 second. The sleep of 1200 ms passes it.
            var aged = new LRUCache<string, string>(10, 1);
            var kept = new LFUCache<string, string>(10, 0);
            aged.Add("a", "x");
            kept.Add("a", "x");
            Assert.Equal("x", aged.GetOrDefault("a"));
            Thread.Sleep(1200);
            Assert.Equal(0, aged.Count());
            Assert.Empty(aged.Values());
            // A missing string reads as null.
            Assert.Null(aged.GetOrDefault("a"));
            Assert.Equal("x", kept.GetOrDefault("a"));
            Assert.Equal(1, kept.Count());
        }

        [Fact]
        public void CreateCacheChoosesByType()
        {
            // The type name ignores case.
            Assert.IsType<LFUCache<string, int>>(LeastCacheFactory.CreateCache<int>(5, 0, "g1cache", "LFU"));
            Assert.IsType<LRUCache<string, int>>(LeastCacheFactory.CreateCache<int>(5, 0, "g1cache", "lru"));
            // A max of 0 gives no cache.
            Assert.Null(LeastCacheFactory.CreateCache<int>(0, 0, "g1cache", "lru"));
            // "sqlite" and any unknown type both give the sqlite memory cache. It is disposed
            // after each check.
            foreach (var type in new[] { "sqlite", "other" })
            {
                var cache = LeastCacheFactory.CreateCache<int>(5, 0, "g1cache", type);
                Assert.IsType<SqliteMemory<string, int>>(cache);
                cache.Dispose();
            }
        }
    }
}
