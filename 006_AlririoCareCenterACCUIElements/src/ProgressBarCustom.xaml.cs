/*
 * Code-behind for a custom progress bar control; its only logic is loading the XAML-defined layout
 * in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// ProgressBarCustom.xaml 的互動邏輯
    /// </summary>
    public partial class ProgressBarCustom : UserControl
    {
        public ProgressBarCustom()
        {
            InitializeComponent();
        }
    }
}
