/*
 * Loads the app's merged resource dictionaries at startup. It picks a style file matching the
 * screen DPI, a language file chosen from the current culture, and shared style files. It then
 * replaces any existing merged dictionaries with them in a fixed order.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Alririo.CareCenter.ACCUtilities;
using System.IO;

namespace ACCFeedBack
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Runs before base.OnStartup so the dictionaries are in place when Startup event
            // handlers run.
            this.LoadResource();

            base.OnStartup(e);
        }

        public void LoadResource()
        {
            string CultureName = String.Empty;
            int iDPI;
            ResourceDictionary langRd = new ResourceDictionary();
            ResourceDictionary dpiRd = new ResourceDictionary();
            ResourceDictionary skinRd = new ResourceDictionary();
            ResourceDictionary fontRd = new ResourceDictionary();
            ResourceDictionary otherRd = new ResourceDictionary();
            ResourceDictionary modelRd = new ResourceDictionary();

            iDPI = 96;

            //Get DPI
            iDPI = CheckEnvironment.Instance.CheckDPI();

            CheckEnvironment.Instance.CheckBrand().Replace(" ", string.Empty);


            otherRd.Source = new Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/FontSetting/others.xaml");
            // The DPI value becomes the file name, so 120 loads Style/ACC/120.xaml; setting Source
            // loads the file outside the try below.
            dpiRd.Source = new Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/ACC/" + iDPI.ToString() + ".xaml");
            modelRd.Source = new Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/ACC/ModelStyle.xaml");

            //Get Culture Resource Dict
            try
            {
                // Examples: "pt-BR" keeps "pt-BR"; "nb-NO", "nn-NO" or "no" map to "no"; "de-DE"
                // falls to its parent "de", which later loads MUI/de.xaml.
                string cul = System.Globalization.CultureInfo.CurrentUICulture.ToString().ToUpper();

                if (cul.Equals("PT-BR"))
                {
                    CultureName = "pt-BR";
                }
                else if (cul.Equals("NO") || cul.Equals("NB-NO") || cul.Equals("NN-NO"))
                {
                    CultureName = "no";
                }
                else
                {
                    CultureName = System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;
                }
                string sMUIFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "alririo" + "\\" + "CareCenter" + "\\" + "MUIenv.dat";

                // When this marker file exists, it overrides the choice above with the parent of
                // the formatting culture, and the Portuguese and Norwegian cases no longer apply.
                if (System.IO.File.Exists(sMUIFolder) == true)
                {
                    CultureName = System.Globalization.CultureInfo.CurrentCulture.Parent.Name;
                }

                langRd.Source = new Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/MUI/" + CultureName.ToLower() + ".xaml");
            }
            catch (System.Exception ex1)
            {
                // Any exception while choosing the culture or loading its file falls back to
                // English.
                langRd.Source = new Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/MUI/en.xaml");
            }

            // Clearing first lets this public method run again without adding the dictionaries
            // twice.
            if (Resources.MergedDictionaries.Count > 0)
                Resources.MergedDictionaries.Clear();

            // For duplicate keys the dictionary added later wins, so modelRd overrides the ones
            // before it.
            if (dpiRd != null)
                Resources.MergedDictionaries.Add(dpiRd);

            if (langRd != null)
                Resources.MergedDictionaries.Add(langRd);

            if (skinRd != null)
                Resources.MergedDictionaries.Add(skinRd);

            if (fontRd != null)
                Resources.MergedDictionaries.Add(fontRd);

            if (otherRd != null)
                Resources.MergedDictionaries.Add(otherRd);

            if (modelRd != null)
                Resources.MergedDictionaries.Add(modelRd);
        }
    }
}
