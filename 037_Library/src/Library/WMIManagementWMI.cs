/*
 * Wraps the firmware health-monitor WMI methods. Each public call packs its arguments as
 * name/value pairs, and Invoke runs the method on the first HSM_BIOSInterface instance it finds
 * and returns the out-parameters. The caller then copies named fields such as ErrorCode into its
 * ref arguments. A null from Invoke, already logged, becomes false; otherwise success means an
 * ErrorCode of 0, except for the version query, which has none. IsSupportGetHardDriveInfo instead
 * inspects the class definition and calls nothing.
 */
using System;
using System.Management;
using LogDebug;

namespace Library
{
    /// <summary>
    /// Calls the firmware health-monitor methods through WMI (namespace root\WMI, class
    /// HSM_BIOSInterface). Every method returns false when the class or method is missing or the
    /// call throws; the out values are then left as they were.
    /// </summary>
    public class WMIManagementWMI
    {
        private const string NAME = "[WMIManagementWMI] ";
        private const string WMI_NAMESPACE = @"root\WMI";
        private const string WMI_CLASS = "HSM_BIOSInterface";

        public bool WMIGetFunction_BIOSVersion(ref double version)
        {
            ManagementBaseObject outParams = Invoke("GetInterfaceVersion", null);
            if (outParams == null)
                return false;
            // Invariant culture makes a reported version such as "2.81" convert the same way under
            // any regional settings.
            version = Convert.ToDouble(outParams["Version"], System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }

        public bool IsSupportGetHardDriveInfo()
        {
            try
            {
                // Reads the class definition rather than an instance, so the check needs no call
                // to the firmware method.
                using (ManagementClass mc = new ManagementClass(WMI_NAMESPACE, WMI_CLASS, null))
                {
                    foreach (MethodData method in mc.Methods)
                    {
                        // This is an exact, case-sensitive name match; GetStorageInformation is
                        // not checked here.
                        if (method.Name == "GetHardDriveInfo")
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "IsSupportGetHardDriveInfo", ex);
            }
            return false;
        }

        public bool GetHardDriveInfo(int index, ref long errorcode, ref string modelName, ref string serialNumber, ref int size)
        {
            return GetDriveInfo("GetHardDriveInfo", index, ref errorcode, ref modelName, ref serialNumber, ref size);
        }

        public bool GetStorageInformation(int index, ref long errorcode, ref string modelName, ref string serialNumber, ref int size)
        {
            return GetDriveInfo("GetStorageInformation", index, ref errorcode, ref modelName, ref serialNumber, ref size);
        }

        public bool GetBIOSOption(BIOSOption option, ref int state, ref long errorcode, ref long status)
        {
            return GetOption("GetBIOSOption", (int)option, ref state, ref errorcode, ref status);
        }

        public bool GetBIOSOption_AlririoGenericMethod(BIOSOption_AlririoGenericMethod option, ref int state, ref long errorcode, ref long status)
        {
            return GetOption("GenericMethod", (int)option, ref state, ref errorcode, ref status);
        }

        public bool SetBIOSOption(BIOSOption option, int value, ref long errorcode)
        {
            ManagementBaseObject outParams = Invoke("SetBIOSOption", new object[] { "Option", (int)option, "Value", value });
            if (outParams == null)
                return false;
            errorcode = Convert.ToInt64(outParams["ErrorCode"]);
            return errorcode == 0;
        }

        private bool GetOption(string method, int option, ref int state, ref long errorcode, ref long status)
        {
            ManagementBaseObject outParams = Invoke(method, new object[] { "Option", option });
            if (outParams == null)
                return false;
            // State and Status are copied even when ErrorCode is nonzero; the false result is what
            // tells the caller to ignore them.
            state = Convert.ToInt32(outParams["State"]);
            errorcode = Convert.ToInt64(outParams["ErrorCode"]);
            status = Convert.ToInt64(outParams["Status"]);
            return errorcode == 0;
        }

        private bool GetDriveInfo(string method, int index, ref long errorcode, ref string modelName, ref string serialNumber, ref int size)
        {
            ManagementBaseObject outParams = Invoke(method, new object[] { "Index", index });
            if (outParams == null)
                return false;
            errorcode = Convert.ToInt64(outParams["ErrorCode"]);
            // On a nonzero ErrorCode only errorcode is updated; model, serial and size keep their
            // previous values.
            if (errorcode != 0)
                return false;
            // Trim strips surrounding padding from the firmware's strings.
            modelName = Convert.ToString(outParams["ModelName"]).Trim();
            serialNumber = Convert.ToString(outParams["SerialNumber"]).Trim();
            size = Convert.ToInt32(outParams["Size"]);
            return true;
        }

        /// <summary>
        /// inArgs holds name/value pairs.
        /// </summary>
        private ManagementBaseObject Invoke(string method, object[] inArgs)
        {
            try
            {
                // Every instance is enumerated, but the loop returns on the first one, so a class
                // with no instance falls through to null.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(WMI_NAMESPACE, "SELECT * FROM " + WMI_CLASS))
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        ManagementBaseObject inParams = mo.GetMethodParameters(method);
                        // Walks the pairs two at a time: { "Option", 3 } sets inParams["Option"] =
                        // 3. A trailing unpaired element is ignored, and null means no arguments.
                        for (int i = 0; inArgs != null && i + 1 < inArgs.Length; i += 2)
                        {
                            inParams[(string)inArgs[i]] = inArgs[i + 1];
                        }
                        return mo.InvokeMethod(method, inParams, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under the method name and reported as null.
                Log.e(NAME + method, ex);
            }
            return null;
        }
    }
}
