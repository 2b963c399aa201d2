/*
 * Builds one RAM device from a Win32_PhysicalMemory instance. It collects per-module name,
 * capacity, maker, part and serial number, speed and memory type, plus system-wide total, free and
 * page-file figures from Win32_OperatingSystem. All of these are stored as display strings and
 * published as six hardware-info rows. The memory type comes from SMBIOSMemoryType when the WMI
 * class has it, looked up first in Plugin\MemoryType.xml and then in a built-in table; otherwise
 * it comes from the older MemoryType code. SetSupportTestItem registers the two RAM test items
 * against this device.
 */
using ADCommonType;
using DiagnosticPlugin;
using LogDebug;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Xml.Linq;

namespace RAM
{
    public class PhysicalMemory : Device
    {
        public String m_Capacity = String.Empty;
        public String m_PartNumber = String.Empty;
        public String m_SerialNumber = String.Empty;
        public String m_Speed = String.Empty;
        public String m_TotalSize = String.Empty;
        public String m_PageFileSize = String.Empty;
        public String m_FreeSize = String.Empty;
        public String m_MemoryType = String.Empty;
        /// <summary>
        /// With share null, only the operating-system figures are filled. The per-module block sits
        /// in one try with an empty catch, so a failure partway leaves the remaining per-module
        /// fields at String.Empty.
        /// </summary>
        public PhysicalMemory(Dictionary<int, String> Mem_List, ManagementObject share, int count)
        {
            m_Type = "RAM";
            if (share != null)
            {
                try
                {
                    // m_Name
                    if (share.GetPropertyValue("Name") != null)
                        m_Name = share.GetPropertyValue("Name").ToString().ToString();

                    // m_Capacity
                    if (share.GetPropertyValue("Capacity") != null)
                    {
                        // Change to GB for easy to read
                        decimal GbSize = Math.Round(Convert.ToDecimal(share["Capacity"]) / 1073741824, 2);
                        // Capacity is in bytes and 1073741824 bytes make a GB: 17179869184 /
                        // 1073741824 = 16, giving "16GB" with no space. Rounding is to two
                        // decimals, half to even by default, and the number is formatted with the
                        // current culture.
                        m_Capacity = GbSize.ToString() + "GB";
                    }

                    // m_Manufacturer
                    if (share.GetPropertyValue("Manufacturer") != null)
                        m_Manufacturer = share.GetPropertyValue("Manufacturer").ToString();

                    // m_PartNumber
                    if (share.GetPropertyValue("PartNumber") != null)
                        m_PartNumber = share.GetPropertyValue("PartNumber").ToString();

                    // m_SerialNumber
                    if (share.GetPropertyValue("SerialNumber") != null)
                        m_SerialNumber = share.GetPropertyValue("SerialNumber").ToString();

                    // m_Speed
                    if (share.GetPropertyValue("Speed") != null)
                        m_Speed = share.GetPropertyValue("Speed").ToString();

                    // The property list is scanned first because asking WMI for a property the
                    // class lacks throws. Any error here is only logged, and the MemoryType
                    // fallback below still runs.
                    try
                    {
                        bool bSupportedSMBIOSMemoryType = false;
                        foreach (PropertyData pd in share.Properties)
                        {
                            if (pd.Name == "SMBIOSMemoryType")
                            {
                                bSupportedSMBIOSMemoryType = true;
                                break;
                            }
                        }

                        if (bSupportedSMBIOSMemoryType)
                        {
                            Log.i("[PhysicalMemory]PhysicalMemory(): Get Memory Type from WMI SMBIOSMemoryType");
                            if (share.GetPropertyValue("SMBIOSMemoryType") != null)
                            {
                                // The code is parsed back from its string form and mapped by
                                // SM_GetMemoryType.
                                m_MemoryType = SM_GetMemoryType(Int32.Parse(share["SMBIOSMemoryType"].ToString()));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.i("Not Support WMI Property SMBIOSMemoryType." + ex);
                    }

                    // Runs only when the SMBIOS path set nothing, that is, when the property was
                    // absent or null or reading it threw.
                    if (m_MemoryType == "" && share.GetPropertyValue("MemoryType") != null)
                    {
                        Log.i("[PhysicalMemory]PhysicalMemory(): Get Memory Type from WMI MemoryType");
                        m_MemoryType = GetMemoryType(Int32.Parse(share["MemoryType"].ToString()));
                    }
                }
                catch (Exception)
                {
                }
            }

            // m_TotalSize, m_PageFileSize, m_FreeSize
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

                // These values are in kilobytes, and 1048576 KB make a GB: a
                // TotalVisibleMemorySize of 8388608 gives "8 GB". If the query returns several
                // objects, the last one's values stay.
                foreach (ManagementObject share3 in searcher.Get())
                {
                    if (share3.GetPropertyValue("TotalVisibleMemorySize") != null)
                    {
                        // Change to GB for easy to read
                        decimal totalMemory = Math.Round(Convert.ToDecimal(share3.GetPropertyValue("TotalVisibleMemorySize")) / 1048576, 2);
                        m_TotalSize = totalMemory.ToString() + " GB";
                    }

                    if (share3.GetPropertyValue("SizeStoredInPagingFiles") != null)
                    {
                        // Change to GB for easy to read
                        decimal pageFileSize = Math.Round(Convert.ToDecimal(share3["SizeStoredInPagingFiles"]) / 1048576, 2);
                        m_PageFileSize = pageFileSize.ToString() + " GB";
                    }

                    if (share3.GetPropertyValue("FreePhysicalMemory") != null)
                    {
                        // Change to GB for easy to read
                        decimal free = Math.Round(Convert.ToDecimal(share3["FreePhysicalMemory"]) / 1048576, 2);
                        m_FreeSize = free.ToString() + " GB";
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while querying for Network driver version: " + ex.Message);
            }

            // generate m_DeviceTypeForMulitDevice
            base.GenerateDeviceTypeForMulitDevice(count);

            // All six rows are added even when a value stayed String.Empty, so every module
            // carries the same set of rows.
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Capacity, "Size", m_Capacity, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.Manufacturer, "Manufacturer", m_Manufacturer, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.TotalPhysicalMemory, "Total Physical Memory", m_TotalSize, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.FreePhysicalMemory, "Free Physical Memory", m_FreeSize, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.PageFileSize, "Page File Size", m_PageFileSize, m_Type));
            m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.MemoryType, "Memory Type", m_MemoryType, m_Type));
        }



        /// <summary>
        /// Used only when SMBIOSMemoryType gave no type. It maps the older MemoryType code, naming
        /// 20 and 21 and sending every other code to one of the two defaults below.
        /// </summary>
        String GetMemoryType(Int32 MemoryType)
        {
            switch (MemoryType)
            {
                case 20:
                    return "DDR";
                case 21:
                    return "DDR-2";
                default:
                    if ((MemoryType == 0) || (MemoryType > 22))
                    {
                        return "DDR-3";
                    }
                    return "Other";
            }
        }

        /// <summary>
        /// Returns the text of the first MemoryType element whose id attribute equals the code, or
        /// "" when none matches. A missing file, bad XML, or an element with a missing or
        /// non-numeric id throws. That is logged, ends the search and also gives "", so the caller
        /// falls back to its table.
        /// </summary>
        String GetMemoryTypeFromConfig(Int32 MemoryType, string str_path)
        {
            string type = "";
            XElement xmlFile;
            try 
            { 
                // Read all MemoryType info from the config file.
                Log.i("[PhysicalMemory]LoadMemoryTypeConfig(): now load xml document");
                xmlFile = XElement.Load(str_path);
                var query = from xeleMethod in xmlFile.Elements("MemoryType") select xeleMethod;
                foreach (var xeleMethod in query)
                {
                    var id = (int)xeleMethod.Attribute("id");
                    if (id == MemoryType)
                    {
                        //找到對應值
                        type = xeleMethod.Value;
                        return type;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.i("[PhysicalMemory]LoadMemoryTypeConfig(): load doc fail ! " + str_path);
                Log.i("[PhysicalMemory]LoadMemoryTypeConfig(): Exception => " + ex.ToString());
            }

            return "";
        }

        
        /// <summary>
        /// The config file is found through the process's current directory and is reloaded on
        /// every call. Its entries win over the table below; for example, an element with id 26
        /// would replace "DDR-4". Only an empty result counts as no entry.
        /// </summary>
        String SM_GetMemoryType(Int32 MemoryType)
        {
            //新增plist記錄memoryType
            String FilePath = Directory.GetCurrentDirectory() + "\\Plugin\\MemoryType.xml";
            String type = GetMemoryTypeFromConfig(MemoryType, FilePath);
            if (type != "")
            {
                return type;
            }

            // Codes outside 1 to 30 give "Others", which differs from code 1's "Other"; codes 21
            // to 23 all give "Reserved".
            switch (MemoryType)
            {
                case 1: return "Other";
                case 2: return "Unknown";
                case 3: return "DRAM";
                case 4: return "EDRAM";
                case 5: return "VRAM";
                case 6: return "SRAM";
                case 7: return "RAM";
                case 8: return "ROM";
                case 9: return "FLASH";
                case 10: return "EEPROM";
                case 11: return "FEPROM";
                case 12: return "EPROM";
                case 13: return "CDRAM";
                case 14: return "3DRAM";
                case 15: return "SDRAM";
                case 16: return "SGRAM";
                case 17: return "RDRAM";
                case 18: return "DDR";
                case 19: return "DDR-2";
                case 20: return "DDR-2 FB-DIMM";
                case 21:
                case 22:
                case 23: return "Reserved";
                case 24: return "DDR-3";
                case 25: return "FBD2";
                case 26: return "DDR-4";
                case 27: return "LPDDR";
                case 28: return "LPDDR2";
                case 29: return "LPDDR3";
                case 30: return "LPDDR4";
                default: return "Others";
            }


        }

        public void RWTest()
        {
            Console.WriteLine("RAM Read Write test");
        }

        /// <summary>
        /// Adds the Full Pattern and Checkerboard items, both of kind FunctionTest with the false
        /// flag, each given the same CustomizeSetting. Their names are the constants MemoryManager
        /// switches on.
        /// </summary>
        public void SetSupportTestItem(CustomizeSetting ANTI_Diskio)
        {
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, RAM.MemoryManager.RAM_MEM_Test, "FunctionTest", false, ANTI_Diskio));
            m_TestItemFormPluginList.Add(new TestItemFromPlugin(this, RAM.MemoryManager.RAM_Checkboard_Test, "FunctionTest", false, ANTI_Diskio));
        }

    }//PhysicalMemory

}
