/*
 * Connects this managed plug-in to the host M2Server.exe process. P/Invoke declarations expose the
 * host's hooks, main menu, configuration, object fields and messaging, and the static members run
 * the plug-in's lifecycle. InitPlug must run first: it stores the host's message callback, runs
 * the configuration and registration chain, builds the menu and creates the event objects, and
 * UnInit later disposes those objects. Menu captions map through ExecuteClickMapping to actions,
 * and each click runs ExecuteClick with its key. The Get…Event helpers pair each host hook's
 * current handler with its setter, and strings cross the boundary as ANSI.
 */
using MirPlugin.Common;
using MirPlugin.Data;
using MirPlugin.Event;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace MirPlugin
{
    /// <summary>
    /// Every member is static except GetBIOSSerialNumber, which needs an instance.
    /// </summary>
    public class OutDLL
    {
        /// <summary>
        /// Host-supplied message callback that InitPlug stores; while it is null, OutMessage sends
        /// nothing.
        /// </summary>
        public static OutMessage OutMessageFunc = null;

        /// <summary>
        /// Each import binds an M2Server.exe export by name; with C#'s default CharSet.Ansi, string
        /// arguments are marshaled as ANSI, the same encoding ToPChar and IntptrToString use.
        /// </summary>
        [DllImport("M2Server.exe")]
        public static extern void TPlayObject_SendUpdateItem(IntPtr PlayObject, IntPtr equipAddr);

        [DllImport("M2Server.exe")]
        public static extern IntPtr GetHookObjectUserSelect();

        /// <summary>
        /// The two SetHookObjectUserSelect overloads bind one export: one takes a managed delegate,
        /// the other a raw pointer, so a pointer read with GetHookObjectUserSelect can be handed
        /// back unchanged.
        /// </summary>
        [DllImport("M2Server.exe")]
        public static extern void SetHookObjectUserSelect(UserSelectAction action);

        [DllImport("M2Server.exe")]
        public static extern void SetHookObjectUserSelect(IntPtr oldIntptr);

        /// <summary>
        /// Binds the same export as GetHookPlayObjectFilterStartOperateMessage below, but returns
        /// the raw pointer instead of having the marshaler wrap it in a ServcerMessage delegate.
        /// </summary>
        [DllImport("M2Server.exe", EntryPoint = "GetHookPlayObjectFilterStartOperateMessage")]
        public static extern IntPtr GetHookPlayObjectFilterStartOperateMessageA();

        [DllImport("M2Server.exe")]
        public static extern ServcerMessage GetHookPlayObjectFilterStartOperateMessage();

        [DllImport("M2Server.exe")]
        public static extern void SetHookPlayObjectFilterStartOperateMessage(ServcerMessage msg);

        [DllImport("M2Server.exe")]
        public static extern ServcerMessage GetHookPlayObjectFilterStopOperateMessage();

        [DllImport("M2Server.exe")]
        public static extern void SetHookPlayObjectFilterStopOperateMessage(ServcerMessage msg);

        [DllImport("M2Server.exe")]
        public static extern StruckAction GetHookObjectStruck();

        [DllImport("M2Server.exe")]
        public static extern void SetHookObjectStruck(StruckAction Value);

        [DllImport("M2Server.exe")]
        public static extern StruckActionMagic GetHookObjectMagicStruck();

        [DllImport("M2Server.exe")]
        public static extern void SetHookObjectMagicStruck(StruckActionMagic Value);

        [DllImport("M2Server.exe")]
        public static extern AttackActionMagic GetHookObjectAttack();

        [DllImport("M2Server.exe")]
        public static extern void SetHookObjectAttack(AttackActionMagic Value);

        [DllImport("M2Server.exe")]
        public static extern AttackActionMagic GetHookObjectMagicAttack();

        [DllImport("M2Server.exe")]
        public static extern void SetHookObjectMagicAttack(AttackActionMagic Value);


        /// <summary>
        /// The menu exports take and return host menu-item pointers; GetMenu walks them with Count,
        /// Get and GetCaption, and CreateMenu adds entries with Insert and Add.
        /// </summary>
        [DllImport("M2Server.exe", EntryPoint = "M2Server_TMainMenu_MenuItem")]
        public static extern IntPtr TMainMenu_MenuItem();

        [DllImport("M2Server.exe", EntryPoint = "M2Server_TMainMenu_MenuItem_Count")]
        public static extern int TMainMenu_MenuItem_Count(IntPtr MenuItem);

        [DllImport("M2Server.exe", EntryPoint = "M2Server_TMainMenu_MenuItem_Get")]
        public static extern IntPtr TMainMenu_MenuItem_Get(IntPtr MenuItem, int Index);

        [DllImport("M2Server.exe", EntryPoint = "M2Server_TMainMenu_MenuItem_GetCaption")]
        public static extern IntPtr TMainMenu_MenuItem_GetCaption(IntPtr MenuItem);

        /// <summary>
        /// The action delegate is marshaled to a function pointer that is valid only while the
        /// managed delegate stays reachable, so CreateMenu keeps each one in MenuClickActions.
        /// </summary>
        [DllImport("M2Server.exe", EntryPoint = "M2Server_TMainMenu_MenuItem_Add")]
        public static extern IntPtr TMainMenu_MenuItem_Add(IntPtr MenuItem, IntPtr Caption, MenuClickAction action, IntPtr Data);

        [DllImport("M2Server.exe", EntryPoint = "M2Server_TMainMenu_MenuItem_Insert")]
        public static extern IntPtr TMainMenu_MenuItem_Insert(IntPtr MenuItem, int Index, IntPtr Caption, MenuClickAction action, IntPtr Data);

        [DllImport("M2Server.exe")]
        public static extern void TMemoryManager_Get(ref TShareMemoryManage TShareMemoryManage);

        [DllImport("M2Server.exe")]
        public static extern void GetHookPlayObjectSearchNewObject();

        [DllImport("M2Server.exe")]
        public static extern void SetHookPlayObjectSearchNewObject(IntPtr Value);

        /// <summary>
        /// The quest-command hooks follow the same pattern as the user-select hook: delegate and
        /// IntPtr overloads of one export.
        /// </summary>
        [DllImport("M2Server.exe")]
        public static extern void SetHookLoadQuestConditionCmd(OutUserCmd Value);

        [DllImport("M2Server.exe")]
        public static extern void SetHookLoadQuestConditionCmd(IntPtr Value);

        [DllImport("M2Server.exe")]
        public static extern void SetHookLoadQuestActionCmd(IntPtr Value);

        [DllImport("M2Server.exe")]
        public static extern void SetHookLoadQuestActionCmd(OutUserCmd Value);

        [DllImport("M2Server.exe")]
        public static extern void SetHookQuestConditionProcess(ExecuteUserCmd Value);

        [DllImport("M2Server.exe")]
        public static extern void SetHookQuestConditionProcess(IntPtr Value);

        [DllImport("M2Server.exe")]
        public static extern void SetHookQuestActionProcess(ExecuteUserCmd Value);

        [DllImport("M2Server.exe")]
        public static extern void SetHookQuestActionProcess(IntPtr Value);

        [DllImport("M2Server.exe")]
        public static extern OutUserCmd GetHookLoadQuestActionCmd();

        [DllImport("M2Server.exe")]
        public static extern OutUserCmd GetHookLoadQuestConditionCmd();

        [DllImport("M2Server.exe")]
        public static extern ExecuteUserCmd GetHookQuestConditionProcess();

        [DllImport("M2Server.exe")]
        public static extern ExecuteUserCmd GetHookQuestActionProcess();

        [DllImport("M2Server.exe")]
        public static extern ObjectAction GetHookBaseObjectCreate();

        [DllImport("M2Server.exe")]
        public static extern void SetHookBaseObjectCreate(ObjectAction Value);

        [DllImport("M2Server.exe")]
        public static extern byte TBaseObject_btRaceServer(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern ObjectAction GetHookStopRecalcAbilitys();

        [DllImport("M2Server.exe")]
        public static extern void SetHookStopRecalcAbilitys(ObjectAction Value);

        [DllImport("M2Server.exe")]
        public static extern IntPtr GetHookGetVariableText();

        [DllImport("M2Server.exe")]
        public static extern void SetHookGetVariableText(IntPtr Value);
        [DllImport("M2Server.exe")]
        public static extern bool TBaseObject_DelBagItemA(IntPtr BaseObject, int Index);

        [DllImport("M2Server.exe")]
        public static extern string M2Server_TConfig_sEnvirDir();

        [DllImport("M2Server.exe")]
        public static extern IntPtr M2Server_TConfig_btMaxAbil();

        [DllImport("M2Server.exe")]
        public static extern IntPtr M2Server_TConfig_GlobaDyMval();

        [DllImport("M2Server.exe")]
        public static extern IntPtr M2Server_TConfig_GlobalVal();

        [DllImport("M2Server.exe")]
        public static extern string M2Server_TConfig_GetGlobalAVal(int Index);

        [DllImport("M2Server.exe")]
        public static extern void M2Server_TConfig_SetGlobalAVal(int Index, string Value);

        [DllImport("M2Server.exe")]
        public static extern IntPtr M2Server_GetTakeOnPosition(int StdMode);

        [DllImport("M2Server.exe")]
        public static extern IntPtr M2Server_GetUseItemIdx(string sName);

        [DllImport("M2Server.exe")]
        public static extern void TBaseObject_SysMsg(IntPtr BaseObject, string sMsg, byte FColor, byte BColor, SysMsgType MsgType);

        /// <summary>
        /// Unlike TBaseObject_SysMsg, these message imports take the text as a pointer, so callers
        /// pass unmanaged memory such as ToPChar returns.
        /// </summary>
        [DllImport("M2Server.exe")]
        public static extern void TPlayObject_SendMoveMsg(IntPtr PlayObject, IntPtr sMsg, byte FColor, byte BColor, short nx, short ny, int nMoveCount);

        [DllImport("M2Server.exe")]
        public static extern void TPlayObject_SendCenterMsg(IntPtr BaseObject, IntPtr sMsg, byte FColor, byte BColor, int nTime);

        [DllImport("M2Server.exe")]
        public static extern void TPlayObject_SendTopBroadCastMsg(IntPtr BaseObject, IntPtr sMsg, byte FColor, byte BColor, int nTime, int MsgType);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_UseItems(IntPtr SmartObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TUserEngine_ManageNPC();

        [DllImport("M2Server.exe")]
        public static extern IntPtr TUserEngine_RobotNPC();

        [DllImport("M2Server.exe")]
        public static extern IntPtr TUserEngine_FunctionNPC();

        [DllImport("M2Server.exe")]
        public static extern IntPtr TNormNpc_GotoLable(IntPtr NPC, IntPtr AObject, string sLabel, bool boExtJmp);

        [DllImport("M2Server.exe")]
        public static extern string TBaseObject_sCharName(IntPtr BaseObject);

        [DllImport("M2Server.exe")]
        public static extern bool TNormNpc_GetVarValue(IntPtr NPC, IntPtr PlayObject, string sVarName, out string sValue, out int nValue);

        [DllImport("M2Server.exe")]
        public static extern bool TNormNpc_SetVarValue(IntPtr NPC, IntPtr PlayObject, string sVarName, string sValue, int nValue);

        [DllImport("M2Server.exe")]
        public static extern bool TNormNpc_GetDynamicVarValue(IntPtr NPC, IntPtr PlayObject, string sVarName, out string sValue, out int nValue);

        [DllImport("M2Server.exe")]
        public static extern bool TNormNpc_SetDynamicVarValue(IntPtr NPC, IntPtr PlayObject, string sVarName, string sValue, int nValue);

        [DllImport("M2Server.exe")]
        public static extern ObjectAction GetHookUserLogin1();

        [DllImport("M2Server.exe")]
        public static extern void SetHookUserLogin1(ObjectAction Value);


        [DllImport("M2Server.exe")]
        public static extern ObjectAction GetHookUserLogin4();

        [DllImport("M2Server.exe")]
        public static extern void SetHookUserLogin4(ObjectAction Value);

        [DllImport("M2Server.exe")]
        public static extern ObjectAction GetHookBaseObjectMakeGhost();

        [DllImport("M2Server.exe")]
        public static extern void SetHookBaseObjectMakeGhost(ObjectAction Value);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TNormNpc_GetLineVariableText(IntPtr NPC, IntPtr PlayObject, string sMsg);

        [DllImport("M2Server.exe")]
        public static extern void TPlayObject_SendSocket(IntPtr PlayObject, ref _TDEFAULTMESSAGE DefMsg, string sMsg);

        [DllImport("M2Server.exe")]
        public static extern void TBaseObject_SendMsg(IntPtr AObject, IntPtr PlayObject, int wIdent, int wParam, int nParam1, int nParam2, int nParam3, string pszMsg);

        /// <summary>
        /// Binds the TBaseObject_SendMsg export again under another managed name, with a parameter
        /// list that has no PlayObject argument.
        /// </summary>
        [DllImport("M2Server.exe", EntryPoint = "TBaseObject_SendMsg")]
        public static extern void TBaseObject_SendMsg2(IntPtr AObject, int wIdent, int wParam, int nParam1, int nParam2, int nParam3, string pszMsg);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TBaseObject_Ability(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TBaseObject_WAbility(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern void M2Server_EncodeBuffer(string src, int byteCount, string outData);

        [DllImport("M2Server.exe")]
        public static extern void M2Server_DecodeBuffer(string src, int byteCount, string outData);

        #region 食品

        [DllImport("M2Server.exe")]
        public static extern void TBaseObject_IncHealthSpell(IntPtr baseObject, int hp, int mp);

        #endregion 食品

        #region 状态

        [DllImport("M2Server.exe")]
        public static extern void TBaseObject_RecalcAbilitys(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern string TPlayObject_sIPaddr(IntPtr playObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TBaseObject_nHealthRecover(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TBaseObject_nSpellRecover(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TBaseObject_btAntiPoison(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TBaseObject_nPoisonRecover(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TBaseObject_nAntiMagic(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TBaseObject_nLuck(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TBaseObject_nHitSpeed(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boTeleport(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boParalysis(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boUnParalysis(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boRevival(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boUnRevival(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boFlameRing(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boRecoveryRing(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boAngryRing(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boMagicShield(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boUnMagicShield(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boMuscleRing(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boFastTrain(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boProbeNecklace(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boGuildMove(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_bopirit(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boSupermanItem(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boExpItem(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boPowerItem(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_rExpItem(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_rPowerItem(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boNoDropItem(IntPtr baseObject);

        [DllImport("M2Server.exe")]
        public static extern IntPtr TSmartObject_boNoDropUseItem(IntPtr baseObject);

        #endregion 状态

        /// <summary>
        /// The action and condition command handlers are created by InitPlug only when
        /// EventUserCmd.EventUserCmds has at least one entry; otherwise both stay null, and UnInit
        /// checks for that.
        /// </summary>
        public static MirUserCmdEvent ActionMirUserCmdEvent { get; set; }

        public static MirUserCmdEvent ConditionMirUserCmdEvent { get; set; }

        /// <summary>
        /// Created on every InitPlug whose configuration chain succeeds.
        /// </summary>
        public static UserAttributeEvent UserAttributeEvent { get; set; }

        public static RecalcAbilitysEvent RecalcAbilitysEvent { get; set; }

        /// <summary>
        /// Private, unlike the other event holders. Only InitPlug creates it and only UnInit
        /// disposes it.
        /// </summary>
        private static AttackEvent AttackEvent { get; set; }
        /// <summary>
        /// On success it returns the configured module name, and in every other case it returns the
        /// error string. Progress and errors go to the host through OutMessage.
        /// </summary>
        public static string InitPlug(int AppHande, OutMessage MsgProc, int FindProc, int SetProc, int FindOBj)
        {
            // Stored first because OutMessage drops everything while OutMessageFunc is null, and
            // the loading messages below depend on it.
            OutMessageFunc = MsgProc;
            OutMessage("Start loading module...", 0);
            try {
                // The configuration root comes from this assembly's folder, the config file name
                // and the host's environment directory. The menu and event objects are built only
                // when the Register…Execute chain returns true.
                if (ConfigHelper.ConfigInit(GetAssemblyPath(), ConfigConst.configFile, M2Server_TConfig_sEnvirDir())
                    .Register(LogHelper.Register)
                    .Register(LeastCacheFactory.Register)
                    .Register(SqlFactory.Register)
                    .Register(PointManagent.Register)
                    .Register(EventUserCmd.Register)
                    .Register(SchedulerFactory.Register)
                    .Register(MirPlugin.Event.UserAttributeCacheFactory.Register)
                    .Register(AttributePosition.Register)
                    .Register(DataCacheFactory.Register)
                    .Execute()) {
                    // CreateMenu catches its own exceptions, so a menu failure is logged but does
                    // not stop the event objects below from being created.
                    CreateMenu();
                    if (EventUserCmd.EventUserCmds.Count > 0)
                    {
                        ActionMirUserCmdEvent = new MirUserCmdEvent(UserCmdType.Action);
                        ConditionMirUserCmdEvent = new MirUserCmdEvent(UserCmdType.Condition);
                    }
                    UserAttributeEvent = new UserAttributeEvent();
                    RecalcAbilitysEvent = new RecalcAbilitysEvent();
                    AttackEvent = new AttackEvent();

                    // The version is read from the executing assembly by reflection. The host
                    // receives the configured module name as the return value.
                    LogHelper.Info("Version:" + Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    return ConfigConst.GetConfig(ConfigConst.moduleName);
                }
                // Reached when the chain returns false; no event object is created on this path.
                OutMessage("loding module error !", 0);
                return "loding module error !";       
            } catch (NullReferenceException ex) {
                OutMessage("loading module error ex:" + ex.Message, 0);                
                OutMessage(ex.StackTrace, 0);
            } catch (Exception ex) {
                OutMessage("loading module error ex:" + ex.Message, 0);
            }
            return "loding module error !";
        }

        private static string GetAssemblyPath()
        {
            string fullName = Assembly.GetExecutingAssembly().CodeBase;
            fullName = fullName.Substring("file:///".Length, fullName.Length - "file:///".Length);
            string[] fullNames = fullName.Split('/');
            string Path = "";
            // Stops before the last part, which is the file name, and appends a slash after each
            // part it keeps.
            for (int i = 0; i < fullNames.Length - 1; i++) {
                Path += (fullNames[i] + "/");
            }
            return Path;
        }

        /// <summary>
        /// 获取机器编号
        /// </summary>
        /// <returns></returns>
        public string GetBIOSSerialNumber() {
            // Queries WMI's Win32_BIOS class. If several objects come back, the loop keeps the
            // last serial; if none come back, the result is the empty initial value.
            try {
                //创建ManagementObjectSearcher类的一个实例并指定一个查询
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * From Win32_BIOS"))
                using (ManagementObjectCollection moc = mos.Get()) {
                    string serial = "";
                    //获取或设置用于执行查询的ManagementObject集合
                    foreach (ManagementObject mo in moc) {
                        // A missing SerialNumber value makes ToString throw, and the catch turns
                        // that, like any other WMI failure, into an empty string.
                        serial = mo["SerialNumber"].ToString().Trim();
                    }

                    return serial;
                }
            } catch {
                return "";
            }
        }

        /// <summary>
        /// Disposes each event holder that is not null. The command handlers can be null here when
        /// no user commands were registered during InitPlug.
        /// </summary>
        public static void UnInit()
        {
            if (ActionMirUserCmdEvent != null) ActionMirUserCmdEvent.Dispose();
            if (ConditionMirUserCmdEvent != null) ConditionMirUserCmdEvent.Dispose();
            if (UserAttributeEvent != null) UserAttributeEvent.Dispose();
            if (RecalcAbilitysEvent != null) RecalcAbilitysEvent.Dispose();
            if (AttackEvent != null) AttackEvent.Dispose();

            LogHelper.Msg("Uninstall module success");
        }

        /// <summary>
        /// Maps a configured key to a menu caption and its action. CreateMenu fills it, each menu
        /// click looks up its key here, and the execute-all entry walks it. Keys come from
        /// configuration, so two entries configured with the same key make Add throw.
        /// </summary>
        public static Dictionary<string,Tuple<string,Action>> ExecuteClickMapping = new Dictionary<string,Tuple<string,Action>>();

        /// <summary>
        /// Keeps the click delegates handed to the host menu alive.
        /// </summary>
        private static List<MenuClickAction> MenuClickActions = new List<MenuClickAction>();

        /// <summary>
        /// Finds or creates the plug-in's submenu in the host's main menu, registers the built-in
        /// cache and log actions in ExecuteClickMapping, then adds one submenu entry per mapping.
        /// Any exception, such as a duplicate key from Add, is logged, and the remaining steps are
        /// skipped.
        /// </summary>
        public static void CreateMenu()
        {
            try
            {
                // The lookup order is a top-level item whose caption contains 工具, then, inside it,
                // an item whose caption contains try plugin.
                IntPtr menuItem = TMainMenu_MenuItem();
                IntPtr childItem = IntPtr.Zero;
                if (menuItem != IntPtr.Zero)
                {
                    childItem = GetMenu(menuItem, "工具");
                }
                // When "工具" is not found, childItem stays zero, so the "try plugin" lookup is skipped
                // and the item is inserted into the top-level menu instead.
                if (childItem != IntPtr.Zero)
                {
                    menuItem = childItem;
                    childItem = GetMenu(menuItem, "try plugin");
                }
                if (childItem != IntPtr.Zero)
                {
                    menuItem = childItem;
                }
                else {
                    // The new item goes at count - 1, just before the current last item: with five
                    // items it takes index 4 and the old last item moves to 5. Insert's return
                    // value becomes the parent for the entries added below. Because GetMenu
                    // matches with Contains, a later call finds the inserted caption try
                    // plugin(&S) by name.
                    int count = TMainMenu_MenuItem_Count(menuItem);
                    menuItem = TMainMenu_MenuItem_Insert(menuItem, count - 1, ToPChar("try plugin(&S)"), null, IntPtr.Zero);
                }

                // The null checks on SQLValue.Instance and the other singletons make a click do
                // nothing rather than throw when that instance does not exist.
                ExecuteClickMapping.Add(ConfigConst.GetConfig(ConfigConst.SQLValueCache.Guid), Tuple.Create<string,Action>(ConfigConst.GetConfig(ConfigConst.SQLValueCache.Name), delegate {
                    if (SQLValue.Instance != null) {
                        SQLValue.Instance.Clear(string.Empty);
                    }
                }));

                ExecuteClickMapping.Add(ConfigConst.GetConfig(ConfigConst.ResourceCache.Guid), Tuple.Create<string,Action>(ConfigConst.GetConfig(ConfigConst.ResourceCache.Name), delegate {
                    DataCacheFactory.ClearResourceCacheItems();
                }));

                ExecuteClickMapping.Add(ConfigConst.GetConfig(ConfigConst.LRUCache.Guid), Tuple.Create<string,Action>(ConfigConst.GetConfig(ConfigConst.LRUCache.Name), delegate {
                    LeastCacheFactory.ClearLFUCache();
                }));
                
                ExecuteClickMapping.Add(ConfigConst.GetConfig(ConfigConst.PointManagentCache.Guid), Tuple.Create<string,Action>(ConfigConst.GetConfig(ConfigConst.PointManagentCache.Name), delegate {
                    if (PointManagent.Instance != null) {
                        PointManagent.Instance.Init();
                    }
                }));

                ExecuteClickMapping.Add(ConfigConst.GetConfig(ConfigConst.clearAttribute.Guid), Tuple.Create<string, Action>(ConfigConst.GetConfig(ConfigConst.clearAttribute.Name), delegate
                {
                    if (AttributePosition.Instance != null)
                    {
                        AttributePosition.Instance.Clean();
                    }
                }));

                // Runs every other entry through ExecuteClick. It skips itself, which would
                // recurse, the debug toggle, and any entry with an empty key, an empty caption or
                // a null action. The mapping is read at click time, so entries added after this
                // one, such as clear log, are included. Each entry logs its own result, so one
                // failure does not stop the rest.
                ExecuteClickMapping.Add(ConfigConst.GetConfig(ConfigConst.executeAll.Guid), Tuple.Create<string, Action>(ConfigConst.GetConfig(ConfigConst.executeAll.Name), delegate {
                    foreach (KeyValuePair<string, Tuple<string, Action>> item in ExecuteClickMapping) {
                        if (item.Key != ConfigConst.GetConfig(ConfigConst.debugCache.Guid) && item.Key != ConfigConst.GetConfig(ConfigConst.executeAll.Guid) && item.Value.Item2 != null && !string.IsNullOrEmpty(item.Key) && !string.IsNullOrEmpty(item.Value.Item1)) {
                            ExecuteClick(item.Key);
                        }
                    }
                }));

                ExecuteClickMapping.Add(ConfigConst.GetConfig(ConfigConst.clearLog.Guid), Tuple.Create<string,Action>(ConfigConst.GetConfig(ConfigConst.clearLog.Name), delegate {
                    LogHelper.Clear();
                }));
                
                ExecuteClickMapping.Add(ConfigConst.GetConfig(ConfigConst.debugCache.Guid), Tuple.Create<string,Action>(ConfigConst.GetConfig(ConfigConst.debugCache.Name), delegate {
                    // Flips the setting: if debug currently reads true, 0 is stored, otherwise 1.
                    // The log line reads the setting again, so it reports the new state.
                    ConfigHelper.Instance.Set(ConfigConst.debug, ConfigHelper.GetBool(ConfigHelper.Instance, ConfigConst.debug) ? "0" : "1");
                    LogHelper.Msg("change Debug status:" + (ConfigHelper.GetBool(ConfigHelper.Instance, ConfigConst.debug) ? "active" : "inactive"));
                }));

                // Each entry goes under the plug-in's menu item; its click runs ExecuteClick.
                foreach (var item in ExecuteClickMapping) {
                    // Copied into a local so each lambda captures its own key.
                    var guid = item.Key;
                    MenuClickAction click = () => ExecuteClick(guid);
                    // Without this list, nothing managed would reference the lambdas after the
                    // loop, and the function pointers held by the host menu could outlive them.
                    MenuClickActions.Add(click);
                    // ToPChar copies the caption into unmanaged ANSI memory before the call.
                    TMainMenu_MenuItem_Add(menuItem, ToPChar(item.Value.Item1), click, IntPtr.Zero);
                }

                LogHelper.Info("Load the custom menu successfully...");
            }
            catch(Exception ex)
            {
                LogHelper.Msg(ex.Message);
            }
        }

        /// <summary>
        /// Serves both menu clicks and the execute-all entry. A key that is present, other than the
        /// literal -, runs its action and logs success, or logs the exception's message and stack
        /// trace. An absent key, or -, only logs that it was not found.
        /// </summary>
        public static void ExecuteClick(string guid) {
            if (ExecuteClickMapping.ContainsKey(guid) && guid != "-") {
                var item = ExecuteClickMapping[guid];
                LogHelper.Debug("execute click by :" + item.Item1);
                try{
                    item.Item2();
                    LogHelper.Msg(item.Item1 + " successfully");
                }catch(Exception ex) {
                    LogHelper.Msg(item.Item1 + " error,ex:" + ex.Message);
                    LogHelper.Warn(item.Item1 + " error," + ex.StackTrace);
                }
            }else {
                LogHelper.Msg("execute click by :" + guid + " but not find key");
            }
        }

        /// <summary>
        /// 获取属性重算结束后执行的事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<ObjectAction, Action<ObjectAction>> GetStopRecalcAbilitysEvent() {
            // Like each Get…Event helper below, this pairs the handler the host holds for one
            // hook, read once at call time, with the setter that installs a replacement. A caller
            // can therefore keep the previous handler and put its own in place.
            return new Tuple<ObjectAction, Action<ObjectAction>>(GetHookStopRecalcAbilitys(), SetHookStopRecalcAbilitys);
        }

        /// <summary>
        /// 获取用户登录完后执行的事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<ObjectAction, Action<ObjectAction>> GetUserLogin4Event()
        {
            return new Tuple<ObjectAction, Action<ObjectAction>>(GetHookUserLogin4(), SetHookUserLogin4);
        }

        /// <summary>
        /// 获取用户登录开始时执行事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<ObjectAction, Action<ObjectAction>> GetUserLogin1Event()
        {
            return new Tuple<ObjectAction, Action<ObjectAction>>(GetHookUserLogin1(), SetHookUserLogin1);
        }

        /// <summary>
        /// 获取角色死后想变幽灵执行的事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<ObjectAction, Action<ObjectAction>> GetBaseObjectMakeGhostEvent()
        {
            return new Tuple<ObjectAction, Action<ObjectAction>>(GetHookBaseObjectMakeGhost(), SetHookBaseObjectMakeGhost);
        }

        /// <summary>
        /// 获取任角色创建后执行的事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<ObjectAction, Action<ObjectAction>> GetBaseObjectCreateEvent()
        {
            return new Tuple<ObjectAction, Action<ObjectAction>>(GetHookBaseObjectCreate(), SetHookBaseObjectCreate);
        }

        /// <summary>
        /// 获取任务类型脚本指令动作事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<ExecuteUserCmd, Action<ExecuteUserCmd>> GetQuestActionProcessEvent()
        {
            return new Tuple<ExecuteUserCmd, Action<ExecuteUserCmd>>(GetHookQuestActionProcess(), SetHookQuestActionProcess);
        }

        /// <summary>
        /// 获取任务类型脚本指令动作名称加载完执行事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<OutUserCmd, Action<OutUserCmd>> GetLoadQuestActionCmdEvent()
        {
            return new Tuple<OutUserCmd, Action<OutUserCmd>>(GetHookLoadQuestActionCmd(), SetHookLoadQuestActionCmd);
        }

        /// <summary>
        /// 获取任务条件脚本指令动作事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<ExecuteUserCmd, Action<ExecuteUserCmd>> GetQuestConditionProcessEvent()
        {
            return new Tuple<ExecuteUserCmd, Action<ExecuteUserCmd>>(GetHookQuestConditionProcess(), SetHookQuestConditionProcess);
        }

        /// <summary>
        /// 获取任务条件脚本指令动作名称加载完执行事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<OutUserCmd, Action<OutUserCmd>> GetLoadQuestConditionCmdEvent()
        {
            return new Tuple<OutUserCmd, Action<OutUserCmd>>(GetHookLoadQuestConditionCmd(), SetHookLoadQuestConditionCmd);
        }

        /// <summary>
        /// 获取角色攻击前的事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<AttackActionMagic, Action<AttackActionMagic>> GetObjectAttackEvent()
        {
            return new Tuple<AttackActionMagic, Action<AttackActionMagic>>(GetHookObjectAttack(), SetHookObjectAttack);
        }

        /// <summary>
        /// 获取魔法攻击前的事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<AttackActionMagic, Action<AttackActionMagic>> GetObjectMagicAttackEvent()
        {
            return new Tuple<AttackActionMagic, Action<AttackActionMagic>>(GetHookObjectMagicAttack(), SetHookObjectMagicAttack);
        }

        /// <summary>
        /// 获取 Struck 攻击后事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<StruckAction, Action<StruckAction>> GetObjectStruckEvent()
        {
            return new Tuple<StruckAction, Action<StruckAction>>(GetHookObjectStruck(),SetHookObjectStruck);
        }

        
        /// <summary>
        /// Same pairing for the magic-struck hook: the current StruckActionMagic handler and its
        /// setter.
        /// </summary>
        public static Tuple<StruckActionMagic, Action<StruckActionMagic>> GetObjectMagicStruckEvent() {
            return new Tuple<StruckActionMagic, Action<StruckActionMagic>>(GetHookObjectMagicStruck(), SetHookObjectMagicStruck);
        }

        /// <summary>
        /// 获取消息开始事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<ServcerMessage, Action<ServcerMessage>> GetPlayObjectFilterStartOperateMessage() {
            // Uses the delegate-returning import, not the IntPtr variant declared as
            // GetHookPlayObjectFilterStartOperateMessageA.
            return new Tuple<ServcerMessage, Action<ServcerMessage>>(GetHookPlayObjectFilterStartOperateMessage(), SetHookPlayObjectFilterStartOperateMessage);
        }

        /// <summary>
        /// 获取消息结束事件
        /// </summary>
        /// <returns></returns>
        public static Tuple<ServcerMessage, Action<ServcerMessage>> GetPlayObjectFilterStopOperateMessage() {
            return new Tuple<ServcerMessage, Action<ServcerMessage>>(GetHookPlayObjectFilterStopOperateMessage(), SetHookPlayObjectFilterStopOperateMessage);
        }

        /// <summary>
        /// Returns the first child, in host index order, whose caption contains str as a substring,
        /// or IntPtr.Zero when none does or the item has no children. Substring matching is why try
        /// plugin(&amp;S) is found when searching for try plugin.
        /// </summary>
        private static IntPtr GetMenu(IntPtr menuItem, string str)
        {
            int count = TMainMenu_MenuItem_Count(menuItem);
            for (int i = 0; i < count; i++)
            {
                IntPtr Child = TMainMenu_MenuItem_Get(menuItem, i);
                string caption = IntptrToString(TMainMenu_MenuItem_GetCaption(Child));
                if (caption.Contains(str))
                {
                    return Child;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Estimates the byte length of a message for the host. ASCIIEncoding replaces each
        /// non-ASCII character with ? (63), and each 63 counts as two bytes. For ab中 the bytes are
        /// 97, 98 and 63, giving 1 + 1 + 2 = 4; an empty string returns 0 before any encoding.
        /// </summary>
        public static int GetLength(string str)
        {
            // 计算带汉字字符串长度
            if (str.Length == 0) return 0;
            ASCIIEncoding encoding = new ASCIIEncoding();
            // 得到字符串长度
            int byteLen = 0;
            // 参数str是你所要检测的字符串
            byte[] bytes = encoding.GetBytes(str);
            for (int i = 0; i < bytes.Length; i++) {
                // 因为是双字节所以asll返回值是63
                if (bytes[i] == 63) {
                    byteLen += 2;
                } else {
                    byteLen += 1;
                }
            }
            return byteLen;
        }

        /// <summary>
        /// Passes msg to the host with its GetLength count and the caller's mode, then mirrors it
        /// to the debug log. Both are skipped until InitPlug has stored the callback.
        /// </summary>
        public static void OutMessage(string msg,int mode)
        {
            if (OutMessageFunc != null) {
                OutMessageFunc(msg, GetLength(msg), mode);
                LogHelper.Debug(msg);
            }
        }

        /// <summary>
        /// Allocates an ANSI copy of str in unmanaged memory through Marshal.StringToHGlobalAnsi
        /// and returns its address for the menu and message imports.
        /// </summary>
        public static IntPtr ToPChar(string str) {
            return Marshal.StringToHGlobalAnsi(str);
        }

        /// <summary>
        /// Reads a zero-terminated ANSI string at the pointer; a zero pointer yields null.
        /// </summary>
        public static string IntptrToString(IntPtr str) {
            return Marshal.PtrToStringAnsi(str);
        }      
    }
}
