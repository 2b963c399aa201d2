/*
 * Shows one drive's name beside a coloured status light as a WPF user control. The two-argument
 * constructor stores the name and status, hides the status items control and takes it out of tab
 * order, then leaves image and text setup to the Loaded event. On load, the image URI is built
 * from a model-type folder, a DPI folder and a file chosen by status.
 */
using Alririo.CareCenter.ACCUtilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelnoMex
{
    /// <summary>
    /// HDDElement.xaml 的互動邏輯
    /// </summary>
    public partial class HDDElement : UserControl
    {
        _4LED _status;
        string _HDDName;
        /// <summary>
        /// This constructor registers no Loaded handler, so no image or name is ever set.
        /// </summary>
        public HDDElement()
        {
            InitializeComponent();
        }
        public HDDElement(string HDDName, _4LED status)
        {
            InitializeComponent();
            _status = status;
            _HDDName = HDDName;
            txtHddStatusItemsControl.Visibility = Visibility.Collapsed;
            txtHddStatusItemsControl.IsTabStop = false;
            this.Loaded += new RoutedEventHandler(HDDElement_Loaded);
        }
        private void HDDElement_Loaded(object sender, RoutedEventArgs e)
        {
            // A DPI above 144 becomes "192": a DPI of 120 gives folder "120", while 168 gives
            // "192".
            String dpi = PelroRix.CommLib.UIDPI() > 144 ? "192" : PelroRix.CommLib.UIDPI().ToString();
            // Consumer models take images from the ACC folder; every other model type uses
            // QuateLin.
            String bimg_dir = CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC" : "QuateLin";
            if (_status == _4LED.Green)
            {
                imgHdd.Source = new BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + bimg_dir + "/" + dpi + "/ic_status_light_good.png", UriKind.Relative));
            }
            else if (_status == _4LED.Orange)
            {
                imgHdd.Source = new BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + bimg_dir + "/" + dpi + "/ic_status_light_caution.png", UriKind.Relative));
            }
            else if (_status == _4LED.Red)
            {
                imgHdd.Source = new BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + bimg_dir + "/" + dpi + "/ic_status_light_bad.png", UriKind.Relative));
            }
            else
            {
                // Any status other than Green, Orange or Red gets grey name text along with the
                // unknown-light image.
                System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();
                txtHddComponent.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#666666");
                imgHdd.Source = new BitmapImage(new Uri("/MelnoMex;component/Resource/Images/" + bimg_dir + "/" + dpi + "/ic_status_light_unknown.png", UriKind.Relative));
            }
            txtHddComponent.Text = _HDDName;
            txtHddComponent.ToolTip = _HDDName;
        }
    }
}
