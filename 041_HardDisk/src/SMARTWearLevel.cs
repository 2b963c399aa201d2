/*
 * Sets each disk's SMART wear-level support flag, then hands the list to the next retriever. Only
 * the five listed drive types can be marked as supporting it, and only when m_IsIntel is true and
 * the SMART attribute with key 233 holds data. Every other disk is set to false.
 */
using ADCommonType;
using LogDebug;
using System.Collections.Generic;

namespace HardDisk
{
    /// <summary>
    /// 
    /// Get the smart basic item wear level
    /// 
    /// </summary>
    public class SMARTWearLevel : DiskDetailRetriever
    {
        public DiskDetailRetriever next { get; set; }
        public SMARTWearLevel() { }
        public void Retrieve(List<DiskDriveDetail> DiskDetailList)
        {
            foreach (DiskDriveDetail diskDetail in DiskDetailList)
            {
                if (diskDetail.driveType == HDDDriveType.SSD || diskDetail.driveType == HDDDriveType.OTHER || diskDetail.driveType == HDDDriveType.RAID0Component_HDD || diskDetail.driveType == HDDDriveType.RAID0Component_SSD || diskDetail.driveType == HDDDriveType.EMMC)
                {
                    if (diskDetail.m_IsIntel == false)
                    {
                        diskDetail.wearLevel.m_IsSupportSMARTWearLevel = false;
                        continue;
                    }
                    else
                    {
                        // This reads the SMARTInfo copied in by GetSMARTResult. Nothing here
                        // catches exceptions, so a throw for any disk ends Retrieve before
                        // TrySuccessor.
                        Data data = diskDetail.smartInfo.Attributes[233];
                        if (data != null && data.HasData)
                        {
                            diskDetail.wearLevel.m_IsSupportSMARTWearLevel = true;
                        }
                        else
                        {
                            diskDetail.wearLevel.m_IsSupportSMARTWearLevel = false;
                        }

                    }
                }
                else
                {
                    diskDetail.wearLevel.m_IsSupportSMARTWearLevel = false;
                }
            }

            this.TrySuccessor(DiskDetailList);
        }
    }
}
