/*
 * Classifies each physical disk in a shared list by the bus type a native call reports, then fills
 * in model, serial and firmware data by bus. RAID arrays go through the smartctl helpers and, for
 * arrays whose model name mentions raid or optane, through the RST driver and the rstcli.exe tool;
 * SD and MMC disks go through smartctl, and NVMe disks through an identify query. Retrieve walks
 * the list once and collects discovered RAID member disks in a side list, which it appends only
 * after the walk. It then logs every entry and hands the list to DiskDetailExtension.TrySuccessor.
 * The rstcli helpers share two fields: the tool path, resolved once from the installed version in
 * the registry and an intelrstcli folder under the working directory, and a compatibility flag
 * that, once cleared, makes every later run fail at once.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LogDebug;
using ADCommonType;
using DiagnosticPlugin;
using System.Linq;
using Microsoft.Win32;
using System.IO;

namespace HardDisk
{
    // Resource Link : https://source.winehq.org/source/include/winioctl.h
    public class RAID_DiskIdentity : DiskDetailRetriever
    {
        /// <summary>
        /// Settable link to another DiskDetailRetriever; nothing in this class reads it, and the
        /// list is handed on through DiskDetailExtension.TrySuccessor at the end of Retrieve.
        /// </summary>
        public DiskDetailRetriever next
        {
            get;
            set;
        }

        /// <summary>
        /// Full path of rstcli.exe, resolved on the first IntelRstCliTool_Run that gets far enough
        /// and reused by every later call on this instance; it stays null until then, or when
        /// resolution finds nothing.
        /// </summary>
        private string rstcliFilePath = null;
        /// <summary>
        /// Once false it stays false for this instance. IntelRstCliTool_CheckSupport clears it when
        /// the tool reports it cannot run, and IntelRstCliTool_Run clears it when the intelrstcli
        /// folder is missing; after that every run returns false without starting a process.
        /// </summary>
        private bool rstcliCompatible = true;
        public RAID_DiskIdentity()
        {
        }

        #region DecadeGood = Dispose()
        /// <summary>
        /// Destructor
        /// </summary>
        ~RAID_DiskIdentity()
        {
            // The finalizer only writes a log line; instance state holds no handles, and the drive
            // handle used in Retrieve is a local that Retrieve closes itself.
            Log.d("[RAID_DiskIdentity] ~RAID_DiskIdentity(): Release");
        }
        #endregion

        #region _NVM_GET_LOG_PAGE_SMART_HEALTH_INFORMATION_LOG_ENTRY { }

        /// <summary>
        /// Explicit layout with a fixed total of 512 bytes, where each field sits at the byte
        /// offset given by its FieldOffset. Reading from a raw buffer therefore places
        /// CriticalWarning at byte 0, Temperature at bytes 8 and 9, and the single-byte spare,
        /// threshold and usage fields at bytes 24, 32 and 40.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 512)]
        public struct _NVM_GET_LOG_PAGE_SMART_HEALTH_INFORMATION_LOG_ENTRY
        {
            [FieldOffset(0)] public byte CriticalWarning;

            [FieldOffset(8)] public ushort Temperature;

            [FieldOffset(24)] public byte AvailableSpare;

            [FieldOffset(32)] public byte AvailableSpareThreshold;

            [FieldOffset(40)] public byte PercentageUsed;

            [FieldOffset(48)] public byte[] Reserved;
        }

        /// <summary>
        /// Reads the structure straight out of the managed array. The array is pinned so the
        /// garbage collector cannot move it while PtrToStructure reads from its address, and the
        /// array must be at least as long as the structure's marshalled size.
        /// </summary>
        private _NVM_GET_LOG_PAGE_SMART_HEALTH_INFORMATION_LOG_ENTRY ByteArrayToNewStuff(byte[] bytes)
        {
            GCHandle gch = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            var result =
                (_NVM_GET_LOG_PAGE_SMART_HEALTH_INFORMATION_LOG_ENTRY)Marshal.PtrToStructure(gch.AddrOfPinnedObject(),
                    typeof(_NVM_GET_LOG_PAGE_SMART_HEALTH_INFORMATION_LOG_ENTRY));
            // Unpinning comes after the read; result is already a struct value by then, so
            // releasing the pin does not affect it.
            gch.Free();
            return result;
        }

        /// <summary>
        /// Same conversion as ByteArrayToNewStuff, but through a temporary unmanaged buffer.
        /// Exactly Marshal.SizeOf bytes are copied from the start of arr, so an arr shorter than
        /// that makes Marshal.Copy throw, and extra trailing bytes are ignored.
        /// </summary>
        private _NVM_GET_LOG_PAGE_SMART_HEALTH_INFORMATION_LOG_ENTRY fromBytes(byte[] arr)
        {
            _NVM_GET_LOG_PAGE_SMART_HEALTH_INFORMATION_LOG_ENTRY str = new _NVM_GET_LOG_PAGE_SMART_HEALTH_INFORMATION_LOG_ENTRY
            {
            };

            int size = Marshal.SizeOf(str);
            IntPtr ptr = Marshal.AllocHGlobal(size);

            Marshal.Copy(arr, 0, ptr, size);

            str = (_NVM_GET_LOG_PAGE_SMART_HEALTH_INFORMATION_LOG_ENTRY)Marshal.PtrToStructure(ptr, str.GetType());
            // Memory from AllocHGlobal is not garbage collected, so it is released here once the
            // struct has been read out of it.
            Marshal.FreeHGlobal(ptr);

            return str;
        }
        #endregion _NVM_GET_LOG_PAGE_SMART_HEALTH_INFORMATION_LOG_ENTRY

        /// <summary>
        /// Native helper that takes an open device handle. Retrieve reads dwRet as the bus type
        /// number when the call returns true, and logs dwErr as a system error code when it returns
        /// false.
        /// </summary>
        [DllImport("NativeUtilities.dll")]
        public static extern bool QueryHardDiskBusType(IntPtr hDevice, ref ulong dwRet, ref ulong dwErr);

        /// <summary>
        /// Single pass over DiskDetailList that rewrites each entry's bus type and drive type in
        /// place. A disk that cannot be opened, or whose query fails, keeps BusTypeUnknown and its
        /// existing driveType. RAID member disks found along the way go to raid0_ware_list and are
        /// appended after the loop, because adding to DiskDetailList while the foreach enumerates
        /// it would throw InvalidOperationException.
        /// </summary>
        public void Retrieve(List<DiskDriveDetail> DiskDetailList)
        {
            // Created on first use only, so it stays null when no array gets as far as a
            // successful component scan, and then nothing is appended after the loop.
            List<DiskDriveDetail> raid0_ware_list = null;
            List<DiskDriveDetail> raid1_ware_list = null;

            foreach (DiskDriveDetail disk_info in DiskDetailList)
            {
                Log.d("[RAID_DiskIdentity] Retrieve(): Start to check " + disk_info.m_DiskDeviceID);
                // Reset before the query so a bus type from earlier processing never survives a
                // failed open or a failed query.
                disk_info.driveBusType = STORAGE_BUS_TYPE.BusTypeUnknown;
                #region Check Bus Type
                // Desired access 0 opens the device for property queries only, with read and write
                // sharing so other holders of the disk are not blocked.
                IntPtr pDrive = Win32Wrapper.CreateFile(disk_info.m_DiskDeviceID,
                    0,      // no access rights, query only
                    3,      // FILE_SHARE_READ | FILE_SHARE_WRITE
                    IntPtr.Zero,
                    3,      // OPEN_EXISTING
                    0,
                    IntPtr.Zero);

                // -1 is INVALID_HANDLE_VALUE; such a disk is skipped with its bus type left at
                // BusTypeUnknown.
                if (pDrive == new IntPtr(-1))
                {
                    Log.e("[RAID_DiskIdentity] Retrieve(): Error => Failed to create drive !!");
                    continue;
                }

                ulong _ret = 0;
                ulong _err = 0;
                bool result = QueryHardDiskBusType(pDrive, ref _ret, ref _err);
                if (result)
                {
                    // Only 1 through 20 and 127 are cast into STORAGE_BUS_TYPE. Anything else,
                    // such as 0 or 21, keeps BusTypeUnknown, so an out-of-range number never
                    // becomes an undefined enum value.
                    if ((_ret > 0 && _ret <= 20) || (_ret == 127))
                    {
                        disk_info.driveBusType = (STORAGE_BUS_TYPE)((int)_ret);
                    }
                }
                else
                {
                    Log.e("[RAID_DiskIdentity] Retrieve(): Error => Failed to query bus type !! System Error Code = " + _err.ToString());
                }
                #endregion Check Bus Type

                // Branch on the bus type just found; bus types with no branch here keep their
                // existing driveType and are only logged at the end.
                if (disk_info.driveBusType == STORAGE_BUS_TYPE.BusTypeRAID)
                {
                    // The serial is cleared before the smartctl query so the array entry carries
                    // only what GetRaidArrayInfomation fills in, not a serial from earlier
                    // processing.
                    disk_info.m_SerialNum = string.Empty;//bug fix for new raid disk

                    SmartctlGetDiskInfo cSmartctlGetDiskInfoCmd = new SmartctlGetDiskInfo();
                    bool bRC = cSmartctlGetDiskInfoCmd.GetRaidArrayInfomation(disk_info.m_iDiskDriveNumber, disk_info);
                    if (bRC)
                    {
                        // A successful query whose lowercased model name contains neither "raid"
                        // nor "optane" is taken as not an array: driveType becomes UNKNOWN and
                        // component discovery is skipped. If the query fails, the disk is still
                        // handled as an array below.
                        if (!disk_info.m_ModelName.ToLower().Contains("raid") && !disk_info.m_ModelName.ToLower().Contains("optane"))
                        {
                            Log.w("[RAID_DiskIdentity] Retrieve(): Misjudge RAID Array !! => Reset BusType & DiskType ");
                            disk_info.driveType = HDDDriveType.UNKNOWN;
                            continue;
                        }
                    }
                    else
                    {
                        Log.e("[RAID_DiskIdentity] Retrieve(): Failed to get RAID Array information via Smartctl.exe !!");
                    }

                    //get Raid components info
                    SmartctlRaidComp cSmartctlRaidCompCmd = new SmartctlRaidComp();
                    // First component scan, with argument 0. When it fails, component discovery is
                    // skipped for this array, but the disk is still typed RAID0Array below.
                    bool isok = cSmartctlRaidCompCmd.Start_FindRaidCompDisk((byte)0);
                    if (isok)
                    {
                        if (raid0_ware_list == null)
                        {
                            raid0_ware_list = new List<DiskDriveDetail>();
                        }
                        // This starting list is what remains if none of the later driver-based
                        // lookups replace it.
                        List<RAIDComponentInfo> _raid_comp_list = cSmartctlRaidCompCmd.RAIDCompDiskInfoList;
                        Log.i("ronan1 m_ModelName:" + disk_info.m_ModelName.ToLower());

                        // The driver-based lookup runs only for arrays whose lowercased model name
                        // contains "intel" together with "raid" or "optane". Exceptions from this
                        // block are logged, and the code continues with whatever list it holds.
                        if (disk_info.m_ModelName.ToLower().Contains("intel"))
                        {
                            if (disk_info.m_ModelName.ToLower().Contains("raid") || disk_info.m_ModelName.ToLower().Contains("optane"))
                            {
                                try
                                {
                                    Log.i("[RAID_DiskIdentity] Retrieve():Start to fing Intel Raid0 Nvme Comp. FindRaid0NvmeComp()");

                                    // Driver support is checked before FindRaid0NvmeComp. When
                                    // support is missing the block is skipped without a log line;
                                    // the warning below is written only when the lookup itself
                                    // fails.
                                    bool _chk = ADUtils.CheckIntelRstDriverSupport();
                                    if (_chk)
                                    {
                                        //Get intel raid0 nvmd comp 
                                        bool isok2 = cSmartctlRaidCompCmd.FindRaid0NvmeComp(disk_info.m_iDiskDriveNumber);
                                        if (isok2)
                                        {
                                            if (raid0_ware_list == null)
                                            {
                                                raid0_ware_list = new List<DiskDriveDetail>();
                                            }
                                            // On success the list is taken from the helper again,
                                            // now holding the NVMe members found for this drive
                                            // number.
                                            _raid_comp_list = cSmartctlRaidCompCmd.RAIDCompDiskInfoList;
                                            Log.i("ronan2 _raid_comp_list:" + _raid_comp_list.Count());

                                            #region "Intel caching system raid58d6b83f"
                                            // Caching-array case: when the driver lookup found
                                            // exactly one member, a fresh smartctl scan runs, and
                                            // any member it lists that is not already present is
                                            // added, so members visible only to smartctl join the
                                            // list.
                                            if (disk_info.m_ModelName.ToLower().Contains("intel") && disk_info.m_ModelName.ToLower().Contains("optane") && _raid_comp_list.Count() == 1)
                                            {
                                                bool isok3 = cSmartctlRaidCompCmd.Start_FindRaidCompDisk((byte)0);
                                                if (isok3)
                                                {
                                                    foreach (var _rc in cSmartctlRaidCompCmd.RAIDCompDiskInfoList)
                                                    {
                                                        // Two records count as the same disk only when both
                                                        // model and serial match exactly, using
                                                        // case-sensitive Equals; the same model with serials
                                                        // A and B gives two entries.
                                                        bool _is_same = false;
                                                        foreach (var _temp_rc in _raid_comp_list)
                                                        {
                                                            //compare to insert
                                                            if (_rc.sDeviceModel.Equals(_temp_rc.sDeviceModel) && _rc.sSerialNumber.Equals(_temp_rc.sSerialNumber))
                                                            {
                                                                _is_same = true;
                                                                break;
                                                            }
                                                        }
                                                        //if is not exit,insert the list 
                                                        if (_is_same == false)
                                                        {
                                                            _raid_comp_list.Add(_rc);
                                                        }
                                                    }
                                                }

                                            }
                                            #endregion

                                            #region "Intel Entry RST support NVMe raid"
                                            // Same merge for arrays named with "raid" when the
                                            // driver lookup found no members at all; the smartctl
                                            // scan then supplies the whole list, deduplicated by
                                            // model and serial.
                                            if (disk_info.m_ModelName.ToLower().Contains("intel") && disk_info.m_ModelName.ToLower().Contains("raid") && _raid_comp_list.Count() == 0)
                                            {
                                                bool isok3 = cSmartctlRaidCompCmd.Start_FindRaidCompDisk((byte)0);
                                                if (isok3)
                                                {
                                                    foreach (var _rc in cSmartctlRaidCompCmd.RAIDCompDiskInfoList)
                                                    {
                                                        bool _is_same = false;
                                                        foreach (var _temp_rc in _raid_comp_list)
                                                        {
                                                            //compare to insert
                                                            if (_rc.sDeviceModel.Equals(_temp_rc.sDeviceModel) && _rc.sSerialNumber.Equals(_temp_rc.sSerialNumber))
                                                            {
                                                                _is_same = true;
                                                                break;
                                                            }
                                                        }
                                                        //if is not exit,insert the list 
                                                        if (_is_same == false)
                                                        {
                                                            _raid_comp_list.Add(_rc);
                                                        }
                                                    }
                                                }

                                            }
                                            #endregion

                                        }
                                        else
                                        {
                                            Log.w("[RAID_DiskIdentity] Retrieve(): Intel(R) Rapid Storage driver cannot support.");
                                        }
                                    }

                                }
                                catch (Exception e)
                                {
                                    Log.e("[RAID_DiskIdentity] Retrieve():  Find Raid0NvmeComp excepetion error:" + e.ToString());
                                }
                            }
                        }
                        // Fallback for any array still without members, including arrays whose
                        // model name lacks "intel": one more driver lookup runs if the RST driver
                        // is supported.
                        if(_raid_comp_list.Count()<=0)
                        {
                            bool _chk = ADUtils.CheckIntelRstDriverSupport();
                            if (_chk)
                            {
                                isok = cSmartctlRaidCompCmd.FindRaid0NvmeComp(disk_info.m_iDiskDriveNumber);
                                if (isok)
                                {
                                    // The helper's list replaces the local one only on success; on
                                    // failure the list stays empty and only the warning is logged.
                                    _raid_comp_list = cSmartctlRaidCompCmd.RAIDCompDiskInfoList;
                                }
                                else
                                {
                                    Log.w("[RAID_DiskIdentity] Retrieve(): Intel(R) Rapid Storage driver cannot support.");
                                }
                            }
                        }


                        // Only members not already in DiskDetailList become new entries. With no
                        // members only a warning is logged, and the array entry itself is still
                        // typed RAID0Array.
                        if (_raid_comp_list.Count() > 0)
                        {
                            //Insert raid comp into disks list
                            foreach (RAIDComponentInfo _raid_comp_info in _raid_comp_list)
                            {
                                //Find the disks that have same model name and serial number
                                bool _is_same = false;
                                foreach (DiskDriveDetail _disk_detail in DiskDetailList)
                                {
                                    // The match uses == on model and serial against every existing
                                    // entry, including the array entry whose serial was cleared
                                    // above. The loop keeps going after a hit, but any single hit
                                    // is enough to skip the member.
                                    if (_disk_detail.m_ModelName == _raid_comp_info.sDeviceModel &&
                                        _disk_detail.m_SerialNum == _raid_comp_info.sSerialNumber)
                                    {
                                        _is_same = true;
                                    }
                                }

                                // Each new member entry starts as a fresh DiskDriveDetail and gets
                                // its data only from the component record and the parent array.
                                if (!_is_same)
                                {
                                    // raid array of two ssd disks not hdd disks, included two in the diskdrivedetail
                                    DiskDriveDetail _ddd = new DiskDriveDetail();
                                    _ddd.m_iDiskDriveNumber = _raid_comp_info.iRAIDArrayDrive_Number; // for return success on Option test item
                                    _ddd.m_iRAIDCompNumber = _raid_comp_info.iRAIDComp_Number;
                                    _ddd.driveBusType = STORAGE_BUS_TYPE.BusTypeRAID; //--> Add for disable No idensify device item
                                    // The drive type comes from two flags. Rotation plus NVMe
                                    // gives RAID0Component_NVME_HDD, rotation alone gives
                                    // RAID0Component_HDD, NVMe alone gives
                                    // RAID0Component_NVME_SSD, and neither gives
                                    // RAID0Component_SSD; m_IsIntelRSTCmdSuccessful is true
                                    // exactly for the two NVMe types.
                                    if (_raid_comp_info.bSupportRotation)
                                    {
                                        if (_raid_comp_info.bNvmeSupport)
                                        {//DriveTypeRAIDComponent_SSD_NVME
                                            _ddd.driveType = HDDDriveType.RAID0Component_NVME_HDD;
                                            _ddd.m_IsIntelRSTCmdSuccessful = true;
                                        }
                                        else
                                        {//DriveTypeRAIDComponent_HDD
                                            _ddd.driveType = HDDDriveType.RAID0Component_HDD;
                                            _ddd.m_IsIntelRSTCmdSuccessful = false;
                                        }
                                    }
                                    else
                                    {
                                        if (_raid_comp_info.bNvmeSupport)
                                        {//DriveTypeRAIDComponent_NVME_SSD 
                                            _ddd.driveType = HDDDriveType.RAID0Component_NVME_SSD;                                           
                                            _ddd.m_IsIntelRSTCmdSuccessful = true;
                                        }
                                        else
                                        {//DriveTypeRAIDComponent_SSD 
                                            _ddd.driveType = HDDDriveType.RAID0Component_SSD;
                                            _ddd.m_IsIntelRSTCmdSuccessful = false;
                                        }
                                    }                                    
                                    _ddd.m_SerialNum = _raid_comp_info.sSerialNumber;
                                    _ddd.m_FirmwareVer = _raid_comp_info.sFirmwareVersion;
                                    _ddd.m_bSupportRotation = _raid_comp_info.bSupportRotation;
                                    // The interface is reported as "IDE" for every member added
                                    // this way, whatever its rotation or NVMe flags.
                                    _ddd.m_interface = "IDE";
                                    _ddd.m_DiskDeviceID = _raid_comp_info.sDiskDeviceID;
                                    _ddd.m_ModelName = _raid_comp_info.sDeviceModel;
                                    _ddd.m_RAID0Parent = disk_info.m_ModelName;
                                    // The final drive number is the parent array's, so each member
                                    // is tied to the array's physical drive alongside
                                    // m_RAID0Parent.
                                    _ddd.m_iDiskDriveNumber = disk_info.m_iDiskDriveNumber;
                                    Log.i("The model name of the raid component is " + _ddd.m_ModelName);
                                    Log.i("The smart support for raid component is " + _raid_comp_info.mSMART_FeatureSet_State.ToString());
                                    // The SMART flags are set true only when smartctl reports the
                                    // feature set as Available; otherwise they keep whatever a new
                                    // DiskDriveDetail starts with.
                                    if (_raid_comp_info.mSMART_FeatureSet_State == SMART_FEATURE_SET_STATE.Available)
                                    {
                                        _ddd.smart.m_IsSupportSMARTInfo = true;
                                        _ddd.smart.m_IsSupportSMARTSelfTest = true;
                                    }
                                    raid0_ware_list.Add(_ddd);
                                }
                            }

                            // For arrays with "optane" in the model name, one extra entry is built
                            // for the cache module itself, without checking whether it already
                            // appeared among the members.
                            if (disk_info.m_ModelName.ToLower().Contains("optane"))
                            {
                                Log.i("[RAID_DiskIdentity] Retrieve(): Get Optane NVMe SSD information under Intel Optane array");
                                DiskDriveDetail _ddd = new DiskDriveDetail();
                                // The SCSI target ID, not the physical drive number, addresses the
                                // module for the RST identify query.
                                _ddd.m_iDiskDriveNumber = disk_info.m_ScsiTargetID;
                                // The component number is the count of entries queued so far
                                // across all arrays; with two members already added it is 2, which
                                // is the index the new entry takes in raid0_ware_list.
                                _ddd.m_iRAIDCompNumber = raid0_ware_list.Count;
                                _ddd.driveBusType = STORAGE_BUS_TYPE.BusTypeRAID; //--> Add for disable No idensify device item
                                NVME nvme = new NVME();
                                NVME.NVME_IDENTIFY_CONTROLLER_DATA data = new NVME.NVME_IDENTIFY_CONTROLLER_DATA();
                                int _pd_error = 0;
                                Log.i("[RAID_DiskIdentity] Retrieve(): Start to query NVMe SSD information by Intel RST command");
                                // Identify query through the RST driver; on success the model,
                                // serial and firmware are decoded with GetString from the
                                // fixed-size MN, SN and FR fields of the identify data.
                                bool _result = nvme.QueryIntelRstNvmeIdentity(disk_info.m_ScsiTargetID, ref data, ref _pd_error);
                                if (_result)
                                {
                                    Log.i("[RAID_DiskIdentityRetriever] Retrieve(): Run Intel RST command successfully, assign disk type RAID0Component_OPTANE_NVME_SSD");
                                    _ddd.driveType = HDDDriveType.RAID0Component_OPTANE_NVME_SSD;
                                    _ddd.rotationRate = 0;
                                    _ddd.m_IsIntelRSTCmdSuccessful = true;
                                    _ddd.m_interface = "SCSI";
                                    string _m_sn = nvme.GetString(data.MN);
                                    string _s_sn = nvme.GetString(data.SN);
                                    string _fw = nvme.GetString(data.FR);
                                    _ddd.m_ModelName = _m_sn;
                                    _ddd.m_SerialNum = _s_sn;
                                    _ddd.m_FirmwareVer = _fw;
                                    _ddd.m_RAID0Parent = disk_info.m_ModelName;
                                    _ddd.m_iDiskDriveNumber = disk_info.m_iDiskDriveNumber;
                                    Log.i("[RAID_DiskIdentityRetriever] Retrieve(): Model Name: " + _ddd.m_ModelName);
                                    Log.i("[RAID_DiskIdentityRetriever] Retrieve(): Serial Number: " + _ddd.m_SerialNum);
                                    Log.i("[RAID_DiskIdentityRetriever] Retrieve(): Firmware Version: " + _ddd.m_FirmwareVer);
                                    raid0_ware_list.Add(_ddd);
                                }
                                else
                                {
                                    Log.i("[RAID_DiskIdentityRetriever] Retrieve(): Run Intel RST command failed");
                                    _ddd.m_IsIntelRSTCmdSuccessful = false;
                                    // Fallback when the driver query fails. rstcli must be usable
                                    // and must report the caching configuration enabled; then the
                                    // module's drive ID is looked up and its details read. The
                                    // entry is added only if every step succeeds, otherwise
                                    // nothing is added for the module.
                                    if (IntelRstCliTool_CheckSupport() && IntelRstCliTool_OptaneEnabled())
                                    {
                                        string _drive_id = null;
                                        // Passing "OPTANE DRIVE" selects the module's section of
                                        // the tool output rather than the capacity drive's
                                        // section.
                                        if (IntelRstCliTool_GetOptaneDriveID("OPTANE DRIVE", ref _drive_id))
                                        {
                                            if (_drive_id != null)
                                            {
                                                if (IntelRstCliTool_GetOptaneDrive(_drive_id, ref _ddd))
                                                {
                                                    _ddd.rotationRate = 0;                                                   
                                                    _ddd.m_interface = "SCSI";
                                                    // The tool query supplies no firmware, so "N/A" is
                                                    // stored; model, serial and type come from
                                                    // IntelRstCliTool_GetOptaneDrive.
                                                    _ddd.m_FirmwareVer = "N/A";
                                                    _ddd.m_RAID0Parent = disk_info.m_ModelName;
                                                    _ddd.m_iDiskDriveNumber = disk_info.m_iDiskDriveNumber;
                                                    raid0_ware_list.Add(_ddd);
                                                }
                                            }
                                        }
                                    }
                                }
                            }                         

                        }
                        else
                        {
                            Log.w("[RAID_DiskIdentity] Retrieve(): Can't get any Raid0 Components.");
                        }
                    }


                    // Every disk that reaches this point on the RAID branch ends typed RAID0Array,
                    // whether or not components were found or smartctl succeeded.
                    disk_info.driveType = HDDDriveType.RAID0Array;
                }
                else if (disk_info.driveBusType == STORAGE_BUS_TYPE.BusTypeSd || disk_info.driveBusType == STORAGE_BUS_TYPE.BusTypeMmc)
                {
                    // SD and MMC buses are both typed EMMC before the smartctl query, so the type
                    // holds even when the query fails.
                    disk_info.driveType = HDDDriveType.EMMC;
                    // Get EMMC information by Smartctl.exe
                    SmartctlGetDiskInfo cSmartctlGetDiskInfoCmd = new SmartctlGetDiskInfo();
                    // GetEMMCDiskInformation fills the same entry in place; a failure is only
                    // logged.
                    bool bRC = cSmartctlGetDiskInfoCmd.GetEMMCDiskInformation(disk_info.m_iDiskDriveNumber, disk_info);
                    if (!bRC)
                    {
                        Log.e("[RAID_DiskIdentity] Retrieve(): Failed to get eMMC information via Smartctl.exe !!");
                    }
                }
                else if (disk_info.driveBusType == STORAGE_BUS_TYPE.BusTypeUsb)
                {
                    // USB disks are typed USBStorage_SSD without any further query and are also
                    // gathered into raid1_ware_list.
                    disk_info.driveType = HDDDriveType.USBStorage_SSD; //for usb disk 
                    if (raid1_ware_list == null)
                    {
                        raid1_ware_list = new List<DiskDriveDetail>();
                    }
                    raid1_ware_list.Add(disk_info);
                }
                else if (disk_info.driveBusType == STORAGE_BUS_TYPE.BusTypeNvme) //--> Add for disable No idensify device item
                {
                    // NVMe disks are typed first; the identify query only adds model, serial and
                    // firmware and records whether the standard command worked.
                    disk_info.driveType = HDDDriveType.NVME_SSD;             
                    NVME _nvme = new NVME();
                    NVME.NVME_IDENTIFY_CONTROLLER_DATA _data = new NVME.NVME_IDENTIFY_CONTROLLER_DATA();
                    int _pd_error = 0;
                    // The query uses the physical drive number. On failure only the flag and the
                    // log change, and the model, serial and firmware already in the entry are
                    // kept.
                    bool _result = _nvme.QueryIdentityInfo(disk_info.m_iDiskDriveNumber, ref _data, ref _pd_error);
                    if (_result == true)
                    {
                        string _m_sn = _nvme.GetString(_data.MN);
                        string _s_sn = _nvme.GetString(_data.SN);
                        string _fw = _nvme.GetString(_data.FR);
                        disk_info.m_ModelName = _m_sn;
                        disk_info.m_SerialNum = _s_sn;
                        disk_info.m_FirmwareVer = _fw;
                        disk_info.m_IsStandardNVMeCmdSuccessful = true;
                    }
                    else
                    {
                        Log.e("[RAID_DiskIdentity] Retrieve(): Error => Failed to get the NVME identity. Error = " + _pd_error);
                        disk_info.m_IsStandardNVMeCmdSuccessful = false;
                    }
                }



                // Closes the handle opened for the bus query once this disk's branch has finished.
                Win32Wrapper.CloseHandle(pDrive);
            }

            // Appending after the loop keeps DiskDetailList unchanged during enumeration; new
            // members land at the end in discovery order.
            if (raid0_ware_list != null)
            {
                foreach (DiskDriveDetail _ddd in raid0_ware_list)
                {
                    DiskDetailList.Add(_ddd);
                }
            }

            // Verbose dump of every entry, including the appended members; the component number
            // and rotation flag are printed only for the two non-NVMe member types.
            foreach (DiskDriveDetail disk in DiskDetailList)
            {
                Log.v(string.Format("Hard Disk: \\\\.\\PHYSICALDRIVE {0} ==============", disk.m_iDiskDriveNumber));
                Log.v(string.Format(" - Device ID         : {0}", disk.m_DiskDeviceID));
                Log.v(string.Format(" - HDD Drive Type    : {0}", disk.driveType));
                Log.v(string.Format(" - Device Model Name : {0}", disk.m_ModelName));
                Log.v(string.Format(" - Serial Number     : {0}", disk.m_SerialNum));
                Log.v(string.Format(" - Firmware Version  : {0}", disk.m_FirmwareVer));
                Log.v(string.Format(" - HDD Bus Type      : {0}", disk.driveBusType));
                if (disk.driveType == HDDDriveType.RAID0Component_HDD || disk.driveType == HDDDriveType.RAID0Component_SSD)
                {
                    Log.v(string.Format(" - RAID Component Num: {0}", disk.m_iRAIDCompNumber));
                    Log.v(string.Format(" - Rotation Support  : {0}", disk.m_bSupportRotation.ToString()));
                }
            }


            // Last step, after every entry is final: this retriever and the updated list go to
            // DiskDetailExtension.TrySuccessor.
            DiskDetailExtension.TrySuccessor(this, DiskDetailList);
        }



        #region Intel RST CLI tool

        /// <summary>
        /// Each member takes the next integer after the one before it, starting at 0, so member
        /// order fixes the numeric values.
        /// </summary>
        public enum STORAGE_QUERY_TYPE
        {
            PropertyStandardQuery = 0,
            PropertyExistsQuery,
            PropertyMaskQuery,
            PropertyQueryMaxDefined
        }

        //Define the various device property we'll be manipulating
        public enum STORAGE_PROPERTY_ID
        {
            StorageDeviceProperty = 0,
            StorageAdapterProperty,
            StorageDeviceIdProperty,
            StorageDeviceUniqueIdProperty,              // See storduid.h for details
            StorageDeviceWriteCacheProperty,
            StorageMiniportProperty,
            StorageAccessAlignmentProperty,
            StorageDeviceSeekPenaltyProperty,
            StorageDeviceTrimProperty,
            StorageDeviceWriteAggregationProperty,
            StorageDeviceDeviceTelemetryProperty,
            StorageDeviceLBProvisioningProperty,
            StorageDevicePowerProperty,
            StorageDeviceCopyOffloadProperty,
            StorageDeviceResiliencyProperty
        }
        /// <summary>
        /// Runs the tool with "-V" and rejects it if any output line contains one of three error
        /// phrases, compared case-insensitively; a failed run also counts as unsupported. On
        /// rejection rstcliCompatible is cleared, which makes every later IntelRstCliTool_Run on
        /// this instance return false at once.
        /// </summary>
        public bool IntelRstCliTool_CheckSupport()
        {
            Log.i("[RAID_DiskIdentity] IntelRstCliTool_CheckSupport(): Check if system support Intel rstcli tool");
            bool bStatus = false;
            string strQueryResult = "";
            bStatus = IntelRstCliTool_Run("-V", ref strQueryResult);
            if (bStatus)
            {
                string _keyword1 = "cannot be used";
                string _keyword2 = "Could not get system information";
                string _keyword3 = "Could not get Controller Handles";
                try
                {
                    // Lines are split on Environment.NewLine; output that uses bare line feeds
                    // stays one string, but Contains still finds the phrases inside it.
                    string[] _result_list = strQueryResult.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    bStatus = true;
                    foreach (string _str in _result_list)
                    {
                        if (_str.ToLower().Contains(_keyword1.ToLower())) { bStatus = false; }
                        if (_str.ToLower().Contains(_keyword2.ToLower())) { bStatus = false; }
                        if (_str.ToLower().Contains(_keyword3.ToLower())) { bStatus = false; }
                        if (bStatus == false) { break; }
                    }
                }
                catch (Exception ex)
                {
                    Log.e("[RAID_DiskIdentity] IntelRstCliTool_CheckSupport(): Error, Exception => " + ex.ToString());
                    bStatus = false;
                }
            }
            Log.i("[RAID_DiskIdentity] IntelRstCliTool_CheckSupport(): " + bStatus.ToString());

            if (bStatus == false) 
            { 
                rstcliCompatible = false;
                Log.e("[RAID_DiskIdentity] IntelRstCliTool_Run(): rstcli tool is not compatible for current system");
                return false;
            }
            return bStatus;
        }
        /// <summary>
        /// Returns true when the run succeeds and no line says the feature is not enabled. A
        /// "State: Normal" line after the system configuration header ends the scan with true, the
        /// not-enabled phrase ends it with false, and output with neither phrase also yields true;
        /// a failed run returns false.
        /// </summary>
        public bool IntelRstCliTool_OptaneEnabled()
        {
            Log.i("[RAID_DiskIdentity] IntelRstCliTool_SupportOptane(): Check if Intel Optane enabled");
            bool bStatus = false;
            string strQueryResult = "";
            bStatus = IntelRstCliTool_Run("--OptaneMemory --info", ref strQueryResult);
            if (bStatus)
            {
                string _keyword1 = "-- OPTANE MEMORY SYSTEM CONFIGURATION --";
                string _keyword2 = "State: Normal";
                string _keyword3 = "Intel Optane Memory is not enabled on this Controller";

                try
                {
                    string[] _result_list = strQueryResult.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    bStatus = true;
                    bool _optane_flag = false;
                    foreach (string _str in _result_list)
                    {
                        // The header line itself is skipped with continue, so only later lines are
                        // tested for the normal state.
                        if (_str.ToLower().Contains(_keyword1.ToLower())) { _optane_flag = true; continue; }
                        if (_optane_flag == true)
                        {
                            if (_str.ToLower().Contains(_keyword2.ToLower())) { bStatus = true; break; }
                        }
                        if (_str.ToLower().Contains(_keyword3.ToLower())) { bStatus = false; }
                        if (bStatus == false) { break; }
                    }
                }
                catch (Exception ex)
                {
                    Log.e("[RAID_DiskIdentity] IntelRstCliTool_CheckSupport(): Error, Exception => " + ex.ToString());
                    bStatus = false;
                }
            }
            Log.i("[RAID_DiskIdentity] IntelRstCliTool_SupportOptane(): " + bStatus.ToString());
            return bStatus;
        }
        /// <summary>
        /// Accepts only "OPTANE DRIVE" or "CAPACITY DRIVE", case-insensitively, and reads the
        /// "--OptaneMemory --info" output. After the matching section header, the first line
        /// containing "ID:" supplies the trimmed text between its first and second colon; "ID: 5"
        /// gives "5". It returns true only when an ID was found, and DriveID is reset to null
        /// before the scan once the run succeeds.
        /// </summary>
        public bool IntelRstCliTool_GetOptaneDriveID(string DriveType, ref string DriveID)
        {
            Log.i("[RAID_DiskIdentity] IntelRstCliTool_GetOptaneDriveID(): Get " + DriveType);
            bool bStatus = false;
            if (DriveType.ToUpper() == "OPTANE DRIVE" || DriveType.ToUpper() == "CAPACITY DRIVE")
            {
                string strQueryResult = "";
                bStatus = IntelRstCliTool_Run("--OptaneMemory --info", ref strQueryResult);
                if (bStatus)
                {
                    try
                    {
                        string _keyword1 = "-- OPTANE DRIVE CONFIGURATION --";
                        string _keyword2 = "-- CAPACITY DRIVE CONFIGURATION --";
                        string _keyword3 = "ID:";
                        string[] _result_list = strQueryResult.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        bool _keyword_flag = false;
                        int _temp_cnt = 0;
                        DriveID = null;
                        foreach (string _str in _result_list)
                        {
                            if (DriveType.ToUpper() == "OPTANE DRIVE" && _str.ToLower().Contains(_keyword1.ToLower())) { _keyword_flag = true; continue; }
                            if (DriveType.ToUpper() == "CAPACITY DRIVE" && _str.ToLower().Contains(_keyword2.ToLower())) { _keyword_flag = true; continue; }
                            if (_keyword_flag == true && _str.ToLower().Contains(_keyword3.ToLower()))
                            {
                                // Token 1 of the split is the value. A line with nothing after the
                                // colon gives an empty string, which is not null and so still ends
                                // the search with success.
                                string[] _temp_words = _str.Split(new char[] { ':' });
                                _temp_cnt = 0;
                                foreach (string _temp_word in _temp_words)
                                {
                                    if (_temp_cnt == 1) { DriveID = _temp_word.Trim(); }
                                    _temp_cnt++;
                                }
                                if (DriveID != null) { break; }
                            }
                        }
                        if (DriveID != null)
                        {
                            bStatus = true;
                        }
                        else
                        {
                            bStatus = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.e("[RAID_DiskIdentity] IntelRstCliTool_GetOptaneDriveID(): Error, Exception => " + ex.ToString());
                        bStatus = false;
                    }
                }
            }
            else
            {
                Log.e("[RAID_DiskIdentity] IntelRstCliTool_GetOptaneDriveID(): Not supported DriveType: " + DriveType);
                bStatus = false;
            }
            Log.i("[RAID_DiskIdentity] IntelRstCliTool_GetOptaneDriveID(): DriveID=" + DriveID);
            return bStatus;
        }
        /// <summary>
        /// Rejects IDs containing a space, tab or double quote, because the ID is concatenated into
        /// the argument string and such characters would change how it splits into arguments. It
        /// then runs "-I -d &lt;id&gt;" and fills the passed entry from lines containing "Disk
        /// Type:", "Serial Number:" and "Model:", taking each value between the first and second
        /// colon. It returns the run status, and fields absent from the output keep their prior
        /// values.
        /// </summary>
        public bool IntelRstCliTool_GetOptaneDrive(string targetDriveID, ref DiskDriveDetail OptaneDrive)
        {
            Log.i("[RAID_DiskIdentity] IntelRstCliTool_GetOptaneDrive(): Get Disk information for DriveID " + targetDriveID);
            if (targetDriveID != null && targetDriveID.IndexOfAny(new char[] { ' ', '\t', '"' }) >= 0)
            {
                Log.e("[RAID_DiskIdentity] IntelRstCliTool_GetOptaneDrive(): Invalid DriveID " + targetDriveID);
                return false;
            }
            bool bStatus = false;
            string strQueryResult = "";
            bStatus = IntelRstCliTool_Run("-I -d " + targetDriveID, ref strQueryResult);
            if (bStatus)
            {
                try
                {
                    string _keyword1 = "Disk Type:";
                    string _keyword3 = "Serial Number:";
                    string _keyword4 = "Model:";
                    string[] _result_list = strQueryResult.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    foreach (string _str in _result_list)
                    {
                        if (_str.ToLower().Contains(_keyword1.ToLower()))
                        {
                            string[] _temp_words = _str.Split(new char[] { ':' });
                            int _temp_cnt = 0; string _temp_word2 = null;
                            foreach (string _temp_word in _temp_words)
                            {
                                if (_temp_cnt == 1) { _temp_word2 = _temp_word.Trim(); }
                                _temp_cnt++;
                            }
                            if (_temp_word2 != null)
                            {
                                // Type mapping: "SATA SSD" gives SSD, "SATA HDD" gives HDD, and
                                // "PCIE SSD" gives RAID0Component_OPTANE_NVME_SSD; any other text
                                // leaves driveType unchanged.
                                if(_temp_word2.ToUpper().Contains("SATA SSD"))
                                {
                                    OptaneDrive.driveType = HDDDriveType.SSD;
                                }
                                else if (_temp_word2.ToUpper().Contains("SATA HDD"))
                                {
                                    OptaneDrive.driveType = HDDDriveType.HDD;
                                }
                                else if (_temp_word2.ToUpper().Contains("PCIE SSD"))
                                {
                                    OptaneDrive.driveType = HDDDriveType.RAID0Component_OPTANE_NVME_SSD;
                                }
                            }
                        }
                        // A later matching line overwrites an earlier one, so the last "Serial
                        // Number:" or "Model:" line in the output wins.
                        if (_str.ToLower().Contains(_keyword3.ToLower()))
                        {
                            string[] _temp_words = _str.Split(new char[] { ':' });
                            int _temp_cnt = 0;
                            foreach (string _temp_word in _temp_words)
                            {
                                if (_temp_cnt == 1) { OptaneDrive.m_SerialNum = _temp_word.Trim(); }
                                _temp_cnt++;
                            }
                        }
                        // This is a substring test, so any line containing "model:"
                        // case-insensitively sets the model name, not only a line that starts with
                        // it.
                        if (_str.ToLower().Contains(_keyword4.ToLower()))
                        {
                            string[] _temp_words = _str.Split(new char[] { ':' });
                            int _temp_cnt = 0;
                            foreach (string _temp_word in _temp_words)
                            {
                                if (_temp_cnt == 1) { OptaneDrive.m_ModelName = _temp_word.Trim(); }
                                _temp_cnt++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.e("[RAID_DiskIdentity] IntelRstCliTool_GetOptaneDrive(): Error, Exception => " + ex.ToString());
                    bStatus = false;
                }
            }
            // These lines are logged even when the run failed, and then show whatever the entry
            // held before the call.
            Log.i("[RAID_DiskIdentity] IntelRstCliTool_GetOptaneDrive(): DriveType=" + OptaneDrive.driveType.ToString());
            Log.i("[RAID_DiskIdentity] IntelRstCliTool_GetOptaneDrive(): Size=" + OptaneDrive.m_Size.ToString());
            Log.i("[RAID_DiskIdentity] IntelRstCliTool_GetOptaneDrive(): Model Name=" + OptaneDrive.m_ModelName);
            Log.i("[RAID_DiskIdentity] IntelRstCliTool_GetOptaneDrive(): Serial Number=" + OptaneDrive.m_SerialNum);
            return bStatus;
        }
        /// <summary>
        /// Reads the string value "Version" from the IRST key under HKEY_LOCAL_MACHINE\SOFTWARE. It
        /// returns null when the key is missing, when the value is not a string, or when opening or
        /// reading throws.
        /// </summary>
        private string GetIntelRSTVersion()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Intel\IRST");
                if (key != null)
                {
                    var value = key.GetValue("Version") as string;
                    Log.i("[RAID_DiskIdentity] GetIntelRSTVersion(): IRST Version: " + value);
                    return value;
                }
            }
            catch (Exception ex)
            {
                Log.e("[RAID_DiskIdentity] GetIntelRSTVersion(): Error, Exception => " + ex.ToString());
                return null;
            }
            return null;
        }
        /// <summary>
        /// Resolves the tool path on first use, then starts the tool with args, captures all of
        /// standard output into strQueryResult and waits for it to exit. It returns false with an
        /// empty result if the path is unresolved, if the file is missing, or if starting or
        /// reading throws. When rstcliCompatible is already cleared it returns false without
        /// touching the result.
        /// </summary>
        public bool IntelRstCliTool_Run(string args, ref string strQueryResult)
        {
            if(!rstcliCompatible)
            {
                Log.e("[RAID_DiskIdentity] IntelRstCliTool_Run(): rstcli tool is not compatible for current system");
                return false;
            }                      

            try
            {
                if (rstcliFilePath == null)
                {
                    // The folder is looked up under the process's current directory, not the
                    // executable's location; if it is missing, the tool is marked incompatible for
                    // good on this instance.
                    if (!Directory.Exists(Directory.GetCurrentDirectory() + "\\intelrstcli\\"))
                    {
                        rstcliCompatible = false;
                        Log.e("[RAID_DiskIdentity] IntelRstCliTool_Run(): Can't find intelrstcli folder");
                        return false;
                    }

                    // With no version in the registry no path is chosen, so the existence check
                    // below fails. The call then returns false without clearing rstcliCompatible,
                    // and resolution is tried again on the next call.
                    var rstVer = GetIntelRSTVersion();
                    if (rstVer != null)
                    {
                        // The exact match comes first: a subfolder named after the full installed
                        // version that holds rstcli.exe.
                        string _filepath = Directory.GetCurrentDirectory() + "\\intelrstcli\\" + rstVer + "\\rstcli.exe";
                        if (File.Exists(_filepath))
                        {
                            rstcliFilePath = _filepath;
                        }
                        else
                        {
                            // Otherwise a major.minor prefix is built. For "17.11.3.1010", token 0
                            // gives "17" plus ".", token 1 gives "11", and later tokens are
                            // dropped, so the search text is "17.11".
                            string _searchVer = "";
                            string[] _temp_words = rstVer.Split(new char[] { '.' });
                            int _temp_cnt = 0;
                            foreach (string _temp_word in _temp_words)
                            {
                                if(_temp_cnt <= 1)
                                {
                                    _searchVer += _temp_word.Trim();
                                }
                                if(_temp_cnt == 0)
                                {
                                    _searchVer += ".";
                                }
                                _temp_cnt++;
                            }
                            Log.i("[RAID_DiskIdentity] IntelRstCliTool_Run(): Can't find match rstcli tool, search version " + _searchVer.ToString());
                            var versionFolders = Directory.GetDirectories(Directory.GetCurrentDirectory() + "\\intelrstcli\\");
                            // Every folder whose path contains the prefix is tested and the last
                            // match wins, since the loop does not break; the folder is chosen
                            // without checking that rstcli.exe exists in it.
                            foreach (var folder in versionFolders)
                            {
                                if (folder.Contains(_searchVer))
                                {
                                    rstcliFilePath = folder + "\\rstcli.exe";
                                }
                            }

                            // With no prefix match, the last folder returned by GetDirectories is
                            // used. If the folder has no subfolders, Last throws, the catch below
                            // logs it, and the path stays null.
                            if (rstcliFilePath == null)
                            {
                                rstcliFilePath = versionFolders.Last() + "\\rstcli.exe";
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Resolution errors are only logged; execution continues to the existence check,
                // which fails for a null or missing path.
                Log.e("[RAID_DiskIdentity] IntelRstCliTool_Run(): Error, Exception => " + ex.ToString());                

            }   

            {
                bool status = true;
                Log.i("[RAID_DiskIdentity] IntelRstCliTool_Run(): Run IntelRstCli tool with arguments: " + args.ToString());
                {                   
                    string filePath = rstcliFilePath;

                    // File.Exists returns false for null, so an unresolved path also ends here
                    // with an empty result.
                    if (!File.Exists(filePath))
                    {
                        Log.e("[RAID_DiskIdentity] IntelRstCliTool_Run(): Can't find Intel rstcli tool");
                        Log.e("[RAID_DiskIdentity] IntelRstCliTool_Run(): File Path: " + filePath);
                        strQueryResult = "";
                        return false;
                    }

                    
                    // Example
                    // .\rstcli64.exe --OptaneMemory --info
                    // .\rstcli64.exe -I -d 0
                    string cmdText = args;
                    {
                        {
                            try
                            {
                               
                                System.Diagnostics.Process cmdp = new System.Diagnostics.Process();

                                cmdp.StartInfo.FileName = filePath;
                                cmdp.StartInfo.Arguments = cmdText; // cmdText is a string that contains all parameters passed

                                Log.i("[RAID_DiskIdentity] IntelRstCliTool_Run(): Create a process to run rstcli.exe " + cmdText.ToString());
                                // UseShellExecute must be false for RedirectStandardOutput to
                                // work, and CreateNoWindow keeps a console window from appearing.
                                cmdp.StartInfo.UseShellExecute = false;
                                cmdp.StartInfo.RedirectStandardOutput = true;
                                cmdp.StartInfo.CreateNoWindow = true;

                                cmdp.Start();

                                // Output is read to the end before WaitForExit, so the child
                                // cannot block on a full output pipe while this process waits for
                                // it to exit.
                                strQueryResult = cmdp.StandardOutput.ReadToEnd();
                                cmdp.WaitForExit();
                            }
                            catch (Exception ex)
                            {                                
                                Log.e("[RAID_DiskIdentity] IntelRstCliTool_Run(): Error, Exception => " + ex.ToString());
                                // Any failure to start or read reports false with an empty result.
                                // The exit code is not consulted, so a tool that runs and prints
                                // an error still returns true, which is why the callers scan its
                                // text for error phrases.
                                status = false;
                                strQueryResult = "";
                            }
                            Log.i("[RAID_DiskIdentity] IntelRstCliTool_Run(): Run rstcli result:" + status.ToString());
                            return status;
                        }
                    }
                }
            }
        }

        #endregion Intel RST CLI tool
    }
}
