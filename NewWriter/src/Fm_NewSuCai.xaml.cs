using System;
using System.Windows;
using System.Windows.Controls;

namespace NewWriter
{
    /// <summary>
    /// Fm_NewSuCai.xaml 的交互逻辑
    /// </summary>
    public partial class Fm_NewSuCai : Window
    {
        private MainWindow _parentWin;
        public MainWindow ParentWindow
        {
            get { return _parentWin; }
            set { _parentWin = value; }
        }

        public Fm_NewSuCai()
        {
            InitializeComponent();

            // Every sort of Page_Local's tabs except 全部 (index 0), which is no sort of its own.
            for (int i = 1; i < CommonConfig.SortName.Length; i++)
            {
                cbSort.Items.Add(CommonConfig.SortName[i]);
            }
            cbSort.SelectedIndex = 0;
            tbContent.Focus();
        }

        /// <summary>
        /// Stores one row in wr_sucai_local, then lets the main window reload its local tabs. The
        /// sort stays selected and the text box is emptied for the next one.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            string strContent = tbContent.Text.Trim();
            if (strContent.Length <= 0)
            {
                this.lbStatus.Content = "请输入素材内容";
                MessageTipsUtil.Show(this.lbStatus.Content.ToString(), 1000, false);
                return;
            }
            try
            {
                string strSortName = cbSort.SelectedItem.ToString();

                SQLiteHelper sh = new SQLiteHelper();
                sh.InsertValues_WithC("wr_sucai_local", "content,creater_id,create_time,sort_name",
                    strContent, UserUtil.longUserId.ToString(), DateTime.Now.ToString("s"), strSortName);
                sh.CloseConnection();

                //清空数据，添加下一条
                tbContent.Text = "";
                tbContent.Focus();

                this.lbStatus.Content = "添加素材成功";
                MessageTipsUtil.Show(this.lbStatus.Content.ToString(), 1000, false);

                if (_parentWin != null)
                {
                    _parentWin.resetLocalSucaiFlag();
                    // Page_Local's 范文 tab reads this flag, which resetLocalSucaiFlag leaves alone.
                    if (strSortName.Equals("范文")) { _parentWin.IsFanWen_Changed_Local = true; }
                    _parentWin.refreshContentPanel();
                }
            }
            catch (Exception)
            {
                this.lbStatus.Content = "出现错误，请稍后再试";
                MessageTipsUtil.Show(this.lbStatus.Content.ToString(), 1000, false);
            }
        }
    }
}
