/*
 * A disk-detail chain link that picks a smartctl device argument for each disk by one of three
 * cases and runs smartctl with "-i -c". From the text output it reads SMART support, self-test
 * support and the SSD marker. Disks matching no case are skipped, and the list then goes on to the
 * next link.
 */
using System;
using System.Collections.Generic;
using ADCommonType;
using DiagnosticPlugin;
using LogDebug;

namespace HardDisk
{
    /// <summary>
    /// Chain link: asks smartctl ("-i -c") about the disks the ATA links could not read: a USB
    /// disk that answers through SAT gets m_sCmdSmartctl ("-d sat /dev/pdN") and a USB type, an
    /// untyped disk gets HDD / SSD from the rotation rate, and SMART / self-test support is taken
    /// from the output.
    /// </summary>
    public class SMARTMonDiskInfo : DiskDetailRetriever
    {
        public DiskDetailRetriever next { get; set; }

        public void Retrieve(List<DiskDriveDetail> DiskDetailList)
        {
            foreach (DiskDriveDetail detail in DiskDetailList)
            {
                try
                {
                    string device = string.Empty;
                    // USB is tried first, whatever else is known: disk 3 runs "-d sat /dev/pd3 -i
                    // -c".
                    if (detail.driveBusType == STORAGE_BUS_TYPE.BusTypeUsb)
                    {
                        device = "-d sat /dev/pd" + detail.m_iDiskDriveNumber;
                    }
                    else if (detail.driveType == HDDDriveType.UNKNOWN && !detail.m_IsATACmdSuccessful && detail.m_iDiskDriveNumber >= 0)
                    {
                        device = "/dev/pd" + detail.m_iDiskDriveNumber;
                    }
                    else if ((detail.driveType == HDDDriveType.HDDSCSI || detail.driveType == HDDDriveType.SSDSCSI) && !detail.smart.m_IsSupportSMARTSelfTest)
                    {
                        device = "/dev/csmi0," + detail.m_iDiskDriveNumber;
                    }
                    if (device == string.Empty)
                    {
                        continue;
                    }
                    string output = new SmartctlGetDiskInfo().RunSmartctlExe(device + " -i -c");
                    ParseInfo(detail, device, output);
                }
                catch (Exception ex)
                {
                    Log.e("[SMARTMonDiskInfo] Retrieve(): Exception => " + ex.ToString());
                }
            }
            this.TrySuccessor(DiskDetailList);
        }

        public static void ParseInfo(DiskDriveDetail detail, string device, string output)
        {
            // Without the "SMART support is:" line the output is treated as unusable and the
            // detail is left unchanged.
            if (string.IsNullOrEmpty(output) || !output.Contains("SMART support is:"))
            {
                return;
            }
            bool bSSD = output.Contains("Solid State Device");
            detail.m_IsSmartEnable = output.Contains("SMART support is: Enabled");
            detail.smart.m_IsSupportSMARTInfo = detail.m_IsSmartEnable;
            detail.smart.m_IsSupportSMARTSelfTest = output.Contains("Self-test supported.");
            // The negative phrase is excluded explicitly because it also contains the positive
            // one.
            detail.smart.m_IsSupportConveyance = output.Contains("Conveyance Self-test supported.") && !output.Contains("No Conveyance Self-test supported.");
            if (detail.driveBusType == STORAGE_BUS_TYPE.BusTypeUsb)
            {
                // Only USB disks store the device argument in m_sCmdSmartctl.
                detail.m_sCmdSmartctl = device;
                detail.driveType = bSSD ? HDDDriveType.USBStorage_SSD : HDDDriveType.USBStorage_HDD;
            }
            else if (detail.driveType == HDDDriveType.UNKNOWN)
            {
                // Only an unknown type is replaced; HDDSCSI and SSDSCSI set earlier stay as they
                // are.
                detail.driveType = bSSD ? HDDDriveType.SSD : HDDDriveType.HDD;
            }
            Log.i("[SMARTMonDiskInfo] ParseInfo(): disk " + detail.m_iDiskDriveNumber + " (" + device + "): type " + detail.driveType
                + ", SMART: " + detail.smart.m_IsSupportSMARTInfo + ", self-test: " + detail.smart.m_IsSupportSMARTSelfTest);
        }
    }
}
