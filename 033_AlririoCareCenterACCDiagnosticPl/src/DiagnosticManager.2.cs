/*
 * Runs the PC checkup as a singleton plugin. It builds tiles for hard disk, memory, battery and
 * network, starts and stops tests, turns each device's per-item results into one verdict, and
 * stores results and times in one INI section. Startup happens in stages: GetUITiles creates the
 * DiagnosticController and an idle threading timer. Once that timer is started, its first three
 * ticks initialise the controller, gather device info and initialise the diagnoser, in that order.
 * When the controller reports NEED_ASYNC_LOADING, the device lists are refiltered, the tiles are
 * rebuilt and a network test starts. Network changes are debounced by a 2.5-second timer before
 * tests run again, and battery tests never reach the controller.
 */
using Alririo.CareCenter.ACCADSManager;
using Alririo.CareCenter.ACCEvents;
using Alririo.CareCenter.ACCPlugin;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.Diagnostic;
using Alririo.CareCenter.Plugin;
using ACCPipes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

using DiagDeviceInfo = Alririo.CareCenter.Diagnostic.DiagDeviceInfo;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    /// <summary>
    /// One instance serves as both the host plugin and the shared manager that the page and tiles
    /// call back into. The constructor registers itself as the instance, so whichever object was
    /// constructed last is the one Instance returns.
    /// </summary>
    public class DiagnosticManager : ACCPlugin
    {
        /// <summary>
        /// Read from application resources during type initialisation, so Application.Current must
        /// exist and already contain this key when the type is first touched.
        /// </summary>
        private static string _strName = (string)Application.Current.FindResource("Checkup_Title");

        private static string LogPrefix = "DiagnosticManager, ";

        /// <summary>
        /// Serialises lazy creation in Instance and the constructor's self-registration, so two
        /// threads cannot each publish a different instance halfway through.
        /// </summary>
        private static object _pInstanceLock = new object();

        /// <summary>
        /// HDD option names are matched exactly and case-sensitively against
        /// TestItem.m_strOptionName in FillHDDTestItems, so they must equal the names the
        /// controller reports.
        /// </summary>
        private const string HDD_SMART_SELF_TEST = "SMART SelfTest";
        private const string HDD_SMART_STATUS_TEST = "SMART Status Test";
        private const string HDD_SMART_THRESHOLD_TEST = "SMART Threshold Test";
        private const string HDD_RANDOM_SEEK_TEST = "Random Seek Test";
        private const string HDD_SMART_WEAR_LEVEL_TEST = "SMART Wear Level Test";

        /// <summary>
        /// Network option names are used by FillNetworkTestItems to preselect items and by
        /// NetworkTestResult to decide which failure bit to set.
        /// </summary>
        private const string NETWORK_CONNECTIVITY_CHECK = "Connectivity Check";
        private const string NETWORK_IPADDRESS_CHECK = "IP Address Check";
        private const string NETWORK_PING_TEST = "Ping Function Test";

        /// <summary>
        /// Interval of the debounce timer, in milliseconds; TriggerNetworkCheck applies it on every
        /// restart.
        /// </summary>
        private const int NETWORK_CHANGED_MONITOR_TIME = 2500; //2.5sec

        /// <summary>
        /// Events consumed by the page and tiles: errors and DEVICE_INFO_READY, aggregated progress
        /// with function type "All", and device changes (network changes arrive only after
        /// debouncing).
        /// </summary>
        public ErrorTypeHandler ErrorEvent;
        public TestProgressEventHandler TestProgressEvent;
        public DeviceInfoUpdateEventArgsHandler DeviceInfoUpdateEvent;

        /// <summary>
        /// Process-wide flags. StartTest sets HDDTesting when given a hard-disk list; StopTest and
        /// GetFinalTestResult clear it. In this class MemoryTesting is only ever cleared, by
        /// StopTest.
        /// </summary>
        public static bool HDDTesting = false;
        public static bool MemoryTesting = false;
               
        /// <summary>
        /// Launch flags. GetUIComponent sets the HDD and battery flags to true the first time it
        /// creates the page. GetUITiles starts the staged init timer right away only when both are
        /// true at the moment it creates the controller. This class never reads the memory flag.
        /// </summary>
        private bool _bHDDLaunchByCortana = false;

        public bool getHDDLaunchByCortana()
        {
            return _bHDDLaunchByCortana;
        }

        public void setHDDLaunchByCortana(bool bLaunchByCortana)
        {
            _bHDDLaunchByCortana = bLaunchByCortana;
        }

        private bool _bBatteryLaunchByCortana;

        public bool getBatteryLaunchByCortana()
        {
            return _bBatteryLaunchByCortana;
        }

        public void setBatteryLaunchByCortana(bool bLaunchByCortana)
        {
            _bBatteryLaunchByCortana = bLaunchByCortana;
        }

        private bool _bMemoryLaunchByCortana;

        public bool getMemoryLaunchByCortana()
        {
            return _bMemoryLaunchByCortana;
        }

        public void setMemoryLaunchByCortana(bool bLaunchByCortana)
        {
            _bMemoryLaunchByCortana = bLaunchByCortana;
        }


        private static DiagnosticManager _pDiagnosticManager = null;
        /// <summary>
        /// Double-checked creation: the outer null test avoids taking the lock once the instance
        /// exists, and the inner test stops a second thread that was waiting on the lock from
        /// creating another one.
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
        /// INI layout: section PC_Checkup with keys of the form prefix + type and, when a serial is
        /// given, "_" + serial. For example, a result for a disk with serial X1 is stored under
        /// Result_HardDisk_X1, and its time under Time_HardDisk_X1.
        /// </summary>
        private string RecordSection = "PC_Checkup";
        private string RecordResultPrefix = "Result_";
        private string RecordTimePrefix = "Time_";

        /// <summary>
        /// Device-type strings are compared with MultiDevicesTests.m_strDeviceType and with event
        /// device types. LAN, WiFi and mobile broadband are grouped as network, while NETWORK_TYPE
        /// labels the combined network record and change events.
        /// </summary>
        public string HDD_TYPE = "HardDisk";
        public string NETWORK_TYPE = "Network";
        public string LAN_TYPE = "Ethernet Interface Card";
        public string WIFI_TYPE = "WiFi Interface Card";
        public string MOBILE_BROADBAND_TYPE = "Mobile Broadband Device";
        public string BATTERY_TYPE = "BatteryManager";
        public string Calibration_TYPE = "BatteryCalibration";
        public string Memory_TYPE = "RAM";

        /// <summary>
        /// Guards the one-time setup in GetUITiles; it is cleared before any setup runs, so a
        /// failure in the setup is not retried on later calls.
        /// </summary>
        private bool _isFirst = true;

        //For _dictHDDTestTime the key means the HDD serial number
        private Dictionary<string, TestResult> _dictHDDResult = new Dictionary<string, TestResult>();
        /// <summary>
        /// Both HDD caches are keyed by the trimmed serial number, and the key is the empty string
        /// when a caller passes no serial.
        /// </summary>
        private Dictionary<string, DateTime> _dictHDDTestTime = new Dictionary<string, DateTime>();

        /// <summary>
        /// Cached per-type results. The m_en... getters treat NONE as not yet loaded and reread the
        /// INI in that case.
        /// </summary>
        private TestResult _enBatteryResult;
        private TestResult _enNetworkResult;
        private TestResult _enCalibrationResult;
        private TestResult _enMemoryResult;

        /// <summary>
        /// MinValue marks a cached time as not yet loaded; the matching m_dt... getters then read
        /// the INI.
        /// </summary>
        private DateTime _dtBatteryTestTime = DateTime.MinValue;
        private DateTime _dtNetworkTestTime = DateTime.MinValue;
        private DateTime _dtCalibrationTestTime = DateTime.MinValue;
        private DateTime _dtMemoryTestTime = DateTime.MinValue;

        /// <summary>
        /// Bitmask holding three nibbles: LAN in 0x000F, WiFi in 0x00F0 and mobile broadband in
        /// 0x0F00. StartTest resets it to 0x0FFF and FillNetworkTestItems clears the nibble of each
        /// interface it prepares. NetworkTestResult then ORs in 0x2, 0x4 and 0x8 within a nibble
        /// for connectivity, IP and ping failures. Example: LAN and WiFi tested gives 0x0FFF -
        /// 0x000F - 0x00F0 = 0x0F00, and a LAN ping failure then gives 0x0F08.
        /// </summary>
        private int _iNetworkDetailResult = -1;

        /// <summary>
        /// Debounce timer. AutoReset keeps its default of true, so once started it keeps firing
        /// every 2.5 s until Stop is called. Its Elapsed handler is attached once, in GetUITiles.
        /// </summary>
        private System.Timers.Timer _pNetworkCheckTimer = new System.Timers.Timer();

        /// <summary>
        /// Built with only a callback, so it does not fire until DiagnosticCgInitialFinish calls
        /// Change to give it a due time and period.
        /// </summary>
        private System.Threading.Timer _specialInitial;

        /// <summary>
        /// Counts the ticks of the staged init timer; CallbackMethod uses the value 1, 2 or 3 to
        /// choose its step.
        /// </summary>
        private Int32 _count = 0;
        public int HDD_index = 0;

        /// <summary>
        /// Drive list from which ThreadGetDeviceType and Get_HardDisk_Modelname read serial, type,
        /// name, size and model. This class never assigns it, so it must be set before the second
        /// init tick; otherwise that step throws and only logs.
        /// </summary>
        public List<HardwareDeviceManager.HardDriveName> _WMIList;

        /// <summary>
        /// Also used as the lock object around every INI read and write, so concurrent result and
        /// time lookups never touch the file at the same time.
        /// </summary>
        private ReadWriteIni _pReadWriteIni = new ReadWriteIni();
        private ResourceDictionary _pLanguageResource = new ResourceDictionary();
        private ResourceDictionary _pBrandResource = new ResourceDictionary();

        /// <summary>
        /// The same list object is returned by GetUITiles and then cleared and refilled by
        /// DiagErrorHandler. Callers holding it see the rebuilt tiles in the order HDD, memory,
        /// battery, network.
        /// </summary>
        private List<object> _lTileList = new List<object>();

        private DiagnosticCg _pDiagnosticCg = null;
        private DiagnosticTile _pHDDTile = null;
        private DiagnosticTile _pBatteryTile = null;
        private DiagnosticTile _pNetworkTile = null;
        private DiagnosticTile _pMemoryTile = null;

        /// <summary>
        /// Ensures DiagErrorHandler sends the plugin reload event only on its first async-loading
        /// notification.
        /// </summary>
        private bool _isComplete = false;

        private IACCPluginUser _pPluginUser = null;

        private DiagnosticController _pDiagnosticController = null;
        /// <summary>
        /// The _l...List fields hold the devices currently available, refiltered from the
        /// controller. The _l...TestList fields hold the lists most recently passed to StartTest,
        /// and DiagTestProgressHandler sums progress over those.
        /// </summary>
        private List<MultiDevicesTests> _lHDDList = null;
        private List<MultiDevicesTests> _lNetworkList = null;
        private List<MultiDevicesTests> _lMemoryList = null;
        private List<MultiDevicesTests> _lBatteryList = null;
        /// <summary>
        /// Set by StopTest and polled by the battery worker; DoCancelBatteryTest resets it once the
        /// cancellation has been reported.
        /// </summary>
        private bool _bCancelBatteryTest = false;
        private TestResult _enBatteryTestResult = TestResult.NONE;
        private List<MultiDevicesTests> _lHddTestList = null;
        private List<MultiDevicesTests> _lBatteryTestList = null;
        private List<MultiDevicesTests> _lNetworkTestList = null;

        /// <summary>
        /// The latest network change event and a pending flag, both set by DeviceInfoUpdate and
        /// consumed on the next debounce tick, which forwards the event once.
        /// </summary>
        private DeviceInfoUpdateEventArgs _pNetworkChangedArgs = null;
        private bool _bNetworkInfoNeedUpdate = false;
        private bool _bNetworkAvailable = false;

        public override bool SupportEnvironment()
        {
            return base.SupportEnvironment();
        }

        /// <summary>
        /// Takes the same lock as Instance so that self-registration and style loading finish
        /// before another thread can read the new instance.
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
        /// Hands control back to the host so it restores its main UI; it only logs when no plugin
        /// user has been set.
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
        /// Creates the page on the first call and sets the HDD and battery launch flags. On every
        /// call it then asks the page to build its UI and returns the same page object.
        /// </summary>
        public override object GetUIComponent(string parameter = "")
        {
            if (_pDiagnosticCg == null)
            {
                _pDiagnosticCg = new DiagnosticCg(this);

                _bHDDLaunchByCortana = true; //no UI, no _bbHDDLaunchByCortana from button.
                _bBatteryLaunchByCortana = true; // no UI too
            }

            ((PageControl)_pDiagnosticCg).GetUIComponent();

            return _pDiagnosticCg;
        }

        /// <summary>
        /// Returns the first tile, which is the HDD tile when one exists, or null until the async
        /// loading has filled the tile list.
        /// </summary>
        public override object GetUITile(ACCPlugin.TileSize tileSize)
        {
            object pObject = null;

            if (_lTileList.Count > 0)
            {
                pObject = _lTileList[0];
            }

            return pObject;
        }

        /// <summary>
        /// The first call hooks up the debounce timer, creates the page and controller, subscribes
        /// to controller events, creates the staged init timer, and records and watches network
        /// availability. Later calls only return the live tile list, which stays empty until
        /// NEED_ASYNC_LOADING fills it and a RELOAD event prompts the host to fetch it again.
        /// Exceptions are logged, and whatever list exists is still returned.
        /// </summary>
        public override List<object> GetUITiles(ACCPlugin.TileSize tileSize = ACCPlugin.TileSize.ALL)
        {
            if (_isFirst)
            {
                _isFirst = false;

                _pNetworkCheckTimer.Elapsed += NetworkCheckTimer_Elapsed;

                //Here to initial tiles with unknown status.
                try
                {
                    if (_pDiagnosticCg == null)
                    {
                        _pDiagnosticCg = new DiagnosticCg(this);
                    }

                    if (_pDiagnosticController == null)
                    {
                        _pDiagnosticController = new DiagnosticController();
                        _pDiagnosticController.ErrorEvent += DiagErrorHandler;
                        _pDiagnosticController.TestProgressEvent += DiagTestProgressHandler;
                        _pDiagnosticController.TestAllDoneEvent += DiagTestAllDoneHandler;

                        _pDiagnosticController.DeviceInfoUpdateEvent += DeviceInfoUpdate;

                        _count = 0;
                        LogDebug.Log.i("[Checkup] GetUITiles() TimerCallback(CallbackMethod)");
                        _specialInitial = new System.Threading.Timer(new TimerCallback(CallbackMethod));

                        // The staged init starts here only when GetUIComponent ran first and set
                        // both flags. Otherwise the timer stays idle until
                        // DiagnosticCgInitialFinish is called.
                        if (_bHDDLaunchByCortana && _bBatteryLaunchByCortana)
                        {
                            DiagnosticCgInitialFinish();
                        }
                    }

                    // The availability read here becomes the baseline that
                    // NetworkCheckTimer_Elapsed compares against to tell a real change from a
                    // transient one.
                    _bNetworkAvailable = NetWorkStatus.IsNetworkAvailable();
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
        /// Starts the staged init: ticks arrive about 0.5 s, 1.5 s and 2.5 s later. GetUITiles must
        /// already have created the timer, and calling this after the third tick has disposed it
        /// throws.
        /// </summary>
        public void DiagnosticCgInitialFinish()
        {
            _specialInitial.Change(500, 1000);
        }

        /// <summary>
        /// Each tick queues one init step on the thread pool, chosen by the tick count. The order
        /// relies on the one-second spacing of the ticks, not on earlier steps finishing, so a step
        /// that takes longer than a second overlaps the next one. Ticks after the third do nothing,
        /// because the third disposes the timer.
        /// </summary>
        private void CallbackMethod(Object State)
        {
            try
            {
                _count++;
                LogDebug.Log.i("[Checkup] CallbackMethod _count="+_count);
                if (_pDiagnosticController == null)
                {
                    LogDebug.Log.i("[Checkup] CallbackMethod _pDiagnosticController=null");
                    return;
                }
                // First step: the controller's ADS control must be initialised before any device
                // info is requested.
                if (_count == 1)
                {      /*1st: initial pADSPlgSimpleCtl */
                    ThreadPool.QueueUserWorkItem(stateInfo =>
                    {
                        _pDiagnosticController.Initial_pADSPlgSimpleCtl();
                    });
                    
                }
                else if (_count == 2)
                {    /*2nd: thread to GetDevice Info*/
                    /*make sure HardwareDeviceInfo first*/
                    ThreadPool.QueueUserWorkItem(stateInfo =>
                    {
                        ThreadGetDeviceType();
                    });

                }
                else if (_count == 3)
                {    /*3rd: initial pDeviceDiagnoser*/
                    // Blocks the timer thread for a quarter second, which pushes the diagnoser
                    // initialisation to roughly 2.75 s after the timer was started.
                    Thread.Sleep(250);
                    ThreadPool.QueueUserWorkItem(stateInfo =>
                    {
                        _pDiagnosticController.Initial_pDeviceDiagnoser();
                    });
                    
                    // Disposing here ends the sequence, so _count never goes above 3 through
                    // normal ticks.
                    _specialInitial.Dispose();
                }                
                
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[checkup] CallbackMethod ex=" + ex.ToString());
            }
        }

        /// <summary>
        /// Starts a one-shot one-second timer whose handler, T_Elapsed, has an empty body, so
        /// firing has no effect beyond the timer itself.
        /// </summary>
        private void Initial_pDiagnosticControllerPlugin()
        {
            System.Timers.Timer t = new System.Timers.Timer();

            t.Interval = 1000;

            t.Elapsed += new System.Timers.ElapsedEventHandler(T_Elapsed);
            t.AutoReset = false;//只執行一次
            t.Start();
        }

        private void T_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// Tears down the running state: it kills the memory test process, stops the debounce
        /// timer, disposes the init timer, releases the page unless in S mode, detaches from and
        /// releases the controller, then stops watching network availability. If the controller was
        /// never created, it returns after the process kill and leaves the timers and page as they
        /// are. The whole body is in one try, so an exception skips every later step.
        /// </summary>
        public override void Release()
        {
            try
            {
                //kill ram test when leave page

                Process[] proc = Process.GetProcessesByName("RAM_TEST");
                // Only the first process found with that name is killed; any others keep running.
                if (proc.Length != 0)
                {
                    proc[0].Kill();
                }               

                LogDebug.Log.i("[Checkup] DiagnosticManager Release Starts");

                if (_pDiagnosticController == null)
                {
                    return;
                }

                // Takes the same lock that the elapsed handler and TriggerNetworkCheck use, so
                // stopping cannot interleave with a restart happening in the middle of a tick.
                lock (_pNetworkCheckTimer)
                {
                    _pNetworkCheckTimer.Stop();
                }

                LogDebug.Log.i("[Checkup] _specialInitial Release");
                _specialInitial.Dispose();

                // S mode skips the page release, matching the S-mode rule in DiagErrorHandler that
                // leaves out the HDD and memory tiles.
                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    _pDiagnosticCg.Release();
                }

                _pDiagnosticController.ErrorEvent -= DiagErrorHandler;
                _pDiagnosticController.TestProgressEvent -= DiagTestProgressHandler;
                _pDiagnosticController.TestAllDoneEvent -= DiagTestAllDoneHandler;
                _pDiagnosticController.DeviceInfoUpdateEvent -= DeviceInfoUpdate;
                _pDiagnosticController.Release();

                // Once this is null, NetworkCheckTimer_Elapsed and CallbackMethod return early, so
                // late ticks do no work after release.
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

        public override ACCPlugin.PluginType GetPluginType()
        {
            return ACCPlugin.PluginType.UI;
        }

        /// <summary>
        /// Returns the cached list object itself, not a copy, for the four supported types. It
        /// returns null before the device lists are built and for any other device type.
        /// </summary>
        public List<MultiDevicesTests> GetSpecificDeviceInfo(DeviceType deviceType)
        {
            List<MultiDevicesTests> output = null;
            switch (deviceType)
            {
                case DeviceType.HardDisk:
                    output = _lHDDList;
                    break;

                case DeviceType.Network:
                    output = _lNetworkList;
                    break;

                case DeviceType.BatteryManager:
                    output = _lBatteryList;
                    break;

                case DeviceType.RAM:
                    output = _lMemoryList;
                    break;
            }

            return output;
        }

        /// <summary>
        /// Prepares and launches one test run. The type of the first entry decides which test-list
        /// field stores the list. Each entry then gets its default item selection, and the list
        /// goes to the controller, except for battery, which runs locally and returns early. An
        /// empty or null list starts nothing. Every path returns true, and non-battery lists need
        /// the controller to exist.
        /// </summary>
        public bool StartTest(List<MultiDevicesTests> testList, bool runPing = true)
        {
            if (testList == null || testList.Count == 0)
            {
                LogDebug.Log.d(LogPrefix + "StartTest: the input test list is null or empty, just return!");
                return true;
            }

            // Clears old progress first so that progress aggregation and final results do not mix
            // in values from a previous run.
            ClearPreviousTestResult(ref testList);
            // Only the first entry classifies the list, so a mixed list is stored under the first
            // entry's type alone.
            String type = testList.First().m_strDeviceType;
            if (type.Equals(HDD_TYPE))
            {
                _lHddTestList = testList;
                HDDTesting = true;
            }
            else if (type.Equals(BATTERY_TYPE))
            {
                _lBatteryTestList = testList;
            }
            else if (type.Equals(LAN_TYPE) || type.Equals(WIFI_TYPE) || type.Equals(MOBILE_BROADBAND_TYPE))
            {
                _lNetworkTestList = testList;
            }

            bool bWillRunPing = false; //for network
            //Take HDD type for example, some options of HDD are default selected, like Smart Status, SMART SelfTest, Random Seek Test. And the others are unselected.
            for (int i = 0; i < testList.Count; i++)
            {
                MultiDevicesTests mdt = testList[i];

                if (mdt.m_strDeviceType.Equals(HDD_TYPE))
                {
                    FillHDDTestItems(ref mdt);
                }
                else if (mdt.m_strDeviceType.Equals(BATTERY_TYPE))
                {
                    // The first battery entry ends the call: any remaining entries are ignored and
                    // the controller is never called.
                    RunBatteryTest(mdt);

                    return true;
                }
                else if (mdt.m_strDeviceType.Equals(LAN_TYPE) || mdt.m_strDeviceType.Equals(MOBILE_BROADBAND_TYPE) || mdt.m_strDeviceType.Equals(WIFI_TYPE))
                {
                    // The mask is reset only at the first network entry of the call; every later
                    // network entry only clears its own nibble inside FillNetworkTestItems.
                    if (!bWillRunPing)
                    {
                        _iNetworkDetailResult = 0x0FFF; //Lan(0x000F) + WiFi(0x00F0) + 3G(0x0F00)
                        bWillRunPing = true;
                    }

                    //Take Network(LAN) type for example
                    FillNetworkTestItems(ref mdt, runPing);
                }
            }

            // The controller receives the whole list, including the selections just made, and
            // reports back through the progress and error events.
            _pDiagnosticController.StartTest(testList);

            return true;
        }

        /// <summary>
        /// The list must be non-empty, because First() throws on an empty list. A battery stop only
        /// raises the cancel flag, which the worker notices after its current half-second sleep or
        /// in its final step. Other types clear their testing flag and are forwarded to the
        /// controller.
        /// </summary>
        public void StopTest(List<MultiDevicesTests> testList)
        {
            String type = testList.First().m_strDeviceType;
            if (type.Equals(BATTERY_TYPE))
            {
                _bCancelBatteryTest = true;

                return;
            }
            else if (type.Equals(HDD_TYPE))
            {
                HDDTesting = false;
            }
            else if (type.Equals(Memory_TYPE))
            {
                MemoryTesting = false;
            }

            _pDiagnosticController.StopTest(testList);
        }

        /// <summary>
        /// Returns at the first HDD or battery entry. For network entries, NetworkTestResult runs
        /// for every entry, so the detail mask collects each interface's bits. The combined result
        /// keeps updating until some entry yields PASS, and it is FAILED whenever the stored
        /// availability is false. Example: LAN FAILED then WiFi PASS gives PASS. Entries of other
        /// types leave NONE.
        /// </summary>
        public TestResult GetFinalTestResult(List<MultiDevicesTests> testList)
        {
            TestResult result = TestResult.NONE;

            foreach (MultiDevicesTests mdt in testList)
            {
                if (mdt.m_strDeviceType == HDD_TYPE)
                {
                    HDDTesting = false;
                    return HDDTestResult(mdt);
                }
                else if ((mdt.m_strDeviceType == LAN_TYPE) || (mdt.m_strDeviceType == WIFI_TYPE) || (mdt.m_strDeviceType == MOBILE_BROADBAND_TYPE))
                {
                    TestResult netResult = NetworkTestResult(mdt);
                    if (result != TestResult.PASS)
                    {
                        result = _bNetworkAvailable ? netResult : TestResult.FAILED;
                    }
                }
                else if (mdt.m_strDeviceType == BATTERY_TYPE)
                {
                    //_enBatteryTestResult has considered all result(timeout, warning)
                    return _enBatteryTestResult;
                }
            }

            return result;
        }

        /// <summary>
        /// With no serial, the plain type key is used; for a hard disk that is Result_HardDisk.
        /// </summary>
        public TestResult GetRecordResult(string deviceType)
        {
            return GetRecordResult(deviceType, string.Empty);
        }

        /// <summary>
        /// For a hard disk, the result is read under the serial key. The text Unknown maps to NONE.
        /// The text NULL triggers a model-name pipe request and a second lookup under a model-name
        /// key, and a second NULL sends the request again. Each mapped result is also cached by
        /// serial. The other types use the lazy getters, and an unmatched type returns NONE. The
        /// serial must not be null, because Trim runs first.
        /// </summary>
        public TestResult GetRecordResult(string deviceType, string serialNumber)
        {
            serialNumber = serialNumber.Trim();

            if (deviceType.Equals(HDD_TYPE))
            {
                TestResult _enHddResult;

                String strResultItem = HDD_TYPE;
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    strResultItem = HDD_TYPE + "_" + serialNumber;
                }

                string strResult;
                lock (_pReadWriteIni)
                {
                    strResult = _pReadWriteIni.Get_Harddisk_status_ini(RecordSection, RecordResultPrefix + strResultItem, ReadWriteIni.IniLocation.Customize);
                }

                LogDebug.Log.e("Get_Harddisk_status_ini:"+serialNumber);
                LogDebug.Log.e("Get_Harddisk_status_ini result:" + strResult.ToString());

                // RecordResult2TestResult has no case for "NULL", so Unknown ends up as NONE.
                if (strResult == "Unknown")
                {
                    {
                        _enHddResult = RecordResult2TestResult("NULL");
                        _dictHDDResult[serialNumber] = _enHddResult;
                    }

                }else if (strResult == "NULL")
                {
                    // Asks the other end of the pipe for the model name of this serial. Send
                    // failures are swallowed, and the model name used just below comes from
                    // _WMIList, not from any reply.
                    TransferData data = new TransferData();
                    ((List<object>)data.argList).Add(serialNumber);
                    data.Command = Commands.GetHDDModelname;
                    PipeClient client = new PipeClient();
                    try
                    {
                        client.SendMsg(PipeDef._ACCPipeName, data);
                    }
                    catch (Exception)
                    {                     
                    }
                    
                    // The fallback key is built from the device type and the model, giving for
                    // example Result_HardDisk_<model> in place of Result_HardDisk_<serial>.
                    string modelname = Get_HardDisk_Modelname(serialNumber);
                    string HDD_TYPE_modelname = deviceType + "_" + modelname;
                    lock (_pReadWriteIni)
                    {
                        strResult = _pReadWriteIni.Get_Harddisk_status_ini(RecordSection, RecordResultPrefix + HDD_TYPE_modelname, ReadWriteIni.IniLocation.Customize);
                    }
                    LogDebug.Log.e("Get_Harddisk_status_ini:" + modelname);
                    LogDebug.Log.e("Get_Harddisk_status_ini:" + strResult.ToString());

                    _enHddResult = RecordResult2TestResult(strResult);
                    _dictHDDResult[serialNumber] = _enHddResult;

                    if (strResult == "Unknown")
                    {
                        _enHddResult = RecordResult2TestResult("NULL");
                        _dictHDDResult[serialNumber] = _enHddResult;
                    }
                    else if (strResult == "NULL")
                    {
                        ((List<object>)data.argList).Add(modelname);
                        data.Command = Commands.GetHDDModelname;
                        try
                        {
                            client.SendMsg(PipeDef._ACCPipeName, data);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        _enHddResult = RecordResult2TestResult(strResult);
                        _dictHDDResult[serialNumber] = _enHddResult;
                    }

                }
                else
                {
                    _enHddResult = RecordResult2TestResult(strResult);
                    _dictHDDResult[serialNumber] = _enHddResult;
                }



                return _enHddResult;
            }
            else if (deviceType.Equals(Memory_TYPE))
            {
                // These getters read the INI only while their cached value is still NONE, then
                // keep returning the cached value.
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

            return TestResult.NONE;
        }

        /// <summary>
        /// Finds the first drive whose serial matches exactly, comparing ordinally and with case.
        /// With no match, index stays -1 and the indexer throws. That exception, like a null list,
        /// is caught and logged, and the empty string is returned.
        /// </summary>
        private string Get_HardDisk_Modelname(string serialNumber)
        {
            string modelname = string.Empty;
            try
            {
                int index = -1;
                for (int i = 0; i < _WMIList.Count; i++)
                {
                    if (_WMIList[i].HardDriveSN.Equals(serialNumber))
                    {
                        index = i;
                        break;
                    }
                }
                modelname = _WMIList[index].HardModelName;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[Checkup] HardwareID Error" + ex.ToString());
                return modelname;
            }
           return modelname;
        }

        /// <summary>
        /// With no serial, the plain type key is used; for a hard disk that is Time_HardDisk.
        /// </summary>
        public DateTime GetRecordTime(string deviceType)
        {
            return GetRecordTime(deviceType, string.Empty);
        }

        /// <summary>
        /// For a hard disk, the time key is looked up like the result key. Both the first lookup
        /// and the model-name fallback turn Unknown into NULL, so it parses to MinValue below. The
        /// parsed value is cached by serial and returned. Other types use the m_dt... getters, and
        /// an unmatched type returns MinValue.
        /// </summary>
        public DateTime GetRecordTime(string deviceType, string serialNumber)
        {
            serialNumber = serialNumber.Trim();

            if (deviceType.Equals(HDD_TYPE))
            {
                string strTime;
                DateTime dtResult = DateTime.MinValue;

                string strTimeItem = HDD_TYPE;
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    strTimeItem = strTimeItem + "_" + serialNumber;
                }

              
                lock (_pReadWriteIni)
                {
                    strTime = _pReadWriteIni.Get_Harddisk_status_ini(RecordSection, RecordTimePrefix + strTimeItem, ReadWriteIni.IniLocation.Customize);
                }

                LogDebug.Log.i(LogPrefix + "GetRecordResult SN : " + strTimeItem + " result: " + strTime);
                if (strTime == "NULL")
                {
                    TransferData data = new TransferData();
                    ((List<object>)data.argList).Add(serialNumber);
                    data.Command = Commands.GetHDDModelname;
                    PipeClient client = new PipeClient();
                    try
                    {
                        client.SendMsg(PipeDef._ACCPipeName, data);
                    }
                    catch (Exception)
                    {
                    }

                    // Both log lines still show the NULL text read under the serial key, because
                    // they run before the model-name lookup replaces strTime.
                    LogDebug.Log.e("Get_Harddisk_status_ini Time SN:" + serialNumber);
                    LogDebug.Log.e("Get_Harddisk_status_ini Time time result:" + strTime.ToString());
                    
                    string modelname = Get_HardDisk_Modelname(serialNumber);
                    string strHDDTimeItem = deviceType + "_" + modelname;
                    LogDebug.Log.i("Get Modelname:" +strHDDTimeItem);
                    lock (_pReadWriteIni)
                    {
                        strTime = _pReadWriteIni.Get_Harddisk_status_ini(RecordSection, RecordTimePrefix + strHDDTimeItem, ReadWriteIni.IniLocation.Customize);
                    }
                    LogDebug.Log.i("Get Modelname Time result:" + strTime);
                    if (strTime == "Unknown")
                    {
                        strTime = "NULL";                       
                    }
                    else if (strTime == "NULL")
                    {
                        ((List<object>)data.argList).Add(modelname);
                        data.Command = Commands.GetHDDModelname;
                        try
                        {
                            client.SendMsg(PipeDef._ACCPipeName, data);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    
                }
                else if (strTime == "Unknown")
                {
                    strTime = "NULL";
                }

                // After TryParse succeeds, the string is parsed again under the current culture
                // and read as local time. When
                // TryParse fails, any value other than "NULL" is retried with en-US rules, and
                // that retry throws if it fails too.
                if (!DateTime.TryParse(strTime,out dtResult))
                {
                    LogDebug.Log.e(LogPrefix + "GetRecordTime: fail to parse: " + strTime);
                    if (strTime == "NULL")
                    {
                        dtResult = DateTime.MinValue;
                    }
                    else
                    {
                        // The retry reads the text with en-US conventions, giving month before day
                        // for numeric dates. Any exception it raises goes straight to the caller,
                        // because this method has no try.
                        IFormatProvider format = new CultureInfo("en-US", true);
                        dtResult = DateTime.Parse(strTime, format, DateTimeStyles.AssumeLocal);
                        dtResult = dtResult.ToLocalTime();
                    }
                }
                else
                {
                    IFormatProvider format = CultureInfo.CurrentCulture;
                    dtResult = DateTime.Parse(strTime, format, DateTimeStyles.AssumeLocal);
                    dtResult = dtResult.ToLocalTime();
                }

                // Only the HDD branch updates the per-serial cache; the other types cache inside
                // their own getters.
                _dictHDDTestTime[serialNumber] = dtResult;
                LogDebug.Log.i(LogPrefix + "GetRecordTime: final result: " + _dictHDDTestTime[serialNumber]);

                return dtResult;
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
        /// TESTING and CANCELLED are never stored, so an interrupted run keeps the last finished
        /// result. Otherwise the in-memory cache for the type is updated, and the result text and a
        /// time are written under the type key, with "_" and the trimmed serial added when one is
        /// given. The time written to the INI is the current clock in current-culture format; the
        /// time argument only updates the in-memory cache.
        /// </summary>
        public void RecordTestResult(string deviceType, string serialNumber, TestResult result, DateTime time)
        {
            if ((result == TestResult.TESTING) || (result == TestResult.CANCELLED))
            {
                LogDebug.Log.d(LogPrefix + "RecordTestResult: result = " + result.ToString() + ", skip to record it.");
                return;
            }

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

            lock (_pReadWriteIni)
            {
                string pathName = deviceType;
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    pathName = pathName + "_" + serialNumber;
                }
                _pReadWriteIni.WriteIni(RecordSection, RecordResultPrefix + pathName, result.ToString(), ReadWriteIni.IniLocation.Customize);
                _pReadWriteIni.WriteIni(RecordSection, RecordTimePrefix + pathName, DateTime.Now.ToString(), ReadWriteIni.IniLocation.Customize);
            }
        }

        /// <summary>
        /// Exposes the detail mask described at the field; it is meaningful only after a network
        /// StartTest followed by NetworkTestResult.
        /// </summary>
        public int m_iNetworkDetailResult
        {
            get
            {
                return _iNetworkDetailResult;
            }
        }

        /// <summary>
        /// LoadResource sets the language dictionary to null, so this returns null once
        /// construction has finished.
        /// </summary>
        public ResourceDictionary m_pLanguageResource
        {
            get
            {
                return _pLanguageResource;
            }
        }

        public ResourceDictionary m_pBrandResource
        {
            get
            {
                return _pBrandResource;
            }
        }

        /// <summary>
        /// Lazily loads the battery result from the INI. A stored value that maps to NONE, such as
        /// a missing or unrecognised entry, is read again on every call.
        /// </summary>
        public TestResult m_enBatteryResult
        {
            get
            {
                if (_enBatteryResult == TestResult.NONE)
                {
                    string strResult;
                    lock (_pReadWriteIni)
                    {
                        strResult = _pReadWriteIni.GetIni(RecordSection, RecordResultPrefix + BATTERY_TYPE, ReadWriteIni.IniLocation.Customize);
                    }
                    _enBatteryResult = RecordResult2TestResult(strResult);
                }

                return _enBatteryResult;
            }
        }

        public TestResult m_enCalibrationResult
        {
            get
            {
                if (_enCalibrationResult == TestResult.NONE)
                {
                    string strResult;
                    lock (_pReadWriteIni)
                    {
                        strResult = _pReadWriteIni.GetIni(RecordSection, RecordResultPrefix + Calibration_TYPE, ReadWriteIni.IniLocation.Customize);
                    }
                    _enCalibrationResult = RecordResult2TestResult(strResult);
                }

                return _enCalibrationResult;
            }
        }

        public TestResult m_enMemoryResult
        {
            get
            {
                if (_enMemoryResult == TestResult.NONE)
                {
                    string strResult;
                    lock (_pReadWriteIni)
                    {
                        strResult = _pReadWriteIni.GetIni(RecordSection, RecordResultPrefix + Memory_TYPE, ReadWriteIni.IniLocation.Customize);
                    }
                    _enMemoryResult = RecordResult2TestResult(strResult);
                }

                return _enMemoryResult;
            }
        }

        public TestResult m_enNetworkResult
        {
            get
            {
                if (_enNetworkResult == TestResult.NONE)
                {
                    string strResult;
                    lock (_pReadWriteIni)
                    {
                        strResult = _pReadWriteIni.GetIni(RecordSection, RecordResultPrefix + NETWORK_TYPE, ReadWriteIni.IniLocation.Customize);
                    }
                    _enNetworkResult = RecordResult2TestResult(strResult);
                }

                return _enNetworkResult;
            }
        }

        /// <summary>
        /// Lazily loads the battery time. NULL text returns MinValue without caching, so the next
        /// call reads again. Text that fails to parse is replaced by the current time, and that
        /// value is cached.
        /// </summary>
        public DateTime m_dtBatteryTestTime
        {
            get
            {
                if (_dtBatteryTestTime == DateTime.MinValue)
                {
                    string strResult;
                    lock (_pReadWriteIni)
                    {
                        strResult = _pReadWriteIni.GetIni(RecordSection, RecordTimePrefix + BATTERY_TYPE, ReadWriteIni.IniLocation.Customize);
                    }
                    if (strResult.Equals("NULL"))
                    {
                        return _dtBatteryTestTime;
                    }

                    if (!DateTime.TryParse(strResult, out _dtBatteryTestTime))
                    {
                        LogDebug.Log.e(LogPrefix + "m_dtBatteryTestTime: fail to parse: " + strResult);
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

        /// <summary>
        /// Same scheme as the battery time, using the calibration key.
        /// </summary>
        public DateTime m_dtCalibrationTestTime
        {
            get
            {
                if (_dtCalibrationTestTime == DateTime.MinValue)
                {
                    string strResult;
                    lock (_pReadWriteIni)
                    {
                        strResult = _pReadWriteIni.GetIni(RecordSection, RecordTimePrefix + Calibration_TYPE, ReadWriteIni.IniLocation.Customize);
                    }

                    if (strResult.Equals("NULL"))
                    {
                        return _dtCalibrationTestTime;
                    }

                    if (!DateTime.TryParse(strResult, out _dtCalibrationTestTime))
                    {
                        LogDebug.Log.e(LogPrefix + "m_dtCalibrationTestTime: fail to parse: " + strResult);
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
        /// Unlike the other time getters, this one reads the INI on every call and overwrites the
        /// cached field. It parses the same way as GetRecordTime, and a failed en-US retry throws
        /// to the caller.
        /// </summary>
        public DateTime m_dtMemoryTestTime
        {
            get
            {
                string strResult;
                DateTime dtResult = DateTime.MinValue;

                string strResultItem = Memory_TYPE;

                lock (_pReadWriteIni)
                {
                    strResult = _pReadWriteIni.GetIni(RecordSection, RecordTimePrefix + strResultItem, ReadWriteIni.IniLocation.Customize);
                }
                LogDebug.Log.i(LogPrefix + "GetRecordResult: " + strResultItem + " result: " + strResult);

                if (!DateTime.TryParse(strResult, out dtResult))
                {
                    LogDebug.Log.e(LogPrefix + "GetRecordTime: fail to parse: " + strResult);
                    if (strResult == "NULL")
                    {
                        dtResult = DateTime.MinValue;
                    }
                    else
                    {
                        IFormatProvider format = new CultureInfo("en-US", true);
                        dtResult = DateTime.Parse(strResult, format, DateTimeStyles.AssumeLocal);
                        dtResult = dtResult.ToLocalTime();
                    }
                }
                else
                {
                    IFormatProvider format = CultureInfo.CurrentCulture;
                    dtResult = DateTime.Parse(strResult, format, DateTimeStyles.AssumeLocal);
                    dtResult = dtResult.ToLocalTime();
                }
                _dtMemoryTestTime = dtResult;

                return dtResult;
            }
        }

        /// <summary>
        /// Same scheme as the battery time, using the combined network key.
        /// </summary>
        public DateTime m_dtNetworkTestTime
        {
            get
            {
                if (_dtNetworkTestTime == DateTime.MinValue)
                {
                    string strResult;
                    lock (_pReadWriteIni)
                    {
                        strResult = _pReadWriteIni.GetIni(RecordSection, RecordTimePrefix + NETWORK_TYPE, ReadWriteIni.IniLocation.Customize);
                    }

                    if (strResult.Equals("NULL"))
                    {
                        return _dtNetworkTestTime;
                    }

                    if (!DateTime.TryParse(strResult, out _dtNetworkTestTime))
                    {
                        LogDebug.Log.e(LogPrefix + "m_dtNetworkTestTime: fail to parse: " + strResult);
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
        /// Chooses a style dictionary from model type, DPI and brand. A Consumer model uses an
        /// "ACC/" subfolder with a fixed brand name; any other model uses the detected brand with
        /// spaces removed. Example: brand "Foo Bar" at DPI 120 loads Styles/FooBarStyle_120.xaml.
        /// If that resource cannot be loaded, the default 96-DPI style is used instead.
        /// </summary>
        private void LoadResource()
        {
            int iFontSize = 96;
            string strBrand = "Alririo";

            string cc_style = CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC/" : "";
            iFontSize = CheckEnvironment.Instance.CheckDPI();
            strBrand = CheckEnvironment.Instance.CheckBrand().Replace(" ", string.Empty);
            if( cc_style == "ACC/" )
                strBrand = "Alririo";

            try
            {
                _pBrandResource.Source = new Uri("pack://application:,,,/ACCDiagnosticPlg;component/Resource/Styles/" + cc_style + strBrand + "Style_" + iFontSize + ".xaml");
            }
            catch (Exception ex)
            {
                _pBrandResource.Source = new Uri("pack://application:,,,/ACCDiagnosticPlg;component/Resource/Styles/AlririoStyle_96.xaml");
                LogDebug.Log.e(LogPrefix + "[LoadResource] Exception when Load Style:" + strBrand + "Style_" + iFontSize + ".xaml", ex);
            }

            _pLanguageResource = null;
        }

        /// <summary>
        /// Maps a device type and result to a localised resource string. HDD and memory share one
        /// table. Network uses connect and no-connect wording for PASS and FAILED. Every result not
        /// listed shows the no-check text. Any other device type, calibration included, returns the
        /// no-connection text whatever the result.
        /// </summary>
        public string TestResult2String(string _strDeviceType, TestResult result)
        {
            string strOutput = string.Empty;
            if (_strDeviceType.Equals(HDD_TYPE) || _strDeviceType.Equals(Memory_TYPE))
            {
                switch (result)
                {
                    case TestResult.PASS:
                        strOutput = (string)Application.Current.FindResource("SystemCheckupGood");
                        break;

                    case TestResult.WARNING:
                        strOutput = (string)Application.Current.FindResource("SystemCheckupNeedAttention");
                        break;

                    case TestResult.FAILED:
                        strOutput = (string)Application.Current.FindResource("SystemCheckupNeedAttention");
                        break;

                    default:
                        //POSITIVE_RESULT(CANCELLED, NONE, NOT_SUPPORT, TESTING, TIMEOUT)
                        LogDebug.Log.e(LogPrefix + "TestProgress: Hard disk test result = " + result);
                        strOutput = (string)Application.Current.FindResource("SystemCheckupNoCheck");
                        break;
                }
            }
            else if (_strDeviceType.Equals(BATTERY_TYPE))
            {
                switch (result)
                {
                    case TestResult.PASS:
                        strOutput = (string)Application.Current.FindResource("SystemCheckupGood");
                        break;

                    case TestResult.WARNING:
                        strOutput = (string)Application.Current.FindResource("SystemCheckupNeedAttention");
                        break;

                    case TestResult.FAILED:
                        strOutput = (string)Application.Current.FindResource("SystemCheckupNeedAttention"); //No battery
                        break;

                    default:
                        //POSITIVE_RESULT(CANCELLED, NONE, NOT_SUPPORT, TESTING, TIMEOUT)
                        LogDebug.Log.e(LogPrefix + "TestProgress: Battery test result = " + result);
                        strOutput = (string)Application.Current.FindResource("SystemCheckupNoCheck");
                        break;
                }
            }
            else if (_strDeviceType.Equals(NETWORK_TYPE))
            {
                switch (result)
                {
                    case TestResult.PASS:
                        strOutput = (string)Application.Current.FindResource("SystemCheckupConnect");
                        break;

                    case TestResult.WARNING:
                        strOutput = (string)Application.Current.FindResource("SystemCheckupNeedAttention");
                        break;

                    case TestResult.FAILED:
                        strOutput = (string)Application.Current.FindResource("SystemCheckupNoConne");
                        break;

                    default:
                        //POSITIVE_RESULT(CANCELLED, NONE, NOT_SUPPORT, TESTING, TIMEOUT)
                        LogDebug.Log.e(LogPrefix + "TestProgress: Network test result = " + result);
                        strOutput = (string)Application.Current.FindResource("SystemCheckupNoCheck");
                        break;
                }
            }
            else
            {
                return (string)Application.Current.FindResource("SystemCheckupNoConne");
            }

            return strOutput;
        }

        #region Thread section

        /// <summary>
        /// Runs on the pool as the second init step. It puts every non-USB drive into a single
        /// DeviceTests, with three info entries per drive; two internal drives give six entries. It
        /// builds the battery list from battery captions and then raises DEVICE_INFO_READY.
        /// DiagErrorHandler later replaces both lists with the controller's own.
        /// </summary>
        private void ThreadGetDeviceType()
        {
            try
            {
                List<DiagDeviceInfo> lHDDInfo = new List<DiagDeviceInfo>();
                for (int i = 0; i < _WMIList.Count; i++)
                {
                    // Drives whose type is USB, in any letter case, are left out of the HDD list.
                    if (!(_WMIList[i].HardDriveType.Equals("USB", StringComparison.OrdinalIgnoreCase)))
                    {
                        lHDDInfo.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.SerialNumber, _WMIList[i].HardDriveSN));
                        lHDDInfo.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.Caption, _WMIList[i].HardDeviceName));
                        lHDDInfo.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.Size, _WMIList[i].HardDriveSize));
                    }
                }

                List<DeviceTests> lDeviceHDD = new List<DeviceTests>();
                lDeviceHDD.Add(new DeviceTests(lHDDInfo));
                List<MultiDevicesTests> lHDD = new List<MultiDevicesTests>();
                lHDD.Add(new MultiDevicesTests(lDeviceHDD, "HardDisk", false));
                _lHDDList = lHDD;

                //input from _GetBatteryInfo;
                List<string> lBatteryInfo = new List<string>();
                HardwareDeviceManager.GetDeviceBattery(ref lBatteryInfo);
                List<DiagDeviceInfo> lBatteryDeviceInfo = new List<DiagDeviceInfo>();
                for (int i = 0; i < lBatteryInfo.Count; i++)
                {
                    lBatteryDeviceInfo.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.Caption, lBatteryInfo[i]));
                }
                List<DeviceTests> lDiagList = new List<DeviceTests>();
                lDiagList.Add(new DeviceTests(lBatteryDeviceInfo));
                List<MultiDevicesTests> lBattery = new List<MultiDevicesTests>();
                lBattery.Add(new MultiDevicesTests(lDiagList, BATTERY_TYPE, false));
                _lBatteryList = lBattery;

                // Raised on the pool thread, so handlers that touch UI must marshal to the
                // dispatcher themselves.
                if (ErrorEvent != null)
                {
                    //Test Progress continues forever without device information Get correctly;continue to invoke, instead of invoking in the end          
                    ErrorEvent.Invoke(this, new ErrorEventArgs(ErrorType.DEVICE_INFO_READY));
                }

            }
            catch (Exception ex)
            {
                LogDebug.Log.e(LogPrefix + "ThreadGetDeviceType: Exception => " + ex.ToString());
            }
        }

        /// <summary>
        /// Passes straight through to the controller, so it requires the controller to exist.
        /// </summary>
        private List<MultiDevicesTests> GetAllTestItems()
        {
            List<MultiDevicesTests> output = _pDiagnosticController.GetAllTestItems();

            return output;
        }

        /// <summary>
        /// Keeps only the entries that match the requested group: the three network types count as
        /// Network. DeviceType.RAM, and any other value without a case, skips every filter, so
        /// every entry is kept.
        /// </summary>
        private List<MultiDevicesTests> GetSpecificTestItems(DeviceType deviceType)
        {
            List<MultiDevicesTests> input = GetAllTestItems();
            List<MultiDevicesTests> output = new List<MultiDevicesTests>();

            foreach (MultiDevicesTests mdt in input)
            {
                switch (deviceType)
                {
                    case DeviceType.HardDisk:
                        if (mdt.m_strDeviceType != HDD_TYPE)
                        {
                            continue;
                        }
                        break;

                    case DeviceType.BatteryManager:
                        if (mdt.m_strDeviceType != BATTERY_TYPE)
                        {
                            continue;
                        }
                        break;

                    case DeviceType.Network:
                        if ((mdt.m_strDeviceType != LAN_TYPE) && (mdt.m_strDeviceType != MOBILE_BROADBAND_TYPE) && (mdt.m_strDeviceType != WIFI_TYPE))
                        {
                            continue;
                        }
                        break;
                }

                output.Add(mdt);
            }

            return output;
        }

        /// <summary>
        /// Resets the progress of each entry in place; the list itself is not replaced.
        /// </summary>
        private void ClearPreviousTestResult(ref List<MultiDevicesTests> testList)
        {
            foreach (MultiDevicesTests mdt in testList)
            {
                mdt.ClearProgress();
            }
        }

        /// <summary>
        /// Applies default selections per device. SMART status, self test and wear level are
        /// selected when supported and the device is not USB. Random seek is selected when
        /// supported, unless a supported self test came earlier in the item list, so item order
        /// matters. Example: on a USB drive, only random seek is selected.
        /// </summary>
        private void FillHDDTestItems(ref MultiDevicesTests input)
        {
            //At this code, one class stands for one device, like HDD, network...
            foreach (DeviceTests dt in input.m_lDeviceList)
            {
                bool bIsUSB = false;
                foreach (DiagDeviceInfo ddi in dt.m_lDeviceInfo)
                {
                    // The first InterfaceType entry decides, with an exact, case-sensitive match
                    // on "USB"; if there is no such entry, the device counts as not USB.
                    if (ddi.m_key == DiagDeviceInfo.Key.InterfaceType)
                    {
                        if (!ddi.m_value.Equals("USB"))
                        {
                            break;
                        }
                        else
                        {
                            bIsUSB = true;
                            break;
                        }
                    }
                }

                bool bHDDSelfTestSupport = false;
                foreach (TestItem ti in dt.m_lTestItemList)
                {
                    //In this "for" loop, the tool will default select test items, including HDD_SMART_STATUS_TEST, HDD_SMART_SELF_TEST, and HDD_RANDOM_SEEK_TEST
                    switch (ti.m_strOptionName)
                    {
                        case HDD_SMART_STATUS_TEST:
                            if ((ti.m_bIsSupport) && (!bIsUSB))
                            {
                                ti.m_bSelectStatus = true;
                            }
                            break;

                        case HDD_SMART_SELF_TEST:
                            //Because the items are marked with event handler, while one occur, the other will be changed accordingly(Only one of these two is true)
                            if ((ti.m_bIsSupport) && (!bIsUSB))
                            {
                                ti.m_bSelectStatus = true;
                                ti.CustomizeSettingList[0].SetParameterValue(0);
                                bHDDSelfTestSupport = true;
                            }
                            break;

                        case HDD_RANDOM_SEEK_TEST:
                            //If SMART SelfTest is true, Random Seek Test will not be atuo-selected(bHDDSelfTestSupport is true in that case)
                            if ((ti.m_bIsSupport) && (!bHDDSelfTestSupport))
                            {
                                ti.m_bSelectStatus = true;
                            }
                            break;
                        case HDD_SMART_WEAR_LEVEL_TEST:
                            if ((ti.m_bIsSupport) && (!bIsUSB))
                            {
                                ti.m_bSelectStatus = true;
                            }
                            break;
                       
                    }
                }
                
            }
        }

        /// <summary>
        /// Selects connectivity and IP checks when supported, and ping only when runPing is true
        /// and ping is supported. It then clears this interface's nibble in the detail mask, so the
        /// nibble records failures only for interfaces that were prepared.
        /// </summary>
        private void FillNetworkTestItems(ref MultiDevicesTests input, bool runPing = true)
        {
            foreach (DeviceTests dt in input.m_lDeviceList)
            {
               

                //In this code, one class stands for one device, like HDD, network...
                foreach (TestItem ti in dt.m_lTestItemList)
                {
                    //In this "for" loop, the tool will default select test items, including "Connectivity Check", "IP Address Check" and "Ping Function Test"

                    switch (ti.m_strOptionName)
                    {
                        case NETWORK_CONNECTIVITY_CHECK:
                        case NETWORK_IPADDRESS_CHECK:
                            if (ti.m_bIsSupport)
                            {
                                ti.m_bSelectStatus = true;
                            }
                            break;
                        case NETWORK_PING_TEST:
                            if (runPing && ti.m_bIsSupport)
                            {
                                ti.m_bSelectStatus = true;
                            }
                            break;
                    }
                }
            }

            if (input.m_strDeviceType.Equals(LAN_TYPE))
            {
                _iNetworkDetailResult -= 0x000F;
            }
            else if (input.m_strDeviceType.Equals(WIFI_TYPE))
            {
                _iNetworkDetailResult -= 0x00F0;
            }
            else if (input.m_strDeviceType.Equals(MOBILE_BROADBAND_TYPE))
            {
                _iNetworkDetailResult -= 0x0F00;
            }
        }

        /// <summary>
        /// Reports the battery run as finished at 100% with result CANCELLED and resets the cancel
        /// flag. It runs on whichever thread calls it: the worker during the progress loop, or the
        /// UI thread in the final step.
        /// </summary>
        private void DoCancelBatteryTest(MultiDevicesTests mdt)
        {
            _bCancelBatteryTest = false;
            _enBatteryTestResult = TestResult.CANCELLED;

            TestProgressEvent.Invoke(this, new TestProgressEventArgs(mdt.m_strDeviceType, mdt.m_lDeviceList[0].m_strDeviceTypeForMulitDevice, mdt.m_lDeviceList[0].m_strDeviceCaptionForUI, "All", 100, 0, "", "", TestProgressEventArgs.TestStatus.DONE, true));
        }

        /// <summary>
        /// Battery runs never reach the controller. The first 0% report is sent on the caller's
        /// thread. A pool worker then reports 0, 33, 66 and 99 through the page dispatcher,
        /// sleeping half a second after each report and checking for cancellation. The verdict is
        /// computed on the UI thread from the device info. Exceptions, including those thrown
        /// inside the dispatched work, are logged, and no verdict is reported in that case.
        /// </summary>
        private void RunBatteryTest(MultiDevicesTests mdt)
        {
            //Report 0 percentage every time clicking the test of battery.
            if (TestProgressEvent != null)
            {
                TestProgressEvent.Invoke(this, new TestProgressEventArgs(mdt.m_strDeviceType, mdt.m_lDeviceList[0].m_strDeviceTypeForMulitDevice, mdt.m_lDeviceList[0].m_strDeviceCaptionForUI, "All", 0, 0, "", "", TestProgressEventArgs.TestStatus.RUNNING, true));
            }

            ThreadPool.QueueUserWorkItem(stateInfo =>
            {
                //Fake progress and test
                try
                {
                    for (int i = 0; i <= 3; i++)
                    {
                        // Invoke is synchronous, so the captured loop variable i still holds this
                        // iteration's value when the percentage i * 33 is computed.
                        _pDiagnosticCg.Dispatcher.Invoke(() =>
                        {
                            TestProgressEvent.Invoke(this, new TestProgressEventArgs(mdt.m_strDeviceType, mdt.m_lDeviceList[0].m_strDeviceTypeForMulitDevice, mdt.m_lDeviceList[0].m_strDeviceCaptionForUI, "All", (i * 33), 0, "", "", TestProgressEventArgs.TestStatus.RUNNING, true));
                        }, DispatcherPriority.ApplicationIdle);
                        Thread.Sleep(500);

                        if(_bCancelBatteryTest)
                        {
                            DoCancelBatteryTest(mdt);

                            return;
                        }
                    }

                    _pDiagnosticCg.Dispatcher.Invoke(() =>
                    {
                        if (_bCancelBatteryTest)
                        {
                            DoCancelBatteryTest(mdt);
                            return;
                        }

                        double dFull = 0;
                        double dNow = 0;
                        int iCycleCount = 0;
                        TestProgressEventArgs.TestStatus m_enFinalStatus = TestProgressEventArgs.TestStatus.PASSED;

                        foreach (DeviceTests dt in mdt.m_lDeviceList)
                        {
                            foreach (DiagDeviceInfo ddi in dt.m_lDeviceInfo)
                            {
                                string str = ddi.m_value;
                                if (ddi.m_key == DiagDeviceInfo.Key.FullChargedCapacity)
                                {
                                    // Takes the number before the first space, so "45000 mWh"
                                    // becomes 45000. A value with no space gives IndexOf -1,
                                    // Remove throws, and the worker's catch logs it.
                                    dFull = Convert.ToDouble(str.Remove(str.IndexOf(" ")));
                                }
                                else if (ddi.m_key == DiagDeviceInfo.Key.DesignCapacity)
                                {
                                    dNow = Convert.ToDouble(str.Remove(str.IndexOf(" ")));
                                }
                                else if (ddi.m_key == DiagDeviceInfo.Key.CycleCount)
                                {
                                    iCycleCount = Convert.ToInt32(str);
                                }
                            }
                        }

                        // This ratio divides the FullChargedCapacity value by the DesignCapacity
                        // value, despite the name dNow. For example, a full-charge value of
                        // 40 and a design value of 100 give 0.4, which is below 0.5. When
                        // dNow stays 0, the division gives infinity or NaN, and neither compares
                        // below 0.5, so the test passes.
                        if ((dFull / dNow) < 0.5)
                        {
                            // A low ratio alone is a WARNING until the cycle count reaches 1000.
                            // Example: a ratio of 0.4 with 300 cycles gives WARNING, and with 1200
                            // cycles gives FAILED.
                            if (iCycleCount < 1000)
                            {
                                m_enFinalStatus = TestProgressEventArgs.TestStatus.WARNING;
                                _enBatteryTestResult = TestResult.WARNING;
                            }
                            else
                            {
                                m_enFinalStatus = TestProgressEventArgs.TestStatus.FAILED;
                                _enBatteryTestResult = TestResult.FAILED;
                            }
                        }
                        else
                        {
                            _enBatteryTestResult = TestResult.PASS;
                        }

                        if (TestProgressEvent != null)
                        {
                            TestProgressEvent.Invoke(this, new TestProgressEventArgs(mdt.m_strDeviceType, mdt.m_lDeviceList[0].m_strDeviceTypeForMulitDevice, mdt.m_lDeviceList[0].m_strDeviceCaptionForUI, "All", 100, 0, "", "", m_enFinalStatus, true));
                        }

                        // The all-done handler has an empty body, so this call has no further
                        // effect.
                        DiagTestAllDoneHandler(this, new TestAllDoneEventArgs("All test done"));
                        
                    }, DispatcherPriority.ApplicationIdle);
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(LogPrefix + "RunBatteryTest: Exception => " + ex.ToString());
                }
            });

            return;
        }

        /// <summary>
        /// Looks only at selected items. The first item still NONE or TESTING returns TESTING at
        /// once, and the first CANCELLED item returns CANCELLED at once. TIMEOUT, FAILED and
        /// WARNING lower the result to WARNING, and scanning continues. Example: PASS, FAILED, PASS
        /// gives WARNING, but FAILED followed by TESTING gives TESTING. No selected item at all
        /// gives CANCELLED.
        /// </summary>
        private TestResult HDDTestResult(MultiDevicesTests input)
        {
            TestResult result = TestResult.PASS;

            bool bHddTested = false;
            foreach (DeviceTests dt in input.m_lDeviceList)
            {
                foreach (TestItem ti in dt.m_lTestItemList)
                {
                    if (ti.m_bSelectStatus)
                    {
                        bHddTested = true;

                        if ((ti.m_enTestResult == TestResult.NONE) || (ti.m_enTestResult == TestResult.TESTING))
                        {
                            LogDebug.Log.e(_strName + ", HDDTestResult: some test item(" + dt.m_strDeviceCaptionForUI + ": " + ti.m_strOptionName + ") are still in testing?");
                            return TestResult.TESTING;
                        }
                        else if (ti.m_enTestResult == TestResult.CANCELLED)
                        {
                            return TestResult.CANCELLED;
                        }
                        else if ((ti.m_enTestResult == TestResult.TIMEOUT) || (ti.m_enTestResult == TestResult.FAILED) || (ti.m_enTestResult == TestResult.WARNING))  //Wear Level old firmware modified to warning.
                        {
                            result = TestResult.WARNING;
                        }
                    }
                }
            }

            if (!bHddTested)
            {
                return TestResult.CANCELLED;
            }

            return result;
        }

        /// <summary>
        /// Each device starts at PASS and is scanned over its selected items. TESTING, CANCELLED or
        /// FAILED ends that device's scan. The device loop stops at the first device left at PASS;
        /// otherwise the last device's result is returned. An empty device list gives NONE.
        /// Example: device one fails its IP check and device two passes, so the result is PASS.
        /// </summary>
        private TestResult NetworkTestResult(MultiDevicesTests input)
        {
            TestResult result = TestResult.NONE;

            foreach (DeviceTests dt in input.m_lDeviceList)
            {
                result = TestResult.PASS;
                foreach (TestItem ti in dt.m_lTestItemList)
                {
                    if (ti.m_bSelectStatus)
                    {
                        if ((ti.m_enTestResult == TestResult.NONE) || (ti.m_enTestResult == TestResult.TESTING))
                        {
                            LogDebug.Log.e(_strName + ", NetworkTestResult: some test item(" + dt.m_strDeviceCaptionForUI + ": " + ti.m_strOptionName + ") are still in testing?");
                            result = TestResult.TESTING;
                            break;
                        }
                        else if (ti.m_enTestResult == TestResult.CANCELLED)
                        {
                            result = TestResult.CANCELLED;
                            break;
                        }
                        else if (ti.m_enTestResult != TestResult.PASS)
                        {
                            //At this code, on device class, like Lan, has three option.
                            if (input.m_strDeviceType.Equals(LAN_TYPE))
                            {
                                // A connectivity failure only sets its bit. The result stays PASS,
                                // and the scan goes on to the IP and ping items.
                                if (ti.m_strOptionName.Equals(NETWORK_CONNECTIVITY_CHECK))
                                {
                                    _iNetworkDetailResult = (_iNetworkDetailResult | 0x0002);
                                }
                                else if (ti.m_strOptionName.Equals(NETWORK_IPADDRESS_CHECK))
                                {
                                    _iNetworkDetailResult = (_iNetworkDetailResult | 0x0004);
                                    result = TestResult.FAILED;
                                }
                                else if (ti.m_strOptionName.Equals(NETWORK_PING_TEST))
                                {
                                    _iNetworkDetailResult = (_iNetworkDetailResult | 0x0008);
                                    result = TestResult.FAILED;
                                }
                            }
                            else if (input.m_strDeviceType.Equals(WIFI_TYPE))
                            {
                                if (ti.m_strOptionName.Equals(NETWORK_CONNECTIVITY_CHECK))
                                {
                                    _iNetworkDetailResult = (_iNetworkDetailResult | 0x0020);
                                }
                                else if (ti.m_strOptionName.Equals(NETWORK_IPADDRESS_CHECK))
                                {
                                    _iNetworkDetailResult = (_iNetworkDetailResult | 0x0040);
                                    result = TestResult.FAILED;
                                }
                                else if (ti.m_strOptionName.Equals(NETWORK_PING_TEST))
                                {
                                    _iNetworkDetailResult = (_iNetworkDetailResult | 0x0080);
                                    result = TestResult.FAILED;
                                }
                            }
                            else if (input.m_strDeviceType.Equals(MOBILE_BROADBAND_TYPE))
                            {
                                if (ti.m_strOptionName.Equals(NETWORK_CONNECTIVITY_CHECK))
                                {
                                    _iNetworkDetailResult = (_iNetworkDetailResult | 0x0200);
                                }
                                else if (ti.m_strOptionName.Equals(NETWORK_IPADDRESS_CHECK))
                                {
                                    _iNetworkDetailResult = (_iNetworkDetailResult | 0x0400);
                                    result = TestResult.FAILED;
                                }
                                else if (ti.m_strOptionName.Equals(NETWORK_PING_TEST))
                                {
                                    _iNetworkDetailResult = (_iNetworkDetailResult | 0x0800);
                                    result = TestResult.FAILED;
                                }
                            }

                            //If cannot connect network, we don't need to test follow test items or other device(some tests result are failed, but they are really need to realize if network are good)           
                            if (result == TestResult.FAILED)
                            {
                                break;
                            }
                        }
                    }
                }

                if (result == TestResult.PASS)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Matching is exact and case-sensitive on these seven texts; anything else, including
        /// NULL, Unknown, other casings or null, becomes NONE.
        /// </summary>
        private TestResult RecordResult2TestResult(string input)
        {
            TestResult result = TestResult.NONE;

            switch (input)
            {
                case "Testing":
                    result = TestResult.TESTING;
                    break;
                case "Timeout":
                    result = TestResult.TIMEOUT;
                    break;
                case "Warning":
                    result = TestResult.WARNING;
                    break;
                case "NotSupported":
                    result = TestResult.NOT_SUPPORT;
                    break;
                case "Pass":
                    result = TestResult.PASS;
                    break;
                case "Failed":
                    result = TestResult.FAILED;
                    break;
                case "Cancelled":
                    result = TestResult.CANCELLED;
                    break;

                default:
                    result = TestResult.NONE;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Fires every 2.5 s on a pool thread while the debounce timer runs. A pending device
        /// change first reruns connectivity and IP checks and forwards the stored event once. Then,
        /// under the timer lock, an unchanged availability restarts the wait, while a changed one
        /// stops the timer, updates the baseline and reruns the network tests.
        /// </summary>
        private void NetworkCheckTimer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            if (_pDiagnosticController == null)
            {
                return;
            }

            if (DeviceInfoUpdateEvent != null && _pNetworkChangedArgs != null && _bNetworkInfoNeedUpdate)
            {
                // Cleared before the test runs so that a later tick cannot forward the same event
                // a second time.
                _bNetworkInfoNeedUpdate = false;
                
                StartTest(_lNetworkList, false); //Force to run Connectivity check and IP address check, won't test Ping
                LogDebug.Log.d(LogPrefix + "NetworkCheckTimer_Elapsed: will send DeviceInfoUpdateEvent to update network info!!!!!!!!!!");
                DeviceInfoUpdateEvent(this, _pNetworkChangedArgs);
            }

            lock (_pNetworkCheckTimer)
            {
                if (_pDiagnosticController == null)
                {
                    return;
                }

                //A transitions of network status will trigger this event TWICE, so we check the network status twice with 2.5sec period.
                if (NetWorkStatus.IsNetworkAvailable() == _bNetworkAvailable)
                {
                    LogDebug.Log.d(LogPrefix + "NetworkCheckTimer_Elapsed: Keep to wait for real network changing! Status = " + _bNetworkAvailable);
                    // This call takes the lock already held here. Monitor locks are reentrant on
                    // the same thread, so it does not deadlock, and it resets the countdown.
                    TriggerNetworkCheck(); //cannot enter here in NO NETWORK situation.
                    return;
                }

                _pNetworkCheckTimer.Stop();
                _bNetworkAvailable = NetWorkStatus.IsNetworkAvailable(); //For the case: if network is plugged and unblugged in short time, the second time will NOT trigger NetworkAvailableChanged event! So we need to update network status here!
            }

            LogDebug.Log.d(LogPrefix + "NetworkCheckTimer_Elapsed: Network changing is sure! Status = " + _bNetworkAvailable);
            // Called outside the lock; it includes ping only when the network has just become
            // available.
            NetworkChangedHandler(_bNetworkAvailable);
        }

        /// <summary>
        /// Every call restarts the full 2.5 s wait, so a burst of triggers yields one tick 2.5 s
        /// after the last. Example: two availability events 1 s apart give a tick 3.5 s after the
        /// first.
        /// </summary>
        private void TriggerNetworkCheck()
        {
            lock (_pNetworkCheckTimer)
            {
                _pNetworkCheckTimer.Stop();
                _pNetworkCheckTimer.Interval = NETWORK_CHANGED_MONITOR_TIME; //2.5sec
                _pNetworkCheckTimer.Start();
            }
        }

        #endregion

        #region Event Handler section

        /// <summary>
        /// On NEED_ASYNC_LOADING it blocks the raising thread for three seconds, clears the tiles
        /// and refilters every device list from the controller. On the UI thread it then re-adds
        /// tiles, raises RELOAD and starts the network test. Every error, async loading included,
        /// is forwarded to ErrorEvent with its original source.
        /// </summary>
        private void DiagErrorHandler(object source, ErrorEventArgs e)
        {
            if (e.m_enErrorType == ErrorType.NEED_ASYNC_LOADING)
            {

                Thread.Sleep(3000); //wait for shake hands
                _lTileList.Clear();

                _lHDDList = GetSpecificTestItems(DeviceType.HardDisk);
                _lBatteryList = GetSpecificTestItems(DeviceType.BatteryManager);
                _lNetworkList = GetSpecificTestItems(DeviceType.Network);
                _lMemoryList = GetSpecificTestItems(DeviceType.RAM);

                //Adjust tiles order: HDD tile --> Memory tile --> Battery tile -->Network tile
                _pDiagnosticCg.Dispatcher.Invoke(() =>
                {
                    // Because of "Apply for review" function, diagnostic should not be visible in S mode environment and not include HDD
                    if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result() && _lHDDList != null && _lHDDList.Count > 0)
                    {
                        // Tiles are created once and reused, so a reload after Clear re-adds the
                        // same tile objects rather than new ones.
                        if (_pHDDTile == null)
                        {
                            _pHDDTile = new DiagnosticTile(this, DeviceType.HardDisk);
                        }

                        _lTileList.Add(_pHDDTile);
                    }

                    // Because of "Apply for review" function, diagnostic should not be visible in S mode environment and not include Memory
                    if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result() && _lMemoryList != null && _lMemoryList.Count > 0)
                    {
                        if (_pMemoryTile == null)
                        {
                            _pMemoryTile = new DiagnosticTile(this, DeviceType.RAM);
                        }

                        _lTileList.Add(_pMemoryTile);
                    }

                    // The battery tile has no S-mode or ARM exclusion; it depends only on a
                    // battery list being present.
                    if (_lBatteryList != null && _lBatteryList.Count > 0)
                    {
                        if (_pBatteryTile == null)
                        {
                            _pBatteryTile = new DiagnosticTile(this, DeviceType.BatteryManager);
                        }

                        _lTileList.Add(_pBatteryTile);
                    }

                    // Because of "Apply for review" function, diagnostic should not be visible in ARM environment and not include network check
                    if (!EnvironmentHelper._Instance.Get_IS_ARM_Result() && _lNetworkList != null && _lNetworkList.Count > 0)
                    {
                        if (_pNetworkTile == null)
                        {
                            _pNetworkTile = new DiagnosticTile(this, DeviceType.Network);
                        }

                        _lTileList.Add(_pNetworkTile);
                    }

                    if (PluginEvent != null)
                    {                        
                        PluginEvent(this, new PluginEventArgs(PluginEventType.RELOAD));
                    }

                    // Because of "Apply for review" function, diagnostic should not run network check in ARM environment
                    if (!EnvironmentHelper._Instance.Get_IS_ARM_Result())
                    {
                        StartTest(_lNetworkList); //One by one in ONE thread
                    }
                    
                });

                // Only the first async load sends the UI reload event; later loads rely on the
                // RELOAD PluginEvent raised above.
                if (_isComplete == false)
                {
                    _isComplete = true;
                    SendReloadEvent(ACCPlugin.PluginType.UI);
                }
            }

            if (ErrorEvent != null)
            {
                ErrorEvent(source, e);
            }
            
        }

        /// <summary>
        /// Combines the controller's per-item progress into one figure. For HDD, the updated
        /// progress of every HDD test list is summed without dividing. For network, each other
        /// interface's stored total plus this interface's updated value are summed and divided by
        /// the number of available network devices. Example: values of 60, 100 and 0 across three
        /// devices give 160 / 3, about 53.3. Other types are logged and dropped; battery progress
        /// is raised directly by RunBatteryTest.
        /// </summary>
        private void DiagTestProgressHandler(object source, TestProgressEventArgs e)
        {
            float progress = 0;

            //DiagnosticManager must calculate the total progress
            if (e.m_strDeviceType == HDD_TYPE)
            {
                foreach (MultiDevicesTests mdt in _lHddTestList)
                {
                    progress += mdt.UpdateProgress(e.m_strDeviceTypeForMultiDevice, e.m_strFunctionType, e.m_fPercentage, e.m_enTestStatus);
                }

            }
            else if (e.m_strDeviceType == LAN_TYPE || e.m_strDeviceType == WIFI_TYPE || e.m_strDeviceType == MOBILE_BROADBAND_TYPE)
            {
                foreach (MultiDevicesTests mdt in _lNetworkTestList)
                {
                    if (mdt.m_strDeviceType != e.m_strDeviceType)
                    {
                        progress += mdt.m_fTotalProgress;
                    }
                    else
                    {
                        progress += mdt.UpdateProgress(e.m_strDeviceTypeForMultiDevice, e.m_strFunctionType, e.m_fPercentage, e.m_enTestStatus);
                    }
                }

                progress /= _lNetworkList.Count;
                
            }
            else
            {
                LogDebug.Log.e(_strName + ", DiagTestProgressHandler: invalid device type: " + e.m_strDeviceType);
                return;
            }


            //send to UI;
            if (TestProgressEvent != null)
            {
                // The incoming event object is changed in place and raised again, so the
                // controller's object now carries the aggregated value.
                e.m_fPercentage = progress;
                e.m_strFunctionType = "All";
                TestProgressEvent(source, e);
            }
        }

        private void DiagTestAllDoneHandler(object source, TestAllDoneEventArgs e)
        {
        }

        /// <summary>
        /// An HDD change refreshes the list only on disconnect and is always forwarded. Battery and
        /// memory changes refresh their lists and are forwarded. Network changes refresh the list,
        /// are relabelled as NETWORK_TYPE and are held for the debounce tick instead of being
        /// forwarded now.
        /// </summary>
        private void DeviceInfoUpdate(object source, DeviceInfoUpdateEventArgs e)
        {
            if (e.m_DeviceType.Equals(HDD_TYPE))
            {
                if (e.m_ChangedStatus == ChangedStatus.DISCONNECTED)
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
            else if (e.m_DeviceType.Equals(LAN_TYPE) || e.m_DeviceType.Equals(WIFI_TYPE) || e.m_DeviceType.Equals(MOBILE_BROADBAND_TYPE))
            {
                _lNetworkList = GetSpecificTestItems(DeviceType.Network);

                e.m_DeviceType = NETWORK_TYPE;
                _pNetworkChangedArgs = e;
                _bNetworkInfoNeedUpdate = true;
            }

            // Because of that relabelling, every network-interface change reaches this check. An
            // event that already arrives as NETWORK_TYPE also restarts the timer, but is not
            // stored for forwarding.
            if (e.m_DeviceType.Equals(NETWORK_TYPE)) //Network needs to check twice to make sure network won't change again.
            {
                LogDebug.Log.d(LogPrefix + "DeviceInfoUpdate: network info changed! ~~~");
                TriggerNetworkCheck();
            }
        }

        /// <summary>
        /// Ping is included only when the network is now available; a disconnect reruns only the
        /// connectivity and IP checks.
        /// </summary>
        private void NetworkChangedHandler(bool bConnect)
        {
            LogDebug.Log.d(LogPrefix + "NetworkChangedHandler: network status changed!!!!!!!!!!!!!!");
            StartTest(_lNetworkList, bConnect);
        }

        /// <summary>
        /// Only restarts the debounce timer; the availability itself is read again on the tick.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            TriggerNetworkCheck();
        }
        #endregion
    }
}
