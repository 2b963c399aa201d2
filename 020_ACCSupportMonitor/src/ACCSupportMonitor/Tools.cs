/*
 * Static helpers that collect machine facts and keep small per-user settings: brand, serial
 * number, UI language, country, an OS tag, screen DPI and internet connectivity. Brand and serial
 * lookups try sources in order (registry keys then WMI, or a local XML file else WMI) and fall
 * back to an empty string. The registry, WMI and API-contract lookups catch their exceptions and
 * return "", 0 or -1 instead of throwing, while the date, DPI, locale and network helpers let
 * errors propagate. Two per-user values live under the registry path from CommDef: a do-not-remind
 * flag and a boot counter capped at 4.
 */
using System;
using System.Text;
using System.Security.Principal;
using System.Windows.Automation;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.IO;
using System.Runtime.InteropServices;
using CommLib;
using System.Globalization;
using Windows.Foundation.Metadata;
using System.Xml.Linq;
using System.Management;
using Microsoft.Win32;

namespace ACCSupportMonitor
{
    class Tools
    {
        #region Members
        private const UInt32 LOCALE_SYSTEM_DEFAULT = 0x0400;
        private const UInt32 LOCALE_SDECIMAL = 0x0000000E;
        private const UInt32 LOCALE_NAME_USER_DEFAULT = 0;
        private const UInt32 LOCALE_SISO3166CTRYNAME = 0x0000005A;   // 3166 format country name
        private const UInt32 LOCALE_SISO639LANGNAME = 0x00000059;   // 639 format language name
        private const UInt32 LOCALE_USER_DEFAULT = 0x0400;
        #endregion

        #region External methodss
        /// <summary>
        /// GetLocaleInfo writes into the buffer and returns the character count including the
        /// terminating null, or 0 on failure; the culture helpers below rely on that count.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetLocaleInfo(uint Locale,
                            uint LCType,
                            [Out] StringBuilder lpLCData,
                            int cchData);
        #endregion

        #region Internal methods
        /// <summary>
        /// Maps one uppercase hex digit to its value, e.g. 'C' gives 12; lowercase letters and any
        /// other character fall through every test and give 0.
        /// </summary>
        private static byte Transform16to10(char ch)
        {
            byte iTempBin = 0;

            if ('0' == ch) iTempBin = 0;
            if ('1' == ch) iTempBin = 1;
            if ('2' == ch) iTempBin = 2;
            if ('3' == ch) iTempBin = 3;
            if ('4' == ch) iTempBin = 4;
            if ('5' == ch) iTempBin = 5;
            if ('6' == ch) iTempBin = 6;
            if ('7' == ch) iTempBin = 7;
            if ('8' == ch) iTempBin = 8;
            if ('9' == ch) iTempBin = 9;
            if ('A' == ch) iTempBin = 10;
            if ('B' == ch) iTempBin = 11;
            if ('C' == ch) iTempBin = 12;
            if ('D' == ch) iTempBin = 13;
            if ('E' == ch) iTempBin = 14;
            if ('F' == ch) iTempBin = 15;

            return iTempBin;
        }

        #endregion

        #region External methodss
        [DllImport("shell32.dll")]
        public static extern int ShellExecute(string hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(
        IntPtr hdc, // handle to DC
        int nIndex // index of capability
        );

        /// <summary>
        /// Index passed to GetDeviceCaps to ask for logical pixels per inch along the screen width.
        /// </summary>
        private const int LOGPIXELSX = 88;
        [DllImport("User32.dll")]
        static extern IntPtr GetDC(
        IntPtr Hwnd // handle to window
        );

        #endregion

        /// <summary>
        /// Expects at least eight digits laid out as year (4), month (2), day (2); a shorter string
        /// throws IndexOutOfRangeException, non-digits throw FormatException, and an impossible
        /// month or day throws from the DateTime constructor.
        /// </summary>
        static public DateTime StringToDateTime(string date)
        {
            string strYear = string.Format("{0}{1}{2}{3}", date[0], date[1], date[2], date[3]);
            string strMonth = string.Format("{0}{1}", date[4], date[5]);
            string strDay = string.Format("{0}{1}", date[6], date[7]);
            DateTime dt = new DateTime(Int32.Parse(strYear), Int32.Parse(strMonth), Int32.Parse(strDay));
            return dt;
        }

        static public bool NetworkExist()
        {
            // Creates the COM object for the given CLSID and reads IsConnectedToInternet through
            // the IDispatch interface; COM failures are not caught here.
            NETWORKLIST.INetworkListManager netMan = (NETWORKLIST.NetworkListManager)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
            var netInterNet = netMan.IsConnectedToInternet;
            return netInterNet;
        }

        /// <summary>
        /// Returns the first non-empty string found: the OEM Metadata "Brand" value under HKLM,
        /// then the Wow6432Node copy, then the WMI Win32_ComputerSystem Manufacturer; "" if none
        /// yields one.
        /// </summary>
        static public string GetBrand()
        {
            string brand = "";

            RegistryKey currentReg = null;

            //For 64OS
            string subkeyPath = @"SOFTWARE\OEM\Metadata";
            string subkeyPath64OS = @"SOFTWARE\OEM\Metadata";
            string subkeyPath32OS = @"SOFTWARE\Wow6432Node\OEM\Metadata";
            string keyName = "Brand";

            try
            {
                // If the subkey is absent OpenSubKey returns null and GetValue throws, which the
                // catch absorbs so the next source is tried.
                currentReg = Registry.LocalMachine.OpenSubKey(subkeyPath, false);
                object brandOption = currentReg.GetValue(keyName);
                if (brandOption != null && brandOption is string)
                {
                    currentReg.Close();
                    brand = (string)brandOption;
                }
            }
            catch (Exception ex)
            {
                string exceptionString = ex.ToString();
            }

            if (string.IsNullOrEmpty(brand))
            {
                try
                {
                    currentReg = Registry.LocalMachine.OpenSubKey(subkeyPath64OS, false);
                    object brandOption = currentReg.GetValue(keyName);
                    if (brandOption != null && brandOption is string)
                    {
                        currentReg.Close();
                        brand = (string)brandOption;
                    }
                }
                catch { }
            }

            if (string.IsNullOrEmpty(brand))
            {
                try
                {
                    // Reached only when the earlier reads gave null, a non-string or an empty
                    // string.
                    currentReg = Registry.LocalMachine.OpenSubKey(subkeyPath32OS, false);
                    object brandOption = currentReg.GetValue(keyName);
                    if (brandOption != null && brandOption is string)
                    {
                        currentReg.Close();
                        brand = (string)brandOption;
                    }
                }
                catch { }
            }

            if (string.IsNullOrEmpty(brand))
            {
                try
                {
                    // Every returned instance is visited, so with several instances the last
                    // non-null Manufacturer wins.
                    var searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                    var collection = searcher.Get();
                    foreach (ManagementObject obj in collection)
                    {
                        try
                        {
                            var valueManufacturer = obj.GetPropertyValue("Manufacturer");
                            if (valueManufacturer != null)
                            {
                                brand = obj["Manufacturer"].ToString();
                            }
                        }
                        catch { }
                        brand = brand == null ? "" : brand;
                    }
                }
                catch (Exception)
                {
                    brand = "";
                }
            }


            return brand;
        }

        /// <summary>
        /// Stores 1 for true and 0 for false as a DWORD, creating the subkey first when it does not
        /// exist; any registry error is swallowed.
        /// </summary>
        static public void SetDoNotRemindMeRegistry(bool _Check)
        {
            try
            {

                RegistryKey currentReg = Registry.CurrentUser.OpenSubKey(CommDef._UserRegistryPath, true);
                if (currentReg == null)
                {
                    Registry.CurrentUser.CreateSubKey(CommDef._UserRegistryPath);
                    currentReg = Registry.CurrentUser.OpenSubKey(CommDef._UserRegistryPath, true);
                }
                object temp = currentReg.GetValue(CommDef._DoNotRemindMeKey);
                if (_Check)
                {
                    currentReg.SetValue(CommDef._DoNotRemindMeKey, 1);
                }
                else
                {
                    currentReg.SetValue(CommDef._DoNotRemindMeKey, 0);
                }

            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Returns the stored int, 0 when the value is missing or not an int, and also 0 when the
        /// subkey is absent because the null key makes GetValue throw into the catch.
        /// </summary>
        static public int GetDoNotRemindMeRegistry()
        {
            int _Ret = -1;
            try
            {
                RegistryKey currentReg = Registry.CurrentUser.OpenSubKey(CommDef._UserRegistryPath, false);
                object brandOption = currentReg.GetValue(CommDef._DoNotRemindMeKey);
                if (brandOption != null && brandOption is int)
                {
                    currentReg.Close();
                    _Ret = (int)brandOption;
                }
                else
                {
                    _Ret = 0;
                }

            }
            catch (Exception ex)
            {
                ex.ToString();
                _Ret = 0;
            }
            return _Ret;
        }

        /// <summary>
        /// Increments the per-user boot count and returns the new value: missing becomes 1, 2
        /// becomes 3, and 4 stays 4 because 5 is clamped. Returns -1 if anything throws, including
        /// a stored value that is not an int.
        /// </summary>
        static public int AddBootTime()
        {
            int _Ret = -1;
            try
            {
                RegistryKey currentReg = Registry.CurrentUser.OpenSubKey(CommDef._UserRegistryPath, true);
                if (currentReg == null)
                {
                    Registry.CurrentUser.CreateSubKey(CommDef._UserRegistryPath);
                    currentReg = Registry.CurrentUser.OpenSubKey(CommDef._UserRegistryPath, true);
                }
                object brandOption = currentReg.GetValue(CommDef._BootTime);
                if (brandOption == null)
                {
                    // Reads the value back after writing 1, so the returned number is what the
                    // registry actually holds.
                    currentReg.SetValue(CommDef._BootTime, 1);
                    brandOption = currentReg.GetValue(CommDef._BootTime);
                    _Ret = (int)brandOption;
                }
                else
                {
                    _Ret = (int)brandOption + 1;
                    if (_Ret >= 4)
                    {
                        _Ret = 4;
                    }
                    currentReg.SetValue(CommDef._BootTime, _Ret);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            return _Ret;
        }

        /// <summary>
        /// Read-only counterpart of AddBootTime with the same fallbacks as
        /// GetDoNotRemindMeRegistry: 0 when the key or value is missing or not an int.
        /// </summary>
        static public int GetBootTime()
        {
            int _Ret = -1;
            try
            {
                RegistryKey currentReg = Registry.CurrentUser.OpenSubKey(CommDef._UserRegistryPath, false);
                object brandOption = currentReg.GetValue(CommDef._BootTime);
                if (brandOption != null && brandOption is int)
                {
                    currentReg.Close();
                    _Ret = (int)brandOption;
                }
                else
                {
                    _Ret = 0;
                }

            }
            catch (Exception ex)
            {
                ex.ToString();
                _Ret = 0;
            }
            return _Ret;
        }

        /// <summary>
        /// Returns the ISO 3166 country code for the user default locale, dropping the null counted
        /// by GetLocaleInfo; "" when the call fails.
        /// </summary>
        private static string GetCultureCountryInfo()
        {
            StringBuilder sb = new StringBuilder(256);
            int Countrylength = GetLocaleInfo(LOCALE_NAME_USER_DEFAULT, LOCALE_SISO3166CTRYNAME, sb, sb.Capacity);
            if (Countrylength > 0)
                return sb.ToString().Substring(0, Countrylength - 1);  // substring excluded the NULL char
            else
                return string.Empty;
        }

        private static string GetCultureLanguageInfo()
        {
            StringBuilder sb = new StringBuilder(256);
            int Countrylength = GetLocaleInfo(LOCALE_NAME_USER_DEFAULT, LOCALE_SISO639LANGNAME, sb, sb.Capacity);
            if (Countrylength > 0)
                return sb.ToString().Substring(0, Countrylength - 1);  // substring excluded the NULL char
            else
                return string.Empty;
        }

        /// <summary>
        /// Maps "zh" to "chs" for CN or SG and to "cht" for HK, MO or TW, keeping "zh" for other
        /// regions; an empty result (call failed) becomes "en", and other codes pass through
        /// unchanged.
        /// </summary>
        static public string GetLanguage()
        {
            string strLanguage = GetCultureLanguageInfo();

            if (strLanguage.ToLower(CultureInfo.InvariantCulture).Equals("zh"))
            {
                // chinese simp, eg. zh-CN, zh-SG 
                // chinese trad, eg. zh-HK, zh-MO, zh-TW
                string strCountry = GetCultureCountryInfo().ToLower(CultureInfo.InvariantCulture);
                if (strCountry.Equals("cn") || strCountry.Equals("sg"))
                {
                    strLanguage = "chs";
                }
                else if (strCountry.Equals("hk") || strCountry.Equals("mo") || strCountry.Equals("tw"))
                {
                    strLanguage = "cht";
                }
                else
                {
                    strLanguage = "zh";
                }
            }
            else if (string.IsNullOrEmpty(strLanguage))
            {
                strLanguage = "en";
            }
            return strLanguage;
        }

        /// <summary>
        /// Unlike GetCultureCountryInfo, the return length is ignored and the buffer text is used
        /// directly; anything longer than two characters is cut to its first two, e.g. "USA" gives
        /// "US".
        /// </summary>
        static public string GetCountry()
        {
            StringBuilder sb = new StringBuilder(256);
            int Countrylength = GetLocaleInfo(LOCALE_USER_DEFAULT, LOCALE_SISO3166CTRYNAME, sb, sb.Capacity);
            string strCountry = sb.ToString();
            if (strCountry.Length > 2)
            {
                char[] chCountry = strCountry.ToCharArray();
                strCountry = "";
                strCountry = chCountry[0].ToString() + chCountry[1].ToString();
            }
            return strCountry;
        }

        /// <summary>
        /// Gives "win10n" when UniversalApiContract version 13 or 14 is present, "win10" otherwise,
        /// and "" if the WinRT metadata query throws.
        /// </summary>
        static public string GetOS()
        {
            //Default set win10
            string strOS = "win10";
            try
            {
                bool isWin10 = ApiInformation.IsApiContractPresent("Windows.Foundation.UniversalApiContract", 13);
                bool isWin10FCU = ApiInformation.IsApiContractPresent("Windows.Foundation.UniversalApiContract", 14);
                if ((isWin10 == true) || (isWin10FCU == true))
                {
                    strOS = "win10n";
                }
                else
                {
                    strOS = "win10";
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                strOS = "";
            }

            return strOS;
        }

        /// <summary>
        /// Opens the link with the shell "open" verb and show command 1; the shell's return code is
        /// stored but not acted on.
        /// </summary>
        static public void LaunchWebLink(string Link)
        {
            int iret = Tools.ShellExecute(null, "open", Link, null, null, 1);
        }

        /// <summary>
        /// Buckets the screen DPI to 96, 120, 144 or 192; e.g. 110 gives 120, 130 gives 144, and
        /// anything above 144 gives 192.
        /// </summary>
        static public int CheckDPI()
        {

            IntPtr desktopWnd = System.IntPtr.Zero;
            // A zero window handle makes GetDC return the device context for the whole screen.
            IntPtr dc = GetDC(desktopWnd);
            double LogicalDPI = GetDeviceCaps(dc, LOGPIXELSX);

            int _Ret = 96;

            if (LogicalDPI <= 96)
            {
                _Ret = 96;
            }
            else if (LogicalDPI <= 120 && LogicalDPI > 96)
            {
                _Ret = 120;
            }
            else if (LogicalDPI <= 144 && LogicalDPI > 120)
            {
                _Ret = 144;
            }
            else
            {
                _Ret = 192;
            }

            return _Ret;
        }

        /// <summary>
        /// Takes the serial from the SN element under root in the XML file named by CommDef when
        /// that file exists, otherwise from WMI Win32_ComputerSystemProduct IdentifyingNumber.
        /// </summary>
        static public string getSN()
        {
            string _HWSN = CommDef._SerialNumberFile;
            bool exist = File.Exists(_HWSN);
            string strSN = "";

            if (exist)
            {
                try
                {
                    // A present but unreadable file, or one missing root or SN, yields "" without
                    // falling back to WMI.
                    XDocument doc = XDocument.Load(_HWSN);
                    strSN = doc.Element("root").Element("SN").Value;
                }
                catch (Exception)
                {
                    strSN = "";
                }
            }
            else
            {
                try
                {
                    // As in GetBrand, the last instance with a non-null IdentifyingNumber decides
                    // the result.
                    var searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystemProduct");
                    var collection = searcher.Get();
                    foreach (ManagementObject obj in collection)
                    {
                        try
                        {
                            var valueName = obj.GetPropertyValue("IdentifyingNumber");
                            if (valueName != null)
                            {
                                strSN = obj["IdentifyingNumber"].ToString();
                            }
                        }
                        catch { }
                        strSN = strSN == null ? "" : strSN;
                    }
                }
                catch (Exception)
                {
                    strSN = "";
                }
            }

            return strSN;
        }
    }
}
