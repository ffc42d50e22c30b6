using System.Reflection;
using System.Windows;


namespace NewWriter
{
    /// <summary>
    /// 关于我们：程序名称、版本和网站地址
    /// </summary>
    public partial class Fm_AboutUs : Window
    {
        public Fm_AboutUs()
        {
            InitializeComponent();

            TbVersion.Text = "版本：" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            TbWebUrl.Text = "网址：" + UrlUtil.WebUrl;
        }
    }
}
