/*
 * Builds the tuneup plugin's tiles and tabbed pages and ties them to the controls that do the
 * work. The constructor merges a DPI-specific style dictionary into the application resources
 * before InitializeComponent. It then caches localized strings, some of them into shared
 * singletons. GetTiles and GetTabs create the defrag and junk-file controls lazily and share them,
 * so the junk tile and the junk tab use one control instance. AddEvents and InitTileJunkFile hook
 * control events to the tiles. S mode hides the startup and disk-cleaner tiles and the startup and
 * defrag tabs. Release tears down the created controls and drops the tab controller.
 */
using Alririo.CareCenter.ACCTuneUpPlg;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;
using LogDebug;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using static Alririo.CareCenter.Plugin.ACCPlugin;
using Microsoft.Win32;


namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
	/// TuneUpInnerControl.xaml 的互動邏輯
	/// </summary>
    public partial class TuneUpInnerControl
    {
        public static bool win7 { get; set; }
        /// <summary>
        /// Set from Tuneup_Title by InitialMUIString. Because the field is static, every new
        /// instance overwrites the same value.
        /// </summary>
        public static string _strName = string.Empty;                        //tuneup plugin name
        /// <summary>
        /// Prefix put in front of this class's log messages.
        /// </summary>
        private static string NAME = "[TuneupManager] ";
        private static object _pInstanceLock = new object();
        OSVersionEnum OSver = OSVersionEnum.Win10;
        private bool logEnable = false;
        private string _strMUIDiskCleaner = string.Empty;                    //MUI Disk Cleaner
        private string _strMUIStartupApp = string.Empty;                     //MUI Startup Application
        private string _strMUICleanJunkFiles = string.Empty;                 //MUI Clean Junk Files
        private string _strMUIDiskCleanerTips = string.Empty;                //MUI Disk Cleaner Tips
        private string _strMUIStartupAppTips = string.Empty;                 //MUI Startup App Tips
        private string _strMUICleanJunkFilesTips = string.Empty;             //MUI Clean Junk File Tips 
        private string _strMUIDiskDefragment = string.Empty;                 //MUI Disk Defragment 
        /// <summary>
        /// Filled by InitialMUIString from the MUI_BootPerformance, MUI_Fast, MUI_Normal and
        /// MUI_Slow resources.
        /// </summary>
        private string _strBootPerformance = string.Empty;
        private string _strBootFast = string.Empty;
        private string _strBootNormal = string.Empty;
        private string _strBootSlow = string.Empty;

        List<object> _m_ltiles;
        private TuneupSpeedPinAnimationEventArgs _pTuneupSpeedPinAniEventData;


        /// <summary>
        /// GetTiles replaces the disk-cleaner and startup tiles on every call. The junk-file tile
        /// is created once per instance, in InitTileJunkFile.
        /// </summary>
        private Tile2x2DiskCleaner tile2x2DiskCleaner;
        private Tile2x2StartApp tile2x2StartApp;
        private Tile2x2JunkFile tile2x2JunkFile;
        /// <summary>
        /// Created lazily by GetTiles, GetTabs or InitTileJunkFile and reused afterwards. Release
        /// calls Release on whichever of them exist.
        /// </summary>
        private CleanDiskControl _pCleanDiskControl;
        private StartupPerfControl _pStartupPerfControl;
        private CleanJunkFileControl _pCleanJunkControl;
        private DiskDefragControl _pDiskDefragControl;
        /// <summary>
        /// A non-null value means GetTabs has already built the pages, so later calls return this
        /// controller unchanged. Release sets it back to null, and the next GetTabs builds the tab
        /// pages again.
        /// </summary>
        public TabController _tabController = null;
        public TabPageStructure _tabCleanDisk = null;
        public TabPageStructure _tabStartup = null;
        public TabPageStructure _tabCleanJunk = null;
        public TabPageStructure _tabDiskDefrag = null;
        public JunkFileSizeEventHandler m_pJunkFileSizeEvent;
        private DispatcherTimer _Timer;

        public TuneUpInnerControl()
        {
            _isInitTileJunkFile = false;
            // LoadResource must run before InitializeComponent so that resources the XAML looks up
            // are already in the application dictionaries. InitialMUIString follows and reads its
            // strings through Application.Current.FindResource.
            LoadResource();
            this.InitializeComponent();

            InitialMUIString();
        }

        /// <summary>
        /// Picks AlririoStyle_&lt;dpi&gt;.xaml under CareCenter or QuateLin by model type. For example,
        /// DPI 120 loads ".../CareCenter/AlririoStyle_120.xaml". Setting Source loads the file at
        /// once, so a missing DPI file throws and the catch falls back to the 96 file. If that also
        /// fails, the exception leaves the constructor.
        /// </summary>
        private void LoadResource()
        {
            string style = string.Empty;
            int dpi = 96;           //default value
            
            ResourceDictionary resDictionary = new ResourceDictionary();

            // The 96 default is overwritten here. Whatever DPI CheckEnvironment reports is used as
            // is in the file name, and the catch below handles values with no matching file.
            dpi = CheckEnvironment.Instance.DPI;
            string brand = (CheckEnvironment.Instance.Brand).Replace(" ", string.Empty);

            if (Alririo.CareCenter.ACCUtilities.CheckEnvironment.Instance.CheckModelType() == Plugin.ACCPlugin.ModelType.Consumer)
            {
                try
                {
                    resDictionary.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_" + dpi.ToString() + ".xaml");
                }
                catch (Exception)
                {
                    resDictionary.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_96.xaml");
                }
            }
            else
            {
                try
                {
                    resDictionary.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_" + dpi.ToString() + ".xaml");
                }
                catch (Exception)
                {
                    resDictionary.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_96.xaml");
                }
            }

            // Only this control's own merged dictionaries are cleared. The new dictionary goes
            // into Application.Current's list, so each construction appends one more. WPF searches
            // merged dictionaries from last to first, so the newest one wins for duplicate keys.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            if (resDictionary != null)
            {
                Application.Current.Resources.MergedDictionaries.Add(resDictionary);
            }
        }

        public void InitialMUIString()
        {
            // All lookups share one try block. FindResource throws for a missing key, and a
            // non-string resource fails the cast. Either way the first failure skips every later
            // assignment, leaves those fields at their previous values (empty for the instance
            // strings) and logs the error.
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

                //Boot Performance
                _strBootPerformance = (string)Application.Current.FindResource("MUI_BootPerformance");
                _strBootNormal = (string)Application.Current.FindResource("MUI_Normal");
                _strBootSlow = (string)Application.Current.FindResource("MUI_Slow");
                _strBootFast = (string)Application.Current.FindResource("MUI_Fast");

                // These singleton properties are shared process-wide, so the most recently
                // constructed TuneUpInnerControl determines their text.
                MUIStringCleanDiskData.Instance.DiskCleanerTips = (string)Application.Current.FindResource("MUI_DiskCleanerTips");

                MUIStringCleanJunkFileData.Instance.HowItWorkOutline = (string)Application.Current.FindResource("MUI_CleanJunkFilesHowItWorkOutline");
                MUIStringCleanJunkFileData.Instance.HowItWorkContentBrowser = (string)Application.Current.FindResource("MUI_CleanJunkFilesHowItWorkContentBrowser");
                MUIStringCleanJunkFileData.Instance.HowItWorkContentTempFile = (string)Application.Current.FindResource("MUI_CleanJunkFilesHowItWorkContentTempFile");
                MUIStringCleanJunkFileData.Instance.HowItWorkContentRecycleBin = (string)Application.Current.FindResource("MUI_CleanJunkFilesHowItWorkContentRecycleBin");

                MUIStringCleanJunkFileData.Instance.HowItWorkTitleBrowser = (string)Application.Current.FindResource("MUI_BrowserCache");
                MUIStringCleanJunkFileData.Instance.HowItWorkTitleTempFile = (string)Application.Current.FindResource("MUI_TemporarilyFiles");
                MUIStringCleanJunkFileData.Instance.HowItWorkTitleRecycleBin = (string)Application.Current.FindResource("MUI_TrashBin");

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

                // Each "{0}" placeholder is replaced by a single space instead of being formatted,
                // so a text "A{0}B" is stored as "A B".
                MUIStringCleanJunkFileData.Instance.HowItWorkContentBrowser = MUIStringCleanJunkFileData.Instance.HowItWorkContentBrowser.Replace("{0}", " ");
                MUIStringCleanJunkFileData.Instance.HowItWorkContentTempFile = MUIStringCleanJunkFileData.Instance.HowItWorkContentTempFile.Replace("{0}", " ");
                MUIStringCleanJunkFileData.Instance.HowItWorkContentRecycleBin = MUIStringCleanJunkFileData.Instance.HowItWorkContentRecycleBin.Replace("{0}", " ");

                MUIStringStartupPerfData.Instance.HowItWorkContentHighPriority = MUIStringStartupPerfData.Instance.HowItWorkContentHighPriority.Replace("{0}", " ");
                MUIStringStartupPerfData.Instance.HowItWorkContentLowPriority = MUIStringStartupPerfData.Instance.HowItWorkContentLowPriority.Replace("{0}", " ");
                MUIStringStartupPerfData.Instance.HowItWorkContentDisabled = MUIStringStartupPerfData.Instance.HowItWorkContentDisabled.Replace("{0}", " ");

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
                Log.e(NAME + "[InitialMUIString] can't get MUI resource.", e);
            }
        }


        public List<object> GetTiles()
        {
            // Fresh disk-cleaner and startup tiles are made on each call. AddEvents binds the new
            // startup tile only if the startup control already exists, which happens only after
            // GetTabs has run.
            tile2x2DiskCleaner = new Tile2x2DiskCleaner();
            tile2x2StartApp = new Tile2x2StartApp();
            AddEvents();
            // InitTileJunkFile acts only once per instance. A second GetTiles returns the same
            // junk tile, whose control was built by whichever call came first.
            InitTileJunkFile(false);

            // The defrag control built here has the flag false. A later GetTabs("diskdefragment")
            // finds it non-null and keeps it, so no control is built with true.
            if (_pDiskDefragControl == null)
            {
                _pDiskDefragControl = new DiskDefragControl(false);
            }

            // Tiles are ordered startup, junk file, disk cleaner. In S mode only the junk-file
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
        /// This flag makes InitTileJunkFile run once, so the bLaunchByCortana value of the first
        /// call becomes final. A later call with a different value is ignored.
        /// </summary>
        bool _isInitTileJunkFile = false;
        public void InitTileJunkFile(bool bLaunchByCortana = false)
        {
            if (_isInitTileJunkFile)
            {
                return;
            }
            _isInitTileJunkFile = true;

            if (_pCleanJunkControl == null)
            {
                if (bLaunchByCortana)
                {
                    _pCleanJunkControl = new CleanJunkFileControl(true);
                }
                else
                {
                    _pCleanJunkControl = new CleanJunkFileControl(false);
                }
            }

            if (tile2x2JunkFile == null)
            {
                tile2x2JunkFile = new Tile2x2JunkFile();
                // Removing the handler before adding it keeps one subscription. The only
                // difference between the two branches above is the flag passed to the
                // CleanJunkFileControl constructor.
                _pCleanJunkControl.m_pJunkFileSizeEvent -= tile2x2JunkFile.UpdateJunkFileSize;
                _pCleanJunkControl.m_pJunkFileSizeEvent += tile2x2JunkFile.UpdateJunkFileSize;
            }
        }

        /// <summary>
        /// parameter picks the start tab and is compared after ToLowerInvariant, so
        /// "DeleteJunkFiles" and "deletejunkfiles" both select the junk page. Any other value,
        /// including the default empty string, selects none. A null parameter throws at
        /// ToLowerInvariant when the tabs are being built.
        /// </summary>
        public object GetTabs(string parameter = "")
        {
            // Everything below runs only on the first call, or the first call after Release. Later
            // calls ignore parameter and return the existing controller without reselecting a tab.
            if (null == _tabController)
            {
                if (null == _pCleanDiskControl)
                {
                    _pCleanDiskControl = new CleanDiskControl();
                }

                // In S mode the startup control is never created, so AddEvents below wires nothing
                // and no startup tab is added.
                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    if (null == _pStartupPerfControl)
                    {
                        _pStartupPerfControl = new StartupPerfControl();
                    }
                }
                if (null == _pDiskDefragControl)
                {
                    // The flag only matters when no defrag control exists yet. If GetTiles ran
                    // first, its instance built with false is kept.
                    if (parameter.ToLowerInvariant() == "diskdefragment")
                    {
                        _pDiskDefragControl = new DiskDefragControl(true);
                    }
                    else
                    {
                        _pDiskDefragControl = new DiskDefragControl(false);
                    }
                }

                // As with defrag, the Cortana flag reaches CleanJunkFileControl only if no earlier
                // GetTiles or InitTileJunkFile call already built the junk control.
                if (parameter.ToLowerInvariant() == "deletejunkfiles")
                {
                    InitTileJunkFile(true);
                }
                else
                {
                    InitTileJunkFile(false);
                }

                // When GetTiles ran first, its own AddEvents call found no startup control. This
                // call is what connects the startup control to that earlier tile.
                AddEvents();
                _tabCleanDisk = new TabPageStructure(_strMUIDiskCleaner, _pCleanDiskControl, GADefine.ActionName.TuneUpPlg, GADefine.ActionValue.Click_DiskCleanner_Tab);
                _tabCleanJunk = new TabPageStructure(_strMUICleanJunkFiles, _pCleanJunkControl, GADefine.ActionName.TuneUpPlg, GADefine.ActionValue.CleanJunk);

                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    // Outside S mode both pages are created, even if the defrag tab is later left
                    // out for lack of the registry key.
                    _tabStartup = new TabPageStructure(_strMUIStartupApp, _pStartupPerfControl, GADefine.ActionName.TuneUpPlg, GADefine.ActionValue.StartAppManager);
                    _tabDiskDefrag = new TabPageStructure(_strMUIDiskDefragment, _pDiskDefragControl, GADefine.ActionName.TuneUpPlg, GADefine.ActionValue.DiskDefragment);
                }
                // Pages are added in the order startup, junk files, disk cleaner, then defrag.
                // Each AddTabPage takes the page field by ref.
                _tabController = new TabController();

                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    _tabController.AddTabPage(ref _tabStartup);
                }

                _tabController.AddTabPage(ref _tabCleanJunk);
                _tabController.AddTabPage(ref _tabCleanDisk);
                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    // The defrag tab is added only when the Dfrg Statistics key under
                    // HKEY_LOCAL_MACHINE can be opened read-only. The key is only tested for
                    // existence.
                    RegistryKey defragKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Dfrg\Statistics", false);
                    if (defragKey != null)
                    {
                        _tabController.AddTabPage(ref _tabDiskDefrag);
                    }
                }

                _tabController.CreateTab();
                _tabController._pageLoadedCallBack += new TabController.SendGAHandler(PageChangeCallBack);

                // The start tab is selected after CreateTab has built the pages. In S mode
                // _tabDiskDefrag is always null, so "diskdefragment" selects nothing.
                if (parameter.ToLowerInvariant() == "deletejunkfiles")
                {
                    if (_tabCleanJunk != null)
                    {
                        _tabController.SelectTab(_tabCleanJunk);
                    }
                }
                else if (parameter.ToLowerInvariant() == "diskdefragment")
                {
                    if (_tabDiskDefrag != null)
                    {
                        _tabController.SelectTab(_tabDiskDefrag);
                    }
                }
            }

            return _tabController;
        }

        /// <summary>
        /// Maps the loaded page's action value to a TaskLaunch event under a per-feature name. Only
        /// StartAppManager, StartApp, CleanJunk and DiskDefragment send anything. Any other value,
        /// such as the disk cleaner's Click_DiskCleanner_Tab, sends nothing.
        /// </summary>
        private void PageChangeCallBack(GADefine.ActionName _pluginName, GADefine.ActionValue _tabNameEnum)
        {
            if (_tabNameEnum == GADefine.ActionValue.StartAppManager)
            {
                SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUpPlg_StartupAppManager, GADefine.ActionValue.TaskLaunch);
            }

            else if (_tabNameEnum == GADefine.ActionValue.StartApp)
            {
                SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUpPlg_NewStartAppSoftware, GADefine.ActionValue.TaskLaunch);
            }

            else if (_tabNameEnum == GADefine.ActionValue.CleanJunk)
            {
                SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUpPlg_DeleteJunckFiles, GADefine.ActionValue.TaskLaunch);
            }
            else if (_tabNameEnum == GADefine.ActionValue.DiskDefragment)
            {
                SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUpPlg_DiskDefragment, GADefine.ActionValue.TaskLaunch);
            }
        }
        public TuneUpProgressEventHandler m_pTuneUpProgressEvent;
        /// <summary>
        /// Needs both the tile and the startup control, otherwise nothing is wired. Removing before
        /// adding keeps exactly one subscription over repeated calls. It binds whichever
        /// tile2x2StartApp exists at call time; GetTiles calls it for each tile it builds.
        /// </summary>
        public void AddEvents()
        {
            // In S mode the startup control is never created, so this check keeps the method a
            // no-op there.
            if (tile2x2StartApp != null && _pStartupPerfControl != null)
            {
                _pStartupPerfControl._UpdateTile -= new StartupPerfControl.UpdateTileDelegate(tile2x2StartApp.UpdateTile);
                _pStartupPerfControl._UpdateTile += new StartupPerfControl.UpdateTileDelegate(tile2x2StartApp.UpdateTile);
            }
        }
        /// <summary>
        /// Calls Release on each control that has been created, then clears only the tab
        /// controller. The control and tile fields keep their instances, and a later GetTabs builds
        /// new tab pages around them.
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
            _tabController = null;

        }
    }
}
