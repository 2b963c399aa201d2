/*
 * Gathers machine facts for the desktop UI. It finds the brand by reading an OEM "Brand" registry
 * value, falling back to the WMI manufacturer, and caches the match in a static field. It picks a
 * DPI bucket from the screen device context and checks whether a window of a given size fits the
 * primary screen. It also reads the user's nation code, finds or deletes tasks in the Task
 * Scheduler root folder, and tells whether Windows is still in audit mode. The brand cache is the
 * only shared state; the other helpers query the system on every call.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Security.Principal;
using Microsoft.Win32;
using System.Management;
using System.Runtime.InteropServices;

namespace PelroRix
{
    /// <summary>
    /// GetBrand only ever returns the first four members.
    /// </summary>
    public enum Brand
    {
        Alririo = 0,
        Gateway = 1,
        PackardBell = 2,
        Founder = 3,
        NotAlririoGroup = 4
    }

    public class CommLib
    {
        #region Brand
        /// <summary>
        /// Public and writable, so other code can preset the brand; setting it back to
        /// NotAlririoGroup makes the next GetBrand call look it up again.
        /// </summary>
        public static Brand _currentBrand = Brand.NotAlririoGroup;

        /// <summary>
        /// The sources are tried in order, and the first non-empty string wins. That string is
        /// lower-cased and tested by substring against four names. For example, "Packard Bell BV"
        /// becomes "packard bell bv" and gives PackardBell.
        /// </summary>
        public static Brand GetBrand()
        {
            try
            {
                LogDebug.Log.i("[App][GetBrand] Start");
                // Brand.NotAlririoGroup means "not resolved yet". This method never stores that
                // value, so after the first call every later call returns the cached brand.
                if (_currentBrand != Brand.NotAlririoGroup)
                {
                    return _currentBrand;
                }

                // If no source names a known brand, the result stays Alririo.
                Brand _targetBrand = Brand.Alririo;
                string _management = "";

                RegistryKey _key = null;
                string _subKey = @"SOFTWARE\OEM\Metadata";
                string _subKey2 = @"SOFTWARE\OEM\Metadata";
                string _subKeyNew = @"SOFTWARE\Wow6432Node\OEM\Metadata";
                string _keyName = "Brand";

                try
                {
                    LogDebug.Log.i("[App][GetBrand] get key value from " + _subKey);
                    // OpenSubKey returns null when the key is absent, so GetValue then throws; the
                    // catch logs it and the next source is tried.
                    _key = Registry.LocalMachine.OpenSubKey(_subKey, false);
                    object _tempValue = _key.GetValue(_keyName);
                    // Only string values count; a value of any other type leaves _management empty
                    // and lets the next source run.
                    if (_tempValue != null && _tempValue is string)
                    {
                        _key.Close();
                        _management = (string)_tempValue;
                    }
                }
                catch (Exception e)
                {
                    LogDebug.Log.e("[App][GetBrand] exception " + e.ToString());
                }

                if (string.IsNullOrEmpty(_management))
                {
                    try
                    {
                        LogDebug.Log.i("[App][GetBrand] get key value from " + _subKey2);
                        _key = Registry.LocalMachine.OpenSubKey(_subKey2, false);
                        object _tempValue = _key.GetValue(_keyName);
                        if (_tempValue != null && _tempValue is string)
                        {
                            _key.Close();
                            _management = (string)_tempValue;
                        }
                    }
                    catch (Exception e)
                    {
                        LogDebug.Log.e("[App][GetBrand] exception " + e.ToString());
                    }
                }

                if (string.IsNullOrEmpty(_management))
                {
                    try
                    {
                        LogDebug.Log.i("[App][GetBrand] get key value from " + _subKeyNew);
                        // Wow6432Node is where 64-bit Windows redirects registry writes made by
                        // 32-bit programs, so a brand written that way is found here.
                        _key = Registry.LocalMachine.OpenSubKey(_subKeyNew, false);
                        object _tempValue = _key.GetValue(_keyName);
                        if (_tempValue != null && _tempValue is string)
                        {
                            _key.Close();
                            _management = (string)_tempValue;
                        }
                    }
                    catch (Exception e)
                    {
                        LogDebug.Log.e("[App][GetBrand] exception " + e.ToString());
                    }
                }

                if (string.IsNullOrEmpty(_management))
                {
                    try
                    {
                        LogDebug.Log.i("[App][GetBrand] get information from WMI");
                        const string _wmiMgmt = "select * from Win32_ComputerSystem";

                        ManagementObjectSearcher _mgmtObjectSearcher = new ManagementObjectSearcher(_wmiMgmt);
                        ManagementObjectCollection _mgmtObjectCollection = _mgmtObjectSearcher.Get();
                        // Win32_ComputerSystem normally has one instance; if there were several,
                        // the last one with a Manufacturer would win.
                        foreach (ManagementObject _mgmtObject in _mgmtObjectCollection)
                        {
                            try
                            {
                                // A failure on one instance is swallowed so the loop can continue.
                                if (_mgmtObject.GetPropertyValue("Manufacturer") != null)
                                    _management = _mgmtObject["Manufacturer"].ToString();
                            }
                            catch
                            {

                            }

                            // Keeps _management non-null for the ToLower calls below.
                            _management = _management ?? "";
                        }
                    }
                    catch (Exception e)
                    {
                        LogDebug.Log.e("[App][GetBrand] exception " + e.ToString());
                        // Clears any partial value so a WMI failure falls through to the Alririo
                        // default.
                        _management = "";
                    }
                }
                // The order of the tests decides ties: "Alririo Gateway" matches the first test
                // and gives Alririo.
                if (_management.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("alririo"))
                {
                    _targetBrand = Brand.Alririo;
                }
                else if (_management.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("gateway"))
                {
                    _targetBrand = Brand.Gateway;
                }
                else if (_management.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("packard bell"))
                {
                    _targetBrand = Brand.PackardBell;
                }
                else if (_management.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("founder"))
                {
                    _targetBrand = Brand.Founder;
                }
                _currentBrand = _targetBrand;
                LogDebug.Log.i("[App][GetBrand] End");
                return _targetBrand;
            }
            catch (Exception exception)
            {
                // Any failure outside the inner catches is cached as Alririo, so later calls
                // return it without retrying.
                _currentBrand = Brand.Alririo;
                LogDebug.Log.i("[App][GetBrand] exception ==> " + exception.ToString());
                return Brand.Alririo;
            }
        }

        #endregion

        #region DPI

        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int Index);

        [DllImport("user32.dll", ExactSpelling = false)]
        static extern IntPtr GetDC(IntPtr Hwnd);

        /// <summary>
        /// GetDeviceCaps index for horizontal pixels per logical inch.
        /// </summary>
        const int LOGPIXELSX = 88;

        /// <summary>
        /// Rounds the screen DPI up to the next of four buckets: 96 or less gives 96, 110 gives
        /// 120, 130 gives 144, and 150 gives 192.
        /// </summary>
        private static int CurrentDPI()
        {
            // A null window handle gives the device context of the whole screen.
            IntPtr _hdc = GetDC(IntPtr.Zero);
            double LogPixelX = GetDeviceCaps(_hdc, LOGPIXELSX);
            int _logpixlx = 96;
            if (LogPixelX <= 96)
            {
                _logpixlx = 96;
            }
            else if (LogPixelX <= 120 && LogPixelX > 96)
            {
                _logpixlx = 120;
            }
            else if (LogPixelX <= 144 && LogPixelX > 120)
            {
                _logpixlx = 144;
            }
            else
            {
                _logpixlx = 192;
            }

            return _logpixlx;
        }

        /// <summary>
        /// ResolutionRate returns 1, so DPIWithResolution hands back each bucket unchanged, and the
        /// result equals CurrentDPI.
        /// </summary>
        public static int UIDPI()
        {
            int _logpixelx = CurrentDPI();
            double _rate = ResolutionRate();
            _logpixelx = DPIWithResolution(_logpixelx, _rate);
            return _logpixelx;
        }

        /// <summary>
        /// Moves the DPI bucket up according to the resolution rate. For example, 96 at rate 1.3
        /// gives 120, and 120 at rate 1.3 gives 144. Any dpi other than 96, 120 or 144 gives 192.
        /// </summary>
        private static int DPIWithResolution(int dpi, double rate)
        {
            int _dpi = 0;
            if (dpi == 96)
            {
                if (rate >= 1 && rate < 1.25)
                {
                    _dpi = 96;
                }
                else if (rate >= 1.25 && rate < 1.5)
                {
                    _dpi = 120;
                }
                else if (rate > 1.5 && rate < 1.75)
                {
                    _dpi = 144;
                }
                else
                {
                    _dpi = 192;
                }
            }
            else if (dpi == 120)
            {
                if (rate >= 1 && rate < 1.25)
                {
                    _dpi = 120;
                }
                else if (rate >= 1.25 && rate < 1.5)
                {
                    _dpi = 144;
                }
                else
                {
                    _dpi = 192;
                }
            }
            else if (dpi == 144)
            {
                if (rate >= 1 && rate < 1.25)
                {
                    _dpi = 144;
                }
                else
                {
                    _dpi = 192;
                }
            }
            else
            {
                _dpi = 192;
            }
            return _dpi;
        }

        /// <summary>
        /// A fixed factor of 1, used by UIDPI and CheckResolutionSupported.
        /// </summary>
        public static double ResolutionRate()
        {
            double _rate = 1;
            return _rate;
        }

        /// <summary>
        /// WPF's PrimaryScreenWidth and PrimaryScreenHeight are in 1/96-inch units, so both the
        /// screen and the window are scaled by currentOSDPI / 96. For example, a 1280-unit screen
        /// at 120 DPI is 1600 px, and a 1400-wide UI is 1750 px, so the check returns false. Since
        /// both sides get the same factor, the result is close to comparing ui_width * rate with
        /// the screen width directly, apart from integer truncation.
        /// </summary>
        public static bool CheckResolutionSupported(int currentOSDPI, int ui_width, int ui_height)
        {
            double _rate = PelroRix.CommLib.ResolutionRate();
            int _screenWidth = (int)(SystemParameters.PrimaryScreenWidth / 96.0 * currentOSDPI);
            int _screenHeight = (int)(SystemParameters.PrimaryScreenHeight / 96.0 * currentOSDPI);
            int _window_width = (int)(_rate * ui_width * currentOSDPI / 96.0);
            int _window_height = (int)(_rate * ui_height * currentOSDPI / 96.0);

            if (_window_width > _screenWidth || _window_height > _screenHeight)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion

        #region Geography
        /// <summary>
        /// GEOCLASS_NATION selects the nation-level geo ID for GetUserGeoID; the GEO_ values select
        /// which field GetGeoInfo returns.
        /// </summary>
        const int GEOCLASS_NATION = 16;
        const int GEO_NATION = 0x0001;

        const int GEO_LATITUDE = 0x0002;
        const int GEO_LONGITUDE = 0x0003;
        const int GEO_ISO2 = 0x0004;
        const int GEO_ISO3 = 0x0005;
        const int GEO_RFC1766 = 0x0006;
        const int GEO_LCID = 0x0007;
        const int GEO_FRIENDLYNAME = 0x0008;
        const int GEO_OFFICIALNAME = 0x0009;
        const int GEO_TIMEZONES = 0x000A;
        const int GEO_OFFICIALLANGUAGES = 11;
        [DllImport("kernel32.dll")]
        static extern int GetUserGeoID(int geoId);

        [DllImport("kernel32.dll")]
        static extern int GetGeoInfo(int geoid, int GeoType, System.Text.StringBuilder lpGeoData, int cchData, int langid);
        [DllImport("kernel32.dll")]
        static extern int GetUserDefaultLCID();
        public static string GetCountry()
        {
            // Returns the geo ID of the user's nation.
            int geoId = GetUserGeoID(CommLib.GEOCLASS_NATION);
            string _country = GetGeoFriendlyName(geoId);
            return _country;
        }

        /// <summary>
        /// Requests GEO_ISO2, so despite its name this returns the two-letter country code rather
        /// than a friendly name. The GetGeoInfo result is not checked, so if the call fails, the
        /// builder stays empty and an empty string is returned.
        /// </summary>
        private static string GetGeoFriendlyName(int geoId)
        {
            int _lcid = GetUserDefaultLCID();

            // The builder's capacity of 50 is passed as the buffer size in characters.
            System.Text.StringBuilder _sb = new System.Text.StringBuilder(50);
            GetGeoInfo(geoId, GEO_ISO2, _sb, _sb.Capacity, _lcid);

            return _sb.ToString();
        }
        #endregion
        #region Task & Auditmode
        /// <summary>
        /// Connects to the local Task Scheduler with the caller's own credentials, because all four
        /// Connect arguments are null. It deletes the named task from the root folder only when
        /// FindTask sees it. Every exception is swallowed, so a missing service or denied access
        /// simply leaves the task in place.
        /// </summary>
        public static void DeleteTask(string taskName)
        {
            try
            {
                var _ts = new TaskScheduler.TaskSchedulerClass();
                _ts.Connect(null, null, null, null);
                var _folder = _ts.GetFolder(@"\");
                // FindTask opens its own, separate scheduler connection.
                if (PelroRix.CommLib.FindTask(taskName))
                {
                    _folder.DeleteTask(taskName, 0);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Searches only the root folder, matching names exactly and case-sensitively with ==. It
        /// has no catch, so connection or access errors reach the caller.
        /// </summary>
        public static bool FindTask(string _taskName)
        {
            bool _bFind = false;
            TaskScheduler.TaskSchedulerClass ts = new TaskScheduler.TaskSchedulerClass();
            ts.Connect(null, null, null, null);

            TaskScheduler.ITaskFolder folder = ts.GetFolder(@"\");
            TaskScheduler.IRegisteredTaskCollection regTaskCollection;

            // OK, get the list of tasks.
            regTaskCollection = folder.GetTasks(0);

            for (int i = 0; i < regTaskCollection.Count; ++i)
            {
                // The loop counts from 0, but the collection's indexer starts at 1, hence i + 1.
                if (regTaskCollection[i + 1].Name == _taskName)
                {
                    _bFind = true;
                    break;
                }
            }
            return _bFind;
        }
        /// <summary>
        /// Any ImageState other than IMAGE_STATE_COMPLETE counts as audit mode, including a missing
        /// value, because the cast of null gives null. A missing key or a non-string value throws
        /// instead and is reported as false.
        /// </summary>
        public static bool IsAuditMode()
        {
            try
            {
                bool _bAudit = false;
                RegistryKey _reg = Registry.LocalMachine;
                _reg = _reg.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Setup\\State", false);
                string _str = (string)_reg.GetValue("ImageState");
                if (_str == "IMAGE_STATE_COMPLETE")
                {
                    _bAudit = false;
                }
                else
                {
                    _bAudit = true;
                }
                return _bAudit;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
