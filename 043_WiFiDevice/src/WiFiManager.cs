/*
 * Finds wireless adapters through WMI, builds one WiFiAdapter for each, and runs, cancels and
 * reports the WiFi test items for them. GenerateDevices fills m_DeviceList, hooks each adapter's
 * progress event to TestProgressUpdate and builds the selectable item list. The RunDeviceTestItem
 * overloads then call an adapter's THREAD_ methods in one of three ways: one item at a time, as
 * parallel STA threads, or one after another on a single STA thread. m_CurrentDeviceList holds
 * per-device copies of the selected items, and the sequential runner, CancelAllTest and
 * SetAllItemFinish share it under its lock. NetworkChange events rebuild each matched adapter's
 * hardware information and raise m_InfoUpdateEvent, while CancelTest and CancelAllTest stop
 * running work and report Cancelled results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DiagnosticEvent;
using DiagnosticPlugin;
using NativeWifi;
using ADCommonType;
using LogDebug;

namespace WiFiDevice
{
    /// <summary>
    /// Send manager class for wifi device.
    /// </summary>
    public class WiFiManager : DeviceManager
    {
        /// <summary>
        /// Send Signal Check event.
        /// </summary>
        public const string SIGNAL_CHECK = "Signal Check";

        /// <summary>
        /// Send Connectivity Check event.
        /// </summary>
        public const string CONNECTIVITY_CHECK = "Connectivity Check";

        /// <summary>
        /// Send IP Address Check event.
        /// </summary>
        public const string IPADDRESS_CHECK = "IP Address Check";

        /// <summary>
        /// Send Ping Function Test event.
        /// </summary>
        public const string PING_TEST = "Ping Function Test";

        /// <summary>
        /// Send Browse Function Test Ping event.
        /// </summary>
        public const string BROWSE_TEST = "Browse Function Test";

        /// <summary>
        /// Send Download Function Test event.
        /// </summary>
        public const string DOWNLOAD_TEST = "Download Function Test";

        /// <summary>
        /// Send Download Huge File Test event.
        /// </summary>
        public const string DOWNLOAD_HUGEFILE_TEST = "Download Huge File Test";

        /// <summary>
        /// Send Stability Check event.
        /// </summary>
        public const string STABILITY_TEST = "Connection Stability Test";

        /// <summary>
        /// Stability Test Seconds.
        /// </summary>
        public const int STABILITY_TEST_SECOND = 180;

        /// <summary>
        /// Global hintMessage object.
        /// </summary>
        public static HintMessage hintMessage = new HintMessage(sRemindConnect);

        /// <summary>
        /// Static lock object, so it is shared by every WiFiManager instance.
        /// NetworkChange_NetworkAddressChanged holds it while it clears and rebuilds one adapter's
        /// m_HWInfo and device fields, so two address-change events on different threads cannot
        /// interleave their writes to the same adapter.
        /// </summary>
        private static object networkObject = new object();

        /// <summary>
        /// Send the thread that will check connectibity.
        /// </summary>
        private Thread connectivityThread;

        /// <summary>
        /// Show the result is Fail:User click the Fail button
        /// </summary>
        public const string sFail = "User click the \"Fail\" button";

        /// <summary>
        /// Show the result is Cancelled by user
        /// </summary>
        public const string sCancel = "Cancelled by user";

        /// <summary>
        /// Show the result is No network connection was detected
        /// </summary>
        public const string sNoConnection = "No network connection was detected";

        /// <summary>
        /// Show the result is No network connection was detected. Connect your network adapter to a wireless network, then select "OK" to continue testing, or select "Cancel" to Fail testing.
        /// </summary>
        public const string sRemindConnect = "No network connection was detected. Connect your network adapter to a wireless network, then select \"OK\" to continue testing, or select \"Cancel\" to Fail testing.";

        /// <summary>
        /// Becomes true when GenerateDevices accepts at least one wireless adapter. GenerateDevices
        /// only ever sets it to true and never clears it, so after one successful enumeration it
        /// stays true across later calls. Together with m_IsWinPEOS it decides whether adapters get
        /// their test items and progress hookup.
        /// </summary>
        private bool HasWiFi = false;
        
        private bool IsParallel = false;
        
        /// <summary>
        /// Name fragments of adapters that are rejected as virtual. VurtialAdapterFilter compares
        /// them against the adapter name as case-insensitive substrings, so the short "Virtual
        /// Adapter" entry alone already rejects any name that contains that phrase.
        /// </summary>
        private List<String> VIRTUAL_NAME =  new List<String>{"Microsoft Hosted Network Virtual Adapter", "Microsoft Virtual WiFi Miniport Adapter", "Virtual Ethernet Adapter", "Virtual Wireless Adapter", "Virtual Adapter"};

        /// <summary>
        /// Sets the device type string used in every event this class raises. It also subscribes to
        /// the system-wide NetworkChange events, which keeps this instance referenced by those
        /// static events from then on.
        /// </summary>
        public WiFiManager()
        {
            m_Type = "WiFi Interface Card";
            // Availability changes only matter while no adapter is known, because the handler then
            // reports a type-level update so the caller can react.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
            // Address changes drive the full hardware-information refresh for every matched
            // wireless adapter in NetworkChange_NetworkAddressChanged.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
        }

        #region override functions

        /// <summary>
        /// Rebuilds m_DeviceList from scratch. Adapters are looked up in WMI Win32_NetworkAdapter
        /// first, then matched to a .NET NetworkInterface by GUID. A match is kept only when the
        /// interface type is Wireless80211 and the name is not a virtual one. The MSFT_NetAdapter
        /// class is queried only when that first pass yields nothing. The method always returns
        /// m_DeviceList, which may be empty, because every exception is logged and swallowed.
        /// </summary>
        public override List<Device> GenerateDevices()
        {
            try
            {
                // The list is cleared first, so repeated calls replace the adapters rather than
                // appending duplicates. The index counter starts again at 0, so each call numbers
                // adapters 0, 1, 2 in discovery order.
                m_DeviceList.Clear();
                int index = 0;
                // In this verbatim string, 'ROOT\\%' gives WQL an escaped backslash, so the query
                // drops adapters whose PNPDeviceID begins with ROOT\. It also drops adapters whose
                // Manufacturer is Microsoft, before any interface matching happens.
                ManagementObjectSearcher manager = DeviceManager.GetManagementSearcher(@"Win32_NetworkAdapter WHERE Manufacturer != 'Microsoft' AND NOT PNPDeviceID LIKE 'ROOT\\%'");
                var adapterList = manager.Get();
                #region Code Run In 2015
                foreach (ManagementObject adapter in adapterList)
                {
                    // A try inside the loop means a WMI or interface failure on one adapter is
                    // only logged, and the remaining adapters are still examined.
                    try { 
                    // All five properties must be non-null, or the adapter is skipped without a
                    // log line. WiFiAdapter is later built from this same WMI object.
                    if (adapter.GetPropertyValue("Name") != null && adapter.GetPropertyValue("MACAddress") != null && adapter.GetPropertyValue("GUID") != null && adapter.GetPropertyValue("Manufacturer") != null && adapter.GetPropertyValue("AdapterTypeID") != null)
                    {
                        var id = adapter.GetPropertyValue("GUID").ToString();
                        // The system interface list is re-read for every WMI adapter. A WMI GUID
                        // can match at most one entry here, because the comparison is by card.Id.
                        NetworkInterface[] cards = NetworkInterface.GetAllNetworkInterfaces();
                        foreach (NetworkInterface card in cards)
                        {
                            
                            if (card == null)
                            {
                                // A null entry ends the scan of the remaining interfaces for this
                                // adapter, not only the current one.
                                break;
                            }
                            // All three checks must hold. First, the WMI GUID must equal the
                            // interface Id. Second, the interface must be Wireless80211. Third,
                            // the name must not contain a VIRTUAL_NAME fragment. A wired adapter
                            // with a matching GUID is therefore never added.
                            if (card.Id == id && card.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && VurtialAdapterFilter(adapter["Name"].ToString())
                            )
                            {
                                Log.d(@"[XXXXXXXX][WiFiManager]GenerateDevice(): Has Wifi flag set true.");
                                HasWiFi = true;
                                // index++ hands out consecutive numbers only to accepted adapters.
                                // For example, with three WMI rows where only the first and third
                                // are wireless, they receive 0 and 1.
                                m_DeviceList.Add(new WiFiAdapter(adapter, index++, card, m_IsACCMode));
                            }
                        }
                    }
                    }
                    catch (Exception ex)
                    {
                        Log.e(@"[WiFiManager] GenerateDevices()", ex);
                    }
                }
                #endregion
                // The fallback runs only when the Win32 pass accepted nothing. It reads different
                // property names but applies the same GUID, wireless and virtual-name checks, and
                // keeps the index counter running.
                if (m_DeviceList.Count == 0)
                {
                    // MSFT_NetAdapter lives in the root\StandardCimv2 namespace. Here
                    // DriverProvider stands in for Manufacturer and InterfaceGuid for GUID in the
                    // same exclusion filters. string.Format has no arguments, so it returns the
                    // query text unchanged.
                    manager = new ManagementObjectSearcher(@"root\StandardCimv2", string.Format(@"SELECT * FROM MSFT_NetAdapter WHERE DriverProvider != 'Microsoft' AND NOT PNPDeviceID LIKE 'ROOT\\%'"));
                    adapterList = manager.Get();
                    #region Code Run In 2015
                    foreach (ManagementObject adapter in adapterList)
                    {
                        try
                        {
                            // These are the MSFT_NetAdapter counterparts of the five properties
                            // checked in the first pass. InterfaceDescription is the name tested
                            // against the virtual list.
                            if (adapter.GetPropertyValue("InterfaceDescription") != null && adapter.GetPropertyValue("PermanentAddress") != null && adapter.GetPropertyValue("InterfaceGuid") != null && adapter.GetPropertyValue("DriverProvider") != null && adapter.GetPropertyValue("NdisMedium") != null)
                            {
                                var id = adapter.GetPropertyValue("InterfaceGuid").ToString();
                                NetworkInterface[] cards = NetworkInterface.GetAllNetworkInterfaces();
                                foreach (NetworkInterface card in cards)
                                {
                                    if (card == null)
                                    {
                                        break;
                                    }
                                    // Every interface Id and the WMI GUID are logged on each
                                    // comparison, so this pass writes two debug lines per
                                    // interface for every candidate adapter.
                                    Log.d(@"[XXXXXXXX][WiFiManager]GenerateDevice(): card.Id: " + card.Id);
                                    Log.d(@"[XXXXXXXX][WiFiManager]GenerateDevice(): id: " + id);
                                    if (card.Id == id && card.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && VurtialAdapterFilter(adapter["InterfaceDescription"].ToString())
                                    )
                                    {
                                        Log.d(@"[XXXXXXXX][WiFiManager]GenerateDevice(): Has Wifi flag set true.");
                                        HasWiFi = true;
                                        m_DeviceList.Add(new WiFiAdapter(adapter, index++, card, m_IsACCMode));
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.e(@"[WiFiManager] GenerateDevices()", ex);
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // An outer failure, such as a WMI query that cannot run, leaves whatever adapters
                // were already added. Execution then carries on to the item-list setup below.
                Log.e(@"[WiFiManager] GenerateDevices()", ex);
            }
            // Parallel support is reported as available for this device type whatever the
            // enumeration found.
            m_bIsSupportParallel = true;
            Log.d(@"[XXXXXXXX][WiFiManager]GenerateDevice(): Has WiFi flag: " + HasWiFi.ToString());
            Log.d(@"[XXXXXXXX][WiFiManager]GenerateDevice(): ACC mode flag: " + m_IsACCMode.ToString());
            Log.d(@"[XXXXXXXX][WiFiManager]GenerateDevice(): WinPE flag: " + m_IsWinPEOS.ToString());
            // Per-adapter wiring only happens when a wireless adapter exists and the OS is not
            // WinPE. In the other case only SetAllTestItmeList runs, so no adapter's progress
            // event is relayed.
            if (HasWiFi && !m_IsWinPEOS)
            {
                foreach (WiFiAdapter device in m_DeviceList)
                {
                    // Each adapter's progress is re-raised through TestProgressUpdate as coming
                    // from this manager. Callers therefore subscribe only to the manager's event
                    // and never to individual adapters.
                    device.m_TestProgressEvent += TestProgressUpdate;
                    // Each adapter's own supported-item set is chosen from the ACC mode flag
                    // before the shared item list is built.
                    device.SetSupportTestItem(m_IsACCMode);
                }
                SetAllTestItmeList();

                // The stability item's period is forced to STABILITY_TEST_SECOND (180 s) in the item
                // list. SetAllTestItmeList fills that list on a worker thread, so the list may still be
                // empty here; RunDeviceTestItem falls back to STABILITY_TEST_SECOND for an unset period.
                foreach (SelectDevice device in m_UISelectDeviceList)
                {
                    foreach (DeviceTestItem testItem in device.m_TestItemList)
                    {
                        if (testItem.m_OptionName.Equals(STABILITY_TEST))
                        {
                            // testItem.m_PeriodSec is overwritten regardless of any period the
                            // item held.
                            testItem.m_PeriodSec = STABILITY_TEST_SECOND;
                        }
                    }
                }
            }
            else
            {
                SetAllTestItmeList();
            }
            return m_DeviceList;
        }

        /// <summary>
        /// Returns true when the adapter should be kept and false when it is virtual. The loop
        /// stops at the first fragment found. For example, "Microsoft Virtual WiFi Miniport Adapter
        /// #2" upper-cases to a string containing the second fragment and returns false, while
        /// "Intel Wireless-AC 9560" matches none and returns true.
        /// </summary>
        private bool VurtialAdapterFilter(string AdapterName)
        {
            Log.d(@"[XXXXXXXX][WiFiManager]VurtialAdapterFilter(): AdapterName: " + AdapterName);
            foreach (String VirtualName  in VIRTUAL_NAME)
            {
                Log.d(@"[XXXXXXXX][WiFiManager]VurtialAdapterFilter(): VirtualName: " + VirtualName);
                // Both sides are upper-cased with the invariant culture, so the match ignores case
                // and does not depend on the machine's locale.
                if (AdapterName.ToUpperInvariant().Contains(VirtualName.ToUpperInvariant()))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Monitor network availability state.
        /// </summary>
        /// <param name="sender">event sender.</param>
        /// <param name="e">event information.</param>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Log.d(@"[WiFiManager] NetworkChange_NetworkAvailabilityChanged()  ");
            // With adapters present this handler does nothing, because address changes already
            // refresh their details. Without adapters it raises the type-level update using the
            // two-argument form with true.
            if (m_DeviceList == null || m_DeviceList.Count == 0)
            {
                if (m_InfoUpdateEvent != null)
                {
                    m_InfoUpdateEvent(this, new InformationUpdateEventArgs(m_Type, true));
                }
            }
        }

        /// <summary>
        /// Decodes only the first SSIDLength bytes of the fixed SSID buffer as ASCII. Any byte
        /// above 0x7F becomes '?', so non-ASCII SSIDs come back changed and may not equal the
        /// profile name they are compared against.
        /// </summary>
        public static string GetStringForSSID(Wlan.Dot11Ssid ssid)
        {
            return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }

        /// <summary>
        /// Monitor network address change state.
        /// </summary>
        /// <param name="sender">event sender.</param>
        /// <param name="e">event information.</param>
        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            Log.d(@"[WiFiManager] NetworkChange_NetworkAddressChanged()  ");
            // With no adapters, no per-adapter refresh is possible, so only the type-level update
            // is raised and the method returns.
            if (m_DeviceList == null || m_DeviceList.Count == 0)
            {
                if (m_InfoUpdateEvent != null)
                {
                    m_InfoUpdateEvent(this, new InformationUpdateEventArgs(m_Type, true));
                }
                return;
            }

            // found is reset for each wireless card and shows whether that card matched an
            // adapter. count is only written to the log.
            NetworkInterface[] cards = NetworkInterface.GetAllNetworkInterfaces();
            bool found = false;
            int count = 0;

            foreach (NetworkInterface card in cards)
            {
                // Non-wireless interfaces are passed over and do not change found. If there are no
                // wireless interfaces at all, found stays false and the type-level update at the
                // end is raised.
                if (card.NetworkInterfaceType.Equals(NetworkInterfaceType.Wireless80211))
                {
                    found = false;
                    foreach (WiFiAdapter device in m_DeviceList)
                    {
                        #region Find WIFI device

                        // An adapter is refreshed only when its stored GUID equals this
                        // interface's Id. Once it matches, the break further down stops the search
                        // of m_DeviceList for this card.
                        if (device.m_GUID.Equals(card.Id))
                        {
                            found = true;
                            count++;
                            // The whole refresh of this adapter runs under the static lock.
                            // m_HWInfo is cleared and then rebuilt entry by entry, so the lock
                            // keeps another change event from clearing it halfway through.
                            lock (networkObject)
                            {
                                #region update device information

                                Log.d(@"[WiFiManager] NetworkAddressChanged() Inferface ID: " + card.Id);
                                // m_HWInfo is emptied first. The rebuilt order is gateway, address
                                // and speed entries, then SSID, then DNS, and finally the fixed
                                // model, ID, driver, maker, MAC, DHCP and enable entries.
                                device.m_HWInfo.Clear();

                                #region Getting device information

                                #region WMI information

                                try
                                {
                                    // This query has no Manufacturer or ROOT filter, unlike
                                    // GenerateDevices. The match is made only by GUID equality
                                    // inside the loop.
                                    ManagementObjectSearcher manager = DeviceManager.GetManagementSearcher(@"Win32_NetworkAdapter");
                                    var adapterList = manager.Get();
                                    bool matched = false;
                                    foreach (var adapter in adapterList)
                                    {
                                        // GetPropertyValue returns object, so Equals compares the
                                        // GUID string's content with card.Id. The five null checks
                                        // mirror GenerateDevices.
                                        if (adapter.GetPropertyValue("Name") != null && adapter.GetPropertyValue("MACAddress") != null && adapter.GetPropertyValue("GUID") != null && adapter.GetPropertyValue("Manufacturer") != null && adapter.GetPropertyValue("AdapterTypeID") != null && adapter.GetPropertyValue("GUID").Equals(card.Id))
                                        {
                                            device.m_Name = adapter.GetPropertyValue("Name").ToString();
                                            device.m_GUID = adapter.GetPropertyValue("GUID").ToString();
                                            device.m_Manufacturer = adapter.GetPropertyValue("Manufacturer").ToString();
                                            device.m_MACAddress = adapter.GetPropertyValue("MACAddress").ToString();
                                            // "Net Enable" takes the text of the WMI NetEnabled
                                            // value on this path.
                                            device.m_IsNetEnable = adapter.GetPropertyValue("NetEnabled").ToString();
                                            matched = true;
                                            break;
                                        }
                                    }
                                    // The MSFT_NetAdapter lookup runs only when no
                                    // Win32_NetworkAdapter row matched. Here "Net Enable" takes
                                    // MediaConnectState in place of NetEnabled.
                                    if (!matched)
                                    {
                                        // MSFT_NetAdapter is read here with no WHERE clause. The
                                        // GUID test inside the loop picks the row, and a found row
                                        // overwrites name, GUID, maker and MAC from that class.
                                        manager = new ManagementObjectSearcher(@"root\StandardCimv2", string.Format(@"SELECT * FROM MSFT_NetAdapter"));
                                        adapterList = manager.Get();
                                        foreach (var adapter in adapterList)
                                        {
                                            if (adapter.GetPropertyValue("InterfaceDescription") != null && adapter.GetPropertyValue("PermanentAddress") != null && adapter.GetPropertyValue("InterfaceGuid") != null && adapter.GetPropertyValue("DriverProvider") != null && adapter.GetPropertyValue("NdisMedium") != null && adapter.GetPropertyValue("InterfaceGuid").Equals(card.Id))
                                            {
                                                device.m_Name = adapter.GetPropertyValue("InterfaceDescription").ToString();
                                                device.m_GUID = adapter.GetPropertyValue("InterfaceGuid").ToString();
                                                device.m_Manufacturer = adapter.GetPropertyValue("DriverProvider").ToString();
                                                device.m_MACAddress = adapter.GetPropertyValue("PermanentAddress").ToString();
                                                device.m_IsNetEnable = adapter.GetPropertyValue("MediaConnectState").ToString();
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.e(@"[WiFiManager] NetworkAddressChanged() WMI ", ex);
                                }

                                #endregion

                                #region driver information

                                try
                                {
                                    // Driver rows are matched by DeviceName against m_Name set by
                                    // the WMI step above, so this step depends on that step
                                    // running first. If the name was never filled, no driver
                                    // matches.
                                    List<WmiPnPSignedDriver> driverList = DeviceManager.GetOneDeviceClassDriverData(DeviceClass.NET);
                                    if (driverList.Count == 0)
                                    {
                                        // With no NET-class driver rows, continue moves straight
                                        // to the next entry of m_DeviceList. The DHCP, IP, SSID
                                        // and DNS steps and the update event are skipped for this
                                        // card, and the lock is released as the block exits.
                                        continue;
                                    }
                                    foreach (WmiPnPSignedDriver driver in driverList)
                                    {
                                        if (driver.DeviceName == device.m_Name)
                                        {
                                            device.m_DriverVersion = driver.DriverVersion;
                                            // The first driver whose name matches supplies both
                                            // the version and the hardware IDs looked up by its
                                            // DeviceID, and the search stops there.
                                            device.m_HWIDs = DeviceManager.GetOneDriverHardwareIDs(driver.DeviceID, true);
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.e(@"[WiFiManager] NetworkAddressChanged() Driver Version & HardWare ID ", ex);
                                }

                                #endregion

                                #region DHCP information

                                try
                                {
                                    // m_IsDHCPEnable is only written when DHCP is on. When it is
                                    // off, the field keeps whatever value it already had.
                                    if (card.GetIPProperties().GetIPv4Properties().IsDhcpEnabled)
                                    {
                                        device.m_IsDHCPEnable = "Yes";
                                    }
                                    IPAddressCollection addressCollection = card.GetIPProperties().DhcpServerAddresses;
                                    // Only the first DHCP server address is kept. An empty
                                    // collection leaves m_DHCPAddress unchanged.
                                    if (addressCollection.Count != 0)
                                    {
                                        device.m_DHCPAddress = addressCollection[0].ToString();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.e(@"[WiFiManager] NetworkAddressChanged() DHCP ", ex);
                                }

                                #endregion

                                #region IP & MAC information
                                // Addresses, gateways and speed are read only while the interface
                                // is Up. Otherwise the else branch blanks those fields, while
                                // m_Mask and the DHCP fields keep their earlier values.
                                if (card.OperationalStatus == OperationalStatus.Up)
                                {
                                    #region IP information

                                    try
                                    {
                                        GatewayIPAddressInformationCollection gateAddressCollection = card.GetIPProperties().GatewayAddresses;
                                        foreach (GatewayIPAddressInformation gateAddress in gateAddressCollection)
                                        {
                                            // Gateways are sorted by IsIPv6LinkLocal alone. An
                                            // IPv6 link-local gateway goes to the IPv6 field, and
                                            // every other gateway goes to the IPv4 field and
                                            // entry. When several gateways fall on one side, the
                                            // field keeps the last, but each one is added to
                                            // m_HWInfo.
                                            if (!gateAddress.Address.IsIPv6LinkLocal)
                                            {
                                                device.m_IPV4GatewayAddress = gateAddress.Address.ToString();
                                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 Default Gateway", device.m_IPV4GatewayAddress, m_Type));
                                            }
                                            else
                                            {
                                                device.m_IPV6GatewayAddress = gateAddress.Address.ToString();
                                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV6 Default Gateway", device.m_IPV6GatewayAddress, m_Type));
                                            }
                                        }

                                        UnicastIPAddressInformationCollection ipAddressCollection = card.GetIPProperties().UnicastAddresses;
                                        foreach (UnicastIPAddressInformation ipAddress in ipAddressCollection)
                                        {
                                            // The split into IPv4 and IPv6 uses the address
                                            // family, and m_Mask is read from IPv4Mask for IPv4
                                            // addresses only.
                                            if (ipAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                                            {
                                                // With several IPv4 or IPv6 addresses, the device
                                                // field keeps the last one seen, but every address
                                                // gets its own m_HWInfo entry.
                                                device.m_IPV4Address = ipAddress.Address.ToString();
                                                device.m_Mask = ipAddress.IPv4Mask.ToString();
                                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 Address", device.m_IPV4Address, m_Type));
                                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.SubnetMask, "Subnet Mask", device.m_Mask, m_Type));
                                            }
                                            else
                                            {
                                                device.m_IPV6Address = ipAddress.Address.ToString();
                                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV6 Address", device.m_IPV6Address, m_Type));
                                            }
                                        }

                                        // The IPv4 adapter table comes from IPIntertop and is
                                        // matched to this interface by Description text. Each
                                        // matching row adds a Speed entry, and the field keeps the
                                        // last.
                                        IPIntertop.IP_ADAPTER_ADDRESSES[] ipAdapterAddressesGetSpeedHigh = IPIntertop.GetIPAdapters(IPIntertop.FAMILY.AF_INET);
                                        foreach (IPIntertop.IP_ADAPTER_ADDRESSES aip in ipAdapterAddressesGetSpeedHigh)
                                        {
                                            if (aip.Description == card.Description)
                                            {
                                                // The transmit link speed is divided by one million
                                                // and printed with "Mbps". For example, 866700000
                                                // becomes "866.7Mbps" and 144000000 becomes
                                                // "144Mbps", since the double's ToString drops
                                                // trailing zeros.
                                                device.m_Speed = (aip.TrasmitLinkSpeed / 1000000.0).ToString() + "Mbps";
                                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Speed, "Speed", device.m_Speed, m_Type));
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.e(@"[WiFiManager] NetworkAddressChanged() Gateway Address & IP Address(Both IPv4 & IPv6) & Speed ", ex);
                                    }
                                    #endregion
                                }
                                else
                                {
                                    device.m_IPV4GatewayAddress = string.Empty;
                                    device.m_IPV6GatewayAddress = string.Empty;
                                    device.m_IPV4Address = string.Empty;
                                    device.m_IPV6Address = string.Empty;
                                    device.m_Speed = string.Empty;
                                }

                                #endregion

                                #region SSID information
                                // Get SSID
                                try
                                {
                                    // The WLAN client is created fresh on each change. Any
                                    // exception while reading the connection or the network list
                                    // leaves m_SSID empty and adds no SSID entry.
                                    WlanClient client = new WlanClient();
                                    // Both branches end with break, so only the first WLAN
                                    // interface returned by the client is examined, whichever
                                    // adapter is being refreshed.
                                    foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
                                    {
                                        Wlan.WlanConnectionAttributes conn = wlanIface.CurrentConnection;
                                        Wlan.WlanAvailableNetwork[] networks = wlanIface.GetAvailableNetworkList(0);
                                        if (networks.Count() > 0)
                                        {
                                            // The visible network whose decoded SSID equals the
                                            // current connection's profile name is taken as the
                                            // connected network. Its SSID text becomes m_SSID and
                                            // an SSID entry.
                                            Wlan.WlanAvailableNetwork FirstNetwork = networks.Where(n => GetStringForSSID(n.dot11Ssid) == conn.profileName).FirstOrDefault();
                                            device.m_SSID = GetStringForSSID(FirstNetwork.dot11Ssid);
                                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Others, "SSID", device.m_SSID, m_Type));
                                            break;
                                        }
                                        // With no visible networks, the SSID is cleared and no
                                        // SSID entry is added.
                                        device.m_SSID = string.Empty;
                                        break;
                                    }
                                }
                                catch (Exception)
                                {
                                    device.m_SSID = string.Empty;
                                }
                                #endregion

                                #region DNS Domain information

                                try
                                {
                                    // Backslashes and single quotes in the GUID are escaped before
                                    // being placed inside the quoted WQL literal, so they cannot
                                    // end the string early. A typical brace-enclosed GUID contains
                                    // neither character and passes through unchanged.
                                    ManagementObjectSearcher manager = new ManagementObjectSearcher(@"root\CIMV2", string.Format("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE SettingID = '{0}'", device.m_GUID.Replace("\\", "\\\\").Replace("'", "\\'")));
                                    var networkList = manager.Get();
                                    foreach (var network in networkList)
                                    {
                                        if (network["DNSDomain"] != null)
                                        {
                                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "DNS Domain", network["DNSDomain"].ToString(), m_Type));
                                        }
                                        if (network["DNSServerSearchOrder"] != null)
                                        {
                                            // DNSServerSearchOrder is read as a string array, and
                                            // each server becomes its own "DNS Server" entry in
                                            // search order.
                                            var DNSServerSearchOrder = (string[])network["DNSServerSearchOrder"];
                                            foreach (string DNSServerSearch in DNSServerSearchOrder)
                                            {
                                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "DNS Server", DNSServerSearch, m_Type));
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.e(@"[WiFiManager] NetworkAddressChanged() DNS ", ex);
                                }
                                #endregion
                                #endregion

                                // These entries are added every time, even when a value was never
                                // filled. "DHCP Enable" shares the NetEnable key with "Net
                                // Enable".
                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.ModelName, "Model Name", device.m_Name, m_Type));
                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.HardwareID, "HardWare ID(s)", device.m_HWIDs, m_Type));
                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.DriverVersion, "Driver Version", device.m_DriverVersion, m_Type));
                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Manufacturer, "Manufacturer", device.m_Manufacturer, m_Type));
                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.MACAddress, "MAC Address", device.m_MACAddress, m_Type));
                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 DHCP Server", device.m_DHCPAddress, m_Type));
                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.NetEnable, "Net Enable", device.m_IsNetEnable, m_Type));
                                device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.NetEnable, "DHCP Enable", device.m_IsDHCPEnable, m_Type));
                                #endregion

                                Log.d(@"[WiFiManager] NetworkAddressChanged() Count of HWInfo: " + device.m_HWInfo.Count);
                                if (m_InfoUpdateEvent != null)
                                {
                                    // The event carries this adapter's type key and its m_HWInfo
                                    // list, raised while networkObject is still held.
                                    m_InfoUpdateEvent(this, new InformationUpdateEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, device.m_HWInfo));
                                }
                                break;
                            }
                        }
                        #endregion
                    }
                    // One unmatched wireless card stops the scan of the remaining cards. For
                    // example, with cards [matched A, unknown B, matched C], A is refreshed, B
                    // ends the loop, C is not refreshed, and the type-level update below is
                    // raised.
                    if (!found)
                    {
                        break;
                    }
                }
            }
            // found reflects only the last wireless card examined. If that card matched, no
            // type-level update is raised, even when earlier cards were skipped for other reasons.
            if (!found)
            {
                Log.d(@"[WiFiManager] NetworkAddressChanged() if (!found) ");
                Log.d(@"[WiFiManager] NetworkAddressChanged() found: " + found.ToString());
                Log.d(@"[WiFiManager] NetworkAddressChanged() count: " + count);
                Log.d(@"[WiFiManager] NetworkAddressChanged() m_DeviceList.Count: " + m_DeviceList.Count);
                if (m_InfoUpdateEvent != null)
                {
                    m_InfoUpdateEvent(this, new InformationUpdateEventArgs(m_Type, true));
                }
            }
        }

        /// <summary>
        /// During testing, send progress update event.
        /// </summary>
        /// <param name="source">sender.</param>
        /// <param name="e">event information.</param>
        private void TestProgressUpdate(object source, TestProgressEventArgs e)
        {
            // Re-raises an adapter's progress event as this manager's own, keeping the event
            // arguments unchanged.
            m_TestProgressEvent(this, e);
        }

        /// <summary>
        /// Run the given test item
        /// </summary>
        /// <param name="testType">test type</param>
        /// <param name="testItem">test item</param>
        /// <param name="deviceItem">device item</param>
        public override void RunDeviceTestItem(TestType testType, DeviceTestItem testItem, SelectDevice deviceItem)
        {
            // The base class runs first, then the item is executed synchronously on the calling
            // thread by the matching adapter's THREAD_ method.
            base.RunDeviceTestItem(testType, testItem, deviceItem);
            bool find = false;
            foreach (WiFiAdapter device in m_DeviceList)
            {
                // Adapters are matched to the selected device by m_DeviceTypeForMulitDevice. Every
                // case below repeats this lookup, so this check only decides between running and
                // reporting an error.
                if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                {
                    find = true;
                    break;
                }
            }

            if (!find)
            {
                if (m_TestProgressEvent != null)
                {
                    // When no adapter matches, an Error result with "No Device" at 100 percent is
                    // reported and nothing runs.
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, deviceItem.m_DeviceTypeForMulitDevice, testItem.m_OptionName, 100, testItem.m_OptionName, "No Device", TestProgressEventArgs.TestStatus.Error));
                }
                return;
            }

            // The option name picks the adapter method. A name with no case here falls to default
            // and runs nothing.
            switch (testItem.m_OptionName)
            {
                #region case SIGNAL_CHECK:
                case SIGNAL_CHECK:
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                // The shared static hintMessage may still carry a cancel from an
                                // earlier test. Resetting it first keeps this run's connection
                                // prompt from acting as already cancelled.
                                hintMessage.ResetCancelFlag();
                                device.THREAD_SIGNAL_CHECK();
                                break;
                            }
                        }
                        break;
                    }
                #endregion

                #region case CONNECTIVITY_CHECK:
                case CONNECTIVITY_CHECK:
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                hintMessage.ResetCancelFlag();
                                device.THREAD_CONNECTIVITY_CHECK();
                                break;
                            }
                        }
                        break;
                    }
                #endregion

                #region case IPADDRESS_CHECK:
                case IPADDRESS_CHECK:
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                hintMessage.ResetCancelFlag();
                                device.THREAD_IPADDRESS_CHECK();
                                break;
                            }
                        }
                        break;
                    }
                #endregion

                #region case PING_TEST:
                case PING_TEST:
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                hintMessage.ResetCancelFlag();
                                device.THREAD_PING_TEST();
                                break;
                            }
                        }
                        break;
                    }
                #endregion

                #region case BROWSE_TEST:
                case BROWSE_TEST:
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                hintMessage.ResetCancelFlag();
                                device.THREAD_BROWSE_TEST();
                                break;
                            }
                        }
                        break;
                    }
                #endregion

                #region case DOWNLOAD_TEST:
                case DOWNLOAD_TEST:
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                hintMessage.ResetCancelFlag();
                                device.THREAD_DOWNLOAD_TEST();
                                break;
                            }
                        }
                        break;
                    }
                #endregion

                #region case DOWNLOAD_HUGEFILE_TEST:
                case DOWNLOAD_HUGEFILE_TEST:
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                hintMessage.ResetCancelFlag();
                                device.THREAD_DOWNLOAD_HUGE_FILE_TEST();
                                break;
                            }
                        }
                        break;
                    }
                #endregion
                #region case STABILITY_TEST:
                case STABILITY_TEST:
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                hintMessage.ResetCancelFlag();
                                // The threshold setting defaults to 1. It is read from the first
                                // customized setting only when that list is not null, and an empty
                                // list would fail on index 0.
                                int setting = 1;
                                if (testItem.CustomizeSettingList != null)
                                {
                                    setting = testItem.CustomizeSettingList[0].GetParameterValue();
                                }
                                // A period above zero comes from the item. Otherwise
                                // STABILITY_TEST_SECOND is used, so an unset period of 0 runs for
                                // 180 seconds.
                                device.THREAD_STABILITY_CHECK(testItem.m_PeriodSec > 0 ? testItem.m_PeriodSec : STABILITY_TEST_SECOND, setting);
                                break;
                            }
                        }
                        break;
                    }
                #endregion
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts a whole selection. Parallel mode copies the selected items into
        /// m_CurrentDeviceList and starts one STA thread per item at once. Sequential mode hands
        /// everything to THREAD_NON_PARALLEL on one STA thread. In both modes the method returns as
        /// soon as the threads are started.
        /// </summary>
        public override void RunDeviceTestItem(List<SelectDevice> deviceList, bool _isParallel)
        {
            // Every tracked device's copied items are cleared before either mode fills them again,
            // so items from an earlier run never carry over.
            foreach (SelectDevice currect_device in m_CurrentDeviceList)
            {
                currect_device.m_TestItemList.Clear();
            }
            IsParallel = _isParallel;

            if (_isParallel)
            {
                foreach (SelectDevice device in deviceList)
                {
                    foreach (DeviceTestItem testitem in device.m_TestItemList)
                    {
                        // Only items whose m_SelectStatus is true are copied and started. Each
                        // copy is added to the tracked device with the same type key, which gives
                        // CancelAllTest its item list.
                        if (testitem.m_SelectStatus)
                        {
                            foreach (SelectDevice currect_device in m_CurrentDeviceList)
                            {
                                if (device.m_DeviceTypeForMulitDevice == currect_device.m_DeviceTypeForMulitDevice)
                                {
                                    currect_device.m_TestItemList.Add(new DeviceTestItem(testitem.m_OptionName, testitem.m_FunctionType, testitem.m_SelectStatus, testitem.m_TestResult, true));
                                    Log.d("[WiFiManager] RunDeviceTestItem(): Add test item into list: " + testitem.m_OptionName + ", " + testitem.m_FunctionType);
                                    break;
                                }
                            }
                            // The dispatch covers the signal, connectivity, IP address, ping,
                            // browse, download, huge-file and stability items. Any other selected
                            // item is copied but not started here.
                            if (testitem.m_OptionName == SIGNAL_CHECK)
                            {
                                foreach (WiFiAdapter devices in m_DeviceList)
                                {
                                    if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        // Each thread is set to STA before it starts, the
                                        // apartment state WinForms dialogs require. The adapter
                                        // methods run their forms on these threads.
                                        Thread signalTestThread = new Thread(devices.THREAD_SIGNAL_CHECK);
                                        signalTestThread.SetApartmentState(ApartmentState.STA);
                                        signalTestThread.Start();
                                        break;
                                    }
                                }
                            }
                            else if (testitem.m_OptionName == CONNECTIVITY_CHECK)
                            {
                                foreach (WiFiAdapter devices in m_DeviceList)
                                {
                                    if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        Thread connectTestThread = new Thread(devices.THREAD_CONNECTIVITY_CHECK);
                                        connectTestThread.SetApartmentState(ApartmentState.STA);
                                        // Only the most recently started connectivity thread is
                                        // remembered. With two adapters, the second start replaces
                                        // the first in connectivityThread, and CancelTest can then
                                        // abort only that one.
                                        connectivityThread = connectTestThread;
                                        connectTestThread.Start();
                                        break;
                                    }
                                }
                            }
                            else if (testitem.m_OptionName == IPADDRESS_CHECK)
                            {
                                foreach (WiFiAdapter devices in m_DeviceList)
                                {
                                    if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        Thread ipAddressTestThread = new Thread(devices.THREAD_IPADDRESS_CHECK);
                                        ipAddressTestThread.SetApartmentState(ApartmentState.STA);
                                        ipAddressTestThread.Start();
                                        break;
                                    }
                                }
                            }
                            else if (testitem.m_OptionName == PING_TEST)
                            {
                                foreach (WiFiAdapter devices in m_DeviceList)
                                {
                                    if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        Thread pingTestThread = new Thread(devices.THREAD_PING_TEST);
                                        pingTestThread.SetApartmentState(ApartmentState.STA);
                                        pingTestThread.Start();
                                        break;
                                    }
                                }
                            }
                            else if (testitem.m_OptionName == BROWSE_TEST)
                            {
                                foreach (WiFiAdapter devices in m_DeviceList)
                                {
                                    if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        Thread browseTestThread = new Thread(devices.THREAD_BROWSE_TEST);
                                        browseTestThread.SetApartmentState(ApartmentState.STA);
                                        browseTestThread.Start();
                                        break;
                                    }
                                }
                            }
                            else if (testitem.m_OptionName == DOWNLOAD_TEST)
                            {
                                foreach (WiFiAdapter devices in m_DeviceList)
                                {
                                    if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        Thread downloadTestThread = new Thread(devices.THREAD_DOWNLOAD_TEST);
                                        downloadTestThread.SetApartmentState(ApartmentState.STA);
                                        downloadTestThread.Start();
                                        break;
                                    }
                                }
                            }
                            else if (testitem.m_OptionName == DOWNLOAD_HUGEFILE_TEST)
                            {
                                foreach (WiFiAdapter devices in m_DeviceList)
                                {
                                    if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        Thread downloadHugeFileTestThread = new Thread(devices.THREAD_DOWNLOAD_HUGE_FILE_TEST);
                                        downloadHugeFileTestThread.SetApartmentState(ApartmentState.STA);
                                        downloadHugeFileTestThread.Start();
                                        break;
                                    }
                                }
                            }
                            else if (testitem.m_OptionName == STABILITY_TEST)
                            {
                                // Run as a single item, which takes the period and threshold from it.
                                Thread stabilityTestThread = new Thread(() => RunDeviceTestItem(TestType.None, testitem, device));
                                stabilityTestThread.SetApartmentState(ApartmentState.STA);
                                stabilityTestThread.Start();
                            }
                        }
                    }
                }
            }
            else
            {
                Thread allTestThread = new Thread(THREAD_NON_PARALLEL);
                allTestThread.SetApartmentState(ApartmentState.STA);
                // The caller's device list goes to the thread as its ParameterizedThreadStart
                // argument and is cast back inside THREAD_NON_PARALLEL.
                allTestThread.Start(deviceList);
            }
        }

        /// <summary>
        /// Runs the selected items one after another on the current thread. It copies the selected
        /// items into m_CurrentDeviceList under its lock, runs them without the lock, then raises
        /// the all-done event and clears the copies under the lock. The lock is released while
        /// items run, so CancelAllTest can take it and call SetAllItemFinish mid-run.
        /// </summary>
        private void THREAD_NON_PARALLEL(object deviceList)
        {
            lock (m_CurrentDeviceList)
            {
                foreach (SelectDevice device in (List<SelectDevice>)deviceList)
                {
                    foreach (SelectDevice currect_device in m_CurrentDeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == currect_device.m_DeviceTypeForMulitDevice)
                        {
                            foreach (DeviceTestItem testitem in device.m_TestItemList)
                            {
                                if (testitem.m_SelectStatus)
                                {
                                    // The copies are what the run loop and CancelAllTest walk.
                                    // Their m_TestResult starts as the UI item's value, so
                                    // CancelAllTest's check for None depends on the result the
                                    // caller passed in.
                                    currect_device.m_TestItemList.Add(new DeviceTestItem(testitem.m_OptionName, testitem.m_FunctionType, testitem.m_SelectStatus, testitem.m_TestResult, true));
                                    Log.d("[WiFiManager] THREAD_NON_PARALLEL(): Add test item into list: " + testitem.m_OptionName + ", " + testitem.m_FunctionType);
                                }
                            }
                        }
                    }
                }
            }


            // The loop goes device by device and item by item in copy order, and each THREAD_ call
            // blocks until it returns. For example, with signal then ping selected, ping starts
            // only after the signal check finishes.
            foreach (SelectDevice device in (List<SelectDevice>)deviceList)
            {
                foreach (SelectDevice currect_device in m_CurrentDeviceList)
                {
                    if (device.m_DeviceTypeForMulitDevice == currect_device.m_DeviceTypeForMulitDevice)
                    {
                        foreach (DeviceTestItem testitem in currect_device.m_TestItemList)
                        {
                            // m_SelectStatus is read on the copy just before each item. After
                            // SetAllItemFinish clears it, every item not yet started is skipped,
                            // which is how cancel-all stops the rest of the sequence.
                            if (testitem.m_SelectStatus)
                            {
                                // The huge-file and stability items have the last cases here.
                                switch (testitem.m_OptionName)
                                {
                                    #region case SIGNAL_CHECK:
                                    case SIGNAL_CHECK:
                                        {
                                            foreach (WiFiAdapter devices in m_DeviceList)
                                            {
                                                if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    devices.THREAD_SIGNAL_CHECK();
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    #endregion

                                    #region case CONNECTIVITY_CHECK:
                                    case CONNECTIVITY_CHECK:
                                        {
                                            foreach (WiFiAdapter devices in m_DeviceList)
                                            {
                                                if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    devices.THREAD_CONNECTIVITY_CHECK();
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    #endregion

                                    #region case IPADDRESS_CHECK:
                                    case IPADDRESS_CHECK:
                                        {
                                            foreach (WiFiAdapter devices in m_DeviceList)
                                            {
                                                if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    devices.THREAD_IPADDRESS_CHECK();
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    #endregion

                                    #region case PING_TEST:
                                    case PING_TEST:
                                        {
                                            foreach (WiFiAdapter devices in m_DeviceList)
                                            {
                                                if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    devices.THREAD_PING_TEST();
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    #endregion

                                    #region case BROWSE_TEST:
                                    case BROWSE_TEST:
                                        {
                                            foreach (WiFiAdapter devices in m_DeviceList)
                                            {
                                                if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    devices.THREAD_BROWSE_TEST();
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    #endregion

                                    #region case DOWNLOAD_TEST:
                                    case DOWNLOAD_TEST:
                                        {
                                            foreach (WiFiAdapter devices in m_DeviceList)
                                            {
                                                if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    devices.THREAD_DOWNLOAD_TEST();
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    #endregion

                                    #region case DOWNLOAD_HUGEFILE_TEST:
                                    case DOWNLOAD_HUGEFILE_TEST:
                                        {
                                            foreach (WiFiAdapter devices in m_DeviceList)
                                            {
                                                if (devices.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    devices.THREAD_DOWNLOAD_HUGE_FILE_TEST();
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    #endregion

                                    #region case STABILITY_TEST:
                                    case STABILITY_TEST:
                                        {
                                            // The tracking copy holds no settings, so the UI item is run.
                                            RunDeviceTestItem(TestType.None, device.m_TestItemList.Find(x => x.m_OptionName == STABILITY_TEST), device);
                                            break;
                                        }
                                        #endregion
                                }
                            }
                        }
                    }
                }
            }
            lock (m_CurrentDeviceList)
            {
                Log.d("[WiFiManager] THREAD_NON_PARALLEL(): Send AllDoneEvent.");
                // Raised once after all devices finish, whether or not items were skipped. The
                // copies are then cleared, so a later CancelAllTest finds empty lists.
                m_TestAllDoneEvent(this, new TestAllDoneEventArgs(m_Type));
                foreach (SelectDevice device in m_CurrentDeviceList)
                {
                    device.m_TestItemList.Clear();
                }
            }
        }

        /// <summary>
        /// Cancel the given test item.
        /// </summary>
        /// <param name="testItemName">test item name</param>
        /// <param name="deviceName">device model name</param>
        public override void CancelTest(string testItemName, string deviceName)
        {
            // Cancels one item on the adapter whose type key equals deviceName, after the base
            // class has run. Each case cancels the shared hintMessage, which affects any other
            // test waiting on that prompt. It stops that item's form, thread or loop and reports
            // Cancelled at 100 percent with sCancel. A name with no case does nothing beyond the
            // base call.
            base.CancelTest(testItemName, deviceName);
            switch (testItemName)
            {
                #region case SIGNAL_CHECK:
                case (SIGNAL_CHECK):
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                hintMessage.Cancel();
                                if (device.signalForm != null)
                                {
                                    device.signalForm.CancelProcess();
                                }
                                if (m_TestProgressEvent != null)
                                {
                                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, SIGNAL_CHECK, 100, SIGNAL_CHECK, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                }
                                break;
                            }
                        }
                        break;
                    }
                #endregion

                #region case CONNECTIVITY_CHECK:
                case (CONNECTIVITY_CHECK):
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                // IsCancel is raised before the abort, so a connectivity check
                                // that is not the stored thread still sees the flag. The stored
                                // connectivity thread is aborted and forgotten, even if it belongs
                                // to a different adapter.
                                device.IsCancel = true;
                                hintMessage.Cancel();
                                if (connectivityThread != null)
                                {
                                    connectivityThread.Abort();
                                    connectivityThread = null;
                                }
                                if (m_TestProgressEvent != null)
                                {
                                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, deviceName, CONNECTIVITY_CHECK, 100, CONNECTIVITY_CHECK, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                }
                                break;
                            }
                        }
                        break;
                    }
                #endregion

                #region case IPADDRESS_CHECK:
                case (IPADDRESS_CHECK):
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                // IsCancel stays true only when no IP form is open, so the running
                                // check can see it. When a form exists, CancelProcess stops it and
                                // the flag is put back to false.
                                device.IsCancel = true;
                                hintMessage.Cancel();
                                if (device.ipAddressForm != null)
                                {
                                    device.ipAddressForm.CancelProcess();
                                    device.IsCancel = false;
                                }
                                if (m_TestProgressEvent != null)
                                {
                                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, IPADDRESS_CHECK, 100, IPADDRESS_CHECK, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                }
                                break;
                            }
                        }
                        break;
                    }
                #endregion

                #region case PING_TEST:
                case (PING_TEST):
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                // Same rule as the IP check: the flag is left set only when there
                                // is no ping form to cancel.
                                device.IsCancel = true;
                                hintMessage.Cancel();
                                if (device.pingForm != null)
                                {
                                    device.pingForm.CancelProcess();
                                    device.IsCancel = false;
                                }
                                if (m_TestProgressEvent != null)
                                {
                                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, PING_TEST, 100, PING_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                }
                                break;
                            }
                        }
                        break;
                    }
                #endregion

                #region case BROWSE_TEST:
                case (BROWSE_TEST):
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                hintMessage.Cancel();
                                if (device.browseForm != null)
                                {
                                    device.browseForm.CancelProcess();
                                }
                                if (m_TestProgressEvent != null)
                                {
                                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, BROWSE_TEST, 100, BROWSE_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                }
                                break;
                            }
                        }
                        break;
                    }
                #endregion

                #region case DOWNLOAD_TEST:
                case (DOWNLOAD_TEST):
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                hintMessage.Cancel();
                                if (device.downloadForm != null)
                                {
                                    device.downloadForm.CancelProcess();
                                }
                                if (m_TestProgressEvent != null)
                                {
                                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, DOWNLOAD_TEST, 100, DOWNLOAD_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                }
                                break;
                            }
                        }
                        break;
                    }
                #endregion

                #region case DOWNLOAD_HUGEFILE_TEST:
                case (DOWNLOAD_HUGEFILE_TEST):
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                hintMessage.Cancel();
                                if (device.m_HugeFileForm != null)
                                {
                                    device.m_HugeFileForm.CancelProcess();
                                }
                                if (m_TestProgressEvent != null)
                                {
                                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, DOWNLOAD_HUGEFILE_TEST, 100, DOWNLOAD_HUGEFILE_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                }
                                break;
                            }
                        }
                        break;
                    }
                #endregion
                #region case STABILITY_TEST:
                case (STABILITY_TEST):
                    {
                        foreach (WiFiAdapter device in m_DeviceList)
                        {
                            if (device.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                hintMessage.Cancel();
                                // The stability loop is stopped through the adapter itself, since
                                // it has no form field here.
                                device.CancelStabilityTest();
                                if (m_TestProgressEvent != null)
                                {
                                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, STABILITY_TEST, 100, STABILITY_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                }
                                break;
                            }
                        }
                        break;
                    }
                    #endregion
            }

        }

        /// <summary>
        /// Cancels everything in progress. Under the m_CurrentDeviceList lock it first clears every
        /// copy's select flag, then walks each tracked device. Items still at result None are
        /// cancelled by type and reported as Cancelled. Devices with no copied items get six
        /// Cancelled reports and may trigger the all-done event.
        /// </summary>
        public override void CancelAllTest()
        {
            #region Cancel All
            Log.d("[WiFiManager] CancelAllTest()");
            base.CancelAllTest();
            lock (m_CurrentDeviceList)
            {
                // Clearing select flags first makes THREAD_NON_PARALLEL skip every item it has not
                // yet started, once it reads the next flag.
                SetAllItemFinish();
                foreach (SelectDevice device in m_CurrentDeviceList)
                {
                    if (device.m_TestItemList.Count() > 0)
                    {
                        foreach (DeviceTestItem testitem in device.m_TestItemList)
                        {
                            // Items whose result is no longer None are treated as finished and
                            // left alone. The switch has no stability case, so a pending stability
                            // item receives no cancel call or event from this method.
                            if (testitem.m_TestResult == TestExcuteResult.None)
                            {
                                switch (testitem.m_OptionName)
                                {
                                    case (SIGNAL_CHECK):
                                        {
                                            foreach (WiFiAdapter wifiDevice in m_DeviceList)
                                            {
                                                if (wifiDevice.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    if (wifiDevice.signalForm != null)
                                                    {
                                                        wifiDevice.signalForm.CancelProcess();
                                                    }
                                                    if (m_TestProgressEvent != null)
                                                    {
                                                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, wifiDevice.m_DeviceTypeForMulitDevice, SIGNAL_CHECK, 100, SIGNAL_CHECK, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    case (CONNECTIVITY_CHECK):
                                        {
                                            // The connectivity case uses only the single stored
                                            // thread and does not look up the adapter, so it
                                            // aborts whichever connectivity thread was started
                                            // last.
                                            if (connectivityThread != null)
                                            {
                                                connectivityThread.Abort();
                                                connectivityThread = null;
                                            }
                                            if (m_TestProgressEvent != null)
                                            {
                                                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, CONNECTIVITY_CHECK, 100, CONNECTIVITY_CHECK, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                            }
                                            break;
                                        }
                                    case (IPADDRESS_CHECK):
                                        {
                                            foreach (WiFiAdapter wifiDevice in m_DeviceList)
                                            {
                                                if (wifiDevice.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    if (wifiDevice.ipAddressForm != null)
                                                    {
                                                        wifiDevice.ipAddressForm.CancelProcess();
                                                    }
                                                    if (m_TestProgressEvent != null)
                                                    {
                                                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, IPADDRESS_CHECK, 100, IPADDRESS_CHECK, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    case (PING_TEST):
                                        {
                                            foreach (WiFiAdapter wifiDevice in m_DeviceList)
                                            {
                                                if (wifiDevice.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    if (wifiDevice.pingForm != null)
                                                    {
                                                        wifiDevice.pingForm.CancelProcess();
                                                    }
                                                    if (m_TestProgressEvent != null)
                                                    {
                                                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, PING_TEST, 100, PING_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    case (BROWSE_TEST):
                                        {
                                            foreach (WiFiAdapter wifiDevice in m_DeviceList)
                                            {
                                                if (wifiDevice.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    if (wifiDevice.browseForm != null)
                                                    {
                                                        wifiDevice.browseForm.CancelProcess();
                                                    }
                                                    if (m_TestProgressEvent != null)
                                                    {
                                                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, BROWSE_TEST, 100, BROWSE_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    case (DOWNLOAD_TEST):
                                        {
                                            foreach (WiFiAdapter wifiDevice in m_DeviceList)
                                            {
                                                if (wifiDevice.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    if (wifiDevice.downloadForm != null)
                                                    {
                                                        wifiDevice.downloadForm.CancelProcess();
                                                    }
                                                    if (m_TestProgressEvent != null)
                                                    {
                                                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, DOWNLOAD_TEST, 100, DOWNLOAD_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    case (DOWNLOAD_HUGEFILE_TEST):
                                        {
                                            foreach (WiFiAdapter wifiDevice in m_DeviceList)
                                            {
                                                if (wifiDevice.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                                {
                                                    if (wifiDevice.m_HugeFileForm != null)
                                                    {
                                                        wifiDevice.m_HugeFileForm.CancelProcess();
                                                    }
                                                    if (m_TestProgressEvent != null)
                                                    {
                                                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, DOWNLOAD_HUGEFILE_TEST, 100, DOWNLOAD_HUGEFILE_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A device with an empty item list gets Cancelled reports for the first
                        // six item names; the huge-file and stability names are not reported. For
                        // example, with devices A and B both empty, A gets six reports, then B
                        // gets six and the all-done event.
                        if (m_TestProgressEvent != null)
                        {
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, SIGNAL_CHECK, 100, SIGNAL_CHECK, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, CONNECTIVITY_CHECK, 100, CONNECTIVITY_CHECK, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, IPADDRESS_CHECK, 100, IPADDRESS_CHECK, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, PING_TEST, 100, PING_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, BROWSE_TEST, 100, BROWSE_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, DOWNLOAD_TEST, 100, DOWNLOAD_TEST, sCancel, TestProgressEventArgs.TestStatus.Cancelled));
                            // The all-done event is raised only when the empty device is the last
                            // one in m_CurrentDeviceList, and the return ends the walk there.
                            if (m_CurrentDeviceList.LastOrDefault().m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                            {
                                Log.d("[WiFiManager] CancelAllTest(): Send AllDoneEvent.");
                                m_TestAllDoneEvent(this, new TestAllDoneEventArgs(m_Type));
                                return;
                            }
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Sets m_SelectStatus to false on every copied item of every tracked device. CancelAllTest
        /// calls it while holding the m_CurrentDeviceList lock, and the sequential runner reads
        /// these flags to decide which items to skip.
        /// </summary>
        private void SetAllItemFinish()
        {
            foreach (SelectDevice device in m_CurrentDeviceList)
            {
                foreach (DeviceTestItem testitem in device.m_TestItemList)
                {
                    testitem.m_SelectStatus = false;
                }
            }
        }

        #endregion

    }
}
