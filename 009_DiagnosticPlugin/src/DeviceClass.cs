namespace DiagnosticPlugin
{
    /// <summary>
    /// PnP device setup classes; each name is the upper-cased class name Windows reports, which
    /// DeviceDriverInfo compares against.
    /// </summary>
    public enum DeviceClass
    {
        UNKNOWN = 0,
        DISKDRIVE,
        CDROM,
        USB,
        KEYBOARD,
        MONITOR,
        MOUSE,
        NET,
        HIDCLASS,
        MEDIA,
        DISPLAY,
        IMAGE,
        SYSTEM,
        SCSIADAPTER,
        HDC
    }

    /// <summary>
    /// SetupDiGetClassDevs flags.
    /// </summary>
    public enum DiGetClassFlags : uint
    {
        DIGCF_DEFAULT = 0x00000001,
        DIGCF_PRESENT = 0x00000002,
        DIGCF_ALLCLASSES = 0x00000004,
        DIGCF_PROFILE = 0x00000008,
        DIGCF_DEVICEINTERFACE = 0x00000010
    }

    /// <summary>
    /// Device interface classes that callers register change notifications for.
    /// </summary>
    public enum DeviceInterfaceGUID
    {
        GUID_DEVINTERFACE_DISK
    }
}
