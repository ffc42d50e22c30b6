/*
 * Shows membership prices and polls the server in the background until the current user's account
 * has been upgraded. The worker repeatedly fetches the upgrade-status JSON. A later yearly expiry
 * or a lifetime grade is written to the local user table, login info is reloaded, and a result
 * message is left in strReturn. The completion handler then swaps the price view for a status view
 * and asks the parent window to recheck login and refresh its content. Closing the window cancels
 * the polling.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Net;
using Newtonsoft.Json;
using System.Text;

namespace NewWriter
{
    /// <summary>
    /// Shape of the upgrade-status JSON; the worker reads Sort, compared against "year" and
    /// "forever", and ImproveTime.
    /// </summary>
    public class ImproveUtil {
        public string Sort { get; set; }
        public string ImproveTime { get; set; }
        public int YearPrice { get; set; }
        public int ForeverPrice { get; set; }
        
    
    }

    public partial class Fm_Improve : Window
    {
        /// <summary>
        /// Parent to refresh after an upgrade; calls on it are wrapped, so an unset parent does not
        /// stop the result from being shown.
        /// </summary>
        private MainWindow _parentWin;
        public MainWindow ParentWindow
        {
            get
            {
                return _parentWin;
            }
            set
            {
                _parentWin = value;
            }
        }
        private BackgroundWorker BgWorker_GetWebInfo = new BackgroundWorker();

        /// <summary>
        /// Holds the raw server response while polling, then the message shown on completion.
        /// </summary>
        string strReturn = "";

        public Fm_Improve()
        {
            InitializeComponent();

            this.lbYear.Content = "普通会员每年" + CommonConfig.YearPrice.ToString() + "元，一年内可免费使用软件和网站";
            this.lbForever.Content = "终身会员只要" + CommonConfig.ForeverPrice.ToString() + "元，可终身免费使用软件和网站";
            
            BgWorker_GetWebInfo.WorkerReportsProgress = true;
            BgWorker_GetWebInfo.WorkerSupportsCancellation = true;

            BgWorker_GetWebInfo.DoWork += new DoWorkEventHandler(DoWork_Handler_GetWebInfo);
            BgWorker_GetWebInfo.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_GetWebInfo);
            BgWorker_GetWebInfo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_GetWebInfo);

            // Polling starts as soon as the window is constructed.
            BgWorker_GetWebInfo.RunWorkerAsync();
        }

        /// <summary>
        /// Loops until an upgrade is detected, an exception occurs or cancellation is requested;
        /// each round without an upgrade sleeps 10 seconds before asking again.
        /// </summary>
        private void DoWork_Handler_GetWebInfo(object sender, DoWorkEventArgs args)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                bool bContinue=true;
                while(bContinue){
                    // Checked once per round, so after CancelAsync the worker can run for up to
                    // one more sleep plus one request.
                    if (worker.CancellationPending)
                    {
                        args.Cancel = true;
                        bContinue = false;
                        break;
                    }
                    strReturn = getWebImproveInfo();
               
                    ImproveUtil lUtil = JsonConvert.DeserializeObject<ImproveUtil>(strReturn);
                    // A yearly grade counts as an upgrade only if the server's expiry falls on a
                    // later calendar day than the locally stored one.
                    if (lUtil.Sort.Equals("year"))
                    {
                        DateTime dt1 = System.Convert.ToDateTime(UserUtil.strImproveTime);
                        DateTime dt2 = System.Convert.ToDateTime(lUtil.ImproveTime);
                        // Rebuilding each date from year, month and day drops the time of day. A
                        // local expiry at 23:00 on day D and a server one at 01:00 on D+1 are 2
                        // hours apart (Days 0), but 1 day apart once truncated.
                        dt1 = System.Convert.ToDateTime(dt1.Year.ToString() + "-" + dt1.Month.ToString() + "-" + dt1.Day.ToString());
                        dt2 = System.Convert.ToDateTime(dt2.Year.ToString() + "-" + dt2.Month.ToString() + "-" + dt2.Day.ToString());
                        TimeSpan l = dt2 - dt1;
                        if (l.Days >0)
                        {
                            SQLiteHelper sqlHelper = new SQLiteHelper();
                            // The new grade and expiry are written to the local user row, then
                            // ReadLoginInfoFromLocal reloads UserUtil so that strImproveTime holds
                            // the new expiry.
                            sqlHelper.UpdateValues("user", new string[] { "sort", "improve_time" }, new string[] { lUtil.Sort, lUtil.ImproveTime }, "userid", UserUtil.longUserId.ToString());
                            sqlHelper.CloseConnection();
                            UserUtil.ReadLoginInfoFromLocal();
                            DateTime dt11 = System.Convert.ToDateTime(UserUtil.strImproveTime);
                            DateTime dt22 = System.DateTime.Now;
                            dt11 = System.Convert.ToDateTime(dt11.Year.ToString() + "-" + dt11.Month.ToString() + "-" + dt11.Day.ToString());
                            dt22 = System.Convert.ToDateTime(dt22.Year.ToString() + "-" + dt22.Month.ToString() + "-" + dt22.Day.ToString());
                            // Remaining days are whole calendar days from today to the new expiry;
                            // an expiry 365 days ahead gives 升级成功,剩余365天.
                            int i = (dt11 - dt22).Days;
                            strReturn = "升级成功,剩余" + i.ToString() + "天";
                            bContinue = false;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(10000);
                        }
                    }
                    else if (lUtil.Sort.Equals("forever"))
                    {
                        // A lifetime grade is stored at once, without comparing dates.
                        SQLiteHelper sqlHelper = new SQLiteHelper();
                        sqlHelper.UpdateValues("user", new string[] { "sort", "improve_time" }, new string[] { lUtil.Sort, lUtil.ImproveTime }, "userid", UserUtil.longUserId.ToString());
                        sqlHelper.CloseConnection();
                        UserUtil.ReadLoginInfoFromLocal();
                        strReturn = "升级终身VIP成功";
                        bContinue = false;
                    }
                    else
                    {
                        // Any other grade means no upgrade yet, so the loop waits and polls again.
                        System.Threading.Thread.Sleep(10000); 
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, parse or database errors end the polling, and the completion handler
                // shows this message as the result.
                strReturn = "网络异常！！！";
            }
        }
        /// <summary>
        /// Fetches the upgrade-status JSON as UTF-8 text; failures propagate to the polling loop's
        /// catch block.
        /// </summary>
        private string getWebImproveInfo() {
            WebClient _client = new WebClient();
            _client.Credentials = CredentialCache.DefaultCredentials;
            String strUrl = UrlUtil.strGetImrpoveUrl();
            byte[] data = _client.DownloadData(strUrl);
            return Encoding.UTF8.GetString(data); 
        }
       
        /// <summary>
        /// Cancelled runs leave the window unchanged. Otherwise the price view is hidden and the
        /// status panel shows strReturn, which holds either the upgrade message or the network
        /// error.
        /// </summary>
        private void RunWorkerCompleted_GetWebInfo(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {

            }
            else
            {
                try
                {
                    this.DpStatus.Visibility = System.Windows.Visibility.Visible;

                    this.DpStep.Visibility = System.Windows.Visibility.Hidden;
                    this.tabTop.Visibility = System.Windows.Visibility.Hidden;
                    this.lbYear.Visibility = System.Windows.Visibility.Hidden;
                    this.lbForever.Visibility = System.Windows.Visibility.Hidden;
                    try
                    {
                        // The main-window refreshes run in their own try, so a missing parent or a
                        // failure there still lets the message appear below.
                        _parentWin.CheckLoginInfo();
                        _parentWin.CheckImproveInfo_Local();
                        _parentWin.resetWebSucaiFlag();
                        _parentWin.resetFanWenFlag();
                        _parentWin.refreshContentPanel();
                    }
                    catch (Exception ex)
                    { 
                    
                    }
                    this.LbStatus.Content = strReturn;
                    MessageTipsUtil.Show(strReturn, 1000);
                }
                catch (Exception ex)
                {

                }
            }
            

        }

        private void ProgressChanged_Handler_GetWebInfo(object sender, ProgressChangedEventArgs args)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Stops polling when the window closes; CancelAsync does not interrupt a sleep already in
        /// progress.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (BgWorker_GetWebInfo.IsBusy)
                {
                    BgWorker_GetWebInfo.CancelAsync();
                }
            }
            catch (Exception ex)
            {

            }
        }

    }
}
