/*
 * Watches free space on the system drive with a repeating timer and raises one low-space
 * notification per start. StartMonitor reads the interval from _valueLists and starts the timer.
 * On each tick, CountingSpacePercent does nothing while a full-screen app is on the main display.
 * Otherwise it compares the free-space percentage with the NotifyPercent value. When free space is
 * lower and notify mode is on, it shows the notification, logs it to history and stops the timer.
 * Clicking the balloon or the toast opens the main UI.
 */
using System;
using System.IO;
using System.Timers;
using System.Management;
using LogDebug;
using System.Security;
using static Monitor_daNetLib4.MonitorEnums;
using MonitorControlLib;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCNotifyShow;
using FullScreenDetector;
namespace VellaTo
{
    /// <summary>
    /// This is a monitor object extended from IMonitorObject class
    /// type is always be 'MonitorObject'
    /// </summary>
    class MonitorCleanDisk : IMonitorObject
    {
        //System read from registry values
        public int _scanInterval = 7200000;
        /// <summary>
        /// Default threshold in percent; each tick overwrites it with the stored NotifyPercent
        /// value when one exists.
        /// </summary>
        public int _notifyPercent = 10;

        /// <summary>
        /// Keys into _valueLists; MonitorPlugin registers the defaults under these same names, so
        /// renaming one means changing both sides.
        /// </summary>
        public string _NotifyInterval_second = "NotifyInterval_second";
        public string _NotifyPercent = "NotifyPercent";

        static string _str_SystemDrive = string.Empty;

        //Display in Notification
        private string _NotifyTitle = string.Empty;
        private string _NotifyContent = string.Empty;
        private System.Timers.Timer _scanTimer;

        public MonitorCleanDisk()
        {
            _str_SystemDrive = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            _NotifyTitle = StringTable.Instance._NotifyTitle;
            _NotifyContent = StringTable.Instance._NotifyCDLackSpace;
        }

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

            // Timer reads the value as milliseconds, so the default 7200000 fires every two hours;
            // AutoReset keeps its default, so ticks repeat until StopMonitor.
            _scanTimer = new Timer(_scanInterval);

            _scanTimer.Elapsed -= new ElapsedEventHandler(CountingSpacePercent);
            _scanTimer.Elapsed += new ElapsedEventHandler(CountingSpacePercent);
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
                _scanTimer.Elapsed -= new ElapsedEventHandler(CountingSpacePercent);
                _scanTimer.Stop();
            }
            return true;
        }

        private void CountingSpacePercent(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (CFullScreenDetector.Instance.CurrentAppFullScreenOnMainDisplay())
            {
                return;
            }
            int percent = SmartTuneUpUtilities.GetSystemFreeSpacePercent();
            object notifyPercent =null;
            _valueLists.TryGetValue(_NotifyPercent, out notifyPercent);
            // The threshold is read again on every tick, so a changed value takes effect without
            // restarting the timer; the cast expects a boxed int.
            if (notifyPercent != null )
                _notifyPercent = (int)notifyPercent;
            
            if (percent < _notifyPercent && this.IsNotifyMode())
            {
                // For example, 7 percent free against a threshold of 10 replaces the 'value' token
                // with 7.
                string msg = _NotifyContent.Replace("'value'", percent.ToString());
                ShowNotify(_NotifyTitle, msg, NPI_BalloonClick, NPI_ToastClick);
                LogHistory.In(_NotifyTitle, msg, "TuneUp", true, LogHistory.iconImg.None);
                // Stopping here limits each StartMonitor call to a single notification.
                this.StopMonitor();
            }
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
