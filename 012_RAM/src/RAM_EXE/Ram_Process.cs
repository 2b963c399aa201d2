/*
 * Runs RAM_TEST.exe behind an invisible modal window and turns window messages into test progress
 * events. Load starts the program with the cycle count, the quoted option name and the mode.
 * WndProc reports progress for one message code and a pass, fail or not-enough-memory result for
 * three others, closing the form on each result. Closing ends the ShowDialog call in
 * MemoryManager, and Cancel_Process ends the run early by killing the process.
 */
using System;
using System.Windows.Forms;
using ADCommonType;
using DiagnosticEvent;

namespace RAM_EXE
{
    public partial class Ram_Process : Form
    {
        public System.Diagnostics.Process p;
        int g_cycle;
        string g_OptionName;
        int g_selectmode;
        /// <summary>
        /// Message codes checked in WndProc: one reports progress, and the other three end the run.
        /// </summary>
        const int WM_RAMProgress = 277;
        const int WM_RAMPASS = 278;
        const int WM_RAMFAIL = 279;
        const int WM_RAMNot = 280;
        TestProgressEventHandler m_TestProgressEvent;
        string m_Type;
        public string Device_Name;

        public ADCommonType.ExecutionTime Etime;

        int Available_size;
        /// <summary>
        /// Opacity 0, no taskbar entry and Hide keep the window out of sight while it still exists
        /// to receive messages.
        /// </summary>
        public Ram_Process(int _cycle, string _OptionName, int _selectmode, TestProgressEventHandler m_TestProgressEvent_temp, string m_Type_temp, string _m_name)
        {
            InitializeComponent();
            g_cycle = _cycle;
            g_OptionName = _OptionName;
            g_selectmode = _selectmode;
            m_TestProgressEvent = m_TestProgressEvent_temp;
            m_Type = m_Type_temp;
            Device_Name = _m_name;
            this.Opacity = 0;
            this.ShowInTaskbar = false;
            this.Hide();
        }
        private void Ram_Process_Load(object sender, EventArgs e)
        {
            this.Hide();

            string exePath = System.IO.Directory.GetCurrentDirectory();          
            exePath += @"\RAM_TEST.exe";

            LogDebug.Log.i("Memory ExePath:" + exePath);

            System.Diagnostics.ProcessStartInfo processstartinfo_1 = new System.Diagnostics.ProcessStartInfo();

            string Dqutoes = " ";
            // Example: cycle 1, "Full Pattern Test" and mode 0 give the arguments 1 "Full Pattern
            // Test" 0. The quotes keep the spaced name as one argument.
            processstartinfo_1.Arguments = g_cycle + Dqutoes + "\"" + g_OptionName + "\"" + Dqutoes + g_selectmode;
            processstartinfo_1.FileName = exePath;
            p = System.Diagnostics.Process.Start(processstartinfo_1);
            LogDebug.Log.i("Memory Process.Start");

            // Created right after the start; the result branches and Cancel_Process write its end
            // time.
            Etime = new ADCommonType.ExecutionTime();
        }
        protected override void WndProc(ref System.Windows.Forms.Message m_ram)
        {
            LogDebug.Log.i("Memory WndProc : " + m_ram.Msg);

            if (m_ram.Msg == WM_RAMProgress)
            {
                LogDebug.Log.i("WM_RAMProgress:" + m_ram.Msg);
                // WParam and LParam are passed through unchanged as the fourth and sixth event
                // arguments, with g_cycle between them.
                if (m_TestProgressEvent != null)
                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, g_OptionName, m_ram.WParam.ToInt32(), g_cycle, m_ram.LParam.ToInt32(), 0, "work", "Test Result: Memory Test is Pass!" + string.Empty, TestProgressEventArgs.TestStatus.Testing));
            }

            // Each result branch reports 100 with g_cycle for both cycle values, then calls Close,
            // which ends the modal loop. Every message, handled or not, still goes on to
            // base.WndProc.
            if (m_ram.Msg == WM_RAMPASS)
            {
                LogDebug.Log.i("WM_RAMPASS :" + m_ram.Msg);
                if (m_TestProgressEvent != null)
                {
                    // update endTime
                    Etime.m_EndTime = DateTime.Now;
                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, g_OptionName, 100, g_cycle, g_cycle, 0, "Work", string.Empty, TestProgressEventArgs.TestStatus.Pass,Etime));
                }                  
                this.Close();
            }

            if (m_ram.Msg == WM_RAMFAIL)
            {
                LogDebug.Log.i("WM_RAMFAIL:" + m_ram.Msg);
                if (m_TestProgressEvent != null)
                {
                    // update endTime
                    Etime.m_EndTime = DateTime.Now;
                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, g_OptionName, 100, g_cycle, g_cycle, 0, "Work", string.Empty, TestProgressEventArgs.TestStatus.Failed, Etime));
                }                  

                this.Close();
            }

            if (m_ram.Msg == WM_RAMNot)
            {
                LogDebug.Log.i("WM_RAMNot:" + m_ram.Msg);
                if (m_TestProgressEvent != null)
                {
                    // update endTime
                    Etime.m_EndTime = DateTime.Now;
                    // RAM_TEST.exe sends no size with this message, so the free memory is read here.
                    try
                    {
                        // FreePhysicalMemory is in kilobytes, so 2097152 KB / 1024 gives 2048 MB.
                        // If the query fails, the message shows the value already held, 0 at
                        // first.
                        foreach (System.Management.ManagementObject mo in new System.Management.ManagementObjectSearcher("select FreePhysicalMemory from Win32_OperatingSystem").Get())
                            Available_size = Convert.ToInt32(mo["FreePhysicalMemory"]) / 1024;
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e("Memory WM_RAMNot: read free memory", ex);
                    }
                    string ErrMsg = "Test Result: Free memory is not enough to run this test item (now memory can test :" + Available_size + "MB)";
                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, g_OptionName, 100, g_cycle, g_cycle, 0, "Work", ErrMsg, TestProgressEventArgs.TestStatus.Cancelled, Etime));
                }                  

                this.Close();
            }

            base.WndProc(ref m_ram);
        }
        public void Cancel_Process()
        {
            // Kill throws InvalidOperationException once the process has exited. That is ignored,
            // so the cancel is still reported and the form still closes.
            try { p.Kill(); }
            catch (InvalidOperationException) { }
            if (m_TestProgressEvent != null)
            {
                // update endTime
                Etime.m_EndTime = DateTime.Now;
                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, g_OptionName, 100, g_cycle, g_cycle, 0, g_OptionName, "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled, Etime));
            }
            this.Close();

        }
    }
}
