/*
 * Each query falls back to a default instead of throwing: failures are logged and give 96, the
 * manufacturer text or the built-in default brand, or Consumer. Instance builds one shared object
 * lazily. Its constructor takes the DPI and brand readings, which later calls return unchanged,
 * while CheckModelType and IsArbic read the registry and the UI culture afresh on each call.
 */
using System;
using System.Drawing;
using System.Globalization;
using Microsoft.Win32;
using LogDebug;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Machine environment shared by every program: brand (from the system manufacturer), screen
    /// DPI (96/120/144/192), edition (ModelType from HKLM\SOFTWARE\OEM\CareCenter "ModelType",
    /// Consumer when absent) and UI language direction. DPI and Brand are read once and cached.
    /// </summary>
    public class CheckEnvironment
    {
        private const string NAME = "[CheckEnvironment] ";
        /// <summary>
        /// Checked in this order; the first entry found anywhere in the manufacturer text, in any
        /// case, wins, and the entry's own spelling is returned, so upper-case manufacturer text
        /// yields the mixed-case entry.
        /// </summary>
        private static readonly string[] _arrBrands = { "Alririo", "Gateway", "Founder", "Calmelix Bell", "Packard Bell" };
        private static CheckEnvironment _pCheckEnvironment = null;
        private static object _pInstanceLock = new object();
        private int _iDPI;
        private string _strBrand;

        public static CheckEnvironment Instance
        {
            get
            {
                if (_pCheckEnvironment == null)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from each creating an object.
                    lock (_pInstanceLock)
                    {
                        if (_pCheckEnvironment == null)
                        {
                            _pCheckEnvironment = new CheckEnvironment();
                        }
                    }
                }
                return _pCheckEnvironment;
            }
        }

        public CheckEnvironment()
        {
            // Read only here, so a DPI change after start-up is not seen through DPI; CheckDPI
            // itself measures again on each call.
            _iDPI = CheckDPI();
            _strBrand = ReadBrand();
        }

        public int DPI { get { return _iDPI; } }

        public string Brand { get { return _strBrand; } }

        public string CheckBrand()
        {
            return _strBrand;
        }

        /// <summary>
        /// Known brand name found in the system manufacturer, the manufacturer itself otherwise,
        /// "Alririo" when it cannot be read.
        /// </summary>
        private static string ReadBrand()
        {
            string manufacturer = string.Empty;
            try
            {
                HardwareDeviceManager.Get_WMI_Info("SELECT * FROM Win32_ComputerSystem", "Manufacturer", ref manufacturer);
            }
            catch (Exception ex)
            {
                Log.e(NAME + "CheckBrand", ex);
            }
            // An unreadable or null manufacturer becomes empty text, which matches no entry and
            // falls through to the default brand.
            manufacturer = (manufacturer ?? string.Empty).Trim();
            foreach (string brand in _arrBrands)
            {
                if (manufacturer.IndexOf(brand, StringComparison.OrdinalIgnoreCase) >= 0)
                    return brand;
            }
            return manufacturer.Length > 0 ? manufacturer : "Alririo";
        }

        public int CheckDPI()
        {
            float dpi = 96;
            try
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    dpi = graphics.DpiX;
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "CheckDPI", ex);
            }
            // Rounds up to the next supported step: 110 gives 120, 130 gives 144, and anything
            // above 144, even 250, gives 192.
            if (dpi <= 96) return 96;
            if (dpi <= 120) return 120;
            if (dpi <= 144) return 144;
            return 192;
        }

        public ModelType CheckModelType()
        {
            try
            {
                // A missing key or value gives null and so Consumer; only the text Commercial,
                // trimmed and in any case, selects Commercial.
                object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\OEM\CareCenter", "ModelType", null);
                if (value != null && value.ToString().Trim().Equals(ModelType.Commercial.ToString(), StringComparison.OrdinalIgnoreCase))
                    return ModelType.Commercial;
            }
            catch (Exception ex)
            {
                Log.e(NAME + "CheckModelType", ex);
            }
            return ModelType.Consumer;
        }

        public string CheckModelTypeStr()
        {
            return CheckModelType().ToString();
        }

        public bool IsArbic()
        {
            // Only the language part is compared, so ar-SA and ar-EG both count.
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("ar", StringComparison.OrdinalIgnoreCase);
        }
    }
}
