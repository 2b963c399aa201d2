/*
 * Finds large files in a chosen location (all fixed drives, libraries, downloads, desktop or one
 * fixed drive) on a background thread and lists them in a sortable grid with progress, delete and
 * open-in-Explorer actions. Handlers read the location combo, ChangeScanningStatus switches the UI
 * to scanning mode, and StartScanning queues ThreadScan, whose TraverseTreeIteration walk posts
 * each hit to AddDataToList on the UI thread. Hits are split into visible l_filedata and hidden
 * l_hidedata by g_iFilterSize, and ChangeFilterSize re-splits them while the walk pauses.
 * FileSystemWatchers drop deleted files, and a debounced drive-count check refreshes the
 * locations.
 */
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUIElements.Dialog;
using Alririo.CareCenter.ACCUIElements.DialogType_B_oneBtn;
using Alririo.CareCenter.ACCUIElements.DialogType_S;
using Alririo.CareCenter.ACCUtilities;
using MonitorDataHelper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public partial class CleanDiskControl : PageControl
    {
        /// <summary>
        /// Standard Win32 show-window values passed as nShowCmd to ShellExecuteW; several names are
        /// aliases of one number (SW_NORMAL and SW_SHOWNORMAL are both 1, SW_MAX equals
        /// SW_FORCEMINIMIZE), and OpenSpecifiedFolder passes SW_SHOW.
        /// </summary>
        public enum ShowCommands : Int32
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_MAXIMIZE = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11,
            SW_MAX = 11
        }

        /// <summary>
        /// OpenSpecifiedFolder uses this to start explorer.exe with a /select argument; the Unicode
        /// charset matches the W entry point, and the returned handle is not checked.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "ShellExecuteW", CharSet = CharSet.Unicode)]
        private static extern IntPtr ShellExecuteW(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

        /// <summary>
        /// OpenSpecifiedFolder calls this twice: first with a null buffer and a size of zero to
        /// learn the needed length, then with a buffer of that length plus one; a zero return means
        /// the call failed.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetShortPathName", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint GetShortPathName([MarshalAs(UnmanagedType.LPTStr)] string lpszLongPath, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpszShortPath, uint cchBuffer);

        /// <summary>
        /// Milliseconds; serves both as the debounce delay of _pDeviceChangeTimer and as the sleep
        /// between drive-count polls in DiskChange.
        /// </summary>
        private const int NETWORK_CHANGED_MONITOR_TIME = 1000;
        /// <summary>
        /// Prefix put in front of every log message written by this control.
        /// </summary>
        private static string NAME = "[CleanDiskControl] ";
        /// <summary>
        /// Current size threshold for the visible list. TraverseTreeIteration compares it with a
        /// file's length in whole KB (Length / 1024) and ChangeFilterSize with
        /// CleanDiskData.GetFileSize(). It starts at Filter.i_fileSize100M, the same floor below
        /// which nothing is collected, so until the filter is raised every collected file is
        /// visible.
        /// </summary>
        private long g_iFilterSize = Filter.i_fileSize100M;

        /// <summary>
        /// Entries shown in lsv_Clean once ThreadCleanDiskInitial binds it; every change here runs
        /// OnCollectionChanged, which toggles the no-big-file message.
        /// </summary>
        private ObservableCollection<CleanDiskData> l_filedata;
        /// <summary>
        /// Collected files that meet the scan floor but fall below g_iFilterSize; keeping them lets
        /// ChangeFilterSize lower the threshold and show them again without a new scan.
        /// </summary>
        private List<CleanDiskData> l_hidedata;
        /// <summary>
        /// Supplies the file and directory filters, icons, drive totals, insert positions and
        /// sort-property names used throughout this control.
        /// </summary>
        private CleanDiskManager _pCleanDiskManager;
        private Thread m_threadScan;
        private Thread m_thdCleanDiskInitial;
        private Thread _pThreadProgressBarSimulation;
        /// <summary>
        /// g_CancelthreadScan starts true, is set false when ThreadScan begins and true again on
        /// cancel or completion; the walk checks it before every directory, file and subdirectory.
        /// g_LockthreadScan asks the walk to wait on g_autoThreadEvent at those same checkpoints
        /// while ChangeFilterSize moves entries between the lists.
        /// </summary>
        private volatile bool g_CancelthreadScan = true, g_LockthreadScan;
        /// <summary>
        /// When true, the next tick of the simulated progress timer disposes the timer;
        /// UpdatePrograssBar sets it as soon as a progress update no longer raises the bar.
        /// </summary>
        private volatile bool m_CancelthreadProgressBarSim = true;
        private TimeSpan MaxWorkerThreadTimeout = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// Created signaled in StartScanning, so the first WaitOne of a paused walk returns at
        /// once; ChangeFilterSize sets it to release the walk, and it is closed when the scan ends
        /// or is cancelled.
        /// </summary>
        private AutoResetEvent g_autoThreadEvent;
        /// <summary>
        /// Entries offered in cb_Location: the all-locations entry, then library, downloads and
        /// desktop when they exist, then each fixed drive by name. The handlers always index this
        /// list with cb_Location.SelectedIndex.
        /// </summary>
        private ObservableCollection<ScanLocationListStructure> _lScanLocationList;
        /// <summary>
        /// Created only when Get_IS_S_Mode_Result is true; holds the same leading entries as
        /// _lScanLocationList without the drives, so both lists agree on every index this one has.
        /// </summary>
        private ObservableCollection<ScanLocationListStructure> _lScanLocationList_for_S_mode;

        /// <summary>
        /// DataContext of sp_FreeSpace; reCalculateDiskSize and UpdateScanLocationList write free
        /// and total sizes and MultiDriveVisible into it.
        /// </summary>
        public DiskSizeData m_DiskData;
        /// <summary>
        /// Used with Dispatcher.BeginInvoke so the scan thread can hand each found file to
        /// AddDataToList on the UI thread.
        /// </summary>
        private delegate void AddDataToListDelegate(AddDataToListStructure dataStructure);
        private delegate void UpdateProgressBarDelegate(ScanProgressEventArgs e);
        /// <summary>
        /// Bound to UpdatePrograssBar in the constructor; called through Dispatcher.Invoke from the
        /// scan thread and the simulation timer, and directly on the UI thread by
        /// ChangeScanningStatus and ThreadScan's final update.
        /// </summary>
        private UpdateProgressBarDelegate _pUpdateProgressBarDelegate;
        /// <summary>
        /// Debounce timer for device changes: TriggerDeviceTimerCheck restarts it and its Elapsed
        /// event runs DiskChange on a thread-pool thread.
        /// </summary>
        private System.Timers.Timer _pDeviceChangeTimer = new System.Timers.Timer();

        public DeviceChangeDetector _pDiskChangeDetector;
        /// <summary>
        /// m_bScanning changes only inside ChangeScanningStatus and only when the UI switch
        /// succeeded; Scanning is set at the start of each switch and also keeps
        /// cb_Filter_SelectionChanged from starting a second scan.
        /// </summary>
        private bool m_bScanning = false, Scanning = false;
        private bool _bHaveScan = false;

        /// <summary>
        /// One watcher per collected file, added by MonitorFile; ReleaseFSWEvent empties it at
        /// every scan start and in Release.
        /// </summary>
        public List<FileSystemWatcher> l_FSWList;

        /// <summary>
        /// Image folder chosen by screen DPI: values above 144 use the 192 folder, lower ones use
        /// their own number, so 120 gives .../120/btn_scan_n.png and 168 gives
        /// .../192/btn_scan_n.png.
        /// </summary>
        private static string DPI = PelroRix.CommLib.UIDPI() > 144 ? "192" : PelroRix.CommLib.UIDPI().ToString();
        /// <summary>
        /// Adds a CareCenter/ segment to image paths for the Consumer model type, the same split
        /// LoadResource uses for style dictionaries.
        /// </summary>
        private static string Evr = CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "CareCenter/" : "";
        /// <summary>
        /// Count of drives of every type at the last list rebuild; DiskChange compares the current
        /// count with it.
        /// </summary>
        private int m_iDrivesCount = 0;

        private System.Timers.Timer _pProgressSimulateTimer;
        /// <summary>
        /// Ticks of the simulated progress timer; each tick reports this many percent.
        /// </summary>
        private int i_ProgressSimulateCount;
        /// <summary>
        /// Tag text of the chosen filter, shown in the no-file message and reported with each
        /// deletion.
        /// </summary>
        private string _strSelectedFilterSize = "100 MB";
        /// <summary>
        /// Index into _lScanLocationList that reCalculateDiskSize reads; set from cb_Location on
        /// each selection.
        /// </summary>
        private int i_SelectedItem;

        /// <summary>
        /// Sort state for lsv_Clean_Click: the header clicked last and the direction applied to it;
        /// the grid starts sorted by size, descending.
        /// </summary>
        private DataGridColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection = ListSortDirection.Descending;

        /// <summary>
        /// Scan button images: btn_MouseEnter and btn_ScaningDisk_Click show btnScan_h, btn_press
        /// shows btnScan_p and btn_MouseLeave restores btnScan_n.
        /// </summary>
        BitmapImage btnScan_n;
        BitmapImage btnScan_h;
        BitmapImage btnScan_p;
        BitmapImage btnScan_d;

        /// <summary>
        /// Dialog of the latest delete request; DeleteFile detaches itself from this window's
        /// event.
        /// </summary>
        DeleteItemWindow _pDeleteItemWindow;

        /// <summary>
        /// Builds resources, collections and scan button images, then queues ThreadCleanDiskInitial
        /// on the thread pool, which fills the location list and binds the combo and grid through
        /// the Dispatcher. The collections must exist before that call, because the pool thread
        /// uses them as soon as it runs.
        /// </summary>
        public CleanDiskControl()
        {
            InitializeComponent();
            // InitialHeadTemplate looks its templates up with FindResource, which also searches
            // the dictionary merged here, so this call comes first.
            LoadResource();
            InitialMUIString();
            InitialHeadTemplate();

            l_hidedata = new List<CleanDiskData>();
            l_filedata = new ObservableCollection<CleanDiskData>();
            // Subscribed before any item is added, so the no-big-file message follows every change
            // from the first one.
            l_filedata.CollectionChanged += OnCollectionChanged;
            _lScanLocationList = new ObservableCollection<ScanLocationListStructure>();
            l_FSWList = new List<FileSystemWatcher>();
            // The S-mode list exists only under this check; ThreadCleanDiskInitial touches it only
            // under the same check.
            if(EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                _lScanLocationList_for_S_mode = new ObservableCollection<ScanLocationListStructure>();
            }
            m_DiskData = new DiskSizeData();
            _pCleanDiskManager = new CleanDiskManager();
            _pUpdateProgressBarDelegate = new UpdateProgressBarDelegate(UpdatePrograssBar);
            // System.Timers.Timer raises Elapsed on a pool thread, so the polling sleeps in
            // DiskChange never hold up the UI.
            _pDeviceChangeTimer.Elapsed += DiskChange;
            sp_FreeSpace.DataContext = m_DiskData;

            // Runs on a pool thread; every change it makes to bound lists goes through
            // Dispatcher.Invoke.
            ThreadPool.QueueUserWorkItem(ThreadCleanDiskInitial);

            // Pack URIs combine the model segment Evr and the DPI folder, for example
            // .../CareCenter/120/btn_scan_n.png for a Consumer model at 120 DPI.
            btnScan_n = new BitmapImage(new Uri("/ACCTuneUpPlg;component/Resource/Images/Alririo/" + Evr + DPI + "/btn_scan_n.png", UriKind.Relative));
            btnScan_h = new BitmapImage(new Uri("/ACCTuneUpPlg;component/Resource/Images/Alririo/" + Evr + DPI + "/btn_scan_m.png", UriKind.Relative));
            btnScan_p = new BitmapImage(new Uri("/ACCTuneUpPlg;component/Resource/Images/Alririo/" + Evr + DPI + "/btn_scan_p.png", UriKind.Relative));
            btnScan_d = new BitmapImage(new Uri("/ACCTuneUpPlg;component/Resource/Images/Alririo/" + Evr + DPI + "/btn_scan_d.png", UriKind.Relative));
            btn_ScaningDisk.Source = btnScan_n;
            // Application.FindResource throws when MUI_StartScan is missing, which would stop
            // construction here.
            btn_ScaningDisk.SetValue(AutomationProperties.NameProperty, (string)System.Windows.Application.Current.FindResource("MUI_StartScan"));
            // Message, progress bar and cancel controls start collapsed and out of the tab order;
            // ChangeScanningStatus and OnCollectionChanged show them later.
            tb_NoBigFileItemsControl.Visibility = Visibility.Collapsed;
            tb_NoBigFileItemsControl.IsTabStop = false;
            tb_NoBigFile.Visibility = Visibility.Collapsed;
            pbar_ScanningDiskItemsControl.Visibility = Visibility.Collapsed;
            pbar_ScanningDiskItemsControl.IsTabStop = false;
            img_CancelBtnItemsControl.Visibility = Visibility.Collapsed;
            img_CancelBtnItemsControl.IsTabStop = false;
            img_CancelBtn.Visibility = Visibility.Collapsed;
            img_CancelBtn.IsTabStop = false;
        }

        /// <summary>
        /// Merges the style dictionary for the current DPI, taken from the CareCenter folder for
        /// the Consumer model type and from QuateLin otherwise. Setting Source loads the file at
        /// once and throws when it is missing, so each catch falls back to the 96 DPI file of the
        /// same folder; for example a DPI of 168 with no 168 file ends up with the 96 one.
        /// </summary>
        private void LoadResource()
        {
            string dpiString = string.Empty;
            int dpi = 96;
            ResourceDictionary tempResourceDict = new ResourceDictionary();
            dpi = CheckEnvironment.Instance.DPI;
            string _strBrand = CheckEnvironment.Instance.Brand.Replace(" ", string.Empty);
            if (CheckEnvironment.Instance.CheckModelType() == Plugin.ACCPlugin.ModelType.Consumer)
            {
                try
                {
                    tempResourceDict.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_" + dpi.ToString() + ".xaml");
                }
                catch (Exception)
                {
                    tempResourceDict.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_96.xaml");
                }
            }
            else
            {
                try
                {
                    tempResourceDict.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_" + dpi.ToString() + ".xaml");
                }
                catch (Exception)
                {
                    tempResourceDict.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_96.xaml");
                }
            }
            // Clearing first keeps exactly one style dictionary merged even when this runs again.
            if (Resources.MergedDictionaries.Count > 0)
            {
                Resources.MergedDictionaries.Clear();
            }
            if (tempResourceDict != null)
            {
                Resources.MergedDictionaries.Add(tempResourceDict);
            }
        }

        #region reflash
        /// <summary>
        /// Tears the page down: detaches and disposes the file watchers, empties both result lists
        /// and stops any thread still alive through TuneupUtility.StopThread and Thread.Abort,
        /// nulling each reference. Everything sits in one try, so an exception is logged and the
        /// steps after it are skipped.
        /// </summary>
        public void Release()
        {
            try
            {
                ReleaseFSWEvent();
                if (l_filedata != null && l_filedata.Count() > 0)
                {
                    l_filedata.Clear();
                }
                if (l_hidedata != null && l_hidedata.Count() > 0)
                {
                    l_hidedata.Clear();
                }
                if (m_thdCleanDiskInitial != null && m_thdCleanDiskInitial.IsAlive == true)
                {
                    m_thdCleanDiskInitial.Abort();
                    TuneupUtility.Instance.StopThread(m_thdCleanDiskInitial, CleanDiskControl.NAME, 1000);
                    m_thdCleanDiskInitial = null;
                }
                if (m_threadScan != null && m_threadScan.IsAlive == true)
                {
                    TuneupUtility.Instance.StopThread(m_threadScan, CleanDiskControl.NAME, 1000);
                    m_threadScan.Abort();
                    m_threadScan = null;
                }
                if (_pThreadProgressBarSimulation != null && _pThreadProgressBarSimulation.IsAlive == true)
                {
                    // The flag lets the simulation timer stop itself at its next tick.
                    m_CancelthreadProgressBarSim = true;
                    TuneupUtility.Instance.StopThread(_pThreadProgressBarSimulation, CleanDiskControl.NAME, 1000);
                    _pThreadProgressBarSimulation = null;
                }

            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "Exception on Release.", ex);
            }
        }

        /// <summary>
        /// Unhooks Deleted before disposing each watcher and then empties the list;
        /// ChangeScanningStatus calls this at each scan start, so only files of the current scan
        /// are watched.
        /// </summary>
        private void ReleaseFSWEvent()
        {
            if (l_FSWList != null)
            {
                for (int i = 0; i < l_FSWList.Count(); i++)
                {
                    if (l_FSWList[i] != null)
                    {
                        l_FSWList[i].Deleted -= FSW_Deleted;
                        l_FSWList[i].Dispose();
                    }
                }
                l_FSWList.Clear();
            }
        }

        #endregion
        #region Init

        /// <summary>
        /// Gives the size column the active down-arrow template that matches the initial descending
        /// sort by PureFileSize, and the name and last-access columns the half-opacity one.
        /// FindResource throws on a missing key, so each column has its own try and a missing
        /// template affects only that column.
        /// </summary>
        private void InitialHeadTemplate()
        {
            try
            {
                lsv_FileSize.HeaderTemplate = this.FindResource("HeaderTemplateArrowDownFilsterSize") as DataTemplate;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[InitialHeadTemplate] can't apply HeaderTemplateArrowDownFilsterSize.", ex);
            }

            try
            {
                lsv_FileName.HeaderTemplate = this.FindResource("HeaderTemplateArrowDownhalfOpacity") as DataTemplate;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[InitialHeadTemplate] can't apply HeaderTemplateArrowDownhalfOpacity.", ex);
            }

            try
            {
                lsv_LastAccess.HeaderTemplate = this.FindResource("HeaderTemplateArrowDownhalfOpacity") as DataTemplate;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[InitialHeadTemplate] can't apply HeaderTemplateArrowDownhalfOpacity.", ex);
            }
        }

        private void InitialMUIString()
        {
            try
            {
                string strBtnText = (string)System.Windows.Application.Current.FindResource("MUI_StartScan");
                if (strBtnText.ToCharArray().Length > 12)
                {
                    string[] btnArr = strBtnText.Split(' ');

                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[InitialMUIString] can't load MUI wording.", ex);
            }
        }

        #endregion
        #region Thread - Inital CleanDisk

        /// <summary>
        /// Shows the no-big-file message whenever the visible list becomes empty and hides it when
        /// it has entries. Example: Clear at scan start leaves a count of 0, so the message shows;
        /// the first AddDataToList makes the count 1 and hides it again. BeginInvoke queues the
        /// visibility change rather than running it inside the collection notification.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (l_filedata.Count() == 0)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    sp_NoBigFile.Visibility = Visibility.Visible;
                    tb_NoBigFile.Visibility = Visibility.Visible;
                    tb_NoBigFileItemsControl.Visibility = Visibility.Visible;
                }), new object[] { });
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The hide branch does nothing when the message is already collapsed.
                    if (sp_NoBigFile.Visibility != Visibility.Collapsed)
                    {
                        sp_NoBigFile.Visibility = Visibility.Collapsed;
                        tb_NoBigFile.Visibility = Visibility.Collapsed;
                        tb_NoBigFileItemsControl.Visibility = Visibility.Collapsed;
                        tb_NoBigFileItemsControl.IsTabStop = false;
                    }
                }), new object[] { });
            }
        }

        /// <summary>
        /// Pool-thread start-up: rebuilds the location list or lists, then on the UI thread binds
        /// cb_Location, selects the first location and filter and binds lsv_Clean to l_filedata
        /// sorted by size, largest first. Setting SelectedIndex raises both SelectionChanged
        /// handlers once while their first_* flags are still false, so set-up updates the
        /// free-space panel and threshold without starting a scan. Failures are logged.
        /// </summary>
        private void ThreadCleanDiskInitial(object state)
        {
            try
            {
                ResetScanLocationList();
                if(EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    ResetScanLocationList_for_S_mode();
                }
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if(EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                    {
                        // In S mode the combo shows the S-mode list, yet the handlers index
                        // _lScanLocationList with the same SelectedIndex; both lists add their
                        // first four kinds of entry in the same order under the same conditions,
                        // so the indexes agree.
                        cb_Location.ItemsSource = _lScanLocationList_for_S_mode;
                    }
                    else
                    {
                        cb_Location.ItemsSource = _lScanLocationList;
                    }
                    cb_Location.DisplayMemberPath = "ShowName";
                    cb_Location.SelectedIndex = 0;
                    cb_Filter.SelectedIndex = 0;
                    lsv_Clean.ItemsSource = l_filedata;

                    // PureFileSize descending matches the down-arrow template InitialHeadTemplate
                    // put on the size column.
                    DataSort("PureFileSize", ListSortDirection.Descending);
                }));
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[m_thdCleanDiskInitial] fail.", ex);
            }
        }
        #endregion
        #region Device change event related

        /// <summary>
        /// Triger a delay timer to avoid the driver changed and then immediately reset (cause more priority)
        /// this method will handle the reset event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TriggerDeviceTimerCheck(object sender, EventArgs e)
        {
            // Stopping and restarting on every call means a burst of device events yields a single
            // DiskChange, 1000 ms after the last event; the lock is shared with DiskChange, which
            // stops the timer.
            lock (_pDeviceChangeTimer)
            {
                _pDeviceChangeTimer.Stop();
                _pDeviceChangeTimer.Interval = NETWORK_CHANGED_MONITOR_TIME;
                _pDeviceChangeTimer.Start();
            }
        }
        #endregion
        #region Optimization
        /// <summary>
        /// Sorts the grid by the clicked column header. The column's DisplayIndex is parsed as a
        /// CleanDiskColumnIndex, so the mapping follows the displayed column order. A repeat click
        /// on the same header flips _lastDirection; a click on another header sorts descending,
        /// except the very first click on the size column, which sorts ascending because the grid
        /// starts sorted by size descending.
        /// </summary>
        private void lsv_Clean_Click(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader hClicked = e.OriginalSource as DataGridColumnHeader;
            e.Handled = true;
            try
            {
                if (hClicked != null)
                {
                    CleanDiskColumnIndex entryIndex = (CleanDiskColumnIndex)Enum.Parse(typeof(CleanDiskColumnIndex), hClicked.Column.DisplayIndex.ToString());

                    ListSortDirection eDegrade; //Enum
                    // Trace from start, with _lastHeaderClicked null: clicking Size gives
                    // Ascending, clicking Size again gives Descending, then clicking Name gives
                    // Descending and dims the size arrow.
                    if (hClicked != _lastHeaderClicked)
                    {
                        if ((entryIndex == CleanDiskColumnIndex.Size) && (_lastHeaderClicked == null))
                        {
                            eDegrade = ListSortDirection.Ascending;
                        }
                        else
                            eDegrade = ListSortDirection.Descending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                            eDegrade = ListSortDirection.Descending;
                        else
                            eDegrade = ListSortDirection.Ascending;
                    }

                    // An empty property name returns before any header template or sort state
                    // changes.
                    string strSortBy = _pCleanDiskManager.ConvertHeaderToPropertyName(entryIndex);
                    if (strSortBy == string.Empty)
                    {
                        return;
                    }
                    DataSort(strSortBy, eDegrade);

                    // The clicked header gets an up or down arrow; the size column has its own
                    // pair of templates.
                    if (eDegrade == ListSortDirection.Ascending)
                    {
                        if (entryIndex == CleanDiskColumnIndex.Size)
                        {
                            hClicked.Column.HeaderTemplate = this.FindResource("HeaderTemplateArrowUpFilsterSize") as DataTemplate;
                        }
                        else
                        {
                            hClicked.Column.HeaderTemplate = this.FindResource("HeaderTemplateArrowUp") as DataTemplate;
                        }
                    }
                    else
                    {
                        if (entryIndex == CleanDiskColumnIndex.Size)
                        {
                            hClicked.Column.HeaderTemplate = this.FindResource("HeaderTemplateArrowDownFilsterSize") as DataTemplate;
                        }
                        else
                        {
                            hClicked.Column.HeaderTemplate = this.FindResource("HeaderTemplateArrowDown") as DataTemplate;
                        }
                    }

                    // On the first click the active arrow is still the size column's from
                    // InitialHeadTemplate, so it is dimmed unless the size column itself was
                    // clicked; afterwards the previously clicked header is dimmed whenever another
                    // one is clicked.
                    if (_lastHeaderClicked == null)
                    {
                        if (entryIndex != CleanDiskColumnIndex.Size)
                        {
                            lsv_FileSize.HeaderTemplate = this.FindResource("HeaderTemplateArrowFilsterSizeHalfOpacity") as DataTemplate;
                        }
                    }
                    else if (_lastHeaderClicked != hClicked)
                    {
                        if ((CleanDiskColumnIndex)Enum.Parse(typeof(CleanDiskColumnIndex), _lastHeaderClicked.Column.DisplayIndex.ToString()) == CleanDiskColumnIndex.Size)
                        {
                            _lastHeaderClicked.Column.HeaderTemplate = this.FindResource("HeaderTemplateArrowFilsterSizeHalfOpacity") as DataTemplate;
                        }
                        else
                        {
                            _lastHeaderClicked.Column.HeaderTemplate = this.FindResource("HeaderTemplateArrowDownhalfOpacity") as DataTemplate;
                        }
                    }

                    // Stored only after a successful sort, so the next click compares against this
                    // header and direction.
                    _lastHeaderClicked = hClicked;
                    _lastDirection = eDegrade;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[lsv_Clean_Click] can't sort the data.", ex);
            }
        }
        /// <summary>
        /// Starts a scan of the selected location when idle, or cancels the running one. Starting
        /// clears both lists, switches the UI through ChangeScanningStatus, resolves the location's
        /// ConstantName to a target and hands it to StartScanning. Cancelling sets the cancel flag,
        /// stops the scan thread, closes the pause event and restores the UI; an exception leads to
        /// the same cancel steps after logging.
        /// </summary>
        private void btn_ScaningDisk_Click(object sender, RoutedEventArgs e)
        {
            btn_ScaningDisk.Source = btnScan_h;
            try
            {
                if (m_bScanning == false)
                {
                    // This drive snapshot is also passed to the scan thread, which walks the fixed
                    // drives in it for the all-locations target.
                    DriveInfo[] allDrives = DriveInfo.GetDrives();
                    if (l_filedata != null)
                    {
                        l_filedata.Clear();
                    }
                    if (l_hidedata != null)
                    {
                        l_hidedata.Clear();
                    }
                    // False means the UI switch threw; the lists are already empty and no thread
                    // is started.
                    if (ChangeScanningStatus(true) == false)
                    {
                        return;
                    }

                    string str_ScanTarget = string.Empty;
                    long long_TotalSize = 0;

                    // Named locations keep their name as target; any other entry is matched
                    // against the fixed drives.
                    if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        str_ScanTarget = TuneupUtility.Instance.GetAllName();
                    }
                    else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        str_ScanTarget = TuneupUtility.Instance.GetDesktopName();
                    }
                    else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        str_ScanTarget = TuneupUtility.Instance.GetDowloadName();
                    }
                    else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        str_ScanTarget = TuneupUtility.Instance.GetLibraryName();
                    }
                    else
                    {
                        // For a drive target the progress total is its used space, for example a
                        // 500 GB drive with 200 GB free gives 300 GB. If no fixed drive matches,
                        // the target stays empty and ThreadScan walks nothing before restoring the
                        // UI.
                        foreach (DriveInfo drive in allDrives)
                        {
                            if ((drive.DriveType == DriveType.Fixed) && (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(drive.Name, StringComparison.CurrentCultureIgnoreCase) == true))
                            {
                                str_ScanTarget = drive.Name;
                                long_TotalSize = drive.TotalSize - drive.TotalFreeSpace;
                                break;
                            }
                        }
                    }

                    // Reports the scan start with its target through SendGAManager before the
                    // thread is queued.
                    SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_DiskCleaner_StartScan, "Scaning target : " + str_ScanTarget);
                    StartScanning(str_ScanTarget.ToString(), long_TotalSize, allDrives);
                }
                else
                {
                    // Cancel path while a scan runs: the flag stops the walk at its next
                    // checkpoint, then the UI goes back to idle.
                    g_CancelthreadScan = true;
                    TuneupUtility.Instance.StopThread(m_threadScan, CleanDiskControl.NAME + "_btn_ScaningDisk_Click", 1000);
                    g_autoThreadEvent.Close();
                    ChangeScanningStatus(false);
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[btn_ScaningDisk_Click] can't scan.", ex);
                g_CancelthreadScan = true;
                TuneupUtility.Instance.StopThread(m_threadScan, CleanDiskControl.NAME + "[_btn_ScaningDisk_Click]", 1000);
                ChangeScanningStatus(false);
            }
        }
        /// <summary>
        /// Scanning
        /// </summary>
        private void StartScanning(string str_ScanTarget, long long_TotalSize, DriveInfo[] allDrives)
        {
            // Packs the target, its used size and the drive snapshot for ThreadScan, which runs on
            // the thread pool.
            StartScanningParametersStructure startScanningParametersStructure = new StartScanningParametersStructure(str_ScanTarget, long_TotalSize, allDrives);
            ThreadPool.QueueUserWorkItem(ThreadScan, startScanningParametersStructure);
            // The event starts signaled, so the first WaitOne of a paused walk passes without
            // blocking.
            g_autoThreadEvent = new AutoResetEvent(true);
        }

        /// <summary>
        /// Scan worker on a pool thread. It records itself in m_threadScan so the cancel paths and
        /// Release can reach it, clears the cancel flag and fixes the progress total per target:
        /// used space over all drives for the all-locations target, summed folder sizes for
        /// library, downloads and desktop, or the used space passed in for one drive. After the
        /// walk it drives the bar to 100 % and restores the UI unless cancelled, then closes the
        /// pause event and marks itself finished.
        /// </summary>
        private void ThreadScan(object state)
        {
            m_threadScan = Thread.CurrentThread;
            long long_ScannedSize = 0, long_PrePercentage = 0;
            StartScanningParametersStructure startScanningParametersStructure = state as StartScanningParametersStructure;
            long long_TotalSize = startScanningParametersStructure.TotalSize;
            string str_ScanTarget = startScanningParametersStructure.ScanTarget;
            DriveInfo[] allDrives = startScanningParametersStructure.AllDrives;

            g_CancelthreadScan = false;
            if (str_ScanTarget.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase) == true)
            {
                // Replaces the passed-in total, which is zero for this target, with the used space
                // over all drives as the manager reports it.
                long_TotalSize = _pCleanDiskManager.GetAllDriveTotalSpace() - _pCleanDiskManager.GetAllDriveTotalFreeSpace();

                string pathDesktop = TuneupUtility.Instance.GetDesktopDirectoryPath();
                string pathDownload = TuneupUtility.Instance.GetMyDownloadPath();
                List<string> l_LibraryPath = TuneupUtility.Instance.GetMyLibraryPathList();

                // Only fixed drives from the snapshot are walked; removable and network drives are
                // skipped.
                foreach (DriveInfo drive in allDrives)
                {
                    if (drive.DriveType == DriveType.Fixed)
                    {
                        ScanTargetDrive(drive.Name, ref long_ScannedSize, ref long_PrePercentage, long_TotalSize, pathDesktop, pathDownload, l_LibraryPath);
                    }
                }
            }
            else if (str_ScanTarget.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase) == true)
            {
                List<string> l_LibraryPath = TuneupUtility.Instance.GetMyLibraryPathList();
                // Folder targets take two passes: the first sums each library folder's size to get
                // the progress total, the second walks them.
                for (int i = 0; i < l_LibraryPath.Count(); i++)
                {
                    long_TotalSize += TuneupUtility.Instance.GetDirectorySizeEx(l_LibraryPath[i]);
                }
                for (int i = 0; i < l_LibraryPath.Count(); i++)
                {
                    TraverseTreeIteration(l_LibraryPath[i], ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
                }
            }
            else if (str_ScanTarget.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase) == true)
            {
                string myDownloadPath = TuneupUtility.Instance.GetMyDownloadPath();
                long_TotalSize += TuneupUtility.Instance.GetDirectorySizeEx(myDownloadPath);

                TraverseTreeIteration(myDownloadPath, ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
            }
            else if (str_ScanTarget.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase) == true)
            {
                string desktopPath = TuneupUtility.Instance.GetDesktopDirectoryPath();
                long_TotalSize += TuneupUtility.Instance.GetDirectorySizeEx(desktopPath);

                TraverseTreeIteration(desktopPath, ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
            }
            else if (str_ScanTarget != string.Empty)
            {
                string pathDesktop = TuneupUtility.Instance.GetDesktopDirectoryPath();
                string pathDownload = TuneupUtility.Instance.GetMyDownloadPath();
                List<string> l_LibraryPath = TuneupUtility.Instance.GetMyLibraryPathList();

                ScanTargetDrive(str_ScanTarget, ref long_ScannedSize, ref long_PrePercentage, long_TotalSize, pathDesktop, pathDownload, l_LibraryPath);
            }

            // A cancelled scan skips the final update; the cancelling handler restores the UI
            // itself.
            if (g_CancelthreadScan == false)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Scanned equals total here, so UpdatePrograssBar computes 100 %.
                    _pUpdateProgressBarDelegate(new ScanProgressEventArgs(long_TotalSize, long_TotalSize, 80));
                    ChangeScanningStatus(false);
                }));
            }
            // Setting the flag back to true marks the scanner idle again for the next start.
            g_autoThreadEvent.Close();
            g_CancelthreadScan = true;
            m_threadScan = null;
        }

        /// <summary>
        /// Scans the whole drive unless in S mode, then walks the desktop, downloads and library
        /// folders when CheckIfRunning accepts them for this drive. It accepts only folders that the
        /// drive pass filters out, such as those under the user-profile parent, so none is walked twice.
        /// </summary>
        private void ScanTargetDrive(string targetPath, ref long long_ScannedSize, ref long long_PrePercentage, long long_TotalSize, string pathDesktop, string pathDownload, List<string> l_LibraryList)
        {
            if(! EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                TraverseTreeIteration(targetPath, ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);                
            }
            if (_pCleanDiskManager.CheckIfRunning(pathDesktop, targetPath) == true)
            {
                TraverseTreeIteration(pathDesktop, ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
            }
            if (_pCleanDiskManager.CheckIfRunning(pathDownload, targetPath) == true)
            {
                TraverseTreeIteration(pathDownload, ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
            }
            for (int i = 0; i < l_LibraryList.Count(); i++)
            {
                if (_pCleanDiskManager.CheckIfRunning(l_LibraryList[i], targetPath) == true)
                {
                    TraverseTreeIteration(l_LibraryList[i], ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
                }
            }
        }

        /// <summary>
        /// Watches one file: the watcher observes its directory with Filter set to the file name,
        /// so only events for that name reach FSW_Deleted. Called from AddDataToList on the UI
        /// thread for visible and hidden entries alike.
        /// </summary>
        private void MonitorFile(string filefullpath)
        {
            FileSystemWatcher fsw = new FileSystemWatcher();
            l_FSWList.Add(fsw);
            l_FSWList[l_FSWList.Count() - 1].Path = Path.GetDirectoryName(filefullpath);
            l_FSWList[l_FSWList.Count() - 1].Filter = Path.GetFileName(filefullpath);
            l_FSWList[l_FSWList.Count() - 1].EnableRaisingEvents = true;
            l_FSWList[l_FSWList.Count() - 1].Deleted += FSW_Deleted;
        }

        /// <summary>
        /// Runs on a watcher thread when a listed file is deleted, including deletions made through
        /// DeleteFile. It looks for the exact path (case-sensitive Equals) in the visible list
        /// first, removes it on the UI thread and recalculates the free-space panel; if the path is
        /// only in the hidden list, that entry is removed without a recalculation.
        /// </summary>
        private void FSW_Deleted(object sender, FileSystemEventArgs e)
        {
            bool bFind = false;
            try
            {
                for (int i = 0; i < l_filedata.Count(); i++)
                {
                    if (l_filedata[i].Filefullpath.Equals(e.FullPath))
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            l_filedata.RemoveAt(i);
                        }));
                        bFind = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.w(CleanDiskControl.NAME + "[FSW_Deleted] can't find the deleted file from l_filedata.", ex);
            }
            if (bFind == true)
            {
                reCalculateDiskSize();
            }
            else
            {
                try
                {
                    for (int i = 0; i < l_hidedata.Count(); i++)
                    {
                        if (l_hidedata[i].Filefullpath.Equals(e.FullPath))
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                l_hidedata.RemoveAt(i);
                            }));
                            bFind = true;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.w(CleanDiskControl.NAME + "[FSW_Deleted] can't find the deleted file from l_hidedata.", ex);
                }
            }
        }
        #endregion

        #region Other events

        /// <summary>
        /// First updates the free-space panel for the chosen location, then scans it the same way
        /// btn_ScaningDisk_Click does, or cancels a running scan. The scan part is skipped on the
        /// first selection, raised by ThreadCleanDiskInitial, because
        /// first_Location_EnterTuenupPage is still false then. A SelectedIndex set in code, as
        /// UpdateScanLocationList does when a listed location disappears, also lands here.
        /// </summary>
        private void cb_Location_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (m_DiskData != null)
            {
                try
                {
                    // A null selection returns at once, touching neither the panel nor any scan.
                    if ((sender as System.Windows.Controls.ComboBox).SelectedItem == null)
                    {
                        return;
                    }
                    i_SelectedItem = (sender as System.Windows.Controls.ComboBox).SelectedIndex;
                    reCalculateDiskSize();
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(CleanDiskControl.NAME + "[cb_Location_SelectionChanged] can't change location.", ex);
                }
            }

            if (first_Location_EnterTuenupPage)
            {
                try
                {
                    if (m_bScanning == false)
                    {
                        DriveInfo[] allDrives = DriveInfo.GetDrives();
                        if (l_filedata != null)
                        {
                            l_filedata.Clear();
                        }
                        if (l_hidedata != null)
                        {
                            l_hidedata.Clear();
                        }
                        if (ChangeScanningStatus(true) == false)
                        {
                            return;
                        }

                        string str_ScanTarget = string.Empty;
                        long long_TotalSize = 0;

                        if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase) == true)
                        {
                            str_ScanTarget = TuneupUtility.Instance.GetAllName();
                        }
                        else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase) == true)
                        {
                            str_ScanTarget = TuneupUtility.Instance.GetDesktopName();
                        }
                        else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase) == true)
                        {
                            str_ScanTarget = TuneupUtility.Instance.GetDowloadName();
                        }
                        else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase) == true)
                        {
                            str_ScanTarget = TuneupUtility.Instance.GetLibraryName();
                        }
                        else
                        {
                            foreach (DriveInfo drive in allDrives)
                            {
                                if ((drive.DriveType == DriveType.Fixed) && (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(drive.Name, StringComparison.CurrentCultureIgnoreCase) == true))
                                {
                                    str_ScanTarget = drive.Name;
                                    long_TotalSize = drive.TotalSize - drive.TotalFreeSpace;
                                    break;
                                }
                            }
                        }

                        SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_DiskCleaner_StartScan, "Scaning target : " + str_ScanTarget);
                        StartScanning(str_ScanTarget, long_TotalSize, allDrives);
                    }
                    else
                    {
                        g_CancelthreadScan = true;
                        TuneupUtility.Instance.StopThread(m_threadScan, CleanDiskControl.NAME + "_btn_ScaningDisk_Click", 1000);
                        g_autoThreadEvent.Close();
                        ChangeScanningStatus(false);
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(CleanDiskControl.NAME + "[btn_ScaningDisk_Click] can't scan.", ex);
                    g_CancelthreadScan = true;
                    TuneupUtility.Instance.StopThread(m_threadScan, CleanDiskControl.NAME + "[_btn_ScaningDisk_Click]", 1000);
                    ChangeScanningStatus(false);
                }
            }
            first_Location_EnterTuenupPage = true;
        }

        /// <summary>
        /// Fills m_DiskData with the free and total bytes behind the selected location: what
        /// GetDiskSizefromLocationList gives for the all-locations entry, the drives of the library
        /// path roots, the drive of the downloads or desktop path, or the entry itself as a drive
        /// name. GetDriveInfo returns null for a root that is not a fixed drive; the resulting
        /// exception is logged and the panel keeps its old values.
        /// </summary>
        private void reCalculateDiskSize()
        {
            if (m_DiskData != null)
            {
                try
                {
                    string location = _lScanLocationList[i_SelectedItem].ConstantName;
                    List<DriveInfo> l_TargetDrive = new List<DriveInfo>();
                    if (location.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        long FreeSpaceMB = 0;
                        long TotalSpaceMB = 0;
                        _pCleanDiskManager.GetDiskSizefromLocationList(_lScanLocationList, ref FreeSpaceMB, ref TotalSpaceMB);
                        m_DiskData.FreeSpaceSize = FreeSpaceMB;
                        m_DiskData.TotalSpaceSize = TotalSpaceMB;
                    }
                    else if (location.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        List<string> l_LibraryPath = _pCleanDiskManager.GetMultiplePathRoot(TuneupUtility.Instance.GetMyLibraryPathList());
                        for (int i = 0; i < l_LibraryPath.Count(); i++)
                        {
                            l_TargetDrive.Add(GetDriveInfo(l_LibraryPath[i]));
                        }
                    }
                    else if (location.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        string myPathDownloadRoot = Path.GetPathRoot(TuneupUtility.Instance.GetMyDownloadPath());
                        l_TargetDrive.Add(GetDriveInfo(myPathDownloadRoot));
                    }
                    else if (location.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        string myPathDesktopRoot = Path.GetPathRoot(TuneupUtility.Instance.GetDesktopDirectoryPath());
                        l_TargetDrive.Add(GetDriveInfo(myPathDesktopRoot));
                    }
                    else
                    {
                        l_TargetDrive.Add(GetDriveInfo(location));
                    }
                    // Example: a library on C:\ and D:\ adds both drives, the panel shows their
                    // summed free and total sizes and MultiDriveVisible turns visible; a single
                    // drive, or the all-locations entry which adds none, hides it.
                    if (l_TargetDrive.Count > 0)
                    {
                        long FreeSpace = 0;
                        long TotalSpace = 0;
                        for (int i = 0; i < l_TargetDrive.Count(); i++)
                        {
                            FreeSpace += l_TargetDrive[i].TotalFreeSpace;
                            TotalSpace += l_TargetDrive[i].TotalSize;
                        }
                        m_DiskData.FreeSpaceSize = FreeSpace;
                        m_DiskData.TotalSpaceSize = TotalSpace;
                    }

                    if (l_TargetDrive.Count > 1)
                    {
                        m_DiskData.MultiDriveVisible = Visibility.Visible;
                    }
                    else
                    {
                        m_DiskData.MultiDriveVisible = Visibility.Hidden;
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(CleanDiskControl.NAME + "[cb_Location_SelectionChanged] can't reCalculate location.", ex);
                }
            }
        }

        /// <summary>
        /// If the file is already gone only its row is removed, first match by exact path;
        /// otherwise DeleteItemWindow is shown with the path, name, extension, size text, last
        /// access date and byte length, and its answer arrives in DeleteFile.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            CleanDiskData _pItemData = (sender as FrameworkElement).DataContext as CleanDiskData;

            if (!File.Exists(_pItemData.Filefullpath))
            {
                for (int i = 0; i < l_filedata.Count(); i++)
                {
                    if (l_filedata[i].Filefullpath.Equals(_pItemData.Filefullpath))
                    {
                        l_filedata.RemoveAt(i);
                        i--;
                        return;
                    }
                }
                return;
            }

            FileInfo fileinfo = new FileInfo(_pItemData.Filefullpath);
            _pDeleteItemWindow = new DeleteItemWindow(_pItemData.Filefullpath, fileinfo.Name, fileinfo.Extension, _pItemData.Filesize.ToString() + " " + _pItemData.FileSizeUnit.ToString(), _pItemData.LastAccessDate, fileinfo.Length);
            _pDeleteItemWindow.Owner = Application.Current.MainWindow;
            _pDeleteItemWindow.m_DeleteItemEvent += DeleteFile;
            _pDeleteItemWindow.ShowWindow();
        }
        /// <summary>
        /// Handles the DeleteItemWindow answer. It detaches itself first so each dialog triggers it
        /// once, returns on a declined dialog and builds the size text for a possible failure
        /// message. It then deletes directly in S mode, or otherwise sends PipeStartAction with the
        /// path through the pipe named by PipeDef._ACCPipeName with a 10 s timeout. The grid row is
        /// not removed here; the file's watcher raises FSW_Deleted once the file disappears.
        /// </summary>
        public void DeleteFile(object sender, DeleteItemEventArgs e)
        {
            string _strPath = e.DeleteFilePath;
            string _strMsg = MUIStringCleanDiskData.Instance.FileCannotDeleteReason;
            string _strMBString = string.Empty;

            try
            {
                if (_pDeleteItemWindow.m_DeleteItemEvent != null)
                {
                    _pDeleteItemWindow.m_DeleteItemEvent -= DeleteFile;
                }

                if (!e.Confirm)
                {
                    return;
                }

                // Size text for the message: below 1024 MB it stays in MB, otherwise GB rounded to
                // two decimals away from zero, for example 800 gives "800 MB" and 1536 gives "1.5
                // GB".
                if (e.SizeMB < 1024)
                {
                    _strMBString = e.SizeMB + " MB";
                }
                else
                {
                    _strMBString = Math.Round((float)e.SizeMB / 1024.0, 2, MidpointRounding.AwayFromZero) + " GB";
                }

                // The text goes into the %junk files size% placeholder before the delete attempt
                // so every catch below can show it.
                _strMsg = _strMsg.Replace("%junk files size%", _strMBString);

                if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    // Clearing attributes first lets a read-only file be deleted, since
                    // File.Delete throws UnauthorizedAccessException for one.
                    File.SetAttributes(_strPath, FileAttributes.Normal);
                    System.IO.File.Delete(_strPath);
                }
                else
                {
                    ACCPipes.TransferData transData = new ACCPipes.TransferData();
                    transData.Command = ACCPipes.Commands.PipeStartAction;
                    ((System.Collections.Generic.List<object>)transData.argList).Add((object)_strPath);
                    int actionTimeOut = 10000;
                    new ACCPipes.PipeClient().SendMsg(ACCPipes.PipeDef._ACCPipeName, (object)transData, actionTimeOut);
                }
                SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_DiskCleaner_DeleteFile, _strPath);
                SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_DiskCleaner_DeleteFile, "filter size is = " + _strSelectedFilterSize);
                // Converts TotalSpaceSize to MB for the third report.
                long _lRemainSpace = TuneupUtility.Instance.ConvertFileSize((long)m_DiskData.TotalSpaceSize, TuneupUtility.FileSizeLevel.MB);
                SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_DiskCleaner_DeleteFile, "remain disk size = " + _lRemainSpace + " MB");

            }
            catch (IOException ex)
            {
                // IOException (for example a file in use), UnauthorizedAccessException and any
                // other failure all log a warning and show the same one-button warning dialog
                // carrying the size text.
                LogDebug.Log.w(CleanDiskControl.NAME + "The file " + _strPath + " can't be deleted.", ex);

                Alririo.CareCenter.ACCUIElements.DialogType_B_oneBtn.arg argument = new Alririo.CareCenter.ACCUIElements.DialogType_B_oneBtn.arg(MUIStringCleanDiskData.Instance.FileCannotDelete, _strMsg, img.warning, (string)System.Windows.Application.Current.FindResource("MUI_OK"));
                Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.TypeB, argument);
                return;
            }
            catch (UnauthorizedAccessException ex)
            {
                LogDebug.Log.w(CleanDiskControl.NAME + "The file " + _strPath + " can't be deleted.", ex);

                Alririo.CareCenter.ACCUIElements.DialogType_B_oneBtn.arg argument = new Alririo.CareCenter.ACCUIElements.DialogType_B_oneBtn.arg(MUIStringCleanDiskData.Instance.FileCannotDelete, _strMsg, img.warning, (string)System.Windows.Application.Current.FindResource("MUI_OK"));
                Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.TypeB, argument);
                return;
            }
            catch (Exception ex)
            {
                LogDebug.Log.w(CleanDiskControl.NAME + "The file " + _strPath + " can't be deleted.", ex);

                Alririo.CareCenter.ACCUIElements.DialogType_B_oneBtn.arg argument = new Alririo.CareCenter.ACCUIElements.DialogType_B_oneBtn.arg(MUIStringCleanDiskData.Instance.FileCannotDelete, _strMsg, img.warning, (string)System.Windows.Application.Current.FindResource("MUI_OK"));
                Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.TypeB, argument);
                return;
            }
        }

        /// <summary>
        /// device changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DiskChange(object sender, EventArgs e)
        {
            // Runs on the timer thread after the debounce delay. It stops the timer, then polls
            // DriveInfo.GetDrives once a second for up to five seconds until the count differs
            // from m_iDrivesCount, and rebuilds the location list only then. Example: three drives
            // recorded and a USB stick plugged in gives four on the first poll; swapping one drive
            // for another keeps the count and changes nothing.
            lock (_pDeviceChangeTimer)
            {
                _pDeviceChangeTimer.Stop();
            }
            bool _bChange = false;
            TimeSpan maxWaitTime = TimeSpan.FromSeconds(5);
            Stopwatch _pStopWatch = Stopwatch.StartNew();
            while (_bChange == false && _pStopWatch.Elapsed < maxWaitTime)
            {
                if (DriveInfo.GetDrives().Count() != m_iDrivesCount)
                {
                    _bChange = true;
                    break;
                }
                Thread.Sleep(NETWORK_CHANGED_MONITOR_TIME);
            }
            if (_bChange == true)
            {
                UpdateScanLocationList();
            }
        }

        /// <summary>
        /// progress bar
        /// </summary>
        private void SimulateProgress()
        {
            // Creates the simulation timer only when none exists. The 50000 given to the
            // constructor is replaced by Interval = 5000 before Start, so the first tick comes
            // after 5 s and, since a Timers.Timer repeats by default, every 5 s after that.
            if (_pProgressSimulateTimer == null)
            {
                m_CancelthreadProgressBarSim = false;
                i_ProgressSimulateCount = 0;

                int iStartInterval = 5000;
                int iSickInterval = 50000;
                _pProgressSimulateTimer = new System.Timers.Timer(iSickInterval);
                _pProgressSimulateTimer.Elapsed += TimerProgressSimulate;
                _pProgressSimulateTimer.Interval = iStartInterval;
                _pProgressSimulateTimer.Start();
            }
        }
        /// <summary>
        /// Each tick reports i_ProgressSimulateCount out of 100, pushing the bar up one percent
        /// every 5 s while the real scan has reported little; after 4 ticks, about 20 s in, the
        /// target is 4 %. Once the cancel flag is set the timer stops, is disposed and nulled, so
        /// the next SimulateProgress builds a fresh one.
        /// </summary>
        private void TimerProgressSimulate(object sender, EventArgs e)
        {
            if (m_CancelthreadProgressBarSim == true)
            {
                _pProgressSimulateTimer.Stop();
                _pProgressSimulateTimer.Close();
                _pProgressSimulateTimer = null;
                i_ProgressSimulateCount = 0;
                return;
            }
            i_ProgressSimulateCount++;
            this.Dispatcher.Invoke(_pUpdateProgressBarDelegate, new object[] { new ScanProgressEventArgs(100, i_ProgressSimulateCount, 80) });
        }

        /// <summary>
        /// Animates pbar_ScanningDisk to ScannedSize * 100 / TotalSize (integer division, clamped
        /// to 0..100) over AnimateTime ms; a total of zero is ignored. The bar only moves up, or to
        /// 0 for the reset at scan start; an update that would not raise it sets the flag that
        /// stops the simulated progress. Example: 45 GB scanned of 300 GB gives 15; if the bar
        /// already shows 16, the simulation is stopped instead.
        /// </summary>
        private void UpdatePrograssBar(ScanProgressEventArgs e)
        {
            TimeSpan _pDoubleAnimateTime = TimeSpan.FromMilliseconds(e.AnimateTime);
            if (e.TotalSize != 0)
            {
                int iCaculation = 0;
                iCaculation = Convert.ToInt32((((e.ScannedSize * 100) / e.TotalSize)));
                if (iCaculation > 100)
                {
                    iCaculation = 100;
                }
                else if (iCaculation < 0)
                {
                    iCaculation = 0;
                }
                      
                if (iCaculation > pbar_ScanningDisk.Value | iCaculation == 0)
                {
                    DoubleAnimation anim1 = new DoubleAnimation(Convert.ToDouble(iCaculation), _pDoubleAnimateTime);
                    pbar_ScanningDisk.BeginAnimation(RangeBase.ValueProperty, anim1);
                }
                else
                {
                    m_CancelthreadProgressBarSim = true;
                    TuneupUtility.Instance.StopThread(_pThreadProgressBarSimulation, CleanDiskControl.NAME, 1000);
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread through BeginInvoke from the walk. It turns the extracted icon
        /// into an ImageSource, builds a CleanDiskData from the file's last access time, name,
        /// length and full path, adds it to the visible or hidden list by IsShow and starts
        /// watching the file. A failure is logged.
        /// </summary>
        private void AddDataToList(AddDataToListStructure dataStructure)
        {
            try
            {
                ImageSource icon = TuneupUtility.Instance.GetIconImage(dataStructure.IconImage);

                CleanDiskData _pDiskData = new CleanDiskData(dataStructure.FileInfo.LastAccessTime, icon, dataStructure.FileInfo.Name, dataStructure.FileInfo.Length, dataStructure.FileInfo.FullName);
                if (dataStructure.IsShow == true)
                {
                    l_filedata.Add(_pDiskData);
                }
                else
                {
                    l_hidedata.Add(_pDiskData);
                }

                MonitorFile(dataStructure.FileInfo.FullName);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[AddDataToList] Can't add data to the list.", ex);
            }
        }
        /// <summary>
        /// Walks the tree under root depth-first, keeping pending directories on a stack. For each
        /// directory it lists the files, collects those the manager keeps that meet the size floor
        /// and advances the progress count, then pushes the subdirectories FilterDirectory lets
        /// through. An exception while handling a directory's files ends that file loop, but its
        /// subdirectories are still listed; cancellation returns at once from any checkpoint.
        /// </summary>
        private void TraverseTreeIteration(string root, ref long long_ScannedSize, ref long long_PrePercentage, long long_TotalSize)
        {
            // Stack to replace recursion
            try
            {
                Stack<string> dirs = new Stack<string>(20);
                // A missing root is logged and adds nothing to the scanned count.
                if (!Directory.Exists(root))
                {
                    LogDebug.Log.e(CleanDiskControl.NAME + "Invalid Path: " + root);
                    return;
                }
                dirs.Push(root);
                while (dirs.Count > 0)
                {
                    // Cancellation and pause are checked before each directory, each file and each
                    // subdirectory, so a cancel or filter change takes effect within one item.
                    if (g_CancelthreadScan)
                    {
                        return;
                    }

                    if (g_LockthreadScan == true)
                    {
                        g_autoThreadEvent.WaitOne();
                    }


                    // Pop takes the last pushed directory, so the last subdirectory listed is
                    // walked first.
                    string currentDir = dirs.Pop();
                    string[] files = null;
                    try
                    {
                        files = Directory.GetFiles(currentDir);
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(CleanDiskControl.NAME + "[TraverseIteration] Can't get file lists: " + currentDir, ex);
                    }
                    try
                    {
                        for (int fileCount = 0; fileCount < files.Count(); fileCount++)
                        {
                            if (g_CancelthreadScan)
                            {
                                return;
                            }
                            if (g_LockthreadScan == true)
                            {
                                g_autoThreadEvent.WaitOne();
                            }
                            string fileFullPath = files[fileCount];

                            // Checked again because a file listed a moment ago may already be
                            // gone.
                            if (File.Exists(fileFullPath))
                            {
                                FileInfo file = new FileInfo(files[fileCount]);
                                // FilterFiles returning false keeps the file; its rules by
                                // extension and path belong to CleanDiskManager.
                                if (_pCleanDiskManager.FilterFiles(file.Extension, file.FullName) == false)
                                {
                                    bool bShow = false;
                                    AddDataToListStructure dataStructure = null;
                                    // Length / 1024 is the size in whole KB. A file at or above
                                    // g_iFilterSize is shown; one below it but at or above
                                    // Filter.i_fileSize100M is kept hidden; smaller files are not
                                    // collected. With the "500 MB" filter chosen, a file between
                                    // the 100 MB and 500 MB filter values goes to l_hidedata, so
                                    // picking "100 MB" later shows it without a rescan.
                                    if (file.Length / 1024 >= g_iFilterSize)
                                    {
                                        Icon icon = _pCleanDiskManager.ExtraceIcon(file.FullName);
                                        dataStructure = new AddDataToListStructure(file, true, icon);
                                        bShow = true;
                                    }
                                    else if (file.Length / 1024 >= Filter.i_fileSize100M)
                                    {
                                        Icon icon = _pCleanDiskManager.ExtraceIcon(file.FullName);
                                        dataStructure = new AddDataToListStructure(file, false, icon);
                                        bShow = true;
                                    }
                                    if (bShow == true && dataStructure != null)
                                    {
                                        object[] obj = { dataStructure };
                                        // BeginInvoke lets the walk continue without waiting for
                                        // the UI; items posted at the same priority are handled in
                                        // order.
                                        this.Dispatcher.BeginInvoke(new AddDataToListDelegate(AddDataToList), obj);
                                    }
                                }

                                // Every existing file counts toward long_ScannedSize, filtered or
                                // small ones too, so progress tracks bytes walked against the
                                // used-space total. The UI is updated only when the integer
                                // percentage rises by at least one: with a 300 GB total the first
                                // update comes at 3 GB, the next at 6 GB.
                                long_ScannedSize += file.Length;
                                if (((long_ScannedSize * 100) / long_TotalSize) >= (long_PrePercentage + 1))
                                {
                                    long_PrePercentage = ((long_ScannedSize * 100) / long_TotalSize);
                                    // Invoke waits for the bar update, unlike the BeginInvoke used
                                    // for list entries.
                                    this.Dispatcher.Invoke(_pUpdateProgressBarDelegate, new object[] { new ScanProgressEventArgs(long_TotalSize, long_ScannedSize, 80) });
                                }
                            }
                        }
                    }
                    catch (PathTooLongException pathTooLongExc)
                    {
                        LogDebug.Log.e(CleanDiskControl.NAME + "PathTooLong Exception on scanning disk.", pathTooLongExc);
                    }
                    catch (NotSupportedException notSupportedExc)
                    {
                        LogDebug.Log.e(CleanDiskControl.NAME + "Not Supported Exception on scanning disk.", notSupportedExc);
                    }
                    catch (Exception exc)
                    {
                        LogDebug.Log.e(CleanDiskControl.NAME + "Exception on scanning disk.", exc);
                    }

                    string[] subDirs = null;
                    try
                    {
                        subDirs = Directory.GetDirectories(currentDir);
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(CleanDiskControl.NAME + "[TraverseIteration] Can't get directory lists:" + currentDir, ex);
                    }
                    try
                    {
                        for (int subCount = 0; subCount < subDirs.Count(); subCount++)
                        {
                            if (g_CancelthreadScan)
                            {
                                return;
                            }

                            if (g_LockthreadScan == true)
                            {
                                g_autoThreadEvent.WaitOne();
                            }
                            // Subdirectories that FilterDirectory rejects are never pushed, so
                            // nothing beneath them is walked.
                            if (_pCleanDiskManager.FilterDirectory(subDirs[subCount], true) == false)
                            {
                                dirs.Push(subDirs[subCount]);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        LogDebug.Log.e(CleanDiskControl.NAME + "Exception on scanning disk.", exc);
                    }
                }
            }
            catch (Exception exc)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "Exception on scanning disk.", exc);
            }
        }
        /// <summary>
        /// Re-splits the two lists for a new threshold without rescanning; from
        /// cb_Filter_SelectionChanged the ref parameters are the fields themselves. While a scan
        /// runs, g_LockthreadScan makes the walk wait at its next checkpoint. Visible entries
        /// smaller than size move to the hidden list and hidden entries of size or more move back,
        /// each at the index GetInsertLocation gives; afterwards every visible entry is at least
        /// size and every hidden one below it.
        /// </summary>
        public void ChangeFilterSize(long size, ref ObservableCollection<CleanDiskData> l_filedata, ref List<CleanDiskData> l_hidedata)
        {
            g_iFilterSize = size;
            if (m_threadScan != null && m_threadScan.IsAlive == true)
            {
                g_LockthreadScan = true;
            }
            if (l_filedata != null)
            {
                for (int i = 0; i < l_filedata.Count; i++)
                {

                    if (l_filedata[i].GetFileSize() < size)
                    {
                        int location = _pCleanDiskManager.GetInsertLocation(l_hidedata, l_filedata[i]);
                        // An index at or past the end appends instead of inserting.
                        if (location >= l_hidedata.Count)
                        {
                            l_hidedata.Add(l_filedata[i]);
                        }
                        else
                        {
                            l_hidedata.Insert(location, l_filedata[i]);
                        }
                        // RemoveAt shifts the next entry into slot i, so i is stepped back to
                        // examine it.
                        l_filedata.RemoveAt(i);
                        i--;
                    }
                }
            }
            if (l_hidedata != null)
            {
                for (int i = 0; i < l_hidedata.Count; i++)
                {
                    if (l_hidedata[i].GetFileSize() >= size)
                    {
                        int location = _pCleanDiskManager.GetInsertLocation(l_filedata, l_hidedata[i]);
                        if (location >= l_filedata.Count)
                        {
                            l_filedata.Add(l_hidedata[i]);
                        }
                        else
                        {
                            l_filedata.Insert(location, l_hidedata[i]);
                        }
                        l_hidedata.RemoveAt(i);
                        i--;
                    }
                }
            }
            if (g_LockthreadScan == true)
            {
                g_LockthreadScan = false;
            }
            // Reset then Set on the AutoResetEvent releases a waiting walk; a walk that is not
            // waiting finds it signaled at its next pause.
            if (m_threadScan != null && m_threadScan.IsAlive == true)
            {
                g_autoThreadEvent.Reset();
                g_autoThreadEvent.Set();
            }
        }
        /// <summary>
        /// Opens Explorer with the file selected by running %WINDIR%\explorer.exe with /select,
        /// "path" through ShellExecuteW. The short 8.3 form of the path is used when
        /// GetShortPathName can give one; when the size query returns zero the long path is passed
        /// instead, and when the second call fails nothing is opened. A missing file is ignored.
        /// </summary>
        public void OpenSpecifiedFolder(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    string sysRoot = System.Environment.GetEnvironmentVariable("WINDIR");
                    string explorerPath = sysRoot + @"\" + "explorer.exe";

                    uint size = GetShortPathName(filePath, null, 0);
                    if (size == 0)
                    {
                        string explorerArgs = "/select, \"" + filePath + "\"";
                        ShellExecuteW(IntPtr.Zero, "", explorerPath, explorerArgs, "", ShowCommands.SW_SHOW);
                    }
                    else
                    {
                        uint size_with_null = size + 1;
                        StringBuilder sb = new StringBuilder(Convert.ToInt32(size_with_null));
                        uint ret = GetShortPathName(filePath, sb, size_with_null);
                        string explorerArgs = "/select, \"" + sb.ToString() + "\"";
                        if (ret > 0)
                        {
                            ShellExecuteW(IntPtr.Zero, "", explorerPath, explorerArgs, "", ShowCommands.SW_SHOW);
                        }
                    }

                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(CleanDiskControl.NAME + "Exception on open specified folder.", ex);
                }
            }
        }

        #endregion
        #region My library

        /// <summary>
        /// True when any of Documents, Music, Pictures, Videos or Desktop resolves;
        /// Environment.GetFolderPath returns an empty string for a folder that does not exist.
        /// </summary>
        public bool CheckMyLibrary()
        {
            if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != string.Empty)
            {
                return true;
            }
            if (Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) != string.Empty)
            {
                return true;
            }
            if (Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) != string.Empty)
            {
                return true;
            }
            if (Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) != string.Empty)
            {
                return true;
            }
            if (Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) != string.Empty)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds _lScanLocationList in a fixed order: the all-locations entry, library if any
        /// library path exists, downloads and desktop if their paths are non-empty, then every
        /// fixed drive by name such as C:\. Each change goes through Dispatcher.Invoke because the
        /// list is bound to cb_Location after start-up. It also records the drive count for
        /// DiskChange.
        /// </summary>
        public void ResetScanLocationList()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                _lScanLocationList.Clear();
                _lScanLocationList.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetAllName()));
            }));

            if (TuneupUtility.Instance.GetMyLibraryPathList().Count > 0)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    _lScanLocationList.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetLibraryName()));
                }));
            }

            if (TuneupUtility.Instance.GetMyDownloadPath() != string.Empty)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    _lScanLocationList.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetDowloadName()));
                }));
            }

            if (TuneupUtility.Instance.GetDesktopDirectoryPath() != string.Empty)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    _lScanLocationList.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetDesktopName()));
                }));
            }

            DriveInfo[] allDrives = DriveInfo.GetDrives();
            // The count includes removable and network drives, though only fixed drives are added
            // below.
            m_iDrivesCount = allDrives.Count();
            foreach (DriveInfo _pDrive in allDrives)
            {
                if (_pDrive.DriveType == DriveType.Fixed)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        _lScanLocationList.Add(new ScanLocationListStructure(_pDrive.Name));
                    }));
                }
            }
        }

        /// <summary>
        /// Adds the same first entries as ResetScanLocationList under the same conditions and no
        /// drives, which keeps its indexes in line with _lScanLocationList.
        /// </summary>
        public void ResetScanLocationList_for_S_mode()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                _lScanLocationList_for_S_mode.Clear();
                _lScanLocationList_for_S_mode.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetAllName()));
            }));

            if (TuneupUtility.Instance.GetMyLibraryPathList().Count > 0)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    _lScanLocationList_for_S_mode.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetLibraryName()));
                }));
            }

            if (TuneupUtility.Instance.GetMyDownloadPath() != string.Empty)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    _lScanLocationList_for_S_mode.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetDowloadName()));
                }));
            }

            if (TuneupUtility.Instance.GetDesktopDirectoryPath() != string.Empty)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    _lScanLocationList_for_S_mode.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetDesktopName()));
                }));
            }
        }

        /// <summary>
        /// Brings _lScanLocationList in line with the machine after a drive-count change, in three
        /// passes. The first removes entries whose source is gone: an empty library list, an empty
        /// downloads or desktop path, or a drive root that no longer exists. The second adds fixed
        /// drives not yet listed while summing free and total bytes over all fixed drives. The
        /// third writes those sums to the panel if anything changed and the all-locations entry is
        /// selected.
        /// </summary>
        public void UpdateScanLocationList()
        {
            bool bUpdate = false;
            try
            {
                for (int i = 0; i < _lScanLocationList.Count(); i++)
                {
                    if (_lScanLocationList[i].ConstantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase) == false)
                    {
                        if (_lScanLocationList[i].ConstantName.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase) == true)
                        {
                            if (TuneupUtility.Instance.GetMyLibraryPathList().Count <= 0)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    // Selecting index 0 before the removal runs
                                    // cb_Location_SelectionChanged for the all-locations entry.
                                    if (cb_Location.SelectedIndex == i)
                                    {
                                        cb_Location.SelectedIndex = 0;
                                    }
                                    _lScanLocationList.RemoveAt(i);
                                }));
                                bUpdate = true;
                                // The removal has already happened inside the synchronous Invoke,
                                // so i is stepped back to examine the entry that moved into slot
                                // i.
                                i--;
                            }
                        }
                        else if (_lScanLocationList[i].ConstantName.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase) == true)
                        {
                            if (TuneupUtility.Instance.GetMyDownloadPath() == string.Empty)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (cb_Location.SelectedIndex == i)
                                    {
                                        cb_Location.SelectedIndex = 0;
                                    }
                                    _lScanLocationList.RemoveAt(i);
                                }));
                                bUpdate = true;
                                i--;
                            }
                        }
                        else if (_lScanLocationList[i].ConstantName.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase) == true)
                        {
                            if (TuneupUtility.Instance.GetDesktopDirectoryPath() == string.Empty)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (cb_Location.SelectedIndex == i)
                                    {
                                        cb_Location.SelectedIndex = 0;
                                    }
                                    _lScanLocationList.RemoveAt(i);
                                }));
                                bUpdate = true;
                                i--;
                            }
                        }
                        else if (Directory.Exists(_lScanLocationList[i].ConstantName) == false)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                if (cb_Location.SelectedIndex == i)
                                {
                                    cb_Location.SelectedIndex = 0;
                                    // Only when the vanished drive was the selected location are
                                    // its files removed from both lists, matched by path prefix in
                                    // ClearListData.
                                    if (_lScanLocationList[i].ConstantName != string.Empty)
                                    {
                                        ClearListData(_lScanLocationList[i].ConstantName);
                                    }
                                }
                                _lScanLocationList.RemoveAt(i);
                            }));

                            bUpdate = true;
                            i--;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[UpdateScanLocationList] can't remove item from list.", ex);
            }

            long FreeSpaceMB = 0;
            long TotalSpaceMB = 0;
            try
            {
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                m_iDrivesCount = allDrives.Count();
                foreach (DriveInfo drive in allDrives)
                {
                    if (drive.DriveType == DriveType.Fixed)
                    {
                        bool bMatchOne = true;
                        // A drive is added only if no entry has its name, compared
                        // case-insensitively.
                        int iListLastIndex = _lScanLocationList.Count() - 1;
                        FreeSpaceMB += drive.TotalFreeSpace;
                        TotalSpaceMB += drive.TotalSize;
                        for (int i = iListLastIndex; i >= 0; i--)
                        {
                            if (_lScanLocationList[i].ConstantName.Equals(drive.Name, StringComparison.CurrentCultureIgnoreCase) == true)
                            {
                                bMatchOne = false;
                                break;
                            }
                        }
                        if (bMatchOne == true)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                _lScanLocationList.Add(new ScanLocationListStructure(drive.Name));
                            }));
                            bUpdate = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[UpdateScanLocationList] can't add item to list.", ex);
            }

            try
            {
                bool isAll = false;
                // The selection is read on the UI thread, since this method runs on the timer
                // thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        isAll = true;
                    }
                }));
                if (bUpdate && isAll)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        m_DiskData.FreeSpaceSize = FreeSpaceMB;
                        m_DiskData.TotalSpaceSize = TotalSpaceMB;
                    }));
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[UpdateScanLocationList] can't update free space data.", ex);
            }
        }

        #endregion
        #region Function

        /// <summary>
        /// Finds the fixed drive whose Name equals the argument exactly and case-sensitively, so
        /// "C:\" matches but "c:\" and "C:" do not; returns null when nothing matches or the drive
        /// is not fixed.
        /// </summary>
        public DriveInfo GetDriveInfo(string str_TargetDrive)
        {
            DriveInfo _pTargetDriveInfo = null;

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if ((drive.DriveType == DriveType.Fixed) && (str_TargetDrive.Equals(drive.Name) == true))
                {
                    _pTargetDriveInfo = drive;
                    break;
                }
            }
            return _pTargetDriveInfo;
        }

        /// <summary>
        /// Replaces any sort on the default view of lsv_Clean's source with one SortDescription on
        /// the named property; the view keeps applying it, so entries added later appear in sorted
        /// order. An empty name leaves the current sort, IsReadOnly is set around the change and a
        /// failure is logged.
        /// </summary>
        private void DataSort(string sortBy, ListSortDirection direction)
        {
            if (sortBy == string.Empty)
            {
                return;
            }
            try
            {
                lsv_Clean.IsReadOnly = true;

                ICollectionView dataView = CollectionViewSource.GetDefaultView(lsv_Clean.ItemsSource);
                dataView.SortDescriptions.Clear();
                SortDescription s_ptime = new SortDescription(sortBy, direction);
                dataView.SortDescriptions.Add(s_ptime);
                dataView.Refresh();

                lsv_Clean.IsReadOnly = false;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[DataSort] Can't sort data.", ex);
            }
        }

        /// <summary>
        /// Switches the UI between idle and scanning and returns false if the switch threw.
        /// Starting, only from idle, locks the combo and grid, disables the scan button, shows the
        /// progress bar and cancel button, disposes the file watchers, resets the bar and starts
        /// the simulated progress. Stopping, only while scanning, reverses the controls. Any other
        /// call changes nothing and returns true, for example a second stop after a cancel.
        /// m_bScanning flips only after a successful switch.
        /// </summary>
        private bool ChangeScanningStatus(bool startScanning = false)
        {
            bool isScuccess = true;
            if (m_bScanning == false && startScanning == true)
            {
                Scanning = true;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        gd_NoBigFile.Visibility = Visibility.Hidden;
                        string GradeString = _lScanLocationList[cb_Location.SelectedIndex].ShowName;
                        cb_Location.IsHitTestVisible = false;
                        lsv_Clean.IsHitTestVisible = false;
                        btn_ScaningDisk.IsEnabled = false;
                        sp_ScanningButton.Visibility = Visibility.Collapsed;
                        sp_ScanningBar.Visibility = Visibility.Visible;
                        pbar_ScanningDiskItemsControl.Visibility = Visibility.Visible;
                        pbar_ScanningDisk.Visibility = Visibility.Visible;
                        img_CancelBtnItemsControl.Visibility = Visibility.Visible;
                        img_CancelBtn.Visibility = Visibility.Visible;
                        ReleaseFSWEvent();
                        // Total 1, scanned 0 and a zero animation time set the bar to 0 at once.
                        _pUpdateProgressBarDelegate(new ScanProgressEventArgs(1, 0, 0));
                        SimulateProgress();
                        _bHaveScan = true;
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(CleanDiskControl.NAME + "[ChangeStatus] Can't change start status to start.", ex);
                        isScuccess = false;
                    }
                }));
                if (isScuccess == true)
                {
                    m_bScanning = true;
                }
            }
            else if (m_bScanning == true && startScanning == false)
            {
                Scanning = false;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        cb_Location.IsHitTestVisible = true;
                        lsv_Clean.IsHitTestVisible = true;
                        btn_ScaningDisk.IsEnabled = true;
                        sp_ScanningButton.Visibility = Visibility.Visible;
                        sp_ScanningBar.Visibility = Visibility.Hidden;
                        gd_NoBigFile.Visibility = Visibility.Visible;
                        pbar_ScanningDiskItemsControl.Visibility = Visibility.Collapsed;
                        pbar_ScanningDiskItemsControl.IsTabStop = false;
                        pbar_ScanningDisk.Visibility = Visibility.Collapsed;
                        img_CancelBtn.IsTabStop = false;
                        img_CancelBtn.Visibility = Visibility.Collapsed;
                        img_CancelBtnItemsControl.Visibility = Visibility.Collapsed;
                        img_CancelBtnItemsControl.IsTabStop = false;
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(CleanDiskControl.NAME + "[ChangeStatus] Can't change scanning status to stop.", ex);
                        isScuccess = false;
                    }
                }));
                if (isScuccess == true)
                {
                    m_bScanning = false;
                }
            }
            return isScuccess;
        }

        /// <summary>
        /// Sets the cancel flag, then waits up to one second on the UI thread for the scan thread
        /// to end before restoring the idle UI. The walk sees the flag at its next checkpoint, and
        /// ThreadScan then skips its final progress and UI update.
        /// </summary>
        private void img_CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                g_CancelthreadScan = true;
                if (m_threadScan != null && m_threadScan.IsAlive == true)
                {
                    try
                    {
                        m_threadScan.Join(1000);
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(CleanDiskControl.NAME + "[img_CancelBtn_Click] can't stop thread", ex);
                    }
                }
                ChangeScanningStatus(false);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(CleanDiskControl.NAME + "[img_CancelBtn_PreviewMouseDown] can't scan.", ex);
            }
        }

        /// <summary>
        /// Double-clicking a row reports the action and opens Explorer on the file; a file deleted
        /// in the meantime is ignored.
        /// </summary>
        private void listViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            CleanDiskData _pItemData = (sender as DataGridRow).DataContext as CleanDiskData;
            string filepath = _pItemData.Filefullpath;
            if (!File.Exists(filepath))
            {
                return;
            }
            SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_DiskCleaner_ShowFile, "mouse double click to open it, file : " + _pItemData.Filefullpath);
            OpenSpecifiedFolder(filepath);
        }

        /// <summary>
        /// Removes every entry from both lists whose path begins with str_Path, ignoring case, so
        /// "E:\" removes e:\Videos\a.mkv. An empty path removes nothing. Called inside
        /// UpdateScanLocationList's Dispatcher.Invoke, so both lists change on the UI thread.
        /// </summary>
        private void ClearListData(string str_Path)
        {
            if (str_Path != string.Empty)
            {
                try
                {
                    for (int i = 0; i < l_filedata.Count(); i++)
                    {
                        if (l_filedata[i].Filefullpath.IndexOf(str_Path, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            l_filedata.RemoveAt(i);
                            i--;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.w(CleanDiskControl.NAME + "[ClearListData] cant't clean l_filedata list.", ex);
                }
                try
                {
                    for (int i = 0; i < l_hidedata.Count(); i++)
                    {
                        if (l_hidedata[i].Filefullpath.IndexOf(str_Path, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            l_hidedata.RemoveAt(i);
                            i--;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.w(CleanDiskControl.NAME + "[ClearListData] cant't clean l_hidedata list.", ex);
                }
            }
        }

        /// <summary>
        /// How it work
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_HowItWorkDiskCleaner_Click(object sender, RoutedEventArgs e)
        {
            // Reports the click, then shows the one-button tips dialog titled by MUI_DiskCleaner.
            SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_DiskCleaner_AboutDisk, null);
            Alririo.CareCenter.ACCUIElements.DialogType_S.arg argument = new Alririo.CareCenter.ACCUIElements.DialogType_S.arg((string)System.Windows.Application.Current.FindResource("MUI_DiskCleaner"), MUIStringCleanDiskData.Instance.DiskCleanerTips, "OK");
            Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.TypeS, argument);
        }

        /// <summary>
        /// Both flags stay false until the first SelectionChanged of their combo, raised when
        /// ThreadCleanDiskInitial selects index 0, so page set-up starts no scan; every later
        /// selection does.
        /// </summary>
        bool first_Location_EnterTuenupPage = false;
        bool first_Filter_EnterTuenupPage = false;
        /// <summary>
        /// Applies the chosen filter, then rescans. The ComboBoxItem's Tag text becomes
        /// _strSelectedFilterSize and fills the no-file message, and the five known tags map to
        /// Filter values passed to ChangeFilterSize; any other tag leaves the threshold as it was.
        /// After the first selection, and while no scan is flagged, both lists are cleared and the
        /// selected location is scanned again as in btn_ScaningDisk_Click.
        /// </summary>
        private void cb_Filter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (l_filedata != null && l_hidedata != null)
            {
                if ((sender as System.Windows.Controls.ComboBox).SelectedItem == null)
                {
                    return;
                }
                int iFilterIndex = (sender as System.Windows.Controls.ComboBox).SelectedIndex;
                System.Windows.Controls.ComboBoxItem menuitem = (System.Windows.Controls.ComboBoxItem)(sender as System.Windows.Controls.ComboBox).Items[iFilterIndex];
                try
                {
                    string tag = menuitem.Tag.ToString();
                    SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_DiskCleaner_ChangeFileSize, "Change filter size : " + tag);

                    _strSelectedFilterSize = tag;
                    tb_NoBigFile.Text = MUIStringCleanDiskData.Instance.NoFileGreaterThan.Replace("{0}", _strSelectedFilterSize);

                    switch (tag)
                    {
                        case "100 MB":
                            ChangeFilterSize(Filter.i_fileSize100M, ref l_filedata, ref l_hidedata);
                            break;
                        case "500 MB":
                            ChangeFilterSize(Filter.i_fileSize500M, ref l_filedata, ref l_hidedata);
                            break;
                        case "1 GB":
                            ChangeFilterSize(Filter.i_fileSize1G, ref l_filedata, ref l_hidedata);
                            break;
                        case "5 GB":
                            ChangeFilterSize(Filter.i_fileSize5G, ref l_filedata, ref l_hidedata);
                            break;
                        case "10 GB":
                            ChangeFilterSize(Filter.i_fileSize10G, ref l_filedata, ref l_hidedata);
                            break;
                    }
                    
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(CleanDiskControl.NAME + "[mi_Filter_Click] Can't change filter size to " + menuitem.Tag.ToString(), ex);
                }
            }

            // Scanning blocks a second start while a scan is already flagged as running.
            if (first_Filter_EnterTuenupPage && !Scanning)
            {
                try
                {
                    if (m_bScanning == false)
                    {
                        DriveInfo[] allDrives = DriveInfo.GetDrives();
                        if (l_filedata != null)
                        {
                            l_filedata.Clear();
                        }
                        if (l_hidedata != null)
                        {
                            l_hidedata.Clear();
                        }
                        if (ChangeScanningStatus(true) == false)
                        {
                            return;
                        }

                        string str_ScanTarget = string.Empty;
                        long long_TotalSize = 0;

                        if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase) == true)
                        {
                            str_ScanTarget = TuneupUtility.Instance.GetAllName();
                        }
                        else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase) == true)
                        {
                            str_ScanTarget = TuneupUtility.Instance.GetDesktopName();
                        }
                        else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase) == true)
                        {
                            str_ScanTarget = TuneupUtility.Instance.GetDowloadName();
                        }
                        else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase) == true)
                        {
                            str_ScanTarget = TuneupUtility.Instance.GetLibraryName();
                        }
                        else
                        {
                            foreach (DriveInfo drive in allDrives)
                            {
                                if ((drive.DriveType == DriveType.Fixed) && (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(drive.Name, StringComparison.CurrentCultureIgnoreCase) == true))
                                {
                                    str_ScanTarget = drive.Name;
                                    long_TotalSize = drive.TotalSize - drive.TotalFreeSpace;
                                    break;
                                }
                            }
                        }

                        SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_DiskCleaner_StartScan, "Scaning target : " + str_ScanTarget);
                        StartScanning(str_ScanTarget.ToString(), long_TotalSize, allDrives);
                    }
                    else
                    {
                        g_CancelthreadScan = true;
                        TuneupUtility.Instance.StopThread(m_threadScan, CleanDiskControl.NAME + "_btn_ScaningDisk_Click", 1000);
                        g_autoThreadEvent.Close();
                        ChangeScanningStatus(false);
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(CleanDiskControl.NAME + "[btn_ScaningDisk_Click] can't scan.", ex);
                    g_CancelthreadScan = true;
                    TuneupUtility.Instance.StopThread(m_threadScan, CleanDiskControl.NAME + "[_btn_ScaningDisk_Click]", 1000);
                    ChangeScanningStatus(false);
                }

                Scanning = true;
            }
            first_Filter_EnterTuenupPage = true;
        }
        #endregion

        private void btn_press(object sender, RoutedEventArgs e)
        {
            btn_ScaningDisk.Source = btnScan_p;
        }

        private void btn_MouseEnter(object sender, RoutedEventArgs e)
        {
            btn_ScaningDisk.Source = btnScan_h;
        }

        private void btn_MouseLeave(object sender, RoutedEventArgs e)
        {
            btn_ScaningDisk.Source = btnScan_n;
        }
    }
}
