/*
 * Models one Ethernet adapter for a diagnostic tool. The constructor gathers name, GUID, MAC,
 * driver version, hardware IDs, link speed, DHCP, gateway and address data. It reads these from a
 * WMI management object, the signed-driver list, an IP adapter list from IPIntertop and a .NET
 * NetworkInterface, then stores them as display entries in the inherited hardware-info list.
 * SetSupportTestItem registers the test items, and each THREAD_ method runs one test, reporting
 * through m_TestProgressEvent first at 1 percent with Testing and then at 100 percent with the
 * outcome. Outside ACC mode every test first waits in IsEthernetConnected, which locks the shared
 * EthernetManager.hintMessage and re-polls the interface by GUID until it is up or the user
 * dismisses the hint. Most tests then hand work to a modal form and map its DialogResult to a
 * status; Etime must exist before IsEthernetConnected runs because that method writes interruption
 * times into it.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using DiagnosticPlugin;
using LogDebug;
using ADCommonType;
using DiagnosticEvent;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.IO;
using WiFiDevice;


namespace EthernetDevice
{
    /// <summary>
    /// Fields such as m_Name, m_Type, m_HWInfo, m_HWIDs, m_Manufacturer, m_TestItemFormPluginList
    /// and m_DeviceTypeForMulitDevice are not declared in this class and come from Device; the
    /// constructor fills them and the test methods read them when building progress reports.
    /// </summary>
    public class EthernetAdapter : Device
    {
        /// <summary>
        /// Pause in milliseconds (3000, three seconds) that CheckInterfaceID takes after finding
        /// the interface up, so every successful probe, including each pass through
        /// IsEthernetConnected, costs at least three seconds.
        /// </summary>
        private const int m_iConstWaitTimeBeforeTest = 3000;

        #region GetAdapterMediaStatus
        /// <summary>
        /// Native helper called only by the connectivity check; it receives the adapter device path
        /// as a character array plus its length and writes a status into MediaStatus through the
        /// ref argument. The caller does not read its Boolean return.
        /// </summary>
        [DllImport("NativeUtilities.dll")]
        private static extern Boolean GetAdapterMediaStatus(
                    char[] pszAdapterName,
                    int dwAdapterLen,
                    ref ulong MediaStatus);
        #endregion
        #region Local variable

        #region UI form
        /// <summary>
        /// Each form field is assigned when its test opens the dialog and set back to null when
        /// that test method returns.
        /// </summary>
        public IPAddressForm ipAddressForm;
        public PingForm pingForm;
        public BrowseForm browseForm;
        public DownloadForm downloadForm;
        public DownloadHugeFileForm m_HugeFileForm;
        #endregion

        #region Delegate event
        /// <summary>
        /// Receiver of all progress reports; every call site checks it for null first, so tests run
        /// without reporting when nothing is attached. It is also passed into the IP, ping and both
        /// download forms.
        /// </summary>
        public TestProgressEventHandler m_TestProgressEvent;
        #endregion 
        #endregion
        /// <summary>
        /// Set by the four-argument constructor and overwritten by SetSupportTestItem. When true,
        /// tests skip IsEthernetConnected and its hint dialog; only the connectivity check still
        /// probes the interface.
        /// </summary>
        private bool m_IsACCMode;
        /// <summary>
        /// Chains to the three-argument constructor first, so all data gathering finishes before
        /// the flag is stored and the flag has no effect on what is collected.
        /// </summary>
        public EthernetAdapter(ManagementObject share, int count, NetworkInterface card, bool isACCMode)
            : this(share, count, card)
        {
            m_IsACCMode = isACCMode;
            Log.d("[XXXXXXXX][EthernetAdapter]EthernetAdapter(): ACC mode flag: " + m_IsACCMode.ToString());
        }
        #region Property
        private string m_ServiceName = string.Empty;
        /// <summary>
        /// WMI GUID; used both as the NetworkInterface.Id that CheckInterfaceID must match and to
        /// build the device path for the native media-status call.
        /// </summary>
        public string m_GUID = string.Empty;
        public string m_DriverVersion = string.Empty;
        public string m_MACAddress = string.Empty;
        public string m_IPV4Address = string.Empty;
        public string m_IPV6Address = string.Empty;
        public string m_Mask = string.Empty;
        /// <summary>
        /// Text such as "1000Mbps" built from the matching IP adapter's transmit speed; it stays
        /// empty when no adapter description equals m_Name.
        /// </summary>
        public string m_Speed = string.Empty;
        /// <summary>
        /// Holds the text of the WMI NetEnabled value, or "True" for PPPoE names; it is compared
        /// with the exact string "True" when deciding whether to publish address and speed entries.
        /// </summary>
        public string m_IsNetEnable = string.Empty;
        public string m_DHCPAddress = string.Empty;
        public string m_IPV4GatewayAddress = string.Empty;
        public string m_IPV6GatewayAddress = string.Empty;
        /// <summary>
        /// Starts as "No" and becomes "Yes" only when the IPv4 properties report DHCP enabled.
        /// </summary>
        public string m_IsDHCPEnable = "No";
        /// <summary>
        /// Replaced at the start of every test method; IsEthernetConnected and several forms write
        /// times into it, so it must be created before either of them runs.
        /// </summary>
        public ExecutionTime Etime;
        /// <summary>
        /// When true, the connectivity, IP and ping tests consume it by resetting it to false and
        /// end without sending a final report; the browse and download tests do not look at it.
        /// </summary>
        public bool IsCancel = false;        
        #endregion

        #region Method
        /// <summary>
        /// Gathers data in three independent try blocks (WMI properties, signed driver, IP
        /// configuration). An exception in one is logged and skips only the rest of that block. The
        /// common entries at the end are always added, possibly with empty values.
        /// </summary>
        public EthernetAdapter(ManagementObject share, int count, NetworkInterface card)
        {
            //Initial
            m_Type = "Ethernet Interface Card";
            #region From Win32_NetworkAdapter
            //Query property
            try
            {
                // Each WMI property is read only when non-null, so an absent property leaves its
                // field at the empty default.
                if (share.GetPropertyValue("Name") != null)
                {
                    m_Name = share.GetPropertyValue("Name").ToString();
                    // Names containing PPPOE in any case are marked enabled here, but if WMI also
                    // supplies NetEnabled below, that value replaces this one.
                    if (m_Name.ToUpper().Contains("PPPOE"))
                    {
                        m_IsNetEnable = "True";
                    }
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
                if (share.GetPropertyValue("NetEnabled") != null) // not PPPOE
                {
                    m_IsNetEnable = share.GetPropertyValue("NetEnabled").ToString();
                }
                //Generate count index
                GenerateDeviceTypeForMulitDevice(count);
            }
            catch (Exception err)
            {
                //Log
                Log.e("[EthernetAdapter] EthernetAdapter() An error occurred while querying for WMI data", err);
            }

            #endregion

            #region From Win32_PnPSignedDriver
            //Network driver version
            try
            {
                // Lists signed drivers of the network device class; a driver entry is tied to this
                // adapter only when its DeviceName equals the WMI Name exactly.
                List<WmiPnPSignedDriver> ListPnPSignedDriver = DeviceManager.GetOneDeviceClassDriverData(DeviceClass.NET);
                if (ListPnPSignedDriver.Count > 0)
                {
                    foreach (WmiPnPSignedDriver SignedDriver in ListPnPSignedDriver)
                    {
                        // The first exact name match wins and the loop stops, so two adapters with
                        // the same name both take the first entry's driver version and hardware
                        // IDs.
                        if (SignedDriver.DeviceName == m_Name)
                        {
                            m_DriverVersion = SignedDriver.DriverVersion;
                            //HardWare ID
                            m_HWIDs = DeviceManager.GetOneDriverHardwareIDs(SignedDriver.DeviceID, true);
                            break;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                //Log
                Log.e("[EthernetAdapter] EthernetAdapter() An error occurred while querying for Network driver version", err);
            }
            #endregion

            #region From DotNet Network Information
            //Network speed
            try
            {
                // Only IPv4-family adapters are listed; the speed is taken from any whose
                // Description equals m_Name, and since the loop does not break, the last match
                // wins.
                foreach (var pAdapter in ADCommonType.IPIntertop.GetIPAdapters(ADCommonType.IPIntertop.FAMILY.AF_INET))
                {
                    Log.d("[EthernetAdapter] EthernetAdapter() get adapter speed, FriendlyName = " + pAdapter.FriendlyName);
                    if (pAdapter.Description == m_Name)
                    {
                        // The link speed divided by one million, e.g. 1000000000 gives "1000Mbps"
                        // and 100000000 gives "100Mbps"; a value that does not divide evenly keeps
                        // its decimals, as 54500000 gives "54.5Mbps".
                        m_Speed = ((double)pAdapter.TrasmitLinkSpeed / 1000000).ToString() + "Mbps";
                    }
                }
                // Only the IPv4 DHCP flag is checked; an exception from here on skips the
                // remaining address data and every hardware-info entry added inside this try
                // block.
                if (card.GetIPProperties().GetIPv4Properties().IsDhcpEnabled)
                {
                    m_IsDHCPEnable = "Yes";
                }

                // Only the first DHCP server address is kept; an empty collection leaves
                // m_DHCPAddress empty.
                IPAddressCollection dhcpAddresses = card.GetIPProperties().DhcpServerAddresses;
                if (dhcpAddresses.Count != 0)
                {
                    m_DHCPAddress = dhcpAddresses[0].ToString();
                }
                GatewayIPAddressInformationCollection gateways = card.GetIPProperties().GatewayAddresses;
                // Only IPv6 link-local gateways go to the IPv6 field; every other gateway address,
                // of either family, goes to the IPv4 field, and a later entry overwrites an
                // earlier one.
                foreach (GatewayIPAddressInformation gateway in gateways)
                {
                    if (gateway.Address.IsIPv6LinkLocal)
                        m_IPV6GatewayAddress = gateway.Address.ToString();
                    else
                        m_IPV4GatewayAddress = gateway.Address.ToString();
                }

                UnicastIPAddressInformationCollection ipAddrs = card.GetIPProperties().UnicastAddresses;
                foreach (UnicastIPAddressInformation IP in ipAddrs)
                {
                    // IPv4 addresses are read with IPv4Mask and every other address is IPv6. A
                    // later address of a kind overwrites the one before, so the last one wins.
                    if (IP.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        m_IPV4Address = IP.Address.ToString();
                        m_Mask = IP.IPv4Mask.ToString();
                    }
                    else
                    {
                        m_IPV6Address = IP.Address.ToString();
                    }
                }
                //Set HardwareInfo collection
                if(m_IsNetEnable == "True")
                {
                    // Address, gateway, DHCP server and speed entries are published only when
                    // m_IsNetEnable is exactly "True"; a "False" adapter shows none of them.
                    m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 Address", m_IPV4Address, m_Type));
                    m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV6 Address", m_IPV6Address, m_Type));
                    m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 DHCP Server", m_DHCPAddress, m_Type));
                    m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV4 Default Gateway", m_IPV4GatewayAddress, m_Type));
                    m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.IPAddress, "IPV6 Default Gateway", m_IPV6GatewayAddress, m_Type));
                    m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Speed, "Speed", m_Speed, m_Type));
                }
                // The subnet mask entry is added whether or not the adapter is enabled, but only
                // when nothing earlier in this try block threw.
                m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.SubnetMask, "Subnet Mask", m_Mask, m_Type));                             
            }
            catch (Exception err)
            {
                //Log
                Log.e("[EhternetAdapter] EhternetAdapter() get Speed, IP address, gateway, Mask, DHCP error", err);
            }
            #endregion

            //Set HardwareInfo collection
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.ModelName, "Model Name", m_Name, m_Type));
            // This entry and the ones around it sit after all three try blocks, so they appear
            // even when a query failed, carrying whatever values were gathered before the failure.
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.HardwareID, "HardWare ID(s)", m_HWIDs, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.DriverVersion, "Driver Version", m_DriverVersion, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Manufacturer, "Manufacturer", m_Manufacturer, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.MACAddress, "MAC Address", m_MACAddress, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.NetEnable, "Net Enable", m_IsNetEnable, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.NetEnable, "DHCP Enable", m_IsDHCPEnable, m_Type));
        }
        /// <summary>
        /// Set support test item
        /// </summary>
        /// <param name="isWinPEOS"></param>
        public void SetSupportTestItem(bool isWinPEOS, bool isACCMode)
        {
            // Overwrites the flag given to the constructor, so the value passed here is the one
            // the tests use once this has run.
            m_IsACCMode = isACCMode;
            // Items are added in display order with no duplicate check, so calling this method
            // twice registers every item again.
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Connectivity Check", "FunctionTest", true, null));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "IP Address Check", "FunctionTest", true, null));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Ping Function Test", "FunctionTest", true, null));
            // Browse is left out under WinPE; the other four items are always registered, giving
            // four or five items in total.
            if (!isWinPEOS)
            {
                m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Browse Function Test", "FunctionTest", true, null));
            }
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Download Function Test", "FunctionTest", true, null));
        }
        /// <summary>
        /// Check Ethernet connectivity
        /// </summary>
        public void THREAD_CONNECTIVITY_CHECK()
        {
            // A fresh ExecutionTime must exist before IsEthernetConnected runs, because that
            // method writes the interruption start and end times into it.
            Etime = new ExecutionTime();
            // Progress 1 marks the start; each path below ends with a report at 100 unless
            // IsCancel was set or the shared hint cancel flag is set.
            if (m_TestProgressEvent != null)
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 1f, "Connectivity Check", string.Empty, TestProgressEventArgs.TestStatus.Testing));
            
            Log.d("[XXXXXXXX][EthernetAdapter]THREAD_CONNECTIVITY_CHECK(): ACC flag: " + m_IsACCMode.ToString());
            // Outside ACC mode this call may block in the hint dialog until the interface comes up
            // or the user gives up; while hintMessage.bIsCancel is set, the failure report is
            // suppressed.
            if (!m_IsACCMode && (!IsEthernetConnected("Connectivity Check")))
            {
                if (m_TestProgressEvent != null && !EthernetManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 100f, "Connectivity Check", "No network cable was detected", TestProgressEventArgs.TestStatus.Failed));
            }
            else if (m_IsACCMode && !CheckInterfaceID(m_GUID, NetworkInterfaceType.Ethernet))
            {
                // In ACC mode no dialog is shown: the interface is probed once and a failure is
                // reported straight away, whatever the hint cancel flag says.
                if (m_TestProgressEvent != null)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 100f, "Connectivity Check", "No network cable was detected", TestProgressEventArgs.TestStatus.Failed));
            }
            else
            {
                try
                {
                    // A pending IsCancel is consumed here and the test ends with no final report,
                    // leaving the item at its Testing state as far as this method is concerned.
                    if (IsCancel)
                    {
                        IsCancel = false;
                    }
                    else
                    {
                        // A set hint cancel flag ends the test here without a final report.
                        if (!EthernetManager.hintMessage.bIsCancel)
                        {
                            // Builds the device path by prefixing the GUID with \\.\, e.g. "{ABC}"
                            // becomes "\\.\{ABC}", and that string's length is passed with its
                            // characters.
                            string Guid = @"\\.\" + this.m_GUID;
                            ulong MediaStatus = 0;
                            // The outcome rests on MediaStatus alone: it starts at 0, 0 is read as
                            // Pass, and any other value is a failure with a disconnect message.
                            EthernetAdapter.GetAdapterMediaStatus(Guid.ToCharArray(), Guid.Length, ref MediaStatus);
                            Etime.m_EndTime = DateTime.Now; //当前时间
                            Log.d(string.Format("[EthernetAdapter] THREAD_CONNECTIVITY_CHECK(): Reslut of {0}: {1}", "Connectivity Check", MediaStatus == 0 ? "Pass" : "Fail"));
                            if (m_TestProgressEvent != null)
                            {
                                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 100f, "Connectivity Check", MediaStatus == 0 ? string.Empty : "Adapter Media Status is Disconnect", MediaStatus == 0 ? TestProgressEventArgs.TestStatus.Pass : TestProgressEventArgs.TestStatus.Failed, Etime));
                            }
                        }
                    }

                }
                catch (Exception err)
                {
                    Log.e("[EthernetAdapter] THREAD_CONNECTIVITY_CHECK()", err);
                    if (m_TestProgressEvent != null)
                    {
                        // The end time is recorded only when a report is going to be sent.
                        Etime.m_EndTime = DateTime.Now; //当前时间
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Connectivity Check", 100f, "Connectivity Check", "Unknown Error", TestProgressEventArgs.TestStatus.Failed, Etime));
                    }
                }
             }                
        }
        /// <summary>
        /// Check Ethernet IP
        /// </summary>
        public void THREAD_IPADDRESS_CHECK()
        {
            // Must be created before IsEthernetConnected writes into it; the IP form also receives
            // this same object.
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null)
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 1f, "IP Address Check", string.Empty, TestProgressEventArgs.TestStatus.Testing));

            Log.d("[XXXXXXXX][EthernetAdapter]THREAD_IPADDRESS_CHECK(): ACC flag: " + m_IsACCMode.ToString());
            // Unlike the connectivity check, ACC mode skips every connection check here and goes
            // straight to the form.
            if (!m_IsACCMode && !IsEthernetConnected("IP Address Check"))
            {
                if (m_TestProgressEvent != null && !EthernetManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 100f, "IP Address Check", "No network cable was detected", TestProgressEventArgs.TestStatus.Failed));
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
                        // The form receives the progress handler and Etime; this method itself
                        // reports only an Abort result, as Cancelled, and sends nothing for any
                        // other result.
                        ipAddressForm = new IPAddressForm(m_TestProgressEvent, m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", Etime, NetworkInterfaceType.Ethernet);
                        DialogResult result = ipAddressForm.ShowDialog();
                        if (result == DialogResult.Abort)
                        {
                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 100f, "IP Address Check", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled));
                        }
                    }
                }
                catch (Exception err)
                {
                    Log.e("[EthernetAdapter] THREAD_IPADDRESS_CHECK()", err);
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "IP Address Check", 100f, "IP Address Check", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
                    }
                }
            }
            // Cleared on every path, including failure and exception, because it sits outside the
            // if/else.
            ipAddressForm = null;
        }
        /// <summary>
        /// Execute Ping function test
        /// </summary>
        public void THREAD_PING_TEST()
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null)
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", 1f, "Ping Function Test", string.Empty, TestProgressEventArgs.TestStatus.Testing));

            Log.d("[XXXXXXXX][EthernetAdapter]THREAD_PING_TEST(): ACC flag: " + m_IsACCMode.ToString());
            // Same gate as the IP check: ACC mode goes straight to the form, otherwise the hint
            // loop must succeed first.
            if (!m_IsACCMode && !IsEthernetConnected("Ping Function Test"))
            {
                if (m_TestProgressEvent != null && !EthernetManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", 100f, "Ping Function Test", "No network cable was detected", TestProgressEventArgs.TestStatus.Failed));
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
                        pingForm = new PingForm(m_TestProgressEvent, m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", Etime);
                        // As in the IP check, only Abort is turned into a report here; other
                        // results send nothing from this method.
                        DialogResult result = pingForm.ShowDialog();
                        if (result == DialogResult.Abort)
                        {
                            if (m_TestProgressEvent != null)
                                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", 100f, "Ping Function Test", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled));
                        }
                    }
                }
                catch (Exception err)
                {
                    Log.e("[EthernetAdapter] THREAD_PING_TEST()", err);
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Ping Function Test", 100f, "Ping Function Test", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
                    }
                }
            }
            // Cleared on every path, whether the form ran, failed or was never opened.
            pingForm = null;
        }
        /// <summary>
        /// Execute Browse function test
        /// </summary>
        public void THREAD_BROWSE_TEST()
        {
            Etime = new ExecutionTime();
            if(m_TestProgressEvent != null)
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 1f, "Browse Function Test", string.Empty, TestProgressEventArgs.TestStatus.Testing));

            Log.d("[XXXXXXXX][EthernetAdapter]THREAD_BROWSE_TEST(): ACC flag: " + m_IsACCMode.ToString());
            // Browse has no IsCancel check, so a pending IsCancel stays set for a later
            // connectivity, IP or ping test.
            if (!m_IsACCMode && !IsEthernetConnected("Browse Function Test"))
            {
                if (m_TestProgressEvent != null && !EthernetManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100f, "Browse Function Test", "No network cable was detected", TestProgressEventArgs.TestStatus.Failed));
            }
            else
            {
                try
                {
                    // The form gets only the adapter name, not the progress handler, so this
                    // method reports every outcome itself.
                    browseForm = new BrowseForm(m_Name);
                    DialogResult result = browseForm.ShowDialog();
                    // The end time is taken once the dialog closes and before the result is
                    // mapped.
                    Etime.m_EndTime = DateTime.Now; //当前时间                   
                    // Yes is Pass, No is a user Fail and Cancel is Cancelled; any other result
                    // sends no final report.
                    if (result == DialogResult.Yes)
                    {
                        if (m_TestProgressEvent != null)
                        {
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100f, "Browse Function Test", string.Empty, TestProgressEventArgs.TestStatus.Pass, Etime));
                        }
                    }
                    else if (result == DialogResult.No)
                    {
                        if (m_TestProgressEvent != null)
                        {
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100f, "Browse Function Test", "User click the \"Fail\" button", TestProgressEventArgs.TestStatus.Failed, Etime));
                        }
                    }
                    else if (result == DialogResult.Cancel && m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100f, "Browse Function Test", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled, Etime));
                    }
                }
                catch (Exception err)
                {
                    Log.e("[EthernetAdapter] THREAD_BROWSE_TEST()", err);
                    if (m_TestProgressEvent != null)
                    {
                        // The exception report carries no Etime, unlike the dialog outcomes above.
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Browse Function Test", 100f, "Browse Function Test", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
                    }
                }
            }
            browseForm = null;
        }
        /// <summary>
        /// Execute Download huge file test
        /// </summary>
        public void THREAD_DOWNLOAD_HUGE_FILE_TEST()
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null)
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 1f, "Download Huge File Test", string.Empty, TestProgressEventArgs.TestStatus.Testing));

            Log.d("[XXXXXXXX][EthernetAdapter]THREAD_DOWNLOAD_HUGE_FILE_TEST(): ACC flag: " + m_IsACCMode.ToString());
            if (!m_IsACCMode && !IsEthernetConnected("Download Huge File Test"))
            {
                if (m_TestProgressEvent != null && !EthernetManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 100f, "Download Huge File Test", "No network cable was detected", TestProgressEventArgs.TestStatus.Failed));
            }
            else
            {
                try
                {
                    // The form gets the handler and device labels but not Etime; the end time is
                    // stamped here after the dialog closes.
                    m_HugeFileForm = new DownloadHugeFileForm(m_TestProgressEvent, m_Type, m_DeviceTypeForMulitDevice);
                    DialogResult result = m_HugeFileForm.ShowDialog();
                    Etime.m_EndTime = DateTime.Now; //当前时间                   
                    // Four results are mapped: Yes passes, No and Ignore fail with different
                    // messages, and Cancel is reported as Cancelled without Etime; any other
                    // result sends no final report.
                    if (result == DialogResult.Yes)
                    {
                        if (m_TestProgressEvent != null)
                        {
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 100f, "Download Huge File Test", string.Empty, TestProgressEventArgs.TestStatus.Pass, Etime));
                        }
                    }
                    else if (result == DialogResult.No)
                    {
                        if (m_TestProgressEvent != null)
                        {
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 100f, "Download Huge File Test", "User click the \"Fail\" button", TestProgressEventArgs.TestStatus.Failed, Etime));
                        }
                    }
                    else if (result == DialogResult.Ignore)
                    {
                        if (m_TestProgressEvent != null)
                        {
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 100f, "Download Huge File Test", "Download fail", TestProgressEventArgs.TestStatus.Failed, Etime));
                        }
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        if (m_TestProgressEvent != null)
                        {
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 100f, "Download Huge File Test", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled));
                        }
                    }
                }
                catch (Exception err)
                {
                    Log.e("[EthernetAdapter] THREAD_DOWNLOAD_TEST()", err);
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Huge File Test", 100f, "Download Huge File Test", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
                    }
                }
            }
            // Cleared on every path, including when the dialog was never opened.
            m_HugeFileForm = null;
        }
        /// <summary>
        /// Execute Download function test
        /// </summary>
        public void THREAD_DOWNLOAD_TEST()
        {
            Etime = new ExecutionTime();
            if (m_TestProgressEvent != null)
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 1f, "Download Function Test", string.Empty, TestProgressEventArgs.TestStatus.Testing));

            Log.d("[XXXXXXXX][EthernetAdapter]THREAD_DOWNLOAD_TEST(): ACC flag: " + m_IsACCMode.ToString());
            if (!m_IsACCMode && !IsEthernetConnected("Download Function Test"))
            {
                if (m_TestProgressEvent != null && !EthernetManager.hintMessage.bIsCancel)
                    m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100f, "Download Function Test", "No network cable was detected", TestProgressEventArgs.TestStatus.Failed));
            }
            else
            {
                try
                {
                    // The form receives the adapter name, GUID and handler, and its sErrorMessage
                    // becomes the report text for Yes, No and Ignore, so even a pass can carry a
                    // message.
                    downloadForm = new DownloadForm(m_Name, m_TestProgressEvent, m_GUID, m_Type, m_DeviceTypeForMulitDevice);
                    DialogResult result = downloadForm.ShowDialog();
                    // None of the reports in this method carry Etime, so no timing reaches the
                    // handler from here.
                    if (result == DialogResult.Yes)
                    {
                        if (m_TestProgressEvent != null)
                        {
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100f, "Download Function Test", downloadForm.sErrorMessage, TestProgressEventArgs.TestStatus.Pass));
                        }
                    }
                    else if (result == DialogResult.No)
                    {
                        if (m_TestProgressEvent != null)
                        {
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100f, "Download Function Test", downloadForm.sErrorMessage, TestProgressEventArgs.TestStatus.Failed));
                        }
                    }
                    else if (result == DialogResult.Ignore)
                    {
                        if (m_TestProgressEvent != null)
                        {
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100f, "Download Function Test", downloadForm.sErrorMessage, TestProgressEventArgs.TestStatus.Failed));
                        }
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        if (m_TestProgressEvent != null)
                        {
                            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100f, "Download Function Test", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled));
                        }
                    }

                }
                catch (Exception err)
                {
                    Log.e("[EthernetAdapter] THREAD_DOWNLOAD_TEST()", err);
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_DeviceTypeForMulitDevice, "Download Function Test", 100f, "Download Function Test", "Unknown Error", TestProgressEventArgs.TestStatus.Failed));
                    }
                }
            }
            // Cleared on every path; sErrorMessage is read above while the form is still
            // referenced.
            downloadForm = null;
        }
        #endregion
        /// <summary>
        /// Check interface ID and Status
        /// </summary>
        /// <param name="InterfaceID">ID</param>
        /// <param name="conType">InterfaceType</param>
        /// <returns></returns>
        private bool CheckInterfaceID(string InterfaceID, NetworkInterfaceType conType)
        {
            // Returns true only for an interface that matches; any exception is logged and read as
            // not connected.
            try
            {
                // Enumerated fresh on each call, so a cable plugged in between retries is seen on
                // the next probe.
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface n in nics)
                {
                    // A null entry stops the scan and leads to false, even if a later entry would
                    // have matched.
                    if (n == null)
                        break;
                    // All three conditions must hold: the requested type, operational status Up,
                    // and an Id equal to the given GUID string exactly.
                    if (n.NetworkInterfaceType == conType && n.OperationalStatus == OperationalStatus.Up
                         && n.Id == InterfaceID)
                    {
                        // The three-second pause runs before returning true; a failing probe
                        // returns without waiting.
                        Thread.Sleep(m_iConstWaitTimeBeforeTest);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception err)
            {
                //Log
                Log.e("[EthernetAdapter] CheckInterfaceID()", err);
                return false;
            }
        }
        /// <summary>
        /// Convert DialogResult into TestExcuteResult
        /// </summary>
        /// <param name="dResult"></param>
        /// <returns></returns>
        private TestExcuteResult ConvertToTestExcuteResult(DialogResult dResult)
        {
            // Only Yes and Cancel have results of their own; No, Abort, Ignore, OK and every other
            // value map to Failed.
            switch (dResult)
            {
                case DialogResult.Yes:
                    return TestExcuteResult.Pass;
                case DialogResult.Cancel:
                    return TestExcuteResult.Cancelled;
                default:
                    return TestExcuteResult.Failed;
            }
        }
        /// <summary>
        /// Returns true once the interface is up, and false when the shared cancel flag is set or
        /// the hint dialog closes with anything other than OK. The caller must have created Etime
        /// first.
        /// </summary>
        private bool IsEthernetConnected(string TestItem)
        {
            // A null TestItem is only logged differently; it is still passed on as the hint title
            // below.
            if (TestItem != null)
            {
                Log.d("[XXXXXXXX][EthernetAdapter]IsEthernetConnected(): TestItem: " + TestItem);
            }
            else
            {
                Log.d("[XXXXXXXX][EthernetAdapter]IsEthernetConnected(): Unknown TestItem.");
            }

            #region To ensure that the cable pulls out or ethernet function work, First lock hint action
            // Locks the shared hint object, so adapters testing on different threads pass through
            // here one at a time and two of them never show the hint from this method at once; a
            // thread waiting in the dialog holds the lock for the whole wait.
            lock (EthernetManager.hintMessage)
            {
                #region Check user click cancel button
                // While the shared cancel flag is set, returns false at once without probing or
                // showing the hint.
                if (EthernetManager.hintMessage.bIsCancel)
                {
                    return false;
                }
                #endregion
                EthernetManager.hintMessage.SetMessageTitle(TestItem);
                // Loops until the interface is up or the user declines. For example: the cable is
                // out, the hint is shown, the user plugs it in and clicks OK, the next probe finds
                // the interface Up, pauses three seconds and returns true.
                while (true)
                {
                    if (CheckInterfaceID(m_GUID, NetworkInterfaceType.Ethernet))
                    {
                        return true;
                    }
                    else
                    {
                        // Marks the start of the time spent waiting on the user, so the wait can
                        // be told apart from test time.
                        Etime.m_IStartTime = DateTime.Now;
                        // OK means retry the probe; any other result ends the wait as not
                        // connected, after stamping the interruption end time.
                        if (EthernetManager.hintMessage.ShowDialog() != DialogResult.OK)
                        {
                            Etime.m_IEndTime = DateTime.Now;
                            return false;
                        }
                        // The end time is stamped before looping, so after several retries only
                        // the last wait's start and end remain in Etime.
                        Etime.m_IEndTime = DateTime.Now;
                    }
                }
            }
            #endregion
        }
    }
}
