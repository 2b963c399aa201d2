using System.Collections.Generic;
using ADCommonType;

namespace DiagnosticPlugin
{
    /// <summary>
    /// The disks found by the last HardDisk scan, shared with the engine.
    /// </summary>
    public static class HardDiskDetailList
    {
        private static List<DiskDriveDetail> m_DriveDetailList = new List<DiskDriveDetail>();

        public static List<DiskDriveDetail> DriveDetailList
        {
            get { return m_DriveDetailList; }
        }
    }
}
