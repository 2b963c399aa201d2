/*
 * Code-behind for a WPF page that lists the programs started from the Startup folders and Run
 * registry keys, shows their boot-time impact as a loading score and a speed pin, and lets the
 * user set each one to enable, delay or disable, or optimize and restore them all at once. The
 * constructor loads a DPI-specific style dictionary and queues a thread-pool job. That job fills
 * m_pStartupAPPs through StartupPerfManager on the UI thread, computes the current and total
 * loading, raises _UpdateTile and sets the Optimize button state. The same job starts
 * FileSystemWatchers on the common and per-user Startup folders and RegistryMonitors on the Run
 * keys, and their callbacks re-sync the list through dispatcher calls into the manager.
 * Worker-thread code locks m_pStartupAPPs while walking it, and _pWorkingStartupPerfData records
 * the item this control is changing so those callbacks can recognise it. Release stops the loader,
 * disposes the watchers, detaches the registry handlers and clears the list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml.XPath;
using static Alririo.CareCenter.Plugin.ACCPlugin;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;
using RegistryUtils;
using CB = Alririo.CareCenter.ACCUIElements.DialogType_B.arg;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public partial class StartupPerfControl : PageControl
    {
        /// <summary>
        /// Prefix put in front of every log message this class writes, so its entries can be picked
        /// out of a shared log.
        /// </summary>
        static string NAME = "[StartupPerfControl] ";
        /// <summary>
        /// The list bound to lsv_Tuneup, and also the object that worker-thread and watcher code
        /// locks on. Release sets it to null only when it holds items; after that, OnRegChanged and
        /// FSW_Renamed return at once.
        /// </summary>
        public ObservableCollection<StartupPerfData> m_pStartupAPPs;
        private StartupPerfManager _pstartupPerfManager;
        public StartupLoading m_StartupLoading;
        /// <summary>
        /// Receives the StartupLoadingScore each time the loading values are recomputed.
        /// </summary>
        public delegate void UpdateTileDelegate(double BootAngle);
        private TimeSpan MaxWorkerThreadTimeout = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// Holds the thread-pool thread while the initial load runs and is cleared when the load
        /// ends or fails, so Release only stops a load that is still in progress.
        /// </summary>
        private Thread m_threadPerf;
        /// <summary>
        /// True while ThreadStartupPerfInitial fills the list. The selection handlers skip their
        /// score update while it is set, because the loader computes the score itself once the list
        /// is complete.
        /// </summary>
        private bool m_threadPerfLock = false;
        public Thread m_thdStartupPerfInitial;
        public TuneupSpeedPinAnimationEventHandler m_pStartupPerfSpeedEvent;
        /// <summary>
        /// The row most recently changed by the user or by a bulk action. UpdateStartupFolder
        /// compares entries against it so the change this control made doesn't remove the row, and
        /// OnRegChanged passes it to UpdateRegistry.
        /// </summary>
        private StartupPerfData _pWorkingStartupPerfData;
        OSVersionEnum osv = OSVersionEnum.Win7;
        /// <summary>
        /// Raised from whichever thread recomputed the score: a thread-pool thread after the
        /// initial load, a watcher thread after folder changes, or the UI thread after a selection.
        /// Subscribers that touch UI must marshal the call themselves.
        /// </summary>
        public event UpdateTileDelegate _UpdateTile;
        WaitingAnimation WA = null;

        private static string _strAssemblyName = "ACCTuneUpPlg";

        bool _bHaveShown = false;

        /// <summary>
        /// Together with _lastHeaderClicked, remembers the last sort so that a second click on the
        /// same header flips the direction.
        /// </summary>
        ListSortDirection _lastDirection = ListSortDirection.Descending;
        DataGridColumnHeader _lastHeaderClicked = null;

        private bool _bIsShowHowItWorkRemind_W7Later = true;
        private bool _bIsShowHowItWorkRemind_W7 = true;

        /// <summary>
        /// Win32 function that writes a key and value into a section of an INI-style file.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Builds the UI and empty collections synchronously, then defers the slow scan to the
        /// thread pool so the page can appear before the list is filled. LoadResource runs right
        /// after InitializeComponent, so its dictionary replaces whatever merged dictionaries the
        /// XAML declared.
        /// </summary>
        public StartupPerfControl()
        {
            InitializeComponent();
            LoadResource();

            _pstartupPerfManager = new StartupPerfManager();
            m_pStartupAPPs = new ObservableCollection<StartupPerfData>();
            m_StartupLoading = new StartupLoading();
            sysLoadingStr.Text = (String)Application.Current.FindResource("BootTimeImpact");

            // On Windows 7 the speed gauge and the Optimize button are hidden. The Windows 7
            // combobox handler offers only enable and disable, and the optimize methods return
            // early under this flag.
            if (TuneupManager.win7)
            {
                this.SpeedUI.Visibility = Visibility.Collapsed;
                btn_Optimize.Visibility = Visibility.Hidden;
            }

            // Queued only after the manager, collection and loading object exist, because the
            // thread uses all three as soon as it starts.
            ThreadPool.QueueUserWorkItem(this.ThreadStartupPerfInitial);
        }

        /// <summary>
        /// Picks the style dictionary by model type and DPI. For example, 144 DPI loads
        /// AlririoStyle_144.xaml. Setting Source loads the file at once, so a missing file throws
        /// and the 96 DPI file is used instead.
        /// </summary>
        private void LoadResource()
        {
            string strThemes = string.Empty;
            int i_dpi = 96;
            ResourceDictionary themeDictionary = new ResourceDictionary();
            // The 96 assigned above is only a starting value and is always overwritten by the
            // environment's DPI.
            i_dpi = CheckEnvironment.Instance.DPI;
            string strModel = CheckEnvironment.Instance.Brand.Replace(" ", string.Empty);
            // strOptimize and strOptimized are static, so every instance shares them. If a
            // resource key is missing, FindResource throws, and the English literals in the catch
            // are used instead.
            try
            {
                strOptimize = (string)Application.Current.FindResource("MUI_Optimize");
                strOptimized = (string)Application.Current.FindResource("MUI_Optimized");
            }
            catch (Exception e)
            {
                strOptimize = "Optimize";
                strOptimized = "Optimized";
            }

            // Consumer models take their styles from the CareCenter folder and all other models
            // from the QuateLin folder. For example, a consumer model at 120 DPI asks for
            // Resource/Style/CareCenter/AlririoStyle_120.xaml inside this assembly.
            if (CheckEnvironment.Instance.CheckModelType() == ModelType.Consumer)
            {

                try
                {
                    themeDictionary.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_" + i_dpi.ToString() + ".xaml");
                }
                catch (Exception)
                {
                    themeDictionary.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_96.xaml");
                }

            }
            else
            {

                try
                {
                    themeDictionary.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_" + i_dpi.ToString() + ".xaml");
                }
                catch (Exception)
                {
                    themeDictionary.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_96.xaml");
                }
            }

            // Clearing before adding keeps exactly one theme dictionary merged, even if this runs
            // again on the same control.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            if (themeDictionary != null)
            {
                this.Resources.MergedDictionaries.Add(themeDictionary);
            }
        }

        /// <summary>
        /// Tears down in this order: the loading thread if still alive, both folder watchers, the
        /// three registry handlers, then the list. The RegistryMonitor fields are static and are
        /// only unsubscribed here, not stopped, so the next instance's AddRegMonitorEvent reuses
        /// them. Any exception is logged rather than rethrown, which skips the steps after the
        /// failing one.
        /// </summary>
        public void Release()
        {
            try
            {
                if (m_threadPerf != null && m_threadPerf.IsAlive)
                {
                    TuneupUtility.Instance.StopThread(m_threadPerf, NAME, 1000);
                    m_threadPerf = null;
                }
                if (_watcherCommon != null) { _watcherCommon.Dispose(); _watcherCommon = null; }
                if (_watcherUser != null) { _watcherUser.Dispose(); _watcherUser = null; }
                if (reg_MonitorHKCURun != null) reg_MonitorHKCURun.RegChanged -= _hHKCURun;
                if (reg_MonitorHKLMRun != null) reg_MonitorHKLMRun.RegChanged -= _hHKLMRun;
                if (reg_MonitorHKLMWow6432Run != null) reg_MonitorHKLMWow6432Run.RegChanged -= _hHKLMWow6432Run;
                // An empty list is left in place, not nulled. Once the list is nulled, the
                // registry and rename callbacks see null and drop their events.
                if (m_pStartupAPPs != null && m_pStartupAPPs.Count() > 0)
                {
                    m_pStartupAPPs.Clear();
                    m_pStartupAPPs = null;
                }
            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "Exception on Release.", e);
            }
        }

        /// <summary>
        /// Thread-pool entry point for the first load. It starts the watchers, then fills the list
        /// inside Dispatcher.Invoke, because the collection is bound to lsv_Tuneup and WPF rejects
        /// changes to a bound collection made from another thread. After that it computes the
        /// loading values, updates the tile and text, and finally sets the Optimize state.
        /// </summary>
        private void ThreadStartupPerfInitial(object state)
        {
            try
            {
                m_threadPerf = Thread.CurrentThread;
                // Watchers and registry monitors start before the list is filled, so changes made
                // during the scan also reach their callbacks.
                AddEvent();

                // Set before the fill, so selection events raised while rows are bound don't
                // recompute a score from a half-filled list.
                m_threadPerfLock = true;
                Dispatcher.Invoke(() =>
                {
                    // ItemsSource and the pin's DataContext are set before ShowStartupAppData
                    // runs, so rows appear as they are added.
                    lsv_Tuneup.ItemsSource = m_pStartupAPPs;
                    img_SpeedPin.DataContext = m_StartupLoading;
                    _pstartupPerfManager.ShowStartupAppData(ref m_pStartupAPPs);
                }
                    );

                // Both values are computed on this worker thread from the finished list. The score
                // read for _UpdateTile comes from m_StartupLoading after both are set.
                m_StartupLoading.CurrentLoaing = _pstartupPerfManager.CalCurrentStartupLoading(m_pStartupAPPs);
                m_StartupLoading.TotalLoading = _pstartupPerfManager.CalTotalStartupLoading(m_pStartupAPPs);
                if (_UpdateTile != null)
                {
                    _UpdateTile(m_StartupLoading.StartupLoadingScore);
                }
                ShowSyatemLoadingStr();
                // Cleared before CheckOptimizeStatus. That method disables the list while it scans
                // and re-enables it afterwards.
                m_threadPerfLock = false;
                m_threadPerf = null;
                CheckOptimizeStatus();
            }
            catch (Exception e)
            {
                // On failure the flag and thread field are still cleared so later selections
                // update the score. CheckOptimizeStatus is skipped, so the Optimize button keeps
                // whatever state it already had.
                LogDebug.Log.e(NAME + "[m_thdStartupPerfInitial] fail.", e);
                m_threadPerfLock = false;
                m_threadPerf = null;
            }
        }

        public override object GetUIComponent()
        {
            // The host places the control itself as the page content.
            return this;
        }

        /// <summary>
        /// Creates one FileSystemWatcher for each Startup folder, the machine-wide one under
        /// CommonApplicationData and the per-user one under roaming ApplicationData. Changed,
        /// Created and Deleted go to FSW_Changed and Renamed goes to FSW_Renamed, and then the
        /// registry monitors start. The watchers are kept in fields so Release can dispose them.
        /// The method always returns false.
        /// </summary>
        public bool AddEvent()
        {
            // Common Startup Folder

            string startupFolder_common = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\Start Menu\Programs\Startup");
            var watcher_common = _watcherCommon = new FileSystemWatcher();
            // Assigning a Path that doesn't exist throws. That ends ThreadStartupPerfInitial in
            // its catch before the list is filled.
            watcher_common.Path = startupFolder_common;
            watcher_common.EnableRaisingEvents = true;
            // The handlers are lambdas and are never detached, so disposing the watcher in Release
            // is what stops them. Each lambda passes the field by ref and so reads its current
            // value when the event fires.
            watcher_common.Changed += (s, file_Event) => { FSW_Changed(s, file_Event, ref m_pStartupAPPs); };
            watcher_common.Created += (s, file_Event) => { FSW_Changed(s, file_Event, ref m_pStartupAPPs); };
            watcher_common.Deleted += (s, file_Event) => { FSW_Changed(s, file_Event, ref m_pStartupAPPs); };
            watcher_common.Renamed += (s, file_Event) => { FSW_Renamed(s, file_Event, ref m_pStartupAPPs); };

            // current user startup folder

            string startupFolder_user = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Windows\Start Menu\Programs\Startup");
            var watcher_user = _watcherUser = new FileSystemWatcher();
            watcher_user.Path = startupFolder_user;
            watcher_user.EnableRaisingEvents = true;
            watcher_user.Changed += (s, file_Event) => { FSW_Changed(s, file_Event, ref m_pStartupAPPs); };
            watcher_user.Created += (s, file_Event) => { FSW_Changed(s, file_Event, ref m_pStartupAPPs); };
            watcher_user.Deleted += (s, file_Event) => { FSW_Changed(s, file_Event, ref m_pStartupAPPs); };
            watcher_user.Renamed += (s, file_Event) => { FSW_Renamed(s, file_Event, ref m_pStartupAPPs); };

            // registry monitor
            AddRegMonitorEvent();

            return false;
        }

        /// <summary>
        /// Static, so a single monitor per Run key serves every instance of this control. Each
        /// monitor is created on the first AddRegMonitorEvent and kept afterwards.
        /// </summary>
        private static RegistryMonitor reg_MonitorHKCURun = null;
        private static RegistryMonitor reg_MonitorHKLMRun = null;
        private static RegistryMonitor reg_MonitorHKLMWow6432Run = null;
        /// <summary>
        /// Each instance keeps its own handler delegates so the exact same instance can be removed
        /// again in Release and before re-adding.
        /// </summary>
        private EventHandler _hHKCURun, _hHKLMRun, _hHKLMWow6432Run;
        private FileSystemWatcher _watcherCommon, _watcherUser;

        /// <summary>
        /// For each Run key, creates the shared monitor if it is missing, creates this instance's
        /// handler once, removes and then adds it, and calls Start. The remove-then-add pair leaves
        /// exactly one subscription from this instance even when the method runs twice. The
        /// Wow6432Node key, where 32-bit programs' machine-wide Run entries live, is watched only
        /// on a 64-bit OS.
        /// </summary>
        public void AddRegMonitorEvent()
        {
            if (reg_MonitorHKCURun == null)
            {
                reg_MonitorHKCURun = new RegistryMonitor(Microsoft.Win32.RegistryHive.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Run");
            }
            // The ?? reuses an existing delegate, which the -= on the next line needs in order to
            // match and remove the earlier subscription.
            _hHKCURun = _hHKCURun ?? new EventHandler((s, event_e) => { OnRegChanged(s, event_e, ref m_pStartupAPPs, StartupType.Reg_HKCURun); });
            reg_MonitorHKCURun.RegChanged -= _hHKCURun;
            reg_MonitorHKCURun.RegChanged += _hHKCURun;
            reg_MonitorHKCURun.Start();

            if (reg_MonitorHKLMRun == null)
            {
                reg_MonitorHKLMRun = new RegistryMonitor(Microsoft.Win32.RegistryHive.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Run");
            }
            _hHKLMRun = _hHKLMRun ?? new EventHandler((s, event_e) => { OnRegChanged(s, event_e, ref m_pStartupAPPs, StartupType.Reg_HKLMRun); });
            reg_MonitorHKLMRun.RegChanged -= _hHKLMRun;
            reg_MonitorHKLMRun.RegChanged += _hHKLMRun;
            reg_MonitorHKLMRun.Start();

            if (System.Environment.Is64BitOperatingSystem)
            {
                if (reg_MonitorHKLMWow6432Run == null)
                {
                    reg_MonitorHKLMWow6432Run = new RegistryMonitor(Microsoft.Win32.RegistryHive.LocalMachine, @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run");
                }
                _hHKLMWow6432Run = _hHKLMWow6432Run ?? new EventHandler((s, event_e) => { OnRegChanged(s, event_e, ref m_pStartupAPPs, StartupType.Reg_HKLMWow6432Run); });
                reg_MonitorHKLMWow6432Run.RegChanged -= _hHKLMWow6432Run;
                reg_MonitorHKLMWow6432Run.RegChanged += _hHKLMWow6432Run;
                reg_MonitorHKLMWow6432Run.Start();
            }
        }

        /// <summary>
        /// Thread-pool job behind the restore dialog. It sets every Delay or Disable row back to
        /// Enable through ClickEnable and leaves Enable rows and any other action as they are. The
        /// list is disabled on the UI thread first, and afterwards it is refreshed, re-enabled and
        /// the buttons restored, even if the loop throws, because the catch only logs.
        /// </summary>
        public void RestoreAllSetting(object state)
        {
            LogDebug.Log.i(NAME + "[RestoreAllSetting] start restore all setting.");
            Dispatcher.Invoke(() => { lsv_Tuneup.IsHitTestVisible = false; lsv_Tuneup.IsEnabled = false; });
            int i;
            try
            {
                // Folder and registry callbacks set off by these changes take the same lock, so
                // they wait until every row is restored. The count is read again on each pass.
                lock (m_pStartupAPPs)
                {
                    for (i = 0; i < m_pStartupAPPs.Count(); i++)
                    {
                        if (m_pStartupAPPs[i].Action == OperationTypes.Delay)
                        {
                            LogDebug.Log.i(NAME + "[RestoreAllSetting] restore delay to enable: " + m_pStartupAPPs[i].Aliasname);
                            // Marked as the working item before its change, so the folder callback
                            // that follows keeps this row instead of removing it.
                            _pWorkingStartupPerfData = m_pStartupAPPs[i];
                            _pstartupPerfManager.ClickEnable(m_pStartupAPPs[i], ref m_pStartupAPPs);
                        }
                        else if (m_pStartupAPPs[i].Action == OperationTypes.Disable)
                        {
                            LogDebug.Log.i(NAME + "[RestoreAllSetting] restore disable to enable: " + m_pStartupAPPs[i].Aliasname);
                            _pWorkingStartupPerfData = m_pStartupAPPs[i];
                            _pstartupPerfManager.ClickEnable(m_pStartupAPPs[i], ref m_pStartupAPPs);
                        }
                        else
                        {
                            LogDebug.Log.i(NAME + "[RestoreAllSetting] not change: " + m_pStartupAPPs[i].Aliasname + " " + m_pStartupAPPs[i].Action);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[RestoreAllSetting] can't reset all the applications.", e);
            }
            Dispatcher.Invoke(() =>
            {
                lsv_Tuneup.Items.Refresh();
                lsv_Tuneup.IsHitTestVisible = true;
                lsv_Tuneup.IsEnabled = true;
                btn_Option.IsEnabled = true;
                btn_Optimize.IsEnabled = true;
                // Every changed row is now Enable, so the button goes back to its Optimize label
                // and becomes clickable.
                btn_Optimize.Content = strOptimize;
            });
        }

        /// <summary>
        /// Maps an action to its combobox position: Enable 0, Delay 1, Disable 2. Any other value
        /// maps to 0, the same as Enable.
        /// </summary>
        public int GetIndexOfOperation(OperationTypes enAction)
        {
            int i = 0;
            switch (enAction)
            {
                case OperationTypes.Enable:
                    {
                        i = 0;
                        break;
                    }
                case OperationTypes.Delay:
                    {
                        i = 1;
                        break;
                    }
                case OperationTypes.Disable:
                    {
                        i = 2;
                        break;
                    }
                default:
                    {
                        i = 0;
                        break;
                    }
            }
            return i;
        }

        /// <summary>
        /// Runs on a RegistryMonitor thread. Under the collection lock it opens the Run key for
        /// startupType and passes the list, the working item, the type, the open key and a label to
        /// UpdateRegistry on the UI thread. It then has UpdateXMLInfo run on the UI thread. Each
        /// step has its own catch, so a failed registry update still lets the XML refresh run. The
        /// loading values are recomputed after the lock is released.
        /// </summary>
        public void OnRegChanged(object sender, EventArgs e, ref ObservableCollection<StartupPerfData> startupAPPs, StartupType startupType)
        {
            // we need sync then monitor update didn't trigger too
            object sync = m_pStartupAPPs;
            // The field is read once into sync so the null check and the lock use the same object.
            // After Release it is null and the event is dropped.
            if (sync == null) return;
            lock (sync)
            {
                try
                {
                    if (startupType == StartupType.Reg_HKCURun)
                    {
                        // Dispatcher.Invoke is synchronous, so the key opened by this using is
                        // still open while UpdateRegistry reads it. If the key doesn't exist,
                        // OpenSubKey returns null and UpdateRegistry receives that null.
                        using (Microsoft.Win32.RegistryKey startKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                        {
                            object[] arg_list = { startupAPPs, _pWorkingStartupPerfData, startupType, startKey, "HKCU_RegRun" };
                            StartupPerfManager.UpdateRegistryDelegate myDelegate = new StartupPerfManager.UpdateRegistryDelegate(_pstartupPerfManager.UpdateRegistry);
                            base.Dispatcher.Invoke(myDelegate, arg_list);
                        }
                    }
                    else if (startupType == StartupType.Reg_HKLMRun)
                    {
                        // Opening HKLM with the 64-bit view means a 32-bit process reads the
                        // native Run key instead of being redirected to Wow6432Node.
                        using (Microsoft.Win32.RegistryKey startKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                        {
                            object[] arg_list = { startupAPPs, _pWorkingStartupPerfData, startupType, startKey, "HKLM_RegRun" };
                            StartupPerfManager.UpdateRegistryDelegate myDelegate = new StartupPerfManager.UpdateRegistryDelegate(_pstartupPerfManager.UpdateRegistry);
                            base.Dispatcher.Invoke(myDelegate, arg_list);
                        }
                    }
                    else // HKLMWow6432Run
                    {
                        // This branch covers Reg_HKLMWow6432Run and any other StartupType value.
                        // It opens the Wow6432Node path directly.
                        using (Microsoft.Win32.RegistryKey startKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run"))
                        {
                            object[] arg_list = { startupAPPs, _pWorkingStartupPerfData, startupType, startKey, "HKLM_RegWow6432Run" };
                            StartupPerfManager.UpdateRegistryDelegate myDelegate = new StartupPerfManager.UpdateRegistryDelegate(_pstartupPerfManager.UpdateRegistry);
                            base.Dispatcher.Invoke(myDelegate, arg_list);
                        }
                    }
                }
                catch
                {
                    LogDebug.Log.e(NAME + "[OnRegChanged] can't remove registry.");
                }

                try
                {
                    object[] arg_list = { startupAPPs };
                    StartupPerfManager.UpdateXMLInfoDelegate myDelegate = new StartupPerfManager.UpdateXMLInfoDelegate(_pstartupPerfManager.UpdateXMLInfo);
                    base.Dispatcher.Invoke(myDelegate, arg_list);
                }
                catch
                {
                    LogDebug.Log.e(NAME + "[OnRegChanged] can't update XML startup info.");
                }
            }

            m_StartupLoading.CurrentLoaing = _pstartupPerfManager.CalCurrentStartupLoading(m_pStartupAPPs);
            m_StartupLoading.TotalLoading = _pstartupPerfManager.CalTotalStartupLoading(m_pStartupAPPs);
        }

        /// <summary>
        /// Runs on a watcher thread when a file in either Startup folder is renamed. For every
        /// index in the list it calls RenameItem on the UI thread with the list, that index and the
        /// old file name, and RenameItem does the matching. The new name isn't passed, and the
        /// loading values and tile aren't recomputed here.
        /// </summary>
        public void FSW_Renamed(object sender, RenamedEventArgs e, ref ObservableCollection<StartupPerfData> startupAPPs)
        {
            // A rename after Release finds the collection gone and is ignored.
            object sync = m_pStartupAPPs;
            if (sync == null) return;
            lock (sync)
            {
                for (int i = 0; i < startupAPPs.Count; i++)
                {
                    object[] arg_list = { startupAPPs, i, e.OldName };
                    StartupPerfManager.RenameItemDelegate myDelegate = new StartupPerfManager.RenameItemDelegate(_pstartupPerfManager.RenameItem);
                    base.Dispatcher.Invoke(myDelegate, arg_list);
                }
            }
        }

        /// <summary>
        /// Runs on a watcher thread for a change, creation or deletion in a Startup folder. The
        /// event's parent folder is compared with the common Startup path ignoring case. For
        /// example, ProgramData\Microsoft\Windows\Start Menu\Programs\Startup\a.lnk selects
        /// FolderCommonAppdata, and every other path is treated as the per-user folder. After the
        /// sync, both loading values are recomputed and the score goes to _UpdateTile.
        /// </summary>
        public void FSW_Changed(object sender, FileSystemEventArgs e, ref ObservableCollection<StartupPerfData> startupAPPs)
        {
            string strPath = Path.GetDirectoryName(e.FullPath);
            string strDirPath_CommonStartup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\Start Menu\Programs\Startup");
            string strDirPath_UserStartup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Windows\Start Menu\Programs\Startup");

            if (strPath.Equals(strDirPath_CommonStartup, StringComparison.CurrentCultureIgnoreCase))
            {
                UpdateStartupFolder(ref startupAPPs, strDirPath_CommonStartup, e.FullPath, e.Name, StartupType.FolderCommonAppdata, "FolderCommonAppData");
            }
            else
            {
                UpdateStartupFolder(ref startupAPPs, strDirPath_UserStartup, e.FullPath, e.Name, StartupType.FolderAppdata, "FolderAppData");
            }

            // Pin & loading value update
            m_StartupLoading.CurrentLoaing = _pstartupPerfManager.CalCurrentStartupLoading(m_pStartupAPPs);
            m_StartupLoading.TotalLoading = _pstartupPerfManager.CalTotalStartupLoading(m_pStartupAPPs);
            if (_UpdateTile != null)
            {
                _UpdateTile(m_StartupLoading.StartupLoadingScore);
            }
        }

        /// <summary>
        /// Under the collection lock, finds the first row whose Aliasname equals the event's file
        /// name, case-sensitively. If that row is the working item (same alias ignoring case and
        /// same Boottype), it is kept. Otherwise RemoveItem removes it on the UI thread. In both
        /// cases UpdateItems then runs on the UI thread with the folder, type and label. For
        /// example, deleting a.lnk while another row is being changed removes the a.lnk row. Once
        /// Release has nulled the list, lock throws and the catch logs it.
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
                            {
                                break;
                            }
                            else
                            {
                                object[] arg_list = { startupAPPs, i };
                                StartupPerfManager.RemoveItemDelegate myDelegate = new StartupPerfManager.RemoveItemDelegate(_pstartupPerfManager.RemoveItem);
                                base.Dispatcher.Invoke(myDelegate, arg_list);
                                break;
                            }
                        }
                    }

                    object[] arg_list2 = { startupAPPs, str_startupFolder, enum_StartType, str_startType };
                    StartupPerfManager.UpdateItemDelegate myDelegate2 = new StartupPerfManager.UpdateItemDelegate(_pstartupPerfManager.UpdateItems);
                    base.Dispatcher.Invoke(myDelegate2, arg_list2);
                }
            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[UpdateStartupFolder] Update startup folder fail.", e);
            }
        }

        private void btn_HowItWork_Click(object sender, RoutedEventArgs e)
        {
            // Reports action TuneUp_039 through SendGAManager before opening the explanation.
            SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_039, null);
            showHowItWork();
        }

        /// <summary>
        /// Builds one TextBlock in this order: outline 1, the reminder, outline 2, then three pairs
        /// of a bold title and its text for high priority, low priority and disabled. Every plain
        /// segment ends with a blank line. The block is shown in a type E dialog with a single OK
        /// label.
        /// </summary>
        private void showHowItWork()
        {
            string strTemp = MUIStringStartupPerfData.Instance.HowItWorkOutline1 + "\n\n";
            string strHowItWorkContent = MUIStringStartupPerfData.Instance.HowItWorkOutline2 + "\n\n";

            string strLine1 = MUIStringStartupPerfData.Instance.HowItWorkContentHighPriority + "\n\n";
            string strLine2 = MUIStringStartupPerfData.Instance.HowItWorkContentLowPriority + "\n\n";
            string strLine3 = MUIStringStartupPerfData.Instance.HowItWorkContentDisabled + "\n\n";

            string strFootnote = MUIStringStartupPerfData.Instance.HowItWorkRemind + "\n\n";

            TextBlock text2 = new TextBlock();
            text2.Inlines.Add(strTemp);
            text2.Inlines.Add(strFootnote);
            text2.Inlines.Add(strHowItWorkContent);
            text2.Inlines.Add(new Run(MUIStringStartupPerfData.Instance.HowItWorkTitleHighPriority) { FontWeight = FontWeights.Bold });
            text2.Inlines.Add(strLine1);
            text2.Inlines.Add(new Run(MUIStringStartupPerfData.Instance.HowItWorkTitleLowPriority) { FontWeight = FontWeights.Bold });
            text2.Inlines.Add(strLine2);
            text2.Inlines.Add(new Run(MUIStringStartupPerfData.Instance.HowItWorkTitleDisabled) { FontWeight = FontWeights.Bold });
            text2.Inlines.Add(strLine3);

            HowItWorkWindowUserControl howItWorkControl = new HowItWorkWindowUserControl(text2, string.Empty);

            DialogType_E.arg a = new DialogType_E.arg((String)Application.Current.FindResource("MUI_StartupAplications"), howItWorkControl, "", (String)Application.Current.FindResource("MUI_OK"));
            Dialog.Box._Show(ACCUIElements.Dialog.Type.E, a);
        }

        /// <summary>
        /// Asks for confirmation in a two-button warning dialog. Only a return value of 1 starts
        /// the restore; it disables Option and Optimize, which RestoreAllSetting re-enables when it
        /// finishes, and reports TuneUp_024.
        /// </summary>
        private void btn_testRestore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string title = (String)Application.Current.FindResource("MUI_RestoreDefaultApp");
                string content = (String)Application.Current.FindResource("MUI_RestoreDefaultDescription");
                CB a = new CB(title, content, DialogType_B.img.warning, (string)Application.Current.FindResource("MUI_OK"), (string)Application.Current.FindResource("MUI_Cancel"));
                int userBtn = Dialog.Box._Show(ACCUIElements.Dialog.Type.B, a);
                if (userBtn == 1)
                {
                    btn_Option.IsEnabled = false;
                    btn_Optimize.IsEnabled = false;
                    ThreadPool.QueueUserWorkItem(this.RestoreAllSetting);
                    SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_024, null);
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[btn_testRestore_Click] Restore fail.", ex);
            }
        }

        /// <summary>
        /// Opens the button's own ContextMenu directly below it. If the sender isn't a Button or
        /// has no ContextMenu, the null access is caught and logged.
        /// </summary>
        private void btn_Option_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                button.ContextMenu.IsEnabled = true;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                button.ContextMenu.IsOpen = true;
                button.ContextMenu.StaysOpen = false;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[btn_filter_Click] can't show the filter size list.", ex);
            }
        }

        /// <summary>
        /// Header-click handler that sorts the grid. A header clicked for the first time sorts
        /// Descending, and a repeat click flips the direction. For example, Impact once gives
        /// AppImpactNumber descending with a down arrow, and Impact again gives ascending with an
        /// up arrow. The previously clicked header is set to the half-opacity down arrow.
        /// </summary>
        private void lsv_Clean_Click(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader header = e.OriginalSource as DataGridColumnHeader;
            // Marked handled before anything else, so handlers further along the route don't also
            // process this click, even when sorting fails.
            e.Handled = true;
            try
            {
                if (header != null)
                {
                    ListSortDirection direction;
                    // DisplayIndex gives the column's current on-screen position, parsed as 0
                    // Name, 1 Impact, 2 SetPrio. Enum.Parse accepts a numeric string, so position
                    // 3 or higher becomes an undefined StartupEM value, which maps to an empty
                    // name below.
                    StartupEM StartupType = (StartupEM)Enum.Parse(typeof(StartupEM), header.Column.DisplayIndex.ToString());
                    if (header != _lastHeaderClicked)
                        direction = ListSortDirection.Descending;
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                            direction = ListSortDirection.Descending;
                        else
                            direction = ListSortDirection.Ascending;
                    }

                    string sortBy = ConvtPropertyName(StartupType);
                    // SetPrio and undefined values give an empty name. This returns before
                    // sorting, before any arrow changes and before the last header is recorded.
                    if (sortBy == string.Empty)
                        return;

                    DataSort(sortBy, direction);

                    if (direction == ListSortDirection.Ascending)
                    {
                        header.Column.HeaderTemplate = FindResource("HeaderTemplateArrowUp") as DataTemplate;
                    }
                    else
                    {
                        header.Column.HeaderTemplate = FindResource("HeaderTemplateArrowDown") as DataTemplate;
                    }

                    if (_lastHeaderClicked != null && header != _lastHeaderClicked)
                    {
                        StartupEM _StartupType = (StartupEM)Enum.Parse(typeof(StartupEM), header.Column.DisplayIndex.ToString());
                        _lastHeaderClicked.Column.HeaderTemplate = FindResource("HeaderTemplateArrowDownhalfOpacity") as DataTemplate;
                    }

                    // Recorded only after a sort is applied, so a later click compares against the
                    // last header that actually sorted.
                    _lastHeaderClicked = header;
                    _lastDirection = direction;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[lsv_Clean_Click] can't sort the data.", ex);
            }
        }

        /// <summary>
        /// Replaces any sort on the default view of lsv_Tuneup's ItemsSource with one
        /// SortDescription and refreshes it. sortBy must name a StartupPerfData property such as
        /// ProductName or AppImpactNumber. The default view is shared by everything bound to the
        /// same collection, so the sort applies there too.
        /// </summary>
        private void DataSort(string sortBy, ListSortDirection direction)
        {
            if (sortBy == string.Empty)
                return;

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
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[DataSort] Can't sort data.", e);
            }
        }

        /// <summary>
        /// Values are declared in the grid's column order so that a header's DisplayIndex converts
        /// straight into them.
        /// </summary>
        public enum StartupEM
        {
            Name,
            Impact,
            SetPrio
        }

        /// <summary>
        /// Maps a column to the property used for sorting. SetPrio and any value outside the enum
        /// return an empty string, which both callers treat as do not sort.
        /// </summary>
        public static string ConvtPropertyName(StartupEM index)
        {
            string strSortByProperty = string.Empty;/*the name must as same as the DataIndex of each column*/
            switch (index)
            {
                case StartupEM.Name:
                    strSortByProperty = "ProductName";
                    break;
                case StartupEM.Impact:
                    strSortByProperty = "AppImpactNumber";
                    break;
                case StartupEM.SetPrio:
                    break;

            }
            return strSortByProperty;
        }

        /// <summary>
        /// Static button labels filled by LoadResource each time an instance is built, with English
        /// fallbacks if the resources are missing.
        /// </summary>
        public static string strOptimize = "";
        public static string strOptimized = "";

        private void cb_OperationWin7Later_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Gives the combobox position of an action (Enable 0, Delay 1, Disable 2, anything else
        /// 0). It is used to put a row back on its previous choice after a failed change.
        /// </summary>
        private int GetActionIndex(OperationTypes PreviousAction)
        {
            int ActionIndex = 0;
            switch (PreviousAction)
            {
                case OperationTypes.Enable:
                    ActionIndex = 0;
                    break;
                case OperationTypes.Delay:
                    ActionIndex = 1;
                    break;
                case OperationTypes.Disable:
                    ActionIndex = 2;
                    break;
                default:
                    ActionIndex = 0;
                    break;
            }

            return ActionIndex;
        }

        /// <summary>
        /// The Windows 7 combobox has two entries, so Enable maps to 0 and Disable to 1. Delay and
        /// any other value fall back to 0, the Enable entry.
        /// </summary>
        private int GetActionIndexWin7(OperationTypes PreviousAction)
        {
            int ActionIndex = 0;
            switch (PreviousAction)
            {
                case OperationTypes.Enable:
                    ActionIndex = 0;
                    break;
                case OperationTypes.Disable:
                    ActionIndex = 1;
                    break;
                case OperationTypes.Delay:
                default:
                    ActionIndex = 0;
                    break;
            }

            return ActionIndex;
        }

        /// <summary>
        /// Handles a priority change from a row's combobox on systems other than Windows 7. The
        /// chosen action comes from the selected item's Tag, parsed ignoring case, and the row
        /// comes from the combobox's DataContext. The row is then marked as the working item.
        /// Blacklisted products get their combobox disabled and a warning, and nothing changes.
        /// Otherwise the matching Click call runs. On failure the row shows a warning and
        /// ActionIndex is set back to the index of the previous action.
        /// </summary>
        private void cb_OperationWin7Later_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TuneupManager.win7)
                return;

            try
            {
                var selectedItem = (sender as ComboBox).SelectedItem as ComboBoxItem;
                var Action = (OperationTypes)Enum.Parse(typeof(OperationTypes), selectedItem.Tag.ToString(), true);
                var obj = (sender as FrameworkElement).DataContext;
                var item = obj as StartupPerfData;
                _pWorkingStartupPerfData = item;

                if (_pstartupPerfManager.InTheStartupApplicationBlackList(item.ProductName))
                {
                    var x = (ComboBox)sender;
                    x.IsEnabled = false;
                    item.Warning = Visibility.Visible;
                    return;
                }
                else
                {
                    SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_048, Action.ToString() + "  == > " + item.ProductName);
                }

                OperationTypes PreviousAction = item.Action;
                bool isChangeSuccess = true;

                if (Action == OperationTypes.Enable)
                {
                    LogDebug.Log.i(NAME + "[cb_Operation_SelectionChanged] user select enable: " + item.Aliasname);
                    isChangeSuccess = _pstartupPerfManager.ClickEnable(item, ref m_pStartupAPPs);
                    // Only a switch to Enable from another state turns Optimize back on, because
                    // Enable rows are what Optimize acts on. Switching to Delay or Disable never
                    // turns the button off here.
                    if (PreviousAction != OperationTypes.Enable)
                    {
                        if (isChangeSuccess)
                        {
                            EnableOptimize();
                        }
                    }
                }
                else if (Action == OperationTypes.Delay)
                {
                    LogDebug.Log.i(NAME + "[cb_Operation_SelectionChanged] user select delay: " + item.Aliasname);
                    isChangeSuccess = _pstartupPerfManager.ClickDelay(item, ref m_pStartupAPPs);
                }
                else if (Action == OperationTypes.Disable)
                {
                    LogDebug.Log.i(NAME + "[cb_Operation_SelectionChanged] user select disable: " + item.Aliasname);
                    isChangeSuccess = _pstartupPerfManager.ClickDisable(item, ref m_pStartupAPPs);
                }
                else
                {
                    isChangeSuccess = true;
                    // An action outside the three known ones changes nothing and clears the
                    // working item.
                    _pWorkingStartupPerfData = null;
                }

                if (!isChangeSuccess)
                {
                    item.Warning = Visibility.Visible;
                    item.ActionIndex = GetActionIndex(PreviousAction);
                }

                // Only CurrentLoaing is refreshed here, and TotalLoading is left as it is. While
                // the initial load runs, this step is skipped.
                if (!m_threadPerfLock)
                {
                    m_StartupLoading.CurrentLoaing = _pstartupPerfManager.CalCurrentStartupLoading(m_pStartupAPPs);
                    if (_UpdateTile != null)
                    {
                        _UpdateTile(m_StartupLoading.StartupLoadingScore);
                    }
                    ShowSyatemLoadingStr();
                }
            }
            catch (Exception ex)
            {
                // A missing selected item, Tag or row data throws inside the try, and the
                // exception is only logged as a warning.
                LogDebug.Log.w(NAME + "[cb_Operation_SelectionChanged] is not ready.", ex);
            }
        }

        private void cb_OperationWin7_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Windows 7 version of the handler. It returns on any other system, and Delay or any other
        /// action goes to the else branch with no change. PreviousAction is read before the
        /// blacklist check. A failed change clears the working item, shows a warning and resets
        /// ActionIndexWin7. The Optimize button, hidden on Windows 7, is never touched.
        /// </summary>
        private void cb_OperationWin7_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!TuneupManager.win7)
                    return;

                var selectedItem = (sender as ComboBox).SelectedItem as ComboBoxItem;
                var Action = (OperationTypes)Enum.Parse(typeof(OperationTypes), selectedItem.Tag.ToString(), true);
                var obj = (sender as FrameworkElement).DataContext;
                var item = obj as StartupPerfData;
                OperationTypes PreviousAction = item.Action;
                _pWorkingStartupPerfData = item;

                if (_pstartupPerfManager.InTheStartupApplicationBlackList(item.ProductName))
                {
                    var x = (ComboBox)sender;
                    x.IsEnabled = false;
                    item.Warning = Visibility.Visible;
                    return;
                }
                else
                {
                    SendGAManager.Instance.SendGA(GADefine.ActionName.TuneUp, GADefine.ActionValue.TuneUp_048, Action.ToString() + "  == > " + item.ProductName);
                }
                var isChangeSuccess = true;

                if (Action == OperationTypes.Enable)
                {
                    LogDebug.Log.i(NAME + "[cb_Operation_SelectionChanged] user select enable: " + item.Aliasname);
                    isChangeSuccess = _pstartupPerfManager.ClickEnable(item, ref m_pStartupAPPs);
                }
                else if (Action == OperationTypes.Disable)
                {
                    LogDebug.Log.i(NAME + "[cb_Operation_SelectionChanged] user select disable: " + item.Aliasname);
                    isChangeSuccess = _pstartupPerfManager.ClickDisable(item, ref m_pStartupAPPs);
                }
                else
                {
                    isChangeSuccess = true;
                    _pWorkingStartupPerfData = null;
                }

                if (!isChangeSuccess)
                {
                    _pWorkingStartupPerfData = null;
                    item.Warning = Visibility.Visible;
                    item.ActionIndexWin7 = GetActionIndexWin7(PreviousAction);
                }

                if (!m_threadPerfLock)
                {
                    m_StartupLoading.CurrentLoaing = _pstartupPerfManager.CalCurrentStartupLoading(m_pStartupAPPs);
                    if (_UpdateTile != null)
                    {
                        _UpdateTile(m_StartupLoading.StartupLoadingScore);
                    }
                    ShowSyatemLoadingStr();
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.w(NAME + "[cb_Operation_SelectionChanged] is not ready.", ex);
            }
        }

        /// <summary>
        /// Turns the score into a label: below -45 Low, above 15 High, and otherwise Medium,
        /// including exactly -45 and 15. For example, -50 gives Low, 0 gives Medium and 20 gives
        /// High. Dispatcher.Invoke lets worker threads call this method, and on the UI thread it
        /// runs directly.
        /// </summary>
        private void ShowSyatemLoadingStr()
        {
            Dispatcher.Invoke(() =>
            {
                if (m_StartupLoading.StartupLoadingScore < -45)
                    sysLoading.Text = (String)Application.Current.FindResource("MUI_Low");
                else if (m_StartupLoading.StartupLoadingScore > 15)
                    sysLoading.Text = (String)Application.Current.FindResource("MUI_High");
                else
                    sysLoading.Text = (String)Application.Current.FindResource("MUI_Medium");
            });
        }

        /// <summary>
        /// Disables both buttons before queuing the job, so a second click can't start another
        /// pass.
        /// </summary>
        private void btn_Optimize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btn_Option.IsEnabled = false;
                btn_Optimize.IsEnabled = false;
                ThreadPool.QueueUserWorkItem(this.OptimizeAllSetting);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[btn_Optimize_Click] Optimize failed. ", ex);
            }
        }

        /// <summary>
        /// Touches controls directly, so it must run on the UI thread. The worker-thread callers
        /// post it with BeginInvoke.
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
        /// Sets the Optimize button from the list and is skipped on Windows 7. Any Enable row that
        /// isn't blacklisted turns it on with the Optimize label. If there is none, an empty list
        /// included, it shows Optimized and is disabled. The list is disabled with a blocking
        /// Invoke and re-enabled by a posted BeginInvoke, so the worker doesn't wait for the final
        /// UI update.
        /// </summary>
        private void CheckOptimizeStatus()
        {
            if (TuneupManager.win7)
                return;

            LogDebug.Log.i(NAME + "[CheckOptimizeStatus] Start Check Optimize Status all setting.");
            Dispatcher.Invoke(() => { lsv_Tuneup.IsHitTestVisible = false; lsv_Tuneup.IsEnabled = false; });
            int i;
            try
            {
                lock (m_pStartupAPPs)
                {
                    for (i = 0; i < m_pStartupAPPs.Count(); i++)
                    {
                        if (m_pStartupAPPs[i].Action == OperationTypes.Enable)
                        {
                            if (!_pstartupPerfManager.InTheStartupApplicationBlackList(m_pStartupAPPs[i].ProductName))
                            {
                                LogDebug.Log.i(NAME + "[CheckOptimizeStatus] Has app not in Black List is set as High. Enable Optimize Button");
                                base.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    EnableOptimize();
                                    lsv_Tuneup.IsEnabled = true;
                                    lsv_Tuneup.IsHitTestVisible = true;
                                }));

                                // Returning from inside the lock releases it. The code after the
                                // try runs only when the scan threw, and then it falls back to an
                                // enabled button.
                                return;
                            }
                        }
                    }
                    LogDebug.Log.i(NAME + "[CheckOptimizeStatus] No is set as High. Disable Optimize Button");
                    base.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DisableOptimize();
                        lsv_Tuneup.IsEnabled = true;
                        lsv_Tuneup.IsHitTestVisible = true;
                    }));
                    return;
                }
            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[CheckOptimizeStatus] Cannot CheckOptimizeStatus. ", e);
            }
            base.Dispatcher.BeginInvoke(new Action(() =>
            {
                EnableOptimize();
                lsv_Tuneup.IsEnabled = true;
                lsv_Tuneup.IsHitTestVisible = true;
            }));
        }
        /// <summary>
        /// Runs the same pass as OptimizeAllSetting but takes no thread-pool state and shows no
        /// result dialog. It ends with the button showing Optimized and disabled, posted without
        /// waiting.
        /// </summary>
        private void OptimizeAllByStart()
        {
            if (TuneupManager.win7)
                return;

            LogDebug.Log.i(NAME + "[OptimizeAllSetting] Start optimize all setting.");
            Dispatcher.Invoke(() => { lsv_Tuneup.IsHitTestVisible = false; lsv_Tuneup.IsEnabled = false; });
            int i;
            try
            {
                lock (m_pStartupAPPs)
                {
                    for (i = 0; i < m_pStartupAPPs.Count(); i++)
                    {
                        // Only Enable rows whose product is not blacklisted are moved to Delay. On
                        // success ActionIndex becomes 1, the Delay entry, and on failure the row
                        // shows a warning. For example, with rows Enable, Enable but blacklisted,
                        // and Disable, only the first changes.
                        if (m_pStartupAPPs[i].Action == OperationTypes.Enable)
                        {
                            LogDebug.Log.i(NAME + "[OptimizeAllSetting] Optimize enable to delay: " + m_pStartupAPPs[i].Aliasname);
                            if (!_pstartupPerfManager.InTheStartupApplicationBlackList(m_pStartupAPPs[i].ProductName))
                            {
                                _pWorkingStartupPerfData = m_pStartupAPPs[i];
                                if (!_pstartupPerfManager.ClickDelay(m_pStartupAPPs[i], ref m_pStartupAPPs))
                                    m_pStartupAPPs[i].Warning = Visibility.Visible;
                                else
                                    m_pStartupAPPs[i].ActionIndex = 1;
                            }
                        }
                        else
                            LogDebug.Log.i(NAME + "[OptimizeAllSetting] " + m_pStartupAPPs[i].Aliasname + " priority not change " + m_pStartupAPPs[i].Action);

                    }
                }
            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[OptimizeAllSetting] Cannot optimize all applications. ", e);
            }
            base.Dispatcher.BeginInvoke(new Action(() =>
            {
                DisableOptimize();
                lsv_Tuneup.IsEnabled = true;
                lsv_Tuneup.IsHitTestVisible = true;
            }));
        }
        /// <summary>
        /// Thread-pool job behind the Optimize button, returning at once on Windows 7. Each Enable
        /// row that isn't blacklisted is marked as the working item and moved to Delay, under the
        /// collection lock so watcher callbacks wait. A blocking Invoke then shows the result
        /// dialog and restores the list and the Option button. Optimize gets the Optimized label
        /// but stays disabled from the click.
        /// </summary>
        private void OptimizeAllSetting(object state)
        {
            if (TuneupManager.win7)
                return;

            LogDebug.Log.i(NAME + "[OptimizeAllSetting] Start optimize all setting.");
            Dispatcher.Invoke(() => { lsv_Tuneup.IsHitTestVisible = false; lsv_Tuneup.IsEnabled = false; });
            int i;
            try
            {
                lock (m_pStartupAPPs)
                {
                    for (i = 0; i < m_pStartupAPPs.Count(); i++)
                    {
                        if (m_pStartupAPPs[i].Action == OperationTypes.Enable)
                        {
                            LogDebug.Log.i(NAME + "[OptimizeAllSetting] Optimize enable to delay: " + m_pStartupAPPs[i].Aliasname);
                            if (!_pstartupPerfManager.InTheStartupApplicationBlackList(m_pStartupAPPs[i].ProductName))
                            {
                                // Marked before ClickDelay, so the folder change that the delay
                                // may cause doesn't remove this row.
                                _pWorkingStartupPerfData = m_pStartupAPPs[i];
                                if (!_pstartupPerfManager.ClickDelay(m_pStartupAPPs[i], ref m_pStartupAPPs))
                                    m_pStartupAPPs[i].Warning = Visibility.Visible;
                                else
                                    m_pStartupAPPs[i].ActionIndex = 1;
                            }
                        }
                        else
                            LogDebug.Log.i(NAME + "[OptimizeAllSetting] " + m_pStartupAPPs[i].Aliasname + " priority not change " + m_pStartupAPPs[i].Action);

                    }
                }
            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[OptimizeAllSetting] Cannot optimize all applications. ", e);
            }

            // Invoke rather than BeginInvoke, so this worker waits while the UI thread shows the
            // dialog and resets the controls.
            Dispatcher.Invoke(() =>
            {
                string content = (String)Application.Current.FindResource("MUI_Startup_Application_Optimized_Content");
                if (CheckEnvironment.Instance.CheckModelType() == ModelType.Consumer)
                {
                    // Fills the %Alririo Care Center% placeholder with the brand with its spaces
                    // removed, plus a product suffix that depends on the model type. For example,
                    // brand "Ab Cd" gives "AbCd Care Center".
                    content = content.Replace("%Alririo Care Center%", CheckEnvironment.Instance.Brand.Replace(" ", string.Empty) + " Care Center");
                }
                else
                {
                    // Non-consumer models get the ControlCenter suffix instead. For example, brand
                    // Ab Cd gives AbCd ControlCenter.
                    content = content.Replace("%Alririo Care Center%", CheckEnvironment.Instance.Brand.Replace(" ", string.Empty) + " ControlCenter");
                }
                DialogType_B_oneBtn.arg a = new DialogType_B_oneBtn.arg((String)Application.Current.FindResource("MUI_Startup_Application_Optimized_Title"), content, DialogType_B.img.ok, (String)Application.Current.FindResource("MUI_OK"));
                Dialog.Box._Show(Dialog.Type.B_1Btn, a);
                // These lines run only after _Show returns, so the list stays disabled while the
                // dialog is up.
                lsv_Tuneup.IsHitTestVisible = true;
                lsv_Tuneup.IsEnabled = true;
                btn_Option.IsEnabled = true;
                btn_Optimize.Content = strOptimized;
            });
        }
    }
}
