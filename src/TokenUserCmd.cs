/*
 * Registers script commands that issue, check and clear tokens through the shared TokenFactory
 * instance. Each token is stored in the script variable named by the first raw parameter. A token
 * belongs to the current player's USERNAME unless the scope parameter is exactly the text global,
 * in which case it is kept under that name. $token_apply stores the token that $token_check later
 * reads back from the same variable.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace MirPlugin
{
    public static class TokenUserCmd
    {
        public static IEnumerable<EventUserCmdItem> RegisterCmd()
        {
            yield return new EventUserCmdItem("$token_apply", UserCmdType.Action, Apply);
            yield return new EventUserCmdItem("$token_check", UserCmdType.Condition, Check);
            yield return new EventUserCmdItem("$token_clean", UserCmdType.Action, Clean);
        }

        #region 操作区域

        //$token_clean<sRawParam1, sParam2>
        //$token_clean[sRawParam1][sParam2]
        public static bool Clean(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var keyVal = sRawParam1;
            var userName = sParam2;
            // Any scope other than exactly global, including an empty one, is replaced by the
            // player's USERNAME variable.
            if (string.IsNullOrEmpty(userName) || 
                userName != "global") userName = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");

            if (string.IsNullOrEmpty(keyVal)) return false;

            // clean returns a pair: the first item is the command's result, and when the second is
            // true the script variable is blanked.
            var cleanResult = TokenFactory.Instance.clean(userName, keyVal);
            if (cleanResult.Item2)
            {
                UserVarValue.SetVal(npc, PlayObject, keyVal, string.Empty);
            }

            return cleanResult.Item1;
        }

        //$token_check[sRawParam1][sParam2]
        public static bool Check(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var keyVal = sRawParam1;
            // The token is read from the variable before the empty checks. A missing variable name
            // or an empty stored token fails the condition without calling check.
            var token = UserVarValue.GetString(npc, PlayObject, keyVal);

            //检查是否包含Token
            var userName = sParam2;
            if (string.IsNullOrEmpty(userName) || userName != "global") userName = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
            if (string.IsNullOrEmpty(keyVal) || string.IsNullOrEmpty(token)) return false;

            var checkResult = TokenFactory.Instance.check(userName, keyVal, token);
            // As with clean, the second item of the pair decides whether the variable is emptied,
            // and the first item is returned.
            if (checkResult.Item2)
            {
                UserVarValue.SetVal(npc, PlayObject, keyVal, string.Empty);
            }

            return checkResult.Item1;
        }

        //$token_apply[sRawParam1][sParam2]
        public static bool Apply(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var keyVal = sRawParam1;
            var expire = nParam2;
            // The expiry is capped at 65535, so for example 70000 becomes 65535 and stays in range
            // for the UInt16 cast below.
            if (expire > 65535) expire = 65535;
            // Here the scope comes from sParam3, not sParam2 as in clean and check, because the
            // second parameter holds the expiry.
            var userName = sParam3;
            if (string.IsNullOrEmpty(userName) || userName != "global") userName = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
            var token = TokenFactory.Instance.apply(userName, keyVal, (UInt16)expire);
            UserVarValue.SetVal(npc, PlayObject, keyVal, token);
            return true;
        }
        #endregion
    }
}
