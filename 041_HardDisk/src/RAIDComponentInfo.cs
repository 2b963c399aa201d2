using LogDebug;
using ADCommonType;

namespace HardDisk
{
    public class RAIDComponentInfo
    {
        /// <summary>
        /// Starts with no component number; callers fill in the port index or NVMe index once a
        /// disk is actually found.
        /// </summary>
        public RAIDComponentInfo(int RaidArrayDriveNum)
        {
            iRAIDArrayDrive_Number = RaidArrayDriveNum;
            iRAIDComp_Number = -1;
        }
        //Drive Num of RAID array
        public int iRAIDArrayDrive_Number;
        //Drive Num of component drive of RAID array
        public int iRAIDComp_Number;

        //If Device Rotation is false, device is SSD
        public bool bSupportRotation;

        /// <summary>
        /// Set only when the health-monitoring line says neither "Enabled" nor "Disabled";
        /// otherwise it keeps its default.
        /// </summary>
        public SMART_FEATURE_SET_STATE mSMART_FeatureSet_State;
        public bool bSMART_FeatureSet_Enabled;
        public string sDeviceModel = string.Empty;
        public string sSerialNumber = string.Empty;
        public string sFirmwareVersion = string.Empty;
        public string sDiskDeviceID = string.Empty;
        /// <summary>
        /// Set only for disks found through the NVMe identity query, never by the port scan.
        /// </summary>
        public bool bNvmeSupport;
    }
}
