/*
 * Scheduled job whose Execute makes the robot NPC send every user from the user cache to the label
 * in gotoStr. It does nothing when the cache returns null.
 */
using FluentScheduler;

namespace MirPlugin.Common
{
    public class RebotJob : IJob
    {
        public string gotoStr { get; set; }

        public void Execute()
        {
            var normNpc = OutDLL.TUserEngine_RobotNPC();
            var users = UserCacheFactory.GetUsers();
            if (users != null)
            {
                foreach (var item in users)
                {
                    OutDLL.TNormNpc_GotoLable(normNpc, item, gotoStr, false);
                }
            }
        }
    }
}
