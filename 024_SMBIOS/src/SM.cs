/*
 * Reads the firmware's raw SMBIOS table through WMI, walks it structure by structure, and keeps
 * decoded copies of system-information (type 1) and memory-device (type 17) structures as
 * dictionaries of strings keyed by the enum values declared here. The constructor does all of the
 * work: it zeroes a per-type counter table, fetches the raw bytes, and hands them to the parser.
 * The parser shifts the buffer so the structure being read always starts at index 0, and it uses a
 * helper that pulls zero-terminated strings from the string set after a structure. The public
 * lookups only read the results that the constructor stored.
 */
using System;
using System.Management;
using System.Collections.Generic;


namespace SMBIOS
{
    public class SM
    {
        /// <summary>
        /// Count of parsed structures per SMBIOS type number, with keys 0 through 42.
        /// GetSMInfo(type, filed) uses it as its loop bound, so it must match the length of the
        /// matching list in SMdata.
        /// </summary>
        Dictionary<int, int> Number_of_Device = new Dictionary<int, int>();
        /// <summary>
        /// Parsed results keyed by structure type (1 and 17 after a successful parse). Each list
        /// entry holds one structure, keyed by the _SystemInfo or _MemeryDevice values.
        /// </summary>
        Dictionary<int, List<Dictionary<int, string>>> SMdata = new Dictionary<int, List<Dictionary<int, string>>>();

        /// <summary>
        /// Values are SMBIOS structure type numbers, used as keys in both dictionaries above.
        /// </summary>
        public enum _SMBIOS
        {
            BIOS_Info = 0,
            Sys_Info = 1,
            MemoryDevice = 17
        };

        /// <summary>
        /// Keys for a type 1 dictionary. They start at 1, so the numbers are key identities and not
        /// byte offsets.
        /// </summary>
        public enum _SystemInfo
        {
            Type = 1,
            Length,
            Handle,
            Manufacturer,
            ProductName,
            Version,
            SerialNumber,
            UUID,
            WakeupType,
            SKUnumber,
            Family
        };

        /// <summary>
        /// Keys for a type 17 dictionary, numbered from 1 like _SystemInfo.
        /// </summary>
        public enum _MemeryDevice
        {
            Type = 1,
            Length,
            Handle,
            PhysicalArrayHandle,
            ErorInformationHandle,
            TotalWidth,
            DataWidth,
            Size,
            FormFactor,
            DeviceSet,
            DeviceLocator,
            BankLocator,
            MemoryType,
            TypeDetail,
            Speed,
            Manufacturer,
            SerialNumber,
            AssetTag,
            PartNumber,
            Attributes,
            ExtendedSize,
            ClockSpeed
        };
        /// <summary>
        /// Init_Num_Dev must run first, because Parsing increments counters that must already exist
        /// as keys.
        /// </summary>
        public SM()
        {
            Init_Num_Dev();
            GetBIOSInfo();
        }
        /// <summary>
        /// Adds keys 0..42 with a count of zero, so GetSMInfo(type, filed) returns an empty list
        /// for any unparsed type in that range instead of throwing.
        /// </summary>
        void Init_Num_Dev()
        {
            for (int t = 0; t <= 42; t++)
            {
                Number_of_Device.Add(t, 0);
            }
        }

        /// <summary>
        /// Any exception, such as a failed WMI connection or a missing property, is written to the
        /// console and swallowed. SMdata then stays empty, and GetSMInfo(type) throws
        /// KeyNotFoundException for every type.
        /// </summary>
        void GetBIOSInfo()
        {
            int SMBiosData_size;

            try
            {

                ConnectionOptions oConn = null;
                oConn = new ConnectionOptions();
                // Impersonation and enabled privileges are set on the connection to the root\wmi
                // namespace before it is queried.
                oConn.Impersonation = System.Management.ImpersonationLevel.Impersonate;
                oConn.EnablePrivileges = true;
                ManagementScope oMs = new ManagementScope(@"\root\wmi", oConn);
                oMs.Connect();
                WqlObjectQuery oQuery = new WqlObjectQuery("select * from MSSMBios_RawSMBiosTables");
                ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oMs, oQuery);
                // A zero size skips parsing entirely, which leaves SMdata with no keys.
                SMBiosData_size = 0;
                //get size of SMBiosData
                foreach (ManagementObject oReturn in oSearcher.Get())
                {
                    if (oReturn != null)
                    {
                        SMBiosData_size = Convert.ToInt32(oReturn.Properties["Size"].Value.ToString());
                        break;
                    }
                }
                if (SMBiosData_size > 0)
                {
                    // This preallocated array is replaced by the array read from the SMBiosData
                    // property. The length passed to Parsing still comes from Size.
                    byte[] SMBiosData = new byte[SMBiosData_size];
                    //get SMBiosData itself
                    foreach (ManagementObject oReturn in oSearcher.Get())
                    {
                        if (oReturn != null)
                        {
                            SMBiosData = oReturn.Properties["SMBiosData"].Value as byte[];
                            break;
                        }
                    }
                    Parsing(SMBiosData, SMBiosData_size);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception : " + ex);
            }
        }


        /// <summary>
        /// Each pass of the loop finds where the structure at index 0 ends, then shifts the rest of
        /// the buffer left so the next structure sits at index 0. The type 1 and type 17 branches
        /// then decode whatever structure is at index 0. `i` counts bytes consumed so far, and the
        /// loop ends once it reaches size.
        /// </summary>
        void Parsing(byte[] aSMBIOSData, int size)
        {
            List<Dictionary<int, string>> data_Memorydevice = new List<Dictionary<int, string>>();
            List<Dictionary<int, string>> data_systeminfo = new List<Dictionary<int, string>>();

            for (int i = 0; i < size; )
            {
                // Byte 1 of a structure is its formatted-section length, so the string set starts
                // right after it.
                int base_ptr = aSMBIOSData[1];


                // The copy holds only the string set and everything after it, so the search below
                // starts at the first string byte.
                byte[] aSMBIOSData_tmp = new byte[size + 1];
                Array.Copy(aSMBIOSData, base_ptr, aSMBIOSData_tmp, 0, (size - (base_ptr)));
                // Looks for two consecutive zero bytes, which end the string set. For example,
                // with length 27 and strings "A\0B\0\0", idx is 3 and the structure spans 27 + 3 +
                // 2 = 32 bytes. A structure with no strings has "\0\0" at once, giving idx 0 and
                // length + 2.
                for (int idx = 0; ; idx++)
                {
                    if (aSMBIOSData_tmp[idx] == 0x00 && aSMBIOSData_tmp[idx + 1] == 0)
                    {
                        i += base_ptr + idx + 2;
                        // After this shift, index 0 holds the structure that follows the one just
                        // measured. The type checks below read that structure.
                        Array.Copy(aSMBIOSData, (base_ptr + idx + 2), aSMBIOSData, 0, (size - (base_ptr + idx + 2)));
                        break;
                    }
                }
                if (1 == aSMBIOSData[0])
                {
                    string Manufacturer;
                    string Product_Name;
                    string Version;
                    string Serial_Number;
                    string SKUNumber;
                    string Family;
                    Dictionary<int, string> dic_1 = new Dictionary<int, string>();

                    dic_1.Add((int)_SystemInfo.Type, aSMBIOSData[0].ToString());
                    dic_1.Add((int)_SystemInfo.Length, aSMBIOSData[1].ToString());
                    // Two little-endian bytes are padded to four and read as an Int32. For
                    // example, bytes 0x10 and 0x00 give 16 on a little-endian machine.
                    dic_1.Add((int)_SystemInfo.Handle, BitConverter.ToInt32(new byte[] { aSMBIOSData[2], aSMBIOSData[3], 0x00, 0x00 }, 0).ToString());
                    // Bytes 4 to 7 are string numbers for now. They are replaced by the decoded
                    // strings further down.
                    dic_1.Add((int)_SystemInfo.Manufacturer, aSMBIOSData[4].ToString());
                    dic_1.Add((int)_SystemInfo.ProductName, aSMBIOSData[5].ToString());
                    dic_1.Add((int)_SystemInfo.Version, aSMBIOSData[6].ToString());
                    dic_1.Add((int)_SystemInfo.SerialNumber, aSMBIOSData[7].ToString());
                    // Bytes 8 to 23 are written as decimal byte values. The first three groups are
                    // reversed, so bytes 8..11 = 1, 2, 3, 4 become "4 3 2 1", and groups are
                    // joined with "-".
                    string uuid = String.Empty;
                    uuid += aSMBIOSData[11].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[10].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[9].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[8].ToString();
                    uuid += "-";
                    uuid += aSMBIOSData[13].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[12].ToString();
                    uuid += "-";
                    uuid += aSMBIOSData[15].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[14].ToString();
                    uuid += "-";
                    uuid += aSMBIOSData[17].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[16].ToString();
                    uuid += "-";
                    uuid += aSMBIOSData[23].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[22].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[21].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[20].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[19].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[18].ToString();
                    dic_1.Add((int)_SystemInfo.UUID, uuid);
                    dic_1.Add((int)_SystemInfo.WakeupType, aSMBIOSData[24].ToString());
                    dic_1.Add((int)_SystemInfo.SKUnumber, aSMBIOSData[25].ToString());
                    dic_1.Add((int)_SystemInfo.Family, aSMBIOSData[26].ToString());
                    // Reading of strings starts at offset 27, and six consecutive zero-terminated
                    // strings are taken in order.
                    int start = 27;
                    int end = 27;

                    string[] strInfo = new string[6];
                    strInfo[0] = GetString(aSMBIOSData[16], aSMBIOSData, ref start, ref end);
                    strInfo[1] = GetString(aSMBIOSData[17], aSMBIOSData, ref start, ref end);
                    for (int j = 0; j < 4; j++)
                    {
                        strInfo[2 + j] = GetString(aSMBIOSData[23 + j], aSMBIOSData, ref start, ref end);
                    }
                    // String number n selects strInfo[n - 1], and 0 becomes "EMPTY". For example,
                    // a Manufacturer byte of 1 picks the first string read.
                    Manufacturer = (Convert.ToInt32(dic_1[(int)_SystemInfo.Manufacturer]) != 0) ? strInfo[Convert.ToInt32(dic_1[(int)_SystemInfo.Manufacturer]) - 1] : "EMPTY";
                    Product_Name = (Convert.ToInt32(dic_1[(int)_SystemInfo.ProductName]) != 0) ? strInfo[Convert.ToInt32(dic_1[(int)_SystemInfo.ProductName]) - 1] : "EMPTY";
                    Version = (Convert.ToInt32(dic_1[(int)_SystemInfo.Version]) != 0) ? strInfo[Convert.ToInt32(dic_1[(int)_SystemInfo.Version]) - 1] : "EMPTY";
                    Serial_Number = (Convert.ToInt32(dic_1[(int)_SystemInfo.SerialNumber]) != 0) ? strInfo[Convert.ToInt32(dic_1[(int)_SystemInfo.SerialNumber]) - 1] : "EMPTY";
                    SKUNumber = (Convert.ToInt32(dic_1[(int)_SystemInfo.SKUnumber]) != 0) ? strInfo[Convert.ToInt32(dic_1[(int)_SystemInfo.SKUnumber]) - 1] : "EMPTY";
                    Family = (Convert.ToInt32(dic_1[(int)_SystemInfo.Family]) != 0) ? strInfo[Convert.ToInt32(dic_1[(int)_SystemInfo.Family]) - 1] : "EMPTY";
                    dic_1[(int)_SystemInfo.Manufacturer] = Manufacturer;
                    dic_1[(int)_SystemInfo.ProductName] = Product_Name;
                    dic_1[(int)_SystemInfo.Version] = Version;
                    dic_1[(int)_SystemInfo.SerialNumber] = Serial_Number;
                    dic_1[(int)_SystemInfo.SKUnumber] = SKUNumber;
                    dic_1[(int)_SystemInfo.Family] = Family;
                    // The counter is incremented together with the list add below, which keeps the
                    // GetSMInfo loop bound equal to the list length.
                    Number_of_Device[(int)SM._SMBIOS.Sys_Info]++;

                    data_systeminfo.Add(dic_1);
                }
                if (17 == aSMBIOSData[0])
                {
                    Dictionary<int, string> dic_17 = new Dictionary<int, string>();

                    string[] strInfo = new string[6];

                    dic_17.Add((int)_MemeryDevice.Type, aSMBIOSData[0].ToString());
                    dic_17.Add((int)_MemeryDevice.Length, aSMBIOSData[1].ToString());
                    // Each word field reuses tmp_byte. Only bytes 0 and 1 change, and bytes 2 and
                    // 3 stay zero, so every value is an unsigned 16-bit number.
                    dic_17.Add((int)_MemeryDevice.Handle, BitConverter.ToInt32(new byte[] { aSMBIOSData[2], aSMBIOSData[3], 0x00, 0x00 }, 0).ToString());
                    byte[] tmp_byte = new byte[] { aSMBIOSData[4], aSMBIOSData[5], 0x00, 0x00 };
                    dic_17.Add((int)_MemeryDevice.PhysicalArrayHandle, BitConverter.ToInt32(tmp_byte, 0).ToString());
                    tmp_byte[0] = aSMBIOSData[6];
                    tmp_byte[1] = aSMBIOSData[7];
                    dic_17.Add((int)_MemeryDevice.ErorInformationHandle, BitConverter.ToInt32(tmp_byte, 0).ToString());
                    tmp_byte[0] = aSMBIOSData[8];
                    tmp_byte[1] = aSMBIOSData[9];
                    dic_17.Add((int)_MemeryDevice.TotalWidth, BitConverter.ToInt32(tmp_byte, 0).ToString());
                    tmp_byte[0] = aSMBIOSData[10];
                    tmp_byte[1] = aSMBIOSData[11];
                    dic_17.Add((int)_MemeryDevice.DataWidth, BitConverter.ToInt32(tmp_byte, 0).ToString());
                    tmp_byte[0] = aSMBIOSData[12];
                    tmp_byte[1] = aSMBIOSData[13];
                    dic_17.Add((int)_MemeryDevice.Size, BitConverter.ToInt32(tmp_byte, 0).ToString());
                    // Bytes 16, 17 and 23 to 26 are string numbers, and they are resolved against
                    // strInfo below.
                    dic_17.Add((int)_MemeryDevice.FormFactor, aSMBIOSData[14].ToString());
                    dic_17.Add((int)_MemeryDevice.DeviceSet, aSMBIOSData[15].ToString());
                    dic_17.Add((int)_MemeryDevice.DeviceLocator, aSMBIOSData[16].ToString());
                    dic_17.Add((int)_MemeryDevice.BankLocator, aSMBIOSData[17].ToString());
                    dic_17.Add((int)_MemeryDevice.MemoryType, aSMBIOSData[18].ToString());
                    tmp_byte[0] = aSMBIOSData[19];
                    tmp_byte[1] = aSMBIOSData[20];
                    // Formatted as four hex digits, so bytes 0x80 and 0x00 give "0x0080".
                    string hex_string = "0x" + string.Format("{0:X4}", (BitConverter.ToInt32(tmp_byte, 0)));
                    dic_17.Add((int)_MemeryDevice.TypeDetail, hex_string);
                    tmp_byte[0] = aSMBIOSData[21];
                    tmp_byte[1] = aSMBIOSData[22];
                    dic_17.Add((int)_MemeryDevice.Speed, BitConverter.ToInt32(tmp_byte, 0).ToString());
                    dic_17.Add((int)_MemeryDevice.Manufacturer, aSMBIOSData[23].ToString());
                    dic_17.Add((int)_MemeryDevice.SerialNumber, aSMBIOSData[24].ToString());
                    dic_17.Add((int)_MemeryDevice.AssetTag, aSMBIOSData[25].ToString());
                    dic_17.Add((int)_MemeryDevice.PartNumber, aSMBIOSData[26].ToString());

                    // Unlike type 1, string reading starts at the structure's own length byte,
                    // which is the first byte of its string set.
                    int start = aSMBIOSData[1];
                    int end = aSMBIOSData[1];

                    strInfo[0] = GetString(aSMBIOSData[16], aSMBIOSData, ref start, ref end);
                    strInfo[1] = GetString(aSMBIOSData[17], aSMBIOSData, ref start, ref end);
                    for (int j = 0; j < 4; j++)
                    {
                        strInfo[2 + j] = GetString(aSMBIOSData[23 + j], aSMBIOSData, ref start, ref end);
                    }

                    // Same mapping as type 1: number n becomes strInfo[n - 1], and 0 becomes
                    // "EMPTY".
                    dic_17[(int)_MemeryDevice.DeviceLocator] = (Convert.ToInt32(dic_17[(int)_MemeryDevice.DeviceLocator]) != 0) ? strInfo[Convert.ToInt32(dic_17[(int)_MemeryDevice.DeviceLocator]) - 1] : "EMPTY";
                    dic_17[(int)_MemeryDevice.BankLocator] = (Convert.ToInt32(dic_17[(int)_MemeryDevice.BankLocator]) != 0) ? strInfo[Convert.ToInt32(dic_17[(int)_MemeryDevice.BankLocator]) - 1] : "EMPTY";
                    dic_17[(int)_MemeryDevice.Manufacturer] = (Convert.ToInt32(dic_17[(int)_MemeryDevice.Manufacturer]) != 0) ? strInfo[Convert.ToInt32(dic_17[(int)_MemeryDevice.Manufacturer]) - 1] : "EMPTY";
                    dic_17[(int)_MemeryDevice.SerialNumber] = (Convert.ToInt32(dic_17[(int)_MemeryDevice.SerialNumber]) != 0) ? strInfo[Convert.ToInt32(dic_17[(int)_MemeryDevice.SerialNumber]) - 1] : "EMPTY";
                    dic_17[(int)_MemeryDevice.AssetTag] = (Convert.ToInt32(dic_17[(int)_MemeryDevice.AssetTag]) != 0) ? strInfo[Convert.ToInt32(dic_17[(int)_MemeryDevice.AssetTag]) - 1] : "EMPTY";
                    dic_17[(int)_MemeryDevice.PartNumber] = (Convert.ToInt32(dic_17[(int)_MemeryDevice.PartNumber]) != 0) ? strInfo[Convert.ToInt32(dic_17[(int)_MemeryDevice.PartNumber]) - 1] : "EMPTY";
                    Number_of_Device[(int)SM._SMBIOS.MemoryDevice]++;

                    data_Memorydevice.Add(dic_17);
                }
            }
            // Both keys are added even when no structure of that type was found, so
            // GetSMInfo(type) returns an empty list for types 1 and 17 rather than throwing.
            SMdata.Add((int)SM._SMBIOS.Sys_Info, data_systeminfo);
            SMdata.Add((int)SM._SMBIOS.MemoryDevice, data_Memorydevice);
        }

        /// <summary>
        /// Starts at the current `end`, scans to the next zero byte, and returns the bytes between
        /// them decoded as UTF-8. It then moves `end` past the zero, so repeated calls with the
        /// same ref variables return successive strings. An empty string occurs when `end` already
        /// points at a zero.
        /// </summary>
        string GetString(int index, byte[] aSMBIOSData, ref int start, ref int end)
        {

            start = end;
            while (aSMBIOSData[end] != 0)
            {
                ++end;
            }
            byte[] data = new byte[end - start];
            for (int j = 0; j < (end - start); j++)
            {
                data[j] = aSMBIOSData[start + j];
            }
            ++end;
            return System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
        }


        /// <summary>
        /// Collects one field from every stored structure of a type, in table order. The type must
        /// be a key of Number_of_Device (0 to 42); otherwise the Dictionary indexer throws. Types
        /// other than 1 and 17 have a count of zero and return an empty list. `filed` must be a key
        /// present in those dictionaries, such as (int)_MemeryDevice.Size for type 17.
        /// </summary>
        public List<string> GetSMInfo(int type, int filed)
        {
            List<string> data = new List<string>();

            for (int i = 0; i < Number_of_Device[type]; i++)
            {
                data.Add(SMdata[type][i][filed]);
            }
            return data;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes made by a caller show up in later
        /// calls. It throws KeyNotFoundException for any type not added by Parsing.
        /// </summary>
        public List<Dictionary<int, string>> GetSMInfo(int type)
        {
            return SMdata[type];
        }
    }
}
