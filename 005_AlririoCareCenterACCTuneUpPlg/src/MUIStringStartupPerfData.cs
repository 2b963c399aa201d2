using System;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Support to get MUI String for CS Plugin.
    /// </summary>
    public class MUIStringStartupPerfData
    {
        #region singleton support
        /// Cached the only instance for this singleton
        private static MUIStringStartupPerfData _pMUIString = null;
        // lock the class
        private static object _pInstanceLock = new object();
        /// <summary>
        /// Double-checked creation: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each creating one. The constructor
        /// is public, so new gives a separate instance with empty strings.
        /// </summary>
        public static MUIStringStartupPerfData Instance
        {
            get
            {
                // Check only one instance at first
                if (_pMUIString == null)
                {
                    // lock for ensure only one instance
                    lock (_pInstanceLock)
                    {
                        if (_pMUIString == null)
                        {
                            _pMUIString = new MUIStringStartupPerfData();
                        }
                    }
                }
                return _pMUIString;
            }
        }
        private static string NAME = "[MUIStringCleanDiskData] ";
        #endregion

        //Filter.cs
        public string VeryHigh = string.Empty;               //ID_WPF_STARTUPPERF_VERY_HIGH=1
        /// <summary>
        /// Each label starts empty and reads as an empty string until assigned. AppImpactShow
        /// returns these per impact level, and the numbers in the trailing comments match the ranks
        /// AppImpactNumber returns, VeryHigh being 1.
        /// </summary>
        public string High = string.Empty;            //ID_WPF_STARTUPPERF_HIGH=2
        public string Medium = string.Empty;           //ID_WPF_STARTUPPERF_MEDIUM=3
        public string Low = string.Empty;           //ID_WPF_STARTUPPERF_LOW=4
        public string None = string.Empty;             //ID_WPF_STARTUPPERF_NONE=5
        public string NotMeasured = string.Empty;        //ID_WPF_STARTUPPERF_NOTMEASURED=6

        //HowItWork.xaml, HowItWork.xaml.cs 
        public string HowItWorkOutline1 = string.Empty;              // { ID_WPF_STARTUPPERF_HOWITWORK_OUTLINE_1,   "Each app has an impact level, as determined by its CPU, disk and startup utilization." },
        /// <summary>
        /// Needs three format arguments; string.Format throws FormatException if fewer are passed.
        /// </summary>
        public string HowItWorkOutline2 = string.Empty;              // { ID_WPF_STARTUPPERF_HOWITWORK_OUTLINE_2,   "Any app that uses more than {0}%, CPU, {1}% disk usage, or {2}% sec of the startup duration has a high startup impact." },contain format
        /// <summary>
        /// Needs one format argument, as does the low priority text below.
        /// </summary>
        public string HowItWorkContentHighPriority = string.Empty;  // { ID_WPF_STARTUPPERF_HOWITWORK_CONTENT_1,   "High utilization apps will load at Startup not at {0} sec and are set high priority."},contain format
        public string HowItWorkContentLowPriority = string.Empty;   //{ ID_WPF_STARTUPPERF_HOWITWORK_CONTENT_2,   "Low utilization apps will load at Startup at {0} sec and are set as low priority." }, contain format
        public string HowItWorkContentDisabled = string.Empty;       // { ID_WPF_STARTUPPERF_HOWITWORK_CONTENT_3,   "Disabeld apps will not load at startup." }, 
        public string HowItWorkRemind = string.Empty;                //  ID_WPF_STARTUPPERF_HOWITWORK_REMIND,        "You can cusomize any apps in the list below, but note that the recommended settings are based on your specific PC and app analysis." }, cotain format
        public string HowItWorkTitleHighPriority = string.Empty;    //  { ID_WPF_STARTUPPERF_HOWITWORK_TITLE_1,     "High Priority" },
        public string HowItWorkTitleLowPriority = string.Empty;      //  { ID_WPF_STARTUPPERF_HOWITWORK_TITLE_2,     "Low Priority"  },        
        public string HowItWorkTitleDisabled = string.Empty;         // { ID_WPF_STARTUPPERF_HOWITWORK_TITLE_3,     "Disabled" },
        public string HowItWorkTitleEnable = string.Empty;           // { ID_WPF_STARTUPPERF_HOWITWORK_TITLE_4,     "Enable" },
        /// <summary>
        /// Constructor.
        /// </summary>
        public MUIStringStartupPerfData()
        {
        }
    }  // public class MUIStringStartupPerfData     
}  // namespace Alririo.CareCenter.ACCTuneUpPlg
