/*
 * Declares the device categories a diagnostic run can target, and a flag result for network checks
 * in which each LAN, Wi-Fi or mobile failure sets its own bit.
 */
namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    public enum DeviceType
    {
        Unknown = 0,
        HardDisk = 1,
        BatteryManager = 2,
        Network = 3,
        RAM = 4,
    }

    public enum NetworkDetailResult
    {
        Unknown = -1,
        AllPass = 0,
        LanNotExist = 1 << 0,
        LanConnCheckFailed = 1 << 1,
        LanIpCheckFailed = 1 << 2,
        LanPingFailed = 1 << 3,
        WifiNotExist = 1 << 4,
        WifiConnCheckFailed = 1 << 5,
        WifiIpCheckFailed = 1 << 6,
        WifiPingFailed = 1 << 7,
        MobileNotExist = 1 << 8,
        MobileConnCheckFailed = 1 << 9,
        MobileIpCheckFailed = 1 << 10,
        MobilePingFailed = 1 << 11,
        /// <summary>
        /// 0xFFF equals all twelve flags above combined, bits 0 through 11.
        /// </summary>
        AllFailed = 0xFFF,
    }
}
