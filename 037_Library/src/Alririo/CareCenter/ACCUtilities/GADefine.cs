/*
 * Holds only constants, four enums and one lookup table, with no behaviour. The table is keyed by
 * strings, so a KeyName reaches its index only through its text, such as ToString. The link
 * between enum and table rests on spelling alone, and nothing here checks that the two stay in
 * step.
 */
using System.Collections.Generic;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Names sent with analytics events. KeyName selects the client and account (see GAFactory);
    /// KeyIndex_mapping gives the event index sent for each key.
    /// </summary>
    public class GADefine
    {
        /// <summary>
        /// No explicit values are given, so CareCenter is 0 and ControlCenter 1; adding a member at
        /// the top renumbers both.
        /// </summary>
        public enum AppName
        {
            CareCenter,
            ControlCenter
        }

        /// <summary>
        /// Underlying values start at 0 while the table starts at "1": MainUI is 0 but maps to "1",
        /// and Checkup is 11 but maps to "12". Renaming a member breaks its lookup unless the table
        /// key is renamed to match.
        /// </summary>
        public enum KeyName
        {
            MainUI,
            Tab,
            My_System,
            Health_Monitor,
            Tune_up,
            Recovery_Management,
            Software_Assembler,
            AOM_Agent,
            Update,
            Control_Panel,
            Support,
            Checkup,
            Notification,
            Setting,
            Information,
            Monitor
        }

        /// <summary>
        /// ToString keeps each name's exact spelling, case and underscores, so any text built from
        /// these changes if a member is renamed or respelled; the declaration order sets the
        /// underlying numbers, which shift if a member is inserted.
        /// </summary>
        public enum ActionName
        {
            alririo_device_health_check_start,
            ALRIRIO_TuneUp,
            App_Monitor_Setting_Performance,
            AppLaunch,
            BUT_VQA_Clean,
            CATEGORY_PAGE,
            CHECKUP,
            ClickButoon_Test_Or_Cancel,
            Diagnostic,
            DIAGNOSTIC_RUN_DIAGNOSTIC,
            Diagnostics,
            DiskAnalyzing,
            FeatureClick,
            FirstClicked_Plugin,
            HARD_DISK,
            JUNK_FILE,
            LiveUpdate,
            MonitorTouchAction,
            NOTIFICATION,
            NOTIFY,
            REMINDER,
            SMARTTUNE_POPUP,
            SmartTuneUp_SystemMonitor,
            SYSTEMCHECK,
            TouchAction,
            TuneUp,
            TUNEUP_PAGE,
            TUNEUP_STAET,
            TuneUpCleanJunk_Tab,
            TuneUpDiskCleaner_Tab,
            TuneUpDiskDefragment_Tab,
            TuneUpPlg,
            TuneUpPlg_DeleteJunckFiles,
            TuneUpPlg_DiskDefragment,
            TuneUpPlg_NewStartAppSoftware,
            TuneUpPlg_StartupAppManager,
            TuneUpStartupApp_Tab
        }

        /// <summary>
        /// Follows the same rules as ActionName; both enums declare a member named CHECKUP, and the
        /// two are unrelated values of different types.
        /// </summary>
        public enum ActionValue
        {
            a16_Diagnostics,
            ACC_update_pop,
            ACC_update_popclick,
            Analyze_Drive,
            App_Monitor_Setting_Integrated_Switch,
            AutoPerformanceJunkFileTouchAction,
            AutoPerformanceTunningTouchAction,
            AV_TuneUp_btnAnalyze,
            AV_TuneUp_btnHowItWorksInDiskDefrag,
            AV_TuneUp_btnOptimize,
            AV_TuneUp_btnRefresh,
            BUT_VQA_Clean_Junk,
            Cancel,
            CHECKUP,
            Checkup_Starting_Network,
            CleanJunk,
            CLEANUP_CHANGE_FILTER,
            CLEANUP_DELETE_FILE,
            CLEANUP_DOUBLE_CLICK,
            CLEANUP_HOW_WORK,
            CLEANUP_START_SCAN,
            Click,
            Click_DeleteJunk_Tab,
            Click_DiskCleanner_Tab,
            Click_DiskDefragment_Tab,
            Click_StartupApplications_Tab,
            Click_Test,
            DEFRAG_STOP,
            Diagnostic_Detail_Page,
            Diagnostic_Start,
            DiskDefragment,
            HowWork,
            Info_Defrag,
            JUNK_FILE_HOW_IT_WORKS,
            JUNK_FILE_LOCATION,
            LOAD_PAGE,
            MonitorAutoPerformanceWarningTouchAction,
            NewPolicy,
            NOTIFICATION_HISTORY,
            NOTIFICATION_VIEWHISTORY,
            NOTIFICATIONCLEARALL,
            NotifyClick,
            Optimize_Drive,
            Refresh_Drive,
            REMINDER_CLEAR_ALL,
            REMINDER_DISMISS,
            SHOW,
            SMARTTUNE_DISK_DEFRAG_CLICK_POPUP_AND_OPEN_UI,
            SMARTTUNE_DISK_DEFRAG_CLICK_SMARTTUNE_POPUP_AND_OPEN_UI,
            SMARTTUNE_DISK_DEFRAG_START_RUNNING,
            SMARTTUNE_DISK_NEEDED_TO_BE_DEFRAGMENTED,
            SMARTTUNE_TURN_ON_STARTUP_BALLOON,
            SMARTTUNE_TURN_ON_STARTUP_CLICK_BALLOON_AND_OPEN_UI,
            StartApp,
            StartAppManager,
            STARTUPApp_HowitWork,
            STARTUPAppRestore,
            STARTUPAppSelected,
            SYSTEM_CHECK_DETAIL_CLICK,
            SYSTEM_CHECK_DETAIL_EVENT,
            System_Monitoring_Smart_Tune_DeleteJunkFiles_Switch,
            System_Monitoring_Smart_Tune_DiskDefragment_Switch,
            TaskLaunch,
            TuneUp_024,
            TuneUp_039,
            TuneUp_048,
            TuneUp_DiskCleaner_AboutDisk,
            TuneUp_DiskCleaner_ChangeFileSize,
            TuneUp_DiskCleaner_DeleteFile,
            TuneUp_DiskCleaner_ShowFile,
            TuneUp_DiskCleaner_StartScan,
            VALUE_DIAGNOSTIC_HDD_TEST
        }

        /// <summary>
        /// Exactly one entry for each of the 16 KeyName members, in the same order. Keys use the
        /// default case-sensitive ordinal comparison, so "mainui" finds nothing, and the values are
        /// text rather than numbers. readonly fixes only the reference; any code can still add or
        /// change entries.
        /// </summary>
        public static readonly Dictionary<string, string> KeyIndex_mapping = new Dictionary<string, string>
        {
            { "MainUI", "1" },
            { "Tab", "2" },
            { "My_System", "3" },
            { "Health_Monitor", "4" },
            { "Tune_up", "5" },
            { "Recovery_Management", "6" },
            { "Software_Assembler", "7" },
            { "AOM_Agent", "8" },
            { "Update", "9" },
            { "Control_Panel", "10" },
            { "Support", "11" },
            { "Checkup", "12" },
            { "Notification", "13" },
            { "Setting", "14" },
            { "Information", "15" },
            { "Monitor", "16" }
        };
    }
}
