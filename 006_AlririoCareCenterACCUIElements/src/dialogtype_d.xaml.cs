/*
 * A modal dialog with a title, a caller-supplied UserControl and two buttons, placed over the main
 * window. The constructor chooses the close images by DPI and model type. ShowDlg copies the arg's
 * texts and control into the XAML elements, blocks input to the main window and waits in
 * ShowDialog. The Closing handler undoes that block. getClickValue, read afterwards, returns 1 or
 * 2 for the button pressed, or 0 when the close image ended the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using PelroRix;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCUIElements
{
    public partial class DialogType_D : Window
    {
        /// <summary>
        /// Computed once for the type: any DPI above 144 uses the 192 image folder. For example,
        /// 144 stays "144" and 200 becomes "192".
        /// </summary>
        private static string DPI = (CommLib.UIDPI() > 144) ? "192" : CommLib.UIDPI().ToString();
        /// <summary>
        /// Any model type other than "Consumer" selects the QuateLin image set and keeps the XAML
        /// background.
        /// </summary>
        private static string Evr = (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer") ? "ACC" : "QuateLin";
        BitmapImage xx_img_Normal;
        BitmapImage xx_img_Hover;
        BitmapImage xx_img_Press;
        BitmapImage xx_img_Disable;

        int btnClick = 0;

        public DialogType_D()
        {
            // Aligns the dialog's top-left with the main window, which must already exist.
            Window mw = Application.Current.MainWindow;
            Left = mw.Left;
            Top = mw.Top;

            InitializeComponent();

            if (CheckEnvironment.Instance.IsArbic())
                FlowDirection = FlowDirection.RightToLeft;

            // For Consumer, the border turns gray (245,245,245) and the images come from the ACC
            // folder. Otherwise, the XAML background stays and the QuateLin images are used.
            if (Evr == "ACC")
            {
                _boder.Background = new SolidColorBrush(Color.FromRgb(245, 245, 245));
                xx_img_Normal = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + DPI + "/btn_popup_close_n.png", UriKind.Relative));
                xx_img_Hover = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + DPI + "/btn_popup_close_m.png", UriKind.Relative));
                xx_img_Press = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + DPI + "/btn_popup_close_p.png", UriKind.Relative));
            }
            else
            {
                xx_img_Normal = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + DPI + "/btn_popup_close_n.png", UriKind.Relative));
                xx_img_Hover = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + DPI + "/btn_popup_close_m.png", UriKind.Relative));
                xx_img_Press = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + DPI + "/btn_popup_close_p.png", UriKind.Relative));
            }

            dBox4_close.Source = xx_img_Normal;
        }

        public int getClickValue()
        {
            return btnClick;
        }

        public class arg
        {
            public string title;
            public UserControl uc;
            public string btn1text;
            public string btn2text;

            public arg(string title, UserControl uc, string btn1text, string btn2text)
            {
                this.title = title;
                this.uc = uc;
                this.btn1text = btn1text;
                this.btn2text = btn2text;
            }
        }

        /// <summary>
        /// Casts the object to DialogType_D.arg, so any other type throws. btn1text labels the
        /// first button and btn2text the second. Control returns to the caller only after the
        /// dialog closes.
        /// </summary>
        public void ShowDlg(object arg)
        {
            dBox4_text1.Text = ((arg)arg).title;
            dBox4_btn1.Content = ((arg)arg).btn1text;
            dBox4_btn2.Content = ((arg)arg).btn2text;
            dBox4_grid1.Children.Add(((arg)arg).uc);

            this.Owner = Application.Current.MainWindow;

            //add the workaround. For antoher window popup again and change modal window, e.x.messagebox
            Owner.IsHitTestVisible = false;
            this.Closing += new System.ComponentModel.CancelEventHandler(_Closing);

            this.ShowDialog();
        }

        /// <summary>
        /// Every close goes through here, so the main window becomes clickable again. The handler
        /// then removes itself from Closing.
        /// </summary>
        private void _Closing(object sender, EventArgs e)
        {
            //restore the Owner window hittest
            Owner.IsHitTestVisible = true;
            this.Closing -= new System.ComponentModel.CancelEventHandler(_Closing);
        }

        private void dB4Btn1_clk(object sender, RoutedEventArgs e)
        {
            btnClick = 1;
            this.Close();
        }

        /// <summary>
        /// Records 2 so the caller can tell the second button from the first.
        /// </summary>
        private void dB4Btn2_clk(object sender, RoutedEventArgs e)
        {
            btnClick = 2;
            this.Close();

        }

        private void dBoxClose_clk(object sender, RoutedEventArgs e)
        {
            dBox4_close.Source = xx_img_Press;
        }

        private void Close_MouseEnter(object sender, RoutedEventArgs e)
        {
            dBox4_close.Source = xx_img_Hover;
        }

        private void Close_MouseLeave(object sender, RoutedEventArgs e)
        {
            dBox4_close.Source = xx_img_Normal;
        }

        /// <summary>
        /// Closes with btnClick left at 0, which the caller reads as neither button chosen.
        /// </summary>
        private void Close_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            dBox4_close.Source = xx_img_Normal;
            this.Close();
        }
    }
}
