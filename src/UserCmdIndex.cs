/*
 * Hands out increasing integer identities for player commands. It starts from the configured
 * value, or from 65536 when that value is not positive, and each read of Identity returns the
 * current value and advances it under a lock.
 */
namespace MirPlugin
{
    /// <summary>
    /// 玩家指令前台处理全局序列生成类
    /// </summary>
    public static class UserCmdIndex
    {
        private static int UserCmdIdentityIndex { get; set; } = 65536;

        private static object lockObj;

        static UserCmdIndex()
        {
            lockObj = new object();
            lock (lockObj)
            {
                int value = ConfigHelper.GetInt(ConfigHelper.Instance, ConfigConst.userCmdIdentityIndex);
                if (value <= 0)
                {
                    value = 65536;
                }
                UserCmdIdentityIndex = value;
            }
        }
        //玩家指令的全局序列
        public static int Identity
        {
            get
            {
                lock (lockObj)
                {
                    // Post-increment returns the old value first, e.g. reads give 65536 and then
                    // 65537.
                    return UserCmdIdentityIndex++;
                }
            }
        }
    }
}
