using System;
using System.Text;
using System.Windows;
using System.Security.Principal;
using System.Runtime.InteropServices;
using LogDebug;
namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Record the APP data for display on Startup impact setting.
    /// </summary>
    public class RWAPPImpactHistory
    {
        #region singleton support
        /// Cached the only instance for this singleton
        private static RWAPPImpactHistory _pRWAPPImpactHistory = null;
        // lock the class
        private static object _pInstanceLock = new object();
        /// <summary>
        /// Holds no state; every call takes the INI file path as an argument.
        /// </summary>
        public static RWAPPImpactHistory Instance
        {
            get
            {
                // Check only one instance at first
                if (_pRWAPPImpactHistory == null)
                {
                    // lock for ensure only one instance
                    lock (_pInstanceLock)
                    {
                        if (_pRWAPPImpactHistory == null)
                        {
                            _pRWAPPImpactHistory = new RWAPPImpactHistory();
                        }
                    }
                }
                return _pRWAPPImpactHistory;
            }
        }
        private static string NAME = "[RWAPPImpactHistory] ";
        #endregion

        #region section string
        /// <summary>
        /// These names are written into the INI file as keys; renaming one makes values already
        /// stored under the old name unreadable.
        /// </summary>
        private static String _strAliasName = "AliasName";
        private static String _strFileFullPath = "FileFullPath";
        private static String _strCPUUsage = "CPU Usage";
        private static String _strDiskUsage = "Disk Usage";
        private static String _strStartupType = "Startup Type";
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public RWAPPImpactHistory()
        {
            
        }

        /// <summary>
        /// Win32 profile API. It creates the file and the section on first write, and a null value
        /// deletes the key instead of writing it.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// The overload the getters use, filling a StringBuilder.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]

        static extern int GetPrivateProfileString(int Section, string Key, string Value,
                 [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString([MarshalAs(UnmanagedType.LPWStr)] string lpAppName,
                            [MarshalAs(UnmanagedType.LPWStr)] string lpKeyName,
                            [MarshalAs(UnmanagedType.LPWStr)] string lpDefault,
                            [MarshalAs(UnmanagedType.LPWStr)] string lpReturnString,
                            int nSize,
                            [MarshalAs(UnmanagedType.LPWStr)] string lpFilename);
        /// <summary>
        /// Record the file impact history.
        /// </summary>
        /// <param name="strAliasName"></param>
        /// <param name="strFileFullPath"></param>
        /// <param name="dCPUusage"></param>
        /// <param name="dDisk"></param>
        /// <param name="enStartupType"></param>
        /// <param name="strLogPath"></param>
        public void WriteAPPImpactHistory(string strAliasName, string strFileFullPath, double dCPUusage, double dDisk, StartupType enStartupType, string strLogPath)
        {
            // Save with filename as Section
            string section = strFileFullPath;

            // key the argument
            WritePrivateProfileString(section, _strAliasName, strAliasName, strLogPath);
            // The path is stored both as the section name and as a key. Writing the same path
            // again overwrites the same section.
            WritePrivateProfileString(section, _strFileFullPath, strFileFullPath, strLogPath);
            // Formatted with the current culture; the getters parse with the current culture too.
            WritePrivateProfileString(section, _strCPUUsage, dCPUusage.ToString(), strLogPath);
            WritePrivateProfileString(section, _strDiskUsage, dDisk.ToString(), strLogPath);
            // Stored as the enum name, not its number.
            WritePrivateProfileString(section, _strStartupType, enStartupType.ToString(), strLogPath);
        }

        /// <summary>
        /// Get the Save Cpy usage via FileFullpath
        /// </summary>
        /// <param name="strAliasName"></param>
        /// <param name="strFileFullPath"></param>
        /// <param name="enStartupType"></param>
        /// <param name="strLogPath"></param>
        /// <returns></returns>
        public double GetCPUUsage(string strAliasName, string strFileFullPath,  StartupType enStartupType, string strLogPath)
        {
            // new StringBuilder
            StringBuilder strBuilderValue = new StringBuilder(255);
            // Only strFileFullPath and strLogPath affect the lookup.
            string section = strFileFullPath;

            try
            {
                // get the cpu usage
                GetPrivateProfileString(section, _strCPUUsage, null, strBuilderValue, 255, strLogPath);

                // Get the Cpu usage
                double dCpuUsage = -1;
                // -1 means no value was recorded; an empty result leaves it at -1.
                if (strBuilderValue.ToString() != string.Empty)
                {
                    // Text that doesn't parse throws FormatException, which the catch turns into
                    // -1.
                    dCpuUsage = Convert.ToDouble(strBuilderValue.ToString());
                }
                return dCpuUsage;
            }
            catch (Exception ex)
            {
                Log.i(NAME + "[GetCPUUsage] did not have the section: " + section, ex);
                return -1;
            }

        } // public double GetCPUUsage(string strAliasName, string strFileFullPath,  StartupType enStartupType, string strLogPath)


        /// <summary>
        /// Get the Save Disk usage via FileFullpath
        /// </summary>
        /// <param name="strAliasName"></param>
        /// <param name="strFileFullPath"></param>
        /// <param name="enStartupType"></param>
        /// <param name="strLogPath"></param>
        /// <returns></returns>
        public double GetDiskUsage(string strAliasName, string strFileFullPath, StartupType enStartupType, string strLogPath)
        {
             // new StringBuilder
            StringBuilder strBuilderValue = new StringBuilder(255);
            string section = strFileFullPath;

            try
            {
                // get the disk usage
                GetPrivateProfileString(section, _strDiskUsage, null, strBuilderValue, 255, strLogPath);

                // Get the Disk usage
                double dDiskUsage = -1;
                if (strBuilderValue.ToString() != string.Empty)
                {
                    dDiskUsage = Convert.ToDouble(strBuilderValue.ToString());
                }
                return dDiskUsage;
            }
            catch (Exception ex)
            {
                Log.i(NAME + "[GetDiskUsage] did not have the section: " + section, ex);
                return -1;
            }
        } // public double GetDiskUsage(string strAliasName, string strFileFullPath,  StartupType enStartupType, string strLogPath)

    }  // public class RWAPPImpactHistory
}  // namespace Alririo.CareCenter.ACCTuneUpPlg
