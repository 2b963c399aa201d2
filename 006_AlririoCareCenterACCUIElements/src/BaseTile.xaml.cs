/*
 * Renders a tile with an icon, a title and an optional notification badge, and shades its
 * background as the mouse moves over and presses it. The three-argument constructor stores size,
 * image and title, and the Loaded handler applies them and narrows the grid for the 1x1 template.
 * SetNumOfNotification may be called from any thread. It queues its work onto the control's
 * dispatcher, hides the badge for an empty or "0" count, and otherwise picks a notification icon
 * by screen DPI before showing the count.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using WF = System.Windows.Forms;

using static Alririo.CareCenter.Plugin.ACCPlugin;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for BaseTile.xaml
    /// </summary>
    public partial class BaseTile : UserControl
    {
        String baseTileDebug = "[BaseTile] ";
        
        private TileSize size = TileSize.Defaule;
        private BitmapImage img;
        private String title;

        //<summary>
        //Default initialize
        //</summary
        public BaseTile()
        {
            // This path attaches no Loaded handler, so BaseTile_Loaded never runs and the icon,
            // title and grid size stay as the XAML declares them.
            InitializeComponent();            
        }

        //<summary>
        //Initialize BaseTile to set image and title.
        //</summary>
        //<param name="img">BitmapImage image of logo</param>
        //<param name="title">Title need to show in tile</param>
        public BaseTile(TileSize size, BitmapImage img, string title)
        {
            InitializeComponent();
            // Under an Arabic environment only the notification icon is mirrored; the rest of the
            // tile keeps its flow direction.
            if (CheckEnvironment.Instance.IsArbic())
            {
                this.imgTileNotifyIcon.FlowDirection = FlowDirection.RightToLeft;
            }
            
            this.size = size;
            this.img = img;
            this.title = title;

            // WPF can raise Loaded again when the tile is re-added to a visual tree, and
            // reapplying the same values then changes nothing.
            Loaded += BaseTile_Loaded;
        }

        private void BaseTile_Loaded(object sender, RoutedEventArgs e)
        {
            imgTileIcon.Source = img;
            txtTileTitle.Text = title;

            // WPF lets MaxWidth take precedence over Width, so this grid lays out at most 230
            // wide. Other sizes keep the XAML dimensions.
            if (size == TileSize.Template_1x1)//S
            {
                this.grTile.Width = 232;
                this.grTile.MaxWidth = 230;
                this.grNotify.Margin = new Thickness(0, 6, 66, 0);                
            }
        }

        public void SetNumOfNotification(String strNumOfNotification = "")
        {
            // BeginInvoke queues the update on the UI thread and returns at once, so the badge may
            // change after this method has returned.
            Dispatcher.BeginInvoke(
                    new Action(
                        () =>
                        {
                            // Only an exact empty string or "0" hides the badge. Null, "00" or "
                            // 0" fall to the else branch and show it.
                            if (strNumOfNotification == string.Empty || strNumOfNotification == "0")
                            {
                                // Hidden, unlike Collapsed, keeps the badge's layout space, so the
                                // tile does not reflow when the count comes and goes.
                                grNotify.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                grNotify.Visibility = Visibility.Visible;
                                // Each of 96, 120, 144 and 192 has its own icon folder; any other
                                // value, such as 168, falls back to the 96 image.
                                int dpiNumber = CheckEnvironment.Instance.CheckDPI();
                                if (dpiNumber == 96)
                                {
                                    imgTileNotifyIcon.Source = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/96/ic_notification.png", UriKind.Relative));
                                }
                                else if (dpiNumber == 120)
                                {
                                    imgTileNotifyIcon.Source = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/120/ic_notification.png", UriKind.Relative));
                                }
                                else if (dpiNumber == 144)
                                {
                                    imgTileNotifyIcon.Source = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/144/ic_notification.png", UriKind.Relative));
                                }
                                else if (dpiNumber == 192)
                                {
                                    imgTileNotifyIcon.Source = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/192/ic_notification.png", UriKind.Relative));
                                }
                                else
                                {
                                    imgTileNotifyIcon.Source = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/96/ic_notification.png", UriKind.Relative));
                                }

                                lbTileNotifyNum.Content = strNumOfNotification;
                            }
                        }));
        }

        #region Mouse event
        private void grBaseTile_MouseEnter(object sender, MouseEventArgs e)
        {
            // Each mouse state swaps in a new brush: hover #4D4D4D, press #666666, and leave or
            // release back to the idle #383838.
            this.grBaseTile.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x4d, 0x4d, 0x4d));//#FF4D4D4D
        }

        private void grBaseTile_MouseLeave(object sender, MouseEventArgs e)
        {
            this.grBaseTile.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x38, 0x38, 0x38));//#FF383838
        }

        private void grBaseTile_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.grBaseTile.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x66, 0x66, 0x66));//#FF666666
        }

        private void grBaseTile_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Release restores the idle color even while the pointer is still over the tile, so
            // the hover shade returns only on the next MouseEnter.
            this.grBaseTile.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x38, 0x38, 0x38));//#FF383838
        }
        #endregion
    }
}
