/*
 * Runs the smartctl executable from a brand-specific folder under Program Files to read a drive's
 * identity, then fills empty fields of a DiskDriveDetail from it. The two public Get methods build
 * a "/dev/pdN" argument and call RunSmartctlExe, which starts the process and returns its standard
 * output. ParserQueryResult turns "key: value" lines into a SmartctlDiskInfoTable, whose bSuccess
 * decides whether the disk is updated. The executable path comes from GetInstallPath, which
 * combines the brand from CheckBrand with the consumer or commercial type from CheckModelType.
 * Each call reads the registry, WMI and the file system again; nothing is cached between calls.
 */
using ADCommonType;
using DiagnosticPlugin;
using System;
using System.Linq;
using System.Management;
using System.Diagnostics;
using System.IO;
using LogDebug;
using Microsoft.Win32;


namespace HardDisk
{
    public class SmartctlGetDiskInfo
    {
        #region private data structure
        /// <summary>
        /// Holds the parsed smartctl identity fields. The strings start empty, so a key absent from
        /// the output leaves "". bSuccess starts true and is cleared on empty output, a failed
        /// device open or a parse exception.
        /// </summary>
        private class SmartctlDiskInfoTable
        {
            public string sModelFamily = string.Empty;
            public string sDeviceModel = string.Empty;
            public string sSerialNumber = string.Empty;
            public string sFirmwareVersion = string.Empty;
            public string sRotationRate = string.Empty;
            public string sVender = string.Empty;
            public string sProduct = string.Empty;
            public string sRevision = string.Empty;
            public SMART_FEATURE_SET_STATE mSMARTSetSupport;
            public bool bSMARTSetState = false;
            public bool bSuccess = true;
        }
        #endregion
        #region class initial & destructor
        public SmartctlGetDiskInfo()
        {

        }

        ~SmartctlGetDiskInfo()
        {
            Log.d("[SmartctlGetDiskInfo] ~SmartctlGetDiskInfo(): Release");
        }
        #endregion

        #region public method
        /// <summary>
        /// Use smartctl.exe to get the RAID identity information 
        /// </summary>
        /// <returns>
        ///  True: Get the information successfully
        ///  False: Failed to get the information
        /// </returns>
        public bool GetRaidArrayInfomation( int RaidArrayDriveNumber, DiskDriveDetail diskDetail)
        {
            bool bResult = false;
            string strQueryResult = string.Empty;

            // For drive 3 this produces "/dev/pd3 -i", the identity query for that physical drive.
            string strGetInfoParameter = string.Format("/dev/pd{0}" + " -i", RaidArrayDriveNumber.ToString());

            strQueryResult = RunSmartctlExe(strGetInfoParameter);

            // The device prefix passed here must match the one in the argument, because the parser
            // builds the "open failed" text from it.
            SmartctlDiskInfoTable hdd_identity_structure = ParserQueryResult(strQueryResult, RaidArrayDriveNumber, "/dev/pd");
            if (hdd_identity_structure.bSuccess == true)
            {
                // Only fields still equal to "" are filled, so values found earlier by other
                // sources are kept; a null field is also left as is. The model name is not touched
                // here.
                if (diskDetail.m_SerialNum == string.Empty)
                {
                    diskDetail.m_SerialNum = hdd_identity_structure.sSerialNumber;
                }
                if (diskDetail.m_FirmwareVer == string.Empty)
                {
                   diskDetail.m_FirmwareVer = hdd_identity_structure.sFirmwareVersion;
                }
                if (diskDetail.m_Vender == string.Empty)
                {
                    diskDetail.m_Vender = hdd_identity_structure.sVender;
                }
                if (diskDetail.m_Product == string.Empty)
                {
                    diskDetail.m_Product = hdd_identity_structure.sProduct;
                }
                // Unlike the strings, the enabled state is always overwritten, so output without
                // an "Enabled" line gives false.
                diskDetail.m_IsSmartEnable = hdd_identity_structure.bSMARTSetState;
                // Support flags are only raised, never cleared, so any state other than Available
                // keeps whatever was set before.
                if (hdd_identity_structure.mSMARTSetSupport == SMART_FEATURE_SET_STATE.Available)
                {
                    diskDetail.smart.m_IsSupportSMARTInfo = true;
                    diskDetail.smart.m_IsSupportSMARTSelfTest = true;
                }

                bResult = true;
            }

            return bResult;
        }

        public bool GetEMMCDiskInformation( int eMMC_DriveNumber, DiskDriveDetail diskDetail)
        {
            bool bResult = false;
            string strQueryResult = string.Empty;
            // For drive 1 this gives "-d ata -i /dev/pd1", which forces the ATA device type.
            string strGetInfoParameter = string.Format("-d ata -i /dev/pd{0}", eMMC_DriveNumber.ToString());

            strQueryResult = RunSmartctlExe(strGetInfoParameter);

            SmartctlDiskInfoTable hdd_identity_structure = ParserQueryResult(strQueryResult, eMMC_DriveNumber, "/dev/pd");
            // Logs every parsed field for diagnosis. Fields smartctl did not print appear as empty
            // strings.
            if(hdd_identity_structure != null)
            {
                if (hdd_identity_structure.sVender != null) Log.i("[SmartctlGetDiskInfo]GetEMMCDiskInformation(): Vendor: " + hdd_identity_structure.sVender);
                if (hdd_identity_structure.sSerialNumber != null) Log.i("[SmartctlGetDiskInfo]GetEMMCDiskInformation(): Serial number: " + hdd_identity_structure.sSerialNumber); 
                if (hdd_identity_structure.sRotationRate != null) Log.i("[SmartctlGetDiskInfo]GetEMMCDiskInformation(): Rotation rate: " + hdd_identity_structure.sRotationRate);
                if (hdd_identity_structure.sRevision != null) Log.i("[SmartctlGetDiskInfo]GetEMMCDiskInformation(): Revision: " + hdd_identity_structure.sRevision);
                if (hdd_identity_structure.sProduct != null) Log.i("[SmartctlGetDiskInfo]GetEMMCDiskInformation(): Product: " + hdd_identity_structure.sProduct);
                if (hdd_identity_structure.sModelFamily != null) Log.i("[SmartctlGetDiskInfo]GetEMMCDiskInformation(): Model Family: " + hdd_identity_structure.sModelFamily);
                if (hdd_identity_structure.sFirmwareVersion != null) Log.i("[SmartctlGetDiskInfo]GetEMMCDiskInformation(): Firmware Version: " + hdd_identity_structure.sFirmwareVersion);
                if (hdd_identity_structure.sDeviceModel != null) Log.i("[SmartctlGetDiskInfo]GetEMMCDiskInformation(): Device Model: " + hdd_identity_structure.sDeviceModel);

                Log.i("[SmartctlGetDiskInfo]GetEMMCDiskInformation(): SMART Support" + hdd_identity_structure.mSMARTSetSupport);
                Log.i("[SmartctlGetDiskInfo]GetEMMCDiskInformation(): SMART State: "+ hdd_identity_structure.bSMARTSetState);
            }
            if (hdd_identity_structure.bSuccess == true)
            {
                Log.v("[####1] diskDetail.m_SerialNum = " + diskDetail.m_SerialNum);
                if (diskDetail.m_SerialNum == string.Empty)
                {
                    Log.v("[####2] diskDetail.m_SerialNum = " + diskDetail.m_SerialNum);
                    diskDetail.m_SerialNum = hdd_identity_structure.sSerialNumber;
                    Log.v("[####3] diskDetail.m_SerialNum = " + diskDetail.m_SerialNum);
                }
                if (diskDetail.m_ModelName == string.Empty)
                {
                    // Without a Device Model line, Vendor and Product are joined with no
                    // separator, so "ABC" and "X1" give "ABCX1".
                    if(hdd_identity_structure.sDeviceModel == string.Empty)
                    {
                        diskDetail.m_ModelName = hdd_identity_structure.sVender + hdd_identity_structure.sProduct;
                    }
                    else
                    {
                        diskDetail.m_ModelName = hdd_identity_structure.sDeviceModel;
                    }
                }
                if (diskDetail.m_FirmwareVer == string.Empty)
                {
                    diskDetail.m_FirmwareVer = hdd_identity_structure.sFirmwareVersion;
                }
                if (diskDetail.m_Vender == string.Empty)
                {
                    diskDetail.m_Vender = hdd_identity_structure.sVender;
                }
                if (diskDetail.m_Product == string.Empty)
                {
                    diskDetail.m_Product = hdd_identity_structure.sProduct;
                }

                //Query the identity information successfully, assign default value
                // Default
                diskDetail.m_IsSmartEnable = false;
                diskDetail.smart.m_IsSupportSMARTInfo = false;
                diskDetail.smart.m_IsSupportSMARTSelfTest = false;

                // The SMART flags above are forced to false whatever support state was parsed.
                // True is returned whenever the output parsed without failure.
                bResult = true;
            }
            return bResult;
        }
        #endregion

        #region private method

        /// <summary>
        /// Runs smartctl with the given arguments and returns its whole standard output. It returns
        /// "" when the process fails to start, throws, or is flagged as timed out, and
        /// ParserQueryResult turns "" into a failed result.
        /// </summary>
        internal String RunSmartctlExe(String strCommand)
        {
            String strResult = string.Empty;
            try
            {
                Process proc = new Process();
                // The executable sits under the install folder, as in ...\Care
                // Center\smartmontools\bin\smartctl.exe.
                string strExePath = GetInstallPath() + "\\smartmontools\\bin\\smartctl.exe";
                Log.e("Kim RunSmartctlExe" + strExePath);
                proc.StartInfo.FileName = strExePath;
                proc.StartInfo.Arguments = strCommand;
                // Redirecting output requires UseShellExecute to be false. CreateNoWindow keeps a
                // console window from appearing.
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.CreateNoWindow = true;
                DetectProcessTimeout timout_check = new DetectProcessTimeout();
	            // The timer is armed before Start and stopped after the output is read, so it
	            // covers the run until smartctl closes its output.
	            timout_check.StartTimeoutTimer(proc, true, true);
                proc.Start();
                // Output is read to the end before WaitForExit, so a full pipe buffer cannot leave
                // the child blocked while this thread waits for it to exit.
                strResult = proc.StandardOutput.ReadToEnd();
                timout_check.StopTimer();
                proc.WaitForExit(ConstantSmartmonTool.DefaultCommandTimeout);
                // When the timer reports a timeout, any partial output is discarded so incomplete
                // text is never parsed.
                if (timout_check.m_bProcessTimeout == false)
                {
                    Log.e("[SmartctlRaidComp] RunSmartctlExe(): process has stopped ");
                }
                else
                {
                    Log.e("[SmartctlRaidComp] RunSmartctlExe(): process maybe timeout ");
                    strResult = string.Empty;
                }
            }
            catch (System.Exception ex)
            {
                Log.e("[SmartctlRaidComp] RunSmartctlExe(): Error, Exception => " + ex.ToString());
                strResult = string.Empty;
            }
            return strResult;
        }


        /// <summary>
        /// Splits the output into lines, keys each line on the text before its first colon and
        /// copies recognised values into the table. For example, "Serial Number:    ABC123" sets
        /// sSerialNumber to "ABC123". Unknown keys are ignored.
        /// </summary>
        private SmartctlDiskInfoTable ParserQueryResult(String strResult, int iDiskDriveNumber, string sDevicePathForm)
        {
            SmartctlDiskInfoTable hddInfo = new SmartctlDiskInfoTable();

            // Empty output marks failure but still runs through the loop, which finds nothing. A
            // null input throws in Split, and the catch marks failure.
            if (strResult == string.Empty || strResult == null)
            {
                hddInfo.bSuccess = false;
            }
            else
            {
                hddInfo.bSuccess = true;
            }

            try
            {
                // Lines are split on Environment.NewLine, which is "\r\n" on Windows.
                string[] lines = strResult.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

                bool bFailedFlag = false;
                foreach (string line in lines)
                {
                    if (line.Contains(':'))
                    {
                        // The limit of 2 keeps later colons inside the value, so values that
                        // themselves contain colons stay whole.
                        string[] keyValue = line.Split(new[] { ':' }, 2);

                        if(keyValue.Count() == 2)
                        {
                            string key = keyValue[0].Trim();
                            string value = keyValue[1].Trim();

                            switch (key)
                            {
                                case "Model Family":
                                    hddInfo.sModelFamily = value;
                                    break;
                                case "Device Model":
                                    hddInfo.sDeviceModel = value;
                                    break;
                                case "Serial Number":
                                    hddInfo.sSerialNumber = value;
                                    break;
                                case "Firmware Version":
                                    hddInfo.sFirmwareVersion = value;
                                    break;
                                case "Rotation Rate":
                                    hddInfo.sRotationRate = value;
                                    break;
                                case "Vendor":
                                    hddInfo.sVender = value;
                                    break;
                                case "Product":
                                    hddInfo.sProduct = value;
                                    break;
                                case "Revision":
                                    hddInfo.sRevision = value;
                                    break;
                                // smartctl prints this key on two lines, one with the capability
                                // text (Available, Unavailable, Ambiguous) and one with the state
                                // Enabled or Disabled. The exact state matches are tested first,
                                // and the capability checks use Contains. Contains is
                                // case-sensitive, so "Unavailable" does not match "Available".
                                case "SMART support is":
                                    if(string.Compare(value, "Enabled") == 0)
                                    {
                                        hddInfo.bSMARTSetState = true;
                                    }
                                    else if (string.Compare(value,"Disabled") ==0)
                                    {
                                        hddInfo.bSMARTSetState = false;
                                    }
                                    else if(value.Contains("Available"))
                                    {
                                        hddInfo.mSMARTSetSupport = SMART_FEATURE_SET_STATE.Available;
                                    }
                                    else if (value.Contains("Unavailable"))
                                    {
                                        hddInfo.mSMARTSetSupport = SMART_FEATURE_SET_STATE.Unavailable;
                                    }
                                    else if (value.Contains("Ambiguous"))
                                    {
                                        hddInfo.mSMARTSetSupport = SMART_FEATURE_SET_STATE.Ambiguous;
                                    }
                                    else
                                    {
                                        hddInfo.mSMARTSetSupport = SMART_FEATURE_SET_STATE.Unknown;
                                    }
                                    break;

                                case "Smartctl open device":
                                    // For drive 3 with prefix "/dev/pd" the text is "/dev/pd3
                                    // failed". An open error for that drive therefore marks the
                                    // result failed, while "/dev/pd30 failed" does not contain it.
                                    string failedStr = string.Format("{0}{1} failed", sDevicePathForm, iDiskDriveNumber);
                                    if (value.Contains(failedStr))
                                    {
                                        hddInfo.bSuccess = false;
                                        bFailedFlag = true;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    // After a failed open the remaining lines are ignored, so nothing printed
                    // after the error can refill fields.
                    if (bFailedFlag)
                        break;
                }
            }
            catch(Exception ex)
            {
                Log.e("[RAID_DiskIdentity][SmartctlGetDiskInfo] ParserQueryResult(): Exception => " + ex.ToString());
                hddInfo.bSuccess = false;
            }
          
            return hddInfo;
        }
        #endregion

        /// <summary>
        /// Builds the Program Files (x86) path from the brand and model type, as Brand\Care Center
        /// for consumer models or Brand\ControlCenter for commercial ones. Brands are compared in
        /// lower case, so "Gateway" and "Calmelix Bell" returned by CheckBrand also match. Returns
        /// an empty string when no brand matches.
        /// </summary>
        public string GetInstallPath()
        {
            string brand = CheckBrand();
            brand = brand.ToLower();
            string installPath = ""; string controlCenter = string.Empty;
            if (CheckModelType() == ModelType.Consumer) { controlCenter = "Care Center"; }
            else { controlCenter = "ControlCenter"; }
            // These are separate ifs, but CheckBrand yields a single name, so at most one of them
            // sets the path.
            if (brand == "alririo")
            {
                installPath = Path.Combine(ProgramFilesx86(), "Alririo\\");
                installPath = Path.Combine(installPath, controlCenter);
            }
            if (brand == "gateway")
            {
                installPath = Path.Combine(ProgramFilesx86(), "Gateway\\");
                installPath = Path.Combine(installPath, controlCenter);
            }
            if (brand == "calmelix bell")
            {
                installPath = Path.Combine(ProgramFilesx86(), "Calmelix Bell\\");
                installPath = Path.Combine(installPath, controlCenter);
            }
            if (brand == "founder")
            {
                installPath = Path.Combine(ProgramFilesx86(), "Founder\\");
                installPath = Path.Combine(installPath, controlCenter);
            }
            return installPath;
        }

        /// <summary>
        /// Reads Brand from the 32-bit registry view first, then the native view, then the WMI
        /// Win32_ComputerSystem manufacturer. It always returns one of four known brands and falls
        /// back to "alririo" when none matches.
        /// </summary>
        public string CheckBrand()
        {
            string brand = string.Empty;
            RegistryKey rkk = null;

            try
            {
                // The native key is tried only when this Wow6432Node key opens but holds no string
                // Brand. If this key is missing, the method goes straight to WMI.
                rkk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\OEM\Metadata");
                if (rkk != null)
                {
                    object rkkValue = rkk.GetValue("Brand");
                    if (rkkValue != null && rkkValue is string)
                    {
                        rkk.Close();
                        brand = (string)rkkValue;
                    }
                    else
                    {
                        rkk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Metadata");
                        if (rkk != null)
                        {
                            rkkValue = rkk.GetValue("Brand");
                            if (rkkValue != null && rkkValue is string)
                            {
                                rkk.Close();
                                brand = (string)rkkValue;
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LogDebug.Log.w("[CheckBrand] read registry fail.", exp);
            }

            if (string.IsNullOrEmpty(brand))
            {
                try
                {
                    var searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");

                    var rsc = searcher.Get();

                    // With several results, the last Manufacturer read wins. A failed read sets
                    // the fallback name and the loop carries on.
                    foreach (ManagementObject queryObj in rsc)
                    {
                        try
                        {
                            if (queryObj.GetPropertyValue("Manufacturer") != null)
                            {
                                brand = queryObj["Manufacturer"].ToString();
                            }
                        }
                        catch (Exception exp)
                        {
                            brand = "Alririo";
                            LogDebug.Log.e("[Check WMI] Exception on read: " + queryObj.GetPropertyValue("Manufacturer"), exp);
                        }
                    }
                }
                catch (Exception exp)
                {
                    brand = "Alririo";
                    LogDebug.Log.e("[Check WMI] Query WMI Brand information. ", exp);
                }
            }
            if (string.IsNullOrEmpty(brand))
            {
                brand = "Alririo";
            }
            
            // Matching is by case-insensitive substring, so a manufacturer string that merely
            // contains one of the four names is reduced to that name. Anything else becomes the
            // lower-case default.
            if (brand.ToLowerInvariant().Contains("alririo"))
            {
                brand = "alririo";
            }
            else if (brand.ToLowerInvariant().Contains("gateway"))
            {
                brand = "Gateway";
            }
            else if (brand.ToLowerInvariant().Contains("calmelix bell"))
            {
                brand = "Calmelix Bell";
            }
            else if (brand.ToLowerInvariant().Contains("founder"))
            {
                brand = "founder";
            }
            else
            {
                brand = "alririo";
            }
            return brand;

        }

        public enum ModelType
        {
            Consumer = 0,
            Commercial
        };
        /// <summary>
        /// Decides consumer or commercial from the registry Model value when one is present,
        /// otherwise from substrings of the WMI model name. It then inverts the result when the
        /// env.dat file exists.
        /// </summary>
        public ModelType CheckModelType()
        {
            ModelType mt;
            string model = ModelFromReg();

            if (!string.IsNullOrEmpty(model))
            {
                // Only the value "commercial", in any case, gives Commercial. Any other non-empty
                // value counts as Consumer.
                if (model.ToLowerInvariant().Equals("commercial"))
                {
                    mt = ModelType.Commercial;
                }
                else
                {
                    mt = ModelType.Consumer;
                }
            }

            else
            {
                string sModel = string.Empty;
                if (string.IsNullOrEmpty(sModel))
                {
                    try
                    {
                        var searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");

                        var rsc = searcher.Get();

                        // The last non-null Model among the WMI results is used. Failures leave an
                        // empty string, which falls through to Consumer.
                        foreach (ManagementObject queryObj in rsc)
                        {
                            try
                            {
                                if (queryObj.GetPropertyValue("Model") != null)
                                {
                                    sModel = queryObj["Model"].ToString();
                                }
                            }
                            catch (Exception)
                            {
                                sModel = "";
                            }
                        }
                    }
                    catch (Exception)
                    {
                        sModel = "";
                    }
                }
                if (string.IsNullOrEmpty(sModel))
                {
                    sModel = "";
                }

                sModel = sModel.ToLowerInvariant().Trim();

                // These are plain substring tests on the lower-cased model, so the two-letter "tm"
                // matches any model containing those letters.
                if (sModel.Contains("tm") ||
                    sModel.Contains("travelmate") || sModel.Contains("veriton") || sModel.Contains("extensa"))
                {
                    mt = ModelType.Commercial;
                }
                else
                {
                    mt = ModelType.Consumer;
                }
            }

            string envFileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\alririo\CareCenter\env.dat";
            // The file's presence flips the decision. For example, a registry value of
            // "commercial" plus env.dat yields Consumer and therefore the "Care Center" folder.
            if (File.Exists(envFileName))
            {
                if (mt == ModelType.Commercial)
                {
                    mt = ModelType.Consumer;
                }
                else
                {
                    mt = ModelType.Commercial;
                }
            }

            return mt;
        }
        private static string ProgramFilesx86()
        {
            // An 8-byte IntPtr means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set only for
            // a 32-bit process on 64-bit Windows. Both cases have a separate x86 folder, while
            // 32-bit Windows uses ProgramFiles.
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        private string ModelFromReg()
        {
            string regPath = @"SOFTWARE\OEM\CareCenter";
            string model = string.Empty;
            try
            {
                // The key is opened read-only. A missing key leaves "", and a missing value gives
                // null. A non-string value throws in the cast before assignment, so the empty
                // catch leaves "". Callers test with IsNullOrEmpty, so each of these leads to the
                // WMI path.
                using (RegistryKey rkk = Registry.LocalMachine.OpenSubKey(regPath, false))
                {
                    if (rkk != null)
                    {
                        model = (string)rkk.GetValue("Model");
                    }
                }
            }
            catch
            {

            }
            return model;
        }
    }

}
