/*
 * Holds text for a how-it-works section of junk file cleaning: one outline plus a title and a
 * content string each for browser cache, temporary files and recycle bin. The properties are plain
 * settable strings shared through a lazily created singleton. Nothing here fills them, so they
 * stay null until assigned.
 */
namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class MUIStringCleanJunkFileData
    {
        // Instance Pattern 
        private static MUIStringCleanJunkFileData _pMUIString = null;
        private static object _pInstanceLock = new();

        private static string NAME = "[MUIStringCleanDiskData] ";

        /// <summary>
        /// Double-checked locking creates the shared instance only once.
        /// </summary>
        public static MUIStringCleanJunkFileData Instance
        {
            get {
                if (_pMUIString == null) {
                    lock (_pInstanceLock) {
                        if (_pMUIString == null) {
                            _pMUIString = new MUIStringCleanJunkFileData(); 
                        }
                    }
                }
                return _pMUIString;
            }
        }

        public MUIStringCleanJunkFileData() 
        { 
        }

        #region How it work 

        public string HowItWorkOutline { get; set; }
        public string HowItWorkContentBrowser { get; set; }
        public string HowItWorkContentTempFile { get; set; }
        public string HowItWorkContentRecycleBin { get; set; }
        public string HowItWorkTitleBrowser { get; set; }
        public string HowItWorkTitleTempFile { get; set; }
        public string HowItWorkTitleRecycleBin { get; set; }

        #endregion 
    }
}
