/*
 * Restores essays into wr_fanwen_local from a .fwdb backup. Picking a file fills tbTitle, and its
 * TextChanged handler copies the path into strTitle; BtnStart_Click then reads the merge or
 * overwrite choice and starts BgWorker_Upload. DoWork_Handler_Upload runs off the UI thread,
 * writes its text into strStatus and reports codes that ProgressChanged_Handler_Upload turns into
 * UI changes: 1 for progress, 2 for success, 3 for failure. On close, a non-zero intInsert makes
 * the parent window refresh.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;


namespace NewWriter
{
    /// <summary>
    /// Fm_BF_FW_FromLocal.xaml 的交互逻辑
    /// </summary>
    public partial class Fm_BF_FW_FromLocal : Window
    {
        /// <summary>
        /// Set by the opener through ParentWindow; if it is left null, closing the window refreshes
        /// nothing.
        /// </summary>
        private MainWindow _parentWin;
        public MainWindow ParentWindow
        {
            get { return _parentWin; }
            set { _parentWin = value; }
        }

        BackgroundWorker BgWorker_Upload = new BackgroundWorker();
        private string strTitle;
        private string strStatus = "";
        /// <summary>
        /// True merges the backup into the existing rows and false deletes every row first; the
        /// value is copied from RbInsert when the run starts.
        /// </summary>
        bool boolInsert = true;
        /// <summary>
        /// Set only after the commit, so a failed restore leaves it at 0 and triggers no refresh.
        /// </summary>
        private int intInsert = 0;
        public Fm_BF_FW_FromLocal()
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

            try
            {
                strStatus = boolInsert ? "合并范文库" : "覆盖范文库";
                strStatus = strStatus + "开始读取范文……";
                worker.ReportProgress(1);
                //备份文件每行一篇范文：GZip压缩的FanWenItem的JSON
                List<FanWenItem> listItem = new List<FanWenItem>();
                // The whole file is parsed before the database is opened, so a bad line throws
                // into the catch with the table untouched. Lines are read in the system ANSI code
                // page (Encoding.Default).
                foreach (string strLine in File.ReadAllLines(strTitle, Encoding.Default))
                {
                    listItem.Add(JsonConvert.DeserializeObject<FanWenItem>(ZipHelper.GZipDecompressString(strLine)));
                }
                strStatus = strStatus + "\r\n" + "开始恢复范文，共" + listItem.Count.ToString() + "篇";
                worker.ReportProgress(1);

                SQLiteHelper MyDB = new SQLiteHelper();
                // The optional delete and all inserts run between begin; and commit;, so the new
                // rows are written as one transaction.
                MyDB.ExecuteQuery("begin;"); //写入数据库
                if (!boolInsert)//覆盖范文库
                {
                    MyDB.ExecuteQuery("delete  FROM wr_fanwen_local  ");
                }
                for (int i = 0; i < listItem.Count; i++)
                {
                    FanWenItem item = listItem[i];
                    // content_rtf, md5, creater_id and create_time are copied exactly as stored in
                    // the backup, with no recompressing or rehashing.
                    MyDB.InsertValues_WithC("wr_fanwen_local", "title,content,content_rtf,md5,creater_id,create_time",
                            new string[] { item.Title, item.Content, item.ContentRtf, item.Md5, item.CreaterId.ToString(), item.Createtime });
                    // The status is rebuilt for each row instead of appended to, so it stays three
                    // lines long; the 合并/覆盖 prefix is not kept.
                    strStatus = "开始读取范文……";
                    strStatus = strStatus + "\r\n" + "开始恢复范文，共" + listItem.Count.ToString() + "篇";
                    strStatus = strStatus + "\r\n" + "正在插入第" + (i + 1).ToString() + "篇-" + item.Title;
                    worker.ReportProgress(1);
                }
                MyDB.ExecuteQuery("commit;");
                intInsert = listItem.Count;
                // SQLite does not allow VACUUM inside a transaction, so it comes after the commit.
                MyDB.VACUUM();
                MyDB.CloseConnection();
                strStatus = strStatus + "\r\n" + "范文恢复成功";
                worker.ReportProgress(2);
            }
            catch (Exception)
            {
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
            // ProgressPercentage carries a status code here, not a percentage.
            int iStatus = args.ProgressPercentage;
            TbStatus.Text = strStatus;
            // Every report disables BtnStart, so it stays locked during the run; only code 3
            // enables it again.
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
                // After a failure BtnStart comes back, but tbTitle and BtnSelect stay disabled, so
                // a retry uses the same file.
                BtnStart.IsEnabled = true;
                BtnStart.Visibility = Visibility.Visible;
                BtnClose.Visibility = Visibility.Collapsed;
                MessageTipsUtil.Show("恢复备份失败", 1000, false);
            }

        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            // Read on the UI thread before the worker starts, because the worker reads boolInsert.
            boolInsert = RbInsert.IsChecked.Value;
            BgWorker_Upload.RunWorkerAsync();
            tbTitle.IsEnabled = false;
            BtnSelect.IsEnabled = false;

        }

        private void TbTitle_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Any non-empty text is taken as the path; a missing or wrong file shows up only as a
            // failure in the worker.
            if (tbTitle.Text.Length > 0)
            {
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
            dialog.Filter = "(范文备份)*.fwdb|*.fwdb";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbTitle.Text = dialog.FileName;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Only a committed restore marks the local essays as changed and asks the parent to
            // refresh.
            if (this._parentWin != null && this.intInsert > 0)
            {
                _parentWin.IsFanWen_Changed_Local = true;
                _parentWin.refreshContentPanel();
            }
        }
    }
}
