/*
 * Help window whose only behavior is loading its XAML layout.
 */
using System.Windows;


namespace NewWriter
{
    public partial class Fm_Help_Gzh : Window
    {
        public Fm_Help_Gzh()
        {
            InitializeComponent();            
        }      

    }

}
