/*
 * A WPF page whose buttons each create a new Word document or Excel workbook from a template file
 * shipped with the program, in a newly started Office instance. Each click handler only picks a
 * relative template path and passes it to one of two helpers. The helper checks login, then VIP
 * status, through UserUtil, starts Office through COM interop, adds a document based on the
 * template and makes Office visible. Problems are shown as short tips through MessageTipsUtil
 * instead of being thrown. The only state kept between clicks is the field holding the last Word
 * instance started.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Reflection;


namespace NewWriter
{
    /// <summary>
    /// 格式模板界面
    /// </summary>
    public partial class Page_GeShi : Page
    {
        /// <summary>
        /// Replaced on every OpenNewWordTemplate call. The code never closes or quits the earlier
        /// instance, so each click leaves its own Word window open for the user.
        /// </summary>
        private Microsoft.Office.Interop.Word.Application m_word;

        private MainWindow _parentWin;

        /// <summary>
        /// Nothing in this page reads the parent window; its creator sets it.
        /// </summary>
        public MainWindow ParentWindow
        {
            get { return _parentWin; }
            set { _parentWin = value; }
        }

        public Page_GeShi()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a copy of the wheel event with the same device, timestamp and delta and raises it
        /// on svLeft as MouseWheelEvent, with the scrolled control as source, so that svLeft
        /// receives the scroll as well. The original event is not marked handled, so it still
        /// continues on its own route.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            MouseWheelEventArgs eventArg =
                new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            svLeft.RaiseEvent(eventArg);
        }

        /// <summary>
        /// The checks run in order: a user who is not logged in gets the login tip, a logged-in
        /// user without VIP gets the VIP tip, and Word starts only when both checks pass.
        /// strFileName must begin with a backslash because it is joined straight onto
        /// Environment.CurrentDirectory. For example, C:\App plus \template\xx_1.docx gives
        /// C:\App\template\xx_1.docx. The result depends on the process working directory, not on
        /// the folder that holds the executable.
        /// </summary>
        private void OpenNewWordTemplate(String strFileName)
        {
            if (UserUtil.HasLogin())
            {
                if (UserUtil.IsVip())
                {
                    try
                    {
                        m_word = new Microsoft.Office.Interop.Word.Application();

                        object objTemplate = Environment.CurrentDirectory + strFileName;

                        // Documents.Add with a template argument creates a new, unsaved document
                        // based on that file, so the template itself is never opened for editing.
                        // Missing.Value leaves the other optional arguments at their defaults.
                        m_word.Documents.Add(ref objTemplate, Missing.Value, Missing.Value, Missing.Value); // 打开模板
                        // A Word instance started through interop stays hidden until Visible is
                        // set, so without this line the document would exist but not be seen.
                        m_word.Visible = true;
                    }
                    catch (Exception)
                    {
                        MessageTipsUtil.Show("打开Word文档出错", 1000, false);
                    }
                }
                else
                {
                    MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_VIP, 1000, false);
                    return;
                }
            }
            else
            {
                MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_LOGIN, 1000, false);
            }
        }

        /// <summary>
        /// Uses the same login and VIP checks and the same path rule as the Word helper. It starts
        /// a separate Excel instance on every call and keeps no reference to it.
        /// </summary>
        private void OpenNewExcelTemplate(String strFileName)
        {
            if (UserUtil.HasLogin())
            {
                if (UserUtil.IsVip())
                {
                    try
                    {
                        var excelApp = new Microsoft.Office.Interop.Excel.Application();

                        object objTemplate = Environment.CurrentDirectory + strFileName;
                        
                        // Workbooks.Add with a file path creates a new workbook that uses the file
                        // as its template and leaves the .xls file itself unchanged.
                        excelApp.Workbooks.Add(objTemplate); // 打开模板
                        excelApp.Visible = true;
                    }
                    catch (Exception)
                    {
                        MessageTipsUtil.Show("打开Excel表格出错", 1000, false);
                    }
                }
                else
                {
                    MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_VIP, 1000, false);
                    return;
                }
            }
            else
            {
                MessageTipsUtil.Show(CommonConfig.STR_TIP_NEED_LOGIN, 1000, false);
            }
        }

        /// <summary>
        /// Each handler below only chooses a file under \template. The file type decides the
        /// helper: .docx files go to OpenNewWordTemplate and .xls files go to OpenNewExcelTemplate.
        /// </summary>
        private void BtnXX_1_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\xx_1.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnXX_2_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\xx_2.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnXX_3_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\xx_3.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnXX_4_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\xx_4.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnSX_1_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\sx_1.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnSX_2_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\sx_2.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnSX_3_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\sx_3.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnSX_4_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\sx_4.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnXY_Hyjy_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\hyjy_1.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnXY_Tz_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\tz_1.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnXY_Han_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\han_1.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnXY_Gg_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\gg_1.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnXY_Tg_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\tg_1.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnXY_Ml_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\ml_1.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnXY_Cz_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\cz_1.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnXY_Zm_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\zm_1.docx";
            OpenNewWordTemplate(strFileName);
        }

        /// <summary>
        /// From here to BtnHW_Zxpw_Click the templates are .xls files, so they go through the Excel
        /// helper.
        /// </summary>
        private void BtnHW_Hwsc_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\hylcqd.xls";
            OpenNewExcelTemplate(strFileName);
        }

        private void BtnHW_Hyzc_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\hyzc.xls";
            OpenNewExcelTemplate(strFileName);
        }

        private void BtnHW_Jczc_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\jczc.xls";
            OpenNewExcelTemplate(strFileName);
        }

        private void BtnHW_Zxpw_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\zxpw.xls";
            OpenNewExcelTemplate(strFileName);
        }

        /// <summary>
        /// The handlers from here to the end of the class pass .docx files to the Word helper
        /// again.
        /// </summary>
        private void BtnPT_A4_1_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\A4_1.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnPT_A4_2_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\A4_2.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnPT_A4_3_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\A4_3.docx";
            OpenNewWordTemplate(strFileName);
        }

        private void BtnPT_A5_1_Click(object sender, RoutedEventArgs e)
        {
            String strFileName = @"\template\A5_3.docx";
            OpenNewWordTemplate(strFileName);
        }
    }
}
