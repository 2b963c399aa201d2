/*
 * Finds plugin DLLs in an ADSPlugin folder under the current directory and creates an instance of
 * each exported type whose direct base type is DiagnosticPlugin.DeviceManager. It subscribes to
 * each manager's progress and info events and collects the devices each manager generates. Those
 * plugin events are passed on through the public handler fields, with this object as the sender.
 * StartTest sends selected test items to the manager whose m_Type matches, or runs the ping item
 * itself on the thread pool, and records each started item in a running list. CancelTest cancels
 * items found in that list, or queues a cancel that a later StartTest uses to skip the item.
 * Because managers are found through m_AllDeviceMgrList, GetTotalDeviceInfoAsync must have run
 * before tests can start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

// dll include
using DiagnosticPlugin;
using Alririo.CareCenter.Diagnostic;
using ADCommonType;
using System.Threading;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.Diagnostic
{
    public class ADSPlgSimpleCtl
    {
        /// <summary>
        /// Prefix added to most log lines written by this class.
        /// </summary>
        private static string _sLogPrefix = "ADSPlgSimpleCtl, ";
        /// <summary>
        /// Test item name that StartTest handles itself with a ping check instead of passing it to
        /// the plugin's RunTest.
        /// </summary>
        private const string NETWORK_PING_TEST = "Ping Function Test";
        /// <summary>
        /// Flat list of the devices from all loaded managers. GetDeviceInfo clears and rebuilds it,
        /// and InfoUpdate refreshes one manager's share of it.
        /// </summary>
        public List<Device> m_AllDeviceList;
        /// <summary>
        /// Managers in load order. StartTest, CancelTest and CancelAllTest each use the first
        /// manager whose m_Type equals the requested device type.
        /// </summary>
        public List<DeviceManager> m_AllDeviceMgrList;

        /// <summary>
        /// Raised once at the end of each GetDeviceInfo, with one DeviceTypeInfo per collected
        /// device.
        /// </summary>
        public DiagnosticEvent.DeviceInfoEventHandler m_DeviceInfoEventHandler;
        /// <summary>
        /// Receives every plugin progress event through TestProgressUpdate, and also the progress
        /// of the ping test run in StartTest.
        /// </summary>
        public DiagnosticEvent.TestProgressEventHandler m_TestProgressEventHandler;
        /// <summary>
        /// Receives plugin info changes twice per event: once with ChangedStart and once with
        /// ChangedEnd.
        /// </summary>
        public DiagnosticEvent.InformationUpdateEventHandler m_InfoUpdateEventHandler;
        public DiagnosticEvent.ErrorTypeHandler m_ErrorTypeHandler;

        /// <summary>
        /// Started items, each keyed by (device type, multi-device type, test item name). StartTest
        /// adds to it, and CancelTest and CancelAllTest remove from it. Every access locks the list
        /// itself.
        /// </summary>
        private List<ADSPlgTestInfo> _lRunningTestList = new List<ADSPlgTestInfo>();
        /// <summary>
        /// Cancels that arrived while no matching running entry existed. Each entry makes StartTest
        /// skip one matching item and is then removed. It is guarded by a lock on itself.
        /// </summary>
        private List<ADSPlgTestInfo> _lCancelTestList = new List<ADSPlgTestInfo>();
        /// <summary>
        /// Set only by Release and never reset in this class. StartTest checks it at every loop
        /// level and returns as soon as it is true.
        /// </summary>
        private bool _bIsReleasing = false;

        public ADSPlgSimpleCtl()
        {
            m_AllDeviceList = new List<Device>();
            m_AllDeviceMgrList = new List<DeviceManager>();
        }

        /// <summary>
        /// Setting the flag before CancelAllTest means StartTest, at its next check, returns
        /// instead of adding more running entries.
        /// </summary>
        public void Release()
        {
            _bIsReleasing = true;
            CancelAllTest();
        }

        /// <summary>
        /// Calls GetDeviceInfo directly, so the scan, the plugin loading and the
        /// m_DeviceInfoEventHandler call all happen on the caller's thread before this method
        /// returns.
        /// </summary>
        public void GetTotalDeviceInfoAsync()
        {
            GetDeviceInfo();
        }

        /// <summary>
        /// Asks the manager to generate its devices and appends each one to m_AllDeviceList,
        /// logging its fields. A null result adds nothing. Devices are appended without any check
        /// for duplicates.
        /// </summary>
        private void AddDeviceList(DiagnosticPlugin.DeviceManager deviceMgr)
        {
            LogDebug.Log.d("[ADSPlgSimpleCtl][AddDeviceList] Start");
            // GenerateDevices runs after the manager's mode flags are set in GetDeviceInfo, so the
            // plugin sees those values here.
            List<Device> tDeviceList = deviceMgr.GenerateDevices();
            if (tDeviceList != null)
            {
                LogDebug.Log.d("[ADSPlgSimpleCtl][AddDeviceList] deviceList is not null");
                foreach (Device temp in tDeviceList)
                {
                    foreach (string item in temp.m_CustomizeData)
                    {
                        LogDebug.Log.i("[ADSPlgSimpleCtl][AddDeviceList] device.m_CustomizeData is " + item);
                    }
                    LogDebug.Log.t("[ADSPlgSimpleCtl][AddDeviceList] GenerateDevices(): m_Device.m_DeviceTypeForMulitDevice: " + temp.m_DeviceTypeForMulitDevice);
                    LogDebug.Log.t("[ADSPlgSimpleCtl][AddDeviceList] GenerateDevices(): m_Device.m_HWIDs: " + temp.m_HWIDs);
                    LogDebug.Log.t("[ADSPlgSimpleCtl][AddDeviceList] GenerateDevices(): m_Device.m_HWInfo: " + temp.m_HWInfo);
                    LogDebug.Log.t("[ADSPlgSimpleCtl][AddDeviceList] GenerateDevices(): m_Device.m_Manufacturer: " + temp.m_Manufacturer);
                    LogDebug.Log.t("[ADSPlgSimpleCtl][AddDeviceList] GenerateDevices(): m_Device.m_Name: " + temp.m_Name);
                    LogDebug.Log.t("[ADSPlgSimpleCtl][AddDeviceList] GenerateDevices(): m_Device.m_TestItemFormPluginList: " + temp.m_TestItemFormPluginList);
                    LogDebug.Log.t("[ADSPlgSimpleCtl][AddDeviceList] GenerateDevices(): m_Device.m_Type: " + temp.m_Type);
                    m_AllDeviceList.Add(temp);
                }
            }
            LogDebug.Log.d("[ADSPlgSimpleCtl][AddDeviceList] _pADSPlgSimpleCtl.m_AllDeviceList count: " + m_AllDeviceList.Count);
            LogDebug.Log.d("[ADSPlgSimpleCtl][AddDeviceList] End");
        }

        /// <summary>
        /// Removes the devices listed in the manager's m_DeviceList, not a freshly generated list.
        /// For each device, List.Remove drops only the first equal element from m_AllDeviceList.
        /// </summary>
        private void RemoveDeviceList(DiagnosticPlugin.DeviceManager deviceMgr)
        {
            List<Device> tDeviceList = deviceMgr.m_DeviceList;
            if (tDeviceList != null)
            {
                foreach (Device tDevice in tDeviceList)
                {
                    m_AllDeviceList.Remove(tDevice);
                }
            }
        }

        private void GetDeviceInfo()
        {
            DateTime tOnStartTime = DateTime.Now;

            // Both lists are emptied so that a repeated call rebuilds them rather than appending a
            // second copy.
            m_AllDeviceList.Clear();
            m_AllDeviceMgrList.Clear();

            // The path is relative to the process's current working directory. Directory.GetFiles
            // runs outside any try block, so a missing folder throws DirectoryNotFoundException to
            // the caller.
            string currentPath = Directory.GetCurrentDirectory();
            currentPath += "\\ADSPlugin";
            string[] filespath = Directory.GetFiles(currentPath, "*.dll");
            LogDebug.Log.t(_sLogPrefix + "currentPath:  " + currentPath);

            for (int i = 0; i < filespath.Length; i++)
            {
                Assembly tADSPlgAsm;
                try
                {
                    // Keeps only the file name after the last backslash, for example
                    // "C:\app\ADSPlugin\Foo.dll" becomes "Foo.dll". The array element is
                    // overwritten in place.
                    filespath[i] = filespath[i].Substring(filespath[i].LastIndexOf("\\") + 1, (filespath[i].Length - (filespath[i].LastIndexOf("\\") + 1)));

                    // Files whose names start with any of these prefixes are skipped and never
                    // loaded.
                    if (filespath[i].StartsWith("AForge.")
                        || filespath[i].StartsWith("avcodec")
                        || filespath[i].StartsWith("avdevice")
                        || filespath[i].StartsWith("avfilter")
                        || filespath[i].StartsWith("avformat")
                        || filespath[i].StartsWith("avutil")
                        || filespath[i].StartsWith("swscale"))
                    {
                        continue;
                    }

                    // Loads by a relative path, which resolves against the same current directory
                    // that was scanned.
                    tADSPlgAsm = Assembly.LoadFrom("ADSPlugin\\" + filespath[i]);
                    LogDebug.Log.t(_sLogPrefix + "GetDeviceInfo: Now loading dll file: " + filespath[i]);
                }
                catch (BadImageFormatException exBadImage)
                {
                    // This happens when a DLL file has incorrect CPU type (e.g. A 32-bit app wants to load a 64-bit DLL).
                    LogDebug.Log.e(_sLogPrefix + "GetDeviceInfo: Exception on loading: " + filespath[i], exBadImage);
                    // Rethrowing ends the whole scan: later files are not loaded and
                    // m_DeviceInfoEventHandler is not raised.
                    throw exBadImage;
                }
                catch (FileLoadException exFileLoad)
                {
                    // Like the case above, this exception also stops the scan and propagates to
                    // the caller.
                    LogDebug.Log.e(_sLogPrefix + "GetDeviceInfo: Exception on loading: " + filespath[i], exFileLoad);
                    // Not sure what will lead to this kind of error.
                    throw exFileLoad;
                }

                // Any failure while reflecting over or creating types is logged, and the scan
                // moves to the next file. Managers from this assembly that were added before the
                // failure stay in the lists.
                try
                {
                    Type[] aType = tADSPlgAsm.GetExportedTypes();

                    for (int j = 0; j < aType.Length; j++)
                    {
                        // Compares the full name of the immediate base type, so only direct
                        // subclasses of DeviceManager qualify and deeper subclasses are skipped.
                        if (aType[j].BaseType != null && aType[j].BaseType.ToString() == "DiagnosticPlugin.DeviceManager")
                        {
                            // Needs a public parameterless constructor. Otherwise the exception is
                            // caught below and the remaining types in this assembly are skipped.
                            Object Obj = Activator.CreateInstance(aType[j]);
                            DeviceManager deviceMgr = (DeviceManager)Obj;

                            // Both flags are set before the events are hooked and before devices
                            // are generated, so the plugin runs in this mode from its first call.
                            deviceMgr.m_IsWinPEOS = false; // 先Default此值為false
                            //ACCMode
                            deviceMgr.m_IsACCMode = true;

                            // 註冊event
                            deviceMgr.m_TestProgressEvent += new DiagnosticEvent.TestProgressEventHandler(TestProgressUpdate);
                            // Plugin progress and info events are routed through
                            // TestProgressUpdate and InfoUpdate, which then raise this class's own
                            // handlers.
                            deviceMgr.m_InfoUpdateEvent += new DiagnosticEvent.InformationUpdateEventHandler(InfoUpdate);
                            m_AllDeviceMgrList.Add(deviceMgr);
                            AddDeviceList((DeviceManager)Obj);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogDebug.Log.t(_sLogPrefix + "Exception:  " + e.ToString());
                }
            }

            // Builds the event payload in m_AllDeviceList order. An empty folder yields an empty
            // list, and the event is still raised.
            List<DeviceTypeInfo> tDeviceList = new List<DeviceTypeInfo>();
            foreach (Device tDevice in this.m_AllDeviceList)
            {
                tDeviceList.Add(new DeviceTypeInfo(tDevice.m_Type, tDevice.m_HWInfo));
            }

            if (m_DeviceInfoEventHandler != null)
            {
                m_DeviceInfoEventHandler(this, new DiagnosticEvent.DeviceInfoEventArgs(tDeviceList));
            }

            {
                // Logs the start time, end time and duration of the scan.
                DateTime tEndTime = DateTime.Now;
                TimeSpan tsDuration = tEndTime.Subtract(tOnStartTime);

                LogDebug.Log.d("[#####]" + _sLogPrefix + "GetDeviceInfo: Start time = " + tOnStartTime.ToString("HH:mm:ss.ffffff"));
                LogDebug.Log.d("[#####]" + _sLogPrefix + "GetDeviceInfo: End time   = " + tEndTime.ToString("HH:mm:ss.ffffff"));
                LogDebug.Log.d("[#####]" + _sLogPrefix + "GetDeviceInfo: Duration ---------------------------------- = " + tsDuration.ToString());
            }
        }

        /// <summary>
        /// Passes the event on with this object as the sender instead of the plugin. The ping
        /// callback also calls it from a thread-pool thread, so handlers may run off the caller's
        /// thread.
        /// </summary>
        private void TestProgressUpdate(object source, DiagnosticEvent.TestProgressEventArgs e)
        {
            if (m_TestProgressEventHandler != null)
            {
                m_TestProgressEventHandler(this, e);
            }
        }

        /// <summary>
        /// Wraps any device list refresh between a ChangedStart call and a ChangedEnd call. Both
        /// calls use the same args object with its status changed, so a handler must read
        /// m_ChangedStatus during the call.
        /// </summary>
        private void InfoUpdate(object source, DiagnosticEvent.InformationUpdateEventArgs e)
        {
            /***************************************/
            /* When Device Plugin changes Info    **/
            /* 1. Send Notify Message to the User **/
            /* 2. Some info is changing            **/
            /***************************************/
            if (m_InfoUpdateEventHandler != null)
            {
                e.m_ChangedStatus = DiagnosticEvent.ChangedStatus.ChangedStart;
                m_InfoUpdateEventHandler(this, e);
            }

            if (e.m_bEnableDisableChanged)
            {
                // The cast requires the event source to be a DeviceManager.
                DeviceManager deviceManager = (DeviceManager)source;
                // The manager's old devices are dropped first, so that re-adding them does not
                // leave duplicates.
                RemoveDeviceList(deviceManager);

                // On ARM the devices are only removed and not added back.
                if (!EnvironmentHelper._Instance.Get_IS_ARM_Result())
                {
                    AddDeviceList(deviceManager);
                }
            }

            if (m_InfoUpdateEventHandler != null)
            {
                e.m_ChangedStatus = DiagnosticEvent.ChangedStatus.ChangedEnd;
                m_InfoUpdateEventHandler(this, e);
            }
        }

        /// <summary>
        /// Goes through every selected item of every selected device. Items that were cancelled in
        /// advance are skipped; the others are recorded as running and then dispatched.
        /// </summary>
        public void StartTest(List<SelectTestItem> lRunningTests)
        {
            if (_bIsReleasing)
            {
                return;
            }

            foreach (SelectTestItem runningTest in lRunningTests)
            {
                if (_bIsReleasing)
                {
                    return;
                }

                // Finds the first manager whose m_Type equals the item's device type. A type with
                // no manager is logged and skipped.
                DeviceManager foundDM = null;
                foreach (DeviceManager deviceMgr in m_AllDeviceMgrList)
                {
                    if (_bIsReleasing)
                    {
                        return;
                    }

                    if (runningTest.m_DeviceType == deviceMgr.m_Type)
                    {
                        foundDM = deviceMgr;
                        break;
                    }
                }

                if (foundDM == null)
                {
                    LogDebug.Log.e(_sLogPrefix + "StartTest: Cannot find " + runningTest.m_DeviceType + " in m_AllDeviceMgrList!");
                    continue;
                }

                foreach (SelectDevice device in runningTest.m_SelectDeviceList)
                {
                    if (_bIsReleasing)
                    {
                        return;
                    }

                    foreach (DeviceTestItem testItem in device.m_TestItemList)
                    {
                        if (_bIsReleasing)
                        {
                            return;
                        }

                        // Items that are not selected are ignored without any logging.
                        if (testItem.m_SelectStatus)
                        {
                            try
                            {
                                //Check if has been Canceled
                                int foundIndex = -1;
                                lock (_lCancelTestList)
                                {
                                    // A matching cancel removes one queue entry and skips this
                                    // item, so the item is never recorded as running. For example,
                                    // a cancel of ("X", "X1", "Ping Function Test") made before
                                    // StartTest makes this call skip it once, and the next
                                    // StartTest runs it.
                                    foundIndex = _lCancelTestList.FindIndex(x =>
                                        x.m_sDeviceType.Equals(runningTest.m_DeviceType)
                                        && x.m_sDeviceTypeForMultiDevice.Equals(device.m_DeviceTypeForMulitDevice)
                                        && x.m_sTestItemName.Equals(testItem.m_OptionName));

                                    if (foundIndex != -1)
                                    {
                                        _lCancelTestList.RemoveAt(foundIndex);
                                        LogDebug.Log.d(_sLogPrefix + "StartTest: the TestItem is cancelled: " + testItem.m_OptionName + ", Device Name: " + device.m_DeviceTypeForMulitDevice);
                                        continue;
                                    }
                                }

                                LogDebug.Log.d(_sLogPrefix + "StartTest: Start TestItem: " + testItem.m_OptionName + ", Device Name: " + device.m_DeviceTypeForMulitDevice);
                                // The entry is added before dispatch, so a CancelTest issued while
                                // the test runs finds it. This also applies to the ping item.
                                lock (_lRunningTestList)
                                {
                                    _lRunningTestList.Add(new ADSPlgTestInfo(runningTest.m_DeviceType, device.m_DeviceTypeForMulitDevice, testItem.m_OptionName));
                                }

                                if (testItem.m_OptionName.Equals(NETWORK_PING_TEST))
                                {
                                    // The ping check runs on the thread pool, so StartTest does
                                    // not wait for it. Its results arrive only as progress events.
                                    WaitCallback queueCallback = delegate (object stateInfo)
                                    {
                                        var pageInst = this;

                                        // Up to five ping tries. Each failure but the last reports
                                        // 20 percent per try (20, 40, 60, 80); success reports
                                        // Pass and the fifth failure reports Failed, both at
                                        // 100.
                                        for (int i = 0; i < 5; i++)
                                        {
                                            // The shown loop has no wait between the five tries.
                                            bool pingSuccessful = NetWorkStatus.PingCheck();

                                            if (pingSuccessful == true)
                                            {
                                                pageInst.TestProgressUpdate(
                                                    this,
                                                    new DiagnosticEvent.TestProgressEventArgs
                                                    (
                                                        runningTest.m_DeviceType,
                                                        device.m_DeviceTypeForMulitDevice,
                                                        testItem.m_OptionName,
                                                        100,
                                                        string.Empty,
                                                        string.Empty,
                                                        DiagnosticEvent.TestProgressEventArgs.TestStatus.Pass));
                                                break;
                                            }
                                            else
                                            {
                                                if (i < 4)
                                                {
                                                    pageInst.TestProgressUpdate(
                                                        this,
                                                        new DiagnosticEvent.TestProgressEventArgs
                                                        (
                                                          runningTest.m_DeviceType,
                                                          device.m_DeviceTypeForMulitDevice,
                                                          testItem.m_OptionName,
                                                          ((float)(i + 1)) * 20,
                                                          string.Empty,
                                                          string.Empty,
                                                          DiagnosticEvent.TestProgressEventArgs.TestStatus.Testing));
                                                }
                                                else
                                                {
                                                    pageInst.TestProgressUpdate(
                                                        this,
                                                        new DiagnosticEvent.TestProgressEventArgs
                                                        (
                                                        runningTest.m_DeviceType,
                                                        device.m_DeviceTypeForMulitDevice,
                                                        testItem.m_OptionName,
                                                        100,
                                                        string.Empty,
                                                        string.Empty,
                                                        DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed));
                                                }
                                            }
                                        }
                                        return;
                                    };

                                    ThreadPool.QueueUserWorkItem(queueCallback);
                                    continue;
                                }

                                // All other items go to the matching plugin as an individual test
                                // for this device.
                                foundDM.RunTest(TestType.Individual, testItem, device);
                            }
                            catch (Exception ex)
                            {
                                // An exception from one item is logged, and the loop moves on to
                                // the next item.
                                LogDebug.Log.e(_sLogPrefix + "StartTest: Fail to cancel the test, ", ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each selected item, finds the first running entry with the same three keys. If one
        /// exists, the entry is removed and the plugin's CancelTest is called. If none exists, the
        /// cancel is queued for a later StartTest.
        /// </summary>
        public void CancelTest(List<SelectTestItem> lRunningTests)
        {
            LogDebug.Log.d(_sLogPrefix + "CancelTest()");

            foreach (SelectTestItem runningTest in lRunningTests)
            {
                DeviceManager foundDM = null;
                foreach (DeviceManager deviceMgr in m_AllDeviceMgrList)
                {
                    if (runningTest.m_DeviceType == deviceMgr.m_Type)
                    {
                        foundDM = deviceMgr;
                        break;
                    }
                }

                // A type with no manager is skipped before anything is queued.
                if (foundDM == null)
                {
                    LogDebug.Log.e(_sLogPrefix + "CancelTest: Cannot find " + runningTest.m_DeviceType + " in m_AllDeviceMgrList!");
                    continue;
                }

                foreach (SelectDevice device in runningTest.m_SelectDeviceList)
                {
                    foreach (DeviceTestItem testItem in device.m_TestItemList)
                    {
                        if (testItem.m_SelectStatus)
                        {
                            try
                            {
                                //檢查是否在runningtest裏，如果有，則call cancel，若沒有，則add 到 _lCancelTestList，並只return
                                int foundIndex = -1;
                                // The lock covers only the lookup and the removal. The plugin's
                                // CancelTest is called after the lock is released.
                                lock (_lRunningTestList)
                                {
                                    foundIndex = _lRunningTestList.FindIndex(x =>
                                        x.m_sDeviceType.Equals(runningTest.m_DeviceType)
                                        && x.m_sDeviceTypeForMultiDevice.Equals(device.m_DeviceTypeForMulitDevice)
                                        && x.m_sTestItemName.Equals(testItem.m_OptionName));

                                    if (foundIndex != -1)
                                    {
                                        _lRunningTestList.RemoveAt(foundIndex);
                                    }
                                }

                                if (foundIndex != -1)
                                {
                                    LogDebug.Log.d(_sLogPrefix + "CancelTest: Cancel Running TestItem: " + testItem.m_OptionName + ", Device Name: " + device.m_DeviceTypeForMulitDevice);
                                    foundDM.CancelTest(testItem.m_OptionName, device.m_DeviceTypeForMulitDevice);
                                    continue;
                                }

                                //add 到 _lCancelTestList，並只return
                                lock (_lCancelTestList)
                                {
                                    LogDebug.Log.d(_sLogPrefix + "CancelTest: Queue it in _lCancelTestList: " + testItem.m_OptionName + ", Device Name: " + device.m_DeviceTypeForMulitDevice);
                                    _lCancelTestList.Add(new ADSPlgTestInfo(runningTest.m_DeviceType, device.m_DeviceTypeForMulitDevice, testItem.m_OptionName));
                                }
                            }
                            catch (Exception ex)
                            {
                                LogDebug.Log.e(_sLogPrefix + "CancelTest: Fail to cancel the test, ", ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drains the running list while holding its lock, so StartTest and CancelTest block until
        /// the drain is done. Each plugin cancel is queued on the thread pool, so this method
        /// returns before the plugins finish. The cancel queue is left unchanged.
        /// </summary>
        public void CancelAllTest()
        {
            LogDebug.Log.d(_sLogPrefix + "CancelAllTest()");
            lock (_lRunningTestList)
            {
                while (_lRunningTestList.Count > 0)
                {
                    // Always takes the head entry. Each pass removes that entry, which is what
                    // lets the while loop end.
                    ADSPlgTestInfo testInfo = _lRunningTestList.First();

                    DeviceManager foundDM = null;
                    foreach (DeviceManager deviceMgr in m_AllDeviceMgrList)
                    {
                        if (testInfo.m_sDeviceType == deviceMgr.m_Type)
                        {
                            foundDM = deviceMgr;
                            break;
                        }
                    }

                    if (foundDM == null)
                    {
                        LogDebug.Log.e(_sLogPrefix + "CancelAllTest: Cannot find " + testInfo.m_sDeviceType + " in m_AllDeviceMgrList!");
                        // An entry with no matching manager is dropped without any cancel call.
                        _lRunningTestList.Remove(testInfo);
                        continue;
                    }

                    LogDebug.Log.d(_sLogPrefix + "CancelAllTest: Cancel Running TestItem: " + testInfo.m_sTestItemName + ", Device Name: " + testInfo.m_sDeviceTypeForMultiDevice);

                    // testInfo and foundDM are declared inside the loop body, so each queued
                    // callback uses its own entry and manager.
                    WaitCallback queueCallback = delegate (object stateInfo)
                    {
                        try
                        {
                            foundDM.CancelTest(testInfo.m_sTestItemName, testInfo.m_sDeviceTypeForMultiDevice);
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from the plugin's cancel are logged on the pool thread
                            // and do not reach the caller.
                            LogDebug.Log.e(_sLogPrefix + "CancelAllTest: foundDM.CancelTest => Exception => " + ex.ToString());
                        }
                        return;
                    };
                    ThreadPool.QueueUserWorkItem(queueCallback);

                    _lRunningTestList.Remove(testInfo);
                }
            }
        }
    }

    /// <summary>
    /// Read-only key of three strings used for both lists. StartTest and CancelTest match entries
    /// with string.Equals called on the stored values, so a null stored value throws inside
    /// FindIndex, and the caller's per-item catch logs it.
    /// </summary>
    public class ADSPlgTestInfo
    {
        private string _sDeviceType;
        private string _sDeviceTypeForMultiDevice;
        private string _sTestItemName;

        public ADSPlgTestInfo(string sDeviceType, string sDeviceTypeForMultiDevice, string sTestItemName)
        {
            _sDeviceType = sDeviceType;
            _sDeviceTypeForMultiDevice = sDeviceTypeForMultiDevice;
            _sTestItemName = sTestItemName;
        }

        public string m_sDeviceType
        {
            get
            {
                return _sDeviceType;
            }
        }

        public string m_sDeviceTypeForMultiDevice
        {
            get
            {
                return _sDeviceTypeForMultiDevice;
            }
        }

        public string m_sTestItemName
        {
            get
            {
                return _sTestItemName;
            }
        }
    }
}
