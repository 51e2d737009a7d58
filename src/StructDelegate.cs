using System;

namespace MirPlugin
{
    /// <summary>
    /// 菜单点击委托
    /// </summary>
    public delegate void MenuClickAction();

    /// <summary>
    /// 输出消息委托
    /// </summary>
    public delegate void OutMessage(String msg, int len, int mode);

    /// <summary>
    /// 输出控制台消息命令委托方法
    /// 返回值 0为没有处理 1 为处理
    /// </summary>
    public delegate int OutUserCmd(String msg);

    /// <summary>
    /// 注册攻击委托（玩家攻击怪物的 参数 1.玩家对象 2.怪 X 3.怪Y 4 ，方向 5,伤害）
    /// </summary>
    /// <param name="baseObject">玩家对象的指针</param>
    /// <param name="attackBaseObject">被打对象的怪指针</param>
    /// <param name="nX">Ｘ坐标</param>
    /// <param name="Ny">Ｙ坐标</param>
    /// <param name="btDir">方向码</param>
    /// <param name="nDamage">怪物受到的伤害值</param>
    public delegate int AttackAction(IntPtr baseObject, IntPtr attackBaseObject, int nX, int Ny, byte btDir, int nDamage);

    /// <summary>
    /// 注册攻击委托,人物使用魔法攻击怪物的调用
    /// </summary>
    /// <param name="baseObject">玩家对象指针</param>
    /// <param name="attackBaseObject">怪物对象指针</param>
    /// <param name="nX">当前位置X坐标</param>
    /// <param name="Ny">当前位置Y坐标</param>
    /// <param name="btDir">人对怪物方向码</param>
    /// <param name="wMagicID">魔法ID</param>
    /// <param name="nDamage">产生的伤害值</param>
    public delegate int AttackActionMagic(IntPtr baseObject, IntPtr attackBaseObject, int nX, int Ny, byte btDir, short wMagicID, int nDamage);

    /// <summary>
    /// 怪攻击人物的委托方法
    /// </summary>
    /// <param name="baseObject">玩家对象指针</param>
    /// <param name="attackBaseObject">怪物对象指针</param>
    /// <param name="nX">当前位置X坐标</param>
    /// <param name="Ny">当前位置Y坐标</param>
    /// <param name="btDir">人对怪物方向码</param>
    public delegate Boolean StruckAction(IntPtr baseObject, IntPtr attackBaseObject, int nX, int Ny, byte btDir);

    /// <summary>
    /// 怪使用魔法攻击人的委托
    /// </summary>
    /// <param name="baseObject">玩家对象指针</param>
    /// <param name="attackBaseObject">怪物对象指针</param>
    /// <param name="nX">当前位置X坐标</param>
    /// <param name="Ny">当前位置Y坐标</param>
    /// <param name="btDir">人对怪物方向码</param>
    /// <param name="wMagicID">魔法ID</param>
    public delegate Boolean StruckActionMagic(IntPtr baseObject, IntPtr attackBaseObject, int nX, int Ny, byte btDir, short wMagicID);

    /// <summary>
    /// 控制台回调命令
    /// </summary>
    public delegate Boolean ServcerMessage(IntPtr baseObject, Int16 wIdent, int wParam, int nParam1, int nParam2, int nParam3, IntPtr MsgObject, Int64 dwDeliveryTime, string pszMsg);

    /// <summary>
    /// 控制台调用自定义动作
    /// </summary>
    public delegate void ServcerMessageAction(IntPtr baseObject, Int16 wIdent,int map,int x,int y);


    /// <summary>
    /// 方法点击默认否处理的返回值
    /// </summary>
    /// <param name="baseObject">人物的信息</param>
    public delegate Boolean ObjectAction(IntPtr baseObject);

    /// <summary>
    /// 共享内存的记录掩体类
    /// </summary>
    public struct TShareMemoryManage
    {
        /// <summary>
        /// Fields use the default sequential layout, so their order and count define the marshalled
        /// layout; keep all four pointers in this order.
        /// </summary>
        public IntPtr GetMem;

        public IntPtr FreeMem;

        public IntPtr AllocMem;

        public IntPtr ReallocMem;
    }

    /// <summary>
    /// 全局对话框回调方法
    /// </summary>
    public delegate void UserSelectAction(int MerChant, IntPtr PlayObject, string pszLabel, string pszData);

    /// <summary>
    /// Sequential layout of one int and four Int16 fields with no padding between them; reordering
    /// or resizing a field changes every offset after it.
    /// </summary>
    public struct _TDEFAULTMESSAGE
    {
        /// <summary>
        /// Offsets: nRecog 0, wIdent 4, wParam 6, wTag 8, wSeries 10, giving 4 + 4*2 = 12 bytes.
        /// </summary>
        public int nRecog;

        public Int16 wIdent;

        public Int16 wParam;

        public Int16 wTag;

        public Int16 wSeries;
    }

    /// <summary>
    /// 用户命令类型
    /// </summary>
    public enum UserCmdType
    {
        /// <summary>
        /// 条件
        /// </summary>
        Condition,

        /// <summary>
        /// 动作
        /// </summary>
        Action
    }



}
