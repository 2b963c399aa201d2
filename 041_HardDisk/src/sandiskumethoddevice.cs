using System;
using System.Collections.Generic;
using System.Linq;
using ADCommonType;
using DiagnosticPlugin;
using LogDebug;

namespace HardDisk
{
    /// <summary>
    /// The wearlevel Check support via sandisk U110/U100
    /// </summary>
    public class SandiskUCheckSupport : WearLevelSupport
    {
        /// <summary>
        /// Check if the device supports wear level testing
        /// </summary>
        /// <param name="_detail">the disk drive detail information, this is supposed to SSD drive.</param>
        /// <returns>true, support this tetsing, else return false</returns>
        public bool CheckSupport(DiskDriveDetail _detail)
        {
            Log.i("[SandiskUCheckSupport]CheckSupport(): now check if the device support wear level testing");

            try
            {
                Log.i("[SandiskUCheckSupport]CheckSupport(): drive model name: " + _detail.m_ModelName + "drive type" + _detail.driveType.ToString() + ", bus type: " + _detail.driveBusType.ToString());

                // Only these drive types go on to the SMART check; NVMe types are handled by the
                // NVMe classes.
                if (_detail.driveType != HDDDriveType.SSD && //detect the SSD
                    _detail.driveType != HDDDriveType.SSDSCSI && //detect the SSD behind SCSI
                    _detail.driveType != HDDDriveType.RAID0Component_SSD && //detect the SSD behind SATA/EtSATA RAID0 array
                    _detail.driveType != HDDDriveType.RAID0Component_HDD && //detect the SSD behind SATA RAID1 array
                    _detail.driveType != HDDDriveType.NVME_SSD // PCIE SSD
                   ) //the SSD type is not SSD/SSDSCSI/RAID0Component, so return false
                {
                    Log.i("[SandiskUCheckSupport]CheckSupport(): the SSD type is not SSD/SSDSCSI/RAID0Component, so NotSupport." + _detail.driveType.ToString());
                    return false;
                }

                Log.i("[SandiskUCheckSupport]CheckSupport(): Now check if the smart information contains E8 attribute.");

                //Check the smart information 
                SMARTInfo smartInfo = _detail.smartInfo;
                // Attribute 232 must be present and hold data for the drive to count as supported;
                // Test relies on the same attribute.
                Data temp = smartInfo.Attributes[232]; 

                // if we found smart attribute 232 for wear level test of Sandisk U110, U100, P4
                if (temp != null && temp.HasData)
                {
                    Log.i("[SandiskUCheckSupport]CheckSupport(): found smart attribute for wear level test on Sandisk U110/U100/P4: "
                                         + temp.m_Attribute + " : "
                                         + temp.m_Current + ", "
                                         + temp.m_Worst + ", "
                                         + temp.m_IsOK);
                    return true;
                }
                else
                {
                    Log.i("[SandiskUCheckSupport]CheckSupport(): does not found smart attribute for SMART wear level test. ");
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Log.i("[SandiskUCheckSupport]CheckSupport():  Exception => " + ex.ToString());
                // Any exception, such as a null detail or SMART table, is reported as not
                // supported rather than raised.
                return false;
            }
        }
    }

    /// <summary>
    /// The do wearlevel test via sandisk U110/U100
    /// </summary>
    public class SandiskUTest : WearLevelTest
    {
        /// <summary>
        /// receive the result of wear level test. 
        /// An WearLevelTestResultEventHandler delegate, we need to pass to the component doing real work. 
        /// </summary>
        public WearLevelTestResultEventHandler m_WearLevelTestResultEventHandler;
        /// <summary>
        /// Set in Test and read later in the SMART callback, so Test must run first on this
        /// instance.
        /// </summary>
        private DiskDriveDetail m_detail;
        /// <summary>
        /// Field initializer; Test always replaces it with the caller's threshold.
        /// </summary>
        private uint m_WearLevelThresh = 5; //the wearlevel percentage threshold.

        /// <summary>
        /// to init to do wearlevel testing
        /// </summary>
        /// <param name="_detail">the disk drive detail information, this is supposed to SSD drive.</param>
        /// <param name="_WearLevelThresh">the percentage of wearlevel threhold</param>
        public void Test(DiskDriveDetail _detail, uint _WearLevelThresh)
        {
            // An exception while starting the SMART read produces a None result event, so the
            // caller is still notified.
            try
            {
                Log.i("[SandiskUTest]Test(): to read SMART Information.");

                //1. assigned all the fields to be used.
                m_detail = _detail;
                m_WearLevelThresh = _WearLevelThresh;

                //2. Get SMART Information
                SMARTInfoTest smartDetail = new SMARTInfoTest();
                // The verdict is delivered through this callback, after Test has returned.
                smartDetail.m_SMARTInfoEventHandler += new SMARTInfoEventHandler(GetWearLevelTestResult);

                // GetSMARTInfo takes a list; only this one drive is queried.
                List<DiskDriveDetail> diskList = new List<DiskDriveDetail>();
                diskList.Add(m_detail);

                smartDetail.GetSMARTInfo(diskList);
                Log.i("[SandiskUTest]Test(): finished send the request of reading SMART Information, wait for the result.");
            }
            catch (System.Exception ex)
            {
                Log.i("[SandiskUTest]Test(): Exception => " + ex.ToString());

                //Send result
                WearLevel.WEARLEVELRESULT result = WearLevel.WEARLEVELRESULT.None;
                string log = "Exception happened!";

                Log.i("[SandiskUTest]Test(): The result is " + result.ToString());
                Log.i("[SandiskUTest]Test(): The log is " + log);

                // With no handler attached, the failure is only logged.
                if (m_WearLevelTestResultEventHandler != null)
                {
                    Log.i("[SandiskUTest]Test(): Send result event " + log);

                    WearLevelTestResultEvent eWearLevel = new WearLevelTestResultEvent(result, log);
                    m_WearLevelTestResultEventHandler(this, eWearLevel);
                }
            }

            Log.i("[SandiskUTest]Test(): The end. ");
        }

        /// <summary>
        /// session the SMART information get from SMARTInfoTest. The test result is will get here.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void GetWearLevelTestResult(Object source, SMARTInfoEvent e)
        {
            WearLevel.WEARLEVELRESULT result = WearLevel.WEARLEVELRESULT.None;
            String log = String.Empty;

            try
            {
                Log.i("[SandiskXTest]GetWearLevelTestResult(): Now we get the smart informaiton table.");

                // Reads the stored detail rather than the event argument, so the SMART read must
                // update m_detail.
                SMARTInfo smartInfo = m_detail.smartInfo;
                // Without a usable attribute 232 the result stays None and the log stays empty.
                Data temp = smartInfo.Attributes[232];
                if (temp != null && temp.HasData)
                {
                    Log.i("[SandiskUTest] Test(): found smart attribute for wear level test on Sandisk U110/U100/P4: (Attribute name, current, worst, raw, threshold, status) "
                                         + temp.m_Attribute + " : "
                                         + temp.m_Current + ", "
                                         + temp.m_Worst + ", "
                                         + temp.m_RawData + ", "
                                         + temp.m_Threshold + ", "
                                         + temp.m_IsOK);

                    long indicator = 0;
                    // Uses the normalized current value, as the X-series test does.
                    indicator = (long)(temp.m_Current);
                    Log.i("[SandiskUTest] Test(): the indicator (apply current value ): " + indicator);

                    // Higher is healthier: with threshold 5, a current value of 5 passes and 4
                    // gives Warning.
                    if (indicator >= m_WearLevelThresh) //if current > threshold, then test result is OK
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
                    //not found the smart attribute for test.
                    Log.i("[SandiskUTest]Test(): does not found smart attribute for SMART wear level test. ");
                }

                Log.i("[SandiskUTest]Test(): The result is " + result.ToString());
                Log.i("[SandiskUTest]Test(): The log is " + log);

                // The catch below also sends an event, so an exception from the handler here can
                // cause a second notification.
                if (m_WearLevelTestResultEventHandler != null)
                {
                    Log.i("[SandiskUTest]GetWearLevelTestResult(): Send result event " + log);

                    WearLevelTestResultEvent eWearLevel = new WearLevelTestResultEvent(result, log);
                    m_WearLevelTestResultEventHandler(this, eWearLevel);
                }
            }
            catch (System.Exception ex)
            {
                Log.i("[SandiskUTest]Test(): Exception => " + ex.ToString());
                // The result keeps its earlier value, often None; only the log carries the
                // exception.
                log = "[SandiskUTest]Test(): Exception happened! => " + ex.ToString();

                Log.i("[SandiskUTest]Test(): The result is " + result.ToString());
                Log.i("[SandiskUTest]Test(): The log is " + log);

                if (m_WearLevelTestResultEventHandler != null)
                {
                    Log.i("[SandiskUTest]GetWearLevelTestResult(): Send result event " + log);

                    WearLevelTestResultEvent eWearLevel = new WearLevelTestResultEvent(result, log);
                    m_WearLevelTestResultEventHandler(this, eWearLevel);
                }
            }

            Log.i("[SandiskXTest]Test(): The end. ");
        }
    }

    /// <summary>
    /// Get the default threshold of wear level via sandisk U110/U100. Now it's choose 5 as default
    /// </summary>
    public class SandiskUGetThreshold : GetDefaultThreshold
    {
        /// <summary>
        /// default threhold value of u110/u100 is 5
        /// </summary>
        public static uint m_DefaultWearLevelThresh = 5;

        /// <summary>
        ///         /// Function to get the default wear level test threshold,
        /// </summary>
        /// <returns>the percentage of wearlevel test threshold</returns>
        public uint GetDefaultThreshold()
        {
            Log.i("[SandiskUGetThreshold]GetDefaultThreshold(): the default threshold is " + m_DefaultWearLevelThresh);
            // Static field, so a change is seen by every caller.
            return m_DefaultWearLevelThresh;
        }
    }

    /// <summary>
    /// Should we enable the custimized setting for a specified drive for the first time of this script
    /// If so, the userinterface will show the threshold setting item, otherwise the threshold settings will be hide
    /// </summary>
    public class SandiskUEnableCustimizedThreshold : EnableCustimizedThreshold
    {
        /// <summary>
        /// Always true, so the threshold item is always shown for this family.
        /// </summary>
        public bool isEnableCustimizedThreshold()
        {
            //always return true here
            Log.i("[SandiskUEnableCustimizedThreshold]isEnableCustimizedThreshold(): Should we enable the custimized setting? " + true);
            return true;
        }
    }
}
