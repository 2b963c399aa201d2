/*
 * Checks how heavily startup apps load the system and shows a notification when the load score is
 * high. It runs no timer. Each StartMonitor call, also reached through UpdateMonitor, does nothing
 * while a full-screen app is on the main display. In notify mode it reloads the startup app list,
 * fills in the current and total loading values, and notifies when the score exceeds 15 or test
 * mode is on. It then calls StopMonitor, which drops the manager and the app collection so that
 * the next call builds them again.
 */
using System;
using System.Collections.ObjectModel;
using System.Timers;
using LogDebug;
using static Monitor_daNetLib4.MonitorEnums;
using MonitorControlLib;
using Alririo.CareCenter.ACCTuneUpPlg;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCNotifyShow;
using FullScreenDetector;

namespace VellaTo
{
    /// <summary>
    /// This is a monitor object extended from IMonitorObject class
    /// type is always be 'MonitorObject'
    /// </summary>
    class MonitorStartUpApps : IMonitorObject
    {
        private static string CLASSNAME = "[MonitorStartUpApps]";
        private StartupPerfManager _pstartupPerfManager = null;
        private ObservableCollection<StartupPerfData> m_pStartupAPPs = null;
        /// <summary>
        /// Kept across calls; StartMonitor overwrites both loading values before it reads the
        /// score.
        /// </summary>
        private StartupLoading m_StartupLoading;

        private int _startupLoading = 0;
        //Display in Notification
        private string _NotifyTitle = string.Empty;
        private string _NotifyContent = string.Empty;
        private string _NotifyAutoPerformanceWarning = string.Empty;

        public MonitorStartUpApps()
        {
            LogDebug.Log.i(CLASSNAME + " Start.");

            _NotifyTitle = StringTable.Instance._NotifyTitle;
            _NotifyContent = StringTable.Instance._NotifySApp;
            _NotifyAutoPerformanceWarning = StringTable.Instance._AutoPerformanceWarning;
            if (_pstartupPerfManager == null)
            {
                _pstartupPerfManager = new StartupPerfManager();
            }
            if (m_pStartupAPPs == null)
            {
                m_pStartupAPPs = new ObservableCollection<StartupPerfData>();
            }
            m_StartupLoading = new StartupLoading();
            LogDebug.Log.i(CLASSNAME + " End.");
        }

        /// <summary>
        /// If you need to refresh at monitor's roll
        /// Start monitoring
        /// </summary>
        /// <returns></returns>
        public override bool StartMonitor()
        {
            // Returning false here skips StopMonitor, so the manager and the collection are left
            // as they are.
            if (CFullScreenDetector.Instance.CurrentAppFullScreenOnMainDisplay())
            {
                return false;
            }
            if(IsNotifyMode())
            {  
                // Rebuilt here because StopMonitor sets both to null at the end of every call that
                // gets past the full-screen check.
                if(_pstartupPerfManager == null)
                {_pstartupPerfManager = new StartupPerfManager();}
                if (m_pStartupAPPs == null)
                { m_pStartupAPPs = new ObservableCollection<StartupPerfData>(); }
                // Fills m_pStartupAPPs through the ref parameter; both loading calculations then
                // read that collection.
                _pstartupPerfManager.ShowStartupAppData(ref m_pStartupAPPs);
                m_StartupLoading.CurrentLoaing = _pstartupPerfManager.CalCurrentStartupLoading(m_pStartupAPPs);
                Log.i(CLASSNAME, "Startup loading: " + m_StartupLoading.CurrentLoaing);
                m_StartupLoading.TotalLoading = _pstartupPerfManager.CalTotalStartupLoading(m_pStartupAPPs);
                // Test mode forces the notification whatever the score is.
                if (m_StartupLoading.StartupLoadingScore > 15 || IsTestMode())
                {
                    ShowNotify(_NotifyTitle, _NotifyContent, NPI_BalloonClick, NPI_ToastClick);
                    LogHistory.In(_NotifyAutoPerformanceWarning, _NotifyContent, "TuneUp", true, LogHistory.iconImg.StartupApp);
                    MonitorPlugin._ga.SendData(GADefine.ActionName.SMARTTUNE_POPUP, GADefine.ActionValue.SMARTTUNE_TURN_ON_STARTUP_BALLOON);
                }   
                
            } 
            // Reached whether or not notify mode is on, so every call that gets past the
            // full-screen check releases the manager.
            StopMonitor();
            return true;
        }

        /// <summary>
        /// Stop monitoring, call this before exit from main proc
        /// </summary>
        /// <returns></returns>
        public override bool StopMonitor()
        {
            // Only drops references; there is no timer or subscription to undo.
            _pstartupPerfManager = null;
            m_pStartupAPPs = null;
            return true;
        }

        /// <summary>
        /// Update content in notification
        /// If you need to refresh at monitor's roll
        /// </summary>
        /// <returns></returns>
        public override bool UpdateMonitor()
        {
            // An update reruns the whole check, so each update can show another notification.
            return StartMonitor();
        }

        /// <summary>
        /// Both click handlers send the same analytics value and then open the main UI.
        /// </summary>
        private void NPI_BalloonClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.SMARTTUNE_POPUP, GADefine.ActionValue.SMARTTUNE_TURN_ON_STARTUP_CLICK_BALLOON_AND_OPEN_UI);
            LaunchMain();
        }

        private void NPI_ToastClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.SMARTTUNE_POPUP, GADefine.ActionValue.SMARTTUNE_TURN_ON_STARTUP_CLICK_BALLOON_AND_OPEN_UI);
            LaunchMain();
        }
    }
}
