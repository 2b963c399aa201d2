/*
 * Shows a non-modal, always-on-top window that hosts a caller-supplied UserControl between a
 * title, a grey text line and one button. The constructor picks the close-button images from the
 * static DPI folder and model image set. The mouse handlers swap them on hover, press and leave.
 * Unlike a modal dialog, ShowDlg calls Show and returns at once, so the click result has to be
 * read after the window closes, not when ShowDlg returns. Pressing the button sets the result to
 * 1; any other way of closing leaves 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for DialogType_E2.xaml
    /// </summary>
    public partial class DialogType_E2 : Window
    {
        /// <summary>
        /// DPI above 144 collapses to the "192" image folder, and lower values name their own
        /// folder, e.g. 96 gives "96".
        /// </summary>
        private static string DPI = PelroRix.CommLib.UIDPI() > Convert.ToInt32("144") ? "192" : PelroRix.CommLib.UIDPI().ToString();
        /// <summary>
        /// "Consumer" selects the "ACC" image folder and any other model selects "QuateLin"; both
        /// values are fixed once per process.
        /// </summary>
        private static string Evr = ACCUtilities.CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC" : "QuateLin";
        private System.Windows.Media.Imaging.BitmapImage
            xx_img_Normal, xx_img_Hover, xx_img_Press, xx_img_Disable;

        private int btnClick = 0;

        public DialogType_E2()
        {
            // No Left or Top is set here, so where the window opens is left to the markup and WPF.
            InitializeComponent();

            if (ACCUtilities.CheckEnvironment.Instance.IsArbic())
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            // Only the consumer set adds the light grey border background.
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
                    (new System.Uri(@"/ACCUIElements;component/Resource/Images/QuateLin/Alririo/"+ DPI +"/btn_popup_close_n.png", System.UriKind.Relative));
                xx_img_Hover = new System.Windows.Media.Imaging.BitmapImage
                    (new System.Uri(@"/ACCUIElements;component/Resource/Images/QuateLin/Alririo/"+ DPI +"/btn_popup_close_m.png", System.UriKind.Relative));
                xx_img_Press = new System.Windows.Media.Imaging.BitmapImage
                    (new System.Uri(@"/ACCUIElements;component/Resource/Images/QuateLin/Alririo/"+ DPI +"/btn_popup_close_p.png", System.UriKind.Relative));
            }
            dBox5_close.Source = xx_img_Normal;
        }

        public int getClickValue()
        {
            return btnClick;
        }

        /// <summary>
        /// arg must be a DialogType_E2.arg or the cast throws.
        /// </summary>
        public void ShowDlg(object arg)
        {
            this.dBox5_text1.Text = ((DialogType_E2.arg)arg).title;
            this.dBox5_text2.Text = ((DialogType_E2.arg)arg).bottomText;
            this.dBox5_btn1.Content = ((DialogType_E2.arg)arg).btnText;
            // The supplied control becomes a child of the grid, so it must not already have
            // another WPF parent.
            this.dBox5_grid1.Children.Add(((DialogType_E2.arg)arg).uc);
            // Topmost keeps this window above others; Show returns immediately, so btnClick is
            // still 0 when ShowDlg returns.
            Topmost = true;
            Show();
        }
        /// <summary>
        /// type = 2很多地方用到這個，是大的視窗
        /// 在Dialog中，傳arg這個class；arg具有以下成員：
        /// [title	標題
        /// uc	內容區塊自訂義的UserControl
        /// bottomText	灰色的文內容上面
        /// btnText	底部按鈕文字內容]
        /// </summary>
        public class arg
        {
            public arg(string title, UserControl uc, string text, string btn1text)
            {
                this.title = title;
                this.uc = uc;
                this.bottomText = text;
                this.btnText = btn1text;
            }

            public string title;
            public UserControl uc;
            public string bottomText;

            public string btnText;
        }

        private void _Closing(object sender, EventArgs e)
        {
            Owner.IsHitTestVisible = true;
            Closing -= _Closing;
        }
        /// <summary>
        /// Records 1 before closing; it is the only place the result changes.
        /// </summary>
        private void dB5Btn1_clk(object sender, RoutedEventArgs e)
        {
            btnClick = 1;
            Close();
        }

        private void dBoxClose_clk(object sender, RoutedEventArgs e)
        {
            dBox5_close.Source = xx_img_Press;
        }

        private void Close_MouseEnter(object sender, RoutedEventArgs e)
        {
            dBox5_close.Source = xx_img_Hover;
        }

        private void Close_MouseLeave(object sender, RoutedEventArgs e)
        {
            dBox5_close.Source = xx_img_Normal;
        }

        /// <summary>
        /// Resets the image and closes without changing btnClick, so the result stays 0 unless the
        /// button was pressed earlier.
        /// </summary>
        private void Close_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            dBox5_close.Source = xx_img_Normal;
            Close();
        }
    }
}
