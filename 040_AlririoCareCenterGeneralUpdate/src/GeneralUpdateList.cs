/*
 * Builds the list of update rows shown to the user by matching the machine's hardware, chipset and
 * installed software against driver and software entries. Clear empties the list and rescans the
 * machine into static lists. It must run before the Add methods, because it also creates the
 * category mapping table they read. AddLocalDriverToList seeds rows from a preload log. The two
 * AddToList overloads then compare server entries by version, add rows according to the
 * controller's mode, and replace local rows of the same category. DoubleCheckUpdateItem later
 * re-tests one row against a fresh scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.GeneralUpdate;
using LogDebug;
using PelroRix;


namespace Alririo.CareCenter.GeneralUpdate
{
    /// <summary>
    /// One instance per controller. The scan results are static and so shared by every instance,
    /// while the row list and the ID counter belong to the instance.
    /// </summary>
    public class GeneralUpdateList
    {
        /// <summary>
        /// Hardware found by the last scan. GetHWInfo and IsUpdateDriverItem replace it wholesale,
        /// and every driver match below searches it by HWID substring.
        /// </summary>
        public static List<HWInformation.HardWareInfo> _lhwWareInfo = new List<HWInformation.HardWareInfo>();
        private static List<HWInformation.LocalHWDeviceInfo> _lmatchData = new List<HWInformation.LocalHWDeviceInfo>();
        /// <summary>
        /// Chipset entries received through a ref call. An entry with an empty Version counts as no
        /// chipset driver installed.
        /// </summary>
        private static List<HWInformation.ChipsetInfo> _lChipsetInfo = new List<HWInformation.ChipsetInfo>();
        /// <summary>
        /// Installed software from the last scan, matched by name against software entries in the
        /// software AddToList.
        /// </summary>
        private static List<HWInformation.SoftWareInfo> _lSoftwareInfo = new List<HWInformation.SoftWareInfo>();
        /// <summary>
        /// Returns the live list rather than a copy, so callers see rows as they are added and
        /// removed.
        /// </summary>
        public List<GeneralUpdateItem> m_lListViwerItmes
        {
            get
            {
                return this._lListViwerItmes;
            }
        }
        /// <summary>
        /// Reset to 0 by Clear. Each add path that increments it first gives its row the new value,
        /// so the first such row after Clear gets ID 1.
        /// </summary>
        public int m_iListItemID;

        /// <summary>
        /// Rows for the viewer. The CheckListExisted overloads keep duplicates out by matching on
        /// description and provider.
        /// </summary>
        private List<GeneralUpdateItem> _lListViwerItmes = new List<GeneralUpdateItem>();
        /// <summary>
        /// Read once when the type is initialised. Software entries are kept only when their
        /// Vendor, trimmed, equals this value's text, ignoring case.
        /// </summary>
        private static Brand _Brand = CommLib.GetBrand();
        private GeneralUpdateController _pGeneralUpdateController;
        /// <summary>
        /// Created by GetHWInfo, not by the constructor, so the Add methods fail with a null
        /// reference if Clear has not run first.
        /// </summary>
        private CategoryMappingTable _pcategoryMappingTable;
        /// <summary>
        /// Outcome of comparing an entry against local devices. The Add methods and
        /// IsUpdateDriverItem use it to decide whether a row is offered.
        /// </summary>
        public enum HWDRIVER_STATUS
        {
            /// <summary>
            /// The local version is not lower than the entry's. This is also the result when either
            /// version cannot be parsed.
            /// </summary>
            LatestVersion,
            /// <summary>
            /// The entry's version is higher, or no chipset version could be found at all.
            /// </summary>
            OldVersion,
            /// <summary>
            /// The local driver's provider is empty or Microsoft.
            /// </summary>
            InboxDriver,
            /// <summary>
            /// Set on placeholder rows to show that no vendor driver is installed.
            /// </summary>
            NoInstall,
            /// <summary>
            /// A comparison threw before any other status was set.
            /// </summary>
            Unkown,
            /// <summary>
            /// No local device matched the entry. Entries with this status never produce a row.
            /// </summary>
            None
        }
        private enum SourceType
        {
            Driver,
            Software
        }

        /// <summary>
        /// Keeps the controller so its mode can be read later. No scan happens until Clear is
        /// called.
        /// </summary>
        public GeneralUpdateList(GeneralUpdateController generalUpdateController)
        {
            this._pGeneralUpdateController = generalUpdateController;
        }

        /// <summary>
        /// Empties the rows, resets the ID counter and rescans. Call it before any Add method when
        /// starting a new listing.
        /// </summary>
        public void Clear()
        {
            _lListViwerItmes.Clear();
            this.m_iListItemID = 0;
            this.GetHWInfo();
        }

        /// <summary>
        /// Rescans hardware, chipset and software into the static lists, builds a new category
        /// mapping table, and logs the hardware and chipset entries found. BuildLocalHWInfo returns
        /// a new list that replaces the old one, while the chipset and software calls receive the
        /// just-cleared lists by ref.
        /// </summary>
        private void GetHWInfo()
        {
            // The hardware list is cleared before it is reassigned, so any reference to the old
            // list held elsewhere sees it empty.
            _lhwWareInfo.Clear();
            _lmatchData.Clear();
            _lChipsetInfo.Clear();
            _lSoftwareInfo.Clear();

            _lhwWareInfo = new HWInformation().BuildLocalHWInfo();
            HWInformation.CheckIntelChipset(ref _lChipsetInfo);
            HWInformation.GetSoftwareList(ref _lSoftwareInfo);

            // A new table for each scan. The Add methods walk its m_lCategoryMappingTable in order
            // and take the first rule that fits.
            this._pcategoryMappingTable = new CategoryMappingTable();

            foreach (HWInformation.HardWareInfo hw in GeneralUpdateList._lhwWareInfo)
            {
                Log.i("[GeneralUpdate] GetHWInfo() _lhwWareInfo: HWDescr=" + hw.HWDescr + " Provider=" + hw.Provider + " Version=" + hw.Version + " HWID=" + hw.HWID);
            }

            foreach (HWInformation.ChipsetInfo chip in GeneralUpdateList._lChipsetInfo)
            {
                Log.i("[GeneralUpdate] GetHWInfo() _lChipsetInfo: Provider=" + chip.Provider + " Version=" + chip.Version);
            }
        }

        /// <summary>
        /// Seeds rows from a preload log before server data is considered. It adds chipset rows
        /// first, then, for every logged module, rows for either the devices the module matched or
        /// the devices its category points to. Module rows are typed LocalHW and carry a mapped
        /// category, which is how AddToList(DriverInformation) later finds and removes them.
        /// </summary>
        public void AddLocalDriverToList(PreloadLogInformationStruct.SCLInformation LogInformation)
        {
            // Set once any scanned chipset entry has a version. Only then is the log's own chipset
            // information ignored.
            bool hasChipset = false;

            foreach (HWInformation.ChipsetInfo chip in _lChipsetInfo)
            {
                // The null test runs before the Equals call, so an entry with a null Version is
                // skipped.
                if (chip.Version != null && !chip.Version.Equals(String.Empty))
                {
                    hasChipset = true;

                    // One chipset row per provider: a second entry from the same provider is
                    // dropped, even if its version differs.
                    if (!CheckListExisted(chip))
                    {
                        this.m_iListItemID++;

                        lock (_lListViwerItmes)
                        {
                            // The row reports the installed chipset driver as current. It shows
                            // the local version and carries no file ID, size or URL.
                            GeneralUpdateItem gui = new GeneralUpdateItem()
                            {
                                ItemID = this.m_iListItemID,
                                strFileID = string.Empty,
                                strName = chip.Provider + " Chipset Driver",
                                strDescription = chip.Provider + " Chipset Driver",
                                strVersion = chip.Version,
                                strSize = "0",
                                strProvider = chip.Provider,
                                strCategory = "Chipset",
                                Type = GeneralUpdateItem.SOURCE_TYPE.Driver,
                                strProgress = "0",
                                ProgressState = GeneralUpdateItem.PROGRESS_STATUS.LatestVersion,
                                lHWID = null,
                                strMatchHWID = string.Empty,
                                lSupportedOS = null,
                                strDate = string.Empty,
                                strURL = string.Empty,
                                uTotalBytes = 0,
                                uTransferredBytes = 0,
                                CheckedHWDRiverStatus = HWDRIVER_STATUS.LatestVersion
                            };

                            _lListViwerItmes.Add(gui);
                        }
                    }
                }
            }
            // Fallback when the scan found no versioned chipset: the log's chipset information
            // decides whether a placeholder row is shown.
            if (!hasChipset)
            {
                // A placeholder is added only when the provider is non-empty and the version is
                // anything other than the literal "0".
                if (!(LogInformation.qChipsetInformation.Provider.Equals(string.Empty)) && !(LogInformation.qChipsetInformation.Version.Equals("0")))
                {
                    lock (_lListViwerItmes)
                    {
                        // The placeholder row has an empty version and provider and is marked
                        // NoInstall in both status fields.
                        GeneralUpdateItem gui = new GeneralUpdateItem()
                        {
                            ItemID = this.m_iListItemID,
                            strFileID = string.Empty,
                            strName = "Chipset Driver",
                            strDescription = "Chipset Driver",
                            strVersion = string.Empty,
                            strSize = "0",
                            strProvider = string.Empty,
                            strCategory = "Chipset",
                            Type = GeneralUpdateItem.SOURCE_TYPE.Driver,
                            strProgress = "0",
                            ProgressState = GeneralUpdateItem.PROGRESS_STATUS.NoInstall,
                            lHWID = null,
                            strMatchHWID = string.Empty,
                            lSupportedOS = null,
                            strDate = string.Empty,
                            strURL = string.Empty,
                            uTotalBytes = 0,
                            uTransferredBytes = 0,
                            CheckedHWDRiverStatus = HWDRIVER_STATUS.NoInstall
                        };

                        _lListViwerItmes.Add(gui);
                    }
                }
            }

            // Each module's CheckResult picks one of two paths. Match uses the module's own HWID;
            // any other result falls back to the category mapping table.
            foreach (PreloadLogInformationStruct.ModuleInformation SourceInfo in LogInformation.ModuleList)
            {
                if (SourceInfo.CheckResult.Equals(PreloadLogInformationStruct.ModuleInformation.CHECKRESULT.Match))
                {
                    Log.i("[AddLocalDriverToList] Match");
                    // For a Match module, only the local device whose driver version equals the
                    // module's version (LocalVersion when present, else DrvierVersion) supplies
                    // the HWID used below; a device whose version is empty or malformed is skipped.
                    var findHw = LogInformation.LocalHWList.FindAll(info => info.AllHwareIDs.FindAll(hwid => hwid.IndexOf(SourceInfo.MatchHWID.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).Count > 0);
                    // Stays empty when no qualifying device has an equal version. In that case
                    // this module adds no row.
                    string strlocalHWID = string.Empty;
                    //find local version
                    foreach (PreloadLogInformationStruct.LocalHWInformation hwinfo in findHw)
                    {
                        try
                        {
                            // The default Version 0.0 is either replaced on the next lines or
                            // never used, because a parse failure jumps to the catch.
                            Version verSource = new Version();
                            if (!SourceInfo.LocalVersion.Equals(string.Empty))
                                verSource = new Version(SourceInfo.LocalVersion);
                            else
                                verSource = new Version(SourceInfo.DrvierVersion);

                            Version verLocal = new Version(hwinfo.DriverVersion);
                            if (verSource.CompareTo(verLocal) == 0)
                            {
                                strlocalHWID = hwinfo.HwareID;
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A version that Version cannot parse skips only this device; the
                            // search goes on with the next one.
                            Log.i("[AddLocalDriverToList] version not readable DriverVersion=" + hwinfo.DriverVersion + " ex=" + ex.Message);
                        }
                    }

                    CategoryMappingTable.CategoryRule ctca = new CategoryMappingTable.CategoryRule();
                    bool findRule = false;

                    // The first fitting rule wins. A rule fits when one of its MappingKeywords
                    // occurs in the category with spaces removed on both sides. For example,
                    // keyword "Card Reader" fits category "CardReader Driver" because
                    // "CardReaderDriver" contains "CardReader". An ExcludeKeywords entry that
                    // occurs in the category as written rules the rule out.
                    foreach (CategoryMappingTable.CategoryRule ctr in this._pcategoryMappingTable.m_lCategoryMappingTable)
                    {
                        if (ctr.MappingKeywords.FindAll(item => SourceInfo.Category.Replace(" ", "").IndexOf(item.Replace(" ", ""), StringComparison.OrdinalIgnoreCase) >= 0).Count > 0)
                        {
                            if (ctr.ExcludeKeywords != null)
                            {
                                // An excluded rule does not end the search; the loop moves on to
                                // the next rule.
                                if (ctr.ExcludeKeywords.FindAll(item => SourceInfo.Category.IndexOf(item, StringComparison.OrdinalIgnoreCase) >= 0).Count > 0) continue;
                            }
                            ctca = ctr;
                            findRule = true;
                            break;
                        }
                    }

                    if (!strlocalHWID.Equals(string.Empty))
                    {
                        // Live hardware is searched by substring, so every scanned device whose
                        // HWID contains the chosen ID gets its own row.
                        foreach(HWInformation.HardWareInfo info in _lhwWareInfo.FindAll(info => info.HWID.IndexOf(strlocalHWID.Trim(), StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            HWInformation.HardWareInfo item=info;

                            // A device already listed under the same description and provider is
                            // skipped, whatever its version.
                            if (!CheckListExisted(item))
                            {
                                string strCategory=SourceInfo.Category;

                                // The mapped category replaces the module's own, so AddToList can
                                // later find and remove these rows by the rule's Category.
                                if (findRule) strCategory = ctca.Category;

                                this.m_iListItemID++;

                                lock (_lListViwerItmes)
                                {
                                    // LocalHW rows show the installed version as current. They
                                    // carry the device's own HWIDs, and the chosen ID goes in
                                    // strMatchHWID.
                                    GeneralUpdateItem gui = new GeneralUpdateItem()
                                    {
                                        ItemID = this.m_iListItemID,
                                        strFileID = string.Empty,
                                        strName = item.HWDescr,
                                        strDescription = item.HWDescr,
                                        strVersion = item.Version,
                                        strSize = "0",
                                        strProvider = item.Provider,
                                        strCategory = strCategory,
                                        Type = GeneralUpdateItem.SOURCE_TYPE.LocalHW,
                                        strProgress = "0",
                                        ProgressState = GeneralUpdateItem.PROGRESS_STATUS.LatestVersion,
                                        lHWID = item.WMIInformation.HWIDs,
                                        strMatchHWID = strlocalHWID,
                                        lSupportedOS = null,
                                        strDate = string.Empty,
                                        strURL = string.Empty,
                                        uTotalBytes = 0,
                                        uTransferredBytes = 0,
                                        CheckedHWDRiverStatus = HWDRIVER_STATUS.LatestVersion
                                    };

                                    _lListViwerItmes.Add(gui);
                                }
                            }
                        }
                    }
                }
                else
                {
                    Log.i("[AddLocalDriverToList] Not Match");
                    // Same first-fit rule search as on the Match path, with each keyword count
                    // logged.
                    CategoryMappingTable.CategoryRule ctca = new CategoryMappingTable.CategoryRule();
                    bool findRule = false;

                    foreach (CategoryMappingTable.CategoryRule ctr in this._pcategoryMappingTable.m_lCategoryMappingTable)
                    {
                        List<string> findkeyword = ctr.MappingKeywords.FindAll(item => SourceInfo.Category.Replace(" ", "").IndexOf(item.Replace(" ", ""), StringComparison.OrdinalIgnoreCase) >= 0);

                        Log.i("[AddLocalDriverToList] findkeyword.Count=" + findkeyword.Count);
                        if (findkeyword.Count > 0)
                        {
                            if (ctr.ExcludeKeywords != null)
                            {
                                List<string> findExkeyword = ctr.ExcludeKeywords.FindAll(item => SourceInfo.Category.IndexOf(item, StringComparison.OrdinalIgnoreCase) >= 0);

                                Log.i("[AddLocalDriverToList] findExkeyword.Count=" + findExkeyword.Count);
                                if (findExkeyword.Count > 0) continue;
                            }

                            ctca = ctr;
                            findRule = true;
                            break;
                        }
                    }

                    // Without a fitting rule, a non-matching module adds nothing.
                    if (findRule)
                    {
                        // A working copy of the logged devices, narrowed by the rule's filters in
                        // turn.
                        List<PreloadLogInformationStruct.LocalHWInformation> listhw = new List<PreloadLogInformationStruct.LocalHWInformation>();
                        listhw.AddRange(LogInformation.LocalHWList);

                        // SystemClass keeps devices whose class equals any listed class, ignoring
                        // case. A null list keeps every device; an empty list keeps none.
                        if (ctca.SystemClass != null)
                        {
                            Log.i("[AddLocalDriverToList] SystemClass");
                            List<PreloadLogInformationStruct.LocalHWInformation> tmphw = new List<PreloadLogInformationStruct.LocalHWInformation>();
                            foreach (string systemClass in ctca.SystemClass)
                            {

                                var finditems = listhw.FindAll(hw => hw.HwareClass.Equals(systemClass, StringComparison.OrdinalIgnoreCase));
                                tmphw.AddRange(finditems);
                            }
                            listhw.Clear();
                            listhw.AddRange(tmphw);
                        }

                        // LookDescription then narrows the class-filter result to devices whose
                        // description contains any listed text. A device matching two texts is
                        // kept twice, but CheckListExisted stops a second row.
                        if (ctca.LookDescription != null)
                        {
                            Log.i("[AddLocalDriverToList] LookDescription");
                            List<PreloadLogInformationStruct.LocalHWInformation> tmphw = new List<PreloadLogInformationStruct.LocalHWInformation>();

                            foreach (string lookDec in ctca.LookDescription)
                            {
                                var finditems = listhw.FindAll(hw => hw.HwareDescription.IndexOf(lookDec, StringComparison.OrdinalIgnoreCase) > -1);
                                tmphw.AddRange(finditems);
                            }
                            listhw.Clear();
                            listhw.AddRange(tmphw);

                        }

                        foreach (PreloadLogInformationStruct.LocalHWInformation hwinfom in listhw)
                        {
                            string strlocalHWID = hwinfom.HwareID;
                            Log.i("[AddLocalDriverToList] LocalHWInformation strlocalHWID=" + strlocalHWID);

                            // Logged devices without an ID are skipped.
                            if (!strlocalHWID.Equals(string.Empty))
                            {
                                // Live hardware whose HWID contains the logged ID, by
                                // case-insensitive substring.
                                var findHw = _lhwWareInfo.FindAll(info => info.HWID.IndexOf(strlocalHWID.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);

                                // Each filter ID keeps the devices whose DeviceID lacks it, and
                                // the kept sets are joined. With filters A and B, a device
                                // containing A but not B survives through B, while a device
                                // lacking both appears twice.
                                if (ctca.FilterDeviceIDs != null)
                                {
                                    Log.i("[AddLocalDriverToList] LocalHWInformation FilterDeviceIDs");
                                    List<HWInformation.HardWareInfo> tmphw = new List<HWInformation.HardWareInfo>();
                                    foreach (string filterDeviceID in ctca.FilterDeviceIDs)
                                    {
                                        var finditems = findHw.FindAll(hw => hw.WMIInformation.DeviceID.IndexOf(filterDeviceID, StringComparison.OrdinalIgnoreCase) == -1);
                                        tmphw.AddRange(finditems);
                                    }
                                    findHw.Clear();
                                    findHw.AddRange(tmphw);
                                }

                                // The manufacturer filter works the same way, applied to the
                                // result of the DeviceID filter.
                                if (ctca.FilterManufacturer != null)
                                {
                                    Log.i("[AddLocalDriverToList] LocalHWInformation FilterManufacturer");
                                    List<HWInformation.HardWareInfo> tmphw = new List<HWInformation.HardWareInfo>();
                                    foreach (string filterMF in ctca.FilterManufacturer)
                                    {
                                        var finditems = findHw.FindAll(hw => hw.WMIInformation.Manufacturer.IndexOf(filterMF, StringComparison.OrdinalIgnoreCase) == -1);
                                        tmphw.AddRange(finditems);
                                    }
                                    findHw.Clear();
                                    findHw.AddRange(tmphw);
                                }



                                foreach (HWInformation.HardWareInfo info2 in findHw)
                                {
                                    HWInformation.HardWareInfo item = info2;
                                    Log.i("[AddLocalDriverToList] HardWareInfo HWDescr=" + item.HWDescr + " HWID=" + item.HWID);

                                    // Repeats from the filters are dropped here, because the first
                                    // copy is already listed under the same description and
                                    // provider.
                                    if (!CheckListExisted(item))
                                    {
                                        this.m_iListItemID++;

                                        lock (_lListViwerItmes)
                                        {
                                            GeneralUpdateItem gui = new GeneralUpdateItem()
                                            {
                                                ItemID = this.m_iListItemID,
                                                strFileID = string.Empty,
                                                strName = item.HWDescr,
                                                strDescription = item.HWDescr,
                                                strVersion = item.Version,
                                                strSize = "0",
                                                strProvider = item.Provider,
                                                strCategory = ctca.Category,
                                                Type = GeneralUpdateItem.SOURCE_TYPE.LocalHW,
                                                strProgress = "0",
                                                ProgressState = GeneralUpdateItem.PROGRESS_STATUS.LatestVersion,
                                                lHWID = item.WMIInformation.HWIDs,
                                                strMatchHWID = strlocalHWID,
                                                lSupportedOS = null,
                                                strDate = string.Empty,
                                                strURL = string.Empty,
                                                uTotalBytes = 0,
                                                uTransferredBytes = 0,
                                                CheckedHWDRiverStatus = HWDRIVER_STATUS.LatestVersion
                                            };

                                            // A Microsoft-provided driver is shown as NoInstall
                                            // instead of current; other providers stay
                                            // LatestVersion.
                                            if (item.Provider.Equals("Microsoft", StringComparison.OrdinalIgnoreCase))
                                            {
                                                gui.ProgressState = GeneralUpdateItem.PROGRESS_STATUS.NoInstall;
                                                gui.CheckedHWDRiverStatus = HWDRIVER_STATUS.NoInstall;
                                            }

                                            Log.i("[AddLocalDriverToList] HardWareInfo Add to list");
                                            _lListViwerItmes.Add(gui);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Adds server driver entries. For each entry it walks the HWIDs until one yields a
        /// definite status, then applies the controller's mode to decide whether to list the entry.
        /// Whenever some device matched, it first removes the LocalHW rows that share the entry's
        /// mapped category. An exception inside one entry is logged, and only that entry is lost.
        /// </summary>
        public void AddToList(List<DriverInformation> lSources)
        {
            if (lSources == null) return;
            Log.i("[GeneralUpdateList] AddToList(DriverInformation) " + this._pGeneralUpdateController.m_qMode);
            foreach (DriverInformation SourceInfo in lSources)
            {
                try
                {
                    HWDRIVER_STATUS qStatusResult = HWDRIVER_STATUS.None;
                    string strlocalHWID = string.Empty;
                    string strLocalVersion = string.Empty;
                    Log.i("[GeneralUpdateList] AddToList(DriverInformation) ==== SourceInfo.Name=" + SourceInfo.Name + " SourceInfo.Category=" + SourceInfo.Category);
                    // An entry without HWIDs cannot be matched and is skipped.
                    if (SourceInfo.lHWID == null)
                    {
                        Log.i("[GeneralUpdateList] AddToList(DriverInformation) SourceInfo.lHWID=null");
                        continue;
                    }

                    Log.i("[GeneralUpdateList] AddToList(DriverInformation) SourceInfo.lHWID.count=" + SourceInfo.lHWID.Count);
                    foreach (string strHWID in SourceInfo.lHWID)
                    {
                        // Reset for each HWID so a failed attempt leaves no ID or version behind
                        // for the row.
                        strlocalHWID = string.Empty;
                        strLocalVersion = string.Empty;
                        Log.i("[GeneralUpdateList] AddToList(DriverInformation) strHWID=" + strHWID + " SourceInfo.Category=" + SourceInfo.Category + " _lhwWareInfo.Count=" + _lhwWareInfo.Count);
                        // Empty HWIDs are skipped, since an empty string would match every device
                        // by substring.
                        if (!(strHWID != string.Empty)) continue;
                        List<HWInformation.HardWareInfo> lFindItems = _lhwWareInfo.FindAll(info => info.HWID.IndexOf(strHWID.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
                        Log.i("[GeneralUpdateList] AddToList(DriverInformation) lFindItems.count=" + lFindItems.Count);
                        // Chipset entries are judged by chipset versions instead of device
                        // versions, but only when this HWID matched some live device.
                        if (SourceInfo.Category.IndexOf("Chipset", StringComparison.OrdinalIgnoreCase) >= 0 && lFindItems.Count != 0)
                        {
                            Log.i("[GeneralUpdateList] AddToList(DriverInformation) _lChipsetInfo.count=" + _lChipsetInfo.Count);
                            // No chipset information at all counts as OldVersion, so the entry
                            // will be offered.
                            if (_lChipsetInfo.Count == 0)
                            {
                                qStatusResult = HWDRIVER_STATUS.OldVersion;
                            }
                            else
                            {
                                bool noDeviceVersion = true;
                                // Entries with an empty version are skipped. The loop stops at the
                                // first one that gives OldVersion or LatestVersion; InboxDriver or
                                // Unkown lets later entries be tried.
                                foreach (HWInformation.ChipsetInfo chipsetInfo in _lChipsetInfo)
                                {
                                    if (!chipsetInfo.Version.Equals(string.Empty, StringComparison.OrdinalIgnoreCase))
                                    {
                                        noDeviceVersion = false;
                                        {
                                            Log.i("[GeneralUpdateList] AddToList(DriverInformation) chipsetInfo.Provider=" + chipsetInfo.Provider + " chipsetInfo.Version=" + chipsetInfo.Version);
                                            qStatusResult = CheckingSourceVersion(SourceInfo, chipsetInfo, ref strLocalVersion);
                                        }
                                        if (qStatusResult.Equals(HWDRIVER_STATUS.OldVersion) || qStatusResult.Equals(HWDRIVER_STATUS.LatestVersion))
                                        {
                                            break;
                                        }
                                    }
                                }
                                // If every chipset entry was empty, nothing is installed, and that
                                // is treated as OldVersion.
                                if (noDeviceVersion) qStatusResult = HWDRIVER_STATUS.OldVersion;
                            }
                            // Without a definite result the next HWID is tried. Otherwise this
                            // HWID is the match and the HWID loop ends.
                            if (!qStatusResult.Equals(HWDRIVER_STATUS.OldVersion) && !qStatusResult.Equals(HWDRIVER_STATUS.LatestVersion))
                                continue;
                            strlocalHWID = strHWID;
                            break;
                        }
                        // Non-chipset entries, and chipset entries whose HWID found no device, are
                        // judged against the devices found. With no devices this returns None and
                        // the next HWID is tried.
                        qStatusResult = CheckingSourceVersion(SourceInfo, lFindItems, ref strLocalVersion);

                        // InboxDriver, Unkown and None keep the search going. After the loop, the
                        // last HWID's status remains, and strlocalHWID stays empty.
                        if (qStatusResult.Equals(HWDRIVER_STATUS.OldVersion) || qStatusResult.Equals(HWDRIVER_STATUS.LatestVersion))
                        {
                            strlocalHWID = strHWID;
                            break;
                        }
                    }
                    Log.i("[GeneralUpdateList] AddToList(DriverInformation) Name:" + SourceInfo.Name +
                        " Version:" + SourceInfo.Version +
                        " Category:" + SourceInfo.Category +
                        " qResult=" + qStatusResult);
                    bool result = false;
                    // GerneralUpdate and OnlyDriverForGerneralUpdate list only OldVersion or
                    // InboxDriver. DriverListByServer lists every matched entry. Any other mode
                    // lists none.
                    switch (_pGeneralUpdateController.m_qMode)
                    {
                        case GeneralUpdateController.Mode.GerneralUpdate:
                            if (qStatusResult.Equals(HWDRIVER_STATUS.OldVersion) || qStatusResult.Equals(HWDRIVER_STATUS.InboxDriver))
                                result = true;
                            break;
                        case GeneralUpdateController.Mode.DriverListByServer:
                            result = true;
                            break;
                        case GeneralUpdateController.Mode.OnlyDriverForGerneralUpdate:
                            if (qStatusResult.Equals(HWDRIVER_STATUS.OldVersion) || qStatusResult.Equals(HWDRIVER_STATUS.InboxDriver))
                                result = true;
                            break;
						default:
							break;
                    }
                    // Any status other than None removes the local rows of this entry's category
                    // below, even when the entry itself is not listed.
                    if (!qStatusResult.Equals(HWDRIVER_STATUS.None))
                    {
                        CategoryMappingTable.CategoryRule ctca = new CategoryMappingTable.CategoryRule();                      
                        bool findRule = false;

                        // Same first-fit rule search as in AddLocalDriverToList, so a driver maps
                        // to the same Category as the LocalHW rows made from that rule.
                        foreach (CategoryMappingTable.CategoryRule ctr in this._pcategoryMappingTable.m_lCategoryMappingTable)
                        {
                            if (ctr.MappingKeywords.FindAll(item => SourceInfo.Category.Replace(" ", "").IndexOf(item.Replace(" ", ""), StringComparison.OrdinalIgnoreCase) >= 0).Count > 0)
                            {
                                if (ctr.ExcludeKeywords != null)
                                {
                                    if (ctr.ExcludeKeywords.FindAll(item => SourceInfo.Category.IndexOf(item, StringComparison.OrdinalIgnoreCase) >= 0).Count > 0) continue;
                                }

                                ctca = ctr;
                                findRule = true;
                                break;
                            }
                        }

                        if (findRule)
                        {
                            lock (this._lListViwerItmes)
                            {
                                // FindAll returns a new list, so removing from the row list while
                                // walking it does not disturb the loop. Only LocalHW rows of the
                                // rule's category are removed; driver and software rows stay.
                                foreach (GeneralUpdateItem item in _lListViwerItmes.FindAll(item => item.Type.Equals(GeneralUpdateItem.SOURCE_TYPE.LocalHW) && item.strCategory.Equals(ctca.Category, StringComparison.OrdinalIgnoreCase)))
                                {
                                    _lListViwerItmes.Remove(item);
                                }
                            }
                        }


                        // CheckListExisted may also remove older rows with the same description
                        // and vendor, so a newer entry takes their place.
                        if (result && !this.CheckListExisted(SourceInfo))
                        {
                            this.m_iListItemID++;
                            lock (_lListViwerItmes)
                            {
                                // Size is multiplied by 1024 for uTotalBytes, so Size "2048" gives
                                // 2097152. A Size that is not a whole number makes Convert throw;
                                // the catch below logs it and the entry is dropped.
                                GeneralUpdateItem gui = new GeneralUpdateItem()
                                {
                                    ItemID = this.m_iListItemID,
                                    strFileID = SourceInfo.FileID,
                                    strName = SourceInfo.Name,
                                    strDescription = SourceInfo.Description,
                                    strVersion = SourceInfo.Version,
                                    strSize = SourceInfo.Size,
                                    strProvider = SourceInfo.Vendor,
                                    strCategory = SourceInfo.Category,
                                    Type = GeneralUpdateItem.SOURCE_TYPE.Driver,
                                    strProgress = "0",
                                    ProgressState = GeneralUpdateItem.PROGRESS_STATUS.UNKNOWN,
                                    lHWID = SourceInfo.lHWID,
                                    strMatchHWID = strlocalHWID,
                                    lSupportedOS = SourceInfo.SupportedOS,
                                    strDate = SourceInfo.Date,
                                    strURL = SourceInfo.Path,
                                    uTotalBytes = Convert.ToUInt64(SourceInfo.Size) * 1024,
                                    uTransferredBytes = 0,
                                    CheckedHWDRiverStatus = qStatusResult
                                };

                                // A current driver, which only DriverListByServer mode lists,
                                // shows the installed version instead of the server's.
                                if (qStatusResult.Equals(HWDRIVER_STATUS.LatestVersion))
                                {
                                    gui.strVersion = strLocalVersion;
                                    gui.ProgressState = GeneralUpdateItem.PROGRESS_STATUS.LatestVersion;
                                }

                                _lListViwerItmes.Add(gui);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.e("[GeneralUpdateList] AddToList(DriverInformation) ex=" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Adds server software entries of the machine's brand. Each entry is looked up among
        /// installed software by name. It is judged OldVersion when an installed copy is older, or
        /// when no copy is installed and it is not yet listed, and LatestVersion otherwise. The
        /// controller's mode then decides whether it is listed.
        /// </summary>
        public void AddToList(List<SoftwareInformation> lSources)
        {
            if (lSources == null) return;
            Log.i("[GeneralUpdateList] AddToList(SoftwareInformation) " + this._pGeneralUpdateController.m_qMode);
            Log.i("[GeneralUpdateList] AddToList(SoftwareInformation) lSources.Count=" + lSources.Count);

            foreach (SoftwareInformation SourceInfo in lSources)
            {
                bool result = false;
                // Description must be set, and Vendor, trimmed, must equal the brand text ignoring
                // case; any other entry is passed over.
                if (SourceInfo.Description != null && SourceInfo.Vendor.Trim().Equals(_Brand.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    Log.i("[GeneralUpdateList] SourceInfo.Description=" + SourceInfo.Description + " Version=" + SourceInfo.Version);
                    // First lookup: the entry's Category against installed AppNames, containment
                    // in either direction.
                    List<HWInformation.SoftWareInfo> lFindItems = _lSoftwareInfo.FindAll(info => FindTwoString(SourceInfo.Category, info.AppName));
                    Log.i("[GeneralUpdateList] lFindItems.Count=" + lFindItems.Count);

                    if (lFindItems.Count == 0)
                    {
                        // Second lookup, only if the first found nothing: installed AppNames
                        // against the entry's Description.
                        lFindItems = _lSoftwareInfo.FindAll(info => FindTwoString(info.AppName, SourceInfo.Description));
                        Log.i("[GeneralUpdateList] 2nd lFindItems.Count=" + lFindItems.Count);
                    }

                    if (lFindItems.Count == 0)
                    {
                        // Not installed: the entry is offered unless the same description and
                        // vendor are already listed at an equal or higher version.
                        result = !CheckListExisted(SourceInfo);
                    }
                    else
                    {
                        // Installed: the entry is offered only if some installed copy is older
                        // than the entry.
                        result = CheckingSourceVersion(SourceInfo, lFindItems);
                    }

                    HWDRIVER_STATUS qStatusResult = HWDRIVER_STATUS.None;
                    if (result)
                    {
                        qStatusResult = HWDRIVER_STATUS.OldVersion;
                    }
                    else
                    {
                        qStatusResult = HWDRIVER_STATUS.LatestVersion;
                    }

                    Log.i("[GeneralUpdateList] result=" + result.ToString() + " m_qMode=" + this._pGeneralUpdateController.m_qMode + " qStatusResult=" + qStatusResult);
                    // From here result holds only the mode decision; the version outcome is kept
                    // in qStatusResult.
                    result = false;
                    // Only GerneralUpdate and OnlySoftwareForGerneralUpdate list software, and
                    // only entries judged OldVersion. qStatusResult is never InboxDriver here.
                    switch (_pGeneralUpdateController.m_qMode)
                    {
                        case GeneralUpdateController.Mode.GerneralUpdate:
                            if (qStatusResult.Equals(HWDRIVER_STATUS.OldVersion) || qStatusResult.Equals(HWDRIVER_STATUS.InboxDriver))
                                result = true;
                            break;
                        case GeneralUpdateController.Mode.OnlySoftwareForGerneralUpdate:
                            if (qStatusResult.Equals(HWDRIVER_STATUS.OldVersion) || qStatusResult.Equals(HWDRIVER_STATUS.InboxDriver))
                                result = true;
                            break;
						default:
							break;
                    }

                    // CheckListExisted returns false only when every listed row with this
                    // description and vendor had a lower version and has been removed.
                    if (result && !this.CheckListExisted(SourceInfo))
                    {
                        this.m_iListItemID++;
                        lock (_lListViwerItmes)
                        {
                            GeneralUpdateItem gui = new GeneralUpdateItem()
                            {
                                ItemID = this.m_iListItemID,
                                strFileID = SourceInfo.FileID,
                                strName = SourceInfo.Name,
                                strDescription = SourceInfo.Description,
                                strVersion = SourceInfo.Version,
                                strSize = SourceInfo.Size,
                                strProvider = SourceInfo.Vendor,
                                strCategory = SourceInfo.Category,
                                Type = GeneralUpdateItem.SOURCE_TYPE.Software,
                                strProgress = "0",
                                ProgressState = GeneralUpdateItem.PROGRESS_STATUS.UNKNOWN,
                                lHWID = SourceInfo.lHWID,
                                strMatchHWID = string.Empty,
                                lSupportedOS = SourceInfo.SupportedOS,
                                strDate = SourceInfo.Date,
                                strURL = SourceInfo.Path,
                                uTotalBytes = Convert.ToUInt64(SourceInfo.Size) * 1024,
                                uTransferredBytes = 0,
                                CheckedHWDRiverStatus = qStatusResult
                            };
                            if (qStatusResult.Equals(HWDRIVER_STATUS.LatestVersion))
                            {
                                gui.ProgressState = GeneralUpdateItem.PROGRESS_STATUS.LatestVersion;
                            }
                            _lListViwerItmes.Add(gui);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// True when either string contains the other, tested first after trimming and then with
        /// all spaces removed, ignoring case. For example, "Audio Tool" and "AudioTool Pro" fail
        /// both trimmed tests but pass the last, because "AudioToolPro" contains "AudioTool". An
        /// empty string is contained in any string, so it always matches.
        /// </summary>
        private bool FindTwoString(string strFirst, string strSecond)
        {
            if (strFirst.Trim().IndexOf(strSecond.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (strFirst.Replace(" ", "").IndexOf(strSecond.Replace(" ", ""), StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (strSecond.Trim().IndexOf(strFirst.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (strSecond.Replace(" ", "").IndexOf(strFirst.Replace(" ", ""), StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            return false;
        }

        /// <summary>
        /// Judges a driver entry against the matching devices in list order. Devices with an empty
        /// or Microsoft provider set InboxDriver and are passed over, and devices without a version
        /// are passed over too. The first remaining device decides OldVersion (entry newer) or
        /// LatestVersion and stores its version in LocalHWVersion. An empty list gives None; an
        /// exception gives Unkown unless InboxDriver was already set.
        /// </summary>
        private static HWDRIVER_STATUS CheckingSourceVersion(DriverInformation SourceInfo, List<HWInformation.HardWareInfo> lLocalItems, ref string LocalHWVersion)
        {
            HWDRIVER_STATUS result = HWDRIVER_STATUS.None;

            Log.i("GeneralUpdate.GeneralUpdateList::CheckingSourceVersion()Driver lLocalItems.count=" + lLocalItems.Count);
            foreach (HWInformation.HardWareInfo localHWInfo in 
                lLocalItems)
            {
                try
                {
                    Log.i("GeneralUpdate.GeneralUpdateList::CheckingSourceVersion()Driver XML Vendor = " + SourceInfo.Vendor + " == LocalHW Vendor = " + localHWInfo.Provider + " => " + localHWInfo.Provider.IndexOf(SourceInfo.Vendor.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (localHWInfo.Provider.Equals(string.Empty) || localHWInfo.Provider.Trim().Equals("Microsoft", StringComparison.OrdinalIgnoreCase))
                    {
                        result = HWDRIVER_STATUS.InboxDriver;
                        continue;
                    }
                    Log.i("GeneralUpdate.GeneralUpdateList::CheckingSourceVersion()Driver XML Source " + SourceInfo.Version + " == LocalHW Source " + localHWInfo.Version);
                    if (localHWInfo.Version.Equals(string.Empty, StringComparison.OrdinalIgnoreCase)) continue;
                    // An unparsable version on either side gives LatestVersion, because
                    // VersionComparing returns false in that case.
                    if (GeneralUpdateList.VersionComparing(SourceInfo.Version, localHWInfo.Version))
                    {
                        LocalHWVersion = localHWInfo.Version;
                        return HWDRIVER_STATUS.OldVersion;
                    }
                    LocalHWVersion = localHWInfo.Version;
                    return HWDRIVER_STATUS.LatestVersion;
                }
                catch
                {
                    Log.i("GeneralUpdate.GeneralUpdateList::CheckingSourceVersion() XML Vendor = " + SourceInfo.FileID);
                    Log.i("GeneralUpdate.GeneralUpdateList::CheckingSourceVersion() XML Vendor = " + localHWInfo.HWDescr);
                    if (result.Equals(HWDRIVER_STATUS.None))
                        result = HWDRIVER_STATUS.Unkown;
                }
            }
            Log.i("GeneralUpdate.GeneralUpdateList::CheckingSourceVersion() Driver checked resulr = " + result.ToString());
            return result;
        }

        /// <summary>
        /// Checks a single chipset entry. An empty or Microsoft provider gives InboxDriver.
        /// Otherwise the result is OldVersion when the entry's version is higher and LatestVersion
        /// when it is not, with the chipset version stored in LocalVersion. Only an exception gives
        /// Unkown; callers skip empty chipset versions before calling.
        /// </summary>
        private static HWDRIVER_STATUS CheckingSourceVersion(DriverInformation SourceInfo, HWInformation.ChipsetInfo pChipsetInfo, ref string LocalVersion)
        {
            try
            {
                Log.i("GeneralUpdate.GeneralUpdateList::CheckingSourceVersion()Chipset XML Source " + SourceInfo.Vendor + " == LocalChipset Source " + pChipsetInfo.Provider);
                if (pChipsetInfo.Provider.Equals(string.Empty) || pChipsetInfo.Provider.Trim().Equals("Microsoft", StringComparison.OrdinalIgnoreCase))
                {
                    return HWDRIVER_STATUS.InboxDriver;
                }
                Log.i("GeneralUpdate.GeneralUpdateList::CheckingSourceVersion()Chipset XML Source " + SourceInfo.Version + " == LocalChipset Source " + pChipsetInfo.Version);
                if (GeneralUpdateList.VersionComparing(SourceInfo.Version, pChipsetInfo.Version))
                {
                    LocalVersion = pChipsetInfo.Version;
                    return HWDRIVER_STATUS.OldVersion;
                }
                LocalVersion = pChipsetInfo.Version;
                return HWDRIVER_STATUS.LatestVersion;
            }
            catch
            {
                Log.i("GeneralUpdate.GeneralUpdateList::CheckingSourceVersion() XML Vendor = " + SourceInfo.FileID);
            }
            return HWDRIVER_STATUS.Unkown;
        }

        /// <summary>
        /// True when some installed copy has a lower version than the entry and the entry is not
        /// already listed at an equal or higher version. Installed copies with unparsable versions
        /// never count.
        /// </summary>
        private bool CheckingSourceVersion(SoftwareInformation SourceInfo, List<HWInformation.SoftWareInfo> lLocalItems)
        {
            Log.i("GeneralUpdate.GeneralUpdateList::CheckingSourceVersion()Software XML Source" + SourceInfo.Vendor);
            foreach (HWInformation.SoftWareInfo findSWInfo in lLocalItems)
            {
                if (GeneralUpdateList.VersionComparing(SourceInfo.Version, findSWInfo.Version))
                {
                    Log.i("\tGeneralUpdate.GeneralUpdateList::CheckingSourceVersion()Software findSWInfo.Version=" + findSWInfo.Version);
                    if (!CheckListExisted(SourceInfo))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only when both strings parse as System.Version and the source is strictly higher;
        /// equal, lower or unparsable gives false. For example, "10.1.2" against "10.1.1" gives
        /// true, while "10.1" against "10.1.0" gives false, because the missing build is -1 and
        /// sorts below 0.
        /// </summary>
        static private bool VersionComparing(string strSourceVersion, string strLocalVersion)
        {
            try
            {
                Version verSource = new Version(strSourceVersion);
                Version VerLocal = new Version(strLocalVersion);

                int result = verSource.CompareTo(VerLocal);
                if (result > 0) return true; else return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Finds rows with the same description and provider as the entry. Rows the entry outranks
        /// by version are removed, and the first row that is not outranked makes the method return
        /// true at once. False means none of the found rows remained.
        /// </summary>
        private bool CheckListExisted(DriverInformation SourceInfo)
        {
            List<GeneralUpdateItem> lExists = this.m_lListViwerItmes.FindAll(item => item.strDescription.Equals(SourceInfo.Description, StringComparison.OrdinalIgnoreCase) && item.strProvider.Equals(SourceInfo.Vendor, StringComparison.OrdinalIgnoreCase));
            Log.i("GeneralUpdate.GeneralUpdateList::CheckListExisted()SourceInfo Description=" + SourceInfo.Description + " Vender=" + SourceInfo.Vendor + " | Find Count:" + lExists.Count.ToString());
            if (lExists.Count > 0)
            {
                foreach (GeneralUpdateItem item in lExists)
                {
                    Log.i("GeneralUpdate.GeneralUpdateList::CheckListExisted()Find item Description=" + item.strDescription + " Vender=" + item.strProvider);
                    if (VersionComparing(SourceInfo.Version, item.strVersion))
                    {
                        // Removing from the row list does not disturb the loop, which walks the
                        // separate list FindAll returned.
                        m_lListViwerItmes.Remove(item);
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule as the driver overload, matched on the software entry's Description and
        /// Vendor.
        /// </summary>
        private bool CheckListExisted(SoftwareInformation SourceInfo)
        {
            List<GeneralUpdateItem> lExists = this.m_lListViwerItmes.FindAll(item => item.strDescription.Equals(SourceInfo.Description, StringComparison.OrdinalIgnoreCase) && item.strProvider.Equals(SourceInfo.Vendor, StringComparison.OrdinalIgnoreCase));
            Log.i("[GeneralUpdateList] CheckListExisted SourceInfo.Description=" + SourceInfo.Description + " lExists.Count=" + lExists.Count);
            if (lExists.Count > 0)
            {
                foreach (GeneralUpdateItem item in lExists)
                {
                    bool result=VersionComparing(SourceInfo.Version, item.strVersion);
                    Log.i("[GeneralUpdateList] CheckListExisted SourceInfo.Version=" + SourceInfo.Version + " item.strVersion=" + item.strVersion + " result"+result.ToString());
                    if (result)
                    {
                        m_lListViwerItmes.Remove(item);
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hardware rows match on description and provider only. Version plays no part, so a device
        /// already listed is never added again.
        /// </summary>
        private bool CheckListExisted(HWInformation.HardWareInfo hw)
        {
            var items = m_lListViwerItmes.FindAll(item => item.strDescription.Equals(hw.HWDescr, StringComparison.OrdinalIgnoreCase) && item.strProvider.Equals(hw.Provider, StringComparison.OrdinalIgnoreCase));
            if (items.Count > 0)
            {

                return true;
            }
            return false;
        }

        /// <summary>
        /// Any row whose category is exactly "Chipset", ignoring case, with the same provider
        /// counts, whatever its name or version.
        /// </summary>
        private bool CheckListExisted(HWInformation.ChipsetInfo chipset)
        {
            var items = m_lListViwerItmes.FindAll(item => item.strCategory.Equals("Chipset", StringComparison.OrdinalIgnoreCase) && item.strProvider.Equals(chipset.Provider, StringComparison.OrdinalIgnoreCase));
            if (items.Count > 0)
            {


                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the update history already holds an item with this entry's FileID, ignoring
        /// case.
        /// </summary>
        private bool FilterHasBeenUpdatedItem(DriverInformation SourceInfo)
        {
            if (GeneralUpdateController.m_pHistory.UpdateItems.FindAll(item => item.FileID.Equals(SourceInfo.FileID, StringComparison.OrdinalIgnoreCase)).Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Software counterpart of the driver overload, also keyed on FileID.
        /// </summary>
        private bool FilterHasBeenUpdatedItem(SoftwareInformation SourceInfo)
        {
            if (GeneralUpdateController.m_pHistory.UpdateItems.FindAll(item => item.FileID.Equals(SourceInfo.FileID, StringComparison.OrdinalIgnoreCase)).Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Re-checks one listed row against the machine as it is now. Driver rows go through
        /// IsUpdateDriverItem, software rows are always accepted, and any other type, such as
        /// LocalHW, is rejected.
        /// </summary>
        public static bool DoubleCheckUpdateItem(GeneralUpdateItem CheckSourceItem)
        {
            bool result = false;
            switch (CheckSourceItem.Type)
            {
                case GeneralUpdateItem.SOURCE_TYPE.Driver:
                    return IsUpdateDriverItem(CheckSourceItem);
                case GeneralUpdateItem.SOURCE_TYPE.Software:
                    {
                        result = true;
                        break;
                    }
                default:
                    result =false;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Turns the row back into a driver entry and returns true when it is still needed. Chipset
        /// rows need OldVersion or InboxDriver. Other rows are compared against a fresh hardware
        /// scan, either by the stored match HWID or, when there is none, by each of the row's
        /// HWIDs.
        /// </summary>
        private static bool IsUpdateDriverItem(GeneralUpdateItem CheckSourceItem)
        {
            GeneralUpdateList.HWDRIVER_STATUS qStatusResult = GeneralUpdateList.HWDRIVER_STATUS.None;
            DriverInformation si = new DriverInformation();
            si = GeneralUpdataCommTool.GeneralUpdateItemToDriverInformation(CheckSourceItem);
            string strLocalVersion = string.Empty;
            if (CheckSourceItem.strCategory.IndexOf("Chipset", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Refreshes the shared chipset list before judging, then applies the same rules as
                // AddToList.
                HWInformation.CheckIntelChipset(ref _lChipsetInfo);
                if (GeneralUpdateList._lChipsetInfo.Count == 0)
                {
                    qStatusResult = GeneralUpdateList.HWDRIVER_STATUS.OldVersion;
                }
                else
                {
                    bool noDeviceVersion = true;
                    foreach (HWInformation.ChipsetInfo chipsetInfo in GeneralUpdateList._lChipsetInfo)
                    {
                        if (!chipsetInfo.Version.Equals(string.Empty, StringComparison.OrdinalIgnoreCase))
                        {
                            noDeviceVersion = false;
                            {
                                qStatusResult = GeneralUpdateList.CheckingSourceVersion(si, chipsetInfo, ref strLocalVersion);
                            }
                            if (qStatusResult.Equals(GeneralUpdateList.HWDRIVER_STATUS.OldVersion)) break;
                            if (qStatusResult.Equals(GeneralUpdateList.HWDRIVER_STATUS.LatestVersion)) break;
                        }
                    }
					if (noDeviceVersion) qStatusResult = GeneralUpdateList.HWDRIVER_STATUS.OldVersion;
                }
                // Unkown or None, such as when every check threw, falls through to the final
                // return false.
                if (qStatusResult.Equals(GeneralUpdateList.HWDRIVER_STATUS.OldVersion) || qStatusResult.Equals(GeneralUpdateList.HWDRIVER_STATUS.InboxDriver))
                    return true;				
            }
            else
            {
                // Replaces the shared hardware list, so later Add calls on any instance see this
                // newer scan.
                _lhwWareInfo.Clear();
                _lhwWareInfo = new HWInformation().BuildLocalHWInfo();

                // Rows added without a matched HWID, such as InboxDriver entries, are tried HWID
                // by HWID; the first OldVersion or LatestVersion decides.
                if (CheckSourceItem.strMatchHWID.Equals(string.Empty))
                {
                    foreach (string strHWID in si.lHWID)
                    {
                        List<HWInformation.HardWareInfo> lFindItems = GeneralUpdateList._lhwWareInfo.FindAll(info => info.HWID.IndexOf(strHWID.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
                        qStatusResult = GeneralUpdateList.CheckingSourceVersion(si, lFindItems, ref strLocalVersion);

                        if (qStatusResult.Equals(GeneralUpdateList.HWDRIVER_STATUS.OldVersion))
                        {
                            return true;
                        }
                        if (qStatusResult.Equals(GeneralUpdateList.HWDRIVER_STATUS.LatestVersion))
                        {
                            return false;
                        }
                    }
                    // After the loop only the last HWID's status remains, so a true result here
                    // needs InboxDriver from that final HWID.
                    if (qStatusResult.Equals(GeneralUpdateList.HWDRIVER_STATUS.InboxDriver))
                    {
                        return true;
                    }

                    return false;
                }
                else
                {
                    // With a stored match HWID, only live devices whose HWID contains it are
                    // compared. OldVersion or InboxDriver keeps the row; anything else drops it.
                    var findHw = _lhwWareInfo.FindAll(info => info.HWID.IndexOf(CheckSourceItem.strMatchHWID.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
                    qStatusResult = GeneralUpdateList.CheckingSourceVersion(si, findHw, ref strLocalVersion);
                    if (qStatusResult.Equals(GeneralUpdateList.HWDRIVER_STATUS.OldVersion) || qStatusResult.Equals(GeneralUpdateList.HWDRIVER_STATUS.InboxDriver))
                        return true;
                    if (qStatusResult.Equals(GeneralUpdateList.HWDRIVER_STATUS.LatestVersion))
                        return false;
                    return false;
                }
            }
			return false;
        }
    }
}
