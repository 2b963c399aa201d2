/*
 * Shows a window with a title and either plain-text content or inlines moved over from another
 * TextBlock, styled by a DPI- and model-specific resource dictionary. Each constructor sets
 * right-to-left flow for Arabic UI cultures, builds the XAML, loads the style and then fills in
 * the title and content. ShowWindow makes the main window ignore input before showing this one,
 * and Window_Closed sets it back, so the two work as a pair. Closing the window always re-enables
 * the main window, even when ShowWindow was never called. When no title is given, the localized
 * description string from application resources becomes the title.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// HowItWorkWindow.xaml 的互動邏輯
    /// </summary>
    public partial class HowItWorkWindow : Window
    {
        private static string NAME = "[TuneUp HowItWorkWindow] ";
        /// <summary>
        /// Read from application resources when the window is built; the as cast leaves it null if
        /// the stored value is not a string. It is the fallback title in both ShowDescription
        /// overloads.
        /// </summary>
        string _strMUIDescription = Application.Current.Resources["MUI_Description"] as string;


        public HowItWorkWindow(string content="", string title="")
        {
            // The parent culture's name is used, so any regional Arabic culture whose parent is ar
            // flips the layout. It is set before InitializeComponent.
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            InitializeComponent();
            LoadResource();
            InitialMUIString();
            ShowDescription(content, title);
        }

        /// <summary>
        /// This overload skips InitialMUIString, so the fallback title comes only from the field
        /// initializer.
        /// </summary>
        public HowItWorkWindow(TextBlock tb, string title="")
        {
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            InitializeComponent();
            LoadResource();
            ShowDescription(tb, title);
        }


        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            tb_Content.Text   = "";
            Close();
        }

        public void ShowWindow()
        {
            // Show is modeless, so input to the main window is blocked here instead; Window_Closed
            // turns it back on.
            Application.Current.MainWindow.IsHitTestVisible = false;
            Show();
        }

        public void ShowDescription(string content = "", string title = "")
        {
            // Empty content leaves whatever text the content block already holds.
            if (content != string.Empty)
            {
                tb_Content.Text = content;
            }
            if (title != string.Empty)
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
            if (title != string.Empty)
            {
                tb_Title.Text = title;
            }
            else
            {
                tb_Title.Text = _strMUIDescription;
            }

            if (tb != null)
            {
                // Each pass decrements the index that the loop then increments, so the loop always
                // reads the first remaining inline of tb and stops only when tb.Inlines is empty.
                // It relies on each Add taking the run out of tb. The runs are appended after any
                // content already present.
                for (int index_run = 0; index_run < tb.Inlines.Count(); index_run++)
                {
                    Inline run = tb.Inlines.ElementAt(index_run);
                    tb_Content.Inlines.Add(run);
                    index_run--;
                }
            }
        }

        private void LoadResource()
        {
            string strModel = string.Empty;
            int iDpi = 96;
            ResourceDictionary reDic = new ResourceDictionary();

            iDpi = CheckEnvironment.Instance.DPI;
            CheckEnvironment.Instance.Brand.Replace(" ", string.Empty);

            // Consumer models take styles from the CareCenter folder, and every other model type
            // takes them from the QuateLin folder.
            if (ACCUtilities.CheckEnvironment.Instance.CheckModelType() == Plugin.ACCPlugin.ModelType.Consumer)
            {
                // If there is no style file for this DPI, the Source assignment throws and the 96
                // DPI style is used instead. For example, DPI 120 tries AlririoStyle_120.xaml
                // first.
                try
                {
                    reDic.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_" + iDpi.ToString() + ".xaml");
                }
                catch (Exception)
                {
                    reDic.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_96.xaml");
                }
            }
            else
            {
                try
                {
                    reDic.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_" + iDpi.ToString() + ".xaml");
                }
                catch (Exception)
                {
                    reDic.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_96.xaml");
                }
            }

            //Delete all of ResourceDictionary
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                // Clearing first leaves exactly one merged dictionary, so styles do not pile up if
                // this runs again.
                this.Resources.MergedDictionaries.Clear();

            }
            //Add ResourceDictionary from file
            if (reDic != null)
            {
                this.Resources.MergedDictionaries.Add(reDic);
            }
        }

        private void InitialMUIString()
        {
            try
            {
                // Rereads the same resource as the field initializer; if this throws, the
                // exception is logged and the earlier value is kept.
                _strMUIDescription = Application.Current.Resources["MUI_Description"] as string;
            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[InitialMUIString] can't load MUI wording.", e);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The background is sized to the window's ActualHeight, which is only set after
            // layout, so this waits for Loaded instead of running in the constructor.
            ACCUIElements.Background bg = new ACCUIElements.Background();
            bg.Height = this.ActualHeight;
            gd_background.Children.Add(bg);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            tb_Content.Text = "";
            Application.Current.MainWindow.IsHitTestVisible = true;
        }
    }
}
