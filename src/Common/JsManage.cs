using System.Collections.Concurrent;
using System.Web.Script.Serialization;
using Jint;
using Jint.Native;
using Jint.Native.Json;

namespace MirPlugin.Common
{
    /// <summary>
    /// JSON and JavaScript helpers
    /// </summary>
    public static class JsManage
    {
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        /// <summary>
        /// One engine, with its function compiled, per engine key.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Engine> Engines = new ConcurrentDictionary<string, Engine>();

        public static string Serialize(object obj)
        {
            return Serializer.Serialize(obj);
        }

        public static T Deserialize<T>(string json)
        {
            return Serializer.Deserialize<T>(json);
        }

        /// <summary>
        /// js is the text of a function; it is called with data as JavaScript arrays and its
        /// result is returned as text.
        /// </summary>
        public static string JsFormat(string engineKey, string js, object data)
        {
            var engine = Engines.GetOrAdd(engineKey, key =>
            {
                var created = new Engine();
                created.SetValue("format", created.Evaluate("(" + js + ")"));
                return created;
            });
            lock (engine)
            {
                var arg = new JsonParser(engine).Parse(Serialize(data));
                var result = engine.Invoke("format", arg);
                return result.IsNull() || result.IsUndefined() ? string.Empty : result.ToString();
            }
        }
    }
}
