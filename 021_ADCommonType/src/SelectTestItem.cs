using System.Collections.Generic;

namespace ADCommonType
{
    /// <summary>
    /// A device with the test items chosen for it.
    /// </summary>
    public class SelectDevice
    {
        public List<DeviceTestItem> m_TestItemList;
        public string m_DeviceTypeForMulitDevice = string.Empty;
        public string m_DeviceCaptionForUI = string.Empty;
        public string m_DeviceType = string.Empty;
        public int m_PeriodSec = -1;

        public SelectDevice(List<DeviceTestItem> testItemList, string deviceTypeForMulitDevice, string deviceCaptionForUI)
        {
            m_TestItemList = testItemList;
            m_DeviceTypeForMulitDevice = deviceTypeForMulitDevice;
            m_DeviceCaptionForUI = deviceCaptionForUI;
        }

        public SelectDevice(List<DeviceTestItem> testItemList, string deviceTypeForMulitDevice, string deviceCaptionForUI, string deviceType)
            : this(testItemList, deviceTypeForMulitDevice, deviceCaptionForUI)
        {
            m_DeviceType = deviceType;
        }
    }

    /// <summary>
    /// The selected devices of one device type (one plug-in).
    /// </summary>
    public class SelectTestItem
    {
        public string m_DeviceType = string.Empty;
        public bool m_SupportParallel = false;
        public List<SelectDevice> m_SelectDeviceList;

        public SelectTestItem(List<SelectDevice> selectDeviceList, string deviceType, bool supportParallel)
        {
            m_SelectDeviceList = selectDeviceList;
            m_DeviceType = deviceType;
            m_SupportParallel = supportParallel;
        }
    }

    /// <summary>
    /// Devices run together as one group, in parallel or one after another.
    /// </summary>
    public class GroupTestItem
    {
        public string m_GroupName = string.Empty;
        public bool m_IsSupportParallel = false;
        public List<SelectDevice> m_SelectDeviceList = new List<SelectDevice>();

        public GroupTestItem(string groupName, bool isSupportParallel)
        {
            m_GroupName = groupName;
            m_IsSupportParallel = isSupportParallel;
        }
    }

    public class AllSelectTestItem
    {
        public List<SelectTestItem> m_SelectTestItemList = new List<SelectTestItem>();
    }

    /// <summary>
    /// What the engine offers the user after a run.
    /// </summary>
    public class NextAction
    {
        public string m_Action = string.Empty;
    }
}
