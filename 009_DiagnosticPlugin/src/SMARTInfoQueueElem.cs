/*
 * Reads SMART health data for a list of disks and reports the results through one event. DoWork
 * walks m_list_drivedetail, and GetSMARTDATA picks a source for each supported drive from m_method
 * or the drive type: native ATA commands, the smartctl tool run as a child process with its text
 * output parsed, or NVMe health-log queries. Each source fills a SMARTInfo with per-attribute Data
 * entries and an overall OK, Warning or Error status. StopWork sets a flag that DoWork checks
 * between drives and kills the smartctl process held in pSMARTInfoProcess. The smartctl install
 * folder is worked out from registry and WMI lookups.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Xml.Linq;

using ADCommonType;
using LogDebug;
using static LogDebug.Log;

namespace DiagnosticPlugin
{
    /// <summary>
    /// Used through DoWork and StopWork. The caller sets m_method, m_list_drivedetail and
    /// m_SMARTInfoEventHandler before DoWork runs; DoWork enumerates m_list_drivedetail, so a null
    /// list throws there. The smartctl helpers keep state in pSMARTInfoProcess and
    /// m_tmpSCSIDiskInfo, and every read overwrites both, so they hold only the most recent read.
    /// </summary>
    internal class SMARTInfoQueueElem : QueueScheduler.QueueWorker
    {
        /// <summary>
        /// Native ATA call used by ATAQuerySMARTData with a handle from CreateFile and a 512-byte
        /// buffer. On success the buffer holds the attribute table, which is walked in 12-byte
        /// entries starting at byte 2. When it returns false, ATAQuerySMARTData logs dwErr as the
        /// error code.
        /// </summary>
        [DllImport("NativeUtilities.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool ATAGetSMARTRevDriveData(IntPtr hDevice, ref byte bDriveNum, byte[] ptrRetBuf, ref ulong dwErr);

        /// <summary>
        /// Companion call that fills the same buffer with the threshold table. That table is read
        /// in the same 12-byte layout, with the id at entry byte 0 and the threshold at entry byte
        /// 1. It is called after the attribute read, so the attribute bytes are overwritten by
        /// then.
        /// </summary>
        [DllImport("NativeUtilities.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool ATAGetSMARTRevDriveThreshold(IntPtr hDevice, ref byte bDriveNum, byte[] ptrRetBuf, ref ulong dwErr);


        /// <summary>
        /// Chooses the product folder name in GetInstallPath. CheckModelType derives it from the
        /// registry or the WMI model string and may then invert it.
        /// </summary>
        public enum ModelType
        {
            Consumer = 0,
            Commercial = 1
        };

        //******************** Parsing result const***************

        const string SMARTINFO_CHECK_SMART_FUNCTION_IS_ENABLED = "SMART support is";//SMART support is: Enabled

        /// <summary>
        /// Compared for equality with the key part of a smartctl line, which is the text before the
        /// first colon, trimmed. When it matches, ParserSmartctlResult reads the minutes in
        /// brackets from the value and stores them under the routine name seen most recently.
        /// </summary>
        const string SMARTINFO_RESULT_POLLING_TIME = "recommended polling time";
        /// <summary>
        /// The three routine names are matched with Contains on colon-free lines. The match stays
        /// in enmType until the next polling-time line uses it or the next colon-free line resets
        /// it.
        /// </summary>
        const string SMARTINFO_RESULT_SHORTTIME_TEST = "Short self-test routine";
        const string SMARTINFO_RESULT_LONGTIME_TEST = "Extended self-test routine";
        const string SMARTINFO_RESULT_CONVEYANCETIME_TEST = "Conveyance self-test routine";

        /// <summary>
        /// The negative phrase contains the positive one as a substring, so ParserSmartctlResult
        /// tests for "No Conveyance" first. Otherwise a drive without conveyance support would be
        /// marked as supporting it.
        /// </summary>
        const string SMARTINFO_RESULT_CONVEYANCE_SELF_TEST_SUPPORTED = "Conveyance Self-test supported.";
        const string SMARTINFO_RESULT_NO_CONVEYANCE_SELF_TEST_SUPPORTED = "No Conveyance Self-test supported.";
        
        const string SMARTINFO_RESULT_SMART_ERROR_LOG_VERSION = "SMART Error Log Version:";

        /// <summary>
        /// Matched with Contains, so the column spacing must equal the smartctl header exactly.
        /// Finding it sets bMatch, which starts row parsing, and bAtti, which alone makes
        /// ParserSmartctlResult report success.
        /// </summary>
        const string SMARTINFO_RESULT_ATTRIBUTE_TITLE = "ID# ATTRIBUTE_NAME          FLAG     VALUE WORST THRESH TYPE      UPDATED  WHEN_FAILED RAW_VALUE";

        //******************** NVME SMART Attribylte ***************
        public const string 
            NVME_SMARTATTNAME_CRITICALWARNING_AVAILABLE_SPARE_LOW = "Critical Warning - Available Spare Space is Lower Than Threshold",
            NVME_SMARTATTNAME_CRITICALWARNING_TEMPERATURE_EXCEED_THRESHOLD = "Critical Warning -Temperature Exceed Threshold",
            NVME_SMARTATTNAME_CRITICALWARNING_RELIABILITY_DEGRADED = "Critical Warning - Drive's Reliability Degraded",
            NVME_SMARTATTNAME_CRITICALWARNING_READ_ONLY = "Critical Warning - Drive is Read Only",
            NVME_SMARTATTNAME_CRITICALWARNING_VOLATILE_MEMORY_BACKUP_DEVICE_FAILED = "Critical Warning - Volatile Memory Backup Device Failed",
            NVME_SMARTATTNAME_TEMPERATURE = "Temperature(in Celsius)",
            NVME_SMARTATTNAME_AVAILABLE_SPARE = "Available Spare (0%~100%)",
            NVME_SMARTATTNAME_AVAILABLE_SPARE_THRESHOLD = "Available Spare Threshold (0%~100%)",
            NVME_SMARTATTNAME_PERCENTAGE_USED = "Percentage Used (Estimated Life Endurance)",
            NVME_SMARTATTNAME_DATA_UNIT_READ = "Data Unit Read (in 1000 units)",
            NVME_SMARTATTNAME_DATA_UNIT_WRITTEN = "Data Unit Written (in 1000 units)",
            NVME_SMARTATTNAME_HOST_READ_COMMAND = "Host Read Commands",
            NVME_SMARTATTNAME_HOST_WRITE_COMMAND = "Host Write Commands",
            NVME_SMARTATTNAME_CONTROLLER_BUSY_TIME = "Controller Busy Time",
            NVME_SMARTATTNAME_POWER_CYCLE = "Power Cycle",
            NVME_SMARTATTNAME_POWERON_HOURS = "Power OnHours",
            NVME_SMARTATTNAME_UNSAFE_SHUTDOWNS = "Unsafe Shutdowns",
            NVME_SMARTATTNAME_MEDIAERRORS = "Media and Data Integrity Errors",
            NVME_SMARTATTNAME_ERRORINFO_LOGENTRYCOUNT = "Number of Error Information Log Entries";
        //****************** Member variables *********************

        public METHOD_GETSMARTINFO m_method;
        /// <summary>
        /// Drives to read in DoWork, in list order. Each entry's driveType decides whether the
        /// drive is queried and which source GetSMARTDATA uses. m_iDiskDriveNumber,
        /// m_iRAIDCompNumber and m_sCmdSmartctl build the device arguments.
        /// </summary>
        public List<DiskDriveDetail> m_list_drivedetail;
        private DiskDriveDetail m_currentDisk = null;
        /// <summary>
        /// Set by StopWork and read by DoWork at the start of each drive. Nothing in this class
        /// clears it, so once it is set, every later DoWork call on the same instance with a
        /// non-empty list stops before its first drive.
        /// </summary>
        private bool b_IsTimeout = false;

        /// <summary>
        /// The smartctl process started by the latest SMARTMonToolReadSmartInfo call, kept so that
        /// StopSMARTMonToolReadSmartInfo can kill it. The enable process started by
        /// SMARTMonToolEnableSMART is not stored here, so stopping does not reach it.
        /// </summary>
        private Process pSMARTInfoProcess = null;

        //define event handler
        public SMARTInfoEventHandler m_SMARTInfoEventHandler;

        /// <summary>
        /// Allow-list XML consulted by CheckSMARTDataList when an attribute row has worst and
        /// threshold both 0. The path is built from the working directory when the object is
        /// created, so a later change of working directory does not move it.
        /// </summary>
        string HDDSmartDataListFile = Directory.GetCurrentDirectory() +"\\Plugin\\HDDSmartDataLists.xml";
        /// <summary>
        /// Replaced with a fresh object at the start of each ParserSmartctlResult call and filled
        /// from the "SMART support is" lines. It therefore reflects only the last smartctl output
        /// parsed.
        /// </summary>
        public DiskSCSIInfo m_tmpSCSIDiskInfo = new DiskSCSIInfo();
        public SMARTInfoQueueElem()
        {
        }

        #region override
        //The DoWork function, now copy from SMARTInfo.cs GetSMARTData()
        public void DoWork()
        {
            // Collects only drives whose read succeeded. Unsupported and failed drives get a
            // status on their own SMARTInfo but are not added, so the event carries successes
            // only.
            List<SMARTInfo> Result_list_SMARTInfo = new List<SMARTInfo>();
            // Note sent with the event. Not-supported lines are appended to it, and a timeout
            // replaces everything in it with the timeout note.
            string result_msg = string.Empty;

            foreach (DiskDriveDetail detail in m_list_drivedetail)
            {
                // The flag is checked only here, before each drive. A read already in progress
                // runs to its end, or until StopWork kills its smartctl process. The loop then
                // breaks, the remaining drives are skipped, and result_msg becomes the timeout
                // note.
                if (b_IsTimeout)
                {
                    i("[SMARTInfoQueueElem] DoWork(): Timeout! Stop !");
                    result_msg = "\nTimeout to read smart information, please try again latter.";
                    break;
                }
                i("[SMARTInfoQueueElem] DoWork(): Start to read smart information for disk id: " + detail.m_iDiskDriveNumber + " - " + detail.m_iRAIDCompNumber);
                SMARTInfo Current_SMARTInfo = new SMARTInfo();
                // Other, RAID array and unknown drives are not queried. Only other and RAID add a
                // user-visible note, and unknown drives are skipped silently.
                if (detail.driveType == HDDDriveType.UNKNOWN || detail.driveType == HDDDriveType.OTHER || detail.driveType == HDDDriveType.RAID0Array)
                {
                    Current_SMARTInfo.enumQueryRes = QuerySMARTInfoResult.NotSupport;
                    if (detail.driveType != HDDDriveType.UNKNOWN)
                    {
                        result_msg += "\nSmart information of disk " + detail.m_ModelName + ": Not support";
                    }
                }
                else
                {
                    m_currentDisk = detail;
                    // GetSMARTDATA may replace Current_SMARTInfo through the ref parameter: the
                    // ATA and smartctl paths each assign a new SMARTInfo, while the NVMe path adds
                    // to the object passed in. The fields set below go on whichever object comes
                    // back.
                    bool bRetGetSMARTInfo = GetSMARTDATA(detail, ref Current_SMARTInfo);

                    if (bRetGetSMARTInfo == true)
                    {
                        // Copies the drive identity from detail. Type replaces the value "ide"
                        // that ParserSmartctlResult writes on its own success path.
                        Current_SMARTInfo.Model = detail.m_ModelName;
                        Current_SMARTInfo.Serial = detail.m_SerialNum;
                        Current_SMARTInfo.Type = detail.m_interface;
                        Current_SMARTInfo.enumQueryRes = QuerySMARTInfoResult.ERROR_SUCCESS;
                        Result_list_SMARTInfo.Add(Current_SMARTInfo);

                        i("[SMARTInfoQueueElem] DoWork(): Query success for disk id: " + detail.m_iDiskDriveNumber + " - " + detail.m_iRAIDCompNumber + "msg: " + result_msg);
                    }
                    else
                    {
                        if(Current_SMARTInfo != null)
                        {
                            Current_SMARTInfo.Model = detail.m_ModelName;
                            Current_SMARTInfo.Serial = detail.m_SerialNum;
                        }
                        // The FAIL status stays on this local object only; the object is not added
                        // to Result_list_SMARTInfo.
                        Current_SMARTInfo.enumQueryRes = QuerySMARTInfoResult.FAIL;
                        i("[SMARTInfoQueueElem] DoWork(): Failed to read smart information for disk id: " + detail.m_iDiskDriveNumber + " - " + detail.m_iRAIDCompNumber);
                        //Bug 35987 - [SEGV] There is a warning dialog detect device's SMART information failed showing everytime when user clicks Storage icon.
                        i("[SMARTInfoQueueElem] DoWork(): Smart information of disk " + detail.m_ModelName + ": cannot read the smart information, please try again.");
                    }
                    i("[SMARTInfoQueueElem] DoWork(): Finish reading smart information for disk id: " + detail.m_iDiskDriveNumber + " - " + detail.m_iRAIDCompNumber);
                }
            }

            //send event to SMARTInfo.cs
            if (m_SMARTInfoEventHandler != null)
            {
                i("[SMARTInfoQueueElem] DoWork(): Send progress event");
                // Any success wipes the notes. For example, with one OTHER drive and one drive
                // read successfully, the event carries one SMARTInfo and an empty message. The
                // not-support or timeout text reaches the handler only when no drive succeeds.
                if(Result_list_SMARTInfo.Count > 0)
                {
                    result_msg = string.Empty;
                }

                // Fires once per DoWork call, after all drives, and only when a handler is
                // attached; with no handler the results are dropped.
                m_SMARTInfoEventHandler(this, new SMARTInfoEvent(Result_list_SMARTInfo, result_msg));
            }
        }

        /// <summary>
        /// Returns as soon as the flag is set and the kill has been tried. It does not wait for
        /// DoWork to finish. An ATA or NVMe read in progress is not interrupted, because only the
        /// smartctl process is stopped.
        /// </summary>
        public void StopWork()
        {
            List<SMARTInfo> Retlist_SMARTInfo = new List<SMARTInfo>();
            string msg = string.Empty;
            // The flag makes DoWork stop before its next drive. Stopping the process ends the
            // smartctl read already running.
            b_IsTimeout = true;  //withen the current check, return to driver detection
            StopSMARTMonToolReadSmartInfo();
        }

        #endregion
        #region Get Smart Info main flow
        /// <summary>
        /// Reads one drive into RetSmartInfo and returns whether the read succeeded. With any
        /// m_method other than DEFAULT, that method is forced for every drive type once SMART is
        /// enabled; with DEFAULT, the drive type selects the source. Each smartctl-based source
        /// needs SMARTMonToolEnableSMART to report success first, otherwise bQuerySmart stays
        /// false. An exception from any source is caught below and the method returns false.
        /// </summary>
        public bool GetSMARTDATA(DiskDriveDetail _detail, ref SMARTInfo RetSmartInfo)
        {
            bool returnCode = false;
            bool bQuerySmart = false;
            HDDDriveType enumHDDType = _detail.driveType;
            // Scratch buffer for the native ATA calls, sized for one 512-byte SMART data block.
            // Only the ATA path fills it.
            byte[] SMARTDataBuffer = new byte[512];

            try
            {
                i("[SMARTInfoQueueElem] GetSMARTDATA(): the drive type: " + enumHDDType);
                i("[SMARTInfoQueueElem] GetSMARTDATA(): apply method: " + m_method.ToString());
                if (m_method != METHOD_GETSMARTINFO.DEFAULT)
                {
                    #region Only if apply method.
                    // For the five NVMe drive types, SMARTMonToolEnableSMART returns true without
                    // running smartctl. For OTHER and UNKNOWN it returns false, so the forced
                    // method is skipped for those two types.
                    returnCode = SMARTMonToolEnableSMART(_detail);
                    if (returnCode == true)
                    {
                        switch (m_method)
                        {
                            case METHOD_GETSMARTINFO.ATACOM:
                                // If the ATA read fails, the code waits 3 seconds and retries the
                                // same drive through smartctl. The smartctl parse assigns a new
                                // SMARTInfo, so any partial ATA result in RetSmartInfo is
                                // replaced, not merged.
                                bQuerySmart = ATAQuerySMARTData(_detail, ref SMARTDataBuffer, ref RetSmartInfo);
                                w("[***][Bug49270][SMARTInfoQueue] GetSMARTDATA(): ATAQuerySMARTData fun returns => bQuerySmart = " + bQuerySmart.ToString());
                                if (bQuerySmart == false)
                                {
                                    w("[***][Bug49270][SMARTInfoQueue] GetSMARTDATA(): => Retry! Call SMARTMonToolReadSmartInfo fun!!");
                                    Thread.Sleep(3000);
                                    bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo, false);
                                    w("[***][Bug49270][SMARTInfoQueue] GetSMARTDATA(): => bQuerySmart = " + bQuerySmart.ToString());
                                }
                                break;
                            case METHOD_GETSMARTINFO.SMARTMONTOOL:
                                bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo, false);
                                w("[SMARTInfoQueue] GetSMARTDATA(): => bQuerySmart = " + bQuerySmart.ToString());
                                break;
                            case METHOD_GETSMARTINFO.NVMECOM:
                                // NVMECOM always uses the plain health-log query with the disk
                                // number, whatever the drive type.
                                bQuerySmart = NVMEQuerySMARTData(_detail, ref RetSmartInfo, "normal");
                                break;
                            default:
                                break;
                        }
                    }
                    #endregion Only if apply method.
                }
                else
                {
                    // --------------------Query SMART INFO ------------------
                    switch (enumHDDType)
                    {
                        #region IDE HDD
                        case HDDDriveType.HDD:
                        case HDDDriveType.SSD:
                            returnCode = SMARTMonToolEnableSMART(_detail);
                            if (returnCode == true)
                            {
                                // m_IsATACmdSuccessful decides whether the native ATA path is
                                // tried first. When it is false, smartctl is used directly with no
                                // 3-second wait.
                                if (_detail.m_IsATACmdSuccessful == false)
                                {
                                    bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo, false);
                                }
                                else
                                {
                                    bQuerySmart = ATAQuerySMARTData(_detail, ref SMARTDataBuffer, ref RetSmartInfo);
                                    w("[***][Bug49270][SMARTInfoQueue] GetSMARTDATA(): ATAQuerySMARTData fun returns => bQuerySmart = " + bQuerySmart.ToString());
                                    if (bQuerySmart == false)
                                    {
                                        w("[***][Bug49270][SMARTInfoQueue] GetSMARTDATA(): => Retry! Call SMARTMonToolReadSmartInfo fun!!");
                                        Thread.Sleep(3000);
                                        bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo, false);
                                        w("[***][Bug49270][SMARTInfoQueue] GetSMARTDATA(): => bQuerySmart = " + bQuerySmart.ToString());
                                    }
                                }
                            }
                            break;
                        #endregion HDD_DRIVE_IDE
                        #region SATA HDD
                        // SCSI-type, USB and RAID-component HDD and SSD drives all go straight to
                        // smartctl after a successful enable. They differ only in the device
                        // argument that SMARTMonToolEnableSMART and SMARTMonToolReadSmartInfo
                        // build for each type.
                        case HDDDriveType.HDDSCSI:
                        case HDDDriveType.SSDSCSI:
                            returnCode = SMARTMonToolEnableSMART(_detail);
                            if (returnCode == true)
                            {
                                bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo, false);
                            }
                            break;
                        #endregion HDD_DRIVE_SATA_HDD
                        #region Not Support type(Raid type or Unknown)
                        // OTHER and UNKNOWN return false before any source runs. DoWork filters
                        // these types out, but other callers of this public method get false.
                        case HDDDriveType.OTHER:
                        case HDDDriveType.UNKNOWN:
                            return false;

                        #endregion Not Support type(Raid type or Unknown)
                        #region SCSI HDD and USB HDD
                        case HDDDriveType.USBStorage_HDD:
                        case HDDDriveType.USBStorage_SSD:
                            returnCode = SMARTMonToolEnableSMART(_detail);
                            if (returnCode == true)
                            {
                                bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo, false);
                            }
                            break;
                        #endregion SCSI HDD and USB HDD
                        #region RAID NVMe
                        case HDDDriveType.RAID0Component_HDD:
                        case HDDDriveType.RAID0Component_SSD:
                            returnCode = SMARTMonToolEnableSMART(_detail);
                            if (returnCode == true)
                            {
                                bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo, false);
                            }
                            break;
                        #endregion RAID NVMe
                        #region Intel RST NVMe
                        case HDDDriveType.RAID0Component_NVME_SSD:
                        case HDDDriveType.RAID0Component_NVME_HDD:
                            // These two types use the RAID-driver query with m_iRAIDCompNumber
                            // when the drive detail's command-success flag is true. Otherwise they
                            // use the plain health-log query with the disk number.
                            if (_detail.m_IsIntelRSTCmdSuccessful == true)
                            {
                                bQuerySmart = NVMEQuerySMARTData(_detail, ref RetSmartInfo, "IntelRSTNVMe");
                            }
                            else
                            {
                                bQuerySmart = NVMEQuerySMARTData(_detail, ref RetSmartInfo, "normal");
                            }
                            break;

                        #endregion Intel RST NVMe
                        #region Intel RAID NVMe
                        case HDDDriveType.NVME_HDD:
                        case HDDDriveType.RAID0Component_OPTANE_NVME_HDD:
                            bool bRet = true;
                            // The driver check gates the query; the initial true is replaced at
                            // once. When the check returns false, a warning is logged and
                            // bQuerySmart stays false, so the drive is reported as failed.
                            bRet = ADUtils.CheckIntelRstDriverSupport();
                            if (bRet == true)
                            {
                                bQuerySmart = NVMEQuerySMARTData(_detail, ref RetSmartInfo, "raidnvme");
                            }
                            else
                            {
                                w("[SMARTInformation]GetSMARTDATA(): Intel(R) Rapid Storage driver cannot support.");
                            }
                            break;
                        #endregion Intel RAID NVMe
                        #region Intel RAID Optane NVMe
                        case HDDDriveType.RAID0Component_OPTANE_NVME_SSD:
                            // Both the driver check and the drive's command-success flag must
                            // hold. The option passed here queries by the disk number, not by
                            // m_iRAIDCompNumber.
                            if (ADUtils.CheckIntelRstDriverSupport() && _detail.m_IsIntelRSTCmdSuccessful == true)
                            {
                                bQuerySmart = NVMEQuerySMARTData(_detail, ref RetSmartInfo, "optanenvme");
                            }
                            else
                            {
                                w("[SMARTInformation]GetSMARTDATA(): Intel(R) Rapid Storage driver cannot support.");
                            }
                            break;
                        #endregion Intel RAID Optane NVMe
                        #region not mentioned
                        // Any other type, including RAID0Array when called from outside DoWork, is
                        // read through smartctl with bGetInfo true. The device argument is
                        // /dev/csmi0,<disk number>; for example, disk 3 gives "/dev/csmi0,3 -a".
                        default:
                            returnCode = SMARTMonToolEnableSMART(_detail);
                            if (returnCode == true)
                            {
                                bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo, true);
                            }
                            break;
                            #endregion  not mentioned
                    }

                }

            }
            catch (Exception ex)
            {
                i("[SMARTInformation]GetSMARTDATA():  Exception => " + ex.ToString());
            }
            w("[SMARTInfoQueue] GetSMARTDATA(): => bQuerySmart = " + bQuerySmart.ToString());
            return bQuerySmart;
        }

        /// <summary>
        /// Stops the smartctl read and returns the result of StopSMARTMonToolReadSmartInfo. HDD,
        /// SSD, OTHER and UNKNOWN do nothing and return false; every other type, NVMe types
        /// included, goes to the kill. Only the process stored in pSMARTInfoProcess is affected.
        /// </summary>
        public bool StopGetSMARTData(HDDDriveType enumHDDType)
        {
            bool bRet = false;
            try
            {
                // --------------------Query SMART INFO ------------------
                switch (enumHDDType)
                {
                    #region Support type
                    case HDDDriveType.HDD:
                        break;
                    case HDDDriveType.SSD:
                        break;
                    case HDDDriveType.HDDSCSI:
                        bRet = StopSMARTMonToolReadSmartInfo();
                        break;
                    case HDDDriveType.SSDSCSI:
                        bRet = StopSMARTMonToolReadSmartInfo();
                        break;
                    #endregion Support type

                    #region Not Support type
                    case HDDDriveType.OTHER:
                        break;
                    case HDDDriveType.UNKNOWN:
                        break;
                    case HDDDriveType.RAID0Component_HDD:
                        bRet = StopSMARTMonToolReadSmartInfo();
                        break;
                    case HDDDriveType.RAID0Component_SSD:
                        bRet = StopSMARTMonToolReadSmartInfo();
                        break;
                    #endregion Not Support type

                    #region SCSI HDD and USB HDD
                    case HDDDriveType.USBStorage_HDD:
                        bRet = StopSMARTMonToolReadSmartInfo();
                        break;
                    case HDDDriveType.USBStorage_SSD:
                        bRet = StopSMARTMonToolReadSmartInfo();
                        break;
                    #endregion SCSI HDD and USB HDD

                    #region not mentioned
                    default:
                        bRet = StopSMARTMonToolReadSmartInfo();
                        break;
                    #endregion  not mentioned
                }
            }
            catch (Exception ex)
            {
                i("[SMARTInformation]GetSMARTDATA():  Exception => " + ex.ToString());
            }
            return bRet;
        }
        


        #endregion
        #region NVME smart query function
        /// <summary>
        /// Fills RetSMARTInfo with 19 NVMe health attributes, keyed 1 to 19, from a single
        /// health-log query, and sets its overall status. On a failed query nothing is added, the
        /// error code is logged and false is returned. RetSMARTInfo is not replaced, so the
        /// caller's object keeps whatever it had.
        /// </summary>
        private bool NVMEQuerySMARTData(DiskDriveDetail _detail, ref SMARTInfo RetSMARTInfo, String option = "normal")
        {

            bool bRet = true;
            if (_detail != null)
            {
                int driveNumber = _detail.m_iDiskDriveNumber;
                NVME.NVME_HEALTH_INFO_LOG HealthInfo = new NVME.NVME_HEALTH_INFO_LOG();
                NVME Raw_nvme = new NVME();
                int err = 0;
                // "normal" and any unrecognised option use the plain health-log query on
                // m_iDiskDriveNumber. "raidnvme" and the RAID-component option set by GetSMARTDATA
                // switch driveNumber to m_iRAIDCompNumber and use the RAID-driver query. The
                // remaining named option uses the RAID-driver query with the disk number
                // unchanged.
                if (option == "normal")
                {
                    bRet = Raw_nvme.QueryHealthInfo(driveNumber, ref HealthInfo, ref err);
                }
                else if ((option == "raidnvme") || (option == "IntelRSTNVMe"))
                {
                    driveNumber = _detail.m_iRAIDCompNumber;
                    bRet = Raw_nvme.QueryIntelRstNvmeSMART(driveNumber, ref HealthInfo, ref err);
                }
                else if (option == "optanenvme")
                {
                    bRet = Raw_nvme.QueryIntelRstNvmeSMART(driveNumber, ref HealthInfo, ref err);
                }
                else
                {
                    bRet = Raw_nvme.QueryHealthInfo(driveNumber, ref HealthInfo, ref err);
                }

                // iSMARTAtrr is both the dictionary key and the hex label in the name, and it is
                // incremented after each entry. For example, the tenth entry, Data Unit Read, has
                // key 10 and the name "(A) Data Unit Read (in 1000 units)"; the last entry has key
                // 19 and label (13).
                int iSMARTAtrr = 1;
                if (bRet)
                {
                    // Status starts at OK and is raised by the warning bits. Available-spare-low,
                    // reliability-degraded, read-only and volatile-memory-backup failure set
                    // Error. The temperature bit sets Warning only while the status is not already
                    // Error. The later Error checks run regardless, so a temperature Warning found
                    // first can still become Error.
                    RetSMARTInfo.IsOK = SMARTStatus.OK;
                    Data attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_CRITICALWARNING_AVAILABLE_SPARE_LOW);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);
                    if (Raw_nvme.isWarningAvailableSpareLow(HealthInfo) == true)
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.Error;
                    }

                    // Each warning bit is stored three ways: raw 1 or 0, text "1" or "0", and an
                    // OK/Error or OK/Warning string. The accessor on HealthInfo is called again
                    // for each of these fields.
                    attri.m_RawData = Raw_nvme.isWarningAvailableSpareLow(HealthInfo) == false ? 0 : 1;
                    attri.m_Data = Raw_nvme.isWarningAvailableSpareLow(HealthInfo) == false ? "0" : "1";
                    attri.m_IsOK = Raw_nvme.isWarningAvailableSpareLow(HealthInfo) == false ? "OK" : "Error";
                    // A value of -1 in current, worst and threshold marks that the NVMe entry has
                    // no normalised value or threshold. Every NVMe attribute here uses it.
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;


                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_CRITICALWARNING_TEMPERATURE_EXCEED_THRESHOLD);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);
                    if (Raw_nvme.isWarningTemperatureThreshold(HealthInfo) == true && RetSMARTInfo.IsOK != SMARTStatus.Error)
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.Warning;
                    }

                    attri.m_RawData = Raw_nvme.isWarningTemperatureThreshold(HealthInfo) == false ? 0 : 1;
                    attri.m_Data = Raw_nvme.isWarningTemperatureThreshold(HealthInfo) == false ? "0" : "1";
                    attri.m_IsOK = Raw_nvme.isWarningTemperatureThreshold(HealthInfo) == false ? "OK" : "Warning";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;


                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_CRITICALWARNING_RELIABILITY_DEGRADED);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);
                    if (Raw_nvme.isWarningReliabilityDegraded(HealthInfo) == true)
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.Error;
                    }

                    attri.m_RawData = Raw_nvme.isWarningReliabilityDegraded(HealthInfo) == false ? 0 : 1;
                    attri.m_Data = Raw_nvme.isWarningReliabilityDegraded(HealthInfo) == false ? "0" : "1";
                    attri.m_IsOK = Raw_nvme.isWarningReliabilityDegraded(HealthInfo) == false ? "OK" : "Error";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;


                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_CRITICALWARNING_READ_ONLY);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);
                    if (Raw_nvme.isWarningReadOnly(HealthInfo) == true)
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.Error;
                    }

                    attri.m_RawData = Raw_nvme.isWarningReadOnly(HealthInfo) == false ? 0 : 1;
                    attri.m_Data = Raw_nvme.isWarningReadOnly(HealthInfo) == false ? "0" : "1";
                    attri.m_IsOK = Raw_nvme.isWarningReadOnly(HealthInfo) == false ? "OK" : "Error";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;


                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_CRITICALWARNING_VOLATILE_MEMORY_BACKUP_DEVICE_FAILED);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);
                    if (Raw_nvme.isWarningVolatileMemoryBackupDeviceFailed(HealthInfo) == true)
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.Error;
                    }

                    attri.m_RawData = Raw_nvme.isWarningVolatileMemoryBackupDeviceFailed(HealthInfo) == false ? 0 : 1;
                    attri.m_Data = Raw_nvme.isWarningVolatileMemoryBackupDeviceFailed(HealthInfo) == false ? "0" : "1";
                    attri.m_IsOK = Raw_nvme.isWarningVolatileMemoryBackupDeviceFailed(HealthInfo) == false ? "OK" : "Error";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_TEMPERATURE);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);
                    if (Raw_nvme.isWarningTemperatureThreshold(HealthInfo) == true && RetSMARTInfo.IsOK != SMARTStatus.Error)
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.Warning;
                    }

                    // NVMe reports the composite temperature in kelvins as a 16-bit little-endian
                    // value. Subtracting 273.15 gives degrees Celsius; for example, 310 gives
                    // 36.85. The same result feeds both the number and the string.
                    attri.m_RawData = BitConverter.ToUInt16(HealthInfo.Temperature, 0) - 273.15;
                    attri.m_Data = (BitConverter.ToUInt16(HealthInfo.Temperature, 0) - 273.15).ToString();
                    attri.m_IsOK = Raw_nvme.isWarningTemperatureThreshold(HealthInfo) == false ? "OK" : "Warning";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_AVAILABLE_SPARE);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);
                    // Attributes 7 and 8 repeat the spare-low check. A low spare therefore marks
                    // three entries as Error: the warning bit, the spare value and the spare
                    // threshold.
                    if (Raw_nvme.isWarningAvailableSpareLow(HealthInfo) == true)
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.Error;
                    }

                    attri.m_RawData = HealthInfo.AvailableSpare;
                    attri.m_Data = HealthInfo.AvailableSpare.ToString();
                    attri.m_IsOK = Raw_nvme.isWarningAvailableSpareLow(HealthInfo) == false ? "OK" : "Error";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_AVAILABLE_SPARE_THRESHOLD);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);
                    if (Raw_nvme.isWarningAvailableSpareLow(HealthInfo) == true)
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.Error;
                    }

                    attri.m_RawData = HealthInfo.AvailableSpareThreshold;
                    attri.m_Data = HealthInfo.AvailableSpareThreshold.ToString();
                    attri.m_IsOK = Raw_nvme.isWarningAvailableSpareLow(HealthInfo) == false ? "OK" : "Error";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    // Percentage Used and the counters after it are informational. Their status is
                    // fixed to "OK" and they never change the overall status.
                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_PERCENTAGE_USED);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);

                    attri.m_RawData = HealthInfo.PercentageUsed;
                    attri.m_Data = HealthInfo.PercentageUsed.ToString();
                    attri.m_IsOK = "OK";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_DATA_UNIT_READ);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);

                    // The low eight bytes of each 16-byte counter field are read through ToUInt64.
                    // For example, bytes 10 27 00 ... give 0x2710, which is 10000.
                    attri.m_RawData = BitConverter.ToUInt64(HealthInfo.DataUnitRead, 0);
                    attri.m_Data = BitConverter.ToUInt64(HealthInfo.DataUnitRead, 0).ToString();
                    attri.m_IsOK = "OK";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_DATA_UNIT_WRITTEN);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);

                    attri.m_RawData = BitConverter.ToUInt64(HealthInfo.DataUnitWritten, 0);
                    attri.m_Data = BitConverter.ToUInt64(HealthInfo.DataUnitWritten, 0).ToString();
                    attri.m_IsOK = "OK";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_HOST_READ_COMMAND);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);

                    attri.m_RawData = BitConverter.ToUInt64(HealthInfo.HostReadCommands, 0);
                    attri.m_Data = BitConverter.ToUInt64(HealthInfo.HostReadCommands, 0).ToString();
                    attri.m_IsOK = "OK";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_HOST_WRITE_COMMAND);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);

                    attri.m_RawData = BitConverter.ToUInt64(HealthInfo.HostWrittenCommands, 0);
                    attri.m_Data = BitConverter.ToUInt64(HealthInfo.HostWrittenCommands, 0).ToString();
                    attri.m_IsOK = "OK";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_CONTROLLER_BUSY_TIME);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);

                    attri.m_RawData = BitConverter.ToUInt64(HealthInfo.ControllerBusyTime, 0);
                    attri.m_Data = BitConverter.ToUInt64(HealthInfo.ControllerBusyTime, 0).ToString();
                    attri.m_IsOK = "OK";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_POWER_CYCLE);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);

                    attri.m_RawData = BitConverter.ToUInt64(HealthInfo.PowerCycle, 0);
                    attri.m_Data = BitConverter.ToUInt64(HealthInfo.PowerCycle, 0).ToString();
                    attri.m_IsOK = "OK";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_POWERON_HOURS);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);

                    attri.m_RawData = BitConverter.ToUInt64(HealthInfo.PowerOnHours, 0);
                    attri.m_Data = BitConverter.ToUInt64(HealthInfo.PowerOnHours, 0).ToString();
                    attri.m_IsOK = "OK";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_UNSAFE_SHUTDOWNS);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);

                    attri.m_RawData = BitConverter.ToUInt64(HealthInfo.UnsafeShutdowns, 0);
                    attri.m_Data = BitConverter.ToUInt64(HealthInfo.UnsafeShutdowns, 0).ToString();
                    attri.m_IsOK = "OK";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_MEDIAERRORS);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);

                    attri.m_RawData = BitConverter.ToUInt64(HealthInfo.MediaErrors, 0);
                    attri.m_Data = BitConverter.ToUInt64(HealthInfo.MediaErrors, 0).ToString();
                    attri.m_IsOK = "OK";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;

                    attri = new Data("(" + iSMARTAtrr.ToString("X") + ") " + NVME_SMARTATTNAME_ERRORINFO_LOGENTRYCOUNT);
                    RetSMARTInfo.Attributes.Add(iSMARTAtrr, attri);

                    attri.m_RawData = BitConverter.ToUInt64(HealthInfo.ErrorInfoLogEntryCount, 0);
                    attri.m_Data = BitConverter.ToUInt64(HealthInfo.ErrorInfoLogEntryCount, 0).ToString();
                    attri.m_IsOK = "OK";
                    attri.m_Current = -1;
                    attri.m_Worst = -1;
                    attri.m_Threshold = -1;
                    attri.m_IsInData = true;
                    iSMARTAtrr++;
                }
                else
                {
                    LogDebug.Log.e("[SMARTInfoQueue] Get NVME SMART fail due to Error = " + err);
                }

            }
            else
            {
                LogDebug.Log.i("[SMARTInfoQueue] Get NVME SMART fail due to null parameter.");
                bRet = false;
            }

            LogDebug.Log.i("[SMARTInfoQueue] Get NVME SMART HEALTH success? " + bRet.ToString());
            return bRet;
        }
        #endregion

        #region ATAQuerySMARTData helper function
        /// <summary>
        /// Query S.M.A.R.T Attributes via DeviceIoControl to S.M.A.R.T drivers of AHCI/SATA/IDE
        /// </summary>
        /// <param name="_detail">Disk detaiLs in SMART Info</param>
        /// <param name="SMARTDataBuffer">Raw data of all S.M.A.R.T attributes returned from S.M.A.R.T drivers</param>
        /// <returns>SMART status</returns>
        private bool ATAQuerySMARTData(DiskDriveDetail _detail, ref byte[] SMARTDataBuffer, ref SMARTInfo RetSMARTInfo)
        {
            Boolean retVal = false;
            // RetSMARTInfo is replaced at once, so whatever the caller passed is discarded even if
            // both native calls fail.
            RetSMARTInfo = new SMARTInfo();
            bool bInSMART = false;
            try
            {
                HDDDriveType enumHDDType = _detail.driveType;
                string devID = _detail.m_DiskDeviceID;
                int driveIndex = _detail.m_iDiskDriveNumber;
                string vendor = _detail.m_Manufacturer;
                string model = _detail.m_ModelName;
                string fw_ver = _detail.m_FirmwareVer;

                i("[SMARTInfoQueueElem] ATAQuerySMARTData(): Start to get Device SMART Data (ATA) for => " + devID);

                #region Create Handle
                // Opens the device path in m_DiskDeviceID for reading and writing with shared
                // access. Both native calls need this handle, and it is closed after the threshold
                // step.
                IntPtr hDevice = Win32Wrapper.CreateFile(
                                                        devID,
                                                        Win32Wrapper.GENERIC_READ | Win32Wrapper.GENERIC_WRITE,
                                                        Win32Wrapper.FILE_SHARE_READ | Win32Wrapper.FILE_SHARE_WRITE,
                                                        (IntPtr)0,
                                                        Win32Wrapper.OPEN_EXISTING,
                                                        4,
                                                        IntPtr.Zero);
                #endregion

                // If the open fails, no native call is made and retVal stays false. GetSMARTDATA
                // then goes to its smartctl retry.
                if (hDevice.ToInt32() != Win32Wrapper.INVALID_HANDLE_VALUE)
                {
                    #region Attributes
                    //get S.M.A.R.T Attributes
                    ulong dwErr = 0;
                    // The native calls take the drive number as a byte. A number above 255 makes
                    // Convert.ToByte throw, and the outer catch turns that into false.
                    byte drvNum = Convert.ToByte(driveIndex);

                    Boolean _retVal = ATAGetSMARTRevDriveData(hDevice, ref drvNum, SMARTDataBuffer, ref dwErr);
                    if (_retVal == false)
                    {
                        i("[SMARTInfoQueueElem] ATAQuerySMARTData(): Run ATA Command Failed to get smart data! Error code: " + dwErr);
                    }
                    else
                    {
                        i("[SMARTInfoQueueElem] ATAQuerySMARTData(): Run ATA Command Successfully ! Get Device SMART Data.");

                        retVal = true;
                        i("[SMARTInfoQueueElem] ATAQuerySMARTData(): SMARTDataBuffer[367] = " + SMARTDataBuffer[367].ToString());
                        // The attribute table holds 30 entries of 12 bytes after a 2-byte header.
                        // For entry i the code reads the id at 12i+2, the flag byte at 12i+4,
                        // current at 12i+5, worst at 12i+6 and six raw bytes at 12i+7 to 12i+12.
                        // For example, entry 1 reads the id from byte 14, current from 17, worst
                        // from 18 and raw from 19 to 24; the last entry ends at byte 360.
                        for (int i = 0; i < 30; i++)
                        {
                            try
                            {
                                int id = SMARTDataBuffer[i * 12 + 2];
                                int flags = SMARTDataBuffer[i * 12 + 4];
                                // Bit 0 of that flag byte sets the first OK/Error text; the
                                // threshold pass below may overwrite it.
                                bool IsFailed = ((flags & 0x01) == 0x01);
                                int Current = SMARTDataBuffer[i * 12 + 5];
                                int Worst = SMARTDataBuffer[i * 12 + 6];

                                // An id of 0 marks an unused slot and is skipped.
                                if (id == 0) continue;

                                string s_AttName = string.Empty;
                                //Get Attribute Name
                                bool bAttr = SMARTInfo.GetAttName(id, vendor, enumHDDType, model, fw_ver, out s_AttName);
                                Data currAttr = new Data("(" + id.ToString("X") + ") " + s_AttName);

                                if (bAttr == true)
                                {
                                    RetSMARTInfo.Attributes.Add(id, currAttr);
                                    currAttr.m_Current = Current;
                                    currAttr.m_Worst = Worst;
                                    currAttr.m_IsOK = IsFailed == false ? "OK" : "Error";

                                    currAttr.m_IsInData = true;
                                    // bInSMART only drives the log line after the loop. If every
                                    // stored attribute has current and worst of 0, the data is
                                    // logged as invalid, but retVal stays true.
                                    if (bInSMART == false)
                                    {
                                        if (currAttr.m_Current > 0 || currAttr.m_Worst > 0)
                                        {
                                            bInSMART = true;
                                        }
                                    }
                                }

                                try
                                {
                                    int RawData3_0 = System.BitConverter.ToInt32(SMARTDataBuffer,i * 12 + 7); 
                                    double ret_RawData3_0 = 0;
                                    string ret_RawData3_0_str = string.Empty;

                                    // The six raw bytes are copied into the low end of an 8-byte
                                    // little-endian array with the top two bytes zero, for
                                    // GetRAWData to turn into a number and a string. For example,
                                    // raw bytes 10 0E 00 00 00 00 form 0x0E10, which is 3600.
                                    byte[] _4_bytes = new byte[8];
                                    _4_bytes[7] = 0;
                                    _4_bytes[6] = 0;
                                    _4_bytes[5] = SMARTDataBuffer[i * 12 + 12];
                                    _4_bytes[4] = SMARTDataBuffer[i * 12 + 11];
                                    _4_bytes[3] = SMARTDataBuffer[i * 12 + 10];
                                    _4_bytes[2] = SMARTDataBuffer[i * 12 + 9];
                                    _4_bytes[1] = SMARTDataBuffer[i * 12 + 8];
                                    _4_bytes[0] = SMARTDataBuffer[i * 12 + 7];

                                    RetSMARTInfo.GetRAWData(_4_bytes, ref ret_RawData3_0, ref ret_RawData3_0_str);
                                    currAttr.m_RawData = ret_RawData3_0;
                                    currAttr.m_Data = ret_RawData3_0_str;
                                }
                                catch (Exception ex)
                                {

                                    e("[SMARTInfoQueueElem]ATAQuerySMARTData():  Exception on parsing RAW value of attribute => " + ex.ToString());
                                }

                            }
                            catch (Exception ex)
                            {
                                e("[SMARTInfoQueueElem]ATAQuerySMARTData():  Exception on parsing attribute value => " + ex.ToString());
                            }
                        }
                        if (bInSMART == false)
                        {
                            i("[SMARTInfoQueueElem] ATAQuerySMARTData(): all current and worst value are zero, its invalid data.");
                        }
                    }
                    #endregion Attributes

                    #region Thresholds
                    //get Threshold
                    dwErr = 0;
                    // The threshold read reuses SMARTDataBuffer, so the attribute bytes are gone
                    // after this call; what was needed from them is already in Attributes. retVal
                    // becomes true if either native call succeeds. A drive whose attribute read
                    // failed but whose threshold read worked therefore counts as a success with an
                    // empty attribute map.
                    _retVal = ATAGetSMARTRevDriveThreshold(hDevice, ref drvNum, SMARTDataBuffer, ref dwErr);
                    if (_retVal == false)
                    {
                        i("[SMARTInfoQueueElem] ATAQuerySMARTData(): Run ATA Command Failed to get threshold! Error code: " + dwErr);
                    }
                    else
                    {
                        i("[SMARTInfoQueueElem] ATAQuerySMARTData(): Run ATA Command Successfully ! Get Device SMART Data. ");

                        retVal = true;

                        #region Debugging code - for simulate files
                        //FOT testing - to mock up smart info error   
                        int iSmrtErr = -1;
                        int iSmrtWar = -1;
                        try
                        {

                            string strFile = File.ReadAllText("TestSMARTInfoError.txt");
                            iSmrtErr = Convert.ToInt32(strFile);
                            i("[ATA Query SmartInfo] found debug file TestSMARTInfoError.txt, content = " + iSmrtErr);

                            strFile = File.ReadAllText("TestSMARTInfoWarning.txt");
                            iSmrtWar = Convert.ToInt32(strFile);
                            i("[ATA Query SmartInfo] found debug file TestSMARTInfoWarning.txt, content = " + iSmrtWar);
                        }
                        catch (Exception)
                        {
                            e("[ATA Query SmartInfo]  Cannot read the debug value of TestSMARTInfoError.txt, skip debugging mode ");
                        }
                        #endregion
                        // The overall status is set to OK only once the thresholds are read. If
                        // this call fails, IsOK keeps whatever the new SMARTInfo started with.
                        RetSMARTInfo.IsOK = SMARTStatus.OK;

                        for (int i = 0; i < 30; i++)
                        {
                            try
                            {
                                // The threshold table uses the same 12-byte entries: the id is at
                                // 12i+2 and the threshold at 12i+3.
                                int id = SMARTDataBuffer[i * 12 + 2];
                                int threshold = SMARTDataBuffer[i * 12 + 3];

                                if (id == 0) continue;

                                // For an id that the attribute pass did not store, this lookup
                                // fails with an exception. The catch logs it and the loop moves on
                                // to the next entry.
                                Data currAttr = RetSMARTInfo.Attributes[id];
                                currAttr.m_Threshold = threshold;
                               
                                // OK needs both current and worst above the threshold. Current
                                // above but worst below gives Warning, and current below gives
                                // Error. Equal values pass none of the tests and keep the flag-bit
                                // text. For example, current 100, worst 90 and threshold 95 give
                                // Warning; current 40 and threshold 50 give Error.
                                if (currAttr.m_Current > currAttr.m_Threshold && currAttr.m_Worst > currAttr.m_Threshold)
                                {
                                    currAttr.m_IsOK = "OK";
                                }

                                if (currAttr.m_Current > currAttr.m_Threshold && currAttr.m_Worst < currAttr.m_Threshold)
                                {
                                    LogDebug.Log.i("[SMARTInfoQueueElem]ATAQuerySMARTData(): Attribute status is Warning => attribute id: " + currAttr.m_Attribute.ToString()
                                        + ", current value: " + currAttr.m_Current + ", worst value: " + currAttr.m_Worst + ", threshold value: " + currAttr.m_Threshold
                                        + ", attribute Raw value: " + currAttr.m_RawData + ", attribute Raw value (string): " + currAttr.m_Data + ", status: " + currAttr.m_IsOK);
                                    if (RetSMARTInfo.IsOK != SMARTStatus.Error)
                                    {
                                        RetSMARTInfo.IsOK = SMARTStatus.Warning;
                                    }

                                    currAttr.m_IsOK = "Warning";
                                }
                                
                                // Error is tested last so it overrides a Warning on the same
                                // attribute. The overall status only moves up: a later attribute's
                                // Warning leaves an earlier Error in place, as the forced-warning
                                // hook below does.
                                if (currAttr.m_Current < currAttr.m_Threshold)
                                {
                                    LogDebug.Log.i("[SMARTInfoQueueElem]ATAQuerySMARTData(): Attribute status is Error => attribute id: " + currAttr.m_Attribute.ToString()
                                        + ", current value: " + currAttr.m_Current + ", worst value: " + currAttr.m_Worst + ", threshold value: " + currAttr.m_Threshold
                                        + ", attribute Raw value: " + currAttr.m_RawData + ", attribute Raw value (string): " + currAttr.m_Data + ", status: " + currAttr.m_IsOK);
                                    RetSMARTInfo.IsOK = SMARTStatus.Error;


                                    currAttr.m_IsOK = "Error";
                                }

                                #region testing purpose - simulate error / warning events
                                // The injection runs after the real tests, so a listed id is
                                // forced regardless of its values. When both files name the same
                                // id, the error file takes precedence.
                                if (iSmrtErr == id)
                                {
                                    RetSMARTInfo.IsOK = SMARTStatus.Error;
                                    currAttr.m_IsOK = "Error";
                                }
                                else if (iSmrtWar == id)
                                {
                                    if (RetSMARTInfo.IsOK != SMARTStatus.Error)
                                    {
                                        RetSMARTInfo.IsOK = SMARTStatus.Warning;
                                    }
                                    currAttr.m_IsOK = "Warning";
                                }
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                e("[SMARTInfoQueueElem]ATAQuerySMARTData():  Exception on parsing attribute value => " + ex.ToString());
                            }
                        }
                    }
                    #endregion Thresholds

                    // Reached after both reads whether they succeeded or not, so the handle is
                    // released once per successful open.
                    Win32Wrapper.CloseHandle(hDevice);
                }
                else
                {
                    e("[SMARTInfoQueueElem] ATAQuerySMARTData(): Create Device File Failed !!");
                }


            }
            catch (Exception ex)
            {
                e("[SMARTInfoQueueElem] ATAQuerySMARTData(): Error, Exception => " + ex.ToString());
                retVal = false;
            }
            return retVal;
        }
        #endregion

        #region EnableSMART

        /// <summary>
        /// Runs smartctl with "-s on" for the drive and returns true only if its output has a
        /// "SMART Enable" line without "failed". NVMe types skip smartctl and return true; OTHER
        /// and UNKNOWN return false. A failure to start or read the process is logged, and the
        /// empty output then parses to false.
        /// </summary>
        public bool SMARTMonToolEnableSMART(DiskDriveDetail _detail)
        {
            bool returnCode = true;

            string strResult = string.Empty;
            HDDDriveType enumHDDType = _detail.driveType;
            int iDriveNum = _detail.m_iDiskDriveNumber;
            int iHidePhyDiskNum = _detail.m_iRAIDCompNumber;

            try
            {
                Process pProcess = new Process();
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;
                // smartctl is expected at smartmontools\bin\smartctl.exe under the folder from
                // GetInstallPath. That call reads the registry and WMI again on every invocation.
                String path = GetInstallPath() + "\\smartmontools\\bin\\smartctl.exe";
                LogDebug.Log.e("Kai " + path);
                pProcess.StartInfo.FileName = path;
                string arguments = string.Empty;

                // Device arguments by type: HDD and SSD use /dev/pd<disk>, RAID components use
                // /dev/csmi<disk>,<component>, and USB drives use their own m_sCmdSmartctl prefix.
                // SCSI types and anything else use /dev/csmi0,<disk>. For example, HDD disk 2
                // gives "/dev/pd2 -s on", and a RAID component with disk 1 and component 3 gives
                // "/dev/csmi1,3 -s on".
                switch (enumHDDType)
                {
                    #region Support type
                    case HDDDriveType.HDD:
                    case HDDDriveType.SSD:
                        arguments = string.Format("/dev/pd{0} -s on", iDriveNum.ToString());
                        break;

                    case HDDDriveType.RAID0Component_HDD:
                    case HDDDriveType.RAID0Component_SSD:
                        arguments = string.Format("/dev/csmi{0},{1} -s on", iDriveNum.ToString(), iHidePhyDiskNum.ToString());
                        break;
                    #endregion Support type

                    #region Not Support type
                    case HDDDriveType.OTHER:
                    case HDDDriveType.UNKNOWN:
                        return false;

                    case HDDDriveType.RAID0Component_NVME_SSD:
                    case HDDDriveType.RAID0Component_NVME_HDD:
                    case HDDDriveType.NVME_HDD:
                    case HDDDriveType.RAID0Component_OPTANE_NVME_HDD:
                    case HDDDriveType.RAID0Component_OPTANE_NVME_SSD:
                        return true;

                    #endregion Not Support type

                    #region SCSI HDD and USB HDD
                    case HDDDriveType.USBStorage_HDD:
                        arguments = string.Format("{0} -s on", _detail.m_sCmdSmartctl);
                        break;
                    case HDDDriveType.USBStorage_SSD:
                        arguments = string.Format("{0} -s on", _detail.m_sCmdSmartctl);
                        break;
                    #endregion SCSI HDD and USB HDD

                    #region SSD / HDD type support "/dev/csmiX,Y"
                    case HDDDriveType.HDDSCSI:
                    case HDDDriveType.SSDSCSI:
                        arguments = string.Format("/dev/csmi{0},{1} -s on", "0", iDriveNum);
                        break;
                    #endregion SSD / HDD type support "/dev/csmiX,Y"

                    #region not mentioned
                    default:
                        arguments = string.Format("/dev/csmi{0},{1} -s on", "0", iDriveNum);
                        break;
                        #endregion  not mentioned
                }

                pProcess.StartInfo.Arguments = arguments;
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;
                pProcess.StartInfo.CreateNoWindow = true;
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;

                LogDebug.Log.e("[SMARTInfoQueue] pProcess.Start()");
                pProcess.Start();

                // Standard output is read to the end before WaitForExit, so the child cannot block
                // on a full output pipe while this thread waits for it to exit. This process
                // object is not stored, so StopSMARTMonToolReadSmartInfo cannot end it.
                strResult = pProcess.StandardOutput.ReadToEnd();
                LogDebug.Log.e("[SMARTInfoQueue] finish StandardOutput.ReadToEnd()");
                pProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[SmartctlRaidComp] Start_FindRaidCompDisk(): Error, Exception => " + ex.ToString());
            }

            //------------Start of parsing the result---------
            returnCode = ParserSmartctlEnableSMARTResult(strResult, iDriveNum, iHidePhyDiskNum);

            // The result depends only on the parsed text. An exception above leaves strResult
            // empty, and the method then returns false.
            return returnCode;
        }

        /// <summary>
        /// Scans every line. Each line containing "SMART Enable" sets the result, true unless it
        /// also contains "failed", so the last such line wins. Output with no such line, including
        /// empty output, gives false.
        /// </summary>
        private bool ParserSmartctlEnableSMARTResult(string strResult, int iDriveNum, int iHidePhyDiskNum)
        {
            bool returnCode = false;

            string[] split_by_line = strResult.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            foreach (string line in split_by_line)
            {
                bool bBreak = false;
                if (line.Contains("SMART Enable"))
                {
                    if (line.Contains("failed"))
                    {
                        returnCode = false;
                    }
                    else
                    {
                        returnCode = true;
                    }
                }

                if (bBreak == true)
                {
                    break;
                }
            }

            return returnCode;
        }
        #endregion

        #region SMART Mon Tool
        /// <summary>
        /// Returns true when no process is stored, or when the stored one was killed or had nothing
        /// to kill and was closed. It returns false when Close, or Kill with anything other than
        /// InvalidOperationException, throws. pSMARTInfoProcess still refers to the closed object
        /// afterwards.
        /// </summary>
        public bool StopSMARTMonToolReadSmartInfo()
        {
            try
            {
                if (pSMARTInfoProcess != null)
                {
                    // Kill ends a smartctl still running, so the ReadToEnd on the other thread
                    // returns. A process that has not started or has already exited throws
                    // InvalidOperationException, and there is nothing to end. Close then releases
                    // the Process object and its streams. A ReadToEnd still on the other thread
                    // may then throw, which that method catches and treats as empty output.
                    try
                    {
                        pSMARTInfoProcess.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    pSMARTInfoProcess.Close();
                }
            }
            catch (Exception ex)
            {
                e("[SMARTInformation] SMARTMonToolReadSmartInfo(): Exception ==> " + ex.ToString());
                e("[SMARTInformation] SMARTMonToolReadSmartInfo(): Failed to stop the process ");
                if (pSMARTInfoProcess != null)
                {
                    e("[SMARTInformation] SMARTMonToolReadSmartInfo(): process id: " + pSMARTInfoProcess.Id);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs "smartctl -a" for the drive and parses the full report into RetSMARTInfo through
        /// ParserSmartctlResult. It returns true when the attribute table header appeared. The
        /// process is stored in pSMARTInfoProcess before it starts, so
        /// StopSMARTMonToolReadSmartInfo can kill it while ReadToEnd is waiting.
        /// </summary>
        public bool SMARTMonToolReadSmartInfo(DiskDriveDetail _detail, ref byte[] SMARTDataBuffer, ref SMARTInfo RetSMARTInfo, bool bGetInfo=false)
        {
            bool returnCode = true;
            string strResult = string.Empty;
            HDDDriveType enumHDDType = _detail.driveType;
            string strDriveType = string.Empty;

            try
            {
                Process pProcess = new Process();
                pSMARTInfoProcess = pProcess;
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;
                String path = GetInstallPath() + "\\smartmontools\\bin\\smartctl.exe";
                LogDebug.Log.e("Kai SMARTMonToolReadSmartInfo"+path);
                pProcess.StartInfo.FileName = path;
                string arguments = string.Empty;

                // Same device mapping as in SMARTMonToolEnableSMART, but with "-a". For example,
                // SCSI disk 4 gives "/dev/csmi0,4 -a", and a USB drive uses its m_sCmdSmartctl
                // text followed by " -a".
                switch (enumHDDType)
                {
                    #region Support type
                    case HDDDriveType.HDD:
                    case HDDDriveType.SSD:
                        arguments = string.Format("/dev/pd{0} -a", _detail.m_iDiskDriveNumber.ToString());
                        break;

                    case HDDDriveType.RAID0Component_HDD:
                    case HDDDriveType.RAID0Component_SSD:
                        arguments = string.Format("/dev/csmi{0},{1} -a", _detail.m_iDiskDriveNumber.ToString(), _detail.m_iRAIDCompNumber.ToString());
                        break;
                    #endregion Support type

                    #region Not Support type
                    case HDDDriveType.OTHER:
                    case HDDDriveType.UNKNOWN:
                        // OTHER and UNKNOWN return false before the process starts, and
                        // RetSMARTInfo is left as passed in.
                        return false;
                    #endregion Not Support type

                    #region SCSI HDD and USB HDD
                    case HDDDriveType.USBStorage_HDD:
                        arguments = string.Format("{0} -a", _detail.m_sCmdSmartctl);
                        break;
                    case HDDDriveType.USBStorage_SSD:
                        arguments = string.Format("{0} -a", _detail.m_sCmdSmartctl);
                        break;			
                    #endregion SCSI HDD and USB HDD

                    #region SSD / HDD type support "/dev/csmiX,Y"
                    case HDDDriveType.HDDSCSI:
                    case HDDDriveType.SSDSCSI:
                        arguments = string.Format("/dev/csmi{0},{1} -a", "0", _detail.m_iDiskDriveNumber);
                        break;
                    #endregion SSD / HDD type support "/dev/csmiX,Y"
                    
                    #region not mentioned
                    default:
                        arguments = string.Format("/dev/csmi{0},{1} -a", "0", _detail.m_iDiskDriveNumber);
                        break;
                        #endregion  not mentioned
                }
                pProcess.StartInfo.Arguments = arguments;
                e("[SMARTInformation] SMARTMonToolReadSmartInfo(): Create a process to run smartctl.exe " + arguments);
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;
                pProcess.StartInfo.CreateNoWindow = true;

                pProcess.Start();
                LogDebug.Log.e("[SMARTInfoQueue] pProcess.Start()");
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;

                // If StopSMARTMonToolReadSmartInfo kills or closes the process during this read,
                // ReadToEnd may return early or throw. A throw is caught below and leaves
                // strResult empty; partial output is still parsed.
                strResult = pProcess.StandardOutput.ReadToEnd();
                LogDebug.Log.e("[SMARTInfoQueue] Finish StandardOutput.ReadToEnd()");
                pProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                e("[SMARTInformation] SMARTMonToolReadSmartInfo(): Error, Exception => " + ex.ToString());
            }

            //------------Start of parsing the result---------
            returnCode = ParserSmartctlResult(strResult, _detail, ref RetSMARTInfo, bGetInfo);

            return returnCode;
        }

        /// <summary>
        /// Parses the text of "smartctl -a" into a new SMARTInfo. Lines with a colon are read as
        /// key and value for the SMART support state and the self-test polling times. Colon-free
        /// lines carry routine names, conveyance support and the attribute rows that follow the
        /// header. After the scan the overall status is rebuilt from the per-attribute texts, and
        /// the method returns true only if the header was seen.
        /// </summary>
        private bool ParserSmartctlResult(string strResult, DiskDriveDetail _detail, ref SMARTInfo RetSMARTInfo, bool bGetInfo=false)
        {
            bool returnCode = false;

            SMART_Self_Test_Type enmType = SMART_Self_Test_Type.Unknown;

            m_tmpSCSIDiskInfo = new DiskSCSIInfo();
            bool bInSMART = false;

            e("[SMARTInfoQueueElem] ParserSmartctlResult(): Start to parse the result string");

            // The caller's SMARTInfo is replaced even when the parse then fails, so a failed
            // smartctl read leaves the caller with a fresh, empty object.
            RetSMARTInfo = new SMARTInfo();
            HDDDriveType enumHDDType = _detail.driveType;
            int varHddNumber = 0;
            int varHidePhyDiskNum = 0;
            
            // varHddNumber and varHidePhyDiskNum appear only in log lines. OTHER and UNKNOWN
            // return false before any parsing.
            switch(enumHDDType)
            {
                case HDDDriveType.OTHER:
                case HDDDriveType.UNKNOWN:
                    return false;

                case HDDDriveType.RAID0Component_HDD:
                case HDDDriveType.RAID0Component_SSD:
                    varHddNumber = _detail.m_iDiskDriveNumber;
                    varHidePhyDiskNum = _detail.m_iRAIDCompNumber;
                    break;

                case HDDDriveType.HDD:
                case HDDDriveType.SSD:
                case HDDDriveType.HDDSCSI:
                case HDDDriveType.SSDSCSI:
                case HDDDriveType.USBStorage_HDD:
                case HDDDriveType.USBStorage_SSD:
                    varHddNumber = 0;
                    varHidePhyDiskNum = _detail.m_iDiskDriveNumber;
                    break;
                default:
                    varHddNumber = 0;
                    varHidePhyDiskNum = _detail.m_iDiskDriveNumber;
                    break;
            }


            // Splitting on Environment.NewLine keeps empty lines as entries; the row branch skips
            // empty strings explicitly.
            string[] split_by_line = strResult.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            bool bInInfoSection = false;
            bool bAtti = false;
            bool bMatch = false;
            foreach (string line in split_by_line)
            {
                bool bBreak = false;

                // Only the first colon splits the line, so a value that contains colons stays
                // whole. A line with any colon never reaches the else branch, so it cannot be
                // parsed as an attribute row or reset enmType.
                if (line.Contains(":"))
                {
                    string[] _2split_by_column = line.Split(new char[] { ':' }, 2);
                    if (_2split_by_column.Count() == 2)
                    {
                        string column_prefix = _2split_by_column[0].Trim();
                        string column_suffix = _2split_by_column[1].Trim();
                        if (column_prefix == SMARTINFO_CHECK_SMART_FUNCTION_IS_ENABLED)
                        {
                            // An exact "Enabled" or "Disabled" sets the enabled flag. Other values
                            // set the feature-set state by substring, tested in the order
                            // Available, Unavailable, Ambiguous. The Contains tests are
                            // case-sensitive, so "Unavailable" does not match the "Available"
                            // test.
                            if (string.Compare(column_suffix, "Enabled") == 0)
                            {
                                m_tmpSCSIDiskInfo.bSMART_FeatureSet_Enabled = true;
                            }
                            else if (string.Compare(column_suffix, "Disabled") == 0)
                            {
                                m_tmpSCSIDiskInfo.bSMART_FeatureSet_Enabled = false;
                            }
                            else if (column_suffix.Contains("Available"))
                            {
                                m_tmpSCSIDiskInfo.mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.Available;
                            }
                            else if (column_suffix.Contains("Unavailable"))
                            {
                                m_tmpSCSIDiskInfo.mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.Unavailable;
                            }
                            else if (column_suffix.Contains("Ambiguous"))
                            {
                                m_tmpSCSIDiskInfo.mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.Ambiguous;
                            }
                            else
                            {
                                m_tmpSCSIDiskInfo.mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.Unknown;
                            }

                        }
                        else if (column_prefix == SMARTINFO_RESULT_POLLING_TIME)
                        {
                            // The minutes are taken from between the first "(" and the first ")"
                            // of the value. For example, "recommended polling time: (   2)
                            // minutes." gives the value "(   2) minutes.", the substring "   2"
                            // and min 2. A negative number becomes 0, and a value with no brackets
                            // gives 0.
                            i("[SMARTINfoQueueElem] ParserSmartctlResult(): now parse the time value of " + column_suffix);
                            int iBracket_1 = -1;
                            int iBracket_2 = -1;
                            iBracket_1 = column_suffix.IndexOf("(");
                            iBracket_2 = column_suffix.IndexOf(")");

                            int min = 0;
                            if (iBracket_1 >= 0 && iBracket_2 > 0 && iBracket_1 != iBracket_2)
                            {
                                string minstr = column_suffix.Substring(iBracket_1 + 1, iBracket_2 - iBracket_1 - 1);

                                // Convert.ToInt32 accepts surrounding spaces. Text that is not a
                                // number throws, and this branch has no try, so the exception
                                // passes out through SMARTMonToolReadSmartInfo to GetSMARTDATA,
                                // which reports the drive as failed.
                                min = Convert.ToInt32(minstr);
                                if (min < 0)
                                {
                                    min = 0;
                                }
                            }
                            switch (enmType)
                            {
                                case SMART_Self_Test_Type.Short:
                                    RetSMARTInfo.selfTestTime.m_iTimeShort = min;
                                    break;
                                case SMART_Self_Test_Type.Long:
                                    RetSMARTInfo.selfTestTime.m_iTimeLong = min;
                                    break;
                                case SMART_Self_Test_Type.Conveyance:
                                    RetSMARTInfo.selfTestTime.m_iTimeConveyance = min;
                                    break;
                                default:
                                    break;
                            }
                            i("[SMARTINfoQueueElem] ParserSmartctlResult(): Read expected time of " + enmType.ToString() + "( " + min + " mins )");
                            // enmType is cleared after use, so a later polling line with no
                            // routine name before it is stored in no slot.
                            enmType = SMART_Self_Test_Type.Unknown;
                        }

                    }
                }
                else
                {
                    //software console output - smartmontools-6.3-2
                    if (!bInInfoSection)
                        bInInfoSection = line.Contains("START OF INFORMATION SECTION");

                    // isSupportConveyance is set only by a line with one of the two conveyance
                    // phrases. Other colon-free lines leave it as it is.
                    if (line.Contains(SMARTINFO_RESULT_NO_CONVEYANCE_SELF_TEST_SUPPORTED))
                    {
                        RetSMARTInfo.isSupportConveyance = false;
                    }
                    else if (line.Contains(SMARTINFO_RESULT_CONVEYANCE_SELF_TEST_SUPPORTED))
                    {
                        RetSMARTInfo.isSupportConveyance = true;
                    }

                    // Every colon-free line resets enmType. A routine name therefore counts only
                    // if it is on the last colon-free line before its polling-time line.
                    enmType = SMART_Self_Test_Type.Unknown;
                    if (line.Contains(SMARTINFO_RESULT_SHORTTIME_TEST))
                    {
                        enmType = SMART_Self_Test_Type.Short;
                    }
                    else if (line.Contains(SMARTINFO_RESULT_LONGTIME_TEST))
                    {
                        enmType = SMART_Self_Test_Type.Long;
                    }
                    else if (line.Contains(SMARTINFO_RESULT_CONVEYANCETIME_TEST))
                    {
                        enmType = SMART_Self_Test_Type.Conveyance;
                    }

                    if (enmType != SMART_Self_Test_Type.Unknown)
                    {
                        i("[SMARTINfoQueueElem] ParserSmartctlResult(): we detect the time of routine tye " + enmType);
                    }

                    if (line.Contains(SMARTINFO_RESULT_SMART_ERROR_LOG_VERSION) || line.Contains("Error Counter logging not supported"))
                    {
                        bMatch = false;
                    }
                    // The header line sets bMatch, so the header itself is then tried as a row;
                    // "ID#" fails Convert.ToInt32 and the catch skips it. bAtti stays true for the
                    // rest of the parse.
                    if (line.Contains(SMARTINFO_RESULT_ATTRIBUTE_TITLE))
                    {
                        bMatch = true;
                        bAtti = true;
                    }

                    try
                    {
                        // Non-empty lines are taken as rows while bMatch is set, and the first
                        // token must be a decimal id. Lines after the table whose first word is
                        // not a number throw here and are skipped by the catch, so they add
                        // nothing.
                        if (bMatch && line != "")
                        {
                            string[] lineSplit = line.Trim().Split(new char[] { ' ' });
                            int id = Convert.ToInt32(lineSplit[0]);

                            string _attrName = string.Empty;
                            // Rows whose id GetAttName does not know are ignored entirely, and
                            // such rows do not set isSupportSMARTInfo.
                            bool bAttr = SMARTInfo.GetAttName(id, _detail.m_Manufacturer, enumHDDType, _detail.m_ModelName, _detail.m_FirmwareVer, out _attrName);
                            if (bAttr)
                            {
                                Data newAttr = new Data("(" + id.ToString("X") + ") " + _attrName);
                             
                                RetSMARTInfo.isSupportSMARTInfo = true;
                                // The columns are split from the first "0x" on, the FLAG field.
                                // For the row "  1 Raw_Read_Error_Rate 0x000f 100 100 006 Pre-fail
                                // Always - 0", the tokens are 0x000f, 100, 100, 006, Pre-fail,
                                // Always, - and 0, giving current 100, worst 100 and threshold 6.
                                // A row without "0x" makes IndexOf return -1, Substring throws,
                                // and the row is skipped.
                                int iValueStart = line.IndexOf("0x");
                                string strValue = line.Substring(iValueStart);


                                string[] lineSplit2 = strValue.TrimEnd(new char[] { }).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                newAttr.m_Current = Convert.ToInt32(lineSplit2[1]);
                                newAttr.m_Worst = Convert.ToInt32(lineSplit2[2]);
                                newAttr.m_Threshold = Convert.ToInt32(lineSplit2[3]);
                                newAttr.m_IsInData = true;

                                if (bInSMART == false)
                                {
                                    if (newAttr.m_Current > 0 || newAttr.m_Worst > 0)
                                    {
                                        bInSMART = true;
                                    }
                                }

                                // Same rules as the ATA threshold pass. Here the overall status is
                                // simply overwritten, so it ends up with the last row that set
                                // one; it is rebuilt after the loop anyway.
                                if (newAttr.m_Current > newAttr.m_Threshold && newAttr.m_Worst > newAttr.m_Threshold)
                                {
                                    newAttr.m_IsOK = "OK";
                                }
                                if (newAttr.m_Current > newAttr.m_Threshold && newAttr.m_Worst < newAttr.m_Threshold)
                                {
                                    RetSMARTInfo.IsOK = SMARTStatus.Warning;

                                    newAttr.m_IsOK = "Warning";
                                }
                                if (newAttr.m_Current < newAttr.m_Threshold)
                                {
                                    RetSMARTInfo.IsOK = SMARTStatus.Error;

                                    newAttr.m_IsOK = "Error";
                                }

                                // With worst and threshold both 0, none of the three tests above
                                // matches, so the allow list decides: a listed model and attribute
                                // give OK, anything else gives Error. For example, id 5 is looked
                                // up as "0x5".
                                if (newAttr.m_Worst == 0 && newAttr.m_Threshold == 0)
                                {
                                    //05H issue should be check.
                                    string strAttr = string.Format("0x{0:X}", id);
                                    // CheckSMARTDataList loads the XML file on every call, so each
                                    // such row reads the file again.
                                    if (CheckSMARTDataList("AllowList",
                                                           HDDSmartDataListFile,
                                                           _detail.m_ModelName,
                                                           strAttr))
                                    {
                                        newAttr.m_IsOK = "OK";
                                    }
                                    else
                                    {
                                        i("[SMARTInfoQueueElem]ATAQuerySMARTData(): Attribute status is Error => attribute id: " + newAttr.m_Attribute.ToString()
                                            + ", current value: " + newAttr.m_Current + ", worst value: " + newAttr.m_Worst + ", threshold value: " + newAttr.m_Threshold
                                            + ", attribute Raw value: " + newAttr.m_RawData + ", attribute Raw value (string): " + newAttr.m_Data + ", status: " + newAttr.m_IsOK);
                                        RetSMARTInfo.IsOK = SMARTStatus.Error;
                                        newAttr.m_IsOK = "Error";
                                    }
                                }

                                try
                                {
                                    double attribute_raws_value = 0;
                                    // For smartctl rows m_RawData is always 0; only the text in
                                    // m_Data carries the raw value.
                                    newAttr.m_RawData = attribute_raws_value;
                                    
                                    i("[SMARTInformation]ATAReadSmartInfo():  get attribute for HddNumber = " + varHidePhyDiskNum + ", id: " + id + ", current: " + newAttr.m_Current
                                        + ", worst: " + newAttr.m_Worst + ", threshold: " + newAttr.m_Threshold
                                        + ", status: " + newAttr.m_IsOK
                                        + ", attribute Raw value: " + newAttr.m_RawData
                                        + ", attribute Raw value (string): " + newAttr.m_Data);
                                    // With more than 8 tokens the raw value has several words, and
                                    // tokens 7 onward are joined with single spaces; otherwise the
                                    // last token is used. For example, "0x0022 036 045 000 Old_age
                                    // Always - 36 (Min/Max 20/45)" has 10 tokens and gives the raw
                                    // text "36 (Min/Max 20/45)".
                                    if (lineSplit2.Length > 8)
                                    {
                                        string yourstr = "";
                                        for(int i=7; i<=lineSplit2.Length-1; i++)
                                        {
                                            if(i == 7)
                                            {
                                                yourstr = lineSplit2[i];
                                            }
                                            else
                                            {
                                                yourstr = yourstr + " " + lineSplit2[i];
                                            }
                                        }
                                        newAttr.m_Data = yourstr;
                                    }
                                    else
                                    {
                                        newAttr.m_Data = lineSplit2.Last();
                                    }
                                  

                                    // The row is stored only after its raw text is set, so an
                                    // exception before this point leaves the attribute out.
                                    RetSMARTInfo.Attributes.Add(id, newAttr);
                                }
                                catch (Exception ex)
                                {
                                    i("[SMARTINfoQueueElem] ParserSmartctlResult(): Exception =>" + ex);
                                    if (lineSplit2.Last() != null)
                                    {
                                        i("[SMARTInfoQueueElem] ParserSmartctlResult(): the message to be parsed: " + line);
                                        i("[SMARTInfoQueueElem] ParserSmartctlResult(): the raw value string: " + lineSplit2.Last());
                                    }
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {   
                        i("[SMARTINfoQueueElem]ParserSmartctlResult(): Exception =>" + ex);
                        i("[SMARTINfoQueueElem]ParserSmartctlResult(): parsed message =>" + line);
                        continue;
                    }
                }

                //if continue and break exist simultaneously, continue will be ignored ,so 'break' is the last one
                if (bBreak == true)
                {

                    break;
                }
            }

            if (bInSMART == false)
            {
                i("[SMARTInfoQueueElem] ParserSmartctlResult(): all current and worst value are zero, its invalid data.");
            }

            #region Set attribute(s) checking status
            try
            {
                // Only when the header was seen is the status rebuilt. It is reset to OK, then
                // each attribute text raises it, with Error outranking Warning. The debug files
                // work as in ATAQuerySMARTData but overwrite the attribute text first. Without a
                // header, isSupportSMARTInfo is set false and the status stays as the new
                // SMARTInfo left it.
                if (bAtti == true)
                {
                    i("All attributes of SMART information has been returned.");
                    bMatch = false;
                    i("SMART info check attribute status HddNumber = " + varHddNumber);
                    // The overall status is rebuilt from the per-attribute strings, so the status
                    // set while parsing the rows is replaced here. Within this loop a later
                    // Warning leaves an earlier Error in place.
                    RetSMARTInfo.IsOK = SMARTStatus.OK;
                    // Type is set to "ide" for every drive that reaches this point; DoWork
                    // replaces it with the drive's interface on success.
                    RetSMARTInfo.Type = "ide";
                    #region For FOT Simulation - Check if need to inject error / warning
                    int iSmrtErr = -1;
                    int iSmrtWar = -1;
                    try
                    {

                        string strFile = File.ReadAllText("TestSMARTInfoError.txt");
                        iSmrtErr = Convert.ToInt32(strFile);
                        i("[SmartmontoolParseResult] found debug file TestSMARTInfoError.txt, content = " + iSmrtErr);

                        strFile = File.ReadAllText("TestSMARTInfoWarning.txt");
                        iSmrtWar = Convert.ToInt32(strFile);
                        i("[SmartmontoolParseResult] found debug file TestSMARTInfoWarning.txt, content = " + iSmrtWar);
                    }
                    catch (Exception)
                    {
                        e("[SmartmontoolParseResult]  Cannot read the debug value of TestSMARTInfoError.txt, skip debugging mode ");
                    }
                    #endregion
                    foreach (KeyValuePair<int, Data> kvp in RetSMARTInfo.Attributes)
                    {
                        if (iSmrtErr == kvp.Key)
                        {
                            kvp.Value.m_IsOK = "Error";
                        }
                        else if (iSmrtWar == kvp.Key)
                        {
                            kvp.Value.m_IsOK = "Warning";
                        }

                        #region Proceed to check the status for each attribute
                        if (kvp.Value.m_IsOK == "Error")
                        {
                            i("[SMARTInfoQueueElem]ParserSmartctlResult(): Attribute status(Error) => attribute id: " + kvp.Value.m_Attribute.ToString()
                                        + ", current value: " + kvp.Value.m_Current + ", worst value: " + kvp.Value.m_Worst + ", threshold value: " + kvp.Value.m_Threshold
                                        + ", attribute Raw value: " + kvp.Value.m_RawData + ", attribute Raw value (string): " + kvp.Value.m_Data + ", status: " + kvp.Value.m_IsOK);
                            RetSMARTInfo.IsOK = SMARTStatus.Error;
                        }

                        if (kvp.Value.m_IsOK == "Warning")
                        {
                            i("[SMARTInfoQueueElem]ParserSmartctlResult(): Attribute status(Warning) => attribute id: " + kvp.Value.m_Attribute.ToString()
                                        + ", current value: " + kvp.Value.m_Current + ", worst value: " + kvp.Value.m_Worst + ", threshold value: " + kvp.Value.m_Threshold
                                        + ", attribute Raw value: " + kvp.Value.m_RawData + ", attribute Raw value (string): " + kvp.Value.m_Data + ", status: " + kvp.Value.m_IsOK);
                            if (RetSMARTInfo.IsOK != SMARTStatus.Error)
                            {
                                RetSMARTInfo.IsOK = SMARTStatus.Warning;
                            }
                        }
                        #endregion
                    }
                }
                else
                {
                    i("[SMARTInfoQueueElem]ParserSmartctlResult():All attributes of SMART information has been returned: ");
                    RetSMARTInfo.isSupportSMARTInfo = false;
                }

                // Both branches yield bAtti, so the result is true exactly when the header line
                // was found, whatever bGetInfo is. An exception during the status rebuild returns
                // false.
                if (bGetInfo == true)
                {
                    if (bAtti == true)
                    {
                        returnCode = true;
                    }
                    else
                    {
                        returnCode = false;
                    }
                }
                else
                {
                    returnCode = bAtti;
                }
            }
            catch (Exception)
            {
                returnCode = false;
            }
            #endregion

            return returnCode;
        }
         
        // RAID matrix bug - check SmartAttrInfo.xml
        private bool CheckSMARTDataList(string list_type, string str_path, string sModelName, string sAttr)
        {
            XElement hddSmartDataListXmlFile;
            IEnumerable<XElement> HDDModelItems;
            string strTmpModeName;
            string strTmpAttr;

            try
            {
                i("SMARTInfoQueue - CheckSMARTDataList(): Check SMART Data " + list_type);
                hddSmartDataListXmlFile = XElement.Load(str_path);
                // Descendants finds list elements at any depth. A list element without a type
                // attribute makes .Value throw while the query is enumerated, and the catch turns
                // that into false even if a later list would have matched.
                HDDModelItems = from hddSmartList in hddSmartDataListXmlFile.Descendants("HDDSmartDataList")
                                where hddSmartList.Attribute("type").Value.Equals(list_type)
                                from element in hddSmartList.Elements("HDD")
                                select element;

                foreach (XElement hddModel in HDDModelItems)
                {
                    strTmpModeName = (string)hddModel.Attribute("model");
                    strTmpAttr = (string)hddModel.Attribute("attr");

                    // Matching is by substring, not equality. An entry with attr "0x5" matches
                    // sAttr "0x5" and also "0x5A", and an entry with an empty model matches every
                    // model. An HDD element missing model or attr yields null, ToLower throws, and
                    // the search ends with false.
                    if (sModelName.ToLower(CultureInfo.InvariantCulture).Contains(strTmpModeName.ToLower(CultureInfo.InvariantCulture)) &&
                        sAttr.ToLower(CultureInfo.InvariantCulture).Contains(strTmpAttr.ToLower(CultureInfo.InvariantCulture)))
                    {
                        LogDebug.Log.i("SMARTInfoQueue - CheckSMARTDataList(): Found matched model name: " + sModelName + " and attribute: " + sAttr);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("SMARTInfoQueue - CheckSMARTDataList(): load xml file fail ! " + str_path);
                LogDebug.Log.e("SMARTInfoQueue - CheckSMARTDataList(): Exception => " + ex.ToString());
                return false;
            }

            return false;
        }

        #region Path
        /// <summary>
        /// Builds the product folder under the 32-bit Program Files folder, with the brand folder
        /// first and then the product name chosen by CheckModelType. Each of the four values
        /// CheckBrand returns matches one branch after lower-casing, so a non-empty path comes
        /// back. If the Program Files variable is missing, Path.Combine throws and the smartctl
        /// callers catch it.
        /// </summary>
        public string GetInstallPath()
        {
            string brandName = CheckBrand();
            brandName = brandName.ToLower(CultureInfo.InvariantCulture);
            string SoftwareInstPath = "";
            string productName = string.Empty;

            if (CheckModelType() == ModelType.Consumer)
            {
                productName = "Care Center";
            }
            else
            {
                productName = "ControlCenter";
            }

            if (brandName == "alririo")
            {
                SoftwareInstPath = Path.Combine(ProgramFilesx86(), "Alririo\\");
                SoftwareInstPath = Path.Combine(SoftwareInstPath, productName);
                return SoftwareInstPath;
            }
            else if (brandName == "gateway")
            {
                SoftwareInstPath = Path.Combine(ProgramFilesx86(), "Gateway\\");
                SoftwareInstPath = Path.Combine(SoftwareInstPath, productName);
                return SoftwareInstPath;
            }
            else if (brandName == "calmelix bell")
            {
                SoftwareInstPath = Path.Combine(ProgramFilesx86(), "Calmelix Bell\\");
                SoftwareInstPath = Path.Combine(SoftwareInstPath, productName);
                return SoftwareInstPath;
            }
            else if (brandName == "founder")
            {
                SoftwareInstPath = Path.Combine(ProgramFilesx86(), "Founder\\");
                SoftwareInstPath = Path.Combine(SoftwareInstPath, productName);
                return SoftwareInstPath;
            }

            return SoftwareInstPath;
        }
        #endregion

        #region Check BrandName
        /// <summary>
        /// Returns one of four normalised brand values. Sources are tried in order: the 32-bit
        /// registry view key, the plain key, the WMI Win32_ComputerSystem Manufacturer, and finally
        /// a default. The first non-empty string is normalised by case-insensitive substring, and
        /// anything unmatched maps to the default brand.
        /// </summary>
        public string CheckBrand()
        {
            string brandName = string.Empty;
            Microsoft.Win32.RegistryKey subkey = null;
            try
            {
                subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\OEM\Metadata");
                if (subkey != null)
                {
                    object objBrand = subkey.GetValue("Brand");
                    if ((objBrand != null) && (objBrand is string))
                    {
                        subkey.Close();
                        brandName = (string)objBrand;
                    }
                    else
                    {
                        // The plain key is read only when the first key opens but holds no string
                        // Brand. If the first key is absent, the lookup goes straight to WMI.
                        subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Metadata");
                        if (subkey != null)
                        {
                            objBrand = subkey.GetValue("Brand");
                            if ((objBrand != null) && (objBrand is string))
                            {
                                subkey.Close();
                                brandName = (string)objBrand;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.w("[CheckBrand] read registry fail.", ex);
            }

            if (string.IsNullOrEmpty(brandName))
            {
                try
                {
                    //WMI, can't use acpi because on NB-platform are MANUFACTURER
                    ManagementObjectSearcher seacher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                    ManagementObjectCollection collection = seacher.Get();
                    foreach (ManagementObject computerSystemInfo in collection)
                    {
                        try
                        {
                            if (computerSystemInfo.GetPropertyValue("Manufacturer") != null)
                            {
                                brandName = computerSystemInfo["Manufacturer"].ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            brandName = "Alririo";
                            LogDebug.Log.e("[Check WMI] Exception on read: " + computerSystemInfo.GetPropertyValue("Manufacturer"), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    brandName = "Alririo";
                    LogDebug.Log.e("[Check WMI] Query WMI Brand information. ", ex);
                }
            }
            if (string.IsNullOrEmpty(brandName))
            {
                brandName = "Alririo";
            }

            // The substrings are checked in a fixed order, so a name containing two brand words
            // takes the first matching branch. The returned values differ in casing;
            // GetInstallPath lower-cases them before comparing.
            if (brandName.ToLowerInvariant().Contains("alririo"))
            {
                brandName = "alririo";
            }
            else if (brandName.ToLowerInvariant().Contains("gateway"))
            {
                brandName = "Gateway";
            }
            else if (brandName.ToLowerInvariant().Contains("calmelix bell"))
            {
                brandName = "Calmelix Bell";
            }
            else if (brandName.ToLowerInvariant().Contains("founder"))
            {
                brandName = "founder";
            }
            else
            {
                brandName = "alririo";
            }
            return brandName;
        }
        #endregion

        /// <summary>
        /// Decides between consumer and commercial from the registry Model value: exactly
        /// "commercial", in any case, gives Commercial, and any other non-empty value gives
        /// Consumer. With no registry value, the WMI model name is checked for four substrings.
        /// Finally, a marker file under the common application data folder inverts the answer.
        /// </summary>
        public ModelType CheckModelType()
        {
            ModelType enumReturn;
            string modelName = ModelFromReg();
            if (!string.IsNullOrEmpty(modelName))
            {
                if (modelName.ToLowerInvariant().Equals("commercial"))
                {
                    enumReturn = ModelType.Commercial;
                }
                else
                {
                    enumReturn = ModelType.Consumer;
                }
            }
            else
            {
                // model starts empty, so the WMI query always runs in this branch. Every returned
                // object overwrites model, and a read error resets it to empty.
                string model = string.Empty;
                if (string.IsNullOrEmpty(model))
                {
                    try
                    {
                        ManagementObjectSearcher seacher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                        ManagementObjectCollection collection = seacher.Get();
                        foreach (ManagementObject computerSystemInfo in collection)
                        {
                            try
                            {
                                if (computerSystemInfo.GetPropertyValue("Model") != null)
                                {
                                    model = computerSystemInfo["Model"].ToString();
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
                // The substring tests run on the lower-cased, trimmed model. "tm" matches anywhere
                // in the name, so any model containing those two letters is treated as commercial.
                // An empty model gives Consumer.
                if (model.Contains("tm") || model.Contains("travelmate") || model.Contains("veriton") || model.Contains("extensa"))
                {
                    enumReturn = ModelType.Commercial;
                }
                else
                {
                    enumReturn = ModelType.Consumer;
                }
            }

            string envcommondatapath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            envcommondatapath = envcommondatapath + @"\alririo\CareCenter\env.dat";
            // When the marker file exists, the result is swapped: Commercial becomes Consumer and
            // Consumer becomes Commercial. For example, a registry value of "commercial" with the
            // file present returns Consumer.
            if (File.Exists(envcommondatapath))
            {
                if (enumReturn == ModelType.Commercial)
                {
                    enumReturn = ModelType.Consumer;
                }
                else
                {
                    enumReturn = ModelType.Commercial;
                }
            }

            return enumReturn;
        }

        /// <summary>
        /// Returns the 32-bit Program Files folder from the environment. A 64-bit process (pointer
        /// size 8), or a 32-bit process under WOW64 where PROCESSOR_ARCHITEW6432 is set, uses
        /// ProgramFiles(x86). A 32-bit process on a 32-bit system uses ProgramFiles.
        /// </summary>
        private static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }
        /// <summary>
        /// Reads the Model string from the OEM key under HKEY_LOCAL_MACHINE. A missing key leaves
        /// the empty string, and a missing value gives null. A non-string value makes the cast
        /// throw; the empty catch swallows it and the empty string is returned. CheckModelType
        /// treats null and empty alike.
        /// </summary>
        private string ModelFromReg()
        {
            string strKeyPath = @"SOFTWARE\OEM\CareCenter";
            string modelName = string.Empty;	
            try
            {
				using (Microsoft.Win32.RegistryKey subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strKeyPath, false))
                {
                    if (subkey != null)
                        modelName = (string)subkey.GetValue("Model");
                }
            }
            catch
            {
            }
            return modelName;
        }
        #endregion
    }
}
