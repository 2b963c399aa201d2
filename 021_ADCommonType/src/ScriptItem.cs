using System.Collections.Generic;

namespace ADCommonType
{
    /// <summary>
    /// A local customize script file: the name shown and its path.
    /// </summary>
    public class ScriptItem
    {
        public string ScriptName = string.Empty;
        private string m_ScriptPath = string.Empty;
        private BackendScriptItem m_BackendScriptItem = null;

        public ScriptItem(string scriptName, string scriptPath)
        {
            ScriptName = scriptName;
            m_ScriptPath = scriptPath;
        }

        /// <summary>
        /// True when the script came from the backend instead of a local file.
        /// </summary>
        public bool IsBackendScript
        {
            get { return m_BackendScriptItem != null; }
        }

        public string GetScriptPath()
        {
            return m_ScriptPath;
        }

        public BackendScriptItem GetBackendScriptItem()
        {
            return m_BackendScriptItem;
        }
    }

    /// <summary>
    /// A script as loaded from the backend or a script file, device by device.
    /// </summary>
    public class BackendScriptItem
    {
        public string ScriptName = string.Empty;
        public TestType ScriptType = TestType.None;
        public bool ScriptSupportParallel = false;
        public List<BackendScriptDeviceItem> DeviceItemList = new List<BackendScriptDeviceItem>();
    }

    public class BackendScriptDeviceItem
    {
        public List<DeviceTestItem> m_TestItemList;
        public string m_DeviceType = string.Empty;
        public bool m_IsSupportParallel = false;

        public BackendScriptDeviceItem(List<DeviceTestItem> testItemList, string deviceType, bool isSupportParallel)
        {
            m_TestItemList = testItemList;
            m_DeviceType = deviceType;
            m_IsSupportParallel = isSupportParallel;
        }
    }
}
