/*
 * Shows a modal one-button message window with a title, text, an optional icon and a close image,
 * placed at the main window's top-left corner. ShowDlg copies the values from an arg object into
 * the controls and blocks in ShowDialog. The button handler stores 1 in btnClick before closing,
 * so getClickValue, read after ShowDlg returns, reports 1 for the button and 0 for a close through
 * the close image. While the dialog is open, the main window ignores mouse input until _Closing
 * restores it.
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
    /// Interaction logic for DialogType_B_oneBtn.xaml
    /// </summary>
    public partial class DialogType_B_oneBtn : Window
    {
        /// <summary>
        /// DPI values above 144 map to the "192" image folder, e.g. at 168 DPI the paths contain
        /// "/192/". Lower values use their own number.
        /// </summary>
        private static string DPI = PelroRix.CommLib.UIDPI() > 144 ? "192" : PelroRix.CommLib.UIDPI().ToString();
        private static string Evr = CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC" : "QuateLin";

        /// <summary>
        /// Icon paths callers can pass as the img argument, built on each read from Evr and DPI,
        /// e.g. a Consumer model at 120 DPI gets .../ACC/Alririo/120/popup_icon_ok.png.
        /// </summary>
        public static class img
        {
            public static string ok { get { return "/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/popup_icon_ok.png"; } }
            public static string info { get { return "/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/popup_icon_info.png"; } }
            public static string warning { get { return "/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/popup_icon_warning.png"; } }
            public static string delete { get { return "/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/popup_icon_delete.png"; } }
        }

        /// <summary>
        /// Close-image states, swapped in by the mouse handlers.
        /// </summary>
        BitmapImage xx_img_Normal;
        BitmapImage xx_img_Hover;
        BitmapImage xx_img_Press;
        BitmapImage xx_img_Disable;

        private int btnClick = 0;
        public class arg
        {
            /// <summary>
            /// Each overload fills one of img, icon or imgSource; ShowDlg uses the first of them
            /// that is set.
            /// </summary>
            public arg(string title, string text, string img ,string btn1text)
            {
                this.title = title;
                this.contentText = text;
                this.img = img;
                this.btn1text = btn1text;
            }
            public arg(string title, string text, BitmapImage icon, string btn1text)
            {
                this.title = title;
                this.contentText = text;
                this.icon = icon;
                this.btn1text = btn1text;
            }
            public arg(string title, string text, ImageSource iconSource, string btn1text)
            {
                this.title = title;
                this.contentText = text;
                this.imgSource = iconSource;
                this.btn1text = btn1text;
            }

            public BitmapImage icon = null;
            public ImageSource imgSource = null;
            public string title = "";
            public string contentText = "";
            public string img = "";
            public string btn1text = "";
        }

        public DialogType_B_oneBtn()
        {
            Window mainWindow = Application.Current.MainWindow;
            Left = mainWindow.Left;
            Top = mainWindow.Top;
            InitializeComponent();
            if (CheckEnvironment.Instance.IsArbic())
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            // Both branches load the same close images; only ACC also paints the border light
            // grey.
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
            dBox2_close.Source = xx_img_Normal;
        }

        public int getClickValue()
        {
            return btnClick;
        }

        public void ShowDlg(object arg)
        {

            dBox2_text1.Text = ((DialogType_B_oneBtn.arg)arg).title;
            dBox2_text2.Text = ((DialogType_B_oneBtn.arg)arg).contentText;
            // The img string comes first, then icon, then imgSource; with img left empty and both
            // others null, the image stays unset. The img string is resolved as a relative pack
            // path such as those in the img class.
            if (((DialogType_B_oneBtn.arg)arg).img != "") { dBox2_img1.Source = new BitmapImage(new Uri(((DialogType_B_oneBtn.arg)arg).img, UriKind.Relative)); }
            else if (((DialogType_B_oneBtn.arg)arg).icon != null) { dBox2_img1.Source = ((DialogType_B_oneBtn.arg)arg).icon; }
            else if (((DialogType_B_oneBtn.arg)arg).imgSource != null) { dBox2_img1.Source = ((DialogType_B_oneBtn.arg)arg).imgSource; }
            dBox2_btn1.Content = ((DialogType_B_oneBtn.arg)arg).btn1text;
            // Disabling hit testing on the owner stops clicks from reaching the main window while
            // this dialog is open.
            this.Owner = Application.Current.MainWindow;
            this.Owner.IsHitTestVisible = false;
            this.Closing += new System.ComponentModel.CancelEventHandler(_Closing);
            // ShowDialog blocks until the window closes, so btnClick is final when ShowDlg
            // returns.
            this.ShowDialog();    
        }

        private void dB2Btn1_clk(object sender, RoutedEventArgs e)
        {
            btnClick = 1;
            this.Close();
        }

        private void _Closing(object sender, EventArgs e)
        {
            // Restores main-window input however the window closes, by the button or by the close
            // image.
            this.Owner.IsHitTestVisible = true;
            this.Closing -= new System.ComponentModel.CancelEventHandler(_Closing);
        }

        private void dBox2Close_clk(object sender, RoutedEventArgs e)
        {
            // Shows only the pressed image; closing waits for the button-up handler.
            dBox2_close.Source = xx_img_Press;
        }
        private void dBox2Close_MouseEnter(object sender, RoutedEventArgs e)
        {
            dBox2_close.Source = xx_img_Hover;
        }
        private void dBox2Close_MouseLeave(object sender, RoutedEventArgs e)
        {
            dBox2_close.Source = xx_img_Normal;
        }
        /// <summary>
        /// Releasing the mouse on the close image closes the window without touching btnClick, so
        /// it stays 0.
        /// </summary>
        private void dBox2Close_MouseLeftButtonUp(object sender,RoutedEventArgs e){
            dBox2_close.Source = xx_img_Normal;
            this.Close();
        }



    }
}
