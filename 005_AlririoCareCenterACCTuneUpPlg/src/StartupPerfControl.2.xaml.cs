/*
 * Shows the startup applications in a grid, lets the user set each one to enable, delay or
 * disable, and turns their loading into a score shown as text and sent to a tile event. The
 * constructor builds the shared collection and queues a thread-pool work item. That work item
 * attaches the folder and registry watchers, binds and fills the grid on the UI thread, computes
 * the loading, and then decides whether the Optimize button starts enabled. Watcher callbacks,
 * combo-box handlers and the Optimize and Restore workers all work on m_pStartupAPPs: the workers
 * and callbacks lock it and push list edits to the UI thread through Dispatcher.Invoke.
 * _pWorkingStartupPerfData marks the item currently being changed, so folder and registry
 * callbacks caused by that change can treat it differently. Release stops the initial thread,
 * disposes the folder watchers and detaches the registry handlers.
 */
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUIElements.Dialog;
using Alririo.CareCenter.ACCUIElements.DialogType_B;
using Alririo.CareCenter.ACCUIElements.DialogType_B_oneBtn;
using Alririo.CareCenter.ACCUIElements.DialogType_E;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.Plugin.ACCPlugin;
using LogDebug;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Interaction logic for StartupPerfControl.xaml
    /// </summary>
    public partial class StartupPerfControl : PageControl
    {
        #region - Variables -

        /// <summary>
        /// Prefix put in front of every log message from this control, so its entries can be told
        /// apart in a shared log.
        /// </summary>
        private static string NAME = "[StartupPerfControl] ";
        private static string _strAssemblyName = "ACCTuneUpPlg";

        /// <summary>
        /// Button captions read from application resources in LoadResource, with English fallbacks.
        /// They are static and reassigned by every constructor, so the most recently built instance
        /// decides the text for all instances.
        /// </summary>
        public static String strOptimize = "";
        public static String strOptimized = "";

        /// <summary>
        /// Values match grid column DisplayIndex positions. lsv_Clean_Click parses the index digit
        /// as an enum name, so column 1 becomes Impact and then sorts by "AppImpactNumber";
        /// reordering the columns in XAML changes which property a header sorts by.
        /// </summary>
        public enum StartupEM { Name = 0, Impact = 1, SetPrio = 2 };
        TimeSpan MaxWorkerThreadTimeout = TimeSpan.FromMilliseconds(1000);

        private OSVersionEnum osv = OSVersionEnum.WIN_7;

        /// <summary>
        /// Performs the actual enable, delay, disable, list-fill, rename and loading calculations;
        /// this control only routes events and UI state to it.
        /// </summary>
        private StartupPerfManager _pstartupPerfManager = null;
        /// <summary>
        /// Holds CurrentLoaing and TotalLoading and exposes StartupLoadingScore. It is the
        /// DataContext of img_SpeedPin, and its score drives the Low/Medium/High text and the tile
        /// event.
        /// </summary>
        public StartupLoading m_StartupLoading = null;
        /// <summary>
        /// Set to the pool thread running the initial load and cleared when that load finishes or
        /// fails, so Release only has a thread to stop while loading is still under way.
        /// </summary>
        Thread m_threadPerf;

        // 此物件不可以另外使用 Thread 去 Update, 會導致 IEnumerator Exception.
        public ObservableCollection<StartupPerfData> m_pStartupAPPs;

        /// <summary>
        /// True while the initial load runs. The combo-box handlers then skip recomputing the
        /// loading and updating the text, because the initial thread does both itself once the list
        /// is filled. It is volatile because a pool thread writes it and the UI thread reads it.
        /// </summary>
        volatile bool m_threadPerfLock = false;

        /// <summary>
        /// Callback shape for _UpdateTile, which receives StartupLoadingScore. It is raised from
        /// the pool thread during the initial load, from watcher threads in FSW_Changed, and from
        /// the UI thread in the selection handlers, so subscribers must not assume one thread.
        /// </summary>
        public delegate void UpdateTileDelegate(double BootAngle);
        public event UpdateTileDelegate _UpdateTile;

        public Thread m_thdStartupPerfInitial;
        public TuneupSpeedPinAnimationEventHandler m_pStartupPerfSpeedEvent;
        /// <summary>
        /// Used together with _lastHeaderClicked: a second click on the same header flips this
        /// direction, and a click on a new header starts again at Descending.
        /// </summary>
        private ListSortDirection _lastDirection = ListSortDirection.Descending;

        /// <summary>
        /// The item that a user selection or a batch Optimize/Restore is changing. It is read by
        /// UpdateStartupFolder to avoid removing that item when its own file changes, and passed to
        /// UpdateRegistry on registry changes.
        /// </summary>
        StartupPerfData _pWorkingStartupPerfData;
        private WaitingAnimation WA;

		private bool _bHaveShown;
        private bool _bIsShowHowItWorkRemind_W7Later = true;
        private bool _bIsShowHowItWorkRemind_W7 = true;
		/// <summary>
		/// The header whose arrow template was last set. When another header is clicked, this one's
		/// arrow is dimmed and the sort direction resets.
		/// </summary>
		private DataGridColumnHeader _lastHeaderClicked;

        /// <summary>
        /// Static, so one monitor per Run key is shared by all instances. AddRegMonitorEvent
        /// creates each monitor only if it is still null, and Release detaches this instance's
        /// handler but leaves the monitor in place.
        /// </summary>
        private static RegistryUtils.RegistryMonitor reg_MonitorHKCURun = null;
        private static RegistryUtils.RegistryMonitor reg_MonitorHKLMRun = null;
        private static RegistryUtils.RegistryMonitor reg_MonitorHKLMWow6432Run = null;

        /// <summary>
        /// Kept in fields so Release can dispose the watchers. The handler fields hold the exact
        /// delegate instances, because a lambda written again would be a new delegate and -= would
        /// not remove the attached one.
        /// </summary>
        private FileSystemWatcher _allProfileWatcher = null;
        private FileSystemWatcher _currProfileWatcher = null;
        private EventHandler _regHKCURunHandler = null;
        private EventHandler _regHKLMRunHandler = null;
        private EventHandler _regHKLMWow6432RunHandler = null;

        #endregion

        /// <summary>
        /// Win32 import for writing a key/value pair into a named INI-style file section.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        #region Constructors

        /// <summary>
        /// InitializeComponent must run before LoadResource and before the named controls are
        /// touched. The collection and loading object are created before the work item is queued,
        /// because the worker binds them to the grid and locks the collection.
        /// </summary>
        public StartupPerfControl()
        {
            InitializeComponent();
            LoadResource();

            _pstartupPerfManager = new StartupPerfManager();
            m_pStartupAPPs = new ObservableCollection<StartupPerfData>();
            m_StartupLoading = new StartupLoading();

            // FindResource throws if the key is missing, and nothing here catches that, so the
            // "BootTimeImpact" resource is required for construction to succeed.
            sysLoadingStr.Text = (string)Application.Current.FindResource("BootTimeImpact");

            // On Windows 7 the speed gauge is collapsed and Optimize is hidden. The Optimize paths
            // and CheckOptimizeStatus also return at once when win7 is set.
            if (TuneupManager.win7)
            {
                SpeedUI.Visibility = Visibility.Collapsed;
                btn_Optimize.Visibility = Visibility.Hidden;
            }

            // The list is filled asynchronously, so the constructor returns with an empty grid,
            // and ThreadStartupPerfInitial sets the busy flag and the watchers from a pool thread.
            ThreadPool.QueueUserWorkItem(ThreadStartupPerfInitial);

        }
        #endregion

        /// <summary>
        /// Merges one style dictionary chosen by model type and screen DPI. For example, at DPI 120
        /// it tries AlririoStyle_120.xaml in the CareCenter or QuateLin folder; assigning Source
        /// loads the file, so a missing file throws and the 96 DPI file of the same folder is used
        /// instead.
        /// </summary>
        private void LoadResource()
        {
            string lang = string.Empty;
            int dpi = 96;
            ResourceDictionary dict = new ResourceDictionary();

            dpi = CheckEnvironment.Instance.DPI;
            string brand = CheckEnvironment.Instance.Brand.Replace(" ", string.Empty);

            try
            {
                // FindResource throws when a key is absent; the catch then falls back to fixed
                // English captions.
                strOptimize = (string)Application.Current.FindResource("MUI_Optimize");
                strOptimized = (string)Application.Current.FindResource("MUI_Optimized");
            }
            catch (Exception e)
            {
                strOptimize = "Optimize";
                strOptimized = "Optimized";
            }

            if (CheckEnvironment.Instance.CheckModelType() == ModelType.ALRIRIO_CARECENTER)
            {
                try
                {
                    dict.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_" + dpi + ".xaml", UriKind.Absolute);
                }
                catch
                {
                    dict.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_96.xaml", UriKind.Absolute);
                }
            }
            else
            {
                try
                {
                    dict.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_" + dpi + ".xaml", UriKind.Absolute);
                }
                catch
                {
                    dict.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_96.xaml", UriKind.Absolute);
                }
            }

            // Existing merged dictionaries are cleared so that only the single dictionary chosen
            // above is merged into this control.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            if (dict != null)
            {
                this.Resources.MergedDictionaries.Add(dict);
            }
        }

        /// <summary>
        /// Teardown order: stop a still-running initial load, dispose both folder watchers, detach
        /// this instance's registry handlers, then empty the collection and set it to null. The
        /// registry and rename callbacks check for null before locking, so they return early after
        /// this. An empty collection is not set to null. Any exception is logged instead of thrown.
        /// </summary>
        public void Release()
        {
            try
            {
                if ((m_threadPerf != null) && m_threadPerf.IsAlive)
                {
                    // Asks the shared utility to stop the initial-load thread with the log prefix
                    // and a 1000 ms limit.
                    TuneupUtility.Instance.StopThread(m_threadPerf, NAME, 1000);
                    m_threadPerf = null;
                }

                if (_allProfileWatcher != null) { _allProfileWatcher.Dispose(); _allProfileWatcher = null; }
                if (_currProfileWatcher != null) { _currProfileWatcher.Dispose(); _currProfileWatcher = null; }
                if (reg_MonitorHKCURun != null && _regHKCURunHandler != null) reg_MonitorHKCURun.RegChanged -= _regHKCURunHandler;
                if (reg_MonitorHKLMRun != null && _regHKLMRunHandler != null) reg_MonitorHKLMRun.RegChanged -= _regHKLMRunHandler;
                if (reg_MonitorHKLMWow6432Run != null && _regHKLMWow6432RunHandler != null) reg_MonitorHKLMWow6432Run.RegChanged -= _regHKLMWow6432RunHandler;

                if ((m_pStartupAPPs != null) && (m_pStartupAPPs.Count() > 0))
                {
                    m_pStartupAPPs.Clear();
                    m_pStartupAPPs = null;
                }
            }
            catch (Exception _e)
            {
                Log.e(NAME + "Exception on Release.", _e);
            }
        }

        /// <summary>
        /// Pool-thread entry point for the first load. Watchers are attached first; then the grid
        /// is bound and filled on the UI thread; then loading, tile, text and the Optimize state
        /// are worked out here. If anything throws, the busy flag and thread field are still reset
        /// so the selection handlers resume normal updates.
        /// </summary>
        private void ThreadStartupPerfInitial(object state)
        {
            try
            {
                m_threadPerf = Thread.CurrentThread;

                // Watchers are attached before the list is filled, so a file or registry change
                // during the load is still seen. Those callbacks lock the collection and marshal
                // to the UI thread like any other change.
                AddEvent();

                // Raised before the grid is filled, so the SelectionChanged events that occur
                // while rows bind do not recompute the score with a partial list.
                m_threadPerfLock = true; // don't show status during initial

                // Invoke blocks this pool thread until the binding and the fill have finished on
                // the UI thread, so the loading calculations below see the complete list. The
                // collection is passed by ref, so the manager works on the field itself.
                base.Dispatcher.Invoke(new Action(() =>
                {
                    lsv_Tuneup.ItemsSource = m_pStartupAPPs;

                    img_SpeedPin.DataContext = m_StartupLoading;

                    _pstartupPerfManager.ShowStartupAppData(ref m_pStartupAPPs);
                }));

                // Both totals are computed here on the pool thread from the filled collection; the
                // score shown and sent to the tile comes from these values.
                m_StartupLoading.CurrentLoaing = _pstartupPerfManager.CalCurrentStartupLoading(m_pStartupAPPs);
                m_StartupLoading.TotalLoading = _pstartupPerfManager.CalTotalStartupLoading(m_pStartupAPPs);

                if (_UpdateTile != null)
                    _UpdateTile(m_StartupLoading.StartupLoadingScore);

                // Marshals its own text update to the UI thread, so calling it from this pool
                // thread is allowed.
                ShowSyatemLoadingStr();

                // Cleared only after the score and text are in place; selection changes from here
                // on recompute the current loading themselves.
                m_threadPerfLock = false;

                m_threadPerf = null;

                // Runs on this pool thread while the grid is disabled. It re-enables the grid
                // through BeginInvoke after deciding whether any item can still be delayed.
                CheckOptimizeStatus();
            }
            catch (Exception _e)
            {
                Log.e(NAME + "[m_thdStartupPerfInitial] fail.", _e);
                m_threadPerfLock = false;
                m_threadPerf = null;
            }
        }
        /// <summary>
        /// The control is its own UI element for the page host.
        /// </summary>
        public override object GetUIComponent()
        {
            return this;
        }

        /// <summary>
        /// Watches the all-users and the per-user Startup folders. Changed, Created and Deleted go
        /// to FSW_Changed, and Renamed goes to FSW_Renamed. Each lambda reads the m_pStartupAPPs
        /// field by ref when the event fires, not when it is attached. The Path setter throws if
        /// the folder does not exist, which ends the initial load through its catch. The return
        /// value is always false.
        /// </summary>
        public bool AddEvent()
        {
            string strAllUsersStartup = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\Start Menu\Programs\Startup");
            FileSystemWatcher allProfile = _allProfileWatcher = new FileSystemWatcher()
            {
                Path = strAllUsersStartup,
                EnableRaisingEvents = true,
            };
            allProfile.Changed += new FileSystemEventHandler((s, file_Event) => FSW_Changed(s, file_Event, ref m_pStartupAPPs));
            allProfile.Created += new FileSystemEventHandler((s, file_Event) => FSW_Changed(s, file_Event, ref m_pStartupAPPs));
            allProfile.Deleted += new FileSystemEventHandler((s, file_Event) => FSW_Changed(s, file_Event, ref m_pStartupAPPs));
            allProfile.Renamed += new RenamedEventHandler((s, file_Event) => FSW_Renamed(s, file_Event, ref m_pStartupAPPs));

            // ApplicationData is the roaming per-user profile folder; FSW_Changed treats any event
            // not from the all-users folder as coming from here.
            string strLocalAppDataStartup = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Windows\Start Menu\Programs\Startup");
            FileSystemWatcher currProfile = _currProfileWatcher = new FileSystemWatcher()
            {
                Path = strLocalAppDataStartup,
                EnableRaisingEvents = true,
            };
            currProfile.Changed += new FileSystemEventHandler((s, file_Event) => FSW_Changed(s, file_Event, ref m_pStartupAPPs));
            currProfile.Created += new FileSystemEventHandler((s, file_Event) => FSW_Changed(s, file_Event, ref m_pStartupAPPs));
            currProfile.Deleted += new FileSystemEventHandler((s, file_Event) => FSW_Changed(s, file_Event, ref m_pStartupAPPs));
            currProfile.Renamed += new RenamedEventHandler((s, file_Event) => FSW_Renamed(s, file_Event, ref m_pStartupAPPs));

            AddRegMonitorEvent();

            return false;

        }


        /// <summary>
        /// Monitors the Run key under HKCU, the Run key under HKLM and, on 64-bit Windows, the
        /// 32-bit Wow6432Node Run key. Each handler is created once per instance, and it is removed
        /// before being added, so calling this again does not attach a second copy. Each monitor is
        /// started after its handler is attached.
        /// </summary>
        public void AddRegMonitorEvent()
        {
            if (null == reg_MonitorHKCURun)
            {
                reg_MonitorHKCURun = new RegistryUtils.RegistryMonitor(RegistryHive.CurrentUser, "Software\\Microsoft\\Windows\\CurrentVersion\\Run");

            }

            if (_regHKCURunHandler == null)
                _regHKCURunHandler = new EventHandler((s, event_e) => OnRegChanged(s, event_e, ref m_pStartupAPPs, StartupType.Reg_HKCURun));
            reg_MonitorHKCURun.RegChanged -= _regHKCURunHandler;
            reg_MonitorHKCURun.RegChanged += _regHKCURunHandler;
            reg_MonitorHKCURun.Start();


            if (null == reg_MonitorHKLMRun)
            {
                reg_MonitorHKLMRun = new RegistryUtils.RegistryMonitor(RegistryHive.LocalMachine, "Software\\Microsoft\\Windows\\CurrentVersion\\Run");

            }
            if (_regHKLMRunHandler == null)
                _regHKLMRunHandler = new EventHandler((s, event_e) => OnRegChanged(s, event_e, ref m_pStartupAPPs, StartupType.Reg_HKLMRun));
            reg_MonitorHKLMRun.RegChanged -= _regHKLMRunHandler;
            reg_MonitorHKLMRun.RegChanged += _regHKLMRunHandler;
            reg_MonitorHKLMRun.Start();

            if (Environment.Is64BitOperatingSystem == true)
            {
                if (null == reg_MonitorHKLMWow6432Run)
                {
                    reg_MonitorHKLMWow6432Run = new RegistryUtils.RegistryMonitor(RegistryHive.LocalMachine, "Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run");

                }
                if (_regHKLMWow6432RunHandler == null)
                    _regHKLMWow6432RunHandler = new EventHandler((s, event_e) => OnRegChanged(s, event_e, ref m_pStartupAPPs, StartupType.Reg_HKLMWow6432Run));
                reg_MonitorHKLMWow6432Run.RegChanged -= _regHKLMWow6432RunHandler;
                reg_MonitorHKLMWow6432Run.RegChanged += _regHKLMWow6432RunHandler;
                reg_MonitorHKLMWow6432Run.Start();

            }
        }

        /// <summary>
        /// Pool-thread worker behind the restore button. It disables the grid, then, under the
        /// collection lock, turns every Delay or Disable item back to Enable, one at a time,
        /// through ClickEnable. Enabled items are only logged. Watcher callbacks on other threads
        /// block on the same lock until the loop ends. An exception stops the loop, is logged, and
        /// the grid and buttons are still re-enabled afterwards.
        /// </summary>
        public void RestoreAllSetting(object state)
        {
            Log.i(NAME + "[RestoreAllSetting] start restore all setting.");

            base.Dispatcher.Invoke(new Action(
                () =>
                {
                    lsv_Tuneup.IsHitTestVisible = false;
                    lsv_Tuneup.IsEnabled = false;

                }));
            try
            {
                lock (m_pStartupAPPs)
                {
                    for (int i = 0; i < m_pStartupAPPs.Count(); i++)
                    {
                        if (m_pStartupAPPs[i].Action == OperationTypes.Delay) // if set as delay, set to enable
                        {
                            Log.i(NAME + "[RestoreAllSetting] restore delay to enable: " + m_pStartupAPPs[i].Aliasname);
                            // Each item is marked as the working item before it changes, so the
                            // folder or registry event its own change causes does not remove it
                            // from the list.
                            _pWorkingStartupPerfData = m_pStartupAPPs[i];
                            _pstartupPerfManager.ClickEnable(m_pStartupAPPs[i], ref m_pStartupAPPs);
                        }
                        else if (m_pStartupAPPs[i].Action == OperationTypes.Disable) // if set as disable, set to enable
                        {
                            Log.i(NAME + "[RestoreAllSetting] restore disable to enable: " + m_pStartupAPPs[i].Aliasname);
                            _pWorkingStartupPerfData = m_pStartupAPPs[i];
                            _pstartupPerfManager.ClickEnable(m_pStartupAPPs[i], ref m_pStartupAPPs);
                        }
                        else
                        {
                            Log.i(NAME + "[RestoreAllSetting] not change: " + m_pStartupAPPs[i].Aliasname + " " + m_pStartupAPPs[i].Action);
                        }

                    }
                }
            }
            catch (Exception _e)
            {
                Log.e(NAME + "[RestoreAllSetting] can't reset all the applications.", _e);
            }

            base.Dispatcher.Invoke(new Action(
                () =>
                {
                    // Items.Refresh redraws rows whose state changed. The Optimize button is then
                    // re-enabled with the "Optimize" caption, because every item is back to Enable
                    // and can be delayed again.
                    lsv_Tuneup.Items.Refresh();
                    lsv_Tuneup.IsHitTestVisible = true;
                    lsv_Tuneup.IsEnabled = true;

                    btn_Option.IsEnabled = true;
                    btn_Optimize.IsEnabled = true;
                    btn_Optimize.Content = strOptimize;
                }));

        }
        /// <summary>
        /// Maps an action to its position in the three-entry combo box: Enable 0, Delay 1, Disable
        /// 2. Any other value falls back to 0.
        /// </summary>
        public int GetIndexOfOperation(OperationTypes enAction)
        {
            int nIndex = 0;
            switch (enAction)
            {
                case OperationTypes.Enable:
                    nIndex = 0;
                    break;
                case OperationTypes.Delay:
                    nIndex = 1;
                    break;
                case OperationTypes.Disable:
                    nIndex = 2;
                    break;
                default:
                    nIndex = 0;
                    break;
            }
            return nIndex;
        }
        /// <summary>
        /// Runs on the registry monitor's callback thread. Under the collection lock it opens the
        /// Run key for the hive that changed and lets UpdateRegistry reconcile the list on the UI
        /// thread, passing the working item and a label. It then rewrites the XML startup info.
        /// Each step has its own catch, so a failure in one does not skip the other. The loading is
        /// recomputed after the lock is released; this path does not raise _UpdateTile or refresh
        /// the text.
        /// </summary>
        public void OnRegChanged(Object sender, EventArgs e, ref ObservableCollection<StartupPerfData> startupAPPs, StartupType startupType)
        {
            StartupPerfData workingData = _pWorkingStartupPerfData;
            if (m_pStartupAPPs == null) return;
            lock (m_pStartupAPPs)
            {
                try
                {
                    if (startupType == StartupType.Reg_HKCURun)
                    {
                        using (RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
                        {
                            // Invoke is synchronous, so the key is still open while UpdateRegistry
                            // reads it and is only disposed by the using block afterwards.
                            base.Dispatcher.Invoke(new StartupPerfManager.UpdateRegistryDelegate(_pstartupPerfManager.UpdateRegistry), new object[5] { startupAPPs, _pWorkingStartupPerfData, startupType, rkey, "HKCU_RegRun" });
                        }
                    }
                    else if (startupType == StartupType.Reg_HKLMRun)
                    {
                        // The 64-bit registry view is opened on purpose, so this reads the native
                        // HKLM Run key even from a 32-bit process instead of being redirected to
                        // Wow6432Node.
                        using (RegistryKey hklm = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                        using (RegistryKey rkey = hklm.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
                        {
                            base.Dispatcher.Invoke(new StartupPerfManager.UpdateRegistryDelegate(_pstartupPerfManager.UpdateRegistry), new object[5] { startupAPPs, _pWorkingStartupPerfData, startupType, rkey, "HKLM_RegRun" });
                        }
                    }
                    else
                    {
                        // Any type that is not one of the two above is handled as the Wow6432Node
                        // Run key, which is only monitored on 64-bit Windows.
                        using (RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run"))
                        {
                            base.Dispatcher.Invoke(new StartupPerfManager.UpdateRegistryDelegate(_pstartupPerfManager.UpdateRegistry), new object[5] { startupAPPs, _pWorkingStartupPerfData, startupType, rkey, "HKLM_RegWow6432Run" });
                        }
                    }
                }
                catch
                {
                    Log.e(NAME + "[OnRegChanged] can't remove registry.");
                }

                try
                {
                    base.Dispatcher.Invoke(new StartupPerfManager.UpdateXMLInfoDelegate(_pstartupPerfManager.UpdateXMLInfo), new object[1] { startupAPPs });
                }
                catch
                {
                    Log.e(NAME + "[OnRegChanged] can't update XML startup info.");
                }

            }
            m_StartupLoading.CurrentLoaing = _pstartupPerfManager.CalCurrentStartupLoading(m_pStartupAPPs);
            m_StartupLoading.TotalLoading = _pstartupPerfManager.CalTotalStartupLoading(m_pStartupAPPs);
        }
        /// <summary>
        /// On a Startup folder rename, each index in the list is handed to RenameItem on the UI
        /// thread along with the old file name. Matching and renaming happen in the manager, and
        /// only e.OldName is passed on.
        /// </summary>
        public void FSW_Renamed(Object sender, RenamedEventArgs e, ref ObservableCollection<StartupPerfData> startupAPPs)
        {
            if (m_pStartupAPPs == null) return;
            lock (m_pStartupAPPs)
            {
                for (int i = 0; i < startupAPPs.Count; i++)
                {
                    base.Dispatcher.Invoke(new StartupPerfManager.RenameItemDelegate(_pstartupPerfManager.RenameItem), new object[3] { startupAPPs, i, e.OldName });
                }
            }
        }

        /// <summary>
        /// Runs on a watcher thread. It finds which Startup folder raised the event by comparing
        /// the event's directory with the all-users path, ignoring case. For example,
        /// "...\ProgramData\Microsoft\Windows\Start Menu\Programs\Startup\x.lnk" selects
        /// FolderCommonAppdata, and any other directory selects FolderAppdata. It then recomputes
        /// both loadings and raises _UpdateTile from this thread.
        /// </summary>
        public void FSW_Changed(Object sender, FileSystemEventArgs e, ref ObservableCollection<StartupPerfData> startupAPPs)
        {
            string strWatchingDir = Path.GetDirectoryName(e.FullPath);
            string strAllUsersStartup = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\Start Menu\Programs\Startup");
            string strLocalAppDataStartup = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Windows\Start Menu\Programs\Startup");

            if (strWatchingDir.Equals(strAllUsersStartup, StringComparison.CurrentCultureIgnoreCase)) UpdateStartupFolder(ref startupAPPs, strAllUsersStartup, e.FullPath, e.Name, StartupType.FolderCommonAppdata, "FolderCommonAppData");
            else UpdateStartupFolder(ref startupAPPs, strLocalAppDataStartup, e.FullPath, e.Name, StartupType.FolderAppdata, "FolderAppData");

            m_StartupLoading.CurrentLoaing = _pstartupPerfManager.CalCurrentStartupLoading(m_pStartupAPPs);
            m_StartupLoading.TotalLoading = _pstartupPerfManager.CalTotalStartupLoading(m_pStartupAPPs);

            if (_UpdateTile != null)
                _UpdateTile(m_StartupLoading.StartupLoadingScore);
        }

        /// <summary>
        /// Under the collection lock, finds the first item whose Aliasname equals the changed file
        /// name (an exact, case-sensitive match) and removes it on the UI thread. The item is kept
        /// if it is the working item, compared by name ignoring case and by boot type, because the
        /// user's own action is what changed the file. In both cases UpdateItems then rescans the
        /// folder for this start type. Any exception is logged.
        /// </summary>
        private void UpdateStartupFolder(ref ObservableCollection<StartupPerfData> startupAPPs, string str_startupFolder, string str_fileFullPath, string str_filename, StartupType enum_StartType, string str_startType)
        {
            try
            {
                lock (m_pStartupAPPs)
                {
                    for (int i = 0; i < startupAPPs.Count; i++)
                    {
                        if (startupAPPs[i].Aliasname.Equals(str_filename))
                        {
                            if (_pWorkingStartupPerfData != null &&
                                startupAPPs[i].Aliasname.Equals(_pWorkingStartupPerfData.Aliasname, StringComparison.CurrentCultureIgnoreCase) &&
                                startupAPPs[i].Boottype == _pWorkingStartupPerfData.Boottype)
                                break;
                            // The matched item is removed at most once per event; the break stops
                            // the loop so indexes do not shift under it.
                            base.Dispatcher.Invoke(new StartupPerfManager.RemoveItemDelegate(_pstartupPerfManager.RemoveItem), new object[2] { startupAPPs, i });
                            break;
                        }
                    }

                    base.Dispatcher.Invoke(new StartupPerfManager.UpdateItemDelegate(_pstartupPerfManager.UpdateItems), new object[4] { startupAPPs, str_startupFolder, enum_StartType, str_startType });
                }
            }
            catch (Exception e)
            {
                Log.e(NAME + "[UpdateStartupFolder] Update startup folder fail.", e);
            }
        }


        #region - Event Handler -
        /// <summary>
        /// Records the click through SendGAManager, then opens the help dialog.
        /// </summary>
        private void btn_HowItWork_Click(object sender, RoutedEventArgs e)
        {
            SendGAManager.Instance.SendGA(Alririo.CareCenter.ACCUtilities.GADefine.ActionName.FeatureClick, Alririo.CareCenter.ACCUtilities.GADefine.ActionValue.STARTUPApp_HowitWork, null);
            showHowItWork();
        }
        /// <summary>
        /// Builds the help text from localized strings: the first outline, the reminder, the second
        /// outline, then three bold titles (high priority, low priority, disabled), each followed
        /// by its description. Each plain string ends with a blank line so the sections are spaced
        /// apart. The text is shown in a type E dialog with an OK button.
        /// </summary>
        private void showHowItWork()
        {
            string strHowItWorkOutline1 = MUIStringStartupPerfData.Instance.HowItWorkOutline1 + "\n\n";
            string strHowItWorkOutline2 = MUIStringStartupPerfData.Instance.HowItWorkOutline2 + "\n\n";

            string strHowItWorkContentHighPriority = MUIStringStartupPerfData.Instance.HowItWorkContentHighPriority + "\n\n";
            string strHowItWorkContentLowPriority = MUIStringStartupPerfData.Instance.HowItWorkContentLowPriority + "\n\n";
            string strHowItWorkContentDisabled = MUIStringStartupPerfData.Instance.HowItWorkContentDisabled + "\n\n";

            string strHowItWorkRemind = MUIStringStartupPerfData.Instance.HowItWorkRemind + "\n\n";

            HowItWorkWindowUserControl HItW = new HowItWorkWindowUserControl(
                new TextBlock
                {
                    Inlines = 
                    {
                        strHowItWorkOutline1,
                        strHowItWorkRemind,
                        strHowItWorkOutline2,
                        new Run(MUIStringStartupPerfData.Instance.HowItWorkTitleHighPriority)
                        {
                          FontWeight = FontWeights.Bold
                        },
                        strHowItWorkContentHighPriority,
                        new Run(MUIStringStartupPerfData.Instance.HowItWorkTitleLowPriority)
                        {
                          FontWeight = FontWeights.Bold
                        },
                        strHowItWorkContentLowPriority,
                        new Run(MUIStringStartupPerfData.Instance.HowItWorkTitleDisabled)
                        {
                          FontWeight = FontWeights.Bold
                        },
                        strHowItWorkContentDisabled
                    }
                },
                string.Empty
            );

            Alririo.CareCenter.ACCUIElements.DialogType_E.arg ea = new Alririo.CareCenter.ACCUIElements.DialogType_E.arg(
                (string)Application.Current.FindResource("MUI_StartupAplications"),
                HItW,
                "",
                (string)Application.Current.FindResource("MUI_OK")
            );
            Alririo.CareCenter.ACCUIElements.Dialog.Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.E, ea);
        }
        /// <summary>
        /// Asks for confirmation in a two-button warning dialog; a return value of 1 means the user
        /// confirmed. Option and Optimize are disabled before RestoreAllSetting is queued, and that
        /// worker re-enables them when it finishes.
        /// </summary>
        private void btn_testRestore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Alririo.CareCenter.ACCUIElements.DialogType_B.arg argD = new Alririo.CareCenter.ACCUIElements.DialogType_B.arg(
                    (string)Application.Current.FindResource("MUI_RestoreDefaultApp"),
                    (string)Application.Current.FindResource("MUI_RestoreDefaultDescription"),
                    Alririo.CareCenter.ACCUIElements.DialogType_B.img.warning,
                    (string)Application.Current.FindResource("MUI_OK"),
                    (string)Application.Current.FindResource("MUI_Cancel")
                );
                if (Alririo.CareCenter.ACCUIElements.Dialog.Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.B, argD) == 1)
                {
                    btn_Option.IsEnabled = false;
                    btn_Optimize.IsEnabled = false;
                    ThreadPool.QueueUserWorkItem(RestoreAllSetting);
                    SendGAManager.Instance.SendGA(Alririo.CareCenter.ACCUtilities.GADefine.ActionName.FeatureClick, Alririo.CareCenter.ACCUtilities.GADefine.ActionValue.STARTUPAppRestore, null);
                }
            }
            catch (Exception _e)
            {
                Log.e(NAME + "[btn_testRestore_Click] Restore fail.", _e);
            }
        }


        /// <summary>
        /// Opens the button's own context menu just below it; StaysOpen false lets a click
        /// elsewhere close it. If the sender is not a Button with a ContextMenu, the exception is
        /// logged.
        /// </summary>
        private void btn_Option_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = (Button)sender;

                btn.ContextMenu.IsEnabled = true;
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.Placement = PlacementMode.Bottom;
                btn.ContextMenu.IsOpen = true;
                btn.ContextMenu.StaysOpen = false;
            }
            catch (Exception _e)
            {
                Log.e(NAME + "[btn_filter_Click] can't show the filter size list.", _e);
            }
        }
        #endregion

        #region - Sorting and Operation -
        /// <summary>
        /// Handles column header clicks for sorting. The event is marked handled so it does not
        /// route further. A header clicked for the first time sorts Descending, and the same header
        /// clicked again toggles the direction: clicking Impact twice sorts AppImpactNumber
        /// descending, then ascending. The clicked header gets an up or down arrow, and the
        /// previously clicked header gets a dimmed down arrow.
        /// </summary>
        private void lsv_Clean_Click(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader column = e.OriginalSource as DataGridColumnHeader;
            e.Handled = true;
            try
            {
                if (column != null)
                {
                    // Enum.Parse accepts a numeric string, so DisplayIndex 0, 1 and 2 map to Name,
                    // Impact and SetPrio. A higher index parses to an undefined value,
                    // ConvtPropertyName returns an empty string, and the click is ignored.
                    StartupEM selected = (StartupEM)Enum.Parse(typeof(StartupEM), column.Column.DisplayIndex.ToString());
                    //select direction
                    ListSortDirection direction;
                    if (column != _lastHeaderClicked)
                        direction = ListSortDirection.Descending;
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                            direction = ListSortDirection.Descending;
                        else
                            direction = ListSortDirection.Ascending;
                    }
                    //sorted by
                    string sortBy = ConvtPropertyName(selected);
                    // SetPrio and any unknown column return here, before the arrow templates or
                    // the remembered header and direction are changed.
                    if (sortBy == string.Empty) return;
                    DataSort(sortBy, direction);
                    if (direction == ListSortDirection.Ascending)
                        column.Column.HeaderTemplate = FindResource("HeaderTemplateArrowUp") as DataTemplate;
                    else
                        column.Column.HeaderTemplate = FindResource("HeaderTemplateArrowDown") as DataTemplate;
                    if (_lastHeaderClicked != null && _lastHeaderClicked != column)
                    {
                        StartupEM midSelected = (StartupEM)Enum.Parse(typeof(StartupEM), column.Column.DisplayIndex.ToString());
                        _lastHeaderClicked.Column.HeaderTemplate = FindResource("HeaderTemplateArrowDownhalfOpacity") as DataTemplate;
                    }
                    _lastHeaderClicked = column;
                    _lastDirection = direction;
                }
            }
            catch (Exception _e)
            {
                Log.e(NAME + "[lsv_Clean_Click] can't sort the data.", _e);
            }
        }

        /// <summary>
        /// Sorts the grid's default collection view on a single property; earlier sort descriptions
        /// are cleared so only the latest header applies. The grid is set read-only while the view
        /// is re-sorted and refreshed.
        /// </summary>
        private void DataSort(string sortBy, ListSortDirection direction)
        {
            if (sortBy == string.Empty) return;
            try
            {
                lsv_Tuneup.IsReadOnly = true;

                ICollectionView dataView = CollectionViewSource.GetDefaultView(lsv_Tuneup.ItemsSource);

                dataView.SortDescriptions.Clear();
                SortDescription sd = new SortDescription(sortBy, direction);
                dataView.SortDescriptions.Add(sd);
                dataView.Refresh();
                lsv_Tuneup.IsReadOnly = false;
            }
            catch (Exception _e)
            {
                Log.e(NAME + "[DataSort] Can't sort data.", _e);
            }
        }
        /// <summary>
        /// Maps a column to the StartupPerfData property it sorts by: Name to ProductName and
        /// Impact to AppImpactNumber. SetPrio and any other value give an empty string, which
        /// callers treat as not sortable.
        /// </summary>
        public static String ConvtPropertyName(StartupEM index)
        {
            String strIndex = string.Empty;
            switch (index)
            {
                case StartupEM.Name:
                    strIndex = "ProductName";
                    break;
                case StartupEM.Impact:
                    strIndex = "AppImpactNumber";
                    break;
                case StartupEM.SetPrio:
                    break;
                default:
                    break;
            }
            return strIndex;
        }
        private void cb_OperationWin7Later_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Combo-box position for the three-entry list, used to put the selection back after a
        /// failed change: Delay gives 1, and any value that is not listed gives 0.
        /// </summary>
        private int GetActionIndex(OperationTypes PreviousAction)
        {
            int nPreviousActionIndex;
            switch (PreviousAction)
            {
                case OperationTypes.Enable:
                    nPreviousActionIndex = 0;
                    break;
                case OperationTypes.Delay:
                    nPreviousActionIndex = 1;
                    break;
                case OperationTypes.Disable:
                    nPreviousActionIndex = 2;
                    break;
                default:
                    nPreviousActionIndex = 0;
                    break;
            }
            return nPreviousActionIndex;
        }
        /// <summary>
        /// Combo-box position for the two-entry Windows 7 list, which has no Delay: Enable 0,
        /// Disable 1. Delay and other values fall back to 0.
        /// </summary>
        private int GetActionIndexWin7(OperationTypes PreviousAction)
        {
            int nPreviousActionIndex;
            switch (PreviousAction)
            {
                case OperationTypes.Enable:
                    nPreviousActionIndex = 0;
                    break;
                case OperationTypes.Disable:
                    nPreviousActionIndex = 1;
                    break;
                default:
                    nPreviousActionIndex = 0;
                    break;
            }
            return nPreviousActionIndex;
        }
        /// <summary>
        /// Handles the three-entry combo box on systems after Windows 7. The row's item becomes the
        /// working item, and the Tag of the chosen entry is parsed without case as the action. A
        /// blacklisted product locks the combo and shows a warning without changing anything. If
        /// the manager call fails, a warning is shown and ActionIndex returns to the previous
        /// entry. Unless the initial load is running, the current loading, tile and text are then
        /// refreshed.
        /// </summary>
        private void cb_OperationWin7Later_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TuneupManager.win7) return;
            try
            {
                ComboBoxItem item = (sender as ComboBox).SelectedItem as ComboBoxItem;
                // If the combo box has no selected item yet, item is null. The resulting exception
                // is caught below and logged as a warning.
                OperationTypes action = (OperationTypes)Enum.Parse(typeof(OperationTypes), item.Tag.ToString(), true);
                StartupPerfData data = (sender as FrameworkElement).DataContext as StartupPerfData;
                _pWorkingStartupPerfData = data;
                // in black list
                if (_pstartupPerfManager.InTheStartupApplicationBlackList(data.ProductName))
                {
                    ((ComboBox)sender).IsEnabled = false;
                    data.Warning = Visibility.Visible;
                    return;
                }
                SendGAManager.Instance.SendGA(Alririo.CareCenter.ACCUtilities.GADefine.ActionName.FeatureClick, Alririo.CareCenter.ACCUtilities.GADefine.ActionValue.STARTUPAppSelected, action.ToString() + "  == > " + data.ProductName);

                OperationTypes PreviousAction = data.Action;
                bool bSucceed = true;
                if (action == OperationTypes.Enable)
                {
                    Log.i(NAME + "[cb_Operation_SelectionChanged] user select enable: " + data.Aliasname);

                    bSucceed = _pstartupPerfManager.ClickEnable(data, ref m_pStartupAPPs);
                    // Moving an item back to Enable gives Optimize something to delay again, so
                    // the button is re-enabled, but only if the manager reported success.
                    if (PreviousAction != OperationTypes.Enable && bSucceed == true)
                    {
                        EnableOptimize();
                    }
                }
                else if (action == OperationTypes.Delay)
                {
                    Log.i(NAME + "[cb_Operation_SelectionChanged] user select delay: " + data.Aliasname);
                    bSucceed = _pstartupPerfManager.ClickDelay(data, ref m_pStartupAPPs);

                }
                else if (action == OperationTypes.Disable)
                {
                    Log.i(NAME + "[cb_Operation_SelectionChanged] user select disable: " + data.Aliasname);
                    bSucceed = _pstartupPerfManager.ClickDisable(data, ref m_pStartupAPPs);
                }
                else
                {
                    bSucceed = true;
                    _pWorkingStartupPerfData = null;
                }

                if (!bSucceed)
                {
                    data.Warning = Visibility.Visible;
                    data.ActionIndex = GetActionIndex(PreviousAction);
                }


                if (!m_threadPerfLock)
                {
                    // Only the current loading is recomputed here; the total loading depends on
                    // the list contents, not on the chosen actions, so it keeps its value.
                    m_StartupLoading.CurrentLoaing = _pstartupPerfManager.CalCurrentStartupLoading(m_pStartupAPPs);

                    if (_UpdateTile != null)
                        _UpdateTile(m_StartupLoading.StartupLoadingScore);
                    ShowSyatemLoadingStr();
                }


            }
            catch (Exception ee)
            {
                Log.w(NAME + "[cb_Operation_SelectionChanged] is not ready.", ee);
            }
        }
        private void cb_OperationWin7_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Windows 7 version of the selection handler for the two-entry combo box (Enable or
        /// Disable). It follows the same blacklist, warning and refresh rules as the later-Windows
        /// handler. On failure it also clears the working item and puts ActionIndexWin7 back to the
        /// previous entry.
        /// </summary>
        private void cb_OperationWin7_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!TuneupManager.win7) return;
            try
            {
                ComboBoxItem item = (sender as ComboBox).SelectedItem as ComboBoxItem;
                OperationTypes action = (OperationTypes)Enum.Parse(typeof(OperationTypes), item.Tag.ToString(), true);
                StartupPerfData data = (sender as FrameworkElement).DataContext as StartupPerfData;
                OperationTypes PreviousAction = data.Action;

                _pWorkingStartupPerfData = data;
                // in black list
                if (_pstartupPerfManager.InTheStartupApplicationBlackList(data.ProductName))
                {
                    ((ComboBox)sender).IsEnabled = false;
                    data.Warning = Visibility.Visible;
                    return;
                }
                SendGAManager.Instance.SendGA(Alririo.CareCenter.ACCUtilities.GADefine.ActionName.FeatureClick, Alririo.CareCenter.ACCUtilities.GADefine.ActionValue.STARTUPAppSelected, action.ToString() + "  == > " + data.ProductName);

                bool bSucceed = true;
                if (action == OperationTypes.Enable)
                {
                    Log.i(NAME + "[cb_Operation_SelectionChanged] user select enable: " + data.Aliasname);

                    bSucceed = _pstartupPerfManager.ClickEnable(data, ref m_pStartupAPPs);
                }
                else if (action == OperationTypes.Disable)
                {
                    Log.i(NAME + "[cb_Operation_SelectionChanged] user select disable: " + data.Aliasname);
                    bSucceed = _pstartupPerfManager.ClickDisable(data, ref m_pStartupAPPs);

                }
                else
                {
                    bSucceed = true;
                    _pWorkingStartupPerfData = null;
                }

                if (!bSucceed)
                {
                    _pWorkingStartupPerfData = null;
                    data.Warning = Visibility.Visible;
                    data.ActionIndexWin7 = GetActionIndexWin7(PreviousAction);
                }


                if (!m_threadPerfLock)
                {
                    m_StartupLoading.CurrentLoaing = _pstartupPerfManager.CalCurrentStartupLoading(m_pStartupAPPs);

                    if (_UpdateTile != null)
                        _UpdateTile(m_StartupLoading.StartupLoadingScore);
                    ShowSyatemLoadingStr();
                }


            }
            catch (Exception ee)
            {
                Log.w(NAME + "[cb_Operation_SelectionChanged] is not ready.", ee);
            }
        }
        /// <summary>
        /// Turns the score into a label on the UI thread: below -45 is Low, above 15 is High, and
        /// anything in between is Medium. For example, -45 and 15 both show Medium, -46 shows Low
        /// and 16 shows High. Invoke runs directly when the caller is already on the UI thread.
        /// </summary>
        private void ShowSyatemLoadingStr()
        {
            base.Dispatcher.Invoke(new Action(() =>
            {
                if (m_StartupLoading.StartupLoadingScore < -45)
                {
                    sysLoading.Text = (string)Application.Current.FindResource("MUI_Low");
                }
                else if (m_StartupLoading.StartupLoadingScore > 15)
                {
                    sysLoading.Text = (string)Application.Current.FindResource("MUI_High");
                }
                else
                {
                    sysLoading.Text = (string)Application.Current.FindResource("MUI_Medium");
                }
            }));
        }

        #endregion
        #region - OperationAll -

        /// <summary>
        /// Both buttons are disabled before the worker is queued, so a second click cannot start
        /// another batch. OptimizeAllSetting re-enables Option when it is done and leaves Optimize
        /// showing "Optimized".
        /// </summary>
        private void btn_Optimize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btn_Option.IsEnabled = false;
                btn_Optimize.IsEnabled = false;
                ThreadPool.QueueUserWorkItem(OptimizeAllSetting);
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[btn_Optimize_Click] Optimize failed. ", ex);
            }
        }

        /// <summary>
        /// Must run on the UI thread. The pool-thread callers reach it through the dispatcher.
        /// </summary>
        private void DisableOptimize()
        {
            btn_Optimize.Content = strOptimized;
            btn_Optimize.IsEnabled = false;
        }
        private void EnableOptimize()
        {
            btn_Optimize.Content = strOptimize;
            btn_Optimize.IsEnabled = true;
        }


        /// <summary>
        /// Decides the Optimize state: if at least one Enable item is not blacklisted, there is
        /// something to delay and the button is enabled; otherwise it shows "Optimized" and is
        /// disabled. The grid is disabled during the scan and re-enabled through BeginInvoke in
        /// every outcome. On an exception the button is enabled, so the user is not left without
        /// the action.
        /// </summary>
        private void CheckOptimizeStatus()
        {
            if (TuneupManager.win7) return;
            Log.i(NAME + "[CheckOptimizeStatus] Start Check Optimize Status all setting.");

            base.Dispatcher.Invoke(new Action(
                () =>
                {
                    lsv_Tuneup.IsHitTestVisible = false;
                    lsv_Tuneup.IsEnabled = false;

                }));
            bool CanOptimi = false;
            try
            {
                lock (m_pStartupAPPs)
                {
                    for (int i = 0; i < m_pStartupAPPs.Count(); i++)
                    {
                        if ((m_pStartupAPPs[i].Action == OperationTypes.Enable) &&
                                    !_pstartupPerfManager.InTheStartupApplicationBlackList(m_pStartupAPPs[i].ProductName))
                        {
                            CanOptimi = true;
                            break;
                        }
                    }

                    if (CanOptimi)
                    {
                        Log.i(NAME + "[CheckOptimizeStatus] Has app not in Black List is set as High. Enable Optimize Button");
                        base.Dispatcher.BeginInvoke(new Action
                        (() =>
                            {
                                EnableOptimize();
                                lsv_Tuneup.IsEnabled = true;
                                lsv_Tuneup.IsHitTestVisible = true;
                            }
                        ));
                    }
                    else
                    {
                        Log.i(NAME + "[CheckOptimizeStatus] No is set as High. Disable Optimize Button");
                        base.Dispatcher.BeginInvoke(new Action
                        (() =>
                            {
                                DisableOptimize();
                                lsv_Tuneup.IsEnabled = true;
                                lsv_Tuneup.IsHitTestVisible = true;
                            }
                        ));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[CheckOptimizeStatus] Cannot CheckOptimizeStatus. ", ex);
                base.Dispatcher.BeginInvoke(new Action
                        (() =>
                        {
                            EnableOptimize();
                            lsv_Tuneup.IsEnabled = true;
                            lsv_Tuneup.IsHitTestVisible = true;


                        }
                    ));

            }
        }


        /// <summary>
        /// Same batch as OptimizeAllSetting: each Enable item that is not blacklisted is switched
        /// to Delay under the lock. It ends without a dialog, with Optimize disabled and the grid
        /// re-enabled.
        /// </summary>
        private void OptimizeAllByStart()
        {
            if (TuneupManager.win7) return;
            Log.i(NAME + "[OptimizeAllSetting] Start optimize all setting.");

            base.Dispatcher.Invoke(new Action(
                () =>
                {
                    lsv_Tuneup.IsHitTestVisible = false;
                    lsv_Tuneup.IsEnabled = false;

                }));
            try
            {
                lock (m_pStartupAPPs)
                {
                    for (int i = 0; i < m_pStartupAPPs.Count(); i++)
                    {
                        if (m_pStartupAPPs[i].Action == OperationTypes.Enable)
                        {
                            Log.i(NAME + "[OptimizeAllSetting] Optimize enable to delay: " + m_pStartupAPPs[i].Aliasname);

                            if (!_pstartupPerfManager.InTheStartupApplicationBlackList(m_pStartupAPPs[i].ProductName))
                            {
                                _pWorkingStartupPerfData = m_pStartupAPPs[i];

                                if (!_pstartupPerfManager.ClickDelay(m_pStartupAPPs[i], ref m_pStartupAPPs))
                                {
                                    // Show Warning is failed.
                                    m_pStartupAPPs[i].Warning = Visibility.Visible;


                                }
                                else
                                {
                                    // Index 1 is the Delay entry of the three-entry combo box, so
                                    // the row shows the new state after a successful delay.
                                    m_pStartupAPPs[i].ActionIndex = 1;
                                }
                            }
                        }
                        else
                        {
                            Log.i(NAME + "[OptimizeAllSetting] " + m_pStartupAPPs[i].Aliasname + " priority not change " + m_pStartupAPPs[i].Action);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Log.e(NAME + "[OptimizeAllSetting] Cannot optimize all applications. ", ex);

            }


            base.Dispatcher.BeginInvoke(new Action
            (() =>
            {
                DisableOptimize();
                lsv_Tuneup.IsEnabled = true;
                lsv_Tuneup.IsHitTestVisible = true;


            }
        ));
        }

        /// <summary>
        /// Pool-thread worker behind the Optimize button. Under the collection lock, each Enable
        /// item that is not blacklisted becomes the working item and is switched to Delay. A
        /// failure shows that item's warning, and a success moves its combo box to Delay.
        /// Blacklisted and non-Enable items are only logged. An exception stops the loop and is
        /// logged, and the result dialog is still shown.
        /// </summary>
        private void OptimizeAllSetting(object state)
        {
            if (TuneupManager.win7) return;
            Log.i(NAME + "[OptimizeAllSetting] Start optimize all setting.");

            base.Dispatcher.Invoke(new Action(
                () =>
                {
                    lsv_Tuneup.IsHitTestVisible = false;
                    lsv_Tuneup.IsEnabled = false;
                }));
            try
            {
                lock (m_pStartupAPPs)
                {
                    for (int i = 0; i < m_pStartupAPPs.Count(); i++)
                    {
                        if (m_pStartupAPPs[i].Action == OperationTypes.Enable)
                        {
                            Log.i(NAME + "[OptimizeAllSetting] Optimize enable to delay: " + m_pStartupAPPs[i].Aliasname);

                            if (!_pstartupPerfManager.InTheStartupApplicationBlackList(m_pStartupAPPs[i].ProductName))
                            {
                                _pWorkingStartupPerfData = m_pStartupAPPs[i];

                                if (!_pstartupPerfManager.ClickDelay(m_pStartupAPPs[i], ref m_pStartupAPPs))
                                {
                                    // Show Warning is failed.
                                    m_pStartupAPPs[i].Warning = Visibility.Visible;


                                }
                                else
                                {
                                    m_pStartupAPPs[i].ActionIndex = 1;
                                }
                            }
                        }
                        else
                        {
                            Log.i(NAME + "[OptimizeAllSetting] " + m_pStartupAPPs[i].Aliasname + " priority not change " + m_pStartupAPPs[i].Action);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.e(NAME + "[OptimizeAllSetting] Cannot optimize all applications. ", ex);
            }


            // The dialog is modal and is shown through Invoke, so this pool thread waits until the
            // user closes it before the grid and buttons are restored. Optimize stays disabled
            // from the click and is only relabelled "Optimized".
            base.Dispatcher.Invoke(new Action(
                () =>
                {
                    // The placeholder token in the localized message is replaced with the brand
                    // name, spaces removed, plus a suffix chosen by model type.
                    string strT = (string)Application.Current.FindResource("MUI_Startup_Application_Optimized_Content");
                    if (CheckEnvironment.Instance.CheckModelType() == ModelType.ALRIRIO_CARECENTER)
                    {
                        strT = strT.Replace("%Alririo Care Center%", CheckEnvironment.Instance.Brand.Replace(" ", string.Empty) + " Care Center");
                    }
                    else
                    {
                        strT = strT.Replace("%Alririo Care Center%", CheckEnvironment.Instance.Brand.Replace(" ", string.Empty) + " ControlCenter");
                    }

                    Alririo.CareCenter.ACCUIElements.DialogType_B_oneBtn.arg arg = new Alririo.CareCenter.ACCUIElements.DialogType_B_oneBtn.arg(
                        (string)Application.Current.FindResource("MUI_Startup_Application_Optimized_Title"),
                        strT,
                        Alririo.CareCenter.ACCUIElements.DialogType_B.img.ok,
                        (string)Application.Current.FindResource("MUI_OK")
                    );
                    Alririo.CareCenter.ACCUIElements.Dialog.Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.B_oneBtn, arg);

                    lsv_Tuneup.IsHitTestVisible = true;
                    lsv_Tuneup.IsEnabled = true;

                    btn_Option.IsEnabled = true;
                    btn_Optimize.Content = strOptimized;

                }));



        }
        #endregion


    }
}
