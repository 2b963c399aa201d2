/*
 * Shows a modal dialog that hosts a caller-supplied UserControl above one button, placed at the
 * main window's top-left corner. The constructor picks the close-button images once, using the
 * static DPI folder and model image set. The mouse handlers then swap those images as the pointer
 * hovers, presses and leaves. ShowDlg fills the button and content, disables hit testing on the
 * main window and blocks in ShowDialog; _Closing re-enables the main window and detaches itself.
 * After the dialog closes, getClickValue reports 1 if the button was used and -1 otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for DialogType_A2.xaml
    /// </summary>
    public partial class DialogType_A2 : Window
    {
        /// <summary>
        /// Folder name for DPI-specific images: any DPI above 144 maps to "192" and any other value
        /// is used as is, so 120 gives "120" and 168 gives "192". Being static, it is computed once
        /// per process.
        /// </summary>
        private static string DPI = PelroRix.CommLib.UIDPI() > Convert.ToInt32("144") ? "192" : PelroRix.CommLib.UIDPI().ToString();
        /// <summary>
        /// Any model other than "Consumer" uses the "QuateLin" images.
        /// </summary>
        private static string Evr = ACCUtilities.CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC" : "QuateLin";

        private System.Windows.Media.Imaging.BitmapImage
            xx_img_Normal, xx_img_Hover, xx_img_Press, xx_img_Disable;

        public DialogType_A2()
        {            
            // The application's main window must already exist; its Left and Top are copied so the
            // dialog opens at the same corner.
            Window main = System.Windows.Application.Current.MainWindow;
            this.Left = main.Left;
            this.Top = main.Top;


            InitializeComponent();

            if (ACCUtilities.CheckEnvironment.Instance.IsArbic())
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            // Only the consumer image set also gets the light grey border background; the other
            // set keeps the background from the markup.
            if (Evr == "ACC")
            {
                this._boder.Background = new SolidColorBrush(Color.FromRgb(245, 245, 245));

                xx_img_Normal = new System.Windows.Media.Imaging.BitmapImage
                    (new System.Uri(@"/ACCUIElements;component/Resource/Images/ACC/Alririo/"+ DPI + "/btn_popup_close_n.png", System.UriKind.Relative));
                xx_img_Hover = new System.Windows.Media.Imaging.BitmapImage
                    (new System.Uri(@"/ACCUIElements;component/Resource/Images/ACC/Alririo/"+ DPI + "/btn_popup_close_m.png", System.UriKind.Relative));
                xx_img_Press = new System.Windows.Media.Imaging.BitmapImage
                    (new System.Uri(@"/ACCUIElements;component/Resource/Images/ACC/Alririo/"+ DPI + "/btn_popup_close_p.png", System.UriKind.Relative));
            }
            else
            {
                xx_img_Normal = new System.Windows.Media.Imaging.BitmapImage
                    (new System.Uri(@"/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + DPI + "/btn_popup_close_n.png", System.UriKind.Relative));
                xx_img_Hover = new System.Windows.Media.Imaging.BitmapImage
                    (new System.Uri(@"/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + DPI + "/btn_popup_close_m.png", System.UriKind.Relative));
                xx_img_Press = new System.Windows.Media.Imaging.BitmapImage
                    (new System.Uri(@"/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + DPI + "/btn_popup_close_p.png", System.UriKind.Relative));
            }
            dBox3_close.Source = xx_img_Normal;
        }

        /// <summary>
        /// Stays -1 unless the button handler runs, so leaving through the close image or _close
        /// reports -1.
        /// </summary>
        int btnClick = -1;
        public int getClickValue()
        {
            return btnClick;
        }

        /// <summary>
        /// arg must be a DialogType_A2.arg or the cast throws. ShowDialog blocks until the window
        /// closes, so getClickValue is meaningful once this returns.
        /// </summary>
        public void ShowDlg(object arg)
        {
            this.dBox3_btn1.Content = ((DialogType_A2.arg)arg).btn1text;

            // The supplied control becomes a child of the grid, so it must not already have
            // another WPF parent.
            dBox3_grid1.Children.Add(((DialogType_A2.arg)arg).uc);

            Owner = System.Windows.Application.Current.MainWindow;
            // The main window ignores mouse input while the dialog is up; _Closing switches it
            // back.
            Owner.IsHitTestVisible = false;
            Closing += _Closing;
            ShowDialog();
        }

        private void _Closing(object sender, EventArgs e)
        {
            Owner.IsHitTestVisible = true;
            // The handler removes itself, so each ShowDlg subscription runs exactly once.
            Closing -= _Closing;
        }

        public class arg
        {
            public arg(string title, UserControl uc, string btn1text)
            {
                this.title = title;
                this.uc = uc;
                this.btn1text = btn1text;
            }

            public string title;
            public UserControl uc;

            public string btn1text;
        }

        private void dB3Btn1_clk(object sender, RoutedEventArgs e)
        {
            btnClick = 1;
            Close();
        }

        private void dBoxClose_clk(object sender, RoutedEventArgs e)
        {
            // Only shows the pressed image; the window closes in the left-button-up handler.
            dBox3_close.Source = xx_img_Press;
        }

        private void Close_MouseEnter(object sender, RoutedEventArgs e)
        {
            dBox3_close.Source = xx_img_Hover;
        }

        private void Close_MouseLeave(object sender, RoutedEventArgs e)
        {
            dBox3_close.Source = xx_img_Normal;
        }

        /// <summary>
        /// The close image goes back to its idle look before the window closes; btnClick is left
        /// unchanged.
        /// </summary>
        private void Close_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            dBox3_close.Source = xx_img_Normal;
            Close();
        }
        /// <summary>
        /// Lets callers dismiss the dialog from code; btnClick keeps whatever value it has.
        /// </summary>
        public void _close()
        {
            Close();
        }
    }
}
