/*
 * Creates a centred, topmost MesBoxShow for a message and shows it without waiting; the popup
 * times out and closes itself.
 */
namespace NewWriter
{
    class MessageTipsUtil
    {
        public static void Show(string strMessage, int intShowSecond = 1000, bool boolSpeak = false)
        {
            //提示语气泡
            MesBoxShow mesbox = new MesBoxShow(strMessage, intShowSecond, boolSpeak);
            mesbox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            mesbox.Topmost = true;
            mesbox.Focus();
            mesbox.Show();
        }
    }
}
