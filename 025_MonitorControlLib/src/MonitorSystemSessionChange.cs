/*
 * Forwards Windows session switch events (lock, unlock, logon and similar) to callbacks registered
 * on one lazily created instance. The private constructor subscribes to SystemEvents.SessionSwitch
 * when Instance is first read. AddChangeCallBack stores each distinct delegate. The handler copies
 * the list under the lock and then calls each callback outside it, so a callback may register
 * another one without blocking or changing the list mid-loop.
 */
using LogDebug;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace MonitorControlLib
{
    /// <summary>
    /// Singleton that passes the session switch events (lock, unlock, logon...) to the monitors
    /// that asked for them.
    /// </summary>
    public class MonitorSystemSessionChange
    {
        private static MonitorSystemSessionChange _instance = null;

        private List<Action<SessionSwitchEventArgs>> _callBacks = new List<Action<SessionSwitchEventArgs>>();

        public static MonitorSystemSessionChange Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new MonitorSystemSessionChange();
                return _instance;
            }
        }

        private MonitorSystemSessionChange()
        {
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
        }

        public void AddChangeCallBack(Action<SessionSwitchEventArgs> _callBack)
        {
            lock (_callBacks)
            {
                // Contains uses delegate equality, so the same method on the same target is stored
                // only once.
                if (!_callBacks.Contains(_callBack))
                    _callBacks.Add(_callBack);
            }
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            Log.i("[MonitorSystemSessionChange] SessionSwitch " + e.Reason);
            Action<SessionSwitchEventArgs>[] _list;
            lock (_callBacks)
            {
                _list = _callBacks.ToArray();
            }
            // There is no try/catch, so a callback that throws stops the remaining callbacks for
            // this event.
            foreach (Action<SessionSwitchEventArgs> _callBack in _list)
            {
                _callBack(e);
            }
        }
    }
}
