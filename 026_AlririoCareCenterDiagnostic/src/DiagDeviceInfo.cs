/*
 * Holds one device property as a typed key, a display property name, a single value and an
 * optional list of further values. An instance is built either directly from a key and strings, or
 * by copying an ADCommonType DeviceInfo. In the copy, the key is translated case by case into this
 * class's own Key enum rather than cast by number. The multi-value list stays null unless a
 * constructor supplies one, and AddValues creates it on first use, so readers of MultiValues must
 * allow for null.
 */
using ADCommonType;
using System.Collections.Generic;

namespace Alririo.CareCenter.Diagnostic
{
    public class DiagDeviceInfo
    {
        /// <summary>
        /// Keys are matched to DeviceInfo.Key by name in the copy constructor, not by numeric
        /// value, so the two enums need not share an order. Members here still take implicit
        /// integers from their position, so inserting one in the middle renumbers every member
        /// after it for any code that stores or casts the integer.
        /// </summary>
        public enum Key
        {
            /// <summary>
            /// None is value 0, the default for an unset Key. It is also what the copy constructor
            /// assigns to any source key without a matching case.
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

            ProviderName,
            /// <summary>
            /// ChargeRate and DeviceName have no case in the copy constructor, so they can only be
            /// set through the constructors that take a Key directly.
            /// </summary>
            ChargeRate,
            DeviceName
        }

        /// <summary>
        /// Public fields are read and written directly and nothing in this class validates them, so
        /// m_value is null if a caller passes null.
        /// </summary>
        public Key m_key;
        public string m_value;
        /// <summary>
        /// Empty by default, so the two-argument constructor leaves a non-null name; the other
        /// constructors overwrite it with whatever they are given, null included.
        /// </summary>
        public string m_PropertyName = string.Empty;
        /// <summary>
        /// Null means no extra values exist yet; it becomes a list only through the four-argument
        /// constructor, the copy constructor when the source supplies one, or a first call to
        /// AddValues.
        /// </summary>
        private List<string> m_multi_values;

        /// <summary>
        /// Single-value form: the property name stays empty and there is no multi-value list until
        /// AddValues is called.
        /// </summary>
        public DiagDeviceInfo(Key key, string value)
        {
            this.m_value = value;
            this.m_key = key;
            m_multi_values = null;
        }

        /// <summary>
        /// Same as the single-value form but with a property name; the multi-value list still
        /// starts as null.
        /// </summary>
        public DiagDeviceInfo(Key key, string propertyName, string value)
        {
            this.m_value = value;
            m_key = key;
            m_PropertyName = propertyName;
            m_multi_values = null;
        }

        /// <summary>
        /// The list reference is stored as given, so later AddValues calls append to the caller's
        /// own list object, and changes the caller makes to it show through MultiValues.
        /// </summary>
        public DiagDeviceInfo(Key key, string propertyName, string value, List<string> multi_values)
        {
            this.m_value = value;
            m_key = key;
            m_PropertyName = propertyName;
            m_multi_values = multi_values;
        }

        /// <summary>
        /// Converts a DeviceInfo into this type: the key goes through the switch below, while the
        /// property name, the value and the multi-value list are taken from the source fields as
        /// they are.
        /// </summary>
        public DiagDeviceInfo(DeviceInfo deviceInfo)
        {
            // Each case pairs a DeviceInfo key with the same-named key here, e.g.
            // DeviceInfo.Key.DiskSize becomes Key.DiskSize whatever integer it has in either enum.
            // A key added to both enums also needs a case here, or it lands in the default branch.
            switch (deviceInfo.m_key)
            {
                case DeviceInfo.Key.AudioDeviceDesc:
                    {
                        m_key = Key.AudioDeviceDesc;
                        break;
                    }
                case DeviceInfo.Key.AudioDeviceFriendlyName:
                    {
                        m_key = Key.AudioDeviceFriendlyName;
                        break;
                    }
                case DeviceInfo.Key.AudioDeviceState:
                    {
                        m_key = Key.AudioDeviceState;
                        break;
                    }
                case DeviceInfo.Key.AudioPhysicalAttribute:
                    {
                        m_key = Key.AudioPhysicalAttribute;
                        break;
                    }
                case DeviceInfo.Key.BIOSVersion:
                    {
                        m_key = Key.BIOSVersion;
                        break;
                    }
                case DeviceInfo.Key.Capacity:
                    {
                        m_key = Key.Capacity;
                        break;
                    }
                case DeviceInfo.Key.ChargeRemaining:
                    {
                        m_key = Key.ChargeRemaining;
                        break;
                    }
                case DeviceInfo.Key.ChipType:
                    {
                        m_key = Key.ChipType;
                        break;
                    }
                case DeviceInfo.Key.CoreNumber:
                    {
                        m_key = Key.CoreNumber;
                        break;
                    }
                case DeviceInfo.Key.CycleCount:
                    {
                        m_key = Key.CycleCount;
                        break;
                    }
                case DeviceInfo.Key.DesignCapacity:
                    {
                        m_key = Key.DesignCapacity;
                        break;
                    }
                case DeviceInfo.Key.DiskDescription:
                    {
                        m_key = Key.DiskDescription;
                        break;
                    }
                case DeviceInfo.Key.DiskFileSystem:
                    {
                        m_key = Key.DiskFileSystem;
                        break;
                    }
                case DeviceInfo.Key.DiskFreeSpace:
                    {
                        m_key = Key.DiskFreeSpace;
                        break;
                    }
                case DeviceInfo.Key.DiskSize:
                    {
                        m_key = Key.DiskSize;
                        break;
                    }
                case DeviceInfo.Key.DiskType:
                    {
                        m_key = Key.DiskType;
                        break;
                    }
                case DeviceInfo.Key.DriveLetter:
                    {
                        m_key = Key.DriveLetter;
                        break;
                    }
                case DeviceInfo.Key.DriverDate:
                    {
                        m_key = Key.DriverDate;
                        break;
                    }
                case DeviceInfo.Key.DriverVersion:
                    {
                        m_key = Key.DriverVersion;
                        break;
                    }
                case DeviceInfo.Key.FirmwareVersion:
                    {
                        m_key = Key.FirmwareVersion;
                        break;
                    }
                case DeviceInfo.Key.FreePhysicalMemory:
                    {
                        m_key = Key.FreePhysicalMemory;
                        break;
                    }
                case DeviceInfo.Key.HardwareID:
                    {
                        m_key = Key.HardwareID;
                        break;
                    }
                case DeviceInfo.Key.IPAddress:
                    {
                        m_key = Key.IPAddress;
                        break;
                    }
                case DeviceInfo.Key.LogicalProcessorNumber:
                    {
                        m_key = Key.LogicalProcessorNumber;
                        break;
                    }
                case DeviceInfo.Key.MACAddress:
                    {
                        m_key = Key.MACAddress;
                        break;
                    }
                case DeviceInfo.Key.Manufacturer:
                    {
                        m_key = Key.Manufacturer;
                        break;
                    }
                case DeviceInfo.Key.MAXCapacity:
                    {
                        m_key = Key.MAXCapacity;
                        break;
                    }
                case DeviceInfo.Key.MaximumSupportedMemory:
                    {
                        m_key = Key.MaximumSupportedMemory;
                        break;
                    }
                case DeviceInfo.Key.MemoryType:
                    {
                        m_key = Key.MemoryType;
                        break;
                    }
                case DeviceInfo.Key.ModelName:
                    {
                        m_key = Key.ModelName;
                        break;
                    }
                case DeviceInfo.Key.NetEnable:
                    {
                        m_key = Key.NetEnable;
                        break;
                    }
                case DeviceInfo.Key.OSVersion:
                    {
                        m_key = Key.OSVersion;
                        break;
                    }
                case DeviceInfo.Key.Others:
                    {
                        m_key = Key.Others;
                        break;
                    }
                case DeviceInfo.Key.ProviderName:
                    {
                        m_key = Key.ProviderName;
                        break;
                    }
                case DeviceInfo.Key.PageFileSize:
                    {
                        m_key = Key.PageFileSize;
                        break;
                    }
                case DeviceInfo.Key.PluginDescription:
                    {
                        m_key = Key.PluginDescription;
                        break;
                    }
                case DeviceInfo.Key.PluginName:
                    {
                        m_key = Key.PluginName;
                        break;
                    }
                case DeviceInfo.Key.PluginSize:
                    {
                        m_key = Key.PluginSize;
                        break;
                    }
                case DeviceInfo.Key.PluginVersion:
                    {
                        m_key = Key.PluginVersion;
                        break;
                    }
                case DeviceInfo.Key.ProductName:
                    {
                        m_key = Key.ProductName;
                        break;
                    }
                case DeviceInfo.Key.RAMSize:
                    {
                        m_key = Key.RAMSize;
                        break;
                    }
                case DeviceInfo.Key.ReadWriteType:
                    {
                        m_key = Key.ReadWriteType;
                        break;
                    }
                case DeviceInfo.Key.SerialNumber:
                    {
                        m_key = Key.SerialNumber;
                        break;
                    }
                case DeviceInfo.Key.Size:
                    {
                        m_key = Key.Size;
                        break;
                    }
                case DeviceInfo.Key.SlotNumber:
                    {
                        m_key = Key.SlotNumber;
                        break;
                    }
                case DeviceInfo.Key.Speed:
                    {
                        m_key = Key.Speed;
                        break;
                    }
                case DeviceInfo.Key.SubnetMask:
                    {
                        m_key = Key.SubnetMask;
                        break;
                    }
                case DeviceInfo.Key.TotalPhysicalMemory:
                    {
                        m_key = Key.TotalPhysicalMemory;
                        break;
                    }
                // Any DeviceInfo key without a case ends up as Key.None. Name and values are still
                // copied below, so such an entry keeps its data but loses its kind.
                default:
                    {
                        m_key = Key.None;
                        break;
                    }
            }
            this.m_PropertyName = deviceInfo.m_PropertyName;
            this.m_value = deviceInfo.m_value;
            // Stores whatever DeviceInfo.MultiValues returns; if that is null, the list stays null
            // until AddValues runs.
            this.m_multi_values = deviceInfo.MultiValues;
        }

        /// <summary>
        /// Appends one value, creating the list on the first call. For example, on an instance
        /// built with the two-argument constructor, AddValues("a") then AddValues("b") leaves
        /// MultiValues as ["a","b"] while m_value is unchanged.
        /// </summary>
        public void AddValues(string sValue)
        {
            if (m_multi_values == null)
            {
                m_multi_values = new List<string>();
            }
            m_multi_values.Add(sValue);
        }

        /// <summary>
        /// Returns the stored list field itself, so callers can modify it. The result is null when
        /// no list was supplied and AddValues has never run.
        /// </summary>
        public List<string> MultiValues
        {
            get
            {
                return m_multi_values;
            }
        }
    }
}
