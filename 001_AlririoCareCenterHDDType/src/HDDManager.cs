/*
 * Polls stored drive records on a timer and tells subscribers when the set of drives changes. Each
 * tick reads up to twenty numbered slots through ReadWriteIni in two forms, a basic list and a
 * detail list, turns each slot's type text into a DriveType value, and drops empty slots. A change
 * is detected only by comparing list counts, which raises DriveChangeEvent. Once the detail list
 * has held steady for a tick, DriveFinishEvent is raised. After that event has reached a
 * subscriber, polling slows from every 5 seconds to every 60 seconds.
 */
using System;
using System.IO;
using System.Threading;
using ACCPipes;
using System.Collections.Generic;
using Monitor_daNetLib4;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.HDDType
{
    /// <summary>
    /// Holds one drive slot's values as read from the store; the constructor copies its arguments
    /// without checking them.
    /// </summary>
    public class HDDDeviceInfo
    {
        public string _HDDName = "";
        /// <summary>
        /// Stays UnKnown when the stored type text matches none of the recognised names.
        /// </summary>
        public DriveType _DeviceType = DriveType.UnKnown;
        public string _Partition = "";
        public string _HDDSN = "";

        public HDDDeviceInfo(string hDDName, string partition, DriveType deviceType, string SN)
        {
            this._HDDName = hDDName;
            this._DeviceType = deviceType;
            this._Partition = partition;
            this._HDDSN = SN;
        }
    }

    /// <summary>
    /// Update runs on thread-pool timer threads, so both events are raised on those threads, not on
    /// the thread that called StartMonitor.
    /// </summary>
    public class ACCADSManager
    {
        ACCPipes.PipeServer _pipeServer = null;
        private List<HDDDeviceInfo> _currentDriveList;
        private List<HDDDeviceInfo> _currentDriveList_detail;
        static ACCADSManager _instance;

        /// <summary>
        /// Polling period in milliseconds once the first drive report has been delivered.
        /// </summary>
        private readonly int _delayTime = 60000;

        private Timer _timeForDriveChange;
        /// <summary>
        /// Set once the timer has switched to the slow period; nothing here clears it, so the
        /// switch happens at most once per instance.
        /// </summary>
        private bool _delayTriggerChange;

        public delegate void DriveInitailFinishHandler(List<HDDDeviceInfo> devices);
        public delegate void DriveEventHandler(List<HDDDeviceInfo> devices);

        /// <summary>
        /// Source of every per-slot value that the two readers below use.
        /// </summary>
        ReadWriteIni writeIni = new ReadWriteIni();

        private Monitor_daNetLib4.MonitorDataHelper _dataHelper;
        public ACCADSManager()
        {
            // Because both lists start empty, the first poll that finds any drive differs in count
            // and raises DriveChangeEvent.
            _currentDriveList = new List<HDDDeviceInfo>();
            _currentDriveList_detail = new List<HDDDeviceInfo>();
        }

        #region Variable

        #region DriverFinishInitial
        DriveInitailFinishHandler _driveFinishHandler;
        /// <summary>
        /// Becomes true only if the finish event had a subscriber when it was sent; with none
        /// attached, Update retries on each tick.
        /// </summary>
        private bool _initialDriveSuccess;
        /// <summary>
        /// Creates the shared instance on first read and returns the same one afterwards.
        /// </summary>
        public static ACCADSManager _Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ACCADSManager();

                return _instance;
            }
        }

        public event DriveInitailFinishHandler DriveFinishEvent
        {
            add { _driveFinishHandler += value; }
            remove { _driveFinishHandler -= value; }
        }

        void SendDriveFinishEvent(List<HDDDeviceInfo> devices)
        {
            if (_driveFinishHandler != null)
            {
                _driveFinishHandler(devices);
                _initialDriveSuccess = true;
            }
        }
        #endregion

        #region OnDriverChange
        DriveEventHandler _driveChangeHandler;

        public event DriveEventHandler DriveChangeEvent
        {
            add { _driveChangeHandler += value; }
            remove { _driveChangeHandler -= value; }
        }

        void SendEvent(List<HDDDeviceInfo> devices)
        {
            if (_driveChangeHandler != null)
            {
                _driveChangeHandler(devices);
            }
        }
        #endregion
        #endregion
        #region Function
        public void Release()
        {
            if (_timeForDriveChange != null)
            {
                _timeForDriveChange.Dispose();
            }
        }

        public void StartMonitor()
        {
            // A due time of 0 runs the first poll at once, then every 5000 ms until Update
            // reschedules the timer.
            TimerCallback tcb = Update;
            _timeForDriveChange = new Timer(tcb);
            _timeForDriveChange.Change(0, 5000);

        }

        private void Update(Object state)
        {
            // The basic list is read with the flag false and the detail list with the flag true;
            // both are re-read on every tick.
            List<HDDDeviceInfo> devices = GetHDDInformation();
            List<HDDDeviceInfo> devices_detail = GetHDDInformation_Detail_Version();
            
            // Once initial success is recorded and a drive is present, the timer fires again at
            // once and then every _delayTime ms.
            if (!_delayTriggerChange && devices.Count != 0 && _initialDriveSuccess == true)
            {
                _timeForDriveChange.Change(0, _delayTime);
                _delayTriggerChange = true;
            }
            if (_currentDriveList == null)
            {
                _currentDriveList = devices;
                SendEvent(_currentDriveList);
            }
            else if (_currentDriveList.Count != devices.Count)
            {
                _currentDriveList = devices;
                SendEvent(_currentDriveList);
            }
            devices = null;


            // This repeats the check above for the detail list; with the flag already set, it only
            // acts when the basic list was empty.
            if (!_delayTriggerChange && devices_detail.Count != 0 && _initialDriveSuccess == true)
            {
                _timeForDriveChange.Change(0, _delayTime);
                _delayTriggerChange = true;
            }
            if (_currentDriveList_detail == null)
            {
                _currentDriveList_detail = devices_detail;
                SendEvent(_currentDriveList_detail);
                // Returning here means the finish event waits for a tick with no count change. For
                // example, tick 1 finds 2 drives against 0 and returns, tick 2 still finds 2 and
                // sends the finish event, and tick 3 slows the timer.
                return;
            }
            else if (_currentDriveList_detail.Count != devices_detail.Count)
            {
                _currentDriveList_detail = devices_detail;
                SendEvent(_currentDriveList_detail);
                return;
            }

            //If the Drive List didnt change trigger the event with current drive list.
            if (!_initialDriveSuccess && devices_detail.Count != 0)
            {
                // Passes the freshly read list, which may be a different instance from
                // _currentDriveList_detail though it has the same count.
                SendDriveFinishEvent(devices_detail);                
            }
            devices = null;
        }

        public List<HDDDeviceInfo> GetCurrentDrive()
        {
            // Returns the stored reference. Update replaces the reference rather than editing the
            // list, so a list a caller already holds does not change.
            return _currentDriveList;
        }

        public List<HDDDeviceInfo> GetCurrentDrive_detail()
        {
            return _currentDriveList_detail;
        }

        public List<HDDDeviceInfo> GetHDDInformation_Detail_Version()
        {
            List<HDDDeviceInfo> devices = new List<HDDDeviceInfo>();
            for (int i = 0; i < 20; i++)
            {
                string _partition = string.Empty;
                string _driveName = string.Empty;
                string _deviceType = string.Empty;
                string _SN = string.Empty;
                DriveType deviceType = DriveType.UnKnown;
                // Slots are numbered from 1 to 20; the final true selects the detail form of each
                // value.
                writeIni.GetDriveInfo_ADS(ref _partition, i + 1, CompareStates.PARTITION, true);
                writeIni.GetDriveInfo_ADS(ref _driveName, i + 1, CompareStates.DRVIENAME, true);
                writeIni.GetDriveInfo_ADS(ref _deviceType, i + 1, CompareStates.DEVICETYPE, true);
                writeIni.GetDriveInfo_ADS(ref _SN, i + 1, CompareStates.DRVIESN, true);

                // Matching is exact and case-sensitive against the enum member names; this reader
                // also knows OPTANE and OPTANE_SSD.
                if (_deviceType.Equals(DriveType.HDD.ToString("F")))
                {
                    deviceType = DriveType.HDD;
                }
                else if (_deviceType.Equals(DriveType.SSD.ToString("F")))
                {
                    deviceType = DriveType.SSD;
                }
                else if (_deviceType.Equals(DriveType.EMMC.ToString("F")))
                {
                    deviceType = DriveType.EMMC;
                }
                else if (_deviceType.Equals(DriveType.UnKnown.ToString("F")))
                {
                    deviceType = DriveType.UnKnown;
                }
                else if (_deviceType.Equals(DriveType.NvME.ToString("F")))
                {
                    deviceType = DriveType.NvME;
                }
                else if (_deviceType.Equals(DriveType.OPTANE.ToString("F")))
                {
                    deviceType = DriveType.OPTANE;
                }
                else if (_deviceType.Equals(DriveType.OPTANE_SSD.ToString("F")))
                {
                    deviceType = DriveType.OPTANE_SSD;
                }
                else if (_deviceType.Equals(DriveType.UFS.ToString("F")))
                {
                    deviceType = DriveType.UFS;
                }

                HDDDeviceInfo driveInfo = new HDDDeviceInfo(_driveName, _partition, deviceType, _SN);

                // A name of "NULL" marks an empty slot and is skipped, so a list index need not
                // equal its slot number minus one.
                if (_driveName != "NULL")
                    devices.Add(driveInfo);
            }
            return devices;
        }

        /// <summary>
        /// 取得當前HDD資訊
        /// </summary>
        /// <returns></returns>
        private List<HDDDeviceInfo> GetHDDInformation()
        {
            List<HDDDeviceInfo> devices = new List<HDDDeviceInfo>();
            for (int i = 0; i < 20; i++)
            {
                string _partition = string.Empty;
                string _driveName = string.Empty;
                string _deviceType = string.Empty;
                string _SN = string.Empty;
                DriveType deviceType = DriveType.UnKnown;
                // The same slot reads as the detail version, but with the flag false.
                writeIni.GetDriveInfo_ADS(ref _partition, i + 1, CompareStates.PARTITION, false);
                writeIni.GetDriveInfo_ADS(ref _driveName, i + 1, CompareStates.DRVIENAME, false);
                writeIni.GetDriveInfo_ADS(ref _deviceType, i + 1, CompareStates.DEVICETYPE, false);
                writeIni.GetDriveInfo_ADS(ref _SN, i + 1, CompareStates.DRVIESN, false);               
                

                // This chain has no OPTANE cases, so OPTANE and OPTANE_SSD text leaves the type as
                // UnKnown in the basic list.
                if (_deviceType.Equals(DriveType.HDD.ToString("F")))
                {
                    deviceType = DriveType.HDD;
                }
                else if (_deviceType.Equals(DriveType.SSD.ToString("F")))
                {
                    deviceType = DriveType.SSD;
                }
                else if (_deviceType.Equals(DriveType.EMMC.ToString("F")))
                {
                    deviceType = DriveType.EMMC;
                }
                else if (_deviceType.Equals(DriveType.UnKnown.ToString("F")))
                {
                    deviceType = DriveType.UnKnown;
                }
                else if (_deviceType.Equals(DriveType.NvME.ToString("F")))
                {
                    deviceType = DriveType.NvME;
                }
                else if (_deviceType.Equals(DriveType.UFS.ToString("F")))
                {
                    deviceType = DriveType.UFS;
                }
              
                HDDDeviceInfo driveInfo = new HDDDeviceInfo(_driveName, _partition, deviceType, _SN);

                // Empty slots are dropped here too, so the count compared in Update is the number
                // of named drives.
                if (_driveName != "NULL")
                    devices.Add(driveInfo);
            }
            return devices;

        }
        #endregion
    }

    #region DataStructure
    /// <summary>
    /// Set the DiskFormat.
    /// </summary>
    public enum DiskFormat
    {
        FAT16,
        FAT32,
        FAT64,
        NTFS,
        SSD
    }

    /// <summary>
    /// For Defrag GUI Status Message
    /// </summary>
    public enum DefragStatus
    {
        UNKNOWN,
        READY,
        ANALYZING,
        DEFRAGMENTING,
        WAITING
    }

    /// <summary>
    /// For Alririo Drive Detection
    /// </summary>
    public enum DriveType
    {
        /// <summary>
        /// Update matches member names against stored text, so renaming a member changes which
        /// records are recognised.
        /// </summary>
        HDD,
        SSD,
        EMMC,
        UnKnown,
        NvME,
        OPTANE,
        OPTANE_SSD,
        UFS,
    }

    /// <summary>
    /// Disk Information
    /// </summary>
    public struct MyDiskInfo
    {
        public string VolumeID;
        public string DiskName;
        public string DiskLabel;
        public string DiskFormat;
        public string FragmentSpace;
        public DateTime LastRunTime;
        /// <summary>
        /// This is the framework's System.IO.DriveType, not the DriveType enum declared in this
        /// namespace.
        /// </summary>
        public System.IO.DriveType Type;
    }
    #endregion
}
