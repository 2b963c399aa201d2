/*
 * On start, looks for one of two main program executables in the parent of this assembly's folder.
 * It then reads a user-level INI flag, and if that flag is unset it shows a notification and
 * writes a history log entry. Both notification click handlers launch the found program with the
 * "eRecovery" argument. _targetName is set only in StartMonitor and read by LaunchMain, so clicks
 * can start a program only after StartMonitor has found one. Stop and update do no work and return
 * true.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Diagnostics;
using Alririo.CareCenter.ACCUtilities;
using MonitorControlLib;
using System.IO;
using Alririo.CareCenter.ACCNotifyShow;


namespace ACCRecoveryMonitor
{
    class BackupReminder : IMonitorObject
    {
        private string _mainProgramNameACC;
        private string _mainProgramNameQuateLin;
        private string _targetName;
        ReadWriteIni _iniSetConfig = new ReadWriteIni();
        string strIniSection = "BackupNotify";
        string strIniKey = "NotifyCreateDFB";
        string iniValue = "";

        override public bool StartMonitor()
        {
            try
            {
                string executableLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Goes one directory up from the assembly, e.g. an assembly in C:\App\Plugins
                // gives C:\App.
                string folderLocation = Directory.GetParent(executableLocation).FullName;
                
                _mainProgramNameACC = folderLocation + "\\CareCenter.exe";
                _mainProgramNameQuateLin = folderLocation + "\\ControlCenter.exe";

                // Cleared first so that LaunchMain does nothing when neither file exists.
                // CareCenter.exe wins when both are present.
                _targetName = "";
                if (File.Exists(_mainProgramNameACC))
                {
                    _targetName = _mainProgramNameACC;
                }
                else if (File.Exists(_mainProgramNameQuateLin))
                {
                    _targetName = _mainProgramNameQuateLin;
                }

                // A null result becomes "" so the Equals checks cannot throw. The literal "NULL"
                // counts as unset too.
                iniValue = _iniSetConfig.GetIni(strIniSection, strIniKey, ReadWriteIni.IniLocation.User) ?? "";
                if (iniValue.Equals("") || iniValue.Equals("NULL"))
                {
                    string msg = System.Windows.Application.Current.Resources["Create_FD_Now"] as string;

                    ShowNotify("AlririoRecovery", msg, NPI_BalloonClick, NPI_ToastClick);
                    LogHistory.In("AlririoRecovery", "Create factory default back up now", "eRecovery", true, LogHistory.iconImg.None);
                }
            }
            catch (Exception ex)
            {
                // Any failure in path lookup, INI read or notification ends here and reports false
                // instead of true.
                return false;
            }

            return true;
        }
        

        private void NPI_BalloonClick(object sender, EventArgs e)
        {
            LaunchMain();
        }


        private void NPI_ToastClick(object sender, EventArgs e)
        {
            LaunchMain();
        }


        private void LaunchMain()
        {
            // Empty means StartMonitor found neither executable.
            if (_targetName != "")
            {
                ProcessStartInfo start = new ProcessStartInfo(_targetName);
                start.Arguments = "eRecovery";
                Process.Start(start);
            }
        }

        override public bool StopMonitor()
        {
            return true;
        }
        override public bool UpdateMonitor()
        {
            return true;
        }

    }
}
