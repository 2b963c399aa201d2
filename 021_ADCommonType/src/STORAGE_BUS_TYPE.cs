using System;

namespace ADCommonType
{
    /// <summary>
    /// Numbers follow the Windows STORAGE_BUS_TYPE enumeration used by storage IOCTLs, so each
    /// value must stay as it is for interop with system data.
    /// </summary>
    public enum STORAGE_BUS_TYPE
    {
        BusTypeUnknown = 0x00,
        BusTypeScsi = 0x01,
        BusTypeAtapi = 0x02,
        BusTypeAta = 0x03,
        BusType1394 = 0x04,
        BusTypeSsa = 0x05,
        BusTypeFibre = 0x06,
        BusTypeUsb = 0x07,
        BusTypeRAID = 0x08,
        BusTypeiScsi = 0x09,      // SCSI over TCP/IP
        BusTypeSas = 0x0a,
        BusTypeSata = 0x0b,
        BusTypeSd = 0x0c,        // Secure Digital (SD)
        BusTypeMmc = 0x0d,        // Multimedia card (MMC)
        BusTypeVirtual = 0x0e,
        BusTypeFileBackedVirtual = 0x0f, // virtual disk support - see vscmpint.h and vscmgmt.h
        BusTypeSpaces = 0x10,     // Storage Spaces (Services for Windows); see Srp.h and spsrp.h
        BusTypeNvme = 0x11,       // NVMe
        BusTypeSCM = 0x12, // SCM = Storage Class Memory, for Win10 and New Server 2019
        BusTypeUfs = 0x13, //Universal Flash Storage(UFS), for Win10 and New Server 2019
        /// <summary>
        /// BusTypeMax marks the end of the defined types; values from 0x14 up to BusTypeMaxReserved
        /// carry no type here.
        /// </summary>
        BusTypeMax = 0x14,
        BusTypeMaxReserved = 0x7F
    }
}
