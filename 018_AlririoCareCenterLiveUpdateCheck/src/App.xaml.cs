using System.Windows;

namespace Alririo.CareCenter.LiveUpdateChecker
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
    }
}
