/*
 * A closable dialog that shows text passed in by its creator. The constructor places the window at
 * the top-left of the application's main window, builds the XAML content and then writes the text
 * into PopupTB. LoadResource can merge DPI-specific cursor styles, shared model styles and font
 * settings into the window's resources, and the button handler closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using Alririo.CareCenter.ACCUtilities;
using System.Windows.Forms;
using System.Reflection;


namespace ACCFeedBack
{
    /// <summary>
    /// Interaction logic for PolicyWindow.xaml
    /// </summary>
    public partial class PolicyWindow : Window
    {
        public PolicyWindow(string InputTextContent)
        {

            // RestoreBounds holds the main window's normal-state rectangle, so the dialog lines up
            // with it even while the main window is maximized or minimized.
            System.Windows.Window MainWindows = System.Windows.Application.Current.MainWindow;
            this.Left = MainWindows.RestoreBounds.Left;
            this.Top = MainWindows.RestoreBounds.Top;
            InitializeComponent();
            PopupTB.Text = InputTextContent;
        }



        /// <summary>
        /// Each dictionary comes from a pack URI inside this assembly. The cursor file is picked by
        /// the DPI value, so a DPI of 120 loads Resource/Style/ACC/120.xaml.
        /// </summary>
        private void LoadResource()
        {
            int dpi = 96;
            System.Windows.ResourceDictionary shellModelDict = new System.Windows.ResourceDictionary();
            System.Windows.ResourceDictionary cursorDict = new System.Windows.ResourceDictionary();
            System.Windows.ResourceDictionary fontDict = new System.Windows.ResourceDictionary();

            //Load resources by dpi
            dpi = CheckEnvironment.Instance.CheckDPI();
            cursorDict.Source = new System.Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/ACC/" + dpi + ".xaml");
            shellModelDict.Source = new System.Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/ACC/ModelStyle.xaml");
            fontDict.Source = new System.Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/FontSetting/others.xaml");


            // WPF searches merged dictionaries from last to first, so for a duplicate key the font
            // settings win over model styles, and model styles win over the cursor file.
            this.Resources.MergedDictionaries.Add(cursorDict);
            this.Resources.MergedDictionaries.Add(shellModelDict);
            this.Resources.MergedDictionaries.Add(fontDict);

        }


       

        /// <summary>
        /// The window closes without recording any result.
        /// </summary>
        private void PolicyWindowBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();


        }
    }
}
