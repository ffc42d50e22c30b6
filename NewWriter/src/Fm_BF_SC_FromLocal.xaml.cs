/*
 * Restores rows of wr_sucai_local from a .scdb file chosen with BtnSelect or typed into tbTitle.
 * BtnStart_Click reads RbInsert to choose between merging and overwriting, then starts
 * BgWorker_Upload. DoWork_Handler_Upload begins a transaction, deletes the existing rows when
 * overwriting, decrypts and then decompresses the file text, parses it as a JSON array, inserts
 * each element as a new row and commits. Status text passes through the shared strStatus field
 * with codes 1 (running), 2 (done) and 3 (failed), which ProgressChanged_Handler_Upload applies to
 * TbStatus and the buttons on the UI thread.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Windows;


namespace NewWriter
{
    /// <summary>
    /// Fm_BF_SC_FromLocal.xaml 的交互逻辑
    /// </summary>
    public partial class Fm_BF_SC_FromLocal : Window
    {
        BackgroundWorker BgWorker_Upload = new BackgroundWorker();
        private string strTitle;
        private string strStatus = "";
        /// <summary>
        /// True for merge and false for overwrite; set on the UI thread before RunWorkerAsync and
        /// read by DoWork on the worker thread.
        /// </summary>
        bool boolInsert = true;
        public Fm_BF_SC_FromLocal()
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
            SQLiteHelper MyDB = null;
            try
            {
                MyDB = new SQLiteHelper();
                MyDB.ExecuteQuery("begin;"); //写入数据库，覆盖时的删除也在事务内，失败时关闭连接即回滚
                if (boolInsert)//合并素材库
                {
                    strStatus = "合并素材库";
                    worker.ReportProgress(1);
                }
                else//覆盖素材库
                {
                    // The delete runs before the file is read, so any later failure in reading,
                    // decrypting or parsing happens after it inside the uncommitted transaction.
                    string sqlstr = "delete  FROM wr_sucai_local  ";
                    MyDB.ExecuteQuery(sqlstr);
                    strStatus = "覆盖素材库";
                    worker.ReportProgress(1);

                }

                // No separator is added, so the mode text and this text share one line.
                strStatus = strStatus + "开始读取素材……";
                worker.ReportProgress(1);
                // The whole file is read as text, DES-decrypted and then GZip-decompressed, so it
                // must hold encrypted compressed JSON; if any step throws, the run ends with code
                // 3.
                string strAll = ZipHelper.GZipDecompressString(CommonConfig.DESDecrypt(File.ReadAllText(strTitle)));
                // The as cast gives null when the JSON is not an array, and Count on the next line
                // then throws into the catch.
                JArray templateInfoList = JsonConvert.DeserializeObject(strAll) as JArray;
                strStatus = strStatus + "\r\n" + "开始恢复素材，共" + templateInfoList.Count.ToString() + "条";
                worker.ReportProgress(1);
                for (int i = 0; i < templateInfoList.Count; i++)
                {
                    // Each element is turned back into JSON text and parsed again; a missing
                    // Content, Creater_id, Sort_name or Total_like key yields null, ToString
                    // throws, and the whole run fails.
                    JObject item = JsonConvert.DeserializeObject(templateInfoList[i].ToString()) as JObject;
                    // Only four columns come from the file; create_time is the restore time in
                    // sortable "s" form, such as yyyy-MM-ddTHH:mm:ss, and no id is supplied.
                    MyDB.InsertValues_WithC("wr_sucai_local", "content,creater_id,create_time,sort_name,total_like",
                            new string[] { item["Content"].ToString(), item["Creater_id"].ToString(), DateTime.Now.ToString("s"), item["Sort_name"].ToString(), item["Total_like"].ToString() });
                    strStatus = "开始读取素材……";
                    strStatus = strStatus + "\r\n" + "开始恢复素材，共" + templateInfoList.Count.ToString() + "条";
                    // i is zero-based, so the first insert shows 0 and the last shows Count - 1.
                    strStatus = strStatus + "\r\n" + "正在插入第" + i.ToString() + "条素材";
                    worker.ReportProgress(1);
                }
                // Commit comes first, then VACUUM outside the transaction, and the connection is
                // closed last.
                MyDB.ExecuteQuery("commit;");
                MyDB.VACUUM();
                MyDB.CloseConnection();
                strStatus = strStatus + "\r\n" +"素材恢复成功";
                // Code 2 is sent only after the commit, so success means all elements were
                // inserted.
                worker.ReportProgress(2);
            }
            catch (Exception)
            {
                // Any failing step lands here, including the delete, the file read, parsing or an
                // insert.
                if (MyDB != null) MyDB.CloseConnection();
                strStatus = strStatus + "\r\n" + "恢复备份失败，请稍后再试！";
                worker.ReportProgress(3);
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
            // ProgressPercentage carries the status code 1, 2 or 3, not a percentage.
            int iStatus = args.ProgressPercentage;
            TbStatus.Text = strStatus;
            BtnStart.IsEnabled = false;
            if (iStatus == 2)
            {
                BtnStart.IsEnabled = false;
                BtnStart.Visibility = Visibility.Collapsed;
                BtnClose.Visibility = Visibility.Visible;
                BtnClose.IsEnabled = true;

                MessageTipsUtil.Show("恢复备份成功", 1000, false);
                
            }
            else if (iStatus == 3)
            {
                // tbTitle and BtnSelect stay disabled, so a retry restores the same file, while
                // RbInsert is read again on the next click.
                BtnStart.IsEnabled = true;
                BtnStart.Visibility = Visibility.Visible;
                BtnClose.Visibility = Visibility.Collapsed;
                MessageTipsUtil.Show("恢复备份失败", 1000, false);
            }

        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, and its Value is copied here so the worker never
            // touches the radio button.
            boolInsert = RbInsert.IsChecked.Value;
            BgWorker_Upload.RunWorkerAsync();
            tbTitle.IsEnabled = false;
            BtnSelect.IsEnabled = false;

        }

        private void TbTitle_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (tbTitle.Text.Length > 0)
            {
                // Any non-empty text is taken as the file path; whether the file exists is found
                // out only when File.ReadAllText runs on the worker.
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
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.RestoreDirectory = true;//关闭时恢复工作目录，模板和缓存按工作目录查找
            // The filter limits only what the dialog lists; a path typed into tbTitle is not
            // checked against it.
            dialog.Filter = "(素材备份)*.scdb|*.scdb";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Setting Text raises TbTitle_TextChanged, which copies the path to strTitle.
                tbTitle.Text = dialog.FileName;
            }
        }

     
    }
}
