/*
 * Loads device-manager plug-ins from the Plugin folder (by default only RAM.dll), collects system,
 * battery and device details, and runs diagnostic test items chosen from a script or the UI. A
 * script or UI selection becomes a list of groups. SelectTest clones that list, splits it into one
 * sequential group and several parallel groups, and queues them in GroupQueue as entries. A
 * HardDisk or RAM worker thread, picked from the first device of the caller's list, pops one entry
 * at a time and starts threads that call DeviceManager.RunTest. Plug-ins report back through
 * TestProgressUpdate, which moves finished items out of the static running list and sets the
 * AutoResetEvent a runner is blocked on, so the next item, group or entry can start. getDeviceInfo
 * has to run before any script is converted, because conversion matches script device types
 * against the loaded managers; ReleaseEvent stops the workers and closes the wait handles.
 */
using System;
using System.Collections.Generic;
using DiagnosticPlugin;
using System.Threading;
using System.Reflection;
using Microsoft.Win32;
using ADCommonType;
using DiagnosticEvent;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using System.Management;
using LogDebug;
using System.Timers;
using BatteryInfoHandler;
using System.Text;
using System.Xml.Linq;
using System.Globalization;
using Timer = System.Timers.Timer;
using ErrorEventArgs = DiagnosticEvent.ErrorEventArgs;

namespace DeviceDiagnoser
{
    /// <summary>
    /// Per-instance fields hold the device managers, the per-test-type group lists and the timers.
    /// The waiting and running item lists, the group index and most wait handles are static, so
    /// every instance in the process shares them and their lock objects. Because the two worker
    /// loops pop from the same queue, whichever worker wakes first takes the entry at the head,
    /// whatever device type it holds.
    /// </summary>
    public class DeviceDiagnoserHandler_Memory
    {
        #region member variable
        /// <summary>
        /// CheckRAMSufficient converts free physical memory to MB and compares it with this value.
        /// Only strictly more than 600 MB free counts as sufficient. For example, 614,400 KB free
        /// is 600 MB, which is not enough, so SortRAMTest moves the RAM device out of the parallel
        /// groups.
        /// </summary>
        const int ReservedRAMSize = 600; // Reserved for sufficient RAM test, MB
        /// <summary>
        /// Each of these flags stores ScriptSupportParallel from the backend script last loaded for
        /// one test type: Final Short, Final Normal, Final Extended, Quick Scan and Customize.
        /// LoadBackendScript writes them before converting the script.
        /// </summary>
        private bool m_IsSSParallel = false;
        private bool m_IsSNParallel = false;
        private bool m_IsSEParallel = false;
        private bool m_IsQSParallel = false;
        private bool m_IsCSParallel = false;

        /// <summary>
        /// Wakes ThreadRunGroup, the HardDisk worker. Each Set lets one WaitOne through, and the
        /// worker sets it again after an entry while GroupQueue still holds more, so a single Set
        /// from SelectTest can drain several entries.
        /// </summary>
        private static AutoResetEvent m_RunAutoWait = new AutoResetEvent(false);
        /// <summary>
        /// The worker blocks on this event after starting every group of a parallel entry. It is
        /// set either by ThreadProc or by a non-parallel group's thread once
        /// IsParallelDeviceAllDone reports nothing left. The worker recreates or resets it for each
        /// entry and closes it and sets it to null afterwards.
        /// </summary>
        private static AutoResetEvent m_ParallelGroupAutoWait = new AutoResetEvent(false);
        /// <summary>
        /// RunSequentialGroup's thread sets this after finishing a group, including when it stopped
        /// early on cancel. That releases the worker to advance m_GroupIndex and start the next
        /// group, so sequential groups never overlap.
        /// </summary>
        private static AutoResetEvent m_SequentialGroupAutoWait = new AutoResetEvent(false);
        /// <summary>
        /// Plays the same role as m_RunAutoWait, but for ThreadRunGroup_memory, the RAM worker.
        /// </summary>
        private static AutoResetEvent m_RunAutoWait_memory = new AutoResetEvent(false);

        /// <summary>
        /// TestProgressUpdate sets this when an item of a parallel entry reaches 100% and no
        /// per-group event took the completion. ThreadProc waits on it and re-checks
        /// IsParallelDeviceAllDone after each wake.
        /// </summary>
        private static AutoResetEvent m_ParallelTestItemAutoWait = new AutoResetEvent(false);
        /// <summary>
        /// RunSequentialGroup waits on this after each RunTest call. TestProgressUpdate sets it
        /// when an item of a sequential entry reaches 100%, so the items of a sequential group run
        /// strictly one after another.
        /// </summary>
        private static AutoResetEvent m_SequentialTestItemAutoWait = new AutoResetEvent(false);
        /// <summary>
        /// RunParallelGroup resets this before starting the per-item threads of a
        /// parallel-supporting group and sets it after all of them are started. ReleaseEvent closes
        /// it.
        /// </summary>
        private ManualResetEvent m_CancelAwaitEvent = new ManualResetEvent(false);
        /// <summary>
        /// Holds one AutoResetEvent per group of the current parallel entry, indexed in the same
        /// order as the groups, so index i matches the m_GroupIndex stamped on that group's items.
        /// A non-parallel group's thread waits on its own event after every item, and
        /// TestProgressUpdate sets the event whose index matches the finished item. The list is
        /// empty between parallel entries. Guarded by HDDLockObject.
        /// </summary>
        private List<AutoResetEvent> m_HDDAwaitEventList = new List<AutoResetEvent>();
        /// <summary>
        /// Holds the items whose RunTest has been requested and that have not yet reported 100%.
        /// Items are added by AddRunningTestItemList and removed by RemoveRunningTestItemList.
        /// Guarded by TestItemLockObject.
        /// </summary>
        private static List<GroupTestItemLite> m_RunningTestItemList = new List<GroupTestItemLite>();
        /// <summary>
        /// Holds the selected items of the current queue entry that have not started yet. The
        /// worker rebuilds it when popping an entry, and CancelAllTest refills it from the queue
        /// and then drains it. When both lists are empty, IsTestAllDone returns true.
        /// </summary>
        private static List<GroupTestItemLite> m_WaitForTestItemList = new List<GroupTestItemLite>();
        /// <summary>
        /// Set to 0 when an entry is popped and incremented after each sequential group. During a
        /// parallel entry it is set to the group's position for groups that support parallel runs.
        /// </summary>
        private static int m_GroupIndex = 0;
        /// <summary>
        /// Guards GroupQueue. CancelAllTest takes it while already holding TestItemLockObject. In
        /// the rest of this class it is taken on its own, so the two locks are only ever nested in
        /// that one order.
        /// </summary>
        private static Object QueueLockObject = new Object();
        /// <summary>
        /// Guards m_HDDAwaitEventList for creation, lookup, setting and release.
        /// </summary>
        private static Object HDDLockObject = new Object();
        /// <summary>
        /// Guards m_RunningTestItemList and m_WaitForTestItemList. Every reader and writer of those
        /// lists in this class takes it.
        /// </summary>
        private static Object TestItemLockObject = new Object();
        /// <summary>
        /// Held by a worker from popping a queue entry until that entry has finished, so the two
        /// workers never run entries at the same time.
        /// </summary>
        private static Object RunGroupLockObject = new Object();
        /// <summary>
        /// CancelAllTest sets this flag. RunScriptTest clears it, and so does a worker each time it
        /// pops an entry. The runner loops check it after each item and stop their remaining items
        /// and groups.
        /// </summary>
        private bool m_IsCancelAll = false;
        /// <summary>
        /// The worker sets this for the current entry. TestProgressUpdate reads it to decide
        /// whether a completion wakes ThreadProc (parallel) or RunSequentialGroup (sequential).
        /// </summary>
        private bool m_IsParallelTest = false;
        /// <summary>
        /// The constructor sets this when the WinPE registry key exists. It is copied into every
        /// device manager, and it makes GetSystemInfo report "Windows PE" instead of querying
        /// Win32_OperatingSystem.
        /// </summary>
        private bool m_IsWinPEOS = false;
        /// <summary>
        /// RunScriptTest sets this to true. TestAllDoneUpdate returns at once while it is false.
        /// </summary>
        private bool m_IsTestRunning = false;


        /// <summary>
        /// A flattened list of the devices of all loaded managers. getDeviceInfo rebuilds it, and
        /// InfoUpdate patches it when a manager reports an enable/disable change.
        /// </summary>
        public List<Device> m_AllDeviceList;
        /// <summary>
        /// The managers created from the plug-in assembly. Each runner finds the manager for a
        /// device by comparing SelectDevice.m_DeviceType with DeviceManager.m_Type as strings, and
        /// the first match wins.
        /// </summary>
        public List<DeviceManager> m_AllDeviceMgrList;
        public string m_OSVersion = string.Empty;
        /// <summary>
        /// SelectTest sets this to true only for TestType.QAMode. While it is true, CancelAllTest
        /// calls each manager's CancelTest on its own thread instead of inline.
        /// </summary>
        private bool m_IsQAMode = false;
        /// <summary>
        /// Copied into each manager. In ConvertScriptToGroupList, a manager that found no devices
        /// gets a "&lt;type&gt;: Not Exist" placeholder device only when this flag is false.
        /// </summary>
        public bool m_IsACCMode = false;


        /// <summary>
        /// When this flag is true, every selected item on a device of type "Keyboard" runs with
        /// TestType.FinalTest_Short, whatever test type the queue entry carries. All three runner
        /// paths apply this rule.
        /// </summary>
        private bool _bFlag_QAModeFinalTest = false;

        /// <summary>
        /// Each list holds the result of ConvertScriptToGroupList for one test type, which is a
        /// single group. RunScriptTest hands the matching list to SelectTest, and an empty list
        /// raises the "not support" error instead.
        /// </summary>
        public List<GroupTestItem> m_QuickScanGroupTestItemList = new List<GroupTestItem>();
        public List<GroupTestItem> m_FinalShortGroupTestItemList = new List<GroupTestItem>();
        public List<GroupTestItem> m_FinalNormalGroupTestItemList = new List<GroupTestItem>();
        public List<GroupTestItem> m_FinalExtendedGroupTestItemList = new List<GroupTestItem>();
        public List<GroupTestItem> m_CustomizeGroupTestItemList = new List<GroupTestItem>();

        /// <summary>
        /// LoadBackendScript sets this only for QuickScan and Customize scripts.
        /// </summary>
        private TestType m_CurrentTestType = TestType.None;
        /// <summary>
        /// For each Final test type, the first backend script item passed to LoadBackendScript is
        /// kept; later ones do not replace it.
        /// </summary>
        private BackendScriptItem m_SSScriptItem = null;
        private BackendScriptItem m_SNScriptItem = null;
        private BackendScriptItem m_SEScriptItem = null;

        /// <summary>
        /// The loop condition of both worker threads. ReleaseEvent clears it before aborting them.
        /// </summary>
        private bool KEY = true;
        /// <summary>
        /// SelectTest creates this on its first HardDisk request; later requests only set
        /// m_RunAutoWait. The memory worker field below follows the same pattern for RAM.
        /// </summary>
        private Thread RunGroupListThread = null;
        private Thread RunGroupListThread_memory = null;
        /// <summary>
        /// Created by the first SelectTest. Each entry is either the sequential group or the list
        /// of parallel groups produced by one SelectTest call. It stays null until then, and
        /// CancelAllTest returns early in that state.
        /// </summary>
        private Queue<GroupQueueStructure> GroupQueue; // For select test queueing
        /// <summary>
        /// The ThreadProc thread that waits out the per-item threads of a parallel-supporting
        /// group. Before running a new entry, a worker aborts any previous instance and nulls this
        /// field.
        /// </summary>
        private Thread ParallelGroupThread = null;

        /// <summary>
        /// Calls GetAllBatteryInformation every 2000 ms between StartGetBatteryInfo and
        /// EndGetBatteryInfo.
        /// </summary>
        private Timer m_BatteryInfoTimer;
        private ElapsedEventHandler m_ElapsedEvent;

        /// <summary>
        /// A rolling window of the last 60 Power samples. Each supported battery adds one sample
        /// per tick, all to this one list, and the list's average is reported as "Average Watt".
        /// </summary>
        private List<int> m_BatteryPowerList;
        /// <summary>
        /// The list most recently built by GetPartBatteryInformation, and also that method's return
        /// value.
        /// </summary>
        private List<BatteryInformation> partbatteryInfoList;
        /// <summary>
        /// Enables the one-time verbose dump of battery values and the "not supported" warnings.
        /// Both battery methods share it, and it is cleared after the first supported battery is
        /// logged.
        /// </summary>
        private bool Debug_bFlag_First = true;

        /// <summary>
        /// GetSystemInfo fills this dictionary. getDeviceInfo hands the same instance to every
        /// manager as m_dBasicSysInfo, and SetTestIsActive reads SNID and SerialNumber from it.
        /// </summary>
        public Dictionary<SystemInfoKey, string> m_SystemInfo;
        /// <summary>
        /// Public delegates the UI assigns. Each one is invoked directly after a null check, on
        /// whatever thread raised the underlying event.
        /// </summary>
        public DeviceInfoEventHandler m_DeviceInfoEventHandler;
        public LoadScriptEventHandler m_LoadScriptEventHandler;
        public TestProgressEventHandler m_TestProgressEventHandler;
        public TestAllDoneEventHandler m_TestAllDoneEventHandler;
        public SMARTInfoEventHandler m_SMARTInfoEventHandler;
        public BatteryInfoEventHandler m_BatteryInfoEventHandler;
        public CustomizeScriptEventHandler m_CustomizeScriptEventHandler;
        public InformationUpdateEventHandler m_InfoUpdateEventHandler;
        public ErrorTypeHandler m_ErrorTypeHandler;
        public TestIsActiveEventHandler m_TestIsActiveEventHandler;

        /// <summary>
        /// getDeviceInfo sets this on its first run.
        /// </summary>
        private bool _ScriptLoaded;

        /// <summary>
        /// Built from the current directory when the instance is created; GetBatterySpcialUnit
        /// reads the per-model capacity units from this file.
        /// </summary>
        private string BatteryListFile = Directory.GetCurrentDirectory() + "\\Plugin\\BatteryList.xml";

        private object m_UIListIndexLockHandler;
        private List<SelectTestItem> m_UISelectTestList;

        private List<SMARTInfo> m_SMARTInfoList;

        #endregion

        #region properties
        /// <summary>
        /// getDeviceInfo passes this pattern to Directory.GetFiles. Because the property is
        /// virtual, a subclass can widen it to load more plug-ins, and only then do the name-prefix
        /// exclusions in getDeviceInfo take effect.
        /// </summary>
        protected virtual string PluginSearchPattern
        {
            get { return "RAM.dll"; }
        }
        #endregion

        #region native method
        [DllImport("BatteryInformation.dll")]
        static extern BatteryInfoData GetBatteryInfo();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder retVal, int nSize, string lpFileName);
        #endregion

        #region public method

        #region APIs
        /// <summary>
        /// Creates the containers, detects WinPE and fills the system info. Device managers are not
        /// loaded here; getDeviceInfo or GetTotalDeviceInfoAsync does that. Both timers are created
        /// without handlers and stay stopped until their Start methods attach a handler.
        /// </summary>
        public DeviceDiagnoserHandler_Memory()
        {
            // Get all device info
            m_AllDeviceList = new List<Device>();
            m_AllDeviceMgrList = new List<DeviceManager>();
            m_SystemInfo = new Dictionary<SystemInfoKey, string>();
            m_UISelectTestList = new List<SelectTestItem>();
            _ScriptLoaded = false;

            // Only the existence of the key is tested; none of its values are read.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion\\WinPE");
            if (regKey != null)
            {
                m_IsWinPEOS = true;
                Log.i("Diagnoser, the OS is WinPE");
            }

            // Must come after the WinPE check, because GetSystemInfo uses m_IsWinPEOS to choose
            // how it reports the OS version.
            GetSystemInfo();

            m_BatteryPowerList = new List<int>();
            m_BatteryInfoTimer = new Timer();
            m_ElapsedEvent = new ElapsedEventHandler(CheckBatteryInfoEvent);
            // m_SetIsActiveTimer is declared further down the class, but it has to exist before
            // SelectTest calls StartTestIsActiveTimer.
            m_SetIsActiveTimer = new Timer();
            m_ElapsedEvent_TestIsActive = new ElapsedEventHandler(SetTestIsActive);


        }

        ~DeviceDiagnoserHandler_Memory()
        {
        }

        /// <summary>
        /// Get a instanced ManagementObjectSearcher
        /// * Caller need to control this querier instance
        /// <param name="Key">
        /// The Key of Win32_ Method
        /// eg. Win32_BIOS
        /// </param>
        /// <param name="selectValue">
        /// which value you want to get
        /// * if you don't pass, it will be get all value ("*")
        /// </param>
        /// </summary>
        public ManagementObjectSearcher GetManagementSearcher(string Key, string selectValue = "*")
        {
            // The query is built by plain concatenation. For example, Key "Win32_BIOS" with the
            // default gives "select * from Win32_BIOS". The searcher is not queried until the
            // caller calls Get().
            ManagementObjectSearcher querier = new ManagementObjectSearcher("select " + selectValue + " from " + Key);

            return querier;
        }

        /// <summary>
        /// Make one thread to do querying Device info for Diag UI using
        /// </summary>
        ///  <seealso cref="getDeviceInfo"/>
        public void GetTotalDeviceInfoAsync()
        {
            // getDeviceInfo runs on a new foreground thread, so this returns before any plug-in is
            // loaded. The results arrive only through m_DeviceInfoEventHandler.
            Thread _Thread = new Thread(new ThreadStart(getDeviceInfo));
            _Thread.Start();
        }

        /// <summary>
        /// Parsing Hardware device info
        /// </summary>
        private void AddDeviceList(DeviceManager deviceMgr)
        {
            // Exceptions from GenerateDevices are logged and swallowed, so a manager that fails to
            // enumerate contributes no devices but is still kept in m_AllDeviceMgrList.
            try
            {
                List<Device> deviceList = deviceMgr.GenerateDevices();
                if (deviceList != null)
                {
                    foreach (Device device in deviceList)
                    {
                        m_AllDeviceList.Add(device);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e("Memory error " + ex.Message);
            }
        }

        private void RemoveDeviceList(DeviceManager deviceMgr)
        {
            // Removes the manager's current m_DeviceList objects from the flat list by reference.
            // InfoUpdate calls this before AddDeviceList regenerates the devices, so the old
            // objects are gone before the new ones are added.
            List<Device> deviceList = deviceMgr.m_DeviceList;
            if (deviceList != null)
            {
                foreach (Device device in deviceList)
                {
                    m_AllDeviceList.Remove(device);
                }
            }
        }

        /// <summary>
        /// 
        /// Load the plugin device managers and query Device info for Diag UI using
        /// 
        /// </summary>
        public void getDeviceInfo()
        {
            // Rebuilds everything from scratch on every call. Both lists are cleared first, every
            // manager is created again with fresh event subscriptions, and its devices are
            // generated and then reported to the UI as DeviceTypeInfo pairs.
            DateTime dateTime_start = System.DateTime.Now;

            m_AllDeviceList.Clear();
            m_AllDeviceMgrList.Clear();

            DateTime dateTime_end;

           
            string myPath = Directory.GetCurrentDirectory();
            myPath += "\\Plugin";
            
            // Here the search pattern matches only RAM.dll in the Plugin folder, so at most one
            // assembly is loaded; DeviceDiagnoserHandler loads every plug-in there.
            String[] filesList = Directory.GetFiles(myPath, PluginSearchPattern);
            for(int i = 0; i < filesList.Length; i++)
            {
                Assembly myDllAssembly;
                try
                {
                    // Strips the directory part. For example, "C:\app\Plugin\RAM.dll" becomes
                    // "RAM.dll", which is then loaded through the relative path "Plugin\RAM.dll"
                    // against the same current directory.
                    filesList[i] = filesList[i].Substring(filesList[i].LastIndexOf("\\") + 1, filesList[i].Length - (filesList[i].LastIndexOf("\\") + 1));

                    // With the default pattern, none of these prefixes can match. They only skip
                    // files when a subclass widens PluginSearchPattern.
                    if (filesList[i].StartsWith("AForge.") || 
                        filesList[i].StartsWith("avcodec") ||
                        filesList[i].StartsWith("avdevice") ||
                        filesList[i].StartsWith("avfilter") ||
                        filesList[i].StartsWith("avformat") ||
                        filesList[i].StartsWith("avutil") ||
                        filesList[i].StartsWith("swscale"))
                    {
                        continue;
                    }

                    myDllAssembly = Assembly.LoadFrom("Plugin\\" + filesList[i]);
                    Log.t("[DeviceDiagnoserHandler_Memory] Now loading dll file: " + filesList[i]);
                    
                }
                catch (BadImageFormatException ex1)
                {
                    // A file that is not a valid assembly, or that fails to load, is logged and
                    // the exception is rethrown. That ends the whole scan, so no later plug-in is
                    // loaded and no device event is raised.
                    Log.e("[DeviceDiagnoserHandler] Exception on loading: " + filesList[i], ex1);
                    throw ex1;
                }
                catch (FileLoadException ex2)
                {
                    Log.e("[DeviceDiagnoserHandler] Exception on loading: " + filesList[i], ex2);
                    throw ex2;
                }

                Type[] objTypes = myDllAssembly.GetExportedTypes();
                for (int j = 0; j < objTypes.Length; j++)
                {
                    // Only exported types whose direct base class is
                    // DiagnosticPlugin.DeviceManager are taken; a class deriving from a subclass
                    // of it is not picked up. The type needs a public parameterless constructor,
                    // since it is created with an empty argument array.
                    if (objTypes[j].BaseType != null && objTypes[j].BaseType.ToString() == "DiagnosticPlugin.DeviceManager")
                    {
                        object myTypeInstance = Activator.CreateInstance(objTypes[j], new object[0]);
                        DeviceManager deviceMgr = (DeviceManager)myTypeInstance;

                        // The flags and the shared system-info dictionary are set before
                        // AddDeviceList calls GenerateDevices. The three subscriptions route the
                        // manager's progress, all-done and info-change events through this class.
                        deviceMgr.m_IsWinPEOS = m_IsWinPEOS;
                        deviceMgr.m_IsACCMode = m_IsACCMode;
                        deviceMgr.m_dBasicSysInfo = m_SystemInfo;
                        deviceMgr.m_TestProgressEvent += new TestProgressEventHandler(TestProgressUpdate);
                        deviceMgr.m_TestAllDoneEvent += new TestAllDoneEventHandler(TestAllDoneUpdate);
                        deviceMgr.m_InfoUpdateEvent += new InformationUpdateEventHandler(InfoUpdate);

                        m_AllDeviceMgrList.Add(deviceMgr);
                        AddDeviceList((DeviceManager)myTypeInstance);
                    }

                }
            }
            
            
            // The UI gets one type/hardware-info pair per device, in load order.
            List<DeviceTypeInfo> deviceTypes = new List<DeviceTypeInfo>();
            foreach (Device device in m_AllDeviceList) {
                deviceTypes.Add(new DeviceTypeInfo(device.m_Type, device.m_HWInfo));
            }

            if (m_DeviceInfoEventHandler != null) m_DeviceInfoEventHandler(this, new DeviceInfoEventArgs(deviceTypes));

            if (!_ScriptLoaded)
            {
                _ScriptLoaded = true;
                if (m_LoadScriptEventHandler != null)
                {
                }
            }

            // Only the timing is logged; the result is delivered through the event above.
            dateTime_end = System.DateTime.Now;
            TimeSpan dateTime_diff = dateTime_end.Subtract(dateTime_start);

            Log.d("[#####][DeviceDiagnoserHandler] getDeviceInfo(): Start time = " + dateTime_start.ToString("HH:mm:ss.ffffff"));
            Log.d("[#####][DeviceDiagnoserHandler] getDeviceInfo(): End time   = " + dateTime_end.ToString("HH:mm:ss.ffffff"));
            Log.d("[#####][DeviceDiagnoserHandler] getDeviceInfo(): Duration ---------------------------------- = " + dateTime_diff.ToString());

        }

        /// <summary>
        /// 
        /// Get System info
        /// 
        /// </summary>
        /// <returns>
        /// get System info list
        /// </returns>
        public Dictionary<SystemInfoKey, string> GetSystemInfo()
        {
            // Clear followed by Add means each key is expected at most once per call.
            // Dictionary.Add throws on a duplicate key, so a WMI class that returns a second
            // instance throws inside that section and the section's catch ends it. Each section
            // has its own try, so one failing query does not stop the others.
            m_SystemInfo.Clear();
            ManagementObjectSearcher querier;

            try
            {
                querier = GetManagementSearcher("Win32_ComputerSystemProduct");

                foreach (ManagementObject info in querier.Get())
                {
                    // Only the first Win32_ComputerSystemProduct instance is added; a second would
                    // throw a duplicate-key exception, which the catch below logs.
                    m_SystemInfo.Add(SystemInfoKey.ProductName, info.GetPropertyValue("Name").ToString() == null ? "None" : info.GetPropertyValue("Name").ToString().Trim());
                }
            }
            catch (Exception ex)
            {
                Log.e("Diagnoser::GetSystemInfo, Get System Info Win32_ComputerSystemProduct error " + ex.Message);
            }

            try
            {
                querier = GetManagementSearcher("Win32_BIOS");

                foreach (ManagementObject info in querier.Get())
                {
                    m_SystemInfo.Add(SystemInfoKey.BIOSManufacturer, info.GetPropertyValue("Manufacturer").ToString() == null ? "None" : info.GetPropertyValue("Manufacturer").ToString().Trim());
                    m_SystemInfo.Add(SystemInfoKey.BIOSVersion, info.GetPropertyValue("SMBIOSBIOSVersion").ToString() == null ? "None" : info.GetPropertyValue("SMBIOSBIOSVersion").ToString().Trim());
                    m_SystemInfo.Add(SystemInfoKey.BIOSReleaseDate, info.GetPropertyValue("ReleaseDate").ToString() == null ? "None" : info.GetPropertyValue("ReleaseDate").ToString().Trim());

                    string newSN = string.Empty;
                    // The serial number is trimmed before checks. An empty result adds no
                    // SerialNumber key, and SetTestIsActive then sends "NA".
                    newSN = info.GetPropertyValue("SerialNumber").ToString().Trim();

                    if (newSN != string.Empty)
                    {
                        m_SystemInfo.Add(SystemInfoKey.SerialNumber, newSN);

                        // Derives two values from a serial of at least 22 characters. PartNumber
                        // is characters 0–9. SNID is characters 10–12, then characters 13–17 read
                        // as hex, turned into decimal and left-padded with zeros to six digits,
                        // then characters 18–19. For example, "0001F" becomes 31 and then
                        // "000031".
                        if (newSN.Length >= 22)
                        {
                            string originalNum = newSN.Substring(13, 5);
                            string newNum = string.Empty;
                            // Convert.ToInt32 with base 16 throws FormatException when those five
                            // characters are not hex. The catch below then logs the error, and the
                            // remaining BIOS keys of this section are not added.
                            string newCounter = Convert.ToInt32(originalNum, 16).ToString();

                            // The padding loop runs 6 minus the digit count times. For "FFFFF" the
                            // decimal value 1048575 has seven digits, so the loop runs zero times
                            // and the SNID is one character longer than usual.
                            for (int counter = 0; counter < 6 - newCounter.Length; counter++)
                            {
                                newNum = newNum + "0";
                            }

                            string SNID = newSN.Substring(10, 3) + newNum + newCounter + newSN.Substring(18, 2);
                            string PartNumber = newSN.Substring(0, 10);

                            m_SystemInfo.Add(SystemInfoKey.SNID, SNID);
                            m_SystemInfo.Add(SystemInfoKey.PartNumber, PartNumber);
                        }
                        else
                        {
                            Log.e("Diagnoser::GetSystemInfo, Get SNID & Part Number error (SN length is incorrect) => SN: " + newSN);
                        }

                    }
                    else
                    {
                        Log.e("Diagnoser::GetSystemInfo, Get Serial Number error => GetPropertyValue(\"SerialNumber\") return NULL");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e("Diagnoser::GetSystemInfo, Get System Info Win32_BIOS error " + ex.Message);
            }

            try
            {
                // Under WinPE the OS key is fixed to "Windows PE" without any WMI query. Otherwise
                // Caption is used, with Environment.OSVersion as the fallback when Caption is
                // null.
                if (m_IsWinPEOS)
                {
                    m_SystemInfo.Add(SystemInfoKey.OSVersion, "Windows PE");
                    m_OSVersion = "Windows PE";
                }
                else
                {
                    querier = GetManagementSearcher("Win32_OperatingSystem");

                    foreach (ManagementObject info in querier.Get())
                    {
                        if (info.GetPropertyValue("Caption") != null)
                        {

                            m_SystemInfo.Add(SystemInfoKey.OSVersion, info.GetPropertyValue("Caption").ToString().Trim());

                            m_OSVersion = info.GetPropertyValue("Caption").ToString().Trim();
                        }
                        else
                        {
                            OperatingSystem osInfo = Environment.OSVersion;
                            if (osInfo.VersionString != null)
                            {
                                m_SystemInfo.Add(SystemInfoKey.OSVersion, osInfo.VersionString.Trim());
                                m_OSVersion = osInfo.VersionString.Trim();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e("Diagnoser::GetSystemInfo, Get System Info Win32_OperatingSystem error " + ex.Message);
            }

            try
            {
                Log.d("Diagnoser::GetSystemInfo, Now Get FUB Info ");
                string InfoString_FUB = string.Empty;
                FUB_Memory FUB = new FUB_Memory();
                InfoString_FUB = FUB.GetFUBString();

                // Characters 10–14 of the FUB string are decoded. A string shorter than 15
                // characters makes Substring throw, and the catch then stores an empty FUB value.
                InfoString_FUB = InfoString_FUB.Substring(10, 5);
                Log.d("Diagnoser::GetSystemInfo, The FUB data string is : " + InfoString_FUB.ToString());
                Log.d("Diagnoser::GetSystemInfo, The FUB data string is : " + DecodeFUB(InfoString_FUB.ToString()));

                m_SystemInfo.Add(SystemInfoKey.FUB, DecodeFUB(InfoString_FUB.ToString()));
            }
            catch (Exception ex)
            {
                Log.e("Diagnoser::GetSystemInfo, Get FUB Info error " + ex.ToString());
                m_SystemInfo.Add(SystemInfoKey.FUB, string.Empty);
            }

            // "Unknown" stays unless a string "type" value is found. The second, non-Wow6432Node
            // path is read only when the first key exists but has no string value; when the first
            // key is missing, the second path is not tried.
            string type = "Unknown";
            RegistryKey xKey = null;
            try
            {
                xKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\OEM\\Metadata");
                if (xKey != null)
                {
                    object model = xKey.GetValue("type");
                    if (model != null && model is string)
                    {
                        xKey.Close();
                        type = (string)model;
                    }
                    else
                    {
                        xKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\OEM\\Metadata");
                        if (xKey != null)
                        {
                            model = xKey.GetValue("type");
                            if (model != null && model is string)
                            {
                                xKey.Close();
                                type = (string)model;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                type = "Unknown";
            }
            // This key is added outside the try, so SmBiosType appears in the dictionary on every
            // call.
            m_SystemInfo.Add(SystemInfoKey.SmBiosType, type);

            try
            {
                // Adds the Win32_BaseBoard serial number. When the query itself fails, the catch
                // stores an empty string under the same key instead.
                querier = GetManagementSearcher("Win32_BaseBoard");

                foreach (ManagementObject info in querier.Get())
                {
                    m_SystemInfo.Add(SystemInfoKey.MainboardSerialNumber, info.GetPropertyValue("SerialNumber").ToString() == null ? "None" : info.GetPropertyValue("SerialNumber").ToString().Trim());
                }
            }
            catch (Exception ex)
            {
                Log.e("Diagnoser::GetSystemInfo, Get System Info Win32_BaseBoard error " + ex.Message);
                m_SystemInfo.Add(SystemInfoKey.MainboardSerialNumber, string.Empty);
            }

            // Logs every collected key and value once per call.
            foreach (KeyValuePair<SystemInfoKey, string> item in m_SystemInfo)
            {
                Log.i("Diagnoser::GetSystemInfo key = " + item.Key.ToString() + ", value = " + item.Value.ToString());
            }

            return m_SystemInfo;
        }

        /// <summary>
        /// 
        /// Pass the dictionary to the device managers of the given device type.
        /// 
        /// </summary>
        public void SetTemperatureDictionary(Dictionary<string, bool> dict, string DeviceType)
        {
            // Hands the same dictionary instance to every manager whose m_Type equals DeviceType;
            // nothing is copied here.
            foreach (DeviceManager deviceMgr in m_AllDeviceMgrList)
            {
                if (deviceMgr.m_Type == DeviceType)
                {
                    deviceMgr.SetDictionary(dict);
                }
            }
        }

        #region Event pass handler

        /// <summary>
        /// Every step below, including the list bookkeeping and waking the blocked runner, sits
        /// inside this check. So m_TestProgressEventHandler has to be subscribed before a test
        /// starts, or items never leave the running list.
        /// </summary>
        private void TestProgressUpdate(Object source, TestProgressEventArgs e)
        {
            if (m_TestProgressEventHandler != null)
            {
                // An error flagged as a user cancel cancels the whole run. The m_IsCancelAll check
                // stops a second CancelAllTest while one is already under way.
                if (e.m_TestStatus == TestProgressEventArgs.TestStatus.Error && !m_IsCancelAll && e.m_isCancelledByUser)
                    CancelAllTest();

                bool isHDDEventSet = false;
                // A 100% event that is not Hide marks the item finished. A Hide event at 100% is
                // only forwarded, and the item stays in the running list.
                if (e.m_Percentage == 100 && e.m_TestStatus != TestProgressEventArgs.TestStatus.Hide)
                {
                    // When no running entry matches, the returned dummy has group index -1 and
                    // m_IsParallel false. Its index fails the first check below, so the completion
                    // goes to the per-item events instead.
                    GroupTestItemLite testItem = RemoveRunningTestItemList(e.m_FunctionType, e.m_DeviceTypeForMultiDevice);

                    // Check if AutoResetEvent of HDD
                    lock (HDDLockObject)
                    {
                        // A completion goes to the per-group event only for an item of a
                        // non-parallel group with an existing event at its index. During a
                        // sequential entry the list is empty, because ReleaseHDDAutoResetEvent
                        // clears it after every parallel entry, so the Count test fails and the
                        // sequential event is used. Setting isHDDEventSet makes sure one
                        // completion wakes exactly one waiter.
                        if (testItem.m_GroupIndex >= 0 && m_HDDAwaitEventList.Count > testItem.m_GroupIndex &&
                            m_HDDAwaitEventList[testItem.m_GroupIndex] != null &&
                            !testItem.m_IsParallel)
                        {
                            Log.d(String.Format("[DeviceDiagnoser] m_HDDAwaitEventList Set {0}", m_HDDAwaitEventList[testItem.m_GroupIndex].Handle.ToInt64()));
                            m_HDDAwaitEventList[testItem.m_GroupIndex].Set();
                            isHDDEventSet = true;
                        }
                    }
                }

                // The UI receives the item's own event before the all-done check below, so "All
                // done" arrives after the last item's 100% update.
                m_TestProgressEventHandler(this, e);
                // Entries still in the queue with a selected item keep the run from counting as all
                // done. SelectTest also queues an empty sequential group, which never reports.
                bool isQueueEmpty;
                lock (QueueLockObject)
                {
                    isQueueEmpty = GroupQueue == null || !GroupQueue.Any(q => q.m_GroupList.Any(g => g.m_SelectDeviceList.Any(d => d.m_TestItemList.Any(t => t.m_SelectStatus))));
                }
                // The run counts as complete only when both static lists are empty and no queued
                // entry still holds a selected item. The keep-alive timer is stopped at the same
                // moment the all-done event goes out.
                if (IsTestAllDone() && isQueueEmpty)
                {
                    Log.d("[DeviceDiagnoser] TestProgressUpdate() Send All Done Event.");
                    if (m_TestAllDoneEventHandler != null) m_TestAllDoneEventHandler(this, new TestAllDoneEventArgs("All done"));

                    EndTestIsActiveTimer();
                }

                // Resume "Every test item is completed" event handle
                if (e.m_Percentage == 100 && e.m_TestStatus != TestProgressEventArgs.TestStatus.Hide && !isHDDEventSet)
                {
                    // The two branches follow the mode the worker set for the current entry. Set
                    // on a handle ReleaseEvent already closed throws ObjectDisposedException,
                    // which is logged and ignored here.
                    if (m_IsParallelTest && m_ParallelTestItemAutoWait != null)
                    {
                        try
                        {
                            Log.d("[DeviceDiagnoser] TestProgressUpdate(): m_ParallelTestItemAutoWait.Set() " + e.m_FunctionType);
                            m_ParallelTestItemAutoWait.Set();
                        }
                        catch (Exception ex)
                        {
                            Log.e("[DeviceDiagnoser] TestProgressUpdate()", ex);
                        }

                    }
                    else if (!m_IsParallelTest && m_SequentialTestItemAutoWait != null)
                    {
                        try
                        {
                            Log.d("[DeviceDiagnoser] TestProgressUpdate(): m_SequentialTestItemAutoWait.Set() " + e.m_FunctionType);
                            m_SequentialTestItemAutoWait.Set();
                        }
                        catch (Exception ex)
                        {
                            Log.e("[DeviceDiagnoser] TestProgressUpdate()", ex);
                        }
                    }

                    else if (m_ParallelTestItemAutoWait == null)
                        Log.d("[DeviceDiagnoser] TestProgressUpdate(): m_ParallelTestItemAutoWait == null");
                    else if (m_SequentialTestItemAutoWait == null)
                        Log.d("[DeviceDiagnoser] TestProgressUpdate(): m_SequentialTestItemAutoWait == null");
                }
            }
        }

        /// <summary>
        /// Moves the given object itself. List.Remove matches through the type's Equals, so this
        /// overload relies on how GroupTestItemLite compares.
        /// </summary>
        private void AddRunningTestItemList(GroupTestItemLite RunningTestItem)
        {
            lock (TestItemLockObject)
            {
                m_RunningTestItemList.Add(RunningTestItem);

                m_WaitForTestItemList.Remove(RunningTestItem);
            }
        }

        /// <summary>
        /// Moves the first waiting entry whose function name and multi-device name both match. When
        /// none matches, for example because the worker rebuilt the lists for a new entry, nothing
        /// changes, and the later 100% event finds no running entry either.
        /// </summary>
        private void AddRunningTestItemList(string TestItemName, string DeviceName)
        {
            GroupTestItemLite item;
            lock (TestItemLockObject)
            {
                item = null;
                foreach (GroupTestItemLite LiteItem in m_WaitForTestItemList)
                {
                    if (LiteItem.m_FunctionName.Equals(TestItemName) && LiteItem.m_DeviceTypeForMultiDevice.Equals(DeviceName))
                    {
                        item = LiteItem;
                        break;
                    }
                }

                if (item == null) return;

                m_RunningTestItemList.Add(item);

                m_WaitForTestItemList.Remove(item);
            }
        }

        /// <summary>
        /// Removes only the first match. When the same item name and device appear twice, each 100%
        /// event removes one of them in list order. Returning right after Remove keeps the
        /// enumeration from running on the changed list.
        /// </summary>
        private GroupTestItemLite RemoveRunningTestItemList(string TestItemName, string DeviceName)
        {
            lock (TestItemLockObject)
            {
                foreach (GroupTestItemLite item in m_RunningTestItemList)
                {
                    if (item.m_FunctionName.Equals(TestItemName) && item.m_DeviceTypeForMultiDevice.Equals(DeviceName))
                    {
                        Log.d("[DeviceDiagnoser] RemoveRunningTestItemList() Remove Finished TestItem: " + item.m_FunctionName);

                        m_RunningTestItemList.Remove(item);

                        return item;
                    }
                }
            }
            // This dummy is recognised by its -1 group index in TestProgressUpdate.
            return new GroupTestItemLite(-1, string.Empty, string.Empty, string.Empty, false, false); ;
        }

        /// <summary>
        /// Returns the group index of the removed waiting entry, or -1 when there is none.
        /// </summary>
        private int RemoveWaitForTestItemList(string TestItemName, string DeviceName)
        {
            lock (TestItemLockObject)
            {
                foreach (GroupTestItemLite item in m_WaitForTestItemList)
                {
                    if (item.m_FunctionName.Equals(TestItemName) && item.m_DeviceTypeForMultiDevice.Equals(DeviceName))
                    {
                        Log.d("[DeviceDiagnoser] RemoveWaitForTestItemList() Remove Waited TestItem: " + item.m_FunctionName);

                        m_WaitForTestItemList.Remove(item);

                        return item.m_GroupIndex;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// True only when nothing is waiting and nothing is running. CancelAllTest and
        /// TestProgressUpdate use it to decide whether to send "All done".
        /// </summary>
        private bool IsTestAllDone()
        {
            lock (TestItemLockObject)
            {
                if (m_RunningTestItemList.Count == 0 && m_WaitForTestItemList.Count == 0) return true;
            }
            return false;
        }

        /// <summary>
        /// The worker stamps every item of one queue entry with the same m_IsMultiDeviceParallel
        /// value. So during a parallel entry this becomes true only when no item of that entry is
        /// waiting or running. It is static so the static ThreadProc can call it.
        /// </summary>
        private static bool IsParallelDeviceAllDone()
        {
            lock (TestItemLockObject)
            {
                foreach (GroupTestItemLite item in m_WaitForTestItemList)
                {
                    if (item.m_IsMultiDeviceParallel) return false;
                }

                foreach (GroupTestItemLite item in m_RunningTestItemList)
                {
                    if (item.m_IsMultiDeviceParallel) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns how many items of the given group are still waiting or running; 0 means the
        /// group is finished.
        /// </summary>
        private int IsGroupAllDone(int GroupIndex)
        {
            int i;
            lock (TestItemLockObject)
            {
                i = 0;
                foreach (GroupTestItemLite item in m_WaitForTestItemList)
                {
                    if (item.m_GroupIndex == GroupIndex) i++;
                }

                foreach (GroupTestItemLite item in m_RunningTestItemList)
                {
                    if (item.m_GroupIndex == GroupIndex) i++;
                }
                return i;
            }
        }

        /// <summary>
        /// Only logs the device type that a manager reported as done.
        /// </summary>
        private void TestAllDoneUpdate(Object source, TestAllDoneEventArgs e)
        {
            Log.i("Diagnoser::TestAllDoneUpdate e.devicetype = " + e.GetDeviceType());

            if (!m_IsTestRunning) return;
        }

        /// <summary>
        /// Raises ChangedStart and ChangedEnd on the same argument object around the refresh, so
        /// the UI can bracket the change. Only an enable/disable change rebuilds this manager's
        /// devices. The sender must be the DeviceManager itself, because it is cast directly.
        /// </summary>
        private void InfoUpdate(Object source, InformationUpdateEventArgs e)
        {
            if (m_InfoUpdateEventHandler != null)
            {
                e.m_ChangedStatus = ChangedStatus.ChangedStart;
                m_InfoUpdateEventHandler(this, e);
            }

            if (e.m_bEnableDisableChanged)
            {
                DeviceManager deviceMgr = (DeviceManager)source;

                // Removal uses the manager's current device list before AddDeviceList asks it for
                // a new one; the reverse order would leave the old objects in the flat list.
                RemoveDeviceList(deviceMgr);

                AddDeviceList(deviceMgr);
            }

            if (m_InfoUpdateEventHandler != null)
            {
                e.m_ChangedStatus = ChangedStatus.ChangedEnd;
                m_InfoUpdateEventHandler(this, e);
            }
        }

        /// <summary>
        /// Lists every XML file in the CustomizeScript folder as a ScriptItem. The event is raised
        /// even when the folder is missing, in which case the list is empty.
        /// </summary>
        public List<ScriptItem> GenerateCustomizeScriptItem()
        {
            List<ScriptItem> localScriptList = new List<ScriptItem>();
            string myPath = Directory.GetCurrentDirectory();
            myPath += "\\CustomizeScript\\";

            if (Directory.Exists(myPath))
            {
                String[] filesList = Directory.GetFiles(myPath, "*.xml");
                for (int i = 0; i < filesList.Length; i++)
                {
                    // Drops the directory and the last four characters. For example,
                    // "C:\app\CustomizeScript\Burn.xml" becomes "Burn".
                    string showName = filesList[i].Substring(filesList[i].LastIndexOf("\\") + 1, filesList[i].Length - (filesList[i].LastIndexOf("\\") + 1) - 4);

                    localScriptList.Add(new ScriptItem(showName, filesList[i]));
                }
            }

            if (m_CustomizeScriptEventHandler != null)
            {
                m_CustomizeScriptEventHandler(this, new CustomizeScriptEventArgs(localScriptList));
            }

            return localScriptList;
        }

        #endregion

        /// <summary>
        /// Cancellation runs in four steps. First the queue is drained and every waiting item is
        /// reported as a 100% "Cancelled by user" error. Next the running list is copied. Then each
        /// running item's manager is told to cancel, outside the locks. Finally "All done" is sent
        /// if nothing remains. Progress events in the second step are raised while
        /// TestItemLockObject is held; Monitor locks are re-entrant, so a handler on this thread
        /// can call back in, while other threads wait.
        /// </summary>
        public void CancelAllTest()
        {
            m_IsCancelAll = true;
            Log.d("[DeviceDiagnoser] CancelAllTest() m_IsCancelAll = true");

            // Copy m_RunningTestItemList twice, one for add finished event to UI, another for runs each cancel
            List<GroupTestItemLite> runningList = new List<GroupTestItemLite>();
            List<GroupTestItemLite> runningListForCancel = new List<GroupTestItemLite>();

            // Add waitForTestItemList and Send test finished event for UI
            lock (TestItemLockObject)
            {
                lock (QueueLockObject)
                {
                    // GroupQueue is null only before the first SelectTest, when no test has run
                    // yet.
                    if (GroupQueue == null) return;

                    // Parse GroupQueue
                    while (GroupQueue.Count > 0)
                    {
                        GroupQueueStructure groupQueueItem = GroupQueue.Dequeue();
                        foreach (GroupTestItem groupItem in groupQueueItem.m_GroupList)
                        {
                            foreach (SelectDevice SelectDevice in groupItem.m_SelectDeviceList)
                            {
                                foreach (DeviceTestItem TestItem in SelectDevice.m_TestItemList)
                                {
                                    if (TestItem.m_SelectStatus == false) continue;

                                    // Queued items get group index 0 because they are only
                                    // reported as cancelled, never started.
                                    m_WaitForTestItemList.Add(new GroupTestItemLite(0,
                                                TestItem.m_OptionName,
                                                SelectDevice.m_DeviceType,
                                                SelectDevice.m_DeviceTypeForMulitDevice,
                                                groupItem.m_IsSupportParallel,
                                                groupQueueItem.m_IsMultiDeviceParallel));
                                }
                            }
                        }
                    }
                }

                // Pop Items of WaitForTestItemList
                while (m_WaitForTestItemList.Count > 0)
                {
                    // Items are taken from the front one at a time, so the UI receives the
                    // cancellations in waiting-list order.
                    GroupTestItemLite LiteItem = m_WaitForTestItemList[0];

                    Log.d("[DeviceDiagnoser] CancelAllTest() Remove Waited TestItem: " + LiteItem.m_FunctionName);

                    m_WaitForTestItemList.RemoveAt(0);

                    if (m_TestProgressEventHandler != null) m_TestProgressEventHandler(this, new TestProgressEventArgs(
                            LiteItem.m_DeviceType,
                            LiteItem.m_DeviceTypeForMultiDevice,
                            LiteItem.m_FunctionName,
                            100,
                            LiteItem.m_FunctionName,
                            "Cancelled by user",
                            TestProgressEventArgs.TestStatus.Error));
                }
            }

            lock (TestItemLockObject)
            {

                Log.d("[DeviceDiagnoser] CancelAllTest() Copy m_RunningTestItemList");

                // New objects are copied so the cancel loop below does not enumerate the live
                // list, which progress events from CancelTest change under TestItemLockObject.
                foreach (GroupTestItemLite item in m_RunningTestItemList)
                {
                    // Copy runninglist for let it runs in "Cancel all running item"
                    runningListForCancel.Add(new GroupTestItemLite(
                        item.m_GroupIndex,
                        item.m_FunctionName,
                        item.m_DeviceType,
                        item.m_DeviceTypeForMultiDevice,
                        item.m_IsParallel,
                        item.m_IsMultiDeviceParallel));
                }
            }

            // Cancel all Running test item for stopping to wait device handle device event
            foreach (GroupTestItemLite RunningTestItem in runningListForCancel)
            {
                try
                {
                    // Only the first manager whose m_Type equals the item's device type gets the
                    // cancel; the break skips the rest.
                    foreach (DeviceManager deviceMgr in m_AllDeviceMgrList)
                    {
                        if (RunningTestItem.m_DeviceType == deviceMgr.m_Type)
                        {
                            Log.d("[DeviceDiagnoser] CancelAllTest() Cancel Running TestItem: " + RunningTestItem.m_FunctionName + ", Device Name: " + RunningTestItem.m_DeviceTypeForMultiDevice);

                            if (m_IsQAMode) // In QA mode cancel on a separate thread
                            {
                                // The loop does not wait for these threads, so in QA mode the
                                // all-done check below can run before any cancel has finished.
                                ThreadStart starter = delegate { deviceMgr.CancelTest(RunningTestItem.m_FunctionName, RunningTestItem.m_DeviceTypeForMultiDevice); };
                                Thread thr = new Thread(starter);
                                thr.Start();
                            }
                            else
                            {
                                deviceMgr.CancelTest(RunningTestItem.m_FunctionName, RunningTestItem.m_DeviceTypeForMultiDevice);
                            }

                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.e("[DeviceDiagnoser] CancelAllTest()", ex);
                }
            }

            // Send All done Event
            if (IsTestAllDone())
            {
                // Sent here only when the managers' cancel reports have already emptied the
                // running list. Otherwise TestProgressUpdate sends it when the last 100% event
                // arrives.
                Log.d("[DeviceDiagnoser] CancelAllTest() Send All Done Event.");
                if (m_TestAllDoneEventHandler != null) m_TestAllDoneEventHandler(this, new TestAllDoneEventArgs("All done"));
            }
        }

        public void getSMARTInfoList()
        {
            // Passing null for the drive list leaves the choice of drives to SMARTInfoTest.
            // Results arrive only through the SMART event handler copied in above.
            SMARTInfoTest SMARTInfoTest = new SMARTInfoTest();
            SMARTInfoTest.m_SMARTInfoEventHandler = m_SMARTInfoEventHandler;
            SMARTInfoTest.GetSMARTInfo((List<DiskDriveDetail>)null);
        }

        /// <summary>
        /// Each call attaches the handler again, so every call needs a matching EndGetBatteryInfo;
        /// otherwise the handler runs more than once per tick. The power samples are cleared so the
        /// average starts fresh.
        /// </summary>
        public void StartGetBatteryInfo()
        {
            m_BatteryInfoTimer.Elapsed += m_ElapsedEvent;
            m_BatteryInfoTimer.Interval = 2000;
            m_BatteryInfoTimer.Enabled = true;

            m_BatteryPowerList.Clear();

        }

        /// <summary>
        /// Detaches the handler and stops the timer. A tick already in progress can still finish.
        /// </summary>
        public void EndGetBatteryInfo()
        {
            m_BatteryInfoTimer.Elapsed -= m_ElapsedEvent;
            m_BatteryInfoTimer.Enabled = false;
        }

        private void CheckBatteryInfoEvent(object source, ElapsedEventArgs e)
        {
            GetAllBatteryInformation();
        }
        /// <summary>
        /// Builds a shorter list of values for each supported battery and raises the same battery
        /// event as the polling path. It returns the list of the last supported battery in enum
        /// order. When no battery is supported on this call, it returns whatever an earlier call
        /// left in the field, which is null the first time.
        /// </summary>
        public List<BatteryInformation> GetPartBatteryInformation()
        { 
            List<BatteryInformation> primary = null;
            List<BatteryInformation> secondary = null;
            List<BatteryInformation> third = null;
            // Visits every BatteryIndex value in enum order, skipping those the query reports as
            // unsupported, so the primary, secondary or third slot stays null for an absent
            // battery.
            foreach (int iVal in Enum.GetValues(typeof(BatteryIndex)))
            {
                // Refresh each battery information.
                BatteryIndex battIndex = (BatteryIndex)iVal;
                if (false == BatteryInfoQuery.Instance.IsSupportBattery(battIndex))
                {
                    // log
                    if (Debug_bFlag_First)
                    {
                        Log.w(String.Format("[DDH] GetAllBatteryInformation(): BatteryInfoQuery returns No {0}!!", battIndex.ToString()));
                    }
                    continue;
                }

                // Each battery is refreshed before its numbers are read, so the values come from
                // this call.
                BatteryInfoQuery.Instance.UpdateBatteryInformation(battIndex);

                BatteryInfoData battDataOut = BatteryInfoQuery.Instance.GetOneBattAllMumericalInfo(battIndex);

                partbatteryInfoList = new List<BatteryInformation>();
                partbatteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.CycleCount, "CycleCount", battDataOut.CycleCount.ToString()));
                // A temperature of zero or less is shown as "Not Supported" instead of a number;
                // DesignedVoltage uses the same rule.
                partbatteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.Temperature, "Temperature", battDataOut.Temperature <= 0 ? "Not Supported" : battDataOut.Temperature.ToString() + " ℃"));
                partbatteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.Voltage, "Voltage", battDataOut.Voltage.ToString() + " mV"));
                partbatteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.Current, "Current", battDataOut.Current.ToString() + " mA"));
                partbatteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.RemainingCapacity, "RemainingCapacity", battDataOut.RemainingCapacity.ToString() + " mWh"));
                partbatteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.MAXCapacity, "MAXCapacity", battDataOut.MAXCapacity.ToString() + " mWh"));
                partbatteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.DesignCapacity, "DesignCapacity", battDataOut.DesignCapacity.ToString() + " mWh"));
                partbatteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.DesignedVoltage, "DesignedVoltage", battDataOut.DesignedVoltage <= 0 ? "Not Supported" : battDataOut.DesignedVoltage.ToString() + " mV"));
                switch (battIndex)
                {
                    case BatteryIndex.PrimaryBattery:
                        primary = partbatteryInfoList;
                        break;
                    case BatteryIndex.SecondaryBattery:
                        secondary = partbatteryInfoList;
                        break;
                    case BatteryIndex.ThirdBattery:
                        third = partbatteryInfoList;
                        break;
                    default:
                        Log.e("[DDH] GetAllBatteryInformation(): Error => Unknow battery index => " + battIndex.ToString());
                        break;
                }

                if (Debug_bFlag_First)
                {
                    // log
                    Log.v("[*][Debug Multi-Battery] " + battIndex.ToString() + " ---------------------------------------");
                    foreach (BatteryInformation info in partbatteryInfoList)
                        Log.v(String.Format("[*][Debug Multi-Battery] {0} = {1}", info.m_Key.ToString(), info.m_Value.ToString()));

                    Debug_bFlag_First = false;
                }
            }
            BatteryInfoEventArgs arg = new BatteryInfoEventArgs();
            arg.PrimaryBatteryInfo = primary;
            arg.SecondaryBatteryInfo = secondary;
            arg.ThirdBatteryInfo = third;

            if (m_BatteryInfoEventHandler != null) m_BatteryInfoEventHandler(this, arg);
            return partbatteryInfoList;
        }
        /// <summary>
        /// The timer raises this on a thread-pool thread, and the battery event is raised on that
        /// thread. Each tick builds a full list per supported battery, pushes one power sample per
        /// battery into the shared window, and fills the primary, secondary and third slots by
        /// battery index.
        /// </summary>
        private void GetAllBatteryInformation()
        {
            List<BatteryInformation> primary = null;
            List<BatteryInformation> secondary = null;
            List<BatteryInformation> third = null;
                                                                                                                
            foreach (int iVal in Enum.GetValues(typeof(BatteryIndex)))
            {
                // Refresh each battery information.
                BatteryIndex battIndex = (BatteryIndex)iVal;
                if (false == BatteryInfoQuery.Instance.IsSupportBattery(battIndex))
                {
                    // log
                    if (Debug_bFlag_First)
                    {
                        Log.w(String.Format("[DDH] GetAllBatteryInformation(): BatteryInfoQuery returns No {0}!!", battIndex.ToString()));
                    }
                    continue;
                }

                BatteryInfoQuery.Instance.UpdateBatteryInformation(battIndex);

                BatteryInfoData battDataOut = BatteryInfoQuery.Instance.GetOneBattAllMumericalInfo(battIndex);

                // String details are read from the query after the numerical refresh above.
                string DeviceName = BatteryInfoQuery.Instance.GetOneBattStringInfo(battIndex, BatteryInfoKey.DeviceName);
                string SerialNumber = BatteryInfoQuery.Instance.GetOneBattStringInfo(battIndex, BatteryInfoKey.SerialNumber);
                string ManufactureName = BatteryInfoQuery.Instance.GetOneBattStringInfo(battIndex, BatteryInfoKey.Manufacturer);
                string Chemistry = BatteryInfoQuery.Instance.GetOneBattStringInfo(battIndex, BatteryInfoKey.Chemistry);

                List<BatteryInformation> batteryInfoList = new List<BatteryInformation>();
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.IsSupport, "IsSupport", "true"));
                // Only 1 maps to "AC" and 0 to "DC"; any other value is shown as "Unknown".
                if (1 == battDataOut.PowerSource)
                    batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.PowerSource, "PowerSource", "AC"));
                else if (0 == battDataOut.PowerSource)
                    batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.PowerSource, "PowerSource", "DC"));
                else
                    batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.PowerSource, "PowerSource", "Unknown"));

                string valueString = String.Empty;
                // Bits are tested in the order 2, 4, 1, 8, and the first set bit wins. For
                // example, a PowerState of 6 (bits 2 and 4) shows "Discharging", and 9 (bits 1 and
                // 8) shows "Full charged".
                if (2 == (2 & battDataOut.PowerState))
                {
                    valueString = "Discharging";
                }
                else if (4 == (4 & battDataOut.PowerState))
                {
                    valueString = "Charging";
                }
                else if (1 == (1 & battDataOut.PowerState))
                {
                    valueString = "Full charged";
                }
                else if (8 == (8 & battDataOut.PowerState))
                {
                    valueString = "The battery failure is imminent";
                }
                else
                {
                    valueString = "N/A";
                }
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.PowerState, "PowerState", valueString));

                string unit = "mWh"; //for unit of capacity values
                // Looked up on every tick and for every battery, with a WMI query and an XML load
                // each time. An empty result keeps "mWh".
                string list_unit = GetBatterySpcialUnit(BatteryListFile, "unit");
                if (list_unit != "")
                {
                    unit = list_unit;
                }
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.DesignCapacity, "DesignCapacity", battDataOut.DesignCapacity.ToString() + " " + unit));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.MAXCapacity, "MAXCapacity", battDataOut.MAXCapacity.ToString() + " " + unit));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.RemainingCapacity, "RemainingCapacity", battDataOut.RemainingCapacity.ToString() + " " + unit));
                // "F" formats with the culture's default number of decimals. For example, 87.5
                // becomes "87.50" under the invariant culture.
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.DesignedCapacityRemaining, "DesignedCapacityRemaining", battDataOut.DesignedCapacityRemaining.ToString("F")));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.Rate, "Rate", battDataOut.Rate.ToString() + " mW"));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.Voltage, "Voltage", battDataOut.Voltage.ToString() + " mV"));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.Current, "Current", battDataOut.Current.ToString() + " mA"));

                int totalWatts = 0;
                m_BatteryPowerList.Add(battDataOut.Power);
                // Keeps at most 60 samples by dropping the oldest. With one battery and a 2-second
                // interval that covers about two minutes; with two batteries their samples share
                // the window.
                if (m_BatteryPowerList.Count > 60)
                    m_BatteryPowerList.RemoveAt(0);

                for (int j = 0; j < m_BatteryPowerList.Count; j++)
                {
                    totalWatts = totalWatts + m_BatteryPowerList[j];
                }

                // Integer average of the window. For example, samples 10000, 12000 and 14001 give
                // 36001 / 3 = 12000 mW. The divisor is at least 1, because a sample is always
                // added just before.
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.AverageWatt, "Average Watt", (totalWatts / m_BatteryPowerList.Count).ToString() + " mW"));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.DeviceName, "DeviceName", DeviceName));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.SerialNumber, "SerialNumber", SerialNumber));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.ManufactureName, "ManufactureName", ManufactureName));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.Chemistry, "Chemistry", Chemistry));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.Percentage, "Percentage", battDataOut.Percentage.ToString()));

                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.CycleCount, "CycleCount", battDataOut.CycleCount.ToString()));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.DesignedVoltage, "DesignedVoltage", battDataOut.DesignedVoltage <= 0 ? "Not Supported" : battDataOut.DesignedVoltage.ToString() + " mV"));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.DesiredChargingVoltage, "DesiredChargingVoltage", battDataOut.DesiredChargingVoltage <= 0 ? "Not Supported" : battDataOut.DesiredChargingVoltage.ToString() + " mV"));
                batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.Temperature, "Temperature", battDataOut.Temperature <= 0 ? "Not Supported" : battDataOut.Temperature.ToString() + " ℃"));
                // A non-positive estimated time is replaced by the charge percentage, such as "85
                // %".
                if (battDataOut.EstimatedTime > 0)
                    batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.EstimatedTime, "EstimatedTime", battDataOut.EstimatedTime.ToString()));
                else
                    batteryInfoList.Add(new BatteryInformation(BatteryInformation.Key.EstimatedTime, "EstimatedTime", battDataOut.Percentage.ToString() + " %"));



                switch (battIndex)
                {
                    case BatteryIndex.PrimaryBattery:
                        primary = batteryInfoList;
                        break;
                    case BatteryIndex.SecondaryBattery:
                        secondary = batteryInfoList;
                        break;
                    case BatteryIndex.ThirdBattery:
                        third = batteryInfoList;
                        break;
                    default:
                        Log.e("[DDH] GetAllBatteryInformation(): Error => Unknow battery index => " + battIndex.ToString());
                        break;
                }

                if (Debug_bFlag_First)
                {
                    // log
                    Log.v("[*][Debug Multi-Battery] " + battIndex.ToString() + " ---------------------------------------");
                    foreach (BatteryInformation info in batteryInfoList)
                        Log.v(String.Format("[*][Debug Multi-Battery] {0} = {1}", info.m_Key.ToString(), info.m_Value.ToString()));

                    Debug_bFlag_First = false;
                }
            }
            // Absent batteries leave their slot null in the event arguments.
            BatteryInfoEventArgs arg = new BatteryInfoEventArgs();
            arg.PrimaryBatteryInfo = primary;
            arg.SecondaryBatteryInfo = secondary;
            arg.ThirdBatteryInfo = third;

            if (m_BatteryInfoEventHandler != null) m_BatteryInfoEventHandler(this, arg);
        }

        /// <summary>
        /// Returns the unit of the first DUT element whose "model" attribute appears,
        /// case-insensitively, in the machine's Win32_ComputerSystem Model. Only DUT children of
        /// BatteryList elements whose "type" attribute equals list_type are searched. For example,
        /// a Model of "Series ABC-15" matches model="abc-15". No match, and any exception, give an
        /// empty string.
        /// </summary>
        private string GetBatterySpcialUnit(string str_path, string list_type)
        {
            try
            {
                string caption = "";
                SelectQuery sQuery = new SelectQuery("Select * from Win32_ComputerSystem");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(sQuery))
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        mo.Get();
                        // When WMI returns several instances, the last one's Model is used.
                        caption = mo["Model"].ToString();
                    }
                }

                Log.i("DeviceDiagnoserHandler - GetBatterySpcialUnit(): Check Battery List ");
                XElement libraryElement = XElement.Load(str_path);

                // A BatteryList without a "type" attribute makes .Value throw; the catch below
                // turns that into an empty result.
                IEnumerable<XElement> packageAttributes =
                      from battList in libraryElement.Descendants("BatteryList") 
                      where battList.Attribute("type").Value.Equals(list_type)
                      from element in battList.Elements("DUT")  
                      select element;
                if (packageAttributes.Count() > 0)
                {
                    foreach (XElement e in packageAttributes)
                    {
                        string str_model = (string)e.Attribute("model");
                        string str_unit = (string)e.Attribute("unit");
                        // A DUT without a "model" attribute gives a null str_model, and calling
                        // ToLower on it throws, which also ends in the catch.
                        if (caption.ToLower(CultureInfo.InvariantCulture).Contains(str_model.ToLower(CultureInfo.InvariantCulture)))
                        {
                            Log.i("DeviceDiagnoserHandler - GetBatterySpcialUnit(): Found matched model name: " + caption + " and unit: " + str_unit);
                            return str_unit;
                        }
                    }

                }
                else
                {
                    return "";
                }

            }
            catch (Exception ex)
            {
                Log.e("DeviceDiagnoserHandler - GetBatterySpcialUnit(): load xml file fail ! " + str_path);
                Log.e("DeviceDiagnoserHandler - GetBatterySpcialUnit(): Exception => " + ex.ToString());
                return "";
            }
            return "";
           
        }

        #region Select Test

        /// <summary>
        /// Replaces the Quick Scan list directly, without conversion, so the caller supplies groups
        /// that are ready to run.
        /// </summary>
        public void SetQuickScanTestList(List<GroupTestItem> groupList)
        {
            m_QuickScanGroupTestItemList = groupList;
        }

        /// <summary>
        /// Read by all three runners to force Keyboard items to FinalTest_Short.
        /// </summary>
        public void SetQAModeFinalTestFlag(bool bValue)
        {
            _bFlag_QAModeFinalTest = bValue;
        }

        public bool GetQAModeFinalTestFlag()
        {
            return _bFlag_QAModeFinalTest;
        }

        #region [run script test]
        /// <summary>
        /// For Customize, the script is loaded first, and script must be non-null in that case. The
        /// loaders catch and log their own errors, so a failed load leaves the previous Customize
        /// list in place, and that list is then run. Every other type runs the list loaded earlier,
        /// or raises the "not support" error when that list is empty.
        /// </summary>
        public void RunScriptTest(TestType testType, ScriptItem script = null)
        {
            m_IsCancelAll = false;
            m_IsTestRunning = true;
            Log.d("[DeviceDiagnoser] RunScriptTest() m_IsCancelAll = false");

            if (testType == TestType.Customize)
            {
                if (!script.IsBackendScript)
                    LoadLocalCustomizeScript(script);
                else
                    LoadBackendScript(script.GetBackendScriptItem());
            }

            // Each case passes its stored group list and the same test type to SelectTest, which
            // queues the entries and wakes a worker.
            switch (testType)
            {
                case TestType.QuickScan:
                    if (m_QuickScanGroupTestItemList.Count > 0)
                        SelectTest(m_QuickScanGroupTestItemList, TestType.QuickScan);
                    else if (m_ErrorTypeHandler != null) m_ErrorTypeHandler(this, new ErrorEventArgs(ErrorType.TestItemNoSupportInScript, "This script is not support in this machine."));
                    break;

                case TestType.FinalTest_Short:
                    if (m_FinalShortGroupTestItemList.Count > 0)
                        SelectTest(m_FinalShortGroupTestItemList, TestType.FinalTest_Short);
                    else if (m_ErrorTypeHandler != null) m_ErrorTypeHandler(this, new ErrorEventArgs(ErrorType.TestItemNoSupportInScript, "This script is not support in this machine."));
                    break;

                case TestType.FinalTest_Normal:
                    if (m_FinalNormalGroupTestItemList.Count > 0)
                        SelectTest(m_FinalNormalGroupTestItemList, TestType.FinalTest_Normal);
                    else if (m_ErrorTypeHandler != null) m_ErrorTypeHandler(this, new ErrorEventArgs(ErrorType.TestItemNoSupportInScript, "This script is not support in this machine."));
                    break;

                case TestType.FinalTest_Extended:
                    if (m_FinalExtendedGroupTestItemList.Count > 0)
                        SelectTest(m_FinalExtendedGroupTestItemList, TestType.FinalTest_Extended);
                    else if (m_ErrorTypeHandler != null) m_ErrorTypeHandler(this, new ErrorEventArgs(ErrorType.TestItemNoSupportInScript, "This script is not support in this machine."));
                    break;

                case TestType.Customize:
                    if (m_CustomizeGroupTestItemList.Count > 0)
                        SelectTest(m_CustomizeGroupTestItemList, TestType.Customize);
                    else if (m_ErrorTypeHandler != null) m_ErrorTypeHandler(this, new ErrorEventArgs(ErrorType.TestItemNoSupportInScript, "This script is not support in this machine."));
                    break;
            }
        }

        /// <summary>
        /// Reads a local XML script in which each Script element names one script, device type and
        /// test item. Entries with the same ScriptName are merged into one BackendScriptItem, and
        /// entries with the same DeviceName into one device item. Only the first script found is
        /// converted. All exceptions, including malformed numbers and booleans, are logged, and the
        /// previous Customize list is kept.
        /// </summary>
        private void LoadLocalCustomizeScript(ScriptItem lScriptItem)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            doc.XmlResolver = null;
            try
            {

                // An empty path returns without loading, converting or raising any event.
                if (lScriptItem.GetScriptPath() != String.Empty)
                    doc.Load(lScriptItem.GetScriptPath());
                else
                {
                    return;
                }

                List<BackendScriptItem> m_LoadScriptItemList = new List<BackendScriptItem>();
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.IgnoreComments = true;
                readerSettings.IgnoreWhitespace = true;
                readerSettings.ValidationType = ValidationType.None;

                // The loaded document is parsed again through an XmlReader over its text, with
                // comments and whitespace skipped, so reader.Name steps only through elements, end
                // tags and text.
                using (XmlReader reader = XmlReader.Create(new StringReader(doc.OuterXml), readerSettings))
                {
                    while (reader.Read())
                    {
                        // The name "Script" matches both the start and the end tag. After one
                        // Read, the inner loop gathers fields until the reader sits on the
                        // matching end tag or on a "GetScript" node.
                        if (reader.Name == "Script")
                        {
                            reader.Read();
                            // parse a script
                            String ScriptName = String.Empty;
                            TestType ScriptType = TestType.None;
                            String DeviceName = String.Empty;
                            String TestItemName = String.Empty;
                            Boolean SupportParallel = false;
                            int CycleCount = -1;
                            int DurationCount = -1;
                            List<CustomizeSetting> OptionList = null;

                            while (reader.Name != "Script" && reader.Name != "GetScript")
                            {
                                // ReadElementContentAs* moves the reader past the element's end.
                                // That is why the loop does not call Read itself after handling a
                                // field, and why unknown elements are read and discarded in the
                                // default case.
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.Name)
                                    {
                                        case "ScriptName":
                                            ScriptName = reader.ReadElementContentAsString();
                                            break;

                                        case "ScriptTypeID":
                                            // The integer is cast to TestType without checking
                                            // that it is a defined value.
                                            ScriptType = (TestType)reader.ReadElementContentAsInt();
                                            break;

                                        case "DeviceName":
                                            DeviceName = reader.ReadElementContentAsString();
                                            break;

                                        case "TestItem":
                                            TestItemName = reader.ReadElementContentAsString();
                                            break;

                                        case "SupportParallel":
                                            SupportParallel = reader.ReadElementContentAsBoolean();
                                            break;

                                        case "CycleCount":
                                            CycleCount = reader.ReadElementContentAsInt();
                                            break;

                                        case "Duration":
                                            DurationCount = reader.ReadElementContentAsInt();
                                            break;

                                        // Reads nested option elements until the closing Options
                                        // or Script tag. Within one option, the first non-empty
                                        // Name creates the setting and a second Name becomes its
                                        // description. A non-empty Value is split on commas, and
                                        // only then is the setting added. For example, Name
                                        // "Size", Name "Block size", Value "64,128" gives a
                                        // setting "Size" described as "Block size" with values
                                        // ["64","128"].
                                        case "Options":
                                            if (OptionList == null) OptionList = new List<CustomizeSetting>();

                                            while (reader.Read())
                                            {
                                                if (reader.Name == "option")
                                                {
                                                    CustomizeSetting settingItem = null;
                                                    reader.Read();
                                                    while (reader.Name != "option" && reader.Name != "Options")
                                                    {
                                                        if (reader.NodeType == XmlNodeType.Element)
                                                        { 
                                                            switch (reader.Name)
                                                            {
                                                                case "Name":
                                                                    string itemName = reader.ReadElementContentAsString();
                                                                    if (itemName.Equals(String.Empty)) break;
                                                                    if (settingItem == null)
                                                                    {
                                                                        settingItem = new CustomizeSetting(itemName, new List<string>());
                                                                    }
                                                                    else
                                                                    {
                                                                        settingItem.m_Description = itemName;
                                                                    }
                                                                    break;

                                                                case "Value":
                                                                    string InfoSetting = reader.ReadElementContentAsString();
                                                                    // A Value that comes before any Name finds
                                                                    // settingItem null and throws, which aborts the
                                                                    // whole load.
                                                                    if (!InfoSetting.Equals(String.Empty))
                                                                    {
                                                                        settingItem.m_SettingList = InfoSetting.Split(',').ToList();
                                                                        OptionList.Add(settingItem);
                                                                    }
                                                                    break;


                                                                default:
                                                                    reader.ReadElementContentAsString();
                                                                    break;
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (reader.Name == "Options" || reader.Name == "Script")
                                                {
                                                    reader.Read();
                                                    break;
                                                }

                                            }
                                            break;

                                        default:
                                            reader.ReadElementContentAsString();
                                            break;
                                    }
                                }

                                // Reaching the script's end tag commits the fields read so far as
                                // one test item. CycleCount and Duration stay -1 when their
                                // elements are absent.
                                if (reader.Name == "Script")
                                {
                                    BackendScriptItem scriptItem = CheckScriptExist(m_LoadScriptItemList, ScriptName);
                                    if (scriptItem == null)
                                    {
                                        scriptItem = new BackendScriptItem();
                                        scriptItem.ScriptName = ScriptName;
                                        scriptItem.ScriptType = ScriptType;
                                        m_LoadScriptItemList.Add(scriptItem);
                                    }

                                    BackendScriptDeviceItem deviceItem = CheckTypeExist(scriptItem.DeviceItemList, DeviceName);
                                    if (deviceItem == null)
                                    {
                                        deviceItem = new BackendScriptDeviceItem(new List<DeviceTestItem>(), DeviceName, SupportParallel);
                                        scriptItem.DeviceItemList.Add(deviceItem);
                                    }

                                    DeviceTestItem testItem = new DeviceTestItem(TestItemName, String.Empty, true, CycleCount, DurationCount, TestExcuteResult.None, true, OptionList);
                                    // CreateSequentialGroup reads this value later and moves the
                                    // item into the sequential group when it is false.
                                    testItem.m_ScriptParallelValue = SupportParallel;
                                    deviceItem.m_TestItemList.Add(testItem);
                                }
                            }
                        }
                    }

                    // FirstOrDefault is null when the file has no Script element. The conversion
                    // then throws on its log line, which is caught below and leaves the previous
                    // list.
                    m_CustomizeGroupTestItemList = ConvertScriptToGroupList(m_LoadScriptItemList.FirstOrDefault());

                    if (m_LoadScriptEventHandler != null) m_LoadScriptEventHandler(this, new LoadScriptEventArgs(LoadScriptEventArgs.LoadScriptStatus.CustomizeLoadScriptDone));
                }
            }
            catch (Exception ex)
            {
                Log.e("[DeviceDiagnoser] LoadLocalCustomizeScript()", ex);
            }
        }

        /// <summary>
        /// Exact, case-sensitive name match; returns null when not found.
        /// </summary>
        private BackendScriptItem CheckScriptExist(List<BackendScriptItem> inputList, string scriptName)
        {
            foreach (BackendScriptItem item in inputList)
            {
                if (item.ScriptName == scriptName)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Exact, case-sensitive match on the device type; returns null when not found.
        /// </summary>
        private BackendScriptDeviceItem CheckTypeExist(List<BackendScriptDeviceItem> inputList, string deviceType)
        {
            foreach (BackendScriptDeviceItem item in inputList)
            {
                if (item.m_DeviceType == deviceType)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Works in two passes. The first records the parallel flag and the script item per type.
        /// For Quick Scan and the three Final types, it returns early when a list is already
        /// loaded, so those load once per instance. Customize is cleared and reloaded every time.
        /// The second pass converts the script and raises the matching "load done" event. A null
        /// item or an unknown type does nothing.
        /// </summary>
        public void LoadBackendScript(BackendScriptItem bScriptItem)
        {
            if (bScriptItem == null) return;

            switch (bScriptItem.ScriptType)
            {
                case TestType.QuickScan:
                    m_CurrentTestType = TestType.QuickScan;

                    // Check if Quick Scan is already loaded
                    if (m_QuickScanGroupTestItemList.Count > 0) return;
                    m_IsQSParallel = bScriptItem.ScriptSupportParallel;

                    break;

                case TestType.FinalTest_Short:
                    // The first script item is kept even when the early return below skips the
                    // conversion.
                    if (m_SSScriptItem == null) m_SSScriptItem = bScriptItem;

                    // Check if Final Short is already loaded
                    if (m_FinalShortGroupTestItemList.Count > 0) return;
                    m_IsSSParallel = bScriptItem.ScriptSupportParallel;

                    break;

                case TestType.FinalTest_Normal:
                    if (m_SNScriptItem == null) m_SNScriptItem = bScriptItem;

                    // Check if Final Normal is already loaded
                    if (m_FinalNormalGroupTestItemList.Count > 0) return;
                    m_IsSNParallel = bScriptItem.ScriptSupportParallel;


                    break;

                case TestType.FinalTest_Extended:
                    if (m_SEScriptItem == null) m_SEScriptItem = bScriptItem;

                    // Check if Final Extended is already loaded
                    if (m_FinalExtendedGroupTestItemList.Count > 0) return;
                    m_IsSEParallel = bScriptItem.ScriptSupportParallel;

                    break;

                case TestType.Customize:
                    m_CurrentTestType = TestType.Customize;
                    // Clearing here means a failed conversion leaves Customize empty rather than
                    // holding the previous script.
                    m_CustomizeGroupTestItemList.Clear();
                    m_IsCSParallel = bScriptItem.ScriptSupportParallel;

                    break;

                default:
                    break;
            }

            switch (bScriptItem.ScriptType)
            {
                case TestType.QuickScan:
                    m_QuickScanGroupTestItemList = ConvertScriptToGroupList(bScriptItem);
                    if (m_LoadScriptEventHandler != null) m_LoadScriptEventHandler(this, new LoadScriptEventArgs(LoadScriptEventArgs.LoadScriptStatus.QuickScanLoadScriptDone));
                    break;

                case TestType.FinalTest_Short:
                    m_FinalShortGroupTestItemList = ConvertScriptToGroupList(bScriptItem);
                    if (m_LoadScriptEventHandler != null) m_LoadScriptEventHandler(this, new LoadScriptEventArgs(LoadScriptEventArgs.LoadScriptStatus.SOAKShortLoadScriptDone));
                    break;

                case TestType.FinalTest_Normal:
                    m_FinalNormalGroupTestItemList = ConvertScriptToGroupList(bScriptItem);
                    if (m_LoadScriptEventHandler != null) m_LoadScriptEventHandler(this, new LoadScriptEventArgs(LoadScriptEventArgs.LoadScriptStatus.SOAKNormalLoadScriptDone));
                    break;

                case TestType.FinalTest_Extended:
                    m_FinalExtendedGroupTestItemList = ConvertScriptToGroupList(bScriptItem);
                    if (m_LoadScriptEventHandler != null) m_LoadScriptEventHandler(this, new LoadScriptEventArgs(LoadScriptEventArgs.LoadScriptStatus.SOAKExtendedLoadScriptDone));
                    break;

                case TestType.Customize:
                    m_CustomizeGroupTestItemList = ConvertScriptToGroupList(bScriptItem);
                    if (m_LoadScriptEventHandler != null) m_LoadScriptEventHandler(this, new LoadScriptEventArgs(LoadScriptEventArgs.LoadScriptStatus.CustomizeLoadScriptDone));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Always builds one group, named like "Burn(1)" because iProgress stays 1, with the
        /// script's parallel flag. Script device types without a matching manager add nothing. An
        /// exception before the group is added returns an empty list, and RunScriptTest then
        /// reports "not support".
        /// </summary>
        private List<GroupTestItem> ConvertScriptToGroupList(BackendScriptItem bScriptItem)
        {
            Log.d("[DeviceDiagnoser] ConvertScriptToGroupList: " + bScriptItem.ScriptName);

            List<GroupTestItem> groupList = new List<GroupTestItem>();
            int iProgress = 1;

            try
            {
                GroupTestItem groupTestItem = new GroupTestItem(String.Format("{0}({1})", bScriptItem.ScriptName, iProgress),
                                                                bScriptItem.ScriptSupportParallel);

                foreach (BackendScriptDeviceItem backscriptDeviceItem in bScriptItem.DeviceItemList)
                {
                    foreach (DeviceManager deviceMgr in m_AllDeviceMgrList)
                    {
                        if (backscriptDeviceItem.m_DeviceType != deviceMgr.m_Type) continue;
                        foreach (DeviceTestItem backscriptTestItem in backscriptDeviceItem.m_TestItemList)
                        {
                            // Each script item is cloned, so later edits to parallel support,
                            // support state and settings never touch the script object.
                            DeviceTestItem os_testItem = backscriptTestItem.Clone();

                            // A manager with no devices, outside ACC mode, gets a placeholder
                            // device named "<type>: Not Exist". It holds the script items as they
                            // are, without checking them against a plug-in, so the UI can still
                            // show them.
                            if (deviceMgr.m_DeviceList.Count == 0 && !m_IsACCMode)
                            {
                                // Add dummy device with test items because the detected device not exist
                                if (groupTestItem.m_SelectDeviceList == null) groupTestItem.m_SelectDeviceList = new List<SelectDevice>();
                                // Setup test item to devices
                                List<DeviceTestItem> deviceTestItemList = new List<DeviceTestItem>();
                                deviceTestItemList.Add(os_testItem);
                                // *Check the DeviceName already exist in previous order
                                SelectDevice sameDevice = null;
                                if (IsDeviceExist(groupTestItem.m_SelectDeviceList,
                                                    backscriptDeviceItem.m_DeviceType + ": Not Exist",
                                                    ref sameDevice) == true)
                                {
                                    foreach (DeviceTestItem testItem in deviceTestItemList)
                                    {
                                        DeviceTestItem innerTestItem = testItem;
                                        sameDevice.m_TestItemList.Add(innerTestItem);
                                    }
                                }
                                else
                                {
                                    groupTestItem.m_SelectDeviceList.Add(new SelectDevice(deviceTestItemList,
                                                                                        backscriptDeviceItem.m_DeviceType + ": Not Exist",
                                                                                        backscriptDeviceItem.m_DeviceType + ": Not Exist",
                                                                                        backscriptDeviceItem.m_DeviceType)
                                                                        );
                                }
                            }
                            else
                            {
                                // Use the device name that defined in plugin folder; The name of item define in script
                                foreach (Device device in deviceMgr.m_DeviceList)
                                {
                                    if (groupTestItem.m_SelectDeviceList == null) groupTestItem.m_SelectDeviceList = new List<SelectDevice>();

                                    // Setup test item to devices
                                    List<DeviceTestItem> deviceTestItemList = new List<DeviceTestItem>();
                                    // For a real device, a script item is kept only when the
                                    // device's plug-in exposes a test item with the same name. Its
                                    // parallel support and IsSupport, evaluated against the shared
                                    // system info, come from the plug-in.
                                    foreach (TestItemFromPlugin testItem in device.m_TestItemFormPluginList)
                                    {
                                        DeviceTestItem tmpTestItem = os_testItem.Clone();
                                        if (testItem.GetTestItemName() == tmpTestItem.m_OptionName)
                                        {
                                            tmpTestItem.m_IsSupportParallel = testItem.IsSupportParallel;
                                            tmpTestItem.m_IsSupport = testItem.IsSupport(deviceMgr.m_dBasicSysInfo);

                                            // The plug-in's settings are used as they are when the
                                            // script gives none; otherwise the manager merges the
                                            // script's settings into the plug-in's definition.
                                            if (testItem.CustomizeSettingList != null && testItem.CustomizeSettingList.Count > 0)
                                            {
                                                if (tmpTestItem.CustomizeSettingList == null ||
                                                    tmpTestItem.CustomizeSettingList.Count == 0)
                                                {
                                                    tmpTestItem.CustomizeSettingList = testItem.CustomizeSettingList;
                                                }
                                                else
                                                {
                                                    tmpTestItem.CustomizeSettingList = deviceMgr.ConvertScriptCustomizeSetting(testItem, tmpTestItem.CustomizeSettingList);
                                                }
                                            }

                                            deviceTestItemList.Add(tmpTestItem);
                                        }
                                    }

                                    if (deviceTestItemList.Count > 0)
                                    {
                                        // *Check the DeviceName already exist in previous order
                                        SelectDevice sameDevice = null;
                                        // Devices with the same multi-device name share one
                                        // SelectDevice, so a second matching script item is
                                        // appended to it instead of creating a duplicate row.
                                        if (IsDeviceExist(groupTestItem.m_SelectDeviceList, device.m_DeviceTypeForMulitDevice, ref sameDevice) == true)
                                        {
                                            foreach (DeviceTestItem testItem in deviceTestItemList)
                                            {
                                                DeviceTestItem innerTestItem = testItem;
                                                sameDevice.m_TestItemList.Add(innerTestItem);
                                            }
                                        }
                                        else
                                        {
                                            groupTestItem.m_SelectDeviceList.Add(new SelectDevice(deviceTestItemList, device.m_DeviceTypeForMulitDevice, device.m_Name, backscriptDeviceItem.m_DeviceType));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                }

                groupList.Add(groupTestItem);
            }
            catch (Exception ex)
            {
                Log.e("[DeviceDiagnoser] ConvertScriptToGroupList()", ex);
            }
            return groupList;
        }



        /// <summary>
        /// Groups without a device list are skipped. Only items that are both supported and
        /// selected are cloned, so the later splitting and moving never changes the caller's lists.
        /// A device keeps its row even when none of its items survive; CreateSequentialGroup
        /// removes such rows.
        /// </summary>
        private List<GroupTestItem> CloneGroupList(List<GroupTestItem> groupList)
        {
            Log.d("[DeviceDiagnoser] CloneGroupList()");
            List<GroupTestItem> nonHandledGroupList = new List<GroupTestItem>();
            foreach (GroupTestItem groupItem in groupList)
            {
                if (groupItem.m_SelectDeviceList == null) continue;

                GroupTestItem nonHandledGroup = new GroupTestItem(groupItem.m_GroupName, groupItem.m_IsSupportParallel);
                foreach (SelectDevice selectDevice in groupItem.m_SelectDeviceList)
                {
                    if (nonHandledGroup.m_SelectDeviceList == null) nonHandledGroup.m_SelectDeviceList = new List<SelectDevice>();

                    List<DeviceTestItem> testItemList = new List<DeviceTestItem>();

                    foreach (DeviceTestItem testItem in selectDevice.m_TestItemList)
                    {
                        if (testItem.m_IsSupport == true && testItem.m_SelectStatus) testItemList.Add(testItem.Clone()); // Don't direct refer UI object value
                    }

                    nonHandledGroup.m_SelectDeviceList.Add(new SelectDevice(testItemList, selectDevice.m_DeviceTypeForMulitDevice, selectDevice.m_DeviceCaptionForUI, selectDevice.m_DeviceType));
                }

                // A group whose device list ended up null or empty is left out.
                if (nonHandledGroup.m_SelectDeviceList != null && nonHandledGroup.m_SelectDeviceList.Count > 0)
                    nonHandledGroupList.Add(nonHandledGroup);
            }
            return nonHandledGroupList;
        }

        /// <summary>
        /// Create sequential items group
        /// bIsSequentialFirst tells whether the sequential group runs before the parallel groups
        /// This method will change groupList
        /// </summary>
        private GroupTestItem CreateSequentialGroup(List<GroupTestItem> groupList, ref Boolean bIsSequentialFirst)
        {
            // Moves every item with m_ScriptParallelValue false into one "Sequential" group,
            // merged per multi-device name, and drops device rows that end up empty.
            // bIsSequentialFirst becomes true only when the very first selected item seen is
            // sequential. For example, with items [parallel, sequential], the flag stays false and
            // the parallel entry is queued first. A virtual RAID 0 disk is moved whole when a
            // physical disk runs in parallel.
            Log.d("[DeviceDiagnoser] CreateSequentialGroup()");

            GroupTestItem sequentialGroup = new GroupTestItem("Sequential", false);
            Boolean bIsFirstItem = true;

            foreach (GroupTestItem cloneItem in groupList)
            {
                for (int deviceIndex = 0; deviceIndex < cloneItem.m_SelectDeviceList.Count; deviceIndex++)
                {
                    SelectDevice testDeivce = cloneItem.m_SelectDeviceList[deviceIndex];

                    // If device type is HardDisk and Hard Disk is Virtual Raid 0, then merge child physical item into sequential group
                    if (testDeivce.m_DeviceType == "HardDisk" && CheckRaid0(testDeivce.m_DeviceCaptionForUI))
                    {
                        if (CheckPhysicalRaid0SupportParallel(groupList))
                        {
                            AddVirtualRaid0IntoSequential(testDeivce,
                                                          sequentialGroup,
                                                          ref bIsFirstItem,
                                                          ref bIsSequentialFirst);
                            // Remove the Testdevice From cloneGroup
                            if (testDeivce.m_TestItemList.Count == 0)
                            {
                                cloneItem.m_SelectDeviceList.RemoveAt(deviceIndex);
                                deviceIndex = deviceIndex - 1;
                            }
                            continue;
                        }
                    }

                    for (int itemIndex = 0; itemIndex < testDeivce.m_TestItemList.Count; itemIndex++)
                    {
                        DeviceTestItem testItem = testDeivce.m_TestItemList[itemIndex];
                        if (testItem.m_SelectStatus == false) continue;

                        // If think the test item to be sequential way
                        if (testItem.m_ScriptParallelValue == false)
                        {
                            // Check the DeviceName already exist in previous order
                            SelectDevice sameDevice = null;
                            if (IsDeviceExist(sequentialGroup.m_SelectDeviceList, testDeivce.m_DeviceTypeForMulitDevice, ref sameDevice) == true)
                            {
                                sameDevice.m_TestItemList.Add(testItem);
                            }
                            else
                            {
                                List<DeviceTestItem> testItemList = new List<DeviceTestItem>();
                                testItemList.Add(testItem);
                                sequentialGroup.m_SelectDeviceList.Add(new SelectDevice(testItemList, testDeivce.m_DeviceTypeForMulitDevice, testDeivce.m_DeviceCaptionForUI, testDeivce.m_DeviceType));
                            }

                            // Remove sequential test item from parallel list
                            testDeivce.m_TestItemList.RemoveAt(itemIndex);
                            // Stepping back one keeps the loop on the item that moved into the
                            // removed slot.
                            itemIndex = itemIndex - 1; // Make couontinue

                            if (bIsFirstItem)
                            {
                                Log.d("[DeviceDiagnoser] CreateSequentialGroup(): testItem = " + testItem.m_OptionName + ", bIsSequentialFirst = true");
                                bIsSequentialFirst = true;
                            }
                        }

                        bIsFirstItem = false;
                    }

                    // An emptied device row is removed, and the index steps back so the next
                    // device is not skipped.
                    if (testDeivce.m_TestItemList.Count == 0)
                    {
                        cloneItem.m_SelectDeviceList.RemoveAt(deviceIndex);
                        deviceIndex = deviceIndex - 1;
                    }
                }
            }

            return sequentialGroup;
        }

        /// <summary>
        /// Check if physical Raid0 supports parallel test
        /// </summary>
        private bool CheckPhysicalRaid0SupportParallel(List<GroupTestItem> groupList)
        {
            // Returns true at the first selected item with a parallel script flag on a HardDisk
            // device that is not a RAID 0 array, and false when there is none.
            Log.d("[DeviceDiagnoser] CheckPhysicalRaid0SupportParallel()");
            bool PhysicalRaid0SupportParallel = false;
            foreach (GroupTestItem cloneItem in groupList)
            {
                foreach (SelectDevice testDeivce in cloneItem.m_SelectDeviceList)
                {
                    if (testDeivce.m_DeviceType != "HardDisk" || CheckRaid0(testDeivce.m_DeviceCaptionForUI)) continue;

                    foreach (DeviceTestItem testItem in testDeivce.m_TestItemList)
                    {
                        if (testItem.m_SelectStatus && testItem.m_ScriptParallelValue)
                        {
                            Log.d("[DeviceDiagnoser] CheckPhysicalRaid0SupportParallel(): testItem = " + testItem.m_OptionName + ", PhysicalRaid0SupportParallel = true");
                            PhysicalRaid0SupportParallel = true;
                            return PhysicalRaid0SupportParallel;
                        }
                    }
                }
            }
            return PhysicalRaid0SupportParallel;
        }


        // Add virtual Raid0 into sequential; remove it from parallel
        private void AddVirtualRaid0IntoSequential(SelectDevice testDeivce, GroupTestItem sequentialGroup, ref Boolean bIsFirstItem, ref Boolean bIsSequentialFirst)
        {
            // Moves each selected item into the sequential group and leaves unselected ones on the
            // device. Only a first moved item that is itself sequential sets bIsSequentialFirst.
            Log.d("[DeviceDiagnoser] AddVirtualRaid0IntoSequential()");
            for (int index = 0; index < testDeivce.m_TestItemList.Count; index++)
            {
                DeviceTestItem testItem = testDeivce.m_TestItemList[index];
                if (testItem.m_SelectStatus == false) continue;

                SelectDevice sameDevice = null;
                if (IsDeviceExist(sequentialGroup.m_SelectDeviceList, testDeivce.m_DeviceTypeForMulitDevice, ref sameDevice) == true)
                    sameDevice.m_TestItemList.Add(testItem);
                else
                {
                    List<DeviceTestItem> testItemList = new List<DeviceTestItem>();
                    testItemList.Add(testItem);
                    sequentialGroup.m_SelectDeviceList.Add(new SelectDevice(testItemList, testDeivce.m_DeviceTypeForMulitDevice, testDeivce.m_DeviceCaptionForUI, testDeivce.m_DeviceType));
                }
                testDeivce.m_TestItemList.RemoveAt(index);
                index = index - 1; // Make continue

                if (bIsFirstItem && testItem.m_ScriptParallelValue == false)
                {
                    Log.d("[DeviceDiagnoser] AddVirtualRaid0IntoSequential(): testItem = " + testItem.m_OptionName + ", bIsSequentialFirst = true");
                    bIsSequentialFirst = true;
                }
                bIsFirstItem = false;
            }
        }

        /// <summary>
        /// True when some RAID 0 drive's model name contains ModelName, for example a model "RAID
        /// Volume0" against the caption "Volume0". A null drive list gives false.
        /// </summary>
        private bool CheckRaid0(string ModelName)
        {
            List<DiskDriveDetail> driveDetailList = HardDiskDetailList.DriveDetailList;
            if ( driveDetailList != null )
            {
                foreach (DiskDriveDetail itemDetail in driveDetailList)
                {
                    if (itemDetail.driveType == HDDDriveType.RAID0Array && itemDetail.m_ModelName.Contains(ModelName))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Create specialRule (VGA/HDD/OODDs ...) parallel items group
        /// This method will change groupList
        /// </summary>
        private List<GroupTestItem> CreateSpecialParallelGroup(List<GroupTestItem> groupList)
        {
            // Pulls special device types out of the remaining groups in a fixed order. Graphic
            // Card, Webcam, BatteryManager and Audio each get one non-parallel group holding all
            // devices of that type. After that, each HardDisk, RAM, DVD/CD-ROM or Monitor device
            // gets its own group. Returns null when nothing matched.
            Log.d("[DeviceDiagnoser] CreateSpecialParallelGroup()");

            List<GroupTestItem> parallelGroupList = null;
            // 1. Create VGA parallel groups
            CreateVGARuleGroup("Graphic Card", groupList, ref parallelGroupList);

            CreateVGARuleGroup("Webcam", groupList, ref parallelGroupList);

            CreateVGARuleGroup("BatteryManager", groupList, ref parallelGroupList);

            CreateVGARuleGroup("Audio", groupList, ref parallelGroupList);

            // 2. Create HDD parallel groups for same device will not run at same time
            CreateHDDRuleGroup(groupList, ref parallelGroupList);
            return parallelGroupList;
        }

        /// <summary>
        /// Create parallel items group
        /// </summary>
        private GroupTestItem CreateParallelGroup(List<GroupTestItem> groupList)
        {
            // Everything still left becomes one "Parallel" group, whose selected items each get
            // their own thread. Walking backwards adds the devices in reverse order, and every
            // device row is removed from the source, so the source groups end up empty. Returns
            // null only when no device row was left.
            Log.d("[DeviceDiagnoser] CreateParallelGroup()");
            GroupTestItem parallelGroup = null;

            // 3. Get the left over test item is the parallel item. ADD  into parallelGroupList
            foreach (GroupTestItem cloneItem in groupList)
            {
                for (int deviceIndex = cloneItem.m_SelectDeviceList.Count - 1; deviceIndex >= 0; deviceIndex--)
                {
                    SelectDevice testDeivce = cloneItem.m_SelectDeviceList[deviceIndex];
                    if (parallelGroup == null) parallelGroup = new GroupTestItem("Parallel", true);
                    if (testDeivce.m_TestItemList.Count > 0) parallelGroup.m_SelectDeviceList.Add(testDeivce);

                    // remove parallel test item from sequential list
                    cloneItem.m_SelectDeviceList.RemoveAt(deviceIndex);
                }
            }
            return parallelGroup;
        }

        /// <summary>
        /// Search Existed Test Item name in the groupList
        /// </summary>
        /// <return>
        /// True: There is a match test item name 
        /// False: "TestItemName" was not found in groupList, or the value of groupList is null 
        /// </return>
        private bool CheckExistTest(String TestItemName, List<GroupTestItem> groupList)
        {
            // Exact name match on any item of any device. The break leaves only the innermost
            // loop, so the scan goes on, but the result stays true. A null list or an exception
            // gives false.
            Log.t("[DiagnoserHandler] start searching test item in the source item group list.");
            bool bIsFoundTestItem = false;

            // double check
            if (groupList == null)
            {
                Log.w("[DiagnoserHandler] Cannot check if the test item exists because the source item group list is null");
                return bIsFoundTestItem;
            }

            try
            {
                foreach (GroupTestItem cloneItem in groupList)
                {
                    for (int deviceIndex = cloneItem.m_SelectDeviceList.Count - 1; deviceIndex >= 0; deviceIndex--)
                    {
                        SelectDevice testDeivce = cloneItem.m_SelectDeviceList[deviceIndex];
                        if ((testDeivce.m_TestItemList == null) ||
                            (testDeivce.m_TestItemList.Count <= 0))
                            continue;
                        for (int ti = testDeivce.m_TestItemList.Count - 1; ti >= 0; ti--)
                        {
                            if (testDeivce.m_TestItemList[ti].m_OptionName == TestItemName)
                            {
                                Log.i("[DiagnoserHandler] found test item: " + TestItemName + "in the source item group list.");
                                bIsFoundTestItem = true;
                                break;
                            }
                        }
                    }
                }
                if (bIsFoundTestItem == false)
                {
                    Log.i("[DiagnoserHandler] test item " + TestItemName + " was not found.");
                }
            }
            catch (Exception)
            {
                Log.e("[DiagnoserHandler] cannot searching test item in the source item group list.");
                bIsFoundTestItem = false;
            }
            Log.t("[DiagnoserHandler] finish searching test item in the source item group list.");
            return bIsFoundTestItem;
        }

        /// <summary>
        /// Move the devices of the given type to the destination group
        /// </summary>
        private void MoveDeviceToSpecificGroup(String DeviceType, List<GroupTestItem> groupList, ref GroupTestItem destGroup)
        {
            // Moves every device of the given type from all source groups to the front of
            // destGroup. Walking backwards while inserting at index 0 keeps the devices' original
            // order. Groups that become empty stay in the source list.
            try
            {
                Log.t("[DiagnoserHandler] start moving the device to the specific gorup");

                if ((destGroup == null) || (groupList == null))
                {
                    Log.w("[DiagnoserHandler] Cannot move the device to the specific gorup because the source or destination group are null, return.");
                    return;
                }

                foreach (GroupTestItem cloneItem in groupList)
                {
                    for (int deviceIndex = cloneItem.m_SelectDeviceList.Count - 1; deviceIndex >= 0; deviceIndex--)
                    {
                        SelectDevice testDeivce = cloneItem.m_SelectDeviceList[deviceIndex];
                        if (testDeivce.m_DeviceType.Equals(DeviceType) == false) continue;

                        destGroup.m_SelectDeviceList.Insert(0, testDeivce); // insert specific group to index 0
                        cloneItem.m_SelectDeviceList.RemoveAt(deviceIndex); // remove specific group item from source list
                    }
                }

            }
            catch (Exception ex)
            {
                Log.e("[DiagnoserHandler] Cannot move the device to the specific gorup because of exception =>" + ex.ToString());
            }
            Log.t("[DiagnoserHandler] finish moving the device to the specific gorup");
        }


        /// <summary>
        /// The new group is marked non-parallel. In RunParallelGroup, its devices' items therefore
        /// run one after another on one thread, and the thread waits on the group's event after
        /// each item, while other groups run alongside. Backwards iteration with Insert(0) keeps
        /// the original device order.
        /// </summary>
        private void CreateVGARuleGroup(String DeviceType, List<GroupTestItem> groupList, ref List<GroupTestItem> parallelGroupList)
        {
            GroupTestItem parallelVGAGroup = new GroupTestItem(DeviceType, false);
            foreach (GroupTestItem cloneItem in groupList)
            {
                for (int deviceIndex = cloneItem.m_SelectDeviceList.Count - 1; deviceIndex >= 0; deviceIndex--)
                {
                    SelectDevice testDeivce = cloneItem.m_SelectDeviceList[deviceIndex];
                    if (testDeivce.m_DeviceType.Equals(DeviceType) == false) continue;

                    parallelVGAGroup.m_SelectDeviceList.Insert(0, testDeivce); // insert VGA to index 0
                    cloneItem.m_SelectDeviceList.RemoveAt(deviceIndex); // remove VGA from sequential list
                }
            }

            if (parallelVGAGroup.m_SelectDeviceList != null && parallelVGAGroup.m_SelectDeviceList.Count > 0)
            {
                if (parallelGroupList == null) parallelGroupList = new List<GroupTestItem>();
                parallelGroupList.Add(parallelVGAGroup);
            }
        }

        /// <summary>
        /// Each HardDisk, RAM, DVD/CD-ROM or Monitor device with items gets its own non-parallel
        /// group named after its multi-device name. Items on one device run in turn, while
        /// different devices run at the same time. Devices without items are left where they are.
        /// </summary>
        private void CreateHDDRuleGroup(List<GroupTestItem> groupList, ref List<GroupTestItem> parallelGroupList)
        {
            foreach (GroupTestItem cloneItem in groupList)
            {
                for (int deviceIndex = cloneItem.m_SelectDeviceList.Count - 1; deviceIndex >= 0; deviceIndex--)
                {
                    SelectDevice testDeivce = cloneItem.m_SelectDeviceList[deviceIndex];
                    if ((testDeivce.m_TestItemList.Count == 0) ||
                        (testDeivce.m_DeviceType.Equals("HardDisk") == false &&
                        testDeivce.m_DeviceType.Equals("RAM") == false &&
                        testDeivce.m_DeviceType.Equals("DVD/CD-ROM") == false &&
                        testDeivce.m_DeviceType.Equals("Monitor") == false))
                        continue;

                    if (parallelGroupList == null) parallelGroupList = new List<GroupTestItem>();

                    GroupTestItem parallelHDDGroup = new GroupTestItem(testDeivce.m_DeviceTypeForMulitDevice, false);
                    parallelHDDGroup.m_SelectDeviceList.Insert(0, testDeivce); // insert HDD to index 0
                    parallelGroupList.Add(parallelHDDGroup);
                    cloneItem.m_SelectDeviceList.RemoveAt(deviceIndex); // remove hdd from sequential list
                }
            }
        }

        /// <summary>
        /// When RAM and HardDisk both sit in parallel groups, enough free memory switches RAM into
        /// save mode. Otherwise the RAM group is taken out and its first device is appended to the
        /// sequential group. When both sit in the sequential group instead, low memory moves the
        /// RAM devices behind the disks.
        /// </summary>
        private void SortRAMTest(List<GroupTestItem> parallelGroupList, GroupTestItem sequentialGroup)
        {
            GroupTestItem ramGroup = null;
            GroupTestItem hddGroup = null;
            SelectDevice ramDevice = null;
            SelectDevice hddDevice = null;
            
            if (IsDeviceExist(parallelGroupList, "RAM", ref ramGroup) && IsDeviceExist(parallelGroupList, "HardDisk", ref hddGroup))
            {
                if (CheckRAMSufficient()) SetRAMSaveMode(ramGroup);
                else
                {
                    parallelGroupList.Remove(ramGroup);
                    sequentialGroup.m_SelectDeviceList.Add(ramGroup.m_SelectDeviceList[0]);
                }
            }
            else if (IsDeviceExist(sequentialGroup, "RAM", ref ramDevice) && IsDeviceExist(sequentialGroup, "HardDisk", ref hddDevice))
            {
                if (CheckRAMSufficient() == false)
                {
                    MoveRAMDeviceToEnd(sequentialGroup);
                }
            }
        }

        /// <summary>
        /// FreePhysicalMemory is reported in kilobytes, and dividing by 1024 gives MB. For example,
        /// 2,097,152 KB is 2048 MB, which is above 600, so the result is true. With several
        /// instances the last one is used, and none at all gives 0 and false.
        /// </summary>
        private bool CheckRAMSufficient()
        {
            int actualRAMSize = 0;
            ObjectQuery objectQuery = new ObjectQuery("Select * from Win32_OperatingSystem");

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(objectQuery);

            if (searcher != null)
            {
                foreach (ManagementObject info in searcher.Get())
                {
                    actualRAMSize = Convert.ToInt32(info["FreePhysicalMemory"]) / 1024;
                }
                
                if(actualRAMSize > ReservedRAMSize) return true;
                else return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets only the first customize setting of each RAM item to parameter value 1; the break
        /// stops after it.
        /// </summary>
        private void SetRAMSaveMode(GroupTestItem RAMGroup)
        {
            foreach (SelectDevice device in RAMGroup.m_SelectDeviceList)
            {
                if (device.m_DeviceType != "RAM") continue;

                foreach (DeviceTestItem item in device.m_TestItemList)
                {
                    if (item.CustomizeSettingList == null) continue;

                    foreach (CustomizeSetting customizeItem in item.CustomizeSettingList)
                    {
                        customizeItem.SetParameterValue(1);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// num1 and num2 track the positions of the latest RAM and HardDisk rows with items, and
        /// the swap flag sticks once num1 &lt; num2 after any such row. For example, [RAM, HDD]
        /// swaps to [HDD, RAM], while [HDD, RAM] stays as it is. Swapping moves each RAM row to the
        /// end, in its existing order.
        /// </summary>
        private void MoveRAMDeviceToEnd(GroupTestItem group)
        {
            List<SelectDevice> RAMList = new List<SelectDevice>();
            List<SelectDevice> HDDList = new List<SelectDevice>();

            int index = 0;
            int num1 = 0;
            int num2 = 0;
            bool swap = false;

            foreach (SelectDevice device in group.m_SelectDeviceList)
            {
                if (device.m_TestItemList.Count > 0)
                {
                    if (device.m_DeviceType.Equals("RAM"))
                    {
                        RAMList.Add(device);
                        num1 = index;
                    }
                    else if (device.m_DeviceType.Equals("HardDisk"))
                    {
                        HDDList.Add(device);
                        num2 = index;
                    }

                    if (num1 < num2) swap = true;
                }
                index++;
            }
            if (swap)
            {
                foreach (SelectDevice RAM in RAMList)
                {
                    group.m_SelectDeviceList.Remove(RAM);
                    group.m_SelectDeviceList.Add(RAM);
                }
            }
                
        }
        /// <summary>
        /// The same position test as MoveRAMDeviceToEnd, applied to whole groups. A group with
        /// several RAM devices is appended once per such device.
        /// </summary>
        private void MoveRAMGroupToEnd(List<GroupTestItem> groupList)
        {
            List<GroupTestItem> RAMList = new List<GroupTestItem>();
            List<GroupTestItem> HDDList = new List<GroupTestItem>();

            int index = 0;
            int num1 = 0;
            int num2 = 0;
            bool swap = false;

            foreach (GroupTestItem group in groupList)
            {
                foreach (SelectDevice device in group.m_SelectDeviceList)
                {
                    if (device.m_DeviceType.Equals("RAM") && device.m_TestItemList.Count > 0)
                    {
                        RAMList.Add(group);
                        num1 = index;
                    }
                    else if (device.m_DeviceType.Equals("HardDisk") && device.m_TestItemList.Count > 0)
                    {
                        HDDList.Add(group);
                        num2 = index;
                    }
                }
                if (num1 < num2) swap = true;
                index++;
            }

            if (swap)
            {
                foreach (GroupTestItem RAM in RAMList)
                {
                    groupList.Remove(RAM);
                    groupList.Add(RAM);
                }
            }
        }

        /// <summary>
        /// Select test items
        /// </summary>
        /// <param name="groupList">
        /// UI selected test items
        /// </param>
        public void SelectTest(List<GroupTestItem> groupList, TestType testType)
        {
            // The pipeline first clones the selection. It then splits out the sequential items,
            // builds the special and leftover parallel groups, reorders RAM, moves ACPI sleep and
            // thermal-cycle devices, queues up to two entries in the chosen order, and wakes the
            // worker for the caller's first device type. The keep-alive timer starts on every
            // call, before any check.
            try
            {
                Log.d("[DeviceDiagnoser] SelectTest()");
                StartTestIsActiveTimer();

                if (GroupQueue == null)
                {
                    GroupQueue = new Queue<GroupQueueStructure>();
                }

                // Decides for CancelAllTest whether managers are cancelled on separate threads.
                if (testType == TestType.QAMode)m_IsQAMode = true;
                else m_IsQAMode = false;

                // Copy selectGroupList not change original value
                // CloneGroupList include zero support items check
                List<GroupTestItem> nonHandledGroupList = CloneGroupList(groupList);
                // 1. Order the sequential groups and find the RAID
                Boolean bIsSequentialFirst = false;
                // bIsSequentialFirst decides which of the two entries is queued first further
                // down.
                GroupTestItem sequentialGroup = CreateSequentialGroup(nonHandledGroupList, ref bIsSequentialFirst);

                // 2. Check if any special rules for the special devices (VGA HDD OODDs...)
                List<GroupTestItem> parallelGroupList = CreateSpecialParallelGroup(nonHandledGroupList);

                // 3. Get the left over test item is the parallel item
                // ADD  into parallelGroupList
                GroupTestItem parallelGroup = CreateParallelGroup(nonHandledGroupList);

                // Check if there is any left over not handle in UI selectTest
                if (nonHandledGroupList.Count > 0 && nonHandledGroupList[0].m_SelectDeviceList.Count > 0)
                    Log.d("[DeviceDiagnoser] SelectTest(): nonHandledGroupList is not empty");

                // From here on parallelGroupList is non-null, so the null checks below only guard
                // the sequential group.
                if (parallelGroupList == null) parallelGroupList = new List<GroupTestItem>();
                if (parallelGroup != null)
                    parallelGroupList.Add(parallelGroup);
                else
                    Log.d("[DeviceDiagnoser] SelectTest(): parallelGroup is null");

                // Runs before the ACPI and thermal moves, so RAM placement is decided on the
                // groups as split so far.
                SortRAMTest(parallelGroupList, sequentialGroup);

                // If there are ACPI sleep test items, move the ACPI device into the sequential group
                if (CheckExistTest("Sleep mode test", parallelGroupList) ||
                    CheckExistTest("Hibernate mode test", parallelGroupList))
                {
                    MoveDeviceToSpecificGroup("ACPI Sleeping State", parallelGroupList, ref sequentialGroup);
                }

                // Every ACPI device ends up at the end of the sequential group, and
                // bIsSequentialFirst is forced false. The parallel entry then runs first, and the
                // sleep or hibernate tests come last.
                for (int i = sequentialGroup.m_SelectDeviceList.Count - 1; i >= 0; i--)
                {
                    SelectDevice device = sequentialGroup.m_SelectDeviceList[i];
                    if (device.m_DeviceType.Equals("ACPI Sleeping State"))
                    {
                        sequentialGroup.m_SelectDeviceList.Remove(device);
                        sequentialGroup.m_SelectDeviceList.Add(device);
                        bIsSequentialFirst = false;
                    }
                }

                // After CreateVGARuleGroup the graphic cards sit in parallelGroupList. When any
                // parallel group contains a Thermal Cycle Test, the Graphic Card devices are moved
                // to the front of the sequential group.
                if (CheckExistTest("Thermal Cycle Test", parallelGroupList))
                {
                    MoveDeviceToSpecificGroup("Graphic Card", parallelGroupList, ref sequentialGroup);
                }
               
                // With nothing left to run, the "not support" error is raised and nothing is
                // queued.
                if ((sequentialGroup == null || sequentialGroup.m_SelectDeviceList.Count == 0) &&
                    (parallelGroupList == null || parallelGroupList.Count == 0))
                {
                    Log.d("[DeviceDiagnoser] SelectTest(): TestItemNoSupportInScript");
                    if (m_ErrorTypeHandler != null) m_ErrorTypeHandler(this, new ErrorEventArgs(ErrorType.TestItemNoSupportInScript, "This script is not support in this machine."));
                    return;
                }

                lock (QueueLockObject)
                {
                    Log.d("[DeviceDiagnoser] SelectTest(): GroupQueue.Enqueue");
                    // If true, sequential first
                    if (bIsSequentialFirst)
                    {
                        // The sequential group is queued even when it holds no devices.
                        // TestProgressUpdate's queue check ignores such an entry, and the worker
                        // runs it as a group with nothing to do.
                        if (sequentialGroup != null)
                            GroupQueue.Enqueue(new GroupQueueStructure(sequentialGroup, testType, false));

                        if (parallelGroupList != null && parallelGroupList.Count > 0)
                            GroupQueue.Enqueue(new GroupQueueStructure(parallelGroupList, testType, true));
                    }
                    else
                    {
                        // Example: with bIsSequentialFirst false, the queue receives [parallel
                        // groups, sequential group], and the worker's re-signal after the first
                        // entry starts the second.
                        if (parallelGroupList != null && parallelGroupList.Count > 0)
                            GroupQueue.Enqueue(new GroupQueueStructure(parallelGroupList, testType, true));

                        if (sequentialGroup != null)
                            GroupQueue.Enqueue(new GroupQueueStructure(sequentialGroup, testType, false));
                    }
                }

                String deviceType = null;
                // The worker is chosen from the caller's original list, not the clone. A first
                // device of any other type queues the entries but wakes no worker, and an empty
                // list throws into the catch after the entries are already queued.
                deviceType = groupList[0].m_SelectDeviceList[0].m_DeviceType; //only run per one device.           
                if (deviceType.Equals("HardDisk"))
                {
                    // The worker is created on the first call only; later calls just wake it.
                    if (RunGroupListThread == null)
                    {
                        RunGroupListThread = new Thread(ThreadRunGroup);
                        RunGroupListThread.Start();
                    }
                    // Wakes the worker to pop the queue. The AutoResetEvent lets one waiting
                    // worker through per Set.
                    m_RunAutoWait.Set();
                }
                else if(deviceType.Equals("RAM"))
                {
                    if (RunGroupListThread_memory == null)
                    {
                        RunGroupListThread_memory = new Thread(ThreadRunGroup_memory);
                        RunGroupListThread_memory.Start();
                    }
                    m_RunAutoWait_memory.Set();
                }

            }
            catch (Exception ex)
            {
                Log.e("[DeviceDiagnoser] SelectTest()", ex);
                if (m_ErrorTypeHandler != null) m_ErrorTypeHandler(this, new ErrorEventArgs(ErrorType.TestItemNoSupportInScript, "This script is not support in this machine."));
                return;
            }
        }

        #region  Test is active timer

        private Timer m_SetIsActiveTimer;
        private ElapsedEventHandler m_ElapsedEvent_TestIsActive;

        /// <summary>
        /// Each start attaches the handler once more and resets the interval to 1000 ms. Call
        /// SetSendIsActiveDuration after SelectTest if a longer interval is needed.
        /// </summary>
        public void StartTestIsActiveTimer()
        {
            m_SetIsActiveTimer.Elapsed += m_ElapsedEvent_TestIsActive;
            m_SetIsActiveTimer.Interval = 1000;
            m_SetIsActiveTimer.Enabled = true;
        }

        public void EndTestIsActiveTimer()
        {
            m_SetIsActiveTimer.Elapsed -= m_ElapsedEvent_TestIsActive;
            m_SetIsActiveTimer.Enabled = false;
        }

        /// <summary>
        /// Missing SNID or SerialNumber keys are sent as "NA".
        /// </summary>
        private void SetTestIsActive(object source, ElapsedEventArgs e)
        {
            string sSNID = "NA";
            string sSerialNumber = "NA";
            if (m_SystemInfo.ContainsKey(SystemInfoKey.SNID))
                sSNID = m_SystemInfo[SystemInfoKey.SNID];
            if (m_SystemInfo.ContainsKey(SystemInfoKey.SerialNumber))
                sSerialNumber = m_SystemInfo[SystemInfoKey.SerialNumber];
            SetTestIsActive(sSNID, sSerialNumber);
        }

        private void SetTestIsActive(string sSNID, string sSerialNumber)
        {
            if (m_TestIsActiveEventHandler != null)
            {
                m_TestIsActiveEventHandler(this, new TestIsActiveEventArgs(sSerialNumber, sSNID, ""));
            }
        }

        /// <summary>
        /// iDuration is in minutes; for example, 5 gives 300,000 ms. It must be at least 1, because
        /// Timer rejects a zero interval, and values above 35791 overflow int into a negative
        /// interval. Enabling the timer here does not attach a handler; only StartTestIsActiveTimer
        /// does.
        /// </summary>
        public bool SetSendIsActiveDuration(int iDuration)
        {
            if (m_SetIsActiveTimer != null)
            {
                Log.i("[DeviceDiagnoserHandler]SetSendIsActiveDuration(): the duration of timer can be set.");
                m_SetIsActiveTimer.Enabled = false;
                m_SetIsActiveTimer.Interval = iDuration * 60 * 1000;
                m_SetIsActiveTimer.Enabled = true;
                return true;
            }
            else
            {
                Log.i("[DeviceDiagnoserHandler]SetSendIsActiveDuration(): timer is null.");
                return false;
            }
        }

        #endregion Test is active timer

        /// <summary>
        /// The HardDisk worker. Each pass waits for a Set, holds RunGroupLockObject, pops one entry
        /// and rebuilds the waiting list from it. It then runs the entry either group by group
        /// (sequential) or all groups at once (parallel), waits for it to finish, and sets its own
        /// run event again if more entries are queued.
        /// </summary>
        private void ThreadRunGroup()
        {
            GroupQueueStructure groupQueueStructure;
            List<GroupTestItem> groupList;
            TestType testType;
            Boolean isMultiDeviceParallel = false;

            while (KEY)
            {
                bool runLockTaken = false;
                try
                {
                    m_RunAutoWait.WaitOne();
                    Monitor.Enter(RunGroupLockObject, ref runLockTaken);

                    // Pop data from queue
                    lock (QueueLockObject)
                    {
                        // Continuing from inside the lock and the try releases QueueLockObject,
                        // and the finally releases RunGroupLockObject, before the next wait.
                        if (GroupQueue.Count == 0)
                        {
                            continue;
                        }

                        Log.d("[DeviceDiagnoser] ThreadRunGroup() Pop Group from queue");
                        groupQueueStructure = GroupQueue.Dequeue();
                        groupList = groupQueueStructure.m_GroupList;
                        testType = groupQueueStructure.m_TestType;
                        isMultiDeviceParallel = groupQueueStructure.m_IsMultiDeviceParallel;
                    }
                    
                    // m_GroupIndex and m_IsCancelAll are shared with the memory worker.
                    // RunGroupLockObject keeps the two from changing them mid-entry.
                    m_GroupIndex = 0;
                    m_IsCancelAll = false;
                    Log.d("[DeviceDiagnoser] ThreadRunGroup() m_IsCancelAll = false");

                    // Auto run next queue item
                    if (groupList.Count == 0)
                    {
                        // An entry without groups sets the event again, so the next entry starts
                        // without another SelectTest.
                        m_RunAutoWait.Set();
                        continue;
                    }
                    // Check ThreadProc if exist
                    if (ParallelGroupThread != null)
                    {
                        // Any ThreadProc left over from an earlier parallel entry is aborted
                        // before a new one can be started.
                        ParallelGroupThread.Abort();
                        ParallelGroupThread = null;
                    }

                    Log.d("[DeviceDiagnoser] ThreadRunGroup() Copy Group for Run List and All Done/Cancel List");
                    // re-calc all done/cancel all event
                    lock (TestItemLockObject)
                    {
                        // Clearing drops items from earlier entries that never reported 100%, so
                        // the all-done checks only see the entry being started.
                        m_RunningTestItemList.Clear();
                        m_WaitForTestItemList.Clear();

                        int i = 0;
                        foreach (GroupTestItem group in groupList)
                        {
                            GroupTestItem groupItem = group;
                            foreach (SelectDevice selectDevice in groupItem.m_SelectDeviceList)
                            {
                                foreach (DeviceTestItem TestItem in selectDevice.m_TestItemList)
                                {
                                    if (TestItem.m_SelectStatus == false) continue;

                                    // Each item is stamped with its group's position i, its
                                    // group's parallel flag and the entry's parallel flag.
                                    // TestProgressUpdate uses these to pick the group event, and
                                    // IsParallelDeviceAllDone uses them to see when the entry is
                                    // finished.
                                    m_WaitForTestItemList.Add(new GroupTestItemLite(i,
                                                                TestItem.m_OptionName,
                                                                selectDevice.m_DeviceType,
                                                                selectDevice.m_DeviceTypeForMulitDevice,
                                                                groupItem.m_IsSupportParallel,
                                                                isMultiDeviceParallel));
                                }
                            }
                            i++;
                        }
                    }

                    if (isMultiDeviceParallel == false)
                    {
                        m_IsParallelTest = false;
                        if (m_SequentialGroupAutoWait == null)
                            m_SequentialGroupAutoWait = new AutoResetEvent(false);
                        else
                            m_SequentialGroupAutoWait.Reset();

                        foreach (GroupTestItem group in groupList)
                        {
                            GroupTestItem groupItem = group;

                            // Checked before each group; a cancel inside a group is handled by
                            // RunSequentialGroup, which still sets the group event so this loop
                            // can continue and stop.
                            if (m_IsCancelAll)
                            {
                                break;
                            }

                            Log.d("[DeviceDiagnoser] ThreadRunGroup() Run Sequential Group: " + groupItem.m_GroupName + ", m_GroupIndex: " + m_GroupIndex + ", Test Type: " + testType);

                            // Returns as soon as the group's thread starts; the wait below holds
                            // the worker until that thread signals the group finished.
                            RunSequentialGroup(testType, groupItem);
                            Log.d("[DeviceDiagnoser] ThreadRunGroup() Group Wait(Sequential)");
                            // Wait for group done
                            m_SequentialGroupAutoWait.WaitOne();
                            Log.d("[DeviceDiagnoser] ThreadRunGroup() Group Done(Sequential)");
                            m_GroupIndex++;
                        }
                        m_SequentialGroupAutoWait.Close();
                        m_SequentialGroupAutoWait = null;
                    }
                    else
                    {
                        m_IsParallelTest = true;
                        int i = 0;
                        if (m_ParallelGroupAutoWait == null)
                            m_ParallelGroupAutoWait = new AutoResetEvent(false);
                        else
                            m_ParallelGroupAutoWait.Reset();

                        // Creates one event per group, in group order, so GetHDDAutoResetEvent(i)
                        // belongs to the group at position i.
                        GenerateHDDAutoResetEvent(groupList.Count);

                        foreach (GroupTestItem group in groupList)
                        {
                            GroupTestItem groupItem = group;
                            Log.d("[DeviceDiagnoser] ThreadRunGroup() Run Parallel Group: " + groupItem.m_GroupName);
                            if (groupItem.m_IsSupportParallel)
                                m_GroupIndex = i;

                            // Each call starts threads and returns at once, so all groups of the
                            // entry run at the same time.
                            RunParallelGroup(testType, groupItem, GetHDDAutoResetEvent(i));

                            i++;
                        }
                        Log.d("[DeviceDiagnoser] ThreadRunGroup() Group Wait(Parallel)");
                        // Wait for group done
                        m_ParallelGroupAutoWait.WaitOne();
                        // Reached once ThreadProc, or a non-parallel group's thread, has seen
                        // IsParallelDeviceAllDone return true, which means no item of this entry
                        // remains.
                        Log.d("[DeviceDiagnoser] ThreadRunGroup() Group Done(Parallel)");
                        m_ParallelGroupAutoWait.Close();
                        m_ParallelGroupAutoWait = null;

                        // Sets every remaining group event so that any group thread still waiting
                        // returns, then closes the events and empties the list.
                        ReleaseHDDAutoResetEvent();
                    }

                    lock (QueueLockObject)
                    {
                        // The Set from SelectTest is used up by the first entry; this Set lets the
                        // worker go on to the next queued entry.
                        if (GroupQueue.Count > 0) m_RunAutoWait.Set();
                    }
                }
                catch (Exception ex)
                {
                    Log.e("[DeviceDiagnoser] RunParallelGroupTestItem()", ex);
                }
                finally
                {
                    if (runLockTaken) Monitor.Exit(RunGroupLockObject);
                }
            }
        }

        /// <summary>
        /// The RAM worker, driven by m_RunAutoWait_memory. Apart from that it repeats
        /// ThreadRunGroup step by step, and it shares the same queue, lists and lock, so the two
        /// workers never run entries at once.
        /// </summary>
        private void ThreadRunGroup_memory()
        {
            GroupQueueStructure groupQueueStructure;
            List<GroupTestItem> groupList;
            TestType testType;
            Boolean isMultiDeviceParallel = false;

            while (KEY)
            {
                bool runLockTaken = false;
                try
                {
                    m_RunAutoWait_memory.WaitOne();
                    Monitor.Enter(RunGroupLockObject, ref runLockTaken);

                    // Pop data from queue
                    lock (QueueLockObject)
                    {
                        if (GroupQueue.Count == 0)
                        {
                            continue;
                        }

                        Log.d("[DeviceDiagnoser] ThreadRunGroup() Pop Group from queue");
                        groupQueueStructure = GroupQueue.Dequeue();
                        groupList = groupQueueStructure.m_GroupList;
                        testType = groupQueueStructure.m_TestType;
                        isMultiDeviceParallel = groupQueueStructure.m_IsMultiDeviceParallel;
                    }

                    m_GroupIndex = 0;
                    m_IsCancelAll = false;
                    Log.d("[DeviceDiagnoser] ThreadRunGroup() m_IsCancelAll = false");

                    // Auto run next queue item
                    if (groupList.Count == 0)
                    {
                        m_RunAutoWait_memory.Set();
                        continue;
                    }
                    // Check ThreadProc if exist
                    if (ParallelGroupThread != null)
                    {
                        ParallelGroupThread.Abort();
                        ParallelGroupThread = null;
                    }

                    Log.d("[DeviceDiagnoser] ThreadRunGroup() Copy Group for Run List and All Done/Cancel List");
                    // re-calc all done/cancel all event
                    lock (TestItemLockObject)
                    {
                        m_RunningTestItemList.Clear();
                        m_WaitForTestItemList.Clear();

                        int i = 0;
                        foreach (GroupTestItem group in groupList)
                        {
                            GroupTestItem groupItem = group;
                            foreach (SelectDevice selectDevice in groupItem.m_SelectDeviceList)
                            {
                                foreach (DeviceTestItem TestItem in selectDevice.m_TestItemList)
                                {
                                    if (TestItem.m_SelectStatus == false) continue;

                                    m_WaitForTestItemList.Add(new GroupTestItemLite(i,
                                                                TestItem.m_OptionName,
                                                                selectDevice.m_DeviceType,
                                                                selectDevice.m_DeviceTypeForMulitDevice,
                                                                groupItem.m_IsSupportParallel,
                                                                isMultiDeviceParallel));
                                }
                            }
                            i++;
                        }
                    }

                    if (isMultiDeviceParallel == false)
                    {
                        m_IsParallelTest = false;
                        if (m_SequentialGroupAutoWait == null)
                            m_SequentialGroupAutoWait = new AutoResetEvent(false);
                        else
                            m_SequentialGroupAutoWait.Reset();

                        foreach (GroupTestItem group in groupList)
                        {
                            GroupTestItem groupItem = group;

                            if (m_IsCancelAll)
                            {
                                break;
                            }

                            Log.d("[DeviceDiagnoser] ThreadRunGroup() Run Sequential Group: " + groupItem.m_GroupName + ", m_GroupIndex: " + m_GroupIndex + ", Test Type: " + testType);

                            RunSequentialGroup(testType, groupItem);
                            Log.d("[DeviceDiagnoser] ThreadRunGroup() Group Wait(Sequential)");
                            // Wait for group done
                            m_SequentialGroupAutoWait.WaitOne();
                            Log.d("[DeviceDiagnoser] ThreadRunGroup() Group Done(Sequential)");
                            m_GroupIndex++;
                        }
                        m_SequentialGroupAutoWait.Close();
                        m_SequentialGroupAutoWait = null;
                    }
                    else
                    {
                        m_IsParallelTest = true;
                        int i = 0;
                        if (m_ParallelGroupAutoWait == null)
                            m_ParallelGroupAutoWait = new AutoResetEvent(false);
                        else
                            m_ParallelGroupAutoWait.Reset();

                        GenerateHDDAutoResetEvent(groupList.Count);

                        foreach (GroupTestItem group in groupList)
                        {
                            GroupTestItem groupItem = group;
                            Log.d("[DeviceDiagnoser] ThreadRunGroup() Run Parallel Group: " + groupItem.m_GroupName);
                            if (groupItem.m_IsSupportParallel)
                                m_GroupIndex = i;

                            RunParallelGroup(testType, groupItem, GetHDDAutoResetEvent(i));

                            i++;
                        }
                        Log.d("[DeviceDiagnoser] ThreadRunGroup() Group Wait(Parallel)");
                        // Wait for group done
                        m_ParallelGroupAutoWait.WaitOne();
                        Log.d("[DeviceDiagnoser] ThreadRunGroup() Group Done(Parallel)");
                        m_ParallelGroupAutoWait.Close();
                        m_ParallelGroupAutoWait = null;

                        ReleaseHDDAutoResetEvent();
                    }

                    lock (QueueLockObject)
                    {
                        if (GroupQueue.Count > 0) m_RunAutoWait_memory.Set();
                    }
                }
                catch (Exception ex)
                {
                    Log.e("[DeviceDiagnoser] RunParallelGroupTestItem()", ex);
                }
                finally
                {
                    if (runLockTaken) Monitor.Exit(RunGroupLockObject);
                }
            }
        }

        // create HDD AutoResetEvent list
        private void GenerateHDDAutoResetEvent(int number)
        {
            // Appends; the indices match the groups only because the list is empty when a parallel
            // entry starts.
            lock (HDDLockObject)
            {
                for (int i = 0; i < number; i++)
                    m_HDDAwaitEventList.Add(new AutoResetEvent(false));
            }
        }

        //Get HDD AutoResetEvent from list
        private AutoResetEvent GetHDDAutoResetEvent(int index)
        {
            // Throws ArgumentOutOfRangeException for an index past the groups created for this
            // entry.
            lock (HDDLockObject)
            {
                return m_HDDAwaitEventList[index];
            }
        }

        // release single HDD AutoResetEvent from list
        private void ReleaseHDDAutoResetEvent(int index)
        {
            // Removes and closes one event, which shifts every later event down one index.
            AutoResetEvent HDDAwaitEvent;
            lock (HDDLockObject)
            {
                HDDAwaitEvent = m_HDDAwaitEventList[index];
                m_HDDAwaitEventList.RemoveAt(index);
                HDDAwaitEvent.Close();
                HDDAwaitEvent = null;
            }
        }

        // release every HDD AutoResetEvent from list
        private void ReleaseHDDAutoResetEvent()
        {
            // Sets each event before closing it, so any thread blocked on it is released.
            AutoResetEvent HDDAwaitEvent;
            lock (HDDLockObject)
            {
                // Release Reset Event
                foreach (AutoResetEvent eHDDAwaitEvent in m_HDDAwaitEventList)
                {
                    HDDAwaitEvent = eHDDAwaitEvent;
                    HDDAwaitEvent.Set();
                    HDDAwaitEvent.Close();
                    HDDAwaitEvent = null;
                }
                m_HDDAwaitEventList.Clear();
            }
        }

        /// <summary>
        /// A non-parallel group runs on one new thread. Its items run in order, and after each
        /// RunTest the thread waits on the group's event until TestProgressUpdate sees that item at
        /// 100%. At the end it sets the parallel group event if nothing of the entry remains. A
        /// parallel-supporting group gets one thread per selected item, and ThreadProc then waits
        /// for all of them.
        /// </summary>
        private void RunParallelGroup(TestType testType, GroupTestItem group, AutoResetEvent HDDTestItemAwaitEvent)
        {
            ThreadStart starter;
            Thread thr;
            if (!group.m_IsSupportParallel)
            {
                starter = delegate
                {
                    try
                    {
                        foreach (SelectDevice testDeivce in group.m_SelectDeviceList)
                        {
                            foreach (DeviceManager deviceMgr in m_AllDeviceMgrList)
                            {
                                if (testDeivce.m_DeviceType == deviceMgr.m_Type)
                                {
                                    foreach (DeviceTestItem testItem in testDeivce.m_TestItemList)
                                    {
                                        if (testItem.m_SelectStatus)
                                        {
                                            Log.d("[DeviceDiagnoser] RunParallelGroup() Sequential(HDD): " + testItem.m_OptionName + " , " + testDeivce.m_DeviceTypeForMulitDevice);

                                            // Moves the item from waiting to running before
                                            // RunTest, so a fast 100% report finds it in the
                                            // running list.
                                            AddRunningTestItemList(testItem.m_OptionName, testDeivce.m_DeviceTypeForMulitDevice);

                                            if (testDeivce.m_DeviceType == "Keyboard" && _bFlag_QAModeFinalTest)
                                            {
                                                deviceMgr.RunTest(TestType.FinalTest_Short, testItem, testDeivce);
                                            }
                                            else
                                            {
                                                deviceMgr.RunTest(testType, testItem, testDeivce);
                                            }

                                            // Waits only when an event was passed in. Without the
                                            // wait, the next item would start while this one is
                                            // still running.
                                            if (HDDTestItemAwaitEvent != null)
                                            {
                                                Log.d(String.Format("[DeviceDiagnoser] RunParallelGroup(): HDDTestItemAwaitEvent Wait {0}", HDDTestItemAwaitEvent.Handle.ToInt64()));
                                                HDDTestItemAwaitEvent.WaitOne();
                                                Log.d(String.Format("[DeviceDiagnoser] RunParallelGroup(): HDDTestItemAwaitEvent Done {0}", HDDTestItemAwaitEvent.Handle.ToInt64()));
                                            }
                                        }
                                        // Checked after every item and again in both outer loops,
                                        // so a cancel stops the remaining items of this group.
                                        if (m_IsCancelAll)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (m_IsCancelAll)
                                {
                                    break;
                                }
                            }
                            if (m_IsCancelAll)
                            {
                                break;
                            }
                        }

                        // Only the group thread that finishes when nothing of the entry is left
                        // sets the event; otherwise ThreadProc or a later group does.
                        if (m_ParallelGroupAutoWait != null && IsParallelDeviceAllDone())
                        {
                            Log.d("[DeviceDiagnoser] RunParallelGroup(): m_ParallelGroupAutoWait Set");
                            m_ParallelGroupAutoWait.Set();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.e("[DeviceDiagnoser] RunParallelGroup()", ex);
                    }

                };
                thr = new Thread(starter);
                thr.Start();
            }
            else
            {
                if (m_ParallelTestItemAutoWait == null)
                    m_ParallelTestItemAutoWait = new AutoResetEvent(false);

                // Reset before the item threads start and set once all of them are running.
                m_CancelAwaitEvent.Reset();
                foreach (SelectDevice testDeivce in group.m_SelectDeviceList)
                {
                    foreach (DeviceManager deviceMgr in m_AllDeviceMgrList)
                    {
                        if (testDeivce.m_DeviceType == deviceMgr.m_Type)
                        {
                            foreach (DeviceTestItem testItem in testDeivce.m_TestItemList)
                            {
                                starter = null;
                                if (testItem.m_SelectStatus)
                                {
                                    // A C# foreach variable is a fresh variable on every pass, so
                                    // each thread captures its own testItem, testDeivce and
                                    // deviceMgr.
                                    starter = delegate
                                    {
                                        Log.d("[DeviceDiagnoser] RunParallelGroup() Parallel: " + testItem.m_OptionName + " , " + testDeivce.m_DeviceTypeForMulitDevice);
                                        AddRunningTestItemList(testItem.m_OptionName, testDeivce.m_DeviceTypeForMulitDevice);

                                        if (testDeivce.m_DeviceType == "Keyboard" && _bFlag_QAModeFinalTest)
                                        {
                                            deviceMgr.RunTest(TestType.FinalTest_Short, testItem, testDeivce);
                                        }
                                        else
                                        {
                                            deviceMgr.RunTest(testType, testItem, testDeivce);
                                        }
                                    };
                                    thr = new Thread(starter);
                                    thr.Start();
                                }
                            }
                        }
                    }
                }
                m_CancelAwaitEvent.Set();

                // A new thread object is created only when the field is null; the worker nulls it
                // before each entry.
                if (ParallelGroupThread == null) ParallelGroupThread = new Thread(ThreadProc);
                ParallelGroupThread.Start();
            }
        }

        /// <summary>
        /// Loops until IsParallelDeviceAllDone is true, blocking on m_ParallelTestItemAutoWait
        /// while items remain, then sets the group event and ends. For example, with three items
        /// each 100% report wakes it once, and after the third the check succeeds. Two reports that
        /// arrive before it waits fold into one wake, and the re-check still sees the true state.
        /// </summary>
        private static void ThreadProc()
        {
            try
            {
                while (true)
                {
                    if (IsParallelDeviceAllDone() == false)
                    {
                        Log.d("[DeviceDiagnoser] ThreadProc(): m_ParallelTestItemAutoWait WaitOne");
                        m_ParallelTestItemAutoWait.WaitOne();
                        Log.d("[DeviceDiagnoser] ThreadProc(): m_ParallelTestItemAutoWait Done");
                    }

                    if (IsParallelDeviceAllDone())
                    {
                        if (m_ParallelGroupAutoWait != null)
                        {
                            Log.d("[DeviceDiagnoser] ThreadProc(): m_ParallelGroupAutoWait Set");
                            m_ParallelGroupAutoWait.Set();
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e("[DeviceDiagnoser] ThreadProc()", ex);
            }
        }


        /// <summary>
        /// Starts one thread per group and returns at once. That thread runs the selected items one
        /// at a time, waiting on m_SequentialTestItemAutoWait after each one, and sets the
        /// sequential group event when it ends, including after a cancel.
        /// </summary>
        private void RunSequentialGroup(TestType testType, GroupTestItem group)
        {
            if (m_SequentialTestItemAutoWait == null)
                m_SequentialTestItemAutoWait = new AutoResetEvent(false);

            Thread thr = new Thread(delegate()
            {
                try
                {
                    foreach (SelectDevice testDeivce in group.m_SelectDeviceList)
                    {
                        foreach (DeviceManager deviceMgr in m_AllDeviceMgrList)
                        {
                            if (testDeivce.m_DeviceType == deviceMgr.m_Type)
                            {
                                foreach (DeviceTestItem testItem in testDeivce.m_TestItemList)
                                {

                                    if (testItem.m_SelectStatus)
                                    {
                                        Log.d("[DeviceDiagnoser] RunSequentialGroup() Sequential: " + testItem.m_OptionName);

                                        // The item is marked running before RunTest, so its 100%
                                        // report can remove it.
                                        AddRunningTestItemList(testItem.m_OptionName, testDeivce.m_DeviceTypeForMulitDevice);

                                        if (testDeivce.m_DeviceType == "Keyboard" && _bFlag_QAModeFinalTest)
                                        {
                                            deviceMgr.RunTest(TestType.FinalTest_Short, testItem, testDeivce);
                                        }
                                        else
                                        {
                                            deviceMgr.RunTest(testType, testItem, testDeivce);
                                        }
                                        Log.d("[DeviceDiagnoser] RunSequentialGroup(): m_TestItemAutoWait WaitOne");
                                        // Released by TestProgressUpdate at this item's 100%
                                        // event, or by ReleaseEvent during teardown.
                                        m_SequentialTestItemAutoWait.WaitOne();
                                        Log.d("[DeviceDiagnoser] RunSequentialGroup(): m_TestItemAutoWait Done");
                                    }
                                    if (m_IsCancelAll)
                                    {
                                        break;
                                    }
                                }


                            }
                            if (m_IsCancelAll)
                            {
                                break;
                            }
                        }
                        if (m_IsCancelAll)
                        {
                            break;
                        }
                    }

                    // The group event can already be null when ReleaseEvent ran during the test;
                    // the check avoids setting a closed handle.
                    if (m_SequentialGroupAutoWait != null)
                    {
                        Log.d("[DeviceDiagnoser] RunSequentialGroup(): m_SequentialGroupAutoWait Set");
                        m_SequentialGroupAutoWait.Set();
                    }
                }
                catch (Exception ex)
                {
                    Log.e("[DeviceDiagnoser] RunSequentialGroup()", ex);
                }
            });

            thr.Start();
        }

        /// <summary>
        /// Finds the first group with a device of the given type and returns that group through
        /// sameGroup. A null list gives false.
        /// </summary>
        private bool IsDeviceExist(List<GroupTestItem> groupList, string DeviceType, ref GroupTestItem sameGroup)
        {
            if (groupList == null) return false;

            foreach (GroupTestItem groupItem in groupList)
            {
                foreach (SelectDevice device in groupItem.m_SelectDeviceList)
                {
                    if (device.m_DeviceType == DeviceType)
                    {
                        sameGroup = groupItem;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on the multi-device name, which is what the grouping code uses to merge items
        /// onto one device row.
        /// </summary>
        private bool IsDeviceExist(List<SelectDevice> SelectDeviceList, string DeviceNameForUI, ref SelectDevice sameDevice)
        {
            if (SelectDeviceList == null) return false;

            foreach (SelectDevice device in SelectDeviceList)
            {
                if (device.m_DeviceTypeForMulitDevice == DeviceNameForUI)
                {
                    sameDevice = device;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches on device type within one group. A group with a null device list gives false.
        /// </summary>
        private bool IsDeviceExist(GroupTestItem group, string DeviceType, ref SelectDevice sameDevice)
        {
            if (group.m_SelectDeviceList == null) return false;

            foreach (SelectDevice device in group.m_SelectDeviceList)
            {
                if (device.m_DeviceType == DeviceType)
                {
                    sameDevice = device;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Releases the group events first, then wakes each worker with Set and closes its run
        /// event, clears KEY and aborts the workers, releases every manager's devices, and finally
        /// sets and closes the item events so blocked runner threads return. Afterwards the static
        /// run events are null, so a later SelectTest throws on its Set, and that is reported
        /// through the error handler.
        /// </summary>
        public bool ReleaseEvent()
        {
            try
            {
                Log.d("[DeviceDiagnoser] ReleaseEvent()");

                ReleaseHDDAutoResetEvent();

                if (m_ParallelGroupAutoWait != null)
                {
                    m_ParallelGroupAutoWait.Close();
                    m_ParallelGroupAutoWait = null;
                }

                if (m_SequentialGroupAutoWait != null)
                {
                    m_SequentialGroupAutoWait.Close();
                    m_SequentialGroupAutoWait = null;
                }

                if (m_CancelAwaitEvent != null)
                {
                    m_CancelAwaitEvent.Close();
                    m_CancelAwaitEvent = null;
                }

                // The event is set before it is closed, so a worker blocked in WaitOne is released
                // before the abort.
                if (m_RunAutoWait != null)
                {
                    m_RunAutoWait.Set();
                    m_RunAutoWait.Close();
                    m_RunAutoWait = null;
                }

                if (m_RunAutoWait_memory != null)
                {
                    m_RunAutoWait_memory.Set();
                    m_RunAutoWait_memory.Close();
                    m_RunAutoWait_memory = null;
                }

                if (RunGroupListThread != null)
                {
                    // KEY is shared by both workers, so clearing it ends both loops.
                    KEY = false;
                    RunGroupListThread.Abort();
                    RunGroupListThread = null;
                }

                if (RunGroupListThread_memory != null)
                {
                    KEY = false;
                    RunGroupListThread_memory.Abort();
                    RunGroupListThread_memory = null;
                }

                foreach (DeviceManager deviceMgr in m_AllDeviceMgrList)
                    deviceMgr.ReleaseDevices();

                if (m_ParallelTestItemAutoWait != null)
                {
                    m_ParallelTestItemAutoWait.Set();
                    m_ParallelTestItemAutoWait.Close();
                    m_ParallelTestItemAutoWait = null;
                }

                if (m_SequentialTestItemAutoWait != null)
                {
                    m_SequentialTestItemAutoWait.Set();
                    m_SequentialTestItemAutoWait.Close();
                    m_SequentialTestItemAutoWait = null;
                }

                return true;

            }
            catch (Exception ex)
            {
                Log.e("[DeviceDiagnoser] ReleaseEvent()", ex);
                return false;
            }

        }
        #endregion


#endregion

        #endregion

        #endregion

        #region private method

        /// <summary>
        /// Turns five characters into "20a-b-c" and checks it against a checksum. Characters 2 and
        /// 0 (and character 1 when it is a letter) map 'A'..'Z' to 1..26 by subtracting 64. A digit
        /// '1'..'5' in character 1 maps to 27..31 by subtracting 22. Characters 3 and 4 must equal
        /// the decimal sum. For example, "E2C36" gives 3, 5 and 28, which sum to 36 and match "36",
        /// so the result is "203-5-28"; a mismatch gives "Verify ERROR".
        /// </summary>
        private static string DecodeFUB(string FUB)
        {
            int sum = 0;

            string fubrev = "20";

            // Both checksum characters are read before the EMPTY/ERROR test; those two words are
            // five characters long, so the reads stay in range.
            string fubsum = FUB[3].ToString();
            fubsum += FUB[4].ToString();

            if (FUB.Equals("EMPTY") || FUB.Equals("ERROR"))
            {
                return string.Empty;
            }

            // Character 2 comes first in the output, then character 0, then character 1.
            fubrev = fubrev + (FUB[2] - 64).ToString() + "-";
            sum += FUB[2] - 64;
            fubrev = fubrev + (FUB[0] - 64).ToString() + "-";
            sum += FUB[0] - 64;

            if (FUB[1] >= 'A' && FUB[1] <= 'Z')
            {
                fubrev += (FUB[1] - 64).ToString();
                sum += FUB[1] - 64;
            }
            else if (FUB[1] >= '1' && FUB[1] <= '5')
            {
                // '1' is 49, so subtracting 22 gives 27, continuing after 'Z' at 26. A character 1
                // outside A–Z and 1–5 adds nothing to the output or the sum.
                fubrev += (FUB[1] - 22).ToString();
                sum += FUB[1] - 22;
            }

            // Compares the two-character text with the sum's decimal text, with no padding.
            if (fubsum.Equals(sum.ToString()))
                return fubrev;

            return "Verify ERROR";
        }

        #endregion
    }
}
