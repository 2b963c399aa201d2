/*
 * Finds the machine's wired network adapters, keeps them as EthernetAdapter objects in
 * m_DeviceList, and runs or cancels the named connectivity, IP, ping, browse and download tests on
 * them. GenerateDevices queries WMI for non-Microsoft, non-root-enumerated adapters and pairs each
 * one by GUID with a .NET NetworkInterface. It keeps a card whose interface is an up PPP link, or
 * else an Ethernet interface that passes the Bluetooth and virtual-name filters. Tests run one of
 * three ways: a single item synchronously on the caller's thread, a batch in parallel with one STA
 * thread per item, or a batch in series on one STA worker that ends with an all-done event.
 * Network address changes rebuild each matched adapter's m_HWInfo list and push it through
 * m_InfoUpdateEvent. The static hintMessage is shared by every adapter: a single-item run resets
 * its cancel flag, and every cancel cancels it.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using ADCommonType;
using DiagnosticEvent;
using DiagnosticPlugin;
using System.Threading;
using WiFiDevice;

namespace EthernetDevice
{
    /// <summary>
    /// Device manager for adapters typed "Ethernet Interface Card". The device list must be filled
    /// by GenerateDevices before the test, cancel or address-refresh methods can match anything,
    /// because all of them look adapters up in m_DeviceList by m_DeviceTypeForMulitDevice or by
    /// GUID.
    /// </summary>
    public class EthernetManager : DeviceManager
    {
        /// <summary>
        /// Being static, one hint instance built with the reconnect reminder serves every adapter
        /// and every manager instance, so resetting or cancelling it affects whichever test is
        /// currently waiting on it.
        /// </summary>
        static public HintMessage hintMessage = new HintMessage(sRemindConnect);

        /// <summary>
        /// These strings are compared exactly against DeviceTestItem.m_OptionName in every switch
        /// and if-chain below, so a caller must send these exact texts for an item to be dispatched
        /// or cancelled. STABILITY_TEST has no branch in any of them here.
        /// </summary>
        public const string CONNECTIVITY_CHECK = "Connectivity Check";
        public const string IPADDRESS_CHECK = "IP Address Check";
        public const string PING_TEST = "Ping Function Test";
        public const string BROWSE_TEST = "Browse Function Test";
        public const string DOWNLOAD_TEST = "Download Function Test";
        public const string DOWNLOAD_HUGEFILE_TEST = "Download Huge File Test";
        public const string STABILITY_TEST = "Connection Stability Test";

        /// <summary>
        /// sCancel is the message carried by every Cancelled progress event that CancelTest raises.
        /// </summary>
        public const string sFail = "User click the \"Fail\" button";
        public const string sCancel = "Cancelled by user";
        public const string sNoConnection = "No network cable was detected";
        public const string sRemindConnect = "No network cable was detected. Connect your network cable, then select \"OK\" to continue testing, or select \"Cancel\" to Fail testing.";

        /// <summary>
        /// Set only by the parallel batch path when it starts a connectivity-check thread, and
        /// cleared by CancelTest after aborting it. If several devices start connectivity checks in
        /// one batch, it holds the last one started.
        /// </summary>
        private Thread connectivityThread = null;
        /// <summary>
        /// Set true when any adapter is added and never set back to false in this class, so once an
        /// enumeration has found an adapter the flag stays true on later GenerateDevices calls.
        /// </summary>
        private bool HasEthernet = false;
        /// <summary>
        /// Records the mode passed to the most recent batch RunDeviceTestItem call.
        /// </summary>
        private bool IsParallel = false;

        /// <summary>
        /// Name fragments compared case-insensitively as substrings by VurtialAdapterFilter; an
        /// adapter name that contains any of them is dropped from enumeration.
        /// </summary>
        private List<string> VIRTUAL_NAME = new List<string> { "Microsoft Hosted Network Virtual Adapter", "Microsoft Virtual WiFi Miniport Adapter", "Virtual Ethernet Adapter", "Virtual Wireless Adapter", "Virtual Adapter" };

        /// <summary>
        /// NetworkChange events are static and are raised on system threads, so both handlers can
        /// run at the same time as a test. The subscriptions stay in place for as long as this
        /// instance lives.
        /// </summary>
        public EthernetManager()
        {
            // m_Type is the tag carried by every info, progress and all-done event this manager
            // raises.
            m_Type = "Ethernet Interface Card";
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(this.NetworkChange_NetworkAvailabilityChanged);
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(this.NetworkChange_NetworkAddressChanged);
        }

        /// <summary>
        /// Static lock that serializes the rebuilding of an adapter's m_HWInfo when address-change
        /// notifications overlap, including notifications that reach different manager instances.
        /// </summary>
        private readonly static object networkObject = new object();


        /// <summary>
        /// Rebuilds the adapter list from scratch. The adapter's index comes from iIndex, which
        /// counts added adapters across both match kinds, so three kept adapters get 0, 1 and 2 in
        /// the order WMI and NetworkInterface return them. A card with an up PPP interface is added
        /// once per matching PPP interface and never also as Ethernet. After collecting, progress
        /// forwarding and supported items are set on every adapter, and the list is returned even
        /// if WMI failed partway.
        /// </summary>
        public override List<Device> GenerateDevices()
        {
            try
            {
                // Clearing first means repeated calls replace the list rather than appending
                // duplicates of the same cards.
                m_DeviceList.Clear();
                int iIndex = 0;
                // In the C# literal the four backslashes become two in WQL, which is one escaped
                // backslash, so the LIKE pattern excludes any PNPDeviceID that starts with ROOT\
                // (software-enumerated devices). Cards whose Manufacturer is exactly 'Microsoft'
                // are excluded too.
                ManagementObjectSearcher ManagementObjectSearcher = DeviceManager.GetManagementSearcher("Win32_NetworkAdapter WHERE Manufacturer != 'Microsoft' AND NOT PNPDeviceID LIKE 'ROOT\\\\%'", "*");
                foreach (ManagementObject networkCard in ManagementObjectSearcher.Get())
                {
                    try
                    {
                        // A card is considered only when all five WMI properties are present; if
                        // any one is null, the card is skipped with no log entry.
                        if (networkCard.GetPropertyValue("Name") != null && networkCard.GetPropertyValue("MACAddress") != null && networkCard.GetPropertyValue("GUID") != null && networkCard.GetPropertyValue("Manufacturer") != null && networkCard.GetPropertyValue("AdapterTypeID") != null)
                        {
                            string sGUID = networkCard.GetPropertyValue("GUID").ToString();
                            // The interface snapshot is taken again for each card, so the GUID
                            // match uses the state at that moment.
                            NetworkInterface[] allNetworkInterface = NetworkInterface.GetAllNetworkInterfaces();
                            bool getNetInterface = false;
                            foreach (var ni in allNetworkInterface)
                            {
                                if (ni == null)
                                    break;
                                // A PPP interface of this card that is up is added, and the card
                                // then skips the Ethernet match below through the continue.
                                if (ni.Id == sGUID && ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType == NetworkInterfaceType.Ppp)
                                {
                                    HasEthernet = true;
                                    m_DeviceList.Add(new EthernetAdapter(networkCard, iIndex++, ni, m_IsACCMode));
                                    getNetInterface = true;
                                }
                            }
                            if (getNetInterface)
                                continue;
                            foreach (var ni in allNetworkInterface)
                            {
                                if (ni == null)
                                    break;
                                // An Ethernet interface is kept only if its GUID matches, its
                                // description lacks "Bluetooth", and the WMI name passes the
                                // virtual-name filter. For example, a name ending in "Virtual
                                // Ethernet Adapter" is rejected even though the interface type is
                                // Ethernet. The up status is not checked here, so a disconnected
                                // physical port is still listed.
                                if (ni.Id == sGUID && ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet && !ni.Description.Contains("Bluetooth") && VurtialAdapterFilter(networkCard["Name"].ToString()))
                                {
                                    LogDebug.Log.d("[XXXXXXXX][EthernetManager]GenerateDevice(): Has Ethernet flag set true.");
                                    HasEthernet = true;
                                    m_DeviceList.Add(new EthernetAdapter(networkCard, iIndex++, ni, m_IsACCMode));
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure while reading one card is logged and the loop moves on, so one
                        // faulty WMI object does not drop the other cards.
                        LogDebug.Log.e("[EthernetManager] GenerateDevices()", e);
                    }
                }
            }
            catch (Exception e)
            {
                // If the query itself fails, the adapters added before the failure stay in the
                // list, and the set-up below still runs on them.
                LogDebug.Log.e("[EthernetManager] GenerateDevices()", e);
            }

            // Parallel runs are declared supported whether or not any adapter was found.
            m_bIsSupportParallel = true;

            LogDebug.Log.d("[XXXXXXXX][EthernetManager]GenerateDevice(): Has Ethernet flag: " + HasEthernet.ToString());
            LogDebug.Log.d("[XXXXXXXX][EthernetManager]GenerateDevice(): ACC mode flag: " + m_IsACCMode.ToString());
            LogDebug.Log.d("[XXXXXXXX][EthernetManager]GenerateDevice(): WinPE flag: " + m_IsWinPEOS.ToString());

            // Each adapter's progress events are routed through TestProgressUpdate so listeners
            // see this manager as the sender. SetSupportTestItem receives the WinPE and ACC-mode
            // flags, which decide what each adapter offers. With an empty list, the loop does
            // nothing even when the flag stays true from an earlier run.
            if (HasEthernet)
            {
                foreach (EthernetAdapter ethernetCard in m_DeviceList)
                {
                    ethernetCard.m_TestProgressEvent += new TestProgressEventHandler(TestProgressUpdate);
                    ethernetCard.SetSupportTestItem(m_IsWinPEOS, m_IsACCMode);
                }
            }

            // Runs last, after every adapter has had its progress handler and supported items set
            // above.
            base.SetAllTestItmeList();

            return m_DeviceList;
        }

        /// <summary>
        /// Returns false as soon as the adapter name contains any VIRTUAL_NAME entry, and true
        /// otherwise. Both sides are upper-cased with the invariant culture, so "Acme virtual
        /// adapter 2" becomes "ACME VIRTUAL ADAPTER 2", contains "VIRTUAL ADAPTER", and is
        /// rejected. An empty list entry would reject every name.
        /// </summary>
        private bool VurtialAdapterFilter(string AdapterName)
        {
            foreach (var name in VIRTUAL_NAME)
            {
                if (AdapterName.ToUpperInvariant().Contains(name.ToUpperInvariant()))
                    return false;
            }
            return true;
        }



        /// <summary>
        /// Only signals a generic change (the true flag) with the type tag; no adapter data is
        /// re-read here, and the receiver must query again if it needs the details.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (m_InfoUpdateEvent != null)
                m_InfoUpdateEvent(this, new InformationUpdateEventArgs(m_Type, true));
        }

        /// <summary>
        /// Walks the current interfaces, and for each Ethernet-type one whose Id equals a listed
        /// adapter's GUID it rebuilds that adapter's info under the lock and raises a detailed
        /// update. Reaching an Ethernet interface that matches no listed adapter stops the walk and
        /// sends a generic update instead. For interfaces [known A, unknown B, known C], A is
        /// refreshed, B ends the loop, C is not refreshed, and one generic update follows.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(Object sender, EventArgs e)
        {
            // With nothing enumerated there is nothing to refresh, so only the generic update is
            // sent; a later GenerateDevices call must fill the list first.
            if (m_DeviceList == null || m_DeviceList.Count == 0)
            {
                if (m_InfoUpdateEvent != null)
                    m_InfoUpdateEvent(this, new InformationUpdateEventArgs(m_Type, true));
                return;
            }

            NetworkInterface[] NetworkInterfaceList = NetworkInterface.GetAllNetworkInterfaces();
            bool existNIC = false;
            int connectedNumber = 0;
            foreach (NetworkInterface networkInterface in NetworkInterfaceList)
            {
                if (networkInterface.NetworkInterfaceType.Equals(NetworkInterfaceType.Ethernet))
                {
                    // Reset for each Ethernet interface, so after the loop the flag reflects only
                    // the last Ethernet interface examined; if there are none at all, it stays
                    // false and a generic update is sent.
                    existNIC = false;
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        if (ethernetAdapter.m_GUID.Equals(networkInterface.Id))
                        {
                            existNIC = true;
                            connectedNumber++;
                            lock (networkObject)
                            {
                                LogDebug.Log.d("[EthernetManager] NetworkAddressChanged() Inferface ID: " + networkInterface.Id);
                                // The info list is emptied before it is rebuilt. Entries are then
                                // appended in a fixed order: gateways, addresses, mask and speed
                                // (only when the link is up), then DNS entries, then the eight
                                // fixed entries at the end.
                                ethernetAdapter.m_HWInfo.Clear();

                                #region    get the network info
                                //Get info from WMI
                                try
                                {
                                    // Unlike GenerateDevices, this query has no filter; it scans
                                    // every adapter and copies the five fields from the first one
                                    // whose GUID equals the interface Id. The GUID comparison is
                                    // an exact, case-sensitive string match. If NetEnabled is
                                    // missing, ToString throws after the earlier fields are
                                    // already updated, and the catch below keeps those updates.
                                    ManagementObjectSearcher networkAdapter = DeviceManager.GetManagementSearcher("Win32_NetworkAdapter", "*");
                                    foreach (ManagementObject networkCard in networkAdapter.Get())
                                    {
                                        if (networkCard.GetPropertyValue("Name") != null && networkCard.GetPropertyValue("MACAddress") != null && networkCard.GetPropertyValue("GUID") != null && networkCard.GetPropertyValue("Manufacturer") != null && networkCard.GetPropertyValue("AdapterTypeID") != null && networkCard.GetPropertyValue("GUID").Equals(networkInterface.Id))
                                        {
                                            ethernetAdapter.m_Name = networkCard.GetPropertyValue("Name").ToString();
                                            ethernetAdapter.m_GUID = networkCard.GetPropertyValue("GUID").ToString();
                                            ethernetAdapter.m_Manufacturer = networkCard.GetPropertyValue("Manufacturer").ToString();
                                            ethernetAdapter.m_MACAddress = networkCard.GetPropertyValue("MACAddress").ToString();
                                            ethernetAdapter.m_IsNetEnable = networkCard.GetPropertyValue("NetEnabled").ToString();
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogDebug.Log.e("[EthernetManager] NetworkAddressChanged() WMI ", ex);
                                }
                                //Get Driver Version by DevieID
                                try
                                {
                                    // The driver record is chosen by comparing DeviceName with the
                                    // adapter name just refreshed from WMI; the first equal name
                                    // supplies both the driver version and the hardware IDs. If no
                                    // name matches, both fields keep their previous values.
                                    List<WmiPnPSignedDriver> drvList = DeviceManager.GetOneDeviceClassDriverData(DeviceClass.NET);
                                    // This continue applies to the loop over m_DeviceList, leaving
                                    // the lock and the try. With an empty driver list, the rest of
                                    // this refresh is skipped: no DHCP, IP or DNS data is read, no
                                    // update event is sent for this adapter, and its info list
                                    // stays empty. The walk then goes on to the remaining
                                    // adapters.
                                    if (drvList.Count == 0)
                                        continue;
                                    foreach (WmiPnPSignedDriver drv in drvList)
                                    {
                                        if (drv.DeviceName == ethernetAdapter.m_Name)
                                        {
                                            ethernetAdapter.m_DriverVersion = drv.DriverVersion;
                                            ethernetAdapter.m_HWIDs = DeviceManager.GetOneDriverHardwareIDs(drv.DeviceID, true);
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogDebug.Log.e("[EthernetManager] NetworkAddressChanged() Driver Version & HardWare ID ", ex);
                                }
                                //Get ip info from NetworkInterface
                                try
                                {
                                    // m_IsDHCPEnable is set to "Yes" only when DHCP is on;
                                    // otherwise it keeps its previous value. The collection read
                                    // next holds DHCP server addresses, and only its first entry
                                    // is stored; an empty collection leaves m_DHCPAddress
                                    // unchanged.
                                    if (networkInterface.GetIPProperties().GetIPv4Properties().IsDhcpEnabled)
                                        ethernetAdapter.m_IsDHCPEnable = "Yes";
                                    IPAddressCollection dnsServer = networkInterface.GetIPProperties().DhcpServerAddresses;
                                    if (dnsServer.Count != 0)
                                        ethernetAdapter.m_DHCPAddress = dnsServer[0].ToString();
                                }
                                catch (Exception ex)
                                {
                                    LogDebug.Log.e("[EthernetManager] NetworkAddressChanged() DHCP ", ex);
                                }
                                // Address, gateway and speed details are gathered only for an up
                                // link; a down link has those fields blanked in the else branch
                                // and gets no entries for them.
                                if (networkInterface.OperationalStatus == OperationalStatus.Up)
                                {
                                    try
                                    {
                                        GatewayIPAddressInformationCollection gatewayIPAddress = networkInterface.GetIPProperties().GatewayAddresses;
                                        // Any gateway that is not IPv6 link-local, including a
                                        // global IPv6 one, goes to the IPv4 field. Each gateway
                                        // appends its own entry while the field keeps only the
                                        // last one, so two IPv4 gateways yield two entries and the
                                        // second one's address in m_IPV4GatewayAddress.
                                        foreach (var gip in gatewayIPAddress)
                                        {
                                            if (!gip.Address.IsIPv6LinkLocal)
                                            {
                                                ethernetAdapter.m_IPV4GatewayAddress = gip.Address.ToString();

                                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 Default Gateway", ethernetAdapter.m_IPV4GatewayAddress, m_Type));
                                            }
                                            else
                                            {
                                                ethernetAdapter.m_IPV6GatewayAddress = gip.Address.ToString();

                                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV6 Default Gateway", ethernetAdapter.m_IPV6GatewayAddress, m_Type));
                                            }
                                        }

                                        UnicastIPAddressInformationCollection unicastIPAddress = networkInterface.GetIPProperties().UnicastAddresses;
                                        // InterNetwork addresses fill the IPv4 address and mask,
                                        // and every other family is treated as IPv6. As with
                                        // gateways, every address adds entries but the fields keep
                                        // the last one of each kind.
                                        foreach (var uac in unicastIPAddress)
                                        {
                                            if (uac.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                            {
                                                ethernetAdapter.m_IPV4Address = uac.Address.ToString();
                                                ethernetAdapter.m_Mask = uac.IPv4Mask.ToString();

                                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 Address", ethernetAdapter.m_IPV4Address, m_Type));
                                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.SubnetMask, "Subnet Mask", ethernetAdapter.m_Mask, m_Type));
                                            }
                                            else
                                            {
                                                ethernetAdapter.m_IPV6Address = uac.Address.ToString();

                                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV6 Address", ethernetAdapter.m_IPV6Address, m_Type));
                                            }
                                        }

                                        // Native adapter entries for the IPv4 family are paired
                                        // with the interface by an exact Description match. Speed
                                        // is the transmit link speed divided by 1,000,000 and
                                        // suffixed with Mbps, so 1000000000 gives "1000Mbps" and
                                        // 2500000 gives "2.5Mbps"; the decimal separator follows
                                        // the current culture.
                                        IPIntertop.IP_ADAPTER_ADDRESSES[] adapters = IPIntertop.GetIPAdapters(IPIntertop.FAMILY.AF_INET);
                                        foreach (IPIntertop.IP_ADAPTER_ADDRESSES adapter in adapters)
                                        {
                                            if (adapter.Description == networkInterface.Description)
                                            {
                                                ethernetAdapter.m_Speed = ((Double)adapter.TrasmitLinkSpeed / 1000000.0).ToString() + "Mbps";
                                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Speed, "Speed", ethernetAdapter.m_Speed, m_Type));
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogDebug.Log.e("[WiFiManager] NetworkAddressChanged() Gateway Address & IP Address(Both IPv4 & IPv6) & Speed ", ex);
                                    }
                                }
                                else
                                {
                                    // These fields are cleared so that stale addresses from an
                                    // earlier up state are not kept in the adapter after the link
                                    // goes down.
                                    ethernetAdapter.m_IPV4GatewayAddress = string.Empty;
                                    ethernetAdapter.m_IPV6GatewayAddress = string.Empty;
                                    ethernetAdapter.m_IPV4Address = string.Empty;
                                    ethernetAdapter.m_IPV6Address = string.Empty;
                                    ethernetAdapter.m_Speed = string.Empty;
                                }
                                try
                                {
                                    // Backslashes and single quotes are escaped so the GUID can
                                    // sit inside the quoted WQL literal; for example a'b becomes
                                    // a\'b. A null GUID is turned into an empty string so Replace
                                    // is never called on null.
                                    string settingId = (ethernetAdapter.m_GUID ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                                    ManagementObjectSearcher dnsSearcher = new ManagementObjectSearcher(@"root\CIMV2", String.Format("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE SettingID = '{0}'", settingId));
                                    foreach (ManagementObject dnsinfo in dnsSearcher.Get())
                                    {
                                        // Each matching configuration may add one "DNS Domain"
                                        // entry and one "DNS Server" entry per address in
                                        // DNSServerSearchOrder, in the order WMI lists them.
                                        if (dnsinfo["DNSDomain"] != null)
                                        {
                                            ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "DNS Domain", dnsinfo["DNSDomain"].ToString(), m_Type));
                                        }
                                        if (dnsinfo["DNSServerSearchOrder"] != null)
                                        {
                                            string[] dns = (string[])dnsinfo["DNSServerSearchOrder"];
                                            foreach (string address in dns)
                                            {
                                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "DNS Server", address, m_Type));
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogDebug.Log.e("[EthernetManager] NetworkAddressChanged() DNS ", ex);
                                }
                                #endregion

                                #region    put the info into the invoke message

                                // These eight entries are always appended when this point is
                                // reached, even when the refresh above failed, using whatever
                                // values the adapter fields hold at that moment.
                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.ModelName, "Model Name", ethernetAdapter.m_Name, m_Type));
                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.HardwareID, "HardWare ID(s)", ethernetAdapter.m_HWIDs, m_Type));
                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.DriverVersion, "Driver Version", ethernetAdapter.m_DriverVersion, m_Type));
                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Manufacturer, "Manufacturer", ethernetAdapter.m_Manufacturer, m_Type));
                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.MACAddress, "MAC Address", ethernetAdapter.m_MACAddress, m_Type));
                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 DHCP Server", ethernetAdapter.m_DHCPAddress, m_Type));
                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.NetEnable, "Net Enable", ethernetAdapter.m_IsNetEnable, m_Type));
                                ethernetAdapter.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.NetEnable, "DHCP Enable", ethernetAdapter.m_IsDHCPEnable, m_Type));
                                LogDebug.Log.d("[EthernetManager] NetworkAddressChanged() Count of HWInfo: " + ethernetAdapter.m_HWInfo.Count);
                                // The detailed update carries the adapter's device id and its
                                // rebuilt info list, and it is raised while the lock is still
                                // held.
                                if (m_InfoUpdateEvent != null)
                                    m_InfoUpdateEvent(this, new InformationUpdateEventArgs(m_Type, ethernetAdapter.m_DeviceTypeForMulitDevice, ethernetAdapter.m_HWInfo));
                                #endregion
                            }

                            // Only the first adapter with this GUID is refreshed for each
                            // interface.
                            break;
                        }
                    }

                    // An Ethernet interface that matches no listed adapter ends the scan of all
                    // remaining interfaces.
                    if (!existNIC)
                        break;
                }
            }

            // Covers both cases where no detailed update describes the last Ethernet interface: it
            // was unmatched, or there were no Ethernet interfaces at all.
            if (!existNIC)
            {
                if (m_InfoUpdateEvent != null)
                    m_InfoUpdateEvent(this, new InformationUpdateEventArgs(m_Type, true));
            }
        }


        /// <summary>
        /// Re-raises an adapter's progress event with this manager as the sender and the event
        /// arguments unchanged.
        /// </summary>
        private void TestProgressUpdate(object source, TestProgressEventArgs e)
        {
            m_TestProgressEvent(this, e);
        }

        /// <summary>
        /// Runs one item for one device on the calling thread: the matching adapter's THREAD_
        /// method is called directly, so this returns only when that test does. The base method
        /// runs first, then the device is looked up by its multi-device id. An option name with no
        /// case, such as STABILITY_TEST, does nothing after these steps.
        /// </summary>
        public override void RunDeviceTestItem(TestType testType, DeviceTestItem testItem, SelectDevice deviceItem)
        {
            base.RunDeviceTestItem(testType, testItem, deviceItem);

            bool exist = false;
            foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
            {
                if (ethernetAdapter.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                {
                    exist = true;
                    break;
                }
            }

            // A device that is no longer enumerated is reported as NoDevice at 100% rather than
            // failing silently.
            if (!exist)
            {
                if (m_TestProgressEvent != null)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, deviceItem.m_DeviceTypeForMulitDevice, testItem.m_OptionName, 100, testItem.m_OptionName, "No Device", TestProgressEventArgs.TestStatus.NoDevice));
                return;
            }

            // Each case resets the shared hint's cancel flag before starting, so a Cancel left
            // over from an earlier test does not end this one at once. Then it runs the first
            // adapter whose id matches.
            switch (testItem.m_OptionName)
            {
                case CONNECTIVITY_CHECK:
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                        {
                            hintMessage.ResetCancelFlag();
                            ethernetAdapter.THREAD_CONNECTIVITY_CHECK();
                            break;
                        }
                    }
                    break;
                case IPADDRESS_CHECK:
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        // Same match as the other cases, written as a skip on mismatch.
                        if (ethernetAdapter.m_DeviceTypeForMulitDevice != deviceItem.m_DeviceTypeForMulitDevice)
                            continue;

                        hintMessage.ResetCancelFlag();
                        ethernetAdapter.THREAD_IPADDRESS_CHECK();
                        break;
                    }
                    break;
                case PING_TEST:
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                        {
                            hintMessage.ResetCancelFlag();
                            ethernetAdapter.THREAD_PING_TEST();
                            break;
                        }
                    }
                    break;
                case BROWSE_TEST:
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                        {
                            hintMessage.ResetCancelFlag();
                            ethernetAdapter.THREAD_BROWSE_TEST();
                            break;
                        }
                    }
                    break;
                case DOWNLOAD_TEST:
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                        {
                            hintMessage.ResetCancelFlag();
                            ethernetAdapter.THREAD_DOWNLOAD_TEST();
                            break;
                        }
                    }
                    break;
                case DOWNLOAD_HUGEFILE_TEST:
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                        {
                            hintMessage.ResetCancelFlag();
                            ethernetAdapter.THREAD_DOWNLOAD_HUGE_FILE_TEST();
                            break;
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// Batch entry point. Every current device's item list is emptied first, so only the
        /// selected items from this call remain. In parallel mode each selected item is copied into
        /// the matching current device and its test starts at once on its own STA thread; nothing
        /// waits for those threads and no all-done event is raised on this path. In serial mode one
        /// STA thread runs THREAD_NON_PARALLEL, and this method returns right after starting it.
        /// </summary>
        public override void RunDeviceTestItem(List<SelectDevice> deviceList, bool _isParallel)
        {
            foreach (var dev in m_CurrentDeviceList)
            {
                dev.m_TestItemList.Clear();
            }

            IsParallel = _isParallel;

            Thread t = null;
            if (_isParallel)
            {
                foreach (SelectDevice device in deviceList)
                {
                    foreach (DeviceTestItem testItem in device.m_TestItemList)
                    {
                        // Unselected items are neither recorded nor started.
                        if (!testItem.m_SelectStatus)
                            continue;

                        foreach (SelectDevice curDevice in m_CurrentDeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == curDevice.m_DeviceTypeForMulitDevice)
                            {
                                // The copy goes into the current device whose id matches, so
                                // m_CurrentDeviceList reflects what is running. An item whose
                                // device has no current entry is still started if an adapter
                                // matches below.
                                curDevice.m_TestItemList.Add(new DeviceTestItem(testItem.m_OptionName, testItem.m_FunctionType, testItem.m_SelectStatus, testItem.m_TestResult, true, null));
                                LogDebug.Log.d("[EthernetManager] RunDeviceTestItem(): Add test item into list: " + testItem.m_OptionName + ", " + testItem.m_FunctionType);
                                break;
                            }
                        }

                        if (testItem.m_OptionName == CONNECTIVITY_CHECK)
                        {
                            foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                            {
                                if (ethernetAdapter.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                {
                                    Thread threadConnectivityCheck = new Thread(ethernetAdapter.THREAD_CONNECTIVITY_CHECK);
                                    // Each test thread is STA because Windows Forms UI created on
                                    // a thread expects a single-threaded apartment.
                                    threadConnectivityCheck.SetApartmentState(ApartmentState.STA);
                                    // Only the connectivity thread is kept, because CancelTest
                                    // aborts that thread directly, while the other tests are
                                    // cancelled through their forms.
                                    connectivityThread = threadConnectivityCheck;
                                    threadConnectivityCheck.Start();
                                    break;
                                }
                            }
                        }
                        else if (testItem.m_OptionName == IPADDRESS_CHECK)
                        {
                            foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                            {
                                if (ethernetAdapter.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                {
                                    Thread threadIPAddressCheck = new Thread(ethernetAdapter.THREAD_IPADDRESS_CHECK);
                                    threadIPAddressCheck.SetApartmentState(ApartmentState.STA);
                                    threadIPAddressCheck.Start();
                                    break;
                                }
                            }
                        }
                        else if (testItem.m_OptionName == PING_TEST)
                        {
                            foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                            {
                                if (ethernetAdapter.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                {
                                    Thread threadPingTest = new Thread(ethernetAdapter.THREAD_PING_TEST);
                                    threadPingTest.SetApartmentState(ApartmentState.STA);
                                    threadPingTest.Start();
                                    break;
                                }
                            }
                        }
                        else if (testItem.m_OptionName == BROWSE_TEST)
                        {
                            foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                            {
                                if (ethernetAdapter.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                {
                                    Thread threadBrowseTest = new Thread(ethernetAdapter.THREAD_BROWSE_TEST);
                                    threadBrowseTest.SetApartmentState(ApartmentState.STA);
                                    threadBrowseTest.Start();
                                    break;
                                }
                            }
                        }
                        else if (testItem.m_OptionName == DOWNLOAD_TEST)
                        {
                            foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                            {
                                if (ethernetAdapter.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                {
                                    Thread threadDownloadTest = new Thread(ethernetAdapter.THREAD_DOWNLOAD_TEST);
                                    threadDownloadTest.SetApartmentState(ApartmentState.STA);
                                    threadDownloadTest.Start();
                                    break;
                                }
                            }
                        }
                        else if (testItem.m_OptionName == DOWNLOAD_HUGEFILE_TEST)
                        {
                            foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                            {
                                if (ethernetAdapter.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                {
                                    Thread threadDownloadHugeFileTest = new Thread(ethernetAdapter.THREAD_DOWNLOAD_HUGE_FILE_TEST);
                                    threadDownloadHugeFileTest.SetApartmentState(ApartmentState.STA);
                                    threadDownloadHugeFileTest.Start();
                                    break;
                                }
                            }
                        }

                        Console.WriteLine();
                    }
                }
            }
            else
            {
                // The device list is passed as the thread's start argument and cast back inside
                // THREAD_NON_PARALLEL.
                t = new Thread(THREAD_NON_PARALLEL);
                t.SetApartmentState(ApartmentState.STA);
                t.Start(deviceList);
            }
        }

        /// <summary>
        /// Runs in three phases. First, under the lock, it copies each device's selected items into
        /// the matching current device. Next, outside the lock, it runs those items one after
        /// another, each call returning before the next starts. Last, under the lock, it raises the
        /// all-done event and then empties every current list. For example, device D with Ping and
        /// Browse selected gets [Ping, Browse] copied in, Ping runs to completion, Browse runs, and
        /// one all-done event follows.
        /// </summary>
        private void THREAD_NON_PARALLEL(object deviceList)
        {
            lock (m_CurrentDeviceList)
            {
                foreach (SelectDevice device in (List<SelectDevice>)deviceList)
                {
                    foreach (SelectDevice curDevice in m_CurrentDeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == curDevice.m_DeviceTypeForMulitDevice)
                        {
                            foreach (DeviceTestItem testItem in device.m_TestItemList)
                            {
                                if (!testItem.m_SelectStatus)
                                    continue;

                                curDevice.m_TestItemList.Add(new DeviceTestItem(testItem.m_OptionName, testItem.m_FunctionType, testItem.m_SelectStatus, testItem.m_TestResult, true, null));
                                LogDebug.Log.d("[EthernetManager] THREAD_NON_PARALLEL(): Add test item into list: " + testItem.m_OptionName + ", " + testItem.m_FunctionType);
                            }
                        }
                    }
                }
            }

            // The copied lists of the current devices are iterated here, not the caller's lists,
            // so the items run in the order they were copied in the first phase.
            foreach (SelectDevice device in (List<SelectDevice>)deviceList)
            {
                foreach (SelectDevice curDevice in m_CurrentDeviceList)
                {
                    if (device.m_DeviceTypeForMulitDevice == curDevice.m_DeviceTypeForMulitDevice)
                    {
                        foreach (DeviceTestItem testItem in curDevice.m_TestItemList)
                        {
                            if (!testItem.m_SelectStatus)
                                continue;

                            // Unlike the single-item path, these calls do not reset hintMessage's
                            // cancel flag before each test.
                            switch (testItem.m_OptionName)
                            {
                                case CONNECTIVITY_CHECK:
                                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                                    {
                                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                        {
                                            ethernetAdapter.THREAD_CONNECTIVITY_CHECK();
                                            break;
                                        }
                                    }
                                    break;
                                case IPADDRESS_CHECK:
                                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                                    {
                                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                        {
                                            ethernetAdapter.THREAD_IPADDRESS_CHECK();
                                            break;
                                        }
                                    }
                                    break;
                                case PING_TEST:
                                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                                    {
                                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                        {
                                            ethernetAdapter.THREAD_PING_TEST();
                                            break;
                                        }
                                    }
                                    break;
                                case BROWSE_TEST:
                                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                                    {
                                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                        {
                                            ethernetAdapter.THREAD_BROWSE_TEST();
                                            break;
                                        }
                                    }
                                    break;
                                case DOWNLOAD_TEST:
                                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                                    {
                                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                        {
                                            ethernetAdapter.THREAD_DOWNLOAD_TEST();
                                            break;
                                        }
                                    }
                                    break;
                                case DOWNLOAD_HUGEFILE_TEST:
                                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                                    {
                                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                        {
                                            ethernetAdapter.THREAD_DOWNLOAD_HUGE_FILE_TEST();
                                            break;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // The all-done event is raised before the lists are cleared, so handlers can still
            // read the items that ran.
            lock (m_CurrentDeviceList)
            {
                LogDebug.Log.d("[EthernetManager] THREAD_NON_PARALLEL(): Send AllDoneEvent.");
                m_TestAllDoneEvent(this, new TestAllDoneEventArgs(m_Type));
                foreach (SelectDevice device in m_CurrentDeviceList)
                {
                    device.m_TestItemList.Clear();
                }
            }
        }

        /// <summary>
        /// Cancels a test by item name and device id after the base method runs. Connectivity, IP
        /// and Ping set the adapter's IsCancel flag; Browse and both Download tests do not. Every
        /// case cancels the shared hint, stops whatever form or thread it tracks, and reports
        /// Cancelled at 100% with sCancel even when nothing was running. An unknown name, or a
        /// device id with no matching adapter, does nothing beyond the base call.
        /// </summary>
        public override void CancelTest(string testItemName, string deviceName)
        {
            base.CancelTest(testItemName, deviceName);

            switch (testItemName)
            {
                case CONNECTIVITY_CHECK:
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            ethernetAdapter.IsCancel = true;

                            // hintMessage is the single static instance, so it is cancelled no
                            // matter which device is named.
                            hintMessage.Cancel();

                            if (connectivityThread != null)
                            {
                                // Thread.Abort asks the runtime to raise ThreadAbortException in
                                // that thread. The field may hold a connectivity thread started
                                // for another device in the same parallel batch, and it stays null
                                // for serial and single-item runs, so in those runs nothing is
                                // aborted here.
                                connectivityThread.Abort();
                                connectivityThread = null;
                            }

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, deviceName, CONNECTIVITY_CHECK, 100, CONNECTIVITY_CHECK, sCancel, TestProgressEventArgs.TestStatus.Cancelled));

                            break;
                        }
                    }
                    break;
                case IPADDRESS_CHECK:
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            ethernetAdapter.IsCancel = true;

                            hintMessage.Cancel();

                            // When a form is open, its own CancelProcess ends the test and
                            // IsCancel goes back to false; IsCancel stays true only if no form
                            // existed yet, so the adapter can see the cancel when the test reaches
                            // that point.
                            if (ethernetAdapter.ipAddressForm != null)
                            {
                                ethernetAdapter.ipAddressForm.CancelProcess();
                                ethernetAdapter.IsCancel = false;
                            }

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, ethernetAdapter.m_DeviceTypeForMulitDevice, IPADDRESS_CHECK, 100, IPADDRESS_CHECK, sCancel, TestProgressEventArgs.TestStatus.Cancelled));

                            break;
                        }
                    }
                    break;
                case PING_TEST:
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            ethernetAdapter.IsCancel = true;

                            hintMessage.Cancel();

                            if (ethernetAdapter.pingForm != null)
                            {
                                ethernetAdapter.pingForm.CancelProcess();
                                ethernetAdapter.IsCancel = false;
                            }

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, ethernetAdapter.m_DeviceTypeForMulitDevice, PING_TEST, 100, PING_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));

                            break;
                        }
                    }
                    break;
                case BROWSE_TEST:
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            hintMessage.Cancel();

                            // These tests are stopped only through their form; if no form exists
                            // yet, the Cancelled event is still sent but the adapter is not
                            // flagged.
                            if (ethernetAdapter.browseForm != null)
                                ethernetAdapter.browseForm.CancelProcess();

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, ethernetAdapter.m_DeviceTypeForMulitDevice, BROWSE_TEST, 100, BROWSE_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));

                            break;
                        }
                    }
                    break;
                case DOWNLOAD_TEST:
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            hintMessage.Cancel();

                            if (ethernetAdapter.downloadForm != null)
                                ethernetAdapter.downloadForm.CancelProcess();

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, ethernetAdapter.m_DeviceTypeForMulitDevice, DOWNLOAD_TEST, 100, DOWNLOAD_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));

                            break;
                        }
                    }
                    break;
                case DOWNLOAD_HUGEFILE_TEST:
                    foreach (EthernetAdapter ethernetAdapter in m_DeviceList)
                    {
                        if (ethernetAdapter.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            hintMessage.Cancel();

                            if (ethernetAdapter.m_HugeFileForm != null)
                                ethernetAdapter.m_HugeFileForm.CancelProcess();

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, ethernetAdapter.m_DeviceTypeForMulitDevice, DOWNLOAD_HUGEFILE_TEST, 100, DOWNLOAD_HUGEFILE_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));

                            break;
                        }
                    }
                    break;
            }
        }
    }
}
