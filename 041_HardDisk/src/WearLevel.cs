using System;
using LogDebug;
using ADCommonType;
using DiagnosticPlugin;
using System.Security.Principal;
using System.Xml.Serialization;
using Microsoft.Win32;



namespace HardDisk
{
    /// <summary>
    /// The delegate used to send wearlevel test event!
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void WearLevelTestResultEventHandler(object sender, WearLevelTestResultEvent e);

    /// <summary>
    /// Customized Event to deliver data for wear level test!
    /// </summary>
    public class WearLevelTestResultEvent : EventArgs
    {
        /// <summary>
        /// The result of wear level test
        /// </summary>
        WearLevel.WEARLEVELRESULT m_TestResult;

        /// <summary>
        /// The error message contains the reason why the result fail
        /// </summary>
        string m_ErrorMessage;

        /// <summary>
        /// Carries one result and one message, and both stay fixed after construction.
        /// </summary>
        public WearLevelTestResultEvent(WearLevel.WEARLEVELRESULT _result, string msg)
        {
            this.m_TestResult = _result;
            this.m_ErrorMessage = msg;
        }

        public string GetErrorMsg()
        {
            return this.m_ErrorMessage;
        }

        public WearLevel.WEARLEVELRESULT GetResult()
        {
            return this.m_TestResult;
        }
    }

    #region Wear Level Test Interface for nonintel (expect 0x18 product id), intel and other vendor ssd (xxx, ,zzz, etc...), NVME method.

    //A)   Four factories design pattern

    /// <summary>
    /// Check support interface for a list of Wear Level Test method
    /// </summary>
    public interface WearLevelSupport
    {
        /// <summary>
        /// Check if the device supports wear level testing
        /// </summary>
        /// <param name="_detail">the disk drive detail information, this is supposed to SSD drive.</param>
        /// <returns>true, support this tetsing, else return false</returns>
        bool CheckSupport(DiskDriveDetail _detail);
    }

    /// <summary>
    /// Test interface for a list of Wear Level Test method
    /// </summary>
    public interface WearLevelTest
    {
        /// <summary>
        /// to init to do wearlevel testing
        /// </summary>
        /// <param name="_detail">the disk drive detail information, this is supposed to SSD drive.</param>
        /// <param name="_WearLevelThresh">the percentage of wearlevel threhold</param>
        void Test(DiskDriveDetail _detail, uint _WearLevelThresh);
    }


    /// <summary>
    /// Get default threshold for a specific vendor disk device, call the implement
    /// </summary>
    public interface GetDefaultThreshold
    {
        /// <summary>
        ///         /// Function to get the default wear level test threshold,
        /// </summary>
        /// <returns>the percentage of wearlevel test threshold</returns>
        uint GetDefaultThreshold(); 

    }//end interface

    /// <summary>
    /// Should we enable the custimized setting for a specified drive for the first time of this script
    /// If so, the userinterface will show the threshold setting item, otherwise the threshold settings will be hide
    /// </summary>
    public interface EnableCustimizedThreshold
    {
        /// <summary>
        /// Return if we need to enable the custimize setting
        /// </summary>
        /// <returns>true,  we should show the threshold setting item on the UI, otherwise the threshold setting will be hide on the UI</returns>
        bool isEnableCustimizedThreshold();
    }//end interface

    /// <summary>
    /// Check support WearLevel Test.
    /// </summary>
    public class WearLevelTestFactory
    {
        /// <summary>
        /// All four members must be set before use; WearLevel calls them without null checks.
        /// </summary>
        public WearLevelSupport m_WearLevelSupport;  //check support wear level method
        public WearLevelTest m_WearLevelTest; //wear level test method
        public GetDefaultThreshold m_DefaultThreshold; //default threshold, call the implement function
        public EnableCustimizedThreshold m_EnableCustimizedThreshold; //should we enable the custimized setting for a specified drive for the first time of this script
    }

    #endregion

    #region Wear Level Test Control class
    public class WearLevel
    {
        /// <summary>
        /// None is what a test reports when it found no data to judge; Failed is only set by the
        /// NVMe and default tests when an exception occurs.
        /// </summary>
        public enum WEARLEVELRESULT
        {
            None,
            Pass,
            Warning,
            Failed,
            NotSupported //unknown state. if something happened when we do wearlevel test
        }

        /// <summary>
        /// Get support for a specific vendor disk device (non-intel, intel and other vendor ssd)
        /// </summary>
        /// <param name="_detail">the disk drive detail information, this is supposed to SSD drive.</param>
        /// <param name="_factroy">the factory for doing wearlevel test of different vendor ssd driver. Note: we should do a check before calling this method, that is the _factory should not be null</param>
        /// <returns>true, support this testing, else return false</returns>
        /// 
        public bool GetSupport(DiskDriveDetail _detail, WearLevelTestFactory _factroy)
        {
            // Every factory member is used here only for logging; a null factory throws here,
            // before the support check runs.
            Log.i("[WearLevelControl]GetSupport(): the factory address is " + _factroy.GetHashCode());
            Log.i("[WearLevelControl]GetSupport(): the check support handler function address is " + _factroy.m_WearLevelSupport);
            Log.i("[WearLevelControl]GetSupport(): the wearlevel test handler function address is " + _factroy.m_WearLevelTest);
            Log.i("[WearLevelControl]GetSupport(): the get default threshold handler function address is " + _factroy.m_DefaultThreshold); 
            Log.i("[WearLevelControl]GetSupport(): the should we enable the custimized setting handler function address is " + _factroy.m_EnableCustimizedThreshold);
                        
            // Exceptions inside the support methods are caught there and return false; a null
            // m_WearLevelSupport throws here.
            return _factroy.m_WearLevelSupport.CheckSupport(_detail); //call the checking support method 

        }
        /// <summary>
        /// Execute the wearlevel test based on the contains of wearlevel factory handler.
        /// </summary>
        /// <param name="_detail">the disk drive detail information, this is supposed to SSD drive.</param>
        /// <param name="m_WearLevelFactroy">the factory for doing wearlevel test of various driver</param>
        public void Test(DiskDriveDetail _detail, WearLevelTestFactory m_WearLevelFactroy, WearLevelTestResultEventHandler e)
        {
             // Always uses the factory default; no custom threshold is passed in here.
             uint threshold  = m_WearLevelFactroy.m_DefaultThreshold.GetDefaultThreshold();
            
            Log.i("[WearLevelControl]Test(): threshold is " + threshold);
            // The handler is wired by matching the type name, so a renamed or new test class gets
            // no handler and its result is only logged.
            if(m_WearLevelFactroy.m_WearLevelTest.GetType().Name.Equals("SMARTWearLevelTest"))
            {
                ((SMARTWearLevelTest)m_WearLevelFactroy.m_WearLevelTest).m_WearLevelTestResultEventHandler = e; //call by reference
            }
            else if(m_WearLevelFactroy.m_WearLevelTest.GetType().Name.Equals("DefaultTest"))
            {
                ((DefaultTest)m_WearLevelFactroy.m_WearLevelTest).m_WearLevelTestResultEventHandler = e; //call by reference
            }
            // This is a separate if chain from the one above; each type name matches at most one
            // branch, so exactly one assignment can happen.
            if (m_WearLevelFactroy.m_WearLevelTest.GetType().Name.Equals("SandiskXTest")) //call by reference
            {
                ((SandiskXTest)m_WearLevelFactroy.m_WearLevelTest).m_WearLevelTestResultEventHandler = e; //call by reference
            }
            else if (m_WearLevelFactroy.m_WearLevelTest.GetType().Name.Equals("SandiskUTest")) //call by reference
            {
                ((SandiskUTest)m_WearLevelFactroy.m_WearLevelTest).m_WearLevelTestResultEventHandler = e; //call by reference
            }
            else if (m_WearLevelFactroy.m_WearLevelTest.GetType().Name.Equals("NVMEWearLevelTest")) //call by reference
            {
                ((NVMEWearLevelTest)m_WearLevelFactroy.m_WearLevelTest).m_WearLevelTestResultEventHandler = e; //call by reference
            }

           
            // Must come after the handler assignment: some tests report synchronously inside Test.
            m_WearLevelFactroy.m_WearLevelTest.Test(_detail, threshold); //call the SMART test

        }//end Test

        /// <summary>
        /// Get the default wear level testing threhold of a ssd drive handled by a special factory handler.
        /// </summary>
        /// <param name="_factroy">the wear level test factory handler.</param>
        /// <returns>the default wear level test threshold</returns>
        public uint GetDefaultWearLevelTestThreshold(WearLevelTestFactory _factroy)
        {
            Log.i("[WearLevelControl]GetDefaultWearLevelTestThreshold(): the factory address is " + _factroy.GetHashCode());
            Log.i("[WearLevelControl]GetDefaultWearLevelTestThreshold(): the check support handler function address is " + _factroy.m_WearLevelSupport);
            Log.i("[WearLevelControl]GetDefaultWearLevelTestThreshold(): the wearlevel test handler function address is " + _factroy.m_WearLevelTest);
            Log.i("[WearLevelControl]GetDefaultWearLevelTestThreshold(): the get default threshold handler function address is " + _factroy.m_DefaultThreshold);
            Log.i("[WearLevelControl]GetDefaultWearLevelTestThreshold(): should we enable the custimized setting handler function address is " + _factroy.m_EnableCustimizedThreshold);
        

            // Throws if the factory has no threshold provider.
            uint wearleveltestThreshold = _factroy.m_DefaultThreshold.GetDefaultThreshold();
            

            Log.i("[WearLevelControl]GetDefaultWearLevelTestThreshold(): get the default threshold of wear level test " + wearleveltestThreshold);
            return wearleveltestThreshold;
        }
        /// <summary>
        /// Check if we need to enable the custimized setting item for a specified drive for the first time.
        /// If so, the userinterface will show the threshold setting item, otherwise the threshold settings will be hide
        /// </summary>
        /// <param name="_factroy">the wear level test factory handler.</param>
        /// <returns>true, must to set the threshold value, or false for not need to set the threshold value.</returns>
        public bool shouldWeEnableCustimizedThreshold(WearLevelTestFactory _factroy)
        {
            Log.i("[WearLevelControl]shouldWeEnableCustimizedThreshold(): the factory address is " + _factroy.GetHashCode());
            Log.i("[WearLevelControl]shouldWeEnableCustimizedThreshold(): the check support handler function address is " + _factroy.m_WearLevelSupport);
            Log.i("[WearLevelControl]shouldWeEnableCustimizedThreshold(): the wearlevel test handler function address is " + _factroy.m_WearLevelTest);
            Log.i("[WearLevelControl]shouldWeEnableCustimizedThreshold(): the get default threshold handler function address is " + _factroy.m_DefaultThreshold);
            Log.i("[WearLevelControl]shouldWeEnableCustimizedThreshold(): should we enable the custimized setting handler function address is " + _factroy.m_EnableCustimizedThreshold);

            // Throws if the factory has no provider for this setting.
            bool shouldWeEnable = _factroy.m_EnableCustimizedThreshold.isEnableCustimizedThreshold();

            Log.i("[WearLevelControl]shouldWeEnableCustimizedThreshold(): should we enable the custimized setting " + shouldWeEnable);
            return shouldWeEnable;

        }
    }//end WearLevel



    #endregion
}
