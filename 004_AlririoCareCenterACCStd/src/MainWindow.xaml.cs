/*
 * Sets up the background program: it creates the tray icon that notifications use, starts the pipe
 * server singleton and reads the diagnostic manager's Instance, then loads and launches the
 * monitor plug-ins. Release stops the monitors, releases the diagnostic manager and removes the
 * tray icon.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using LogDebug;
using MonitorControlLib;

namespace Alririo.CareCenter.ACCStd
{
    /// <summary>
    /// Hidden window of the background program. It starts the pipe servers, the check-up manager
    /// and the monitor plug-ins found in the Monitor folder.
    /// </summary>
    public partial class MainWindow : Window
    {
        public const string MonitorFolder = "Monitor";

        public MainWindow()
        {
            InitializeComponent();

            // CommItem._AppIcon is shared: the pipe server's ShowNotify hands it to the balloon,
            // so it must exist before a showNotify request arrives.
            CommItem._AppIcon = new NotifyIcon();
            CommItem._AppIcon.Icon = SystemIcons.Application;
            CommItem._AppIcon.Text = "ACCStd";
            CommItem._AppIcon.Visible = true;

            ACCStdPipeServer.Instance.Start();

            DiagnosticManager_ACCStd_for_Memory manager = DiagnosticManager_ACCStd_for_Memory.Instance;

            // Plug-in failures are only logged, so the pipe servers keep running without monitors.
            try
            {
                MonitorManager.Instance.LoadPlugins(MonitorFolder);
                MonitorManager.Instance.LaunchManager();
            }
            catch (Exception ex)
            {
                Log.e("[ACCStd] MainWindow load monitors", ex);
            }
        }

        public void Release()
        {
            MonitorManager.Instance.StopAllMonitors();
            DiagnosticManager_ACCStd_for_Memory.Instance.Release();
            CommItem._AppIcon.Visible = false;
            // Hiding the icon before Dispose takes it off the tray at once.
            CommItem._AppIcon.Dispose();
        }
    }
}
