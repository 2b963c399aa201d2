/*
 * Models one disk, or one component of a RAID set, as a diagnostic device and runs its tests. The
 * constructors read identity from WMI or from a prepared DiskDriveDetail, probe the maximum LBA
 * and find drive letters. SetSupportTestItem then offers only the tests and settings that the
 * drive type allows. Each test sends a Testing event through m_TestProgressEventHandler and later
 * a final event from a callback, a timer or process output. The SMART self-test writes smartctl
 * commands to a redirected cmd.exe: "-s on" first, then an abort and a launch from the output
 * handler, then a 10-second poll whose retry, timeout and cancel paths all share
 * m_bFlagSelfTestTimeoutState.
 */
using ADCommonType;
using DiagnosticEvent;
using DiagnosticPlugin;
using LogDebug;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace HardDisk
{
    /// <summary>
    /// Relies on members inherited from Device (m_Type, m_Name, m_Manufacturer, m_HWIDs, m_HWInfo,
    /// m_CustomizeData, m_TestItemFormPluginList, m_DeviceTypeForMulitDevice,
    /// GenerateDeviceTypeForMulitDevice). Most public fields below are plain settings that
    /// RunScanDSK, PrepareSMARTSelfTest and the result handlers read when a test starts or
    /// finishes, so changing one during a run affects that run.
    /// </summary>
    public class HDDStorage : Device
    {
        #region String definition
        /// <summary>
        /// Shown in the Failed event when SurfaceScan.Scan refuses to start, and reused in
        /// RunScanDSK log lines whenever a threshold or seek count has to be clamped.
        /// </summary>
        public static string str_msg_CancelLog05 = "The threshold is not valid. Threshold should be from 1 to max address.";

        /// <summary>
        /// RunScanDSK log lines join these two halves around a setting title, followed by the
        /// allowed range and the user's value.
        /// </summary>
        public static string str_msg_CancelLog06_1 = "One or more parameter(s) is not valid: ";
        public static string str_msg_CancelLog06_2 = "The valid value should be ";

        /// <summary>
        /// Labels for the CustomizeSetting entries built in SetSupportTestItem. The unit strings
        /// (bad block(s), seek(s)) are passed as the unit text shown beside a label.
        /// </summary>
        public static string str_title_CustomizeSet04 = "Stop threshold";
        public static string str_title_CustomizeSet05 = "bad block(s)";

        public static string str_title_CustomizeSet06 = "Seek times";
        public static string str_title_CustomizeSet07 = "seek(s)";

        public static string str_title_CustomizeSet08 = "Life expectancy threshold";
        public static string str_title_CustomizeSet09 = "";

        public static string str_title_CustomizeSet10 = "Timeout factor";
        /// <summary>
        /// Appended in parentheses under the timeout-factor label, because the self-test timeout in
        /// minutes is this factor times the expected test time that the drive reports.
        /// </summary>
        public static string str_title_CustomizeSet10descript = "Timeout=Factor*estimate time";

        /// <summary>
        /// Label of every timeout-prompt check box: the self-test, linear seek and random seek
        /// items all use it.
        /// </summary>
        public static string str_title_CustomizeSet11 = "Display prompt on timeout";

        public static string str_title_CustomizeSet12 = "Number of retry";
        public static string str_title_CustomizeSet13 = "Waiting time before each retry (seconds)";

        /// <summary>
        /// Range labels for the bad sector check. Start and end are entered in
        /// m_DefaultScanRangeUnit, not in LBA, and RunScanDSK converts them.
        /// </summary>
        public static string str_title_CustomizeSet14 = "Start range";
        public static string str_title_CustomizeSet15 = "End range";
        public static string str_title_CustomizeSet16 = "Range unit";
        /// <summary>
        /// Label of the seek-test timeout in minutes; the setting is preset to m_DefaultSeekTimeout
        /// and accepts no value below 1.
        /// </summary>
        public static string str_title_CustomizeSet17 = "Timeout (in minute)";

        /// <summary>
        /// Text of a wear-level Warning; m_Log_DevName is put in front of it in the event message.
        /// </summary>
        public static string str_viewlog_wearlevel_warning = "Your drive is approaching the end of its life. This does not necessarily indicate a drive failure.";
        /// <summary>
        /// Sent as a Warning when the WearLevel helper reports Failed, that is, when its test gave
        /// no usable result.
        /// </summary>
        public static string str_viewlog_wearlevel_warning_01 = "Cannot launch the test, please try again.";
        /// <summary>
        /// Timeout message used by the self-test timeout paths and by a surface scan that timed
        /// out.
        /// </summary>
        public static string str_viewlog_common_01 = "The test was stopped due to timeout, please try again later.";
        /// <summary>
        /// These four strings build m_Log_DevName in the DiskDriveDetail constructor, which picks
        /// the unknown variant when the model or the serial is null.
        /// </summary>
        public static string str_viewlog_DeviceInfoTitle01 = "Drive name: ";
        public static string str_viewlog_DeviceInfoTitle02_unknown = "Drive name: unknown";
        public static string str_viewlog_DeviceInfoTitle03 = "Drive SN: ";
        public static string str_viewlog_DeviceInfoTitle04_unknown = "Drive SN: unknown";

        /// <summary>
        /// The values m_DSTType can take. PrepareSMARTSelfTest picks the matching expected time,
        /// LaunchSMARTSelfTest picks the matching smartctl -t argument, and SetSupportTestItem
        /// drops any option naming Conveyance when the drive cannot run that test.
        /// </summary>
        public const string m_DSTType_Short = "Short";
        public const string m_DSTType_Long = "Long";
        public const string m_DSTType_Conveyance = "Conveyance";
        #endregion

        #region test parameters
        /// <summary>
        /// Block size handed to SurfaceScan.Scan for the bad sector check. Both seek tests use
        /// m_SeekBlockSize, so they move one sector per step.
        /// </summary>
        public const int m_BadSectorBlockSize = 128;
        public const int m_SeekBlockSize = 1;

        /// <summary>
        /// Unit in which the UI shows and stores scan ranges. The maximum LBA is converted into
        /// this unit to bound the range settings, and RunScanDSK converts the ranges back to LBA.
        /// </summary>
        public static ENUM_HDD_POSITION_UNIT m_DefaultScanRangeUnit = ENUM_HDD_POSITION_UNIT.GB;

        /// <summary>
        /// Copied into m_BadSectorTimeout and handed to SurfaceScan as M_TimeoutValue for the bad
        /// sector check; the seek tests use their own minute values instead.
        /// </summary>
        public static long m_DefaultBadSectorTimeout = -1;
        /// <summary>
        /// Default for both seek timeouts, in minutes, and the preset value of the seek items'
        /// timeout setting, which accepts no less than 1.
        /// </summary>
        public static long m_DefaultSeekTimeout = 20;   //unit: minute
        /// <summary>
        /// Default failure threshold for all three scans. RunScanDSK also falls back to it when a
        /// threshold is negative.
        /// </summary>
        public static long m_DefaultErrorThresh = 1;
        /// <summary>
        /// Default seek counts. SSD-class drives use the larger random count, both in the random
        /// seek setting and as RunScanDSK's fallback for a negative count.
        /// </summary>
        public static long m_DefaultLinearSeekTimes = 6000;
        public static long m_DefaultRandomSeekTimes = 3000;
        public static long m_DefaultSSDRandomSeekTimes = 30000;

        public static bool m_EnableBadSectorThresh = true;

        /// <summary>
        /// Starting wear-level threshold. SetSupportTestItem replaces it with
        /// WearLevel.GetDefaultThreshold() for drives that support the test, and the value is then
        /// handed to DoWearLevelTest.
        /// </summary>
        public static uint m_DefaultWearLevelThresh = 90;
        /// <summary>
        /// Threshold for the SMART wear-level test. The test passes only while the computed
        /// indicator is strictly below it, so with 99 an indicator of 98 passes and 99 warns.
        /// </summary>
        public static uint m_DefaultSMARTWearLevelThresh = 99;

        /// <summary>
        /// Multiplier for the self-test timeout: a long test that the drive expects to take 120
        /// minutes times out after 6 × 120 = 720 minutes.
        /// </summary>
        public static uint m_DefaultSMARTSelfTestTimeoutFactor = 6;

        /// <summary>
        /// Default retry count and default wait in seconds for an aborted or interrupted self-test.
        /// The retry-count setting is preset to 3 in SetSupportTestItem.
        /// </summary>
        public static int m_DefaultSMARTSelfTestRetryLimit = 3;
        public static int m_DefaultSMARTSelfTestRetryWaitTime = 10;

        /// <summary>
        /// Upper bound of the retry-count choices: SetSupportTestItem lists "0" through "10", which
        /// is eleven entries.
        /// </summary>
        public static int m_MAXSMARTSelfTestRetryLimit = 10;
        public static int m_MAXSMARTSelfTestRetryWaitTime = 300;

        /// <summary>
        /// Has three uses in this class: the number of unchanged ATA progress polls before
        /// CheckDSTResult switches query method, the percent step per unit of remaining progress in
        /// ParseSelfTestStatus, and the starting wait in seconds before a self-test retry.
        /// </summary>
        private const int m_RetryLimit_QueryProgress_SMARTSelfTest = 10;

        public const uint m_constRetryLimit_SMARTStatus = 3;
        public const uint m_constRetryLimit_SMARTThreshold = 3;
        #endregion

        /// <summary>
        /// Result of CheckModelType; GetInstallPath uses it to pick the product folder that holds
        /// smartmontools.
        /// </summary>
        public enum ModelType
        {
            Consumer,
            Commercial
        }

        /// <summary>
        /// Life cycle of one self-test. PrepareSMARTSelfTest sets Running. CheckDSTTimeout sets
        /// WaitFor_UserChoose while its dialog is open, then Timeout_ContinueRun or Timeout. An
        /// abort after a timeout sets CancelTimeout, and CloseQkDSTProcess returns the state to
        /// Stop. CheckDSTResult keeps polling only in Running and Timeout_ContinueRun.
        /// </summary>
        public enum TimeoutState
        {
            Stop,
            Running,
            Timeout,
            WaitFor_UserChoose,
            Timeout_ContinueRun,
            CancelTimeout
        }

        /// <summary>
        /// Start and end times attached to final events. SMART status, SMART threshold, SMART wear
        /// level, the self-test and the surface scans each create a new instance when they start,
        /// and each final path stamps m_EndTime before it sends.
        /// </summary>
        public ExecutionTime Etime;

        private bool m_bIsNVME;
        //---------------------------------
        #region Customized Parameters
        public ENUM_HDD_POSITION_UNIT m_BadSector_ScanRangeUnit = m_DefaultScanRangeUnit;
        /// <summary>
        /// Range units per test. RunScanDSK reads the set that matches the test name, and an
        /// unrecognised name falls back to the bad sector values.
        /// </summary>
        public ENUM_HDD_POSITION_UNIT m_LinearSeek_ScanRangeUnit = m_DefaultScanRangeUnit;
        public ENUM_HDD_POSITION_UNIT m_RandomSeek_ScanRangeUnit = m_DefaultScanRangeUnit;

        /// <summary>
        /// Handed to SurfaceScan as M_TimeoutValue for each scan; the seek values are in minutes.
        /// </summary>
        public long m_BadSectorTimeout = m_DefaultBadSectorTimeout;
        public long m_LinearSeekTimeout = m_DefaultSeekTimeout;
        public long m_RandomSeekTimeout = m_DefaultSeekTimeout;

        /// <summary>
        /// Handed to SurfaceScan as M_TimeoutPrompt, which decides whether a scan timeout asks the
        /// user first.
        /// </summary>
        public bool m_BadSectorTimeoutPrompt = true;
        public bool m_LinearSeekTimeoutPrompt = true;
        public bool m_RandomSeekTimeoutPrompt = true;

        /// <summary>
        /// Failure thresholds in bad blocks. RunScanDSK keeps each one between 0 and the scan
        /// length in LBA, and replaces a negative value with m_DefaultErrorThresh.
        /// </summary>
        public long m_BadSectorThresh = m_DefaultErrorThresh;
        public long m_LinearSeekThresh = m_DefaultErrorThresh;
        public long m_RandomSeekThresh = m_DefaultErrorThresh;

        /// <summary>
        /// Seek counts per run; RunScanDSK caps them at the scan length in LBA. The bad sector
        /// check also passes m_LinearSeekTimes as its seek argument to Scan.
        /// </summary>
        public long m_LinearSeekTimes = m_DefaultLinearSeekTimes;
        public long m_RandomSeekTimes = m_DefaultRandomSeekTimes;

        /// <summary>
        /// Scan ranges in the matching unit field, GB by default. The DiskDriveDetail constructor
        /// sets every end range to the whole disk while the start ranges stay 0, so an unchanged
        /// run covers LBA 0 up to the maximum.
        /// </summary>
        public long m_BadSector_StartRange;
        public long m_BadSector_EndRange;

        public long m_LinearSeek_StartRange;
        public long m_LinearSeek_EndRange;

        public long m_RandomSeek_StartRange;
        public long m_RandomSeek_EndRange;

        /// <summary>
        /// Instance thresholds handed to the wear-level tests; their starting values are the static
        /// defaults above.
        /// </summary>
        public uint m_WearLevelThresh = m_DefaultWearLevelThresh;
        public uint m_SMARTWearLevelThresh = m_DefaultSMARTWearLevelThresh;

        /// <summary>
        /// Instance copy of the timeout factor that PrepareSMARTSelfTest uses.
        /// </summary>
        public uint m_SMARTSelfTestTimeoutFactor = m_DefaultSMARTSelfTestTimeoutFactor;
        /// <summary>
        /// When true, a self-test timeout opens a Yes/No dialog; when false, CheckDSTTimeout aborts
        /// the test at once.
        /// </summary>
        public bool m_DSTTimeoutPromo = true;

        /// <summary>
        /// A retry happens only while this limit is above zero and m_iRetryCount_SMARTSelfTest is
        /// below it. With a limit of 3, the first three aborts or interruptions are retried and the
        /// fourth fails.
        /// </summary>
        public int m_iRetryLimit_SMARTSelfTest = m_DefaultSMARTSelfTestRetryLimit;
        /// <summary>
        /// Seconds to wait before a retry, counted as one Thread.Sleep(1000) per second; it starts
        /// at 10 by way of m_RetryLimit_QueryProgress_SMARTSelfTest.
        /// </summary>
        public int m_iRetryWaitTime_SMARTSelfTest = m_RetryLimit_QueryProgress_SMARTSelfTest;
        /// <summary>
        /// Set when a self-test starts. A retry resets it only while the state is still Running, so
        /// a retry after the user chose to continue does not restart the clock.
        /// </summary>
        private DateTime m_startSMARTSelfTestTime = new DateTime();
        /// <summary>
        /// Timeout in minutes (factor × expected minutes); CheckDSTTimeout compares the elapsed
        /// minutes with it.
        /// </summary>
        public double m_dSMARTSelfTestTimeout;
        /// <summary>
        /// Together with the rate below, maps a retry's own 0–100 progress onto the part not yet
        /// done: progress = raw × rate + pre-run progress.
        /// </summary>
        private float m_fSelfTest_PreRunProgress;
        private float m_dSelfTest_ProgressRate;
        /// <summary>
        /// Retries taken in the current self-test; only a normal, non-retry PrepareSMARTSelfTest
        /// resets it to 0.
        /// </summary>
        private int m_iRetryCount_SMARTSelfTest;
        #endregion
        //-----------------------------------
        public string m_Log_DevName = string.Empty;
        /// <summary>
        /// The SMART result handlers find this drive in a SMARTInfo list by matching m_Caption and
        /// m_SerialNumber, so both must equal what SMARTInfoTest reports.
        /// </summary>
        public string m_Caption = string.Empty;
        /// <summary>
        /// Serial written into the customize-data string. In the DiskDriveDetail constructor it
        /// comes from the detail's WMI serial, which can differ from m_SerialNumber.
        /// </summary>
        public string m_WMISerialNumber = string.Empty;
        public string m_SerialNumber = string.Empty;
        public string m_FirmwareVersion = string.Empty;
        /// <summary>
        /// Capacity text; the WMI constructor writes it as GB rounded to two places followed by
        /// "GB".
        /// </summary>
        public string m_Size = string.Empty;
        public string m_DeviceID = string.Empty;
        public string m_ModelName = string.Empty;
        public string m_DriverVersion = string.Empty;
        /// <summary>
        /// File-size choice passed to ReadWriteSpeedForm.
        /// </summary>
        public string m_RWFileSize = string.Empty;
        /// <summary>
        /// Self-test type, one of the m_DSTType_ constants. Any other value leaves
        /// PrepareSMARTSelfTest on the short expected time.
        /// </summary>
        public string m_DSTType = string.Empty;

        /// <summary>
        /// Disk index as text. It selects /dev/pd in smartctl commands, is matched after
        /// "PHYSICALDRIVE" in partition links, and is compared with DiskIndex when reading
        /// partition sizes.
        /// </summary>
        public string m_DriveNumber = string.Empty;
        public List<string> m_DiskPartitionList = new List<string>();
        /// <summary>
        /// Partitions that have drive letters. When the list is empty the drive is flagged as
        /// having no letter, and the read/write test is not offered.
        /// </summary>
        public List<HDDPartition> m_PartitionHDDList = new List<HDDPartition>();
        /// <summary>
        /// Byte sizes of this disk's partitions, plus one fixed 134217728 entry that
        /// GetPartitionSizeInfo appends.
        /// </summary>
        public List<long> m_PartitionSizeList = new List<long>();
        /// <summary>
        /// RAID set number and component number used in the /dev/csmi argument; for SCSI drives
        /// GenerateSelfTestCommand overwrites both.
        /// </summary>
        public string m_RaidNumber = string.Empty;
        public int m_SSDNumber = -1;
        /// <summary>
        /// GB values that stay -1 until computed: the WMI constructor sets m_DiskSize and
        /// GetPartitionSizeInfo sets m_TotalPartitionSize.
        /// </summary>
        private decimal m_TotalPartitionSize = -1;
        private decimal m_DiskSize = -1;
        /// <summary>
        /// PNP device ID; the WMI constructor uses it to find the matching signed driver.
        /// </summary>
        private string m_PNPDeviceID = string.Empty;
        public List<string> m_HardwareIDs = null;


        /// <summary>
        /// Counts smartctl lines that report an identity failure; the second such line ends the
        /// self-test with a Warning.
        /// </summary>
        private int mi_state_DiskIdentityFail = 0;
        /// <summary>
        /// Keeps the identity-failure Warning to a single send per run; DST clears it.
        /// </summary>
        private bool m_DSTHasSendFinalEvent = false;

        #region member variables

        /// <summary>
        /// Last ATA-reported self-test progress that moved forward; CheckDSTResult compares each
        /// new poll with it.
        /// </summary>
        private int m_Percent_Self_PrevProgress = 0;
        /// <summary>
        /// Number of polls in a row with no progress change; when it reaches
        /// m_RetryLimit_QueryProgress_SMARTSelfTest, the query method switches.
        /// </summary>
        private int m_RetryCount_QueryProgress_SMARTSelfTest = 0;

        public ReadWriteSpeedForm m_RWTestForm = null;
        public BadSectorForm m_BadSectorForm = null;

        /// <summary>
        /// Scanner of a running scan. RunScanDSK sets it, and RunScanDSKResult takes it and clears
        /// the field, so every run builds its own scanner.
        /// </summary>
        public SurfaceScan m_BadSectorScanner = null;
        public SurfaceScan m_LinearSeek = null;
        public SurfaceScan m_RandomSeek = null;

        /// <summary>
        /// RunScanDSKResult sets m_HasRunBadSectorScan for every scan name, not only for the bad
        /// sector check.
        /// </summary>
        public bool m_HasRunBadSectorScan;
        public bool m_HasRunLinearSeek;
        public bool m_HasRunRandomSeek;

        /// <summary>
        /// Highest LBA, from SurfaceScan.GetEndAddress; it stays 0 for RAID0 HDD and SSD
        /// components. RunScanDSK clamps ranges to it and refuses to scan when it is not above 0.
        /// </summary>
        public long m_maxAdd;

        /// <summary>
        /// Detected drive data. SetSupportTestItem, the SMART tests, the self-test and
        /// GenerateSelfTestCommand read it without a null check, so they need a constructor that
        /// sets it; the string-only constructor does not.
        /// </summary>
        public DiskDriveDetail m_drivedetail;

        /// <summary>
        /// Receives every test event. Most test methods call it without a null check, so it must be
        /// assigned before any test runs. The constructors pass it to SurfaceScan while it is still
        /// null, only to read the end address.
        /// </summary>
        public TestProgressEventHandler m_TestProgressEventHandler = null;

        /// <summary>
        /// When set, CheckDSTResult uses ATACommand.RetryQuerySMARTProgress instead of
        /// QuerySMARTProgress after progress stalls; DST clears it for each run.
        /// </summary>
        private bool m_bFlagNewQueryMethod = false;

        /// <summary>
        /// Set by the WMI and DiskDriveDetail constructors when no partition letter was found.
        /// </summary>
        public bool m_IsNoDriveLettor = false;
        public bool m_IsDiskPartStart = false;

        /// <summary>
        /// Each flag is set when its test starts and cleared by that test's result handler.
        /// </summary>
        public bool m_IsSMARTStatusStart = false;
        public bool m_IsThreasholdStart = false;
        public bool m_IsWEARLevelStart = false;

        public bool m_IsSMARTWearLevelStart = false;
        public bool m_IsWearLevelStart = false;
        /// <summary>
        /// Set only by the WMI constructor, from the caption.
        /// </summary>
        public bool m_IsRaidArray = false;

        public Process m_BSProcess = null;

        /// <summary>
        /// Overall self-test percent last reported. SendDSTProgressEvent only ever raises it, and a
        /// retry uses it as its new starting point.
        /// </summary>
        public int m_PreviousProgress = 0;

        #region member variables

        /// <summary>
        /// ACC mode turns self-test timeout outcomes into Cancelled events and presets the
        /// timeout-prompt check boxes to unchecked.
        /// </summary>
        private bool m_IsACCMode = false;
        /// <summary>
        /// Passed to every SurfaceScan created in this class.
        /// </summary>
        private bool m_IsWinPE = false;
        private bool m_IsBSStart = false;
        private bool m_SecondDST = false;
        /// <summary>
        /// Set by CancelDST. The output handler reads it when smartctl reports an abort, and the
        /// retry wait checks it after each second.
        /// </summary>
        private bool m_IsCancelDST = false;

        private bool m_IsCancelDiskPart = false;

        /// <summary>
        /// Cancel flags checked by the SMART and wear-level result handlers, which send Cancelled
        /// and clear them.
        /// </summary>
        private bool m_IsCancelSMARTStatus = false;
        private bool m_IsCancelThreashold = false;

        private bool m_IsCancelSMARTWearLevel = false;
        private bool m_IsCancelWearLevel = false;

        /// <summary>
        /// Minutes parsed from smartctl's "minutes for test to complete" line. Together with
        /// m_DSTStartTime it estimates progress when the log shows the test was aborted by the
        /// host.
        /// </summary>
        private int m_ExpectedTime = 0;
        private DateTime m_DSTStartTime;
        /// <summary>
        /// cmd.exe process kept open for the whole self-test. Each smartctl command is written to
        /// its standard input, and its output lines arrive in P_QKDSTOutputDataReceived.
        /// </summary>
        public Process m_DSTLogProcess = null;
        /// <summary>
        /// Process that CancelDiskPart kills; its exit handler refreshes partition data.
        /// </summary>
        public Process m_DISKParProcess = null;

        /// <summary>
        /// 10-second progress poll. LaunchSMARTSelfTest replaces it,
        /// DeleteTimerOfQuerySMARTSelfTest sets it to null, and CloseQkDSTProcess closes it.
        /// </summary>
        private System.Timers.Timer m_DSTTimer = new System.Timers.Timer();
        /// <summary>
        /// Kept so that the same delegate can later be removed from the timer.
        /// </summary>
        private System.Timers.ElapsedEventHandler m_ElapsedEvent = null;

        /// <summary>
        /// Back-up timer started after a timeout abort. If the abort reply has not closed the run
        /// within 5 seconds, its handler sends the timeout result itself.
        /// </summary>
        private System.Timers.Timer m_DSTTimeoutCancel = new System.Timers.Timer();
        private System.Timers.ElapsedEventHandler m_SMARTSelfTestTimeoutStopEvent = null;

        /// <summary>
        /// Shared by the poll timer, the timeout dialog and the output handler; the TimeoutState
        /// values above describe its transitions.
        /// </summary>
        private TimeoutState m_bFlagSelfTestTimeoutState = TimeoutState.Stop;

        /// <summary>
        /// Watchdog on smartctl replies. Start does nothing while one exists and Stop removes it,
        /// so at most one watchdog runs at a time.
        /// </summary>
        private DetectProcessTimeout m_DST_SmartCtlTimeoutDetect = null;

        /// <summary>
        /// Retry counters for the SMART status and threshold tests; each test resets its counter
        /// when it starts.
        /// </summary>
        private uint m_retrySMARTStatusCount = 0;

        private uint m_retrySMARTThresholdCount = 0;

        private AutoResetEvent m_AutoEvent = null;
        #endregion

        /// <summary>
        /// Last result stored by IsDriveUnplug or SetDriveUnplug.
        /// </summary>
        bool m_isDriveUnplugged = false;
        #endregion

        [DllImport("NativeUtilities.dll", EntryPoint = "ReadEduranceIndicator")]
        static extern ReadLogResult ReadEduranceIndicator(int index);

        /// <summary>
        /// this function read disk information from input parameter. 
        /// </summary>
        public HDDStorage(bool isWinPE, DiskDriveDetail _drivedetail)
        {
            // Identity comes only from the detail: the RAID number and the drive number both take
            // the detail's disk number, and the component number comes from m_iRAIDCompNumber. No
            // HW info or partition data is gathered here; RaidComponentSetInfo adds the display
            // name and HW info afterwards.
            m_drivedetail = _drivedetail;
            m_Type = "HardDisk";
            m_RaidNumber = m_drivedetail.m_iDiskDriveNumber.ToString();
            m_SSDNumber = m_drivedetail.m_iRAIDCompNumber;
            m_ModelName = _drivedetail.m_ModelName;
            m_SerialNumber = _drivedetail.m_SerialNum;
            m_FirmwareVersion = _drivedetail.m_FirmwareVer;
            m_Manufacturer = _drivedetail.m_Manufacturer;
            m_Size = _drivedetail.m_Size;
            m_DriveNumber = _drivedetail.m_iDiskDriveNumber.ToString();
            m_DeviceID = _drivedetail.m_DiskDeviceID;
            m_PNPDeviceID = _drivedetail.m_PNPDeviceID;
            m_DriverVersion = _drivedetail.m_DriverVersion;
            m_HWIDs = _drivedetail.m_HWIDs;
            m_Name = m_ModelName;
            m_Caption = m_ModelName;

            m_IsWinPE = isWinPE;

            // Created by three of the constructors; the string-only constructor leaves it null.
            m_AutoEvent = new AutoResetEvent(false);
            LogDebug.Log.i("The HDDStorage Constructor for RAID component: drive type: " + m_drivedetail.driveType);
            // RAID0 HDD and SSD components are not probed, so m_maxAdd stays 0 for them; the NVMe
            // RAID component types are probed.
            if ((m_drivedetail.driveType != HDDDriveType.RAID0Component_HDD) && (m_drivedetail.driveType != HDDDriveType.RAID0Component_SSD))
            {
                LogDebug.Log.i("The HDDStorage Constructor for RAID component: Now get the max address for non-raid component");
                if (m_BadSectorScanner == null)
                {
                    // The temporary scanner only reads the end address and is dropped at once, so
                    // m_BadSectorScanner is null again and RunScanDSK builds a fresh one for each
                    // run.
                    m_BadSectorScanner = new SurfaceScan(m_TestProgressEventHandler, this, m_IsWinPE, "Bad Sector Check");
                }
                m_maxAdd = m_BadSectorScanner.GetEndAddress();
                m_BadSectorScanner = null;
                
                LogDebug.Log.i("[HDDStorage] HDDStorage(): the maximum LBA address of Hard disk: " + m_maxAdd);
            }
        }
        
        /// <summary>
        /// this function will also read the size of the disk
        /// it is called by non-RAID mode
        /// </summary>
        public HDDStorage(ManagementObject share, bool isWinPE, int i_c, DiskDriveDetail _drivedetail = null)
        {
            // Reads identity from a Win32_DiskDrive object. An exception in this first block is
            // logged and leaves the remaining fields at their defaults, while the driver lookup
            // and the partition scan below still run.
            m_Type = "HardDisk";
            
            m_IsWinPE = isWinPE;
            m_AutoEvent = new AutoResetEvent(false);
            try
            {
                if (share.GetPropertyValue("Caption") != null)
                {
                    m_Caption = share.GetPropertyValue("Caption").ToString();
                }
                // A caption containing either of two fixed lower-case substrings marks this disk
                // as a RAID array; otherwise only the detail's drive type, if there is a detail,
                // is logged.
                if ((share.GetPropertyValue("Caption").ToString().ToLowerInvariant().Contains("intel raid")) ||
                    (share.GetPropertyValue("Caption").ToString().ToLowerInvariant().Contains("aspire s5-391")))
                {
                    m_IsRaidArray = true;
                }
                else if (_drivedetail != null)
                {
                    LogDebug.Log.i("HDDStorage : the drive type is " + _drivedetail.driveType.ToString());
                }
                else
                {
                    LogDebug.Log.i("HDDStorage : The drive detail is null");
                }

                if (share.GetPropertyValue("SerialNumber") != null)
                {
                    m_SerialNumber = share.GetPropertyValue("SerialNumber").ToString().Trim();
                }

                if (share.GetPropertyValue("FirmwareRevision") != null)
                {
                    m_FirmwareVersion = share.GetPropertyValue("FirmwareRevision").ToString();
                }
                if (share.GetPropertyValue("Size") != null)
                {
                    // Bytes to GB with two decimals: a Size of 500107862016 bytes gives 465.76, so
                    // m_Size becomes "465.76GB".
                    m_DiskSize = Math.Round(Convert.ToDecimal(share["Size"]) / Convert.ToDecimal(1073741824), 2);//convert to GB,then use round 
                    m_Size = m_DiskSize.ToString() + "GB";
                }
                if (share.GetPropertyValue("Manufacturer") != null)
                {
                    m_Manufacturer = share.GetPropertyValue("Manufacturer").ToString();
                }
                if (share.GetPropertyValue("DeviceID") != null)
                {
                    m_DeviceID = share.GetPropertyValue("DeviceID").ToString();
                }
                if (share.GetPropertyValue("PNPDeviceID") != null)
                {
                    m_PNPDeviceID = share.GetPropertyValue("PNPDeviceID").ToString();
                }
                if (share.GetPropertyValue("Index") != null)
                {
                    // Index is the disk number WMI assigns; when it is missing, the number is cut
                    // out of DeviceID instead.
                    m_DriveNumber = share.GetPropertyValue("Index").ToString();
                }
                else
                {
                    // For a DeviceID of "\\.\PHYSICALDRIVE1", i points at the "P". "HYSICALDRIVE"
                    // has 12 characters, and adding 1 skips the whole 13-character
                    // "PHYSICALDRIVE", which leaves "1".
                    int i = m_DeviceID.LastIndexOf("PHYSICALDRIVE");
                    string sIdxStr = "HYSICALDRIVE";
                    m_DriveNumber = m_DeviceID.Substring((sIdxStr.Length + i + 1));
                }
                m_ModelName = m_Caption;
                m_Name = m_ModelName;
                // Sets the inherited m_DeviceTypeForMulitDevice from i_c; every event this drive
                // sends carries that value.
                GenerateDeviceTypeForMulitDevice(i_c);
                LogDebug.Log.i("HDDStorage: the DeviceTypeForMultiDevice value: " + m_DeviceTypeForMulitDevice);
                if (m_BadSectorScanner == null)
                {
                    m_BadSectorScanner = new SurfaceScan(m_TestProgressEventHandler, this, m_IsWinPE, "Bad Sector Check");
                }
                // Same end-address probe as in the first constructor, run here for every drive
                // because this constructor knows no drive type.
                m_maxAdd = m_BadSectorScanner.GetEndAddress();
                m_BadSectorScanner = null;
            }
            catch (Exception e)
            {
                LogDebug.Log.e("[HDD storage] Exception happened when getting the DISK information", e);
            }
            #region Obtain driver version and HWIDs
            try
            {
                // Looks for the signed-driver entry whose DeviceID equals this disk's PNP device
                // ID and takes its driver version and hardware IDs. The first match wins, and a
                // failed query only prints to the console.
                List<WmiPnPSignedDriver> wmiPnPSignedDrivers = DeviceManager.GetOneDeviceClassDriverData(DeviceClass.DISKDRIVE);
                if (wmiPnPSignedDrivers.Count > 0)
                {
                    foreach (WmiPnPSignedDriver wmiPnPSignedDriverItem in wmiPnPSignedDrivers)
                    {
                        if (wmiPnPSignedDriverItem.DeviceID == m_PNPDeviceID)
                        {
                            m_DriverVersion = wmiPnPSignedDriverItem.DriverVersion;
                            m_HWIDs = DeviceManager.GetOneDriverHardwareIDs(wmiPnPSignedDriverItem.DeviceID, true);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while querying for HDD driver version: " + ex.Message);
            }
            #endregion
            // Replaces any WMI manufacturer with the lookup result, which is the hardware-ID text
            // when the model has no entry.
            m_Manufacturer = GetManufacturerFromModelName(m_Caption,m_HWIDs);
            //HWinfo add device info
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.ModelName, "Model Name", m_ModelName, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Manufacturer, "Manufacturer", m_Manufacturer, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.HardwareID, "HardWare ID(s)", m_HWIDs, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Capacity, "Capacity", m_Size, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.SerialNumber, "Serial Number", m_SerialNumber, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.DriverVersion, "Driver Version", m_DriverVersion, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.FirmwareVersion, "Firmware Version", m_FirmwareVersion, m_Type));
            // Partition letters are read first and sizes second; both depend on m_DriveNumber, so
            // they run only after identity has been read.
            GetPartitionLetter();
            GetPartitionSizeInfo();
            if (m_PartitionHDDList.Count == 0)
            {
                m_IsNoDriveLettor = true;
                LogDebug.Log.i("HDD Storage " + m_Caption + " is no drive letter");
            }
        }
        /// <summary>
        /// this function read disk name and serial number from input parameter. 
        /// </summary>
        public HDDStorage(bool IsACCMode, bool isWinPE, int i_c, string str_Model, string str_SN)
        {
            // Builds a record with only model and serial. It sets no drive detail, AutoResetEvent,
            // maximum LBA, HW info or partition data.
            m_Type = "HardDisk";
            m_IsWinPE = isWinPE;
            m_IsACCMode = IsACCMode;
            try
            {
                m_ModelName = str_Model;
                m_SerialNumber = str_SN;
                m_WMISerialNumber = str_SN;


                m_Name = m_ModelName;
                m_Caption = m_ModelName;
                GenerateDeviceTypeForMulitDevice(i_c);

                LogDebug.Log.i("HDDStorage: the Name value of drive: " + m_Name);
                LogDebug.Log.i("HDDStorage: the DeviceTypeForMultiDevice value: " + m_DeviceTypeForMulitDevice);

            }
            catch (Exception e)
            {
                LogDebug.Log.e("[HDD storage] Exception happened when getting the DISK information", e);
            }
        }

        /// <summary>
        /// this function read disk information from input parameter. 
        /// </summary>
        public HDDStorage(bool IsACCMode, bool isWinPE, int i_c, DiskDriveDetail _drivedetail)
        {
            // Main constructor. It copies identity from the detail, builds m_Log_DevName, names
            // RAID components, probes the maximum LBA and sets all scan end ranges, adds HW info,
            // then finds partitions and fills the customize data.
            m_Type = "HardDisk";
            m_IsWinPE = isWinPE;
            m_IsACCMode = IsACCMode;
            m_AutoEvent = new AutoResetEvent(false);
            try
            {
                if(_drivedetail != null)
                {
                    m_drivedetail = _drivedetail;
                    m_ModelName = m_drivedetail.m_ModelName;
                    m_WMISerialNumber = m_drivedetail.m_WMISerialNumber;
                    m_SerialNumber = m_drivedetail.m_SerialNum;
                    m_FirmwareVersion = m_drivedetail.m_FirmwareVer;
                    m_Manufacturer = m_drivedetail.m_Manufacturer;
                    m_Size = m_drivedetail.m_Size;

                    m_DriveNumber = m_drivedetail.m_iDiskDriveNumber.ToString();
                    m_DeviceID = m_drivedetail.m_DiskDeviceID;
                    m_PNPDeviceID = m_drivedetail.m_PNPDeviceID;
                    m_DriverVersion = m_drivedetail.m_DriverVersion;
                    m_HWIDs = m_drivedetail.m_HWIDs;
                    m_Name = m_ModelName;
                    m_Caption = m_ModelName;
                    // For model "ModelX" and serial "S123", m_Log_DevName becomes "Drive name:
                    // ModelX\nDrive SN: S123\n".
                    if (m_ModelName != null)
                    {
                        m_Log_DevName = str_viewlog_DeviceInfoTitle01 + m_ModelName + "\n";
                    }
                    else
                    {
                        m_Log_DevName = str_viewlog_DeviceInfoTitle02_unknown + "\n";
                    }
                    if (m_SerialNumber != null)
                    {
                        m_Log_DevName += str_viewlog_DeviceInfoTitle03 + m_SerialNumber + "\n";
                    }
                    else
                    {
                        m_Log_DevName += str_viewlog_DeviceInfoTitle04_unknown + "\n";
                    }
                    LogDebug.Log.i("[HDDStorage] HDDStorage(): The drive information displayed on view log is :" + m_Log_DevName);
                    LogDebug.Log.i("[HDDStorage] HDDStorage() : the drive type is " + m_drivedetail.driveType.ToString());
                    // Every RAID0 component type takes the RAID and component numbers and a
                    // display name such as "ModelX(Raid - (2))"; all other types keep the plain
                    // model name.
                    switch (m_drivedetail.driveType)
                    {
                        case (HDDDriveType.RAID0Component_HDD):
                        case (HDDDriveType.RAID0Component_SSD):
                        case (HDDDriveType.RAID0Component_NVME_HDD):
                        case (HDDDriveType.RAID0Component_NVME_SSD):
                        case (HDDDriveType.RAID0Component_OPTANE_NVME_SSD):
                            m_RaidNumber = m_drivedetail.m_iDiskDriveNumber.ToString();
                            m_SSDNumber = m_drivedetail.m_iRAIDCompNumber;
                            m_Name = m_drivedetail.m_ModelName + "(Raid - (" + m_drivedetail.m_iRAIDCompNumber + "))";
                            break;
                        case (HDDDriveType.NVME_HDD):
                        case (HDDDriveType.RAID0Component_OPTANE_NVME_HDD):
                        case (HDDDriveType.NVME_SSD):
                        default:
                            break;
                    }
                }
                else
                {
                    LogDebug.Log.i("HDDStorage : The drive detail is null");
                }
                
                GenerateDeviceTypeForMulitDevice(i_c);
                LogDebug.Log.i("HDDStorage: the Name value of drive: " + m_Name);
                LogDebug.Log.i("HDDStorage: the DeviceTypeForMultiDevice value: " + m_DeviceTypeForMulitDevice);

                // When the detail was null this dereference throws; the catch below logs it, and
                // m_maxAdd and the end ranges stay 0.
                if ((m_drivedetail.driveType != (HDDDriveType.RAID0Component_HDD))
                    && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_SSD)))
                {
                    if (m_BadSectorScanner == null)
                    {
                        m_BadSectorScanner = new SurfaceScan(m_TestProgressEventHandler, this, m_IsWinPE, "Bad Sector Check");
                    }
                    m_maxAdd = m_BadSectorScanner.GetEndAddress();
                    // Converts the maximum LBA into the default range unit so that the end ranges
                    // default to the whole disk. A negative conversion result counts as a failure
                    // and is clamped to 0.
                    HDDPositionConverter converter = new HDDPositionConverter();
                    long maxPosition = 0;
                    converter.ChangePositionUnit(ENUM_HDD_POSITION_UNIT.LBA, m_DefaultScanRangeUnit, m_maxAdd, ref maxPosition);
                    if (maxPosition < 0)
                    {
                        maxPosition = 0;
                        LogDebug.Log.i("[HDDStorage] HDDStorage(): failed to convert the max LBA address " + m_maxAdd +" to max position for hdd "+
                            m_DeviceTypeForMulitDevice + " (SN: "+ m_SerialNumber + "), use default value " + maxPosition);
                    }
                    // All three end ranges get the same value; the start ranges remain 0.
                    m_LinearSeek_EndRange = m_RandomSeek_EndRange = m_BadSector_EndRange = maxPosition;
                    
                    m_BadSectorScanner = null;
                    
                    LogDebug.Log.i("[HDDStorage] HDDStorage(): the maximum LBA address of Hard disk: " + m_maxAdd);
                }
            }
            catch (Exception e)
            {
                LogDebug.Log.e("[HDD storage] Exception happened when getting the DISK information", e);
            }
            #region Handle HWID(s)
            // m_drivedetail may be null here when the constructor got null; the try
            // block above does not guard this part, so it runs only when m_drivedetail is set.
            if (m_drivedetail != null)
            {
            m_Manufacturer = m_drivedetail.m_Manufacturer;
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.ModelName, "Model Name", m_ModelName, m_Type));
            if (m_Manufacturer != string.Empty)
                m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Manufacturer, "Manufacturer", m_Manufacturer, m_Type));
            if (m_drivedetail.m_HWIDs != string.Empty)
                m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.HardwareID, "HardWare ID(s)", m_drivedetail.m_HWIDs, m_Type));
            if (m_drivedetail.m_Size != string.Empty)
                m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Capacity, "Capacity", m_drivedetail.m_Size, m_Type));
            if (m_drivedetail.m_SerialNum != string.Empty)
                m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.SerialNumber, "Serial Number", m_drivedetail.m_SerialNum, m_Type));
            if (m_drivedetail.m_DriverVersion != string.Empty)
                m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.DriverVersion, "Driver Version", m_drivedetail.m_DriverVersion, m_Type));
            if (m_drivedetail.m_FirmwareVer != string.Empty)
                m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.FirmwareVersion, "Firmware Version", m_drivedetail.m_FirmwareVer, m_Type));
            if (m_drivedetail.driveType.ToString() != string.Empty)
                m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.DiskType, "Disk Type", m_drivedetail.driveType.ToString(), m_Type));
            if (m_drivedetail.m_interface != string.Empty)
                m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.ProviderName, "Provider Name", m_drivedetail.m_interface, m_Type));
            }
            #endregion
            // Partitions are looked up even when the detail was null, using whatever m_DriveNumber
            // holds at that point.
            GetPartitionLetter();
            GetPartitionSizeInfo();
            if (m_PartitionHDDList.Count == 0)
            {
                m_IsNoDriveLettor = true;
                LogDebug.Log.i("HDD Storage " + m_Caption + " is no drive letter");
            }
            LogDebug.Log.i("[HDDStorage]HDDStorage(): to filled the customize data list with string \"model name; drive letter; drive type\"");
            // Must run after the partition lookup, because it writes one entry per lettered
            // partition.
            FilledCustomizeData();
        }
        public void ReleaseHDDResource()
        {
        }

        /// <summary>
        /// Rebuilds m_CustomizeData as "model;letter;type;serial;" strings, one per partition, or a
        /// single entry with "NULL" as the letter when there are no partitions. "N/A" fills in for
        /// a missing model or drive detail. Returns false only when an exception was caught.
        /// </summary>
        public bool FilledCustomizeData()
        {
            try
            {
                LogDebug.Log.i("[FilledCustomizeData]FilledCustomizeData(): now to fill customize data.");
                // Cleared first so that repeated calls do not pile up entries.
                m_CustomizeData.Clear();
                string modelName = "N/A";
                string hddType = "N/A";
                string hddSerialNumber = "N/A";
                if (m_ModelName != null && m_ModelName != string.Empty)
                {
                    modelName = m_ModelName;
                }
                if (m_drivedetail != null)
                {
                    hddType = m_drivedetail.driveType.ToString();
                }
                // A null WMI serial keeps "N/A"; an empty serial gives an empty field.
                if(m_WMISerialNumber != null)
                {
                    hddSerialNumber = m_WMISerialNumber.ToString();
                }
                if (m_PartitionHDDList.Count <= 0)
                {
                    LogDebug.Log.i("[FilledCustomizeData]FilledCustomizeData(): no driver letter are assigned to any partition of this disk. Add NULL for drive letter.");
                    string customizeStr = modelName + ";" + "NULL" + ";" + hddType + ";" + hddSerialNumber + ";";
                    LogDebug.Log.i("[FilledCustomizeData]FilledCustomizeData(): result: " + customizeStr);
                    m_CustomizeData.Add(customizeStr);
                }
                foreach (HDDPartition hddPartition in m_PartitionHDDList)
                {
                    if (hddPartition.m_PartitionLetter != null || hddPartition.m_PartitionLetter != string.Empty)
                    {
                        // For model "ModelX", letter "C:", type HDD and serial "S123", the entry
                        // is "ModelX;C:;HDD;S123;".
                        string customizeStr = modelName + ";" + hddPartition.m_PartitionLetter + ";" + hddType + ";" + hddSerialNumber + ";";
                        LogDebug.Log.i("[FilledCustomizeData]FilledCustomizeData(): result: " + customizeStr);
                        m_CustomizeData.Add(customizeStr);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[FilledCustomizeData]FilledCustomizeData(): Failed to fill customize data. Exception => " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Fills m_TestItemFormPluginList with the tests this drive type supports, each with its
        /// CustomizeSetting parameters and defaults. rwSetting goes to the read/write test,
        /// dstSetting supplies the self-test type choices and dstRetryWaitTime the retry-wait
        /// choices. Requires m_drivedetail, and m_maxAdd for meaningful range limits.
        /// </summary>
        public void SetSupportTestItem(
            CustomizeSetting rwSetting,
            CustomizeSetting dstSetting,
            CustomizeSetting dstRetryWaitTime)
        {
            HDDDriveType drive_type = m_drivedetail.driveType;
            string strDescript = string.Empty;

            // Range settings are bounded by the disk size in the default unit. A conversion result
            // of 0 or less becomes 1, so the maximum never falls below the minimum of 0.
            HDDPositionConverter converter = new HDDPositionConverter();
            long maxPosition = 0;
            converter.ChangePositionUnit(ENUM_HDD_POSITION_UNIT.LBA, m_DefaultScanRangeUnit, m_maxAdd, ref maxPosition);
            if (maxPosition > 0)
            {
                LogDebug.Log.i("[HDDStorage] SetSupportTestItem(): the max position of unit " + m_DefaultScanRangeUnit.ToString() + " for hdd " + m_DeviceTypeForMulitDevice + "( SN: " + m_SerialNumber + ") is " + maxPosition);
            }
            else
            {
                maxPosition = 1;
                LogDebug.Log.i("[HDDStorage] SetSupportTestItem(): the max position of unit " + m_DefaultScanRangeUnit.ToString() + " for hdd " + m_DeviceTypeForMulitDevice + "( SN: " + m_SerialNumber + ") is " + maxPosition);
            }
            #region SMART status
            // SMART status is offered to every type except plain NVMe SSD, OTHER and EMMC,
            // provided the drive supports SMART self-test or is an NVMe-class HDD or an
            // NVMe/Optane RAID component.
            if ((m_drivedetail.driveType != (HDDDriveType.NVME_SSD))
                && (m_drivedetail.driveType != (HDDDriveType.OTHER))
                && (m_drivedetail.driveType != (HDDDriveType.EMMC)))
            {
                if (m_drivedetail.smart.m_IsSupportSMARTSelfTest 
                    || m_drivedetail.driveType == (HDDDriveType.NVME_HDD) || (m_drivedetail.driveType == HDDDriveType.RAID0Component_OPTANE_NVME_HDD) || (m_drivedetail.driveType == HDDDriveType.RAID0Component_NVME_HDD) || (m_drivedetail.driveType == HDDDriveType.RAID0Component_NVME_SSD)|| (m_drivedetail.driveType == HDDDriveType.RAID0Component_OPTANE_NVME_SSD))
                {
                    bool WillStatusBeAdded = true;
                    // NVMe-class drives also need one of the two NVMe command probes to have
                    // succeeded; otherwise the status test is left out.
                    if ((m_drivedetail.driveType == HDDDriveType.NVME_HDD) || (m_drivedetail.driveType == HDDDriveType.RAID0Component_OPTANE_NVME_HDD) || (m_drivedetail.driveType == HDDDriveType.RAID0Component_NVME_HDD) || (m_drivedetail.driveType == HDDDriveType.RAID0Component_NVME_SSD) || (m_drivedetail.driveType == HDDDriveType.RAID0Component_OPTANE_NVME_SSD))
                    {
                        if ((!m_drivedetail.m_IsStandardNVMeCmdSuccessful) && (!m_drivedetail.m_IsIntelRSTCmdSuccessful))
                        {
                            WillStatusBeAdded = false;
                        }
                    }
                    if (WillStatusBeAdded)
                    {
                        m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "SMART Status Test", "FunctionTest", false));
                        LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " support the test item: SMART Status Test");
                    }
                    else
                    {
                        LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: SMART Status Test");
                    }
                }
                else
                {
                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: SMART Status Test");
                }
            }
            else
            {
                LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: SMART Status Test");
            }
            #endregion

            #region SMART threshold and self test
            // SMART threshold and self-test both need an ATA-style drive. Every NVMe or Optane
            // type, OTHER and EMMC are excluded, and the drive must support SMART self-test.
            if ((m_drivedetail.driveType != (HDDDriveType.NVME_SSD))
                && (m_drivedetail.driveType != (HDDDriveType.OTHER))
                && (m_drivedetail.driveType != (HDDDriveType.NVME_HDD))
                && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_OPTANE_NVME_HDD))
                && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_NVME_HDD))
                && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_NVME_SSD))
                && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_OPTANE_NVME_SSD))
                && (m_drivedetail.driveType != (HDDDriveType.EMMC)))
            {
                if (m_drivedetail.smart.m_IsSupportSMARTSelfTest)
                {
                    m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "SMART Threshold Test", "FunctionTest", false));
                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " support the test item: SMART Threshold Test");
                    List<string> settingList1 = new List<string>();
                    // Copies the self-test type choices, dropping any that name Conveyance when
                    // the drive cannot run a conveyance test.
                    for (int i = 0; i < dstSetting.m_SettingList.Count; i++)
                    {
                        if (m_drivedetail.smart.m_IsSupportConveyance || !dstSetting.m_SettingList[i].Contains(m_DSTType_Conveyance))
                        {
                            settingList1.Add(dstSetting.m_SettingList[i]);
                        }
                    }
                    CustomizeSetting test = new CustomizeSetting(dstSetting.m_Description, settingList1);
                    TestItemFromPlugin item = new TestItemFromPlugin(this, "SMART SelfTest", "FunctionTest", false, test);

                    strDescript = str_title_CustomizeSet11;
                    // Timeout-prompt check box: preset to 0 (unchecked) in ACC mode and to 1
                    // otherwise.
                    CustomizeSetting parameter02 = new CustomizeSetting(CustomizeSetting.Type.Check_Box, strDescript, true, false);
                    if (m_IsACCMode)
                        parameter02.SetParameterValue(0);
                    else
                        parameter02.SetParameterValue(1);

                    // The self-test settings are added in this order: timeout factor, timeout
                    // prompt, retry count, retry wait.
                    strDescript = str_title_CustomizeSet10 + "\n(" + str_title_CustomizeSet10descript + ")";
                    CustomizeSetting parameter04 = new CustomizeSetting(CustomizeSetting.Type.Input_Interge, strDescript, "");
                    parameter04.SetParameterValue(Convert.ToInt32(m_SMARTSelfTestTimeoutFactor));
                    item.CustomizeSettingList.Add(parameter04);

                    item.CustomizeSettingList.Add(parameter02);

                    List<string> settingList = new List<string>();
                    // Retry counts from "0" to "10". The preset 3 is both the index and the text
                    // of the fourth entry, so either reading gives 3.
                    for (int i = 0; i <= m_MAXSMARTSelfTestRetryLimit; i++)
                    {
                        settingList.Add(i.ToString());
                    }
                    CustomizeSetting parameter05 = new CustomizeSetting(str_title_CustomizeSet12, settingList);
                    parameter05.SetParameterValue(3);
                    item.CustomizeSettingList.Add(parameter05);

                    List<string> settingList2 = new List<string>();
                    for (int i = 0; i < dstRetryWaitTime.m_SettingList.Count; i++)
                    {
                        settingList2.Add(dstRetryWaitTime.m_SettingList[i]);
                    }
                    // The wait-time choices are copied from the caller's dstRetryWaitTime list and
                    // preset with 3.
                    CustomizeSetting parameter06 = new CustomizeSetting(str_title_CustomizeSet13, settingList2);
                    parameter06.SetParameterValue(3);
                    item.CustomizeSettingList.Add(parameter06);

                    m_TestItemFormPluginList.Add(item);
                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " support the test item: SMART SelfTest");
                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + "Support SMART ?" + m_drivedetail.smart.m_IsSupportSMARTInfo + ". Support Self test ? " +m_drivedetail.smart.m_IsSupportSMARTSelfTest+" drive type ? "+m_drivedetail.driveType);
                }
                else
                {
                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: SMART Threshold Test");
                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: SMART SelfTest");
                }
            }
            else
            {
                LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: SMART Threshold Test");
                LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: SMART SelfTest");
            }
            #endregion
            #region hdd test

            #region Bad Sector Test and 2 parameters
            // The bad sector check is left out for UNKNOWN drives, for SD card interfaces, and for
            // every RAID0 component type except Optane NVMe HDD.
            if ((m_drivedetail.driveType != (HDDDriveType.RAID0Component_HDD)) 
                && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_SSD)) 
                && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_NVME_HDD)) 
                && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_NVME_SSD)) 
                && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_OPTANE_NVME_SSD)) 
                && (m_drivedetail.driveType != (HDDDriveType.UNKNOWN))
                && (m_drivedetail.m_interface != "SD Card" ))
            {
                strDescript = str_title_CustomizeSet04;
                if (m_maxAdd > 0)
                {
                    strDescript += "\n ( Max: " + m_maxAdd + ")";
                }
                CustomizeSetting parameter01 = new CustomizeSetting(CustomizeSetting.Type.Input_Int64, strDescript, str_title_CustomizeSet05);
                parameter01.m_MaxParameter = m_maxAdd;
                parameter01.SetParameterValue(Convert.ToInt64(m_BadSectorThresh));
                LogDebug.Log.i("[HDDStorage] HDDStorage(): set the default threshold of bad sector checking to : " + m_BadSectorThresh);
                // The threshold is stored but hidden from the UI; the visible settings are the
                // start and end ranges.
                parameter01.AllowUIShowsSetting = false;
                TestItemFromPlugin item = new TestItemFromPlugin(this, "Bad Sector Check", "FunctionTest", false, parameter01);

                ENUM_HDD_POSITION_UNIT rangeUnit = m_DefaultScanRangeUnit;
                strDescript = str_title_CustomizeSet14;
                // Start and end are in m_DefaultScanRangeUnit and run from 0 to the disk size in
                // that unit.
                CustomizeSetting parameter03 = new CustomizeSetting(CustomizeSetting.Type.Input_Int64, strDescript, rangeUnit.ToString());
                parameter03.SetParameterValue(Convert.ToInt64(m_BadSector_StartRange));
                parameter03.m_MinParameter = 0;
                parameter03.m_MaxParameter = maxPosition;
                LogDebug.Log.i("[HDDStorage] SetSupportTestItem(): the max value of start range " + m_DefaultScanRangeUnit.ToString() + " for testBad Sector Check of hdd " + m_DeviceTypeForMulitDevice + "( SN: " + m_SerialNumber + ") is " + parameter03.m_MaxParameter);
                LogDebug.Log.i("[HDDStorage] HDDStorage(): set the default start address of Bad Sector Check to : " + m_BadSector_StartRange);
                item.CustomizeSettingList.Add(parameter03);

                strDescript = str_title_CustomizeSet15;
                CustomizeSetting parameter04 = new CustomizeSetting(CustomizeSetting.Type.Input_Int64, strDescript, rangeUnit.ToString());
                parameter04.SetParameterValue(Convert.ToInt64(m_BadSector_EndRange));
                parameter04.m_MinParameter = 0;
                parameter04.m_MaxParameter = maxPosition;
                LogDebug.Log.i("[HDDStorage] SetSupportTestItem(): the max value of end range " + m_DefaultScanRangeUnit.ToString() + " for testBad Sector Check of  hdd " + m_DeviceTypeForMulitDevice + "( SN: " + m_SerialNumber + ") is " + parameter04.m_MaxParameter);
                LogDebug.Log.i("[HDDStorage] SetSupportTestItem(): set the default end address of Bad Sector Check to : " + m_BadSector_EndRange);

                // Adds a validation rule that the end range must be greater than the start range;
                // the return value only decides which log line is written.
                if (parameter04.AddValidationCheckRule(parameter03, CustomizeSettingValidateRelation.Compare_Operator.GT))
                {
                    LogDebug.Log.i("[HDDStorage] SetSupportTestItem(): sucessfully add the compare rule for start range and end range of Bad Sector Check");
                }
                else
                {
                    LogDebug.Log.i("[HDDStorage] SetSupportTestItem(): fail to add the compare rule for start range and end range of Bad Sector Check");
                }
                item.CustomizeSettingList.Add(parameter04);
                m_TestItemFormPluginList.Add(item);
                LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " support the test item: Bad Sector Check");
            }
            else
            {
                LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: Bad Sector Check");
            }
            #endregion

            #region Seek times
            // Linear seek is offered only to HDD, HDDSCSI, OTHER, EMMC and USB HDD types, and
            // never through an SD card interface.
            if (drive_type == HDDDriveType.HDD || drive_type == HDDDriveType.HDDSCSI || drive_type == HDDDriveType.OTHER || drive_type == HDDDriveType.EMMC || drive_type == HDDDriveType.USBStorage_HDD)             
            {
                if (m_drivedetail.m_interface != "SD Card")
                {
                    strDescript = str_title_CustomizeSet04;
                    if (m_maxAdd > 0)
                    {
                        strDescript += "\n (Max: seek times.)";
                    }

                    CustomizeSetting parameter01 = new CustomizeSetting(CustomizeSetting.Type.Input_Int64, strDescript, str_title_CustomizeSet05);
                    parameter01.m_MaxParameter = m_maxAdd;
                    parameter01.SetParameterValue(Convert.ToInt64(m_LinearSeekThresh));
                    LogDebug.Log.i("[HDDStorage] HDDStorage(): set the default threshold of Linear Seek Test to : " + m_LinearSeekThresh);
                    parameter01.AllowUIShowsSetting = false;
                    strDescript = str_title_CustomizeSet06;
                    if (m_maxAdd > 0)
                    {
                        strDescript += "\n ( Max: " + m_maxAdd + ")";
                    }
                    CustomizeSetting parameter03 = new CustomizeSetting(CustomizeSetting.Type.Input_Int64, strDescript, str_title_CustomizeSet07);
                    parameter03.m_MaxParameter = m_maxAdd;

                    parameter03.SetParameterValue(Convert.ToInt64(m_LinearSeekTimes));
                    LogDebug.Log.i("[HDDStorage] HDDStorage(): set the default seek times value of Linear Seek Test  to : " + m_LinearSeekTimes);

                    // The hidden threshold is the item's main parameter; the seek count, timeout
                    // prompt and timeout minutes follow in that order.
                    TestItemFromPlugin item = new TestItemFromPlugin(this, "Linear Seek Test", "FunctionTest", false, parameter01);
                    item.CustomizeSettingList.Add(parameter03);

                    strDescript = str_title_CustomizeSet11;
                    CustomizeSetting parameter04 = new CustomizeSetting(CustomizeSetting.Type.Check_Box, strDescript, true, false);
                    if (m_IsACCMode)
                        parameter04.SetParameterValue(0);
                    else
                        parameter04.SetParameterValue(1);
                    item.CustomizeSettingList.Add(parameter04);

                    // Seek timeout in minutes, preset to m_DefaultSeekTimeout, with a minimum of
                    // 1.
                    strDescript = str_title_CustomizeSet17;
                    CustomizeSetting parameter05 = new CustomizeSetting(CustomizeSetting.Type.Input_Int64, strDescript, string.Empty);
                    parameter05.SetParameterValue(Convert.ToInt64(m_DefaultSeekTimeout));
                    parameter05.m_MinParameter = 1;
                    LogDebug.Log.i("[HDDStorage] HDDStorage(): set the default timeout of bad sector checking to : " + m_DefaultSeekTimeout);
                    item.CustomizeSettingList.Add(parameter05);

                    m_TestItemFormPluginList.Add(item);
                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " support the test item: Linear Seek Test");

                }
                else
                {
                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: Linear Seek Test");
                }
            }
            else
            {
                LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: Linear Seek Test");
            }
            #endregion

            #region Random Seek
            // Random seek is left out only for the same RAID0 component types as the bad sector
            // check; every other type, SSD included, gets it.
            if ((drive_type != HDDDriveType.RAID0Component_HDD) && (drive_type != HDDDriveType.RAID0Component_SSD) && (drive_type != HDDDriveType.RAID0Component_NVME_HDD) && (drive_type != HDDDriveType.RAID0Component_NVME_SSD) && (drive_type != HDDDriveType.RAID0Component_OPTANE_NVME_SSD))
            {
                strDescript = str_title_CustomizeSet04;
                if (m_maxAdd > 0)
                {
                    strDescript += "\n (Max: seek times.)";
                }
                CustomizeSetting parameter01 = new CustomizeSetting(CustomizeSetting.Type.Input_Int64, strDescript, str_title_CustomizeSet05);
                parameter01.m_MaxParameter = m_maxAdd;
                parameter01.SetParameterValue(Convert.ToInt64(m_RandomSeekThresh));
                LogDebug.Log.i("[HDDStorage] HDDStorage(): set the default threshold of random seek to : " + m_RandomSeekThresh);
                parameter01.AllowUIShowsSetting = false;
                strDescript = str_title_CustomizeSet06;
                if (m_maxAdd > 0)
                {
                    strDescript += "\n ( Max: " + m_maxAdd + ")";
                }
                CustomizeSetting parameter03 = new CustomizeSetting(CustomizeSetting.Type.Input_Int64, strDescript, str_title_CustomizeSet07);
                // SSD-class drives switch the field m_RandomSeekTimes itself to the SSD default,
                // so the later scan uses 30000 seeks unless the setting is changed.
                if (m_drivedetail.driveType == HDDDriveType.SSD || m_drivedetail.driveType == HDDDriveType.SSDSCSI || m_drivedetail.driveType == HDDDriveType.NVME_SSD || m_drivedetail.driveType == HDDDriveType.USBStorage_SSD)
                {
                    m_RandomSeekTimes = m_DefaultSSDRandomSeekTimes;
                }
                parameter03.m_MaxParameter = m_maxAdd;

                parameter03.SetParameterValue(Convert.ToInt64(m_RandomSeekTimes));
                LogDebug.Log.i("[HDDStorage] HDDStorage(): set the default seek times value of random seek to : " + m_RandomSeekTimes);

                TestItemFromPlugin item = new TestItemFromPlugin(this, "Random Seek Test", "FunctionTest", false, parameter01);
                item.CustomizeSettingList.Add(parameter03);

                strDescript = str_title_CustomizeSet11;
                CustomizeSetting parameter04 = new CustomizeSetting(CustomizeSetting.Type.Check_Box, strDescript, true, false);
                if (m_IsACCMode)
                    parameter04.SetParameterValue(0);
                else
                    parameter04.SetParameterValue(1);
                item.CustomizeSettingList.Add(parameter04);

                strDescript = str_title_CustomizeSet17;
                CustomizeSetting parameter05 = new CustomizeSetting(CustomizeSetting.Type.Input_Int64, strDescript, string.Empty);
                parameter05.SetParameterValue(Convert.ToInt64(m_DefaultSeekTimeout));
                parameter05.m_MinParameter = 1;
                LogDebug.Log.i("[HDDStorage] HDDStorage(): set the default timeout of bad sector checking to : " + m_DefaultSeekTimeout);
                item.CustomizeSettingList.Add(parameter05);

                m_TestItemFormPluginList.Add(item);
                LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " support the test item: Random Seek Test");
            }
            else
            {
                LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: Random Seek Test");
            }
            #endregion
            
            #region Read/Write
            // The read/write speed test needs a drive that is not a RAID component and has at
            // least one drive letter.
            if ((m_drivedetail.driveType != (HDDDriveType.RAID0Component_HDD)) && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_SSD)) && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_NVME_HDD)) && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_NVME_SSD)) && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_OPTANE_NVME_SSD)))
            {
                if (m_IsNoDriveLettor == false)
                {
                    m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, "Read/Write Speed Test", "FunctionTest", rwSetting));
                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " support the test item: Read/Write Speed Test");
                    
                }
                else
                {
                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: Read/Write Speed Test");
                }
            }
            else
            {
                LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: Read/Write Speed Test");
            }
            #endregion
            #region Life Expectancy Test
            if ((m_drivedetail.driveType != (HDDDriveType.RAID0Component_HDD)) && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_SSD)))
            {
                // Wear level is offered when the detail reports support and the drive is not a
                // RAID0 HDD or SSD component. The WearLevel helper supplies the default threshold
                // and decides whether the user may edit it.
                if (m_drivedetail.wearLevel.m_IsSupportWearLevel)
                {
                    WearLevel wearLevel = new WearLevel(m_drivedetail.m_ModelName, m_drivedetail.m_FirmwareVer, m_drivedetail.driveType, null);
                    m_WearLevelThresh = wearLevel.GetDefaultThreshold();
                    if (wearLevel.isEnableCustimizedThreshold())
                    {
                        strDescript = str_title_CustomizeSet08;
                        CustomizeSetting parameter01 = new CustomizeSetting(CustomizeSetting.Type.Input_Interge, strDescript, "");
                        parameter01.SetParameterValue(Convert.ToInt32(m_WearLevelThresh));

                        TestItemFromPlugin item = new TestItemFromPlugin(this, "Wear Level Test", "FunctionTest", false, parameter01);
                        m_TestItemFormPluginList.Add(item);
                    }
                    else
                    {
                        // A drive with a fixed threshold gets the item without a parameter, yet
                        // m_WearLevelThresh still holds the helper's default for the run.
                        TestItemFromPlugin item = new TestItemFromPlugin(this, "Wear Level Test", "FunctionTest", false, null);
                        m_TestItemFormPluginList.Add(item);
                    }

                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " support the test item: Wear Level Test");
                }
                else
                {
                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: Wear Level Test");
                }
            }
            else
            {
                LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: Wear Level Test");
            }
            #endregion

            #region SMART Life Expectancy Test
            // SMART wear level uses the same drive-type gate as the threshold test and also needs
            // both self-test support and SMART wear-level support.
            if ((m_drivedetail.driveType != (HDDDriveType.NVME_SSD))
                && (m_drivedetail.driveType != (HDDDriveType.OTHER))
                && (m_drivedetail.driveType != (HDDDriveType.NVME_HDD))
                && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_OPTANE_NVME_HDD))
                && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_NVME_HDD))
                && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_NVME_SSD))
                && (m_drivedetail.driveType != (HDDDriveType.RAID0Component_OPTANE_NVME_SSD))
                && (m_drivedetail.driveType != (HDDDriveType.EMMC)))
            {
                if (m_drivedetail.smart.m_IsSupportSMARTSelfTest)
                {
                    if (m_drivedetail.wearLevel.m_IsSupportSMARTWearLevel)
                    {
                        strDescript = str_title_CustomizeSet08;
                        CustomizeSetting parameter01 = new CustomizeSetting(CustomizeSetting.Type.Input_Interge, strDescript, "");
                        parameter01.SetParameterValue(Convert.ToInt32(m_SMARTWearLevelThresh));

                        TestItemFromPlugin item = new TestItemFromPlugin(this, "SMART Wear Level Test", "FunctionTest", false, parameter01);
                        m_TestItemFormPluginList.Add(item);
                        LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " support the test item: SMART Wear Level Test");
                    }
                    else
                    {
                        LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: SMART Wear Level Test");
                    }
                }
                else
                {
                    LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: SMART Wear Level Test");
                }
            }
            else
            {
                LogDebug.Log.i("Device Name: " + m_DeviceTypeForMulitDevice + " does not support the test item: SMART Wear Level Test");
            }
            #endregion

            #endregion
        }
        #region set raid component information function
        /// <summary>
        /// Finishes a RAID component built by the detail-only constructor. It sets the "(Raid -
        /// (n))" display name from m_SSDNumber and the device tag from i_count, then adds model and
        /// serial HW info.
        /// </summary>
        public void RaidComponentSetInfo(int i_count)
        {
            m_Name = m_ModelName + "(Raid - (" + m_SSDNumber + "))";
            GenerateDeviceTypeForMulitDevice(i_count);
            LogDebug.Log.i("HDDStorage: the DeviceTypeForMultiDevice value of raid component: " + m_DeviceTypeForMulitDevice);
            LogDebug.Log.i("HDDStorage: the Name value of raid component: " + m_Name);

            //HWinfo add device info
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.ModelName, "Model Name", m_ModelName, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.SerialNumber, "Serial Number", m_SerialNumber, m_Type));
        }
        #endregion
        #region Drive letter code
        /// <summary>
        /// Runs the WMI lookup only while no partition is known, so a later call from
        /// P_DiskPartExited changes something only if the list is still empty.
        /// </summary>
        private void GetPartitionLetter()
        {
            if (m_PartitionHDDList.Count == 0)
            {
                try
                {
                    GetPartitionLetterMethod2();
                }
                catch
                {
                    LogDebug.Log.d("[HardDisk] Can't get disk drive letter by second method");
                }
            }
        }
        /// <summary>
        /// Follows two WMI association classes: Win32_DiskDriveToDiskPartition ties this physical
        /// drive to its partitions, and Win32_LogicalDiskToPartition ties each partition to a
        /// lettered logical disk. Every letter found is added as an HDDPartition, and any failure
        /// ends the search without a message.
        /// </summary>
        private void GetPartitionLetterMethod2()
        {
            m_PartitionHDDList.Clear();
            string refDiskDriveDID = "";
            string refDiskPartitionDID = "";
            string refLogicalDiskLD = "";
            string DiskLetter = "";
            const string strDeviceID = "Win32_LogicalDisk.DeviceID=";

            try
            {
                ManagementObjectSearcher diskDriveSelect = new ManagementObjectSearcher("Select * From Win32_DiskDriveToDiskPartition");
                ManagementObjectCollection driveToPartitionCollection = diskDriveSelect.Get();
                if (driveToPartitionCollection != null)
                {
                    LogDebug.Log.d("[HardDisk] diskDriveSelect!=null");
                    foreach (ManagementObject driveToPartition in driveToPartitionCollection)
                    {
                        refDiskDriveDID = driveToPartition["Antecedent"].ToString();
                        // The Antecedent reference names the drive, for example ending in
                        // "PHYSICALDRIVE1", so the disk number picks out this drive's rows.
                        if (refDiskDriveDID.Contains("PHYSICALDRIVE" + m_DriveNumber))
                        {
                            refDiskPartitionDID = driveToPartition["Dependent"].ToString();

                            if (refDiskPartitionDID.Contains("Partition #"))
                            {
                                // A Dependent such as ...DeviceID="Disk #1, Partition #0" is cut
                                // from "Disk #" onward and stripped of quotes, giving "Disk #1,
                                // Partition #0"; that text is then searched for in the
                                // logical-disk links.
                                string str03 = "Disk #";
                                int ti = refDiskPartitionDID.IndexOf(str03);
                                if (ti > 0)
                                {
                                    refDiskPartitionDID = refDiskPartitionDID.Substring(ti);
                                    refDiskPartitionDID = refDiskPartitionDID.Replace("\"", "");

                                    LogDebug.Log.d("[HardDisk] RefDiskDriveDID=" + refDiskDriveDID);
                                    LogDebug.Log.d("[HardDisk] RefDiskPartitionDID=" + refDiskPartitionDID);
                                    try
                                    {
                                        ManagementObjectSearcher logicalDiskToPartitionDriveSelect =
                                                                    new ManagementObjectSearcher("Select * From Win32_LogicalDiskToPartition");
                                        ManagementObjectCollection logicalDiskToPartitionCollection = logicalDiskToPartitionDriveSelect.Get();
                                        if (logicalDiskToPartitionCollection != null)
                                        {
                                            LogDebug.Log.d("[HardDisk] logicalDiskToPartitionDriveSelect!=null");

                                            foreach (ManagementObject logicalDiskToPartition in logicalDiskToPartitionCollection)
                                            {
                                                // Each Antecedent names a partition; when it
                                                // matches, the row's Dependent names the logical
                                                // disk on that partition.
                                                refLogicalDiskLD = logicalDiskToPartition["Antecedent"].ToString();

                                                if (refLogicalDiskLD.Contains(refDiskPartitionDID))
                                                {
                                                    DiskLetter = logicalDiskToPartition["Dependent"].ToString();
                                                    // From ...Win32_LogicalDisk.DeviceID="C:", the text
                                                    // after the prefix with the quotes removed is the
                                                    // drive letter "C:".
                                                    if (DiskLetter.Contains(strDeviceID))
                                                    {
                                                        int ti1 = DiskLetter.IndexOf(strDeviceID);
                                                        if (ti1 > 0)
                                                        {
                                                            DiskLetter = DiskLetter.Substring(ti1 + strDeviceID.Length);
                                                            DiskLetter = DiskLetter.Replace("\"", "");
                                                            LogDebug.Log.d("[HardDisk] Found Drive Letter = " + DiskLetter);
                                                            m_PartitionHDDList.Add(new HDDPartition(DiskLetter));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else// WinPE may got null, so we use this for try again
                                        {
                                            LogDebug.Log.d("[HardDisk] logicalDiskToPartitionDriveSelect==null");
                                            ManagementObjectCollection logicalDiskToPartitionCollection2 = new ManagementObjectSearcher("Select * From Win32_LogicalDiskToPartition").Get();
                                            if (logicalDiskToPartitionCollection2 != null)
                                            {
                                                foreach (ManagementObject logicalDiskToPartition2 in logicalDiskToPartitionCollection2)
                                                {
                                                    refLogicalDiskLD = logicalDiskToPartition2["Antecedent"].ToString();
                                                    if (refLogicalDiskLD.Contains(refDiskPartitionDID))
                                                    {
                                                        DiskLetter = logicalDiskToPartition2["Dependent"].ToString();
                                                        if (DiskLetter.Contains(strDeviceID))
                                                        {
                                                            int ti2 = DiskLetter.IndexOf(strDeviceID);
                                                            if (ti2 > 0)
                                                            {
                                                                DiskLetter = DiskLetter.Substring(ti2 + strDeviceID.Length);
                                                                DiskLetter = DiskLetter.Replace("\"", "");
                                                                LogDebug.Log.d("[HardDisk] Found Drive Letter = " + DiskLetter);
                                                                m_PartitionHDDList.Add(new HDDPartition(DiskLetter));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        
                                    }
                                    catch (Exception ex2)
                                    {
                                        LogDebug.Log.e("Select * From Win32_LogicalDiskToPartitio failed:" + ex2.Message);
                                        // When the query fails, the same query is tried once more
                                        // before the search gives up.
                                        try
                                        {
                                            
                                            ManagementObjectCollection logicalDiskToPartitionCollection = new ManagementObjectSearcher("Select * From Win32_LogicalDiskToPartition").Get();
                                            
                                            foreach (ManagementObject logicalDiskToPartition in logicalDiskToPartitionCollection)
                                            {
                                                refLogicalDiskLD = logicalDiskToPartition["Antecedent"].ToString();
                                                if (refLogicalDiskLD.Contains(refDiskPartitionDID))
                                                {
                                                    DiskLetter = logicalDiskToPartition["Dependent"].ToString();
                                                    if (DiskLetter.Contains(strDeviceID))
                                                    {
                                                        int ti1 = DiskLetter.IndexOf(strDeviceID);
                                                        if (ti1 > 0)
                                                        {
                                                            DiskLetter = DiskLetter.Substring(ti1 + strDeviceID.Length);
                                                            DiskLetter = DiskLetter.Replace("\"", "");
                                                            LogDebug.Log.d("[HardDisk] Found Drive Letter = " + DiskLetter);
                                                            m_PartitionHDDList.Add(new HDDPartition(DiskLetter));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogDebug.Log.e("Select * From Win32_LogicalDiskToPartitio failed:" + ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs only while m_PartitionSizeList is empty. It collects the byte size of each
        /// Win32_DiskPartition whose DiskIndex equals m_DriveNumber, appends a fixed 134217728
        /// entry, then sums everything starting from -1 and converts to GB with two decimals.
        /// Partitions of 104857600 and 536870912000 bytes give a total of 537109987327, stored as
        /// 500.22.
        /// </summary>
        private void GetPartitionSizeInfo()
        {
            try
            {
                if (m_PartitionSizeList.Count == 0)
                {
                    m_PartitionSizeList.Clear();
                    ManagementObjectSearcher testmac = new ManagementObjectSearcher("Select * from Win32_DiskPartition");
                    if (testmac != null)
                    {
                        long l_DiskSize;
                        foreach (ManagementObject mgo in testmac.Get())
                        {
                            if (mgo.GetPropertyValue("DiskIndex") != null)
                            {
                                if (mgo.GetPropertyValue("DiskIndex").ToString() == m_DriveNumber)
                                {
                                    l_DiskSize = Convert.ToInt64(mgo.GetPropertyValue("Size").ToString());
                                    m_PartitionSizeList.Add(l_DiskSize);
                                }
                            }
                        }
                    }
                    
                    long systemPartitionSize = 134217728;
                    m_PartitionSizeList.Add(systemPartitionSize);
                    long totalpartitionsize = -1;
                    foreach (long mPartitionsize in m_PartitionSizeList)
                    {
                        totalpartitionsize = totalpartitionsize + mPartitionsize;
                    }

                    m_TotalPartitionSize = Math.Round(Convert.ToDecimal(totalpartitionsize) / Convert.ToDecimal(1073741824), 2);//convert to GB,then use round 
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("HDD storage GetPartitionSizeInfo() failed : " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns the vendor for a model name from an XML table, or the hardware-ID text when the
        /// model is null, the file is missing or no entry matches. Each child of /Harddisk/name
        /// carries Description and Vender attributes, and the first Description that is a prefix of
        /// the lower-cased model wins. Descriptions must therefore be lower case: "abc" matches the
        /// model "ABC123".
        /// </summary>
        private string GetManufacturerFromModelName(string str_ModelName, string str_HWID)
        {
            if (str_ModelName == null)
                return str_HWID;
            string filePath = @"C:\ProgramData\Alririo\CareCenter\GetManufacturerFromDiskName.xml";
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // A null XmlResolver stops the loader from fetching external resources that the file
            // refers to.
            xmlDoc.XmlResolver = null;
            if (System.IO.File.Exists(filePath))
            {
                using (System.IO.Stream stream = System.IO.File.OpenRead(filePath))
                {
                    LogDebug.Log.i("readonly GetManufacturerFromDiskName.xml");
                    xmlDoc.Load(stream);
                }
                System.Xml.XmlNodeList nodeList = xmlDoc.SelectSingleNode("/Harddisk/name").ChildNodes;
                bool ExitedInXML = false;
                foreach (System.Xml.XmlNode node in nodeList)
                {
                    System.Xml.XmlElement xe = (System.Xml.XmlElement)node;
                    string strDesc = xe.GetAttribute("Description");
                    string strVender = xe.GetAttribute("Vender");
                    if (str_ModelName.ToLower().StartsWith(strDesc))
                    {
                        LogDebug.Log.i("[GetManufacturerFromDiskName]ModelName: " + str_ModelName + " Vender:" + strVender);
                        ExitedInXML = true;
                        return strVender;
                    }
                }
                if (ExitedInXML == false)
                {
                    LogDebug.Log.i("[GetManufacturerFromDiskName]ModelName: " + str_HWID);
                    return str_HWID;
                }
            }
            else
            {
                return str_HWID;
            }
            LogDebug.Log.i("[GetManufacturerFromDiskName]ModelName: " + str_HWID);
            return str_HWID;
        }
        #region DST function

        /// <summary>
        /// Fraction of the run not yet done: a previous progress of 40 gives 60, then 0.6; a
        /// previous progress of 0 gives 1.0.
        /// </summary>
        private void ComputeRetryProgressRate(int previousProgress, ref float rate)
        {
            rate = 100 - previousProgress;
            rate = rate / 100;
        }

        /// <summary>
        /// Blocks the calling thread one second at a time for m_iRetryWaitTime_SMARTSelfTest
        /// seconds, checking m_IsCancelDST after each second. Returns false as soon as a cancel is
        /// seen, and true after the full wait.
        /// </summary>
        private bool WaitBeforeRetrySMARTSelfTest()
        {
            for (int i = 0; i < m_iRetryWaitTime_SMARTSelfTest; i++)
            {
                try
                {
                    LogDebug.Log.i("[HDDStorage] WaitBeforeRetrySMARTSelfTest(): have waited " + (i + 1) + "seconds.");
                    Thread.Sleep(1000);
                }
                catch (Exception ex) //unknown exception, we have no idea how to handle it. we just print the exception to log file.
                {
                    LogDebug.Log.i("[HDDStorage] WaitBeforeRetrySMARTSelfTest(): Exception => " + ex.ToString());
                    LogDebug.Log.i("[HDDStorage] WaitBeforeRetrySMARTSelfTest(): Some error occurs on waiting before next retry");
                }

                if (m_IsCancelDST) // user cancel the run by ui
                {
                    LogDebug.Log.i("[HDDStorage] WaitBeforeRetrySMARTSelfTest(): user cancel the smart self-test.");
                    return false;
                }
            }
            LogDebug.Log.i("[HDDStorage] WaitBeforeRetrySMARTSelfTest(): now finish wait, lets do retry.");
            return true;
        }

        /// <summary>
        /// Removes the poll timer first so that no poll runs during the wait. After the wait it
        /// prepares retry state and relaunches, which creates a new timer. A cancel during the wait
        /// sends Cancelled and closes the process.
        /// </summary>
        private void RetrySMARTSelfTest()
        {
            DeleteTimerOfQuerySMARTSelfTest();
            if (WaitBeforeRetrySMARTSelfTest())
            {
                LogDebug.Log.i("[HDDStorage] RetrySMARTSelfTest(): Now prepare the variables for retry the smart self-test");
                PrepareSMARTSelfTest(true);

                LogDebug.Log.i("[HDDStorage] RetrySMARTSelfTest(): Now launch the retry");
                LaunchSMARTSelfTest();
            }
            else
            {
                Etime.m_EndTime = DateTime.Now;
                LogDebug.Log.i("[HDDStorage] RetrySMARTSelfTest(): Cancelled by user before start to retry.");
                string str = ADUtils.CANCELLED_BY_USER;
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, str, TestProgressEventArgs.TestStatus.Cancelled, Etime, true));
                CloseQkDSTProcess(TimeoutState.Stop);
            }
        }

        /// <summary>
        /// Stops, unhooks and nulls the poll timer; the later null checks in CheckDSTResult and
        /// CloseQkDSTProcess depend on this.
        /// </summary>
        private void DeleteTimerOfQuerySMARTSelfTest()
        {
            if (m_DSTTimer != null)
            {
                m_DSTTimer.Stop();
                m_DSTTimer.Enabled = false;
                if (m_ElapsedEvent != null)
                {
                    m_DSTTimer.Elapsed -= m_ElapsedEvent;
                }
                m_DSTTimer = null;
            }
        }

        /// <summary>
        /// With bRetry true, keeps the timeout budget, increments the retry count and rebases
        /// progress on m_PreviousProgress. With false, starts a new run: expected minutes by test
        /// type (short by default), timeout = factor × expected, state Running, counters and
        /// progress reset. For example, an expected 2 minutes with factor 6 gives a 12-minute
        /// timeout.
        /// </summary>
        private void PrepareSMARTSelfTest(bool bRetry)
        {
            if (bRetry)
            {
                LogDebug.Log.i("[HDDStorage] PrepareSMARTSelfTest(): retry mode");
                if (m_bFlagSelfTestTimeoutState == TimeoutState.Running)
                {
                    LogDebug.Log.i("[HDDStorage] PrepareSMARTSelfTest(): reset the start timestamp for checking timeout. ");
                    m_startSMARTSelfTestTime = DateTime.Now;
                }
                m_iRetryCount_SMARTSelfTest++;
                // The retry starts from the last reported percent, so the overall progress bar
                // never moves backward.
                m_fSelfTest_PreRunProgress = m_PreviousProgress;
                ComputeRetryProgressRate(m_PreviousProgress, ref m_dSelfTest_ProgressRate);
                LogDebug.Log.i("[HDDStorage] PrepareSMARTSelfTest(): retry count: " + m_iRetryCount_SMARTSelfTest + ", previous progress: " + m_fSelfTest_PreRunProgress + ", rate: " + m_dSelfTest_ProgressRate );

            }
            else
            {
                LogDebug.Log.i("[HDDStorage] PrepareSMARTSelfTest(): normal mode");
                LogDebug.Log.i("[HDDStorage] PrepareSMARTSelfTest(): get the start timestamp for checking timeout. ");
                m_startSMARTSelfTestTime = DateTime.Now;
                int expectedTime = m_drivedetail.smartTime.m_iTimeShort;
                switch (m_DSTType)
                {
                    case (m_DSTType_Short):
                        expectedTime = m_drivedetail.smartTime.m_iTimeShort;
                        break;
                    case (m_DSTType_Long):
                        expectedTime = m_drivedetail.smartTime.m_iTimeLong;
                        break;
                    case (m_DSTType_Conveyance):
                        expectedTime = m_drivedetail.smartTime.m_iTimeConveyance;
                        break;
                }
                m_bFlagSelfTestTimeoutState = TimeoutState.Running;
                m_dSMARTSelfTestTimeout = (double)m_SMARTSelfTestTimeoutFactor * (double)expectedTime;
                LogDebug.Log.i("[HDDStorage] PrepareSMARTSelfTest (): The expected test time is " + expectedTime);
                LogDebug.Log.i("[HDDStorage] PrepareSMARTSelfTest (): The expected timeout is " + m_dSMARTSelfTestTimeout);
                m_iRetryCount_SMARTSelfTest = 0;
                m_PreviousProgress = 0;
                m_fSelfTest_PreRunProgress = m_PreviousProgress;
                ComputeRetryProgressRate(m_PreviousProgress, ref m_dSelfTest_ProgressRate);
                LogDebug.Log.i("[HDDStorage] PrepareSMARTSelfTest(): retry count: " + m_iRetryCount_SMARTSelfTest + ", previous progress: " + m_fSelfTest_PreRunProgress + ", rate: " + m_dSelfTest_ProgressRate);
            }
        }

        /// <summary>
        /// Sends the -t command for m_DSTType, then replaces the poll timer with a new 10-second
        /// timer that calls CheckDSTResult.
        /// </summary>
        private void LaunchSMARTSelfTest()
        {
            string CommandLine = string.Empty;
            LogDebug.Log.i("[HDDStorage] LaunchSMARTSelfTest(): launch test");
            if (m_DSTType == m_DSTType_Short)
            {
                CommandLine = GenerateSelfTestCommand(" -t short");
            }
            if (m_DSTType == m_DSTType_Long)
            {
                CommandLine = GenerateSelfTestCommand(" -t long");
            }
            if (m_DSTType == m_DSTType_Conveyance)
            {
                CommandLine = GenerateSelfTestCommand(" -t conveyance");
            }
            LogDebug.Log.i("[HDDStorage] LaunchSMARTSelfTest(): HDD DST first -t args = " + CommandLine);
            StartSmartCtlTimeoutMonitor();
            // The watchdog is armed before writing, so it also times the reply to this -t command.
            m_DSTLogProcess.StandardInput.WriteLine(CommandLine);
            m_DSTLogProcess.StandardInput.Flush();
            LogDebug.Log.i("[HDDStorage] LaunchSMARTSelfTest(): reset timer");
            m_DSTTimer = new System.Timers.Timer();
            // A System.Timers.Timer with no synchronizing object raises Elapsed on a thread-pool
            // thread, so CheckDSTResult runs off the UI thread.
            m_ElapsedEvent = new ElapsedEventHandler(CheckDSTResult);
            m_DSTTimer.Interval = 10000;
            m_DSTTimer.Elapsed += m_ElapsedEvent;
            m_DSTTimer.Enabled = true;
            m_DSTTimer.Start();
        }

        /// <summary>
        /// Called on the output-reading thread for every line cmd.exe prints. Each smartctl reply
        /// is recognised by a fixed phrase and moves the self-test on: enable reply, abort
        /// confirmation, expected minutes, self-test log entry, execution status. Most replies stop
        /// the watchdog. When the stream ends, e.Data is null; the resulting exception is caught
        /// and logged.
        /// </summary>
        private void P_QKDSTOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            string str = string.Empty;
            try
            {
                if (e.Data.Contains("Identity failed: Input/output error"))
                {
                    mi_state_DiskIdentityFail++;
                }
                // The first reply to "-s on" reports SMART enabled, which starts the real test.
                // An identity failure line also enters this branch, so one failure still goes
                // on to try a launch.
                if (e.Data.Contains("SMART Enabled") || e.Data.Contains("Identity failed: Input/output error"))
                {
                    // A second identity-failure line ends the run with a single Warning and closes
                    // the process.
                    if (mi_state_DiskIdentityFail > 1)
                    {
                        if (!m_DSTHasSendFinalEvent)
                        {
                            CloseQkDSTProcess();
                            m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, m_Log_DevName + "Cannot launch the Smart Self-Test", TestProgressEventArgs.TestStatus.Warning, true));
                            m_DSTHasSendFinalEvent = true;
                        }
                        return;
                    }

                    // Aborts any test already running with -X before launching; the -X line and
                    // the later -t line pass through the same standard input in that order. The
                    // watchdog is restarted to time the new command, the old poll timer is
                    // removed, and a normal (non-retry) prepare runs.
                    m_PreviousProgress = 0;
                    
                    string CommandLine = string.Empty;
                    CommandLine = GenerateSelfTestCommand(" -X");
                    LogDebug.Log.i("HDD DST first -x args = " + CommandLine);
                    StopSmartCtlTimeoutMonitor();
                    StartSmartCtlTimeoutMonitor();
                    m_DSTLogProcess.StandardInput.WriteLine(CommandLine);
                    m_DSTLogProcess.StandardInput.Flush();
                    DeleteTimerOfQuerySMARTSelfTest();
                    PrepareSMARTSelfTest(false);
                    LaunchSMARTSelfTest();
                }
                // An abort confirmation becomes Cancelled when the user cancelled, or a timeout
                // outcome when CheckDSTTimeout sent the abort; any other abort confirmation sends
                // nothing here.
                if (e.Data.Contains("Self-testing aborted!"))
                {
                    StopSmartCtlTimeoutMonitor();
                    if (m_IsCancelDST)
                    {
                        Etime.m_EndTime = DateTime.Now;
                        str = ADUtils.CANCELLED_BY_USER;
                        m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, str, TestProgressEventArgs.TestStatus.Cancelled, Etime, true));
                        CloseQkDSTProcess(TimeoutState.Stop);
                    }
                    else if (m_bFlagSelfTestTimeoutState == TimeoutState.CancelTimeout) //handle by timeout
                    {
                        str = str_viewlog_common_01;
                        // In ACC mode a timeout is reported as Cancelled without an end time;
                        // otherwise it is Failed, with the device prefix.
                        if(m_IsACCMode)
                        {
                            m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, string.Empty, str, TestProgressEventArgs.TestStatus.Cancelled, true));
                        }
                        else
                        {
                            Etime.m_EndTime = DateTime.Now;
                            m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, string.Empty, m_Log_DevName + str, TestProgressEventArgs.TestStatus.Failed, Etime, true));
                        }
                        CloseQkDSTProcess(TimeoutState.Stop);
                    }
                }
                // For "Please wait 2 minutes for test to complete.", the word before "minutes" is
                // 2, so m_ExpectedTime becomes 2 and the clock for time-based progress starts now.
                if (e.Data.Contains("minutes for test to complete"))
                {
                    StopSmartCtlTimeoutMonitor();
                    string[] split = e.Data.Split(new Char[] { ' ' });
                    for (int i = 0; i < split.Length; i++)
                    {
                        if (split[i] == "minutes")
                        {
                            m_ExpectedTime = Convert.ToInt32(split[i - 1]);
                            m_DSTStartTime = DateTime.Now;
                        }

                    }
                    LogDebug.Log.i("DST will run " + m_ExpectedTime.ToString() + " minutes");
                }

                // Lines containing "# 1" are read as the newest self-test log entry, and their
                // status text decides the result.
                if (e.Data.Contains("# 1"))
                {
                    StopSmartCtlTimeoutMonitor();
                    if (e.Data.Contains("Completed without error"))
                    {
                        Etime.m_EndTime = DateTime.Now;
                        CloseQkDSTProcess(TimeoutState.Stop);
                        LogDebug.Log.i("HDD DST complete without error !");
                        m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, string.Empty, string.Empty, TestProgressEventArgs.TestStatus.Pass, Etime, true));
                    }
                    else if (e.Data.Contains("Aborted by host"))
                    {
                        // Estimates progress from elapsed time: 3 minutes into a 10-minute test
                        // gives 180 / 600 × 100 = 30. Past the expected time it reports 99.
                        DateTime _present = DateTime.Now;
                        if (_present.CompareTo(m_DSTStartTime) > 0)
                        {
                            TimeSpan elapsed = _present - m_DSTStartTime;
                            int _progress = 0;
                            if (elapsed.TotalMinutes > m_ExpectedTime)
                            {
                                _progress = 99;
                            }
                            else
                            {
                                _progress = (int)((elapsed.TotalSeconds / (m_ExpectedTime * 60)) * 100);
                            }
                            LogDebug.Log.i("HDD DST progress by time : " + _progress + "%");
                            m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", _progress, string.Empty, string.Empty, TestProgressEventArgs.TestStatus.Testing, true));
                        }
                    }

                    else if (e.Data.Contains("Self-test routine in progress"))
                    {
                        // The WMI failure-predict data is only logged here; the progress that is
                        // reported comes from the line itself.
                        ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("Select * from Win32_DiskDrive");
                        moSearcher.Scope = new ManagementScope(@"\root\wmi");
                        moSearcher.Query = new ObjectQuery("Select * from MSStorageDriver_FailurePredictData");
                        if (moSearcher != null)
                        {
                            foreach (ManagementObject mo in moSearcher.Get())
                            {
                                byte[] buffer = (byte[])mo.Properties["VendorSpecific"].Value;
                                LogDebug.Log.i("HDD DST get progress by SMARTInfo = " + (int)buffer[363]);
                            }
                        }
                        // The three characters before the last "%" hold the percent remaining, for
                        // example " 70" in "... in progress 70% ...". int.Parse accepts the
                        // leading space, and progress is 100 − 70 = 30.
                        int index = e.Data.LastIndexOf("%") - 3;
                        int percent = 100 - int.Parse(e.Data.Substring(index, 3));
                        LogDebug.Log.i("HDD DST get progress by tool = " + percent);
                        m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", percent, string.Empty, string.Empty, TestProgressEventArgs.TestStatus.Testing, true));
                    }
                    else
                    {
                        // Any other log status is a failure, and its status phrase selects the
                        // explanation text.
                        if (e.Data.Contains("Interrupted (host reset)"))
                        {
                            str = "Interrupted (host reset) : The self-test routine interrupted by the host with a hard or soft reset";
                        }
                        else if (e.Data.Contains("Fatal or unknown error"))
                        {
                            str = "Fatal or unknown error : The device was unable to complete the self-test routine due to a fatal error or unknown test error ";
                        }
                        else if (e.Data.Contains("Completed: unknown failure"))
                        {
                            str = "Completed: unknown failure : The self-test routine completed with unknown element failure ";
                        }
                        else if (e.Data.Contains("Completed: electrical failure"))
                        {
                            str = "Completed: electrical failure : The self-test routine completed with electrical element failure ";
                        }
                        else if (e.Data.Contains("Completed: servo/seek failure"))
                        {
                            str = "Completed: servo/seek failure : The self-test routine completed with servo element failure";
                        }
                        else if (e.Data.Contains("Completed: read failure"))
                        {
                            str = "Completed: read failure : The self-test routine completed with read element failure ";
                        }
                        // The text after the last "%" is split on spaces. The non-empty token at
                        // the final index is kept as RemainingPercent and the last other non-empty
                        // token as FailedBlockAdrress, and both are appended to the message.
                        int index2 = e.Data.LastIndexOf("%");
                        string DataStr = e.Data.Substring(index2 + 1, e.Data.Length - (index2 + 1));
                        string[] DataList = DataStr.Split(new Char[] { ' ' });
                        string FailedBlockAdrress = string.Empty;
                        string RemainingPercent = string.Empty;
                        for (int i = 0; i < DataList.Length; i++)
                        {
                            if (DataList[i] != "")
                            {
                                if (i != DataList.Length - 1)
                                {
                                    FailedBlockAdrress = DataList[i];
                                }
                                else
                                {
                                    RemainingPercent = DataList[i];
                                }
                            }
                        }
                        str = str + "\nLBA of first error is " + RemainingPercent + " and the Life Time of hours is " + FailedBlockAdrress;
                        // The process is closed before the Failed event, so no further output or
                        // poll follows it.
                        CloseQkDSTProcess(TimeoutState.Stop);
                        Etime.m_EndTime = DateTime.Now;


                        m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, m_Log_DevName + str, TestProgressEventArgs.TestStatus.Failed, Etime, true));
                    }
                }
                else if (e.Data.Contains("SMART Self-test Log not supported"))
                {
                    // This branch closes the process without sending a final event.
                    str = "SMART Self-test Log not supported \n";
                    str += "The self-test has been run, but the disk can't get self-test log, so can't get the result of self-test.\n";
                    CloseQkDSTProcess(TimeoutState.Stop);
                }
                else if (e.Data.Contains("Self-test execution status:"))
                {
                    // Reply to smartctl -c: the bracketed status code is parsed and then handled
                    // exactly like an ATA poll result.
                    StopSmartCtlTimeoutMonitor();
                    int progress = 0;
                    int status = 0;
                    ParseSelfTestStatus(e.Data, ref progress , ref status);
                    SendDSTProgressEvent(progress, status);
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.i("[HDDStorage]P_QKDSTOutputDataReceived(): Exception => " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads the number between the first "(" and ")". The high nibble is the execution status,
        /// and the low nibble times 10 is the percent remaining. " 249" is 0xF9, giving status 15
        /// and progress 100 − 9 × 10 = 10; 0 gives status 0 and progress 100. If either bracket is
        /// missing, the ref values keep what the caller passed in.
        /// </summary>
        public void ParseSelfTestStatus(string _msg, ref int _progress, ref int _status)
        {
            if (_msg == null) return;
            int i = -1;
            int k = -1;

            i = _msg.IndexOf("(");
            k = _msg.IndexOf(")");

            if (i > 0 && k > 0 && i != k)
            {
                string strStatus = _msg.Substring(i + 1, k - i - 1);
                int status = Convert.ToInt32(strStatus);
                int mod = status & 0x0F;
                _progress = 100 - (mod * m_RetryLimit_QueryProgress_SMARTSelfTest);
                _status = (status >> 4) & 0x0F;
            }
        }

        /// <summary>
        /// Turns one status/progress pair into events. -1 means the ATA query failed, and only the
        /// Win32 error text is logged. 0 passes. 1 (aborted) and 2 (interrupted) retry while the
        /// limit allows and fail otherwise. 3 to 8 fail with the matching explanation, 15 reports
        /// running progress, and any other code sends nothing.
        /// </summary>
        public void SendDSTProgressEvent(int _progress, int _status, int errorcode = 0)
        {
            string str = string.Empty;
            LogDebug.Log.i("HDStorage SendDSTProgressEvent("+ m_DeviceTypeForMulitDevice + "): Current progress of self test: " + _progress + ", the status code is : " + _status + ", and the system error code is " + errorcode);

            if (_status == -1)
            {
                str = new Win32Exception(errorcode).Message;
                LogDebug.Log.i("HDStorage SendDSTProgressEvent(" + m_DeviceTypeForMulitDevice + "): the system error message: " + str);
                return;
            }

            if (_status == 0)
            {
                Etime.m_EndTime = DateTime.Now;
                str = string.Empty;
                CloseQkDSTProcess(TimeoutState.Stop);
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, string.Empty, str, TestProgressEventArgs.TestStatus.Pass, Etime, true));
            }
            else if (_status == 1)//Aborted
            {
                // Etime.m_EndTime is stamped even when a retry follows; the retry's own final path
                // stamps it again.
                Etime.m_EndTime = DateTime.Now;
                LogDebug.Log.i("[HDDStorage] SendDSTProgressEvent(): the status is Aborted: The self-test routine was aborted by the host, please try again later.");
                if (m_iRetryLimit_SMARTSelfTest > 0 && m_iRetryCount_SMARTSelfTest < m_iRetryLimit_SMARTSelfTest)
                {
                    LogDebug.Log.i("[HDDStorage] SendDSTProgressEvent(): retry count " + m_iRetryCount_SMARTSelfTest);
                    RetrySMARTSelfTest();
                }
                else
                {
                    LogDebug.Log.i("[HDDStorage] SendDSTProgressEvent(): retry limit: " + m_iRetryLimit_SMARTSelfTest + ", retry count: " + m_iRetryCount_SMARTSelfTest);
                    LogDebug.Log.i("[HDDStorage] SendDSTProgressEvent(): no retry will be launched, just send the fail progress event");
                    str = "Aborted: The self-test routine was aborted by the host, please try again later. ";
                    CloseQkDSTProcess(TimeoutState.Stop);
                    m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, m_Log_DevName + str, TestProgressEventArgs.TestStatus.Failed, Etime, true));
                    
                }
            }
            else if (_status == 2)//Interrupted
            {
                Etime.m_EndTime = DateTime.Now;
                LogDebug.Log.i("[HDDStorage] SendDSTProgressEvent(): the status is Interrupted (host reset) : The self-test routine was interrupted by the host with a hardware or software reset, please try again later.");
                if (m_iRetryLimit_SMARTSelfTest > 0 && m_iRetryCount_SMARTSelfTest < m_iRetryLimit_SMARTSelfTest)
                {
                    LogDebug.Log.i("[HDDStorage] SendDSTProgressEvent(): retry count " + m_iRetryCount_SMARTSelfTest);
                    RetrySMARTSelfTest();
                }
                else
                {
                    LogDebug.Log.i("[HDDStorage] SendDSTProgressEvent(): retry limit: " + m_iRetryLimit_SMARTSelfTest + ", retry count: " + m_iRetryCount_SMARTSelfTest);
                    LogDebug.Log.i("[HDDStorage] SendDSTProgressEvent(): no retry will be launched, just send the fail progress event");
                    str = "Interrupted (host reset) : The self-test routine was interrupted by the host with a hardware or software reset, please try again later. ";
                    CloseQkDSTProcess(TimeoutState.Stop);
                    m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, m_Log_DevName + str, TestProgressEventArgs.TestStatus.Failed, Etime, true));
                    
                }
            }
            else if (_status == 3)//Fatal or unknown
            {
                Etime.m_EndTime = DateTime.Now;
                str = "Fatal or unknown error : The device was unable to complete the self-test routine due to a fatal error or unknown test error. ";
                CloseQkDSTProcess(TimeoutState.Stop);
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, m_Log_DevName + str, TestProgressEventArgs.TestStatus.Failed, Etime, true));
            }
            else if (_status == 4)
            {
                Etime.m_EndTime = DateTime.Now;
                str = "Completed: unknown failure : The self-test routine completed with unknown element failure. ";
                CloseQkDSTProcess(TimeoutState.Stop);
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, m_Log_DevName + str, TestProgressEventArgs.TestStatus.Failed, Etime, true));
            }
            else if (_status == 5)
            {
                Etime.m_EndTime = DateTime.Now;
                str = "Completed: electrical failure : The self-test routine completed with electrical element failure. ";
                CloseQkDSTProcess(TimeoutState.Stop);
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, m_Log_DevName + str, TestProgressEventArgs.TestStatus.Failed, Etime, true));
            }
            else if (_status == 6)
            {
                Etime.m_EndTime = DateTime.Now;
                str = "Completed: servo/seek failure : The self-test routine completed with servo element failure. ";
                CloseQkDSTProcess(TimeoutState.Stop);
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, m_Log_DevName + str, TestProgressEventArgs.TestStatus.Failed, Etime, true));
            }
            else if (_status == 7)
            {
                Etime.m_EndTime = DateTime.Now;
                str = "Completed: read failure : The self-test routine completed with read element failure. ";
                CloseQkDSTProcess(TimeoutState.Stop);
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, m_Log_DevName + str, TestProgressEventArgs.TestStatus.Failed, Etime, true));
            }
            else if (_status == 8)
            {
                Etime.m_EndTime = DateTime.Now;
                str = "Completed: test failure : The self-test completed having a test element that failed and the device is suspected of having handling damage. ";
                CloseQkDSTProcess(TimeoutState.Stop);
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, m_Log_DevName + str, TestProgressEventArgs.TestStatus.Failed, Etime, true));
            }
            else if (_status == 15)//Running
            {
                // Progress is rebased for retries and only moves forward: after a retry from 40
                // (rate 0.6), a raw 50 becomes 50 × 0.6 + 40 = 70, which is reported only if it is
                // above the last reported value.
                float preProgress = m_PreviousProgress;
                float progress = (_progress * m_dSelfTest_ProgressRate) + m_fSelfTest_PreRunProgress;
                if (progress > preProgress)
                {
                    LogDebug.Log.i("[HDDStorage] SendDSTProgressEvent(): update progress from " + m_PreviousProgress + " to " + progress);
                    m_PreviousProgress = (int)progress;
                    m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", m_PreviousProgress, string.Empty, string.Empty, TestProgressEventArgs.TestStatus.Testing, true));
                }
            }
        }

        /// <summary>
        /// True only when the process object exists and the OS still finds a process with its Id.
        /// Any exception, such as one for an exited or closed process, counts as not running.
        /// </summary>
        public bool IsDSTProcessRunning()
        {
            // let get if the process is running
            try
            {
                if (m_DSTLogProcess == null)
                {
                    LogDebug.Log.i("HDDStorage : DST Process is not running (process is null)");
                    return false;
                }

                Process.GetProcessById(m_DSTLogProcess.Id);
                LogDebug.Log.i("HDDStorage : DST Process is running, process id = " + m_DSTLogProcess.Id);
            }
            catch (Exception e)
            {
                LogDebug.Log.i("HDDStorage : DST Process is not running, " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing when no self-test process is running. Otherwise it sets the cancel flag. An
        /// unplugged drive is reported Cancelled and closed at once; a present drive gets -X, and
        /// the Cancelled event follows when smartctl confirms the abort.
        /// </summary>
        public void CancelDST()
        {
            if (IsDSTProcessRunning() == false)
            {
                return;
            }

            m_IsCancelDST = true;
            string DSTcmdStr = string.Empty;
            if (IsDriveUnplug())
            {
                LogDebug.Log.i("[HDDStorage]CancelDST(): " + m_DeviceTypeForMulitDevice + ": The drive is unpluged, so we just cancel the test and release the process directly");
                try
                {
                    Etime.m_EndTime = DateTime.Now;
                    string str = ADUtils.CANCELLED_BY_USER;
                    m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, str, TestProgressEventArgs.TestStatus.Cancelled, Etime, true));
                    CloseQkDSTProcess(TimeoutState.Stop);
                }
                catch (Exception e)
                {
                    LogDebug.Log.i("[HDDStorage]CancelDST(): " + m_DeviceTypeForMulitDevice + ": Cannot Cancel SMART Self-Test, Exception => " + e.ToString());
                }
            }
            else
            {
                LogDebug.Log.i("[HDDStorage]CancelDST(): " + m_DeviceTypeForMulitDevice + ": normal cancel, so call smartmontool.");
                DSTcmdStr = GenerateSelfTestCommand(" -X");
                try
                {
                    if (m_DSTLogProcess.HasExited == false)
                    {
                        StartSmartCtlTimeoutMonitor();
                        m_DSTLogProcess.StandardInput.WriteLine(DSTcmdStr);
                        m_DSTLogProcess.StandardInput.Flush();
                    }
                }
                catch (Exception e)
                {
                    LogDebug.Log.i("[HDDStorage]CancelDST(): " + m_DeviceTypeForMulitDevice + ": Cannot Cancel SMART Self-Test, Exception => " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Sets the state first, so CheckDSTResult stops re-arming its timer, then closes the poll
        /// timer and kills cmd.exe if it is still alive. Exceptions, including those for a process
        /// that was already closed, are only logged.
        /// </summary>
        private void CloseQkDSTProcess(TimeoutState state = TimeoutState.Stop)
        {
            m_bFlagSelfTestTimeoutState = state;
            if (m_DSTTimer != null)
            {
                m_DSTTimer.Stop();
                m_DSTTimer.Elapsed -= m_ElapsedEvent;
                m_DSTTimer.Close();
            }
            try
            {
                if (m_DSTLogProcess.HasExited == false)
                {
                    m_DSTLogProcess.CancelOutputRead();
                    m_DSTLogProcess.Kill();
                    m_DSTLogProcess.Close();
                }
            }
            catch (Exception e)
            {
                LogDebug.Log.i("[HDDStorage]CloseQkDSTProcess(): Cannot close SMART Self-Test process, Exception => " + e.ToString());
            }
        }
        #region timer control function
        /// <summary>
        /// Arms the 5-second back-up check after a timeout abort; TimeoutCancelCheck disarms it on
        /// its first tick.
        /// </summary>
        private void OpenDSTTimeoutCancelTimer()
        {
            try
            {
                if (m_DSTTimeoutCancel != null)
                {
                    LogDebug.Log.i("[HDDStorage] OpenDSTTimeoutCancelTimer(): set and enable the timer");
                    m_SMARTSelfTestTimeoutStopEvent = new ElapsedEventHandler(TimeoutCancelCheck);
                    m_DSTTimeoutCancel.Interval = 5000;
                    m_DSTTimeoutCancel.Elapsed += m_SMARTSelfTestTimeoutStopEvent;
                    m_DSTTimeoutCancel.Enabled = true;
                }
                else
                {
                    LogDebug.Log.i("[HDDStorage] OpenDSTTimeoutCancelTimer(): the timer object is null and cannot be set.");
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[HDDStorage] OpenDSTTimeoutCancelTimer(): Exception => " + ex.ToString());
            }
        }

        private void CloseDSTTimeoutCancelTimer()
        {
            try
            {
                if (m_DSTTimeoutCancel != null)
                {
                    LogDebug.Log.i("[HDDStorage] CloseDSTTimeoutCancelTimer(): close and disable the timer");
                    m_DSTTimeoutCancel.Elapsed -= m_SMARTSelfTestTimeoutStopEvent;
                    m_DSTTimeoutCancel.Close();
                }
                else
                {
                    LogDebug.Log.i("[HDDStorage] CloseDSTTimeoutCancelTimer(): the timer object is null and cannot be closed.");
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[HDDStorage] CloseDSTTimeoutCancelTimer(): Exception => " + ex.ToString());
            }
        }

        /// <summary>
        /// If the abort reply has not closed the run yet (the state is still CancelTimeout), sends
        /// the timeout outcome itself, Cancelled in ACC mode and Failed otherwise, and closes the
        /// process. The timer is closed in every case, so this runs only once.
        /// </summary>
        private void TimeoutCancelCheck(object source, ElapsedEventArgs e)
        {
            if (m_bFlagSelfTestTimeoutState == TimeoutState.CancelTimeout)
            {
                string str;
                //Before send the progress event we have to decide what should be sent according to the ACC/Non-ACC mode.
                //So when the mode is ACC, the "cancelled by timeout" will be instead of "time out happened."
                str = str_viewlog_common_01;
                if (m_IsACCMode)
                {
                    LogDebug.Log.i("[HDDStorage] TimeoutCancelCheck(): ACC mode => sending progress.");
                    if (m_TestProgressEventHandler != null)
                    {
                        m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, string.Empty, str, TestProgressEventArgs.TestStatus.Cancelled, true));
                    }
                    else
                    {
                        LogDebug.Log.i("[HDDStorage] TimeoutCancelCheck(): cannot send the process due to the null event handler.");
                    }
                    
                }
                else
                {
                    Etime.m_EndTime = DateTime.Now;
                    LogDebug.Log.i("[HDDStorage] TimeoutCancelCheck(): Non-ACC mode => sending progress.");
                    if (m_TestProgressEventHandler != null)
                    {
                        m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, string.Empty, m_Log_DevName + str, TestProgressEventArgs.TestStatus.Failed, Etime, true));
                    }
                    else
                    {
                        LogDebug.Log.i("[HDDStorage] TimeoutCancelCheck(): cannot send the process due to the null event handler.");
                    }

                }
                LogDebug.Log.i("[HDDStorage] TimeoutCancelCheck(): Now close the DST process.");
                CloseQkDSTProcess(TimeoutState.Stop);
            }
            LogDebug.Log.i("[HDDStorage] TimeoutCancelCheck(): now close and disable the DST timer");
            CloseDSTTimeoutCancelTimer();
        }

        /// <summary>
        /// Called from CheckDSTResult only while the state is Running. Once elapsed minutes exceed
        /// m_dSMARTSelfTestTimeout, it either asks the user, which blocks this timer thread in a
        /// modal dialog, or aborts directly. Yes leaves the state at Timeout_ContinueRun, which
        /// this method never checks again; No, or no prompt, sends -X, sets CancelTimeout and arms
        /// the back-up timer.
        /// </summary>
        private void CheckDSTTimeout(object source, ElapsedEventArgs e)
        {
            DateTime present = DateTime.Now;
            TimeSpan elapsed = present - m_startSMARTSelfTestTime;
            bool _isTrue = false;
            if (elapsed.TotalMinutes > m_dSMARTSelfTestTimeout)//timeout occurs
            {
                if (m_DSTTimeoutPromo)
                {
                    Etime.m_IStartTime = DateTime.Now;
                    // the user decides whether to continue now.
                    m_bFlagSelfTestTimeoutState = TimeoutState.WaitFor_UserChoose;

                    // The dialog names the model and the self-test type. It is owned by a new
                    // top-most Form so that it appears above other windows.
                    string strTitle = "Continue testing?";
                    string strMsg = "Disk: " + m_ModelName + "\nThe current SMART SelfTest (" + m_DSTType + ") is taking longer than expected. Do you want to continue?";
                    
                    MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                    DialogResult result = MessageBox.Show(new Form() { TopMost = true }, strMsg, strTitle, buttons);
                    if (result == DialogResult.Yes)
                    {
                        m_bFlagSelfTestTimeoutState = TimeoutState.Timeout_ContinueRun;
                        _isTrue = false;
                    }
                    else
                    {
                        //start to cancel process path.
                        m_bFlagSelfTestTimeoutState = TimeoutState.Timeout;
                        _isTrue = true;
                    }
                }
                else
                {
                    _isTrue = true;
                }

                if (_isTrue)
                {
                    try
                    {
                        string command = GenerateSelfTestCommand(" -X");
                        LogDebug.Log.i("HDD DST first -x args = " + command);
                        StartSmartCtlTimeoutMonitor();
                        m_DSTLogProcess.StandardInput.WriteLine(command);
                        m_DSTLogProcess.StandardInput.Flush();
                        // The state changes to CancelTimeout only after -X has been written, which
                        // lets the output handler's abort branch tell a timeout abort from other
                        // aborts.
                        m_bFlagSelfTestTimeoutState = TimeoutState.CancelTimeout;
                        OpenDSTTimeoutCancelTimer();
                    }
                    catch (Exception)
                    {
                        LogDebug.Log.i("[HDDStorage] CheckDSTTimeout(): Cannot abort the SMART Self Test.");
                    }
                }
            }
        }

        /// <summary>
        /// Poll timer callback, every 10 seconds. The timer is stopped on entry so that a slow poll
        /// or an open dialog cannot overlap the next tick. It is restarted at the end only while
        /// the state still allows polling; any final result sets Stop through CloseQkDSTProcess,
        /// which leaves it stopped.
        /// </summary>
        private void CheckDSTResult(object source, ElapsedEventArgs e)
        {
            if (m_DSTTimer != null)
            {
                m_DSTTimer.Stop();
            }

            if (m_bFlagSelfTestTimeoutState == TimeoutState.Running)
            {
                CheckDSTTimeout(source, e);
            }
             // need exclude the state of wait for user choose
            if (!(m_bFlagSelfTestTimeoutState == TimeoutState.Running || m_bFlagSelfTestTimeoutState == TimeoutState.Timeout_ContinueRun))
            {
                // WaitFor_UserChoose, CancelTimeout, Timeout and Stop all return here and leave
                // the timer stopped.
                return;
            }

            // Drives whose ATA probe failed, RAID0 HDD and SSD components, and SCSI types are
            // polled through smartctl -c; the reply comes back as an execution-status line in the
            // output handler.
            if (!m_drivedetail.m_IsATACmdSuccessful
                || (m_drivedetail.driveType == HDDDriveType.RAID0Component_HDD)
                || (m_drivedetail.driveType == HDDDriveType.RAID0Component_SSD)
                || (m_drivedetail.driveType == HDDDriveType.HDDSCSI)
                || (m_drivedetail.driveType == HDDDriveType.SSDSCSI))
            {
                string DSTcmdStr = GenerateSelfTestCommand(" -c");
                StartSmartCtlTimeoutMonitor();
                m_DSTLogProcess.StandardInput.WriteLine(DSTcmdStr);
                m_DSTLogProcess.StandardInput.Flush();
            }
            else
            {
                // All other drives are queried directly by disk number. After 10 unchanged polls,
                // roughly 100 seconds, RetryQuerySMARTProgress is used for the rest of the run.
                ATACommand p_ata = new ATACommand();
                SMARTDSTSTATUS progressStatus = new SMARTDSTSTATUS();
                if (m_bFlagNewQueryMethod)
                {
                    LogDebug.Log.i("[HDDStorage] CheckDSTResult(): now apply the new code to query the progress");
                    progressStatus = p_ata.RetryQuerySMARTProgress(m_drivedetail.m_iDiskDriveNumber);
                }
                else
                {
                    LogDebug.Log.i("[HDDStorage] CheckDSTResult(): now apply the original code to query the progress");
                    progressStatus = p_ata.QuerySMARTProgress(m_drivedetail.m_iDiskDriveNumber);
                }
                
                LogDebug.Log.i("HDDStorage CheckDSTResult " +
                                           progressStatus.Self_Test_Execution_Status + " " +
                                           progressStatus.Percent_Self_Progress + " " +
                                           progressStatus.Error_Code);

                // A failed query (-1) reuses the previous progress, so it counts as an unchanged
                // poll.
                if (progressStatus.Self_Test_Execution_Status == -1)
                {
                    progressStatus.Percent_Self_Progress = m_Percent_Self_PrevProgress;
                }

                if (m_Percent_Self_PrevProgress == progressStatus.Percent_Self_Progress)
                {
                    // Each unchanged poll adds one; a forward move resets the count to 0.
                    m_RetryCount_QueryProgress_SMARTSelfTest ++;
                    LogDebug.Log.i("[HDDStorage] CheckDSTResult(): the progress does not changed for " + m_RetryCount_QueryProgress_SMARTSelfTest + " times.");
                    if (m_RetryCount_QueryProgress_SMARTSelfTest >= m_RetryLimit_QueryProgress_SMARTSelfTest)
                    {
                        m_bFlagNewQueryMethod = true;
                        LogDebug.Log.i("[HDDStorage] CheckDSTResult(): the old method retry count has reached the limit, apply new method from next time.");
                    }
                    else
                    {
                        LogDebug.Log.i("[HDDStorage] CheckDSTResult(): retry old method next time.");
                    }
                }
                else if (m_Percent_Self_PrevProgress > progressStatus.Percent_Self_Progress)
                {
                    // Backward progress is logged, but it is neither stored nor counted as
                    // unchanged.
                    LogDebug.Log.i("[HDDStorage] CheckDSTResult(): the progress has changed backward from "+ m_Percent_Self_PrevProgress + " to "+ progressStatus.Percent_Self_Progress + ". it seems to be restarted by lower level, toolkit does not update progress.");
                }
                else
                {
                    LogDebug.Log.i("[HDDStorage] CheckDSTResult(): the progress has changed from " + m_Percent_Self_PrevProgress + " to " + progressStatus.Percent_Self_Progress + ".");
                    m_Percent_Self_PrevProgress = progressStatus.Percent_Self_Progress;
                    m_RetryCount_QueryProgress_SMARTSelfTest = 0;
                }
                // The raw values are passed on; SendDSTProgressEvent does the retry rebasing and
                // the forward-only filtering.
                SendDSTProgressEvent(progressStatus.Percent_Self_Progress, progressStatus.Self_Test_Execution_Status, progressStatus.Error_Code);
            }

            if ((m_bFlagSelfTestTimeoutState == TimeoutState.Running || m_bFlagSelfTestTimeoutState == TimeoutState.Timeout_ContinueRun))
            {
                // After a retry, m_DSTTimer is the new timer that LaunchSMARTSelfTest has already
                // started, and calling Start on it again changes nothing.
                if (m_DSTTimer != null)
                {
                    m_DSTTimer.Start();
                }
            }
        }

        #endregion
        #endregion

        #region cancel untested test function
        /// <summary>
        /// This function can be used to cancel the not run test.
        /// </summary>
        /// <param name="testName">The name of test.</param>
        public void CancelNotRunTest(string testName)
        {
            // Reports a test that never started as cancelled by the user, at 100 percent.
            LogDebug.Log.i("[HDDStorage]CancelNotRunTest()" + m_DeviceTypeForMulitDevice + ": Now cancel the test: " + testName);
            m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, testName, 100, string.Empty, ADUtils.CANCELLED_BY_USER, TestProgressEventArgs.TestStatus.Cancelled, true));
        }
        #endregion
        #region SMART Status and Threshold Test
        /// <summary>
        /// Starts the SMART status test: resets the retry count, sends Testing and asks
        /// SMARTInfoTest for this drive's data. The verdict comes later, in
        /// GetSMARTStatusTestResult.
        /// </summary>
        public void SMART_Status()
        {
            LogDebug.Log.i("[HDDStorage] SMART_Status(): Now enqueue the request of reading smart information.");
            Etime = new ExecutionTime();
            m_IsSMARTStatusStart = true;
            m_IsCancelSMARTStatus = false;
            m_retrySMARTStatusCount = 0;
            SMARTInfoTest _th = new SMARTInfoTest();
            _th.m_SMARTInfoEventHandler += new SMARTInfoEventHandler(GetSMARTStatusTestResult);

            LogDebug.Log.i("[HDDStorage] SMART_Status(): Send the testing event.");
            m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Status Test", 0, string.Empty, string.Empty, TestProgressEventArgs.TestStatus.Testing, true));
            // The flag was cleared a few lines above, so this returns only if CancelSMARTStatus
            // ran in between.
            if (m_IsCancelSMARTStatus == true)
            {
                return;
            }
            List<DiskDriveDetail> m_ListSMARTReading = new List<DiskDriveDetail>();
            m_ListSMARTReading.Add(m_drivedetail);
            _th.GetSMARTInfo(m_ListSMARTReading);

        }

        
        /// <summary>
        /// Picks the entry whose serial and model equal m_SerialNumber and m_Caption, and a pending
        /// cancel overrides any result. A non-OK status triggers a re-read while the count is at
        /// most 3. After that the test fails, listing the attributes that are not OK. NVMe-class
        /// drives whose status is Warning report Warning instead.
        /// </summary>
        private void GetSMARTStatusTestResult(object source, SMARTInfoEvent e)
        {
            LogDebug.Log.i("[HDDStorage] GetSMARTStatusTestResult(): now checking the result.");
            SMARTInfo mySMART = new SMARTInfo();
            List<SMARTInfo> SIList=e.GetSMARTInfo();
            foreach (SMARTInfo _si in SIList)
            {
                if (_si.Serial == m_SerialNumber && _si.Model == m_Caption)
                {
                    LogDebug.Log.i("[HDDStorage] GetSMARTStatusTestResult(): got the smart information of device: " + _si.Model + " ( SN: " + _si.Serial + ")");
                    mySMART = _si;
                    break;
                }
            }
            if (m_IsCancelSMARTStatus == true)
            {
                Etime.m_EndTime = DateTime.Now;
                LogDebug.Log.i("[HDDStorage] GetSMARTStatusTestResult(): cancel flag has been set, so send the cancelled event.");
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Status Test", 100, m_Caption, ADUtils.CANCELLED_BY_USER, TestProgressEventArgs.TestStatus.Cancelled, Etime, true));
                m_IsCancelSMARTStatus = false;
                m_IsSMARTStatusStart = false;
                return;
            }

            if (mySMART.IsOK == SMARTStatus.OK)//pass
            {
                Etime.m_EndTime = DateTime.Now;
                LogDebug.Log.i("[HDDStorage] GetSMARTStatusTestResult(): Status test pass");
                m_retrySMARTStatusCount = 0;
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Status Test", 100, m_Caption, string.Empty, TestProgressEventArgs.TestStatus.Pass, Etime, true));
            }
            else
            {
                // The counts 0, 1, 2 and 3 all pass this check, so up to four re-reads follow the
                // first read before the final event.
                if(m_retrySMARTStatusCount <= 3)
                {
                    m_retrySMARTStatusCount++;
                    SMARTInfoTest _th = new SMARTInfoTest();
                    // Re-reads use the smartmontools method, except on NVMe-class drives, which
                    // keep the default method.
                    if ((m_drivedetail.driveType != HDDDriveType.RAID0Component_OPTANE_NVME_HDD) &&
                        (m_drivedetail.driveType != HDDDriveType.NVME_HDD) &&
                        (m_drivedetail.driveType != HDDDriveType.RAID0Component_NVME_HDD) && 
                        (m_drivedetail.driveType != HDDDriveType.RAID0Component_NVME_SSD) &&
                        (m_drivedetail.driveType != HDDDriveType.RAID0Component_OPTANE_NVME_SSD))
                    {
                        _th.m_method = METHOD_GETSMARTINFO.SMARTMONTOOL;
                    }
                    _th.m_SMARTInfoEventHandler += new SMARTInfoEventHandler(GetSMARTStatusTestResult);
                    List<DiskDriveDetail> m_ListSMARTReading = new List<DiskDriveDetail>();
                    m_ListSMARTReading.Add(m_drivedetail);
                    _th.GetSMARTInfo(m_ListSMARTReading);
                    LogDebug.Log.i("[***][HDDStorage] GetSMARTStatusTestResult(): Status test is not ok: " + mySMART.IsOK + ", retry count: " + m_retrySMARTStatusCount + ", method: " + _th.m_method);
                    return;
                }
                else
                {
                    Etime.m_EndTime = DateTime.Now;
                    LogDebug.Log.i("[***][HDDStorage] GetSMARTStatusTestResult(): Status test is not ok: " + mySMART.IsOK + ", retry count has reached the limit, so send the final progress event. retry count = " + m_retrySMARTStatusCount);
                    m_retrySMARTStatusCount = 0;
                    TestProgressEventArgs.TestStatus _status = TestProgressEventArgs.TestStatus.Failed;
                    string tmpStr = Environment.NewLine;

                    //raid fail should display warning
                    if ((m_drivedetail.driveType == HDDDriveType.RAID0Component_OPTANE_NVME_HDD) ||
                        (m_drivedetail.driveType == HDDDriveType.NVME_HDD) || 
                        (m_drivedetail.driveType == HDDDriveType.RAID0Component_NVME_HDD) ||
                        (m_drivedetail.driveType == HDDDriveType.RAID0Component_NVME_SSD) ||
                        (m_drivedetail.driveType == HDDDriveType.RAID0Component_OPTANE_NVME_SSD))
                    {
                        LogDebug.Log.i("[HDDStorage] GetSMARTStatusTestResult(): Status test is not ok for PCIE SSD and ADST will display Warning");
                        if (mySMART.IsOK == SMARTStatus.Warning)
                        {
                            _status = TestProgressEventArgs.TestStatus.Warning;
                        }
                    }
                    // Builds the message tail with one non-OK attribute per line.
                    foreach (KeyValuePair<int, Data> _attribute in mySMART.Attributes)
                    {
                        if (_attribute.Value.m_IsOK != "OK")
                            tmpStr = tmpStr + _attribute.Value.m_Attribute + ",  " + System.Environment.NewLine;
                    }
                    LogDebug.Log.i("[HDDStorage] GetSMARTStatusTestResult(): the attribute list of status!=OK : " + tmpStr);
                    m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Status Test", 100, m_Caption, m_Log_DevName + "Overall SMART info status is not OK, you can check more detail in SMART Information tab " + tmpStr, _status, Etime, true));
                    
                }
            }
            // When a re-read has been queued the method returns before reaching this line, so the
            // started flag stays set until a final result arrives.
            m_IsSMARTStatusStart = false;
        }

        /// <summary>
        /// Only sets the flag; the Cancelled event comes from the result handler when the pending
        /// read returns.
        /// </summary>
        public void CancelSMARTStatus()
        {
            LogDebug.Log.i("[HDDStorage] CancelSMARTStatus(): set the cancel flag.");
            m_IsCancelSMARTStatus = true;

        }
        public void CancelThreashold()
        {
            LogDebug.Log.i("[HDDStorage] CancelThreashold(): set the cancel flag.");
            m_IsCancelThreashold = true;

        }
        /// <summary>
        /// Starts the SMART threshold test like SMART_Status, except that it checks the cancel flag
        /// before sending Testing. GetSMARTThreasholdTestResult decides the result.
        /// </summary>
        public void SMART_Threashold()
        {
            Etime = new ExecutionTime();
            LogDebug.Log.i("[HDDStorage] SMART_Threashold(): Now enqueue the request of reading smart information.");
            m_IsThreasholdStart = true;
            m_IsCancelThreashold = false;
            m_retrySMARTThresholdCount = 0;
            SMARTInfoTest _th = new SMARTInfoTest();
            _th.m_SMARTInfoEventHandler += new SMARTInfoEventHandler(GetSMARTThreasholdTestResult);
            if (m_IsCancelThreashold == true)
            {
                return;
            }
            LogDebug.Log.i("[HDDStorage] SMART_Threashold(): Send the testing event.");
            m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Threshold Test", 0, string.Empty, string.Empty, TestProgressEventArgs.TestStatus.Testing, true));
            List<DiskDriveDetail> m_ListSMARTReading = new List<DiskDriveDetail>();
            m_ListSMARTReading.Add(m_drivedetail);
            _th.GetSMARTInfo(m_ListSMARTReading);
        }
        
        /// <summary>
        /// The first attribute that has data and is not OK decides the run: a pending cancel sends
        /// Cancelled; otherwise up to four smartmontools re-reads follow, and then Failed. Only
        /// when every attribute with data is OK does the method reach the cancel check and the Pass
        /// event.
        /// </summary>
        private void GetSMARTThreasholdTestResult(object source, SMARTInfoEvent e)
        {
            LogDebug.Log.i("[HDDStorage] GetSMARTThreasholdTestResult(): now checking the result.");
            SMARTInfo mySMART = new SMARTInfo();
            List<SMARTInfo> SIList=e.GetSMARTInfo();
            foreach (SMARTInfo _si in SIList)
            {
                if (_si.Serial == m_SerialNumber && _si.Model == m_Caption)
                {
                    LogDebug.Log.i("[HDDStorage] GetSMARTThreasholdTestResult(): got the smart information of device: " + _si.Model + " ( SN: " + _si.Serial + ")");
                    mySMART = _si;
                    break;
                }
            }
            Boolean overallStatus = true;
            string tmpStr = Environment.NewLine;

            foreach (KeyValuePair<int, Data> _attribute in mySMART.Attributes)
            {
                if (_attribute.Value.HasData)
                    if (_attribute.Value.m_IsOK != "OK")
                    {
                        LogDebug.Log.i("[HDDStorage]GetSMARTThreasholdTestResult(): Attribute status is not ok => attribute id: " + _attribute.Value.m_Attribute + ", current value: " + _attribute.Value.m_Current + ", worst value: " + _attribute.Value.m_Worst + ", threshold value: " + _attribute.Value.m_Threshold + ", attribute Raw value: " + _attribute.Value.m_RawData + ", attribute Raw value (string): " + _attribute.Value.m_Data + ", status: " + _attribute.Value.m_IsOK);
                        tmpStr = tmpStr + _attribute.Value.m_Attribute + System.Environment.NewLine;
                        if (m_IsCancelThreashold == true)
                        {
                            Etime.m_EndTime = DateTime.Now;
                            LogDebug.Log.i("[HDDStorage] GetSMARTThreasholdTestResult(): cancel flag has been set, so send the cancelled event.");
                            m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Threshold Test", 100, m_Caption, ADUtils.CANCELLED_BY_USER, TestProgressEventArgs.TestStatus.Cancelled, Etime, true));
                            m_IsCancelThreashold = false;
                            m_IsThreasholdStart = false;
                            m_retrySMARTThresholdCount = 0;
                        }
                        else
                        {
                            if (m_retrySMARTThresholdCount <= 3)
                            {
                                m_retrySMARTThresholdCount++;
                                SMARTInfoTest _th = new SMARTInfoTest();
                                _th.m_method = METHOD_GETSMARTINFO.SMARTMONTOOL;
                                _th.m_SMARTInfoEventHandler += new SMARTInfoEventHandler(GetSMARTThreasholdTestResult);
                                List<DiskDriveDetail> m_ListSMARTReading = new List<DiskDriveDetail>();
                                m_ListSMARTReading.Add(m_drivedetail);
                                _th.GetSMARTInfo(m_ListSMARTReading);
                                LogDebug.Log.i("[***][HDDStorage] GetSMARTThreasholdTestResult(): Status test failed, retry count: " + m_retrySMARTThresholdCount + ", method: " + _th.m_method);
                            }
                            else
                            {
                                Etime.m_EndTime = DateTime.Now;
                                LogDebug.Log.i("[***][HDDStorage] GetSMARTThreasholdTestResult(): Status test failed, retry count has reached the limit, so send the final progress event. retry count = " + m_retrySMARTStatusCount);
                                overallStatus = false;
                                LogDebug.Log.i("[HDDStorage] GetSMARTThreasholdTestResult(): the attribute list of status!=OK : " + tmpStr);
                                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Threshold Test", 100, m_Caption, m_Log_DevName + "Some SMART attributes are not OK, you can check more detail in SMART Information tab " + tmpStr, TestProgressEventArgs.TestStatus.Failed, Etime, true));
                                m_IsCancelThreashold = false;
                                m_IsThreasholdStart = false;
                                m_retrySMARTThresholdCount = 0;
                            }
                        }
                        // Returning here means each callback produces at most one retry or one
                        // final event, however many attributes are not OK.
                        return;
                    }
            }

            if (m_IsCancelThreashold == true)
            {
                Etime.m_EndTime = DateTime.Now;
                LogDebug.Log.i("[HDDStorage] GetSMARTThreasholdTestResult(): cancel flag has been set, so send the cancelled event.");
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Threshold Test", 100, m_Caption, ADUtils.CANCELLED_BY_USER, TestProgressEventArgs.TestStatus.Cancelled, Etime, true));
                m_IsCancelThreashold = false;
                m_IsThreasholdStart = false;
                return;
            }

            if (overallStatus == true)
            {
                Etime.m_EndTime = DateTime.Now;
                LogDebug.Log.i("[HDDStorage] GetSMARTThreasholdTestResult(): all attribute is ok, so send the PASS event.");
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Threshold Test", 100, m_Caption, string.Empty, TestProgressEventArgs.TestStatus.Pass, Etime, true));
            }
            m_IsThreasholdStart = false;
        }
        #endregion
        #region WearLevel Test

        /// <summary>
        /// Sends Testing and hands the drive detail and m_WearLevelThresh to a WearLevel helper
        /// whose callback is GetWearLevelTestResult. This test does not create an ExecutionTime,
        /// and its events carry none.
        /// </summary>
        public void WearLevel()
        {
            m_IsWearLevelStart = true;
            m_IsCancelWearLevel = false;
            LogDebug.Log.i("[HDDStorage] WearLevel() (" + m_DeviceTypeForMulitDevice + "): Now do the wear level testing, send the progress event (testing)");
            m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Wear Level Test", 0, string.Empty, string.Empty, TestProgressEventArgs.TestStatus.Testing, true));
            LogDebug.Log.i("[HDDStorage] WearLevel() (" + m_DeviceTypeForMulitDevice + "): Now do the wear level testing");
            if (m_drivedetail.driveType == HDDDriveType.NVME_HDD ||
                m_drivedetail.driveType == HDDDriveType.RAID0Component_OPTANE_NVME_HDD ||
                m_drivedetail.driveType == HDDDriveType.RAID0Component_NVME_HDD ||
                m_drivedetail.driveType == HDDDriveType.RAID0Component_NVME_SSD ||
                m_drivedetail.driveType == HDDDriveType.RAID0Component_OPTANE_NVME_SSD)
            {
                WearLevel _Wear = new WearLevel(m_drivedetail.m_ModelName, m_drivedetail.m_FirmwareVer, m_drivedetail.driveType, new WearLevelTestResultEventHandler(GetWearLevelTestResult));
                _Wear.DoWearLevelTest(m_drivedetail, m_WearLevelThresh);
            }
            else
            {
                WearLevel _Wear = new WearLevel(m_drivedetail.m_ModelName, m_drivedetail.m_FirmwareVer, m_drivedetail.driveType, new WearLevelTestResultEventHandler(GetWearLevelTestResult));
                _Wear.DoWearLevelTest(m_drivedetail, m_WearLevelThresh);
            }
            if (m_IsCancelWearLevel == true)
            {
                return;
            }
            LogDebug.Log.i("[HDDStorage] WearLevel() (" + m_DeviceTypeForMulitDevice + "): exit the function");
        }

        /// <summary>
        /// A cancel has already sent its Cancelled event from CancelWearLevel, so a late result is
        /// dropped and the flags are cleared. Pass and Warning map directly, and a helper Failed is
        /// shown as a Warning saying the test could not launch.
        /// </summary>
        private void GetWearLevelTestResult(object source, WearLevelTestResultEvent e)
        {
            WearLevel.WEARLEVELRESULT _result = e.GetResult();
            if (m_IsCancelWearLevel == true)
            {
                m_IsCancelWearLevel = false;
                m_IsWearLevelStart = false;
                return;
            }
            if (_result == HardDisk.WearLevel.WEARLEVELRESULT.Pass)
            {
                LogDebug.Log.i("[HDDStorage] GetWearLevelTestResult() (" + m_DeviceTypeForMulitDevice + "): Now send the result event (PASS)");
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Wear Level Test", 100, m_Caption, string.Empty, TestProgressEventArgs.TestStatus.Pass, true));
            }
            else if (_result == HardDisk.WearLevel.WEARLEVELRESULT.Warning)
            {
                LogDebug.Log.i("[HDDStorage] GetWearLevelTestResult() (" + m_DeviceTypeForMulitDevice + "): Now send the result event (Warning)");
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Wear Level Test", 100, m_Caption, m_Log_DevName + str_viewlog_wearlevel_warning, TestProgressEventArgs.TestStatus.Warning, true));
            }
            else if (_result == HardDisk.WearLevel.WEARLEVELRESULT.Failed)
            {
                LogDebug.Log.i("[HDDStorage] GetWearLevelTestResult() (" + m_DeviceTypeForMulitDevice + "): Some error happened, now send the result event (Warning)");
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Wear Level Test", 100, m_Caption, m_Log_DevName + str_viewlog_wearlevel_warning_01, TestProgressEventArgs.TestStatus.Warning, true));
            }

            m_IsWearLevelStart = false;
        }

        /// <summary>
        /// Result handler based on SMART attribute 177 of the matching drive. The indicator is 100
        /// − current, so a current of 95 gives 5, which is below the threshold and passes. A
        /// current above 100 makes the difference negative, and then the current value itself is
        /// used. With no matching drive the indicator stays 0.
        /// </summary>
        private void GetWearLevelTestResult0(object source, SMARTInfoEvent e)
        {
            SMARTInfo mySMART = new SMARTInfo();
            int wearLevelResult = 0;
            List<SMARTInfo> SIList=e.GetSMARTInfo();
            foreach (SMARTInfo _si in SIList)
            {
                if (_si.Serial == m_SerialNumber && _si.Model == m_Caption)
                {
                    Data _attribute = _si.Attributes[177];//wear level id 
                    if (_attribute != null && _attribute.HasData)
                    {
                        LogDebug.Log.i("HDDStorage GetWearLevelTestResult found smart attribute for Wear Level test : " + _attribute.m_Attribute + " : " + _attribute.m_Current + ", " + _attribute.m_Worst + ", " + _attribute.m_IsOK);
                        wearLevelResult = 100 - _attribute.m_Current;

                        if (wearLevelResult < 0)
                        {
                            wearLevelResult = _attribute.m_Current;
                        }

                        break;
                    }
                    LogDebug.Log.i("HDDStorage GetWearLevelTestResult does not found smart attribute for Wear Level test. ");
                    break;
                }
            }
            if (m_IsCancelWearLevel == true)
            {
                m_IsCancelWearLevel = false;
                m_IsWearLevelStart = false;
                return;
            }
            if (wearLevelResult < m_WearLevelThresh)
            {
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Wear Level Test", 100, m_Caption, string.Empty, TestProgressEventArgs.TestStatus.Pass, true));
            }
            else
            {
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Wear Level Test", 100, m_Caption, m_Log_DevName + str_viewlog_wearlevel_warning, TestProgressEventArgs.TestStatus.Warning, true));
            }

            m_IsWearLevelStart = false;
        }
        /// <summary>
        /// Sends Cancelled immediately; GetWearLevelTestResult then drops the helper's later
        /// result.
        /// </summary>
        public void CancelWearLevel()
        {
            LogDebug.Log.i("[HDDStorage] CancelWearLevel() (" + m_DeviceTypeForMulitDevice + "): cancel wear level testing and send progress event (Cancelled)");
            m_IsCancelWearLevel = true;
            m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Wear Level Test", 100, m_Caption, ADUtils.CANCELLED_BY_USER, TestProgressEventArgs.TestStatus.Cancelled, true));
        }
        #endregion
        #region SMART WearLevel Test

        /// <summary>
        /// Starts the SMART wear-level test: sends Testing, then requests SMART data for this
        /// drive. GetSMARTWearLevelTestResult decides the result.
        /// </summary>
        public void SMARTWearLevel()
        {
            Etime = new ExecutionTime();
            m_IsSMARTWearLevelStart = true;
            m_IsCancelSMARTWearLevel = false;
            LogDebug.Log.i("[HDDStorage] SMARTWearLevel()(" + m_DeviceTypeForMulitDevice + "): Now do the SMART wear level testing, send the progress event (Testing)");
            m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Wear Level Test", 0, string.Empty, string.Empty, TestProgressEventArgs.TestStatus.Testing, true));
            LogDebug.Log.i("[HDDStorage] SMARTWearLevel()(" + m_DeviceTypeForMulitDevice + "): send request to read smart information");
            SMARTInfoTest _th = new SMARTInfoTest();
            _th.m_SMARTInfoEventHandler += new SMARTInfoEventHandler(GetSMARTWearLevelTestResult);
            if (m_IsCancelSMARTWearLevel == true)
            {
                LogDebug.Log.i("[HDDStorage] SMARTWearLevel()(" + m_DeviceTypeForMulitDevice + "): cancel flag is true, return directly.");
                return;
            }
            
            List<DiskDriveDetail> m_ListSMARTReading = new List<DiskDriveDetail>();
            m_ListSMARTReading.Add(m_drivedetail);
            _th.GetSMARTInfo(m_ListSMARTReading);
            LogDebug.Log.i("[HDDStorage] SMARTWearLevel()(" + m_DeviceTypeForMulitDevice + "): the end");
        }

        /// <summary>
        /// Uses attribute 233 of the matching drive: indicator = 100 − current, or current itself
        /// when that difference is negative. The test passes when the indicator is below
        /// m_SMARTWearLevelThresh; with 99, a current of 5 gives 95 and passes, and a current of 1
        /// gives 99 and warns. With no matching drive or attribute data, the indicator stays 0. A
        /// pending cancel overrides the result.
        /// </summary>
        private void GetSMARTWearLevelTestResult(object source, SMARTInfoEvent e)
        {
            LogDebug.Log.i("[HDDStorage] GetSMARTWearLevelTestResult()(" + m_DeviceTypeForMulitDevice + "): now receive the smart information, test the attribute value.");
            SMARTInfo mySMART = new SMARTInfo();
            int wearLevelResult = 0;
            List<SMARTInfo> SIList=e.GetSMARTInfo();
            foreach (SMARTInfo _si in SIList)
            {
                if (_si.Serial == m_SerialNumber && _si.Model == m_Caption)
                {
                    Data _attribute = _si.Attributes[233];
                    if (_attribute != null && _attribute.HasData)
                    {
                        LogDebug.Log.i("HDDStorage GetSMARTWearLevelTestResult found smart attribute for SMART wear level test : " + _attribute.m_Attribute + " : " + _attribute.m_Current + ", " + _attribute.m_Worst + ", " + _attribute.m_IsOK);
                        wearLevelResult = 100 - _attribute.m_Current;
                        if (wearLevelResult < 0)
                        {
                            wearLevelResult = _attribute.m_Current;
                        }
                        LogDebug.Log.i("[HDDStorage] GetSMARTWearLevelTestResult()(" + m_DeviceTypeForMulitDevice + "): indicator: " + wearLevelResult);
                        break;
                    }
                    LogDebug.Log.i("[HDDStorage] GetSMARTWearLevelTestResult()(" + m_DeviceTypeForMulitDevice + "): does not found smart attribute for SMART wear level test. ");
                    break;
                }
            }
            if (m_IsCancelSMARTWearLevel == true)
            {
                Etime.m_EndTime = DateTime.Now;
                LogDebug.Log.i("[HDDStorage] GetSMARTWearLevelTestResult(): cancel flag has been set, so send the cancelled event.");
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Wear Level Test", 100, m_Caption, ADUtils.CANCELLED_BY_USER, TestProgressEventArgs.TestStatus.Cancelled, Etime , true));
                m_IsCancelSMARTWearLevel = false;
                m_IsSMARTWearLevelStart = false;
                return;
            }
            LogDebug.Log.i("[HDDStorage] GetSMARTWearLevelTestResult() threshold: " + m_SMARTWearLevelThresh);
            if (wearLevelResult < m_SMARTWearLevelThresh)
            {
                Etime.m_EndTime = DateTime.Now;
                LogDebug.Log.i("[HDDStorage] GetSMARTWearLevelTestResult() (" + m_DeviceTypeForMulitDevice + "): Now send the result event (PASS)");
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Wear Level Test", 100, m_Caption, string.Empty, TestProgressEventArgs.TestStatus.Pass, Etime, true));
            }
            else
            {
                Etime.m_EndTime = DateTime.Now;
                LogDebug.Log.i("[HDDStorage] GetSMARTWearLevelTestResult() (" + m_DeviceTypeForMulitDevice + "): Now send the result event (Warning)");
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART Wear Level Test", 100, m_Caption, m_Log_DevName + str_viewlog_wearlevel_warning, TestProgressEventArgs.TestStatus.Warning, Etime , true));
            }

            m_IsSMARTWearLevelStart = false;
            LogDebug.Log.i("[HDDStorage] GetSMARTWearLevelTestResult() (" + m_DeviceTypeForMulitDevice + "): the end");
            return;
        }
        /// <summary>
        /// Only sets the flag; GetSMARTWearLevelTestResult sends the Cancelled event.
        /// </summary>
        public void CancelSMARTWearLevel()
        {
            LogDebug.Log.i("[HDDStorage] CancelSMARTWearLevel() (" + m_DeviceTypeForMulitDevice + "): cancel SMART wear level testing and send progress event (Cancelled)");
            m_IsCancelSMARTWearLevel = true;
        }
        #endregion
        #region timeout control
        /// <summary>
        /// Arms the watchdog on the cmd.exe process before a smartctl command is written. While one
        /// is already armed the call is ignored, so the watchdog keeps timing from its first start.
        /// </summary>
        public void StartSmartCtlTimeoutMonitor()
        {
            LogDebug.Log.i("[HDDStorageManager]StartSmartCtlTimeoutMonitor(): create a timer");
            if (m_DST_SmartCtlTimeoutDetect == null)
            {
                m_DST_SmartCtlTimeoutDetect = new DetectProcessTimeout();
                m_DST_SmartCtlTimeoutDetect.m_TimeoutEvent += new ProcessTimeoutEventHandler(SmartCtlTimeoutHandler);
                m_DST_SmartCtlTimeoutDetect.StartTimeoutTimer(m_DSTLogProcess, false, true);
            }
        }
        public void StopSmartCtlTimeoutMonitor()
        {
            LogDebug.Log.i("[HDDStorageManager]StopSmartCtlTimeoutMonitor(): stop a timer");
            if (m_DST_SmartCtlTimeoutDetect != null)
            {
                m_DST_SmartCtlTimeoutDetect.StopTimer();
                // A new delegate for the same target and method compares equal to the one added in
                // Start, so this removes that handler.
                m_DST_SmartCtlTimeoutDetect.m_TimeoutEvent -= new ProcessTimeoutEventHandler(SmartCtlTimeoutHandler);
                m_DST_SmartCtlTimeoutDetect = null;
            }
        }
        /// <summary>
        /// Fires when smartctl does not answer in time. ACC mode reports Cancelled; otherwise the
        /// event is Timeout with an end time. The process is then closed.
        /// </summary>
        private void SmartCtlTimeoutHandler(object source, ProcessTimeoutEventArgs e)
        {
            if (m_IsACCMode)
            {
                LogDebug.Log.i("[HDDStorageManager]SmartCtlTimeoutHandler(): send cancel progress");

                string str = ADUtils.CANCELLED_BY_USER;
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, str, TestProgressEventArgs.TestStatus.Cancelled, true));
                CloseQkDSTProcess(TimeoutState.Stop);
            }
            else
            {
                Etime.m_EndTime = DateTime.Now;
                LogDebug.Log.i("[HDDStorageManager]SmartCtlTimeoutHandler(): send timeout progress");
                string str = "Timeout to run the smartmontools";
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, str, str, TestProgressEventArgs.TestStatus.Timeout, Etime, true));
            }
            LogDebug.Log.i("[HDDStorageManager]SmartCtlTimeoutHandler(): stop process ");
            CloseQkDSTProcess(TimeoutState.Stop);
        }
        #endregion
        #region DST function
        /// <summary>
        /// Starts the SMART self-test. It resets per-run state, starts cmd.exe in the
        /// smartmontools\bin folder with redirected input and asynchronous output, sends Testing,
        /// arms the watchdog and writes "-s on". P_QKDSTOutputDataReceived and the poll timer drive
        /// the rest of the run. If the process cannot start, the failure is reported as a Warning.
        /// </summary>
        public void DST()
        {
            LogDebug.Log.i("[HDDStorage] DST() (" + m_DeviceTypeForMulitDevice + "): now create process of running smartmontools.");
            try
            {
                Etime = new ExecutionTime();
                LogDebug.Log.i("[HDDStorage] DST() (" + m_DeviceTypeForMulitDevice + "): now create process of running smartmontools.");
                // init
                m_Percent_Self_PrevProgress = 0;
                m_RetryCount_QueryProgress_SMARTSelfTest = 0;
                m_bFlagNewQueryMethod = false;
                m_IsCancelDST = false;
                mi_state_DiskIdentityFail = 0;
                m_DSTHasSendFinalEvent = false;
                LogDebug.Log.d("[XXXDDD][HDDStorage] DST() has initialized");
                ADUtils.Is64BitOperatingSystem();
                // The tool folder comes from the install path, which depends on the brand and the
                // model type.
                string p = this.GetInstallPath();
                p = p + "\\smartmontools\\bin\\";
                LogDebug.Log.e("Dana "+p);
                m_DSTLogProcess = new Process();
                m_DSTLogProcess.StartInfo.WorkingDirectory = p;
                // cmd.exe stays open between commands, so every smartctl line written to its input
                // runs in the same shell and all replies share one output stream.
                m_DSTLogProcess.StartInfo.FileName = @"cmd.exe";
                m_DSTLogProcess.StartInfo.Arguments = "";
                m_DSTLogProcess.StartInfo.RedirectStandardError = true;
                m_DSTLogProcess.StartInfo.RedirectStandardInput = true;
                m_DSTLogProcess.StartInfo.RedirectStandardOutput = true;
                m_DSTLogProcess.StartInfo.CreateNoWindow = true;
                m_DSTLogProcess.StartInfo.UseShellExecute = false;
                // The handler has to be attached before BeginOutputReadLine, or early lines would
                // not reach it.
                m_DSTLogProcess.OutputDataReceived += new DataReceivedEventHandler(P_QKDSTOutputDataReceived);
                LogDebug.Log.d("[XXXDDD][HDDStorage] DST() now start process " + m_DSTLogProcess.StartInfo.FileName);
                m_DSTLogProcess.Start();
                LogDebug.Log.d("[XXXDDD][HDDStorage] DST() now monitor the standard output stream");
                m_DSTLogProcess.BeginOutputReadLine();

                LogDebug.Log.d("[HDDStorage] DST(): send progress event (Testing)");
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 0, string.Empty, string.Empty, TestProgressEventArgs.TestStatus.Testing, true));

                LogDebug.Log.i("[HDDStorage] DST(): launch smartmontools to enable smart feature");
                StartSmartCtlTimeoutMonitor();
                // SMART is enabled first, because the "SMART Enabled" reply is what triggers the
                // abort-and-launch step.
                string CommandLine = GenerateSelfTestCommand(" -s on");
                
                m_DSTLogProcess.StandardInput.WriteLine(CommandLine);
                m_DSTLogProcess.StandardInput.Flush();
            }
            catch (Exception e)
            {
                Etime.m_EndTime = DateTime.Now;
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "SMART SelfTest", 100, string.Empty, m_Log_DevName + "Cannot launch the Smart Self-Test", TestProgressEventArgs.TestStatus.Warning, true));
                LogDebug.Log.e("[HDDStorage] DST() Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Builds the folder from the 32-bit Program Files path, a brand folder and a product
        /// folder chosen by the model type.
        /// </summary>
        public string GetInstallPath()
        {
            string path = string.Empty;
            path = CheckBrand();
            path = path.ToLower(CultureInfo.InvariantCulture);
            var a = string.Empty;
            string productName = "";
            var modelType =  this.CheckModelType();
            if (modelType == ModelType.Consumer)
            {
                productName = "Care Center";
            }
            else
            {
                productName = "ControlCenter";
            }
            // CheckBrand only returns one of these four values, but this comparison is done after
            // lower-casing, so "Gateway" and "Calmelix Bell" from CheckBrand also match. Any other
            // value would leave the path empty.
            if (path == "alririo")
            {
                a = Path.Combine(ProgramFilesx86(), "Alririo\\");
                a = Path.Combine(a, productName);
            }
            else if (path == "gateway")
            {
                a = Path.Combine(ProgramFilesx86(), "Gateway\\");
                a = Path.Combine(a, productName);
            }
            else if (path == "calmelix bell")
            {
                a = Path.Combine(ProgramFilesx86(), "Calmelix Bell\\");
                a = Path.Combine(a, productName);
            }
            else if (path == "founder")
            {
                a = Path.Combine(ProgramFilesx86(), "Founder\\");
                a = Path.Combine(a, productName);
            }
           
            return a;
        }

        /// <summary>
        /// Reads the Brand value under Wow6432Node, then under the native key, then falls back to
        /// the WMI system manufacturer and finally to a default, and maps the result to one of four
        /// normalised names.
        /// </summary>
        public string CheckBrand()
        {
            string Brand = string.Empty;
            #region Get MFn from registry
            RegistryKey reg_subkey = null;
            try
            {
                // The registry lookups assign Brand only when the value is a string.
                reg_subkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\OEM\Metadata");
                if (reg_subkey != null)
                {
                    Object valueObj = reg_subkey.GetValue("Brand");
                    if (valueObj != null && valueObj is string)
                    {
                        reg_subkey.Close();
                        Brand = (string)valueObj;
                    }
                    else
                    {
                        reg_subkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Metadata");
                        if (reg_subkey != null)
                        {
                            valueObj = reg_subkey.GetValue("Brand");
                            if (valueObj != null && valueObj is string)
                            {
                                reg_subkey.Close();
                                Brand = (string)valueObj;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.w("[CheckBrand] read registry fail.", ex);
            }
            #endregion
            // if Brand is null or "", then query from WMI
            if (string.IsNullOrEmpty(Brand))
            {
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                    ManagementObjectCollection queryCollection = searcher.Get();
                    foreach (ManagementObject m in queryCollection)
                    {
                        try
                        {
                            if (m.GetPropertyValue("Manufacturer") != null)
                            {
                                Brand = m["Manufacturer"].ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A WMI read error sets the default brand.
                            Brand = "Alririo";
                            LogDebug.Log.e("[Check WMI] Exception on read: " + m.GetPropertyValue("Manufacturer"), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Brand = "Alririo";
                    LogDebug.Log.e("[Check WMI] Query WMI Brand information. ", ex);
                }
            }

            // if null or empty, use default value.
            if (string.IsNullOrEmpty(Brand))
            {
                Brand = "Alririo";
            }

            // The result is normalised to one of four brand names, with "alririo" as the fallback
            // for anything unrecognised.
            if (Brand.ToLowerInvariant().Contains("alririo"))
            {
                Brand = "alririo";
            }
            else if (Brand.ToLowerInvariant().Contains("gateway"))
            {
                Brand = "Gateway";
            }
            else if (Brand.ToLowerInvariant().Contains("calmelix bell"))
            {
                Brand = "Calmelix Bell";
            }
            else if (Brand.ToLowerInvariant().Contains("founder"))
            {
                Brand = "founder";
            }
            else
            {
                Brand = "alririo";
            }
            return Brand;
        }

        /// <summary>
        /// The registry value Model decides first: "commercial" in any letter case gives
        /// Commercial, and any other non-empty text gives Consumer. Without it, the WMI system
        /// model is lower-cased and checked for four fixed substrings that mean Commercial. An
        /// env.dat file in the common application data folder then inverts whichever result was
        /// found.
        /// </summary>
        public ModelType CheckModelType()
        {
            ModelType modelType;
            string strType = ModelFromReg();
            if (!string.IsNullOrEmpty(strType))
            {
                if (strType.ToLowerInvariant().Equals("commercial"))
                {
                    modelType = ModelType.Commercial;
                }
                else
                {
                    modelType = ModelType.Consumer;
                }
            }
            else
            {
                string model = string.Empty;
                if (string.IsNullOrEmpty(model))
                {
                    try
                    {
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                        ManagementObjectCollection queryCollection = searcher.Get();
                        foreach (ManagementObject m in queryCollection)
                        {
                            try
                            {
                                if (m.GetPropertyValue("Model") != null)
                                {
                                    model = m["Model"].ToString();
                                }
                            }
                            catch (Exception)
                            {
                                model = "";
                            }
                        }
                    }
                    catch (Exception)
                    {
                        model = "";
                    }
                }
                if (string.IsNullOrEmpty(model))
                {
                    model = "";
                }
                model = model.ToLowerInvariant().Trim();
                // The substring checks run on the lower-cased, trimmed model text.
                if (model.Contains("tm") ||
                    model.Contains("travelmate") ||
                    model.Contains("veriton") ||
                    model.Contains("extensa"))
                {
                    modelType = ModelType.Commercial;
                }
                else
                {
                    modelType = ModelType.Consumer;
                }
            }
            // The env.dat path is built from CommonApplicationData, so it is the same for every
            // user.
            string str = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\alririo\\CareCenter\\env.dat";
            if (File.Exists(str))
            {
                if (modelType == ModelType.Commercial)
                {
                    modelType = ModelType.Consumer;
                }
                else
                {
                    modelType = ModelType.Commercial;
                }
            }
            return modelType;
        }

        /// <summary>
        /// A 64-bit process (pointer size 8), or a 32-bit process on 64-bit Windows
        /// (PROCESSOR_ARCHITEW6432 set), uses ProgramFiles(x86); a 32-bit process on 32-bit Windows
        /// uses ProgramFiles.
        /// </summary>
        private static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size
                || (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// Returns the registry Model string: null when the value is missing, and empty when the
        /// key cannot be read or the value is not a string.
        /// </summary>
        private string ModelFromReg()
        {
            string subKeyName = @"SOFTWARE\OEM\CareCenter";
            string str = string.Empty;
            try
            {
                using (RegistryKey subkey = Registry.LocalMachine.OpenSubKey(subKeyName, false))
                {
                    if (subkey != null)
                    {
                        str = (string)subkey.GetValue("Model");
                    }
                }
            }
            catch
            {
            }
            return str;
        }
        #endregion
        #region read/write speed test function
        /// <summary>
        /// Shows the read/write form modally and maps its result: Yes to Pass, No to Failed, Cancel
        /// to Cancelled, anything else to Warning.
        /// </summary>
        public void HDDRWSpeedTest()
        {
            m_RWTestForm = new ReadWriteSpeedForm(this,m_TestProgressEventHandler, m_RWFileSize);
            DialogResult result = m_RWTestForm.ShowDialog();

            // The form's log text is read after the dialog closes and before the form reference is
            // dropped at the end.
            string tmpStr = m_RWTestForm.TestLogMessage;
            if (result == DialogResult.Yes)
            {
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Read/Write Speed Test", 100, m_Caption, m_Log_DevName + tmpStr, TestProgressEventArgs.TestStatus.Pass, true));
            }
            else if (result == DialogResult.No)
            {
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Read/Write Speed Test", 100, m_Caption, m_Log_DevName + tmpStr , TestProgressEventArgs.TestStatus.Failed, true));
            }
            else if (result == DialogResult.Cancel)
            {
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Read/Write Speed Test", 100, m_Caption, ADUtils.CANCELLED_BY_USER, TestProgressEventArgs.TestStatus.Cancelled, true));
            }
            else
            {
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Read/Write Speed Test", 100, m_Caption, m_Log_DevName + tmpStr, TestProgressEventArgs.TestStatus.Warning, true));
            }
            m_RWTestForm = null;
        }
        #endregion
        #region check is hdd bad sector test start
        public bool IsBSStart()
        {
            return m_IsBSStart;
        }
        #endregion
        //  function for scan disk function used by Acc interface
        public void HDDScanCheck(string optName)
        {
            // Starts a surface scan for optName. The result arrives later through FinishScanEvent
            // in RunScanDSKResult.
            Etime = new ExecutionTime();
            RunScanDSK(optName);             
        }

        #region diskpart 
        /// <summary>
        /// Sets the flag before killing diskpart so that the exit handler reports Cancelled;
        /// m_DISKParProcess must already be set.
        /// </summary>
        public void CancelDiskPart()
        {
            m_IsCancelDiskPart = true;
            m_DISKParProcess.Kill();
        }
        /// <summary>
        /// Refreshes partition data and clears the started flag. Both helpers skip their work when
        /// their lists are already filled, and a cancelled run is reported under the Bad Sector
        /// Check name.
        /// </summary>
        private void P_DiskPartExited(object sender, EventArgs e)
        {
            int val = m_DISKParProcess.ExitCode;
            GetPartitionLetter();
            GetPartitionSizeInfo();
            m_IsDiskPartStart = false;
            if (m_IsCancelDiskPart == true)
            {
                m_IsCancelDiskPart = false;
                m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Bad Sector Check", 100, m_Caption, ADUtils.CANCELLED_BY_USER, TestProgressEventArgs.TestStatus.Cancelled, true));
            }
        }
        #endregion
        #region chkdsk function
        /// <summary>
        /// FinishScanEvent handler. It takes the scanner for the test name and turns the scanner's
        /// final state into one event: Pass; Warning for bad blocks below the threshold; Failed for
        /// bad blocks or an unknown state; Cancelled or Timeout for a stop. An unknown test name
        /// finds no scanner and sends nothing.
        /// </summary>
        private void RunScanDSKResult(string optName)
        {
            string resultString = "";
            long badSectors = 0;
            float progress = 0;

            LogDebug.Log.d("HDDStorage RunCHKDSKResult : start to get the result state");
            ENUM_SCANRESULTSTATE result = ENUM_SCANRESULTSTATE.SCANRESULT_UNKNOWN;
            m_HasRunBadSectorScan = true;
            SurfaceScan scanner = null;
            switch (optName)
            {
                case "Bad Sector Check":
                    // Clearing the field leaves the scanner with this method only; the next
                    // RunScanDSK creates a new one.
                    scanner = m_BadSectorScanner;
                    m_BadSectorScanner = null;
                    break;
                case "Linear Seek Test":
                    scanner = m_LinearSeek;
                    m_LinearSeek = null;
                    break;
                case "Random Seek Test":
                    scanner = m_RandomSeek;
                    m_RandomSeek = null;
                    break;
            }
            try
            {
                if (scanner == null)
                { 
                    return;
                }
                LogDebug.Log.d("HDDStorage RunCHKDSKResult (" + m_DeviceTypeForMulitDevice + " ): we set the has run flag to true");
                scanner.m_b_flag_hasrun = true;
                result = scanner.GetResultState(ref resultString, ref badSectors, ref progress);

                LogDebug.Log.d("HDDStorage RunCHKDSKResult (" + m_DeviceTypeForMulitDevice + " ): now check the result state and send the progress event with final state: " + result);

                LogDebug.Log.d("HDDStorage RunCHKDSKResult (" + m_DeviceTypeForMulitDevice + " ): the log of bad sector: " + resultString);
                switch (result)
                {
                    case (ENUM_SCANRESULTSTATE.SCANRESULT_PASS):
                        Etime.m_EndTime = DateTime.Now;
                        scanner.SendProgressEvent(100, string.Empty, TestProgressEventArgs.TestStatus.Pass, Etime);
                        break;

                    case (ENUM_SCANRESULTSTATE.SCANRESULT_BADBLOCK_NOTREACHETHRESHOLD):
                        Etime.m_EndTime = DateTime.Now;
                        scanner.SendProgressEvent(100, resultString, TestProgressEventArgs.TestStatus.Warning, Etime);
                        break;
                    case (ENUM_SCANRESULTSTATE.SCANRESULT_CANCELLED):
                    // ACC mode reports both a cancel and a timeout as Cancelled without stamping
                    // the end time; otherwise m_bTestHasTimeout separates a timeout from a user
                    // cancel.
                    case (ENUM_SCANRESULTSTATE.SCANRESULT_TIMEOUT):
                        if (m_IsACCMode == true)
                        {
                            scanner.SendProgressEvent(100, ADUtils.CANCELLED_BY_USER + "\n" + resultString, TestProgressEventArgs.TestStatus.Cancelled, Etime);
                            break;
                        }
                        if (scanner.m_bTestHasTimeout == true)
                        {
                            Etime.m_EndTime = DateTime.Now;
                            scanner.SendProgressEvent(100, str_viewlog_common_01 + "\n" + resultString, TestProgressEventArgs.TestStatus.Timeout, Etime);
                        }
                        else
                        {
                            Etime.m_EndTime = DateTime.Now;
                            scanner.SendProgressEvent(100, ADUtils.CANCELLED_BY_USER + "\n" + resultString, TestProgressEventArgs.TestStatus.Cancelled, Etime);
                        }
                        break;
                    case (ENUM_SCANRESULTSTATE.SCANRESULT_BADBLOCK):
                        Etime.m_EndTime = DateTime.Now;
                        scanner.SendProgressEvent(100, resultString, TestProgressEventArgs.TestStatus.Failed, Etime);
                        break;
                    default:
                        Etime.m_EndTime = DateTime.Now;
                        scanner.SendProgressEvent(100, resultString, TestProgressEventArgs.TestStatus.Failed, Etime);
                        break;
                }

            }
            catch (Exception ex)
            {
                LogDebug.Log.e("HDDStorage RunCHKDSKResult (" + m_DeviceTypeForMulitDevice + " ): exception - failed to get the result state of device " + m_DeviceTypeForMulitDevice, ex);
                // An exception is reported as Cancelled under the Bad Sector Check name, whichever
                // test was running.
                resultString = " Exception message : " ;
                if (ex.Message.Length > 0)
                {
                    resultString += "Exception catched! " + ex.Message;
                }
                if (m_TestProgressEventHandler != null)
                {
                    m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Bad Sector Check", 100, resultString, resultString, TestProgressEventArgs.TestStatus.Cancelled, true));
                }
            }
            LogDebug.Log.d("HDDStorage ("+m_DeviceTypeForMulitDevice+" ): Bad sector result message from bad sector thread: " + resultString);
        }

        /// <summary>
        /// Chooses block size, threshold, seek count, range, unit and timeout for optName, converts
        /// the range to LBA, clamps every value to the disk, and starts SurfaceScan.Scan with
        /// RunScanDSKResult attached for the final result. Unknown names run as a bad sector check.
        /// A refused scan, or a disk with no size, is reported as Failed at once.
        /// </summary>
        private void RunScanDSK(string optName)
        {
            string resultString = "";
            // default value for bad sector scanning
            int blkSize = m_BadSectorBlockSize;
            long QuickSacnThreash = m_BadSectorThresh;
            long SeekTime = m_LinearSeekTimes;

            // A new scanner for every run, stored in the field that matches optName so that
            // RunScanDSKResult can find it.
            SurfaceScan scanner = new SurfaceScan(m_TestProgressEventHandler, this, m_IsWinPE, optName);
            long m_llstartPosition = 0;
            long m_llendPosition = 0;
            long m_llstartAdd = 0;
            long m_llendAdd = 0;
            bool bday = true;
            long timeoutValue = 0;

            HDDPositionConverter converter = new HDDPositionConverter();
            ENUM_HDD_POSITION_UNIT m_ScanRangeUnit = ENUM_HDD_POSITION_UNIT.GB;
            #region scan different type of badsector
            try
            {
                long m_DefaultSeekTimes = -1;
                switch (optName)
                {

                    // The bad sector check passes the linear seek count as its seek argument.
                    case ("Bad Sector Check"):
                        //default value for bad sector scanning is set.
                        m_BadSectorScanner = scanner;

                        blkSize = m_BadSectorBlockSize;
                        QuickSacnThreash = m_BadSectorThresh;
                        SeekTime = m_LinearSeekTimes;
                        m_DefaultSeekTimes = m_DefaultLinearSeekTimes;

                        m_ScanRangeUnit = m_BadSector_ScanRangeUnit;
                        m_llstartPosition = m_BadSector_StartRange;
                        m_llendPosition = m_BadSector_EndRange;

                        bday = m_BadSectorTimeoutPrompt;
                        timeoutValue = m_BadSectorTimeout;
                        break;

                    case ("Linear Seek Test"):
                        m_LinearSeek = scanner;
                        blkSize = m_SeekBlockSize;   // for linear seek test, block size is 1. (seek one sector one time)
                        QuickSacnThreash = m_LinearSeekThresh;
                        SeekTime = m_LinearSeekTimes;


                        m_ScanRangeUnit = m_LinearSeek_ScanRangeUnit;
                        m_llstartPosition = m_LinearSeek_StartRange;
                        m_llendPosition = m_LinearSeek_EndRange;

                        bday = m_LinearSeekTimeoutPrompt;
                        timeoutValue = m_LinearSeekTimeout;
                        m_DefaultSeekTimes = m_DefaultLinearSeekTimes;
                        break;

                    case ("Random Seek Test"):
                        m_RandomSeek = scanner;
                        blkSize = m_SeekBlockSize;  // for random seek test, block size is also 1.
                        QuickSacnThreash = m_RandomSeekThresh;
                        SeekTime = m_RandomSeekTimes;
                        // For random seek on SSD-class drives, the fallback for a negative seek
                        // count is the SSD default.
                        if (m_drivedetail.driveType == HDDDriveType.SSD || m_drivedetail.driveType == HDDDriveType.SSDSCSI || m_drivedetail.driveType == HDDDriveType.NVME_SSD || m_drivedetail.driveType == HDDDriveType.USBStorage_SSD)
                        {
                            m_DefaultSeekTimes = m_DefaultSSDRandomSeekTimes;
                        }
                        else
                        {
                            m_DefaultSeekTimes = m_DefaultRandomSeekTimes;
                        }
                        m_ScanRangeUnit = m_RandomSeek_ScanRangeUnit;
                        m_llstartPosition = m_RandomSeek_StartRange;
                        m_llendPosition = m_RandomSeek_EndRange;

                        bday = m_RandomSeekTimeoutPrompt;
                        timeoutValue = m_RandomSeekTimeout;

                        break;
                    //unknow test name
                    default:
                        //default value for bad sector scanning is set.
                        m_BadSectorScanner = scanner;

                        blkSize = m_BadSectorBlockSize;
                        QuickSacnThreash = m_BadSectorThresh;
                        SeekTime = m_LinearSeekTimes;
                        m_DefaultSeekTimes = m_DefaultLinearSeekTimes;

                        m_ScanRangeUnit = m_BadSector_ScanRangeUnit;
                        m_llstartPosition = m_BadSector_StartRange;
                        m_llendPosition = m_BadSector_EndRange;

                        bday = m_BadSectorTimeoutPrompt;
                        timeoutValue = m_BadSectorTimeout;
                        break;
                }

                // A negative converted start counts as failure and becomes 0. A negative end
                // becomes m_maxAdd, so a failed end conversion still scans to the last LBA.
                converter.ChangePositionUnit(m_ScanRangeUnit, ENUM_HDD_POSITION_UNIT.LBA, m_llstartPosition, ref m_llstartAdd);
                if (m_llstartAdd < 0)
                {
                    m_llstartAdd = 0;
                    LogDebug.Log.i("[HDDStorage] RunScanDSK(): failed to convert the start range to start LBA, assign default value "+ m_llstartAdd);
                }

                converter.ChangePositionUnit(m_ScanRangeUnit, ENUM_HDD_POSITION_UNIT.LBA, m_llendPosition, ref m_llendAdd);
                if (m_llendAdd < 0)
                {
                    m_llendAdd = m_maxAdd;
                    LogDebug.Log.i("[HDDStorage] RunScanDSK(): failed to convert the end range to start LBA, assign default value "+ m_llendAdd);
                }

            #endregion

                //get the start address and end range value
                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): The test item name is : " + optName);
                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): before calling GetEndAddress");
                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): Now BlockSize = " + blkSize);
                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): Now start range = " + m_llstartPosition);
                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): Now end range = " + m_llendPosition);
                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): Now m_llstartAdd = " + m_llstartAdd);
                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): Now m_llendAdd = " + m_llendAdd);
                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): Now _maxAdd = " + m_maxAdd);
                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): Now QuickSacnThreash = " + QuickSacnThreash);
                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): Now SeekTime = " + SeekTime);
                scanner.SetTestProgressEvent(m_TestProgressEventHandler);
                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): set the test progress event handler" + QuickSacnThreash);
                // The validation below clamps start and end into the range 0 to m_maxAdd; with
                // m_maxAdd 1000, a start of 1200 becomes 1000.
                Boolean result = false;

                #region Validate input parameters to make sure they are valid.
                //validate start range, end range, and other things before do the scan function.
                if (m_llstartAdd < 0)
                {
                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Cannot start the scan process.\n"
                        + str_msg_CancelLog06_1
                        + HDDStorage.str_title_CustomizeSet14 + HDDStorage.str_msg_CancelLog06_2 + 0 + " to " + m_maxAdd + ", User input: " + m_llstartAdd
                        + ".\n");

                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Set the parameter of "
                        + HDDStorage.str_title_CustomizeSet14 + " to " + 0
                        + ".\n");
                    m_llstartAdd = 0;
                }
                else if (m_llstartAdd > m_maxAdd)
                {
                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Cannot start the scan process.\n"
                        + str_msg_CancelLog06_1
                        + HDDStorage.str_title_CustomizeSet14 + HDDStorage.str_msg_CancelLog06_2 + 0 + " to " + m_maxAdd + ", User input: " + m_llstartAdd
                        + ".\n");

                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Set the parameter of "
                        + HDDStorage.str_title_CustomizeSet14 + " to " + m_maxAdd
                        + ".\n");
                    m_llstartAdd = m_maxAdd;
                }

                if (m_llendAdd < 0)
                {
                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Cannot start the scan process.\n"
                        + str_msg_CancelLog06_1
                        + HDDStorage.str_title_CustomizeSet15 + HDDStorage.str_msg_CancelLog06_2 + 0 + " to " + m_maxAdd + ", User input: " + m_llendAdd
                        + ".\n");

                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Set the parameter of "
                        + HDDStorage.str_title_CustomizeSet15 + " to " + 0
                        + ".\n");
                    m_llendAdd = 0;
                }
                else if (m_llendAdd > m_maxAdd)
                {
                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Cannot start the scan process.\n"
                        + str_msg_CancelLog06_1
                        + HDDStorage.str_title_CustomizeSet15 + HDDStorage.str_msg_CancelLog06_2 + 0 + " to " + m_maxAdd + ", User input: " + m_llendAdd
                        + ".\n");

                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Set the parameter of "
                        + HDDStorage.str_title_CustomizeSet15 + " to " + m_maxAdd
                        + ".\n");
                    m_llendAdd = m_maxAdd;
                }

                // An empty or reversed range falls back to the whole disk, so start 1000 and end
                // 800 become 0 to 1000.
                if (m_llstartAdd >= m_llendAdd)
                {
                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                       + "Cannot start the scan process.\n"
                       + str_msg_CancelLog06_1
                       + HDDStorage.str_title_CustomizeSet14
                       + "and "
                       + HDDStorage.str_title_CustomizeSet15
                       + HDDStorage.str_msg_CancelLog06_2
                       + "start address < end address, User input: " + m_llstartPosition + " and " + m_llendPosition + ".\n");

                    // if invalid then set back to default value.
                    m_llstartAdd = 0;
                    m_llendAdd = m_maxAdd;
                    LogDebug.Log.i("HDDStorage RunScanDSK(): change to fully scan mode, start LBA " + m_llstartAdd + " to " + m_llendAdd);
                }

                // Threshold and seek count are bounded by the scan length in LBA: a threshold of
                // 5000 over a 1000-LBA range becomes 1000. A negative threshold becomes
                // m_DefaultErrorThresh, and a negative seek count becomes the test's default.
                long tmpScanRange = m_llendAdd - m_llstartAdd;
                if (QuickSacnThreash < 0)
                {
                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Cannot start the scan process.\n"
                        + HDDStorage.str_msg_CancelLog05
                        + HDDStorage.str_title_CustomizeSet04 + ", User input: " + QuickSacnThreash + ",  Max value: " + tmpScanRange + ".\n");
                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Set the parameter of "
                        + HDDStorage.str_title_CustomizeSet04 + " to " + m_DefaultErrorThresh
                        + ".\n");
                    QuickSacnThreash = m_DefaultErrorThresh;
                }
                else if (QuickSacnThreash > tmpScanRange)
                {
                    LogDebug.Log.i("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Cannot start the scan process.\n"
                        + HDDStorage.str_msg_CancelLog05
                        + HDDStorage.str_title_CustomizeSet04 + ", User input: " + QuickSacnThreash + ",  max value (end - start): " + tmpScanRange + ".\n");
                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Set the parameter of "
                        + HDDStorage.str_title_CustomizeSet04 + " to " + tmpScanRange
                        + ".\n");
                    QuickSacnThreash = tmpScanRange;
                }

                if (SeekTime < 0)
                {
                    LogDebug.Log.i("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Cannot start the scan process.\n"
                        + HDDStorage.str_msg_CancelLog05
                        + HDDStorage.str_title_CustomizeSet06 + ", User input: " + SeekTime + ",  Max value(end - start): " + tmpScanRange + ".\n");
                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Set the parameter of "
                        + HDDStorage.str_title_CustomizeSet06 + " to " + 0
                        + ".\n");
                    SeekTime = m_DefaultSeekTimes;
                }
                else if (SeekTime > tmpScanRange)
                {
                    LogDebug.Log.i("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Cannot start the scan process.\n"
                        + HDDStorage.str_msg_CancelLog05
                        + HDDStorage.str_title_CustomizeSet06 + ", User input: " + SeekTime + ",  Max value(end - start): " + tmpScanRange + ".\n");
                    LogDebug.Log.i("HDDStorage RunScanDSK:(" + m_DeviceTypeForMulitDevice + " ):  "
                        + "Set the parameter of "
                        + HDDStorage.str_title_CustomizeSet06 + " to " + tmpScanRange
                        + ".\n");
                    SeekTime = tmpScanRange;
                }
                LogDebug.Log.i("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ):  "
                    + "After checking the validation of parameters: "
                        + str_title_CustomizeSet14 + " => " + m_llstartAdd + ", "
                        + str_title_CustomizeSet15 + " => " + m_llendAdd + ", "
                        + str_title_CustomizeSet06 + " => " + SeekTime + ", "
                        + HDDStorage.str_title_CustomizeSet04 + ": " + QuickSacnThreash + ".\n");
                #endregion

                //** When the total LBA of hard disk <= 0, We should show fail to user.
                if (m_maxAdd > 0)
                {
                    // Removing the handler before adding it keeps exactly one RunScanDSKResult
                    // subscription on the scanner.
                    scanner.FinishScanEvent -= new SurfaceScan.UpdateFinalResult(RunScanDSKResult);
                    scanner.FinishScanEvent += new SurfaceScan.UpdateFinalResult(RunScanDSKResult);
                    scanner.M_TimeoutPrompt = bday;
                    scanner.M_TimeoutValue = timeoutValue;
                    #region for debug only
                    //When DebugHDD.txt exists, only 100000 sectors are scanned so that testers can test fast.
                    if (File.Exists(Directory.GetCurrentDirectory() + "\\DebugHDD.txt"))
                    {
                        // When DebugHDD.txt exists in the current directory, the bad sector check
                        // covers at most 100000 LBAs from the start, capped at m_maxAdd.
                        switch (optName)
                        {
                            case ("Bad Sector Check"):
                                m_llendAdd = m_llstartAdd + 100000;
                                if (m_llendAdd > m_maxAdd)
                                {
                                    m_llendAdd = m_maxAdd;
                                }
                                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): enter debug mode to scan only " + m_llendAdd + "sectors.");
                                break;
                        }
                    }
                    #endregion
                    LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): now call scan function");
                    // If Scan returns false, the scanner is marked cancelled and the run is
                    // reported at once as a threshold error that names the maximum address.
                    result = scanner.Scan(m_llstartAdd, m_llendAdd, blkSize, QuickSacnThreash, SeekTime);
                    if (result == false)
                    {
                        scanner.m_b_flag_cancel = true;
                        scanner.SendProgressEvent(100, str_msg_CancelLog05 + " ( Max address: " + m_maxAdd + " )", TestProgressEventArgs.TestStatus.Failed, null);
                        LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ):  "
                            + "Cannot start the scan process.\n"
                            + HDDStorage.str_msg_CancelLog05
                            + " User input: " + QuickSacnThreash + ",  Max address: " + m_maxAdd + ".\n");
                        scanner = null;
                    }
                }
                else
                {
                    // With no maximum LBA the disk could not be read, so the run fails before any
                    // scanning.
                    scanner.SendProgressEvent(100, "Cannot start the scan process.\n"
                        + "Error happened when open the disk.\n", TestProgressEventArgs.TestStatus.Failed, null);
                    LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): Cannot start the scan process.\n"
                        + "Error happened when open the disk.\n");
                    scanner = null;
                }
                LogDebug.Log.d("HDDStorage RunScanDSK: (" + m_DeviceTypeForMulitDevice + " ): the end of RunScanDSK");
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[HDDStorage] RunScanDSK failed to run for device: " + m_DeviceTypeForMulitDevice, ex);
                if (scanner == null)
                {
                    LogDebug.Log.i("[HDDStorage] RunScanDSK(): Bad sector scanner is null");
                }
                resultString = " Exception message : ";
                if (ex.Message.Length > 0)
                {
                    resultString = resultString + "Exception catched! " + ex.Message;
                }
                if (m_TestProgressEventHandler != null)
                {
                    m_TestProgressEventHandler(this, new TestProgressEventArgs("HardDisk", m_DeviceTypeForMulitDevice, m_Name, "Bad Sector Check", 100, resultString, resultString, TestProgressEventArgs.TestStatus.Cancelled, true));
                }
            }
        }
        #endregion

        #region Common function used by multiple test items.
        /// <summary>
        /// Builds the smartctl device argument from the drive type: CSMI RAID components use
        /// "/dev/csmi&lt;raid&gt;,&lt;component&gt;", CSMI/RST single drives use controller 0 with
        /// the disk number as port, USB storage types use the prepared m_sCmdSmartctl, and all others use
        /// "/dev/pd&lt;disk number&gt;".
        /// </summary>
        private string GenerateSelfTestCommand(string command)
        {
            LogDebug.Log.i("HDD GenerateSelfTestCommand drive type = " + m_drivedetail.driveType);
            string CommandLine = string.Empty;
            if ((m_drivedetail.driveType == HDDDriveType.RAID0Component_HDD)
                || (m_drivedetail.driveType == HDDDriveType.RAID0Component_SSD))
            {
                // RAID0 HDD and SSD components are addressed through CSMI: RAID number "0",
                // component 1 and " -t short" give "smartctl /dev/csmi0,1 -t short".
                CommandLine = "smartctl /dev/csmi" + m_RaidNumber + "," + m_SSDNumber + command;
            }
            else if (m_drivedetail.driveType == HDDDriveType.HDDSCSI
                || m_drivedetail.driveType == HDDDriveType.SSDSCSI)
            {
                // SCSI drives overwrite m_RaidNumber and m_SSDNumber with controller 0 and port =
                // disk number, so drive "2" with " -c" gives "smartctl /dev/csmi0,2 -c".
                // m_DriveNumber must be numeric here.
                m_RaidNumber = "0";
                m_SSDNumber = Convert.ToInt32(m_DriveNumber);
                CommandLine = "smartctl /dev/csmi" + m_RaidNumber + "," + m_SSDNumber + command;
            }
            else if ((m_drivedetail.driveType == HDDDriveType.USBStorage_HDD)
                || (m_drivedetail.driveType == HDDDriveType.USBStorage_SSD))
            {
                // USB drives use the argument already prepared in the detail's m_sCmdSmartctl.
                CommandLine = "smartctl " + m_drivedetail.m_sCmdSmartctl + command; 
            }
            else
            {
                // All other drives use the disk index: drive "1" with " -X" gives "smartctl
                // /dev/pd1 -X".
                CommandLine = "smartctl /dev/pd" + m_DriveNumber + command;
            }
            LogDebug.Log.i("HDD GenerateSelfTestCommand args = " + CommandLine);
            return CommandLine;
        }
        #endregion
#region Drive state
        /// <summary>
        /// Will be used to check if HDD driver is unplugged while we are doing some tests
        /// </summary>
        /// <returns>return true if drive is unplugged</returns>
        public bool IsDriveUnplug()
        {
            // Starts from "unplugged" and clears it only when some Win32_DiskDrive PNPDeviceID
            // contains this drive's PNP ID, so an empty WMI list or a failed query reports the
            // drive as unplugged. The result is also stored in m_isDriveUnplugged.
            bool isUnplugged = true;
            try
            {
                LogDebug.Log.i("[" + "HDDStorageManager" + "] IsDriveUnplug(): SELECT * FROM Win32_DiskDrive");
                ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                int cnt = query.Get().Count;

                if (cnt <= 0)
                {
                    LogDebug.Log.w("[" + "HDDStorageManager" + "] IsDriveUnplug(): There is no any Hard Disk on the test platform (Because WMI return 0)");
                }
                else
                {
                    LogDebug.Log.i("[" + "HDDStorageManager" + "] IsDriveUnplug(): Create the chain of responsibility that identify disks information");

                    string pnpDeviceID = string.Empty;
                    foreach (ManagementObject drive in query.Get())
                    {
                        try
                        {
                            LogDebug.Log.i("[" + "HDDStorageManager" + "] IsDriveUnplug(): Before: filter USB type and Visual Disk");
                            pnpDeviceID = string.Empty;
                            if (drive.GetPropertyValue("PNPDeviceID") != null)
                            {
                                pnpDeviceID = drive.GetPropertyValue("PNPDeviceID").ToString();
                                LogDebug.Log.i("[" + "HDDStorageManager" + "] IsDriveUnplug(): Now split the PNPDeviceID: " + pnpDeviceID);

                                if (pnpDeviceID.Contains(m_drivedetail.m_PNPDeviceID))
                                {
                                    isUnplugged = false;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LogDebug.Log.i("[" + "HDDStorageManager" + "] IsDriveUnplug(): some error happen for the WMI entry, we continue to read the next entry, Exception => " + e.ToString());
                            continue;
                        }
                    }
                    LogDebug.Log.i("[" + "HDDStorageManager" + "] IsDriveUnplug(): Start the chain of filling table");
                }
            }
            catch (Exception e)
            {
                LogDebug.Log.e("HDDStorageManager IsDriveUnplug(): generate HDD error " + e.ToString());
            }
            return m_isDriveUnplugged = isUnplugged;
        }

        public void SetDriveUnplug()
        {
            // Marks the drive unplugged without a query; the next IsDriveUnplug call overwrites
            // the value.
            m_isDriveUnplugged = true;
        }
#endregion
    }
}
