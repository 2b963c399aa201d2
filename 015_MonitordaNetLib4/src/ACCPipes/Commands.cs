/*
 * Lists command codes numbered from 0 in declaration order, and a serializable pair of strings for
 * a disk name and its status.
 */
using System;

namespace ACCPipes
{
    public enum Commands
    {
        /// <summary>
        /// Later members count up from 0, so inserting one renumbers every member after it.
        /// </summary>
        CreateCUKey = 0,
        SetCUValue,
        UpdateNotificationStatus,
        RemoveNotifyByTagNo,
        RemoveNotifyAll,
        StartSystemHealthMonitor,
        TUNEUP_DELETE_FILE,
        StartProcess,
        GetHDDModelname,
        PrepareTestHardDrive,
        StartTestHardDrive,
        StartNVMETestHardDrive,
        StopTestHardDrive,
        CgMemoryTestStart
    }

    [Serializable]
    public class DiskStatus_forUI
    {
        public string _diskName;
        public string _status;
    }
}
