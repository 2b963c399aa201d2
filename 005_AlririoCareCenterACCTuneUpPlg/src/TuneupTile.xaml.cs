/*
 * Shows the system drive's free space and usage on the tune-up tile, along with a processing
 * indicator and an animated speed pin. The constructor loads a brand- and DPI-specific style and
 * reads its wording. It then queues a thread-pool job that gathers drive figures off the UI thread
 * and writes them back through the Dispatcher. That job records its thread in a public field so
 * Release can stop it. The update methods marshal their work onto the UI thread with
 * Dispatcher.Invoke, so they can be called from any thread.
 */
namespace Alririo.CareCenter.ACCTuneUpPlg
{
    using LogDebug;
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using Alririo.CareCenter.ACCUIElements;
    using Alririo.CareCenter.ACCUtilities;

    /// <summary>
    /// A size split into number, unit and optional prefix text; when Smaller is not empty the tile
    /// shows it before the number.
    /// </summary>
    public class SizePresent
    {
        private string _strUnit;
        private double _dSize;
        private string _strSmaller;

        public SizePresent(double size = 0, string unit = "", string smaller = "")
        {
            _strUnit = unit;
            _dSize = size;
            _strSmaller = smaller;
        }

        public string Unit
        {
            get { return _strUnit; }
        }

        public string Smaller
        {
            get { return _strSmaller; }
        }

        public double Size
        {
            get { return _dSize; }
        }
    }

    /// <summary>
    /// Pairs a target string with a FontStyleApply value; both can be changed after construction.
    /// </summary>
    public class FontStyleApplyStructure
    {
        private string _strTarget = string.Empty;
        private FontStyleApply _enFontStyle;

        public FontStyleApplyStructure(string target, FontStyleApply fontstyle)
        {
            _strTarget = target;
            _enFontStyle = fontstyle;
        }

        public string Target
        {
            get { return _strTarget; }
            set { _strTarget = value; }
        }

        public FontStyleApply FontStyle
        {
            get { return _enFontStyle; }
            set { _enFontStyle = value; }
        }
    }

    /// <summary>
    /// Interaction logic for TuneupTile.xaml
    /// </summary>
    public partial class TuneupTile : UserControl
    {
        #region Declarations

        private string _strMUISystemDrive = string.Empty;
        private static string NAME = "[TuneupTile] ";
        private delegate void SpeedPinAnimationDelegate(TuneupSpeedPinAnimationEventArgs e);
        /// <summary>
        /// Built once in the constructor so UpdateStartupPerfSpeed can hand it to Dispatcher.Invoke
        /// with an argument.
        /// </summary>
        private SpeedPinAnimationDelegate _pSpeedPinAnimationDelegate;
        public TuneUpProgressEventHandler m_pTuneUpProgressEvent;

        /// <summary>
        /// The worker sets this to its own thread and clears it when it ends, so Release only finds
        /// a thread while the job is running.
        /// </summary>
        public Thread m_thdTuneupTileInitial;

        #endregion

        #region Constructor

        public TuneupTile()
        {
            this.InitializeComponent();
            LoadResource();
            InitialMUIString();

            _pSpeedPinAnimationDelegate = new SpeedPinAnimationDelegate(this.SpeedPinAnimation);
            // Called last, once the style, wording and delegate are ready.
            this.ListDisk();
        }

        #endregion

        #region Release Function

        /// <summary>
        /// Stopping the worker can fail; the failure is logged as a warning and not rethrown.
        /// </summary>
        public void Release()
        {
            try
            {
                TuneupUtility.Instance.StopThread(m_thdTuneupTileInitial, NAME);
            }
            catch (Exception ex)
            {
                Log.w(NAME + "[Release] can't release completely.", ex);
            }
        }

        #endregion

        #region Initial Style Resource

        /// <summary>
        /// Picks the style by brand, with spaces removed, and by DPI. For example, brand "Alririo"
        /// at 120 DPI loads AlririoStyle_120.xaml. Setting Source loads the file at once, so a
        /// missing file is caught here and the 96 DPI style is used instead.
        /// </summary>
        private void LoadResource()
        {
            int iDpi = 96;
            string strBrand = "Alririo";

            ResourceDictionary skin = new ResourceDictionary();

            iDpi = CheckEnvironment.Instance.DPI;
            strBrand = CheckEnvironment.Instance.Brand.Replace(" ", string.Empty);

            try
            {
                skin.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/" + strBrand + "Style_" + iDpi.ToString() + ".xaml");
            }
            catch (Exception ex)
            {
                skin.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/AlririoStyle_96.xaml");
                Log.e("[LoadResource] Exception when Load Style:" + strBrand + "Style_" + iDpi + ".xaml", ex);
            }

            // Clearing first means the merged list holds only this one style, even if it is loaded
            // again.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            if (skin != null)
            {
                this.Resources.MergedDictionaries.Add(skin);
            }
        }
        #endregion

        #region Initial MUI String

        private void InitialMUIString()
        {
            try
            {
                // The shared Drive wording is filled only while it is still empty, so the first
                // tile to load sets it and later tiles keep it.
                if (MUIStringCommon.Instance.Drive == string.Empty)
                {
                    MUIStringCommon.Instance.Drive = Application.Current.Resources["MUI_Drive"] as string;
                }

                this._strMUISystemDrive = Application.Current.Resources["Tuneup_SystemDrive"] as string;
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[InitialMUIString] can't load MUI wording.", ex);
            }
        }

        #endregion

        #region List Function

        public void ListDisk()
        {
            // Runs on a pool thread so the drive queries do not hold up the constructor or the UI
            // thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.ThreadTuneupTileInitial));
        }

        private void ThreadTuneupTileInitial(object state)
        {
            try
            {
                m_thdTuneupTileInitial = Thread.CurrentThread;

                DriveInfo _pSystemDriveInfo = TuneupUtility.Instance.GetSystemDriveInfo();

                if (_pSystemDriveInfo != null)
                {
                    SizePresent sizePresent = TuneupUtility.Instance.ConvertSizePresent(_pSystemDriveInfo.TotalFreeSpace);
                    TuneupUtility.Instance.DiskNameConvert(_pSystemDriveInfo.Name);

                    // Controls can only be touched on the UI thread, so the text and bar are set
                    // inside Dispatcher.Invoke.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.tb_SystemDisk.Text = _pSystemDriveInfo.Name;

                        // For example, Size 12.5 with Unit "GB" and no Smaller text gives "12.5 GB
                        // ". A non-empty Smaller value goes in front, followed by a space.
                        if (sizePresent.Smaller == string.Empty)
                        {
                            this.tb_FreeSize.Text = sizePresent.Size.ToString() + " " + sizePresent.Unit + " ";
                        }
                        else
                        {
                            this.tb_FreeSize.Text = sizePresent.Smaller + " " + sizePresent.Size.ToString() + " " + sizePresent.Unit + " ";
                        }

                        // Used space as a whole percent in long arithmetic. For example, 300 total
                        // and 101 free gives 199 * 100 / 300 = 66, with the fraction dropped.
                        this.pbar_Drive.Value = (_pSystemDriveInfo.TotalSize - _pSystemDriveInfo.TotalFreeSpace) * 100 / _pSystemDriveInfo.TotalSize;
                    }
                    ));
                }

                // Cleared on both the normal path and the error path, so Release does not act on a
                // finished job.
                m_thdTuneupTileInitial = null;
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[m_thdTuneupTileInitial] can't get disk info.", ex);

                m_thdTuneupTileInitial = null;
            }
        }

        /// <summary>
        /// Builds one drive row: its name and a usage bar side by side, then a size line with no
        /// text. The bar uses the same whole-percent formula as the tile.
        /// </summary>
        private StackPanel CreateDiskInfo(DriveInfo driveInfo)
        {
            StackPanel stckItem = new StackPanel();
            stckItem.Orientation = Orientation.Vertical;
            stckItem.Margin = new Thickness(10, 10, 10, 0);

            StackPanel stckUserDefine = new StackPanel();
            stckUserDefine.Orientation = Orientation.Horizontal;
            stckUserDefine.HorizontalAlignment = HorizontalAlignment.Center;

            TextBlock tblUserDefine = new TextBlock();
            tblUserDefine.Text = driveInfo.Name;
            tblUserDefine.Margin = new Thickness(0, 0, 10, 0);
            tblUserDefine.Foreground = System.Windows.Media.Brushes.White;

            ProgressBar pgbUserDefine = new ProgressBar();
            pgbUserDefine.Width = 150;
            pgbUserDefine.Height = 15;
            pgbUserDefine.Minimum = 0;
            pgbUserDefine.Maximum = 100;
            pgbUserDefine.Foreground = System.Windows.Media.Brushes.Black;
            pgbUserDefine.Foreground = System.Windows.Media.Brushes.White;

            pgbUserDefine.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 185, 185, 185));

            stckUserDefine.Children.Add(tblUserDefine);
            stckUserDefine.Children.Add(pgbUserDefine);

            TextBlock tblUserDefineSize = new TextBlock();
            tblUserDefineSize.Foreground = System.Windows.Media.Brushes.White;
            tblUserDefineSize.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;

            pgbUserDefine.Value = (driveInfo.TotalSize - driveInfo.TotalFreeSpace) * 100 / driveInfo.TotalSize;

            stckItem.Children.Add(stckUserDefine);
            stckItem.Children.Add(tblUserDefineSize);

            return stckItem;
        }

        #endregion

        #region IsProcessing Function

        public void UpdateProcessing(bool en_Processing)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (en_Processing == true)
                    {
                        this.img_Progressing.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        // Hidden, unlike Collapsed, keeps the indicator's space, so the layout
                        // does not shift when it toggles.
                        this.img_Progressing.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                ));
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[UpdateProcessing] Can't update process", ex);
            }
        }

        #endregion

        #region Get Size and Present

        /// <summary>
        /// Safe to call from any thread; Invoke blocks until the animation has been started on the
        /// UI thread.
        /// </summary>
        public void UpdateStartupPerfSpeed(TuneupSpeedPinAnimationEventArgs e)
        {
            this.Dispatcher.Invoke(this._pSpeedPinAnimationDelegate, e);
        }

        /// <summary>
        /// img_SpeedPin's RenderTransform must be a RotateTransform, or the cast throws. The pin
        /// animates from its current angle to e.Angle over e.Duration milliseconds. BeginAnimation
        /// replaces any animation still running, so rapid updates follow the latest value. For
        /// example, Angle 90 with Duration 50 turns the pin to 90 degrees in 50 ms.
        /// </summary>
        public void SpeedPinAnimation(TuneupSpeedPinAnimationEventArgs e)
        {
            TimeSpan _pSpan = TimeSpan.FromMilliseconds(e.Duration);
            DoubleAnimation _pTransformAnimation = new DoubleAnimation(e.Angle, _pSpan);
            RotateTransform _pAngle = (RotateTransform)this.img_SpeedPin.RenderTransform;
            _pAngle.BeginAnimation(RotateTransform.AngleProperty, _pTransformAnimation);
        }
        #endregion
    }
}
