/*
 * Keeps one shared registry of named AutoValue objects whose callback sets a user variable and
 * sends an NPC script to a label.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MirPlugin
{
    public class ServerCache
    {
        public static ServerCache Instance { get; private set; }
        static ServerCache()
        {
            Instance = new ServerCache();
        }

        public ConcurrentDictionary<string, AutoValue> AutoValue { get; set; }
            = new ConcurrentDictionary<string, AutoValue>();

        /// <summary>
        /// Creates the entry on first request. If two threads race, TryAdd keeps whichever instance
        /// got in first, and the stored one is returned.
        /// </summary>
        public AutoValue GetAutoValue(string name)
        {
            if (!AutoValue.ContainsKey(name))
            {
                AutoValue.TryAdd(name, new AutoValue(Auto_Send_Event));
            }
            AutoValue auto = null;
            AutoValue.TryGetValue(name,out auto);
            return auto;
        }
        /// <summary>
        /// The variable is set on the function NPC before the jump to the label.
        /// </summary>
        public void Auto_Send_Event(IntPtr userInstance, string label, string key, int value)
        {
           var npc= OutDLL.TUserEngine_FunctionNPC();
                UserVarValue.SetVal(npc, userInstance, key, value);
                OutDLL.TNormNpc_GotoLable(npc, userInstance, label, false);
        }
    }
}
