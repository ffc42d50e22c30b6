// Stand-in for writerupdate.exe, the update program that 6点公文伴侣 starts from 帮助 > 检查更新.
// The real updater is another program; this one only shows that it was started.
using System;

namespace WriterUpdateStandIn
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("writerupdate (stand-in) started at " + DateTime.Now.ToString("s") + "; no update is fetched.");
        }
    }
}
