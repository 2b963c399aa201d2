/*
 * Hardware monitor targets; each nonzero value is a distinct single bit, 1 through 0x20.
 */
namespace ADCommonType
{
    public enum HWMonitorType
    {
        Unknown = 0x00,
        Mainboard = 0x01,
        CPU = 0x02,
        RAM = 0x4,
        Gpu = 0x08,
        Fan = 0x10,
        HDD =0x20
    }
}
