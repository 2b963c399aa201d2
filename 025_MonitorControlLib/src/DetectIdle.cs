/*
 * Watches user idleness and system load and raises an event when the loading status moves between
 * Busy, Normal and Idle. A one-second timer starts when Inst is first read. On each tick where the
 * user has been idle long enough, it samples CPU and disk usage through CPUMemoryUsage. Once
 * enough samples build up, they are averaged and the lists are emptied. DetectStatus then compares
 * the averages with the thresholds, and NotifyIfStatusChanged raises the event only when the
 * result differs from the stored status.
 */
using Monitor_daNetLib4;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MonitorControlLib
{
    public class DetectIdle
    {
        public class SystemLoadingEventArgs : EventArgs
        {
           public MonitorEnums.SystemLoadingStatus _status = MonitorEnums.SystemLoadingStatus.Unknow;

            public SystemLoadingEventArgs(MonitorEnums.SystemLoadingStatus status)
            {
                _status = status;
            }
        }

        public delegate void SystemLoadingEventHandler(object sender, SystemLoadingEventArgs e);

        /// <summary>
        /// A value set here applies only to the next averaging, because each averaging resets the
        /// count to 30.
        /// </summary>
        public int MinAverageCount {
            get { return MIN_COUNT; }
            set { MIN_COUNT = value; }
        }

        /// <summary>
        /// Compared directly with the value from Win32API.GetIdleTime, so both must be in the same
        /// unit.
        /// </summary>
        public int UserIdleTime
        {
            get { return USER_IDLE_TIME; }
            set { USER_IDLE_TIME = value; }
        }

		/// <summary>
		/// Inclusive upper limits on the averaged CPU and disk percentages, as used by
		/// DetectStatus.
		/// </summary>
		public int CpuThreshold
        {
            get { return CPU_threshold; }
            set { CPU_threshold = value; }
        }

		public int DiskThreshold
        {
            get { return DISK_threshold; }
            set { DISK_threshold = value; }
        }
        private static DetectIdle _instance;

        private uint IdleTime;
        private bool isIdle;
        System.Timers.Timer CheckIdleTimer = new System.Timers.Timer();
        List<float> cpuUsage_list = new List<float>();
		List<float> diskUsage_list = new List<float>();

        float cpuUsage_list_Avg = -1;
		float diskUsage_list_Avg = -1;

        int MIN_COUNT = 15;
        int USER_IDLE_TIME = 30000; //30 seconds
        int CPU_threshold = 70;
		int DISK_threshold = 90;

        private MonitorEnums.SystemLoadingStatus _sysLoadingStatus = MonitorEnums.SystemLoadingStatus.Unknow;

        public static DetectIdle Inst
        {
            get
            {
                if (_instance == null)
                    _instance = new DetectIdle();
                return _instance;
            }
        }

        /// <summary>
        /// Raised from the System.Timers.Timer callback, so handlers run on a thread-pool thread
        /// rather than a UI thread.
        /// </summary>
        public event SystemLoadingEventHandler _EvtSystemLoadingStatusChanged;

        DetectIdle()
        {
            CheckIdleTimer.Interval = 1000;
            CheckIdleTimer.Elapsed += new System.Timers.ElapsedEventHandler(CheckIdleTimer_Tick);
            CheckIdleTimer.Start() ;
        }
        /// <summary>
        /// Samples are collected only on idle ticks and are kept across non-idle gaps, so one
        /// average can mix readings from separate idle spells.
        /// </summary>
        void CheckIdleTimer_Tick(object sender, EventArgs e)
        {
            if (!CheckUserIdle())
            {
                return;
            }

            CPUMemoryUsage.Inst.updateValue();

            cpuUsage_list.Add(CPUMemoryUsage.Inst.getCurrentCpuUsage());
			diskUsage_list.Add(CPUMemoryUsage.Inst.getCurrentDiskUsage());

            // While another tick is averaging, this tick's sample is still added, but no second
            // averaging starts.
            if (_lock)
                return;

            // With the default 15, the first average is taken on the 16th idle sample, about 16
            // idle seconds. Each later average needs 31 samples.
            if (cpuUsage_list.Count > MIN_COUNT)
            {
                MIN_COUNT = 30;
                _lock = true;
                cpuUsage_list_Avg = cpuUsage_list.Average();
				diskUsage_list_Avg = diskUsage_list.Average();
                cpuUsage_list.Clear();
				diskUsage_list.Clear();
                // DetectStatus calls CheckUserIdle again, which can reset the stored status to
                // Busy just before the comparison in NotifyIfStatusChanged.
                NotifyIfStatusChanged(DetectStatus());
                _lock = false;
            }
        }

        /// <summary>
        /// Both limits are inclusive. CPU 70 and disk 90 give Normal, and CPU 70.1 gives Busy.
        /// Normal becomes Idle when the user is still idle.
        /// </summary>
        MonitorEnums.SystemLoadingStatus DetectStatus()
        {
            MonitorEnums.SystemLoadingStatus newStatus = MonitorEnums.SystemLoadingStatus.Busy;

            if (cpuUsage_list_Avg <= CPU_threshold && diskUsage_list_Avg <= DISK_threshold)
            {
                newStatus = MonitorEnums.SystemLoadingStatus.Normal;
                if(CheckUserIdle())
                {
                    newStatus = MonitorEnums.SystemLoadingStatus.Idle;
                }
            }

            return newStatus; 
        }
        bool _lock = false;
        private void NotifyIfStatusChanged(MonitorEnums.SystemLoadingStatus _newStatus)
        {
            // Unknow is never reported to listeners.
            if (_newStatus == MonitorEnums.SystemLoadingStatus.Unknow) return;

            if (_sysLoadingStatus == _newStatus) return;
            

            if (_EvtSystemLoadingStatusChanged != null)
                _EvtSystemLoadingStatusChanged(this, new SystemLoadingEventArgs(_newStatus));
            _sysLoadingStatus = _newStatus;
        }

        /// <summary>
        /// A non-idle result sets the status to Busy without raising the event. The next
        /// averaged Normal or Idle then counts as a change and is reported again.
        /// </summary>
        public bool CheckUserIdle()
        {
            IdleTime = Win32API.GetIdleTime();

            if (IdleTime >= USER_IDLE_TIME)
            {
                isIdle = true;
            }
            else
            {
                isIdle = false;
                _sysLoadingStatus = MonitorEnums.SystemLoadingStatus.Busy;

            }

            return isIdle;
        }

        public MonitorEnums.SystemLoadingStatus GetSysLoadingStatus()
        {
            return _sysLoadingStatus;
        }
    }
}
