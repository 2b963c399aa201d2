using System;
using System.Collections.Generic;
using Diag = DiagnosticPlugin;
using DiagnosticPlugin;
using System.Threading;
using ACCEvents = Alririo.CareCenter.ACCEvents;
using DiagnosticEvent;
using ADCommonType;
using DeviceDiagnoser;
using Alririo.CareCenter;
using LogDebug;
using System.Linq;


/*
 *  This class is controller on Device Diagnoser.
 *  Input device from UI, and than input test items. It will output test result in the test done event callback.
 *  If the result is not perfect, Diagnoser will do want to do.
 *  e.g. error type or loging...
 *  
 *  This class will help you ,like convert the type from diagnoser(C++) to ACC(C#).
**/

/// <summary>
/// This namespace includes all rule or event how to control the diagnoser.
/// </summary>
namespace Alririo.CareCenter.Diagnostic
{                       
    /// <summary>
    /// This class is controller for invoking "Device Diagnoser(C++)".
    /// We can through this class to input what kind of device and what kind of items on the device we want to test.
    /// We can also to abort the diagnose we want if this diagnose exist.
    /// </summary>
    public class DiagnosticController_Memory
    {
        private const string COMPONENT = "[DiagnosticController] ";
        static DiagnosticController_Memory _DC = null;
        public static DiagnosticController_Memory _DiagnosticControllerInstance
        {
            get { return _DC; }
        }
        public string HDD_TYPE        = "HardDisk";
        public string Memory_TYPE     = "RAM";
        public ACCEvents.ErrorTypeHandler ErrorEvent;
        public ACCEvents.TestProgressEventHandler TestProgressEvent;
        public ACCEvents.TestAllDoneEventHandler TestAllDoneEvent;
        public DeviceInfoUpdateEventArgsHandler DeviceInfoUpdateEvent;

        private DeviceDiagnoserHandler_Memory _pDeviceDiagnoser;
        private ADSPlgSimpleCtl    _pADSPlgSimpleCtl;

        private Object             _pReadyLocker = new object();
        private Boolean            _bDeviceDiagnoserReady = false;
        private Boolean            _bADSPlgSimpleCtlReady = false;

        public DiagnosticController_Memory()
        {
            _pDeviceDiagnoser = new DeviceDiagnoserHandler();
            _pDeviceDiagnoser.m_IsACCMode      = true;
            // Both controllers send errors, device info, progress and info updates to the same
            // handlers. Battery info and all-done are wired only on the native diagnoser.
            _pDeviceDiagnoser.m_ErrorTypeHandler      += new DiagnosticEvent.ErrorTypeHandler(DiagnoserErrorType);
            _pDeviceDiagnoser.m_DeviceInfoEventHandler += new DiagnosticEvent.DeviceInfoEventHandler(DeviceInfoH);
            _pDeviceDiagnoser.m_BatteryInfoEventHandler += new DiagnosticEvent.BatteryInfoEventHandler(BatteryInfoCallback);
            _pDeviceDiagnoser.m_TestProgressEventHandler += new DiagnosticEvent.TestProgressEventHandler(TestProgress);
            _pDeviceDiagnoser.m_TestAllDoneEventHandler += new DiagnosticEvent.TestAllDoneEventHandler(TestAllDone);
            _pDeviceDiagnoser.m_InfoUpdateEventHandler += new DiagnosticEvent.InformationUpdateEventHandler(InfoUpdate);

            _pADSPlgSimpleCtl = new ADSPlgSimpleCtl();
            _pADSPlgSimpleCtl.m_ErrorTypeHandler += new DiagnosticEvent.ErrorTypeHandler(DiagnoserErrorType);
            _pADSPlgSimpleCtl.m_DeviceInfoEventHandler += new DiagnosticEvent.DeviceInfoEventHandler(DeviceInfoH);
            _pADSPlgSimpleCtl.m_TestProgressEventHandler += new DiagnosticEvent.TestProgressEventHandler(TestProgress);
            _pADSPlgSimpleCtl.m_InfoUpdateEventHandler += new DiagnosticEvent.InformationUpdateEventHandler(InfoUpdate);
            // The last controller constructed becomes the static instance, which replaces any
            // earlier one.
            _DC = this;
        }
        public void Initial_pADSPlgSimpleCtl()
        {
            _pADSPlgSimpleCtl.GetTotalDeviceInfoAsync();
        }
        public void Initial_pDeviceDiagnoser()
        {
            _pDeviceDiagnoser.GetTotalDeviceInfoAsync();
        }

        /// <summary>
        /// Release device diagnoser handler and the ADS GLUE controller.
        /// </summary>
        ~DiagnosticController_Memory()
        {
            // The finalizer calls the same Release as the public path, so a second call does
            // nothing because both fields are already null.
            Release();
        }
        public void Release()
        {
            if (_pDeviceDiagnoser != null)
            {
                // Cancel is only queued here. The work item may still run after the handlers are
                // removed and the field is set to null below, which is why it uses a copy of the
                // field taken before queuing.
                DDiagnoserCancelAllTest();

                // Removing a newly created delegate works because delegate equality compares
                // target and method. The info-update handler is not removed on either controller.
                _pDeviceDiagnoser.m_ErrorTypeHandler -= new DiagnosticEvent.ErrorTypeHandler(DiagnoserErrorType);
                _pDeviceDiagnoser.m_DeviceInfoEventHandler -= new DiagnosticEvent.DeviceInfoEventHandler(DeviceInfoH);
                _pDeviceDiagnoser.m_BatteryInfoEventHandler -= new DiagnosticEvent.BatteryInfoEventHandler(BatteryInfoCallback);
                _pDeviceDiagnoser.m_TestProgressEventHandler -= new DiagnosticEvent.TestProgressEventHandler(TestProgress);
                _pDeviceDiagnoser.m_TestAllDoneEventHandler -= new DiagnosticEvent.TestAllDoneEventHandler(TestAllDone);
                _pDeviceDiagnoser.ReleaseEvent();
                _pDeviceDiagnoser = null;
            }
            if(_pADSPlgSimpleCtl != null)
            {
                _pADSPlgSimpleCtl.m_ErrorTypeHandler -= new DiagnosticEvent.ErrorTypeHandler(DiagnoserErrorType);
                _pADSPlgSimpleCtl.m_DeviceInfoEventHandler -= new DiagnosticEvent.DeviceInfoEventHandler(DeviceInfoH);
                _pADSPlgSimpleCtl.m_TestProgressEventHandler -= new DiagnosticEvent.TestProgressEventHandler(TestProgress);
                _pADSPlgSimpleCtl.Release();
                _pADSPlgSimpleCtl = null;
            }
        }

        /// <summary>
        /// Get all test items from UI select and not testing test item.
        /// It is a easier API of "Unit Test Flow".
        /// </summary>
        /// <returns>target all test item</returns>
        public List<MultiDevicesTests> GetAllTestItems()
        { 
            //One device per MultiDevicesTests
            List<Diag.DeviceManager> lDeviceManager = null;
            List<MultiDevicesTests> lAllTestItems = new List<MultiDevicesTests>();
            // A NullReferenceException is thrown here if called after Release.
            lDeviceManager = _pDeviceDiagnoser.m_AllDeviceMgrList;
            foreach (Diag.DeviceManager oDeviceManager in lDeviceManager)
            {
                // A device manager is included only if its first UI-selected device has test
                // items. Other selected devices are not checked.
                if (oDeviceManager.m_UISelectDeviceList.Count > 0)
                {
                    if (oDeviceManager.m_UISelectDeviceList[0].m_TestItemList.Count > 0)
                    {
                        lAllTestItems.Add(new MultiDevicesTests(oDeviceManager));
                    }
                }
            }
            
            // Plugin managers are added after native ones, so in the result the native devices
            // always come first.
            lDeviceManager = _pADSPlgSimpleCtl.m_AllDeviceMgrList;
            foreach (Diag.DeviceManager oDeviceManager in lDeviceManager)
            {
                if (oDeviceManager.m_UISelectDeviceList.Count > 0)
                {
                    if (oDeviceManager.m_UISelectDeviceList[0].m_TestItemList.Count > 0)
                    {
                        lAllTestItems.Add(new MultiDevicesTests(oDeviceManager));
                    }
                }
            }

            return lAllTestItems;
        }
        /// <summary>
        /// Input the test items we want to test.
        /// It will convert to test items to multi-device in 1 test sequences if the amount of test sequences is more than "one".
        /// It is a easier API of "DeviceDiagn_SelectTestItems" from CPPAPI.
        /// </summary>
        /// <param name="testList">target test item list</param>
        public void StartTest(List<MultiDevicesTests> testList)
        {
            List<SelectTestItem> lSelectTestItem = null; 
            MultiDevicesTestsList2SelectTestItemList(testList, ref lSelectTestItem);

            Log.d("StartTest: testList.m_strDeviceType: " + testList.First().m_strDeviceType);
            // Only the first entry's device type decides the route. A mixed list goes down one
            // path as a whole. An empty testList throws in First() on the calling thread, before
            // anything is queued.
            if (testList.First().m_strDeviceType.Equals(HDD_TYPE))
            {
                // HardDisk and RAM are folded into one group for the native diagnoser. The
                // conversion runs here on the caller's thread, so its exceptions are not caught by
                // Thread_StartTest.
                ThreadPool.QueueUserWorkItem(new WaitCallback(Thread_StartTest), ConvertSelectTestItemListToGroupList(lSelectTestItem));
            }
            else if (testList.First().m_strDeviceType.Equals(Memory_TYPE))
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(Thread_StartTest), ConvertSelectTestItemListToGroupList(lSelectTestItem));
            }
            else
            {
                // Every other device type is passed ungrouped and handled by the plugin
                // controller.
                ThreadPool.QueueUserWorkItem(new WaitCallback(Thread_StartTest), lSelectTestItem);
            }
                
        }

        /// <summary>
        /// Cancel exist diagnose.
        /// It is a easier API of "DeviceDiagn_CancelAllTest" and "DeviceDiagn_CancelTest" from CPPAPI.
        /// </summary>
        /// <param name="testList">target cancel extis test item list</param>
        public void StopTest(List<MultiDevicesTests> testList)
        {
            List<SelectTestItem> selectItemList = null;
            MultiDevicesTestsList2SelectTestItemList(testList, ref selectItemList);

                        
            // HardDisk and RAM cancel everything on the native diagnoser, whatever items were
            // passed. selectItemList is only used by the plugin branch.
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
                // The plugin cancel runs on a pool thread so the caller is not blocked. Exceptions
                // are logged here because on the thread they would end the process.
                ThreadPool.QueueUserWorkItem((stateInfo) =>
                {
                    try
                    {
                        // Checked again on the pool thread because Release may have set the field
                        // to null after the work was queued.
                        if (_pADSPlgSimpleCtl != null)
                        {
                            _pADSPlgSimpleCtl.CancelTest(selectItemList);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.e(COMPONENT + "StopTest: _pADSPlgSimpleCtl.CancelTest => Exception => " + e.ToString());
                    }
                }
                );
            }
        }

        public void DDiagnoserCancelAllTest()
        {
            if (_pDeviceDiagnoser == null)
            {
                Log.e(COMPONENT + "CancelAllTest: _deviceDiagnoser = null !");
                return;
            }

            Log.t(COMPONENT + "CancelAllTest(): Create a thread to run the CancelAllTest function of DeviceDianoser");
            // The cancel is queued on the pool, so this method returns before any test has
            // stopped. Completion is reported through the progress events.
            DeviceDiagnoserHandler_Memory oDiagnoser = _pDeviceDiagnoser;
            ThreadPool.QueueUserWorkItem((stateInfo) =>
                                            {
                                                try
                                                {
                                                    // A copy taken before queuing is used because Release
                                                    // sets the field to null and can run between queuing
                                                    // and execution.
                                                    if (oDiagnoser != null)
                                                    {
                                                        oDiagnoser.CancelAllTest();
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.e(COMPONENT + "DDiagnoserCancelAllTest: _pDeviceDiagnoser.CancelAllTest() => Exception => " + e.ToString());
                                                }
                                            }
                                        );
        }
        public void GetBatteryInfoList()
        {
            try
            {
                _pDeviceDiagnoser.StartGetBatteryInfo();
            }
            catch (Exception e)
            {
                Log.e(COMPONENT + "GetBatteryInfoList(): Exception => " + e.ToString());
            }
        }
        public void EndGetBatteryInfo()
        { 
            _pDeviceDiagnoser.EndGetBatteryInfo();
        }

        /// <summary>
        /// The function convert from multi-device list to select test item.
        /// One device, one select test item.
        /// </summary>
        /// <param name="lMultiDevicesTests">source multi-device list.</param>
        /// <param name="lSelectTestItem">target select test item.</param>
        private void MultiDevicesTestsList2SelectTestItemList(List<MultiDevicesTests> lMultiDevicesTests, ref List<SelectTestItem> lSelectTestItem)
        {
            if (lSelectTestItem == null)
            {
                // A null list is created and a non-null one is cleared, so the caller's list
                // always holds exactly one entry per input, in input order.
                lSelectTestItem = new List<SelectTestItem>();
            }
            else
            {
                lSelectTestItem.Clear();
            }
            foreach (MultiDevicesTests twoDevicesTest in lMultiDevicesTests)
            {
                lSelectTestItem.Add(twoDevicesTest.ToADS());
            }
        }

        private List<ADCommonType.GroupTestItem> ConvertSelectTestItemListToGroupList(List<ADCommonType.SelectTestItem> selectItemList)
        {
            List<ADCommonType.GroupTestItem> lRtnGroupItemList = new List<ADCommonType.GroupTestItem>();
            // The group takes its parallel flag from the first item only. An empty selectItemList
            // throws an out-of-range exception here. The index 0 also ends up in the group's name.
            ADCommonType.GroupTestItem oSelectGroupItem = new ADCommonType.GroupTestItem(String.Format("UISelectGroup({0})", 0), selectItemList[0].m_SupportParallel);

            lRtnGroupItemList.Add(oSelectGroupItem);

            oSelectGroupItem.m_SelectDeviceList = new List<ADCommonType.SelectDevice>();
            foreach (ADCommonType.SelectTestItem oSelectItem in selectItemList)
            {
                foreach (ADCommonType.SelectDevice oSelectDevice in oSelectItem.m_SelectDeviceList)
                {
                    // Devices with no test items are left out of the group.
                    if (oSelectDevice.m_TestItemList.Count > 0)
                    {
                        // Each device is stamped with its parent item's type. Thread_StartTest
                        // depends on this because it looks at the device type, not the item type,
                        // to find RAM entries. The SelectDevice objects are shared, not copied, so
                        // this change is also seen in the source list.
                        oSelectDevice.m_DeviceType = oSelectItem.m_DeviceType;
                        oSelectGroupItem.m_SelectDeviceList.Add(oSelectDevice);
                    }
                }
            }

            return lRtnGroupItemList;
        }

        /// <summary>
        /// Thread to start testing.
        /// </summary>
        /// <param name="ArgObj">source select test item.</param>
        private void Thread_StartTest(Object ArgObj)
        {
            try
            {
                // Dispatch depends on the runtime type StartTest queued. HardDisk and RAM tests
                // arrive as grouped lists, every other device type arrives as a plain
                // SelectTestItem list.
                if (ArgObj is List<ADCommonType.GroupTestItem>)
                {
                    List<ADCommonType.GroupTestItem> lSrcGroupItem = ArgObj as List<ADCommonType.GroupTestItem>;

                    if (lSrcGroupItem != null)
                    {
                        foreach (ADCommonType.GroupTestItem oGroupItem in lSrcGroupItem)
                        {
                            // Walks adjacent pairs so index i + 1 is always in range. After
                            // RemoveAt the list shrinks and the index is stepped back, so the
                            // entry that moved into i + 1 is checked too: [RAM, RAM, RAM]
                            // leaves [RAM] when the loop ends.
                            for (int i = 0; i + 1 < oGroupItem.m_SelectDeviceList.Count; i++)
                            {
                                // The test compares entry 0 with entry i + 1, not entry i. A RAM
                                // entry is removed only while the first device in the group is
                                // RAM; if entry 0 is not RAM, nothing is removed.
                                if (oGroupItem.m_SelectDeviceList[0].m_DeviceType == "RAM" && oGroupItem.m_SelectDeviceList[i + 1].m_DeviceType == "RAM")
                                {
                                    oGroupItem.m_SelectDeviceList.RemoveAt(i + 1);
                                    i--;
                                }
                            }
                        }
                        // Runs after the duplicate pass, so only the RAM entries still in the
                        // group get forced on. Every item on those devices is marked selected and
                        // set to the "FunctionTest" function type, whatever the UI chose.
                        foreach (ADCommonType.GroupTestItem GroupItem in lSrcGroupItem)
                        {
                            foreach (ADCommonType.SelectDevice SelectDevice in GroupItem.m_SelectDeviceList)
                            {
                                if (SelectDevice.m_DeviceType == "RAM")
                                {
                                    foreach (ADCommonType.DeviceTestItem TestItem in SelectDevice.m_TestItemList)
                                    {
                                        TestItem.m_SelectStatus = true;
                                        TestItem.m_FunctionType = "FunctionTest";
                                    }
                                }
                            }
                        }

                    }

                    // The type check repeats the outer one. A group list goes to the native
                    // diagnoser with the DTX test type and returns early, so the plugin branch
                    // below is never reached for it.
                    if (_pDeviceDiagnoser != null && ArgObj is List<ADCommonType.GroupTestItem>)
                    {
                        _pDeviceDiagnoser.SelectTest(lSrcGroupItem, ADCommonType.TestType.Individual);
                        Log.i("[ACCStd] _pDeviceDiagnoser.SelectTest");
                        return;
                    }
                }


                // A SelectTestItem list goes to the plugin controller. If the object is of neither
                // type, or the needed controller is null, nothing starts, and the plugin log line
                // below is still written.
                if (ArgObj is List<ADCommonType.SelectTestItem> && _pADSPlgSimpleCtl != null)
                {
                    _pADSPlgSimpleCtl.StartTest((List<ADCommonType.SelectTestItem>)ArgObj);
                }
                Log.i("[ACCStd] _pADSPlgSimpleCtl.StartTest");
            }
            catch (Exception e)
            {
                Log.e(COMPONENT + "Thread_StartTest: Exception => " + e.ToString());
            }
        }

        /// <summary>
        /// Callback function of get error. If you get the error, you should check data and re-do the test again.
        /// It is a test done control, and auto reply to the CPPAPI.
        /// </summary>
        /// <param name="source">it will be always "DiagnosticsController".</param>
        /// <param name="e">get value from CPPAPI.</param>
        private void DiagnoserErrorType(Object source, DiagnosticEvent.ErrorEventArgs e)
        {
            Log.w(COMPONENT + "[DiagnoserErrorType] Get error: " + e.GetErrorType().ToString());
            if (ErrorEvent != null)
            {
                ErrorEvent(this, new ACCEvents.ErrorEventArgs(ACCEvents.ErrorType.Diagnostic_UnknownError));
            }
        }

        /// <summary>
        /// The device event handler, when we get the message form the device info, we will do something.
        /// </summary>
        /// <param name="source">it is a callback param, undone.</param>
        /// <param name="e">it is a callback param, undone.</param>
        private void DeviceInfoH(Object source, DiagnosticEvent.DeviceInfoEventArgs e)
        {
            Boolean bReady;
            // Both controllers call this from their own threads, so the two ready flags are read
            // and written under one lock.
            lock (_pReadyLocker)
            {
                // The sender is matched by reference. Once Release has set a field to null, a
                // callback with a non-null source no longer matches it.
                if (source == _pDeviceDiagnoser)
                {
                    _bDeviceDiagnoserReady = true;
                }
                else if (source == _pADSPlgSimpleCtl)
                {
                    _bADSPlgSimpleCtlReady = true;
                }
                // Diagnostic_InitComplete is raised only after both the native diagnoser and the plugin
                // controller have reported device info at least once. From then on, every
                // device-info callback from either source raises it again.
                bReady = _bDeviceDiagnoserReady & _bADSPlgSimpleCtlReady;
            }
            
            // The error event is read after the lock is released, and can be null by the time it
            // is used if a subscriber detaches in between.
            if (bReady && ErrorEvent != null)
            {
                ErrorEvent(this, new ACCEvents.ErrorEventArgs(ACCEvents.ErrorType.Diagnostic_InitComplete));
            }
        }

        private void BatteryInfoCallback(Object source, DiagnosticEvent.BatteryInfoEventArgs e)
        {

        }

        /// <summary>
        /// The progress event handler, it will get how high percentage the test currency.
        /// It is a test done control, and auto reply to the CPPAPI.
        /// </summary>
        /// <param name="source">it is a callback param, undone.</param>
        /// <param name="e">it is a callback param, undone.</param>
        private void TestProgress(Object source, DiagnosticEvent.TestProgressEventArgs e)
        {
            // When nobody subscribes, the event is dropped before any conversion is done.
            if (TestProgressEvent == null)
            { return; }
            ACCEvents.TestProgressEventArgs.TestStatus teststatus = DiagnosticController.ToAccStatus(e.m_TestStatus);

            ACCEvents.TestProgressEventArgs arg = new ACCEvents.TestProgressEventArgs(
                                                        e.m_DeviceType,
                                                        e.m_DeviceTypeForMultiDevice, 
                                                        e.m_DeviceCaptionForUI,
                                                        e.m_FunctionType,
                                                        e.m_Percentage,
                                                        e.m_remainingSec,
                                                        e.m_Title, 
                                                        e.m_Log, 
                                                        teststatus,
                                                        e.m_isCancelledByUser);  

            TestProgressEvent(this, arg);
        }
        /// <summary>
        /// The test done event handler, it will get the callback when all the test done.
        /// </summary>
        /// <param name="source">it is a callback param, undone.</param>
        /// <param name="e">it is a callback param, undone.</param>
        private void TestAllDone(Object source, DiagnosticEvent.TestAllDoneEventArgs e)
        {
            if (TestAllDoneEvent == null)
            { return; }

            TestAllDoneEvent(this, new ACCEvents.TestAllDoneEventArgs("All test done"));
        }

        /// <summary>
        /// The Info Update event handler, when we get the message of FrontCam or BTCam, then we will update it to Form_main.
        /// </summary>
        /// <param name="source">it is a callback param, undone.</param>
        /// <param name="e">it is a callback param, undone.</param>
        private void InfoUpdate(Object source, DiagnosticEvent.InformationUpdateEventArgs e)
        {
            if (DeviceInfoUpdateEvent == null)
            { return; }
            DeviceInfoUpdateEvent(this, new DeviceInfoUpdateEventArgs(e));
        }
        public List<Device> _Devices
        {
            get
            {
                if (_pDeviceDiagnoser != null)
                {
                    // Logged at error level, and written on every read of the property.
                    Log.e(COMPONENT + " _pDeviceDiagnoser.m_AllDeviceList count => " + _pDeviceDiagnoser.m_AllDeviceList.Count);
                    // This returns the diagnoser's own list, not a copy. After Release it returns
                    // null.
                    return _pDeviceDiagnoser.m_AllDeviceList;
                }
                else
                    return null;
            }
        }
    }

    public class CustomizeSetting
    {
        public enum Type
        {
            PullDown_Menus = 0,
            Input_Interge,
            Check_Box,
            Input_Int64,
        }

        public Type m_ParameterType;
        public List<string> m_SettingList;
        public string m_Description = string.Empty;
        public string m_Unit = string.Empty;
        private Int64 m_ParameterValue = 0;
        public Int64 m_MaxParameter = -1;
        public Int64 m_MinParameter = -1;

        private Boolean m_bShowsOnUI = true;

        /// <summary>
        /// Deep-copies the setting list, so the copy and the source can change independently. A
        /// null source list becomes an empty list.
        /// </summary>
        public CustomizeSetting(CustomizeSetting source)
        {
            m_Description = source.m_Description;
            m_SettingList = new List<string>();
            if (source.m_SettingList != null)
            {
                foreach (string oStr in source.m_SettingList)
                {
                    m_SettingList.Add(oStr);
                }
            }
            m_ParameterType = source.m_ParameterType;
            m_Unit = source.m_Unit; ;

            // A 64-bit read keeps Int64 values whole. The int getter would cut them short.
            m_ParameterValue = source.GetParameterValue64();
            m_bShowsOnUI = source.AllowUIShowsSetting;
            m_MaxParameter = source.m_MaxParameter;
            m_MinParameter = source.m_MinParameter;
        }

        public CustomizeSetting(ADCommonType.CustomizeSetting input)
        {
            // An input type not listed here leaves the enum default, PullDown_Menus.
            switch (input.m_ParameterType)
            {
                case ADCommonType.CustomizeSetting.Type.PullDown_Menus:
                    this.m_ParameterType = CustomizeSetting.Type.PullDown_Menus;
                    break;
                case ADCommonType.CustomizeSetting.Type.Input_Interge:
                    this.m_ParameterType = CustomizeSetting.Type.Input_Interge;
                    break;
                case ADCommonType.CustomizeSetting.Type.Check_Box:
                    this.m_ParameterType = CustomizeSetting.Type.Check_Box;
                    break;
                case ADCommonType.CustomizeSetting.Type.Input_Int64:
                    this.m_ParameterType = CustomizeSetting.Type.Input_Int64;
                    break;
            }
            this.m_Description          = input.m_Description;
            this.m_Unit                 = input.m_Unit;
            this.m_ParameterValue       = input.GetParameterValue64();
            this.m_MaxParameter         = input.m_MaxParameter;
            this.m_MinParameter         = input.m_MinParameter;
            this.m_bShowsOnUI           = input.AllowUIShowsSetting;
            // A null input list leaves m_SettingList null, unlike the copy constructor.
            if (input.m_SettingList != null)
            {
                this.m_SettingList = new List<string>();
                foreach (string str_setting in input.m_SettingList)
                {
                    this.m_SettingList.Add(str_setting);
                }
            }
        }
        public ADCommonType.CustomizeSetting ToADS()
        {
            // Defaults to PullDown_Menus if the type is not matched.
            ADCommonType.CustomizeSetting.Type type =ADCommonType.CustomizeSetting.Type.PullDown_Menus;
            switch(m_ParameterType)
            {
                case Type.PullDown_Menus:
                    type = ADCommonType.CustomizeSetting.Type.PullDown_Menus;
                    break;
                case Type.Input_Interge:
                    type = ADCommonType.CustomizeSetting.Type.Input_Interge;
                    break;
                case Type.Check_Box:
                    type = ADCommonType.CustomizeSetting.Type.Check_Box;
                    break;
                case Type.Input_Int64:
                    type = ADCommonType.CustomizeSetting.Type.Input_Int64;
                    break;
            }
            // The min and max limits are not passed to the new ADS setting.
            ADCommonType.CustomizeSetting output = new ADCommonType.CustomizeSetting(type, this.m_Description, this.m_Unit);
            output.SetParameterValue(this.m_ParameterValue);
            output.AllowUIShowsSetting = this.m_bShowsOnUI;
            if (this.m_SettingList != null)
            {
                output.m_SettingList = new List<string>();
                foreach (string str_setting in this.m_SettingList)
                {
                    output.m_SettingList.Add(str_setting);
                }
            }
            return output;
        }
        public void SetParameterValue(int value)
        {
            m_ParameterValue = value;
        }
        public void SetParameterValue(Int64 value_i64)
        {
            m_ParameterValue = value_i64;
        }
        public int GetParameterValue()
        {
            // A plain cast drops the high bits, so 4294967296 reads back as 0.
            return (int)m_ParameterValue;
        }
        public long GetParameterValue64()
        {
            return m_ParameterValue;
        }
        public Boolean AllowUIShowsSetting
        {
            set { m_bShowsOnUI = value; }
            get { return m_bShowsOnUI; }
        }
    }
    /*
     * Test Item class for DiagnosticControllerHandler.
     * This class will convert test item into the class of ADSGLUE, it is a easily way to U can connect with it.
     * A device has several different test items. It is the INPUT type of DiagnosticController.
    **/

    /// <summary>
    /// This class saves the test item from DeviceTestItem of ADSGlue.
    /// It includes all items that can be testing.
    /// </summary>
    public class TestItem
    {
        #region Public variables.
        public bool m_bSelectStatus;
        public bool m_bIsSupportParallel;
        public TestResult m_enTestResult;
        public float m_progress;
        #endregion

        #region Public props
        private List<CustomizeSetting> m_lMultiCustomSetting;
        public string m_strOptionName { get{ return _strOptionName;} }
        public List<CustomizeSetting> CustomizeSettingList
        {
            get { return m_lMultiCustomSetting; }
        }
        #endregion

        #region Public variables
        public int m_iCycleCount = -1;
        public int m_iPeriodSec = -1;
        public bool m_bIsSupport = true;
        public String m_strTestLog = String.Empty;
        #endregion

        #region Private variables
        private string _strOptionName = String.Empty;
        #endregion

        /// <summary>
        /// Settings are deep-copied. A null list stays null, which lets ToADS pass null through.
        /// </summary>
        public TestItem(string name, bool select, TestResult result = TestResult.None, bool isSupport = true, List<CustomizeSetting> customizeSettingList = null)
        {
            _strOptionName = name;
            m_bSelectStatus = select;
            m_enTestResult = result;
            m_bIsSupport = isSupport;
            if (customizeSettingList != null)
            {
                m_lMultiCustomSetting = new List<CustomizeSetting>();
                foreach (CustomizeSetting oCusSetting in customizeSettingList)
                {
                    CustomizeSetting oCopy = new CustomizeSetting(oCusSetting);
                    m_lMultiCustomSetting.Add(oCopy);
                }
            }
        }
        public TestItem(string name, bool select, int cycleCount, int periodSec, TestResult result = TestResult.None, bool isSupport = true, List<CustomizeSetting> customizeSettingList = null)
            : this(name, select, result, isSupport, customizeSettingList)
        {
            m_iCycleCount = cycleCount;
            m_iPeriodSec = periodSec;
        }
        public TestItem(string name, bool select, bool isParallel, TestResult result = TestResult.None, bool isSupport = true, List<CustomizeSetting> customizeSettingList = null)
            : this(name, select, result, isSupport, customizeSettingList)
        {
            m_bIsSupportParallel = isParallel;
        }
        public TestItem(string name, bool select, bool isParallel, int cycleCount, int periodSec, TestResult result = TestResult.None, bool isSupport = true, List<CustomizeSetting> customizeSettingList = null)
            : this(name, select, result, isSupport, customizeSettingList)
        {
            m_iCycleCount = cycleCount;
            m_iPeriodSec = periodSec;
            m_bIsSupportParallel = isParallel;
        }

        public TestItem Clone()
        {
            // Clone deep-copies the settings through the constructor. The test log is not carried
            // over and goes back to empty.
            return new TestItem(m_strOptionName, m_bSelectStatus, m_bIsSupportParallel, m_iCycleCount, m_iPeriodSec, m_enTestResult, m_bIsSupport,
                CustomizeSettingList);
        }
        
        public TestItem(ADCommonType.DeviceTestItem input)
        {
            this._strOptionName = input.m_OptionName;

            this.m_bSelectStatus = input.m_SelectStatus;
            this.m_bIsSupportParallel = input.m_IsSupportParallel;
            this.m_iCycleCount = input.m_CycleCount;
            this.m_iPeriodSec = input.m_PeriodSec;
            //Convert type : From ADS(C#) to ACCStd(C#)
            switch (input.m_TestResult)
            {
                case ADCommonType.TestExcuteResult.None:
                    this.m_enTestResult = TestResult.None;
                    break;
                case ADCommonType.TestExcuteResult.Pass:
                    this.m_enTestResult = TestResult.Pass;
                    break;
                case ADCommonType.TestExcuteResult.Failed:
                    this.m_enTestResult = TestResult.Failed;
                    break;
                case ADCommonType.TestExcuteResult.Testing:
                    this.m_enTestResult = TestResult.Testing;
                    break;
                case ADCommonType.TestExcuteResult.Cancelled:
                    this.m_enTestResult = TestResult.Cancelled;
                    break;
                case ADCommonType.TestExcuteResult.NotSupported:
                    this.m_enTestResult = TestResult.NotSupported;
                    break;
                case ADCommonType.TestExcuteResult.Timeout:
                    this.m_enTestResult = TestResult.Timeout;
                    break;
                case ADCommonType.TestExcuteResult.Warning:
                    this.m_enTestResult = TestResult.Warning;
                    break;
            }
            this.m_bIsSupport = input.m_IsSupport;
            this.m_strTestLog = input.m_TestLog;

            if (input.CustomizeSettingList != null)
            {
                this.m_lMultiCustomSetting = new List<CustomizeSetting>();
                foreach (ADCommonType.CustomizeSetting customSetting in input.CustomizeSettingList)
                {
                    CustomizeSetting cukItem = new CustomizeSetting(customSetting);
                    this.m_lMultiCustomSetting.Add(cukItem);
                }
            }
        }
        public ADCommonType.DeviceTestItem ToADS()
        {
            ADCommonType.TestExcuteResult testresult = ADCommonType.TestExcuteResult.None;
            switch (this.m_enTestResult)
            {
                case TestResult.None:
                    testresult = ADCommonType.TestExcuteResult.None;
                    break;
                case TestResult.Pass:
                    testresult = ADCommonType.TestExcuteResult.Pass;
                    break;
                case TestResult.Failed:
                    testresult = ADCommonType.TestExcuteResult.Failed;
                    break;
                case TestResult.Testing:
                    testresult = ADCommonType.TestExcuteResult.Testing;
                    break;
                case TestResult.Cancelled:
                    testresult = ADCommonType.TestExcuteResult.Cancelled;
                    break;
                case TestResult.NotSupported:
                    testresult = ADCommonType.TestExcuteResult.NotSupported;
                    break;
                case TestResult.Timeout:
                    testresult = ADCommonType.TestExcuteResult.Timeout;
                    break;
                case TestResult.Warning:
                    testresult = ADCommonType.TestExcuteResult.Warning;
                    break;
            }
            List<ADCommonType.CustomizeSetting> customSetting = null;
            if (this.m_lMultiCustomSetting != null)
            {
                customSetting = new List<ADCommonType.CustomizeSetting>();
                foreach (CustomizeSetting customList in this.m_lMultiCustomSetting)
                {
                    customSetting.Add(customList.ToADS());
                }
            }

            // The second argument is always an empty string. The test log and progress are not
            // sent back.
            ADCommonType.DeviceTestItem output = new ADCommonType.DeviceTestItem(
                this._strOptionName, String.Empty, this.m_bSelectStatus, this.m_bIsSupportParallel,
                this.m_iCycleCount, this.m_iPeriodSec, testresult, this.m_bIsSupport, customSetting);
            return output;
        }
    }
}
