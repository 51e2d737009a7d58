/*
 * Declares an empty class that has only a parameterless constructor.
 */
using System.IO.Compression;

namespace MirPlugin.Common
{
    public class ZipUtility
    {
        #region 构造函数
        public ZipUtility()
        {

        }
        #endregion
    }
}
