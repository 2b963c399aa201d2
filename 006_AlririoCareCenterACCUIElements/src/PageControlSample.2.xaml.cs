/*
 * Sample page: a PageControl whose content comes entirely from its markup via InitializeComponent.
 */
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// PageControlSample.xaml 的互動邏輯
    /// </summary>
    public partial class PageControlSample : PageControl
    {
        public PageControlSample()
        {
            InitializeComponent();
        }
    }
}
