/*
 * Builds a WPF hardware health panel showing fan, temperature, memory and drive status rows, read
 * through ReadWriteIni and rebuilt on load and whenever HWStatus.ini changes. Each value is
 * decoded into a _4LED colour by Convert4LED and shown as an HDDElement row. A section is dimmed
 * when it has nothing to show, and its suggestion button appears when a level exceeds 1 or a drive
 * reports Warning. A plugin ini flag picks the drive source: HWInfoRefresh itself, or
 * HDDListRefresh driven by ACCADSManager drive events. A hook on the main window catches power
 * broadcasts and, after a resume, resends StartSystemHealthMonitor through a PipeClient, retrying
 * on a timer.
 */
using Alririo.CareCenter.ACCUIElements;
using static Alririo.CareCenter.ACCUIElements.DialogType_S;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.HDDType;
using ACCPipes;
using PelroRix;
using Library;
using LogDebug;
using Monitor_daNetLib4;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Interop;
using System.IO;

namespace MelnoMex {

    public partial class HWHealthMonitor : UserControl {
        /// <summary>
        /// True only when the plugin ini entry HWM_IsSupportGetHardDriveInfo is the exact string
        /// "True". When true, HWInfoRefresh builds the drive rows and clearSP empties SP_HDD. When
        /// false, drive rows come from HDDListRefresh on ACCADSManager drive events.
        /// </summary>
        private bool isSupportNewHWMFunc;
        const Int32 DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        /// <summary>
        /// Retry timer for a resume. Null means no retry run is active, and LoadWMI_Pipe creates a
        /// new one only in that case.
        /// </summary>
        System.Timers.Timer ResumeUpdateTimer;
        /// <summary>
        /// Ticks counted by GetWMIStatus since the current timer was created; LoadWMI_Pipe resets
        /// it to 0 together with creating the timer.
        /// </summary>
        private int GetWMI_count;

        /// <summary>
        /// Image folder name for the screen DPI: any value above 144 maps to "192", otherwise the
        /// value itself is used, e.g. 120 gives "120". Static, so it is evaluated once per process.
        /// </summary>
        static string DPI = CommLib.UIDPI() > 144 ? "192" : CommLib.UIDPI().ToString();
        /// <summary>
        /// Theme folder name: "ACC" when the model type string is "Consumer", "QuateLin" for any
        /// other value. It is combined with DPI into the icon paths in the constructor.
        /// </summary>
        static string Evr = CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC" : "QuateLin";

        WMIManagementWMI wmimanagementwmi = new WMIManagementWMI();
        /// <summary>
        /// Managed layout of the Win32 POWERBROADCAST_SETTING block that lParam points to on a
        /// power-setting change. Data holds only the first byte of the payload, which is enough for
        /// the small display-state value WndProc tests.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public UInt32 DataLength;
            public Byte Data;
        }
        /// <summary>
        /// Asks Windows to send WM_POWERBROADCAST messages to the given recipient whenever the
        /// power setting identified by the GUID changes.
        /// </summary>
        [DllImport("User32", EntryPoint = "RegisterPowerSettingNotification", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, [Optional] int Flags);
        /// <summary>
        /// WndProc treats a false result as a modern-standby machine, per its own log text, and
        /// only then acts on a display-off event.
        /// </summary>
        [DllImport("powrprof.dll", EntryPoint = "IsPwrSuspendAllowed")]
        static extern bool IsPwrSuspendAllowed();
        // Subscribe Display On Events
        private Guid GUID_CONSOLE_DISPLAY_STATE = new Guid("14BA7004-1DDE-43B2-AE6B-93C8AAF6DC22");

        /// <summary>
        /// Registry access for the SMART checkbox, stored as the integer SMARTtest under
        /// HWMonitor_Smart.
        /// </summary>
        private MonitorDataHelper MDH = new MonitorDataHelper(MonitorEnums.Plugins.HWMonitoring);

        /// <summary>
        /// Source of LED states, drive entries, the plugin flag and the SMART mode flag; every
        /// refresh pulls its data through it.
        /// </summary>
        private ReadWriteIni writeIni = new ReadWriteIni();
        /// <summary>
        /// Watches one file for changes and triggers a full panel rebuild through _watch_Changed.
        /// </summary>
        private FileSystemWatcher _watch = new FileSystemWatcher();
        /// <summary>
        /// Lookup keys passed verbatim to GetLogIni, one per status entry, so each must match the
        /// key held in the ini exactly.
        /// </summary>
        private string SysFANLED = "System Fan LED";
        private string CPUFanLED = "CPU Fan LED";
        private string SystemTemFanLED = "System Temperature LED";
        private string CPUTemFanLED = "CPU Temperature LED";
        private string MemLED = "Memery LED";
        private string HDDLED = "HDD LED";
        private string NvMELED = "NvME LED";

        /// <summary>
        /// Shared by the click handlers and showMsgBox: each handler sets both fields before
        /// calling showMsgBox, which reads them.
        /// </summary>
        private string msgTitle = "";
        private string msgDescription = "";

        /// <summary>
        /// Wires events, starts the ini watcher, fills localized texts and theme- and DPI-specific
        /// icons, picks the drive-list mode, hooks power notifications and collapses every
        /// suggestion list. The rows themselves are built later, on Loaded.
        /// </summary>
        public HWHealthMonitor() {
            InitializeComponent();
            this.Loaded += HWHealthMonitor_Loaded;
            FanSuggestion.Click += FanSuggestion_Click;
            TempSuggestion.Click += TempSuggestion_Click;
            MemSuggestion.Click += MemSuggestion_Click;
            HDDSuggestion.Click += HDDSuggestion_Click;

            // The watcher is live from here on, so a change to HWStatus.ini can queue
            // HWInfoRefresh even before Loaded fires. FileSystemWatcher raises Changed on a
            // thread-pool thread, hence the dispatcher hop in _watch_Changed.
            _watch.Path = @"C:\ProgramData\Alririo\CareCenter";
            _watch.Filter = "HWStatus.ini";
            _watch.IncludeSubdirectories = false;
            _watch.EnableRaisingEvents = true;
            _watch.Changed += _watch_Changed;
            Btn_SmartHDD.Visibility = System.Windows.Visibility.Hidden;

            T_Fan.Text = (string)Application.Current.FindResource("MUI_Fan");
            T_Tem.Text = (string)Application.Current.FindResource("MUI_Temparature");
            T_Mem.Text = (string)Application.Current.FindResource("MySystem_Memory");
            T_HDD.Text = (string)Application.Current.FindResource("t_HDD");
            T_SMART.Text = (string)Application.Current.FindResource("MUI_SmartAutoTest");
            // Gives the SMART label an automation name so assistive tools announce the same text
            // that is displayed.
            T_SMART.SetValue(AutomationProperties.NameProperty, (string)Application.Current.FindResource("MUI_SmartAutoTest"));

            FanSuggestion.Content = (string)Application.Current.FindResource("SystemCheckupSuggest");
            TempSuggestion.Content = (string)Application.Current.FindResource("SystemCheckupSuggest");
            MemSuggestion.Content = (string)Application.Current.FindResource("SystemCheckupSuggest");
            HDDSuggestion.Content = (string)Application.Current.FindResource("SystemCheckupSuggest");

            // Relative pack URI into this assembly: Evr "ACC" with DPI "120" gives
            // /MelnoMex;component/Resource/Images/ACC/120/ic_monitor_fan.png.
            imgFan.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + Evr + "/" + DPI + "/ic_monitor_fan.png", UriKind.Relative));
            imgTem.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + Evr + "/" + DPI + "/ic_monitor_temp.png", UriKind.Relative));
            imgMem.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + Evr + "/" + DPI + "/ic_monitor_memory.png", UriKind.Relative));
            imgHDD.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + Evr + "/" + DPI + "/ic_monitor_hdd.png", UriKind.Relative));

            object outobj = String.Empty;
            bool res = writeIni.GetPluginSupportfromIni("HWM_IsSupportGetHardDriveInfo", ref outobj);
            // String.Equals(object) is true only for a string with exactly these characters, so
            // "true" or a non-string value leaves the flag false.
            isSupportNewHWMFunc = ("True").Equals(outobj);
            Log.i("[HWMonitorPlugin] .IsSupportGetHardDriveInfo = " + (isSupportNewHWMFunc).ToString());

            // New mode: HWInfoRefresh builds drive rows from the ini, so the loading animation is
            // hidden at once. Old mode: the animation stays until the first ACCADSManager drive
            // event, whose handlers rebuild the list and then hide it.
            if (isSupportNewHWMFunc) {
                grAnimation.Visibility = System.Windows.Visibility.Hidden;
            } else {
                ACCADSManager._Instance.DriveFinishEvent += ACCADSmanager_DriveInitailFinishHandler;
                ACCADSManager._Instance.DriveChangeEvent += ACCADSmanager_Instance_DriveEventHandler;
                ACCADSManager._Instance.StartMonitor();
            }

            // Hooks the main window's message loop and registers it for display-state changes. If
            // the main window has no HwndSource yet, source is null, the exception is only logged,
            // and no resume handling takes place.
            try {
                // Register for Display on/off notifications
                HwndSource source = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow) as HwndSource;
                source.AddHook(WndProc);
                // Flag 0 is DEVICE_NOTIFY_WINDOW_HANDLE, so notifications go to source.Handle and
                // reach WndProc through the hook added above.
                IntPtr ptrPowerSettingNotification = RegisterPowerSettingNotification(source.Handle, ref GUID_CONSOLE_DISPLAY_STATE, 0);
            }
            catch (Exception ee) {
                Log.i("error: " + ee.ToString());
            }

            // Suggestion lists start collapsed and out of tab order. HWInfoRefresh and
            // HDDListRefresh make them visible when an item needs attention.
            FanSuggestionItemsControl.Visibility = Visibility.Collapsed;
            FanSuggestionItemsControl.IsTabStop = false;
            TempSuggestionItemsControl.Visibility = Visibility.Collapsed;
            TempSuggestionItemsControl.IsTabStop = false;
            MemSuggestionItemsControl.Visibility = Visibility.Collapsed;
            MemSuggestionItemsControl.IsTabStop = false;
            HDDSuggestionItemsControl.Visibility = Visibility.Collapsed;
            HDDSuggestionItemsControl.IsTabStop = false;
        }


        /// <summary>
        /// Sees every message of the main window. 0x218 is WM_POWERBROADCAST; within it, 0x8013 is
        /// PBT_POWERSETTINGCHANGE carrying the display state, and 0x12 is PBT_APMRESUMEAUTOMATIC
        /// marking a resume. Either branch can call LoadWMI_Pipe(true). handled is never set and
        /// IntPtr.Zero is returned, so the message still reaches other handlers.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            if (msg == 0x218) {
                if (wParam.ToInt32() == 0x8013)
                {
                    // Copies the unmanaged block into the struct. GUID_CONSOLE_DISPLAY_STATE is
                    // the only setting registered in this code, so Data is that setting's value.
                    POWERBROADCAST_SETTING ps = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));//console off,  monitor disable
                    if (ps.Data == 0)//display disabled
                    {
                        // A display-off event restarts monitoring only when IsPwrSuspendAllowed
                        // returns false; other machines are handled by the 0x12 branch below.
                        if (!IsPwrSuspendAllowed()) //mondern machine
                        {
                            Log.d("[MonitorHWare] machine is modern standby and enter Sleep or Hibernation");
                            Log.i("Dev resume from S3:");
                            LoadWMI_Pipe(true);
                        }
                    }
                }
                else if (wParam.ToInt32() == 0x12)//resume automatic
                {
                    // This branch runs on every automatic resume, whatever IsPwrSuspendAllowed
                    // would report.
                    Log.d("[MonitorHWare] machine is not modern standby and enter Sleep or Hibernation");
                    Log.i("Dev resume from S3:");
                    LoadWMI_Pipe(true);
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Sends StartSystemHealthMonitor to the SystemHealthMonitor pipe with a 10000 timeout,
        /// then, on a resume, starts the retry timer unless one already exists. A resume during an
        /// active run neither resets GetWMI_count nor adds a second timer.
        /// </summary>
        private void LoadWMI_Pipe(Boolean Resume_fromS3)
        {
            Log.i("Devr LoadWMI_Pipe()");
            TransferData td = new TransferData();
            td.Command = Commands.StartSystemHealthMonitor;
            PipeClient CareCenterPipeC = new PipeClient();
            CareCenterPipeC.SendMsg(PipeDef._ACCPipeName_SystemHealthMonitor, td, 10000);
            if (Resume_fromS3)
            {
                if (ResumeUpdateTimer == null)
                {
                    Log.d("Create ResumeUpdateTimer");
                    GetWMI_count = 0;
                    ResumeUpdateTimer = new System.Timers.Timer();
                    // Timer.Interval is in milliseconds, so retries come 3 s apart.
                    ResumeUpdateTimer.Interval = 3 * 1000;
                    // GetWMIStatus only talks to the pipe and touches no controls, so it can run
                    // on the timer's thread-pool thread.
                    ResumeUpdateTimer.Elapsed += GetWMIStatus;//Event
                    ResumeUpdateTimer.Enabled = true;
                    ResumeUpdateTimer.Start();//timer opens
                }
            }
        }
        /// <summary>
        /// This runs on a thread-pool timer thread. Ticks 1 to 4 repeat the request and the fifth
        /// tick stops the timer, so there are at most four retries about 3 s apart; the count
        /// restarts when a resume creates the timer.
        /// </summary>
        private void GetWMIStatus(object source, ElapsedEventArgs e) //Event
        {
            GetWMI_count += 1;
            Log.d("GetWMI_count:" + GetWMI_count);
            if (GetWMI_count < 5)
            {
                TransferData td = new TransferData();
                td.Command = Commands.StartSystemHealthMonitor;//check GetSystemFanSpeedStatus Resume from S3
                PipeClient CareCenterPipeC = new PipeClient();
                CareCenterPipeC.SendMsg(PipeDef._ACCPipeName_SystemHealthMonitor, td, 10000);
            }
            else
            {
                Cancel_Resumetimer();
            }
        }

        /// <summary>
        /// Unsubscribes, stops and drops the timer, so the next resume in LoadWMI_Pipe builds a
        /// fresh one with the count back at 0.
        /// </summary>
        private void Cancel_Resumetimer() {
            if (ResumeUpdateTimer != null)  //stop the timer
            {
                Log.d("ResumeUpdateTimer: stop");
                ResumeUpdateTimer.Elapsed -= GetWMIStatus;
                ResumeUpdateTimer.Enabled = false;
                ResumeUpdateTimer.Stop();
                ResumeUpdateTimer = null;
                Log.d("ResumeUpdateTimer: stop");
            }
        }
        


        /// <summary>
        /// Reports LOAD_PAGE and SYSTEM_CHECK_DETAIL_EVENT through GA.Inst, then builds every row.
        /// Later rebuilds come from the ini watcher and the drive events.
        /// </summary>
        private void HWHealthMonitor_Loaded(object sender, RoutedEventArgs e) {
            GA.Inst.ga_name.SendData(GADefine.ActionName.SYSTEMCHECK, GADefine.ActionValue.LOAD_PAGE, null);
            GA.Inst.ga_name2.SendData(GADefine.ActionName.SYSTEMCHECK, GADefine.ActionValue.SYSTEM_CHECK_DETAIL_EVENT);//Detail_Event here
            HWInfoRefresh();
        }

        /// <summary>
        /// Returns whatever HardwareDeviceManager derives from the model string. The result is the
        /// name shown in each drive row and the name compared inside ParseOptaneType.
        /// </summary>
        private string Parse_HDD_name(string HDD) {
            string Name = "";

            Name = HardwareDeviceManager.GetManufacturerFromModelName(HDD);

            Log.i("[HWMonitorPlugin] Parse_HDD_name:" + Name);
            return Name;
        }

        /// <summary>
        /// Rebuilds the panel on the UI thread: the SMART checkbox from the registry, then fan,
        /// temperature and memory rows, and drive rows only in the new mode. It first collapses the
        /// four suggestion buttons and empties the panels through clearSP, so each call starts
        /// blank and items can only switch a suggestion back on.
        /// </summary>
        private void HWInfoRefresh() {

            /*
             * [ ^ SMART^ ] Use registry to record if "[SMART]CheckBox" is clicked.
             */

            if (MDH.GetRegistryKeyValue("HWMonitor_Smart", "SMARTtest") == null)
                MDH.UpdateValue("HWMonitor_Smart", "SMARTtest", 0, MonitorEnums.RegistryValueType.toInteger);
            // A missing SMARTtest value has just been written as 0, so the cast reads 0 and the
            // box starts unchecked; only a stored 1 checks it.
            SMART_checkbox.IsChecked = ((int)MDH.GetRegistryKeyValue("HWMonitor_Smart", "SMARTtest") == 1) ? true : false;

            // GetLogIni fills these three as ref outputs and they are reused for every key, so
            // each value must be used before the next call overwrites it.
            int count = 0; long resvalue, ledvalue;
            // The style is swapped by hand to match the state; checkBox_checked does the same when
            // the user toggles the box.
            if (SMART_checkbox.IsChecked == false)
            { SMART_checkbox.Style = ((Style)Application.Current.FindResource("BrandCheckBox_unChecked")); }
            else
            { SMART_checkbox.Style = ((Style)Application.Current.FindResource("BrandCheckBox_Checked")); }


            FanSuggestion.Visibility = Visibility.Collapsed;
            TempSuggestion.Visibility = Visibility.Collapsed;
            MemSuggestion.Visibility = Visibility.Collapsed;
            HDDSuggestion.Visibility = Visibility.Collapsed;
            clearSP();

            // For fans and temperatures count is the LED level itself, mapped by Convert4LED to 0
            // Off, 1 Green, 2 Orange, 3 Red. Any level above 1 shows that section's suggestion.
            count = 0; resvalue = 0; ledvalue = 0;
            int Fancount = 0;
            writeIni.GetLogIni(SysFANLED, ref count, ref resvalue, ref ledvalue);
            HDDElement elmFan_1 = new HDDElement((string)Application.Current.FindResource("MUI_System"), Convert4LED(count));
            SP_Fan.Children.Add(elmFan_1);
            if (count > 1) { FanSuggestion.Visibility = Visibility.Visible; FanSuggestionItemsControl.Visibility = Visibility.Visible; }

            // Fancount keeps the system fan level, because count is overwritten by the CPU reads
            // that follow.
            Fancount = Fancount + count;
            writeIni.GetLogIni(CPUFanLED, ref count, ref resvalue, ref ledvalue);
            HDDElement elmFan_2 = new HDDElement((string)Application.Current.FindResource("MySystem_CPU"), Convert4LED(count));
            SP_Fan.Children.Add(elmFan_2);
            writeIni.GetLogIni(CPUFanLED, ref count, ref resvalue, ref ledvalue);
            if (count > 1) { FanSuggestion.Visibility = Visibility.Visible; FanSuggestionItemsControl.Visibility = Visibility.Visible; }

            // The fan section dims to 0.3 only when the two levels add up to 0: levels 0 and 0 dim
            // it, 0 and 1 keep full opacity.
            if ((Fancount + count) == 0)
            { SP_allFan.Opacity = 0.3; }
            else
            { SP_allFan.Opacity = 1; }

            int Tempcount = 0;
            writeIni.GetLogIni(SystemTemFanLED, ref count, ref resvalue, ref ledvalue);
            HDDElement elmTem_1 = new HDDElement((string)Application.Current.FindResource("MUI_System"), Convert4LED(count));
            SP_Temp.Children.Add(elmTem_1);
            if (count > 1) { TempSuggestion.Visibility = Visibility.Visible; TempSuggestionItemsControl.Visibility = Visibility.Visible; }

            Tempcount = Tempcount + count;
            writeIni.GetLogIni(CPUTemFanLED, ref count, ref resvalue, ref ledvalue);
            HDDElement elmTem_2 = new HDDElement((string)Application.Current.FindResource("MySystem_CPU"), Convert4LED(count));
            SP_Temp.Children.Add(elmTem_2);
            if (count > 1) { TempSuggestion.Visibility = Visibility.Visible; TempSuggestionItemsControl.Visibility = Visibility.Visible; }


            // Same rule as the fans, with Tempcount holding the system level and count the CPU
            // level.
            if ((Tempcount + count) == 0)
            { SP_allTemp.Opacity = 0.3; }
            else
            { SP_allTemp.Opacity = 1; }

            // Memory is decoded from the bit pattern in ledvalue rather than from count.
            // BitConverter returns bytes in machine order, so on little-endian machines byte 0
            // holds the lowest 8 bits.
            writeIni.GetLogIni(MemLED, ref count, ref resvalue, ref ledvalue);
            byte[] byte_ledvalue = BitConverter.GetBytes(ledvalue);

            // Rows are built only when resvalue is 0; any other result leaves SP_Mem empty and the
            // section dimmed.
            if (resvalue == 0)
            {
                int MemCount = 1;
                // Four slots of two bits: for i = 1, 3, 5, 7, bit i-1 is read as yellow and bit i
                // as red. Red alone gives 1 (Green), both give 3 (Red), and yellow alone or
                // neither gives 0, which skips the slot. Example: byte 0x0E sets bits 1, 2 and 3,
                // so slot 1 is Green, slot 2 is Red and slots 3 and 4 are skipped.
                for (int i = 1; i <= 8; i+=2)
                {
                    int yellow = (byte_ledvalue[0] & (1 << (i - 1)));
                    int red = (byte_ledvalue[0] & (1 << i));
                    int color;

                    if (yellow == 0 && red >= 1)
                    {
                        color = 1;
                    }
                    else if (yellow >= 1 && red >= 1)
                    {
                        color = 3;
                    }
                    else
                    {
                        color = 0;
                    }

                    if (color != 0)
                    {
                        // MemCount numbers only the slots that are shown, so skipped slots leave
                        // no gap: lit slots 1 and 3 appear as Memory #1 and Memory #2.
                        HDDElement elmMem = new HDDElement((string)Application.Current.FindResource("MySystem_Memory") + " #" + MemCount, Convert4LED(color));
                        SP_Mem.Children.Add(elmMem);
                        MemCount += 1;
                        // This decoding never yields 2, so only color 3 (Red) raises the memory
                        // suggestion.
                        if (color > 1) { MemSuggestion.Visibility = Visibility.Visible; MemSuggestionItemsControl.Visibility = Visibility.Visible; }
                    }
                }
            }
            // Dimmed whenever no slot was shown, including when resvalue was non-zero.
            if (SP_Mem.Children.Count == 0) { SP_allMem.Opacity = 0.3; }
            else
            { SP_allMem.Opacity = 1; }
            #region HDD
            // Drive rows are built here only in the new mode. In the old mode SP_HDD keeps what
            // HDDListRefresh last built, because clearSP does not empty it.
            if (isSupportNewHWMFunc)
            {
                // False reads LED bit patterns for the HDD and NvME keys. True lists up to six ini
                // drive entries by their Pass or Warning status text.
                bool AdsDisable = writeIni.GetLogIsSMART();

                string str_Name = "", str_Type = "", str_HDDSN = "";
                if (!AdsDisable)
                {
                    writeIni.GetLogIni(HDDLED, ref count, ref resvalue, ref ledvalue);
                    byte_ledvalue = BitConverter.GetBytes(ledvalue);
                    // HddCount is the next 1-based ini drive entry to try and carries over across
                    // both byte loops, so each lit slot takes the next entry whose name is not
                    // "NULL".
                    int HddCount = 1;
                    if (resvalue == 0)
                    {
                        // Same two-bit decoding as memory, over the four slots in byte 0.
                        for (int i = 1; i <= 8; i += 2)
                        {
                            int yellow = (byte_ledvalue[0] & (1 << (i - 1)));
                            int red = (byte_ledvalue[0] & (1 << i));
                            int color;

                            if (yellow == 0 && red >= 1){
                                color = 1;
                            }
                            else if (yellow >= 1 && red >= 1){
                                color = 3;
                            }
                            else{
                                color = 0;
                            }

                            if (color != 0)
                            {
                                // Reads entry names from HddCount upward, skipping "NULL" ones,
                                // and leaves HddCount one past the entry taken. Example: entry 1
                                // is "NULL" and entry 2 has a model name; both are read, HddCount
                                // ends at 3, and the fields of entry 2 are used.
                                do
                                {
                                    writeIni.GetHDDfromIni(ref str_Name, HddCount, 0);
                                    HddCount++;
                                } while (HddCount <= 20 && str_Name == "NULL");

                                // Once HddCount passes 20 the scan stops, and break ends this slot
                                // loop without rows for any remaining slots.
                                if (HddCount > 20) break;

                                // Field 3 of the chosen entry goes into str_Type and field 1 is
                                // its serial. The label is the parsed name, two spaces, then
                                // str_Type, e.g. "Name  512GB".
                                writeIni.GetHDDfromIni(ref str_Type, (HddCount - 1), 3); //write Capacity at here.
                                writeIni.GetHDDfromIni(ref str_HDDSN, (HddCount - 1), 1); //write HDDSN at here.
                                Log.i("[HWMonitorPlugin] Harddisk name from BIOS:" + str_Name);
                                Log.i("[HWMonitorPlugin] Harddisk sn from BIOS:" + str_HDDSN);

                                HDDElement elmHDD_ide0_C;
                                string str_rapid = "";
                                //Check OS from S Mode. Acceleration only available with ODD.
                                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                                {
                                    str_rapid = ParseOptaneType(str_HDDSN, str_Name);
                                }
                                Log.i("[HWMonitorPlugin] " + str_rapid);

                                //Rename the HDD name from Manufacture
                                if (str_rapid != "")
                                {
                                    // A non-empty ParseOptaneType result only selects this
                                    // variant; the suffix text itself comes from the
                                    // MUI_OptaneAccelerated resource.
                                    elmHDD_ide0_C = new HDDElement(Parse_HDD_name(str_Name) + "  " + str_Type + "(" + (string)Application.Current.FindResource("MUI_OptaneAccelerated") + ")", Convert4LED(color));
                                }
                                else
                                {
                                    elmHDD_ide0_C = new HDDElement(Parse_HDD_name(str_Name) + "  " + str_Type, Convert4LED(color));

                                }
                                SP_HDD.Children.Add(elmHDD_ide0_C);
                                // Only color 3 passes this test, showing the drive suggestion
                                // button and its list.
                                if (color > 1)
                                {
                                    HDDSuggestion.Visibility = Visibility.Visible; HDDSuggestionItemsControl.Visibility = Visibility.Visible;
                                }

                            }
                        }

                        // Byte 1 adds two more slots from its low four bits (pairs 0-1 and 2-3),
                        // decoded the same way and continuing from the current HddCount.
                        for (int i = 1; i <= 4; i += 2)
                        {
                            int yellow = (byte_ledvalue[1] & (1 << (i - 1)));
                            int red = (byte_ledvalue[1] & (1 << i));
                            int color;

                            if (yellow == 0 && red >= 1){
                                color = 1;
                            }
                            else if (yellow >= 1 && red >= 1){
                                color = 3;
                            }
                            else{
                                color = 0;
                            }

                            if (color != 0)
                            {
                                do
                                {
                                    writeIni.GetHDDfromIni(ref str_Name, HddCount, 0);
                                    HddCount++;
                                } while (HddCount <= 20 && str_Name == "NULL");
                                // As in the first loop, passing entry 20 ends this loop.
                                if (HddCount > 20) break;

                                writeIni.GetHDDfromIni(ref str_Type, (HddCount - 1), 3); //write Capacity at here.
                                Log.i("[HWMonitorPlugin] Harddisk name from BIOS::" + str_Name);
                                Log.i("[HWMonitorPlugin] Harddisk sn from BIOS:" + str_HDDSN);

                                HDDElement elmHDD_ide0_C;
                                string str_rapid="";
                                //Check OS from S Mode. Acceleration only available with ODD.
                                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                                {
                                    str_rapid = ParseOptaneType(str_HDDSN, str_Name);
                                }
                                Log.i("[HWMonitorPlugin] " + str_rapid);

                                //Rename the HDD name from Manufacture
                                if (str_rapid != "")
                                {
                                    elmHDD_ide0_C = new HDDElement(Parse_HDD_name(str_Name) + "  " + str_Type + "(" + (string)Application.Current.FindResource("MUI_OptaneAccelerated") + ")", Convert4LED(color));
                                }
                                else
                                {
                                    elmHDD_ide0_C = new HDDElement(Parse_HDD_name(str_Name) + "  " + str_Type, Convert4LED(color));

                                }
                                SP_HDD.Children.Add(elmHDD_ide0_C);
                                if (color > 1)
                                {
                                    HDDSuggestion.Visibility = Visibility.Visible; HDDSuggestionItemsControl.Visibility = Visibility.Visible;
                                }

                            }
                        }
                    }
 

                    //add NvMe hdd information
                    str_Name = "";
                    str_Type = "";
                    str_HDDSN = "";
                    // NvME drives use their own LED key and their own entry list read through
                    // GetSSDfromIni, with SSDCount starting again at 1. Their rows join the HDD
                    // rows in SP_HDD.
                    writeIni.GetLogIni(NvMELED, ref count, ref resvalue, ref ledvalue);
                    byte_ledvalue = BitConverter.GetBytes(ledvalue);
                    int SSDCount = 1;
                    if (resvalue == 0)
                    {
                        // Four slots in byte 0 with the same two-bit decoding and the same
                        // "NULL"-skipping entry scan, capped at 20.
                        for (int i = 1; i <= 8; i += 2)
                        {
                            int yellow = (byte_ledvalue[0] & (1 << (i - 1)));
                            int red = (byte_ledvalue[0] & (1 << i));
                            int color;

                            if (yellow == 0 && red >= 1){
                                color = 1;
                            }
                            else if (yellow >= 1 && red >= 1){
                                color = 3;
                            }
                            else{
                                color = 0;
                            }

                            if (color != 0)
                            {
                                do
                                {
                                    writeIni.GetSSDfromIni(ref str_Name, SSDCount, 0);
                                    SSDCount++;
                                } while (SSDCount <= 20 && str_Name == "NULL");

                                if (SSDCount > 20) break;

                                writeIni.GetSSDfromIni(ref str_Type, (SSDCount - 1), 3); //write Capacity at here.
                                Log.i("[HWMonitorPlugin] Harddisk name from BIOS:" + str_Name);
                                Log.i("[HWMonitorPlugin] Harddisk sn from BIOS:" + str_HDDSN);

                                HDDElement elmHDD_ide0_C;
                                string str_rapid = "";
                                //Check OS from S Mode. Acceleration only available with ODD.
                                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                                {
                                    str_rapid = ParseOptaneType(str_HDDSN, str_Name);
                                }
                                Log.i("[HWMonitorPlugin] " + str_rapid);
                                //Rename the HDD name from Manufacture
                                if (str_rapid != "")
                                {
                                    elmHDD_ide0_C = new HDDElement(Parse_HDD_name(str_Name) + "  " + str_Type + "(" + (string)Application.Current.FindResource("MUI_OptaneAccelerated") + ")", Convert4LED(color));
                                }
                                else
                                {
                                    elmHDD_ide0_C = new HDDElement(Parse_HDD_name(str_Name) + "  " + str_Type, Convert4LED(color));

                                }
                                SP_HDD.Children.Add(elmHDD_ide0_C);
                                if (color > 1)
                                {
                                    HDDSuggestion.Visibility = Visibility.Visible; HDDSuggestionItemsControl.Visibility = Visibility.Visible;
                                }

                            }
                        }

                    }

                } else
                {
                    // Status mode checks entries 1 to 6 directly. An entry gets a row only if both
                    // its name (field 0) and its status (field 2) can be read.
                    for (int i = 1; i <= 6; i++)
                    {
                        string disk_name = "";
                        if (writeIni.GetHDDfromIni(ref disk_name, i, 0))
                        {
                            string status = "";
                            if (writeIni.GetHDDfromIni(ref status, i, 2))
                            {
                                writeIni.GetHDDfromIni(ref str_Type, (i), 3); //write Capacity at here.
                                Log.i("[HWMonitorPlugin] Harddisk name from BIOS:" + disk_name);
                                Log.i("[HWMonitorPlugin] Harddisk sn from BIOS:" + str_HDDSN);

                                HDDElement elmHDD_ide0_C;
                                string str_rapid = "";
                                //Check OS from S Mode. Acceleration only available with ODD.
                                if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                                {
                                    str_rapid = ParseOptaneType(str_HDDSN, disk_name);
                                }
                                Log.i("[HWMonitorPlugin] " + str_rapid);
                                //Rename the HDD name from Manufacture
                                if (str_rapid != "")
                                {
                                    elmHDD_ide0_C = new HDDElement(Parse_HDD_name(disk_name) + "  " + str_Type + "(" + (string)Application.Current.FindResource("MUI_OptaneAccelerated") + ")", Convert4LED(status));
                                }
                                else
                                {
                                    elmHDD_ide0_C = new HDDElement(Parse_HDD_name(disk_name) + "  " + str_Type, Convert4LED(status));

                                }
                                // Only the exact text "Warning" raises the drive suggestion; it is
                                // also the only status Convert4LED turns Red.
                                if (status == "Warning")
                                {
                                    HDDSuggestion.Visibility = Visibility.Visible;
                                    HDDSuggestionItemsControl.Visibility = Visibility.Visible;
                                }
                                SP_HDD.Children.Add(elmHDD_ide0_C);
                            }
                        }
                    }
                }

                // With no drive rows the section dims and the SMART checkbox is disabled; any row
                // enables it again.
                if (SP_HDD.Children.Count == 0) {
                    SP_allHDD.Opacity = 0.3;
                    SMART_checkbox.IsEnabled = false;
                }
                else
                {
                    SP_allHDD.Opacity = 1;
                    SMART_checkbox.IsEnabled = true;
                }

            }
            #endregion HDD
        }

        //BIOS Event
        void _watch_Changed(object sender, FileSystemEventArgs e) {
            //Refresh BIOS Data
            this.Dispatcher.BeginInvoke((Action)(() => {
                // Changed can fire more than once for a single write, and each event queues a full
                // HWInfoRefresh. The dispatcher runs it on the thread that owns the controls.
                HWInfoRefresh();
            }));
        }

        /// <summary>
        /// Returns a non-empty string only when all three hold: some drive in the ACCADSManager
        /// list has type OPTANE or OPTANE_SSD; no listed drive has serial HDDSN; and a listed drive
        /// of those types has a parsed, lower-cased name beginning with the parsed, lower-cased
        /// HDDName. Otherwise it returns an empty string, and callers only test for emptiness.
        /// </summary>
        private string ParseOptaneType(string HDDSN, string HDDName) {
            string ret = "";
            bool isOptane = false;

            {
                List<HDDDeviceInfo> devices = ACCADSManager._Instance.GetCurrentDrive_detail();

                //find whether device is Optane 
                foreach (HDDDeviceInfo device in devices) {
                    if (device._DeviceType.ToString() == "OPTANE" || device._DeviceType.ToString() == "OPTANE_SSD") {
                        isOptane = true;
                        break;
                    }
                }
                Log.i("[HWMonitorPlugin] StorageStatus_From_ADS has Optane disk? " + isOptane);
                if (isOptane) {
                    //find whether HDDSN in ADS page
                    bool find_HDDSN = false;
                    foreach (HDDDeviceInfo device in devices) {
                        // A serial match with any listed drive, of any type, ends the check with
                        // an empty result.
                        if (device._HDDSN.ToString().Equals(HDDSN)) { 
                            find_HDDSN = true;
                            break; }//there are same HDD
                    }
                    Log.i("[HWMonitorPlugin] find_HDDSN: " + find_HDDSN);
                    if (!find_HDDSN) {
                        foreach (HDDDeviceInfo device in devices) {
                            string deviceName = Parse_HDD_name(device._HDDName).ToLower();
                            string BIOSName = Parse_HDD_name(HDDName).ToLower();
                            Log.i("[HWMonitorPlugin] ADS_HDD:" + deviceName);
                            Log.i("[HWMonitorPlugin] BIOS_HDD:" + BIOSName);
                            //Is disk name the same? then is type Optane?
                            bool contains = deviceName.Contains(BIOSName);
                            int index = -1;
                            if (contains)
                                index = deviceName.IndexOf(BIOSName);
                            if (index == 0 && (device._DeviceType.ToString() == "OPTANE" || device._DeviceType.ToString() == "OPTANE_SSD")) {
                                Log.i("[HWMonitorPlugin] " + HDDName + " is OPTANE");
                                ret = "Accelerated by Optane";
                                break;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Empties the panels before a rebuild so rows are not duplicated. SP_HDD is cleared only
        /// in the new mode, because in the old mode HDDListRefresh clears and refills it itself.
        /// </summary>
        private void clearSP() {
            SP_Fan.Children.Clear();
            SP_Temp.Children.Clear();
            SP_Mem.Children.Clear();
            if(isSupportNewHWMFunc)
                SP_HDD.Children.Clear();

        }

        /// <summary>
        /// When Ads is refresh it will create driverevent.
        /// Then call HDD setting again.
        /// </summary>
        private void ACCADSmanager_DriveInitailFinishHandler(List<HDDDeviceInfo> devices) {
            // Both actions go to the dispatcher in this order at the same priority, so the list is
            // rebuilt on the UI thread before the loading animation is hidden.
            Log.i("[HWMonitorPlugin][ListRefresh] DriveInitailFinishEvent(List<HDDDeviceInfo> devices)");
            this.Dispatcher.BeginInvoke((Action)(() => {
                HDDListRefresh();
            }));
            this.Dispatcher.BeginInvoke((Action)(() => { grAnimation.Visibility = System.Windows.Visibility.Hidden; }));
        }

        /// <summary>
        /// Same handling as the initial-finish event: rebuild the drive list, then hide the
        /// animation, both on the UI thread.
        /// </summary>
        private void ACCADSmanager_Instance_DriveEventHandler(List<HDDDeviceInfo> devices) {
            Log.i("[HWMonitorPlugin][ListRefresh] DriveChangeEvent(List<HDDDeviceInfo> devices)");
            this.Dispatcher.BeginInvoke((Action)(() => {
                HDDListRefresh();
            }));
            this.Dispatcher.BeginInvoke((Action)(() => { grAnimation.Visibility = System.Windows.Visibility.Hidden; }));
        }

        /// <summary>
        /// Returns false and leaves SP_HDD untouched when ACCADSManager reports no drives.
        /// Otherwise it clears SP_HDD, rebuilds it with the same LED or status decoding as
        /// HWInfoRefresh, and returns true. Unlike HWInfoRefresh it reads no NvME entries, and its
        /// entry scan also skips drives that ACCADSManager already lists.
        /// </summary>
        bool HDDListRefresh() {
            bool AdsDisable = writeIni.GetLogIsSMART();

            String  str_Name="", str_Type="", str_HDDSN="";

            Boolean find_HDDSN = false;
            int count = 0; long resvalue = 0, ledvalue = 0;
            byte[] byte_ledvalue;

            #region HDD_Status_List
            List<HDDDeviceInfo> devices = ACCADSManager._Instance.GetCurrentDrive_detail();
            if (devices.Count == 0) return false;
            #endregion
            
            SP_HDD.Children.Clear();
            if (!AdsDisable)
            {
                writeIni.GetLogIni(HDDLED, ref count, ref resvalue, ref ledvalue);
                byte_ledvalue = BitConverter.GetBytes(ledvalue);
                int HddCount = 1;
                if (resvalue == 0)
                {
                    for (int i = 1; i <= 8; i += 2)
                    {
                        int yellow = (byte_ledvalue[0] & (1 << (i - 1)));
                        int red = (byte_ledvalue[0] & (1 << i));
                        int color;

                        if (yellow == 0 && red >= 1)
                        {
                            color = 1;
                        }
                        else if (yellow >= 1 && red >= 1)
                        {
                            color = 3;
                        }
                        else
                        {
                            color = 0;
                        }

                        if (color != 0)
                        {
                            // Because | binds tighter than &&, the loop runs while HddCount <= 20
                            // and the name is "NULL" or find_HDDSN is set. find_HDDSN is set when
                            // the entry's trimmed serial equals a listed drive's trimmed serial
                            // and that drive is an HDD, SSD, NvME, OPTANE or OPTANE_SSD. Example:
                            // entry 1 matches a listed SSD and entry 2 matches nothing, so the row
                            // uses entry 2 and HddCount ends at 3.
                            do
                            {
                                find_HDDSN = false;
                                writeIni.GetHDDfromIni(ref str_Name, HddCount, 0);
                                writeIni.GetHDDfromIni(ref str_HDDSN, HddCount, 1);
                                HddCount++;
                                foreach (HDDDeviceInfo device in devices) {
                                    Log.i("[QuateLin_HWHealth] Disk Name: " + str_Name + " and INI_SN: " + str_HDDSN + " and ADS_SN: " + device._HDDSN);
                                    if (str_HDDSN.Trim() == device._HDDSN.Trim())
                                    {
                                        if (device._DeviceType == Alririo.CareCenter.HDDType.DriveType.HDD || device._DeviceType == Alririo.CareCenter.HDDType.DriveType.SSD || device._DeviceType == Alririo.CareCenter.HDDType.DriveType.NvME || device._DeviceType == Alririo.CareCenter.HDDType.DriveType.OPTANE || device._DeviceType == Alririo.CareCenter.HDDType.DriveType.OPTANE_SSD)
                                        {
                                            find_HDDSN = true;
                                            break;
                                        }
                                    }
                                }
                            } while (HddCount <= 20 && str_Name == "NULL" | find_HDDSN);

                            // Passing entry 20 ends this slot loop, leaving the rows built so far.
                            if (HddCount > 20) break;

                            writeIni.GetHDDfromIni(ref str_Type, (HddCount - 1), 3); //write Capacity at here.
                            Log.i("[HWMonitorPlugin] Harddisk name from BIOS:" + str_Name);
                            Log.i("[HWMonitorPlugin] Harddisk sn from BIOS:" + str_HDDSN);


                            HDDElement elmHDD_ide0_C;

                            //Rename the HDD name from Manufacture
                            string str_rapidResponse = "";
                            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                            {
                                str_rapidResponse = ParseOptaneType(str_HDDSN, str_Name);
                            }
                            Log.i("[HWMonitorPlugin] " + str_rapidResponse);
                            if (str_rapidResponse != "")
                            {
                                elmHDD_ide0_C = new HDDElement(Parse_HDD_name(str_Name) + "  " + str_Type + "(" + (string)Application.Current.FindResource("MUI_OptaneAccelerated") + ")", Convert4LED(color));
                            }
                            else
                            {
                                elmHDD_ide0_C = new HDDElement(Parse_HDD_name(str_Name) + "  " + str_Type, Convert4LED(color));

                            }

                            SP_HDD.Children.Add(elmHDD_ide0_C);
                            if (color > 1)
                            {
                                HDDSuggestion.Visibility = Visibility.Visible; HDDSuggestionItemsControl.Visibility = Visibility.Visible;
                            }
                        }

                    }
                    // Two more slots from the low four bits of byte 1, continuing from the current
                    // HddCount.
                    for (int i = 1; i <= 4; i += 2)
                    {
                        int yellow = (byte_ledvalue[1] & (1 << (i - 1)));
                        int red = (byte_ledvalue[1] & (1 << i));
                        int color;

                        if (yellow == 0 && red >= 1)
                        {
                            color = 1;
                        }
                        else if (yellow >= 1 && red >= 1)
                        {
                            color = 3;
                        }
                        else
                        {
                            color = 0;
                        }

                        if (color != 0)
                        {
                            // Same scan as the first loop: it skips entries named "NULL" and
                            // entries whose serial matches a listed drive of one of the drive
                            // types.
                            do
                            {
                                find_HDDSN = false;
                                writeIni.GetHDDfromIni(ref str_Name, HddCount, 0);
                                writeIni.GetHDDfromIni(ref str_HDDSN, HddCount, 1);
                                HddCount++;
                                foreach (HDDDeviceInfo device in devices) {
                                    Log.i("[QuateLin_HWHealth] Disk Name: " + str_Name + " and INI_SN: " + str_HDDSN + " and ADS_SN: " + device._HDDSN);
                                    if (str_HDDSN.Trim() == device._HDDSN.Trim())
                                    {
                                        if (device._DeviceType == Alririo.CareCenter.HDDType.DriveType.HDD || device._DeviceType == Alririo.CareCenter.HDDType.DriveType.SSD || device._DeviceType == Alririo.CareCenter.HDDType.DriveType.NvME || device._DeviceType == Alririo.CareCenter.HDDType.DriveType.OPTANE || device._DeviceType == Alririo.CareCenter.HDDType.DriveType.OPTANE_SSD)
                                        {
                                            find_HDDSN = true;
                                            break;
                                        }
                                    }
                                }
                            } while (HddCount <= 20 && str_Name == "NULL" | find_HDDSN);
                            if (HddCount > 20) break;

                            writeIni.GetHDDfromIni(ref str_Type, (HddCount - 1), 3); //write Capacity at here.
                            Log.i("[HWMonitorPlugin] Harddisk name from BIOS:" + str_Name);
                            Log.i("[HWMonitorPlugin] Harddisk sn from BIOS:" + str_HDDSN);

                            HDDElement elmHDD_ide0_C;

                            //Rename the HDD name from Manufacture
                            string str_rapidResponse = "";
                            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                            {
                                str_rapidResponse = ParseOptaneType(str_HDDSN, str_Name);
                            }
                            Log.i("[HWMonitorPlugin] " + str_rapidResponse);
                            if (str_rapidResponse != "")
                            {
                                elmHDD_ide0_C = new HDDElement(Parse_HDD_name(str_Name) + "  " + str_Type + "(" + (string)Application.Current.FindResource("MUI_OptaneAccelerated") + ")", Convert4LED(color));
                            }
                            else
                            {
                                elmHDD_ide0_C = new HDDElement(Parse_HDD_name(str_Name) + "  " + str_Type, Convert4LED(color));

                            }
                            SP_HDD.Children.Add(elmHDD_ide0_C);
                            if (color > 1)
                            {
                                HDDSuggestion.Visibility = Visibility.Visible; HDDSuggestionItemsControl.Visibility = Visibility.Visible;
                            }
                        }

                    }
                }
            } else
            {
                // Status mode, identical to the one in HWInfoRefresh: entries 1 to 6, each shown
                // only when its name and status fields can be read.
                for (int i = 1; i <= 6; i++)
                {
                    string disk_name = "";
                    if (writeIni.GetHDDfromIni(ref disk_name, i, 0))
                    {
                        string status = "";
                        if (writeIni.GetHDDfromIni(ref status, i, 2))
                        {
                            writeIni.GetHDDfromIni(ref str_Type, (i), 3); //write Capacity at here.
                            Log.i("[HWMonitorPlugin] Harddisk name from BIOS:" + disk_name);
                            Log.i("[HWMonitorPlugin] Harddisk sn from BIOS:" + str_HDDSN);

                            HDDElement elmHDD_ide0_C;
                            string str_rapid = "";
                            //Check OS from S Mode. Acceleration only available with ODD.
                            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                            {
                                str_rapid = ParseOptaneType(str_HDDSN, disk_name);
                            }
                            Log.i("[HWMonitorPlugin] " + str_rapid);
                            //Rename the HDD name from Manufacture
                            if (str_rapid != "")
                            {
                                elmHDD_ide0_C = new HDDElement(Parse_HDD_name(disk_name) + "  " + str_Type + "(" + (string)Application.Current.FindResource("MUI_OptaneAccelerated") + ")", Convert4LED(status));
                            }
                            else
                            {
                                elmHDD_ide0_C = new HDDElement(Parse_HDD_name(disk_name) + "  " + str_Type, Convert4LED(status));

                            }
                            if (status == "Warning")
                            {
                                HDDSuggestion.Visibility = Visibility.Visible;
                                HDDSuggestionItemsControl.Visibility = Visibility.Visible;
                            }
                            SP_HDD.Children.Add(elmHDD_ide0_C);
                        }
                    }
                }
            }

            // Same rule as in HWInfoRefresh: no rows dims the section and disables the SMART
            // checkbox.
            if (SP_HDD.Children.Count == 0) {
                SP_allHDD.Opacity = 0.3;
                SMART_checkbox.IsEnabled = false;
            }
            else
            {
                SP_allHDD.Opacity = 1;
                SMART_checkbox.IsEnabled = true;
            }
            return true;
        }

        void SmartHDD_Evt(object sender, EventArgs e) {
        }

        /// <summary>
        /// 0 -> Off, 1 -> Green , 2 -> Orange , 3 -> Red
        /// </summary>
        /// <param name="output"></param>
        /// <returns></returns>
        _4LED Convert4LED(long output) {
            // Any value outside 0 to 3, such as 4 or -1, falls through to Off.
            switch (output) {
                case 0:
                    return _4LED.Off;
                case 1:
                    return _4LED.Green;
                case 2:
                    return _4LED.Orange;
                case 3:
                    return _4LED.Red;
                default:
                    return _4LED.Off;
            }
        }

        /// <summary>
        /// Under PET request , replace Color to status.
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        _4LED Convert4LED(string res) {
            // Exact, case-sensitive match. There is no Orange here, and any other text, including
            // "pass", gives Off.
            switch (res) {
                case "Pass":
                    return _4LED.Green;
                case "Warning":
                    return _4LED.Red;
                default:
                    return _4LED.Off;
            }
        }

        /// <summary>
        /// Matches the checkbox style to the new state and stores 1 or 0 as SMARTtest, the value
        /// HWInfoRefresh reads back to restore the box.
        /// </summary>
        private void checkBox_checked(object sender, RoutedEventArgs e) {
            bool ischecked =  ((CheckBox)sender).IsChecked.Value;


            if (ischecked == false)
            { SMART_checkbox.Style = ((Style)Application.Current.FindResource("BrandCheckBox_unChecked")); }
            else
            { SMART_checkbox.Style = ((Style)Application.Current.FindResource("BrandCheckBox_Checked")); }

            int checked4REG = ischecked ? 1 : 0;

            MDH.UpdateValue("HWMonitor_Smart", "SMARTtest", checked4REG, MonitorEnums.RegistryValueType.toInteger);
        }

        /// <summary>
        /// Fan and memory share MUI_HW_MONITOR_SUGGESTION_1, temperature uses 2 and drives use 3.
        /// Each handler reports the clicked section through GA.Inst, then sets both message fields
        /// before showMsgBox reads them.
        /// </summary>
        private void FanSuggestion_Click(object sender, RoutedEventArgs e)
        {
            GA.Inst.ga_name.SendData(GADefine.ActionName.SYSTEMCHECK, GADefine.ActionValue.SYSTEM_CHECK_DETAIL_CLICK, "Fan");//Detail_Sub1
            msgTitle = (string)Application.Current.FindResource("SystemCheckupSuggest");
            msgDescription = (string)Application.Current.FindResource("MUI_HW_MONITOR_SUGGESTION_1");
            showMsgBox();
        }
        private void TempSuggestion_Click(object sender, RoutedEventArgs e)
        {
            GA.Inst.ga_name.SendData(GADefine.ActionName.SYSTEMCHECK, GADefine.ActionValue.SYSTEM_CHECK_DETAIL_CLICK, "Temperature");//Detail_Sub1
            msgTitle = (string)Application.Current.FindResource("SystemCheckupSuggest");
            msgDescription = (string)Application.Current.FindResource("MUI_HW_MONITOR_SUGGESTION_2");
            showMsgBox();
        }
        private void MemSuggestion_Click(object sender, RoutedEventArgs e)
        {
            GA.Inst.ga_name.SendData(GADefine.ActionName.SYSTEMCHECK, GADefine.ActionValue.SYSTEM_CHECK_DETAIL_CLICK, "Memory");//Detail_Sub1
            msgTitle = (string)Application.Current.FindResource("SystemCheckupSuggest");
            msgDescription = (string)Application.Current.FindResource("MUI_HW_MONITOR_SUGGESTION_1");
            showMsgBox();
        }
        private void HDDSuggestion_Click(object sender, RoutedEventArgs e)
        {
            GA.Inst.ga_name.SendData(GADefine.ActionName.SYSTEMCHECK, GADefine.ActionValue.SYSTEM_CHECK_DETAIL_CLICK, "HDD");//Detail_Sub1
            msgTitle = (string)Application.Current.FindResource("SystemCheckupSuggest");
            msgDescription = (string)Application.Current.FindResource("MUI_HW_MONITOR_SUGGESTION_3");
            showMsgBox();
        }
        /// <summary>
        /// Shows a type S dialog with whatever title and description were stored last, plus an
        /// MUI_OK button.
        /// </summary>
        private void showMsgBox()
        {
            arg msgArg = new arg(msgTitle, msgDescription, (string)Application.Current.FindResource("MUI_OK"));
            Alririo.CareCenter.ACCUIElements.Dialog.Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.S, msgArg);
        }

        /// <summary>
        /// Same dialog path, titled with MUI_HardwareHealthIndicator and described by
        /// MUI_HW_MONITOR_HOW_IT_WORKS.
        /// </summary>
        private void btn_HowItWork_Click(object sender, RoutedEventArgs e)
        {
            msgTitle = (string)Application.Current.FindResource("MUI_HardwareHealthIndicator");
            msgDescription = (string)Application.Current.FindResource("MUI_HW_MONITOR_HOW_IT_WORKS");
            showMsgBox();
        }
    }
}
