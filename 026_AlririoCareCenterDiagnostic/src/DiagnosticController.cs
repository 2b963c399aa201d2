/*
 * Sits between callers and two test engines, a DeviceDiagnoserHandler and an ADSPlgSimpleCtl, and
 * turns their events into ACCEvents for subscribers. The constructor wires engine events to
 * private handlers and records itself as the static instance. The Initial_ methods then ask each
 * engine for device info, and once both have reported, ErrorEvent carries Diagnostic_InitComplete.
 * GetAllTestItems gathers testable managers from both engines. StartTest and StopTest route a
 * selection by its first entry's device type: HDD and RAM go as one group to the
 * DeviceDiagnoserHandler, anything else as a list to the plugin controller. Starts and cancels run
 * on thread-pool threads, so results arrive later through the progress and done events.
 */
using DiagnosticPlugin;
using LogDebug;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Alririo.CareCenter.ACCEvents;
using ADCommonType;
using DeviceDiagnoser;
using DiagnosticEvent;

namespace Alririo.CareCenter.Diagnostic
{
    public class DiagnosticController
    {
        private const string COMPONENT = "[DiagnosticController] ";

        /// <summary>
        /// Set by every constructor call, so it refers to the most recently built controller;
        /// Release does not clear it.
        /// </summary>
        private static DiagnosticController _DC;
        public static DiagnosticController _DiagnosticControllerInstance
        {
            get { return _DC; }
        }

        #region m_HDD_TYPE
        /// <summary>
        /// Compared with the first test entry's m_strDeviceType using case-sensitive string Equals
        /// in StartTest and StopTest. It is public and writable, so changing it changes which
        /// selections are routed to the DeviceDiagnoserHandler.
        /// </summary>
        public string HDD_TYPE = "HardDisk";
        #endregion

        #region m_Memory_TYPE
        /// <summary>
        /// Thread_StartTest checks the literal "RAM" rather than this field, so changing the value
        /// here alters routing but not the RAM handling inside the worker.
        /// </summary>
        public string Memory_TYPE = "RAM";
        #endregion

        #region ErrorTypeEvent
        /// <summary>
        /// Raised both for engine errors and for the Diagnostic_InitComplete readiness signal, so
        /// subscribers must read the error type rather than treat every call as a failure.
        /// </summary>
        public ACCEvents.ErrorTypeHandler ErrorEvent;
        #endregion

        #region TestProgressEvent
        /// <summary>
        /// TestProgressEvent receives progress from both engines, while TestAllDoneEvent is fed
        /// only by the DeviceDiagnoserHandler, the only engine whose done event is subscribed.
        /// </summary>
        public ACCEvents.TestProgressEventHandler TestProgressEvent;
        public ACCEvents.TestAllDoneEventHandler TestAllDoneEvent;
        #endregion

        #region DeviceInfoUpdateEvent
        public DeviceInfoUpdateEventArgsHandler DeviceInfoUpdateEvent;
        #endregion

        private DeviceDiagnoserHandler _pDeviceDiagnoser;
        private ADSPlgSimpleCtl _pADSPlgSimpleCtl;

        /// <summary>
        /// One readiness flag per engine. DeviceInfoH sets them and reads them together under
        /// _pReadyLocker, and nothing here resets them.
        /// </summary>
        private bool _bDeviceDiagnoserReady;
        private bool _bADSPlgSimpleCtlReady;

        private object _pReadyLocker = new object();

        /// <summary>
        /// Only wires events; device info is requested by the two Initial_ methods, so ErrorEvent
        /// should be attached before calling them to catch Diagnostic_InitComplete.
        /// </summary>
        public DiagnosticController()
        {
            #region DeviceDiagnoser Initial
            _pDeviceDiagnoser = new DeviceDiagnoserHandler();
            _pDeviceDiagnoser.m_IsACCMode = true;
            _pDeviceDiagnoser.m_ErrorTypeHandler += DiagnoserErrorType;
            _pDeviceDiagnoser.m_DeviceInfoEventHandler += DeviceInfoH;
            _pDeviceDiagnoser.m_BatteryInfoEventHandler += BatteryInfoCallback;
            _pDeviceDiagnoser.m_TestProgressEventHandler += TestProgress;
            _pDeviceDiagnoser.m_TestAllDoneEventHandler += TestAllDone;
            _pDeviceDiagnoser.m_InfoUpdateEventHandler += InfoUpdate;
            #endregion

            #region ADSPlgSimpleCtl Initial
            _pADSPlgSimpleCtl = new ADSPlgSimpleCtl();
            _pADSPlgSimpleCtl.m_ErrorTypeHandler += DiagnoserErrorType;
            _pADSPlgSimpleCtl.m_DeviceInfoEventHandler += DeviceInfoH;
            _pADSPlgSimpleCtl.m_TestProgressEventHandler += TestProgress;
            _pADSPlgSimpleCtl.m_InfoUpdateEventHandler += InfoUpdate;

            #endregion


            _DC = this;
        }

        /// <summary>
        /// Both Initial_ methods must be called for Diagnostic_InitComplete to be raised, because
        /// DeviceInfoH waits for a DeviceInfo event from each engine. Their order does not matter.
        /// </summary>
        public void Initial_pADSPlgSimpleCtl()
        {
            _pADSPlgSimpleCtl.GetTotalDeviceInfoAsync();
        }


        public void Initial_pDeviceDiagnoser()
        {
            _pDeviceDiagnoser.GetTotalDeviceInfoAsync();
        }

        /// <summary>
        /// Finalizer path into Release. Release nulls each engine after handling it, so after an
        /// explicit Release this call skips both blocks.
        /// </summary>
        ~DiagnosticController()
        {
            Release();
        }

        /// <summary>
        /// Cancels DeviceDiagnoserHandler tests, detaches handlers and nulls each engine.
        /// Afterwards the engine-backed methods must not be used: GetAllTestItems and
        /// EndGetBatteryInfo would throw, and _Devices returns null.
        /// </summary>
        public void Release()
        {
            if (_pDeviceDiagnoser != null)
            {
                // Must run before the field is nulled below, because DDiagnoserCancelAllTest
                // returns early when _pDeviceDiagnoser is null; it hands the queued work its own
                // copy of the reference.
                DDiagnoserCancelAllTest();

                _pDeviceDiagnoser.m_ErrorTypeHandler -= DiagnoserErrorType;
                _pDeviceDiagnoser.m_DeviceInfoEventHandler -= DeviceInfoH;
                _pDeviceDiagnoser.m_BatteryInfoEventHandler -= BatteryInfoCallback;
                _pDeviceDiagnoser.m_TestProgressEventHandler -= TestProgress;
                _pDeviceDiagnoser.m_TestAllDoneEventHandler -= TestAllDone;
                _pDeviceDiagnoser.ReleaseEvent();
                _pDeviceDiagnoser = null;
            }

            if (_pADSPlgSimpleCtl != null)
            {
                _pADSPlgSimpleCtl.m_ErrorTypeHandler -= DiagnoserErrorType;
                _pADSPlgSimpleCtl.m_DeviceInfoEventHandler -= DeviceInfoH;
                _pADSPlgSimpleCtl.m_TestProgressEventHandler -= TestProgress;
                _pADSPlgSimpleCtl.Release();
                _pADSPlgSimpleCtl = null;
            }
        }

        /// <summary>
        /// Get items information from DiagnoserStd dll and send back to AlririoSupport
        /// </summary>
        public List<MultiDevicesTests> GetAllTestItems()
        {
            // DeviceDiagnoserHandler managers are added first, then the plugin controller's, so
            // the result keeps that engine order. A manager qualifies only when its first
            // UI-selected device has at least one test item. For example, a manager whose first
            // device has no tests is left out even if later devices have tests.
            List<DeviceManager> lDevMgr = null;

            List<MultiDevicesTests> multiDevicesTestsList = new List<MultiDevicesTests>();

            //  DDmgrList Mapping
            lDevMgr = _pDeviceDiagnoser.m_AllDeviceMgrList;

            foreach (DeviceManager subDevMgr in lDevMgr)
            {
                if (subDevMgr.m_UISelectDeviceList.Count > 0 &&
                    subDevMgr.m_UISelectDeviceList[0].m_TestItemList.Count > 0)
                {
                    multiDevicesTestsList.Add(new MultiDevicesTests(subDevMgr));
                }
            }

            lDevMgr = _pADSPlgSimpleCtl.m_AllDeviceMgrList;
            
            foreach (DeviceManager subDevMgr in lDevMgr)
            {
                if (subDevMgr.m_UISelectDeviceList.Count > 0 &&
                    subDevMgr.m_UISelectDeviceList[0].m_TestItemList.Count > 0)
                {
                    multiDevicesTestsList.Add(new MultiDevicesTests(subDevMgr));
                }
            }
            return multiDevicesTestsList;
        }

        /// <summary>
        /// Start Test
        /// </summary>
        public void StartTest(List<MultiDevicesTests> testList)
        {
            // testList must hold at least one entry: First() throws InvalidOperationException on
            // an empty list, and only that first entry's device type decides the route for the
            // whole selection.
            List<SelectTestItem> selectItemList = null;

            MultiDevicesTestsList2SelectTestItemList(testList, ref selectItemList);
            LogDebug.Log.d("StartTest: testList.m_strDeviceType: " + testList.First().m_strDeviceType);

            // HDD and RAM selections are merged into one GroupTestItem list. Thread_StartTest
            // picks the engine from the payload's runtime type, so the argument type built here is
            // what sends the work to the DeviceDiagnoserHandler.
            if (testList.First().m_strDeviceType.Equals(HDD_TYPE))
            {
                ThreadPool.QueueUserWorkItem(Thread_StartTest, ConvertSelectTestItemListToGroupList(selectItemList));
            }
            else if (testList.First().m_strDeviceType.Equals(Memory_TYPE))
            {
                ThreadPool.QueueUserWorkItem(Thread_StartTest, ConvertSelectTestItemListToGroupList(selectItemList));
            }
            else
            {
                // Any other device type goes to the plugin controller as the unchanged
                // SelectTestItem list.
                ThreadPool.QueueUserWorkItem(Thread_StartTest, selectItemList);
            }
        }

        public void StopTest(List<MultiDevicesTests> testList)
        {
            // The converted list is used only by the plugin branch. The HDD and RAM branches
            // cancel every DeviceDiagnoserHandler test rather than just the selected ones.
            List<SelectTestItem> selectItemList = null;

            MultiDevicesTestsList2SelectTestItemList(testList, ref selectItemList);

            if (testList.First().m_strDeviceType.Equals(HDD_TYPE))
            {
                DDiagnoserCancelAllTest();
            }
            else if (testList.First().m_strDeviceType.Equals(Memory_TYPE))
            {
                DDiagnoserCancelAllTest();
            }
            else
            {
                // Runs on the thread pool, and the null check happens when the work item runs, so
                // a Release in between skips the cancel instead of throwing. Exceptions are
                // logged, not rethrown.
                ThreadPool.QueueUserWorkItem(stateInfo =>
                {
                    try
                    {
                        if (_pADSPlgSimpleCtl != null)
                        {
                            _pADSPlgSimpleCtl.CancelTest(selectItemList);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e("[DiagnosticController] StopTest: _pADSPlgSimpleCtl.CancelTest => Exception => " + ex.ToString());
                    }
                });    
            }
        }

        /// <summary>
        /// Call this function to cancel all test
        /// </summary>
        public void DDiagnoserCancelAllTest()
        {
            if (_pDeviceDiagnoser == null)
            {
                LogDebug.Log.e("[DiagnosticController] CancelAllTest: _deviceDiagnoser = null !");
                return;
            }

            LogDebug.Log.t("[DiagnosticController] CancelAllTest(): Create a thread to run the CancelAllTest function of DeviceDianoser");
            // Copies the engine into a local so the queued work still holds it after Release sets
            // the field to null, which Release does right after calling this method.
            DeviceDiagnoserHandler pDeviceDiagnoser = _pDeviceDiagnoser;
            ThreadPool.QueueUserWorkItem(stateInfo =>
            {
                try
                {
                    if (pDeviceDiagnoser != null)
                    {
                        pDeviceDiagnoser.CancelAllTest();
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e("[DiagnosticController] DDiagnoserCancelAllTest: _pDeviceDiagnoser.CancelAllTest() => Exception => " + ex.ToString());
                }
            });  
        }

        /// <summary>
        /// Exceptions from StartGetBatteryInfo, including the NullReferenceException after Release,
        /// are logged and swallowed.
        /// </summary>
        public void GetBatteryInfoList()
        {
            try
            {
                _pDeviceDiagnoser.StartGetBatteryInfo();
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[DiagnosticController] GetBatteryInfoList(): Exception => " + ex.ToString());
            }
        }

        /// <summary>
        /// Unlike GetBatteryInfoList, this has no try/catch, so engine exceptions and the null
        /// field after Release reach the caller.
        /// </summary>
        public void EndGetBatteryInfo()
        {
            _pDeviceDiagnoser.EndGetBatteryInfo();
        }

        /// <summary>
        /// Clears and reuses the list passed by ref, or creates it when null. Each
        /// MultiDevicesTests entry becomes one SelectTestItem via ToADS, in the same order.
        /// </summary>
        private void MultiDevicesTestsList2SelectTestItemList(List<MultiDevicesTests> lMultiDevicesTests, ref List<SelectTestItem>  lSelectTestItem)
        {
            if(lSelectTestItem == null)
            {
                lSelectTestItem = new List<SelectTestItem>();
            }
            else
            {
                lSelectTestItem.Clear();
            }

            foreach (MultiDevicesTests item in lMultiDevicesTests)
            {
                lSelectTestItem.Add(item.ToADS());
            }
        }

        /// <summary>
        /// Flattens the selection into a single group named "UISelectGroup(0)", whose parallel flag
        /// comes from the first item only; selectItemList[0] throws on an empty list. Devices with
        /// no test items are dropped. Each kept device is stamped with its owning item's device
        /// type, which Thread_StartTest later reads to find RAM devices. The SelectDevice objects
        /// are modified in place.
        /// </summary>
        private List<GroupTestItem> ConvertSelectTestItemListToGroupList(List<SelectTestItem> selectItemList)
        {
            List<GroupTestItem> lGroup = new List<GroupTestItem>();

            GroupTestItem gti = new GroupTestItem(string.Format("UISelectGroup({0})", 0), selectItemList[0].m_SupportParallel);
            lGroup.Add(gti);
            gti.m_SelectDeviceList = new List<SelectDevice>();
            foreach (SelectTestItem selectItem in selectItemList)
            {
                foreach (SelectDevice dev in selectItem.m_SelectDeviceList)
                {
                    if (dev.m_TestItemList.Count != 0)
                    {
                        dev.m_DeviceType = selectItem.m_DeviceType;
                        gti.m_SelectDeviceList.Add(dev);
                    }
                }
            }
            return lGroup;

        }

        /// <summary>
        /// Runs on a thread-pool thread. A List&lt;GroupTestItem&gt; goes to the
        /// DeviceDiagnoserHandler as an individual test; anything else is tried as a
        /// List&lt;SelectTestItem&gt; for the plugin controller. All exceptions are only logged.
        /// </summary>
        private void Thread_StartTest(object ArgObj)
        {
            try
            {
                if (ArgObj is List<GroupTestItem>)
                {
                    List<GroupTestItem> lGTI = ArgObj as List<GroupTestItem>;
                    if (lGTI != null)
                    {
                        for (int i = 0; i < lGTI.Count; i++)
                        {
                            // The bound is re-read on each pass because RemoveAt shortens the
                            // list. An entry at k+1 is removed only when both it and the first
                            // device are RAM, so a group whose first device is not RAM is left
                            // untouched. Example: [RAM, HDD, RAM] becomes [RAM, HDD] when k=1
                            // removes index 2.
                            for (int k = 0; k < lGTI[i].m_SelectDeviceList.Count - 1; k++)
                            {
                                if (lGTI[i].m_SelectDeviceList[0].m_DeviceType == "RAM"
                                    && lGTI[i].m_SelectDeviceList[k + 1].m_DeviceType == "RAM")
                                {
                                    lGTI[i].m_SelectDeviceList.RemoveAt(k + 1);
                                }
                            }
                        }

                        foreach (GroupTestItem gti in lGTI)
                        {
                            foreach (SelectDevice gtiItem in gti.m_SelectDeviceList)
                            {
                                // Every remaining RAM device has all its test items switched on
                                // and set to the FunctionTest function type, whatever the caller
                                // selected.
                                if (gtiItem.m_DeviceType == "RAM")
                                {
                                    foreach (DeviceTestItem testItem in gtiItem.m_TestItemList)
                                    {
                                        testItem.m_SelectStatus = true;
                                        testItem.m_FunctionType = "FunctionTest";
                                    }
                                }
                            }
                        }
                    }
                }

                // After Release, _pDeviceDiagnoser is null, so a group list falls into the else
                // branch, where the as-cast yields null and no test starts.
                if (ArgObj is List<GroupTestItem> && _pDeviceDiagnoser != null)
                {
                    List<GroupTestItem> lGTI = ArgObj as List<GroupTestItem>;
                    _pDeviceDiagnoser.SelectTest(lGTI, TestType.Individual);
                    LogDebug.Log.i("[ACCStd] _pDeviceDiagnoser.SelectTest");
                }
                else
                {
                    List<SelectTestItem> lSTI = ArgObj as List<SelectTestItem>;

                    if (lSTI != null && _pADSPlgSimpleCtl != null)
                    {
                        _pADSPlgSimpleCtl.StartTest(lSTI);
                    }
                    LogDebug.Log.i("[ACCStd] _pADSPlgSimpleCtl.StartTest");
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[DiagnosticController] Thread_StartTest: Exception => " + ex.ToString());
            }
        }

        /// <summary>
        /// Shared by both engines, and the sender is ignored, so subscribers cannot tell which
        /// engine reported the error.
        /// </summary>
        private void DiagnoserErrorType(object source, DiagnosticEvent.ErrorEventArgs e)
        {
            LogDebug.Log.w("[DiagnosticController] [DiagnoserErrorType] Get error: " + e.GetErrorType());
            if (ErrorEvent != null)
            {
                // Every engine error is reported as Diagnostic_UnknownError; the engine's own type
                // only reaches the log.
                ErrorEvent(this, new ACCEvents.ErrorEventArgs(ACCEvents.ErrorType.Diagnostic_UnknownError));
            }
        }

        /// <summary>
        /// Called by both engines, with the sender identifying which one reported. The flags are
        /// set and combined under the lock, so when two engines report at once, the second to enter
        /// sees both flags. Because the flags stay true, every later DeviceInfo event from either
        /// engine raises InitComplete again.
        /// </summary>
        private void DeviceInfoH(object source, DiagnosticEvent.DeviceInfoEventArgs e)
        {
            bool bFinishGetInitDevInfo = false;

            lock (_pReadyLocker)
            {
                // Compares references with the current fields. After Release both are null, so a
                // late event from either engine changes no flag.
                if (source == _pDeviceDiagnoser)
                {
                    _bDeviceDiagnoserReady = true;
                }
                else if (source == _pADSPlgSimpleCtl)
                {
                    _bADSPlgSimpleCtlReady = true;
                }

                bFinishGetInitDevInfo = _bDeviceDiagnoserReady && _bADSPlgSimpleCtlReady;
            }

            if (bFinishGetInitDevInfo && ErrorEvent != null)
            {
                // Diagnostic_InitComplete is the signal that both engines have delivered initial
                // device info.
                ErrorEvent(this, new ACCEvents.ErrorEventArgs(ACCEvents.ErrorType.Diagnostic_InitComplete));
            }
        }

        private void BatteryInfoCallback(object source, BatteryInfoEventArgs e)
        {
        }

        /// <summary>
        /// Returns before any conversion when nobody listens. Otherwise it copies every engine
        /// field into an ACCEvents argument, passing the status through ToAccStatus.
        /// </summary>
        private void TestProgress(object source, DiagnosticEvent.TestProgressEventArgs e)
        {
            if (TestProgressEvent == null)
            {
                return;
            }

            ACCEvents.TestProgressEventArgs.TestStatus testStatus = ToAccStatus(e.m_TestStatus);

            ACCEvents.TestProgressEventArgs arg = new ACCEvents.TestProgressEventArgs(e.m_DeviceType, e.m_DeviceTypeForMultiDevice, e.m_DeviceCaptionForUI, e.m_FunctionType, e.m_Percentage,
                                                e.m_remainingSec, e.m_Title, e.m_Log, testStatus, e.m_isCancelledByUser);
            TestProgressEvent(this, arg);

        }

        /// <summary>
        /// The engine's item status as the ACC status; both controllers report through it.
        /// </summary>
        internal static ACCEvents.TestProgressEventArgs.TestStatus ToAccStatus(DiagnosticEvent.TestProgressEventArgs.TestStatus status)
        {
            // None is the fallback, so an engine status with no case here is never reported as
            // a result.
            ACCEvents.TestProgressEventArgs.TestStatus testStatus = ACCEvents.TestProgressEventArgs.TestStatus.None;

            switch (status)
            {
                case DiagnosticEvent.TestProgressEventArgs.TestStatus.Pass:
                    testStatus = ACCEvents.TestProgressEventArgs.TestStatus.Pass;
                    break;
                // Engine Failed and Error both become Failed, so subscribers cannot tell them
                // apart.
                case DiagnosticEvent.TestProgressEventArgs.TestStatus.Failed:
                case DiagnosticEvent.TestProgressEventArgs.TestStatus.Error:
                    testStatus = ACCEvents.TestProgressEventArgs.TestStatus.Failed;
                    break;
                case DiagnosticEvent.TestProgressEventArgs.TestStatus.Timeout:
                    testStatus = ACCEvents.TestProgressEventArgs.TestStatus.Timeout;
                    break;
                case DiagnosticEvent.TestProgressEventArgs.TestStatus.Warning:
                    testStatus = ACCEvents.TestProgressEventArgs.TestStatus.Warning;
                    break;
                case DiagnosticEvent.TestProgressEventArgs.TestStatus.Cancelled:
                    testStatus = ACCEvents.TestProgressEventArgs.TestStatus.Cancelled;
                    break;
                // NoDevice is reported to subscribers as NotSupported.
                case DiagnosticEvent.TestProgressEventArgs.TestStatus.NotSupported:
                case DiagnosticEvent.TestProgressEventArgs.TestStatus.NoDevice:
                    testStatus = ACCEvents.TestProgressEventArgs.TestStatus.NotSupported;
                    break;
                case DiagnosticEvent.TestProgressEventArgs.TestStatus.Testing:
                    testStatus = ACCEvents.TestProgressEventArgs.TestStatus.Testing;
                    break;
            }
            return testStatus;
        }

        /// <summary>
        /// When DiagnoserStd call this function send event to AlririoSupport
        /// </summary>
        private void TestAllDone(object source, DiagnosticEvent.TestAllDoneEventArgs e)
        {
            // The engine's argument is not forwarded; subscribers always receive the fixed text
            // "All test done".
            if (TestAllDoneEvent == null)
            {
                return;
            }
            TestAllDoneEvent(this, new ACCEvents.TestAllDoneEventArgs("All test done"));
        }

        // for ADS
        private void InfoUpdate(object source, InformationUpdateEventArgs e)
        {
            // Skips building the wrapper argument when nobody listens.
            if (DeviceInfoUpdateEvent == null)
            {
                return;
            }
            DeviceInfoUpdateEvent(this, new DeviceInfoUpdateEventArgs(e));
        }

        /// <summary>
        /// Includes only the DeviceDiagnoserHandler's devices, not the plugin controller's, and
        /// returns null after Release.
        /// </summary>
        public List<Device> _Devices
        {
            get
            {
                if (_pDeviceDiagnoser != null)
                {
                    LogDebug.Log.e("[DiagnosticController]  _pDeviceDiagnoser.m_AllDeviceList count => "+ _pDeviceDiagnoser.m_AllDeviceList.Count);
                    return _pDeviceDiagnoser.m_AllDeviceList;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
