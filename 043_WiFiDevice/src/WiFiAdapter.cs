/*
 * Models one Wi-Fi network adapter as a Device in a diagnostic framework, collects its hardware
 * and network details, and runs its interactive and timed tests. The constructors gather details
 * from a WMI object, the driver list, native adapter addresses, NetworkInterface and a native
 * Wi-Fi client, and add them to m_HWInfo. After SetSupportTestItem registers the test items, each
 * THREAD_ method sends a 1% Testing event, checks the connection, shows a modal form and turns its
 * DialogResult into a final event through m_TestProgressEvent. The IP address check runs on its
 * own STA thread, with a 180-second watchdog timer that aborts the thread and starts it again. The
 * stability test only sets things up and returns: two timers and WLAN connection notifications
 * share counters and report the result later.
 */
using DiagnosticPlugin;
using DiagnosticEvent;
using ADCommonType;
using LogDebug;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Management;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Timers;
using NativeWifi;
using EthernetDevice;

namespace WiFiDevice
{
    /// <summary>
    /// Several members used here, such as m_Name, m_Manufacturer, m_HWIDs, m_HWInfo, m_Type,
    /// m_DeviceTypeForMulitDevice and m_TestItemFormPluginList, are not declared in this class, so
    /// they come from the base class Device.
    /// </summary>
    public class WiFiAdapter : Device
    {
        /// <summary>
        /// A Wi-Fi client shared by this adapter's SignalForm and by the stability test's
        /// connection-notification subscriptions. The constructor's SSID lookup makes its own
        /// separate client instead.
        /// </summary>
        private NativeWifi.WlanClient _WlanClient = new NativeWifi.WlanClient();

        /// <summary>
        /// Substrings that mark an adapter as virtual. VurtialAdapterFilter rejects any interface
        /// whose name or description contains one of them, so stability notifications are only
        /// hooked on interfaces that pass this filter.
        /// </summary>
        private List<string> VIRTUAL_NAME = new List<string> { "Microsoft Hosted Network Virtual Adapter", "Microsoft Virtual WiFi Miniport Adapter", "Virtual Ethernet Adapter", "Virtual Adapter" };

        /// <summary>
        /// Holds the driver service name, read from ServiceName or DriverName depending on the WMI
        /// class.
        /// </summary>
        private string m_ServiceName = string.Empty;

        /// <summary>
        /// The SSID of the current connection, filled by the constructor's native Wi-Fi lookup. It
        /// stays empty if that lookup throws or finds no network.
        /// </summary>
        public string m_SSID = string.Empty;

        public string m_GUID = string.Empty;

        public string m_DriverVersion = string.Empty;

        public string m_MACAddress = string.Empty;

        public string m_IPV4Address = string.Empty;

        public string m_IPV6Address = string.Empty;

        public string m_Mask = string.Empty;

        public string m_Speed = string.Empty;

        /// <summary>
        /// Holds either the NetEnabled text ("True" or "False") from Win32_NetworkAdapter or the
        /// MediaConnectState value from MSFT_NetAdapter. That is why the constructor accepts both
        /// "True" and "1" before it adds the IP-related entries.
        /// </summary>
        public string m_IsNetEnable = string.Empty;

        public string m_DHCPAddress = string.Empty;

        public string m_IPV4GatewayAddress = string.Empty;

        public string m_IPV6GatewayAddress = string.Empty;

        /// <summary>
        /// Starts as "No" and becomes "Yes" only when the card's IPv4 properties report DHCP
        /// enabled, so a failed lookup reports "No".
        /// </summary>
        public string m_IsDHCPEnable = "No";

        /// <summary>
        /// Each form field refers to a dialog only while its test shows it; each test sets its
        /// field back to null after the dialog closes or fails.
        /// </summary>
        public SignalForm signalForm;

        public IPAddressForm ipAddressForm;

        public PingForm pingForm;

        public BrowseForm browseForm;

        public DownloadForm downloadForm;

        public DownloadHugeFileForm m_HugeFileForm;

        /// <summary>
        /// The delay in milliseconds that CheckInterfaceID sleeps after it finds the interface up,
        /// so every successful interface check adds 3 seconds.
        /// </summary>
        private const int m_iConstWaitTimeBeforeTest = 3000;

        /// <summary>
        /// Seconds between progress ticks of the stability test. THREAD_STABILITY_CHECK overwrites
        /// this with the total time divided by CheckReconnectTimeInterval, so the 5 is only a
        /// starting value.
        /// </summary>
        private int CheckProgressPeriod = 5;

        /// <summary>
        /// Used as the number of progress ticks a stability run is split into, not as a time. For
        /// example, 600 seconds divided by 10 gives a 60-second tick.
        /// </summary>
        private const int CheckReconnectTimeInterval = 10;

        public static string str_title_CustomizeThreshold = "Allowed disconnection frequency during the test time";

        /// <summary>
        /// The class-wide default number of allowed disconnections. Each instance copies it into
        /// m_AllowDisconnectCount when the instance is created.
        /// </summary>
        public static uint m_DefaultAllowDisconnectCount = 0u;

        /// <summary>
        /// Passed into the stability test item's CustomizeSetting in SetSupportTestItem as the
        /// starting threshold value.
        /// </summary>
        public uint m_AllowDisconnectCount = m_DefaultAllowDisconnectCount;

        /// <summary>
        /// Receives every progress and result event. Most calls check it for null first, so with no
        /// subscriber the tests still run but report nothing.
        /// </summary>
        public TestProgressEventHandler m_TestProgressEvent;

        /// <summary>
        /// The watchdog for the IP address check. It is armed at the start of each attempt and
        /// handled by TimerCallbackFunc when it expires.
        /// </summary>
        public System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// The stability test's progress timer. It fires every CheckProgressPeriod seconds and
        /// decides pass or fail once the total time has passed.
        /// </summary>
        private System.Timers.Timer m_CHECKTimer = new System.Timers.Timer();

        /// <summary>
        /// The stability test's reconnect window. A disconnect notification starts it, and a
        /// Connected notification that arrives while it is running stops it.
        /// </summary>
        private System.Timers.Timer m_CheckReconnectTimer = new System.Timers.Timer();

        /// <summary>
        /// When true, tests skip the IsWiFiConnected hint dialog. Connectivity and stability checks
        /// then call CheckInterfaceID directly and fail right away if the interface is not up.
        /// </summary>
        private bool m_IsACCMode;

        /// <summary>
        /// Each test creates a new instance at its start. The tests set m_EndTime when the result
        /// is known, and IsWiFiConnected records the time spent waiting in its dialog in
        /// m_IStartTime and m_IEndTime.
        /// </summary>
        public ExecutionTime Etime;

        /// <summary>
        /// If this flag is set when a test reaches its main step, the test clears it and ends
        /// without sending a final event.
        /// </summary>
        public bool IsCancel;

        /// <summary>
        /// The thread running the current IP address attempt. TimerCallbackFunc aborts it and
        /// replaces it with a new thread.
        /// </summary>
        public Thread currentThread;

        public bool IsTestFinished;

        /// <summary>
        /// Counts watchdog restarts of the IP address check. It is set back to 0 after the fourth
        /// timeout and at the normal end of an attempt.
        /// </summary>
        public int retryTimes;

        /// <summary>
        /// Calls the three-argument constructor first, so all details are gathered before the ACC
        /// flag is stored. The flag therefore has no effect on what the constructor collects.
        /// </summary>
        public WiFiAdapter(ManagementObject share, int count, NetworkInterface card, bool isACCMode) : this(share, count, card)
        {
            m_IsACCMode = isACCMode;
            Log.i("[XXXXXXXX][WiFiAdapter]WiFiAdapter(): ACC mode flag: " + m_IsACCMode.ToString());
        }

        /// <summary>
        /// Gathers details in three separate try blocks: WMI, driver data, then addresses and SSID.
        /// A failure in one block is logged and leaves its fields at their defaults, while the
        /// later blocks and the fixed entries at the end still run.
        /// </summary>
        public WiFiAdapter(ManagementObject share, int count, NetworkInterface card)
        {
            m_Type = "WiFi Interface Card";

            // get the basic information from WMI querying
            try
            {
                // The WMI class name decides which property names hold the data. If
                // CreationClassName is missing, the Equals call throws and the catch below logs
                // it, leaving every WMI-based field empty.
                if (share.GetPropertyValue("CreationClassName").Equals("Win32_NetworkAdapter"))
                {
                    Log.d("[WiFiAdapter] WiFiAdapter() Win32_NetworkAdapter");
                    // Each property is read only when present; a missing one leaves the field at
                    // its empty default.
                    if (share.GetPropertyValue("Name") != null)
                    {
                        m_Name = share.GetPropertyValue("Name").ToString();
                    }
                    if (share.GetPropertyValue("ServiceName") != null)
                    {
                        m_ServiceName = share.GetPropertyValue("ServiceName").ToString();
                    }
                    if (share.GetPropertyValue("GUID") != null)
                    {
                        m_GUID = share.GetPropertyValue("GUID").ToString();
                    }
                    if (share.GetPropertyValue("Manufacturer") != null)
                    {
                        m_Manufacturer = share.GetPropertyValue("Manufacturer").ToString();
                    }
                    if (share.GetPropertyValue("MACAddress") != null)
                    {
                        m_MACAddress = share.GetPropertyValue("MACAddress").ToString();
                    }
                    if (share.GetPropertyValue("NetEnabled") != null)
                    {
                        m_IsNetEnable = share.GetPropertyValue("NetEnabled").ToString();
                    }
                    GenerateDeviceTypeForMulitDevice(count);
                }
                //windows 8,10,Windows Server 2012
                if (share.GetPropertyValue("CreationClassName").Equals("MSFT_NetAdapter"))
                {
                    Log.d("[WiFiAdapter] WiFiAdapter() MSFT_NetAdapter");
                    if (share.GetPropertyValue("InterfaceDescription") != null)
                    {
                        m_Name = share.GetPropertyValue("InterfaceDescription").ToString();
                    }
                    if (share.GetPropertyValue("DriverName") != null)
                    {
                        m_ServiceName = share.GetPropertyValue("DriverName").ToString();
                    }
                    if (share.GetPropertyValue("InterfaceGuid") != null)
                    {
                        m_GUID = share.GetPropertyValue("InterfaceGuid").ToString();
                    }
                    if (share.GetPropertyValue("DriverProvider") != null)
                    {
                        m_Manufacturer = share.GetPropertyValue("DriverProvider").ToString();
                    }
                    if (share.GetPropertyValue("PermanentAddress") != null)
                    {
                        m_MACAddress = share.GetPropertyValue("PermanentAddress").ToString();
                    }
                    if (share.GetPropertyValue("MediaConnectState") != null)
                    {
                        // MediaConnectState is stored as its number in text form, which the "1"
                        // case of the later enabled check relies on.
                        m_IsNetEnable = share.GetPropertyValue("MediaConnectState").ToString();
                    }
                    GenerateDeviceTypeForMulitDevice(count);
                }
            }
            catch (Exception ex)
            {
                Log.e("[WiFiAdapter] WiFiAdapter() An error occurred while querying for WMI data", ex);
            }

            // get the basic information from driver manager
            try
            {
                // Finds this adapter's driver by exact DeviceName equality with m_Name and stops
                // at the first match. If nothing matches, the driver version and hardware IDs keep
                // their defaults.
                List<WmiPnPSignedDriver> wmiDrivers = DeviceManager.GetOneDeviceClassDriverData(DeviceClass.NET);
                if (wmiDrivers.Count > 0)
                {
                    foreach (var driver in wmiDrivers)
                    {
                        if (driver.DeviceName == m_Name)
                        {
                            m_DriverVersion = driver.DriverVersion;
                            m_HWIDs = DeviceManager.GetOneDriverHardwareIDs(driver.DeviceID, true);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e("[WiFiAdapter] WiFiAdapter() An error occurred while querying for Network driver version: ", ex);
            }

            // get the LAN speed
            try
            {
                // Scans the IPv4 adapters and matches on Description equal to m_Name. There is no
                // break, so the last match wins.
                foreach (IPIntertop.IP_ADAPTER_ADDRESSES i in IPIntertop.GetIPAdapters(IPIntertop.FAMILY.AF_INET))
                {
                    Log.i("[WiFiAdapter] WiFiAdapter() get adapter speed, FriendlyName = " + i.FriendlyName);
                    if (i.Description == m_Name)
                    {
                        // Converts the transmit speed from bits per second to megabits. For
                        // example, 144400000 becomes "144.4Mbps".
                        m_Speed = (i.TrasmitLinkSpeed / 1000000.0).ToString() + "Mbps";
                    }
                }

                // get the DHCP enable
                if (card.GetIPProperties().GetIPv4Properties().IsDhcpEnabled)
                {
                    m_IsDHCPEnable = "Yes";
                }

                // get the DHCP server address
                IPAddressCollection dhcpAddress = card.GetIPProperties().DhcpServerAddresses;
                // Only the first DHCP server is kept.
                if (dhcpAddress.Count != 0)
                {
                    m_DHCPAddress = dhcpAddress[0].ToString();
                }

                // get the Gateway address
                GatewayIPAddressInformationCollection gatewayIP = card.GetIPProperties().GatewayAddresses;
                // Link-local IPv6 gateways go to the IPv6 field, and every other gateway goes to
                // the IPv4 field. The last gateway of each kind overwrites earlier ones.
                foreach (GatewayIPAddressInformation gatewayINFO in gatewayIP)
                {
                    if (gatewayINFO.Address.IsIPv6LinkLocal)
                    {
                        m_IPV6GatewayAddress = gatewayINFO.Address.ToString();
                    }
                    else
                    {
                        m_IPV4GatewayAddress = gatewayINFO.Address.ToString();
                    }
                }

                // get the IP and Mask
                UnicastIPAddressInformationCollection unicastIP = card.GetIPProperties().UnicastAddresses;
                // Any address that is not IPv4 is treated as IPv6. The last address of each family
                // wins, and the mask is taken only from the IPv4 address.
                foreach (UnicastIPAddressInformation unicastIPINFO in unicastIP)
                {
                    if (unicastIPINFO.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        m_IPV6Address = unicastIPINFO.Address.ToString();
                    }
                    else
                    {
                        m_IPV4Address = unicastIPINFO.Address.ToString();
                        m_Mask = unicastIPINFO.IPv4Mask.ToString();
                    }
                }

                // get the SSID
                #region
                try
                {
                    // Uses its own client and takes the first interface whose available-network
                    // list is not empty; the break stops after that interface. The loop does not
                    // compare the interface with m_GUID.
                    WlanClient client = new WlanClient();
                    foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
                    {
                        Wlan.WlanConnectionAttributes conAttr = wlanIface.CurrentConnection;
                        Wlan.WlanAvailableNetwork[] networks = wlanIface.GetAvailableNetworkList(0);
                        if (networks.Count() > 0)
                        {
                            // Finds the available network whose SSID text equals the current
                            // connection's profile name.
                            var network = networks.Where(n => WiFiManager.GetStringForSSID(n.dot11Ssid) == conAttr.profileName).FirstOrDefault();
                            m_SSID = WiFiManager.GetStringForSSID(network.dot11Ssid);
                            // The SSID entry is added to m_HWInfo before every other entry, and
                            // only when this lookup succeeds.
                            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Others, "SSID", m_SSID, m_Type));
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.d("[WifiAdapter] WifiAdapter() Cannot get SSID", e);
                }
                #endregion

                // The IP, gateway, DHCP and speed entries are added only when the adapter reports
                // enabled or connected. The subnet-mask entry after this block is added whenever
                // this try block gets that far.
                if (m_IsNetEnable == "True" || m_IsNetEnable == "1")
                {
                    m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 Address", m_IPV4Address, m_Type));
                    m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV6 Address", m_IPV6Address, m_Type));
                    m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 DHCP Server", m_DHCPAddress, m_Type));
                    m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 Default Gateway", m_IPV4GatewayAddress, m_Type));
                    m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV6 Default Gateway", m_IPV6GatewayAddress, m_Type));
                    m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Speed, "Speed", m_Speed, m_Type));
                }
                m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.SubnetMask, "Subnet Mask", m_Mask, m_Type));
            }
            catch (Exception ex)
            {
                Log.e("[WifiAdapter] WifiAdapter() get Speed, IP address, gateway, Mask, DHCP error", ex);
            }

            #region
            // These entries are added whatever happened above, using default values for anything
            // that could not be read.
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.ModelName, "Model Name", m_Name, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.HardwareID, "HardWare ID(s)", m_HWIDs, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.DriverVersion, "Driver Version", m_DriverVersion, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Manufacturer, "Manufacturer", m_Manufacturer, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.MACAddress, "MAC Address", m_MACAddress, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.NetEnable, "Net Enable", m_IsNetEnable, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.NetEnable, "DHCP Enable", m_IsDHCPEnable, m_Type));
            #endregion
        }

        /// <summary>
        /// Stores the ACC flag and adds seven test items; calling it twice adds them twice. Only
        /// the stability item carries a setting, an integer input seeded with the current allowed
        /// disconnect count.
        /// </summary>
        public void SetSupportTestItem(bool isACCMode)
        {
            m_IsACCMode = isACCMode;
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Signal Check", "FunctionTest", true, null));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Connectivity Check", "FunctionTest", true, null));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "IP Address Check", "FunctionTest", true, null));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Ping Function Test", "FunctionTest", true, null));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Browse Function Test", "FunctionTest", true, null));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Download Function Test", "FunctionTest", true, null));
            CustomizeSetting testItemInfo = new CustomizeSetting(CustomizeSetting.Type.Input_Interge, str_title_CustomizeThreshold, str_title_CustomizeThreshold);
            // Convert.ToInt32 throws OverflowException for a count above int.MaxValue.
            testItemInfo.SetParameterValue(Convert.ToInt32(m_AllowDisconnectCount));
            TestItemFromPlugin test_Stability = new TestItemFromPlugin(this, "Connection Stability Test", "FunctionTest", true, testItemInfo);
            m_TestItemFormPluginList.Add(test_Stability);
        }

        #region Thread methods

        #region Signal
        /// <summary>
        /// Signal check: reports Testing, checks the connection, then shows SignalForm for this
        /// adapter's GUID. Yes maps to Pass, No to Failed and Cancel to Cancelled; any other result
        /// sends no final event.
        /// </summary>
        public void THREAD_SIGNAL_CHECK()
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Signal Check", 1.0f, "Signal Check", string.Empty, TestProgressEventArgs.TestStatus.Testing));
            // Outside ACC mode the hint-dialog check must succeed. The failure event is suppressed
            // when the hint dialog is in its cancelled state, so a user cancel is not also
            // reported as "No network connection". In ACC mode this test skips the check entirely.
            if (!m_IsACCMode && !IsWiFiConnected("Signal Check"))
            {
                if (m_TestProgressEvent != null && !WiFiManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Signal Check", 100.0f, "Signal Check", "No network connection was detected",TestProgressEventArgs.TestStatus.Failed));
                return;
            }

            try
            {
                // new Guid throws FormatException if m_GUID is empty or badly formed; the catch
                // then reports "Unknown Error" without an end time.
                signalForm = new SignalForm(m_Name, new Guid(m_GUID), _WlanClient);
                DialogResult dResult = signalForm.ShowDialog();
                // The end time is taken as soon as the dialog closes, before the result is mapped.
                Etime.m_EndTime = DateTime.Now;
                if (dResult == DialogResult.Yes)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Signal Check", 100.0f, "Signal Check", string.Empty, TestProgressEventArgs.TestStatus.Pass, Etime));
                }
                else if (dResult == DialogResult.No)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Signal Check", 100.0f, "Signal Check", "User click the \"Fail\" button", TestProgressEventArgs.TestStatus.Failed, Etime));
                }
                else if (dResult == DialogResult.Cancel)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Signal Check", 100.0f, "Signal Check", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled, Etime));
                }
            }
            catch (Exception e)
            {
                Log.e("[WifiAdapter] THREAD_SIGNAL_CHECK()", e);
                if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Signal Check", 100.0f, "Signal Check", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
            }
            signalForm = null;
        }
        #endregion

        #region Connection
        /// <summary>
        /// Connectivity check: reports Testing, checks the connection (the hint dialog outside ACC
        /// mode, a direct interface check inside it), then sets Pass or Failed from
        /// IsConnectedToInternet.
        /// </summary>
        public void THREAD_CONNECTIVITY_CHECK()
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 1.0f, "Connectivity Check", string.Empty, TestProgressEventArgs.TestStatus.Testing));
            if (!m_IsACCMode && !IsWiFiConnected("Connectivity Check"))
            {
                if (m_TestProgressEvent != null && !WiFiManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 100.0f, "Connectivity Check", "No network connection was detected",TestProgressEventArgs.TestStatus.Failed));
                return;
            }
            else if (m_IsACCMode && !CheckInterfaceID(m_GUID, NetworkInterfaceType.Wireless80211))
            {
                if (m_TestProgressEvent != null)
                {
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 100.0f, "Connectivity Check", "No network connection was detected", TestProgressEventArgs.TestStatus.Failed));
                }
                return;
            }
            try
            {
                // A pending cancel is consumed: the flag is cleared and no final event is sent.
                if (IsCancel)
                {
                    IsCancel = false;
                }
                else
                {
                    bool ret = IsConnectedToInternet();
                    Etime.m_EndTime = DateTime.Now;
                    Log.d(string.Format("[WiFiManager] THREAD_CONNECTIVITY_CHECK(): Reslut of {0}: {1}", "Connectivity Check", ret == true ? "Pass" : "Fail"));
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 100.0f, "Connectivity Check", ret == true ? string.Empty : "Detect Connectivity Fail", ret == true ? TestProgressEventArgs.TestStatus.Pass : TestProgressEventArgs.TestStatus.Failed, Etime));
                    }
                }
            }
            catch (Exception e)
            {
                Log.e("[WifiAdapter] THREAD_CONNECTIVITY_CHECK()", e);
                if (m_TestProgressEvent != null)
                {
                    Etime.m_EndTime = DateTime.Now;
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 100.0f, "Connectivity Check", "Unknown Error", TestProgressEventArgs.TestStatus.Failed, Etime));
                }
            }
        }

        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);
        /// <summary>
        /// Returns the result of wininet's InternetGetConnectedState and discards the flags it
        /// writes out. Any exception from the call, for example if the DLL cannot be loaded,
        /// returns false.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            try
            {
                return InternetGetConnectedState(out _, 0);

            }
            catch
            {
                return false;
            }
        }

        #endregion
        #region IP
        /// <summary>
        /// Runs when an IP address attempt has lasted 180 seconds. The first three timeouts start a
        /// new attempt; the fourth reports Timeout. So there are at most four attempts, about 12
        /// minutes in total.
        /// </summary>
        private void TimerCallbackFunc(object sender, ElapsedEventArgs e)
        {
            // Stops the timer and removes this handler before aborting, so the timer cannot fire
            // again mid-restart. The new attempt adds the handler again when it starts.
            timer.Stop();
            timer.Elapsed -= new ElapsedEventHandler(TimerCallbackFunc);
            // The aborted attempt's ThreadAbortException is raised again at the end of its catch
            // block, so that attempt's cleanup lines that reset retryTimes do not run and the
            // count carries over.
            currentThread.Abort();
            if (retryTimes < 3) 
            {
                retryTimes++;
                Log.i("[IP Address] retry times: " + retryTimes);
                // The new attempt uses a background STA thread, the same as the first, because it
                // shows a Windows Forms dialog.
                currentThread = new Thread(new ThreadStart(_THREAD_IPADDRESS_CHECK));
                currentThread.SetApartmentState(ApartmentState.STA);
                currentThread.IsBackground = true;
                currentThread.Start();
                return;
            }
            else
            {
                Log.i("[IP Address] retry times > 3. Aobrt current thread.");
                retryTimes = 0;
                // Reached when retryTimes is already 3. This call does not check
                // m_TestProgressEvent for null, unlike the others.
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 100.0f, "IP Address Check", "Timeout. Retry > 3 times", TestProgressEventArgs.TestStatus.Timeout));
            }
        }

        /// <summary>
        /// Starts the IP address check on a background STA thread and returns at once; the result
        /// arrives later through events.
        /// </summary>
        public void THREAD_IPADDRESS_CHECK()
        {
            currentThread = new Thread(new ThreadStart(_THREAD_IPADDRESS_CHECK));
            currentThread.SetApartmentState(ApartmentState.STA);
            currentThread.IsBackground = true;
            currentThread.Start();
        }

        /// <summary>
        /// One IP address attempt. The watchdog is armed before anything else, so time spent in the
        /// IsWiFiConnected hint dialog also counts toward the 180 seconds.
        /// </summary>
        public void _THREAD_IPADDRESS_CHECK()
        {
            Etime = new ExecutionTime();
            // 180000 ms is 3 minutes per attempt.
            timer.Interval = 180000;
            timer.Elapsed += new ElapsedEventHandler(TimerCallbackFunc);
            timer.Start();
            // Each restarted attempt sends another 1% Testing event.
            if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 1.0f, "IP Address Check", string.Empty, TestProgressEventArgs.TestStatus.Testing));
            if (!m_IsACCMode && !IsWiFiConnected("IP Address Check"))
            {
                if (m_TestProgressEvent != null && !WiFiManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 100.0f, "IP Address Check", "No network connection was detected",TestProgressEventArgs.TestStatus.Failed));
            }
            else
            {
                try
                {
                    if (IsCancel)
                    {
                        IsCancel = false;
                    }
                    else
                    {
                        // IPAddressForm receives the event handler, the device names and Etime, so
                        // it reports Pass or Fail itself. This method only handles the Abort
                        // result.
                        ipAddressForm = new IPAddressForm(m_TestProgressEvent, m_Type,m_DeviceTypeForMulitDevice,"IP Address Check",Etime);
                        DialogResult dResult = ipAddressForm.ShowDialog();
                        // Stops and detaches the watchdog as soon as the dialog closes, so a
                        // result is not followed by an abort.
                        timer.Stop();
                        timer.Elapsed -= new ElapsedEventHandler(TimerCallbackFunc);

                        // Abort maps to Cancelled with an empty message.
                        if (dResult == DialogResult.Abort)
                        {
                            if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 100.0f, "IP Address Check", string.Empty, TestProgressEventArgs.TestStatus.Cancelled));
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // The watchdog aborted this attempt; it reports the retry or the timeout itself.
                }
                catch (Exception e)
                {
                    Log.e("[WifiAdapter] THREAD_IPADDRESS_CHECK()", e);
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 100.0f, "IP Address Check", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
                }
            }
            // These lines run when an attempt is not aborted: the form reference is cleared, the
            // timer is stopped and the retry count is reset for the next run.
            ipAddressForm = null;
            timer.Stop();
            retryTimes = 0;
        }
        #endregion

        #region PING
        /// <summary>
        /// Ping test: the same connection check as the other tests, but with no watchdog and no
        /// ACC-mode interface check. PingForm reports its own result, and only Abort is turned into
        /// Cancelled here.
        /// </summary>
        public void THREAD_PING_TEST()
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", 1.0f, "Ping Function Test", string.Empty, TestProgressEventArgs.TestStatus.Testing));
            if (!m_IsACCMode && !IsWiFiConnected("Ping Function Test"))
            {
                if (m_TestProgressEvent != null && !WiFiManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", 100.0f, "Ping Function Test", "No network connection was detected",TestProgressEventArgs.TestStatus.Failed));
                return;
            }
            try
            {
                if (IsCancel)
                {
                    IsCancel = false;
                }
                else
                {
                    pingForm = new PingForm(m_TestProgressEvent, m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", Etime);
                    DialogResult dResult = pingForm.ShowDialog();

                    if (dResult == DialogResult.Abort)
                    {
                        if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", 100.0f, "Ping Function Test", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled));
                    }
                }
            }
            catch (Exception e)
            {
                Log.e("[WifiAdapter] THREAD_PING_TEST()", e);
                if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", 100.0f, "Ping Function Test", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
            }
            pingForm = null;
        }
        #endregion

        #region Browse
        /// <summary>
        /// Browse test: the BrowseForm result maps like the signal check, Yes to Pass, No to Failed
        /// and Cancel to Cancelled. This test does not look at IsCancel.
        /// </summary>
        public void THREAD_BROWSE_TEST()
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 1.0f, "Browse Function Test", string.Empty, TestProgressEventArgs.TestStatus.Testing));
            if (!m_IsACCMode && !IsWiFiConnected("Browse Function Test"))
            {
                if (m_TestProgressEvent != null && !WiFiManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100.0f, "Browse Function Test", "No network connection was detected",TestProgressEventArgs.TestStatus.Failed));
                return;
            }
            try
            {
                browseForm = new BrowseForm(m_Name);
                DialogResult dResult = browseForm.ShowDialog();
                Etime.m_EndTime = DateTime.Now;
                if (dResult == DialogResult.Yes)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100.0f, "Browse Function Test", string.Empty, TestProgressEventArgs.TestStatus.Pass, Etime));
                }
                else if (dResult == DialogResult.No)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100.0f, "Browse Function Test", "User click the \"Fail\" button", TestProgressEventArgs.TestStatus.Failed, Etime));
                }
                else if (dResult == DialogResult.Cancel)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100.0f, "Browse Function Test", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled, Etime));
                }
            }
            catch (Exception e)
            {
                Log.e("[WifiAdapter] THREAD_BROWSE_TEST()", e);
                if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100.0f, "Browse Function Test", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
            }
            browseForm = null;
        }
        #endregion

        #region DOWNLOAD
        /// <summary>
        /// Huge-file download: Yes maps to Pass, No and Ignore to Failed with different messages,
        /// and Cancel to Cancelled. Other results send nothing.
        /// </summary>
        public void THREAD_DOWNLOAD_HUGE_FILE_TEST()
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 1.0f, "Download Huge File Test", string.Empty, TestProgressEventArgs.TestStatus.Testing));
            if (!m_IsACCMode && !IsWiFiConnected("Download Huge File Test"))
            {
                if (m_TestProgressEvent != null && !WiFiManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 100.0f, "Download Huge File Test", "No network connection was detected",TestProgressEventArgs.TestStatus.Failed));
                return;
            }
            try
            {
                m_HugeFileForm = new DownloadHugeFileForm(m_TestProgressEvent, m_Type, m_DeviceTypeForMulitDevice);
                DialogResult dResult = m_HugeFileForm.ShowDialog();
                Etime.m_EndTime = DateTime.Now;
                if (dResult == DialogResult.Yes)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 100.0f, "Download Huge File Test", string.Empty, TestProgressEventArgs.TestStatus.Pass, Etime));
                }
                else if (dResult == DialogResult.No)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 100.0f, "Download Huge File Test", "User click the \"Fail\" button", TestProgressEventArgs.TestStatus.Failed, Etime));
                }
                else if (dResult == DialogResult.Ignore)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 100.0f, "Download Huge File Test", "Download fail", TestProgressEventArgs.TestStatus.Failed, Etime));
                }
                else if (dResult == DialogResult.Cancel)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 100.0f, "Download Huge File Test", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled, Etime));
                }
            }
            catch (Exception e)
            {
                Log.e("[WifiAdapter] THREAD_DOWNLOAD_HUGE_FILE_TEST()", e);
                if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 100.0f, "Download Huge File Test", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
            }
            m_HugeFileForm = null;
        }

        /// <summary>
        /// Download test: Pass and both failure results carry the form's sErrorMessage as their
        /// message, so the text shown depends on what DownloadForm set.
        /// </summary>
        public void THREAD_DOWNLOAD_TEST()
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 1.0f, "Download Function Test", string.Empty, TestProgressEventArgs.TestStatus.Testing));
            if (!m_IsACCMode && !IsWiFiConnected("Download Function Test"))
            {
                if (m_TestProgressEvent != null && !WiFiManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100.0f, "Download Function Test", "No network connection was detected",TestProgressEventArgs.TestStatus.Failed));
                return;
            }
            try
            {
                downloadForm = new DownloadForm(m_Name, m_TestProgressEvent, m_GUID, m_Type, m_DeviceTypeForMulitDevice);
                DialogResult dResult = downloadForm.ShowDialog();
                Etime.m_EndTime = DateTime.Now;
                if (dResult == DialogResult.Yes)
                {
                    // The form's message is reported even on Pass.
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100.0f, "Download Function Test", downloadForm.sErrorMessage, TestProgressEventArgs.TestStatus.Pass, Etime));
                }
                else if (dResult == DialogResult.No)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100.0f, "Download Function Test", downloadForm.sErrorMessage, TestProgressEventArgs.TestStatus.Failed, Etime));
                }
                else if (dResult == DialogResult.Ignore)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100.0f, "Download Function Test", downloadForm.sErrorMessage, TestProgressEventArgs.TestStatus.Failed, Etime));
                }
                else if (dResult == DialogResult.Cancel)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100.0f, "Download Function Test", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled, Etime));
                }
            }
            catch (Exception e)
            {
                Log.e("[WifiAdapter] THREAD_DOWNLOAD_TEST()", e);
                if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100.0f, "Download Function Test", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
            }
            downloadForm = null;
        }
        #endregion
        #region private method
        /// <summary>
        /// Returns true only for an interface of the given type that is Up and whose Id equals
        /// InterfaceID exactly (case-sensitive). On success it sleeps 3 seconds before returning.
        /// Any exception returns false.
        /// </summary>
        private bool CheckInterfaceID(string InterfaceID, NetworkInterfaceType conType)
        {
            bool ret = false;
            try
            {
                NetworkInterface[] adapter = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface ni in adapter)
                {
                    // A null entry stops the scan, and the method returns false unless a match was
                    // already found.
                    if (ni == null)
                    {
                        break;
                    }

                    if (ni.NetworkInterfaceType == conType)
                    {
                        if ((ni.OperationalStatus == OperationalStatus.Up) && (ni.Id == InterfaceID))
                        {
                            Thread.Sleep(m_iConstWaitTimeBeforeTest);
                            ret = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.e("[WiFiAdapter] CheckInterfaceID()", e);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Maps Yes to Pass and Cancel to Cancelled; every other DialogResult, including No, Abort
        /// and Ignore, maps to Failed.
        /// </summary>
        private TestExcuteResult ConvertToTestExcuteResult(DialogResult dResult)
        {
            switch (dResult)
            {
                case DialogResult.Yes:
                    return TestExcuteResult.Pass;
                case DialogResult.Cancel:
                    return TestExcuteResult.Cancelled;
            }
            return TestExcuteResult.Failed;
        }

        /// <summary>
        /// Returns true once this adapter's interface is up, asking the user through the shared
        /// hint dialog until it is or until they stop. Etime must already exist, which every caller
        /// ensures by creating it first.
        /// </summary>
        private bool IsWiFiConnected(string TestItem)
        {
            if (TestItem != null)
            {
                Log.d("[XXXXXXXX][WifiDevice]IsWiFiConnected(): TestItem: " + TestItem.ToString());
            }
            else
            {
                Log.d("[XXXXXXXX][WifiDevice]IsWiFiConnected(): Unknown TestItem.");
            }
            // Locks the shared hint dialog, so only one test across all adapters can wait in it at
            // a time; other callers block until the dialog closes.
            lock (WiFiManager.hintMessage)
            {
                // A cancel state already set on the shared dialog makes every later call fail at
                // once. This method only reads the flag.
                if (WiFiManager.hintMessage.bIsCancel)
                {
                    return false;
                }
                WiFiManager.hintMessage.SetMessageTitle(TestItem);
                // Each pass checks the interface again; while it stays down, OK keeps looping.
                while(true)
                {
                    if(CheckInterfaceID(m_GUID, NetworkInterfaceType.Wireless80211))
                    {
                        return true;
                    }
                    else
                    {
                        DateTime etimeStart = DateTime.Now;
                        // Times how long the user spends in the dialog.
                        DialogResult dResult = WiFiManager.hintMessage.ShowDialog();

                        if (dResult == DialogResult.OK)
                        {
                            // Each OK overwrites the recorded wait, so after several retries only
                            // the last wait remains in Etime.
                            Etime.m_IStartTime = etimeStart;
                            Etime.m_IEndTime = DateTime.Now;
                        }
                        else
                        {
                            // Any result other than OK ends the wait and reports not connected.
                            Etime.m_IStartTime = etimeStart;
                            Etime.m_IEndTime = DateTime.Now;
                            return false;                            
                        }
                    }
                }
                
            }
        }
        #endregion

        #region connect stability
        /// <summary>
        /// Starts the stability test: connection checks, timer setup and notification hooks. It
        /// then returns, and the handlers below finish the test. TotalTimeInSecond must be at least
        /// 10, because a smaller value gives a period of 0, which Timer.Interval rejects with an
        /// exception.
        /// </summary>
        public void THREAD_STABILITY_CHECK(int TotalTimeInSecond, int Threshold)
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null)
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 1.0f, "Connection Stability Test", string.Empty, TestProgressEventArgs.TestStatus.Testing));
            if (!m_IsACCMode && !IsWiFiConnected("Connection Stability Test"))
            {
                if (m_TestProgressEvent != null && !WiFiManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 100.0f, "Connection Stability Test", "No network connection was detected",TestProgressEventArgs.TestStatus.Failed));
                return;
            }
            else if (m_IsACCMode && !CheckInterfaceID(m_GUID, NetworkInterfaceType.Wireless80211))
            {
                if (m_TestProgressEvent != null)
                {
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 100.0f, "Connection Stability Test", "No network connection was detected", TestProgressEventArgs.TestStatus.Failed));
                }
                return;
            }

            if (IsCancel)
            {
                IsCancel = false;
                return;
            }

            // Resets the counters shared with the handlers so each run starts from zero
            // disconnects and zero ticks.
            DisconnectCount = 0;

            TimerCount = 0;
            TotalExecuteTime = TotalTimeInSecond;
            DisconnectTimesThreshold = Threshold;


            // Integer division. For example, 605 seconds gives a 60-second period, so the run
            // passes on tick 11 at 660 seconds, because 10 × 60 = 600 is still under 605.
            CheckProgressPeriod = TotalTimeInSecond / CheckReconnectTimeInterval;
            m_CHECKTimer.Interval = CheckProgressPeriod * 1000;
            // Removing the handler before adding it keeps repeated runs from attaching it twice;
            // removing a handler that is not attached does nothing.
            m_CHECKTimer.Elapsed -= new ElapsedEventHandler(m_CHECKTimer_Elapsed);
            m_CHECKTimer.Elapsed += new ElapsedEventHandler(m_CHECKTimer_Elapsed);
            // Setting Enabled to true already starts the progress timer.
            m_CHECKTimer.Enabled = true;

            // The reconnect window is 10 seconds after each disconnect.
            m_CheckReconnectTimer.Interval = 10000;
            // One check per disconnect: the timer does not repeat while the connection stays down.
            m_CheckReconnectTimer.AutoReset = false;
            m_CheckReconnectTimer.Elapsed -= new ElapsedEventHandler(m_CheckReconnectTimer_Elapsed);
            m_CheckReconnectTimer.Elapsed += new ElapsedEventHandler(m_CheckReconnectTimer_Elapsed);
            // The reconnect window starts off and is switched on only by a disconnect
            // notification.
            m_CheckReconnectTimer.Enabled = false;


            // Hooks connection notifications on each interface whose description contains no
            // virtual-adapter name.
            foreach (WlanClient.WlanInterface wlanIface in _WlanClient.Interfaces)
            {
                if (VurtialAdapterFilter(wlanIface.InterfaceDescription))
                {
                    wlanIface.WlanConnectionNotification -= new WlanClient.WlanInterface.WlanConnectionNotificationEventHandler(wlanInterface_WlanConnectionNotification);
                    wlanIface.WlanConnectionNotification += new WlanClient.WlanInterface.WlanConnectionNotificationEventHandler(wlanInterface_WlanConnectionNotification);
                }
            }
            m_CHECKTimer.Start();
        }

        /// <summary>
        /// Counts both disconnect notifications and expired reconnect windows, so one drop with no
        /// reconnect within 10 seconds adds 2.
        /// </summary>
        int DisconnectCount = 0;
        /// <summary>
        /// Progress ticks so far. Together with CheckProgressPeriod it measures elapsed time
        /// against TotalExecuteTime.
        /// </summary>
        int TimerCount = 0;
        int TotalExecuteTime = 0;
        int DisconnectTimesThreshold = 0;

        /// <summary>
        /// Set false by a disconnect, and set true by a Connected notification that arrives while
        /// the reconnect window is running.
        /// </summary>
        bool ReConnected = false;
        /// <summary>
        /// Runs 10 seconds after a disconnect. For example, with a threshold of 1: a disconnect
        /// makes the count 1 and starts this timer; if no reconnect comes, the count becomes 2,
        /// which is over 1, so the test fails.
        /// </summary>
        void m_CheckReconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!ReConnected)
            {
                DisconnectCount++;
                // On failure, both timers are stopped and detached and the notifications are
                // removed before the Failed event, so no later tick or notification can report
                // again.
                if (DisconnectCount > DisconnectTimesThreshold)
                {
                    m_CHECKTimer.Stop();
                    m_CHECKTimer.Elapsed -= new ElapsedEventHandler(m_CHECKTimer_Elapsed);
                    m_CheckReconnectTimer.Stop();
                    m_CheckReconnectTimer.Elapsed -= new ElapsedEventHandler(m_CheckReconnectTimer_Elapsed);

                    foreach (WlanClient.WlanInterface wlanIface in _WlanClient.Interfaces)
                    {
                        if (VurtialAdapterFilter(wlanIface.InterfaceName) && VurtialAdapterFilter(wlanIface.InterfaceDescription))
                        {
                            wlanIface.WlanConnectionNotification -= new WlanClient.WlanInterface.WlanConnectionNotificationEventHandler(wlanInterface_WlanConnectionNotification);
                        }
                    }

                    if (m_TestProgressEvent != null)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 100.0f, "Connection Stability Test", "The disconnect count(" + DisconnectCount.ToString() + ") is over the allowed times(" + DisconnectTimesThreshold.ToString() + ")", TestProgressEventArgs.TestStatus.Failed, Etime));
                    }
                }
            }
            else
            {
                // A reconnect came in time, so the window closes without adding to the count.
                m_CheckReconnectTimer.Stop();
                m_CheckReconnectTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Handles connection notifications from the MSM source only. A disconnect counts toward
        /// the limit and opens the reconnect window; a Connected notification closes the window.
        /// </summary>
        void wlanInterface_WlanConnectionNotification(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
        {
            if (notifyData.notificationSource == Wlan.WlanNotificationSource.MSM)
            {
                Wlan.WlanNotificationCodeMsm reason = (Wlan.WlanNotificationCodeMsm)notifyData.NotificationCode;
                // Another disconnect while the window is already open adds to the count again and
                // restarts the window.
                if (reason == Wlan.WlanNotificationCodeMsm.Disconnected)
                {
                    ReConnected = false;
                    DisconnectCount++;
                    // The same rule as the reconnect handler: the count must go over the
                    // threshold, not just reach it. A threshold of 0 fails on the first
                    // disconnect.
                    if (DisconnectCount > DisconnectTimesThreshold)
                    {
                        m_CHECKTimer.Stop();
                        m_CHECKTimer.Elapsed -= new ElapsedEventHandler(m_CHECKTimer_Elapsed);
                        m_CheckReconnectTimer.Stop();
                        m_CheckReconnectTimer.Elapsed -= new ElapsedEventHandler(m_CheckReconnectTimer_Elapsed);

                        foreach (WlanClient.WlanInterface wlanIface in _WlanClient.Interfaces)
                        {
                            if (VurtialAdapterFilter(wlanIface.InterfaceName) && VurtialAdapterFilter(wlanIface.InterfaceDescription))
                            {
                                wlanIface.WlanConnectionNotification -= new WlanClient.WlanInterface.WlanConnectionNotificationEventHandler(wlanInterface_WlanConnectionNotification);
                            }
                        }

                        if (m_TestProgressEvent != null)
                        {
                            Etime.m_EndTime = DateTime.Now;
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 100.0f, "Connection Stability Test", "The disconnect count(" + DisconnectCount.ToString() + ") is over the allowed times(" + DisconnectTimesThreshold.ToString() + ")", TestProgressEventArgs.TestStatus.Failed, Etime));
                        }
                    }
                    else
                    {
                        // Opens the 10-second window; if it expires before a Connected
                        // notification, the count goes up again.
                        m_CheckReconnectTimer.Enabled = true;
                        m_CheckReconnectTimer.Start();
                    }
                }
                else if (reason == Wlan.WlanNotificationCodeMsm.Connected)
                {
                    // A Connected notification outside an open window, such as the first connect,
                    // changes nothing.
                    if (m_CheckReconnectTimer.Enabled)
                    {
                        ReConnected = true;
                        m_CheckReconnectTimer.Stop();
                        m_CheckReconnectTimer.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the stability test: stops both timers, detaches their handlers and removes the
        /// notification hooks. It sends no result event and needs Etime set by an earlier test
        /// start.
        /// </summary>
        public void CancelStabilityTest()
        {
            Etime.m_EndTime = DateTime.Now;
            if (m_CHECKTimer.Enabled) m_CHECKTimer.Stop();
            if (m_CheckReconnectTimer.Enabled) m_CheckReconnectTimer.Stop();
            m_CHECKTimer.Elapsed -= new ElapsedEventHandler(m_CHECKTimer_Elapsed);
            m_CheckReconnectTimer.Elapsed -= new ElapsedEventHandler(m_CheckReconnectTimer_Elapsed);

            foreach (WlanClient.WlanInterface wlanIface in _WlanClient.Interfaces)
            {
                if (VurtialAdapterFilter(wlanIface.InterfaceDescription))
                {
                    wlanIface.WlanConnectionNotification -= new WlanClient.WlanInterface.WlanConnectionNotificationEventHandler(wlanInterface_WlanConnectionNotification);
                }
            }
        }

        /// <summary>
        /// Runs each progress period. Once ticks × period reaches the total, it stops everything
        /// and reports Pass if the disconnects are within the threshold; otherwise it sends a
        /// Testing percentage.
        /// </summary>
        void m_CHECKTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            TimerCount++;
            if (TimerCount * CheckProgressPeriod >= TotalExecuteTime)
            {
                m_CHECKTimer.Stop();
                m_CHECKTimer.Elapsed -= new ElapsedEventHandler(m_CHECKTimer_Elapsed);
                m_CheckReconnectTimer.Stop();
                m_CheckReconnectTimer.Elapsed -= new ElapsedEventHandler(m_CheckReconnectTimer_Elapsed);

                foreach (WlanClient.WlanInterface wlanIface in _WlanClient.Interfaces)
                {
                    if (VurtialAdapterFilter(wlanIface.InterfaceDescription))
                    {
                        wlanIface.WlanConnectionNotification -= new WlanClient.WlanInterface.WlanConnectionNotificationEventHandler(wlanInterface_WlanConnectionNotification);
                    }
                }
                // Going over the threshold already stopped this timer in the other handlers, so
                // Pass is reported only when the count stayed within the limit.
                if (DisconnectCount <= DisconnectTimesThreshold)
                {
                    if (m_TestProgressEvent != null)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 100.0f, "Connection Stability Test", string.Empty, TestProgressEventArgs.TestStatus.Pass, Etime));
                    }
                }
            }
            else
            {
                // For example, a 60-second period and a 600-second total give 3 × 60 × 100 / 600 =
                // 30 percent on tick 3. A result of 0 is not reported.
                int percentageComplete = TimerCount * CheckProgressPeriod * 100 / TotalExecuteTime;
                if (percentageComplete > 0)
                {
                    if (m_TestProgressEvent != null) m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", (float)percentageComplete, "Connection Stability Test", string.Empty, TestProgressEventArgs.TestStatus.Testing));
                }
            }
        }

        /// <summary>
        /// Returns true when the name contains none of the virtual-adapter substrings, using a
        /// case-sensitive Contains. A null name throws.
        /// </summary>
        private bool VurtialAdapterFilter(string AdapterName)
        {
            foreach (string name in VIRTUAL_NAME)
            {
                if (AdapterName.Contains(name)) return false;
            }
            return true;
        }
        #endregion
        #endregion
    }
}
