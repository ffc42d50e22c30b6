/*
 * Writes the rows of wr_fanwen_local into a dated backup file inside a folder the user chooses,
 * with one compressed JSON line per row. The folder comes from BtnSelect or from typing into
 * tbTitle; TbTitle_TextChanged stores it in strTitle and enables BtnStart, whose click starts
 * BgWorker_Upload. DoWork_Handler_Upload runs on a worker thread, writes status text into the
 * shared strStatus field and calls ReportProgress with a code: 1 for running, 2 for done, 3 for
 * failed. ProgressChanged_Handler_Upload reads that code on the UI thread to update TbStatus and
 * the buttons, and FanWenItem is the shape serialized for each row.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Windows;


namespace NewWriter
{
    /// <summary>
    /// Fm_BF_FW_ToLocal.xaml 的交互逻辑
    /// </summary>
    public partial class Fm_BF_FW_ToLocal : Window
    {
        /// <summary>
        /// A single worker serves the window, and RunWorkerAsync throws InvalidOperationException
        /// while a run is still busy.
        /// </summary>
        BackgroundWorker BgWorker_Upload = new BackgroundWorker();
        /// <summary>
        /// Holds the last non-empty tbTitle text; clearing the box does not reset it.
        /// </summary>
        private string strTitle;
        /// <summary>
        /// Written on the worker thread and read by the progress handler on the UI thread, which
        /// shows whatever text the field holds when it runs.
        /// </summary>
        private string strStatus = "";
        public Fm_BF_FW_ToLocal()
        {
            InitializeComponent();
            BindBackgroundWork();
        }

        /// <summary>
        /// 多线程绑定操作状态
        /// </summary>
        private void BindBackgroundWork()
        {
            BgWorker_Upload.WorkerReportsProgress = true;
            BgWorker_Upload.WorkerSupportsCancellation = true;
            BgWorker_Upload.DoWork += new DoWorkEventHandler(DoWork_Handler_Upload);
            BgWorker_Upload.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_Upload);
            // RunWorkerCompleted is bound to an empty handler, so every UI change comes from
            // ProgressChanged.
            BgWorker_Upload.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Upload);
        }
        /// <summary>
        /// 多线程方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void DoWork_Handler_Upload(object sender, DoWorkEventArgs args)
        {
            
            BackgroundWorker worker = sender as BackgroundWorker;
            // Declared outside the try so the catch can call CloseConnection when a later step
            // fails.
            SQLiteHelper MyDB = null;
            try
            {
                MyDB = new SQLiteHelper();
                    // There is no WHERE clause, so the query returns the whole table.
                    string strGetAll = "SELECT  fw_id,title,content,content_rtf,creater_id,md5   FROM wr_fanwen_local  ";
                    SQLiteDataReader drAll = MyDB.ExecuteQuery(strGetAll);
                strStatus = "开始备份范文……";
                worker.ReportProgress(1);
                // The long date format follows the current culture, and slashes are replaced
                // because a file name cannot contain them; the result is one file name per day.
                string date = DateTime.Now.ToLongDateString().ToString().Replace("/", "-");
                // For a folder D:\Backup, the path is D:\Backup\ followed by the fixed name, the
                // date in parentheses and .fwdb.
                string fwPath = strTitle + "\\范文备份("+ date +").fwdb";
                // The delete runs before any row is read, so an empty table leaves no backup file
                // for that day even if one existed before.
                if (File.Exists(fwPath)) File.Delete(fwPath);//同一天再次备份时重写当天的备份文件，不在其后追加

                int iGwAll=0;
                    while (drAll.Read())
                    {
                    iGwAll++;
                    // int.Parse throws on a NULL fw_id or creater_id, because DBNull prints as an
                    // empty string, and the run then ends in the catch with code 3; Createtime is
                    // written as an empty string.
                    FanWenItem item = new FanWenItem() { FwId = int.Parse(drAll["fw_id"].ToString()), Title = drAll["title"].ToString(), Content = drAll["content"].ToString(), ContentRtf = drAll["content_rtf"].ToString(), CreaterId= int.Parse(drAll["creater_id"].ToString()), Md5 = drAll["md5"].ToString(), Createtime = "" };
                    // Newtonsoft uses the property names as keys, e.g. {"FwId":1,"Title":...}, and
                    // the compressed string is written as one line.
                    string str = JsonConvert.SerializeObject(item);
                    var strGzip = ZipHelper.GZipCompressString(str);
                    // A false return is turned into an exception so that a write failure takes the
                    // same catch path as a database error.
                    if (!WriteLineToTxt(strGzip, fwPath)) throw new IOException("写入备份文件失败");
                    
                        // The text is rebuilt for each row, so it shows only the header and the
                        // current row number, e.g. 3 after the third row.
                        strStatus = "开始备份范文……";
                        strStatus = strStatus + "\r\n" + "正在备份第" + iGwAll.ToString() + "篇";
                        
                        worker.ReportProgress(1);
                    }
                    MyDB.CloseConnection();
                strStatus = strStatus + "\r\n" + "备份完成";
                // Code 2 marks completion, and an empty table also reaches this point and reports
                // success.
                worker.ReportProgress(2);
            }
            catch (Exception)
            {
                if (MyDB != null) MyDB.CloseConnection();
                strStatus = strStatus + "\r\n" + "备份失败，请稍后再试！";
                // Code 3 marks failure; the exception is discarded, and only the appended failure
                // line reaches the UI.
                worker.ReportProgress(3);
            }
        }
        /// <summary>
        /// 向txt写入一行
        /// </summary>
        /// <param name="log"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private static bool WriteLineToTxt(string log, string filepath)
        {
            // The try also covers the directory split: a path with no backslash makes LastIndexOf
            // return -1, Substring throws, and the method returns false.
            try
            {
                //如果文件夹不存在，则创建文件夹
                string strpath=filepath.Substring(0, filepath.LastIndexOf('\\'));
                if (!Directory.Exists(strpath))
                {
                    Directory.CreateDirectory(strpath);
                }
                if (!File.Exists(filepath))
                {
                    // File.Create returns an open stream, which is closed at once so the append
                    // below can open the file again.
                    FileStream f = File.Create(filepath);
                    f.Close();
                }
                // Each call opens the file, appends the line with CRLF using the process's default
                // encoding, and closes it.
                File.AppendAllText(filepath, log + "\r\n", Encoding.Default);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void RunWorkerCompleted_Handler_Upload(object sender, RunWorkerCompletedEventArgs args)
        {

        }
        /// <summary>
        /// 状态变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ProgressChanged_Handler_Upload(object sender, ProgressChangedEventArgs args)
        {
            // ProgressPercentage carries the status code 1, 2 or 3 from DoWork, not a percentage.
            int iStatus = args.ProgressPercentage;
            TbStatus.Text = strStatus;
            // Start is disabled on every report, so it stays off while the worker runs; only code
            // 3 enables it again.
            BtnStart.IsEnabled = false;
            if (iStatus == 2)
            {
                BtnStart.IsEnabled = false;
                BtnStart.Visibility = Visibility.Collapsed;
                BtnClose.Visibility = Visibility.Visible;
                BtnClose.IsEnabled = true;

                MessageTipsUtil.Show("备份成功", 1000, false);
                
            }
            else if (iStatus == 3)
            {
                // tbTitle and BtnSelect stay disabled after the click, so a retry writes to the
                // same folder.
                BtnStart.IsEnabled = true;
                BtnStart.Visibility = Visibility.Visible;
                BtnClose.Visibility = Visibility.Collapsed;
                MessageTipsUtil.Show("备份失败", 1000, false);
            }

        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            BgWorker_Upload.RunWorkerAsync();
            tbTitle.IsEnabled = false;
            BtnSelect.IsEnabled = false;

        }

        private void TbTitle_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (tbTitle.Text.Length > 0)
            {
                // Any non-empty text is accepted as the folder; WriteLineToTxt creates it if it is
                // missing.
                strTitle = tbTitle.Text;
                BtnStart.IsEnabled = true;
                BtnClose.Visibility = Visibility.Collapsed;

            }
            else
            {
                BtnStart.IsEnabled = false;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
          if(  dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Setting Text raises TbTitle_TextChanged, which copies the path to strTitle.
                tbTitle.Text = dialog.SelectedPath;
            }
        }

     
    }
    /// <summary>
    /// Newtonsoft serializes all seven public properties under these names, so the names define
    /// each backup line's keys.
    /// </summary>
    public class FanWenItem
    {
        public int FwId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string ContentRtf { get; set; }
        public int CreaterId { get; set; }
        public string Createtime { get; set; }
        public string Md5 { get; set; }
    }
}
