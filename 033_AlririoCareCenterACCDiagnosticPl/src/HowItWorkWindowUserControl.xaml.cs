/*
 * A user control that shows a description in tb_Content, either as plain text or as inlines moved
 * over from another TextBlock. Both constructors choose the flow direction before
 * InitializeComponent and then fill the content. The string constructor also reloads the
 * MUI_Description resource into a field before showing the text.
 */
using Alririo.CareCenter.ACCUtilities;
using LogDebug;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    public partial class HowItWorkWindowUserControl : UserControl
    {
        private static string NAME = "[TuneUp HowItWorkWindow] ";
        private string _strMUIDescription = System.Windows.Application.Current.Resources["MUI_Description"] as string;
        public HowItWorkWindowUserControl(string content = "", string title = "")
        {
            // Checking the parent culture matches any regional Arabic UI culture, e.g. ar-SA whose
            // parent is ar, and switches the whole control to right-to-left.
            if (CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            this.InitializeComponent();
            InitialMUIString();
            ShowDescription(content, title);
        }
        public HowItWorkWindowUserControl(TextBlock tb, string title = "")
        {
            if (CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            this.InitializeComponent();
            ShowDescription(tb, title);
        }


        public void ShowDescription(string content = "", string title = "")
        {
            // An empty string keeps whatever text tb_Content already has.
            if (content != string.Empty)
            {
                this.tb_Content.Text = content;
            }
        }


        public void ShowDescription(TextBlock tb, string title = "")
        {
            // A null TextBlock leaves the content unchanged. Otherwise its inlines are moved in
            // their original order; each Add takes the inline out of tb, so i stays at 0.
            if (tb != null)
            {
                for (int i = 0; i < tb.Inlines.Count(); i++, i--)
                {
                    Inline textInline = tb.Inlines.ElementAt(i);

                    this.tb_Content.Inlines.Add(textInline);
                }

            }
        }
        private void InitialMUIString()
        {
            // A failing resource lookup is logged under the NAME prefix, and the field keeps the
            // value from its initializer.
            try
            {
                _strMUIDescription = System.Windows.Application.Current.Resources["MUI_Description"] as string;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[InitialMUIString] can't load MUI wording.", ex);
            }
        }
    }
}
