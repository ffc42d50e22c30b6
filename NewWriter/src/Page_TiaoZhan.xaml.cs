using System;
using System.Text;
using System.Windows.Controls;
using System.ComponentModel;
using System.Net;
using System.Collections.Generic;

namespace NewWriter
{
    /// <summary>
    /// Page_Tiaozhan.xaml 的交互逻辑
    /// </summary>
    public partial class Page_TiaoZhan : Page
    {
        private MainWindow _parentWin;
        public MainWindow ParentWindow { get { return _parentWin; } set { _parentWin = value; } }

        private BackgroundWorker TiaoZhan_BgWorker_Web = new BackgroundWorker();
        private List<TiaoZhanItem> TiaoZhan_List_Web = new List<TiaoZhanItem>();
        private String strStatus = "";
        public String NowSearchWord = "";

        public Page_TiaoZhan()
        {
            InitializeComponent();

            //初始化TiaoZhan_BgWorker_Web
            TiaoZhan_BgWorker_Web.WorkerReportsProgress = true;
            TiaoZhan_BgWorker_Web.WorkerSupportsCancellation = true;
            TiaoZhan_BgWorker_Web.DoWork += new DoWorkEventHandler(TiaoZhan_DoWork_Handler_Web);
            TiaoZhan_BgWorker_Web.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TiaoZhan_RunWorkerCompleted_Handler_Web);
        }

        //刷新页面
        public void RefreshContent(String strSearch)
        {
            NowSearchWord = strSearch;

            if (_parentWin.IsTiaoZhan_Changed_Web)
            {
                LabelTiaoZhan_Web.Content = "搜索中……";
                // CancelAsync only sets CancellationPending. The old worker keeps running, and
                // its completion changes nothing, as it is cancelled or no longer the current
                // worker. A busy worker cannot be restarted, so a new one gets the same handlers.
                if (TiaoZhan_BgWorker_Web.IsBusy)
                {
                    TiaoZhan_BgWorker_Web.CancelAsync();
                    TiaoZhan_BgWorker_Web = null;
                    TiaoZhan_BgWorker_Web = new BackgroundWorker();
                    //初始化TiaoZhan_BgWorker_Web
                    TiaoZhan_BgWorker_Web.WorkerReportsProgress = true;
                    TiaoZhan_BgWorker_Web.WorkerSupportsCancellation = true;
                    TiaoZhan_BgWorker_Web.DoWork += new DoWorkEventHandler(TiaoZhan_DoWork_Handler_Web);
                    TiaoZhan_BgWorker_Web.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TiaoZhan_RunWorkerCompleted_Handler_Web);
                }
                TiaoZhan_BgWorker_Web.RunWorkerAsync(NowSearchWord);
            }
        }

        private void TiaoZhan_DoWork_Handler_Web(object sender, DoWorkEventArgs args)
        {
            // The keyword comes in as the argument; the list and status go back as the result,
            // with no list when the search failed.
            String strSearch = (String)args.Argument;
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                // Cancellation is checked before the download, after it, and after parsing.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                    return;
                }
                WebClient wc = new WebClient();
                //对wc进行处理，使用凭证，代理服务器，自定义报头等等
                wc.Credentials = CredentialCache.DefaultCredentials;
                //创建请求URl
                String strUrl = UrlUtil.strGetTiaoZhanUrl(strSearch);

                //下载URl地址源码至字节数组
                byte[] buffer = wc.DownloadData(strUrl);
                String strGet = Encoding.UTF8.GetString(buffer);
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                    return;
                }
                TiaoZhanResultUtil result = Newtonsoft.Json.JsonConvert.DeserializeObject<TiaoZhanResultUtil>(strGet);
                // A total of zero or less gives an empty list and the no-result message.
                if (result.total > 0)
                {
                    args.Result = new object[] { result.result, getStrShow(result.total, strSearch) };

                }
                else
                {
                    args.Result = new object[] { new List<TiaoZhanItem>(), "没有找到相关结果" };
                }
                // A run cancelled this late still hands back the list and status, but the
                // completion handler ignores them.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                }
            }
            catch (Exception)
            {
                // This run is not marked cancelled, so the completion handler shows this message
                // with an empty list.
                args.Result = new object[] { null, "网络异常！！！" };
                return;
            }

        }

        private String getStrShow(int total, String strSearch)
        {
            String strResult = "";
            // An empty keyword shows a usage hint instead of a count. Initials such as "HNCZJ"
            // also match.
            if (strSearch.Length <= 0)
            {
                strResult += "输入关键词，或者关键词的首字母均可搜索！";
                strResult += "\r\n比如问题为：“海内存知己，天涯若比邻”";
                strResult += "\r\n输入“海内存知己”或者“HNCZJ”均可";
            }
            else
            {
                strResult = "共搜到" + total.ToString();
                // With a cap of 50, a total of 50 reads "共搜到50+条结果".
                if (total >= CommonConfig.MAX_TIAOZHAN)
                {
                    strResult += "+";
                }
                strResult += "条结果";
            }
            return strResult;
        }

        private void TiaoZhan_RunWorkerCompleted_Handler_Web(object sender, RunWorkerCompletedEventArgs args)
        {
            // Only the current worker's run that was not cancelled updates the grid, label and flag.
            if (!args.Cancelled && sender == TiaoZhan_BgWorker_Web)
            {
                try
                {
                    object[] arrResult = (object[])args.Result;
                    TiaoZhan_List_Web = arrResult[0] as List<TiaoZhanItem> ?? new List<TiaoZhanItem>();
                    strStatus = (String)arrResult[1];
                    dgTiaoZhan.ItemsSource = null;
                    dgTiaoZhan.ItemsSource = TiaoZhan_List_Web;
                    LabelTiaoZhan_Web.Content = strStatus;
                    // Clearing the flag skips refetching until the main window marks the search
                    // changed. A failed run keeps it set, so the next refresh fetches again.
                    if (arrResult[0] == null)
                    {
                        return;
                    }
                    _parentWin.IsTiaoZhan_Changed_Web = false;
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
    }
}
