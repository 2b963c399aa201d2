/*
 * Holds the SMART result of one drive: its identity, overall status, query result, self-test
 * capabilities and a dictionary of attributes keyed by attribute id. Each attribute is a Data
 * entry with current, worst and threshold values, a raw counter and a status text. A static table
 * maps known ids to names, and GetAttName gives a generic name to the others. GetRAWData turns the
 * 8 raw bytes into a number and its decimal text.
 */
using System;
using System.Collections.Generic;

namespace ADCommonType
{
    /// <summary>
    /// SMART result of one drive: the attributes by id, the overall status and the self-test
    /// capabilities read from the drive.
    /// </summary>
    public class SMARTInfo
    {
        public string Serial = string.Empty;
        public string Model = string.Empty;
        public string Type = string.Empty;
        public SMARTStatus IsOK = SMARTStatus.None;
        public QuerySMARTInfoResult enumQueryRes = QuerySMARTInfoResult.UnknownError;
        public bool isSupportSMARTInfo = false;
        public bool isSupportConveyance = false;
        public SMARTSelfTestExeTime selfTestTime;
        /// <summary>
        /// Keys are attribute ids; GetAttName accepts only 1 to 254.
        /// </summary>
        public Dictionary<int, Data> Attributes = new Dictionary<int, Data>();

        private static readonly Dictionary<int, string> m_AttNames = new Dictionary<int, string>
        {
            { 0x01, "Raw Read Error Rate" },
            { 0x02, "Throughput Performance" },
            { 0x03, "Spin Up Time" },
            { 0x04, "Start/Stop Count" },
            { 0x05, "Reallocated Sectors Count" },
            { 0x07, "Seek Error Rate" },
            { 0x08, "Seek Time Performance" },
            { 0x09, "Power-On Hours" },
            { 0x0A, "Spin Retry Count" },
            { 0x0B, "Calibration Retry Count" },
            { 0x0C, "Power Cycle Count" },
            { 0xAA, "Available Reserved Space" },
            { 0xAB, "Program Fail Count" },
            { 0xAC, "Erase Fail Count" },
            { 0xAD, "Wear Leveling Count" },
            { 0xAE, "Unexpected Power Loss Count" },
            { 0xB1, "Wear Range Delta" },
            { 0xB7, "SATA Downshift Error Count" },
            { 0xB8, "End-to-End Error" },
            { 0xBB, "Reported Uncorrectable Errors" },
            { 0xBC, "Command Timeout" },
            { 0xBD, "High Fly Writes" },
            { 0xBE, "Airflow Temperature" },
            { 0xBF, "G-Sense Error Rate" },
            { 0xC0, "Power-off Retract Count" },
            { 0xC1, "Load/Unload Cycle Count" },
            { 0xC2, "Temperature" },
            { 0xC3, "Hardware ECC Recovered" },
            { 0xC4, "Reallocation Event Count" },
            { 0xC5, "Current Pending Sector Count" },
            { 0xC6, "Uncorrectable Sector Count" },
            { 0xC7, "UltraDMA CRC Error Count" },
            { 0xC8, "Write Error Rate" },
            { 0xE8, "Available Reserved Space" },
            { 0xE9, "Media Wearout Indicator" },
            { 0xF1, "Total LBAs Written" },
            { 0xF2, "Total LBAs Read" }
        };

        /// <summary>
        /// Name of a SMART attribute id; false for an id outside 1..254 (0 and 255 mark empty slots).
        /// </summary>
        public static bool GetAttName(int id, string vendor, HDDDriveType type, string model, string fw_ver, out string name)
        {
            // The out parameter is given a value first, so on a false return the name is empty.
            name = string.Empty;
            // Negative ids, 0 and 255 (0xFF) return false; 0x09 gives "Power-On Hours", and an
            // unlisted id such as 0x10 gives "Vendor Specific".
            if (id <= 0 || id >= 0xFF)
            {
                return false;
            }
            // TryGetValue sets name to null on a miss, and the next line replaces it.
            if (!m_AttNames.TryGetValue(id, out name))
            {
                name = "Vendor Specific";
            }
            return true;
        }

        /// <summary>
        /// The raw counter as number and text from its 8 little-endian bytes.
        /// </summary>
        public void GetRAWData(byte[] raw, ref double value, ref string text)
        {
            // Reads bytes 0 to 7 in the machine's byte order, so raw needs at least 8 bytes;
            // {0x10, 0x27, 0, 0, 0, 0, 0, 0} gives 10000.
            ulong _raw = BitConverter.ToUInt64(raw, 0);
            // As a double, the value keeps every digit only up to 2^53; the text keeps all of
            // them.
            value = _raw;
            text = _raw.ToString();
        }
    }

    /// <summary>
    /// One SMART attribute; m_IsOK holds "OK", "Warning" or "Error".
    /// </summary>
    public class Data
    {
        public string m_Attribute;
        public int m_Current;
        public int m_Worst;
        public int m_Threshold;
        public double m_RawData;
        public string m_Data = string.Empty;
        public string m_IsOK = string.Empty;
        /// <summary>
        /// HasData returns this flag, which stays false until it is set.
        /// </summary>
        public bool m_IsInData = false;

        /// <summary>
        /// Only the name is set; the counters start at 0, and m_Data and m_IsOK start empty.
        /// </summary>
        public Data(string _attribute)
        {
            m_Attribute = _attribute;
        }

        public bool HasData
        {
            get { return m_IsInData; }
        }
    }
}
