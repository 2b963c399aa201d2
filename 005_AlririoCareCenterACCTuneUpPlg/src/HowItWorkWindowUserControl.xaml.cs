/*
 * Hosts the content of a help window. It switches to right-to-left layout for Arabic UI cultures,
 * merges a DPI-specific style dictionary chosen by model type, and fills tb_Content with either
 * plain text or inlines taken from another TextBlock. Both constructors run the same steps in
 * order: culture check, InitializeComponent, LoadResource, then ShowDescription. Only the string
 * constructor also reloads the MUI_Description resource. LoadResource reads the CheckEnvironment
 * and TuneupUtility singletons and replaces any dictionaries already merged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using LogDebug;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// HowItWorkWindowUserControl.xaml 的互動邏輯
    /// </summary>
    public partial class HowItWorkWindowUserControl : UserControl
    {
        private static string NAME = "[TuneUp HowItWorkWindow] ";

        /// <summary>
        /// Read once at construction from application resources, and again in InitialMUIString,
        /// where a failure is logged.
        /// </summary>
        string _strMUIDescription = Application.Current.Resources["MUI_Description"] as string;

        public HowItWorkWindowUserControl(String content = "", string title = "")
        {
            // Compares the parent culture's name, so any Arabic regional culture such as ar-SA
            // maps to ar and turns on right-to-left layout.
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            InitializeComponent();            
            LoadResource();
            InitialMUIString();            
            ShowDescription(content, title);
        }

        /// <summary>
        /// Takes the inlines of an existing TextBlock instead of plain text, and does not call
        /// InitialMUIString.
        /// </summary>
        public HowItWorkWindowUserControl(TextBlock tb, string title = "")
        {
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            InitializeComponent();
            LoadResource();
            ShowDescription(tb, title);
        }

        public void ShowDescription(String content = "", string title = "")
        {
            // Empty content keeps whatever text tb_Content already has.
            if (content != String.Empty)
            {
                tb_Content.Text = content;
            }
        }
        public void ShowDescription(TextBlock tb, string title = "")
        {
            // A null TextBlock leaves tb_Content unchanged.
            if (tb != null)
            {
                for (int i = 0; i < tb.Inlines.Count(); i--, i++)
                {
                    Inline il = tb.Inlines.ElementAt(i);
                    tb_Content.Inlines.Add(il);
                }
            }
        }
        /// <summary>
        /// Merges one style dictionary chosen by model type and DPI, e.g. AlririoStyle_144.xaml at
        /// 144 DPI. If setting that source fails, the 96-DPI file from the same folder is used
        /// instead.
        /// </summary>
        private void LoadResource()
        {
            string strLang = string.Empty;
            int DPI = 96;
            System.Windows.ResourceDictionary resouceDic = new ResourceDictionary();
            DPI = CheckEnvironment.Instance.DPI;
            CheckEnvironment.Instance.Brand.Replace(" ", string.Empty);

            // Consumer models load styles from the CareCenter folder, and every other model type
            // loads from QuateLin.
            if (CheckEnvironment.Instance.CheckModelType() == Alririo.CareCenter.Plugin.ACCPlugin.ModelType.Consumer)
            {
                try
                {
                    // A pack URI pointing into this plugin's own assembly, whose name comes from
                    // TuneupUtility.
                    resouceDic.Source = new Uri(
                        "pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName()
                        + ";component/Resource/Style/CareCenter/AlririoStyle_" + DPI.ToString() + ".xaml");
                }
                catch (System.Exception)
                {
                    resouceDic.Source = new Uri(
                        "pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName()
                        + ";component/Resource/Style/CareCenter/AlririoStyle_96.xaml");
                }
            }
            else
            {
                try
                {
                    resouceDic.Source = new Uri(
                        "pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName()
                        + ";component/Resource/Style/QuateLin/AlririoStyle_" + DPI.ToString() + ".xaml");
                }
                catch (System.Exception)
                {
                    resouceDic.Source = new Uri(
                        "pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName()
                        + ";component/Resource/Style/QuateLin/AlririoStyle_96.xaml");
                }
            }

            // Clears earlier dictionaries so repeated calls leave a single style set instead of
            // stacking them.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            if (resouceDic != null)
            {
                this.Resources.MergedDictionaries.Add(resouceDic);
            }
        }

        private void InitialMUIString()
        {
            // A failure to read the resource is logged and leaves the earlier value in place.
            try
            {
                _strMUIDescription = Application.Current.Resources["MUI_Description"] as string;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[InitialMUIString] can't load MUI wording.", ex);
            }
        }
    }
}
