/*
 * Shell, file-system and formatting helpers for the tune-up plug-in, reached through a lazily
 * created shared Instance. Each instance owns one MyLibraries, whose display names it exposes
 * through Get/Set pairs and whose folder paths GetMyLibraryPathList merges and filters against
 * Filter.l_filterDirectory. GetDirectorySizeEx measures a folder with the Windows Script Host
 * FileSystemObject and falls back to a recursive DirectoryInfo walk. ConvertSizePresent and
 * ConvertFileSize turn byte counts into display units. Other methods read file version data, shell
 * type names and icons, convert drive names with the MUIStringCommon Drive template, create
 * working folders on demand, and stop threads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using LogDebug;
using System.Diagnostics;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class TuneupUtility
    {
        #region WIN API
        /// <summary>
        /// Managed layout of the record that SHGetFileInfo fills. The fixed 260- and 80-character
        /// strings match the native display-name and type-name buffers, and Marshal.SizeOf of this
        /// struct is passed as its byte size.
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
        
        /// <summary>
        /// Returns zero on failure, which GetFileTypeDescription treats as meaning there is no type
        /// name.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Auto)]
        static extern IntPtr SHGetFileInfo(string pszPath,uint dwFileAttributes,out SHFILEINFO psfi,uint cbSizeFileInfo,uint uFlags);
        
        #region File Attribute Flags
        
        /// <summary>
        /// Win32 file attribute bits. GetFileTypeDescription passes FILE_ATTRIBUTE_NORMAL so the
        /// shell can describe a name without the file having to exist.
        /// </summary>
        private const uint FILE_ATTRIBUTE_READONLY = 0x00000001;  
        private const uint FILE_ATTRIBUTE_HIDDEN = 0x00000002;   
        private const uint FILE_ATTRIBUTE_SYSTEM = 0x00000004;  
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;  
        private const uint FILE_ATTRIBUTE_ARCHIVE = 0x00000020;
        private const uint FILE_ATTRIBUTE_DEVICE = 0x00000040; 
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080; 
        private const uint FILE_ATTRIBUTE_TEMPORARY = 0x00000100; 
        private const uint FILE_ATTRIBUTE_SPARSE_FILE = 0x00000200;  
        private const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400;  
        private const uint FILE_ATTRIBUTE_COMPRESSED = 0x00000800; 
        private const uint FILE_ATTRIBUTE_OFFLINE = 0x00001000; 
        private const uint FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x00002000; 
        private const uint FILE_ATTRIBUTE_ENCRYPTED = 0x00004000; 
        private const uint FILE_ATTRIBUTE_VIRTUAL = 0x00010000; 
        #endregion
        #region flags
        /// <summary>
        /// Flags that select what SHGetFileInfo fills in; they are combined with bitwise OR in
        /// uFlags.
        /// </summary>
        private const uint SHGFI_ICON = 0x000000100;
        private const uint SHGFI_DISPLAYNAME = 0x000000200;
        private const uint SHGFI_TYPENAME = 0x000000400;
        private const uint SHGFI_ATTRIBUTES = 0x000000800;
        private const uint SHGFI_ICONLOCATION = 0x000001000; 
        private const uint SHGFI_EXETYPE = 0x000002000;
        private const uint SHGFI_SYSICONINDEX = 0x000004000; 
        private const uint SHGFI_LINKOVERLAY = 0x000008000; 
        private const uint SHGFI_SELECTED = 0x000010000; 
        private const uint SHGFI_ATTR_SPECIFIED = 0x000020000;
        #endregion
        #region SHGFI_flag support IconSize 
        /// <summary>
        /// SHGFI_LARGEICON is zero, so a large icon is what an icon request gets when no size bit
        /// is set.
        /// </summary>
        private const uint SHGFI_LARGEICON = 0x000000000;
        private const uint SHGFI_SMALLICON = 0x000000001; 
        private const uint SHGFI_OPENICON = 0x000000002; 
        private const uint SHGFI_SHELLICONSIZE = 0x000000004;
        #endregion
        private const uint SHGFI_PIDL = 0x000000008;
        /// <summary>
        /// With this bit set, the shell works from the given attributes and the name's extension
        /// instead of opening the file.
        /// </summary>
        private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
        #endregion   
     
        #region Utility Singleton Instances
        /// <summary>
        /// Double-checked locking as in MUIStringCommon. The constructor stays public, so other
        /// instances can still exist, each with its own MyLibraries.
        /// </summary>
        static TuneupUtility _pTuneupUtility = null;
        static object _pInstanceLock = new object();
        public static TuneupUtility Instance
        {
            get
            {
                if (_pTuneupUtility == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pTuneupUtility == null)
                        {
                            _pTuneupUtility = new TuneupUtility();
                        }
                    }
                }
                return _pTuneupUtility;
            }
        }
        #endregion

        /// <summary>
        /// Target unit for ConvertFileSize: GB is 0, MB is 1 and KB is 2.
        /// </summary>
        public enum FileSizeLevel { GB = 0, MB, KB }

        private static string NAME = "[TuneupUtility] ";
        /// <summary>
        /// Same relative path as Constants.str_WorkingFolder.
        /// </summary>
        public const string str_WorkingFolder = @"CareCenter\TuneUp";
        string _strAssemblyName = "ACCTuneUpPlg";
        /// <summary>
        /// Created once per TuneupUtility, so its folder lists reflect the special folders as they
        /// were when this object was built.
        /// </summary>
        MyLibraries _pMyLibraries = null;
        public TuneupUtility()
        {
            _pMyLibraries = new MyLibraries();
        }
        #region Library folder name
        /// <summary>
        /// Get library name.
        /// </summary>
        /// <returns>library</returns>
        public string GetLibraryName()
        {
            // The names live in the MyLibraries instance, so a Set call changes what every later
            // Get on this TuneupUtility returns.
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
        /// <summary>
        /// get download name
        /// </summary>
        /// <returns>download</returns>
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
        #endregion

        #region Libraries folder path
        /// <summary>
        /// Get library's path.
        /// </summary>
        public List<string> GetMyLibraryPathList()
        {
            // Collects the Documents, Music, Pictures and Videos paths in that order, then drops
            // any path whose first two backslash-separated parts match an entry of
            // Filter.l_filterDirectory, ignoring case.
            List<string> pathList = new List<string>();
            // Entry 0 is emptied while the filter runs and is rewritten from the user profile path
            // on both exits below. An empty entry never matches, because the compared prefix
            // always contains a backslash.
            Filter.l_filterDirectory[0] = "";
            try
            {

                foreach (String myDocumentString in _pMyLibraries.MyDocumentsPathList)
                {
                    pathList.Add(myDocumentString);
                }
                foreach (String myMusicString in _pMyLibraries.MyMusicsPathList)
                {
                    pathList.Add(myMusicString);
                }
                foreach (String myPicturesString in _pMyLibraries.MyPicturesPathList)
                {
                    pathList.Add(myPicturesString);
                }
                foreach (String myVideosStirng in _pMyLibraries.MyVideosPathList)
                {
                    pathList.Add(myVideosStirng);
                }
                // remove E:\Users\username
                string[] removeString = { @"\" };
                // Loops over a copy so that calling Remove on pathList doesn't break the
                // enumeration.
                foreach (string sourcePath in pathList.ToArray())
                {
                    // Example: C:\Users\name\Documents splits into C:, Users, name and Documents,
                    // so deletePath becomes C:\Users.
                    string[] strTemp = sourcePath.Split(removeString, StringSplitOptions.None);
                    // A path with no backslash is kept without filtering.
                    if (strTemp.Length >= 2)
                    {
                        string deletePath = strTemp[0] + removeString[0] + strTemp[1];
                        foreach (string remove in Filter.l_filterDirectory )
                        {
                            try
                            {
                                // A null filter entry throws here; the inner catch logs it and the
                                // loop moves on to the next entry.
                                if (deletePath.ToLowerInvariant().Equals(remove.ToLowerInvariant()))
                                {
                                    pathList.Remove(sourcePath);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.e("[GetMyLibraryPathList] remove " + remove + " in library path fail.", e);
                            }
                        }
                    }
                }
                //end remove
            }
            catch (Exception e)
            {
                // The entry is restored on this path too, so an error still leaves it set, and the
                // paths gathered before the error are returned.
                Filter.l_filterDirectory[0] = Filter.getPreviousFolderPath(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
                Log.e(NAME + "[GetMyLibraryPathList] get library path fail.", e);
                return pathList;
            }
            Filter.l_filterDirectory[0] = Filter.getPreviousFolderPath(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            return pathList;

        }

        /// <summary>
        /// Get user's Desktop folder
        /// </summary>
        public string GetDesktopDirectoryPath()
        {
            // If the folder isn't defined for the user, GetFolderPath returns an empty string.
            string desktopFolderString = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            return desktopFolderString;
        }

        /// <summary>
        ///  Get user's download folder
        /// </summary>
        public string GetMyDownloadPath()
        {
            string strDownloadPath = string.Empty;
            try
            {
                // The returned HRESULT is not read. The method returns whatever path the call
                // writes, or an empty string if the call throws.
                SHGetKnownFolderPath(KnownFolder.Downloads, 0, IntPtr.Zero, out strDownloadPath);
            }
            catch (Exception e)
            {
                Log.w(NAME + "can't get download folder", e);
            }
            return strDownloadPath;
        }
        /// <summary>
        /// Get System disk name
        /// </summary>
        public string GetSystemDriveName()
        {
            // GetPathRoot keeps the trailing separator, so C:\Windows\System32 becomes C:\, the
            // same form that DriveInfo.Name uses in GetSystemDriveInfo.
            string driveNameString = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            return driveNameString;
        }
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
            uint dwFlags,
            IntPtr hToken,
            out string pszPath);

        public static class KnownFolder
        {
            /// <summary>
            /// Known-folder identifier that GetMyDownloadPath passes to SHGetKnownFolderPath.
            /// </summary>
            public static readonly Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
        }

        /// <summary>
        /// Get system driveinfo
        /// </summary>
        public System.IO.DriveInfo GetSystemDriveInfo()
        {
            // Picks the first fixed drive whose root name equals the system drive root, ignoring
            // case. Returns null when none matches, for example when the system volume isn't
            // reported as Fixed.
            System.IO.DriveInfo[] driveList = System.IO.DriveInfo.GetDrives();
            System.IO.DriveInfo systemDriveInfo = null;

            string str_SystemDrive = Instance.GetSystemDriveName();

            foreach (System.IO.DriveInfo di in driveList)
            {
                if (di.DriveType == System.IO.DriveType.Fixed)
                {
                    if (di.Name.Equals(str_SystemDrive, StringComparison.CurrentCultureIgnoreCase))
                    {
                        systemDriveInfo = di;
                        break;
                    }
                }
            }
            return systemDriveInfo;
        }
        #endregion
        /// <summary>
        /// first try use WSH COMObject 
        /// second try use the CalDirectorySize method
        /// </summary>
        /// <param name="dir">location is client setting</param>
        #region Folder Size
        public long GetDirectorySizeEx(string dir)
        {
            // A missing folder gives 0. Any exception on the COM path switches to
            // CalDirectorySize. Both calls go through the shared Instance rather than this object.
            long si = 0;
            if (!Directory.Exists(dir))
            {
                return 0;
            }
            try
            {
                si += Instance.GetWSHFolderSize(dir);
            }
            catch
            {
                si += Instance.CalDirectorySize(new DirectoryInfo(dir));
            }
            return si;
        }
        /// <summary>
        /// Get path folder size  with WSH COMObject
        /// </summary>
        public Int64 GetWSHFolderSize(String Fldr)
        {
            // The FileSystemObject is released once the size has been read; an exception raised
            // before that point propagates to GetDirectorySizeEx.
            IWshRuntimeLibrary.FileSystemObject FSO = new IWshRuntimeLibrary.FileSystemObject();
            Int64 Size = (long)FSO.GetFolder(Fldr).Size;
            Marshal.FinalReleaseComObject(FSO);
            return Size;
        }
        /// <summary>
        /// use io.directoryInfo to get dir size
        /// </summary>
        public long CalDirectorySize(DirectoryInfo dirPath)
        {
            // Recursive sum of file lengths, first the files in this folder and then each
            // subfolder. An error in either listing is logged, and the files or folders not yet
            // added are left out, so the walk carries on with a partial total.
            long size = 0;
            try
            {
                FileInfo[] fis = dirPath.GetFiles();
                foreach (System.IO.FileInfo fi in fis)
                {
                    size += fi.Length;
                }
            }
            catch (Exception e)
            {
                Log.e(NAME + "Exception on scan files.",e);
            }
            DirectoryInfo[] dirs;
            try
            {
                dirs = dirPath.GetDirectories();
                foreach (System.IO.DirectoryInfo di in dirs)
                {
                    size += CalDirectorySize(di);
                }
            }
            catch (Exception e)
            {

                Log.e(NAME + "Exception on scan directories.",e);
            }
            return size;
        }
        #endregion
        /// <summary>
        /// use file size to presentation
        /// </summary>
        /// <param name="ByteSize">size</param>
        /// <param name="floatpointNum">floatpoint</param>
        public SizePresent ConvertSizePresent(long ByteSize, int floatpointNum = 2)
        {
            double pre_size = 0;
            string pre_format = string.Empty;
            string pre_mark = string.Empty; ;
            // Holds the size in kilobytes (bytes / 1024, truncated), and every threshold below is
            // in KB.
            long megabytes = ByteSize / 1024; // mega = 1048576;
            // Above 1,073,741,824 KB: whole gigabytes by integer division, then divided by 1024
            // and rounded to one decimal place, ignoring floatpointNum.
            if ((megabytes > 1073741824))
            {
                double magabytesOverGb = Convert.ToDouble(megabytes / 1024 / 1024);
                pre_size = Math.Round(magabytesOverGb / 1024, 1);
                pre_format = "TB";
            }
            else if (megabytes > 1048576) // Mega = 1048576
            {
                // Example: 3,000,000,000 bytes is 2,929,687 KB. Dividing by 1024 truncates to
                // 2,861, and 2861 / 1024 rounds to 2.79 GB with the default two decimals.
                double magabytesOverGb = Convert.ToDouble(megabytes / 1024);
                pre_size = Math.Round(magabytesOverGb / 1024, floatpointNum);
                pre_format = "GB";
            }
            else if (megabytes > 1024)
            {
                // Example: 5,000,000 bytes is 4,882 KB, and 4882 / 1024.0 = 4.77 rounds to 5 MB.
                // MB and KB results are always whole numbers.
                pre_size = Math.Round(Convert.ToDouble(megabytes / 1024.0), 0);
                pre_format = "MB";
            }
            else if (megabytes >= 1)
            {
                pre_size = Math.Round(Convert.ToDouble(megabytes), 0);
                pre_format = "KB";
            }
            else if (ByteSize == 0)
            {
                // Exactly zero shows as 0 KB.
                pre_size = 0;
                pre_format = "KB";
            }
            else
            {
                // Sizes of 1 to 1023 bytes, and any negative size, show as < 1 KB.
                pre_size = 1;
                pre_format = "KB";
                pre_mark = "<";
            }
            return new SizePresent(pre_size, pre_format, pre_mark);
        }
       
        /// <summary>
        /// Use the icon object to get icon image
        /// </summary>
        /// <param name="myIcon">icon</param>
        public ImageSource GetIconImage(Icon myIcon)
        {
            try
            {
                // Int32Rect.Empty takes the whole icon. Any failure, a null icon included, is
                // logged and returns null.
                ImageSource icon = Imaging.CreateBitmapSourceFromHIcon(myIcon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                return icon;
            }
            catch (Exception e)
            {                
                Log.w(NAME + "[GetIconImage] can't get icon image through icon.",e);
                return null;
            }        

        }
        /// <summary>
        /// Use the file path to get icon image
        /// </summary>
        public ImageSource GetIconImage(String str_filePath)
        {
            try
            {
                // The two Log.t calls bracket the extraction with timestamps so its duration can
                // be read from the log.
                DateTime t1 = DateTime.Now;
                Log.t(NAME + "[GetIconImage] Start get icon of "+ str_filePath +". " + t1.ToString());

                // ExtractAssociatedIcon throws for a file that doesn't exist; that error, like any
                // other, is logged and null is returned.
                Icon myIcon = Icon.ExtractAssociatedIcon(str_filePath);
                ImageSource icon = Imaging.CreateBitmapSourceFromHIcon(myIcon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                DateTime t2 = DateTime.Now;
                Log.t(NAME + "[GetIconImage] Finish get icon of " + str_filePath + ". " + t2.ToString());
                return icon;

            }
            catch (Exception e)
            {
                Log.w(NAME + "[GetIconImage] can't get icon image through file path.",e);
                return null;
            }

        }

        /// <summary>
        /// get sid
        /// </summary>
        public string GetSIDstring()
        {
            // The user SID of the current Windows identity in its S-1-… string form, or an empty
            // string on failure.
            string SIDString = string.Empty;
            try
            {
                WindowsIdentity userIdentity = WindowsIdentity.GetCurrent();
                System.Security.Principal.SecurityIdentifier userSID = userIdentity.User;
                SIDString = userSID.ToString();
            }
            catch (Exception e)
            {
                Log.e(NAME + "Can't get SID", e);
                return SIDString;
            }
            return SIDString;
        }

        /// <summary>
        /// use path to find exe verion for application product name 
        /// </summary>
        /// <param name="fileFullPath">target file</param>
        public string GetFileProductName(string fileFullPath)
        {
            // Returns an empty string when the file doesn't exist or has no FileDescription, even
            // if a ProductName is present; otherwise returns the trimmed ProductName.
            string fileVersion = string.Empty;
            if (!File.Exists(fileFullPath)) return fileVersion;
            FileVersionInfo fvinfo = FileVersionInfo.GetVersionInfo(fileFullPath);
            if (fvinfo.FileDescription == null || fvinfo.FileDescription == string.Empty) return fileVersion;
            fileVersion = fvinfo.ProductName;
            return fileVersion.Trim();        
        }
        /// <summary>
        /// find exe verion for publisher
        /// </summary>
        /// <param name="fileFullPath">target file</param>
        public string GetFilePublisher(string fileFullPath)
        {
            // Uses the same FileDescription gate as GetFileProductName, then returns the trimmed
            // CompanyName.
            string filePublisher = string.Empty;
            if (!File.Exists(fileFullPath)) return filePublisher;
            FileVersionInfo fvinfo = FileVersionInfo.GetVersionInfo(fileFullPath);
            if (fvinfo.FileDescription == null || fvinfo.FileDescription == string.Empty) return filePublisher;
            filePublisher = fvinfo.CompanyName;
            return filePublisher.Trim();        
        }
        /// <summary>
        /// find exe description 
        /// </summary>
        /// <param name="fileFullPath">target file</param>
        public string GetFileDescription(string fileFullPath)
        {
            string fileDescription = string.Empty;
            if (!File.Exists(fileFullPath)) return fileDescription;
            FileVersionInfo fvinfo = FileVersionInfo.GetVersionInfo(fileFullPath);
            // With no description, the file name is used instead: C:\Tools\app.exe gives app.exe.
            if (fvinfo.FileDescription == null || fvinfo.FileDescription == string.Empty)
            {
               fileDescription = Path.GetFileName(fileFullPath);
            }
            else
            {
                fileDescription = fvinfo.FileDescription;
            }
            return fileDescription;          
        }
        #region GetAssemblyName
        /// <summary>
        /// get tuneup assemblyname
        /// </summary>
        /// <returns>assembly name</returns>
        public string GetAssemblyName()
        {
            return _strAssemblyName;
        }
        #endregion
        /// <summary>
        /// Convert byte size to target file size level
        /// </summary>
        /// <param name="ByteSize">origin file size</param>
        /// <param name="SizeLevel">new file size level</param>
        public long ConvertFileSize(long ByteSize, FileSizeLevel SizeLevel = FileSizeLevel.MB)
        {
            // Integer division truncates at each step. For 1,610,612,736 bytes the result is 1 for
            // GB, 1,536 for MB and 1,572,864 for KB, and a size under one unit becomes 0.
            long newSize = 0;
            long tempKB = ByteSize / 1024;
            try { 
            switch (SizeLevel)
            {
                case FileSizeLevel.GB:
                        long tempMB = tempKB / 1024; 
                        newSize =  tempMB / 1024;
                    break;
                case FileSizeLevel.MB:
                    newSize = tempKB / 1024;
                    break;
                case FileSizeLevel.KB:
                    newSize = tempKB;
                    break;
                // Any FileSizeLevel value outside the three named ones falls back to the MB
                // result.
                default:
                    newSize = tempKB/1024;
                    break;
            }            
            }catch(Exception e)
            {
                Log.e(NAME + "[ConvertFileSize] convert file size fail: ByteSize="+ ByteSize.ToString() + " SizeLevel="+ SizeLevel.ToString(),e);
            }
            return newSize;
        }
        public string GetFileTypeDescription(string fileNameOrExtension)
        {



            try
            {
                SHFILEINFO shfi;
                // The argument can be a bare extension such as .txt or a full file name. With
                // SHGFI_USEFILEATTRIBUTES the shell answers from the extension, and a zero return
                // gives an empty string.
                if (SHGetFileInfo(fileNameOrExtension, FILE_ATTRIBUTE_NORMAL, out shfi, (uint)Marshal.SizeOf(typeof(SHFILEINFO)), (SHGFI_TYPENAME | SHGFI_USEFILEATTRIBUTES)) != IntPtr.Zero)
                    return shfi.szTypeName;
                else
                    return string.Empty;

            }
            catch (Exception e)
            {
                Log.w(NAME + "[GetFileTypeDescription] can't get file extension type description.",e);
                return string.Empty;
            }
        }


        /// <summary>
        /// Convert drive name [Windows 31.0 GB] to drive letter [C]
        /// </summary>
        /// <param name="str_DriveName">disk name</param>
        public string DiskNameConvert(string str_DriveName)
        {
            try
            {
                // Replaces every %C% in the MUIStringCommon Drive template with the first
                // character of the input, so the template "%C% Drive" with the input C:\ gives C
                // Drive. Empty input throws in Substring and is logged, and an empty string is
                // returned.
                string str_ConverName = (MUIStringCommon.Instance.Drive.Replace("%C%", str_DriveName.Substring(0, 1)));
                return str_ConverName;
            }
            catch (Exception e)
            {

                Log.e(NAME + "[DiskNameConvert] can't convert the drive name: " + str_DriveName, e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Convert drive letter or user input drive name [C] to [Windows] (using drive letter)
        /// </summary>
        /// <param name="str_DriveShowName">user input disk name</param>
        public string DiskNameReConvert(string str_DriveShowName)
        {

            string str_DriveName = string.Empty;
            // Searches the input for the template with %C% removed and trimmed: "%C% Drive" leaves
            // Drive, so D Drive yields D:. An empty template leaves an empty search string that
            // IndexOf finds at 0, so any input matches. When there is no match, an empty string is
            // returned.
            int int_ConvertName = str_DriveShowName.IndexOf(MUIStringCommon.Instance.Drive.Replace("%C%", "").Trim(), StringComparison.CurrentCultureIgnoreCase);
            if (int_ConvertName != -1)
            {
                str_DriveName = str_DriveShowName.Substring(0, 1) + ":";
                return str_DriveName;
            }

            return str_DriveName;
        }

        /// <summary>
        /// Stop the working thread
        /// </summary>
        /// <param name="workingthread">thread</param>
        /// <param name="description">info</param>
        /// <param name="ms">time of Miniseconds</param>
        public bool StopThread(System.Threading.Thread workingthread, string description, double ms = 1000)
        {
            // Waits up to ms milliseconds for the thread to end and calls Abort if it hasn't.
            // Returns true once a live thread has been handled this way, and false for a null or
            // already finished thread or when Join or Abort throws.
            TimeSpan threadwaittime = System.TimeSpan.FromMilliseconds(ms);
            Boolean str_cntInLastUpdateTime = false;
            try
            {

                if ((workingthread != null) && (workingthread.IsAlive))
                {
                    Boolean joinResult;
                    joinResult = workingthread.Join(threadwaittime);

                    if (!joinResult)
                        workingthread.Abort();
                    str_cntInLastUpdateTime = true;
                }

            }
            catch (Exception e)
            {
                Log.e(NAME + "[StopThread] Can't stop the thread from description successfully.",e);
                str_cntInLastUpdateTime = false;
            }
            return str_cntInLastUpdateTime;

        }

        /// <summary>
        /// get bitmapimage
        /// </summary>
        /// <param name="strImagePath">image path</param>
        public BitmapImage GetImage(string strImagePath)
        {
            // OnLoad makes EndInit read the whole image into memory, so the file isn't held open
            // afterwards. On failure the error is logged and the BitmapImage is still returned,
            // possibly without a loaded image.
            BitmapImage pSoftwareImage = new BitmapImage();
            try
            {
                pSoftwareImage.BeginInit();
                pSoftwareImage.UriSource = new Uri(strImagePath, UriKind.RelativeOrAbsolute);
                pSoftwareImage.CacheOption = BitmapCacheOption.OnLoad;
                pSoftwareImage.EndInit();
            }
            catch (Exception e)
            {
                Log.e(NAME + "[GetImage] Get Image fail.", e);
            }
            return pSoftwareImage;
        }

        public string GetTuneUpCommonWorkFolder()
        {
            string folder = string.Empty;
            // A fixed relative path under the all-users application data folder, created if
            // missing so that callers can write into it right away.
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"alririo\CareCenter\TuneUp");
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

            return folder;
        }
        public string GetTuneUpCommonConfigFolder()
        {
            string folder = string.Empty;
            // Config subfolder of the common work folder; calling this also creates the work
            // folder.
            folder = Path.Combine(GetTuneUpCommonWorkFolder(),"Config");
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            return folder;
        }

        public string GetTuneUpUserConfigFolder()
        {
            string folder = string.Empty;
            // Per-user counterpart under local application data, also created on demand.
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"CareCenter\TuneUp\Config");
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            return folder;
        }
        /// <summary>
        /// Open target file full access right(if exists)
        /// </summary>
        /// <param name="targetFileFullPath">target file</param>
        public void OpenFileFullAccessRight(string targetFileFullPath)
        {
            try
            {
                // Adds an Allow rule that grants FullControl to the world SID to the file's
                // existing ACL, then writes the ACL back. A missing file or a denied ACL change is
                // logged, and the ACL stays as it was.
                FileSecurity fileSecurity = File.GetAccessControl(targetFileFullPath);
                SecurityIdentifier everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(everyoneSid, FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(targetFileFullPath, fileSecurity);
            }
            catch (Exception e)
            {
                Log.e(NAME + "[OpenFileFullAccessRight] Open file access right fail. " + targetFileFullPath, e);
            }
        }
    }
}
