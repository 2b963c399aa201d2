/*
 * Wraps one mobile broadband interface as a testable Device. The constructor gathers its name,
 * MAC, addresses, speed, driver, firmware and SSID from .NET network information, the Windows
 * Mobile Broadband COM API and the driver list. When an AccessViolationException occurs it falls
 * back to WMI for the manufacturer, and it appends the values to m_HWInfo. SetSupportTestItem
 * registers seven test items, and each THREAD_ method runs one of them, reporting progress and
 * results through m_TestProgressEvent. Outside ACC mode every test first waits in
 * IsMobileConnected, which holds the shared hint dialog's lock until the interface is up or the
 * user gives up. The stability test only starts things: it advises a connection-events sink,
 * starts a progress timer and returns, and the timer handlers or CancelStabilityTest end the run
 * later.
 */
using System;
using System.Threading;
using MbnApi;
using ADCommonType;
using DiagnosticPlugin;
using DiagnosticEvent;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Management;
using System.Timers;
using System.Runtime.InteropServices.ComTypes;
using WiFiDevice;

namespace MobileBroadbandDevice
{
    /// <summary>
    /// Members such as m_Type, m_Name, m_Manufacturer, m_HWInfo, m_HWIDs,
    /// m_DeviceTypeForMulitDevice and m_TestItemFormPluginList are not declared in this class and
    /// are inherited through Device; the constructor fills them and the test methods read them.
    /// </summary>
    public class MobileBroadbandAdapter : Device
    {
        /// <summary>
        /// Passed twice to the CustomizeSetting constructor in SetSupportTestItem for the stability
        /// test's integer setting.
        /// </summary>
        public static String str_title_CustomizeThreshold = "Allowed disconnection frequency during the test time";
        /// <summary>
        /// Read by the m_AllowDisconnectCount initializer each time an adapter is constructed, so
        /// changing it affects adapters created afterwards but not ones that already exist.
        /// </summary>
        public static uint m_DefaultAllowDisconnectCount = 0;

        /// <summary>
        /// Milliseconds CheckInterfaceID sleeps after it finds the interface up, so every
        /// successful check delays its caller by three seconds.
        /// </summary>
        private const Int32 m_iConstWaitTimeBeforeTest = 3000;

        /// <summary>
        /// Seconds between progress ticks of the stability test; the 5 is only a starting value,
        /// because THREAD_STABILITY_CHECK overwrites it with TotalTimeInSecond /
        /// CheckReconnectTimeInterval before any tick can fire.
        /// </summary>
        int CheckProgressPeriod = 5;
        /// <summary>
        /// Also the divisor for CheckProgressPeriod, so the progress timer reaches the total run
        /// time after about ten ticks.
        /// </summary>
        const int CheckReconnectTimeInterval = 10;  // 依據測試 Threshold in tick 進行Device Reconnect 檢查, default: 10秒偵查一次 

        /// <summary>
        /// Each form field holds its dialog only while that test is showing it; the matching
        /// THREAD_ method sets it back to null once the dialog closes or throws.
        /// </summary>
        public SignalForm signalForm;
        public IPAddressForm ipAddressForm;
        public PingForm pingForm;
        public BrowseForm browseForm;
        public DownloadForm downloadForm;
        /// <summary>
        /// Every progress update and result of every test goes out through this handler; when it is
        /// null the tests still run, but nothing is reported.
        /// </summary>
        public TestProgressEventHandler m_TestProgressEvent;

        /// <summary>
        /// Used as the default value of the stability test's setting; the threshold a run actually
        /// applies is the Threshold argument passed to THREAD_STABILITY_CHECK.
        /// </summary>
        public uint m_AllowDisconnectCount = m_DefaultAllowDisconnectCount;

        private String m_ServiceName = String.Empty;
        public String m_SSID = String.Empty;
        public String m_GUID = String.Empty;
        public String m_DriverVersion = String.Empty;
        public String m_FirmwareVersion = String.Empty;
        public String m_MACAddress = String.Empty;
        public String m_IPV4Address = String.Empty;
        public String m_IPV6Address = String.Empty;
        public String m_Mask = String.Empty;
        public String m_Speed = String.Empty;
        public String m_IsNetEnable = String.Empty;
        public String m_DHCPAddress = String.Empty;
        public String m_IPV4GatewayAddress = String.Empty;
        public String m_IPV6GatewayAddress = String.Empty;
        public String m_IsDHCPEnable = "No";
        /// <summary>
        /// When true, tests skip the hint dialog: the connectivity and stability checks test the
        /// interface once with CheckInterfaceID and fail if it is down, while the other checks go
        /// straight to their dialogs.
        /// </summary>
        private Boolean m_IsACCMode = false;

        /// <summary>
        /// Replaced by a new instance at the start of each test. IsMobileConnected, the result
        /// paths and the stability timer handlers write to it, and the IP and ping forms receive
        /// the same instance.
        /// </summary>
        public ExecutionTime Etime;
        /// <summary>
        /// Checked once by the connectivity, IP address, ping and stability tests after their
        /// connection check; when it is set, it is cleared and that test returns without reporting
        /// any result.
        /// </summary>
        public Boolean IsCancel = false;

        /// <summary>
        /// Progress timer of the stability test; System.Timers.Timer raises Elapsed on a
        /// thread-pool thread, so its handler runs apart from the thread that started the test.
        /// </summary>
        private System.Timers.Timer m_CHECKTimer = new System.Timers.Timer();
        /// <summary>
        /// Reconnect-check timer. This class sets its interval and stops it but never starts it; it
        /// is handed to the connection-events sink together with the progress timer.
        /// </summary>
        private System.Timers.Timer m_CheckReconnectTimer = new System.Timers.Timer();
        /// <summary>
        /// TimerCount, TotalExecuteTime and DisconnectTimesThreshold are set by
        /// THREAD_STABILITY_CHECK and read by the two timer handlers, so they always describe the
        /// most recent run.
        /// </summary>
        private Int32 TimerCount = 0;
        private Int32 TotalExecuteTime = 0;
        private int DisconnectTimesThreshold = 0;

        /// <summary>
        /// connPoint, connEvtsSink and cookie are assigned when the sink is advised and are what
        /// the three stop paths use to unadvise; until a run finds an activated connection they
        /// stay unset.
        /// </summary>
        private IConnectionPoint connPoint;
        private ConnectionEventsSink connEvtsSink;
        private int cookie;

        /// <summary>
        /// Chains to the two-argument constructor first, so all device information is collected
        /// before the ACC flag is stored and logged; a false argument leaves the default false.
        /// </summary>
        public MobileBroadbandAdapter(IMbnInterface mobileInterface, Int32 count, Boolean IsACCMode)
            : this(mobileInterface, count)
        {
            if (IsACCMode)
                m_IsACCMode = IsACCMode;
            LogDebug.Log.i("[XXXXXXXX][MobileBroadbandAdapter]MobileBroadbandAdapter(): ACC mode flag: " + m_IsACCMode.ToString());
        } // public MobileBroadbandAdapter(IMbnInterface mobileInterface, Int32 count, Boolean IsACCMode)

        /// <summary>
        /// Collects identity, address, driver and firmware data for the interface and appends it to
        /// m_HWInfo. A failure inside the first try skips the rest of that stage, but the SSID
        /// lookup and the final summary entries below still run.
        /// </summary>
        public MobileBroadbandAdapter(IMbnInterface mobileInterface, Int32 count)
        {
            m_Type = "Mobile Broadband Device";

            try
            {
                // The MBN interface ID is compared with NetworkInterface.Id below, so a match
                // depends on both APIs giving the same GUID text.
                m_GUID = mobileInterface.InterfaceID;

                //this modify get more detail info
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                // Only the first adapter whose Id equals the interface ID is used. If none
                // matches, the MAC and all address fields stay empty, and the driver lookup below
                // compares against whatever m_Name holds.
                foreach (NetworkInterface ncard in networkInterfaces)
                {
                    if (ncard.Id == m_GUID)
                    {
                        m_Name = ncard.Description;
                        PhysicalAddress address = ncard.GetPhysicalAddress();
                        byte[] bytes = address.GetAddressBytes();
                        // Formats the MAC as upper-case hex pairs joined by colons, e.g. bytes 00
                        // 1A 2B 3C 4D 5E become 00:1A:2B:3C:4D:5E; an empty address leaves
                        // m_MACAddress empty.
                        for (int j = 0; j < bytes.Length; ++j)
                        {
                            m_MACAddress += string.Format("{0}", bytes[j].ToString("X2"));
                            if (j != bytes.Length - 1)
                            {
                                m_MACAddress += ":";
                            }
                        }

                        // Gateway, IP and speed data are read only while the adapter is Up;
                        // otherwise m_IsNetEnable becomes the text "False" and those fields keep
                        // their empty defaults.
                        if (ncard.OperationalStatus == OperationalStatus.Up)
                        {
                            m_IsNetEnable = "True";
                            try
                            {
                                // Any gateway whose address is not IPv6 link-local is filed under
                                // the IPv4 label. Each gateway adds its own m_HWInfo entry, while
                                // the field keeps only the last one seen.
                                GatewayIPAddressInformationCollection _3GGatewayCollection = ncard.GetIPProperties().GatewayAddresses;
                                foreach (GatewayIPAddressInformation _3G in _3GGatewayCollection)
                                {
                                    if (_3G.Address.IsIPv6LinkLocal == false)
                                    {
                                        m_IPV4GatewayAddress = _3G.Address.ToString();
                                        m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.IPAddress, "IPV4 Default Gateway", m_IPV4GatewayAddress, m_Type));
                                    }
                                    else
                                    {
                                        m_IPV6GatewayAddress = _3G.Address.ToString();
                                        m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.IPAddress, "IPV6 Default Gateway", m_IPV6GatewayAddress, m_Type));
                                    }
                                }

                                // Unicast addresses are split by family: InterNetwork goes to the
                                // IPv4 fields along with its mask, and every other family goes to
                                // the IPv6 field. As with gateways, each address adds an entry and
                                // the field keeps the last.
                                UnicastIPAddressInformationCollection info = ncard.GetIPProperties().UnicastAddresses;
                                foreach (var ip in info)
                                {
                                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                    {
                                        m_IPV4Address = ip.Address.ToString();
                                        m_Mask = ip.IPv4Mask.ToString();
                                        m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.IPAddress, "IPV4 Address", m_IPV4Address, m_Type));
                                        m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.SubnetMask, "Subnet Mask", m_Mask, m_Type));
                                    }
                                    else
                                    {
                                        m_IPV6Address = ip.Address.ToString();
                                        m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.IPAddress, "IPV6 Address", m_IPV6Address, m_Type));
                                    }
                                }

                                // The native adapter list is matched by Description rather than by
                                // Id; the link speed is divided by 1,000,000, so a value of
                                // 150000000 becomes "150Mbps".
                                var listOfAdapters = IPIntertop.GetIPAdapters(IPIntertop.FAMILY.AF_INET);

                                foreach (var ipAdapter in listOfAdapters)
                                {
                                    if (ipAdapter.Description == ncard.Description)
                                    {
                                        m_Speed = (ipAdapter.TrasmitLinkSpeed / 1000000.0).ToString() + "Mbps";
                                        m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.Speed, "Speed", m_Speed, m_Type));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // One exception here skips the rest of the Up branch, so a failure
                                // while reading gateways also leaves the IP and speed fields
                                // empty; the name and MAC are already set by then.
                                LogDebug.Log.e("[MobileBroadbandManager] NetworkAddressChanged() Gateway Address & IP Address(Both IPv4 & IPv6) & Speed ", ex);
                            }
                        }
                        else
                            m_IsNetEnable = "False";

                        LogDebug.Log.d("[MobileBroadbandDevice] MobileBroadbandAdapter(): ncard.Name:        " + ncard.Name);
                        LogDebug.Log.d("[MobileBroadbandDevice] MobileBroadbandAdapter(): ncard.Description: " + ncard.Description);
                        LogDebug.Log.d("[MobileBroadbandDevice] MobileBroadbandAdapter(): ncard.Id:          " + ncard.Id);
                        break;
                    }
                }
                // Runs whether or not an adapter matched, with count taken unchanged from the
                // constructor argument.
                GenerateDeviceTypeForMulitDevice(count);

                //Driver Version
                MBN_INTERFACE_CAPS info2 = mobileInterface.GetInterfaceCapability();
                // The driver version comes from the first NET-class driver whose FriendlyName
                // equals m_Name under String.Compare, which is case-sensitive; without a match
                // m_DriverVersion stays empty.
                WmiPnPSignedDriver[] m_PnPSignedDrivers = DeviceManager.GetOneDeviceClassDriverData(DeviceClass.NET).ToArray();
                foreach (WmiPnPSignedDriver driver in m_PnPSignedDrivers)
                {
                    if (String.Compare(driver.FriendlyName, m_Name) == 0)
                    {
                        m_DriverVersion = driver.DriverVersion;
                        break;
                    }
                }

                //ModelManufacturer
                m_Manufacturer = info2.manufacturer;
                //Firmware
                m_FirmwareVersion = info2.firmwareInfo;

            }
            catch (AccessViolationException ex)
            {
                // Only an AccessViolationException from the calls above takes this fallback, which
                // fills m_Manufacturer from WMI; the driver and firmware fields keep whatever was
                // set before the fault.
                LogDebug.Log.e("[MobileBroadbandAdapter] " + ex.ToString());
                // Backslashes and single quotes are escaped so the interface ID can sit inside the
                // quoted WQL string literal; a null ID becomes an empty string.
                String interfaceID = (mobileInterface.InterfaceID ?? String.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementObjectSearcher searcher2 = new ManagementObjectSearcher("root\\CIMV2", String.Format("SELECT * FROM Win32_NetworkAdapter WHERE GUID = '{0}'", interfaceID));
                ManagementObjectCollection information2 = searcher2.Get();
                if (information2.Count > 0)
                {
                    // If several adapters match the GUID, the last one with a non-null
                    // Manufacturer wins.
                    foreach (ManagementObject mo in information2)
                    {
                        if (mo.GetPropertyValue("Manufacturer") != null)
                        {
                            m_Manufacturer = mo.GetPropertyValue("Manufacturer").ToString();

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception is only logged; execution continues below, so the SSID and
                // summary entries are added with whatever was gathered up to the failure.
                LogDebug.Log.e("[MobileBroadbandAdapter] " + e.ToString());
            }

            {
                {
                    {
                        {
                            //SSID
                            try
                            {
                                // The SSID is the ConnectionID of the first connection the
                                // connection manager returns, which is not filtered by this
                                // interface's ID. With no connections m_SSID stays empty and no
                                // SSID entry is added.
                                MbnInterfaceManager interfaceManager = new MbnInterfaceManagerClass();
                                IMbnInterfaceManager ifManager = (IMbnInterfaceManager)interfaceManager;
                                MbnConnectionManager connectionManager = new MbnConnectionManagerClass();
                                IMbnConnectionManager conManager = (IMbnConnectionManager)connectionManager;
                                IMbnConnection[] connections = (IMbnConnection[])conManager.GetConnections();

                                foreach (IMbnConnection connection in connections)
                                {
                                    m_SSID = connection.ConnectionID;
                                    m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.Others, "SSID", m_SSID, m_Type));
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogDebug.Log.d("[MobileBroadbandAdapter] MobileBroadbandAdapter() Cannot get SSID", ex);
                            }

                            // These six entries are added on every construction, after the
                            // optional gateway, IP, speed and SSID entries, even when their values
                            // are empty.
                            m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.ModelName, "Modle Name", m_Name, m_Type));
                            // Hardware IDs are looked up by m_Name, the adapter description found
                            // above, not by the interface GUID.
                            m_HWIDs = DeviceManager.GetOneDriverHardwareIDs(m_Name, false);
                            m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.HardwareID, "HardWare ID(s)", m_HWIDs, m_Type));
                            m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.DriverVersion, "Driver Version", m_DriverVersion, m_Type));
                            m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.Manufacturer, "Manufacturer", m_Manufacturer, m_Type));
                            m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.FirmwareVersion, "Firmware Version", m_FirmwareVersion, m_Type));
                            m_HWInfo.Add(new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.MACAddress, "MAC Address", m_MACAddress, m_Type));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the ACC flag and appends seven test items, the last of which carries an integer
        /// setting seeded from m_AllowDisconnectCount. Calling it twice appends a second set, since
        /// the list is not cleared here.
        /// </summary>
        public void SetSupportTestItem(Boolean IsACCMode)
        {
            m_IsACCMode = IsACCMode;

            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Signal Check", "FunctionTest", true, null));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Connectivity Check", "FunctionTest", true, null));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "IP Address Check", "FunctionTest", true, null));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Ping Function Test", "FunctionTest", true, null));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Browse Function Test", "FunctionTest", true, null));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Download Function Test", "FunctionTest", true, null));

            CustomizeSetting settings = new CustomizeSetting(CustomizeSetting.Type.Input_Interge, str_title_CustomizeThreshold, str_title_CustomizeThreshold);
            // Convert.ToInt32 throws OverflowException for a uint above Int32.MaxValue, so
            // m_AllowDisconnectCount must stay within int range.
            settings.SetParameterValue(System.Convert.ToInt32(m_AllowDisconnectCount));
            TestItemFromPlugin testiteem = new TestItemFromPlugin(this, "Connection Stability Test", "FunctionTest", true, settings);
            m_TestItemFormPluginList.Add(testiteem);
        }

        //Signal Check
        public void THREAD_SIGNAL_CHECK()
        {
            // Each test starts with a fresh ExecutionTime and a Testing event at 1%, then runs the
            // connection check. That order matters because IsMobileConnected writes dialog times
            // into Etime.
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null)
            {
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Signal Check", 1, "Signal Check", String.Empty, TestProgressEventArgs.TestStatus.Testing));
            }

            // Outside ACC mode the test waits here until the interface is up or the user gives up
            // in the hint dialog; in ACC mode it goes straight to the dialog without checking the
            // interface.
            if (m_IsACCMode == false)
            {
                if (!IsMobileConnected("Signal Check"))
                {
                    // The Failed result is sent only if the shared hintMessage.bIsCancel is still
                    // false at this point; otherwise the item gets no final event from this
                    // method.
                    if ((m_TestProgressEvent != null) && (MobileBroadbandManager.hintMessage.bIsCancel == false))
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Signal Check", 100, "Signal Check", "No mobile network connection was detected", TestProgressEventArgs.TestStatus.Failed));
                    }
                    return;
                }
            }

            try
            {
                signalForm = new SignalForm(m_Name, m_GUID);
                // ShowDialog blocks this thread until the form closes. Yes, No and Cancel map to
                // Pass, Failed and Cancelled, and any other dialog result sends no final event.
                DialogResult result = signalForm.ShowDialog();
                Etime.m_EndTime = DateTime.Now;
                if (result == DialogResult.Yes)
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Signal Check", 100, "Signal Check", String.Empty, TestProgressEventArgs.TestStatus.Pass, Etime));
                    }
                }
                else if (result == DialogResult.No)
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Signal Check", 100, "Signal Check", "User click the \"Fail\" button", TestProgressEventArgs.TestStatus.Failed, Etime));
                    }
                }
                else if (result == DialogResult.Cancel)
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Signal Check", 100, "Signal Check", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled, Etime));
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[MobileBroadbandAdapter] THREAD_SIGNAL_CHECK()", ex);
                if (m_TestProgressEvent != null)
                {
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Signal Check", 100, "Signal Check", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
                }
            }
            // Placed after the try/catch so the reference is dropped whether the dialog returned
            // or threw.
            signalForm = null;
        } //public void THREAD_SIGNAL_CHECK()


        //Connectivity Check
        public void THREAD_CONNECTIVITY_CHECK()
        {
            // Unlike the other tests, this one sends no Testing event until the connection check
            // has passed and IsCancel is clear.
            Etime = new ExecutionTime();

            if (m_IsACCMode == false)
            {
                if (!IsMobileConnected("Signal Check"))
                {
                    if ((m_TestProgressEvent != null) && (MobileBroadbandManager.hintMessage.bIsCancel == false))
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 100, "Connectivity Check", "No mobile network connection was detected", TestProgressEventArgs.TestStatus.Failed));
                    }
                    return;
                }
            }
            else if (m_IsACCMode == true)
            {
                // ACC mode checks the interface once with no dialog; on success CheckInterfaceID
                // has already slept for three seconds.
                if (!CheckInterfaceID(m_GUID))
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 100, "Connectivity Check", "No mobile network connection was detected", TestProgressEventArgs.TestStatus.Failed));
                    }
                    return;
                }
            }

            try
            {
                // A pending cancel is consumed here, and the method returns with no result event.
                if (IsCancel)
                {
                    IsCancel = false;
                    return;
                }

                if (m_TestProgressEvent != null)
                {
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 1, "Connectivity Check", String.Empty, TestProgressEventArgs.TestStatus.Testing));
                }

                // A fresh interface manager is created per call and the interface is looked up by
                // m_GUID; any COM failure in these calls surfaces as an exception handled below.
                MBN_ACTIVATION_STATE activationState = new MBN_ACTIVATION_STATE();
                string bstrError = string.Empty;

                MbnInterfaceManager interfaceManager = new MbnInterfaceManagerClass();
                IMbnInterfaceManager ifManager = (IMbnInterfaceManager)interfaceManager;
                IMbnConnection mbnConnection = ifManager.GetInterface(m_GUID).GetConnection();
                mbnConnection.GetConnectionState(out activationState, out bstrError);

                Etime.m_EndTime = DateTime.Now;

                LogDebug.Log.d(String.Format("[MobileBroadbandManager] Get3GNetworkAvailable(): Reslut of Mobile Broadband Connectivity Check: {0}", activationState == MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED ? "Pass" : "Fail"));

                if (m_TestProgressEvent != null)
                {
                    // The test passes only when the state is ACTIVATED, and the message is the
                    // state's enum name, so a deactivated connection fails with
                    // MBN_ACTIVATION_STATE_DEACTIVATED as its text.
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 100, "Connectivity Check", ((MBN_ACTIVATION_STATE)activationState).ToString(), (activationState == MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED) ? TestProgressEventArgs.TestStatus.Pass : TestProgressEventArgs.TestStatus.Failed, Etime));
                }
            }
            catch (Exception ex)
            {
                String ConnectionResult = String.Empty;
                // An exception whose message contains this HRESULT is reported with the
                // no-connection text; any other failure reports the full exception text, stack
                // trace included.
                if (ex.Message.Contains("HRESULT: 0x80070426"))
                {
                    ConnectionResult = "No mobile network connection was detected";
                    LogDebug.Log.e("[MobileBroadbandManager] Get3GNetworkAvailable()", ex);
                }
                else
                {
                    ConnectionResult = ex.ToString();
                    LogDebug.Log.e("[MobileBroadbandManager] Get3GNetworkAvailable()", ex);
                }

                if (m_TestProgressEvent != null)
                {
                    // The end time is stamped only when a listener exists, since it is only
                    // carried in the event.
                    Etime.m_EndTime = DateTime.Now;
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 100, "Connectivity Check", ConnectionResult, TestProgressEventArgs.TestStatus.Failed, Etime));
                }
            }
        }

        //IP Adress Chcek
        public void THREAD_IPADDRESS_CHECK()
        {
            // Same opening as the signal check: fresh Etime, a Testing event at 1%, then the
            // connection check, with this test's name set as the hint dialog's title.
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null)
            {
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 1, "IP Address Check", String.Empty, TestProgressEventArgs.TestStatus.Testing));
            }

            if (m_IsACCMode == false)
            {
                if (!IsMobileConnected("IP Address Check"))
                {
                    if ((m_TestProgressEvent != null) && (MobileBroadbandManager.hintMessage.bIsCancel == false))
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 100, "IP Address Check", "No mobile network connection was detected", TestProgressEventArgs.TestStatus.Failed));
                    }
                    return;
                }
            }

            try
            {
                if (IsCancel)
                {
                    IsCancel = false;
                    return;
                }
                // Apart from Abort, this method sends no final event, so any Pass or Failed result
                // has to come from the form, which is given the handler, the names and Etime.
                ipAddressForm = new IPAddressForm(m_TestProgressEvent, m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", Etime);
                DialogResult result = ipAddressForm.ShowDialog();

                if (result == DialogResult.Abort)
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 100, "IP Address Check", String.Empty, TestProgressEventArgs.TestStatus.Cancelled));
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[MobileBroadbandAdapter] THREAD_IPADDRESS_CHECK()", ex);
                if (m_TestProgressEvent != null)
                {
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 100, "IP Address Check", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
                }
            }
            ipAddressForm = null;
        } // THREAD_IPADDRESS_CHECK()

        //Ping Function Test
        public void THREAD_PING_TEST()
        {
            // IsCancel is only looked at after the connection check, so a pending cancel still
            // lets the hint dialog appear first.
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null)
            {
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", 1, "Ping Function Test", String.Empty, TestProgressEventArgs.TestStatus.Testing));
            }

            if (m_IsACCMode == false)
            {
                if (!IsMobileConnected("Ping Function Test"))
                {
                    if ((m_TestProgressEvent != null) && (MobileBroadbandManager.hintMessage.bIsCancel == false))
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", 100, "Ping Function Test", "No mobile network connection was detected", TestProgressEventArgs.TestStatus.Failed));
                    }
                    return;
                }
            }

            try
            {
                if (IsCancel)
                {
                    IsCancel = false;
                    return;
                }

                // As with the IP check, only Abort becomes a result here, this time carrying the
                // "Cancelled by user" message.
                pingForm = new PingForm(m_TestProgressEvent, m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", Etime);
                DialogResult result = pingForm.ShowDialog();

                if (result == DialogResult.Abort)
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", 100, "Ping Function Test", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled));
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[MobileBroadbandAdapter] THREAD_PING_TEST()", ex);
                if (m_TestProgressEvent != null)
                {
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", 100, "Ping Function Test", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
                }
            }
            pingForm = null;
        }

        //Browse Function Test
        public void THREAD_BROWSE_TEST()
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null)
            {
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 1, "Browse Function Test", String.Empty, TestProgressEventArgs.TestStatus.Testing));
            }

            if (m_IsACCMode == false)
            {
                if (!IsMobileConnected("Browse Function Test"))
                {
                    if ((m_TestProgressEvent != null) && (MobileBroadbandManager.hintMessage.bIsCancel == false))
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100, "Browse Function Test", "No mobile network connection was detected", TestProgressEventArgs.TestStatus.Failed));
                    }
                    return;
                }
            }

            try
            {
                // The browse form receives only the adapter name, and the user's Yes, No or Cancel
                // decides the result; this test does not consult IsCancel.
                browseForm = new BrowseForm(m_Name);
                DialogResult result = browseForm.ShowDialog();
                Etime.m_EndTime = DateTime.Now;

                if (result == DialogResult.Yes)
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100, "Browse Function Test", String.Empty, TestProgressEventArgs.TestStatus.Pass, Etime));
                    }
                }
                else if (result == DialogResult.No)
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100, "Browse Function Test", "User click the \"Fail\" button", TestProgressEventArgs.TestStatus.Failed, Etime));
                    }
                }
                else if (result == DialogResult.Cancel)
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100, "Browse Function Test", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled, Etime));
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[MobileBroadbandAdapter] THREAD_BROWSE_TEST()", ex);
                if (m_TestProgressEvent != null)
                {
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100, "Browse Function Test", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
                }
            }
            browseForm = null;
        }

        //Download Function Test
        public void THREAD_DOWNLOAD_TEST()
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null)
            {
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 1, "Download Function Test", String.Empty, TestProgressEventArgs.TestStatus.Testing));
            }

            if (m_IsACCMode == false)
            {
                if (!IsMobileConnected("Download Function Test"))
                {
                    if ((m_TestProgressEvent != null) && (MobileBroadbandManager.hintMessage.bIsCancel == false))
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100, "Download Function Test", "No mobile network connection was detected", TestProgressEventArgs.TestStatus.Failed));
                    }
                    return;
                }
            }

            try
            {
                // The download form also receives the progress handler and interface GUID, but the
                // final result is still sent here from its dialog result.
                downloadForm = new DownloadForm(m_Name, m_TestProgressEvent, m_GUID, m_Type, m_DeviceTypeForMulitDevice);
                DialogResult result = downloadForm.ShowDialog();
                Etime.m_EndTime = DateTime.Now;

                if (result == DialogResult.Yes)
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100, "Download Function Test", String.Empty, TestProgressEventArgs.TestStatus.Pass, Etime));
                    }
                }
                else if (result == DialogResult.No)
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100, "Download Function Test", "User click the \"Fail\" button", TestProgressEventArgs.TestStatus.Failed, Etime));
                    }
                }
                else if (result == DialogResult.Ignore)
                {
                    // Ignore is reported as Failed with the form's sErrorMessage as its text,
                    // while No uses the fixed "Fail" button message.
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100, "Download Function Test", downloadForm.sErrorMessage, TestProgressEventArgs.TestStatus.Failed, Etime));
                    }
                }
                else if (result == DialogResult.Cancel)
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100, "Download Function Test", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled, Etime));
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[MobileBroadbandAdapter] THREAD_DOWNLOAD_TEST()", ex);
                if (m_TestProgressEvent != null)
                {
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100, "Download Function Test", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
                }
            }
            downloadForm = null;
        } //THREAD_DOWNLOAD_TEST()


        /// <summary>
        /// Returns the InterfaceID of the first connection found in the ACTIVATED state, or
        /// String.Empty when none is activated or any call throws.
        /// </summary>
        private String Get3GInterfaceID()
        {
            String InterfaceID = String.Empty;

            try
            {
                MBN_ACTIVATION_STATE activationState = new MBN_ACTIVATION_STATE();
                string bstrError = string.Empty;
                string bstrProfileName = string.Empty;

                MbnInterfaceManager interfaceManager = new MbnInterfaceManagerClass();
                IMbnInterfaceManager ifManager = (IMbnInterfaceManager)interfaceManager;

                MbnConnectionManager connectionManager = new MbnConnectionManagerClass();
                IMbnConnectionManager conManager = (IMbnConnectionManager)connectionManager;
                IMbnConnection[] connections = (IMbnConnection[])conManager.GetConnections();

                foreach (IMbnConnection connection in connections)
                {
                    connection.GetConnectionState(out activationState, out bstrError);
                    if (activationState == MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED)
                    {
                        InterfaceID = connection.InterfaceID;
                        return InterfaceID;
                    }
                }
                InterfaceID = String.Empty;
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("HRESULT: 0x80070426"))
                {
                    LogDebug.Log.e("[MobileBroadbandAdapter] GetInterfaceID()", ex);
                }
                else
                {
                    LogDebug.Log.e("[MobileBroadbandAdapter] GetInterfaceID()", ex);
                }
                InterfaceID = String.Empty;
            }
            return InterfaceID;
        } //private String Get3GInterfaceID()

        /// <summary>
        /// Returns true only if an Up adapter has exactly this Id, and then only after a
        /// three-second sleep. A down adapter, no match, a null entry, which ends the scan early,
        /// or any exception gives false at once.
        /// </summary>
        private Boolean CheckInterfaceID(String InterfaceID)
        {
            try
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface ncard in networkInterfaces)
                {
                    if (ncard == null)
                        break;
                    else if (ncard.OperationalStatus == OperationalStatus.Up)
                    {
                        if (ncard.Id == InterfaceID)
                        {
                            Thread.Sleep(m_iConstWaitTimeBeforeTest);
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                LogDebug.Log.e("[MobileBroadbandAdapter] CheckInterfaceID()", e);
                return false;
            }
        } //private Boolean CheckInterfaceID(String InterfaceID)

        /// <summary>
        /// Maps Cancel to Cancelled and Yes to Pass; every other dialog result, including No, OK
        /// and None, becomes Failed.
        /// </summary>
        private TestExcuteResult ConvertToTestExcuteResult(System.Windows.Forms.DialogResult dResult)
        {
            switch (dResult)
            {
                case DialogResult.Cancel:
                    return TestExcuteResult.Cancelled;
                case DialogResult.Yes:
                    return TestExcuteResult.Pass;
                default:
                    return TestExcuteResult.Failed;
            }
        } //private TestExcuteResult ConvertToTestExcuteResult(System.Windows.Forms.DialogResult dResult)

        /// <summary>
        /// Blocks until the interface is up or the user declines the hint dialog. Etime must
        /// already be set, because each dialog display is bracketed by writes to m_IStartTime and
        /// m_IEndTime.
        /// </summary>
        private Boolean IsMobileConnected(String TestItem)
        {
            if (null != TestItem)
            {
                LogDebug.Log.d("[XXXXXXXX][MobileBroadbandAdapter]IsMobileConnected(): TestItem: " + TestItem);
            }
            else
            {
                LogDebug.Log.d("[XXXXXXXX][MobileBroadbandAdapter]IsMobileConnected(): Unknown TestItem.");
            }

            // Locking the shared hintMessage object lets only one adapter at a time run this wait
            // and show the dialog; the others queue here, and each then sees any cancel flag set
            // in the meantime.
            lock (MobileBroadbandManager.hintMessage)
            {
                // While the shared cancel flag stays set, every later test on every adapter fails
                // here immediately without showing a dialog.
                if (MobileBroadbandManager.hintMessage.bIsCancel == true)
                    return false;

                MobileBroadbandManager.hintMessage.SetMessageTitle(TestItem);
                // Each pass re-checks the interface. The loop ends only when CheckInterfaceID
                // succeeds or the dialog returns anything other than OK, so pressing OK while the
                // interface is still down shows the dialog again.
                while (!CheckInterfaceID(m_GUID))
                {
                    Etime.m_IStartTime = DateTime.Now;
                    if (MobileBroadbandManager.hintMessage.ShowDialog() != DialogResult.OK)
                    {
                        Etime.m_IEndTime = DateTime.Now;
                        return false;
                    }
                    else
                    {
                        Etime.m_IEndTime = DateTime.Now;
                    }
                } // while (!CheckInterfaceID(m_GUID))
                return true;
            } // lock (MobileBroadbandManager.hintMessage)
        } //private Boolean IsMobileConnected()

        /// <summary>
        /// Starts a stability run and returns without waiting for the result. For example,
        /// TotalTimeInSecond 600 with Threshold 2 gives a progress tick every 60 s, and the run
        /// passes on the tenth tick if no more than two disconnects were counted.
        /// </summary>
        public void THREAD_STABILITY_CHECK(Int32 TotalTimeInSecond, Int32 Threshold)
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null)
            {
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 1, "Connection Stability Test", String.Empty, TestProgressEventArgs.TestStatus.Testing));
            }

            if (m_IsACCMode == false)
            {
                if (!IsMobileConnected("Connection Stability Test"))
                {
                    // Unlike the other tests, this failure is sent even when the shared cancel
                    // flag is set.
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 100, "Connection Stability Test", "No mobile network connection was detected", TestProgressEventArgs.TestStatus.Failed));
                    }
                    return;
                }
            }
            else if (m_IsACCMode == true)
            {
                if (!CheckInterfaceID(m_GUID))
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 100, "Connection Stability Test", "No mobile network connection was detected", TestProgressEventArgs.TestStatus.Failed));
                    }
                    return;
                }
            }

            try
            {
                if (IsCancel)
                {
                    IsCancel = false;
                    return;
                }
                // The shared state read by the timer handlers is reset on each run, before either
                // timer can fire.
                TimerCount = 0;
                TotalExecuteTime = TotalTimeInSecond;
                DisconnectTimesThreshold = Threshold;
                // Integer division: 600 gives 60 s and 605 also gives 60. Anything below 10 gives
                // 0, and System.Timers.Timer rejects a zero interval with an exception, which the
                // catch below reports as Unknown Error.
                CheckProgressPeriod = TotalTimeInSecond / CheckReconnectTimeInterval;

                m_CHECKTimer.Interval = CheckProgressPeriod * 1000;
                // Removing before adding keeps exactly one subscription even when the test runs
                // again on the same adapter, since both delegates target this instance's method.
                m_CHECKTimer.Elapsed -= new ElapsedEventHandler(m_CHECKTimer_Elapsed);
                m_CHECKTimer.Elapsed += new ElapsedEventHandler(m_CHECKTimer_Elapsed);
                m_CHECKTimer.Enabled = false;

                m_CheckReconnectTimer.Interval = CheckReconnectTimeInterval * 1000;
                m_CheckReconnectTimer.Elapsed -= new ElapsedEventHandler(m_CheckReconnectTimer_Elapsed);
                m_CheckReconnectTimer.Elapsed += new ElapsedEventHandler(m_CheckReconnectTimer_Elapsed);
                // Neither timer runs yet: the progress timer starts only once a sink is advised,
                // and this class never starts the reconnect timer.
                m_CheckReconnectTimer.Enabled = false;

                MbnInterfaceManager interfaceManager = new MbnInterfaceManagerClass();
                IMbnInterfaceManager ifManager = (IMbnInterfaceManager)interfaceManager;

                MbnConnectionManager connectionManager = new MbnConnectionManagerClass();
                IMbnConnectionManager conManager = (IMbnConnectionManager)connectionManager;
                IMbnConnection[] connections = (IMbnConnection[])conManager.GetConnections();

                // The sink is attached to the first activated connection only, and the progress
                // timer starts with it. If no connection is activated, the test fails below.
                bool bActivated = false;
                foreach (IMbnConnection connection in connections)
                {
                    // Every connection's ID is logged before its state is checked, so the log
                    // lists each connection scanned up to the activated one.
                    LogDebug.Log.d(String.Format("[MobileBroadbandAdapter] THREAD_STABILITY_CHECK() SSID: {0}", connection.ConnectionID));
                    MBN_ACTIVATION_STATE activationState = new MBN_ACTIVATION_STATE();
                    String bstrErrorString = String.Empty;
                    connection.GetConnectionState(out activationState, out bstrErrorString);
                    if (activationState == MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED)
                    {
                        IMbnInterface mbnInterface = ifManager.GetInterface(connection.InterfaceID);

                        // Set up event sink
                        IConnectionPointContainer icpc = connectionManager;
                        // Finds the connection point for IMbnConnectionEvents on the connection
                        // manager, through which connection notifications reach the advised sink.
                        Guid GuidConnectionCP = typeof(IMbnConnectionEvents).GUID;
                        icpc.FindConnectionPoint(ref GuidConnectionCP, out connPoint);

                        // The sink receives both timers, the threshold and the connection point so
                        // its callbacks act on this run; the cookie is copied into it after
                        // Advise, because Advise is what produces it.
                        connEvtsSink = new ConnectionEventsSink(m_TestProgressEvent, m_Type, m_DeviceTypeForMulitDevice, Threshold, m_CHECKTimer, m_CheckReconnectTimer, connPoint);
                        connPoint.Advise(connEvtsSink, out cookie);
                        connEvtsSink.cookie = cookie;
                        LogDebug.Log.d("[MobileBroadbandAdapter] THREAD_STABILITY_CHECK() icp.Advise: " + cookie);

                        // The test's end depends entirely on the timer callbacks.
                        m_CHECKTimer.Start();
                        bActivated = true;
                        break;
                    }
                    else
                    {
                        LogDebug.Log.d("[MobileBroadbandAdapter] THREAD_STABILITY_CHECK() ConnectionState: " + activationState);
                        continue;
                    }
                }

                // An empty connection list takes this path too.
                if (!bActivated && m_TestProgressEvent != null)
                {
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 100, "Connection Stability Test", "No mobile network connection was detected", TestProgressEventArgs.TestStatus.Failed));
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[MobileBroadbandAdapter] THREAD_STABILITY_CHECK()", ex);
                if (m_TestProgressEvent != null)
                {
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 100, "Connection Stability Test", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
                }
            }
        } //public void THREAD_STABILITY_CHECK(Int32 TotalTimeInSecond, Int32 Threshold)

        /// <summary>
        /// Progress tick. With a period of 60 and a total of 600, tick 3 reports 30% and tick 10
        /// ends the run; with a total of 605, tick 10 reports 99% and tick 11, at 660 s, ends it.
        /// </summary>
        private void m_CHECKTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            TimerCount += 1;
            if (TimerCount * CheckProgressPeriod >= TotalExecuteTime)
            {
                // Both timers are stopped and unsubscribed and the sink is unadvised before the
                // result is decided, so no new ticks are scheduled after the run ends.
                m_CHECKTimer.Stop();
                m_CHECKTimer.Elapsed -= new ElapsedEventHandler(m_CHECKTimer_Elapsed);
                m_CheckReconnectTimer.Stop();
                m_CheckReconnectTimer.Elapsed -= new ElapsedEventHandler(m_CheckReconnectTimer_Elapsed);

                connPoint.Unadvise(cookie);
                LogDebug.Log.d("[MobileBroadbandAdapter] m_CHECKTimer_Elapsed() icp.Unadvise: " + cookie);

                // A pass needs DisconnectCount at or below the threshold; when the count is above
                // it, this branch sends no event.
                if (connEvtsSink.DisconnectCount <= DisconnectTimesThreshold)
                {
                    if (m_TestProgressEvent != null)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 100, "Connection Stability Test", String.Empty, TestProgressEventArgs.TestStatus.Pass, Etime));
                    }
                }
            }
            else
            {
                // Integer arithmetic truncates, and the guard skips a 0% update, which happens
                // only when TimerCount * CheckProgressPeriod * 100 is smaller than the total.
                int Percentage = (int)((TimerCount * CheckProgressPeriod * 100) / (int)(TotalExecuteTime));
                if (Percentage > 0)
                {
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", Percentage, "Connection Stability Test", String.Empty, TestProgressEventArgs.TestStatus.Testing));
                    }
                }
            }
        } //private void m_CHECKTimer_Elapsed(object sender, ElapsedEventArgs e)

        /// <summary>
        /// Reconnect tick, every ten seconds while this timer runs. Each tick at which the sink's
        /// ReConnected is still false counts one more disconnect, so with Threshold 2 the third
        /// such tick ends the run as Failed.
        /// </summary>
        private void m_CheckReconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (connEvtsSink.ReConnected == false)
            {
                connEvtsSink.DisconnectCount += 1;
                // Failure is reported as soon as the count passes the threshold, without waiting
                // for the progress timer to reach the full run time.
                if (connEvtsSink.DisconnectCount > DisconnectTimesThreshold)
                {
                    m_CHECKTimer.Stop();
                    m_CHECKTimer.Elapsed -= new ElapsedEventHandler(m_CHECKTimer_Elapsed);

                    m_CheckReconnectTimer.Stop();
                    m_CheckReconnectTimer.Elapsed -= new ElapsedEventHandler(m_CheckReconnectTimer_Elapsed);

                    connPoint.Unadvise(cookie);
                    LogDebug.Log.d("[MobileBroadbandAdapter] m_CheckReconnectTimer_Elapsed() icp.Unadvise: " + cookie);

                    if (m_TestProgressEvent != null)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connection Stability Test", 100, "Connection Stability Test", String.Format("The disconnect count({0}) is over the allowed times({1})", connEvtsSink.DisconnectCount, DisconnectTimesThreshold), TestProgressEventArgs.TestStatus.Failed, Etime));
                    }
                }
            }
            else
            {
                // Once the sink reports ReConnected, only the reconnect timer is stopped; the
                // progress timer keeps running toward the end of the run.
                m_CheckReconnectTimer.Stop();
                m_CheckReconnectTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Stops a stability run without sending any result event. It needs Etime set and connPoint
        /// assigned by a run that advised the sink, because both are used unconditionally.
        /// </summary>
        public void CancelStabilityTest()
        {
            Etime.m_EndTime = DateTime.Now;
            if (m_CHECKTimer.Enabled)
            {
                m_CHECKTimer.Stop();
            }
            if (m_CheckReconnectTimer.Enabled)
            {
                m_CheckReconnectTimer.Stop();
            }
            m_CHECKTimer.Elapsed -= new ElapsedEventHandler(m_CHECKTimer_Elapsed);
            m_CheckReconnectTimer.Elapsed -= new ElapsedEventHandler(m_CheckReconnectTimer_Elapsed);

            connPoint.Unadvise(cookie);
            LogDebug.Log.d("[MobileBroadbandAdapter] CancelStabilityTest() icp.Unadvise: " + cookie);
        }
    }
}
