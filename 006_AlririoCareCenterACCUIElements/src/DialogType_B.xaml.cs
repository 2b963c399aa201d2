/*
 * Shows a modal two-button message dialog with a title, body text and an optional icon, placed at
 * the main window's top-left corner. Callers build an arg, giving the icon as a resource path, a
 * BitmapImage or an ImageSource, and pass it to ShowDlg. ShowDlg fills the controls, disables hit
 * testing on the main window and blocks until the window closes. The button handlers record 1 or 2
 * and close, and _Closing restores the main window. The nested img class builds icon paths from
 * the same static DPI folder and model set the constructor uses for the close-button images.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// DialogType_B.xaml 的互動邏輯
    /// </summary>
    public partial class DialogType_B : System.Windows.Window
    {
        /// <summary>
        /// Any DPI above 144 becomes the "192" folder and any other value is used unchanged, e.g.
        /// 144 gives "144" and 192 gives "192".
        /// </summary>
        private static string DPI = PelroRix.CommLib.UIDPI() > Convert.ToInt32("144") ? "192" : PelroRix.CommLib.UIDPI().ToString();
        /// <summary>
        /// Any model type other than "Consumer" takes the "QuateLin" image set; the value is fixed for
        /// the life of the process.
        /// </summary>
        private static string Evr = ACCUtilities.CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC" : "QuateLin";

        private System.Windows.Media.Imaging.BitmapImage
        xx_img_Normal, xx_img_Hover, xx_img_Press, xx_img_Disable;

        /// <summary>
        /// 0 means neither button was pressed, for example when the window was left through the
        /// close image; the two buttons set 1 and 2.
        /// </summary>
        private int btnClick = 0;

        public DialogType_B()
        {
            // Needs an existing main window; the dialog starts at that window's top-left corner.
            Window main = System.Windows.Application.Current.MainWindow;
            this.Left = main.Left;
            this.Top = main.Top;


            InitializeComponent();

            if (ACCUtilities.CheckEnvironment.Instance.IsArbic())
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            // The consumer set alone gets the light grey border; both sets load the three
            // close-button states from their own folder.
            if (Evr== "ACC")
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
            dBox2_close.Source = xx_img_Normal;
        }

        /// <summary>
        /// Read this after ShowDlg returns; it is 0, 1 or 2 as set by the handlers below.
        /// </summary>
        public int getClickValue()
        {
            return btnClick;
        }


        /// <summary>
        /// 在Dialog中，傳arg這個class；arg具有以下成員：
        /// [title	標題
        /// contentText	內文
        /// img	圖片的路徑
        /// btn1text	左按鈕上的字
        /// btn2text	右按鈕上的字]
        /// </summary>
        /// <param name="arg">傳arg這個class。</param>
        public void ShowDlg(object arg)
        {
            this.dBox2_text1.Text = ((DialogType_B.arg)arg).title;
            this.dBox2_text2.Text = ((DialogType_B.arg)arg).contentText;

            // Image priority is a non-empty path first, then icon, then imgSource; if none is set,
            // the image keeps its markup source. Each constructor fills only one of the three, so
            // with an arg built by a constructor alone at most one branch applies.
            if (((DialogType_B.arg)arg).img != "")
            {
                // The path is treated as relative, which matches the pack-style paths from img,
                // such as img.ok.
                this.dBox2_img1.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(((DialogType_B.arg)arg).img, UriKind.Relative));
            }
            else if (((DialogType_B.arg)arg).icon != null)
            {
                this.dBox2_img1.Source = (((DialogType_B.arg)arg).icon);
            }
            else if (((DialogType_B.arg)arg).imgSource != null)
            {
                this.dBox2_img1.Source = (((DialogType_B.arg)arg).imgSource);
            }
            this.dBox2_btn1.Content = ((DialogType_B.arg)arg).btn1text;
            this.dBox2_btn2.Content = ((DialogType_B.arg)arg).btn2text;

            // The main window stops taking mouse input until _Closing restores it.
            Owner = Application.Current.MainWindow;
            Owner.IsHitTestVisible = false;
            Closing += _Closing;

            // Blocks until a button or the close image closes the window.
            ShowDialog();
        }

        /// <summary>
        /// Holds the dialog content; fields a constructor does not set keep their defaults of ""
        /// for text and null for images.
        /// </summary>
        public class arg
        {


            public BitmapImage icon = null;
            public ImageSource imgSource = null;

            public string title = "";
            public string contentText = "";
            public string img = "";

            public string btn1text = "";


            public string btn2text = "";
            /// <summary>
            /// Icon given as a path, typically one of the img properties; an empty string means no
            /// image comes from this source.
            /// </summary>
            public arg(string title, string text, string img, string btn1text, string btn2text)
            {
                this.title = title;
                this.contentText = text;
                this.img = img;
                this.btn1text = btn1text;
                this.btn2text = btn2text;
            }

            /// <summary>
            /// Icon given as an already-loaded BitmapImage; img stays "", so ShowDlg falls through
            /// to icon.
            /// </summary>
            public arg(string title, string text, BitmapImage icon, string btn1text, string btn2text)
            {
                this.title = title;
                this.contentText = text;
                this.icon = icon;
                this.btn1text = btn1text;
                this.btn2text = btn2text;
            }

            /// <summary>
            /// One-button variant: btn2text stays "", so the second button shows empty content.
            /// </summary>
            public arg(string title, string text, ImageSource iconSource, string btn1text)
            {
                this.title = title;
                this.contentText = text;
                this.imgSource = iconSource;
                this.btn1text = btn1text;
            }
        }


        /// <summary>
        /// These paths follow the same model and DPI folders as the close images, e.g. consumer at
        /// 96 DPI gives ".../ACC/Alririo/96/popup_icon_ok.png".
        /// </summary>
        public static class img
        {
            /// <summary>
            /// Each property rebuilds its path on every read from the static Evr and DPI, which do
            /// not change after the class loads.
            /// </summary>
            public static string ok
            {
                get
                {
                    return @"/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/popup_icon_ok.png";
                }
            }
            public static string info
            {
                get
                {
                    return @"/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/popup_icon_info.png";
                }
            }
            public static string warning
            {
                get
                {
                    return @"/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/popup_icon_warning.png";
                }
            }
            public static string delete
            {
                get
                {
                    return @"/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/popup_icon_delete.png";
                }
            }
        }

        /// <summary>
        /// Records the choice before closing so getClickValue can return it after ShowDialog
        /// returns.
        /// </summary>
        private void dB2Btn1_clk(object sender, RoutedEventArgs e)
        {
            btnClick = 1;
            Close();
        }

        /// <summary>
        /// Same as the first button, but records 2.
        /// </summary>
        private void dB2Btn2_clk(object sender, RoutedEventArgs e)
        {
            btnClick = 2;
            Close();
        }

        private void _Closing(object sender, EventArgs e)
        {
            Owner.IsHitTestVisible = true;
            // The handler removes itself, so each ShowDlg subscription runs exactly once.
            Closing -= _Closing;
        }

        /// <summary>
        /// Only shows the pressed image; closing happens on left-button release.
        /// </summary>
        private void dBox2Close_clk(object sender, RoutedEventArgs e)
        {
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
        /// Closes without touching btnClick, so the result stays 0 unless a button handler ran
        /// first.
        /// </summary>
        private void dBox2Close_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            dBox2_close.Source = xx_img_Normal;
            Close();
        }
    }
}
