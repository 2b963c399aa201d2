/*
 * Shows help text in a styled user control, taken either from a plain string or by moving the
 * inlines of an existing TextBlock. Each constructor sets right-to-left flow for Arabic UI
 * cultures before InitializeComponent, then loads a DPI-specific style dictionary and fills
 * tb_Content.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Interaction logic for HowItWorkWindowUserControl.xaml
    /// </summary>
    public partial class HowItWorkWindowUserControl : UserControl
    {
        private static readonly string NAME = "[TuneUp HowItWorkWindow] ";

        private string _strMUIDescription = Application.Current.Resources["MUI_Description"] as string;

        public HowItWorkWindowUserControl(string content = "", string title = "")
        {
            // Only the parent culture's name is checked, so a specific culture such as ar-SA,
            // whose parent is ar, turns right-to-left, while the neutral ar culture, whose parent
            // is the invariant culture with an empty name, does not.
            if (CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            InitializeComponent();
            LoadResource();
            InitialMUIString();
            ShowDescription(content, title);
        }

        public HowItWorkWindowUserControl(TextBlock tb, string title = "")
        {
            if (CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            InitializeComponent();
            LoadResource();
            ShowDescription(tb, title);
        }

        /// <summary>
        /// An empty content string leaves tb_Content as the XAML defined it.
        /// </summary>
        public void ShowDescription(string content = "", string title = "")
        {
            if (content != string.Empty)
            {
                tb_Content.Text = content;
            }
        }

        public void ShowDescription(TextBlock tb, string title = "")
        {
            // A null TextBlock leaves the content untouched; otherwise the loop ends only when the
            // source block has no inlines left.
            if (tb != null)
            {
                // adding an inline moves it out of the source block, so always take the first one
                for (int i = 0; i < tb.Inlines.Count(); )
                {
                    Inline inline = tb.Inlines.ElementAt(i);
                    tb_Content.Inlines.Add(inline);
                }
            }
        }

        private void LoadResource()
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            // The DPI value picks the style file, e.g. 120 loads AlririoStyle_120.xaml; if setting
            // Source for that file throws, the catch loads the 96 DPI file of the same style set
            // instead.
            int dpi = CheckEnvironment.Instance.DPI;

            // The default model type uses the CareCenter styles, and every other model uses the
            // QuateLin styles.
            if (Alririo.CareCenter.ACCUtilities.CheckEnvironment.Instance.CheckModelType() == default(Alririo.CareCenter.Plugin.ACCPlugin.ModelType))
            {
                try
                {
                    dictionary.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_" + dpi.ToString() + ".xaml");
                }
                catch (Exception)
                {
                    dictionary.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/CareCenter/AlririoStyle_96.xaml");
                }
            }
            else
            {
                try
                {
                    dictionary.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_" + dpi.ToString() + ".xaml");
                }
                catch (Exception)
                {
                    dictionary.Source = new Uri("pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/QuateLin/AlririoStyle_96.xaml");
                }
            }

            // Any merged dictionaries, including those declared in XAML, are removed so the chosen
            // style dictionary is the only one merged.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dictionary);
        }

        private void InitialMUIString()
        {
            try
            {
                // Reads MUI_Description again once the control is built; a failure is only logged
                // and the value from the field initializer stays.
                _strMUIDescription = Application.Current.Resources["MUI_Description"] as string;
            }
            catch (Exception exception)
            {
                LogDebug.Log.e(NAME + "[InitialMUIString] can't load MUI wording.", exception);
            }
        }
    }
}
