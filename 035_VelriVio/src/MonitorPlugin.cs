using System;
using Monitor_daNetLib4.MonitorEnums;
using System.Runtime.CompilerServices;
using System.Management;
using MonitorControlLib;

namespace VelriVio
{
    public class MonitorPlugin : IMPlugin
    {
        readonly string PluginName_ = "HWMonitor_Smart";
        private MonitorHWare MHW;

        public MonitorPlugin()
        {
            SetPluginType(Plugins.PluginHWMonitor);
        }
        public override void InitMonitorObjects()
        {
            // The null check makes repeated calls a no-op, so the monitor is built and added to
            // _MonitorSelector only once per plugin instance.
            if (MHW == null)
            {
                MHW = new MonitorHWare() { _monitorName = PluginName_, _monitorStatus = MonitorStatus.Active };
                // isTesting is stored as the string "False", not a bool, because it is registered
                // as RegistryValueType.String.
                MHW.AddDefaultValue("isTesting", "False", RegistryValueType.String);
                MHW.AddDefaultValue("SMARTtest", 0, RegistryValueType.Integer);

                _MonitorSelector.AddMonitorObj(MHW);
            }
        }
    }
}
