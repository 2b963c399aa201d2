/*
 * A modal text-only dialog with a title, a content message and one button, opened over the main
 * window. The constructor selects close images from the static DPI and model-type fields. ShowDlg
 * writes the arg's strings into the controls, blocks the owner's hit testing and waits in
 * ShowDialog. _Closing lifts the block on every close. getClickValue returns 1 if the button
 * closed the dialog, or 0 after the close image.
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
    public partial class DialogType_S : Window
    {
        /// <summary>
        /// Evaluated once per type: any DPI greater than 144 uses the 192 folder. For example, 120
        /// stays "120" and 192 stays "192".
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

        public DialogType_S()
        {
            // Starts the dialog at the main window's position, so a main window must exist.
            Window mw = Application.Current.MainWindow;
            Left = mw.Left;
            Top = mw.Top;

            InitializeComponent();

            if (CheckEnvironment.Instance.IsArbic())
                FlowDirection = FlowDirection.RightToLeft;

            // Consumer gets the gray (245,245,245) border and the ACC images. All other model
            // types keep the XAML background and use the QuateLin images.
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
            
            dBoxS_close.Source = xx_img_Normal;
        }

        public int getClickValue()
        {
            return btnClick;
        }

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

        /// <summary>
        /// The argument must be a DialogType_S.arg or the cast throws. No UserControl is inserted;
        /// only the title, text and button label are set before the blocking ShowDialog.
        /// </summary>
        public void ShowDlg(object arg)
        {
            dBoxS_text1.Text = ((arg)arg).title;
            dBoxS_text2.Text = ((arg)arg).contentText;
            dBoxS_btn1.Content = ((arg)arg).btnText;
            
            this.Owner = Application.Current.MainWindow;
            
            //add the workaround. For antoher window popup again and change modal window, e.x.messagebox
            Owner.IsHitTestVisible = false;
            this.Closing += new System.ComponentModel.CancelEventHandler(_Closing);

            this.ShowDialog();
        }
        
        /// <summary>
        /// Restores the main window's hit testing on each close, then detaches so the handler does
        /// not stay on Closing.
        /// </summary>
        private void _Closing(object sender, EventArgs e)
        {
            //restore the Owner window hittest
            Owner.IsHitTestVisible = true;
            this.Closing -= new System.ComponentModel.CancelEventHandler(_Closing);
        }

        
        /// <summary>
        /// Sets 1, the only non-zero result this dialog can report.
        /// </summary>
        private void dB3Btn1_clk(object sender, RoutedEventArgs e)
        {
            btnClick = 1;
            this.Close();
        }


        private void dBoxClose_clk(object sender, RoutedEventArgs e)
        {
            dBoxS_close.Source = xx_img_Press;
        }

        private void Close_MouseEnter(object sender, RoutedEventArgs e)
        {
            dBoxS_close.Source = xx_img_Hover;
        }

        private void Close_MouseLeave(object sender, RoutedEventArgs e)
        {
            dBoxS_close.Source = xx_img_Normal;
        }

        /// <summary>
        /// Closes without changing btnClick, so the caller reads 0. dBoxClose_clk shows the pressed
        /// image but does not close the dialog.
        /// </summary>
        private void Close_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            dBoxS_close.Source = xx_img_Normal;
            this.Close();
        }
    }
}
