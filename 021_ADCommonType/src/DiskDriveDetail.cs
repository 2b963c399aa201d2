using System.Collections.Generic;

namespace ADCommonType
{
    /// <summary>
    /// One physical disk as the detail chain fills it in.
    /// </summary>
    public class DiskDriveDetail
    {
        public HDDDriveType driveType = HDDDriveType.UNKNOWN;
        public supportSMART smart;
        public SMARTSelfTestExeTime smartTime;
        public supportWearLevelTest wearLevel;
        public SMARTInfo smartInfo = null;
    }
}
