/*
 * Runs the main window of a writing app that shows each content tab according to whether the user
 * is logged in and is a member. At construction it loads the saved login, wires two
 * BackgroundWorkers, gates the tabs from the local record and starts the web checks. The
 * membership worker writes fresh data into the local SQLite user row, and its completion handler
 * re-gates the tabs on the UI thread. The message worker polls in a loop and reports progress so a
 * popup opens on the UI thread. Each tab creates its page on first use, guarded by a count per
 * frame that the gate methods also set, and toolbar and menu handlers keep one window per kind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Net;
using System.IO.Compression;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBoxOptions = System.Windows.MessageBoxOptions;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using ToolBar = System.Windows.Controls.ToolBar;
using ListBox = System.Windows.Controls.ListBox;
using TextBox = System.Windows.Controls.TextBox;
using TabControl = System.Windows.Controls.TabControl;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using System.Windows.Resources;
using System.Data.SQLite;
using System.Management;
using System.Web;
using cl;
using static NewWriter.PersonList;
namespace NewWriter
{
    public partial class MainWindow : Window
    {
        //登陆界面展示
        public Page_Local page_Local;
        /// <summary>
        /// Real content pages, each created on its first visit by refreshContentPanel and then
        /// reused, so a page keeps its state across tab switches and search changes.
        /// </summary>
        public Page_Web page_Web;
        public Page_TiaoZhan page_TiaoZhan;
        public Page_Voice page_Voice;
        public Page_WorkList page_WorkList;
        public Page_Wps page_Wps;
        public Page_GeShi page_GeShi;
        public Page_FanWen page_FanWen;
        //未登录的页面展示核心内容区域
        public Page_NoLogin page_NoLogin_WebSucai;
        /// <summary>
        /// Gate pages for visitors with no login, one per gated frame; BindNoLoginInfo creates them
        /// once and reuses them.
        /// </summary>
        public Page_NoLogin page_NoLogin_TiaoZhan;
        public Page_NoLogin page_NoLogin_WorkList;
        public Page_NoLogin page_NoLogin_Voice;
        public Page_NoLogin page_NoLogin_Wps;
        public Page_NoLogin page_NoLogin_GeShi;
        //普通会员的页面展示核心内容区域
        public Page_NoVip page_NoVip_WebSucai;
        /// <summary>
        /// Gate pages for logged-in non-members, one per member-only frame; BindNoVipInfo creates
        /// them once and reuses them.
        /// </summary>
        public Page_NoVip page_NoVip_Voice;
        public Page_NoVip page_NoVip_Wps;
        public Page_NoVip page_NoVip_GeShi;
        //内嵌网页帮助Frame建标记，减少构造次数，提高效率
        public int countLocal = 0;
        /// <summary>
        /// A count of 0 or less tells refreshContentPanel to put the real page into its frame and
        /// raise the count to 1. BindGatePage sets 1 while a gate page is shown and 0 when a gate
        /// page must give way to the real page.
        /// </summary>
        public int countWeb = 0;
        public int countTiaoZhan = 0;
        public int countWorklist = 0;
        public int countVoice = 0;
        public int countWps = 0;
        public int countGeShi = 0;
        public int countFanWen = 0;
        //System窗体，需要全局控制的
        Fm_Improve fm_Improve;
        Fm_NewSuCai fm_NewSuCai;
        /// <summary>
        /// Debounce timer for the search box; tbSearch_TextChanged replaces it on each keystroke
        /// and Timer_SearchTxtChanged sets it to null after its one tick.
        /// </summary>
        System.Windows.Forms.Timer timerSearchChanged;
        Fm_DownSuCai fm_DownSuCai;
        Fm_BF_SC_FromLocal fm_BF_SC_FromLocal;
        Fm_BF_SC_ToWeb fm_BF_SC_ToWeb;
        Fm_BF_SC_FromWeb fm_BF_SC_FromWeb;
        Fm_Help_Gzh fm_Help_Gzh;
        Fm_Login FormLogin;
        Fm_BF_SC_FromOther fm_BF_SC_FromOther;
        Fm_NewFanWen fm_NewFanWen;
        Fm_BF_FW_ToLocal fm_BF_FW_ToLocal;
        Fm_BF_FW_FromLocal fm_BF_FW_FromLocal;
        Fm_BF_FW_FromOther fm_BF_FW_FromOther;
        Fm_DownFanWen fm_DownFanWen;
        Fm_AboutUs fm_AboutUs;

        public List<string> LT { get; set; }
        private List<Person> Perss { get; set; }
        /// <summary>
        /// 当前查询条件
        /// </summary>
        private string NowSearchWord = "";
        public int intTotal = 1;
        /// <summary>
        /// 后台工作组，用于获取web会员信息
        /// </summary>
        private BackgroundWorker BgWorker_GetWebInfo = new BackgroundWorker();
        /// <summary>
        /// 后台工作组，用于获取系统消息
        /// </summary>
        private BackgroundWorker BgWorker_GetMsg = new BackgroundWorker();
        /// <summary>
        /// Holds the raw JSON from the membership fetch, or the error text when the fetch fails; it
        /// is written on the worker thread.
        /// </summary>
        private string strStatus = "";
        /// <summary>
        /// The polling thread replaces this on each round, and ProgressChanged_Handler_GetMsg reads
        /// it on the UI thread.
        /// </summary>
        private WebMessageUtil webMessageUtil = new WebMessageUtil();
        /// <summary>
        /// 靠数据库来选择当前的tag，如果全部刷新源目录会很慢，但是记录当前父记录，只刷新其中的子记录就可以了
        /// </summary>
        private string strTag = "";
        //判断是否审讯新的查询，有新的话，就刷新
        //本地素材
        public bool IsAll_Changed_Local = true;
        /// <summary>
        /// True means the matching local list should be queried again. resetLocalSucaiFlag sets all
        /// six back to true, and nothing in this class sets them to false.
        /// </summary>
        public bool IsChangShi_Changed_Local = true;
        public bool IsTiGang_Changed_Local = true;
        public bool IsCiYu_Changed_Local = true;
        public bool IsJingJu_Changed_Local = true;
        public bool IsJingDian_Changed_Local = true;
        //网络素材
        public bool IsAll_Changed_Web = true;
        /// <summary>
        /// Web counterparts of the local flags; resetWebSucaiFlag sets all six back to true on
        /// every search change.
        /// </summary>
        public bool IsChangShi_Changed_Web = true;
        public bool IsTiGang_Changed_Web = true;
        public bool IsCiYu_Changed_Web = true;
        public bool IsJingJu_Changed_Web = true;
        public bool IsJingDian_Changed_Web = true;
        //网络条约
        public bool IsTiaoZhan_Changed_Web = true;
        //范文：起草文章
        public bool IsFanWen_Changed_Local = true;
        /// <summary>
        /// Flags for the article lists; resetFanWenFlag sets all four back to true.
        /// </summary>
        public bool IsFanWen_Changed_Like = true;
        public bool IsFanWen_Changed_Web = true;
        public bool IsFanWen_Changed_Full = true;


        public MainWindow()
        {
            // The order matters. The frames must exist before the gate methods run. The saved
            // login must be read before HasLogin and IsVip are asked. The workers need their
            // DoWork handlers before the web checks call RunWorkerAsync, or the runs would do
            // nothing.
            InitializeComponent();
            UserUtil.ReadLoginInfoFromLocal();
            BindBackgroundWorker();
            // Gates the tabs at once from the local record. CheckImproveInfo_Web then fetches
            // fresh data in the background, and its completion runs this same check again.
            CheckImproveInfo_Local();
            CheckImproveInfo_Web();
            CheckMsgInfo_Web();
            resetLocalSucaiFlag();
            resetFanWenFlag();
            resetWebSucaiFlag();
        }



        /// <summary>
        /// A visitor sees the login page in every tab that needs an account. Safe to call
        /// repeatedly: the pages are created once and put in a frame only when not already there.
        /// </summary>
        public void BindNoLoginInfo()
        {
            if (page_NoLogin_WebSucai == null) { page_NoLogin_WebSucai = new Page_NoLogin { ParentWindow = this }; }
            if (page_NoLogin_TiaoZhan == null) { page_NoLogin_TiaoZhan = new Page_NoLogin { ParentWindow = this }; }
            if (page_NoLogin_WorkList == null) { page_NoLogin_WorkList = new Page_NoLogin { ParentWindow = this }; }
            if (page_NoLogin_Voice == null) { page_NoLogin_Voice = new Page_NoLogin { ParentWindow = this }; }
            if (page_NoLogin_Wps == null) { page_NoLogin_Wps = new Page_NoLogin { ParentWindow = this }; }
            if (page_NoLogin_GeShi == null) { page_NoLogin_GeShi = new Page_NoLogin { ParentWindow = this }; }
            // On the first call every count is 0, so each frame gets its login page and a count of
            // 1. After that refreshContentPanel will not put the real page into these frames until
            // the state changes.
            countWeb = BindGatePage(FrameWeb, page_NoLogin_WebSucai, countWeb);
            countTiaoZhan = BindGatePage(FrameTiaoZhan, page_NoLogin_TiaoZhan, countTiaoZhan);
            countWorklist = BindGatePage(FrameWorkList, page_NoLogin_WorkList, countWorklist);
            countVoice = BindGatePage(FrameVoice, page_NoLogin_Voice, countVoice);
            countWps = BindGatePage(FrameWps, page_NoLogin_Wps, countWps);
            countGeShi = BindGatePage(FrameGeShi, page_NoLogin_GeShi, countGeShi);
        }

        /// <summary>
        /// A logged-in non-member sees the upgrade page in the member tabs and the real pages in
        /// 公文条约 and 工作清单.
        /// </summary>
        public void BindNoVipInfo()
        {
            if (page_NoVip_WebSucai == null) { page_NoVip_WebSucai = new Page_NoVip { ParentWindow = this }; }
            if (page_NoVip_Voice == null) { page_NoVip_Voice = new Page_NoVip { ParentWindow = this }; }
            if (page_NoVip_Wps == null) { page_NoVip_Wps = new Page_NoVip { ParentWindow = this }; }
            if (page_NoVip_GeShi == null) { page_NoVip_GeShi = new Page_NoVip { ParentWindow = this }; }
            countWeb = BindGatePage(FrameWeb, page_NoVip_WebSucai, countWeb);
            // The treaty and work-list tabs are open to any logged-in user. If they still show a
            // login page from before, BindGatePage returns 0 and the next refresh puts the real
            // page in.
            countTiaoZhan = BindGatePage(FrameTiaoZhan, null, countTiaoZhan);
            countWorklist = BindGatePage(FrameWorkList, null, countWorklist);
            countVoice = BindGatePage(FrameVoice, page_NoVip_Voice, countVoice);
            countWps = BindGatePage(FrameWps, page_NoVip_Wps, countWps);
            countGeShi = BindGatePage(FrameGeShi, page_NoVip_GeShi, countGeShi);
        }

        /// <summary>
        /// A member sees the real pages everywhere.
        /// </summary>
        public void BindVipInfo()
        {
            // Example: after an upgrade FrameVoice shows page_NoVip_Voice with count 1. The call
            // returns 0, so the next visit to tab 5 puts page_Voice in and raises the count back
            // to 1.
            countWeb = BindGatePage(FrameWeb, null, countWeb);
            countTiaoZhan = BindGatePage(FrameTiaoZhan, null, countTiaoZhan);
            countWorklist = BindGatePage(FrameWorkList, null, countWorklist);
            countVoice = BindGatePage(FrameVoice, null, countVoice);
            countWps = BindGatePage(FrameWps, null, countWps);
            countGeShi = BindGatePage(FrameGeShi, null, countGeShi);
        }

        /// <summary>
        /// Returns the frame's new count. With a gate page, it is put in the frame unless already
        /// there, and the count stays above 0 so refreshContentPanel leaves it. With null, a frame
        /// still showing a gate page gets 0, so the next refreshContentPanel puts the real page in;
        /// a frame already showing its real page keeps its count and is not navigated again.
        /// </summary>
        private int BindGatePage(Frame frame, Page gatePage, int count)
        {
            // Example: on logout FrameWeb shows page_Web with count 1. Its content is switched to
            // the login page and 1 is returned, so the real page is not put back until a later
            // call with null.
            if (gatePage != null)
            {
                if (frame.Content != gatePage) { frame.Content = gatePage; }
                return 1;
            }
            // FrameLocal and FrameFanWen never pass through here, so the local and article tabs
            // stay open in every login state.
            if (frame.Content is Page_NoLogin || frame.Content is Page_NoVip) { return 0; }
            return count;
        }

        /// <summary>
        /// Sets only the two buttons from the login state; it does not touch the tabs or the status
        /// label.
        /// </summary>
        public void CheckLoginInfo()
        {
            if (UserUtil.HasLogin())
            {
                btnLogin.Visibility = Visibility.Hidden;
                btnImprove.Visibility = Visibility.Visible;
            }
            else
            {
                btnLogin.Visibility = Visibility.Visible;
                btnImprove.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Picks one of three states: member, logged-in non-member, or visitor. Each branch binds
        /// the tabs first and then sets the label and buttons. Any exception, such as a time that
        /// will not parse, is swallowed. Because BindVipInfo has already run by then, the tabs are
        /// open while the label keeps its earlier text.
        /// </summary>
        public void CheckImproveInfo_Local()
        {
            //根据本地登陆，是否已会员，会员到期时间，修改会员标记
            try
            {
                DateTime t1;
                DateTime t2;
                int dayDif;
                if (UserUtil.HasLogin())
                {
                    #region 已登陆
                    if (UserUtil.IsVip())
                    {
                        BindVipInfo();
                        // A lifetime membership hides both buttons. A sort value other than the
                        // two tested here opens the tabs but leaves the label and buttons as they
                        // were.
                        if (UserUtil.strSort.Equals("forever"))
                        {
                            lbLoginStatus.Content = "终身VIP";
                            btnLogin.Visibility = Visibility.Hidden;
                            btnImprove.Visibility = Visibility.Hidden;
                        }
                        else if (UserUtil.strSort.Equals("year"))
                        {
                            //计算剩余时间
                            t1 = Convert.ToDateTime(UserUtil.strImproveTime);
                            t2 = DateTime.Now;
                            // Rebuilding both values from year, month and day drops the time of
                            // day, so the difference counts calendar days. Example: an expiry at
                            // 08:00 two days ahead, checked at 20:00, is 1 day 12 hours apart raw,
                            // and Days gives 1; after truncation it gives 2.
                            t1 = Convert.ToDateTime(String.Format("{0}-{1}-{2}", t1.Year, t1.Month, t1.Day));
                            t2 = Convert.ToDateTime(String.Format("{0}-{1}-{2}", t2.Year, t2.Month, t2.Day));
                            dayDif = (t1 - t2).Days;
                            lbLoginStatus.Content = "VIP还剩" + dayDif.ToString() + "天！";
                            btnLogin.Visibility = Visibility.Hidden;
                            btnImprove.Visibility = Visibility.Visible;
                            btnImprove.Content = "会员续费";
                        }
                    }
                    else
                    {
                        BindNoVipInfo();
                        lbLoginStatus.Content = "免费用户";
                        btnImprove.Content = "升级会员";
                        btnLogin.Visibility = Visibility.Hidden;
                        btnImprove.Visibility = Visibility.Visible;
                    }
                    #endregion
                }
                else
                {
                    BindNoLoginInfo();
                    lbLoginStatus.Content = "尚未登录";
                    btnLogin.Visibility = Visibility.Visible;
                    btnImprove.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Starts the fetch only when a user id is stored. BackgroundWorker throws
        /// InvalidOperationException if RunWorkerAsync is called again while a run is still busy.
        /// </summary>
        public void CheckImproveInfo_Web()
        {
            //根据web信息刷新登陆信息
            //启动一个后台线程去取数据
            if (UserUtil.longUserId > 0)
            {
                BgWorker_GetWebInfo.RunWorkerAsync();
            }
        }
        /// <summary>
        /// The message worker loops until it is cancelled, so after the first start it stays busy.
        /// A second call here while it runs would throw from RunWorkerAsync.
        /// </summary>
        public void CheckMsgInfo_Web()
        {
            //启动一个后台线程去取数据
            if (UserUtil.longUserId > 0)
            {
                BgWorker_GetMsg.RunWorkerAsync();
            }
        }


        private void TabLocalWeb__SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            refreshContentPanel();
        }
        //刷新核心内容栏目
        public void refreshContentPanel()
        {
            // Reads the search text, then acts only on the selected tab. It creates that tab's
            // page if needed, puts it into the frame when the count is 0 or less, and then
            // refreshes it. Tabs 5 to 7 are only put into place and never re-queried, and tab 4
            // refreshes without the search word. Any exception is swallowed, so a failing page
            // leaves the panel as it was.
            try
            {
                int tabSelectedIndex;
                NowSearchWord = tbSearch.Text;
                tabSelectedIndex = tabLeftSort.SelectedIndex;

                if (tabSelectedIndex == 0)//本地素材
                {
                    if (page_Local == null)
                    {
                        page_Local = new Page_Local();
                        page_Local.ParentWindow = this;
                    }
                    // The count, not the frame's current content, decides whether to navigate.
                    // While a gate page holds the count at 1 the real page stays out of the frame.
                    if (countLocal <= 0)
                    {
                        FrameLocal.Content = page_Local;
                        countLocal++;
                    }
                    page_Local.RefreshContent(NowSearchWord);
                }
                else if (tabSelectedIndex == 1)//网络素材
                {
                    if (page_Web == null)
                    {
                        page_Web = new Page_Web();
                        page_Web.ParentWindow = this;
                    }
                    if (countWeb <= 0)
                    {
                        FrameWeb.Content = page_Web;
                        countWeb++;
                    }
                    // This runs even while FrameWeb shows a gate page, because the page object is
                    // created and refreshed whatever the count is.
                    page_Web.RefreshContent(NowSearchWord);
                }
                else if (tabSelectedIndex == 2)//范文
                {
                    if (page_FanWen == null)
                    {
                        page_FanWen = new Page_FanWen();
                        page_FanWen.ParentWindow = this;
                        // BindPage runs only once, when the page is created, not on later visits
                        // or searches.
                        page_FanWen.BindPage();
                    }
                    if (countFanWen <= 0)
                    {
                        FrameFanWen.Content = page_FanWen;
                        countFanWen++;
                    }
                    page_FanWen.RefreshContent(NowSearchWord);
                }
                else if (tabSelectedIndex == 3)//公文条约
                {
                    if (page_TiaoZhan == null)
                    {
                        page_TiaoZhan = new Page_TiaoZhan();
                        page_TiaoZhan.ParentWindow = this;
                    }
                    if (countTiaoZhan <= 0)
                    {
                        FrameTiaoZhan.Content = page_TiaoZhan;
                        countTiaoZhan++;
                    }
                    page_TiaoZhan.RefreshContent(NowSearchWord);
                }
                else if (tabSelectedIndex == 4)//工作清单
                {
                    if (page_WorkList == null)
                    {
                        page_WorkList = new Page_WorkList();
                        page_WorkList.ParentWindow = this;
                    }
                    if (countWorklist <= 0)
                    {
                        FrameWorkList.Content = page_WorkList;
                        countWorklist++;
                    }
                    page_WorkList.RefreshContent();
                }
                else if (tabSelectedIndex == 5)//语音播报
                {
                    if (page_Voice == null)
                    {
                        page_Voice = new Page_Voice();
                        page_Voice.ParentWindow = this;
                        // The help text is loaded once, at creation; later visits only check the
                        // frame.
                        page_Voice.getHelpWord();
                    }
                    if (countVoice <= 0)
                    {
                        FrameVoice.Content = page_Voice;
                        countVoice++;
                    }
                }
                else if (tabSelectedIndex == 6)//wps使用
                {
                    if (page_Wps == null)
                    {
                        page_Wps = new Page_Wps();
                        page_Wps.ParentWindow = this;
                        page_Wps.getHelpWord();
                    }
                    if (countWps <= 0)
                    {
                        FrameWps.Content = page_Wps;
                        countWps++;
                    }
                }
                else if (tabSelectedIndex == 7)//公文在线编排
                {
                    if (page_GeShi == null)
                    {
                        page_GeShi = new Page_GeShi();
                        page_GeShi.ParentWindow = this;
                    }
                    if (countGeShi <= 0)
                    {
                        FrameGeShi.Content = page_GeShi;
                        countGeShi++;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void BindBackgroundWorker()
        {
            // Must run once, before either worker starts. The handlers are added with +=, so a
            // second call would make each run fire them twice.
            BgWorker_GetWebInfo.WorkerReportsProgress = true;
            BgWorker_GetWebInfo.WorkerSupportsCancellation = true;
            BgWorker_GetWebInfo.DoWork += new DoWorkEventHandler(DoWork_Handler_GetWebInfo);
            BgWorker_GetWebInfo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_GetWebInfo);

            // ReportProgress throws InvalidOperationException unless WorkerReportsProgress is
            // true, so the polling loop depends on this setting.
            BgWorker_GetMsg.WorkerReportsProgress = true;
            BgWorker_GetMsg.WorkerSupportsCancellation = true;
            BgWorker_GetMsg.DoWork += new DoWorkEventHandler(DoWork_Handler_GetMsg);
            BgWorker_GetMsg.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_GetMsg);
            BgWorker_GetMsg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_GetMsg);
        }

        private void DoWork_Handler_GetWebInfo(object sender, DoWorkEventArgs args)
        {
            // Runs on a thread-pool thread. It fetches the membership JSON, updates the prices
            // held in CommonConfig, writes the sort and expiry into the local user row, and
            // re-reads the login. The completion handler then re-gates the tabs from that fresh
            // data.
            SQLiteHelper sh = null;
            try
            {
                strStatus = getWebImproveInfo();
                ImproveUtil improveInfo = JsonConvert.DeserializeObject<ImproveUtil>(strStatus);
                if (improveInfo.YearPrice != CommonConfig.YearPrice) { CommonConfig.YearPrice = improveInfo.YearPrice; }
                if (improveInfo.ForeverPrice != CommonConfig.ForeverPrice) { CommonConfig.ForeverPrice = improveInfo.ForeverPrice; }
                sh = new SQLiteHelper();
                // Columns and values are paired by position (sort to improveInfo.Sort,
                // improve_time to improveInfo.ImproveTime), and the row is chosen by userid equal
                // to the logged-in id.
                sh.UpdateValues("user",
                        new string[] { "sort", "improve_time"},
                        new string[] { improveInfo.Sort, improveInfo.ImproveTime},
                        "userid", UserUtil.longUserId.ToString(), "=");
                sh.CloseConnection();
                // Re-reading here, still on the worker thread, means UserUtil holds the new
                // membership before RunWorkerCompleted calls CheckImproveInfo_Local.
                UserUtil.ReadLoginInfoFromLocal();
            }
            catch (Exception ex)
            {
                // On any failure, whether network, JSON or database, the connection is closed if
                // it was opened and the local record stays as it was. The completion handler still
                // re-gates the tabs from the saved data.
                if (sh != null) sh.CloseConnection();
                strStatus = "网络异常！！！";
            }
        }

        private string getWebImproveInfo()
        {
            // A blocking download that is called only from the worker thread. Exceptions go up to
            // the DoWork catch. DefaultCredentials sends the current Windows user's credentials if
            // the server asks for them.
            WebClient wc = new WebClient();
            wc.Credentials = CredentialCache.DefaultCredentials;
            string strUrl = UrlUtil.strGetImrpoveUrl();
            Byte[] pageData = wc.DownloadData(strUrl);
            return (System.Text.Encoding.UTF8.GetString(pageData)); //如果获取网站页面采用的是UTF-8，则使用这句
        }

        private void RunWorkerCompleted_GetWebInfo(object sender, RunWorkerCompletedEventArgs args)
        {
            // BackgroundWorker raises this on the thread that started it, which is the UI thread
            // here, so the gate methods can touch the frames and labels. It runs whether the fetch
            // succeeded or failed.
            CheckImproveInfo_Local();
        }

        private void ProgressChanged_Handler_GetWebInfo(object sender, ProgressChangedEventArgs args)
        {
        }
        private void DoWork_Handler_GetMsg(object sender, DoWorkEventArgs args)
        {
            // Loops until cancelled. Each round fetches the message list, replaces webMessageUtil
            // and reports progress, then sleeps for TIME_DIF_MSG milliseconds. A failed round is
            // ignored so the next one retries. Cancellation is checked only at the top of the
            // loop, so CancelAsync takes effect after at most one download and one sleep.
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        args.Cancel = true;
                        break;
                    }
                    try
                    {
                        WebClient wc = new WebClient();
                        wc.Credentials = CredentialCache.DefaultCredentials;
                        string strUrl = UrlUtil.strGetMsgUrl();
                        Byte[] pageData = wc.DownloadData(strUrl);
                        string strResult = System.Text.Encoding.UTF8.GetString(pageData);
                        webMessageUtil = JsonConvert.DeserializeObject<WebMessageUtil>(strResult);
                        // The progress handler acts only on the value 6, which is what this line
                        // sends.
                        worker.ReportProgress(6);
                    }
                    catch (Exception ex)
                    {
                    }
                    Thread.Sleep(CommonConfig.TIME_DIF_MSG);
                }
            }
            catch (Exception ex)
            {
                strStatus = "网络异常！！！";
            }
        }
        private void ProgressChanged_Handler_GetMsg(object sender, ProgressChangedEventArgs args)
        {
            try
            {
                // Runs on the UI thread. A new window opens on every round whose result has total
                // above 0, and earlier windows are not closed here.
                if (args.ProgressPercentage == 6 && webMessageUtil.total > 0)
                {
                    WebMessageTips webMessageTips = new WebMessageTips();
                    webMessageTips.webMessageItems = webMessageUtil.result;
                    webMessageTips.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    webMessageTips.BindMsgInfo();
                    webMessageTips.Show();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void RunWorkerCompleted_GetMsg(object sender, RunWorkerCompletedEventArgs args)
        {
        }

        private void btnImprove_Click(object sender, RoutedEventArgs e)
        {
            // IsLoaded turns false once a window has been closed, so a closed window is replaced
            // by a new one. One still open is only focused, which keeps a single instance per
            // kind; the other window handlers follow the same pattern.
            if (fm_Improve == null || fm_Improve.IsLoaded == false)
            {
                fm_Improve = new Fm_Improve();
                fm_Improve.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                fm_Improve.ParentWindow = this;
                fm_Improve.Show();
            }
            else
            {
                fm_Improve.Focus();
            }
        }

        private void ShowTreeView()
        {
            // Builds a fixed two-branch tree: two top nodes, each with two tag children. It then
            // sets the tree as the ItemsSource of tvTag.
            List<PropertyNodeItem> list = new List<PropertyNodeItem>();
            //生成第一个分支
            PropertyNodeItem firstItem = new PropertyNodeItem();
            firstItem.DisplayName = "Node No.1";
            firstItem.Name = "This is the discription of Node1. This is a folder.";
            PropertyNodeItem firstSubItem1 = new PropertyNodeItem();
            firstSubItem1.DisplayName = "Tag No.1";
            firstSubItem1.Name = "This is the discription of Tag 1. This is a tag.";
            firstItem.Children.Add(firstSubItem1);
            PropertyNodeItem firstSubItem2 = new PropertyNodeItem();
            firstSubItem2.DisplayName = "Tag No.2";
            firstSubItem2.Name = "This is the discription of Tag 2. This is a tag.";
            firstSubItem2.Children.Add(firstSubItem1);
            firstItem.Children.Add(firstSubItem2);
            list.Add(firstItem);

            //生成第二个分支
            PropertyNodeItem secondItem = new PropertyNodeItem();
            secondItem.DisplayName = "Node No.2";
            secondItem.Name = "This is the discription of Node 2. This is a folder.";
            PropertyNodeItem secondSubItem1 = new PropertyNodeItem();
            secondSubItem1.DisplayName = "Tag No.3";
            secondSubItem1.Name = "This is the discription of Tag 3. This is a tag.";
            secondItem.Children.Add(secondSubItem1);
            PropertyNodeItem secondSubItem2 = new PropertyNodeItem();
            secondSubItem2.DisplayName = "Tag No.4";
            secondSubItem2.Name = "This is the discription of Tag 4. This is a tag.";
            secondItem.Children.Add(secondSubItem2);
            list.Add(secondItem);

            this.tvTag.ItemsSource = list;
        }

        private void btnNewSuCai_Click(object sender, RoutedEventArgs e)
        {
            if (fm_NewSuCai == null || fm_NewSuCai.IsLoaded == false)
            {
                fm_NewSuCai = new Fm_NewSuCai();
                fm_NewSuCai.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                fm_NewSuCai.ParentWindow = this;
                fm_NewSuCai.Show();
            }
            else
            {
                fm_NewSuCai.Focus();
            }
        }

        private void tvTag_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.tvTag.SelectedItem != null)
            {
                PropertyNodeItem item = this.tvTag.SelectedItem as PropertyNodeItem;
                // Stores the selected node's display name in strTag.
                strTag = item.DisplayName.ToString();
            }
        }

        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change to the text marks every cached list stale, even before the delayed
            // refresh runs.
            resetLocalSucaiFlag();
            resetWebSucaiFlag();
            IsTiaoZhan_Changed_Web = true;
            resetFanWenFlag();
            // Stopping the old timer and making a new one restarts the wait on each keystroke.
            // Example: with a TIME_DELAY of 500, three keys typed 100 ms apart give one refresh,
            // 500 ms after the third key. The Windows Forms timer ticks on the UI thread, so the
            // refresh can touch controls.
            if (timerSearchChanged != null) { timerSearchChanged.Stop(); }
            timerSearchChanged = new System.Windows.Forms.Timer();
            timerSearchChanged.Enabled = true;
            timerSearchChanged.Interval = CommonConfig.TIME_DELAY;
            timerSearchChanged.Tick += new EventHandler(Timer_SearchTxtChanged);
            timerSearchChanged.Start();
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            resetLocalSucaiFlag();
            resetWebSucaiFlag();
            IsTiaoZhan_Changed_Web = true;
            resetFanWenFlag();
            // Tabs 4 to 7 do not search by text, so a search from them moves the selection to the
            // local tab first.
            if (tabLeftSort.SelectedIndex > 3)
            {
                tabLeftSort.SelectedIndex = 0;
            }
            this.refreshContentPanel();
        }

        private void Timer_SearchTxtChanged(object sender, EventArgs e)
        {
            // One-shot: the timer is stopped and dropped after a single refresh, and the next
            // keystroke creates a new one.
            this.refreshContentPanel();
            timerSearchChanged.Stop();
            timerSearchChanged = null;
        }

        private void TbSearchTag_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        public void resetLocalSucaiFlag()
        {
            // Called together with the web and article resets whenever the search changes, and
            // from the constructor.
            IsAll_Changed_Local = true;
            IsChangShi_Changed_Local = true;
            IsTiGang_Changed_Local = true;
            IsCiYu_Changed_Local = true;
            IsJingJu_Changed_Local = true;
            IsJingDian_Changed_Local = true;

        }
        public void resetWebSucaiFlag()
        {
            IsAll_Changed_Web = true;
            IsChangShi_Changed_Web = true;
            IsTiGang_Changed_Web = true;
            IsCiYu_Changed_Web = true;
            IsJingJu_Changed_Web = true;
            IsJingDian_Changed_Web = true;

        }

        public void resetFanWenFlag()
        {
            IsFanWen_Changed_Local = true;
            IsFanWen_Changed_Like = true;
            IsFanWen_Changed_Web = true;
            IsFanWen_Changed_Full = true;
        }

        private void btnWebSuCai_Click(object sender, RoutedEventArgs e)
        {
            // Web material needs a login. Visitors get a short tip, and a logged-in user gets the
            // single download window.
            if (UserUtil.HasLogin() == false)
            {
                MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_LOGIN, 1000, false);
                return;
            }
            else
            {
                if (fm_DownSuCai == null || !fm_DownSuCai.IsLoaded)
                {
                    fm_DownSuCai = new Fm_DownSuCai();
                    fm_DownSuCai.ParentWindow = this;
                    fm_DownSuCai.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    fm_DownSuCai.Show();
                }
                else
                {
                    fm_DownSuCai.Focus();
                }
            }
        }
        private void btnPpt_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with an address opens it through the shell with the default handler.
            Process.Start(UrlUtil.strPptUrl());
        }

        private void btnQiuGao_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(UrlUtil.strQiuGaoUrl());
        }

        private void MenuToLocal_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other menu windows, this one is not kept in a field, so each click opens
            // another copy.
            Fm_BF_SC_ToLocal fm = new Fm_BF_SC_ToLocal();
            fm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            fm.Show();
        }

        private void MenuFromLocal_Click(object sender, RoutedEventArgs e)
        {
            if (fm_BF_SC_FromLocal == null || fm_BF_SC_FromLocal.IsLoaded == false)
            {
                fm_BF_SC_FromLocal = new Fm_BF_SC_FromLocal();
                fm_BF_SC_FromLocal.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                fm_BF_SC_FromLocal.Show();
            }
            else
            {
                fm_BF_SC_FromLocal.Focus();
            }
        }

        private void MenuToWeb_Click(object sender, RoutedEventArgs e)
        {
            if (UserUtil.HasLogin() == false)
            {
                MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_LOGIN, 1000, false);
                return;
            }
            else
            {
                if (fm_BF_SC_ToWeb == null || fm_BF_SC_ToWeb.IsLoaded == false)
                {
                    fm_BF_SC_ToWeb = new Fm_BF_SC_ToWeb();
                    fm_BF_SC_ToWeb.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    fm_BF_SC_ToWeb.Show();
                }
                else
                {
                    fm_BF_SC_ToWeb.Focus();
                }
            }
        }

        private void MenuFromWeb_Click(object sender, RoutedEventArgs e)
        {
            if (UserUtil.HasLogin() == false)
            {
                MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_LOGIN, 1000, false);
                return;
            }
            else
            {
                if (fm_BF_SC_FromWeb == null || fm_BF_SC_FromWeb.IsLoaded == false)
                {
                    fm_BF_SC_FromWeb = new Fm_BF_SC_FromWeb();
                    fm_BF_SC_FromWeb.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    fm_BF_SC_FromWeb.Show();
                }
                else
                {
                    fm_BF_SC_FromWeb.Focus();
                }
            }
        }
        private void MenuGZH_Click(object sender, RoutedEventArgs e)
        {
            if (fm_Help_Gzh == null || fm_Help_Gzh.IsLoaded == false)
            {
                fm_Help_Gzh = new Fm_Help_Gzh();
                fm_Help_Gzh.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                fm_Help_Gzh.Show();
            }
            else
            {
                fm_Help_Gzh.Focus();
            }
        }

        private void btnQQ_Group_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(UrlUtil.strGoToQqUrl());
        }

        private void MenuHowToUse_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(UrlUtil.strGoToHelpUrl());
        }

        public void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (FormLogin == null || FormLogin.IsLoaded == false)
            {
                FormLogin = new Fm_Login();
                FormLogin.ParentWindow = this;
                FormLogin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                FormLogin.Show();
            }
            else
            {
                FormLogin.Focus();
            }
        }

        private void MenuFromOther_Click(object sender, RoutedEventArgs e)
        {
            if (fm_BF_SC_FromOther == null || fm_BF_SC_FromOther.IsLoaded == false)
            {
                fm_BF_SC_FromOther = new Fm_BF_SC_FromOther();
                fm_BF_SC_FromOther.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                fm_BF_SC_FromOther.Show();
            }
            else
            {
                fm_BF_SC_FromOther.Focus();
            }

        }

        private void btnNewFanWen_Click(object sender, RoutedEventArgs e)
        {
            if (fm_NewFanWen == null || fm_NewFanWen.IsLoaded == false)
            {
                fm_NewFanWen = new Fm_NewFanWen();
                fm_NewFanWen.ParentWindow = this;
                fm_NewFanWen.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                fm_NewFanWen.Show();
            }
            else
            {
                fm_NewFanWen.Focus();
            }
        }

        private void FanwenToLocal_Click(object sender, RoutedEventArgs e)
        {
            if (fm_BF_FW_ToLocal == null || fm_BF_FW_ToLocal.IsLoaded == false)
            {
                fm_BF_FW_ToLocal = new Fm_BF_FW_ToLocal();
                fm_BF_FW_ToLocal.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                fm_BF_FW_ToLocal.Show();
            }
            else
            {
                fm_BF_FW_ToLocal.Focus();
            }
        }

        private void FanwenFromLocal_Click(object sender, RoutedEventArgs e)
        {
            if (fm_BF_FW_FromLocal == null || fm_BF_FW_FromLocal.IsLoaded == false)
            {
                fm_BF_FW_FromLocal = new Fm_BF_FW_FromLocal();
                fm_BF_FW_FromLocal.ParentWindow = this;
                fm_BF_FW_FromLocal.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                fm_BF_FW_FromLocal.Show();
            }
            else
            {
                fm_BF_FW_FromLocal.Focus();
            }
        }

        private void FanwenFromOther_Click(object sender, RoutedEventArgs e)
        {
            if (UserUtil.HasLogin() == false)
            {
                MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_LOGIN, 1000, false);
                return;
            }
            else
            {
                if (fm_BF_FW_FromOther == null || fm_BF_FW_FromOther.IsLoaded == false)
                {
                    fm_BF_FW_FromOther = new Fm_BF_FW_FromOther();
                    fm_BF_FW_FromOther.ParentWindow = this;
                    fm_BF_FW_FromOther.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    fm_BF_FW_FromOther.Show();
                }
                else
                {
                    fm_BF_FW_FromOther.Focus();
                }
            }
        }

        private void btnWebFanWen_Click(object sender, RoutedEventArgs e)
        {
            if (UserUtil.HasLogin() == false)
            {
                MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_LOGIN, 1000, false);
                return;
            }
            else
            {
                if (fm_DownFanWen == null || !fm_DownFanWen.IsLoaded)
                {
                    fm_DownFanWen = new Fm_DownFanWen();
                    fm_DownFanWen.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    fm_DownFanWen.Show();
                }
                else
                {
                    fm_DownFanWen.Focus();
                }
            }
        }

        private void MenuUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The path is built from the current working directory, which may differ from the
                // folder of the running program. If the start fails, a tip suggests updating from
                // the website.
                Process.Start(System.Environment.CurrentDirectory + "\\" + CommonConfig.UPDATE_EXE_NAME);
            }
            catch (Exception ex)
            {
                MessageTipsUtil.Show("更新程序出现错误，请前往网站下载更新！", 1000, false);
            }
        }

        private void MenuAboutUs_Click(object sender, RoutedEventArgs e)
        {
            if (fm_AboutUs == null || fm_AboutUs.IsLoaded == false)
            {
                fm_AboutUs = new Fm_AboutUs();
                fm_AboutUs.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                fm_AboutUs.Show();
            }
            else
            {
                fm_AboutUs.Focus();
            }
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            // A running instance is checked first and ends the check. Otherwise a registry result
            // above 0 counts as installed.
            if (CommonConfig.isRunWps()) { MessageTipsUtil.Show("已安装，正在运行", 1000, false); return; }
            if (CommonConfig.ExistsRegedit() > 0) { MessageTipsUtil.Show("已经安装", 1000, false); }
            else { MessageTipsUtil.Show("还没有安装", 1000, false); }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // Cancelling lets the polling loop exit at its next check. The processes with this
                // name are then killed, and any error during shutdown is ignored.
                if (BgWorker_GetMsg.IsBusy) { BgWorker_GetMsg.CancelAsync(); }
                Process[] MyProcesses = Process.GetProcessesByName("6点公文伴侣");
                if (MyProcesses.Length > 0)
                {
                    foreach (Process pTemp in MyProcesses)
                    {
                        pTemp.Kill();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
    /// <summary>
    /// Plain data holder with an id and a question-and-answer text pair.
    /// </summary>
    public class TiaoZhanItem
    {
        public int Id { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
