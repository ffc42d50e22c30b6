// PLACEHOLDER: replaced by the real window/page with its XAML.
using System.Windows;
using System.Windows.Controls;
namespace NewWriter
{
    public partial class Fm_BF_FW_FromLocal : Window
    {
        public MainWindow ParentWindow { get; set; }
        public void RefreshContent(string s) { }
        public void getHelpWord() { }
    }
}
