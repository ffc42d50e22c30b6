/*
 * Lists the backups stored on the server, lets the user tick exactly one, and restores it into the
 * local wr_sucai_local table. The constructor starts BgWorker_GetUpdate at once. Its work handler
 * downloads and parses the list, and its completion handler binds the result to the ListView.
 * Ticking a checkbox records the chosen BeifenId in intBeifenId, and the download button then runs
 * BgWorker_GetSucaiPackage, which fetches that backup, deletes the local rows and inserts the
 * backup's rows. The worker and UI threads share strStatus: the worker writes a message, then
 * calls ReportProgress, whose code 1, 2 or 3 the UI handler reads as progress, success or failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Net;
using Newtonsoft.Json;
using System.Web.Security;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Threading;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Windows.Controls.Primitives;
using System.Data;
using System.Data.Common;

namespace NewWriter
{
    /// <summary>
    /// Interaction logic for Fm_BF_SC_FromWeb.xaml
    /// </summary>
    public partial class Fm_BF_SC_FromWeb : Window
    {        
        /// <summary>
        /// Runs once at construction to fetch the backup list; it has a completion handler but no
        /// progress handler.
        /// </summary>
        private BackgroundWorker BgWorker_GetUpdate = new BackgroundWorker();//备份列表查询
        /// <summary>
        /// Filled on the worker thread with BeifenSucaiItem objects and bound as the ListView's
        /// ItemsSource; cbClick_Changed casts its entries back to BeifenSucaiItem.
        /// </summary>
        List<object> List_GetUpdate = new List<object>();
        /// <summary>
        /// Holds the number of entries actually returned, which is counted separately from the
        /// server's total shown in the status text.
        /// </summary>
        int totalCount = 0;
        /// <summary>
        /// Message text handed from the worker thread to the UI; the worker sets it just before
        /// each ReportProgress call or before finishing.
        /// </summary>
        string strStatus = "";
        private BackgroundWorker BgWorker_GetSucaiPackage = new BackgroundWorker();//备份详情查询
        List<object> List_GetSucaiPackage = new List<object>();

        /// <summary>
        /// Holds at most one selected backup, because cbClick_Changed rejects a second tick while
        /// intSelect is above zero.
        /// </summary>
        List<object> List_Select = new List<object>();
        /// <summary>
        /// Number of currently ticked checkboxes, kept at 0 or 1 by cbClick_Changed.
        /// </summary>
        int intSelect = 0;
        /// <summary>
        /// 0 means nothing is selected; the restore worker reads this value to request the backup's
        /// detail.
        /// </summary>
        int intBeifenId = 0;//当前操作的备份ID

        public Fm_BF_SC_FromWeb()
        {
            InitializeComponent();
            // InitializeComponent must run first, because the list worker's completion handler
            // writes to lvWebSucai and lbStatus.
            BindBackgroundWorker();

        }        

        /// <summary>
        /// 绑定后台程序
        /// </summary>
        private void BindBackgroundWorker()
        {
            BgWorker_GetUpdate.WorkerReportsProgress = true;
            BgWorker_GetUpdate.WorkerSupportsCancellation = true;
            BgWorker_GetUpdate.DoWork += new DoWorkEventHandler(DoWork_Handler_GetUpdate);
            BgWorker_GetUpdate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_GetUpdate);

            BgWorker_GetSucaiPackage.WorkerReportsProgress = true;
            BgWorker_GetSucaiPackage.WorkerSupportsCancellation = true;
            BgWorker_GetSucaiPackage.DoWork += new DoWorkEventHandler(DoWork_Handler_GetSucaiPackage);
            BgWorker_GetSucaiPackage.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_GetSucaiPackage);
            BgWorker_GetSucaiPackage.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_GetSucaiPackage);
            //执行备份列表查询后台程序
            BgWorker_GetUpdate.RunWorkerAsync();
        }

        /// <summary>
        ///开始执行后台工作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void DoWork_Handler_GetUpdate(object sender, DoWorkEventArgs args)
        {
            // Cleared before each fetch so that results never accumulate across runs.
            List_GetUpdate.Clear();
            try
            {
                string strUrl = UrlUtil.strGetBeifenSucaiUrl();

                WebClient UserWebClient = new WebClient();
                UserWebClient.Credentials = CredentialCache.DefaultCredentials;
                // DownloadData blocks, which is acceptable here because this runs on the worker
                // thread; any network or parse failure falls to the catch below.
                Byte[] rContent = UserWebClient.DownloadData(strUrl);

                // The response body is decoded as UTF-8 and mapped onto BeifenSucaiListUtil, whose
                // total and result properties are matched to the JSON keys by name.
                BeifenSucaiListUtil item = JsonConvert.DeserializeObject<BeifenSucaiListUtil>(Encoding.UTF8.GetString(rContent));
                // With a total of 0 or less, the list stays empty and only a message is set; for
                // example, a total of 3 with three results fills the list with three entries and
                // reports 3.
                if (item.total > 0)
                {
                    for (int i = 0; i < item.result.Count; i++)
                    {
                        List_GetUpdate.Add(item.result[i]);
                    }
                    totalCount = item.result.Count;

                    strStatus = "云端共有" + item.total.ToString() + "个备份！";
                }
                else
                {
                    strStatus = "云端没有备份数据";
                }
            }
            catch (Exception)
            {
                // Every exception, including a malformed response or a null result list, gets the
                // same network-error message, and entries added before the failure stay in the
                // list.
                strStatus = "网络异常！！！";
            }
        }

        /// <summary>
        /// 执行结束处理程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void RunWorkerCompleted_GetUpdate(object sender, RunWorkerCompletedEventArgs args)
        {
            // Resetting to null first makes the ListView rebind, because assigning the same list
            // instance again would not count as a change.
            this.lvWebSucai.ItemsSource = null;
            lvWebSucai.ItemsSource = List_GetUpdate;
            lbStatus.Content = strStatus;
        }

        private void DoWork_Handler_GetSucaiPackage(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Stays null until a connection is opened, so the catch closes only a real connection.
            SQLiteHelper conn = null;
            try
            {
                List_GetSucaiPackage.Clear();

                strStatus = "正在下载备份--"+intBeifenId.ToString();
                worker.ReportProgress(1);
                // The detail response is JSON whose Content field holds a second JSON string, the
                // array of material rows, so it is parsed twice.
                string strSucaiItems = getBeifenPackageDetail(intBeifenId.ToString());
                strSucaiItems =  JsonConvert.DeserializeObject<BeifenSucaiItem>(strSucaiItems).Content;
                
                conn = new SQLiteHelper();
                conn.ExecuteQuery("begin;");//清空和写入在同一事务内，失败时关闭连接即回滚
                strStatus = "开始清空本地素材";
                worker.ReportProgress(1);
                // Every local row is deleted before inserting, so a restore replaces the local
                // materials instead of merging with them.
                string strSql = "delete  FROM wr_sucai_local  ";
                conn.ExecuteQuery(strSql);

                JArray UserPackList = JsonConvert.DeserializeObject(strSucaiItems) as JArray;

                strStatus = "\r\n开始恢复素材，共" + UserPackList.Count.ToString() + "条";
                worker.ReportProgress(1);
                for (int i = 0; i < UserPackList.Count; i++)
                {
                    // Each element is parsed again into a JObject. A missing key makes item[...]
                    // null and its ToString throw, which aborts the whole restore through the
                    // catch.
                    var item = JsonConvert.DeserializeObject(UserPackList[i].ToString()) as JObject;
                    
                    // sc_id from the backup is not written, and create_time is set to the current
                    // time in sortable yyyy-MM-ddTHH:mm:ss form instead of the backed-up value.
                    conn.InsertValues_WithC("wr_sucai_local",
                        "content,creater_id,create_time,sort_name,total_like",
                        new string[] {item["Content"].ToString(),item["Creater_id"].ToString(),
                        DateTime.Now.ToString("s"),item["Sort_name"].ToString(),
                        item["Total_like"].ToString()});
                    
                    strStatus = "开始恢复素材，共" + UserPackList.Count.ToString() + "条";
                    // The counter is zero-based, so a backup of 3 rows reports inserting rows 0, 1
                    // and 2.
                    strStatus += "\r\n正在插入第" + i.ToString() + "条素材";
                    worker.ReportProgress(1);

                }

                // The delete and the inserts become permanent together here; VACUUM() and closing
                // come only after the commit.
                conn.ExecuteQuery("commit;");                
                conn.VACUUM();
                conn.CloseConnection();

                
                strStatus = "素材恢复成功";
                // Code 2 tells the UI handler to swap the download button for the close button.
                worker.ReportProgress(2);
                
            }
            catch(Exception)
            {
                // Code 3 makes the UI handler re-enable the list and the download button so the
                // user can choose again.
                if (conn != null) conn.CloseConnection();
                strStatus = "恢复备份失败，请稍后再试！";
                worker.ReportProgress(3);
            }
        }

        /// <summary>
        /// Downloads the detail JSON for one backup id synchronously on the restore worker's
        /// thread; network errors propagate to that worker's catch.
        /// </summary>
        private string getBeifenPackageDetail(string strBeifenId)
        {

            WebClient UserWebClient = new WebClient();
            UserWebClient.Credentials = CredentialCache.DefaultCredentials;
            string strUrl = UrlUtil.strGetBeifenSucaiDetailUrl(strBeifenId);
            Byte[] rContent = UserWebClient.DownloadData(strUrl);

            return Encoding.UTF8.GetString(rContent);
        }

        /// <summary>
        /// Left empty: all end-of-run UI changes happen in the progress handler on codes 2 and 3.
        /// </summary>
        private void RunWorkerCompleted_GetSucaiPackage(object sender,  RunWorkerCompletedEventArgs args)
        {
        }


        /// <summary>
        /// 进度改变后程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ProgressChanged_Handler_GetSucaiPackage(object sender, ProgressChangedEventArgs args)
        {
            // ProgressPercentage is used as a status code, not a percentage: 1 only refreshes the
            // label, 2 means success and 3 means failure.
            int intStatus = args.ProgressPercentage;
            lbStatus.Content = strStatus;
            if (intStatus == 2)
            {
                // Hiding the download button after success means the restore cannot be started
                // again from this window.
                BtnDownload.Visibility = Visibility.Hidden;
                BtnClose.Visibility = Visibility.Visible;
                MessageTipsUtil.Show("恢复成功", 1000, false);
            }
            else if (intStatus == 3)
            {
                BtnDownload.IsEnabled = true;
                lvWebSucai.IsEnabled = true;
                MessageTipsUtil.Show("恢复失败", 1000, false);
            }
        }
        
        /// <summary>
        /// Enforces a single selection. The checkbox Tag carries the backup's BeifenId, which is
        /// matched against the fetched list.
        /// </summary>
        private void cbClick_Changed(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox cbSender = sender as System.Windows.Controls.CheckBox;
            int intId = int.Parse(cbSender.Tag.ToString());

            if (cbSender.IsChecked == true)
            {
                // For example, ticking backup 5 with nothing selected sets intBeifenId to 5, adds
                // that item to List_Select and raises intSelect to 1. Ticking backup 7 next is
                // undone at once and a tip is shown.
                if (intSelect <= 0)
                {
                    foreach (BeifenSucaiItem item in List_GetUpdate)
                    {
                        if (item.BeifenId == intId)
                        {
                            intBeifenId = intId;
                            List_Select.Add(item);
                        }
                    }
                    intSelect++;
                }
                else
                {
                    cbSender.IsChecked = false;
                    MessageTipsUtil.Show("只能选择一个备份进行插入！", 1000, false);
                }
            }
            else
            {
                // Unticking finds the position of the matching entry in List_Select, removes it,
                // and clears intBeifenId so that no backup is targeted.
                intSelect--;
                int index = 0;
                foreach (BeifenSucaiItem item in List_Select)
                {
                    if (item.BeifenId == intId)
                    {
                        break;
                    }
                    index++;
                }
                
                intBeifenId = 0;
                List_Select.RemoveAt(index);
            }

            // The download button is enabled exactly when a backup is selected.
            if (List_Select.Count > 0)
            {
                BtnDownload.IsEnabled = true;
            }
            else
            {
                BtnDownload.IsEnabled = false;
            }
        }

        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Restoring requires a logged-in user; otherwise only the login tip is shown and
            // nothing starts.
            if (UserUtil.HasLogin())
            {
                // The list and button stay disabled until the progress handler re-enables them on
                // failure, so the selection cannot change during a restore.
                BtnDownload.IsEnabled = false;
                lvWebSucai.IsEnabled = false;

                // A busy BackgroundWorker throws on RunWorkerAsync, so a new worker with the same
                // handlers is created instead, and the running one is left to finish.
                if (BgWorker_GetSucaiPackage.IsBusy)
                {
                    BgWorker_GetSucaiPackage = null;

                    BgWorker_GetSucaiPackage = new BackgroundWorker();
                    BgWorker_GetSucaiPackage.WorkerReportsProgress = true;
                    BgWorker_GetSucaiPackage.WorkerSupportsCancellation = true;
                    BgWorker_GetSucaiPackage.DoWork += new DoWorkEventHandler(DoWork_Handler_GetSucaiPackage);
                    BgWorker_GetSucaiPackage.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_GetSucaiPackage);
                    BgWorker_GetSucaiPackage.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_GetSucaiPackage);
                }
                BgWorker_GetSucaiPackage.RunWorkerAsync();
            }
            else
            {
                MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_LOGIN, 1000, false);
            }
        }     

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

    /// 备份列表实体类
    internal class BeifenSucaiListUtil
    {
        /// <summary>
        /// Shape of the list response: total is the server's count and result holds the returned
        /// entries, both filled by name from the JSON.
        /// </summary>
        public int total { get; set; }
        public List<BeifenSucaiItem> result { get; set; }
    }

    /// <summary>
    /// 备份列表实体类
    /// </summary>
    internal class BeifenSucaiItem
    {
        public int Id { get; set; }
        /// <summary>
        /// The key that the checkboxes carry in Tag and the id used for the detail request; in the
        /// detail response, Content holds the JSON array of material rows.
        /// </summary>
        public int BeifenId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string CreateTime { get; set; }
    }
}
