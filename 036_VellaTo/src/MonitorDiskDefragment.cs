/*
 * Decides when to defragment or flag the non-SSD drives, runs defrag.exe on them, and reports
 * progress through registry values and notifications. StartMonitor drops the drives listed in the
 * SSDList value and builds the comma-joined drive text. If the last recorded action is at least
 * seven days old, it starts a short first timer; a session unlock can start that timer the same
 * way. Each tick goes through TriggerDiskOptimize, which switches to the long interval after the
 * first short tick, bails out on full-screen, busy or UI-executing states, and acts only when
 * system free space is below NotifyPercent. In smart-tune mode it defragments every drive in turn,
 * and in notify mode it only shows a notification; both record the time under LastActionTime and
 * then stop the timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using System.Management;
using Microsoft.Win32;
using LogDebug;
using System.Security;
using Alririo.CareCenter.HDDType;
using static Monitor_daNetLib4.MonitorEnums;
using MonitorControlLib;
using ACCPipes;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCNotifyShow;
using FullScreenDetector;

namespace VellaTo
{
    /// <summary>
    /// This is a monitor object extended from IMonitorObject class
    /// type is always be 'MonitorObject'
    /// </summary>
    class MonitorDiskDefragment : IMonitorObject
    {
        private static string CLASSNAME = "[MonitorDiskDefragment]";

        //System read from registry values
        public int _scanInterval = 7200000;
        /// <summary>
        /// First-tick delay used by ChangeInterval_Short: 10 minutes, or 1 minute in test mode.
        /// </summary>
        public int _firstScanInterval = 10 * 60 * 1000;
        public int _notifyPercent = 10;

        public string _NotifyInterval_second = "NotifyInterval_second";
        public string _NotifyPercent = "NotifyPercent";
        public string _LastActionTime = "LastActionTime";
        /// <summary>
        /// Layout of the LastActionTime string; GetLastRunTime parses with the same pattern, so the
        /// two must change together.
        /// </summary>
        public string _formatString = "yyyyMMddHHmmss";

        private string _NotifyTitle = string.Empty;
        private string _NotifyContent = string.Empty;
        private string _NotifyAutoPerformanceWarning = string.Empty;
        private string _SmartTuneTitle = string.Empty;
        private string _SmartTuneLogTitle = string.Empty;
        private string _SmartTuneStart = string.Empty;
        private string _SmartTuneDone = string.Empty;
        private string _StringDrives = string.Empty;
        private System.Timers.Timer _scanTimer;
        static string _str_SystemDrive = string.Empty;

        /// <summary>
        /// Drives to process, filled in the constructor and trimmed by FilterSSD when StartMonitor
        /// runs.
        /// </summary>
        public  List<MyDiskInfo> _monitorDefragmentList;
        static string exeDefrag = "defrag.exe";
        /// <summary>
        /// True while the short first-tick timer is active; the next tick switches to the long
        /// timer.
        /// </summary>
        bool intervalShort = false;
        /// <summary>
        /// One instance shared by every Optimize call and reused for each drive in turn.
        /// </summary>
        System.Diagnostics.Process myProcess;
        /// <summary>
        /// 1 while a smart-tune defragmentation pass is in progress, so overlapping ticks skip it.
        /// </summary>
        private int _optimizing = 0;


        public MonitorDiskDefragment()
        {
            LogDebug.Log.i(CLASSNAME + " Start.");
            if (_monitorDefragmentList == null)
            {
                _monitorDefragmentList = new List<MyDiskInfo>();
            }

            _monitorDefragmentList = SmartTuneUpUtilities.GetDriveInfo();
            // Remove(2) keeps the first two characters of the root, so a root of C:\ becomes C:.
            _str_SystemDrive = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)).Remove(2);
            _NotifyTitle = StringTable.Instance._NotifyTitle;
            _NotifyContent = StringTable.Instance._Notify_DD_fragment;
            _NotifyAutoPerformanceWarning = StringTable.Instance._AutoPerformanceWarning;
            _SmartTuneTitle = StringTable.Instance._SmartTuneTitleWithProductName;
            _SmartTuneLogTitle = StringTable.Instance._SmartTuneTitleWithoutProductName;
            _SmartTuneStart = StringTable.Instance._SmartTune_DD_Start;
            _SmartTuneDone = StringTable.Instance._SmartTune_DD_Done;
            // Registers OnSessionChange so that an unlock can restart the short timer once the
            // last action is old enough.
            MonitorControlLib.MonitorSystemSessionChange.Instance.AddChangeCallBack(OnSessionChange);
            LogDebug.Log.i(CLASSNAME + " End.");


        }

        /// <summary>
        /// Builds _StringDrives for the %drive% token by turning each name such as C: into C, and
        /// then trimming the last comma. For example, C: and D: give C,D, with length 4, and
        /// Remove(3) leaves C,D. The length count relies on each DiskName being two characters.
        /// </summary>
        private void ContrustFinishedContent()
        {
            int length = 0;
            foreach (MyDiskInfo driver in _monitorDefragmentList)
            {
                _StringDrives = _StringDrives + driver.DiskName.Replace(":", ",");
                length = length + 2;
            }
            _StringDrives = _StringDrives.Remove(length - 1);
        }

        /// <summary>
        /// Drops drives whose DiskName exactly matches an entry of the comma-separated SSDList
        /// value; a space after a comma prevents a match. With no value, nothing is filtered, and
        /// an exception leaves the list unchanged because it is replaced only at the end.
        /// </summary>
        private void FilterSSD(ref List<MyDiskInfo> _monitorDefragmentList)
        {
            object ssds = _dataHelper.GetRegistryKeyValue(_monitorName, "SSDList");
            if (ssds == null)
            {
                return;
            }
            try
            {
                String[] drivers = ssds.ToString().Split(',');
                if (drivers.Length == 0)
                {
                    return;
                }
                List<MyDiskInfo> efragmentable = new List<MyDiskInfo>();
                bool isdefragmentable;
                foreach (MyDiskInfo driver in _monitorDefragmentList)
                {
                    isdefragmentable = true;
                    for (int i = 0; i < drivers.Length; i++)
                    {
                        if (driver.DiskName.Equals(drivers[i]))
                        {
                            isdefragmentable = false;
                        }
                    }
                    if (isdefragmentable)
                    {
                        efragmentable.Add(driver);
                    }
                }
                _monitorDefragmentList = efragmentable;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only a session unlock matters; if seven days have passed since the last action, the
        /// short timer is started and replaces any timer that is running.
        /// </summary>
        private void OnSessionChange(SessionSwitchEventArgs e)
        {
            SessionSwitchReason reason = e.Reason;
            if (reason == SessionSwitchReason.SessionUnlock)
            {
                if (LastActionOver7days())
                {
                    ChangeInterval_Short();
                }
            }
        }

        /// <summary>
        /// Start monitoring
        /// </summary>
        /// <returns></returns>
        public override bool StartMonitor()
        {
            try
            {
                FilterSSD(ref _monitorDefragmentList);
                ContrustFinishedContent();
                foreach (MyDiskInfo drv in _monitorDefragmentList)
                {
                    // Marks each remaining drive false under the AllDrivesDefragment name;
                    // Optimize sets this per-drive flag while defrag runs, and CheckDriveExecuting
                    // reads it.
                    _dataHelper.UpdateValue(Monitor_daNetLib4.MonitorEnums.MonitorObjectNames.AllDrivesDefragment.ToString(), drv.DiskName, "false");
                }
                // If the last action is not old enough, no timer starts here; OnSessionChange can
                // start one later.
                if (LastActionOver7days())
                {
                    // Set scan interval to shorter
                    ChangeInterval_Short();
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// This is a router to routing monitoring process.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TriggerDiskOptimize(object sender, System.Timers.ElapsedEventArgs e)
        {           
            // The first tick after a short interval swaps in the long-interval timer, which drives
            // all later ticks.
            if(intervalShort)
                ChangeInterval_Long();
            
            // An empty list or a UI that reports it is executing ends the timer. The full-screen
            // and busy checks below only skip this tick and leave the timer running.
            if (_monitorDefragmentList.Count == 0)
            {
                this.StopMonitor();
                return;
            }
            if (IsUIExecuting() == true)
            {
                this.StopMonitor();
                return;
            }
            if (CFullScreenDetector.Instance.CurrentAppFullScreenOnMainDisplay())
            {
                return;
            }
            // In test mode the load check is skipped.
            if (!IsTestMode())
            {
                if (DetectIdle.Inst.GetSysLoadingStatus() == SystemLoadingStatus.Busy)
                {
                    return;
                }
            }
            // Only the low-free-space case reaches the action below; otherwise the drives are
            // analyzed and the tick returns with the timer still running.
            bool shouldStop = false;
            bool space = false;
            space = IsSystemSpaceLassThanValue();
            if (space)
            {
                shouldStop = true;
            }
            if (!shouldStop)
            {
                IsNeedOptimize(_monitorDefragmentList);
            }
            if (!shouldStop)
            {
                return;
            }
            if (IsSmartTuneMode())
            {
                // Elapsed can run on several pool threads at once, so this flag lets one tick
                // defragment while an overlapping tick returns; the finally block clears it even
                // if SmartTuneOnly throws.
                if (Interlocked.CompareExchange(ref _optimizing, 1, 0) != 0)
                {
                    return;
                }
                try
                {
                    SmartTuneOnly();
                }
                finally
                {
                    Interlocked.Exchange(ref _optimizing, 0);
                }
            }
            else if (IsNotifyMode())
            {
                NotifyOnly();
            }
            // Both paths end the timer, so a new run needs StartMonitor, or an unlock after seven
            // days.
            this.StopMonitor();
            return;
        }

        private void NotifyOnly()
        {
            // Recording the time first restarts the seven-day wait counted by LastActionOver7days.
            WriteLastRunTime(DateTime.Now);
            string _message = _NotifyContent.Replace("%drive%", _StringDrives);
            ShowNotify(_NotifyTitle, _message, Notify_BalloonClick, Notify_ToastClick);

            LogHistory.In(_NotifyAutoPerformanceWarning, _message, "TuneUp", true, LogHistory.iconImg.DiskDefrag);
            MonitorPlugin._ga.SendData(GADefine.ActionName.SMARTTUNE_POPUP, GADefine.ActionValue.SMARTTUNE_DISK_NEEDED_TO_BE_DEFRAGMENTED);
        }

        /// <summary>
        /// Shows a start notice, records the time, defragments the drives one after another, then
        /// shows and logs a done notice. Each Optimize call waits for defrag.exe to exit and then
        /// sleeps 3 seconds, so this method holds the timer thread for the whole run.
        /// </summary>
        private void SmartTuneOnly()
        {
            string smartTuneMessage = this._SmartTuneStart.Replace("%drive%", _StringDrives);
            ShowNotify(_SmartTuneTitle, smartTuneMessage, Smart_BalloonClick, Smart_ToastClick);
            MonitorPlugin._ga.SendData(GADefine.ActionName.SMARTTUNE_POPUP, GADefine.ActionValue.SMARTTUNE_DISK_DEFRAG_START_RUNNING);
            WriteLastRunTime(DateTime.Now);
            foreach (MyDiskInfo driver in _monitorDefragmentList)
            {
                Optimize(driver.DiskName);
            }
            string message = this._SmartTuneDone.Replace("%drive%", _StringDrives);
            ShowNotify(_SmartTuneTitle, message, Smart_BalloonClick, Smart_ToastClick);
            LogHistory.In(_SmartTuneLogTitle, message, "TuneUp", true, LogHistory.iconImg.DiskDefrag);
        }

        /// <summary>
        /// True only when a NotifyPercent value exists and the free percentage of the system drive
        /// is below it; for example, 8 against 10 gives true, while 10 against 10 gives false.
        /// </summary>
        private bool IsSystemSpaceLassThanValue()
        {
            bool result = false;
            int sPortion = SmartTuneUpUtilities.GetSystemFreeSpacePercent();
            object notifyPercent = null;
            if (_valueLists.TryGetValue(_NotifyPercent, out notifyPercent) && notifyPercent != null)
            {
                // Cast assumes the stored value is a boxed int, as registered with
                // RegistryValueType.toInteger.
                if (sPortion < (int)notifyPercent)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the UIExecuting flag under the AllDrivesDefragment name; true in any letter case
        /// counts, and a missing value means false.
        /// </summary>
        private bool IsUIExecuting()
        {
            bool result = false;
            string vall = (string)this._dataHelper.GetRegistryKeyValue(Monitor_daNetLib4.MonitorEnums.MonitorObjectNames.AllDrivesDefragment.ToString(), "UIExecuting");
            if (vall != null && vall.ToLower().Equals("true"))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Stops the current timer before creating a new one, so the old timer no longer raises
        /// ticks. The stored interval is read as milliseconds, and test mode forces 15 minutes.
        /// </summary>
        public void ChangeInterval_Long()
        {
            StopMonitor();
            object interval = null;
            _valueLists.TryGetValue(_NotifyInterval_second, out interval);
            if (interval != null)
                _scanInterval = (int)interval;
            intervalShort = false;
            if (IsTestMode())
            {
                _scanInterval = 15 * 60 * 1000;
            }
            _scanTimer = new System.Timers.Timer(_scanInterval);
            _scanTimer.Elapsed -= new ElapsedEventHandler(TriggerDiskOptimize);
            _scanTimer.Elapsed += new ElapsedEventHandler(TriggerDiskOptimize);
            _scanTimer.Start();
        }

        /// <summary>
        /// Same replacement as ChangeInterval_Long, but it uses _firstScanInterval and sets
        /// intervalShort so that the first tick switches back to the long timer.
        /// </summary>
        public void ChangeInterval_Short()
        {
            StopMonitor();
            intervalShort = true;
            if (IsTestMode())
            {
                _firstScanInterval = 1 * 60000;
            }
            _scanTimer = new System.Timers.Timer(_firstScanInterval);
            _scanTimer.Elapsed -= new ElapsedEventHandler(TriggerDiskOptimize);
            _scanTimer.Elapsed += new ElapsedEventHandler(TriggerDiskOptimize);
            _scanTimer.Start();
        }


        /// <summary>
        /// With no stored time, GetLastRunTime returns the default DateTime, so the result is true.
        /// Otherwise, an action eight days ago puts the next time one day in the past, which gives
        /// true. In test mode the window is one hour.
        /// </summary>
        private bool LastActionOver7days()
        {
            bool result = false;
            DateTime now = DateTime.Now;
            DateTime nextRunTime;
            DateTime lastRunTime = GetLastRunTime();
            nextRunTime = lastRunTime.AddDays(7);
            if (IsTestMode())
            {
                nextRunTime = GetLastRunTime().AddHours(1);
            }
            if (DateTime.Compare(now, nextRunTime) >= 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Parses LastActionTime with the fixed pattern and the invariant culture; a string that
        /// does not fit the pattern makes ParseExact throw to the caller.
        /// </summary>
        private DateTime GetLastRunTime()
        {
            DateTime lastrun = new DateTime();
            string regTime = (string)this._dataHelper.GetRegistryKeyValue(this._monitorName.ToString(), this._LastActionTime);
            if (regTime != null)
            {
                lastrun = DateTime.ParseExact(regTime, _formatString, System.Globalization.CultureInfo.InvariantCulture);
            }
            return lastrun;
        }

        /// <summary>
        /// Writes the local time in the pattern that GetLastRunTime parses.
        /// </summary>
        private void WriteLastRunTime(DateTime _time)
        {
            string timeString = _time.ToString(_formatString);
            _dataHelper.UpdateValue(_monitorName, _LastActionTime, timeString);
        }

        /// <summary>
        /// Update content in notification
        /// If you need to refresh at monitor's roll
        /// </summary>
        /// <returns></returns>
        public override bool UpdateMonitor()
        {
            // The new values in _valueLists are read where they are next used.
            return true;
        }

        /// <summary>
        /// Stop monitoring, call this before exit from main proc
        /// </summary>
        /// <returns></returns>
        public override bool StopMonitor()
        {
            if (_scanTimer != null)
            {
                _scanTimer.Elapsed -= new ElapsedEventHandler(TriggerDiskOptimize);
                _scanTimer.Stop();
            }

            return true;
        }

        /// <summary>
        /// Runs defrag.exe hidden, with the drive as its only argument, and blocks until it exits.
        /// Around the run it sets the drive flag to true and then false, and passes a DEFRAGMENTING
        /// status and then a READY status to MonitorIsRunning and MonitorIsNotRunning. The 3-second
        /// sleep falls between the flag reset and the READY call, and any exception is swallowed.
        /// </summary>
        public void Optimize(string drive)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(exeDefrag);
                startInfo.Arguments = drive;
                if (myProcess == null)
                {
                    myProcess = new System.Diagnostics.Process();
                }
                myProcess.StartInfo = startInfo;
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                //Write Status to Reg
                DiskStatus_forUI UIShowStatus = new DiskStatus_forUI();
                UIShowStatus._diskName = drive;
                UIShowStatus._status = DefragStatus.DEFRAGMENTING.ToString();
                List<Object> StatusArraylist = new List<Object>();
                StatusArraylist.Add(UIShowStatus);
                this._dataHelper.UpdateValue(Monitor_daNetLib4.MonitorEnums.MonitorObjectNames.AllDrivesDefragment.ToString(), drive, "true");
                MonitorIsRunning(StatusArraylist);
                myProcess.Start();
                myProcess.WaitForExit();
                //Write Status to Reg
                DiskStatus_forUI UIShowDoneStatus = new DiskStatus_forUI();
                UIShowDoneStatus._diskName = drive;
                UIShowDoneStatus._status = DefragStatus.READY.ToString();
                List<Object> DoneStatusArraylist = new List<Object>();
                DoneStatusArraylist.Add(UIShowDoneStatus);
                this._dataHelper.UpdateValue(Monitor_daNetLib4.MonitorEnums.MonitorObjectNames.AllDrivesDefragment.ToString(), drive, "false");
                //Display process completed for 3s
                Thread.Sleep(3000);
                MonitorIsNotRunning(DoneStatusArraylist);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs an analysis pass on every drive and returns true if any drive reports more than 10
        /// in FragmentedSpace; it keeps analyzing the remaining drives after a match.
        /// </summary>
        private bool IsNeedOptimize(List<MyDiskInfo> _monitorDefragmentList)
        {
            bool result = false;
            foreach (MyDiskInfo driver in _monitorDefragmentList)
            {
                Analyze(driver);
                if (GetFragmentSpace(driver) > 10)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// The /A switch asks defrag.exe to analyze only; the call waits for the process to exit
        /// and swallows failures such as defrag.exe not starting.
        /// </summary>
        public static void Analyze(MyDiskInfo drive)
        {
            try
            {
                string drivelJudge = drive.DiskName + " /A";
                ProcessStartInfo startInfo = new ProcessStartInfo(exeDefrag);
                startInfo.Arguments = drivelJudge;
                using (System.Diagnostics.Process myProcess = new System.Diagnostics.Process())
                {
                    myProcess.StartInfo = startInfo;
                    myProcess.StartInfo.CreateNoWindow = true;
                    myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    myProcess.Start();
                    myProcess.WaitForExit();
                }
            }
            catch (Exception)
            {
            }
        }


        
        /// <summary>
        /// Reads FragmentedSpace from HKLM under the drive's VolumeID. A missing key, a negative
        /// value or any exception, including a value that is not an int, gives 0.
        /// </summary>
        private int GetFragmentSpace(MyDiskInfo driver)
        {
            Object fragmentedValue = null;
            int result = 0;
            string volumeID = driver.VolumeID;
            string regPath = "SOFTWARE\\Microsoft\\Dfrg\\Statistics\\" + volumeID;
            try
            {
                using (RegistryKey testRegKey = Registry.LocalMachine.OpenSubKey(regPath))
                {
                    if (testRegKey != null)
                    {
                        fragmentedValue = testRegKey.GetValue("FragmentedSpace");
                        if ((int)fragmentedValue >= 0)
                        {
                            result = (int)fragmentedValue;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
        /// <summary>
        /// Checks the per-drive flag that Optimize writes, with exact letter case; unlike
        /// IsUIExecuting, it does not lower-case the value.
        /// </summary>
        private bool CheckDriveExecuting(string _driveName)
        {
            bool result = false;
            string vall = (string)this._dataHelper.GetRegistryKeyValue(Monitor_daNetLib4.MonitorEnums.MonitorObjectNames.AllDrivesDefragment.ToString(), _driveName);
            if (vall != null && vall.Equals("true"))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// These notify-mode click handlers differ from the smart-tune ones below only in the
        /// analytics value sent before the main UI opens.
        /// </summary>
        private void Notify_BalloonClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.SMARTTUNE_POPUP, GADefine.ActionValue.SMARTTUNE_DISK_DEFRAG_CLICK_POPUP_AND_OPEN_UI);
            LaunchMain();
        }

        private void Notify_ToastClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.SMARTTUNE_POPUP, GADefine.ActionValue.SMARTTUNE_DISK_DEFRAG_CLICK_POPUP_AND_OPEN_UI);
            LaunchMain();
        }

        private void Smart_BalloonClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.SMARTTUNE_POPUP, GADefine.ActionValue.SMARTTUNE_DISK_DEFRAG_CLICK_SMARTTUNE_POPUP_AND_OPEN_UI);
            LaunchMain();
        }

        private void Smart_ToastClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.SMARTTUNE_POPUP, GADefine.ActionValue.SMARTTUNE_DISK_DEFRAG_CLICK_SMARTTUNE_POPUP_AND_OPEN_UI);
            LaunchMain();
        }
    }
}
