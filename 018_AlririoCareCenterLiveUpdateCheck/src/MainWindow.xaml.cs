/*
 * Runs a one-shot update check and, if updates are waiting, shows a small notification window at
 * the bottom corner of the work area. The constructor exits at once when a full-screen app is in
 * front; otherwise it sets up the analytics client, right-to-left layout and display-change
 * handling, then calls InitializeCheckUpdates. That method decides from the last check status and
 * interval whether to start LiveUpdateManager.CheckUpdates, whose completion callback runs on the
 * dispatcher. The callback filters the results into _pUpdates and shows the popup. Clicking
 * launches the main program or sends a named-pipe command, and dismissing records ignore counts;
 * both paths read _pUpdates, so they depend on the callback having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;
using Alririo.CareCenter.LiveUpdate;
using LogDebug;
using Alririo.CareCenter.ACCUtilities;
using FullScreenDetector;
using Alririo.CareCenter.ACCNotifyShow;
using System.Globalization;

namespace Alririo.CareCenter.LiveUpdateChecker
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        
        /// <summary>
        /// Message ids tested in WndProc: WM_SIZE is swallowed there, and WM_QUERYENDSESSION
        /// produces a behavior report.
        /// </summary>
        public const int WM_SIZE = 0x0005;
        private const int WM_QUERYENDSESSION = 0x0011;
        /// <summary>
        /// Created in the constructor for the Update key, before the update check starts, so the
        /// completion callback and click handlers can send popup and click events through it.
        /// </summary>
        public ACCUtilities.GAFactory.IGA _ga_UpdateChecker;


        /// <summary>
        /// Sequential layout lets StructToBytes write the three ints one after another; with
        /// default packing that is 12 bytes. SendMessage sets only Command, so State and Data go
        /// out as 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NAMEDPIPE_COMMAND
        {
            public int Command;
            public int State;
            public int Data;
        }

        
        /// <summary>
        /// These numeric values are what the pipe command carries; SendMessage sends Update, which
        /// is 3.
        /// </summary>
        public enum PluginType
        {
            MySystem = 0,
            CheckUp = 1,
            TuneUp = 2,
            Update = 3,
            Support = 4,
            SystemInfo = 5,
            ControlPanel = 6,
            NewsCenter = 7,
            AppCenter = 8,
            QuickLaunch = 9,
            SoftwareAssembler = 10
        }

        /// <summary>
        /// Field order matches what GetWindowRect fills in: left, top, right, bottom in screen
        /// coordinates.
        /// </summary>
        private struct Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Resolved against the process's current working directory when the window is constructed;
        /// Lanuch starts this path.
        /// </summary>
        private string _strAlririoCareCenterPath = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "CareCenter.exe");
        private string _strArgs = "Update";

        private LiveUpdateManager _pLiveUpdateManager;
        private Updates _pUpdates;

        /// <summary>
        /// Holds the parent name of the UI culture, for example "ar-SA" becomes "ar". The
        /// constructor and SetPosition compare it with "ar" to mirror the layout.
        /// </summary>
        private string strLocalizationCulture = string.Empty;


        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hwnd, out Rect rect);

        /// <summary>
        /// The hook can only be added here, once the window has an HWND and so an HwndSource. Any
        /// failure is swallowed so the window still shows without the hook.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                base.OnSourceInitialized(e);
                var hSource = PresentationSource.FromVisual(this) as HwndSource;
                if (hSource != null)
                {
                    hSource.AddHook(WndProc);
                }
            }
            catch (System.Exception)
            { }
        }

        /// <summary>
        /// Filter out Windows message.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                switch (msg)
                {
                    case WM_SIZE:
                        {
                            // Marking WM_SIZE handled keeps WPF from processing size messages for
                            // this window.
                            handled = true;
                            return IntPtr.Zero;
                        }
                    // Records that the session is ending while the notification is still open.
                    // handled is left false, so default processing still answers the query.
                    case WM_QUERYENDSESSION:
                        {
                            Report Rep = new Report();
                            Rep.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Shutdown/Reboot without closing notification"));                            
                            return IntPtr.Zero;
                        }
                    default:
                        break;
                }
                return IntPtr.Zero;
            }
            catch (System.Exception)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Compares the foreground window's bounds with the primary monitor size in pixels. When
        /// the foreground window covers the screen, this window is made neither topmost nor
        /// activated when shown.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            Log.t("LiveUpdateChecker.MainWindow::Window_Initialized()");
            try
            {
                int nScreenWidth = System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Width;
                int nScreenHeight = System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Height;
                IntPtr hWnd = IntPtr.Zero;
                hWnd = GetForegroundWindow();
                var hwnd = hWnd;
                Rect rect;
                if (hWnd != IntPtr.Zero && GetWindowRect(hwnd, out rect))
                {
                    var width = rect.right - rect.left;
                    var height = rect.bottom - rect.top;
                    // Both sides must reach the screen size. A 1920x1040 maximized window on a
                    // 1920x1080 screen does not count, but a 1920x1080 one does.
                    if (nScreenWidth <= width && nScreenHeight <= height)
                    {
                        Log.d("LiveUpdateChecker.MainWindow::Window_Initialized(): Full screen detected.");
                        this.Topmost = false;
                        this.ShowActivated = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.d("LiveUpdateChecker.MainWindow::Window_Initialized()", ex);
            }
        }

        public MainWindow()
        {
            Log.t("LiveUpdateChecker.MainWindow::MainWindow()");

            // Check if the current forground program is Fullscreen (EX: PPT slide in expending mode)
            if (FullScreenDetector.CFullScreenDetector.Instance.CurrentAppFullScreenOnMainDisplay())
            {
                Log.t("LiveUpdateChecker.MainWindow() Is Full Screen");
                // Exiting before InitializeComponent means no window is created and no update
                // check starts.
                System.Environment.Exit(0);
                return;
            }
            InitializeComponent();

            // The client must exist before InitializeCheckUpdates, because the completion callback
            // and the click handlers send data through _ga_UpdateChecker.
            GAFactory factory = new GAFactory();
            _ga_UpdateChecker = factory.CreateGAClient(GADefine.KeyName.Update);

            // Any Arabic specific culture has the neutral parent "ar", which switches the whole
            // window to right-to-left.
            strLocalizationCulture = CultureInfo.CurrentUICulture.Parent.Name;
            if (strLocalizationCulture.ToLower() == "ar")
            { this.FlowDirection = FlowDirection.RightToLeft; }
            // Resolution or orientation changes move the work area, so the window is positioned
            // again through ScreenRotation.
            SystemEvents.DisplaySettingsChanged += new EventHandler(ScreenRotation);
            Hola(); 

            // Runs last and may close the window before it is ever shown.
            InitializeCheckUpdates();

        }

        private void Hola()
        {
            Log.t("LiveUpdateChecker.MainWindow::Hola()");
            try
            {
                Log.d("LiveUpdateChecker.MainWindow::Hola(): ACCHOLA()");
                ACCHOLA pACCHOLA = new ACCHOLA();
            }
            catch (Exception ex)
            {
                Log.e("LiveUpdateChecker.MainWindow::Hola(): ACCHOLA():", ex);
            }
        }

        /// <summary>
        /// Check updates
        /// </summary>
        private void InitializeCheckUpdates()
        {
            Log.t("LiveUpdateChecker.MainWindow::InitializeCheckUpdates()");

            try
            {
                // This value is always replaced on the next line.
                DateTime dtTime = DateTime.Now.Subtract(new TimeSpan(1, 0, 0));

                // Next due time is the last update time plus the interval, e.g. 10:00 plus one day
                // gives 10:00 the next day. An interval of TimeSpan.MaxValue maps straight to
                // DateTime.MaxValue instead of being added.
                dtTime = (UpdaterEnvironment.UpdateTimeInterval == TimeSpan.MaxValue) ? DateTime.MaxValue : UpdaterEnvironment.LastUpdateTime.Add(UpdaterEnvironment.UpdateTimeInterval);

                // Skips the check when the last check was good and the due time is still ahead, or
                // when the interval is MaxValue. After a check that was not good, it checks again
                // whatever the interval.
                if ((UpdaterEnvironment.IsLastCheckStatusGood && (dtTime > DateTime.Now)) ||
                    (UpdaterEnvironment.UpdateTimeInterval == TimeSpan.MaxValue))
                {
                    Log.d("LiveUpdateChecker.MainWindow::InitializeCheckUpdates(): No need to be checked.");
                    this.Close();
                }
                else
                {
                    _pLiveUpdateManager = new LiveUpdateManager();
                    // The handler is attached before CheckUpdates starts, so a completion raised
                    // during or after the call still reaches CheckUpdatesCompletedCallback.
                    _pLiveUpdateManager.CheckUpdatesCompleted += new CheckUpdatesCompletedHandler(CheckUpdatesCompletedCallback);
                    _pLiveUpdateManager.CheckUpdates();

                    // The report is added right after the check starts, without waiting for its
                    // result.
                    Report repActCheckUpdate = new Report();
                    repActCheckUpdate.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Auto-check updates"));
                }
            }
            catch (System.Exception ex)
            {
                Log.e("LiveUpdateChecker.MainWindow::InitializeCheckUpdates()", ex);
            }
        }

        /// <summary>
        /// Returns false for the listed older OS versions and for any brand whose name contains
        /// "founder" in any letter case. The completion callback then closes the window without
        /// notifying.
        /// </summary>
        public bool SupportEnvironment()
        {
            if (OSVersion.Instance.GetOSVersion() == OSVersionEnum.SERVER2003 ||
                OSVersion.Instance.GetOSVersion() == OSVersionEnum.SERVER2008 ||
                OSVersion.Instance.GetOSVersion() == OSVersionEnum.WinXP ||
                OSVersion.Instance.GetOSVersion() == OSVersionEnum.WinVISTA ||
                OSVersion.Instance.GetOSVersion() == OSVersionEnum.Win7)
            {
                return false;
            }
            else if (ACCUtilities.CheckEnvironment.Instance.CheckBrand().ToLowerInvariant().Contains("founder"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The work is queued on the window's dispatcher, so UI objects are touched on the UI
        /// thread. The outer try only covers the queuing, and the inner one covers the work itself.
        /// </summary>
        private void CheckUpdatesCompletedCallback(CheckUpdatesCompletedEventArgs e)
        {
            Log.t("LiveUpdateChecker.MainWindow::CheckUpdatesCompletedCallback()");
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() => //BeginInvoke is asynchronous
                {
                    
                    try
                    {
                        // Both a SUCCESS code and a supported environment are needed; any other
                        // result logs a warning and closes the window.
                        if (e.GetErrorCode() == CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.SUCCESS && this.SupportEnvironment())
                        {
                            _pUpdates = e.GetUpdates();

                            foreach (DictionaryEntry de in _pUpdates)
                            {
                                UpdateItem ui = (UpdateItem)de.Value;

                                // Remove hidden updates, it won't receive any notification.
                                if (ui.IsHidden)
                                {
                                    lock (_pUpdates)
                                    {
                                        _pUpdates.Remove(de.Key);
                                    }
                                }
                            }

                            // The count is taken after hidden items are removed, so an update set
                            // made only of hidden items closes the window.
                            if (_pUpdates.Count > 0)
                            {
                                Log.d("LiveUpdateChecker.MainWindow::CheckUpdatesCompletedCallback(): There are " + _pUpdates.Count + " new critical updates are ready to download.");

                                string sTitle = (string)Application.Current.FindResource("Update_Title");
                                string sMessage = (string)Application.Current.FindResource("NotificationMessage");
                                // The resource text holds a "{0}" placeholder; with 3 updates,
                                // "{0}" becomes "3".
                                sMessage = sMessage.Replace("{0}", _pUpdates.Count.ToString());

                                NotifyPopup NPI = new NotifyPopup();
                                // The balloon uses a new tray icon showing the system information
                                // icon, visible at once.
                                NPI.initial_Balloon(new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Information, Visible = true });
                                // Both click handlers launch the main program and then close the
                                // window, and both closing handlers just close it.
                                NPI.BalloonClick += NPI_BalloonClick;
                                NPI.ToastClick += NPI_ToastClick;
                                NPI.BalloonClosing += NPI_BalloonClosing;
                                NPI.ToastClosing += NPI_ToastClosing;
                                NPI.show(sTitle, sMessage, "Alririo.CareCenter.LiveUpdateChecker");
                                // SetNotification queues another dispatcher operation, so the
                                // message text is filled in after this callback returns, while
                                // SetPosition runs immediately.
                                SetNotification();
                                SetPosition();
                                ACCNotifyShow.LogHistory.In(sTitle, sMessage, "Update", true, ACCNotifyShow.LogHistory.iconImg.None);

                                // App Reported on GA.
                                _ga_UpdateChecker.SendData(GADefine.ActionName.LiveUpdate, GADefine.ActionValue.ACC_update_pop);

                                Report repNotificationShow = new Report();
                                repNotificationShow.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "After showing notification"));
                            }
                            else
                            {
                                Log.d("LiveUpdateChecker.MainWindow::CheckUpdatesCompletedCallback(): There is no update.");
                                // With nothing to show, the checker window closes here.
                                this.Close();
                            }
                        }
                        else
                        {
                            Log.w("LiveUpdateChecker.MainWindow::CheckUpdatesCompletedCallback(): Unknown error.");
                            this.Close();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.e("LiveUpdateChecker.MainWindow::CheckUpdatesCompletedCallback()", ex);
                    }
                }));
            }
            catch (System.Exception ex)
            {
                Log.e("LiveUpdateChecker.MainWindow::CheckUpdatesCompletedCallback()", ex);
            }
        }

        private void NPI_ToastClosing(object sender, EventArgs e)
        {
            // Close is queued on the application dispatcher instead of being called directly in
            // the handler.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => //BeginInvoke is asynchronous
            {
                this.Close();
            }));
        }

        private void NPI_BalloonClosing(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => //BeginInvoke is asynchronous
            {
                this.Close();
            }));
        }

        /// <summary>
        /// Sends the click event, starts the main program, blocks the calling thread for one
        /// second, then queues Close on the application dispatcher.
        /// </summary>
        private void NPI_BalloonClick(object sender, EventArgs e)
        {
            // App Reported on GA.
            _ga_UpdateChecker.SendData(GADefine.ActionName.LiveUpdate, GADefine.ActionValue.ACC_update_popclick);
            LaunchMain();
            Thread.Sleep(1000);
            Application.Current.Dispatcher.BeginInvoke(new Action(() => //BeginInvoke is asynchronous
            {
                this.Close();
            }));
        }

        /// <summary>
        /// Same sequence as the balloon click: analytics event, launch, one-second wait, queued
        /// Close.
        /// </summary>
        private void NPI_ToastClick(object sender, EventArgs e)
        {
            // App Reported on GA.
            _ga_UpdateChecker.SendData(GADefine.ActionName.LiveUpdate, GADefine.ActionValue.ACC_update_popclick);
            LaunchMain();
            Thread.Sleep(1000);
            Application.Current.Dispatcher.BeginInvoke(new Action(() => //BeginInvoke is asynchronous
            {
                this.Close();
            }));
        }

        /// <summary>
        /// Get "Program files(x86)" path
        /// </summary>
        /// <returns></returns>
        private static string ProgramFilesx86()
        {
            // A 64-bit process (IntPtr.Size is 8), or a 32-bit process under WOW64 where
            // PROCESSOR_ARCHITEW6432 is set, uses ProgramFiles(x86). Only a 32-bit process on
            // 32-bit Windows gets ProgramFiles.
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// Maps the lowercased brand name to its Care Center folder. For any other brand it returns
        /// an empty string, and LaunchMain then checks a bare "CareCenter.exe" relative to the
        /// current directory.
        /// </summary>
        public string GetACCPath()
        {
            string leaf = Alririo.CareCenter.ACCUtilities.CheckEnvironment.Instance.CheckBrand();
            leaf = leaf.ToLower();
            string branch = "";

            if (leaf == "alririo")
            {
                branch = Path.Combine(ProgramFilesx86(), @"Alririo\Care Center\");
            }
            else if (leaf == "gateway")
            {
                branch = Path.Combine(ProgramFilesx86(), @"Gateway\Care Center\");
            }
            else if (leaf == "calmelix bell")
            {
                branch = Path.Combine(ProgramFilesx86(), @"Calmelix Bell\Care Center\");
            }
            else if (leaf == "founder")
            {
                branch = Path.Combine(ProgramFilesx86(), @"Founder\Care Center\");
            }
            return branch;
        }
        /// <summary>
        /// Same brand mapping as GetACCPath, but to the ControlCenter folder; it also returns an
        /// empty string for an unknown brand.
        /// </summary>
        public string GetQuateLinPath()
        {
            string leaf = Alririo.CareCenter.ACCUtilities.CheckEnvironment.Instance.CheckBrand();
            leaf = leaf.ToLower();
            string branch = "";
            if (leaf == "alririo")
            {
                branch = Path.Combine(ProgramFilesx86(), @"Alririo\ControlCenter\");
            }
            else if (leaf == "gateway")
            {
                branch = Path.Combine(ProgramFilesx86(), @"Gateway\ControlCenter\");
            }
            else if (leaf == "calmelix bell")
            {
                branch = Path.Combine(ProgramFilesx86(), @"Calmelix Bell\ControlCenter\");
            }
            else if (leaf == "founder")
            {
                branch = Path.Combine(ProgramFilesx86(), @"Founder\ControlCenter\");
            }
            return branch;
        }

        string _mainProgramNameACC;
        string _mainProgramNameQuateLin;

        string _targetName;
        private void LaunchMain()
        {
            Alririo.CareCenter.ACCUtilities.EnvironmentHelper._Instance.GetInstallPath();

            _mainProgramNameACC = GetACCPath() + @"CareCenter.exe";
            _mainProgramNameQuateLin = GetQuateLinPath() + @"ControlCenter.exe";

            _targetName = "";

            // CareCenter.exe wins when both programs exist. When neither exists, _targetName stays
            // empty and nothing starts, with no log entry.
            if (File.Exists(_mainProgramNameACC))
            {
                _targetName = _mainProgramNameACC;
            }
            else if (File.Exists(_mainProgramNameQuateLin))
            {
                _targetName = _mainProgramNameQuateLin;
            }
            if (_targetName != "")
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(_targetName);
                // The program is started with the argument "FromNotification".
                startInfo.Arguments = "FromNotification";
                Process.Start(startInfo);
            }
        }

        /// <summary>
        /// Fills the window's message text and underlines it in dark gray. The work is queued on
        /// the dispatcher, so it runs after the current dispatcher work finishes.
        /// </summary>
        private void SetNotification()
        {
            Log.t("LiveUpdateChecker.MainWindow::SetNotification()");
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() => //BeginInvoke is asynchronous
                {
                    string sMessage = (string)Application.Current.FindResource("NotificationMessage");

                    // Reads _pUpdates, which CheckUpdatesCompletedCallback sets before calling
                    // this method.
                    sMessage = sMessage.Replace("{0}", _pUpdates.Count.ToString());

                    tblk_NotificationMessage.Text = sMessage;



                    TextDecorationCollection textDecorations = new TextDecorationCollection();
                    TextDecoration textDecoration = new TextDecoration();
                    textDecoration.Location = TextDecorationLocation.Underline;
                    textDecoration.Pen = new Pen(new SolidColorBrush(Color.FromRgb(64, 64, 64)), 1);
                    // FontRecommended makes the pen thickness of 1 a multiple of the font's own
                    // underline thickness instead of device-independent pixels.
                    textDecoration.PenThicknessUnit = TextDecorationUnit.FontRecommended;
                    textDecorations.Add(textDecoration);

                    tblk_NotificationMessage.TextDecorations = textDecorations;

                }));
            }
            catch (System.Exception ex)
            {
                Log.e("LiveUpdateChecker.MainWindow::SetNotification()", ex);
            }
        }

        /// <summary>
        /// Set the position of NotificationWindow,
        /// </summary>
        private void SetPosition()
        {
            Log.t("LiveUpdateChecker.MainWindow::SetPosition()");
            try
            {
                // Arabic layouts sit in the bottom-left corner of the work area, all others in the
                // bottom-right. The work area excludes the taskbar.
                if (strLocalizationCulture.ToLower() == "ar")
                {
                    System.Windows.Rect NotificationWindowsWorkArea = SystemParameters.WorkArea;
                    this.Left = NotificationWindowsWorkArea.Left;
                    this.Top = NotificationWindowsWorkArea.Bottom - this.Height;
                }
                else {
                    System.Windows.Rect NotificationWindowsWorkArea = SystemParameters.WorkArea;
                    // With a work area of 0,0 to 1920,1040 and a 360x120 window, Left becomes 1560
                    // and Top becomes 920.
                    this.Left = NotificationWindowsWorkArea.Right - this.Width;
                    this.Top = NotificationWindowsWorkArea.Bottom - this.Height;
                }
            }
            catch (System.Exception ex)
            {
                Log.e("LiveUpdateChecker.MainWindow::SetPosition()", ex);
            }
        }

        /// <summary>
        /// Called from SystemEvents.DisplaySettingsChanged; it only recomputes the position from
        /// the new work area.
        /// </summary>
        private void ScreenRotation(object sender, EventArgs e)
        {
            Log.t("LiveUpdateChecker.MainWindow::ScreenRotation()");

            SetPosition();
        }

        /// <summary>
        /// Struct to byte array convert.
        /// </summary>
        /// <param name="structObj"></param>
        /// <returns></returns>
        internal static byte[] StructToBytes(object structObj)
        {
            // The buffer size comes from the marshaled layout, so the three-int command gives 12
            // bytes. The unmanaged buffer is freed in finally whether or not the copy succeeds.
            int size = Marshal.SizeOf(structObj);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // false means the fresh buffer's old contents are not freed before the struct is
                // written into it.
                Marshal.StructureToPtr(structObj, buffer, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Send the message to AlririoCareCenter via PIPE
        /// </summary>
        private void SendMessage()
        {
            Log.t("LiveUpdateChecker.MainWindow::SendMessage()");
            // Sends Command = Update to the local pipe named "CareCenter", write-only. Connect
            // waits at most 1000 ms. Any exception, such as a timeout because no server is
            // listening, falls back to Lanuch.
            NAMEDPIPE_COMMAND command = new NAMEDPIPE_COMMAND();
            NamedPipeClientStream pipeStream = new NamedPipeClientStream(
                ".", 
                "CareCenter", 
                PipeDirection.Out, 
                PipeOptions.Asynchronous);
            command.Command = (int)PluginType.Update;
            byte[] byteBuffer = StructToBytes(command);

            try
            {
                Log.d("LiveUpdateChecker.MainWindow::SendMessage(): Send message for navigating to Update page");
                pipeStream.Connect(1000);
                pipeStream.Write(byteBuffer, 0, byteBuffer.Length);
            }
            catch (Exception)
            {
                Log.d("LiveUpdateChecker.MainWindow::SendMessage(): ACC doesn't exist. Launch ACC now.");
                Lanuch();
            }
        }

        /// <summary>
        /// Starts the path from _strAlririoCareCenterPath with the "Update" argument; a start
        /// failure is logged and not rethrown.
        /// </summary>
        private void Lanuch()
        {
            Log.t("LiveUpdateChecker.MainWindow::Lanuch()");
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = _strAlririoCareCenterPath;
                p.StartInfo.Arguments = _strArgs;
                p.Start();
            }
            catch (Exception ex)
            {
                Log.e("LiveUpdateChecker.MainWindow::Lanuch()", ex);
            }
        }

        /// <summary>
        /// Logs the call and then closes the window. Calls made inside this class go through this
        /// method.
        /// </summary>
        public void Close()
        {
            Log.t("LiveUpdateChecker.MainWindow::Close()");
            base.Close();
        }

        /// <summary>
        /// Records the click, then either asks a running CareCenter to open its Update page or
        /// starts it, and closes the window.
        /// </summary>
        private void NotificationMessage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Log.t("LiveUpdateChecker.MainWindow::NotificationMessage_MouseLeftButtonUp()");
            try
            {
                Report repActClickNotify = new Report();
                repActClickNotify.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Click notification message"));

                SendMessage(); 
                this.Close();
            }
            catch (System.Exception ex)
            {
                Log.e("LiveUpdateChecker.MainWindow::NotificationMessage_MouseLeftButtonUp()", ex);
            }
        }

        /// <summary>
        /// Builds comma-joined lists of object ids, GUIDs and display names from _pUpdates, which
        /// only the completion callback sets. It then sends one summary report that includes the
        /// item count.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Log.t("LiveUpdateChecker.MainWindow::ExitButton_Click()");
            try
            {
                List<string> lCptIds = new List<string>();
                List<string> lObjIds = new List<string>();
                List<string> lDisplaynames = new List<string>();
                foreach (DictionaryEntry de in _pUpdates)
                {
                    UpdateItem ui = (UpdateItem)de.Value;
                    lObjIds.Add(ui.ObjectId);
                    lCptIds.Add(ui.Guid.ToString());
                    lDisplaynames.Add(ui.DisplayName);


                    // Only GOOD fixpacks count toward ignores. With MaximumIgnoreTimes 2, the
                    // third dismissal raises the count to 3, which is more than 2, so a report is
                    // sent and the count resets to 0.
                    if (ui.FPStatus == UpdateItem.FixpackStatus.GOOD)
                    {
                        ui.CurrentIgnoreTimes++;

                        if (ui.CurrentIgnoreTimes > ui.MaximumIgnoreTimes)
                        {
                            Report repIgnored = new Report();
                            repIgnored.AddFPToResult(new Result(ui.ObjectId, ui.Guid.ToString(), ui.DisplayName, ui.FPBRemoteFilePath, "0", "user ignore the fixpack"));
                            ui.CurrentIgnoreTimes = 0;
                        }
                    }
                }

                Report repIngoreUpdate = new Report();
                repIngoreUpdate.AddFPToResult(new Result(string.Join(",", lObjIds), string.Join(",", lCptIds), "User behavior", string.Join(",", lDisplaynames), "0", "Close notification window: " + _pUpdates.Count));

                this.Close();
            }
            catch (System.Exception ex)
            {
                Log.e("LiveUpdateChecker.MainWindow::ExitButton_Click()", ex);
            }
        }
    }
}
