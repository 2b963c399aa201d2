/*
 * Hosts a piece of explanatory text in a user control. One constructor puts a plain string into
 * tb_Content, and the other adds the inlines of a caller's TextBlock to it. Both switch to
 * right-to-left layout for Arabic UI cultures before InitializeComponent builds the visual tree.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LogDebug;

namespace Alririo.CareCenter.ACCDiagnosticPlg {
    public partial class HowItWorkWindowUserControl : UserControl {

        private string _strMUIDescription = Application.Current.Resources["MUI_Description"] as string;

        private static string NAME = "[TuneUp HowItWorkWindow] ";

        public HowItWorkWindowUserControl(string content = "", string title = "") {
            // The parent of a specific culture such as ar-SA is the neutral ar culture, so any
            // Arabic UI culture flips the layout.
            if (CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase)) {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            InitializeComponent();
            InitialMUIString();
            ShowDescription(content, title);
        }

        public HowItWorkWindowUserControl(TextBlock tb, string title = "") {
            if (CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase)) {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            InitializeComponent();
            ShowDescription(tb, title);
        }

        /// <summary>
        /// An empty string leaves whatever text tb_Content already has.
        /// </summary>
        public void ShowDescription(string content = "", string title = "") {
            if (content != string.Empty) {
                tb_Content.Text = content;
            }
        }

        public void ShowDescription(TextBlock tb, string title = "") {
            if (tb != null) {
                // i is incremented and then decremented on each pass, so every pass reads element
                // 0 and the loop ends only once tb holds no inlines.
                for (int i = 0; i < tb.Inlines.Count(); i++, i--) {
                    Inline il = tb.Inlines.ElementAt(i);
                    tb_Content.Inlines.Add(il);
                }
            }
        }

        private void InitialMUIString() {
            try {
                _strMUIDescription = Application.Current.Resources["MUI_Description"] as string;
            }
            catch (Exception exc) {
                Log.e(NAME + "[InitialMUIString] can't load MUI wording.", exc);
            }
        }
    }
}
