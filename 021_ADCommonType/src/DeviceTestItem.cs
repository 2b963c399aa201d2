/*
 * Holds one selectable test item: its name, function type, selection and parallel flags, cycle
 * count and period, result, log text, timing and an optional list of customize settings. All four
 * constructors chain to the first one, which sets the shared fields and builds a new settings list
 * from any list passed in. The other constructors then only add the cycle count, the period or the
 * parallel flag. Clone passes the current values through the fullest constructor, so its settings
 * list is rebuilt the same way.
 */
using System.Collections.Generic;

namespace ADCommonType
{
    public class DeviceTestItem
    {
        public string m_OptionName = string.Empty;
        public string m_FunctionType = string.Empty;
        public bool m_SelectStatus = false;
        public bool m_IsSupportParallel = false;
        public bool m_ScriptParallelValue = false;
        public TestExcuteResult m_TestResult = TestExcuteResult.None;
        /// <summary>
        /// Stays at -1 when a constructor without cycleCount and periodSec is used.
        /// </summary>
        public int m_CycleCount = -1;
        public int m_PeriodSec = -1;
        public bool m_IsSupport = true;
        public string m_TestLog = string.Empty;

        /// <summary>
        /// No constructor sets this, so m_strExecutionTime checks it for null.
        /// </summary>
        public ExecutionTime m_ExecutionTime;
        /// <summary>
        /// Stays null until a list is passed to a constructor or CreateCustomizeSettingList runs,
        /// so readers of CustomizeSettingList must handle null.
        /// </summary>
        private List<CustomizeSetting> m_MultiCustomSetting = null;

        /// <summary>
        /// Keeps the last formatted text. When no execution time has been recorded it is returned
        /// unchanged, which is empty at first.
        /// </summary>
        private string _strExecutionTime = string.Empty;
        public string m_strExecutionTime 
        {
            get {
                try
                {
                    if (m_ExecutionTime != null)
                    {
                        if (m_ExecutionTime.m_ExecutionTime.HasValue)
                        {
                            double d = (m_ExecutionTime.m_ExecutionTime != null) ? (double)m_ExecutionTime.m_ExecutionTime : 0.0;

                            System.TimeSpan t = System.TimeSpan.FromSeconds(d);

                            // Uses the TimeSpan components, so 3725 seconds gives 01h:02m:05s.
                            // Hours is the hours-of-day part, so whole days are not shown.
                            _strExecutionTime = string.Format("{0:D2}h:{1:D2}m:{2:D2}s", t.Hours, t.Minutes, t.Seconds);
                        }
                    }
                }
                catch(System.Exception e)
                {
                    LogDebug.Log.e("[DeviceTestItem] Exception => " + e.ToString());
                    _strExecutionTime = "00:00:00";
                }
                return _strExecutionTime;
            }
        }

        public DeviceTestItem(string name, string functionType, bool select, TestExcuteResult result = TestExcuteResult.None,
                              bool isSupport = true, List<CustomizeSetting> customizeSettingList = null)
        {
            m_OptionName = name;
            m_FunctionType = functionType;
            m_SelectStatus = select;
            m_TestResult = result;
            m_IsSupport = isSupport;
            if (customizeSettingList != null)
            {
                m_MultiCustomSetting = new List<CustomizeSetting>();
                foreach (CustomizeSetting customizeSetting in customizeSettingList)
                {
                    // Each entry goes through the CustomizeSetting(CustomizeSetting) constructor
                    // into a new list, so the item does not hold the caller's list object.
                    CustomizeSetting newCustomSetting = new CustomizeSetting(customizeSetting);
                    m_MultiCustomSetting.Add(newCustomSetting);
                }
            }
        }
        public DeviceTestItem(string name, string functionType, bool select, int cycleCount, int periodSec, 
                              TestExcuteResult result = TestExcuteResult.None, bool isSupport = true, 
                              List<CustomizeSetting> customizeSettingList = null) : this(name, functionType, select, result , isSupport, customizeSettingList)
        {
            m_CycleCount = cycleCount;
            m_PeriodSec = periodSec;
        }

        public DeviceTestItem(string name, string functionType, bool select, bool isParallel,
                              TestExcuteResult result = TestExcuteResult.None , bool isSupport = true,
                              List<CustomizeSetting> customizeSettingList = null) : 
                              this(name, functionType, select, result, isSupport, customizeSettingList)
        {
            m_IsSupportParallel = isParallel;
        }

        public DeviceTestItem(string name, string functionType, bool select, bool isParallel, int cycleCount, int periodSec,
                              TestExcuteResult result = TestExcuteResult.None, bool isSupport = true,
                              List<CustomizeSetting> customizeSettingList = null) : 
                              this(name, functionType, select, result, isSupport, customizeSettingList)
        {
            m_CycleCount = cycleCount;
            m_PeriodSec = periodSec;
            m_IsSupportParallel = isParallel;
        }

        /// <summary>
        /// Unlike the constructors, the setter stores the given list itself without building new
        /// entries.
        /// </summary>
        public List<CustomizeSetting> CustomizeSettingList { get { return m_MultiCustomSetting; } set { m_MultiCustomSetting = value; } }

        public void CreateCustomizeSettingList()
        {
            // Leaves an existing list untouched, so repeated calls are harmless.
            if (m_MultiCustomSetting == null)
                m_MultiCustomSetting = new List<CustomizeSetting>();
        }

        /// <summary>
        /// m_ScriptParallelValue is set in an object initializer because no constructor takes it.
        /// m_TestLog and m_ExecutionTime are not passed, so the clone gets their default values.
        /// </summary>
        public DeviceTestItem Clone()
        {
            return new DeviceTestItem(m_OptionName,
                                      m_FunctionType,
                                      m_SelectStatus,
                                      m_IsSupportParallel,
                                      m_CycleCount,
                                      m_PeriodSec,
                                      m_TestResult,
                                      m_IsSupport,
                                      CustomizeSettingList)
            { 
                m_ScriptParallelValue = this.m_ScriptParallelValue
            };
        }
    }
}
