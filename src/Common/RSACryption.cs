using System;
using System.Management;
using System.Net;
using System.Text;

namespace MirPlugin.Common
{
    /// <summary>
    /// Download, disk serial and the decryption of the licence and of hidden resources. The two
    /// decrypt methods are not part of this build: they throw NotSupportedException.
    /// </summary>
    public class RSACryption
    {
        public string DownloadFile(string url)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url);
            }
        }

        /// <summary>
        /// 获取硬盘序列号, "" when none can be read
        /// </summary>
        public string GetHardDiskSerialNumber()
        {
            try
            {
                string serial = "";
                ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * From Win32_PhysicalMedia");
                foreach (ManagementObject mo in mos.Get())
                {
                    serial = Convert.ToString(mo["SerialNumber"]).Trim();
                    if (serial != "") break;
                }
                return serial;
            }
            catch
            {
                return "";
            }
        }

        public string AESDecrypt(string text, string key, string iv = null)
        {
            throw new NotSupportedException("AES decryption is not available in this build");
        }

        public string RsaDecrypt(string text, string key)
        {
            throw new NotSupportedException("RSA decryption is not available in this build");
        }
    }
}
