/*
 * Holds one plugin's monitors, keyed by name, together with a registry helper for that plugin, and
 * applies life-cycle steps to them through IMonitorObjectData.SetStatus. Each monitor is added
 * once. NormalLaunch then compares the monitors with the plugin's registry key. The release
 * methods remove monitors and free the helper when none are left. _firstMonitorNames keeps the
 * order in which monitors were added, and ResealseAll walks that list.
 */
using LogDebug;
using Monitor_daNetLib4;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace MonitorControlLib
{
    public class MonitorSelector
    {
		public MonitorDataHelper _monitorDataHelper;
        public MonitorEnums.Plugins _plugNameEnum;

        /// <summary>
        /// Public and indexed directly by callers, so looking up a name that was never added throws
        /// KeyNotFoundException.
        /// </summary>
        public  Dictionary<string, IMonitorObjectData> _monitorCollectionData;

        public List<string> _firstMonitorNames;

        public MonitorSelector(MonitorEnums.Plugins _pName)
        {
            _plugNameEnum = _pName;
            // Both fields are null in a new instance, so these checks always create the
            // collections.
            if (_monitorCollectionData == null)
                _monitorCollectionData = new Dictionary<string, IMonitorObjectData>();
            if (_firstMonitorNames == null)
                _firstMonitorNames = new List<string>();

            _monitorDataHelper = new MonitorDataHelper(_plugNameEnum);
        }

        public void AddMonitorObj(IMonitorObject _obj)
        {
            // Null objects and names already present are ignored, so the first object added under
            // a name is the one kept.
            if (_obj == null)
                return;
            if (_monitorCollectionData.ContainsKey(_obj._monitorName))
                return;

            // Creating the wrapper also gives the object this selector's helper and starts the
            // wrapper's short-lived thread.
            _monitorCollectionData.Add(_obj._monitorName, new IMonitorObjectData(_obj, _monitorDataHelper));
            _firstMonitorNames.Add(_obj._monitorName);
        }

        public MonitorEnums.MonitorStatus GetMonitorStatus(string _monitorName)
        {
            return _monitorCollectionData[_monitorName]._monitorObj._monitorStatus;
        }
        /// <summary>
        /// Acts only on Enable to Disable or Disable to Enable. Setting the same status, or any
        /// change from Unknow, does nothing.
        /// </summary>
        public void SetMonitorStatus(string _monitorName, MonitorEnums.MonitorStatus _newStatus)
        {

            MonitorEnums.MonitorStatus _oldStatus = _monitorCollectionData[_monitorName]._monitorObj._monitorStatus;

            switch (_oldStatus)
            {
                case MonitorEnums.MonitorStatus.Enable:
                    if (_newStatus == MonitorEnums.MonitorStatus.Disable)
                    {
                        _monitorCollectionData[_monitorName].SetStatus(MonitorEnums.MonitorObjectStatus.StopMonitor);
                    }
                    break;
                case MonitorEnums.MonitorStatus.Disable:
					if (_newStatus == MonitorEnums.MonitorStatus.Enable)
					{
						_monitorCollectionData[_monitorName].SetStatus(MonitorEnums.MonitorObjectStatus.StartMonitor);
					}
					break;
                default: break;
            }

        }

		/// <summary>
		/// A monitor with no subkey under the plugin key, or with missing defaults, gets
		/// FirstLaunch. Every monitor is then synced to its registry MonitorStatus. If the plugin key is
		/// absent, no monitor is touched.
		/// </summary>
		public void NormalLaunch()
		{
            // The plugin key is opened read-only under HKEY_CURRENT_USER. Subkey names are
            // compared with monitor names case-sensitively.
            using (RegistryKey _plugKey = Registry.CurrentUser.OpenSubKey(_monitorDataHelper._keyPath_plugin))
            {
                if (_plugKey == null)
                    return;

                string[] listedMonitorNames = _plugKey.GetSubKeyNames();
                foreach (IMonitorObjectData _monitor in _monitorCollectionData.Values)
                {
                    if (!listedMonitorNames.Contains(_monitor._monitorName))
                    {
                        _monitor.SetStatus(MonitorEnums.MonitorObjectStatus.FirstLaunch);
                    }
                    else
                    {
                        //Check key
                        if (!_monitor.IsDefaultRegKeyComplete())
                        {
                            Log.i("[ACCStd] MonitorEnums.MonitorObjectStatus.FirstLaunch, IsDefaultRegKeyComplete = false");
                            _monitor.SetStatus(MonitorEnums.MonitorObjectStatus.FirstLaunch);
                        }
                    }
                    // Runs for each monitor after any FirstLaunch, so a new monitor is synced from
                    // the status that FirstLaunch has just written.
                    _monitor.SetStatus(MonitorEnums.MonitorObjectStatus.SyncMonitorStatusAsRegistryKey);
                }
            }		
        }

        /// <summary>
        /// Releases monitors in insertion order, then empties both collections and releases the
        /// helper, leaving the selector with no monitors.
        /// </summary>
        public void ResealseAll()
		{
			foreach(string name in _firstMonitorNames)
			{
				_monitorCollectionData[name].SetStatus(MonitorEnums.MonitorObjectStatus.Release);
			}
            _monitorCollectionData.Clear();
            _firstMonitorNames.Clear();
            _monitorDataHelper.Release();
        }

        /// <summary>
        /// Unknown names are ignored. The helper is released only when the last monitor is removed.
        /// </summary>
        public void ResealseMonitorObject(string objName)
        {
            if (!_monitorCollectionData.ContainsKey(objName))
                return;

            _monitorCollectionData[objName].SetStatus(MonitorEnums.MonitorObjectStatus.Release);
            _monitorCollectionData.Remove(objName);
            _firstMonitorNames.Remove(objName);
            if (_monitorCollectionData.Count <= 0)
                _monitorDataHelper.Release();
        }
    }
}
