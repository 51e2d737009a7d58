using System;
using System.Linq;

namespace MirPlugin
{
    /// <summary>
    /// HardDisk硬盘,sign签名,Version版本号
    /// </summary>
    public class OfflineAuthentication
    {
        /// <summary>
        /// 硬盘序列号
        /// </summary>
        public string HardDisk { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string Signature { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 控制是否解密base64密码
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 当前帐号
        /// </summary>
        public string Appid { get; set; }

        /// <summary>
        /// 有效期时间
        /// </summary>
        public long Timestamp { get; set; }

        /// <summary>
        /// SQLite 加密方式
        /// </summary>
        public string Passwrod { get; set; }

        /// <summary>
        /// 引擎资源存储位置
        /// </summary>
        public string ResourcePath { get; set; }

        /// <summary>
        /// The field order and the "&amp;" separator define the signed text. Changing either stops
        /// existing signatures from matching. A null field becomes an empty entry, as in
        /// "a&amp;&amp;0&amp;&amp;1000".
        /// </summary>
        public override string ToString()
        {
            return String.Join("&", new[] { HardDisk, Version, Type.ToString(), Appid, Timestamp.ToString() });
        }
    }
}
