using System;
using System.Runtime.InteropServices;

namespace MirPlugin
{
    /// <summary>
    /// 该委托是自定义命令处理委托
    /// nCmdCode是你在这一行定义的条件码或动作码
    ///           UserCmd IMG_INGOT5 UserCmd_INGOT5 True
    /// </summary>
    /// <param name="PlayObject">玩家对象指针</param>
    /// <param name="BaseObject">条件对象的指针</param>
    /// <param name="nCmdCode">条件码或动作码</param>
    /// <param name="sParam1">第1个动作指令后的字符串参数</param>
    /// <param name="sParam2">第2个动作指令后的字符串参数</param>
    /// <param name="sParam3">第3个动作指令后的字符串参数</param>
    /// <param name="sParam4">第4个动作指令后的字符串参数</param>
    /// <param name="sParam5">第5个动作指令后的字符串参数</param>
    /// <param name="sParam6">第6个动作指令后的字符串参数</param>
    /// <param name="sParam7">第7个动作指令后的字符串参数</param>
    /// <param name="sParam8">第8个动作指令后的字符串参数</param>
    /// <param name="sParam9">第9个动作指令后的字符串参数</param>
    /// <param name="sParam10">第10个动作指令后的字符串参数</param>
    /// <param name="nParam1">第1个动作指令后的数值参数</param>
    /// <param name="nParam2">第2个动作指令后的数值参数</param>
    /// <param name="nParam3">第3个动作指令后的数值参数</param>
    /// <param name="nParam4">第4个动作指令后的数值参数</param>
    /// <param name="nParam5">第5个动作指令后的数值参数</param>
    /// <param name="nParam6">第6个动作指令后的数值参数</param>
    /// <param name="nParam7">第7个动作指令后的数值参数</param>
    /// <param name="nParam8">第8个动作指令后的数值参数</param>
    /// <param name="nParam9">第9个动作指令后的数值参数</param>
    /// <param name="nParam10">第10个动作指令后的数值参数</param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool ExecuteUserCmd(
        IntPtr npc,
        IntPtr PlayObject,
        IntPtr BaseObject,
        int nCmdCode,
        String sRawParam1,
        String sRawParam2,
        String sRawParam3,
        String sRawParam4,
        String sRawParam5,
        String sRawParam6,
        String sRawParam7,
        String sRawParam8,
        String sRawParam9,
        String sRawParam10,
        string sParam1,
        int nParam1,
        string sParam2,
        int nParam2,
        string sParam3,
        int nParam3,
        string sParam4,
        int nParam4,
        string sParam5,
        int nParam5,
        string sParam6,
        int nParam6,
        string sParam7,
        int nParam7,
        string sParam8,
        int nParam8,
        string sParam9,
        int nParam9,
        string sParam10,
        int nParam10
        );
}
