/*
 * Records for each non-RAID disk whether WMI returns SMART failure-predict data for it, as
 * m_iWMISMARTInfoSupport 1 or 0, then calls the next retriever. One query against
 * MSStorageDriver_FailurePredictData in root\wmi serves all disks, and each disk is tied to result
 * rows by a prefix of the row's InstanceName. A query error whose message contains "Not supported"
 * marks every non-RAID disk 0. Other query errors, and disks with no matching row, keep their
 * earlier value.
 */
using ADCommonType;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using LogDebug;

namespace HardDisk
{
    public class WMISMARTInfoCheck : DiskDetailRetriever
    {
        public DiskDetailRetriever next { get; set; }
        public void Retrieve(List<DiskDriveDetail> DiskDetailList)
        {
            bool SupportWMI = true;//Is support WMI
            ManagementObject[] wmiObjArr = null;
            ObjectQuery query2 = null;
            ManagementObjectSearcher searcher2 = null;
            ManagementObjectCollection queryResults = null;
            try
            {
                query2 = new ObjectQuery("Select * from MSStorageDriver_FailurePredictData");
                searcher2 = new ManagementObjectSearcher(@"Select * from Win32_DiskDrive");
                searcher2.Scope = new ManagementScope(@"\root\wmi");
                // This replaces the Win32_DiskDrive text given to the constructor, so only the
                // failure-predict class is queried, in the root\wmi scope.
                searcher2.Query = query2;
                queryResults = searcher2.Get();
                // With no rows the array stays null, and the per-disk loop below changes nothing.
                if (queryResults.Count > 0)//Use WMI to get
                {
                    wmiObjArr = new ManagementObject[queryResults.Count];
                    queryResults.CopyTo(wmiObjArr, 0);
                }
            }
            catch (ManagementException ex)
            {
                Log.e("[WMISMARTInfoCheck] Retrieve() : query wmi error,  Exception ==> " + ex.ToString());
                if (ex.Message.Contains("Not supported"))//不支持SMART的话，就不再获取
                {
                    SupportWMI = false;
                    Log.i("[WMISMARTInfoCheck] Retrieve(): Not support.");
                }
            }
            foreach (DiskDriveDetail diskDetail in DiskDetailList)
            {
                Log.i("[WMISMARTInfoCheck] Retrieve(): Now ready to check if the drive vendor is intel for disk: " + diskDetail.m_ModelName + "( SN: " + diskDetail.m_SerialNum + ", FW: " + diskDetail.m_FirmwareVer + ") ");
                if (diskDetail.driveType != HDDDriveType.RAID0Component_SSD && diskDetail.driveType != HDDDriveType.RAID0Component_HDD)//We cannot check if it is Intel by WMI for Raid
                {
                    if (SupportWMI)
                    {
                        for (int i = 0; wmiObjArr != null && i < wmiObjArr.Length; i++)
                        {
                            // The WMI result belongs to this drive when its InstanceName starts
                            // with the drive's PNP device ID.
                            string instanceName = wmiObjArr[i]["InstanceName"] as string;
                            // The "_" after the ID keeps one disk from matching a row of another
                            // disk whose ID starts the same way. For example, ID "ABC" matches
                            // "abc_0" but not "ABC1_0".
                            if (!string.IsNullOrEmpty(instanceName) && !string.IsNullOrEmpty(diskDetail.m_PNPDeviceID) && instanceName.StartsWith(diskDetail.m_PNPDeviceID + "_", StringComparison.OrdinalIgnoreCase))
                            {
                                try
                                {
                                    // A disk counts as supported once its VendorSpecific value is
                                    // read without exception. Several matching rows each set the
                                    // same value.
                                    byte[] smartData = (byte[])wmiObjArr[i].Properties["VendorSpecific"].Value;
                                    Log.i("[WMISMARTInfoCheck] Retrieve() : " + diskDetail.m_DiskDeviceID + " support SMART");
                                    diskDetail.m_iWMISMARTInfoSupport = 1;
                                }
                                catch (ManagementException e)
                                {
                                    Log.i("[WMISMARTInfoCheck] Retrieve() : get SMART info Exception  " + e.ToString());

                                    // Any other ManagementException leaves the disk's earlier
                                    // value in place.
                                    if (e.Message.Contains("Not supported"))
                                        diskDetail.m_iWMISMARTInfoSupport = 0;//不支持SMART
                                }
                            }
                        }
                    }
                    else
                    {
                        diskDetail.m_iWMISMARTInfoSupport = 0;//不支持SMART
                    }
                }
            }
            this.TrySuccessor(DiskDetailList);
        }
    }
}
