/*
 * Loads, once per control instance, a brand- and DPI-specific style dictionary into the control's
 * resources and shrinks the fixed-size rows and columns of gdBackground by the matching scale
 * factor. Background_Loaded calls LoadResource only the first time the control loads. The brand
 * and DPI come from CheckEnvironment, and a failed style load falls back to the 96 DPI Alririo
 * style.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using Alririo.CareCenter.ACCUtilities;
using PelroRix;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for background.xaml
    /// </summary>
    public partial class Background : System.Windows.Controls.UserControl
    {
        #region paramaters
        /// <summary>
        /// Keeps LoadResource from running again when Loaded fires more than once; a second run
        /// would divide the grid sizes again, e.g. 60 becoming 48 and then 38.4 at 120 DPI.
        /// </summary>
        private bool _bCheckResource = false;

        private string _strAssemblyName = "ACCUIElements";
        #endregion

        #region init

        public Background()
        {
            InitializeComponent();
        }

        #endregion



        private void Background_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_bCheckResource)
                LoadResource();
        }

        private void LoadResource()
        {
            _bCheckResource = true;
            int iDPI= 96;
            string strBrand = "Alririo";
            double iScale = 1;
            ResourceDictionary dictMultiColor = new ResourceDictionary();

            // The style file name is built from these two values, e.g. brand "Alririo" at 120 DPI
            // gives "AlririoStyle_120.xaml".
            iDPI = CheckEnvironment.Instance.CheckDPI();
            strBrand = CheckEnvironment.Instance.CheckBrand();

            try
            {

                // Assigning Source loads the dictionary at once, so a missing style file for this
                // brand and DPI throws here and is handled in the catch.
                dictMultiColor.Source = new Uri(@"pack://application:,,,/" + _strAssemblyName + ";component/Resource/Style/" + strBrand + "Style_" + iDPI.ToString() + ".xaml", UriKind.RelativeOrAbsolute);
            }
            catch (Exception exp)
            {
                // Falls back to the default 96 DPI style, then logs the file name that failed.
                dictMultiColor.Source = new Uri(@"pack://application:,,,/" + _strAssemblyName + ";component/Resource/Style/AlririoStyle_96.xaml", UriKind.RelativeOrAbsolute);
                LogDebug.Log.e("[LoadResource] Exception when Load Style:" + strBrand + "Style_" + iDPI + ".xaml", exp);
            }

            // Maps DPI to a scale factor; any DPI other than the four listed keeps 1, so sizes
            // stay as they are.
            switch (iDPI)
            {
                case 96:
                    iScale = 1.0;
                    break;
                case 120:
                    iScale = 1.25;
                    break;
                case 144:
                    iScale = 1.5;
                    break;
                case 192:
                    iScale = 2;
                    break;
            }

            #region 套用size縮放比例
            foreach (RowDefinition RDtemp in gdBackground.RowDefinitions)
            {
                if (RDtemp.Height.IsAbsolute)
                {
                    // Divides fixed pixel heights by the scale, e.g. 60 at 120 DPI becomes 48;
                    // star and auto sizes are left untouched.
                    RDtemp.Height = new GridLength(RDtemp.Height.Value / iScale);
                }
            }

            foreach (ColumnDefinition CDtemp in gdBackground.ColumnDefinitions)
            {
                if (CDtemp.Width.IsAbsolute)
                {
                    CDtemp.Width = new GridLength(CDtemp.Width.Value / iScale);
                }
            }
            #endregion

            // Clearing first keeps just one style dictionary merged, so its resources are not
            // mixed with those of an earlier one.
            if (this.Resources.MergedDictionaries.Count > 0)
                this.Resources.MergedDictionaries.Clear();

            if (dictMultiColor != null)
                this.Resources.MergedDictionaries.Add(dictMultiColor);

        }
    }
}
