/*
 * Watches through WMI for writes to the LastRunTime registry value in one disk's defragmenter
 * statistics, and re-raises each change as DiskEventArrived carrying that disk. The watcher starts
 * in the constructor, and nothing in this class stops it; callers reach it through the public
 * Watcher field.
 */
using LogDebug;
using System;
using System.Management;

namespace Alririo.CareCenter.ACCTuneUpPlg 
{
    public class DiskWqlEventQuery
    {
        private static string logDefrag = "[Tuneup][DiskDefragControl][DiskWqlEventQuery]";

        private Disk _qDisk;
        public ManagementEventWatcher Watcher;

        public DiskWqlEventQuery(Disk qDisk)
        {
            this._qDisk = qDisk;

            try
            {
                string VolumeID = _qDisk.GetVolumeID();

                // Backslashes are doubled twice: C# turns each \\\\ into \\, which WQL reads as
                // one literal backslash in the key path.
                WqlEventQuery query = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent " +
               "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
               "AND KeyPath = 'SOFTWARE\\\\Microsoft\\\\Dfrg\\\\Statistics\\\\" + VolumeID + "' " +
               "AND ValueName='LastRunTime'");

                Watcher = new ManagementEventWatcher(query);
                Watcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);

                Watcher.Start();
            }
            catch (ManagementException ex)
            {
                
                // Only ManagementException is caught here. If it occurs before the assignment
                // above, Watcher stays null and no events arrive.
                LogDebug.Log.e(logDefrag + "[DiskDefragInit] Event watcher: " + ex.Message);
            }
   
        }

        /// <summary>
        /// Pairs the watched disk with the raw WMI event so subscribers can tell which disk
        /// changed.
        /// </summary>
        public class DiskEventArrivedEventArgs : EventArgs
        {
            public Disk Disk;
            public EventArrivedEventArgs EventArgs;

            public DiskEventArrivedEventArgs(Disk qDisk, EventArrivedEventArgs e)
            {
                this.Disk = qDisk;
                this.EventArgs = e;
            }

        }

        private void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            DiskEventArrivedEventArgs diskArgs = new DiskEventArrivedEventArgs(_qDisk, e);
            // Raised on a WMI thread rather than the UI thread. Changes that arrive before a
            // subscriber is attached are dropped.
            EventHandler<DiskEventArrivedEventArgs> handler = DiskEventArrived;
            // Reads the delegate once into a local so that a subscriber removed between the null
            // test and the call cannot cause a null invocation.
            if (handler != null)
                handler(this, diskArgs);
        }

        public event EventHandler<DiskEventArrivedEventArgs> DiskEventArrived;

    }
}
