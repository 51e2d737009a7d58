/*
 * Exposes point-account commands to the game's NPC scripting. RegisterCmd yields each command
 * name, whether it acts as a condition or an action, and the handler to call. Each handler takes
 * the host's fixed argument list, finds the account from the player's UserName variable through
 * GetAccountID, and delegates the work to the PointManagent singleton. Some handlers then send the
 * player's script to a label made of "@" plus a service type's GotoStr, through the engine's
 * function NPC. Exceptions are caught and logged: Get and Set then return false, and the other
 * handlers return true.
 */
using System;
using System.Collections.Generic;

namespace MirPlugin
{
    public class PointUserCmd
    {
        public static IEnumerable<EventUserCmdItem> RegisterCmd()
        {
            // Set is registered twice: $pa_set is a condition whose result steers the script, and
            // $pa_set2 is an action using the same handler. Get has a separate action form, Get2,
            // which only stores the balance.
            yield return new EventUserCmdItem("$pa_init", UserCmdType.Action, Init);
            yield return new EventUserCmdItem("$pa_initsys", UserCmdType.Action, InitSys);
            yield return new EventUserCmdItem("$pa_set", UserCmdType.Condition, Set);
            yield return new EventUserCmdItem("$pa_set2", UserCmdType.Action, Set);
            yield return new EventUserCmdItem("$pa_get", UserCmdType.Condition, Get);
            yield return new EventUserCmdItem("$pa_get2", UserCmdType.Action, Get2);
            yield return new EventUserCmdItem("$pa_update", UserCmdType.Action, Update);
            yield return new EventUserCmdItem("$pa_sync", UserCmdType.Action, Sync);
        }

        /// <summary>
        /// Looks up the service named by the first parameter and, if it has a non-empty GotoStr,
        /// jumps the player to that label. It changes no balance and returns true whether a jump
        /// happened, was skipped, or failed with a logged error.
        /// </summary>
        public static bool Sync(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
                string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
                string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
                string sParam1, int nParam1,
                string sParam2, int nParam2,
                string sParam3, int nParam3,
                string sParam4, int nParam4,
                string sParam5, int nParam5,
                string sParam6, int nParam6,
                string sParam7, int nParam7,
                string sParam8, int nParam8,
                string sParam9, int nParam9,
                string sParam10, int nParam10)
        {
            try
            {
                var service = PointManagent.Instance.GetServiceByName(sParam1);
                // The jump runs on the engine's function NPC returned here, not on the calling npc
                // argument.
                var objnpc = OutDLL.TUserEngine_FunctionNPC();
                if (service != null && service.Type != null && !string.IsNullOrEmpty(service.Type.GotoStr))
                    OutDLL.TNormNpc_GotoLable(objnpc, PlayObject, "@" + service.Type.GotoStr, false);
            }
            catch (Exception ex)
            {
                LogHelper.Warn(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Passes the account and the service type resolved from sParam1 to UpdatePoint and returns
        /// its result. If an exception occurs, it is logged and reported as success (true).
        /// </summary>
        public static bool Update(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
               string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
               string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
               string sParam1, int nParam1,
               string sParam2, int nParam2,
               string sParam3, int nParam3,
               string sParam4, int nParam4,
               string sParam5, int nParam5,
               string sParam6, int nParam6,
               string sParam7, int nParam7,
               string sParam8, int nParam8,
               string sParam9, int nParam9,
               string sParam10, int nParam10)
        {
            try
            {
                return PointManagent.Instance.UpdatePoint(GetAccountID(npc, PlayObject),
                     PointManagent.Instance.GetServiceTypeByName(sParam1));
            }
            catch (Exception ex)
            {
                LogHelper.Warn(ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Condition form. Reads the balance for service sParam1, optionally stores it in the
        /// script variable named by raw parameter 4, then compares it with the number in parameter
        /// 3 using the operator text in sParam2. For example, a balance of 120 with "&gt;=" and 100
        /// gives true, while an unrecognised operator such as "==" gives false.
        /// </summary>
        public static bool Get(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
              string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
              string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
              string sParam1, int nParam1,
              string sParam2, int nParam2,
              string sParam3, int nParam3,
              string sParam4, int nParam4,
              string sParam5, int nParam5,
              string sParam6, int nParam6,
              string sParam7, int nParam7,
              string sParam8, int nParam8,
              string sParam9, int nParam9,
              string sParam10, int nParam10)
        {
            try
            {
                // The balance is cast to int before it is stored and compared.
                int point = (int)PointManagent.Instance.GetBalance(GetAccountID(npc, PlayObject),
                     PointManagent.Instance.GetServiceTypeByName(sParam1));
                // The variable is written before the comparison, so it holds the balance even when
                // the condition turns out false.
                if (!string.IsNullOrEmpty(sRawParam4))
                    UserVarValue.SetVal(npc, PlayObject, sRawParam4, point);
                switch (sParam2)
                {
                    case ">":
                        return point > nParam3;
                    case "<":
                        return point < nParam3;
                    case "=":
                        return point == nParam3;
                    case ">=":
                        return point >= nParam3;
                    case "<=":
                        return point <= nParam3;
                    case "!=":
                        return point != nParam3;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Warn(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Action form. Stores the balance for service sParam1 in the variable named by raw
        /// parameter 2 and returns true. Unlike Get, it does not check the variable name for
        /// emptiness.
        /// </summary>
        public static bool Get2(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
              string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
              string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
              string sParam1, int nParam1,
              string sParam2, int nParam2,
              string sParam3, int nParam3,
              string sParam4, int nParam4,
              string sParam5, int nParam5,
              string sParam6, int nParam6,
              string sParam7, int nParam7,
              string sParam8, int nParam8,
              string sParam9, int nParam9,
              string sParam10, int nParam10)
        {
            try
            {
                int point = (int)PointManagent.Instance.GetBalance(GetAccountID(npc, PlayObject),
                     PointManagent.Instance.GetServiceTypeByName(sParam1));
                UserVarValue.SetVal(npc, PlayObject, sRawParam2, point);
            }
            catch (Exception ex)
            {
                LogHelper.Warn(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Inserts nParam2 points of service sParam1 for the account. Insert returns a success flag
        /// and the affected type. The player jumps to that type's label only when the insert
        /// succeeded and the type has a non-empty GotoStr. The success flag is returned, so used as
        /// a condition it reports whether the insert worked.
        /// </summary>
        public static bool Set(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
               string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
               string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
               string sParam1, int nParam1,
               string sParam2, int nParam2,
               string sParam3, int nParam3,
               string sParam4, int nParam4,
               string sParam5, int nParam5,
               string sParam6, int nParam6,
               string sParam7, int nParam7,
               string sParam8, int nParam8,
               string sParam9, int nParam9,
               string sParam10, int nParam10)
        {
            try
            {
                var result = PointManagent.Instance.Insert(GetAccountID(npc, PlayObject), sParam1, nParam2);
                if (result.Item1 && result.Item2 != null)
                {
                    var objnpc = OutDLL.TUserEngine_FunctionNPC();
                    if (result.Item2 != null && !string.IsNullOrEmpty(result.Item2.GotoStr))
                        OutDLL.TNormNpc_GotoLable(objnpc, PlayObject, "@" + result.Item2.GotoStr, false);
                }
                return result.Item1;
            }
            catch (Exception ex)
            {
                LogHelper.Warn(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Initialises the player's account, then jumps to the label of each mapped type that has a
        /// GotoStr, in TypeMaps order. An exception part way through skips the remaining jumps but
        /// still returns true.
        /// </summary>
        public static bool Init(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
               string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
               string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
               string sParam1, int nParam1,
               string sParam2, int nParam2,
               string sParam3, int nParam3,
               string sParam4, int nParam4,
               string sParam5, int nParam5,
               string sParam6, int nParam6,
               string sParam7, int nParam7,
               string sParam8, int nParam8,
               string sParam9, int nParam9,
               string sParam10, int nParam10)
        {
            try
            {
                PointManagent.Instance.InitAccount(GetAccountID(npc, PlayObject));
                var objnpc = OutDLL.TUserEngine_FunctionNPC();
                foreach (var item in PointManagent.Instance.TypeMaps)
                {
                    if (item != null && !string.IsNullOrEmpty(item.GotoStr))
                        OutDLL.TNormNpc_GotoLable(objnpc, PlayObject, "@" + item.GotoStr, false);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Warn(ex.Message);
            }
            return true;
        }

        public static bool InitSys(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode,
               string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5,
               string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10,
               string sParam1, int nParam1,
               string sParam2, int nParam2,
               string sParam3, int nParam3,
               string sParam4, int nParam4,
               string sParam5, int nParam5,
               string sParam6, int nParam6,
               string sParam7, int nParam7,
               string sParam8, int nParam8,
               string sParam9, int nParam9,
               string sParam10, int nParam10)
        {
            try
            {
                // The account argument is null rather than a player name; none of the calling
                // player's arguments are read here.
                PointManagent.Instance.InitAccount(null);
            }
            catch (Exception ex)
            {
                LogHelper.Warn(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// The account key is whatever the script variable UserName holds for this player, read
        /// through the calling npc.
        /// </summary>
        private static string GetAccountID(IntPtr npc, IntPtr PlayObject)
        {
            var sCharName = UserVarValue.GetVariableString(npc, PlayObject, "UserName");
            return sCharName;
        }


    }
}
