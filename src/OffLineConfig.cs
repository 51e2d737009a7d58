    using MirPlugin.Common;
    using MirPlugin.Data;
    using System;
    using System.Security.Cryptography;
    using System.Text;
    namespace MirPlugin
    {
        //离线模式验证
        public class OfflineConfig : XmlConfig
        {
            /// <summary>
            /// Holds the decoded license. Get serves its password and resource path.
            /// </summary>
            private OfflineAuthentication OfflineAuthentication { get; set; }

            /// <summary>
            /// The password and resource path come from the license on first read and are cached.
            /// After a Refresh, the next read fills them again. Every other key comes from the
            /// .config file.
            /// </summary>
            public override string Get(string keyName)
            {
                if (keyName == ConfigConst.ResourcePassword && !ConfigMapping.ContainsKey(keyName))
                {
                    ConfigMapping.Add(keyName, OfflineAuthentication.Passwrod);
                }
                else if (keyName == ConfigConst.ResourcePath && !ConfigMapping.ContainsKey(keyName))
                {
                    ConfigMapping.Add(keyName, OfflineAuthentication.ResourcePath);
                }
                return base.Get(keyName);
            }

            /// <summary>
            /// The base class reads the ".config" file with the same base name. ext only selects
            /// the remote file name.
            /// </summary>
            public OfflineConfig(string baseDir, string xmlFile, string envirDir, string ext) : base(baseDir, xmlFile, envirDir, ".config")
            {
                try
                {
                    RSACryption hander = new RSACryption();
                    //获取硬盘序列号
                    var hardSeriNumber = hander.GetHardDiskSerialNumber();
                    if (string.IsNullOrEmpty(hardSeriNumber))
                    {
                        throw new Exception("Authentication failure");
                    }
                    var url = @"https://config.example/" + hardSeriNumber + ext;
                    //下载远程文件
                    var text = hander.DownloadFile(url);
                    //解码
                    text = hander.AESDecrypt(text, "AES_KEY_PLACEHOLDER");
                    //格式化
                    OfflineAuthentication = JsManage.Deserialize<OfflineAuthentication>(text);
                    //验证
                    if (OfflineAuthentication.HardDisk != hardSeriNumber)
                    {
                        throw new Exception("Authentication failure,Hardware code mismatch");
                    }
                    // A null Version throws at Replace below. That error is caught and rethrown
                    // like the others.
                    if (OfflineAuthentication.Version == "")
                    {
                        throw new Exception("Authentication failure,version mismatch");
                    }
                    // The version digits are joined, so "1.2.3" gives 123.
                    var vsion = ConvertClass.IntegerWrapper(OfflineAuthentication.Version.Replace(".", ""));
                    if (vsion < 100 && vsion > 200)
                    {
                        throw new Exception("Authentication failure,version mismatch");
                    }
                    // Timestamp is Unix seconds in UTC. The license holds only while the current
                    // time is strictly earlier.
                    if (!CheckExpiredTime(OfflineAuthentication.Timestamp))
                    {
                        throw new Exception("Authentication failure,Expiry of authorization ");
                    }
                    // The signature is the MD5 of the fields joined by
                    // OfflineAuthentication.ToString.
                    var signature = GetMD5(OfflineAuthentication.ToString());
                    if (OfflineAuthentication.Signature != signature)
                    {
                        throw new Exception("Authentication failure");
                    }
                }
                catch (Exception ex)
                {
                    // Every failure, including the checks above, surfaces with the "Authentication
                    // failure,ex:" prefix.
                    throw new Exception("Authentication failure,ex:" + ex.Message);
                }
            }

            /// <summary>
            /// MD5,转换为32位小写形式
            /// </summary>
            /// <param name="inputValue"></param>
            /// <returns></returns>
            private string GetMD5(string inputValue)
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(inputValue));
                    var result = BitConverter.ToString(data);
                    return result.Replace("-", "").ToLower();
                }
            }

            private bool CheckExpiredTime(double timestamp)
            {
                var utc = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                return utc < timestamp;
            }
        }
    }
