/*
 * Writes the work list to a text file in a folder the user picks. BtnSelect_Click fills tbTitle,
 * whose TextChanged handler keeps the folder in strTitle. BtnStart_Click starts BgWorker_Upload;
 * its worker calls AppendWorkList for unfinished items and then for finished ones, both newest
 * first by done_time, and saves the text. Status text goes through strStatus with report codes 1,
 * 2 and 3, which ProgressChanged_Handler_Upload shows.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Windows;


namespace NewWriter
{
    /// <summary>
    /// 把工作清单导出为文本文件：先未完成，再已完成，每项标题下接详细内容
    /// </summary>
    public partial class Fm_WorkList_Export : Window
    {
        BackgroundWorker BgWorker_Upload = new BackgroundWorker();
        /// <summary>
        /// Holds the chosen folder, not a file name; the worker adds the file name.
        /// </summary>
        private string strTitle;
        private string strStatus = "";

        public Fm_WorkList_Export()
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

        private void DoWork_Handler_Upload(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                strStatus = "开始导出工作清单……";
                worker.ReportProgress(1);

                StringBuilder sb = new StringBuilder();
                SQLiteHelper MyDB = new SQLiteHelper();
                int intOnDo = AppendWorkList(sb, MyDB, "SELECT  title,content FROM wr_worklist  where is_done=0   order by done_time desc", "未完成工作");
                int intDone = AppendWorkList(sb, MyDB, "SELECT  title,content FROM wr_worklist  where is_done=1   order by done_time desc", "已完成工作");
                MyDB.CloseConnection();

                // ToLongDateString follows the current culture; slashes, which file names cannot
                // hold, become dashes, and other formats pass through unchanged.
                string date = DateTime.Now.ToLongDateString().ToString().Replace("/", "-");
                string strPath = strTitle + "\\工作清单(" + date + ").txt";
                // A second export on the same day overwrites the earlier file of the same name,
                // and Encoding.UTF8 makes WriteAllText start the file with a byte order mark.
                File.WriteAllText(strPath, sb.ToString(), Encoding.UTF8);

                strStatus = strStatus + "\r\n" + "共导出" + intOnDo.ToString() + "项未完成工作，" + intDone.ToString() + "项已完成工作";
                strStatus = strStatus + "\r\n" + "导出完成：" + strPath;
                worker.ReportProgress(2);
            }
            catch (Exception)
            {
                strStatus = strStatus + "\r\n" + "导出失败，请稍后再试！";
                worker.ReportProgress(3);
            }
        }

        /// <summary>
        /// 写入一组工作：组名一行，每项标题一行、详细内容随后，项间空一行。返回项数
        /// </summary>
        private static int AppendWorkList(StringBuilder sb, SQLiteHelper MyDB, string strSQL, string strHead)
        {
            // Items go into sbItems first because the heading carries the count, which is known
            // only after the last row. Two rows, A with content X and B with none, give 未完成工作（2项）,
            // a blank line, then 1、A, X, a blank line, 2、B and a blank line.
            SQLiteDataReader drList = MyDB.ExecuteQuery(strSQL);
            StringBuilder sbItems = new StringBuilder();
            int intCount = 0;
            while (drList.Read())
            {
                intCount++;
                sbItems.Append(intCount.ToString() + "、" + drList["title"].ToString() + "\r\n");
                // TrimEnd drops trailing line breaks so each item ends in exactly one blank line,
                // and empty content adds no line.
                string strContent = drList["content"].ToString().TrimEnd();
                if (strContent.Length > 0)
                {
                    sbItems.Append(strContent + "\r\n");
                }
                sbItems.Append("\r\n");
            }
            // A group with no rows still writes its heading, with （0项）.
            sb.Append(strHead + "（" + intCount.ToString() + "项）\r\n\r\n");
            sb.Append(sbItems.ToString());
            return intCount;
        }

        private void RunWorkerCompleted_Handler_Upload(object sender, RunWorkerCompletedEventArgs args)
        {

        }

        /// <summary>
        /// 状态变化：2 成功，3 失败
        /// </summary>
        private void ProgressChanged_Handler_Upload(object sender, ProgressChangedEventArgs args)
        {
            int iStatus = args.ProgressPercentage;
            TbStatus.Text = strStatus;
            // Every report disables BtnStart. On success it is hidden and BtnClose is shown; on
            // failure the start button, the path box and the folder button come back for another
            // try.
            BtnStart.IsEnabled = false;
            if (iStatus == 2)
            {
                BtnStart.Visibility = Visibility.Collapsed;
                BtnClose.Visibility = Visibility.Visible;
                BtnClose.IsEnabled = true;

                MessageTipsUtil.Show("导出成功", 1000, false);
            }
            else if (iStatus == 3)
            {
                BtnStart.IsEnabled = true;
                BtnStart.Visibility = Visibility.Visible;
                BtnClose.Visibility = Visibility.Collapsed;
                tbTitle.IsEnabled = true;
                BtnSelect.IsEnabled = true;
                MessageTipsUtil.Show("导出失败", 1000, false);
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
                // Any non-empty text is taken as the folder; a missing folder shows up only as a
                // failed write.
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
            // SelectedPath is a folder, and the worker appends the dated file name to it.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbTitle.Text = dialog.SelectedPath;
            }
        }
    }
}
