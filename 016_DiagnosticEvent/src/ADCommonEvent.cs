/*
 * Defines the payload classes and handler signatures that the diagnostic components pass when they
 * raise events. The payloads cover device and battery lists, sensor readings, errors, information
 * updates, script loading, log send and get results, test state changes, progress, cancellation
 * and final results. Most argument classes are filled once by a constructor and then exposed
 * through getters, so a handler sees what the raiser passed. A few members are settable: the
 * battery lists, ChangedStatus, execution time and the retry choice on EventProcResult. Lists are
 * stored by reference and never copied, so a change made by either side after the event is raised
 * is visible to the other.
 */
using ADCommonType;
using System;
using System.Collections.Generic;

namespace DiagnosticEvent
{
    /// <summary>
    /// Marks whether an information update opens or closes a change. InformationUpdateEventArgs
    /// uses ChangedEnd when a constructor does not pass a value.
    /// </summary>
    public enum ChangedStatus
    {
        ChangedStart,
        ChangedEnd
    }

    /// <summary>
    /// Handler signature for events that carry a CustomizeScriptEventArgs, which is declared
    /// further down in this namespace.
    /// </summary>
    public delegate void CustomizeScriptEventHandler(object source, CustomizeScriptEventArgs e);

    /// <summary>
    /// Wraps a list of DeviceTypeInfo for device-information events. The list is kept by reference,
    /// so the receiver gets the very list the raiser built, and gets null if null was passed.
    /// </summary>
    public class DeviceInfoEventArgs : EventArgs
    {
        private List<DeviceTypeInfo> m_sDeviceInfoList;

        public DeviceInfoEventArgs(List<DeviceTypeInfo> deviceInfoList)
        {
            m_sDeviceInfoList = deviceInfoList;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so items a handler adds are also seen by the
        /// raiser.
        /// </summary>
        public List<DeviceTypeInfo> GetDeviceInfo()
        {
            return m_sDeviceInfoList;
        }
    }

    /// <summary>
    /// Handler signature for events that carry a DeviceInfoEventArgs.
    /// </summary>
    public delegate void DeviceInfoEventHandler(object source, DeviceInfoEventArgs e);

    /// <summary>
    /// Holds up to three battery information lists, one per battery slot. The lists are filled
    /// through the setters after construction, not through constructor arguments.
    /// </summary>
    public class BatteryInfoEventArgs : EventArgs
    {
        /// <summary>
        /// All three slots start null, so a handler reading a slot that was never set gets null,
        /// not an empty list.
        /// </summary>
        public BatteryInfoEventArgs()
        {
            m_PrimaryBatteryInfoList = null;
            m_SecondBatteryInfoList = null;
            m_ThirdBatteryInfoList = null;
        }

        private List<BatteryInformation> m_PrimaryBatteryInfoList;  

        /// <summary>
        /// The getter and setter pass the reference straight through, and setting null clears the
        /// slot. The other two slots behave the same way.
        /// </summary>
        public List<BatteryInformation> PrimaryBatteryInfo 
        {
            get { return m_PrimaryBatteryInfoList; }
            set { m_PrimaryBatteryInfoList = value; }
        }

        private List<BatteryInformation> m_SecondBatteryInfoList;  

        public List<BatteryInformation> SecondaryBatteryInfo 
        {
            get { return m_SecondBatteryInfoList; }
            set { m_SecondBatteryInfoList = value; }
        }

        private List<BatteryInformation> m_ThirdBatteryInfoList;  

        public List<BatteryInformation> ThirdBatteryInfo 
        {
            get { return m_ThirdBatteryInfoList; }
            set { m_ThirdBatteryInfoList = value; }
        }
    }

    /// <summary>
    /// Handler signature for battery events; the handler reads each slot through its property.
    /// </summary>
    public delegate void BatteryInfoEventHandler(object source, BatteryInfoEventArgs e);

    /// <summary>
    /// Handler signature for hardware monitor readings, which arrive as DeviceMonitorEventArgs.
    /// </summary>
    public delegate void HWMonitorHandler(object source, DeviceMonitorEventArgs e);

    /// <summary>
    /// A fixed snapshot of one sensor reading: the device and sensor it came from, plus the
    /// current, minimum and maximum values. Every field is readonly and is set only in the
    /// constructor.
    /// </summary>
    public class DeviceMonitorEventArgs : EventArgs
    {
        readonly HWMonitorType _monitorType;
        readonly MonitorSensorType _sensorType;
        readonly string _sDeviceName;
        readonly string _sSensorName;
        readonly string _sIdentifier;
        /// <summary>
        /// Value, min and max are nullable floats, so a reading can carry no number at all. A
        /// handler then gets null, not zero.
        /// </summary>
        readonly float? _fValue;
        readonly float? _fMin;
        readonly float? _fMax;

        /// <summary>
        /// The parameter order differs from the field order: identifier comes third, before
        /// sensorType and sensorName. A caller passing strings by position must put the identifier
        /// there.
        /// </summary>
        public DeviceMonitorEventArgs(HWMonitorType deviceType, string deviceName, string identifier, MonitorSensorType sensorType, string sensorName, float? value, float? min, float?max)
        {
            _monitorType = deviceType;
            _sensorType = sensorType;
            _sDeviceName = deviceName;
            _sSensorName = sensorName;
            _sIdentifier = identifier;
            _fValue = value;
            _fMin = min;
            _fMax = max;
        }

        /// <summary>
        /// The properties have m_ prefixed names but only wrap the readonly fields, so none of them
        /// can change after construction.
        /// </summary>
        public HWMonitorType m_monitorType
        {
            get { return _monitorType; }
        }
        public MonitorSensorType m_sensorType
        {
            get { return _sensorType; }
        }

        public string m_sDeviceName
        {
            get { return _sDeviceName; }
        }

        public string m_sSensorName
        {
            get { return _sSensorName; }
        }

        public string m_sIdentifier
        {
            get { return _sIdentifier; }
        }

        public float? m_fValue
        {
            get { return _fValue; }
        }

        public float? m_fMin
        {
            get { return _fMin; }
        }

        public float? m_fMax
        {
            get { return _fMax; }
        }
    }

    /// <summary>
    /// Error codes carried by ErrorEventArgs. None is 0, so default(ErrorType) reads as None, and
    /// the other members take 1, 2, 3 and so on in declaration order. Inserting a member in the
    /// middle renumbers every member after it, which matters wherever the codes are stored or
    /// passed as integers.
    /// </summary>
    public enum ErrorType
    {
        None = 0,
        FCInit_Complete,
        FCInit_FailToConnServer,
        FCInit_CaseIDNotFound,
        FCInit_FailToGetNeededScript,
        FCInit_FailCreateAspCaseID,
        TestItemNoSupportInScript,
        ServerOff_NextTestAction,
        ServerOff_StartTestScript,
        ServerOff_TestComplete,
        ServerOff_SendSmartInfoFail,
        ServerOff_SendBSODInfoFail,
        ServerOff_SendBatteryInfoFail,
        LogManager_FailToSendInfo,   
        LogManager_NotSupportedVersion    
    }

    /// <summary>
    /// Error Information Event Argument Class for Inter-Process Notification
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The message starts as an empty string and the result as a new EventProcResult. A
        /// constructor that does not set them still leaves both non-null for handlers.
        /// </summary>
        private ErrorType _error;
        private string _errorMsg = string.Empty;
        private EventProcResult _eventProcRes = new EventProcResult();

        public ErrorEventArgs(ErrorType error)
        {
            _error = error;
        }

        /// <summary>
        /// Chains to the one-argument constructor for the error code, then adds the message.
        /// </summary>
        public ErrorEventArgs(ErrorType error, string errorMsg) : this(error)
        {
            _errorMsg = errorMsg;
        }

        /// <summary>
        /// Does not chain, but the field initializer already supplies the empty message. Passing
        /// null for eventProcRes replaces the default instance, so EventProcRes then returns null.
        /// </summary>
        public ErrorEventArgs(ErrorType error, EventProcResult eventProcRes)
        {
            _error = error;
            _eventProcRes = eventProcRes;            
        }

        /// <summary>
        /// Chains to the error-only constructor, then sets both message and result. Passing null
        /// for eventProcRes has the same effect as in the constructor above.
        /// </summary>
        public ErrorEventArgs(ErrorType error, string errorMsg, EventProcResult eventProcRes)
                                  : this(error)
        {
            _errorMsg = errorMsg;
            _eventProcRes = eventProcRes;
        }

        public ErrorType GetErrorType()
        {
            return _error;
        }

        public string GetErrorMsg()
        {
            return _errorMsg;
        }

        /// <summary>
        /// Returned by reference, so a handler that sets BUserRetryChoice changes the same object
        /// the raiser holds. The raiser can read the choice through this property after the event
        /// returns.
        /// </summary>
        public EventProcResult EventProcRes
        {
            get
            {
                return _eventProcRes;
            }
        }
    }

    /// <summary>
    /// Handler signature for error events. A handler may record the user's retry choice on
    /// e.EventProcRes.
    /// </summary>
    public delegate void ErrorTypeHandler(object source, ErrorEventArgs e);

    /// <summary>
    /// Device Information Update Event Argument Class for Inter-Process Notification
    /// </summary>
    public class InformationUpdateEventArgs :  EventArgs
    {
        private bool _bEnableDisableChanged;
        private List<DeviceInfo> _deviceInfoList; //for device item changed 
        private string _deviceType = string.Empty;
        private string _deviceTypeForMultiDevice = string.Empty;
        /// <summary>
        /// Stays ChangedEnd unless the five-argument constructor or the setter changes it.
        /// </summary>
        private ChangedStatus _changedStatus = ChangedStatus.ChangedEnd;

        /// <summary>
        /// The shorter overloads chain to this constructor. When deviceInfoList is null the field
        /// keeps its default, which is also null, so m_DeviceInfoList returns null in that case
        /// rather than an empty list.
        /// </summary>
        public InformationUpdateEventArgs(string deviceType, bool enableDisableChanged, 
                                        string deviceTypeForMultiDevice, List<DeviceInfo> deviceInfoList)
        {
            _deviceType = deviceType;
            _bEnableDisableChanged =  enableDisableChanged;
            _deviceTypeForMultiDevice = deviceTypeForMultiDevice;
            if(deviceInfoList != null)
            {
                _deviceInfoList = deviceInfoList;
            }
        }

        /// <summary>
        /// A device-list update with no enable/disable change: chains with enableDisableChanged set
        /// to false.
        /// </summary>
        public InformationUpdateEventArgs(string deviceType, string deviceTypeForMultiDevice, List<DeviceInfo> deviceInfoList) 
                                :this(deviceType, false, deviceTypeForMultiDevice, deviceInfoList)
        {
        }

        /// <summary>
        /// An enable/disable notice with no list: the multi-device type becomes an empty string and
        /// the list is null.
        /// </summary>
        public InformationUpdateEventArgs(string deviceType, bool enableDisableChanged)
                            : this(deviceType, enableDisableChanged, string.Empty, null)
        {
        }

        /// <summary>
        /// Runs the main constructor, then records the change status. This is the only constructor
        /// that can set ChangedStart.
        /// </summary>
        public InformationUpdateEventArgs(string deviceType, bool enableDisableChanged,
                                        string deviceTypeForMultiDevice, List<DeviceInfo> deviceInfoList,
                                        ChangedStatus changedStatus)
                          : this(deviceType, enableDisableChanged, deviceTypeForMultiDevice, deviceInfoList)
        {
            _changedStatus = changedStatus;
        }

        public string m_DeviceType
        {
            get
            {
                return _deviceType;
            }
        }

        public bool m_bEnableDisableChanged
        {
            get {return _bEnableDisableChanged;}
        }

        public string m_DeviceTypeForMultiDevice
        {
            get { return _deviceTypeForMultiDevice; }
        }

        public List<DeviceInfo> m_DeviceInfoList
        {
            get
            { 
                return _deviceInfoList;
            }
        }

        /// <summary>
        /// The only settable member of this class, so the status can be changed after the event
        /// object is built.
        /// </summary>
        public ChangedStatus m_ChangedStatus
        {
            get { return _changedStatus; }
            set { _changedStatus = value; }
        }
        
    };

    /// <summary>
    /// Handler signature for information-update events.
    /// </summary>
    public delegate void InformationUpdateEventHandler(object source, InformationUpdateEventArgs e);

    /// <summary>
    /// Script Load Event Argument Class for Inter-Process Notification
    /// </summary>
    public class LoadScriptEventArgs : EventArgs
    {
        /// <summary>
        /// Start and Done pairs for each script kind: quick scan, three SOAK lengths and customize.
        /// None is 0 and the values run in declaration order, so each Done value is one greater
        /// than its Start value.
        /// </summary>
        public enum LoadScriptStatus
        {
            None=0,
            QuickScanLoadScriptStart,
            QuickScanLoadScriptDone,
            SOAKShortLoadScriptStart,
            SOAKShortLoadScriptDone,
            SOAKNormalLoadScriptStart,
            SOAKNormalLoadScriptDone,
            SOAKExtendedLoadScriptStart,
            SOAKExtendedLoadScriptDone,
            CustomizeLoadScriptStart,
            CustomizeLoadScriptDone
        };

        private LoadScriptStatus _status;

        public LoadScriptEventArgs(LoadScriptStatus status)
        {
            _status = status;
        }

        /// <summary>
        /// Returns the status given at construction; nothing can change it afterwards.
        /// </summary>
        public LoadScriptStatus GetStatus()
        {
            return _status;
        }
    }

    /// <summary>
    /// Customize Script Operation Event Argument Class for Inter-Process Notification
    /// </summary>
    public class CustomizeScriptEventArgs : EventArgs
    {
        private List<ScriptItem> m_ScriptItemList;

        /// <summary>
        /// Keeps the script list by reference, and GetScriptList returns that same list.
        /// </summary>
        public CustomizeScriptEventArgs(List<ScriptItem> scriptItemList)
        {
            m_ScriptItemList = scriptItemList;
        }

        public List<ScriptItem> GetScriptList()
        {
            return m_ScriptItemList;
        }
    }

    /// <summary>
    /// A mutable result that a handler can write while an event is being processed. It holds one
    /// flag, the user's retry choice, which starts false, so the raiser reads false unless some
    /// handler sets it.
    /// </summary>
    public class EventProcResult
    {
        private bool bUserRetryChoice = false;
        
        public bool BUserRetryChoice
        {
            get { return bUserRetryChoice; }
            set { bUserRetryChoice = value; }
        }
    }

    /// <summary>
    /// Describes the result of sending a log: its type and status, plus one of these, depending on
    /// the constructor: a return value, a result object, or a case ID with a repair technician ID.
    /// The constructors do not chain, so each one assigns type and status itself, and any member a
    /// constructor skips keeps its field initializer.
    /// </summary>
    public class SendEventArgs : EventArgs
    {
        /// <summary>
        /// Type and status only. Result stays null because its field has no initializer, the two ID
        /// strings stay empty, and EventProcRes is a new object.
        /// </summary>
        public SendEventArgs(LogType type, LogStatus status)
        {
            this.lType = type;
            this.lStatus = status;
        }

        /// <summary>
        /// Adds the return value. Result is null, not empty, for objects built by the constructors
        /// that take no return value.
        /// </summary>
        public SendEventArgs(LogType type, LogStatus status, string ReturnValue)
        {
            this.lType = type;
            this.lStatus = status;
            this.sReturnValue = ReturnValue;
        }

        /// <summary>
        /// Passing null for ProcRes replaces the default instance, so EventProcRes then returns
        /// null.
        /// </summary>
        public SendEventArgs(LogType type, LogStatus status, string ReturnValue, EventProcResult ProcRes)
        {
            this.lType = type;
            this.lStatus = status;
            this.sReturnValue = ReturnValue;
            this.eventProcRes = ProcRes;
        }

        /// <summary>
        /// Case ID and technician ID form; Result stays null and EventProcRes keeps its default
        /// instance.
        /// </summary>
        public SendEventArgs(LogType type, LogStatus status, string CaseID, string RepairTechnicianID)
        {
            this.lType = type;
            this.lStatus = status;
            this.sCaseID = CaseID;
            this.sRepairTechnicianID = RepairTechnicianID;
        }

        public LogType Type
        {
            get { return lType; }
        }

        public LogStatus Status
        {
            get { return lStatus; }
        }

        public string Result
        {
            get { return sReturnValue; }
        }

        public string CaseID
        {
            get { return sCaseID; }
        }

        public string RepairTechnicianID
        {
            get { return sRepairTechnicianID; }
        }

        public EventProcResult EventProcRes
        {
            get { return eventProcRes; }
        }
        
        private LogType lType;
        private LogStatus lStatus;
        private bool bRetryFlag = false;
        private string sReturnValue;
        private string sCaseID = string.Empty;
        private string sRepairTechnicianID = string.Empty;
        private EventProcResult eventProcRes = new EventProcResult();
    }

    /// <summary>
    /// alert Information Event Argument Class for Inter-Process Notification
    /// </summary>
    public class GetEventArgs : EventArgs
    {
        /// <summary>
        /// The general form takes an error message and an optional script type, which defaults to
        /// TestType.None. Each constructor fills only its own group of fields, and every other
        /// field keeps the defaults declared at the bottom of the class: IDs of -1,
        /// DefaultFinalTestType QuickScan, null lists and empty strings.
        /// </summary>
        public GetEventArgs(LogType type, LogStatus status, string ErrorMessage, TestType sScriptType = TestType.None)
        {
            this.lType = type;
            this.lStatus = status;
            this.sErrorMsg = ErrorMessage;
            this.scriptType = sScriptType;
        }

        /// <summary>
        /// Case ID and technician ID form. ErrorMessage stays empty, and the script type is left at
        /// default(TestType), not at the explicit None set by the constructor above.
        /// </summary>
        public GetEventArgs(LogType type, LogStatus status, string CaseID, string RepairTechnicianID)
        {
            this.lType = type;
            this.lStatus = status;
            this.sCaseID = CaseID;
            this.sRepairTechnicianID = RepairTechnicianID;
        }

        /// <summary>
        /// Reports a move from one test to the next: the current and previous test IDs, the current
        /// and previous report states, and the SOAK pass flag.
        /// </summary>
        public GetEventArgs(LogType type, LogStatus status, int CurrentTestID, int PreTestID, ReportType CurrentStateID, ReportType PreStateID, bool SOAKPass)
        {
            this.lType = type;
            this.lStatus = status;
            this.sCurrentTestID = CurrentTestID;
            this.sPreTestID = PreTestID;
            this.sCurrentStateID = CurrentStateID;
            this.sPreStateID = PreStateID;
            this.sSOAKPass = SOAKPass;
        }

        /// <summary>
        /// Test result list only, stored by reference.
        /// </summary>
        public GetEventArgs(LogType type, LogStatus status, List<SelectTestItem> TestResultList)
        {
            this.lType = type;
            this.lStatus = status;
            this.testResultList = TestResultList;
        }

        /// <summary>
        /// Two lists stored together: all device information and all selected test items.
        /// </summary>
        public GetEventArgs(LogType type, LogStatus status, List<AllDeviceTypeInfo> AllDeviceInfoList, List<AllSelectTestItem> AllTestItemList)
        {
            this.lType = type;
            this.lStatus = status;
            this.allDeviceInfoList = AllDeviceInfoList;
            this.allTestItemList = AllTestItemList;
        }

        public GetEventArgs(LogType type, LogStatus status, BackendScriptItem ScriptTestList)
        {
        }

        /// <summary>
        /// List of script names only.
        /// </summary>
        public GetEventArgs(LogType type, LogStatus status, List<string> AllScriptNameList)
        {
            this.lType = type;
            this.lStatus = status;
            this.allScriptNameList = AllScriptNameList;
        }

        /// <summary>
        /// One script item with its type; ScriptTestList stays null.
        /// </summary>
        public GetEventArgs(LogType type, LogStatus status, ScriptItem ScriptTestItem, TestType sScriptType)
        {
            this.lType = type;
            this.lStatus = status;
            this.scriptTestItem = ScriptTestItem;
            this.scriptType = sScriptType;
        }

        /// <summary>
        /// A list of script items with their type; ScriptTestItem stays null.
        /// </summary>
        public GetEventArgs(LogType type, LogStatus status, List<ScriptItem> ScriptTestList, TestType sScriptType)
        {
            this.lType = type;
            this.lStatus = status;
            this.scriptTestList = ScriptTestList;
            this.scriptType = sScriptType;
        }

        /// <summary>
        /// Alert form: the status is always LogStatus.Complete, whatever the caller's situation,
        /// and only the alert text is set besides the type.
        /// </summary>
        public GetEventArgs(LogType type, string AlertMessage)
        {
            this.lType = type;
            this.lStatus = LogStatus.Complete;
            this.sAlertMessage = AlertMessage;
        }

        /// <summary>
        /// Carries the default final test type. Objects built by any other constructor read
        /// QuickScan from DefaultFinalTestType.
        /// </summary>
        public GetEventArgs(LogType type, LogStatus status, TestType defaultFinalTestType)
        {
            this.lType = type;
            this.lStatus = status;
            this.enumDefaultFinalTestType = defaultFinalTestType;
        }

        public LogType Type
        {
            get { return lType; }
        }

        public LogStatus Status
        {
            get { return lStatus; }
        }

        public string ErrorMessage
        {
            get { return sErrorMsg; }
        }

        public string CaseID
        {
            get { return sCaseID; }
        }

        public string RepairTechnicianID
        {
            get { return sRepairTechnicianID; }
        }

        public int CurrentTestID
        {
            get { return sCurrentTestID; }
        }

        public int PreTestID
        {
            get { return sPreTestID; }
        }

        public ReportType CurrentStateID
        {
            get { return sCurrentStateID; }
        }

        public ReportType PreStateID
        {
            get { return sPreStateID; }
        }

        public bool SOAKPass
        {
            get { return sSOAKPass; }
        }

        public List<SelectTestItem> TestResultList
        {
            get { return testResultList; }
        }

        public List<AllDeviceTypeInfo> AllDeviceInfoList
        {
            get { return allDeviceInfoList; }
        }

        public List<AllSelectTestItem> AllTestItemList
        {
            get { return allTestItemList; }
        }

        public List<string> AllScriptNameList
        {
            get { return allScriptNameList; }
        }

        public ScriptItem ScriptTestItem
        {
            get { return scriptTestItem; }
        }

        public List<ScriptItem> ScriptTestList
        {
            get { return scriptTestList; }
        }

        /// <summary>
        /// Returns the script type. Only the error-message, single-item and item-list constructors
        /// set it.
        /// </summary>
        public TestType GetScriptType()
        {
            return scriptType;
        }

        public string AlertMessage
        {
            get { return sAlertMessage; }
        }

        public TestType DefaultFinalTestType
        {
            get { return enumDefaultFinalTestType; }
        }

        private LogType lType;
        private LogStatus lStatus;
        private string sErrorMsg = string.Empty;
        private string sCaseID = string.Empty;
        private string sRepairTechnicianID = string.Empty;
        /// <summary>
        /// Only the test-transition constructor sets these two IDs, so a value of -1 tells a
        /// handler that no ID was supplied.
        /// </summary>
        private int sCurrentTestID = -1;
        private int sPreTestID = -1;
        private ReportType sCurrentStateID;
        private ReportType sPreStateID;
        private bool sSOAKPass;
        private List<SelectTestItem> testResultList;
        private List<AllDeviceTypeInfo> allDeviceInfoList;
        private List<AllSelectTestItem> allTestItemList;
        private List<string> allScriptNameList;
        private ScriptItem scriptTestItem;
        private List<ScriptItem> scriptTestList;
        private TestType scriptType;
        private string sAlertMessage = string.Empty;
        private TestType enumDefaultFinalTestType = TestType.QuickScan;
    }

    /// <summary>
    /// Handler signature for GetEventArgs.
    /// </summary>
    public delegate void GetEventHandler(object sender, GetEventArgs e);

    /// <summary>
    /// Test Status changed Event Argument Class for Inter-Process Notification
    /// </summary>
    public class StateChangedArgs : EventArgs
    {
        /// <summary>
        /// Records a transition from preState to state.
        /// </summary>
        public StateChangedArgs(StateType preState, StateType state)
        {
            _preState = preState;
            _state = state;
        }
        /// <summary>
        /// The single-state form sets both the previous and the current state to the same value. A
        /// handler comparing stPreState with stCurrentState therefore sees no transition.
        /// </summary>
        public StateChangedArgs(StateType state)
        {
            _preState = state;
            _state = state;
        }

        public StateType stCurrentState
        {
            get
            {
                return _state;
            }
        }
        public StateType stPreState
        {
            get
            {
                return _preState;
            }
        }

        private StateType _state;
        private StateType _preState;
    }

    /// <summary>
    /// Test Status changed Event Argument Class for Inter-Process Notification
    /// </summary>
    public class StateUpdatedArgs : EventArgs
    {
        /// <summary>
        /// The constructors come in pairs: one without cycle counts, and one that chains to it and
        /// then overwrites the counts. The lists vary across the pairs: none, results, next
        /// actions, or both. This form sets no list, so GetNextActions and GetTestResults return
        /// null.
        /// </summary>
        public StateUpdatedArgs(StateType state, bool cancelable, TestExcuteResult overallResult, bool isSOAKPass = false)
        {
            _state = state;
            _bCancelable = cancelable;
            _rOverallResult = overallResult;
            _bIsSOAKPass = isSOAKPass;
        }

        /// <summary>
        /// Chains for the state, cancelability, result and SOAK flag, then sets the cycles. For
        /// example, cycle 2 of 5 gives m_iTotalCycle 5 and m_iCurrentCycle 2.
        /// </summary>
        public StateUpdatedArgs(StateType state, bool cancelable, int totalCycle, int currCycle, TestExcuteResult overallResult, bool isSOAKPass = false)
            : this(state, cancelable, overallResult, isSOAKPass)
        {
            _iTotalCycle = totalCycle;
            _iCurrentCycle = currCycle;
        }


        /// <summary>
        /// Adds the test result list, and the next actions stay null. On every overload isSOAKPass
        /// defaults to false.
        /// </summary>
        public StateUpdatedArgs(StateType state, List<SelectTestItem> result, bool cancelable, TestExcuteResult overallResult, bool isSOAKPass = false)
        {
            _state = state;
            _lTestResult = result;
            _bCancelable = cancelable;
            _rOverallResult = overallResult;
            _bIsSOAKPass = isSOAKPass;
        }

        public StateUpdatedArgs(StateType state, List<SelectTestItem> result, bool cancelable, int totalCycle, int currCycle, TestExcuteResult overallResult, bool isSOAKPass = false)
                        : this(state, result, cancelable, overallResult, isSOAKPass)
        {
            _iTotalCycle = totalCycle;
            _iCurrentCycle = currCycle;
        }

        /// <summary>
        /// Next-action list instead of results, so GetTestResults returns null for events built
        /// this way.
        /// </summary>
        public StateUpdatedArgs(StateType state, List<NextAction> next, bool cancelable, TestExcuteResult overallResult, bool isSOAKPass = false)
        {
            _state = state;
            _lNextActions = next;
            _bCancelable = cancelable;
            _rOverallResult = overallResult;
            _bIsSOAKPass = isSOAKPass;
        }

        public StateUpdatedArgs(StateType state, List<NextAction> next, bool cancelable, int totalCycle, int currCycle, TestExcuteResult overallResult, bool isSOAKPass = false)
                        : this(state, next, cancelable, overallResult, isSOAKPass)
        {
            _iTotalCycle = totalCycle;
            _iCurrentCycle = currCycle;
        }

        /// <summary>
        /// Both lists together, with no cycle counts.
        /// </summary>
        public StateUpdatedArgs(StateType state, List<NextAction> next, List<SelectTestItem> result, bool cancelable, TestExcuteResult overallResult, bool isSOAKPass = false)
        {
            _state = state;
            _lNextActions = next;
            _lTestResult = result;
            _bCancelable = cancelable;
            _rOverallResult = overallResult;
            _bIsSOAKPass = isSOAKPass;
        }

        /// <summary>
        /// The form with both lists plus cycle counts, built by chaining to the form above.
        /// </summary>
        public StateUpdatedArgs(StateType state, List<NextAction> next, List<SelectTestItem> result, bool cancelable, int totalCycle, int currCycle, TestExcuteResult overallResult, bool isSOAKPass = false)
            : this(state, next, result, cancelable, overallResult, isSOAKPass)
        {
            _iTotalCycle = totalCycle;
            _iCurrentCycle = currCycle;
        }
        public StateType GetStateType()
        {
            return _state;
        }

        /// <summary>
        /// Returns the stored list by reference, or null for objects built by a constructor that
        /// did not take it. GetTestResults behaves the same way.
        /// </summary>
        public List<NextAction> GetNextActions()
        {
            return _lNextActions;
        }
        public List<SelectTestItem> GetTestResults()
        {
            return _lTestResult;
        }

        public bool m_bCancelable
        {
            get { return _bCancelable; }
        }

        public bool m_bIsSOAKPass
        {
            get { return _bIsSOAKPass; }
        }

        public int m_iTotalCycle
        {
            get { return _iTotalCycle; }
        }

        public int m_iCurrentCycle
        {
            get { return _iCurrentCycle; }
        }

        public TestExcuteResult m_rOverallResult
        {
            get { return _rOverallResult; }
        }

        private StateType _state;
        private List<NextAction> _lNextActions;
        private List<SelectTestItem> _lTestResult;
        private bool _bIsSOAKPass;
        private TestExcuteResult _rOverallResult;
        /// <summary>
        /// Every constructor assigns _bCancelable. The cycle counts keep their value of 1 for the
        /// overloads without cycle arguments, so such an event reads as cycle 1 of 1.
        /// </summary>
        private bool _bCancelable = true;
        private int _iTotalCycle = 1;
        private int _iCurrentCycle = 1;
    }

    /// <summary>
    /// Test all complete Event Argument Class for Inter-Process Notification
    /// </summary>
    public class TestAllDoneEventArgs : EventArgs
    {
        private string m_DeviceType;

        /// <summary>
        /// Carries only the device type whose tests have all finished.
        /// </summary>
        public TestAllDoneEventArgs(String deviceType)
        {
            m_DeviceType = deviceType;
        }

        public String GetDeviceType()
        {
            return m_DeviceType;
        }
    }

    /// <summary>
    /// Test Cancelled Event Argument Class for Inter-Process Notification
    /// </summary>
    public class TestCancelledEventArgs : EventArgs
    {
        private string _FunctionType = string.Empty;
        private string _DeviceType = string.Empty;
        /// <summary>
        /// The device type comes first and the function type second. Both getters return exactly
        /// what was passed, empty strings included.
        /// </summary>
        public TestCancelledEventArgs(string deviceType, string functionType)
        {
            _FunctionType = functionType;
            _DeviceType = deviceType;
        }

        public string GetFuntionType()
        {
            return _FunctionType;
        }

        public string GetDeviceType()
        {
            return _DeviceType;
        }
    }

    /// <summary>
    /// Test Is Active Event Argument Class for Inter-Process Notification
    /// </summary>
    public class TestIsActiveEventArgs : EventArgs
    {
        /// <summary>
        /// The case ID is optional and defaults to an empty string.
        /// </summary>
        public TestIsActiveEventArgs(string sSerialNumber, string sSSID, string sCaseID = "")
        {
            _sCaseID = sCaseID;           
            _sSerialNumber = sSerialNumber;
            _sSSID = sSSID;
        }   

      
        private string _errorMsg = string.Empty;

        private string _sCaseID = string.Empty;

        private string _sSerialNumber = string.Empty;

        private string _sSSID = string.Empty;
        
        /// <summary>
        /// Returns the value passed as sSSID. The serial number is exposed separately by
        /// m_sSerialNumber.
        /// </summary>
        public string m_sSNID
        {
            get { return _sSSID; }
        }
         
        public string m_sSerialNumber
        {
            get { return _sSerialNumber; }
        }
        public string m_sCaseID
        {
            get { return _sCaseID; }
        }
    }

    /// <summary>
    /// Test Progress Status changed Event Argument Class for Inter-Process Notification
    /// </summary>
    public class TestProgressEventArgs : EventArgs
    {
        /// <summary>
        /// None is 0, so a status that was never assigned reads as None. The other values follow in
        /// declaration order.
        /// </summary>
        public enum TestStatus
        {
            None = 0,

            Testing,

            Pass,

            Failed,

            Cancelled,

            Timeout,

            Warning,

            NotSupported,

            NoDevice,

            /// <summary>
            /// The item ended in an error; with m_isCancelledByUser the engine cancels the whole run.
            /// </summary>
            Error,

            /// <summary>
            /// Progress not shown as an item result: at 100 % the item is not taken as finished.
            /// </summary>
            Hide
        }        

        /// <summary>
        /// Full form with cycle counts and execution time but no UI caption, which stays an empty
        /// string. The overloads differ in whether they take a caption, cycle counts and an
        /// execution time. Those without cycle counts chain with 0 for total cycles, current cycle
        /// and remaining seconds.
        /// </summary>
        public TestProgressEventArgs(string deviceType, string deviceTypeForMultiDevice, string functionType,
                                    float percentage, int totalCycle, int currentCycle, int remaining,
                                    string title, string log, TestStatus testStatus, ExecutionTime executiontime)
        {
            _totalCycle = totalCycle;            
            _currentCycle = currentCycle;
            _remainingSec = remaining;
            _percentage = percentage;
            _title = title;
            _log = log;
            _fucntionType = functionType;
            _deviceType = deviceType;
            _testStatus = testStatus;
            _deviceTypeForMultiDevice = deviceTypeForMultiDevice;
            _ExecutionTimeN = executiontime;           
        }

        /// <summary>
        /// Same as the form above, plus a caption for the UI.
        /// </summary>
        public TestProgressEventArgs(string deviceType, string deviceTypeForMultiDevice, string deviceCaptionForUI, 
                                    string functionType, float percentage, 
                                    int totalCycle, int currentCycle, int remaining, 
                                    string title, string log, TestStatus testStatus, ExecutionTime executiontime)
        {
            _totalCycle = totalCycle;
            _currentCycle = currentCycle;
            _remainingSec = remaining;
            _percentage = percentage;
            _title = title;
            _log = log;
            _fucntionType = functionType;
            _deviceType = deviceType;
            _testStatus = testStatus;
            _deviceTypeForMultiDevice = deviceTypeForMultiDevice;
            _deviceCaptionForUI = deviceCaptionForUI;
            _ExecutionTimeN = executiontime;            
        }

        /// <summary>
        /// No execution time is given, so _ExecutionTimeN keeps its default until a caller sets it
        /// through m_ExecutionTimeN.
        /// </summary>
        public TestProgressEventArgs(string deviceType, string deviceTypeForMultiDevice, string functionType, 
                                    float percentage, int totalCycle, int currentCycle, int remaining, 
                                    string title, string log, TestStatus testStatus)
        {
            _totalCycle = totalCycle;
            _currentCycle = currentCycle;
            _remainingSec = remaining;
            _percentage = percentage;
            _title = title;
            _log = log;
            _fucntionType = functionType;
            _deviceType = deviceType;
            _testStatus = testStatus;
            _deviceTypeForMultiDevice = deviceTypeForMultiDevice;
        }

        /// <summary>
        /// Caption and cycle counts, but no execution time.
        /// </summary>
        public TestProgressEventArgs(string deviceType, string deviceTypeForMultiDevice, string deviceCaptionForUI, 
                                    string functionType, float percentage, 
                                    int totalCycle, int currentCycle, int remaining, 
                                    string title, string log, TestStatus testStatus)
        {
            _totalCycle = totalCycle;
            _currentCycle = currentCycle;
            _remainingSec = remaining;
            _percentage = percentage;
            _title = title;
            _log = log;
            _fucntionType = functionType;
            _deviceType = deviceType;
            _testStatus = testStatus;
            _deviceTypeForMultiDevice = deviceTypeForMultiDevice;            
            _deviceCaptionForUI = deviceCaptionForUI;
        }

        /// <summary>
        /// A form with caption and execution time but no cycle counts. It chains with 0 cycles and
        /// 0 remaining seconds, then sets the cancel flag and the time. isCancelledByUser defaults
        /// to true, the same as the field initializer, so only a caller that passes false changes
        /// it.
        /// </summary>
        public TestProgressEventArgs(string deviceType, string deviceTypeForMultiDevice, string deviceCaptionForUI,
                                    string functionType, float percentage,
                                    string title, string log, TestStatus testStatus, ExecutionTime executiontime, 
                                    bool isCancelledByUser = true) :
                         this(deviceType, deviceTypeForMultiDevice, deviceCaptionForUI, functionType, 
                                    percentage, 0, 0, 0, title, log, testStatus)
        {
            _isCancelledByUser = isCancelledByUser;
            _ExecutionTimeN = executiontime;
        }

        /// <summary>
        /// Same as the form above but without execution time.
        /// </summary>
        public TestProgressEventArgs(string deviceType, string deviceTypeForMultiDevice, string deviceCaptionForUI,
                                    string functionType, float percentage,
                                    string title, string log, TestStatus testStatus, bool isCancelledByUser = true)
            : this(deviceType, deviceTypeForMultiDevice, deviceCaptionForUI, functionType,
                                percentage, 0, 0, 0, title, log, testStatus)
        {
            _isCancelledByUser = isCancelledByUser;
        }



        /// <summary>
        /// No caption and no cycle counts, but with an execution time. m_isCancelledByUser stays
        /// true because the chained constructor never assigns it.
        /// </summary>
        public TestProgressEventArgs(string deviceType, string deviceTypeForMultiDevice, string functionType,
                                    float percentage, 
                                    string title, string log, TestStatus testStatus, ExecutionTime executiontime) :
                         this(deviceType, deviceTypeForMultiDevice, functionType, 
                                    percentage, 0, 0, 0, title, log, testStatus)
        {
            _ExecutionTimeN = executiontime;
        }

        /// <summary>
        /// Minimal form: zero cycles and remaining time, an empty caption, and no execution time.
        /// </summary>
        public TestProgressEventArgs(string deviceType, string deviceTypeForMultiDevice, string functionType,
                                    float percentage,
                                    string title, string log, TestStatus testStatus)
            : this(deviceType, deviceTypeForMultiDevice, functionType,
                                percentage, 0, 0, 0, title, log, testStatus)
        {
        }

        public int m_TotalCycle
        {
            get { return _totalCycle; }
        }

        public int m_currentCycle
        {
            get { return _currentCycle; }
        }

        public int m_remainingSec
        {
            get { return _remainingSec; }
        }

        public float m_Percentage
        {
            get { return _percentage; }
        }

        public string m_Title
        {
            get { return _title; }
        }

        public string m_Log
        {
            get { return _log; }
        }

        public string m_FunctionType
        {
            get { return _fucntionType; }
        }

        public string m_DeviceType
        {
            get
            {
                return _deviceType; 
            }
        }

        public string m_DeviceTypeForMultiDevice
        {
            get { return _deviceTypeForMultiDevice; }
        }

        public TestStatus m_TestStatus
        {
            get { return _testStatus; }
        }

        public string m_DeviceCaptionForUI
        {
            get { return _deviceCaptionForUI; }
        }

        public bool m_isCancelledByUser
        {
            get { return _isCancelledByUser; }
        }

        /// <summary>
        /// The only settable property of this class, so an execution time can be attached after
        /// construction.
        /// </summary>
        public ExecutionTime m_ExecutionTimeN
        {
            get { return this._ExecutionTimeN; }
            set { _ExecutionTimeN = value; }
        }

        private int _totalCycle;
        private int _currentCycle;
        private int _remainingSec;
        private float _percentage;
        private TestStatus _testStatus;
        private ExecutionTime _ExecutionTimeN;
        private string _deviceTypeForMultiDevice = string.Empty;
        private string _deviceCaptionForUI = string.Empty;
        private string _title = string.Empty;
        private string _log = string.Empty;
        private string _fucntionType = string.Empty;
        private string _deviceType = string.Empty;
        private bool _isCancelledByUser = true;
    }

    /// <summary>
    /// Reduces one device's test items to a list of pass/fail results. m_TestResults is public and
    /// already initialized, so callers may read it or add to it directly.
    /// </summary>
    public class TestResultEventArgs : EventArgs
    {
        public TestType m_TestType;

        public List<TestResult> m_TestResults = new List<TestResult>();

        /// <summary>
        /// An empty list gives one TestResult with an empty item list. A null list throws when the
        /// foreach starts.
        /// </summary>
        public TestResultEventArgs(string deviceType, List<DeviceTestItem> list, TestType type)
        {
            List<ItemResult> _itemList = new List<ItemResult>();
            m_TestType = type;
            foreach (var item in list)
            {
                // Unselected items are skipped, whatever result they hold.
                if (item.m_SelectStatus)
                {   
                    // Only Pass and Failed are copied, and any other TestExcuteResult value is
                    // left out, so the output can be shorter than the number of selected items.
                    // For example, selected A=Pass, B=Failed and C=another value, plus an
                    // unselected D=Pass, give [A Pass, B Failed].
                    if(item.m_TestResult == TestExcuteResult.Pass)
                    {
                        _itemList.Add(new ItemResult(item.m_OptionName, TestExcuteResult.Pass));
                    }
                    else if (item.m_TestResult == TestExcuteResult.Failed)
                    {
                        _itemList.Add(new ItemResult(item.m_OptionName, TestExcuteResult.Failed));
                    }                                     
                }
            }

            // Each event gets exactly one TestResult, for the deviceType it was given.
            m_TestResults.Add(new TestResult(deviceType, _itemList));

        }

    }

    /// <summary>
    /// Pairs a device type with its item results; the list is stored by reference.
    /// </summary>
    public class TestResult
    {
        public string m_DeviceType = string.Empty;

        public List<ItemResult> m_ItemResultList;

        public TestResult(string type, List<ItemResult> list)
        {
            m_ItemResultList = list;
            m_DeviceType = type;
        }
    }

    /// <summary>
    /// One test function's outcome. When result is omitted it is default(TestExcuteResult).
    /// </summary>
    public class ItemResult
    {
        public ItemResult(string functionName, TestExcuteResult result = default(TestExcuteResult))
        {
            m_FunctionName = functionName;
            m_sResult = result;
        }
        public TestExcuteResult m_sResult;

        public string m_FunctionName;
    }
}
