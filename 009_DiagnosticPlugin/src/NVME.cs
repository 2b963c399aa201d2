using System;
using System.Runtime.InteropServices;
using System.Text;
using LogDebug;

namespace DiagnosticPlugin
{
    /// <summary>
    /// NVMe identify / SMART health log through the Windows storage driver
    /// (IOCTL_STORAGE_QUERY_PROPERTY) or, for drives behind Intel(R) RST, through the RST
    /// miniport pass-through (IOCTL_SCSI_MINIPORT, "IntelNvm").
    /// </summary>
    public class NVME
    {
        public class NVME_IDENTIFY_CONTROLLER_DATA
        {
            public byte[] SN = new byte[20];
            public byte[] MN = new byte[40];
            public byte[] FR = new byte[8];
        }

        public class NVME_HEALTH_INFO_LOG
        {
            public byte CriticalWarning;
            public byte[] Temperature = new byte[2];
            public byte AvailableSpare;
            public byte AvailableSpareThreshold;
            public byte PercentageUsed;
            public byte[] DataUnitRead = new byte[16];
            public byte[] DataUnitWritten = new byte[16];
            public byte[] HostReadCommands = new byte[16];
            public byte[] HostWrittenCommands = new byte[16];
            public byte[] ControllerBusyTime = new byte[16];
            public byte[] PowerCycle = new byte[16];
            public byte[] PowerOnHours = new byte[16];
            public byte[] UnsafeShutdowns = new byte[16];
            public byte[] MediaErrors = new byte[16];
            public byte[] ErrorInfoLogEntryCount = new byte[16];
        }

        private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;
        private const uint IOCTL_SCSI_MINIPORT = 0x0004D008;
        private const uint IOCTL_INTEL_NVME_PASSTHROUGH = 0xF0002808;
        private const int StorageDeviceProtocolSpecificProperty = 50;
        private const int ProtocolTypeNvme = 3;
        private const int NVMeDataTypeIdentify = 1;
        private const int NVMeDataTypeLogPage = 2;
        private const int NVME_IDENTIFY_CNS_CONTROLLER = 1;
        private const int NVME_LOG_PAGE_HEALTH_INFO = 2;
        private const int PROTOCOL_SPECIFIC_DATA_SIZE = 40;
        private const int SRB_IO_CONTROL_SIZE = 28;
        /// <summary>
        /// 4 + 64 + 4 + 4 + 0x28 = 116 bytes: the address bytes, the 64-byte command, two length
        /// fields, then 0x28 more bytes.
        /// </summary>
        private const int INTEL_NVME_PAYLOAD_SIZE = 4 + 64 + 4 + 4 + 0x28;

        public bool QueryIdentityInfo(int driveNumber, ref NVME_IDENTIFY_CONTROLLER_DATA data, ref int error)
        {
            byte[] buf = null;
            // 4096 bytes, the full Identify Controller structure.
            if (!QueryProtocolData(driveNumber, NVMeDataTypeIdentify, NVME_IDENTIFY_CNS_CONTROLLER, 4096, ref buf, ref error))
            {
                return false;
            }
            FillIdentify(buf, ref data);
            return true;
        }

        public bool QueryHealthInfo(int driveNumber, ref NVME_HEALTH_INFO_LOG info, ref int error)
        {
            byte[] buf = null;
            // 512 bytes, the whole health log page.
            if (!QueryProtocolData(driveNumber, NVMeDataTypeLogPage, NVME_LOG_PAGE_HEALTH_INFO, 512, ref buf, ref error))
            {
                return false;
            }
            FillHealth(buf, ref info);
            return true;
        }

        public bool QueryIntelRstNvmeIdentity(int port, ref NVME_IDENTIFY_CONTROLLER_DATA data, ref int error)
        {
            byte[] buf = null;
            // Identify: opcode 0x06, CDW10 CNS = 1 (controller)
            if (!IntelRstPassThrough(port, 0x06, 0, NVME_IDENTIFY_CNS_CONTROLLER, 4096, ref buf, ref error))
            {
                return false;
            }
            FillIdentify(buf, ref data);
            return true;
        }

        public bool QueryIntelRstNvmeSMART(int port, ref NVME_HEALTH_INFO_LOG info, ref int error)
        {
            byte[] buf = null;
            // Get Log Page: opcode 0x02, all namespaces, CDW10 = (dwords - 1) << 16 | log id
            if (!IntelRstPassThrough(port, 0x02, 0xFFFFFFFF, (uint)(((512 / 4) - 1) << 16) | NVME_LOG_PAGE_HEALTH_INFO, 512, ref buf, ref error))
            {
                return false;
            }
            FillHealth(buf, ref info);
            return true;
        }

        public string GetString(byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            // Null gives an empty string. NVMe text fields are read as stored, with no byte swap
            // as in ATA.
            return Encoding.ASCII.GetString(data).Trim(new char[] { ' ', '\0' });
        }

        public bool isWarningAvailableSpareLow(NVME_HEALTH_INFO_LOG info)
        {
            // Bits 0 to 4 of Critical Warning each have their own method below, and several can be
            // set at once.
            return (info.CriticalWarning & 0x01) != 0;
        }

        public bool isWarningTemperatureThreshold(NVME_HEALTH_INFO_LOG info)
        {
            return (info.CriticalWarning & 0x02) != 0;
        }

        public bool isWarningReliabilityDegraded(NVME_HEALTH_INFO_LOG info)
        {
            return (info.CriticalWarning & 0x04) != 0;
        }

        public bool isWarningReadOnly(NVME_HEALTH_INFO_LOG info)
        {
            return (info.CriticalWarning & 0x08) != 0;
        }

        public bool isWarningVolatileMemoryBackupDeviceFailed(NVME_HEALTH_INFO_LOG info)
        {
            return (info.CriticalWarning & 0x10) != 0;
        }

        private bool QueryProtocolData(int driveNumber, int dataType, int requestValue, int dataLength, ref byte[] data, ref int error)
        {
            IntPtr hDevice = Win32Wrapper.OpenDevice("\\\\.\\PhysicalDrive" + driveNumber);
            if (hDevice == new IntPtr(Win32Wrapper.INVALID_HANDLE_VALUE))
            {
                error = Marshal.GetLastWin32Error();
                Log.e("[NVME] QueryProtocolData(): open drive " + driveNumber + " fail, error = " + error);
                return false;
            }
            try
            {
                // STORAGE_PROPERTY_QUERY: PropertyId, QueryType, then STORAGE_PROTOCOL_SPECIFIC_DATA
                byte[] buf = new byte[8 + PROTOCOL_SPECIFIC_DATA_SIZE + dataLength];
                PutInt(buf, 0, StorageDeviceProtocolSpecificProperty);
                // QueryType 0 is a standard query.
                PutInt(buf, 4, 0);
                PutInt(buf, 8, ProtocolTypeNvme);
                PutInt(buf, 12, dataType);
                PutInt(buf, 16, requestValue);
                PutInt(buf, 20, 0);
                // ProtocolDataOffset 40 places the data right after the 40-byte protocol-specific
                // structure, at byte 48.
                PutInt(buf, 24, PROTOCOL_SPECIFIC_DATA_SIZE);
                PutInt(buf, 28, dataLength);
                int returned = 0;
                if (!Win32Wrapper.DeviceIoControl(hDevice, IOCTL_STORAGE_QUERY_PROPERTY, buf, buf.Length, buf, buf.Length, ref returned, IntPtr.Zero))
                {
                    error = Marshal.GetLastWin32Error();
                    Log.e("[NVME] QueryProtocolData(): DeviceIoControl fail, error = " + error);
                    return false;
                }
                // STORAGE_PROTOCOL_DATA_DESCRIPTOR: Version, Size, then the specific data whose
                // offset is relative to its own start
                int offset = BitConverter.ToInt32(buf, 8 + 16);
                data = new byte[dataLength];
                // A returned offset of 40 copies from byte 48. An offset that runs past the buffer
                // makes Array.Copy throw, and the handle is still closed.
                Array.Copy(buf, 8 + offset, data, 0, dataLength);
                return true;
            }
            finally
            {
                Win32Wrapper.CloseHandle(hDevice);
            }
        }

        private bool IntelRstPassThrough(int port, byte opcode, uint nsid, uint cdw10, int dataLength, ref byte[] data, ref int error)
        {
            // Only adapter 0 is opened, and port picks the PathId within it.
            IntPtr hDevice = Win32Wrapper.OpenDevice("\\\\.\\Scsi0:");
            if (hDevice == new IntPtr(Win32Wrapper.INVALID_HANDLE_VALUE))
            {
                error = Marshal.GetLastWin32Error();
                Log.e("[NVME] IntelRstPassThrough(): open scsi port fail, error = " + error);
                return false;
            }
            try
            {
                // 28 + 116 + 0x1000 = 4240 bytes, so dataLength may not exceed 4096.
                byte[] buf = new byte[SRB_IO_CONTROL_SIZE + INTEL_NVME_PAYLOAD_SIZE + 0x1000];
                // SRB_IO_CONTROL: HeaderLength, Signature, Timeout, ControlCode, ReturnCode, Length
                PutInt(buf, 0, SRB_IO_CONTROL_SIZE);
                Encoding.ASCII.GetBytes("IntelNvm").CopyTo(buf, 4);
                // Timeout of 60 seconds.
                PutInt(buf, 12, 60);
                PutInt(buf, 16, unchecked((int)IOCTL_INTEL_NVME_PASSTHROUGH));
                // Length counts everything after this header: 4240 - 28 = 4212 bytes.
                PutInt(buf, 24, buf.Length - SRB_IO_CONTROL_SIZE);
                // payload: Version, PathId, TargetID, Lun, NVMe command (16 dwords),
                // ParameterBufferLength, ReturnBufferLength
                int p = SRB_IO_CONTROL_SIZE;
                buf[p] = 1;
                // port goes into PathId, while TargetID and Lun stay 0.
                buf[p + 1] = (byte)port;
                // The command starts at p + 4: opcode in dword 0, NSID in dword 1 at p + 8, and
                // CDW10 at p + 44.
                buf[p + 4] = opcode;
                PutInt(buf, p + 4 + 4, unchecked((int)nsid));
                PutInt(buf, p + 4 + 40, unchecked((int)cdw10));
                // ParameterBufferLength 0 sends no data to the drive, and ReturnBufferLength asks
                // for dataLength bytes.
                PutInt(buf, p + 4 + 64, 0);
                PutInt(buf, p + 4 + 68, dataLength);
                int returned = 0;
                if (!Win32Wrapper.DeviceIoControl(hDevice, IOCTL_SCSI_MINIPORT, buf, buf.Length, buf, buf.Length, ref returned, IntPtr.Zero))
                {
                    error = Marshal.GetLastWin32Error();
                    Log.e("[NVME] IntelRstPassThrough(): DeviceIoControl fail, error = " + error);
                    return false;
                }
                data = new byte[dataLength];
                // The returned data follows the payload, at byte 28 + 116 = 144.
                Array.Copy(buf, SRB_IO_CONTROL_SIZE + INTEL_NVME_PAYLOAD_SIZE, data, 0, dataLength);
                return true;
            }
            finally
            {
                Win32Wrapper.CloseHandle(hDevice);
            }
        }

        private static void FillIdentify(byte[] buf, ref NVME_IDENTIFY_CONTROLLER_DATA data)
        {
            // Identify Controller offsets are serial 4–23, model 24–63 and firmware 64–71. The
            // target arrays must already be allocated.
            Array.Copy(buf, 4, data.SN, 0, 20);
            Array.Copy(buf, 24, data.MN, 0, 40);
            Array.Copy(buf, 64, data.FR, 0, 8);
        }

        private static void FillHealth(byte[] buf, ref NVME_HEALTH_INFO_LOG info)
        {
            info.CriticalWarning = buf[0];
            // Composite temperature, two bytes little-endian, in Kelvin.
            Array.Copy(buf, 1, info.Temperature, 0, 2);
            info.AvailableSpare = buf[3];
            info.AvailableSpareThreshold = buf[4];
            info.PercentageUsed = buf[5];
            // Counters from byte 32 on are 16-byte little-endian values copied raw. Bytes 6–31 are
            // not read.
            Array.Copy(buf, 32, info.DataUnitRead, 0, 16);
            Array.Copy(buf, 48, info.DataUnitWritten, 0, 16);
            Array.Copy(buf, 64, info.HostReadCommands, 0, 16);
            Array.Copy(buf, 80, info.HostWrittenCommands, 0, 16);
            Array.Copy(buf, 96, info.ControllerBusyTime, 0, 16);
            Array.Copy(buf, 112, info.PowerCycle, 0, 16);
            Array.Copy(buf, 128, info.PowerOnHours, 0, 16);
            Array.Copy(buf, 144, info.UnsafeShutdowns, 0, 16);
            Array.Copy(buf, 160, info.MediaErrors, 0, 16);
            Array.Copy(buf, 176, info.ErrorInfoLogEntryCount, 0, 16);
        }

        private static void PutInt(byte[] buf, int offset, int value)
        {
            BitConverter.GetBytes(value).CopyTo(buf, offset);
        }
    }
}
