/*
 * Shows a modal window that hosts a caller-supplied UserControl between a title, bottom text, two
 * labelled buttons and a close image, placed at the main window's top-left corner. Dialog keeps
 * one instance of it. While ShowDialog blocks the thread that opened it, other code can hide or
 * show the second button through dBox5btn2_status. The click handlers write 1, 2 or 3 into
 * btnClick, which getClickValue reports after ShowDlg returns. The main window ignores mouse input
 * until _Closing restores it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using PelroRix;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for DialogType_Batterycalibration.xaml
    /// </summary>
    public partial class DialogType_Batterycalibration : Window
    {
        /// <summary>
        /// Values above 144 use the "192" image folder; Evr is "ACC" for Consumer models, else
        /// "QuateLin".
        /// </summary>
        private static string DPI = PelroRix.CommLib.UIDPI() > 144 ? "192" : PelroRix.CommLib.UIDPI().ToString();
        private static string Evr = CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC" : "QuateLin";

        BitmapImage xx_img_Normal;
        BitmapImage xx_img_Hover;
        BitmapImage xx_img_Press;
        BitmapImage xx_img_Disable;

        private int btnClick = 0;
        /// <summary>
        /// Bundles the title, the hosted control, the bottom text and both button captions for
        /// ShowDlg.
        /// </summary>
        public class arg
        {
            public arg(string title, UserControl uc, string text , string btn1text,string btn2text)
            {
                this.title = title;
                this.uc = uc;
                this.bottomText = text;
                this.btnText1 = btn1text;
                this.btnText2 =btn2text;
            }
            public string title;
            public UserControl uc;
            public string bottomText;
            public string btnText1;
            public string btnText2;
        }

        public DialogType_Batterycalibration()
        {
            Window mainWindow = Application.Current.MainWindow;
            Left = mainWindow.Left;
            Top = mainWindow.Top;
            InitializeComponent();
            if (CheckEnvironment.Instance.IsArbic())
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            if (Evr == "ACC")
            {
                _boder.Background = new SolidColorBrush(Color.FromRgb(245, 245, 245));
                xx_img_Normal = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/btn_popup_close_n.png", UriKind.RelativeOrAbsolute));
                xx_img_Hover = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/btn_popup_close_m.png", UriKind.RelativeOrAbsolute));
                xx_img_Press = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/btn_popup_close_p.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                xx_img_Normal = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/btn_popup_close_n.png", UriKind.RelativeOrAbsolute));
                xx_img_Hover = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/btn_popup_close_m.png", UriKind.RelativeOrAbsolute));
                xx_img_Press = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/btn_popup_close_p.png", UriKind.RelativeOrAbsolute));
            }
            dBox5_close.Source = xx_img_Normal;
        }

        public int getClickValue()
        {
            return btnClick;
        }


        public void dBox5btn2_status(string status) {
            // BeginInvoke queues the change on the window's dispatcher thread and returns at once,
            // so any thread may call this; the visibility changes later, not before the method
            // returns.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Only the exact strings "Hidden" and "Visible" are acted on; anything else, null
                // included, leaves the button as it is.
                if (status == "Hidden")
                {
                    // Hidden keeps the button's layout space, so the other controls do not shift.
                    dBox5_btn2.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (status == "Visible")
                {
                    dBox5_btn2.Visibility = System.Windows.Visibility.Visible;
                }
            })); 
        }

        public void ShowDlg(object arg)
        {
            dBox5_text1.Text = ((DialogType_Batterycalibration.arg)arg).title;
            dBox5_text2.Text = ((DialogType_Batterycalibration.arg)arg).bottomText;
            dBox5_btn1.Content = ((DialogType_Batterycalibration.arg)arg).btnText1;
            dBox5_btn2.Content = ((DialogType_Batterycalibration.arg)arg).btnText2;
            // The control goes into dBox5_grid1; WPF throws if it already has another visual
            // parent.
            dBox5_grid1.Children.Add(((DialogType_Batterycalibration.arg)arg).uc);
            this.Owner = Application.Current.MainWindow;
            this.Owner.IsHitTestVisible = false;
            this.Closing += new System.ComponentModel.CancelEventHandler(_Closing);
            // Blocks until the window closes, so btnClick holds the final choice when ShowDlg
            // returns.
            this.ShowDialog();    
        }

        private void _Closing(object sender, EventArgs e)
        {
            this.Owner.IsHitTestVisible = true;
            this.Closing -= new System.ComponentModel.CancelEventHandler(_Closing);
        }


        private void dB5Btn1_clk(object sender, RoutedEventArgs e)
        {
            btnClick = 1;
            this.Close();
        }

        private void dB5Btn2_clk(object sender, RoutedEventArgs e)
        {
            btnClick = 2;
            this.Close();
        }

        /// <summary>
        /// Records 3 and shows the pressed image without closing; Close_MouseLeftButtonUp closes
        /// the window, so a close through the image reports 3 only if this handler ran first.
        /// </summary>
        private void dBoxClose_clk(object sender, RoutedEventArgs e)
        {
            dBox5_close.Source = xx_img_Press;
            btnClick = 3;
        }
        private void Close_MouseEnter(object sender, RoutedEventArgs e)
        {
            dBox5_close.Source = xx_img_Hover;
        }
        private void Close_MouseLeave(object sender, RoutedEventArgs e)
        {
            dBox5_close.Source = xx_img_Normal;
        }
        private void Close_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            dBox5_close.Source = xx_img_Normal;
            this.Close();
        }
    }
}
