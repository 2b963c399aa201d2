/*
 * Maps the running Windows version to an OSVersionEnum value and reads it only once, through a
 * lazily created singleton. The version numbers start from Environment.OSVersion and are
 * overwritten by whatever the registry holds. A fixed ladder of major, minor and build checks then
 * picks the enum value.
 */
using System;
using Microsoft.Win32;
using LogDebug;

namespace Alririo.CareCenter.ACCUtilities
{
    public enum OSVersionEnum
    {
        Unknown,
        WinXP,
        SERVER2003,
        WinVISTA,
        SERVER2008,
        Win7,
        Win8,
        Win81,
        Win10,
        future,
        future_later
    }

    /// <summary>
    /// Windows version from the registry (CurrentMajorVersionNumber / CurrentVersion and
    /// CurrentBuildNumber), since Environment.OSVersion stops at 6.2 for unmanifested programs.
    /// future is Windows 10.0 build 22000 and later; future_later is a major version above 10.
    /// Read once, when the instance is made.
    /// </summary>
    public class OSVersion
    {
        private static OSVersion _instance = null;
        private static object _pInstanceLock = new object();

        public static OSVersion Instance
        {
            get
            {
                lock (_pInstanceLock)
                {
                    // The lock makes concurrent first calls build only one instance; constructing
                    // it runs ReadOSVersion through the field initializer below.
                    if (_instance == null)
                        _instance = new OSVersion();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Filled when the single instance is constructed, so later registry changes are not seen.
        /// </summary>
        private readonly OSVersionEnum _version = ReadOSVersion();

        public OSVersionEnum GetOSVersion()
        {
            return _version;
        }

        private static OSVersionEnum ReadOSVersion()
        {
            // Fallback values, kept when the registry values are missing or unreadable.
            int major = Environment.OSVersion.Version.Major;
            int minor = Environment.OSVersion.Version.Minor;
            int build = Environment.OSVersion.Version.Build;
            bool isServer = false;
            try
            {
                const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                object regMajor = Registry.GetValue(key, "CurrentMajorVersionNumber", null);
                object regMinor = Registry.GetValue(key, "CurrentMinorVersionNumber", null);
                object regVersion = Registry.GetValue(key, "CurrentVersion", null);
                object regBuild = Registry.GetValue(key, "CurrentBuildNumber", null);
                object regType = Registry.GetValue(key, "InstallationType", null);
                // CurrentMajorVersionNumber is checked first; if it exists but the minor value is
                // absent, Convert.ToInt32 of null gives 0.
                if (regMajor != null)
                {
                    major = Convert.ToInt32(regMajor);
                    minor = Convert.ToInt32(regMinor);
                }
                else if (regVersion != null)
                {
                    // CurrentVersion is a dotted string, e.g. "6.1" gives major 6 and minor 1.
                    Version v = new Version(regVersion.ToString());
                    major = v.Major;
                    minor = v.Minor;
                }
                if (regBuild != null)
                    int.TryParse(regBuild.ToString(), out build);
                isServer = regType != null && regType.ToString().Equals("Server", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                // An exception keeps whatever values were set before it, and the mapping below
                // still runs.
                Log.e("[OSVersion] GetOSVersion", ex);
            }

            if (major > 10) return OSVersionEnum.future_later;
            // E.g. 10.0 build 22631 gives future, while build 19045 gives Win10.
            if (major == 10) return build >= 22000 ? OSVersionEnum.future : OSVersionEnum.Win10;
            if (major == 6)
            {
                switch (minor)
                {
                    // isServer matters only here, where it separates SERVER2008 from WinVISTA for
                    // 6.0.
                    case 0: return isServer ? OSVersionEnum.SERVER2008 : OSVersionEnum.WinVISTA;
                    case 1: return OSVersionEnum.Win7;
                    case 2: return OSVersionEnum.Win8;
                    // Any minor above 2, such as 6.3, maps to Win81.
                    default: return OSVersionEnum.Win81;
                }
            }
            // 5.1 gives WinXP, and 5.2 or above gives SERVER2003; majors below 5 and from 7 to 9
            // give Unknown.
            if (major == 5) return minor >= 2 ? OSVersionEnum.SERVER2003 : OSVersionEnum.WinXP;
            return OSVersionEnum.Unknown;
        }
    }
}
