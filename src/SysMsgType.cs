/*
 * Lists nine message kinds for system console output, numbered 0 to 8 in declaration order.
 */
namespace MirPlugin
{
    /// <summary>
    /// 输出系统控制台的消息
    /// </summary>
    public enum SysMsgType
    {
        t_Notice,

        t_Hint,

        t_System,

        t_Say,

        t_Mon,

        t_GM,

        t_Cust,

        t_Castle,

        t_Char
    }
}
