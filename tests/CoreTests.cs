/*
 * Exercises the shared helpers the way the windows call them: SQLiteHelper inserting, updating,
 * deleting and querying on wr_sucai_local, UserUtil saving a login and reading it back, and the
 * local .scdb backup round trip through JSON, GZip and DES. The constructor gives each test a
 * database file name of its own. Dispose clears the UserUtil login statics a test may have set, so
 * a later test does not start with an earlier login.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NewWriter.Tests
{
    /// <summary>
    /// The shared helper classes, called as the windows call them.
    /// </summary>
    public class CoreTests : IDisposable
    {
        public CoreTests()
        {
            // A GUID-named file under the temp folder, new for each test instance, so rows
            // inserted by one test do not carry over into another.
            SQLiteHelper.DbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        }

        public void Dispose()
        {
            // Only the login fields these tests touch are reset; DbPath is left alone because the
            // next constructor replaces it.
            UserUtil.longUserId = 0;
            UserUtil.strSort = "";
            UserUtil.strImproveTime = "";
        }

        [Fact]
        public void SQLiteHelper_InsertUpdateDeleteQuery_KeepQuotedValues()
        {
            SQLiteHelper sh = new SQLiteHelper();
            // Row one carries single and double quotes in its content. It is the row the delete
            // below removes, so the assertions rest on the second row.
            sh.InsertValues_WithC("wr_sucai_local", "content,creater_id,create_time,sort_name", "他说'开会' \"今天\"", "7", DateTime.Now.ToString("s"), "常识");
            sh.InsertValues_WithC("wr_sucai_local", "content,sort_name", "第二条", "提纲");
            // Rewrites the second row, the 提纲 one, with content that itself holds single quotes,
            // so quoting is checked on the update path as well as on insert.
            sh.UpdateValues("wr_sucai_local", new string[] { "content" }, new string[] { "改为'新'内容" }, "sort_name", "提纲", "=");
            // Both conditions joined by AND match only the first row (sort_name 常识, creater_id 7).
            // The second row was given no creater_id, so it survives and is the single row read
            // back.
            sh.DeleteValuesAND("wr_sucai_local", new string[] { "sort_name", "creater_id" }, new string[] { "常识", "7" }, new string[] { "=", "=" });
            SQLiteDataReader reader = sh.ExecuteQuery("SELECT  sc_id,content,creater_id,total_like FROM wr_sucai_local");
            Assert.True(reader.Read());
            Assert.Equal("改为'新'内容", reader["content"].ToString());
            // Defaults keep int.Parse of creater_id and total_like working for rows that omit them.
            Assert.Equal(0, int.Parse(reader["creater_id"].ToString()));
            Assert.Equal(0, int.Parse(reader["total_like"].ToString()));
            // A second Read returning false shows the delete removed exactly one row.
            Assert.False(reader.Read());
            sh.CloseConnection();
        }

        [Fact]
        public void UserUtil_SavedLogin_IsReadBackForThisMachine()
        {
            string strMac = SecretUtil.GetMachineCode();
            // Stores user 12 with sort "year" and a far-future improve time, which the IsVip check
            // below reports as a member.
            UserUtil.saveLoginInfo(12, "user@example.com", "abc123", strMac, "year", "2099-01-01 00:00:00");
            // The password is not kept in the database file.
            SQLiteHelper sh = new SQLiteHelper();
            SQLiteDataReader reader = sh.ExecuteQuery("SELECT pwd FROM user");
            Assert.True(reader.Read());
            Assert.Equal("", reader["pwd"].ToString());
            sh.CloseConnection();
            // Clearing the statics before reading back makes the asserts depend on what was
            // written to the user table, not on values left in memory by saveLoginInfo.
            UserUtil.longUserId = 0;
            UserUtil.strSort = "";

            Assert.True(UserUtil.ReadLoginInfoFromLocal());
            Assert.Equal(12, UserUtil.longUserId);
            Assert.True(UserUtil.HasLogin());
            Assert.True(UserUtil.IsVip());

            // A second login on this machine replaces the stored one.
            UserUtil.saveLoginInfo(13, "free@example.com", "abc123", strMac, "free", "2026-01-01 00:00:00");
            Assert.True(UserUtil.ReadLoginInfoFromLocal());
            Assert.Equal(13, UserUtil.longUserId);
            // The replacing login has sort "free", so IsVip now gives false.
            Assert.False(UserUtil.IsVip());
        }

        [Fact]
        public void ScdbBackup_WrittenAsToLocal_IsRestoredAsFromLocal()
        {
            SQLiteHelper sh = new SQLiteHelper();
            // total_like 9 is given only for the first row; the second takes the column default,
            // which the restore must carry as 0.
            sh.InsertValues_WithC("wr_sucai_local", "content,creater_id,create_time,sort_name,total_like", "坚持'稳中求进'", "3", DateTime.Now.ToString("s"), "警句", "9");
            sh.InsertValues_WithC("wr_sucai_local", "content,creater_id,create_time,sort_name", "一、总体要求", "3", DateTime.Now.ToString("s"), "提纲");
            sh.CloseConnection();
            string strFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".scdb");

            // Fm_BF_SC_ToLocal.DoWork_Handler_Upload
            List<SucaiItem> list_sucai = new List<SucaiItem>();
            SQLiteHelper conn = new SQLiteHelper();
            SQLiteDataReader reader = conn.ExecuteQuery("SELECT  sc_id,content,creater_id,create_time,sort_name,total_like  FROM wr_sucai_local  ");
            while (reader.Read())
            {
                SucaiItem item = new SucaiItem();
                item.Sc_id = int.Parse(reader["sc_id"].ToString());
                item.Content = reader["content"].ToString();
                item.Creater_id = int.Parse(reader["creater_id"].ToString());
                item.Total_like = int.Parse(reader["total_like"].ToString());
                item.Sort_name = reader["sort_name"].ToString();
                list_sucai.Add(item);
            }
            conn.CloseConnection();
            // The backup is the JSON list, GZip-compressed and then DES-encrypted; the restore
            // below undoes these in reverse order, decrypting before decompressing.
            File.WriteAllText(strFileName, CommonConfig.DESEncrypt(ZipHelper.GZipCompressString(JsonConvert.SerializeObject(list_sucai))));

            // Fm_BF_SC_FromLocal.DoWork_Handler_Upload, overwriting (覆盖) the library
            SQLiteHelper MyDB = new SQLiteHelper();
            // Emptying the table first means every row checked afterwards came from the file.
            MyDB.ExecuteQuery("delete  FROM wr_sucai_local  ");
            string strAll = ZipHelper.GZipDecompressString(CommonConfig.DESDecrypt(File.ReadAllText(strFileName)));
            JArray templateInfoList = JsonConvert.DeserializeObject(strAll) as JArray;
            // begin and commit wrap all the inserts in one transaction.
            MyDB.ExecuteQuery("begin;");
            for (int i = 0; i < templateInfoList.Count; i++)
            {
                // Each array element is turned back into text and parsed again as a JObject; its
                // keys are the SucaiItem property names Json.NET wrote, hence Content, Creater_id,
                // Sort_name and Total_like.
                JObject item = JsonConvert.DeserializeObject(templateInfoList[i].ToString()) as JObject;
                // create_time is set to now and sc_id is left for the table to assign, so the
                // check below compares only content, creater_id, sort_name and total_like.
                MyDB.InsertValues_WithC("wr_sucai_local", "content,creater_id,create_time,sort_name,total_like",
                        new string[] { item["Content"].ToString(), item["Creater_id"].ToString(), DateTime.Now.ToString("s"), item["Sort_name"].ToString(), item["Total_like"].ToString() });
            }
            MyDB.ExecuteQuery("commit;");
            MyDB.VACUUM();
            MyDB.CloseConnection();

            SQLiteHelper check = new SQLiteHelper();
            SQLiteDataReader restored = check.ExecuteQuery("SELECT content,creater_id,sort_name,total_like FROM wr_sucai_local order by sc_id");
            List<string> rows = new List<string>();
            while (restored.Read())
            {
                rows.Add(restored["content"] + "|" + restored["creater_id"] + "|" + restored["sort_name"] + "|" + restored["total_like"]);
            }
            check.CloseConnection();
            Assert.Equal(new[] { "坚持'稳中求进'|3|警句|9", "一、总体要求|3|提纲|0" }, rows);
        }
    }
}
