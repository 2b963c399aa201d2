/*
 * Central singleton that holds the loaded plugins, starts their monitors once the system is not
 * busy, and routes status queries and updates to the right plugin. LoadPlugins fills the plugin
 * table. LaunchManager then either initializes all plugins at once or waits for DetectIdle to
 * report Normal or Idle. Monitors report running-state changes here; each change is stored in a
 * table and sent to the UI over a named pipe.
 */
using ACCPipes;
using LogDebug;

using Monitor_daNetLib4;
using System.Collections.Generic;
using static MonitorControlLib.DetectIdle;

namespace MonitorControlLib
{
    public class MonitorManager
    {
        /// <summary>
        /// Keyed by each plugin's _pluginName, so two plugins with the same name make Add throw
        /// ArgumentException in LoadPlugins.
        /// </summary>
        private Dictionary<MonitorEnums.Plugins, IMPlugin> _plugins;

        private Dictionary<string, MonitorEnums.MonitorRunningStatus> _monitorRunningTable;
        /// <summary>
        /// Static, so the one-time launch guarded in InitMonitors holds for the whole process, even
        /// though both launch paths can reach it.
        /// </summary>
        public static bool _isLaunched = false;

        private static MonitorManager _instance = null;

        private List<string> _pluginNameFromDB;

        private PipeClient _pipeClient;

        public static MonitorManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new MonitorManager();
                return _instance;
            }
        }

        /// <summary>
        /// The last loading status seen before launch. After launch SystemLoadingChanged returns
        /// early, so this value stops changing.
        /// </summary>
        public MonitorEnums.SystemLoadingStatus _loadingStatus = MonitorEnums.SystemLoadingStatus.Unknow;
        private MonitorManager()
        {
            _plugins = new Dictionary<MonitorEnums.Plugins, IMPlugin>();
            _pluginNameFromDB = new List<string>();

            _monitorRunningTable = new Dictionary<string, MonitorEnums.MonitorRunningStatus>();

            _pipeClient = new PipeClient();
        }

        public void LoadPlugins(string pluginFolderName)
        {
            // Load Plugins
            Log.i("[MonitorManager] LoadPlugins " + pluginFolderName);
            List<IMPlugin> plugins = Loader.LoadPlugins(pluginFolderName);
            foreach (IMPlugin p in plugins)
            {
                if(p.FilterMonitor())
                    _plugins.Add(p._pluginName, p);
            }
        }

        /// <summary>
        /// Launches the plugins at once when the system is already Normal or Idle; otherwise the
        /// idle detection launches them through SystemLoadingChanged.
        /// </summary>
        public void LaunchManager()
        {
            // Reading Inst may create DetectIdle and start its timer here. In that case the status
            // is still Unknow, and the launch waits for the event.
            _loadingStatus = DetectIdle.Inst.GetSysLoadingStatus();
            // The handler stays subscribed after launch but then returns at once.
            DetectIdle.Inst._EvtSystemLoadingStatusChanged += SystemLoadingChanged;
            if (_loadingStatus != MonitorEnums.SystemLoadingStatus.Busy
                && _loadingStatus != MonitorEnums.SystemLoadingStatus.Unknow)
            {
                InitMonitors();
            }
        }

        /// <summary>
        /// Each plugin is initialized before NormalLaunch applies the registry state to its
        /// monitors.
        /// </summary>
        private void InitMonitors()
        {
            if (_isLaunched)
                return;
            _isLaunched = true;
            foreach (IMPlugin p in _plugins.Values)
            {
                Log.i("[MonitorManager] initial " + p._pluginName);
                p.InitMonitorObjects();
                Log.i("[MonitorManager] normal launch " + p._pluginName);
                p.NormalLaunch();
            }
        }

        /// <summary>
        /// Acts only before launch. Normal or Idle starts the monitors; Busy and Unknow only
        /// record the status.
        /// </summary>
        void SystemLoadingChanged(object sender, SystemLoadingEventArgs e)
        {
            if (_isLaunched) return;

            _loadingStatus = e._status;
            if (_loadingStatus != MonitorEnums.SystemLoadingStatus.Busy
                && _loadingStatus != MonitorEnums.SystemLoadingStatus.Unknow)
            {
                InitMonitors();
            }
        }

        /// <summary>
        /// An unknown plugin gives Unknow. An unknown monitor name in a known plugin throws
        /// KeyNotFoundException from the selector's dictionary.
        /// </summary>
        public MonitorEnums.MonitorStatus GetMonitorObjStatus(MonitorEnums.Plugins _plugName, string _monitorName)
        {
            MonitorEnums.MonitorStatus retStatus = MonitorEnums.MonitorStatus.Unknow;

            if (!_plugins.ContainsKey(_plugName))
                retStatus = MonitorEnums.MonitorStatus.Unknow;
            else
                retStatus = _plugins[_plugName].GetMonitorStatus(_monitorName); 

            return retStatus;
        }

        /// <summary>
        /// Unknown plugins are ignored here, and IMPlugin ignores Unknow, so only a known plugin
        /// reaches the selector, where an unknown monitor name throws.
        /// </summary>
        public void SetMonitorObjStatue(MonitorEnums.Plugins _plugName, string _monitorName, MonitorEnums.MonitorStatus _newStatus)
        {
            if (!_plugins.ContainsKey(_plugName))
                return;

            _plugins[_plugName].SetMonitorStatus(_monitorName, _newStatus); ;
        }
       

        public bool UpdateMonitorStatus(MonitorEnums.Plugins _plugName, string _monitorName, List<object> _valueMap)
        {
            bool isSuccess = false;

            if (!_plugins.ContainsKey(_plugName))
                return isSuccess;

            // An unknown monitor name in a known plugin throws KeyNotFoundException from the
            // selector's dictionary.
            isSuccess = _plugins[_plugName].UpdateMonitorValues(_monitorName,MonitorEnums.ConvertArgs(_valueMap));

            return isSuccess;
        }

        public void UpdateMonitorRunningStatus(string _monitorName, MonitorEnums.MonitorRunningStatus _status, List<object> _argList = null)
        {

            if (!_monitorRunningTable.ContainsKey(_monitorName))
            {
                _monitorRunningTable.Add(_monitorName, _status);
            }

            _monitorRunningTable[_monitorName] = _status;

            RunningStatusData _data = new RunningStatusData(_monitorName, _status);
            if (_argList != null)
                _data.AddArgs(_argList);
            // A message is sent on every call, including repeats of the same status.
            _pipeClient.SendMsg(PipeDef._ACCPipeName_MoniorRunningStatusChange_TellUI, _data, 10000);

        }

        public void StopAllMonitors()
        {
            // Each plugin stops its non-disabled monitors and releases them, which leaves its
            // selector empty.
            foreach (IMPlugin p in _plugins.Values)
            {
                p.StopAllMonitors();
            }
        }
    }
}
