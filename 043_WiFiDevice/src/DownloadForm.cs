/*
 * Downloads one file from the configured address into a uniquely named temp file, with the HTTP
 * connection bound to the IPv4 address of the chosen adapter, and reports the outcome as the
 * dialog's result. The constructor resolves that address and wires the client's events. The Shown
 * handler starts the download on a pool thread. Progress updates the bar and is forwarded to the
 * test-progress callback. Completion is moved to the form's thread before it sets sErrorMessage
 * and DialogResult. Closing the form cancels the client and deletes the temp file.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using DiagnosticEvent;
using LogDebug;

namespace WiFiDevice
{
    /// <summary>
    /// Download Function Test: downloads the file of the host program's setting DefaultDownloadAddress through the adapter
    /// whose interface ID is given (its IPv4 address is the local end). Yes when the download completes, Ignore when it
    /// fails (sErrorMessage tells why), No when the user selects Fail, Cancel on closing or CancelProcess.
    /// </summary>
    public class DownloadForm : Form
    {
        private const string DOWNLOAD_TEST = "Download Function Test";
        /// <summary>
        /// Read after the dialog ends: the failure reason for Ignore, the user note for No, or a
        /// size-and-time summary for Yes.
        /// </summary>
        public string sErrorMessage = string.Empty;
        private TestProgressEventHandler m_TestProgressEvent;
        private string m_Type;
        private string m_CurrentDeviceName;
        private BoundWebClient m_WebClient;
        private ProgressBar progressBar;
        /// <summary>
        /// A new GUID per form keeps repeated or parallel tests from sharing a file; FormClosed
        /// removes it.
        /// </summary>
        private string m_TempFile = Path.Combine(Path.GetTempPath(), "DownloadTest_" + Guid.NewGuid().ToString("N"));
        private Stopwatch m_Watch = new Stopwatch();
        private bool m_IsCancel = false;

        /// <summary>
        /// WebClient whose HTTP requests open their socket from LocalAddress with port 0, letting
        /// the system pick the local port, so traffic leaves through that adapter; with a null
        /// address requests are not bound.
        /// </summary>
        private class BoundWebClient : WebClient
        {
            public IPAddress LocalAddress;

            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                HttpWebRequest httpRequest = request as HttpWebRequest;
                if (httpRequest != null && LocalAddress != null)
                    httpRequest.ServicePoint.BindIPEndPointDelegate = (servicePoint, remote, retry) => new IPEndPoint(LocalAddress, 0);
                return request;
            }
        }

        public DownloadForm(string name, TestProgressEventHandler testProgressEvent, string guid, string type, string currentDeviceName)
        {
            m_TestProgressEvent = testProgressEvent;
            m_Type = type;
            m_CurrentDeviceName = currentDeviceName;
            // GetAdapterAddress gives null when the adapter is missing, has no IPv4 address or the
            // lookup throws, and the download then runs unbound.
            m_WebClient = new BoundWebClient { LocalAddress = GetAdapterAddress(guid) };
            m_WebClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
            m_WebClient.DownloadFileCompleted += webClient_DownloadFileCompleted;

            progressBar = new ProgressBar { Location = new Point(12, 40), Size = new Size(260, 18) };
            Label label = new Label { Text = "Downloading through " + name, Location = new Point(12, 12), Size = new Size(260, 20) };
            Button failBtn = new Button { Text = "Fail", DialogResult = DialogResult.No, Location = new Point(204, 72), Size = new Size(68, 25) };
            // Runs before the form closes with No; the completion handler returns early on No, so
            // this text is kept.
            failBtn.Click += (s, e) => sErrorMessage = "User click the \"Fail\" button";
            Text = DOWNLOAD_TEST;
            ClientSize = new Size(284, 109);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            Controls.AddRange(new Control[] { label, progressBar, failBtn });
            Shown += DownloadForm_Shown;
            // CancelAsync makes a running download complete with Cancelled set; the temp file is
            // deleted even if nothing was downloaded.
            FormClosed += (s, e) => { m_WebClient.CancelAsync(); DeleteTempFile(); };
        }

        private IPAddress GetAdapterAddress(string guid)
        {
            try
            {
                // The ID is compared with string ==, so it must match exactly; only the first
                // unicast IPv4 address is used.
                NetworkInterface card = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Id == guid);
                if (card == null)
                    return null;
                UnicastIPAddressInformation ip = card.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                return ip == null ? null : ip.Address;
            }
            catch (Exception e)
            {
                Log.e("[WiFiDevice/DownloadForm] GetAdapterAddress()", e);
                return null;
            }
        }

        private void DownloadForm_Shown(object sender, EventArgs e)
        {
            if (m_IsCancel)
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            try
            {
                // A missing setting gives null, the Uri constructor throws, and the catch below
                // ends the dialog with Ignore.
                Uri url = new Uri(ConfigurationManager.AppSettings["DefaultDownloadAddress"]);
                Log.d("[WiFiDevice/DownloadForm] Download: " + url);
                m_Watch.Start();
                // Started from a pool thread, so the client's events come on pool threads and are passed to this
                // form's thread here, whatever thread shows the form.
                ThreadPool.QueueUserWorkItem(state => m_WebClient.DownloadFileAsync(url, m_TempFile));
            }
            catch (Exception ex)
            {
                Log.e("[WiFiDevice/DownloadForm] DownloadForm_Shown()", ex);
                sErrorMessage = ex.Message;
                DialogResult = DialogResult.Ignore;
            }
        }

        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The event comes on a pool thread, so the bar is set through BeginInvoke while the
            // callback is called directly on that thread.
            OnFormThread(() => progressBar.Value = e.ProgressPercentage);
            if (m_TestProgressEvent != null)
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_CurrentDeviceName, DOWNLOAD_TEST, e.ProgressPercentage, DOWNLOAD_TEST, string.Empty, TestProgressEventArgs.TestStatus.Testing));
        }

        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Re-posts itself to the form's thread; if the handle is already gone the post is
            // dropped and nothing is set.
            if (InvokeRequired)
            {
                OnFormThread(() => webClient_DownloadFileCompleted(sender, e));
                return;
            }
            m_Watch.Stop();
            // A cancelled client, CancelProcess or a user Fail has already decided the result, so
            // it is left unchanged.
            if (e.Cancelled || m_IsCancel || DialogResult == DialogResult.No)
                return;
            if (e.Error != null)
            {
                Log.e("[WiFiDevice/DownloadForm] Download", e.Error);
                sErrorMessage = e.Error.Message;
                DialogResult = DialogResult.Ignore;
                return;
            }
            // Example: 1048576 bytes after 2.34 s gives "Downloaded 1048576 bytes in 2.3 s".
            long size = new FileInfo(m_TempFile).Length;
            sErrorMessage = string.Format("Downloaded {0} bytes in {1:0.0} s", size, m_Watch.Elapsed.TotalSeconds);
            Log.d("[WiFiDevice/DownloadForm] " + sErrorMessage);
            DialogResult = DialogResult.Yes;
        }

        /// <summary>
        /// Posts only while the handle exists; an InvalidOperationException from a form that is
        /// closing is swallowed, so late events are dropped.
        /// </summary>
        private void OnFormThread(Action action)
        {
            try
            {
                if (IsHandleCreated)
                    BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // The form closed meanwhile.
            }
        }

        /// <summary>
        /// Errors are logged and not rethrown, since this runs from FormClosed.
        /// </summary>
        private void DeleteTempFile()
        {
            try
            {
                if (File.Exists(m_TempFile))
                    File.Delete(m_TempFile);
            }
            catch (Exception e)
            {
                Log.e("[WiFiDevice/DownloadForm] DeleteTempFile()", e);
            }
        }

        public void CancelProcess()
        {
            Log.d("[WiFiDevice/DownloadForm] CancelProcess()");
            // The flag covers a cancel that comes before Shown; the post covers one after.
            m_IsCancel = true;
            if (IsHandleCreated)
                BeginInvoke(new Action(() => DialogResult = DialogResult.Cancel));
        }
    }
}
