namespace BatteryInfoHandler
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using LogDebug;
    using DiagnosticPlugin;

    //###### [For wrap c++ call & data accessing] ######
    /// <summary>
    /// The battery information error code it will be got when get battery status.
    /// </summary>
    public enum BatteryInfo_ErrCode
    {
        NO_ERR                  = (int)0x00,
        CREATE_DEVICE_ERR       = (int)0x01,
        OTHER_ERR               = (int)0x02,
    };
    /// <summary>
    /// The battery index
    /// </summary>
    public enum BatteryIndex
    { 
        /// <summary>
        /// These values are 1-based, are passed directly to the native library as the battery
        /// index, and are compared against the battery count in Initialize.
        /// </summary>
        PrimaryBattery   = 1,
        SecondaryBattery = 2,
        ThirdBattery     = 3
    }//BatteryIndex

    /// <summary>
    /// The battery information key code
    /// </summary>
    public enum BatteryInfoKey
    {
        /// <summary>
        /// These values are passed to the native library as the string key. DevicePath is the key
        /// IsBatteryKeepExisting uses to recheck whether a battery is present.
        /// </summary>
        DeviceName = 0x00,
        SerialNumber,
        Manufacturer,
        Chemistry,

        DevicePath = 0x0A
    };//BatteryInfoKey
          

    /// <summary> BatteryInfoData []</summary>
    public struct BatteryInfoData
    {
        public int PowerSource;
        public int PowerState;
        public int Percentage;     
        public int CycleCount;
        public int Voltage;
        public int Current; 
        public int Rate;
        public int Power;   
        public int DesignCapacity;
        public int MAXCapacity; 
        public int RemainingCapacity;
        public int EstimatedTime;  
        public int DesignedVoltage;
        public int DesiredChargingVoltage;
        public double Temperature;
        public double DesignedCapacityRemaining;
    }//BatteryInfoData


	/// <summary> BatteryInfoQuery class </summary>
    public class BatteryInfoQuery
    {
        #region VALUE_DEFINITION
        private static BatteryInfoQuery _Batteryhandler = null;
        private static object _lock_NewInstance = new object();
        private int _iBatteryCount;
        private bool _bFlag_HasBattery;           //The flag indicates this system has battery

        private bool _bFlag_SupportPrimaryBatt;   //The flag indicates this system has primary battery
        private bool _bFlag_SupportSecondBatt;    //The flag indicates this system has secondary battery
        private bool _bFlag_SupportThirdBatt;     //The flag indicates this system has third battery

        #endregion


        #region DLL_IMPORT

        [DllImport("BatteryInformation.dll", EntryPoint = "InitBatteryInfo")]
        private extern static int InitBatteryInfo();

        [DllImport("BatteryInformation.dll", EntryPoint = "UpdateBatteryInfo")]
        private extern static Boolean UpdateBatteryInfo(int iBatIndex, ref UInt32 err_code);

        [DllImport("BatteryInformation.dll", EntryPoint = "GetBatteryStringInfo")]
        private extern static IntPtr GetBatteryStringInfo(int iBatIndex, int iParameterKey, ref UInt32 err_code);

        [DllImport("BatteryInformation.dll", EntryPoint = "ReleaseStringMem")]
        public extern static void ReleaseStringMem(IntPtr sPtr);

        [DllImport("BatteryInformation.dll", EntryPoint = "DebugString")]
        public extern static IntPtr DebugString();

        [DllImport("BatteryInformation.dll", EntryPoint = "GetBatteryNumericalInfo")]
        private extern static Boolean GetBatteryNumericalInfo(int iBatIndex, ref BatteryInfoData outRetInfo, ref UInt32 err_code);

        [DllImport("BatteryInformation.dll", EntryPoint = "ReleaseBatteryInfo")]
        private extern static Boolean ReleaseBatteryInfo();

        /// <summary>
        /// The path is passed as an ANSI string, matching how it was read with PtrToStringAnsi.
        /// </summary>
        [DllImport("BatteryInformation.dll", EntryPoint = "IsBatteryExisting")]
        private extern static bool IsBatteryExisting([MarshalAs(UnmanagedType.LPStr)]string sBatteryPath);    

        #endregion


        //---------------------------------------------
        //Constructor & Destructor & Singleton public method
        private BatteryInfoQuery()
        {
            Initialize();
        }
        private void Initialize()
        {
            // Every flag is reset first so that a call through ReInitializeBatteryInfo starts from
            // no batteries instead of keeping flags from the previous count.
            _iBatteryCount              = 0;
            _bFlag_HasBattery           = false;
            _bFlag_SupportPrimaryBatt   = false;
            _bFlag_SupportSecondBatt    = false;
            _bFlag_SupportThirdBatt     = false;

            //Checking if the system has battery by the system power status, and We need to do this first.
            //this will make our program to stop invoking unnecessary call if system doesn't have any battery.
            _bFlag_HasBattery = HasSystemBattery();

            if(_bFlag_HasBattery)
            {
                try
                {  
                    _iBatteryCount = InitBatteryInfo();

                    // A zero or negative count from the native init is treated as no battery. The
                    // raw count is still kept for CurBatteryCount.
                    if (_iBatteryCount <= 0)
                        _bFlag_HasBattery = false;
                    else
                    {
                        _bFlag_SupportPrimaryBatt = true;
                        UInt32 nErrCode = 0;
                        // The return value is not checked here, so the primary battery stays
                        // flagged as supported even when this first update fails. The same error
                        // code variable is reused by the later calls.
                        UpdateBatteryInfo((int)BatteryIndex.PrimaryBattery, ref nErrCode);

                        // Index values double as counts here. For example, a count of 2 passes 2 >
                        // 1 and enables the secondary battery, but fails 2 > 2, so the third stays
                        // off. A count above three still flags only three batteries.
                        if (_iBatteryCount > (int)BatteryIndex.PrimaryBattery)
                        {
                            _bFlag_SupportSecondBatt = true;
                            UpdateBatteryInfo((int)BatteryIndex.SecondaryBattery, ref nErrCode);

                            if (_iBatteryCount > (int)BatteryIndex.SecondaryBattery)
                            {
                                _bFlag_SupportThirdBatt = true;
                                UpdateBatteryInfo((int)BatteryIndex.ThirdBattery, ref nErrCode);
                            }//third battery
                        }//second battery
                    }//get count
                }
                catch (System.Exception e)
                {
                    Log.e("[BatteryInfoQuery] BatteryInfoQuery(): Constructor Exception => " + e.ToString());
                    // Any failure while loading or calling the native library marks the machine as
                    // having no battery.
                    _bFlag_HasBattery = false;
                }
            }//There's any battery existing in the system.  
        }//Initialize

        ~BatteryInfoQuery()
        {
            
        }
        
        public static BatteryInfoQuery Instance
        {
            get
            {
                // The outer check avoids taking the lock once the instance exists. The inner check
                // stops two racing threads from both constructing it and running InitBatteryInfo
                // twice.
                if (_Batteryhandler == null)
                    lock (_lock_NewInstance)
                    {
                        if (_Batteryhandler == null)
                            _Batteryhandler = new BatteryInfoQuery();
                    }
                return _Batteryhandler;
            }
        }

        /// <summary>
        /// Release native battery library's resource and then do re-initialization
        /// This function is helpful while do removing and inserting battery device while program running.
        /// </summary>
        public void ReInitializeBatteryInfo()
        {
            // Native resources are released before Initialize so that InitBatteryInfo counts the
            // batteries again after one is removed or inserted.
            ReleaseBatteryInfo();
            Initialize();
        }//ReInitializeBatteryInfo

        //------------------------------------
        //Public Method
        private object _lock_Initialize = new object();
        private object _lock_UpdateBattery = new object();

        /// <summary>
        /// Check if this machine supporting the assigned battery.
        /// </summary>
        /// <param name="batt_index">Input battery index for querying</param>
        /// <returns>Return TRUE if there's non fake battery which mapping to assigned index,
        /// otherwise return FALSE</returns>
        public bool IsSupportBattery(BatteryIndex batt_index)
        {
            // These flags are set only by Initialize. An index outside the enum returns false.
            switch (batt_index)
            {
                case BatteryIndex.PrimaryBattery:
                    return _bFlag_SupportPrimaryBatt;
                case BatteryIndex.SecondaryBattery:
                    return _bFlag_SupportSecondBatt;
                case BatteryIndex.ThirdBattery:
                    return _bFlag_SupportThirdBatt;
                default:
                    return false;
            }//Get Index
        }//IsSupportBattery

        /// <summary>
        /// Determines whether is there very the one of battery devices. Very good for synchronizing battery device existing and
        /// task execution's letancy for the following task like : BBT2, SBT2(?)
        /// </summary>
        /// <param name="batt_index"> input specific index</param>
        /// <returns></returns>
        public bool IsBatteryKeepExisting(BatteryIndex batt_index)
        {
            bool isExisting = false;
            string sBatteryPath = string.Empty;
            IntPtr strPtr = IntPtr.Zero;
            UInt32 errCode = 0;
            try
            {
                // The device path key is queried and its error code is ignored. Any exception
                // along the way reports the battery as not existing.
                strPtr = GetBatteryStringInfo((int)batt_index, (int)BatteryInfoKey.DevicePath, ref errCode);
                sBatteryPath = Marshal.PtrToStringAnsi(strPtr);                
                isExisting = IsBatteryExisting(sBatteryPath);  
            }
            catch (Exception e)
            {
                Log.e("[BatteryInfoQuery] IsBatteryKeepExisting(): Exception => " + e.ToString());
                isExisting = false;
            }
            return isExisting;
        }//IsBatteryKeepExisting


        /// <summary>
        /// Update all changeable battery information of three batteries.
        /// </summary>
        public void UpdateAllBatteryInfo()
        {
            // Each supported battery is updated independently. A failure is logged and does not
            // stop the remaining batteries.
            bool bReturn = false;       
            if (_bFlag_SupportPrimaryBatt)
            {
                bReturn = UpdateBatteryInformation(BatteryIndex.PrimaryBattery);
                if (!bReturn)
                    Log.e("[BatteryInfoQuery] UpdateAllBatteryInfo(): Failed to update Primary Battery!!");
            }
            if (_bFlag_SupportSecondBatt)
            {
                bReturn = UpdateBatteryInformation(BatteryIndex.SecondaryBattery);
                if (!bReturn)
                    Log.e("[BatteryInfoQuery] UpdateAllBatteryInfo(): Failed to update Secondary Battery!!");
            }
            if (_bFlag_SupportThirdBatt)
            {
                bReturn = UpdateBatteryInformation(BatteryIndex.ThirdBattery);
                if (!bReturn)
                    Log.e("[BatteryInfoQuery] UpdateAllBatteryInfo(): Failed to update Third Battery!!");

            }
        }//UpdateAllBatteryInfo
        

        /// <summary>
        /// Update battery information of assigned battery
        /// </summary>
        /// <param name="batt_index">Input battery index for querying</param>
        /// <returns>Return TRUE if assigned battery has available (non-fake) battery and updating is successful,
        /// otherwise return FALSE</returns>
        public bool UpdateBatteryInformation(BatteryIndex batt_index)
        {
            UInt32  err_code = 0;
            bool error_flag = false;
            bool bLockTaken = false;
            try
            {
                // Monitor.Enter with bLockTaken lets the finally block exit only when the lock was
                // really acquired. This serialises native update calls made through this method.
                Monitor.Enter(_lock_UpdateBattery, ref bLockTaken);
                error_flag = UpdateBatteryInfo((int)batt_index, ref err_code);
            }
            finally
            {
                if (bLockTaken)
                    Monitor.Exit(_lock_UpdateBattery);
            }
            // The native call returns true on success, so false is logged together with the native
            // error code and passed back to the caller.
            if (!error_flag)
                Log.e("[BatteryInfoQuery] UpdateBatteryInformation(): Update failed => Error code = " + err_code.ToString());

            return error_flag;
        }//UpdateBatteryInformation

 
        /// <summary>
        /// Get all numerical information of assigned battery.
        /// As long as caller says the battery out there exists in computer, then it will return
        /// a struct contains several data, might be real battery data or just null data if the battery
        /// is invalid to get these data.
        /// </summary>
        /// <param name="batt_index">Input battery index for querying</param>
        /// <returns> Returns battery Information </returns>
        public BatteryInfoData GetOneBattAllMumericalInfo(BatteryIndex batt_index)
        {
            // The struct starts all zero and is returned whether or not the native call succeeds.
            // Failure is only logged, so callers cannot tell it apart from real readings.
            BatteryInfoData retVal = new BatteryInfoData();
            UInt32          err_code  = 0;

            bool ret = GetBatteryNumericalInfo((int)batt_index, ref retVal, ref err_code);

            Log.e("[BatteryInfoQuery] GetOneBattAllMumericalInfo(): RemainingCapacity = " + retVal.RemainingCapacity.ToString());
            if (!ret)
                Log.e("[BatteryInfoQuery] GetOneBattAllMumericalInfo(): Query failed => Error code = "+ err_code.ToString());
            
            return retVal;
        }//GetOneBattAllMumericalInfo


        /// <summary>
        /// Get assigned battery's string information
        /// </summary>
        /// <param name="batt_index">Input battery index for querying</param>
        /// <param name="str_info_key">input key code that battery info dll recodinze the error code, not main error code</param>
        /// <returns> return battery information </returns>
        public String GetOneBattStringInfo(BatteryIndex batt_index, BatteryInfoKey str_info_key)
        {
            string strDestination;      
            
            string sTempString  = string.Empty;             
            UInt32 err_code    = 0;      
            IntPtr strPtr       = GetBatteryStringInfo((int)batt_index, (int)str_info_key, ref err_code);

            // A nonzero error code is only logged, and the returned pointer is still read below.
            if (err_code != 0)
                Log.e("[BatteryInfoQuery] GetOneBattStringInfo: Getting failed => Error code = " + err_code.ToString());

            // The managed string must be read before ReleaseStringMem frees the native buffer, so
            // these three steps must keep this order.
            sTempString = Marshal.PtrToStringAnsi(strPtr);
            strDestination = string.Copy(sTempString);           
            ReleaseStringMem(strPtr);                    
   
            return strDestination; 
        }//GetOneBattStringInfo 
        
        /// <summary>
        /// Returns current battery count by C++ side 
        /// </summary>
        public int CurBatteryCount
        {
            // This is the raw value from InitBatteryInfo. It may be 0 or negative, or above three
            // even though only three batteries are tracked.
            get { return _iBatteryCount; }
        }//BatteryCount
		
        //------------------------------------
        //Private Method
        /// <summary>
        /// before Query Battery Data, check the system has battery devices
        /// </summary>
        /// <returns></returns>
        private bool HasSystemBattery()
        {
            bool    bHasBattery = true;
            Win32Wrapper.SYSTEM_POWER_STATUS kPowerStatus = new Win32Wrapper.SYSTEM_POWER_STATUS();            
            bool    bStatus       = Win32Wrapper.GetSystemPowerStatus(kPowerStatus);
            if (bStatus)
            {
                // In SYSTEM_POWER_STATUS a BatteryFlag of 128 means no system battery and 255
                // means the status is unknown. Both skip the native library. Any other flag value
                // counts as having a battery.
                if (kPowerStatus.BatteryFlag == 128)
                {
                    LogDebug.Log.w("[BatteryManager] GenerateDevices(): No system battery !!");
                    bHasBattery = false;                    
                }
                else if (kPowerStatus.BatteryFlag == 255)
                {
                    LogDebug.Log.w("[BatteryManager] GenerateDevices(): Unknown status—unable to read the battery flag information !!");
                    bHasBattery = false;
                }
                else
                { bHasBattery = true; }
            }
            else
            {
                LogDebug.Log.e("[BatteryManager] GenerateDevices(): Win32Wrapper.GetSystemPowerStatus() returned FAIL.");
                bHasBattery = false;
            }
            return bHasBattery;
        }//HasSystemBattery

    }//BatteryInfoQuery
}//namespace
