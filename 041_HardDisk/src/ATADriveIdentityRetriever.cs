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
        private const uint SMART_RCV_DRIVE_DATA = 0x0007C088;
        private const byte ID_CMD = 0xEC;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, byte[] lpInBuffer, int nInBufferSize,
            byte[] lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, IntPtr lpOverlapped);

        public DiskDetailRetriever next { get; set; }

        public void Retrieve(List<DiskDriveDetail> DiskDetailList)
        {
            foreach (DiskDriveDetail detail in DiskDetailList)
            {
                if (detail.driveType != HDDDriveType.UNKNOWN || string.IsNullOrEmpty(detail.m_DiskDeviceID))
                {
                    continue;
                }
                try
                {
                    IdentifyDeviceResult result = new IdentifyDeviceResult();
                    detail.m_IsATACmdSuccessful = GetATAIdentifyInfo(detail.m_DiskDeviceID, ref result);
                    Log.i("[ATADriveIdentityRetriever] Retrieve(): " + detail.m_DiskDeviceID + " ATA identify: " + detail.m_IsATACmdSuccessful);
                    if (detail.m_IsATACmdSuccessful)
                    {
                        detail.rotationRate = result.RotationRate;
                        detail.m_bSupportRotation = result.RotationRate != 1;
                        detail.m_IsSmartEnable = result.SMARTEnabled;
                        detail.smart.m_IsSupportSMARTInfo = result.SMARTSupported;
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
            this.TrySuccessor(DiskDetailList);
        }

        /// <summary>
        /// IDENTIFY DEVICE of a drive ("\\.\PHYSICALDRIVEn") through the SMART driver interface.
        /// </summary>
        public bool GetATAIdentifyInfo(string deviceId, ref IdentifyDeviceResult result)
        {
            IntPtr hDevice = Win32Wrapper.CreateFile(deviceId, Win32Wrapper.GENERIC_READ | Win32Wrapper.GENERIC_WRITE,
                Win32Wrapper.FILE_SHARE_READ | Win32Wrapper.FILE_SHARE_WRITE, IntPtr.Zero, Win32Wrapper.OPEN_EXISTING, 0, IntPtr.Zero);
            if (hDevice == new IntPtr(Win32Wrapper.INVALID_HANDLE_VALUE))
            {
                Log.e("[ATADriveIdentityRetriever] GetATAIdentifyInfo(): open " + deviceId + " fail, error = " + Marshal.GetLastWin32Error());
                return false;
            }
            try
            {
                int driveNumber = 0;
                int.TryParse(deviceId.Substring(deviceId.ToUpperInvariant().LastIndexOf("DRIVE") + 5), out driveNumber);
                // SENDCMDINPARAMS in, SENDCMDOUTPARAMS (16 bytes) + 512 bytes identify data out
                byte[] inBuf = new byte[32];
                BitConverter.GetBytes(512).CopyTo(inBuf, 0);
                inBuf[5] = 1;
                inBuf[6] = 1;
                inBuf[10] = (byte)(0xA0 | ((driveNumber & 1) << 4));
                inBuf[11] = ID_CMD;
                inBuf[12] = (byte)driveNumber;
                byte[] outBuf = new byte[16 + 512];
                int returned = 0;
                if (!DeviceIoControl(hDevice, SMART_RCV_DRIVE_DATA, inBuf, inBuf.Length, outBuf, outBuf.Length, ref returned, IntPtr.Zero))
                {
                    Log.e("[ATADriveIdentityRetriever] GetATAIdentifyInfo(): SMART_RCV_DRIVE_DATA fail, error = " + Marshal.GetLastWin32Error());
                    return false;
                }
                result = IdentifyDeviceResult.Parse(outBuf, 16);
                return true;
            }
            finally
            {
                Win32Wrapper.CloseHandle(hDevice);
            }
        }
    }
}
