/*
 * Lets a VIP user pick model-essay packages from a server list and save their articles into the
 * local SQLite table wr_fanwen_local. Constructing the window starts a background fetch of the
 * available packages into List_GetUpdate, and the completion handler binds that list to
 * lvWebSucai. Checkbox clicks copy matching items into List_Select. The download button then runs
 * a second worker that fetches each selected package's detail JSON and inserts its articles, one
 * transaction per package. Both workers pass UI text back through the shared strStatus field, and
 * the download completion handler drops saved packages from the visible list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Data;
using System.Net;
using System.IO;


namespace NewWriter
{
    /// <summary>
    /// Shape of the package-detail JSON that the download worker deserializes; only result is read,
    /// and each FanWenItem becomes one inserted row.
    /// </summary>
    class FanWenResultUtil
    {
        public int total { get; set; }
        public List<FanWenItem> result { get; set; }
    }
    /// <summary>
    /// Fm_DownFanWen.xaml 的交互逻辑
    /// </summary>
    public partial class Fm_DownFanWen : Window
    {
        /// <summary>
        /// Fetches the package list once; it is started at the end of BindBackgroundWorker, so the
        /// list loads as soon as the window is constructed.
        /// </summary>
        private BackgroundWorker BgWorker_GetUpdate = new BackgroundWorker();
        /// <summary>
        /// Packages shown in lvWebSucai: filled by the list fetch, searched by cbClick_Changed, and
        /// shrunk by the download completion handler as packages are saved.
        /// </summary>
        List<Object> List_GetUpdate = new List<object>();


        private BackgroundWorker BgWorker_GetSucaiPackage = new BackgroundWorker();
        List<Object> List_GetSucaiPackage= new List<object>();

        /// <summary>
        /// Packages the user has checked, in click order; the download worker walks them in that
        /// order and the completion handler empties the list afterwards.
        /// </summary>
        List<Object> List_Select = new List<Object>();

        private int totalCount;

        /// <summary>
        /// Status text written on the worker thread and copied to lbStatus by the progress and
        /// completion handlers on the UI thread; the last write before a handler runs is what the
        /// user sees.
        /// </summary>
        string strStatus = "";
        public Fm_DownFanWen()
        {
            InitializeComponent();
            BindBackgroundWorker();
        }

        /// <summary>
        /// Wires both workers before starting the list fetch; the download worker is only started
        /// later, from BtnDownload_Click.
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

            BgWorker_GetUpdate.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread and so touches no controls; it only fills List_GetUpdate and
        /// strStatus for RunWorkerCompleted_GetUpdate to apply.
        /// </summary>
        private void DoWork_Handler_GetUpdate(object sender, DoWorkEventArgs args)
        {
            List_GetUpdate.Clear();
            try
            {
                String strUrl = UrlUtil.strGetFanWenPackage();
                WebClient _client = new WebClient();
                _client.Credentials = CredentialCache.DefaultCredentials;
                byte[] data = _client.DownloadData(strUrl);

                UpdateFanWenListUtil result = JsonConvert.DeserializeObject<UpdateFanWenListUtil>(Encoding.UTF8.GetString(data));
                // A positive total copies every item of result into the list, e.g. three items
                // give three rows and the status 共搜到3条结果！; a total of zero leaves the list empty.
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
                    strStatus = "您已下载全部范文包";
                }
            }
            catch (Exception ex)
            {
                // Download and JSON failures both end here with the same message; items copied
                // before the failure stay in the list.
                strStatus = "网络异常！！！";
            }
        }


        private void RunWorkerCompleted_GetUpdate(object sender, RunWorkerCompletedEventArgs args)
        {
            // Clearing ItemsSource first makes the ListView rebuild, because List_GetUpdate has no
            // change notifications and reassigning the same instance would not refresh it.
            lvWebSucai.ItemsSource = null;
            lvWebSucai.ItemsSource = List_GetUpdate;
            lbStatus.Content = strStatus;
        }

        /// <summary>
        /// Each package gets its own SQLiteHelper, transaction and VACUUM, so packages committed
        /// before a failure stay saved and are reported through listSaved.
        /// </summary>
        private void DoWork_Handler_GetSucaiPackage(object sender, DoWorkEventArgs args) {
            
            List_GetSucaiPackage.Clear();
            //已保存到本地的范文包，交给完成事件从列表中移除
            List<Object> listSaved = new List<Object>();
            // Result is assigned before any work, so the completion handler receives the list even
            // when the loop stops on an exception.
            args.Result = listSaved;
            SQLiteHelper sqlHelper = null;
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                foreach( UpdateSucaiItem item in  List_Select)
                {
                    strStatus = "正在下载范文包--" + item.Name;
                    // The package ID is passed as the progress value only to raise
                    // ProgressChanged; the handler ignores it and shows strStatus.
                    worker.ReportProgress(item.Package_Id);

                    int iPackageId = item.Package_Id;
                    String strContent = getSucaiPackageDetail(iPackageId.ToString());
                    FanWenResultUtil result = JsonConvert.DeserializeObject<FanWenResultUtil>(strContent);

                    //下载结束
                    //插入数据

                    sqlHelper = new SQLiteHelper();
                    // The transaction batches every article insert of one package into the single
                    // commit that follows the loop.
                    sqlHelper.ExecuteQuery("begin;");
                    int iiCount=0;
                    foreach (FanWenItem itemFanWen in result.result)
                    {
                        // iiCount is the 1-based position of the article within its package; it is
                        // shown in the status and passed as progress.
                        ++iiCount;
                        strStatus = "下载完成，开始处理范文包：--" + item.Name;
                        strStatus += "\r\n" + "正在插入第" + iiCount.ToString() + "篇-" + itemFanWen.Title;
                        worker.ReportProgress(iiCount);
                      
                        String strContentRtf = "";
                        // The RTF body is stored gzip-compressed, while the md5 column hashes the
                        // uncompressed RTF; create_time uses the sortable "s" pattern
                        // yyyy-MM-ddTHH:mm:ss.
                        strContentRtf = ZipHelper.GZipCompressString(itemFanWen.ContentRtf);
                        sqlHelper.InsertValues_WithC("wr_fanwen_local",
                            "title,content,content_rtf,creater_id,create_time,md5",
                            new String[] {itemFanWen.Title,
                            itemFanWen.Content,
                            strContentRtf,
                            UserUtil.longUserId.ToString(),
                            System.DateTime.Now.ToString("s"),CommonConfig.GetMd5Hash(itemFanWen.ContentRtf) } );                       

                    }
                    sqlHelper.ExecuteQuery("commit;");
                    sqlHelper.VACUUM();
                    sqlHelper.CloseConnection();
                    // This line is reached only after the commit, so listSaved holds exactly the
                    // packages whose articles were committed.
                    listSaved.Add(item);
                }
            }
            catch (Exception ex)
            {
                //关闭连接，未提交的事务随之回滚
                if (sqlHelper != null) sqlHelper.CloseConnection();
                // Any network, parse or database error stops the remaining packages; e.g. with
                // three selected and the second failing, listSaved holds just the first.
                strStatus = "网络异常！！！";
            }
        }

        /// <summary>
        /// Streams the response at url into a file at path in 1024-byte chunks and returns path;
        /// FileMode.Create overwrites an existing file, and the loop ends when Read returns 0 at
        /// end of stream.
        /// </summary>
        public static string HttpDownloadFile(string url, string path)
        {
            // 设置参数
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            //发送请求并获取相应回应数据
            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            using (Stream responseStream = response.GetResponseStream())
            //创建本地文件写入流
            using (Stream stream = new FileStream(path, FileMode.Create))
            {
                byte[] bArr = new byte[1024];
                int size = responseStream.Read(bArr, 0, bArr.Length);
                while (size > 0)
                {
                    stream.Write(bArr, 0, size);
                    size = responseStream.Read(bArr, 0, bArr.Length);
                }
            }
            return path;
        }

        /// <summary>
        /// Fetches one package's detail JSON for the current user as UTF-8 text; network errors
        /// propagate to the download worker's catch block.
        /// </summary>
        private String getSucaiPackageDetail(string strPackageId)
        {
            WebClient _client = new WebClient();
            _client.Credentials = CredentialCache.DefaultCredentials;
            String strUrl = UrlUtil.strGetFanWenPackageDetail(strPackageId, UserUtil.longUserId);
            byte[] data = _client.DownloadData(strUrl);
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Runs on the UI thread. Matching counts mean every selected package was committed;
        /// otherwise strStatus keeps the error text the worker set.
        /// </summary>
        private void RunWorkerCompleted_GetSucaiPackage(object sender, RunWorkerCompletedEventArgs args) {
            List<Object> listSaved = args.Result as List<Object>;
            if (listSaved.Count == List_Select.Count)
            {
                strStatus = "下载完成";
                MessageTipsUtil.Show("下载完成", 1000);
            }
            // Saved packages leave the visible list, so unsaved ones remain available for another
            // attempt.
            foreach (UpdateSucaiItem item in listSaved)
            {
                List_GetUpdate.Remove(item);
            }
            List_Select.Clear();
            lvWebSucai.ItemsSource = null;
            lvWebSucai.ItemsSource = List_GetUpdate;
            lbStatus.Content = strStatus;
            // The controls disabled by BtnDownload_Click are re-enabled only if packages remain to
            // download.
            if (List_GetUpdate.Count > 0)
            {
                BtnDownload.IsEnabled = true;
                this.lvWebSucai.IsEnabled = true;
            }
        }

        /// <summary>
        /// Progress values differ between calls, a package ID or an article count, but only
        /// strStatus is displayed.
        /// </summary>
        private void ProgressChanged_Handler_GetSucaiPackage(object sender, ProgressChangedEventArgs args)
        {
            lbStatus.Content = strStatus;
        }

        /// <summary>
        /// The checkbox Tag carries the package ID, parsed with int.Parse. Checking adds every
        /// listed item with that ID to the selection, and unchecking removes the first selected
        /// item with that ID. The download button is enabled only while the selection is non-empty.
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
            // Non-VIP users only get a tip; VIP users have the button and list disabled until the
            // download completion handler re-enables them.
            if (UserUtil.IsVip())
            {
                this.BtnDownload.IsEnabled = false;
                this.lvWebSucai.IsEnabled = false;
                // RunWorkerAsync throws when the worker is already running, so the IsBusy guard
                // prevents a second start.
                if (!BgWorker_GetSucaiPackage.IsBusy)
                {
                    BgWorker_GetSucaiPackage.RunWorkerAsync();
                }
               
            }
            else {
                MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_VIP, 1000);
            }
        }
    }
}
