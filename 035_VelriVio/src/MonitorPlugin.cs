/*
 * Registers a single hardware-monitoring object with the monitor selector. The constructor sets
 * the plugin type, and InitMonitorObjects builds the object lazily, seeds its default values and
 * hands it to _MonitorSelector.
 */
using System;
using static Monitor_daNetLib4.MonitorEnums;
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
            SetPluginType(Plugins.HWMonitoring);
        }
        public override void InitMonitorObjects()
        {
            // The null check keeps repeated InitMonitorObjects calls from creating and registering
            // a second monitor object.
            if (MHW == null)
            {
                MHW = new MonitorHWare() { _monitorName = PluginName_, _monitorStatus = MonitorStatus.Enable };
                // isTesting is stored as the string "False", not a bool, because it is registered
                // as RegistryValueType.toString.
                MHW.AddDefaultValue("isTesting", "False", RegistryValueType.toString);
                MHW.AddDefaultValue("SMARTtest", 0, RegistryValueType.toInteger);

                // Registration comes last, so the object is added already holding both defaults.
                _MonitorSelector.AddMonitorObj(MHW);
            }
        }
    }
}
