/*
 * Shared constants and enums: three Win32 window message ids and enumerations naming OS versions,
 * DPI levels, brands and OS SKUs.
 */
namespace CommLib
{
    public static class Win32WindowMsg
    {
        public const int WM_CLOSE = 0x0010;
        public const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// WM_USER is the first id Windows leaves free for application-defined messages.
        /// </summary>
        public const int WM_USER = 0x0400;
    }

    /// <summary>
    /// init OS is XP Vista Win7
    /// </summary>
    public enum OSVersion
    {
        OS_Unknown,
        OS_XP,
        OS_Vista,
        OS_Win7,
        OS_XP64
    }

    public enum DPISetting
    {
        /// <summary>
        /// These are indexes 0 to 2, not DPI numbers; Tools.CheckDPI returns raw values such as 120
        /// instead.
        /// </summary>
        DPI_96 = 0,
        DPI_120 = 1,
        DPI_144 = 2
    }

    public enum BrandSetting
    {
        Brand_Alririo,
        Brand_Gateway,
        Brand_Founder
    }

    public enum OSSku
    { 
        OSSku_Unknown = 0,
        OSSku_Ultimate = 1,
        OSSku_HomeBasic = 2,
        OSSku_HomePremium = 3,
        OSSku_Enterprise = 4,
        OSSku_HomeBasicN = 5,
        OSSku_Business = 6,
        OSSku_Starter = 7,
    }
}
