/*
 * Lets a VIP user choose material packages from a server list and store their entries in the local
 * SQLite table wr_sucai_local. The window fetches the list on construction and tracks checked
 * packages in List_Select. On download, a worker saves each package in its own transaction and
 * checks for cancellation between packages. When every selected package is saved, the window
 * closes itself. On close it cancels any running download and, if ParentWindow was set and at
 * least one package was committed, tells the main window to refresh its material views.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.Text;
using System.Net;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;

namespace NewWriter
{
    /// <summary>
    /// Fm_DownSuCai.xaml 的交互逻辑
    /// </summary>
   
    public partial class Fm_DownSuCai : Window
    {
        private int totalCount;
        /// <summary>
        /// Number of packages committed during this window's lifetime; Window_Closed refreshes the
        /// main window only when it is positive.
        /// </summary>
        private int totalInsert;

        private BackgroundWorker BgWorker_GetUpdate = new BackgroundWorker();
        List<Object> List_GetUpdate = new List<object>();

        private BackgroundWorker BgWorker_GetSucaiPackage = new BackgroundWorker();
        List<Object> List_GetSucaiPackage = new List<object>();

        List<Object> List_Select = new List<Object>();

        /// <summary>
        /// Shared status text, written by the workers and displayed by the UI-thread handlers.
        /// </summary>
        string strStatus = "";

        /// <summary>
        /// Main window to notify on close; if it is never set, Window_Closed neither cancels the
        /// download nor refreshes anything.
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


        public Fm_DownSuCai()
        {
            InitializeComponent();
            BindBackgroundWorker();
        }

        /// <summary>
        /// Both workers are wired here, but only the list fetch starts immediately.
        /// </summary>
        private void BindBackgroundWorker() {
            BgWorker_GetUpdate.WorkerReportsProgress = true;
            BgWorker_GetUpdate.WorkerSupportsCancellation = true;
            BgWorker_GetUpdate.DoWork += new DoWorkEventHandler(DoWork_Handler_GetUpdate);
            BgWorker_GetUpdate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_GetUpdate);

            BgWorker_GetSucaiPackage.WorkerReportsProgress = true;
            BgWorker_GetSucaiPackage.WorkerSupportsCancellation = true;
            BgWorker_GetSucaiPackage.DoWork += new DoWorkEventHandler(DoWork_Handler_GetSucaiPackage);
            BgWorker_GetSucaiPackage.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_GetSucaiPackage);
            BgWorker_GetSucaiPackage.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_GetSucaiPackage);

            BgWorker_GetUpdate.RunWorkerAsync();
        }

        /// <summary>
        /// Worker-thread fetch of the available packages; it fills List_GetUpdate and strStatus and
        /// leaves the binding to RunWorkerCompleted_GetUpdate.
        /// </summary>
        private void DoWork_Handler_GetUpdate(object sender, DoWorkEventArgs args)
        {
            List_GetUpdate.Clear();
            try
            {
                String strUrl = UrlUtil.strGetSucaiPackage();
                WebClient _client = new WebClient();
                _client.Credentials = CredentialCache.DefaultCredentials;
                byte[] data = _client.DownloadData(strUrl);

                UpdateSucaiListUtil result = JsonConvert.DeserializeObject<UpdateSucaiListUtil>(Encoding.UTF8.GetString(data));
                // A total of zero means nothing is left to download; otherwise every returned item
                // is copied, e.g. five items give 共搜到5条结果！.
                if (result.total > 0)
                {
                    for (int i = 0; i < result.result.Count; ++i)
                    {
                        List_GetUpdate.Add(result.result[i]);

                    }
                    this.totalCount = result.result.Count;
                    strStatus = "共搜到" + result.result.Count.ToString() + "条结果！";
                }
                else
                {
                    strStatus = "您已下载全部素材包";
                }
            }
            catch (Exception ex)
            {
                // Network and JSON errors alike end here with one message.
                strStatus = "网络异常！！！";
            }
        }


        private void RunWorkerCompleted_GetUpdate(object sender, RunWorkerCompletedEventArgs args) {
            // Nulling ItemsSource first makes the ListView rebuild from the same list instance,
            // which raises no change notifications.
            lvWebSucai.ItemsSource = null;
            lvWebSucai.ItemsSource = List_GetUpdate;
            lbStatus.Content = strStatus;
        }


        /// <summary>
        /// Saves the selected packages one at a time, each in its own transaction; packages
        /// committed before an error or a cancellation stay saved.
        /// </summary>
        private void DoWork_Handler_GetSucaiPackage(object sender, DoWorkEventArgs args) {
            List_GetSucaiPackage.Clear();
            //已保存到本地的素材包，交给完成事件从列表中移除
            List<Object> listSaved = new List<Object>();
            // Assigned before the loop, so the completion handler gets the list after an exception
            // too.
            args.Result = listSaved;
            SQLiteHelper sqlHelper = null;
            try
            { 
                BackgroundWorker worker = sender as BackgroundWorker;
                foreach (UpdateSucaiItem item in List_Select) {
                    // Cancellation is only noticed between packages; a package already downloading
                    // or inserting runs on to its commit.
                    if (worker.CancellationPending)
                    {
                        // With Cancel set, the completion handler sees args.Cancelled and skips
                        // all UI updates; reading Result would throw in that case.
                        args.Cancel = true;

                        break;
                    }
                    strStatus = "正在下载素材包--" + item.Name;


                    int iPackageId = item.Package_Id;
                    String strContent = getSucaiPackageDetail(iPackageId.ToString());
     

                    // Each package is reported twice: once after the detail request returns, and
                    // again with the inserting text before the transaction opens.
                    worker.ReportProgress(item.Package_Id);
                    SearchResultUtil result = JsonConvert.DeserializeObject<SearchResultUtil>(strContent);


                     
                    strStatus = "正在插入数据--" + item.Name;
                    worker.ReportProgress(item.Package_Id);
                    sqlHelper = new SQLiteHelper();
                    // begin and commit wrap all rows of one package, so they are committed
                    // together.
                    sqlHelper.ExecuteQuery("begin;");
                    foreach (ResultItem resultItem in result.result) {

                        // Each ResultItem becomes a row holding its content, its category name,
                        // the current user ID and a local timestamp in the sortable "s" pattern.
                        sqlHelper.InsertValues_WithC("wr_sucai_local",
                            "content,creater_id,sort_name,create_time",
                            new String[] { resultItem.Content,
                            UserUtil.longUserId.ToString(),
                            resultItem.Sort_name,
                            System.DateTime.Now.ToLocalTime().ToString("s")});  
                           

                        

                    }
                    sqlHelper.ExecuteQuery("commit;");
                    sqlHelper.VACUUM();
                    sqlHelper.CloseConnection();
                    // Incremented only after the commit, so totalInsert equals the number of
                    // packages fully stored.
                    totalInsert += 1;
                    listSaved.Add(item);
                }
            }
            catch (Exception ex) {
                //关闭连接，未提交的事务随之回滚
                if (sqlHelper != null) sqlHelper.CloseConnection();
                // Any exception stops the remaining packages; earlier ones are already committed
                // and listed in listSaved.
                strStatus = "网络异常！！！";
            }
        }


    

        /// <summary>
        /// Downloads one package's detail JSON for the current user as UTF-8 text; errors propagate
        /// to the worker's catch block.
        /// </summary>
        private String getSucaiPackageDetail(string strPackageId) {
            WebClient _client = new WebClient();
            _client.Credentials = CredentialCache.DefaultCredentials;
            String strUrl = UrlUtil.strGetSucaiPackageDetail(strPackageId, UserUtil.longUserId);
            byte[] data = _client.DownloadData(strUrl);
            return Encoding.UTF8.GetString(data); 
        }

        /// <summary>
        /// Runs on the UI thread. Cancelled runs change nothing, because cancellation comes only
        /// from Window_Closed while the window is going away.
        /// </summary>
        private void RunWorkerCompleted_GetSucaiPackage(object sender, RunWorkerCompletedEventArgs args) {
            if (args.Cancelled)
            {
               
            }
            else
            {
                try
                {
                    List<Object> listSaved = args.Result as List<Object>;
                    // True only when every selected package was committed; e.g. two of three saved
                    // leaves strStatus holding the error text and keeps the window open.
                    bool boolAllSaved = listSaved.Count == List_Select.Count;
                    if (boolAllSaved)
                    {
                        strStatus = "下载完成";
                    }
                    // Saved packages disappear from the list, and the rest can be selected again.
                    foreach (UpdateSucaiItem item in listSaved)
                    {
                        List_GetUpdate.Remove(item);
                    }
                    List_Select.Clear();
                    lvWebSucai.ItemsSource = null;
                    lvWebSucai.ItemsSource = List_GetUpdate;
                    lbStatus.Content = strStatus;
                    // The list and button stay disabled when no packages remain.
                    if (List_GetUpdate.Count > 0)
                    {
                        BtnDownload.IsEnabled = true;
                        this.lvWebSucai.IsEnabled = true;
                    }
                    if (!boolAllSaved)
                    {
                        return;
                    }

                    // Full success shows a tip and closes the window. Closing raises
                    // Window_Closed, which refreshes the main window because totalInsert is
                    // positive.
                    MessageTipsUtil.Show("所选素材包已将保存到本地！", 1000);
                    Close();
                }
                catch (Exception ex) {

                }
            }
        }

        private void ProgressChanged_Handler_GetSucaiPackage(object sender, ProgressChangedEventArgs args)
        {
            lbStatus.Content = strStatus;
            
        }

        /// <summary>
        /// The checkbox Tag holds the package ID. Checking adds every listed item with that ID to
        /// the selection, and unchecking removes the first selected match. The download button
        /// follows whether the selection is non-empty.
        /// </summary>
        private void cbClick_Changed(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            int tag = int.Parse(cb.Tag.ToString());
            if (cb.IsChecked == true)
            {
                foreach (UpdateSucaiItem item in List_GetUpdate)
                {
                    if (item.Package_Id == tag)
                    {
                        this.List_Select.Add(item);
                    }
                }

            }
            else
            {
                int i = 0;
                foreach (UpdateSucaiItem item in List_Select)
                {
                    if (item.Package_Id == tag)
                    {
                        break;
                    }
                    i++;
                }
                List_Select.RemoveAt(i);
            }
            if (List_Select.Count > 0)
            {
                this.BtnDownload.IsEnabled = true;
            }
            else
            {
                this.BtnDownload.IsEnabled = false;
            }
        }

        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            // VIP users have the button and list disabled until the completion handler re-enables
            // them; other users only see a tip.
            if (UserUtil.IsVip())
            {
                this.BtnDownload.IsEnabled = false;
                lvWebSucai.IsEnabled = false;
                // The IsBusy guard avoids the exception RunWorkerAsync throws on a running worker.
                if (!BgWorker_GetSucaiPackage.IsBusy)
                {
                    BgWorker_GetSucaiPackage.RunWorkerAsync();
                }
            }
            else
            {
                MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_VIP, 1000);
            }
        }

        /// <summary>
        /// Runs whenever the window closes, including the Close call after a full save.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (_parentWin != null)
                {

                    if (BgWorker_GetSucaiPackage.IsBusy)
                    {
                        // CancelAsync only sets CancellationPending; the worker stops at the start
                        // of its next package, so a package in progress may still commit after the
                        // window is gone.
                        BgWorker_GetSucaiPackage.CancelAsync();
                    }
                    // The parent resets its local-material flag and redraws its content panel only
                    // when something was stored.
                    if (totalInsert > 0)
                    {
                        _parentWin.resetLocalSucaiFlag();
                        _parentWin.refreshContentPanel();
                    }
                }
            }
            catch (Exception ex) {
                
            }
        }
    }
}
