/*
 * Base class for loadable plugins, each owning one MonitorSelector that holds its monitors.
 * MonitorManager calls InitMonitorObjects and then NormalLaunch. SetPluginType builds the
 * selector, and the other methods forward to it by monitor name, so they rely on SetPluginType
 * having run first.
 */
using Monitor_daNetLib4;
using System.Collections.Generic;

namespace MonitorControlLib
{
	public abstract class IMPlugin
	{
		protected MonitorSelector _MonitorSelector;
        public MonitorEnums.Plugins _pluginName = MonitorEnums.Plugins.Unknow;

        public abstract void InitMonitorObjects();

        /// <summary>
        /// Unknow keeps the current name but still creates a new selector, which drops any monitors
        /// added earlier.
        /// </summary>
        protected void SetPluginType(MonitorEnums.Plugins _p)
        {
            if(_p!=MonitorEnums.Plugins.Unknow)
            _pluginName = _p;
            _MonitorSelector = new MonitorSelector(_pluginName);
        }

        /// <summary>
        /// Unknow requests are ignored.
        /// </summary>
        public void SetMonitorStatus(string _monitorName, MonitorEnums.MonitorStatus _status)
        {
            if (_status == MonitorEnums.MonitorStatus.Unknow)
                return;

            _MonitorSelector.SetMonitorStatus(_monitorName,_status);
        }

        public MonitorEnums.MonitorStatus GetMonitorStatus(string _monitorName)
        {
            return _MonitorSelector.GetMonitorStatus(_monitorName);
        }

        public bool UpdateMonitorValues(string _monitorName, List<ObjectValue> _newValues)
        {
            // The name is looked up directly, so an unknown monitor throws KeyNotFoundException.
            // The new values reach the registry before the monitor reloads them.
            return _MonitorSelector._monitorCollectionData[_monitorName].UpdateMonitor(_newValues);
        }

        public void NormalLaunch()
        {
            if (_MonitorSelector == null)
                return;
            if (_MonitorSelector._monitorCollectionData.Count > 0)
                _MonitorSelector.NormalLaunch();
        }
        
        /// <summary>
        /// MonitorManager registers only plugins for which this returns true.
        /// </summary>
        public virtual bool FilterMonitor()
        {
            return true;
        }


        public void Release()
        {
            _MonitorSelector.ResealseAll();
        }

        public void StopAllMonitors()
        {

            // Stops monitors directly on their objects, skipping the registry status write that
            // IMonitorObjectData.StopMonitor performs; Release then empties the selector.
            foreach(IMonitorObjectData _monitor in _MonitorSelector._monitorCollectionData.Values)
            {

                if (_monitor._monitorObj._monitorStatus != MonitorEnums.MonitorStatus.Disable)
                {
                    _monitor._monitorObj.StopMonitor();
                }
            }
            Release();
        }
	}
}
