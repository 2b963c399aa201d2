/*
 * Describes one test item a plugin device offers: its name, function type, parallel capability,
 * optional customize settings and owning Device. IsSupport decides availability in two steps. It
 * loads the external config and looks for an inclusion/exclusion entry matching both the device
 * type and this item's name, then combines that result with the device's own IsTestSupport. The
 * lock is static, so IsSupport calls from all items run one at a time around the shared config
 * parser.
 */
using System;
using System.Collections.Generic;
using ADCommonType;
using LogDebug;

namespace DiagnosticPlugin
{
    public class TestItemFromPlugin
    {
        private static object _thisLock = new object();
        private string m_TestItemName = string.Empty;
        private string m_FunctionType = string.Empty;
        private bool m_IsSupportParallel = false;
        /// <summary>
        /// Stays null when no setting is passed; a single setting becomes a one-element list.
        /// </summary>
        private List<CustomizeSetting> m_CustomizeSettingList = null;
        private Device m_Device = null;

        public TestItemFromPlugin(Device device, string testName, string functionType, CustomizeSetting cSetting = null)
        {
            m_TestItemName = testName;
            m_FunctionType = functionType;
            if (cSetting != null)
            {
                m_CustomizeSettingList = new List<CustomizeSetting>();
                m_CustomizeSettingList.Add(cSetting);
            }
            m_Device = device;
        }

        /// <summary>
        /// Chains to the first constructor and then sets the parallel flag, which otherwise stays
        /// false.
        /// </summary>
        public TestItemFromPlugin(Device device, string testName, string functionType, bool isParallel, CustomizeSetting cSetting = null)
            : this(device, testName, functionType, cSetting)
        {
            m_IsSupportParallel = isParallel;
        }

        public bool IsSupportParallel
        {
            get
            {
                return m_IsSupportParallel;
            }
        }

        public List<CustomizeSetting> CustomizeSettingList
        {
            get
            {
                return m_CustomizeSettingList;
            }
        }

        public string GetTestItemName()
        {
            return m_TestItemName;
        }

        public bool IsSupport(Dictionary<SystemInfoKey, string> basicSysInfo)
        {
            // more complex condition check via inclusion and exclusion check and device self check

            lock (_thisLock)
            {
                try
                {
                    Log.i("Tracer 1");
                    // With no matching config entry, checkResult stays true, so support then
                    // depends only on IsTestSupport.
                    bool foundExclusion = false;
                    bool checkResult = true;

                    ExternalConfigParser confiParser = ExternalConfigParser.GetInstance();
                    // The config is loaded again on every call, while the lock is held.
                    confiParser.LoadConfig();
                    {
                        Log.i("Tracer 2 count:" + confiParser.m_InExclusionConfigList.Count);
                        foreach (InExclusionConfig config in confiParser.m_InExclusionConfigList)
                        {
                            if (config.m_DeviceType == m_Device.m_Type)
                            {
                                foreach (BasicTestItem item in config.m_BasicTestItemList)
                                {
                                    if (item.m_TestItemName == this.m_TestItemName)
                                    {
                                        // Only the first entry matching both device type and item
                                        // name counts. The inner break leaves the item loop, and
                                        // foundExclusion then stops the config loop.
                                        foundExclusion = true;
                                        checkResult = m_Device.InExCheckExist(item.m_InExclusion, basicSysInfo);
                                        break;
                                    }
                                }
                            }

                            if (foundExclusion == true)
                            {
                                break;
                            }
                        }

                        Log.i("Tracer 3");
                        // Both checks must pass: an inclusion/exclusion rejection makes the item
                        // unsupported even when the device itself supports the test.
                        return checkResult && m_Device.IsTestSupport(m_TestItemName);
                    }
                }
                catch (Exception e)
                {
                    // Any exception is logged and the item is reported as not supported, never
                    // thrown to the caller.
                    Log.e("[TestItemFromPlugin] IsSupport()", e);
                    return false;
                }
            }
        }

        public string GetFunctionType()
        {
            return this.m_FunctionType;
        }
    }
}
