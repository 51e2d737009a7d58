/*
 * Reads and writes a player's script variables through the native NPC functions in OutDLL,
 * choosing string or integer handling by the variable name. Names starting with an uppercase "S"
 * or "P" are treated as string variables and all others as integers, so "S3" takes the string path
 * while "N3" and "s3" take the integer path. Keys are wrapped by VarName before each native get or
 * set. A key sent to the wrong typed method logs a message and returns false, 0 or an empty string
 * without calling native code.
 */
using MirPlugin.Data;
using System;

namespace MirPlugin
{
    /// <summary>
    /// 用户变量值处理
    /// </summary>
    public static class UserVarValue
    {
        /// <summary>
        /// Expands the text "&lt;$KEY&gt;" in the player's context and reads the returned pointer
        /// as an ANSI string. The command handlers use it with USERNAME to get the player's name.
        /// </summary>
        public static string GetVariableString(IntPtr npc, IntPtr PlayObject, string key)
        {
            return
                System.Runtime.InteropServices.Marshal.PtrToStringAnsi(OutDLL.TNormNpc_GetLineVariableText(npc, PlayObject, string.Format("<${0}>", key)));
        }
        /// <summary>
        /// Routes by key kind. Integer keys get the string converted by
        /// Data.ConvertClass.IntegerWrapper, and string keys get the value with null turned into an
        /// empty string.
        /// </summary>
        public static bool SetVal(IntPtr npc, IntPtr PlayObject, string key, string value)
        {
            if ((!key.StartsWith("S")) && (!key.StartsWith("P")))
            {
                return SetInt(npc, PlayObject, key, Data.ConvertClass.IntegerWrapper(value));
            }
            else
            {
                return SetString(npc, PlayObject, key, value == null ? string.Empty : value);

            }
        }
        /// <summary>
        /// For string keys the number is stored as its decimal text, so 42 becomes "42".
        /// </summary>
        public static bool SetVal(IntPtr npc, IntPtr PlayObject, string key, int value)
        {
            if ((!key.StartsWith("S")) && (!key.StartsWith("P")))
            {
                return SetInt(npc, PlayObject, key, value);
            }
            else
            {
                return SetString(npc, PlayObject, key, value.ToString());
            }
        }
        /// <summary>
        /// The native setter takes both a text and a number, and integer variables pass an empty
        /// text along with the value. A false result is logged and returned.
        /// </summary>
        public static bool SetInt(IntPtr npc, IntPtr PlayObject, string key, int value)
        {
            if ((!key.StartsWith("S")) && (!key.StartsWith("P")))
            {
                key = VarName(key);
                var ret = OutDLL.TNormNpc_SetVarValue(npc, PlayObject, key, string.Empty, value);
                if (!ret)
                {
                    LogHelper.Msg(string.Format("设置变量错误!key{0}", key));
                }
                return ret;
            }
            else
            {
                LogHelper.Msg(string.Format("命令输入错误,变量key:{0},不支持S,P系列", key));
                LogHelper.Warn(string.Format("UserVarValue Get error: key is {0}", key));
                return false;
            }
        }
        public static bool SetString(IntPtr npc, IntPtr PlayObject, string key, string value)
        {
            if ((key.StartsWith("S")) || (key.StartsWith("P")))
            {
                key = VarName(key);
                // String variables pass the text and 0 for the number.
                var ret = OutDLL.TNormNpc_SetVarValue(npc, PlayObject, key, value, 0);
                if (!ret)
                {
                    LogHelper.Msg(string.Format("设置变量错误!key{0}", key));
                }
                return ret;
            }
            else
            {
                LogHelper.Msg(string.Format("命令输入错误,变量key:{0}只支持S,P系列", key));
                LogHelper.Warn(string.Format("UserVarValue Get error: key is {0}", key));
                return false;
            }
        }

        /// <summary>
        /// Only the integer output of the native getter is used; the string output is ignored.
        /// </summary>
        public static int GetInt(IntPtr npc, IntPtr PlayObject, string key)
        {
            if ((!key.StartsWith("S")) && (!key.StartsWith("P")))
            {
                key = VarName(key);
                string sValue;
                int nValue;
                OutDLL.TNormNpc_GetVarValue(npc, PlayObject, key, out sValue, out nValue);
                return nValue;
            }
            else
            {
                LogHelper.Msg(string.Format("命令输入错误,变量key:{0}只支持S,P系列", key));
                LogHelper.Warn(string.Format("UserVarValue Get error: key is {0}", key));
                return 0;
            }
        }
        public static string GetString(IntPtr npc, IntPtr PlayObject, string key)
        {
            if ((key.StartsWith("S")) || (key.StartsWith("P")))
            {
                key = VarName(key);
                string sValue;
                int nValue;
                OutDLL.TNormNpc_GetVarValue(npc, PlayObject, key, out sValue, out nValue);

                return sValue;
            }
            else
            {
                LogHelper.Msg(string.Format("命令输入错误,变量key:{0}只支持S,P系列", key));
                LogHelper.Warn(string.Format("UserVarValue Get error: key is {0}", key));
                return string.Empty;
            }

        }
        /// <summary>
        /// The key "S1" becomes "&lt;$str(S1)&gt;" for the native calls.
        /// </summary>
        public static string VarName(string key)
        {
            return string.Format("<$str({0})>", key);
        }
    }
}
