/*
 * Adds sample documents to the local SQLite table wr_fanwen_local, either one file at a time or as
 * a batch from a folder. For a single file, the chosen document is loaded into RtbContent, and on
 * Start its plain text and GZip-compressed RTF are inserted with an MD5 of the text. For a batch,
 * FindFile fills the shared list field recursively, and a BackgroundWorker converts each file
 * through fixed cache files, inserts it and reports status through the strStatus field.
 * totalInsert counts work done in this window, and on close it decides whether the parent
 * MainWindow refreshes its content panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Reflection;//程序集信息
using System.Resources;
using System.IO;
using System.Net;//用来下载和操作URL


using System.Data.SQLite;
using System.Windows.Interop;

using System.Threading;
using System.Windows.Controls.Primitives;

using System.Windows.Forms;//用到了选择控件，引用了程序集System.Windows.Forms.dll
using System.Windows.Markup;


namespace NewWriter
{
    /// <summary>
    /// Fm_NewFanWen.xaml 的交互逻辑
    /// </summary>
    public partial class Fm_NewFanWen : Window
    {

        /// <summary>
        /// Owner window; it is flagged and refreshed in Window_Closed only when at least one insert
        /// was counted.
        /// </summary>
        private MainWindow _parentWin;
        public MainWindow ParentWindow
        {
            get { return _parentWin; }
            set { _parentWin = value; }
        }

        /// <summary>
        /// Processes the folder list; it is started by BtnStartFolder_Click and cancelled from
        /// Window_Closed.
        /// </summary>
        private BackgroundWorker BgWorker_Local = new BackgroundWorker();

        /// <summary>
        /// Counts single-file inserts and every batch file attempted, including failed ones; a
        /// value above zero makes Window_Closed refresh the parent.
        /// </summary>
        private int totalInsert=0;

        /// <summary>
        /// Written by the worker thread and shown by the progress and completion handlers on the UI
        /// thread.
        /// </summary>
        private string strStatus = "";
        private string strAfterRtfFile = "";
        private string strAfterRtfFile_Current = "";
        private string strTitle = "";

        //添加的线程
        private Thread td;

        //本地递归好几层目录，查找word文档
        private List<string> list = new List<string>();


        public Fm_NewFanWen()
        {
            InitializeComponent();


            this.BgWorker_Local.WorkerReportsProgress = true;
            this.BgWorker_Local.WorkerSupportsCancellation = true;//可被取消
            this.BgWorker_Local.DoWork += new DoWorkEventHandler(this.DoWork_Handler_Local);
            this.BgWorker_Local.ProgressChanged += new ProgressChangedEventHandler(this.ProgressChanged_Handler_Upload);
            this.BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Local);

        }

        /// <summary>
        /// Opens one SQLite helper for the whole batch and walks the list in order: it converts
        /// each file, reads back the text and RTF, inserts a row and reports. It ends with VACUUM
        /// and a summary in strStatus.
        /// </summary>
        private void DoWork_Handler_Local(object sender, DoWorkEventArgs args)
        {
            SQLiteHelper sh = null;
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                strStatus += "开始插入范文……";
                worker.ReportProgress(1);


                sh = new SQLiteHelper();
                int i = 1;
                int iFail = 0;
                foreach (string t in list)
                {
                    // Checked once per file, so a cancel takes effect after the current file;
                    // after the break, VACUUM, closing and the summary still run.
                    if (worker.CancellationPending == true)
                    {
                        args.Cancel = true;
                        break;
                    }
                    try
                    {
                        // The same two cache paths are overwritten for every file, which works
                        // only because files are converted one after another.
                        string fileName_Temp = Environment.CurrentDirectory + @"\cache\fw\00003.rtf";
                        string fileName_Txt = Environment.CurrentDirectory + @"\cache\fw\00003.txt";

                        string content = "";


                        RtfUtil.FromWordToRtf_Txt(t, fileName_Temp, fileName_Txt);
                        content = File.ReadAllText(fileName_Txt);
                        // Only the RTF is compressed; the plain text is stored as read and is also
                        // the input to the MD5.
                        string strContent_Rtf = ZipHelper.GZipCompressString(File.ReadAllText(fileName_Temp));
                        string title = Path.GetFileNameWithoutExtension(t);
                        string strMd5 = CommonConfig.GetMd5Hash(content);

                        // The column list and the value array must stay in the same order;
                        // create_time uses the "s" pattern yyyy-MM-ddTHH:mm:ss.
                        sh.InsertValues_WithC(
                           "wr_fanwen_local",//表名
                           "title,content,content_rtf,md5,creater_id,create_time",
                           new string[] { title,content, strContent_Rtf, strMd5, UserUtil.longUserId.ToString(), DateTime.Now.ToLocalTime().ToString("s") }
                        );

                        strStatus = "插入第" + i.ToString() + "篇范文\r\n" + t;
                        worker.ReportProgress(i);
                    }
                    catch (Exception)
                    {
                        // A failed file is counted and reported, and the loop goes on to the next
                        // file.
                        iFail++;
                        strStatus = "插入第" + i.ToString() + "篇范文失败\r\n" + t;
                        worker.ReportProgress(i);
                    }

                    // Both counters advance for failed files too, so i stays the 1-based position
                    // in the list.
                    i++;
                    this.totalInsert++;
                }
                sh.VACUUM();//清理空间
                sh.CloseConnection();//这一次性操作完；则关闭连接
                // For example, 10 files with 2 failures give "已插入8篇范文，失败2篇".
                strStatus = iFail == 0 ? "已插入全部" + list.Count.ToString() + "篇范文"
                    : "已插入" + (list.Count - iFail).ToString() + "篇范文，失败" + iFail.ToString() + "篇";
            }
            catch (Exception)
            {
                // Reached when opening the connection, VACUUM or a status step throws; the summary
                // is replaced with a generic error.
                if (sh != null) sh.CloseConnection();
                strStatus = "出现错误，请稍后再试";
                return;
            }
        }

        private void RunWorkerCompleted_Handler_Local(object sender, RunWorkerCompletedEventArgs args)
        {
            // Start is disabled so the same list cannot be run again until a folder is chosen
            // anew, which re-enables it.
            lbFolder.Content = strStatus;
            this.BtnStartFolder.IsEnabled = false;
            this.BtnSelectFolder.IsEnabled = true;

        }

        /// <summary>
        /// The progress number is ignored; the label shows whatever strStatus the worker last
        /// wrote.
        /// </summary>
        private void ProgressChanged_Handler_Upload(object sender, ProgressChangedEventArgs args)
        {
            //显示进度用的label
            lbFolder.Content = strStatus;
        }




        //单个


        private void BtnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            // Loading the file also fills tbTitle, which makes TbTitle_TextChanged enable the
            // single-file Start button.
            showSelectFileDialog();
        }

        private void showSelectFileDialog()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.RestoreDirectory = true;//关闭时恢复工作目录，模板和缓存按工作目录查找
            ofd.Filter = "(word文件)|*.doc;*.docx|Rtf文件|*.rtf|Txt文件|*.txt";

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.tbTitle.Text = ofd.FileName;

                RtfUtil.LoadWordToRichTextBox(this.tbTitle.Text, this.RtbContent);
            }

        }

        /// <summary>
        /// Inserts whatever RtbContent currently holds, including edits made after loading. The
        /// title comes from the path in tbTitle, and the RTF is produced from the box and then
        /// compressed.
        /// </summary>
        private void BtnStartFile_Click(object sender, RoutedEventArgs e)
        {

            this.tbTitle.IsEnabled = false;
            this.BtnSelectFile.IsEnabled = false;
            this.BtnStartFile.IsEnabled = false;

            SQLiteHelper sh = null;
            try
            {

                string title = Path.GetFileNameWithoutExtension(tbTitle.Text);//拿到文件名 Hua.doc拿到的是 Hua ；Hua.docx拿到的是 Hua

                //拿到内容
                TextRange tr = new TextRange(RtbContent.Document.ContentStart, RtbContent.Document.ContentEnd);
                string text = tr.Text;

                string strContent_Rtf = ZipHelper.GZipCompressString(
                RtfUtil.SaveToString_Rtf(this.RtbContent));



                // Opens a fresh helper connection per single insert; it is closed here on success
                // and in the catch on failure.
                sh = new SQLiteHelper();
                string strMd5 = CommonConfig.GetMd5Hash(text);
                sh.InsertValues_WithC(
                                   "wr_fanwen_local",//表名
                                   "title,content,content_rtf,md5,creater_id,create_time",
                                   new string[] { title, text, strContent_Rtf, strMd5, UserUtil.longUserId.ToString(), DateTime.Now.ToLocalTime().ToString("s") }
                                );
                sh.CloseConnection();
                this.totalInsert++;


                //清空数据，添加下一篇
                RtbContent.Document.Blocks.Clear();
                // Clearing the path fires TbTitle_TextChanged, which disables Start until another
                // file is chosen.
                tbTitle.Text = "";
                this.BtnSelectFile.IsEnabled = true;
                this.BtnStartFile.IsEnabled = false;


                this.lbFile.Content = "添加范文成功";
                MessageTipsUtil.Show(this.lbFile.Content.ToString(), 1000, false);


            }
            catch (Exception)
            {
                // On failure the inputs are re-enabled so the same content can be retried.
                if (sh != null) sh.CloseConnection();
                this.tbTitle.IsEnabled = true;
                this.BtnSelectFile.IsEnabled = true;
                this.BtnStartFile.IsEnabled = true;
                this.lbFile.Content = "出现错误，请稍后再试";
                MessageTipsUtil.Show(this.lbFile.Content.ToString(), 1000, false);
            }



        }

        private void TbTitle_TextChanged(object sender, TextChangedEventArgs e)
        {



            // Start is enabled only while a path or title is present.
            if (tbTitle.Text.Length > 0)
            {
                strTitle = tbTitle.Text;
                BtnStartFile.IsEnabled = true;
            } else
            {
                BtnStartFile.IsEnabled = false;
            }
        }


        private void tbTitle_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            showSelectFileDialog();
        }



        //批量

        private void showSelectFolderDialog()
        {
            // Picks a root folder, rebuilds list through FindFile and shows a numbered listing in
            // RtbFolder.
            FolderBrowserDialog dialog = new FolderBrowserDialog();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbFolder.Text = dialog.SelectedPath;
                // FindFile appends to the list field, so it is cleared first to keep an earlier
                // folder's files out.
                list.Clear();

                //递归，查找所有word文档
                List<string> list_folder = FindFile(dialog.SelectedPath);
                // Builds lines such as "\r\n1、<path>"; the count label shows the same total.
                string str_show_list = "";
                int j = 1;
                foreach (string s in list_folder)
                {
                    str_show_list += "\r\n" + j.ToString() + "、" + s;
                    j++;
                }
                RtbFolder.Document.Blocks.Clear();
                lbFolder.Content = "共找到" + list_folder.Count.ToString() + "个文件";
                Run rh = new Run(str_show_list);
                Paragraph paragraphHeading = new Paragraph();
                paragraphHeading.Inlines.Add(rh);
                RtbFolder.Document.Blocks.Add(paragraphHeading);

                // Start is enabled only when at least one matching file was found.
                if (list_folder.Count > 0)
                {
                    BtnStartFolder.IsEnabled = true;
                }
            }
        }


        private void BtnSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            showSelectFolderDialog();
        }

        private void tbFolder_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            showSelectFolderDialog();
        }


        /// <summary>
        /// Appends .doc, .docx, .rtf and .txt files, matched case-insensitively, to the list field
        /// and returns that same list. A folder without subfolders adds its own files; a folder
        /// with subfolders adds its own files once, right after the first subfolder's recursion.
        /// </summary>
        public List<string> FindFile(string sSourcePath)
        {
            DirectoryInfo folder = new DirectoryInfo(sSourcePath);

            DirectoryInfo[] SubDir = folder.GetDirectories();


            //遍历文件
            if (SubDir.Length == 0)//该目录向下没有子目录
            {
                foreach (FileInfo file in folder.GetFiles("*.*", System.IO.SearchOption.TopDirectoryOnly))
                {
                    string fileExtension = file.Extension.ToLower();
                    if (fileExtension == ".doc" || fileExtension == ".docx"
                        || fileExtension == ".rtf" || fileExtension == ".txt")
                    {
                        list.Add(folder + @"\" + file);
                    }


                }
            }



            //遍历目录，为每个目录找其下子目录，并遍历文件
            //同时这里往列表中添加目录的文件
            int iNum = 1;
            // For root R with subfolders A and B and a file R\x.doc, the order is A's files, then
            // x.doc, then B's files.
            foreach (DirectoryInfo dir in SubDir)
            {

                FindFile(folder + @"\" + dir);

                if (iNum == 1)//每层都要添加自己的文件
                {
                    foreach (FileInfo file in folder.GetFiles("*.*", System.IO.SearchOption.TopDirectoryOnly))
                    {
                        string fileExtension = file.Extension.ToLower();
                        if (fileExtension == ".doc" || fileExtension == ".docx"
                            || fileExtension == ".rtf" || fileExtension == ".txt")
                        {
                            list.Add(folder + @"\" + file);
                        }


                    }
                    iNum++;
                }

            }

            // The caller receives the list field itself, not a copy.
            return list;
        }


        private void BtnStartFolder_Click(object sender, RoutedEventArgs e)
        {
            // Guards against an empty list; RunWorkerAsync on a busy worker would throw, and the
            // buttons are disabled first to prevent a second start.
            if (list.Count > 0)
            {
                BtnStartFolder.IsEnabled = false;
                this.BtnSelectFolder.IsEnabled = false;
                BgWorker_Local.RunWorkerAsync();
            }
        }

        /// <summary>
        /// CancelAsync only requests a stop and does not wait, so the parent may refresh while the
        /// last file is still being written.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (BgWorker_Local.IsBusy == true)
                {
                    BgWorker_Local.CancelAsync();
                }

                if (this._parentWin != null && this.totalInsert>0)
                {
                    _parentWin.IsFanWen_Changed_Local = true;
                    _parentWin.refreshContentPanel();
                }


            }
            catch (Exception)
            {

            }

        }



    }

}
