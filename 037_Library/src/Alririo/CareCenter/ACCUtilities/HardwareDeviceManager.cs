/*
 * Reads hardware facts from WMI queries and turns them into plain strings, lists or a MachineType.
 * Each reader builds a ManagementObjectSearcher for one WQL query, walks its results, and logs and
 * swallows any exception, so callers see false, a default or a shorter list instead of an error.
 * The list readers append to a list the caller passes in and judge success by that list's count.
 * GetMachineType is the only stateful part: it stores its first result in a static field and
 * returns it on later calls.
 */
using System;
using System.Collections.Generic;
using System.Management;
using LogDebug;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Hardware facts read through WMI (Win32_ComputerSystem, Win32_SystemEnclosure,
    /// Win32_ComputerSystemProduct, Win32_Battery, Win32_DiskDrive, Win32_PhysicalMemory).
    /// </summary>
    public static class HardwareDeviceManager
    {
        /// <summary>
        /// Prefix of every log message written here, so log lines can be traced back to this class.
        /// </summary>
        private const string NAME = "[HardwareDeviceManager] ";

        public enum MachineType
        {
            Notebook,
            Tablet,
            Desktop,
            AIO
        }

        /// <summary>
        /// One Win32_DiskDrive result as text, filled by GetDeviceHardDrive; HardDriveSize holds
        /// whole decimal gigabytes with a "GB" suffix, and HardIndex holds the WMI Index as a
        /// string.
        /// </summary>
        public class HardDriveName
        {
            public string HardDeviceName = string.Empty;
            public string HardModelName = string.Empty;
            public string HardDriveSN = string.Empty;
            public string HardDriveSize = string.Empty;
            public string HardDriveType = string.Empty;
            public string HardIndex = string.Empty;
        }

        /// <summary>
        /// Name/value pair built by AddInfo: the name is the category label passed in, and the
        /// value is the raw property text.
        /// </summary>
        public class MySystemInfoStructure
        {
            public string m_strDeviceName = string.Empty;
            public string m_strDeviceValue = string.Empty;
        }

        /// <summary>
        /// First non-empty value of the property among the query's results.
        /// </summary>
        public static bool Get_WMI_Info(string wql, string property, ref string value)
        {
            // Results are walked in the order WMI returns them; a null or all-blank property is
            // skipped so that a later instance can supply the value. On no match or an error,
            // value keeps what the caller passed in and the result is false.
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wql))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        object v = mo[property];
                        if (v != null && v.ToString().Trim().Length > 0)
                        {
                            value = v.ToString().Trim();
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "Get_WMI_Info " + wql + " " + property, ex);
            }
            return false;
        }

        /// <summary>
        /// From the PCSystemType of Win32_ComputerSystem and the chassis types of
        /// Win32_SystemEnclosure (SMBIOS: 13 all in one, 30-32 tablet/convertible/detachable,
        /// 8-14 portable). Read once: the chassis does not change while a program runs.
        /// </summary>
        public static MachineType GetMachineType()
        {
            // The first call reads and stores the type; every later call returns the stored one,
            // including a Desktop that came from a failed read.
            if (_machineType == null)
            {
                _machineType = ReadMachineType();
            }
            return _machineType.Value;
        }

        private static MachineType? _machineType;

        private static MachineType ReadMachineType()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ChassisTypes FROM Win32_SystemEnclosure"))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        // ChassisTypes is an array; an instance without it is skipped rather than
                        // ending the search.
                        ushort[] chassis = mo["ChassisTypes"] as ushort[];
                        if (chassis == null)
                            continue;
                        foreach (ushort type in chassis)
                        {
                            // The checks run per entry in this order, so 13 gives AIO even though
                            // it also lies in the 8 to 14 range; the first entry that hits any
                            // range decides, e.g. {3, 10} gives Notebook because of the 10.
                            if (type == 13) return MachineType.AIO;
                            if (type >= 30 && type <= 32) return MachineType.Tablet;
                            if (type >= 8 && type <= 14) return MachineType.Notebook;
                        }
                    }
                }
                // Reached only when no chassis entry matched; a PCSystemType of "2" still counts
                // as a notebook, while any other value or a failed read falls through to Desktop.
                string pcSystemType = string.Empty;
                if (Get_WMI_Info("SELECT * FROM Win32_ComputerSystem", "PCSystemType", ref pcSystemType) && pcSystemType == "2")
                    return MachineType.Notebook;
            }
            catch (Exception ex)
            {
                Log.e(NAME + "GetMachineType", ex);
            }
            // Desktop is the result both for no match and for any exception.
            return MachineType.Desktop;
        }

        public static bool GetModelName(ref string modelName)
        {
            return Get_WMI_Info("SELECT * FROM Win32_ComputerSystem", "Model", ref modelName);
        }

        public static bool GetUUID(ref string uuid)
        {
            return Get_WMI_Info("SELECT * FROM Win32_ComputerSystemProduct", "UUID", ref uuid);
        }

        public static bool GetDeviceBattery(ref List<string> batteries)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Battery"))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        // Name is used when present, otherwise DeviceID; Convert.ToString turns a
                        // null in both into an empty string.
                        batteries.Add(Convert.ToString(mo["Name"] ?? mo["DeviceID"]));
                    }
                }
                // Counts the whole list, so entries the caller put in before the call also make
                // this true.
                return batteries.Count > 0;
            }
            catch (Exception ex)
            {
                Log.e(NAME + "GetDeviceBattery", ex);
                return false;
            }
        }

        /// <summary>
        /// One entry per Win32_DiskDrive; size in whole GB ("256GB"). With bIncludeUSB false, USB
        /// drives are left out.
        /// </summary>
        public static bool GetDeviceHardDrive(ref List<HardDriveName> drives, bool bIncludeUSB)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        HardDriveName drive = new HardDriveName();
                        drive.HardDeviceName = Convert.ToString(mo["DeviceID"]);
                        drive.HardModelName = Convert.ToString(mo["Model"]).Trim();
                        drive.HardDriveSN = Convert.ToString(mo["SerialNumber"]).Trim();
                        drive.HardDriveType = Convert.ToString(mo["InterfaceType"]);
                        drive.HardIndex = Convert.ToString(mo["Index"]);
                        // Size is in bytes; a missing Size counts as 0 and yields "0GB".
                        ulong size = mo["Size"] == null ? 0 : Convert.ToUInt64(mo["Size"]);
                        // Integer division by 10^9 truncates to decimal gigabytes, e.g.
                        // 512110190592 bytes gives 512 and "512GB".
                        drive.HardDriveSize = (size / 1000000000UL).ToString() + "GB";
                        // The entry is fully built before this test; only an InterfaceType of
                        // "USB", in any letter case, is filtered out.
                        if (!bIncludeUSB && drive.HardDriveType.Equals("USB", StringComparison.OrdinalIgnoreCase))
                            continue;
                        drives.Add(drive);
                    }
                }
                // As with batteries, entries already in the caller's list count toward a true
                // result.
                return drives.Count > 0;
            }
            catch (Exception ex)
            {
                Log.e(NAME + "GetDeviceHardDrive", ex);
                return false;
            }
        }

        /// <summary>
        /// Maker named by a drive model string, e.g. "INTEL SSDPEKNW512G8" gives "Intel"; the
        /// first word of the model when no known maker matches.
        /// </summary>
        public static string GetManufacturerFromModelName(string modelName)
        {
            if (string.IsNullOrEmpty(modelName))
                return string.Empty;
            string[,] makers = {
                { "INTEL", "Intel" }, { "SAMSUNG", "Samsung" }, { "WDC", "Western Digital" }, { "WD", "Western Digital" },
                { "ST", "Seagate" }, { "TOSHIBA", "Toshiba" }, { "KIOXIA", "Kioxia" }, { "HGST", "HGST" }, { "HITACHI", "Hitachi" },
                { "SANDISK", "SanDisk" }, { "MICRON", "Micron" }, { "CRUCIAL", "Crucial" }, { "KINGSTON", "Kingston" },
                { "SK HYNIX", "SK hynix" }, { "HFS", "SK hynix" }, { "LITEON", "Lite-On" }, { "LITE-ON", "Lite-On" }, { "MTFD", "Micron" } };
            // Only the upper-cased copy is matched; the fallback below keeps the caller's letter
            // case.
            string upper = modelName.Trim().ToUpperInvariant();
            // The first row whose code is a prefix wins, so order matters: "WDC" is tried before
            // "WD", and any model starting with "ST" maps to Seagate.
            for (int i = 0; i < makers.GetLength(0); i++)
            {
                if (upper.StartsWith(makers[i, 0]))
                    return makers[i, 1];
            }
            // E.g. "Foo Drive 1TB" gives "Foo"; a model with no space comes back whole, trimmed.
            return modelName.Trim().Split(' ')[0];
        }

        /// <summary>
        /// One entry per processor ("CPU"), memory module ("Memory"), disk drive ("HardDisk") and
        /// battery ("Battery").
        /// </summary>
        public static List<MySystemInfoStructure> GetSystemHardwareInfoList()
        {
            List<MySystemInfoStructure> list = new List<MySystemInfoStructure>();
            // Entries come out grouped in this order; a failing query is logged inside AddInfo and
            // the remaining categories are still read.
            AddInfo(list, "SELECT * FROM Win32_Processor", "CPU", "Name");
            AddInfo(list, "SELECT * FROM Win32_PhysicalMemory", "Memory", "Capacity");
            AddInfo(list, "SELECT * FROM Win32_DiskDrive", "HardDisk", "Model");
            AddInfo(list, "SELECT * FROM Win32_Battery", "Battery", "Name");
            return list;
        }

        private static void AddInfo(List<MySystemInfoStructure> list, string wql, string deviceName, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wql))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        MySystemInfoStructure info = new MySystemInfoStructure();
                        info.m_strDeviceName = deviceName;
                        // The value is the property as unformatted text, e.g. Memory Capacity in
                        // bytes; a null property becomes an empty string.
                        info.m_strDeviceValue = Convert.ToString(mo[property]);
                        list.Add(info);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "GetSystemHardwareInfoList " + wql, ex);
            }
        }
    }
}
