/*
 * Plugs hardware health monitoring into the host as an ACCPlugin. SupportEnvironment decides
 * availability. It refuses in S mode and accepts when a test marker file exists. Otherwise it
 * reads HWM_* values through ReadWriteIni and refuses on a nonzero error code, and on success
 * stores HWM_State through MonitorDataHelper. GetUITile and GetUIComponent create the tile and
 * monitor view on demand and cache them until Release clears both.
 */
using System;
using System.Windows;
using System.IO;
using Alririo.CareCenter.Plugin;
using LogDebug;
using PelroRix;
using Monitor_daNetLib4;
using Alririo.CareCenter.ACCUtilities;


namespace MelnoMex
{
    public class SysPlugin : ACCPlugin
    {
		HWHealthMonitor _hwHealthMonitor;
		HWHealthMonitorTile _hwHealthMonitorTile;

        private ReadWriteIni writeIni = new ReadWriteIni();

        private string PLUGINSUPPORT = "Plugin Support";

        public override bool SupportEnvironment()
        {
            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                return false;
            }

            // If this marker file is present, support is granted at once, skipping the INI checks
            // and the HWMEnable update.
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\alririo\CareCenter\HWMtest.dat"))
            {
                return true;
            }

            string vValue = string.Empty;

            object readValue1 = string.Empty;
            object readValue2 = string.Empty;
            object readValue4 = string.Empty;


            writeIni.GetPluginSupportfromIni("HWM_isSuccess", ref readValue1);
            writeIni.GetPluginSupportfromIni("HWM_ErrorCode", ref readValue4);
            writeIni.GetPluginSupportfromIni("HWM_State", ref readValue2);

            // The "X" format prints the error code in hex, so 255 logs as 0xFF. If a value stays
            // the initial empty string, Convert.ToInt64 throws FormatException.
            Log.i("[HWMonitor SysPlugin] errorcode=0x" + (Convert.ToInt64(readValue4)).ToString("X") + " getBIOSsuc=" + readValue1);

            // Any nonzero error code makes the plugin unsupported.
            if (Convert.ToInt64(readValue4) != 0) return false;

            MonitorDataHelper hhelper = new MonitorDataHelper(MonitorEnums.Plugins.HWMonitoring);
            // HWM_State is written as HWMEnable only after the error check passes.
            hhelper.UpdateValue("HWMonitor_Smart", "HWMEnable", Convert.ToInt64(readValue2), MonitorEnums.RegistryValueType.toInteger);
            return true;
        }

        public override string GetName()
        {
            return (string)Application.Current.FindResource("MUI_HardwareHealthIndicator");
        }

        public override PluginType GetPluginType()
        {
           
            return PluginType.HWMonitoring;
        }

        public override object GetUITile(TileSize tileSize = TileSize.Template_2x1)
        {
            // tileSize is not used. Asking for the tile also creates the monitor view, so both
            // exist afterwards.
            if (_hwHealthMonitorTile == null)
            {
                _hwHealthMonitorTile = new HWHealthMonitorTile();
            }
			if (_hwHealthMonitor == null)
			{
				_hwHealthMonitor = new HWHealthMonitor();
			}
            return _hwHealthMonitorTile;
        }

        public override object GetUIComponent( string parameter = "")
        {
            
            if (_hwHealthMonitor == null)
            {
                _hwHealthMonitor = new HWHealthMonitor();
            }
            return _hwHealthMonitor;
        }

        public override void Release()
        {
            // This only drops the references, so the next Get call builds new instances.
            _hwHealthMonitor = null;
            _hwHealthMonitorTile = null;
        }
    }
}
