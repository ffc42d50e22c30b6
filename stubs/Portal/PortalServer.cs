// Stand-in for the product's portal (sign-in, membership/billing, messages, searches, packages,
// backups). It is not the real portal: it answers the requests of ../shared/portal-api.md from
// its own small data file (portal-data.json), keeps its state in memory while it runs, and takes
// no payment: every account stays unpaid unless a test calls SetMembership in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace PortalStandIn
{
    public class PortalServer
    {
        private readonly PortalData data;
        private readonly object lockState = new object();
        private HttpListener listener;
        private Thread thread;

        // State kept while the stand-in runs
        private readonly Dictionary<string, string> dictBoundMac = new Dictionary<string, string>();//email -> mac
        private readonly Dictionary<long, string[]> dictMembership = new Dictionary<long, string[]>();//userid -> {sort, improveTime}
        private readonly HashSet<string> setSent = new HashSet<string>();//"userid/msgid"
        private readonly HashSet<string> setDownloaded = new HashSet<string>();//"sucai|fanwen/userid/packageid"
        private readonly List<Beifen> listBeifen = new List<Beifen>();

        private static readonly char[] KeySeparator = { ',', '，', ' ', '　', '.', '。' };

        public PortalServer(string strDataPath)
        {
            data = JsonConvert.DeserializeObject<PortalData>(File.ReadAllText(strDataPath, Encoding.UTF8));
        }

        /// <summary>
        /// Listens on the prefix (e.g. http://127.0.0.1:8710/) and answers on a background thread.
        /// </summary>
        public void Start(string strPrefix)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(strPrefix);
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
            thread.Join(2000);
        }

        /// <summary>
        /// Billing stand-in: the only way an account becomes a member (sort year or forever).
        /// </summary>
        public void SetMembership(string strEmail, string strSort, string strImproveTime)
        {
            lock (lockState)
            {
                dictMembership[FindAccount(strEmail).UserId] = new string[] { strSort, strImproveTime };
            }
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;//stopped
                }
                try
                {
                    lock (lockState)
                    {
                        Answer(context);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string strPath = request.Url.AbsolutePath;
            string strName = strPath.Substring(strPath.LastIndexOf('/') + 1);
            Dictionary<string, string> q = ParseQuery(request.RawUrl.Contains("?") ? request.RawUrl.Substring(request.RawUrl.IndexOf('?') + 1) : "");
            // Addresses handed out (WordUrl) sit next to the requested page
            string strBase = request.Url.GetLeftPart(UriPartial.Path);
            strBase = strBase.Substring(0, strBase.LastIndexOf('/') + 1);

            Match mRtf = Regex.Match(strPath, @"/fanwen/(\d+)\.rtf$");
            if (mRtf.Success)
            {
                FanWen fw = data.FanWen.FirstOrDefault(f => f.FwId.ToString() == mRtf.Groups[1].Value);
                if (fw == null) { Send(context, 404, "text/plain", "not found"); return; }
                Send(context, 200, "application/rtf", fw.Rtf);
                return;
            }

            switch (strName)
            {
                case "login.php": SendJson(context, Login(q)); break;
                case "unlock.php": SendHtml(context, "解绑电脑", Unlock(Get(q, "email"), q.ContainsKey("pwd") ? q["pwd"] : null)); break;
                case "improve.php": SendJson(context, Improve(UserId(q))); break;
                case "msg.php": SendJson(context, Messages(UserId(q))); break;
                case "tiaozhan.php": SendJson(context, TiaoZhan(Get(q, "key"))); break;
                case "fanwen.php": SendJson(context, FanWenSearch(Get(q, "mode"), Get(q, "key"), strBase)); break;
                case "sucai.php": SendJson(context, SucaiSearch(Get(q, "sort"), Get(q, "key"))); break;
                case "sucai_package.php": SendJson(context, PackageList("sucai", data.SucaiPackages, UserId(q))); break;
                case "sucai_package_detail.php": SendJson(context, SucaiPackageDetail(Get(q, "id"), UserId(q))); break;
                case "fanwen_package.php": SendJson(context, PackageList("fanwen", data.FanWenPackages, UserId(q))); break;
                case "fanwen_package_detail.php": SendJson(context, FanWenPackageDetail(Get(q, "id"), UserId(q))); break;
                case "beifen_upload.php":
                    string strBody = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                    SendJson(context, BeifenUpload(ParseQuery(strBody)));
                    break;
                case "beifen_list.php": SendJson(context, BeifenList(UserId(q))); break;
                case "beifen_detail.php":
                    Beifen b = listBeifen.FirstOrDefault(x => x.BeifenId.ToString() == Get(q, "id") && x.UserId == UserId(q));
                    if (b == null) { Send(context, 404, "application/json; charset=utf-8", "{}"); return; }
                    SendJson(context, new { Id = 1, b.BeifenId, b.Title, b.Content, b.CreateTime });
                    break;
                case "ppt.php": SendHtml(context, "PPT模板", "PPT模板下载页（网站替身）。"); break;
                case "qiugao.php": SendHtml(context, "求稿", "求稿页面（网站替身）：请写明文种、字数和交稿时间。"); break;
                case "qq.php": SendHtml(context, "QQ交流群", "QQ交流群页面（网站替身）。"); break;
                case "help.php": SendHtml(context, "使用帮助", "使用帮助页面（网站替身）。"); break;
                case "findpwd.php": SendHtml(context, "找回密码", "找回密码页面（网站替身）。"); break;
                case "register.php": SendHtml(context, "注册", "注册页面（网站替身）。"); break;
                default: Send(context, 404, "text/plain", "not found"); break;
            }
        }

        // ---------------- the work of each request ----------------

        private object Login(Dictionary<string, string> q)
        {
            string strCode = "6666";
            Account account = null;
            if (!q.ContainsKey("email") || !q.ContainsKey("pwd") || !q.ContainsKey("mac")) { strCode = "200000000"; }
            else if (q["email"].Length == 0 || q["pwd"].Length == 0 || q["mac"].Length == 0) { strCode = "200000001"; }
            else if (!Regex.IsMatch(q["email"], @"^\s*([A-Za-z0-9_-]+(\.\w+)*@(\w+\.)+\w{2,5})\s*$")) { strCode = "200000002"; }
            else if (!Regex.IsMatch(q["pwd"], @"^[A-Za-z0-9]+$")) { strCode = "200000003"; }
            else if ((account = FindAccount(q["email"].Trim())) == null) { strCode = "200000004"; }
            else if (account.Pwd != q["pwd"]) { strCode = "200000005"; }
            else if (dictBoundMac.ContainsKey(account.Email) && dictBoundMac[account.Email] != q["mac"]) { strCode = "200000006"; }

            if (strCode != "6666")
            {
                return new { ReturnCode = strCode, UserId = 0, Sort = "", ImproveTime = "" };
            }
            dictBoundMac[account.Email] = q["mac"];//the first login binds the account to this machine
            string[] member = Membership(account.UserId);
            return new { ReturnCode = strCode, account.UserId, Sort = member[0], ImproveTime = member[1] };
        }

        /// <summary>
        /// Without a password the form; a matching email and password clear the machine binding,
        /// anything else shows the form again with the reason.
        /// </summary>
        private string Unlock(string strEmail, string strPwd)
        {
            if (strPwd == null)
            {
                return UnlockForm(strEmail, "请输入账号的邮箱和密码，解除账号与电脑的绑定。");
            }
            Account account = FindAccount(strEmail.Trim());
            if (account == null)
            {
                return UnlockForm(strEmail, "没有找到该账号，请检查邮箱。");
            }
            if (account.Pwd != strPwd)
            {
                return UnlockForm(strEmail, "密码错误，请重新输入。");
            }
            dictBoundMac.Remove(account.Email);
            return "账号 " + WebUtility.HtmlEncode(account.Email) + " 已解除电脑绑定，请回到软件重新登录。";
        }

        private static string UnlockForm(string strEmail, string strReason)
        {
            return "<p>" + strReason + "</p><form method=\"get\" action=\"unlock.php\">"
                + "<p>邮箱：<input type=\"text\" name=\"email\" value=\"" + WebUtility.HtmlEncode(strEmail) + "\"></p>"
                + "<p>密码：<input type=\"password\" name=\"pwd\"></p>"
                + "<p><input type=\"submit\" value=\"解除绑定\"></p></form>";
        }

        private object Improve(long longUserId)
        {
            string[] member = Membership(longUserId);
            return new { Sort = member[0], ImproveTime = member[1], data.YearPrice, data.ForeverPrice };
        }

        private object Messages(long longUserId)
        {
            List<Message> list = new List<Message>();
            foreach (Message m in data.Messages)
            {
                if (setSent.Add(longUserId + "/" + m.MsgId))
                {
                    list.Add(m);
                }
            }
            return new { total = list.Count, result = list };
        }

        private object TiaoZhan(string strKey)
        {
            string[] arrKeys = SplitKey(strKey);
            string strInitials = strKey.Trim().ToUpperInvariant();
            List<TiaoZhanItem> list = data.TiaoZhan
                .Where(t => HoldsAll(t.Question, arrKeys) || HoldsAll(t.Answer, arrKeys)
                    || (strInitials.Length > 0 && t.Initials.StartsWith(strInitials, StringComparison.Ordinal)))
                .Take(50).ToList();
            return new { total = list.Count, result = list.Select(t => new { t.Id, t.Question, t.Answer }) };
        }

        private object FanWenSearch(string strMode, string strKey, string strBase)
        {
            string[] arrKeys = SplitKey(strKey);
            List<FanWen> list = data.FanWen
                .Where(f => HoldsAll(strMode == "like" ? f.Content : f.Title, arrKeys))
                .OrderByDescending(f => f.CreateTime).Take(200).ToList();
            int intId = 0;
            return new
            {
                total = list.Count,
                result = list.Select(f => new { Id = ++intId, f.FwId, f.Title, f.Content, WordUrl = strBase + "fanwen/" + f.FwId + ".rtf" }).ToList()
            };
        }

        private object SucaiSearch(string strSort, string strKey)
        {
            string[] arrKeys = SplitKey(strKey);
            List<Sucai> list = data.Sucai
                .Where(s => (strSort == "" || strSort == "全部" || s.Sort == strSort) && HoldsAll(s.Content, arrKeys))
                .OrderByDescending(s => s.Id).Take(200).ToList();
            return SucaiResult(list);
        }

        private object PackageList(string strKind, List<Package> packages, long longUserId)
        {
            List<Package> list = packages.Where(p => !setDownloaded.Contains(strKind + "/" + longUserId + "/" + p.PackageId)).ToList();
            return new { total = list.Count, result = list.Select(p => new { Package_Id = p.PackageId, p.Name }) };
        }

        private object SucaiPackageDetail(string strId, long longUserId)
        {
            Package p = data.SucaiPackages.FirstOrDefault(x => x.PackageId.ToString() == strId);
            if (p == null) { return new { total = 0, result = new object[0] }; }
            setDownloaded.Add("sucai/" + longUserId + "/" + p.PackageId);
            return SucaiResult(data.Sucai.Where(s => p.SucaiIds.Contains(s.Id)).ToList());
        }

        private object FanWenPackageDetail(string strId, long longUserId)
        {
            Package p = data.FanWenPackages.FirstOrDefault(x => x.PackageId.ToString() == strId);
            if (p == null) { return new { total = 0, result = new object[0] }; }
            setDownloaded.Add("fanwen/" + longUserId + "/" + p.PackageId);
            List<FanWen> list = data.FanWen.Where(f => p.FwIds.Contains(f.FwId)).ToList();
            return new
            {
                total = list.Count,
                result = list.Select(f => new { f.FwId, f.Title, f.Content, ContentRtf = f.Rtf, CreaterId = 0, Createtime = f.CreateTime, Md5 = Md5(f.Rtf) }).ToList()
            };
        }

        private object BeifenUpload(Dictionary<string, string> form)
        {
            long longUserId;
            if (!form.ContainsKey("content") || !long.TryParse(Get(form, "user_id"), out longUserId)
                || !data.Accounts.Any(a => a.UserId == longUserId))
            {
                return new { status = "fail" };
            }
            listBeifen.Add(new Beifen
            {
                BeifenId = listBeifen.Count + 1,
                UserId = longUserId,
                Title = Get(form, "title"),
                Content = form["content"],
                CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            });
            return new { status = "ok" };
        }

        private object BeifenList(long longUserId)
        {
            List<Beifen> list = listBeifen.Where(b => b.UserId == longUserId).OrderByDescending(b => b.BeifenId).ToList();
            int intId = 0;
            return new { total = list.Count, result = list.Select(b => new { Id = ++intId, b.BeifenId, b.Title, b.CreateTime }).ToList() };
        }

        // ---------------- helpers ----------------

        private Account FindAccount(string strEmail)
        {
            return data.Accounts.FirstOrDefault(a => string.Equals(a.Email, strEmail, StringComparison.OrdinalIgnoreCase));
        }

        private string[] Membership(long longUserId)
        {
            if (dictMembership.ContainsKey(longUserId)) { return dictMembership[longUserId]; }
            Account account = data.Accounts.FirstOrDefault(a => a.UserId == longUserId);
            return new string[] { "free", account != null ? account.ImproveTime : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
        }

        private static object SucaiResult(List<Sucai> list)
        {
            return new { total = list.Count, result = list.Select(s => new { s.Id, s.Content, Sort_name = s.Sort }).ToList() };
        }

        private static string[] SplitKey(string strKey)
        {
            return strKey.Split(KeySeparator, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool HoldsAll(string strText, string[] arrKeys)
        {
            return arrKeys.All(k => strText.IndexOf(k, StringComparison.Ordinal) >= 0);
        }

        private static string Md5(string strText)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(strText)).Select(b => b.ToString("x2")));
            }
        }

        private static string Get(Dictionary<string, string> q, string strName)
        {
            return q.ContainsKey(strName) ? q[strName] : "";
        }

        private static long UserId(Dictionary<string, string> q)
        {
            long longUserId;
            return long.TryParse(Get(q, "userid"), out longUserId) ? longUserId : 0;
        }

        private static Dictionary<string, string> ParseQuery(string strQuery)
        {
            Dictionary<string, string> q = new Dictionary<string, string>();
            foreach (string strPair in strQuery.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = strPair.IndexOf('=');
                string strName = WebUtility.UrlDecode(i < 0 ? strPair : strPair.Substring(0, i));
                q[strName] = i < 0 ? "" : WebUtility.UrlDecode(strPair.Substring(i + 1));
            }
            return q;
        }

        private static void SendJson(HttpListenerContext context, object answer)
        {
            Send(context, 200, "application/json; charset=utf-8", JsonConvert.SerializeObject(answer));
        }

        private static void SendHtml(HttpListenerContext context, string strTitle, string strBody)
        {
            Send(context, 200, "text/html; charset=utf-8", "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + strTitle
                + " - 6点公文伴侣</title></head><body><h1>" + strTitle + "</h1><div>" + strBody + "</div></body></html>");
        }

        private static void Send(HttpListenerContext context, int intStatus, string strContentType, string strBody)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(strBody);
            context.Response.StatusCode = intStatus;
            context.Response.ContentType = strContentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }

    // ---------------- the data file ----------------

    internal class PortalData
    {
        public int YearPrice { get; set; }
        public int ForeverPrice { get; set; }
        public List<Account> Accounts { get; set; }
        public List<Sucai> Sucai { get; set; }
        public List<Package> SucaiPackages { get; set; }
        public List<FanWen> FanWen { get; set; }
        public List<Package> FanWenPackages { get; set; }
        public List<TiaoZhanItem> TiaoZhan { get; set; }
        public List<Message> Messages { get; set; }
    }

    internal class Account
    {
        public long UserId { get; set; }
        public string Email { get; set; }
        public string Pwd { get; set; }
        public string ImproveTime { get; set; }
    }

    internal class Sucai
    {
        public int Id { get; set; }
        public string Sort { get; set; }
        public string Content { get; set; }
    }

    internal class FanWen
    {
        public int FwId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string Rtf { get; set; }
        public string CreateTime { get; set; }
    }

    internal class Package
    {
        public int PackageId { get; set; }
        public string Name { get; set; }
        public List<int> SucaiIds { get; set; }
        public List<int> FwIds { get; set; }
    }

    internal class TiaoZhanItem
    {
        public int Id { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
        public string Initials { get; set; }
    }

    internal class Message
    {
        public int MsgId { get; set; }
        public string MsgTitle { get; set; }
        public string MsgBody { get; set; }
        public string CreateTime { get; set; }
    }

    internal class Beifen
    {
        public int BeifenId { get; set; }
        public long UserId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string CreateTime { get; set; }
    }
}
