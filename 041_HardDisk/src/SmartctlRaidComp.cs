/*
 * Collects the member disks behind a RAID array as RAIDComponentInfo entries by two routes.
 * Start_FindRaidCompDisk runs the bundled smartctl.exe with "-i" on each CSMI port of the array,
 * guarded by DetectProcessTimeout, and passes usable output to FoundRAID0ComptInSmartctlResult,
 * which parses "Key: Value" lines and appends an entry. FindRaid0NvmeComp instead takes a device
 * count from NativeUtilities.dll and queries each device's identity through the NVME class. The
 * smartctl location comes from GetInstallPath, which combines the brand from CheckBrand with the
 * model type from CheckModelType. Both routes append to one list that is never cleared, so
 * repeated calls accumulate entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using DiagnosticPlugin;
using LogDebug;
using ADCommonType;

namespace HardDisk
{
    public class SmartctlRaidComp
    {
        /// <summary>
        /// Chooses which of two install subfolder names GetInstallPath uses.
        /// </summary>
        public enum ModelType
        {
            Consumer = 0,
            Commercial,
        }

        /// <summary>
        /// Shared result list, filled by both discovery routes and exposed through
        /// RAIDCompDiskInfoList.
        /// </summary>
        private List<RAIDComponentInfo> _FindRAIDCompList;

        /// <summary>
        /// Native export whose return value FindRaid0NvmeComp uses as the upper bound of its index
        /// loop.
        /// </summary>
        [DllImport("NativeUtilities.dll")]
        public static extern int FindRSTNvmeNums();
        
        public SmartctlRaidComp()
        {
            _FindRAIDCompList = new List<RAIDComponentInfo>();
        }

        /// <summary>
        /// Only writes a log line when the garbage collector finalizes the object.
        /// </summary>
        ~SmartctlRaidComp()
        {
            Log.d("[SmartctlRaidComp] ~SmartctlRaidComp(): Release");
        }

        #region Property
        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions and can change it.
        /// </summary>
        public List<RAIDComponentInfo> RAIDCompDiskInfoList
        {
            get { return _FindRAIDCompList; }
        }
        #endregion


        /// <summary>
        /// Use Smartctl to find out RAID component of the RAID array
        /// </summary>
        /// <param name="RaidArrayDriveNumber">Drive Number of RAID array</param>
        /// <returns>True: Succeed</returns>
        public bool Start_FindRaidCompDisk(int RaidArrayDriveNumber)
        {
            // bResult turns false only when an exception escapes the per-port handling; finding
            // zero components still returns true.
            bool bResult = true;
            bool bFoundNext = true;

            Log.d("[SmartctlRaidComp] Start_FindRaidCompDisk(): Start to get RAID Components for RaidArrary Drive Num = " + RaidArrayDriveNumber.ToString());

            //由於原本是php語法，因此以下迴圈為從0開始，至50！
            int iHidePhyDiskNum = 0;
            try
            {
                // Probes CSMI ports 0 to 50 of the array, one smartctl run per port, so at most 51
                // runs; the loop ends early only when a run throws.
                while (bFoundNext)
                {
                    string strResult = string.Empty;
                    bool bExecute = false;

                    try
                    {
                        // Execute smartctl tool to detect the RAID component of the RAID array
                        System.Diagnostics.Process smartctlControllerProcess = new System.Diagnostics.Process();
                        // The tool is expected under the folder from GetInstallPath, i.e. <Program
                        // Files>\<brand>\<model folder>\smartmontools\bin\smartctl.exe.
                        string icsiExePath = GetInstallPath() + "\\smartmontools\\bin\\smartctl.exe";
                        Log.e("Sam Start_FindRaidCompDisk" + icsiExePath);

                        smartctlControllerProcess.StartInfo.FileName = string.Format("{0}", icsiExePath);
                        // For array 2 and port 3 the arguments are "/dev/csmi2,3 -i", smartctl's
                        // identity query for that CSMI port.
                        string parameter = string.Format("/dev/csmi{0},{1} -i", RaidArrayDriveNumber.ToString(), iHidePhyDiskNum.ToString());
                        smartctlControllerProcess.StartInfo.Arguments = parameter;
                        smartctlControllerProcess.StartInfo.UseShellExecute = false;
                        // Output is redirected so it can be read back as text; redirection
                        // requires UseShellExecute to be false.
                        smartctlControllerProcess.StartInfo.RedirectStandardOutput = true;
                        smartctlControllerProcess.StartInfo.CreateNoWindow = true;

                        DetectProcessTimeout detectProcessTimeout = new DetectProcessTimeout();
                        // Armed before Start with kill-on-timeout and its own log suppressed;
                        // killing a hung smartctl closes its output, which lets ReadToEnd below
                        // return.
                        detectProcessTimeout.StartTimeoutTimer(smartctlControllerProcess, true, false);
                        smartctlControllerProcess.Start();
                        // ReadToEnd blocks until smartctl closes standard output, so a stuck run
                        // waits here until the timer kills it.
                        strResult = smartctlControllerProcess.StandardOutput.ReadToEnd();
                        // Stopping before WaitForExit means only the read is timed; WaitForExit
                        // gets its own bound of DefaultCommandTimeout milliseconds.
                        detectProcessTimeout.StopTimer();
                        smartctlControllerProcess.WaitForExit(ConstantSmartmonTool.DefaultCommandTimeout);

                        // Output from a run that hit the timeout is discarded; the port is logged
                        // and skipped.
                        if (false == detectProcessTimeout.m_bProcessTimeout)
                        {
                            string strPortInfo = string.Format("Controller {0}, Port {1}", RaidArrayDriveNumber.ToString(), iHidePhyDiskNum.ToString());
                            // The information banner marks a device that answered; without it
                            // nothing usable is attached on that port.
                            if (strResult.Contains("START OF INFORMATION SECTION"))
                            {
                                // Optical drives also print the banner, so they are excluded
                                // before parsing.
                                if (strResult.Contains("CD/DVD"))
                                {
                                    Log.i("[SmartctlRaidComp] Skip CD/DVD device under " + strPortInfo);
                                }
                                else //filter out device...
                                {
                                    bExecute = true;
                                    Log.d("[SmartctlRaidComp] Get HardDisk device under " + strPortInfo);
                                    Log.d("\n" + strResult);
                                }
                            }
                            else
                            {
                                Log.e("[SmartctlRaidComp] No HardDisk device under " + strPortInfo);
                            }
                        }
                        else
                        {
                            Log.e("[SmartctlRaidComp] Start_FindRaidCompDisk(): process maybe timeout ");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure launching or reading smartctl ends the whole scan:
                        // bFoundNext becomes false and continue jumps to the loop test, skipping
                        // the port increment.
                        Log.e("[SmartctlRaidComp] Start_FindRaidCompDisk(): Error, Exception => " + ex.ToString());
                        bFoundNext = false;
                        continue;
                    }

                    // Only output that passed the banner and CD/DVD checks is parsed; the parser
                    // adds an entry when it confirms a device.
                    if (bExecute)
                    {
                        // Check smartctl result to see if found
                        bFoundNext = FoundRAID0ComptInSmartctlResult(strResult, RaidArrayDriveNumber, iHidePhyDiskNum);
                    }
                    
                    // Moves on to the next port whatever this port returned; after port 50 the
                    // loop ends.
                    iHidePhyDiskNum++;
                    if (iHidePhyDiskNum > 50)
                    {
                        bFoundNext = false;
                    }
                    else
                    {
                        bFoundNext = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached by exceptions outside the per-port try, such as in parsing; components
                // already added stay in the list.
                bResult = false;
                Log.e("[SmartctlRaidComp] Start_FindRaidCompDisk(): Error, Exception => " + ex.ToString());
            }

            Log.d("[SmartctlRaidComp] Start_FindRaidCompDisk(): Finish => Raid Component Count = " + _FindRAIDCompList.Count.ToString());
            return bResult;
        }

        /// <summary>
        /// Builds &lt;Program Files&gt;\&lt;brand&gt;\&lt;model folder&gt;; CheckBrand only returns
        /// names that, lower-cased, match one of the four branches below.
        /// </summary>
        public string GetInstallPath()
        {
            //Check OEM
            string OemName = CheckBrand();
            // CheckBrand returns mixed case, so lowering lets each branch compare against a
            // lower-case literal.
            OemName = OemName.ToLower();
            //Check Model Type Care Center or  Control Center
            string icsiPath = "";
            string CareOrControl = string.Empty;
            // CheckModelType reads the registry, WMI and a file on every call.
            if(CheckModelType() == ModelType.Consumer)
            {
                CareOrControl = "Care Center";
            }
            else
            {
                CareOrControl = "ControlCenter";
            }
            if (OemName == "alririo")
            {
                // Combining the brand with a trailing separator and then the folder name gives
                // e.g. <ProgramFiles(x86)>\<brand>\<folder>.
                icsiPath = System.IO.Path.Combine(ProgramFilesx86(), @"Alririo\");
                icsiPath = System.IO.Path.Combine(icsiPath, CareOrControl);
            }
            else if (OemName == "gateway")
            {
                icsiPath = System.IO.Path.Combine(ProgramFilesx86(), @"Gateway\");
                icsiPath = System.IO.Path.Combine(icsiPath, CareOrControl);
            }
            else if (OemName == "calmelix bell")
            {
                icsiPath = System.IO.Path.Combine(ProgramFilesx86(), @"Calmelix Bell\");
                icsiPath = System.IO.Path.Combine(icsiPath, CareOrControl);
            }
            else if (OemName == "founder")
            {
                icsiPath = System.IO.Path.Combine(ProgramFilesx86(), @"Founder\");
                icsiPath = System.IO.Path.Combine(icsiPath, CareOrControl);
            }

            return icsiPath;
        }
        /// <summary>
        /// Reads a manufacturer name from the registry, then WMI, and maps it to one of four fixed
        /// names by case-insensitive substring match; empty, failed or unrecognized input falls
        /// back to the first name.
        /// </summary>
        public string CheckBrand()
        {
            string brand = string.Empty;
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                // The Wow6432Node (32-bit view) key is read first; the other key below is tried
                // only when this key exists but has no string Brand value.
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\OEM\Metadata");
                if (key != null)
                {
                    object brandValue = key.GetValue("Brand");
                    if (brandValue != null && brandValue is string)
                    {
                        key.Close();
                        brand = (string)brandValue;
                    }
                    else
                    {
                        key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Metadata");
                        if (key != null)
                        {
                            brandValue = key.GetValue("Brand");
                            if (brandValue != null && brandValue is string)
                            {
                                key.Close();
                                brand = (string)brandValue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.w("[CheckBrand] read registry fail.", ex);
            }

            // WMI is consulted only when the registry gave nothing.
            if (string.IsNullOrEmpty(brand))
            {
                try
                {
                    System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("select * from Win32_ComputerSystem");
                    System.Management.ManagementObjectCollection info = searcher.Get();
                    // If several Win32_ComputerSystem instances come back, the last one with a
                    // Manufacturer wins.
                    foreach (System.Management.ManagementObject wmi in info)
                    {
                        try
                        {
                            if (wmi.GetPropertyValue("Manufacturer") != null)
                            {
                                brand = wmi["Manufacturer"].ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed read sets the default brand, but the loop continues, so a
                            // later instance can still overwrite it.
                            brand = "Alririo";
                            Log.e("[Check WMI] Exception on read: " + wmi.GetPropertyValue("Manufacturer"), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    brand = "Alririo";
                    Log.e("[Check WMI] Query WMI Brand information. ", ex);
                }
            }

            if (string.IsNullOrEmpty(brand))
            {
                brand = "Alririo";
            }

            // Substring match, so a manufacturer string such as "<Name> Inc." still maps to the
            // plain name; the first matching branch wins.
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
        //Check Model Type Care Center or  Control Center
        public ModelType CheckModelType()
        {
            //admin can change model value in Reg
            ModelType ModelLogoType = ModelType.Consumer;
            // A non-empty registry Model value wins over WMI: "commercial" in any case gives
            // Commercial, any other text gives Consumer.
            string sModelFromREG = ModelFromReg();
            if (string.IsNullOrEmpty(sModelFromREG) == false)
            {
                if (sModelFromREG.ToLowerInvariant().Equals("commercial"))
                {
                    ModelLogoType = ModelType.Commercial;
                }
                else
                {
                    ModelLogoType = ModelType.Consumer;
                }
            }
            else
            {
                string sModel = string.Empty;
                if (string.IsNullOrEmpty(sModel))
                {
                    try
                    {
                        // Without a registry value, the WMI Model string decides.
                        System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("select * from Win32_ComputerSystem");
                        System.Management.ManagementObjectCollection info = searcher.Get();
                        foreach (System.Management.ManagementObject wmi in info)
                        {
                            try
                            {
                                if (wmi.GetPropertyValue("Model") != null)
                                {
                                    sModel = wmi["Model"].ToString();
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
                // The lower-cased, trimmed model only needs to contain one of the four markers
                // anywhere to count as Commercial.
                if(sModel.Contains("tm") || sModel.Contains("travelmate")|| sModel.Contains("veriton")|| sModel.Contains("extensa"))
                {
                    ModelLogoType = ModelType.Commercial;
                }
                else
                {
                    ModelLogoType = ModelType.Consumer;
                }
            }

            // If the env.dat file exists under this CommonApplicationData path, the decision above
            // is inverted regardless of the file's contents.
            string filePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\alririo\CareCenter" + @"\env.dat";
            if (File.Exists(filePath))
            {
                if (ModelLogoType == ModelType.Commercial)
                {
                    ModelLogoType = ModelType.Consumer;
                }
                else
                {
                    ModelLogoType = ModelType.Commercial;
                }
            }

            return ModelLogoType;
        }

        /// <summary>
        /// A 64-bit process (8-byte IntPtr) or a 32-bit process on 64-bit Windows
        /// (PROCESSOR_ARCHITEW6432 set) gets ProgramFiles(x86); otherwise ProgramFiles is used.
        /// </summary>
        private static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// A missing key gives empty, a missing value gives null, and a non-string value throws on
        /// the cast, is swallowed, and gives empty; callers test with IsNullOrEmpty.
        /// </summary>
        private string ModelFromReg()
        {
            string keyPath = @"SOFTWARE\OEM\CareCenter";
            string result = string.Empty;

            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath, false))
                {
                    if (key != null)
                    {
                        result = ((string)key.GetValue("Model"));
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Find RAID 0 component via Nvme
        /// </summary>
        /// <param name="RaidArrayDriveNumber"></param>
        /// <returns></returns>
        public bool FindRaid0NvmeComp(int RaidArrayDriveNumber)
        {
            // The native count bounds the loop; zero or a negative count means no iterations and a
            // true result.
            int iIntelRstNvmeNums = SmartctlRaidComp.FindRSTNvmeNums();
            Log.e("[RAID_DiskIdentity] FindRaid0NvmeComp(): Total Intel Rst NVME:" + iIntelRstNvmeNums);

            for (int i = 0; i < iIntelRstNvmeNums; i++)
            {
                var nvme = new NVME();
                NVME.NVME_IDENTIFY_CONTROLLER_DATA NVME_Identify;
                NVME_Identify = new NVME.NVME_IDENTIFY_CONTROLLER_DATA();
                int iOSError = 0;

                // Each index gets its own entry tied to the array number, added only after a
                // successful identity query.
                RAIDComponentInfo RAID0Comp = new RAIDComponentInfo(RaidArrayDriveNumber);
                bool result = nvme.QueryIntelRstNvmeIdentity(i, ref NVME_Identify, ref iOSError);

                if (result)
                {
                    string mn = nvme.GetString(NVME_Identify.MN);
                    string sn = nvme.GetString(NVME_Identify.SN);
                    string fr = nvme.GetString(NVME_Identify.FR);

                    // Here iRAIDComp_Number holds the NVMe index, while the smartctl route stores
                    // a CSMI port number.
                    RAID0Comp.iRAIDComp_Number = i;
                    RAID0Comp.sDeviceModel = mn;
                    RAID0Comp.sSerialNumber = sn;
                    RAID0Comp.sFirmwareVersion = fr;
                    // For array 2 this gives \\.\SCSI2.
                    RAID0Comp.sDiskDeviceID = @"\\.\SCSI" + RaidArrayDriveNumber;
                    RAID0Comp.bNvmeSupport = true;

                    _FindRAIDCompList.Add(RAID0Comp);
                }
                else
                {
                    Log.e("[RAID_DiskIdentity] FindRaid0NvmeComp(): Error => Failed to get the NVME identity. Error = " + iOSError);
                    // The first failed query returns false at once; entries already added for
                    // lower indexes stay in the list.
                    return false;
                }


            }

            return true;
        }

        /// <summary>
        /// Fills one RAIDComponentInfo from "Key: Value" lines and adds it with iRAIDComp_Number
        /// set to the port only if a banner line was seen and the scan was not stopped by an
        /// open-device failure for this exact port.
        /// </summary>
        private bool FoundRAID0ComptInSmartctlResult(string strResult, int iRaidArrayNum, int iHidePhyDiskNum)
        {
            bool bHaveRAIDComp = false;

            RAIDComponentInfo RAID0Comp = new RAIDComponentInfo(iRaidArrayNum);
            // Lines are expected to end with Environment.NewLine.
            string[] result = strResult.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            bool bConnectToDriveFailed = false;
            bool bEncerror = false;

            foreach (var line in result)
            {
                // Reset on every line so only the open-device failure line itself can end the
                // scan.
                bEncerror = false;
                if (line.Contains(':'))
                {
                    // Splitting at the first colon keeps later colons in the value, e.g. "Serial
                    // Number:  AB:12" gives key "Serial Number" and value "AB:12".
                    var infoKeyValue = line.Split(new Char[] { ':' }, 2);
                    if (infoKeyValue.Count() == 2)
                    {
                        var Key = infoKeyValue[0].Trim();
                        var Value = infoKeyValue[1].Trim();

                        switch (Key)
                        {
                            case "Device Model":
                                RAID0Comp.sDeviceModel = Value;
                                break;
                            case "Serial Number":
                                RAID0Comp.sSerialNumber = Value;
                                break;
                            case "Firmware Version":
                                RAID0Comp.sFirmwareVersion = Value;
                                break;
                            // Only the exact text "Solid State Device" marks an SSD; any other
                            // value, such as a speed in rpm, sets bSupportRotation.
                            case "Rotation Rate":
                                if (string.Compare(Value, "Solid State Device") == 0)
                                {
                                    RAID0Comp.bSupportRotation = false;
                                }
                                else
                                {
                                    RAID0Comp.bSupportRotation = true;
                                }
                                break;
                            // Exact "Enabled" or "Disabled" sets the boolean; any other value
                            // leaves it unset and sets mSMART_FeatureSet_State by substring,
                            // tested in the order Available, Unavailable, Ambiguous, then Unknown.
                            case "SMART support is":
                                if (string.Compare(Value, "Enabled") == 0)
                                {
                                    RAID0Comp.bSMART_FeatureSet_Enabled = true;
                                }
                                else if (string.Compare(Value, "Disabled") == 0)
                                {
                                    RAID0Comp.bSMART_FeatureSet_Enabled = false;
                                }
                                else
                                {
                                    if (Value.Contains("Available"))
                                    {
                                        RAID0Comp.mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.Available;
                                    }
                                    else if (Value.Contains("Unavailable"))
                                    {
                                        RAID0Comp.mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.Unavailable;
                                    }
                                    else if (Value.Contains("Ambiguous"))
                                    {
                                        RAID0Comp.mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.Ambiguous;
                                    }
                                    else
                                    {
                                        RAID0Comp.mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.Unknown;
                                    }
                                }
                                break;
                            // For array 2 and port 3 the matched text is "/dev/csmi2,3 failed"; a
                            // match clears the banner flag and breaks out, so no entry is added.
                            case "Smartctl open device":
                                string strErrorCode = "/dev/csmi" + iRaidArrayNum + "," + iHidePhyDiskNum.ToString() + " failed";
                                if (Value.Contains(strErrorCode))
                                {
                                    bConnectToDriveFailed = false;
                                    bEncerror = true;
                                }
                                break;
                            default:
                                // nothing to do
                                break;
                        }
                    }
                }
                else
                {
                    // The banner line has no colon, so it is handled here; once a colon-free line
                    // contains it, the flag stays true.
                    if (bConnectToDriveFailed == false)
                    {
                        bConnectToDriveFailed = line.Contains("START OF INFORMATION SECTION");
                    }
                }

                if (bEncerror)
                    break;
            }

            if (bConnectToDriveFailed)
            {
                RAID0Comp.iRAIDComp_Number = iHidePhyDiskNum;
                _FindRAIDCompList.Add(RAID0Comp);
                bHaveRAIDComp = true;
            }
            else
            {
                bHaveRAIDComp = false;
            }

            return bHaveRAIDComp;
        }
    }
}
