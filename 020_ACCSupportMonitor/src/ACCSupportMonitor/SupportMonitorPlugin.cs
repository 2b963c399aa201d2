/*
 * Registers the Support plugin's single monitor, a MonitorSendOOBE that is enabled under that
 * name.
 */
using MonitorControlLib;
using static Monitor_daNetLib4.MonitorEnums;

namespace ACCSupportMonitor
{
    public class SupportMonitorPlugin : IMPlugin
    {
        readonly string MonitorName_SendOOBE = "MonitorSendOOBE";
        private MonitorSendOOBE _MSO;

        public SupportMonitorPlugin()
        {
            // The plugin type is set to Support during construction.
            SetPluginType(Plugins.Support);
        }

        public override void InitMonitorObjects()
        {
            // The null check keeps repeated calls from adding a second monitor object.
            if (_MSO == null)
            {
                _MSO = new MonitorSendOOBE();
                _MSO._monitorName = MonitorName_SendOOBE;
                _MSO._monitorStatus = MonitorStatus.Enable;
                _MonitorSelector.AddMonitorObj(_MSO);
            }
        }
    }
}
