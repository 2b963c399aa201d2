using System.Collections.Generic;
using ADCommonType;
using LogDebug;

namespace DiagnosticPlugin
{
    /// <summary>
    /// Queues one SMART read of the given disks on the SMART pool; the result comes back through
    /// m_SMARTInfoEventHandler. A null list reads the disks of the last scan.
    /// </summary>
    public class SMARTInfoTest
    {
        public const int SMART_READ_TIMEOUT = 120000;

        public SMARTInfoEventHandler m_SMARTInfoEventHandler;
        public METHOD_GETSMARTINFO m_method = METHOD_GETSMARTINFO.DEFAULT;

        public void GetSMARTInfo(List<DiskDriveDetail> _list)
        {
            SMARTInfoQueueElem elem = new SMARTInfoQueueElem();
            elem.m_method = m_method;
            elem.m_list_drivedetail = _list != null ? new List<DiskDriveDetail>(_list) : new List<DiskDriveDetail>(HardDiskDetailList.DriveDetailList);
            elem.m_SMARTInfoEventHandler = m_SMARTInfoEventHandler;
            Log.i("[SMARTInfoTest] GetSMARTInfo(): queue the reading of " + elem.m_list_drivedetail.Count + " disk(s), method: " + m_method);
            SMARTInfoThreadPool.ThreadPoolInstance.AddWork(elem, SMART_READ_TIMEOUT);
        }
    }
}
