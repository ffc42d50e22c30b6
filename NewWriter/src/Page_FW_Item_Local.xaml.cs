/*
 * Lists the user's locally saved items. On selection, a background worker reads the row's
 * gzip-compressed RTF from the wr_fanwen_local SQLite table and loads it into the editor. Delete
 * removes the selected row on a second worker and then asks the page two levels up to refresh.
 * Both workers act on longFwId, which the selection sets and which each worker receives as its
 * argument. strStatus carries the error text from the workers to the completed handlers' catch
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data.SQLite;
using System.ComponentModel;
using System.Windows.Markup;

namespace NewWriter
{
    /// <summary>
    /// Page_FW_Item_Local.xaml 的交互逻辑
    /// </summary>
    public partial class Page_FW_Item_Local : Page
    {
        public Page_FW_Item_Local()
        {
            InitializeComponent();

            BgWorker_Bind.WorkerReportsProgress = false;
            BgWorker_Bind.WorkerSupportsCancellation = true;
            BgWorker_Bind.DoWork += new DoWorkEventHandler(DoWork_Handler_Bind);
            BgWorker_Bind.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Bind);


            BgWorker_Delete.WorkerReportsProgress = false;
            BgWorker_Delete.WorkerSupportsCancellation = true;
            BgWorker_Delete.DoWork += new DoWorkEventHandler(DoWork_Handler_Delete);
            BgWorker_Delete.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Delete);
        }

        /// <summary>
        /// Must be set before a delete completes, because the delete handler goes through
        /// _parentWin.ParentWindow.
        /// </summary>
        private Page_FanWen _parentWin; 	//定义父窗体变量 


        //定义公共属性ParentWindow用于从主窗体更改 _parentWin 
        public Page_FanWen ParentWindow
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

        //异步
        private BackgroundWorker BgWorker_Bind = new BackgroundWorker();
        private BackgroundWorker BgWorker_Delete = new BackgroundWorker();

        /// <summary>
        /// Id of the selected row. BtnDelete_Click passes it to the delete worker, so a delete acts
        /// on the item selected last.
        /// </summary>
        private long longFwId;

        private string strContentRtf = "";

        //异步线程函数                    ===============  异步执行线程绑定范文内容 开始 ===============             
        private void DoWork_Handler_Bind(object sender, DoWorkEventArgs args)
        {
            // The id comes from the argument, not the field, so a worker keeps the id it was
            // started with even after a later selection changes longFwId.
            long longFwId = (long)args.Argument;
            SQLiteHelper sh = null;
            try
            {
                sh = new SQLiteHelper();
                // The id is a long, so for id 7 the query ends in fw_id=7.
                string strSql = "SELECT  content_rtf FROM wr_fanwen_local where fw_id=" + longFwId.ToString();
                SQLiteDataReader reader = sh.ExecuteQuery(strSql);
                // Only the first matching row is read.
                if (reader.Read())
                {
                    // This local hides the field. The content goes back in args.Result only after
                    // decompression succeeds; with no matching row or a failed read the result
                    // stays null and the completed handler shows the error.
                    string strContentRtf = reader["content_rtf"].ToString();
                    strContentRtf = ZipHelper.GZipDecompressString(strContentRtf);
                    args.Result = strContentRtf;
                }
                // Reached only when the query and the decompression succeed. On an exception, the
                // catch closes the connection instead.
                sh.CloseConnection();
            }
            catch (Exception ex)
            {
                if (sh != null) sh.CloseConnection();
                // Written on the worker thread and read by the completed handler's catch.
                strStatus = STR_ERROR;
            }
        }

        //异步线程完成                    ===============  异步执行线程绑定范文内容 开始 ===============         
        private void RunWorkerCompleted_Handler_Bind(object sender, RunWorkerCompletedEventArgs args)
        {
            // A worker replaced by a newer selection leaves the editor to that selection's worker.
            if (sender != BgWorker_Bind) return;
            try
            {
                // The editor, including the loading text, is cleared before the result is checked,
                // so a failed load leaves it empty.
                RtbContent.Document.Blocks.Clear();
                if (args.Result == null)
                {
                    MessageTipsUtil.Show(STR_ERROR, 1000, false);
                    return;
                }
                strContentRtf = (string)args.Result;
                RtfUtil.LoadRtf_FromString(this.RtbContent, strContentRtf);
                RtbContent.ScrollToHome();
                // Delete becomes available only after a row has loaded.
                BtnDelete.IsEnabled = true;
            }
            catch (Exception ex)
            {
                MessageTipsUtil.Show(strStatus, 1000, false);
            }

        }

        //异步线程函数                    ===============  异步执行线程删除本地范文 开始 ===============             
        private void DoWork_Handler_Delete(object sender, DoWorkEventArgs args)
        {
            // args.Result is set only when no exception was thrown. It says nothing about how many
            // rows were removed.
            long longFwId = (long)args.Argument;
            SQLiteHelper sh = null;
            try
            {
                sh = new SQLiteHelper();
                string strSql = "delete from wr_fanwen_local where fw_id=" + longFwId.ToString();
                sh.ExecuteQuery(strSql);
                sh.CloseConnection();
                // Set only after the delete returns; a failed delete leaves it null.
                args.Result = true;
            }
            catch (Exception ex)
            {
                if (sh != null) sh.CloseConnection();
                strStatus = STR_ERROR;
            }
        }

        //异步线程完成                    ===============  异步执行线程删除本地范文 开始 ===============         
        private void RunWorkerCompleted_Handler_Delete(object sender, RunWorkerCompletedEventArgs args)
        {
            try
            {
                // This handler has no sender check, so a replaced delete worker's completion also
                // shows its message and refreshes.
                if (args.Result == null)
                {
                    MessageTipsUtil.Show("删除失败", 1000, false);
                    return;
                }
                MessageTipsUtil.Show("删除成功", 1000, false);
                // After a successful delete, the editor is emptied and BtnDelete stays disabled
                // until another row loads.
                RtbContent.Document.Blocks.Clear();
                // If _parentWin or its ParentWindow is null, the catch shows strStatus instead.
                _parentWin.ParentWindow.IsFanWen_Changed_Local = true;
                _parentWin.ParentWindow.refreshContentPanel();
            }
            catch (Exception ex)
            {
                MessageTipsUtil.Show(strStatus, 1000, false);
            }
        }

        private List<FanWenListItem> _fanWenLists = new List<FanWenListItem>();

        private string strStatus = "";  //搜索状态

        private static string STR_ERROR = "加载错误,请稍后再试";

        //绑定范文列表
        public void BindListView(List<FanWenListItem> fanWenLists)
        {
            // Copies the items and sets the status as the online list does: a plus sign at
            // CommonConfig.MAX_LOCAL or more, and a single item with FwId 0 taken as no result. A
            // null argument throws outside any catch.
            this._fanWenLists.Clear();
            FanWenListItem finalFanWenListItem = new FanWenListItem();
            foreach (FanWenListItem l in fanWenLists)
            {
                this._fanWenLists.Add(l);
                finalFanWenListItem = l;
            }

            strStatus = "共找到" + this._fanWenLists.Count.ToString() + "条结果";
            if (this._fanWenLists.Count >= CommonConfig.MAX_LOCAL)
            {
                strStatus = "共找到" + this._fanWenLists.Count.ToString() + "+条结果"; ;
            }
            if (this._fanWenLists.Count > 0)
            {
                if (this._fanWenLists.Count == 1 && finalFanWenListItem.FwId == 0)
                {
                    strStatus = "没有搜索到结果";
                    this._fanWenLists.Clear();
                }
            }
            else
            {
                strStatus = "没有搜索到结果";
                this._fanWenLists.Clear();
            }

            BindStatus(strStatus);
            // Reset to null first, because the plain List raises no change events for the
            // ListView.
            lvFanWen.ItemsSource = null;
            lvFanWen.ItemsSource = this._fanWenLists;
            //清空范文内容
            try
            {
                RtbContent.Document.Blocks.Clear();
                // Delete stays off until a row loads.
                BtnDelete.IsEnabled = false;
                svLeft.ScrollToHome();
            }
            catch (Exception ex)
            {
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Re-raises the wheel event on svLeft so it scrolls there. The incoming event is not
            // marked handled.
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

        //结果列表 点击一行
        private void lvFanWen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deleting stays off until the new row's content arrives.
            BtnDelete.IsEnabled = false;
            try
            {

                // SelectedIndex is -1 after the list is rebound or the selection is cleared, so
                // there is nothing to load.
                if (lvFanWen.SelectedIndex < 0) return;
                int selectedIndex = lvFanWen.SelectedIndex;

                List<FanWenListItem> selectedFanWenLists = _fanWenLists.GetRange(selectedIndex, 1);
                FanWenListItem fanWenLists = new FanWenListItem();
                foreach (FanWenListItem l in selectedFanWenLists)
                {
                    fanWenLists = l;
                }
                longFwId = fanWenLists.FwId;
                TbTitle.Text = fanWenLists.Title;

                //绑定范文内容到文本框     ===============  异步执行线程绑定范文内容 开始 ===============
                //先插入一个 正在加载
                Run runLoad = new Run("加载中……");
                Paragraph pLoad = new Paragraph();
                pLoad.Inlines.Add(runLoad);
                RtbContent.Document.Blocks.Add(pLoad);

                // Only a busy worker is replaced, because RunWorkerAsync throws on a busy one. The
                // old worker gets no CancelAsync and finishes its query, but the sender check
                // drops its result.
                if (BgWorker_Bind.IsBusy)
                {
                    BgWorker_Bind = null;
                    BgWorker_Bind = new BackgroundWorker();
                    BgWorker_Bind.WorkerReportsProgress = true;
                    BgWorker_Bind.WorkerSupportsCancellation = true;
                    BgWorker_Bind.DoWork += new DoWorkEventHandler(DoWork_Handler_Bind);
                    BgWorker_Bind.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Bind);
                }
                //启动异步线程，开始执行
                BgWorker_Bind.RunWorkerAsync(longFwId);

            }
            catch (Exception ex)
            {
            }
        }

        //删除范文
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BtnDelete.IsEnabled = false;
                // A busy delete worker is replaced, not reused. The earlier delete still runs, and
                // its completion still shows a message.
                if (BgWorker_Delete.IsBusy)
                {
                    BgWorker_Delete = null;
                    BgWorker_Delete = new BackgroundWorker();
                    BgWorker_Delete.WorkerReportsProgress = true;
                    BgWorker_Delete.WorkerSupportsCancellation = true;
                    BgWorker_Delete.DoWork += new DoWorkEventHandler(DoWork_Handler_Delete);
                    BgWorker_Delete.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Delete);
                }
                //启动异步线程，开始执行
                BgWorker_Delete.RunWorkerAsync(longFwId);
            }
            catch (Exception ex)
            {
                // Reached when starting the worker throws. The button then stays disabled.
                MessageTipsUtil.Show("删除失败", 1000, false);
            }
        }



    }
}
