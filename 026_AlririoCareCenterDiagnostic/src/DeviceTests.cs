/*
 * Tracks diagnostic test items per device and turns reported progress into a per-device average
 * and a multi-device average. DeviceTests holds TestItem entries and DiagDeviceInfo wrappers built
 * from ADCommonType input, and ToADS converts them back. MultiDevicesTests groups DeviceTests
 * objects, builds them from a DeviceManager's UI selection and converts them to an
 * ADCommonType.SelectTestItem. A progress report goes to MultiDevicesTests.UpdateProgress, which
 * passes it to the matching DeviceTests.UpdateProgress and averages the results over the devices.
 * TestItem objects are changed in place, and the Clone methods are shallow, so a clone shares its
 * lists and items with the original.
 */
using System;
using System.Collections.Generic;
using Alririo.CareCenter.ACCEvents;
using System.Threading;
using Microsoft.Win32;
using LogDebug;

namespace Alririo.CareCenter.Diagnostic
{
    /// <summary>
    /// UpdateProgress maps each TestProgressEventArgs.TestStatus to one of these values; None is
    /// the reset value and the result for any status that has no case.
    /// </summary>
    public enum TestResult
    {
        None = 0,
        Testing,
        Pass,
        Failed,
        Timeout,
        Cancelled,
        Warning,
        NotSupported,
    }

    public class DeviceTests
    {
        /// <summary>
        /// Prefixed to every message this class writes to the log.
        /// </summary>
        private static string _strLogPrefix = "DeviceTests, ";

        /// <summary>
        /// Left null by the constructor that takes only device info; ToADS checks for that case.
        /// </summary>
        public List<TestItem> m_lTestItemList;
        /// <summary>
        /// Key that MultiDevicesTests compares with the device name in a progress report and with
        /// DeviceManager devices.
        /// </summary>
        public string m_strDeviceTypeForMulitDevice;
        public string m_strDeviceCaptionForUI;        
        public List<DiagDeviceInfo> m_lDeviceInfo;

        private float _fOverallProgress;
        /// <summary>
        /// Mean progress of the selected items, as last computed by UpdateProgress or reset to 0 by
        /// ClearProgress.
        /// </summary>
        public float m_fOverallProgress
        {
            get { return _fOverallProgress; }
        }

        /// <summary>
        /// Adds item.Clone() only for items whose m_bIsSupport is true. deviceInfo is enumerated
        /// directly, so it must not be null, while a null list just leaves the test list empty.
        /// </summary>
        public DeviceTests(List<TestItem> list, string deviceTypeForMulitDevice, string deviceCaptionForUI, List<ADCommonType.DeviceInfo> deviceInfo)
        {
            m_lTestItemList = new List<TestItem>();
            if (null != list)
            {
                foreach (TestItem item in list)
                {
                    //Select the supported test to device test list
                    if (item.m_bIsSupport)
                    {
                        m_lTestItemList.Add(item.Clone());
                    }
                }
            }
            m_strDeviceCaptionForUI = deviceCaptionForUI;
            m_strDeviceTypeForMulitDevice = deviceTypeForMulitDevice;
            m_lDeviceInfo = new List<DiagDeviceInfo>();
            foreach (ADCommonType.DeviceInfo di in deviceInfo)
            {
                m_lDeviceInfo.Add(new DiagDeviceInfo(di));
            }
        }
        /// <summary>
        /// Converts every DeviceTestItem with no support filter, unlike the list-based constructor.
        /// </summary>
        public DeviceTests(ADCommonType.SelectDevice input, List<ADCommonType.DeviceInfo> deviceInfo)
        {
            m_strDeviceTypeForMulitDevice = input.m_DeviceTypeForMulitDevice;
            m_strDeviceCaptionForUI = input.m_DeviceCaptionForUI;            
            // A null item list leaves m_lTestItemList empty; the device info is filled either way.
            m_lTestItemList = new List<TestItem>();
            if (null != input.m_TestItemList)
            {
                foreach (ADCommonType.DeviceTestItem deviceTestItem in input.m_TestItemList)
                {
                    m_lTestItemList.Add(new TestItem(deviceTestItem));
                }
            }
            m_lDeviceInfo = new List<DiagDeviceInfo>();
            foreach (ADCommonType.DeviceInfo di in deviceInfo)
            {
                m_lDeviceInfo.Add(new DiagDeviceInfo(di));
            }
        }
        /// <summary>
        /// Keeps the caller's list reference rather than copying it.
        /// </summary>
        public DeviceTests(List<DiagDeviceInfo> DeviceInfo)
        {
            //for check device health 
            m_lDeviceInfo = DeviceInfo;
        }

        public ADCommonType.SelectDevice ToADS()
        {
            // Starts with a null test list and fills it afterwards, so a null m_lTestItemList
            // yields a SelectDevice whose list stays null.
            ADCommonType.SelectDevice ADSelectDevice = new ADCommonType.SelectDevice(null, m_strDeviceTypeForMulitDevice, m_strDeviceCaptionForUI);
            if (null == m_lTestItemList)
                return ADSelectDevice;
            ADSelectDevice.m_TestItemList = new List<ADCommonType.DeviceTestItem>();
            foreach (TestItem item in m_lTestItemList)
            {
                ADSelectDevice.m_TestItemList.Add(item.ToADS());
            }
            return ADSelectDevice;
        }

        //Used for check if the test items selected are tested completely, happened in main thread isDevicesTestFinished()
        public bool IsSelected
        {
            // Stops at the first selected item; an empty list gives false.
            get
            {
                foreach (TestItem item in m_lTestItemList)
                {
                    if (item.m_bSelectStatus)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Stores the progress and status for every item whose name equals testItem exactly, then
        /// returns the mean progress over all selected items. For example, three selected items at
        /// 100, 50 and 0 give 150 / 3 = 50; with none selected it returns 0.
        /// </summary>
        public float UpdateProgress(string testItem, float progress, TestProgressEventArgs.TestStatus testStatus)
        {
            int iSelect = 0;
            _fOverallProgress = 0;

            //WA to update test case "Full Pattern Test"
            foreach (TestItem item in m_lTestItemList)
            {
                // These two names are forced to selected on every call, so they always count in
                // the mean even if the UI left them unselected.
                if (item.m_strOptionName == "Full Pattern Test" && item.m_bSelectStatus == false)
                {
                    item.m_bSelectStatus = true;
                }
                if (item.m_strOptionName == "Checkerboard Test" && item.m_bSelectStatus == false)
                {
                    item.m_bSelectStatus = true;
                }
            }

            foreach (TestItem item in m_lTestItemList)
            {
                if (item.m_strOptionName == testItem)
                {
                    // Progress is stored even for an unselected item, but only selected items
                    // enter the average below.
                    item.m_progress = progress;
                    switch (testStatus)
                    {
                        case TestProgressEventArgs.TestStatus.Testing:
                            item.m_enTestResult = TestResult.Testing;
                            break;
                        case TestProgressEventArgs.TestStatus.Pass:
                            item.m_enTestResult = TestResult.Pass;
                            break;
                        case TestProgressEventArgs.TestStatus.Failed:
                            item.m_enTestResult = TestResult.Failed;
                            break;
                        case TestProgressEventArgs.TestStatus.Cancelled:
                            item.m_enTestResult = TestResult.Cancelled;
                            break;
                        case TestProgressEventArgs.TestStatus.NotSupported:
                            item.m_enTestResult = TestResult.NotSupported;
                            break;
                        case TestProgressEventArgs.TestStatus.Timeout:
                            item.m_enTestResult = TestResult.Timeout;
                            break;
                        case TestProgressEventArgs.TestStatus.Warning:
                            item.m_enTestResult = TestResult.Warning;
                            break;
                        default:
                            item.m_enTestResult = TestResult.None;
                            break;
                    }
                    if (item.m_bSelectStatus == false)
                    {
                        LogDebug.Log.e(_strLogPrefix + "UpdateProgress: Get the " + item.m_strOptionName + " progress, but it is not selected!");
                    }
                }
                // Every selected item counts, not only the one just updated, and each contributes
                // its last stored progress.
                if (item.m_bSelectStatus)
                {
                    iSelect++;
                    _fOverallProgress += item.m_progress;
                }

            }
            // Avoids dividing by zero when no item is selected.
            if (iSelect > 0)
                _fOverallProgress /= iSelect;
            return _fOverallProgress;
        }

        /// <summary>
        /// Also deselects every item, so IsSelected stays false until a selection is set again.
        /// </summary>
        public void ClearProgress()
        {
            _fOverallProgress = 0;
            foreach (TestItem item in m_lTestItemList)
            {
                item.m_bSelectStatus = false;
                item.m_enTestResult = TestResult.None;
                item.m_progress = 0;
            }
        }
        public object Clone()
        {
            // Shallow copy: the clone shares m_lTestItemList, m_lDeviceInfo and their items with
            // this object.
            return MemberwiseClone();
        }
    }

    public class MultiDevicesTests
    {
        /// <summary>
        /// Null when the DeviceManager had no UI selection list.
        /// </summary>
        public List<DeviceTests> m_lDeviceList;
        public string m_strDeviceType = string.Empty;
        public bool m_bSupportParallel;

        private float _fTotalProgress;
        public float m_fTotalProgress
        {
            get { return _fTotalProgress; }
        }

        public MultiDevicesTests(List<DeviceTests> deviceList, string type, bool supportParallel = false)
        {
            m_strDeviceType = type;
            // Stores the given list reference without copying it.
            m_lDeviceList = deviceList;
            m_bSupportParallel = supportParallel;
        }
        /// <summary>
        /// Entries of m_UISelectDeviceList are paired with the m_DeviceList device of the same
        /// m_DeviceTypeForMulitDevice (devices without test items have no UI entry).
        /// </summary>
        public MultiDevicesTests(DiagnosticPlugin.DeviceManager dm)
        {
            m_strDeviceType = dm.m_Type;
            // Returning here leaves m_lDeviceList null.
            if (null == dm.m_UISelectDeviceList)
                return;
            m_lDeviceList = new List<DeviceTests>();
            foreach (ADCommonType.SelectDevice selectDevice in dm.m_UISelectDeviceList)
            {
                try
                {
                    // Find returns null when no device has the same key; dereferencing it below
                    // throws, the empty catch swallows that, and the UI entry gets no DeviceTests.
                    DiagnosticPlugin.Device device = dm.m_DeviceList.Find(d => d.m_DeviceTypeForMulitDevice == selectDevice.m_DeviceTypeForMulitDevice);
                    m_lDeviceList.Add(new DeviceTests(selectDevice, device.m_HWInfo));
                }
                catch (Exception) { }
            }
        }

        public ADCommonType.SelectTestItem ToADS()
        {
            ADCommonType.SelectTestItem SelectTestItem = new ADCommonType.SelectTestItem(null, m_strDeviceType, m_bSupportParallel);
            if (null == m_lDeviceList)
                return SelectTestItem;
            SelectTestItem.m_SelectDeviceList = new List<ADCommonType.SelectDevice>();
            foreach (DeviceTests device in m_lDeviceList)
            {
                SelectTestItem.m_SelectDeviceList.Add(device.ToADS());
            }
            return SelectTestItem;

        }

        /// <summary>
        /// Each device adds one share to the average: a matching device adds its recomputed
        /// average, another device adds its last average if above 0, and a selected device with no
        /// progress yet adds 0. Unselected devices with no progress are skipped. Example: matching
        /// A returns 60, B holds 40, C is selected at 0 and D is unselected, so (60 + 40 + 0) / 3 =
        /// 33.33.
        /// </summary>
        public float UpdateProgress(string deviceTypeForMultiDevice, string testItem, float progress, TestProgressEventArgs.TestStatus testStatus)
        {

            _fTotalProgress = 0;
            int Total = 0;
            
            foreach (DeviceTests deviceTest in m_lDeviceList)
            {
                if (deviceTest.m_strDeviceTypeForMulitDevice == deviceTypeForMultiDevice)  
                {
                    // A matching device is always counted, even if its recomputed average is 0.
                    _fTotalProgress += deviceTest.UpdateProgress(testItem, progress, testStatus);
                }
                else if (deviceTest.m_fOverallProgress > 0)
                {
                    _fTotalProgress += deviceTest.m_fOverallProgress;
                }
                else if(!deviceTest.IsSelected)
                {
                    continue;//devices without any test selected in UI, skip
                }
                Total++;
            }
            // Avoids dividing by zero when no device counts.
            if (Total > 0)
                _fTotalProgress /= Total;
            return _fTotalProgress;

        }

        /// <summary>
        /// Each device's ClearProgress also deselects its items, so later UpdateProgress calls skip
        /// those devices until they report progress or are selected again.
        /// </summary>
        public void ClearProgress()
        {
            _fTotalProgress = 0;
            foreach (DeviceTests deviceTest in m_lDeviceList)
            {
                deviceTest.ClearProgress();
            }
        }

        public Object Clone()
        {
            // Shallow copy: the clone shares m_lDeviceList and its DeviceTests objects.
            return MemberwiseClone();
        }
    }
}
