/*
 * Builds each portal address by appending a page name and query to WebUrl, so WebUrl must end with
 * a slash. Free text passes through Enc, while numeric user ids are appended as they are. The
 * current account and machine code come from UserUtil and SecretUtil at the moment each address is
 * built.
 */
using System.Configuration;
using System.Web;

namespace NewWriter
{
    /// <summary>
    /// 网站接口地址，根地址取自 App.config 的 WebUrl
    /// </summary>
    public class UrlUtil
    {
        /// <summary>
        /// Read once when the class is first used. A missing key leaves it null, and concatenating
        /// null then gives a bare relative address such as login.php?email=...
        /// </summary>
        public static string WebUrl = ConfigurationManager.AppSettings["WebUrl"];

        private static string Enc(string strValue)
        {
            // Null becomes an empty value. HttpUtility.UrlEncode writes spaces as + and reserved
            // characters as escapes, so "a b&c" becomes a+b%26c.
            return HttpUtility.UrlEncode(strValue ?? "");
        }

        private static string strUserId()
        {
            return UserUtil.longUserId.ToString();
        }

        public static string strLoginUrl(string strEmail, string strPwd)
        {
            // GetMachineCode can return an empty string, which yields mac= with no value.
            return WebUrl + "login.php?email=" + Enc(strEmail) + "&pwd=" + Enc(strPwd) + "&mac=" + Enc(SecretUtil.GetMachineCode());
        }

        public static string strUnLockPcUrl()
        {
            // Takes the stored UserUtil.strEmail rather than an argument, so it names whichever
            // account is current.
            return WebUrl + "unlock.php?email=" + Enc(UserUtil.strEmail);
        }

        public static string strGetImrpoveUrl()
        {
            return WebUrl + "improve.php?userid=" + strUserId() + "&mac=" + Enc(SecretUtil.GetMachineCode());
        }

        public static string strGetMsgUrl()
        {
            return WebUrl + "msg.php?userid=" + strUserId();
        }

        public static string strGetTiaoZhanUrl(string strKey)
        {
            return WebUrl + "tiaozhan.php?key=" + Enc(strKey);
        }

        public static string strGetFanWen_Web_Rtf_Url(string strKey)
        {
            return WebUrl + "fanwen.php?mode=web&key=" + Enc(strKey);
        }

        /// <summary>
        /// Same page as the web mode above; only mode differs, like instead of web.
        /// </summary>
        public static string strGetFanWen_Like_Rtf_Url(string strKey)
        {
            return WebUrl + "fanwen.php?mode=like&key=" + Enc(strKey);
        }

        public static string strGetSucaiSearchUrl(string strSort, string strKey)
        {
            return WebUrl + "sucai.php?sort=" + Enc(strSort) + "&key=" + Enc(strKey);
        }

        public static string strGetSucaiPackage()
        {
            return WebUrl + "sucai_package.php?userid=" + strUserId();
        }

        public static string strGetSucaiPackageDetail(string strPackageId, long longUserId)
        {
            // Unlike the list addresses, the detail addresses take the user id as a parameter
            // instead of reading UserUtil.
            return WebUrl + "sucai_package_detail.php?id=" + Enc(strPackageId) + "&userid=" + longUserId.ToString();
        }

        public static string strGetFanWenPackage()
        {
            return WebUrl + "fanwen_package.php?userid=" + strUserId();
        }

        public static string strGetFanWenPackageDetail(string strPackageId, long longUserId)
        {
            return WebUrl + "fanwen_package_detail.php?id=" + Enc(strPackageId) + "&userid=" + longUserId.ToString();
        }

        public static string strUploadBeifenSucaiUrl()
        {
            return WebUrl + "beifen_upload.php";
        }

        public static string strGetBeifenSucaiUrl()
        {
            return WebUrl + "beifen_list.php?userid=" + strUserId();
        }

        public static string strGetBeifenSucaiDetailUrl(string strBeifenId)
        {
            // Mixes both sources: the backup id comes from the caller and the user id from
            // UserUtil.
            return WebUrl + "beifen_detail.php?id=" + Enc(strBeifenId) + "&userid=" + strUserId();
        }

        public static string strPptUrl()
        {
            // Fixed pages with no query string from here on.
            return WebUrl + "ppt.php";
        }

        public static string strQiuGaoUrl()
        {
            return WebUrl + "qiugao.php";
        }

        public static string strGoToQqUrl()
        {
            return WebUrl + "qq.php";
        }

        public static string strGoToHelpUrl()
        {
            return WebUrl + "help.php";
        }

        public static string strFindPwdUrl()
        {
            return WebUrl + "findpwd.php";
        }

        public static string strRegisterUrl()
        {
            return WebUrl + "register.php";
        }
    }
}
