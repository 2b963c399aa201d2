/*
 * Fills each disk's SMART result and self-test times from a separate SMART reader, then passes the
 * list down the retriever chain. Retrieve stores the list in a static field, hooks GetSMARTResult
 * to the reader's event, starts the read and blocks for up to 20 seconds on an AutoResetEvent.
 * GetSMARTResult matches each disk to a result by serial number and model, copies flags and times
 * into it and logs them. It signals the event after its try block, so Retrieve resumes whether or
 * not matching worked.
 */
using ADCommonType;
using DiagnosticPlugin;
using LogDebug;
using System;
using System.Collections.Generic;
using System.Threading;

namespace HardDisk
{
    /// <summary>
    /// 
    /// Get the SMART basic info item via SMART tool object
    /// 
    /// </summary>
    public class SMARTInformation : DiskDetailRetriever
    {
        public DiskDetailRetriever next { get; set; }
        public DiskDriveDetail m_DiskInfo;
        public DiskSCSIInfo m_tmpSCSIDiskInfo = new DiskSCSIInfo();
        /// <summary>
        /// Only GetSMARTResult signals this. An AutoResetEvent stays set until one WaitOne consumes
        /// it, so a result that arrives before Retrieve starts waiting is not lost.
        /// </summary>
        private AutoResetEvent m_waitSmart = new AutoResetEvent(false);
        /// <summary>
        /// This field is static, so every instance shares the list last passed to Retrieve.
        /// GetSMARTResult reads the disks from here, not from the event.
        /// </summary>
        public static List<DiskDriveDetail> m_DiskDetailList = null;
        public SMARTInfoEventHandler m_SMARTInfoEventHandler;

        public SMARTInformation()
        {

        }
        ~SMARTInformation() { }

        public void Retrieve(List<DiskDriveDetail> DiskDetailList)
        {
            Log.d("[SMARTInformation] Retrieve(): Start to get the disk information ");
            SMARTInfoTest smartinfotest = new SMARTInfoTest();
            if (DiskDetailList != null)
            {
                // The list is stored before GetSMARTInfo starts in case the result handler runs
                // during that call, since the handler reads this field.
                m_DiskDetailList = DiskDetailList;
                smartinfotest.m_SMARTInfoEventHandler = new SMARTInfoEventHandler(GetSMARTResult);
                smartinfotest.GetSMARTInfo(DiskDetailList);
                // Waits at most 20000 ms. On timeout the return value is ignored and the chain
                // continues with whatever the disks already held.
                m_waitSmart.WaitOne(20000);
            }
            // This runs even for a null list, so the next link still receives the call.
            this.TrySuccessor(DiskDetailList);
        }
        private void GetSMARTResult(object source, SMARTInfoEvent e)
        {
            try
            {
                if (e != null)
                {
                    List<SMARTInfo> infoItems = new List<SMARTInfo>();

                    infoItems = e.GetSMARTInfo();
                    if (infoItems != null)
                    {
                        if (m_DiskDetailList != null)
                        {
                            foreach (DiskDriveDetail diskItem in m_DiskDetailList)
                            {
                                foreach (SMARTInfo infoItem in infoItems)
                                {
                                    // A result is taken only when both serial number and model
                                    // equal the disk's strings exactly. The break below stops at
                                    // the first match, so with duplicate results the first in the
                                    // list wins.
                                    if (infoItem.Serial == diskItem.m_SerialNum && infoItem.Model == diskItem.m_ModelName)
                                    {
                                        diskItem.smartInfo = infoItem;
                                        // The conveyance flag is only ever raised here, never
                                        // cleared, so support recorded earlier stays true.
                                        if (infoItem.isSupportConveyance)
                                        {
                                            diskItem.smart.m_IsSupportConveyance = true;

                                        }
                                        if (diskItem.smart.m_IsSupportConveyance == true)
                                        {
                                            // Times are copied only while still zero, so a nonzero
                                            // time set earlier in the chain is kept.
                                            if (diskItem.smartTime.m_iTimeConveyance == 0)
                                            {
                                                diskItem.smartTime.m_iTimeConveyance = infoItem.selfTestTime.m_iTimeConveyance;
                                            }
                                        }

                                        // Short and long times depend on a self-test flag set
                                        // before this point, for example by GetRaidArrayInfomation
                                        // when smartctl reports SMART as Available.
                                        if (diskItem.smart.m_IsSupportSMARTSelfTest == true)
                                        {
                                            if (diskItem.smartTime.m_iTimeShort == 0)
                                            {
                                                diskItem.smartTime.m_iTimeShort = infoItem.selfTestTime.m_iTimeShort;
                                            }
                                            if (diskItem.smartTime.m_iTimeLong == 0)
                                            {
                                                diskItem.smartTime.m_iTimeLong = infoItem.selfTestTime.m_iTimeLong;
                                            }
                                        }
                                        // Logging has its own catch so that a formatting failure
                                        // for one disk does not reach the outer catch and leave
                                        // the remaining disks unfilled.
                                        try
                                        {
                                            Log.v(string.Format("[SMARTInformation] GetSMARTResult() Hard Disk information: \\\\.\\PHYSICALDRIVE {0} ==============", diskItem.m_iDiskDriveNumber));
                                            Log.v(string.Format(" - Device ID         : {0}", diskItem.m_DiskDeviceID));

                                            Log.v(string.Format(" - HDD Drive Type    : {0}", diskItem.driveType));

                                            Log.v(string.Format(" - Short/Long Smart Self-Test support? : {0} ", diskItem.smart.m_IsSupportSMARTSelfTest.ToString()));
                                            Log.v(string.Format(" - Conveyance Smart Self-Test support? : {0} ", diskItem.smart.m_IsSupportConveyance.ToString()));
                                            Log.v(string.Format(" - Short Smart Self-Test time      : {0}", diskItem.smartTime.m_iTimeShort));
                                            Log.v(string.Format(" - Long Smart Self-Test time      : {0}", diskItem.smartTime.m_iTimeLong));
                                            Log.v(string.Format(" - Conveyance Smart Self-Test time  : {0}", diskItem.smartTime.m_iTimeConveyance));
                                            Log.i("====================");
                                        }
                                        catch (Exception exp)
                                        {
                                            Log.i("[SMARTInformation] GetSMARTResult(): cannot print the debug log. => " + exp.ToString());
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Log.i("[SMARTInformation] GetSMARTResult(): Exception => " + exp.ToString());
            }
            // This sits outside the try, so the waiting Retrieve is released even when e or its
            // list is null or processing throws.
            m_waitSmart.Set();
        }
    }
}
