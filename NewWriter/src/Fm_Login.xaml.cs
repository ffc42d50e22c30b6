/*
 * Drives the login window: the click handler validates the email and password on the UI thread,
 * then a BackgroundWorker sends them to the login URL and deserializes the JSON reply into a
 * UserLoginItem. The worker never touches controls; it turns each server ReturnCode into an
 * integer passed through ReportProgress, and the UI-thread handler maps that integer to a tip
 * message. The email and password travel between threads through the strEmail and strPwd fields,
 * so they must be set before the worker starts. On success the login is saved locally, the parent
 * MainWindow is told to refresh, and the window closes.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using System.Reflection;//程序集信息
using System.Resources;
using System.Net;//用来下载和操作URL

using Newtonsoft.Json;//Newtonsoft.Json.dll
using System.Data;//Ado.Net，dll:System.Data.dll
using System.Data.SqlClient;//dll:System.Data.dll，专门连接SqlServer数据库的类

using System.Windows.Interop;//ImageSource
using System.Diagnostics;//打开网站
using System.Windows.Controls.Primitives;


using System.Text.RegularExpressions;//检验邮箱、密码的正则表达式

namespace NewWriter
{
    /// <summary>
    /// Fm_Login.xaml 的交互逻辑
    /// </summary>
    public partial class Fm_Login : Window
    {



        /// <summary>
        /// Owner window, assigned by the code that opens this form; it is used only after a
        /// successful login, and a null value ends in the swallowed exception of the 888 branch.
        /// </summary>
        private MainWindow _parentWin;
        public MainWindow ParentWindow
        {
            get { return _parentWin; }
            set { _parentWin = value; }
        }

        /// <summary>
        /// Runs the HTTP login off the UI thread; BtLogin_Click may replace this instance with a
        /// new one.
        /// </summary>
        private BackgroundWorker BgWorker_GetWebInfo = new BackgroundWorker();

        /// <summary>
        /// strEmail and strPwd are written by BtLogin_Click before the worker starts and read by
        /// DoWork_Handler_GetWebInfo on the worker thread.
        /// </summary>
        private string strEmail = "";
        private string strPwd = "";
        private string strReturn = "";

        private UserLoginItem userLoginItem = new UserLoginItem();

        /// <summary>
        /// Holds the exception text of a failed request; it is written after progress 444 is
        /// reported, so the tip never shows it.
        /// </summary>
        private string strStatus = "";

        public Fm_Login()
        {
            InitializeComponent();



            // ReportProgress throws InvalidOperationException unless WorkerReportsProgress is
            // true, and DoWork relies on it for every outcome.
            BgWorker_GetWebInfo.WorkerReportsProgress = true;
            BgWorker_GetWebInfo.WorkerSupportsCancellation = true;//可被取消
            BgWorker_GetWebInfo.DoWork += new DoWorkEventHandler(DoWork_Handler_GetWebInfo);
            BgWorker_GetWebInfo.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_GetWebInfo);
            BgWorker_GetWebInfo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_GetWebInfo);
        }



        private void BtLogin_Click(object sender, RoutedEventArgs e)
        {
            strEmail = this.tbEmail.Text.ToString();
            strPwd = this.tbPwd.Text.ToString();

            // Email is checked before password, so only the first bad field gets focus and a tip.
            if (isRightEmail(strEmail))
            {
                if (isRightPwd(strPwd))
                {
                    MessageTipsUtil.Show("登录中……", 5000, false);
                    // Stays disabled until RunWorkerCompleted_GetWebInfo re-enables it, whatever
                    // the outcome.
                    btLogin.IsEnabled = false;

                    if (this.BgWorker_GetWebInfo.IsBusy != true)
                    {
                        this.BgWorker_GetWebInfo.RunWorkerAsync();
                    }
                    else//如果已经启动了，没有完成；再次建新的线程
                    {
                        // The busy worker is dropped but keeps running, and its handlers are still
                        // this form's methods, so both requests can report results and tips.
                        this.BgWorker_GetWebInfo = null;
                        this.BgWorker_GetWebInfo = new BackgroundWorker();
                        this.BgWorker_GetWebInfo.WorkerReportsProgress = true;
                        this.BgWorker_GetWebInfo.WorkerSupportsCancellation = true;
                        this.BgWorker_GetWebInfo.DoWork += new DoWorkEventHandler(DoWork_Handler_GetWebInfo);
                        this.BgWorker_GetWebInfo.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_GetWebInfo);
                        this.BgWorker_GetWebInfo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_GetWebInfo);
                        this.BgWorker_GetWebInfo.RunWorkerAsync();
                    }
                    return;
                }
                else
                {
                    this.tbPwd.Focus();
                    MessageTipsUtil.Show("密码格式错误", 1000, false);
                    return;
                }
            }
            else
            {
                this.tbEmail.Focus();
                MessageTipsUtil.Show("邮箱格式错误", 1000, false);
                return;
            }
        }


        /// <summary>
        /// Downloads the login URL, decodes the bytes as UTF-8, deserializes them and reports one
        /// progress code: 10 to 16 for the 200000000 to 200000006 replies, 888 for success, 555 for
        /// any other code and 444 for any exception.
        /// </summary>
        private void DoWork_Handler_GetWebInfo(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                string urlLogin = UrlUtil.strLoginUrl(strEmail, strPwd);


                WebClient wc = new WebClient { Credentials = CredentialCache.DefaultCredentials };
                byte[] returnByte = wc.DownloadData(urlLogin);
                strReturn = Encoding.UTF8.GetString(returnByte);

                userLoginItem = JsonConvert.DeserializeObject<UserLoginItem>(strReturn); //反序列化

                // ReturnCode is compared as a string; for example "200000004" reports 14, which
                // the UI handler shows as an unregistered email.
                switch (userLoginItem.ReturnCode)
                {
                    case "200000000":
                        worker.ReportProgress(10);
                        break;

                    case "200000001":
                        worker.ReportProgress(11);
                        break;

                    case "200000002":
                        worker.ReportProgress(12);
                        break;

                    case "200000003":
                        worker.ReportProgress(13);
                        break;

                    case "200000004":
                        worker.ReportProgress(14);
                        break;

                    case "200000005":
                        worker.ReportProgress(15);
                        break;

                    case "200000006":
                        worker.ReportProgress(16);
                        break;

                    case "6666"://登录正确，返回用户的userid
                        // The login is saved and then read back from local storage before 888 is
                        // reported, so the parent's checks in the 888 branch see the new user.
                        UserUtil.saveLoginInfo(userLoginItem.UserId, strEmail, strPwd, SecretUtil.GetMachineCode(), userLoginItem.Sort, userLoginItem.ImproveTime);
                        UserUtil.ReadLoginInfoFromLocal();
                        worker.ReportProgress(888);
                        break;

                    default:
                        worker.ReportProgress(555);
                        break;

                }

            }
            catch (Exception e)
            {
                // Any failure lands here, including network errors, bad JSON and a reply that
                // deserializes to null.
                worker.ReportProgress(444);
                strStatus = e.ToString();
                return;
            }
        }

        /// <summary>
        /// Fires after DoWork returns, on success, failure or an exception.
        /// </summary>
        private void RunWorkerCompleted_GetWebInfo(object sender, RunWorkerCompletedEventArgs args)
        {
            this.btLogin.IsEnabled = true;
        }

        /// <summary>
        /// Runs on the UI thread because the worker is started from the click handler, so controls
        /// can be touched here.
        /// </summary>
        private void ProgressChanged_Handler_GetWebInfo(object sender, ProgressChangedEventArgs args)
        {


            int progress = args.ProgressPercentage;
            switch (progress)
            {
                case 10:
                    MessageTipsUtil.Show("参数不全，请重试！", 1000, false);
                    break;

                case 11:
                    MessageTipsUtil.Show("信息不全，请重试！", 1000, false);
                    break;

                case 12:
                    MessageTipsUtil.Show("邮箱格式不对，请更改！", 1000, false);
                    break;

                case 13:
                    MessageTipsUtil.Show("密码格式不对，请更改！", 1000, false);
                    break;

                case 14:
                    MessageTipsUtil.Show("该邮箱尚未注册！", 1000, false);
                    break;

                case 15:
                    MessageTipsUtil.Show("密码错误，请重试！", 1000, false);
                    break;


                case 16:
                    // Opens the unbind page in the default browser before showing the tip.
                    System.Diagnostics.Process.Start(UrlUtil.strUnLockPcUrl());
                    MessageTipsUtil.Show("该账号已绑定其他电脑，请前往网站解绑！", 1000, false);
                    break;


                // Each parent refresh call runs inside the try; any exception, including one from
                // a null _parentWin, is swallowed, and the success tip and Close still happen.
                case 888:
                    try
                    {
                        _parentWin.CheckLoginInfo();
                        _parentWin.CheckImproveInfo_Local();
                        _parentWin.resetWebSucaiFlag();
                        _parentWin.resetFanWenFlag();
                        _parentWin.refreshContentPanel();
                    }
                    catch (Exception)
                    {

                    }
                    MessageTipsUtil.Show("登录成功", 3000, false);
                    this.Close();
                    break;

                case 444://网络或服务器出错
                    MessageTipsUtil.Show("网络异常！！！", 1000, false);
                    break;

                default:
                    // The code is appended to the text, so an unrecognised ReturnCode shows
                    // "账号或密码错误！555".
                    MessageTipsUtil.Show("账号或密码错误！" + progress.ToString(), 800, false);
                    break;
            }

        }


        private void BtFindPwd_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(UrlUtil.strFindPwdUrl());
        }

        private void BtRegister_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(UrlUtil.strRegisterUrl());
        }

        private void tbEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbEmail.Text.Length >= 6 && tbPwd.Text.Length >= 6)
            {
                btLogin.IsEnabled = true;
            }
            else
            {
                btLogin.IsEnabled = false;
            }
        }

        private void tbPwd_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbEmail.Text.Length >= 6 && tbPwd.Text.Length >= 6)
            {
                btLogin.IsEnabled = true;
            }
            else
            {
                btLogin.IsEnabled = false;
            }
        }

        private void tbEmail_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private bool isRightEmail(string strEmail)
        {
            Regex reg2 = new Regex(@"^\s*([A-Za-z0-9_-]+(\.\w+)*@(\w+\.)+\w{2,5})\s*$");
            if (reg2.IsMatch(strEmail))
            {
                return true;

            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Letters and digits only, with at least one character: "abc123" passes, while "abc_123",
        /// "abc 123" and "" fail.
        /// </summary>
        private bool isRightPwd(string strPwd)
        {
            Regex reg2 = new Regex(@"^[A-Za-z0-9]+$");
            if (reg2.IsMatch(strPwd))
            {
                return true;

            }
            else
            {
                return false;
            }
        }

        private void tbPwd_LostFocus(object sender, RoutedEventArgs e)
        {
        }

    }




    /// <summary>
    /// Filled by Json.NET from the login reply; ReturnCode selects the branch in DoWork, and
    /// UserId, Sort and ImproveTime are passed to UserUtil.saveLoginInfo on success.
    /// </summary>
    public class UserLoginItem
    {

        public UserLoginItem()
        {
        }

        public string ReturnCode { get; set; }
        public int UserId { get; set; }
        public string Sort { get; set; }
        public string ImproveTime { get; set; }

    }



}
