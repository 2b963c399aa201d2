/*
 * Classifies a storage device by interface and media. UNKNOWN is zero, so a field that was never
 * set reads as UNKNOWN.
 */
namespace ADCommonType
{
    public enum HDDDriveType
    {
        HDD = 0x01,
        SSD = 0x02,
        EMMC = 0X03,
        RAID0Array = 0X04,

        /// <summary>
        /// These are hex: 0X010 is 16 and 0X011 is 17. Together with NVME at 0x12–0x13 and the
        /// decimal 20–23 below, the values run 16 to 23 with no collisions.
        /// </summary>
        RAID0Component_HDD = 0X010,
        RAID0Component_SSD = 0X011,
        HDDSCSI = 0x06,
        SSDSCSI = 0x07,
        USBStorage_HDD = 0x08,
        USBStorage_SSD = 0x09,
        NVME_HDD = 0x12,
        NVME_SSD = 0x13,

        RAID0Component_NVME_HDD = 20,
        RAID0Component_NVME_SSD = 21,
        RAID0Component_OPTANE_NVME_SSD = 22,
        RAID0Component_OPTANE_NVME_HDD = 23,

        UFS = 0x20,
        OTHER = 255,
        UNKNOWN = 0
    }
}
