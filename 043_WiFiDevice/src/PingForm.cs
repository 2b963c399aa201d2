/*
 * Pings a gateway or a configured address as a hidden test step and reports progress and the
 * outcome through a callback. When the form is shown, PingTest picks the target: either the
 * DefaultPingAddress app setting or the gateway of the wireless adapter found through
 * GetInterfaceID and QueryGatewayAddress. It then starts a worker thread that sends five echo
 * requests while the UI thread blocks on PingAwaitEvnet. The worker counts replies in pingSuccess,
 * sends the final event, stores the result and signals the event. CancelProcess sets pingSuccess
 * to -1 and signals the same event, which stops further sends and silences later reports.
 * FormClosed closes the event.
 */
using LogDebug;
using System;
using System.Configuration;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Linq;

namespace WiFiDevice
{
    public partial class PingForm : Form
    {
        public const string sCancel = "Cancelled by user";
        private DiagnosticEvent.TestProgressEventHandler testProgressEvent;
        /// <summary>
        /// sType, sCurrentDeviceName and sPING_TEST go unchanged into each progress event.
        /// sCurrentDeviceName also picks the adapter in GetInterfaceID.
        /// </summary>
        private string sType;
        private string sCurrentDeviceName;
        private string sPING_TEST;
        public ADCommonType.ExecutionTime Etime;
        /// <summary>
        /// Shared by the UI thread, the worker and CancelProcess. The value -1 means cancelled;
        /// otherwise it counts successful replies, from 0 to 5. Every report and the final result
        /// mapping check it for -1.
        /// </summary>
        private int pingSuccess;
        /// <summary>
        /// Signalled by the worker when it finishes or by CancelProcess. As an auto-reset event,
        /// one signal releases one WaitOne, and a signal given before PingTest waits stays set
        /// until that wait.
        /// </summary>
        private AutoResetEvent PingAwaitEvnet = new AutoResetEvent(false);
        public PingForm(DiagnosticEvent.TestProgressEventHandler m_TestProgressEvent, string m_Type, string CurrentDeviceName, string PING_TEST, ADCommonType.ExecutionTime executiontime)
        {
            Etime = executiontime;
            InitializeComponent();
            CheckForIllegalCrossThreadCalls = false;
            // Removing the handler before adding it attaches the close handler only once.
            this.FormClosed -= new FormClosedEventHandler(this.PingForm_FormClosed);
            this.FormClosed += new FormClosedEventHandler(this.PingForm_FormClosed);
            if (testProgressEvent == null)
            {
                testProgressEvent = m_TestProgressEvent;
            }
            sType = m_Type;
            sCurrentDeviceName = CurrentDeviceName;
            sPING_TEST = PING_TEST;
            WindowState = FormWindowState.Minimized;
        }

        private void PingForm_Shown(object sender, EventArgs e)
        {
            // Hide the pop-up form.
            Hide();
            // Ping the default gateway.
            DialogResult pingResult = PingTest();
            // None means the worker never stored a result, as when a cancel releases the wait
            // first, so it is turned into Abort.
            this.DialogResult = pingResult == DialogResult.None ? DialogResult.Abort : pingResult;
        }
        private void PingForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The event is closed and the field nulled. The worker copies the field into a local
            // and ignores ObjectDisposedException, so a late Set after closing does nothing.
            PingAwaitEvnet.Close();
            PingAwaitEvnet = null;
        }
        /// <summary>
        /// Default Gateway Ping Test
        /// </summary>
        private DialogResult PingTest()
        {
            try
            {
                // The start is reported at 5 percent. Like every later report, it is skipped once
                // pingSuccess is -1.
                if (testProgressEvent != null && pingSuccess > -1)
                    testProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 5, sPING_TEST, string.Empty, DiagnosticEvent.TestProgressEventArgs.TestStatus.Testing));

                // A -1 from a CancelProcess that came before the test started is kept.
                if (pingSuccess > -1)
                    pingSuccess = 0;

                string pingAddress = string.Empty;
                string LogMessage = string.Empty;

                Ping ping = null;
                PingOptions options = null;
                byte[] buffer = null;
                DialogResult result = DialogResult.None;

                // With trytimes at 3, the loop queries up to four times and sleeps 3 seconds after
                // each of the first three misses: 3 to 2, 2 to 1, 1 to 0, then 0 to -1 breaks
                // right after the fourth query.
                int trytimes = 3;

                // An empty setting means the gateway is pinged. A missing key makes the indexer
                // return null, so Equals throws and the outer catch fails the test.
                if (ConfigurationManager.AppSettings["DefaultPingAddress"].Equals(String.Empty))
                {
                    while (pingAddress == string.Empty || pingAddress.Equals("0.0.0.0") || pingAddress.Equals("::0"))
                    {
                        // Always looks up the Wireless80211 adapter. An unmatched adapter or a
                        // missing gateway yields an empty string, so the loop retries.
                        pingAddress = QueryGatewayAddress(GetInterfaceID(NetworkInterfaceType.Wireless80211));
                        trytimes--;
                        if (trytimes < 0)
                            break;
                        Thread.Sleep(3000);
                    };
                }
                else
                {
                    pingAddress = ConfigurationManager.AppSettings["DefaultPingAddress"];
                }


                // After the retries the address may still be empty or an all-zero gateway; both
                // cases fail with No before any ping is sent.
                if (pingAddress == string.Empty)
                {
                    LogDebug.Log.d("[WiFiDevice/PingForm] PingTest(): Can not find the gateway address. Return Fail.");
                    if (testProgressEvent != null && pingSuccess > -1)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        testProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, "Can not find the gateway address", DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed, Etime));
                    }
                    return DialogResult.No;
                }
                if (pingAddress.Equals("0.0.0.0") || pingAddress.Equals("::0"))
                {
                    LogDebug.Log.d("[WiFiDevice/PingForm] PingTest(): The gateway address can not be " + pingAddress + ". Return Fail.");
                    if (testProgressEvent != null && pingSuccess > -1)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        testProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, "The gateway address can not be " + pingAddress, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed, Etime));
                    }
                    return DialogResult.No;
                }
                LogDebug.Log.d("[WiFiDevice/PingForm] PingTest(): Ping IPAddress: " + pingAddress);
                ping = new Ping();
                options = new PingOptions();
                // Use the default Ttl value which is 128, 
                // but change the fragmentation behavior.
                options.DontFragment = true;
                // The 32-character text becomes a 32-byte ASCII payload, the same for every
                // request.
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                buffer = Encoding.ASCII.GetBytes(data);
                result = DialogResult.None;

                // The pings run on a worker thread while the UI thread waits on PingAwaitEvnet.
                // The lambda captures result, and PingTest reads it after the wait returns.
                Thread ping_tread = new Thread(() =>
                {
                    System.Net.IPAddress ipaddress;
                    // A literal address uses the IPAddress overload; any other string is sent as a
                    // host name.
                    bool isIP = System.Net.IPAddress.TryParse(pingAddress, out ipaddress);
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            // Cancellation is checked before each send, so a cancel lets the
                            // current send finish and skips the remaining ones.
                            if (pingSuccess == -1)
                                break;
                            LogDebug.Log.d(string.Format("[WiFiDevice/PingForm] PingTest(): {0} ping.Send {1}", i, pingAddress));
                            PingReply reply;
                            if (isIP)
                            {
                                // Each request waits up to 5000 ms for a reply.
                                reply = ping.Send(ipaddress, 5000, buffer, options);
                            }
                            else
                            {
                                reply = ping.Send(pingAddress, 5000, buffer, options);
                            }
                            // Progress after attempt i is (i + 1) * 20, giving 20, 40, 60, 80 and
                            // 100 over five attempts.
                            if (testProgressEvent != null && pingSuccess > -1)
                                testProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, ((i + 1) * 20), sPING_TEST, string.Empty, DiagnosticEvent.TestProgressEventArgs.TestStatus.Testing));
                            // Every status other than Success, whatever it is, is recorded as
                            // Reply Timed Out.
                            if (reply.Status == IPStatus.Success)
                            {
                                LogDebug.Log.d(string.Format("[WiFiDevice/PingForm] PingTest(): Reply from {0}: bytes={1} time={2}ms TTL={3}", reply.Address, reply.Buffer.Length, reply.RoundtripTime, reply.Options == null ? "Null" : reply.Options.Ttl.ToString()));
                                LogMessage += string.Format("Reply from {0}: bytes={1} time={2}ms TTL={3}\n", reply.Address, reply.Buffer.Length, reply.RoundtripTime, reply.Options == null ? "Null" : reply.Options.Ttl.ToString());
                                pingSuccess++;
                            }
                            else
                            {
                                LogDebug.Log.d(string.Format("[WiFiDevice/PingForm] PingTest(): Reply Timed Out"));
                                LogMessage += string.Format("{0} Reply Timed Out\n", pingAddress);
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception from one send, such as an unresolvable name, is
                            // recorded, and the loop goes on to the next attempt.
                            LogMessage += string.Format("{0} Address Format Fail\n", pingAddress);
                            LogDebug.Log.e("[WiFiDevice/PingForm] PingTest", ex);
                        }
                    }
                    if (pingSuccess > -1)
                    {
                        LogDebug.Log.d(string.Format("[WiFiDevice/PingForm] PingTest(): Reslut of Ping Check: {0} success.", pingSuccess));
                        if (testProgressEvent != null)
                        {
                            // Out of five attempts, three or more replies pass. One or two
                            // replies, for example 2, pass with a WARNING prefix. Zero replies
                            // fail and set No.
                            if (pingSuccess > 2)
                            {
                                Etime.m_EndTime = DateTime.Now;
                                testProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, LogMessage.ToString(), DiagnosticEvent.TestProgressEventArgs.TestStatus.Pass, Etime));
                            }
                            else if (pingSuccess > 0)
                            {
                                Etime.m_EndTime = DateTime.Now;
                                testProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, "WARNING: \n" + LogMessage.ToString(), DiagnosticEvent.TestProgressEventArgs.TestStatus.Pass, Etime));
                            }
                            else
                            {
                                Etime.m_EndTime = DateTime.Now;
                                testProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, LogMessage.ToString(), DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed, Etime));
                                result = DialogResult.No;
                            }
                        }
                        // With no callback, the count is not judged, and a run that was not
                        // cancelled returns Yes.
                        if (result == DialogResult.None)
                            result = DialogResult.Yes;
                    }
                    // Only a cancelled run still holds None here, and it becomes Abort.
                    if (result == DialogResult.None)
                        result = DialogResult.Abort;
                    // Reading the field once means the worker never touches it after
                    // PingForm_FormClosed sets it to null, and a Set on an already closed event is
                    // ignored.
                    AutoResetEvent awaitEvent = this.PingAwaitEvnet;
                    if (awaitEvent != null)
                    {
                        try
                        {
                            awaitEvent.Set();
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    }
                });
                ping_tread.Start();
                // Blocks the UI thread until the worker or CancelProcess signals. After a cancel
                // this can return before the worker ends, while result is still None.
                PingAwaitEvnet.WaitOne();
                return result;
            }
            catch (Exception ex)
            {
                // Exceptions raised before the thread starts, such as from the configuration
                // lookup, fail the test with the exception text as the message.
                LogDebug.Log.e("[WiFiDevice/PingForm] PingTest()", ex);
                if (testProgressEvent != null && pingSuccess > -1)
                {
                    Etime.m_EndTime = DateTime.Now;
                    testProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, ex.ToString(), DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed, Etime));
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
            // Description occurs inside sCurrentDeviceName. No match or an exception gives an
            // empty string.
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
                LogDebug.Log.e("[WiFiDevice/PingForm] GetInterfaceID()", ex);
                return string.Empty;
            }
        }
        private string QueryGatewayAddress(string id)
        {
            try
            {
                LogDebug.Log.d("[WiFiDevice/PingForm] QueryGatewayAddress(): Try to query the gateway address with interface id " + id);
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface n in adapters)
                {
                    if (n == null) break;
                    if (n.Id == id)
                    {
                        foreach (var address in n.GetIPProperties().GatewayAddresses)
                        {
                            LogDebug.Log.d("[WiFiDevice/PingForm] QueryGatewayAddress(): " + address.Address);
                        }
                        // With no gateways, FirstOrDefault gives null and .Address throws. The
                        // catch then returns an empty string, so PingTest retries.
                        return n.GetIPProperties().GatewayAddresses.OrderBy(x => x.Address.ToString().Length).ToList().FirstOrDefault().Address.ToString();
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[WiFiDevice/PingForm] QueryGatewayAddress()", ex);
                return string.Empty;
            }
        }
        /// <summary>
        /// allow user cancel the process.
        /// </summary>
        public void CancelProcess()
        {
            // Stamps the end time, flags cancellation for the worker and every report, releases
            // PingTest's wait and sets Abort as the dialog result.
            Etime.m_EndTime = DateTime.Now;
            LogDebug.Log.d("[WiFiDevice/PingForm] CancelProcess()");
            pingSuccess = -1;
            PingAwaitEvnet.Set();
            DialogResult = DialogResult.Abort;
        }
    }
}
