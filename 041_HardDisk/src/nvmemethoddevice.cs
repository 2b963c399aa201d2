using System;
using DiagnosticPlugin;
using LogDebug;
using ADCommonType;


namespace HardDisk
{
    /// <summary>
    /// Check support for Wear Level Test via NVME method.
    /// </summary>
    public class NVMEWearLevelCheckSupport : WearLevelSupport
    {
        /// <summary>
        /// Check if the device supports wear level testing
        /// </summary>
        /// <param name="_detail">the disk drive detail information, this is supposed to SSD drive.</param>
        /// <returns>true, support this tetsing, else return false</returns>
        public bool CheckSupport(DiskDriveDetail _detail)
        {
            Log.i("[NVMEWearLevelCheckSupport]CheckSupport(): now check if the device support wear level testing");

            try
            {
                Log.i("[NVMEWearLevelCheckSupport]CheckSupport(): drive model name: " + _detail.m_ModelName + "drive type" + _detail.driveType.ToString() + ", bus type: " + _detail.driveBusType.ToString());
                Log.i("[NVMEWearLevelCheckSupport]CheckSupport(): Now check if the drive support SMART HEALTH log page.");
                //Check if the device supports SMART Health Info Log page.

                NVME osNVME = new NVME();
                NVME.NVME_HEALTH_INFO_LOG pHealthInfo = new NVME.NVME_HEALTH_INFO_LOG();
                int pssError = 0;
                bool bFlag = false;

                // Drives under Intel RST or in NVMe RAID component roles are read through the RST
                // path; all other drives use the direct health log query.
                if (_detail.driveType == HDDDriveType.NVME_HDD || _detail.driveType == HDDDriveType.RAID0Component_NVME_SSD || _detail.driveType == HDDDriveType.RAID0Component_OPTANE_NVME_SSD)
                {
                    bFlag = osNVME.QueryIntelRstNvmeSMART(_detail.m_iDiskDriveNumber, ref pHealthInfo, ref pssError);
                }
                else
                {
                    bFlag = osNVME.QueryHealthInfo(_detail.m_iDiskDriveNumber, ref pHealthInfo, ref pssError);
                }

                Log.i("[NVMEWearLevelCheckSupport]CheckSupport(): NVME check SMART Health info support finished.");
                if (bFlag == true)
                {
                    Log.i("[NVMEWearLevelCheckSupport]CheckSupport(): the drive support the SMART Health info log page");
                }
                else
                {
                    Log.e("[NVMEWearLevelCheckSupport]CheckSupport(): the drive does not support the SMART Health info log page => Error = " + pssError);
                }
                // The result of the read is the whole answer; the log content is not checked.
                return bFlag;
            }
            catch (System.Exception ex)
            {
                Log.i("[NVMEWearLevelCheckSupport]CheckSupportWearLevel():  Exception => " + ex.ToString());
                // An exception, for example from a null detail, counts as not supported.
                return false;
            }
        }

    }//end NVMEWearLevelCheckSupport

    /// <summary>
    /// Do Wear Level Test via NVME method
    /// </summary>
    public class NVMEWearLevelTest : WearLevelTest
    {
        /// <summary>
        /// receive the result of wear level test. 
        /// An WearLevelTestResultEventHandler delegate, we need to pass to the component doing real work. 
        /// </summary>
        public WearLevelTestResultEventHandler m_WearLevelTestResultEventHandler;

        /// <summary>
        /// to init to do wearlevel testing
        /// </summary>
        /// <param name="_detail">the disk drive detail information, this is supposed to SSD drive.</param>
        /// <param name="_WearLevelThresh">the percentage of wearlevel threhold</param>
        public void Test(DiskDriveDetail _detail, uint _WearLevelThresh)
        {
            WearLevel.WEARLEVELRESULT result = WearLevel.WEARLEVELRESULT.None;
            String log = String.Empty;

            Log.i("[NVMEWearLevelTest]Test(): now do wear level testing on the SSD");

            try
            {
                Log.i("[NVMEWearLevelTest]Test(): drive model name: " + _detail.m_ModelName + "drive type" + _detail.driveType.ToString() + ", bus type: " + _detail.driveBusType.ToString());

                // A non-NVMe type sets NotSupported, but the code still runs the query below, and
                // a successful read overwrites that result.
                if (_detail.driveType != HDDDriveType.NVME_SSD &&
                    _detail.driveType != HDDDriveType.RAID0Component_NVME_HDD &&
                    _detail.driveType != HDDDriveType.NVME_HDD &&
                    _detail.driveType != HDDDriveType.RAID0Component_NVME_SSD &&
                    _detail.driveType != HDDDriveType.RAID0Component_OPTANE_NVME_SSD) //the SSD type is not NVME, so return false
                {
                    Log.i("[NVMEWearLevelTest]Test(): the drive type is not NVME, so NotSupport.");
                    result = WearLevel.WEARLEVELRESULT.NotSupported;
                    log = "This drive type is not NVME , so NVME method cannot support";
                }
				
                NVME osNVME = new NVME();
                NVME.NVME_HEALTH_INFO_LOG pHealthInfo = new NVME.NVME_HEALTH_INFO_LOG();
                int pssError = 0;
                bool bFlag = false;
				
                // Same routing as CheckSupport: RST and RAID component drives use the RST query.
                if (_detail.driveType == HDDDriveType.NVME_HDD || _detail.driveType == HDDDriveType.RAID0Component_NVME_SSD || _detail.driveType == HDDDriveType.RAID0Component_OPTANE_NVME_SSD)
                {
                    bFlag = osNVME.QueryIntelRstNvmeSMART(_detail.m_iDiskDriveNumber, ref pHealthInfo, ref pssError);
                }
                else
                {
                    bFlag = osNVME.QueryHealthInfo(_detail.m_iDiskDriveNumber, ref pHealthInfo, ref pssError);

                }

                if (bFlag == true)
                {
                    Log.i("[NVMEWearLevelTest]Test(): command successfully finished.");
                    Log.i("[NVMEWearLevelTest]Test(): Wear level test has get the edurance indicator: " + pHealthInfo.PercentageUsed);
                    Log.i("[NVMEWearLevelTest]Test(): now check the threshold: " + _WearLevelThresh);

                    // PercentageUsed grows with wear, so lower is healthier: with threshold 100, a
                    // value of 99 passes and 100 gives Warning.
                    if (pHealthInfo.PercentageUsed < _WearLevelThresh)
                    {
                        result = WearLevel.WEARLEVELRESULT.Pass;
                        log = "Test finsihed. The result is PASS.";
                    }
                    else
                    {
                        result = WearLevel.WEARLEVELRESULT.Warning;
                        log = "Test finsihed. The result is Warning.";
                    }
                }
                else
                {
                    // A failed query sends the event with result None and an empty log; the error
                    // code only goes to the log file.
                    Log.e("[NVMEWearLevelTest]Test(): error occur =>  " + pssError);
                }

                //Send result
                Log.i("[NVMEWearLevelTest]Test(): The result is " + result.ToString());
                Log.i("[NVMEWearLevelTest]Test(): The log is " + log);

                //because WearLevel test is asychrounize, so here we must notify the caller when test the end.
                if (m_WearLevelTestResultEventHandler != null)
                {
                    Log.i("[NVMEWearLevelTest]Test(): Send result event " + log);

                    WearLevelTestResultEvent eWearLevel = new WearLevelTestResultEvent(result, log);
                    m_WearLevelTestResultEventHandler(this, eWearLevel);
                }
            }
            catch (System.Exception ex)
            {
                // Unlike the SanDisk tests, an exception here reports Failed.
                result = WearLevel.WEARLEVELRESULT.Failed;
                Log.i("NVMEWearLevelTest():  Exception => " + ex.ToString());
                log = "[NVMEWearLevelTest]Test(): Exception happened! => " + ex.ToString();

                //Send result
                Log.i("[NVMEWearLevelTest]Test(): The result is " + result.ToString());
                Log.i("[NVMEWearLevelTest]Test(): The log is " + log);

                //because WearLevel test is asychrounize, so here we must notify the caller when test the end.
                if (m_WearLevelTestResultEventHandler != null)
                {
                    Log.i("[NVMEWearLevelTest]Test(): Send result event " + log);

                    WearLevelTestResultEvent eWearLevel = new WearLevelTestResultEvent(result, log);
                    m_WearLevelTestResultEventHandler(this, eWearLevel);
                }
            }

            Log.i("[NVMEWearLevelTest]Test(): the end.");
        }
    }//end NVMEWearLevelTest

    /// <summary>
    /// Get the default threshold of wear level
    /// </summary>
    public class NVMEWearLevelGetThreshold : GetDefaultThreshold
    {
        /// <summary>
        /// With this default only drives reporting 100 or more percent used give Warning.
        /// </summary>
        public static uint m_DefaultWearLevelThresh = 100; //default 100%

        /// <summary>
        ///         /// Function to get the default wear level test threshold,
        /// </summary>
        /// <returns>the percentage of wearlevel test threshold</returns>
        public uint GetDefaultThreshold()
        {
            Log.i("[NVMEWearLevelGetThreshold]GetDefaultThreshold(): the default threshold is " + m_DefaultWearLevelThresh);
            return m_DefaultWearLevelThresh;
        }
    }

    /// <summary>
    /// Should we enable the custimized setting for a specified drive for the first time of this script
    /// If so, the userinterface will show the threshold setting item, otherwise the threshold settings will be hide
    /// </summary>
    public class NVMEWearLevelEnableCustimizedThreshold : EnableCustimizedThreshold
    {
        /// <summary>
        /// Always true, so the threshold item is always shown.
        /// </summary>
        public bool isEnableCustimizedThreshold()
        {    
            //always return true here
            Log.i("[NVMEWearLevelEnableCustimizedThreshold]isEnableCustimizedThreshold(): Should we enable the custimized setting? " + true);
            return true;
        }
    }
}
