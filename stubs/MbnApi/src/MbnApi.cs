// Interop declarations for the Windows Mobile Broadband API (mbnapi), standing in for the interop assembly that a COM
// reference to it generates: the interfaces, coclasses, enums and structs that 023 MobileBroadbandDevice calls. Methods are
// declared in vtable order up to the last one called. IConnectionPoint(Container) come from
// System.Runtime.InteropServices.ComTypes.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MbnApi
{
    public enum MBN_ACTIVATION_STATE
    {
        MBN_ACTIVATION_STATE_NONE = 0,
        MBN_ACTIVATION_STATE_ACTIVATED = 1,
        MBN_ACTIVATION_STATE_ACTIVATING = 2,
        MBN_ACTIVATION_STATE_DEACTIVATED = 3,
        MBN_ACTIVATION_STATE_DEACTIVATING = 4
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MBN_INTERFACE_CAPS
    {
        /// <summary>
        /// Typed as int here, and so is voiceClass. The interop assembly generated from the type
        /// library uses the MBN_CELLULAR_CLASS and MBN_VOICE_CLASS enums, which are the same size.
        /// </summary>
        public int cellularClass;
        public int voiceClass;
        public uint dataClass;
        [MarshalAs(UnmanagedType.BStr)]
        public string customDataClass;
        public uint gsmBandClass;
        public uint cdmaBandClass;
        [MarshalAs(UnmanagedType.BStr)]
        public string customBandClass;
        public uint smsCaps;
        public uint controlCaps;
        [MarshalAs(UnmanagedType.BStr)]
        public string deviceID;
        [MarshalAs(UnmanagedType.BStr)]
        public string manufacturer;
        [MarshalAs(UnmanagedType.BStr)]
        public string model;
        [MarshalAs(UnmanagedType.BStr)]
        public string firmwareInfo;
    }

    [ComImport, Guid("DCBBBAB6-200D-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnConnection
    {
        string ConnectionID { [return: MarshalAs(UnmanagedType.BStr)] get; }

        string InterfaceID { [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// connectionMode is a plain int here, where the generated interop uses the
        /// MBN_CONNECTION_MODE enum.
        /// </summary>
        void Connect(int connectionMode, [In, MarshalAs(UnmanagedType.LPWStr)] string strProfile, out uint requestID);

        void Disconnect(out uint requestID);

        /// <summary>
        /// In the real interface, GetVoiceCallState and GetActivationNetworkError follow this
        /// method. They are not declared here, so calls to them can't be made through this
        /// interface.
        /// </summary>
        void GetConnectionState(out MBN_ACTIVATION_STATE ConnectionState, [MarshalAs(UnmanagedType.BStr)] out string ProfileName);
    }

    [ComImport, Guid("DCBBBAB6-2001-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnInterface
    {
        string InterfaceID { [return: MarshalAs(UnmanagedType.BStr)] get; }

        MBN_INTERFACE_CAPS GetInterfaceCapability();

        // Slots 3-10 (GetSubscriberInformation .. ScanNetwork) are not called; they keep GetConnection's vtable place.
        void _VtblGap1();
        void _VtblGap2();
        void _VtblGap3();
        void _VtblGap4();
        void _VtblGap5();
        void _VtblGap6();
        void _VtblGap7();
        void _VtblGap8();

        [return: MarshalAs(UnmanagedType.Interface)]
        IMbnConnection GetConnection();
    }

    [ComImport, Guid("DCBBBAB6-2003-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnSignal
    {
        uint GetSignalStrength();

        uint GetSignalError();
    }

    [ComImport, Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnInterfaceManager
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IMbnInterface GetInterface([In, MarshalAs(UnmanagedType.LPWStr)] string interfaceID);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)]
        IMbnInterface[] GetInterfaces();
    }

    [ComImport, Guid("DCBBBAB6-201D-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnConnectionManager
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IMbnConnection GetConnection([In, MarshalAs(UnmanagedType.LPWStr)] string connectionID);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)]
        IMbnConnection[] GetConnections();
    }

    [ComImport, Guid("DCBBBAB6-200E-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnConnectionEvents
    {
        void OnConnectComplete([In, MarshalAs(UnmanagedType.Interface)] IMbnConnection newConnection, [In] uint requestID, [In] int status);

        void OnDisconnectComplete([In, MarshalAs(UnmanagedType.Interface)] IMbnConnection newConnection, [In] uint requestID, [In] int status);

        void OnConnectStateChange([In, MarshalAs(UnmanagedType.Interface)] IMbnConnection newConnection);

        void OnVoiceCallStateChange([In, MarshalAs(UnmanagedType.Interface)] IMbnConnection newConnection);
    }

    [ComImport, Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA"), CoClass(typeof(MbnInterfaceManagerClass))]
    public interface MbnInterfaceManager : IMbnInterfaceManager
    {
    }

    [ComImport, Guid("BDFEE05B-4418-11DD-90ED-001C257CCFF1"), ClassInterface(ClassInterfaceType.None)]
    public class MbnInterfaceManagerClass : MbnInterfaceManager
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern IMbnInterface GetInterface([In, MarshalAs(UnmanagedType.LPWStr)] string interfaceID);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)]
        public virtual extern IMbnInterface[] GetInterfaces();
    }

    /// <summary>
    /// The connection manager object is also the connection point container for IMbnConnectionEvents.
    /// </summary>
    [ComImport, Guid("DCBBBAB6-201D-4BBB-AAEE-338E368AF6FA"), CoClass(typeof(MbnConnectionManagerClass))]
    public interface MbnConnectionManager : IMbnConnectionManager, IConnectionPointContainer
    {
    }

    [ComImport, Guid("BDFEE05C-4418-11DD-90ED-001C257CCFF1"), ClassInterface(ClassInterfaceType.None)]
    public class MbnConnectionManagerClass : MbnConnectionManager
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern IMbnConnection GetConnection([In, MarshalAs(UnmanagedType.LPWStr)] string connectionID);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)]
        public virtual extern IMbnConnection[] GetConnections();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void EnumConnectionPoints(out IEnumConnectionPoints ppEnum);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP);
    }
}
