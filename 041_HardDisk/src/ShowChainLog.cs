/*
 * Builds a readable summary of each disk from the fields earlier retrievers filled, stores it in
 * the disk's m_log and passes the list on. TrySuccessor is defined here as an extension on
 * DiskDetailRetriever, and every link calls it at the end to invoke the next link's Retrieve with
 * the same list. The chain's order is therefore set by the next properties. Exceptions are caught
 * per disk, so one disk's failure leaves its m_log unchanged without stopping the others.
 */
using ADCommonType;
using LogDebug;
using System;
using System.Collections.Generic;

namespace HardDisk
{
    /// <summary>
    /// 
    /// Show the log info
    /// 
    /// </summary>
    public class ShowChainLog : DiskDetailRetriever
    {
        public DiskDetailRetriever next { get; set; }

        public void Retrieve(List<DiskDriveDetail> DiskDetailList)
        {
            foreach (DiskDriveDetail diskDetail in DiskDetailList)
            {
                string log = "";
                Log.v("[####3] diskDetail.m_SerialNum = " + diskDetail.m_SerialNum);
                try
                {
                    Log.i("[ShowChainLog] Retrieve(): Now export the log using the information filled by chain: " + diskDetail.m_ModelName + "( SN: " + diskDetail.m_SerialNum + ", FW: " + diskDetail.m_FirmwareVer + ") ");
                    // RAID components get a suffix, so drive 2, component 1 reads "disk id 2-1".
                    log += "The Disk information for disk id " + diskDetail.m_iDiskDriveNumber;
                    if (diskDetail.driveType == HDDDriveType.RAID0Component_SSD || diskDetail.driveType == HDDDriveType.RAID0Component_HDD)
                    {
                        log += "-" + diskDetail.m_iRAIDCompNumber;
                    }
                    log += "\n" + "Disk type: " + diskDetail.driveType + "\n" + "Bus type: " + diskDetail.driveBusType + "\n" + "Model number: " + diskDetail.m_ModelName + "\n" + "Serial number: " + diskDetail.m_SerialNum + "\n" + "Firmware version: " + diskDetail.m_FirmwareVer;
                    // The rotation rate is added only when the disk is flagged as reporting one.
                    if (diskDetail.m_bSupportRotation) { log += "\n" + "Rotation rate: " + diskDetail.rotationRate + " rpm "; }

                    if (diskDetail.m_IsSmartEnable)
                    {
                        log += "\n" + "SMART feature set enabled/disabled : " + "enabled ";
                    }
                    else
                    {
                        log += "\n" + "SMART feature set enabled/disabled : " + "disabled ";
                    }

                    if (diskDetail.smart.m_IsSupportSMARTSelfTest)
                    {
                        log += "\n" + "Short/Long SMART Self-Test : " + "support ";

                        // The conveyance line is nested in the self-test branch, so without
                        // short/long support no conveyance line appears.
                        if (diskDetail.smart.m_IsSupportConveyance)
                        {
                            log += "\n" + "Conveyance SMART Self-Test : " + "support ";
                        }
                        else
                        {
                            log += "\n" + "Conveyance SMART Self-Test : " + "not support ";
                        }
                    }
                    else
                    {
                        log += "\n" + "Short/Long SMART Self-Test : " + "not support ";
                    }

	                // This catch is separate so that missing SMART data, such as a null smartInfo
	                // on a disk no result matched, drops only the status and attribute lines. The
	                // rest of the summary is still built.
	                try
	                {
                        log += "\n" + "Smart status: " + diskDetail.smartInfo.IsOK;

                        foreach (KeyValuePair<int, Data> item in diskDetail.smartInfo.Attributes)
                        {
                            // Only entries with data are listed, each as a block of id, current,
                            // worst, threshold and status.
                            if (item.Value != null && item.Value.HasData)
                            {
                                log += "\n\n" + " AttId: " + item.Value.m_Attribute + "\n Current Value: " + item.Value.m_Current + "\n Worst Value: " + item.Value.m_Worst + "\n Threshold: " + item.Value.m_Threshold + "\n Status: " + item.Value.m_IsOK;
                                Log.i("[ShowChainLog] Retrieve(): " + item.Value.m_Attribute + " : " + item.Value.m_Current + ", " + item.Value.m_Worst + ", " + item.Value.m_Threshold + ", " + item.Value.m_IsOK);
                            }
                        }
		            }
		            catch(Exception exp)
		            {
                        Log.e("[ShowChainLog] Retrieve():  Exception on parsing attribute value => " + exp.ToString());
		            }

                    if (diskDetail.driveType == HDDDriveType.SSD)
                    {
                        log += "\n" + "Wear Level support: " + diskDetail.wearLevel.m_IsSupportWearLevel;
                    }
                    // These are the same five drive types that SMARTWearLevel evaluates, so the
                    // flag printed is the one it set.
                    if (diskDetail.driveType == HDDDriveType.SSD || diskDetail.driveType == HDDDriveType.OTHER || diskDetail.driveType == HDDDriveType.RAID0Component_HDD || diskDetail.driveType == HDDDriveType.RAID0Component_SSD || diskDetail.driveType == HDDDriveType.EMMC)
                    {
                        log += "\n" + "SMART Wear Level support: " + diskDetail.wearLevel.m_IsSupportSMARTWearLevel;
                    }
                    // Follows the codes WMISMARTInfoCheck writes: 0 means not supported, 1 means
                    // supported, and any other value is shown as WMI being unusable.
                    if (diskDetail.m_iWMISMARTInfoSupport == 0)
                    {
                        log += "\n" + "WMI query smart information: " + "Not support";
                    }
                    else if (diskDetail.m_iWMISMARTInfoSupport == 1)
                    {
                        log += "\n" + "WMI query smart information: " + "Support";
                    }
                    else
                    {
                        log += "\n" + "WMI query smart information: " + "Cannot use WMI";
                    }
                    // m_log is assigned only after the whole text is built, so an exception above
                    // leaves it as it was.
                    diskDetail.m_log = log;
                }
                catch (Exception exp)
                {
                    Log.i("[ShowChainLog] Retrieve(): Exception ==> " + exp.ToString());
                }
            }
            this.TrySuccessor(DiskDetailList);
        }
    }
    internal static class DiskDetailExtension
    {
        /// <summary>
        /// Each link's Retrieve ends here. With a null next the chain stops and only a console line
        /// is written.
        /// </summary>
        public static void TrySuccessor(this DiskDetailRetriever current, List<DiskDriveDetail> DiskDetailList)
        {
            if (current.next != null)
            {
                current.next.Retrieve(DiskDetailList);
            }
            else
            {
                Console.WriteLine("Amount invalid, no approval given");
            }
        }
    }
}
