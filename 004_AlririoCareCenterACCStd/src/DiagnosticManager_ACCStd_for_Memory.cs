/*
 * Runs hardware checkups for disks, memory, battery and network through a
 * DiagnosticController_Memory, and keeps each verdict in in-memory caches and in a local INI
 * section. The constructor wires the controller's events and starts a threading timer whose first
 * three ticks stagger controller setup and a basic disk and battery scan. The controller's
 * InitComplete error event then replaces those basic lists with full test items. Callers take a
 * list from GetSpecificDeviceInfo and pass it to StartTest, which clears old progress, selects
 * default test items and hands the list to the controller. Progress events are summed, and at
 * exactly 100 the verdict is worked out, recorded per serial number and sent over a pipe. Network
 * availability changes are debounced by a second timer that reruns the network tests, and Release
 * undoes the wiring.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;

using Alririo.CareCenter.ACCEvents;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.HDDType;
using Alririo.CareCenter.Diagnostic;
using Alririo.CareCenter.ACCUIElements;
using System.Windows.Forms;
using Alririo.CareCenter.ACCTuneUpPlg;

namespace Alririo.CareCenter.ACCStd
{
    /// <summary>
    /// Used as one shared object through Instance. HDDTesting and RAMTesting are static, so they
    /// are shared by every instance. The three public delegate fields are plain fields, so callers
    /// assign or combine handlers on them directly.
    /// </summary>
    public class DiagnosticManager_ACCStd_for_Memory
    {
        /// <summary>
        /// Picks which cached device list a caller wants. Unknown matches no list in
        /// GetSpecificDeviceInfo, which then returns null. In GetSpecificTestItems, Unknown matches
        /// no case, so every item passes the filter.
        /// </summary>
        public enum DeviceType
        {
            Unknown,
            HardDisk,
            BatteryManager,
            Network,
            RAM
        }

        //HDD test items
        private const string HDD_SMART_SELF_TEST         = "SMART SelfTest";
        /// <summary>
        /// These option names must equal TestItem.m_strOptionName exactly, case included, because
        /// FillHDDTestItems switches on them. The threshold test name has no case in that switch,
        /// so an item with that name keeps whatever selection it already had.
        /// </summary>
        private const string HDD_SMART_STATUS_TEST       = "SMART Status Test";
        private const string HDD_SMART_THRESHOLD_TEST    = "SMART Threshold Test";
        private const string HDD_RANDOM_SEEK_TEST        = "Random Seek Test";
        private const string HDD_SMART_WEAR_LEVEL_TEST   = "SMART Wear Level Test";
        //Network test items
        private const string NETWORK_CONNECTIVITY_CHECK  = "Connectivity Check";
        /// <summary>
        /// Matched exactly in FillNetworkTestItems. The ping item is the only one whose selection
        /// also depends on the runPing argument.
        /// </summary>
        private const string NETWORK_IPADDRESS_CHECK     = "IP Address Check";
        private const string NETWORK_PING_TEST           = "Ping Function Test";
        //Network check delay ms
        private const int NETWORK_CHANGED_MONITOR_TIME = 2500;
        //The names and the resource for Diagnostic
        private static string _strName = (string)System.Windows.Application.Current.FindResource("Checkup_Title");

        /// <summary>
        /// ErrorEvent gets the Diagnostic_BasicDeviceInfo notice raised by ThreadGetDeviceType and
        /// every controller error passed on by DiagErrorHandler. TestProgressEvent is raised in
        /// this class only by DoCancelBatteryTest. DeviceInfoUpdateEvent is raised at once for
        /// disk, battery and memory changes, but for network changes only when the debounce timer
        /// fires.
        /// </summary>
        public ErrorTypeHandler ErrorEvent;
        public TestProgressEventHandler TestProgressEvent;
        public DeviceInfoUpdateEventArgsHandler DeviceInfoUpdateEvent;
        /// <summary>
        /// Prefix put in front of most log lines from this class, so its entries can be found in
        /// the shared log.
        /// </summary>
        private static string LogPrefix = "DiagnosticManager_ACCStd, ";
        /// <summary>
        /// Set when StartTest gets a disk list. Cleared by StopTest, and also when
        /// GetFinalTestResult reaches a disk entry. Being static, the flag is shared across all
        /// instances.
        /// </summary>
        public static bool HDDTesting = false;
        public static bool RAMTesting = false;
        private bool _bHDDLaunchByCortana = false;
        public bool getHDDLaunchByCortana()
        {
            return _bHDDLaunchByCortana;
        }
        public void setHDDLaunchByCortana(bool bLaunchByCortana)
        {
            _bHDDLaunchByCortana = bLaunchByCortana;
        }

        private bool _bBatteryLaunchByCortana = false;
        public bool getBatteryLaunchByCortana()
        {
            return _bBatteryLaunchByCortana;
        }
        public void setBatteryLaunchByCortana(bool bLaunchByCortana)
        {
            _bBatteryLaunchByCortana = bLaunchByCortana;
        }

        private bool _bMemoryLaunchByCortana = false;
        public bool getMemoryLaunchByCortana()
        {
            return _bMemoryLaunchByCortana;
        }
        public void setMemoryLaunchByCortana(bool bLaunchByCortana)
        {
            _bMemoryLaunchByCortana = bLaunchByCortana;
        }
        /// <summary>
        /// Timer for staged start-up. It is created with no schedule and first armed by the
        /// constructor. CallbackMethod_ACCStd disposes it on tick 3, and Release disposes it as
        /// well.
        /// </summary>
        private System.Threading.Timer _specialInitial_;
        /// <summary>
        /// Tick counter that picks the start-up stage in CallbackMethod_ACCStd. Only the
        /// constructor sets it to zero, so rescheduling through DiagnosticCgInitialFinish goes on
        /// from the current count.
        /// </summary>
        private int _count = 0;
        private bool _isComplete = false;
        /// <summary>
        /// #region singleton
        /// </summary>
        #region singleton
        private static DiagnosticManager_ACCStd_for_Memory _pDiagnosticManager_ACCStd = null;
        private static object _pInstanceLock = new object();
        /// <summary>
        /// Lazily creates the shared object. Because the constructor also writes the static field,
        /// the instance constructed most recently is the one Instance returns.
        /// </summary>
        public static DiagnosticManager_ACCStd_for_Memory Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the field is set, and
                // the inner test stops two threads from both constructing. The constructor takes
                // the same lock again, which is allowed because monitors are reentrant for the
                // owning thread.
                if (_pDiagnosticManager_ACCStd == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pDiagnosticManager_ACCStd == null)
                        {
                            _pDiagnosticManager_ACCStd = new DiagnosticManager_ACCStd_for_Memory();
                        }
                    }
                }
                return _pDiagnosticManager_ACCStd;
            }
        } 

        
        #endregion singleton

        #region var

        //List which has a range of device test items
        private List<MultiDevicesTests> _lHDDList = null;
        /// <summary>
        /// Device lists with their test items, one per kind. They start null. ThreadGetDeviceType
        /// fills the disk and battery lists with basic entries, and DiagErrorHandler and
        /// DeviceInfoUpdate later replace them with the controller's items.
        /// </summary>
        private List<MultiDevicesTests> _lNetworkList = null;
        private List<MultiDevicesTests> _lMemoryList = null;
        private List<MultiDevicesTests> _lBatteryList = null;
        //Timer and flag for network
        private System.Timers.Timer _pNetworkCheckTimer = new System.Timers.Timer();
        //Flag for Raid0
        protected bool _bIsRaid0 = false;
        //HDD
        private Dictionary<string, TestResult> _dictHDDResult = new Dictionary<string, TestResult>();
        /// <summary>
        /// Caches keyed by the trimmed serial number, with the empty string as the key when there
        /// is no serial. Entries are added by RecordTestResult, or filled from the INI on the first
        /// GetRecordResult or GetRecordTime lookup.
        /// </summary>
        private Dictionary<string, DateTime> _dictHDDTestTime = new Dictionary<string, DateTime>();
        /// <summary>
        /// Time stamp taken on every disk or memory progress event. It is passed to
        /// RecordTestResult as the cached test time.
        /// </summary>
        protected DateTime _tLastCheckTime;

        //Battery
        private bool _bCancelBatteryTest = false;
        /// <summary>
        /// Verdict of a battery run as seen by GetFinalTestResult. DoCancelBatteryTest sets it to
        /// Cancelled. It is separate from _enBatteryResult, which holds the recorded result.
        /// </summary>
        private TestResult _enBatteryTestResult;

        //Recorded results and times
        private TestResult _enBatteryResult;
        /// <summary>
        /// None or DateTime.MinValue here means nothing is loaded yet. The m_en... and m_dt...
        /// properties then read the INI before they return.
        /// </summary>
        private TestResult _enNetworkResult;
        private TestResult _enMemoryResult;
        private DateTime _dtBatteryTestTime = DateTime.MinValue;
        private DateTime _dtNetworkTestTime = DateTime.MinValue;
        private DateTime _dtMemoryTestTime = DateTime.MinValue;

        //Test flag
        private List<MultiDevicesTests> _lHddTestList = null;
        /// <summary>
        /// The list last passed to StartTest for each kind. DiagTestProgressHandler sums disk
        /// progress over every entry of _lHddTestList, but reads only the first entry of
        /// _lMemoryTestList.
        /// </summary>
        private List<MultiDevicesTests> _lBatteryTestList = null;
        private List<MultiDevicesTests> _lNetworkTestList = null;
        private List<MultiDevicesTests> _lMemoryTestList = null;
        //only for Tile in ACCStdUI
        List<object> _lTileList = new List<object>();

        //Network changed - for delay update network info
        private DeviceInfoUpdateEventArgs _pNetworkChangedArgs = null;
        /// <summary>
        /// DeviceInfoUpdate stores the latest network change arguments and sets the flag.
        /// NetworkCheckTimer_Elapsed clears the flag, reruns the network tests and forwards the
        /// stored arguments once.
        /// </summary>
        private bool _bNetworkInfoNeedUpdate = false;
        /// <summary>
        /// Last confirmed network availability. It is the baseline the debounce timer compares
        /// against, and GetFinalTestResult forces a network verdict to Failed while it is false.
        /// </summary>
        private bool _bNetworkAvailable = false;

        /// <summary>
        /// Null until the constructor creates it and null again after Release. Release, the timer
        /// callbacks and NetworkCheckTimer_Elapsed test for null before they touch it.
        /// </summary>
        private DiagnosticController_Memory _pDiagnosticController = null;
        #endregion var

        #region class

        //read write to ini - record test result.
        private ReadWriteIni _pReadWriteIni = new ReadWriteIni();
        /// <summary>
        /// INI key layout: every value sits in section PC_Checkup under a prefix plus the device
        /// type, with "_" and the serial appended when there is one. For example, disk serial X1
        /// uses Result_HardDisk_X1 and Time_HardDisk_X1, and battery uses Result_BatteryManager.
        /// </summary>
        private string RecordSection = "PC_Checkup";
        private string RecordResultPrefix = "Result_";
        private string RecordTimePrefix = "Time_";

        // should refer to DiagDevice.m_strDeviceType if adding any new device type.
        public string HDD_TYPE = "HardDisk";
        /// <summary>
        /// These strings are compared with m_strDeviceType and m_DeviceType values. The three
        /// adapter types are handled as one network kind. Recording and the UI text lookup use
        /// NETWORK_TYPE instead of the adapter types.
        /// </summary>
        public string NETWORK_TYPE = "Network";
        public string LAN_TYPE = "Ethernet Interface Card";
        public string WIFI_TYPE = "WiFi Interface Card";
        public string MOBILE_BROADBAND_TYPE = "Mobile Broadband Device";
        public string BATTERY_TYPE = "BatteryManager";
        public string Memory_TYPE = "RAM";
        
        

        /// <summary>
        /// LoadResource sets _pLanguageResource to null, so m_pLanguageResource returns null after
        /// construction. Only the brand style dictionary is loaded.
        /// </summary>
        ResourceDictionary _pLanguageResource = new ResourceDictionary();
        ResourceDictionary _pBrandResource = new ResourceDictionary();
        #endregion

        /// <summary>
        /// Construction order matters. The static instance is set first, then styles are loaded,
        /// then the controller is created and its four events are hooked. Only after that do the
        /// staged timer start and the network baseline get read. Exceptions after LoadResource are
        /// logged, not thrown, so the object can exist with the controller only partly set up.
        /// </summary>
        public DiagnosticManager_ACCStd_for_Memory()
        {
            #region singleton

            lock (_pInstanceLock)
            {
                // A directly constructed instance becomes the one Instance returns from then on.
                _pDiagnosticManager_ACCStd = this;
                #endregion singleton
                LoadResource();
                try
                {

                    // The field is always null in a fresh instance, so the controller is created
                    // once per construction.
                    if (_pDiagnosticController == null)
                    {
                        _pDiagnosticController = new DiagnosticController_Memory();
                        _pDiagnosticController.ErrorEvent += new ErrorTypeHandler(this.DiagErrorHandler);
                        _pDiagnosticController.TestProgressEvent += new TestProgressEventHandler(this.DiagTestProgressHandler);
                        _pDiagnosticController.TestAllDoneEvent += new TestAllDoneEventHandler(this.DiagTestAllDoneHandler);
                        _pDiagnosticController.DeviceInfoUpdateEvent += new DeviceInfoUpdateEventArgsHandler(this.DeviceInfoUpdate);
                        _count = 0;
                        LogDebug.Log.i("[Checkup] GetUITiles() TimerCallback(CallbackMethod)");
                        // A Timer built with only a callback has no due time and no period, so it
                        // does not fire until Change arms it. With Change(500, 1000), the first
                        // tick comes after 500 ms and later ticks every second.
                        _specialInitial_ = new System.Threading.Timer(this.CallbackMethod_ACCStd);
                        _specialInitial_.Change(500, 1000);  // wait for diagnostic page open

                        if (_bHDDLaunchByCortana && _bBatteryLaunchByCortana)
                        {
                            DiagnosticCgInitialFinish();
                        }
                    }

                    // Check the network status
                    _bNetworkAvailable = (NetWorkStatus.IsNetworkAvailable(0, false)) ? true : false;
                    // Register the Network Status change event
                    _pNetworkCheckTimer.Elapsed += new System.Timers.ElapsedEventHandler(NetworkCheckTimer_Elapsed);
                    // NetworkChange is static, so this subscription keeps the instance reachable
                    // until Release removes the handler. Every availability change only restarts
                    // the debounce timer.
                    System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e("[Checkup GetUITiles] " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Reschedules the staged start-up timer to 500 ms and then every second. The tick count is
        /// not reset, so stages that have already run are not repeated.
        /// </summary>
        public void DiagnosticCgInitialFinish()
        {
            _specialInitial_.Change(500, 1000);
        }

        /// <summary>
        /// Runs on a thread-pool thread for each start-up tick. Tick 1 queues the first controller
        /// setup step. Tick 2 scans disks and batteries directly. Tick 3 waits 250 ms, queues the
        /// second setup step and disposes the timer. Later ticks do nothing, and any exception is
        /// logged.
        /// </summary>
        private void CallbackMethod_ACCStd(Object State)
        {
            try
            {
                #region test
                _count++;
                LogDebug.Log.i("[Checkup] CallbackMethod _count=" + _count);
                #endregion

                if (_pDiagnosticController == null)
                {
                    LogDebug.Log.i("[Checkup] CallbackMethod _pDiagnosticController=null");

                    return;
                }
                // The setup calls go through ThreadPool, so a slow controller setup does not hold
                // the timer thread.
                if (_count == 1)
                {


                    #region Special initial for _pADSPlgSimpleCtl is controlled by ACCStdMain.
                    ThreadPool.QueueUserWorkItem(stateInfo =>
                    {
                        _pDiagnosticController.Initial_pADSPlgSimpleCtl();
                    });
                    #endregion
                }
                else if (_count == 3)
                {


                    #region Special initial for _pDeviceDiagnoser is controlled by ACCStd Main
                    // Gives the tick-2 scan, which started about a second earlier, a short extra
                    // margin before the device diagnoser is set up.
                    System.Threading.Thread.Sleep(250);
                    ThreadPool.QueueUserWorkItem(stateInfo =>
                    {
                        _pDiagnosticController.Initial_pDeviceDiagnoser();
                    });
                    #endregion
                    // Disposing stops further ticks, so the start-up sequence runs only once per
                    // timer.
                    _specialInitial_.Dispose();
                }
                else if (_count == 2)
                {
                    // Runs on the timer thread itself, not queued, so its ErrorEvent notice is
                    // raised from that thread.
                    ThreadGetDeviceType();
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[checkup] CallbackMethod ex=" + ex.ToString());
            }
        }

        #region public methods

        /// <summary>
        /// ACCStd only call: *ACCStd(Semi) - Release(release SDK)
        /// </summary>
        public void Release()
        {
            // Undo order: stop the network timer, dispose the start-up timer, remove the four
            // controller handlers, release the controller and set the field to null. Then the
            // NetworkChange handler is removed. Removing with a new delegate works because
            // delegates with the same target and method compare equal. Returns at once if the
            // controller is already null, so a second call does nothing.
            try
            {
                LogDebug.Log.i("[Checkup] DiagnosticManager Release Starts");
                if (_pDiagnosticController == null)
                {
                    return;
                }
                // The lock matches the one in NetworkCheckTimer_Elapsed and TriggerNetworkCheck,
                // so the timer cannot be restarted halfway through this stop.
                lock (_pNetworkCheckTimer)
                {
                    _pNetworkCheckTimer.Stop();
                }
                LogDebug.Log.i("[Checkup] _specialInitial Release");
                _specialInitial_.Dispose();
                _pDiagnosticController.ErrorEvent -= new ErrorTypeHandler(this.DiagErrorHandler);
                _pDiagnosticController.TestProgressEvent -= new TestProgressEventHandler(this.DiagTestProgressHandler);
                _pDiagnosticController.TestAllDoneEvent -= new TestAllDoneEventHandler(this.DiagTestAllDoneHandler);
                _pDiagnosticController.DeviceInfoUpdateEvent -= new DeviceInfoUpdateEventArgsHandler(this.DeviceInfoUpdate);
                _pDiagnosticController.Release();
                // Once this is null, a timer tick that was already queued returns early instead of
                // starting tests.
                _pDiagnosticController = null;
                System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

                LogDebug.Log.i("[Checkup] DiagnosticManager Release Ends");
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[Checkup] DiagnosticManager Release ex=" + ex.ToString());
            }
        }

        /// <summary>
        /// It's used to get a specific device test list.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public List<MultiDevicesTests> GetSpecificDeviceInfo(DeviceType deviceType)
        {
            // Returns the cached list itself, not a copy, so callers share the objects that
            // StartTest later changes. The result is null before the lists are built, and null for
            // Unknown.
            List<MultiDevicesTests> lSpecificList = null;

            switch (deviceType)
            {
                case DeviceType.HardDisk:
                    lSpecificList = _lHDDList;
                    break;
                case DeviceType.Network:
                    lSpecificList = _lNetworkList;
                    break;
                case DeviceType.BatteryManager:
                    lSpecificList = _lBatteryList;
                    break;
                case DeviceType.RAM:
                    lSpecificList = _lMemoryList;
                    break;
            }

            return lSpecificList;
        }


        /// <summary>
        /// It's used to start the test according to a specific test list.
        /// </summary>
        /// <param name="testList"></param>
        /// <returns></returns>
        public bool StartTest(List<MultiDevicesTests> testList, bool runPing = true)
        {
            //Get device type from testList
            if (testList == null || testList.Count == 0)
            {
                // Null or empty input counts as success and never reaches the controller.
                LogDebug.Log.d(LogPrefix + "StartTest: the input test list is null or empty, just return!");
                return true;
            }

            // ClearProgress must run first, so old progress and results do not add into this run's
            // totals or verdicts.
            ClearPreviousTestResult(ref testList);
            // Only the first entry decides which stored test list and which static flag are set. A
            // list that mixes kinds is remembered under the kind of its first entry.
            string deviceType = testList.First().m_strDeviceType;
            if (deviceType.Equals(this.HDD_TYPE))
            {
                _lHddTestList = testList;
                HDDTesting = true;
            }
            else if (deviceType.Equals(this.BATTERY_TYPE))
            {
                _lBatteryTestList = testList;
            }
            else if (deviceType.Equals(this.LAN_TYPE) ||
                     deviceType.Equals(this.WIFI_TYPE) ||
                     deviceType.Equals(this.MOBILE_BROADBAND_TYPE))
            {
                _lNetworkTestList = testList;
            }
            else if (deviceType.Equals(this.Memory_TYPE))
            {
                _lMemoryTestList = testList;
                RAMTesting = true;
            }

            //Fill test items
            //As for now, just fill test items for HDD(CR: 00011768)
            for (int i = 0; i < testList.Count; i++)
            {
                // Default items are selected per entry, by that entry's own type. Battery and
                // memory entries keep the selection they came with.
                MultiDevicesTests just_tmp_MultiDevicesTests = testList[i];
                if (just_tmp_MultiDevicesTests.m_strDeviceType.Equals(this.HDD_TYPE))
                {
                    FillHDDTestItems(ref just_tmp_MultiDevicesTests);
                }
                else if (just_tmp_MultiDevicesTests.m_strDeviceType.Equals(this.LAN_TYPE) ||
                         just_tmp_MultiDevicesTests.m_strDeviceType.Equals(this.WIFI_TYPE) ||
                         just_tmp_MultiDevicesTests.m_strDeviceType.Equals(this.MOBILE_BROADBAND_TYPE))
                {
                    FillNetworkTestItems(ref just_tmp_MultiDevicesTests, runPing);
                }
            }

            // Any exception from the controller is thrown to the caller. The return value is true
            // on every path that returns.
            _pDiagnosticController.StartTest(testList);

            return true;
        }

        /// <summary>
        /// It's used to stop the test according to a specific test list.
        /// </summary>
        /// <param name="testList"></param>
        public void StopTest(List<MultiDevicesTests> testList)
        {
            //Get device type from testList
            string deviceType = testList.First().m_strDeviceType;
            
            // For battery the run is reported cancelled, and the controller is told to stop.
            if (deviceType.Equals(BATTERY_TYPE))
            {
                // Battery stop needs no result work, so it returns early. DoCancelBatteryTest sets
                // the cancel flag back to false right away and reports a finished, cancelled run
                // before the controller is told to stop. First() throws when the list is null or
                // empty.
                _bCancelBatteryTest = true;
                DoCancelBatteryTest(testList.First());
                _pDiagnosticController.StopTest(testList);
                return;
            }
            else if (deviceType.Equals(HDD_TYPE))
            {
                // The running flags are cleared before the controller stops, so readers see "not
                // testing" even while the stop is still going on.
                HDDTesting = false;
            }
            else if (deviceType.Equals(Memory_TYPE))
            {
                RAMTesting = false;
            }

            _pDiagnosticController.StopTest(testList);
        }

        /// <summary>
        /// It's used to get the final test result.
        /// 1. TestResult.Warning: if any test item returns warning.
        /// 2. TestResult.Pass: the test result is neither TestResult.Warning nor TestResult.Warning.
        /// </summary>
        /// <param name="testList"></param>
        /// <returns></returns>
        public TestResult GetFinalTestResult(List<MultiDevicesTests> testList)
        {
            // Starts at None, so a list with no entries, or only entries of unknown type, yields
            // None.
            TestResult tmpFinalTestResult = TestResult.None;

            foreach (MultiDevicesTests mdt in testList)
            {
                // The first disk, battery or memory entry ends the loop and decides the result
                // alone. Only network entries are combined across the list.
                if (mdt.m_strDeviceType == HDD_TYPE)
                {
                    HDDTesting = false;
                    return HDDTestResult(mdt);
                }
                else if (mdt.m_strDeviceType == LAN_TYPE ||
                         mdt.m_strDeviceType == WIFI_TYPE ||
                         mdt.m_strDeviceType == MOBILE_BROADBAND_TYPE)
                {
                    TestResult tempresult = NetworkTestResult(mdt);
                    // Once a network entry gives Pass, later entries are ignored. Otherwise the
                    // latest entry wins. For example, Failed then Pass gives Pass, and Pass then
                    // Failed stays Pass. While the network is marked unavailable, every combined
                    // value is forced to Failed.
                    if (tmpFinalTestResult != TestResult.Pass)
                    {
                        tmpFinalTestResult = (_bNetworkAvailable) ? tempresult : TestResult.Failed;
                    }
                }
                else if (mdt.m_strDeviceType == BATTERY_TYPE)
                {
                    // Returns the value DoCancelBatteryTest stored, not a value computed from the
                    // items.
                    return _enBatteryTestResult;
                }
                else if (mdt.m_strDeviceType == Memory_TYPE)
                {
                    RAMTesting = false;
                    return MemoryTestResult(mdt);
                }
            }

            return tmpFinalTestResult;
        }

        /// <summary>
        /// It's used to get recorded test result for HDD/Battery/Network devices.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public TestResult GetRecordResult(string deviceType)
        {
            // With an empty serial, the disk lookup uses the key HardDisk and the cache key "".
            return GetRecordResult(deviceType, string.Empty);
        }

        /// <summary>
        /// It's used to get recorded test result for a specific device.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public TestResult GetRecordResult(string deviceType, string serialNumber)
        {
            // Trimming makes " X1 " and "X1" share one cache entry and one INI key. A null serial
            // throws here.
            serialNumber = serialNumber.Trim();
            if (deviceType.Equals(HDD_TYPE))
            {
                try
                {
                    // A missing key throws KeyNotFoundException, which is logged at debug level.
                    // The code then falls through to the INI read.
                    return _dictHDDResult[serialNumber];
                }
                catch (Exception e)
                {
                    LogDebug.Log.d(LogPrefix + "GetRecordResult: No content for " + serialNumber, e);
                }

                string resultStr;
                string section = HDD_TYPE;
                // The INI key holds the serial only when there is one, matching the key
                // RecordTestResult writes.
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    section = section + "_" + serialNumber;
                }
                lock (_pReadWriteIni)
                {
                    // INI access is serialised on the reader object, the same lock that
                    // RecordTestResult and the properties take.
                    resultStr = _pReadWriteIni.GetIni(RecordSection, RecordResultPrefix + section, ReadWriteIni.IniLocation._LOCAL);
                }

                TestResult result = RecordResult2TestResult(resultStr);
                // Caches even a None result, so later calls for this serial never read the INI
                // again.
                _dictHDDResult[serialNumber] = result;
                return result;
            }
            else if (deviceType.Equals(BATTERY_TYPE))
            {
                // Battery and network go through the lazy properties. Memory and other types match
                // no branch and give None.
                return m_enBatteryResult;
            }
            else if (deviceType.Equals(NETWORK_TYPE))
            {
                return m_enNetworkResult;
            }

            return TestResult.None;
        }

        /// <summary>
        /// It's used to get recorded test time for HDD/Battery/Network devices.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public DateTime GetRecordTime(string deviceType)
        {
            return GetRecordTime(deviceType, string.Empty);
        }

        /// <summary>
        /// It's used to get the drive list from the diagnostic devices, NVMe and Optane drives kept apart.
        /// </summary>
        /// <returns></returns>
        public List<HDDDeviceInfo> GetHDDInformation_Detail_Version()
        {
            // Builds one entry per customize string of every controller device. This version gives
            // NVMe and Optane their own drive types, which GetHDDInformation folds into HDD and
            // SSD.
            LogDebug.Log.i("[AccStd] GetHDDInformation_Detail_Version() start!");
            List<HDDDeviceInfo> lDeviceInfo = new List<HDDDeviceInfo>();
            // Both null checks read the controller's static instance, while the device list below
            // is read from this object's own controller field.
            if (DiagnosticController_Memory._DiagnosticControllerInstance == null)
            {
                LogDebug.Log.i("[AccStd] GetHDDInformation_Detail_Version() _DiagnosticControllerInstance is null");
                return lDeviceInfo;
            }
            if (DiagnosticController_Memory._DiagnosticControllerInstance._Devices == null)
            {
                LogDebug.Log.i("[AccStd] GetHDDInformation_Detail_Version() _DiagnosticControllerInstance._Devices is null");
                return lDeviceInfo;
            }

            // The device list is the controller's own list, so changes the controller makes while
            // this loop runs affect the enumeration.
            List<DiagnosticPlugin.Device> lDevices = _pDiagnosticController._Devices;
            LogDebug.Log.i("[AccStd] GetHDDInformation_Detail_Version() header count:" + lDevices.Count);

            foreach (DiagnosticPlugin.Device device in lDevices)
            {
                if (device.m_CustomizeData == null)
                {
                    LogDebug.Log.i("[AccStd] device.m_CustomizeData is null");
                    continue;
                }

                foreach (string customizeData in device.m_CustomizeData)
                {
                    try
                    {
                        // Each customize string must hold at least four ';'-separated fields.
                        // Fields 0, 1 and 3 go to HDDDeviceInfo as they are, and field 2 names the
                        // drive kind.
                        string[] fields = customizeData.Split(';');
                        // Comparison is case-insensitive through upper-casing. For example,
                        // "nvme_ssd" becomes NVME_SSD and maps to NvME here, while
                        // GetHDDInformation maps it to SSD.
                        string typeStr = fields[2].ToUpperInvariant();
                        DriveType driveType;
                        switch (typeStr)
                        {
                            case "HDD":
                            case "HDDSCSI":
                            case "USBSTORAGE_HDD":
                            case "RAID0COMPONENT_HDD":
                            case "RAID0COMPONENT_NVME_HDD":
                                driveType = DriveType.HDD;
                                break;
                            case "SSD":
                            case "RAID0COMPONENT_SSD":
                            case "SSDSCSI":
                            case "USBSTORAGE_SSD":
                            case "RAID0ARRAY":
                                driveType = DriveType.SSD;
                                break;
                            case "EMMC":
                                driveType = DriveType.EMMC;
                                break;
                            case "NVME_SSD":
                            case "RAID0COMPONENT_NVME_SSD":
                                driveType = DriveType.NvME;
                                break;
                            case "RAID0COMPONENT_OPTANE_NVME_HDD":
                                driveType = DriveType.OPTANE;
                                break;
                            case "RAID0COMPONENT_OPTANE_NVME_SSD":
                                driveType = DriveType.OPTANE_SSD;
                                break;
                            case "UFS":
                                driveType = DriveType.UFS;
                                break;
                            default:
                                driveType = DriveType.UnKnown;
                                break;
                        }
                        LogDebug.Log.i("[AccStd] GetHDDInformation_Detail_Version " + typeStr + " " + driveType.ToString());
                        lDeviceInfo.Add(new HDDDeviceInfo(fields[0], fields[1], driveType, fields[3]));
                        LogDebug.Log.i("[AccStd] device.m_CustomizeData is " + customizeData);
                    }
                    catch (Exception ex)
                    {
                        // A string with fewer than four fields throws IndexOutOfRangeException. It
                        // is caught here, so only that entry is dropped and the loop goes on.
                        LogDebug.Log.i("[AccStd] GetHDDInformation exception" + ex.ToString());
                    }
                }
            }

            LogDebug.Log.i("[AccStd] GetHDDInformation_Detail_Version() end!");
            LogDebug.Log.i("[AccStd] deviceInfo count:" + lDeviceInfo.Count);
            return lDeviceInfo;
        }

        /// <summary>
        /// It's used to get the drive list from the diagnostic devices.
        /// </summary>
        /// <returns></returns>
        public List<HDDDeviceInfo> GetHDDInformation()
        {
            // Same parse as GetHDDInformation_Detail_Version, with fewer drive types. NVMe SSDs
            // map to SSD, and the Optane NVMe HDD component maps to HDD.
            LogDebug.Log.i("[AccStd] GetHDDInformation() start!");
            List<HDDDeviceInfo> lDeviceInfo = new List<HDDDeviceInfo>();
            if (DiagnosticController_Memory._DiagnosticControllerInstance == null)
            {
                LogDebug.Log.i("[AccStd] GetHDDInformation() _DiagnosticControllerInstance is null");
                return lDeviceInfo;
            }
            if (DiagnosticController_Memory._DiagnosticControllerInstance._Devices == null)
            {
                LogDebug.Log.i("[AccStd] GetHDDInformation() _DiagnosticControllerInstance._Devices is null");
                return lDeviceInfo;
            }

            List<DiagnosticPlugin.Device> lDevices = _pDiagnosticController._Devices;
            LogDebug.Log.i("[AccStd] GetHDDInformation() header count:" + lDevices.Count);

            foreach (DiagnosticPlugin.Device device in lDevices)
            {
                if (device.m_CustomizeData == null)
                {
                    LogDebug.Log.i("[AccStd] device.m_CustomizeData is null");
                    continue;
                }

                foreach (string customizeData in device.m_CustomizeData)
                {
                    try
                    {
                        string[] fields = customizeData.Split(';');
                        string typeStr = fields[2].ToUpperInvariant();
                        DriveType driveType;
                        switch (typeStr)
                        {
                            case "HDD":
                            case "HDDSCSI":
                            case "USBSTORAGE_HDD":
                            case "RAID0COMPONENT_HDD":
                            case "RAID0COMPONENT_NVME_HDD":
                            // RAID0COMPONENT_OPTANE_NVME_SSD has no case in this switch, so it
                            // becomes UnKnown here, while the detail version maps it to
                            // OPTANE_SSD.
                            case "RAID0COMPONENT_OPTANE_NVME_HDD":
                                driveType = DriveType.HDD;
                                break;
                            case "SSD":
                            case "RAID0COMPONENT_SSD":
                            case "SSDSCSI":
                            case "USBSTORAGE_SSD":
                            case "RAID0ARRAY":
                            case "NVME_SSD":
                            case "RAID0COMPONENT_NVME_SSD":
                                driveType = DriveType.SSD;
                                break;
                            case "EMMC":
                                driveType = DriveType.EMMC;
                                break;
                            case "UFS":
                                driveType = DriveType.UFS;
                                break;
                            default:
                                driveType = DriveType.UnKnown;
                                break;
                        }
                        LogDebug.Log.i("[AccStd] GetHDDInformation " + typeStr + " " + driveType.ToString());
                        lDeviceInfo.Add(new HDDDeviceInfo(fields[0], fields[1], driveType, fields[3]));
                        LogDebug.Log.i("[AccStd] device.m_CustomizeData is " + customizeData);
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.i("[AccStd] GetHDDInformation exception" + ex.ToString());
                    }
                }
            }

            LogDebug.Log.i("[AccStd] GetHDDInformation() end!");
            LogDebug.Log.i("[AccStd] GetHDDInformation() deviceInfo count:" + lDeviceInfo.Count);
            return lDeviceInfo;
        }

        /// <summary>
        /// It's used to get recorded test time for a specific device.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public DateTime GetRecordTime(string deviceType, string serialNumber)
        {
            // Same cache-then-INI path as GetRecordResult, with time-specific handling of the
            // stored string.
            serialNumber = serialNumber.Trim();
            if (deviceType.Equals(HDD_TYPE))
            {
                try
                {
                    return _dictHDDTestTime[serialNumber];
                }
                catch (Exception e)
                {
                    LogDebug.Log.d(LogPrefix + "GetRecordTime: No content for " + serialNumber, e);
                }

                DateTime time = DateTime.MinValue;

                string timeStr;
                string section = HDD_TYPE;
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    section = section + "_" + serialNumber;
                }
                lock (_pReadWriteIni)
                {
                    timeStr = _pReadWriteIni.GetIni(RecordSection, RecordTimePrefix + section, ReadWriteIni.IniLocation._LOCAL);
                }

                // "NULL" in the INI is treated as never tested. MinValue is cached, so the INI is
                // not read again for this serial.
                if (timeStr.Equals("NULL"))
                {
                    _dictHDDTestTime[serialNumber] = time;
                    return time;
                }
                else if (!DateTime.TryParse(timeStr, CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.AssumeLocal, out time))
                {
                    LogDebug.Log.e(LogPrefix + "GetRecordTime: fail to parse: " + timeStr);
                    // An unparsable stored time becomes the current time, and that time is cached,
                    // so later calls return the same moment.
                    time = DateTime.Now;
                }
                else
                {
                    // AssumeLocal gives a value of Local kind, so ToLocalTime returns it
                    // unchanged. The stored short date comes back as local midnight.
                    time = time.ToLocalTime();
                }

                _dictHDDTestTime[serialNumber] = time;
                return time;
            }
            else if (deviceType.Equals(BATTERY_TYPE))
            {
                return m_dtBatteryTestTime;
            }
            else if (deviceType.Equals(NETWORK_TYPE))
            {
                return m_dtNetworkTestTime;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// It's used by ACCStd to record test result and test time for HDD/Battery/Network.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="result"></param>
        public void RecordTestResult(string deviceType, TestResult result, DateTime time)
        {
            RecordTestResult(deviceType, string.Empty, result, time);
        }

        /// <summary>
        /// It's used by ACCStd to record test result and test time for a specific device.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="serialNumber"></param>
        /// <param name="result"></param>
        public void RecordTestResult(string deviceType, string serialNumber, TestResult result, DateTime time)
        {
            // Running and cancelled states are never stored, in the cache or in the INI. A
            // cancelled run keeps the previous verdict and time.
            if (result == TestResult.Testing || result == TestResult.Cancelled)
            {
                LogDebug.Log.d(LogPrefix + "RecordTestResult: result = " + result.ToString() + ", skip to record it.");
                return;
            }

            LogDebug.Log.d(LogPrefix + "RecordTestResult: result = " + result.ToString());

            // Trimmed the same way as in the readers, so the write key and the read key match.
            serialNumber = serialNumber.Trim();
            if (deviceType.Equals(HDD_TYPE))
            {
                // The time argument goes only into these in-memory caches. The INI time written
                // below comes from DateTime.Now at the moment of the write.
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
            else if (deviceType.Equals(Memory_TYPE))
            {
                _enMemoryResult = result;
                _dtMemoryTestTime = time;
            }

            // A device type that matches none of the branches above is still written to the INI
            // under its own name, though no cache field holds it.
            lock (_pReadWriteIni)
            {
                LogDebug.Log.d(LogPrefix + "_pReadWriteIni start to write disk result and time");
                string section = deviceType;
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    section = section + "_" + serialNumber;
                }

                // The value written is the enum name, which RecordResult2TestResult turns back
                // into the same TestResult when it is read.
                _pReadWriteIni.WriteIni(RecordSection, RecordResultPrefix + section, result.ToString(), ReadWriteIni.IniLocation._LOCAL);
                // The stored time is a short date in en-US form (month/day/year), with no time of
                // day. The readers parse it as en-US, so a reload yields midnight.
                _pReadWriteIni.WriteIni(RecordSection, RecordTimePrefix + section, DateTime.Now.ToString("d", CultureInfo.CreateSpecificCulture("en-US")), ReadWriteIni.IniLocation._LOCAL);
                

                LogDebug.Log.d(LogPrefix + "_pReadWriteIni result : " + result.ToString() + " time : " + DateTime.Now.ToString("d", CultureInfo.CreateSpecificCulture("en-US")));
                LogDebug.Log.d(LogPrefix + "_pReadWriteIni finish to write disk result and time");
            }
        }

        #endregion

        #region private methods

        private void LoadResource()
        {
            // The style file is picked from brand, DPI and model type. For example, a non-consumer
            // machine with brand "Some Brand" at DPI 120 asks for
            // .../Styles/SomeBrandStyle_120.xaml. A consumer machine asks for .../Styles/ACC/
            // followed by the default brand, Style_ and the DPI.
            int iDPI = 96;
            string sBrand = "Alririo";
            // For consumer machines the brand from CheckBrand is replaced with the default brand,
            // and files are taken from the ACC/ subfolder.
            string platformType = CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? @"ACC/" : "";
            iDPI = CheckEnvironment.Instance.CheckDPI();
            sBrand = CheckEnvironment.Instance.CheckBrand().Replace(" ", string.Empty);
            if (platformType == @"ACC/")
            {
                sBrand = "Alririo";
            }

            //Load Style resource
            try
            {
                // Setting Source loads the dictionary at once, so a missing style file throws here
                // and is caught.
                _pBrandResource.Source = new Uri(@"pack://application:,,,/ACCDiagnosticPlg;component/Resource/Styles/" + platformType + sBrand + "Style_" + iDPI.ToString() + ".xaml");
            }
            catch (Exception ex)
            {
                // The fallback is the default brand at 96 DPI outside the ACC folder. If that file
                // is missing too, the exception leaves the constructor before the controller is
                // created.
                _pBrandResource.Source = new Uri(@"pack://application:,,,/ACCDiagnosticPlg;component/Resource/Styles/AlririoStyle_96.xaml");
                LogDebug.Log.e(string.Concat(LogPrefix, @"[LoadResource] Exception when Load Style:", sBrand, "Style_", iDPI, ".xaml"), ex);
            }
            _pLanguageResource = null;

        }

        /// <summary>
        /// Runs on start-up tick 2 to give the UI basic disk and battery lists before the
        /// controller's full items come. It then raises Diagnostic_BasicDeviceInfo so listeners can
        /// read them. Exceptions are logged and the event is skipped.
        /// </summary>
        private void ThreadGetDeviceType()
        {
            try
            {
                //Get HDD info
                List<HardwareDeviceManager.HardDriveName> hddList = new List<HardwareDeviceManager.HardDriveName>();
                HardwareDeviceManager.GetDeviceHardDrive(ref hddList, false);
                List<DiagDeviceInfo> diagHDDList = new List<DiagDeviceInfo>();
                for (int i = 0; i < hddList.Count; i++)
                {
                    // USB drives are skipped, whatever the case of the type text.
                    if (hddList[i].HardDriveType.Equals("USB", StringComparison.OrdinalIgnoreCase))
                        continue;
                    diagHDDList.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.SerialNumber, "Serial Number", hddList[i].HardDriveSN));
                    diagHDDList.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.Manufacturer, "Manufacturer", hddList[i].HardDeviceName));
                    diagHDDList.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.Capacity, "Capacity", hddList[i].HardDriveSize));
                }
                List<DeviceTests> hddDeviceList = new List<DeviceTests>();
                // All drives go into one DeviceTests, three info entries per drive. For example,
                // two internal drives give one device with six entries. The "HardDisk" literal
                // below equals HDD_TYPE.
                hddDeviceList.Add(new DeviceTests(diagHDDList)); // do not use the device index in the current use
                List<MultiDevicesTests> hddMultiDevicesTestsList = new List<MultiDevicesTests>();
                hddMultiDevicesTestsList.Add(new MultiDevicesTests(hddDeviceList, "HardDisk", false));
                _lHDDList = hddMultiDevicesTestsList;

                //Get Battery info
                List<string> lBattery = new List<string>();
                HardwareDeviceManager.GetDeviceBattery(ref lBattery);
                List<DiagDeviceInfo> diagBatteryList = new List<DiagDeviceInfo>();
                for (int i = 0; i < lBattery.Count; i++)
                {
                    //Some battery caption's end with '*'.
                    diagBatteryList.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.Manufacturer, lBattery[i]));
                }

                List<DeviceTests> batteryDeviceList = new List<DeviceTests>();
                batteryDeviceList.Add(new DeviceTests(diagBatteryList));
                List<MultiDevicesTests> batteryMultiDevicesTestsList = new List<MultiDevicesTests>();
                batteryMultiDevicesTestsList.Add(new MultiDevicesTests(batteryDeviceList, BATTERY_TYPE, false));
                _lBatteryList = batteryMultiDevicesTestsList;

                // The notice goes through ErrorEvent with a basic-info type, not through
                // DeviceInfoUpdateEvent.
                if (ErrorEvent != null)
                    ErrorEvent(this, new ErrorEventArgs(ErrorType.Diagnostic_BasicDeviceInfo));
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(LogPrefix + "ThreadGetDeviceType: Exception => " + ex.ToString());
            }
        }

        //Get all the device test items
        private List<MultiDevicesTests> GetAllTestItems()
        {
            // Throws when the controller is null, for example after Release.
            return _pDiagnosticController.GetAllTestItems();
        }

        //Get a specific device test items
        private List<MultiDevicesTests> GetSpecificTestItems(DeviceType deviceType)
        {
            // Builds a new list, but the items in it are the controller's own objects, so changes
            // made through it, such as DiagErrorHandler adding serials, are visible to the
            // controller.
            List<MultiDevicesTests> lAllList = GetAllTestItems();
            List<MultiDevicesTests> lSpecificList = new List<MultiDevicesTests>();

            foreach (MultiDevicesTests item in lAllList)
            {
                // continue inside the switch moves on to the next item of the foreach, so a
                // mismatch skips the Add.
                switch (deviceType)
                {
                    case DeviceType.HardDisk:
                        if (item.m_strDeviceType != HDD_TYPE)
                            continue;
                        break;

                    case DeviceType.BatteryManager:
                        if (item.m_strDeviceType != BATTERY_TYPE)
                            continue;
                        break;

                    case DeviceType.RAM:
                        if (item.m_strDeviceType != Memory_TYPE)
                            continue;
                        break;

                    case DeviceType.Network:
                        if (item.m_strDeviceType != LAN_TYPE && item.m_strDeviceType != MOBILE_BROADBAND_TYPE && item.m_strDeviceType != WIFI_TYPE)
                            continue;
                        break;
                }

                lSpecificList.Add(item);
            }

            return lSpecificList;
        }

        //Clear the previous test result. It is a must before StartTest.
        private void ClearPreviousTestResult(ref List<MultiDevicesTests> testList)
        {
            // The ref modifier does not change the result, since the list itself is not replaced.
            foreach (MultiDevicesTests item in testList)
            {
                item.ClearProgress();
            }
        }

        //Fill test items instead of filling them in UI  
        private void FillHDDTestItems(ref MultiDevicesTests input)
        {
            // Only turns selections on and never off, so items selected before a call stay
            // selected. Each device is handled on its own.
            foreach (DeviceTests dvItem in input.m_lDeviceList)
            {
                bool bUSB = false;

                foreach (DiagDeviceInfo deviceInfo in dvItem.m_lDeviceInfo)
                {
                    // Only the first DiskType entry counts. The compare with "USB" is exact and
                    // case-sensitive here. With no DiskType entry the device is treated as not USB.
                    if (deviceInfo.m_key == DiagDeviceInfo.Key.DiskType)
                    {
                        if (!deviceInfo.m_value.Equals("USB"))
                            break;
                        bUSB = true;
                        break;
                    }
                }

                // Random seek is skipped only when a supported, non-USB self test came earlier in
                // the same device's item list. If random seek comes first, both end up selected.
                bool bHasSST = false;
                foreach (TestItem tItem in dvItem.m_lTestItemList)
                {
                    switch (tItem.m_strOptionName)
                    {
                        case HDD_SMART_STATUS_TEST:
                            if (!tItem.m_bIsSupport || bUSB)
                                continue;
                            tItem.m_bSelectStatus = true;
                            break;

                        case HDD_SMART_SELF_TEST:
                            if (!tItem.m_bIsSupport || bUSB)
                                continue;
                            tItem.m_bSelectStatus = true;
                            // The self test's first custom setting is set to 0 every time it is
                            // selected. This needs at least one setting in the list.
                            tItem.CustomizeSettingList[0].SetParameterValue(0);
                            bHasSST = true;
                            break;

                        case HDD_RANDOM_SEEK_TEST:
                            if (!tItem.m_bIsSupport || bHasSST)
                                continue;
                            tItem.m_bSelectStatus = true;
                            break;

                        case HDD_SMART_WEAR_LEVEL_TEST:
                            // On USB disks only random seek can be selected by this method, since
                            // the other three cases need a non-USB device.
                            if (tItem.m_bIsSupport && !bUSB)
                                tItem.m_bSelectStatus = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Selects connectivity and IP checks whenever they are supported. Ping is selected only
        /// when runPing is true. Nothing is deselected, so a ping item selected earlier stays on
        /// even with runPing false.
        /// </summary>
        private void FillNetworkTestItems(ref MultiDevicesTests input, bool runPing = true)
        {
            foreach (DeviceTests dvItem in input.m_lDeviceList)
            {
                foreach (TestItem tItem in dvItem.m_lTestItemList)
                {
                    switch (tItem.m_strOptionName)
                    {
                        case NETWORK_CONNECTIVITY_CHECK:
                        case NETWORK_IPADDRESS_CHECK:
                            if (!tItem.m_bIsSupport)
                                continue;
                            tItem.m_bSelectStatus = true;
                            break;

                        case NETWORK_PING_TEST:
                            // Debounced network reruns pass false here, so a refresh after a
                            // change does not ping. NetworkChangedHandler passes the new
                            // connection state.
                            if (runPing && tItem.m_bIsSupport)
                                tItem.m_bSelectStatus = true;
                            break;
                    }
                }
            }
        }

        //Just cancel it
        private void DoCancelBatteryTest(MultiDevicesTests mdt)
        {
            // The flag StopTest just set is cleared here. The reported event has status Pass at
            // 100 percent for the first device with function "All", while the stored verdict is
            // Cancelled.
            _bCancelBatteryTest = false;
            _enBatteryTestResult = TestResult.Cancelled;
            TestProgressEvent(this, new TestProgressEventArgs(mdt.m_strDeviceType,
                                                                mdt.m_lDeviceList[0].m_strDeviceTypeForMulitDevice,
                                                                mdt.m_lDeviceList[0].m_strDeviceCaptionForUI,
                                                                "All", 100.0f, 0, "", "", TestProgressEventArgs.TestStatus.Pass, true));
                                                                                                                                                                
        }

        //Record the HDD test result.
        private TestResult HDDTestResult(MultiDevicesTests input)
        {
            //Init the test result
            TestResult tmpFinalResult = TestResult.Pass;

            // Only selected items count. Any item still Testing or None returns Testing at once.
            // Any Cancelled item returns Cancelled at once. Failed, Timeout and Warning all lower
            // the verdict to Warning, and NotSupported is ignored. For example, Pass plus Failed
            // gives Warning, and Pass plus None gives Testing.
            bool bSelected = false;
            foreach (DeviceTests dvItem in input.m_lDeviceList)
            {
                foreach (TestItem tItem in dvItem.m_lTestItemList)
                {
                    // If not be selected, we do not care about the test result
                    if (!tItem.m_bSelectStatus)
                        continue;

                    bSelected = true;
                    if (tItem.m_enTestResult == TestResult.Testing || tItem.m_enTestResult == TestResult.None)
                    {
                        //NOTE!!! The check here is a walkaround for the UI.
                        //Some devices return TestResult.Testing but its test progress is 100.0f.
                        LogDebug.Log.e(_strName + ", HDDTestResult: some test item(" + dvItem.m_strDeviceCaptionForUI + ": " + tItem.m_strOptionName + ") are still in testing?");
                        return TestResult.Testing;
                    }

                    if (tItem.m_enTestResult == TestResult.Cancelled)
                        return TestResult.Cancelled;

                    if (tItem.m_enTestResult == TestResult.Failed || tItem.m_enTestResult == TestResult.Timeout || tItem.m_enTestResult == TestResult.Warning)
                        tmpFinalResult = TestResult.Warning;
                }
            }

            // With no selected item on any device, the run counts as Cancelled, not Pass.
            if (!bSelected)
                return TestResult.Cancelled;
            else
                return tmpFinalResult;
        }

        //Record the Memory test result.
        private TestResult MemoryTestResult(MultiDevicesTests input)
        {
            //Init the test result
            TestResult tmpFinalResult = TestResult.Pass;

            // Same rules as HDDTestResult, applied to memory items. The log line shares that
            // method's label.
            bool bSelected = false;
            foreach (DeviceTests dvItem in input.m_lDeviceList)
            {
                foreach (TestItem tItem in dvItem.m_lTestItemList)
                {
                    // If not be selected, we do not care about the test result
                    if (!tItem.m_bSelectStatus)
                        continue;

                    bSelected = true;
                    if (tItem.m_enTestResult == TestResult.Testing || tItem.m_enTestResult == TestResult.None)
                    {
                        //NOTE!!! The check here is a walkaround for the UI.
                        //Some devices return TestResult.Testing but its test progress is 100.0f.
                        LogDebug.Log.e(_strName + ", HDDTestResult: some test item(" + dvItem.m_strDeviceCaptionForUI + ": " + tItem.m_strOptionName + ") are still in testing?");
                        return TestResult.Testing;
                    }

                    if (tItem.m_enTestResult == TestResult.Cancelled)
                        return TestResult.Cancelled;

                    if (tItem.m_enTestResult == TestResult.Failed || tItem.m_enTestResult == TestResult.Timeout || tItem.m_enTestResult == TestResult.Warning)
                        tmpFinalResult = TestResult.Warning;
                }
            }

            if (!bSelected)
                return TestResult.Cancelled;
            else
                return tmpFinalResult;
        }

        /// <summary>
        /// Devices are checked in order, and the first device that ends at eSuccess decides the
        /// result. Otherwise the last device's eTesting, eCancelled or eFailed is returned. With no devices
        /// the result stays eNone.
        /// </summary>
        private TestResult NetworkTestResult(MultiDevicesTests input)
        {
            //Init the test result.
            TestResult tmpFinalResult = TestResult.None;

            foreach (DeviceTests dvItem in input.m_lDeviceList)
            {
                // Each device starts at Pass, so a device with no selected items counts as
                // passing. For example, device A with a Failed item and then device B with only
                // Pass items gives Pass. A alone gives Failed.
                tmpFinalResult = TestResult.Pass;

                foreach (TestItem tItem in dvItem.m_lTestItemList)
                {
                    // If not be selected, we do not care about the test result.
                    if (!tItem.m_bSelectStatus)
                        continue;

                    if (tItem.m_enTestResult == TestResult.Testing || tItem.m_enTestResult == TestResult.None)
                    {
                        //NOTE!!! The check here is a walkaround for the UI.
                        //Some devices return TestResult.Testing but its test progress is 100.0f.
                        LogDebug.Log.e(_strName + ", NetworkTestResult: some test item(" + dvItem.m_strDeviceCaptionForUI + ": " + tItem.m_strOptionName + ") are still in testing?");
                        tmpFinalResult = TestResult.Testing;
                        break;
                    }

                    if (tItem.m_enTestResult == TestResult.Cancelled)
                    {
                        tmpFinalResult = TestResult.Cancelled;
                        break; 
                    }

                    // Anything other than Pass, including Warning, Timeout and NotSupported,
                    // counts as Failed for a network device.
                    if (tItem.m_enTestResult != TestResult.Pass)
                    {
                        tmpFinalResult = TestResult.Failed;
                        break;
                    }
                }

                if (tmpFinalResult == TestResult.Pass)
                    break;
            }

            return tmpFinalResult;
        }

        //Convert record string to related 
        private TestResult RecordResult2TestResult(string input)
        {
            // Turns the stored enum names back into values. Any other string, including the "NULL"
            // marker for a missing key, gives None.
            TestResult result = TestResult.None;
            switch (input)
            {
                case "None" :
                default  :
                    result = TestResult.None;
                    break;
                case "Testing" :
                    result = TestResult.Testing;
                    break;
                case "Timeout" :
                    result = TestResult.Timeout;
                    break;
                case "Warning" :
                    result = TestResult.Warning;
                    break;
                case "NotSupported" :
                    result = TestResult.NotSupported;
                    break;
                case "Pass" :
                    result = TestResult.Pass;
                    break;
                case "Failed" :
                    result = TestResult.Failed;
                    break;
                case "Cancelled" :
                    result = TestResult.Cancelled;
                    break;
            }
            return result;
        }

        // Added by ACCStd to convert TestResult string(recorded data) to UI String.
        public string TestResult2String(string _strDeviceType, TestResult result)
        {
            // Disk and battery share one mapping. Warning and Failed both show the needs-attention
            // text. Network shows connected or not connected instead. Any other result gives the
            // no-check text.
            string tmpString = string.Empty;
            if (_strDeviceType.Equals(HDD_TYPE))
            {
                switch (result)
                {
                    case TestResult.Pass:
                        tmpString = (string)System.Windows.Application.Current.FindResource("SystemCheckupGood");
                        break;
                    case TestResult.Warning:
                        tmpString = (string)System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention");
                        break;
                    case TestResult.Failed:
                        tmpString = (string)System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention");
                        break;
                    default:
                        LogDebug.Log.e(string.Concat(LogPrefix, "TestProgress: Hard disk test result = ", result));
                        tmpString = (string)System.Windows.Application.Current.FindResource("SystemCheckupNoCheck");
                        break;
                }
                return tmpString;
            }

            if (_strDeviceType.Equals(BATTERY_TYPE))
            {
                switch (result)
                {
                    case TestResult.Pass:
                        tmpString = (string)System.Windows.Application.Current.FindResource("SystemCheckupGood");
                        break;
                    case TestResult.Warning:
                        tmpString = (string)System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention");
                        break;
                    case TestResult.Failed:
                        tmpString = (string)System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention");
                        break;
                    default:
                        LogDebug.Log.e(string.Concat(LogPrefix, "TestProgress: Battery test result = ", result));
                        tmpString = (string)System.Windows.Application.Current.FindResource("SystemCheckupNoCheck");
                        break;
                }
                return tmpString;
            }

            if (_strDeviceType.Equals(NETWORK_TYPE))
            {
                switch (result)
                {
                    case TestResult.Pass:
                        tmpString = (string)System.Windows.Application.Current.FindResource("SystemCheckupConnect");
                        break;
                    case TestResult.Warning:
                        tmpString = (string)System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention");
                        break;
                    case TestResult.Failed:
                        tmpString = (string)System.Windows.Application.Current.FindResource("SystemCheckupNoConne");
                        break;
                    default:
                        LogDebug.Log.e(string.Concat(LogPrefix, "TestProgress: Network test result = ", result));
                        tmpString = (string)System.Windows.Application.Current.FindResource("SystemCheckupNoCheck");
                        break;
                }
                return tmpString;
            }
            // Memory and any other type get the not-connected text, whatever the result.
            return (string)System.Windows.Application.Current.FindResource("SystemCheckupNoConne");
        }

        /// <summary>
        /// Runs on a thread-pool thread each time the 2500 ms debounce expires. It first flushes
        /// any pending device-info update. It then checks availability under the timer lock. If
        /// nothing changed, it rearms and waits again. Once a change is seen, it stops, stores the
        /// new state, and reruns the network tests outside the lock.
        /// </summary>
        private void NetworkCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_pDiagnosticController == null)
            {
                return;
            }

            // The pending update runs before the availability check, so a changed adapter list is
            // tested without ping and reported even when availability has not changed.
            if (DeviceInfoUpdateEvent != null && _pNetworkChangedArgs != null && _bNetworkInfoNeedUpdate )
            {
                _bNetworkInfoNeedUpdate = false;
                StartTest(_lNetworkList, false);
                LogDebug.Log.d(LogPrefix + "NetworkCheckTimer_Elapsed: will send DeviceInfoUpdateEvent to update network info!!!!!!!!!!");
                DeviceInfoUpdateEvent(this, _pNetworkChangedArgs);
            }

            lock (_pNetworkCheckTimer)
            {
                if (_pDiagnosticController == null)
                {
                    return;
                }

                // The timer keeps polling every 2500 ms until availability really differs from the
                // stored baseline. The lock is reentrant, so TriggerNetworkCheck can take it again
                // here.
                if (NetWorkStatus.IsNetworkAvailable(0, false) == _bNetworkAvailable)
                {
                    LogDebug.Log.d(LogPrefix + "NetworkCheckTimer_Elapsed: Keep to wait for real network changing! Status = " + _bNetworkAvailable);
                    TriggerNetworkCheck();
                    return;
                }

                _pNetworkCheckTimer.Stop();
                // Availability is read a second time. The new baseline is whatever this read
                // returns, which may differ from the first read.
                _bNetworkAvailable = (NetWorkStatus.IsNetworkAvailable(0, false)) ? true : false;
            }

            LogDebug.Log.d(LogPrefix + "NetworkCheckTimer_Elapsed: Network changing is sure! Status = " + _bNetworkAvailable);
            NetworkChangedHandler(_bNetworkAvailable);
        }

        //Timer-triggered check. The purpose is to avoid a storm of calls of NetworkChange_NetworkAvailabilityChanged.
        //Usually the network check func has 20-70ms consumption. We delay the network check by NETWORK_CHANGED_MONITOR_TIME.
        private void TriggerNetworkCheck()
        {
            // Stop then Start restarts the full countdown, so a burst of calls gives one tick,
            // 2500 ms after the last call. For example, calls at 0 ms and 1000 ms give a single
            // tick at 3500 ms.
            lock (_pNetworkCheckTimer)
            {
                _pNetworkCheckTimer.Stop();
                _pNetworkCheckTimer.Interval = NETWORK_CHANGED_MONITOR_TIME;
                _pNetworkCheckTimer.Start();
            }
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// On Diagnostic_InitComplete, waits three seconds on the raising thread, then replaces all
        /// four cached lists with the controller's full items. Before that, it fills a missing disk
        /// serial by matching the model name against the internal drive list. Every error type,
        /// InitComplete included, is then passed on with its original source.
        /// </summary>
        private void DiagErrorHandler(object source, ErrorEventArgs e)
        {
            if (e.m_enErrorType == ErrorType.Diagnostic_InitComplete)
            {
                System.Threading.Thread.Sleep(3000);//HDD first show  
                _lTileList.Clear();

                //----GET HARDDRIVE----    
                _lHDDList = GetSpecificTestItems(DeviceType.HardDisk);

                foreach (MultiDevicesTests mditem in _lHDDList)
                {
                    LogDebug.Log.e("[ACCStd] DiagErrorHandler mditem.m_lDeviceList: " + mditem.m_lDeviceList.Count);
                    foreach (DeviceTests dvItem in mditem.m_lDeviceList)
                    {
                        LogDebug.Log.e("[ACCStd] DiagErrorHandler dvitem.m_lDeviceInfo: " + dvItem.m_lDeviceInfo.Count);
                        bool bSN = false;
                        string missModelname = string.Empty;
                        string missSN = string.Empty;

                        foreach (DiagDeviceInfo deviceInfo in dvItem.m_lDeviceInfo)
                        {
                            LogDebug.Log.e("[ACCStd] DiagErrorHandler deviceInfo.m_PropertyName: " + deviceInfo.m_PropertyName);
                            LogDebug.Log.e("[ACCStd] DiagErrorHandler deviceInfo.m_value: " + deviceInfo.m_value);
                            if (deviceInfo.m_key == DiagDeviceInfo.Key.SerialNumber)
                            {
                                bSN = true;
                            }

                            if (deviceInfo.m_key == DiagDeviceInfo.Key.ModelName)
                            {
                                LogDebug.Log.e("[ACCStd] deviceInfo.m_value " + deviceInfo.m_value);
                                missModelname = deviceInfo.m_value;
                            }
                        }

                        // A device without a SerialNumber entry gets one. The value is the serial
                        // of a non-USB drive whose model name equals the device's ModelName. If
                        // several drives match, the last one wins. If none matches, an empty
                        // serial is added.
                        if (!bSN)
                        {
                            LogDebug.Log.e("[ACCStd] !bSN " + !bSN);
                            LogDebug.Log.e("[ACCStd] missModelname " + missModelname);

                            List<HardwareDeviceManager.HardDriveName> hddList = new List<HardwareDeviceManager.HardDriveName>();
                            HardwareDeviceManager.GetDeviceHardDrive(ref hddList, false);
                            for (int i = 0; i < hddList.Count; i++)
                            {
                                if (hddList[i].HardDriveType.Equals("USB", StringComparison.OrdinalIgnoreCase))
                                    continue;

                                if (hddList[i].HardModelName == missModelname)
                                {
                                    missSN = hddList[i].HardDriveSN;
                                    LogDebug.Log.d("missSN " + missSN);
                                }

                                LogDebug.Log.d("HardModelName " + hddList[i].HardModelName);
                                LogDebug.Log.d("Serial Number " + hddList[i].HardDriveSN);
                                LogDebug.Log.d("HardDeviceName " + hddList[i].HardDeviceName);
                            }

                            // This changes the controller's own device object, so the added serial
                            // is also seen by later lookups and by the controller.
                            dvItem.m_lDeviceInfo.Add(new DiagDeviceInfo(DiagDeviceInfo.Key.SerialNumber, "Serial Number", missSN));
                        }
                    }
                }

                //----GET BATTERY----
                
                _lBatteryList = GetSpecificTestItems(DeviceType.BatteryManager);

                //----GET Network----
                _lNetworkList = GetSpecificTestItems(DeviceType.Network);

                //----GET Memory----
                _lMemoryList = GetSpecificTestItems(DeviceType.RAM);
                LogDebug.Log.d("_lMemoryList count:" + _lMemoryList.Count);
            }

            if (ErrorEvent != null)
            {
                ErrorEvent(source, e);
            }
        }

        /// <summary>
        /// Turns controller progress into a total for disk or memory and keeps the stored result up
        /// to date. It also sends the total over a named pipe. Other device types are logged and
        /// ignored, so network and battery progress never pass through here.
        /// </summary>
        private void DiagTestProgressHandler(object source, TestProgressEventArgs e)
        {
            float totalTestProgress = 0.0f;
            if (e.m_strDeviceType == HDD_TYPE)
            {
                // Each entry's UpdateProgress returns its share, and the shares add up to the list
                // total.
                foreach (MultiDevicesTests item in _lHddTestList)
                {
                    totalTestProgress += (float)item.UpdateProgress(e.m_strDeviceTypeForMultiDevice, e.m_strFunctionType, e.m_fPercentage, e.m_enTestStatus);
                }
                LogDebug.Log.d("Harddisk totalTestProgress: " + totalTestProgress);
            }
            else if (e.m_strDeviceType == Memory_TYPE)
            {
                // Only the first memory test entry is used. This throws if StartTest has not yet
                // stored a memory list.
                totalTestProgress += _lMemoryTestList[0].UpdateProgress(e.m_strDeviceTypeForMultiDevice, e.m_strFunctionType, e.m_fPercentage, e.m_enTestStatus);
                LogDebug.Log.d("Memory totalTestProgress: " + totalTestProgress);
            }
            else
            {
                LogDebug.Log.e(_strName + ", DiagTestProgressHandler: invalid device type: " + e.m_strDeviceType);
                return;
            }

            TestResult testResult = TestResult.Testing;
            // Exact float equality: the final result is worked out only when the summed progress
            // is exactly 100.0f, e.g. 40 + 60 from two list entries. A sum such as 99.99f stays
            // eTesting. At completion, the final result of the list is recorded.
            if (totalTestProgress == 100.0f)
            {
                if (e.m_strDeviceType == HDD_TYPE)
                {
                    // The verdict is worked out over the cached device list _lHDDList, not over
                    // _lHddTestList. This also clears HDDTesting.
                    testResult = GetFinalTestResult(_lHDDList);
                    string modelName = string.Empty;
                    HardwareDeviceManager.GetModelName(ref modelName);
                }
                else if (e.m_strDeviceType == Memory_TYPE)
                {
                    testResult = GetFinalTestResult(_lMemoryList);
                }
            }

            if (e.m_strDeviceType == HDD_TYPE)
            {
                _tLastCheckTime = DateTime.Now;
                string serialNumber = string.Empty;
                foreach (MultiDevicesTests mdTests in _lHDDList)
                {
                    foreach (DeviceTests dInfo in mdTests.m_lDeviceList)
                    {
                        // When not RAID 0, the loop finds the device whose type and caption match
                        // the event and takes its first serial. In RAID 0 mode, every device of
                        // the first entry that yields a serial is recorded.
                        if (_bIsRaid0 || (dInfo.m_strDeviceTypeForMulitDevice.Equals(e.m_strDeviceTypeForMultiDevice) && dInfo.m_strDeviceCaptionForUI.Equals(e.m_strDeviceCaptionForUI)))
                        {
                            foreach (DiagDeviceInfo diagInfo in dInfo.m_lDeviceInfo)
                            {
                                if (diagInfo.m_key == DiagDeviceInfo.Key.SerialNumber)
                                {
                                    serialNumber = diagInfo.m_value;
                                    break;
                                }
                            }
                            if (_bIsRaid0)
                            {
                                this.RecordTestResult(e.m_strDeviceType, serialNumber, testResult, _tLastCheckTime);
                            }
                            else
                            {
                                //we already get the serial number from the disk, break this loop.
                                break;
                            }
                        }
                    }
                    //we already get the serial number from the disk, break this loop.
                    if (!string.IsNullOrEmpty(serialNumber))
                    {
                        break;
                    }
                }
                if (!_bIsRaid0)
                {
                    // Mid-run calls pass Testing, which RecordTestResult skips, so only the final
                    // verdict at 100 is stored.
                    this.RecordTestResult(e.m_strDeviceType, serialNumber, testResult, _tLastCheckTime);
                }

                ACCPipes.RunningStatusData RSData = new ACCPipes.RunningStatusData();
                List<object> lRSArgs = new List<object>();
                lRSArgs.Add(totalTestProgress);
                if (lRSArgs != null)
                {
                    RSData.AddArgs(lRSArgs);
                }

                ACCPipes.PipeClient client = new ACCPipes.PipeClient();
                // Sends the current total, not the verdict. The call is made from the controller's
                // event thread and blocks it until SendMsg returns.
                client.SendMsg(ACCPipes.PipeDef._ACCPipeName_Checkup_HardDrive, RSData, 10000);
            }
            else if (e.m_strDeviceType == Memory_TYPE)
            {
                _tLastCheckTime = DateTime.Now;
                // Memory results are stored without a serial, under the key Result_RAM.
                this.RecordTestResult(e.m_strDeviceType, testResult, _tLastCheckTime);
                ACCPipes.RunningStatusData RSData = new ACCPipes.RunningStatusData();
                List<object> lRSArgs = new List<object>();
                lRSArgs.Add(totalTestProgress);
                if (lRSArgs != null)
                {
                    RSData.AddArgs(lRSArgs);
                }

                ACCPipes.PipeClient client = new ACCPipes.PipeClient();
                client.SendMsg(ACCPipes.PipeDef._ACCPipeName_Checkup_Memory, RSData, 10000);
            }
        }

        /// <summary>
        /// The all-done event is hooked so Release can remove it. Completion is detected from the
        /// 100 total in DiagTestProgressHandler instead.
        /// </summary>
        private void DiagTestAllDoneHandler(object source, TestAllDoneEventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the cached list for the device kind that changed and passes the change on.
        /// Network changes are handled differently: they are held back and only reported by the
        /// debounce timer.
        /// </summary>
        private void DeviceInfoUpdate(object source, DeviceInfoUpdateEventArgs e)
        {
            if (e.m_DeviceType.Equals(HDD_TYPE))
            {
                // The disk list is rebuilt only for a ChangedEnd status. Other disk changes are
                // forwarded with the current list. Battery and memory lists below are always
                // rebuilt.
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
            else if (e.m_DeviceType.Equals(LAN_TYPE) || e.m_DeviceType.Equals(WIFI_TYPE) || e.m_DeviceType.Equals(MOBILE_BROADBAND_TYPE))
            {
                _lNetworkList = GetSpecificTestItems(DeviceType.Network);

                // The type is rewritten on the shared argument object, so listeners later receive
                // NETWORK_TYPE, not the adapter type.
                e.m_DeviceType = NETWORK_TYPE;
                //The network info changed. Will send event to update the info after about 3 sec.
                _pNetworkChangedArgs = e;
                _bNetworkInfoNeedUpdate = true;
            }
               
            // Matches both the rewritten adapter events and events already typed as network.
            // Either kind restarts the 2500 ms debounce.
            if (e.m_DeviceType.Equals(NETWORK_TYPE))
            {
                LogDebug.Log.d(LogPrefix + "DeviceInfoUpdate: network info changed! ~~~");
                TriggerNetworkCheck();
            }
        }

        /// <summary>
        /// Reruns the network tests, with ping only when the new state is connected.
        /// </summary>
        private void NetworkChangedHandler(bool bConnect)
        {
            LogDebug.Log.d(LogPrefix + "NetworkChangedHandler: network status changed!!!!!!!!!!!!!!");
            StartTest(_lNetworkList, bConnect);
        }

        /// <summary>
        /// Availability changes may come in bursts, so each one only restarts the debounce.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
        {
            TriggerNetworkCheck();
        }
        #endregion Event Handler

        #region property

        /// <summary>
        /// Reads the INI while the cached value is None. A stored None, or a missing key, therefore
        /// makes the INI be read again on every get.
        /// </summary>
        public TestResult m_enBatteryResult
        {
            get 
            {
                if (_enBatteryResult == TestResult.None)
                {
                    // try to load saved result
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

        public TestResult m_enNetworkResult
        {
            get
            {
                if (_enNetworkResult == TestResult.None)
                {
                    // try to load saved result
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
        /// Lazy load like the result properties. TryParse writes straight into the field. A "NULL"
        /// value returns MinValue without caching, so the INI is read again next time. A parse
        /// failure stores DateTime.Now, which is then kept.
        /// </summary>
        public DateTime m_dtBatteryTestTime
        {
            get 
            {
                if (_dtBatteryTestTime == DateTime.MinValue)
                {
                    // try to load saved result
                    string timeStr;

                    lock (_pReadWriteIni)
                    {
                        timeStr = _pReadWriteIni.GetIni(RecordSection, RecordTimePrefix + BATTERY_TYPE, ReadWriteIni.IniLocation._LOCAL);
                    }

                    if (timeStr.Equals("NULL"))
                    {
                        return _dtBatteryTestTime;
                    }
                    else if (!DateTime.TryParse(timeStr, CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.AssumeLocal, out _dtBatteryTestTime))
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

        public DateTime m_dtNetworkTestTime
        {
            get
            {
                if (_dtNetworkTestTime == DateTime.MinValue)
                {
                    // try to load saved result
                    string timeStr;
                    lock (_pReadWriteIni)
                    {
                        timeStr = _pReadWriteIni.GetIni(RecordSection, RecordTimePrefix + NETWORK_TYPE, ReadWriteIni.IniLocation._LOCAL);
                    }

                    if (timeStr.Equals("NULL"))
                    {
                        return _dtNetworkTestTime;
                    }
                    else if (!DateTime.TryParse(timeStr, CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.AssumeLocal, out _dtNetworkTestTime))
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
        /// Null after construction, because LoadResource clears the field.
        /// </summary>
        public ResourceDictionary m_pLanguageResource
        {
            get { return _pLanguageResource; }
        }

        public ResourceDictionary m_pBrandResource
        {
            get { return _pBrandResource; }
        }

        
        #endregion

    }

}
