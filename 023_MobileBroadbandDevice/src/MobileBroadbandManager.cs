/*
 * Finds the mobile broadband adapters that the Mobile Broadband COM API reports, keeps their
 * hardware and IP details current when Windows reports network changes, and runs and cancels their
 * diagnostic test items. GenerateDevices builds m_DeviceList and hooks each adapter's progress
 * event to TestProgressUpdate. TestProgressUpdate relays that progress and marks the matching
 * tracking copy in m_CurrentDeviceList as finished. RunDeviceTestItem(list) copies the selected
 * items into those tracking lists, then starts either one thread per item (parallel) or one thread
 * that runs them in turn. SendAllDone raises the all-done event in parallel mode and
 * THREAD_NON_PARALLEL raises it in sequential mode, while CancelTest and CancelAllTest stop
 * running work and report cancelled items as failed.
 */
using System;
using LogDebug;
using System.Net;
using System.Threading;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using DiagnosticPlugin;
using DiagnosticEvent;
using ADCommonType;
using System.Collections.Generic;
using System.Linq;
using MbnApi;
using WiFiDevice;

namespace MobileBroadbandDevice
{
    /// <summary>
    /// Adapters are matched by m_DeviceTypeForMulitDevice throughout. The adapters in m_DeviceList
    /// are compared with the SelectDevice entries passed in by the caller and with the tracking
    /// entries in m_CurrentDeviceList.
    /// </summary>
    public class MobileBroadbandManager : DeviceManager
    {
        /// <summary>
        /// These option names are the keys of every switch and comparison on m_OptionName below.
        /// Each must equal the name the test items carry, character for character, so changing the
        /// text changes which code runs for an item.
        /// </summary>
        public const string SIGNAL_CHECK = "Signal Check";
        public const string CONNECTIVITY_CHECK = "Connectivity Check";
        public const string IPADDRESS_CHECK = "IP Address Check";
        public const string PING_TEST = "Ping Function Test";
        public const string BROWSE_TEST = "Browse Function Test";
        public const string DOWNLOAD_TEST = "Download Function Test";
        public const string STABILITY_TEST = "Connection Stability Test";
        /// <summary>
        /// Default stability period in seconds. It is used when an item's m_PeriodSec is zero or
        /// negative.
        /// </summary>
        public const int STABILITY_TEST_SECOND = 180;

        public const string sFail = "User click the \"Fail\" button";
        public const string sCancel = "Cancelled by user";
        public const string sNoConnection = "No mobile network connection was detected";
        public const string sRemindConnect = "No mobile network connection was detected. Connect your network adapter to a mobile network, then select \"OK\" to continue testing, or select \"Cancel\" to Fail testing.";

        /// <summary>
        /// One prompt is shared by every instance and every adapter. Each single-item run resets
        /// its cancel flag before starting, and every cancel path calls Cancel on it, so cancelling
        /// any item also cancels a prompt shown for another adapter.
        /// </summary>
        public static HintMessage hintMessage = new HintMessage(sRemindConnect);
        /// <summary>
        /// Static lock, so adapter detail refreshes are serialized across all manager instances.
        /// NetworkChange events are raised on threads other than the subscriber's and can overlap,
        /// and each refresh rewrites shared adapter fields.
        /// </summary>
        private static object networkObject = new object();
        /// <summary>
        /// Set when the connectivity check starts on its own thread; aborted and cleared by the
        /// cancel paths.
        /// </summary>
        Thread connectivityThread;

        /// <summary>
        /// Set when GenerateDevices finds at least one broadband interface. Together with the WinPE
        /// flag, it decides whether adapters get progress handlers and their supported item sets.
        /// </summary>
        private bool HasMobileBroadband = false;
        /// <summary>
        /// Records the mode of the latest list run. SendAllDone acts only when this is true,
        /// because in sequential mode the worker thread raises its own all-done event.
        /// </summary>
        private bool IsParallel;

        /// <summary>
        /// Initialize DeviceManager to get m_DeviceList and m_Type, then attach NetworkChange handler.
        /// </summary>
        public MobileBroadbandManager()
        {
            m_Type = "Mobile Broadband Device";

            // Both handlers stay attached for the life of the object. They run on framework
            // threads, so a detail refresh can happen while a test thread is also using the same
            // adapter objects.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
        }

        /// <summary>
        /// Rebuilds m_DeviceList with one adapter per interface reported by the broadband interface
        /// manager, indexed 0, 1, 2 in the order returned. A COM failure is logged, and the list
        /// keeps whatever was added before it, possibly nothing. SetAllTestItmeList is called on
        /// both branches, so the UI item lists are built even with no adapter or under WinPE.
        /// </summary>
        public override List<Device> GenerateDevices()
        {
            try
            {
                this.m_DeviceList.Clear();
                int m = 0;

                MbnInterfaceManager m_MbnInterfaceManager = new MbnInterfaceManager();
                IMbnInterfaceManager mbnInterfaceManager = (IMbnInterfaceManager)m_MbnInterfaceManager;
                // The result is cast straight to an interface array. With no broadband hardware
                // the loop does not run, and the flag keeps the value it already had.
                IMbnInterface[] mbnInterfaces = (IMbnInterface[])mbnInterfaceManager.GetInterfaces();

                foreach (IMbnInterface mbnInterface in mbnInterfaces)
                {
                    Log.d("[XXXXXXXX][MobileBroadbandManager]GenerateDevice(): Has Mobile broadband flag set true.");
                    HasMobileBroadband = true;

                    // m++ passes the current index and then increments it, so the first adapter
                    // gets 0 and the second gets 1.
                    this.m_DeviceList.Add(new MobileBroadbandAdapter(mbnInterface, m++ ,m_IsACCMode));
                }
            }
            catch(Exception exc)
            {
                Log.e("[MobileBroadbandManager] GenerateDevices()", exc);
            }

            Log.d("[XXXXXXXX][MobileBroadbandManager]GenerateDevice(): Has Mobile broadband flag: " + HasMobileBroadband.ToString());
            Log.d("[XXXXXXXX][MobileBroadbandManager]GenerateDevice(): ACC mode flag: " + m_IsACCMode.ToString());
            Log.d("[XXXXXXXX][MobileBroadbandManager]GenerateDevice(): WinPE flag: " + m_IsWinPEOS.ToString());
            // Under WinPE, or with no adapter, no progress handler is attached. Adapter results
            // then never reach TestProgressUpdate, and no tracking copy is marked finished through
            // it.
            if (HasMobileBroadband && !m_IsWinPEOS)
            {
                foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                {
                    // Routing each adapter's progress through TestProgressUpdate is what lets the
                    // manager relay it to listeners and record the result on the tracking copy.
                    // Without it, SendAllDone would see items finish only after a cancel-all
                    // clears their flags.
                    device.m_TestProgressEvent += new TestProgressEventHandler(TestProgressUpdate);
                    // Each adapter receives its supported items from the ACC mode flag before the
                    // item list is built in the next step, so the list reflects each adapter's
                    // set.
                    device.SetSupportTestItem(m_IsACCMode);
                }

                this.SetAllTestItmeList();

                // The stability period is forced on the UI copies of the item, because those
                // copies are what RunDeviceTestItem receives. SetAllTestItmeList fills that list on a
                // worker thread, so the list may still be empty here; RunDeviceTestItem falls back to
                // STABILITY_TEST_SECOND for an unset period.
                foreach (SelectDevice device in this.m_UISelectDeviceList)
                {
                    foreach (DeviceTestItem testItem in device.m_TestItemList)
                    {
                        if (testItem.m_OptionName.Equals(MobileBroadbandManager.STABILITY_TEST))
                        {
                            testItem.m_PeriodSec = MobileBroadbandManager.STABILITY_TEST_SECOND;
                        }                            
                    }
                }
            }
            else
            {
                this.SetAllTestItmeList();
            }

            return this.m_DeviceList;
        }

        /// <summary>
        /// An availability change only asks listeners for a general refresh of this device type; no
        /// adapter data is read here.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (m_InfoUpdateEvent != null) m_InfoUpdateEvent(this, new InformationUpdateEventArgs(m_Type, true));//For update Win ME       
        }

        /// <summary>
        /// Rebuilds m_HWInfo for each current network interface whose Id equals a known adapter's
        /// m_GUID. The data comes from WMI, PnP driver data, the interface's IP properties, the DNS
        /// configuration and the broadband connection, and the result is sent in a per-adapter
        /// update event. With no known adapters, or when fewer adapters matched than are known, a
        /// general refresh is requested instead.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            if (this.m_DeviceList == null || this.m_DeviceList.Count == 0)
            {
                if (m_InfoUpdateEvent != null) m_InfoUpdateEvent(this, new InformationUpdateEventArgs(m_Type, true));//For update Win ME     

                return;
            }

            NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            bool isDeviceExist = false;

            // Counts the known adapters that matched a present interface. The total is compared
            // with the list size after the loop.
            int count = 0;
            foreach (NetworkInterface ni in allNetworkInterfaces)
            {
                isDeviceExist = false;
                foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                {
                    // m_GUID must hold the interface Id string exactly as NetworkInterface reports
                    // it. The WMI step below then rewrites it from the GUID property of the
                    // matched WMI adapter.
                    if (device.m_GUID.Equals(ni.Id))
                    {
                        isDeviceExist = true;
                        count++;

                        lock (networkObject)
                        {
                            Log.d($"[MobileBroadbandManager] NetworkAddressChanged() Inferface ID: {ni.Id}");
                            // m_HWInfo is rebuilt from empty on each refresh, so the entries
                            // appended below are the complete set sent in the update event.
                            device.m_HWInfo.Clear();

                            //WMI sId Name Manufacturer MACAddress
                            try
                            {
                                // Scans every Win32_NetworkAdapter and copies the name, GUID,
                                // manufacturer, MAC and enabled state from the first adapter whose
                                // GUID equals the interface Id. The null checks pass over adapters
                                // that lack one of those properties, such as entries with no GUID.
                                ManagementObjectSearcher mos = DeviceManager.GetManagementSearcher("Win32_NetworkAdapter", "*");
                                foreach (ManagementObject mk in mos.Get())
                                {
                                    if (mk.GetPropertyValue("Name") != null &&
                                        mk.GetPropertyValue("MACAddress") != null &&
                                        mk.GetPropertyValue("GUID") != null &&
                                        mk.GetPropertyValue("Manufacturer") != null &&
                                        mk.GetPropertyValue("AdapterTypeID") != null &&
                                        mk.GetPropertyValue("GUID").Equals(ni.Id))
                                    {
                                        device.m_Name = mk.GetPropertyValue("Name").ToString();
                                        device.m_GUID = mk.GetPropertyValue("GUID").ToString();
                                        device.m_Manufacturer = mk.GetPropertyValue("Manufacturer").ToString();
                                        device.m_MACAddress = mk.GetPropertyValue("MACAddress").ToString();
                                        device.m_IsNetEnable = mk.GetPropertyValue("NetEnabled").ToString();
                                        break;
                                    }
                                }
                            }
                            catch (Exception E)
                            {
                                Log.e("[MobileBroadbandManager] NetworkAddressChanged() WMI ", E);
                            }

                            //Driver Version and Hardware ID(s)
                            try
                            {
                                List<WmiPnPSignedDriver> pnpDriverList = DeviceManager.GetOneDeviceClassDriverData(DeviceClass.NET);
                                // With no NET-class driver data, continue jumps to the next
                                // adapter of the inner loop and leaves the lock. The rest of this
                                // refresh, including the update event, is skipped for this
                                // adapter, although it was already counted.
                                if (pnpDriverList.Count == 0) continue;
                                foreach (WmiPnPSignedDriver pnpDriver in pnpDriverList)
                                {
                                    // Driver rows are matched by display name, so this depends on
                                    // m_Name having been set by the WMI step above. The first row
                                    // with an equal DeviceName supplies the driver version and the
                                    // hardware IDs.
                                    if (pnpDriver.DeviceName == device.m_Name)
                                    {
                                        device.m_DriverVersion = pnpDriver.DriverVersion;
                                        device.m_HWIDs = DeviceManager.GetOneDriverHardwareIDs(pnpDriver.DeviceID, true);
                                        break;
                                    }
                                }
                            }
                            catch (Exception E)
                            {
                                Log.e("[MobileBroadbandManager] NetworkAddressChanged() Driver Version & HardWare ID ", E);
                            }

                            //IPv4+IPv6 DefaultIPGateway & IPAddress & IPSubnet & TransmitSpeed
                            if (ni.OperationalStatus.Equals(OperationalStatus.Up))
                            {
                                try
                                {
                                    GatewayIPAddressInformationCollection c_Collection = ni.GetIPProperties().GatewayAddresses;
                                    foreach (GatewayIPAddressInformation address in c_Collection)
                                    {
                                        // The split uses link-local status alone: any gateway that
                                        // is not an IPv6 link-local address is stored and labelled
                                        // as IPv4.
                                        if (!address.Address.IsIPv6LinkLocal)//IPv4
                                        {
                                            device.m_IPV4GatewayAddress = address.Address.ToString();
                                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 Default Gateway", device.m_IPV4GatewayAddress, this.m_Type));
                                        }
                                        else//IPv6
                                        {
                                            device.m_IPV6GatewayAddress = address.Address.ToString();
                                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV6 Default Gateway", device.m_IPV6GatewayAddress, this.m_Type));
                                        }
                                    }

                                    UnicastIPAddressInformationCollection UICollection = ni.GetIPProperties().UnicastAddresses;
                                    // Each address appends an entry and also overwrites the stored
                                    // field. With several addresses of one family, m_HWInfo lists
                                    // them all while the field keeps the last one.
                                    foreach (UnicastIPAddressInformation item in UICollection)
                                    {
                                        // Any family other than InterNetwork is treated as IPv6
                                        // here.
                                        if (item.Address.AddressFamily == AddressFamily.InterNetwork)//IPv4
                                        {
                                            device.m_IPV4Address = item.Address.ToString();
                                            device.m_Mask = item.IPv4Mask.ToString();
                                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 Address", device.m_IPV4Address, this.m_Type));
                                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.SubnetMask, "Subnet Mask", device.m_Mask, this.m_Type));
                                        }
                                        else//IPv6
                                        {
                                            device.m_IPV6Address = item.Address.ToString();
                                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV6 Address", device.m_IPV6Address, this.m_Type));
                                        }
                                    }

                                    // Native adapter rows are matched to the interface by
                                    // description text. The transmit speed is divided by 10^6 and
                                    // suffixed, so 150000000 gives "150Mbps" and 7200000 gives
                                    // "7.2Mbps".
                                    foreach (IPIntertop.IP_ADAPTER_ADDRESSES pAdapterAddresses in IPIntertop.GetIPAdapters(IPIntertop.FAMILY.UNSPEC))
                                    {
                                        if (pAdapterAddresses.Description == ni.Description)
                                        {
                                            device.m_Speed = ((double)pAdapterAddresses.TrasmitLinkSpeed / Math.Pow(10, 6)).ToString() + "Mbps";
                                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Speed, "Speed", device.m_Speed, this.m_Type));
                                        }
                                    }
                                }
                                catch (Exception E)
                                {
                                    Log.e("[MobileBroadbandManager] NetworkAddressChanged() Gateway Address & IP Address(Both IPv4 & IPv6) & Speed ", E);
                                }
                            }
                            else
                            {
                                // Only these five fields are emptied; the subnet mask and the
                                // other fields keep their earlier values.
                                device.m_IPV4GatewayAddress = string.Empty;
                                device.m_IPV6GatewayAddress = string.Empty;
                                device.m_IPV4Address = string.Empty;
                                device.m_IPV6Address = string.Empty;
                                device.m_Speed = string.Empty;
                            }

                            //DNS
                            try
                            {
                                // The configuration row is selected by a SettingID equal to the
                                // adapter GUID. The DNS domain and each DNS server, in search
                                // order, each become a separate entry.
                                var mc_DnsServer = new ManagementObjectSearcher("root\\CIMV2", string.Format("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE SettingID = '{0}'", device.m_GUID));
                                foreach (ManagementObject manageObject in mc_DnsServer.Get())
                                {
                                    if (manageObject["DNSDomain"] != null)
                                    {
                                        device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "DNS Domain", manageObject["DNSDomain"].ToString(), this.m_Type));
                                    }

                                    if (manageObject["DNSServerSearchOrder"] != null)
                                    {
                                        // DNSServerSearchOrder is a string array in WMI, with one
                                        // server per element.
                                        string[] strDnsServer = (string[])manageObject["DNSServerSearchOrder"];
                                        foreach (string strValue in strDnsServer)
                                        {
                                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "DNS Server", strValue, this.m_Type));
                                        }
                                    }
                                }
                            }
                            catch (Exception E)
                            {
                                Log.e("[MobileBroadbandManager] NetworkAddressChanged() DNS ", E);
                            }

                            // Only the first connection that the connection manager returns
                            // supplies the SSID entry. With no connections, no SSID entry is added
                            // and the field keeps its value; a COM failure empties the field.
                            try
                            {
                                MbnInterfaceManager m_MbnInterfaceManager = new MbnInterfaceManager();
                                IMbnInterfaceManager mbnInterfaceManager = (IMbnInterfaceManager)m_MbnInterfaceManager;
                                MbnConnectionManager m_MbnConnectionManager = new MbnConnectionManager();
                                IMbnConnectionManager mbnConnMgr = (IMbnConnectionManager)m_MbnConnectionManager;
                                IMbnConnection[] mbnConnections = (IMbnConnection[])mbnConnMgr.GetConnections();

                                foreach (IMbnConnection mbnConnection in mbnConnections)
                                {
                                    device.m_SSID = mbnConnection.ConnectionID;
                                    device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Others, "SSID", device.m_SSID, this.m_Type));
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                                device.m_SSID = "";
                            }

                            // These summary entries are appended whenever the refresh gets this
                            // far, even when an earlier step failed. In that case they carry
                            // whatever the fields held before.
                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.ModelName, "Model Name", device.m_Name, this.m_Type));
                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.HardwareID, "HardWare ID(s)", device.m_HWIDs, this.m_Type));
                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.DriverVersion, "Driver Version", device.m_DriverVersion, this.m_Type));
                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Manufacturer, "Manufacturer", device.m_Manufacturer, this.m_Type));
                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.MACAddress, "MAC Address", device.m_MACAddress, this.m_Type));
                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 DHCP Server", device.m_DHCPAddress, this.m_Type));
                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.NetEnable, "Net Enable", device.m_IsNetEnable, this.m_Type));
                            device.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.NetEnable, "DHCP Enable", device.m_IsDHCPEnable, this.m_Type));

                            Log.d("[EthernetManager] NetworkAddressChanged() Count of HWInfo: " + device.m_HWInfo.Count);
                            // The update names this adapter by its multi-device key and carries
                            // the rebuilt list, unlike the general refresh which names only the
                            // device type.
                            if (m_InfoUpdateEvent != null) m_InfoUpdateEvent(this, new InformationUpdateEventArgs(m_Type, device.m_DeviceTypeForMulitDevice ,device.m_HWInfo));
                        }

                        // Stops at the first adapter matching this interface and moves on to the
                        // next interface.
                        break;
                    }
                }
            }

            // A general refresh is requested when fewer adapters were refreshed than are known.
            if (count < this.m_DeviceList.Count)
            {
                // For example, with two adapters known and only one matching interface present,
                // count is 1 and this general refresh is sent.
                if (m_InfoUpdateEvent != null) m_InfoUpdateEvent(this, new InformationUpdateEventArgs(m_Type, true));//For update Win ME     
            }
        }

        /// <summary>
        /// Relays every adapter progress event outward. Once an event reports 100 percent with a
        /// status other than Testing or Hide, it records that result on the tracking copy and
        /// checks whether a parallel run is complete.
        /// </summary>
        private void TestProgressUpdate(Object source, TestProgressEventArgs e)
        {
            m_TestProgressEvent(this, e);
            if (e.m_Percentage >= 100 && e.m_TestStatus != TestProgressEventArgs.TestStatus.Testing && e.m_TestStatus != TestProgressEventArgs.TestStatus.Hide)
            {
                TestExcuteResult result;
                // The status is mapped to a result by member name. A status whose name has no
                // TestExcuteResult counterpart is recorded as Failed.
                if (!Enum.TryParse(e.m_TestStatus.ToString(), out result))
                    result = TestExcuteResult.Failed;
                // SetItemFinish compares the function type carried by the event against option
                // names. The adapter must therefore put the option name in that field for the
                // tracking copy to be marked.
                SetItemFinish(e.m_DeviceTypeForMultiDevice, e.m_FunctionType, result);
                SendAllDone();
            }
        }

        /// <summary>
        /// Runs one item for one adapter on the calling thread, after the base class step. The
        /// adapter is found by key; when none matches, a NoDevice result at 100 percent is reported
        /// and nothing runs. Each branch clears the shared prompt's cancel flag first, so a cancel
        /// left over from an earlier test is dropped before this one starts.
        /// </summary>
        public override void RunDeviceTestItem(TestType testType, DeviceTestItem testItem, SelectDevice deviceItem)
        {
            base.RunDeviceTestItem(testType, testItem, deviceItem);

            bool IsFindIndex = false;
            foreach (MobileBroadbandAdapter device in this.m_DeviceList)
            {
                if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                {
                    IsFindIndex = true;
                    break;
                }
            }

            if (!IsFindIndex)
            {
                // This report goes straight to listeners and not through TestProgressUpdate, so it
                // does not mark any tracking copy finished.
                if (m_TestProgressEvent != null)
                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, deviceItem.m_DeviceTypeForMulitDevice, testItem.m_OptionName, 100, testItem.m_OptionName, "No Device", DiagnosticEvent.TestProgressEventArgs.TestStatus.NoDevice));

                return;
            }

            // Option names are compared with the constants above. An unknown name runs nothing and
            // reports nothing.
            switch (testItem.m_OptionName)
            {
                case SIGNAL_CHECK:
                    // Each branch searches m_DeviceList again by key; the search above only
                    // established that a match exists.
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                        {
                            hintMessage.ResetCancelFlag();
                            device.THREAD_SIGNAL_CHECK();
                            break;
                        }
                    }
                    break;
                case MobileBroadbandManager.CONNECTIVITY_CHECK:
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                        {
                            hintMessage.ResetCancelFlag();
                            device.THREAD_CONNECTIVITY_CHECK();
                            break;
                        }
                    }
                    break;
                case MobileBroadbandManager.IPADDRESS_CHECK:
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                        {
                            hintMessage.ResetCancelFlag();
                            device.THREAD_IPADDRESS_CHECK();
                            break;
                        }
                    }
                    break;
                case MobileBroadbandManager.PING_TEST:
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                        {
                            hintMessage.ResetCancelFlag();
                            device.THREAD_PING_TEST();
                            break;
                        }
                    }
                    break;
                case MobileBroadbandManager.BROWSE_TEST:
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                        {
                            hintMessage.ResetCancelFlag();
                            device.THREAD_BROWSE_TEST();
                            break;
                        }
                    }
                    break;
                case MobileBroadbandManager.DOWNLOAD_TEST:
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                        {
                            hintMessage.ResetCancelFlag();
                            device.THREAD_DOWNLOAD_TEST();
                            break;
                        }
                    }
                    break;
                case MobileBroadbandManager.STABILITY_TEST:
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                        {
                            hintMessage.ResetCancelFlag();

                            // The parallel count defaults to 1. When settings exist, the first
                            // setting's value is used, so the list must then hold at least one
                            // entry.
                            int parallelTimes = 1;
                            if (testItem.CustomizeSettingList != null)
                            {
                                parallelTimes = testItem.CustomizeSettingList[0].GetParameterValue();
                            }

                            // For example, a period of 0 runs for 180 seconds, while a period of
                            // 60 runs for 60 seconds.
                            device.THREAD_STABILITY_CHECK(testItem.m_PeriodSec > 0 ? testItem.m_PeriodSec : MobileBroadbandManager.STABILITY_TEST_SECOND, parallelTimes);
                            break;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Starts a run of the selected items of the given devices. The tracking lists in
        /// m_CurrentDeviceList are emptied, then refilled with copies of the selected items, which
        /// TestProgressUpdate and SendAllDone use to tell when the run is over. Only devices
        /// already present in m_CurrentDeviceList get tracking copies.
        /// </summary>
        public override void RunDeviceTestItem(List<SelectDevice> deviceList, bool _isParallel)
        {
            foreach (SelectDevice item in this.m_CurrentDeviceList)
            {
                item.m_TestItemList.Clear();
            }

            // Stored before any thread starts, so SendAllDone, which is called from progress
            // events, knows which mode raises the all-done event.
            this.IsParallel = _isParallel;
            if (_isParallel)
            {
                foreach (SelectDevice device in deviceList)
                {
                    foreach (DeviceTestItem testItem in device.m_TestItemList)
                    {
                        if (testItem.m_SelectStatus)
                        {
                            foreach (SelectDevice currantDevice in this.m_CurrentDeviceList)
                            {
                                if (device.m_DeviceTypeForMulitDevice == currantDevice.m_DeviceTypeForMulitDevice)
                                {
                                    // The copy keeps only the name, function type, selection and
                                    // result. Its selection flag is what SetItemFinish clears when
                                    // the item ends.
                                    currantDevice.m_TestItemList.Add(new DeviceTestItem(testItem.m_OptionName,
                                                                                      testItem.m_FunctionType, 
                                                                                      testItem.m_SelectStatus,
                                                                                      testItem.m_TestResult));

                                    Log.d("[MobileBroadbandDevice] RunDeviceTestItem(): Add test item into list: " +
                                           testItem.m_OptionName + ", " +
                                           testItem.m_FunctionType);
                                    break;
                                }
                            }

                            // Each selected item with a matching adapter gets its own STA thread,
                            // so all items of all devices run at once. An item with no matching
                            // adapter starts nothing, and its tracking copy stays selected.
                            if (testItem.m_OptionName == SIGNAL_CHECK)
                            {
                                foreach (MobileBroadbandAdapter m_Device in this.m_DeviceList)
                                {
                                    if (m_Device.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        Thread SignalStrength = new Thread(m_Device.THREAD_SIGNAL_CHECK);
                                        SignalStrength.SetApartmentState(ApartmentState.STA);
                                        SignalStrength.Start();
                                        break;
                                    }                                    
                                }
                            }

                            if (testItem.m_OptionName == MobileBroadbandManager.CONNECTIVITY_CHECK)
                            {
                                foreach (MobileBroadbandAdapter m_Device in this.m_DeviceList)
                                {
                                    if (m_Device.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        Thread Connectivity = new Thread(m_Device.THREAD_CONNECTIVITY_CHECK);
                                        Connectivity.SetApartmentState(ApartmentState.STA);
                                        // Only the most recently started connectivity thread is
                                        // kept, and that is the thread the cancel paths abort.
                                        connectivityThread = Connectivity;
                                        Connectivity.Start();
                                        break;
                                    }
                                }
                            }

                            if (testItem.m_OptionName == MobileBroadbandManager.IPADDRESS_CHECK)
                            {
                                foreach (MobileBroadbandAdapter m_Device in this.m_DeviceList)
                                {
                                    if (m_Device.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        Thread IPAddress = new Thread(m_Device.THREAD_IPADDRESS_CHECK);
                                        IPAddress.SetApartmentState(ApartmentState.STA);
                                        IPAddress.Start();
                                        break;
                                    }
                                }
                            }

                            if (testItem.m_OptionName == MobileBroadbandManager.PING_TEST)
                            {
                                foreach (MobileBroadbandAdapter m_Device in this.m_DeviceList)
                                {
                                    if (m_Device.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        Thread Ping = new Thread(m_Device.THREAD_PING_TEST);
                                        Ping.SetApartmentState(ApartmentState.STA);
                                        Ping.Start();
                                        break;
                                    }
                                }
                            }

                            if (testItem.m_OptionName == MobileBroadbandManager.BROWSE_TEST)
                            {
                                foreach (MobileBroadbandAdapter m_Device in this.m_DeviceList)
                                {
                                    if (m_Device.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        Thread Browse = new Thread(m_Device.THREAD_BROWSE_TEST);
                                        Browse.SetApartmentState(ApartmentState.STA);
                                        Browse.Start();
                                        break;
                                    }
                                }
                            }

                            if (testItem.m_OptionName == MobileBroadbandManager.DOWNLOAD_TEST)
                            {
                                foreach (MobileBroadbandAdapter m_Device in this.m_DeviceList)
                                {
                                    if (m_Device.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                    {
                                        Thread Download = new Thread(m_Device.THREAD_DOWNLOAD_TEST);
                                        Download.SetApartmentState(ApartmentState.STA);
                                        Download.Start();
                                        break;
                                    }
                                }
                            }

                            if (testItem.m_OptionName == MobileBroadbandManager.STABILITY_TEST)
                            {
                                // Run as a single item, which takes the period and threshold from it.
                                Thread Stability = new Thread(() => RunDeviceTestItem(TestType.None, testItem, device));
                                Stability.SetApartmentState(ApartmentState.STA);
                                Stability.Start();
                            }

                            Console.WriteLine();
                        }
                    }
                }
            }
            else //Run in a Thread NonParallel
            {
                // Sequential mode hands all the work to one STA thread, so this method returns at
                // once in both modes.
                Thread NonParallel = new Thread(THREAD_NON_PARALLEL);
                NonParallel.SetApartmentState(ApartmentState.STA);
                NonParallel.Start(deviceList);
            }
        }

        /// <summary>
        /// Runs sequential mode in three phases. Under the lock, it copies each device's selected
        /// UI items into the matching tracking list. Outside the lock, it runs each still-selected
        /// tracking item in order on this thread. Under the lock again, it raises the all-done
        /// event and empties the tracking lists.
        /// </summary>
        private void THREAD_NON_PARALLEL(object deviceList)
        {
            // Holding the lock while filling stops CancelAllTest from walking the tracking lists
            // while they are being built.
            lock (this.m_CurrentDeviceList)
            {
                foreach (SelectDevice device_inUI in (List<SelectDevice>)deviceList)
                {
                    foreach (SelectDevice item in this.m_CurrentDeviceList)
                    {
                        if (device_inUI.m_DeviceTypeForMulitDevice == item.m_DeviceTypeForMulitDevice)
                        {
                            foreach (DeviceTestItem testItem in device_inUI.m_TestItemList)
                            {
                                if (testItem.m_SelectStatus)
                                {
                                    item.m_TestItemList.Add(new DeviceTestItem(testItem.m_OptionName,
                                                                               testItem.m_FunctionType,
                                                                               testItem.m_SelectStatus,
                                                                               testItem.m_TestResult));

                                    Log.d("[MobileBroadbandDevice] THREAD_NON_PARALLEL(): Add test item into list: " +
                                          testItem.m_OptionName + ", " +
                                          testItem.m_FunctionType);
                                }
                            }
                        }
                    }
                }
            }

            // This phase walks the UI list only to pick devices. The items run are the tracking
            // copies, whose flags a cancel-all can clear while the run is in progress.
            foreach (SelectDevice device_inUI in (List<SelectDevice>)deviceList)
            {
                foreach (SelectDevice item in this.m_CurrentDeviceList)
                {
                    if (device_inUI.m_DeviceTypeForMulitDevice == item.m_DeviceTypeForMulitDevice)
                    {
                        foreach (DeviceTestItem testItem in item.m_TestItemList)
                        {
                            // The flag is read just before each item starts. A cancel-all that
                            // clears the flags therefore makes the remaining items be skipped,
                            // while the item already running is stopped by its own cancel step.
                            if (testItem.m_SelectStatus)
                            {
                                switch (testItem.m_OptionName)
                                {
                                    case SIGNAL_CHECK:
                                        foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                                        {
                                            if (device.m_DeviceTypeForMulitDevice == device_inUI.m_DeviceTypeForMulitDevice)
                                            {
                                                // The next item starts only after this call returns.
                                                device.THREAD_SIGNAL_CHECK();
                                                break;
                                            }
                                        }
                                        break;
                                    case MobileBroadbandManager.CONNECTIVITY_CHECK:
                                        foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                                        {
                                            if (device.m_DeviceTypeForMulitDevice == device_inUI.m_DeviceTypeForMulitDevice)
                                            {
                                                device.THREAD_CONNECTIVITY_CHECK();
                                            }
                                        }
                                        break;
                                    case MobileBroadbandManager.IPADDRESS_CHECK:
                                        foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                                        {
                                            if (device.m_DeviceTypeForMulitDevice == device_inUI.m_DeviceTypeForMulitDevice)
                                            {
                                                device.THREAD_IPADDRESS_CHECK();
                                                break;
                                            }
                                        }
                                        break;
                                    case MobileBroadbandManager.PING_TEST:
                                        foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                                        {
                                            if (device.m_DeviceTypeForMulitDevice == device_inUI.m_DeviceTypeForMulitDevice)
                                            {
                                                device.THREAD_PING_TEST();
                                                break;
                                            }
                                        }
                                        break;
                                    case MobileBroadbandManager.BROWSE_TEST:
                                        foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                                        {
                                            if (device.m_DeviceTypeForMulitDevice == device_inUI.m_DeviceTypeForMulitDevice)
                                            {
                                                device.THREAD_BROWSE_TEST();
                                                break;
                                            }
                                        }
                                        break;
                                    case MobileBroadbandManager.DOWNLOAD_TEST:
                                        foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                                        {
                                            if (device.m_DeviceTypeForMulitDevice == device_inUI.m_DeviceTypeForMulitDevice)
                                            {
                                                device.THREAD_DOWNLOAD_TEST();
                                                break;
                                            }
                                        }
                                        break;
                                    case MobileBroadbandManager.STABILITY_TEST:
                                        // The tracking copy holds no settings, so the UI item is run.
                                        RunDeviceTestItem(TestType.None, device_inUI.m_TestItemList.Find(x => x.m_OptionName == MobileBroadbandManager.STABILITY_TEST), device_inUI);
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            lock (this.m_CurrentDeviceList)
            {
                // This is the only all-done signal in sequential mode, because SendAllDone returns
                // early then; it is raised whether items finished or were cancelled. Once the
                // tracking lists are cleared, a later CancelAllTest takes its empty-list branch
                // for these devices.
                m_TestAllDoneEvent(this, new TestAllDoneEventArgs(this.m_Type));
                Log.d("[MobileBroadbandManager] THREAD_NON_PARALLEL(): Send AllDoneEvent.");

                foreach (SelectDevice item in this.m_CurrentDeviceList)
                {
                    item.m_TestItemList.Clear();
                }
            }
        }

        /// <summary>
        /// Cancels one item on the adapter whose key equals deviceName, after the base class
        /// cancel-all step. Each branch cancels the shared prompt, stops the item's form, thread or
        /// stability run where one is held, and reports the item as Failed with the cancel text at
        /// 100 percent. That report goes straight to listeners, so the tracking copy is not marked
        /// finished here.
        /// </summary>
        public override void CancelTest(string testItemName, string deviceName)
        {
            base.CancelAllTest();

            switch (testItemName)
            {
                case SIGNAL_CHECK:
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            hintMessage.Cancel();

                            // Signal, browse and download cancel through their forms only and
                            // leave IsCancel unchanged.
                            if (device.signalForm != null)
                            {
                                device.signalForm.CancelProcess();
                            }

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, device.m_DeviceTypeForMulitDevice, SIGNAL_CHECK, 100, SIGNAL_CHECK, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));
                            
                            break;
                        }
                    }
                    break;
                case CONNECTIVITY_CHECK:
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            device.IsCancel = true;
                            hintMessage.Cancel();

                            // Aborts the tracked connectivity thread and clears the field, so a
                            // second cancel finds nothing to abort.
                            if (connectivityThread != null)
                            {
                                connectivityThread.Abort();
                                connectivityThread = null;
                            }

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, deviceName, CONNECTIVITY_CHECK, 100, CONNECTIVITY_CHECK, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));

                            break;
                        }
                    }
                    break;
                case IPADDRESS_CHECK:
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            // IsCancel is raised for the adapter and lowered again after the
                            // form's CancelProcess when a form exists; with no form, it stays set.
                            // The ping branch below follows the same pattern.
                            device.IsCancel = true;
                            hintMessage.Cancel();

                            if (device.ipAddressForm != null)
                            {
                                device.ipAddressForm.CancelProcess();
                                device.IsCancel = false;
                            }

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, deviceName, IPADDRESS_CHECK, 100, IPADDRESS_CHECK, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));

                            break;
                        }
                    }
                    break;
                case PING_TEST:
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            device.IsCancel = true;
                            hintMessage.Cancel();

                            if (device.pingForm != null)
                            {
                                device.pingForm.CancelProcess();
                                device.IsCancel = false;
                            }

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, device.m_DeviceTypeForMulitDevice, PING_TEST, 100, PING_TEST, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));
                            
                            break;
                        }
                    }
                    break;
                case BROWSE_TEST:
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            hintMessage.Cancel();

                            if (device.browseForm != null)
                            {
                                device.browseForm.CancelProcess();
                            }

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, device.m_DeviceTypeForMulitDevice, BROWSE_TEST, 100, BROWSE_TEST, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));

                            break;
                        }
                    }
                    break;
                case DOWNLOAD_TEST:
                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            hintMessage.Cancel();

                            if (device.downloadForm != null)
                            {
                                device.downloadForm.CancelProcess();
                            }

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, device.m_DeviceTypeForMulitDevice, DOWNLOAD_TEST, 100, DOWNLOAD_TEST, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));

                            break;
                        }
                    }
                    break;
                case STABILITY_TEST:

                    foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                    {
                        if (device.m_DeviceTypeForMulitDevice == deviceName)
                        {
                            hintMessage.Cancel();

                            // The stability test is stopped through the adapter's own method
                            // rather than through a form.
                            device.CancelStabilityTest();

                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, device.m_DeviceTypeForMulitDevice, STABILITY_TEST, 100, STABILITY_TEST, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));

                            break;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Stops everything under the tracking lock. It first clears every selection flag. Then,
        /// for each tracking device, it either cancels the items still without a result or, for a
        /// device with no tracking items, reports all six non-stability items as cancelled.
        /// </summary>
        public override void CancelAllTest()
        {
            Log.d("[MobileBroadbandManager] CancelAllTest()");

            base.CancelAllTest();

            lock (this.m_CurrentDeviceList)
            {
                // Clearing selection first makes the sequential loop skip items not yet started,
                // and makes SendAllDone treat a parallel run as complete.
                this.SetAllItemFinish();

                foreach (SelectDevice inUI_device in this.m_CurrentDeviceList)
                {
                    if (inUI_device.m_TestItemList.Count() > 0)
                    {
                        foreach (DeviceTestItem testItem in inUI_device.m_TestItemList)
                        {
                            // Only items with no recorded result are cancelled; items already
                            // marked by SetItemFinish are left alone. Stability items have no case
                            // in this switch, so they are neither cancelled nor reported here.
                            if (testItem.m_TestResult == TestExcuteResult.None)
                            {
                                switch (testItem.m_OptionName)
                                {
                                    case SIGNAL_CHECK:
                                        foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                                        {
                                            if (device.m_DeviceTypeForMulitDevice == inUI_device.m_DeviceTypeForMulitDevice)
                                            {
                                                if (device.signalForm != null)
                                                {
                                                    device.signalForm.CancelProcess();
                                                }

                                                if (m_TestProgressEvent != null)
                                                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, device.m_DeviceTypeForMulitDevice, SIGNAL_CHECK, 100, SIGNAL_CHECK, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));

                                                break;
                                            }
                                        }
                                        break;
                                    case MobileBroadbandManager.CONNECTIVITY_CHECK:
                                        // The connectivity thread is aborted without looking up an
                                        // adapter, because only one such thread is held.
                                        if (connectivityThread != null)
                                        {
                                            connectivityThread.Abort();
                                            connectivityThread = null;
                                        }

                                        if (m_TestProgressEvent != null)
                                            m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, inUI_device.m_DeviceTypeForMulitDevice, CONNECTIVITY_CHECK, 100, CONNECTIVITY_CHECK, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));
                                        break;
                                    case MobileBroadbandManager.IPADDRESS_CHECK:
                                        foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                                        {
                                            if (device.m_DeviceTypeForMulitDevice == inUI_device.m_DeviceTypeForMulitDevice)
                                            {
                                                if (device.ipAddressForm != null)
                                                {
                                                    device.ipAddressForm.CancelProcess();
                                                }
                                                if (m_TestProgressEvent != null)
                                                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, inUI_device.m_DeviceTypeForMulitDevice, IPADDRESS_CHECK, 100, IPADDRESS_CHECK, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));

                                                break;
                                            }
                                        }
                                        break;
                                    case MobileBroadbandManager.PING_TEST:
                                        foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                                        {
                                            if (device.m_DeviceTypeForMulitDevice == inUI_device.m_DeviceTypeForMulitDevice)
                                            {
                                                if (device.pingForm != null)
                                                {
                                                    device.pingForm.CancelProcess();
                                                }
                                                if (m_TestProgressEvent != null)
                                                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, device.m_DeviceTypeForMulitDevice, PING_TEST, 100, PING_TEST, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));

                                                break;
                                            }
                                        }
                                        break;
                                    case MobileBroadbandManager.BROWSE_TEST:
                                        foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                                        {
                                            if (device.m_DeviceTypeForMulitDevice == inUI_device.m_DeviceTypeForMulitDevice)
                                            {
                                                if (device.browseForm != null)
                                                {
                                                    device.browseForm.CancelProcess();
                                                }
                                                if (m_TestProgressEvent != null)
                                                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, device.m_DeviceTypeForMulitDevice, BROWSE_TEST, 100, BROWSE_TEST, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));

                                                break;
                                            }
                                        }
                                        break;
                                    case MobileBroadbandManager.DOWNLOAD_TEST:
                                        foreach (MobileBroadbandAdapter device in this.m_DeviceList)
                                        {
                                            if (device.m_DeviceTypeForMulitDevice == inUI_device.m_DeviceTypeForMulitDevice)
                                            {
                                                if (device.downloadForm != null)
                                                {
                                                    device.downloadForm.CancelProcess();
                                                }
                                                if (m_TestProgressEvent != null)
                                                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, device.m_DeviceTypeForMulitDevice, DOWNLOAD_TEST, 100, DOWNLOAD_TEST, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));

                                                break;
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A device with no tracking items, for example after a finished sequential
                        // run has cleared them, gets a cancel report for each of the six items.
                        if (m_TestProgressEvent != null)
                        {
                            m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, inUI_device.m_DeviceTypeForMulitDevice, SIGNAL_CHECK, 100, SIGNAL_CHECK, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));
                            m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, inUI_device.m_DeviceTypeForMulitDevice, CONNECTIVITY_CHECK, 100, CONNECTIVITY_CHECK, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));
                            m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, inUI_device.m_DeviceTypeForMulitDevice, IPADDRESS_CHECK, 100, IPADDRESS_CHECK, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));
                            m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, inUI_device.m_DeviceTypeForMulitDevice, PING_TEST, 100, PING_TEST, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));
                            m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, inUI_device.m_DeviceTypeForMulitDevice, BROWSE_TEST, 100, BROWSE_TEST, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));
                            m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(this.m_Type, inUI_device.m_DeviceTypeForMulitDevice, DOWNLOAD_TEST, 100, DOWNLOAD_TEST, MobileBroadbandManager.sCancel, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));

                            // The all-done event is raised only when this device is the last one
                            // in m_CurrentDeviceList, and the method then returns. With devices A
                            // and B both empty, reaching B raises the event once.
                            if (m_CurrentDeviceList.LastOrDefault().m_DeviceTypeForMulitDevice == inUI_device.m_DeviceTypeForMulitDevice)
                            {
                                Log.d("[MobileBroadbandManager] CancelAllTest(): Send AllDoneEvent.");
                                m_TestAllDoneEvent(this, new TestAllDoneEventArgs(this.m_Type));
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection flag of every tracking item and leaves the results as they are.
        /// </summary>
        private void SetAllItemFinish()
        {
            foreach (SelectDevice item in this.m_CurrentDeviceList)
            {
                foreach (DeviceTestItem testItem in item.m_TestItemList)
                {
                    testItem.m_SelectStatus = false;
                }
            }
        }

        /// <summary>
        /// Marks one tracking item as finished by clearing its selection and storing the result.
        /// Only the first device with a matching key, and its first item with a matching option
        /// name, is changed; with no match, nothing happens.
        /// </summary>
        public void SetItemFinish(string DeviceName, string FunctionName, TestExcuteResult ExcuteResult)
        {
            foreach (SelectDevice item in m_CurrentDeviceList)
            {
                if (item.m_DeviceTypeForMulitDevice == DeviceName)
                {
                    foreach (DeviceTestItem i in item.m_TestItemList)
                    {
                        if (i.m_OptionName == FunctionName)
                        {
                            Log.d($"[MobileBroadbandManager] SetItemFinish(): Set {FunctionName} false : {ExcuteResult}");
                            i.m_SelectStatus = false;
                            i.m_TestResult = ExcuteResult;
                            break;
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Raises the all-done event once no tracking item is still selected, and only in parallel
        /// mode. For example, with two items running, the first to finish leaves the second
        /// selected and nothing is sent, while the second to finish sends the event. Empty tracking
        /// lists count as done.
        /// </summary>
        public void SendAllDone()
        {
            if (!IsParallel)
                return;

            Log.d($"[MobileBroadbandManager] SendAllDone(): Check if all test item done.");
            bool isAllDone = true;

            foreach (SelectDevice item in this.m_CurrentDeviceList)
            {
                foreach (DeviceTestItem testItem in item.m_TestItemList)
                {
                    if (testItem.m_SelectStatus == true)
                    {
                        Log.d($"[MobileBroadbandManager] SendAllDone(): {testItem.m_OptionName} m_SelectStatus == true, break function.");
                        isAllDone = false;
                        // One still-selected item is enough: the break leaves the inner loop, and
                        // the check below leaves the outer one.
                        break;
                    }
                }

                if (!isAllDone)
                    break;                
            }

            if (isAllDone)
            {
                // Raising the event under the same lock that the sequential thread and
                // CancelAllTest use keeps it from interleaving with their changes to the tracking
                // lists.
                lock (this.m_CurrentDeviceList)
                {
                    Log.d($"[MobileBroadbandManager] SendAllDone(): Send AllDoneEvent.");
                    m_TestAllDoneEvent(this, new TestAllDoneEventArgs(this.m_Type));
                }
            }
        }
    }
}
