/*
 * Shows a window listing diagnostic suggestions. The caller builds it with a DiagnosticManager,
 * whose brand and language dictionaries supply the localized title and OK text, then assigns
 * DetailSuggestion once per line to add rows; the OK button closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alririo.CareCenter.Diagnostic;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    /// <summary>
    /// Interaction logic for DiagnosticSuggestion.xaml
    /// </summary>
    public partial class DiagnosticSuggestion : Window
    {
        /// <summary>
        /// Wraps one suggestion string in a property so the list's item template can bind to it by
        /// name.
        /// </summary>
        public class DetailSuggTemplate
        {
            public string DetailSuggestion { get; set; }
        }

        public DiagnosticSuggestion(DiagnosticManager manager)
        {
            // A culture such as ar-SA has the neutral parent ar, so any Arabic UI culture lays the
            // window out right to left.
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToUpper().Equals("AR"))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            SetupResource(manager);
            InitializeComponent();

            this.DiagSuggesionTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupSuggest"));
            this.OK_Button.Content = (string)(System.Windows.Application.Current.FindResource("MUI_OK"));
        }

        private void SetupResource(DiagnosticManager manager)
        {
            if (this.Resources.MergedDictionaries.Count > 0)
                this.Resources.MergedDictionaries.Clear();

            if (manager.m_pBrandResource != null)
                this.Resources.MergedDictionaries.Add(manager.m_pBrandResource);

            if (manager.m_pLanguageResource != null)
                this.Resources.MergedDictionaries.Add(manager.m_pLanguageResource);
        }

        public string DetailSuggestion
        {
            set
            {
                DiagSuggesionContent.Items.Add(new DetailSuggTemplate() { DetailSuggestion=value });
            }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }


    }
}
