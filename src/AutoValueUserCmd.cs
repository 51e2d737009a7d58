/*
 * Registers three script actions and implements each by reading positional parameters, picking a
 * per-user or shared auto-value object and passing the call on to it. RegisterCmd pairs each
 * command keyword with its handler in an EventUserCmdItem, which the host uses to dispatch. All
 * three handlers work out the target name the same way. The literal "global" is kept, and any
 * other value, including an empty one, is replaced with the calling player's USERNAME variable.
 * That name then selects an object from ServerCache.
 */
using System;
using System.Collections.Generic;

namespace MirPlugin
{
    /// <summary>
    /// 自动值脚本命令集,用于处理脚本中的$at_命令
    /// </summary>
    public static class AutoValueUserCmd
    {
        /// <summary>
        /// 注册用户命令集
        /// $at_set varname step setter isglobal [global]
        /// $at_vvar varname valuename timespan [global]
        /// $at_tvar varname type timespan [global]
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<EventUserCmdItem> RegisterCmd()
        {
            // The iterator is lazy, so items are created only as a caller enumerates them, and
            // each enumeration builds fresh EventUserCmdItem instances.
            yield return new EventUserCmdItem("$at_tvar", UserCmdType.Action, VarType);
            yield return new EventUserCmdItem("$at_vvar", UserCmdType.Action, VarValue);
            yield return new EventUserCmdItem("$at_set", UserCmdType.Action, Set);

        }

        /// <summary>
        /// Handles $at_set. The key comes from the first string parameter and the step from the
        /// second parsed integer. The setter comes from the third string, the global flag from the
        /// fourth integer and the optional owner name from the fifth string. A global value of 0
        /// passes false, and any other number passes true.
        /// </summary>
        public static bool Set(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {

            string key = sParam1;
            int step = nParam2;
            string setter = sParam3;
            int global = nParam4;
            string userName = sParam5;
            // For example "global" is kept as it is, while "" or "Tom" both become the player's
            // own name, so only that exact lowercase word selects the shared entry.
            if (string.IsNullOrEmpty(userName) || userName != "global")
            {
                userName = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
            }
            var auto = ServerCache.Instance.GetAutoValue(userName);
            // When the cache has no entry for the name, the command does nothing; the method still
            // returns true, as the other two handlers do.
            if (auto != null)
            {
                auto.SetValue(PlayObject, key, step, setter, global != 0);
            }
            return true;
        }

        /// <summary>
        /// Handles $at_vvar. It passes the resolved name, key, value name and timespan text (the
        /// third string parameter) to the auto-value object; unlike Set, it hands over the name
        /// rather than the player pointer.
        /// </summary>
        public static bool VarValue(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {

            string key = sParam1;
            string valueName = sParam2;
            string time = sParam3;
            string userName = sParam4;
            if (string.IsNullOrEmpty(userName) || userName != "global")
            {
                userName = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
            }
            var auto = ServerCache.Instance.GetAutoValue(userName);
            if (auto != null)
            {
                auto.VarValue(userName, key, valueName, time);
            }
            return true;
        }
        /// <summary>
        /// Handles $at_tvar. The key and type come from the first two parsed strings, while the
        /// timespan is taken from the unparsed third parameter. The resolved name only selects the
        /// object and is not passed on.
        /// </summary>
        public static bool VarType(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {

            string key = sParam1;
            string type = sParam2;
            string time = sRawParam3;
            string userName = sParam4;
            if (string.IsNullOrEmpty(userName) || userName != "global")
            {
                userName = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
            }
            var auto = ServerCache.Instance.GetAutoValue(userName);
            if (auto != null)
            {
                auto.VarType(key, type, time);
            }
            return true;
        }
    }

    /// <summary>
    /// Binds one command keyword to its handler and kind. CmdID is not set by the constructor and
    /// stays 0 until it is assigned.
    /// </summary>
    public class EventUserCmdItem
    {
        public int CmdID
        {
            get;
            set;
        }
        public string CmdKey
        {
            get;
            set;
        }
        public UserCmdType UserCmdType { get; set; }
        public ExecuteUserCmd ExecuteUserCmd
        {
            get;
            set;
        }

        public EventUserCmdItem(string key, UserCmdType userCmdType, ExecuteUserCmd executeUserCmd)
        {
            this.CmdKey = key;
            this.UserCmdType = userCmdType;
            this.ExecuteUserCmd = executeUserCmd;
        }
    }
}
