using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Alririo.CareCenter.HDDType;
using System.Diagnostics;
using Monitor_daNetLib4;
using Alririo.CareCenter.ACCUtilities;
using System.Threading;
using LogDebug;
using DiagnosticPlugin;
using Alririo.CareCenter.ACCUIElements;
using DgLog = LogDebug;


namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public partial class DiskDefragControl : UserControl
    {
        #region Members

        private const int DEVICE_CHANGED_MONITOR_TIME = 1500;
        private const int MAX_RETRY_COUNT = 10;
        private static string logDefrag = "[Tuneup][DiskDefragControl]";
        private DiskDefragManager mgrDiskDefrag = new DiskDefragManager();
        private Disk disk = null;
        private List<Disk> _lCheckedDrives = new List<Disk>();
        private Disk analyzeDisk = null;
        private Disk optimizeDisk = null;
        private List<MyDiskInfo> _lDrives;
        private RequestQueue _qRequestQueue;
        private System.Timers.Timer _pDeviceChangeTimer = new System.Timers.Timer();
        private Thread thread;
        private AutoResetEvent _analyzeEvent;
        private AutoResetEvent _optimizeResetEvent;
        Alririo.CareCenter.ACCUtilities.DeviceChangeDetector _pDiskChangeDetector;

        private bool _bLockUI = false;
        private bool _bLaunchByCortana = false;
        private Timer _timeForInitialDrive = null;

        private int _canDefragDriveCount = 0;

        private MonitorDataHelper _dataHelper;

        private List<string> strResult = new List<string>();

        #endregion

        public DiskDefragControl(bool bLaunchByCortana = false)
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

            ThreadPool.QueueUserWorkItem(new WaitCallback(DiskDefragControl_Loaded));
        }
        private void Get_WMI_Info(ref List<string> strResult)
        {
            // query the management object by selecting only CDROM drive properties
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_CDROMDrive");

            // execute the query and fetch the results into our query object for processing
            ManagementObjectCollection managementObjectCollection = searcher.Get();
            foreach (ManagementObject managementObject in managementObjectCollection)
            {

                try
                {
                    strResult.Add(managementObject["Drive"].ToString());
                }
                catch
                {
                    strResult.Add(" ");
                }
            }
        }

        private bool CheckODD(string SelectPath)
        {
            if (strResult.Count > 0)
            {
                foreach (var it in strResult)
                {
                    if (it.Equals(SelectPath, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        private void DriveChangeEvent(List<HDDDeviceInfo> devices)
        {
            DgLog.Log.i($@"{logDefrag}[ListRefresh] DriveChangeEvent(List<HDDDeviceInfo> devices)");
            ListRefresh(false);
            if (_bLaunchByCortana)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grAnimation.Visibility = Visibility.Hidden;
                    grDrives.Visibility = Visibility.Visible;
                    checkBoxSelectAll.IsChecked = true;
                    checkBoxSelectAll_Click(null, null);
                    btnOptimize.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    _bLaunchByCortana = false;

                }));
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {

                    grAnimation.Visibility = Visibility.Hidden;
                    grDrives.Visibility = Visibility.Visible;
                }));
            }

        }

        #region Event Handler

        private void DiskDefragControl_Loaded(object state)
        {
            DgLog.Log.i($@"{logDefrag}[DiskDefragControl_Loaded] START.");

            Guid diskGuid = PnPDeviceHandler.GetDeviceInterfaceGuid(DeviceInterfaceGUID.GUID_DEVINTERFACE_DISK);

            _pDiskChangeDetector = DeviceChnageInstance.Instance.GetDeviceChangeInstance(diskGuid);
            _pDiskChangeDetector.DevicesChangeEvent += TriggerDeviceTimerCheck;

            DiskDefragInit();

            #region Pulling Real enumeration drives from ADS by Timer Control (For first time open UI)
            TimerCallback timerDelegate = new TimerCallback(Update);
            _timeForInitialDrive = new System.Threading.Timer(timerDelegate);
            _timeForInitialDrive.Change(0, 5000);
            #endregion

            if (_bLaunchByCortana)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grAnimation.Visibility = Visibility.Hidden;
                    grDrives.Visibility = Visibility.Visible;
                    checkBoxSelectAll.IsChecked = true;
                    checkBoxSelectAll_Click(null, null);
                    btnOptimize.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    _bLaunchByCortana = false;
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grAnimation.Visibility = Visibility.Hidden;
                    grDrives.Visibility = Visibility.Visible;
                }));
            }            

            DgLog.Log.i($@"{logDefrag}[DiskDefragControl_Loaded] END.");
        }


        private void Update(object state)
        {
            var devices = ACCADSManager._Instance.GetCurrentDrive();
            if(devices.Count != 0)
            {
                _timeForInitialDrive.Dispose();
                ListRefresh(true);
            }
        }

        public void Release()
        {
            DgLog.Log.i($@"{logDefrag}[Release] START.");

            if ((thread != null) && (thread.IsAlive))
            {
                thread.Abort();
                thread = null;
            }

            foreach (Disk disk in lvDrives.Items)
            {
                if (!disk.GetStatus().Equals(DefragStatus.READY))
                {
                    CancelAnalyzeOrDefrag(disk);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        DgLog.Log.i($@"{logDefrag}[Release] Watcher: " + disk.m_DiskEventQuery.Watcher);
                        disk.m_DiskEventQuery.Watcher.Stop();
                    }
                    catch (Exception e)
                    {
                        DgLog.Log.e($@"{logDefrag}[Release] Watcher Stop Error ", e);
                    }

                }));
            }
            _qRequestQueue = null;

            DgLog.Log.i($@"{logDefrag}[Release] END.");
        }

        public void DiskDefragInit(bool init = true)
        {
            DgLog.Log.i($@"{logDefrag}[DiskDefragInit] START.");

            var lstADSHDDInfor = ACCADSManager._Instance.GetCurrentDrive();
            _lDrives = mgrDiskDefrag.GetDriveInfo();
            _canDefragDriveCount = 0;

            foreach (MyDiskInfo diskInfo in _lDrives)
            {
                if (init && !CheckODD(diskInfo.DiskName))
                {
                    var findInADS = lstADSHDDInfor.Find(item => (item._Partition.Equals(diskInfo.DiskName, StringComparison.OrdinalIgnoreCase)));
                    var typ = Alririo.CareCenter.HDDType.DriveType.UnKnown;
                    if (findInADS != null)
                        typ = findInADS._DeviceType;
                    DgLog.Log.i($@"{logDefrag}[DiskDefragInit] Drive: " + diskInfo.DiskName + " type = " + typ);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        disk = new Disk(diskInfo.VolumeID, diskInfo.DiskName, diskInfo.DiskLabel, diskInfo.DiskFormat,
                            diskInfo.FragmentSpace, diskInfo.LastRunTime, diskInfo.Type, typ, DefragStatus.READY);
                        disk.cancelObj += new Disk.Delegate(CancelAnalyzeOrDefrag);
                        disk.checkedObj += new Disk.Delegate(AddCheckedDrive);
                        disk.uncheckedObj += new Disk.Delegate(RemoveCheckedDrive);
                        disk.m_DiskEventQuery.DiskEventArrived += new EventHandler<DiskWqlEventQuery.DiskEventArrivedEventArgs>(DiskUpdateEvent);
                        disk.tellUIEnableSelectAll += new Disk.DelegateModifyUI(EnableAllControlElements);
                        disk.tellUIDisableSelectAll += new Disk.DelegateModifyUI(DisableAllControlElements);
                        lvDrives.Items.Add(disk);
                        lvDrives.IsEnabled = true;

                        if (disk._type != System.IO.DriveType.Removable)
                        {
                            if (disk._diskType == Alririo.CareCenter.HDDType.DriveType.HDD)
                            {
                                _canDefragDriveCount++;
                            }
                        }
                    }));
                }
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                DgLog.Log.i($@"{logDefrag}[_canDefragDriveCount] = " + _canDefragDriveCount);
                if (_canDefragDriveCount > 0)
                {
                    checkBoxSelectAll.IsEnabled = true;
                }
            }));

            DgLog.Log.i($@"{logDefrag}[DiskDefragInit] END.");
        }

        #endregion

        #region Operation

        public void AddCheckedDrive(Disk drive)
        {
            DgLog.Log.i($@"{logDefrag}[AddCheckedDrive] START.");

            try
            {
                _qRequestQueue.Push(drive);
                _lCheckedDrives.Add(drive);
            }
            catch (Exception e)
            {
                DgLog.Log.e($@"{logDefrag}[AddCheckedDrive] Add: " + drive);
            }

            if (_qRequestQueue != null && !_qRequestQueue.IsEmpty() && _lCheckedDrives.Count() != 0)
            {
                btnAnalyze.IsEnabled = true;
                btnOptimize.IsEnabled = true;
            }

            CheckSelectAll();

            DgLog.Log.i($@"{logDefrag}[AddCheckedDrive] END.");
        }

        public void RemoveCheckedDrive(Disk drive)
        {
            DgLog.Log.i($@"{logDefrag}[RemoveCheckedDrive] START.");

            if (!_qRequestQueue.IsEmpty() && _lCheckedDrives.Count() != 0)
            {
                try
                {
                    _qRequestQueue.Remove(drive);
                    _lCheckedDrives.Remove(drive);
                }
                catch (Exception e)
                {
                    DgLog.Log.e($@"{logDefrag}[RemoveCheckedDrive] Remove: " + drive);
                }
            }

            if (_qRequestQueue.IsEmpty() && _lCheckedDrives.Count() == 0)
            {
                btnAnalyze.IsEnabled = false;
                btnOptimize.IsEnabled = false;
            }

            CheckSelectAll();

            DgLog.Log.i($@"{logDefrag}[RemoveCheckedDrive] END.");
        }

        public void CancelAnalyzeOrDefrag(Disk drive)
        {
            DgLog.Log.i($@"{logDefrag}[CancelAnalyzeOrDefrag] START.");

            switch (drive.GetStatus())
            {
                case DefragStatus.WAITING:
                    RemoveCheckedDrive(drive);
                    CompleteWorkByDisk(drive);
                    break;
                case DefragStatus.DEFRAGMENTING:
                    KillDefragProcess();
                    CompleteWorkByDisk(drive);
                    break;
                case DefragStatus.ANALYZING:
                    KillDefragProcess();
                    CompleteWorkByDisk(drive);
                    break;
                default:
                    break;
            }

            DgLog.Log.i($@"{logDefrag}[CancelAnalyzeOrDefrag] END.");
        }

        private void KillDefragProcess()
        {
            Process[] myProcesses = Process.GetProcessesByName("defrag");
            var myProcessesList = myProcesses.ToList();
            foreach (var item in myProcessesList)
            {
                item.Kill();
            }
        }

        private void DiskUpdateEvent(object sender, DiskWqlEventQuery.DiskEventArrivedEventArgs e)
        {
            DgLog.Log.i($@"{logDefrag}[DiskUpdateEvent] START. Update Disk: " + e.Disk.GetName());
            DiskUpdate(e.Disk);
            DgLog.Log.i($@"{logDefrag}[DiskUpdateEvent] END.");
        }

        private void DiskUpdate(Disk disk)
        {
            DgLog.Log.i($@"{logDefrag}[DiskUpdate] START. Update Disk: " + disk.GetName());

            _lDrives.Clear();
            _lDrives = mgrDiskDefrag.GetDriveInfo();
            List<HDDDeviceInfo> lstADSHDDInfor = ACCADSManager._Instance.GetCurrentDrive();

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                List<MyDiskInfo> findList = _lDrives.FindAll(item => (item.VolumeID.Equals(disk.GetVolumeID(), StringComparison.OrdinalIgnoreCase)));
                foreach (MyDiskInfo finddisk in findList)
                {
                    var findInADS = lstADSHDDInfor.Find(item => (item._Partition.Equals(finddisk.DiskName, StringComparison.OrdinalIgnoreCase)));
                    if (findInADS == null)
                    {
                        disk.Update(finddisk.DiskName, finddisk.DiskLabel, finddisk.DiskFormat, finddisk.FragmentSpace, finddisk.LastRunTime, finddisk.Type, Alririo.CareCenter.HDDType.DriveType.UnKnown);
                    }
                    else
                    {
                        disk.Update(finddisk.DiskName, finddisk.DiskLabel, finddisk.DiskFormat, finddisk.FragmentSpace, finddisk.LastRunTime, finddisk.Type, findInADS._DeviceType);
                    }
                    disk.checkBoxDisk.IsEnabled = !_bLockUI;
                }
            }));

            DgLog.Log.i($@"{logDefrag}[DiskUpdate] END.");
        }

        private bool ListRefresh(bool is_re_update = false)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btnRefresh.IsEnabled = false;
            }));

            bool isTheSameList = false;

            try
            {
                DgLog.Log.i($@"{logDefrag}[ListRefresh] START. Update Disk: ");

                int oldCount = _lDrives.Count;
                _lDrives.Clear();
                _lDrives = mgrDiskDefrag.GetDriveInfo();
                int nowCount = _lDrives.Count;

                if (oldCount == nowCount)
                {
                    isTheSameList = true;
                }

                List<HDDDeviceInfo> lstADSHDDInfor = ACCADSManager._Instance.GetCurrentDrive();
                List<Disk> findList;
                List<Disk> _lDrivesCopy = lvDrives.Items.Cast<Disk>().ToList();
                _canDefragDriveCount = 0;

                foreach (MyDiskInfo diskInfo in _lDrives)
                {
                    if (!CheckODD(diskInfo.DiskName))
                    {
                        findList = _lDrivesCopy.FindAll(item => (item.GetVolumeID().Equals(diskInfo.VolumeID, StringComparison.OrdinalIgnoreCase)));
                        if (findList.Count != 0)
                        {
                            //disk already exists
                            foreach (Disk item in findList)
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    var finddisk = lstADSHDDInfor.Find(ADSdisk => ADSdisk._Partition.Equals(diskInfo.DiskName, StringComparison.OrdinalIgnoreCase));
                                    if (finddisk == null)
                                    {
                                        item.Update(diskInfo.DiskName, diskInfo.DiskLabel, diskInfo.DiskFormat, diskInfo.FragmentSpace, diskInfo.LastRunTime, diskInfo.Type, Alririo.CareCenter.HDDType.DriveType.UnKnown);
                                    }
                                    else
                                    {
                                        item.Update(diskInfo.DiskName, diskInfo.DiskLabel, diskInfo.DiskFormat, diskInfo.FragmentSpace, diskInfo.LastRunTime, diskInfo.Type, finddisk._DeviceType);
                                    }
                                }));
                                
                                _lDrivesCopy.Remove(item);

                                if (item._type != System.IO.DriveType.Removable)
                                {
                                    if (item._diskType == Alririo.CareCenter.HDDType.DriveType.HDD)
                                    {
                                        _canDefragDriveCount++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (!is_re_update)
                            {
                                //no such disk exists => insert to list
                                var findInADS = lstADSHDDInfor.Find(ADSdisk => ADSdisk._Partition.Equals(diskInfo.DiskName, StringComparison.OrdinalIgnoreCase));
                                var typ = Alririo.CareCenter.HDDType.DriveType.UnKnown;
                                if (findInADS != null)
                                    typ = findInADS._DeviceType;
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    disk = new Disk(diskInfo.VolumeID, diskInfo.DiskName, diskInfo.DiskLabel, diskInfo.DiskFormat,
                                        diskInfo.FragmentSpace, diskInfo.LastRunTime, diskInfo.Type, typ, DefragStatus.READY);
                                    disk.cancelObj += new Disk.Delegate(CancelAnalyzeOrDefrag);
                                    disk.checkedObj += new Disk.Delegate(AddCheckedDrive);
                                    disk.uncheckedObj += new Disk.Delegate(RemoveCheckedDrive);
                                    disk.m_DiskEventQuery.DiskEventArrived += new EventHandler<DiskWqlEventQuery.DiskEventArrivedEventArgs>(DiskUpdateEvent);
                                    disk.tellUIEnableSelectAll += new Disk.DelegateModifyUI(EnableAllControlElements);
                                    disk.tellUIDisableSelectAll += new Disk.DelegateModifyUI(DisableAllControlElements);
                                    disk.checkBoxDisk.IsEnabled = !_bLockUI;
                                    lvDrives.Items.Add(disk);
                                    lvDrives.IsEnabled = true;
                                    DgLog.Log.i($@"{logDefrag}[ListRefresh] QQQQQQQQQQQQ Drive: " + disk._name + " type = " + disk._diskType);

                                    if (disk._type != System.IO.DriveType.Removable)
                                    {
                                        if (disk._diskType == Alririo.CareCenter.HDDType.DriveType.HDD)
                                        {
                                            _canDefragDriveCount++;
                                        }
                                    }

                                    DgLog.Log.i($@"{logDefrag}[ListRefresh] QQQQQQQQQQQQ! Drive: " + disk._name + " type = " + disk._diskType);
                                }));
                            }
                        }
                    }
                }

                foreach (Disk d in _lDrivesCopy)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        d.m_DiskEventQuery.Watcher.Stop();
                        lvDrives.Items.Remove(d);
                    }));
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_canDefragDriveCount > 0)
                    {
                        checkBoxSelectAll.IsEnabled = true;
                    }
                }));

                DgLog.Log.i($@"{logDefrag}[ListRefresh] END.");
            }
            catch (Exception ex)
            {
                DgLog.Log.i($@"{logDefrag}[ListRefresh] crash GG." + ex.ToString());
            }

            if (!_bLockUI)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    btnRefresh.IsEnabled = true;
                }));
            }

            return isTheSameList;
        }

        private void AnalyzeWorker()
        {
            DgLog.Log.i($@"{logDefrag}[AnalyzeWorker] START.");

            while (!_qRequestQueue.IsEmpty())
            {
                try
                {
                    analyzeDisk = _qRequestQueue.Pull();

                    ChangeStatusByDisk(analyzeDisk, DefragStatus.ANALYZING);
                    analyzeDisk.DiskAnalyze();
                    CompleteWorkByDisk(analyzeDisk);
                }
                catch (Exception e)
                {
                    DgLog.Log.e($@"{logDefrag}[AnalyzeWorker] " + e.Message);
                }
            }

            EnableAllControlElements();
        }

        private void OptimizeWorker()
        {
            DgLog.Log.i($@"{logDefrag}[OptimizeWorker] START.");

            while (!_qRequestQueue.IsEmpty())
            {
                try
                {
                    optimizeDisk = _qRequestQueue.Pull();
                    _lCheckedDrives.Remove(optimizeDisk);

                    ChangeStatusByDisk(optimizeDisk, DefragStatus.DEFRAGMENTING);
                    updateRegisterKeyflag(true);
                    optimizeDisk.DiskOptimize();
                    CompleteWorkByDisk(optimizeDisk);
                }
                catch (Exception e)
                {
                    DgLog.Log.e($@"{logDefrag}[OptimizeWorker] " + e.Message);
                }
            }

            EnableAllControlElements();
        }

        #region Action by disk
        private void CompleteWorkByDisk(Disk analyzeDisk)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _lCheckedDrives.Remove(analyzeDisk);
                analyzeDisk.ChangeStatus(DefragStatus.READY);
                analyzeDisk.checkBoxDisk.IsChecked = false;
            }));
            updateRegisterKeyflag(false);
            DiskUpdate(analyzeDisk);
        }

        private void ChangeStatusByDisk(Disk analyzeDisk, DefragStatus status)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                analyzeDisk.ChangeStatus(status);
            }));
        }
        #endregion

        private void updateRegisterKeyflag(bool executing)
        {
            if (_dataHelper == null)
                _dataHelper = new MonitorDataHelper(MonitorEnums.Plugins.TuneUp);
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.AllDrivesDefragment.ToString(), "UIExecuting", executing.ToString().ToLower());
        }
        #endregion

        #region UI element event
        private void btnAnalyze_Click(object sender, RoutedEventArgs e)
        {
            DisableAllControlElements();

            foreach (Disk disk in _lCheckedDrives)
            {
                disk.ChangeStatus(DefragStatus.WAITING);
            }

            this.thread = new Thread(new ThreadStart(this.AnalyzeWorker));
            this.thread.IsBackground = true;
            this.thread.Priority = ThreadPriority.Highest;
            this.thread.Start();

#if CADT_Test
#else
            SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_STAET, GADefine.ActionValue.Analyze_Drive, null);
#endif
        }

        private void btnOptimize_Click(object sender, RoutedEventArgs e)
        {
            DisableAllControlElements();

            foreach (Disk disk in _lCheckedDrives)
            {
                disk.ChangeStatus(DefragStatus.WAITING);
            }

            this.thread = new Thread(new ThreadStart(this.OptimizeWorker));
            this.thread.IsBackground = true;
            this.thread.Priority = ThreadPriority.Highest;
            this.thread.Start();


#if CADT_Test
#else
            SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_STAET, GADefine.ActionValue.Optimize_Drive, null);
#endif
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            ListRefresh(false);
            SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_STAET, GADefine.ActionValue.Refresh_Drive, null);
        }

        private void checkBoxSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxSelectAll.IsChecked == true)
            {
                foreach (Disk disk in lvDrives.Items)
                {
                    if (!disk.m_nLockCheckBox)
                    {
                        if (disk.checkBoxDisk.IsChecked == false)
                        {
                            disk.checkBoxDisk.IsChecked = true;
                        }
                    }
                }
            }
            else
            {
                foreach (Disk disk in lvDrives.Items)
                {
                    if (!disk.m_nLockCheckBox)
                    {
                        if (disk.checkBoxDisk.IsChecked == true)
                        {
                            disk.checkBoxDisk.IsChecked = false;
                        }
                    }
                }
            }
        }

        private void DisableAllControlElements()
        {
            _bLockUI = true;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btnAnalyze.IsEnabled = false;
                btnOptimize.IsEnabled = false;
                btnRefresh.IsEnabled = false;
                checkBoxSelectAll.IsEnabled = false;

                foreach (Disk disk in lvDrives.Items)
                {
                    if (!disk.m_nLockCheckBox)
                    {
                        disk.checkBoxDisk.IsEnabled = false;
                    }
                }
            }));
        }

        private void EnableAllControlElements()
        {
            _bLockUI = false;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btnRefresh.IsEnabled = true;

                if (_canDefragDriveCount > 0)
                {
                    checkBoxSelectAll.IsEnabled = true;
                }

                foreach (Disk disk in lvDrives.Items)
                {
                    if (!disk.m_nLockCheckBox)
                    {
                        disk.checkBoxDisk.IsEnabled = true;
                    }
                }
            }));
        }

        private void CheckSelectAll()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool tmpSelectAll = true;

                foreach (Disk disk in lvDrives.Items)
                {
                    if (!disk.m_nLockCheckBox)
                    {
                        if (disk.checkBoxDisk.IsChecked == false)
                        {
                            tmpSelectAll = false;
                            break;
                        }
                    }
                }

                checkBoxSelectAll.IsChecked = tmpSelectAll;
            }));
        }
        #endregion

        #region Drive Change
        private void TriggerDeviceTimerCheck(object sender, EventArgs e)
        {
            bool lockTaken = false;
            System.Timers.Timer deviceChangeTimer = null;
            try
            {
                Monitor.Enter(deviceChangeTimer = this._pDeviceChangeTimer, ref lockTaken);

                DgLog.Log.i("[TuneUp-Defrag] {DevicesChangeEvent} is triggered");
                _pDeviceChangeTimer.Stop();
                _pDeviceChangeTimer.Interval = DEVICE_CHANGED_MONITOR_TIME;
                _pDeviceChangeTimer.Start();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(deviceChangeTimer);
                }
            }
        }

        public void DiskChange(object sender, EventArgs e)
        {
            DgLog.Log.i($@"{logDefrag}[ListRefresh] DiskChange(object sender, EventArgs e)");

            bool lockTaken = false;
            System.Timers.Timer deviceChangeTimer = null;
            try
            {
                Monitor.Enter(deviceChangeTimer = this._pDeviceChangeTimer, ref lockTaken);

                int retryCount = 0;
                bool isRetry = true;
                while (isRetry && retryCount < MAX_RETRY_COUNT)
                {
                    isRetry = ListRefresh();
                    retryCount++;                    
                    DgLog.Log.i($@"[TuneUp-Defrag] {{DiskChange}} retryCount = " + retryCount);
                }

                _pDeviceChangeTimer.Stop();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(deviceChangeTimer);
                }
            }
        }
        #endregion

        #region Dictionary method
        private void LoadResource()
        {
        }

        #endregion

        #region HowItWorks
        private void Btn_HowItWorks_Click(object sender, RoutedEventArgs e)
        {
            string title = (string)Application.Current.FindResource("MUI_DiskDefragment");
            string msg = (string)Application.Current.FindResource("MUI_DiskDefragmentHowItWorkDescription");
            DialogType_S.arg tmp_HowItworkingData = new DialogType_S.arg(title, msg, (string)Application.Current.FindResource("MUI_OK"));


            ACCUIElements.Dialog.Box._Show(ACCUIElements.Dialog.Type.S, tmp_HowItworkingData);

            SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_STAET, GADefine.ActionValue.Info_Defrag, null);
        }
        #endregion

        private void checkBoxSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            if (_canDefragDriveCount > 0)
            {
                checkBoxSelectAll.IsEnabled = true;
            }
        }
    }
}
