using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LogDebug;

namespace DiagnosticPlugin
{
    /// <summary>
    /// Enumerates PnP devices through SetupAPI.
    /// </summary>
    public class PnPDeviceHandler
    {
        /// <summary>
        /// EnumAllPnPDevicesWithCondition flags: present devices only, read driver data, walk children.
        /// </summary>
        public const uint ENUM_PRESENT_ONLY = 0x001;
        public const uint ENUM_DRIVER_INFO = 0x010;
        public const uint ENUM_CHILD_DEVICES = 0x100;

        private static readonly Guid GUID_DEVINTERFACE_DISK = new Guid("53F56307-B6BF-11D0-94F2-00A0C91EFB8B");

        public static Guid GetDeviceInterfaceGuid(DeviceInterfaceGUID devInterface)
        {
            switch (devInterface)
            {
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_DISK:
                    return GUID_DEVINTERFACE_DISK;
                default:
                    return Guid.Empty;
            }
        }

        public bool EnumAllPnPDevicesWithCondition(ref List<PnPDevice> devList, uint filterFlag)
        {
            uint flags = (uint)DiGetClassFlags.DIGCF_ALLCLASSES;
            if ((filterFlag & ENUM_PRESENT_ONLY) != 0)
            {
                flags |= (uint)DiGetClassFlags.DIGCF_PRESENT;
            }
            DeviceRegistry driverInfoHandler = ((filterFlag & ENUM_DRIVER_INFO) != 0) ? new DeviceRegistry() : null;
            bool bFindChilds = ((filterFlag & ENUM_CHILD_DEVICES) != 0);
            List<PnPDevice> foundList = devList;

            return EnumDevices(flags, (hDevInfo, devInfoData) =>
            {
                foundList.Add(new PnPDevice(hDevInfo, devInfoData, bFindChilds, driverInfoHandler));
            });
        }

        public bool EnumPnPDevices(ref List<PnPDevice> devList, string sDevClass)
        {
            List<PnPDevice> foundList = devList;
            return EnumDevices((uint)DiGetClassFlags.DIGCF_PRESENT | (uint)DiGetClassFlags.DIGCF_ALLCLASSES, (hDevInfo, devInfoData) =>
            {
                bool bAdd = false;
                PnPDevice device = new PnPDevice(hDevInfo, devInfoData, sDevClass, ref bAdd);
                if (bAdd)
                {
                    foundList.Add(device);
                }
            });
        }

        private bool EnumDevices(uint flags, Action<IntPtr, Win32Wrapper.SP_DEVINFO_DATA> addDevice)
        {
            Guid classGuid = Guid.Empty;
            IntPtr hDevInfo = Win32Wrapper.SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero, flags);
            if (hDevInfo == IntPtr.Zero || hDevInfo == new IntPtr(Win32Wrapper.INVALID_HANDLE_VALUE))
            {
                Log.e("[PnPDeviceHandler] EnumDevices(): SetupDiGetClassDevs failed => ErrorCode = 0x" + Marshal.GetLastWin32Error().ToString("X"));
                return false;
            }

            try
            {
                Win32Wrapper.SP_DEVINFO_DATA devInfoData = new Win32Wrapper.SP_DEVINFO_DATA();
                devInfoData.cbSize = (UInt32)Marshal.SizeOf(devInfoData);
                for (UInt32 i = 0; Win32Wrapper.SetupDiEnumDeviceInfo(hDevInfo, i, ref devInfoData); i++)
                {
                    try
                    {
                        addDevice(hDevInfo, devInfoData);
                    }
                    catch (Exception ex)
                    {
                        Log.e("[PnPDeviceHandler] EnumDevices(): Exception => " + ex.ToString());
                    }
                }
            }
            finally
            {
                Win32Wrapper.SetupDiDestroyDeviceInfoList(hDevInfo);
            }
            return true;
        }
    }
}
