/*
 * Shows an image file in a window sized to seven tenths of the primary screen and records whether
 * the user accepted it. The constructor aligns the window with the main window's current top-left,
 * loads the image and then puts localized text on the buttons. Clicking OK or Cancel stores the
 * matching CheckPicture code in result before the window closes, so result should be read after
 * the window has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Alririo.CareCenter.ACCUtilities;

namespace ACCFeedBack
{
    /// <summary>
    /// Interaction logic for PreviewWindow.xaml
    /// </summary>
    public partial class PreviewWindow : Window
    {
        /// <summary>
        /// These sizes are read once, when the type is first used, in device-independent units, so
        /// later changes to the display are not picked up.
        /// </summary>
        public static int ScreenWidth = Convert.ToInt32(SystemParameters.PrimaryScreenWidth);
        public static int ScreenHeight = Convert.ToInt32(SystemParameters.PrimaryScreenHeight);
        /// <summary>
        /// This holds 0 until a button sets it, so closing the window any other way leaves it at 0
        /// rather than at a CheckPicture value.
        /// </summary>
        public int result;
        public PreviewWindow(string ImgPath)
        {
            System.Windows.Window MainWindows = System.Windows.Application.Current.MainWindow;
            // This uses the live Left and Top values instead of RestoreBounds, so a maximized or
            // minimized main window gives a different anchor than the other dialogs use.
            this.Left = MainWindows.Left;
            this.Top = MainWindows.Top;
            InitializeComponent();
            // UriKind.Absolute makes a relative path throw while the window is being built.
            PreviewMainImg.Source = new BitmapImage(new Uri(ImgPath, UriKind.Absolute));
            // Integer arithmetic truncates the result: a width of 1366 gives 13660 / 10 = 956, and
            // a width of 1920 gives 1344.
            PreviewMainImg.Width = ScreenWidth * 7 / 10;
            PreviewMainImg.Height = ScreenHeight * 7 / 10;
            GetMUI();
        }

        /// <summary>
        /// Load Resource for current window
        /// </summary>
        private void LoadResource()
        {
            int dpi = 96;
            System.Windows.ResourceDictionary shellModelDict = new System.Windows.ResourceDictionary();
            System.Windows.ResourceDictionary cursorDict = new System.Windows.ResourceDictionary();
            System.Windows.ResourceDictionary fontDict = new System.Windows.ResourceDictionary();

            //Load resources by dpi
            dpi = CheckEnvironment.Instance.CheckDPI();
            // The cursor styles file is chosen by DPI. WPF searches merged dictionaries from last
            // to first, so the font settings override earlier entries that share a key.
            cursorDict.Source = new System.Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/ACC/" + dpi + ".xaml");
            shellModelDict.Source = new System.Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/ACC/ModelStyle.xaml");
            fontDict.Source = new System.Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/FontSetting/others.xaml");


            this.Resources.MergedDictionaries.Add(cursorDict);
            this.Resources.MergedDictionaries.Add(shellModelDict);
            this.Resources.MergedDictionaries.Add(fontDict);

        }

        /// <summary>
        /// Event Handler for Click       
        /// </summary> 
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The enum is cast to int, so result becomes 200 here and 100 in OK_Click.
            result = (int)CheckPicture.Cancel;
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            result = (int)CheckPicture.OK;
            this.Close();
        }

        /// <summary>
        /// Get MUI from resource file
        /// </summary>
        private void GetMUI()
        {
            try
            {
                // FindResource throws when a key is missing. The empty catch then keeps the XAML
                // button text, and if MUI_OK is missing, MUI_Cancel is not looked up either.
                OKBtn.Content = (string)Application.Current.FindResource("MUI_OK");
                CancelBtn.Content = (string)Application.Current.FindResource("MUI_Cancel");
            }
            catch (Exception)
            {

            }

        }
    }
}
