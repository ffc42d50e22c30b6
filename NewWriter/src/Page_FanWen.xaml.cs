/*
 * Drives a tabbed search page whose tabs show local records, two kinds of web results, a request
 * page loaded from an RTF template, and an embedded browser. RefreshContent reads the selected tab
 * (0 local, 1 web, 2 like, 3 request, 4 full). When MainWindow's matching change flag is set, it
 * starts that tab's BackgroundWorker with NowSearchWord. The local worker queries SQLite and the
 * web workers download JSON. Each completion handler binds the list into its child page and clears
 * the flag only on success. BindPage must run before the first refresh, because the child page
 * fields start out null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using System.Data.SQLite;
using System.Diagnostics;

namespace NewWriter
{
    /// <summary>
    /// Page_FanWen.xaml 的交互逻辑
    /// </summary>
    public partial class Page_FanWen : Page
    {
        //所属父窗体
        private MainWindow _parentWin;
        public MainWindow ParentWindow
        {
            get { return _parentWin; }
            set { _parentWin = value; }
        }

        //窗体
        private Page_FW_Item_Local page_FW_Local;
        private Page_FW_Item page_FW_Like;
        private Page_FW_Item page_FW_Web;
        private Page_FW_full page_FW_Full;

        //当前类型
        private int NowSortId;

        //本地
        private BackgroundWorker BgWorker_Local = new BackgroundWorker();
        private List<FanWenListItem> fanWenLists_Local = new List<FanWenListItem>();
        /// <summary>
        /// Becomes 1 once page_FW_Local has been put into FrameLocal, so the frame is assigned only
        /// on the tab's first search; countLike and countWeb work the same way.
        /// </summary>
        private int countLocal = 0;

        //匹配共享
        private BackgroundWorker BgWorker_Like = new BackgroundWorker();
        private List<FanWenListItem> fanWenLists_Like = new List<FanWenListItem>();
        private int countLike = 0;

        //网站共享
        private BackgroundWorker BgWorker_Web = new BackgroundWorker();
        private List<FanWenListItem> fanWenLists_Web = new List<FanWenListItem>();
        private int countWeb = 0;
        //错误提示
        private static string STR_ERROR = "查找错误";

        //当前搜索的字符
        public string NowSearchWord = "";

        //内容共享界面只加载一次
        private int countFull = 0;

        //求稿加载
        private Boolean boolQiuGaoMsg = false;


        public Page_FanWen()
        {
            InitializeComponent();
            BindBackgroundWorker();
        }

        //绑定页面
        public void BindPage()
        {
            // IsLoaded is false for a page that is not in a visual tree, so a page that is absent
            // or not currently shown is rebuilt and linked back to this page, while a shown page
            // is kept.
            if (page_FW_Local == null || !page_FW_Local.IsLoaded)
            {
                page_FW_Local = new Page_FW_Item_Local();
                page_FW_Local.ParentWindow = this;
            }
            if (page_FW_Like == null || !page_FW_Like.IsLoaded)
            {
                page_FW_Like = new Page_FW_Item();
                page_FW_Like.ParentWindow = this;
            }
            if (page_FW_Web == null || !page_FW_Web.IsLoaded)
            {
                page_FW_Web = new Page_FW_Item();
                page_FW_Web.ParentWindow = this;
            }
            if (page_FW_Full == null || !page_FW_Full.IsLoaded)
            {
                page_FW_Full = new Page_FW_full();
                page_FW_Full.ParentWindow = this;
            }

        }


        //绑定搜索---Start
        private void BindBackgroundWorker()
        {
            // All three workers share one pattern: no progress reports, cancellation allowed, and
            // a completion handler that runs on the UI thread. RefreshContent repeats this wiring
            // whenever it replaces a busy worker.
            BgWorker_Local.WorkerReportsProgress = false;
            BgWorker_Local.WorkerSupportsCancellation = true;
            BgWorker_Local.DoWork += new DoWorkEventHandler(DoWork_Handler_Local);
            BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Local);

            BgWorker_Like.WorkerReportsProgress = false;
            BgWorker_Like.WorkerSupportsCancellation = true;
            BgWorker_Like.DoWork += new DoWorkEventHandler(DoWork_Handler_Like);
            BgWorker_Like.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Like);

            BgWorker_Web.WorkerReportsProgress = false;
            BgWorker_Web.WorkerSupportsCancellation = true;
            BgWorker_Web.DoWork += new DoWorkEventHandler(DoWork_Handler_Web);
            BgWorker_Web.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Web);
        }

        /// <summary>
        /// The query is not interrupted; cancellation is only checked after it returns, and a
        /// cancelled run is then ignored by RunWorkerCompleted_Handler_Local. The keyword comes in
        /// as the argument and the list goes back as the result; a failed run hands back none.
        /// </summary>
        private void DoWork_Handler_Local(object sender, DoWorkEventArgs args)
        {
            try
            {
                args.Result = getResultList((string)args.Argument);

                BackgroundWorker worker = sender as BackgroundWorker;
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                }
                return;
            }
            catch (Exception ex)
            {
            }
        }


        //更新查找结果
        public List<FanWenListItem> getResultList(string strSearch)
        {
            List<FanWenListItem> returnList = new List<FanWenListItem>();
            SQLiteHelper sqlite = new SQLiteHelper();
            // Only rows created by the current user are read; the user id goes into the SQL as a
            // number.
            string strSql = "SELECT  fw_id,title FROM wr_fanwen_local where creater_id="
                    + UserUtil.longUserId.ToString() + "  ";

            //对关键字分词进行处理---Start
            char[] separator = { ',', '，', ' ', '　','.','。'};
            // Example: "report, plan" splits into "report", "" and "plan", because both the comma
            // and the space separate; the empty piece is skipped below.
            string[] arrKeys = strSearch.Split(separator);
            // "###" marks the start, so the leading "and" can be stripped later, and a value left
            // unchanged shows that no keyword was added.
            string strTitle = "###";
            string strContent = "###";
            for (int i = 0; i < arrKeys.Length; i++)
            {
                // Doubling single quotes keeps a quote in a keyword inside the SQL string literal.
                string strTemp = arrKeys[i].Replace("'", "''");
                if (strTemp.Length > 0)
                {
                    strTitle = strTitle + "and title like '%" + strTemp + "%' ";
                    strContent = strContent + "and content like '%" + strTemp + "%' ";
                }
            }
            // With at least one keyword, strTitle is longer than 10 characters. With none it stays
            // "###", no filter is added, and an empty search lists the newest rows. In the example
            // the clause becomes and (( title like '%report%' and title like '%plan%' ) or (
            // content like ...)), so every keyword must appear in the title, or every one in the
            // content.
            if (arrKeys.Length > 0 && strTitle.Length > 10)
            {
                strTitle = strTitle.Replace("###and", "");
                strContent = strContent.Replace("###and", "");
                strSql = strSql + " and ((" + strTitle + ") or ("+strContent+"))";
            }
            //对关键字分词进行处理---End

            strSql = strSql + " order by fw_id desc limit " + CommonConfig.MAX_LOCAL.ToString();
            // Newest records come first, capped at CommonConfig.MAX_LOCAL rows by the clause
            // appended above.
            SQLiteDataReader sr = sqlite.ExecuteQuery(strSql);

            int intCount = 0;
            while (sr.Read())
            {
                intCount = intCount + 1;
                FanWenListItem item = new FanWenListItem();
                // Id is the 1-based position in this result, not the record key; FwId holds the
                // key.
                item.Id = intCount;
                item.FwId = int.Parse((sr["fw_id"]).ToString());
                item.Title = (sr["title"]).ToString();
                // Only id and title are selected, so content and link stay empty here.
                item.Content = "";
                item.WordUrl = "";
                returnList.Add(item);
            }
            sqlite.CloseConnection();

            return returnList;
        }


        /// <summary>
        /// Runs on the UI thread after DoWork_Handler_Local. When the old worker is busy,
        /// RefreshContent swaps in a new BgWorker_Local, so a late finish of the old worker fails
        /// the sender check and its result is dropped. Such a run also reports Cancelled unless its
        /// query failed, since its DoWork saw the cancel request.
        /// </summary>
        private void RunWorkerCompleted_Handler_Local(object sender, RunWorkerCompletedEventArgs args)
        {
            //假如线程是被取消的，或已被新的搜索取代，则不处理
            if (args.Cancelled == true || sender != BgWorker_Local)
            {
                return;
            }
            try
            {
                // Runs on the UI thread; clearing the change flag stops the next tab switch from
                // searching again. A failed run shows the error over an empty list (BindListView
                // sets its own status, so the error is bound after it) and keeps the flag set.
                fanWenLists_Local = args.Result as List<FanWenListItem> ?? new List<FanWenListItem>();
                page_FW_Local.BindListView(fanWenLists_Local);
                if (args.Result == null)
                {
                    page_FW_Local.BindStatus(STR_ERROR);
                    return;
                }
                _parentWin.IsFanWen_Changed_Local = false;
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Same flow as the local worker, but the results come from a web address that UrlUtil
        /// builds from the keyword.
        /// </summary>
        private void DoWork_Handler_Like(object sender, DoWorkEventArgs args)
        {
            try
            {
                string strUrl = UrlUtil.strGetFanWen_Like_Rtf_Url((string)args.Argument);
                args.Result = getSearchResultList(strUrl);


                BackgroundWorker worker = sender as BackgroundWorker;
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                }
                return;

            }
            catch (Exception ex)
            {
                // No list is handed back, so the completion handler shows STR_ERROR over an empty
                // list.
            }
        }


        private void RunWorkerCompleted_Handler_Like(object sender, RunWorkerCompletedEventArgs args)
        {
            //假如线程是被取消的，或已被新的搜索取代，则不处理
            if (args.Cancelled == true || sender != BgWorker_Like)
            {
                return;
            }
            try
            {
                // A failed run shows the error over an empty list and keeps the change flag set, so
                // the next tab switch searches again.
                fanWenLists_Like = args.Result as List<FanWenListItem> ?? new List<FanWenListItem>();
                page_FW_Like.BindListView(fanWenLists_Like);
                if (args.Result == null)
                {
                    page_FW_Like.BindStatus(STR_ERROR);
                    return;
                }
                _parentWin.IsFanWen_Changed_Like = false;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same as DoWork_Handler_Like but with the website-sharing address; any failure leaves the
        /// result null, which the completion handler shows as STR_ERROR.
        /// </summary>
        private void DoWork_Handler_Web(object sender, DoWorkEventArgs args)
        {
            try
            {
                string strUrl = UrlUtil.strGetFanWen_Web_Rtf_Url((string)args.Argument);
                args.Result = getSearchResultList(strUrl);

                BackgroundWorker worker = sender as BackgroundWorker;
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                }
                return;
            }
            catch (Exception ex)
            {
            }
        }

        //根据参数获取查询结果
        private List<FanWenListItem> getSearchResultList(string strUrl)
        {
            // Download and JSON errors are not caught here; the calling worker hands back no list,
            // which is shown as STR_ERROR.
            WebClient MyWebClient = new WebClient();
            MyWebClient.Credentials = CredentialCache.DefaultCredentials;//获取或设置用于向Internet资源的请求进行身份验证的网络凭据。
            Byte[] pageData = MyWebClient.DownloadData(strUrl);
            // The response bytes are decoded as UTF-8 whatever charset the server declares.
            string json = System.Text.Encoding.UTF8.GetString(pageData);
            // Expects an object with total and result, and only the result list is returned. A
            // reply without result therefore yields null and is shown as an error, while a literal
            // null reply throws on the next line.
            FanWenList result = JsonConvert.DeserializeObject<FanWenList>(json);
            return result.result;
        }

        private void RunWorkerCompleted_Handler_Web(object sender, RunWorkerCompletedEventArgs args)
        {
            //假如线程是被取消的，或已被新的搜索取代，则不处理
            if (args.Cancelled == true || sender != BgWorker_Web)
            {
                return;
            }
            try
            {
                // A failed run shows the error over an empty list and keeps the change flag set, so
                // the next tab switch searches again.
                fanWenLists_Web = args.Result as List<FanWenListItem> ?? new List<FanWenListItem>();
                page_FW_Web.BindListView(fanWenLists_Web);
                if (args.Result == null)
                {
                    page_FW_Web.BindStatus(STR_ERROR);
                    return;
                }
                _parentWin.IsFanWen_Changed_Web = false;
            }
            catch (Exception ex)
            {
            }
        }
        //绑定搜索---End

        //刷新内容
        public void RefreshContent(string strSearch)
        {
            // Any exception, such as a missing parent window or child page, is swallowed and
            // leaves the tab as it was.
            try
            {
                // Stored so that tab switches, which call back with NowSearchWord, search every
                // tab for the same keyword.
                NowSearchWord = strSearch;//搜索关键词
                // SelectedIndex is -1 when no tab is selected, and that case is treated as the
                // local tab.
                NowSortId = tabSort.SelectedIndex > 0 ? tabSort.SelectedIndex : 0;

                switch (NowSortId)
                {
                    //本地
                    case 0:
                        // The flag is cleared only by a successful completion, so a tab searches
                        // again on every visit until one search succeeds.
                        if (_parentWin.IsFanWen_Changed_Local)
                        {
                            //标记为已加载
                            if (countLocal <= 0)
                            {
                                // Needs BindPage to have run; a null page throws here and the
                                // outer catch silently ends the refresh.
                                FrameLocal.Content = page_FW_Local;
                                countLocal = countLocal + 1;
                            }

                            //进度条
                            if (BgWorker_Local.IsBusy)
                            {
                                // CancelAsync does not stop the running query. The old worker
                                // finishes in the background while the new one starts at once, and
                                // the completion handler's sender check decides which result is
                                // shown.
                                BgWorker_Local.CancelAsync();
                                BgWorker_Local = null;
                                BgWorker_Local = new BackgroundWorker();
                                BgWorker_Local.WorkerReportsProgress = false;
                                BgWorker_Local.WorkerSupportsCancellation = true;
                                BgWorker_Local.DoWork += new DoWorkEventHandler(DoWork_Handler_Local);
                                BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Local);
                            }
                            page_FW_Local.BindStatus("搜索中……");
                            page_FW_Local.svLeft.ScrollToHome();
                            BgWorker_Local.RunWorkerAsync(NowSearchWord);
                        }
                        break;

                    //匹配共享
                    case 2:
                        // Case 2 is the like tab and case 1 the web tab; the order of cases here
                        // does not follow the tab order.
                        if (_parentWin.IsFanWen_Changed_Like)
                        {
                            //标记为已加载
                            if (countLike <= 0)
                            {
                                FrameLike.Content = page_FW_Like;
                                countLike = countLike + 1;
                            }

                            //进度条
                            if (BgWorker_Like.IsBusy)
                            {
                                BgWorker_Like.CancelAsync();
                                BgWorker_Like = null;
                                BgWorker_Like = new BackgroundWorker();
                                BgWorker_Like.WorkerReportsProgress = false;
                                BgWorker_Like.WorkerSupportsCancellation = true;
                                BgWorker_Like.DoWork += new DoWorkEventHandler(DoWork_Handler_Like);
                                BgWorker_Like.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Like);
                            }
                            page_FW_Like.BindStatus("搜索中……");
                            page_FW_Like.svLeft.ScrollToHome();
                            BgWorker_Like.RunWorkerAsync(NowSearchWord);
                        }
                        break;

                    //网站共享
                    case 1:
                        if (_parentWin.IsFanWen_Changed_Web)
                        {
                            if (countWeb <= 0)
                            {
                                FrameWeb.Content = page_FW_Web;
                                countWeb = countWeb + 1;
                            }

                            if (BgWorker_Web.IsBusy)
                            {
                                BgWorker_Web.CancelAsync();
                                BgWorker_Web = null;
                                BgWorker_Web = new BackgroundWorker();
                                BgWorker_Web.WorkerReportsProgress = false;
                                BgWorker_Web.WorkerSupportsCancellation = true;
                                BgWorker_Web.DoWork += new DoWorkEventHandler(DoWork_Handler_Web);
                                BgWorker_Web.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Web);
                            }
                            page_FW_Web.BindStatus("搜索中……");
                            page_FW_Web.svLeft.ScrollToHome();
                            BgWorker_Web.RunWorkerAsync(NowSearchWord);
                        }
                        break;

                    //求稿
                    case 3:
                        // True after the first attempt, successful or not, so the template file is
                        // read at most once per page.
                        if (!boolQiuGaoMsg)
                        {
                            try
                            {
                                // The path is resolved against the process's current directory,
                                // not the executable's folder, so a changed working directory
                                // makes the read fail silently.
                                string strRtfPath = System.Environment.CurrentDirectory + "\\template\\qg.rtf";
                                string strRtfContent = System.IO.File.ReadAllText(strRtfPath);
                                RtfUtil.LoadRtf_FromString(RtbQiuGao, strRtfContent);
                            }
                            catch (Exception)
                            {
                            }
                            boolQiuGaoMsg = true;
                        }
                        break;

                   //内容共享
                    case 4:
                        //标记为已加载
                        if (_parentWin.IsFanWen_Changed_Full)
                        {
                            // Page_FW_full.RefreshContent clears IsFanWen_Changed_Full itself, so
                            // this tab navigates again only once the flag is set again.
                            if (countFull <= 0)
                            {
                                FrameFull.Content = page_FW_Full;
                                countFull = countFull + 1;
                            }
                            page_FW_Full.RefreshContent(NowSearchWord);
                        }
                        break;
                }
                return;
            }
            catch (Exception ex)
            {
            }
        }

        //求稿-Web
        private void BtnQiuGao_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hands the address from UrlUtil to Process.Start to open it outside the app; a
                // failure is ignored.
                Process.Start(UrlUtil.strQiuGaoUrl());
            }
            catch (Exception ex)
            { }
        }

        //选项卡改变的时候
        private void tabSort_Selected(object sender, RoutedEventArgs e)
        {
            // Re-runs the search for the newly selected tab with the last keyword; a tab whose
            // change flag is clear does nothing.
            RefreshContent(NowSearchWord);
        }
    }

    /// <summary>
    /// Shape of the JSON reply read by getSearchResultList; total is deserialized but not used in
    /// this file.
    /// </summary>
    class FanWenList
    {
        public int total { get; set; }
        public List<FanWenListItem> result { get; set; }
    }

    /// <summary>
    /// One row of a result list; for local rows, Id is the row position and only FwId and Title are
    /// filled.
    /// </summary>
    public class FanWenListItem
    {
        public int Id { get; set; }
        public int FwId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string WordUrl { get; set; }
    }
}
