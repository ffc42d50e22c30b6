/*
 * Shows a page whose login button passes its click to the parent window's login handler;
 * ParentWindow must be set first, and any exception that handler throws is swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NewWriter
{
    /// <summary>
    /// Page_NoLogin.xaml 的交互逻辑
    /// </summary>
    public partial class Page_NoLogin : Page
    {
        private MainWindow _parentWin;
        public MainWindow ParentWindow { get { return _parentWin; } set { _parentWin = value; } }

        public Page_NoLogin()
        {
            InitializeComponent();
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _parentWin.btnLogin_Click(sender, e);
            }
            catch (Exception)
            { }
        }
    }
}
