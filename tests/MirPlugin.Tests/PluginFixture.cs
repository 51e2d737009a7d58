using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("MirPlugin.Tests.StopLastOrderer", "MirPlugin.Tests")]

namespace MirPlugin.Tests
{
    /// <summary>
    /// Driver exports of the stand-in host (stubs/M2Server).
    /// </summary>
    public static class Host
    {
        [DllImport("M2Server.exe")] public static extern IntPtr Host_NewPlayer(string name, int race, string ip);
        [DllImport("M2Server.exe")] public static extern int Host_Run(IntPtr play, string line, int condition);
        [DllImport("M2Server.exe")] public static extern string Host_GetVar(IntPtr play, string name);
        [DllImport("M2Server.exe")] public static extern void Host_SetVar(IntPtr play, string name, string value);
        [DllImport("M2Server.exe")] public static extern string Host_Labels(IntPtr play);
        [DllImport("M2Server.exe")] public static extern string Host_Messages(IntPtr play);
        [DllImport("M2Server.exe")] public static extern void Host_ClearLogs(IntPtr play);
        [DllImport("M2Server.exe")] public static extern int Host_Gained(IntPtr play, int which);
        [DllImport("M2Server.exe")] public static extern int Host_Login(IntPtr play);
        [DllImport("M2Server.exe")] public static extern int Host_Ghost(IntPtr play);
        [DllImport("M2Server.exe")] public static extern int Host_Recalc(IntPtr play);
        [DllImport("M2Server.exe")] public static extern int Host_Attack(IntPtr attacker, IntPtr target, int magicId, int damage, int magic);
        [DllImport("M2Server.exe")] public static extern int Host_ClickMenu(string caption);
        [DllImport("M2Server.exe")] public static extern int Host_PreviousCalls(string hook);
        [DllImport("M2Server.exe")] public static extern int Host_PreviousCode();
    }

    /// <summary>
    /// A player of the stand-in host and the script lines it runs.
    /// </summary>
    public class Player
    {
        private static int Count;
        public readonly IntPtr Ptr;
        public readonly string Name;

        static Player()
        {
            GC.KeepAlive(Plugin.Result);
        }

        public Player(string name = null, int race = 0, string ip = "127.0.0.1")
        {
            Name = name ?? "p" + (++Count);
            Ptr = Host.Host_NewPlayer(Name, race, ip);
        }

        /// <summary>Runs one script line as an action; -1 when no one owns the command.</summary>
        public int Run(string line) { return Host.Host_Run(Ptr, line, 0); }

        /// <summary>Runs one script line as a condition.</summary>
        public int Check(string line) { return Host.Host_Run(Ptr, line, 1); }

        public string this[string name]
        {
            get { return Host.Host_GetVar(Ptr, name); }
            set { Host.Host_SetVar(Ptr, name, value); }
        }

        public string[] Labels { get { return Split(Host.Host_Labels(Ptr)); } }

        public string[] Messages { get { return Split(Host.Host_Messages(Ptr)); } }

        private static string[] Split(string s)
        {
            return string.IsNullOrEmpty(s) ? new string[0] : s.Split('\n');
        }
    }

    /// <summary>
    /// Starts the plug-in once the way the host does: the shipped InitPlug first (it refuses on the
    /// licence), then behind the licence with the test's own ConfigConst.configFile. The database
    /// comes from db/schema.sql plus every Data/*.sql.
    /// </summary>
    public static class Plugin
    {
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)] private static extern int sqlite3_open(string path, out IntPtr db);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)] private static extern int sqlite3_exec(IntPtr db, string sql, IntPtr callback, IntPtr p, out IntPtr error);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)] private static extern int sqlite3_close(IntPtr db);

        public static readonly string BaseDir = Path.GetDirectoryName(typeof(OutDLL).Assembly.Location);
        public static readonly List<string> HostMessages = new List<string>();
        public static readonly string ShippedResult;
        public static readonly string Result;
        private static readonly OutMessage Callback;

        static Plugin()
        {
            // OutDLL.GetAssemblyPath drops the leading '/', so paths resolve from the root.
            Environment.CurrentDirectory = "/";
            var db = Path.Combine(BaseDir, "mirplugin.db");
            File.Delete(db);
            IntPtr conn, error;
            sqlite3_open(db, out conn);
            foreach (var file in new[] { Path.Combine(BaseDir, "db", "schema.sql") }.Concat(Directory.GetFiles(Path.Combine(BaseDir, "Data"), "*.sql").OrderBy(s => s)))
            {
                Assert.Equal(0, sqlite3_exec(conn, File.ReadAllText(file), IntPtr.Zero, IntPtr.Zero, out error));
            }
            sqlite3_close(conn);

            Callback = (msg, len, mode) => HostMessages.Add(msg);
            ShippedResult = OutDLL.InitPlug(0, Callback, 0, 0, 0);
            ConfigConst.configFile = "mirplugin.config";
            Result = OutDLL.InitPlug(0, Callback, 0, 0, 0);
        }
    }

    /// <summary>
    /// Every test class shares the one started plug-in; StopTests, which uninstalls it, runs last.
    /// </summary>
    public class StopLastOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(s => s.DisplayName.Contains("StopTests")).ThenBy(s => s.DisplayName);
        }
    }
}
