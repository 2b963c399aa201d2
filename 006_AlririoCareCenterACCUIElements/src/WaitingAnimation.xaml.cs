/*
 * Shows an animated wait indicator by sliding a horizontal image strip behind a window one
 * control-width wide. On first Loaded the control merges a DPI-specific style dictionary, chooses
 * an image brush by its Type style and sizes itself from the image. It then starts a thread-pool
 * timer that, every 45 ms, marshals to the dispatcher and shifts the strip one control-width left,
 * wrapping back to the start. Visibility changes start and stop the timer, so a hidden indicator
 * does no work.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Alririo.CareCenter.ACCUtilities;
using LogDebug;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for WaitingAnimation.xaml
    /// </summary>
    public partial class WaitingAnimation : UserControl
    {
        private static WaitingAnimation _pWaitingAnimation = null;
        private static object _pInstanceLock = new object();
        public enum WattingStyle
        {
            BlackLarge = 0,
            BlackMedium = 1,
            BlackSmall = 2,
            WhiteMedium = 3,
            DynamicMedium = 4
        }
        /// <summary>
        /// Style chosen before the control loads; only UserControl_Loaded reads it, so changes made
        /// after the control is built have no effect.
        /// </summary>
        private WattingStyle _Type;

        /// <summary>
        /// Built once in WaitingAnimation_2; UserControl_Loaded uses it as the marker that building
        /// is done.
        /// </summary>
        private Grid _gd_TranBox;
        /// <summary>
        /// Its X is moved left by the control width each tick to show the next part of the strip.
        /// </summary>
        private TranslateTransform _translate;
        /// <summary>
        /// Thread-pool timer created in WaitingAnimation_2; it is null until then, which the
        /// visibility handler checks.
        /// </summary>
        private System.Threading.Timer _timer;

        /// <summary>
        /// Exposes the style dictionary that LoadResource points at a DPI-specific file and merges
        /// into Resources.
        /// </summary>
        public System.Windows.ResourceDictionary m_pBrandResource
        {
            get
            {
                return this._pBrandResource;
            }
        }

        public WattingStyle Type { get => _Type; set => _Type = value; }

        public WaitingAnimation()
        {
            InitializeComponent();

            this.IsVisibleChanged += WaitingAnimation_IsVisibleChanged;
        }

        /// <summary>
        /// Uses a 45 ms period while visible; Change(-1, -1) uses the infinite timeout to suspend
        /// the timer without disposing it.
        /// </summary>
        private void WaitingAnimation_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_timer == null)
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                _timer.Change(0, 45);
            }
            else
            {
                _timer.Change(-1, -1);
            }
        }
        /// <summary>
        /// Created empty with the control; LoadResource sets its Source.
        /// </summary>
        private System.Windows.ResourceDictionary _pBrandResource = new System.Windows.ResourceDictionary();

        /// <summary>
        /// DPI scale divisor set by LoadResource, for example 120 DPI gives 1.25; DPI values it
        /// does not list keep 1.
        /// </summary>
        double rate = 1;
        /// <summary>
        /// Must run after LoadResource, because the brush resources come from the merged style
        /// dictionary. Each style maps to one named ImageBrush; DynamicMedium picks black when the
        /// model type string is "Consumer" and white otherwise.
        /// </summary>
        public void WaitingAnimation_2(WattingStyle Style)
        {
            _gd_TranBox = new Grid();
            Grid grd2 = new Grid();
            ImageBrush imgb = new ImageBrush();
            BitmapImage resourceBi = new BitmapImage();

            switch (Style)
            {
                case WattingStyle.BlackLarge:
                    imgb = this.FindResource("Waiting_Black_32") as ImageBrush;
                    break;
                case WattingStyle.BlackMedium:
                    imgb = this.FindResource("Waiting_Black_24") as ImageBrush;
                    break;
                case WattingStyle.BlackSmall:
                    imgb = this.FindResource("Waiting_Black_20") as ImageBrush;
                    break;
                case WattingStyle.WhiteMedium:
                    imgb = this.FindResource("Waiting_White_24") as ImageBrush;
                    break;
                case WattingStyle.DynamicMedium:
                    if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" )
                        imgb = this.FindResource("Waiting_Black_24") as ImageBrush;
                    else
                        imgb = this.FindResource("Waiting_White_24") as ImageBrush;
                    break;
            }
            // The control is made square from the image height divided by rate, so at rate 1.5 a
            // 36-pixel-high image gives a 24-pixel control. The inner box takes the full image
            // width so the strip can slide inside it.
            this.Height = imgb.ImageSource.Height/rate;
            this.Width = imgb.ImageSource.Height/rate;
            InitializeComponent();
            gd_Box.Width = imgb.ImageSource.Width/rate;
            gd_Box.Height = imgb.ImageSource.Height/rate;
            grd2.Background = imgb;
            _translate = new TranslateTransform();
            _translate.X = 0;
            _gd_TranBox.RenderTransform = _translate;
            _gd_TranBox.Children.Add(grd2);
            gd_Box.Children.Add(_gd_TranBox);

            // The timer is created with no due time, so it stays idle. It starts at once only if
            // the control is neither Collapsed nor Hidden; otherwise the visibility handler starts
            // it later.
            System.Threading.TimerCallback cb = new System.Threading.TimerCallback(Update);
            _timer = new System.Threading.Timer(cb);
            if (this.Visibility != System.Windows.Visibility.Collapsed &&
                this.Visibility != System.Windows.Visibility.Hidden)
            {
                _timer.Change(0, 45);
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread, so the transform is changed through the dispatcher. It
        /// wraps to 0 when the next step would reach the box width: with Width 24 and a 192-wide
        /// box, X goes 0, -24, ..., -168 and then back to 0, giving 8 positions.
        /// </summary>
        private void Update(object state)
        {
            this.Dispatcher.BeginInvoke(new Action(()=> {
                if (_translate.X - this.Width <= -gd_Box.Width)
                {
                    _translate.X = 0;
                }
                else
                {
                    _translate.X -= this.Width ;
                }
            }));
            
        }

        /// <summary>
        /// Loaded can fire again when the control is re-attached; the null check makes sure the
        /// animation is built only once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_gd_TranBox == null)
            {
                LoadResource();
                WaitingAnimation_2(_Type);
            }

        }

        /// <summary>
        /// Builds the style dictionary path from the DPI the environment reports, falling back to
        /// the 96 DPI file if loading throws. It sets rate for the four known DPI values and
        /// replaces any merged dictionaries with this one, so FindResource can resolve the wait
        /// brushes.
        /// </summary>
        private void LoadResource()
        {
            string str = string.Empty;
            int Dpi = 96;

            Dpi = CheckEnvironment.Instance.CheckDPI();
            str = CheckEnvironment.Instance.CheckBrand().Replace(" ", string.Empty);
            try
            {
                // Setting Source loads the dictionary immediately, so a missing file for this DPI
                // throws here and is caught.
                this._pBrandResource.Source = new Uri(@"pack://application:,,,/ACCUIElements;component/Resource/Style/AlririoStyle_" + Dpi + ".xaml");
            }
            catch (Exception)
            {
                this._pBrandResource.Source = new Uri(@"pack://application:,,,/ACCUIElements;component/Resource/Style/AlririoStyle_96.xaml");
            }
            switch (Dpi)
            {
                case 96:
                    rate = 1;
                    break;
                case 120:
                    rate = 1.25;
                    break;
                case 144:
                    rate = 1.5;
                    break;
                case 192:
                    rate = 2;
                    break;
                default:
                    break;
            }

            if (this.Resources.MergedDictionaries.Count > 0)
                this.Resources.MergedDictionaries.Clear();
            if (this._pBrandResource != null)
            {
                    this.Resources.MergedDictionaries.Add(this._pBrandResource);
            }
        }

    }
}
