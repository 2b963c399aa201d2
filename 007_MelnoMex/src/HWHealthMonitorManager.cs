/*
 * Holds one lazily created shared instance and passes a refresh notice to whoever subscribes to
 * InfoUpdateEvent. The instance is made on the first read of Inst and then reused. triggerEvt
 * raises the event with empty EventArgs and logs the send.
 */
using System;
using LogDebug;
using System.Windows;

namespace MelnoMex
{
    public class HWHealthMonitorManager
    {
        #region [Variable Area]


        public event EventHandler InfoUpdateEvent;

        #endregion

        #region [singleton]

        static HWHealthMonitorManager() { }
        public HWHealthMonitorManager() { }

        private static HWHealthMonitorManager _instance;
        public static HWHealthMonitorManager Inst
        {
            get
            {
                // The first read of Inst creates the instance, and every later read returns that
                // same object.
                if (_instance == null)
                {
                    _instance = new HWHealthMonitorManager();
                }
                return _instance;
            }
        }
        #endregion

        #region [public functions area]

        //when INI has been updated, send notice to refresh hardware health status
        public void triggerEvt()
        {
            // With no handlers attached, nothing is raised and nothing is logged.
            if (InfoUpdateEvent != null)
            {
                Log.i("[HWMonitor] Send InfoUpdateEvent");
                InfoUpdateEvent(this, new EventArgs());
            }
        }

        #endregion
    }
}
