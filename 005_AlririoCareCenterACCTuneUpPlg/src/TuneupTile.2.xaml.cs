/*
 * A user control that shows the system drive's free space, how much of it is used, a processing
 * indicator and an animated speed pin. The constructor loads a style dictionary chosen by DPI and
 * brand, reads its display strings, and queues the drive query on the thread pool. The worker
 * records its thread so Release can stop it, then pushes the results to the UI thread with
 * Dispatcher.Invoke. The processing indicator and the speed pin are also marshalled through the
 * dispatcher, so they can be called from any thread.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using Alririo.CareCenter.ACCUIElements;

using LogDebug;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// TuneupTile.xaml
    /// </summary>
    public partial class TuneupTile : UserControl
    {
        private static String NAME = "[TuneupTile] ";
        private delegate void SpeedPinAnimationDelegate(TuneupSpeedPinAnimationEventArgs e);
        public TuneUpProgressEventHandler m_pTuneUpProgressEvent = null;
        /// <summary>
        /// Holds the pool thread only while the drive query runs and is cleared to null when it
        /// finishes or fails; Release hands it to StopThread with 1000.
        /// </summary>
        public Thread m_thdTuneupTileInitial = null;
        private SpeedPinAnimationDelegate _pSpeedPinAnimationDelegate;
        private string _strMUISystemDrive = string.Empty;
        /// <summary>
        /// Constructor
        /// </summary>
        public TuneupTile()
        {
            InitializeComponent();
            LoadResource();
            InitialMUIString();
            // Used by UpdateStartupPerfSpeed to run SpeedPinAnimation on the UI thread.
            _pSpeedPinAnimationDelegate = new SpeedPinAnimationDelegate(SpeedPinAnimation);
            ListDisk();
        }

        public void Release()
        {
            try
            {
                TuneupUtility.Instance.StopThread(m_thdTuneupTileInitial, NAME, 1000);
            }
            catch (Exception e)
            {
                LogDebug.Log.w(NAME + "[Release] can't release completely.", e);
            }
        }

        private void LoadResource()
        {
            string _themeName = string.Empty;
            int _dpi = 96;
            string _branding = "Alririo";
            ResourceDictionary rdCurrent = new ResourceDictionary();
            // The style file name is built from the brand with spaces removed, plus the DPI. For
            // example, brand "Alririo" at 120 gives AlririoStyle_120.xaml.
            _dpi = CheckEnvironment.Instance.DPI;
            _branding = CheckEnvironment.Instance.Brand.Replace(" ", "");
            try
            {
                // If building or loading the brand/DPI style throws, the fallback is the 96 DPI
                // Alririo style, and the failure is logged.
                rdCurrent.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/" + _branding + "Style_" + _dpi + ".xaml");
            }
            catch (Exception e)
            {
                rdCurrent.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/AlririoStyle_96.xaml");
                LogDebug.Log.e("[LoadResource] Exception when Load Style:" + _branding + "Style_" + _dpi + ".xaml", e);
            }

            //Remove current dictionary and reload resource
            if (Resources.MergedDictionaries.Count > 0)
            {
                Resources.MergedDictionaries.Clear();
            }
            if (rdCurrent != null)
            {
                Resources.MergedDictionaries.Add(rdCurrent);
            }
        }

        void InitialMUIString()
        {
            try
            {
                // The shared Drive string is filled only while it is empty, so the first control
                // to load sets it for every later one.
                if (MUIStringCommon.Instance.Drive == string.Empty)
                {
                    MUIStringCommon.Instance.Drive = Application.Current.Resources["MUI_Drive"] as string;
                }
                _strMUISystemDrive = Application.Current.Resources["Tuneup_SystemDrive"] as string;
            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[InitialMUIString] can't load MUI wording.", e);
            }
        }

        public void ListDisk()
        {
            // Runs on the thread pool so the drive query does not hold up the constructor or the
            // UI thread.
            System.Threading.ThreadPool.QueueUserWorkItem(ThreadTuneupTileInitial);
        }

        private void ThreadTuneupTileInitial(Object state)
        {
            try
            {
                // Recorded first so that Release can stop this worker while the drive query is
                // still running.
                m_thdTuneupTileInitial = Thread.CurrentThread;
                DriveInfo _pSystemDriveInfo = TuneupUtility.Instance.GetSystemDriveInfo();
                if (_pSystemDriveInfo != null)
                {
                    SizePresent fileSizeMP = TuneupUtility.Instance.ConvertSizePresent(_pSystemDriveInfo.TotalFreeSpace, 0);
                    TuneupUtility.Instance.DiskNameConvert(_pSystemDriveInfo.Name);
                    // Invoke waits until the UI thread has applied the text and bar value, and
                    // only then is the thread field cleared.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        tb_SystemDisk.Text = _pSystemDriveInfo.Name;
                        // The text becomes "Size Unit " or "Smaller Size Unit ", always ending
                        // with a space.
                        if (fileSizeMP.Smaller == string.Empty)
                        {
                            tb_FreeSize.Text = fileSizeMP.Size.ToString() + " " + fileSizeMP.Unit + " ";
                        }
                        else
                        {
                            tb_FreeSize.Text = fileSizeMP.Smaller + " " + fileSizeMP.Size.ToString() + " " + fileSizeMP.Unit + " ";
                        }
                        // Percentage used in long arithmetic, multiplying before dividing.
                        // Example: total 500 and free 125 gives 375 * 100 / 500 = 75. Any fraction
                        // is cut off, so 75.9 would show as 75.
                        pbar_Drive.Value = (_pSystemDriveInfo.TotalSize - _pSystemDriveInfo.TotalFreeSpace) * 100 / _pSystemDriveInfo.TotalSize;
                    }
                    ));
                }
                m_thdTuneupTileInitial = null;
            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[m_thdTuneupTileInitial] can't get disk info.", e);
                m_thdTuneupTileInitial = null;
            }
        }

        /// <summary>
        /// Builds a vertical panel holding a centred row of drive name and usage bar, with a
        /// right-aligned text block under it whose text is never set here.
        /// </summary>
        private StackPanel CreateDiskInfo(DriveInfo driveInfo)
        {
            //App principal
            StackPanel stpN1 = new StackPanel();
            stpN1.Orientation = Orientation.Vertical;
            stpN1.Margin = new Thickness(10, 10, 10, 0);

            StackPanel stp = new StackPanel();
            stp.Orientation = Orientation.Horizontal;
            stp.HorizontalAlignment = HorizontalAlignment.Center;

            //Disk name such as "C:","D:"...
            TextBlock tb_drive = new TextBlock();
            tb_drive.Text = driveInfo.Name;
            tb_drive.Margin = new Thickness(0, 0, 10, 0);
            tb_drive.Foreground = Brushes.White;


            //Progress bar that diplays disk share.
            ProgressBar bar = new ProgressBar();
            bar.Width = 150;
            bar.Height = 15;
            bar.Minimum = 0;
            bar.Maximum = 100;
            bar.Foreground = Brushes.Black;
            bar.Foreground = Brushes.White;
            bar.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 185, 185, 185));

            stp.Children.Add(tb_drive);
            stp.Children.Add(bar);

            //Display free spaces.
            TextBlock tb = new TextBlock();
            tb.Foreground = Brushes.White;
            tb.HorizontalAlignment = HorizontalAlignment.Right;
            // Same used-space percentage as the tile's main bar, with whole numbers only.
            bar.Value = (driveInfo.TotalSize - driveInfo.TotalFreeSpace) * 100 / driveInfo.TotalSize;

            stpN1.Children.Add(stp);
            stpN1.Children.Add(tb);
            return stpN1;
        }

        public void UpdateProcessing(Boolean en_Processing)
        {
            try
            {
                // Hidden keeps the indicator's layout space, so the tile does not reflow when
                // processing starts or stops.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (en_Processing)
                        img_Progressing.Visibility = Visibility.Visible;
                    else
                        img_Progressing.Visibility = Visibility.Hidden;
                }
                ));
            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[UpdateProcessing] Can't update process", e);
            }
        }

        public void UpdateStartupPerfSpeed(TuneupSpeedPinAnimationEventArgs e)
        {
            // Blocks the calling thread until the UI thread has started the animation.
            this.Dispatcher.Invoke(_pSpeedPinAnimationDelegate, new object[] { e });
        }

        /// <summary>
        /// 動畫顯示更新速度快慢
        /// </summary>
        /// <param name="e"></param>
        public void SpeedPinAnimation(TuneupSpeedPinAnimationEventArgs e)
        {
            // Only the To value is given, so the pin turns from wherever it is now. Example: a pin
            // at 30 degrees with Angle 90 and Duration 50 turns to 90 degrees over 50 ms, and a
            // new call replaces any turn still running.
            var duration = TimeSpan.FromMilliseconds(e.Duration);
            DoubleAnimation doubleanimation = new DoubleAnimation(e.Angle, duration);
            img_SpeedPin.RenderTransform.BeginAnimation(RotateTransform.AngleProperty, doubleanimation);

        }

    }
}
