/*
 * Gives the rest of the program typed access to a few INI and CSV files under the shared data
 * folder. Every read and write goes through one hand-written line parser (ReadValue, WriteValue,
 * ReadLines) rather than the Windows profile API, and these take one static lock so that calls in
 * this process don't interleave on a file. Most public methods turn a section, slot or type number
 * into section and key names, read the text, and report success by comparing it with the "NULL"
 * default. ResetDriveData and the junk file methods rewrite whole files under the same lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using LogDebug;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Field read by GetDriveInfo_ADS from one drive slot of StorageStatus_From_ADS.ini.
    /// </summary>
    public enum CompareStates
    {
        /// <summary>
        /// PARTITION reads Partition, DRVIENAME reads DriveName and DEVICETYPE reads DeviceType or
        /// DeviceType_Detail; DRVIESN and any value outside these four read DriveSN.
        /// </summary>
        PARTITION = 0,
        DRVIENAME = 1,
        DEVICETYPE = 2,
        DRVIESN = 3
    }

    /// <summary>
    /// Reads and writes the INI files shared by the background monitors and the UI plugins.
    /// A missing entry reads as "NULL"; writing a null value removes the entry.
    /// HWStatus.ini: [General] Time; one section per LED ("System Fan LED", "HDD LED", ...) with
    /// Status, Errorcode, StatusDetail, BIOSfunResult; the drive sections ("HDD LED", "NvME LED",
    /// "EMMC LED") also hold FromSMART and HDD&lt;n&gt;, HDDsn&lt;n&gt;, HDDsize&lt;n&gt;, HDD&lt;n&gt;res.
    /// StorageStatus_From_ADS.ini: [Drive&lt;n&gt;] Partition, DriveName, DeviceType, DeviceType_Detail, DriveSN.
    /// StorageSupport_NVMEDST.ini: [NVME&lt;n&gt;] SN, Model. JunkFileSize.csv: one line "recycle,temp,browser".
    /// </summary>
    public class ReadWriteIni
    {
        /// <summary>
        /// Chooses the file that GetIniPath opens: Customize, eConfig and _LOCAL live in the data
        /// folder (_LOCAL and any unlisted value map to CareCenter.ini), Localwithpath sits beside
        /// this assembly, and User sits under the roaming application data folder.
        /// </summary>
        public enum IniLocation
        {
            _LOCAL,
            Customize,
            eConfig,
            Localwithpath,
            User
        }

        public enum csvRowNumForJunkFile
        {
            /// <summary>
            /// Column index into the single line of JunkFileSize.csv, passed as an int to
            /// GetDriveInfo_JunkFile.
            /// </summary>
            ColumnRecyle = 0,
            ColumnTemp = 1,
            ColumnBrowser = 2
        }

        private const string NAME = "[ReadWriteIni] ";
        /// <summary>
        /// Default returned for a missing file, section or key; an entry whose stored text is
        /// literally NULL reads the same as a missing one.
        /// </summary>
        private const string NULL_VALUE = "NULL";
        private static readonly string _strDataFolder = @"C:\ProgramData\Alririo\CareCenter";
        private static readonly string _strHWStatusIni = _strDataFolder + @"\HWStatus.ini";
        private static readonly string _strADSIni = _strDataFolder + @"\StorageStatus_From_ADS.ini";
        private static readonly string _strNVMEDSTIni = _strDataFolder + @"\StorageSupport_NVMEDST.ini";
        private static readonly string _strJunkFileCsv = _strDataFolder + @"\JunkFileSize.csv";
        private static readonly string _strHDDLED = "HDD LED";
        private static readonly string _strNvMELED = "NvME LED";
        private static readonly string _strEMMCLED = "EMMC LED";
        private static readonly string _strHWMMaster = "System Health Monitor Master";
        /// <summary>
        /// One lock for every file here, so reads and rewrites within this process never overlap;
        /// it does not coordinate with other processes writing the same files.
        /// </summary>
        private static object _pFileLock = new object();

        #region General
        public string GetIni(string section, string key, IniLocation location)
        {
            return ReadValue(GetIniPath(location), section, key, NULL_VALUE);
        }

        public void WriteIni(string section, string key, string value, IniLocation location)
        {
            WriteValue(GetIniPath(location), section, key, value);
        }

        /// <summary>
        /// Same lookup as GetIni: the file chosen by location, with "NULL" when the entry is
        /// missing.
        /// </summary>
        public string Get_Harddisk_status_ini(string section, string key, IniLocation location)
        {
            return ReadValue(GetIniPath(location), section, key, NULL_VALUE);
        }

        /// <summary>
        /// Reads the ReturnCodeInfo.ini that an update installer leaves in its folder.
        /// </summary>
        public string GetIni_ForUpdate(string folder, string section, string key)
        {
            // The folder is used as given, and "NULL" comes back when the installer left no file
            // or no such entry.
            return ReadValue(Path.Combine(folder, "ReturnCodeInfo.ini"), section, key, NULL_VALUE);
        }
        #endregion

        #region HWStatus.ini
        public void WriteIni_WMILog(string section, string key, string value, bool bLog)
        {
            // The write happens whether or not bLog is set; bLog only adds a debug log line.
            WriteValue(_strHWStatusIni, section, key, value);
            if (bLog)
            {
                Log.d(NAME + "WriteIni_WMILog [" + section + "] " + key + "=" + value);
            }
        }

        public bool GetLogIni(string section, ref int status, ref long errorcode, ref long statusDetail)
        {
            string strStatus = ReadValue(_strHWStatusIni, section, "Status", NULL_VALUE);
            // A Status that is missing or not a number leaves status at 0; the same holds for
            // errorcode and statusDetail, which never affect the result.
            int.TryParse(strStatus, out status);
            long.TryParse(ReadValue(_strHWStatusIni, section, "Errorcode", NULL_VALUE), out errorcode);
            long.TryParse(ReadValue(_strHWStatusIni, section, "StatusDetail", NULL_VALUE), out statusDetail);
            return strStatus != NULL_VALUE;
        }

        /// <summary>
        /// True when the HDD section holds SMART test results (FromSMART=1).
        /// </summary>
        public bool GetLogIsSMART()
        {
            // Any value other than exactly "1", including a missing entry, counts as false.
            return ReadValue(_strHWStatusIni, _strHDDLED, "FromSMART", NULL_VALUE) == "1";
        }

        /// <summary>
        /// type: 0 model name, 1 serial, 2 test result, 3 size. Index is 1-based.
        /// </summary>
        public bool GetHDDfromIni(ref string value, int index, int type)
        {
            return GetDriveFromIni(_strHDDLED, ref value, index, type);
        }

        public bool GetSSDfromIni(ref string value, int index, int type)
        {
            return GetDriveFromIni(_strNvMELED, ref value, index, type);
        }

        private bool GetDriveFromIni(string section, ref string value, int index, int type)
        {
            string key;
            switch (type)
            {
                // Every drive section uses the same HDD key names, so the SSD reader builds the
                // same keys; e.g. index 2 with type 2 gives HDD2res.
                case 0: key = "HDD" + index; break;
                case 1: key = "HDDsn" + index; break;
                case 2: key = "HDD" + index + "res"; break;
                case 3: key = "HDDsize" + index; break;
                // An unknown type returns false without touching value.
                default: return false;
            }
            value = ReadValue(_strHWStatusIni, section, key, NULL_VALUE);
            // value is overwritten even on failure, with "NULL".
            return value != NULL_VALUE;
        }

        /// <summary>
        /// HWM_isSuccess, HWM_ErrorCode and HWM_State are the BIOSfunResult, Errorcode and Status
        /// of the master section; other HWM_&lt;Name&gt; keys read [General] &lt;Name&gt;.
        /// </summary>
        public bool GetPluginSupportfromIni(string key, ref object value)
        {
            string section = "General";
            // Strips the HWM_ prefix, and a key without it is used as it is, so "HWM_Time" and
            // "Time" both read [General] Time.
            string name = key.StartsWith("HWM_") ? key.Substring(4) : key;
            switch (key)
            {
                case "HWM_isSuccess": section = _strHWMMaster; name = "BIOSfunResult"; break;
                case "HWM_ErrorCode": section = _strHWMMaster; name = "Errorcode"; break;
                case "HWM_State": section = _strHWMMaster; name = "Status"; break;
            }
            string strValue = ReadValue(_strHWStatusIni, section, name, NULL_VALUE);
            // value is set only on success; otherwise the caller's object keeps its old content.
            if (strValue == NULL_VALUE)
            {
                return false;
            }
            value = strValue;
            return true;
        }

        /// <summary>
        /// Removes every drive entry (HDD&lt;n&gt;, HDDsn&lt;n&gt;, HDDsize&lt;n&gt;, HDD&lt;n&gt;res) of the drive sections.
        /// </summary>
        public void ResetDriveData()
        {
            lock (_pFileLock)
            {
                try
                {
                    string[] fileLines = ReadLines(_strHWStatusIni);
                    // A missing file or folder leaves nothing to reset, and nothing is written.
                    if (fileLines == null)
                        return;
                    List<string> lines = new List<string>(fileLines);
                    // current carries the last header seen across predicate calls, so each line is
                    // judged by the section above it; lines before any header are kept.
                    string current = null;
                    lines.RemoveAll(delegate (string line)
                    {
                        string trimmed = line.Trim();
                        if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                        {
                            current = trimmed.Substring(1, trimmed.Length - 2).Trim();
                            return false;
                        }
                        bool isDriveSection = current != null && (current.Equals(_strHDDLED, StringComparison.OrdinalIgnoreCase)
                            || current.Equals(_strNvMELED, StringComparison.OrdinalIgnoreCase) || current.Equals(_strEMMCLED, StringComparison.OrdinalIgnoreCase));
                        // Any line starting with HDD in the three drive sections is removed, which
                        // covers HDD<n>, HDDsn<n>, HDDsize<n> and HDD<n>res, while Status,
                        // Errorcode and FromSMART stay.
                        return isDriveSection && trimmed.StartsWith("HDD", StringComparison.OrdinalIgnoreCase);
                    });
                    // The whole file is rewritten; header lines are never removed, so emptied
                    // drive sections remain in place.
                    File.WriteAllLines(_strHWStatusIni, lines.ToArray(), Encoding.Default);
                }
                catch (Exception ex)
                {
                    Log.e(NAME + "ResetDriveData", ex);
                }
            }
        }
        #endregion

        #region Storage files
        /// <summary>
        /// Reads one field of drive slot (1-based) from StorageStatus_From_ADS.ini. With detail the
        /// device type is the detailed one (OPTANE, OPTANE_SSD, ...).
        /// </summary>
        public bool GetDriveInfo_ADS(ref string value, int slot, CompareStates state, bool detail)
        {
            string key;
            switch (state)
            {
                case CompareStates.PARTITION: key = "Partition"; break;
                case CompareStates.DRVIENAME: key = "DriveName"; break;
                // detail changes only the device type key; the other fields ignore it.
                case CompareStates.DEVICETYPE: key = detail ? "DeviceType_Detail" : "DeviceType"; break;
                default: key = "DriveSN"; break;
            }
            // Slot 1 reads section [Drive1]; value becomes "NULL" when the entry is not found.
            value = ReadValue(_strADSIni, "Drive" + slot, key, NULL_VALUE);
            return value != NULL_VALUE;
        }

        /// <summary>
        /// type: 0 serial, 1 model name. An empty slot reads as "".
        /// </summary>
        public bool GetSurrpotNVME(ref string value, int slot, int type)
        {
            // The default here is an empty string, so an entry that is present but empty also
            // counts as missing; any type other than 0 reads Model.
            value = ReadValue(_strNVMEDSTIni, "NVME" + slot, type == 0 ? "SN" : "Model", string.Empty);
            return value != string.Empty;
        }

        /// <summary>
        /// Reads one column (see csvRowNumForJunkFile) of the junk file sizes that the background
        /// program writes after CalDirectorySize; size is 0 when it cannot be read.
        /// </summary>
        public bool GetDriveInfo_JunkFile(ref long size, int column)
        {
            // Reset first so that every false path leaves size at 0, including a column that does
            // not parse.
            size = 0;
            try
            {
                lock (_pFileLock)
                {
                    string[] lines = ReadLines(_strJunkFileCsv);
                    // A missing or empty file returns false.
                    if (lines == null || lines.Length == 0)
                        return false;
                    string[] columns = lines[0].Split(',');
                    // Only the first line counts; e.g. "1024,2048,0" with column 1 gives 2048,
                    // while column 3 or -1 gives false.
                    return column >= 0 && column < columns.Length && long.TryParse(columns[column].Trim(), out size);
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "GetDriveInfo_JunkFile", ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the junk file sizes in the column order of csvRowNumForJunkFile.
        /// </summary>
        public void WriteDriveInfo_JunkFile(long recycle, long temp, long browser)
        {
            lock (_pFileLock)
            {
                // The folder is created first so that the first write can succeed; the file is
                // replaced, not appended to.
                Directory.CreateDirectory(_strDataFolder);
                // Written without Encoding.Default, unlike the INI files; the text holds only
                // digits, minus signs and commas.
                File.WriteAllText(_strJunkFileCsv, recycle + "," + temp + "," + browser);
            }
        }
        #endregion

        #region INI file access
        private static string GetIniPath(IniLocation location)
        {
            switch (location)
            {
                case IniLocation.Customize:
                    return _strDataFolder + @"\Customize.ini";
                case IniLocation.eConfig:
                    return _strDataFolder + @"\eConfig.ini";
                case IniLocation.Localwithpath:
                    // Config.ini beside the assembly that holds this code, not in the current
                    // directory.
                    return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Config.ini");
                case IniLocation.User:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Alririo\CareCenter\User.ini");
                default:
                    return _strDataFolder + @"\CareCenter.ini";
            }
        }

        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        private static string[] ReadLines(string path)
        {
            try
            {
                // Encoding.Default is used here and in every INI rewrite, so a file is read and
                // written back in the same encoding.
                return File.ReadAllLines(path, Encoding.Default);
            }
            catch (FileNotFoundException)
            {
                // Only a missing file or folder becomes null; other IO errors reach the caller's
                // catch.
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                return null;
            }
        }

        private static string ReadValue(string path, string section, string key, string defaultValue)
        {
            lock (_pFileLock)
            {
                try
                {
                    // The file is read again on every call; nothing is cached.
                    string[] lines = ReadLines(path);
                    if (lines == null)
                        return defaultValue;
                    string current = null;
                    foreach (string line in lines)
                    {
                        string trimmed = line.Trim();
                        if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                        {
                            // A header sets the section for the lines that follow; section names
                            // are compared trimmed and without regard to case.
                            current = trimmed.Substring(1, trimmed.Length - 2).Trim();
                            continue;
                        }
                        int pos = trimmed.IndexOf('=');
                        // pos > 0 skips lines with no '=' or with an empty key; sections with the
                        // same name are all searched, and the first matching key wins.
                        if (pos > 0 && section.Equals(current, StringComparison.OrdinalIgnoreCase)
                            && trimmed.Substring(0, pos).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            // The value is the text after the first '=', so a value may itself
                            // hold '='; an entry with nothing after '=' returns an empty string,
                            // not the default.
                            return trimmed.Substring(pos + 1).Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.e(NAME + "ReadValue " + path, ex);
                }
                // Reached for a missing key or after a logged read error.
                return defaultValue;
            }
        }

        private static void WriteValue(string path, string section, string key, string value)
        {
            lock (_pFileLock)
            {
                try
                {
                    string[] fileLines = ReadLines(path);
                    // A missing file starts from an empty list and is created by the write below.
                    List<string> lines = fileLines != null ? new List<string>(fileLines) : new List<string>();
                    int sectionLine = -1;
                    int insertAt = -1;
                    for (int i = 0; i < lines.Count; i++)
                    {
                        string trimmed = lines[i].Trim();
                        if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                        {
                            // Only the first matching section is edited; the next header after it
                            // ends the search.
                            if (sectionLine >= 0)
                                break;
                            if (trimmed.Substring(1, trimmed.Length - 2).Trim().Equals(section, StringComparison.OrdinalIgnoreCase))
                            {
                                sectionLine = i;
                                insertAt = i + 1;
                            }
                            continue;
                        }
                        if (sectionLine < 0)
                            continue;
                        // insertAt follows the last non-empty line of the section, so a new key
                        // goes before any blank lines that separate it from the next header; e.g.
                        // with [A], x=1, a blank line, then [B], y=2 lands right after x=1.
                        if (trimmed.Length > 0)
                            insertAt = i + 1;
                        int pos = trimmed.IndexOf('=');
                        if (pos > 0 && trimmed.Substring(0, pos).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            // A null value removes the entry; otherwise the line is rewritten with
                            // the caller's key casing and no spaces around '='.
                            if (value == null)
                                lines.RemoveAt(i);
                            else
                                lines[i] = key + "=" + value;
                            File.WriteAllLines(path, lines.ToArray(), Encoding.Default);
                            return;
                        }
                    }
                    // Removing a key that is not there changes nothing and writes nothing.
                    if (value == null)
                        return;
                    if (sectionLine < 0)
                    {
                        // A missing section is appended at the end of the file, with the new key
                        // placed under it.
                        lines.Add("[" + section + "]");
                        insertAt = lines.Count;
                    }
                    lines.Insert(insertAt, key + "=" + value);
                    File.WriteAllLines(path, lines.ToArray(), Encoding.Default);
                }
                catch (Exception ex)
                {
                    // Any failure, such as a missing data folder, is logged and the write is
                    // dropped.
                    Log.e(NAME + "WriteValue " + path, ex);
                }
            }
        }
        #endregion
    }
}
