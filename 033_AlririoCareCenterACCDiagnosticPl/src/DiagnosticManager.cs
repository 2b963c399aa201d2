/*
 * Runs a checkup plugin that finds hard disks, batteries, memory and network adapters, runs their
 * diagnostic tests through DiagnosticController, and keeps each result and time in a local INI
 * section. GetUITiles subscribes to the controller and arms a staged timer; on its ticks the timer
 * starts controller parts and builds the first disk and battery lists. The controller's
 * Diagnostic_InitComplete then refreshes every list, builds the tiles and starts a network test.
 * StartTest picks the test items for each device type and hands the list to the controller, except
 * batteries, which are judged here from capacity and charge rate on a worker thread. Controller
 * progress and device-change events are merged and raised again through the public event fields,
 * and network availability changes wait out a 2.5-second timer before the network test runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;

using Alririo.CareCenter.Plugin;
using Alririo.CareCenter.Diagnostic;
using LogDebug;
using Alririo.CareCenter.ACCEvents;
using Alririo.CareCenter.ACCUtilities;
using ACCPipes;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Globalization;
using System.Timers;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    /// <summary>
    /// Plugin that holds the diagnostic state. The state is shared between the UI thread,
    /// thread-pool workers and timer threads. The INI reader object and the network timer double as
    /// lock objects for the file and the timer.
    /// </summary>
    public class DiagnosticManager : ACCPlugin
    {
        /// <summary>
        /// Option names matched against TestItem.m_strOptionName in FillHDDTestItems,
        /// FillNetworkTestItems and NetworkTestResult; a test item is only selected when its option
        /// name equals one of these strings exactly.
        /// </summary>
        private const string HDD_SMART_SELF_TEST = "SMART SelfTest";
        private const string HDD_SMART_STATUS_TEST = "SMART Status Test";
        private const string HDD_SMART_THRESHOLD_TEST = "SMART Threshold Test";
        private const string HDD_RANDOM_SEEK_TEST = "Random Seek Test";
        private const string HDD_SMART_WEAR_LEVEL_TEST = "SMART Wear Level Test";
        private const string NETWORK_CONNECTIVITY_CHECK = "Connectivity Check";
        private const string NETWORK_IPADDRESS_CHECK = "IP Address Check";
        private const string NETWORK_PING_TEST = "Ping Function Test";
        /// <summary>
        /// Used by TriggerNetworkCheck as the interval of _pNetworkCheckTimer, so a network change
        /// is acted on no sooner than this long after the last trigger.
        /// </summary>
        private const int NETWORK_CHANGED_MONITOR_TIME = 2500;// 2.5 seconds

        /// <summary>
        /// Public delegate fields rather than events, so listeners attach with += and these
        /// handlers are invoked directly. Each raise site here null-checks the delegate, except
        /// DoCancelBatteryTest and the progress call inside the battery worker loop.
        /// </summary>
        public ErrorTypeHandler ErrorEvent;
        public TestProgressEventHandler TestProgressEvent;
        public DeviceInfoUpdateEventArgsHandler DeviceInfoUpdateEvent;

        private readonly string RecordSection = "PC_Checkup";
        private readonly string RecordResultPrefix = "Result_";
        private readonly string RecordTimePrefix = "Time_";
        /// <summary>
        /// Read once when the type is first touched. It needs Application.Current and a resource
        /// named "Checkup_Title" at that moment, because the cast runs in the static initialiser.
        /// </summary>
        private static string _strName = (string)System.Windows.Application.Current.FindResource("Checkup_Title");
        private static string LogPrefix = "DiagnosticManager, ";

        /// <summary>
        /// These strings are compared with m_strDeviceType of the test lists and with the
        /// deviceType argument of the record methods. "Network" groups the three adapter types when
        /// results are stored and read back.
        /// </summary>
        public string HDD_TYPE = "HardDisk", NETWORK_TYPE = "Network";
        public string LAN_TYPE = "Ethernet Interface Card", WIFI_TYPE = "WiFi Interface Card", MOBILE_BROADBAND_TYPE = "Mobile Broadband Device";
        public string BATTERY_TYPE = "BatteryManager", Calibration_TYPE = "BatteryCalibration", Memory_TYPE = "RAM";

        /// <summary>
        /// Makes the set-up block in GetUITiles run on the first call only.
        /// </summary>
        private bool _isFirst = true;
        /// <summary>
        /// Static flags: HDDTesting is set by StartTest for a hard-disk list and cleared by
        /// StopTest or GetFinalTestResult. MemoryTesting is only cleared here.
        /// </summary>
        public static bool HDDTesting = false;
        public static bool MemoryTesting = false;

        /// <summary>
        /// GetUIComponent sets the HDD and battery flags when it creates the page. GetUITiles
        /// starts the staged timer at once only if both are true.
        /// </summary>
        private bool _bHDDLaunchByCortana = false;
        private bool _bBatteryLaunchByCortana = false;
        private bool _bMemoryLaunchByCortana = false;

        /// <summary>
        /// One-shot staged start-up timer. It is created without a due time in GetUITiles, armed by
        /// DiagnosticCgInitialFinish, and counts its ticks in _count.
        /// </summary>
        private System.Threading.Timer _specialInitial = null;
        private int _count = 0;


        /// <summary>
        /// Debounce timer for network changes; also the lock object for every Stop/Start on it. Its
        /// Elapsed handler is attached once in GetUITiles.
        /// </summary>
        private System.Timers.Timer _pNetworkCheckTimer = new System.Timers.Timer();
        /// <summary>
        /// Per-disk caches keyed by the trimmed serial number; an empty serial is a valid key for
        /// the plain "HardDisk" record.
        /// </summary>
        private Dictionary<string, TestResult> _dictHDDResult = new Dictionary<string, TestResult>();
        private Dictionary<string, DateTime> _dictHDDTestTime = new Dictionary<string, DateTime>();
        private DateTime _dtBatteryTestTime = DateTime.MinValue;
        private DateTime _dtNetworkTestTime = DateTime.MinValue;
        private DateTime _dtCalibrationTestTime = DateTime.MinValue;
        private DateTime _dtMemoryTestTime = DateTime.MinValue;
        /// <summary>
        /// Bit layout as used in FillNetworkTestItems and NetworkTestResult: the low nibble is for
        /// LAN, the next for WiFi, the next for mobile broadband. Within a nibble, 0x2 marks a
        /// connectivity failure, 0x4 an IP address failure and 0x8 a ping failure. Example: a
        /// LAN-only run sets 0xFFF - 0x0F = 0xFF0, and a failed LAN ping then gives 0xFF8.
        /// </summary>
        private int _iNetworkDetailResult = -1;//-1:unknown;0:pass;1:create the initial status.(4095)

        //For "HardwareID" issue
        public int HDD_index = 0;
        /// <summary>
        /// Disk list with serial, model name, size and drive type. ThreadGetDeviceType and
        /// Get_HardDisk_Modelname read it, and it has to be assigned from outside before they run.
        /// </summary>
        public List<HardwareDeviceManager.HardDriveName> _WMIList = null;
        /// <summary>
        /// Every read and write of the INI file below happens inside lock (_pReadWriteIni), so the
        /// record methods can be called from worker and timer threads.
        /// </summary>
        private ReadWriteIni _pReadWriteIni = new ReadWriteIni();

        private ResourceDictionary _pLanguageResource = new ResourceDictionary();
        private ResourceDictionary _pBrandResource = new ResourceDictionary();
        /// <summary>
        /// Tiles returned by GetUITiles/GetUITile; rebuilt on each Diagnostic_InitComplete from the
        /// cached tile objects.
        /// </summary>
        private List<object> _lTileList = new List<object>();

        /// <summary>
        /// Makes SendReloadEvent fire only for the first Diagnostic_InitComplete.
        /// </summary>
        private bool _isComplete = false;

        private DiagnosticController _pDiagnosticController;
        /// <summary>
        /// Device lists as last seen: set first by ThreadGetDeviceType (disk and battery), then
        /// replaced from the controller on InitComplete and on device-change events. They stay null
        /// until then.
        /// </summary>
        private List<MultiDevicesTests> _lHDDList;
        private List<MultiDevicesTests> _lNetworkList;
        private List<MultiDevicesTests> _lMemoryList;
        private List<MultiDevicesTests> _lBatteryList;
        /// <summary>
        /// Set by StopTest for a battery list and polled by the battery worker; DoCancelBatteryTest
        /// clears it again.
        /// </summary>
        private bool _bCancelBatteryTest = false;
        /// <summary>
        /// Outcome of the last battery run, written asynchronously by RunBatteryTest and returned
        /// by GetFinalTestResult.
        /// </summary>
        private TestResult _enBatteryTestResult = TestResult.None;

        /// <summary>
        /// Lists currently being tested, kept so DiagTestProgressHandler can sum progress across
        /// all entries of the running test.
        /// </summary>
        private List<MultiDevicesTests> _lHddTestList;
        private List<MultiDevicesTests> _lBatteryTestList;
        private List<MultiDevicesTests> _lNetworkTestList;
        /// <summary>
        /// Stored network change event, forwarded later by NetworkCheckTimer_Elapsed when
        /// _bNetworkInfoNeedUpdate is set. _bNetworkAvailable holds the last confirmed
        /// availability, which the timer compares against.
        /// </summary>
        private DeviceInfoUpdateEventArgs _pNetworkChangedArgs = null;
        private bool _bNetworkInfoNeedUpdate = false;
        private bool _bNetworkAvailable = false;

        private TestResult _enBatteryResult = TestResult.None;
        private TestResult _enNetworkResult = TestResult.None;
        private TestResult _enCalibrationResult = TestResult.None;
        private TestResult _enMemoryResult = TestResult.None;

        private DiagnosticCg _pDiagnosticCg = null;//avoid memory leak
        /// <summary>
        /// Tile objects are created once and reused each time the tile list is rebuilt.
        /// </summary>
        private DiagnosticTile _pHDDTile = null;
        private DiagnosticTile _pBatteryTile = null;
        private DiagnosticTile _pNetworkTile = null;
        private DiagnosticTile _pMemoryTile = null;

        /// <summary>
        /// Singleton slot, written both by Instance and by the public constructor under the same
        /// lock.
        /// </summary>
        private static DiagnosticManager _pDiagnosticManager = null;
        private static Object _pInstanceLock = new Object();
        #region Plugin Common
        public override bool SupportEnvironment()
        {
            return base.SupportEnvironment();
        }

        public bool getHDDLaunchByCortana()
        {
            return this._bHDDLaunchByCortana;
        }
        public void setHDDLaunchByCortana(bool bLaunchByCortana)
        {
            this._bHDDLaunchByCortana = bLaunchByCortana;
            return;
        }

        public bool getBatteryLaunchByCortana()
        {
            return this._bBatteryLaunchByCortana;
        }
        public void setBatteryLaunchByCortana(bool bLaunchByCortana)
        {
            this._bBatteryLaunchByCortana = bLaunchByCortana;
            return;
        }

        public bool getMemoryLaunchByCortana()
        {
            return this._bMemoryLaunchByCortana;
        }
        public void setMemoryLaunchByCortana(bool bLaunchByCortana)
        {
            this._bMemoryLaunchByCortana = bLaunchByCortana;
            return;
        }


        /// <summary>
        /// Double-checked lazy creation: the outer null test skips the lock once an instance
        /// exists, and the inner test stops two threads that both saw null from creating two
        /// instances.
        /// </summary>
        public static DiagnosticManager Instance
        {
            get
            {
                if (_pDiagnosticManager == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pDiagnosticManager == null)
                        {
                            _pDiagnosticManager = new DiagnosticManager();
                        }
                    }
                }
                return _pDiagnosticManager;
            }
        }

        /// <summary>
        /// Calling the constructor directly also takes over the singleton slot, so the newest
        /// instance is what Instance returns afterwards. LoadResource runs while the lock is held.
        /// </summary>
        public DiagnosticManager()
        {
            lock (_pInstanceLock)
            {
                _pDiagnosticManager = this;
                LoadResource();
            }
        }

        /// <summary>
        /// Asks the host to restore its own UI; it only logs when no plugin user has been attached.
        /// </summary>
        public void BackToMain()
        {
            if (_pPluginUser == null)
            {
                LogDebug.Log.e(_strName + ": [BackToMain] _pPluginUser = null!");
                return;
            }

            _pPluginUser.RestoreUI();
        }

        /// <summary>
        /// The first call creates the page and sets the HDD and battery launch flags. If GetUITiles
        /// already created the page, those flags are left unchanged. Every call asks the page to
        /// load its HDD, battery and network information again.
        /// </summary>
        public override Object GetUIComponent(string parameter = "")
        {
            if (_pDiagnosticCg == null)
            {
                _pDiagnosticCg = new DiagnosticCg(this);
                _bHDDLaunchByCortana = true;
                _bBatteryLaunchByCortana = true;
            }

            ((ACCUIElements.PageControl)_pDiagnosticCg).GetUIComponent(); //power save ,GetUIComponent() to load HDD,Battert,Network information
            return _pDiagnosticCg;
        }

        /// <summary>
        /// Returns the first tile, or null while the tile list is still empty, whatever size is
        /// asked for.
        /// </summary>
        public override Object GetUITile(TileSize tileSize)
        {
            object obj = null;
            if (_lTileList.Count > 0)
            {
                obj = _lTileList[0];
            }

            return obj;
        }

        public override List<Object> GetUITiles(TileSize tileSize = TileSize.Defaule)
        {
            // Setup runs only on the first call; later calls just return the tile list. The list
            // stays empty until the first Diagnostic_InitComplete.
            if (_isFirst)
            {
                _isFirst = false;
                // The Elapsed handler is attached here only, so the network timer does nothing if
                // this block never runs.
                _pNetworkCheckTimer.Elapsed += NetworkCheckTimer_Elapsed;
                try
                {
                    if (_pDiagnosticCg == null)
                    {
                        _pDiagnosticCg = new DiagnosticCg(this);
                    }

                    if (_pDiagnosticController == null)
                    {
                        // The four handlers are attached before any controller work starts, so
                        // events raised during the staged start-up are not missed. Release removes
                        // the same four.
                        _pDiagnosticController = new DiagnosticController();
                        _pDiagnosticController.ErrorEvent += DiagErrorHandler;
                        _pDiagnosticController.TestProgressEvent += DiagTestProgressHandler;
                        _pDiagnosticController.TestAllDoneEvent += DiagTestAllDoneHandler;
                        _pDiagnosticController.DeviceInfoUpdateEvent += DeviceInfoUpdate;

                        _count = 0;
                        LogDebug.Log.i("[Checkup] GetUITiles() TimerCallback(CallbackMethod)");
                        // Constructed with only a callback, so it does not fire until
                        // DiagnosticCgInitialFinish calls Change.
                        _specialInitial = new System.Threading.Timer(CallbackMethod);
                        // If either launch flag is false, the staged start-up waits for an outside
                        // call to DiagnosticCgInitialFinish.
                        if (_bHDDLaunchByCortana && _bBatteryLaunchByCortana)
                        {
                            DiagnosticCgInitialFinish();
                        }
                    }

                    // The starting availability is read before the change event is subscribed, so
                    // the first real change has a baseline to compare against in
                    // NetworkCheckTimer_Elapsed.
                    _bNetworkAvailable = NetWorkStatus.IsNetworkAvailable(0, false);
                    NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e("[Checkup GetUITiles] " + ex.ToString());
                }
            }

            return _lTileList;
        }

        /// <summary>
        /// Arms the staged timer: first tick after 500 ms, then one tick every 1000 ms until
        /// CallbackMethod disposes it on tick 3.
        /// </summary>
        public void DiagnosticCgInitialFinish()
        {
            _specialInitial.Change(500, 1000);
        }
        /// <summary>
        /// Each tick hands one start-up step to the thread pool, so the steps start in order
        /// roughly one second apart but may overlap while running. Tick 1 sets up the simple
        /// control, tick 2 builds the disk and battery lists, tick 3 sets up the device diagnoser
        /// and stops the timer. Ticks after 3 do nothing but count.
        /// </summary>
        private void CallbackMethod(object State)
        {
            try
            {
                _count++;
                LogDebug.Log.i("[Checkup] CallbackMethod _count=" + _count);

                // After Release sets the controller to null, any remaining tick only logs and
                // returns.
                if (_pDiagnosticController == null)
                {
                    LogDebug.Log.i("[Checkup] CallbackMethod _pDiagnosticController=null");
                    return;
                }
                if (_count == 1)
                {
                    ThreadPool.QueueUserWorkItem(
                        stateInfo =>
                        {
                            _pDiagnosticController.Initial_pADSPlgSimpleCtl();
                        });
                }
                else if (_count == 3)
                {
                    // Sleeps on the timer thread before queuing, adding a further 250 ms gap after
                    // the device-list step from tick 2.
                    Thread.Sleep(250);
                    ThreadPool.QueueUserWorkItem(
                        stateInfo =>
                        {
                            _pDiagnosticController.Initial_pDeviceDiagnoser();
                        });
                    _specialInitial.Dispose();
                }
                else if (_count == 2)
                {
                    ThreadPool.QueueUserWorkItem(
                        stateInfo =>
                        {
                            ThreadGetDeviceType();
                        });
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[checkup] CallbackMethod ex=" + ex.ToString());
            }

        }

        /// <summary>
        /// Starts a one-shot 1000 ms timer (AutoReset is false, so it fires once) whose handler
        /// does nothing.
        /// </summary>
        private void Initial_pDiagnosticControllerPlugin()
        {
            System.Timers.Timer t = new System.Timers.Timer();
            t.Interval = 1000;
            t.Elapsed += new ElapsedEventHandler(T_Elapsed);
            t.AutoReset = false;
            t.Start();
        }

        private void T_Elapsed(object sender, ElapsedEventArgs e)
        {         

        }

        /// <summary>
        /// Kills at most one process named RAM_TEST, the first one returned, before anything else.
        /// If the controller was never created, the method stops after that step, with no timers
        /// stopped and no events removed.
        /// </summary>
        public override void Release()
        {
            try
            {
                // Close the RAM_TEST process
                Process[] pHardwareDiagnostic = Process.GetProcessesByName("RAM_TEST");
                if (0 != pHardwareDiagnostic.Length)
                {
                    Process pHDD = pHardwareDiagnostic[0];
                    pHDD.Kill();
                }

                LogDebug.Log.i("[Checkup] DiagnosticManager Release Starts");
                if (_pDiagnosticController == null) return;

                // Stopping under the timer's lock keeps a concurrent TriggerNetworkCheck from
                // restarting it halfway through. Setting the controller to null below makes any
                // timer tick already running return at its null checks.
                lock (_pNetworkCheckTimer)
                {
                    _pNetworkCheckTimer.Stop();
                }

                LogDebug.Log.i("[Checkup] _specialInitial Release");
                _specialInitial.Dispose();

                // The page is released only outside S mode, matching DiagErrorHandler, which only
                // builds the HDD and memory tiles outside S mode.
                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())  // S Mode
                {
                    _pDiagnosticCg.Release();
                }

                _pDiagnosticController.ErrorEvent -= DiagErrorHandler;
                _pDiagnosticController.TestProgressEvent -= DiagTestProgressHandler;
                _pDiagnosticController.TestAllDoneEvent -= DiagTestAllDoneHandler;
                _pDiagnosticController.DeviceInfoUpdateEvent -= DeviceInfoUpdate;

                _pDiagnosticController.Release();
                _pDiagnosticController = null;

                NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;

                LogDebug.Log.i("[Checkup] DiagnosticManager Release Ends");
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[Checkup] DiagnosticManager Release ex=" + ex.ToString());
            }
        }

        public override string GetName()
        {
            return _strName;
        }

        public override PluginType GetPluginType()
        {
            return PluginType.CheckUp;
        }

        /// <summary>
        /// Returns the cached list for the type; null before the lists are built, and null for any
        /// other DeviceType value.
        /// </summary>
        public List<MultiDevicesTests> GetSpecificDeviceInfo(DeviceType deviceType)
        {
            List<MultiDevicesTests> lMulitiTestList = null;
            switch (deviceType)
            {
                case DeviceType.HardDisk:
                    lMulitiTestList = _lHDDList;
                    break;
                case DeviceType.Network:
                    lMulitiTestList = _lNetworkList;
                    break;
                case DeviceType.BatteryManager:
                    lMulitiTestList = _lBatteryList;
                    break;
                case DeviceType.RAM:
                    lMulitiTestList = _lMemoryList;
                    break;
            }

            return lMulitiTestList;
        }

        /// <summary>
        /// Null or empty input returns true without doing anything. Otherwise progress is cleared,
        /// the type of the first entry decides which running list is remembered, and each entry
        /// gets its default test items. A battery entry starts the local battery test and returns
        /// at once, so the controller never sees the list. The return value is true on every path.
        /// </summary>
        public bool StartTest(List<MultiDevicesTests> testList, bool runPing = true)
        {
            if (testList == null || testList.Count == 0)
            {
                LogDebug.Log.d(LogPrefix + "StartTest: the input test list is null or empty, just return!");
                return true;
            }

            ClearPreviousTestResult(ref testList);

            // Only the first entry's type is checked here. A mixed list would be remembered under
            // that type alone, while the loop below still handles each entry by its own type.
            string strDeviceType = testList.First().m_strDeviceType;
            if (strDeviceType.Equals(HDD_TYPE))
            {
                _lHddTestList = testList;
                HDDTesting = true;
            }
            else if (strDeviceType.Equals(BATTERY_TYPE))
            {
                _lBatteryTestList = testList;
            }
            else if (strDeviceType.Equals(LAN_TYPE) || strDeviceType.Equals(WIFI_TYPE) || strDeviceType.Equals(MOBILE_BROADBAND_TYPE))
            {
                _lNetworkTestList = testList;
            }

            bool bNetworkResetResultDone = false;
            for (int i = 0; i < testList.Count; i++)
            {
                MultiDevicesTests mdt = testList[i];
                if (mdt.m_strDeviceType.Equals(HDD_TYPE))
                {
                    FillHDDTestItems(ref mdt);
                }
                else if (mdt.m_strDeviceType.Equals(BATTERY_TYPE))
                {
                    RunBatteryTest(mdt);
                    return true;
                }
                else if (mdt.m_strDeviceType.Equals(LAN_TYPE) || mdt.m_strDeviceType.Equals(MOBILE_BROADBAND_TYPE) || mdt.m_strDeviceType.Equals(WIFI_TYPE))
                {
                    // The detail bitmask is reset to 0xFFF once per call, before the first network
                    // entry, and each network entry then clears its own nibble in
                    // FillNetworkTestItems. Example: LAN plus WiFi leaves 0xFFF - 0x0F - 0xF0 =
                    // 0xF00.
                    if (!bNetworkResetResultDone)
                    {
                        _iNetworkDetailResult = 0xFFF;
                        bNetworkResetResultDone = true;
                    }

                    FillNetworkTestItems(ref mdt, runPing);
                }
            }


            // Hands the prepared list, with its selected items, to the controller; results come
            // back through DiagTestProgressHandler.
            _pDiagnosticController.StartTest(testList);
            return true;
        }

        /// <summary>
        /// Battery runs are cancelled by a flag the worker checks after each 500 ms step and once
        /// more before judging. Every other type is stopped through the controller. The list must
        /// hold at least one entry, since First() throws on an empty list.
        /// </summary>
        public void StopTest(List<MultiDevicesTests> testList)
        {
            string strDeviceType = testList.First().m_strDeviceType;
            if (strDeviceType.Equals(BATTERY_TYPE))
            {
                _bCancelBatteryTest = true;
            }
            else
            {
                if (strDeviceType.Equals(HDD_TYPE))
                {
                    HDDTesting = false;
                }

                if (strDeviceType.Equals(Memory_TYPE))
                {
                    MemoryTesting = false;
                }
                _pDiagnosticController.StopTest(testList);
            }
        }

        /// <summary>
        /// Returns as soon as it meets an HDD or battery entry. For network entries each adapter's
        /// result is still computed, and this also fills in detail bits; finalResult is overwritten
        /// until some entry has produced Pass, and later entries then leave it alone. When the last
        /// known availability is false, a network entry yields Warning whatever its own result was.
        /// An empty list gives None.
        /// </summary>
        public TestResult GetFinalTestResult(List<MultiDevicesTests> testList)
        {
            TestResult finalResult = TestResult.None;
            foreach (MultiDevicesTests mdt in testList)
            {
                if (mdt.m_strDeviceType == HDD_TYPE)
                {
                    HDDTesting = false;
                    return HDDTestResult(mdt);
                }
                else if (mdt.m_strDeviceType == LAN_TYPE || mdt.m_strDeviceType == WIFI_TYPE || mdt.m_strDeviceType == MOBILE_BROADBAND_TYPE)
                {
                    TestResult singleResult = NetworkTestResult(mdt);
                    if (finalResult != TestResult.Pass)
                    {
                        finalResult = _bNetworkAvailable ? singleResult : TestResult.Warning;
                    }
                }
                else if (mdt.m_strDeviceType == BATTERY_TYPE)
                {
                    return _enBatteryTestResult;//async method, could only get the result through calling back
                }
            }

            return finalResult;
        }

        public TestResult GetRecordResult(string deviceType)
        {
            return GetRecordResult(deviceType, string.Empty);
        }

        /// <summary>
        /// serialNumber must not be null, since Trim is called on it. For hard disks the key is
        /// "HardDisk_&lt;serial&gt;", or plain "HardDisk" when the serial is empty. A "NULL" record
        /// sends a GetHDDModelname request over the pipe and retries with "HardDisk_&lt;model
        /// name&gt;". The outcome is also stored in _dictHDDResult. Other types are answered from
        /// the lazily loaded properties, and unknown types give None.
        /// </summary>
        public TestResult GetRecordResult(string deviceType, string serialNumber)
        {
            serialNumber = serialNumber.Trim();

            if (deviceType.Equals(HDD_TYPE))
            {
                TestResult _enHDDResult = TestResult.None;

                string HDD_Key = HDD_TYPE;
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    HDD_Key = HDD_TYPE + "_" + serialNumber;
                }
                string resultStr;
                lock (_pReadWriteIni)
                {
                    resultStr = _pReadWriteIni.Get_Harddisk_status_ini(RecordSection, RecordResultPrefix + HDD_Key, ReadWriteIni.IniLocation._LOCAL);
                }
                LogDebug.Log.e("Get_Harddisk_status_ini:" + serialNumber);
                LogDebug.Log.e("Get_Harddisk_status_ini result:" + resultStr.ToString());

                // The INI reader returns "Unknown" or "NULL" in place of a value. Both end as
                // TestResult.None, since RecordResult2TestResult has no case for "NULL".
                if (resultStr == "Unknown")
                {
                    _enHDDResult = RecordResult2TestResult("NULL");
                    _dictHDDResult[serialNumber] = _enHDDResult;
                }
                else if (resultStr == "NULL")
                {
                    // Pipe failures are swallowed, so the lookup continues with the local
                    // model-name key whether or not the request was delivered.
                    TransferData data = new TransferData();
                    ((List<object>)data.argList).Add(serialNumber);
                    data.Command = Commands.GetHDDModelname;
                    PipeClient client = new PipeClient();
                    try
                    {
                        client.SendMsg(PipeDef._ACCPipeName, data, 10000);
                    }
                    catch (Exception) { }

                    // An empty model name from Get_HardDisk_Modelname gives the key "HardDisk_",
                    // which is then looked up like any other.
                    string index = Get_HardDisk_Modelname(serialNumber);
                    String HDD_Key2 = deviceType + "_" + index;
                    lock (_pReadWriteIni)
                    {
                        resultStr = _pReadWriteIni.Get_Harddisk_status_ini(RecordSection, RecordResultPrefix + HDD_Key2, ReadWriteIni.IniLocation._LOCAL);
                    }

                    LogDebug.Log.e("Get_Harddisk_status_ini:" + index);
                    LogDebug.Log.e("Get_Harddisk_status_ini:" + resultStr.ToString());

                    // The second read is converted once here and again in the branches below. The
                    // branches decide the stored value, and in the "NULL" branch the value from
                    // this line stays in place.
                    _enHDDResult = RecordResult2TestResult(resultStr);
                    _dictHDDResult[serialNumber] = _enHDDResult;

                    if (resultStr == "Unknown")
                    {
                        _enHDDResult = RecordResult2TestResult("NULL");
                        _dictHDDResult[serialNumber] = _enHDDResult;
                    }
                    else if (resultStr == "NULL")
                    {
                        // The model-name record is missing too, so a second pipe request is sent,
                        // this time carrying the model name. The result stays as converted above,
                        // which is None for "NULL".
                        TransferData data1 = new TransferData();

                        ((List<object>)data1.argList).Add(index);
                        data1.Command = Commands.GetHDDModelname;
                        PipeClient client1 = new PipeClient();
                        try
                        {
                            client1.SendMsg(PipeDef._ACCPipeName, data1, 10000);
                        }
                        catch (Exception) { }

                    }
                    else
                    {
                        _enHDDResult = RecordResult2TestResult(resultStr);
                        _dictHDDResult[serialNumber] = _enHDDResult;
                    }

                }
                else
                {
                    _enHDDResult = RecordResult2TestResult(resultStr);
                    _dictHDDResult[serialNumber] = _enHDDResult;
                }


                return _enHDDResult;
            }
            else if (deviceType.Equals(Memory_TYPE))
            {
                return m_enMemoryResult;
            }
            else if (deviceType.Equals(BATTERY_TYPE))
            {
                return m_enBatteryResult;
            }
            else if (deviceType.Equals(NETWORK_TYPE))
            {
                return m_enNetworkResult;
            }
            else if (deviceType.Equals(Calibration_TYPE))
            {
                return m_enCalibrationResult;
            }

            return TestResult.None;
        }
        /// <summary>
        /// Finds the model name of the first _WMIList entry whose serial matches exactly, comparing
        /// case and spacing. With no match the index stays -1 and the indexer throws. That
        /// exception, and one from a null list, is logged and an empty string is returned.
        /// </summary>
        private string Get_HardDisk_Modelname(string serialNumber)
        {
            string index = string.Empty;
            try
            {
                /////////////////////////////////////////////////////////
                //Check the harddisk by wmi
                int tmp_index = -1;
                for (int index1 = 0; index1 < _WMIList.Count; index1++)
                {
                    if (_WMIList[index1].HardDriveSN.Equals(serialNumber))
                    {
                        tmp_index = index1;

                        break;
                    }
                }
                index = _WMIList[tmp_index].HardModelName;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[Checkup] HardwareID Error" + ex.ToString());
                return index;
            }
            return index;

        }
        public DateTime GetRecordTime(string deviceType)
        {
            return GetRecordTime(deviceType, string.Empty);
        }

        /// <summary>
        /// Follows the same key and model-name fallback as GetRecordResult. "Unknown" at either
        /// read is turned into "NULL", which ends as DateTime.MinValue. A string that TryParse
        /// rejects is parsed again with en-US rules and treated as local time. If that parse also
        /// fails, the exception reaches the caller.
        /// </summary>
        public DateTime GetRecordTime(string deviceType, string serialNumber)
        {
            serialNumber = serialNumber.Trim();

            if (deviceType.Equals(HDD_TYPE))
            {
                DateTime _dtHDDTestTime = DateTime.MinValue;
                string HDD_Key = HDD_TYPE;
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    HDD_Key = HDD_Key + "_" + serialNumber;
                }

                string timeStr;
                lock (_pReadWriteIni)
                {
                    timeStr = _pReadWriteIni.Get_Harddisk_status_ini(RecordSection, RecordTimePrefix + HDD_Key, ReadWriteIni.IniLocation._LOCAL);
                }

                LogDebug.Log.i(LogPrefix + "GetRecordResult SN : " + HDD_Key + " result: " + timeStr);

                if (timeStr == "NULL")
                {
                    // This request goes out before the fallback read, with the trimmed serial as
                    // its only argument.
                    TransferData data = new TransferData();

                    ((List<object>)data.argList).Add(serialNumber);
                    data.Command = Commands.GetHDDModelname;

                    PipeClient client = new PipeClient();

                    try
                    {
                        client.SendMsg(PipeDef._ACCPipeName, data, 10000);
                    }
                    catch (Exception) { }
                    LogDebug.Log.e("Get_Harddisk_status_ini Time SN:" + serialNumber);
                    LogDebug.Log.e("Get_Harddisk_status_ini Time time result:" + timeStr.ToString());

                    //find harddisk model name

                    string index = Get_HardDisk_Modelname(serialNumber);
                    string HDD_Key2 = deviceType + "_" + index;

                    LogDebug.Log.i("Get Modelname:" + HDD_Key2);

                    lock (_pReadWriteIni)
                    {
                        timeStr = _pReadWriteIni.Get_Harddisk_status_ini(RecordSection, RecordTimePrefix + HDD_Key2, ReadWriteIni.IniLocation._LOCAL);
                    }
                    LogDebug.Log.i("Get Modelname Time result:" + timeStr);

                    if (timeStr == "Unknown")
                    {
                        timeStr = "NULL";
                    }
                    else if (timeStr == "NULL")
                    {
                        TransferData data1 = new TransferData();

                        ((List<object>)data1.argList).Add(index);
                        data1.Command = Commands.GetHDDModelname;

                        PipeClient client1 = new PipeClient();

                        try
                        {
                            client1.SendMsg(PipeDef._ACCPipeName, data1, 10000);
                        }
                        catch (Exception) { }
                    }

                }
                else if (timeStr == "Unknown")
                {
                    timeStr = "NULL";
                }

                // A value that TryParse accepts is used as parsed, without the ToLocalTime step of
                // the en-US fallback.
                if (!DateTime.TryParse(timeStr, out _dtHDDTestTime))
                {
                    LogDebug.Log.e(LogPrefix + "GetRecordTime: fail to parse: " + timeStr);

                    if (timeStr == "NULL")
                    {
                        _dtHDDTestTime = DateTime.MinValue;
                    }
                    else
                    {
                        CultureInfo provider = new CultureInfo("en-US", true);
                        _dtHDDTestTime = DateTime.Parse(timeStr, provider, DateTimeStyles.AssumeLocal);
                        _dtHDDTestTime = _dtHDDTestTime.ToLocalTime();
                    }
                }

                // The outcome is cached per serial even when it is MinValue, so _dictHDDTestTime
                // always holds the last answer given.
                _dictHDDTestTime[serialNumber] = _dtHDDTestTime;
                LogDebug.Log.i(LogPrefix + "GetRecordTime: final result: " + _dictHDDTestTime[serialNumber]);

                return _dtHDDTestTime;
            }
            else if (deviceType.Equals(BATTERY_TYPE))
            {
                return m_dtBatteryTestTime;
            }
            else if (deviceType.Equals(NETWORK_TYPE))
            {
                return m_dtNetworkTestTime;
            }
            else if (deviceType.Equals(Calibration_TYPE))
            {
                return m_dtCalibrationTestTime;
            }
            else if (deviceType.Equals(Memory_TYPE))
            {
                return m_dtMemoryTestTime;
            }

            return DateTime.MinValue;
        }

        public void RecordTestResult(string deviceType, TestResult result, DateTime time)
        {
            RecordTestResult(deviceType, string.Empty, result, time);
        }

        /// <summary>
        /// Testing and Cancelled are never stored, so the previous record stays in place. The
        /// in-memory cache takes the given time, but the file records DateTime.Now in the current
        /// culture's format. Example: "HardDisk" with serial " ABC " writes "Result_HardDisk_ABC"
        /// and "Time_HardDisk_ABC" under "PC_Checkup".
        /// </summary>
        public void RecordTestResult(string deviceType, string serialNumber, TestResult result, DateTime time)
        {
            //Skip to record test result 
            if (result == TestResult.Testing || result == TestResult.Cancelled)
            {
                LogDebug.Log.d(LogPrefix + "RecordTestResult: result = " + result.ToString() + ", skip to record it.");
                return;
            }

            // Trimming happens after the skip check and before both the cache key and the INI key
            // are built, so readers must trim the same way.
            serialNumber = serialNumber.Trim();
            if (deviceType.Equals(HDD_TYPE))
            {
                _dictHDDResult[serialNumber] = result;
                _dictHDDTestTime[serialNumber] = time;
            }
            else if (deviceType.Equals(BATTERY_TYPE))
            {
                _enBatteryResult = result;
                _dtBatteryTestTime = time;
            }
            else if (deviceType.Equals(NETWORK_TYPE))
            {
                _enNetworkResult = result;
                _dtNetworkTestTime = time;
            }
            else if (deviceType.Equals(Calibration_TYPE))
            {
                _enCalibrationResult = result;
                _dtCalibrationTestTime = time;
            }
            else if (deviceType.Equals(Memory_TYPE))
            {
                _enMemoryResult = result;
                _dtMemoryTestTime = time;
            }

            string modifyDeviceType;
            lock (_pReadWriteIni)
            {
                modifyDeviceType = deviceType;
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    modifyDeviceType = modifyDeviceType + "_" + serialNumber;
                }

                // The enum name is written, and RecordResult2TestResult reads the same names back.
                _pReadWriteIni.WriteIni(RecordSection, RecordResultPrefix + modifyDeviceType, result.ToString(), ReadWriteIni.IniLocation._LOCAL);
                _pReadWriteIni.WriteIni(RecordSection, RecordTimePrefix + modifyDeviceType, DateTime.Now.ToString(), ReadWriteIni.IniLocation._LOCAL);
            }
        }
        #endregion

        #region Private method
        /// <summary>
        /// Picks a style dictionary by model type, brand and DPI. Brand spaces are removed before
        /// the name is built. The language dictionary is set to null at the end, so
        /// m_pLanguageResource returns null.
        /// </summary>
        private void LoadResource()
        {
            int iCurrentDPI = 96;
            string strBrand = "Alririo";
            // Consumer models load styles from the "ACC/" subfolder and always use the Alririo
            // brand file.
            string strModelType = CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC/" : "";

            iCurrentDPI = CheckEnvironment.Instance.CheckDPI();
            strBrand = CheckEnvironment.Instance.CheckBrand().Replace(" ", string.Empty);

            if (strModelType == "ACC/")
            {
                strBrand = "Alririo";
            }

            //Check current Brand and DPI 
            try
            {
                // Example: brand "Alririo", DPI 120 and a non-consumer model give
                // ".../Styles/AlririoStyle_120.xaml". A missing file throws when Source is set,
                // and the 96 DPI default is loaded instead.
                _pBrandResource.Source = new System.Uri("pack://application:,,,/ACCDiagnosticPlg;component/Resource/Styles/" + strModelType + strBrand + "Style_" + iCurrentDPI + ".xaml");
            }
            catch (Exception ex)
            {
                _pBrandResource.Source = new System.Uri("pack://application:,,,/ACCDiagnosticPlg;component/Resource/Styles/AlririoStyle_96.xaml");
                LogDebug.Log.e(LogPrefix + "[LoadResource] Exception when Load Style:" + strBrand + "Style_" + iCurrentDPI + ".xaml", ex);
            }

            _pLanguageResource = null;
        }

        /// <summary>
        /// Builds the disk list from _WMIList, which must be filled before tick 2 of
        /// CallbackMethod. If it is not, the exception is logged and no list is built. USB drives
        /// are skipped whatever their case. All other disks go into one DeviceTests as serial,
        /// model name and size triples. The method ends by raising Diagnostic_BasicDeviceInfo.
        /// </summary>
        private void ThreadGetDeviceType()
        {
            try
            {

                /////////////////////////////////////////////////////////
                //Check the harddisk by wmi
                List<DiagDeviceInfo> DeviceInfo = new List<DiagDeviceInfo>();
                // Any drive type other than "USB" is included, regardless of case. Each disk adds
                // three entries to one shared info list, so the HDD list always has exactly one
                // MultiDevicesTests, even when no disk qualifies.
                for (int index = 0; index < _WMIList.Count; index++)
                {
                    if (true != _WMIList[index].HardDriveType.Equals("USB", StringComparison.OrdinalIgnoreCase))
                    {
                        DeviceInfo.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.SerialNumber, _WMIList[index].HardDriveSN));
                        DeviceInfo.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.ModelName, _WMIList[index].HardDeviceName));
                        DeviceInfo.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.Capacity, _WMIList[index].HardDriveSize));
                    }
                }

                List<DeviceTests> DeviceTests = new List<DeviceTests>();
                DeviceTests.Add(new DeviceTests(DeviceInfo));

                List<MultiDevicesTests> lMulitiTestList = new List<MultiDevicesTests>();
                lMulitiTestList.Add(new MultiDevicesTests(DeviceTests, "HardDisk", false));
                _lHDDList = lMulitiTestList;

                List<string> DeviceName = new List<string>();
                // Each battery name becomes one ModelName entry in a single DeviceTests, so
                // several batteries share one entry just as the disks do.
                HardwareDeviceManager.GetDeviceBattery(ref DeviceName);
                List<DiagDeviceInfo> BatteryDeviceInfo = new List<DiagDeviceInfo>();
                for (int index = 0; index < DeviceName.Count; index++)
                {
                    BatteryDeviceInfo.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.ModelName, DeviceName[index]));
                }
                List<DeviceTests> lstBattery = new List<DeviceTests>();
                lstBattery.Add(new DeviceTests(BatteryDeviceInfo));
                List<MultiDevicesTests> batteryList = new List<MultiDevicesTests>();
                batteryList.Add(new MultiDevicesTests(lstBattery, BATTERY_TYPE, false));
                _lBatteryList = batteryList;
                //End Check the harddisk by wmi.
                if (ErrorEvent != null)
                {
                    ErrorEvent.Invoke(this, new ErrorEventArgs(ErrorType.Diagnostic_BasicDeviceInfo));
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(LogPrefix + "ThreadGetDeviceType: Exception => " + ex.ToString());
            }
        }

        /// <summary>
        /// Always asks the controller, which must already exist; GetSpecificTestItems builds on
        /// this.
        /// </summary>
        private List<MultiDevicesTests> GetAllTestItems()
        {
            return _pDiagnosticController.GetAllTestItems();
        }

        /// <summary>
        /// Filters the controller's full list into a new list. HardDisk, BatteryManager and RAM
        /// keep entries whose type string matches, and Network keeps the three adapter types. Any
        /// other DeviceType value keeps every entry.
        /// </summary>
        private List<MultiDevicesTests> GetSpecificTestItems(DeviceType deviceType)
        {
            List<MultiDevicesTests> mulitiTestList = GetAllTestItems();
            List<MultiDevicesTests> outputList = new List<MultiDevicesTests>();
            foreach (MultiDevicesTests mdt in mulitiTestList)
            {
                switch (deviceType)
                {
                    case DeviceType.HardDisk:
                        if (!mdt.m_strDeviceType.Equals(HDD_TYPE))
                        {
                            continue;
                        }
                        break;
                    case DeviceType.BatteryManager:
                        if (!mdt.m_strDeviceType.Equals(BATTERY_TYPE))
                        {
                            continue;
                        }
                        break;
                    case DeviceType.Network:
                        if (!mdt.m_strDeviceType.Equals(LAN_TYPE) &&
                            !mdt.m_strDeviceType.Equals(MOBILE_BROADBAND_TYPE) &&
                            !mdt.m_strDeviceType.Equals(WIFI_TYPE))
                        {
                            continue;
                        }
                        break;
                    case DeviceType.RAM:
                        if (!mdt.m_strDeviceType.Equals(Memory_TYPE))
                        {
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                outputList.Add(mdt);
            }

            return outputList;
        }

        /// <summary>
        /// Clears the progress of every entry before a new run, so the totals in
        /// DiagTestProgressHandler start from zero.
        /// </summary>
        private void ClearPreviousTestResult(ref List<MultiDevicesTests> testList)
        {
            foreach (MultiDevicesTests mdt in testList)
            {
                mdt.ClearProgress();
            }
        }

        /// <summary>
        /// Selects default items per disk. A disk counts as USB only if its ProviderName value is
        /// exactly "USB", and the scan stops at the first ProviderName entry. SMART status,
        /// self-test and wear-level items are selected only for supported, non-USB disks. The
        /// self-test also gets value 0 in its first custom setting. Random seek is selected when
        /// supported unless a self-test earlier in the same disk's item list was selected, so item
        /// order matters.
        /// </summary>
        private void FillHDDTestItems(ref MultiDevicesTests input)
        {
            bool _bIsHDDUSB;
            bool bRandomSeekTestGet;

            foreach (DeviceTests dt in input.m_lDeviceList)
            {
                _bIsHDDUSB = false;
                foreach (var item in dt.m_lDeviceInfo)
                {
                    if (item.m_key == DiagDeviceInfo.Key.ProviderName)
                    {
                        if (!item.m_value.Equals("USB"))
                        {
                            break;
                        }
                        else
                        {
                            _bIsHDDUSB = true;
                            break;
                        }
                    }
                }

                // Reset for each disk, so one disk's self-test does not suppress random seek on
                // the next disk.
                bRandomSeekTestGet = false;
                foreach (TestItem item in dt.m_lTestItemList)
                {
                    switch (item.m_strOptionName)
                    {
                        case HDD_SMART_STATUS_TEST:
                            if (item.m_bIsSupport && !_bIsHDDUSB)
                            {
                                item.m_bSelectStatus = true;
                            }
                            break;
                        case HDD_SMART_SELF_TEST:
                            if (item.m_bIsSupport && !_bIsHDDUSB)
                            {
                                item.m_bSelectStatus = true;
                                item.CustomizeSettingList[0].SetParameterValue(0);
                                bRandomSeekTestGet = true;
                            }
                            break;
                        case HDD_RANDOM_SEEK_TEST:
                            if (item.m_bIsSupport && !bRandomSeekTestGet)
                            {
                                item.m_bSelectStatus = true;
                            }
                            break;
                        case HDD_SMART_WEAR_LEVEL_TEST:
                            if (item.m_bIsSupport && !_bIsHDDUSB)
                            {
                                item.m_bSelectStatus = true;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Connectivity and IP checks are selected when supported; ping is selected only when
        /// runPing is true, so NetworkChangedHandler skips ping while disconnected. The entry's
        /// nibble is then cleared from the detail bitmask. Example: WiFi takes 0xFFF to 0xF0F.
        /// </summary>
        private void FillNetworkTestItems(ref MultiDevicesTests input, bool runPing = true)
        {
            foreach (DeviceTests dt in input.m_lDeviceList)
            {
                foreach (TestItem item in dt.m_lTestItemList)
                {
                    switch (item.m_strOptionName)
                    {
                        case NETWORK_CONNECTIVITY_CHECK:
                        case NETWORK_IPADDRESS_CHECK:
                            if (item.m_bIsSupport)
                            {
                                item.m_bSelectStatus = true;
                            }
                            break;
                        case NETWORK_PING_TEST:
                            if (runPing && item.m_bIsSupport)
                            {
                                item.m_bSelectStatus = true;
                            }
                            break;
                    }
                }
            }

            if (input.m_strDeviceType.Equals(LAN_TYPE))
            {
                _iNetworkDetailResult -= 0x0F;
            }
            else if (input.m_strDeviceType.Equals(WIFI_TYPE))
            {
                _iNetworkDetailResult -= 0xF0;
            }
            else if (input.m_strDeviceType.Equals(MOBILE_BROADBAND_TYPE))
            {
                _iNetworkDetailResult -= 0xF00;
            }
        }

        /// <summary>
        /// Finishes a cancelled battery run: clears the flag so the next run starts clean, stores
        /// Cancelled for GetFinalTestResult, and reports 100% with Cancelled status.
        /// </summary>
        private void DoCancelBatteryTest(MultiDevicesTests mdt)
        {
            _bCancelBatteryTest = false;
            _enBatteryTestResult = TestResult.Cancelled;
            TestProgressEvent(this, new TestProgressEventArgs(mdt.m_strDeviceType, mdt.m_lDeviceList[0].m_strDeviceTypeForMulitDevice,
                mdt.m_lDeviceList[0].m_strDeviceCaptionForUI, "All", 100, 0, string.Empty, string.Empty,
                TestProgressEventArgs.TestStatus.Cancelled, true));
        }

        /// <summary>
        /// Reports 0% at once, then runs on the thread pool. Four progress steps of 0, 33, 66 and
        /// 99 percent are marshalled to the page's dispatcher at idle priority, 500 ms apart.
        /// Cancellation is checked after each sleep. The judging step then runs on the UI thread
        /// and reads the capacities from the device info. The list must have at least one device
        /// entry, since entry 0 supplies the caption.
        /// </summary>
        private void RunBatteryTest(MultiDevicesTests mdt)
        {
            if (TestProgressEvent != null)
            {
                TestProgressEvent(this, new TestProgressEventArgs(
                    mdt.m_strDeviceType, mdt.m_lDeviceList[0].m_strDeviceTypeForMulitDevice,
                    mdt.m_lDeviceList[0].m_strDeviceCaptionForUI, "All",
                    0, 0, string.Empty, string.Empty, TestProgressEventArgs.TestStatus.Testing, true));
            }

            ThreadPool.QueueUserWorkItem(stateInfo =>
            {
                try
                {
                    // Due to can't get battery output quickly, wait 2 sec to get output.
                    for (int i = 0; i <= 3; ++i)
                    {
                        _pDiagnosticCg.Dispatcher.Invoke(new Action(() =>
                        {
                            TestProgressEvent(this, new TestProgressEventArgs(
                                mdt.m_strDeviceType, mdt.m_lDeviceList[0].m_strDeviceTypeForMulitDevice,
                                mdt.m_lDeviceList[0].m_strDeviceCaptionForUI, "All", i * 33,
                                0, string.Empty, string.Empty, TestProgressEventArgs.TestStatus.Testing, true));
                        }), DispatcherPriority.ApplicationIdle);
                        Thread.Sleep(500);

                        // The flag is read without a lock; StopTest may set it from another thread
                        // at any time.
                        if (_bCancelBatteryTest)
                        {
                            DoCancelBatteryTest(mdt);
                            return;
                        }
                    }

                    _pDiagnosticCg.Dispatcher.Invoke(new Action(() =>
                    {
                        // Checked again on the UI thread, since a stop can arrive between the last
                        // sleep and this delegate running.
                        if (_bCancelBatteryTest)
                        {
                            DoCancelBatteryTest(mdt);
                            return;
                        }

                        double dDesignCapacity = 0;
                        double dFullChargedCapacity = 0;
                        int iChargeRate = 0;
                        TestProgressEventArgs.TestStatus enStatus = TestProgressEventArgs.TestStatus.Pass;

                        foreach (DeviceTests dt in mdt.m_lDeviceList)
                        {
                            foreach (DiagDeviceInfo dd in dt.m_lDeviceInfo)
                            {
                                string value = dd.m_value;
                                if (dd.m_key == DiagDeviceInfo.Key.DesignCapacity)
                                {
                                    // Only the text before the first space is converted, so a
                                    // value such as "42000 units" becomes 42000. A value with no
                                    // space makes IndexOf return -1 and Remove throw, which the
                                    // outer catch logs.
                                    dDesignCapacity = Convert.ToDouble(value.Remove(value.IndexOf(" ")));
                                }
                                else if (dd.m_key == DiagDeviceInfo.Key.MAXCapacity)
                                {
                                    dFullChargedCapacity = Convert.ToDouble(value.Remove(value.IndexOf(" ")));
                                }
                                else if (dd.m_key == DiagDeviceInfo.Key.ChargeRate)
                                {
                                    iChargeRate = Convert.ToInt32(value);
                                }
                            }
                        }

                        // Worn battery rule: full-charge capacity below half the design capacity
                        // is Failed when the charge rate is under 1000 and Warning otherwise.
                        // Example: 20000 / 50000 = 0.4 with rate 500 gives Failed; 30000 / 50000 =
                        // 0.6 gives Pass.
                        if (dFullChargedCapacity / dDesignCapacity < 0.5)
                        {
                            if (iChargeRate < 1000)
                            {
                                enStatus = TestProgressEventArgs.TestStatus.Failed;
                                _enBatteryTestResult = TestResult.Failed;
                            }
                            else
                            {
                                enStatus = TestProgressEventArgs.TestStatus.Warning;
                                _enBatteryTestResult = TestResult.Warning;
                            }
                        }
                        else
                        {
                            _enBatteryTestResult = TestResult.Pass;
                        }

                        if (TestProgressEvent != null)
                        {
                            TestProgressEvent(this, new TestProgressEventArgs(
                            mdt.m_strDeviceType, mdt.m_lDeviceList[0].m_strDeviceTypeForMulitDevice,
                            mdt.m_lDeviceList[0].m_strDeviceCaptionForUI, "All", 100, 0, string.Empty, string.Empty, enStatus, true));
                        }

                        //Because We have given the progress percentage all 100 variable, the all test will never be finished, so let us send the test end message seperately.
                        DiagTestAllDoneHandler(this, new TestAllDoneEventArgs("All test done"));
                    }), DispatcherPriority.ApplicationIdle);
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(LogPrefix + "RunBatteryTest: Exception => " + ex.ToString());
                }
            });
        }

        /// <summary>
        /// Looks only at selected items. Any None or Testing item returns Testing at once, and any
        /// Cancelled item returns Cancelled at once. Warning, Timeout and Failed items all become
        /// Failed, but the scan goes on, so a later Testing or Cancelled item still wins. bNoSelect
        /// becomes true once a selected item is seen; if none is, the result is Cancelled.
        /// </summary>
        private TestResult HDDTestResult(MultiDevicesTests input)
        {
            TestResult finalResult = TestResult.Pass;
            bool bNoSelect = false;
            foreach (DeviceTests dt in input.m_lDeviceList)
            {
                foreach (TestItem ti in dt.m_lTestItemList)
                {
                    if (ti.m_bSelectStatus)
                    {
                        bNoSelect = true;
                        if (ti.m_enTestResult == TestResult.None || ti.m_enTestResult == TestResult.Testing)
                        {
                            LogDebug.Log.e(_strName + ", HDDTestResult: some test item(" + dt.m_strDeviceCaptionForUI + ": " + ti.m_strOptionName + ") are still in testing?");
                            return TestResult.Testing;
                        }
                        else if (ti.m_enTestResult == TestResult.Cancelled)
                        {
                            return TestResult.Cancelled;
                        }
                        else if (ti.m_enTestResult == TestResult.Warning || ti.m_enTestResult == TestResult.Timeout ||
                            ti.m_enTestResult == TestResult.Failed)
                        {
                            finalResult = TestResult.Failed;
                        }
                    }
                }
            }

            return bNoSelect ? finalResult : TestResult.Cancelled;
        }

        /// <summary>
        /// Each adapter entry starts from Pass. A None or Testing item gives Testing, a Cancelled
        /// item gives Cancelled, and a failed IP or ping item gives Warning; each of these ends
        /// that entry's scan. A failed connectivity check only sets its bit and keeps Pass. The
        /// first entry that ends as Pass stops the loop; otherwise the last entry's result is
        /// returned. Example: [IP failure, all pass] returns Pass with the 0x4 bit of the first
        /// adapter set.
        /// </summary>
        private TestResult NetworkTestResult(MultiDevicesTests input)
        {
            TestResult finalResult = TestResult.None;
            foreach (DeviceTests dt in input.m_lDeviceList)
            {
                finalResult = TestResult.Pass;
                foreach (TestItem ti in dt.m_lTestItemList)
                {
                    if (ti.m_bSelectStatus)
                    {
                        if (ti.m_enTestResult == TestResult.None || ti.m_enTestResult == TestResult.Testing)
                        {
                            LogDebug.Log.e(_strName + ", NetworkTestResult: some test item(" + dt.m_strDeviceCaptionForUI + ": " + ti.m_strOptionName + ") are still in testing?");
                            finalResult = TestResult.Testing;
                            break;
                        }
                        else if (ti.m_enTestResult == TestResult.Cancelled)
                        {
                            finalResult = TestResult.Cancelled;
                            break;
                        }
                        else if (ti.m_enTestResult != TestResult.Pass)
                        {
                            // Failure bits are ORed into the nibble of the adapter's own type, so
                            // the value read through m_iNetworkDetailResult keeps adding bits
                            // until StartTest resets it.
                            if (input.m_strDeviceType.Equals(LAN_TYPE))
                            {
                                if (ti.m_strOptionName.Equals(NETWORK_CONNECTIVITY_CHECK))
                                {
                                    _iNetworkDetailResult = _iNetworkDetailResult | 0x02;
                                }
                                else if (ti.m_strOptionName.Equals(NETWORK_IPADDRESS_CHECK))
                                {
                                    _iNetworkDetailResult = _iNetworkDetailResult | 0x04;
                                    finalResult = TestResult.Warning;
                                }
                                else if (ti.m_strOptionName.Equals(NETWORK_PING_TEST))
                                {
                                    _iNetworkDetailResult = _iNetworkDetailResult | 0x08;
                                    finalResult = TestResult.Warning;
                                }
                            }
                            else if (input.m_strDeviceType.Equals(WIFI_TYPE))
                            {
                                if (ti.m_strOptionName.Equals(NETWORK_CONNECTIVITY_CHECK))
                                {
                                    _iNetworkDetailResult = _iNetworkDetailResult | 0x20;
                                }
                                else if (ti.m_strOptionName.Equals(NETWORK_IPADDRESS_CHECK))
                                {
                                    _iNetworkDetailResult = _iNetworkDetailResult | 0x40;
                                    finalResult = TestResult.Warning;
                                }
                                else if (ti.m_strOptionName.Equals(NETWORK_PING_TEST))
                                {
                                    _iNetworkDetailResult = _iNetworkDetailResult | 0x80;
                                    finalResult = TestResult.Warning;
                                }
                            }
                            else if (input.m_strDeviceType.Equals(MOBILE_BROADBAND_TYPE))
                            {
                                if (ti.m_strOptionName.Equals(NETWORK_CONNECTIVITY_CHECK))
                                {
                                    _iNetworkDetailResult = _iNetworkDetailResult | 0x200;
                                }
                                else if (ti.m_strOptionName.Equals(NETWORK_IPADDRESS_CHECK))
                                {
                                    _iNetworkDetailResult = _iNetworkDetailResult | 0x400;
                                    finalResult = TestResult.Warning;
                                }
                                else if (ti.m_strOptionName.Equals(NETWORK_PING_TEST))
                                {
                                    _iNetworkDetailResult = _iNetworkDetailResult | 0x800;
                                    finalResult = TestResult.Warning;
                                }
                            }

                            if (finalResult == TestResult.Warning)
                            {
                                break;//finalResult is warning
                            }
                        }
                    }
                }

                if (finalResult == TestResult.Pass)
                {
                    break;
                }
            }

            return finalResult;
        }

        /// <summary>
        /// Maps stored enum names back to results. "Timeout" becomes Failed and "None" becomes
        /// None; anything else, including "NULL" and "Unknown", becomes None too.
        /// </summary>
        private TestResult RecordResult2TestResult(string input)
        {
            TestResult result = TestResult.None;
            switch (input)
            {
                case "Testing":
                    result = TestResult.Testing;
                    break;
                case "Timeout":
                    result = TestResult.Failed;
                    break;
                case "Warning":
                    result = TestResult.Warning;
                    break;
                case "NotSupported":
                    result = TestResult.NotSupported;
                    break;
                case "Pass":
                    result = TestResult.Pass;
                    break;
                case "Failed":
                    result = TestResult.Failed;
                    break;
                case "Cancelled":
                    result = TestResult.Cancelled;
                    break;
                case "None":
                    result = TestResult.None;
                    break;
                default:
                    result = TestResult.None;
                    break;
            }

            return result;
        }
        /// <summary>
        /// Maps a result to display text from the application resources. HDD, memory and battery
        /// share one mapping, Pass to good and Failed or Warning to attention. For the grouped
        /// "Network" type, Warning means not connected. Other results fall back to the no-check
        /// text, and a device type outside these gets the not-connected text.
        /// </summary>
        public String TestResult2String(string _strDeviceType, TestResult result)
        {
            string displayResult = string.Empty;
            if (_strDeviceType.Equals(HDD_TYPE) || _strDeviceType.Equals(Memory_TYPE))
            {
                switch (result)
                {
                    case TestResult.Pass:
                        displayResult = (string)System.Windows.Application.Current.FindResource("SystemCheckupGood");
                        break;
                    case TestResult.Failed:
                    case TestResult.Warning:
                        displayResult = (string)System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention");
                        break;
                    default:
                        LogDebug.Log.e(LogPrefix + "TestProgress: Hard disk test result = " + result);
                        displayResult = (string)System.Windows.Application.Current.FindResource("SystemCheckupNoCheck");
                        break;
                }


            }
            else if (_strDeviceType.Equals(BATTERY_TYPE))
            {
                switch (result)
                {
                    case TestResult.Pass:
                        displayResult = (string)System.Windows.Application.Current.FindResource("SystemCheckupGood");
                        break;
                    case TestResult.Failed:
                    case TestResult.Warning:
                        displayResult = (string)System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention");
                        break;
                    default:
                        LogDebug.Log.e(LogPrefix + "TestProgress: Battery test result = " + result);
                        displayResult = (string)System.Windows.Application.Current.FindResource("SystemCheckupNoCheck");
                        break;
                }
            }
            else if (_strDeviceType.Equals(NETWORK_TYPE))
            {
                switch (result)
                {
                    case TestResult.Pass:
                        displayResult = (string)System.Windows.Application.Current.FindResource("SystemCheckupConnect");
                        break;
                    case TestResult.Failed:
                        displayResult = (string)System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention");
                        break;
                    case TestResult.Warning:
                        displayResult = (string)System.Windows.Application.Current.FindResource("SystemCheckupNoConne");
                        break;
                    default:
                        LogDebug.Log.e(LogPrefix + "TestProgress: Network test result = " + result);
                        displayResult = (string)System.Windows.Application.Current.FindResource("SystemCheckupNoCheck");
                        break;
                }
            }
            else
            {
                displayResult = (string)System.Windows.Application.Current.FindResource("SystemCheckupNoConne");
            }
            return displayResult;

        }
        /// <summary>
        /// Loads from the INI file only while the cache is None, so a record that is missing or
        /// reads as None is read again on every access.
        /// </summary>
        public TestResult m_enBatteryResult
        {
            get
            {
                if (_enBatteryResult == TestResult.None)
                {
                    string resultStr;
                    lock (_pReadWriteIni)
                    {
                        resultStr = _pReadWriteIni.GetIni(RecordSection, RecordResultPrefix + BATTERY_TYPE, ReadWriteIni.IniLocation._LOCAL);
                    }
                    _enBatteryResult = RecordResult2TestResult(resultStr);
                }
                return _enBatteryResult;
            }
        }
        public TestResult m_enCalibrationResult
        {
            get
            {
                if (_enCalibrationResult == TestResult.None)
                {
                    string resultStr;
                    lock (_pReadWriteIni)
                    {
                        resultStr = _pReadWriteIni.GetIni(RecordSection, RecordResultPrefix + Calibration_TYPE, ReadWriteIni.IniLocation._LOCAL);
                    }
                    _enCalibrationResult = RecordResult2TestResult(resultStr);
                }
                return _enCalibrationResult;
            }
        }
        /// <summary>
        /// The memory test runs in the background program, which records its result, so like
        /// m_dtMemoryTestTime this reads the file on every access.
        /// </summary>
        public TestResult m_enMemoryResult
        {
            get
            {
                {
                    string resultStr;
                    lock (_pReadWriteIni)
                    {
                        resultStr = _pReadWriteIni.GetIni(RecordSection, RecordResultPrefix + Memory_TYPE, ReadWriteIni.IniLocation._LOCAL);
                    }
                    _enMemoryResult = RecordResult2TestResult(resultStr);
                }
                return _enMemoryResult;
            }
        }
        public TestResult m_enNetworkResult
        {
            get
            {
                if (_enNetworkResult == TestResult.None)
                {
                    string resultStr;
                    lock (_pReadWriteIni)
                    {
                        resultStr = _pReadWriteIni.GetIni(RecordSection, RecordResultPrefix + NETWORK_TYPE, ReadWriteIni.IniLocation._LOCAL);
                    }
                    _enNetworkResult = RecordResult2TestResult(resultStr);
                }
                return _enNetworkResult;
            }
        }
        /// <summary>
        /// Reads the file only while the cache is MinValue. A missing record returns MinValue
        /// without caching, so it is read again next time. A string that TryParse rejects is
        /// replaced by DateTime.Now and cached. A parsed value goes through ToLocalTime, which
        /// treats an Unspecified-kind value as UTC.
        /// </summary>
        public DateTime m_dtBatteryTestTime
        {
            get
            {
                if (_dtBatteryTestTime == DateTime.MinValue)
                {
                    string timeStr;
                    lock (_pReadWriteIni)
                    {
                        timeStr = _pReadWriteIni.GetIni(RecordSection, RecordTimePrefix + BATTERY_TYPE, ReadWriteIni.IniLocation._LOCAL);
                        if (timeStr.Equals("NULL"))
                        {
                            //test time is not exist
                            return _dtBatteryTestTime;
                        }
                    }

                    if (!DateTime.TryParse(timeStr, out _dtBatteryTestTime))
                    {
                        LogDebug.Log.e(LogPrefix + "m_dtBatteryTestTime: fail to parse: " + timeStr);
                        _dtBatteryTestTime = DateTime.Now;
                    }
                    else
                    {
                        _dtBatteryTestTime = _dtBatteryTestTime.ToLocalTime();
                    }
                }

                return _dtBatteryTestTime;
            }
        }
        public DateTime m_dtCalibrationTestTime
        {
            get
            {
                if (_dtCalibrationTestTime == DateTime.MinValue)
                {
                    string timeStr;
                    lock (_pReadWriteIni)
                    {
                        timeStr = _pReadWriteIni.GetIni(RecordSection, RecordTimePrefix + Calibration_TYPE, ReadWriteIni.IniLocation._LOCAL);
                        if (timeStr.Equals("NULL"))
                        {
                            //test time is not exist
                            return _dtCalibrationTestTime;
                        }
                    }

                    if (!DateTime.TryParse(timeStr, out _dtCalibrationTestTime))
                    {
                        LogDebug.Log.e(LogPrefix + "m_dtCalibrationTestTime: fail to parse: " + timeStr);
                        _dtCalibrationTestTime = DateTime.Now;
                    }
                    else
                    {
                        _dtCalibrationTestTime = _dtCalibrationTestTime.ToLocalTime();
                    }
                }

                return _dtCalibrationTestTime;
            }
        }
        /// <summary>
        /// Reads the file on every access, like m_enMemoryResult, and overwrites the cache with the
        /// result. A string that TryParse rejects gets the same en-US fallback as GetRecordTime,
        /// and a failure there reaches the caller.
        /// </summary>
        public DateTime m_dtMemoryTestTime
        {
            get
            {
                DateTime _dtMemoryTestResult = DateTime.MinValue;
                string timeStr;
                string MEM_Key = Memory_TYPE;
                lock (_pReadWriteIni)
                {
                    timeStr = _pReadWriteIni.GetIni(RecordSection, RecordTimePrefix + MEM_Key, ReadWriteIni.IniLocation._LOCAL);
                }

                LogDebug.Log.i(LogPrefix + "GetRecordResult: " + MEM_Key + " result: " + timeStr);

                if (!DateTime.TryParse(timeStr, out _dtMemoryTestResult))
                {
                    LogDebug.Log.e(LogPrefix + "GetRecordTime: fail to parse: " + timeStr);
                    if (timeStr == "NULL")
                    {
                        _dtMemoryTestResult = DateTime.MinValue;
                    }
                    else
                    {
                        CultureInfo provider = new CultureInfo("en-US", true);
                        _dtMemoryTestResult = DateTime.Parse(timeStr, provider, DateTimeStyles.AssumeLocal);
                        _dtMemoryTestResult = _dtMemoryTestResult.ToLocalTime();
                    }
                }

                _dtMemoryTestTime = _dtMemoryTestResult;
                return _dtMemoryTestResult;
            }
        }
        public DateTime m_dtNetworkTestTime
        {
            get
            {
                if (_dtNetworkTestTime == DateTime.MinValue)
                {
                    string timeStr;
                    lock (_pReadWriteIni)
                    {
                        timeStr = _pReadWriteIni.GetIni(RecordSection, RecordTimePrefix + NETWORK_TYPE, ReadWriteIni.IniLocation._LOCAL);
                        if (timeStr.Equals("NULL"))
                        {
                            //test time is not exist
                            return _dtNetworkTestTime;
                        }
                    }

                    if (!DateTime.TryParse(timeStr, out _dtNetworkTestTime))
                    {
                        LogDebug.Log.e(LogPrefix + "m_dtNetworkTestTime: fail to parse: " + timeStr);
                        _dtNetworkTestTime = DateTime.Now;
                    }
                    else
                    {
                        _dtNetworkTestTime = _dtNetworkTestTime.ToLocalTime();
                    }
                }

                return _dtNetworkTestTime;
            }
        }
        /// <summary>
        /// Bitmask filled by StartTest and NetworkTestResult; see the layout on
        /// _iNetworkDetailResult.
        /// </summary>
        public int m_iNetworkDetailResult
        {
            get { return _iNetworkDetailResult; }
        }
        public ResourceDictionary m_pLanguageResource
        {
            get { return _pLanguageResource; }
        }
        public ResourceDictionary m_pBrandResource
        {
            get { return _pBrandResource; }
        }
        #endregion

        #region event handler
        /// <summary>
        /// On Diagnostic_InitComplete this first sleeps three seconds on the raising thread, then
        /// refreshes all four device lists from the controller. The tile list is rebuilt on the UI
        /// thread. HDD and memory tiles are added outside S mode, battery tiles whenever a list
        /// exists, and network tiles only on non-ARM systems. Listeners are told through
        /// TileUpdate, and a network test then starts. Tile order is HDD, memory, battery, network.
        /// </summary>
        private void DiagErrorHandler(Object source, ErrorEventArgs e)
        {
            if (e.m_enErrorType == ErrorType.Diagnostic_InitComplete)
            {
                Thread.Sleep(3000);
                // Cleared on this thread before the rebuild is dispatched, so GetUITiles can
                // return an empty list while the dispatcher is still working.
                _lTileList.Clear();
                _lHDDList = GetSpecificTestItems(DeviceType.HardDisk);                      //Get serial and battery information after HDD and Battert manager reload .
                _lBatteryList = GetSpecificTestItems(DeviceType.BatteryManager);
                _lNetworkList = GetSpecificTestItems(DeviceType.Network);
                _lMemoryList = GetSpecificTestItems(DeviceType.RAM);
                _pDiagnosticCg.Dispatcher.Invoke(new Action(() =>
                {
                    if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result()) // S Mode
                    {
                        if (_lHDDList != null && _lHDDList.Count > 0)
                        {
                            if (_pHDDTile == null)
                            {
                                _pHDDTile = new DiagnosticTile(this, DeviceType.HardDisk);
                            }
                            _lTileList.Add(_pHDDTile);
                        }
                        if (_lMemoryList != null && _lMemoryList.Count > 0)
                        {
                            if (_pMemoryTile == null)
                            {
                                _pMemoryTile = new DiagnosticTile(this, DeviceType.RAM);
                            }
                            _lTileList.Add(_pMemoryTile);
                        }
                    }
                    if (_lBatteryList != null && _lBatteryList.Count > 0)
                    {
                        if (_pBatteryTile == null)
                        {
                            _pBatteryTile = new DiagnosticTile(this, DeviceType.BatteryManager);
                        }
                        _lTileList.Add(_pBatteryTile);
                    }

                    if (!EnvironmentHelper._Instance.Get_IS_ARM_Result()) // ARM
                    {
                        if (_lNetworkList != null && _lNetworkList.Count > 0)
                        {
                            if (_pNetworkTile == null)
                            {
                                _pNetworkTile = new DiagnosticTile(this, DeviceType.Network);
                            }
                            _lTileList.Add(_pNetworkTile);
                        }
                    }
                    if (PluginEvent != null)
                    {
                        PluginEvent(this, new PluginEventArgs(PluginEventType.TileUpdate));
                    }

                    //Move to GetReady, check network as early as possible.
                    if (!EnvironmentHelper._Instance.Get_IS_ARM_Result()) // ARM
                    {
                        // Runs with ping enabled, the StartTest default; a null or empty network
                        // list makes StartTest return without testing.
                        StartTest(_lNetworkList);
                    }
                }));

                // SendReloadEvent is sent only on the first Diagnostic_InitComplete.
                if (!_isComplete)
                {
                    _isComplete = true;
                    SendReloadEvent(PluginType.CheckUp);
                }
            }

            // Every error, Diagnostic_InitComplete included, is passed on to listeners.
            if (ErrorEvent != null)
            {
                ErrorEvent(source, e);
            }
        }

        /// <summary>
        /// Updates the entry that the event belongs to and forwards the event with the combined
        /// percentage and function type "All". For HDD the percentages of all running entries are
        /// summed without averaging. For network, entries of other adapter types add their current
        /// total, and the sum is divided by the size of the cached network list. Example: two
        /// adapters at 100 and 50 give 75. Other device types are logged and dropped.
        /// </summary>
        private void DiagTestProgressHandler(Object source, TestProgressEventArgs e)
        {
            float totalPercentage = 0;
            if (e.m_strDeviceType == HDD_TYPE)
            {
                foreach (MultiDevicesTests mdt in _lHddTestList)
                {
                    totalPercentage += mdt.UpdateProgress(e.m_strDeviceTypeForMultiDevice, e.m_strFunctionType,
                        e.m_fPercentage, e.m_enTestStatus);
                }
            }
            else if (e.m_strDeviceType == LAN_TYPE || e.m_strDeviceType == WIFI_TYPE || e.m_strDeviceType == MOBILE_BROADBAND_TYPE)
            {
                foreach (MultiDevicesTests mdt in _lNetworkTestList)
                {
                    if (mdt.m_strDeviceType != e.m_strDeviceType)
                    {
                        totalPercentage += mdt.m_fTotalProgress;
                        continue;
                    }

                    totalPercentage += mdt.UpdateProgress(e.m_strDeviceTypeForMultiDevice, e.m_strFunctionType,
                        e.m_fPercentage, e.m_enTestStatus);
                }
                totalPercentage = totalPercentage / _lNetworkList.Count;
            }
            else
            {
                LogDebug.Log.e(_strName + ", DiagTestProgressHandler: invalid device type: " + e.m_strDeviceType);
                return;
            }

            if (TestProgressEvent != null)
            {
                e.m_fPercentage = totalPercentage;
                e.m_strFunctionType = "All";
                TestProgressEvent(source, e);
            }
        }

        private void DiagTestAllDoneHandler(object source, TestAllDoneEventArgs e)
        {

        }

        /// <summary>
        /// HDD lists are refreshed only when a change has ended, but every HDD event is passed on.
        /// Battery and memory events refresh their list and are passed on at once. Adapter events
        /// refresh the network list and are renamed to "Network". Their forwarding waits for the
        /// network timer, so a burst of changes is passed on once.
        /// </summary>
        private void DeviceInfoUpdate(object source, DeviceInfoUpdateEventArgs e)
        {
            if (e.m_DeviceType.Equals(HDD_TYPE))
            {
                if (e.m_ChangedStatus == ChangedStatus.ChangedEnd)
                {
                    _lHDDList = GetSpecificTestItems(DeviceType.HardDisk);
                }

                if (DeviceInfoUpdateEvent != null)
                {
                    DeviceInfoUpdateEvent(this, e);
                }
            }
            else if (e.m_DeviceType.Equals(BATTERY_TYPE))
            {
                _lBatteryList = GetSpecificTestItems(DeviceType.BatteryManager);
                if (DeviceInfoUpdateEvent != null)
                {
                    DeviceInfoUpdateEvent(this, e);
                }
            }
            else if (e.m_DeviceType.Equals(Memory_TYPE))
            {
                _lMemoryList = GetSpecificTestItems(DeviceType.RAM);
                if (DeviceInfoUpdateEvent != null)
                {
                    DeviceInfoUpdateEvent(this, e);
                }
            }
            else if (e.m_DeviceType.Equals(LAN_TYPE) ||
                e.m_DeviceType.Equals(WIFI_TYPE) ||
                e.m_DeviceType.Equals(MOBILE_BROADBAND_TYPE))
            {
                _lNetworkList = GetSpecificTestItems(DeviceType.Network);
                // The event object is changed in place, so the branch below sees NETWORK_TYPE and
                // starts the debounce timer for this same event.
                e.m_DeviceType = NETWORK_TYPE;
                _pNetworkChangedArgs = e;
                _bNetworkInfoNeedUpdate = true;
            }
            if (e.m_DeviceType.Equals(NETWORK_TYPE))
            {
                LogDebug.Log.d(LogPrefix + "DeviceInfoUpdate: network info changed! ~~~");
                TriggerNetworkCheck();
            }
        }

        /// <summary>
        /// Runs 2.5 s after the last trigger. A pending adapter change first re-runs the network
        /// test without ping and passes on the stored event. After that, the tick compares current
        /// availability with the last confirmed value. If nothing changed, it restarts the timer
        /// and keeps polling every 2.5 s. If it changed, the timer stops, the new value is stored
        /// and the network test runs, with ping only when connected.
        /// </summary>
        private void NetworkCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_pDiagnosticController == null) return;
            if (DeviceInfoUpdateEvent != null && _pNetworkChangedArgs != null && _bNetworkInfoNeedUpdate)
            {
                _bNetworkInfoNeedUpdate = false;
                StartTest(_lNetworkList, false);
                LogDebug.Log.d(LogPrefix + "NetworkCheckTimer_Elapsed: will send DeviceInfoUpdateEvent to update network info!!!!!!!!!!");
                DeviceInfoUpdateEvent(this, _pNetworkChangedArgs);
            }

            lock (_pNetworkCheckTimer)
            {
                // Checked again inside the lock, so a Release that stopped the timer while this
                // tick was waiting cannot lead to a restart.
                if (_pDiagnosticController == null) return;
                if ((NetWorkStatus.IsNetworkAvailable(0, false) == _bNetworkAvailable))
                {
                    LogDebug.Log.d(LogPrefix + "NetworkCheckTimer_Elapsed: Keep to wait for real network changing! Status = " + _bNetworkAvailable);
                    TriggerNetworkCheck();
                    return;
                }
                else
                {
                    _pNetworkCheckTimer.Stop();
                    _bNetworkAvailable = NetWorkStatus.IsNetworkAvailable(0, false);
                }
            }

            LogDebug.Log.d(LogPrefix + "NetworkCheckTimer_Elapsed: Network changing is sure! Status = " + _bNetworkAvailable);
            NetworkChangedHandler(_bNetworkAvailable);
        }

        /// <summary>
        /// Stopping before starting resets the countdown, so several triggers within 2.5 s lead to
        /// one tick 2.5 s after the last of them.
        /// </summary>
        private void TriggerNetworkCheck()
        {
            lock (_pNetworkCheckTimer)
            {
                _pNetworkCheckTimer.Stop();
                _pNetworkCheckTimer.Interval = NETWORK_CHANGED_MONITOR_TIME;
                _pNetworkCheckTimer.Start();
            }
        }

        /// <summary>
        /// bConnect is passed as runPing, so the ping test is selected only when the network has
        /// just become available.
        /// </summary>
        private void NetworkChangedHandler(bool bConnect)
        {
            LogDebug.Log.d(LogPrefix + "NetworkChangedHandler: network status changed!!!!!!!!!!!!!!");
            StartTest(_lNetworkList, bConnect);
        }

        /// <summary>
        /// Availability changes from the system only start the debounce timer; the handling itself
        /// is done by NetworkCheckTimer_Elapsed.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            TriggerNetworkCheck();
        }
        #endregion
    }
}
