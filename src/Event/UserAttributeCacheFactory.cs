/*
 * Holds the process-wide attribute cache, which the static constructor creates and initialises
 * once on first use of the class, and routes attribute event codes to NPC script labels.
 */
using System;
using MirPlugin.Event.UserAttributeCache;
using MirPlugin.UserCmd;

namespace MirPlugin.Event
{
    public class UserAttributeCacheFactory
    {
        public static IUserAttributeCacheEvent Instance { get; private set; }
        static UserAttributeCacheFactory()
        {
            Instance = new UserAttributeMemoryCache();
            Instance.Init();
        }

        public static void Register(IConfig config)
        {
        }

        /// <summary>
        /// Only types above 10000 are events, so 10005 looks up event detail 5. When a label is
        /// found, N0 gets the full type and the function NPC jumps to that label; otherwise N0 is
        /// reset to 0. Lower types change nothing.
        /// </summary>
        public static void GotoEvent(IntPtr baseObject, int type)
        {
            if (type > 10000)
            {
                var item = type - 10000;
                var path = AttributePosition.Instance.GetAttributeEventDetail(item);
                var npc = OutDLL.TUserEngine_FunctionNPC();
                var player = baseObject;
                if (!string.IsNullOrEmpty(path))
                {
                    UserVarValue.SetVal(npc, player, "N0", type);
                    OutDLL.TNormNpc_GotoLable(npc, player, path, false);
                }
                else
                    UserVarValue.SetVal(npc, player, "N0", 0);
            }
        }
    }
}
