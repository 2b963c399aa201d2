/*
 * Defines plain data holders for scheduling test groups: a light record for one group's test item,
 * and a queue entry that bundles groups with a test type and a multi-device parallel flag.
 */
using System.Collections.Generic;
using ADCommonType;

namespace DeviceDiagnoser
{
    /// <summary>
    /// Public fields, set once by the constructor, that describe one test item and its parallel-run
    /// flags.
    /// </summary>
    public class GroupTestItemLite
    {
        public int m_GroupIndex = 0;
        public string m_FunctionName = string.Empty;
        public string m_DeviceType = string.Empty;
        public string m_DeviceTypeForMultiDevice = string.Empty;
        public bool m_IsParallel = false;
        public bool m_IsMultiDeviceParallel = false;

        /// <summary>
        /// The UIString argument is stored in m_DeviceTypeForMultiDevice, not in a separate UI
        /// field.
        /// </summary>
        public GroupTestItemLite(int groupIndex, string testItemName, string deviceType, string UIString, bool isParallel, bool isMultiDeviceParallel)
        {
            m_GroupIndex = groupIndex;
            m_FunctionName = testItemName;
            m_DeviceType = deviceType;
            m_DeviceTypeForMultiDevice = UIString;
            m_IsParallel = isParallel;
            m_IsMultiDeviceParallel = isMultiDeviceParallel;
        }
    }

    public class GroupQueueStructure
    {
        public List<GroupTestItem> m_GroupList = new List<GroupTestItem>();
        public TestType m_TestType = TestType.None;
        public bool m_IsMultiDeviceParallel = false;

        /// <summary>
        /// Stores the caller's list reference itself, so later changes to that list show up in this
        /// structure.
        /// </summary>
        public GroupQueueStructure(List<GroupTestItem> groupList, TestType testType, bool isMultiDeviceParallel)
        {
            m_GroupList = groupList;
            m_TestType = testType;
            m_IsMultiDeviceParallel = isMultiDeviceParallel;
        }

        /// <summary>
        /// Wraps a single group in the field's own new list, so the structure starts with exactly
        /// one entry.
        /// </summary>
        public GroupQueueStructure(GroupTestItem group, TestType testType, bool isMultiDeviceParallel)
        {
            this.m_GroupList.Add(group);
            m_TestType = testType;
            m_IsMultiDeviceParallel = isMultiDeviceParallel;
        }
    }
}
