/*
 * Reproduces two ways fanwen entries move between files and wr_fanwen_local: a local .fwdb backup
 * written and then read back into an empty database, and an import of a DES-encrypted JSON array.
 * NewDb points the static SQLiteHelper.DbPath at a new temp file, so calling it again partway
 * through a test sends every later SQLiteHelper to an empty database. ReadTitleToRtf is the shared
 * check: it decompresses each stored RTF and requires the stored md5 to match it.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using NewWriter;
using Newtonsoft.Json;
using Xunit;

namespace NewWriter.Tests
{
    public class FanWenBackupTests
    {
        /// <summary>
        /// Both RTF samples contain quote characters, single quotes in the first and a double quote
        /// in the second (written doubled in the verbatim literal), so quoting on insert is
        /// exercised.
        /// </summary>
        private const string RTF1 = @"{\rtf1\ansi\deff0 关于'开展'检查的通知\par}";
        private const string RTF2 = @"{\rtf1\ansi 工作总结""2024""\par}";

        private static string NewDb()
        {
            SQLiteHelper.DbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            return SQLiteHelper.DbPath;
        }

        /// <summary>
        /// Maps each title to its decompressed RTF and asserts on every row that the stored md5
        /// equals the hash of that RTF. Two rows with the same title would make Dictionary.Add
        /// throw.
        /// </summary>
        private static Dictionary<string, string> ReadTitleToRtf()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            SQLiteHelper db = new SQLiteHelper();
            SQLiteDataReader dr = db.ExecuteQuery("SELECT title,content_rtf,md5 FROM wr_fanwen_local");
            while (dr.Read())
            {
                string strRtf = ZipHelper.GZipDecompressString(dr["content_rtf"].ToString());
                Assert.Equal(CommonConfig.GetMd5Hash(strRtf), dr["md5"].ToString());
                dic.Add(dr["title"].ToString(), strRtf);
            }
            db.CloseConnection();
            return dic;
        }

        // Fm_BF_FW_ToLocal writes the .fwdb, Fm_BF_FW_FromLocal reads it back into an empty table
        [Fact]
        public void FromLocal_RestoresWhatToLocalBackedUp()
        {
            string strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fwdb");
            // The backed-up rows take creater_id 7 from here; the finally block sets it back to 0
            // for other tests.
            UserUtil.longUserId = 7;
            try
            {
                // First database: the source the backup is read from.
                NewDb();
                SQLiteHelper src = new SQLiteHelper();
                foreach (string[] fw in new[] { new[] { "通知", "正文一", RTF1 }, new[] { "总结", "正文二", RTF2 } })
                {
                    src.InsertValues_WithC("wr_fanwen_local", "title,content,content_rtf,creater_id,create_time,md5",
                        fw[0], fw[1], ZipHelper.GZipCompressString(fw[2]), UserUtil.longUserId.ToString(),
                        DateTime.Now.ToString("s"), CommonConfig.GetMd5Hash(fw[2]));
                }
                SQLiteDataReader drAll = src.ExecuteQuery("SELECT  fw_id,title,content,content_rtf,creater_id,md5   FROM wr_fanwen_local  ");
                while (drAll.Read())
                {
                    FanWenItem item = new FanWenItem() { FwId = int.Parse(drAll["fw_id"].ToString()), Title = drAll["title"].ToString(), Content = drAll["content"].ToString(), ContentRtf = drAll["content_rtf"].ToString(), CreaterId = int.Parse(drAll["creater_id"].ToString()), Md5 = drAll["md5"].ToString(), Createtime = "" };
                    // Writes one line per row, each holding the FanWenItem JSON GZip-compressed,
                    // separated by CRLF. ContentRtf is still in its stored compressed form, so it
                    // is compressed a second time inside the line. The lines are read back with
                    // the same Encoding.Default.
                    File.AppendAllText(strFile, ZipHelper.GZipCompressString(JsonConvert.SerializeObject(item)) + "\r\n", Encoding.Default);
                }
                src.CloseConnection();

                // A second NewDb gives the empty table the restore writes into.
                NewDb();
                List<FanWenItem> listItem = new List<FanWenItem>();
                foreach (string strLine in File.ReadAllLines(strFile, Encoding.Default))
                {
                    listItem.Add(JsonConvert.DeserializeObject<FanWenItem>(ZipHelper.GZipDecompressString(strLine)));
                }
                SQLiteHelper MyDB = new SQLiteHelper();
                MyDB.ExecuteQuery("begin;");
                foreach (FanWenItem item in listItem)
                {
                    // ContentRtf and Md5 are inserted exactly as the source stored them, so
                    // ReadTitleToRtf's decompress and hash check pass only if both survived the
                    // file unchanged. create_time becomes the empty Createtime.
                    MyDB.InsertValues_WithC("wr_fanwen_local", "title,content,content_rtf,md5,creater_id,create_time",
                        new string[] { item.Title, item.Content, item.ContentRtf, item.Md5, item.CreaterId.ToString(), item.Createtime });
                }
                MyDB.ExecuteQuery("commit;");
                MyDB.VACUUM();
                MyDB.CloseConnection();

                Dictionary<string, string> dic = ReadTitleToRtf();
                Assert.Equal(2, dic.Count);
                Assert.Equal(RTF1, dic["通知"]);
                Assert.Equal(RTF2, dic["总结"]);
            }
            finally
            {
                UserUtil.longUserId = 0;
                File.Delete(strFile);
            }
        }

        // Fm_BF_FW_FromOther: DES-encrypted JSON array with plain RTF, stored compressed with md5 of the RTF
        [Fact]
        public void FromOther_ImportsEncryptedArray()
        {
            string strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            try
            {
                NewDb();
                List<FanWenItem> listOut = new List<FanWenItem> { new FanWenItem { Title = "通知", Content = "正文一", ContentRtf = RTF1 } };
                // The whole list is one DES-encrypted JSON text, with ContentRtf plain rather than
                // compressed.
                File.WriteAllText(strFile, CommonConfig.DESEncrypt(JsonConvert.SerializeObject(listOut)));

                List<FanWenItem> listItem = JsonConvert.DeserializeObject<List<FanWenItem>>(CommonConfig.DESDecrypt(File.ReadAllText(strFile)));
                SQLiteHelper MyDB = new SQLiteHelper();
                MyDB.ExecuteQuery("begin;");
                foreach (FanWenItem item in listItem)
                {
                    // Unlike the .fwdb restore, this import compresses the RTF and computes its
                    // md5 itself, producing the form ReadTitleToRtf expects.
                    MyDB.InsertValues_WithC("wr_fanwen_local", "title,content,content_rtf,creater_id,create_time,md5",
                        new string[] { item.Title, item.Content, ZipHelper.GZipCompressString(item.ContentRtf),
                        UserUtil.longUserId.ToString(), DateTime.Now.ToString("s"), CommonConfig.GetMd5Hash(item.ContentRtf) });
                }
                MyDB.ExecuteQuery("commit;");
                MyDB.VACUUM();
                MyDB.CloseConnection();

                Assert.Equal(RTF1, ReadTitleToRtf()["通知"]);
            }
            finally
            {
                File.Delete(strFile);
            }
        }
    }
}
