using System;
using System.Collections.Generic;
using System.Linq;
using ADCommonType;
using DiagnosticPlugin;
using LogDebug;

namespace HardDisk
{
    /// <summary>
    /// The wearlevel test via sandisk X110/X100
    /// </summary>
    public class SandiskXTest : WearLevelTest
    {
        /// <summary>
        /// receive the result of wear level test. 
        /// An WearLevelTestResultEventHandler delegate, we need to pass to the component doing real work. 
        /// </summary>
        public WearLevelTestResultEventHandler m_WearLevelTestResultEventHandler;
        /// <summary>
        /// Set by Test and read later in GetWearLevelTestResult, so Test must run before the SMART
        /// callback fires on this instance.
        /// </summary>
        private DiskDriveDetail m_detail;
        /// <summary>
        /// Field initializer; Test always overwrites it with the caller's threshold before any
        /// comparison is made.
        /// </summary>
        private uint m_WearLevelThresh = 5; //the wearlevel percentage threshold

        /// <summary>
        /// to init to do wearlevel testing
        /// </summary>
        /// <param name="_detail">the disk drive detail information, this is supposed to SSD drive.</param>
        /// <param name="_WearLevelThresh">the percentage of wearlevel threhold</param>
        public void Test(DiskDriveDetail _detail, uint _WearLevelThresh)
        {
            // Any exception thrown while starting the SMART read is turned into a None result
            // event, so the caller still gets one notification.
            try
            {
                Log.i("[SandiskXTest]Test(): to read SMART Information.");

                //1. assigned all the fields to be used.
                m_detail = _detail;
                m_WearLevelThresh = _WearLevelThresh;

                //2. Get SMART Information
                SMARTInfoTest smartDetail = new SMARTInfoTest();
                // The result arrives through this handler, not from GetSMARTInfo, so Test returns
                // before a verdict is known.
                smartDetail.m_SMARTInfoEventHandler += new SMARTInfoEventHandler(GetWearLevelTestResult);

                // GetSMARTInfo takes a list; a list of one asks for this drive only.
                List<DiskDriveDetail> diskList = new List<DiskDriveDetail>();
                diskList.Add(m_detail);

                smartDetail.GetSMARTInfo(diskList);
                Log.i("[SandiskXTest]Test(): finished send the request of reading SMART Information, wait for the result.");
            }
            catch (System.Exception ex)
            {
                Log.i("[SandiskXTest]Test(): Exception => " + ex.ToString());

                //Send result
                WearLevel.WEARLEVELRESULT result = WearLevel.WEARLEVELRESULT.None;
                string log = "Exception happened!";

                Log.i("[SandiskXTest]Test(): The result is " + result.ToString());
                Log.i("[SandiskXTest]Test(): The log is " + log);

                // With no handler attached, the result is only logged and the caller is never
                // told.
                if (m_WearLevelTestResultEventHandler != null)
                {
                    Log.i("[SandiskXTest]Test(): Send result event " + log);

                    WearLevelTestResultEvent eWearLevel = new WearLevelTestResultEvent(result, log);
                    m_WearLevelTestResultEventHandler(this, eWearLevel);
                }
            }

            Log.i("[SandiskXTest]Test(): The end. ");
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

                // Reads the SMART table from the stored drive detail, not from the event argument,
                // so the read must fill in m_detail itself.
                SMARTInfo smartInfo = m_detail.smartInfo;
                // Attribute 232 is the one this test reads; a missing or empty entry leaves the
                // result at None with an empty log.
                Data temp = smartInfo.Attributes[232];

                if (temp != null && temp.HasData)
                {
                    Log.i("[SandiskXTest]GetWearLevelTestResult(): found smart attribute for wear level test on Sandisk X110/X100: (Attribute name, current, worst, raw, threshold, status) "
                                         + temp.m_Attribute + " : "
                                         + temp.m_Current + ", "
                                         + temp.m_Worst + ", "
                                         + temp.m_RawData + ", "
                                         + temp.m_Threshold + ", "
                                         + temp.m_IsOK);

                    double indicator = 0;
                    // Uses the current value here, as the U-series test does for the same
                    // attribute.
                    indicator = temp.m_Current;

                    Log.i("[SandiskXTest]GetWearLevelTestResult(): the indicator (apply current value ): " + indicator);

                    // Higher means healthier here: with threshold 5, a current value of 5 passes and 4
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
                    Log.i("[SandiskXTest]GetWearLevelTestResult(): does not found smart attribute for SMART wear level test. ");
                }

                Log.i("[SandiskXTest]GetWearLevelTestResult(): The result is " + result.ToString());
                Log.i("[SandiskXTest]GetWearLevelTestResult(): The log is " + log);

                // Sent once on the normal path; the catch below sends its own event, so a handler
                // exception raised here can lead to a second event.
                if (m_WearLevelTestResultEventHandler != null)
                {
                    Log.i("[SandiskXTest]GetWearLevelTestResult(): Send result event " + log);

                    WearLevelTestResultEvent eWearLevel = new WearLevelTestResultEvent(result, log);
                    m_WearLevelTestResultEventHandler(this, eWearLevel);
                }
            }
            catch (System.Exception ex)
            {
                Log.i("[SandiskXTest]GetWearLevelTestResult(): Exception => " + ex.ToString());
                // The result stays at whatever was set before the exception, often None, and only
                // the log carries the exception text.
                log = "[SandiskXTest]GetWearLevelTestResult(): Exception happened! => " + ex.ToString();

                Log.i("[SandiskXTest]GetWearLevelTestResult(): The result is " + result.ToString());
                Log.i("[SandiskXTest]GetWearLevelTestResult(): The log is " + log);

                if (m_WearLevelTestResultEventHandler != null)
                {
                    Log.i("[SandiskXTest]GetWearLevelTestResult(): Send result event " + log);

                    WearLevelTestResultEvent eWearLevel = new WearLevelTestResultEvent(result, log);
                    m_WearLevelTestResultEventHandler(this, eWearLevel);
                }
            }

            Log.i("[SandiskXTest]Test(): The end. ");
        }
    }

    /// <summary>
    /// Get the default threshold of wear level via sandisk X110/X100. Now it's choose 5 as default
    /// </summary>
    public class SandiskXGetThreshold : GetDefaultThreshold
    {
        /// <summary>
        /// default threhold value of x110/x100 is 5
        /// </summary>
        public static uint m_DefaultWearLevelThresh = 5;

        /// <summary>
        ///         /// Function to get the default wear level test threshold,
        /// </summary>
        /// <returns>the percentage of wearlevel test threshold</returns>
        public uint GetDefaultThreshold()
        {
            Log.i("[SandiskXGetThreshold]GetDefaultThreshold(): the default threshold is " + m_DefaultWearLevelThresh);
            // Returns the static field, so a change to it affects every instance and later calls.
            return m_DefaultWearLevelThresh;
        }
    }

    /// <summary>
    /// Should we enable the custimized setting for a specified drive for the first time of this script
    /// If so, the userinterface will show the threshold setting item, otherwise the threshold settings will be hide
    /// </summary>
    public class SandiskXEnableCustimizedThreshold : EnableCustimizedThreshold
    {
        /// <summary>
        /// Always true, so the threshold setting item is always shown for this drive family.
        /// </summary>
        public bool isEnableCustimizedThreshold()
        {
            //always return true here
            Log.i("[SandiskXEnableCustimizedThreshold]isEnableCustimizedThreshold(): Should we enable the custimized setting? " + true);
            return true;
        }
    }
}
