/*
 * Declares an empty class that has only a parameterless constructor.
 */
using MirPlugin.Data;

namespace MirPlugin.Common
{
    public class UserCmdHelper
    {
        #region 构造函数
        public UserCmdHelper()
        {

        }
        #endregion
    }
}
