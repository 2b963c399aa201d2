/*
 * Runs a ping-based connectivity test for a mobile broadband device from a form that is never
 * shown to the user. When the form is shown it hides itself and runs PingTest on the UI thread,
 * which finds a target address and starts a worker thread that pings it five times. The UI thread
 * blocks on PingAwaitEvnet until the worker, or CancelProcess called from another thread, sets it.
 * Progress and the final verdict go to the TestProgressEventHandler passed in. pingSuccess is
 * shared by all three threads: it counts replies, and -1 marks a cancel.
 */
using System;
using System.Net;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Threading;
using System.Configuration;

using DiagnosticEvent;
using LogDebug;
using ADCommonType;

namespace MobileBroadbandDevice
{
    public partial class PingForm : Form
    {
        public const string sCancel = "Cancelled by user";

        private TestProgressEventHandler testProgressEvent = null;
        /// <summary>
        /// The UI thread waits on this in PingTest. The worker thread sets it when it finishes and
        /// CancelProcess sets it to cancel. PingForm_FormClosed closes it and sets it to null, so
        /// code on other threads must re-read it and check for null.
        /// </summary>
        private AutoResetEvent PingAwaitEvnet = new AutoResetEvent(false);
        private string sType;
        private string sCurrentDeviceName;
        private string sPING_TEST;
        public ExecutionTime Etime;

        /// <summary>
        /// Holds the number of successful replies, 0 to 5. The value -1 means cancelled. Each
        /// report checks for a value above -1, so nothing is reported after CancelProcess.
        /// </summary>
        private int pingSuccess = 0;

        /// <summary>
        /// Only stores the handler, the labels passed into every TestProgressEventArgs, and the
        /// ExecutionTime whose m_EndTime is set just before each final report and on cancel.
        /// </summary>
        public PingForm(TestProgressEventHandler m_TestProgressEvent, string m_Type, string CurrentDeviceName, string PING_TEST, ExecutionTime executiontime)
        {
            Etime = executiontime;
            InitializeComponent();

            // Turns off the WinForms check for touching controls from another thread, because the
            // progress handler is called from the ping worker thread.
            Control.CheckForIllegalCrossThreadCalls = false;

            // Removing before adding keeps exactly one subscription of the close handler.
            this.FormClosed -= new FormClosedEventHandler(this.PingForm_FormClosed);
            this.FormClosed += new FormClosedEventHandler(this.PingForm_FormClosed);

            if (this.testProgressEvent == null)
            {
                this.testProgressEvent = m_TestProgressEvent;
            }

            this.sType = m_Type;
            this.sCurrentDeviceName = CurrentDeviceName;
            this.sPING_TEST = PING_TEST;

            // Starting minimized keeps the window out of sight until PingForm_Shown hides it. The
            // Shown event still fires and starts the test.
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// PingTest blocks here until the ping thread or a cancel releases it. The form then closes
        /// with its verdict: Yes, No or Abort.
        /// </summary>
        private void PingForm_Shown(object sender, EventArgs e)
        {
            this.Hide();
            this.DialogResult = PingTest();
        }

        /// <summary>
        /// After this the wait event is null. The worker thread and PingTest's WaitOne depend on
        /// reading the field at the moment they use it.
        /// </summary>
        private void PingForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.PingAwaitEvnet.Close();
            this.PingAwaitEvnet = null;
        }

        /// <summary>
        /// Picks a target address, runs the pings on a worker thread, and waits for that thread.
        /// Returns No when there is no usable address, no reply, or an error. Returns Yes when
        /// replies arrive, or whenever no handler is set. Returns Abort when cancelled.
        /// </summary>
        private DialogResult PingTest()
        {
            try
            {
                if (this.testProgressEvent != null)
                {
                    if (this.pingSuccess > -1)
                    {
                        this.testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 5, sPING_TEST, string.Empty, TestProgressEventArgs.TestStatus.Testing));
                    }
                }
                // From here pingSuccess counts successful replies; a -1 from a CancelProcess
                // that came before the test started is kept.
                if (this.pingSuccess > -1)
                {
                    this.pingSuccess = 0;
                }
                string pingAddress = string.Empty;
                string LogMessage = string.Empty;
                // With a count of 3, the loop can query up to four times with three 3000 ms sleeps
                // between queries, about 9 s in total. It stops early as soon as the address is
                // neither empty nor all-zero.
                int retryCount = 3;

                // The DefaultPingAddress setting must be present. An empty value selects the
                // gateway of the active mobile broadband interface; any other value is pinged
                // directly.
                if (ConfigurationManager.AppSettings["DefaultPingAddress"].Equals(string.Empty))
                {
                    while (pingAddress == string.Empty || pingAddress.Equals("0.0.0.0") || pingAddress.Equals("::0"))
                    {
                        pingAddress = QueryGatewayAddress(Get3GInterfaceID());

                        retryCount--;
                        if (retryCount < 0)
                        {
                            break;
                        }

                        Thread.Sleep(3000);
                    }
                }
                else
                {
                    pingAddress = ConfigurationManager.AppSettings["DefaultPingAddress"];
                }
                
                // Two kinds of bad address fail at once with No. The empty string means no
                // activated connection or no gateway was found. An all-zero address is the second
                // kind and is handled in the next branch.
                if (pingAddress == string.Empty)
                {
                    Log.d("[MobileBroadbandDevice/PingForm] PingTest(): Can not find the gateway address. Return Fail.");
                    if (this.testProgressEvent != null)
                    {
                        if (this.pingSuccess > -1)
                        {
                            Etime.m_EndTime = DateTime.Now;
                            this.testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, "Can not find the gateway address", TestProgressEventArgs.TestStatus.Failed,Etime));
                        }
                    }
                    return DialogResult.No;
                }
                else if (pingAddress.Equals("0.0.0.0") || pingAddress.Equals("::0"))
                {
                    Log.d("[MobileBroadbandDevice/PingForm] PingTest(): The gateway address can not be " + pingAddress + ". Return Fail.");
                    if (this.testProgressEvent != null)
                    {
                        if (this.pingSuccess > -1)
                        {
                            Etime.m_EndTime = DateTime.Now;
                            this.testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, "The gateway address can not be " + pingAddress, TestProgressEventArgs.TestStatus.Failed, Etime));
                        }
                    }
                    return DialogResult.No;
                }

                Log.d("[MobileBroadbandDevice/PingForm] PingTest(): Ping IPAddress: "+pingAddress);

                Ping ping = new Ping();
                PingOptions options = new PingOptions();
                // DontFragment and a 32-byte ASCII payload are the same for all five sends.
                options.DontFragment = true;
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = Encoding.ASCII.GetBytes(data);

                DialogResult result = DialogResult.None;

                // The worker writes result and LogMessage, which PingTest captures. It also
                // updates pingSuccess, which CancelProcess may set to -1 at any time.
                Thread PingThread = new Thread(delegate (){
                    IPAddress ip;
                    // An IP literal is sent as an IPAddress. Anything else is passed as a host
                    // name for Ping to resolve.
                    bool isIP = IPAddress.TryParse(pingAddress, out ip);

                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            // Checked once per attempt. After a cancel, the ping already being
                            // sent still finishes before the loop stops.
                            if (this.pingSuccess == -1)
                            {
                                break;
                            }

                            Log.d(string.Format("[MobileBroadbandDevice/PingForm] PingTest(): {0} ping.Send {1}",i,pingAddress));

                            PingReply reply;

                            if (isIP)
                            {
                                // Each attempt waits up to 5000 ms, so the five attempts can take
                                // about 25 s.
                                reply = ping.Send(ip, 5000, buffer, options);
                            }
                            else
                            {
                                reply = ping.Send(pingAddress, 5000, buffer, options);
                            }

                            if (this.testProgressEvent != null)
                            {
                                if (this.pingSuccess > -1)
                                {
                                    // Progress reads 20, 40, 60, 80 and 100 after attempts one to
                                    // five, counting timeouts as well as replies.
                                    this.testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, (i + 1) * 20, sPING_TEST, string.Empty, TestProgressEventArgs.TestStatus.Testing));
                                }
                            }

                            if (reply.Status == IPStatus.Success)
                            {
                                Log.d(string.Format("[MobileBroadbandDevice/PingForm] PingTest(): Reply from {0}: bytes={1} time={2}ms TTL={3}", reply.Address, reply.Buffer.Length, reply.RoundtripTime, reply.Options != null ? reply.Options.Ttl.ToString() : "Null"));
                                LogMessage += string.Format("Reply from {0}: bytes={1} time={2}ms TTL={3}\n", reply.Address, reply.Buffer.Length, reply.RoundtripTime, reply.Options != null ? reply.Options.Ttl.ToString() : "Null");

                                this.pingSuccess++;
                            }
                            else
                            {
                                Log.d("[MobileBroadbandDevice/PingForm] PingTest(): Reply Timed Out");
                                LogMessage += string.Format("{0} Reply Timed Out\n", pingAddress);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from a send adds this line, and the loop goes on to
                            // the next attempt. The attempt counts as not successful.
                            LogMessage += string.Format("{0} Address Format Fail\n", pingAddress);
                            Log.e("[MobileBroadbandDevice/PingForm] PingTest", ex);
                        }
                    }

                    if (this.pingSuccess > -1)
                    {
                        Log.d(string.Format("[MobileBroadbandDevice/PingForm] PingTest(): Reslut of Ping Check: {0} ssuccess.", pingSuccess));

                        if (this.testProgressEvent != null)
                        {
                            // Worked example: 3, 4 or 5 replies give Pass. 1 or 2 replies give
                            // Pass with a "WARNING:" prefix. 0 replies give Failed and
                            // DialogResult.No.
                            if (this.pingSuccess > 2)
                            {
                                Etime.m_EndTime = DateTime.Now;
                                this.testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, LogMessage, TestProgressEventArgs.TestStatus.Pass,Etime));
                            }
                            else if (this.pingSuccess > 0)
                            {
                                Etime.m_EndTime = DateTime.Now;
                                this.testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, "WARNING: \n" + LogMessage, TestProgressEventArgs.TestStatus.Pass, Etime));
                            }
                            else
                            {
                                Etime.m_EndTime = DateTime.Now;
                                this.testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, LogMessage, TestProgressEventArgs.TestStatus.Failed, Etime));
                                result = DialogResult.No;
                            }
                        }
                        // No gets set only by the zero-reply branch. So any result still None
                        // here, including the case with no handler, becomes Yes.
                        if (result == DialogResult.None)
                        {
                            result = DialogResult.Yes;
                        }
                    }
                    // Getting here with None means pingSuccess was -1, that is, a cancel.
                    if (result == DialogResult.None)
                    {
                        result = DialogResult.Abort;
                    }
                    // Reads the field once into a local because FormClosed may null it. If the
                    // form has already closed the event, the ObjectDisposedException is ignored.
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

                PingThread.Start();
                // If CancelProcess sets the event first, this returns while the worker may still
                // be running with result still None. The check below turns that into Abort.
                this.PingAwaitEvnet.WaitOne();

                return result == DialogResult.None ? DialogResult.Abort : result;
            }

            catch (Exception ex)
            {
                // Covers failures before the worker starts, such as the configuration read or the
                // gateway lookup. It reports Failed with the exception text unless the test was
                // cancelled.
                Log.e("[MobileBroadbandDevice/PingForm] PingTest()", ex);
                if (this.testProgressEvent != null)
                {
                    if (this.pingSuccess > -1)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        this.testProgressEvent(this, new TestProgressEventArgs(sType, sCurrentDeviceName, sPING_TEST, 100, sPING_TEST, ex.ToString(), TestProgressEventArgs.TestStatus.Failed,Etime));
                    }
                }
                return DialogResult.No;
            }
        }

        /// <summary>
        /// Uses the Mobile Broadband API to list connections and returns the interface ID of the
        /// first one in the activated state. Returns an empty string when none is activated or on
        /// any exception; both catch branches log and return empty.
        /// </summary>
        private string Get3GInterfaceID()
        {
            try
            {
                MbnApi.MBN_ACTIVATION_STATE mBN_ACTIVATION_STATE = MbnApi.MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_NONE;
                string contextState = string.Empty;
                MbnApi.MbnInterfaceManager interfaceManager = new MbnApi.MbnInterfaceManagerClass();
                MbnApi.IMbnInterfaceManager wwanInterface = (MbnApi.IMbnInterfaceManager)interfaceManager;
                MbnApi.MbnConnectionManager mbnConnectionManager = new MbnApi.MbnConnectionManagerClass();
                MbnApi.IMbnConnectionManager Connectionmanager = (MbnApi.IMbnConnectionManager)mbnConnectionManager;
                MbnApi.IMbnConnection[] connections = (MbnApi.IMbnConnection[])Connectionmanager.GetConnections();
                for (int i = 0; i < connections.Length; i++)
                {
                    MbnApi.IMbnConnection connection = connections[i];
                    connection.GetConnectionState(out mBN_ACTIVATION_STATE, out contextState);
                    if (mBN_ACTIVATION_STATE == MbnApi.MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED)
                    {
                        return connection.InterfaceID;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("HRESULT: 0x80070426"))
                {
                    Log.e("[MobileBroadbandDevice/PingForm] Get3GInterfaceID()", ex);
                    return string.Empty;
                }
                else
                {
                    Log.e("[MobileBroadbandDevice/PingForm] Get3GInterfaceID()", ex);
                    return string.Empty;
                }

            }
        }

        private string QueryGatewayAddress(string id)
        {
            try
            {
                Log.d("[MobileBroadbandDevice/PingForm] QueryGatewayAddress(): Try to query the gateway address with interface id " + id);
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface adapter in adapters)
                {
                    if (adapter != null)
                    {
                        if (adapter.Id == id)
                        {
                            foreach (var item in adapter.GetIPProperties().GatewayAddresses)
                            {
                                Log.d("[MobileBroadbandDevice/PingForm] QueryGatewayAddress(): " + item.Address.ToString());
                            }
                            return adapter.GetIPProperties().GatewayAddresses.OrderBy(x => x.Address.ToString().Length).ToList().FirstOrDefault().Address.ToString();
                        }
                    }

                    else
                    {
                        return string.Empty;
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                Log.e("[MobileBroadbandDevice/PingForm] QueryGatewayAddress()", e);
                return string.Empty;
            }

            
        }

        /// <summary>
        /// Called from outside the UI thread while PingTest blocks it. Setting pingSuccess to -1
        /// before the event is set means that by the time PingTest resumes, the worker already sees
        /// the cancel and sends no more reports. The call assumes the form has not closed, because
        /// the wait event is null after close.
        /// </summary>
        public void CancelProcess()
        {
            Etime.m_EndTime = DateTime.Now;
            Log.d("[MobileBroadbandDevice/PingForm] CancelProcess()");
            this.pingSuccess = -1;
            this.PingAwaitEvnet.Set();
            this.DialogResult = DialogResult.Abort;
        }

        /// <summary>
        /// Disposes the designer's component container, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
