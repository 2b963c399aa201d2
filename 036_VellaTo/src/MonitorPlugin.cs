/*
 * Registers the four tune-up monitors with the monitor selector and provides the analytics client
 * they share. The constructor sets the plugin type and creates the static _ga client that the
 * monitor classes call directly, so it has to exist before those monitors send data.
 * InitMonitorObjects builds each monitor once, names it, enables it, registers its default
 * settings with their value types and adds it to _MonitorSelector. Each monitor has its own try,
 * so a failure in one does not block the others.
 */
using LogDebug;
using Microsoft.Win32;
using static Monitor_daNetLib4.MonitorEnums;
using MonitorControlLib;
using System;
using Alririo.CareCenter.ACCUtilities;

namespace VellaTo
{
    public class MonitorPlugin : IMPlugin
    {
        private static string CLASSNAME = "[MonitorPlugin]";
        private MonitorDeleteJunkFiles MDJF;
        private MonitorDiskDefragment MDD;
        private MonitorCleanDisk MCD;
        private MonitorStartUpApps MSA;
        readonly string MonitorName_CleanDisk = "CleanDisk";
        /// <summary>
        /// Static so that the monitors can reach it as MonitorPlugin._ga; it stays null until a
        /// MonitorPlugin is constructed.
        /// </summary>
        public static Alririo.CareCenter.ACCUtilities.GAFactory.IGA _ga = null;

        public MonitorPlugin()
        {
            SetPluginType(Plugins.TuneUp);
            GAFactory gAFactory = new GAFactory();
            _ga = gAFactory.CreateGAClient(GADefine.KeyName.Tune_up);
        }

        public override void InitMonitorObjects()
        {
            // The null check means repeated calls add each monitor only once. If the constructor
            // throws, the field stays null and a later call retries. A failure after the
            // assignment leaves the field set, and the monitor is not retried.
            if (null == MDJF)
            {
                try{
                    this.MDJF = new MonitorDeleteJunkFiles();
                    this.MDJF._monitorName = MonitorObjectNames.DeleteJunkFiles.ToString();
                    this.MDJF._monitorStatus = MonitorStatus.Enable;
                    // Defaults come from the monitor's own key fields and initial values; integer
                    // settings are registered as toInteger because the monitors cast the stored
                    // object straight to int.
                    this.MDJF.AddDefaultValue(this.MDJF._NotifyInterval_second, this.MDJF._scanInterval, RegistryValueType.toInteger);
                    this.MDJF.AddDefaultValue("Test", "false", RegistryValueType.toString);
                    this.MDJF.AddDefaultValue(this.MDJF._NotifyPercent, this.MDJF._notifyPercent, RegistryValueType.toInteger);
                    this.MDJF.AddDefaultValue(this.MDJF._CleanRecycleBin, MonitorStatus.Enable.ToString(), RegistryValueType.toString);
                    this.MDJF.AddDefaultValue(this.MDJF._CleanTempFolder, MonitorStatus.Enable.ToString(), RegistryValueType.toString);
                    this.MDJF.AddDefaultValue(this.MDJF._CleanBrowserCache, MonitorStatus.Enable.ToString(), RegistryValueType.toString);
                    // FlagSmartTune and FlagNotify are both registered as Disable.
                    this.MDJF.AddDefaultValue(MonitorCondition.FlagSmartTune.ToString(), MonitorStatus.Disable.ToString(), RegistryValueType.toString);
                    this.MDJF.AddDefaultValue(MonitorCondition.FlagNotify.ToString(), MonitorStatus.Disable.ToString(), RegistryValueType.toString);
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
                    // The constructor of the defragment monitor already reads the drive list and
                    // subscribes to session changes before its name and defaults are set here.
                    this.MDD = new MonitorDiskDefragment();
                    this.MDD._monitorName = MonitorObjectNames.AllDrivesDefragment.ToString();
                    this.MDD._monitorStatus = MonitorStatus.Enable;
                    this.MDD.AddDefaultValue(MDD._NotifyInterval_second, this.MDD._scanInterval, RegistryValueType.toInteger);
                    this.MDD.AddDefaultValue(MDD._NotifyPercent, MDD._notifyPercent, RegistryValueType.toInteger);
                    this.MDD.AddDefaultValue("Test", "false", RegistryValueType.toString);
                    this.MDD.AddDefaultValue(MonitorCondition.FlagSmartTune.ToString(), MonitorStatus.Disable.ToString(), RegistryValueType.toString);
                    this.MDD.AddDefaultValue(MonitorCondition.FlagNotify.ToString(), MonitorStatus.Disable.ToString(), RegistryValueType.toString);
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
                    this.MSA._monitorName = MonitorObjectNames.StartUpApps.ToString();
                    this.MSA._monitorStatus = MonitorStatus.Enable;
                    // On Windows 7 the startup-apps monitor is still added, but with Disable
                    // status.
                    if (OSVersion.Instance.GetOSVersion() == OSVersionEnum.Win7)
                    {
                        LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Disable startup application monitor because OS version is Win7.");
                        this.MSA._monitorStatus = MonitorStatus.Disable;
                    }

                    this.MSA.AddDefaultValue("Test", "false", RegistryValueType.toString);
                    this.MSA.AddDefaultValue(MonitorCondition.FlagNotify.ToString(), MonitorStatus.Disable.ToString(), RegistryValueType.toString);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add startup application monitor default value done.");
                    this._MonitorSelector.AddMonitorObj(this.MSA);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add startup application monitor done.");
                }
                catch (Exception e)
                {
                    Log.e(CLASSNAME + "[InitMonitorObjects] Initial startup application monitor failed, exception: " + e.Message);
                }
            }

            if (null == MCD)
            {
                try
                {
                    this.MCD = new MonitorCleanDisk();
                    // This monitor's name comes from the MonitorName_CleanDisk string, not from
                    // MonitorObjectNames.
                    this.MCD._monitorName = MonitorName_CleanDisk;
                    this.MCD._monitorStatus = MonitorStatus.Enable;
                    this.MCD.AddDefaultValue(MCD._NotifyInterval_second, this.MCD._scanInterval, RegistryValueType.toInteger);
                    this.MCD.AddDefaultValue(MCD._NotifyPercent, MCD._notifyPercent, RegistryValueType.toInteger);
                    this.MCD.AddDefaultValue("Test", "false", RegistryValueType.toString);
                    // The clean-disk and startup-apps monitors register no FlagSmartTune default;
                    // the code shown for both checks only notify mode.
                    this.MCD.AddDefaultValue(MonitorCondition.FlagNotify.ToString(), MonitorStatus.Disable.ToString(), RegistryValueType.toString);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add clean disk monitor default value done.");
                    this._MonitorSelector.AddMonitorObj(this.MCD);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add clean disk monitor done.");
                }
                catch (Exception e)
                {
                    Log.e(CLASSNAME + "[InitMonitorObjects] Initial clean disk monitor failed, exception: " + e.Message);
                }
            }
        }
    }
}
