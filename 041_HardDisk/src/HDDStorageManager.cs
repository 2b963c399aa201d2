/*
 * Finds the machine's disk drives through WMI, wraps each testable one in an HDDStorage, and
 * starts, parameterizes, cancels and reports the disk diagnostic tests on them. GenerateDevices
 * must run first, because it fills m_DeviceList, and every run and cancel path searches that list
 * by m_DeviceTypeForMulitDevice. Drive details pass through a chain of DiskDetailRetriever objects
 * before the HDDStorage objects are built. Each HDDStorage raises its progress into
 * TestProgressUpdate, which relays it to the host. WMI plug and unplug watchers are registered
 * only when USB disk testing is enabled; when they fire, they cancel the tests on every drive and
 * raise an information-update event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DiagnosticPlugin;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Xml.Linq;
using System.Management;
using System.Threading;
using ADCommonType;
using LogDebug;
using System.Timers;

namespace HardDisk
{
    /// <summary>
    /// Device manager for the HardDisk category. The inherited m_DeviceList holds only HDDStorage
    /// objects, and the many foreach loops that cast its elements to HDDStorage rely on that. The
    /// constructor sets m_Type to HDDTYPE, and later calls depend on GenerateDevices having run.
    /// </summary>
    public class HDDStorageManager : DeviceManager
    {
        /// <summary>
        /// Category name stored in m_Type and also passed directly in the progress events that
        /// CancelAllTest, TestProgressUpdate and the launch-error path build themselves.
        /// </summary>
        public const string HDDTYPE = "HardDisk";
        /// <summary>
        /// The test item names below are matched by exact, case-sensitive string equality against
        /// DeviceTestItem.m_OptionName in the switch statements of RunDeviceTestItem, CancelTest
        /// and CancelAllTest, and in the if chains of RunTestInSingleThread. Changing any text
        /// changes which branch a host request reaches.
        /// </summary>
        public const string SMART_STATUS = "SMART Status Test";
        public const string SMART_THREASHOLD = "SMART Threshold Test";
        public const string DST_PROGRAM = "SMART SelfTest";
        public const string BAD_SECTOR_CHECK = "Bad Sector Check";
        public const string LINEAR_SEEK = "Linear Seek Test";
        public const string RANDOM_SEEK = "Random Seek Test";
        public const string WEAR_LEVEL = "Wear Level Test";
        public const string SMART_WEAR_LEVEL = "SMART Wear Level Test";
        public const string RWSPEEDTEST = "Read/Write Speed Test";
        /// <summary>
        /// Description titles passed to CustomizeSetting for the read/write file-size and
        /// self-test-type pull-downs built in GenerateCustomizeSettingPullDownString.
        /// </summary>
        public const string RWSETTINGDESCRIPTION = "Select file size";
        public const string DSTSETTINGDESCRIPTION = "Select self test type";
        public const string DATA_INTEGRITY = "Data Integrity Test";

        /// <summary>
        /// Records the last list change: USBDrivePlug sets ADD, USBDriveUnplug sets REMOVE, and the
        /// end of GenerateDevices sets NORMAL.
        /// </summary>
        enum UPDATEHDD
        {
            NORMAL = 0,
            ADD,
            REMOVE,
        }

        private static readonly Guid GUID_DEVCLASS_USB = new Guid("{36fc9e60-c465-11cf-8056-444553540000}");

        /// <summary>
        /// Backing lists for the pull-down settings. A setting's integer parameter value is used
        /// directly as an index into these lists, so their order defines what each index means.
        /// GenerateCustomizeSettingPullDownString appends to them instead of replacing them.
        /// </summary>
        private List<string> m_RWSettingStringList = new List<string>();
        private List<string> m_DSTSettingStringList = new List<string>();
        private List<string> m_DSTRetryWaitingTime = new List<string>();
        private List<string> m_ScanRangeUnitList = new List<string>();
        /// <summary>
        /// Setting objects built by GenerateCustomizeSettingPullDownString and handed unchanged to
        /// every HDDStorage through SetSupportTestItem. They are recreated on every GenerateDevices
        /// call that finds at least one WMI drive.
        /// </summary>
        public CustomizeSetting m_RWSetting;
        public CustomizeSetting m_DSTSetting;
        public CustomizeSetting m_DSTRetryWaitingTimeSetting;
        private Thread m_BadSectorThread;
        private Thread m_RWTestThread;
        private Thread m_DSTTestThread;
        private Thread m_SMARTStatusThread;
        private Thread m_ThreasholdThread;
        /// <summary>
        /// Signalled by P_RaidOutputDataReceived in two cases: when the end of the RAID drive
        /// search is detected, or when a matching SSD entry has both its model and serial filled
        /// in.
        /// </summary>
        private AutoResetEvent m_RaidEvent;
        private Process m_RaidProcess;
        private bool m_IsFindLastHDD = false;
        /// <summary>
        /// Set by CancelAllTest. Both RunDeviceTestItem overloads clear it again, the single-item
        /// one only after a test was actually started.
        /// </summary>
        private bool m_IsCancelAll = false;
        private List<DeviceTestItem> m_ForNotSupportTestList;
        /// <summary>
        /// Compared against each HDDStorage's m_RaidNumber and m_SSDNumber in
        /// P_RaidOutputDataReceived to pick the entry that receives the parsed model and serial.
        /// m_RaidCommandArgs is also matched against the "failed" output line.
        /// </summary>
        private string m_RaidNumber = string.Empty;
        private string m_RaidCommandArgs = string.Empty;
        private int m_SSDNumber = -1;
        private string m_MultipleDeviesTitle = string.Empty;

        /// <summary>
        /// Set when a launch throws. While it stays set, TestProgressUpdate rebuilds every
        /// user-cancel progress event so that its log carries the stored exception message instead
        /// of the standard cancel text.
        /// </summary>
        public bool m_bRunExceptionCancel = false;
        public Exception m_eRunException = null;
        /// <summary>
        /// The relayed log is built as prefix + title + message. For an exception message "Disk
        /// busy" the result is "Exception catched!  Exception message : Disk busy", with the two
        /// spaces coming from the joined constants.
        /// </summary>
        public const string m_exceptionTitle = " Exception message : ";
        public const string m_exceptionLogPrefix = "Exception catched! ";

        //m_UseThread is for timing control of progressbar, just use Thread instead of ScanThreadPool
        //for now, set it to default false, future extent
        private bool m_UseThread = false;

        public bool m_isParallel = true;
        /// <summary>
        /// Held for the whole body of GenerateDevices, so two rebuilds of m_DeviceList on different
        /// threads run one after the other rather than interleaving.
        /// </summary>
        private object thisLock = new object();
        /// <summary>
        /// When false, CancelTest leaves idle items alone instead of calling CancelNotRunTest for
        /// them. CanccelSingleHDDTest clears it around its nine calls, so a hot-plug cancel stops
        /// only the running tests and reports nothing for the others.
        /// </summary>
        private bool b_SendNotRunCancel = true;

        /// <summary>
        /// Strings loaded from the SupportModel elements of the configuration XML.
        /// SearchProductListUSBTest checks whether any of them occurs, ignoring case, inside the
        /// SMBIOS type string.
        /// </summary>
        public List<string> m_list_Product_testUSBDisk;
        /// <summary>
        /// WMI watchers. RegisterDrivePlugEvent creates m_eventWatcherAdd for deletion events, and
        /// RegisterDriveUnplugEvent creates m_eventWatcherRemove for creation events. A non-null
        /// value makes registration return early. UnRegisterDriveChangeEvent stops, disposes and
        /// nulls both.
        /// </summary>
        private ManagementEventWatcher m_eventWatcherAdd;
        private ManagementEventWatcher m_eventWatcherRemove;
        private UPDATEHDD m_isUpdateList;
        /// <summary>
        /// The drive involved in the last plug or unplug. On plug it is a new HDDStorage built from
        /// the WMI caption and serial; on unplug it is the matching entry already in m_DeviceList.
        /// </summary>
        private HDDStorage m_updatedhdd;
        /// <summary>
        /// Enables USB disk testing and the hot-plug watchers for this machine. GenerateDevices
        /// sets it from SearchProductListUSBTest on the SMBIOS type, and LoadProductListUSBTest can
        /// clear it.
        /// </summary>
        private bool m_isEnableUSBHDDTest;
        /// <summary>
        /// The handler attached to testCancelTimer, kept in a field so that TestCancel and
        /// TimerCancel can detach exactly the same delegate.
        /// </summary>
        private ElapsedEventHandler m_ElapsedEvent;
        private System.Timers.Timer testCancelTimer;

        //remember testType for TestProgressUpdateEvent
        private TestType m_currentTestType;

        public HDDStorageManager()
        {
            // Only the category name is set here. Drives, settings, the model list and the WMI
            // watchers are all created later by GenerateDevices.
            m_Type = HDDTYPE;
        }
        /// <summary>
        /// remove the event registered 
        /// </summary>
        ~HDDStorageManager()
        {
            // Stops and disposes both WMI watchers when the garbage collector finalizes this
            // object. It runs on the finalizer thread.
            UnRegisterDriveChangeEvent();
        }

        /// <summary>
        /// Returns one normalized brand name that GetACCPath and GetQuateLinPath use to pick
        /// install folders. It first reads the string value Brand from the OEM metadata registry
        /// key, then falls back to Win32_ComputerSystem.Manufacturer. Any failure, or an empty
        /// result, gives the fixed default. The name is then mapped by case-insensitive substring
        /// to one of four names, and anything unrecognized also maps to the default, so the result
        /// is never empty.
        /// </summary>
        public string CheckBrand()
        {
            string brand = string.Empty;
            RegistryKey key = null;

            try
            {
                // Wow6432Node is where 64-bit Windows keeps the 32-bit registry view, so this key
                // is read first. The native key is tried only when this key exists but has no
                // string Brand value. If this key is absent, the registry step ends here and WMI
                // is used.
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\OEM\Metadata");
                if (key != null)
                {
                    object value = key.GetValue("Brand");

                    // A Brand value that is not a string, such as a DWORD, counts as missing, just
                    // like an absent value.
                    if (value != null && value is string)
                    {
                        key.Close();
                        brand = (string)value;
                    }
                    else
                    {
                        key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Metadata");
                        if (key != null)
                        {
                            value = key.GetValue("Brand");
                            if (value != null && value is string)
                            {
                                key.Close();
                                brand = (string)value;
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
            }

            // Brand is still empty here in two cases: the registry had no usable value, or the
            // registry read threw, since the empty catch above swallows every exception.
            if (string.IsNullOrEmpty(brand))
            {
                try
                {
                    ManagementObjectSearcher searcherForMemoryBrand = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                    ManagementObjectCollection spaceCapacityCollectionForMemoryBrand = searcherForMemoryBrand.Get();

                    // Every returned Win32_ComputerSystem row overwrites brand, so with several
                    // rows the last one wins.
                    foreach (ManagementObject osQueryObj in spaceCapacityCollectionForMemoryBrand)
                    {
                        try
                        {
                            if (osQueryObj.GetPropertyValue("Manufacturer") != null)
                            {
                                // If reading one row throws, brand becomes the default for that
                                // row only, and the loop continues, so a later row can still
                                // overwrite it.
                                brand = osQueryObj["Manufacturer"].ToString();
                                
                            }
                        }
                        catch(Exception e)
                        {
                            brand = "Alririo";
                            LogDebug.Log.e(@"[Check WMI] Exception on read: " + osQueryObj.GetPropertyValue("Manufacturer"), e);
                        }
                        
                    }
                }
                catch (Exception exOnWMI)
                {
                    brand = "Alririo";
                    LogDebug.Log.e(@"[Check WMI] Query WMI Brand information. ", exOnWMI);
                }
            }
            // A null or empty Manufacturer leaves brand empty, so this applies the same default
            // that the exception paths use.
            if (string.IsNullOrEmpty(brand))
            {
                brand = "Alririo";
            }

            // Matching is by substring on the lower-cased name, and the first matching branch
            // wins. For example, a manufacturer string containing one of the names in mixed case
            // anywhere maps to that branch's fixed spelling.
            if (brand.ToLowerInvariant().Contains("alririo"))
            {
                brand = "alririo";
            }
            else if (brand.ToLowerInvariant().Contains("gateway"))
            {
                brand = "Gateway";
            }
            else if (brand.ToLowerInvariant().Contains("calmelix bell"))
            {
                brand = "Calmelix Bell";
            }
            else if (brand.ToLowerInvariant().Contains("founder"))
            {
                brand = "founder";
            }
            else
            {
                brand = "alririo";
            }

            return brand;
        }

        /// <summary>
        /// Returns the folder for 32-bit programs. It returns ProgramFiles(x86) when the process is
        /// 64-bit (pointer size 8), or when it is a 32-bit process under WOW64, where
        /// PROCESSOR_ARCHITEW6432 is set. Otherwise it returns ProgramFiles, which is the only such
        /// folder on 32-bit Windows.
        /// </summary>
        private static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// Builds the install folder under the 32-bit Program Files for the brand returned by
        /// CheckBrand. The lower-casing matters because CheckBrand returns mixed case for two of
        /// its names, which would otherwise match no branch. CheckBrand only returns the four names
        /// handled here, so a non-empty path is always produced.
        /// </summary>
        public string GetACCPath()
        {
            string brand = CheckBrand();

            brand = brand.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            string relativePath = "";

            // Each branch appends a fixed relative folder. Path.Combine keeps its trailing
            // backslash, so later Path.Combine calls with a file name simply append to it.
            if (brand == "alririo")
            {
                relativePath = Path.Combine(ProgramFilesx86(), @"Alririo\Care Center\");
            }
            else if (brand == "gateway")
            {
                relativePath = Path.Combine(ProgramFilesx86(), @"Gateway\Care Center\");
            }
            else if (brand == "calmelix bell")
            {
                relativePath = Path.Combine(ProgramFilesx86(), @"Calmelix Bell\Care Center\");
            }
            else if (brand == "founder")
            {
                relativePath = Path.Combine(ProgramFilesx86(), @"Founder\Care Center\");
            }

            return relativePath;
        }

        /// <summary>
        /// Uses the same brand mapping as GetACCPath, but ends in the ControlCenter folder.
        /// LoadProductListUSBTest uses this path only when the GetACCPath folder does not exist.
        /// </summary>
        public string GetQuateLinPath()
        {

            string brand = CheckBrand();

            brand = brand.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            string relativePath = "";

            if (brand == "alririo")
            {
                relativePath = Path.Combine(ProgramFilesx86(), @"Alririo\ControlCenter\");
            }
            else if (brand == "gateway")
            {
                relativePath = Path.Combine(ProgramFilesx86(), @"Gateway\ControlCenter\");
            }
            else if (brand == "calmelix bell")
            {
                relativePath = Path.Combine(ProgramFilesx86(), @"Calmelix Bell\ControlCenter\");
            }
            else if (brand == "founder")
            {
                relativePath = Path.Combine(ProgramFilesx86(), @"Founder\ControlCenter\");
            }


            return relativePath;

        }

        /// <summary>
        /// Loads the USB test model list into m_list_Product_testUSBDisk. With m_IsACCMode set, the
        /// configuration XML comes from the first of the two brand install folders that exists.
        /// Otherwise HDDConfig.xml is resolved against the process's current directory. If neither
        /// folder exists, path stays empty, the load inside GetHDDUSBWhiteList fails and logs, and
        /// the list ends up empty.
        /// </summary>
        public void LoadProductListUSBTest()
        {
            string path = string.Empty;

            LogDebug.Log.i("[HDDStorageManager]LoadProductListUSBTest(): Load white list ");

            if (m_IsACCMode)
            {
                string strACCPath = GetACCPath();
                string strQuateLinPath = GetQuateLinPath();

                if (Directory.Exists(strACCPath))
                {
                    // The GetACCPath folder wins when both folders exist. The file name is the
                    // same in both.
                    path = Path.Combine(strACCPath, "ACC_Config.xml");
                }
                else if (Directory.Exists(strQuateLinPath))
                {
                    path = Path.Combine(strQuateLinPath, "ACC_Config.xml");
                }
            }
            else
            {
                path = "HDDConfig.xml";
            }

            LogDebug.Log.i("[HDDStorageManager]LoadProductListUSBTest(): list name: " + path);

            m_list_Product_testUSBDisk = GetHDDUSBWhiteList(path);

            // GetHDDUSBWhiteList returns an empty list rather than null when loading fails. An
            // empty list matches nothing in SearchProductListUSBTest, which leaves USB disk
            // testing disabled just as this branch does.
            if (m_list_Product_testUSBDisk == null)
            {
                LogDebug.Log.i("[HDDStorageManager]LoadProductListUSBTest(): no item was loaded.");
                m_isEnableUSBHDDTest = false;
            }
        }

        /// <summary>
        /// Returns true when any loaded entry occurs, ignoring case, inside str_name. For example,
        /// entry "ab12" matches "XY-AB12-Z". Entries are tried in file order and the first match is
        /// logged. A null list returns false. A null str_name throws once the list has entries.
        /// </summary>
        public bool SearchProductListUSBTest(string str_name)
        {
            if (m_list_Product_testUSBDisk == null)
            {
                LogDebug.Log.i("[HDDStorageManager]SearchProductListUSBTest(): list contains no items.");
                return false;
            }

            foreach (string singleName in m_list_Product_testUSBDisk)
            {
                if (str_name.ToLowerInvariant().Contains(singleName.ToLowerInvariant()))
                {
                    LogDebug.Log.i("[HDDStorageManager]SearchProductListUSBTest(): match " + singleName + " with " + str_name);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the text of every SupportModel element found under each HDDUSBWhiteList child of
        /// the XML root, in document order. For example, a root holding HDDUSBWhiteList with
        /// SupportModel "AB12" yields ["AB12"]. A missing or malformed file is logged and gives an
        /// empty list, never null.
        /// </summary>
        public List<string> GetHDDUSBWhiteList(string str_path)
        {
            List<string> lstRet = new List<string>();

            try
            {
                //get list from xml
                LogDebug.Log.i("[HDDStorageManager]GetHDDUSBWhiteList(): now load xml document");

                // XElement.Load returns the root element, so HDDUSBWhiteList must be a direct
                // child of the root. Elements nested deeper are not found.
                var query = from config in (XElement.Load(str_path)).Elements("HDDUSBWhiteList").Elements("SupportModel")
                            select config;

                foreach (XElement el in query)
                {
                    string str_value = el.Value;
                    lstRet.Add(str_value);

                    LogDebug.Log.i("[HDDStorageManager]GetHDDUSBWhiteList(): Model: " + str_value);
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.i("[HDDStorageManager]GetHDDUSBWhiteList(): load doc fail ! " + str_path);
                LogDebug.Log.i("[HDDStorageManager]GetHDDUSBWhiteList(): Exception => " + ex.ToString());
            }

            return lstRet;
        }

        /// <summary>
        /// Registers both watchers. Each registration returns early if its watcher field is already
        /// set, so a second GenerateDevices call adds no second subscription.
        /// </summary>
        private void RegisterDriveChangeEvent()
        {
            RegisterDrivePlugEvent();
            RegisterDriveUnplugEvent();
        }

        /// <summary>
        /// Subscribes m_eventWatcherAdd to Win32_DiskDrive instance deletions and routes them to
        /// USBDriveUnplug. If creating or starting the watcher throws, it is stopped but stays
        /// assigned when construction succeeded, so later calls return early without trying again.
        /// </summary>
        public void RegisterDrivePlugEvent()
        {
            if (m_eventWatcherAdd != null)
            {
                LogDebug.Log.i("[HDDStorageManager] RegisterDrivePlugEvent(): we have registered the unplug event before, just return directly.");
                return;
            }

            LogDebug.Log.i("[HDDStorageManager] RegisterDrivePlugEvent(): now register the unplug event: ");
            WqlEventQuery query = null;
            //'ManagementScope' is for root of WMI
            ManagementScope scope = new ManagementScope(@"root\CIMV2");
            scope.Options.EnablePrivileges = true;
            try
            {
                //'WqlEventQuery' is for filtering event
                //We are looking for, in "this.interval"(sec), if there is event happened or not
                query = new WqlEventQuery();
                query.EventClassName = "__InstanceDeletionEvent";
                // WithinInterval is the polling period WMI uses for intrinsic events such as
                // these. With one second, a change can be reported up to about a second after it
                // happens.
                query.WithinInterval = new TimeSpan(0, 0, 1);
                //TargetInstance can be any type in WMI category
                query.Condition = @"TargetInstance ISA 'Win32_DiskDrive'";
                //In this case, if a USB disk is unplugged, it will trigger event (InstanceDeletion, DiskDrive)
                m_eventWatcherAdd = new ManagementEventWatcher(scope, query);
                //Add event handler to handle USB drive change
                m_eventWatcherAdd.EventArrived += new EventArrivedEventHandler(USBDriveUnplug);
                //Start looking for event
                m_eventWatcherAdd.Start();
                LogDebug.Log.i("[HDDStorageManager] RegisterDrivePlugEvent(): watcher start! ");

            }
            catch (Exception ex)
            {
                LogDebug.Log.i("[HDDStorageManager] RegisterDrivePlugEvent(): Exception =>  " + ex.ToString());
                if (m_eventWatcherAdd != null)
                {
                    m_eventWatcherAdd.Stop();
                }
            }
            
        }

        /// <summary>
        /// Subscribes m_eventWatcherRemove to Win32_DiskDrive instance creations and routes them to
        /// USBDrivePlug. It uses the same one-second polling, the same early-return guard and the
        /// same failure handling as RegisterDrivePlugEvent.
        /// </summary>
        public void RegisterDriveUnplugEvent()
        {
            if (m_eventWatcherRemove != null)
            {
                LogDebug.Log.i("[HDDStorageManager] RegisterDriveUnplugEvent(): we have registered the plug event before, just return directly.");
                return;
            }

            LogDebug.Log.i("[HDDStorageManager] RegisterDriveUnplugEvent(): now register the plug event: ");
            WqlEventQuery query;
            //'ManagementScope' is for root of WMI
            ManagementScope scope = new ManagementScope(@"root\CIMV2");
            scope.Options.EnablePrivileges = true;
            try
            {
                //'WqlEventQuery' is for filtering event
                //We are looking for, in "this.interval"(sec), if there is event happened or not
                query = new WqlEventQuery();
                query.EventClassName = "__InstanceCreationEvent";
                query.WithinInterval = new TimeSpan(0, 0, 1);
                //TargetInstance can be any type in WMI category
                query.Condition = @"TargetInstance ISA 'Win32_DiskDrive'";
                //In this case, if a USB disk is plugged, it will trigger event (InstanceCreation, DiskDrive)
                m_eventWatcherRemove = new ManagementEventWatcher(scope, query);
                //Add event handler to handle USB drive change
                m_eventWatcherRemove.EventArrived += new EventArrivedEventHandler(USBDrivePlug);
                //Start looking for event
                m_eventWatcherRemove.Start();
                LogDebug.Log.i("[HDDStorageManager] RegisterDriveUnplugEvent(): watcher start! ");

            }
            catch (Exception ex)
            {
                LogDebug.Log.i("[HDDStorageManager] RegisterDriveUnplugEvent(): Exception =>  " + ex.ToString());
                if (m_eventWatcherRemove != null)
                {
                    m_eventWatcherRemove.Stop();
                }
            }
            
        }

        /// <summary>
        /// Stops, detaches and disposes both watchers, then nulls the fields so a later
        /// RegisterDriveChangeEvent can create fresh ones. Removing a delegate that was never
        /// attached has no effect on a .NET event, so detaching both handlers from each watcher
        /// only removes the one actually attached.
        /// </summary>
        private void UnRegisterDriveChangeEvent()
        {
            LogDebug.Log.i("[HDDStorageManager] UnRegisterDriveChangeEvent(): unregister the plug and unplug event! ");
            if (m_eventWatcherAdd != null)
            {
                m_eventWatcherAdd.Stop();
                m_eventWatcherAdd.EventArrived -= new EventArrivedEventHandler(USBDriveUnplug);
                m_eventWatcherAdd.EventArrived -= new EventArrivedEventHandler(USBDrivePlug);
                m_eventWatcherAdd.Dispose();
                m_eventWatcherAdd = null;
            }

            if (m_eventWatcherRemove != null)
            {
                m_eventWatcherRemove.Stop();
                m_eventWatcherRemove.EventArrived -= new EventArrivedEventHandler(USBDriveUnplug);
                m_eventWatcherRemove.EventArrived -= new EventArrivedEventHandler(USBDrivePlug);
                m_eventWatcherRemove.Dispose();
                m_eventWatcherRemove = null;
            }
        }

        /// <summary>
        /// Handles a WMI creation event for a disk drive. It reads Caption, SerialNumber and
        /// PNPDeviceID from the event's TargetInstance, cancels running tests on every listed
        /// drive, builds a new HDDStorage from the caption and serial only, and raises
        /// m_InfoUpdateEvent with that drive's hardware info. The new object is stored in
        /// m_updatedhdd but not added to m_DeviceList. EventArrived is raised on a background
        /// thread.
        /// </summary>
        public void USBDrivePlug(object sender, EventArrivedEventArgs e)
        {
            //init vars
            string strCaption = string.Empty;
            string strSerialNumber = string.Empty;
            string strPNPDeviceID = string.Empty;
            string strID = string.Empty;
        
            //"TargetInstance" is inherited from event subscriber (WQ 'where' phrase)
            ManagementBaseObject inPar = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            foreach (PropertyData prop in inPar.Properties)
            {
                //The following items are defined in WMI
                //http://msdn.microsoft.com/en-us/library/windows/desktop/aa394132(v=vs.85).aspx
                //Please refer to WMI schema for more details 
                if (prop.Name == "Caption")
                {
                    // Concatenating string.Empty with prop.Value turns a null property value into
                    // an empty string instead of throwing.
                    strCaption = string.Empty + prop.Value;
                }
                if (prop.Name == "SerialNumber")
                {
                    strSerialNumber = string.Empty + prop.Value;
                }
                if (prop.Name == "PNPDeviceID")
                {
                    strPNPDeviceID = string.Empty + prop.Value;
                }
                // strID is rebuilt on every property pass, so only its final value, after all
                // properties are read, is logged.
                strID = strCaption + ", " + strSerialNumber + ", " + strPNPDeviceID;
            }
            // The cancel calls are issued before the list-change flag and the information event,
            // so tests on the drives already known are stopped first.
            CanccelAllHDDTest();
            //update display
            m_isUpdateList = UPDATEHDD.ADD;
            m_updatedhdd = new HDDStorage(m_IsACCMode, m_IsWinPEOS, 30, strCaption, strSerialNumber);
            if (m_InfoUpdateEvent != null)
            {
                m_InfoUpdateEvent(this, new DiagnosticEvent.InformationUpdateEventArgs(m_Type, true, m_updatedhdd.m_DeviceTypeForMulitDevice, m_updatedhdd.m_HWInfo));
            }
            LogDebug.Log.i("[HDDStorageManager] USBDrivePlug(): A disk was plugged: " + strID);
        }

        /// <summary>
        /// Handles a WMI deletion event for a disk drive. It reads the same three properties and
        /// finds the listed drive with the same PNPDeviceID. It marks that drive unplugged, cancels
        /// running tests on every drive and raises m_InfoUpdateEvent for it. Removal of a drive
        /// that is not in m_DeviceList is only logged, and any exception is logged and dropped.
        /// </summary>
        public void USBDriveUnplug(object sender, EventArrivedEventArgs e)
        {
            //init vars
            string strCaption = string.Empty;
            string strSerialNumber = string.Empty;
            string strPNPDeviceID = string.Empty;
            string strID = string.Empty;
            try
            {
                //"TargetInstance" is inherited from event subscriber (WQ 'where' phrase)
                ManagementBaseObject inPar = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                foreach (PropertyData prop in inPar.Properties)
                {
                    //The following items are defined in WMI
                    //http://msdn.microsoft.com/en-us/library/windows/desktop/aa394132(v=vs.85).aspx
                    //Please refer to WMI schema for more details 
                    if (prop.Name == "Caption")
                    {
                        strCaption = string.Empty + prop.Value;
                    }
                    if (prop.Name == "SerialNumber")
                    {
                        strSerialNumber = string.Empty + prop.Value;
                    }
                    if (prop.Name == "PNPDeviceID")
                    {
                        strPNPDeviceID = string.Empty + prop.Value;
                    }
                    strID = strCaption + ", " + strSerialNumber + ", " + strPNPDeviceID;
                }
                LogDebug.Log.i("[HDDStorageManager] USBDriveUnplug(): A disk was unplugged: " + strID);
                //search the disk, if there is the disk
                HDDStorage targetEntry = FindDrive(strCaption, strPNPDeviceID);
                if (targetEntry != null)
                {
                    m_updatedhdd = targetEntry;
                    m_isUpdateList = UPDATEHDD.REMOVE;
                    // SetDriveUnplug is called before the cancels. RunDeviceTestItem checks
                    // IsDriveUnplug on this same entry before starting any test and reports No
                    // Device when it is set.
                    targetEntry.SetDriveUnplug();
                    CanccelAllHDDTest();
                    if (m_InfoUpdateEvent != null)
                    {
                        m_InfoUpdateEvent(this, new DiagnosticEvent.InformationUpdateEventArgs(m_Type, true, targetEntry.m_DeviceTypeForMulitDevice, targetEntry.m_HWInfo));
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.i("[HDDStorageManager] USBDriveUnplug(): Exception => " + ex.ToString());
            }
            
        }

        /// <summary>
        /// Linear search of m_DeviceList for the first entry whose m_drivedetail.m_PNPDeviceID
        /// equals str_PNPDeviceID under ordinal, case-sensitive string equality. Returns null when
        /// nothing matches. The caption only feeds the log text.
        /// </summary>
        private HDDStorage FindDrive(string str_Caption, string str_PNPDeviceID)
        {
            string str_log = "[HDDStorageManager] FindDrive(): now search the key name and pnp id: ";
            if (str_Caption != null)
            {
                str_log += "Caption: " + str_Caption;
            }
            if (str_PNPDeviceID != null)
            {
                str_log += ", PnpID: " + str_PNPDeviceID;
            }

            LogDebug.Log.i(str_log);

            foreach (HDDStorage strg in m_DeviceList)
            {
                if (strg.m_drivedetail.m_PNPDeviceID == str_PNPDeviceID)
                {
                    LogDebug.Log.i("[HDDStorageManager] FindDrive(): disk found: " + strg.m_ModelName);
                    return strg;
                }
            }
            LogDebug.Log.i("[HDDStorageManager] FindDrive(): disk not found! ");
            return null;
        }

        
        /// <summary>
        /// Cancels all nine test items for one drive through CancelTest, in a fixed order. Each
        /// call also goes through base.CancelTest. A null drive does nothing but log.
        /// </summary>
        private void CanccelSingleHDDTest(HDDStorage hdd)
        {
            LogDebug.Log.i("[HDDStorageManager] CanccelSingleHDDTest(): now ready to cancel the test");

            if (hdd != null)
            {
                LogDebug.Log.i("[HDDStorageManager] CanccelSingleHDDTest(): now cancel the test for the disk: " + hdd.m_DeviceTypeForMulitDevice);
                // b_SendNotRunCancel stays false during the nine calls, so items that are not
                // running get no cancelled report. It is restored afterwards, so that cancels
                // coming from the host report idle items again.
                b_SendNotRunCancel = false;
                //smart status
                CancelTest(SMART_STATUS, hdd.m_DeviceTypeForMulitDevice);
                //threshold
                CancelTest(SMART_THREASHOLD, hdd.m_DeviceTypeForMulitDevice);
                //dst
                CancelTest(DST_PROGRAM, hdd.m_DeviceTypeForMulitDevice);
                //bad sector
                CancelTest(BAD_SECTOR_CHECK, hdd.m_DeviceTypeForMulitDevice);
                //linear
                CancelTest(LINEAR_SEEK, hdd.m_DeviceTypeForMulitDevice);
                //random
                CancelTest(RANDOM_SEEK, hdd.m_DeviceTypeForMulitDevice);
                //rwtest
                CancelTest(RWSPEEDTEST, hdd.m_DeviceTypeForMulitDevice);
                //wearlevel
                CancelTest(WEAR_LEVEL, hdd.m_DeviceTypeForMulitDevice);
                //smartwearlevel
                CancelTest(SMART_WEAR_LEVEL, hdd.m_DeviceTypeForMulitDevice);
                b_SendNotRunCancel = true;
            }

            LogDebug.Log.i("[HDDStorageManager] CanccelSingleHDDTest(): now leave.");
        }

        /// <summary>
        /// Applies CanccelSingleHDDTest to every drive in m_DeviceList, one after another. It is
        /// called from both hot-plug handlers and from TimerCancel.
        /// </summary>
        private void CanccelAllHDDTest()
        {
            LogDebug.Log.i("[HDDStorageManager] CanccelAllHDDTest(): now ready to cancel the test");
            foreach (HDDStorage hdd in m_DeviceList)
            {
                LogDebug.Log.i("[HDDStorageManager] CanccelAllHDDTest(): now cancel the test for the disk: " + hdd.m_DeviceTypeForMulitDevice);
                CanccelSingleHDDTest(hdd);
            }
            LogDebug.Log.i("[HDDStorageManager] CanccelAllHDDTest(): now leave.");
        }

        /// <summary>
        /// Rebuilds m_DeviceList under thisLock and returns it. It first collects SCSI adapter
        /// drivers from one vendor, starts the SMART info thread pool, and loads the USB model
        /// list. It then enumerates Win32_DiskDrive, keeping SCSI, IDE, SD Card and allowed USB
        /// drives as DiskDriveDetail entries, and runs the retriever chain over them. Each entry is
        /// wrapped in an HDDStorage and given the settings. With m_IsACCMode set, the RAID
        /// customize data is rewritten at the end.
        /// </summary>
        public override List<Device> GenerateDevices()
        {
            lock (thisLock)
            {
                m_DeviceList.Clear();

                // drvsfilter keeps only adapters whose Manufacturer and ProviderName both contain
                // the same fixed vendor word, ignoring case. A drive whose PnP parent is one of
                // them later gets the adapter flag and a SCSI target ID. This loop runs outside
                // any try, so an exception here leaves GenerateDevices.
                List<WmiPnPSignedDriver> drvs = GetOneDeviceClassDriverData(DeviceClass.SCSIADAPTER);
                List<WmiPnPSignedDriver> drvsfilter = new List<WmiPnPSignedDriver>();
                if (drvs.Count > 0)
                {
                    foreach (WmiPnPSignedDriver val in drvs)
                    {
                        //Intel(R) Rapid Storage Technology
                        LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): ScsiAdapter.Manufacturer=" + val.Manufacturer);
                        LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): ScsiAdapter.ProviderName=" + val.ProviderName);
                        if (val.Manufacturer.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("intel") && val.ProviderName.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("intel"))
                        {
                            LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): ScsiAdapter.DeviceName=" + val.DeviceName);
                            drvsfilter.Add(val);
                        }
                    }
                }

                //查询驱动器信息
                QueueScheduler.ADSThreadPool smartThreadPool = SMARTInfoThreadPool.ThreadPoolInstance;
                // Starts the shared SMART info thread pool, which ReleaseDevices ends. Setting the
                // local variable to null does not affect the pool, which is reached again through
                // ThreadPoolInstance.
                smartThreadPool.StartPool();
                smartThreadPool = null;

                // The SMBIOS type string from the inherited basic system info is matched against
                // the loaded model list. A match enables USB disk testing and, further down, the
                // hot-plug watchers.
                string brand = m_dBasicSysInfo[SystemInfoKey.SmBiosType];
                LoadProductListUSBTest();
                m_isEnableUSBHDDTest = SearchProductListUSBTest(brand);

                List<ADCommonType.DiskDriveDetail> currentDrives = HardDiskDetailList.DriveDetailList;
                // Drive entries are collected in the list obtained from
                // HardDiskDetailList.DriveDetailList. It is cleared first, so it holds only the
                // drives found by this enumeration.
                currentDrives.Clear();
                try
                {
                    LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): SELECT * FROM Win32_DiskDrive");
                    ManagementObjectSearcher searcherForDiskSpace = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");

                    // Get() runs the WMI query here, and the foreach below runs it again, so WMI
                    // is queried twice for the drive list.
                    if (searcherForDiskSpace.Get().Count <= 0)
                    {
                        LogDebug.Log.w("[HDDStorageManager] GenerateDevices(): There is no any Hard Disk on the test platform (Because WMI return 0)");
                        // With no WMI drives, this returns the empty list at once. That skips the
                        // settings, SetSupportTestItem, watcher registration and the
                        // m_isUpdateList reset, while the thread pool stays started.
                        return m_DeviceList;
                    }
                    else
                    {	// Create a chain of responsibility to identify drives
                        // The retriever chain is built back to front, with each link's next set to
                        // the link built just before it. Following next from raididdrivechain
                        // therefore gives: RAID_DiskIdentity, ATADriveIdentityRetriever,
                        // ATASMARTCapaRetriever, SMARTMonDiskInfo, the wmiidchainFirst link,
                        // SMARTInformation, WearLevel, SMARTWearLevel and ShowChainLog. Inserting
                        // a new step means changing the next of the link that should come before
                        // it.
                        LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): Create the chain of responsibility that identify disks information");
                        DiskDetailRetriever showidchain = new ShowChainLog();
                        DiskDetailRetriever smartidchainSec = new SMARTWearLevel()
                        {
                            next = showidchain
                        };
                        DiskDetailRetriever wmiidchainThi = new WearLevel()
                        {
                            next = smartidchainSec
                        };
                        DiskDetailRetriever wmiidchainSec = new SMARTInformation()
                        {
                            next = wmiidchainThi
                        };
                        DiskDetailRetriever wmiidchainFirst = new CheckIntel()
                        {
                            next = wmiidchainSec
                        };
                        DiskDetailRetriever intelsmartchain = new SMARTMonDiskInfo()
                        {
                            next = wmiidchainFirst
                        };
                        DiskDetailRetriever atasmartchain = new ATASMARTCapaRetriever()
                        {
                            next = intelsmartchain
                        };
                        DiskDetailRetriever hddchain = new ATADriveIdentityRetriever()
                        {
                            next = atasmartchain
                        };
                        DiskDetailRetriever raididdrivechain = new RAID_DiskIdentity()
                        {
                            next = hddchain
                        };

                        // Each WMI row is handled inside its own try, so an exception on one drive
                        // entry is logged and that entry is skipped while the remaining rows are
                        // still collected.
                        foreach (ManagementObject queryObj in searcherForDiskSpace.Get())
                        {
                            try
                            {
                                // bResult records whether DeviceID was read, and
                                // bResultForMulitDevcie whether a drive number was parsed. The row
                                // is dropped only when both fail.
                                bool bResult = true;
                                bool bResultForMulitDevcie = true;
                                //filter the virtual disk
                                LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): Before: filter USB type and Visual Disk");
                                string strPnpID = string.Empty;
                                if (queryObj.GetPropertyValue("PNPDeviceID") != null)
                                {
                                    strPnpID = (queryObj.GetPropertyValue("PNPDeviceID").ToString());
                                    LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): Now split the PNPDeviceID: " + strPnpID);
                                    // PNPDeviceID is split on backslashes only for the
                                    // virtual-disk test below. Every piece is logged.
                                    string[] strlist = strPnpID.Split('\\');
                                    foreach (string str in strlist)
                                    {
                                        if (str != null)
                                        {
                                            LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): split string element: " + str);
                                        }
                                    }
                                    // Segment 1 is the text between the first and second
                                    // backslash. For "SCSI\DISK&VEN_X&PROD_VIRTUAL_DISK\4&1" it
                                    // contains VIRTUAL_DISK, so the drive is skipped. An ID with
                                    // no backslash has no segment 1, and the
                                    // IndexOutOfRangeException is caught per row, which also skips
                                    // the drive.
                                    if (strlist[1].Contains("VIRTUAL_DISK"))
                                    {
                                        continue;
                                    }
                                }
                                //filter the external/usb & not available media type
                                string strMediaType = string.Empty;

                                LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): now lets get the media type");
                                // A null MediaType leaves strMediaType empty. For USB drives this
                                // only changes which log line is written further down.
                                if (queryObj.GetPropertyValue("MediaType") == null)
                                {
                                    LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): cannot get the media type information");
                                }
                                else
                                {
                                    if (queryObj.GetPropertyValue("MediaType").ToString() != null)
                                    {
                                        strMediaType = queryObj.GetPropertyValue("MediaType").ToString();
                                    }
                                }

                                string strInterfaceType = string.Empty;
                                bool bSCSIAdapterIsIntel = false;
                                int iScsiTargetId = -1;
                                bool bSkipSDCard = false;

                                #region Intel Optane begin
                                LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): now lets get the interface type");
                                // Pairs this WMI row with the PnP disk device whose DeviceName
                                // equals the WMI Model exactly. The pairing decides both SD-card
                                // detection and whether the drive sits under one of the filtered
                                // SCSI adapters.
                                List<PnPDevice> DiskList = new List<PnPDevice>();
                                PnPDeviceHandler PD = new PnPDeviceHandler();

                                // If PnP enumeration fails, no SD detection or adapter pairing
                                // happens, and the WMI InterfaceType alone decides the filtering
                                // below.
                                if (PD.EnumPnPDevices(ref DiskList, "DiskDrive"))
                                {

                                    foreach (PnPDevice dev in DiskList)
                                    {

                                        try
                                        {
                                            // Model and MediaType are read inside the per-device
                                            // try. If either is null, ToString throws, the
                                            // exception is logged, and the loop moves on to the
                                            // next PnP device without pairing.
                                            string str_model = queryObj.GetPropertyValue("Model").ToString();
                                            string str_meditaype = queryObj.GetPropertyValue("MediaType").ToString();
                                            if (dev.DeviceName.Equals(str_model))
                                            {
                                                LogDebug.Log.i(dev.DeviceName + "In check");


                                                // A drive counts as an SD card when
                                                // PnPDevice.SDCheck accepts its parent ID and WMI
                                                // reports exactly "Removable Media". With
                                                // m_IsACCMode set, such drives are skipped entirely.
                                                // Otherwise the interface becomes the literal "SD
                                                // Card", which later branches compare against with
                                                // case-sensitive equality.
                                                if (PnPDevice.SDCheck(dev.ParentDeviceID))
                                                {
                                                    LogDebug.Log.i(dev.DeviceName + "In check 1");
                                                    if (str_meditaype == "Removable Media")
                                                    {
                                                        LogDebug.Log.i(dev.DeviceName + "In check 2");
                                                        if (m_IsACCMode)
                                                        {
                                                            LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): currently ACC/QUATELIN is not necessary to enable the SD card test. Directly ignore.");
                                                            //skip the current SD card when GenerateDevices
                                                            bSkipSDCard = true;
                                                            // This break leaves the PnP loop. bSkipSDCard then
                                                            // makes the outer loop continue with the next WMI
                                                            // row.
                                                            break;
                                                        }

                                                        strInterfaceType = "SD Card";
                                                    }
                                                }

                                                if (drvsfilter.Count > 0)
                                                {
                                                    foreach (WmiPnPSignedDriver val in drvsfilter)
                                                    {
                                                        // The parent ID and the adapter's device ID are
                                                        // compared after upper-casing both. A SCSITargetID
                                                        // that does not parse as an integer clears the
                                                        // adapter flag again and leaves the target at -1. A
                                                        // null SCSITargetID keeps the flag with target -1.
                                                        if (dev.ParentDeviceID.ToUpper() == val.DeviceID.ToUpper())
                                                        {
                                                            bSCSIAdapterIsIntel = true;
                                                            if (queryObj.GetPropertyValue("SCSITargetID") != null)
                                                            {
                                                                iScsiTargetId = -1;
                                                                string targetId = queryObj.GetPropertyValue("SCSITargetID").ToString();
                                                                if (!int.TryParse(targetId, out iScsiTargetId))
                                                                {
                                                                    iScsiTargetId = -1;
                                                                    bSCSIAdapterIsIntel = false;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Only the first PnP device with a matching name is
                                                // examined. Later devices with the same name are
                                                // never checked.
                                                break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogDebug.Log.e("SD Exception :" + ex.ToString());
                                        }



                                    }

                                }

                                if (bSkipSDCard)
                                {
                                    continue;
                                }

                                // For drives that are not SD cards, the WMI InterfaceType decides
                                // the filtering. A null value leaves the interface empty, which
                                // matches none of the accepted types, so the drive is skipped
                                // below.
                                if (strInterfaceType != "SD Card")
                                {
                                    if (queryObj.GetPropertyValue("InterfaceType") != null)
                                    {
                                        strInterfaceType = queryObj.GetPropertyValue("InterfaceType").ToString();
                                    }
                                }
                                #endregion Intel Optane end
                                string BytesPerSector = string.Empty;

                                LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): now lets get the BytesPerSector");
                                if (queryObj.GetPropertyValue("BytesPerSector") != null)
                                {
                                    BytesPerSector = (queryObj.GetPropertyValue("BytesPerSector").ToString());
                                }

                                // A USB drive is kept only when the SMBIOS type matched the model
                                // list, or when its PNPDeviceID contains, upper-cased, one of two
                                // fixed markers. The media-type test inside only changes the log
                                // line. Every other interface except SCSI, IDE (both compared
                                // upper-cased) and the exact "SD Card" is skipped.
                                if (strInterfaceType.ToUpperInvariant() == "USB")
                                {
                                    bool bWhileListUSBHDD = false;
                                    if (strPnpID != null)
                                    {
                                        if (strPnpID.ToUpperInvariant().Contains("ACERSN"))
                                        {
                                            bWhileListUSBHDD = true;
                                        }
                                        else if (strPnpID.ToUpperInvariant().Contains("ALRIRIO SN"))
                                        {
                                            bWhileListUSBHDD = true;
                                        }
                                    }

                                    if (m_isEnableUSBHDDTest || bWhileListUSBHDD)
                                    {
                                        LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): the machine support USB HDD testing.");
                                        if (strMediaType.Contains("External hard disk media"))
                                        {
                                            LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): the drive is USB External HDD.");
                                        }
                                        else
                                        {
                                            LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): the drive is not USB External HDD.");
                                        }
                                    }
                                    else
                                    {
                                        LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): the machine is not in the white list to support testing USB HDD/SSD.");
                                        continue;
                                    }
                                }


                                else if (strInterfaceType.ToUpperInvariant() != "SCSI" && strInterfaceType.ToUpperInvariant() != "IDE" && strInterfaceType != "SD Card")
                                {
                                    LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): the interface is not SCSI or IDE, or specific machine that contains USB External HDD, ignore this drive.");
                                    continue;
                                }
                                #region Retrieve SerialNumber, PNPDeviceID and DeviceMedia
                                LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): Step(1): Get device ID via Win32_DiskDrive::DeviceID");
                                //Win32_DiskDrive::DeviceID
                                string strDeviceID = string.Empty;
                                if (queryObj.GetPropertyValue("DeviceID") == null)
                                {
                                    LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): oh no, the DeviceID property is null. We ignore this disk drive.");
                                }
                                else
                                {
                                    strDeviceID = (queryObj.GetPropertyValue("DeviceID").ToString());
                                }

                                if (strDeviceID == null || strDeviceID == string.Empty)
                                {
                                    bResult = false;
                                    LogDebug.Log.d("[StorageManager] GenerateDevices(): Error => Could not get the value of Win32_DiskDrive::DeviceID");
                                }
                                else
                                {
                                    LogDebug.Log.d("[StorageManager] GenerateDevices(): get the value of Win32_DiskDrive::DeviceID => " + strDeviceID);
                                }

                                LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): Step(2): Get drive number via Win32_DiskDrive::Index");
                                string strIndex = string.Empty;
                                if (queryObj.GetPropertyValue("Index") == null)
                                {
                                    LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): oh no, the Index property is null. ");
                                }
                                else
                                {
                                    strIndex = (queryObj.GetPropertyValue("Index").ToString());
                                }

                                int iNumberOfDrive = 0;

                                // When Index is missing, the drive number is parsed from the text
                                // after the last PHYSICALDRIVE in DeviceID. For
                                // "\\.\PHYSICALDRIVE2" the word starts at 4, so Substring(17)
                                // gives "2". Without the word, LastIndexOf returns -1, the
                                // substring starts at 12, and TryParse fails unless those trailing
                                // characters happen to form a number.
                                if (strIndex == null || strIndex == string.Empty)
                                {
                                    if (bResult)
                                    {
                                        int iLastIndex = strDeviceID.LastIndexOf("PHYSICALDRIVE");
                                        string strPhysicalWord = "PHYSICALDRIVE";
                                        bResultForMulitDevcie = int.TryParse(strDeviceID.Substring(strPhysicalWord.Length + iLastIndex), out iNumberOfDrive);
                                    }
                                    LogDebug.Log.d("[StorageManager] GenerateDevices(): Error => Could not get the value of Win32_DiskDrive::Index");
                                }
                                else
                                {
                                    bResultForMulitDevcie = int.TryParse(strIndex, out iNumberOfDrive);
                                    LogDebug.Log.d("[StorageManager] GenerateDevices(): get the drive number of Win32_DiskDrive::Index => " + iNumberOfDrive);
                                }

                                LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): Step(3): Create a new DiskDriveDetail structure");
                                // The row survives when either the DeviceID or the drive number
                                // was obtained. With an empty DeviceID but a valid Index, it is
                                // kept with an empty m_DiskDeviceID. With a DeviceID but no
                                // parsable number, TryParse leaves iNumberOfDrive at 0.
                                if (!bResult && !bResultForMulitDevcie)
                                {
                                    LogDebug.Log.d("[StorageManager] GenerateDevices(): Error => Could not known the \\\\.\\PHYSICALDRIVE??");
                                    continue;
                                }
                                else
                                {
                                    LogDebug.Log.d("[StorageManager] GenerateDevices(): Create a disk device entry for stroing detail information.");
                                    DiskDriveDetail currentDriveEntry = null;
                                    currentDriveEntry = new DiskDriveDetail();
                                    //Store the value retrieved from WMI to m_WMIdriveInfoList
                                    currentDriveEntry.m_DiskDeviceID = strDeviceID;   //PHYSICALDRIVE
                                    currentDriveEntry.m_iDiskDriveNumber = iNumberOfDrive;
                                    // The entry is added to currentDrives before its fields are
                                    // filled. An exception while filling therefore leaves a partly
                                    // filled entry in the list that the retriever chain receives.
                                    currentDrives.Add(currentDriveEntry);

                                    LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): Step(4): Fill the value into the DiskDriveDetail table");
                                    //Convert from Byte to GB
                                    string strCaption = string.Empty;
                                    string strFirmwareRevision = string.Empty;
                                    decimal decSize = -1;
                                    string strManufacturer = string.Empty;
                                    if (queryObj.GetPropertyValue("Caption") != null)
                                    {
                                        currentDriveEntry.m_ModelName = queryObj.GetPropertyValue("Caption").ToString();
                                    }
                                    if (queryObj.GetPropertyValue("SerialNumber") != null)
                                    {
                                        // SerialNumber is trimmed and stored in both
                                        // m_WMISerialNumber and m_SerialNum.
                                        currentDriveEntry.m_WMISerialNumber = queryObj.GetPropertyValue("SerialNumber").ToString().Trim();
                                        currentDriveEntry.m_SerialNum = queryObj.GetPropertyValue("SerialNumber").ToString().Trim();
                                    }
                                    if (queryObj.GetPropertyValue("FirmwareRevision") != null)
                                    {
                                        currentDriveEntry.m_FirmwareVer = queryObj.GetPropertyValue("FirmwareRevision").ToString();
                                    }
                                    if (queryObj.GetPropertyValue("Size") != null)
                                    {
                                        // Size in bytes is divided by 2^30 and rounded to two
                                        // decimals. For example, 500107862016 bytes gives 465.76,
                                        // stored as "465.76 GB".
                                        decSize = Math.Round(Convert.ToDecimal(queryObj["Size"]) / 1073741824, 2);
                                        currentDriveEntry.m_Size = decSize.ToString() + " GB";
                                    }
                                    if (queryObj.GetPropertyValue("Manufacturer") != null)
                                    {
                                        currentDriveEntry.m_Manufacturer = queryObj.GetPropertyValue("Manufacturer").ToString();
                                    }
                                    if (queryObj.GetPropertyValue("PNPDeviceID") != null)
                                    {
                                        currentDriveEntry.m_PNPDeviceID = queryObj.GetPropertyValue("PNPDeviceID").ToString();
                                    }
                                    // The interface text, the adapter flag and the SCSI target ID
                                    // gathered above travel with the entry to the retriever chain
                                    // and then to HDDStorage.
                                    currentDriveEntry.m_interface = strInterfaceType;
                                    currentDriveEntry.m_IsUnderIntelScsiAdapter = bSCSIAdapterIsIntel;
                                    currentDriveEntry.m_ScsiTargetID = iScsiTargetId;
                                    try
                                    {
                                        // Queries the DeviceClass.HDC drivers once per drive. It
                                        // copies the driver version and hardware IDs from the
                                        // first driver whose DeviceID equals the drive's
                                        // PNPDeviceID. An entry without a PNPDeviceID matches only
                                        // a driver whose DeviceID is also null.
                                        List<WmiPnPSignedDriver> HDDdrvs = GetOneDeviceClassDriverData(DeviceClass.HDC);
                                        if (HDDdrvs.Count > 0)
                                        {
                                            foreach (WmiPnPSignedDriver val in HDDdrvs)
                                            {
                                                if (val.DeviceID == currentDriveEntry.m_PNPDeviceID)
                                                {
                                                    currentDriveEntry.m_DriverVersion = val.DriverVersion;
                                                    currentDriveEntry.m_HWIDs = GetOneDriverHardwareIDs(val.DeviceID, true);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Failures of this lookup go to the console, not to
                                        // LogDebug, and the entry keeps no driver version.
                                        Console.WriteLine("An error occurred while querying for HDD driver version: " + ex.Message);
                                    }
                                }
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): some error happen for the WMI entry, we continue to read the next entry, Exception => " + ex.ToString());
                            }
                            // end of for-loop

                        }//end of foreache WMI entry

                        LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): Start the chain of filling table");
                        // Chain of responsibility
                        if (currentDrives.Count > 0)
                        {
                            // The chain runs only when at least one drive was collected, and it
                            // receives the whole list in a single call.
                            raididdrivechain.Retrieve(currentDrives);
                        }
                        else
                        {
                            LogDebug.Log.w("[HDDStorageManager] GenerateDevices(): There is no any Hard Disk on the platform!!");
                        }

                    }
                }
                catch (Exception ex)
                {
                    // A failure of the WMI query or of the chain is logged. The drives collected
                    // so far are still wrapped into HDDStorage objects below.
                    LogDebug.Log.e("HDDStorageManager GenerateDevices(): generate HDD error " + ex.ToString());
                }

                // iDeviceIndex counts only drives that become HDDStorage objects, so a skipped
                // drive leaves no gap in the indexes.
                int iDeviceIndex = 0;
                try
                {
                    foreach (ADCommonType.DiskDriveDetail detail in currentDrives)
                    {
                        // Using the bus type set by the chain, USB drives other than SD cards are
                        // dropped when m_sCmdSmartctl is the empty string.
                        if (detail.driveBusType == STORAGE_BUS_TYPE.BusTypeUsb && detail.m_interface != "SD Card" && detail.m_sCmdSmartctl == string.Empty)
                        {
                            LogDebug.Log.i("[HDDStorageManager] GenerateDevices(): the usb disk " + detail.m_ModelName + "seems cannot use smartmontools, so we exclude it for testing");
                            continue;
                        }
                        HDDStorage ddTemp = new HDDStorage(m_IsACCMode, m_IsWinPEOS, iDeviceIndex++, detail);
                        if (ddTemp != null)
                        {
                            m_DeviceList.Add(ddTemp);
                            // Every drive's progress events pass through TestProgressUpdate before
                            // they reach the host.
                            ddTemp.m_TestProgressEventHandler += new DiagnosticEvent.TestProgressEventHandler(TestProgressUpdate);
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }

                // Must run before SetSupportTestItem below, because it creates the three setting
                // objects that every drive receives.
                GenerateCustomizeSettingPullDownString();

                m_bIsSupportParallel = true;

                foreach (HDDStorage item in m_DeviceList)
                {
                    // Every drive receives the same three setting objects.
                    item.SetSupportTestItem(m_RWSetting, m_DSTSetting, m_DSTRetryWaitingTimeSetting);
                }

                SetAllTestItmeList();

                // The watchers are registered only when USB disk testing is enabled for this
                // machine. Registration returns early for a watcher that already exists.
                if (m_isEnableUSBHDDTest)
                {
                    RegisterDriveChangeEvent();
                }
                // Marks the list as freshly built. Only the hot-plug handlers change this flag
                // afterwards.
                m_isUpdateList = UPDATEHDD.NORMAL;
                
                #region m_CustomizeData update when Optane SSD and Volume exist simultaneously
                try
                {
                    // First pass: for each RAID0Array entry with customize data, it looks for a
                    // drive whose m_RAID0Parent equals the array's model and whose type is the
                    // NVMe component type tested innermost. That drive's model is kept in the
                    // first string variable, and a later match overwrites an earlier one. The
                    // inner foreach over the data rows repeats the same test once per row.
                    if (m_IsACCMode)
                    {
                        string DISK_OPTANE_NVME_SSD = "";
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            if (hdd.m_drivedetail.driveType == HDDDriveType.RAID0Array)
                            {
                                foreach (HDDStorage hdd2 in m_DeviceList)
                                {
                                    if (hdd.m_drivedetail.m_ModelName == hdd2.m_drivedetail.m_RAID0Parent)
                                    {
                                        if (hdd.m_CustomizeData.Count > 0)
                                        {
                                            List<string> m_CustomizeDataTemp = new List<string>(hdd.m_CustomizeData);
                                            foreach (string tmpCustomizeData in m_CustomizeDataTemp)
                                            {
                                                if (hdd2.m_drivedetail.driveType == HDDDriveType.RAID0Component_OPTANE_NVME_SSD)
                                                {
                                                    DISK_OPTANE_NVME_SSD = hdd2.m_drivedetail.m_ModelName;
                                                    break;
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        LogDebug.Log.i("[HDDStorageManager] DISK_OPTANE_NVME_SSD:" + DISK_OPTANE_NVME_SSD);
                        bool Optane_SSD = false;

                        // Second pass: each array/member pair is walked again. An SSD member sets
                        // the regular-drive model. An SSDSCSI member sets it and the flag. An
                        // NVME_SSD member sets both only when the first pass found a different
                        // model. When the member has the NVMe component type, each data row is
                        // split on ';', field 0 is set to that model and field 2 to one of two
                        // HDDDriveType names chosen by the flag, and the row is rejoined.
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            if (hdd.m_drivedetail.driveType == HDDDriveType.RAID0Array)
                            {
                                string DISK_OPTANE_REG_SSD = "";
                                foreach (HDDStorage hdd2 in m_DeviceList)
                                {
                                    LogDebug.Log.i("[HDDStorageManager] m_ModelName:" + hdd.m_drivedetail.m_ModelName);
                                    LogDebug.Log.i("[HDDStorageManager] m_RAID0Parent:" + hdd2.m_drivedetail.m_RAID0Parent);
                                    if (hdd.m_drivedetail.m_ModelName == hdd2.m_drivedetail.m_RAID0Parent)
                                    {
                                        if (hdd.m_CustomizeData.Count > 0)
                                        {
                                            List<string> m_CustomizeDataTemp = new List<string>(hdd.m_CustomizeData);
                                            int index = 0;
                                            foreach (string tmpCustomizeData in m_CustomizeDataTemp)//if DISK_OPTANE_VOLUME has more than one record,update m_CustomizeData 
                                            {
                                                LogDebug.Log.i("[HDDStorageManager] disk Modelname:" + hdd2.m_drivedetail.m_ModelName + " type:" + hdd2.m_drivedetail.driveType);
                                                //Intel(R) Rapid Storage Technology driver for Optane
                                                if (hdd2.m_drivedetail.driveType == HDDDriveType.SSD)
                                                {
                                                    DISK_OPTANE_REG_SSD = hdd2.m_drivedetail.m_ModelName;
                                                }
                                                //Intel(R) Rapid Storage Technology Legacy Driver
                                                else if (hdd2.m_drivedetail.driveType == HDDDriveType.SSDSCSI)
                                                {
                                                    DISK_OPTANE_REG_SSD = hdd2.m_drivedetail.m_ModelName;
                                                    // Optane_SSD is declared outside the array loop, so
                                                    // once it is set it stays set for every later array
                                                    // and member.
                                                    Optane_SSD = true;
                                                }
                                                else if (hdd2.m_drivedetail.driveType == HDDDriveType.NVME_SSD && DISK_OPTANE_NVME_SSD != "" && DISK_OPTANE_NVME_SSD != hdd2.m_drivedetail.m_ModelName)
                                                {
                                                    DISK_OPTANE_REG_SSD = hdd2.m_drivedetail.m_ModelName;
                                                    Optane_SSD = true;
                                                }
                                            }
                                            LogDebug.Log.i("[HDDStorageManager] disk_name: " + DISK_OPTANE_REG_SSD);
                                            LogDebug.Log.i("[HDDStorageManager] Optane_SSD: " + Optane_SSD);
                                            foreach (string tmpCustomizeData in m_CustomizeDataTemp)
                                            {
                                                LogDebug.Log.i("[HDDStorageManager] tmpCustomizeData: " + tmpCustomizeData);
                                                // A row with fewer than three fields fails at
                                                // tmpArray[2]. The exception ends the whole rewrite
                                                // through the region's catch and leaves later rows
                                                // unchanged.
                                                string[] tmpArray = tmpCustomizeData.Split(';');

                                                if (hdd2.m_drivedetail.driveType == HDDDriveType.RAID0Component_OPTANE_NVME_SSD)
                                                {
                                                    tmpArray[0] = DISK_OPTANE_REG_SSD;

                                                    if (Optane_SSD)
                                                    {
                                                        tmpArray[2] = HDDDriveType.RAID0Component_OPTANE_NVME_SSD.ToString();
                                                    }
                                                    else
                                                    {
                                                        tmpArray[2] = HDDDriveType.RAID0Component_OPTANE_NVME_HDD.ToString();
                                                    }
                                                    
                                                    string tmpCustomizeData_new = "";
                                                    // Rejoining appends ';' after every field, including
                                                    // the last, so "A;B;C" becomes "X;B;T;". A row that
                                                    // already ended in ';' splits into an empty last
                                                    // field and gains a second trailing ';'.
                                                    foreach (string str1 in tmpArray)
                                                    {
                                                        tmpCustomizeData_new += str1 + ";";
                                                    }
                                                    // index restarts at 0 for each member. Since every
                                                    // row is rewritten when the member type matches, row
                                                    // i is replaced by its own rewrite.
                                                    hdd.m_CustomizeData[index] = tmpCustomizeData_new;
                                                    index++;
                                                }
                                                
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        LogDebug.Log.i("[HDDStorageManager]GenerateDevices(): ========== Updated m_CustomizeData ==========");
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            foreach (string tmp in hdd.m_CustomizeData)
                            {
                                LogDebug.Log.i("[HDDStorageManager]GenerateDevices(): result: " + tmp);
                            }
                        }
                        LogDebug.Log.i("[HDDStorageManager]GenerateDevices(): =============================================");
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.i("[HDDStorageManager]GenerateDevices(): Get exception when updating m_CustomizeData");
                    LogDebug.Log.i("[HDDStorageManager]GenerateDevices(): " + ex.ToString());
                }
                #endregion
            }
            return m_DeviceList;
        }

        /// <summary>
        /// Arms a ten-second timer (the interval is in milliseconds) whose TimerCancel handler
        /// cancels the running tests on every drive. An earlier timer is stopped and detached
        /// first, so calling this again restarts the ten-second wait instead of adding a second
        /// timer.
        /// </summary>
        private void TestCancel()
        {
            if (testCancelTimer != null)
            {
                testCancelTimer.Stop();
                testCancelTimer.Enabled = false;
                if (m_ElapsedEvent != null)
                {
                    this.testCancelTimer.Elapsed -= m_ElapsedEvent;
                }
                this.testCancelTimer = null;
            }
            testCancelTimer = new System.Timers.Timer();
            m_ElapsedEvent = new ElapsedEventHandler(TimerCancel);
            testCancelTimer.Interval = 10000;
            testCancelTimer.Elapsed += m_ElapsedEvent;
            testCancelTimer.Enabled = true;
            testCancelTimer.Start();
        }
        /// <summary>
        /// Runs on a thread-pool thread when the timer elapses. It stops, detaches and closes the
        /// timer before cancelling, so the cancel happens once per TestCancel call.
        /// </summary>
        private void TimerCancel(Object source, System.Timers.ElapsedEventArgs e)
        {
            testCancelTimer.Stop();
            this.testCancelTimer.Elapsed -= m_ElapsedEvent;
            testCancelTimer.Close();
            testCancelTimer = null;

            CanccelAllHDDTest();
        }

        /// <summary>
        /// Fills the three option lists and wraps each in a CustomizeSetting. List order fixes the
        /// meaning of parameter indexes. For the self-test type, 0 is Short, 1 Long and 2
        /// Conveyance. For the retry wait, index 5 maps to "30", which RunDeviceTestItem converts
        /// to 30. Each call appends again, so a second call doubles every list while the first
        /// indexes keep their meaning.
        /// </summary>
        public void GenerateCustomizeSettingPullDownString()
        {
            //for Read Write Setting
            m_RWSettingStringList.Add("300MB");
            m_RWSettingStringList.Add("350MB");
            m_RWSettingStringList.Add("400MB");
            m_RWSettingStringList.Add("450MB");
            m_RWSettingStringList.Add("500MB");

            // The read/write option index selects the file size text, so 0 is "300MB" and 4 is
            // "500MB".
            m_RWSetting = new CustomizeSetting(RWSETTINGDESCRIPTION, m_RWSettingStringList);//File Size

            //for DST Setting
            m_DSTSettingStringList.Add("Short");
            m_DSTSettingStringList.Add("Long");
            m_DSTSettingStringList.Add("Conveyance");
            m_DSTSetting = new CustomizeSetting(DSTSETTINGDESCRIPTION, m_DSTSettingStringList);//Select dst

            // retry waiting time customize setting
            m_DSTRetryWaitingTime.Add("0");
            m_DSTRetryWaitingTime.Add("1");
            m_DSTRetryWaitingTime.Add("5");
            m_DSTRetryWaitingTime.Add("10");
            m_DSTRetryWaitingTime.Add("20");
            m_DSTRetryWaitingTime.Add("30");
            m_DSTRetryWaitingTime.Add("40");
            m_DSTRetryWaitingTime.Add("50");
            m_DSTRetryWaitingTime.Add("60");
            m_DSTRetryWaitingTime.Add("90");
            m_DSTRetryWaitingTime.Add("120");
            m_DSTRetryWaitingTime.Add("150");
            m_DSTRetryWaitingTime.Add("180");
            m_DSTRetryWaitingTime.Add("240");
            m_DSTRetryWaitingTime.Add("300");
            // The retry wait setting takes its title from HDDStorage.str_title_CustomizeSet13. Its
            // entries are whole numbers written as text and are converted with Convert.ToInt32
            // when a DST starts.
            m_DSTRetryWaitingTimeSetting = new ADCommonType.CustomizeSetting(HDDStorage.str_title_CustomizeSet13, m_DSTRetryWaitingTime);   //DST Status Check Waiting Time
        }

        /// <summary>
        /// Releases each drive's resources, then ends the shared SMART thread pool started in
        /// GenerateDevices. It does not clear m_DeviceList or stop the WMI watchers.
        /// </summary>
        public override void ReleaseDevices()
        {
            foreach (HDDStorage item in m_DeviceList)
            {
                LogDebug.Log.i("HDDManager has hddd : " + item.m_ModelName + " " + item.m_SerialNumber + " raid number = " + item.m_RaidNumber + " ssd number = " + item.m_SSDNumber);
                item.ReleaseHDDResource();
            }
            QueueScheduler.ADSThreadPool smartThreadPool = SMARTInfoThreadPool.ThreadPoolInstance;
            smartThreadPool.EndPool();
        }
        /// <summary>
        /// Parses lines of RAID tool output for the entry selected by m_RaidNumber and m_SSDNumber.
        /// A "No device on port" line, or "&lt;m_RaidCommandArgs&gt; failed", removes the last
        /// m_DeviceList entry, sets m_IsFindLastHDD and signals m_RaidEvent. "Device Model:" and
        /// "Serial Number" lines fill the matching entries. The SMART section header signals
        /// m_RaidEvent once a matching SSD entry has both its model and serial.
        /// </summary>
        private void P_RaidOutputDataReceived(object sender, DataReceivedEventArgs e)
        {

            if (e.Data.Contains("No device on port") || e.Data.Contains(m_RaidCommandArgs + " failed"))
            {
                m_DeviceList.RemoveAt(m_DeviceList.Count - 1);
                m_IsFindLastHDD = true;
                LogDebug.Log.i("HDD Find last ");
                m_RaidEvent.Set();
                return;
            }


            if (e.Data.Contains("Device Model:"))
            {
                foreach (HDDStorage hdd in m_DeviceList)
                {
                    // An entry matches only when its m_RaidNumber is not empty and equals
                    // m_RaidNumber, and its SSD number equals m_SSDNumber. Entries with an empty
                    // RAID number are never changed.
                    if (hdd.m_RaidNumber != string.Empty && hdd.m_RaidNumber == m_RaidNumber
                            && hdd.m_SSDNumber == m_SSDNumber)
                    {
                        // Split(':')[1] keeps only the text between the first and second colon.
                        // "Device Model: ABC-123" gives "ABC-123", but a value that itself
                        // contains a colon is cut at that colon.
                        hdd.m_ModelName = e.Data.Split(':')[1].Trim();
                        hdd.m_Caption = e.Data.Split(':')[1].Trim();
                    }
                }
            }

            if (e.Data.Contains("Serial Number"))
            {
                foreach (HDDStorage hdd in m_DeviceList)
                {
                    if (hdd.m_RaidNumber != string.Empty && hdd.m_RaidNumber == m_RaidNumber
                            && hdd.m_SSDNumber == m_SSDNumber)
                    {

                        hdd.m_SerialNumber = e.Data.Split(':')[1].Trim();

                    }
                }
            }

            if (e.Data.Contains("START OF READ SMART DATA SECTION"))
            {

                foreach (HDDStorage hdd in m_DeviceList)
                {
                    // Only SSD and SSDSCSI entries can signal completion here, and only after both
                    // name fields were filled by the earlier lines.
                    if (hdd.m_drivedetail.driveType == HDDDriveType.SSD || hdd.m_drivedetail.driveType == HDDDriveType.SSDSCSI)
                    {
                        if (hdd.m_RaidNumber != string.Empty && hdd.m_RaidNumber == m_RaidNumber
                                && hdd.m_SSDNumber == m_SSDNumber
                                && hdd.m_ModelName != string.Empty && hdd.m_SerialNumber != string.Empty)
                        {
                            LogDebug.Log.i("HDD finish set name = " + hdd.m_ModelName + " sel = " + hdd.m_SerialNumber + " ssd number = " + hdd.m_SSDNumber);
                            m_RaidEvent.Set();
                            return;
                        }
                    }
                }
            }
        }


        private void SetAllTestItmeList_(Dictionary<string, string> itemNameMap, CustomizeSetting rwSetting,
            CustomizeSetting dstSetting)
        {

        }
        /// <summary>
        /// Cancels one test item on the drive whose m_DeviceTypeForMulitDevice equals deviceName,
        /// after calling base.CancelTest. A running item is stopped through the drive's own cancel
        /// call. An idle item gets CancelNotRunTest only while b_SendNotRunCancel is true. Item
        /// names outside the switch, and names of unknown drives, do nothing here.
        /// </summary>
        public override void CancelTest(string testItemName, string deviceName)
        {
            base.CancelTest(testItemName, deviceName);
            // An exception from a drive's cancel call is logged with the device and item names,
            // and the method ends.
            try
            {
                switch (testItemName)
                {
                    case SMART_STATUS:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            if (hdd.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                if (hdd.m_IsSMARTStatusStart)
                                {
                                    LogDebug.Log.i("HDDStorageManager cancel all , cancel running SMART_STATUS, device Name = " + hdd.m_DeviceTypeForMulitDevice + ", Test item Name: " + testItemName);
                                    hdd.CancelSMARTStatus();
                                }
                                else
                                {
                                    if (b_SendNotRunCancel)
                                    {
                                        hdd.CancelNotRunTest(SMART_STATUS);
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    case SMART_THREASHOLD:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            if (hdd.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                if (hdd.m_IsThreasholdStart)
                                {
                                    LogDebug.Log.i("HDDStorageManager cancel all , cancel running SMART_STATUS, device Name = " + hdd.m_DeviceTypeForMulitDevice + ", Test item Name: " + testItemName);
                                    hdd.CancelThreashold();
                                }
                                else
                                {
                                    if (b_SendNotRunCancel)
                                    {
                                        hdd.CancelNotRunTest(SMART_THREASHOLD);
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    case DST_PROGRAM:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            if (hdd.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                // DST counts as running when IsDSTProcessRunning reports so, not
                                // by a start flag like the SMART items.
                                if (hdd.IsDSTProcessRunning())
                                {
                                    LogDebug.Log.i("HDDStorageManager cancel all , cancel running DST, device Name = " + hdd.m_DeviceTypeForMulitDevice + ", Test item Name: " + testItemName);
                                    hdd.CancelDST();
                                }
                                else
                                {
                                    LogDebug.Log.i("HDDStorageManager cancel all , cancel running DST, device Name = " + hdd.m_DeviceTypeForMulitDevice + ", Test item Name: " + testItemName);
                                    if (b_SendNotRunCancel)
                                    {
                                        hdd.CancelNotRunTest(DST_PROGRAM);
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    case BAD_SECTOR_CHECK:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            // The three scan items do not break after the first match, so every
                            // drive with this name is handled. An existing scanner object counts
                            // as started, and an idle item is reported only while its has-run flag
                            // is clear.
                            if (hdd.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                // A drive whose scanner exists but is not running gets neither a
                                // cancel call nor a not-run report.
                                if (hdd.m_BadSectorScanner != null)
                                {
                                    try
                                    {
                                        if (hdd.m_BadSectorScanner.m_b_flag_running)
                                        {
                                            LogDebug.Log.i(hdd.m_DeviceTypeForMulitDevice + ": Now we will call Cancel scanning function. Test item Name: " + testItemName);
                                            hdd.m_BadSectorScanner.CancelScan();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogDebug.Log.e("[HDDStorageManager] Cancel all test function failed to cancel the bad sector checking for " + hdd.m_DeviceTypeForMulitDevice + ", Test item Name: " + testItemName, ex);
                                    }
                                }
                                else
                                {
                                    if (b_SendNotRunCancel)
                                    {
                                        if (!hdd.m_HasRunBadSectorScan)
                                        {
                                            hdd.CancelNotRunTest(BAD_SECTOR_CHECK);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case LINEAR_SEEK:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            if (hdd.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                if (hdd.m_LinearSeek != null)
                                {
                                    try
                                    {
                                        if (hdd.m_LinearSeek.m_b_flag_running)
                                        {
                                            LogDebug.Log.i(hdd.m_DeviceTypeForMulitDevice + ": Now we will call Cancel test function. Test item Name: " + testItemName);
                                            hdd.m_LinearSeek.CancelScan();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogDebug.Log.e("[HDDStorageManager] Cancel all test function failed to cancel the bad sector checking for " + hdd.m_DeviceTypeForMulitDevice + ", Test item Name: " + testItemName, ex);
                                    }
                                }
                                else
                                {
                                    if (b_SendNotRunCancel)
                                    {
                                        if (!hdd.m_HasRunLinearSeek)
                                        {
                                            hdd.CancelNotRunTest(LINEAR_SEEK);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case RANDOM_SEEK:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            if (hdd.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                if (hdd.m_RandomSeek != null)
                                {
                                    try
                                    {
                                        if (hdd.m_RandomSeek.m_b_flag_running)
                                        {
                                            LogDebug.Log.i(hdd.m_DeviceTypeForMulitDevice + ": Now we will call Cancel test function. Test item Name: " + testItemName);
                                            hdd.m_RandomSeek.CancelScan();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogDebug.Log.e("[HDDStorageManager] Cancel all test function failed to cancel the bad sector checking for " + hdd.m_DeviceTypeForMulitDevice + ", Test item Name: " + testItemName, ex);
                                    }
                                }
                                else
                                {
                                    if (b_SendNotRunCancel)
                                    {
                                        if (!hdd.m_HasRunRandomSeek)
                                        {
                                            hdd.CancelNotRunTest(RANDOM_SEEK);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case RWSPEEDTEST:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            if (hdd.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                // The read/write test counts as running whenever m_RWTestForm is
                                // not null.
                                if (hdd.m_RWTestForm != null)
                                {
                                    LogDebug.Log.i("HDDStorageManager cancel all , cancel running RWSpeedTest, device Name = " + hdd.m_DeviceTypeForMulitDevice + ", Test item Name: " + testItemName);
                                    hdd.m_RWTestForm.CancelTest();
                                }
                                else
                                {
                                    if (b_SendNotRunCancel)
                                    {
                                        hdd.CancelNotRunTest(RWSPEEDTEST);
                                    }
                                }
                                break;

                            }
                        }
                        break;
                    case WEAR_LEVEL:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            if (hdd.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                if (hdd.m_IsWearLevelStart)
                                {
                                    LogDebug.Log.i("HDDStorageManager cancel all , cancel running Wear level test, device Name = " + hdd.m_DeviceTypeForMulitDevice + ", Test item Name: " + testItemName);
                                    hdd.CancelWearLevel();
                                }
                                else
                                {
                                    if (b_SendNotRunCancel)
                                    {
                                        hdd.CancelNotRunTest(WEAR_LEVEL);
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    case SMART_WEAR_LEVEL:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            if (hdd.m_DeviceTypeForMulitDevice == deviceName)
                            {
                                if (hdd.m_IsSMARTWearLevelStart)
                                {
                                    LogDebug.Log.i("HDDStorageManager cancel all , cancel running SMART Wear level test, device Name = " + hdd.m_DeviceTypeForMulitDevice + ", Test item Name: " + testItemName);
                                    hdd.CancelSMARTWearLevel();
                                }
                                else
                                {
                                    if (b_SendNotRunCancel)
                                    {
                                        hdd.CancelNotRunTest(SMART_WEAR_LEVEL);
                                    }
                                }
                                break;
                            }
                        }
                        break;
                }
            }
            catch (Exception)
            {
                LogDebug.Log.i("[HDDStorageManager]CancelTest(): cancel failed: "
                    + "Disk: " + deviceName
                    + ", test item: " + testItemName);
            }
        }

        /// <summary>
        /// Cancels all tests in three stages. First, devices whose m_TestItemList is already empty
        /// get five Cancelled progress events: SMART status, threshold, DST, bad sector and
        /// read/write. Second, if no device has any items left, TestAllDone is raised and the
        /// method returns. Third, it cancels every selected DST, bad sector, read/write, SMART
        /// status or threshold item on a copy of each list. Linear seek, random seek and both wear
        /// level items are not handled here.
        /// </summary>
        public override void CancelAllTest()
        {
            base.CancelAllTest();
            m_IsCancelAll = true;
            //for those test item never run before cancel all
            foreach (ADCommonType.SelectDevice sd in m_CurrentDeviceList)
            {
                // An empty item list at this point means the device had no items queued, so
                // cancelled results are reported for it directly.
                if (sd.m_TestItemList.Count == 0)
                {
                    LogDebug.Log.i("HDDStorageManager CancelAllTest, cancel all before run HDD test, device Name = " + sd.m_DeviceTypeForMulitDevice);
                    foreach (HDDStorage hdd in m_DeviceList)
                    {
                        if (hdd.m_DeviceTypeForMulitDevice == sd.m_DeviceTypeForMulitDevice)
                        {
                            // These events are raised directly with HDDTYPE at 100 percent,
                            // bypassing TestProgressUpdate, so the exception-message rewrite there
                            // does not apply to them.
                            m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(HDDTYPE, hdd.m_DeviceTypeForMulitDevice, hdd.m_Name, SMART_STATUS, 100, string.Empty, ADUtils.CANCELLED_BY_USER, DiagnosticEvent.TestProgressEventArgs.TestStatus.Cancelled, true));
                            m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(HDDTYPE, hdd.m_DeviceTypeForMulitDevice, hdd.m_Name, SMART_THREASHOLD, 100, string.Empty, ADUtils.CANCELLED_BY_USER, DiagnosticEvent.TestProgressEventArgs.TestStatus.Cancelled, true));
                            m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(HDDTYPE, hdd.m_DeviceTypeForMulitDevice, hdd.m_Name, DST_PROGRAM, 100, string.Empty, ADUtils.CANCELLED_BY_USER, DiagnosticEvent.TestProgressEventArgs.TestStatus.Cancelled, true));
                            m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(HDDTYPE, hdd.m_DeviceTypeForMulitDevice, hdd.m_Name, BAD_SECTOR_CHECK, 100, string.Empty, ADUtils.CANCELLED_BY_USER, DiagnosticEvent.TestProgressEventArgs.TestStatus.Cancelled, true));
                            m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(HDDTYPE, hdd.m_DeviceTypeForMulitDevice, hdd.m_Name, RWSPEEDTEST, 100, string.Empty, ADUtils.CANCELLED_BY_USER, DiagnosticEvent.TestProgressEventArgs.TestStatus.Cancelled, true));
                            sd.m_TestItemList.Clear();
                        }
                    }
                }
            }

            //if all device list is not testing,return
            {
                bool b_non_Testing = true;
                foreach (ADCommonType.SelectDevice sd in m_CurrentDeviceList)
                {
                    // All-done requires every current device to have an empty item list. With no
                    // current devices at all, the flag stays true and TestAllDone is raised too.
                    b_non_Testing = b_non_Testing && (sd.m_TestItemList.Count == 0);
                }

                if (b_non_Testing)
                {
                    m_TestAllDoneEvent(this, new DiagnosticEvent.TestAllDoneEventArgs(m_Type));
                    return;
                }
            }

            //for dead look issue, cancel running test
            foreach (ADCommonType.SelectDevice sd in m_CurrentDeviceList)
            {
                // The loop walks a copy of the list, so it is not affected if a cancel call
                // changes sd.m_TestItemList; enumerating a List that changed during enumeration
                // throws.
                List<ADCommonType.DeviceTestItem> list_temp_cancel = new List<ADCommonType.DeviceTestItem>();

                //for the dead look issue when cancel item, use this method
                foreach (ADCommonType.DeviceTestItem dti in sd.m_TestItemList)
                {
                    list_temp_cancel.Add(dti);
                }

                foreach (ADCommonType.DeviceTestItem dti in list_temp_cancel)
                {
                    LogDebug.Log.i("HDDStorageManager cancel all which HDD has start running, Device Name = " + sd.m_DeviceTypeForMulitDevice
                        + ", Test item Name: " + dti.m_OptionName);

                    // Unlike CancelTest, this path calls CancelNotRunTest without checking
                    // b_SendNotRunCancel.
                    if (dti.m_SelectStatus)
                    {
                        switch (dti.m_OptionName)
                        {
                            case DST_PROGRAM:
                                foreach (HDDStorage hdd in m_DeviceList)
                                {
                                    if (hdd.m_DeviceTypeForMulitDevice == sd.m_DeviceTypeForMulitDevice)
                                    {
                                        if (hdd.IsDSTProcessRunning())
                                        {
                                            LogDebug.Log.i("HDDStorageManager cancel all , cancel running DST, device Name = " + hdd.m_DeviceTypeForMulitDevice
                                                + ", Test item Name: " + dti.m_OptionName);
                                            hdd.CancelDST();
                                        }
                                        else
                                        {
                                            LogDebug.Log.i("HDDStorageManager cancel all , cancel running DST, device Name = " + hdd.m_DeviceTypeForMulitDevice
                                                + ", Test item Name: " + dti.m_OptionName);
                                            hdd.CancelNotRunTest(DST_PROGRAM);
                                        }
                                        break;
                                    }
                                }
                                break;
                            case BAD_SECTOR_CHECK:
                                foreach (HDDStorage hdd in m_DeviceList)
                                {
                                    if (hdd.m_DeviceTypeForMulitDevice == sd.m_DeviceTypeForMulitDevice)
                                    {
                                        if (hdd.m_BadSectorScanner != null)
                                        {
                                            try
                                            {
                                                if (hdd.m_BadSectorScanner.m_b_flag_running)
                                                {
                                                    LogDebug.Log.i(hdd.m_DeviceTypeForMulitDevice + ": Now we will call Cancel scanning function. Test item Name: " + dti.m_OptionName);
                                                    hdd.m_BadSectorScanner.CancelScan();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                LogDebug.Log.e("[HDDStorageManager] Cancel all test function failed to cancel the bad sector checking for " + hdd.m_DeviceTypeForMulitDevice + ", Test item Name: " + dti.m_OptionName, ex);
                                            }
                                        }
                                        else
                                        {
                                            if (!hdd.m_HasRunBadSectorScan)
                                            {
                                                hdd.CancelNotRunTest(BAD_SECTOR_CHECK);
                                            }
                                        }
                                    }
                                }
                                break;
                            case RWSPEEDTEST:
                                foreach (HDDStorage hdd in m_DeviceList)
                                {
                                    if (hdd.m_DeviceTypeForMulitDevice == sd.m_DeviceTypeForMulitDevice)
                                    {
                                        if (hdd.m_RWTestForm != null)
                                        {
                                            LogDebug.Log.i("HDDStorageManager cancel all , cancel running RWSpeedTest, device Name = " + hdd.m_DeviceTypeForMulitDevice
                                                + ", Test item Name: " + dti.m_OptionName);
                                            hdd.m_RWTestForm.CancelTest();
                                        }
                                        else
                                        {
                                            hdd.CancelNotRunTest(RWSPEEDTEST);
                                        }
                                        break;


                                    }
                                }
                                break;
                            case SMART_STATUS:
                                foreach (HDDStorage hdd in m_DeviceList)
                                {
                                    if (hdd.m_DeviceTypeForMulitDevice == sd.m_DeviceTypeForMulitDevice)
                                    {
                                        if (hdd.m_IsSMARTStatusStart)
                                        {
                                            LogDebug.Log.i("HDDStorageManager cancel all , cancel running SMART_STATUS, device Name = " + hdd.m_DeviceTypeForMulitDevice
                                                + ", Test item Name: " + dti.m_OptionName);
                                            hdd.CancelSMARTStatus();
                                        }
                                        else
                                        {
                                            hdd.CancelNotRunTest(SMART_STATUS);
                                        }
                                        break;
                                    }
                                }
                                break;
                            case SMART_THREASHOLD:
                                foreach (HDDStorage hdd in m_DeviceList)
                                {
                                    if (hdd.m_DeviceTypeForMulitDevice == sd.m_DeviceTypeForMulitDevice)
                                    {
                                        if (hdd.m_IsThreasholdStart)
                                        {
                                            LogDebug.Log.i("HDDStorageManager cancel all , cancel running SMART_STATUS, device Name = " + hdd.m_DeviceTypeForMulitDevice
                                                + ", Test item Name: " + dti.m_OptionName);
                                            hdd.CancelThreashold();
                                        }
                                        else
                                        {
                                            hdd.CancelNotRunTest(SMART_THREASHOLD);
                                        }
                                        break;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts one test item on the drive named by deviceItem. For the item's name, it finds the
        /// drive with the same m_DeviceTypeForMulitDevice in m_DeviceList. If the drive is missing
        /// or marked unplugged, it reports No Device. Otherwise it copies the item's
        /// CustomizeSettingList values, read by fixed positions, into the drive's fields and calls
        /// the drive's start method. Any exception is stored in m_eRunException and reported as an
        /// Error progress event.
        /// </summary>
        public override void RunDeviceTestItem(
            ADCommonType.TestType testType,
            ADCommonType.DeviceTestItem testItem,
            ADCommonType.SelectDevice deviceItem)
        {
            bool bRunTest = false;
            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): call base function.");
            // Saved before base.RunDeviceTestItem, so that threshold lookups made later on other
            // threads see this test type.
            m_currentTestType = testType;
            base.RunDeviceTestItem(testType, testItem, deviceItem);

            //just for the using of thread item
            m_UseThread = true;
            try
            {
                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): the base function has finished.");
                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): check the test item and device item for matching, test type = "
                    + testType.ToString()
                    + ", Test item = " + testItem.m_OptionName
                    + ", device name = " + deviceItem.m_DeviceTypeForMulitDevice);
                // Clearing the stored failure here stops an earlier launch error from rewriting
                // the progress logs of this run.
                m_bRunExceptionCancel = false;
                m_eRunException = null;
                bRunTest = false;

                // Any item name outside the switch, including DATA_INTEGRITY, leaves bRunTest
                // false and is reported as No Device below.
                switch (testItem.m_OptionName)
                {
                    case SMART_STATUS:

                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): check if " + hdd.m_DeviceTypeForMulitDevice + " == " + deviceItem.m_DeviceTypeForMulitDevice + "for test item: " + testItem.m_OptionName);
                            if (hdd.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                if (hdd.IsDriveUnplug())
                                {
                                    LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): for " + testItem.m_OptionName + ", device does not exist, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                    bRunTest = false;
                                    break;
                                }
                                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): queued SMART_Status start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                bRunTest = true;
                                // SMART status and SMART threshold start without reading any
                                // customize settings.
                                hdd.SMART_Status();
                                break;
                            }
                        }

                        break;
                    case SMART_THREASHOLD:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): check if " + hdd.m_DeviceTypeForMulitDevice + " == " + deviceItem.m_DeviceTypeForMulitDevice + "for test item: " + testItem.m_OptionName);
                            if (hdd.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                if (hdd.IsDriveUnplug())
                                {
                                    LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): for " + testItem.m_OptionName + ", device does not exist, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                    bRunTest = false;
                                    break;
                                }
                                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): queued SMART_Threashold start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                bRunTest = true;
                                hdd.SMART_Threashold();
                                break;
                            }
                        }
                        break;
                    case DST_PROGRAM:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): check if " + hdd.m_DeviceTypeForMulitDevice + " == " + deviceItem.m_DeviceTypeForMulitDevice + "for test item: " + testItem.m_OptionName);
                            if (hdd.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                if (hdd.IsDriveUnplug())
                                {
                                    LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): for " + testItem.m_OptionName + ", device does not exist, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                    bRunTest = false;
                                    break;
                                }
                                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): queued DST start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                bRunTest = true;
                                //for DST

                                if (testItem.CustomizeSettingList == null || testItem.CustomizeSettingList.Count == 0)
                                {
                                    //default, use short test
                                    hdd.m_DSTType = m_DSTSettingStringList[0];
                                }
                                else
                                {
                                    // DST settings are read by position: 0 is the self-test type
                                    // index, 1 the timeout factor, 2 the timeout prompt flag, 3
                                    // the retry limit and 4 the retry wait index. A type index of
                                    // 1 selects "Long". An index beyond the list throws, and the
                                    // outer catch reports it as a launch error.
                                    hdd.m_DSTType = m_DSTSettingStringList[testItem.CustomizeSettingList[0].GetParameterValue()];
                                }

                                // Each group falls back to its defaults only when the list is too
                                // short for it. For example, a list of three values sets the type,
                                // factor and prompt, but leaves the retry settings at their
                                // defaults.
                                if (testItem.CustomizeSettingList == null || testItem.CustomizeSettingList.Count < 3)
                                {
                                    //default timeout factor, with prompt
                                    hdd.m_SMARTSelfTestTimeoutFactor = HDDStorage.m_DefaultSMARTSelfTestTimeoutFactor;
                                    hdd.m_DSTTimeoutPromo = true;
                                }
                                else
                                {
                                    // The int is cast to uint without overflow checking, so a
                                    // negative value becomes a very large factor. For the prompt,
                                    // any nonzero value means true.
                                    hdd.m_SMARTSelfTestTimeoutFactor = (uint)testItem.CustomizeSettingList[1].GetParameterValue();
                                    int iVal = testItem.CustomizeSettingList[2].GetParameterValue();
                                    if (iVal == 0)
                                    {
                                        hdd.m_DSTTimeoutPromo = false;
                                    }
                                    else
                                    {
                                        hdd.m_DSTTimeoutPromo = true;
                                    }
                                }

                                if (testItem.CustomizeSettingList == null || testItem.CustomizeSettingList.Count < 5)
                                {
                                    //default, enable retry
                                    hdd.m_iRetryLimit_SMARTSelfTest = HDDStorage.m_DefaultSMARTSelfTestRetryLimit;
                                    hdd.m_iRetryWaitTime_SMARTSelfTest = HDDStorage.m_DefaultSMARTSelfTestRetryWaitTime;
                                }
                                else
                                {
                                    hdd.m_iRetryLimit_SMARTSelfTest = testItem.CustomizeSettingList[3].GetParameterValue();

                                    // Index into m_DSTRetryWaitingTime, so parameter 6 gives "40",
                                    // converted to 40. The conversion fails only for a non-numeric
                                    // entry, in which case the default wait is used. An index
                                    // outside the list throws before the try and reaches the outer
                                    // catch.
                                    string str_retry_wait_time = m_DSTRetryWaitingTime[testItem.CustomizeSettingList[4].GetParameterValue()];
                                    try
                                    {
                                        hdd.m_iRetryWaitTime_SMARTSelfTest = Convert.ToInt32(str_retry_wait_time);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): Exception => " + ex.ToString());
                                        LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): cannot convert the parameter value of SMART Self-Test Retry waiting time => " + str_retry_wait_time);
                                        hdd.m_iRetryWaitTime_SMARTSelfTest = HDDStorage.m_DefaultSMARTSelfTestRetryWaitTime;
                                    }
                                }

                                LogDebug.Log.i("[HDDStorageManager]RunDeviceTestItem(): "
                                    + hdd.m_DeviceTypeForMulitDevice + " - " + testItem.m_OptionName
                                    + ": Parameters -> "
                                    + "SMART Self-Test Type: " + hdd.m_DSTType
                                    + ", " + HDDStorage.str_title_CustomizeSet10 + ": " + hdd.m_SMARTSelfTestTimeoutFactor
                                    + ", " + HDDStorage.str_title_CustomizeSet11 + ": " + hdd.m_DSTTimeoutPromo
                                    + ", " + HDDStorage.str_title_CustomizeSet12 + ": " + hdd.m_iRetryLimit_SMARTSelfTest
                                    + ", " + HDDStorage.str_title_CustomizeSet13 + ": " + hdd.m_iRetryWaitTime_SMARTSelfTest);

                                hdd.DST();
                                break;
                            }
                        }
                        break;
                    case BAD_SECTOR_CHECK:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): check if " + hdd.m_DeviceTypeForMulitDevice + " == " + deviceItem.m_DeviceTypeForMulitDevice + "for test item: " + testItem.m_OptionName);
                            if (hdd.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                if (hdd.IsDriveUnplug())
                                {
                                    LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): for " + testItem.m_OptionName + ", device does not exist, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                    bRunTest = false;
                                    break;
                                }
                                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): queued " + testItem.m_OptionName + " start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                bRunTest = true;
                                long Thresh = 0;
                                // Clearing m_HasRunBadSectorScan lets CancelTest send a not-run
                                // cancel for this item again while the drive has no scanner
                                // object.
                                hdd.m_HasRunBadSectorScan = false;
                                GetThresholdParam64(testType, testItem, ref Thresh);
                                try
                                {
                                    hdd.m_BadSectorThresh = Thresh;
                                }
                                catch (Exception ex)
                                {
                                    hdd.m_BadSectorThresh = HDDStorage.m_DefaultErrorThresh;
                                    LogDebug.Log.i("[HDDStorage] RunDeviceTestItem(): Exception => " + ex.ToString());
                                    LogDebug.Log.i("[HDDStorage] RunDeviceTestItem(): Cannot convert the string into unsigned int for"
                                        + "Bad Sector Check parameter: " + HDDStorage.str_title_CustomizeSet04 + ", so use default value");
                                }

                                //get the scan range value
                                hdd.m_BadSector_ScanRangeUnit = ENUM_HDD_POSITION_UNIT.GB;
                                // Bad sector settings: position 0 is the error threshold, and
                                // positions 1 and 2 are the start and end of the scan range, in
                                // GB. If the list is too short for either position,
                                // GetScanRangeParam64 returns start 0 and end -1.
                                this.GetScanRangeParam64(testType, testItem, 1, 2, ref hdd.m_BadSector_StartRange, ref hdd.m_BadSector_EndRange);

                                LogDebug.Log.i("[HDDStorageManager]RunDeviceTestItem(): "
                                    + hdd.m_DeviceTypeForMulitDevice + " - " + testItem.m_OptionName
                                    + ": Parameters -> "
                                    + HDDStorage.str_title_CustomizeSet04 + ": " + hdd.m_BadSectorThresh);
                                //Need initialize "ad_identifyData m_ATADirveInfo" before invoke ATADriveIdentityRetriever.Retrieve()function
                                string sMsg = "HDD " + hdd.m_Caption + " can't be accessed due to it is locked.";
                                // The drive is first queried with ATA IDENTIFY through
                                // ATADriveIdentityRetriever. If that fails, it is queried through
                                // DoIdentifyDeviceSat, and success there appends a second line to
                                // the message. If both queries fail, bRet stays false and the scan
                                // starts anyway.
                                ATADriveIdentityRetriever atadi = new ATADriveIdentityRetriever();
                                IdentifyDeviceResult _IdentifyDeviceResult = new IdentifyDeviceResult();
                                bool bRet = atadi.GetATAIdentifyInfo(hdd.m_DeviceID, ref _IdentifyDeviceResult);
                                if (!bRet)
                                {
                                    DiagnosticPlugin.ATACommand atccmd = new ATACommand();
                                    _IdentifyDeviceResult = new IdentifyDeviceResult();
                                    bRet = atccmd.DoIdentifyDeviceSat(hdd.m_DeviceID, ref _IdentifyDeviceResult);
                                    if (bRet)
                                    {
                                        sMsg = sMsg + "\n(It might be locked by Alririo Quick Access SwitchLock)";
                                    }
                                }
                                // For SSDSCSI drives the locked bit is always set to false, so the
                                // lock check never blocks them.
                                if (hdd.m_drivedetail.driveType == HDDDriveType.SSDSCSI)
                                {
                                    //Intel is caching some disk really quick: SecurityLocked is always true
                                    _IdentifyDeviceResult.SecurityLocked = false;
                                }

                                LogDebug.Log.i("[HDDStorageManager]RunDeviceTestItem(): SecurityLocked=" + _IdentifyDeviceResult.SecurityLocked.ToString());
                                // Only an identify that succeeded and reports SecurityLocked stops
                                // the test. In that case an Error event carries the message, and
                                // no scan is started.
                                if (bRet && _IdentifyDeviceResult.SecurityLocked)
                                {
                                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, deviceItem.m_DeviceTypeForMulitDevice, testItem.m_OptionName, 100, testItem.m_OptionName, sMsg, DiagnosticEvent.TestProgressEventArgs.TestStatus.Error));
                                }
                                else
                                {
                                    hdd.HDDScanCheck(BAD_SECTOR_CHECK);
                                }
                                break;
                            }
                        }
                        break;
                    case LINEAR_SEEK:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): check if " + hdd.m_DeviceTypeForMulitDevice + " == " + deviceItem.m_DeviceTypeForMulitDevice + "for test item: " + testItem.m_OptionName);
                            if (hdd.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                if (hdd.IsDriveUnplug())
                                {
                                    LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): for " + testItem.m_OptionName + ", device does not exist, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                    bRunTest = false;
                                    break;
                                }
                                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): queued " + testItem.m_OptionName + " start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                bRunTest = true;
                                long Thresh = 0;
                                hdd.m_HasRunLinearSeek = false;
                                GetThresholdParam64(testType, testItem, ref Thresh);
                                try
                                {
                                    hdd.m_LinearSeekThresh = Thresh;
                                }
                                catch (Exception ex)
                                {
                                    hdd.m_LinearSeekThresh = HDDStorage.m_DefaultErrorThresh;
                                    LogDebug.Log.i("[HDDStorage] RunDeviceTestItem(): Exception => " + ex.ToString());
                                    LogDebug.Log.i("[HDDStorage] RunDeviceTestItem(): Cannot convert the string into unsigned int for"
                                        + "Linear Seek Test parameter: " + HDDStorage.str_title_CustomizeSet04 + ", so use default value");
                                }

                                // Linear seek settings: position 0 is the threshold, 1 the seek
                                // count, 2 the timeout prompt flag and 3 the timeout value.
                                // Without position 1, the default seek count is used.
                                if (testItem.CustomizeSettingList == null || testItem.CustomizeSettingList.Count < 2)
                                {
                                    hdd.m_LinearSeekTimes = HDDStorage.m_DefaultLinearSeekTimes;
                                }
                                else
                                {
                                    hdd.m_LinearSeekTimes = testItem.CustomizeSettingList[1].GetParameterValue64();
                                }

                                //get the scan range value
                                hdd.m_LinearSeek_ScanRangeUnit = ENUM_HDD_POSITION_UNIT.GB;

                                //get the timeout values
                                this.GetTimeoutParam64(testType, testItem, 2, 3, ref hdd.m_LinearSeekTimeoutPrompt, ref hdd.m_LinearSeekTimeout);
                                // GetTimeoutParam64 returns -1 when positions 2 or 3 are missing,
                                // and a user value may be 0. Either way, any value that is not
                                // positive is replaced by the default seek timeout.
                                if (hdd.m_LinearSeekTimeout <= 0)
                                {
                                    hdd.m_LinearSeekTimeout = HDDStorage.m_DefaultSeekTimeout;
                                }

                                LogDebug.Log.i("[HDDStorageManager]RunDeviceTestItem(): "
                                    + hdd.m_DeviceTypeForMulitDevice + " - " + testItem.m_OptionName
                                    + ": Parameters -> "
                                    + HDDStorage.str_title_CustomizeSet04 + ": " + hdd.m_LinearSeekThresh
                                    + ", " + HDDStorage.str_title_CustomizeSet06 + ": " + hdd.m_LinearSeekTimes);
                                //Need initialize "ad_identifyData m_ATADirveInfo" before invoke ATADriveIdentityRetriever.Retrieve()function
                                string sMsg = "HDD " + hdd.m_Caption + " can't be accessed due to it is locked.";
                                ATADriveIdentityRetriever atadi = new ATADriveIdentityRetriever();
                                IdentifyDeviceResult _IdentifyDeviceResult = new IdentifyDeviceResult();
                                bool bRet = atadi.GetATAIdentifyInfo(hdd.m_DeviceID, ref _IdentifyDeviceResult);
                                if (!bRet)
                                {
                                    DiagnosticPlugin.ATACommand atccmd = new ATACommand();
                                    _IdentifyDeviceResult = new IdentifyDeviceResult();
                                    bRet = atccmd.DoIdentifyDeviceSat(hdd.m_DeviceID, ref _IdentifyDeviceResult);
                                    if (bRet)
                                    {
                                        sMsg = sMsg + "\n(It might be locked by Alririo Quick Access SwitchLock)";
                                    }
                                }
                                if (hdd.m_drivedetail.driveType == HDDDriveType.SSDSCSI)
                                {
                                    //Intel is caching some disk really quick: SecurityLocked is always true
                                    _IdentifyDeviceResult.SecurityLocked = false;
                                }

                                LogDebug.Log.i("[HDDStorageManager]RunDeviceTestItem(): SecurityLocked=" + _IdentifyDeviceResult.SecurityLocked.ToString());
                                if (bRet && _IdentifyDeviceResult.SecurityLocked)
                                {
                                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, deviceItem.m_DeviceTypeForMulitDevice, testItem.m_OptionName, 100, testItem.m_OptionName, sMsg, DiagnosticEvent.TestProgressEventArgs.TestStatus.Error));
                                }
                                else
                                {
                                    hdd.HDDScanCheck(LINEAR_SEEK);
                                }
                                break;
                            }
                        }
                        break;
                    case RANDOM_SEEK:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): check if " + hdd.m_DeviceTypeForMulitDevice + " == " + deviceItem.m_DeviceTypeForMulitDevice + "for test item: " + testItem.m_OptionName);
                            if (hdd.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                //For USB SD Card
                                if (hdd.m_Caption.ToUpper().Contains("CARD"))
                                {
                                    // Captions containing "CARD" in any case get a WMI presence
                                    // check by exact Model before the test starts. The dialog
                                    // below runs on the calling thread and blocks it until it is
                                    // answered.
                                    bool bSDdetect = DetectSDCard(hdd.m_Caption);
                                    // The dialog repeats until the card is found or the user
                                    // presses Cancel. Cancel reports NoDevice and returns
                                    // without the "No Device" handling below.
                                    while (!bSDdetect)
                                    {
                                        LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): NO device : " + hdd.m_Caption + " detected for test item: " + testItem.m_OptionName);

                                        string strMessage = "Please plug in your SD\n\n  card and retry it.";

                                        // A new Form is required for top most form
                                        var newForm = new Form()
                                        {
                                            TopMost = true,
                                        };
                                        // Passing a TopMost Form as the owner keeps the message
                                        // box above other windows.
                                        DialogResult result = MessageBox.Show(newForm, strMessage, "Warning",
                                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation);
                                        if (result == DialogResult.Retry)
                                        {
                                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): Retry : " + hdd.m_Caption + " detected for test item: " + testItem.m_OptionName);
                                            bSDdetect = DetectSDCard(hdd.m_Caption);
                                        }
                                        else if (result == DialogResult.Cancel)
                                        {
                                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): Cancel : " + hdd.m_Caption + " detected for test item: " + testItem.m_OptionName);
                                            if (m_TestProgressEvent != null)
                                            {
                                                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, deviceItem.m_DeviceTypeForMulitDevice, testItem.m_OptionName, 100, testItem.m_OptionName, "No Device", DiagnosticEvent.TestProgressEventArgs.TestStatus.NoDevice));
                                            }
                                            return;
                                        }
                                    }
                                }
                                //End for USB SD Card

                                if (hdd.IsDriveUnplug())
                                {
                                    LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): for " + testItem.m_OptionName + ", device does not exist, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                    bRunTest = false;
                                    break;
                                }
                                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): queued " + testItem.m_OptionName + " start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                bRunTest = true;
                                long Thresh = 0;
                                hdd.m_HasRunRandomSeek = false;
                                GetThresholdParam64(testType, testItem, ref Thresh);
                                try
                                {
                                    hdd.m_RandomSeekThresh = Thresh;
                                }
                                catch (Exception ex)
                                {
                                    hdd.m_RandomSeekThresh = HDDStorage.m_DefaultErrorThresh;
                                    LogDebug.Log.i("[HDDStorage] RunDeviceTestItem(): Exception => " + ex.ToString());
                                    LogDebug.Log.i("[HDDStorage] RunDeviceTestItem(): Cannot convert the string into unsigned int for"
                                        + "Random Seek Test parameter: " + HDDStorage.str_title_CustomizeSet04 + ", so use default value");
                                }

                                long num_ban = 0;
                                // The SSD-like types (NVMe, RAID0 array, RAID0 SSD component and
                                // eMMC) default to the SSD random seek count, and all other types
                                // use the standard count.
                                if (hdd.m_drivedetail.driveType == HDDDriveType.NVME_SSD || hdd.m_drivedetail.driveType == HDDDriveType.RAID0Array || hdd.m_drivedetail.driveType == HDDDriveType.RAID0Component_SSD || hdd.m_drivedetail.driveType == HDDDriveType.EMMC)
                                {
                                    num_ban = HDDStorage.m_DefaultSSDRandomSeekTimes;
                                }
                                else
                                {
                                    num_ban = HDDStorage.m_DefaultRandomSeekTimes;
                                }

                                // The type-based default applies only when position 1 is missing.
                                // Otherwise the seek count comes from the settings, read as a
                                // long.
                                if (testItem.CustomizeSettingList == null || testItem.CustomizeSettingList.Count < 2)
                                {
                                    hdd.m_RandomSeekTimes = num_ban;
                                }
                                else
                                {
                                    hdd.m_RandomSeekTimes = testItem.CustomizeSettingList[1].GetParameterValue64();
                                }

                                //get the scan range value
                                hdd.m_RandomSeek_ScanRangeUnit = ENUM_HDD_POSITION_UNIT.GB;

                                //get the timeout values
                                this.GetTimeoutParam64(testType, testItem, 2, 3, ref hdd.m_RandomSeekTimeoutPrompt, ref hdd.m_RandomSeekTimeout);
                                if (hdd.m_RandomSeekTimeout <= 0)
                                {
                                    hdd.m_RandomSeekTimeout = HDDStorage.m_DefaultSeekTimeout;
                                }

                                LogDebug.Log.i("[HDDStorageManager]RunDeviceTestItem(): "
                                    + hdd.m_DeviceTypeForMulitDevice + " - " + testItem.m_OptionName
                                    + ": Parameters -> "
                                    + HDDStorage.str_title_CustomizeSet04 + ": " + hdd.m_RandomSeekThresh
                                    + ", " + HDDStorage.str_title_CustomizeSet06 + ": " + hdd.m_RandomSeekTimes);
                                //Need initialize "ad_identifyData m_ATADirveInfo" before invoke ATADriveIdentityRetriever.Retrieve()function
                                string sMsg = "HDD " + hdd.m_Caption + " can't be accessed due to it is locked.";
                                ATADriveIdentityRetriever atadi = new ATADriveIdentityRetriever();
                                IdentifyDeviceResult _IdentifyDeviceResult = new IdentifyDeviceResult();
                                bool bRet = atadi.GetATAIdentifyInfo(hdd.m_DeviceID, ref _IdentifyDeviceResult);
                                if (!bRet)
                                {
                                    DiagnosticPlugin.ATACommand atccmd = new ATACommand();
                                    _IdentifyDeviceResult = new IdentifyDeviceResult();
                                    bRet = atccmd.DoIdentifyDeviceSat(hdd.m_DeviceID, ref _IdentifyDeviceResult);
                                    if (bRet)
                                    {
                                        sMsg = sMsg + "\n(It might be locked by Alririo Quick Access SwitchLock)";
                                    }
                                }
                                if (hdd.m_drivedetail.driveType == HDDDriveType.SSDSCSI)
                                {
                                    //Intel is caching some disk really quick: SecurityLocked is always true
                                    _IdentifyDeviceResult.SecurityLocked = false;
                                }

                                LogDebug.Log.i("[HDDStorageManager]RunDeviceTestItem(): SecurityLocked=" + _IdentifyDeviceResult.SecurityLocked.ToString());
                                if (bRet && _IdentifyDeviceResult.SecurityLocked)
                                {
                                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, deviceItem.m_DeviceTypeForMulitDevice, testItem.m_OptionName, 100, testItem.m_OptionName, sMsg, DiagnosticEvent.TestProgressEventArgs.TestStatus.Error));
                                }
                                else
                                {
                                    hdd.HDDScanCheck(RANDOM_SEEK);
                                }

                                break;
                            }
                        }
                        break;
                    case RWSPEEDTEST:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): check if " + hdd.m_DeviceTypeForMulitDevice + " == " + deviceItem.m_DeviceTypeForMulitDevice + "for test item: " + testItem.m_OptionName);
                            if (hdd.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                //For USB SD Card
                                if (hdd.m_Caption.ToUpper().Contains("CARD"))
                                {
                                    // Unlike random seek, a Retry here calls the whole method
                                    // again, including base.RunDeviceTestItem, and then returns.
                                    // Each retry nests one more call on the stack. Cancel reports
                                    // No Device.
                                    bool bSDdetect = DetectSDCard(hdd.m_Caption);
                                    if (!bSDdetect)
                                    {
                                        LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): NO device : " + hdd.m_Caption + " detected for test item: " + testItem.m_OptionName);

                                        string strMessage = "Please plug in your SD card and retry it.";

                                        // A new Form is required for top most form
                                        var newForm = new Form()
                                        {
                                            TopMost = true,
                                        };
                                        DialogResult result = MessageBox.Show(newForm, strMessage, "Warning",
                                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation);
                                        if (result == DialogResult.Retry)
                                        {
                                            RunDeviceTestItem(testType, testItem, deviceItem);
                                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): Retry : " + hdd.m_Caption + " detected for test item: " + testItem.m_OptionName);
                                            return;
                                        }
                                        else if (result == DialogResult.Cancel)
                                        {
                                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): Cancel : " + hdd.m_Caption + " detected for test item: " + testItem.m_OptionName);
                                            if (m_TestProgressEvent != null)
                                            {
                                                m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, deviceItem.m_DeviceTypeForMulitDevice, testItem.m_OptionName, 100, testItem.m_OptionName, "No Device", DiagnosticEvent.TestProgressEventArgs.TestStatus.NoDevice));
                                            }
                                            return;
                                        }
                                    }
                                }
                                //End for USB SD Card

                                if (hdd.IsDriveUnplug())
                                {
                                    LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): for " + testItem.m_OptionName + ", device does not exist, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                    bRunTest = false;
                                    break;
                                }

                                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): queued " + testItem.m_OptionName + " start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                bRunTest = true;
                                //for rw speed
                                if (testItem.CustomizeSettingList == null || testItem.CustomizeSettingList.Count == 0)
                                {
                                    //default, use 300MB
                                    hdd.m_RWFileSize = m_RWSettingStringList[0];
                                }
                                else
                                {
                                    // Position 0 indexes m_RWSettingStringList, so 2 selects
                                    // "400MB". Without settings, the first entry "300MB" is used.
                                    hdd.m_RWFileSize = m_RWSettingStringList[testItem.CustomizeSettingList[0].GetParameterValue()];
                                }
                                LogDebug.Log.i("[HDDStorageManager]RunDeviceTestItem(): "
                                    + hdd.m_DeviceTypeForMulitDevice + " - " + testItem.m_OptionName
                                    + ": Parameters -> " + "file size: " + hdd.m_RWFileSize);
                                hdd.HDDRWSpeedTest();
                                break;
                            }
                        }
                        break;
                    case WEAR_LEVEL:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): check if " + hdd.m_DeviceTypeForMulitDevice + " == " + deviceItem.m_DeviceTypeForMulitDevice + "for test item: " + testItem.m_OptionName);
                            if (hdd.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                if (hdd.IsDriveUnplug())
                                {
                                    LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): for " + testItem.m_OptionName + ", device does not exist, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                    bRunTest = false;
                                    break;
                                }
                                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): queued " + testItem.m_OptionName + "start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                bRunTest = true;
                                // The wear level thresholds use the int GetThresholdParam.
                                // Convert.ToUInt32 throws OverflowException for a negative value,
                                // and the catch then uses the matching default threshold.
                                int Thresh = 0;
                                GetThresholdParam(testType, testItem, ref Thresh);
                                try
                                {
                                    hdd.m_WearLevelThresh = Convert.ToUInt32(Thresh);
                                }
                                catch (Exception ex)
                                {
                                    hdd.m_WearLevelThresh = HDDStorage.m_DefaultWearLevelThresh;
                                    LogDebug.Log.i("[HDDStorage] RunDeviceTestItem(): Exception => " + ex.ToString());
                                    LogDebug.Log.i("[HDDStorage] RunDeviceTestItem(): Cannot convert the string into unsigned int for"
                                        + "Wear Level Test parameter: " + HDDStorage.str_title_CustomizeSet08 + ", so use default value");
                                }

                                LogDebug.Log.i("[HDDStorageManager]RunDeviceTestItem(): "
                                    + hdd.m_DeviceTypeForMulitDevice + " - " + testItem.m_OptionName
                                    + ": Parameters -> "
                                    + HDDStorage.str_title_CustomizeSet08 + ": " + hdd.m_WearLevelThresh);
                                hdd.WearLevel();
                                break;
                            }
                        }
                        break;
                    case SMART_WEAR_LEVEL:
                        foreach (HDDStorage hdd in m_DeviceList)
                        {
                            LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): check if " + hdd.m_DeviceTypeForMulitDevice + " == " + deviceItem.m_DeviceTypeForMulitDevice + "for test item: " + testItem.m_OptionName);
                            if (hdd.m_DeviceTypeForMulitDevice == deviceItem.m_DeviceTypeForMulitDevice)
                            {
                                if (hdd.IsDriveUnplug())
                                {
                                    LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): for " + testItem.m_OptionName + ", device does not exist, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                    bRunTest = false;
                                    break;
                                }
                                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): queued " + testItem.m_OptionName + " start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                bRunTest = true;
                                //for SMART wear level
                                int Thresh = 0;
                                GetThresholdParam(testType, testItem, ref Thresh);
                                try
                                {
                                    hdd.m_SMARTWearLevelThresh = Convert.ToUInt32(Thresh);
                                }
                                catch (Exception ex)
                                {
                                    hdd.m_SMARTWearLevelThresh = HDDStorage.m_DefaultSMARTWearLevelThresh;
                                    LogDebug.Log.i("[HDDStorage] RunDeviceTestItem(): Exception => " + ex.ToString());
                                    LogDebug.Log.i("[HDDStorage] RunDeviceTestItem(): Cannot convert the string into unsigned int for"
                                        + "SMART Wear Level Test parameter: " + HDDStorage.str_title_CustomizeSet08 + ", so use default value");
                                }

                                LogDebug.Log.i("[HDDStorageManager]RunDeviceTestItem(): "
                                    + hdd.m_DeviceTypeForMulitDevice + " - " + testItem.m_OptionName
                                    + ": Parameters -> "
                                    + HDDStorage.str_title_CustomizeSet08 + ": " + hdd.m_SMARTWearLevelThresh);
                                hdd.SMARTWearLevel();
                                break;
                            }
                        }
                        break;
                }

                // bRunTest stays false when no drive name matched or the matched drive is marked
                // unplugged. In that case the method returns without clearing m_IsCancelAll or the
                // has-run flags.
                if (!bRunTest)
                {
                    LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): NoDevice! Cannot find the target device "
                        + deviceItem.m_DeviceTypeForMulitDevice + " for test item"
                        + testItem.m_OptionName);
                    // Every test type gets the same "No Device" result.
                    if (m_TestProgressEvent != null)
                    {
                        m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(m_Type, deviceItem.m_DeviceTypeForMulitDevice, testItem.m_OptionName, 100, testItem.m_OptionName, "No Device", DiagnosticEvent.TestProgressEventArgs.TestStatus.NoDevice));
                    }
                    return;
                }
                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): finished device name matching. now clean the flags.");
                // Reached only after a start call. It clears m_IsCancelAll and every drive's
                // m_HasRunBadSectorScan, so a later bad sector cancel can again report a not-run
                // item on any drive.
                m_IsCancelAll = false;

                foreach (HDDStorage hdd in m_DeviceList)
                {
                    LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): clean the flag for the HDD: " + hdd.m_DeviceTypeForMulitDevice);
                    hdd.m_HasRunBadSectorScan = false;
                }

                LogDebug.Log.i("[HDDStorageManager] RunDeviceTestItem(): has called the test item function "
                    + testItem.m_OptionName + " for device "
                    + deviceItem.m_DeviceTypeForMulitDevice);

            }
            catch (Exception ex)
            {
                LogDebug.Log.e("HDDStorageManager RunDeviceTestItem: Some error happened!", ex);
                m_bRunExceptionCancel = true;
                m_eRunException = ex;
                // The Error event names the device and item. m_bRunExceptionCancel, set just
                // above, makes TestProgressUpdate append the exception message to later
                // user-cancel events.
                if (m_TestProgressEvent != null)
                {
                    m_TestProgressEvent(this,
                        new DiagnosticEvent.TestProgressEventArgs(HDDTYPE, deviceItem.m_DeviceTypeForMulitDevice,
                        testItem.m_OptionName, 100, string.Empty,
                        deviceItem.m_DeviceTypeForMulitDevice + ": Cannot launch the " + testItem.m_OptionName,
                        DiagnosticEvent.TestProgressEventArgs.TestStatus.Error));
                }
            }
        }

        /// <summary>
        /// Starts a batch. It marks each selected device's items in the base current list, clears
        /// every drive's m_HasRunBadSectorScan, and starts RunTestInSingleThread on a new thread
        /// with deviceList, then returns without waiting.
        /// </summary>
        public override void RunDeviceTestItem(List<ADCommonType.SelectDevice> deviceList, bool isParallel)
        {
            try
            {
                m_bRunExceptionCancel = false;
                m_eRunException = null;

                //set the flag of test item in current list from selection
                foreach (ADCommonType.SelectDevice sd in deviceList)
                {
                    base.SetTestItemInCurrentList(sd);
                }

                m_IsCancelAll = false;
                // The log line reads deviceList[0].m_TestItemList[0], so an empty device list, or
                // an empty first item list, throws here and goes to the catch, which cancels all
                // tests.
                LogDebug.Log.i("HDDStorageManager RunDeviceTestItem: " + deviceList[0].m_TestItemList[0].m_OptionName + " status is " + deviceList[0].m_TestItemList[0].m_SelectStatus.ToString());

                foreach (HDDStorage hdd in m_DeviceList)
                {
                    LogDebug.Log.i("HDDStorageManager RunDeviceTestItem: The HDD name: " + hdd.m_Name);
                    //To fix only the first bad sector check running and skip after run 1 sec during testAll.
                    hdd.m_HasRunBadSectorScan = false;
                }

                LogDebug.Log.i("HDDStorageManager RunDeviceTestItem: Create Thread");

                // Create a new thread for testing and start up
                Thread RunTestInSingleThreadThread = new Thread(new ParameterizedThreadStart(RunTestInSingleThread));
                // The new thread uses the STA apartment, which Windows Forms requires on any
                // thread that creates UI.
                RunTestInSingleThreadThread.SetApartmentState(ApartmentState.STA);
                RunTestInSingleThreadThread.Start(deviceList);
                LogDebug.Log.i("HDDStorageManager RunDeviceTestItem: Run Thread");
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("HDDStorageManager RunDeviceTestItem: Some error happened!", ex);
                m_bRunExceptionCancel = true;
                m_eRunException = ex;
                // On any failure the exception is stored and CancelAllTest runs, which reports
                // unstarted items as cancelled or raises TestAllDone.
                this.CancelAllTest();
            }
        }

        /// <summary>
        /// Resets the has-run, cancel and running flags of the bad sector scanner on every drive
        /// that is neither SSD nor SSDSCSI and has a scanner. SSD drives and drives without a
        /// scanner are only logged. Any exception is stored like a launch failure.
        /// </summary>
        private void ResetBadSectorFlags()
        {
            try
            {
                foreach (HDDStorage hdd in m_DeviceList)
                {
                    LogDebug.Log.i("HDDStorageManager RunDeviceTestItem: The HDD name: " + hdd.m_Name);

                    if ((hdd.m_drivedetail.driveType != HDDDriveType.SSD && hdd.m_drivedetail.driveType != HDDDriveType.SSDSCSI) && hdd.m_BadSectorScanner != null)
                    {
                        hdd.m_BadSectorScanner.m_b_flag_hasrun = false;
                        hdd.m_BadSectorScanner.m_b_flag_cancel = false;
                        hdd.m_BadSectorScanner.m_b_flag_running = false;
                    }
                    else
                    {
                        LogDebug.Log.i("HDDStorageManager RunDeviceTestItem: The HDD " + hdd.m_Name + " has null reference of m_BadSectorScanner");
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("HDDStorageManager RunDeviceTestItem: Some error happened!", ex);
                m_bRunExceptionCancel = true;
                m_eRunException = ex;
            }
        }

        /// <summary>
        /// Runs on the STA thread started by the batch RunDeviceTestItem. It finds the first device
        /// in deviceList that has a selected item in m_CurrentDeviceList, and starts that single
        /// item on every drive with the same name. Settings are chosen by which preset list
        /// deviceList is. Once an item is started, bLaunchTest ends both outer loops.
        /// </summary>
        private void RunTestInSingleThread(object obj)
        {
            List<ADCommonType.SelectDevice> deviceList = (List<ADCommonType.SelectDevice>)obj;
            bool bLaunchTest = false;
            bool bTheStateOfTest = false;
            LogDebug.Log.i("HDDStorageManager RunTestInSingleThread: AA");

            // Devices are matched to current-list entries, and entries to drives, only by
            // m_DeviceTypeForMulitDevice.
            foreach (ADCommonType.SelectDevice device in deviceList)
            {
                foreach (ADCommonType.SelectDevice item in m_CurrentDeviceList)
                {
                    if (device.m_DeviceTypeForMulitDevice == item.m_DeviceTypeForMulitDevice)
                    {
                        foreach (ADCommonType.DeviceTestItem testItem in item.m_TestItemList)
                        {
                            bTheStateOfTest |= testItem.m_SelectStatus;
                            if (testItem.m_SelectStatus)
                            {
                                bLaunchTest = true;

                                //in autotest options, there is no rwspeedtest, but in testall, there is.
                                if (testItem.m_OptionName == RWSPEEDTEST)
                                {
                                    // The read/write test uses position 0 of the item's settings
                                    // as an index into the file-size list, or "300MB" when there
                                    // are no settings.
                                    foreach (HDDStorage hdd in m_DeviceList)
                                    {
                                        if (hdd.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                        {
                                            LogDebug.Log.i("HDDStorageManager RunDeviceTestItem queued RWSpeedTest start, device Name = " + hdd.m_DeviceTypeForMulitDevice);

                                            if (testItem.CustomizeSettingList == null || testItem.CustomizeSettingList.Count == 0)
                                            {
                                                hdd.m_RWFileSize = m_RWSettingStringList[0];
                                            }
                                            else
                                            {
                                                hdd.m_RWFileSize = m_RWSettingStringList[testItem.CustomizeSettingList[0].GetParameterValue()];
                                            }
                                            hdd.HDDRWSpeedTest();
                                        }
                                    }
                                    break;
                                }

                                //in autotest options, there is dtswitch: short&long, but in testall, there is not. use short to test
                                if (testItem.m_OptionName == DST_PROGRAM)
                                {
                                    // Preset lists are recognized by reference identity, not by
                                    // content. m_QSTestDeviceList, m_SSTestDeviceList and
                                    // m_SNTestDeviceList start the first DST type ("Short"), and
                                    // m_SETestDeviceList starts the second ("Long"). Any other
                                    // list uses the item's own setting at position 0.
                                    if (deviceList == m_QSTestDeviceList)
                                    {
                                        foreach (HDDStorage hdd in m_DeviceList)
                                        {
                                            if (hdd.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                            {
                                                LogDebug.Log.i("HDDStorageManager RunDeviceTestItem queued quickscan shortDST start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                                hdd.m_DSTType = m_DSTSettingStringList[0];
                                                hdd.DST();
                                            }
                                        }
                                        break;
                                    }
                                    else if (deviceList == m_SSTestDeviceList)
                                    {
                                        foreach (HDDStorage hdd in m_DeviceList)
                                        {
                                            if (hdd.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                            {
                                                LogDebug.Log.i("HDDStorageManager RunDeviceTestItem queued quickscan shortDST start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                                hdd.m_DSTType = m_DSTSettingStringList[0];
                                                hdd.DST();
                                            }
                                        }
                                        break;
                                    }
                                    else if (deviceList == m_SNTestDeviceList)
                                    {
                                        foreach (HDDStorage hdd in m_DeviceList)
                                        {
                                            if (hdd.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                            {
                                                LogDebug.Log.i("HDDStorageManager RunDeviceTestItem queued quickscan shortDST start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                                hdd.m_DSTType = m_DSTSettingStringList[0];
                                                hdd.DST();
                                            }
                                        }
                                        break;
                                    }
                                    else if (deviceList == m_SETestDeviceList)
                                    {
                                        foreach (HDDStorage hdd in m_DeviceList)
                                        {
                                            if (hdd.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                            {
                                                LogDebug.Log.i("HDDStorageManager RunDeviceTestItem queued quickscan shortDST start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                                hdd.m_DSTType = m_DSTSettingStringList[1];
                                                hdd.DST();
                                            }
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        foreach (HDDStorage hdd in m_DeviceList)
                                        {
                                            if (hdd.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                            {
                                                LogDebug.Log.i("HDDStorageManager RunDeviceTestItem queued DST start, device Name = " + hdd.m_DeviceTypeForMulitDevice);

                                                if (testItem.CustomizeSettingList == null || testItem.CustomizeSettingList.Count == 0)
                                                {
                                                    hdd.m_DSTType = m_DSTSettingStringList[0];
                                                }
                                                else
                                                {
                                                    hdd.m_DSTType = m_DSTSettingStringList[testItem.CustomizeSettingList[0].GetParameterValue()];
                                                }
                                                hdd.DST();
                                            }
                                        }
                                        break;
                                    }
                                }

                                if (testItem.m_OptionName == BAD_SECTOR_CHECK)
                                {
                                    foreach (HDDStorage hdd in m_DeviceList)
                                    {
                                        if (hdd.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                        {
                                            LogDebug.Log.i("HDDStorageManager RunDeviceTestItem queued Bad sector check start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                            int Thresh = 0;
                                            // GetThresholdParam ignores its testType argument, so
                                            // m_currentTestType only fills that parameter. The
                                            // threshold comes from position 0 or the default.
                                            GetThresholdParam(m_currentTestType, testItem, ref Thresh);
                                            hdd.m_BadSectorThresh = Convert.ToUInt32(Thresh);
                                            hdd.HDDScanCheck(BAD_SECTOR_CHECK);
                                        }
                                    }
                                    break;
                                }

                                if (testItem.m_OptionName == SMART_STATUS)
                                {
                                    foreach (HDDStorage hdd in m_DeviceList)
                                    {
                                        if (hdd.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                        {
                                            LogDebug.Log.i("HDDStorageManager RunDeviceTestItem queued SMART_Status start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                            hdd.SMART_Status();
                                        }
                                    }
                                    break;
                                }

                                if (testItem.m_OptionName == SMART_THREASHOLD)
                                {
                                    foreach (HDDStorage hdd in m_DeviceList)
                                    {
                                        if (hdd.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                                        {
                                            LogDebug.Log.i("HDDStorageManager RunDeviceTestItem queued SMART_Threashold start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                            hdd.SMART_Threashold();
                                        }
                                    }
                                }
                                // This break runs for SMART threshold and for any other selected
                                // item name. It leaves the item loop after the first selected
                                // item, so at most one item is started per call.
                                break;
                            }
                        }
                    }

                    if (bLaunchTest)
                    {
                        break;
                    }
                }
                if (bLaunchTest)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns position 0 of the item's settings as a long, or HDDStorage.m_DefaultErrorThresh
        /// when the list is null or empty. testType is not used.
        /// </summary>
        private void GetThresholdParam64(ADCommonType.TestType testType, ADCommonType.DeviceTestItem item, ref long Thresh)
        {
            long iValue = 0;

            if (item.CustomizeSettingList == null || item.CustomizeSettingList.Count == 0)
            {
                iValue = HDDStorage.m_DefaultErrorThresh;
            }
            else
            {
                iValue = item.CustomizeSettingList[0].GetParameterValue64();
            }

            Thresh = iValue;
        }

        /// <summary>
        /// Int version of the same lookup. Convert.ToInt32 throws OverflowException if the default
        /// threshold does not fit in an int, and position 0 is read with the int GetParameterValue.
        /// </summary>
        private void GetThresholdParam(ADCommonType.TestType testType, ADCommonType.DeviceTestItem item, ref int Thresh)
        {
            int iValue = 0;

            if (item.CustomizeSettingList == null || item.CustomizeSettingList.Count == 0)
            {
                iValue = Convert.ToInt32(HDDStorage.m_DefaultErrorThresh);
            }
            else
            {
                iValue = item.CustomizeSettingList[0].GetParameterValue();
            }

            Thresh = iValue;
        }

        /// <summary>
        /// Reads the start and end positions from the given setting indexes as longs. When the list
        /// is null, or too short for either index, or reading throws, it returns start 0 and end
        /// -1. With indexes 1 and 2 the list needs at least three entries.
        /// </summary>
        private void GetScanRangeParam64(ADCommonType.TestType testType, ADCommonType.DeviceTestItem item, int iIdxParam_startRange, int iIdxParam_endRange, ref long startRange, ref long endRange)
        {
            try
            {
                if (item.CustomizeSettingList == null
                    || item.CustomizeSettingList.Count < iIdxParam_endRange + 1
                    || item.CustomizeSettingList.Count < iIdxParam_startRange + 1)
                {
                    if (item.CustomizeSettingList == null)
                    {
                        LogDebug.Log.i("[HDDStorageManager] GetScanRangeParam64(): customize setting list is null ");
                    }
                    else
                    {
                        LogDebug.Log.i("[HDDStorageManager] GetScanRangeParam64(): "
                            + "the count of element in customize setting list (" + item.CustomizeSettingList.Count
                            + ") is less than parameter index of start range (" + iIdxParam_startRange
                            + ") or end range (" + iIdxParam_endRange + ")"
                            );
                    }

                    // The same 0 and -1 pair is set in the catch below, so callers see one fixed
                    // result for every missing or failing case.
                    startRange = 0;
                    endRange = -1;
                }
                else
                {
                    startRange = item.CustomizeSettingList[iIdxParam_startRange].GetParameterValue64();
                    endRange = item.CustomizeSettingList[iIdxParam_endRange].GetParameterValue64();
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.i("[HDDStorageManager] GetScanRangeParam64(): "
                            + "Exception => " + ex.ToString()
                            );

                startRange = 0;
                LogDebug.Log.i("[HDDStorageManager] GetScanRangeParam64(): "
                            + "set start range to " + startRange + "."
                            );

                endRange = -1;
                LogDebug.Log.i("[HDDStorageManager] GetScanRangeParam64(): "
                            + "set end range to " + endRange + "."
                            );
            }
        }

        /// <summary>
        /// Reads a prompt flag and a timeout from the given setting positions, where any nonzero
        /// flag value means prompt. When the positions are missing or reading throws, it returns
        /// prompt true and timeout -1, and both seek callers replace any timeout that is not
        /// positive with their default.
        /// </summary>
        private void GetTimeoutParam64(ADCommonType.TestType testType, ADCommonType.DeviceTestItem item, int iIdxParam_timeoutPrompt, int iIdxParam_timeoutValue, ref bool bTimeoutPrompt, ref long iTimeoutValue)
        {
            try
            {
                if (item.CustomizeSettingList == null
                    || item.CustomizeSettingList.Count < iIdxParam_timeoutPrompt + 1
                    || item.CustomizeSettingList.Count < iIdxParam_timeoutValue + 1)
                {
                    if (item.CustomizeSettingList == null)
                    {
                        LogDebug.Log.i("[HDDStorageManager] GetTimeoutParam(): customize setting list is null ");
                    }
                    else
                    {
                        LogDebug.Log.i("[HDDStorageManager] GetTimeoutParam(): "
                            + "the count of element in customize setting list (" + item.CustomizeSettingList.Count
                            + ") is less than parameter index of timeout prompt (" + iIdxParam_timeoutPrompt
                            + ") or timeout value (" + iIdxParam_timeoutValue + ")"
                            );
                    }

                    // With indexes 2 and 3, a list of three entries is still too short, because
                    // the timeout at position 3 needs four.
                    bTimeoutPrompt = true;
                    iTimeoutValue = -1;
                }
                else
                {

                    int iVal = item.CustomizeSettingList[iIdxParam_timeoutPrompt].GetParameterValue();
                    iTimeoutValue = item.CustomizeSettingList[iIdxParam_timeoutValue].GetParameterValue64();
                    if (iVal == 0)
                    {
                        bTimeoutPrompt = false;
                    }
                    else
                    {
                        bTimeoutPrompt = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.i("[HDDStorageManager] GetTimeoutParam(): "
                            + "Exception => " + ex.ToString()
                            );

                bTimeoutPrompt = true;
                LogDebug.Log.i("[HDDStorageManager] GetTimeoutParam(): "
                            + "set timeout prompt to " + bTimeoutPrompt + "."
                            );

                iTimeoutValue = -1;
                LogDebug.Log.i("[HDDStorageManager] GetTimeoutParam(): "
                            + "set timeout value to " + iTimeoutValue + "."
                            );
            }
        }


        /// <summary>
        /// Receives every progress event from the HDDStorage objects and relays it to the host
        /// through m_TestProgressEvent. After a launch failure, a user-cancel event is rebuilt with
        /// the same fields but with its log replaced by the prefix and the stored exception
        /// message. All other events, and every event when no failure is recorded, are passed on
        /// unchanged.
        /// </summary>
        private void TestProgressUpdate(object source, DiagnosticEvent.TestProgressEventArgs e)
        {
            //a more meaningful log instead of the standard exception code!
            if (m_bRunExceptionCancel)
            {
                if (e.m_Log == ADUtils.CANCELLED_BY_USER)
                {
                    // With no stored exception, or an exception whose message is null, the log is
                    // just the prefix "Exception catched! ".
                    string str_log = m_exceptionLogPrefix;
                    if (m_eRunException != null)
                    {
                        if (m_eRunException.Message != null)
                        {
                            str_log = str_log + m_exceptionTitle + m_eRunException.Message;
                        }
                    }

                    // The rebuilt event keeps device, caption, function, percentage, title, status
                    // and execution time from the original, and passes true as its final argument.
                    m_TestProgressEvent(this, new DiagnosticEvent.TestProgressEventArgs(
                       HDDTYPE, e.m_DeviceTypeForMultiDevice, e.m_DeviceCaptionForUI, e.m_FunctionType, e.m_Percentage,
                       e.m_Title, str_log, e.m_TestStatus, e.m_ExecutionTimeN, true));
                }
                else
                {
                    m_TestProgressEvent(this, e);
                }
            }
            else
            {
                m_TestProgressEvent(this, e);
            }
            
            lock (this.m_CurrentDeviceList)
            {
                if (e.m_TestStatus == DiagnosticEvent.TestProgressEventArgs.TestStatus.Cancelled
                    || e.m_TestStatus == DiagnosticEvent.TestProgressEventArgs.TestStatus.Error
                    || e.m_TestStatus == DiagnosticEvent.TestProgressEventArgs.TestStatus.Pass
                    || e.m_TestStatus == DiagnosticEvent.TestProgressEventArgs.TestStatus.NoDevice
                    || e.m_TestStatus == DiagnosticEvent.TestProgressEventArgs.TestStatus.NotSupported
                    || e.m_TestStatus == DiagnosticEvent.TestProgressEventArgs.TestStatus.Warning)
                {
                    foreach (ADCommonType.SelectDevice sd in m_CurrentDeviceList)
                    {
                        if (e.m_DeviceTypeForMultiDevice == sd.m_DeviceTypeForMulitDevice)
                        {
                            foreach (ADCommonType.DeviceTestItem dti in sd.m_TestItemList)
                            {
                                if (dti.m_OptionName == e.m_FunctionType)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            
            {
                //for parallel, checking all done here
                bool isAllDone = false;

                {
                    bool b_hasRunningNow = false;
                    m_UseThread = false;
                    // If the test call from thread, then the last run finish event will trigger the TestAllDone event for testing satisfied
                    if (m_UseThread)
                    {
                        foreach (ADCommonType.SelectDevice sd in m_CurrentDeviceList)
                        {
                            foreach (ADCommonType.DeviceTestItem dti in sd.m_TestItemList)
                            {
                                b_hasRunningNow = dti.m_SelectStatus;
                                if (b_hasRunningNow)
                                {
                                    break;
                                }
                            }

                            if (b_hasRunningNow)
                            {
                                break;
                            }
                        }

                        //all has true
                        if (!b_hasRunningNow)
                        {
                            isAllDone = true;
                        }
                        else
                        {
                            isAllDone = false;
                        }

                        if (isAllDone)
                        {
                            LogDebug.Log.i("HDDStorageManager TestProgressUpdate, isAllDone send all done event");
                            foreach (ADCommonType.SelectDevice sd in m_CurrentDeviceList)
                            {
                                sd.m_TestItemList.Clear();
                            }
                            m_TestAllDoneEvent(this, new DiagnosticEvent.TestAllDoneEventArgs(this.m_Type));
                        }

                        if (e.m_TestStatus != DiagnosticEvent.TestProgressEventArgs.TestStatus.Testing
                            && !m_IsCancelAll)
                        {
                            bool bLaunch = false;
                            foreach (ADCommonType.SelectDevice sd in m_CurrentDeviceList)
                            {
                                if (m_isParallel)
                                {
                                    if (sd.m_DeviceTypeForMulitDevice != e.m_DeviceTypeForMultiDevice)
                                    {
                                        continue;
                                    }
                                }

                                foreach (ADCommonType.DeviceTestItem dti in sd.m_TestItemList)
                                {
                                    if (dti.m_SelectStatus)
                                    {
                                        bLaunch = true;


                                        if (dti.m_OptionName == DST_PROGRAM)
                                        {
                                            foreach (HDDStorage hdd in m_DeviceList)
                                            {
                                                if (hdd.m_DeviceTypeForMulitDevice == sd.m_DeviceTypeForMulitDevice)
                                                {
                                                    LogDebug.Log.i("HDDStorageManager TestProgressUpdate queued DST start, device Name = " + hdd.m_DeviceTypeForMulitDevice);

                                                    if (dti.CustomizeSettingList == null || dti.CustomizeSettingList.Count == 0)
                                                    {
                                                        hdd.m_DSTType = m_DSTSettingStringList[0];
                                                    }
                                                    else
                                                    {
                                                        hdd.m_DSTType = m_DSTSettingStringList[dti.CustomizeSettingList[0].GetParameterValue()];
                                                    }
                                                    hdd.DST();
                                                }
                                            }
                                            break;
                                        }

                                        if (dti.m_OptionName == BAD_SECTOR_CHECK)
                                        {
                                            foreach (HDDStorage hdd in m_DeviceList)
                                            {
                                                if (hdd.m_DeviceTypeForMulitDevice == sd.m_DeviceTypeForMulitDevice)
                                                {
                                                    LogDebug.Log.i("HDDStorageManager TestProgressUpdate queued Bad sector check start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                                    int ithress = 0;
                                                    GetThresholdParam(m_currentTestType, dti, ref ithress);
                                                    hdd.m_BadSectorThresh = Convert.ToUInt32(ithress);
                                                    hdd.HDDScanCheck(BAD_SECTOR_CHECK);
                                                }
                                            }
                                            break;
                                        }

                                        if (dti.m_OptionName == RWSPEEDTEST)
                                        {
                                            foreach (HDDStorage hdd in m_DeviceList)
                                            {
                                                if (hdd.m_DeviceTypeForMulitDevice == sd.m_DeviceTypeForMulitDevice)
                                                {
                                                    LogDebug.Log.i("HDDStorageManager TestProgressUpdate queued Read/Write start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                                    if (dti.CustomizeSettingList == null || dti.CustomizeSettingList.Count == 0)
                                                    {
                                                        hdd.m_RWFileSize = m_RWSettingStringList[0];
                                                    }
                                                    else
                                                    {
                                                        hdd.m_RWFileSize = m_RWSettingStringList[dti.CustomizeSettingList[0].GetParameterValue()];
                                                    }
                                                    hdd.HDDRWSpeedTest();
                                                }
                                            }
                                            break;
                                        }

                                        if (dti.m_OptionName == SMART_STATUS)
                                        {
                                            foreach (HDDStorage hdd in m_DeviceList)
                                            {
                                                if (hdd.m_DeviceTypeForMulitDevice == sd.m_DeviceTypeForMulitDevice)
                                                {
                                                    LogDebug.Log.i("HDDStorageManager TestProgressUpdate queued SMART_STATUS start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                                    hdd.SMART_Status();
                                                }
                                            }
                                            break;
                                        }

                                        if (dti.m_OptionName == SMART_THREASHOLD)
                                        {
                                            foreach (HDDStorage hdd in m_DeviceList)
                                            {
                                                if (hdd.m_DeviceTypeForMulitDevice == sd.m_DeviceTypeForMulitDevice)
                                                {
                                                    LogDebug.Log.i("HDDStorageManager TestProgressUpdate queued SMART_THREASHOLD start, device Name = " + hdd.m_DeviceTypeForMulitDevice);
                                                    hdd.SMART_Threashold();
                                                }
                                            }
                                        }
                                        break;
                                    }
                                }

                                if (bLaunch) break;
                            }
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Returns true when WMI lists a Win32_DiskDrive whose Model equals Caption and whose
        /// Caption property also equals it exactly. Backslashes and single quotes are escaped for
        /// the WQL string literal, so "A\B" is queried as "A\\B". A null Caption can never match.
        /// Any WMI failure, including a row without a Caption property, returns false.
        /// </summary>
        private bool DetectSDCard(string Caption)
        {
            try
            {
                //wmi=Windows Management Instrumentation
                LogDebug.Log.i("[HDDStorageManager] DetectSDCard(): SELECT * FROM Win32_DiskDrive");
                string strEscapedCaption = (Caption ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementObjectSearcher searcherForDiskSpace = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive where Model = '" + strEscapedCaption + "'");

                // Count runs the query once and the foreach runs it again, so a card that is
                // removed between the two calls gives false.
                if (searcherForDiskSpace.Get().Count <= 0)
                {
                    LogDebug.Log.w("[HDDStorageManager] DetectSDCard(): There is no any Hard Disk on the test platform (Because WMI return 0)");
                    return false;
                }
                else
                {
                    LogDebug.Log.i("[HDDStorageManager] DetectSDCard(): Check the device Caption name");

                    // The foreach has no braces, so its body is only the if statement. return
                    // false runs after the loop when no row's Caption equals the argument.
                    foreach (ManagementObject queryObj in searcherForDiskSpace.Get())

                        if (queryObj.GetPropertyValue("Caption").ToString().Equals(Caption))
                        {
                            return true;
                        }
                    return false;
                }
            }
            catch (Exception ex)
            {

                LogDebug.Log.w("[HDDStorageManager] DetectSDCard(): Exception in DetectSDCard : " + ex.ToString());
                // Exceptions, for example from a null Caption property on a returned row, are
                // logged as warnings and reported as "not detected".
                return false;
            }

        }
    }
}
