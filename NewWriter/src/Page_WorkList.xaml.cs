/*
 * Shows a to-do page with two lists read from the wr_worklist table, open tasks (is_done=0) and
 * finished tasks (is_done=1), plus a title box and a rich text box for the chosen task. Database
 * reads and writes run on BackgroundWorker instances, and their completion handlers update the
 * page on the UI thread. RefreshContent starts the two list loaders, and the open-list completion
 * then loads the detail for longListId. Ticking a checkbox moves the row between the two
 * collections at once and queues a worker that writes is_done. Save rewrites the title in
 * whichever list holds the row and queues a database write, and a busy worker is replaced by a
 * freshly wired one rather than awaited.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace NewWriter
{
    public partial class Page_WorkList : Page
    {
        private MainWindow _parentWin;

        /// <summary>
        /// Counts behind the status text. Each loader resets its count and adds one per row read,
        /// the tick handlers move one count from one list to the other, and New adds one per new
        /// row.
        /// </summary>
        private int total_ondo = 0;
        private int total_done = 0;

        public MainWindow ParentWindow
        {
            get { return _parentWin; }
            set { _parentWin = value; }
        }

        /// <summary>
        /// Gate for RefreshContent. It is true from construction and cleared by each list loader's
        /// completion, so a later RefreshContent call starts no loader until the flag is set again.
        /// </summary>
        private bool IsWorkList_Changed = true;

        /// <summary>
        /// Counts finished open-list loads. Only while it is still 0 does the completion select the
        /// first row, so only the first load selects the top row.
        /// </summary>
        private long longIsFirst = 0;

        /// <summary>
        /// Each worker is wired in BindWorkList_DataSource. A field may later be pointed at a new,
        /// freshly wired worker while the old worker finishes its run.
        /// </summary>
        BackgroundWorker WorkList_BgWorker_OnDo = new BackgroundWorker();
        /// <summary>
        /// Bound as ItemsSource of the open list view. Rows move between this and the finished
        /// collection as the same object, not as a copy.
        /// </summary>
        private ObservableCollection<WorkListUtil> List_WorkList_OnDo = new ObservableCollection<WorkListUtil>();

        BackgroundWorker WorkList_BgWorker_Done = new BackgroundWorker();
        private ObservableCollection<WorkListUtil> List_WorkList_Done = new ObservableCollection<WorkListUtil>();

        BackgroundWorker WorkList_BgWorker_SaveUpdate = new BackgroundWorker();

        BackgroundWorker WorkList_BgWorker_BindDetail = new BackgroundWorker();
        /// <summary>
        /// Value for is_done handed to the CheckChange worker with the row's id: 1 when a task is
        /// ticked done, 0 when it is unticked.
        /// </summary>
        private int intIsDone = 0;
        /// <summary>
        /// Id of the task whose detail is shown. The detail, save and tick workers get their row
        /// as their argument when they are started.
        /// </summary>
        private long longListId = 0;

        /// <summary>
        /// Last loaded title and content of the detail. They are kept when a detail load finds no
        /// row, so the boxes then show the earlier task's text again.
        /// </summary>
        private string strTitle_Detail;
        private string strContent_Detail;

        BackgroundWorker WorkList_BgWorker_CheckChange = new BackgroundWorker();

        /// <summary>
        /// Highest list_id seen in either list. New-task lookup fetches only rows above it. The
        /// two loaders compare and write it under objMaxIdLock.
        /// </summary>
        private int intMaxId = 0;
        private readonly object objMaxIdLock = new object();

        /// <summary>
        /// Wires the workers but starts no load; the lists fill only when RefreshContent is called.
        /// </summary>
        public Page_WorkList()
        {
            this.InitializeComponent();

            this.BindWorkList_DataSource();

            IsWorkList_Changed = true;
        }

        /// <summary>
        /// Row model for both lists. It raises no property-change events, so a changed Title shows
        /// only when the row is removed and reinserted, as AutoSaveUpdate does.
        /// </summary>
        public class WorkListUtil
        {
            public string Title { get; set; }
            public bool IsChecked { get; set; }
            public int Id { get; set; }        
        }
    
        public void BindListSort_DataSource()
        { 
        
        }

        /// <summary>
        /// Starts each loader that is not already running. The two loaders run side by side, which
        /// is why intMaxId is locked.
        /// </summary>
        public void RefreshContent()
        {
            if (IsWorkList_Changed == true)
            {
                if (!WorkList_BgWorker_OnDo.IsBusy)
                {
                    WorkList_BgWorker_OnDo.RunWorkerAsync();
                }

                if (!WorkList_BgWorker_Done.IsBusy)
                {
                    WorkList_BgWorker_Done.RunWorkerAsync();
                }
            }           
        }

        /// <summary>
        /// Hooks each worker's DoWork and RunWorkerCompleted handlers. The replace-if-busy blocks
        /// elsewhere repeat these same settings by hand, so a change here has to be made there too.
        /// </summary>
        private void BindWorkList_DataSource()
        {
            WorkList_BgWorker_OnDo.WorkerReportsProgress = true;
            WorkList_BgWorker_OnDo.WorkerSupportsCancellation = true;
            WorkList_BgWorker_OnDo.DoWork += new DoWorkEventHandler(WorkList_DoWork_Handler_OnDo);
            WorkList_BgWorker_OnDo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkList_RunWorkerCompleted_Handler_OnDo);

            WorkList_BgWorker_Done.WorkerReportsProgress = true;
            WorkList_BgWorker_Done.WorkerSupportsCancellation = true;
            WorkList_BgWorker_Done.DoWork += new DoWorkEventHandler(WorkList_DoWork_Handler_Done);
            WorkList_BgWorker_Done.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkList_RunWorkerCompleted_Handler_Done);

            WorkList_BgWorker_SaveUpdate.WorkerReportsProgress = false;
            WorkList_BgWorker_SaveUpdate.WorkerSupportsCancellation = true;
            WorkList_BgWorker_SaveUpdate.DoWork += new DoWorkEventHandler(WorkList_DoWork_Handler_SaveUpdate);
            WorkList_BgWorker_SaveUpdate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkList_RunWorkerCompleted_Handler_SaveUpdate);

            WorkList_BgWorker_BindDetail.WorkerReportsProgress = true;
            WorkList_BgWorker_BindDetail.WorkerSupportsCancellation = true;
            WorkList_BgWorker_BindDetail.DoWork += new DoWorkEventHandler(WorkList_DoWork_Handler_BindDetail);
            WorkList_BgWorker_BindDetail.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkList_RunWorkerCompleted_Handler_BindDetail);

            WorkList_BgWorker_CheckChange.WorkerReportsProgress = true;
            WorkList_BgWorker_CheckChange.WorkerSupportsCancellation = true;
            WorkList_BgWorker_CheckChange.DoWork += new DoWorkEventHandler(WorkList_DoWork_Handler_CheckChanged);
            WorkList_BgWorker_CheckChange.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkList_RunWorkerCompleted_Handler_CheckChanged);
        }

        /// <summary>
        /// Reads the open tasks, newest done_time first, and appends each one to List_WorkList_OnDo
        /// on the worker thread. The completion handler then rebinds the list view.
        /// </summary>
        private void WorkList_DoWork_Handler_OnDo(object sender, DoWorkEventArgs args)
        {
            try
            {
                SQLiteHelper sqLiteHelper_wrap = new SQLiteHelper();
                // done_time is written in the sortable "s" text form by the tick worker, so text
                // order here matches time order.
                String strSQL_wrap = "SELECT  list_id,title FROM wr_worklist  where is_done=0   order by done_time desc";
                SQLiteDataReader drList = sqLiteHelper_wrap.ExecuteQuery(strSQL_wrap);

                total_ondo = 0;

                while (drList.Read())
                {
                  
                    WorkListUtil item = new WorkListUtil(); 
                    // list_id is read as text and parsed. A value beyond int range throws and ends
                    // the loop, so the result stays null and the failure tip is shown.
                    item.Id = int.Parse(drList["list_id"].ToString());
                    item.Title = drList["title"].ToString();
                    item.IsChecked = false;

                    List_WorkList_OnDo.Add(item);

                    // The first row read, the open task with the newest done_time, becomes the
                    // detail target only when no task has been chosen yet, that is, while
                    // longListId is still 0.
                    if (longListId <= 0)
                    {
                        longListId = long.Parse(drList["list_id"].ToString());
                    }

                    lock (objMaxIdLock)
                    {
                        if (intMaxId < item.Id)
                        {
                            intMaxId = item.Id;
                        }
                    }

                    total_ondo++;
                }

                sqLiteHelper_wrap.CloseConnection();
                // Set only when every row was read; the completion handler treats a null result as
                // failure.
                args.Result = true;
            }
            catch (Exception e)
            {
                // No result is handed back, so the completion handler shows the failure tip.
            }
        }

        /// <summary>
        /// Runs on the UI thread after the open-list load, whether or not the load failed.
        /// </summary>
        private void WorkList_RunWorkerCompleted_Handler_OnDo(object sender, RunWorkerCompletedEventArgs args)
        {
            // Clearing ItemsSource first makes the view re-read the collection, because assigning
            // the same instance again would not count as a change.
            this.lvWorkList_OnDo.ItemsSource = null;
            this.lvWorkList_OnDo.ItemsSource = List_WorkList_OnDo;

            setTopStatus();

            // A failed load is told to the user, as the list and counts may then be partial.
            if (args.Result == null)
            {
                MessageTipsUtil.Show("出现错误，请稍后再试", 1000, false);
            }

            IsWorkList_Changed = false;

            if (longIsFirst <= 0)
            {
                longIsFirst++;
                lvWorkList_OnDo.SelectedIndex = 0;
            }

            // When open tasks exist, loads the detail for longListId. That is the chosen task or,
            // on the first load, the top row set by the loader.
            if (total_ondo > 0)
            {
                //如果未完成列表中有记录
                BindWorkListDetail_ById(longListId);
               
            }
        }

        /// <summary>
        /// Works like the open-list loader but for is_done=1 rows. It empties the collection first
        /// so a reload does not duplicate rows, marks each row ticked and leaves longListId alone.
        /// </summary>
        private void WorkList_DoWork_Handler_Done(object sender, DoWorkEventArgs args)
        {
            try
            {
                List_WorkList_Done.Clear();

                SQLiteHelper sqLiteHelper_wrap = new SQLiteHelper();
                String strSQL_wrap = "SELECT  list_id,title FROM wr_worklist  where is_done=1   order by done_time desc";
                SQLiteDataReader drList = sqLiteHelper_wrap.ExecuteQuery(strSQL_wrap);

                total_done = 0;

                while (drList.Read())
                {

                    WorkListUtil item = new WorkListUtil(); 
                    item.Id = int.Parse(drList["list_id"].ToString());
                    item.Title = drList["title"].ToString();

                   
                    lock (objMaxIdLock)
                    {
                        if (intMaxId < item.Id)
                        {
                            intMaxId = item.Id;
                        }
                    }

                    item.IsChecked = true;

                    List_WorkList_Done.Add(item);

                    total_done++;
                }

                sqLiteHelper_wrap.CloseConnection();
                args.Result = true;
            }
            catch (Exception e)
            {
                // No result is handed back, so the completion handler shows the failure tip.
            }
        }

        /// <summary>
        /// Rebinds the finished list, updates the counts, reports a failure and scrolls the outer
        /// viewer back to its top.
        /// </summary>
        private void WorkList_RunWorkerCompleted_Handler_Done(object sender, RunWorkerCompletedEventArgs args)
        {
            this.lvWorkList_Done.ItemsSource = null;
            this.lvWorkList_Done.ItemsSource = List_WorkList_Done;

            setTopStatus();

            if (args.Result == null)
            {
                MessageTipsUtil.Show("出现错误，请稍后再试", 1000, false);
            }

            IsWorkList_Changed = false;

            svWorkList.ScrollToHome();


        }

        public void UseTheScrollViewerScrolling(FrameworkElement fElement)
        {
         
        }

        /// <summary>
        /// Returns true at the first open row whose IsChecked is false; an empty open list returns
        /// false.
        /// </summary>
        private bool IsHasUndoInList()
        {
            bool IsHasUndo = false;

            foreach (WorkListUtil p in this.List_WorkList_OnDo)
            {
                if (p.IsChecked == false)
                {
                    IsHasUndo = true;
                    break;
                }
            }

            return IsHasUndo;
        }

        /// <summary>
        /// Moves a ticked open task to the top of the finished list. The checkbox Tag holds the row
        /// id, and the loop finds its index intDel and the row above it, item_up. Example: with
        /// open rows 5, 7 and 9, a tick on 7 ends the loop with intDel 1, item 7 and item_up 5. Row
        /// 7 is removed at index 1, inserted at index 0 of the finished list, and the view scrolls
        /// to row 5.
        /// </summary>
        private void CbClick_WorkList_UnDo(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                long longCheckedId = long.Parse(cb.Tag.ToString());

                WorkListUtil item = new WorkListUtil();
                int intDel = 0;
                WorkListUtil item_up = null;

                foreach (WorkListUtil p in List_WorkList_OnDo)
                {
                    if (intDel == 0)
                    {
                        item_up = null;
                    }
                    else
                    {
                        item_up = item;
                    }
                   
                    item = p;

                    if (longCheckedId == p.Id)
                    {
                        //要移动的项
                        break;
                    }

                    intDel++;
                }

                //移除项
                List_WorkList_OnDo.RemoveAt(intDel);
                //将此项插入在最前
                List_WorkList_Done.Insert(0, item);

                // Counts and status change before the write, so the screen shows the move even if
                // the database write later fails.
                total_ondo--;
                total_done++;

                setTopStatus();

                // Handed to the worker with the row's id, so a later tick cannot change this run's
                // value.
                intIsDone = 1;

                // A busy worker is not cancelled. A new worker is wired with the same handlers and
                // started, while the old one still finishes its own write.
                if (WorkList_BgWorker_CheckChange.IsBusy)
                {
                    WorkList_BgWorker_CheckChange = null;
                    WorkList_BgWorker_CheckChange = new BackgroundWorker();
                    this.WorkList_BgWorker_CheckChange.WorkerReportsProgress = true;
                    this.WorkList_BgWorker_CheckChange.WorkerSupportsCancellation = true;
                    this.WorkList_BgWorker_CheckChange.DoWork += new DoWorkEventHandler(WorkList_DoWork_Handler_CheckChanged);
                    this.WorkList_BgWorker_CheckChange.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkList_RunWorkerCompleted_Handler_CheckChanged);
                }

                WorkList_BgWorker_CheckChange.RunWorkerAsync(new object[] { longCheckedId, intIsDone });


               // When the first row moved there is no row above it, so the whole viewer goes to
               // its top. Otherwise the view scrolls to the row that was above the moved one.
               if (intDel == 0)
               {
                   svWorkList.ScrollToHome();
               }
               else
               {
                  lvWorkList_OnDo.ScrollIntoView(item_up);
               }

            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// A click on an open task's label loads that task's detail.
        /// </summary>
        private void Label_MouseDown_UnDo(object sender, MouseButtonEventArgs e)
        {
           this.BindWorkListDetail(sender);
        }

        /// <summary>
        /// Mirror of the open-list handler. It moves an unticked finished task to the top of the
        /// open list, queues a write of is_done 0 and scrolls to the row that was above it in the
        /// finished list.
        /// </summary>
        private void CbClick_WorkList_Done(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                long longCheckedId = long.Parse(cb.Tag.ToString());

                WorkListUtil item = new WorkListUtil();
                WorkListUtil item_up = null;
                int intDel = 0;

                foreach (WorkListUtil p in List_WorkList_Done)
                {
                    if(intDel==0)
                    {
                        item_up = null;
                    }
                    else
                    {
                        item_up = item;
                    }
                    item = p;
                   
                   
                    if (longCheckedId == p.Id)
                    {
                        break;
                    }

                    intDel++;
                }
              
                //移除项
                List_WorkList_Done.RemoveAt(intDel);
                
                //将此项插入在最前
                List_WorkList_OnDo.Insert(0, item);

                total_done--;
                total_ondo++;

                setTopStatus();

                // Handed to the worker with the row's id, as in the open-list handler.
                intIsDone = 0;

                if (WorkList_BgWorker_CheckChange.IsBusy)
                {
                    WorkList_BgWorker_CheckChange = null;
                    WorkList_BgWorker_CheckChange = new BackgroundWorker();
                    this.WorkList_BgWorker_CheckChange.WorkerReportsProgress = true;
                    this.WorkList_BgWorker_CheckChange.WorkerSupportsCancellation = true;
                    this.WorkList_BgWorker_CheckChange.DoWork += new DoWorkEventHandler(WorkList_DoWork_Handler_CheckChanged);
                    this.WorkList_BgWorker_CheckChange.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkList_RunWorkerCompleted_Handler_CheckChanged);
                }

                WorkList_BgWorker_CheckChange.RunWorkerAsync(new object[] { longCheckedId, intIsDone });



                if (intDel == 0)
                {
                    svWorkList.ScrollToHome();
                }
                else
                {
                    lvWorkList_Done.ScrollIntoView(item_up);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Writes the new is_done value, sets is_save to 0 and stamps done_time with the current
        /// local time in the sortable "s" pattern, for the row whose list_id matches.
        /// </summary>
        private void WorkList_DoWork_Handler_CheckChanged(object sender, DoWorkEventArgs args)
        {
              try
                {
                    // The argument holds the row's id and its is_done value.
                    object[] arrArgument = (object[])args.Argument;
                    SQLiteHelper sqLiteHelper_wrap = new SQLiteHelper();
                    String[] arrField = { "is_done", "is_save","done_time" };
                    String[] arrValue = {arrArgument[1].ToString(),"0", DateTime.Now.ToString("s")};
                    sqLiteHelper_wrap.UpdateValues("wr_worklist", arrField, arrValue, "list_id", arrArgument[0].ToString(), "=");

                    sqLiteHelper_wrap.CloseConnection();
                    args.Result = true;
                }
                catch (Exception e)
                {
                    // No result is handed back, so the completion handler shows the failure tip.
                }
        }

        private void WorkList_RunWorkerCompleted_Handler_CheckChanged(object sender, RunWorkerCompletedEventArgs args)
        {
            // The row has already moved on screen; a failed write is told to the user.
            if (args.Result == null)
            {
                MessageTipsUtil.Show("出现错误，请稍后再试", 1000, false);
            }
        }

        private void Label_MouseDown_Done(object sender, MouseButtonEventArgs e)
        {
            this.BindWorkListDetail(sender);
        }

        /// <summary>
        /// Reads the task id from the clicked label's Tag, records it as the current task and
        /// starts the detail worker with it. Replacing a busy worker lets the newest click win,
        /// since the completion handler ignores any worker but the current one. Example: a label
        /// tagged 7 sets longListId to 7, and the worker queries list_id=7.
        /// </summary>
        private void BindWorkListDetail(object sender)
        {
            Label lbl = sender as Label;
            longListId = long.Parse(lbl.Tag.ToString());

            if (WorkList_BgWorker_BindDetail.IsBusy)
            {
                WorkList_BgWorker_BindDetail = null;
                WorkList_BgWorker_BindDetail = new BackgroundWorker();
                this.WorkList_BgWorker_BindDetail.WorkerReportsProgress = true;
                this.WorkList_BgWorker_BindDetail.WorkerSupportsCancellation = true;
                this.WorkList_BgWorker_BindDetail.DoWork += new DoWorkEventHandler(WorkList_DoWork_Handler_BindDetail);
                this.WorkList_BgWorker_BindDetail.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkList_RunWorkerCompleted_Handler_BindDetail);
            }

            WorkList_BgWorker_BindDetail.RunWorkerAsync(longListId);
        }

        /// <summary>
        /// Uses the same start logic as BindWorkListDetail, with the id given directly; it is
        /// called after the open list loads.
        /// </summary>
        private void BindWorkListDetail_ById(long wl_id)
        {
            longListId = wl_id;

            if (WorkList_BgWorker_BindDetail.IsBusy)
            {
                WorkList_BgWorker_BindDetail = null;
                WorkList_BgWorker_BindDetail = new BackgroundWorker();
                this.WorkList_BgWorker_BindDetail.WorkerReportsProgress = true;
                this.WorkList_BgWorker_BindDetail.WorkerSupportsCancellation = true;
                this.WorkList_BgWorker_BindDetail.DoWork += new DoWorkEventHandler(WorkList_DoWork_Handler_BindDetail);
                this.WorkList_BgWorker_BindDetail.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkList_RunWorkerCompleted_Handler_BindDetail);
            }

            WorkList_BgWorker_BindDetail.RunWorkerAsync(longListId);
        }



        /// <summary>
        /// Reads the title and content for one list_id and hands them back as a two-element array.
        /// </summary>
        private void WorkList_DoWork_Handler_BindDetail(object sender, DoWorkEventArgs args)
        {
            try
            {
                SQLiteHelper sqLiteHelper_wrap = new SQLiteHelper();
                // The id is the long handed over at start, so the concatenated text is always a
                // plain number.
                String strSQL_wrap = "SELECT  title,content  FROM wr_worklist  where list_id=" + args.Argument.ToString();
                SQLiteDataReader drList = sqLiteHelper_wrap.ExecuteQuery(strSQL_wrap);

                // When no row matches, no result is handed back and the title and content from the
                // previous load stay in the fields.
                if (drList.Read())
                {
                    args.Result = new object[] { drList["title"].ToString(), drList["content"].ToString() };
                }

                sqLiteHelper_wrap.CloseConnection();

            }
            catch (Exception e)
            {

            }
        }

        private void WorkList_RunWorkerCompleted_Handler_BindDetail(object sender, RunWorkerCompletedEventArgs args)
        {
            // A worker replaced by a later click shows nothing, so the boxes always hold the
            // current id's task.
            if (sender != WorkList_BgWorker_BindDetail)
            {
                return;
            }
            if (args.Result != null)
            {
                strTitle_Detail = (string)((object[])args.Result)[0];
                strContent_Detail = (string)((object[])args.Result)[1];
            }

            this.TbWorkList_Title.Text = strTitle_Detail;

            // The rich text box is rebuilt as one paragraph holding the whole content in a single
            // run, so any earlier formatting is dropped.
            RtbWorkList_Detail.Document.Blocks.Clear();

            System.Windows.Documents.Run run = new System.Windows.Documents.Run(strContent_Detail);
            System.Windows.Documents.Paragraph para = new System.Windows.Documents.Paragraph();
            para.Inlines.Add(run);
            RtbWorkList_Detail.Document.Blocks.Add(para);
        }

        /// <summary>
        /// Re-raises the wheel turn as a MouseWheel event on svWorkList, with this sender as its
        /// source, so the outer viewer receives wheel turns made over inner elements.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = UIElement.MouseWheelEvent;
            eventArg.Source = sender;
            this.svWorkList.RaiseEvent(eventArg);
        }

        /// <summary>
        /// Save writes the current title and text of the task in longListId.
        /// </summary>
        private void BtnWorkList_Save_Click(object sender, RoutedEventArgs e)
        {
            AutoSaveUpdate();
        }

        private string selectedLineOfBusinessTag = string.Empty;

        /// <summary>
        /// Title and text read from the boxes by the last AutoSaveUpdate.
        /// </summary>
        String strTitle_Update = "";
        String strContent_Update = "";

        /// <summary>
        /// Reads the title box and the rich text, shows the new title in whichever list holds
        /// longListId, then starts a worker to write both to the database. Example: editing task 9,
        /// found at index 2 of the open list, replaces row 2 with the same object carrying the new
        /// title.
        /// </summary>
        private void AutoSaveUpdate()
        {
            try
            {
                strTitle_Update = TbWorkList_Title.Text;

                TextRange textRange;
                textRange = new TextRange(this.RtbWorkList_Detail.Document.ContentStart, this.RtbWorkList_Detail.Document.ContentEnd);
                strContent_Update = textRange.Text;
                // The document's text ends with the break of its last paragraph, which is not content.
                if (strContent_Update.EndsWith("\r\n"))
                {
                    strContent_Update = strContent_Update.Substring(0, strContent_Update.Length - 2);
                }

                // If the id is not in the finished list, the loop ends with intDel equal to Count
                // and item still this fresh object. The title set below then touches no shown row,
                // and the guard skips the swap.
                WorkListUtil item = new WorkListUtil();
                int intDel = 0;
               
                //修改已完成列表中显示
                foreach (WorkListUtil p in List_WorkList_Done)
                {
                   
                    
                    if (p.Id == longListId)
                    {
                        item = p;
                        break;
                    }
                    intDel++;
                }

                item.Title = strTitle_Update;
               
                //ObservableCollection必须先移除再追加，用graph.Children["中文"].SetValue(Image.SourceProperty, img);不能够触发ListProperty的变化
                if (intDel < List_WorkList_Done.Count)
                {
                    List_WorkList_Done.RemoveAt(intDel);
                    List_WorkList_Done.Insert(intDel, item);
                }

                // item is not reset here. If the id is missing from the open list, the next title
                // set goes to the row found above or to the fresh object, and either one already
                // carries that title.
                intDel = 0;

                //修改未完成列表中显示
                foreach (WorkListUtil p in List_WorkList_OnDo)
                {


                    if (p.Id == longListId)
                    {
                        item = p;
                        break;
                    }
                    intDel++;
                }

                item.Title = strTitle_Update;

               
                // Removing and then inserting at the same index makes the collection raise change
                // events, since the row itself raises none.
                if (intDel < List_WorkList_OnDo.Count)
                {
                    List_WorkList_OnDo.RemoveAt(intDel);
                    List_WorkList_OnDo.Insert(intDel, item);
                }


                // Same replace-if-busy rule as the tick handlers. The worker gets the id, title and
                // text as they are now, so a later click or save cannot change what it writes.
                if (WorkList_BgWorker_SaveUpdate.IsBusy)
                {
                    WorkList_BgWorker_SaveUpdate = null;
                    WorkList_BgWorker_SaveUpdate = new BackgroundWorker();
                    this.WorkList_BgWorker_SaveUpdate.WorkerReportsProgress = false;
                    this.WorkList_BgWorker_SaveUpdate.WorkerSupportsCancellation = true;
                    this.WorkList_BgWorker_SaveUpdate.DoWork += new DoWorkEventHandler(WorkList_DoWork_Handler_SaveUpdate);
                    this.WorkList_BgWorker_SaveUpdate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkList_RunWorkerCompleted_Handler_SaveUpdate);
                }

                WorkList_BgWorker_SaveUpdate.RunWorkerAsync(new object[] { longListId, strTitle_Update, strContent_Update });
            }
            catch (Exception e)
            {
                MessageTipsUtil.Show("出现错误，请稍后再试", 1000, false);
            }
        }

        /// <summary>
        /// Writes the title, the content and is_save 0 to the row with the given list_id.
        /// </summary>
        private void WorkList_DoWork_Handler_SaveUpdate(object sender, DoWorkEventArgs args)
        {
            try
            {
                // The argument holds the id, title and text taken when Save was clicked.
                object[] arrArgument = (object[])args.Argument;
                SQLiteHelper sqLiteHelper_wrap = new SQLiteHelper();
                String[] arrField = { "title", "content","is_save" };
                String[] arrValue = { (String)arrArgument[1], (String)arrArgument[2], "0" };
                sqLiteHelper_wrap.UpdateValues("wr_worklist", arrField, arrValue, "list_id", arrArgument[0].ToString(), "=");

                sqLiteHelper_wrap.CloseConnection();
                args.Result = true;
            }
            catch (Exception e)
            {
                // No result is handed back, so the completion handler shows the failure tip.
            }
        }

        private void WorkList_RunWorkerCompleted_Handler_SaveUpdate(object sender, RunWorkerCompletedEventArgs args)
        {
            // Shown once the database write has finished.
            if (args.Result == null)
            {
                MessageTipsUtil.Show("出现错误，请稍后再试", 1000, false);
                return;
            }
            MessageTipsUtil.Show("保存成功", 800, false);
        }


        /// <summary>
        /// Opens the new-task dialog modally. On OK it reads, on the UI thread, the open rows whose
        /// list_id is above intMaxId, which are the ones added since the last load, and puts each
        /// one at the top of the open list.
        /// </summary>
        private void BtnWorkList_New_Click(object sender, RoutedEventArgs e)
        {
            Fm_NewWork fm_work = new Fm_NewWork();
            fm_work.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (fm_work.ShowDialog() == true)
            {
                SQLiteHelper sqLiteHelper_wrap = new SQLiteHelper();
                // intMaxId is this page's own int, so the concatenated query holds only a number.
                String strSQL_wrap = "SELECT  list_id,title FROM wr_worklist  where is_done=0 and list_id>"+this.intMaxId.ToString()+"   order by done_time desc";
                SQLiteDataReader drList = sqLiteHelper_wrap.ExecuteQuery(strSQL_wrap);


                while (drList.Read())
                {

                    WorkListUtil item = new WorkListUtil();
                    item.Id = int.Parse(drList["list_id"].ToString());
                    item.Title = drList["title"].ToString();
                    item.IsChecked = false;

                    // Each row is inserted at index 0, so the rows end in the reverse of the query
                    // order. Rows read as 14 then 13 leave 13 on top.
                    List_WorkList_OnDo.Insert(0,item); 
                    
                    // Raising intMaxId makes the next New lookup skip these rows.
                    if (intMaxId < item.Id)
                    {
                        intMaxId = item.Id;
                    }

                    total_ondo++;
                   
                }

                sqLiteHelper_wrap.CloseConnection();
            }

            // Runs even when the dialog is cancelled, which only rewrites the same counts.
            setTopStatus();
        }

        /// <summary>
        /// Writes the open and finished counts into the two status text blocks.
        /// </summary>
        private void setTopStatus()
        {
            this.tbOnDo.Text = "共有" + total_ondo.ToString() + "项未完成工作";
            this.tbDone.Text = "已完成" + total_done.ToString() + "项工作";
        }

        /// <summary>
        /// Save is enabled only while the title box is not empty, so the button cannot save an
        /// empty title.
        /// </summary>
        private void TbWorkList_Title_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TbWorkList_Title.Text.Length > 0)
            {
                this.BtnWorkList_Save.IsEnabled = true;
            }
            else
            {
                this.BtnWorkList_Save.IsEnabled = false;
            }
        }

        /// <summary>
        /// Export needs a logged-in user who is also VIP; otherwise a tip is shown and nothing
        /// opens. The export window is shown without blocking, unlike the new-task dialog.
        /// </summary>
        private void BtnWorkList_Export_Click(object sender, RoutedEventArgs e)
        {

            if (!UserUtil.HasLogin())
            {
                MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_LOGIN, 1000, false);
                return;
            }
            else
            {
                if (UserUtil.IsVip() == false)
                {
                    MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_VIP, 1000, false);
                    return;
                }
            }

            Fm_WorkList_Export fm_wl_e = new Fm_WorkList_Export();
            fm_wl_e.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            fm_wl_e.Show();
        }

    }
}
