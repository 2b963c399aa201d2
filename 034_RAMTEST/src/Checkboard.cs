/*
 * Runs a checkerboard memory test inside an invisible form. When the form loads, it takes as much
 * free physical memory as the chosen mode allows, in 1 MiB unmanaged blocks, fills every block
 * with 0x55 and then 0xAA, and reads each pattern back. Progress and the final verdict go to
 * another window, found by its title, as posted window messages that carry a percentage and the
 * cycle number. DoTest handles one cycle, and Thread_RunMemoryTest repeats it for the requested
 * count, stopping at the first failure. IsBreakTest is the shared stop flag that the write and
 * verify loops read; Cancel_Process and a failed verify both set it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.Runtime.InteropServices;
using System.IO;



namespace RAM_TEST
{       
    public class Checkboard : System.Windows.Forms.Form
    {
        /// <summary>
        /// Message IDs posted to the receiver window. Progress carries the percentage in wParam and
        /// the cycle number in lParam; the other three report pass, fail, or too little memory to
        /// test.
        /// </summary>
        private const int WM_RAMProgress = 277;          
        private const int WM_RAMPASS = 278;                
        private const int WM_RAMFAIL = 279;
        private const int WM_RAMNot = 280;

        /// <summary>
        /// Shared by all instances and located lazily: DoTest calls FindReceiver only while this is
        /// still zero.
        /// </summary>
        public static IntPtr receiverHandle = IntPtr.Zero;  

        private int _cycle;
        private string Fuctiontype;
        private string m_Type;

        public String Device_Name;
        public String log_pattern;
        public Boolean Is_x86;
        public Boolean Is_notenoughmem;

        private bool _Flag_IsCancelResult = false;
        private bool PassAllCycle = true;

        /// <summary>
        /// DoTest matches AntiDiskIo from the constructor against these values. 0 sizes the
        /// allocation as 80% of free memory; 1 keeps a reserve of free memory unallocated.
        /// </summary>
        private int DiskIO_Mode = 0;                 
        private int AntiDiskIo = -1;                 
        private int Anti_DiskIO_Mode = 1;         

        public bool Is_Anti_DiskIO_Mode;
        public bool Is_DiskIO_Mode;

        /// <summary>
        /// Stop flag for the byte loops. TestFunction clears it, Cancel_Process sets it, and
        /// VerifyOneRangeMemory sets it on the first mismatch.
        /// </summary>
        private bool IsBreakTest;
        /// <summary>
        /// One pointer per 1 MiB block from AllocHGlobal, so index n is the n-th megabyte of the
        /// test area.
        /// </summary>
        private unsafe byte*[] handles;          

        /// <summary>
        /// Available_size starts as free physical memory in MB. Once allocation succeeds it becomes
        /// the number of blocks held in handles, which every free loop uses as its bound.
        /// </summary>
        int Available_size = 0;
        int Allocate_size = 0;
        private bool isSuccessAllocate;



        private System.ComponentModel.IContainer components = null;

        //Use C# interface to send message via PostMessage().
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool PostMessage(IntPtr hWnd, uint Msg, Int32 wParam, Int32 lParam);

        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(String lpClassName, String lpWindowName);



        /// <summary>
        /// A cycle count of 0 or -1 is treated as one cycle. The processor query runs here so that
        /// DoTest knows whether to cap its allocation at the 32-bit limit.
        /// </summary>
        public Checkboard(int cycle, int temp_AntiDiskIo)
        {
            LogDebug.Log.t("RAM->CheckerboardTest.cs: CheckerboardTest() function");
            InitializeComponent();
   
            this._cycle = cycle;
            AntiDiskIo = temp_AntiDiskIo;

            if (_cycle == 0 || _cycle == -1) _cycle = 1;
            // Static setting for the whole process: controls no longer throw when touched from a
            // thread other than the one that created them.
            Control.CheckForIllegalCrossThreadCalls = false;

            Is_x86 = CheckOSVer();
        }

        /// <summary>
        /// Matches on window title only, with any class name. If no window has that title, the
        /// handle stays zero and the next DoTest looks again.
        /// </summary>
        protected static void FindReceiver()
        {
            IntPtr hWnd = FindWindow(null, "Ram_Process");
            receiverHandle = hWnd;
            LogDebug.Log.t("RAM->CheckerboardTest.cs: FindReceiver() function:" + receiverHandle);
        }


        /// <summary>
        /// Runs one cycle. Count is the 1-based cycle number and total_count is the number of
        /// cycles; both are used only to scale the progress percentage. Returns true when both
        /// patterns pass, or returns true early with Is_notenoughmem set when the sizing leaves too
        /// little memory. Returns false on an allocation error, a mismatch, an exception or an
        /// interrupt.
        /// </summary>
        unsafe private bool DoTest(int Count, int total_count)
        {
            LogDebug.Log.t("RAM->CheckerboardTest.cs: DoTest() function");
            
            if (receiverHandle == System.IntPtr.Zero) FindReceiver();

            // Reports 0% for this cycle before any work starts.
            PostMessage(receiverHandle, WM_RAMProgress, 0, Count);

            this.Opacity = 0;
            this.ShowInTaskbar = false;
            this.Hide();

            bool Result = true;
            int count = 0;
            int pass_count = 0;
            int temp_size = 0;
            double Dtempresult = 0;
            double Display = 0;
            bool Is_pass = true;
            bool Int_Mode = false;
            // One block is 1 MiB, matching the MB units of the size variables.
            int blockSize = 1048576;

            Available_size = 0;
            Allocate_size = 0;

            // --- Available
            ObjectQuery oq = new ObjectQuery("Select * from Win32_OperatingSystem");
            ManagementObjectSearcher query1 = new ManagementObjectSearcher(oq);
            if (query1 != null)
            {
                foreach (ManagementObject mo in query1.Get())
                {
                    // FreePhysicalMemory is in kilobytes, so dividing by 1024 gives MB. With
                    // several result rows, the last one wins.
                    Available_size = Convert.ToInt32(mo["FreePhysicalMemory"]) / 1024;
                    LogDebug.Log.d("RAM->CheckerboardTest.cs: DoTest() function ->QUERY WMI Available memory size: " + Available_size);
                }
            }

            string strPattern = "";
            int j = 0;
                       
            isSuccessAllocate = false;
            // Retries until every block allocates. Each OutOfMemoryException shrinks
            // Available_size and loops again, recomputing Allocate_size from the smaller figure.
            // Any other exception gives up with Result set to false.
            while (true)
            {
                try
                {
                    LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->TRUE Available memory size: " + Available_size);
                    if (AntiDiskIo == Anti_DiskIO_Mode)
                    {
                        LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->Anti_DiskIO_Mode");

                        // With 600 MB or less free, no reserve can be kept, so this falls back to
                        // the DiskIO sizing and flags.
                        if (Available_size <= 600)
                        {
                            double T_Available_size = Available_size;
                            Allocate_size = (int)(T_Available_size * 0.8);

                            if (Allocate_size >= 14336)
                            {
                                // Net effect is Allocate_size = (int)(Allocate_size * 0.98); for
                                // example, 20000 becomes 20000 - 400 = 19600.
                                Allocate_size -= Allocate_size - (int)(Allocate_size * 0.98);
                            }

                            Is_Anti_DiskIO_Mode = false;
                            Is_DiskIO_Mode = true;
                        }
                        else
                        {
                            // Keeps a fifth of free memory, at least 600 MB, unallocated. With
                            // 4000 MB free it reserves 800 and allocates 3200; with 2000 MB free
                            // it reserves 600 (not 400) and allocates 1400.
                            temp_size = Available_size / 5;
                            if (temp_size < 600) temp_size = 600;
                            Allocate_size = Available_size - temp_size;

                            Is_Anti_DiskIO_Mode = true;
                            Is_DiskIO_Mode = false;
                        }

                        LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->Anti_DiskIO_Mode Testing Ram Size:" + Available_size);
                    }
                    else if (AntiDiskIo == DiskIO_Mode)
                    {
                        LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->DiskIO_Mode");
                        double T_Available_size = Available_size;

                        // Takes 80% of free memory; for example, 10000 MB gives 8000. Above 14336
                        // MB the figure is trimmed by a further 2%.
                        Allocate_size = (int)(T_Available_size * 0.8);
                        if (Allocate_size >= 14336)
                        {
                            Allocate_size -= Allocate_size - (int)(Allocate_size * 0.98);
                        }

                        Is_Anti_DiskIO_Mode = false;
                        Is_DiskIO_Mode = true;
                    }


                    LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->TRUE Allocated memory size: " + Allocate_size);

                    // Too little to test: returning true makes the cycle count as passed, and
                    // Thread_RunMemoryTest then posts WM_RAMNot instead of WM_RAMPASS.
                    if (Is_DiskIO_Mode && ((Allocate_size + temp_size) <= 10))
                    {
                        Is_notenoughmem = true;
                        return true;
                    }
                    else if (Is_Anti_DiskIO_Mode && ((Allocate_size + temp_size) <= 600))
                    {
                        Is_notenoughmem = true;
                        return true;
                    }

                    // Allocates one block per MB of the full free figure, not just Allocate_size.
                    // j records the index being allocated so that the OutOfMemory handler frees
                    // only the blocks before it.
                    handles = new byte*[Available_size];
                    for (int i = 0; i < Available_size; i++)
                    {
                        j = i;
                        handles[i] = (byte*)(void*)(IntPtr)Marshal.AllocHGlobal(blockSize);
                    }


                    // Keeps the first Allocate_size blocks, frees the surplus and shrinks
                    // Available_size to match, so later loops walk only the kept blocks.
                    if (!isSuccessAllocate)
                    {
                        isSuccessAllocate = true;
                        byte*[] handles2 = new byte*[Allocate_size];
                        for (int i = 0; i < Available_size; i++)
                        {
                            if (i >= Allocate_size)
                            {
                                Marshal.FreeHGlobal(new IntPtr((void*)handles[i]));
                            }
                            else
                            {
                                handles2[i] = handles[i];
                            }
                        }
                        handles = handles2;
                        handles2 = null;
                        Available_size = Allocate_size;
                        break;
                    }
                }
                catch (OutOfMemoryException)
                {
                    LogDebug.Log.t("[RAM][DoTest][Warning] Allocate memory space FAILED");
                    // Blocks 0..j-1 were allocated before AllocHGlobal threw at index j.
                    for (int i = 0; i < j; i++)
                    {
                        Marshal.FreeHGlobal(new IntPtr((void*)handles[i]));
                    }

                    // On a 32-bit OS the retry is first capped at 3996 MB (4096 - 100), and every
                    // retry then drops 10 MB. For example, 6000 MB becomes 3986 after the first
                    // failure.
                    if (Is_x86 && Available_size > 4096)
                    {
                        int over_4GB_size = Available_size - 4096;
                        Available_size = Available_size - over_4GB_size - 100;
                    }

                    Available_size -= 10;
                    LogDebug.Log.t("[RAM][DoTest][Warning] Get new available size = " + Available_size);

                    handles = null;
                }
                catch (Exception ex)
                {
                    LogDebug.Log.w("RAM->RAMMemTest.cs: DoTest() function ->Allocate Memory Fail!", ex);

                    Result = false;
                    break;
                }
            }

            // Splits the blocks into ranges of 100 MB, or 200 MB above 4096 blocks, so progress
            // can be posted per range. add_weight is the percentage step for each range write or
            // verify: N ranges, times write and verify, times two patterns, sum to 100. For
            // example, 3000 blocks gives N = 30 and a step of 100/120 ≈ 0.83.
            int range_size = 100;//MBytes
            int total_count_perPattern = 0;
            float total_test_weight = 0;//perPattern
            float add_weight = 0;
            if (Available_size > 4096) range_size = 200;

            total_count_perPattern = Available_size / range_size;
            if (total_count_perPattern <= 1)
            {
                // Small memory posts no per-range steps; one 50% step per pattern brings the two
                // patterns to a total of 100.
                add_weight = 50;
            }
            else
            {
                add_weight = 100f/(2*total_count_perPattern*2);
            }

            if (!Result) goto MEMERROR_Label;

        // Runs once per pattern: count 0 writes 0x55 and count 1 writes 0xAA. Across the two
        // patterns, every bit is checked holding both 0 and 1, always opposite its neighbours.
        TEST_Label:
            LogDebug.Log.d("kai checkboard Test");
            byte myByte_pattern = Convert.ToByte("01010101", 2); ;
            if (count == 0)
            {
                myByte_pattern = Convert.ToByte("01010101", 2);
                strPattern = "{0101010101}";
            }
            else if (count == 1)
            {
                myByte_pattern = Convert.ToByte("10101010", 2);
                strPattern = "{10101010}";
            }
            log_pattern = strPattern;
            if (Int_Mode)
            {
                goto MEMERROR_Label;
            }

            if (Result)
            {
                try
                {
                    LogDebug.Log.d("[RAM][DoTest] Start test: Available_size = " + Available_size.ToString() + "; test_count = " + total_count_perPattern.ToString() + "; test range = " + range_size.ToString());

                    if(total_count_perPattern <= 1) //For Small memory
                    {
                        LogDebug.Log.d("[RAM][DoTest] Small memory so directly to test all memory (0 ~ Available_size)");
                        Is_pass = WriteOneRangeMemory(0, Available_size, blockSize, myByte_pattern);
                        if (Is_pass)
                        {
                            LogDebug.Log.d("[RAM][DoTest] call VerifyOneRangeMemory(0, Available_size, blockSize, myByte_pattern);");
                            Is_pass = VerifyOneRangeMemory(0, Available_size, blockSize, myByte_pattern);
                        }

                        total_test_weight += add_weight;
                        if (Is_pass == true)
                        {
                            // Overall percentage across all cycles, where each completed cycle
                            // counts 100. For example, cycle 2 of 4 with 50 done gives (50 + 100)
                            // / 4 = 37.5.
                            Dtempresult = total_test_weight + (Count - 1) * 100;
                            Display = Dtempresult / total_count;
                        }
                    }
                    else //For Large memory
                    {
                        LogDebug.Log.d("[RAM][DoTest] Large memory so divide the memory into multi range => Total ranges = " + total_count_perPattern.ToString());
                        LogDebug.Log.d("kai3 checkboard start");
                        for (int i = 0; i < total_count_perPattern; i++)
                        {
                            // Range i covers blocks [i*range_size, (i+1)*range_size), and the last
                            // range runs to Available_size to take the remainder. For example,
                            // 3050 blocks with N = 30 ends with the range 2900..3050.
                            int start_addr = i * range_size;
                            int end_addr = i + 1;
                            if (end_addr < total_count_perPattern)
                                end_addr = end_addr * range_size;
                            else
                                end_addr = Available_size;
                            Is_pass = WriteOneRangeMemory(start_addr, end_addr, blockSize, myByte_pattern);
                            // WriteOneRangeMemory returns true when interrupted, so the stop flag
                            // is checked before Is_pass.
                            if (IsBreakTest)//For interrupt
                            {
                                LogDebug.Log.w("[RAM][DoTest] Call WriteOneRangeMemory(): IsBreakTest = TRUE  => Is_Pass = " + Is_pass.ToString());
                                break;
                            }
                            else if (Is_pass)
                            {
                                total_test_weight += add_weight;
                                Dtempresult = total_test_weight + (Count - 1) * 100;
                                Display = Dtempresult / total_count;
                                PostMessage(receiverHandle, WM_RAMProgress, Convert.ToInt32(Display), Count);
                            }
                            else
                            {
                                LogDebug.Log.w("[RAM][DoTest] Call WriteOneRangeMemory() return fail => Is_Pass = FALSE");
                                break;//For interrupt
                            }
                        }
                        LogDebug.Log.d("kai3 checkboard finish");
                        // Verification starts only after every range holds the pattern.
                        if (!IsBreakTest)
                        {
                            if (Is_pass)
                            {
                                for (int i = 0; i < total_count_perPattern; i++)
                                {
                                    int start_addr = i * range_size;
                                    int end_addr = i + 1;
                                    if (end_addr < total_count_perPattern)
                                        end_addr = end_addr * range_size;
                                    else
                                        end_addr = Available_size;
                                    Is_pass = VerifyOneRangeMemory(start_addr, end_addr, blockSize, myByte_pattern);
                                    // A mismatch also sets IsBreakTest inside
                                    // VerifyOneRangeMemory, which ends the remaining ranges.
                                    if (IsBreakTest || !Is_pass) break;//For interrupt
                                    else
                                    {
                                        total_test_weight += add_weight;
                                        Dtempresult = total_test_weight + (Count - 1) * 100;
                                        Display = Dtempresult / total_count;
                                        PostMessage(receiverHandle, WM_RAMProgress, Convert.ToInt32(Display), Count);
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    Is_pass = false;
                    LogDebug.Log.w("RAM->RAMMemTest.cs: DoTest() function ->Can't Write or Verify pattern in memory :" + strPattern, ex);
                    goto MEMERROR_Label;
                }

                if (Is_pass)
                {
                    LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->Test Result: Memory Test is Pass!" + strPattern);
                    pass_count++;
                }
                else
                {
                    LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest() function ->Test Result: Memory Test is Fail!" + strPattern);
                }

                // Any interrupt or failure skips the second pattern; pass_count then stays below 2
                // and the cycle fails.
                if (IsBreakTest || !Is_pass) goto MEMERROR_Label;

                count++;

                if (count > 1) goto MEMERROR_Label;
                goto TEST_Label;
            }

        // Reached on every path after the allocation loop. The verdict needs both patterns to have
        // passed, and the blocks held in handles are freed here, with exceptions only logged.
        MEMERROR_Label:
            try
            {
                if (pass_count == 2)
                {
                    LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest(Free Memory & Check Status) function ->All Patern Test is Pass");
                    Result = true;
                }
                else
                {
                    LogDebug.Log.d("RAM->RAMMemTest.cs: DoTest(Free Memory & Check Status) function ->Patern Test is Fail");
                    Result = false;
                }

                for (int i = 0; i < Available_size; i++)
                {
                    Marshal.FreeHGlobal(new IntPtr((void*)handles[i]));
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.w("RAM->RAMMemTest.cs: DoTest(Free Memory & Check Status) function ->Can't Free memory", ex);
            }

            return Result;
        }

              

        /// <summary>
        /// Clears any stop flag left by a previous run before starting.
        /// </summary>
        private void TestFunction()
        {
            LogDebug.Log.t("RAM->RAMMemTest.cs: TestFunction() function");
            
            IsBreakTest = false;//Refersh Status

            Thread_RunMemoryTest();
        }



        /// <summary>
        /// Runs on the thread that raises Load, not on a separate thread. DoTest gets cycle numbers
        /// starting at 1, and the loop stops at the first failing cycle. A cancel overrides the
        /// verdict and posts nothing; otherwise DialogResult is Yes or No, and a pass,
        /// not-enough-memory or fail message is posted.
        /// </summary>
        private void Thread_RunMemoryTest()
        {            
            LogDebug.Log.t("RAM->RAMMemTest.cs: Thread_RunMemoryTest() function");               
            for (int Count = 0; Count < _cycle; Count++)
            {
                bool Result = DoTest(Count + 1, _cycle);
                if (!Result) 
                {
                    PassAllCycle = false;
                    break;
                }
            }

            if (_Flag_IsCancelResult)
            {//Cancel process not need to send pass or fail => IsBreakTest = true
                LogDebug.Log.d("[RAM][Test Complete] Test Result = CANCEL (Cancel event and All Done event were sent by MemoryManager)");
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                DialogResult = PassAllCycle ? DialogResult.Yes : DialogResult.No;
                if(PassAllCycle)
                {
                    LogDebug.Log.d("[RAM][Test Complete] Test Result = PASS");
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
                    LogDebug.Log.d("[RAM][Test Complete] Test Result = FAIL");
                    PostMessage(receiverHandle, WM_RAMFAIL, 0, 0);
                }
            }
            
            Close();
            
        }

        /// <summary>
        /// The whole test runs inside the Load handler, so Load does not return until every cycle
        /// has finished.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            this.Hide();

            LogDebug.Log.t("RAM->RAMMemTest.cs: Form1_Load() function");

            TestFunction();
        }

        /// <summary>
        /// Marks the result as cancelled so that Thread_RunMemoryTest posts no verdict and OnClosed
        /// passes the close on.
        /// </summary>
        public void Cancel_Process()
        {
            _Flag_IsCancelResult = true;
            // Setting IsBreakTest makes the write and verify loops stop at their next byte check.
            // DoTest frees the blocks once they have stopped.
            IsBreakTest = true;
            this.Close();
        }
        
        /// <summary>
        /// Frees the first Available_size blocks; any exception is only logged.
        /// </summary>
        public unsafe void Free_Memory()
        {
            LogDebug.Log.t("RAM->RAMMemTest.cs: Free_Memory() function");
            try
            {
                for (int i = 0; i < Available_size; i++)
                {
                    Marshal.FreeHGlobal(new IntPtr((void*)handles[i]));
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.w("RAM->RAMMemTest.cs: Free_Memory() function->Can't Free memory", ex);
            }
        }

        /// <summary>
        /// Fills blocks start_addr..end_addr-1 byte by byte, MbSize bytes each, checking
        /// IsBreakTest after every byte. Returns false only on an exception; an interrupted fill
        /// still returns true.
        /// </summary>
        private unsafe bool WriteOneRangeMemory(int start_addr, int end_addr, int MbSize, byte mByte_pattern)
        {
            bool Is_pass = true;

            LogDebug.Log.d("[RAM][WriteOneRangeMemory]: Start");

            try
            {
                for (int n = start_addr; n < end_addr; n++)
                {
                    for (int m = 0; m < MbSize; m++)
                    {
                        handles[n][m] = mByte_pattern;
                        if (IsBreakTest)//For interrupt
                        {
                            break;
                        }
                    }
                    if (IsBreakTest)//For interrupt
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Is_pass = false;
                LogDebug.Log.w("[RAM][WriteOneRangeMemory] Can't Write pattern in memory: mByte_pattern = " + mByte_pattern.ToString() + "; Exception error = " + ex.ToString());
            }

            LogDebug.Log.d("[RAM][WriteOneRangeMemory]: Finish");
            return Is_pass;
        }

        /// <summary>
        /// Compares every byte of the range with the pattern. On the first mismatch it returns
        /// false and sets IsBreakTest, which also stops the caller's range loop. An exception
        /// returns false without setting the flag.
        /// </summary>
        private unsafe bool VerifyOneRangeMemory(int start_addr, int end_addr, int MbSize, byte mByte_pattern)
        {
            bool Is_pass = true;

            LogDebug.Log.d("[RAM][VerifyOneRangeMemory]: Start");

            try
            {
                for (int n = start_addr; n < end_addr; n++)
                {
                    for (int m = 0; m < MbSize; m++)
                    {
                        if (handles[n][m] != mByte_pattern)
                        {
                            Is_pass = false;
                            IsBreakTest = true;
                            break;
                        }
                        if (IsBreakTest)//For interrupt
                        {
                            break;
                        }
                    }
                    if (IsBreakTest)//For interrupt
                    {
                        break;
                    }
                }
                LogDebug.Log.d("[RAM][VerifyOneRangeMemory]: Finish");
            }
            catch (Exception ex)
            {
                Is_pass = false;
                LogDebug.Log.w("[RAM][VerifyOneRangeMemory] Can't verify the pattern in memory: mByte_pattern = " + mByte_pattern.ToString() + "; Exception error = " + ex.ToString());
            }

            return Is_pass;
        }

        /// <summary>
        /// Returns true (32-bit) unless a processor reports an AddressWidth of 64; it stays true if
        /// the query returns no rows.
        /// </summary>
        public Boolean CheckOSVer()
        {
            bool Type_x86 = true;
            ManagementObjectSearcher query;
            ManagementScope Scope;
            ObjectQuery oq;

            Scope = new ManagementScope();
            Scope.Path = new ManagementPath(@"\\.\root\cimv2");
            Scope.Connect();

            oq = new ObjectQuery("SELECT * FROM Win32_Processor");
            query = new ManagementObjectSearcher(Scope, oq);
            if (query != null)
            {
                foreach (ManagementObject Get in query.Get())
                {
                    if (Get.GetPropertyValue("AddressWidth").ToString().Trim() == "64")
                    {//OS x64
                        Type_x86 = false; //x64
                    }
                }
            }

            return Type_x86;
        }

        /// <summary>
        /// base.OnClosed, which raises the Closed event, runs only after a cancel; a normal finish
        /// closes without raising it.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (_Flag_IsCancelResult)
            {
                base.OnClosed(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Zero client height and zero opacity keep the form invisible. Load is the only event
        /// wired here, and it starts the test.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // Checkboard
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(257, 0);
            this.Name = "Checkboard";
            this.Opacity = 0D;
            this.Text = "Checkboard";

            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }
    }
}
