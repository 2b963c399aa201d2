using System;
using System.Collections.Generic;
using ADCommonType;
using LogDebug;

namespace DiagnosticPlugin
{
    /// <summary>
    /// One device a plug-in found, with its hardware information and the test items it offers.
    /// </summary>
    public class Device
    {
        public string m_Type = string.Empty;
        public string m_Name = string.Empty;
        public string m_Manufacturer = string.Empty;
        public string m_HWIDs = string.Empty;
        public string m_DeviceTypeForMulitDevice = string.Empty;
        public List<DeviceInfo> m_HWInfo = new List<DeviceInfo>();
        public List<string> m_CustomizeData = new List<string>();
        public List<TestItemFromPlugin> m_TestItemFormPluginList = new List<TestItemFromPlugin>();

        /// <summary>
        /// Names the device within its type, e.g. type "HardDisk" and count 2 give "HardDisk2".
        /// </summary>
        public void GenerateDeviceTypeForMulitDevice(int count)
        {
            m_DeviceTypeForMulitDevice = m_Type + count.ToString();
        }

        /// <summary>
        /// Device self check of a test item; a plug-in device overrides it to refuse items it
        /// cannot run.
        /// </summary>
        public virtual bool IsTestSupport(string testItemName)
        {
            return true;
        }

        /// <summary>
        /// Evaluates an inclusion / exclusion rule against the system information. A branch of
        /// m_ORInExclusionList matches when every property of its AND list matches; the first
        /// matching branch decides, through its own nested rule when it has one, else by
        /// m_IsInclude. When no branch matches, an Include rule refuses and an Exclude rule allows.
        /// </summary>
        public bool InExCheckExist(InExclusion inExclusion, Dictionary<SystemInfoKey, string> basicSysInfo)
        {
            if (inExclusion == null || inExclusion.m_ORInExclusionList.Count == 0)
            {
                return true;
            }

            foreach (LogicInExProperty logicInEx in inExclusion.m_ORInExclusionList)
            {
                bool bAllMatch = logicInEx.m_ANDInExPropertyList.Count > 0;
                foreach (InExProperty property in logicInEx.m_ANDInExPropertyList)
                {
                    if (!IsPropertyMatch(property, basicSysInfo))
                    {
                        bAllMatch = false;
                        break;
                    }
                }

                if (bAllMatch)
                {
                    if (logicInEx.m_InExclusion != null && logicInEx.m_InExclusion.m_ORInExclusionList.Count > 0)
                    {
                        return InExCheckExist(logicInEx.m_InExclusion, basicSysInfo);
                    }
                    return inExclusion.m_IsInclude;
                }
            }

            return !inExclusion.m_IsInclude;
        }

        /// <summary>
        /// Applies the DeviceCheck rules of this device type that name the test item and whose
        /// inventory matches this device; a refusing rule gives its fail message as the reason.
        /// </summary>
        public bool IsDeviceCheckSupport(Dictionary<SystemInfoKey, string> basicSysInfo, string testItemName, ref string reason)
        {
            try
            {
                ExternalConfigParser configParser = ExternalConfigParser.GetInstance();
                configParser.LoadConfig();
                foreach (InExclusionConfig config in configParser.m_InExclusionConfigList)
                {
                    if (config.m_DeviceType != m_Type)
                    {
                        continue;
                    }
                    foreach (DeviceCheck check in config.m_DeviceCheckList)
                    {
                        if (!check.m_TestItem.Contains(testItemName) || !IsInventoryMatch(check.m_InventoryList))
                        {
                            continue;
                        }
                        if (!InExCheckExist(check.m_InExclusion, basicSysInfo))
                        {
                            reason = check.m_FailMessage;
                            Log.i("[Device] IsDeviceCheckSupport(): " + m_DeviceTypeForMulitDevice + " refuses " + testItemName + " by " + check.m_CheckName);
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.e("[Device] IsDeviceCheckSupport()", e);
            }
            return true;
        }

        private bool IsPropertyMatch(InExProperty property, Dictionary<SystemInfoKey, string> basicSysInfo)
        {
            SystemInfoKey key;
            string sValue;
            if (basicSysInfo == null || !Enum.TryParse(property.m_Key, true, out key) || !basicSysInfo.TryGetValue(key, out sValue) || sValue == null)
            {
                return false;
            }
            return sValue.IndexOf(property.m_Value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private bool IsInventoryMatch(List<Inventory> inventoryList)
        {
            foreach (Inventory inventory in inventoryList)
            {
                DeviceInfo info = m_HWInfo.Find(x => x.m_key.ToString().Equals(inventory.m_Key, StringComparison.OrdinalIgnoreCase)
                                                  || x.m_PropertyName.Equals(inventory.m_Key, StringComparison.OrdinalIgnoreCase));
                if (info == null || info.m_value == null || info.m_value.IndexOf(inventory.m_Value, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
