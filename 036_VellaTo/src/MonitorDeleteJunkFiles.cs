using System;
using System.Collections.Generic;
using System.Timers;
using LogDebug;
using static Monitor_daNetLib4.MonitorEnums;
using MonitorControlLib;
using Alririo.CareCenter.ACCTuneUpPlg;
using Alririo.CareCenter.ACCNotifyShow;
using FullScreenDetector;

namespace VellaTo
{
    /// <summary>
    /// This is a monitor object extended from IMonitorObject class
    /// type is always be 'MonitorObject'
    /// </summary>
    class MonitorDeleteJunkFiles : IMonitorObject
    {
        private static string CLASSNAME = "[MonitorDeleteJunkFiles]";

        //System read from registry values
        public int _scanInterval = 7200000;
        public int _notifyPercent = 10;

        /// <summary>
        /// Registry value names; the clean switches hold "Enable" or "Disable", as 005's settings
        /// page writes them.
        /// </summary>
        public string _NotifyInterval_second = "NotifyInterval_second";
        public string _NotifyPercent = "NotifyPercent";
        public string _CleanRecycleBin = "CleanRecycleBin";
        public string _CleanTempFolder = "CleanTempFolder";
        public string _CleanBrowserCache = "CleanBrowserCache";

        private System.Timers.Timer _scanTimer;

        /// <summary>
        /// Update content in notification
        /// If you need to refresh at monitor's roll
        /// </summary>
        /// <returns></returns>
        public override bool UpdateMonitor()
        {
            return true;
        }

        /// <summary>
        /// Start monitoring
        /// </summary>
        /// <returns></returns>
        public override bool StartMonitor()
        {
            object interval = null;
            _valueLists.TryGetValue(_NotifyInterval_second, out interval);
            if (interval != null)
                _scanInterval = (int)interval;

            _scanTimer = new System.Timers.Timer(_scanInterval);
            _scanTimer.Elapsed -= new ElapsedEventHandler(TriggerDeleteJunkFiles);
            _scanTimer.Elapsed += new ElapsedEventHandler(TriggerDeleteJunkFiles);
            _scanTimer.Start();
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
                _scanTimer.Elapsed -= new ElapsedEventHandler(TriggerDeleteJunkFiles);
                _scanTimer.Stop();
            }
            return true;
        }

        /// <summary>
        /// Acts once when system-drive free space falls below NotifyPercent: smart-tune mode cleans,
        /// notify mode only warns. Then the monitor stops until restarted.
        /// </summary>
        private void TriggerDeleteJunkFiles(object sender, ElapsedEventArgs e)
        {
            if (CFullScreenDetector.Instance.CurrentAppFullScreenOnMainDisplay())
            {
                return;
            }
            if (!IsTestMode())
            {
                if (DetectIdle.Inst.GetSysLoadingStatus() == SystemLoadingStatus.Busy)
                {
                    return;
                }
            }
            int percent = SmartTuneUpUtilities.GetSystemFreeSpacePercent();
            object notifyPercent = null;
            _valueLists.TryGetValue(_NotifyPercent, out notifyPercent);
            if (notifyPercent != null)
                _notifyPercent = (int)notifyPercent;

            if (percent >= _notifyPercent && !IsTestMode())
            {
                return;
            }
            if (IsSmartTuneMode())
            {
                SmartTuneOnly();
            }
            else if (IsNotifyMode())
            {
                NotifyOnly();
            }
            this.StopMonitor();
        }

        private void NotifyOnly()
        {
            string title = StringTable.Instance._NotifyTitle;
            string message = StringTable.Instance._Notify_DJFLackSpace;
            ShowNotify(title, message, NPI_BalloonClick, NPI_ToastClick);
            LogHistory.In(StringTable.Instance._AutoPerformanceWarning, message, "TuneUp", true, LogHistory.iconImg.JunkFile);
        }

        private void SmartTuneOnly()
        {
            bool recycleBin = IsCleanItemEnable(_CleanRecycleBin);
            bool tempFolder = IsCleanItemEnable(_CleanTempFolder);
            bool browserCache = IsCleanItemEnable(_CleanBrowserCache);
            if (!recycleBin && !tempFolder && !browserCache)
            {
                Log.i(CLASSNAME + " Nothing selected to clean.");
                return;
            }

            string title = StringTable.Instance._SmartTuneTitleWithProductName;
            ShowNotify(title, StringTable.Instance._SmartTune_DJFStart, NPI_BalloonClick, NPI_ToastClick);
            List<string> cleanedItems = new List<string>();
            // 005's junk page keeps its clean button off while this runs and reloads the sizes after.
            MonitorIsRunning();
            try
            {
                if (recycleBin && CleanJunkFileManager.Instance.CleanRecycleBin())
                    cleanedItems.Add(StringTable.Instance._SmartTune_DJFRecyclebin);
                if (tempFolder && CleanJunkFileManager.Instance.CleanTempFolder())
                    cleanedItems.Add(StringTable.Instance._SmartTune_DJFTempraryFile);
                if (browserCache && CleanJunkFileManager.Instance.ClearBrowserCache())
                    cleanedItems.Add(StringTable.Instance._SmartTune_DJFBrowserCache);
            }
            catch (Exception ex)
            {
                Log.e(CLASSNAME + " Clean junk files failed.", ex);
            }
            MonitorIsNotRunning();
            string message = StringTable.Instance._SmartTune_DJFDone + " " + string.Join(", ", cleanedItems);
            ShowNotify(title, message, NPI_BalloonClick, NPI_ToastClick);
            LogHistory.In(StringTable.Instance._SmartTuneTitleWithoutProductName, message, "TuneUp", true, LogHistory.iconImg.JunkFile);
        }

        /// <summary>
        /// Read from the registry on each run, so a switch changed on the settings page counts at
        /// once. Only the exact text "Enable" turns an item on; a missing value is off.
        /// </summary>
        private bool IsCleanItemEnable(string _itemName)
        {
            object value = _dataHelper.GetRegistryKeyValue(_monitorName, _itemName);
            return value != null && value.ToString().Equals(MonitorStatus.Enable.ToString());
        }

        private void NPI_BalloonClick(object sender, EventArgs e)
        {
            LaunchMain();
        }

        private void NPI_ToastClick(object sender, EventArgs e)
        {
            LaunchMain();
        }
    }
}
