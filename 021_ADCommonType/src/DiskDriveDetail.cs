using System.Collections.Generic;

namespace ADCommonType
{
    /// <summary>
    /// One physical disk (or RAID component) as the HardDisk detail chain fills it in: identity
    /// from WMI, drive/bus type, the command paths that worked, and SMART / wear-level support.
    /// </summary>
    public class DiskDriveDetail
    {
        public HDDDriveType driveType = HDDDriveType.UNKNOWN;
        public STORAGE_BUS_TYPE driveBusType = STORAGE_BUS_TYPE.BusTypeUnknown;

        public string m_DiskDeviceID = string.Empty;
        public string m_PNPDeviceID = string.Empty;
        public string m_HWIDs = string.Empty;
        public string m_DriverVersion = string.Empty;
        public int m_iDiskDriveNumber = -1;
        public int m_iRAIDCompNumber = -1;
        public int m_ScsiTargetID = -1;
        public string m_RAID0Parent = string.Empty;

        public string m_ModelName = string.Empty;
        public string m_SerialNum = string.Empty;
        public string m_WMISerialNumber = string.Empty;
        public string m_FirmwareVer = string.Empty;
        public string m_Manufacturer = string.Empty;
        public string m_Size = string.Empty;
        public string m_interface = string.Empty;
        public string m_sCmdSmartctl = string.Empty;
        public string m_Vender = string.Empty;
        public string m_Product = string.Empty;
        public string m_log = string.Empty;

        public int rotationRate = -1;
        public bool m_bSupportRotation = false;
        public bool m_IsIntel = false;
        public bool m_IsUnderIntelScsiAdapter = false;
        public bool m_IsATACmdSuccessful = false;
        public bool m_IsIntelRSTCmdSuccessful = false;
        public bool m_IsStandardNVMeCmdSuccessful = false;
        public bool m_IsSmartEnable = false;
        /// <summary>
        /// 1: WMI reports SMART data, 0: it does not, -1: not checked.
        /// </summary>
        public int m_iWMISMARTInfoSupport = -1;

        public supportSMART smart;
        public SMARTSelfTestExeTime smartTime;
        public supportWearLevelTest wearLevel;
        public SMARTInfo smartInfo = null;
    }
}
