/*
 * Watches the LastRunTime registry value under one disk's HKLM\SOFTWARE\Microsoft\Dfrg\Statistics
 * key and re-raises each change as DiskEventArrived carrying that Disk. The WMI watcher is built
 * and started in the constructor, so subscribers added afterwards see only later changes.
 */
using System;
using System.Management;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Create EventWatcher for monitoring registry changed
    /// </summary>
    public class DiskWqlEventQuery
    {
        /// <summary>
        /// Tag for LogDebug
        /// </summary>
        private static readonly string logDefrag = "[Tuneup][DiskDefragControl][DiskWqlEventQuery]";

        public class DiskEventArrivedEventArgs : EventArgs
        {
            public Disk Disk;
            public EventArrivedEventArgs EventArgs;

            public DiskEventArrivedEventArgs(Disk qDisk, EventArrivedEventArgs e)
            {
                Disk = qDisk;
                EventArgs = e;
            }
        }

        private Disk _qDisk;

        public event EventHandler<DiskEventArrivedEventArgs> DiskEventArrived;

        public ManagementEventWatcher Watcher;

        public DiskWqlEventQuery(Disk qDisk)
        {
            // The Disk is stored first because its volume ID forms the watched KeyPath; a
            // ManagementException while building or starting the watcher is only logged, and then
            // no events are raised.
            _qDisk = qDisk;
            try
            {
                WqlEventQuery query =
                new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent " +
                "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                @"AND KeyPath = 'SOFTWARE\\Microsoft\\Dfrg\\Statistics\\" + _qDisk.GetVolumeID() + @"' " +
                @"AND ValueName='LastRunTime'");
                Watcher = new ManagementEventWatcher(query);
                Watcher.EventArrived += watcher_EventArrived;
                Watcher.Start();
            }
            catch (ManagementException e)
            {
                LogDebug.Log.e(logDefrag + "[DiskDefragInit] Event watcher: " + e.Message);
            }
        }

        void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            DiskEventArrivedEventArgs args = new DiskEventArrivedEventArgs(_qDisk,e);
            // "e" will be discarded after a while, this is the reason why we use _qDisk instead of e.NewEvent.Properties["Data"]
            EventHandler<DiskEventArrivedEventArgs> handler = DiskEventArrived;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
