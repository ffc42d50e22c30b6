/*
 * Polls a web service on a background worker until it reports an upgrade sort of "year" or
 * "forever". It then writes that sort and its time into the local user row and reloads the login
 * info. On completion it switches the page's panels and asks the parent window to recheck and
 * redraw. An exception ends the poll silently, but the completion step still runs.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace NewWriter
{
    /// <summary>
    /// Page_NoVip.xaml 的交互逻辑
    /// </summary>
    public partial class Page_NoVip : Page
    {
        private MainWindow _parentWin;
        public MainWindow ParentWindow { get { return _parentWin; } set { _parentWin = value; } }

        //开启一个线程获取网络信息
        private BackgroundWorker BgWorker_GetWebInfo = new BackgroundWorker();
        private String strReturn = "";

        public Page_NoVip()
        {
            InitializeComponent();

            //GetWebInfo
            BgWorker_GetWebInfo.WorkerReportsProgress = true;
            BgWorker_GetWebInfo.WorkerSupportsCancellation = true;
            BgWorker_GetWebInfo.DoWork += new DoWorkEventHandler(DoWork_Handler_GetWebInfo);
            BgWorker_GetWebInfo.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_GetWebInfo);
            BgWorker_GetWebInfo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_GetWebInfo);
        }

        /// <summary>
        /// Starts the upgrade poll whenever the page is shown, unless it is still running.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // RunWorkerAsync throws on a busy worker, so reloading the page during a poll does not
            // start a second one.
            if (!BgWorker_GetWebInfo.IsBusy)
            {
                BgWorker_GetWebInfo.RunWorkerAsync();
            }
        }

        //----------------------GetWebInfo--------------
        private void DoWork_Handler_GetWebInfo(object sender, DoWorkEventArgs args)
        {
            try
            {
                bool flag = true;
                // The loop ends only on a "year" or "forever" reply, or when an exception leaves
                // it.
                while (flag)
                {
                    //请求升级是否成功
                    strReturn = getWebImproveInfo();
                    // A reply that deserializes to null, or that has no Sort, throws here and ends
                    // the poll without any update.
                    ImproveUtil improveUtil = Newtonsoft.Json.JsonConvert.DeserializeObject<ImproveUtil>(strReturn);
                    if (improveUtil.Sort.Equals("year"))
                    {
                        // Both conversions are discarded; they only throw if a time string cannot
                        // be parsed, which ends the poll before the row is written.
                        Convert.ToDateTime(UserUtil.strImproveTime);
                        Convert.ToDateTime(improveUtil.ImproveTime);
                        SQLiteHelper sql = new SQLiteHelper();
                        sql.UpdateValues("user", new String[] { "sort", "improve_time" }, new String[] { improveUtil.Sort, improveUtil.ImproveTime }, "userid", UserUtil.longUserId.ToString(), "=");
                        sql.CloseConnection();
                        // Reloading makes UserUtil reflect the sort just stored.
                        UserUtil.ReadLoginInfoFromLocal();
                        flag = false;
                    }
                    else if (improveUtil.Sort.Equals("forever"))
                    {
                        //升级自动成功
                        SQLiteHelper sql = new SQLiteHelper();
                        sql.UpdateValues("user", new String[] { "sort", "improve_time" }, new String[] { improveUtil.Sort, improveUtil.ImproveTime }, "userid", UserUtil.longUserId.ToString(), "=");
                        sql.CloseConnection();
                        UserUtil.ReadLoginInfoFromLocal();
                        strReturn = "升级终身VIP成功";
                        flag = false;
                    }
                    else
                    {
                        //失败，等待再次尝试
                        Thread.Sleep(15000);

                    }
                }

            }
            catch (Exception)
            {
                return;

            }
        }
        private String getWebImproveInfo()
        {
            WebClient wc = new WebClient();
            //对wc进行处理，使用凭证，代理服务器，自定义报头等等
            wc.Credentials = CredentialCache.DefaultCredentials;
            //创建请求URl
            String strUrl = UrlUtil.strGetImrpoveUrl();
            //下载URl地址源码至字节数组
            byte[] buffer = wc.DownloadData(strUrl);
            // The body is decoded as UTF-8 whatever the response headers say.
            String strGet = Encoding.UTF8.GetString(buffer);
            return strGet;
        }
        private void RunWorkerCompleted_GetWebInfo(object sender, RunWorkerCompletedEventArgs args)
        {
            // This runs on the UI thread after success or failure alike, so the panels switch even
            // when no upgrade was stored.
            DpStatus.Visibility = Visibility.Visible;
            DpStep.Visibility = Visibility.Hidden;
            GridTop.Visibility = Visibility.Hidden;
            try
            {
                // The parent rereads the local upgrade info before redrawing, and errors from
                // either call are swallowed.
                _parentWin.CheckImproveInfo_Local();
                _parentWin.refreshContentPanel();
            }
            catch (Exception)
            {
                return;
            }
        }

        private void ProgressChanged_Handler_GetWebInfo(object sender, ProgressChangedEventArgs args)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

    }
}
