/*
 * A disk-detail chain link. For each disk the ATA identify link marked as answering ATA commands,
 * it reads the 512-byte SMART data by drive number and copies the self-test flags and polling
 * times into the disk's detail. Read failures and exceptions are logged per disk, and the list
 * then goes on to the next link.
 */
using System;
using System.Collections.Generic;
using ADCommonType;
using DiagnosticPlugin;
using LogDebug;

namespace HardDisk
{
    /// <summary>
    /// Chain link: for the disks that answer ATA commands, reads the SMART data and takes the
    /// self-test capabilities (byte 367) and the recommended polling times (bytes 372-376).
    /// </summary>
    public class ATASMARTCapaRetriever : DiskDetailRetriever
    {
        public DiskDetailRetriever next { get; set; }

        public void Retrieve(List<DiskDriveDetail> DiskDetailList)
        {
            foreach (DiskDriveDetail detail in DiskDetailList)
            {
                if (!detail.m_IsATACmdSuccessful)
                {
                    continue;
                }
                try
                {
                    byte[] data = new byte[512];
                    int error = 0;
                    // A failed read leaves the disk's SMART fields as earlier links set them.
                    if (new ATACommand().ReadSMARTData(detail.m_iDiskDriveNumber, data, ref error))
                    {
                        SetCapability(detail, data);
                    }
                    else
                    {
                        Log.e("[ATASMARTCapaRetriever] Retrieve(): read SMART data of disk " + detail.m_iDiskDriveNumber + " fail, error = " + error);
                    }
                }
                catch (Exception ex)
                {
                    Log.e("[ATASMARTCapaRetriever] Retrieve(): Exception => " + ex.ToString());
                }
            }
            this.TrySuccessor(DiskDetailList);
        }

        /// <summary>
        /// Byte 367: bit 4 self-test, bit 5 conveyance self-test; 372 short, 373 extended (0xFF:
        /// word at 375), 374 conveyance polling time in minutes.
        /// </summary>
        public static void SetCapability(DiskDriveDetail detail, byte[] data)
        {
            // data must hold at least 377 bytes, since the word at 375 is read; Retrieve passes
            // 512.
            int capability = data[367];
            // Set unconditionally, because reaching here means the SMART data was read.
            detail.smart.m_IsSupportSMARTInfo = true;
            detail.smart.m_IsSupportSMARTSelfTest = (capability & 0x10) != 0;
            detail.smart.m_IsSupportConveyance = (capability & 0x20) != 0;
            detail.smartTime.m_iTimeShort = data[372];
            // 0xFF at 373 means the time does not fit in a byte. The word at 375-376 is then read
            // in machine byte order; on little-endian x86 the bytes 0x2C, 0x01 give 0x012C = 300
            // minutes.
            detail.smartTime.m_iTimeLong = data[373] == 0xFF ? BitConverter.ToUInt16(data, 375) : data[373];
            detail.smartTime.m_iTimeConveyance = data[374];
            Log.i("[ATASMARTCapaRetriever] SetCapability(): disk " + detail.m_iDiskDriveNumber + " self-test: " + detail.smart.m_IsSupportSMARTSelfTest
                + ", conveyance: " + detail.smart.m_IsSupportConveyance + ", time (short/long/conveyance): "
                + detail.smartTime.m_iTimeShort + "/" + detail.smartTime.m_iTimeLong + "/" + detail.smartTime.m_iTimeConveyance);
        }
    }
}
