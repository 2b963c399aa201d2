/*
 * Base class for a single monitor. It holds the monitor's name, its in-memory status, and
 * _valueLists, which are the registry values that IMonitorObjectData loads for it. Mode flags are
 * read from those values or from the registry through _dataHelper. Default values registered with
 * AddDefaultValue are written on a first launch, and their names are what IsDefaultRegKeyComplete
 * checks for. Running-state changes go to MonitorManager, ShowNotify shows a popup, and LaunchMain
 * starts an executable from the assembly's folder.
 */
using ACCPipes;
using Alririo.CareCenter.ACCNotifyShow;
using LogDebug;
using Microsoft.Win32;
using Monitor_daNetLib4;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MonitorControlLib
{
	public abstract class IMonitorObject
	{
		public string _monitorName = string.Empty;
        public MonitorEnums.MonitorRunningStatus _monitorRunningStatus = MonitorEnums.MonitorRunningStatus.NotExecute;

        public Dictionary<string, object> _valueLists = new Dictionary<string, object>();

        /// <summary>
        /// Set by the IMonitorObjectData constructor; the registry methods here depend on that
        /// having happened.
        /// </summary>
        public MonitorDataHelper _dataHelper;

        public MonitorEnums.MonitorStatus _monitorStatus;

        /// <summary>
        /// Null until the first AddDefaultValue call. It stays null for monitors without defaults,
        /// and GetDefaultValues then returns null.
        /// </summary>
        private List<ObjectValue> _defaultValueLists;

        public abstract bool UpdateMonitor();

        public abstract bool StartMonitor();

        public abstract bool StopMonitor();

        public void AddDefaultValue(string name, object value, MonitorEnums.RegistryValueType type)
        {
            if (_defaultValueLists == null)
            {
                _defaultValueLists = new List<ObjectValue>();
            }
            // Duplicate names are not checked, so a name added twice is written twice and checked
            // twice.
            _defaultValueLists.Add(new ObjectValue(name, value, type));
        }

        public void WriteDefaultRegistrys()
        {
            if (_defaultValueLists == null)
                return;

            if (_defaultValueLists.Count <= 0)
                return;

            foreach (ObjectValue v in _defaultValueLists)
            {
                // Each value is written under this monitor's name with its declared registry type.
                _dataHelper.UpdateValue(_monitorName, v._name, v._value, v._type);
            }
        }

        public List<ObjectValue> GetDefaultValues()
        {
            return _defaultValueLists;
        }

        public void MonitorIsRunning(List<object> _argList = null)
        {
            _monitorRunningStatus = MonitorEnums.MonitorRunningStatus.Executing;
            MonitorManager.Instance.UpdateMonitorRunningStatus(_monitorName, _monitorRunningStatus, _argList);
        }

        public void MonitorIsNotRunning(List<object> _argList = null)
        {
            _monitorRunningStatus = MonitorEnums.MonitorRunningStatus.NotExecute;
            MonitorManager.Instance.UpdateMonitorRunningStatus(_monitorName, _monitorRunningStatus, _argList);
        }

        public bool IsNotifyMode()
        {
            // Read straight from the registry rather than from _valueLists, so it reflects changes
            // made since the last reload. The flag counts only when its text equals the name of
            // MonitorStatus.Enable.
            var _falg = _dataHelper.GetRegistryKeyValue(_monitorName.ToString(), MonitorEnums.MonitorCondition.FlagNotify.ToString());
            bool isNotifyMode = false;
            if (_falg != null)
            {
                if (_falg.ToString().Equals(MonitorEnums.MonitorStatus.Enable.ToString()))
                    isNotifyMode = true;
            }
            return isNotifyMode;

        }

        public bool IsSmartTuneMode()
        {
            var _falg = _dataHelper.GetRegistryKeyValue(_monitorName.ToString(), MonitorEnums.MonitorCondition.FlagSmartTune.ToString());
            bool isSTmode = false;
            if (_falg != null)
            {
                if (_falg.ToString().Equals(MonitorEnums.MonitorStatus.Enable.ToString()))
                    isSTmode = true;
            }
            return isSTmode;
        }

        public bool IsTestMode()
        {
            object _flag = null;
            // Unlike the flags above, this reads the cached _valueLists. Only the exact lowercase
            // text true enables test mode; True does not.
            _valueLists.TryGetValue("Test", out _flag);
            bool isTestMode = false;
            if (_flag != null)
            {
                if (_flag.ToString().Equals("true"))
                    isTestMode = true;
            }
            return isTestMode;
        }

        public void LaunchMain()
        {
            // The first of the two executables found in this assembly's folder is used; if neither
            // exists, nothing is started.
            string curPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string acc_path = curPath + @"\CareCenter.exe";
            string sc_path = curPath + @"\ControlCenter.exe";
            string use_path = "";
            if (File.Exists(acc_path))
            {
                use_path = acc_path;
            }
            else if (File.Exists(sc_path))
            {
                use_path = sc_path;
            }
            if (use_path != "")
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(use_path);
                startInfo.Arguments = "FromNotification";
                Process.Start(startInfo);
            }
        }

        /// <summary>
        /// Shows a notification with the program's tray icon and app id; its balloon and toast clicks
        /// go to the given handlers.
        /// </summary>
        protected void ShowNotify(string title, string message, EventHandler balloonClick, EventHandler toastClick)
        {
            NotifyPopup NPI = new NotifyPopup();
            NPI.initial_Balloon(CommItem._AppIcon);
            NPI.BalloonClick += balloonClick;
            NPI.ToastClick += toastClick;
            NPI.show(title, message, CommItem._AppID);
        }
    }
}
