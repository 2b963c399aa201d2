using System;
using ADCommonType;
using LogDebug;
using System.Runtime.InteropServices;

namespace HardDisk
{
    /// <summary>
    /// Check support for Wear Level Test via default method. The beginning logic is for non-intel
    /// </summary>
    public class DefaultCheckSupport : WearLevelSupport
    {
        // Function for Native method.
        [DllImport("NativeUtilities.dll", EntryPoint = "ReadEduranceIndicator")]
        private static extern ReadLogResult ReadEduranceIndicator(int index);

        /// <summary>
        /// Check if the device supports wear level testing
        /// </summary>
        /// <param name="_detail">the disk drive detail information, this is supposed to SSD drive.</param>
        /// <returns>true, support this tetsing, else return false</returns>
        public bool CheckSupport(DiskDriveDetail _detail)
        {
            Log.i("[DefaultCheckSupport]CheckSupport(): now check if the device support wear level testing");

            try
            {
                Log.i("[DefaultCheckSupport]CheckSupport(): drive model name: " + _detail.m_ModelName + "drive type" + _detail.driveType.ToString() + ", bus type: " + _detail.driveBusType.ToString());

                // Only plain SSD types are accepted; other SSD kinds use their own factories.
                if(_detail.driveType != HDDDriveType.SSD) //the SSD type is not SSD, so return false. Except SSD, other kind of SSD has their own wear level method. Currently V1.0.2766.0, the SSD drive, will contain HDDDriveType.RAID0Component_SSD etc...
                {
                    Log.i("[DefaultCheckSupport]CheckSupport(): the SSD type is not SSD, so NotSupport.");
                    return false;
                }

                //2014.9.11, check the attribute IsIntel; if isIntel is true and drive type is SSD, we do not support this test, because 
                //SMART Wear Level Test is enough.
                if (_detail.m_IsIntel)
                {
                    Log.i("[DefaultCheckSupport]CheckSupport(): for Intel SSD, SMART Wear Level Test is enough, so NotSupport.");
                    return false;
                }

                Log.i("[DefaultCheckSupport]CheckSupport(): Now check if the SSD support SSD log page (ATA READ Log EXT command.");
                //Check if the device supports the SSD log page (ATA READ Log EXT command) 
                //1. command successfully completed, 2. finished the command, 3. support SSD log page
                ReadLogResult reTemp = ReadEduranceIndicator(Convert.ToInt32(_detail.m_iDiskDriveNumber));
                // A command that is not successful means not supported, whatever the other fields
                // hold.
                if (reTemp.CommandSuccessful == 1)
                {
                    Log.i("[DefaultCheckSupport]CheckSupport(): ATA command successfully finished.");

                    //the device support the SSD log page, then we can do the wear level test.
                    if (reTemp.support_ssd_statistics == Convert.ToInt32(1))
                    {
                        Log.i("[DefaultCheckSupport]CheckSupport(): the drive support the SSD log page");
                        return true;
                    }
                    else
                    {
                        Log.i("[DefaultCheckSupport]CheckSupport(): the drive does not support the SSD log page");
                        return false;
                    }
                }
                else //device not support to READ LOG EXT or the command failed
                {
                    Log.i("[DefaultCheckSupport]CheckSupport(): ATA command failed.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.i("[ATAWearLevel]CheckSupportWearLevel():  Exception => " + ex.ToString());
                // Any exception, including one from loading the native library, reads as not
                // supported.
                return false;
            }
        }
    }//end DefaultCheckSupport

    /// <summary>
    /// Do Wear Level Test via default method.  The beginning logic is for non-intel
    /// </summary>
    public class DefaultTest : WearLevelTest
    {
        /// <summary>
        /// receive the result of wear level test. 
        /// An WearLevelTestResultEventHandler delegate, we need to pass to the component doing real work. 
        /// </summary>
        public WearLevelTestResultEventHandler m_WearLevelTestResultEventHandler;

        // Function for Native method.
        [DllImport("NativeUtilities.dll", EntryPoint = "ReadEduranceIndicator")]
        private static extern ReadLogResult ReadEduranceIndicator(int index);

        /// <summary>
        /// to init to do wearlevel testing
        /// </summary>
        /// <param name="_detail">the disk drive detail information, this is supposed to SSD drive.</param>
        /// <param name="_WearLevelThresh">the percentage of wearlevel threhold</param>
        public void Test(DiskDriveDetail _detail, uint _WearLevelThresh)
        {
            WearLevel.WEARLEVELRESULT result = WearLevel.WEARLEVELRESULT.None;
            String log = String.Empty;

            Log.i("[DefaultCheckSupport]Test(): now do wear level testing on the SSD");

            try
            {
                Log.i("[DefaultCheckSupport]Test(): drive model name: " + _detail.m_ModelName + "drive type" + _detail.driveType.ToString() + ", bus type: " + _detail.driveBusType.ToString());

                
                //1. check the disk drive type  should be SSD.
                if (_detail.driveType != HDDDriveType.SSD) //the SSD type is not SSD, so return false. Except SSD, other kind of SSD has their own wear level method
                {
                    Log.i("[DefaultCheckSupport]Test(): the SSD type is not SSD, so NotSupport.");
                    result = WearLevel.WEARLEVELRESULT.NotSupported;
                    log = "This disk is not SSD, so default method cannot support";
                }
                
                //2.  Get percentge of wear level, through calling 'ata Read Log EXT command
                ReadLogResult reTemp = ReadEduranceIndicator(Convert.ToInt32(_detail.m_iDiskDriveNumber));
                // A failed command leaves the result as it was, None or NotSupported, with no
                // error code in the log.
                if (reTemp.CommandSuccessful == 1) //If the ata command is successfully finished, then we know the result
                {
                    Log.i("[DefaultCheckSupport]Test(): ATA command successfully finished.");

                    Log.i("[DefaultCheckSupport]Test(): Wear level test has get the edurance indicator: " + reTemp.endurance_indicator);
                    Log.i("[DefaultCheckSupport]CheckSupport(): not check the threshold: " + _WearLevelThresh);

                    //3.compare with the threshold value
                    if (reTemp.endurance_indicator < _WearLevelThresh)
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

                //4.Send result
                Log.i("[DefaultTest]Test(): The result is " + result.ToString());
                Log.i("[DefaultTest]Test(): The log is " + log);
                
                //because WearLevel test is asychrounize, so here we must notify the caller when test the end.
                if (m_WearLevelTestResultEventHandler != null)
                {
                    Log.i("[DefaultTest]Test(): Send result event " + log);

                    WearLevelTestResultEvent eWearLevel = new WearLevelTestResultEvent(result, log);
                    m_WearLevelTestResultEventHandler(this, eWearLevel);
                }

            }
            catch (Exception ex)
            {
                // Any exception, including one from the native call, reports Failed.
                result = WearLevel.WEARLEVELRESULT.Failed;
                Log.i("DefaultWearLevelMethod():  Exception => " + ex.ToString());
                log = "[DefaultTest]Test(): Exception happened! => " + ex.ToString();

                //Send result
                Log.i("[DefaultTest]Test(): The result is " + result.ToString());
                Log.i("[DefaultTest]Test(): The log is " + log);


                //because WearLevel test is asychrounize, so here we must notify the caller when test the end.
                if (m_WearLevelTestResultEventHandler != null)
                {
                    Log.i("[DefaultTest]Test(): Send result event " + log);

                    WearLevelTestResultEvent eWearLevel = new WearLevelTestResultEvent(result, log);
                    m_WearLevelTestResultEventHandler(this, eWearLevel);
                }

            }


            Log.i("[DefaultTest]Test(): the end.");
        }
    }//end DefaultTest

    /// <summary>
    /// Get the default threshold of wear level
    /// </summary>
    public class DefaultGetThreshold : GetDefaultThreshold
    {
        /// <summary>
        /// With this default a drive gives Warning once its endurance indicator reaches 90.
        /// </summary>
        public static uint m_DefaultWearLevelThresh = 90; //default 90%

        /// <summary>
        ///         /// Function to get the default wear level test threshold,
        /// </summary>
        /// <returns>the percentage of wearlevel test threshold</returns>
        public uint GetDefaultThreshold()
        {
            Log.i("[DefaultGetThreshold]GetDefaultThreshold(): the default threshold is " + m_DefaultWearLevelThresh);

            return m_DefaultWearLevelThresh;
        }

    }//end DefaultGetThreshold

    /// <summary>
    /// Should we enable the custimized setting for a specified drive for the first time of this script
    /// If so, the userinterface will show the threshold setting item, otherwise the threshold settings will be hide
    /// </summary>
    public class DefaultEnableCustimizedThreshold : EnableCustimizedThreshold
    {
        public bool isEnableCustimizedThreshold()
        {    
            //always return true here
            Log.i("[DefaultEnableCustimizedThreshold]isEnableCustimizedThreshold(): Should we enable the custimized setting? " + true);
             // Always true, so the threshold item is always shown.
             return true;
        }
    }//end DefaultEnableCustimizedThreshold
}
