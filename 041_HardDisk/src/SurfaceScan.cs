/*
 * Runs one native surface scan (bad sector, linear seek or random seek) on a single disk index
 * through NativeUtilities.dll and turns its outcome into an ENUM_SCANRESULTSTATE. Scan resets the
 * per-run state, splits the 64-bit start and end addresses into high/low halves, starts a polling
 * timer and an optional timeout timer, then calls SurfaceCheck. Every polling tick reads
 * GetProgress. When the value leaves the 0–<100 range, GetScanResult stops the timers, reads
 * GetResult, maps its code to a state and raises FinishScanEvent. The timeout timer can prompt the
 * user and cancel the scan. The running, has-run and cancel flags are shared between timer
 * threads, the native callback methods and callers reading GetResultState.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Management;
using System.Timers;
using System.Xml.XPath;
using DiagnosticEvent;
using ADCommonType;
using DiagnosticPlugin;
using LogDebug;

namespace HardDisk
{
    public class SurfaceScan
    {
        /// <summary>
        /// Both intervals are in milliseconds and static, so they are shared by every instance. The
        /// shorter cancel interval lets a cancelled scan's result be picked up within about a
        /// second.
        /// </summary>
        public static int PollingIntervalNormal = 10000;
        public static int PollingIntervalCancel = 1000;

        private System.Timers.Timer m_timeoutTimer;
        private System.Timers.Timer m_pollingTimer;

        /// <summary>
        /// Timeout in minutes: StartTimer multiplies it by 60,000, so the default of 1 gives a
        /// 60,000 ms timer.
        /// </summary>
        private long m_timeoutValue = 1;
        /// <summary>
        /// When false, OnTimeoutEvent skips the dialog and cancels the scan as soon as the timeout
        /// fires.
        /// </summary>
        private bool m_timeoutPrompt = true;

        public long M_TimeoutValue
        {
            get { return m_timeoutValue; }
            set
            {
                // Zero and negative inputs are both stored as -1. StartTimer only creates the
                // timeout timer for values above 0.
                if (value > 0)
                {
                    m_timeoutValue = value;
                }
                else
                {
                    m_timeoutValue = -1;
                    Log.i("[SurfaceScan] M_TimeoutValue: the value < 0 means to disable the timeout checking: " + value);
                }
            }
        }

        public bool M_TimeoutPrompt
        {
            get { return m_timeoutPrompt; }
            set { m_timeoutPrompt = value; }
        }

        private TestProgressEventHandler m_TestProgressEvent = null;
        private HDDStorage m_Hdd;

        private string m_DriveNumber = string.Empty;

        private bool m_IsWinPE = false;
        private uint m_ulDiskID = 0;
        /// <summary>
        /// Scan range, block size, stop threshold and seek count are all replaced on every Scan
        /// call. The start/end pair is also used by SurfaceScanProgress to turn a position into a
        /// percentage.
        /// </summary>
        private long m_llstartAdd = 0;
        private int m_dwBlockSize = 128;
        private long m_llendAdd = (long)(100*1000*1000);

        /// <summary>
        /// -1 marks an unknown disk limit, or a failed GetAddressLimit in GetEndAddress.
        /// </summary>
        private long m_maxPos = -1;

        private long m_dwStopThreash = 10;
        private long m_dwSeekTimes = 6000;

        private string m_DeviceName = string.Empty;
        private string m_DeviceCaption = string.Empty;
        /// <summary>
        /// Last progress sent to the UI. OnPollingEvent only sends again when the new value is more
        /// than one point higher.
        /// </summary>
        private float m_progress = 0.0f;
        private float m_elapsedTime = 0.0f;
        /// <summary>
        /// Running is set by Scan and cleared by GetScanResult or SurfaceScanResult. The timer
        /// handlers do nothing while it is false.
        /// </summary>
        public bool m_b_flag_running = false;
        public bool m_b_flag_hasrun = false;
        public bool m_b_flag_cancel = false;
        private long m_iNumBadBlock = 0;
        private ENUM_SCANRESULTSTATE m_state = ENUM_SCANRESULTSTATE.SCANRESULT_PASS;

        private string m_resultlog = string.Empty;

        public ENUM_TYPE_SCAN m_type_scan = ENUM_TYPE_SCAN.BAD_SECTOR_SCAN;
        public string m_optName = "Bad Sector Check";

        public string m_Log_DevName = string.Empty;

        /// <summary>
        /// Maps the operation name to a scan type and copies the device identity from the
        /// HDDStorage. The disk index comes from Convert.ToUInt32 on the drive number, so a
        /// non-numeric drive number throws FormatException here.
        /// </summary>
        public SurfaceScan(TestProgressEventHandler _TestProgressEventHandler, HDDStorage _hdd, bool _isWinPE, string _optName)
        {
            if (_TestProgressEventHandler != null)
            {
                m_TestProgressEvent = _TestProgressEventHandler;
            }
            m_optName = _optName;
            switch (m_optName)
            {
                case "Bad Sector Check":
                    m_type_scan = ENUM_TYPE_SCAN.BAD_SECTOR_SCAN;
                    break;
                case "Linear Seek Test":
                    m_type_scan = ENUM_TYPE_SCAN.LINEAR_SEEK;
                    break;
                case "Random Seek Test":
                    m_type_scan = ENUM_TYPE_SCAN.RANDOM_SEEK;
                    break;
                default:
                    m_type_scan = ENUM_TYPE_SCAN.BAD_SECTOR_SCAN; // 조건과 일치하는 값이 없을때;
                    break;
            }
            m_DeviceName = _hdd.m_DeviceTypeForMulitDevice;
            m_DeviceCaption = _hdd.m_Name;
            m_DriveNumber = _hdd.m_DriveNumber;
            m_Hdd = _hdd;

            m_IsWinPE = _isWinPE;

            m_Log_DevName = _hdd.m_Log_DevName;

            Log.i("Create a bad sector scan class: " + @"Device Name: " + m_DeviceName + ", Device Caption: " + m_DeviceCaption + ", Drive Number: " + m_DriveNumber + ", " + @"Check WinPE result: " + m_IsWinPE + ", " + @"Test progress event: " + m_TestProgressEvent + ", " + @"device info displayed on view log" + m_Log_DevName);
            m_ulDiskID = Convert.ToUInt32(_hdd.m_DriveNumber);
        }

        public void SetTestProgressEvent(TestProgressEventHandler _TestProgressEventHandler)
        {
            if (_TestProgressEventHandler != null)
            {
                m_TestProgressEvent = _TestProgressEventHandler;
            }
        }

        /// <summary>
        /// The log text is prefixed with m_Log_DevName. Without a registered handler the event is
        /// silently dropped.
        /// </summary>
        public void SendProgressEvent(float percentage, string log, TestProgressEventArgs.TestStatus testResult, ExecutionTime executiontime = null)
        {
            if (m_TestProgressEvent != null)
            {
                m_TestProgressEvent(this, new TestProgressEventArgs("HardDisk", m_DeviceName, m_DeviceCaption, m_optName, percentage, m_DeviceName, (m_Log_DevName + log), testResult, executiontime, true));
            }
        }

         public delegate void UpdateFinalResult(string optName);
        /// <summary>
        /// Invoked at the end of GetScanResult with the operation name, after m_state and
        /// m_resultlog have been set.
        /// </summary>
        public UpdateFinalResult FinishScanEvent = null;
    
        #region Struct/Enum

        #region Delegate Method
        
        /// <summary>
        /// The Cdecl delegates let native code call back into managed code. Their signatures match
        /// SurfaceScanProgress, SurfaceScanResult and SurfaceScanLog.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SurfaceCheckProgressEvent(UInt64 _ulDiskIdx, Int64 _curScanPos);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FunPResultEvent(UInt64 _ulDiskIdx, Int64 _iNumBadBlock, Int64 _elapsedTime, string _strlog);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FunPLogEvent(UInt64 _ulDiskIdx, string _strlog);
        #endregion

        [DllImport("NativeUtilities.dll", EntryPoint = "CancelScan")]
        private static extern int CancelScan(UInt32 _dwDiskIdx);

        /// <summary>
        /// The disk's address limit comes back as a signed high and an unsigned low 32-bit half,
        /// which CombineInt64 joins into one Int64.
        /// </summary>
        [DllImport("NativeUtilities.dll", EntryPoint = "GetAddressLimit")]
        private static extern int GetAddressLimit(UInt32 _dwDiskIdx, ref Int32 _llstartAdd_high, ref UInt32 _llstartAdd_low);

        [DllImport("NativeUtilities.dll", EntryPoint = "SurfaceCheck")]
        private static extern UInt32 SurfaceCheck(UInt32 _dwDiskIdx, Int32 _dwBlockSize,
            Int32 _llstartAdd_high, UInt32 _llstartAdd_low, Int32 _llendAdd_high, UInt32 _llendAdd_low,
            Int64 _dwStopThreash, ref Int32 _ret_high, UInt32 _scanType, Int64 _seekTimes);

        [DllImport("NativeUtilities.dll", EntryPoint = "GetProgress")]
        private static extern Int64 GetProgress(UInt32 _dwDiskIdx);

        [DllImport("NativeUtilities.dll", EntryPoint = "GetCurPos")]
        private static extern Int64 GetCurPos(UInt32 _dwDiskIdx);

        /// <summary>
        /// Returns a pointer to an ANSI log string. The progress argument receives the final status
        /// code that GetScanResult compares against ENUM_SCANFUNCRETURN.
        /// </summary>
        [DllImport("NativeUtilities.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "GetResult")]
        private static extern IntPtr GetResult(UInt32 _dwDiskIdx, ref float _progress, ref float _ptime);

        [DllImport("NativeUtilities.dll", EntryPoint = "SetScanCallback")]
        private static extern int SetScanCallback(UInt64 _ulDiskIdx, SurfaceCheckProgressEvent _funpProgress, 
            FunPResultEvent _funpResult, FunPLogEvent _funpLog);
        #endregion

        #region Method
        /// <summary>
        /// Cancel the bad sector scan in winPE
        /// </summary>
        public void CancelScan()
        {
            // Overload resolution picks the native CancelScan taking the UInt32 disk index.
            CancelScan(m_ulDiskID);

            //stop original polling timer and start new one
            if (m_pollingTimer != null)
            {
                // The polling timer restarts at PollingIntervalCancel so that the cancelled scan's
                // end state is read within about a second.
                m_pollingTimer.Stop();
                m_pollingTimer.Interval = PollingIntervalCancel;
                m_pollingTimer.Start();
            }
        }

        /// <summary>
        /// Unsubscribes and nulls both timers, so the next StartTimer builds fresh ones with the
        /// current m_timeoutValue. Calling it again with no timers is a no-op.
        /// </summary>
        public void StopTimer()
        {
            if (m_timeoutTimer != null)
            {
                m_timeoutTimer.Stop();
                m_timeoutTimer.Enabled = false;
                m_timeoutTimer.Elapsed -= OnTimeoutEvent;
                m_timeoutTimer = null;
            }

            if (m_pollingTimer != null)
            {
                m_pollingTimer.Stop();
                m_pollingTimer.Enabled = false;
                m_pollingTimer.Elapsed -= OnPollingEvent;
                m_pollingTimer = null;
            }
        }

        public bool m_bTestHasTimeout = false;
        public bool m_bEnableTimeoutCheck = false;

        /// <summary>
        /// Clears the timeout flag for the new run. An existing timeout timer is reused and keeps
        /// the interval it was created with, so a changed M_TimeoutValue only applies after
        /// StopTimer.
        /// </summary>
        public void StartTimer()
        {
            m_bTestHasTimeout = false;
            
            if  (m_timeoutValue > 0)
            {
                if (m_timeoutTimer == null)
                {
                    // For example, a 30 minute timeout gives 30 * 60 * 1000 = 1,800,000 ms.
                    m_timeoutTimer = new System.Timers.Timer(m_timeoutValue * 60 * 1000);
                    m_timeoutTimer.Elapsed -= OnTimeoutEvent;
                    m_timeoutTimer.Elapsed += OnTimeoutEvent;
                }
                m_timeoutTimer.Enabled = true;
                m_timeoutTimer.Start();
            }

            if (m_pollingTimer == null)
            {
                m_pollingTimer = new System.Timers.Timer(PollingIntervalNormal);
                m_pollingTimer.Elapsed -= OnPollingEvent;
                m_pollingTimer.Elapsed += OnPollingEvent;
            }
            m_pollingTimer.Enabled = true;
            m_pollingTimer.Start();
        }

        /// <summary>
        /// Runs on a timer thread. Both timers are stopped while the dialog is open and Etime's
        /// start time is reset. Answering Yes restarts only the polling timer, so the timeout does
        /// not fire again for this run.
        /// </summary>
        private void OnTimeoutEvent(object source, ElapsedEventArgs e)
        {
            bool IsCancel = true;

            if (m_b_flag_running == true)
            {
                if (m_timeoutPrompt == true)
                {
                    if (m_timeoutTimer != null)
                        m_timeoutTimer.Stop();

                    if (m_pollingTimer != null)
                        m_pollingTimer.Stop();

                    m_Hdd.Etime.m_IStartTime = DateTime.Now;
                    string message_0 = "Continue testing?";
                    string message_1 = "Disk: " + m_DeviceCaption + "\n" + "The current " + m_optName + " is taking longer than expected. Do you want to continue?";

                    MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                    System.Windows.Forms.DialogResult result;

                    // Displays the MessageBox.
                    result = System.Windows.Forms.MessageBox.Show(new Form { TopMost = true }, message_1, message_0, buttons);

                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        IsCancel = false;
                    }

                    if (m_pollingTimer != null)
                        m_pollingTimer.Start();
                }
                // Re-checks the running flag because the scan may have finished while the dialog
                // was open. m_bTestHasTimeout makes GetScanResult report TIMEOUT instead of
                // CANCELLED.
                if (IsCancel == true && m_b_flag_running == true)
                {
                    m_bTestHasTimeout = true;
                    this.CancelScan();
                }
            }
        }

        /// <summary>
        /// The running-flag check ensures only the first completion handled here does the work;
        /// later calls return immediately. It stops the timers, clears running, sets has-run and
        /// waits one second before reading the native result.
        /// </summary>
        private void GetScanResult()
        {
            IntPtr value1 = IntPtr.Zero;
            float progress1 = 0;
            Log.i("[SurfaceScan] GetScanResult: start to get the scan result");

            if (m_b_flag_running == false)
                return;
            Log.i("[SurfaceScan] GetScanResult: running flag is " + m_b_flag_cancel);

            try
            {
                Log.i("[SurfaceScan] Now we want to stop and delete timer for device " + m_DeviceName);
                this.StopTimer();
            }
            catch (Exception e)
            {
                Log.e("[SurfaceScan] Cannot delete the polling timer", e);
            }

            m_b_flag_running = false;
            m_b_flag_hasrun = true;
            Log.i("[SurfaceScan] GetScanResult: reset the running flag to : " + m_b_flag_running + "and has run flag to " + m_b_flag_hasrun);
            Thread.Sleep(1 * 1000);

            try
            {
                value1 = GetResult((System.UInt32)m_ulDiskID, ref progress1, ref m_elapsedTime);
            }
            catch (Exception e)
            {
                Log.e("[SurfaceScan] GetScanResult failed to get the result state of device :" + m_ulDiskID, e);
            }

            // If GetResult threw, value1 is still IntPtr.Zero and PtrToStringAnsi returns null, so
            // m_resultlog becomes null.
            m_resultlog = Marshal.PtrToStringAnsi(value1);
            Log.i("[SurfaceScan] GetScanResult: check the _progress flag: " + progress1);

            // The float status is compared with the enum codes. For example, -3 becomes CANCELLED,
            // or TIMEOUT when the timeout handler caused the cancel, and -10 becomes
            // BADBLOCK_NOTREACHETHRESHOLD. Any value not listed, including a non-negative one,
            // ends as PASS.
            if (progress1 == (float)ENUM_SCANFUNCRETURN.FUNRETURNCODE_CANCEL)
            {
                if (!m_bTestHasTimeout) // default: false
                {
                    m_state = ENUM_SCANRESULTSTATE.SCANRESULT_CANCELLED;
                    m_b_flag_cancel = true;
                }
                else
                {
                    m_state = ENUM_SCANRESULTSTATE.SCANRESULT_TIMEOUT;
                    m_b_flag_cancel = true;
                }
            }
            else if (progress1 == (float)ENUM_SCANFUNCRETURN.FUNFUNRETURNCODE_BADBLOCK)
            {
                m_state = ENUM_SCANRESULTSTATE.SCANRESULT_BADBLOCK;
            }
            else if (progress1 == (float)ENUM_SCANFUNCRETURN.FUNRETURNCODE_BADBLOCK_NOTREACHETHRESHOLD)
            {
                m_state = ENUM_SCANRESULTSTATE.SCANRESULT_BADBLOCK_NOTREACHETHRESHOLD;
            }
            else if (progress1 == (float)ENUM_SCANFUNCRETURN.FUNRETURNCODE_GETADDR)
            {
                m_state = ENUM_SCANRESULTSTATE.SCANRESULT_GETADDR;
            }
            else if (progress1 == (float)ENUM_SCANFUNCRETURN.FUNRETURNCODE_GETDISKHANDLE)
            {
                m_state = ENUM_SCANRESULTSTATE.SCANRESULT_GETDISKHANDLE;
            }
            else if (progress1 == (float)ENUM_SCANFUNCRETURN.FUNRETURNCODE_NOTENOUGHMEM)
            {
                m_state = ENUM_SCANRESULTSTATE.SCANRESULT_NOTENOUGHMEM;
            }
            else if (progress1 == (float)ENUM_SCANFUNCRETURN.FUNRETURNCODE_NOTSTART)
            {
                m_state = ENUM_SCANRESULTSTATE.SCANRESULT_NOTSTART;
            }
            else
            {
                m_state = ENUM_SCANRESULTSTATE.SCANRESULT_PASS;
            }

            FinishScanEvent(m_optName);
        }

        private void OnPollingEvent(object source, ElapsedEventArgs e)
        {
            Int64 curScanPos = 0;
            float progress1 = 0.0f;

            if (m_b_flag_running == false)
                return;

            curScanPos = GetCurPos(m_ulDiskID);
            // The Int64 progress from the native library is stored as a float, so negative status
            // codes stay negative here.
            progress1 = GetProgress(m_ulDiskID);

            // Polling progress
           //drawing the UI progress bar
            if(progress1 >= 0 && progress1 < 100)
            {
                // Example: with a last sent value of 10, a reading of 11 is not sent because the
                // difference is not greater than 1, while 12 is sent and becomes the new
                // m_progress.
                if (((double)(progress1 - m_progress)) > 1)
                { 
                // Send progress event
                Log.d("[SurfaceScan]: " + m_DeviceName + " - " + m_optName + " - " +
                        "Send progress event to UI. current progress: " + progress1 + ", " +
                        "current position = " + curScanPos);

                SendProgressEvent(progress1, "testing", TestProgressEventArgs.TestStatus.Testing);

                m_progress = progress1;
                }
            }
            else
            {
                // Get the scanning result
                Log.d("[SurfaceScan]: " + m_DeviceName + " - " + m_optName + " - " +
                    "Polling the progress: test complete" +
                    curScanPos);
                Log.d("[SurfaceScan]: " + m_DeviceName + " - " + m_optName + " - " +
                    "Polling the progress: current position = " +
                    curScanPos);
                Log.d("[SurfaceScan]: " + m_DeviceName + " - " + m_optName + " - " +
                    "Polling the progress: progress = " +
                    progress1);

                // A reading of 100 or more, or any negative status code, is treated as the end of
                // the scan.
                GetScanResult();
            }
        }

        /// <summary>
        /// Shifts the high half up 32 bits and ORs in the masked low half. For example, high 1 and
        /// low 5 give 4,294,967,301, while high -1 and low 0xFFFFFFFF give -1.
        /// </summary>
        public void CombineInt64(Int32 _varHigh, UInt32 _varLow, ref Int64 _var1)
        {
            // Combine to  long
            _var1 = ((System.Int64)_varHigh << 32) | ((System.Int64)_varLow & 0xffffffff);
        }

        /// <summary>
        /// Inverse of CombineInt64. The low half keeps the bottom 32 bits and the arithmetic shift
        /// keeps the sign in the high half, so -1 splits into high -1 and low 4,294,967,295.
        /// </summary>
        public void SplitInt64(Int64 _var1, ref Int32 _varHigh, ref UInt32 _varLow)
        {
            // Split to  int and uint
            _varLow = (UInt32)(_var1);
            _varHigh = (Int32)(_var1 >> 32);
        }

        /// <summary>
        /// Reads the disk's address limit into m_maxPos and returns it. On a non-OK status it
        /// returns -1 and also clears the running flag, sets the GETADDR state and stores a failure
        /// log for GetResultState.
        /// </summary>
        public Int64 GetEndAddress()
        {
            string str1 = string.Empty;
            Int32 retval_status = 0;

            Int32 _varHigh = 0;
            UInt32 _varLow = 0;


            retval_status = GetAddressLimit(m_ulDiskID, ref _varHigh, ref _varLow);
            CombineInt64(_varHigh, _varLow, ref m_maxPos);
            if (retval_status != (int)ENUM_SCANFUNCRETURN.FUNRETURNCODE_OK)
            {
                str1 = str1 + "\nError when call GetAddressLimit";
                m_maxPos = -1;
            }
            else
            {
                str1 = str1 + "\nMax address is " + m_maxPos;
            }
            Log.d(str1);

            if (retval_status != (int)ENUM_SCANFUNCRETURN.FUNRETURNCODE_OK)
            {
                m_b_flag_running = false;
                m_state = ENUM_SCANRESULTSTATE.SCANRESULT_GETADDR;
                m_resultlog = "\nFailed to initialize the scan function";
            }
            return m_maxPos;
        }

        /// <summary>
        /// Resets the counters, flags and log for a new run, stores the parameters and reports 0%
        /// progress. It returns false only when an exception is thrown during setup or the native
        /// call; the scan outcome itself arrives through polling and GetResultState.
        /// </summary>
        public bool Scan(long _llstartAdd, long _llendAdd, int _dwBlockSize, long _dwStopThreash, long _dwSeekTimes)
        {
            uint retval_status;
            string str1 = string.Empty;
            m_b_flag_cancel = false;
            m_b_flag_running = true;
            m_b_flag_hasrun = true;
            m_state = ENUM_SCANRESULTSTATE.SCANRESULT_RUNNING;
            m_resultlog = "";
            m_maxPos = -1;
            m_progress = 0f;
            m_elapsedTime = 0f;
            m_iNumBadBlock = 0;

            //set global variables
            m_dwBlockSize = _dwBlockSize;
            m_llstartAdd = _llstartAdd;
            m_llendAdd = _llendAdd;
            m_dwStopThreash = _dwStopThreash;
            m_dwSeekTimes = _dwSeekTimes;

            try
            {
                //send progress event
                Log.d("Set the progress and state into Testing");
                SendProgressEvent(0, "Scan the disk", TestProgressEventArgs.TestStatus.Testing);

                Log.d("[Surface] Scan(): The block size = " + m_dwBlockSize);
                Log.d("[Surface] Scan(): The start address of scanning = " + m_llstartAdd);
                Log.d("[Surface] Scan(): The end address of scanning = " + m_llendAdd);
                Log.d("[Surface] Scan(): The quick scan threashold = " + m_dwStopThreash);
                Log.d("[Surface] Scan(): the seek times = " + m_dwSeekTimes);

                Int32 _varHigh = 0;
                Int32 _varHigh2 = 0;
                Int32 _varHigh3 = 0;

                UInt32 _varLow = 0;
                UInt32 _varLow2 = 0;
                UInt32 _varLow3 = 0;


                // The split halves of m_maxPos are overwritten by GetAddressLimit, and m_maxPos is
                // then rebuilt from the returned halves.
                SplitInt64(m_maxPos, ref _varHigh3, ref _varLow);
                GetAddressLimit(m_ulDiskID, ref _varHigh3, ref _varLow);
                CombineInt64(_varHigh3, _varLow, ref m_maxPos);

                SplitInt64(m_llstartAdd, ref _varHigh, ref _varLow2);
                SplitInt64(m_llendAdd, ref _varHigh2, ref _varLow3);

                Log.d("[Surface] Scan(): The maximum address of the disk is " + m_maxPos);

                Log.d("[Surface] Scan(): The max position (high part) = " + _varHigh3);
                Log.d("[Surface] Scan(): The max position (lower part) = " + _varLow);
                Log.d("[Surface] Scan(): The address limit (high part) = " + _varHigh3);
                Log.d("[Surface] Scan(): The address limit (lower part) = " + _varLow);

                Log.d("[Surface] Scan(): The start address (high part) = " + _varHigh);
                Log.d("[Surface] Scan(): The start address (lower part) = " + _varLow2);
                Log.d("[Surface] Scan(): The end address (high part) = " + _varHigh2);
                Log.d("[Surface] Scan(): The end address (lower part) = " + _varLow3);

                // The timers start before SurfaceCheck, so polling and the timeout are armed while
                // the native call runs.
                StartTimer();
                retval_status = SurfaceCheck(m_ulDiskID, m_dwBlockSize, _varHigh, _varLow2, _varHigh2,
                    _varLow3, m_dwStopThreash, ref _varHigh3, (uint)m_type_scan, _dwSeekTimes);
            }
            catch (Exception ex)
            {
                Log.d(ex.Message + "\r\n");
                return false;
            }

            return true;
        }

        public void SurfaceScanProgress(UInt64 _ulDiskIdx, Int64 _curScanPos)
        {
            string strlog = "\n[Progress]" + "\nDiskIdx = " + _ulDiskIdx + "\n" + "current Pos: " + _curScanPos;
            // Position relative to the stored range. For example, start 0, end 1,000,000 and
            // position 250,000 give 25. When end equals start, float division yields infinity or
            // NaN instead of throwing.
            float progress = (float)((float)(_curScanPos - m_llstartAdd) / (float)(m_llendAdd - m_llstartAdd)) * 100;
            SendProgressEvent(progress, strlog, TestProgressEventArgs.TestStatus.Testing);
            Log.d(strlog);
        }

        /// <summary>
        /// Records the bad block count and the elapsed milliseconds as the final values. A cancel
        /// requested through m_b_flag_cancel overrides the count and stores
        /// ADUtils.CANCELLED_BY_USER as the log.
        /// </summary>
        public void SurfaceScanResult(UInt64 _ulDiskIdx, Int64 _iNumBadBlock, Int64 _elapsedTime, string _strlog)
        {
            string strlog = "\n[Result]" +
                "\nDiskIdx = " + _ulDiskIdx +
                "\nNumber of bad block " + _iNumBadBlock +
                "\nelapsed time: " + _elapsedTime + "ms" +
                "\nlog:\n" + _strlog;
            Log.d(strlog);

            m_b_flag_running = false;
            m_b_flag_hasrun = true;
            m_iNumBadBlock = _iNumBadBlock;
            m_elapsedTime = _elapsedTime;

            if (m_b_flag_cancel)
            {
                m_state = ENUM_SCANRESULTSTATE.SCANRESULT_CANCELLED;
                m_resultlog = ADUtils.CANCELLED_BY_USER;
            }
            else
            {
                // A zero or negative bad block count is treated as a pass; a positive count is a
                // bad block result and keeps the native log.
                if (_iNumBadBlock <= 0)
                {
                    m_state = ENUM_SCANRESULTSTATE.SCANRESULT_PASS;
                }
                else
                {
                    m_state = ENUM_SCANRESULTSTATE.SCANRESULT_BADBLOCK;
                    m_resultlog = _strlog;
                }
            }
        }

        /// <summary>
        /// Only writes the native log message to the debug log; no scan state changes.
        /// </summary>
        public void SurfaceScanLog(UInt64 _ulDiskIdx, string _strlog)
        {
            string strlog = "\n[Log]" +
               "\nDiskIdx = " + _ulDiskIdx +
               "\nlog:\n" + _strlog;
            Log.d(strlog);
        }

        /// <summary>
        /// The stored log is copied only when the caller passes a non-null string, so passing null
        /// leaves it null. The bad block count and elapsed time are always copied out.
        /// </summary>
        public ENUM_SCANRESULTSTATE GetResultState(ref string str_log, ref long iNumBadBlock, ref float elapsedTime)
        {
            if (str_log != null)
            {
                str_log = m_resultlog;
            }

            iNumBadBlock = m_iNumBadBlock;
            elapsedTime = m_elapsedTime;

            return m_state;
        }
        #endregion
    }
}
