/*
 * Runs a byte-pattern memory test inside a hidden form and reports results to another window by
 * posted messages. At load it calls DoTest once per cycle on the UI thread. Each call reads free
 * physical memory through WMI, allocates unmanaged 1 MiB blocks sized to a share of it, then
 * writes and reads back six byte patterns over those blocks. The handles array and Available_size
 * are shared by DoTest, the write and verify helpers and Free_Memory, and IsBreakTest stops every
 * loop once it is set. The outcome goes both into DialogResult and into a final message posted to
 * the window titled "Ram_Process".
 */
using System;
using System.Windows.Forms;
using System.Management;
using LogDebug;
using System.Runtime.InteropServices;

namespace RAM_TEST
{
    public partial class Full_Pattern : Form
    {
        /// <summary>
        /// WM_RAMProgress carries a percentage in wParam and the 1-based cycle number in lParam;
        /// the other three ids are posted once at the end with zero arguments to report pass, fail,
        /// or too little memory to test.
        /// </summary>
        private const int WM_RAMProgress = 277;
        private const int WM_RAMPASS = 278;
        private const int WM_RAMFAIL = 279;
        private const int WM_RAMNot = 280;
        /// <summary>
        /// Number of cycles; the constructor turns 0 and -1 into 1 and passes other values through
        /// unchanged.
        /// </summary>
        private int _cycle;
        private string Fuctiontype;	

        private string m_Type;


        public string Device_Name;
        /// <summary>
        /// Name of the pattern currently being written and verified, set at the start of each
        /// pattern step in DoTest.
        /// </summary>
        public string log_pattern;

        public bool Is_x86;
        /// <summary>
        /// Set when the computed allocation is below the mode's threshold; DoTest then returns true
        /// without testing, and the final message becomes WM_RAMNot instead of WM_RAMPASS.
        /// </summary>
        public bool Is_notenoughmem = false;
        /// <summary>
        /// Static, so one lookup serves every cycle; DoTest calls FindReceiver only while this is
        /// still zero.
        /// </summary>
        public static IntPtr receiverHandle = IntPtr.Zero;
        /// <summary>
        /// Set only by Cancel_Process; it makes OnClosed raise the base Closed event and makes the
        /// final result Cancel with no result message.
        /// </summary>
        private bool _Flag_IsCancelResult;

        /// <summary>
        /// DiskIO_Mode (0) and Anti_DiskIO_Mode (1) are the values AntiDiskIo is compared with; the
        /// two public flags record which sizing rule DoTest last applied.
        /// </summary>
        private int DiskIO_Mode = 0;
        public bool Is_Anti_DiskIO_Mode = false;
        public bool Is_DiskIO_Mode = false;

        /// <summary>
        /// Polled inside the byte loops and between ranges and patterns; set by Cancel_Process and
        /// by the first verify mismatch.
        /// </summary>
        private bool IsBreakTest = false;

        /// <summary>
        /// One pointer per 1 MiB block from AllocHGlobal; once allocation succeeds it holds exactly
        /// Available_size entries, and both release loops use Available_size as the count.
        /// </summary>
        unsafe private byte*[] handles;
        /// <summary>
        /// Guards the release loops in DoTest and Free_Memory so they do not free the same blocks
        /// at once.
        /// </summary>
        private readonly object handlesLock = new object();
        /// <summary>
        /// Sizes are in MiB, which is also a count of blocks since each block is 1 MiB.
        /// </summary>
        private int Available_size;
        private int Allocate_size;
        private bool isSuccessAllocate;

        /// <summary>
        /// Cleared by the first cycle whose DoTest returns false.
        /// </summary>
        private bool PassAllCycle = true;



        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        extern static bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        extern static IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Looks up the top-level window by its title only; if none exists receiverHandle stays
        /// zero.
        /// </summary>
        protected static void FindReceiver()
        {
            receiverHandle = FindWindow(null, "Ram_Process");
            int error1 = Marshal.GetLastWin32Error();

            Log.t("RAM->Full_Pattern.cs: FindReceiver() function:" + receiverHandle);

        }

        /// <summary>
        /// The base call, which raises the Closed event, is made only on the cancel path.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Log.t("RAM->RAMMemTest.cs: OnClosed function");
            if (_Flag_IsCancelResult == true) base.OnClosed(e);
        }

        /// <summary>
        /// Mode flag from the command line: 1 selects the reserve-based sizing, 0 the 80 percent
        /// sizing.
        /// </summary>
        private int AntiDiskIo = -1;
        private int Anti_DiskIO_Mode = 1;
        public Full_Pattern(int cycle, int temp_AntiDiskIo)
        {
            Log.t("RAM->Full_Pattern.cs: Full_Pattern() function");
            InitializeComponent();

            _cycle = cycle;
            AntiDiskIo = temp_AntiDiskIo;
            if (_cycle == 0 || _cycle == -1)
            {
                _cycle = 1;
            }
            Control.CheckForIllegalCrossThreadCalls = false;
            // Is_x86 later caps the allocation retry at 4096 MiB.
            Is_x86 = CheckOSVer();
        }

        /// <summary>
        /// Count is the 1-based cycle number and total_count the number of cycles, both used only
        /// for the progress percentage. Returns true when all six patterns write and verify, or
        /// early when memory is too small.
        /// </summary>
        unsafe private bool DoTest(int Count,int total_count)
        { 

            Log.t("RAM->Full_Pattern.cs: DoTest() function");

            Log.d("Dana1");

            if (receiverHandle == IntPtr.Zero)
            {
                 FindReceiver();
            }
            // Posts 0 percent at the start of each cycle.
            var temp = PostMessage(receiverHandle, WM_RAMProgress, 0, Count);
            Opacity = 0;
            ShowInTaskbar = false;
            this.Hide();

            bool done = true;
            int i = 0;
            int count = 0;
            int free_Size = 0;
            float sum = 0;
            float OneCycle_EachPat_increase = 0;
            bool allok = true;
            // Every handles entry points to one block of this many bytes.
            int blockSize = 1048576;//block size, byte unit
            Available_size = 0;
            Allocate_size = 0;

            ObjectQuery wmiQuery = new ObjectQuery("Select * from Win32_OperatingSystem");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery);
            if (searcher != null)
            {
                foreach (ManagementObject item in searcher.Get())
                {
                    // WMI reports KiB; dividing by 1024 gives MiB, e.g. 8388608 KiB gives 8192. If
                    // several objects are returned, the last one wins.
                    Available_size = Convert.ToInt32(item["FreePhysicalMemory"]) / 1024;
                    Log.d("RAM->RAMMemTest.cs: DoTest() function ->QUERY WMI Available memory size: " + Available_size);
                }
            }
            string PatternName = "";
            int allocIndex = 0;
            isSuccessAllocate = false;
            Log.d("Dana Allocate_Memory");
            // Each pass allocates Available_size blocks, keeps the first Allocate_size and frees
            // the rest before breaking out; an OutOfMemoryException instead frees what was
            // obtained, lowers Available_size and retries with sizes recomputed.
            while (true)
            {
                try
                {
                    Log.d("RAM->RAMMemTest.cs: DoTest() function ->TRUE Available memory size: " + Available_size);
                    if (AntiDiskIo == Anti_DiskIO_Mode)
                    {
                        if (Available_size <= 600)
                        {
                            // Small-memory case uses 80 percent, e.g. 500 MiB gives 400.
                            Allocate_size = (int)(Available_size * 0.8);
                            if (Allocate_size >= 14 * 1024)
                            {
                                // The expression reduces to (int)(Allocate_size * 0.98), keeping
                                // 98 percent, e.g. 16000 becomes 15680.
                                Allocate_size = Allocate_size - (Allocate_size - (int)(Allocate_size * 0.98));
                            }
                            Is_Anti_DiskIO_Mode = false;
                            Is_DiskIO_Mode = true;
                        }
                        else
                        {
                            // Keeps a fifth of free memory, at least 600 MiB, unallocated: 8192
                            // reserves 1638 and allocates 6554; 2000 reserves 400, raised to 600,
                            // and allocates 1400.
                            free_Size = Available_size / 5;
                            if (free_Size < 600)
                                free_Size = 600;
                            Allocate_size = Available_size - free_Size;
                            Is_Anti_DiskIO_Mode = true;
                            Is_DiskIO_Mode  = false;
                        }
                    }
                    else if (AntiDiskIo == DiskIO_Mode)
                    {
                        // 80 percent of free memory, trimmed to 98 percent once it reaches 14 GiB:
                        // 20000 gives 16000, then 15680.
                        Allocate_size = (int)(Available_size * 0.8);
                        if (Allocate_size >= 14 * 1024)
                        {
                            Allocate_size = Allocate_size - (Allocate_size - (int)(Allocate_size * 0.98));
                        }
                        Is_Anti_DiskIO_Mode = false;
                        Is_DiskIO_Mode = true;
                    }

                    Log.d("RAM->RAMMemTest.cs: DoTest() function ->TRUE Allocated memory size: " + Allocate_size);

                    // Disk-IO mode needs more than 10 MiB and the reserve mode more than 600 MiB
                    // counting the reserve, e.g. 700 free gives 600 + 100 and proceeds.
                    if (Is_DiskIO_Mode && (Allocate_size + free_Size <= 10))
                    {
                        Is_notenoughmem = true;
                        return true;
                    }
                    else if (Is_Anti_DiskIO_Mode && (Allocate_size + free_Size <= 600))
                    {
                        Is_notenoughmem = true;
                        return true;
                    }
                    // allocIndex is set before each allocation, so when block j fails the catch
                    // frees exactly blocks 0 to j-1.
                    handles = new byte*[Available_size];
                    for (int j = 0; j < Available_size; j++)
                    {
                        allocIndex = j;
                        handles[j] = (byte*)(void*)Marshal.AllocHGlobal(blockSize);

                    }
                    // Example: 8192 blocks obtained with Allocate_size 6554 keeps 0 to 6553, frees
                    // the other 1638 and sets Available_size to 6554.
                    if (!isSuccessAllocate)
                    {
                        isSuccessAllocate = true;
                        byte*[] temp1_handles;
                        temp1_handles = new byte*[Allocate_size];
                        for (int jj = 0; jj < Available_size; jj++)
                        {
                            if (jj >= Allocate_size)
                            {
                                Marshal.FreeHGlobal((IntPtr)handles[jj]);
                            }
                            else
                            {
                                temp1_handles[jj] = handles[jj];
                            }
                        }
                        handles = temp1_handles;
                        temp1_handles = null;
                        Available_size = Allocate_size;
                        break;
                    }
                }
                catch (OutOfMemoryException memLe)
                {
                    Log.t("[RAM][DoTest][Warning] Allocate memory space FAILED");
                    //free memory allocated before the failure

                    for (int k = 0; k < allocIndex; ++k)
                    {
                        Marshal.FreeHGlobal((IntPtr)handles[k]);
                    }

                    // On 32-bit the retry drops straight to 3996 MiB, then 10 more, giving 3986;
                    // otherwise each retry removes only 10 MiB.
                    if (Is_x86  && Available_size > 4096)
                    {
                        int over_Size = Available_size - 4096;
                        Available_size = Available_size - over_Size - 100;
                    }

                    Available_size = Available_size - 10;

                    Log.t("[RAM][DoTest][Warning] Get new available size = " + Available_size);
                    handles = null;

                }
                catch (Exception t)
                {
                    // Any other failure skips the pattern loop, so DoTest returns false for this
                    // cycle.
                    Log.w("RAM->RAMMemTest.cs: DoTest() function ->Allocate Memory Fail!", t);
                    allok = false;
                    break;
                }
            }

            // Blocks per write or verify range: 100, or 200 above 4096 MiB.
            int RangeMbSize = 100;

            int submit_count = 0;
            //parse progress bar
            double progress = 0;
            if (Available_size > 1024 * 4)
            {
                RangeMbSize = 100 * 2;
            }

            // The last range also takes the remainder: 6554 / 200 gives 32 ranges, the last one
            // covering blocks 6200 to 6553.
            submit_count = Available_size / RangeMbSize;

            // A cycle is worth 100 points split over 6 patterns, each range counted once for write
            // and once for verify; a single range adds 100/6 per pattern after both steps.
            if (submit_count <= 1)
            {
                OneCycle_EachPat_increase = (100.0f / 6);

            }
            else
            {
                // Example: 32 ranges give 100 / 384, about 0.26 points per range step.
                OneCycle_EachPat_increase = (100.0f / (6 * submit_count * 2));
            }
            Log.d("Dana Allocate_Memory finish:" + OneCycle_EachPat_increase);

            // Runs patterns 0 to 5 in order and stops after the first one that fails or is
            // interrupted.
            while (i <= 5 && allok != false)
            {
                // The six bytes are all zeros, all ones, both alternating-bit phases and both
                // nibble halves.
                byte mByte_pattern = Convert.ToByte(0b00000000);

                if (i == 0)
                {
                    mByte_pattern = Convert.ToByte(0b00000000);
                    PatternName = "{00000000}";
                }
                else if (i == 1)
                {
                    mByte_pattern = Convert.ToByte(0b11111111);
                    PatternName = "{11111111}";
                }
                else if (i == 2)
                {
                    mByte_pattern = Convert.ToByte(0b01010101);
                    PatternName = "{01010101}";
                }
                else if (i == 3)
                {
                    mByte_pattern = Convert.ToByte(0b10101010);
                    PatternName = "{10101010}";
                }
                else if (i == 4)
                {
                    mByte_pattern = Convert.ToByte(0b00001111);
                    PatternName = "{00001111}";
                }
                else if (i == 5)
                {
                    mByte_pattern = Convert.ToByte(0b11110000);
                    PatternName = "{11110000}";
                }

                {
                    log_pattern = PatternName;

                    Log.d("RAM->RAMMemTest.cs: DoTest() function ->Now Select Pattern: " + PatternName);
                    Log.d("dana2 Counter: " + i);

                    try
                    {

                        if (allok == true)
                        {
                            Log.d("[RAM][DoTest] Start test: Available_size = " + Available_size + "; test_count = " + submit_count + "; test range = " + RangeMbSize);
                            // Single-range path writes and verifies the whole area in one call
                            // each; the progress computed here is only logged, not posted.
                            if (submit_count <= 1)
                            {
                                Log.d("[RAM][DoTest] Small memory so directly to test all memory (0 ~ Available_size)");
                                done = WriteOneRangeMemory(0, Available_size, blockSize, mByte_pattern);
                                if (done)
                                {
                                    Log.d("[RAM][DoTest] call VerifyOneRangeMemory(0, Available_size, blockSize, myByte_pattern);");
                                    done = VerifyOneRangeMemory(0, Available_size, blockSize, mByte_pattern);
                                }
                                sum += OneCycle_EachPat_increase;
                                if (done)
                                {
                                    double dprogress;
                                    // sum grows across all patterns of this cycle toward 100, and
                                    // each earlier cycle adds 100: cycle 2 of 4 with sum 50 gives
                                    // (50 + 100) / 4 = 37.5.
                                    dprogress = sum + (Count-1)*100;
                                    progress = dprogress / total_count;	
                                    Log.d("dana1 Progress_Counter:" + progress);
                                }
                            }
                            else
                            {

                                Log.d("dana3 start");
                                for (int j1 = 0; j1 < submit_count; j1++)
                                {

                                    // Ranges are half-open block intervals [start_addr, end_addr).
                                    Int32 start_addr = j1 * RangeMbSize;
                                    Int32 end_addr = (j1 + 1);
                                    if (end_addr < submit_count)
                                    {
                                        end_addr = end_addr * RangeMbSize;
                                    }
                                    else
                                    {
                                        end_addr = Available_size;
                                    }

                                    // All ranges are written before any is verified, so a block is
                                    // read back only after the whole area holds the pattern.
                                    done = WriteOneRangeMemory(start_addr, end_addr, blockSize, mByte_pattern);
                                    if (IsBreakTest || !done) break;
                                    sum += OneCycle_EachPat_increase;

                                    Log.d("dana2 fOneCycleCurProgress:" + sum);
                                    double dprogress;
                                    dprogress = sum + (Count-1)*100;
                                    Log.d("dana2 dprogress:" + dprogress);
                                    progress = dprogress / total_count;
                                    Log.d("dana2 Progress_Counter:" + progress);
                                    Log.d("dana2 Count:" + Count);
                                    Log.d("dana2 total_count:" + total_count);
                                    // Convert.ToInt32 rounds to the nearest integer, ties to even,
                                    // so 37.5 is posted as 38.
                                    PostMessage(receiverHandle, WM_RAMProgress, Convert.ToInt32(progress), Count);
                                }
                                Log.d("dana3 finish");
                                // Verification is skipped if writing was interrupted or threw;
                                // done then stays false and ends the pattern loop.
                                if (!IsBreakTest)
                                {
                                    if (done)
                                    {
                                        for (int j1 = 0; j1 < submit_count; j1++)
                                        {
                                            Int32 start_addr = j1 * RangeMbSize;
                                            Int32 end_addr = (j1 + 1);
                                            if (end_addr < submit_count)
                                            {
                                                end_addr = end_addr * RangeMbSize;
                                            }
                                            else
                                            {
                                                end_addr = Available_size;
                                            }

                                            done = VerifyOneRangeMemory(start_addr, end_addr, blockSize, mByte_pattern);
                                            if (IsBreakTest || !done) break;
                                            sum += OneCycle_EachPat_increase;

                                            double dprogress;
                                            dprogress = sum + (Count-1)*100;
                                            progress = dprogress / total_count;
                                            Log.d("dana3 Progress_Counter:" + progress);
                                            PostMessage(receiverHandle, WM_RAMProgress, Convert.ToInt32(progress), Count);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception k)
                    {
                        // An exception counts as a failed pattern and ends the loop, so count
                        // stays below 6.
                        done = false;
                        break;
                    }

                    if (done)
                    {
                        // Counts patterns that both wrote and verified without interruption.
                        count++;
                    }
                    if (IsBreakTest || !done) break;
                    i++;
                }

            }

            try
            {
                // Only all six patterns passing makes this cycle succeed.
                if (count == 6)
                {
                    allok = true;
                }
                else
                {
                    allok = false;
                }

                //memory release, conter = allocate_size
                lock (handlesLock)
                {
                    // Releases every kept block; if Free_Memory already set handles to null, the
                    // indexing throws and the empty catch absorbs it.
                    for (int m = 0; m < Available_size; ++m)
                    {
                        Marshal.FreeHGlobal((IntPtr)handles[m]);
                    }
                    handles = null;
                }
            }
            catch (Exception e)
            {
            }

            return allok;
        }

        /// <summary>
        /// Runs the whole test synchronously on the calling thread, which is the UI thread for both
        /// Load and the button.
        /// </summary>
        private void TestFunction()
        {
            IsBreakTest = false;
            Thread_RunMemoryTest();
        }
        /// <summary>
        /// Cycles run in order with a 1-based index and the first failing cycle skips the rest;
        /// afterwards the result is stored, reported and the form closed.
        /// </summary>
        private void Thread_RunMemoryTest()
        {
            Log.d("[RAM][Thread_RunMemoryTest]:START");

            for (int i = 0; i < _cycle; i++)
            {
                bool Allok = DoTest(i+1, _cycle);
                if(Allok == false)
                {
                    PassAllCycle = false;
                    break;
                }
            }
            
            // A cancelled run sets the Cancel result and posts no result message.
            if (_Flag_IsCancelResult)
            {
                Log.d("[RAM][Test Complete] Test Result = CANCEL (Cancel event and All Done event were sent by MemoryManager)");
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                // DialogResult becomes the return value of ShowDialog in Program.Main.
                DialogResult = PassAllCycle == true ? DialogResult.Yes : DialogResult.No;

                if (PassAllCycle)
                {
                    Log.d("[RAM][Test Complete] Test Result = PASS");
                    // Too little memory still counts as a pass but is reported with its own
                    // message; the flag stays set once any cycle raises it.
                    if (Is_notenoughmem == true)
                    {
                        PostMessage(receiverHandle, WM_RAMNot, 0, 0);
                    }
                    else
                    {
                        PostMessage(receiverHandle, WM_RAMPASS, 0, 0);
                    }
                }
                else
                {
                    Log.d("[RAM][Test Complete] Test Result = FAIL");
                    PostMessage(receiverHandle, WM_RAMFAIL, 0, 0);
                }                
            }

            Close();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The test runs to completion inside the Load handler.
            this.Hide();
            Log.t("RAM->RAMMemTest.cs: Form1_Load() function");

            TestFunction();
        }

        /// <summary>
        /// Setting IsBreakTest makes the byte loops exit at their next check; the blocks are then
        /// released and the form closed.
        /// </summary>
        public void Cancel_Process()
        {
            _Flag_IsCancelResult = true;
            IsBreakTest = true;
            Free_Memory();
            Close();
        }

        /// <summary>
        /// Releases all kept blocks under the lock; errors are logged, not rethrown.
        /// </summary>
        unsafe public void Free_Memory()
        {
            Log.t("RAM->RAMMemTest.cs: Free_Memory() function");
            try
            {
                //memory release, conter = allocate_size
                lock (handlesLock)
                {
                    for (int m = 0; m < Available_size; ++m)
                    {
                        Marshal.FreeHGlobal((IntPtr)handles[m]);
                    }
                    handles = null;
                }

            }
            catch (Exception e)
            {

                Log.w("RAM->RAMMemTest.cs: Free_Memory() function->Can't Free memory", e);
            }
        }

        #region filling memory with pattern and verify memory pattern function by comparing each memory location

        /// <summary>
        /// 使用規定的數值寫入固定範圍的 System 記憶體位置
        /// </summary>
        unsafe private Boolean WriteOneRangeMemory(int start_addr, int end_addr, int MbSize, byte mByte_pattern)
        {
            // Fills every byte of blocks start_addr to end_addr - 1 with the pattern, MbSize bytes
            // per block. Returns false only when an exception occurs; an IsBreakTest stop still
            // returns true, so callers check IsBreakTest themselves.
            Boolean result = true;
            Log.w("[RAM][WriteOneRangeMemory]: START");
            try
            {
                for (int i = start_addr; i < end_addr; i++)
                {
                    for (int iSubCounter = 0; iSubCounter < MbSize; iSubCounter++)
                    {
                        handles[i][iSubCounter] = mByte_pattern;
                        
                        if (IsBreakTest) break;
                    }

                    if (IsBreakTest) break;
                }
            }
            catch (Exception e)
            {
                result = false;
                Log.w("[RAM][WriteOneRangeMemory] Can't Write pattern in memory: mByte_pattern = " + mByte_pattern + "; Exception error = " + e.ToString());
            }
            Log.w("[RAM][WriteOneRangeMemory]: END");
            return result;
        }

        /// <summary>
        /// Returns false at the first byte that differs from the pattern and sets IsBreakTest,
        /// which also stops the remaining ranges and patterns; an exception also returns false.
        /// </summary>
        unsafe private bool VerifyOneRangeMemory(int start_addr, int end_addr, int MbSize, byte mByte_pattern)
        {
            Boolean result = true;
            Log.w("[RAM][VerifyOneRangeMemory] :START");
            try
            {
                for (int i = start_addr; i < end_addr; i++)
                {
                    for (int iSubCounter = 0; iSubCounter < MbSize; iSubCounter++)
                    {
                        if (handles[i][iSubCounter] != mByte_pattern)
                        {
                            result = false;
                            IsBreakTest = true;
                            break;
                        }
                        if (IsBreakTest) break;
                    }

                    if (IsBreakTest) break;
                }
            }
            catch (Exception e)
            {
                result = false;
                Log.w("[RAM][VerifyOneRangeMemory] Can't verify the pattern in memory: mByte_pattern = " + mByte_pattern + "; Exception error = " + e.ToString());
            }
            Log.w("[RAM][VerifyOneRangeMemory] :END");
            return result;
        }
        #endregion

        //    <summary>
        //    Check the OS Ver, 32-bit or 64-bit
        //    </summary>
        public bool CheckOSVer()
        {
            // Assumes 32-bit unless some processor object reports AddressWidth 64.
            bool IsX86 = true;

            //WMI 連線物件
            //連線到 root\cimv2 的 WMI namespace 以查詢 CPU 資訊
            ManagementScope oMs = new ManagementScope();

            oMs.Path = new ManagementPath(@"\\.\root\cimv2");
            // No exception is caught here, so a failing WMI connection escapes the constructor.
            oMs.Connect();
            

            ObjectQuery oQuery = new ObjectQuery("SELECT * FROM Win32_Processor");
            ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oMs, oQuery);
            if (oSearcher != null)
            {
                foreach (ManagementObject item in oSearcher.Get())
                {
                    //判別作業系統的 Instance Architecture: x86 -> 32bit，x64 -> 64bit

                    if (item.GetPropertyValue("AddressWidth").ToString().Trim() == "64")
                    {
                        IsX86 = false;
                    }
                }
            }
            return IsX86;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Runs another complete test, the same as at load.
            TestFunction();
        }
    }
}
