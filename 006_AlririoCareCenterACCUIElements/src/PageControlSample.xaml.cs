/*
 * Code-behind for a PageControl sample that only builds its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCUIElements
{
    public partial class PageControlSample : PageControl
    {
        public PageControlSample()
        {
            InitializeComponent();
        }
    }
}
