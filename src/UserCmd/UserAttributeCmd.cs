/*
 * Backs three per-player attribute commands. $ut_get reads one attribute type from
 * UserAttributeCacheFactory into two script variables. $ut_set writes an attribute with a mode,
 * percent flag, value and duration, and raises an event for types above 10000. $ut_async asks the
 * engine to recalculate the player's abilities. Get and Set identify the player by both the object
 * pointer and the name read from the USERNAME script variable.
 */
using MirPlugin.Data;
using MirPlugin.Event;
using System;
using System.Collections.Generic;

namespace MirPlugin.UserCmd
{
    /// <summary>
    /// 个人属性指令
    /// </summary>
    public class UserAttributeCmd
    {
        /// <summary>
        /// 注册个人属性相关的指令
        /// </summary>
        public static IEnumerable<EventUserCmdItem> RegisterCmd()
        {
            yield return new EventUserCmdItem("$ut_get", UserCmdType.Action, Get);
            yield return new EventUserCmdItem("$ut_set", UserCmdType.Action, Set);
            yield return new EventUserCmdItem("$ut_async", UserCmdType.Action, Async);
        }
        /// <summary>
        /// 获取属性值
        /// 参数格式:$ut_get(id,属性变量,游戏变量)
        /// </summary>
        public static bool Get(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
            string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            string userName = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
            var type = nParam1;
            // The lookup is filtered to the requested attribute type, and the result is keyed by
            // attribute type, which is why ContainsKey is checked below.
            var  dictionary=UserAttributeCacheFactory.Instance.QueryAttritube(PlayObject,userName, s => s.attrType == type);
            //属性变量
            var attrParam = sRawParam2;
            //游戏变量
            var gameParam = sRawParam3;
            // A null result or a missing type writes 0 to both variables, so the script never sees
            // values left over from an earlier call.
            if(dictionary!=null && dictionary.ContainsKey(type))
            {
                // Item1 goes to the attribute variable and Item2 to the game variable, and both
                // are cast to int before storing.
                UserVarValue.SetVal(npc, PlayObject, attrParam, (int)(dictionary[type].Item1));
                UserVarValue.SetVal(npc, PlayObject, gameParam, (int)(dictionary[type].Item2));
            }
            else
            {
                UserVarValue.SetVal(npc, PlayObject, attrParam, 0);
                UserVarValue.SetVal(npc, PlayObject, gameParam, 0);
            }
            return true;
        }
        /// <summary>
        /// 设置属性值
        /// 参数格式:$ut_set(属性类型,设置模式,是否百分比1是,属性值,持续时长)
        /// </summary>
        public static bool Set(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
            string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            string userName = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
            //属性类型
            var type = nParam1;
            // The mode is passed through as given, and any non-zero percent flag becomes 1. The
            // value is parsed from the text parameter, so fractions are kept. The duration is in
            // seconds, e.g. 60 gives one minute, and 0 gives 999 days.
            UserAttributeCacheFactory.Instance.Set(PlayObject, userName, nParam2, type, nParam3 == 0 ? 0 : 1, ConvertClass.DecimalWrapper(sParam4),
                nParam5 == 0 ? new TimeSpan(999, 0, 0, 0) : new TimeSpan(0, 0, nParam5));
            if(type>10000)
            {
                // The event is raised for BaseObject rather than PlayObject, and only after the
                // value has been stored.
                UserAttributeCacheFactory.GotoEvent(BaseObject, type);
            }
            return true;
        }

        /// <summary>
        /// Ignores every script parameter; it only triggers the engine's ability recalculation for
        /// the player and returns true.
        /// </summary>
        public static bool Async(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
            string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
            string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
            string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4,
            string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8,
            string sParam9, int nParam9, string sParam10, int nParam10)
        {
            OutDLL.TBaseObject_RecalcAbilitys(PlayObject);
            return true;
        }
    }
}
