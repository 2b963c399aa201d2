/*
 * Lets UI code subscribe to running-state changes of named monitors. The single shared instance
 * starts listening on the TellUI pipe in its constructor. Each RunningStatusData that arrives is
 * routed by MonitorName to the MonitorToUIEvent registered for that name, which records it and
 * raises its handlers. Messages for names nobody has registered are dropped, and their state is
 * not kept.
 */
using ACCPipes;
using System;
using System.Collections.Generic;
using System.Threading;
using static Monitor_daNetLib4.MonitorEnums;

namespace Monitor_daNetLib4
{
    public class MonitorToUICallBackTable
    {
        PipeServer _pipeServer;
        Dictionary<string, MonitorToUIEvent> _monitorRunningTable = new Dictionary<string, MonitorToUIEvent>();
        


        private static MonitorToUICallBackTable _instance;
        /// <summary>
        /// The first access creates the instance and starts listening; later accesses return the
        /// same instance.
        /// </summary>
        public static MonitorToUICallBackTable Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MonitorToUICallBackTable();
                }
                return _instance;
            }
        }
        private MonitorToUICallBackTable() 
        {
            _pipeServer = new PipeServer(PipeServer.PipeServerType.BackgroundToUI);
            _pipeServer.Listen(PipeDef._ACCPipeName_MoniorRunningStatusChange_TellUI);
            _pipeServer.PipeMessage_BG_To_UI += _pipeServer_PipeMessage;
        }
        /// <param name="_monitorName">
        /// Monitor plugin can get this according
        /// to the variable._MonitorName when
        /// Initialization Monitor plugin.
        /// </param>
        public void AddRunningStatusChangeEvent(string _monitorName, MonitorToUIEvent.RunningChangeTriggerHandler _event)
        {
            // Keeps one entry per monitor name. A second registration adds the handler to the
            // existing entry instead of replacing it.
            if (!_monitorRunningTable.ContainsKey(_monitorName))
            {
                _monitorRunningTable.Add(_monitorName, new MonitorToUIEvent(_monitorName, _event));
            }
            else
            {
                _monitorRunningTable[_monitorName].AddEvent(_event);
            }
        }
        public void DismissRunningStatusChangeEvent(string _monitorName, MonitorToUIEvent.RunningChangeTriggerHandler _event)
        {
            if (!_monitorRunningTable.ContainsKey(_monitorName))
            {
                return;
            }
            try
            {
                _monitorRunningTable[_monitorName].DismissEvent(_event);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Reports the last status received for the name, or NotExecute when the name is
        /// unregistered or nothing has arrived yet.
        /// </summary>
        public MonitorRunningStatus GetMonitorRunningStatus(string _monitorName)
        {
            if (!_monitorRunningTable.ContainsKey(_monitorName) || _monitorRunningTable[_monitorName]._args == null)
            {
                return MonitorRunningStatus.NotExecute;
            }
            return _monitorRunningTable[_monitorName]._args.Status;
        }
        public void _pipeServer_PipeMessage(RunningStatusData args)
        {
            if (args == null) return;
            if (!_monitorRunningTable.ContainsKey(args.MonitorName))
            {
                return;
            }

            _monitorRunningTable[args.MonitorName].TellUIRunnibgStatusChanged(args);
        }
    }
    public class MonitorToUIEvent
    {
        public delegate void RunningChangeTriggerHandler(RunningStatusData data);
        public event RunningChangeTriggerHandler _triggerHandler;

        public RunningStatusData _args;
        public string _name;

        public MonitorToUIEvent(string _monitorName, RunningChangeTriggerHandler _event)
        {
            _name = _monitorName;
            AddEvent(_event);
        }
        /// <summary>
        /// Removing before adding keeps a handler registered at most once, so adding it twice still
        /// calls it once per change. A null handler is ignored.
        /// </summary>
        public void AddEvent(RunningChangeTriggerHandler _event)
        {
            if (_event != null)
            {
                _triggerHandler -= _event;
                _triggerHandler += _event;
            }
        }
        public void DismissEvent(RunningChangeTriggerHandler _event)
        {
            _triggerHandler -= _event;
        }

        /// <summary>
        /// Stores args before raising the event, so GetMonitorRunningStatus sees the latest status
        /// even when no handler remains.
        /// </summary>
        public void TellUIRunnibgStatusChanged(RunningStatusData args)
        {
            _args = args;
            _triggerHandler?.Invoke(_args);
        }
    }
}
