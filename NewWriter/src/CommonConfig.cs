/*
 * Keeps program-wide settings in public static fields, which any code may reassign at run time,
 * and adds shared helpers: an MD5 hex digest, a DES round trip between UTF-8 text and Base64 with
 * one fixed key and IV, and lookups for a process and for registry keys.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace NewWriter
{
    /// <summary>
    /// 全局配置与通用方法
    /// </summary>
    public class CommonConfig
    {
        /// <summary>
        /// 素材分类，顺序即 Page_Local 的选项卡顺序
        /// </summary>
        public static string[] SortName = { "全部", "常识", "提纲", "词语", "警句", "经典", "范文" };

        /// <summary>
        /// Page_Web's status text adds a + once a search returns at least this many rows, so 200
        /// rows shows 共搜到200+条结果.
        /// </summary>
        public static int MAX_LOCAL = 200;
        public static int MAX_TIAOZHAN = 50;
        /// <summary>
        /// 搜索框停止输入多少毫秒后开始搜索
        /// </summary>
        public static int TIME_DELAY = 600;
        /// <summary>
        /// 多少毫秒取一次系统消息
        /// </summary>
        public static int TIME_DIF_MSG = 60000;

        //会员价格，以网站返回为准
        public static int YearPrice = 99;
        public static int ForeverPrice = 299;

        public static string STR_TIP_NEED_LOGIN = "请先登录！";
        public static string STR_TIP_NEED_VIP = "此功能仅限会员使用，请升级会员！";
        public static string UPDATE_EXE_NAME = "writerupdate.exe";

        //备份文件的DES密钥和向量
        private static byte[] DES_KEY = Encoding.ASCII.GetBytes("6dGwBlv1");
        /// <summary>
        /// Both arrays are 8 ASCII bytes, the DES key and block size, and text encrypted with one
        /// pair will not decrypt with another.
        /// </summary>
        private static byte[] DES_IV = Encoding.ASCII.GetBytes("Wr1ter6d");

        /// <summary>
        /// Each of the 16 digest bytes becomes two lowercase hex digits, so the result is always 32
        /// characters long; for example, byte 0x0A gives 0a.
        /// </summary>
        public static string GetMd5Hash(string strInput)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(strInput));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in data)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The default CBC mode with PKCS7 padding fills whole 8-byte blocks, so 5 UTF-8 bytes
        /// encrypt to 8 bytes, which Base64 writes as 12 characters.
        /// </summary>
        public static string DESEncrypt(string strText)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                byte[] data = Encoding.UTF8.GetBytes(strText);
                byte[] result = des.CreateEncryptor(DES_KEY, DES_IV).TransformFinalBlock(data, 0, data.Length);
                return Convert.ToBase64String(result);
            }
        }

        public static string DESDecrypt(string strText)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                // Text that is not Base64 throws FormatException here, and data made with another
                // key usually throws CryptographicException at the padding check below.
                byte[] data = Convert.FromBase64String(strText);
                byte[] result = des.CreateDecryptor(DES_KEY, DES_IV).TransformFinalBlock(data, 0, data.Length);
                return Encoding.UTF8.GetString(result);
            }
        }

        /// <summary>
        /// WPS文字是否正在运行
        /// </summary>
        public static bool isRunWps()
        {
            return Process.GetProcessesByName("wps").Length > 0;
        }

        /// <summary>
        /// 注册表中WPS安装项的个数，大于0表示已安装
        /// </summary>
        public static int ExistsRegedit()
        {
            int intCount = 0;
            string[] arrKeys = { @"SOFTWARE\Kingsoft\Office", @"SOFTWARE\WOW6432Node\Kingsoft\Office" };
            // Two paths under two hives give a count from 0 to 4; OpenSubKey returns null for a
            // missing key, which is then simply not counted.
            foreach (RegistryKey root in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                foreach (string strKey in arrKeys)
                {
                    using (RegistryKey key = root.OpenSubKey(strKey))
                    {
                        if (key != null)
                        {
                            intCount++;
                        }
                    }
                }
            }
            return intCount;
        }
    }
}
