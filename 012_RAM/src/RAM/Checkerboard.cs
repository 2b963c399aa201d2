/*
 * Runs a checkerboard RAM test inside a hidden Windows Forms form. When the form loads, the test
 * repeats for the configured number of cycles. Each cycle reads free physical memory through WMI,
 * allocates most of it as 1 MB unmanaged blocks, writes the alternating bit patterns 01010101 and
 * 10101010 over every byte, and reads each pattern back. Progress and the final Pass, Warning,
 * Failed or Cancelled status go out through the TestProgressEventHandler delegate given to the
 * constructor. DoTest, the write and verify helpers and Free_Memory all share the handles array
 * and Available_size. IsBreakTest is a shared stop flag, set by closing, cancelling or a verify
 * mismatch.
 */
using System;
using System.Windows.Forms;
using System.Management;
using System.Drawing;

// Diagnostic plugin
using DiagnosticEvent;
using ADCommonType;
using LogDebug; 


using System.Runtime.InteropServices;


namespace RAM
{
    /// <summary>
    /// The form only hosts the test and its lifecycle: DoTest makes it invisible, the Load event
    /// starts the run, and Close ends it and triggers the cancel report in OnClosed.
    /// </summary>
    public class Checkerboard : System.Windows.Forms.Form
    {
        #region ========== Constant & Parameter Declaration ==========
        /// <summary>
        /// Number of test cycles; the constructor turns 0 or -1 into 1, so at least one cycle
        /// always runs.
        /// </summary>
        private int _cycle = 0;
        /// <summary>
        /// Receives every progress and final-status report; calls at the end of a run and in
        /// OnClosed do not check it for null.
        /// </summary>
        private DiagnosticEvent.TestProgressEventHandler m_TestProgressEvent = null;
        private DiagnosticEvent.TestAllDoneEventHandler m_TestAllDoneEvent = null;

        private string Fuctiontype = null;
        private string m_Type = null;
        public string Device_Name = null;
        public string log_pattern = null;

        public bool Is_x86 = false;
        /// <summary>
        /// AntiDiskIo value that selects the plain 80 percent sizing rule in DoTest.
        /// </summary>
        int DiskIO_Mode = 0;
        /// <summary>
        /// This flag and Is_DiskIO_Mode record which sizing rule produced Allocate_size, so the
        /// not-enough-memory check knows which threshold applies.
        /// </summary>
        public bool Is_Anti_DiskIO_Mode = false;
        public bool Is_DiskIO_Mode = false;

        public ADCommonType.ExecutionTime Etime;

        /// <summary>
        /// Set only by Cancel_Process; while true, no Testing events are sent, the final result
        /// becomes DialogResult.Cancel, and OnClosed sends the Cancelled event.
        /// </summary>
        private bool _Flag_IsCancelResult = false;
        private bool PassAllCycle = true;
        private bool IsBreakTest = false;
        /// <summary>
        /// Chosen sizing mode from the constructor, compared against DiskIO_Mode (0) and
        /// Anti_DiskIO_Mode (1).
        /// </summary>
        int AntiDiskIo=-1;
        int Anti_DiskIO_Mode=1;
        /// <summary>
        /// One pointer per 1 MB block from Marshal.AllocHGlobal, so an index is a megabyte number
        /// within the tested memory.
        /// </summary>
        private unsafe byte*[] handles;
        /// <summary>
        /// Size in MB: first the WMI free-memory figure, then lowered after each allocation
        /// failure, and finally set to the number of blocks kept in handles, which every free loop
        /// relies on.
        /// </summary>
        private int Available_size;
        private int Allocate_size;
        private bool isSuccessAllocate;
        /// <summary>
        /// Set when too little memory is free; DoTest then returns true, so the cycle is not a
        /// failure and the final report becomes a Warning.
        /// </summary>
        public bool Is_notenoughmem;

        private System.ComponentModel.IContainer components = null;

        #endregion

        #region ========== Event handling function ==========
        /// <summary>
        /// Closing always raises IsBreakTest so any running byte loop stops at its next check; a
        /// cancelled run also gets its Cancelled report here at 100 percent, with both cycle counts
        /// equal to _cycle.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            LogDebug.Log.t("RAM->RAMMemTest.cs: OnClosed function");
            IsBreakTest = true;
            if (_Flag_IsCancelResult)
            {
                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, 100, _cycle, _cycle, 0, "Checkerboard Test", "Cancelled by user", TestProgressEventArgs.TestStatus.Cancelled, Etime));
            }
            base.OnClosed(e);
        }
        #endregion

        #region ========== CheckerboardTest initialize ==========

        /// <summary>
        /// Stores the callbacks and identity strings used in every TestProgressEventArgs;
        /// temp_AntiDiskIo picks the memory sizing rule in DoTest.
        /// </summary>
        public Checkerboard(int cycle,DiagnosticEvent.TestProgressEventHandler m_TestProgressEvent_temp, string Functiontype_temp, string m_Type_temp, string _m_name, DiagnosticEvent.TestAllDoneEventHandler m_TestAllDoneEvent_temp, int temp_AntiDiskIo)
        {
            LogDebug.Log.t("RAM->CheckerboardTest.cs: CheckerboardTest() function");
            InitializeComponent();
            m_TestAllDoneEvent = m_TestAllDoneEvent_temp;
            m_TestProgressEvent = m_TestProgressEvent_temp;
            Fuctiontype = Functiontype_temp;
            m_Type = m_Type_temp;
            _cycle = cycle;
            Device_Name = _m_name;
            AntiDiskIo = temp_AntiDiskIo;
            if (_cycle == 0 || _cycle == -1)
            {
                _cycle = 1;
            }

            // Turns off the Windows Forms check that throws when a control is used from a thread
            // other than the one that created it.
            Control.CheckForIllegalCrossThreadCalls = false;

            // Is_x86 is true unless some processor reports a 64-bit address width; DoTest uses it
            // to cap allocation near 4 GB after a failure.
            Is_x86 = CheckOSVer();

            Is_x86 = Is_x86;
        }

        #endregion

        #region ========== DoingTest function ==========
        /// <summary>
        /// Runs one cycle. Count is the 1-based cycle number and total_count the cycle total, both
        /// used only to scale progress. Returns true when both patterns pass or when memory is too
        /// small to test, and false otherwise.
        /// </summary>
        unsafe private bool DoTest(int Count, int total_count)
        {
            LogDebug.Log.t("RAM->CheckerboardTest.cs: DoTest() function");
            // Makes the host form invisible for the whole test, since it has no visible content.
            this.Opacity = 0;
            this.ShowInTaskbar = false;
            this.Hide();

            bool Is_Pass = true;
            int number = 0;
            int Pass_Pattern = 0;

            int removeMemory_temp = 0;
            double progress_value = 0;
            bool testsuccess = true;

            bool outOfMemory = false;

            // Each handle covers exactly 1 MB, matching Available_size being counted in MB.
            int blockSize = 1024 * 1024;
            Available_size = 0;
            Allocate_size = 0;

            // Win32_OperatingSystem reports FreePhysicalMemory in KB, so dividing by 1024 gives MB
            // (8,388,608 KB becomes 8192 MB); if several rows came back, the last one would win.
            ObjectQuery Memquery = new ObjectQuery("Select * from Win32_OperatingSystem");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(Memquery);
            if (searcher != null)
            {
                foreach (ManagementObject share in searcher.Get())
                {
                    // the closing 0 of the following functions: KiloBytes --> MegaBytes
                    Available_size = Convert.ToInt32(share["FreePhysicalMemory"]) / 1024;
                    LogDebug.Log.d("RAM->CheckerboardTest.cs: DoTest() function ->QUERY WMI Available memory size: " + Available_size);
                }
            }

            {

                string print_pattern = "";
                {

                    int mCountMemory = 0;

                    isSuccessAllocate = false;

                    {
                        // Retries allocation until one attempt succeeds; each OutOfMemoryException
                        // lowers Available_size first, and any other exception fails the cycle.
                        while (true)
                        {
                            try
                            {
                                LogDebug.Log.d("RAM->CheckerboardTest.cs: DoTest() function -> Available memory size: " + Available_size);
                                if (AntiDiskIo == Anti_DiskIO_Mode)
                                {
                                    LogDebug.Log.d("RAM->CheckerboardTest.cs: DoTest() function ->Anti_DiskIO_Mode");

                                    // With 600 MB or less free, this mode falls back to the 80
                                    // percent rule and marks itself as DiskIO mode, so the 10 MB
                                    // threshold applies later.
                                    if (Available_size <= 600)
                                    {
                                        double temp = Available_size;
                                        // Keeps 80 percent of free memory, for example 500 MB free
                                        // gives 400 MB.
                                        Allocate_size = (int ) (temp * 0.80);
                                        if (Allocate_size >= 14336)
                                        {
                                            // This reduces Allocate_size to (int)(Allocate_size *
                                            // 0.98) for 14336 MB and above; for example 16000
                                            // becomes 15680.
                                            Allocate_size -= Allocate_size - (int)((Allocate_size)*0.98);
                                        }
                                        Is_Anti_DiskIO_Mode = false;
                                        Is_DiskIO_Mode = true;
                                    }
                                    else
                                    {
                                        // Leaves one fifth of free memory untouched, but never
                                        // less than 600 MB: 2000 MB free reserves 600 and
                                        // allocates 1400, while 10000 MB free reserves 2000 and
                                        // allocates 8000.
                                        removeMemory_temp = Available_size / 5;
                                        if (removeMemory_temp < 600)
                                        {
                                            removeMemory_temp = 600;
                                        }
                                        Allocate_size = Available_size - removeMemory_temp;
                                        Is_Anti_DiskIO_Mode = true;
                                        Is_DiskIO_Mode = false;
                                    }
                                    LogDebug.Log.d("RAM->CheckerboardTest.cs: DoTest() function ->Anti_DiskIO_Mode Testing Ram Size:" + Available_size);
                                }
                                else if (AntiDiskIo == DiskIO_Mode)
                                {
                                    LogDebug.Log.d("RAM->CheckerboardTest.cs: DoTest() function ->DiskIO_Mode");
                                    // Same 80 percent and 98 percent rules as the small-memory
                                    // branch above; for 20000 MB free, 16000 drops to 15680.
                                    double y = Available_size;
                                    Allocate_size = (int) (y * 0.80);
                                    if (Allocate_size >= 14336)
                                    {
                                        Allocate_size -= Allocate_size - (int)((Allocate_size) * 0.98);
                                    }

                                    Is_Anti_DiskIO_Mode = false;
                                    Is_DiskIO_Mode = true;
                                }
                                LogDebug.Log.d("RAM->CheckerboardTest.cs: DoTest() function ->TRUE Allocated memory size: " + Allocate_size);

                                // The thresholds add removeMemory_temp back in, so they compare
                                // against roughly the memory that was free. Returning true here
                                // skips the test but counts the cycle as passed. For example, 12
                                // MB free in DiskIO mode gives 9, which is at most 10, so memory
                                // is not enough.
                                if (Is_DiskIO_Mode && (Allocate_size + removeMemory_temp) <= 10)
                                {
                                    Is_notenoughmem = true;
                                    return Is_notenoughmem;
                                }
                                else if (Is_Anti_DiskIO_Mode && (Allocate_size + removeMemory_temp) <= 600)
                                {
                                    Is_notenoughmem = true;
                                    return Is_notenoughmem;
                                }
                                // Allocates one block for every free megabyte, not just
                                // Allocate_size. If any AllocHGlobal throws OutOfMemoryException,
                                // the catch frees the blocks taken so far and the loop retries
                                // with a smaller Available_size.
                                handles = new byte*[Available_size];
                                for (int i = 0; i < Available_size; i++)
                                {
                                    mCountMemory = i;
                                    handles[i] = (byte*)Marshal.AllocHGlobal(blockSize);
                                }
                                // On the first full allocation, keeps only the first Allocate_size
                                // blocks and frees the rest. Setting Available_size to
                                // Allocate_size keeps later loops and Free_Memory within the kept
                                // blocks. For example, 1000 allocated with Allocate_size 800 frees
                                // blocks 800 to 999.
                                if (isSuccessAllocate == false)
                                {
                                    isSuccessAllocate = true;

                                    byte*[] NewHandle = new byte*[Allocate_size];
                                    for (int i = 0; i < Available_size; i++)
                                    {
                                        if (i >= Allocate_size)
                                        {
                                            Marshal.FreeHGlobal(new IntPtr(handles[i]));
                                        }
                                        else
                                        {
                                            NewHandle[i] = handles[i];
                                        }
                                    }
                                    handles = NewHandle;
                                    NewHandle = null;
                                    Available_size = Allocate_size;
                                    break;
                                }
                            }
                            catch (OutOfMemoryException e)
                            {
                                LogDebug.Log.t("[RAM][CheckerboardTest DoTest][Warning] Allocate memory space FAILED");
                                // mCountMemory is the index whose allocation threw, so this frees
                                // exactly the blocks allocated before it.
                                for (int i = 0; i < mCountMemory; i++)
                                {
                                    Marshal.FreeHGlobal(new IntPtr(handles[i]));
                                }

                                // On a 32-bit system the retry size is capped: this sets
                                // Available_size to 4096 - 100 = 3996, and the 10 MB step below
                                // then gives 3986.
                                if (Is_x86 && Available_size > 4096)
                                {
                                    LogDebug.Log.w("RAM->CheckerboardTest.cs: DoTest() function ->Is_x86 " + Is_x86);
                                    int current_RemoveMemory = Available_size - 4096;

                                    Available_size = Available_size - current_RemoveMemory - 100;
                                }
                                // sub additional 10 MB for safety
                                Available_size = Available_size - 10;
                                LogDebug.Log.t("[RAM][CheckerboardTest DoTest][Warning] Get new available size = " + Available_size);
                                handles = null;

                            }
                            catch (System.Exception exc)
                            {
                                // Non-memory allocation errors fail the cycle at once; Is_Pass
                                // false also skips the pattern loop below.
                                LogDebug.Log.w("RAM->CheckerboardTest.cs: DoTest() function ->Allocate Memory Fail!", exc);
                                Is_Pass = false;
                                break;
                            }
                        }

                        // Splits memory into ranges of 100 MB, or 200 MB above 4096 MB, so
                        // progress is reported per range. The last range takes the remainder: 1450
                        // MB gives 14 ranges, and the last one covers 1300 to 1450.
                        int Range_number_temp = 100;
                        int test_count = 0;
                        float progress_increse = 0;
                        float each_round_number = 0;

                        if (Available_size > 4096)
                        {
                            Range_number_temp = 200;
                        }
                        test_count = Available_size / Range_number_temp;
                        if (test_count <= 1)
                        {
                            // With at most one range, each pattern is a single step worth 50
                            // percent, so two patterns make up one cycle.
                            each_round_number = 50;
                        }
                        else
                        {
                            // Each range step is worth a share of the cycle's 100 percent, spread
                            // over 2 patterns times 2 passes (write and verify). This is integer
                            // division, so 14 ranges give 100 / 56 = 1.
                            each_round_number = 100 / (2 * test_count * 2);
                        }

                        // number 0 selects 01010101 and number 1 selects its bitwise complement
                        // 10101010, so every bit is tested holding both 0 and 1.
                        while (number <= 1 && Is_Pass)
                        {
                            byte mByte_pattern = System.Convert.ToByte("01010101", 2);
                            if (number == 0)
                            {
                                mByte_pattern = System.Convert.ToByte("01010101", 2);
                                print_pattern = "{01010101}";

                            }
                            else if (number == 1)
                            {
                                mByte_pattern = System.Convert.ToByte("10101010", 2);
                                print_pattern = "{10101010}";
                            }

                            LogDebug.Log.d("RAM->CheckerboardTest.cs: DoTest() function ->Now Select Pattern: " + print_pattern);
                            // Saved in a field so a failure report can name the last pattern
                            // tried.
                            log_pattern = print_pattern;

                            if (outOfMemory == false && Is_Pass)
                            {
                                try
                                {
                                    LogDebug.Log.d("[RAM][CheckerboardTest DoTest] Start test: Available_size = " + Available_size.ToString() + "; test_count = " + test_count.ToString() + "; test range = " + Range_number_temp.ToString());

                                    // At most one range: write and verify all memory in one step,
                                    // with verify skipped if the write threw.
                                    if (test_count <= 1)
                                    {// Small memory => directly test all memory
                                        LogDebug.Log.d("[RAM][CheckerboardTest DoTest] Small memory so directly to test all memory (0 ~ Available_size)");

                                        // Write Pattern
                                        testsuccess = WriteOneRangeMemory(0, Available_size, blockSize, mByte_pattern);
                                        // testsuccess = false: break this times test, but testsuccess = true: keep test
                                        if (testsuccess)
                                        {
                                            // Verify pattern
                                            LogDebug.Log.d("[RAM][CheckerboardTest DoTest] call VerifyOneRangeMemory(0, Available_size, blockSize, myByte_pattern);");
                                            testsuccess = VerifyOneRangeMemory(0, Available_size, blockSize, mByte_pattern);
                                        }
                                        // Cycle progress is scaled into overall progress: (step
                                        // total + (Count - 1) * 100) / total_count. For cycle 2 of
                                        // 3 after the first pattern this is (50 + 100) / 3 = 50.
                                        progress_increse += each_round_number;
                                        if (testsuccess)
                                        {
                                            progress_value = progress_increse + (Count - 1) * 100;
                                            progress_value = progress_value / total_count;
                                            if (m_TestProgressEvent != null)
                                            {
                                                LogDebug.Log.d("[RAM][CheckerboardTest DoTest][Send Progress Event] new progress value = " + progress_value.ToString("0.0000"));
                                                if (_Flag_IsCancelResult == false)
                                                {
                                                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, (float)progress_value, _cycle, Count, 0, print_pattern, "Test Result: Memory Test is Pass!" + print_pattern, TestProgressEventArgs.TestStatus.Testing));
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {// Large memory => Divde total memory into ranges test
                                        LogDebug.Log.d("[RAM][CheckerboardTest DoTest] Large memory so divide the memory into multi range => Total ranges = " + test_count.ToString());

                                        // Every range is written before any range is read back, so
                                        // the values are checked only after the whole allocation
                                        // has been written.
                                        for (int i = 0; i < test_count; i++)
                                        {
                                            // Range bounds are block indexes in MB; the last range
                                            // ends at Available_size so that no leftover blocks
                                            // are skipped.
                                            int start_idx = i * Range_number_temp;
                                            int end_idx = i + 1;
                                            if (end_idx < test_count)
                                            {
                                                end_idx = end_idx * Range_number_temp;
                                            }
                                            else
                                            {
                                                end_idx = Available_size;
                                            }
                                            // Write Pattern
                                            testsuccess = WriteOneRangeMemory(start_idx, end_idx, blockSize, mByte_pattern);
                                            // testsuccess = false: break this times test, but testsuccess = true: keep test
                                            if (IsBreakTest)
                                            {
                                                LogDebug.Log.w("[RAM][CheckerboardTest DoTest] Call WriteOneRangeMemory(): IsBreakTest = TRUE  => Is_Pass = " + testsuccess.ToString());
                                                break;
                                            }
                                            if (testsuccess)
                                            {
                                                progress_increse += each_round_number;
                                                double new_progress_value = progress_increse + (Count - 1) * 100;
                                                progress_value = new_progress_value / total_count;
                                                // During the write pass, events are sent only once
                                                // overall progress passes 1 percent.
                                                if (m_TestProgressEvent != null && progress_value > 1.0)
                                                {
                                                    if (_Flag_IsCancelResult == false)
                                                    {
                                                        m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, (float)progress_value, _cycle, Count, 0, print_pattern, "Test Result: Memory Test is Pass!" + print_pattern, TestProgressEventArgs.TestStatus.Testing));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                LogDebug.Log.w("[RAM][CheckerboardTest DoTest] Call WriteOneRangeMemory() return fail => Is_Pass = FALSE");
                                                break;
                                            }
                                        }// verify all range

                                        // The verify pass runs only if the write pass finished
                                        // every range without a stop request or an exception.
                                        if ((IsBreakTest == false))
                                        {
                                            if (testsuccess)
                                            {
                                                for (int i = 0; i < test_count; i++)
                                                {
                                                    int start_idx = i * Range_number_temp;
                                                    int end_idx = i + 1;
                                                    if (end_idx < test_count)
                                                    {
                                                        end_idx = end_idx * Range_number_temp;
                                                    }
                                                    else
                                                    {
                                                        end_idx = Available_size;
                                                    }
                                                    // Verify pattern
                                                    testsuccess = VerifyOneRangeMemory(start_idx, end_idx, blockSize, mByte_pattern);
                                                    // testsuccess = false: break this times test, but testsuccess = true: keep test
                                                    if (IsBreakTest)
                                                    {
                                                        LogDebug.Log.w("[RAM][CheckerboardTest DoTest] Call VerifyOneRangeMemory(): IsBreakTest = TRUE  => Is_Pass = " + testsuccess.ToString());
                                                        break;
                                                    }
                                                    if (testsuccess)
                                                    {
                                                        progress_increse += each_round_number;
                                                        double new_progress_value = progress_increse + (Count - 1) * 100;
                                                        progress_value = new_progress_value / total_count;
                                                        if (m_TestProgressEvent != null)
                                                        {
                                                            if (_Flag_IsCancelResult == false)
                                                            {
                                                                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, (float)progress_value, _cycle, Count, 0, print_pattern, "Test Result: Memory Test is Pass!" + print_pattern, TestProgressEventArgs.TestStatus.Testing));
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        LogDebug.Log.w("[RAM][CheckerboardTest DoTest] Call VerifyOneRangeMemory() return fail => Is_Pass = FALSE");
                                                        break;
                                                    }
                                                }// Verify all range
                                            }// testsuccess
                                        }// IsBreakTest == false
                                    }
                                }// try 
                                catch (System.Exception e)
                                {
                                    // Any exception while writing or verifying fails this pattern
                                    // and leaves the pattern loop, so the other pattern is not
                                    // run.
                                    testsuccess = false;
                                    LogDebug.Log.w("RAM->CheckerboardTest.cs: DoTest() function ->Can't Write or Verify pattern in memory :" + print_pattern, e);
                                    break;
                                }

                                // Pass_Pattern counts patterns that passed; the cycle passes only
                                // if both patterns reach it.
                                if (testsuccess)
                                {
                                    LogDebug.Log.d("RAM->CheckerboardTest.cs: DoTest() function ->Test Result: Memory Test is Pass!" + print_pattern);
                                    Pass_Pattern++;
                                }
                                else
                                {
                                    LogDebug.Log.d("RAM->CheckerboardTest.cs: DoTest() function ->Test Result: Memory Test is Fail!" + print_pattern);
                                }

                                // A stop request or failure ends the pattern loop early, which
                                // leaves Pass_Pattern below 2 and makes the cycle fail.
                                if (IsBreakTest || testsuccess == false)
                                {
                                    break;
                                }
                                number++;
                            }
                            else
                            {
                                try
                                {
                                    int pattern_index = 0;

                                    for (int i = 0; i < Available_size; i++)
                                    {
                                        for (int j = 0; j < blockSize; j++)
                                        {
                                            handles[i][j] = (byte)pattern_index;
                                            pattern_index++;
                                            if (pattern_index == 255)
                                            {
                                                pattern_index = 0;
                                            }
                                            if (IsBreakTest)
                                            {
                                                break;
                                            }
                                        }
                                        if (IsBreakTest)
                                        {
                                            break;
                                        }
                                    }
                                }
                                finally
                                {
                                    int temp_index1 = 0;
                                    for (int i = 0; i < Available_size; i++)
                                    {
                                        for (int j = 0; j < blockSize; j++)
                                        {
                                            if (handles[i][j] != (byte)temp_index1)
                                            {
                                                testsuccess = false;
                                                break;
                                            }
                                            temp_index1++;
                                            if (temp_index1 == 255)
                                            {
                                                temp_index1 = 0;
                                            }
                                            if (IsBreakTest)
                                            {
                                                break;
                                            }
                                        }
                                        if (IsBreakTest)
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
                                    if (testsuccess)
                                    {
                                        Pass_Pattern++;
                                    }
                                }

                                if (testsuccess == false)
                                {
                                    break;
                                }
                                number++;

                            }

                        }
                    }

                    try
                    {
                        // Exactly two passed patterns mean both 01010101 and 10101010 read back
                        // correctly.
                        if (Pass_Pattern == 2)
                        {
                            LogDebug.Log.d("RAM->CheckerboardTest.cs: DoTest(Free Memory & Check Status) function ->All Patern Test is Pass");
                            Is_Pass = true;
                        }
                        else
                        {
                            LogDebug.Log.d("RAM->CheckerboardTest.cs: DoTest(Free Memory & Check Status) function ->Patern Test is Fail");
                            Is_Pass = false;
                        }
                        // Frees every kept block; this depends on Available_size having been set
                        // to the trimmed block count.
                        for (int i = 0; i < Available_size; i++)
                        {
                            Marshal.FreeHGlobal(new IntPtr(handles[i]));
                        }
                    }
                    catch (System.Exception e)
                    {
                        LogDebug.Log.w("RAM->CheckerboardTest.cs: DoTest(Free Memory & Check Status) function ->Can't Free memory", e);
                    }

                    return Is_Pass;
                }
            }
        }

        #endregion

        #region ========== Main test function ==========
        /// <summary>
        /// Runs the whole test directly on the calling thread; from Form1_Load that is the thread
        /// handling the form's Load event.
        /// </summary>
        private void TestFunction()
        {
            LogDebug.Log.t("RAM->CheckerboardTest.cs: TestFunction() function");
            Thread_RunMemoryTest();
        }

        /// <summary>
        /// Checkerboard test thread
        /// </summary>
        private void Thread_RunMemoryTest()
        {
            // Start time of the run; m_EndTime is filled in just before the final event.
            Etime = new ADCommonType.ExecutionTime();
            if (m_TestProgressEvent != null && _Flag_IsCancelResult == false)
            {
                // An initial 0 percent Testing event announces the start before any memory is
                // touched.
                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, 0, _cycle, 0, 0, "", string.Empty, TestProgressEventArgs.TestStatus.Testing));
            }

            // Cycles run in order and stop at the first failing cycle; a not-enough-memory cycle
            // returns true and does not stop the loop.
            for (int i_time = 0; i_time < _cycle; i_time++)
            {

                bool Is_Pass = DoTest(i_time+1, _cycle);

                if (Is_Pass == false)
                {
                    this.PassAllCycle = false;
                    break;
                }
            }

            // A cancelled run sends no final report here; Cancel_Process set the flag, and
            // OnClosed sends the Cancelled event when the form closes.
            if (_Flag_IsCancelResult)
            {
                LogDebug.Log.d("[RAM][CheckerboardTest Test Complete] Test Result = CANCEL (Cancel event and All Done event were sent by MemoryManager)");
                this.DialogResult = DialogResult.Cancel;
            }
            else
            {
                // Yes means every cycle passed and No means some cycle failed; this is what a
                // caller of ShowDialog receives.
                this.DialogResult = (this.PassAllCycle) ? DialogResult.Yes : DialogResult.No;

                if (this.PassAllCycle)
                {
                    LogDebug.Log.d("[RAM][CheckerboardTest Test Complete] Test Result = PASS");

                    // Not enough memory still counts as a pass for DialogResult, but is reported
                    // as a Warning that includes the MB figure Available_size held when DoTest
                    // returned.
                    if (Is_notenoughmem)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        //Send progress event: Pass + Work Finish
                        m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, 100, _cycle, _cycle, 0, "Work", "Test Result: Free memory is not enough to run this test item (now memory can test :" + Available_size + "MB)", TestProgressEventArgs.TestStatus.Warning, Etime));

                    }
                    else
                    {
                        Etime.m_EndTime = DateTime.Now;
                        //Send progress event: Pass + Work Finish
                        m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, 100, _cycle, _cycle, 0, "Work", string.Empty, TestProgressEventArgs.TestStatus.Pass, Etime));

                    }
                }
                else
                {
                    // Send finish test result + Status
                    // Send progress event: Fail + Work Finish
                    Etime.m_EndTime = DateTime.Now;
                    LogDebug.Log.d("[RAM][CheckerboardTest Test Complete] Test Result = FAIL");
                    // The failure message names log_pattern, which is the pattern in progress when
                    // the failing cycle stopped.
                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, Device_Name, Fuctiontype, 100, _cycle, _cycle, 0, "Work", "Test Result: Memory Test is Failed! It failed by pattern:" + log_pattern, TestProgressEventArgs.TestStatus.Failed, Etime));
                }
            }

            // Call Close form
            this.Close();
        }
        #endregion

        #region ========== Empty space args Event ==========
        /// <summary>
        /// Wired to the form's Load event in InitializeComponent, so showing the form starts the
        /// test.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            LogDebug.Log.t("RAM->CheckerboardTest.cs: Form1_Load() function");
            TestFunction();
        }
        #endregion

        #region ========== Cancel function ==========
        /// <summary>
        /// The cancel flag and stop flag are set before freeing, so running loops stop at their
        /// next check and OnClosed sends the Cancelled report. The memory is then released and the
        /// form closed.
        /// </summary>
        public void Cancel_Process()
        {
            LogDebug.Log.t("RAM->CheckerboardTest.cs: Cancel_Process() function");
            _Flag_IsCancelResult = true;
            IsBreakTest = true;
            Free_Memory();

            // Call Close form
            this.Close();
        }

        /// <summary>
        /// Frees the first Available_size blocks and clears handles; any exception, including
        /// indexing a null handles array, is only logged.
        /// </summary>
        public unsafe void Free_Memory()
        {
            LogDebug.Log.t("RAM->CheckerboardTest.cs: Free_Memory() function");
            try
            {
                for (int i = 0; i < Available_size; i++)
                {
                    Marshal.FreeHGlobal(new IntPtr(handles[i]));
                }
                handles = null;
            }
            catch (System.Exception e)
            {
                LogDebug.Log.w("RAM->CheckerboardTest.cs: Free_Memory() function->Can't Free memory", e);
            }
        }
        #endregion

        #region ========== Memory access function ==========
        /// <summary>
        /// Writes the pattern into every byte of blocks start_addr to end_addr - 1, each MbSize
        /// bytes long. It returns false only when an exception occurs; a stop request returns true,
        /// so callers check IsBreakTest separately.
        /// </summary>
        unsafe private bool WriteOneRangeMemory(int start_addr, int end_addr, int MbSize, byte mByte_pattern)
        {
            bool IsSuccess = true;

            try
            {
                for (int i = start_addr; i < end_addr; i++)
                {
                    for (int j = 0; j < MbSize; j++)
                    {
                        handles[i][j] = mByte_pattern;

                        if (IsBreakTest)
                        {
                            break;
                        }
                    }
                    if (IsBreakTest)
                    {
                        break;
                    }
                }
            }
            catch (System.Exception e)
            {
                IsSuccess = false;
                LogDebug.Log.w("[RAM][CheckerboardTest WriteOneRangeMemory] Can't Write pattern in memory: mByte_pattern = " + mByte_pattern.ToString() + "; Exception error = " + e.ToString());
            }

            return IsSuccess;
        }

        /// <summary>
        /// Reads every byte of the given blocks and compares it with the pattern. The first
        /// mismatch returns false and sets IsBreakTest, which also stops the caller's range loop.
        /// An exception while reading also returns false.
        /// </summary>
        unsafe private bool VerifyOneRangeMemory(int start_addr, int end_addr, int MbSize, byte mByte_pattern)
        {
            bool IsSuccess = true;

            try
            {
                for (int i = start_addr; i < end_addr; i++)
                {
                    for (int j = 0; j < MbSize; j++)
                    {
                        if (handles[i][j] != mByte_pattern)
                        {
                            IsSuccess = false;
                            IsBreakTest = true;
                            LogDebug.Log.d("[RAM][CheckerboardTest VerifyOneRangeMemory] Find out one byte != pattern : Memory addr = " + (start_addr + i).ToString());
                            break;
                        }
                        if (IsBreakTest)
                        {
                            break;
                        }
                    }
                    if (IsBreakTest)
                    {
                        break;
                    }
                }
            }
            catch (System.Exception e)
            {
                IsSuccess = false;
                LogDebug.Log.w("[RAM][CheckerboardTest VerifyOneRangeMemory] Can't verify the pattern in memory: mByte_pattern = " + mByte_pattern.ToString() + "; Exception error = " + e.ToString());
            }

            return IsSuccess;
        }
        #endregion

        /// <summary>
        /// Queries each processor on the local root\cimv2 namespace and returns false if any
        /// reports an AddressWidth of 64. It returns true otherwise, including when the query
        /// yields no rows.
        /// </summary>
        public bool CheckOSVer()
        {

            ObjectQuery objquery;
            bool Is_32bitOS = true;

            ManagementScope managementScope = new ManagementScope();
            managementScope.Path = new ManagementPath(@"\\.\root\cimv2");
            managementScope.Connect();

            objquery = new ObjectQuery("SELECT * FROM Win32_Processor");
            ManagementObjectSearcher objManageObjSearcher = new ManagementObjectSearcher(managementScope, objquery);
            if (objManageObjSearcher != null)
            {
                foreach (ManagementObject share in objManageObjSearcher.Get())
                {
                    if (share.GetPropertyValue("AddressWidth").ToString().Trim() == "64")
                    {
                        Is_32bitOS = false;
                    }
                }
            }

            return Is_32bitOS;

        }

        /// <summary>
        /// Releases the designer component container, if one exists, before the base form disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides sizing the form, this attaches Form1_Load to Load; that handler is the only path
        /// in this class that starts the test.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "Checkerboard";
            this.Text = "Checkerboard";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }
    }
}
