/*
 * Shared enums for plugins, monitors and registry storage, plus helpers that turn registry strings
 * and pipe arguments back into typed values. Member names matter as text. MonitorDataHelper uses
 * Plugins names as registry subkeys, the Attributes.MonitorStatus name as a value name, and
 * MonitorStatus names as stored data. The two string converters map those texts back.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Monitor_daNetLib4
{
    public static class MonitorEnums
    {

        /// <summary>
        /// A member's name becomes that plugin's registry subkey, so renaming a member moves where
        /// its data is stored.
        /// </summary>
        public enum Plugins
        {
            Unknow = 0,
            MySystem = 1,
            CheckUp = 2,
            TuneUp = 3,
            Update = 4,
            Support = 5,
            MainUI = 6,
            SystemInfo = 7,
            ControlPanel = 8,
            NewsCenter = 9,
            AppCenter = 10,
            QuickLaunch = 11,
            SoftwareAssembler = 12,
            AOM_Agent = 13,
            eRecovery = 14,
            HWMonitoring = 15
        }
        public enum MonitorObjectNames
        {
            DeleteJunkFiles = 0,
            AllDrivesDefragment = 1,
            StartUpApps = 2,
            HWMonitor_Smart = 3,
        }
        public enum MonitorObjectStatus
        {
            FirstLaunch = 0,
            StartMonitor = 1,
            UpdateMonitor = 2,
            StopMonitor = 3,
            SyncMonitorStatusAsRegistryKey = 4,
            Release = 5,
            ThreadInitial = 6
        }

        public enum SystemLoadingStatus
        {
            /// <summary>
            /// System Idling.
            /// </summary>
            Idle = 0,
            /// <summary>
            /// System Loading is Normal.
            /// </summary>
            Normal = 1,
            /// <summary>
            /// System Loading is Busy.
            /// </summary>
            Busy = 2,
            /// <summary>
            /// System Loading Not sure.
            /// </summary>
            Unknow = 3
        }
        public enum MonitorCondition
        {
            FlagSmartTune = 0,
            FlagNotify,
        }
        
        /// <summary>
        /// MonitorDataHelper.WriteKey maps these to the registry String and DWord kinds.
        /// </summary>
        public enum RegistryValueType
        {
             toString,
             toInteger
        }
        public enum Attributes
        {
            Unknow = 0,
            Name = 1,
            MonitorDescription,
            UpdateTime,
            MonitorType,
            MonitorStatus,
            Id,
            MonitorTiming
        }
        public enum MonitorStatus
        {
            Unknow = 0,
            Disable,
            Enable,
        }

        /// <summary>
        /// NotExecute is the default value. MonitorToUICallBackTable reports it for a monitor with
        /// no status received.
        /// </summary>
        public enum MonitorRunningStatus
        {
            NotExecute,
            Executing,
        }

        /// <summary>
        /// Matches case-insensitively against every Plugins name, so "checkup" gives CheckUp; an
        /// unmatched string gives Unknow. The argument must be a string or the cast throws.
        /// </summary>
        public static Plugins ConvertStringToEnum_Plugins(object _str)
        {
            string registryValueString = (string)_str;
            foreach (Plugins value in Enum.GetValues(typeof(Plugins)))
            {
                if (registryValueString.ToUpperInvariant() == value.ToString().ToUpperInvariant())
                    return value;
            }
            return Plugins.Unknow;
        }

        /// <summary>
        /// Matches exactly and case-sensitively: "Enable" gives Enable, but "enable" gives Unknow,
        /// as does any other text.
        /// </summary>
        public static MonitorStatus ConvertStringToEnum_MonitorStatus(object _str)
        {
            string registryValueString = (string)_str;
            if (_str.Equals(MonitorStatus.Disable.ToString()))
            {
                return MonitorStatus.Disable;
            }
            if (_str.Equals(MonitorStatus.Enable.ToString()))
            {
                return MonitorStatus.Enable;
            }
            return MonitorStatus.Unknow;
        }

        /// <summary>
        /// Skips null entries. Every other entry must be an ObjectValue or the cast throws
        /// InvalidCastException.
        /// </summary>
        public static List<ObjectValue> ConvertArgs(List<object> dataFromPipe)
        {
            List<ObjectValue> results = new List<ObjectValue>();
            foreach (var element in dataFromPipe)
            {
                if (element != null)
                {
                    results.Add((ObjectValue)element);
                }
            }
            return results;

        }
    }
}
