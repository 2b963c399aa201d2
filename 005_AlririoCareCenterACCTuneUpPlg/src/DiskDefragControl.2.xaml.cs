/*
 * Runs a WPF panel that lists the machine's drives, lets the user tick them, and analyzes or
 * optimizes the ticked drives one after another on a background thread. Drive rows come from
 * DiskDefragManager.GetDriveInfo, combined with device types from HDDType.ACCADSManager; optical
 * drives found through the WMI Win32_CDROMDrive query are left out. Each Disk row is built on the
 * dispatcher and wired back to this control, so ticking a row fills _qRequestQueue and
 * _lCheckedDrives, which the worker threads then drain. Device-change notifications restart a 1500
 * ms timer whose Elapsed handler rebuilds the list, and a 5-second timer repeats the refresh once
 * drive types become available. _bLockUI stays true while a worker runs, and
 * EnableAllControlElements clears it when the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using System.Linq;
using System.Management;
using Monitor_daNetLib4;
using LogDebug;
using System.Threading;
using DiagnosticPlugin;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.HDDType;
using Alririo.CareCenter.HDDType.Analysis;
using System.Timers;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Interaction logic for DiskDefragControl.xaml
    /// </summary>
    public partial class DiskDefragControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Source of the MyDiskInfo snapshot, read again at load, on every list refresh and after
        /// each disk finishes work.
        /// </summary>
        private DiskDefragManager mgrDiskDefrag = new DiskDefragManager();
        /// <summary>
        /// Holds the newest Disk built by the dispatcher callbacks in DiskDefragInit and
        /// ListRefresh; it is overwritten per drive, so it only refers to the last one added.
        /// </summary>
        private Disk disk = null;
        /// <summary>
        /// The disk the analyze worker has most recently pulled from the queue.
        /// </summary>
        private Disk analyzeDisk = null;
        /// <summary>
        /// The disk the optimize worker has most recently pulled from the queue.
        /// </summary>
        private Disk optimizeDisk = null;
        /// <summary>
        /// Latest result of GetDriveInfo; ListRefresh compares its count before and after reloading
        /// to build its return value.
        /// </summary>
        private List<MyDiskInfo> _lDrives = null;
        /// <summary>
        /// Drives the user has ticked, kept in step with _qRequestQueue; the buttons mark these as
        /// waiting, and CompleteWorkByDisk removes each one when its work ends.
        /// </summary>
        private List<Disk> _lCheckedDrives = new List<Disk>();
        /// <summary>
        /// Work queue that the checkbox handlers push into and the worker threads pull from;
        /// Release sets it to null.
        /// </summary>
        private RequestQueue _qRequestQueue = null;
        /// <summary>
        /// Background worker started by the Analyze or Optimize button; Release aborts it if it is
        /// still alive.
        /// </summary>
        private Thread thread = null;
        /// <summary>
        /// Drive letters of optical drives, read once in the constructor; a drive whose Drive
        /// property cannot be read is stored as a single space.
        /// </summary>
        private List<string> strResult = new List<string>();
        private AutoResetEvent _analyzeEvent = null;
        private AutoResetEvent _optimizeResetEvent = null;
        private DeviceChangeDetector _pDiskChangeDetector = null;
        /// <summary>
        /// Debounce timer: each device notification stops and restarts it, so DiskChange runs once,
        /// 1500 ms after the last notification in a burst.
        /// </summary>
        private System.Timers.Timer _pDeviceChangeTimer = new System.Timers.Timer();
        private const int DEVICE_CHANGED_MONITOR_TIME = 1500;
        /// <summary>
        /// True from DisableAllControlElements until EnableAllControlElements; refresh paths read
        /// it to keep new checkboxes and the Refresh button disabled during work.
        /// </summary>
        private bool _bLockUI = false;

        /// <summary>
        /// When set, the first time the drive grid is shown all drives are ticked and Optimize is
        /// clicked; the flag is then cleared so this happens only once.
        /// </summary>
        private bool _bLaunchByCortana = false;
        private static string logDefrag = "[Tuneup][DiskDefragControl]";
        /// <summary>
        /// Polls every 5 seconds until HDDType reports at least one drive, then refreshes the list
        /// once and disposes itself.
        /// </summary>
        private System.Threading.Timer _timeForInitialDrive = null;
        /// <summary>
        /// Number of listed drives that are neither Removable nor read_Only; Select All is enabled
        /// only when this is above zero. It is incremented inside dispatcher callbacks, so it is
        /// final only after they have run.
        /// </summary>
        private int _canDefragDriveCount = 0;

        /// <summary>
        /// Created on first use by updateRegisterKeyflag.
        /// </summary>
        private MonitorDataHelper _dataHelper = null;

        /// <summary>
        /// The optical drive list is read here, before the thread-pool load starts, so that
        /// CheckODD already has it when drives are first listed; the queue is created before any
        /// row exists that could push into it.
        /// </summary>
        public DiskDefragControl(bool bLaunchByCortana= false)
        {
            InitializeComponent();
            LoadResource();
            if (bLaunchByCortana)
            {
                _bLaunchByCortana = bLaunchByCortana;
            }
            _qRequestQueue = new RequestQueue();
            lvDrives.Items.Clear();
            _pDeviceChangeTimer.Elapsed += DiskChange;
            Get_WMI_Info(ref strResult);
            // Loading happens on a thread-pool thread, and every UI change it makes is sent back
            // through the Dispatcher.
            System.Threading.ThreadPool.QueueUserWorkItem(DiskDefragControl_Loaded);

        }

        /// <summary>
        /// Each WMI row adds its Drive value, for example "E:"; if reading that value throws, a
        /// single space is added instead, which matches no drive name.
        /// </summary>
        private void Get_WMI_Info(ref List<string> strResult)
        {
            ManagementObjectSearcher res = new ManagementObjectSearcher("SELECT * FROM Win32_CDROMDrive");

            foreach (ManagementObject mo in res.Get())
            {
                try
                {
                    strResult.Add(mo["Drive"].ToString());
                }
                catch
                {
                    strResult.Add(" ");
                }
            }
        }

        /// <summary>
        /// Returns true when SelectPath equals any stored optical drive letter, ignoring case: "e:"
        /// matches "E:". An empty list always gives false.
        /// </summary>
        private bool CheckODD(string SelectPath)
        {
            if (strResult.Count > 0)
            {
                foreach (var str in strResult)
                {
                    // Case insensitive for Virtual Hard Drive (VHD)
                    if (str.Equals(SelectPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the list, then swaps the loading animation for the drive grid; when the launch
        /// flag is set it also selects all drives and starts optimizing, exactly as
        /// DiskDefragControl_Loaded does.
        /// </summary>
        private void DriveChangeEvent(List<HDDDeviceInfo> devices)
        {
            Log.i(logDefrag + "[ListRefresh] DriveChangeEvent(List<HDDDeviceInfo> devices)");
            ListRefresh();
            if (_bLaunchByCortana)
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    grAnimation.Visibility = Visibility.Collapsed;
                    grDrives.Visibility = Visibility.Visible;
                    checkBoxSelectAll.IsChecked = true;
                    // Setting IsChecked in code does not raise Click, so the handler is called
                    // directly to tick every unlocked drive row.
                    checkBoxSelectAll_Click(null, null);
                    // Raises Click on the Optimize button, which runs btnOptimize_Click as if the
                    // user had pressed it, using the drives just ticked.
                    btnOptimize.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    _bLaunchByCortana = false;
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    grAnimation.Visibility = Visibility.Collapsed;
                    grDrives.Visibility = Visibility.Visible;
                }));
            }
        }

        #region Run when page loaded

        /// <summary>
        /// Runs on a thread-pool thread: it subscribes to disk device changes, fills the list,
        /// starts the poll timer and then shows the grid.
        /// </summary>
        private void DiskDefragControl_Loaded(object state)
        {
            Log.i(logDefrag + "[DiskDefragControl_Loaded] START.");
            Guid guid = PnPDeviceHandler.GetDeviceInterfaceGuid(DeviceInterfaceGUID.GUID_DEVINTERFACE_DISK);
            _pDiskChangeDetector = DeviceChnageInstance.Instance.GetDeviceChangeInstance(guid);
            // The subscription comes before DiskDefragInit, so a device change during the first
            // fill still restarts the debounce timer.
            _pDiskChangeDetector.DevicesChangeEvent += TriggerDeviceTimerCheck;

            DiskDefragInit();
            TimerCallback callback = new TimerCallback(Update);
            _timeForInitialDrive = new System.Threading.Timer(callback);
            // A due time of 0 and a period of 5000 make Update run at once and then every 5
            // seconds.
            _timeForInitialDrive.Change(0, 5000);
            if (_bLaunchByCortana)
            {
                // This callback is queued after the per-drive callbacks from DiskDefragInit, so
                // the rows are already in lvDrives when Select All and Optimize run.
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    grAnimation.Visibility = Visibility.Collapsed;
                    grDrives.Visibility = Visibility.Visible;
                    checkBoxSelectAll.IsChecked = true;
                    checkBoxSelectAll_Click(null, null);
                    btnOptimize.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    _bLaunchByCortana = false;

                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    grAnimation.Visibility = Visibility.Collapsed;
                    grDrives.Visibility = Visibility.Visible;
                }));
            }
            
            Log.i(logDefrag + "[DiskDefragControl_Loaded] END.");
        }

        /// <summary>
        /// HDDType reports no drives at first; once it reports some, the poll stops and
        /// ListRefresh(true) refreshes the types of existing rows without adding new ones.
        /// </summary>
        private void Update(object state)
        {
            if(HDDType.ACCADSManager._Instance.GetCurrentDrive().Count != 0)
            {
                _timeForInitialDrive.Dispose();
                ListRefresh(true);
            }


        }

        #endregion

        #region Release control

        /// <summary>
        /// Stops the worker, cancels every row that is neither ready nor none, stops each row's
        /// disk event watcher on the dispatcher and drops the queue.
        /// </summary>
        public void Release()
        {
            Log.i(logDefrag + "[Release] START.");
            if (thread != null && thread.IsAlive)
            {
                thread.Abort();
                thread = null;
            }
            foreach (Disk disk in lvDrives.Items)
            {
                if (!disk.GetStatus().Equals(DefragStatus.ready) && !disk.GetStatus().Equals(DefragStatus.none))
                {
                    CancelAnalyzeOrDefrag(disk);
                }

                // The foreach variable is new on each pass, so each queued callback stops the
                // watcher of its own disk; a failure is logged and the loop goes on.
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    try
                    {
                        Log.i(logDefrag + "[Release] Watcher: " + disk.m_DiskEventQuery.Watcher);
                        disk.m_DiskEventQuery.Watcher.Stop();
                    }
                    catch (Exception e)
                    {
                        Log.e(logDefrag + "[Release] Watcher Stop Error " , e);
                    }
                    }));

            }
            _qRequestQueue = null;
            Log.i(logDefrag + "[Release] END.");
        }

        #endregion

        #region Init disk object infomation and put to ListView

        /// <summary>
        /// For each non-optical drive, looks up its device type and queues creation of a Disk row;
        /// when init is false no rows are added and only the count and Select All check run.
        /// </summary>
        public void DiskDefragInit(bool init = true)
        {

            Log.i(logDefrag + "[DiskDefragInit] START.");
            List<HDDDeviceInfo> lstADSHDDInfor = HDDType.ACCADSManager._Instance.GetCurrentDrive();
            _lDrives = mgrDiskDefrag.GetDriveInfo();

            _canDefragDriveCount = 0;

            foreach (MyDiskInfo diskInfo in _lDrives)
            {
                if (init)
                {
                    if (CheckODD(diskInfo.DiskName))
                    {
                        continue;
                    }
                    // Query for diskType
                    HDDDeviceInfo ADSdisk = lstADSHDDInfor.Find(ADS => ADS._Partition.Equals(diskInfo.DiskName, StringComparison.OrdinalIgnoreCase));
                    DriveType thisType = DriveType.unknown;
                    if (ADSdisk != null)
                    {
                         thisType = ADSdisk._DeviceType;
                    }
                    Log.i(logDefrag + "[DiskDefragInit] Drive: " + diskInfo.DiskName + " type = " + thisType);
                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        // Disk exposes checkBoxDisk and is added to lvDrives, so it is created
                        // inside the dispatcher callback rather than on this thread.
                        disk = new Disk(diskInfo.VolumeID, diskInfo.DiskName, diskInfo.DiskLabel, diskInfo.DiskFormat, diskInfo.FragmentSpace, diskInfo.LastRunTime, diskInfo.Type, thisType, DefragStatus.ready);
                        // Routes the row's cancel, tick and untick into this control's queue
                        // handling, and its disk event query into DiskUpdateEvent.
                        disk.cancelObj += CancelAnalyzeOrDefrag;
                        disk.checkedObj += AddCheckedDrive;
                        disk.uncheckedObj += RemoveCheckedDrive;

                        disk.m_DiskEventQuery.DiskEventArrived += DiskUpdateEvent;
                        disk.tellUIEnableSelectAll += EnableAllControlElements;
                        disk.tellUIDisableSelectAll += DisableAllControlElements;

                        lvDrives.Items.Add(disk);
                        lvDrives.IsEnabled = true;

                        // Only drives that are neither Removable nor read_Only count toward
                        // enabling Select All.
                        if (disk._type != System.IO.DriveType.Removable && disk._diskType != DriveType.read_Only)
                        {
                            _canDefragDriveCount++;
                        }
                    }));
                    
                }
            }
            // Queued after all per-drive callbacks, so _canDefragDriveCount already includes every
            // row when it is read.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Log.i(logDefrag + "[_canDefragDriveCount] = " + _canDefragDriveCount);
                if (_canDefragDriveCount > 0)
                {
                    checkBoxSelectAll.IsEnabled = true;
                }
            }));
            Log.i(logDefrag + "[DiskDefragInit] END.");
        }

        #endregion

        #region CheckBox checked or unchecked event

        /// <summary>
        /// Adds the ticked drive to both the queue and the checked list; the buttons are enabled
        /// only when both are non-empty, and Select All is then brought into line.
        /// </summary>
        public void AddCheckedDrive(Disk drive)
        {
            Log.i(logDefrag + "[AddCheckedDrive] START.");
            try
            {
                _qRequestQueue.Push(drive);
                _lCheckedDrives.Add(drive);

            }
            catch (Exception e)
            {
                Log.e(logDefrag + "[AddCheckedDrive] Add: " + drive);
            }
            // If Push threw, the drive is in neither collection, and the buttons stay as they were
            // unless other drives are queued.
            if (_qRequestQueue != null && !_qRequestQueue.IsEmpty() && _lCheckedDrives.Count() != 0)
            {
                btnAnalyze.IsEnabled = true;
                btnOptimize.IsEnabled = true;
            }
            CheckSelectAll();
            Log.i(logDefrag + "[AddCheckedDrive] END.");
        }

        /// <summary>
        /// Removes the drive only while both collections are non-empty, and disables Analyze and
        /// Optimize only once both are empty.
        /// </summary>
        public void RemoveCheckedDrive(Disk drive)
        {
            Log.i(logDefrag + "[RemoveCheckedDrive] START.");
            if (!_qRequestQueue.IsEmpty() && _lCheckedDrives.Count() != 0)
            {
                try
                {
                    _qRequestQueue.Remove(drive);
                    _lCheckedDrives.Remove(drive);
                }
                catch (Exception e)
                {
                    Log.e(logDefrag + "[RemoveCheckedDrive] Remove: " + drive);
                }
            }
            if (_qRequestQueue.IsEmpty() && _lCheckedDrives.Count() == 0)
            {
                btnAnalyze.IsEnabled = false;
                btnOptimize.IsEnabled = false;
            }
            CheckSelectAll();
            Log.i(logDefrag + "[RemoveCheckedDrive] END.");
        }

        #endregion

        /// <summary>
        /// A waiting drive is taken out of the queue; a drive being analyzed or defragmented has
        /// its defrag process killed. Both are then reset to ready. Drives in any other state are
        /// left alone.
        /// </summary>
        public void CancelAnalyzeOrDefrag(Disk drive)
        {
            Log.i(logDefrag + "[CancelAnalyzeOrDefrag] START.");
            switch (drive.GetStatus())
            {
                case DefragStatus.waiting:
                    RemoveCheckedDrive(drive);
                    CompleteWorkByDisk(drive);
                    break;
                case DefragStatus.defraging:
                    KillDefragProcess();
                    CompleteWorkByDisk(drive);
                    break;
                case DefragStatus.analyzing:
                    KillDefragProcess();
                    CompleteWorkByDisk(drive);
                    break;
                default:
                    break;
            }
            Log.i(logDefrag + "[CancelAnalyzeOrDefrag] END.");
        }

        /// <summary>
        /// Kills every running process named "defrag", whichever drive it is working on.
        /// </summary>
        private void KillDefragProcess()
        {
            Process[] dFrag = Process.GetProcessesByName("defrag");
            foreach (Process p in dFrag.ToList())
            {
                p.Kill();
            }
        }

        /// <summary>
        /// Raised by a row's disk event query; reloads the drive information and refreshes that one
        /// row.
        /// </summary>
        private void DiskUpdateEvent(object sender, DiskWqlEventQuery.DiskEventArrivedEventArgs e)
        {
            Log.i(logDefrag + "[DiskUpdateEvent] START. Update Disk: " + e.Disk.GetName());
            DiskUpdate(e.Disk);
            Log.i(logDefrag + "[DiskUpdateEvent] END.");
        }

        /// <summary>
        /// Reloads every drive's information on the calling thread, then updates the given row on
        /// the dispatcher from the entries with the same VolumeID, matched without regard to case.
        /// </summary>
        private void DiskUpdate(Disk disk)
        {
            Log.i(logDefrag + "[DiskUpdate] START. Update Disk: " + disk.GetName());
            _lDrives.Clear();
            _lDrives = mgrDiskDefrag.GetDriveInfo();
            List<HDDDeviceInfo> lstADSHDDInfor = HDDType.ACCADSManager._Instance.GetCurrentDrive();
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                List<MyDiskInfo> findlist = _lDrives.FindAll(item => item.VolumeID.Equals(disk.GetVolumeID(), StringComparison.OrdinalIgnoreCase));
                
                if (findlist.Count() != 0)
                {
                    // If several entries share the VolumeID, each is applied in turn, so the last
                    // one wins.
                    foreach (MyDiskInfo finddisk in findlist)
                    {
                        HDDDeviceInfo ADSdisk = lstADSHDDInfor.Find(item => item._Partition.Equals(finddisk.DiskName, StringComparison.OrdinalIgnoreCase));
                        if (ADSdisk == null)
                        {
                            disk.Update(finddisk.DiskName, finddisk.DiskLabel, finddisk.DiskFormat, finddisk.FragmentSpace, finddisk.LastRunTime, finddisk.Type, DriveType.unknown);
                        }
                        else
                        {
                            disk.Update(finddisk.DiskName, finddisk.DiskLabel, finddisk.DiskFormat, finddisk.FragmentSpace, finddisk.LastRunTime, finddisk.Type, ADSdisk._DeviceType);
                        }
                        // Keeps the row's checkbox disabled while a worker is running.
                        disk.checkBoxDisk.IsEnabled = !_bLockUI;
                    }
                }
            }));
            Log.i(logDefrag + "[DiskUpdate] END.");
        }

        /// <summary>
        /// Reconciles lvDrives with a fresh drive snapshot: rows with a matching VolumeID are
        /// updated, new drives are added unless is_re_update is true, and rows with no match are
        /// removed. Returns true when the drive count did not change, for example 3 before and 3
        /// after, and false for 3 before and 4 after.
        /// </summary>
        private bool ListRefresh(bool is_re_update = false)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                btnRefresh.IsEnabled = false;
            }));
            bool result = false;
            try
            {
                 Log.i(logDefrag + "[ListRefresh] START. Update Disk: ");
                // The old count is taken before _lDrives is replaced, because the comparison
                // depends on it.
                int old_disk_count = _lDrives.Count();
                _lDrives.Clear();
                _lDrives = mgrDiskDefrag.GetDriveInfo();
                int current_disk_count = _lDrives.Count();
                if (old_disk_count == current_disk_count)
                {
                    result = true;
                }
                List<HDDDeviceInfo> lstADSHDDInfor = HDDType.ACCADSManager._Instance.GetCurrentDrive();
                // A snapshot of the current rows; every matched row is removed from it, so
                // whatever is left at the end no longer exists on the system.
                List<Disk> items = lvDrives.Items.Cast<Disk>().ToList();
                _canDefragDriveCount = 0;
                foreach (MyDiskInfo diskInfo in _lDrives)
                {
                    if (CheckODD(diskInfo.DiskName))
                    {
                        continue;
                    }
                    List<Disk> findlist = items.FindAll(item => item.GetVolumeID().Equals(diskInfo.VolumeID, StringComparison.OrdinalIgnoreCase));
                    
                    if (findlist.Count() != 0)
                    {
                        foreach (Disk item in findlist)
                        {
                            // The row update is queued to the dispatcher, but the row is removed
                            // from the snapshot at once, so the removal loop below does not depend
                            // on the update having run.
                            this.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                HDDDeviceInfo ADSdisk = lstADSHDDInfor.Find(ADS => ADS._Partition.Equals(diskInfo.DiskName, StringComparison.OrdinalIgnoreCase));
                                if (ADSdisk == null)
                                {
                                    item.Update(diskInfo.DiskName, diskInfo.DiskLabel, diskInfo.DiskFormat, diskInfo.FragmentSpace, diskInfo.LastRunTime, diskInfo.Type, DriveType.unknown);
                                }
                                else
                                {
                                    item.Update(diskInfo.DiskName, diskInfo.DiskLabel, diskInfo.DiskFormat, diskInfo.FragmentSpace, diskInfo.LastRunTime, diskInfo.Type, ADSdisk._DeviceType);
                                }
                            }));
                            items.Remove(item);
                            if (item._type != System.IO.DriveType.Removable && item._diskType != DriveType.read_Only)
                            {
                                _canDefragDriveCount++;
                            }

                        }
                    }
                    else if (!is_re_update)
                    {
                        HDDDeviceInfo ADSdisk = lstADSHDDInfor.Find(ADS => ADS._Partition.Equals(diskInfo.DiskName, StringComparison.OrdinalIgnoreCase));
                        DriveType typ = DriveType.unknown;
                        if (ADSdisk != null)
                        {
                            typ = ADSdisk._DeviceType;
                        }
                        this.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            this.disk = new Disk(diskInfo.VolumeID, diskInfo.DiskName, diskInfo.DiskLabel, diskInfo.DiskFormat, diskInfo.FragmentSpace, diskInfo.LastRunTime, diskInfo.Type, typ, DefragStatus.ready);
                            disk.cancelObj += CancelAnalyzeOrDefrag;
                            disk.checkedObj += AddCheckedDrive;
                            disk.uncheckedObj += RemoveCheckedDrive;

                            disk.m_DiskEventQuery.DiskEventArrived += DiskUpdateEvent;

                            disk.tellUIEnableSelectAll += EnableAllControlElements;
                            disk.tellUIDisableSelectAll += DisableAllControlElements;

                            // A row added while a worker runs gets a disabled checkbox, so it
                            // cannot join the batch in progress.
                            disk.checkBoxDisk.IsEnabled = !_bLockUI;
                            
                            this.lvDrives.Items.Add(this.disk);

                            this.lvDrives.IsEnabled = true;

                            Log.i(logDefrag + "[ListRefresh] QQQQQQQQQQQQ Drive: " + this.disk._name + " type = " + this.disk._diskType);
                        
                            if (disk._type != System.IO.DriveType.Removable && disk._diskType != DriveType.read_Only)
                            {
                                _canDefragDriveCount++;
                            }
                            Log.i(logDefrag + "[ListRefresh] QQQQQQQQQQQQ! Drive: " + this.disk._name + " type = " + this.disk._diskType);
                        }));
                    }
                }
                // Rows left in the snapshot matched no current drive: their watcher is stopped and
                // they are removed from the list.
                foreach (Disk item in items)
                {
                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        item.m_DiskEventQuery.Watcher.Stop();
                        this.lvDrives.Items.Remove(item);
                    }));
                }
                // Queued after the per-row callbacks, so it sees the count of new rows too.
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    if (_canDefragDriveCount > 0)
                    {
                        checkBoxSelectAll.IsEnabled = true;
                    }
                }));
                
                Log.i(logDefrag + "[ListRefresh] END.");
            }
            catch (Exception e)
            {
                Log.i(logDefrag + "[ListRefresh] crash GG." + e.ToString());
            }
            // While work is running, the Refresh button stays disabled; EnableAllControlElements
            // enables it later.
            if (!_bLockUI)
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    btnRefresh.IsEnabled = true;
                }));
            }
            return result;
        }

        #region defrag or analyze by war at queue

        /// <summary>
        /// Pulls drives until the queue is empty, marks each as analyzing, runs DiskAnalyze and
        /// then resets it. An exception on one drive is logged and the loop moves to the next; the
        /// UI is unlocked at the end.
        /// </summary>
        private void AnalyzeWorker()
        {
            Log.i(logDefrag + "[AnalyzeWorker] START.");
            while (!_qRequestQueue.IsEmpty())
            {
                try
                {
                    analyzeDisk = _qRequestQueue.Pull();

                    ChangeStatusByDisk(analyzeDisk, DefragStatus.analyzing);

                    analyzeDisk.DiskAnalyze();

                    CompleteWorkByDisk(analyzeDisk);
                }
                catch (Exception exc)
                {
                    Log.e(logDefrag + "[AnalyzeWorker] " + exc.Message);
                }
            }
            EnableAllControlElements();
        }

        /// <summary>
        /// Works like AnalyzeWorker, but it also takes each drive out of the checked list and sets
        /// the registry flag to true before DiskOptimize runs; CompleteWorkByDisk sets the flag
        /// back to false.
        /// </summary>
        private void OptimizeWorker()
        {
            Log.i(logDefrag + "[OptimizeWorker] START.");
            while (!_qRequestQueue.IsEmpty())
            {
                try
                {
                    optimizeDisk = _qRequestQueue.Pull();

                    _lCheckedDrives.Remove(optimizeDisk);

                    ChangeStatusByDisk(optimizeDisk, DefragStatus.defraging);

                    updateRegisterKeyflag(true);

                    optimizeDisk.DiskOptimize();

                    CompleteWorkByDisk(optimizeDisk);
                }
                catch (Exception exc)
                {
                    Log.e(logDefrag + "[OptimizeWorker] " + exc.Message);
                }
            }
            EnableAllControlElements();
        }

        /// <summary>
        /// Writes the string "true" or "false" (the lowercased bool.ToString) as the REG_SZ value
        /// UIExecuting under the TuneUp monitor object, creating the helper on first use.
        /// </summary>
        private void updateRegisterKeyflag(bool executing)
        {
            if (_dataHelper == null)
            {
                var plugins = MonitorEnums.Plugins.TuneUp;
                _dataHelper = new MonitorDataHelper(plugins);
            }
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.TuneUp.ToString(), "UIExecuting", executing.ToString().ToLower(), MonitorEnums.RegistryValueType.REG_SZ);
        }

        #endregion

        #region Bottons Clicked

        /// <summary>
        /// The queue was already filled by the checkbox handlers; this locks the UI, marks the
        /// ticked drives as waiting and starts the worker as a background thread, which does not
        /// keep the process alive on exit.
        /// </summary>
        private void btnAnalyze_Click(object sender, RoutedEventArgs e)
        {
            DisableAllControlElements();
            foreach (Disk item in _lCheckedDrives)
            {
                item.ChangeStatus(DefragStatus.waiting);
            }
            thread = new Thread(AnalyzeWorker);

            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Highest;
            thread.Start();

            SendGAManager.Instance.SendGA(GADefine.ActionName.ALRIRIO_TuneUp, GADefine.ActionValue.AV_TuneUp_btnAnalyze, null);
        }

        /// <summary>
        /// Same sequence as the Analyze button, but it runs OptimizeWorker.
        /// </summary>
        private void btnOptimize_Click(object sender, RoutedEventArgs e)
        {
            DisableAllControlElements();
            foreach (Disk item in _lCheckedDrives)
            {
                item.ChangeStatus(DefragStatus.waiting);
            }
            thread = new Thread(OptimizeWorker);

            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Highest;
            thread.Start();

            SendGAManager.Instance.SendGA(GADefine.ActionName.ALRIRIO_TuneUp, GADefine.ActionValue.AV_TuneUp_btnOptimize, null);
        }

        /// <summary>
        /// Rebuilds the list on the UI thread and records the click through SendGAManager.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            ListRefresh();

            SendGAManager.Instance.SendGA(GADefine.ActionName.ALRIRIO_TuneUp, GADefine.ActionValue.AV_TuneUp_btnRefresh, null);
        }

        #endregion

        #region checkbox event

        /// <summary>
        /// Changes only unlocked rows whose state differs from Select All, so no row is set to a
        /// state it already has.
        /// </summary>
        private void checkBoxSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxSelectAll.IsChecked == true)
            {
                foreach (Disk item in lvDrives.Items)
                {
                    if (item.m_nLockCheckBox == false && item.checkBoxDisk.IsChecked == false)
                    {
                        item.checkBoxDisk.IsChecked = true;
                    }
                }
            }
            else
            {
                foreach (Disk item in lvDrives.Items)
                {
                    if (item.m_nLockCheckBox == false && item.checkBoxDisk.IsChecked == true)
                    {
                        item.checkBoxDisk.IsChecked = false;
                    }
                }
            }
        }

        #endregion

        #region Enable/Disable objects

        /// <summary>
        /// The flag is set at once on the calling thread; the controls are disabled later on the
        /// dispatcher. Rows with locked checkboxes are left as they are.
        /// </summary>
        private void DisableAllControlElements()
        {
            _bLockUI = true;
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                btnAnalyze.IsEnabled = false;
                btnOptimize.IsEnabled = false;
                btnRefresh.IsEnabled = false;
                checkBoxSelectAll.IsEnabled = false;
                foreach (Disk item in lvDrives.Items)
                {
                    if (!item.m_nLockCheckBox)
                    {
                        item.checkBoxDisk.IsEnabled = false;
                    }
                }
            }));
        }

        /// <summary>
        /// Analyze and Optimize are not enabled here; since CompleteWorkByDisk unticks each
        /// finished row, they come back only when AddCheckedDrive runs again.
        /// </summary>
        private void EnableAllControlElements()
        {
            _bLockUI = false;
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                btnRefresh.IsEnabled = true;
                if (_canDefragDriveCount > 0)
                {
                    checkBoxSelectAll.IsEnabled = true;
                }
                foreach (Disk item in lvDrives.Items)
                {
                    if (!item.m_nLockCheckBox)
                    {
                        item.checkBoxDisk.IsEnabled = true;
                    }
                }
            }));
        }

        #endregion


        #region Set the Disk object status

        /// <summary>
        /// On the dispatcher, drops the drive from the checked list, sets it to ready and unticks
        /// it; it then clears the registry flag and reloads the drive's information from this
        /// thread.
        /// </summary>
        private void CompleteWorkByDisk(Disk analyzeDisk)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                _lCheckedDrives.Remove(analyzeDisk);
                analyzeDisk.ChangeStatus(DefragStatus.ready);
                analyzeDisk.checkBoxDisk.IsChecked = false;
            }));

            updateRegisterKeyflag(false);
            DiskUpdate(analyzeDisk);
        }

        /// <summary>
        /// Status changes go through the dispatcher because the workers call this from their own
        /// thread.
        /// </summary>
        private void ChangeStatusByDisk(Disk analyzeDisk, DefragStatus status)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                analyzeDisk.ChangeStatus(status);
            }));
        }

        /// <summary>
        /// Select All ends up checked only when every unlocked row is ticked: with 3 rows, 1 locked
        /// and the other 2 ticked, it is checked. With no unlocked rows it is also checked.
        /// </summary>
        private void CheckSelectAll()
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                bool isSelectallChecked = true;
                foreach (Disk diskItem in lvDrives.Items)
                {
                    if (diskItem.m_nLockCheckBox == false && diskItem.checkBoxDisk.IsChecked == false)
                    {
                        isSelectallChecked = false;
                        break;
                    }
                }
                checkBoxSelectAll.IsChecked = isSelectallChecked;
            }));
        }

        #endregion

        #region Device change
        /// <summary>
        /// Each notification restarts the 1500 ms interval, so notifications arriving 200 ms apart
        /// give a single DiskChange run 1500 ms after the last one. The lock is the one DiskChange
        /// holds.
        /// </summary>
        private void TriggerDeviceTimerCheck(object sender, EventArgs e)
        {
            lock (_pDeviceChangeTimer)
            {
                Log.i("[TuneUp-Defrag] {DevicesChangeEvent} is triggered");
                _pDeviceChangeTimer.Stop();
                _pDeviceChangeTimer.Interval = DEVICE_CHANGED_MONITOR_TIME;
                _pDeviceChangeTimer.Start();
            }
        }

        /// <summary>
        /// Runs on a timer thread while holding the timer lock, so notifications wait until it
        /// finishes. It calls ListRefresh again while the drive count stays the same, up to 10
        /// calls: if the count changes on the 2nd call it stops after 2. It then stops the timer so
        /// it does not fire again.
        /// </summary>
        public void DiskChange(object sender, EventArgs e)
        {
            Log.i(logDefrag + "[ListRefresh] DiskChange(object sender, EventArgs e)");
            lock (_pDeviceChangeTimer)
            {
                int retryCount = 0;
                bool needRetry = true;
                while (needRetry && retryCount < 10)
                {
                    needRetry = ListRefresh();
                    retryCount++;
                    Log.i("[TuneUp-Defrag] {DiskChange} retryCount = " + retryCount);
                }
                _pDeviceChangeTimer.Stop();
            }
            
        }
        #endregion

        private void LoadResource()
        {
        
        }

        /// <summary>
        /// Shows a one-button dialog whose caption, text and button label come from application
        /// resources, then records the click through SendGAManager.
        /// </summary>
        private void Btn_HowItWorks_Click(object sender, RoutedEventArgs e)
        {
            string strCaption = (string)System.Windows.Application.Current.FindResource("MUI_DiskDefragment");
            string strContent = (string)System.Windows.Application.Current.FindResource("MUI_DiskDefragmentHowItWorkDescription");
            DialogType_S.arg arg = new DialogType_S.arg(strCaption, strContent, (string)System.Windows.Application.Current.FindResource("MUI_OK"));
            Dialog.Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.SelectOption_s_1, arg);
            SendGAManager.Instance.SendGA(GADefine.ActionName.ALRIRIO_TuneUp, GADefine.ActionValue.AV_TuneUp_btnHowItWorksInDiskDefrag, null);
        }

        /// <summary>
        /// Keeps Select All enabled when checked, but only if at least one drive can be
        /// defragmented.
        /// </summary>
        private void checkBoxSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            if (_canDefragDriveCount > 0) {
                checkBoxSelectAll.IsEnabled = true;
            }
        }
    }
}
