/*
 * Models hardware information on three levels. A DeviceInfo is one item with a key, a property
 * name, a value as text and a device type name, and it can hold several values. A DeviceTypeInfo
 * groups items under a type name, and an AllDeviceTypeInfo holds the list of groups.
 */
using System.Collections.Generic;

namespace ADCommonType
{
    /// <summary>
    /// One piece of hardware information of a device, shown by the UI under its property name.
    /// </summary>
    public class DeviceInfo
    {
        public enum Key
        {
            /// <summary>
            /// None is 0, so a default Key means no key; the other members count up in order, so
            /// inserting one renumbers every member after it.
            /// </summary>
            None,
            ProductName,
            SerialNumber,
            BIOSVersion,
            OSVersion,
            ModelName,
            Manufacturer,
            CoreNumber,
            LogicalProcessorNumber,
            TotalPhysicalMemory,
            FreePhysicalMemory,
            PageFileSize,

            MaximumSupportedMemory,
            MemoryType,
            Size,
            SlotNumber,

            Capacity,
            FirmwareVersion,

            DiskFileSystem,
            DiskFreeSpace,
            DiskSize,
            DiskDescription,
            DiskType,
            DriveLetter,

            RAMSize,

            DriverVersion,
            DriverDate,
            ChipType,

            MACAddress,
            IPAddress,
            SubnetMask,
            Speed,
            NetEnable,

            ReadWriteType,

            ChargeRemaining,
            CycleCount,
            DesignCapacity,
            MAXCapacity,

            PluginName,
            PluginSize,
            PluginDescription,
            PluginVersion,

            AudioDeviceDesc,
            AudioDeviceFriendlyName,
            AudioPhysicalAttribute,
            AudioDeviceState,

            HardwareID,
            Others,

            ProviderName
        }

        public Key m_key;
        public string m_PropertyName = string.Empty;
        public string m_value = string.Empty;
        public string m_DeviceType = string.Empty;
        /// <summary>
        /// Null until MultiValues is set; the property stores and returns the same list object
        /// without copying it.
        /// </summary>
        private List<string> m_MultiValues = null;

        public DeviceInfo(Key key, string propertyName, string value, string deviceType)
        {
            m_key = key;
            m_PropertyName = propertyName;
            m_value = value;
            m_DeviceType = deviceType;
        }

        public List<string> MultiValues
        {
            get { return m_MultiValues; }
            set { m_MultiValues = value; }
        }
    }

    /// <summary>
    /// The hardware information of one device type.
    /// </summary>
    public class DeviceTypeInfo
    {
        public string m_Type = string.Empty;
        /// <summary>
        /// The constructor stores the list it is given as is, and that list may be null.
        /// </summary>
        public List<DeviceInfo> m_HWInfo;

        public DeviceTypeInfo(string type, List<DeviceInfo> hwInfo)
        {
            m_Type = type;
            m_HWInfo = hwInfo;
        }
    }

    public class AllDeviceTypeInfo
    {
        /// <summary>
        /// Starts as an empty list, so callers can add groups right away.
        /// </summary>
        public List<DeviceTypeInfo> m_DeviceTypeInfoList = new List<DeviceTypeInfo>();
    }
}
