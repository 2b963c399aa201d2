/*
 * Small system checks for the diagnostic plug-in that write their results to the log. The storage
 * driver check looks for any of several named service keys under the local machine Services key. A
 * failed registry read is logged and reported as false.
 */
using System;
using Microsoft.Win32;
using LogDebug;

namespace DiagnosticPlugin
{
    public static class ADUtils
    {
        public const string CANCELLED_BY_USER = "Cancelled by user.";

        /// <summary>
        /// Checked in this order, and the first key found ends the search.
        /// </summary>
        private static readonly string[] m_IntelRstServices = { "iaStorAC", "iaStorAVC", "iaStorA", "iaStorV" };

        public static bool Is64BitOperatingSystem()
        {
            bool bRet = Environment.Is64BitOperatingSystem;
            Log.i("[ADUtils] Is64BitOperatingSystem(): " + bRet);
            return bRet;
        }

        /// <summary>
        /// True when an Intel(R) Rapid Storage Technology storage driver service is installed.
        /// </summary>
        public static bool CheckIntelRstDriverSupport()
        {
            try
            {
                foreach (string service in m_IntelRstServices)
                {
                    // OpenSubKey gives null for a missing key, and the using block disposes each
                    // key that was opened.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + service))
                    {
                        if (key != null)
                        {
                            Log.i("[ADUtils] CheckIntelRstDriverSupport(): found driver service " + service);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A read failure such as denied access is logged, and the method then returns
                // false like a missing driver.
                Log.e("[ADUtils] CheckIntelRstDriverSupport(): read registry fail.", ex);
            }
            return false;
        }
    }

    public static class ConstantSmartmonTool
    {
        /// <summary>
        /// Longest wait for one smartctl command, in milliseconds.
        /// </summary>
        public const int DefaultCommandTimeout = 30000;
    }
}
