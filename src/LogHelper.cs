using System;
using System.Collections.Generic;

using System.IO;
using System.Diagnostics;

namespace MirPlugin
{
    /// <summary>
    /// Keeps one appending writer per log type. A type with no "log.&lt;type&gt;" path has no
    /// writer, so its messages are dropped.
    /// </summary>
    public class LogHelper
    {
        private static Dictionary<string, StreamWriter> StreamWriters = new Dictionary<string, StreamWriter>();
        private static Dictionary<string, string> StreamPaths = new Dictionary<string, string>();

        public static void Info(string msg)
        {
            string logType = "info";
            var sw = StreamWriters.ContainsKey(logType) ? StreamWriters[logType] : null;
            if (sw == null)
                return;
            // Frame 1 is this method's caller, so the log names the caller's class and method.
            // Calling through another helper would log that helper instead.
            var mb = new StackTrace().GetFrame(1).GetMethod();
            sw.WriteLine($"[{DateTime.Now}]: " +
                         "类名:" + mb.ReflectedType.Name +
                         " 方法名: " + mb.Name +
                         " 消息: " + msg);
            sw.Flush();
        }

        public static void SQL(string msg)
        {
            // SQL and Debug write only when root.debug is on. Before ConfigHelper.Instance exists,
            // this check lets every message through.
            if (ConfigHelper.Instance != null && !ConfigHelper.Instance.GetBool(ConfigConst.debug))
                return;
            string logType = "sql";
            var sw = StreamWriters.ContainsKey(logType) ? StreamWriters[logType] : null;
            if (sw == null)
                return;
            var mb = new StackTrace().GetFrame(1).GetMethod();
            sw.WriteLine($"[{DateTime.Now}]: " +
                         "类名:" + mb.ReflectedType.Name +
                         " 方法名: " + mb.Name +
                         " 消息: " + msg);
            sw.Flush();
        }

        public static void Error(string msg)
        {
            string logType = "error";
            var sw = StreamWriters.ContainsKey(logType) ? StreamWriters[logType] : null;
            if (sw == null)
                return;
            var mb = new StackTrace().GetFrame(1).GetMethod();
            sw.WriteLine($"[{DateTime.Now}]: " +
                         "类名:" + mb.ReflectedType.Name +
                         " 方法名: " + mb.Name +
                         " 消息: " + msg);
            sw.Flush();
        }

        public static void Debug(string msg)
        {
            if (ConfigHelper.Instance!=null && !ConfigHelper.Instance.GetBool(ConfigConst.debug))
                return;
            string logType = "debug";
            var sw = StreamWriters.ContainsKey(logType) ? StreamWriters[logType] : null;
            if (sw == null)
                return;

            var mb = new StackTrace().GetFrame(1).GetMethod();
            sw.WriteLine($"[{DateTime.Now}]: " +
                         "类名:" + mb.ReflectedType.Name +
                         " 方法名: " + mb.Name +
                         " 消息: " + msg);

            sw.Flush();
        }

        public static void Warn(string msg)
        {
            string logType = "warn";
            var sw = StreamWriters.ContainsKey(logType) ? StreamWriters[logType] : null;
            if (sw == null)
                return;
            var mb = new StackTrace().GetFrame(1).GetMethod();
            sw.WriteLine($"[{DateTime.Now}]: " +
                         "类名:" + mb.ReflectedType.Name +
                         " 方法名: " + mb.Name +
                         " 消息: " + msg);
            sw.Flush();
        }

        /// <summary>
        /// 输出客户端
        /// </summary>
        public static void Msg(string msg)
        {
            OutDLL.OutMessage(msg, 0);
        }

        public static void SendMsg(IntPtr baseObject, string msg)
        {
            OutDLL.TBaseObject_SysMsg(baseObject, msg, 255, 0, SysMsgType.t_GM);
        }

        /// <summary>
        /// Closes every writer, empties each file by deleting and recreating it, then reopens it in
        /// append mode. The paths come from InitializeLogSystem.
        /// </summary>
        public static void Clear()
        {
            foreach (var w in StreamWriters)
            {
                w.Value.Close();
            }
            StreamWriters.Clear();
            foreach (var w in StreamPaths)
            {
                new System.IO.FileInfo(w.Value).Delete();
                new System.IO.FileInfo(w.Value).Create().Dispose();
                StreamWriters.Add(w.Key, new StreamWriter(w.Value, true));
            }
            Info("clear log successfull!");
        }

        public static void Register(IConfig getConfig)
        {
            //获取当前目录
            var baseDir = getConfig.Get(ConfigConst.baseDir);
            //日志类型
            string[] logs = { "info", "error", "debug", "warn", "sql" };
            foreach (var t in logs)
            {
                string curPath = getConfig.Get("log." + t);
                if (string.IsNullOrEmpty(curPath)) {
                    continue;
                }
                bool rooted = Path.IsPathRooted(curPath);
                if (!rooted)
                {
                    // A relative log path is joined to baseDir.
                    curPath = baseDir + "\\" + curPath;
                }

                InitializeLogSystem(t, curPath);
            }
            // This line is written before the optional clear, so with log.startupclear on it is
            // erased.
            Info("The registration log module is completed");

            // Reads through ConfigHelper.Instance rather than getConfig, so Instance must already
            // be set.
            if (ConfigHelper.Instance.GetBool(ConfigConst.logStartUPClear)) {
                Clear();
            }
        }

        public static string LogPath { get; set; }

        /// <summary>
        /// Registering the same log type twice throws ArgumentException from Dictionary.Add.
        /// LogPath keeps the last path registered.
        /// </summary>
        public static void InitializeLogSystem(string logType, string currentPath)
        {
            FileInfo file = new FileInfo(currentPath);
            // The full path: Mono cannot open a relative path that holds "/\\" (baseDir + "\\" + file).
            currentPath = file.FullName;
            LogPath = currentPath;
            DirectoryInfo directory = new DirectoryInfo(file.DirectoryName);
            if (!directory.Exists)
            {
                directory.Create();
            }
            if (!file.Exists)
            {
                // The file is created and its handle released before StreamWriter opens it.
                file.Create().Dispose();
            }
            StreamWriter sw = new StreamWriter(currentPath, true);
            StreamWriters.Add(logType, sw);
            StreamPaths.Add(logType, currentPath);
        }
    }
}
