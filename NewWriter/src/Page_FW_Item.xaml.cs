/*
 * Shows a list of search results and, when a logged-in VIP user selects one, downloads its
 * document in the background and loads it as RTF into the editor, where the user can save it as a
 * local copy in SQLite. Each selection starts a fresh bind worker that gets the item's id and url,
 * caches files under cache\word or cache\rtf in the current directory, converts a .docx to RTF
 * when needed, and returns the text, the rtf path and a 888/444 flag. The bind completed handler
 * keeps that path in strLocalRtf, and the save worker later reads that file. Because of this,
 * saving depends on an earlier load. BtnSave is disabled on every selection and rebind and becomes
 * enabled again after a successful load.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using System.Data.SQLite;
using System.ComponentModel;

namespace NewWriter
{
    /// <summary>
    /// Page_FW_Item.xaml 的交互逻辑
    /// </summary>
    public partial class Page_FW_Item : Page
    {
        public Page_FW_Item()
        {
            InitializeComponent();

            // The constructor wires the first workers. lvFanWen_SelectionChanged and BtnSave_Click
            // build replacement workers with the same handlers, so any change to this wiring has
            // to be repeated in those places.
            BgWorker_Bind.WorkerReportsProgress = true;
            BgWorker_Bind.WorkerSupportsCancellation = true;
            BgWorker_Bind.DoWork += new DoWorkEventHandler(DoWork_Handler_Bind);
            BgWorker_Bind.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_Bind);
            BgWorker_Bind.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Bind);


            BgWorker_Save.WorkerReportsProgress = false;
            BgWorker_Save.WorkerSupportsCancellation = true;
            BgWorker_Save.DoWork += new DoWorkEventHandler(DoWork_Handler_Save);        
            BgWorker_Save.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Save);
        }

        /// <summary>
        /// Set from outside. RunWorkerCompleted_Handler_Save reaches _parentWin.ParentWindow on
        /// success, so both must be set before a save completes.
        /// </summary>
        private Page_FanWen _parentWin; 	//定义父窗体变量 

        /// <summary>
        /// Id of the selected item. It is copied into the bind worker's argument, and the worker
        /// reads only that copy.
        /// </summary>
        private long longFwId;

        //定义公共属性ParentWindow用于从主窗体更改 _parentWin 
        public Page_FanWen ParentWindow
        {
            get
            {
                return _parentWin;
            }

            set {
                _parentWin = value;
            }
        }

        //异步
        private BackgroundWorker BgWorker_Bind = new BackgroundWorker();
        /// <summary>
        /// Save worker. BtnSave_Click replaces it while an earlier save is still running, because
        /// RunWorkerAsync cannot start a busy BackgroundWorker.
        /// </summary>
        private BackgroundWorker BgWorker_Save = new BackgroundWorker();

        //异步线程函数                    ===============  异步执行线程绑定范文内容 开始 ===============        
        private string strWordUrl = "";

        /// <summary>
        /// Runs on a pool thread, so it touches no control. Both cache files are named after the
        /// id: id 42 uses cache\word\42.docx and cache\rtf\42.rtf, and a file that already exists
        /// is reused without downloading or converting again. Cancellation is checked only between
        /// steps, so a download or conversion that has started runs to the end first.
        /// </summary>
        private void DoWork_Handler_Bind(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // successFlag starts at 444 and becomes 888 only after the RTF text has been read. The
            // completed handler loads content only for 888. These locals hide the fields: the
            // result goes back in args.Result and the completed handler assigns the fields, so
            // overlapping workers share nothing.
            int successFlag = 444;
            string strContentRtf = "";
            string rtf_path = "";
            // The id and url come from the argument, not the fields. A worker keeps the item it was
            // started with even after a later selection changes longFwId and strWordUrl.
            object[] arrArgs = (object[])args.Argument;
            long longFwId = (long)arrArgs[0];
            string strWordUrl = (string)arrArgs[1];
            try
            {
                //先下载到本地，再从本地读 rtf
                string strLocalWord = System.Environment.CurrentDirectory + @"\cache\word\" + longFwId.ToString() + ".docx";
                rtf_path = System.Environment.CurrentDirectory + @"\cache\rtf\" + longFwId.ToString() + ".rtf";
                //是rtf，直接读，存储在本地

                if (IsRtfUrl(strWordUrl))
                {
                    if (worker.CancellationPending == true)
                    {
                        // Setting Cancel makes the completed handler see Cancelled, which stops it
                        // from reading Result. Returning here also leaves Result unset.
                        args.Cancel = true;
                        return;
                    }
                    if (!File.Exists(rtf_path))
                    {
                        if (worker.CancellationPending == true)
                        {
                            args.Cancel = true;
                            return;
                        }
                        // HttpDownloadFile writes to a temporary name and renames it at the end,
                        // so if File.Exists finds the file, it is a complete earlier download.
                        HttpDownloadFile(strWordUrl, rtf_path);
                    }
                    if (worker.CancellationPending == true)
                    {
                        args.Cancel = true;
                        return;
                    }
                    strContentRtf = System.IO.File.ReadAllText(rtf_path);
                    successFlag = 888;
                    worker.ReportProgress(888);
                }
                else
                {
                    if (worker.CancellationPending == true)
                    {
                        args.Cancel = true;
                        return;
                    }
                    
                    if (!File.Exists(strLocalWord))
                    {
                        if (worker.CancellationPending == true)
                        {
                            args.Cancel = true;
                            return;
                        }
                       HttpDownloadFile(strWordUrl, strLocalWord);
                    }
                    if (worker.CancellationPending == true)
                    {
                        args.Cancel = true;
                        return;
                    }
                    if (!File.Exists(rtf_path))
                    {
                        if (worker.CancellationPending == true)
                        {
                            args.Cancel = true;
                            return;
                        }
                       // The rtf path is checked separately from the docx path, so a cached docx
                       // that has no rtf yet is only converted, not downloaded again.
                       RtfUtil.FromWordToRtf(strLocalWord, rtf_path);
                    }
                    if (worker.CancellationPending == true)
                    {
                        args.Cancel = true;
                        return;
                    }
                    strContentRtf = System.IO.File.ReadAllText(rtf_path);
                    successFlag = 888;
                    worker.ReportProgress(888);
                }
                if (worker.CancellationPending == true)
                {
                    args.Cancel = true;
                    return;
                }

            }
            catch (Exception ex)
            {
                // A failed download, conversion or read, or a null url, ends here. The flag is set
                // back to 444 and execution falls through, so Result still carries the rtf path
                // together with the failure flag.
                successFlag = 444;
                worker.ReportProgress(444);
            }
            // Order is flag, RTF text, rtf path. RunWorkerCompleted_Handler_Bind unpacks the array
            // by these positions.
            args.Result = new object[] { successFlag, strContentRtf, rtf_path };
        }

        //是不是rtf url
        private bool IsRtfUrl(String strUrl){
            // The match is case-sensitive and counts only after the first character. "x.rtf?v=1"
            // is treated as RTF, while "x.RTF", or a url that begins with ".rtf", takes the Word
            // path.
            if (strUrl.IndexOf(".rtf") > 0)
            {
                return true;
            }
            return false;
        }

        //异步线程完成                    ===============  异步执行线程绑定范文内容 开始 ===============         
        private void RunWorkerCompleted_Handler_Bind(object sender, RunWorkerCompletedEventArgs args)
        {
            // A replaced or cancelled worker leaves the editor alone, so a run replaced by a newer
            // selection does not overwrite that selection's loading text or content.
            if (sender != BgWorker_Bind) return;
            // Reading Result after a cancelled run throws, so only a finished run is unpacked.
            if (!args.Cancelled)
            {
                object[] arrResult = (object[])args.Result;
                // These assign the page fields. strLocalRtf becomes the file the next save reads,
                // and this happens even when the flag is 444.
                successFlag = (int)arrResult[0];
                strContentRtf = (string)arrResult[1];
                strLocalRtf = (string)arrResult[2];
                if (successFlag == 888)
                {
                    try
                    {
                        RtbContent.Document.Blocks.Clear();
                        RtfUtil.LoadRtf_FromString(this.RtbContent, strContentRtf);
                        // Save becomes available only once the content has loaded, because the
                        // save worker reads the rtf file at strLocalRtf.
                        BtnSave.IsEnabled = true;
                        RtbContent.ScrollToHome();
                    }
                    catch (Exception ex)
                    {
                        MessageTipsUtil.Show("加载错误,请稍后再试", 1000, false);
                    }
                }
                else if (successFlag == 444)
                {
                    // Clearing removes the loading text. BtnSave stays disabled.
                    RtbContent.Document.Blocks.Clear();
                } 
            }
        }

        private void ProgressChanged_Handler_Bind(object sender, ProgressChangedEventArgs args)
        {
        }

        private List<FanWenListItem> _fanWenLists = new List<FanWenListItem>();

        private string strStatus = "";  //搜索状态

        //绑定范文列表
        public void BindListView(List<FanWenListItem> fanWenLists)
        {
            // The items are copied into the page's own list, so later changes to the caller's list
            // do not appear here; a null argument throws at the loop, outside any catch. The
            // status gives the count and adds a plus at CommonConfig.MAX_LOCAL or more: with a
            // limit of 100, 100 items read as 100+. A single item with FwId 0 is taken as an
            // empty-result placeholder and removed.
            this._fanWenLists.Clear();
            FanWenListItem finalFanWenListItem = new FanWenListItem();
            foreach (FanWenListItem l in fanWenLists)
            {
                this._fanWenLists.Add(l);
                // Ends as the last item. It is checked only when the list holds exactly one item.
                finalFanWenListItem = l;
            }
            
            strStatus = "共找到" + this._fanWenLists.Count.ToString() + "条结果";
            if(this._fanWenLists.Count>= CommonConfig.MAX_LOCAL){
                strStatus = "共找到" + this._fanWenLists.Count.ToString() + "+条结果"; ;
            }
            if(this._fanWenLists.Count > 0){
                if(this._fanWenLists.Count == 1 && finalFanWenListItem.FwId==0)
                {
                    strStatus = "没有搜索到结果";
                    this._fanWenLists.Clear();
                }
            }else{
                strStatus = "没有搜索到结果";
                this._fanWenLists.Clear();
            }
            
            BindStatus(strStatus);
            // A plain List raises no change events, so ItemsSource is first set to null to make
            // the ListView read the list again. Any selection is dropped in the process.
            lvFanWen.ItemsSource = null;
            lvFanWen.ItemsSource = this._fanWenLists;
            //清空范文内容
            try
            {
                // Removes the previous item's content and disables saving until a new item loads.
                RtbContent.Document.Blocks.Clear();
                BtnSave.IsEnabled = false;
                svLeft.ScrollToHome();
            }
            catch (Exception ex)
            {
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Raises a fresh MouseWheel event with the same delta on svLeft, so wheel input over
            // the sender scrolls svLeft. The incoming event is not marked handled.
            MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            svLeft.RaiseEvent(eventArg);
        }

        //绑定状态
        public void BindStatus(string strStatus)
        {
            LabelStatus.Content = strStatus;
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string HttpDownloadFile(string url, string path)
        {
            // 设置参数
            System.Net.HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
            //发送请求并获取相应回应数据
            using (System.Net.HttpWebResponse response = request.GetResponse() as System.Net.HttpWebResponse)
            using (Stream responseStream = response.GetResponseStream())
            //创建本地文件写入流，先写临时文件，下载完整后再改名，中断时不留下不完整的缓存文件
            using (Stream stream = new FileStream(path + ".tmp", FileMode.Create))
            {
                // The response is copied in 1024-byte chunks until Read returns 0. FileMode.Create
                // overwrites a .tmp file left by an earlier failed run, and any error propagates
                // to the caller.
                byte[] bArr = new byte[1024];
                int size = responseStream.Read(bArr, 0, bArr.Length);
                while (size > 0)
                {
                    stream.Write(bArr, 0, size);
                    size = responseStream.Read(bArr, 0, bArr.Length);
                }
            }
            // Runs after the using blocks have closed the file. File.Move throws if path already
            // exists, which is why the bind worker checks File.Exists before each download.
            File.Move(path + ".tmp", path);
            return path;
        }

        //结果列表 点击一行
        private void lvFanWen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Saving stays off until the new item's load succeeds.
            BtnSave.IsEnabled = false;
            // A user who is not logged in, or who is not VIP, sees the h_nl.rtf template instead
            // of the item, and no worker starts.
            if(!UserUtil.HasLogin()){
                string nl_rtf = System.Environment.CurrentDirectory + @"\template\h_nl.rtf";
                RtfUtil.LoadRtf_FromFile(RtbContent, System.Environment.CurrentDirectory + @"\template\h_nl.rtf");
                return;
            }
            if (!UserUtil.IsVip())
            {
                string nl_rtf = System.Environment.CurrentDirectory + @"\template\h_nl.rtf";
                RtfUtil.LoadRtf_FromFile(RtbContent, System.Environment.CurrentDirectory + @"\template\h_nl.rtf");
                return;
            }
            try
            {
                //select index in ResultItem and find out fw_id
                // SelectedIndex is -1 when the list is rebound or the selection cleared: nothing to load.
                if (lvFanWen.SelectedIndex < 0) return;
                int selectedIndex = lvFanWen.SelectedIndex;
              
                // GetRange(i, 1) gives a one-item list, and the loop takes that item. An index
                // past the end of _fanWenLists throws, and the catch below swallows it.
                List<FanWenListItem> selectedFanWenLists = _fanWenLists.GetRange(selectedIndex, 1);
                FanWenListItem fanWenLists = new FanWenListItem();
                foreach (FanWenListItem l in selectedFanWenLists)
                {
                    fanWenLists = l;
                }
                longFwId = fanWenLists.FwId;
                TbTitle.Text = fanWenLists.Title;

                strWordUrl = fanWenLists.WordUrl;

                //绑定范文内容到文本框     ===============  异步执行线程绑定范文内容 开始 ===============
                //先插入一个 正在加载
                RtbContent.Document.Blocks.Clear();
                // This placeholder stays until the completed handler replaces it or clears it.
                Run runLoad = new Run("正在从云端下载文档\r\n请耐心等待……");
                Paragraph pLoad = new Paragraph();
                pLoad.Inlines.Add(runLoad);
                RtbContent.Document.Blocks.Add(pLoad);

                nowFlag++;
                //取消正在执行的线程
                        try
                        {
                            // CancelAsync only sets a flag that the old worker checks between
                            // steps. The old worker keeps running until then, and its completion
                            // is ignored because its sender is no longer BgWorker_Bind.
                            if (BgWorker_Bind.IsBusy)
                            {
                                BgWorker_Bind.CancelAsync();
                            }
                        }
                        catch (Exception ex1)
                        {
                        }
                   
               
                // A new worker is made on every selection, busy or not, so each run has its own
                // sender for the completed handler's check.
                BgWorker_Bind = new BackgroundWorker();
                BgWorker_Bind.WorkerReportsProgress = true;
                BgWorker_Bind.WorkerSupportsCancellation = true;
                BgWorker_Bind.DoWork += new DoWorkEventHandler(DoWork_Handler_Bind);
                BgWorker_Bind.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_Bind);
                BgWorker_Bind.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Bind);
              
                //启动异步线程，开始执行
                BgWorker_Bind.RunWorkerAsync(new object[] { longFwId, strWordUrl });

            }
            catch (Exception ex)
            {
            }
        }

        //保存
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BtnSave.IsEnabled = false;
                //取出RTF文本框的内容 存储到本地
                TextRange textRange = new TextRange(RtbContent.Document.ContentStart, RtbContent.Document.ContentEnd);
                // Text and title are copied into fields here because the save worker runs on
                // another thread and must not read WPF controls.
                strContentTxt = textRange.Text;
                strTitle = TbTitle.Text;
                // DoWork_Handler_Save has no cancellation check, so the replaced worker still runs
                // to the end and writes boolSave, which both workers share.
                if (BgWorker_Save.IsBusy)
                {
                    BgWorker_Save.CancelAsync();
                    BgWorker_Save = null;
                    BgWorker_Save = new BackgroundWorker();
                    BgWorker_Save.WorkerReportsProgress = false;
                    BgWorker_Save.WorkerSupportsCancellation = true;
                    BgWorker_Save.DoWork += new DoWorkEventHandler(DoWork_Handler_Save);
                    BgWorker_Save.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Save);
                }
                BgWorker_Save.RunWorkerAsync();

            }
            catch (Exception ex)
            {
            }
        }

        //恢复文本框文字
        private string strContentRtf = "";
        private string strLocalRtf = "";

        //异步线程函数                    ===============  异步执行线程保存范文内容 开始 ===============           
        private string strContentTxt = "";
        private string strTitle = "";
        private bool boolSave = false;

        /// <summary>
        /// content_rtf is the gzip of the cached file at strLocalRtf, not of the editor's current
        /// content. Title, plain text and the md5 of that text come from the snapshot fields. The
        /// time is local time in the sortable "s" form, yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        private void DoWork_Handler_Save(object sender, DoWorkEventArgs args)
        {
            // Reset first, so a failure reports false even after an earlier successful save.
            boolSave = false;
            SQLiteHelper sh = null;
            try
            {
                //从rtf文件读取并存储到数据库
                String strRtf = System.IO.File.ReadAllText(strLocalRtf);
                String strContentRtf = ZipHelper.GZipCompressString(strRtf);
                // 1.生成md5值
                string strMd5 = CommonConfig.GetMd5Hash(strContentTxt);
                sh = new SQLiteHelper();
                sh.InsertValues_WithC("wr_fanwen_local", "title,content,content_rtf,md5,creater_id,create_time",strTitle, strContentTxt,strContentRtf,strMd5,UserUtil.longUserId.ToString(),(DateTime.Now.ToLocalTime()).ToString("s"));
                sh.CloseConnection();
                boolSave = true;
            }
            catch (Exception ex)
            {
                if (sh != null) sh.CloseConnection();
            }
        }

        //异步线程完成                    ===============  异步执行线程保存范文内容 开始 ===============        
        private void RunWorkerCompleted_Handler_Save(object sender, RunWorkerCompletedEventArgs args)
        {
            // On success the button stays disabled until another item loads, so repeated clicks do
            // not insert the same row again. A failure re-enables it so the user can retry.
            if (boolSave)
            {
                MessageTipsUtil.Show("保存成功", 1000, false);
                _parentWin.ParentWindow.IsFanWen_Changed_Local = true;
            }
            else
            {
                MessageTipsUtil.Show("保存失败，请稍后再试", 1000, false);
                BtnSave.IsEnabled = true;
            }
        }

        //记住异步动作标记
        private int nowFlag = 0;

        //保存文件成功标志
        private int successFlag = 444;

        private string[] arrayWordUrl = new string[100];
        private string[] arrayRtfUrl = new string[100];
    }
}
