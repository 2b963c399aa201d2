/*
 * Sends ATA commands to physical drives through DeviceIoControl on handles that are closed in
 * finally on every path. IDENTIFY DEVICE goes out as a hand-built ATA_PASS_THROUGH_EX buffer, and
 * IdentifyDeviceResult.Parse decodes the 512 bytes that follow its header. Self-test progress
 * comes from byte 363 of the SMART data, read either through SMARTInfoQueueElem or through
 * SMART_RCV_DRIVE_DATA. SetProgress turns that byte into status and percent. A status of -1 with
 * an Error_Code means the data could not be read.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ADCommonType;
using LogDebug;

namespace DiagnosticPlugin
{
    /// <summary>
    /// What IDENTIFY DEVICE tells about an ATA drive.
    /// </summary>
    public class IdentifyDeviceResult
    {
        public string ModelName = string.Empty;
        public string SerialNumber = string.Empty;
        public string FirmwareRevision = string.Empty;
        public int RotationRate = 0;
        public bool SMARTSupported = false;
        public bool SMARTEnabled = false;
        public bool SelfTestSupported = false;
        public bool SecurityLocked = false;

        /// <summary>
        /// Reads the 512-byte IDENTIFY DEVICE data (ATA words are little-endian, strings have
        /// their two bytes per word swapped).
        /// </summary>
        public static IdentifyDeviceResult Parse(byte[] data, int offset)
        {
            IdentifyDeviceResult result = new IdentifyDeviceResult();
            // Word offsets are doubled into byte offsets, e.g. word 10 starts at byte 20 after
            // offset.
            result.SerialNumber = AtaString(data, offset + 10 * 2, 20);
            result.FirmwareRevision = AtaString(data, offset + 23 * 2, 8);
            result.ModelName = AtaString(data, offset + 27 * 2, 40);
            // The reads reach word 217, so data must hold at least offset + 436 bytes.
            int word82 = BitConverter.ToUInt16(data, offset + 82 * 2);
            int word84 = BitConverter.ToUInt16(data, offset + 84 * 2);
            int word85 = BitConverter.ToUInt16(data, offset + 85 * 2);
            int word128 = BitConverter.ToUInt16(data, offset + 128 * 2);
            result.SMARTSupported = (word82 & 0x0001) != 0;
            result.SMARTEnabled = (word85 & 0x0001) != 0;
            result.SelfTestSupported = (word84 & 0x0002) != 0;
            result.SecurityLocked = (word128 & 0x0004) != 0;
            // The raw word is stored as read, with no mapping to a speed.
            result.RotationRate = BitConverter.ToUInt16(data, offset + 217 * 2);
            return result;
        }

        private static string AtaString(byte[] data, int offset, int length)
        {
            byte[] chars = new byte[length];
            // Swaps each byte pair, e.g. stored bytes "oM" become "Mo"; every length passed by
            // Parse is even, so i + 1 stays inside the array.
            for (int i = 0; i < length; i += 2)
            {
                chars[i] = data[offset + i + 1];
                chars[i + 1] = data[offset + i];
            }
            // Trimming spaces and zero bytes removes the padding of the fixed-width fields.
            return Encoding.ASCII.GetString(chars).Trim(new char[] { ' ', '\0' });
        }
    }

    /// <summary>
    /// ATA commands to a physical drive: IDENTIFY DEVICE through IOCTL_ATA_PASS_THROUGH and
    /// the self-test progress from the SMART data (byte 363).
    /// </summary>
    public class ATACommand
    {
        private const uint IOCTL_ATA_PASS_THROUGH = 0x0004D02C;
        private const uint SMART_RCV_DRIVE_DATA = 0x0007C088;
        private const ushort ATA_FLAGS_DRDY_REQUIRED = 0x01;
        private const ushort ATA_FLAGS_DATA_IN = 0x02;
        private const byte ATA_IDENTIFY_DEVICE = 0xEC;
        private const byte ATA_SMART_CMD = 0xB0;
        private const byte SMART_READ_DATA = 0xD0;
        private const int SELF_TEST_STATUS_OFFSET = 363;

        public bool DoIdentifyDeviceSat(string deviceId, ref IdentifyDeviceResult result)
        {
            IntPtr hDevice = Win32Wrapper.OpenDevice(deviceId);
            // A failed open returns false and leaves result as the caller passed it.
            if (hDevice == new IntPtr(Win32Wrapper.INVALID_HANDLE_VALUE))
            {
                Log.e("[ATACommand] DoIdentifyDeviceSat(): open " + deviceId + " fail, error = " + Marshal.GetLastWin32Error());
                return false;
            }
            try
            {
                // ATA_PASS_THROUGH_EX followed by the data buffer; DataBufferOffset is a ULONG_PTR
                int header = (IntPtr.Size == 8) ? 48 : 40;
                // One buffer serves as both input and output, so the 512 data bytes land right
                // after the header.
                byte[] buf = new byte[header + 512];
                BitConverter.GetBytes((ushort)header).CopyTo(buf, 0);
                BitConverter.GetBytes((ushort)(ATA_FLAGS_DRDY_REQUIRED | ATA_FLAGS_DATA_IN)).CopyTo(buf, 2);
                // DataTransferLength is 512, the size of the data area after the header.
                BitConverter.GetBytes(512).CopyTo(buf, 8);
                // TimeOutValue of 10 seconds.
                BitConverter.GetBytes(10).CopyTo(buf, 12);
                // DataBufferOffset is pointer-sized and sits at 24 on 64-bit, after alignment
                // padding, but at 20 on 32-bit.
                if (IntPtr.Size == 8)
                {
                    BitConverter.GetBytes((long)header).CopyTo(buf, 24);
                }
                else
                {
                    BitConverter.GetBytes(header).CopyTo(buf, 20);
                }
                // CurrentTaskFile is the last 8 bytes of the header, and its byte 6 is the command
                // register.
                buf[header - 8 + 6] = ATA_IDENTIFY_DEVICE;
                int returned = 0;
                if (!Win32Wrapper.DeviceIoControl(hDevice, IOCTL_ATA_PASS_THROUGH, buf, buf.Length, buf, buf.Length, ref returned, IntPtr.Zero))
                {
                    Log.e("[ATACommand] DoIdentifyDeviceSat(): IOCTL_ATA_PASS_THROUGH fail, error = " + Marshal.GetLastWin32Error());
                    return false;
                }
                // Parsing starts past the header, where the returned data begins.
                result = IdentifyDeviceResult.Parse(buf, header);
                return true;
            }
            finally
            {
                Win32Wrapper.CloseHandle(hDevice);
            }
        }

        /// <summary>
        /// Self-test progress through the native SMART reader.
        /// </summary>
        public SMARTDSTSTATUS QuerySMARTProgress(int driveNumber)
        {
            SMARTDSTSTATUS status = new SMARTDSTSTATUS();
            // -1 stays when the read fails, so callers can tell a failed read from a real status.
            status.Self_Test_Execution_Status = -1;
            byte[] data = new byte[512];
            int error = 0;
            if (ReadSMARTData(driveNumber, data, ref error))
            {
                // SMART data byte 363 holds the self-test execution status byte.
                SetProgress(data[SELF_TEST_STATUS_OFFSET], ref status);
            }
            else
            {
                status.Error_Code = error;
            }
            return status;
        }

        /// <summary>
        /// The 512 bytes of SMART READ DATA of \\.\PhysicalDriveN through the native SMART reader.
        /// </summary>
        public bool ReadSMARTData(int driveNumber, byte[] data, ref int error)
        {
            // Drive number 1, for example, opens \\.\PhysicalDrive1.
            IntPtr hDevice = Win32Wrapper.OpenDevice("\\\\.\\PhysicalDrive" + driveNumber);
            if (hDevice == new IntPtr(Win32Wrapper.INVALID_HANDLE_VALUE))
            {
                error = Marshal.GetLastWin32Error();
                return false;
            }
            try
            {
                // A drive number outside 0 to 255 throws OverflowException here; the finally still
                // closes the handle.
                byte drvNum = Convert.ToByte(driveNumber);
                ulong dwErr = 0;
                bool bRet = SMARTInfoQueueElem.ATAGetSMARTRevDriveData(hDevice, ref drvNum, data, ref dwErr);
                // The native error value is narrowed to int for the caller.
                error = (int)dwErr;
                return bRet;
            }
            finally
            {
                Win32Wrapper.CloseHandle(hDevice);
            }
        }

        /// <summary>
        /// Self-test progress through SMART_RCV_DRIVE_DATA (SMART READ DATA).
        /// </summary>
        public SMARTDSTSTATUS RetryQuerySMARTProgress(int driveNumber)
        {
            SMARTDSTSTATUS status = new SMARTDSTSTATUS();
            status.Self_Test_Execution_Status = -1;
            IntPtr hDevice = Win32Wrapper.OpenDevice("\\\\.\\PhysicalDrive" + driveNumber);
            if (hDevice == new IntPtr(Win32Wrapper.INVALID_HANDLE_VALUE))
            {
                status.Error_Code = Marshal.GetLastWin32Error();
                return status;
            }
            try
            {
                // 16 bytes of output header come before the 512 data bytes, so the status byte
                // sits at 16 + 363 = 379.
                byte[] outBuf = new byte[16 + 512];
                // The SMART READ DATA feature goes with the fixed cylinder values and the SMART
                // command.
                if (SmartRcvDriveData(hDevice, driveNumber, SMART_READ_DATA, 0x4F, 0xC2, ATA_SMART_CMD, outBuf))
                {
                    SetProgress(outBuf[16 + SELF_TEST_STATUS_OFFSET], ref status);
                }
                else
                {
                    // On failure the last Win32 error becomes the code, and the status stays -1.
                    status.Error_Code = Marshal.GetLastWin32Error();
                }
            }
            finally
            {
                Win32Wrapper.CloseHandle(hDevice);
            }
            return status;
        }

        private static void SetProgress(byte value, ref SMARTDSTSTATUS status)
        {
            // upper nibble: execution status (0 done, 15 running); lower nibble: remaining in 10 %
            status.Self_Test_Execution_Status = value >> 4;
            // Example: 0xF3 gives status 15 and progress 100 - 3 * 10 = 70; 0x00 gives status 0
            // and 100.
            status.Percent_Self_Progress = 100 - (value & 0x0F) * 10;
            // Clears any error code once a byte has actually been read.
            status.Error_Code = 0;
        }

        /// <summary>
        /// SMART_RCV_DRIVE_DATA: SENDCMDINPARAMS (32 bytes) with the given ATA registers in, SENDCMDOUTPARAMS
        /// (16 bytes + 512 data) out.
        /// </summary>
        public static bool SmartRcvDriveData(IntPtr hDevice, int driveNumber, byte feature, byte cylLow, byte cylHigh, byte command, byte[] outBuf)
        {
            byte[] inBuf = new byte[32];
            // The first four bytes give the expected data size of 512.
            BitConverter.GetBytes(512).CopyTo(inBuf, 0);
            inBuf[4] = feature;
            inBuf[5] = 1;
            inBuf[6] = 1;
            inBuf[8] = cylLow;
            inBuf[9] = cylHigh;
            // Only the low bit of the drive number is used here: drive 0 gives 0xA0, and drive 1
            // or 3 gives 0xB0.
            inBuf[10] = (byte)(0xA0 | ((driveNumber & 1) << 4));
            inBuf[11] = command;
            // The cast keeps only the low 8 bits of the drive number.
            inBuf[12] = (byte)driveNumber;
            int returned = 0;
            // The bool result comes straight from DeviceIoControl, and the SMART data is in outBuf
            // from index 16.
            return Win32Wrapper.DeviceIoControl(hDevice, SMART_RCV_DRIVE_DATA, inBuf, inBuf.Length, outBuf, outBuf.Length, ref returned, IntPtr.Zero);
        }
    }
}
