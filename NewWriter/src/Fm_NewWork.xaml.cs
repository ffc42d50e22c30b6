/*
 * BtnOk_Click checks the title, inserts one row into wr_worklist and sets DialogResult to true,
 * which closes a window shown with ShowDialog; BtnCancel_Click sets it to false.
 */
using System;
using System.Windows;


namespace NewWriter
{
    /// <summary>
    /// 新建一项未完成工作。确定后写入 wr_worklist 并返回 true，工作清单页按 list_id 取回新行。
    /// </summary>
    public partial class Fm_NewWork : Window
    {
        public Fm_NewWork()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            string strTitle = tbTitle.Text;
            string strContent = tbContent.Text;

            // A blank or whitespace-only title is refused, but the title is stored untrimmed.
            if (strTitle.Trim().Length == 0)
            {
                MessageTipsUtil.Show("请输入工作标题", 1000, false);
                return;
            }

            try
            {
                SQLiteHelper sqLiteHelper_wrap = new SQLiteHelper();
                // done_time 为新建时间，未完成列表按它倒序排列
                sqLiteHelper_wrap.InsertValues_WithC("wr_worklist", "title,content,is_done,is_save,done_time", strTitle, strContent, "0", "0", DateTime.Now.ToString("s"));
                sqLiteHelper_wrap.CloseConnection();
            }
            catch (Exception)
            {
                MessageTipsUtil.Show("出现错误，请稍后再试", 1000, false);
                // DialogResult is left unset on failure, so the dialog stays open for another try.
                return;
            }

            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
