using ADCommonType;
using DiagnosticEvent;
using LogDebug;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Windows.Forms;

namespace DiagnosticPlugin
{
    /// <summary>
    /// Use to manage and control some not public devices
    /// </summary>
    public class DeviceManager
    {
        public const string FUNCTION_TEST = "FunctionTest";
        public const string STRESS_TEST = "StressTest";
        /// <summary>
        /// Expected to hold FUNCTION_TEST or STRESS_TEST; it is passed into progress events and
        /// SelectDevice entries.
        /// </summary>
        public string m_Type = string.Empty; //FunctionTest or StressTest
        public List<Device> m_DeviceList;
        public List<SelectDevice> m_SSTestDeviceList;
        public List<SelectDevice> m_SNTestDeviceList;
        public List<SelectDevice> m_SETestDeviceList;
        public List<SelectDevice> m_QSTestDeviceList;
        public List<SelectDevice> m_UISelectDeviceList;
        public List<SelectDevice> m_CurrentDeviceList;
        public bool m_IsCSParallel = false;
        public bool m_bIsSupportParallel = false;
        public bool m_IsACCMode = false;
        public bool m_IsWinPEOS = false;
        public Dictionary<SystemInfoKey, string> m_dBasicSysInfo = null;
        public TestCancelledEventHandler m_TestCancelEvent = null;
        public TestResultEventHandler m_TestResultEvent = null;
        public TestProgressEventHandler m_TestProgressEvent = null;
        public TestAllDoneEventHandler m_TestAllDoneEvent = null;
        public InformationUpdateEventHandler m_InfoUpdateEvent = null;
        /// <summary>
        /// m_lockobj guards lazy creation of the shared driver data. m_lockHwIDobj
        /// separately guards the hardware-id list, so the two can be built at the same time.
        /// </summary>
        private static object m_lockobj = new object();
        private static DeviceDriverInfo m_DeviceDriverData = null;
        private static object m_lockHwIDobj = new object();
        private static WmiDriverHardwareIDsList m_DriverHardwareIdData = null;

        /// <summary>
        /// Generate device manager.
        /// </summary>
        public DeviceManager()
        {
            // The SS, SN, SE and QS lists are not created here and stay null until something
            // assigns them.
            m_DeviceList = new List<Device>();
            m_UISelectDeviceList = new List<SelectDevice>();
            m_CurrentDeviceList = new List<SelectDevice>();
        }

        /// <summary>
        /// For plugin to generate devices
        /// </summary>
        /// <returns></returns>
        public virtual List<Device> GenerateDevices()
        {
            return null;
        }

        public virtual void ReleaseDevices()
        {
        }

        /// <summary>
        /// For plugin to run all test items
        /// </summary>
        /// <param name="deviceList"></param>
        /// <param name="isParallel"></param>
        public virtual void RunDeviceTestItem(List<SelectDevice> deviceList, bool isParallel)
        {
        }

        /// <summary>
        /// For plugin to cancel all test item
        /// </summary>
        public virtual void CancelAllTest()
        {
        }

        /// <summary>
        /// For plugin to cancel test item
        /// </summary>
        /// <param name="testItemName"></param>
        /// <param name="deviceName"></param>
        public virtual void CancelTest(string testItemName, string deviceName)
        {
        }

        /// <summary>
        /// For plugin to set dictionary value
        /// </summary>
        /// <param name="dict"></param>
        public virtual void SetDictionary(Dictionary<string, bool> dict)
        {
        }

        /// <summary>
        /// Test item test finish pass the result
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="list"></param>
        /// <param name="result"></param>
        public void TestFinish(string deviceType, List<DeviceTestItem> list, bool result, TestType type)
        {
            // Raised without a null check, so m_TestResultEvent must be subscribed before any test
            // finishes.
            m_TestResultEvent(this, new TestResultEventArgs(deviceType, list, type));
        }

        /// <summary>
        /// For SITE to run test device
        /// </summary>
        /// <param name="testType"></param>
        /// <param name="testItem"></param>
        /// <param name="selectDevice"></param>
        public void RunTest(TestType testType, DeviceTestItem testItem, SelectDevice selectDevice)
        {
            // If a device of the same type fails its support check while the item is selected, the
            // item is deselected, a NotSupported progress at 100 with the reason is raised, and
            // nothing runs. An unselected item is not stopped by a failed check.
            foreach (Device device in m_DeviceList)
            {
                if (device.m_DeviceTypeForMulitDevice == selectDevice.m_DeviceTypeForMulitDevice)
                {
                    string reason = string.Empty;
                    if (!(device.IsDeviceCheckSupport(m_dBasicSysInfo, testItem.m_OptionName, ref reason)) && testItem.m_SelectStatus)
                    {
                        testItem.m_SelectStatus = false;
                        m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device.m_DeviceTypeForMulitDevice, testItem.m_OptionName, 100, string.Empty, reason, TestProgressEventArgs.TestStatus.NotSupported));
                        return;
                    }
                }
            }
            // Reached when no matching device rejects the item, including when no device matches
            // at all.
            RunDeviceTestItem(testType, testItem, selectDevice);
        }

        /// <summary>
        /// For plugin to run customized support test item
        /// </summary>
        /// <param name="testType"></param>
        /// <param name="testItem"></param>
        /// <param name="selectDevice"></param>
        public virtual void RunDeviceTestItem(TestType testType, DeviceTestItem testItem, SelectDevice selectDevice)
        {
        }

        /// <summary>
        /// Get ManagementObjectSearcher to select options from key.(lazy)
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="selectValue"></param>
        /// <returns></returns>
        public static ManagementObjectSearcher GetManagementSearcher(string Key, string selectValue = "*")
        {
            // Each call returns its own searcher. For example Key "Win32_BaseBoard" with
            // selectValue "Product" gives "select Product from Win32_BaseBoard".
            return new ManagementObjectSearcher("select " + selectValue + " from " + Key);
        }

        /// <summary>
        /// Get ManagementObjectSearcher with any self defined query. (lazy)
        /// </summary>
        /// <param name="strQuery"></param>
        /// <returns></returns>
        public static ManagementObjectSearcher GetManagementSearcherSelfDefQuery(string strQuery)
        {
            return new ManagementObjectSearcher(strQuery);
        }

        /// <summary>
        /// Get One device class driver data. (lazy)
        /// </summary>
        /// <param name="tarDevClass"></param>
        /// <returns></returns>
        public static List<WmiPnPSignedDriver> GetOneDeviceClassDriverData(DeviceClass tarDevClass)
        {
            // Double-checked so the driver snapshot is built at most once per process; the first
            // caller pays for the full enumeration.
            if (null == m_DeviceDriverData)
            {
                lock(m_lockobj)
                {
                    if(null == m_DeviceDriverData)
                    {
                        m_DeviceDriverData = new DeviceDriverInfo();
                    }
                }
            }
            return m_DeviceDriverData.GetOneDeviceClassData(tarDevClass);
        }

        /// <summary>
        /// Get One driver hardware ids. (lazy)
        /// </summary>
        /// <param name="tarCheckName"></param>
        /// <param name="bCheckDeviceID"></param>
        /// <returns></returns>
        public static string GetOneDriverHardwareIDs(string tarCheckName, bool bCheckDeviceID = true)
        {
            if(null == m_DriverHardwareIdData)
            {
                lock (m_lockHwIDobj)
                {
                    if (null == m_DriverHardwareIdData)
                    {
                        // Published to the static field only after GetAllDriversHardwareIdViaWMI
                        // finishes, so the outer null check never hands out a half-filled list.
                        WmiDriverHardwareIDsList _WmiDriverHardwareIDsHandler = new WmiDriverHardwareIDsList();
                        _WmiDriverHardwareIDsHandler.GetAllDriversHardwareIdViaWMI();
                        m_DriverHardwareIdData = _WmiDriverHardwareIDsHandler;
                    }
                }
            }
            return m_DriverHardwareIdData.GetTheHardwareIDs(tarCheckName, bCheckDeviceID);
        }
        /// <summary>
        /// To set user select device info
        /// </summary>
        /// <param name="device"></param>
        /// <param name="testItem"></param>
        public void SetTestItemOptionList(SelectDevice device, DeviceTestItem testItem)
        {
            // Copies selection, period and cycle count onto the UI item with the same device type,
            // option name and function type.
            foreach (SelectDevice selectedDevice in m_UISelectDeviceList)
            {
                if (selectedDevice.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                {
                    foreach (DeviceTestItem item in selectedDevice.m_TestItemList)
                    {
                        if (testItem.m_OptionName == item.m_OptionName && testItem.m_FunctionType == item.m_FunctionType)
                        {
                            item.m_SelectStatus = testItem.m_SelectStatus;
                            item.m_PeriodSec = testItem.m_PeriodSec;
                            item.m_CycleCount = testItem.m_CycleCount;

                            if (testItem.CustomizeSettingList != null)
                            {
                                // Settings are copied by position, so the UI item's list must be
                                // at least as long as the source list and in the same order.
                                int count = 0;
                                foreach (CustomizeSetting cSetting in testItem.CustomizeSettingList)
                                {
                                    item.CustomizeSettingList[count++].SetParameterValue(cSetting.GetParameterValue());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works on copies of the base item's settings, so the base item is not changed. A base
        /// item with no settings list throws, which is logged, and an empty list is returned.
        /// </summary>
        public List<CustomizeSetting> ConvertScriptCustomizeSetting(TestItemFromPlugin baseTestItem, List<CustomizeSetting> scriptOptionList)
        {
            List<CustomizeSetting> cSettingList = new List<CustomizeSetting>();

            try
            {
                foreach (CustomizeSetting customizeSetting in baseTestItem.CustomizeSettingList)
                {
                    CustomizeSetting item = new CustomizeSetting(customizeSetting);
                    cSettingList.Add(item);
                }

                foreach (CustomizeSetting scriptOptions in scriptOptionList)
                {
                    foreach (CustomizeSetting cSetting in cSettingList)
                    {
                        // Matched by substring, so a script description such as "Cycle" applies to
                        // every setting whose description contains it.
                        if (cSetting.m_Description.Contains(scriptOptions.m_Description))
                        {
                            // An option with no values is skipped for all remaining settings,
                            // because break leaves the inner loop.
                            if (scriptOptions.m_SettingList == null || scriptOptions.m_SettingList.Count == 0)
                            {
                                break;
                            }

                            if (cSetting.m_ParameterType == CustomizeSetting.Type.PullDown_Menus)
                            {
                                // Picks the first option that is equal after trimming, and falls
                                // back to index 0. For example, with options ["Low","High"] the
                                // script value " High " gives 1 and "Mid" gives 0.
                                int scriptIndex = cSetting.m_SettingList.FindIndex((option) => { return option.Trim().Equals(scriptOptions.m_SettingList[0].Trim()); });
                                cSetting.SetParameterValue(scriptIndex >= 0 ? scriptIndex : 0);
                            }
                            else if (cSetting.m_ParameterType == CustomizeSetting.Type.Input_Int64)
                            {
                                long m_value = 0;
                                // Only the first script value is used. Input settings parse it as
                                // long and other types as int; an unparsable value leaves the
                                // setting unchanged.
                                if (long.TryParse(scriptOptions.m_SettingList[0], out m_value))
                                {
                                    cSetting.SetParameterValue(m_value);
                                }
                            }
                            else
                            {
                                int m_value = 0;
                                if (int.TryParse(scriptOptions.m_SettingList[0], out m_value))
                                {
                                    cSetting.SetParameterValue(m_value);
                                }
                            }
                        }
                    }
                }

                return cSettingList;
            }
            catch (Exception E)
            {
                Log.e("[DeviceManager] ConvertScriptCustomizeSetting()", E);
                // Settings converted before the exception are kept in the returned list.
                return cSettingList;
            }
        }

        /// <summary>
        /// To set device data in test script executing test current test list
        /// </summary>
        /// <param name="device"></param>
        public void SetTestItemInCurrentList(SelectDevice device)
        {
            foreach (SelectDevice currentDevice in m_CurrentDeviceList)
            {
                if (currentDevice.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                {
                    // Each current entry of the same device type has its items replaced by new
                    // items built from the given device's items.
                    currentDevice.m_TestItemList.Clear();
                    foreach (DeviceTestItem item in device.m_TestItemList)
                    {
                        currentDevice.m_TestItemList.Add(new DeviceTestItem(item.m_OptionName, item.m_FunctionType, item.m_SelectStatus, item.m_TestResult, true, item.CustomizeSettingList));
                    }
                }
            }
        }

        /// <summary>
        /// To compose all supported device and test options to UI.
        /// </summary>
        protected void SetAllTestItmeList()
        {
            // Runs on a worker thread, so this method returns before the lists are filled.
            // IsSupport reloads config for each item.
            Thread t1 = new Thread(delegate()
            {
                m_UISelectDeviceList.Clear();

                foreach (Device device in m_DeviceList)
                {
                    List<DeviceTestItem> list = new List<DeviceTestItem>();
                    foreach (TestItemFromPlugin item in device.m_TestItemFormPluginList)
                    {
                        // New items start unselected with result None; whether they are supported
                        // comes from IsSupport.
                        DeviceTestItem testItem = new DeviceTestItem(item.GetTestItemName(), item.GetFunctionType(), false, item.IsSupportParallel, TestExcuteResult.None, item.IsSupport(m_dBasicSysInfo), item.CustomizeSettingList);
                        list.Add(testItem);
                    }
                    // Only devices with at least one test item appear in the UI list.
                    if (list.Count > 0)
                    {
                        m_UISelectDeviceList.Add(new SelectDevice(list, device.m_DeviceTypeForMulitDevice, device.m_Name, m_Type));
                    }
                    // Every device gets an empty current entry. This list is not cleared first, so
                    // repeated calls append duplicates.
                    m_CurrentDeviceList.Add(new SelectDevice(new List<DeviceTestItem>(), device.m_DeviceTypeForMulitDevice, device.m_Name, m_Type));
                }
            });
            t1.Start();
        }
    }
}
