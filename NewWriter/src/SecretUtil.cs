/*
 * Gives the machine code that UrlUtil sends as the mac value in the login and improve addresses.
 */
using System.Net.NetworkInformation;

namespace NewWriter
{
    public class SecretUtil
    {
        /// <summary>
        /// 机器码：第一块正在工作的网卡的MAC地址，没有时为空
        /// </summary>
        public static string GetMachineCode()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                string strMac = nic.GetPhysicalAddress().ToString();
                // Adapters are checked in the order the system lists them.
                // PhysicalAddress.ToString gives bare hex digits, twelve of them for an Ethernet
                // card.
                if (nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && strMac.Length > 0)
                {
                    return strMac;
                }
            }
            return "";
        }
    }
}
