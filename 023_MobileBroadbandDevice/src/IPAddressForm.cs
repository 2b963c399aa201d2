/*
 * Runs a one-shot IP address check on the activated mobile broadband connection, inside a form
 * that hides itself as soon as it is shown. Get3GInterfaceID finds the interface ID of the first
 * activated connection, and IPAddressCheck looks up the matching adapter through WMI.
 * IPAddressCheck then rejects unassigned or link-local IPv4 addresses with IPAddressCompare and
 * builds a readable summary of the MAC address, addresses, gateways, DNS and DHCP. Results go out
 * through the progress handler as Testing, then Pass or Failed, and the form's DialogResult
 * becomes Yes or No; CancelProcess sets Abort instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ADCommonType;

using System.Management;
using DiagnosticEvent;
using LogDebug;

namespace MobileBroadbandDevice
{
    public class IPAddressForm : Form
    {
        private TestProgressEventHandler testProgressEvent;
        private String sType;
        private String sCurrentDeviceName;
        private String sIPADDRESS_CHECK;
        private DialogResult dResult;

        public ExecutionTime Etime;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnItem;
        private System.Windows.Forms.ColumnHeader columnValue;
        private System.Windows.Forms.Button OKBtn;

        /// <summary>
        /// Takes the progress handler, the test type, the device name, the item name used for both
        /// name fields of every report, and the timing record that receives the end time.
        /// </summary>
        public IPAddressForm(TestProgressEventHandler m_TestProgressEvent, String m_Type, String CurrentDeviceName, String IPADDRESS_CHECK, ExecutionTime executiontime)
        {
            this.Etime = executiontime;
            InitializeComponent();
            Control.CheckForIllegalCrossThreadCalls = false;
            // Removing the handler before adding it keeps Shown from being handled twice.
            this.Shown -= new EventHandler(IPAddressForm_Shown);
            this.Shown += new EventHandler(IPAddressForm_Shown);
            if (testProgressEvent == null)
            {
                testProgressEvent = m_TestProgressEvent;
            }
            this.sType = m_Type;
            this.sCurrentDeviceName = CurrentDeviceName;
            this.sIPADDRESS_CHECK = IPADDRESS_CHECK;
            this.OKBtn.Enabled = true;

            // The form starts minimized and the Shown handler hides it at once, so it serves only
            // as a host for the check.
            WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Runs the whole check once the form is shown. Setting DialogResult before Close lets a
        /// ShowDialog caller receive Yes or No.
        /// </summary>
        private void IPAddressForm_Shown(object sender, EventArgs e)
        {
            this.Hide();
            DialogResult = IPAddressCheck();
            this.Close();
        }

        /// <summary>
        /// Returns Yes only when nothing throws and every IPv4 address of every matched adapter is
        /// accepted. It returns No when no adapter matches, when an IPv4 address is rejected, or
        /// when an exception is thrown. sLog collects the readable summary that becomes the text of
        /// the Pass report.
        /// </summary>
        private DialogResult IPAddressCheck()
        {
            try
            {
                if (testProgressEvent!=null)
                {
                    // This first report, at 1% with Testing status and empty log text, marks the
                    // check as started.
                    testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sIPADDRESS_CHECK,
                    1 ,sIPADDRESS_CHECK, String.Empty, TestProgressEventArgs.TestStatus.Testing));
                }

                string CurrentInterfaceID = string.Empty;
                string sLog = string.Empty;

                // Comes back as an empty string when no connection is activated or the MBN query
                // throws.
                CurrentInterfaceID = Get3GInterfaceID();

                // The interface ID is matched against SettingID, so only the adapter that belongs
                // to that connection is inspected.
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher(
                    @"root\CIMV2",
                    String.Format("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE SettingID = '{0}'", CurrentInterfaceID));

                ManagementObjectCollection Collection = Searcher.Get();

                // When no adapter matches, the check ends with a Failed report and returns No.
                if (Collection.Count == 0)
                {
                    LogDebug.Log.d("[MobileBroadbandDevice/IPAddressForm] IPAddressCheck(): Can not find network device. Return False.");
                    if (testProgressEvent != null)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sIPADDRESS_CHECK,
                        100, sIPADDRESS_CHECK, "Can not find network device.", TestProgressEventArgs.TestStatus.Failed, Etime));
                    }
                    return DialogResult.No;
                }

                foreach (ManagementObject adapter in Collection)
                {
                    // If IPAddress is null, the foreach below throws and the outer catch reports a
                    // failure. A null DefaultIPGateway is caught by the inner try and only logged.
                    String[] ipAddresses = (String[])adapter["IPAddress"];
                    String[] gateways = (String[])adapter["DefaultIPGateway"];

                    if (adapter["Description"] != null)
                    {
                        LogDebug.Log.d("[MobileBroadbandDevice/IPAddressForm] IPAddressCheck(): Description:    " + adapter["Description"].ToString());
                    }
                    if (adapter["SettingID"] != null)
                    {
                        LogDebug.Log.d("[MobileBroadbandDevice/IPAddressForm] IPAddressCheck(): InterfaceID:    " + adapter["SettingID"].ToString());
                    }
                    if (adapter["MACAddress"] != null)
                    {
                        LogDebug.Log.d("[MobileBroadbandDevice/IPAddressForm] IPAddressCheck(): MACAddress:     " + adapter["MACAddress"].ToString());
                    }
                    if (adapter["DNSDomain"] != null)
                    {
                        LogDebug.Log.d("[MobileBroadbandDevice/IPAddressForm] IPAddressCheck(): DNSDomain:      " + adapter["DNSDomain"].ToString());
                    }

                    /* Set log:MACaddress */
                    if (adapter["MACAddress"] != null)
                    {
                        sLog += string.Format("MAC Address: {0}\n\n", adapter["MACAddress"].ToString());
                    }

                    foreach (string ipAddress in ipAddresses)
                    {
                        LogDebug.Log.d("[MobileBroadbandDevice/IPAddressForm] IPAddressCheck(): IPAddress:      " + ipAddress);

                        /* Set log:IP-address */
                        if (ipAddress.Length < 16)
                        {
                            sLog += string.Format("IPv4 Address: {0}\n\n", ipAddress);
                            // The braces let IPAddressCompare anchor its prefix test. The first
                            // rejected IPv4 address stops the whole check with No.
                            if (!(IPAddressCompare(String.Format("{{{0}}}", ipAddress))))
                            {
                                LogDebug.Log.d("[MobileBroadbandDevice/IPAddressForm] IPAddressCheck(): IP address compare fail. Return False.");
                                if (testProgressEvent != null)
                                {
                                    Etime.m_EndTime = DateTime.Now;
                                    testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sIPADDRESS_CHECK,
                                    100 , sIPADDRESS_CHECK, "IP address compare fail.", TestProgressEventArgs.TestStatus.Failed, Etime));
                                }
                                return DialogResult.No;
                            }
                        }
                        else
                        {
                            sLog += string.Format("IPv6 Address: {0}\n\n", ipAddress);
                        }
                    }

                    // Gateways are for information only, so a failure while listing them leaves
                    // the result unchanged.
                    try
                    {
                        foreach (string gateway in gateways)
                        {
                            LogDebug.Log.d("[MobileBroadbandDevice/IPAddressForm] IPAddressCheck(): GatewayAddress: " + gateway);
                            /* Set log:GatewayAddress */
                            if (gateway.Length < 16)
                            {
                                sLog += string.Format("IPv4 default Gateway: {0}\n\n", gateway);
                            }
                            else
                            {
                                sLog += string.Format("IPv6 default Gateway: {0}\n\n", gateway);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e("[MobileBroadbandDevice/IPAddressForm] IPAddressCheck() GatewayAddress", ex);
                    }

                    /* Set log:DNSDomain */
                    if (adapter["DNSDomain"] != null)
                    {
                        sLog += string.Format("Connection-specific DNS Suffix: {0}\n\n", adapter["DNSDomain"].ToString());
                    }

                    /* Set log:DNSServerSearchOrder */
                    if (adapter["DNSServerSearchOrder"] != null)
                    {
                        string[] dnss = (string[])adapter["DNSServerSearchOrder"];
                        int i = 0;
                        foreach (string dns in dnss)
                        {
                            // The first DNS server gets the label, and each later one is indented
                            // under it on its own line.
                            if (i == 0)
                            {
                                sLog += string.Format("DNS server: {0}\n", dns);
                            }
                            else
                            {
                                sLog += string.Format("                         {0}\n", dns);
                            }
                            i++;
                        }
                    }

                    if (adapter["DHCPEnabled"] != null)
                    {
                        LogDebug.Log.d("[MobileBroadbandDevice/IPAddressForm] IPAddressCheck(): DHCPEnabled:    " + adapter["DHCPEnabled"].ToString());
                        sLog += string.Format("\nDHCP enabled: {0}\n\n", adapter["DHCPEnabled"].ToString());

                        // The boxed bool converts to the text True or False. Anything other than
                        // True only adds a warning to the log and does not fail the check.
                        if (!adapter["DHCPEnabled"].ToString().Equals("True"))
                        {
                            sLog += string.Format("WARNING: The DHCP mode is disabled");
                        }
                    }
                }

                LogDebug.Log.d("[MobileBroadbandDevice/IPAddressForm] IPAddressCheck(): Return True");
                // Reaching this point means every matched adapter passed, so the collected sLog is
                // sent as the Pass text.
                if (testProgressEvent != null)
                {
                    Etime.m_EndTime = DateTime.Now;
                    testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sIPADDRESS_CHECK,
                    100 , sIPADDRESS_CHECK, sLog, TestProgressEventArgs.TestStatus.Pass, Etime));
                }
                return DialogResult.Yes;
            }
            catch (Exception ex)
            {
                // Any exception, COM and WMI errors included, gives a Failed report with a generic
                // message and returns No. Etime gets its end time, but this report is built
                // without Etime.
                LogDebug.Log.e("[MobileBroadbandDevice/IPAddressForm] IPAddressCheck()", ex);
                if (testProgressEvent != null)
                {
                    Etime.m_EndTime = DateTime.Now;
                    testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sIPADDRESS_CHECK,
                    100 , sIPADDRESS_CHECK, "Some Exception Occur", TestProgressEventArgs.TestStatus.Failed));
                }
                return DialogResult.No;
            }
        }


        /// <summary>
        /// Returns the InterfaceID of the first connection in GetConnections order whose state is
        /// activated. It returns an empty string when no connection is activated or when the call
        /// throws.
        /// </summary>
        private String Get3GInterfaceID()
        {
            try
            {
                MbnApi.MBN_ACTIVATION_STATE activationState = 0;
                string strActivationState = string.Empty;
                string strProviderID = string.Empty;

                MbnApi.IMbnInterfaceManager intMgr = (MbnApi.IMbnInterfaceManager)new MbnApi.MbnInterfaceManagerClass();
                MbnApi.IMbnConnectionManager conMgr = (MbnApi.IMbnConnectionManager)new MbnApi.MbnConnectionManagerClass();


                MbnApi.IMbnConnection[] conns = (MbnApi.IMbnConnection[])conMgr.GetConnections();
                foreach (MbnApi.IMbnConnection conn in conns)
                {
                    conn.GetConnectionState(out activationState, out strActivationState);
                    if (activationState == MbnApi.MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED)
                    {
                        return conn.InterfaceID;
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                // This HRESULT gets its own console message, and every other error prints the full
                // exception. Neither case is written to the debug log.
                if (e.Message.Contains("HRESULT: 0x80070426"))
                {
                    Console.WriteLine("There is no mobile network interface.");
                }
                else
                {
                    Console.WriteLine("Get3GInterfaceID() Exception: " + e.ToString());
                }
                return string.Empty;
            }
        }

        private bool IPAddressCompare(string ipaddress)
        {
            if (ipaddress.Equals(@"{0.0.0.0}"))
                return false;

            if (ipaddress.Contains(@"{169.254."))
                return false;
            
            return true;
        }


        /// <summary>
        /// Marks the check as aborted by setting DialogResult to Abort and records the end time; it
        /// sends no progress report.
        /// </summary>
        public void CancelProcess()
        {
            this.Etime.m_EndTime = DateTime.Now;
            LogDebug.Log.d("[MobileBroadbandDevice/IPAddressForm] CancelProcess()");
            DialogResult = DialogResult.Abort;
        }

        /// <summary>
        /// Closes the form with the result stored in dResult.
        /// </summary>
        private void OKBtn_Click(object sender, EventArgs e)
        {
            LogDebug.Log.d("[MobileBroadbandDevice/IPAddressForm] OKBtn_Click()");
            DialogResult = dResult;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnItem = new System.Windows.Forms.ColumnHeader();
            this.columnValue = new System.Windows.Forms.ColumnHeader();
            this.OKBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnItem,
            this.columnValue});
            this.listView1.Location = new System.Drawing.Point(13, 13);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(259, 208);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnItem
            // 
            this.columnItem.Text = "Item";
            this.columnItem.Width = 100;
            // 
            // columnValue
            // 
            this.columnValue.Text = "Value";
            this.columnValue.Width = 140;
            // 
            // OKBtn
            // 
            this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKBtn.Enabled = false;
            this.OKBtn.Location = new System.Drawing.Point(197, 227);
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.Size = new System.Drawing.Size(75, 23);
            this.OKBtn.TabIndex = 9;
            this.OKBtn.Text = "OK";
            this.OKBtn.UseVisualStyleBackColor = true;
            this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
            // 
            // IPAddressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.OKBtn);
            this.Controls.Add(this.listView1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPAddressForm";
            this.Text = "IP Address Form";
            this.ResumeLayout(false);

        }

        #endregion

    }
}
