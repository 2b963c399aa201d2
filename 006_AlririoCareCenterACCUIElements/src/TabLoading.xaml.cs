/*
 * Loading view: when its root grid loads, a new WaitingAnimation is created and added to that grid
 * to show progress.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCUIElements
{
    public partial class TabLoading : UserControl
    {
        public TabLoading()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            Alririo.CareCenter.ACCUIElements.WaitingAnimation wa = new Alririo.CareCenter.ACCUIElements.WaitingAnimation();
            gdRoot.Children.Add(wa);
        }
    }
}
