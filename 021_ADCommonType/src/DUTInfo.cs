/*
 * Plain data classes for include/exclude rules per device type. Test items and device checks each
 * carry an InExclusion, which holds an include flag and a list of LogicInExProperty entries. Each
 * entry pairs a list of key/value properties with a further InExclusion, so the rules can nest to
 * any depth. Every field starts non-null, as an empty string or an empty list.
 */
using System.Collections.Generic;
namespace ADCommonType
{
    public class InExclusionConfig
    {
        public string m_DeviceType = string.Empty;
        public List<BasicTestItem> m_BasicTestItemList = new List<BasicTestItem>();
        public List<DeviceCheck> m_DeviceCheckList = new List<DeviceCheck>();
    }

    public class BasicTestItem
    {
        public string m_TestItemName = string.Empty;
        public InExclusion m_InExclusion = new InExclusion();
    }
    public class InExclusion
    {        
        /// <summary>
        /// Defaults to true, so a newly built InExclusion marks its owner as included.
        /// </summary>
        public bool m_IsInclude = true;
        public List<LogicInExProperty> m_ORInExclusionList = new List<LogicInExProperty>();
    }

    public class LogicInExProperty
    {        
        public List<InExProperty> m_ANDInExPropertyList = new List<InExProperty>();
        public InExclusion m_InExclusion = new InExclusion();
    }

    public class InExProperty
    {
        public string m_Key = string.Empty;
        public string m_Value = string.Empty; 
    }

    public class DeviceCheck
    {
    	public string m_CheckName = string.Empty;
        public List<string> m_TestItem = new List<string>();
        public List<Inventory> m_InventoryList = new List<Inventory>();
        public string m_FailMessage = string.Empty;
        public InExclusion m_InExclusion = new InExclusion();
    }

    public class Inventory
    {
        public string m_Key = string.Empty;
        public string m_Value = string.Empty; 
    }
}
