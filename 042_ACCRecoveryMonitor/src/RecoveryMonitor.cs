/*
 * Defines a recovery-type plugin that passes its filter only on Windows 10 or later. When
 * initialised, it registers one enabled BackupReminder under a fixed name key.
 */
using System;
using MonitorControlLib;
using Monitor_daNetLib4;

namespace ACCRecoveryMonitor
{
    public class RecoveryMonitor : IMPlugin
    {
        readonly string PluginName_RecoveryBackup = "PluginName_RecoveryBackUp";
        public RecoveryMonitor()
        {
            base.SetPluginType(MonitorEnums.Plugins.eRecovery);
        }
        override public bool FilterMonitor()
        {
            // Any OS version that compares below Win10 makes the filter return false.
            if (Alririo.CareCenter.ACCUtilities.OSVersion.Instance.GetOSVersion() < Alririo.CareCenter.ACCUtilities.OSVersionEnum.Win10)
            {
                return false;
            }
            return true;
        }

        override public void InitMonitorObjects()
        {
            //Recovery Backup reminder
            BackupReminder MO_reminder = new BackupReminder();
            MO_reminder._monitorName = PluginName_RecoveryBackup;
            MO_reminder._monitorStatus = MonitorEnums.MonitorStatus.Enable;

            // The reminder gets its name and status set before it is registered.
            _MonitorSelector.AddMonitorObj(MO_reminder);

        }

    }


}
