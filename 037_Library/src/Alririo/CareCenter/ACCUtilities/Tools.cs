/*
 * Builds a machine description string from WMI, brand, machine type, OS, UI culture and DPI
 * queries. It also keeps a first-launch flag in the current user's registry, computes a numeric
 * hash of a string, and finishes asynchronous web requests. The methods share no fields:
 * domainhash reads bytes through charCodeAt, and RespCallback expects the HttpWebRequest itself as
 * the async state.
 */
using System;
using System.Linq;
using Library;

using System.Runtime.InteropServices;
using Microsoft.Win32;


using System.Management;
using System.Net;
using System.Globalization;

namespace Alririo.CareCenter.ACCUtilities
{
    class Tools
    {
        public string UserInfoHandle()
        {
            #region UserInfo
            string temp_info = "";
            string model = string.Empty;
            HardwareDeviceManager.Get_WMI_Info("SELECT * FROM Win32_ComputerSystem", "Model", ref model);
            string Brand = CheckEnvironment.Instance.CheckBrand();
            string MachineType = HardwareDeviceManager.GetMachineType().ToString();
            string OS = OSVersion.Instance.GetOSVersion().ToString();
            string CultureInfo = System.Globalization.CultureInfo.CurrentUICulture.ToString().ToUpper();
            string resolution = CheckEnvironment.Instance.CheckDPI().ToString();

            // Parts are joined with underscores in a fixed order, so an empty model still leaves a
            // leading underscore.
            temp_info = model + "_" + Brand + "_" + MachineType + "_" + OS + "_" + CultureInfo + "_" + resolution;
            #endregion
            return temp_info;
        }
        public bool CheckFirstLaunch()
        {
            string strKeyRootSub = @"Software\OEM\CareCenter";
            string strKeySub = @"Software\OEM\CareCenter\GA";
            bool bFirstLaunch = false;
            try
            {
                // OpenSubKey returns null when the root key is missing, and the resulting
                // exception is caught below.
                RegistryKey subKeyHandle = Registry.CurrentUser.OpenSubKey(strKeyRootSub, true);
                if (!subKeyHandle.GetSubKeyNames().Contains<string>("GA"))
                {
                    subKeyHandle.CreateSubKey("GA");
                }
                subKeyHandle.Close();
                subKeyHandle = Registry.CurrentUser.OpenSubKey(strKeySub, true);
                // Only a subkey named FirstLaunch is tested, but the flag is written as a value on
                // GA. So the first call creates both and returns true, and later calls return true
                // only if the stored value is not "False".
                if (!subKeyHandle.GetSubKeyNames().Contains<string>("FirstLaunch"))
                {
                    subKeyHandle.CreateSubKey("FirstLaunch");
                    subKeyHandle.SetValue("FirstLaunch", "False", RegistryValueKind.String);
                    bFirstLaunch = true;
                }
                else
                {
                    string strValue = subKeyHandle.GetValue("FirstLaunch", "").ToString();
                    if (strValue != "False")
                    {
                        subKeyHandle.SetValue("FirstLaunch", "False", RegistryValueKind.String);
                        bFirstLaunch = true;
                    }
                }
                subKeyHandle.Close();
            }
            catch (Exception)
            {
                // Any registry failure is reported as not being the first launch.
                bFirstLaunch = false;
            }
            return bFirstLaunch;
        }
        public string domainhash(string s_utmhn)
        {
            string str_iin = "";
            int i_n = 0;
            int i_h = 0;
            int i_t = 0;

            // Walks backwards from the last index. For "a", n=97 gives h = 0 + 97 + (97<<14) =
            // 1589345; the second mask leaves zero, so "1589345" is returned.
            for (int i = s_utmhn.Length - 1; i >= 0; i--)
            {
                str_iin = charCodeAt(i, s_utmhn).ToString();
                i_n = int.Parse(str_iin);
                i_h = (((i_h << 6) & 268435455) + i_n + (i_n << 14));
                i_t = i_h & 266338304;
                if (i_t != 0)
                {
                    i_h = (i_h ^ (i_t >> 21));
                }

            }
            return i_h.ToString();
        }
        public byte charCodeAt(int n, string str)
        {
            // The whole string is re-encoded on every call, so the loop above is quadratic. Index
            // n must fall inside the UTF-8 byte array or this throws.
            byte[] bytestr = System.Text.Encoding.UTF8.GetBytes(str);
            return bytestr[n];
        }
        public static void RespCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;
            try
            {
                // Every exception from ending the request is swallowed; finally still closes any
                // response obtained so its connection is released.
                webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                webResponse = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (webResponse != null) webResponse.Close();
            }
        }
    }
}
