/*
 * Loading view that adds a new WaitingAnimation into gdRoot whenever the grid raises Loaded, which
 * WPF can do again after the element is reattached.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// tabloadng.xaml 的互動邏輯
    /// </summary>
    public partial class TabLoading : UserControl
    {
        public TabLoading()
        {
            InitializeComponent();
        }
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            WaitingAnimation szr = new WaitingAnimation();
            gdRoot.Children.Add(szr);
        }
    }
}
