/*
 * Checks the IP configuration of one network adapter as a hidden test step and reports the outcome
 * through a progress callback. The constructor stores the callback, the test identifiers and the
 * adapter type, and starts the form minimized. When the form is first shown it hides itself, runs
 * IPAddressCheck and closes with Yes or No. IPAddressCheck gets the adapter's interface ID from
 * GetInterfaceID and reads that adapter's configuration from WMI. It rejects unusable IPv4
 * addresses through IPAddressCompare and builds a text report of addresses, gateways, DNS and
 * DHCP. When a callback is set, each exit sends one final event at 100 percent after stamping
 * Etime's end time.
 */
using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Management;
using LogDebug;
using ADCommonType;
using DiagnosticEvent;

namespace WiFiDevice
{
    public partial class IPAddressForm : Form
    {
        /// <summary>
        /// Callback that receives every progress and result event. Each use is guarded, so a null
        /// callback only skips reporting.
        /// </summary>
        private TestProgressEventHandler testProgressEvent;
        /// <summary>
        /// sType, sCurrentDeviceName and sIPADDRESS_CHECK are passed unchanged into every
        /// TestProgressEventArgs. sCurrentDeviceName also selects the adapter in GetInterfaceID.
        /// </summary>
        private string sType;
        private string sCurrentDeviceName;
        private string sIPADDRESS_CHECK;
        /// <summary>
        /// Adapter type that GetInterfaceID matches against; the constructor defaults it to
        /// Wireless80211.
        /// </summary>
        private NetworkInterfaceType m_ConType;
        /// <summary>
        /// Holds the enum's default value, DialogResult.None, and is the value OKBtn_Click assigns.
        /// </summary>
        private DialogResult dResult = new DialogResult();
        /// <summary>
        /// Shared timing record whose m_EndTime is set just before each final event and in
        /// CancelProcess.
        /// </summary>
        public ExecutionTime Etime;
        public IPAddressForm(TestProgressEventHandler m_TestProgressEvent, string m_Type, string CurrentDeviceName, string IPADDRESS_CHECK, ExecutionTime executiontime, NetworkInterfaceType conType = NetworkInterfaceType.Wireless80211)
        {
            m_ConType = conType;
            Etime = executiontime;
            InitializeComponent();
            CheckForIllegalCrossThreadCalls = false;
            // Removing the handler before adding it keeps the Shown handler attached exactly once.
            this.Shown -= IPAddressForm_Shown;
            this.Shown += IPAddressForm_Shown;
            if (testProgressEvent == null)
            {
                testProgressEvent = m_TestProgressEvent;
            }
            sType = m_Type;
            sCurrentDeviceName = CurrentDeviceName;
            sIPADDRESS_CHECK = IPADDRESS_CHECK;
            // Overrides the disabled state set in the designer.
            OKBtn.Enabled = true;
            // The window starts minimized and is hidden in the Shown handler, so the check runs
            // without a visible dialog.
            WindowState = FormWindowState.Minimized;
        }

        private void IPAddressForm_Shown(object sender, EventArgs e)
        {
            // Hide the pop-up form.
            Hide();
            // Check the IP address of the wireless adapter.
            this.DialogResult = IPAddressCheck();
            // At last we should close the form manually for the hiding. Otherwise the form can't continue to Activate.
            this.Close();
        }

        /// <summary>
        /// IP address Check
        /// </summary>
        private DialogResult IPAddressCheck()
        {
            try
            {
                // Reports the start at 1 percent with an empty message.
                if (testProgressEvent != null)
                    testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sIPADDRESS_CHECK, 1, sIPADDRESS_CHECK, string.Empty, TestProgressEventArgs.TestStatus.Testing));

                string sInterfaceID = string.Empty;
                string device_info = string.Empty;
                // Get current working interface
                sInterfaceID = this.GetInterfaceID(m_ConType);
                // The query keeps only the configuration whose SettingID equals the ID from
                // GetInterfaceID, which is empty when no adapter matched. Zero results lead to the
                // not-found failure below.
                ManagementObjectSearcher objMOS = new ManagementObjectSearcher("root\\CIMV2", string.Format("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE SettingID = '{0}'", sInterfaceID));
                ManagementObjectCollection objMOC = objMOS.Get();
                if (objMOC.Count == 0)
                {
                    Log.d("[WiFiDevice/IPAddressForm] IPAddressCheck(): Can not find network device. Return False.");
                    if (testProgressEvent != null)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sIPADDRESS_CHECK, 100, sIPADDRESS_CHECK, "Can not find network device.", TestProgressEventArgs.TestStatus.Failed,Etime));
                    }
                    return DialogResult.No;
                }
                // start to check
                foreach (ManagementObject objMO in objMOC)
                {
                    // These casts give null when WMI holds no value. A null IPAddress makes the
                    // foreach below throw into the outer catch, which fails the test.
                    string[] sIPAddress = (string[])objMO["IPAddress"];
                    string[] sGateway = (string[])objMO["DefaultIPGateway"];
                    if (objMO["Description"] != null)
                        Log.d("[WiFiDevice/IPAddressForm] IPAddressCheck(): Description:    " + objMO["Description"].ToString());
                    if (objMO["SettingID"] != null)
                        Log.d("[WiFiDevice/IPAddressForm] IPAddressCheck(): InterfaceID:    " + objMO["SettingID"].ToString());
                    if (objMO["MACAddress"] != null)
                    {
                        Log.d("[WiFiDevice/IPAddressForm] IPAddressCheck(): MACAddress:     " + objMO["MACAddress"].ToString());
                    }
                    if (objMO["DNSDomain"] != null)
                        Log.d("[WiFiDevice/IPAddressForm] IPAddressCheck(): DNSDomain:      " + objMO["DNSDomain"].ToString());

                    // The report lists each section as one line followed by a blank line.
                    if (objMO["MACAddress"] != null)
                    {
                        device_info += string.Format("MAC Address: {0}\n\n", objMO["MACAddress"].ToString());
                    }
                    foreach (string ip in sIPAddress)
                    {
                        Log.d("[WiFiDevice/IPAddressForm] IPAddressCheck(): IPAddress:      " + ip);
                        if (ip.Length < 16)
                        {
                            device_info += string.Format("IPv4 Address: {0}\n\n", ip);
                            // Braces are added because IPAddressCompare matches braced patterns.
                            // The first rejected IPv4 address ends the whole check with No; a
                            // passing one moves on to the next address.
                            if (IPAddressCompare("{" + ip + "}"))
                                continue;
                            else
                            {
                                Log.d("[WiFiDevice/IPAddressForm] IPAddressCheck(): IP address compare fail. Return False.");
                                if (testProgressEvent != null)
                                {
                                    Etime.m_EndTime = DateTime.Now;
                                    testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sIPADDRESS_CHECK, 100, sIPADDRESS_CHECK, "IP address compare fail.", TestProgressEventArgs.TestStatus.Failed, Etime));
                                }
                                return DialogResult.No;
                            }
                        }
                        else
                        {
                            device_info += string.Format("IPv6 Address: {0}\n\n", ip);
                        }
                    }
                    // The gateway listing has its own try, so an exception there, such as a
                    // foreach over a null DefaultIPGateway, is only logged and the check can still
                    // pass.
                    try
                    {
                        foreach (string gate in sGateway)
                        {
                            Log.d("[WiFiDevice/IPAddressForm] IPAddressCheck(): GatewayAddress: " + gate);
                            // The same 16-character rule as for addresses sorts gateways into the
                            // IPv4 and IPv6 lines.
                            if (gate.Length < 16)
                            {
                                device_info += string.Format("IPv4 default Gateway: {0}\n\n", gate);
                            }
                            else
                            {
                                device_info += string.Format("IPv6 default Gateway: {0}\n\n", gate);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        Log.e("[WiFiDevice/IPAddressForm] IPAddressCheck() GatewayAddress", ex);
                    }

                    if (objMO["DNSDomain"] != null)
                    {
                        device_info += string.Format("Connection-specific DNS Suffix: {0}\n\n", objMO["DNSDomain"].ToString());
                    }
                    if (objMO["DNSServerSearchOrder"] != null)
                    {
                        string[] dnsServerAdress = (string[])objMO["DNSServerSearchOrder"];
                        int serverNumber = 0;
                        foreach (string address in dnsServerAdress)
                        {
                            if (serverNumber == 0)
                            {
                                device_info += string.Format("DNS server: {0}\n", address);
                            }
                            else
                            {
                                device_info += string.Format("                         {0}\n", address);
                            }
                            serverNumber++;
                        }
                    }
                    if (objMO["DHCPEnabled"] != null)
                    {
                        Log.d("[WiFiDevice/IPAddressForm] IPAddressCheck(): DHCPEnabled:    " + objMO["DHCPEnabled"].ToString());
                        device_info += string.Format("\nDHCP enabled: {0}\n\n", objMO["DHCPEnabled"].ToString());
                        // The WMI boolean prints as True or False. Anything but True appends a
                        // warning without failing the test.
                        if (!(objMO["DHCPEnabled"].ToString().Equals("True")))
                        {
                            device_info += string.Format("WARNING: The DHCP mode is disabled");
                        }
                    }
                }
                // Reaching this point means every IPv4 address on every matched configuration
                // passed, so the full report goes out as a Pass.
                Log.d("[WiFiDevice/IPAddressForm] IPAddressCheck(): Return True");
                if (testProgressEvent != null)
                {
                    Etime.m_EndTime = DateTime.Now;
                    testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sIPADDRESS_CHECK, 100, sIPADDRESS_CHECK, device_info, TestProgressEventArgs.TestStatus.Pass, Etime));
                }
                return DialogResult.Yes;
            }
            catch (Exception ex)
            {
                // Any exception not handled above, from WMI, a cast or a null array, fails the
                // test with a generic message.
                Log.e("[WiFiDevice/IPAddressForm] IPAddressCheck()", ex);
                if (testProgressEvent != null)
                {
                    Etime.m_EndTime = DateTime.Now;
                    testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sIPADDRESS_CHECK, 100, sIPADDRESS_CHECK, "Some Exception Occur", TestProgressEventArgs.TestStatus.Failed, Etime));
                }
                return DialogResult.No;
            }
        }
        /// <summary>
        /// Get current wireless network interface ID
        /// </summary> 
        private string GetInterfaceID(NetworkInterfaceType conType)
        {
            // Returns the Id of the first adapter of the given type that is Up and whose
            // Description occurs inside sCurrentDeviceName. For example, Description "Adapter X"
            // matches device name "Adapter X #2". No match or an exception gives an empty string.
            try
            {
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface n in adapters)
                {
                    if (n == null) break;
                    if (n.NetworkInterfaceType == conType && n.OperationalStatus == OperationalStatus.Up && sCurrentDeviceName.Contains(n.Description))
                        return n.Id;
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                Log.e("[WiFiDevice/IPAddressForm] GetInterfaceID()", ex);
                return string.Empty;
            }
        }
        /// <summary>
        /// Check the IP address isn't {0.0.0.0} or {169.254.?.?}
        /// </summary>
        private bool IPAddressCompare(string ipaddress)
        {
            if (ipaddress.Equals("{0.0.0.0}"))
                return false;
            if (ipaddress.Contains("{169.254."))
                return false;
            return true;
        }
        /// <summary>
        /// allow user cancel the process.
        /// </summary>
        public void CancelProcess()
        {
            // Stamps the end time and sets Abort as the form's dialog result; no progress event is
            // sent.
            Etime.m_EndTime = DateTime.Now;
            Log.d("[WiFiDevice/IPAddressForm] CancelProcess()");
            DialogResult = DialogResult.Abort;
        }

        private void OKBtn_Click(object sender, EventArgs e)
        {
            Log.d("[WiFiDevice/IPAddressForm] OKBtn_Click()");
            // Runs after the button has applied its own OK result, so the stored dResult replaces
            // OK before the form closes.
            this.DialogResult = this.dResult;
            this.Close();
        }
    }
}
