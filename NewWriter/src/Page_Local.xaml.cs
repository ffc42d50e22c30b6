/*
 * Shows rows of the wr_sucai_local SQLite table in one DataGrid per tab of tabSort, filters them
 * by keyword, and lets the user copy or delete a row. RefreshContent finds the selected tab and
 * starts that tab's BackgroundWorker only when the parent window's changed flag for that tab is
 * set. The DoWork handler builds and runs the query on a pool thread and returns a list; the
 * completed handler binds that list, updates the label and clears the flag. A delete runs on its
 * own worker, then sets all seven changed flags and calls RefreshContent, so the visible tab
 * reloads now and the others reload when next selected. ParentWindow must be set before any
 * refresh, because the flags and tabLeftSort live on the parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace NewWriter
{
    /// <summary>
    /// Page_Local.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Local : Page
    {
        //当前分类
        int NowSortId = 0;
        //当前搜索关键词
        public string NowSearchWord = "";

        //当前分类名称
        string strSortName = "";

        /// <summary>
        /// Set through ParentWindow. It holds the per-tab changed flags and tabLeftSort, which
        /// RefreshContent and the completed handlers read and write. While it is null, those
        /// methods throw, and their empty catches hide the error, so nothing happens.
        /// </summary>
        MainWindow _parentWin;

        int countFlag = 0;

        /// <summary>
        /// Written to a tab's label when its DoWork handler returns no list, which happens only
        /// when the search throws.
        /// </summary>
        static string STR_ERROR = "搜索异常，请下载正版程序！！！";

        /// <summary>
        /// A single worker for deletions. Its handlers are attached in BindBackgroundWorker and
        /// again whenever it is replaced.
        /// </summary>
        BackgroundWorker BgWorker_Delete = new BackgroundWorker();

        /// <summary>
        /// Each tab has a worker paired with a list. The list is the result last bound to that
        /// tab's grid. The delete path searches this list to map a grid row back to its sc_id, so
        /// the list must stay the same instance as the grid's ItemsSource.
        /// </summary>
        BackgroundWorker All_BgWorker_Local = new BackgroundWorker();
        List<Object> All_List_Local = new List<Object>();

        /// <summary>
        /// Replaced with a fresh instance by RefreshContent when a new search starts while this one
        /// is busy. Its completed handler ignores any sender that is no longer this field.
        /// </summary>
        BackgroundWorker ChangShi_BgWorker_Local = new BackgroundWorker();
        List<Object> ChangShi_List_Local = new List<Object>();

        /// <summary>
        /// Worker for tab 2. It follows the same queue, replace and apply rules as the ChangShi
        /// pair above.
        /// </summary>
        BackgroundWorker TiGang_BgWorker_Local = new BackgroundWorker();
        List<Object> TiGang_List_Local = new List<Object>();

        /// <summary>
        /// Worker for tab 3. It follows the same rules as the other tab workers.
        /// </summary>
        BackgroundWorker CiYu_BgWorker_Local = new BackgroundWorker();
        List<Object> CiYu_List_Local = new List<Object>();

        /// <summary>
        /// Worker for tab 4. It follows the same rules as the other tab workers.
        /// </summary>
        BackgroundWorker JingJu_BgWorker_Local = new BackgroundWorker();
        List<Object> JingJu_List_Local = new List<Object>();

        /// <summary>
        /// Worker for tab 5. It follows the same rules as the other tab workers.
        /// </summary>
        BackgroundWorker JingDian_BgWorker_Local = new BackgroundWorker();
        List<Object> JingDian_List_Local = new List<Object>();

        /// <summary>
        /// Worker for tab 6. It is started by RefreshContent case 6.
        /// </summary>
        BackgroundWorker FanWen_BgWorker_Local = new BackgroundWorker();
        List<Object> FanWen_List_Local = new List<Object>();

        public Page_Local()
        {
            // The workers get their handlers once here. The replacements created later in
            // RefreshContent and Common_MenuItem_Click_Delete attach the same handlers themselves.
            InitializeComponent();
            BindBackgroundWorker();
        }

        public void LoadCompleted()
        {
            // An empty keyword splits into no usable terms, so the query adds no LIKE clauses and
            // returns the newest rows up to the limit. The search still runs only if the selected
            // tab's changed flag is set.
            RefreshContent("");
        }

        /// <summary>
        /// The keyword is stored even when no search runs, so a later tab switch reuses it. A tab
        /// whose changed flag is false keeps its current rows and label, even if the keyword
        /// differs from the one its rows were found with.
        /// </summary>
        public void RefreshContent(string strSearch)
        {
            try
            {
                NowSearchWord = strSearch;

                // A SelectedIndex of -1, meaning nothing is selected, is treated as tab 0. The
                // same index selects the sort name, so CommonConfig.SortName must have an entry
                // for every tab index.
                NowSortId = tabSort.SelectedIndex > 0 ? tabSort.SelectedIndex : 0;
                strSortName = CommonConfig.SortName[NowSortId];

                tabSort.SelectedIndex = NowSortId;
                // Each case follows the same pattern. If a worker is still busy, it is asked to
                // cancel and is replaced by a fresh one carrying the same handlers. The old one
                // keeps running its query, but its completed handler sees that sender is no longer
                // the field and drops the result. Then the label shows a searching state and the
                // new worker is queued.
                switch (tabSort.SelectedIndex)
                {
                    case 0:
                        // Without this flag the tab keeps its current rows. The flag is cleared
                        // only after a successful result is applied, and only while the parent's
                        // tabLeftSort index is 0 or less.
                        if (_parentWin.IsAll_Changed_Local)
                        {
                            if (All_BgWorker_Local.IsBusy)
                            {
                                // CancelAsync only sets CancellationPending; the DoWork handler
                                // reads it after the query returns. Starting the same busy worker
                                // again would throw InvalidOperationException, so a new instance
                                // is built instead.
                                All_BgWorker_Local.CancelAsync();
                                All_BgWorker_Local = null;
                                All_BgWorker_Local = new BackgroundWorker();
                                All_BgWorker_Local.WorkerReportsProgress = false;
                                // Cancellation support must be on, or CancelAsync on a later
                                // replacement would throw InvalidOperationException.
                                All_BgWorker_Local.WorkerSupportsCancellation = true;
                                All_BgWorker_Local.DoWork += new DoWorkEventHandler(All_DoWork_Handler_Local);
                                All_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(All_RunWorkerCompleted_Handler_Local);
                            }
                            LabelAll.Content = "搜索中……";
                            // The search runs on a pool thread. The keyword is handed over when
                            // it is queued, so a later search or tab switch cannot change it.
                            All_BgWorker_Local.RunWorkerAsync(NowSearchWord);
                        }
                        break;
                    case 1:
                        // Tabs 1 to 6 pass the sort name and the keyword together as one object
                        // array. Their DoWork handlers read the array in this order: sort name
                        // first, then keyword.
                        if (_parentWin.IsChangShi_Changed_Local)
                        {
                            if (ChangShi_BgWorker_Local.IsBusy)
                            {
                                ChangShi_BgWorker_Local.CancelAsync();
                                ChangShi_BgWorker_Local = null;
                                ChangShi_BgWorker_Local = new BackgroundWorker();
                                ChangShi_BgWorker_Local.WorkerReportsProgress = false;
                                ChangShi_BgWorker_Local.WorkerSupportsCancellation = true;
                                ChangShi_BgWorker_Local.DoWork += new DoWorkEventHandler(ChangShi_DoWork_Handler_Local);
                                ChangShi_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ChangShi_RunWorkerCompleted_Handler_Local);
                            }
                            LabelChangShi.Content = "搜索中……";
                            // The array is built at queue time, so the worker keeps this tab's
                            // sort name even if the tab changes before the query runs.
                            ChangShi_BgWorker_Local.RunWorkerAsync(new object[] { strSortName, NowSearchWord });
                        }
                        break;
                    case 2:
                        if (_parentWin.IsTiGang_Changed_Local)
                        {
                            if (TiGang_BgWorker_Local.IsBusy)
                            {
                                TiGang_BgWorker_Local.CancelAsync();
                                TiGang_BgWorker_Local = null;
                                TiGang_BgWorker_Local = new BackgroundWorker();
                                TiGang_BgWorker_Local.WorkerReportsProgress = false;
                                TiGang_BgWorker_Local.WorkerSupportsCancellation = true;
                                TiGang_BgWorker_Local.DoWork += new DoWorkEventHandler(TiGang_DoWork_Handler_Local);
                                TiGang_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TiGang_RunWorkerCompleted_Handler_Local);
                            }
                            LabelTiGang.Content = "搜索中……";
                            // Same pattern as case 1, using the TiGang worker, grid and label.
                            TiGang_BgWorker_Local.RunWorkerAsync(new object[] { strSortName, NowSearchWord });
                        }
                        break;
                    case 3:
                        if (_parentWin.IsCiYu_Changed_Local)
                        {
                            if (CiYu_BgWorker_Local.IsBusy)
                            {
                                CiYu_BgWorker_Local.CancelAsync();
                                CiYu_BgWorker_Local = null;
                                CiYu_BgWorker_Local = new BackgroundWorker();
                                CiYu_BgWorker_Local.WorkerReportsProgress = false;
                                CiYu_BgWorker_Local.WorkerSupportsCancellation = true;
                                CiYu_BgWorker_Local.DoWork += new DoWorkEventHandler(CiYu_DoWork_Handler_Local);
                                CiYu_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CiYu_RunWorkerCompleted_Handler_Local);
                            }
                            LabelCiYu.Content = "搜索中……";
                            // Same pattern as case 1, using the CiYu worker, grid and label.
                            CiYu_BgWorker_Local.RunWorkerAsync(new object[] { strSortName, NowSearchWord });
                        }
                        break;
                    case 4:
                        if (_parentWin.IsJingJu_Changed_Local)
                        {
                            if (JingJu_BgWorker_Local.IsBusy)
                            {
                                JingJu_BgWorker_Local.CancelAsync();
                                JingJu_BgWorker_Local = null;
                                JingJu_BgWorker_Local = new BackgroundWorker();
                                JingJu_BgWorker_Local.WorkerReportsProgress = false;
                                JingJu_BgWorker_Local.WorkerSupportsCancellation = true;
                                JingJu_BgWorker_Local.DoWork += new DoWorkEventHandler(JingJu_DoWork_Handler_Local);
                                JingJu_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(JingJu_RunWorkerCompleted_Handler_Local);
                            }
                            LabelJingJu.Content = "搜索中……";
                            // Same pattern as case 1, using the JingJu worker, grid and label.
                            JingJu_BgWorker_Local.RunWorkerAsync(new object[] { strSortName, NowSearchWord });
                        }
                        break;
                    case 5:
                        if (_parentWin.IsJingDian_Changed_Local)
                        {
                            if (JingDian_BgWorker_Local.IsBusy)
                            {
                                JingDian_BgWorker_Local.CancelAsync();
                                JingDian_BgWorker_Local = null;
                                JingDian_BgWorker_Local = new BackgroundWorker();
                                JingDian_BgWorker_Local.WorkerReportsProgress = false;
                                JingDian_BgWorker_Local.WorkerSupportsCancellation = true;
                                JingDian_BgWorker_Local.DoWork += new DoWorkEventHandler(JingDian_DoWork_Handler_Local);
                                JingDian_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(JingDian_RunWorkerCompleted_Handler_Local);
                            }
                            LabelJingDian.Content = "搜索中……";
                            // Same pattern as case 1, using the JingDian worker, grid and label.
                            JingDian_BgWorker_Local.RunWorkerAsync(new object[] { strSortName, NowSearchWord });
                        }
                        break;
                    case 6:
                        if (_parentWin.IsFanWen_Changed_Local)
                        {
                            if (FanWen_BgWorker_Local.IsBusy)
                            {
                                FanWen_BgWorker_Local.CancelAsync();
                                FanWen_BgWorker_Local = null;
                                FanWen_BgWorker_Local = new BackgroundWorker();
                                FanWen_BgWorker_Local.WorkerReportsProgress = false;
                                FanWen_BgWorker_Local.WorkerSupportsCancellation = true;
                                FanWen_BgWorker_Local.DoWork += new DoWorkEventHandler(FanWen_DoWork_Handler_Local);
                                FanWen_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FanWen_RunWorkerCompleted_Handler_Local);
                            }
                            LabelFanWen.Content = "搜索中……";
                            // Same pattern as case 1, using the FanWen worker, grid and label.
                            FanWen_BgWorker_Local.RunWorkerAsync(new object[] { strSortName, NowSearchWord });
                        }
                        break;
                    // Indexes above 6 start no search.
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }

        }




        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event. Marking it handled stops a grid's row
            // selection from reaching a Selector handler higher in the tree, such as the one
            // attached to a tab control.
            e.Handled = true;
        }

        private void TabSort__SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reuses the last keyword. Switching to a tab whose changed flag is false leaves its
            // rows as they were.
            RefreshContent(NowSearchWord);
        }

        public MainWindow ParentWindow
        {
            get { return _parentWin; }
            // Must be assigned before LoadCompleted or any refresh.
            set { _parentWin = value; }
        }

        /// <summary>
        /// 绑定BackgroundWorker
        /// </summary>
        private void BindBackgroundWorker()
        {
            // Progress reporting is off because no handler calls ReportProgress. Cancellation is
            // on so that CancelAsync can be called without throwing.
            BgWorker_Delete.WorkerReportsProgress = false;
            BgWorker_Delete.WorkerSupportsCancellation = true;
            BgWorker_Delete.DoWork += new DoWorkEventHandler(DoWork_Handler_Delete);
            BgWorker_Delete.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Delete);

            // The tab workers are configured the same way as the ones RefreshContent builds as
            // replacements. Both places must be kept in step.
            All_BgWorker_Local.WorkerReportsProgress = false;
            All_BgWorker_Local.WorkerSupportsCancellation = true;
            All_BgWorker_Local.DoWork += new DoWorkEventHandler(All_DoWork_Handler_Local);
            All_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(All_RunWorkerCompleted_Handler_Local);

            ChangShi_BgWorker_Local.WorkerReportsProgress = false;
            ChangShi_BgWorker_Local.WorkerSupportsCancellation = true;
            ChangShi_BgWorker_Local.DoWork += new DoWorkEventHandler(ChangShi_DoWork_Handler_Local);
            ChangShi_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ChangShi_RunWorkerCompleted_Handler_Local);

            TiGang_BgWorker_Local.WorkerReportsProgress = false;
            TiGang_BgWorker_Local.WorkerSupportsCancellation = true;
            TiGang_BgWorker_Local.DoWork += new DoWorkEventHandler(TiGang_DoWork_Handler_Local);
            TiGang_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TiGang_RunWorkerCompleted_Handler_Local);

            CiYu_BgWorker_Local.WorkerReportsProgress = false;
            CiYu_BgWorker_Local.WorkerSupportsCancellation = true;
            CiYu_BgWorker_Local.DoWork += new DoWorkEventHandler(CiYu_DoWork_Handler_Local);
            CiYu_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CiYu_RunWorkerCompleted_Handler_Local);

            JingJu_BgWorker_Local.WorkerReportsProgress = false;
            JingJu_BgWorker_Local.WorkerSupportsCancellation = true;
            JingJu_BgWorker_Local.DoWork += new DoWorkEventHandler(JingJu_DoWork_Handler_Local);
            JingJu_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(JingJu_RunWorkerCompleted_Handler_Local);

            JingDian_BgWorker_Local.WorkerReportsProgress = false;
            JingDian_BgWorker_Local.WorkerSupportsCancellation = true;
            JingDian_BgWorker_Local.DoWork += new DoWorkEventHandler(JingDian_DoWork_Handler_Local);
            JingDian_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(JingDian_RunWorkerCompleted_Handler_Local);

            FanWen_BgWorker_Local.WorkerReportsProgress = false;
            FanWen_BgWorker_Local.WorkerSupportsCancellation = true;
            FanWen_BgWorker_Local.DoWork += new DoWorkEventHandler(FanWen_DoWork_Handler_Local);
            FanWen_BgWorker_Local.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FanWen_RunWorkerCompleted_Handler_Local);
        }

        /// <summary>
        /// Runs on a pool thread and must not touch UI elements or the list bound to the grid. The
        /// new list goes back through args.Result, which the completed handler applies on the UI
        /// thread.
        /// </summary>
        private void All_DoWork_Handler_Local(Object sender, DoWorkEventArgs args)
        {
            try
            {
                // Incremented on a pool thread.
                countFlag++;
                // The keyword arrives as args.Argument, so this handler never reads NowSearchWord,
                // which can change on the UI thread.
                args.Result = getSearchResultList_All((string)args.Argument);

                //判断作业是否被取消  
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    args.Cancel = true;
                }
            }
            catch (Exception)
            {
                // On any search failure no list is handed back, so the label shows STR_ERROR and
                // the grid keeps its rows.
                args.Result = null;
            }
        }

        /// <summary>
        /// Returns up to CommonConfig.MAX_LOCAL rows from every sort, newest sc_id first. Each item
        /// gets a 1-based Id in result order, and the delete path relies on that Id. An empty list
        /// means no match. Any database error propagates to the caller.
        /// </summary>
        private List<Object> getSearchResultList_All(string strSearch)
        {
            List<Object> listResult = new List<Object>();

            // A new helper is created per call, because this runs on a pool thread and may overlap
            // with other workers. Its connection is closed after the rows are read.
            SQLiteHelper _helper = new SQLiteHelper();
            #region 构造SQLite查询
            // The always-true condition gives the query a WHERE clause, so every keyword term can
            // be appended with "and".
            string sql = @"SELECT  sc_id,content FROM wr_sucai_local where sc_id>0  ";

            // Terms are split on ASCII and full-width commas, spaces and periods. For example, "雨,
            // 春" splits into "雨", "" and "春". The empty piece is skipped, so two LIKE clauses are
            // added, and a row must contain both terms.
            char[] Mychar = { ',', '，', ' ', '　', '.', '。' };
            String[] arrSearch = strSearch.Split(Mychar);
            foreach (String strTemp in arrSearch)
            {
                if (strTemp.Length > 0)
                {
                    // Single quotes are doubled, so a term such as a'b becomes a''b inside the
                    // string literal. The wildcards make the match a substring match anywhere in
                    // content.
                    sql += "  and content like '%" + strTemp.Replace("'", "''") + "%' ";
                }
            }
            // Sorting by sc_id descending before the limit means that when more rows match, the
            // ones with the highest ids are kept.
            sql += " order by sc_id desc limit " + CommonConfig.MAX_LOCAL.ToString();

            // The using block disposes the reader on both return and exception.
            using (var reader = _helper.ExecuteQuery(sql))
            {
                // Ids restart at 1 for every query. Within one list they are unique, and they
                // match the row order the grid receives.
                int intId = 0;
                while (reader.Read())
                {
                    intId++;
                    DgSearchContent obj = new DgSearchContent();

                    obj.Id = intId;
                    // Parsed from text, so a sc_id that does not parse as an int throws. The catch
                    // in the DoWork handler then turns this into a null result.
                    obj.Sc_Id = int.Parse(reader["sc_id"].ToString());
                    obj.Content = reader["content"].ToString();
                    // In the combined list, Tag holds the sc_id as text. The per-sort query stores
                    // the sort name there instead.
                    obj.Tag = reader["sc_id"].ToString();

                    listResult.Add(obj);
                }
                _helper.CloseConnection();
                return listResult;
            }
            #endregion
        }

        /// <summary>
        /// Runs on the UI thread. A cancelled or replaced run leaves the grid, the label and the
        /// changed flag untouched, so a later run still sees the tab as changed.
        /// </summary>
        private void All_RunWorkerCompleted_Handler_Local(object sender, RunWorkerCompletedEventArgs args)
        {
            // Cancelled is tested first, because reading Result on a cancelled run throws
            // InvalidOperationException. The sender test drops late results from a worker that
            // RefreshContent has already replaced.
            if (!args.Cancelled && sender == All_BgWorker_Local)
            {
                try
                {
                    // A failed search leaves the grid and the changed flag as they were, so the
                    // next refresh searches again.
                    if (args.Result == null)
                    {
                        // The earlier rows stay visible under the error text.
                        LabelAll.Content = STR_ERROR;
                        return;
                    }
                    // The same list instance is kept in the field and bound to the grid, so a
                    // delete that reads All_List_Local sees exactly the rows on screen.
                    All_List_Local = (List<Object>)args.Result;
                    // The source is cleared before being reassigned so the grid drops the old rows
                    // and rebuilds from the new list.
                    dgAll.ItemsSource = null;
                    dgAll.ItemsSource = All_List_Local;
                    // The flag is cleared only while the parent's tabLeftSort has index 0 or
                    // nothing selected. Otherwise it stays set, and the next refresh of this tab
                    // searches again.
                    if (_parentWin.tabLeftSort.SelectedIndex <= 0)
                    {
                        _parentWin.IsAll_Changed_Local = false;
                    }
                    // Built from the count just bound, so the label and the grid always describe
                    // the same result.
                    LabelAll.Content = getShowStatus(All_List_Local);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Uses the sort name and keyword handed over when the worker was queued, so a tab switch
        /// meanwhile does not change the query.
        /// </summary>
        private void ChangShi_DoWork_Handler_Local(Object sender, DoWorkEventArgs args)
        {
            try
            {
                countFlag++;
                // Element 0 is the sort name and element 1 is the keyword, matching the array that
                // RefreshContent builds.
                object[] arrArg = (object[])args.Argument;
                // Any failure, including a bad cast of the argument, is caught below and reported
                // as a null result.
                args.Result = getSearchResultList((string)arrArg[0], (string)arrArg[1]);

                //判断作业是否被取消
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    args.Cancel = true;
                }
            }
            catch (Exception)
            {
                args.Result = null;
            }
        }

        /// <summary>
        /// Same query as getSearchResultList_All, but restricted to one sort_name. Each item's Tag
        /// holds the sort name instead of the sc_id.
        /// </summary>
        private List<Object> getSearchResultList(string strSort, string strSearch)
        {
            List<Object> listResult = new List<Object>();

            SQLiteHelper _helper = new SQLiteHelper();
            #region 构造SQLite查询
            // The sort name comes from CommonConfig.SortName, selected by tab index, and is placed
            // into the SQL as a quoted literal.
            string sql = @"SELECT  sc_id,content FROM wr_sucai_local where sort_name='" + strSort + "' ";

            char[] Mychar = { ',', '，', ' ', '　', '.', '。' };
            String[] arrSearch = strSearch.Split(Mychar);
            foreach (String strTemp in arrSearch)
            {
                if (strTemp.Length > 0)
                {
                    // Keyword terms go through the same split and quote doubling as in the
                    // combined query.
                    sql += "  and content like '%" + strTemp.Replace("'", "''") + "%' ";
                }
            }
            // The row cap is the same one getShowStatus compares against.
            sql += " order by sc_id desc limit " + CommonConfig.MAX_LOCAL.ToString();

            // The reader is disposed when the block ends, including when int.Parse throws partway
            // through the rows.
            using (var reader = _helper.ExecuteQuery(sql))
            {
                int intId = 0;
                while (reader.Read())
                {
                    intId++;
                    DgSearchContent obj = new DgSearchContent();

                    // The 1-based position in this result list. Common_MenuItem_Click_Delete
                    // matches it against the grid row's first-column text.
                    obj.Id = intId;
                    obj.Sc_Id = int.Parse(reader["sc_id"].ToString());
                    obj.Content = reader["content"].ToString();
                    obj.Tag = strSort;

                    listResult.Add(obj);
                }
                // Closed before returning. When reading throws, this line is skipped, and only the
                // reader's disposal runs.
                _helper.CloseConnection();
                return listResult;
            }
            #endregion
        }

        /// <summary>
        /// Formats the count for a tab's label. When the count reaches CommonConfig.MAX_LOCAL, the
        /// limit may have cut off more matches, so a plus sign is added. For example, with a limit
        /// of 100, exactly 100 rows gives 共搜到100+条结果, and 37 rows gives 共搜到37条结果.
        /// </summary>
        private string getShowStatus(List<Object> listResult)
        {
            string statusContent = "共搜到" + listResult.Count.ToString();
            if (listResult.Count >= CommonConfig.MAX_LOCAL)
            {
                statusContent += "+条结果";
            }
            else
            {
                statusContent += "条结果";
            }
            return statusContent;
        }

        private void ChangShi_RunWorkerCompleted_Handler_Local(object sender, RunWorkerCompletedEventArgs args)
        {
            // The same apply rules as the combined tab: ignore cancelled or replaced runs, show
            // STR_ERROR on a null result, otherwise bind the list and clear the flag only when
            // tabLeftSort is at 0 or below.
            if (!args.Cancelled && sender == ChangShi_BgWorker_Local)
            {
                try
                {
                    if (args.Result == null)
                    {
                        LabelChangShi.Content = STR_ERROR;
                        return;
                    }
                    // Kept in the field so that a delete on this tab can find each row's sc_id.
                    ChangShi_List_Local = (List<Object>)args.Result;
                    dgChangShi.ItemsSource = null;
                    dgChangShi.ItemsSource = ChangShi_List_Local;
                    // While tabLeftSort has a positive index, the flag stays set, so every return
                    // to this tab searches again.
                    if (_parentWin.tabLeftSort.SelectedIndex <= 0)
                    {
                        _parentWin.IsChangShi_Changed_Local = false;
                    }
                    LabelChangShi.Content = getShowStatus(ChangShi_List_Local);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Same argument layout and cancellation check as ChangShi_DoWork_Handler_Local.
        /// </summary>
        private void TiGang_DoWork_Handler_Local(Object sender, DoWorkEventArgs args)
        {
            try
            {
                object[] arrArg = (object[])args.Argument;
                args.Result = getSearchResultList((string)arrArg[0], (string)arrArg[1]);

                //判断作业是否被取消
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    // The result was already computed; only the cancel mark is added, and it makes
                    // the completed handler skip the result.
                    args.Cancel = true;
                }
            }
            catch (Exception)
            {
                args.Result = null;
            }
        }
        /// <summary>
        /// Applies a TiGang result only when it comes from the current TiGang worker and was not
        /// cancelled.
        /// </summary>
        private void TiGang_RunWorkerCompleted_Handler_Local(object sender, RunWorkerCompletedEventArgs args)
        {
            if (!args.Cancelled && sender == TiGang_BgWorker_Local)
            {
                try
                {
                    if (args.Result == null)
                    {
                        LabelTiGang.Content = STR_ERROR;
                        return;
                    }
                    // The grid and TiGang_List_Local share this instance, so the delete mapping
                    // stays in step with the rows on screen.
                    TiGang_List_Local = (List<Object>)args.Result;
                    dgTiGang.ItemsSource = null;
                    dgTiGang.ItemsSource = TiGang_List_Local;
                    if (_parentWin.tabLeftSort.SelectedIndex <= 0)
                    {
                        _parentWin.IsTiGang_Changed_Local = false;
                    }
                    LabelTiGang.Content = getShowStatus(TiGang_List_Local);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Same argument layout and cancellation check as the other per-sort DoWork handlers.
        /// </summary>
        private void CiYu_DoWork_Handler_Local(Object sender, DoWorkEventArgs args)
        {
            try
            {
                object[] arrArg = (object[])args.Argument;
                args.Result = getSearchResultList((string)arrArg[0], (string)arrArg[1]);

                //判断作业是否被取消
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    args.Cancel = true;
                }
            }
            catch (Exception)
            {
                args.Result = null;
            }
        }
        private void CiYu_RunWorkerCompleted_Handler_Local(object sender, RunWorkerCompletedEventArgs args)
        {
            // Results from a replaced or cancelled CiYu worker are dropped here.
            if (!args.Cancelled && sender == CiYu_BgWorker_Local)
            {
                try
                {
                    if (args.Result == null)
                    {
                        LabelCiYu.Content = STR_ERROR;
                        return;
                    }
                    CiYu_List_Local = (List<Object>)args.Result;
                    // Cleared before rebinding so the grid rebuilds its rows from the new list.
                    dgCiYu.ItemsSource = null;
                    dgCiYu.ItemsSource = CiYu_List_Local;
                    if (_parentWin.tabLeftSort.SelectedIndex <= 0)
                    {
                        _parentWin.IsCiYu_Changed_Local = false;
                    }
                    LabelCiYu.Content = getShowStatus(CiYu_List_Local);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Same argument layout and cancellation check as the other per-sort DoWork handlers.
        /// </summary>
        private void JingJu_DoWork_Handler_Local(Object sender, DoWorkEventArgs args)
        {
            try
            {
                object[] arrArg = (object[])args.Argument;
                args.Result = getSearchResultList((string)arrArg[0], (string)arrArg[1]);

                //判断作业是否被取消
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    args.Cancel = true;
                }
            }
            catch (Exception)
            {
                args.Result = null;
            }
        }
        private void JingJu_RunWorkerCompleted_Handler_Local(object sender, RunWorkerCompletedEventArgs args)
        {
            // Results from a replaced or cancelled JingJu worker are dropped here.
            if (!args.Cancelled && sender == JingJu_BgWorker_Local)
            {
                try
                {
                    if (args.Result == null)
                    {
                        LabelJingJu.Content = STR_ERROR;
                        return;
                    }
                    JingJu_List_Local = (List<Object>)args.Result;
                    dgJingJu.ItemsSource = null;
                    dgJingJu.ItemsSource = JingJu_List_Local;
                    // Same flag rule as the other tabs: the flag is cleared only while tabLeftSort
                    // is at 0 or below.
                    if (_parentWin.tabLeftSort.SelectedIndex <= 0)
                    {
                        _parentWin.IsJingJu_Changed_Local = false;
                    }
                    LabelJingJu.Content = getShowStatus(JingJu_List_Local);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Same argument layout and cancellation check as the other per-sort DoWork handlers.
        /// </summary>
        private void JingDian_DoWork_Handler_Local(Object sender, DoWorkEventArgs args)
        {
            try
            {
                object[] arrArg = (object[])args.Argument;
                args.Result = getSearchResultList((string)arrArg[0], (string)arrArg[1]);

                //判断作业是否被取消
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    args.Cancel = true;
                }
            }
            catch (Exception)
            {
                args.Result = null;
            }
        }
        private void JingDian_RunWorkerCompleted_Handler_Local(object sender, RunWorkerCompletedEventArgs args)
        {
            // Results from a replaced or cancelled JingDian worker are dropped here.
            if (!args.Cancelled && sender == JingDian_BgWorker_Local)
            {
                try
                {
                    if (args.Result == null)
                    {
                        LabelJingDian.Content = STR_ERROR;
                        return;
                    }
                    // Stored so that a delete on this tab maps rows through the same list the grid
                    // shows.
                    JingDian_List_Local = (List<Object>)args.Result;
                    dgJingDian.ItemsSource = null;
                    dgJingDian.ItemsSource = JingDian_List_Local;
                    if (_parentWin.tabLeftSort.SelectedIndex <= 0)
                    {
                        _parentWin.IsJingDian_Changed_Local = false;
                    }
                    LabelJingDian.Content = getShowStatus(JingDian_List_Local);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Same argument layout and cancellation check as the other per-sort DoWork handlers.
        /// </summary>
        private void FanWen_DoWork_Handler_Local(Object sender, DoWorkEventArgs args)
        {
            try
            {
                object[] arrArg = (object[])args.Argument;
                args.Result = getSearchResultList((string)arrArg[0], (string)arrArg[1]);

                //判断作业是否被取消
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    args.Cancel = true;
                }
            }
            catch (Exception)
            {
                args.Result = null;
            }
        }
        private void FanWen_RunWorkerCompleted_Handler_Local(object sender, RunWorkerCompletedEventArgs args)
        {
            // Results from a replaced or cancelled FanWen worker are dropped here.
            if (!args.Cancelled && sender == FanWen_BgWorker_Local)
            {
                try
                {
                    if (args.Result == null)
                    {
                        LabelFanWen.Content = STR_ERROR;
                        return;
                    }
                    // Bound the same way as the other tabs. The label count comes from this list.
                    FanWen_List_Local = (List<Object>)args.Result;
                    dgFanWen.ItemsSource = null;
                    dgFanWen.ItemsSource = FanWen_List_Local;
                    if (_parentWin.tabLeftSort.SelectedIndex <= 0)
                    {
                        _parentWin.IsFanWen_Changed_Local = false;
                    }
                    LabelFanWen.Content = getShowStatus(FanWen_List_Local);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Copies the text of the selected row's second column. If no row is selected, or the cell
        /// is not a TextBlock, the cast or the Text read throws, and the empty catch means nothing
        /// is copied and no tip appears.
        /// </summary>
        private void Common_MenuItem_Click_Copy(DataGrid dataGrid)
        {
            try
            {
                Object dg = dataGrid.SelectedItem;
                // GetCellContent returns a cell only for a row the grid has realised. Column index
                // 1 is read as text, while the delete path reads column 0.
                TextBlock tb = (TextBlock)dataGrid.Columns[1].GetCellContent(dg);
                string strValue = tb.Text;

                // SetDataObject puts a plain string on the system clipboard.
                Clipboard.SetDataObject(strValue);
                // The tip stays for 1000 ms, longer than the 600 ms used for a successful delete.
                MessageTipsUtil.Show("已复制到剪贴板", 1000, false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 常识Data-右键菜单复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangShi_MenuItem_Click_Copy(object sender, RoutedEventArgs e)
        {
            // The context-menu copy handlers differ only in which grid they pass.
            Common_MenuItem_Click_Copy(dgChangShi);
        }
        /// <summary>
        /// 全部Data-右键菜单复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void All_MenuItem_Click_Copy(object sender, RoutedEventArgs e)
        {
            Common_MenuItem_Click_Copy(dgAll);
        }
        /// <summary>
        /// 提纲Data-右键菜单复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TiGang_MenuItem_Click_Copy(object sender, RoutedEventArgs e)
        {
            Common_MenuItem_Click_Copy(dgTiGang);
        }
        /// <summary>
        /// 词语Data-右键菜单复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CiYu_MenuItem_Click_Copy(object sender, RoutedEventArgs e)
        {
            Common_MenuItem_Click_Copy(dgCiYu);
        }
        /// <summary>
        /// 警句Data-右键菜单复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JingJu_MenuItem_Click_Copy(object sender, RoutedEventArgs e)
        {
            Common_MenuItem_Click_Copy(dgJingJu);
        }
        /// <summary>
        /// 经典Data-右键菜单复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JingDian_MenuItem_Click_Copy(object sender, RoutedEventArgs e)
        {
            Common_MenuItem_Click_Copy(dgJingDian);
        }
        /// <summary>
        /// 范文Data-右键菜单复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FanWen_MenuItem_Click_Copy(object sender, RoutedEventArgs e)
        {
            Common_MenuItem_Click_Copy(dgFanWen);
        }

        /// <summary>
        /// Uses the selected tab to choose which grid and list to delete from. The list is needed
        /// because only it maps a displayed row to its sc_id.
        /// </summary>
        private void DataGrid_MenuItem_Click_Delete(object sender, RoutedEventArgs e)
        {
            // A SelectedIndex of -1 is treated as tab 0, the same mapping that RefreshContent
            // uses.
            int SortId = tabSort.SelectedIndex > 0 ? tabSort.SelectedIndex : 0;

            switch (SortId)
            {
                case 0:

                    // The combined list's items carry Sc_Id in the same way as the per-sort lists,
                    // so the same delete routine serves both.
                    Common_MenuItem_Click_Delete(dgAll, All_List_Local);
                    break;
                case 1:
                    Common_MenuItem_Click_Delete(dgChangShi, ChangShi_List_Local);
                    break;
                case 2:
                    Common_MenuItem_Click_Delete(dgTiGang, TiGang_List_Local);
                    break;
                case 3:
                    Common_MenuItem_Click_Delete(dgCiYu, CiYu_List_Local);
                    break;
                case 4:
                    Common_MenuItem_Click_Delete(dgJingJu, JingJu_List_Local);
                    break;
                case 5:
                    Common_MenuItem_Click_Delete(dgJingDian, JingDian_List_Local);
                    break;
                // Any index without a case deletes nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// Set on the UI thread and handed to BgWorker_Delete with RunWorkerAsync, so a later
        /// delete cannot change the key of one still running.
        /// </summary>
        int intScId_Delete = 0;

        /// <summary>
        /// 数据库删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void DoWork_Handler_Delete(Object sender, DoWorkEventArgs args)
        {
            // Runs on a pool thread, with args.Argument holding the sc_id that was handed over at
            // start.
            try
            {
                // A separate helper is used here so the delete does not share a connection with a
                // running search worker.
                SQLiteHelper _helper = new SQLiteHelper();
                // The arguments are parallel arrays: the column sc_id, the value taken from
                // args.Argument, and the operator "=".
                _helper.DeleteValuesAND("wr_sucai_local",
                    new string[] { "sc_id" }, new string[] { args.Argument.ToString() }, new string[] { "=" });
                _helper.CloseConnection();
            }
            catch (Exception ex)
            {
                // The failure goes back to the completed handler, which shows it instead of the
                // success tip.
                args.Result = ex;
            }
        }

        /// <summary>
        /// 数据库删除完成后，通知更新页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void RunWorkerCompleted_Handler_Delete(object sender, RunWorkerCompletedEventArgs args)
        {
            // Runs on the UI thread, so it can update the parent's flags and start a refresh.
            try
            {
                // The row was not deleted, so nothing is refreshed.
                if (args.Result is Exception)
                {
                    // Shown for 1000 ms. No flags are set and no search is started, so the grids
                    // keep showing the row.
                    MessageTipsUtil.Show("删除失败", 1000, false);
                    return;
                }
                // Reached only when DoWork left no Exception in Result.
                MessageTipsUtil.Show("删除成功", 600, false);
                // All seven flags are set because the deleted row can appear in the combined tab
                // and in its own sort's tab.
                _parentWin.IsAll_Changed_Local = true;
                _parentWin.IsChangShi_Changed_Local = true;
                _parentWin.IsTiGang_Changed_Local = true;
                _parentWin.IsCiYu_Changed_Local = true;
                _parentWin.IsJingJu_Changed_Local = true;
                _parentWin.IsJingDian_Changed_Local = true;
                _parentWin.IsFanWen_Changed_Local = true;

                // Only the selected tab is searched now. The others keep their set flags and
                // search when the user next selects them.
                RefreshContent(NowSearchWord);

            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// 公文库-删除
        /// Common_MenuItem_Click_Delete
        /// </summary>
        /// <param name="dataGridCommon"></param>
        /// <param name="listCommon"></param>
        private void Common_MenuItem_Click_Delete(DataGrid dataGridCommon, List<Object> listCommon)
        {
            // Maps the selected row back to its sc_id and queues the delete. Any failure, such as
            // no selected row or first-column text that is not an integer, is swallowed, and
            // nothing is deleted.
            try
            {
                // SelectedItem is null when no row is selected, and GetCellContent then gives no
                // TextBlock.
                Object dg = dataGridCommon.SelectedItem;
                // The first column's text is expected to be the row's 1-based Id from the search
                // list, not the sc_id itself.
                TextBlock tb = (TextBlock)dataGridCommon.Columns[0].GetCellContent(dg);
                string strValue = tb.Text;


                // The loop visits every item. Because Ids are unique within one result list, at
                // most one item matches.
                foreach (DgSearchContent obj in listCommon)
                {
                    // int.Parse runs on every iteration and throws on text that is not an integer.
                    // The outer catch then stops the delete.
                    if (obj.Id.Equals(int.Parse(strValue)))
                    {
                        // Written on the UI thread just before it is handed to the worker.
                        intScId_Delete = obj.Sc_Id;

                    }
                }

                //BackgroundWorker删除
                if (BgWorker_Delete.IsBusy)
                {
                    // A busy worker is not cancelled. It finishes its own delete, and its
                    // completion still runs RunWorkerCompleted_Handler_Delete, because that
                    // handler does not check the sender. A fresh worker with the same handlers
                    // takes this delete.
                    BgWorker_Delete = null;
                    BgWorker_Delete = new BackgroundWorker();
                    BgWorker_Delete.WorkerReportsProgress = false;
                    BgWorker_Delete.WorkerSupportsCancellation = true;
                    BgWorker_Delete.DoWork += new DoWorkEventHandler(DoWork_Handler_Delete);
                    BgWorker_Delete.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Delete);
                }
                // The key for this row is handed over with the start, so the worker deletes this
                // row even if another delete starts meanwhile.
                BgWorker_Delete.RunWorkerAsync(intScId_Delete);

            }
            catch (Exception)
            {
            }
        }

    }
}
