using System;
using System.Net.NetworkInformation;
using ManagedNativeUtilities;

namespace Alririo.CareCenter.ACCUtilities
{
    public class NetWorkStatus
    {

        /// <summary>
        /// Frees the native helper only if IsNetworkAvailable has run since the last release, so
        /// repeated calls do nothing.
        /// </summary>
        public static void Release()
        {
            if (bNetworkUtilityIsUsed)
            {
                ManagedNativeUtilities.NetworkUtility.Instance.Release();
                bNetworkUtilityIsUsed = false;
            }
        }

        /// <summary>
        /// Check if network is connected
        /// </summary>
        /// <param name="minimumSpeed">Minimum network speed that caller want</param>
        /// <param name="runPing">If TRUE, run ping test after speed test</param>
        public static bool IsNetworkAvailable(long minimumSpeed = 0, bool runPing = false)
        {
            // Set before the native call, so Release frees the helper even when IsConnected
            // returns false or throws.
            bNetworkUtilityIsUsed = true;

            if (!ManagedNativeUtilities.NetworkUtility.Instance.IsConnected())
            {
                return false;
            }
            else if(minimumSpeed == 0)
                return true;           

            // Speed is in bits per second, so a minimumSpeed of 100000000 keeps only adapters of
            // 100 Mbit/s or more.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // discard because of standard reasons   
                if ((nic.OperationalStatus != OperationalStatus.Up) || 
                    (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) ||
                    (nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel) || (nic.Speed < minimumSpeed))
                    continue;
                // discard virtual cards (virtual box, virtual pc, etc.)
                if ((nic.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (nic.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0))
                    continue;
                // discard "Microsoft Loopback Adapter", it will not show as NetworkInterfaceType.Loopback but as Ethernet Card.
                if (nic.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                    continue;
                
                if (runPing)
                {
                    if (PingCheck())
                    {
                        return true;
                    }
                }
                else
                    return true;
            }

            return false;
        }

        public static bool PingCheck()
        {
            // Serializes callers so the shared host list is filled only once.
            lock (_pingLockObject)
            {
                Ping pingSender = new Ping();

                // The host list is kept between calls, and the configuration is read again only
                // while the list is still empty.
                if (lIP.Count == 0)
                {
                    Config.GetConfig(Config.Config_Type.NetworkList, ref lIP);
                }
                // If the .config don't have network ip parameters, use below addresses to do ping
                if (lIP.Count <= 0)
                {
                    // Google DNS servers
                    lIP.Add("8.8.8.8");
                    lIP.Add("8.8.4.4");
                    // Telstra DNS servers
                    lIP.Add("ns1.telstra.net");
                    // OpenDNS DNS servers
                    lIP.Add("DNSResolvers.com");
                    lIP.Add("139.130.4.5");
                    lIP.Add("208.67.222.222");
                }

                // Hosts are tried in order and each failure can take up to 5 seconds, so the six
                // fallback hosts can block for about 30 seconds while holding the lock.
                foreach (string susAddress in lIP)
                {
                    try
                    {
                        PingReply reply = pingSender.Send(susAddress, 5000); // timeout 5 secs.
                        if (reply.Status == IPStatus.Success)
                        {
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors such as unresolvable host names are logged, and the next host is
                        // tried.
                        LogDebug.Log.d(_sLogPrefix + "PingCheck", ex);
                    }
                }
            }

            return false;
        }

        static private string _sLogPrefix = "NetWorkStatus, ";
        static private bool bNetworkUtilityIsUsed = false;
        static private System.Collections.Generic.List<string> lIP = new System.Collections.Generic.List<string>();
        static private object _pingLockObject = new object();
    }
}
