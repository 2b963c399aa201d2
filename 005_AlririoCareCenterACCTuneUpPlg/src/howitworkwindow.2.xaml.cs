/*
 * Shows a dialog with a title and a description. The constructor mirrors the layout for Arabic UI
 * cultures and loads a DPI-specific style dictionary. It then fills the body either from a string
 * or by moving the inlines of a caller's TextBlock. ShowWindow disables hit testing on the
 * application's main window before showing this one, and the Closed handler turns it back on, so
 * the two bracket the window's lifetime. When no title is given, the localized description string
 * from application resources is used.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;
using System.Globalization;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// HowItWorkWindow.xaml 的互動邏輯
    /// </summary>
    public partial class HowItWorkWindow : Window
    {
        /// <summary>
        /// Read from application resources when the window is constructed; the string constructor
        /// reads it again in InitialMUIString, while the TextBlock constructor relies on this value
        /// alone.
        /// </summary>
        string _strMUIDescription = (Application.Current.Resources["MUI_Description"] as string);
        private static string NAME = "[TuneUp HowItWorkWindow] ";
        public HowItWorkWindow(string content = "", string title = "")
        {
            // FlowDirection is set before InitializeComponent so the loaded layout is mirrored; a
            // UI culture such as ar-SA has the parent "ar" and turns on right-to-left.
            if(CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            InitializeComponent();

            LoadResource();
            InitialMUIString();

            ShowDescription(content, title);
        }

        /// <summary>
        /// Takes its content as rich inlines rather than plain text, moving them out of tb instead
        /// of copying a string.
        /// </summary>
        public HowItWorkWindow(TextBlock tb, string title = "")
        {
            if (CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            InitializeComponent();

            LoadResource();
            ShowDescription(tb,title);
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closed, whose handler also clears the text and gives input back to the
            // main window.
            tb_Content.Text = "";
            Close();
        }

        public void ShowWindow()
        {
            // Blocks input to the main window while this one is open; only Window_Closed sets it
            // back to true, so a window shown this way must be closed for the main window to
            // respond again.
            Application.Current.MainWindow.IsHitTestVisible = false;
            Show();
        }

        public void ShowDescription(string content = "", string title = "")
        {
            // An empty content keeps whatever tb_Content already holds, while an empty title falls
            // back to the localized description.
            if (content != String.Empty)
            {
                tb_Content.Text = content;
            }

            if (title != String.Empty)
            {
                tb_Title.Text = title;
            }
            else
            {
                tb_Title.Text = _strMUIDescription;
            }
        }

        public void ShowDescription(TextBlock tb, string title = "")
        {
            if (title != String.Empty)
            {
                tb_Title.Text = title;
            }
            else
            {
                tb_Title.Text = _strMUIDescription;
            }

            if (tb != null)
            {
                // Decrementing i keeps it at 0, so each pass takes the first remaining inline; the
                // loop ends only when the count reaches 0, which relies on each Add taking the
                // inline out of tb's collection.
                for (int i = 0; i < tb.Inlines.Count(); i++)
                {
                    Inline run = tb.Inlines.ElementAt(i);
                    tb_Content.Inlines.Add(run);
                    i--;
                }
            }
        }

        /// <summary>
        /// Picks the CareCenter or QuateLin style folder from the model type; if building the
        /// DPI-specific source throws, the 96 DPI file of the same folder is used instead.
        /// </summary>
        private void LoadResource()
        {
            string theme = "";
            int dpi = 96;
            ResourceDictionary dic = new ResourceDictionary();


            dpi = CheckEnvironment.Instance.DPI;

            theme = CheckEnvironment.Instance.Brand.Replace(" ", String.Empty);

            //Try load from resources
            if (  CheckEnvironment.Instance.CheckModelType () == Plugin.ACCPlugin.ModelType.CARECENTER )
            {
                try
                {
                    // The style file is chosen by DPI, e.g. 120 loads AlririoStyle_120.xaml.
                    dic.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_" + dpi.ToString() + ".xaml");
                }
                catch (Exception)
                {

                    dic.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_96.xaml");
                }
            }
            else
            {
                try
                {
                    dic.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_" + dpi.ToString() + ".xaml");
                }
                catch (Exception)
                {

                    dic.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_96.xaml");
                }
            }

            // Clearing first leaves the window with exactly one merged style dictionary, even if
            // LoadResource runs again.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            if (dic != null)
            {
                this.Resources.MergedDictionaries.Add(dic);
            }
        }

        private void InitialMUIString()
        {
            try
            {

                _strMUIDescription = (Application.Current.Resources["MUI_Description"] as string);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[InitialMUIString] can't load MUI wording.", ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Added on Loaded because ActualHeight is known only after layout; the element is
            // sized to the window's height at that moment.
            Background Background = new Background();
            Background.Height = this.ActualHeight;
            gd_background.Children.Add(Background);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            tb_Content.Text = "";
            // Pairs with ShowWindow to give input back to the main window.
            Application.Current.MainWindow.IsHitTestVisible = true;
        }
    }
}
