/*
 * Binds four script commands to the static packet store in LeftMoneyFactory. $lp_set creates a
 * packet under the calling player's name, and $lp_check tests whether that player has one. $lp_get
 * claims a share of a named packet, and $lp_list dumps all packets into script variables. The
 * caller is identified by the USERNAME variable, and amounts cross the script boundary as integers
 * in hundredths.
 */
using MirPlugin.Common;
using MirPlugin.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace MirPlugin.UserCmd
{
    /// <summary>
    /// （创建）$lp_set(20,1,0)
    /// 领取（获得）$lp_get(12313@30,10)
    /// 查询（判断）$lp_check(12313@30)
    /// 列表（获得）$lp_list
    /// </summary>
    public class LeftMoneyPackageUserCmd
    {
        /// <summary>
        /// Three register as conditions and $lp_list as an action; every handler shares the same
        /// 34-parameter signature.
        /// </summary>
        public static IEnumerable<EventUserCmdItem> RegisterCmd()
        {
            yield return new EventUserCmdItem("$lp_check", UserCmdType.Condition, CheckSend);
            yield return new EventUserCmdItem("$lp_set", UserCmdType.Condition, Set);
            yield return new EventUserCmdItem("$lp_get", UserCmdType.Condition, Get);
            yield return new EventUserCmdItem("$lp_list", UserCmdType.Action, List);
        }

        /// <summary>
        /// True when a packet keyed by the caller's own name exists, so it tells whether the player
        /// has created one, not whether one can be claimed.
        /// </summary>
        public static bool CheckSend(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var humName = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
            return LeftMoneyFactory.Get(humName) != null;
        }

        //创建红包
        //sRawParam1 红包名字，红包数量 (20条指定红包名字红包或者等类型的)
        //sRawParam2 红包金额(人物总RMB 点卷 非绑定元宝 绑定元宝等) 100
        //sRawParam3 红包属性 0:只能领取一次 1:可以多次领取
        public static bool Set(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // nParam1 is the share count and nParam3 passes through ConvertClass.BooleanWrapper as
            // the repeat flag; the bool from LeftMoneyFactory.Set becomes the condition result.
            var humName = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");
            // nParam2 is in hundredths, as $lp_get pays out. For example, 150 becomes 1.5.
            return LeftMoneyFactory.Set(humName, nParam1, nParam2 / 100.0, ConvertClass.BooleanWrapper(nParam3));
        }

        //领取红包
        public static bool Get(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // The packet key comes from sParam1 and the variable prefix from sRawParam2, so
            // results land in prefix.money and prefix.cnt.
            var humName = UserVarValue.GetVariableString(npc, PlayObject, "USERNAME");

            var packageName = sParam1;
            var varName = sRawParam2;
            var package = LeftMoneyFactory.Get(packageName);
            // A missing packet sets .cnt to 0 and fails the condition without writing .money.
            if (package == null)
            {
                UserVarValue.SetVal(npc, PlayObject, string.Format("{0}.cnt", varName), 0);
                return false;
            }
            var ret = LeftMoneyFactory.get(package, humName);
            // Money is written in hundredths using Math.Round's default half-to-even rule, so a
            // share of 1.234 becomes 123. The .cnt value is package.Size read after the claim.
            UserVarValue.SetVal(npc, PlayObject, string.Format("{0}.money", varName), (int)Math.Round(ret * 100));
            UserVarValue.SetVal(npc, PlayObject, string.Format("{0}.cnt", varName), package.Size);
            LeftMoneyPackage p;
            // The package is removed once its last share is claimed.
            if (package.Size <= 0) LeftMoneyFactory.LeftMoneyPackages.TryRemove(packageName, out p);
            return true;
        }
        //列表
        public static bool List(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject, int nCmdCode, string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10, string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4, string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            // One row a packet: creator's name, shares left, money left in hundredths.
            var sets = LeftMoneyFactory.LeftMoneyPackages.Select(s => new string[] { s.Key, s.Value.Size.ToString(), ((int)Math.Round(s.Value.Money * 100)).ToString() }).ToList();
            // SetArrayValue receives three columns per row and the base variable name from
            // sRawParam1; its callback stores each cell as a string, with null stored as an empty
            // string.
            SQLUserCmd.SetArrayValue(sets, 3, sRawParam1, (s, o) => UserVarValue.SetVal(npc, PlayObject, s, o == null ? string.Empty : o.ToString()));
            return true;
        }
    }
}
