/*
 * Shows a modal notice with a title, body text and one button, placed at the main window's
 * top-left corner. The constructor picks the close-button images from the static DPI folder and
 * model image set. The mouse handlers swap them on hover, press and leave. ShowDlg fills the three
 * texts and blocks in ShowDialog. Both the button and a press on the close image set the result to
 * 1, so getClickValue reports 1 for either way out and 0 only if the window closed some other way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for DialogType_S_NoService.xaml
    /// </summary>
    public partial class DialogType_S_NoService : Window
    {
        /// <summary>
        /// DPI values above 144 use the "192" folder, and smaller ones use their own number, so 120
        /// gives "120".
        /// </summary>
        private static string DPI = PelroRix.CommLib.UIDPI() > Convert.ToInt32("144") ? "192" : PelroRix.CommLib.UIDPI().ToString();
        /// <summary>
        /// "Consumer" picks the "ACC" image set and any other model picks "QuateLin", evaluated
        /// once per process.
        /// </summary>
        private static string Evr = ACCUtilities.CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC" : "QuateLin";

        private System.Windows.Media.Imaging.BitmapImage
            xx_img_Normal, xx_img_Hover, xx_img_Press, xx_img_Disable;

        private int btnClick = 0;

        public DialogType_S_NoService()
        {
            // The main window must already exist; the notice opens at its top-left corner.
            Window main = System.Windows.Application.Current.MainWindow;
            this.Left = main.Left;
            this.Top = main.Top;

            InitializeComponent();

            if (ACCUtilities.CheckEnvironment.Instance.IsArbic())
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            // Only the consumer set gets the light grey border background; each branch loads its
            // own three close-button images.
            if (Evr == "ACC")
            {
                this._boder.Background = new SolidColorBrush(Color.FromRgb(245, 245, 245));

                xx_img_Normal = new System.Windows.Media.Imaging.BitmapImage
                    (new System.Uri(@"/ACCUIElements;component/Resource/Images/ACC/Alririo/"+ DPI +"/btn_popup_close_n.png", System.UriKind.Relative));
                xx_img_Hover = new System.Windows.Media.Imaging.BitmapImage
                    (new System.Uri(@"/ACCUIElements;component/Resource/Images/ACC/Alririo/"+ DPI +"/btn_popup_close_m.png", System.UriKind.Relative));
                xx_img_Press = new System.Windows.Media.Imaging.BitmapImage
                    (new System.Uri(@"/ACCUIElements;component/Resource/Images/ACC/Alririo/"+ DPI +"/btn_popup_close_p.png", System.UriKind.Relative));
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
            dBoxS_close.Source = xx_img_Normal;
        }

        public int getClickValue()
        {
            return btnClick;
        }


        /// <summary>
        /// 在Dialog中，傳arg這個class；arg具有以下成員：
        /// [title	標題
        /// contentText	內文
        /// btnText	唯一按鈕的文字]
        /// </summary>
        /// <param name="arg">傳arg這個class。</param>
        public void ShowDlg(object arg)
        {
            // arg must be a DialogType_S_NoService.arg or the cast throws.
            this.dBoxS_text1.Text = ((DialogType_S_NoService.arg)arg).title;
            this.dBoxS_text2.Text = ((DialogType_S_NoService.arg)arg).contentText;
            this.dBoxS_btn1.Content = ((DialogType_S_NoService.arg)arg).btnText;

            // Blocks until the window closes, so getClickValue is read after this returns.
            ShowDialog();
        }

        /// <summary>
        /// Plain holder; ShowDlg copies each string into the controls once, so changing the fields
        /// later has no effect on a shown dialog.
        /// </summary>
        public class arg
        {
            public string title;
            public string contentText;
            public string btnText;

            public arg(string title, string text, string btn1text)
            {
                this.title = title;
                this.contentText = text;
                this.btnText = btn1text;
            }
        }


        

        private void _Closing(object sender, EventArgs e)
        {
            Owner.IsHitTestVisible = true;
            Closing -= _Closing;
        }

        private void dB3Btn1_clk(object sender, RoutedEventArgs e)
        {
            btnClick = 1;
            Close();
        }

        private void dBoxClose_clk(object sender, RoutedEventArgs e)
        {
            dBoxS_close.Source = xx_img_Press;
            // Records 1 already on the press, so leaving through the close image reports the same
            // result as the button.
            btnClick = 1;
        }

        private void Close_MouseEnter(object sender, RoutedEventArgs e)
        {
            dBoxS_close.Source = xx_img_Hover;
        }

        private void Close_MouseLeave(object sender, RoutedEventArgs e)
        {
            dBoxS_close.Source = xx_img_Normal;
        }

        private void Close_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            dBoxS_close.Source = xx_img_Normal;
            // Closes without touching btnClick; if the press handler ran first, the result is
            // already 1.
            Close();
        }
    }
}
