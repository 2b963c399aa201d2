/*
 * Runs a multi-cycle RAM pattern test inside a hidden Windows Forms window and reports the results
 * through the progress event supplied by the caller. When the form loads, Form1_Load calls
 * TestFunction, which calls Thread_RunMemoryTest, which calls DoTest once per cycle. DoTest reads
 * free physical memory through WMI and allocates unmanaged 1 MB blocks into the shared handles
 * array, trimming it to a size chosen by the AntiDiskIo mode. It then writes and verifies six byte
 * patterns through WriteOneRangeMemory and VerifyOneRangeMemory. The IsBreakTest and
 * _Flag_IsCancelResult flags let the Stop button, Cancel_Process and OnClosed end the loops and
 * change which events are sent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;

namespace RamTest
{
    /// <summary>
    /// The whole test runs synchronously from the Load event, and the form closes itself once the
    /// final result event has been sent.
    /// </summary>
    public class RAMMemTest : Form
    {
        /// <summary>
        /// Number of test cycles to run. The constructor turns 0 and -1 into 1, so
        /// Thread_RunMemoryTest always runs at least one cycle for those inputs.
        /// </summary>
        int _cycle;
        DiagnosticEvent.TestProgressEventHandler m_TestProgressEvent;
        DiagnosticEvent.TestAllDoneEventHandler m_TestAllDoneEvent;
        /// <summary>
        /// These three values, together with Device_Name, are passed unchanged into every
        /// TestProgressEventArgs this class creates.
        /// </summary>
        string Fuctiontype;
        string m_Type;
        public string Device_Name;
        /// <summary>
        /// Holds the pattern text most recently selected in DoTest, so the failure message in
        /// Thread_RunMemoryTest names the pattern that was running when the test stopped.
        /// </summary>
        public string log_pattern;
        /// <summary>
        /// Set from CheckOSVer. When true, the out-of-memory retry path caps the requested size
        /// near 4096 MB.
        /// </summary>
        public bool Is_x86;
        /// <summary>
        /// Set by DoTest when the computed allocation is below its threshold. Nothing in this class
        /// sets it back to false, so one short cycle makes the final report NotSupported.
        /// </summary>
        public bool Is_notenoughmem ;
        /// <summary>
        /// Set only by Cancel_Process. While true, DoTest and Thread_RunMemoryTest send no progress
        /// or result events, and OnClosed sends a single Cancelled event instead.
        /// </summary>
        private bool _Flag_IsCancelResult = false;
        /// <summary>
        /// Compared against AntiDiskIo to select the plain sizing branch in DoTest.
        /// Anti_DiskIO_Mode (1) selects the other branch.
        /// </summary>
        private int DiskIO_Mode = 0;//0:fisrt mode 1:second mode
        /// <summary>
        /// These two flags record which sizing branch DoTest actually used, and that decides which
        /// not-enough-memory threshold applies.
        /// </summary>
        public bool Is_Anti_DiskIO_Mode = false;//check is anti diskio
        public bool Is_DiskIO_Mode = false;//check is diskio

        /// <summary>
        /// Created at the start of Thread_RunMemoryTest. Its end time is stamped just before the
        /// final Pass, NotSupported or Failed event.
        /// </summary>
        public ADCommonType.ExecutionTime Etime;
        /// <summary>
        /// Stop flag read inside every per-byte loop. OnClosed and Cancel_Process set it,
        /// VerifyOneRangeMemory sets it on the first mismatch, and TestFunction clears it before a
        /// run.
        /// </summary>
        private bool IsBreakTest = false;
        /// <summary>
        /// One pointer per 1 MB unmanaged block. After allocation succeeds, its valid entries run
        /// from 0 to Available_size - 1, and Free_Memory and the end of DoTest free exactly that
        /// many.
        /// </summary>
        unsafe byte*[] handles = null;
        /// <summary>
        /// Both sizes are counted in 1 MB blocks. Available_size starts as the WMI free-memory
        /// figure and, once allocation succeeds, becomes the number of blocks actually held.
        /// </summary>
        int Available_size = 0;
        int Allocate_size = 0;
        private bool isSuccessAllocate = false;

        private IContainer components = null;
        private Label label1;
        private Label label2;
        private Label label3;
        private ProgressBar progressBar1;
        private Label label4;
        private ProgressBar progressBar2;
        private Label label5;
        private Label label6;
        private Label label7;
        private Button button1;
        private ProgressBar progressBar3;

        /// <summary>
        /// Clears the write, verify and overall bars before each cycle. The overall bar is capped
        /// at 100 because total_progress is a percentage.
        /// </summary>
        void InitialUI()
        {
            LogDebug.Log.t("RAM->RAMMemTest.cs: InitialUI function");
            progressBar1.Value = 0;
            progressBar2.Value = 0;
            progressBar3.Maximum = 100;
            progressBar3.Value = 0;
        }

        /// <summary>
        /// Raising IsBreakTest here makes any running byte loop stop at its next check. A user
        /// cancel is reported as Cancelled at 100 percent, with both cycle fields set to _cycle.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            LogDebug.Log.t("RAM->RAMMemTest.cs: OnClosed function");
            IsBreakTest = true;
            if (_Flag_IsCancelResult == true)
            {
                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, 100, _cycle,
                    _cycle, 0, "Full Pattern Test", "Cancelled by user" , DiagnosticEvent.TestProgressEventArgs.TestStatus.Cancelled));
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// Only stores the handlers and settings and checks the processor width. The test itself
        /// does not start until the Load event fires.
        /// </summary>
        public RAMMemTest(int cycle, DiagnosticEvent.TestProgressEventHandler m_TestProgressEvent_temp, string Functiontype_temp, string m_Type_temp, string _m_name, DiagnosticEvent.TestAllDoneEventHandler m_TestAllDoneEvent_temp,int temp_AntiDiskIo)
        {
            LogDebug.Log.t("RAM->RAMMemTest.cs: RAMMemTest() function");
            InitializeComponent();
            m_TestAllDoneEvent = m_TestAllDoneEvent_temp;
            m_TestProgressEvent = m_TestProgressEvent_temp;
            Fuctiontype = Functiontype_temp;
            m_Type = m_Type_temp;
            _cycle = cycle;
            Device_Name = _m_name;
            // Selects the sizing rule in DoTest: 1 matches Anti_DiskIO_Mode and 0 matches
            // DiskIO_Mode.
            AntiDiskIo = temp_AntiDiskIo;
            if (_cycle == 0 || _cycle == -1)
            {
                _cycle = 1;
            }

            // Turns off the WinForms cross-thread check, so the labels and bars can be updated
            // from whichever thread runs the test without an exception.
            CheckForIllegalCrossThreadCalls = false;
            Is_x86 = CheckOSVer();


        }
        /// <summary>
        /// Cleared by the first cycle whose DoTest returns false, which decides between the Yes and
        /// No dialog results.
        /// </summary>
        bool PassAllCycle = true;
        int AntiDiskIo = -1;
        int Anti_DiskIO_Mode = 1;
        /// <summary>
        /// Runs one cycle: size and allocate memory, run the six patterns, then free the blocks.
        /// Count is the 1-based cycle number and total_count the cycle total, both used only for
        /// the overall percentage. Returns true when all six patterns pass or when memory is too
        /// small to test, and false otherwise.
        /// </summary>
        unsafe bool DoTest(int Count,int total_count)
        {
            LogDebug.Log.t("RAM->RAMMemTest.cs: DoTest() function");
            // Keeps the window invisible and out of the taskbar while the test runs.
            Opacity = 0;

            ShowInTaskbar = false;
            Hide();



            InitialUI();



            bool isPass = true;
            int patIndex = 0;
            int iResult = 0;
            int tmpsize = 0;
            double total_progress = 0;
            label1.Text = "Write pattern to memory";
            label2.Text = "Test Result";

            label4.Text = "Verify pattern ";
            label5.Text = "";
            label3.Text = "Available Physical Memory";
            label7.Text = "Progress";
            label6.Text = "";

            if (_cycle > 0)
            {
                label5.Text = "Test Cycle: " + Count;
            }
            LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->Test Cycle: " + Count);

            bool isfinish = false;
            // Size of each unmanaged block in bytes (1 MB), so block counts and megabyte counts
            // are interchangeable throughout this method.
            int ALLOCATE_BLOAK_SIZE = (1024 * 1024);
            Available_size = 0;
            Allocate_size = 0;
            ObjectQuery wmiQuery = new ObjectQuery("Select * from Win32_OperatingSystem");
            ManagementObjectSearcher getOperatingSystemObjectse = new ManagementObjectSearcher(wmiQuery);
            LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->AntiDiskIo Value is" + AntiDiskIo);
            if (getOperatingSystemObjectse != null)
            {
                foreach (ManagementObject managementObject in getOperatingSystemObjectse.Get())
                {
                    // Win32_OperatingSystem reports FreePhysicalMemory in kilobytes, so dividing
                    // by 1024 gives megabytes; for example, 8,388,608 KB becomes 8192. If the
                    // query returns several objects, the last one wins.
                    Available_size = Convert.ToInt32(managementObject["FreePhysicalMemory"]) / 1024;
                    LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->QUERY WMI Available memory size: " + Available_size);
                    label3.Text = "Available Physical Memory = " + (Convert.ToInt32(managementObject["FreePhysicalMemory"]) / 1024) + "MB";
                }
            }

            string pattern_now = "";

            // Records the index of the block currently being allocated, so the out-of-memory
            // handler frees only the blocks that were already allocated before the failure.
            int allocIndex = 0;

            isSuccessAllocate = false;

            // Retries allocation with a smaller Available_size after each OutOfMemoryException
            // until the blocks are held, memory is found too small, or another error occurs.
            while (true)
            {
                try
                {
                    LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->TRUE Available memory size: " + Available_size);
                    if (AntiDiskIo == Anti_DiskIO_Mode)
                    {
                        LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->Anti_DiskIO_Mode");
                        // Small free memory is sized like DiskIO mode: 80 percent, with a further
                        // trim at or above 14336. For example, 500 MB gives an Allocate_size of
                        // 400 and switches the flags to DiskIO.
                        if (Available_size <= 600)
                        {
                            double temp_size = Available_size;
                            Allocate_size = ((int)(temp_size * 0.8));
                            if (Allocate_size >= 14336)
                            {
                                // This expression reduces to (int)(Allocate_size * 0.98), taking
                                // about 2 percent more off large requests.
                                Allocate_size = Allocate_size - (Allocate_size - (int)(Allocate_size * 0.98));
                            }
                            Is_Anti_DiskIO_Mode = false;
                            Is_DiskIO_Mode = true;
                        }
                        else
                        {
                            // Keeps a reserve of one fifth of free memory, but never less than 600
                            // MB. For example, 8192 gives a reserve of 1638 and allocates 6554,
                            // while 2000 gives a reserve raised to 600 and allocates 1400.
                            tmpsize = Available_size / 5;
                            if (tmpsize < 600)
                            {
                                tmpsize = 600;
                            }
                            Allocate_size = Available_size - tmpsize;
                            Is_Anti_DiskIO_Mode = true;
                            Is_DiskIO_Mode = false;
                        }
                        LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->Anti_DiskIO_Mode Testing Ram Size:" + Available_size);
                    }
                    else if (AntiDiskIo == DiskIO_Mode)
                    {
                        LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->DiskIO_Mode");
                        // Example: 20000 MB free gives 16000 at 80 percent, and because that is at
                        // or above 14336 it becomes roughly 15680.
                        double temp_size = Available_size;
                        Allocate_size = ((int)(temp_size * 0.8));
                        if (Allocate_size >= 14336)
                        {
                            Allocate_size = Allocate_size - (Allocate_size - (int)(Allocate_size * 0.98));
                        }
                        Is_Anti_DiskIO_Mode = false;
                        Is_DiskIO_Mode = true;
                    }
                    LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->TRUE Allocated memory size: " + Allocate_size);
                    // tmpsize stays 0 unless the reserve branch ran. Returning true here reports
                    // the cycle as passed without allocating anything, and Thread_RunMemoryTest
                    // later turns that into NotSupported.
                    if (Is_DiskIO_Mode && (Allocate_size + tmpsize) <= 10)
                    {
                        Is_notenoughmem = true;
                        return true;
                    }
                    if (Is_Anti_DiskIO_Mode && (Allocate_size + tmpsize) <= 600)
                    {
                        Is_notenoughmem = true;
                        return true;
                    }

                    // First allocates every free block, not just Allocate_size of them. The excess
                    // is released below once all allocations have succeeded.
                    handles = new byte*[Available_size];
                    for (int i = 0; i < Available_size; i++)
                    {
                        allocIndex = i;
                        // AllocHGlobal throws OutOfMemoryException when it cannot supply the
                        // block, which sends control to the retry handler.
                        handles[i] = (byte*)Marshal.AllocHGlobal(ALLOCATE_BLOAK_SIZE);
                    }

                    // isSuccessAllocate is reset before the loop, so this runs on the first
                    // successful pass; this break, the early returns and the error break below
                    // are the loop's only exits.
                    if (isSuccessAllocate == false)
                    {
                        isSuccessAllocate = true;
                        // Keeps the first Allocate_size blocks in a new array and frees the rest.
                        // Available_size is then set to the kept count, so later loops and frees
                        // see exactly the held blocks.
                        byte*[] bufferTmp = new byte*[Allocate_size];
                        for (int i = 0; i < Available_size; i++)
                        {
                            if (i >= Allocate_size)
                            {
                                Marshal.FreeHGlobal(new IntPtr(handles[i]));
                            }
                            else
                            {
                                bufferTmp[i] = handles[i];
                            }
                        }
                        handles = bufferTmp;
                        bufferTmp = null;
                        Available_size = Allocate_size;


                        break;
                    }
                }
                catch (OutOfMemoryException)
                {
                    LogDebug.Log.t("[RAM][DoTest][Warning] Allocate memory space FAILED");
                    // Frees blocks 0 to allocIndex - 1, which are the ones that succeeded before
                    // the failing call, so the next attempt starts with nothing held.
                    for (int i = 0; i < allocIndex; i++)
                    {
                        Marshal.FreeHGlobal(new IntPtr(handles[i]));
                    }
                    // On a 32-bit address width, a request above 4096 MB is cut to 3996 before the
                    // usual 10 MB decrease. For example, 8192 becomes 3996 and then 3986.
                    if (Is_x86 && Available_size > 4096)
                    {
                        int diff = Available_size - 4096;
                        Available_size = Available_size - diff - 100;
                    }
                    Available_size -= 10; //Subtract the first allocation
                    LogDebug.Log.t("[RAM][DoTest][Warning] Get new available size = " + Available_size);
                    handles = null;
                }
                catch (Exception e)
                {
                    // Any other allocation error ends the loop with isPass false, so the pattern
                    // loop is skipped and the cycle fails.
                    LogDebug.Log.w("RAM->RAMMemTest.cs: DoTest() function ->Allocate Memory Fail!", e);
                    label2.Text = "Can't Get Memory" + e.ToString();
                    isPass = false;
                    break;
                }
            }


            // Each block written or verified advances its bar by one step, so a full pass fills
            // the bar.
            progressBar1.Maximum = Available_size;
            progressBar1.Step = 1;

            progressBar2.Maximum = Available_size;
            progressBar2.Step = 1;

            int Test_Range = 100;   //100MB to test and verify memory (for big memory test)
            int rangeCount = 0;     //total range (1GB = 10 ranges)
            float Steps_Minor = 0;
            float Steps_Minor2 = 0;

            // Example: 6000 MB uses 200 MB ranges, giving rangeCount 30. 1000 MB uses 100 MB
            // ranges, giving rangeCount 10. Fewer than 2 ranges, including 0 when under 100 MB,
            // takes the single-range path.
            if (Available_size > 4096)  //for big memory (>4GB)
            {
                Test_Range = 200;           //200MB to test and verify memory
            }
            rangeCount = Available_size / Test_Range;   //total range
            if (rangeCount <= 1)    //Number < 200, Test All directly
            {
                Steps_Minor2 = (float)100 / (6 * 1);     //this time and verify both to calculat progress
            }
            else    //Number > 200
            {
                // Each range earns one step when written and one when verified, across six
                // patterns. For 10 ranges that is 100 / 120 ≈ 0.833 per step, which reaches 100
                // after all 120 steps. The single-range path instead adds 100 / 6 once per
                // pattern.
                Steps_Minor2 = (float)100 / (6 * rangeCount * 2);     //this time and verify both to calculat progress
            }

            // Patterns 0 through 5 run in order. The loop also ends early on failure, on a break
            // request, or on an exception during the pattern phase.
            while (patIndex <= 5 && isPass == true)
            {
                // Convert.ToByte with base 2 parses the 8-character bit string, so "01010101"
                // becomes 85, and each pattern fills every byte of every block.
                byte myByte_pattern = Convert.ToByte("00000000", 2);
                //log show pattern
                if (patIndex == 0)
                {
                    myByte_pattern = Convert.ToByte("00000000", 2);
                    pattern_now = "{00000000}";
                }
                else if (patIndex == 1)
                {
                    myByte_pattern = Convert.ToByte("11111111", 2);
                    pattern_now = "{11111111}";
                }
                else if (patIndex == 2)
                {
                    myByte_pattern = Convert.ToByte("01010101", 2);
                    pattern_now = "{01010101}";
                }
                else if (patIndex == 3)
                {
                    myByte_pattern = Convert.ToByte("10101010", 2);
                    pattern_now = "{10101010}";
                }
                else if (patIndex == 4)
                {
                    myByte_pattern = Convert.ToByte("00001111", 2);
                    pattern_now = "{00001111}";
                }
                else if (patIndex == 5)
                {
                    myByte_pattern = Convert.ToByte("11110000", 2);
                    pattern_now = "{11110000}";
                }
                else if (patIndex == 6) //not reached because patIndex only goes up to 5
                {
                    isfinish = true;
                    pattern_now = "{0,1,2,3,...,255}";
                }

                progressBar1.Value = 0;
                progressBar2.Value = 0;

                LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->Now Select Pattern: " + pattern_now);
                log_pattern = pattern_now;
                if (isfinish == false && isPass != false)
                {
                    try
                    {
                        label1.Text = "Write pattern to memory :" + pattern_now;
                        label4.Text = "Verify pattern:" + pattern_now;
                        LogDebug.Log.d("[RAM][DoTest] Start test: Available_size = " + Available_size.ToString() + "; test_count = " + rangeCount.ToString() + "; test range = " + Test_Range.ToString());

                        if (rangeCount <= 1)       //Number < 200
                        {
                            LogDebug.Log.d("[RAM][DoTest] Small memory so directly to test all memory (0 ~ Available_size)");
                            // In the single-range path, the whole block range 0 to Available_size
                            // is written and then verified, and progress is counted only once both
                            // have passed.
                            isPass = WriteOneRangeMemory(0, Available_size, ALLOCATE_BLOAK_SIZE, myByte_pattern);
                            if (isPass == true)
                            {
                                LogDebug.Log.d("[RAM][DoTest] call VerifyOneRangeMemory(0, Available_size, blockSize, myByte_pattern);");
                                isPass = VerifyOneRangeMemory(0, Available_size, ALLOCATE_BLOAK_SIZE, myByte_pattern);
                            }

                            Steps_Minor += Steps_Minor2;  //Calculate Progress Steps
                            if (isPass == true)
                            {
                                // Combines the finished cycles with this cycle's share. For
                                // example, in cycle 2 of 3 with Steps_Minor at 50, (50 + 100) / 3
                                // gives about 50 percent overall.
                                total_progress = Steps_Minor + ((Count - 1) * 100);
                                total_progress = total_progress / total_count;
                                progressBar3.Value = (int)total_progress;
                                if (m_TestProgressEvent != null)
                                {
                                    LogDebug.Log.d("[RAM][DoTest][Send Progress Event] new progress value 1= " + total_progress.ToString("0.0000"));
                                    if (_Flag_IsCancelResult == false)
                                    {
                                        m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, (float)total_progress, _cycle,
                                            Count, 0, pattern_now, "Test Result: Memory Test is Pass!" + pattern_now, DiagnosticEvent.TestProgressEventArgs.TestStatus.Testing));
                                    }
                                }
                            }
                        }
                        else    //Number > 200
                        {
                            LogDebug.Log.d("[RAM][DoTest] Large memory so divide the memory into multi range => Total ranges = " + rangeCount.ToString());

                            //----------Write memory to each rangeCount----------
                            for (int i = 0; i < rangeCount; i++)
                            {
                                // Ranges are half-open block intervals of Test_Range blocks, and
                                // the last one stretches to Available_size to absorb the
                                // remainder. For example, 1050 blocks in 100-block ranges makes
                                // the tenth range 900 to 1050.
                                int Start = i * Test_Range;
                                int End = i + 1;

                                if (End < rangeCount)
                                {
                                    End *= Test_Range;
                                }
                                else
                                {
                                    End = Available_size;
                                }

                                isPass = WriteOneRangeMemory(Start, End, ALLOCATE_BLOAK_SIZE, myByte_pattern);

                                // WriteOneRangeMemory returns true even when it stopped early on a
                                // break request, so the flag is checked before its result is
                                // trusted.
                                if (IsBreakTest == true)
                                {
                                    LogDebug.Log.w("[RAM][DoTest] Call WriteOneRangeMemory(): IsBreakTest = TRUE  => Is_Pass = " + isPass.ToString());
                                    break;
                                }

                                if (isPass == true)
                                {
                                    Steps_Minor += Steps_Minor2;  //Calculate Progress Steps
                                    total_progress = Steps_Minor + ((Count - 1) * 100);
                                    total_progress = total_progress / total_count;
                                    progressBar3.Value = (int)total_progress;
                                    if (m_TestProgressEvent != null)
                                    {
                                        // During the write phase, progress events are sent only
                                        // once the overall value passes 1 percent. The bar itself
                                        // is still updated.
                                        if (total_progress > 1)
                                        {
                                            LogDebug.Log.d("[RAM][DoTest][Send Progress Event] new progress value 2 = " + total_progress.ToString("0.0000"));
                                            if (_Flag_IsCancelResult == false)
                                            {
                                                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, (float)total_progress, _cycle,
                                                    Count, 0, pattern_now, "Test Result: Memory Test is Pass!" + pattern_now, DiagnosticEvent.TestProgressEventArgs.TestStatus.Testing));
                                            }
                                        }
                                    }

                                }
                                else    //if (isPass == false)
                                {
                                    LogDebug.Log.w("[RAM][DoTest] Call WriteOneRangeMemory() return fail => Is_Pass = FALSE");
                                    break;
                                }
                            }
                            //----------END: Write memory to each rangeCount----------

                            //----------Verify memory=done this pattern----------
                            if (IsBreakTest == false)
                            {
                                // Verification starts only after every range of this pattern has
                                // been written, so each byte is checked after the whole pattern is
                                // in memory.
                                if (isPass == true)     //Write Memory is Pass
                                {
                                    for (int i = 0; i < rangeCount; i++)
                                    {
                                        int Start = i * Test_Range;
                                        int End = i + 1;
                                        if (End < rangeCount)
                                        {
                                            End *= Test_Range;
                                        }
                                        else
                                        {
                                            End = Available_size;
                                        }

                                        // A mismatch also sets IsBreakTest inside
                                        // VerifyOneRangeMemory, so the break check just below ends
                                        // this loop, and the check after the try ends the pattern
                                        // loop.
                                        isPass = VerifyOneRangeMemory(Start, End, ALLOCATE_BLOAK_SIZE, myByte_pattern);

                                        if (IsBreakTest == true)
                                        {
                                            LogDebug.Log.w("[RAM][DoTest] Call VerifyOneRangeMemory(): IsBreakTest = TRUE  => Is_Pass = " + isPass.ToString());
                                            break;
                                        }

                                        if (isPass == true)     //Verify Memory is Pass
                                        {
                                            Steps_Minor += Steps_Minor2;  //Calculate Progress Steps
                                            total_progress = Steps_Minor + ((Count - 1) * 100);
                                            total_progress = total_progress / total_count;
                                            progressBar3.Value = (int)total_progress;
                                            if (m_TestProgressEvent != null)
                                            {
                                                LogDebug.Log.d("[RAM][DoTest][Send Progress Event] new progress value 3= " + total_progress.ToString("0.0000"));
                                                if (_Flag_IsCancelResult == false)
                                                {
                                                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, (float)total_progress, _cycle,
                                                        Count, 0, pattern_now, "Test Result: Memory Test is Pass!" + pattern_now, DiagnosticEvent.TestProgressEventArgs.TestStatus.Testing));
                                                }
                                            }
                                        }
                                        else    //Verify Memory is Fail
                                        {
                                            LogDebug.Log.w("[RAM][DoTest] Call VerifyOneRangeMemory() return fail => Is_Pass = FALSE");
                                            break;
                                        }
                                    }
                                }
                            }
                            //----------END: Verify memory=done this pattern----------
                        }

                        LogDebug.Log.d("[RAM][DoTest][One Pattern Finish] Write progress total (= memory size)  = " + progressBar1.Value.ToString());
                        LogDebug.Log.d("[RAM][DoTest][One Pattern Finish] Verify progress total (= memory size) = " + progressBar2.Value.ToString());
                    }
                    catch (Exception e5)
                    {
                        isPass = false;
                        LogDebug.Log.w("RAM->RAMMemTest.cs: DoTest() function ->Can't Write or Verify pattern in memory :" + pattern_now, e5);
                        break;
                    }

                    // iResult counts the patterns that passed. The cycle passes only if it reaches
                    // 6.
                    if (isPass == true)
                    {
                        LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->Test Result: Memory Test is Pass!" + pattern_now);
                        label2.Text = "Test Result: Memory Test is Pass!" + pattern_now;
                        label4.Text = "Verify pattern:";
                        iResult++;
                    }
                    else
                    {
                        LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->Test Result: Memory Test is Fail!" + pattern_now);
                        label2.Text = "Test Result: Memory Test is fail!";
                        label4.Text = "Verify pattern:";
                    }

                    // Stops the pattern loop on a user break or on the first failed pattern,
                    // leaving iResult below 6.
                    if (IsBreakTest == true || isPass == false)
                    {
                        break;
                    }
                    patIndex++;
                }
                else
                {
                    try
                    {
                        int i = 0, j = 0;
                        label1.Text = "Write pattern to memory :" + pattern_now;
                        // Writes a repeating counter that runs 0 through 254 and wraps when it
                        // reaches 0xFF. The verify in the finally block regenerates the same
                        // sequence from zero.
                        for (j = 0; j < Available_size; ++j)
                        {
                            progressBar1.Value += progressBar1.Step;
                            for (int k = 0; k < ALLOCATE_BLOAK_SIZE; k++)
                            {
                                handles[j][k] = (byte)i;
                                i++;
                                if (i == 0xFF) i = 0;
                                if (IsBreakTest == true)
                                {
                                    break;
                                }

                            }
                            if (IsBreakTest == true)
                            {
                                break;
                            }

                        }
                    }
                    finally
                    {
                        int i = 0, j = 0;
                        label4.Text = "Verify pattern:" + pattern_now;

                        for (j = 0; j < Available_size; ++j)
                        {
                            progressBar2.Value += progressBar2.Step;
                            for (int k = 0; k < ALLOCATE_BLOAK_SIZE; k++)
                            {
                                if (handles[j][k] != (byte)i)
                                {
                                    isPass = false;
                                    break;
                                }
                                i++;
                                if (i == 0xFF) i = 0;
                                if (IsBreakTest == true)
                                {
                                    break;
                                }
                            }
                            if (IsBreakTest == true)
                            {
                                break;
                            }
                        }


                    }
                    try
                    {

                    }
                    finally
                    {
                        if (isPass == true)
                        {
                            label2.Text = "Pattern Test Result: Pattern Test is Pass!" + pattern_now;
                            iResult++;
                        }
                        else
                        {
                            label2.Text = "Pattern Test Result: Pattern Memory Test is Fail!";
                        }
                    }

                    if (!isPass)
                    {
                        break;
                    }
                    patIndex++;
                }



            }

            try
            {
                // Only a cycle in which all six patterns passed counts as a pass. A cancelled or
                // failed cycle ends with isPass false regardless of its earlier value.
                if (iResult == 6)
                {
                    //Patern test complete,free memory and return after free;
                    LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest(Free Memory & Check Status) function ->All Patern Test is Pass");
                    label6.Text = "All Patern Test is Pass";
                    isPass = true;
                }
                else
                {
                    LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest(Free Memory & Check Status) function ->Patern Test is Fail");
                    label6.Text = "Patern Test is Fail";
                    isPass = false;
                }

                // Frees exactly the Available_size blocks kept after trimming. Any exception here
                // is logged and does not change the returned result.
                for (int i = 0; i < Available_size; ++i)
                {
                    Marshal.FreeHGlobal(new IntPtr(handles[i]));
                }

            }
            catch (Exception e1)
            {
                LogDebug.Log.w("RAM->RAMMemTest.cs: DoTest(Free Memory & Check Status) function ->Can't Free memory", e1);
            }

            return (isPass);

        }


        /// <summary>
        /// Clears the break flag left by any earlier stop, so the loops in DoTest run.
        /// </summary>
        private void TestFunction()
        {
            LogDebug.Log.t("RAM->RAMMemTest.cs: TestFunction() function");
            IsBreakTest = false;
            Thread_RunMemoryTest();
        }

        /// <summary>
        /// Sends a 0 percent Testing event, then runs DoTest for cycles 1 to _cycle and stops at
        /// the first failure. A cancelled run only sets DialogResult to Cancel. Otherwise it sends
        /// one final event: Pass, NotSupported when memory was too small, or Failed naming
        /// log_pattern. The form then closes.
        /// </summary>
        void Thread_RunMemoryTest()
        {
            //starting execution
            Etime = new ADCommonType.ExecutionTime();

            if (m_TestProgressEvent != null)
            {
                LogDebug.Log.d("[RAM][DoTest][Send Progress Event] new progress value 4 = ");
                if (_Flag_IsCancelResult == false)
                {
                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, 0, _cycle, 0, 0, "", string.Empty, DiagnosticEvent.TestProgressEventArgs.TestStatus.Testing));
                }
            }

            for (int count = 0; count < _cycle; count++)
            {
                // DoTest frees its blocks before returning, so each cycle queries free memory and
                // allocates again from scratch.
                bool isPass = DoTest(count + 1, _cycle);

                if (!isPass)
                {
                    PassAllCycle = false;
                    break;
                }
            }

            if (_Flag_IsCancelResult == true)
            {
                LogDebug.Log.d("[RAM][Test Complete] Test Result = CANCEL (Cancel event and All Done event were sent by MemoryManager)");
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                // Maps the overall outcome to the form's result: Yes when every cycle passed and
                // No otherwise.
                DialogResult = (PassAllCycle ? DialogResult.Yes : DialogResult.No);
                if (PassAllCycle)
                {

                    LogDebug.Log.d("[RAM][Test Complete] Test Result = PASS");

                    // Memory that was too small counts as passed but is reported as NotSupported.
                    // The message includes the last computed Available_size in MB.
                    if (Is_notenoughmem)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, 100, _cycle,
                          _cycle, 0, "Work", "Test Result: Free memory is not enough to run this test item (now memory can test :" + Available_size + "MB)", DiagnosticEvent.TestProgressEventArgs.TestStatus.NotSupported, Etime));
                    }
                    else
                    {
                        Etime.m_EndTime = DateTime.Now;
                        m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, 100, _cycle,
                          _cycle, 0, "Work", string.Empty, DiagnosticEvent.TestProgressEventArgs.TestStatus.Pass, Etime));
                    }
                }
                else
                {
                    Etime.m_EndTime = DateTime.Now;
                    LogDebug.Log.d("[RAM][Test Complete] Test Result = FAIL");
                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, 100, _cycle,
                          _cycle, 0, "Work", "Test Result: Memory Test is Failed! It failed by pattern:" + log_pattern, DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed, Etime));
                }
            }
            Close();
        }



        /// <summary>
        /// The entire test, including every cycle, runs inside this Load handler, and the handler
        /// returns only after the form has been closed.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            LogDebug.Log.t("RAM->RAMMemTest.cs: Form1_Load() function");
            TestFunction();
        }

        /// <summary>
        /// The Stop button frees the blocks and then cancels. Cancel_Process calls Free_Memory
        /// again, but handles is already null by then, so that second call frees nothing.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Free_Memory();
            Cancel_Process();
        }
        /// <summary>
        /// Sets the cancel flag before closing, so OnClosed sends the Cancelled event and
        /// Thread_RunMemoryTest skips its own result events.
        /// </summary>
        public void Cancel_Process()
        {
            LogDebug.Log.t("RAM->RAMMemTest.cs: Cancel_Process() function");
            _Flag_IsCancelResult = true;
            IsBreakTest = true;
            Free_Memory();
            Close();
        }

        /// <summary>
        /// Frees Available_size blocks from handles and then drops the array. This relies on
        /// Available_size matching the number of held blocks, and any exception is logged and
        /// swallowed.
        /// </summary>
        public unsafe void Free_Memory()
        {
            LogDebug.Log.t("RAM->RAMMemTest.cs: Free_Memory() function");
            try
            {
                if (handles != null)
                {
                    for (int i = 0; i < Available_size; i++)
                    {
                        Marshal.FreeHGlobal(new IntPtr(handles[i]));
                    }
                }
                handles = null;
            }
            catch (Exception e1)
            {
                LogDebug.Log.w("RAM->RAMMemTest.cs: Free_Memory() function->Can't Free memory", e1);
            }
        }

        /// <summary>
        /// Fills the blocks from start_addr up to, but not including, end_addr with MbSize copies
        /// of the pattern, one bar step per block. It returns false only when an exception occurs,
        /// and a break request ends it early with true.
        /// </summary>
        unsafe bool WriteOneRangeMemory(int start_addr, int end_addr, int MbSize, byte mByte_pattern)
        {
            bool isPass = true;
            try
            {
                for (int j = start_addr; j < end_addr; j++)
                {
                    progressBar1.Value += progressBar1.Step;

                    for (int k = 0; k < MbSize; k++)
                    {
                        handles[j][k] = mByte_pattern;
                        if (IsBreakTest == true)
                        {
                            break;
                        }
                    }

                    if (IsBreakTest == true)
                    {
                        break;
                    }
                }
            }
            catch (Exception e5)
            {
                isPass = false;
                LogDebug.Log.w("[RAM][WriteOneRangeMemory] Can't Write pattern in memory: mByte_pattern = " + mByte_pattern.ToString()
                    + "; Exception error = " + e5.ToString());
            }
            return isPass;
        }

        /// <summary>
        /// Checks every byte of the blocks from start_addr up to end_addr against the pattern, one
        /// bar step per block. The first mismatch returns false and raises IsBreakTest, which stops
        /// the remaining ranges and patterns as well.
        /// </summary>
        unsafe bool VerifyOneRangeMemory(int start_addr, int end_addr, int MbSize, byte mByte_pattern)
        {
            bool isPass = true;
            try
            {
                for (int j = start_addr; j < end_addr; j++)
                {
                    progressBar2.Value += progressBar2.Step;

                    for (int k = 0; k < MbSize; k++)
                    {
                        if (handles[j][k] != mByte_pattern)
                        {
                            isPass = false;
                            IsBreakTest = true;    //break all do if Verify have any error
                            LogDebug.Log.d("[RAM][VerifyOneRangeMemory] Find out one byte != pattern : Memory addr = " + (start_addr + j).ToString());
                            break;
                        }
                        if (IsBreakTest == true)
                        {
                            break;
                        }
                    }
                    if (IsBreakTest == true)
                    {
                        break;
                    }
                }
            }
            catch (Exception e5)
            {
                isPass = false;
                LogDebug.Log.w("[RAM][VerifyOneRangeMemory] Can't verify the pattern in memory: mByte_pattern = " + mByte_pattern.ToString() 
                    + "; Exception error = " + e5.ToString());
            }
            return isPass;
        }

        /// <summary>
        /// Connects to the local root\cimv2 namespace and returns false if any processor reports an
        /// AddressWidth of 64. It returns true otherwise, including when the query returns no
        /// processors.
        /// </summary>
        public bool CheckOSVer()
        {
            ObjectQuery query_str;
            bool is_x86 = true;
            ManagementScope scope = new ManagementScope();
            scope.Path = new ManagementPath("\\\\.\\root\\cimv2");
            scope.Connect();
            query_str = new ObjectQuery("SELECT * FROM Win32_Processor");

            ManagementObjectSearcher ramQuery = new ManagementObjectSearcher(scope, query_str);
            if (ramQuery != null)
            {
                foreach (ManagementObject managementObject in ramQuery.Get())
                {
                    if (managementObject.GetPropertyValue("AddressWidth").ToString().Trim() == "64")
                    {
                        is_x86 = false;
                    }
                }

            }

            return is_x86;
        }

        /// <summary>
        /// Disposes the designer component container, if one exists, before the base form releases
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the progress, status and Stop controls and wires the Stop button and the Load
        /// event. Opacity starts at 0, so the form is never visible while the test sets itself up.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            progressBar1 = new ProgressBar();
            label4 = new Label();
            progressBar2 = new ProgressBar();
            label5 = new Label();
            label6 = new Label();
            label7 = new Label();
            button1 = new Button();
            progressBar3 = new ProgressBar();
            SuspendLayout();
            // 
            // label1
            // 
            label1.Location = new Point(12, 112);
            label1.Name = "label1";
            label1.Size = new Size(248, 37);
            label1.TabIndex = 1;
            label1.Text = "Write pattern to memory";
            // 
            // label2
            // 
            label2.Location = new Point(12, 312);
            label2.Name = "label2";
            label2.Size = new Size(324, 55);
            label2.TabIndex = 2;
            label2.Text = "Pattern Test Result";
            // 
            // label3
            // 
            label3.Location = new Point(13, 57);
            label3.Name = "label3";
            label3.Size = new Size(248, 37);
            label3.TabIndex = 3;
            label3.Text = "Available Physical Memory";
            // 
            // progressBar1
            // 
            progressBar1.Location = new Point(15, 152);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(246, 23);
            progressBar1.Style = ProgressBarStyle.Continuous;
            progressBar1.TabIndex = 4;
            // 
            // label4
            // 
            label4.Location = new Point(12, 214);
            label4.Name = "label4";
            label4.Size = new Size(248, 37);
            label4.TabIndex = 5;
            label4.Text = "Verify pattern ";
            // 
            // progressBar2
            // 
            progressBar2.BackColor = SystemColors.Control;
            progressBar2.Location = new Point(15, 254);
            progressBar2.Name = "progressBar2";
            progressBar2.Size = new Size(245, 23);
            progressBar2.Style = ProgressBarStyle.Continuous;
            progressBar2.TabIndex = 6;
            // 
            // label5
            // 
            label5.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            label5.Location = new Point(12, 367);
            label5.Name = "label5";
            label5.Size = new Size(324, 25);
            label5.TabIndex = 8;
            label5.Text = "Final Result:";
            // 
            // label6
            // 
            label6.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            label6.Location = new Point(12, 410);
            label6.Name = "label6";
            label6.Size = new Size(248, 25);
            label6.TabIndex = 9;
            // 
            // label7
            // 
            label7.Location = new Point(13, 3);
            label7.Name = "label7";
            label7.Size = new Size(248, 37);
            label7.TabIndex = 10;
            label7.Text = "Progress";
            // 
            // button1
            // 
            button1.Location = new Point(267, 17);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 11;
            button1.Text = "Stop";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // 
            // progressBar3
            // 
            progressBar3.ForeColor = SystemColors.MenuHighlight;
            progressBar3.Location = new Point(14, 17);
            progressBar3.Name = "progressBar3";
            progressBar3.Size = new Size(246, 23);
            progressBar3.TabIndex = 12;
            // 
            // RAMMemTest
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(348, 451);
            Controls.Add(progressBar3);
            Controls.Add(button1);
            Controls.Add(label7);
            Controls.Add(label6);
            Controls.Add(label5);
            Controls.Add(progressBar2);
            Controls.Add(label4);
            Controls.Add(progressBar1);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(label1);
            MaximizeBox = false;
            MaximumSize = new Size(364, 490);
            Name = "RAMMemTest";
            Opacity = 0D;
            Text = "RAMTest";
            Load += new EventHandler(Form1_Load);
            ResumeLayout(false);
        }

    }
}
