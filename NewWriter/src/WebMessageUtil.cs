/*
 * Plain data holders: a total count with a list of WebMessageItem, each carrying an id, title,
 * body and creation time as text.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Web;

namespace NewWriter
{
    public class WebMessageUtil
    {
        public int total = 0;
        public List<WebMessageItem> result;
    }

    public class WebMessageItem
    {
        public int MsgId = 0;
        public string MsgTitle;
        public string MsgBody;
        public string CreateTime;
    }
}
