/*
 * Runs a network ping check for one device inside a form that hides itself as soon as it is shown
 * and reports progress and a pass or fail verdict through a progress event callback. The target
 * comes from the DefaultPingAddress app setting, or, when that setting is empty, from the gateway
 * of the Ethernet adapter whose description appears in the device name. Five pings are sent on a
 * worker thread while the UI thread blocks on a shared AutoResetEvent, which the worker or
 * CancelProcess signals. The pingSuccess field is both the reply tally and, at -1, a cancel flag
 * that is checked before every report.
 */
using ADCommonType;
using DiagnosticEvent;
using LogDebug;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace EthernetDevice
{
    public partial class PingForm : Form
    {
        public const string sCancel = "Cancelled by user";
        private TestProgressEventHandler testProgressEvent;
        private string sType;
        private string sCurrentDeviceName;
        private string sPING_TEST;
        /// <summary>
        /// Shared by the blocked UI thread (WaitOne), the worker and CancelProcess (Set), and
        /// FormClosed (Close, then null), so any code that signals it must allow for it being
        /// disposed or null.
        /// </summary>
        private AutoResetEvent PingAwaitEvnet = new AutoResetEvent(false);
        public ExecutionTime Etime;
        /// <summary>
        /// Counts successful replies in the current run; -1 marks a cancel, and PingTest only
        /// resets it to 0 while it is not -1, so a cancelled form stays cancelled and sends no
        /// further reports.
        /// </summary>
        private int pingSuccess;

        public PingForm(TestProgressEventHandler m_TestProgressEvent, string m_Type, string CurrentDeviceName, string PING_TEST, ExecutionTime executiontime)
        {
            Etime = executiontime;
            InitializeComponent();
            // Turns off the WinForms cross-thread check so that handlers run from the worker
            // thread can touch controls without raising InvalidOperationException.
            CheckForIllegalCrossThreadCalls = false;
            // Removing the handler before adding it keeps it attached exactly once.
            FormClosed -= PingForm_FormClosed;
            FormClosed += PingForm_FormClosed;

            if (testProgressEvent == null)
                testProgressEvent = m_TestProgressEvent;
            sType = m_Type;
            sCurrentDeviceName = CurrentDeviceName;
            sPING_TEST = PING_TEST;

            // Starting minimized, followed by Hide in the Shown handler, keeps the form from
            // appearing; its DialogResult carries the outcome.
            this.WindowState = FormWindowState.Minimized;
        }

        private void PingForm_Shown(object sender, EventArgs e)
        {
            this.Hide();
            // PingTest blocks the UI thread until the worker or CancelProcess signals the event,
            // which takes up to five 5-second timeouts plus any gateway retries. On a dialog,
            // assigning the result then closes the form.
            DialogResult = PingTest();
        }

        private void PingForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The worker copies the field to a local and catches ObjectDisposedException, so a
            // late Set after this point is harmless.
            PingAwaitEvnet.Close();
            PingAwaitEvnet = null;
        }

        DialogResult PingTest()
        {
            try
            {
                if (testProgressEvent != null && pingSuccess > -1)
                {
                    testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 5, sPING_TEST, string.Empty, TestProgressEventArgs.TestStatus.Testing));
                }
                // Resets the tally for a new run, but never clears a cancel marker of -1.
                if (pingSuccess > -1)
                    pingSuccess = 0;//success time
                string pingAddress = string.Empty;
                string LogMessage = string.Empty;
                // The loop performs at most four queries and three 3-second sleeps: the counter
                // goes 3, 2, 1, 0, then -1 and breaks. If the setting key is absent, the Equals
                // call above throws, and the outer catch reports a failure.
                int maxTimesOfRetryGetPingAddressFromGWIP = 3;
                if (ConfigurationManager.AppSettings["DefaultPingAddress"].Equals(string.Empty))
                {
                    // Retries while no address was found or the gateway is the unspecified IPv4 or
                    // IPv6 address.
                    while (pingAddress == string.Empty || pingAddress.Equals("0.0.0.0") || pingAddress.Equals("::0"))
                    {
                        pingAddress = QueryGatewayAddress(GetInterfaceID(NetworkInterfaceType.Ethernet));
                        maxTimesOfRetryGetPingAddressFromGWIP--;
                        if (maxTimesOfRetryGetPingAddressFromGWIP < 0)
                            break;
                        Thread.Sleep(3000);
                    }
                }
                else
                {
                    pingAddress = ConfigurationManager.AppSettings["DefaultPingAddress"];
                }

                // An empty address after the retries means no adapter matched or no gateway could
                // be read.
                if (pingAddress == string.Empty)
                {
                    Log.d("[EthernetDevice/PingForm] PingTest(): Can not find the gateway address. Return Fail.");
                    if (testProgressEvent != null && pingSuccess > -1)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, "Can not find the gateway address", TestProgressEventArgs.TestStatus.Failed, Etime));
                    }
                    return DialogResult.No;
                }
                else
                {
                    // The unspecified address can still remain here once the retry budget runs
                    // out.
                    if (pingAddress.Equals("0.0.0.0") || pingAddress.Equals("::0"))
                    {
                        Log.d("[EthernetDevice/PingForm] PingTest(): The gateway address can not be " + pingAddress + ". Return Fail.");
                        if (testProgressEvent != null && pingSuccess > -1)
                        {
                            Etime.m_EndTime = DateTime.Now;
                            testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, "The gateway address can not be " + pingAddress, TestProgressEventArgs.TestStatus.Failed, Etime));
                        }
                        return DialogResult.No;
                    }
                }

                Log.d("[EthernetDevice/PingForm] PingTest(): " + "Ping IPAddress: " + pingAddress);

                Ping ping = new Ping();
                PingOptions options = new PingOptions();
                options.DontFragment = true;
                // A 32-byte ASCII payload is sent with DontFragment set, so each echo must fit
                // unfragmented.
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                DialogResult result = DialogResult.None;

                // The result is captured by the lambda, and the UI thread reads it only after
                // WaitOne returns.
                Thread th = new Thread(() =>
                {
                    IPAddress address;
                    // This is true whenever the text parses as an IP address of either family.
                    // Otherwise the string overload is used, which lets Ping resolve a host name.
                    bool IsIpv6Addr = IPAddress.TryParse(pingAddress, out address);

                    // Five attempts, each with a 5000 ms timeout; a cancel stops the loop before
                    // the next send.
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            if (pingSuccess == -1)
                                break;

                            Log.d($"[EthernetDevice/PingForm] PingTest(): {i} ping.Send {pingAddress}");
                            PingReply reply;
                            if (IsIpv6Addr)
                            {
                                reply = ping.Send(address, 5000, buffer, options);
                            }
                            else
                            {
                                reply = ping.Send(pingAddress, 5000, buffer, options);
                            }
                            if (testProgressEvent != null && pingSuccess > -1)
                            {
                                // Progress advances 20, 40, 60, 80, 100 after each attempt,
                                // whatever its outcome.
                                testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, (i + 1) * 20, sPING_TEST, string.Empty, TestProgressEventArgs.TestStatus.Testing));
                            }

                            if (reply.Status == IPStatus.Success)
                            {
                                Log.d($"[EthernetDevice/PingForm] PingTest(): Reply from {reply.Address}: bytes={reply.Buffer.Length} time={reply.RoundtripTime}ms TTL={(reply.Options == null ? "Null" : reply.Options.Ttl.ToString())}");
                                LogMessage += $"Reply from {reply.Address}: bytes={reply.Buffer.Length} time={reply.RoundtripTime}ms TTL={(reply.Options == null ? "Null" : reply.Options.Ttl.ToString())}\n";
                                pingSuccess++;
                            }
                            else
                            {
                                Log.d("[EthernetDevice/PingForm] PingTest(): Reply Timed Out");
                                LogMessage += $"{pingAddress} Reply Timed Out\n";
                            }
                        }
                        catch (Exception e) 
                        {
                            // Any exception from a send, such as a name that fails to resolve, is
                            // logged under this message and counts as a miss.
                            LogMessage += $"{pingAddress} Address Format Fail\n";
                            Log.e("[EthernetDevice/PingForm] PingTest", e);
                        }
                    }

                    // After a cancel, no final report is sent and the result stays None, which
                    // becomes Abort below.
                    if (pingSuccess > -1)
                    {
                        Log.d($"[EthernetDevice/PingForm] PingTest(): Reslut of Ping Check: {pingSuccess} success.");
                        if (testProgressEvent != null)
                        {
                            // Grading: 3 to 5 replies pass; 1 or 2 replies pass with a WARNING
                            // prefix (for example, 2 of 5 gives a warned Pass and Yes); 0 replies
                            // fail with No.
                            if (pingSuccess > 2)
                            {
                                Etime.m_EndTime = DateTime.Now;
                                testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, LogMessage, TestProgressEventArgs.TestStatus.Pass, Etime));
                            }
                            else if (pingSuccess > 0)
                            {
                                Etime.m_EndTime = DateTime.Now;
                                testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, "WARNING: \n" + LogMessage, TestProgressEventArgs.TestStatus.Pass, Etime));
                            }
                            else
                            {
                                Etime.m_EndTime = DateTime.Now;
                                testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, LogMessage, TestProgressEventArgs.TestStatus.Failed, Etime));
                                result = DialogResult.No;
                            }
                        }
                        // With no handler attached, the result becomes Yes whatever the reply
                        // count.
                        if (result == DialogResult.None)
                            result = DialogResult.Yes;
                    }

                    if (result == DialogResult.None)
                        result = DialogResult.Abort;

                    // The field is read into a local once, because FormClosed may set it to null
                    // at any time.
                    AutoResetEvent awaitEvent = PingAwaitEvnet;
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
                th.Start();
                // A Set from CancelProcess releases this wait early, while the worker may still be
                // running; in that case the result is still None and Abort is returned.
                PingAwaitEvnet.WaitOne();
                return result == DialogResult.None ? DialogResult.Abort : result;
            }
            catch (Exception e)
            {
                // Catches failures outside the worker, such as configuration access, and reports
                // the exception text as a failure.
                Log.e("[EthernetDevice/PingForm] PingTest()", e);
                if (testProgressEvent != null && pingSuccess > -1)
                {
                    Etime.m_EndTime = DateTime.Now;
                    testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, e.ToString(), TestProgressEventArgs.TestStatus.Failed, Etime));
                }
                return DialogResult.No;
            }
        }

        /// <summary>
        /// Returns the Id of the first adapter of the given type that is up and whose Description
        /// is a substring of the current device name. It returns an empty string when none matches
        /// or on any exception, and a null entry stops the scan.
        /// </summary>
        string GetInterfaceID(NetworkInterfaceType conType)
        {
            try
            {
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in adapters)
                {
                    if (adapter == null)
                        break;

                    if (adapter.NetworkInterfaceType == conType && adapter.OperationalStatus == OperationalStatus.Up &&
                        sCurrentDeviceName.Contains(adapter.Description))
                    {
                        string id = adapter.Id;
                        return id;
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                Log.e("[EthernetDevice/PingForm] GetInterfaceID()", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds the adapter by Id, logs each of its gateways, and returns the one with the
        /// shortest text form. An adapter with no gateways makes FirstOrDefault return null, the
        /// Address access then throws, and the catch turns this into an empty string, as does a
        /// missing Id.
        /// </summary>
        string QueryGatewayAddress(string id)
        {
            try
            {
                Log.d("[EthernetDevice/PingForm] QueryGatewayAddress(): Try to query the gateway address with interface id " + id);
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in adapters)
                {
                    if (adapter == null)
                        break;

                    if (adapter.Id == id)
                    {
                        foreach (GatewayIPAddressInformation gateway in adapter.GetIPProperties().GatewayAddresses)
                        {
                            Log.d("[EthernetDevice/PingForm] QueryGatewayAddress(): " + gateway.Address.ToString());
                        }
                        // OrderBy is stable, so gateways whose text is equally long keep the
                        // adapter's own order.
                        return adapter.GetIPProperties().GatewayAddresses.OrderBy(x => x.Address.ToString().Length).ToList().FirstOrDefault().Address.ToString();
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                Log.e("[EthernetDevice/PingForm] QueryGatewayAddress()", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Setting -1 suppresses every later report and ends the worker loop before its next send,
        /// and Set releases the waiting PingTest. This must run before FormClosed nulls the event,
        /// since Set is called on the field directly.
        /// </summary>
        public void CancelProcess()
        {
            Etime.m_EndTime = DateTime.Now;
            Log.d("[EthernetDevice/PingForm] CancelProcess()");
            pingSuccess = -1;
            PingAwaitEvnet.Set();
            DialogResult = DialogResult.Abort;
        }
    }
}
