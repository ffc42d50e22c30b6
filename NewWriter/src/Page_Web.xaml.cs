using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace NewWriter
{
    /// <summary>
    /// Page_Web.xaml 的交互逻辑：网络素材，选项卡与 Page_Local 相同（没有范文）
    /// </summary>
    public partial class Page_Web : Page
    {
        private MainWindow _parentWin;
        public MainWindow ParentWindow
        {
            get { return _parentWin; }
            set { _parentWin = value; }
        }

        //当前搜索关键词
        public string NowSearchWord = "";

        static string STR_ERROR = "网络异常！！！";

        /// <summary>
        /// One worker per tab, indexed like the tabs and CommonConfig.SortName, so a search on one
        /// tab does not replace another tab's grid.
        /// </summary>
        private BackgroundWorker[] BgWorker_Web;
        private DataGrid[] arrGrid;
        private Label[] arrLabel;

        public Page_Web()
        {
            InitializeComponent();
            arrGrid = new DataGrid[] { dgAll, dgChangShi, dgTiGang, dgCiYu, dgJingJu, dgJingDian };
            arrLabel = new Label[] { LabelAll, LabelChangShi, LabelTiGang, LabelCiYu, LabelJingJu, LabelJingDian };
            BgWorker_Web = new BackgroundWorker[arrGrid.Length];
            for (int i = 0; i < BgWorker_Web.Length; i++)
            {
                BgWorker_Web[i] = newBgWorker();
            }
        }

        private BackgroundWorker newBgWorker()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(DoWork_Handler_Web);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Web);
            return worker;
        }

        /// <summary>
        /// Queries the selected tab, and only while the main window flags that tab as changed.
        /// </summary>
        public void RefreshContent(string strSearch)
        {
            try
            {
                NowSearchWord = strSearch;
                int NowSortId = tabSort.SelectedIndex > 0 ? tabSort.SelectedIndex : 0;
                tabSort.SelectedIndex = NowSortId;

                if (getChangedFlag(NowSortId))
                {
                    if (BgWorker_Web[NowSortId].IsBusy)
                    {
                        // As in Page_Local: the busy worker cannot be started again, so it is
                        // cancelled and replaced; its late completion is ignored.
                        BgWorker_Web[NowSortId].CancelAsync();
                        BgWorker_Web[NowSortId] = newBgWorker();
                    }
                    arrLabel[NowSortId].Content = "搜索中……";
                    BgWorker_Web[NowSortId].RunWorkerAsync(NowSortId);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on a pool thread; the argument is the tab index. The result carries the index, the
        /// rows and the status text to the completed handler.
        /// </summary>
        private void DoWork_Handler_Web(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int intSortId = (int)args.Argument;
            List<Object> listResult = new List<Object>();
            string strStatus;
            bool boolOk = false;
            try
            {
                WebClient wc = new WebClient();
                wc.Credentials = CredentialCache.DefaultCredentials;
                string strUrl = UrlUtil.strGetSucaiSearchUrl(CommonConfig.SortName[intSortId], NowSearchWord);
                byte[] buffer = wc.DownloadData(strUrl);
                string strGet = Encoding.UTF8.GetString(buffer);
                SearchResultUtil result = JsonConvert.DeserializeObject<SearchResultUtil>(strGet);
                if (result.result != null)
                {
                    int intId = 0;
                    foreach (ResultItem item in result.result)
                    {
                        // Id is the 1-based position shown in 序号; Sc_Id is the portal's id.
                        intId++;
                        DgSearchContent obj = new DgSearchContent();
                        obj.Id = intId;
                        obj.Sc_Id = item.Id;
                        obj.Content = item.Content;
                        obj.Tag = item.Sort_name;
                        listResult.Add(obj);
                    }
                }
                strStatus = getShowStatus(listResult);
                boolOk = true;
            }
            catch (Exception)
            {
                strStatus = STR_ERROR;
            }
            if (worker.CancellationPending)
            {
                args.Cancel = true;
                return;
            }
            args.Result = new object[] { intSortId, listResult, strStatus, boolOk };
        }

        /// <summary>
        /// Binds the tab's grid and status. Only a successful search clears the tab's changed flag,
        /// so after a network failure the next refresh asks again.
        /// </summary>
        private void RunWorkerCompleted_Handler_Web(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled || args.Error != null)
            {
                return;
            }
            try
            {
                object[] arrResult = (object[])args.Result;
                int intSortId = (int)arrResult[0];
                // A replaced worker's result is stale.
                if (sender != BgWorker_Web[intSortId])
                {
                    return;
                }
                arrGrid[intSortId].ItemsSource = null;
                arrGrid[intSortId].ItemsSource = (List<Object>)arrResult[1];
                arrLabel[intSortId].Content = (string)arrResult[2];
                if ((bool)arrResult[3])
                {
                    setChangedFlag(intSortId, false);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same text as Page_Local: "共搜到N条结果", or "共搜到N+条结果" at the cap MAX_LOCAL.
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

        private bool getChangedFlag(int intSortId)
        {
            switch (intSortId)
            {
                case 0: return _parentWin.IsAll_Changed_Web;
                case 1: return _parentWin.IsChangShi_Changed_Web;
                case 2: return _parentWin.IsTiGang_Changed_Web;
                case 3: return _parentWin.IsCiYu_Changed_Web;
                case 4: return _parentWin.IsJingJu_Changed_Web;
                case 5: return _parentWin.IsJingDian_Changed_Web;
                default: return false;
            }
        }

        private void setChangedFlag(int intSortId, bool boolValue)
        {
            switch (intSortId)
            {
                case 0: _parentWin.IsAll_Changed_Web = boolValue; break;
                case 1: _parentWin.IsChangShi_Changed_Web = boolValue; break;
                case 2: _parentWin.IsTiGang_Changed_Web = boolValue; break;
                case 3: _parentWin.IsCiYu_Changed_Web = boolValue; break;
                case 4: _parentWin.IsJingJu_Changed_Web = boolValue; break;
                case 5: _parentWin.IsJingDian_Changed_Web = boolValue; break;
                default: break;
            }
        }

        /// <summary>
        /// Stops the grid's SelectionChanged from bubbling up to the TabControl.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }

        private void TabSort__SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshContent(NowSearchWord);
        }

        /// <summary>
        /// Copies the 内容 of the selected row of the shown tab's grid; with nothing selected the
        /// copy is silently skipped.
        /// </summary>
        private void DataGrid_MenuItem_Click_Copy(object sender, RoutedEventArgs e)
        {
            try
            {
                DataGrid dataGrid = arrGrid[tabSort.SelectedIndex > 0 ? tabSort.SelectedIndex : 0];
                Object dg = dataGrid.SelectedItem;
                TextBlock tb = (TextBlock)dataGrid.Columns[1].GetCellContent(dg);
                string strValue = tb.Text;

                Clipboard.SetDataObject(strValue);
                MessageTipsUtil.Show("已复制到剪贴板", 1000, false);
            }
            catch (Exception)
            {
            }
        }
    }
}
