/*
 * Shared SMART types. A delegate carries a source object and a SMARTInfoEvent, and three structs
 * group per-device SMART and wear-level support flags and self-test execution times. Enums name
 * the feature-set availability, the OK/Warning/Error check result and smartctl command variants.
 */
using ADCommonType;
using System.Management;


namespace ADCommonType
{
    /// <summary>
    /// 建立 SMART 物件的事件委派
    /// </summary>
    public delegate void SMARTInfoEventHandler(object source, SMARTInfoEvent e);

    public struct supportSMART
    {
        public bool m_IsSupportSMARTInfo;
        public bool m_IsSupportSMARTSelfTest;
        public bool m_IsSupportConveyance;

    }
    public struct supportWearLevelTest
    {
        public bool m_IsSupportWearLevel;
        public bool m_IsSupportSMARTWearLevel;

    }
    public struct SMARTSelfTestExeTime
    {
        public int m_iTimeShort;
        public int m_iTimeLong;
        public int m_iTimeConveyance;
 
    }



    /// <summary>
    /// Implicitly numbered 0–3, so Unknown is the default value.
    /// </summary>
    public enum SMART_FEATURE_SET_STATE
    {
        Unknown,
        Unavailable,
        Available,
        Ambiguous
    }

    /// <summary>
    /// 檢查 SMART 結果狀態：OK、Warning、Error、None
    /// </summary>
    public enum SMARTStatus
    {
        None,
        OK,
        Warning,
        Error
    }
    public enum SmartctlCmdType
    {
        /// <summary>
        /// Implicit numbering starts here at 0, so a default-initialized value is cmd_dev_csmi0
        /// rather than cmd_unknown, which is 6.
        /// </summary>
        cmd_dev_csmi0,
        cmd_dev_pdN,
        cmd_d_ata_dev_pdN,
        cmd_d_scsi_dev_pdN,
        cmd_d_usb_sat_pdN,
        cmd_d_auto_dev_pdN,
        cmd_unknown
    }

}
