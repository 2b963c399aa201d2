// Stand-in for the SharpBITS.Base library (managed wrapper of the Windows BITS service): the enums its callers use.
using System;

namespace SharpBits.Base
{
    public enum JobState
    {
        Queued = 0,
        Connecting = 1,
        Transferring = 2,
        Suspended = 3,
        Error = 4,
        TransientError = 5,
        Transferred = 6,
        Acknowledged = 7,
        Cancelled = 8
    }

    public enum JobType
    {
        Download = 0,
        Upload = 1,
        UploadReply = 2
    }

    public enum JobPriority
    {
        ForeGround = 0,
        High = 1,
        Normal = 2,
        Low = 3
    }

    public enum JobOwner
    {
        CurrentUser = 0,
        AllUsers = 1
    }

    [Flags]
    public enum NotificationFlags
    {
        JobTransferred = 1,
        JobErrorOccured = 2,
        NotificationDisabled = 4,
        JobModified = 8
    }
}
