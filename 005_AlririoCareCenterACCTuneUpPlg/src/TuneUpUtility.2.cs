/*
 * Provides a process-wide helper for the tune-up plugin, reached through Instance. It owns a
 * MyLibraries object built in the constructor; it exposes that object's category names through
 * get/set pairs and gathers its user folder paths in GetMyLibraryPathList, filtering them against
 * the shared Filter.l_filterDirectory array. Directory sizes come from the COM FileSystemObject,
 * with a recursive managed walk as fallback. Other members read file version data, shell icons and
 * type names, format byte counts, create working folders, rewrite file ACLs, convert drive labels
 * through the MUIStringCommon.Drive template, and stop worker threads. Several members log their
 * exceptions instead of rethrowing them.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Animation;
using LogDebug;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Security.Cryptography;
using System.Security.AccessControl;
using Alririo.CareCenter.ACCTuneUpPlg.Properties;
using System.Diagnostics.Eventing.Reader;
using System.Xml.Linq;
using System.Security.Policy;
using System.Runtime.Serialization.Json;
using System.Web;
using ACCADSManager;
using WshFSO = IWshRuntimeLibrary.FileSystemObject;
using MonitorDataHelper;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class TuneupUtility
	{
        #region File Attribute
        private const UInt32 FILE_ATTRIBUTE_READONLY = 0x00000001;
        private const UInt32 FILE_ATTRIBUTE_HIDDEN = 0x00000002;
        private const UInt32 FILE_ATTRIBUTE_SYSTEM = 0x00000004;
        private const UInt32 FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        private const UInt32 FILE_ATTRIBUTE_ARCHIVE = 0x00000020;
        private const UInt32 FILE_ATTRIBUTE_DEVICE = 0x00000040;
        private const UInt32 FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private const UInt32 FILE_ATTRIBUTE_TEMPORARY = 0x00000100;
        private const UInt32 FILE_ATTRIBUTE_SPARSE_FILE = 0x00000200;
        private const UInt32 FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400;
        private const UInt32 FILE_ATTRIBUTE_COMPRESSED = 0x00000800;
        private const UInt32 FILE_ATTRIBUTE_OFFLINE = 0x00001000;
        private const UInt32 FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x00002000;
        private const UInt32 FILE_ATTRIBUTE_ENCRYPTED = 0x00004000;
        private const UInt32 FILE_ATTRIBUTE_VIRTUAL = 0x00010000;
        #endregion

        #region SHGetFileInfo file info flags
        /// <summary>
        /// SHGFI_* flags for the flags argument of SHGetFileInfo; GetFileTypeDescription combines
        /// SHGFI_USEFILEATTRIBUTES with SHGFI_TYPENAME.
        /// </summary>
        private const UInt32 SHGFI_ICON = 0x000000100;     // get icon
        private const UInt32 SHGFI_DISPLAYNAME = 0x000000200;     // get display name
        private const UInt32 SHGFI_TYPENAME = 0x000000400;     // get type name
        private const UInt32 SHGFI_ATTRIBUTES = 0x000000800;     // get attributes
        private const UInt32 SHGFI_ICONLOCATION = 0x000001000;     // get icon location
        private const UInt32 SHGFI_EXETYPE = 0x000002000;     // return exe type
        private const UInt32 SHGFI_SYSICONINDEX = 0x000004000;     // get system icon index
        private const UInt32 SHGFI_LINKOVERLAY = 0x000008000;     // put a link overlay on icon
        private const UInt32 SHGFI_SELECTED = 0x000010000;     // show icon in selected state
        private const UInt32 SHGFI_ATTR_SPECIFIED = 0x000020000;     // get only specified attributes
        private const UInt32 SHGFI_LARGEICON = 0x000000000;     // get large icon
        private const UInt32 SHGFI_SMALLICON = 0x000000001;     // get small icon
        private const UInt32 SHGFI_OPENICON = 0x000000002;     // get open icon
        private const UInt32 SHGFI_SHELLICONSIZE = 0x000000004;     // get shell size icon
        private const UInt32 SHGFI_PIDL = 0x000000008;     // pszPath is a pidl
        private const UInt32 SHGFI_USEFILEATTRIBUTES = 0x000000010;     // use passed dwFileAttribute
        #endregion
        #region SHFILEINFO

        /// <summary>
        /// Mirrors the shell32 SHFILEINFO layout, including fixed string buffers of 260 and 80
        /// characters. Marshal.SizeOf of this struct is passed as cbFileInfo, so the sizes must
        /// stay in step with the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        #endregion

        // FileSize level enum.
        public enum FileSizeLevel { GB, MB, KB };

        /// <summary>
        /// CharSet.Auto here and on SHFILEINFO makes the call and the struct use the same character
        /// width. The function returns nonzero on success for the flags used in this class.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Auto)]
        private extern static IntPtr SHGetFileInfo(
                                                    string pszPath,
                                                    uint dwFileAttributes,
                                                    out SHFILEINFO psfi,
                                                    uint cbFileInfo,
                                                    uint flags);


        private static TuneupUtility _pTuneupUtility = null;
        private static object _pInstanceLock = new object();

        /// <summary>
        /// Created once in the constructor; every library name and path member reads or writes this
        /// object.
        /// </summary>
        private MyLibraries _pMyLibraries;
        // Name.
        private static string NAME = "[TuneupUtility] ";

        public const string str_WorkingFolder = "CareCenter\\TuneUp";
        /// <summary>
        /// Returns an HRESULT and writes the folder path, marshaled as a Unicode string, to
        /// pszPath.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out string pszPath);

        public static class KnownFolder
        {
            public static readonly Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
        }

        // Return instance.
        public static TuneupUtility Instance
        {
            // Uses the same double-checked pattern as MUIStringCommon.Instance: the outer test
            // avoids the lock after creation, and the inner test keeps two racing threads from
            // both constructing an instance.
            get
            {

                if (_pTuneupUtility == null)
                {
                    // Create instance.
                    lock (_pInstanceLock)
                    {
                        // Create class instance.
                        if (_pTuneupUtility == null)
                        {
                            _pTuneupUtility = new TuneupUtility();
                        }
                    }
                }

                // Return instance.
                return _pTuneupUtility;

            }
        }

        private string _strAssemblyName = "ACCTuneUpPlg";

        /// <summary>
        /// Building MyLibraries here resolves the user's folder paths once, when this instance is
        /// created.
        /// </summary>
        public TuneupUtility()
        {
            // 初始化library目錄配屬區.
            _pMyLibraries = new MyLibraries();
        }

        /// <summary>
        /// The get/set name pairs forward directly to MyLibraries properties, so a name set here is
        /// what every later reader of that object sees.
        /// </summary>
        public string GetLibraryName()
        {
            return _pMyLibraries.Libraries;
        }

        public void SetLibraryName(string name)
        {
            _pMyLibraries.Libraries = name;
        }

        public string GetAllName()
        {
            return _pMyLibraries.All;
        }

        public void SetAllName(string name)
        {
            _pMyLibraries.All = name;
        }

        public string GetDowloadName()
        {
            return _pMyLibraries.Download;
        }

        public void SetDowloadName(string name)
        {
            _pMyLibraries.Download = name;
        }

        public string GetDesktopName()
        {
            return _pMyLibraries.Desktop;
        }

        public void SetDesktopName(string name)
        {
            _pMyLibraries.Desktop = name;
        }

        /// <summary>
        /// Collects the documents, music, pictures and videos paths in that order. It then drops
        /// every path whose first two backslash-separated segments equal, ignoring case, any entry
        /// of Filter.l_filterDirectory. Entry 0 of that shared array is cleared before filtering.
        /// On both the normal and the failure exit, it is reassigned from the user-profile path
        /// through Filter.getPreviousFolderPath, and other code reading the array sees that value.
        /// </summary>
        public List<String> GetMyLibraryPathList()
        {

            List<String> myLibraryPathList = new List<String>();

            // initialize.
            Filter.l_filterDirectory[0] = "";

            try
            {
                foreach (var pat in _pMyLibraries.MyDocumentsPathList)
                {
                    myLibraryPathList.Add(pat);
                }

                foreach (var pat in _pMyLibraries.MyMusicsPathList)
                {
                    myLibraryPathList.Add(pat);
                }

                foreach (var pat in _pMyLibraries.MyPicturesPathList)
                {
                    myLibraryPathList.Add(pat);
                }

                foreach (var pat in _pMyLibraries.MyVideosPathList)
                {
                    myLibraryPathList.Add(pat);
                }

                // COMMENT: 移除指定資料夾的下一層目錄.
                string[] splitSymbol = new string[] { @"\" };
                // Looping over a copy lets Remove shrink the list without breaking the
                // enumeration.
                foreach (string Path in myLibraryPathList.ToArray())
                {
                    string[] resultArr = Path.Split(splitSymbol, StringSplitOptions.None);

                    if (resultArr.Length >= 2)
                    {
                        string temp = resultArr[0] + splitSymbol[0] + resultArr[1];

                        foreach (string targetFilter in Filter.l_filterDirectory)
                        {
                            try
                            {
                                // A throw while checking one filter entry, such as a null entry,
                                // is logged, and the remaining entries are still checked.
                                if (temp.ToLowerInvariant().Equals(targetFilter.ToLowerInvariant()))
                                {
                                    myLibraryPathList.Remove(Path);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.e("[GetMyLibraryPathList] remove " + targetFilter + " in library path fail.", ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // COMMENT: 預防使用者profile變更, 強制使用舊路徑過濾.
                Filter.l_filterDirectory[0] = (Filter.getPreviousFolderPath(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)));

                // On failure, the paths gathered so far are returned, possibly only partly
                // filtered.
                Log.e(NAME + "[GetMyLibraryPathList] get library path fail.", ex);
                return myLibraryPathList;
            }

            // COMMENT: 預防使用者profile變更, 強制使用舊路徑過濾.
            Filter.l_filterDirectory[0] = (Filter.getPreviousFolderPath(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)));

            return myLibraryPathList;
        }

        public string GetDesktopDirectoryPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        }

        /// <summary>
        /// The status code from SHGetKnownFolderPath is stored in folderPath and not consulted, so
        /// the result is whatever the out parameter holds. It stays empty if the call throws.
        /// </summary>
        public string GetMyDownloadPath()
        {
            string downloadPath = String.Empty;

            try
            {
                var folderPath = SHGetKnownFolderPath(KnownFolder.Downloads, 0, IntPtr.Zero, out downloadPath);
            }catch(Exception ex)
            {
                Log.w(NAME + "can't get download folder", ex);
            }
            

            return downloadPath;
        }

        public string GetSystemDriveName()
        {
            // Takes the root of the System folder path; for example, C:\Windows\system32 gives
            // C:\, with the trailing backslash.
            return Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
        }

        /// <summary>
        /// Returns the first fixed drive whose Name, such as C:\, equals the system root ignoring
        /// case. It returns null when none matches, for example when the system drive is not
        /// reported as Fixed.
        /// </summary>
        public DriveInfo GetSystemDriveInfo()
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            DriveInfo resultDriveInfo = null;

            // COMMENT: Get the current boot in drives.
            string OSDrView = Instance.GetSystemDriveName();

            foreach (DriveInfo targetDrive in allDrives)
            {
                // COMMENT: 確認是否為本地硬碟,且本地硬碟是否為Boot in.
                if (targetDrive.DriveType == DriveType.Fixed && targetDrive.Name.Equals(OSDrView, StringComparison.CurrentCultureIgnoreCase))
                {
                    resultDriveInfo = targetDrive;
                    break;
                }
            }

            return resultDriveInfo;
        }

        /// <summary>
        /// Returns 0 for a directory that does not exist.
        /// </summary>
        public long GetDirectorySizeEx(string dir)
        {
            long size = 0;
            if (!Directory.Exists(dir))
            {
                return 0L;
            }
            // Any exception from the COM path switches to the recursive CalDirectorySize walk,
            // which logs what it cannot read and keeps counting the rest.
            try
            {
                // 使用Shell快速計算
                size += GetWSHFolderSize(dir);
            }
            catch
            {                 
                DirectoryInfo thisDir = new DirectoryInfo(dir);
              
                size += CalDirectorySize(thisDir);
            }
            return size;
        }

        /// <summary>
        /// FileSystemObject.GetFolder(...).Size totals every file beneath the folder, and
        /// FinalReleaseComObject then releases the COM object. Exceptions are not caught here;
        /// GetDirectorySizeEx relies on them to fall back to the managed walk.
        /// </summary>
        public long GetWSHFolderSize(string Fldr)
        {
            //Create new WshFSO interface.
            WshFSO FSO = new WshFSO();

            //Calculate length.
            long FldrSize = (long)FSO.GetFolder(Fldr).Size;

            //ALWAYS Release extern code.
            Marshal.FinalReleaseComObject(FSO);

            return FldrSize;
        }

        /// <summary>
        /// 計算資料夾大小
        /// </summary>
        /// <param name="dirPath">資料夾路徑</param>
        /// <returns></returns>
        public long CalDirectorySize(DirectoryInfo dirPath)
        {
            long size = 0;

            // Files and subfolders are summed in separate try blocks, so a folder whose file list
            // cannot be read still counts its subfolders, and an error partway through the file
            // loop keeps what was already added.
            try
            {
                // 取得目前資料夾下的檔案大小
                foreach (FileInfo fi in dirPath.GetFiles())
                {
                    size += fi.Length;
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "Exception on scan files.", ex);
            }
           

            // Each subfolder adds its own recursive total, so recursion depth follows the nesting
            // depth. If GetDirectories itself throws, no subfolder is counted, but the file total
            // above is kept.
            try
            {
                // 取得目前資料夾下一級資料夾
                foreach (DirectoryInfo di in dirPath.GetDirectories())
                {
                    // 遞迴取得下一級資料夾大小
                    size += CalDirectorySize(di);
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "Exception on scan directories.", ex);
            }

            return size;
        }

        /// <summary>
        /// Wraps an existing icon handle as a WPF ImageSource at the icon's full size; returns null
        /// if the conversion throws.
        /// </summary>
        public System.Windows.Media.ImageSource GetIconImage(System.Drawing.Icon myIcon)
        {
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(myIcon.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());       
            }catch(Exception ex)
            {
                Log.w(NAME + "[GetIconImage] can't get icon image through icon.", ex);
                return null;
            }
        }

        /// <summary>
        /// Extracts the icon the shell associates with the file and converts it the same way,
        /// logging start and end times at trace level. Any failure, including a missing file, gives
        /// null.
        /// </summary>
        public System.Windows.Media.ImageSource GetIconImage(string str_filePath)
        {
            try
            {

                DateTime dt = DateTime.Now;
                Log.t(NAME + "[GetIconImage] Start get icon of " + str_filePath + ". " + dt.ToString());

                System.Windows.Media.ImageSource ImgSrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                           System.Drawing.Icon.ExtractAssociatedIcon(str_filePath).Handle,
                           System.Windows.Int32Rect.Empty,
                           System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                DateTime dt2 = DateTime.Now;
                Log.t(NAME + "[GetIconImage] Finish get icon of " + str_filePath + ". " + dt2.ToString());

                return ImgSrc;
            }
            catch (Exception ex)
            {
                Log.w(NAME + "[GetIconImage] can't get icon image through file path.", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the current Windows user's SID in its S-1-... string form, or an empty string if
        /// it cannot be read.
        /// </summary>
        public String GetSIDstring()
        {
            string sidString = string.Empty;

            try
            {
                sidString= WindowsIdentity.GetCurrent().User.ToString();
            }
            catch (Exception ex)
            {
                Log.e(NAME + "Can't get SID", ex);
                return sidString;
            }

            return sidString;
        }

        /// <summary>
        /// Returns an empty string when the file is missing or its FileDescription is null or
        /// empty, even if ProductName has a value; otherwise it returns ProductName with
        /// surrounding spaces trimmed.
        /// </summary>
        public string GetFileProductName(string fileFullPath)
        {
            string productName = string.Empty;

            if (File.Exists(fileFullPath) == false)
            {
                return productName;
            }

            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(@fileFullPath);
            if (myFileVersionInfo.FileDescription == null
                || myFileVersionInfo.FileDescription == string.Empty)
            {
                return productName;
            }

            productName = myFileVersionInfo.ProductName;
            return productName.Trim();
        }

        /// <summary>
        /// Uses the same FileDescription gate as GetFileProductName, then returns CompanyName
        /// trimmed.
        /// </summary>
        public string GetFilePublisher(string fileFullPath)
        {
            string publisherName = string.Empty;

            if (File.Exists(fileFullPath) == false)
            {
                return publisherName;
            }

            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(@fileFullPath);

            if (myFileVersionInfo.FileDescription == null
                || myFileVersionInfo.FileDescription == string.Empty)
            {
                return publisherName;
            }

            publisherName = myFileVersionInfo.CompanyName;
            return publisherName.Trim();
        }

        /// <summary>
        /// Falls back to the bare file name when there is no description; for example,
        /// C:\Tools\app.exe gives app.exe. A description that exists is returned untrimmed.
        /// </summary>
        public string GetFileDescription(string fileFullPath)
        {
            string fileDescription = string.Empty;

            if (File.Exists(fileFullPath) == false)
            {
                return fileDescription;
            }

            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(@fileFullPath);

            if (myFileVersionInfo.FileDescription == null
                || myFileVersionInfo.FileDescription == string.Empty)
            {
                fileDescription = System.IO.Path.GetFileName(@fileFullPath);
            }
            else
            {
                fileDescription = myFileVersionInfo.FileDescription;
            }

            return fileDescription;
        }

        public string GetAssemblyName()
        {
            return _strAssemblyName;
        }

        /// <summary>
        /// Every step uses integer division by 1024, so fractions are dropped. For example,
        /// 1,610,612,736 bytes gives 1,572,864 KB, 1536 MB or 1 GB. Values outside the enum take
        /// the MB path.
        /// </summary>
        public long ConvertFileSize(long ByteSize, FileSizeLevel SizeLevel = FileSizeLevel.MB)
        {
            long convertValue = 0;

            long KBSize = ByteSize / 1024;

            try
            {
                switch (SizeLevel)
                {
                    case FileSizeLevel.GB:
                        convertValue = KBSize / 1024 / 1024;
                        break;
                    case FileSizeLevel.MB:
                        convertValue = KBSize / 1024;
                        break;
                    case FileSizeLevel.KB:
                        convertValue = KBSize;
                        break;
                    default:
                        convertValue = KBSize / 1024;
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[ConvertFileSize] convert file size fail: " + "ByteSize=" + ByteSize.ToString() + " SizeLevel=" + SizeLevel.ToString(), ex);
            }

            return convertValue;
        }

        /// <summary>
        /// Chooses the largest unit whose threshold the KB count strictly exceeds and returns the
        /// value, unit and a prefix symbol. floatpointNum affects only the GB case; TB keeps one
        /// decimal, and MB and KB are whole numbers. Because the tests are strict, exactly
        /// 1,048,576 bytes (1024 KB) reports as 1024 KB, not 1 MB.
        /// </summary>
        public SizePresent ConvertSizePresent(long ByteSize, int floatpointNum = 2)
        {
            double value = 0;
            string unit = string.Empty;
            string prefixsym = string.Empty;

            long KBSize = ByteSize / 1024;

            // check TB
            if (KBSize > 1073741824)
            {

                // Integer division truncates to whole GB before the final divide, so the one
                // decimal reflects only whole gigabytes.
                value = Math.Round(Convert.ToDouble(KBSize / 1024 / 1024) / 1024, 1);
                unit = "TB";
                prefixsym = string.Empty;
            }
            // check GB
            else if (KBSize > 1048576)
            {
                // Truncates to whole MB first: 1,610,612,736 bytes gives 1,572,864 KB, then 1536
                // MB, then 1.5 GB.
                value = Math.Round(Convert.ToDouble(KBSize / 1024) / 1024, floatpointNum);
                unit = "GB";
                prefixsym = string.Empty;
            }
            // check MB
            else if (KBSize > 1024)
            {
                // Math.Round rounds halves to even by default, so 2560 KB (2.5 MB) shows as 2 MB
                // and 3584 KB (3.5 MB) as 4 MB.
                value = Math.Round(Convert.ToDouble(KBSize / 1024d), 0);
                unit = "MB";
                prefixsym = string.Empty;
            }
            // check KB
            else if (KBSize >= 1)
            {
                // COMMENT: Release Note (8.05.1145.01).
                value = (Math.Round(Convert.ToDouble(KBSize), 0));

                unit = "KB";
                prefixsym = string.Empty;
            }
            else if (ByteSize == 0)
            {
                // Zero bytes shows as 0 KB.
                value = (Math.Round((Double)((Double)ByteSize / (Double)1024), 0));
                unit = "KB";
                prefixsym = string.Empty;
            }
            else
            {
                // Reached for 1 to 1023 bytes, where KBSize truncates to 0, and for any negative
                // size; both show as <1 KB.
                value = 1;
                unit = "KB";
                prefixsym = "<";
            }

            return new SizePresent(value, unit, prefixsym);
        }

        /// <summary>
        /// BitmapCacheOption.OnLoad reads the whole image during EndInit, so the source file is not
        /// held open afterwards. If any step throws, the error is logged and the unfinished
        /// BitmapImage is returned rather than null.
        /// </summary>
        public BitmapImage GetImage(string strImagePath)
        {
            BitmapImage logo = new BitmapImage();

            try
            {
                logo.BeginInit();
                logo.UriSource = new Uri(strImagePath, UriKind.RelativeOrAbsolute);
                logo.CacheOption = BitmapCacheOption.OnLoad;
                logo.EndInit();
            }catch(Exception ex)
            {
                Log.e(NAME + "[GetImage] Get Image fail.", ex);
            }

            return logo;
        }

        /// <summary>
        /// Builds alririo\CareCenter\TuneUp under the machine-wide application-data folder,
        /// typically C:\ProgramData, and creates it with any missing parents on first use. Errors
        /// from CreateDirectory, such as lacking permission, reach the caller.
        /// </summary>
        public string GetTuneUpCommonWorkFolder()
        {
            string workingFolder = string.Empty;

            workingFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "alririo\\CareCenter\\TuneUp");
            if (!System.IO.Directory.Exists(workingFolder))
            {
                System.IO.Directory.CreateDirectory(workingFolder);
            }
            return workingFolder;
        }

        public string GetTuneUpCommonConfigFolder()
        {
            string configFolder = string.Empty;

            // Calling GetTuneUpCommonWorkFolder first also creates the parent folder when it is
            // absent.
            configFolder = Path.Combine(GetTuneUpCommonWorkFolder(), "Config");
            if (!System.IO.Directory.Exists(configFolder))
            {
                System.IO.Directory.CreateDirectory(configFolder);
            }
            return configFolder;
        }

        public string GetTuneUpUserConfigFolder()
        {
            string configFolder = string.Empty;

            // Per-user folder under LocalApplicationData. This path has no "alririo" segment,
            // unlike the machine-wide one.
            configFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "CareCenter\\TuneUp\\Config");
            if (!System.IO.Directory.Exists(configFolder))
            {
                System.IO.Directory.CreateDirectory(configFolder);
            }
            return configFolder;
        }

        /// <summary>
        /// Reads the file's access control list, adds an Allow rule granting FullControl to the
        /// Everyone group (WorldSid), and writes the list back. Any failure, such as a missing file
        /// or lacking the right to change permissions, is logged and not rethrown.
        /// </summary>
        public void OpenFileFullAccessRight(string targetFileFullPath)
        {
            try
            {
                FileSecurity targetFileSecurity = System.IO.File.GetAccessControl(targetFileFullPath);
                SecurityIdentifier everyoneIdentity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                targetFileSecurity.AddAccessRule(
                    new FileSystemAccessRule(
                                        everyoneIdentity,
                                        FileSystemRights.FullControl, 
                                        AccessControlType.Allow));

                System.IO.File.SetAccessControl(targetFileFullPath, targetFileSecurity);
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[OpenFileFullAccessRight] Open file access right fail. " + targetFileFullPath, ex);
            }
        }

        /// <summary>
        /// SHGFI_USEFILEATTRIBUTES makes the shell answer from the name and the given attribute
        /// without opening the file, so a bare extension such as .txt, or a path that does not
        /// exist, still gets a type name. A zero return or an exception gives an empty string. The
        /// local FILE_ATTRIBUTE_NORMAL has the same value as the class constant it hides.
        /// </summary>
        public string GetFileTypeDescription(string fileNameOrExtension)
        {
            uint FILE_ATTRIBUTE_NORMAL = 0x80;

            try
            {
                SHFILEINFO fileInfo;

                if (IntPtr.Zero != SHGetFileInfo(fileNameOrExtension,
                    FILE_ATTRIBUTE_NORMAL,
                    out fileInfo,
                    (uint)Marshal.SizeOf(typeof(SHFILEINFO)),
                    (SHGFI_USEFILEATTRIBUTES | SHGFI_TYPENAME)))
                {
                    return fileInfo.szTypeName;
                }

            }
            catch (Exception ex)
            {
                Log.w(NAME + "[GetFileTypeDescription] can't get file extension type description.", ex);
            }

            return String.Empty;
        }

        /// <summary>
        /// Fills the MUIStringCommon.Drive template with the first character of the drive name;
        /// with a template such as "%C% drive", D:\ becomes "D drive". A null or empty drive name
        /// makes Substring throw, which is logged and gives an empty string.
        /// </summary>
        public string DiskNameConvert(string str_DriveName)
        {
            try
            {
                return MUIStringCommon.Instance.Drive.Replace("%C%", str_DriveName.Substring(0, 1));
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[DiskNameConvert] can't convert the drive name: " + str_DriveName, ex);
                return "";
            }
        }

        /// <summary>
        /// Reverses DiskNameConvert. If the label contains the template's fixed text (with %C%
        /// removed and the rest trimmed), compared ignoring case, it returns the label's first
        /// character plus a colon; "D drive" gives D:. Otherwise it returns an empty string.
        /// Because the letter is read from position 0, the round trip recovers the drive only when
        /// the template starts with %C%.
        /// </summary>
        public string DiskNameReConvert(string str_DriveShowName)
        {
            string driveName = String.Empty;

            if (str_DriveShowName.IndexOf(MUIStringCommon.Instance.Drive.Replace("%C%", "").Trim(), StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                driveName = str_DriveShowName.Substring(0, 1) + ":";
            }

            return driveName;
        }

        /// <summary>
        /// Waits up to ms milliseconds (1000 by default) for the thread to end on its own, then
        /// calls Abort if it is still running. Returns true only when the thread was alive on entry
        /// and Join or Abort completed without throwing; a null or already finished thread returns
        /// false.
        /// </summary>
        public bool StopThread(Thread workingthread, string description, double ms = 1000d)
        {
            TimeSpan duration = TimeSpan.FromMilliseconds(ms);
            bool isStop = false;

            try
            {
                if (workingthread != null && workingthread.IsAlive)
                {
                    // Tweak: Get the thread stop state status.
                    if (!workingthread.Join(duration))
                    {
                        workingthread.Abort();
                    }

                    isStop = true;
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[StopThread] Can't stop the thread from description successfully.", ex);

                isStop = false;
            }

            return isStop;
        }
    }
}
