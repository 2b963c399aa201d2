/*
 * Shows a window listing diagnostic suggestions. The constructor merges the manager's brand and
 * language dictionaries before loading the markup, sets right-to-left flow for Arabic UI cultures
 * and localizes the title and button. Callers then add lines through the write-only
 * DetailSuggestion property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alririo.CareCenter.ACCDiagnosticPlg;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    /// <summary>
    /// Interaction logic for DiagnosticSuggestion.xaml
    /// </summary>
    public partial class DiagnosticSuggestion : Window
    {        
        public DiagnosticSuggestion(DiagnosticManager manager)
        {
            // Checks the parent culture, so any Arabic regional culture, such as ar-SA whose
            // parent is ar, switches the window to right-to-left.
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToUpper().Equals("AR"))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            SetupResource(manager);
            InitializeComponent();

            //translation
            this.DiagSuggesionTitle.Text = (String)System.Windows.Application.Current.FindResource("SystemCheckupSuggest");
            this.OK_Button.Content = (String)System.Windows.Application.Current.FindResource("MUI_OK");
        }

        /// <summary>
        /// Replaces any merged dictionaries with the brand set and then the language set, skipping
        /// null ones. Later merged dictionaries win on duplicate keys, so language entries override
        /// brand ones.
        /// </summary>
        private void SetupResource(DiagnosticManager manager)
        {
            //Setup Resource
            if (Resources.MergedDictionaries.Count > 0)
            {
                Resources.MergedDictionaries.Clear();
            }
            if (manager.m_pBrandResource != null)
            {
                Resources.MergedDictionaries.Add(manager.m_pBrandResource);
            }
            if (manager.m_pLanguageResource != null)
            {
                Resources.MergedDictionaries.Add(manager.m_pLanguageResource);
            }
        }

        /// <summary>
        /// Each assignment appends a new list item instead of replacing the text, so setting it
        /// three times shows three suggestions.
        /// </summary>
        public string DetailSuggestion
        {
            set
            {
                DetailSuggTemplate detailSugg = new DetailSuggTemplate() { DetailSuggestion = value };                
                DiagSuggesionContent.Items.Add(detailSugg);
            }            
        }

        public class DetailSuggTemplate
        {
            public string DetailSuggestion { get; set; }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            this.Close();

        }

    }
}
