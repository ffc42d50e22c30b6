/*
 * Declares the internal class WorkListUtil, which has no members.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Web;

namespace NewWriter
{
    class WorkListUtil
    {
    }
}
