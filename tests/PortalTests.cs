/*
 * Drives each portal request the program makes against an in-process PortalServer, building URLs
 * with UrlUtil and parsing the replies into the same model classes the windows use. The
 * constructor gives every test a new database file, a free loopback port and a server loaded from
 * portal-data.json, then points the static UrlUtil.WebUrl at that server. Dispose stops the server
 * and restores WebUrl and the UserUtil statics. Login and CheckImproveInfo_Web mirror the windows'
 * handlers: both write to the local user table and then call ReadLoginInfoFromLocal, so the
 * UserUtil statics the tests assert on reflect the database. Several tests set UserUtil.longUserId
 * directly to switch the user that later requests are made for.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using PortalStandIn;
using Xunit;

namespace NewWriter.Tests
{
    /// <summary>
    /// The portal jobs, each requested through UrlUtil and read into the model class as the window's
    /// DoWork does, against the portal stand-in (stubs/Portal) hosted in-process.
    /// </summary>
    public class PortalTests : IDisposable
    {
        private const string Email = "wangfang@example.com";
        private const string Pwd = "wf2024abc";
        private readonly PortalServer server;
        /// <summary>
        /// Captured when the instance is built, before the constructor body overwrites WebUrl, so
        /// Dispose can put the earlier value back.
        /// </summary>
        private readonly string strOldWebUrl = UrlUtil.WebUrl;

        public PortalTests()
        {
            SQLiteHelper.DbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            // Binding to port 0 lets the OS pick a free port. The listener is stopped at once so
            // PortalServer can take that port.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int intPort = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            server = new PortalServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portal-data.json"));
            server.Start("http://127.0.0.1:" + intPort + "/");
            UrlUtil.WebUrl = "http://127.0.0.1:" + intPort + "/";
        }

        public void Dispose()
        {
            server.Stop();
            UrlUtil.WebUrl = strOldWebUrl;
            UserUtil.longUserId = 0;
            UserUtil.strEmail = "";
            UserUtil.strPwd = "";
            UserUtil.strMacAddress = "";
            UserUtil.strSort = "";
            UserUtil.strImproveTime = "";
        }

        /// <summary>
        /// Downloads the reply as raw bytes and decodes it as UTF-8 before Json.NET maps it to T,
        /// instead of leaving the text decoding to WebClient.
        /// </summary>
        private static T Get<T>(string strUrl)
        {
            WebClient wc = new WebClient { Credentials = CredentialCache.DefaultCredentials };
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(wc.DownloadData(strUrl)));
        }

        // Fm_Login.DoWork_Handler_GetWebInfo
        private static UserLoginItem Login(string strEmail, string strPwd)
        {
            UserLoginItem userLoginItem = Get<UserLoginItem>(UrlUtil.strLoginUrl(strEmail, strPwd));
            // Only a "6666" reply is saved and read back; any other code leaves the local user row
            // and the UserUtil statics as they were.
            if (userLoginItem.ReturnCode == "6666")
            {
                UserUtil.saveLoginInfo(userLoginItem.UserId, strEmail, strPwd, SecretUtil.GetMachineCode(), userLoginItem.Sort, userLoginItem.ImproveTime);
                UserUtil.ReadLoginInfoFromLocal();
            }
            return userLoginItem;
        }

        // MainWindow.DoWork_Handler_GetWebInfo (without the price copy)
        private static ImproveUtil CheckImproveInfo_Web()
        {
            ImproveUtil improveInfo = Get<ImproveUtil>(UrlUtil.strGetImrpoveUrl());
            SQLiteHelper sh = new SQLiteHelper();
            // Copies the portal's sort and improve time onto the local row of the current user;
            // the reread then refreshes UserUtil.strSort and strImproveTime from that row.
            sh.UpdateValues("user", new string[] { "sort", "improve_time" }, new string[] { improveInfo.Sort, improveInfo.ImproveTime },
                "userid", UserUtil.longUserId.ToString(), "=");
            sh.CloseConnection();
            UserUtil.ReadLoginInfoFromLocal();
            return improveInfo;
        }

        [Fact]
        public void Login_RegisteredAccount_IsStoredAsTheLocalUser()
        {
            Assert.Equal("6666", Login(Email, Pwd).ReturnCode);

            Assert.True(UserUtil.HasLogin());
            // The user id and sort checked here come from the portal's reply, since Login stores
            // what the reply carries.
            Assert.Equal(10001, UserUtil.longUserId);
            Assert.Equal(Email, UserUtil.strEmail);
            Assert.Equal("free", UserUtil.strSort);
        }

        [Fact]
        public void Login_WrongPasswordUnknownEmailOtherMachine_AreRefusedUntilUnlocked()
        {
            // Each refused login returns its own code, and because Login saves only on "6666",
            // none of them stores anything.
            Assert.Equal("200000005", Login(Email, "wrong123").ReturnCode);
            Assert.Equal("200000004", Login("nobody@example.com", Pwd).ReturnCode);

            // The first login, from another machine, binds the account to that machine.
            string strOther = UrlUtil.WebUrl + "login.php?email=" + HttpUtility.UrlEncode("lijun88@example.com") + "&pwd=lj888888&mac=00AA11BB22CC";
            // This request goes straight to login.php with an explicit mac value instead of
            // SecretUtil.GetMachineCode, and it succeeds. The Login that follows sends this
            // machine's code and gets 200000006.
            Assert.Equal("6666", Get<UserLoginItem>(strOther).ReturnCode);
            Assert.Equal("200000006", Login("lijun88@example.com", "lj888888").ReturnCode);
            Assert.False(UserUtil.HasLogin());

            // Fm_Login's 200000006 case opens the unlock page for UserUtil.strEmail, empty for a visitor.
            Assert.Contains("name=\"pwd\"", Page(UrlUtil.strUnLockPcUrl()));

            // The form sent back: a wrong password shows it again and keeps the binding.
            string strUnlock = UrlUtil.WebUrl + "unlock.php?email=" + HttpUtility.UrlEncode("lijun88@example.com") + "&pwd=";
            // Built by hand with the account's email, as the unlock form would submit it; only the
            // pwd value differs between the two attempts.
            string strWrong = Page(strUnlock + "wrong123");
            Assert.Contains("密码错误", strWrong);
            Assert.Contains("name=\"pwd\"", strWrong);
            // Still refused after the wrong password, which shows the binding was kept.
            Assert.Equal("200000006", Login("lijun88@example.com", "lj888888").ReturnCode);

            // The correct password clears the binding, so the same Login now gets "6666".
            Assert.Contains("已解除电脑绑定", Page(strUnlock + "lj888888"));
            Assert.Equal("6666", Login("lijun88@example.com", "lj888888").ReturnCode);
        }

        private static string Page(string strUrl)
        {
            return Encoding.UTF8.GetString(new WebClient().DownloadData(strUrl));
        }

        [Fact]
        public void LoginWindowLinks_FindPwdAndRegister_AreServedPages()
        {
            Assert.Contains("<h1>找回密码</h1>", Page(UrlUtil.strFindPwdUrl()));
            Assert.Contains("<h1>注册</h1>", Page(UrlUtil.strRegisterUrl()));
        }

        [Fact]
        public void Membership_StaysUnpaid_UntilTheTestMakesTheUserAMember()
        {
            Login(Email, Pwd);

            ImproveUtil improveInfo = CheckImproveInfo_Web();
            Assert.Equal("free", improveInfo.Sort);
            // Throws, and so fails the test, if the portal's improve time is not a date that
            // Convert.ToDateTime can parse.
            Convert.ToDateTime(improveInfo.ImproveTime);//Fm_Improve and Page_NoVip parse it
            Assert.False(UserUtil.IsVip());

            // Changes the account on the running server only. Nothing local changes until
            // CheckImproveInfo_Web copies the new values into the user table.
            server.SetMembership(Email, "year", "2099-12-31 00:00:00");
            CheckImproveInfo_Web();
            Assert.True(UserUtil.IsVip());
            Assert.Equal("2099-12-31 00:00:00", UserUtil.strImproveTime);
        }

        [Fact]
        public void Messages_AreDeliveredOncePerUser()
        {
            UserUtil.longUserId = 10001;
            // User 10001's two messages come back complete on the first request. The repeat
            // returns none, while 10002 still gets both, so delivery is tracked per user.
            WebMessageUtil webMessageUtil = Get<WebMessageUtil>(UrlUtil.strGetMsgUrl());
            Assert.Equal(2, webMessageUtil.total);
            Assert.All(webMessageUtil.result, m => Assert.False(string.IsNullOrEmpty(m.MsgTitle) || string.IsNullOrEmpty(m.MsgBody)));

            Assert.Equal(0, Get<WebMessageUtil>(UrlUtil.strGetMsgUrl()).total);

            UserUtil.longUserId = 10002;
            Assert.Equal(2, Get<WebMessageUtil>(UrlUtil.strGetMsgUrl()).total);
        }

        [Fact]
        public void TiaoZhan_FindsByTextAndByInitials_AllKeywordsMustOccur()
        {
            TiaoZhanResultUtil byText = Get<TiaoZhanResultUtil>(UrlUtil.strGetTiaoZhanUrl("海内存知己"));
            TiaoZhanResultUtil byInitials = Get<TiaoZhanResultUtil>(UrlUtil.strGetTiaoZhanUrl("HNCZJ"));

            // The same single entry is found by its text and by the capital initials HNCZJ.
            Assert.Equal("海内存知己，天涯若比邻", Assert.Single(byText.result).Question);
            Assert.Equal("海内存知己，天涯若比邻", Assert.Single(byInitials.result).Question);
            // Keywords split on the full-width comma or on a space must all occur. 天涯 and 知己 are
            // both in the entry but 匹夫 is not, giving totals of 1 and 0.
            Assert.Equal(1, Get<TiaoZhanResultUtil>(UrlUtil.strGetTiaoZhanUrl("天涯，知己")).total);
            Assert.Equal(0, Get<TiaoZhanResultUtil>(UrlUtil.strGetTiaoZhanUrl("知己 匹夫")).total);
        }

        [Fact]
        public void FanWen_WebSearchesTitles_LikeSearchesContent_WordUrlGivesTheRtf()
        {
            // Page_FanWen.getSearchResultList
            FanWenList web = Get<FanWenList>(UrlUtil.strGetFanWen_Web_Rtf_Url("安全生产"));
            FanWenList like = Get<FanWenList>(UrlUtil.strGetFanWen_Like_Rtf_Url("安全生产"));

            FanWenListItem item = Assert.Single(web.result);
            Assert.Contains("安全生产", item.Title);
            // The like search matches on content and lists fanwen 2 before fanwen 1.
            Assert.Equal(new[] { 2, 1 }, like.result.Select(f => f.FwId));//newest first

            // Page_FW_Item.HttpDownloadFile
            string strPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rtf");
            // Fetches WordUrl as the item page does, streaming the response into a temp .rtf file.
            HttpWebRequest request = WebRequest.Create(item.WordUrl) as HttpWebRequest;
            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            using (Stream stream = new FileStream(strPath, FileMode.Create))
            {
                response.GetResponseStream().CopyTo(stream);
            }
            string strRtf = File.ReadAllText(strPath);
            File.Delete(strPath);
            Assert.StartsWith("{\\rtf1", strRtf);
            Assert.Contains(string.Concat(item.Title.Select(c => "\\u" + (short)c + "?")), strRtf);
        }

        [Fact]
        public void SucaiPackage_LeavesTheListOnceItsDetailWasFetched()
        {
            Login(Email, Pwd);
            UpdateSucaiListUtil list = Get<UpdateSucaiListUtil>(UrlUtil.strGetSucaiPackage());
            // Two packages are listed for user 10001 before any detail is fetched.
            Assert.Equal(2, list.total);
            UpdateSucaiItem item = list.result[0];

            // Fm_DownSuCai.DoWork_Handler_GetSucaiPackage
            SearchResultUtil result = Get<SearchResultUtil>(UrlUtil.strGetSucaiPackageDetail(item.Package_Id.ToString(), UserUtil.longUserId));
            SQLiteHelper sqlHelper = new SQLiteHelper();
            foreach (ResultItem resultItem in result.result)
            {
                sqlHelper.InsertValues_WithC("wr_sucai_local", "content,creater_id,sort_name,create_time",
                    resultItem.Content, UserUtil.longUserId.ToString(), resultItem.Sort_name, DateTime.Now.ToString("s"));
            }
            SQLiteDataReader reader = sqlHelper.ExecuteQuery("SELECT count(*) AS n FROM wr_sucai_local");
            reader.Read();
            Assert.True(result.total > 0);
            // Each returned item becomes one row in this test's new database, so the row count
            // must equal total.
            Assert.Equal(result.total, int.Parse(reader["n"].ToString()));
            sqlHelper.CloseConnection();

            list = Get<UpdateSucaiListUtil>(UrlUtil.strGetSucaiPackage());
            Assert.DoesNotContain(list.result, p => p.Package_Id == item.Package_Id);
            Assert.Equal(1, list.total);
            // User 10002 has fetched no package, so both are still listed for that user.
            UserUtil.longUserId = 10002;
            Assert.Equal(2, Get<UpdateSucaiListUtil>(UrlUtil.strGetSucaiPackage()).total);
        }

        [Fact]
        public void FanWenPackage_LeavesTheListOnceItsDetailWasFetched()
        {
            Login(Email, Pwd);
            UpdateFanWenListUtil list = Get<UpdateFanWenListUtil>(UrlUtil.strGetFanWenPackage());
            Assert.Equal(2, list.total);
            // Takes the second listed package, so the check after the fetch must find the other
            // one.
            UpdateSucaiItem item = list.result[1];

            // Fm_DownFanWen.DoWork_Handler_GetSucaiPackage
            FanWenResultUtil result = Get<FanWenResultUtil>(UrlUtil.strGetFanWenPackageDetail(item.Package_Id.ToString(), UserUtil.longUserId));
            SQLiteHelper sqlHelper = new SQLiteHelper();
            foreach (FanWenItem itemFanWen in result.result)
            {
                sqlHelper.InsertValues_WithC("wr_fanwen_local", "title,content,content_rtf,creater_id,create_time,md5",
                    itemFanWen.Title, itemFanWen.Content, ZipHelper.GZipCompressString(itemFanWen.ContentRtf),
                    UserUtil.longUserId.ToString(), DateTime.Now.ToString("s"), CommonConfig.GetMd5Hash(itemFanWen.ContentRtf));
            }
            SQLiteDataReader reader = sqlHelper.ExecuteQuery("SELECT title,content_rtf FROM wr_fanwen_local");
            int intCount = 0;
            while (reader.Read())
            {
                intCount++;
                // Stored RTF is compressed; decompressing every row must give RTF text.
                Assert.StartsWith("{\\rtf1", ZipHelper.GZipDecompressString(reader["content_rtf"].ToString()));
                Assert.False(string.IsNullOrEmpty(reader["title"].ToString()));
            }
            sqlHelper.CloseConnection();
            Assert.True(intCount > 0);
            Assert.Equal(result.total, intCount);

            list = Get<UpdateFanWenListUtil>(UrlUtil.strGetFanWenPackage());
            // Package ids here are 1 and 2: whichever one was fetched, the single package left
            // must be the other.
            Assert.Equal(item.Package_Id == 1 ? 2 : 1, Assert.Single(list.result).Package_Id);
        }

        [Fact]
        public void Beifen_UploadedAsToWeb_ComesBackUnchangedForThatUserOnly()
        {
            Login(Email, Pwd);
            SQLiteHelper sh = new SQLiteHelper();
            // The content rows hold a quote, &, +, % and, in the second row, CRLF, and the title
            // holds & and +. Together they check that form encoding on upload and JSON on download
            // leave the text unchanged.
            sh.InsertValues_WithC("wr_sucai_local", "content,creater_id,create_time,sort_name,total_like", "坚持'稳中求进' & 1+1=2，100%落实", "10001", DateTime.Now.ToString("s"), "警句", "3");
            sh.InsertValues_WithC("wr_sucai_local", "content,creater_id,create_time,sort_name", "一、总体要求\r\n二、重点任务", "10001", DateTime.Now.ToString("s"), "提纲");
            sh.CloseConnection();
            string strTitle = "五月备份 A&B+1";

            // Fm_BF_SC_ToWeb.DoWork_Handler_Upload
            List<SucaiItem> list_sucai = new List<SucaiItem>();
            SQLiteHelper conn = new SQLiteHelper();
            SQLiteDataReader reader = conn.ExecuteQuery("SELECT  sc_id,content,creater_id,create_time,sort_name,total_like  FROM wr_sucai_local  ");
            while (reader.Read())
            {
                list_sucai.Add(new SucaiItem
                {
                    Sc_id = int.Parse(reader["sc_id"].ToString()),
                    Content = reader["content"].ToString(),
                    Creater_id = int.Parse(reader["creater_id"].ToString()),
                    Total_like = int.Parse(reader["total_like"].ToString()),
                    Sort_name = reader["sort_name"].ToString()
                });
            }
            conn.CloseConnection();
            string strSucaiItems = JsonConvert.SerializeObject(list_sucai);
            WebClient UserWebClient = new WebClient { Credentials = CredentialCache.DefaultCredentials };
            // The fields that can hold arbitrary text are URL-encoded; user_id and mac are
            // appended as they are.
            string pollData = "content=" + HttpUtility.UrlEncode(strSucaiItems) + "&user_id=" + UserUtil.longUserId.ToString() + "&title=" + HttpUtility.UrlEncode(strTitle);
            pollData += "&mac=" + SecretUtil.GetMachineCode();
            UserWebClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            byte[] rContent = UserWebClient.UploadData(UrlUtil.strUploadBeifenSucaiUrl(), "POST", Encoding.UTF8.GetBytes(pollData));
            // IndexOf > 0 requires "ok" to appear after the first character of the reply; a reply
            // that starts with "ok" would fail this check.
            Assert.True(Encoding.UTF8.GetString(rContent).IndexOf("ok") > 0);

            // Fm_BF_SC_FromWeb: the list, then the chosen backup's detail
            BeifenSucaiListUtil list = Get<BeifenSucaiListUtil>(UrlUtil.strGetBeifenSucaiUrl());
            BeifenSucaiItem listed = Assert.Single(list.result);
            Assert.Equal(strTitle, listed.Title);
            // The detail is fetched by the BeifenId from the list, and its Content must be the
            // exact JSON text that was uploaded.
            BeifenSucaiItem detail = Get<BeifenSucaiItem>(UrlUtil.strGetBeifenSucaiDetailUrl(listed.BeifenId.ToString()));
            Assert.Equal(strSucaiItems, detail.Content);

            UserUtil.longUserId = 10002;
            // Another user sees none of user 10001's backups.
            Assert.Equal(0, Get<BeifenSucaiListUtil>(UrlUtil.strGetBeifenSucaiUrl()).total);
        }

        [Fact]
        public void WebSucai_OneSortAndKeyword_GivesOnlyThatSortsItemsHoldingIt()
        {
            // Page_Web.DoWork_Handler_Web for the 警句 tab
            SearchResultUtil result = Get<SearchResultUtil>(UrlUtil.strGetSucaiSearchUrl(CommonConfig.SortName[4], "发展"));
            List<DgSearchContent> listResult = new List<DgSearchContent>();
            int intId = 0;
            foreach (ResultItem item in result.result)
            {
                // Display ids count from 1 in reply order and are separate from the portal's
                // Sc_Id, which the last assert requires to differ between the two rows.
                intId++;
                listResult.Add(new DgSearchContent { Id = intId, Sc_Id = item.Id, Content = item.Content, Tag = item.Sort_name });
            }

            Assert.Equal(2, listResult.Count);
            Assert.All(listResult, d => Assert.Equal("警句", d.Tag));
            Assert.All(listResult, d => Assert.Contains("发展", d.Content));
            Assert.Equal(new[] { 1, 2 }, listResult.Select(d => d.Id));
            Assert.NotEqual(listResult[0].Sc_Id, listResult[1].Sc_Id);
        }
    }
}
