/*
 * Lets the user find large files on fixed drives or in the library, downloads and desktop folders,
 * then open their folder or delete them. The constructor queues ThreadCleanDiskInitial to build
 * the location list and bind the grid. A scan can start from the scan button or from a later
 * change of location or size filter. It switches the page through ChangeScanningStatus and queues
 * ThreadScan, which walks folders with TraverseTreeIteration and posts each hit to the UI thread
 * through AddDataToList. Files at or above the current filter go to l_filedata, shown in
 * lsv_Clean, and smaller ones above the lowest filter go to l_hidedata, so ChangeFilterSize can
 * move entries between the two lists without rescanning. The worker and the UI share volatile
 * flags and an AutoResetEvent for cancel and pause, each listed file gets a FileSystemWatcher that
 * drops its entry when the file is deleted, and a debounced device-change timer refreshes the
 * drive list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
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
using System.Windows.Threading;
using ACCPipes;
using Alririo.CareCenter.ACCUIElements;
using static Alririo.CareCenter.ACCUIElements.Dialog;
using Alririo.CareCenter.ACCUtilities;
using static Alririo.CareCenter.Plugin.ACCPlugin;
using PelroRix;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// CleanDiskControl.xaml 的互動邏輯
    /// </summary>
    public partial class CleanDiskControl : Alririo.CareCenter.ACCUIElements.PageControl
    {
        /// <summary>
        /// Milliseconds shared by several waits: the debounce delay of _pDeviceChangeTimer, the
        /// poll step in DiskChange, and the timeout passed to StopThread and Thread.Join when a
        /// worker is stopped.
        /// </summary>
        private const int NETWORK_CHANGED_MONITOR_TIME = 1000;
        /// <summary>
        /// Prefix put in front of every log message and StopThread label written by this class.
        /// </summary>
        private static String NAME = "[CleanDiskControl] ";
        /// <summary>
        /// Image folder name for the current screen DPI: values above 144 are clamped to "192" and
        /// others are used as they are, so 120 gives "120" and 168 gives "192". UIDPI() is read
        /// once for the test and again for the string.
        /// </summary>
        private static String DPI = PelroRix.CommLib.UIDPI() > 144 ? "192" : PelroRix.CommLib.UIDPI().ToString();
        /// <summary>
        /// Extra image subfolder: "CareCenter/" when the model type string is "Consumer", empty
        /// otherwise. It sits between the brand folder and the DPI folder in the scan button image
        /// URIs.
        /// </summary>
        private static string Evr = CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "CareCenter/" : "";

        /// <summary>
        /// Cancel flag read by TraverseTreeIteration before each folder, file and subfolder. It
        /// starts true, ThreadScan clears it when it begins and sets it again when it ends, and the
        /// cancel paths set it so the walk returns at its next check point.
        /// </summary>
        private volatile bool g_CancelthreadScan = true;
        /// <summary>
        /// Stop request for the simulated progress: TimerProgressSimulate disposes its timer on the
        /// first tick that sees it true. SimulateProgress clears it, and Release and
        /// UpdatePrograssBar set it.
        /// </summary>
        private volatile bool m_CancelthreadProgressBarSim = true;

        /// <summary>
        /// Entries shown in lsv_Clean. Its CollectionChanged handler shows the no-big-file panel
        /// whenever it becomes empty. New entries arrive through the dispatcher from AddDataToList.
        /// </summary>
        private ObservableCollection<CleanDiskData> l_filedata;
        /// <summary>
        /// Scanned files below the current filter but at or above Filter.i_fileSize100M. They stay
        /// here so a smaller filter can bring them back without a new scan.
        /// </summary>
        private List<CleanDiskData> l_hidedata;
        private CleanDiskManager _pCleanDiskManager;
        private Thread m_threadScan;
        private Thread m_thdCleanDiskInitial;
        /// <summary>
        /// Current display threshold, compared with each file's length in whole KB (Length / 1024).
        /// It starts at Filter.i_fileSize100M and is changed by ChangeFilterSize.
        /// </summary>
        private long g_iFilterSize = Filter.i_fileSize100M;
        /// <summary>
        /// Thread handle checked by Release and UpdatePrograssBar when they stop the progress
        /// simulation.
        /// </summary>
        private Thread _pThreadProgressBarSimulation;
        /// <summary>
        /// Pause request: while true, the walk blocks on g_autoThreadEvent at its next check point.
        /// ChangeFilterSize sets it around its list moves and clears it afterwards.
        /// </summary>
        private volatile bool g_LockthreadScan;
        /// <summary>
        /// Created signaled by StartScanning for each scan. ChangeFilterSize sets it to release a
        /// walk paused by g_LockthreadScan, and the scan end and cancel paths close it.
        /// </summary>
        private AutoResetEvent g_autoThreadEvent;
        TimeSpan MaxWorkerThreadTimeout = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// Location entries bound to cb_Location outside S mode: All first, then library, downloads
        /// and desktop when present, then one entry per fixed drive root. The scan-target and
        /// disk-size lookups all index this list by the combo's selected index.
        /// </summary>
        private ObservableCollection<ScanLocationListStructure> _lScanLocationList;
        /// <summary>
        /// The same kind of list without drive entries, created and bound to cb_Location only in S
        /// mode.
        /// </summary>
        private ObservableCollection<ScanLocationListStructure> _lScanLocationList_for_S_mode;
        /// <summary>
        /// Free and total space shown by sp_FreeSpace through data binding. reCalculateDiskSize and
        /// UpdateScanLocationList write it.
        /// </summary>
        public DiskSizeData m_DiskData;
        private UpdateProgressBarDelegate _pUpdateProgressBarDelegate;
        /// <summary>
        /// Disk interface change source. Its DevicesChangeEvent restarts _pDeviceChangeTimer
        /// through TriggerDeviceTimerCheck.
        /// </summary>
        public DeviceChangeDetector _pDiskChangeDetector;
        /// <summary>
        /// Debounce timer: each device event restarts it, and its Elapsed runs DiskChange on a pool
        /// thread, which stops it. It is also the lock object shared by those two methods.
        /// </summary>
        private System.Timers.Timer _pDeviceChangeTimer = new System.Timers.Timer();

        /// <summary>
        /// Set by ChangeScanningStatus only after the UI switch succeeded. The scan entry points
        /// read it to choose between starting and cancelling.
        /// </summary>
        private bool m_bScanning = false; // scanning in process flag, should not be changed by thread
        /// <summary>
        /// Set at the start of each ChangeScanningStatus transition, and again by
        /// cb_Filter_SelectionChanged after it starts a scan. That handler skips its rescan while
        /// this is true.
        /// </summary>
        private bool Scanning = false; // scanning in process flag, should not be changed by thread

        /// <summary>
        /// Set true once ChangeScanningStatus has switched the page to scanning.
        /// </summary>
        private bool _bHaveScan = false; // flag for ScanLocationSelectionChange event
        /// <summary>
        /// One watcher per listed file, filled by MonitorFile. ReleaseFSWEvent disposes them at the
        /// start of each scan and in Release.
        /// </summary>
        public List<System.IO.FileSystemWatcher> l_FSWList;
        /// <summary>
        /// Count of all drives of any type, taken by ResetScanLocationList and
        /// UpdateScanLocationList. DiskChange waits for the live count to differ from it.
        /// </summary>
        private int m_iDrivesCount;


        // Progress simulation
        private System.Timers.Timer _pProgressSimulateTimer;
        /// <summary>
        /// Ticks of the progress simulation. Each tick is reported as that many percent of a total
        /// of 100.
        /// </summary>
        private int i_ProgressSimulateCount = 0; // simulate progress upgrading count

        /// <summary>
        /// Index of the location last chosen in cb_Location. reCalculateDiskSize reads the matching
        /// _lScanLocationList entry.
        /// </summary>
        private int i_SelectedItem; // for ScanLocationSelectionChange event
        /// <summary>
        /// Tag text of the chosen size filter. It is used in the no-big-file message and in the
        /// delete events sent through SendGAManager.
        /// </summary>
        private String _strSelectedFilterSize = "100 MB";

        /// <summary>
        /// Scan button images for the normal, hover, pressed and disabled states, built in the
        /// constructor from the Evr and DPI folders.
        /// </summary>
        private BitmapImage btnScan_n;
        private BitmapImage btnScan_h;
        private BitmapImage btnScan_p;
        private BitmapImage btnScan_d;

        /// <summary>
        /// Confirmation window of the current delete. DeleteFile unsubscribes from its event when
        /// the answer arrives.
        /// </summary>
        private DeleteItemWindow _pDeleteItemWindow;
        /// <summary>
        /// Header of the last sorted column and its direction, null until the first header click.
        /// lsv_Clean_Click toggles the direction on a repeat click and dims the previous header on
        /// a new one.
        /// </summary>
        private DataGridColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection = ListSortDirection.Descending;

        private bool first_Location_EnterTuenupPage = false; //判斷是否進入TuneupPage後，改變第一次location/ 避免剛endter page就scan
        private bool first_Filter_EnterTuenupPage = false; //判斷是否進入TuneupPage後，改變第一次Filter/ 避免剛endter page就scan

        /// <summary>
        /// Builds the page in an order the later steps need. Resources are merged before the header
        /// templates are looked up. The collections exist before ThreadCleanDiskInitial is queued,
        /// because that worker fills the location list and binds l_filedata. The image objects
        /// exist before the button is given the normal one.
        /// </summary>
        public CleanDiskControl()
        {
            InitializeComponent();
            // Merges the style dictionary for the current DPI into this control's resources.
            // InitialHeadTemplate looks up its header templates after this merge.
            LoadResource();

            // 語系字串
            InitialMUIString();

            // 新增Head template
            InitialHeadTemplate();

            // 新增列表
            l_hidedata = new List<CleanDiskData>();
            l_filedata = new ObservableCollection<CleanDiskData>();
            // Keeps the no-big-file panel in step with whether the list is empty, on every add,
            // remove or clear.
            l_filedata.CollectionChanged += this.OnCollectionChanged;  

            // location all, desktop, pictures, videos, txt
            _lScanLocationList = new ObservableCollection<ScanLocationListStructure>();
            
            // Empty until AddDataToList registers a watcher for each listed file.
            l_FSWList = new List<FileSystemWatcher>();

            // The S-mode location list exists only in S mode. The init worker tests the same mode
            // before filling or binding it.
            if(EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                _lScanLocationList_for_S_mode = new ObservableCollection<ScanLocationListStructure>();
            }

            // Created before the binding below, so sp_FreeSpace sees the same object that later
            // size updates change.
            m_DiskData = new DiskSizeData();
            _pCleanDiskManager = new CleanDiskManager();
            // Wraps UpdatePrograssBar so workers can hand it to Dispatcher.Invoke. The direct
            // calls to it happen inside dispatcher actions.
            _pUpdateProgressBarDelegate = new UpdateProgressBarDelegate(UpdatePrograssBar);

            // DiskChange runs on a pool thread when the debounce timer fires.
            _pDeviceChangeTimer.Elapsed += DiskChange;

            // Binding disk data to free space
            sp_FreeSpace.DataContext = m_DiskData;
            
            // Initial disk and thread data
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadCleanDiskInitial));

            // Scan button -create BitmapImage object
            btnScan_n = new BitmapImage(new Uri("/ACCTuneUpPlg;component/Resource/Images/Alririo/" + Evr + DPI + "/btn_scan_n.png", UriKind.Relative));
            btnScan_h = new BitmapImage(new Uri("/ACCTuneUpPlg;component/Resource/Images/Alririo/" + Evr + DPI + "/btn_scan_m.png", UriKind.Relative));
            btnScan_p = new BitmapImage(new Uri("/ACCTuneUpPlg;component/Resource/Images/Alririo/" + Evr + DPI + "/btn_scan_p.png", UriKind.Relative));
            btnScan_d = new BitmapImage(new Uri("/ACCTuneUpPlg;component/Resource/Images/Alririo/" + Evr + DPI + "/btn_scan_d.png", UriKind.Relative));

            // Starts in the normal state; the mouse handlers at the end of the class swap among
            // the four images.
            btn_ScaningDisk.Source = btnScan_n;
            AutomationProperties.SetName(btn_ScaningDisk_Button, (string)Application.Current.FindResource("MUI_StartScan"));
                //輔助工具check button時 唸成 StartScan

            // Set nothing to show in scanning page
            tb_NoBigFileItemsControl.Visibility = System.Windows.Visibility.Collapsed;
            // Hidden controls also leave the tab order, so keyboard focus does not land on them
            // before a scan.
            tb_NoBigFileItemsControl.IsTabStop = false;
            tb_NoBigFile.Visibility = System.Windows.Visibility.Collapsed;

            // Set progress bar
            pbar_ScanningDiskItemsControl.Visibility = System.Windows.Visibility.Collapsed;
            pbar_ScanningDiskItemsControl.IsTabStop = false;

            // ITEM - Set cancel button
            img_CancelBtnItemsControl.Visibility = System.Windows.Visibility.Collapsed;
            img_CancelBtnItemsControl.IsTabStop = false;
            img_CancelBtn.Visibility = System.Windows.Visibility.Collapsed;
            img_CancelBtn.IsTabStop = false;
        }

        /// <summary>
        /// Loads the style dictionary for the model type and DPI, for example AlririoStyle_144.xaml
        /// at 144 DPI. Consumer models use the CareCenter folder and others the other folder. If
        /// setting Source throws, the 96 DPI file of the same folder is used instead. Existing
        /// merged dictionaries are removed first, so each load replaces the earlier style rather
        /// than stacking on it.
        /// </summary>
        private void LoadResource()
        {
            string bran = string.Empty;
            int dpi = 96;
            ResourceDictionary res = new ResourceDictionary();
            dpi = CheckEnvironment.Instance.DPI;
            bran = CheckEnvironment.Instance.Brand.Replace(" ", string.Empty);

            if (Alririo.CareCenter.ACCUtilities.CheckEnvironment.Instance.CheckModelType() == ModelType.Consumer)
            {
                try
                {
                    res.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_" + dpi.ToString() + ".xaml");
                }
                catch (System.Exception)
                {
                    res.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_96.xaml");
                }
            }
            else
            {
                try
                {
                    res.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_" + dpi.ToString() + ".xaml");
                }
                catch (System.Exception)
                {
                    res.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_96.xaml");
                }
            }


            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            if (res != null)
            {
                this.Resources.MergedDictionaries.Add(res);
            }
        }

        /// <summary>
        /// close all timer and thread.
        /// </summary>
        public void Release()
        {
            // Stops everything the page started, in this order: file watchers, both lists, the
            // init thread, the scan thread and the progress simulation. One exception, logged
            // below, ends the whole teardown and skips the later steps.
            try
            {
                // Watchers go first so no Deleted event arrives while the lists are being cleared.
                ReleaseFSWEvent();

                if (l_filedata != null && l_filedata.Count() > 0)
                {
                    l_filedata.Clear();
                }

                if (l_hidedata != null && l_hidedata.Count() > 0)
                {
                    l_hidedata.Clear();
                }

                // Runs only when a live thread is held in m_thdCleanDiskInitial; the reference is
                // dropped afterwards.
                if (m_thdCleanDiskInitial != null && m_thdCleanDiskInitial.IsAlive)
                {
                    // cancel thread CleanDiskInitial
                    m_thdCleanDiskInitial.Abort();
                    TuneupUtility.Instance.StopThread(m_thdCleanDiskInitial, NAME, NETWORK_CHANGED_MONITOR_TIME);
                    m_thdCleanDiskInitial = null;
                }

                // The scan thread gets StopThread with the 1000 ms wait, then Abort, and the
                // reference is dropped.
                if (m_threadScan != null && m_threadScan.IsAlive)
                {
                    // cancel thread scan
                    TuneupUtility.Instance.StopThread(m_threadScan, NAME, NETWORK_CHANGED_MONITOR_TIME);

                    m_threadScan.Abort();
                    m_threadScan = null;
                }

                // The flag makes the simulation timer dispose itself on its next tick.
                if (_pThreadProgressBarSimulation != null && _pThreadProgressBarSimulation.IsAlive)
                {
                    // cancel monitorProgress
                    m_CancelthreadProgressBarSim = true;
                    TuneupUtility.Instance.StopThread(_pThreadProgressBarSimulation, NAME, NETWORK_CHANGED_MONITOR_TIME);
                    _pThreadProgressBarSimulation = null;
                }
                
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "Exception on Release.", ex);
            }
        }

        /// <summary>
        /// Release FileSystemWatcher list event
        /// </summary>
        private void ReleaseFSWEvent()
        {
            // Unhooks FSW_Deleted before Dispose, so these watchers no longer reach the lists,
            // then empties the list. Null slots are skipped.
            if (l_FSWList != null)
            {
                for (int i = 0; i < l_FSWList.Count(); i++ )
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

        /// <summary>
        /// Initial Header template
        /// </summary>
        private void InitialHeadTemplate()
        {
            // Each column gets its own try, so a missing template for one column does not stop the
            // others. The size column gets its down-arrow template to match the default descending
            // size sort applied in ThreadCleanDiskInitial. Name and last access get the dimmed
            // arrow.
            try
            {
                lsv_FileSize.HeaderTemplate = FindResource("HeaderTemplateArrowDownFilsterSize") as DataTemplate;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[InitialHeadTemplate] can't apply HeaderTemplateArrowDownFilsterSize.", ex);
            }

            try
            {
                lsv_FileName.HeaderTemplate = FindResource("HeaderTemplateArrowDownhalfOpacity") as DataTemplate;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[InitialHeadTemplate] can't apply HeaderTemplateArrowDownhalfOpacity.", ex);

            }

            try
            {
                lsv_LastAccess.HeaderTemplate = FindResource("HeaderTemplateArrowDownhalfOpacity") as DataTemplate;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[InitialHeadTemplate] can't apply HeaderTemplateArrowDownhalfOpacity.", ex);
            }


        }

        /// <summary>
        /// Initial MUI string
        /// </summary>
        private void InitialMUIString()
        {
            // Looks up MUI_StartScan and, when it is longer than 12 characters, splits it at
            // spaces into a local array. A failed lookup, or a resource that is not a string, is
            // logged.
            try
            {
                string btnScan = (string)Application.Current.FindResource("MUI_StartScan");
                if (btnScan.ToCharArray().Length > 12)
                {
                    string[] btnStrArray = btnScan.Split(new Char[] { ' ' });                   
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[InitialMUIString] can't load MUI wording.", ex);
            }
        }

        /// <summary>
        /// Handle CollectionChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Queues the visibility change on the UI thread with BeginInvoke. When the list is
            // empty, the panel, its text and its item control are shown. Otherwise they are
            // collapsed, and only when the panel is not already collapsed.
            if (l_filedata.Count() == 0)
            {
                base.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        sp_NoBigFile.Visibility = System.Windows.Visibility.Visible;
                        tb_NoBigFile.Visibility = System.Windows.Visibility.Visible;
                        tb_NoBigFileItemsControl.Visibility = System.Windows.Visibility.Visible;
                    }));
            }
            else
            {
                base.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if(sp_NoBigFile.Visibility != Visibility.Collapsed)
                        {
                        sp_NoBigFile.Visibility = System.Windows.Visibility.Collapsed;
                        tb_NoBigFile.Visibility = System.Windows.Visibility.Collapsed;
                        tb_NoBigFileItemsControl.Visibility = System.Windows.Visibility.Collapsed;
                        tb_NoBigFileItemsControl.IsTabStop = false;
                        }
                    }));
            }
        }

        /// <summary>
        /// Thread to initial the CleanDisk
        /// </summary>
        private void ThreadCleanDiskInitial(Object state)
        {
            // Runs on a pool thread. The reset methods marshal each list change to the UI thread
            // themselves. One synchronous dispatcher call then binds both combo boxes and the grid
            // and applies the default size sort. Setting SelectedIndex to 0 can raise the
            // SelectionChanged handlers, whose first-entry flags keep these initial selections
            // from starting a scan. Subscribing to disk changes comes last, and any failure is
            // logged and ends the remaining steps.
            try
            {
                // initial scan location list 
                ResetScanLocationList();
                if(EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    ResetScanLocationList_for_S_mode();
                }
                base.Dispatcher.Invoke(new Action(() =>
                    {
                        // 搜尋目標絆選項
                        if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                        {
                            cb_Location.ItemsSource = _lScanLocationList_for_S_mode;
                        }
                        else
                        {
                            cb_Location.ItemsSource = _lScanLocationList;
                        }
                        // Shows each entry's ShowName, while ConstantName stays the value used to
                        // pick the scan target.
                        cb_Location.DisplayMemberPath = "ShowName";
                        cb_Location.SelectedIndex = 0;

                        // 改變檔案過濾條件
                        cb_Filter.SelectedIndex = 0;

                        // CleanDisk顯示清單
                        lsv_Clean.ItemsSource = l_filedata;
                        // Matches the size header's down arrow set by InitialHeadTemplate.
                        DataSort("PureFileSize", ListSortDirection.Descending);

                    }));

                // Device events for the disk interface class restart the debounce timer instead of
                // updating the list directly.
                Guid diskGuid = DiagnosticPlugin.PnPDeviceHandler.GetDeviceInterfaceGuid(DiagnosticPlugin.DeviceInterfaceGUID.GUID_DEVINTERFACE_DISK);
                _pDiskChangeDetector = DeviceChnageInstance.Instance.GetDeviceChangeInstance(diskGuid);
                _pDiskChangeDetector.DevicesChangeEvent += TriggerDeviceTimerCheck;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[m_thdCleanDiskInitial] fail.", ex);
            }
        }

        /// <summary>
        /// Trigger the device change detect timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TriggerDeviceTimerCheck(Object sender, EventArgs e)
        {
            // Restarting the timer on each event debounces bursts. With events at 0, 300 and 600
            // ms, DiskChange fires once, at about 1600 ms. The lock keeps this restart from
            // interleaving with DiskChange stopping the timer.
            lock (_pDeviceChangeTimer)
            {
                _pDeviceChangeTimer.Stop();
                _pDeviceChangeTimer.Interval = NETWORK_CHANGED_MONITOR_TIME;
                _pDeviceChangeTimer.Start();
            }
        }       

        /// <summary>
        /// Sort the list by the clicked column header
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lsv_Clean_Click(object sender, RoutedEventArgs e)
        {

            // Handles clicks routed from the grid, marking every one handled; sources that are not
            // a DataGridColumnHeader do nothing more. A new column sorts descending, except that
            // the first header click ever, when it is on Size, sorts ascending because Size starts
            // out descending. A repeat click on the same header toggles. Example: clicking Size
            // gives ascending, then Name gives descending, then Name again gives ascending.
            DataGridColumnHeader column = e.OriginalSource as DataGridColumnHeader;
            e.Handled = true;

            try
            {

                if (column != null)
                {
                    ListSortDirection direction;
                    // The header's display position is turned into CleanDiskColumnIndex by its
                    // numeric value, so the enum has to list the columns in their on-screen order.
                    CleanDiskColumnIndex era_Index = (CleanDiskColumnIndex)Enum.Parse(typeof(CleanDiskColumnIndex), column.Column.DisplayIndex.ToString());

                    // 設定排序方向
                    if (column != _lastHeaderClicked)
                    {
                        
                        if (era_Index == CleanDiskColumnIndex.Size && _lastHeaderClicked == null)
                        {
                            direction = ListSortDirection.Ascending;
                        }
                        else
                        {                            
                            direction = ListSortDirection.Descending;
                        }
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    // 設定排序條件
                    string sortBy = _pCleanDiskManager.ConvertHeaderToPropertyName(era_Index);
                    // An unmapped column changes nothing: no sort, no arrow change, and the
                    // last-clicked state stays as it was.
                    if (sortBy == String.Empty)
                    {
                        return;
                    }

                    // 排序
                    DataSort(sortBy, direction);

                    // 換向上下箭頭
                    if (direction == ListSortDirection.Ascending)
                    {
                        // The size column has its own arrow templates; every other column shares
                        // the generic up and down ones.
                        if (era_Index == CleanDiskColumnIndex.Size)
                        {
                            column.Column.HeaderTemplate = FindResource("HeaderTemplateArrowUpFilsterSize") as DataTemplate;
                        }
                        else
                        {
                            column.Column.HeaderTemplate = FindResource("HeaderTemplateArrowUp") as DataTemplate;
                        }
                    }
                    else 
                    {
                        if (era_Index == CleanDiskColumnIndex.Size)
                        {
                            column.Column.HeaderTemplate = FindResource("HeaderTemplateArrowDownFilsterSize") as DataTemplate;
                        }
                        else
                        {
                            column.Column.HeaderTemplate = FindResource("HeaderTemplateArrowDown") as DataTemplate;
                        }
                    }

                    // 換目前header的上下箭頭
                    if (_lastHeaderClicked == null)
                    {
                        // On the first header click the size column still shows its bright default
                        // arrow, so it is dimmed unless it is the column just clicked.
                        if (era_Index != CleanDiskColumnIndex.Size)
                        {
                            lsv_FileSize.HeaderTemplate = FindResource("HeaderTemplateArrowFilsterSizeHalfOpacity") as DataTemplate;
                        }
                    }
                    else if (_lastHeaderClicked != column)
                    {
                        // The previously sorted column goes back to a dimmed arrow, using the size
                        // variant when that column was Size.
                        CleanDiskColumnIndex last_Index = (CleanDiskColumnIndex)Enum.Parse(typeof(CleanDiskColumnIndex), _lastHeaderClicked.Column.DisplayIndex.ToString());
                        if (last_Index == CleanDiskColumnIndex.Size)
                        {
                            _lastHeaderClicked.Column.HeaderTemplate = FindResource("HeaderTemplateArrowFilsterSizeHalfOpacity") as DataTemplate;
                        }
                        else
                        {
                            _lastHeaderClicked.Column.HeaderTemplate = FindResource("HeaderTemplateArrowDownhalfOpacity") as DataTemplate;
                        }
                    }

                    // Stored only after the sort went through, so the next click on this header
                    // toggles from this direction.
                    _lastHeaderClicked = column;
                    _lastDirection = direction;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[lsv_Clean_Click] can't sort the data.", ex);
            }
        }

        /// <summary>
        /// Click scan button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_ScaningDisk_Click(object sender, RoutedEventArgs e)
        {
            // change state
            btn_ScaningDisk.Source = btnScan_h;

            // Works as a start/stop toggle keyed on m_bScanning. Starting clears both lists,
            // switches the UI, turns the selected location into a scan target and queues
            // ThreadScan. Stopping raises the cancel flag, waits through StopThread, closes the
            // event and restores the UI. An exception in either path is logged and followed by the
            // same cancel and UI restore.
            try
            {
                if (!m_bScanning)
                {
                    // scan
                    DriveInfo[] allDrives = DriveInfo.GetDrives();

                    // 清單資料
                    if (l_filedata != null)
                    {
                        // Old results are dropped so entries from the previous location do not mix
                        // with the new ones.
                        l_filedata.Clear();
                    }
                    if (l_hidedata != null)
                    {
                        l_hidedata.Clear();
                    }

                    // 掃描狀態啟動
                    if (!ChangeScanningStatus(true))
                    {
                        // If the UI could not be switched, no scan thread is queued and
                        // m_bScanning stays false.
                        return;
                    }

                    // Prepare target
                    String scanTarget = String.Empty;
                    // The total is known here only for a single drive, as its used space: a 500 GB
                    // drive with 200 GB free gives 300 GB, counted in bytes. For All, library,
                    // downloads and desktop it stays 0 and ThreadScan computes it.
                    Int64 long_totalSize = 0;
                    // chose all
                    if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        scanTarget = TuneupUtility.Instance.GetAllName();
                    }
                    // chose desktop
                    else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        scanTarget = TuneupUtility.Instance.GetDesktopName();
                    }
                    // chose download
                    else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        scanTarget = TuneupUtility.Instance.GetDowloadName();
                    }
                    // chose library
                    else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        scanTarget = TuneupUtility.Instance.GetLibraryName();
                    }
                    else
                    {
                        // Any other entry is a drive root, matched by name among fixed drives,
                        // ignoring case. When no fixed drive matches, scanTarget stays empty,
                        // ThreadScan walks nothing, and the scan still ends normally.
                        foreach (DriveInfo d in allDrives)
                        {
                            if (d.DriveType == DriveType.Fixed && _lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(d.Name, StringComparison.CurrentCultureIgnoreCase))
                            {
                                scanTarget = d.Name;
                                long_totalSize = d.TotalSize - d.TotalFreeSpace;
                                break;
                            }
                        }

                    }
                   
                    // Records the chosen target through SendGAManager before the scan starts.
                    SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_PAGE, GADefine.ActionValue.CLEANUP_START_SCAN, "Scaning target : " + scanTarget);
                    StartScanning(scanTarget, long_totalSize, allDrives);
                }
                else
                {
                    // cancel thread scan
                    g_CancelthreadScan = true;
                    // Cancel: the flag makes the walk return at its next check point, and
                    // StopThread gives the worker 1000 ms.
                    TuneupUtility.Instance.StopThread(m_threadScan, NAME + "_btn_ScaningDisk_Click", NETWORK_CHANGED_MONITOR_TIME);                    
                    g_autoThreadEvent.Close();

                    ChangeScanningStatus(false);
                }
            }
            catch (Exception ex)
            {
                // On failure the scan is cancelled and the UI is switched back to idle.
                LogDebug.Log.e(NAME + "[btn_ScaningDisk_Click] can't scan.", ex);

                // cancel thread scan
                g_CancelthreadScan = true;
                TuneupUtility.Instance.StopThread(m_threadScan, NAME + "[_btn_ScaningDisk_Click]", NETWORK_CHANGED_MONITOR_TIME);
                ChangeScanningStatus(false);
            }
        }

        /// <summary>
        /// Initial scan thread
        /// </summary>
        /// <param name="str_ScanTarget"></param>
        /// <param name="long_TotalSize">target total size, not free size</param>
        /// <param name="allDrives">All Drive Info</param>
        private void StartScanning(String str_ScanTarget, Int64 long_TotalSize, DriveInfo[] allDrives)
        {
            // Packs target, total and drive snapshot into one object for the pool callback. The
            // AutoResetEvent starts signaled, so the first WaitOne a paused walk reaches passes at
            // once and resets it.
            StartScanningParametersStructure threadData = new StartScanningParametersStructure(str_ScanTarget, long_TotalSize, allDrives);
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadScan), threadData);
            g_autoThreadEvent = new AutoResetEvent(true);            
        }

        /// <summary>
        /// Thread to scan the hard disk
        /// </summary>
        /// <param name="state"></param>
        private void ThreadScan(Object state)
        {
            // Runs on a pool thread and stores it, so cancel, Release and ChangeFilterSize can
            // tell whether a scan is alive. The scanned-size and last-percent counters are passed
            // by reference through every traversal, so progress adds up across all drives and
            // folders of one scan.
            m_threadScan = Thread.CurrentThread;

            long long_ScannedSize = 0, long_PrePercentage = 0;
            StartScanningParametersStructure threadData = state as StartScanningParametersStructure;
            long long_TotalSize = threadData.TotalSize;

            String scanTarget = threadData.ScanTarget;
            DriveInfo[] allDrives = threadData.AllDrives;

            // Cleared at the start; every TraverseTreeIteration check point reads it.
            g_CancelthreadScan = false;


            // get size and total statistic
            if (scanTarget.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase))
            {
                // all 
                long_TotalSize = _pCleanDiskManager.GetAllDriveTotalSpace() - _pCleanDiskManager.GetAllDriveTotalFreeSpace();

                // get special folder
                string desktop_folder = TuneupUtility.Instance.GetDesktopDirectoryPath();
                // The special folder paths are looked up once and passed to ScanTargetDrive for
                // every fixed drive.
                string download_folder = TuneupUtility.Instance.GetMyDownloadPath();
                List<string> l_library = TuneupUtility.Instance.GetMyLibraryPathList();

                // traverse all disk drives                
                foreach (DriveInfo d in allDrives)
                {
                    // Only fixed drives are scanned, matching the drive entries of the location
                    // list.
                    if (d.DriveType == DriveType.Fixed)
                    {
                        ScanTargetDrive(d.Name, 
                            ref long_ScannedSize, 
                            ref long_PrePercentage, 
                            long_TotalSize, 
                            desktop_folder, 
                            download_folder, 
                            l_library);
                    }
                }
            }
            else if (scanTarget.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase))
            {
                // library，get all library path
                List<String> l_libraryPath = TuneupUtility.Instance.GetMyLibraryPathList();
                // For folder targets the total is the sum of their folder sizes, measured before
                // the walk so the percentages have a base. Library folders of 20 GB and 30 GB give
                // 50 GB.
                for (int i = 0; i < l_libraryPath.Count(); i++)
                    long_TotalSize += TuneupUtility.Instance.GetDirectorySizeEx(l_libraryPath[i]);

                // scan all library
                for (int i = 0; i < l_libraryPath.Count(); i++ )
                {
                    // All library folders share the counters, so the bar runs from 0 to 100 once
                    // over the whole library.
                    TraverseTreeIteration(l_libraryPath[i], ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
                }
            }
            else if (scanTarget.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase))
            {
                // My Download，get my downlaod folder
                string downloadFolderPath = TuneupUtility.Instance.GetMyDownloadPath();
                long_TotalSize += TuneupUtility.Instance.GetDirectorySizeEx(downloadFolderPath);

                // scan my download folder
                TraverseTreeIteration(downloadFolderPath, ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
            }
            else if (scanTarget.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase))
            {
                // Desktop，get desktop path
                string desktopPath = TuneupUtility.Instance.GetDesktopDirectoryPath();
                long_TotalSize += TuneupUtility.Instance.GetDirectorySizeEx(desktopPath);
                
                // scan desktop folder
                TraverseTreeIteration(desktopPath, ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
            }
            else if(!scanTarget.Equals(String.Empty))
            {
                // get special folder
                string desktop_folder = TuneupUtility.Instance.GetDesktopDirectoryPath();
                // A single drive uses the used-space total that the button handler passed in.
                string download_folder = TuneupUtility.Instance.GetMyDownloadPath();
                List<string> l_library = TuneupUtility.Instance.GetMyLibraryPathList();

                ScanTargetDrive(scanTarget, 
                    ref long_ScannedSize, 
                    ref long_PrePercentage, 
                    long_TotalSize, 
                    desktop_folder, 
                    download_folder, 
                    l_library);
            }

            // finish
            if (!g_CancelthreadScan)
            {
                // final
                base.Dispatcher.Invoke(new Action(() =>
                    {
                        // Scanned equal to total gives 100 percent, animated over 80 ms, before
                        // the UI switches back. This runs only when the walk was not cancelled;
                        // the cancel paths restore the UI themselves.
                        _pUpdateProgressBarDelegate(new ScanProgressEventArgs(long_TotalSize, long_TotalSize, 80.0));
                        ChangeScanningStatus(false);
                    }));
            }
            // Closing the event, raising the cancel flag and clearing m_threadScan mark the scan
            // as over for the methods that test them.
            g_autoThreadEvent.Close();
            g_CancelthreadScan = true;
            m_threadScan = null;
        }

        private void ScanTargetDrive(String targetPath, 
            ref long long_ScannedSize, 
            ref long long_PrePercentage, 
            long long_TotalSize,
            String pathDesktop,
            String pathDownload,
            List<String> l_LibraryList)
        {

            // Outside S mode the whole drive is walked first. The desktop, downloads and each
            // library folder are then walked whenever _pCleanDiskManager.CheckIfRunning accepts
            // that folder for this drive. In S mode, those folders are therefore the only part of
            // a drive that gets scanned.
            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                // scan all target dirve, if enviornment isn't S mode
                TraverseTreeIteration(targetPath, ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
            }

            // desktop
            if(_pCleanDiskManager.CheckIfRunning(pathDesktop, targetPath))
            {                
                // scanner sub-directories
                TraverseTreeIteration(pathDesktop, ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
            }

            // download
            if (_pCleanDiskManager.CheckIfRunning(pathDownload, targetPath))
            {                
                // scanner sub-directories
                TraverseTreeIteration(pathDownload, ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
            }

            // library
            for (int i = 0; i < l_LibraryList.Count(); i++)
            {
                if (_pCleanDiskManager.CheckIfRunning(l_LibraryList[i], targetPath))
                {                    
                    // scanner sub-directories
                    TraverseTreeIteration(l_LibraryList[i], ref long_ScannedSize, ref long_PrePercentage, long_TotalSize);
                }
            }
        }


        /// <summary>
        /// monation the file with file watcher
        /// </summary>
        /// <param name="filefullpath">file fullname</param>
        private void MonitorFile(String filefullpath)
        {

            // Watches a single file: Path is its folder and Filter its exact name, so
            // C:\Data\movie.mkv gives Path C:\Data and Filter movie.mkv. The watcher is added to
            // l_FSWList before its events are enabled, and ReleaseFSWEvent disposes it on the next
            // scan or on Release.
            System.IO.FileSystemWatcher _fileWatcher = new System.IO.FileSystemWatcher();
            l_FSWList.Add(_fileWatcher);

            l_FSWList[l_FSWList.Count() - 1].Path = System.IO.Path.GetDirectoryName(filefullpath);
            l_FSWList[l_FSWList.Count() - 1].Filter = System.IO.Path.GetFileName(filefullpath);
            l_FSWList[l_FSWList.Count() - 1].EnableRaisingEvents = true;               
            l_FSWList[l_FSWList.Count() - 1].Deleted += FSW_Deleted;
        }

        /// <summary>
        /// delect file from dismonate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FSW_Deleted(object sender, System.IO.FileSystemEventArgs e)
        {
            // Runs on a watcher thread. The visible list is searched first, by exact
            // case-sensitive path. A hit is removed through a synchronous dispatcher call, so i
            // still holds the matched index when the removal runs, and the disk size is then
            // recalculated. If nothing visible matches, the hidden list is searched the same way.
            // Only the first match is removed.
            bool bIsFinded = false; // boo find
            try
            {
                // 1. find file from l_filedata
                for (int i = 0; i < l_filedata.Count(); i++)
                {
                    if (l_filedata[i].Filefullpath.Equals(e.FullPath))
                    {
                        base.Dispatcher.Invoke(new Action(() =>
                            {
                                l_filedata.RemoveAt(i);
                            }));
                        bIsFinded = true;

                        // update diskData
                        reCalculateDiskSize();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.w(NAME + "[FSW_Deleted] can't find the deleted file from l_filedata.", ex);
            }

            // 2. find file from l_hidedata
            if (!bIsFinded)
            {
                try
                {
                    for (int i = 0; i < l_hidedata.Count(); i++)
                    {
                        if (l_hidedata[i].Filefullpath.Equals(e.FullPath))
                        {
                            base.Dispatcher.Invoke(new Action(() =>
                                {
                                    l_hidedata.RemoveAt(i);
                                }));
                            bIsFinded = true;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.w(NAME + "[FSW_Deleted] can't find the deleted file from l_hidedata.", ex);
                }
            }
        }

        /// <summary>
        /// cb compbo box location changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cb_Location_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // First updates i_SelectedItem and the shown disk size for the new location. After the
            // page's own first selection, a change also starts a scan, or cancels one in progress,
            // with the same steps as the scan button.
            if (m_DiskData != null)
            {
                try
                {
                    object item = (sender as ComboBox).SelectedItem;
                    // With no selected item the handler returns before the scan logic and without
                    // setting first_Location_EnterTuenupPage.
                    if (item == null)
                    {
                        return;
                    }
                    else
                    {
                        i_SelectedItem = (sender as ComboBox).SelectedIndex;
                        reCalculateDiskSize();
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(NAME + "[cb_Location_SelectionChanged] can't change location.", ex);
                }
            }

            if(first_Location_EnterTuenupPage)
            {
                try
                {
                    // Same start/stop sequence as btn_ScaningDisk_Click, including its error
                    // handling.
                    if (!m_bScanning)
                    {
                        // scan
                        DriveInfo[] allDrives = DriveInfo.GetDrives();

                        // 清單資料
                        if (l_filedata != null)
                        {
                            l_filedata.Clear();
                        }
                        if (l_hidedata != null)
                        {
                            l_hidedata.Clear();
                        }

                        // 掃描狀態啟動
                        if (!ChangeScanningStatus(true))
                        {
                            return;
                        }

                        // Prepare target
                        String scanTarget = String.Empty;
                        Int64 long_totalSize = 0;
                        // chose all
                        if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            scanTarget = TuneupUtility.Instance.GetAllName();
                        }
                        // chose desktop
                        else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            scanTarget = TuneupUtility.Instance.GetDesktopName();
                        }
                        // chose download
                        else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            scanTarget = TuneupUtility.Instance.GetDowloadName();
                        }
                        // chose library
                        else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            scanTarget = TuneupUtility.Instance.GetLibraryName();
                        }
                        else
                        {
                            foreach (DriveInfo d in allDrives)
                            {
                                if (d.DriveType == DriveType.Fixed && _lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(d.Name, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    scanTarget = d.Name;
                                    long_totalSize = d.TotalSize - d.TotalFreeSpace;
                                    break;
                                }
                            }

                        }

                        SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_PAGE, GADefine.ActionValue.CLEANUP_START_SCAN, "Scaning target : " + scanTarget);
                        StartScanning(scanTarget, long_totalSize, allDrives);
                    }
                    else
                    {
                        // cancel thread scan
                        g_CancelthreadScan = true;
                        TuneupUtility.Instance.StopThread(m_threadScan, NAME + "_btn_ScaningDisk_Click", NETWORK_CHANGED_MONITOR_TIME);
                        g_autoThreadEvent.Close();

                        ChangeScanningStatus(false);
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(NAME + "[btn_ScaningDisk_Click] can't scan.", ex);

                    // cancel thread scan
                    g_CancelthreadScan = true;
                    TuneupUtility.Instance.StopThread(m_threadScan, NAME + "[_btn_ScaningDisk_Click]", NETWORK_CHANGED_MONITOR_TIME);
                    ChangeScanningStatus(false);
                }
            }
            // Set after the check, so the selection made during initialization only records the
            // location.
            first_Location_EnterTuenupPage = true;
        }

        /// <summary>
        /// recalculate the disk size
        /// </summary>
        private void reCalculateDiskSize()
        {
            // Sums free and total bytes over the drives behind the selected location and writes
            // them to m_DiskData. All asks _pCleanDiskManager for totals over the location list
            // and leaves driveList empty. Library, downloads and desktop use the roots of their
            // paths, and a drive entry uses its own name. Example: library folders on C:\ (100 GB
            // free of 500 GB) and D:\ (50 GB free of 200 GB) give 150 GB free of 700 GB and show
            // the multi-drive marker.
            if (m_DiskData != null)
            {
                try
                {
                    // i_SelectedItem indexes _lScanLocationList and is set by
                    // cb_Location_SelectionChanged.
                    String constantName = _lScanLocationList[i_SelectedItem].ConstantName;
                    List<DriveInfo> driveList = new List<DriveInfo>();


                    // chose all
                    if (constantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        // get free size
                        Int64 freeSpaceSize = 0;
                        Int64 totalSpaceSize = 0;
                        _pCleanDiskManager.GetDiskSizefromLocationList(_lScanLocationList, ref freeSpaceSize, ref totalSpaceSize);

                        m_DiskData.FreeSpaceSize = freeSpaceSize;
                        m_DiskData.TotalSpaceSize = totalSpaceSize;
                    }

                    // chose library
                    else if (constantName.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        //理論上cleanup不該掃描到路徑大於一個以上，這邊用MultipleRoot屬以防萬一
                        List<String> libraryPathRootList = _pCleanDiskManager.GetMultiplePathRoot(TuneupUtility.Instance.GetMyLibraryPathList());
                        // GetMultiplePathRoot returns root paths for the library folders; each
                        // root becomes one DriveInfo.
                        for (int i = 0; i < libraryPathRootList.Count(); i++)
                        {
                            driveList.Add(GetDriveInfo(libraryPathRootList[i]));
                        }
                    }
                    // chose my download
                    else if (constantName.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        String myDownload = Path.GetPathRoot(TuneupUtility.Instance.GetMyDownloadPath());
                        driveList.Add(GetDriveInfo(myDownload));
                    }
                    // chose desktop
                    else if (constantName.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        String DesktopPath = Path.GetPathRoot(TuneupUtility.Instance.GetDesktopDirectoryPath());
                        driveList.Add(GetDriveInfo(DesktopPath));
                    }
                    else
                    {
                        driveList.Add(GetDriveInfo(constantName));
                    }

                    // give disk data
                    if (driveList.Count > 0)
                    {
                        // DriveInfo reports both figures in bytes.
                        Int64 freeSpaceMB = 0;
                        Int64 totalSpaceMB = 0;
                        for (int i = 0; i < driveList.Count(); i++)
                        {
                            freeSpaceMB += driveList[i].TotalFreeSpace;
                            totalSpaceMB += driveList[i].TotalSize;
                        }
                        m_DiskData.FreeSpaceSize = freeSpaceMB;
                        m_DiskData.TotalSpaceSize = totalSpaceMB;
                    }

                    // More than one drive, which only the library can produce, shows the
                    // multi-drive indicator. Otherwise the indicator is Hidden, which keeps its
                    // layout space.
                    if (driveList.Count > 1)
                    {
                        m_DiskData.MultiDriveVisible = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        m_DiskData.MultiDriveVisible = System.Windows.Visibility.Hidden;
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(NAME + "[cb_Location_SelectionChanged] can't reCalculate location.", ex);
                }
            }
        }

        /// <summary>
        /// open delete window page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            // The clicked row's CleanDiskData comes from the button's DataContext. A file that no
            // longer exists is dropped from the visible list by path, and no dialog opens.
            // Otherwise DeleteItemWindow is shown with path, name, extension, display size, last
            // access date and byte length, and DeleteFile is subscribed to its answer.
            object source = (sender as FrameworkElement).DataContext;
            CleanDiskData m_fictitiousData = source as CleanDiskData;


            if (!File.Exists(m_fictitiousData.Filefullpath))
            {
                for (int i = 0; i < l_filedata.Count(); i++)
                {
                    if (l_filedata[i].Filefullpath.Equals(m_fictitiousData.Filefullpath))
                    {
                        l_filedata.RemoveAt(i);
                        i--;
                        break;
                    }
                }

                return;
            }

            FileInfo fileInfo = new FileInfo(m_fictitiousData.Filefullpath);



            _pDeleteItemWindow = new DeleteItemWindow(m_fictitiousData.Filefullpath,
                fileInfo.Name,
                fileInfo.Extension,
                m_fictitiousData.Filesize.ToString() + " " + m_fictitiousData.FileSizeUnit.ToString(),
                m_fictitiousData.LastAccessDate,
                fileInfo.Length);
            _pDeleteItemWindow.Owner = Application.Current.MainWindow;
            _pDeleteItemWindow.m_DeleteItemEvent += new DeleteItemEventHandler(DeleteFile);
            _pDeleteItemWindow.ShowWindow();
        }

        /// <summary>
        /// Delete file
        /// </summary>
        public void DeleteFile(object sender, DeleteItemEventArgs e)
        {
            // Handles the window's answer. It first unsubscribes itself, then returns if the user
            // did not confirm. The failure text gets the size filled in, and the file is deleted
            // directly in S mode or through the service pipe otherwise. The list entry is not
            // removed here: the file's watcher raises Deleted and FSW_Deleted removes it.
            string deleteFilePath = e.DeleteFilePath;            
            string detailtext = MUIStringCleanDiskData.Instance.FileCannotDeleteReason;
            string fileLength = String.Empty;

            try
            {
                if(_pDeleteItemWindow.m_DeleteItemEvent != null)
                {
                    // Removing a new delegate instance works because delegates compare by target
                    // and method.
                    _pDeleteItemWindow.m_DeleteItemEvent -= new DeleteItemEventHandler(DeleteFile);
                }
                if(!e.Confirm)
                {
                    return;
                }

                // Size text for the failure message. Below 1024 MB it stays in MB. Otherwise it is
                // shown in GB, rounded to two decimals away from zero, so 1536 gives "1.5 GB" and
                // 2050 gives "2 GB".
                if (e.SizeMB < 1024)
                {
                    fileLength = e.SizeMB.ToString() + " MB";
                }
                else
                {
                    fileLength = (Math.Round((float)e.SizeMB / 1024, 2, MidpointRounding.AwayFromZero)).ToString() + " GB";
                }

                detailtext = detailtext.Replace("%junk files size%", fileLength);

                // In S mode the attributes are reset to Normal first, which clears read-only so
                // File.Delete does not refuse the file for that reason.
                if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    File.SetAttributes(deleteFilePath, FileAttributes.Normal);
                    File.Delete(deleteFilePath);
                }
                else
                {//delete by ACCService
                    // Outside S mode the path is sent as a TUNEUP_DELETE_FILE command over the
                    // named pipe with a 10000 timeout; this method does not read a reply.
                    TransferData td = new TransferData();
                    td.Command = ACCPipes.Commands.TUNEUP_DELETE_FILE;
                    td.argList.Add(deleteFilePath);


                    PipeClient pc = new PipeClient();
                    pc.SendMsg(ACCPipes.PipeDef._ACCPipeName, td, 10000);
                }
                // SendGA - delete file path(maybe not send), keep order
                SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_PAGE, GADefine.ActionValue.CLEANUP_DELETE_FILE, deleteFilePath);
                // SendGA - filter size
                SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_PAGE, GADefine.ActionValue.CLEANUP_DELETE_FILE, "filter size is = " + _strSelectedFilterSize);
                // SendGA - remaining size
                var totalSize = TuneupUtility.Instance.ConvertFileSize(m_DiskData.TotalSpaceSize, TuneupUtility.FileSizeLevel.MB);
                // The last event reports m_DiskData.TotalSpaceSize converted to MB.
                SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_PAGE, GADefine.ActionValue.CLEANUP_DELETE_FILE, "remain disk size = " + totalSize.ToString() + " MB");
            }
            catch (System.IO.IOException ex)
            {
                // IO errors, access denial and any other exception all log a warning and show the
                // same one-button warning with the size-filled reason.
                LogDebug.Log.w(NAME + "The file " + deleteFilePath + " can't be deleted.", ex);
                DialogType_B_oneBtn.arg dialogParameters = new DialogType_B_oneBtn.arg(
                    MUIStringCleanDiskData.Instance.FileCannotDelete,
                    detailtext,
                    DialogType_B_oneBtn.img.warning,
                    (string)Application.Current.FindResource("MUI_OK"));
                Dialog.Box._Show(Dialog.Type.B_1Btn, dialogParameters);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogDebug.Log.w(NAME + "The file " + deleteFilePath + " can't be deleted.", ex);
                DialogType_B_oneBtn.arg dialogParameters = new DialogType_B_oneBtn.arg(
                    MUIStringCleanDiskData.Instance.FileCannotDelete,
                    detailtext,
                    DialogType_B_oneBtn.img.warning,
                    (string)Application.Current.FindResource("MUI_OK"));
                Dialog.Box._Show(Dialog.Type.B_1Btn, dialogParameters);
            }
            catch (Exception ex)
            {
                LogDebug.Log.w(NAME + "The file " + deleteFilePath + " can't be deleted.", ex);
                DialogType_B_oneBtn.arg dialogParameters = new DialogType_B_oneBtn.arg(
                    MUIStringCleanDiskData.Instance.FileCannotDelete,
                    detailtext,
                    DialogType_B_oneBtn.img.warning,
                    (string)Application.Current.FindResource("MUI_OK"));
                Dialog.Box._Show(Dialog.Type.B_1Btn, dialogParameters);
            }
        }

        /// <summary>
        /// Disk change - updata scan location
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DiskChange(object sender, EventArgs e)
        {
            // stop timer
            lock (_pDeviceChangeTimer)
            {
                // Runs on a timer pool thread once device events have been quiet for 1000 ms. It
                // stops the timer, then polls the drive count once a second for up to 5 seconds,
                // and updates the location list as soon as the count differs from m_iDrivesCount.
                // Example: plugging in a disk raises the count from 2 to 3 at the first poll and
                // the update runs. A change that leaves the count equal updates nothing.
                _pDeviceChangeTimer.Stop();
            }

            bool hadBeenFixed = false;
            TimeSpan timeoutAfter = TimeSpan.FromSeconds(5);
            var watcher = Stopwatch.StartNew();
            
            while (!hadBeenFixed && watcher.Elapsed < timeoutAfter)
            {
                if (DriveInfo.GetDrives().Count() != m_iDrivesCount)
                {
                    hadBeenFixed = true;
                    break;
                }
                else
                {
                    Thread.Sleep(NETWORK_CHANGED_MONITOR_TIME);
                }
            }

            // 更新路徑
            if (hadBeenFixed)
            {
                UpdateScanLocationList();
            }
        }

        /// <summary>
        /// simlual the progress
        /// </summary>
        private void SimulateProgress()
        {
            // Creates a timer only when none exists, so scans never stack simulation timers. The
            // 50000 ms from the constructor is replaced by the 5000 ms Interval before Start, so
            // ticks arrive every 5 seconds. Each tick reports one more percent, until
            // UpdatePrograssBar or Release raises m_CancelthreadProgressBarSim.
            if (_pProgressSimulateTimer == null)
            {
                m_CancelthreadProgressBarSim = false;

                i_ProgressSimulateCount = 0;

                int firstInterval = 5000;
                int interval = 50000;

                _pProgressSimulateTimer = new System.Timers.Timer(interval);
                _pProgressSimulateTimer.Elapsed += new ElapsedEventHandler(TimerProgressSimulate);
                _pProgressSimulateTimer.Interval = firstInterval;
                _pProgressSimulateTimer.Start();

            }
        }

        /// <summary>
        /// timer handler for progress simulation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerProgressSimulate(object sender, EventArgs e)
        {

            // On a stop request the timer is stopped, closed and nulled and the count reset, so
            // the next SimulateProgress can create a fresh one. Otherwise the count grows by one
            // and is sent as count out of 100 through a synchronous dispatcher call; three ticks
            // report 3 percent.
            if (m_CancelthreadProgressBarSim)
            {
                _pProgressSimulateTimer.Stop();
                _pProgressSimulateTimer.Close();
                _pProgressSimulateTimer = null;

                i_ProgressSimulateCount = 0;
                return;
            }

            i_ProgressSimulateCount += 1;
            this.Dispatcher.Invoke(_pUpdateProgressBarDelegate, new Object[] { new ScanProgressEventArgs(100, i_ProgressSimulateCount, 80.0) });
        }

        /// <summary>
        /// Update Prograss Bar
        /// </summary>
        /// <param name="e"></param>
        private void UpdatePrograssBar(ScanProgressEventArgs e)
        {
            // Turns scanned/total into a whole percent by integer division, clamped to 0-100, and
            // animates the bar there over AnimateTime milliseconds. Example: 45 GB of 300 GB gives
            // 15. A zero total does nothing. Only a rise or a 0 is animated, so the (1, 0, 0) call
            // from ChangeScanningStatus resets the bar at once. Any other value at or below the
            // bar stops the simulated progress.
            TimeSpan duration = TimeSpan.FromMilliseconds(e.AnimateTime);
            if (e.TotalSize != 0)
            {
                // calculate percentage
                int i_realProgress = 0;
                i_realProgress = Convert.ToInt32(e.ScannedSize * 100 / e.TotalSize);
                if (i_realProgress > 100)
                {
                    i_realProgress = 100;
                }
                else if (i_realProgress < 0)
                {
                    i_realProgress = 0;
                }

                // update progress
                if ((i_realProgress > pbar_ScanningDisk.Value) || (i_realProgress == 0))
                {
                    DoubleAnimation moveAnimate = new DoubleAnimation(i_realProgress, duration);
                    pbar_ScanningDisk.BeginAnimation(ProgressBar.ValueProperty, moveAnimate);
                }
                else
                {
                    // cancel monitorProgress
                    m_CancelthreadProgressBarSim = true;
                    TuneupUtility.Instance.StopThread(_pThreadProgressBarSimulation, NAME, NETWORK_CHANGED_MONITOR_TIME);
                }
            }
        }

        /// <summary>
        /// These delegate types let the worker hand AddDataToList and UpdatePrograssBar to the
        /// dispatcher together with an argument array.
        /// </summary>
        private delegate void AddDataToListDelegate(AddDataToListStructure dataStructure);

        private delegate void UpdateProgressBarDelegate(ScanProgressEventArgs e);

        /// <summary>
        /// Add data to the l_filedata or l_hidedata
        /// </summary>
        /// <param name="dataStructure">Data structure</param>
        private void AddDataToList(AddDataToListStructure dataStructure)
        {
            // Runs on the UI thread, posted by TraverseTreeIteration. Builds the row from the
            // file's last access time, icon, name, length and full path. IsShow decides which list
            // gets it, and a watcher is started either way, so hidden entries also leave when
            // their file is deleted.
            try
            {
                ImageSource icon = TuneupUtility.Instance.GetIconImage(dataStructure.IconImage);
                CleanDiskData data = new CleanDiskData(dataStructure.FileInfo.LastAccessTime, icon, dataStructure.FileInfo.Name, dataStructure.FileInfo.Length, dataStructure.FileInfo.FullName);

                if (dataStructure.IsShow)
                {
                    l_filedata.Add(data);
                }
                else
                {
                    l_hidedata.Add(data);
                }

                // monation the file
                MonitorFile(dataStructure.FileInfo.FullName);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[AddDataToList] Can't add data to the list.", ex);
            }
        }

        
        /// <summary>
        /// scanner all the files in the path with stack iteration.
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        private void TraverseTreeIteration(String root, ref long long_ScannedSize, ref long long_PrePercentage, long long_TotalSize)
        {
            // Data structure to hold names of subfolders to be
            // examined for files.
            try
            {
                // Depth-first walk with an explicit stack, so deep folder trees do not deepen the
                // call stack; subfolders are visited in reverse of their listed order. Cancel and
                // pause are checked before every folder, every file and every subfolder. Listing
                // and per-file errors in a folder are logged, and the walk goes on with the rest.
                Stack<string> dirs = new Stack<string>(20);

                // A missing root is logged and skipped, so one vanished folder does not stop the
                // other targets of the same scan.
                if (!System.IO.Directory.Exists(root))
                {
                    LogDebug.Log.e(NAME + "Invalid Path: " + root);
                    return;
                }
                dirs.Push(root);

                while (dirs.Count > 0)
                {
                    if (g_CancelthreadScan) // cancel scan
                    {
                        return;
                    }
                    if (g_LockthreadScan) // wait while the filter changes
                    {
                        // Blocks while ChangeFilterSize rearranges the lists; its Set releases the
                        // wait.
                        g_autoThreadEvent.WaitOne();
                    }

                    string currentDir = dirs.Pop();
                    // If listing fails, files stays null. The file loop below then throws into its
                    // catch, and the folder's subfolders are still tried.
                    string[] files = null;
                    try
                    {
                        files = System.IO.Directory.GetFiles(currentDir);
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(NAME + "[TraverseIteration] Can't get file lists: " + currentDir, ex);
                    }

                    // Perform the required action on each file here.
                    try
                    {
                        for (int i = 0; i < files.Count(); i++)
                        {
                            if (g_CancelthreadScan) // cancel scan
                            {
                                return;
                            }
                            if (g_LockthreadScan) // wait while the filter changes
                            {
                                g_autoThreadEvent.WaitOne();
                            }

                            // Files that vanished since the listing are skipped and not counted.
                            if (File.Exists(files[i]))
                            {
                                FileInfo fileInfo = new FileInfo(files[i]);

                                // skip filtered files
                                if (!_pCleanDiskManager.FilterFiles(fileInfo.Extension, fileInfo.FullName))
                                {
                                    // Files rejected by FilterFiles are not listed but still count
                                    // toward the scanned size below. Length is compared in whole
                                    // KB. At or above g_iFilterSize the file is shown; below it
                                    // but at or above Filter.i_fileSize100M it is kept hidden;
                                    // anything smaller is not listed.
                                    bool isAddData = false;
                                    AddDataToListStructure addDataStructure = null;
                                    if ((fileInfo.Length / 1024) >= g_iFilterSize)
                                    {
                                        // The icon is extracted here on the worker thread and
                                        // handed over together with the file info.
                                        System.Drawing.Icon fileIcon = _pCleanDiskManager.ExtraceIcon(fileInfo.FullName);

                                        addDataStructure = new AddDataToListStructure(fileInfo, true, fileIcon);
                                        isAddData = true;
                                    }
                                    // keep smaller files hidden for a later filter change
                                    else if ((fileInfo.Length / 1024) >= Filter.i_fileSize100M)
                                    {
                                        System.Drawing.Icon fileIcon = _pCleanDiskManager.ExtraceIcon(fileInfo.FullName);

                                        addDataStructure = new AddDataToListStructure(fileInfo, false, fileIcon);
                                        isAddData = true;
                                    }

                                    // add lsv item
                                    if (isAddData && addDataStructure != null)
                                    {
                                        object[] args = { addDataStructure };
                                        // BeginInvoke queues the add without waiting, so the walk
                                        // does not block on the UI thread for each hit.
                                        base.Dispatcher.BeginInvoke(new AddDataToListDelegate(AddDataToList), args);
                                    }
                                }

                                // Progress is sent only when the percent reaches the next whole
                                // step. Example: with a 1,000 MB total, 1 last reported and 20 MB
                                // counted, 20*100/1000 = 2 reaches 1+1, so one update goes out and
                                // 2 becomes the new mark. A single large file can jump several
                                // percent in one update.
                                long_ScannedSize += fileInfo.Length;
                                if(long_ScannedSize*100/long_TotalSize >= (long_PrePercentage + 1)) // only update 1% increase
                                {
                                    long_PrePercentage = (long_ScannedSize*100/long_TotalSize);
                                    this.Dispatcher.Invoke(_pUpdateProgressBarDelegate, new Object[] { new ScanProgressEventArgs(long_TotalSize, long_ScannedSize, 80.0) });
                                }
                            }

                        }
                    }
                    catch (System.IO.PathTooLongException ex)
                    {
                        LogDebug.Log.e(NAME + "PathTooLong Exception on scanning disk.", ex);
                    }
                    catch (System.NotSupportedException ex)
                    {
                        LogDebug.Log.e(NAME + "Not Supported Exception on scanning disk.", ex);
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(NAME + "Exception on scanning disk.", ex);
                    }



                    // Push the subdirectories onto the stack for traversal.
                    string[] subDirs = null;
                    try
                    {
                        // A failed subfolder listing leaves subDirs null; the loop below then
                        // throws into its catch and no subfolder of this folder is pushed.
                        subDirs = System.IO.Directory.GetDirectories(currentDir);
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(NAME + "[TraverseIteration] Can't get directory lists:" + currentDir, ex);
                    }

                    try
                    {
                        for (int i = 0; i < subDirs.Count(); i++)
                        {
                            if (g_CancelthreadScan) // cancel scan
                            {
                                return;
                            }
                            if (g_LockthreadScan) // wait while the filter changes
                            {
                                g_autoThreadEvent.WaitOne();
                            }

                            // my program path and Apps filter                            
                            if (!_pCleanDiskManager.FilterDirectory(subDirs[i], true))
                            {
                                // Subfolders are pushed only when FilterDirectory returns false; a
                                // true result skips that folder and its whole subtree.
                                dirs.Push(subDirs[i]);     
                            }
                           
                        }
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(NAME + "Exception on scanning disk.", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "Exception on scanning disk.", ex);
            }
        }

        /// <summary>
        /// Change filter size
        /// </summary>
        /// <param name="size"></param>
        /// <param name="l_filedata"></param>
        /// <param name="l_hidedata"></param>
        public void ChangeFilterSize(long size, ref ObservableCollection<CleanDiskData> l_filedata, ref List<CleanDiskData> l_hidedata)
        {

            // Runs from cb_Filter_SelectionChanged, with refs to the same list fields the class
            // holds. The new threshold is stored first so a running scan uses it, and the walk is
            // paused while both lists change. Entries under the new size move from visible to
            // hidden, then hidden entries at or above it move back. Each goes where
            // GetInsertLocation says, or to the end when that index is past it. Example: 100 MB to
            // 1 GB hides a 500 MB file; going back shows it again.
            g_iFilterSize = size;

            if (m_threadScan != null && m_threadScan.IsAlive)
            {
                g_LockthreadScan = true;
            }

            // move from filedata to hidedata
            if (l_filedata != null)
            {
                for (int i = 0; i < l_filedata.Count; i++)
                {
                    // RemoveAt followed by i-- keeps the loop on the entry that slides into this
                    // index.
                    if (l_filedata[i].GetFileSize() < size)
                    {
                        // insert by date order
                        int insert_location = _pCleanDiskManager.GetInsertLocation(l_hidedata, l_filedata[i]);
                        if (insert_location >= l_hidedata.Count)
                        {
                            l_hidedata.Add(l_filedata[i]);
                        }
                        else
                        {
                            l_hidedata.Insert(insert_location, l_filedata[i]);
                        }
                        
                        // remove it from data list
                        l_filedata.RemoveAt(i);
                        i--;
                    }
                }
            }

            // move from hidedata to filedata
            if (l_hidedata != null)
            {
                for (int i = 0; i < l_hidedata.Count; i++)
                {
                    if (l_hidedata[i].GetFileSize() >= size)
                    {                        
                        // insert list by date order
                        int insert_location = _pCleanDiskManager.GetInsertLocation(l_filedata, l_hidedata[i]);
                        if (insert_location >= l_filedata.Count)
                        {
                            l_filedata.Add(l_hidedata[i]);
                        }
                        else
                        {
                            l_filedata.Insert(insert_location, l_hidedata[i]);
                        }

                        // remove it from data list
                        l_hidedata.RemoveAt(i);
                        i--;
                    }
                }
            }

            if (g_LockthreadScan)
            {
                g_LockthreadScan = false;
            }
            // Reset then Set leaves the event signaled for one waiter, which wakes a walk blocked
            // in WaitOne.
            if (m_threadScan != null && m_threadScan.IsAlive)
            {
                g_autoThreadEvent.Reset();
                g_autoThreadEvent.Set();
            }
        }

        /// <summary>
        /// use file explore to open specified folder which containing the file.
        /// </summary>
        /// <param name="filePath">full path of file</param>
        /// <returns>Nothing</returns>
        public void OpenSpecifiedFolder(String filePath)
        {
            // Opens Explorer with /select, so the file's folder appears with the file highlighted.
            // GetShortPathName is called once with no buffer to get the needed length, terminator
            // included; 0 means no short form, and the long path is used. Otherwise the short path
            // fills the buffer and is passed; if that second call returns 0, nothing opens.
            // Missing files and exceptions open nothing, and exceptions are logged.
            if (File.Exists(filePath))
            {
                try
                {
                    // explorer.exe parameters: /select,fileName.ext
                    String windir = System.Environment.GetEnvironmentVariable("WINDIR");
                    string explorer = windir + @"\explorer.exe";

                    uint pathLen = 0;
                    // get pathLen
                    pathLen = GetShortPathName(filePath, null, 0);

                    if (pathLen == 0)
                    {
                        string fileNameOption = "/select, \"" + filePath + "\"";
                        ShellExecuteW(IntPtr.Zero, "", explorer, fileNameOption, "", ShowCommands.SW_SHOW);
                    }
                    else
                    {                        
                        uint bufSize = pathLen;
                        StringBuilder pathBuf = new StringBuilder(Convert.ToInt32(bufSize));
                        uint result = GetShortPathName(filePath, pathBuf, bufSize);

                        string fileNameOption = "/select, \"" + pathBuf.ToString() + "\"";

                        if (result > 0)
                        {                            
                            ShellExecuteW(IntPtr.Zero, "", explorer, fileNameOption, "", ShowCommands.SW_SHOW);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(NAME + "Exception on open specified folder.", ex);
                }
            }
        }

        /// <summary>
        /// ShellExecute function definition used for dll import.
        /// </summary>
        public enum ShowCommands : int
        {
            /// <summary>
            /// Values of the Win32 nShowCmd argument; SW_SHOW is the member this class passes.
            /// </summary>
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
        /// Unicode entry point of ShellExecute, called with the Explorer path and its /select
        /// argument.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr ShellExecuteW(IntPtr hwnd, string lpOperation, String lpFile, String lpParameters, string lpDirectory, ShowCommands nShowCmd);


        
        /// <summary>
        /// Gets the short path of a given long path.
        /// </summary>
        /// <param name="lpszLongPath"></param>
        /// <param name="lpszShortPath"></param>
        /// <param name="cchBuffer"></param>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint GetShortPathName(
                [MarshalAs(UnmanagedType.LPTStr)] string lpszLongPath,
                [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpszShortPath,
                uint cchBuffer);        

        /// <summary>
        /// check My Library
        /// </summary>
        /// <returns></returns>
        public bool CheckMyLibrary()
        {
            // Returns true as soon as one of Documents, Music, Pictures, Videos or Desktop
            // resolves to a path. GetFolderPath gives an empty string for a folder that is not
            // available, so false comes back only when all five are empty.
            if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != String.Empty)
            {
                return true;
            }

            else if (Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) != String.Empty)
            {
                return true;
            }

            else if (Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) != String.Empty)
            {
                return true;
            }

            else if (Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) != String.Empty)
            {
                return true;
            }

            else if (Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) != String.Empty)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// reset ScanLocationList
        /// </summary>
        public void ResetScanLocationList()
        {
            // Rebuilds the location list from the calling thread. Path checks run here, and each
            // list change goes through a synchronous Invoke because the list can be bound to
            // cb_Location. All always comes first, which makes index 0 a valid fallback for other
            // code. Library, downloads and desktop follow when their paths exist, then every fixed
            // drive root. Example: fixed C:\ and D:\ plus a DVD drive add two drive entries and
            // store 3 in m_iDrivesCount.
            base.Dispatcher.Invoke(new Action(() =>
            {
                _lScanLocationList.Clear();

                // All
                _lScanLocationList.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetAllName()));
            }));

            // My Library
            if (TuneupUtility.Instance.GetMyLibraryPathList().Count() > 0)
            {
                base.Dispatcher.Invoke(new Action(() =>
                    {
                        _lScanLocationList.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetLibraryName()));
                    }));
            }

            // My Download
            if (TuneupUtility.Instance.GetMyDownloadPath() != String.Empty)
            {
                base.Dispatcher.Invoke(new Action(() =>
                    {
                        _lScanLocationList.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetDowloadName()));
                    }));
            }

            // Desktop
            if (TuneupUtility.Instance.GetDesktopDirectoryPath() != String.Empty)
            {
                base.Dispatcher.Invoke(new Action(() =>
                    {
                        _lScanLocationList.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetDesktopName()));
                    }));
            }

            // drive
            DriveInfo[] allDrives;

            allDrives = DriveInfo.GetDrives();
            // Counts every drive type, the figure that DiskChange compares against.
            m_iDrivesCount = allDrives.Count();

            foreach (DriveInfo d in allDrives)
            {
                
                if(d.DriveType == DriveType.Fixed)
                {
                    base.Dispatcher.Invoke(new Action(() =>
                        {
                            _lScanLocationList.Add(new ScanLocationListStructure(d.Name));
                        }));
                }

            }
        }

        /// <summary>
        /// reset ScanLocationList
        /// </summary>
        public void ResetScanLocationList_for_S_mode()
        {
            // Same rebuild as ResetScanLocationList but for the S-mode list, without drive entries
            // and without touching m_iDrivesCount.
            base.Dispatcher.Invoke(new Action(() =>
            {
                _lScanLocationList_for_S_mode.Clear();

                // All
                _lScanLocationList_for_S_mode.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetAllName()));
            }));

            // My Library
            if (TuneupUtility.Instance.GetMyLibraryPathList().Count() > 0)
            {
                base.Dispatcher.Invoke(new Action(() =>
                {
                    _lScanLocationList_for_S_mode.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetLibraryName()));
                }));
            }

            // My Download
            if (TuneupUtility.Instance.GetMyDownloadPath() != String.Empty)
            {
                base.Dispatcher.Invoke(new Action(() =>
                {
                    _lScanLocationList_for_S_mode.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetDowloadName()));
                }));
            }

            // Desktop
            if (TuneupUtility.Instance.GetDesktopDirectoryPath() != String.Empty)
            {
                base.Dispatcher.Invoke(new Action(() =>
                {
                    _lScanLocationList_for_S_mode.Add(new ScanLocationListStructure(TuneupUtility.Instance.GetDesktopName()));
                }));
            }
        }

        /// <summary>
        /// Update ScanLcoation from change drive
        /// </summary>
        public void UpdateScanLocationList()
        {
            // remove drive
            bool bSelectedItemChange = false;
            // Called from DiskChange on a pool thread. It first drops entries whose target is
            // gone. It then adds fixed drives not yet listed while summing space over all fixed
            // drives. Last, if the list changed and All is selected, it shows those sums. Every
            // list and combo change goes through a synchronous dispatcher call.
            try
            {
                for (int i = 0; i < _lScanLocationList.Count(); i++)
                {
                    // chose all
                    if (_lScanLocationList[i].ConstantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        // All is never removed, so index 0 stays a valid fallback selection.
                        continue;
                    }
                    // chose library
                    else if (_lScanLocationList[i].ConstantName.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A selected entry is first moved to index 0, then removed. i--
                        // re-examines the entry that slides into this slot, and the synchronous
                        // Invoke runs while i still holds this index.
                        if (TuneupUtility.Instance.GetMyLibraryPathList().Count() <= 0)
                        {
                            base.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (cb_Location.SelectedIndex == i)
                                    {
                                        cb_Location.SelectedIndex = 0;
                                    }
                                    _lScanLocationList.RemoveAt(i);
                                }));

                            bSelectedItemChange = true;
                            i--;
                        }
                    }
                    // chose my download
                    else if (_lScanLocationList[i].ConstantName.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (TuneupUtility.Instance.GetMyDownloadPath() == String.Empty)
                        {
                            base.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (cb_Location.SelectedIndex == i)
                                    {
                                        cb_Location.SelectedIndex = 0;
                                    }
                                    _lScanLocationList.RemoveAt(i);
                                }));
                            
                            bSelectedItemChange = true;
                            i--;
                        }
                    }
                    // chose desktop
                    else if (_lScanLocationList[i].ConstantName.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (TuneupUtility.Instance.GetDesktopDirectoryPath() == String.Empty)
                        {
                            base.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (cb_Location.SelectedIndex == i)
                                    {
                                        cb_Location.SelectedIndex = 0;
                                    }
                                    _lScanLocationList.RemoveAt(i);
                                }));

                            bSelectedItemChange = true;
                            i--;
                        }
                    }
                    else if (!System.IO.Directory.Exists(_lScanLocationList[i].ConstantName))
                    {
                        // Any other entry is a drive root. Once that root is gone, a selected
                        // drive also has its listed files cleared by path prefix before the entry
                        // is removed.
                        base.Dispatcher.Invoke(new Action(() =>
                            {
                                if (cb_Location.SelectedIndex == i)
                                {
                                    cb_Location.SelectedIndex = 0;

                                    // clear l_filedata and l_hidedata
                                    if(_lScanLocationList[i].ConstantName != String.Empty)
                                    {
                                        ClearListData(_lScanLocationList[i].ConstantName);
                                    }
                                }
                                _lScanLocationList.RemoveAt(i);
                            }));
                        
                        bSelectedItemChange = true;
                        i--;
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[UpdateScanLocationList] can't remove item from list.", ex);
            }
            
            // Update disk -> init
            Int64 freeSpaceMB = 0;
            Int64 totalSpaceMB = 0;
            try
            {
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                m_iDrivesCount = allDrives.Count();

                foreach (DriveInfo d in allDrives)
                {
                    // filter DriveType == CD
                    // not contain all
                    if (d.DriveType == DriveType.Fixed)
                    {
                        // get free size
                        bool hadFind = true;
                        // Drive entries sit at the end of the list, so the search runs backward
                        // from the last entry. hadFind stays true when no entry matches, and the
                        // drive is then added.
                        int find_drive_index = _lScanLocationList.Count() - 1;
                        // Free and total bytes are summed over every fixed drive, listed or new,
                        // for the All figures.
                        freeSpaceMB += d.TotalFreeSpace;
                        totalSpaceMB += d.TotalSize;

                        for (int i = find_drive_index; i >= 0; i--)
                        {
                            if (_lScanLocationList[i].ConstantName.Equals(d.Name, StringComparison.CurrentCultureIgnoreCase))
                            {
                                hadFind = false;
                                break;
                            }
                        }

                        if (hadFind)
                        {
                            base.Dispatcher.Invoke(new Action(() =>
                            {
                                _lScanLocationList.Add(new ScanLocationListStructure(d.Name));
                            }));
                            
                            bSelectedItemChange = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[UpdateScanLocationList] can't add item to list.", ex);
            }

            // recalculate disk size
            try
            {
                bool isAll = false;
                // The selection is read on the UI thread because cb_Location belongs to it.
                base.Dispatcher.Invoke(new Action(() =>
                    {
                        // Exclude of all
                        if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            isAll = true;
                        }
                    }));
                
                // Other selections keep their figures here; reCalculateDiskSize refreshes them
                // when the location changes.
                if (bSelectedItemChange && isAll)
                {
                    Dispatcher.Invoke(new Action(() =>
                        {
                            m_DiskData.FreeSpaceSize = freeSpaceMB;
                            m_DiskData.TotalSpaceSize = totalSpaceMB;
                        }));
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[UpdateScanLocationList] can't update free space data.", ex);
            }
        }

        /// <summary>
        /// Get Driver info by target drive
        /// </summary>
        /// <param name="str_TargetDrive">Drive name</param>
        /// <returns></returns>
        public DriveInfo GetDriveInfo(String str_TargetDrive)
        {
            // Returns the fixed drive whose Name equals the argument exactly, such as "C:\". It
            // returns null when nothing matches, including an argument that differs in case or
            // names a non-fixed drive.
            DriveInfo driveInfo = null;

            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                if (d.DriveType == DriveType.Fixed && str_TargetDrive.Equals(d.Name))
                {
                    driveInfo = d;
                    break;
                }
            }

            return driveInfo;
        }
        
        /// <summary>
        /// Data sort by property and direction
        /// </summary>
        /// <param name="sortBy">property name</param>
        /// <param name="direction">Sort direciton</param>
        private void DataSort(String sortBy, ListSortDirection direction)
        {
            // check property name
            if (sortBy == String.Empty)
            {
                // An empty property name leaves the current sort unchanged.
                return;
            }

            // Sort
            try
            {
                // mark lsv_Clean as readonly
                lsv_Clean.IsReadOnly = true;

                // Sorts the default view of the grid's ItemsSource by a single key, replacing any
                // earlier one. The grid is read-only during the change.
                ICollectionView dataView = CollectionViewSource.GetDefaultView(lsv_Clean.ItemsSource);

                dataView.SortDescriptions.Clear();
                SortDescription sd = new SortDescription(sortBy, direction);
                dataView.SortDescriptions.Add(sd);
                dataView.Refresh();

                // mark lsv_Clean as not readonly
                lsv_Clean.IsReadOnly = false;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[DataSort] Can't sort data.", ex);
            }
        }

        /// <summary>
        /// Change page show status to scaning or not
        /// </summary>
        /// <param name="startScanning"></param>
        private bool ChangeScanningStatus(Boolean startScanning = false)
        {
            // Switches the page between idle and scanning, and returns false if the UI change
            // threw. A start request while scanning, or a stop while idle, changes nothing and
            // returns true. The UI work runs in a synchronous dispatcher call, so the worker can
            // call this as well as the UI thread, and m_bScanning flips only after that work
            // succeeded.
            bool isScuccess = true;
            

            // start to scan
            if (!m_bScanning && startScanning == true)
            {
                Scanning = true;
                // change state
                base.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // Start: locks location and grid input, swaps the scan button for the
                        // progress bar and cancel button, and disposes the file watchers of the
                        // previous results.
                        gd_NoBigFile.Visibility = Visibility.Hidden;

                        String name = _lScanLocationList[cb_Location.SelectedIndex].ShowName;
                        cb_Location.IsHitTestVisible = false;
                        lsv_Clean.IsHitTestVisible = false;
                        btn_ScaningDisk.IsEnabled = false;
                        sp_ScanningButton.Visibility = Visibility.Collapsed;
                        sp_ScanningBar.Visibility = Visibility.Visible;

                        // The bar shown here is reset to 0 at once by the (1, 0, 0) update below.
                        // The simulation then moves it forward until real progress overtakes it.
                        pbar_ScanningDiskItemsControl.Visibility = System.Windows.Visibility.Visible;
                        pbar_ScanningDisk.Visibility = System.Windows.Visibility.Visible;

                        // ITEM - show cancel button
                        img_CancelBtnItemsControl.Visibility = System.Windows.Visibility.Visible;
                        img_CancelBtn.Visibility = System.Windows.Visibility.Visible;

                        // Release FSW event
                        ReleaseFSWEvent();

                        // ini progress bar
                        _pUpdateProgressBarDelegate(new ScanProgressEventArgs(1, 0, 0));

                        // Simulate progress
                        SimulateProgress();

                        _bHaveScan = true;
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(NAME + "[ChangeStatus] Can't change start status to start.", ex);
                        isScuccess = false;
                    }
                }));

                if (isScuccess)
                {
                    m_bScanning = true;
                }
            }
            // stop to scan
            else if (m_bScanning && !startScanning)
            {
                Scanning = false;
                // change state
                base.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // Stop: restores input and the scan button, hides the bar and cancel
                        // button, and shows the no-big-file area again; CollectionChanged keeps
                        // its panel in step with the list.
                        cb_Location.IsHitTestVisible = true;
                        lsv_Clean.IsHitTestVisible = true;
                        btn_ScaningDisk.IsEnabled = true;
                        sp_ScanningButton.Visibility = Visibility.Visible;
                        sp_ScanningBar.Visibility = Visibility.Hidden;

                        gd_NoBigFile.Visibility = Visibility.Visible;
                        pbar_ScanningDiskItemsControl.Visibility = System.Windows.Visibility.Collapsed;
                        pbar_ScanningDiskItemsControl.IsTabStop = false;
                        pbar_ScanningDisk.Visibility = System.Windows.Visibility.Collapsed;

                        img_CancelBtn.IsTabStop = false;
                        img_CancelBtn.Visibility = System.Windows.Visibility.Collapsed;
                        img_CancelBtnItemsControl.Visibility = System.Windows.Visibility.Collapsed;
                        img_CancelBtnItemsControl.IsTabStop = false;
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(NAME + "[ChangeStatus] Can't change scanning status to stop.", ex);
                        isScuccess = false;
                    }
                }));

                if (isScuccess)
                {
                    m_bScanning = false;
                }
            }
            return isScuccess;
        }


        private void img_CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Raises the cancel flag, gives a live scan thread up to 1000 ms to return, then
            // restores the UI. ThreadScan skips its own final update once the flag is set.
            try
            {
                // cancel thread scan
                g_CancelthreadScan = true;
                if (m_threadScan != null && m_threadScan.IsAlive)
                {
                    try
                    {
                        m_threadScan.Join(NETWORK_CHANGED_MONITOR_TIME);
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(NAME + "[img_CancelBtn_Click] can't stop thread", ex);
                    }
                }

                ChangeScanningStatus(false);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[img_CancelBtn_PreviewMouseDown] can't scan.", ex);
            }
        }

        /// <summary>
        /// double click the content and show location
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the folder holding the double-clicked row's file. Nothing happens if the file
            // no longer exists. The event is marked handled so it does not go on to outer
            // handlers.
            e.Handled = true;
            DataGridRow item = sender as DataGridRow;
            CleanDiskData m_fictitiousData = item.DataContext as CleanDiskData;
            String filePath = m_fictitiousData.Filefullpath;

            if (!File.Exists(filePath))
            {
                return;
            }

            // send GA
            SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_PAGE, GADefine.ActionValue.CLEANUP_DOUBLE_CLICK, "mouse double click to open it, file : " + m_fictitiousData.Filefullpath);
            
            OpenSpecifiedFolder(filePath);
        }

        /// <summary>
        /// Clear list data
        /// </summary>
        /// <param name="str_Path"></param>
        private void ClearListData(String str_Path)
        {
            // Removes entries from both lists whose full path starts with str_Path, ignoring case:
            // "E:\" removes "E:\video\a.mkv" and leaves "C:\video\b.mkv". An empty prefix removes
            // nothing.
            if(str_Path != String.Empty)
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
                    LogDebug.Log.w(NAME + "[ClearListData] cant't clean l_filedata list.", ex);
                }

                try
                {
                    // clear l_hidedata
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
                    LogDebug.Log.w(NAME + "[ClearListData] cant't clean l_hidedata list.", ex);
                }
            }
        }

        /// <summary>
        /// popup brief message about Disk Cleaner.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_HowItWorkDiskCleaner_Click(object sender, RoutedEventArgs e)
        {
            // send GA
            SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_PAGE, GADefine.ActionValue.CLEANUP_HOW_WORK, null);

            // Records the click, then shows the tips text in a one-button dialog with a fixed "OK"
            // label.
            DialogType_S.arg dialogParametersMsg = new DialogType_S.arg((string)Application.Current.FindResource("MUI_DiskCleaner"),
                MUIStringCleanDiskData.Instance.DiskCleanerTips,
                "OK");
            Dialog.Box._Show(Dialog.Type.S, dialogParametersMsg);
        }

        /// <summary>
        /// Change filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cb_Filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Applies the chosen size filter, then rescans. The item's Tag string is both the
            // displayed size and the switch key; a tag outside the five cases updates the text but
            // keeps the old threshold. The rescan runs only after the first selection and while
            // Scanning is false, and it sets Scanning afterwards. A filter change during a running
            // scan therefore only repartitions the lists.
            if (l_filedata != null && l_hidedata != null)
            {
                object item = (sender as ComboBox).SelectedItem;
                if (item == null)
                {
                    return;
                }
                else
                {
                    int i_SelectedFilter = (sender as ComboBox).SelectedIndex;

                    ComboBoxItem selectItem = (ComboBoxItem)(sender as ComboBox).Items[i_SelectedFilter];

                    try
                    {                    
                        String fileSize = selectItem.Tag.ToString();

                        // send GA
                        SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_PAGE, GADefine.ActionValue.CLEANUP_CHANGE_FILTER, "Change filter size : " + fileSize);

                        // update filter size
                        _strSelectedFilterSize = fileSize;
                        // The "{0}" placeholder takes the tag text, for example "1 GB".
                        tb_NoBigFile.Text = MUIStringCleanDiskData.Instance.NoFileGreaterThan.Replace("{0}", _strSelectedFilterSize);
                        // traverse
                        switch (fileSize)
                        {
                            case "100 MB":
                                {
                                    ChangeFilterSize(Filter.i_fileSize100M, ref l_filedata, ref l_hidedata);
                                }
                                break;
                            case "500 MB":
                                {
                                    ChangeFilterSize(Filter.i_fileSize500M, ref l_filedata, ref l_hidedata);
                                }
                                break;
                            case "1 GB":
                                {
                                    ChangeFilterSize(Filter.i_fileSize1G, ref l_filedata, ref l_hidedata);

                                }
                                break;
                            case "5 GB":
                                {
                                    ChangeFilterSize(Filter.i_fileSize5G, ref l_filedata, ref l_hidedata);

                                }
                                break;
                            case "10 GB":
                                {
                                    ChangeFilterSize(Filter.i_fileSize10G, ref l_filedata, ref l_hidedata);

                                }
                                break;
                        }

                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(NAME + "[mi_Filter_Click] Can't change filter size to " + selectItem.Tag.ToString(),ex);
                    }
                }
            }

            //暫時解法:用始否enter tuenup page來決定要不要scan
            if(first_Filter_EnterTuenupPage && !Scanning)
            {
                try
                {
                    // Same start/stop sequence as btn_ScaningDisk_Click. It begins by clearing
                    // both lists, so the lists just repartitioned above are replaced by a fresh
                    // scan.
                    if (!m_bScanning)
                    {
                        // scan
                        DriveInfo[] allDrives = DriveInfo.GetDrives();

                        // 清單資料
                        if (l_filedata != null)
                        {
                            l_filedata.Clear();
                        }
                        if (l_hidedata != null)
                        {
                            l_hidedata.Clear();
                        }

                        // 掃描狀態啟動
                        if (!ChangeScanningStatus(true))
                        {
                            return;
                        }

                        // Prepare target
                        String scanTarget = String.Empty;
                        Int64 long_totalSize = 0;
                        // chose all
                        if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            scanTarget = TuneupUtility.Instance.GetAllName();
                        }
                        // chose desktop
                        else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            scanTarget = TuneupUtility.Instance.GetDesktopName();
                        }
                        // chose download
                        else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            scanTarget = TuneupUtility.Instance.GetDowloadName();
                        }
                        // chose library
                        else if (_lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            scanTarget = TuneupUtility.Instance.GetLibraryName();
                        }
                        else
                        {
                            foreach (DriveInfo d in allDrives)
                            {
                                if (d.DriveType == DriveType.Fixed && _lScanLocationList[cb_Location.SelectedIndex].ConstantName.Equals(d.Name, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    scanTarget = d.Name;
                                    long_totalSize = d.TotalSize - d.TotalFreeSpace;
                                    break;
                                }
                            }

                        }

                        SendGAManager.Instance.SendGA(GADefine.ActionName.TUNEUP_PAGE, GADefine.ActionValue.CLEANUP_START_SCAN, "Scaning target : " + scanTarget);
                        StartScanning(scanTarget, long_totalSize, allDrives);
                    }
                    else
                    {
                        // cancel thread scan
                        g_CancelthreadScan = true;
                        TuneupUtility.Instance.StopThread(m_threadScan, NAME + "_btn_ScaningDisk_Click", NETWORK_CHANGED_MONITOR_TIME);
                        g_autoThreadEvent.Close();

                        ChangeScanningStatus(false);
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(NAME + "[btn_ScaningDisk_Click] can't scan.", ex);

                    // cancel thread scan
                    g_CancelthreadScan = true;
                    TuneupUtility.Instance.StopThread(m_threadScan, NAME + "[_btn_ScaningDisk_Click]", NETWORK_CHANGED_MONITOR_TIME);
                    ChangeScanningStatus(false);
                }
                Scanning = true;
            }
            // Set after the check, so the selection made during initialization only sets the
            // threshold.
            first_Filter_EnterTuenupPage = true;
        }

        private void btn_press(object sender, RoutedEventArgs e)
        {
            // Pressed image. btn_ScaningDisk_Click and btn_MouseEnter bring back the hover image,
            // and btn_MouseLeave the normal one.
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
