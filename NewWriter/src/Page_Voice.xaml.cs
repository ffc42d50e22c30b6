/*
 * Shows the voice page's help text: getHelpWord reads the RTF file at run time and passes its text
 * to RtfUtil.LoadRtf_FromString to fill RtbHelp.
 */
using System;
using System.Windows.Controls;


namespace NewWriter
{
    /// <summary>
    /// 语音播报界面：显示 template\h_voice.rtf 中的说明
    /// </summary>
    public partial class Page_Voice : Page
    {
        private MainWindow _parentWin;

        public MainWindow ParentWindow
        {
            get { return _parentWin; }
            set { _parentWin = value; }
        }

        public Page_Voice()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 载入说明文字，主窗口在创建本页时调用一次；文件缺失或读取出错时留空
        /// </summary>
        public void getHelpWord()
        {
            try
            {
                // The path is built from the current working directory, not the program's folder,
                // so if the working directory changes the read fails and the box stays empty.
                string strRtfPath = System.Environment.CurrentDirectory + "\\template\\h_voice.rtf";
                string strRtfContent = System.IO.File.ReadAllText(strRtfPath);
                RtfUtil.LoadRtf_FromString(RtbHelp, strRtfContent);
            }
            catch (Exception)
            {
            }
        }
    }
}
