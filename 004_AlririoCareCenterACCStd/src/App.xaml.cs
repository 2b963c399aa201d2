using System;
using System.IO;
using System.Windows;
using LogDebug;

namespace Alririo.CareCenter.ACCStd
{
    /// <summary>
    /// The background program: its hidden main window hosts the monitors, the check-up manager and
    /// the pipe servers.
    /// </summary>
    public partial class App : Application
    {
        private MainWindow _mainWindow;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Plugin\ and RAM_TEST.exe are found from the working directory, as in the host.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/AlririoCareCenterACCStd;component/src/Resources/Strings.xaml") });
            Log.i("[ACCStd] OnStartup");
            _mainWindow = new MainWindow();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.i("[ACCStd] OnExit");
            if (_mainWindow != null)
                _mainWindow.Release();
            base.OnExit(e);
        }
    }
}
