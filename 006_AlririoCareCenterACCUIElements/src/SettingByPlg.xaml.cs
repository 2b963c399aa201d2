using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for SettingByPlg.xaml
    /// </summary>
    public partial class SettingByPlg : UserControl
    {
        BrushConverter bc = new BrushConverter();
        Thickness tk = new Thickness(29, 0, 0, 0);
        Style bs;
        public SettingByPlg(string plgName)
        {
            InitializeComponent();

            ObjText.Text = plgName;

            bs = (Style)Application.Current.FindResource("PageTextFg");
        }

        /// <summary>
        /// SettingList's first child is the heading ObjText, so Count &gt; 2 means at least two
        /// rows. When the second row arrives (Count == 3), the heading appears and the first row
        /// (index 1) is restyled to match. A single row, or an empty plugin name, never shows the
        /// heading.
        /// </summary>
        public void Add(SettingObj Obj)
        {
            SettingList.Children.Add((UIElement)Obj);

            if (SettingList.Children.Count > 2 && !string.IsNullOrEmpty(ObjText.Text))
            {
                Obj.ObjText.Style = bs; // to same as plg name
                Obj.ObjText.Margin = tk;// add left margin
            }

            if (SettingList.Children.Count == 3 && !string.IsNullOrEmpty(ObjText.Text))
            {
                ObjText.Visibility = Visibility.Visible;
                // change first plg element to same as plg name
                ((SettingObj)SettingList.Children[1]).ObjText.Style = bs; // to same as plg name
                ((SettingObj)SettingList.Children[1]).ObjText.Margin = tk;// add left margin
            }
        }
    }
}
