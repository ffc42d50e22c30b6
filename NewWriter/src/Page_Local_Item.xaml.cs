using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data.SQLite;

namespace NewWriter
{
    /// <summary>
    /// Page_Local_Item.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Local_Item : Page
    {
        /// <summary>
        /// Lists saved snippets of the sort CommonConfig.SortName[0] that contain every keyword.
        /// The search runs on this worker and the grid is filled on the UI thread when it
        /// completes. Only the worker started last may fill it.
        /// </summary>
        private BackgroundWorker BgWorker_Local = new BackgroundWorker();
        private List<DgSearchContent> dgSearchContents = new List<DgSearchContent>();
        private String NowSearchWord = "";
        private String strStatus = "";

        private static String STR_ERROR = "搜索异常，请下载正版程序！！！";

        private MainWindow _parentWin;
        public MainWindow ParentWindow { get { return _parentWin; } set { _parentWin = value; } }

        public Page_Local_Item()
        {
            InitializeComponent();

            //初始化BgWorker_Local
            BgWorker_Local.WorkerReportsProgress = false;
            BgWorker_Local.WorkerSupportsCancellation = true;
            BgWorker_Local.DoWork += new DoWorkEventHandler(DoWork_Handler_Local);
            BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Local);
        }

        //刷新页面
        public void RefreshContent(String strSearch)
        {
            // A null keyword becomes empty, so no LIKE terms are added below and the newest rows
            // of the sort are listed.
            NowSearchWord = strSearch ?? "";
            // The query only runs when the main window has flagged local data as changed.
            // Otherwise the grid keeps its last results, though the keyword is still remembered.
            if (_parentWin.IsChangShi_Changed_Local)
            {
                // RunWorkerAsync throws InvalidOperationException on a busy worker, so a fresh
                // worker is wired up with the same handlers. The replaced worker still completes,
                // but its completed handler drops its result.
                if (BgWorker_Local.IsBusy)
                {
                    BgWorker_Local = null;
                    BgWorker_Local = new BackgroundWorker();
                    //初始化BgWorker_Local
                    BgWorker_Local.WorkerReportsProgress = false;
                    BgWorker_Local.WorkerSupportsCancellation = true;
                    BgWorker_Local.DoWork += new DoWorkEventHandler(DoWork_Handler_Local);
                    BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Local);
                }
                LabelStatus.Content = "搜索中……";
                // The keyword is handed over now, so a later RefreshContent cannot change this
                // search.
                BgWorker_Local.RunWorkerAsync(NowSearchWord);
            }
        }

        private void DoWork_Handler_Local(object sender, DoWorkEventArgs args)
        {
            try
            {
                // The results are built in a new list on the worker thread and handed back through
                // args.Result. The list bound to the grid is only replaced in the completion
                // handler.
                args.Result = getSearchResultList(CommonConfig.SortName[0], (String)args.Argument);

            }
            catch (Exception)
            {
                // A failed search hands back no list, so the completion handler shows STR_ERROR.
                args.Result = null;
                return;

            }
        }

        private List<DgSearchContent> getSearchResultList(String strSort, String strSearch)
        {
            List<DgSearchContent> list = new List<DgSearchContent>();
            SQLiteHelper sql = new SQLiteHelper();
            // Single quotes are doubled to stay inside the SQL string literal, for example O'Neil
            // becomes O''Neil.
            String strQuery = "SELECT  sc_id,content FROM wr_sucai_local where sort_name='" + strSort.Replace("'", "''") + "' ";
            // ASCII and full-width commas, spaces and periods all split the keywords. Each
            // non-empty piece must appear (AND), so "会议，纪要" adds two LIKE terms. Adjacent
            // separators give empty pieces, which are skipped.
            char[] charSplit = { ',', '，', ' ', '　', '.', '。' };
            String[] strSplits = strSearch.Split(charSplit);
            foreach (String item in strSplits)
            {
                if (item.Length > 0)
                {
                    strQuery += "  and content like '%" + item.Replace("'", "''") + "%' ";
                }
            }
            // Newest rows (highest sc_id) come first, capped at MAX_LOCAL.
            strQuery += " order by sc_id desc limit " + CommonConfig.MAX_LOCAL.ToString();
            SQLiteDataReader dr = sql.ExecuteQuery(strQuery);
            int nSearchId = 0;
            while (dr.Read())
            {
                nSearchId++;
                DgSearchContent item = new DgSearchContent();
                // Id is a 1-based display row number, not the database key. Sc_Id keeps the key
                // for deletion.
                item.Id = nSearchId;
                item.Sc_Id = int.Parse(dr["sc_id"].ToString());
                item.Content = dr["content"].ToString();
                item.Tag = strSort;
                list.Add(item);
            }
            sql.CloseConnection();
            return list;
        }

        private String getShowStatus(List<DgSearchContent> listResult)
        {
            String strShow = "共搜到" + listResult.Count.ToString();
            // Reaching the cap means more matches may exist. With a cap of 100 and 100 rows this
            // shows "共搜到100+条结果".
            if (listResult.Count >= CommonConfig.MAX_LOCAL)
            {
                strShow += "+条结果";
            }
            else
            {
                strShow += "条结果";
            }
            return strShow;
        }

        private void RunWorkerCompleted_Handler_Local(object sender, RunWorkerCompletedEventArgs args)
        {
            // A worker replaced by a later RefreshContent must not overwrite the newer results.
            if (sender != BgWorker_Local)
            {
                return;
            }
            // A failed search leaves the grid and the changed flag as they were, so the next
            // RefreshContent searches again.
            if (args.Result == null)
            {
                LabelStatus.Content = STR_ERROR;
                return;
            }
            dgSearchContents = (List<DgSearchContent>)args.Result;
            strStatus = getShowStatus(dgSearchContents);
            //设置列表
            dgGrid.ItemsSource = null;
            dgGrid.ItemsSource = dgSearchContents;
            // Clearing the flag stops the next RefreshContent from re-querying until data changes
            // again.
            _parentWin.IsChangShi_Changed_Local = false;
            //设置状态栏显示
            LabelStatus.Content = strStatus;

        }

        private void MenuItem_Click_Copy(object sender, RoutedEventArgs e)
        {
            object item = dgGrid.SelectedItem;
            // With no row selected there is nothing to copy.
            if (item == null)
            {
                return;
            }
            String strText = ((TextBlock)dgGrid.Columns[1].GetCellContent(item)).Text;

            System.Windows.Clipboard.SetDataObject(strText);
        }

        private void DataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Marking the routed event handled keeps selection changes in the grid from bubbling
            // to enclosing selectors.
            e.Handled = true;
        }

        private void MenuItem_Click_Delete(object sender, RoutedEventArgs e)
        {
            object item = dgGrid.SelectedItem;
            // With no row selected there is nothing to delete.
            if (item == null)
            {
                return;
            }
            // The grid shows only the display Id, so it is mapped back to sc_id through the result
            // list. If no row matches, sc_id stays 0.
            String strId = ((TextBlock)dgGrid.Columns[0].GetCellContent(item)).Text;

            int sc_id = 0;
            foreach (var item2 in dgSearchContents)
            {
                if (item2.Id.Equals(int.Parse(strId)))
                {
                    sc_id = item2.Sc_Id;
                }
            }

            SQLiteHelper sql = new SQLiteHelper();
            sql.DeleteValuesAND("wr_sucai_local", new string[] { "sc_id" }, new string[] { sc_id.ToString() }, new String[] { "=" });
            sql.CloseConnection();

            // Every local page is marked stale, so each re-queries on its next refresh.
            _parentWin.IsAll_Changed_Local = true;
            _parentWin.IsChangShi_Changed_Local = true;
            _parentWin.IsTiGang_Changed_Local = true;
            _parentWin.IsCiYu_Changed_Local = true;
            _parentWin.IsJingJu_Changed_Local = true;
            _parentWin.IsJingDian_Changed_Local = true;
            _parentWin.IsFanWen_Changed_Local = true;

            // The flag was just set, so this re-runs the current search without the deleted row.
            RefreshContent(NowSearchWord);
        }
    }
}
