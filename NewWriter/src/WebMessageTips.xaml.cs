/*
 * Shows the items in webMessageItems one at a time, using nowPos as the index of the item on
 * screen. The caller must set webMessageItems before calling BindMsgInfo, because a null list
 * throws there. The Next button advances nowPos and binds again. Once the last item is shown, Next
 * is hidden and the no-more-messages label appears.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace NewWriter
{
    /// <summary>
    /// WebMessageTips.xaml 的交互逻辑
    /// </summary>
    public partial class WebMessageTips : Window
    {
        public List<WebMessageItem> webMessageItems = null;
        public int nowPos = 0;

        public WebMessageTips()
        {
            InitializeComponent();
        }

        public void BindMsgInfo()
        {
            // An empty list leaves the title, body and buttons untouched.
            if (webMessageItems.Count > 0)
            {
                int nowCount=0;

                // The loop scans the whole list to find the item at nowPos. For example, with
                // three items and nowPos 2, the third item is bound, and since 2 equals Count-1,
                // Next is hidden.
                foreach (WebMessageItem webMessageItem in webMessageItems)
                {
                    if (nowCount == nowPos)
                    {
                        LbTitle.Content = webMessageItem.MsgTitle;
                        RtfUtil.LoadRtf_FromString_Txt(RtbBody, webMessageItem.MsgBody);
                        if (nowCount == webMessageItems.Count - 1)
                        {
                            BtnNext.Visibility = Visibility.Hidden;
                            LbNoMsg.Visibility = Visibility.Visible;
                        }
                    }
                    nowCount++;
                }
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {

            // With three items, clicks move nowPos from 0 to 1 to 2. A click at 2 only hides Next
            // again.
            if (nowPos < (webMessageItems.Count - 1))
            {
                nowPos++;
                BindMsgInfo();
            }
            else
            {
                BtnNext.Visibility = Visibility.Hidden;
                LbNoMsg.Visibility = Visibility.Visible;
            }
        }
    }
}
