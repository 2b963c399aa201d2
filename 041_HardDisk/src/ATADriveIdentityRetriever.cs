/*
 * One link of a disk-detail chain. For each disk that is still untyped and has a device path, it
 * sends ATA IDENTIFY DEVICE and records whether that worked. From the parsed result it fills the
 * SMART flags, the rotation rate, a missing firmware revision and the drive type, then passes the
 * whole list to the next link. An exception on one disk is logged and the loop moves on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ADCommonType;
using DiagnosticPlugin;
using LogDebug;

namespace HardDisk
{
    /// <summary>
    /// Chain link: ATA IDENTIFY DEVICE (SMART_RCV_DRIVE_DATA, ID_CMD) for the disks that the
    /// RAID link left without a type; sets m_IsATACmdSuccessful, the rotation rate and HDD / SSD
    /// (HDDSCSI / SSDSCSI under an Intel SCSI adapter).
    /// </summary>
    public class ATADriveIdentityRetriever : DiskDetailRetriever
    {
        private const byte ID_CMD = 0xEC;

        public DiskDetailRetriever next { get; set; }

        public void Retrieve(List<DiskDriveDetail> DiskDetailList)
        {
            foreach (DiskDriveDetail detail in DiskDetailList)
            {
                // Disks typed by an earlier link, or with no device path to open, are left
                // untouched.
                if (detail.driveType != HDDDriveType.UNKNOWN || string.IsNullOrEmpty(detail.m_DiskDeviceID))
                {
                    continue;
                }
                try
                {
                    IdentifyDeviceResult result = new IdentifyDeviceResult();
                    // Later links, such as the SMART capability reader and the smartctl link, use
                    // m_IsATACmdSuccessful to choose which disks to query.
                    detail.m_IsATACmdSuccessful = GetATAIdentifyInfo(detail.m_DiskDeviceID, ref result);
                    Log.i("[ATADriveIdentityRetriever] Retrieve(): " + detail.m_DiskDeviceID + " ATA identify: " + detail.m_IsATACmdSuccessful);
                    if (detail.m_IsATACmdSuccessful)
                    {
                        detail.rotationRate = result.RotationRate;
                        // Any rate other than 1 counts as rotation support, so a drive reporting 0
                        // is also marked true.
                        detail.m_bSupportRotation = result.RotationRate != 1;
                        detail.m_IsSmartEnable = result.SMARTEnabled;
                        detail.smart.m_IsSupportSMARTInfo = result.SMARTSupported;
                        // A firmware revision already found by an earlier link is kept.
                        if (string.IsNullOrEmpty(detail.m_FirmwareVer))
                        {
                            detail.m_FirmwareVer = result.FirmwareRevision;
                        }
                        // rotation rate 1 = non-rotating media
                        if (detail.m_IsUnderIntelScsiAdapter)
                        {
                            detail.driveType = result.RotationRate == 1 ? HDDDriveType.SSDSCSI : HDDDriveType.HDDSCSI;
                        }
                        else
                        {
                            detail.driveType = result.RotationRate == 1 ? HDDDriveType.SSD : HDDDriveType.HDD;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.e("[ATADriveIdentityRetriever] Retrieve(): Exception => " + ex.ToString());
                }
            }
            // Runs after every disk, whatever happened to it, so the list reaches the next link.
            this.TrySuccessor(DiskDetailList);
        }

        /// <summary>
        /// IDENTIFY DEVICE of a drive ("\\.\PHYSICALDRIVEn") through the SMART driver interface.
        /// </summary>
        public bool GetATAIdentifyInfo(string deviceId, ref IdentifyDeviceResult result)
        {
            IntPtr hDevice = Win32Wrapper.OpenDevice(deviceId);
            if (hDevice == new IntPtr(Win32Wrapper.INVALID_HANDLE_VALUE))
            {
                Log.e("[ATADriveIdentityRetriever] GetATAIdentifyInfo(): open " + deviceId + " fail, error = " + Marshal.GetLastWin32Error());
                return false;
            }
            try
            {
                int driveNumber = 0;
                // Takes the text after the last "DRIVE": "\\.\PHYSICALDRIVE2" gives 2. If that
                // text does not parse, TryParse leaves 0.
                int.TryParse(deviceId.Substring(deviceId.ToUpperInvariant().LastIndexOf("DRIVE") + 5), out driveNumber);
                // SENDCMDOUTPARAMS (16 bytes) + 512 bytes identify data
                byte[] outBuf = new byte[16 + 512];
                if (!ATACommand.SmartRcvDriveData(hDevice, driveNumber, 0, 0, 0, ID_CMD, outBuf))
                {
                    Log.e("[ATADriveIdentityRetriever] GetATAIdentifyInfo(): SMART_RCV_DRIVE_DATA fail, error = " + Marshal.GetLastWin32Error());
                    return false;
                }
                result = IdentifyDeviceResult.Parse(outBuf, 16);
                return true;
            }
            finally
            {
                // Runs on every path after a successful open, including a failed command or a
                // parse exception, so the handle is closed each time.
                Win32Wrapper.CloseHandle(hDevice);
            }
        }
    }
}
