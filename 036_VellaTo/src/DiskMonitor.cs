/*
 * Gathers disk information for a tune-up feature and loads its notification strings. It finds the
 * system drive and its free-space percent, turns byte counts into a rounded value with a KB, MB,
 * GB or TB unit, and lists ready, non-removable, non-optical drives with their label, format and
 * WMI volume ID. GetDriveInfo checks each .NET drive against two other sources: the device list
 * from ACCADSManager and the CD-ROM drive letters from WMI. StringTable is a lazily created
 * singleton that reads localized strings from the WPF application resources once and puts the
 * brand and product name into them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using Shell32;

using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCTuneUpPlg;

namespace VellaTo
{
    public static class SmartTuneUpUtilities
    {
        /// <summary>
        /// Returns the first fixed drive whose root name matches the argument, ignoring case, or
        /// null if none does. The argument must be in root form such as "C:\" because
        /// DriveInfo.Name keeps the trailing backslash.
        /// </summary>
        public static System.IO.DriveInfo GetSystemDriveInfo(string _str_SystemDrive)
        {
            System.IO.DriveInfo[] _info_driveinfo = System.IO.DriveInfo.GetDrives();
            System.IO.DriveInfo _drive_info = null;

            foreach (System.IO.DriveInfo _drive_system in _info_driveinfo)
            {
                if ((_drive_system.DriveType == System.IO.DriveType.Fixed) && (_drive_system.Name.Equals(_str_SystemDrive, System.StringComparison.CurrentCultureIgnoreCase)))
                {
                    _drive_info = _drive_system;
                    break;
                }
            }

            return _drive_info;
        }
        /// <summary>
        /// Finds the root of the System folder and returns its whole free percent; the integer
        /// division truncates, so 37 GB free of 250 GB gives 3700 / 250 = 14. If that root is not a
        /// fixed drive, the lookup returns null and the property access below throws.
        /// </summary>
        public static int GetSystemFreeSpacePercent()
        {

            System.IO.DriveInfo _drive_system = GetSystemDriveInfo(System.IO.Path.GetPathRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System)));
            SizePresent _size_present = ConvertSizePresent(_drive_system.TotalFreeSpace, 0);
            string _str_DiskName = _drive_system.Name;
            // TotalFreeSpace counts all free bytes on the volume, ignoring any per-user quota.
            int percent = (int)((_drive_system.TotalFreeSpace * 100) / (_drive_system.TotalSize));

            return percent;
        }
        /// <summary>
        /// Truncates the bytes to whole KB, then picks the largest unit whose threshold the KB
        /// value strictly exceeds. Example: 5,368,709,120 bytes is 5,242,880 KB, which is above
        /// 1,048,576, so it becomes 5120 MB / 1024 = 5.0 GB.
        /// </summary>
        public static SizePresent ConvertSizePresent(Int64 ByteSize, int floatpointNum = 2)
        {
            double fSize = 0.0;
            string strUnit = string.Empty;
            string strSmaller = string.Empty;

            Int64 iSizeNotByteKb = (ByteSize / 1024);
            if (iSizeNotByteKb > 1024L * 1024 * 1024)
            {
                // The integer division here yields whole GB before the conversion to double, so a
                // TB result is only as precise as whole gigabytes allows.
                double SizeMb = Convert.ToDouble(iSizeNotByteKb / 1024 / 1024);
                fSize = Math.Round(SizeMb / 1024, floatpointNum);
                strUnit = "TB";
            }
            else if (iSizeNotByteKb > 1024L * 1024)
            {
                // This is whole MB, so the GB value drops any part below one megabyte before
                // rounding to floatpointNum digits.
                double SizeMb = Convert.ToDouble(iSizeNotByteKb / 1024);
                fSize = Math.Round(SizeMb / 1024, floatpointNum);
                strUnit = "GB";
            }
            else if (iSizeNotByteKb > 1024L)
            {
                // MB and KB always round to whole numbers. 1,536 KB gives 1 MB, and exactly 1024
                // KB stays in the KB branch because the test is strict.
                fSize = Math.Round(Convert.ToDouble(iSizeNotByteKb / 1024), 0);
                strUnit = "MB";
            }
            else if (iSizeNotByteKb >= 1L)
            {
                fSize = Math.Round(Convert.ToDouble(iSizeNotByteKb), 0);
                strUnit = "KB";
            }
            else if (ByteSize == 0L)
            {
                fSize = 0.0;
                strUnit = "KB";
            }
            else
            {
                fSize = 1.0;
                strUnit = "KB";
                strSmaller = "<";
            }

            return new SizePresent(fSize, strUnit, strSmaller);
        }
        public static List<Alririo.CareCenter.HDDType.MyDiskInfo> GetDriveInfo()
        {
            List<Alririo.CareCenter.HDDType.MyDiskInfo> infoList = new List<Alririo.CareCenter.HDDType.MyDiskInfo>();
            DriveInfo[] DriveAdress = System.IO.DriveInfo.GetDrives();
            // Devices as seen by ACCADSManager, matched below by their _Partition value such as
            // "C:".
            List<Alririo.CareCenter.HDDType.HDDDeviceInfo> devicelist = Alririo.CareCenter.HDDType.ACCADSManager._Instance.GetCurrentDrive();

            // Optical drive letters such as "D:", used to leave CD/DVD drives out of the list.
            List<string> cdrom = Get_WMI_Info();

            foreach (DriveInfo drive in DriveAdress)
            {
                var temp = new Alririo.CareCenter.HDDType.MyDiskInfo();
                // IsReady is checked first because VolumeLabel and DriveFormat throw on a drive
                // that is not ready. The trailing backslash is trimmed so the name matches the WMI
                // letter form.
                if (drive.IsReady && drive.DriveType != System.IO.DriveType.Removable && !CheckODD(drive.Name.TrimEnd('\\'), cdrom))
                {
                    // Remove(2) turns a root such as "C:\" into "C:", the form compared with
                    // _Partition. Drives with no matching device are kept; USB and network drives
                    // come from the ADS list as UnKnown and are skipped.
                    var device = devicelist.Find(item => item._Partition.Equals(drive.Name.ToString().Remove(2), StringComparison.OrdinalIgnoreCase));
                    if (device != null && device._DeviceType == Alririo.CareCenter.HDDType.DriveType.UnKnown)
                        continue;

                    temp.DiskLabel = drive.VolumeLabel.ToString();
                    temp.DiskFormat = drive.DriveFormat.ToString();
                    temp.FragmentSpace = String.Empty;
                    // FragmentSpace and LastRunTime start empty: a blank string and
                    // DateTime.MinValue.
                    temp.LastRunTime = new DateTime();
                    temp.DiskName = drive.Name.ToString().Remove(2);
                    // Passes the "C:" form, which is the format that Win32_Volume.DriveLetter
                    // uses.
                    temp.VolumeID = GetVolumeId(temp.DiskName);
                    temp.Type = drive.DriveType;
                    infoList.Add(temp);
                }
            }
            return infoList;
        }

        /// <summary>
        /// Returns the volume's DeviceID without its prefix, or an empty string if no volume has
        /// that letter. If several volumes match, the last one wins.
        /// </summary>
        public static string GetVolumeId(string driveLetter)
        {
            string deviceId = string.Empty;
            // Escapes backslashes and single quotes so the letter is a valid literal inside the
            // quoted WQL string.
            string safeDriveLetter = (driveLetter ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            string query = "SELECT * FROM Win32_Volume WHERE DriveLetter='" + safeDriveLetter + "'";

            using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query))
            {
                foreach (System.Management.ManagementObject wmi_HD in searcher.Get())
                {
                    // A Win32_Volume DeviceID has the form \\?\Volume{GUID}\. Skipping 4
                    // characters drops the \\?\ prefix, and taking 44 (6 for "Volume" plus a
                    // 38-character braced GUID) drops the trailing backslash. A shorter value
                    // would throw ArgumentOutOfRangeException.
                    deviceId = wmi_HD["DeviceID"].ToString().Substring(4, 44);
                    wmi_HD.Dispose();
                }
                searcher.Dispose();
            }
            return deviceId;
        }

        /// <summary>
        /// Collects the Drive property of every Win32_CDROMDrive instance.
        /// </summary>
        private static List<string> Get_WMI_Info()
        {
            var result_list = new List<string>();
            var wmi_query = "SELECT * FROM Win32_CDROMDrive";
            var wmi_result = new System.Management.ManagementObjectSearcher(wmi_query);

            foreach (System.Management.ManagementObject wmi_HD in wmi_result.Get())
            {
                try
                {
                    // A drive with no letter makes ToString throw. The catch then adds a single
                    // space, which can never equal a drive name in CheckODD.
                    result_list.Add(wmi_HD["Drive"].ToString());
                }
                catch
                {
                    result_list.Add(" ");
                }
            }
            
            return result_list;
        }

        /// <summary>
        /// Returns true when SelectPath equals any entry in the list, ignoring case. An empty list
        /// gives false.
        /// </summary>
        private static bool CheckODD(string SelectPath, List<string> strResult)
        {
            if (strResult.Count > 0)
            {
                foreach (string dirve_name in strResult)
                {
                    if (dirve_name.Equals(SelectPath, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }       
    }

    /// <summary>
    /// The single instance is built on first access to Instance. Its constructor reads
    /// Application.Current.Resources, so that first access needs a running WPF application with
    /// these keys loaded; a missing key gives null, and the Replace calls below then throw.
    /// </summary>
    public class StringTable
    {
        private static StringTable _instance;
        public static StringTable Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new StringTable();
                }

                return _instance;
            }
        }

        private StringTable()
        {
            _ProductName = "Care Center";
            // The product name depends on the model type: "ControlCenter" for commercial models,
            // otherwise "Care Center".
            if (Alririo.CareCenter.ACCUtilities.CheckEnvironment.Instance.CheckModelTypeStr().ToLowerInvariant().Equals("commercial"))
            {
                _ProductName = "ControlCenter";
            }

            // At this point the title is just the brand plus the product name. It is used for the
            // placeholder swaps below and only gets the warning text added at the end.
            _NotifyTitle = EnvironmentHelper._Instance.GetCurrentBrandName() + " " + _ProductName;

            _AutoPerformanceWarning = System.Windows.Application.Current.Resources["MUI_Auto_Performance_Warning"] as string;

            _SmartTuneTitleWithProductName = System.Windows.Application.Current.Resources["MUI_SmartTune_Title"] as string;
            // Removes the placeholder together with its following space first, so no stray leading
            // space is left. The next line then removes any bare occurrence left over.
            _SmartTuneTitleWithoutProductName = _SmartTuneTitleWithProductName.Replace("%Product name% ", "");           
            _SmartTuneTitleWithoutProductName = _SmartTuneTitleWithoutProductName.Replace("%Product name%", "");    

            // Substitutes the brand-and-product title into the full version of the title.
            _SmartTuneTitleWithProductName = _SmartTuneTitleWithProductName.Replace("%Product name%", _NotifyTitle);            

            _Notify_DJFLackSpace = System.Windows.Application.Current.Resources["MUI_Notify_DJFLackSpace"] as string;

            _SmartTune_DJFStart = System.Windows.Application.Current.Resources["MUI_SmartTune_DJFStart"] as string;
            // Fills %Application% with the brand-and-product title, which does not yet include the
            // warning.
            _SmartTune_DJFStart = _SmartTune_DJFStart.Replace("%Application%", _NotifyTitle);

            _SmartTune_DJFDone = System.Windows.Application.Current.Resources["MUI_SmartTune_DJFDone"] as string;
            _SmartTune_DJFRecyclebin = System.Windows.Application.Current.Resources["MUI_TrashBin"] as string;
            _SmartTune_DJFBrowserCache = System.Windows.Application.Current.Resources["MUI_BrowserCache"] as string;
            _SmartTune_DJFTempraryFile = System.Windows.Application.Current.Resources["MUI_TemporarilyFiles"] as string;
            _Notify_DD_fragment = System.Windows.Application.Current.Resources["MUI_Notify_DD_fragment"] as string;
            _SmartTune_DD_Start = System.Windows.Application.Current.Resources["MUI_SmartTune_DD_Start"] as string;
            _SmartTune_DD_Done = System.Windows.Application.Current.Resources["MUI_SmartTune_DD_Done"] as string;
            _NotifySApp = System.Windows.Application.Current.Resources["MUI_NotifySApp"] as string;
            _NotifyCDLackSpace = System.Windows.Application.Current.Resources["MUI_NotifyCDLackSpace"] as string;

            // Adds the auto-performance warning last, so none of the substitutions above contain
            // it.
            _NotifyTitle = _NotifyTitle = _NotifyTitle + " " + _AutoPerformanceWarning;
        }


        public string _NotifyTitle = string.Empty;
        public string _AutoPerformanceWarning = string.Empty;
        public string _SmartTuneTitleWithProductName = string.Empty;
        public string _SmartTuneTitleWithoutProductName = string.Empty;
        public string _ProductName = string.Empty;
        public string _Notify_DJFLackSpace = string.Empty;
        public string _SmartTune_DJFStart = string.Empty;
        public string _SmartTune_DJFDone = string.Empty;
        public string _SmartTune_DJFRecyclebin = string.Empty;
        public string _SmartTune_DJFBrowserCache = string.Empty;
        public string _SmartTune_DJFTempraryFile = string.Empty;
        public string _Notify_DD_fragment = string.Empty;
        public string _SmartTune_DD_Start = string.Empty;
        public string _SmartTune_DD_Done = string.Empty;
        public string _SmartTune_DD_Cancel = string.Empty;
        public string _NotifySApp = string.Empty;
        public string _NotifyCDLackSpace = string.Empty;
    }
}
