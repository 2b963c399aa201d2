/*
 * Drives the RAM diagnostics. GenerateDevices builds one PhysicalMemory per Win32_PhysicalMemory
 * module, attaches the two test items and a mode setting to the first module, and sets their
 * default cycle counts. RunDeviceTestItem records each requested item in the shared pending list
 * _Fuctiontest. It then blocks in a modal Ram_Process dialog, which runs the external test and
 * reports progress. When the dialog closes, OneTestFinshHandler drops the item and raises the
 * all-done event once nothing is pending. CancelTest reaches the running test through RAMP. The
 * is_run flags and the static OneTestItemFinish event tie the handler to the thread methods, which
 * re-enter it after clearing those flags.
 */
using System;
using System.Management;
using ADCommonType;
using DiagnosticPlugin;
using System.Drawing.Printing;
using System.Collections.Generic;
using System.Threading;
using DiagnosticEvent;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Runtime.Remoting.Contexts;
using LogDebug;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Windows.Forms.VisualStyles;


namespace RAM
{
    public class MemoryManager : DeviceManager
    {
        public const string RAMmemTYPE = "RAM";
        public const string RAM_MEM_Test = "Full Pattern Test";
        public const string RAM_Checkboard_Test = "Checkerboard Test";

        public const int RAMmem_Default_Cycle = 1; //default test cycle
        public const int ReservedRAMSize = 600;
        // Reserved RAM size is fixed to 600 for every platform
        public const int ReservedRAMSizeWin7x86 = 600;
        public const int ReservedRAMSizeWin8x86 = 600;
        public const int ReservedRAMSizeWinPEx86 = 600;

        public const int ReservedRAMSizeWin7x64 = 600;
        public const int ReservedRAMSizeWin8x64 = 600;
        public const int ReservedRAMSizeWinPEx64 = 600;

        //static
        private static event EventHandler OneTestItemFinish;
        /// <summary>
        /// Pending test items, also used as the lock object for every read or change. An item stays
        /// here from RunDeviceTestItem until OneTestFinshHandler removes it, and only an empty list
        /// lets the handler reach the all-done path without is_cancel_all.
        /// </summary>
        private List<DeviceTestItem> _Fuctiontest = new List<DeviceTestItem>();
        private List<SelectDevice> _lDeviceList;
        /// <summary>
        /// First module found by GenerateDevices. RunDeviceTestItem dereferences it for
        /// m_DeviceTypeForMulitDevice, the device name in progress reports, so at least one module
        /// must have been found before a test runs.
        /// </summary>
        private PhysicalMemory _MemoryTestHandler;
        List<string> ANTI_Diskio_List = new List<string>();

        private CustomizeSetting ANTI_Diskio;
        public RamTest.RAMMemTest RAMD;
        public Checkerboard RAMD2;

        /// <summary>
        /// Latest dialog created by RunDeviceTestItem. Each new test replaces it, so CancelTest can
        /// reach only the most recent one.
        /// </summary>
        public RAM_EXE.Ram_Process RAMP;

        private Thread m_Ram_test;

        public string _m_DeviceName;
        public bool is_cancel;

        /// <summary>
        /// Set when an item is queued and cleared only by the thread methods. While it is true,
        /// OneTestFinshHandler leaves the next pending item waiting instead of starting it.
        /// </summary>
        public bool is_run;

        public bool is_run_fullpattern;
        public bool is_run_checkerboard;
        public SelectDevice Temp_SelectDevice;

        public string Save_Running_Test;

        public bool Is_add_to_list;

        /// <summary>
        /// When true, OneTestFinshHandler starts no further pending item and goes straight to the
        /// all-done path.
        /// </summary>
        public bool is_cancel_all = false;

        /// <summary>
        /// When true, the all-done event is not raised even with nothing left pending.
        /// </summary>
        public bool is_alldone_event;

        public bool is_condiction;

        public MemoryManager()
        {
            this.m_Type = RAMmemTYPE;
        }

        public override List<Device> GenerateDevices()
        {

            Log.t("RAM->MemoryManager.cs: GenerateDevices() function");
            #region WMI implement device
            // A WMI failure is only logged. The device list may then be empty, and the setting
            // built below is attached to no device.
            try
            {
                //By WMI
                ManagementObjectSearcher search = DeviceManager.GetManagementSearcher("Win32_PhysicalMemory", "*");

                if (search.Get().Count != 0)
                {
                    Log.i("RAM->MemoryManager.cs: GenerateDevices() function -> getting info by Win32_PhysicalMemory");

                    // Modules are numbered from 1 in enumeration order, and each PhysicalMemory
                    // passes its number to GenerateDeviceTypeForMulitDevice.
                    int count = 1;
                    foreach (ManagementObject share in search.Get())
                    {
                        m_DeviceList.Add(new PhysicalMemory(null, share, count++));
                    }
                }

                if (m_DeviceList.Count > 0)
                {
                    _MemoryTestHandler = (PhysicalMemory)m_DeviceList[0];
                }
            }
            catch (Exception)
            {
                Log.e("RAM->MemoryManager.cs: GenerateDevices() exception");
            }
            #endregion

            #region Setting
            ANTI_Diskio_List.Add("Disk IO Mode");
            ANTI_Diskio_List.Add("ANTI Disk IO Mode");
            // One setting object offering the two modes, hidden from the UI and handed to
            // SetSupportTestItem.
            ANTI_Diskio = new CustomizeSetting("Select testing mode", ANTI_Diskio_List);
            ANTI_Diskio.AllowUIShowsSetting = false;

            // The break means only the first module gets the test items; the other modules get
            // none here.
            foreach (PhysicalMemory Type in m_DeviceList)
            {
                Type.SetSupportTestItem(ANTI_Diskio);
                break;
            }
            #endregion

            //important!! must call this function to set up test item
            base.SetAllTestItmeList();

            // Runs after SetAllTestItmeList, so the default of one cycle is written to the
            // select-device items present at that point. Items with other names keep their counts.
            foreach (SelectDevice item in m_UISelectDeviceList)
            {
                foreach (DeviceTestItem item2 in item.m_TestItemList)
                {
                    if (item2.m_OptionName.Equals(RAM_MEM_Test))
                    {
                        item2.m_CycleCount = RAMmem_Default_Cycle;
                    }
                    else if (item2.m_OptionName.Equals(RAM_Checkboard_Test))
                    {
                        item2.m_CycleCount = RAMmem_Default_Cycle;
                    }
                }
            }

            // Add ability to support parallel testing
            m_bIsSupportParallel = true;
            return m_DeviceList;
        }

        public override void RunDeviceTestItem(TestType testType, DeviceTestItem testItem, SelectDevice deviceItem)
        {
            Log.t("RAM->MemoryManager.cs: RunDeviceTestItem() function");

            // Stays 0 when the item has no customize setting. Otherwise it is the first setting's
            // value unboxed to int, which throws if that value is not a boxed int.
            int select_mode = 0;

            if (testItem.CustomizeSettingList != null && testItem.CustomizeSettingList.Count > 0)
            {
                select_mode = (int)testItem.CustomizeSettingList[0].GetParameterValue();
            }
            else
            {
                Log.t("RAM->MemoryManager.cs: RunDeviceTestItem() CustomizeSettingList is null");
            }

            Log.t("RAM->MemoryManager.cs: RunDeviceTestItem() select_mode = " + select_mode);

            // The item is pending until OneTestFinshHandler drops it after the test ends. Every
            // pending item runs in its own call here, so is_run keeps the handler from starting
            // a pending item again and all-done comes only when the last one ends.
            lock (_Fuctiontest)
            {
                _Fuctiontest.Add(testItem);
                is_run = true;
            }

            // Both names build the same dialog; only the option name passed to RAM_TEST.exe
            // differs. ShowDialog blocks this call until the form closes on a result message or a
            // cancel. Any other option name skips straight to the finish report.
            switch (testItem.m_OptionName)
            {
                case RAM_MEM_Test:
                    RAMP = new RAM_EXE.Ram_Process(testItem.m_CycleCount, testItem.m_OptionName, select_mode, base.m_TestProgressEvent, m_Type, _MemoryTestHandler.m_DeviceTypeForMulitDevice);
                    RAMP.ShowDialog();
                    break;

                case RAM_Checkboard_Test:
                    RAMP = new RAM_EXE.Ram_Process(testItem.m_CycleCount, testItem.m_OptionName, select_mode, base.m_TestProgressEvent, m_Type, _MemoryTestHandler.m_DeviceTypeForMulitDevice);
                    RAMP.ShowDialog();
                    break;
            }

            // The test has ended: report it finished, which raises all-done when nothing is left.
            OneTestFinshHandler(testItem.m_OptionName, EventArgs.Empty);
        }

        public override void CancelTest(string testItemName, string deviceName)
        {
            // Only the Ram_Process last stored in RAMP is cancelled. deviceName is not used, and
            // unknown test names, or no test started yet, do nothing.
            if (RAMP == null) return;
            // Cancel_Process closes the dialog, which releases the ShowDialog call in
            // RunDeviceTestItem so that call goes on to report the item finished.
            switch (testItemName)
            {
                case RAM_MEM_Test:
                    RAMP.Cancel_Process();
                    break;

                case RAM_Checkboard_Test:
                    RAMP.Cancel_Process();
                    break;
            }
        }

        public void OneTestFinshHandler(object sender, EventArgs e)
        {
            // OneTestItemFinish is static, and the thread methods subscribe this handler right
            // before raising it, so it unsubscribes first to run once per raise. Removing it when
            // not subscribed has no effect.
            OneTestItemFinish -= OneTestFinshHandler;

            // The sender carries the option name; a null or unmatched name removes nothing.
            string opname = sender as string;

            // Find out the tests that is run by the current thread, and remove them from the _Functiontest list (As they are finished)
            // These tests will be significant when checking if all the test item are finished - IF (_Fuctiontest.Count == 0), i.e all tests are done
            int remove_index = -1;
            lock (_Fuctiontest)
            {
                // Only the first item with that name is removed, so two pending items with the
                // same name need two finish reports.
                for (int i = 0; i < _Fuctiontest.Count; i++)
                {
                    if (opname == _Fuctiontest[i].m_OptionName)
                    {
                        remove_index = i;
                        break;
                    }
                }
                if (remove_index >= 0)
                {
                    _Fuctiontest.RemoveAt(remove_index);
                }
            }

            is_condiction = false;
            // The next item is read under the lock.
            DeviceTestItem dt = null;
            lock (_Fuctiontest)
            {
                if (_Fuctiontest.Count > 0)
                {
                    dt = _Fuctiontest[0];
                }
            }
            // Example: with Full Pattern and Checkerboard both pending, Full Pattern finishing
            // leaves [Checkerboard]. is_run is still true, so the handler returns without
            // all-done. When Checkerboard finishes, the list is empty and all-done is raised.
            if (dt != null && is_cancel_all == false)
            {

                // Both branches return, so all-done is reached only with nothing pending or
                // is_cancel_all set. A thread started here re-enters this handler through
                // OneTestItemFinish after it has cleared is_run.
                if (dt.m_OptionName == RAM_MEM_Test)
                {
                    if (is_run == true)
                    {
                        Log.w("[RAM][Test Process] CreateATestThread(): Run new test process, but => is_run = true => waiting");
                        return;
                    }

                    is_run = true;
                    is_run_fullpattern = true;

                    Log.w("[RAM][Test Process] CreateATestThread(): Run new test process, is_run = false => create new thread");

                    ParameterizedThreadStart pts = new ParameterizedThreadStart(ThreadRam_test);
                    Thread thr = new Thread(pts);
                    // The apartment must be set before Start. CPara carries the item's option name
                    // to the new thread.
                    thr.SetApartmentState(ApartmentState.STA);

                    var para = new CPara(dt.m_CycleCount, m_Type, dt.m_OptionName);

                    // Adding the device before Start gives RemoveCurrentTest on the new thread at
                    // least one entry to look at.
                    m_CurrentDeviceList.Add(Temp_SelectDevice);
                    thr.Start(para);
                    return;
                }
                else
                {
                    if (is_run == true)
                    {
                        Log.w("[RAM][Test Process] CreateATestThread(): Run new test process, but => is_run_checkerboard = true => waiting");
                        return;
                    }

                    is_run = true;
                    is_run_checkerboard = true;

                    Log.w("[RAM][Test Process] CreateATestThread(): Run new test process, is_run_checkerboard = false => create new thread");

                    ParameterizedThreadStart pts = new ParameterizedThreadStart(ThreadCheckBoard_test);
                    Thread thr = new Thread(pts);
                    thr.SetApartmentState(ApartmentState.STA);

                    var para = new CPara(dt.m_CycleCount, m_Type, dt.m_OptionName);

                    m_CurrentDeviceList.Add(Temp_SelectDevice);
                    thr.Start(para);
                    return;
                }
            }

            Is_add_to_list = false;

            if (is_alldone_event == false)
            {
                Log.t("RAM->MemoryManager.cs: OneTestFinshHandler() TestAllDoneEventArgs");
                m_TestAllDoneEvent(this, new TestAllDoneEventArgs(m_Type));
            }
        }

        /// <summary>
        /// Runs no test itself. If anything is still pending, it clears the running flags, drops
        /// the Checkerboard item from the current device and raises OneTestItemFinish. That
        /// re-enters OneTestFinshHandler on this thread with is_run now false.
        /// </summary>
        public void ThreadCheckBoard_test(object ParObject)
        {
            OneTestItemFinish += OneTestFinshHandler;
            Log.t("RAM->MemoryManager.cs: ThreadCheckBoard_test() function");

            CPara para = ParObject as CPara;

            lock (_Fuctiontest)
            {
                // With nothing pending there is no item to hand on, so no finish event is raised.
                if (_Fuctiontest.Count == 0)
                {
                    return;
                }
            }

            is_cancel = false;
            is_run = false;
            is_run_checkerboard = false;
            RemoveCurrentTest(RAM_Checkboard_Test);

            string test_log = "[MemoryManager][ThreadCheckBoard_test] Test is finished => is_run_checkerboard = " + is_run_checkerboard;

            Log.t(test_log);

            OneTestItemFinish(para.m_OptionName, EventArgs.Empty);
        }

        /// <summary>
        /// Same sequence as ThreadCheckBoard_test, for the Full Pattern item and its
        /// is_run_fullpattern flag.
        /// </summary>
        public void ThreadRam_test(object ParObject)
        {
            OneTestItemFinish += OneTestFinshHandler;
            Log.t("RAM->MemoryManager.cs: ThreadRam_test() function");

            CPara para = ParObject as CPara;

            lock (_Fuctiontest)
            {
                if (_Fuctiontest.Count == 0)
                {
                    return;
                }
            }
            is_cancel = false;

            is_run = false;
            is_run_fullpattern = false;
            RemoveCurrentTest(RAM_MEM_Test);

            string test_log = "[MemoryManager][ThreadRam_test] Test is finished => is_run = " + is_run;

            Log.t(test_log);

            OneTestItemFinish(para.m_OptionName, EventArgs.Empty);

        }

        /// <summary>
        /// For each entry in m_CurrentDeviceList it removes at most one item named testName, always
        /// from the first entry's list. Looping over a ToArray copy lets Remove change that list
        /// mid-loop, and an empty m_CurrentDeviceList removes nothing.
        /// </summary>
        private void RemoveCurrentTest(string testName)
        {
            Log.t("RAM->MemoryManager.cs: RemoveCurrentTest() function");

            foreach (SelectDevice sd in m_CurrentDeviceList)
            {
                foreach (DeviceTestItem dp in m_CurrentDeviceList[0].m_TestItemList.ToArray())
                {
                    if (dp.m_OptionName == testName)
                    {
                        m_CurrentDeviceList[0].m_TestItemList.Remove(dp);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Argument bundle for the thread start; the thread methods here read only m_OptionName.
        /// </summary>
        class CPara
        {
            public int m_CycleCount;
            public string m_Type;
            public string m_OptionName;

            public CPara(int m_CycleCount, string m_Type, string m_OptionName)
            {
                this.m_CycleCount = m_CycleCount;
                this.m_Type = m_Type;
                this.m_OptionName = m_OptionName;
            }
        }
    }//MemoryManager

}//RAM
