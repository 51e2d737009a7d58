/*
 * Hooks the host's quest action and condition callbacks so that plugin commands run alongside the
 * host's own. EventUserCmd builds a static ID-to-command table from the command modules, reading
 * each ID from configuration or assigning one. MirUserCmdEvent, one per command type, installs two
 * MirEvent hooks. One resolves a command key to an ID when scripts load, and the other dispatches
 * a call by ID at run time. Both fall back to the handler installed before them, and disposing
 * restores those handlers. Keys looked up before Register has filled the table go to the previous
 * loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MirPlugin.Data;

namespace MirPlugin
{
    public class MirUserCmdEvent : IDisposable
    {
        public UserCmdType UserCmdType { get; set; }

        public MirEvent<ExecuteUserCmd> ExecuteUserCmd { get; set; }

        public MirEvent<OutUserCmd> LoadQuestCmd { get; set; }

        /// <summary>
        /// Constructing installs the hooks at once, because each MirEvent replaces the host
        /// callback in its constructor. Condition and action instances share the same handlers and
        /// differ only in the events hooked and the UserCmdType used for lookups.
        /// </summary>
        public MirUserCmdEvent(UserCmdType type)
        {


            LogHelper.Debug("开始载入自定义事件,事件类型:" + type);

            UserCmdType = type;
            if (UserCmdType == UserCmdType.Action)
            {
                ExecuteUserCmd = new MirEvent<ExecuteUserCmd>(OutDLL.GetQuestActionProcessEvent(), QuestFunction);

                LoadQuestCmd = new MirEvent<OutUserCmd>(OutDLL.GetLoadQuestActionCmdEvent(), LoadQuestActionCmd);
            }
            else
            {
                ExecuteUserCmd = new MirEvent<ExecuteUserCmd>(OutDLL.GetQuestConditionProcessEvent(), QuestFunction);
                LoadQuestCmd = new MirEvent<OutUserCmd>(OutDLL.GetLoadQuestConditionCmdEvent(), LoadQuestActionCmd);
            }
        }




        /// <summary>
        /// Runs on every host call for this command type, including codes that belong to the host.
        /// </summary>
        public bool QuestFunction(IntPtr npc, IntPtr PlayObject, IntPtr BaseObject
          , int nCmdCode
          , string sRawParam1, string sRawParam2, string sRawParam3, string sRawParam4, string sRawParam5, string sRawParam6, string sRawParam7, string sRawParam8, string sRawParam9, string sRawParam10
          , string sParam1, int nParam1, string sParam2, int nParam2, string sParam3, int nParam3, string sParam4, int nParam4
          , string sParam5, int nParam5, string sParam6, int nParam6, string sParam7, int nParam7, string sParam8, int nParam8, string sParam9, int nParam9, string sParam10, int nParam10)
        {
            var defaultResult = false;

            // Null when the code is unregistered or registered for the other command type; in both
            // cases the call falls through to the previous handler.
            var eventUserCmd = EventUserCmd.GetCmdEvent(nCmdCode, this.UserCmdType);
            if (eventUserCmd != null)
            {
                // The full argument dump is logged only when the config debug flag is set.
                if (ConfigHelper.GetBool(ConfigHelper.Instance, ConfigConst.debug))
                {
                    var cmdKey = EventUserCmd.EventUserCmds.ContainsKey(nCmdCode) ? EventUserCmd.EventUserCmds[nCmdCode].CmdKey : "";

                    LogHelper.Debug($"[{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}] 调用自定义命令:{cmdKey},参数:npc{npc},PlayObject{PlayObject}, BaseObject{BaseObject}, nCmdCode{nCmdCode},\r\n" +
                        $"        sRawParam1:{sRawParam1},  sRawParam2:{sRawParam2},  sRawParam3:{sRawParam3},  sRawParam4:{sRawParam4},  sRawParam5:{sRawParam5},\r\n" +
                        $"        sRawParam6:{sRawParam6},  sRawParam7:{sRawParam7},  sRawParam8:{sRawParam8},  sRawParam9:{sRawParam9},  sRawParam10:{sRawParam10},\r\n" +
                        $"        sParam1:{sParam1},  nParam1:{nParam1},  sParam2:{sParam2}, nParam2:{nParam2},  sParam3:{sParam3}, nParam3:{nParam3},\r\n" +
                        $"        sParam4:{sParam4},  nParam4:{nParam4},  sParam5:{sParam5}, nParam5:{nParam5},  sParam6:{sParam6}, nParam6:{nParam6},\r\n" +
                        $"        sParam7:{sParam7},  nParam7:{nParam7},  sParam8:{sParam8}, nParam8:{nParam8},  sParam9:{sParam9}, nParam9:{nParam9},\r\n" +
                        $"        sParam10:{sParam10},  nParam10:{nParam10}");
                }



                try
                {




                    // A plugin handler's result is returned directly, and the previous handler is
                    // not called.
                    return eventUserCmd.Invoke(npc, PlayObject, BaseObject
                    , nCmdCode, sRawParam1, sRawParam2, sRawParam3, sRawParam4, sRawParam5, sRawParam6, sRawParam7, sRawParam8, sRawParam9, sRawParam10, sParam1, nParam1, sParam2, nParam2, sParam3, nParam3, sParam4, nParam4
                    , sParam5, nParam5, sParam6, nParam6, sParam7, nParam7, sParam8, nParam8, sParam9, nParam9, sParam10, nParam10);
                }
                catch (Exception e)
                {




                    // After an exception the failure is logged and control continues to the
                    // previous handler below, so that handler receives the same code.
                    var cmdKey = EventUserCmd.EventUserCmds.ContainsKey(nCmdCode) ? EventUserCmd.EventUserCmds[nCmdCode].CmdKey : "";





                    LogHelper.Warn("执行自定义事件失败,事件类型:" + UserCmdType + ",错误信息:" + e.Message);
                    LogHelper.Warn($"[{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}] 调用自定义命令失败,命令名字:{cmdKey},参数:npc{npc},PlayObject{PlayObject}, BaseObject{BaseObject}, nCmdCode{nCmdCode},\r\n" +
                        $"                        sRawParam1:{sRawParam1},  sRawParam2:{sRawParam2},  sRawParam3:{sRawParam3},  sRawParam4:{sRawParam4},  sRawParam5:{sRawParam5},\r\n" +
                        $"                        sRawParam6:{sRawParam6},  sRawParam7:{sRawParam7},  sRawParam8:{sRawParam8},  sRawParam9:{sRawParam9},  sRawParam10:{sRawParam10},\r\n" +
                        $"                        sParam1:{sParam1},  nParam1:{nParam1},  sParam2:{sParam2}, nParam2:{nParam2},  sParam3:{sParam3}, nParam3:{nParam3},\r\n" +
                        $"                        sParam4:{sParam4},  nParam4:{nParam4},  sParam5:{sParam5}, nParam5:{nParam5},  sParam6:{sParam6}, nParam6:{nParam6},\r\n" +
                        $"                        sParam7:{sParam7},  nParam7:{nParam7},  sParam8:{sParam8}, nParam8:{nParam8},  sParam9:{sParam9}, nParam9:{nParam9},\r\n" +
                        $"                        sParam10:{sParam10},  nParam10:{nParam10}");
                }





            }


            // Chains to the handler captured before hooking; without one, the call yields false.
            if (this.ExecuteUserCmd != null && ExecuteUserCmd.OldEvent != null)
            {

                return this.ExecuteUserCmd.OldEvent(npc, PlayObject, BaseObject
                    , nCmdCode, sRawParam1, sRawParam2, sRawParam3, sRawParam4, sRawParam5, sRawParam6, sRawParam7, sRawParam8, sRawParam9, sRawParam10, sParam1, nParam1, sParam2, nParam2, sParam3, nParam3, sParam4, nParam4
                    , sParam5, nParam5, sParam6, nParam6, sParam7, nParam7, sParam8, nParam8, sParam9, nParam9, sParam10, nParam10);


            }

            return defaultResult;
        }




        /// <summary>
        /// 解析自定义命令
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public int LoadQuestActionCmd(string code)
        {
            LogHelper.Debug("解析自定义命令:" + this.UserCmdType + " => " + code);
            // InsertUserCmds stores keys lowercased, so lowering here makes script keys
            // case-insensitive. Zero means no match, because GetCmdIDByKey returns the int default
            // and registered IDs are at least 65535.
            var id = EventUserCmd.GetCmdIDByKey(code.ToLower(), this.UserCmdType);
            if (id > 0)
            {
                return id;
            }
            // Unknown keys go to the host's previous loader, and -1 is returned when there is
            // none.
            if (this.LoadQuestCmd.OldEvent != null)
                return LoadQuestCmd.OldEvent(code);


            return -1;
        }

        /// <summary>
        /// Restores both previous host callbacks.
        /// </summary>
        public void Dispose()
        {


            LogHelper.Debug("开始卸载自定义事件,事件类型:" + UserCmdType);
            if (ExecuteUserCmd != null)
                ExecuteUserCmd.Dispose();

            if (LoadQuestCmd != null)
                LoadQuestCmd.Dispose();
        }
    }
    /// <summary>
    /// Holds one hooked host callback. The host supplies its current handler and a setter; this
    /// object swaps in NewEvent and can swap the old handler back.
    /// </summary>
    public class MirEvent<T> : IDisposable
    {
        public T OldEvent { get; set; }

        public T NewEvent { get; set; }

        public Action<T> SetFunction { get; private set; }

        public MirEvent(Tuple<T, Action<T>> oldCall, T newEvent)
        {
            // Null parts are only logged, and construction continues.
            if (oldCall.Item1 == null)
            {
                LogHelper.Warn(typeof(T).FullName + " old event is null");
            }
            if (oldCall.Item2 == null)
            {
                LogHelper.Warn(typeof(T).FullName + " set event is null");
            }
            if (newEvent == null)
            {
                LogHelper.Warn(typeof(T).FullName + " event new event is null");
            }

            this.NewEvent = newEvent;


            // The previous handler must be captured before SetFunction installs the new one, since
            // Dispose restores it from OldEvent.
            OldEvent = oldCall.Item1;
            SetFunction = oldCall.Item2;





            if (OldEvent == null)
            {
                LogHelper.Warn(typeof(T).FullName + " set old event is null");
            }
            SetFunction(NewEvent);
        }



        /// <summary>
        /// Reinstalls OldEvent, even when it is null.
        /// </summary>
        public void Dispose()
        {
            if (SetFunction != null)
            {

                SetFunction(OldEvent);
            }
        }
    }

    public static class EventUserCmd
    {
        /// <summary>
        /// Static table keyed by command ID. InsertUserCmds fills it, and it is read at script load
        /// and on every dispatched call.
        /// </summary>
        public static Dictionary<int, EventUserCmdItem> EventUserCmds = new Dictionary<int, EventUserCmdItem>();

        /// <summary>
        /// 载入插件相关的自定义指令
        /// </summary>
        /// <param name="getConfig">从配置文件读出指令的ID</param>
        public static void Register(IConfig getConfig)
        {

            LogHelper.Info("Start loading the custom command module...");



            // The sequences are concatenated lazily, so the sources are enumerated again each time
            // res is consumed: by the duplicate check, by InsertUserCmds and by the final count.
            IEnumerable<EventUserCmdItem> res = new EventUserCmdItem[] { };

            res = res.Concat(SQLUserCmd.RegisterCmd());
            res = res.Concat(ComoonUserCmd.RegisterCmd());

            res = res.Concat(AutoValueUserCmd.RegisterCmd());
            res = res.Concat(MathUserCmd.RegisterCmd());
            res = res.Concat(DateUserCmd.RegisterCmd());

            res = res.Concat(TokenUserCmd.RegisterCmd());
            res = res.Concat(StringUserCmd.RegisterCmd());

            res = res.Concat(PointUserCmd.RegisterCmd());

            res = res.Concat(MirPlugin.UserCmd.TreasureBoxUseCmd.RegisterCmd());

            res = res.Concat(MirPlugin.UserCmd.StopwatchUserCmd.RegisterCmd());

            res = res.Concat(MirPlugin.UserCmd.UserAttributeCmd.RegisterCmd());

            res = res.Concat(MirPlugin.UserCmd.LeftMoneyPackageUserCmd.RegisterCmd());



            // Duplicate keys are only reported here; InsertUserCmds rejects duplicate IDs, not
            // duplicate keys.
            var repeat = res.GroupBy(s => s.CmdKey).Where(s => s.Count() > 1);

            if (repeat.Any())
                LogHelper.Warn("Custom commands appear many times," + string.Join(",", repeat.Select(s => s.Key)));


            InsertUserCmds(getConfig, res);

            // The count covers every item the sources yield, including items InsertUserCmds
            // rejected.
            LogHelper.Info("Start loading the custom command module successfully(" + res.Count() + ")");
        }

        /// <summary>
        /// 插入自定义命令
        /// </summary>
        /// <param name="config">IConfig</param>
        /// <param name="items">items</param>
        public static void InsertUserCmds(IConfig config, IEnumerable<EventUserCmdItem> items)
        {

            var reslist = items.ToList();
            // IDs are read before the keys are lowercased, so the config key keeps its original
            // case minus the leading '$': "$checkInt" reads "userCmd.checkInt".
            reslist.ForEach(s => s.CmdID = ConvertClass.IntegerWrapper(config.Get("userCmd." + s.CmdKey.Substring(1))));
            foreach (var item in reslist)
            {
                LogHelper.Debug("Start loading custom key:" + item.CmdKey ?? "");
                item.CmdKey = item.CmdKey.ToLower();

                //动态分配，取消写配置文件
                if (item.CmdID == 0)
                {
                    // An ID of 0 from configuration is replaced by a dynamic ID from UserCmdIndex.
                    item.CmdID = UserCmdIndex.Identity;

                    LogHelper.Debug("载入自定义命令错误,命令key:" + item.CmdKey + ",该命令在配置文件未找到,分配命令ID:" + item.CmdID);
                }
                // IDs below 65535 are rejected with a warning, while 65535 itself is accepted. For
                // example, a configured 100 is skipped and 70000 is registered.
                if (item.CmdID < 65535)
                {
                    LogHelper.Warn("载入自定义命令失败,命令id:" + item.CmdID + ",该命令id不能小于65535");
                }

                else if (!EventUserCmds.ContainsKey(item.CmdID) && item.ExecuteUserCmd != null)
                {
                    // The first item claiming an ID keeps it; later items with the same ID, or
                    // items without a handler, are warned about and skipped.
                    EventUserCmds.Add(item.CmdID, item);
                }

                else
                {
                    if (item.ExecuteUserCmd == null)
                    {
                        LogHelper.Warn("载入自定义命令失败,命令id:" + item.CmdID + ",该命令没有执行方法");
                    }
                    else
                    {
                        LogHelper.Warn("载入自定义命令失败,命令id:" + item.CmdID + ",该命令id重复了");
                    }
                }

            }

        }

        /// <summary>
        /// 获取方法通过ID
        /// </summary>
        /// <param name="id">命令ID</param>
        /// <param name="cmdType">类型</param>
        /// <returns></returns>
        public static ExecuteUserCmd GetCmdEvent(int id, UserCmdType cmdType)
        {
            if (EventUserCmds.ContainsKey(id))
            {
                var data = EventUserCmds[id];
                // A registered ID of the other command type counts as not found.
                return data.UserCmdType == cmdType ? data.ExecuteUserCmd : null;
            }
            return null;

        }
        /// <summary>
        /// 通过KEY获取命令ID
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cmdType"></param>
        /// <returns></returns>
        public static int GetCmdIDByKey(string key, UserCmdType cmdType)
        {
            // Linear scan of the table that returns 0 when no entry of this type has the key.
            return EventUserCmds.Where(s => s.Value.UserCmdType == cmdType).Where(s => s.Value.CmdKey == key).Select(s => s.Key).FirstOrDefault();
        }

    }




}
