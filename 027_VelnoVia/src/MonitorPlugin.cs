/*
 * Registers two registry-watching monitor objects, one for the policy key and one for the software
 * key, with the monitor selector, and sets up the analytics client that both report through; the
 * brand and model-type checks decide whether the plugin applies at all.
 */
using Alririo.CareCenter.ACCUtilities;
using static Alririo.CareCenter.ACCUtilities.GADefine;
using static Monitor_daNetLib4.MonitorEnums;
using MonitorControlLib;
using System;
using System.Linq;

namespace VelnoVia
{
    public class MonitorPlugin : IMPlugin
    {

        /// <summary>
        /// Static so both monitor classes can reach it as MonitorPlugin._ga; it stays null until a
        /// plugin is constructed, and each new plugin replaces it.
        /// </summary>
        public static GAFactory.IGA _ga;
        private MonitorNewPolicyCome _MNPC;
        private MonitorNewSoftwareCome _MNSC;
        readonly string PluginName_PolicyCome = "PluginName_PolicyCome";
        readonly string PluginName_SoftwareCome = "PluginName_SoftwareCome";

        public MonitorPlugin()
        {
            //create and register monitor object.
            this.SetPluginType(Plugins.AOM_Agent);

            GAFactory _gafactory = new GAFactory();
            _ga = _gafactory.CreateGAClient(KeyName.AOM_Agent);
        }

        // Function to filter this function that is only for ALRIRIO device
        public override bool FilterMonitor()
        {
            // Lowercasing makes the match case-insensitive, so a brand such as "Founder PC"
            // returns false.
            if (CheckEnvironment.Instance.CheckBrand().ToLowerInvariant().Contains("founder"))
            {
                return false;
            }
            if (CheckEnvironment.Instance.CheckModelTypeStr().ToLowerInvariant().Contains("consumer"))
            {
                return false;
            }
            return true;
        }

        public override void InitMonitorObjects()
        {
            // The null checks mean repeated calls add each monitor only once per plugin instance.
            if (_MNPC == null)
            {
                _MNPC = new MonitorNewPolicyCome();

                _MNPC._monitorName = this.PluginName_PolicyCome;
                // The Enable status is set before the object is handed to the selector.
                _MNPC._monitorStatus = MonitorStatus.Enable;
                _MonitorSelector.AddMonitorObj(_MNPC);
            }
            if (_MNSC == null)
            {
                _MNSC = new MonitorNewSoftwareCome();

                _MNSC._monitorName = this.PluginName_SoftwareCome;
                _MNSC._monitorStatus = MonitorStatus.Enable;
                _MonitorSelector.AddMonitorObj(_MNSC);
            }
        }

    }
}
