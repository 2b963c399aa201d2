/*
 * Finds, measures and cleans three kinds of junk: the Internet Explorer, Firefox and Chrome
 * caches, the per-user Temp folder and the recycle bin. The browser path lookups return only
 * directories that exist, and the same lists feed both GetBrowserCacheSize and ClearBrowserCache,
 * so the reported size and the cleaned set follow the same rules. The Temp folder is measured by
 * CalDirectorySize and cleaned by EmptyDirectoryByAccessDate with the same day-based age filter.
 * The recycle bin is emptied through SHEmptyRecycleBin and measured through the Shell.Application
 * COM object.
 */
using LogDebug;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using Alririo.CareCenter.ACCUtilities;
using Microsoft.Win32;
using Shell32;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class CleanJunkFileManager
    {
        #region SHQueryRecycleBin
        // Constants 
        private enum RecycleFlags : uint
        {
            SHERB_NOCONFIRMATION = 0x00000001,
            SHERB_NOPROGRESSUI = 0x00000002,
            SHERB_NOSOUND = 0x00000004
        }
        //Structures needed from the DLL files 		
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct SHQUERYRBINFO
        {
            public int cbSize;
            public Int64 i64Size;
            public Int64 i64NumItems;
        }

        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        static extern uint SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlags dwFlags);
        #endregion


        #region reg key api
        /// <summary>
        /// GetFirefoxCachePath calls this overload to read the profile's Path value from
        /// profiles.ini into a StringBuilder.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string section,
              string key, string def, StringBuilder retVal,
                int size, string filePath);
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(int Section, string Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnString, int nSize, string lpFilename);
        #endregion
        // Instance Pattern 
        private static CleanJunkFileManager _pCleanJunkFileManager = null;
        private static object _pInstanceLock = new();

        private static string NAME = "[CleanJunkFileManager] ";

        /// <summary>
        /// Lazily creates one shared instance with double-checked locking, so the lock is taken
        /// only until the instance exists. The constructor is public, so separately created
        /// instances each get their own m_iAccessDate.
        /// </summary>
        public static CleanJunkFileManager Instance
        {
            get {
                if (_pCleanJunkFileManager == null) {
                    lock (_pInstanceLock) {
                        if (_pCleanJunkFileManager == null) {
                            _pCleanJunkFileManager = new CleanJunkFileManager();
                        }
                    }
                }
                return _pCleanJunkFileManager;
            }
        }

        #region Variables

        /// <summary>
        /// Age threshold in days. When the age check is on, a file counts only if both its last
        /// write and its last access are more than this many days ago. Temp folder sizing and
        /// cleaning share this value, so the two agree.
        /// </summary>
        private int m_iAccessDate = 7; //days

        #endregion 

        // Constructor 
        public CleanJunkFileManager()
        {
        }

        #region Private Method

        /// <summary>
        /// Returns true when an uninstall entry's DisplayName and Publisher both contain the given
        /// texts, compared case-insensitively. The native Uninstall key is searched first. The
        /// WOW6432Node key is searched only on a 64-bit OS and only if the first search found
        /// nothing.
        /// </summary>
        private bool CheckBrowserAvailable(string str_Displayname, string str_Publisher)
        {
            bool isExist = false; 
            //Get Installed info from Reg 

            #region 32bit/native
            string uninstallRegKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstallRegKey))
            {
                // A missing key yields an empty name list instead of a null dereference, so the
                // loop simply does nothing.
                foreach (string skName in rk?.GetSubKeyNames() ?? new string[0])
                {
                    string displayName = (string)rk.OpenSubKey(skName).GetValue("DisplayName");
                    // Entries without a DisplayName are skipped. Publisher is read only after a
                    // name match, and the first entry that matches both ends the search.
                    if (displayName != null && displayName.IndexOf(str_Displayname, StringComparison.CurrentCultureIgnoreCase) != -1)
                    {
                        string publisherName = (string)rk.OpenSubKey(skName).GetValue("Publisher");
                        if (publisherName != null && publisherName.IndexOf(str_Publisher, StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            isExist = true;
                            break;
                        }
                    }
                }
            }

            if (isExist)
                return isExist;
            #endregion

            #region 64bit
            if (Environment.Is64BitOperatingSystem)
            {
                string uninstallRegKey64bit = "SOFTWARE\\WOW6432node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstallRegKey64bit))
                {
                    foreach (string skName in rk?.GetSubKeyNames() ?? new string[0])
                    {
                        string displayName = (string)rk.OpenSubKey(skName).GetValue("DisplayName");
                        if (displayName != null && displayName.IndexOf(str_Displayname, StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            string publisherName = (string)rk.OpenSubKey(skName).GetValue("Publisher");
                            if (publisherName != null && publisherName.IndexOf(str_Publisher, StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                isExist = true;
                                break;
                            }
                        }
                    }
                }
            }
            #endregion

            return isExist;
        }

        /// <summary>
        /// Deletes files under dirPath recursively and then removes each subdirectory left empty;
        /// dirPath itself is kept. With the age check on, a file written 10 days ago but read 3
        /// days ago stays. Failures on single files or subdirectories are swallowed so one locked
        /// item does not stop the rest; only a failure to list a directory is logged.
        /// </summary>
        private void EmptyDirectoryByAccessDate(DirectoryInfo dirPath, bool isCheckAccessDate = false)
        {
            DateTime dt_Now = DateTime.Now;
            // Delete all files 
            try
            {
                FileInfo[] subFiles = dirPath.GetFiles();
                foreach (FileInfo file in subFiles)
                {
                    try
                    {
                        TimeSpan modify = dt_Now - file.LastWriteTime;
                        TimeSpan access = dt_Now - file.LastAccessTime;
                        // TotalDays is fractional, so with a limit of 7 a file aged 7.5 days
                        // qualifies and one aged exactly 7 days does not.
                        if (!isCheckAccessDate || (modify.TotalDays > m_iAccessDate && access.TotalDays > m_iAccessDate))
                        {
                            // Deletion 
                            File.SetAttributes(file.FullName, FileAttributes.Normal);
                            // The attributes were reset to Normal just before this call, so a
                            // read-only flag does not make the delete fail.
                            file.Delete();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Log.w(NAME + "Can't delete the files.", ex);
            }

            // Delete all directories 
            try
            {
                DirectoryInfo[] subDirs = dirPath.GetDirectories();

                foreach (DirectoryInfo subdir in subDirs)
                {
                    try
                    {
                        // Subdirectories are emptied depth first and deleted only if nothing
                        // remains, so a folder still holding recent files survives, and so does
                        // its parent.
                        EmptyDirectoryByAccessDate(subdir, isCheckAccessDate);

                        if (subdir.GetFiles().Count() == 0 && subdir.GetDirectories().Count() == 0)
                            subdir.Delete();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Log.w(NAME + "Can't delete directories.", ex);
            }    
        }

        /// <summary>
        /// Deletes every file and subdirectory under the path with no age check, keeping the root.
        /// Returns false only when the path does not exist; partial failures still return true.
        /// When a subdirectory cannot be deleted in one recursive call, it is emptied item by item
        /// instead, which removes whatever can be removed.
        /// </summary>
        private bool EmptyDirectory(string str_targetPath)
        {
            if (!Directory.Exists(str_targetPath))
            {
                return false; 
            }

            DirectoryInfo dirInfo = new DirectoryInfo(str_targetPath);
            // Delete all files 
            try 
            {
                FileInfo[] subFiles = dirInfo.GetFiles(); 
                foreach (FileInfo file in subFiles) 
                {
                    try
                    {
                        file.Delete();
                    }
                    catch
                    {
                    }
                }
            } 
            catch 
            {
                Log.w(NAME + "[EmptyDirectory] Can't delete files.");
            }

            // Delete all directories 
            try 
            {               
                DirectoryInfo[] subDirs = dirInfo.GetDirectories(); 

                foreach (DirectoryInfo subdir in subDirs)
                {
                    try
                    {
                        subdir.Delete(true);
                    }
                    catch
                    {
                        EmptyDirectory(subdir.FullName);
                    }
                }
            } 
            catch
            {
                Log.w(NAME + "[EmptyDirectory] Can't delete directory.");
            }

            return true; 
        }

        #endregion 

        #region Browser 

        /// <summary>
        /// Empties every cache directory the three lookups return; a browser with no found path
        /// adds nothing. Returns true regardless of how much was actually deleted.
        /// </summary>
        public bool ClearBrowserCache()
        {
            //IE
            List<String> IECachePath = GetIECachePath();
            for (int iIndex = 0; iIndex < IECachePath.Count(); iIndex++)
            {
                this.EmptyDirectory(IECachePath[iIndex]);
            }

            //Firefox
            List<String> FirefoxCachePath = GetFirefoxCachePath();
            for (int iIndex = 0; iIndex < FirefoxCachePath.Count(); iIndex++)
            {
                this.EmptyDirectory(FirefoxCachePath[iIndex]);
            }

            //Chrome
            List<String> ChromeCachePath = GetChromeCachePath();
            for (int iIndex = 0; iIndex < ChromeCachePath.Count(); iIndex++)
            {
                this.EmptyDirectory(ChromeCachePath[iIndex]);
            }
            return true;
        }

        /// <summary>
        /// Reads the Cache value of the current user's User Shell Folders key; RegistryKey.GetValue
        /// expands environment variables in REG_EXPAND_SZ values. An empty value falls back to
        /// INetCache under the user profile, while a missing value is null and fails the existence
        /// check. The list therefore holds zero or one entry, and a missing key throws inside the
        /// try, is logged, and yields an empty list.
        /// </summary>
        public List<string> GetIECachePath()
        {
            List<String> listIECacheDir = new List<String>();

            try
            {
                #region Using [REG] to query IE Cache dir
                using (RegistryKey reg = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders"))
                {
                    string sKeyName = "Cache";

                    string strIECacheDir = reg.GetValue(sKeyName) as string;
                    // If the cache is default.
                    // Example: C:\Users\XXX\AppData\Local\Microsoft\Windows\INetCache
                    if (strIECacheDir == String.Empty)
                    {
                        strIECacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"AppData\Local\Microsoft\Windows\INetCache");
                    }

                    if (Directory.Exists(strIECacheDir))
                    {
                        listIECacheDir.Add(strIECacheDir);
                    }
                }
                #endregion 
            }
            catch (Exception ex)
            {
                Log.w(NAME + "[GetIECachePath] Can't get IE Cache path.", ex);
            }

            return listIECacheDir;
        }

        /// <summary>
        /// Applies only when an uninstall entry for Mozilla Firefox by Mozilla exists. The profile
        /// comes from section Profile0 of profiles.ini, and that profile's prefs.js is scanned for
        /// browser.cache.disk.parent_directory. Without that setting, the Cache folder under the
        /// local application data copy of the same profile path is used. A missing prefs.js throws,
        /// is logged, and leaves the list empty.
        /// </summary>
        public List<String> GetFirefoxCachePath()
        {
            List<String> listFirefoxCacheDir = new List<String>();

            bool bFirefoxInstalled = false;

            bFirefoxInstalled = CheckBrowserAvailable("Mozilla Firefox", "Mozilla");
            if (bFirefoxInstalled)
            {
                #region Using [prefs.js] to query Firefox Cache dir

                string strFirefoxCacheDir = String.Empty;

                string pathFirefoxProfileIni = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\Firefox\profiles.ini");
                if (File.Exists(pathFirefoxProfileIni))
                {
                    try
                    {
                        StringBuilder strPrefsJsRootPath = new StringBuilder(255);
                        // The returned profile path is appended as a relative path under the
                        // roaming application data Firefox folder.
                        int i = GetPrivateProfileString("Profile0", "Path", null, strPrefsJsRootPath, 255, pathFirefoxProfileIni);
                        string pathFirefoxPrefsJs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\Firefox\" + strPrefsJsRootPath.ToString() + @"\prefs.js");

                        bool bFindItem = false;
                        using (StreamReader reader = new StreamReader(pathFirefoxPrefsJs))
                        {
                            string text;
                            while ((text = reader.ReadLine()) != null)
                            {
                                if (text.IndexOf("browser.cache.disk.parent_directory", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    string str1 = text.Substring(text.IndexOf(","));
                                    string str2 = text.Substring(0, text.Count() - 2);
                                    string str3 = text.Trim();
                                    // Takes the text between the first and last double quote after
                                    // the first comma and collapses doubled backslashes. For
                                    // user_pref("browser.cache.disk.parent_directory",
                                    // "D:\\FxCache"); str1 is , "D:\\FxCache"); and the result is
                                    // D:\FxCache.
                                    strFirefoxCacheDir = str1.Substring(str1.IndexOf("\"") + 1, str1.LastIndexOf("\"") - str1.IndexOf("\"") - 1).Replace("\\\\", "\\");
                                    bFindItem = true;
                                    break;
                                }
                            }
                        }
                        // If the cache is default then not find "browser.cache.disk.parent_directory" on pref.js in "Firefox\\default.XXX" or "Firefox\\default.default.XXX"
                        if (strFirefoxCacheDir == String.Empty || bFindItem == false)
                        {
                            // The default location repeats the profile path under local rather
                            // than roaming application data.
                            strFirefoxCacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Mozilla\Firefox\" + strPrefsJsRootPath.ToString() + @"\Cache");
                        }

                        // The chosen directory, whether from prefs.js or the default, is listed
                        // only if it exists.
                        if (System.IO.Directory.Exists(strFirefoxCacheDir))
                        {
                            listFirefoxCacheDir.Add(strFirefoxCacheDir);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.w(NAME + "[GetFirefoxCachePath] can't get firefox cache path.", ex);
                    }
                }

                #endregion 
            }
            return listFirefoxCacheDir;
        }

        /// <summary>
        /// Applies only when an uninstall entry for Google Chrome by Google exists. The base folder
        /// comes from a disk-cache-dir marker in the ChromeHTML open command if found; otherwise
        /// the local Default profile folder is used. Its Cache and Media Cache subfolders are each
        /// returned only if they exist, giving zero to two entries.
        /// </summary>
        public List<String> GetChromeCachePath()
        {
            List<String> listChromeCacheDir = new List<String>();
            bool bChromeInstalled = false;

            bChromeInstalled = CheckBrowserAvailable("Google Chrome", "Google");

            if (bChromeInstalled)
            {
                try
                {
                    String strChromeCacheDir = String.Empty;

                    using (RegistryKey reg = Registry.ClassesRoot.OpenSubKey(@"ChromeHTML\shell\open\command"))
                    {                      
                        // An empty value name reads the key's default value, which holds the open
                        // command line.
                        const string cmdKey = ""; 
                        var cmd = reg?.GetValue(cmdKey) as string;

                        #region Get the cache path that the user defined
                        // A null command or a missing marker gives -1, which leaves the path empty
                        // so the default below is used.
                        int i = cmd == null ? -1 : cmd.IndexOf(@"–disk-cache-dir=");
                        if (i != -1)
                        {
                            int j = cmd.IndexOf("\"", i);
                            int k = cmd.IndexOf("\"", j + 1);
                            strChromeCacheDir = cmd.Substring(j, k - j + 1);
                        }
                        #endregion 

                        // Set the default cache path
                        if (strChromeCacheDir == String.Empty)
                        {
                            strChromeCacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Google\Chrome\User Data\Default");
                        }

                        // Get the path that must be cleaned
                        if (System.IO.Directory.Exists(strChromeCacheDir))
                        {
                            String strChromeCacheDir01 = Path.Combine(strChromeCacheDir, "Cache");
                            String strChromeCacheDir02 = Path.Combine(strChromeCacheDir, "Media Cache");

                            if (System.IO.Directory.Exists(strChromeCacheDir01))
                            {
                                listChromeCacheDir.Add(strChromeCacheDir01);   
                            }

                            if (System.IO.Directory.Exists(strChromeCacheDir02))
                            {
                                listChromeCacheDir.Add(strChromeCacheDir02);   
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.w(NAME + "[GetChromeCachePath] Can't get Chrome Cache Path.", ex);
                }
            }

            return listChromeCacheDir;
        }

        #endregion 

        #region Recycle

        /// <summary>
        /// Passing a null root path empties the recycle bins of all drives, with no owner window.
        /// Returns true only when the HRESULT is S_OK (0); any other result gives false.
        /// </summary>
        public bool CleanRecycleBin()
        {
            uint iResult = SHEmptyRecycleBin(IntPtr.Zero, null, RecycleFlags.SHERB_NOCONFIRMATION | RecycleFlags.SHERB_NOPROGRESSUI | RecycleFlags.SHERB_NOSOUND);
            
            if (iResult == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion 

        #region Temp File

        /// <summary>
        /// Cleans %LOCALAPPDATA%\Temp with the age check on, so only files older than m_iAccessDate
        /// days by both write and access time are deleted, and emptied subfolders are removed.
        /// Returns true even when the folder is missing or nothing could be deleted.
        /// </summary>
        public bool CleanTempFolder()
        {
            string strTempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp");

            // Ensure that the specified path to the Temp folder is exist
            if (Directory.Exists(strTempDir))
            {
                EmptyDirectoryByAccessDate(new DirectoryInfo(strTempDir), true);
            }
            return true;
        }

        #endregion 

        #region Calculating (Dir Size)

        /// <summary>
        /// FileInfo.Length throws when the path is not an existing file. In GetRecycleBinSize that
        /// ends the scan, and the sum collected so far is returned.
        /// </summary>
        private long GetFileSize(string path)
        {
            FileInfo objFile = new FileInfo(path);
            return objFile.Length;
        }

        /// <summary>
        /// Sums the bytes of every recycle bin item found through Shell.Application's NameSpace
        /// folder ssfBITBUCKET. Files are measured by length and folders through GetWSHFolderSize.
        /// Any exception is logged and the partial total is returned, so 0 can mean either an empty
        /// bin or an early failure.
        /// </summary>
        public long GetRecycleBinSize()
        {
            long size = 0;
            try
            {
                int ssfBITBUCKET = 10;
                Type objShellAppType = Type.GetTypeFromProgID("Shell.Application");
                object objShellApp = Activator.CreateInstance(objShellAppType);

                #region Check the size of the recycle bin,in order to avoid the situaltion, 
                // That the size is 0 when the recycle bin does not have any files but directories. 
                Folder recycleBin = objShellAppType.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, objShellApp, new object[] { ssfBITBUCKET }) as Folder;               
                                
                foreach (FolderItem2 fi in recycleBin.Items())
                {
                    //Check whether the item is a folder or not
                    //If the item is folder check the size of the folder
                    //If the item is not a folder check size of an file.
                    if (fi.IsFolder)
                    {
                        // An item flagged as a folder whose path is not a directory on disk is
                        // measured as a file instead.
                        if (!Directory.Exists(fi.Path))
                            size += GetFileSize(fi.Path);
                        else
                            size += GetWSHFolderSize(fi.Path);
                    }
                    else
                    {
                        size += GetFileSize(fi.Path);
                    }
                }
                #endregion 

                Marshal.FinalReleaseComObject(objShellApp);
            }
            catch(Exception ex) 
            {
                Log.e(NAME + "Can't get recyclebin size", ex);
            }

            return size;
        }

        /// <summary>
        /// Returns the total size of a folder tree through a COM object created from the CLSID and
        /// cast to IWshRuntimeLibrary.FileSystemObject. A missing folder, or any error (which is
        /// logged), gives 0, so callers cannot tell an empty folder from a failure.
        /// </summary>
        public long GetWSHFolderSize(String Fldr)
        {
            try
            {
                if (!Directory.Exists(Fldr))
                    return 0;
                IWshRuntimeLibrary.FileSystemObject fso = Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0D43FE01-F093-11CF-8940-00A0C9054228"))) as IWshRuntimeLibrary.FileSystemObject;
                Int64 size = (Int64)(fso.GetFolder(Fldr).Size);
                Marshal.FinalReleaseComObject(fso);
                return size;
            }
            catch (Exception ex) 
            {
                Log.e(NAME + "[GetWSHFolderSize] can't get folder size", ex);
                return 0;
            }
        }

        /// <summary>
        /// Adds up the same directories ClearBrowserCache empties, with no age filter, so the
        /// figure matches what cleaning targets. Each call repeats the registry and file lookups.
        /// </summary>
        public long GetBrowserCacheSize()
        {
            long size = 0;

            //IE
            List<String> IECachePath = GetIECachePath();
            for (int iIndex = 0; iIndex < IECachePath.Count(); iIndex++)
            {
                size = size + CalDirectorySize(new DirectoryInfo(IECachePath[iIndex]));
            }

            //Firefox
            List<String> FirefoxCachePath = GetFirefoxCachePath();
            for (int iIndex = 0; iIndex < FirefoxCachePath.Count(); iIndex++)
            {
                size = size + CalDirectorySize(new DirectoryInfo(FirefoxCachePath[iIndex]));
            }

            // Chrome 
            List<String> ChromeCachePath = GetChromeCachePath();
            for (int iIndex = 0; iIndex < ChromeCachePath.Count(); iIndex++)
            {
                size = size + CalDirectorySize(new DirectoryInfo(ChromeCachePath[iIndex]));
            }
            return size;
        }

        /// <summary>
        /// Uses the age check, as CleanTempFolder does, so only files that cleaning would delete
        /// are counted. A missing folder gives 0.
        /// </summary>
        public long GetTempFileSize()
        {
            long size = 0;

            string strTempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp");
            // Ensure that the specified path to the Temp folder is exist
            if (Directory.Exists(strTempDir))
            {
                size = CalDirectorySize(new DirectoryInfo(strTempDir), true);
            }
            return size;
        }

        /// <summary>
        /// Recursively sums file lengths, and with the age check on, counts only files older than
        /// m_iAccessDate days by both write and access time. When Get_IS_S_Mode_Result is true,
        /// every level returns 0. An exception inside the file loop drops the remaining files of
        /// that directory, but its subdirectories are still scanned.
        /// </summary>
        public long CalDirectorySize(DirectoryInfo dirPath, bool isCheckAccessDate = false)
        {
            long size = 0;

            // Disable the calculation since the S mode will append the time directories. 
            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                DateTime dt_Now = DateTime.Now;

                // Size in this directory
                try
                {
                    FileInfo[] subFiles = dirPath.GetFiles();
                    foreach (FileInfo file in subFiles)
                    {
                        TimeSpan modify = dt_Now - file.LastWriteTime;
                        TimeSpan access = dt_Now - file.LastAccessTime;
                        if (!isCheckAccessDate || (modify.TotalDays > m_iAccessDate && access.TotalDays > m_iAccessDate))
                        {
                            size = size + file.Length;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.w(NAME + "Can't scan the files.", ex);
                }

                // Size in subdirectory
                try
                {
                    DirectoryInfo[] subDirs = dirPath.GetDirectories();

                    foreach (DirectoryInfo subdir in subDirs)
                    {
                        // The same age flag is passed down, so nested files are judged by the same
                        // rule as top-level ones.
                        size = size + CalDirectorySize(subdir, isCheckAccessDate);
                    }
                }
                catch (Exception ex)
                {
                    Log.w(NAME + "Can't scan directories.", ex);
                }
            }

            return size;
        }
        #endregion 
    }
}
