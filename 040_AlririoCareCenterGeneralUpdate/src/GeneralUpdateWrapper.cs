/*
 * Defines plain data holders for driver and software updates: a history of applied updates, and
 * one item per update offer that also carries download and install progress. No method here does
 * any work beyond setting initial values, so all state changes come from the code that fills these
 * objects.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Microsoft.Win32;
using Alririo.GDFramework;
using SharpBits.Base;
using ACCUtilities;
using Alririo.Security;
using Alririo.AFM.Interface;
using Alririo.CommandParsing;

namespace Alririo.CareCenter.GeneralUpdate
{
    public class GeneralUpdateHistory
    {
        public List<UpdateItem> UpdateItems;

        public GeneralUpdateHistory()
        {
            // Starts empty rather than null, so callers can add entries straight away.
            UpdateItems = new List<UpdateItem>();
        }

        public class UpdateItem
        {
            public string FileID;
            public string Name;
            public string Size;
            public string Category;
            public string Version;
            public string Description;
            public string Vendor;
            public List<string> HWIDs;
            public DateTime UpdateDate;

            /// <summary>
            /// Text fields start null, HWIDs starts as an empty list and UpdateDate starts as
            /// DateTime.MinValue, the value of new DateTime().
            /// </summary>
            public UpdateItem()
            {
                FileID = null;
                Name = null;
                Size = null;
                Category = null;
                Version = null;
                Description = null;
                Vendor = null;
                HWIDs = new List<string>();
                UpdateDate = new DateTime();
            }
        }
    }

    public class GeneralUpdateItem
    {
        /// <summary>
        /// UNKNOWN is 0 and the rest count up in order, so NoInstall is 11; an unset ProgressState
        /// reads as UNKNOWN.
        /// </summary>
        public enum PROGRESS_STATUS
        {
            UNKNOWN = 0,
            DOWNLOADING,
            PREDOWNLOAD,
            WAITING,
            DOWNLOADED,
            INSTALLING,
            INSTALLED,
            INSTALLED_REBOOT,
            STOPED,
            FAIL,
            LatestVersion,
            NoInstall
        }

        public enum SOURCE_TYPE
        {
            /// <summary>
            /// LocalHW is 0, so Type is LocalHW until it is set.
            /// </summary>
            LocalHW,
            Driver,
            Software
        }

        public int ItemID { set; get; }

        public string strFileID { set; get; }

        public string strName { set; get; }

        public string strDescription { set; get; }

        public string strVersion { set; get; }

        public string strCategory { set; get; }

        public List<string> lHWID { set; get; }

        public string strMatchHWID { set; get; }

        public string strSize { set; get; }

        public string strProvider { set; get; }

        public List<OSItemInfomation> lSupportedOS { set; get; }

        public string strDate { set; get; }

        public SOURCE_TYPE Type { set; get; }

        public string strURL { set; get; }

        public string strDownloadGUID
        {
            set
            {
                _strDownloadGUID = value;
            }
            get
            {
                return _strDownloadGUID;
            }
        }

        /// <summary>
        /// Starts as String.Empty, so unlike the other string properties strDownloadGUID never
        /// reads null before it is set.
        /// </summary>
        private string _strDownloadGUID = String.Empty;

        public PROGRESS_STATUS ProgressState { set; get; }

        public string strProgress { set; get; }

        public string strStateInformation { set; get; }

        public bool bIsDowloaded = false;

        /// <summary>
        /// Both byte counters are unsigned and start at 0.
        /// </summary>
        public UInt64 uTotalBytes { set; get; }

        public UInt64 uTransferredBytes { set; get; }

        public GeneralUpdateList.HWDRIVER_STATUS CheckedHWDRiverStatus { set; get; }

        /// <summary>
        /// Leaves lHWID and lSupportedOS null, unlike UpdateItem.HWIDs, so callers must create
        /// those lists before adding to them.
        /// </summary>
        public GeneralUpdateItem()
        {

        }

    }
}
