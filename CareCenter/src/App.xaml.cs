using System;
using System.IO;
using System.Windows;
using LogDebug;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.Host
{
    /// <summary>
    /// The host program: shows the plug-ins' tiles and pages, serves the "CareCenter" pipe and
    /// handles the arguments Update, eRecovery, FromNotification, deletejunkfiles, diskdefragment.
    /// </summary>
    public partial class App : Application
    {
        private PipeCommandServer _pPipeServer = new PipeCommandServer();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Log.i("[CareCenter] Start, args: " + string.Join(" ", e.Args));

            // The engines and plug-ins find Plugin\, ADSPlugin\ and RAM_TEST.exe from the working directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            MainWindow window = new MainWindow();
            MainWindow = window;
            window.Show();
            // The tune-up pages take these arguments only when made, before the plug-in makes them for its tiles.
            window.LoadPlugins(Array.Find(e.Args, a => a.ToLowerInvariant() == "deletejunkfiles" || a.ToLowerInvariant() == "diskdefragment"));

            _pPipeServer.CloseRequested += () => Dispatcher.BeginInvoke(new Action(() => window.Close()));
            _pPipeServer.PageRequested += type => Dispatcher.BeginInvoke(new Action(() => window.ShowPluginPage(type, string.Empty)));
            _pPipeServer.Start();

            foreach (string arg in e.Args)
            {
                switch (arg.ToLowerInvariant())
                {
                    case "update":
                        window.ShowPluginPage(PluginType.Update, string.Empty);
                        break;
                    case "erecovery":
                        window.ShowPluginPage(PluginType.eRecovery, string.Empty);
                        break;
                    case "deletejunkfiles":
                    case "diskdefragment":
                        window.ShowPluginPage(PluginType.TuneUp, arg);
                        break;
                    case "fromnotification":
                        // Opened from a notification: the main window with its tiles.
                        break;
                    default:
                        Log.w("[CareCenter] Unknown argument: " + arg);
                        break;
                }
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _pPipeServer.Stop();
            ((MainWindow)MainWindow).ReleasePlugins();
            base.OnExit(e);
        }
    }
}
