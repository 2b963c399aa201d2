// Stands in for the managed Native Wifi API library (namespace NativeWifi: WlanClient, Wlan) that 043 WiFiDevice uses.
// A small replacement written from its callers: the members they call, over the Windows Native Wifi API (wlanapi.dll).
// The client handle is opened on first use, not in the constructor, since WiFiAdapter creates a WlanClient in every
// constructor.
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace NativeWifi
{
    public static class Wlan
    {
        public const uint WLAN_CLIENT_VERSION_LONGHORN = 2;

        [Flags]
        public enum WlanNotificationSource
        {
            None = 0,
            All = 0X0000FFFF,
            ACM = 0X00000008,
            MSM = 0X00000010,
            Security = 0X00000020,
            IHV = 0X00000040
        }

        public enum WlanNotificationCodeAcm
        {
            ConnectionStart = 9,
            ConnectionComplete = 10,
            ConnectionAttemptFail = 11,
            Disconnecting = 20,
            Disconnected = 21
        }

        public enum WlanNotificationCodeMsm
        {
            Associating = 1,
            Associated,
            Authenticating,
            Connected,
            RoamingStart,
            RoamingEnd,
            RadioStateChange,
            SignalQualityChange,
            Disassociating,
            Disconnected,
            PeerJoin,
            PeerLeave,
            AdapterRemoval,
            AdapterOperationModeChange
        }

        public enum WlanIntfOpcode
        {
            CurrentConnection = 7
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Dot11Ssid
        {
            public uint SSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] SSID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanAvailableNetwork
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public int dot11BssType;
            public uint numberOfBssids;
            public bool networkConnectable;
            public uint wlanNotConnectableReason;
            private uint numberOfPhyTypes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            private int[] dot11PhyTypes;
            public bool morePhyTypes;
            public uint wlanSignalQuality;
            public bool securityEnabled;
            public int dot11DefaultAuthAlgorithm;
            public int dot11DefaultCipherAlgorithm;
            public uint flags;
            public uint reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct WlanListHeader
        {
            public uint numberOfItems;
            public uint index;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanInterfaceInfo
        {
            public Guid interfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string interfaceDescription;
            public int isState;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
            public int dot11BssType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;
            public int dot11PhyType;
            public uint dot11PhyIndex;
            public uint wlanSignalQuality;
            public uint rxRate;
            public uint txRate;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanSecurityAttributes
        {
            public bool securityEnabled;
            public bool oneXEnabled;
            public int dot11AuthAlgorithm;
            public int dot11CipherAlgorithm;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionAttributes
        {
            public int isState;
            public int wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public WlanAssociationAttributes wlanAssociationAttributes;
            public WlanSecurityAttributes wlanSecurityAttributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanNotificationData
        {
            public WlanNotificationSource notificationSource;
            public int notificationCode;
            public Guid interfaceGuid;
            public int dataSize;
            public IntPtr dataPtr;

            /// <summary>
            /// Returns the raw code as an int, while the managed Native Wifi library returns it
            /// boxed as the source's enum (WlanNotificationCodeAcm for ACM, WlanNotificationCodeMsm
            /// for MSM).
            /// </summary>
            public int NotificationCode
            {
                get { return notificationCode; }
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionNotificationData
        {
            public int wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public int dot11BssType;
            public bool securityEnabled;
            public uint wlanReasonCode;
            public uint flags;
        }

        public delegate void WlanNotificationCallbackDelegate(ref WlanNotificationData notificationData, IntPtr context);

        [DllImport("wlanapi.dll")]
        public static extern int WlanOpenHandle(uint clientVersion, IntPtr pReserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        public static extern int WlanCloseHandle(IntPtr clientHandle, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanEnumInterfaces(IntPtr clientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        public static extern int WlanQueryInterface(IntPtr clientHandle, [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, WlanIntfOpcode opCode, IntPtr pReserved, out int dataSize, out IntPtr ppData, out int wlanOpcodeValueType);

        [DllImport("wlanapi.dll")]
        public static extern int WlanGetAvailableNetworkList(IntPtr clientHandle, [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, int flags, IntPtr reservedPtr, out IntPtr availableNetworkListPtr);

        [DllImport("wlanapi.dll")]
        public static extern int WlanRegisterNotification(IntPtr clientHandle, WlanNotificationSource notifSource, bool ignoreDuplicate, WlanNotificationCallbackDelegate funcCallback, IntPtr callbackContext, IntPtr reserved, out WlanNotificationSource prevNotifSource);

        [DllImport("wlanapi.dll")]
        public static extern void WlanFreeMemory(IntPtr pMemory);

        internal static void ThrowIfError(int win32ErrorCode)
        {
            if (win32ErrorCode != 0)
                throw new Win32Exception(win32ErrorCode);
        }

        internal static T[] ReadList<T>(IntPtr listPtr)
        {
            WlanListHeader header = (WlanListHeader)Marshal.PtrToStructure(listPtr, typeof(WlanListHeader));
            T[] items = new T[header.numberOfItems];
            long offset = listPtr.ToInt64() + Marshal.SizeOf(typeof(WlanListHeader));
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = (T)Marshal.PtrToStructure(new IntPtr(offset), typeof(T));
                offset += Marshal.SizeOf(typeof(T));
            }
            return items;
        }
    }

    public class WlanClient
    {
        public class WlanInterface
        {
            private readonly WlanClient client;
            private readonly Wlan.WlanInterfaceInfo info;

            public delegate void WlanConnectionNotificationEventHandler(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData);

            public event WlanConnectionNotificationEventHandler WlanConnectionNotification;

            internal WlanInterface(WlanClient client, Wlan.WlanInterfaceInfo info)
            {
                this.client = client;
                this.info = info;
            }

            public Guid InterfaceGuid
            {
                get { return info.interfaceGuid; }
            }

            public string InterfaceDescription
            {
                get { return info.interfaceDescription; }
            }

            public string InterfaceName
            {
                get
                {
                    foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (new Guid(ni.Id) == info.interfaceGuid)
                            return ni.Name;
                    }
                    return string.Empty;
                }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    int dataSize;
                    IntPtr data;
                    int valueType;
                    Wlan.ThrowIfError(Wlan.WlanQueryInterface(client.clientHandle, info.interfaceGuid, Wlan.WlanIntfOpcode.CurrentConnection, IntPtr.Zero, out dataSize, out data, out valueType));
                    try
                    {
                        return (Wlan.WlanConnectionAttributes)Marshal.PtrToStructure(data, typeof(Wlan.WlanConnectionAttributes));
                    }
                    finally
                    {
                        Wlan.WlanFreeMemory(data);
                    }
                }
            }

            /// <summary>
            /// Takes a plain int for flags, where the library takes its
            /// WlanGetAvailableNetworkFlags enum.
            /// </summary>
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(int flags)
            {
                IntPtr listPtr;
                Wlan.ThrowIfError(Wlan.WlanGetAvailableNetworkList(client.clientHandle, info.interfaceGuid, flags, IntPtr.Zero, out listPtr));
                try
                {
                    return Wlan.ReadList<Wlan.WlanAvailableNetwork>(listPtr);
                }
                finally
                {
                    Wlan.WlanFreeMemory(listPtr);
                }
            }

            internal void OnWlanConnection(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
            {
                WlanConnectionNotificationEventHandler handler = WlanConnectionNotification;
                if (handler != null)
                    handler(notifyData, connNotifyData);
            }
        }

        private IntPtr clientHandle = IntPtr.Zero;
        private Wlan.WlanNotificationCallbackDelegate wlanNotificationCallback;
        private WlanInterface[] interfaces = new WlanInterface[0];
        private readonly object syncRoot = new object();

        ~WlanClient()
        {
            if (clientHandle != IntPtr.Zero)
                Wlan.WlanCloseHandle(clientHandle, IntPtr.Zero);
        }

        private void Open()
        {
            if (clientHandle != IntPtr.Zero)
                return;
            uint negotiatedVersion;
            Wlan.ThrowIfError(Wlan.WlanOpenHandle(Wlan.WLAN_CLIENT_VERSION_LONGHORN, IntPtr.Zero, out negotiatedVersion, out clientHandle));
            wlanNotificationCallback = OnWlanNotification;
            Wlan.WlanNotificationSource prevSource;
            Wlan.ThrowIfError(Wlan.WlanRegisterNotification(clientHandle, Wlan.WlanNotificationSource.All, false, wlanNotificationCallback, IntPtr.Zero, IntPtr.Zero, out prevSource));
        }

        /// <summary>
        /// The interfaces present now. An interface keeps its object (and its event subscribers) across calls.
        /// </summary>
        public WlanInterface[] Interfaces
        {
            get
            {
                lock (syncRoot)
                {
                    Open();
                    IntPtr listPtr;
                    Wlan.ThrowIfError(Wlan.WlanEnumInterfaces(clientHandle, IntPtr.Zero, out listPtr));
                    try
                    {
                        Wlan.WlanInterfaceInfo[] infos = Wlan.ReadList<Wlan.WlanInterfaceInfo>(listPtr);
                        WlanInterface[] current = new WlanInterface[infos.Length];
                        for (int i = 0; i < infos.Length; i++)
                        {
                            current[i] = Array.Find(interfaces, x => x.InterfaceGuid == infos[i].interfaceGuid) ?? new WlanInterface(this, infos[i]);
                        }
                        interfaces = current;
                        return current;
                    }
                    finally
                    {
                        Wlan.WlanFreeMemory(listPtr);
                    }
                }
            }
        }

        /// <summary>
        /// Raises WlanConnectionNotification for every ACM or MSM notification on a known
        /// interface. connNotifyData stays all-default unless ACM data of full size is present. The
        /// managed Native Wifi library raises this event only for its listed connection codes and
        /// only when it could read that data, and it reads MSM data too.
        /// </summary>
        private void OnWlanNotification(ref Wlan.WlanNotificationData notifyData, IntPtr context)
        {
            Guid interfaceGuid = notifyData.interfaceGuid;
            WlanInterface wlanIface = Array.Find(interfaces, x => x.InterfaceGuid == interfaceGuid);
            if (wlanIface == null)
                return;
            if (notifyData.notificationSource != Wlan.WlanNotificationSource.ACM && notifyData.notificationSource != Wlan.WlanNotificationSource.MSM)
                return;
            Wlan.WlanConnectionNotificationData connNotifyData = new Wlan.WlanConnectionNotificationData();
            if (notifyData.notificationSource == Wlan.WlanNotificationSource.ACM && notifyData.dataPtr != IntPtr.Zero && notifyData.dataSize >= Marshal.SizeOf(typeof(Wlan.WlanConnectionNotificationData)))
            {
                connNotifyData = (Wlan.WlanConnectionNotificationData)Marshal.PtrToStructure(notifyData.dataPtr, typeof(Wlan.WlanConnectionNotificationData));
            }
            wlanIface.OnWlanConnection(notifyData, connNotifyData);
        }
    }
}
