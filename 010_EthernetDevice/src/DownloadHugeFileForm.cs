/*
 * Runs a download test in which the operator picks a large file on a network share, which is
 * copied through a WebClient into a local file so the copy can be judged. OnShown opens the
 * picker, StartFileSelector checks the pick and starts the asynchronous copy, the WebClient events
 * update the progress bar and report to the caller, and completion enables Pass and deletes the
 * copy. CancelProcess lets the caller abort from outside by stopping the download and closing any
 * open picker window by its caption. Setting DialogResult is what ends the form when it is shown
 * modally.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using DiagnosticEvent;
using System.Runtime.InteropServices;
using LogDebug;

namespace EthernetDevice
{
    public partial class DownloadHugeFileForm : Form
    {
        /// <summary>
        /// One gibibyte, 1,073,741,824 bytes; any smaller file is rejected.
        /// </summary>
        private const long FILESIZE = 1024L * 1024L * 1024L;
        /// <summary>
        /// CancelProcess finds the open picker by this exact caption, so it must match the title
        /// set on the dialog.
        /// </summary>
        private const string FILEPICKERTITLE = "Alririo-Diagnostic please select a file";
        /// <summary>
        /// Win32 close message, sent to the picker window to dismiss it.
        /// </summary>
        private const uint WM_CLOSE = 0x10;

        public DownloadHugeFileForm(TestProgressEventHandler testProgressEvent, string type, string currentDeviceName)
        {
            InitializeComponent();
            m_TestProgressEvent = testProgressEvent;
            m_Type = type;
            m_CurrentDeviceName = currentDeviceName;
            // Created once per form; the event handlers are attached later, only when a file is
            // accepted.
            m_WebClient = new WebClient();
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Passing IntPtr.Zero as the class lets the window be matched by its caption alone.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        WebClient m_WebClient;
        TestProgressEventHandler m_TestProgressEvent;
        string m_Type = string.Empty;
        string m_CurrentDeviceName = string.Empty;
        string m_FileExtention = string.Empty;
        OpenFileDialog m_FilePicker;
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The picker opens only after the form is visible, so it appears over this form.
            StartFileSelector();
        }

        private void StartFileSelector()
        {
            m_FilePicker = new OpenFileDialog();
            m_FilePicker.Multiselect = false;
            m_FilePicker.Title = FILEPICKERTITLE;
            String fileName = string.Empty;
            if (m_FilePicker.ShowDialog() == DialogResult.OK)
            {
                fileName = m_FilePicker.FileName;
                FileInfo filInfo = new FileInfo(fileName);
                long filSize = filInfo.Length;
                m_FileExtention = filInfo.Extension;

                // Both conditions are checked again after every new pick; for example, a 2 GB file
                // on a local disk passes the size test but keeps the loop asking for a network
                // file.
                while (filSize < FILESIZE || !IsNetworkDrive(fileName))
                {
                    if (filSize < FILESIZE)
                    {
                        MessageBox.Show("Please select the file which size is more than 1GB !!");
                    }
                    else
                    {
                        MessageBox.Show("Please select a file from network drive.");
                    }

                    if (m_FilePicker.ShowDialog() == DialogResult.OK)
                    {
                        fileName = m_FilePicker.FileName;
                        filSize = new FileInfo(fileName).Length;
                        m_FileExtention = Path.GetExtension(fileName);
                    }
                    else
                    {
                        // Cancelling a repeated pick clears the name, and the form then closes as
                        // cancelled below.
                        fileName = string.Empty;
                        m_FileExtention = string.Empty;
                        break;
                    }
                }
            }

            // Empty here means the first picker was cancelled or a later pick was abandoned.
            if (fileName != string.Empty)
            {
                // A local or UNC path becomes a file URI, so WebClient reads the file from the
                // share.
                Uri url = new Uri(fileName);

                m_WebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
                m_WebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
                // The relative target name puts the copy in the current working directory, keeping
                // the source's extension.
                m_WebClient.DownloadFileAsync(url, "HugeDownloadTest" + m_FileExtention);
            }
            else
            {
                this.DialogResult = DialogResult.Cancel;
            }
        }

        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100, matching the progress bar's default range.
            this.progressBar.Value = e.ProgressPercentage;

            if(m_TestProgressEvent != null)
            {
                m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, m_CurrentDeviceName, "Download Huge File Test", e.ProgressPercentage, "Download Huge File Test", string.Empty, TestProgressEventArgs.TestStatus.Testing));
            }
        }

        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled == true)
            {
                this.PassBtn.Enabled = false;
            }

            // Pass is enabled only when the copy finished without an error; Fail stays available
            // either way.
            if (e.Error == null)
            {
                this.PassBtn.Enabled = true;
            }

            // The copy is removed whatever the outcome, so a partial file from a failed or
            // cancelled run is cleaned up too.
            if (File.Exists("HugeDownloadTest" + m_FileExtention))
            {
                File.Delete("HugeDownloadTest" + m_FileExtention);
            }
        }
        private void PassBtn_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Yes;
        }

        private void FailBtn_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.No;
        }

        private bool IsNetworkDrive(string FilePath)
        {
            // A UNC path (\\server\share\...) names a network share without a drive letter.
            if (new Uri(FilePath).IsUnc)
                return true;
            DriveInfo[] allDrivers = DriveInfo.GetDrives();
            foreach (DriveInfo entry in allDrivers)
            {
                // A drive's root, such as "Z:\", is looked for in the path; the first drive found
                // decides, and a non-network match ends the search with false.
                if (FilePath.Contains(entry.Name))
                {
                    if (entry.DriveType == DriveType.Network)
                        return true;
                    else
                        break;
                }
            }
            return false;
        }

        public void CancelProcess()
        {
            Log.d("[WiFiDevice/DownloadHugeFileForm] CancelProcess()");
            // The asynchronous download is stopped only if it is still running.
            if (m_WebClient.IsBusy)
            {
                m_WebClient.CancelAsync();
            }

            if(m_FilePicker != null)
            {
                // m_FilePicker stays set after the picker closes, so the window may be gone; that
                // case is logged and the form is still cancelled.
                IntPtr ptr = FindWindowByCaption(IntPtr.Zero, FILEPICKERTITLE);

                if(ptr == IntPtr.Zero)
                {
                    Log.e("Wifi DownloadHugeFileForm CanelProcess : File Picker Window not found");
                    this.DialogResult = DialogResult.Cancel;
                    return;
                }

                // Closing the picker lets its ShowDialog call return, so StartFileSelector can
                // finish.
                SendMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
