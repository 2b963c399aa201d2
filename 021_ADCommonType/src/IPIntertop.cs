/*
 * Reads the network adapter list through GetAdaptersAddresses using two calls. The first call
 * passes no buffer and only reports the size needed. The second call fills an unmanaged buffer
 * with a linked list of adapter records. GetIPAdapters walks that list through Next, copies each
 * record into the managed struct and frees the buffer in finally. Any error code is logged and
 * gives an empty array instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ADCommonType
{
    /// <summary>
    /// The adapter list of iphlpapi.dll GetAdaptersAddresses (Windows host).
    /// </summary>
    public static class IPIntertop
    {
        /// <summary>
        /// UNSPEC asks for both IPv4 and IPv6 addresses, AF_INET for IPv4 only.
        /// </summary>
        public enum FAMILY : uint
        {
            UNSPEC = 0,
            AF_INET = 2
        }

        /// <summary>
        /// Field order and sizes must match the native record, because PtrToStructure reads it in
        /// sequence; only these leading fields are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct IP_ADAPTER_ADDRESSES
        {
            public uint Length;
            public uint IfIndex;
            public IntPtr Next;
            [MarshalAs(UnmanagedType.LPStr)]
            public string AdapterName;
            public IntPtr FirstUnicastAddress;
            public IntPtr FirstAnycastAddress;
            public IntPtr FirstMulticastAddress;
            public IntPtr FirstDnsServerAddress;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string DnsSuffix;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Description;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string FriendlyName;
            /// <summary>
            /// Always 8 bytes long; only the first PhysicalAddressLength bytes hold the address.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] PhysicalAddress;
            public uint PhysicalAddressLength;
            public uint Flags;
            public uint Mtu;
            public uint IfType;
            public int OperStatus;
            public uint Ipv6IfIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public uint[] ZoneIndices;
            public IntPtr FirstPrefix;
            public ulong TrasmitLinkSpeed;
            public ulong ReceiveLinkSpeed;
        }

        private const int ERROR_SUCCESS = 0;
        private const int ERROR_BUFFER_OVERFLOW = 111;

        [DllImport("iphlpapi.dll")]
        private static extern int GetAdaptersAddresses(FAMILY family, uint flags, IntPtr reserved, IntPtr adapterAddresses, ref uint sizePointer);

        public static IP_ADAPTER_ADDRESSES[] GetIPAdapters(FAMILY family)
        {
            List<IP_ADAPTER_ADDRESSES> adapters = new List<IP_ADAPTER_ADDRESSES>();
            uint size = 0;
            int ret = GetAdaptersAddresses(family, 0, IntPtr.Zero, IntPtr.Zero, ref size);
            // A first call without a buffer is expected to report overflow, so any other result,
            // success included, ends with an empty array.
            if (ret != ERROR_BUFFER_OVERFLOW)
            {
                LogDebug.Log.e("[IPIntertop] GetIPAdapters() GetAdaptersAddresses returned " + ret);
                return adapters.ToArray();
            }
            IntPtr buffer = Marshal.AllocHGlobal((int)size);
            try
            {
                ret = GetAdaptersAddresses(family, 0, IntPtr.Zero, buffer, ref size);
                if (ret != ERROR_SUCCESS)
                {
                    LogDebug.Log.e("[IPIntertop] GetIPAdapters() GetAdaptersAddresses returned " + ret);
                    return adapters.ToArray();
                }
                IntPtr current = buffer;
                while (current != IntPtr.Zero)
                {
                    // String fields become managed strings here, but pointer fields such as Next
                    // and FirstUnicastAddress still point into the buffer.
                    IP_ADAPTER_ADDRESSES adapter = (IP_ADAPTER_ADDRESSES)Marshal.PtrToStructure(current, typeof(IP_ADAPTER_ADDRESSES));
                    adapters.Add(adapter);
                    current = adapter.Next;
                }
            }
            finally
            {
                // After this, the pointer fields of the returned records refer to freed memory and
                // must not be followed.
                Marshal.FreeHGlobal(buffer);
            }
            return adapters.ToArray();
        }
    }
}
