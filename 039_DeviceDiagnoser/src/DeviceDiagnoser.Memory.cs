/*
 * Two plain data holders for grouped tests: one records a single test item's group index, function
 * name, device types and parallel flags, and the other bundles one or more GroupTestItem objects
 * with a test type and a multi-device-parallel flag.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;
using ADCommonType;
using BatteryInfoHandler;
using DiagnosticEvent;
using DiagnosticPlugin;
using LogDebug;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace DeviceDiagnoser
{
    public class GroupTestItemLite_Memory
    {
        public int m_GroupIndex = 0;
        public string m_FunctionName = string.Empty;
        public string m_DeviceType = string.Empty;
        public string m_DeviceTypeForMultiDevice = string.Empty;
        public bool m_IsParallel = false;
        public bool m_IsMultiDeviceParallel = false;

        public GroupTestItemLite_Memory(int groupIndex, string testItemName, string deviceType, string UIString, bool isParallel, bool isMultiDeviceParallel)
        {
            m_GroupIndex = groupIndex;
            m_FunctionName = testItemName;
            m_DeviceType = deviceType;
            // The multi-device device type comes from the UIString argument, not from deviceType.
            m_DeviceTypeForMultiDevice = UIString;
            m_IsParallel = isParallel;
            m_IsMultiDeviceParallel = isMultiDeviceParallel;
        }
    }

    public class GroupQueueStructure_Memory
    {
        public List<GroupTestItem> m_GroupList = new List<GroupTestItem>();
        public TestType m_TestType = TestType.NULL_Type;
        public bool m_IsMultiDeviceParallel = false;

        public GroupQueueStructure_Memory(List<GroupTestItem> groupList, TestType testType, bool isMultiDeviceParallel)
        {
            // Keeps the caller's list object itself, so changes made through either reference show
            // up in both.
            m_GroupList = groupList;
            m_TestType = testType;
            m_IsMultiDeviceParallel = isMultiDeviceParallel;
        }

        public GroupQueueStructure_Memory(GroupTestItem group, TestType testType, bool isMultiDeviceParallel)
        {
            // Starts from the new empty list created by the field initializer, so the list ends up
            // holding exactly this one group.
            m_GroupList.Add(group);
            m_TestType = testType;
            m_IsMultiDeviceParallel = isMultiDeviceParallel;
        }
    }
}
