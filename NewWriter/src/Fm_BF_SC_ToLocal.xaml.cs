/*
 * Exports every row of the local wr_sucai_local table to a file in a folder the user chooses. The
 * user picks or types a folder, which TbTitle_TextChanged copies into strTitle before enabling the
 * start button, and BtnStart_Click then runs BgWorker_Upload. Its work handler reads all rows into
 * SucaiItem objects, serializes them to JSON, gzip-compresses and DES-encrypts the text through
 * helpers, and writes it to a .scdb file. The worker writes strStatus and signals through
 * ReportProgress codes 1, 2 and 3, which the UI handler reads as progress, success and failure.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using System.Web;
using System.IO;
using Newtonsoft.Json;
using System.Web.Security;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Threading;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Windows.Controls.Primitives;
using System.Security.Cryptography;

namespace NewWriter
{
    /// <summary>
    /// Interaction logic for Fm_BF_SC_ToLocal.xaml
    /// </summary>
    public partial class Fm_BF_SC_ToLocal : Window
    {
        /// <summary>
        /// Holds the destination folder path copied from tbTitle; it keeps its last non-empty value
        /// when the box is cleared.
        /// </summary>
        string strTitle;
        /// <summary>
        /// Reset at the start of each run and then appended to with line breaks, so the status box
        /// shows the whole sequence of steps.
        /// </summary>
        string strStatus = "";
        private BackgroundWorker BgWorker_Upload = new BackgroundWorker();

        public Fm_BF_SC_ToLocal()
        {
            InitializeComponent();
            BindBackgroundWork();
        }

        private void BindBackgroundWork()
        {
            BgWorker_Upload.WorkerReportsProgress = true;
            BgWorker_Upload.WorkerSupportsCancellation = true;
            BgWorker_Upload.DoWork += new DoWorkEventHandler(DoWork_Handler_Upload);
            BgWorker_Upload.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_Upload);
            BgWorker_Upload.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Upload);
        }

        /// <summary>
        /// 执行本地备份
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void DoWork_Handler_Upload(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Stays null until a connection is opened, so the catch closes only a real connection.
            SQLiteHelper conn = null;
            try
            {
                List<SucaiItem> list_sucai = new List<SucaiItem>();//素材列表

                conn = new SQLiteHelper();
                string strSql = "SELECT  sc_id,content,creater_id,create_time,sort_name,total_like  FROM wr_sucai_local  ";

                SQLiteDataReader reader = conn.ExecuteQuery(strSql);
                strStatus = "开始读取素材……";
                worker.ReportProgress(1);

                // int.Parse on sc_id, creater_id and total_like throws if any of these columns is
                // NULL or not numeric, which fails the whole backup through the catch.
                while (reader.Read())
                {
                    SucaiItem item = new SucaiItem();
                    item.Sc_id = int.Parse(reader["sc_id"].ToString());
                    item.Content = reader["content"].ToString();
                    item.Creater_id = int.Parse(reader["creater_id"].ToString());
                    item.Create_time = reader["create_time"].ToString();
                    item.Total_like = int.Parse(reader["total_like"].ToString());
                    item.Sort_name = reader["sort_name"].ToString();

                    list_sucai.Add(item);
                }
                // The connection is closed as soon as all rows are read, before serialization and
                // the file write.
                conn.CloseConnection();
                strStatus += "\r\n素材读取完毕，共有" + list_sucai.Count.ToString()+"条";
                worker.ReportProgress(1);
                                               
                //素材列表序列化
                string strSucaiItems = JsonConvert.SerializeObject(list_sucai);
                                
                //序列化后，压缩传输                
                strSucaiItems = ZipHelper.GZipCompressString(strSucaiItems);
                //压缩后，DES加密传输
                strSucaiItems = CommonConfig.DESEncrypt(strSucaiItems);

                // To read the file back, these steps run in reverse: DES-decrypt, then gunzip,
                // then parse as a JSON array of SucaiItem. ToLongDateString follows the current
                // culture, and slashes are replaced because they cannot appear in file names.
                string strCurrentDateTime = DateTime.Now.ToLongDateString().ToString().Replace("/", "-");
                string strFileName = strTitle + "\\素材备份(" + strCurrentDateTime + ").scdb";

                strStatus += "\r\n开始导出到文件";
                worker.ReportProgress(1);

                // The file name has no time part, so a second export to the same folder on the
                // same day overwrites the first.
                File.WriteAllText(strFileName, strSucaiItems);

                strStatus += "\r\n备份成功";
                worker.ReportProgress(2);

            }
            catch (Exception)
            {
                // Any failure, such as a missing folder or a parse error, appends a failure line
                // and sends code 3, which turns the start button back on.
                if (conn != null) conn.CloseConnection();
                strStatus += "\r\n备份失败，请稍后再试！";
                worker.ReportProgress(3);
            }
        }

        /// <summary>
        /// 处理完毕后处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void RunWorkerCompleted_Handler_Upload(object sender, RunWorkerCompletedEventArgs args)
        {

        }


        /// <summary>
        /// 进度发生改变后的处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ProgressChanged_Handler_Upload(object sender, ProgressChangedEventArgs args)
        {
            int intStatus = args.ProgressPercentage;
            TbStatus.Text = strStatus;
            // Every report disables the start button, so it stays off during the run; only code 3
            // enables it again.
            BtnStart.IsEnabled = false;
            if (intStatus == 2)//备份成功
            {                
                BtnStart.IsEnabled = false;
                BtnStart.Visibility = Visibility.Hidden;
                BtnClose.Visibility = Visibility.Visible;
                BtnClose.IsEnabled = true;
                MessageTipsUtil.Show("备份成功", 1000, false);
            }
            else if (intStatus == 3)//备份失败
            {                
                BtnStart.IsEnabled = true;
                BtnStart.Visibility = Visibility.Visible;
                BtnClose.Visibility = Visibility.Hidden;

                MessageTipsUtil.Show("备份失败", 1000, false);
            }
        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {           
            //开始备份
            BgWorker_Upload.RunWorkerAsync();
            // Locking the folder inputs keeps strTitle fixed while the worker uses it to build the
            // file path.
            tbTitle.IsEnabled = false;
            BtnSelect.IsEnabled = false;
        }
        
        private void TbTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box only disables start and leaves strTitle at its previous value; any text
            // also hides the close button.
            if (tbTitle.Text.Length > 0)
            {
                strTitle = tbTitle.Text;
                BtnStart.IsEnabled = true;
                BtnClose.Visibility = Visibility.Hidden;
            }
            else
            {
                BtnStart.IsEnabled = false;                
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Choosing a folder writes it into tbTitle, which triggers TbTitle_TextChanged to
            // store the path and enable start; cancelling changes nothing.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            if(dialog.ShowDialog()==System.Windows.Forms.DialogResult.OK)
            {
                tbTitle.Text = dialog.SelectedPath;
            }
        }
    }

    public class Sucai_BeiFen
    {
    }

    /// <summary>
    /// Mirrors one wr_sucai_local row. Its property names become the JSON keys, the same keys the
    /// restore in Fm_BF_SC_FromWeb reads (Content, Creater_id, Sort_name, Total_like).
    /// </summary>
    public class SucaiItem
    {
        public int Sc_id { get; set; }
        public string Content { get; set; }
        public int Creater_id { get; set; }
        public string Create_time { get; set; }
        public string Sort_name { get; set; }
        public int Total_like { get; set; }
    }
}
