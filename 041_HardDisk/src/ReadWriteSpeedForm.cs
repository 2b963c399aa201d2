/*
 * Times a sequential write and then a read of a temporary file on the disk's first lettered
 * partition, inside a small dialog. The constructor parses the size and wires a BackgroundWorker,
 * and showing the dialog starts it. DoTest does the I/O on the worker thread and reports progress
 * both to the bar and to the caller's handler. TestCompleted turns the outcome into a
 * DialogResult, which closes a dialog shown with ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using DiagnosticEvent;
using LogDebug;

namespace HardDisk
{
    /// <summary>
    /// Read/Write Speed Test dialog: writes a file of the chosen size ("300MB") on the first
    /// partition of the disk, reads it back and closes with Yes (done), No (I/O failed) or
    /// Cancel (CancelTest / Cancel button). TestLogMessage holds the measured speeds.
    /// </summary>
    public class ReadWriteSpeedForm : Form
    {
        /// <summary>
        /// Speeds are computed as blocks per second, so with 1 MiB blocks the reported MB/s are MiB
        /// per second.
        /// </summary>
        private const int BLOCK_SIZE = 1024 * 1024;
        private const string TEST_NAME = "Read/Write Speed Test";

        private HDDStorage m_Hdd;
        private TestProgressEventHandler m_TestProgressEventHandler;
        private long m_FileSize;
        private BackgroundWorker m_Worker = new BackgroundWorker();
        private Label m_Label = new Label();
        private ProgressBar m_ProgressBar = new ProgressBar();
        private Button m_CancelButton = new Button();

        public string TestLogMessage = string.Empty;

        public ReadWriteSpeedForm(HDDStorage _hdd, TestProgressEventHandler _handler, string _fileSize)
        {
            m_Hdd = _hdd;
            m_TestProgressEventHandler = _handler;
            m_FileSize = ParseSize(_fileSize);

            Text = TEST_NAME;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(360, 110);
            m_Label.SetBounds(12, 12, 336, 20);
            m_Label.Text = _hdd.m_Name;
            m_ProgressBar.SetBounds(12, 40, 336, 20);
            m_CancelButton.SetBounds(273, 72, 75, 25);
            m_CancelButton.Text = "Cancel";
            m_CancelButton.Click += (s, e) => CancelTest();
            Controls.Add(m_Label);
            Controls.Add(m_ProgressBar);
            Controls.Add(m_CancelButton);

            m_Worker.WorkerReportsProgress = true;
            m_Worker.WorkerSupportsCancellation = true;
            m_Worker.DoWork += DoTest;
            // ProgressChanged is raised on the UI thread, so the bar can be set here directly.
            m_Worker.ProgressChanged += (s, e) => { m_ProgressBar.Value = e.ProgressPercentage; };
            m_Worker.RunWorkerCompleted += TestCompleted;
            // The worker starts only once the dialog is on screen.
            Shown += (s, e) => m_Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Only requests cancellation. DoTest notices it at the next block boundary, and nothing
        /// happens if the worker is not running.
        /// </summary>
        public void CancelTest()
        {
            Log.i("[ReadWriteSpeedForm] CancelTest(): cancel the read/write speed test of " + m_Hdd.m_Name);
            if (m_Worker.IsBusy)
            {
                m_Worker.CancelAsync();
            }
        }

        /// <summary>
        /// "300MB" -> bytes; a value without a unit is taken as MB.
        /// </summary>
        public static long ParseSize(string _size)
        {
            // "300MB" gives 300 × 1048576 = 314572800 bytes and "2GB" gives 2147483648. Null or
            // "abc" gives the 300 MB default.
            string size = (_size ?? string.Empty).Trim().ToUpperInvariant();
            long unit = 1024 * 1024;
            if (size.EndsWith("GB"))
            {
                unit = 1024L * 1024 * 1024;
            }
            long value;
            if (!long.TryParse(size.TrimEnd('B', 'G', 'M', 'K'), out value))
            {
                value = 300;
            }
            return value * unit;
        }

        private void DoTest(object sender, DoWorkEventArgs e)
        {
            // An exception thrown in DoWork reaches TestCompleted as e.Error, so this message ends
            // up in TestLogMessage with DialogResult.No.
            if (m_Hdd.m_PartitionHDDList.Count == 0)
            {
                throw new IOException("The disk has no partition with a drive letter.");
            }
            // Written at the partition's root: a letter of "C:" gives C:\ACC_RWSpeedTest.tmp.
            string file = Path.Combine(m_Hdd.m_PartitionHDDList[0].m_PartitionLetter + "\\", "ACC_RWSpeedTest.tmp");
            byte[] block = new byte[BLOCK_SIZE];
            new Random().NextBytes(block);
            // Only whole blocks are written, at least one: 300 MB gives 300 blocks, and any size
            // under 1 MiB still writes one.
            long blocks = Math.Max(1, m_FileSize / BLOCK_SIZE);
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                // WriteThrough asks the system to write through intermediate caches, so the timing
                // reflects the device rather than memory.
                using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None, BLOCK_SIZE, FileOptions.WriteThrough))
                {
                    for (long i = 0; i < blocks; i++)
                    {
                        if (m_Worker.CancellationPending)
                        {
                            // Leaving through return still runs the finally below, so a cancelled
                            // test also deletes its file.
                            e.Cancel = true;
                            return;
                        }
                        fs.Write(block, 0, BLOCK_SIZE);
                        // Writing covers 0-49 %: block 150 of 300 reports 25.
                        ReportProgress((int)(i * 50 / blocks));
                    }
                }
                // The 1 ms floor keeps a near-zero elapsed time from dividing by zero.
                double writeSpeed = blocks / Math.Max(watch.Elapsed.TotalSeconds, 0.001);

                watch.Restart();
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None, BLOCK_SIZE, FileOptions.SequentialScan))
                {
                    for (long i = 0; i < blocks; i++)
                    {
                        if (m_Worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        fs.Read(block, 0, BLOCK_SIZE);
                        // Reading covers 50-99 %. 100 is never reported; completion comes through
                        // TestCompleted instead.
                        ReportProgress(50 + (int)(i * 50 / blocks));
                    }
                }
                double readSpeed = blocks / Math.Max(watch.Elapsed.TotalSeconds, 0.001);
                e.Result = string.Format("Write speed: {0:F1} MB/s, Read speed: {1:F1} MB/s", writeSpeed, readSpeed);
            }
            finally
            {
                File.Delete(file);
            }
        }

        private void ReportProgress(int percent)
        {
            m_Worker.ReportProgress(percent);
            if (m_TestProgressEventHandler != null)
            {
                // Called from DoTest, so the caller's handler runs on the worker thread, not the
                // UI thread.
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_Hdd.m_DeviceTypeForMulitDevice, m_Hdd.m_Name, TEST_NAME, percent, string.Empty, string.Empty, TestProgressEventArgs.TestStatus.Testing, true));
            }
        }

        private void TestCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread. Cancellation is checked first, and in that case
            // TestLogMessage keeps its previous value.
            if (e.Cancelled)
            {
                DialogResult = DialogResult.Cancel;
            }
            else if (e.Error != null)
            {
                Log.e("[ReadWriteSpeedForm] TestCompleted(): the test failed.", e.Error);
                TestLogMessage = e.Error.Message;
                DialogResult = DialogResult.No;
            }
            else
            {
                TestLogMessage = (string)e.Result;
                Log.i("[ReadWriteSpeedForm] TestCompleted(): " + TestLogMessage);
                DialogResult = DialogResult.Yes;
            }
        }
    }
}
