// Stand-in for the product's portal (sign-in, membership/billing, messages, searches, packages,
// backups); not the real portal. Usage: mono Portal.exe [port]   (default port 8710)
using System;
using System.IO;
using System.Threading;

namespace PortalStandIn
{
    class Program
    {
        static void Main(string[] args)
        {
            string strPort = args.Length > 0 ? args[0] : "8710";
            string strPrefix = "http://127.0.0.1:" + strPort + "/";
            string strData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portal-data.json");
            PortalServer server = new PortalServer(strData);
            server.Start(strPrefix);
            Console.WriteLine("Portal stand-in listening on " + strPrefix + " (data: " + strData + ")");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
