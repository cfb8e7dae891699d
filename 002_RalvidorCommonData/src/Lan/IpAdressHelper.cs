/*
 * IPv4-only address helpers built on DNS and the local network interfaces. GetIpList and IsOwnIp
 * resolve a host with Dns.GetHostEntry and keep only InterNetwork addresses, compared by their
 * string form. GetReverseDNS resolves a name with a timeout and caches the answer in a shared
 * dictionary under a lock, which ClearCash empties. GetPhysicalIPAdress and GetPhysicalIPAdresses
 * scan Ethernet and Wi-Fi interfaces that have a non-zero first gateway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Ralvidor.CommonData.Lan
{
    public class IpAdressHelper
    {
        public static string[] GetIpList(string hostName)
        {
            IPHostEntry ipEntry = Dns.GetHostEntry(hostName);
            return ipEntry.AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetwork).Select(x => x.ToString()).ToArray();
        }

        public static bool IsOwnIp(string _ip)
        {
            IPHostEntry thisHost = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in thisHost.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    // Exact text match, so a padded or differently written address does not match.
                    if (ip.ToString() == _ip)
                    {
                        return true;
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Keyed by the name as passed in; timeouts and failures are stored as an empty string, so
        /// while useCash is true they are not retried until ClearCash.
        /// </summary>
        private static Dictionary<string, string> ip_host = new Dictionary<string, string>();
        public static string GetReverseDNS(string hostName, int timeout, bool useCash = true)
        {
            // The lock covers the lookup and its wait, so concurrent callers queue behind a slow
            // lookup for up to its timeout each.
            lock (ip_host)
            {
                try
                {

                    if (useCash && ip_host.ContainsKey(hostName))
                    {
                        return ip_host[hostName];
                    }

                    var dhandler = new GetHostEntryHandler(Dns.GetHostEntry);
                    var dresult = dhandler.BeginInvoke(hostName, null, null);
                    // Timeout is in milliseconds; when it elapses the method returns an empty
                    // string without waiting for the lookup.
                    if (dresult.AsyncWaitHandle.WaitOne(timeout, false))
                    {
                        // First IPv4 address of the answer, with string.Empty passed to Return as
                        // the value when there is none.
                        string res = dhandler.EndInvoke(dresult).AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault().Return(x => x.ToString(), string.Empty);
                        if (useCash) ip_host.Add(hostName, res);
                        return res;
                    }
                    if (useCash) ip_host.Add(hostName, string.Empty);
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    if (useCash) ip_host.Add(hostName, string.Empty);
                    return string.Empty;
                }
            }
        }

        public static string GetPhysicalIPAdress()
        {
            foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                GatewayIPAddressInformation gateway = ni.GetIPProperties().GatewayAddresses.FirstOrDefault();
                // Only the first gateway of each interface is looked at.
                if (gateway==null || gateway.Address.ToString().Equals("0.0.0.0")) continue;
                if (ni.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 && ni.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                    continue;
                foreach (IPAddressInformation uniCast in ni.GetIPProperties().UnicastAddresses)
                { 
                    if (uniCast.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        // Returns the first IPv4 address of the first matching interface, in the
                        // order GetAllNetworkInterfaces gives.
                        return uniCast.Address.ToString();
                    }

                }
            }
            return string.Empty;

        }

        public static string[] GetPhysicalIPAdresses()
        {
            List<string> ips = new List<string>();
            foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                GatewayIPAddressInformation gateway = ni.GetIPProperties().GatewayAddresses.FirstOrDefault();
                if (gateway == null || gateway.Address.ToString().Equals("0.0.0.0")) continue;
                if (ni.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 && ni.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                    continue;
                foreach (IPAddressInformation uniCast in ni.GetIPProperties().UnicastAddresses)
                {
                    if (uniCast.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        // Unlike the single-address version, every IPv4 address of every matching
                        // interface is collected.
                        ips.Add(uniCast.Address.ToString());
                    }
                }
            }
            return ips.ToArray();

        }

        private delegate IPHostEntry GetHostEntryHandler(string ip);

        internal static void ClearCash()
        {
            ip_host.Clear();
        }
    }
}
