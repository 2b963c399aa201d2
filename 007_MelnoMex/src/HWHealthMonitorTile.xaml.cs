/*
 * Shows a hardware health tile whose icons and label colours follow LED levels read from
 * HWStatus.ini. A FileSystemWatcher on that file reports changes on a background thread, and the
 * handler queues updateStatusImg on the UI dispatcher. updateStatusImg first calls loadStatus,
 * which fills the five level fields through ReadWriteIni.GetLogIni. Each level then becomes an
 * image file name through Status and a label colour through updateTextColor. The image path also
 * depends on the static Evr and DPI folders, which are computed once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LogDebug;
using System.IO;
using PelroRix;
using Alririo.CareCenter.ACCUtilities;
using System.Linq;

namespace MelnoMex
{
    /*
     HealthStatus 0=Good 1=Caution 2=Bad
     _3LED 0=off 1=green 2=red
     _4LED 0=off 1=green 2=orenge 3=red
    */
    public enum HealthStatus { Good = 0 , Warning = 1, Critical = 2 };
    public enum _3LED { Off = 0, Green = 1, Red = 2 };
    public enum _4LED { Off = 0 , Green = 1 , Orange = 2 , Red = 3 };
    /// <summary>
    /// HWHealthMonitorTile.xaml 的互動邏輯
    /// </summary>
    public partial class HWHealthMonitorTile : UserControl
    {
        private System.IO.FileSystemWatcher _watch = new System.IO.FileSystemWatcher();

        public HWHealthMonitorTile()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(HWHealthMonitorTile_Loaded);

            // The watcher looks only at this folder, and the filter limits it to the one file
            // name.
            _watch.Path = @"C:\ProgramData\Alririo\CareCenter";
            _watch.Filter = "HWStatus.ini";
            _watch.IncludeSubdirectories = false;
            _watch.EnableRaisingEvents = true;
            // Changed can fire from a background thread, so the handler must not touch controls
            // directly.
            _watch.Changed += Inst_InfoUpdateEvent;
        }

        private void Inst_InfoUpdateEvent(object sender, FileSystemEventArgs e)
        {
            // BeginInvoke queues the reload on the UI thread without blocking the watcher thread.
            // Several Changed events from one save each queue their own reload.
            this.Dispatcher.BeginInvoke(new Action(
               () =>
               {
                   updateStatusImg();
               }
           ));
        }

        /// <summary>
        /// FindResource throws if a key is missing, and the string cast fails if a resource is not
        /// a string. The first status draw happens only after the labels are set.
        /// </summary>
        private void HWHealthMonitorTile_Loaded(object sender, RoutedEventArgs e)
        {
            txtHealthMonitor.Text = (string)Application.Current.FindResource("MUI_HardwareHealthIndicator");
            txtTemp.Text = (string)Application.Current.FindResource("MUI_Temparature");
            txtFan.Text = (string)Application.Current.FindResource("MUI_Fan");
            txtMem.Text = (string)Application.Current.FindResource("MySystem_Memory");
            txtHdd.Text = (string)Application.Current.FindResource("t_HDD");

            updateStatusImg();
        }

        private void updateStatusImg()
        {
            // This must run before the URIs below are built, because they read the fields that
            // loadStatus sets.
            loadStatus();

            // Example: with Evr "ACC", DPI "96" and sMaster 2, the path is
            // /MelnoMex;component/Resource/Images/ACC/96/ic_status_caution.png. The four part
            // icons use the ic_status_light_ prefix instead.
            imgHealthMonitor.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + Evr + "/" + DPI + "/ic_status_"  + Status(sMaster) , UriKind.Relative));

            imgTemp.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + Evr + "/" + DPI + "/ic_status_light_" + Status(sTemLED), UriKind.Relative));
            updateTextColor(sTemLED , ref txtTemp);
            imgFan.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + Evr + "/" + DPI + "/ic_status_light_" + Status(sFanLED), UriKind.Relative));
            updateTextColor(sFanLED, ref txtFan);
            imgMem.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + Evr + "/" + DPI + "/ic_status_light_" + Status(sMemLED), UriKind.Relative));
            updateTextColor(sMemLED, ref txtMem);
            imgHdd.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + Evr + "/" + DPI + "/ic_status_light_" + Status(sHDDLED), UriKind.Relative));
            updateTextColor(sHDDLED, ref txtHdd);
        }

        /// <summary>
        /// These hold the levels from the latest read and are zeroed at the start of each
        /// loadStatus.
        /// </summary>
        private int sMaster = 0;
        private int sFanLED = 0;
        private int sTemLED = 0;
        private int sMemLED = 0;
        private int sHDDLED = 0;
        
        private void loadStatus()
        {
            sMaster = 0;
            sFanLED = 0;
            sTemLED = 0;
            sMemLED = 0;
            sHDDLED = 0;

            ReadWriteIni writeIni = new ReadWriteIni();
                
            int sysTmp = 0;
            int sysCPU = 0;
            // GetLogIni also returns two time values, but they are overwritten on every call and
            // never used.
            Int64 sTime1 = 0;
            Int64 sTime2 = 0;

            writeIni.GetLogIni(SysFANLED, ref sysTmp, ref sTime1, ref sTime2);
            writeIni.GetLogIni(CPUFanLED, ref sysCPU, ref sTime1, ref sTime2);
            // The worse of the system and CPU fan wins. For example, levels 1 and 3 give a fan
            // level of 3.
            sFanLED = Math.Max(sysTmp, sysCPU);
                        
            writeIni.GetLogIni(SystemTemFanLED, ref sysTmp, ref sTime1, ref sTime2);
            writeIni.GetLogIni(CPUTemFanLED, ref sysCPU, ref sTime1, ref sTime2);
            sTemLED = Math.Max(sysTmp, sysCPU);

            writeIni.GetLogIni(MemLED, ref sysTmp, ref sTime1, ref sTime2);
            sMemLED = sysTmp;

            writeIni.GetLogIni(HDDLED, ref sysTmp, ref sTime1, ref sTime2);
            // HDD and NvMe share one light, again keeping the higher of the two levels.
            writeIni.GetLogIni(NvMELED, ref sysCPU, ref sTime1, ref sTime2);

            sHDDLED = Math.Max(sysTmp, sysCPU);
            
            // The master level is the highest of the four lights. When all four are 0 it is raised
            // to 1, so the main icon shows good.png rather than unknown.png. For example, 1,2,0,3
            // gives 3 (bad.png), and 0,0,0,0 gives 1 (good.png).
            sMaster = new int[] { sFanLED, sTemLED, sMemLED, sHDDLED }.Max();
            if(sMaster == 0)
            {
                sMaster = 1;
            }
        }

        //Ini File
        private string SysFANLED = "System Fan LED";
        /// <summary>
        /// These section names are passed to GetLogIni as keys, so they must match the names in the
        /// file exactly, spelling included.
        /// </summary>
        private string CPUFanLED = "CPU Fan LED";
        private string SystemTemFanLED = "System Temperature LED";
        private string CPUTemFanLED = "CPU Temperature LED";
        private string MemLED = "Memery LED";
        private string HDDLED = "HDD LED";
        private string NvMELED = "NvME LED";

        //Tile Adavance Setting
        private static string DPI = (CommLib.UIDPI() > 144 ? "192" : CommLib.UIDPI().ToString());
        /// <summary>
        /// A model type of "Consumer" picks the ACC image set, and any other model type picks
        /// QuateLin.
        /// </summary>
        private static string Evr = (Alririo.CareCenter.ACCUtilities.CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer") ? "ACC" : "QuateLin";

        /// <summary>
        /// The mapping goes by number: 0 gives unknown, 1 good, 2 caution and 3 bad, matching the
        /// Off/Green/Orange/Red order of _4LED. Any other value also gives unknown.png.
        /// </summary>
        private string Status(int status) {
            switch (status)
            {
                case (int)HealthStatus.Good:
                    return "unknown.png";
                case (int)HealthStatus.Warning:
                    return "good.png";
                case (int)HealthStatus.Critical:
                    return "caution.png";
                case 3:
                    return "bad.png";
                default:
                    return "unknown.png";
            }
        }

        /// <summary>
        /// Level 0 gives #666666 and any other level gives #CCCCCC.
        /// </summary>
        private void updateTextColor(int status , ref TextBlock tb)
        {
            BrushConverter bc = new BrushConverter();
            if (status == 0)
            {
                tb.Foreground = (Brush)bc.ConvertFrom("#666666");
            }
            else
            {
                tb.Foreground = (Brush)bc.ConvertFrom("#CCCCCC");
            }
        }
    }
}
