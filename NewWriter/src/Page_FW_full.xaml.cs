/*
 * Hosts a web browser page inside Page_FanWen's content-sharing tab. RefreshContent ignores the
 * search word, navigates the browser to a fixed address and clears the main window's full-content
 * change flag, which it reaches through two levels of ParentWindow. SuppressScriptErrors turns
 * script error dialogs on or off by setting Silent on the browser's underlying COM object through
 * reflection.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Reflection;

namespace NewWriter
{
    /// <summary>
    /// Page_fw_full.xaml 的交互逻辑
    /// </summary>
    public partial class Page_FW_full : Page
    {
        //所属父窗体
        private Page_FanWen _parentWin;
        public Page_FanWen ParentWindow
        {
            get { return _parentWin; }
            set { _parentWin = value; }
        }

        public Page_FW_full()
        {
            InitializeComponent();

            
        }

        //搜索
        public void RefreshContent(string strSearch)
        {

            var str = "http://www.baidu.com";
            wbFull.Navigate(new Uri(str));
            // ParentWindow, and its own ParentWindow, must be set first; the flag is cleared as
            // soon as navigation starts, not when the page finishes loading.
            _parentWin.ParentWindow.IsFanWen_Changed_Full = false;

            return;
        }



        private void WebBrowserOnNavigated(object sender, NavigationEventArgs e)
        {
        }
        private void WebBrowserOnNewWindow(object sender, CancelEventArgs e)
        {
        }


        //设置是否隐藏JS脚本错误提示
        public void SuppressScriptErrors(WebBrowser wb, bool Hide)
        {
            // Reads a private field of the WPF WebBrowser; if the field is absent or its value is
            // null, the method returns without changing anything.
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
            {
                return;
            }
            object objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null)
            {
                return;
            }
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { Hide });
        }
    }
}
