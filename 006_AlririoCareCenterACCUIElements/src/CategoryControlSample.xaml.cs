/*
 * A XAML-defined CategoryControl whose constructor only loads its markup, so it starts with no
 * child list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Alririo.CareCenter.ACCEvents;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for CategoryControlSample.xaml
    /// </summary>
    public partial class CategoryControlSample : CategoryControl
    {
        public CategoryControlSample()
        {
            InitializeComponent();
        }
    }
}
