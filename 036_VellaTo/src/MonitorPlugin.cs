using LogDebug;
using Microsoft.Win32;
using Monitor_daNetLib4.MonitorEnums;
using MonitorControlLib;
using System;
using MonitorDataHelper;
using Alririo.CareCenter.RALVIBEXUtilities;

namespace VellaTo
{
    public class MonitorPlugin : IMPlugin
    {
        private static string CLASSNAME = "[MonitorPlugin]";
        private MonitorDeleteJunkFiles MDJF;
        private MonitorDiskDefragment MDD;
        private MonitorCleanDisk MCD;
        private MonitorStartUpApps MSA;
        /// <summary>
        /// Shared analytics client used by all monitors in this plugin; set once the plugin is
        /// constructed.
        /// </summary>
        public static Alririo.CareCenter.RALVIBEXUtilities.GAFactory.IGA _ga = null;

        public MonitorPlugin()
        {
            SetPluginType(Plugins.SmartTune);
            GAFactory gAFactory = new GAFactory();
            _ga = gAFactory.CreateGAClient(GADefine.KeyName.TUNEUP);
        }

        /// <summary>
        /// Creates each monitor once, registers its registry defaults, then hands it to the
        /// selector. A failure in one is logged and does not stop the others.
        /// </summary>
        public override void InitMonitorObjects()
        {
            if (null == MDJF)
            {
                try{
                    this.MDJF = new MonitorDeleteJunkFiles();
                    this.MDJF._monitorName = MonitorObjectNames.DELETE_JUNK_FILES.ToString();
                    this.MDJF._monitorStatus = MonitorStatus.Yes;
                    // Defaults are written with the monitor's own initial field values, e.g.
                    // 7200000 ms interval and 10 percent.
                    this.MDJF.AddDefaultValue(this.MDJF._NotifyInterval_second, this.MDJF._scanInterval, RegistryValueType.Int32);
                    this.MDJF.AddDefaultValue("Test", "false", RegistryValueType.String);
                    this.MDJF.AddDefaultValue(this.MDJF._NotifyPercent, this.MDJF._notifyPercent, RegistryValueType.Int32);
                    this.MDJF.AddDefaultValue(this.MDJF._CleanRecycleBin, MonitorStatus.Yes.ToString(), RegistryValueType.String);
                    this.MDJF.AddDefaultValue(this.MDJF._CleanTempFolder, MonitorStatus.Yes.ToString(), RegistryValueType.String);
                    this.MDJF.AddDefaultValue(this.MDJF._CleanBrowserCache, MonitorStatus.Yes.ToString(), RegistryValueType.String);
                    // Both smart-tune and notify modes default to off, so nothing acts until a
                    // setting enables them.
                    this.MDJF.AddDefaultValue(MonitorCondition.SMART_TUNE.ToString(), MonitorStatus.No.ToString(), RegistryValueType.String);
                    this.MDJF.AddDefaultValue(MonitorCondition.NOTIFY.ToString(), MonitorStatus.No.ToString(), RegistryValueType.String);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add delete junk files monitor default value done.");
                    this._MonitorSelector.AddMonitorObj(this.MDJF);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add delete junk files monitor done.");
                }
                catch (Exception e)
                {
                    Log.e(CLASSNAME + "[InitMonitorObjects] Initial delete junk files monitor failed, exception: " + e.Message);
                }
            }

            if (null == MDD)
            {
                try
                {
                    this.MDD = new MonitorDiskDefragment();
                    this.MDD._monitorName = MonitorObjectNames.DISK_DEFRAG.ToString();
                    this.MDD._monitorStatus = MonitorStatus.Yes;
                    // Same defaults as the junk-file monitor: interval in milliseconds, threshold
                    // in percent, modes off.
                    this.MDD.AddDefaultValue(MDD._NotifyInterval_second, this.MDD._scanInterval, RegistryValueType.Int32);
                    this.MDD.AddDefaultValue(MDD._NotifyPercent, MDD._notifyPercent, RegistryValueType.Int32);
                    this.MDD.AddDefaultValue("Test", "false", RegistryValueType.String);
                    this.MDD.AddDefaultValue(MonitorCondition.SMART_TUNE.ToString(), MonitorStatus.No.ToString(), RegistryValueType.String);
                    this.MDD.AddDefaultValue(MonitorCondition.NOTIFY.ToString(), MonitorStatus.No.ToString(), RegistryValueType.String);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add disk defragment monitor default value done.");
                    this._MonitorSelector.AddMonitorObj(this.MDD);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add disk defragment monitor done.");
                }
                catch (Exception e)
                {
                    Log.e(CLASSNAME + "[InitMonitorObjects] Initial disk defragment monitor failed, exception: " + e.Message);
                }
            }

            if (null == MSA)
            {
                try
                {
                    this.MSA = new MonitorStartUpApps();
                    this.MSA._monitorName = MonitorObjectNames.STARTUP_APPLICATION.ToString();
                    this.MSA._monitorStatus = MonitorStatus.Yes;
                    // The startup monitor is still registered on Windows 7, but with status No.
                    if (OSVersion.Instance.GetOSVersion() == OSVersionEnum.W7)
                    {
                        LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Disable startup application monitor because OS version is Win7.");
                        this.MSA._monitorStatus = MonitorStatus.No;
                    }

                    this.MSA.AddDefaultValue("Test", "false", RegistryValueType.String);
                    this.MSA.AddDefaultValue(MonitorCondition.NOTIFY.ToString(), MonitorStatus.No.ToString(), RegistryValueType.String);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add startup application monitor default value done.");
                    this._MonitorSelector.AddMonitorObj(this.MSA);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add startup application monitor done.");
                }
                catch (Exception e)
                {
                    Log.e(CLASSNAME + "[InitMonitorObjects] Initial startup application monitor failed, exception: " + e.Message);
                }
            }
        }
    }
}
