/*
 * Builds the tune-up plugin's user interface. It loads a DPI- and model-specific style dictionary
 * into the application resources, reads localized strings from it, and hands out home-screen tiles
 * and a tab controller for the startup, junk-file, disk-cleaner and defragment pages. GetTiles and
 * GetTabs share the feature controls held in fields, so whichever runs first creates a control and
 * the other reuses it. Tiles subscribe to events on those controls so they reflect what the pages
 * report. When S mode is reported, the startup and defragment tabs and the startup and
 * disk-cleaner tiles are left out. Release hands cleanup to each created control and drops the tab
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Web.Security;
using System.IO;
using System.Windows.Threading;
using Alririo.CareCenter.DiagnosticPlugin;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCUIElements;
using Microsoft.Win32;
using System.Drawing;
using PelroRix;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// TuneUpInnerControl.xaml 的互動邏輯
    /// </summary>
    public partial class TuneUpInnerControl : UserControl
    {
        /// <summary>
        /// Static and set from the Tuneup_Title resource in InitialMUIString, so every instance
        /// overwrites the same value.
        /// </summary>
        public static string _strName = string.Empty;
        private bool logEnable;
        private static string NAME = "[TuneupManager] ";
        private static object _pInstanceLock = new Object();

        private List<object> _m_ltiles;

        TuneupSpeedPinAnimationEventArgs _pTuneupSpeedPinAniEventData;

        private Tile2x2DiskCleaner tile2x2DiskCleaner = null;
        private Tile2x2StartApp tile2x2StartApp = null;
        private Tile2x2JunkFile tile2x2JunkFile = null;

        private CleanDiskControl _pCleanDiskControl = null;
        private StartupPerfControl _pStartupPerfControl = null;
        private CleanJunkFileControl _pCleanJunkControl = null;
        private DiskDefragControl _pDiskDefragControl = null;

        public TabController _tabController = null;
        public TabPageStructure _tabCleanDisk = null;
        public TabPageStructure _tabStartup = null;
        public TabPageStructure _tabCleanJunk = null;
        public TabPageStructure _tabDiskDefrag = null;

        public TuneUpProgressEventHandler m_pTuneUpProgressEvent = null;
        public JunkFileSizeEventHandler m_pJunkFileSizeEvent = null;
        /// <summary>
        /// Makes InitTileJunkFile run its body only once per instance, whichever of GetTiles or
        /// GetTabs calls it first.
        /// </summary>
        private bool _isInitTileJunkFile;

        private DispatcherTimer _Timer = null;
        private OSVersionEnum OSver = OSVersionEnum.WIN7;
        public static bool win7 { get; set; }

        private string _strMUIDiskCleaner = string.Empty;
        private string _strMUIStartupApp = string.Empty;
        private string _strMUICleanJunkFiles = string.Empty;
        private string _strMUIDiskCleanerTips = string.Empty;
        private string _strMUIStartupAppTips = string.Empty;
        private string _strMUICleanJunkFilesTips = string.Empty;
        private string _strMUIDiskDefragment = string.Empty;
        private string _strBootPerformance = string.Empty;
        private string _strBootFast = string.Empty; //Fast
        private string _strBootNormal = string.Empty; //Normal
        private string _strBootSlow = string.Empty; //Slow

        /// <summary>
        /// LoadResource runs first so the style dictionary is already merged into the application
        /// resources when InitialMUIString looks strings up by key.
        /// </summary>
        public TuneUpInnerControl()
        {            
            _isInitTileJunkFile = false;
            LoadResource();
            InitializeComponent();
            InitialMUIString();


        }

        /// <summary>
        /// Picks a DPI-specific style dictionary for the model type, e.g. DPI 120 loads
        /// AlririoStyle_120.xaml; if building that URI throws, the 96 DPI file is used instead.
        /// </summary>
        private void LoadResource()
        {
            int idpi = 96;            
            ResourceDictionary langRd = new ResourceDictionary();

            idpi = CheckEnvironment.Instance.DPI;

            // Any model type other than CareCenter takes the QuateLin style folder; both branches
            // follow the same DPI-then-96 fallback.
            if (Alririo.CareCenter.ACCUtilities.CheckEnvironment.Instance.CheckModelType() == Plugin.ACCPlugin.ModelType.CareCenter)
            {
                try
                {                    
                    // Assigning Source makes WPF load the XAML at once, so a DPI with no matching
                    // style file throws here and is caught, rather than failing later.
                    langRd.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_" + idpi.ToString() + ".xaml");
                                  
                }
                catch (Exception)
                {
                    langRd.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_96.xaml");
                }
            }
            else
            {
                try
                {
                    langRd.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_" + idpi.ToString() + ".xaml");
                }
                catch (Exception)
                {
                    langRd.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_96.xaml");
                }
            }

            // Only this control's local merged dictionaries are cleared. The new dictionary goes
            // into the application-wide resources, which is where Application.Current.FindResource
            // in InitialMUIString and other controls look it up.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            if (langRd != null)
            {
                Application.Current.Resources.MergedDictionaries.Add(langRd);
            }
        }

        public void InitialMUIString()
        {
            // FindResource throws when a key is absent, and the cast throws when a resource is not
            // a string. Either way the rest of the block is skipped, fields after the failing key
            // keep their earlier values, and the error is only logged.
            try
            {
                _strName = (string)Application.Current.FindResource("Tuneup_Title");
                _strMUIDiskCleaner = (string)Application.Current.FindResource("MUI_DiskCleaner");
                _strMUICleanJunkFiles = (string)Application.Current.FindResource("MUI_DeleteJunkFiles");
                _strMUIStartupApp = (string)Application.Current.FindResource("MUI_StartupAplications");

                _strMUIDiskCleanerTips = (string)Application.Current.FindResource("MUI_DiskCleanerTips");
                _strMUICleanJunkFilesTips = (string)Application.Current.FindResource("MUI_CleanJunkFilesTips");
                _strMUIStartupAppTips = (string)Application.Current.FindResource("MUI_StartupAppTips");
                _strMUIDiskDefragment = (string)Application.Current.FindResource("MUI_DiskDefragment");
                _strBootPerformance = (string)Application.Current.FindResource("MUI_BootPerformance");
                _strBootNormal = (string)Application.Current.FindResource("MUI_Normal");
                _strBootSlow = (string)Application.Current.FindResource("MUI_Slow");
                _strBootFast = (string)Application.Current.FindResource("MUI_Fast");

                // Uses the same resource key as _strMUIDiskCleanerTips, so the shared disk-cleaner
                // data and this control hold the same text.
                MUIStringCleanDiskData.Instance.DiskCleanerTips = (string)Application.Current.FindResource("MUI_DiskCleanerTips");

                #region Empty Junk File String
                MUIStringCleanJunkFileData.Instance.HowItWorkOutline = (string)Application.Current.FindResource("MUI_CleanJunkFilesHowItWorkOutline");
                MUIStringCleanJunkFileData.Instance.HowItWorkContentBrowser = (string)Application.Current.FindResource("MUI_CleanJunkFilesHowItWorkContentBrowser");
                MUIStringCleanJunkFileData.Instance.HowItWorkContentTempFile = (string)Application.Current.FindResource("MUI_CleanJunkFilesHowItWorkContentTempFile");
                MUIStringCleanJunkFileData.Instance.HowItWorkContentRecycleBin = (string)Application.Current.FindResource("MUI_CleanJunkFilesHowItWorkContentRecycleBin");
                #endregion

                #region Browser Struct
                MUIStringCleanJunkFileData.Instance.HowItWorkTitleBrowser = (string)Application.Current.FindResource("MUI_BrowserCache");
                MUIStringCleanJunkFileData.Instance.HowItWorkTitleTempFile = (string)Application.Current.FindResource("MUI_TemporarilyFiles");
                MUIStringCleanJunkFileData.Instance.HowItWorkTitleRecycleBin = (string)Application.Current.FindResource("MUI_TrashBin");

                #endregion

                #region StartApp Struct
                MUIStringStartupPerfData.Instance.HowItWorkOutline1 = (string)Application.Current.FindResource("MUI_StartupAppHowItWorksOutline");
                MUIStringStartupPerfData.Instance.HowItWorkOutline2 = (string)Application.Current.FindResource("MUI_StartupAppHowItWorksOutline2");

                MUIStringStartupPerfData.Instance.HowItWorkContentHighPriority = (string)Application.Current.FindResource("MUI_HowItWorkContentHighPriority");
                MUIStringStartupPerfData.Instance.HowItWorkContentLowPriority = (string)Application.Current.FindResource("MUI_HowItWorkContentLowPriority");
                MUIStringStartupPerfData.Instance.HowItWorkContentDisabled = (string)Application.Current.FindResource("MUI_HowItWorkContentDisabled");
                MUIStringStartupPerfData.Instance.HowItWorkRemind = (string)Application.Current.FindResource("MUI_HowItWorkRemind");

                MUIStringStartupPerfData.Instance.HowItWorkTitleHighPriority = (string)Application.Current.FindResource("MUI_HighPriority");
                MUIStringStartupPerfData.Instance.HowItWorkTitleLowPriority = (string)Application.Current.FindResource("MUI_LowPriority");
                MUIStringStartupPerfData.Instance.HowItWorkTitleDisabled = (string)Application.Current.FindResource("MUI_Disabled");
                MUIStringStartupPerfData.Instance.HowItWorkTitleEnable = (string)Application.Current.FindResource("MUI_Enable");

                MUIStringStartupPerfData.Instance.VeryHigh = (string)Application.Current.FindResource("MUI_VeryHigh");
                MUIStringStartupPerfData.Instance.High = (string)Application.Current.FindResource("MUI_High");
                MUIStringStartupPerfData.Instance.Medium = (string)Application.Current.FindResource("MUI_Medium");
                MUIStringStartupPerfData.Instance.Low = (string)Application.Current.FindResource("MUI_Low");
                MUIStringStartupPerfData.Instance.None = (string)Application.Current.FindResource("MUI_None");
                MUIStringStartupPerfData.Instance.NotMeasured = (string)Application.Current.FindResource("MUI_NotMeasured");
                #endregion

                // Each content text has every {0} placeholder replaced by a single space, so it
                // displays with nothing filled in. For example, "Cleans{0}files" becomes "Cleans
                // files". A text without {0} is unchanged.
                MUIStringCleanJunkFileData.Instance.HowItWorkContentBrowser = MUIStringCleanJunkFileData.Instance.HowItWorkContentBrowser.Replace("{0}", " ");
                MUIStringCleanJunkFileData.Instance.HowItWorkContentTempFile = MUIStringCleanJunkFileData.Instance.HowItWorkContentTempFile.Replace("{0}", " ");
                MUIStringCleanJunkFileData.Instance.HowItWorkContentRecycleBin = MUIStringCleanJunkFileData.Instance.HowItWorkContentRecycleBin.Replace("{0}", " ");
                MUIStringStartupPerfData.Instance.HowItWorkContentHighPriority = MUIStringStartupPerfData.Instance.HowItWorkContentHighPriority.Replace("{0}", " ");
                MUIStringStartupPerfData.Instance.HowItWorkContentLowPriority = MUIStringStartupPerfData.Instance.HowItWorkContentLowPriority.Replace("{0}", " ");
                MUIStringStartupPerfData.Instance.HowItWorkContentDisabled = MUIStringStartupPerfData.Instance.HowItWorkContentDisabled.Replace("{0}", " ");


                // Labels for the disk-cleaner page are stored on its shared singleton, so they
                // must be set before that page reads them.
                MUIStringCleanDiskData.Instance.Name = (string)Application.Current.FindResource("MUI_Name");
                MUIStringCleanDiskData.Instance.Size = (string)Application.Current.FindResource("MUI_Size");
                MUIStringCleanDiskData.Instance.LastAccess = (string)Application.Current.FindResource("MUI_LastAccessed");
                MUIStringCleanDiskData.Instance.StartScan = (string)Application.Current.FindResource("MUI_StartScan");
                MUIStringCleanDiskData.Instance.Location = (string)Application.Current.FindResource("MUI_Location");
                MUIStringCleanDiskData.Instance.Scanning = (string)Application.Current.FindResource("MUI_Scanning");
                MUIStringCleanDiskData.Instance.FileCannotDelete = (string)Application.Current.FindResource("MUI_FileCannotDelete");
                MUIStringCleanDiskData.Instance.FileCannotDeleteReason = (string)Application.Current.FindResource("MUI_FileCannotDeleteReason");
                MUIStringCleanDiskData.Instance.FilterSizeName = (string)Application.Current.FindResource("MUI_FilterSize");
                MUIStringCleanDiskData.Instance.NoFileGreaterThan = (string)Application.Current.FindResource("MUI_NoFileGreaterThan");
                MUIStringCleanDiskData.Instance.AllName = (string)Application.Current.FindResource("MUI_All");
                MUIStringCleanDiskData.Instance.DesktopName = (string)Application.Current.FindResource("MUI_Desktop");
                MUIStringCleanDiskData.Instance.DownloadsName = (string)Application.Current.FindResource("MUI_Downloads");
                MUIStringCleanDiskData.Instance.MylibrariesName = (string)Application.Current.FindResource("MUI_MyLibraries");

                MUIStringCommon.Instance.Drive = (string)Application.Current.FindResource("MUI_Drive");

            }
            catch (Exception e)
            {
                // Logging instead of rethrowing lets the constructor finish even when strings are
                // missing.
                LogDebug.Log.e(NAME + "[InitialMUIString] can't get MUI resource.", e);
            }
        }
        /// <summary>
        /// Each call creates fresh disk-cleaner and startup tiles. The junk-file tile and its
        /// control come from InitTileJunkFile and are reused after the first call.
        /// </summary>
        public List<object> GetTiles()
        {
            tile2x2DiskCleaner = new Tile2x2DiskCleaner();
            tile2x2StartApp = new Tile2x2StartApp();
            InitTileJunkFile();

            // The defragment control is created without confirmation when GetTiles runs before
            // GetTabs. GetTabs then keeps this instance, and its diskdefragment parameter has no
            // effect.
            if (_pDiskDefragControl == null)
            {
                _pDiskDefragControl = new DiskDefragControl(isShowCofirm: false);
            }

            // Tile order is startup, junk file, then disk cleaner. In S mode only the junk-file
            // tile is returned.
            List<object> _ltiles = new List<object>();
            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                _ltiles.Add(tile2x2StartApp);
            }

            _ltiles.Add(tile2x2JunkFile);

            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                _ltiles.Add(tile2x2DiskCleaner);
            }

            return _ltiles;
        }


        /// <summary>
        /// bLaunchByCortana matters only on the first call. If GetTiles ran earlier, a later call
        /// from GetTabs with true returns at the guard and the control stays created with false.
        /// </summary>
        public void InitTileJunkFile(bool bLaunchByCortana = false)
        {
            if (_isInitTileJunkFile)
                return;
            _isInitTileJunkFile = true;
            if (_pCleanJunkControl == null)
            {
                if (bLaunchByCortana == true)
                    _pCleanJunkControl = new CleanJunkFileControl(true);
                else
                    _pCleanJunkControl = new CleanJunkFileControl(false);
            }
            if(tile2x2JunkFile == null)
            {
                tile2x2JunkFile = new Tile2x2JunkFile();
                // Removing before adding keeps exactly one subscription. On a newly created tile
                // the removal finds nothing and does no harm.
                _pCleanJunkControl.m_pJunkFileSizeEvent -= tile2x2JunkFile.UpdateJunkFileSize;
                _pCleanJunkControl.m_pJunkFileSizeEvent += tile2x2JunkFile.UpdateJunkFileSize;
            }
        }

        /// <summary>
        /// Everything is built only while _tabController is null. Later calls return the same
        /// controller and ignore parameter until Release clears it.
        /// </summary>
        public object GetTabs(string parameter = "")
        {
            if (_tabController == null)
            {
                if (_pCleanDiskControl == null)
                {
                    _pCleanDiskControl = new CleanDiskControl();
                }
                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    if (_pStartupPerfControl == null)
                    {
                        _pStartupPerfControl = new StartupPerfControl();
                    }
                }

                if (_pDiskDefragControl == null)
                {
                    // ToLowerInvariant makes the match case-insensitive, so "DiskDefragment" and
                    // "diskdefragment" both create the control with confirmation shown.
                    if (parameter.ToLowerInvariant() == "diskdefragment")
                    {
                        _pDiskDefragControl = new DiskDefragControl(isShowCofirm: true);
                    }
                    else
                    {
                        _pDiskDefragControl = new DiskDefragControl(isShowCofirm: false);
                    }
                }

                // A deletejunkfiles launch asks for the junk-file control in its Cortana mode,
                // subject to the once-only guard in InitTileJunkFile.
                if (parameter.ToLowerInvariant() == "deletejunkfiles")
                                InitTileJunkFile(true);
                            else
                                InitTileJunkFile();

                // Runs after the controls exist, so the startup page can update the startup tile.
                // If GetTiles has not created that tile yet, nothing is subscribed.
                AddEvents();

                //Tabs
                _tabCleanDisk = new TabPageStructure(_strMUIDiskCleaner,
                    _pCleanDiskControl, GADefine.ActionName.AppLaunch, GADefine.ActionValue.Click_DiskCleanner_Tab);

                _tabCleanJunk = new TabPageStructure(_strMUICleanJunkFiles,
                    _pCleanJunkControl, GADefine.ActionName.AppLaunch, GADefine.ActionValue.Click_DeleteJunk_Tab);

                // In S mode the startup and defragment tab pages are never built and those fields
                // stay null, which the selection code below relies on.
                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    _tabStartup = new TabPageStructure(_strMUIStartupApp,
                               _pStartupPerfControl, GADefine.ActionName.AppLaunch, GADefine.ActionValue.Click_StartupApplications_Tab);

                    _tabDiskDefrag = new TabPageStructure(_strMUIDiskDefragment,
                       _pDiskDefragControl, GADefine.ActionName.AppLaunch, GADefine.ActionValue.Click_DiskDefragment_Tab);
                }

                // Tab order is startup, junk files, disk cleaner, then defragment. AddTabPage
                // takes each field by ref.
                _tabController = new TabController();
                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    _tabController.AddTabPage(ref _tabStartup);
                }
                _tabController.AddTabPage(ref _tabCleanJunk);
                _tabController.AddTabPage(ref _tabCleanDisk);

                // Check Disk Defragment OS exist
                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result() &&
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Dfrg\Statistics", false) != null)
                {
                    _tabController.AddTabPage(ref _tabDiskDefrag);
                }

                _tabController.CreateTab();
                // Tab-change callbacks are forwarded to PageChangeCallBack, which turns them into
                // per-tab analytics events.
                _tabController._pageLoadedCallBack += new TabController.SendGAHandler(PageChangeCallBack);
                if (parameter.ToLowerInvariant() == "deletejunkfiles")
                {
                    if (_tabCleanJunk != null)
                        _tabController.SelectTab(_tabCleanJunk);
                }
                else if (parameter.ToLowerInvariant() == "diskdefragment")
                {
                    // In S mode _tabDiskDefrag was never built, so the null test skips the
                    // selection.
                    if (_tabDiskDefrag != null)
                        _tabController.SelectTab(_tabDiskDefrag);
                }
            }
            return _tabController;
        }
        // SendGA
        private void PageChangeCallBack(GADefine.ActionName _pluginName, GADefine.ActionValue _tabNameEnum)
        {
            if (_tabNameEnum == GADefine.ActionValue.Click_StartupApplications_Tab)
            {
                SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUpStartupApp_Tab, GADefine.ActionValue.Click, null);
            }
            else if (_tabNameEnum == GADefine.ActionValue.Click_DiskCleanner_Tab)
            {
                SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUpDiskCleaner_Tab, GADefine.ActionValue.Click, null);
            }
            else if (_tabNameEnum == GADefine.ActionValue.Click_DeleteJunk_Tab)
            {
                SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUpCleanJunk_Tab, GADefine.ActionValue.Click, null);
            }
            else if (_tabNameEnum == GADefine.ActionValue.Click_DiskDefragment_Tab)
            {
                SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUpDiskDefragment_Tab, GADefine.ActionValue.Click, null);
            }

        }
        /// <summary>
        /// Removing before adding keeps a single subscription even if AddEvents runs more than once
        /// with the same tile.
        /// </summary>
        public void AddEvents()
        {
            if (tile2x2StartApp != null)
            {
                if (_pStartupPerfControl != null)
                {
                    _pStartupPerfControl._UpdateTile -= tile2x2StartApp.UpdateTile;
                    _pStartupPerfControl._UpdateTile += tile2x2StartApp.UpdateTile;
                }
            }
        }
        /// <summary>
        /// Each created control gets its own Release call. The controls and tiles stay referenced,
        /// so a later GetTabs builds a new controller and tab pages around the same control
        /// instances.
        /// </summary>
        public void Release()
        {
            if (_pCleanDiskControl != null)
            {
                _pCleanDiskControl.Release();
            }
            if (_pStartupPerfControl != null)
            {
                _pStartupPerfControl.Release();
            }
            if (_pCleanJunkControl != null)
            {
                _pCleanJunkControl.Release();
            }
            if (_pDiskDefragControl != null)
            {
                _pDiskDefragControl.Release();
            }
            // Clearing the controller reopens the build path in GetTabs on its next call.
            _tabController = null;
        }
    }
}
