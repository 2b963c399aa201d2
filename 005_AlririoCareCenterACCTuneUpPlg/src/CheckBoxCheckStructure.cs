/*
 * Carries three read-only flags for which junk categories to clean: browser cache, temporary files
 * and recycle bin. The values are fixed at construction and exposed only through getters.
 */
namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class CheckBoxCheckStructure
    {
        // Fields
        private bool _bChkRecycle;
        private bool _bChkTempFiles;
        private bool _bChkBrowserCache;

        // Methods
        public CheckBoxCheckStructure(bool chkBrowserCache, bool chkTempFiles, bool chkRecyclebin) 
        {
            // Parameter order is browser cache, temp files, recycle bin, which differs from the
            // field order, so callers must pass the flags in that order.
            this._bChkBrowserCache = chkBrowserCache;
            this._bChkRecycle = chkRecyclebin;
            this._bChkTempFiles = chkTempFiles;
        }// End constructor 

        // Properties
        public bool ChkRecycle
        {
            get {
                return this._bChkRecycle; 
            }
        }

        public bool ChkTempFiles
        {
            get { 
                return this._bChkTempFiles;
            }
        }

        public bool ChkBrowserCache
        {
            get {
                return this._bChkBrowserCache;
            }
        }
    }
}  
