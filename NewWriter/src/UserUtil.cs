/*
 * Holds the signed-in user in static fields shared across the program and mirrors it in a local
 * SQLite table named user, one row per machine code. saveLoginInfo replaces that machine's row and
 * sets the identity fields. ReadLoginInfoFromLocal runs the other way and fills the fields from
 * the row for the current machine code. HasLogin and IsVip only read the fields, so their answers
 * reflect whichever of those two methods ran last.
 */
using Microsoft.Win32;
using System;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Web;

namespace NewWriter
{
    class UserUtil
    {
        /// <summary>
        /// Zero means nobody is signed in, because HasLogin treats only positive ids as logged in.
        /// </summary>
        public static long longUserId = 0;//已知的userid
        public static string strEmail = "";
        public static string strPwd = "";
        public static string strMacAddress = "";
        public static string strSort = "";//年度会员还是永久会员
        public static string strImproveTime = "";//记录提升时间的。有些会员只有一个月。那么人马上提升到普通会员

        public static void saveLoginInfo(long longUserId_Temp, string strEmail_Temp, string strPwd_Temp, string strMacAddress_Temp
            , string strSort, string strImproveTime)
        {
            SQLiteHelper oSQLiteHelper = new SQLiteHelper();
            // Deleting first makes the insert replace, rather than add to, any row already stored
            // for this machine code.
            oSQLiteHelper.DeleteValuesAND("user", new string[] { "macaddress" }, new string[] { strMacAddress_Temp }, new string[] { "=" });
            // 密码不写入本地数据库
            oSQLiteHelper.InsertValues_WithC("user", "userid,email,pwd,macaddress,sort,improve_time",
                new string[] { longUserId_Temp.ToString(), strEmail_Temp, "", strMacAddress_Temp, strSort, strImproveTime });
            // The static strSort and strImproveTime are not assigned here, because the parameters
            // of the same names hide them.
            longUserId = longUserId_Temp;
            strEmail = strEmail_Temp;
            strPwd = strPwd_Temp;
            strMacAddress = strMacAddress_Temp;
            oSQLiteHelper.CloseConnection();
        }

        public static bool HasLogin()
        {
            if (longUserId > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool ReadLoginInfoFromLocal()//读取登录信息，如果有的话
        {
            bool bIfNeedLogin = false;//不需要登录

            // The lookup key is the machine code, so the row written by saveLoginInfo on this
            // machine is the one found.
            strMacAddress = SecretUtil.GetMachineCode();
            SQLiteHelper oSQLiteHelper = new SQLiteHelper();
            // Doubling single quotes keeps the value inside the SQL string literal (O'x becomes
            // O''x), and a null code becomes an empty string.
            string strSafeMacAddress = strMacAddress == null ? "" : strMacAddress.Replace("'", "''");
            string strSql = "SELECT userid,email,pwd,sort,improve_time FROM user where macaddress='" + strSafeMacAddress + "'";
            System.Data.SQLite.SQLiteDataReader reader = oSQLiteHelper.ExecuteQuery(strSql);
            if (reader != null)
            {
                // Only the first matching row is read, and no match leaves every field as it was
                // and returns false.
                if (reader.Read())
                {
                    // Int64.Parse throws if the stored userid is not numeric text.
                    longUserId = Int64.Parse(reader["userid"].ToString());
                    strEmail = reader["email"].ToString();
                    strPwd = reader["pwd"].ToString();
                    strSort = reader["sort"].ToString();
                    strImproveTime = reader["improve_time"].ToString();
                    bIfNeedLogin = true;//需要登录的标识
                }
            }
            oSQLiteHelper.CloseConnection();
            return bIfNeedLogin;
        }

        public static bool IsVip()//判断是否是会员
        {
            // Membership counts only for a logged-in user, whatever sort was loaded.
            if (UserUtil.HasLogin())
            {
                //如果有登录，是年度会员和永久会员才能够使用高级功能的
                if (UserUtil.strSort.Equals("forever") || UserUtil.strSort.Equals("year"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
