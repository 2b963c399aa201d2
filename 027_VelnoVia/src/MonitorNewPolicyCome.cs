using Alririo.CareCenter.ACCNotifyShow;
using Alririo.CareCenter.ACCUtilities;
using static Alririo.CareCenter.ACCUtilities.GADefine;
using Microsoft.Win32;
using MonitorControlLib;
using RegistryUtils;
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace VelnoVia
{
    /// <summary>
    /// Watches the fleet agent's policy key under HKLM. When it changes and the key still exists,
    /// it shows a notification, logs it to notification history and sends an analytics event.
    /// </summary>
    class MonitorNewPolicyCome : IMonitorObject
    {
        RegistryMonitor RM;
        private const string _AOMAgentPolicyRegPath = @"Software\OEM\Office Manager Agent\ACC_Policy";
        string _mainProgramNameACC;
        string _mainProgramNameQuateLin;
        string _targetName;
        /// <summary>
        /// It is called by system when starting check. 
        /// Anything like creating system event monitors, starting the COM objects can be put here.
        /// </summary>
        /// <returns></returns>
        public override bool StartMonitor()
        {
            string MyDocument = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Goes up one level from the plugin's folder to find the main executables.
            MyDocument = Directory.GetParent(MyDocument).FullName;
            _mainProgramNameACC = MyDocument + @"\CareCenter.exe";
            _mainProgramNameQuateLin = MyDocument + @"\ControlCenter.exe";
            _targetName = "";
            // CareCenter.exe is preferred over ControlCenter.exe. When neither file is found,
            // clicking a notification launches nothing.
            if (File.Exists(_mainProgramNameACC))
            {
                _targetName = _mainProgramNameACC;
            }
            else if (File.Exists(_mainProgramNameQuateLin))
            {
                _targetName = _mainProgramNameQuateLin;
            }
            try
            {

                // A missing key yields null and is passed straight to RegistryMonitor. Exceptions
                // turn into a false return rather than propagating.
                Microsoft.Win32.RegistryKey targetKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(_AOMAgentPolicyRegPath);
                RM = new RegistryMonitor(targetKey);
                RM.RegChanged += new EventHandler(RM_RegChanged);
                RM.Start();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        private void RM_RegChanged(object sender, EventArgs e)
        {
            // Deleting the key also raises a change. The existence check keeps a removal from
            // being announced as a new policy.
            if(this.IsPolicyRegExist())
            {
                // The localized text comes from the WPF application resources. This assumes
                // Application.Current is set in this process.
                string MyText = Application.Current.Resources["MUI_POLICY_NOTIFY"] as string;
                if(MyText == null)
                {
                    // Fallback text used when the resource is missing or is not a string.
                    MyText = "There is a new policy comming from Alririo Office Manager console, you can launch Alririo ControlCenter to view the change";
                }
                // The notification is shown before analytics and logging, so a failure in either
                // of those does not prevent it.
                ShowNotify("AOM Agent", MyText, NPI_BalloonClick, NPI_ToastClick);
                // GA out new policy coming
                MonitorPlugin._ga.SendData((ActionName)Enum.Parse(typeof(ActionName), "NOTIFY"), (ActionValue)Enum.Parse(typeof(ActionValue), "NewPolicy"));
                // Write the logs to Notification History
                try
                {
                    // A failure to write history is swallowed, so the change handler never throws
                    // because of logging.
                    LogHistory.In("AOM Agent", MyText, "AOM_Agent", true, LogHistory.iconImg.None);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// The same NotifyClick analytics event is sent for balloon and toast clicks before the
        /// main program is launched.
        /// </summary>
        private void NPI_BalloonClick(object sender, EventArgs e)
        {
            // GA out balloon clicked
            MonitorPlugin._ga.SendData((ActionName)Enum.Parse(typeof(ActionName), "NOTIFY"), (ActionValue)Enum.Parse(typeof(ActionValue), "NotifyClick"));
            LaunchMain();
        }
        private void NPI_ToastClick(object sender, EventArgs e)
        {
            // GA out toast clicked
            MonitorPlugin._ga.SendData((ActionName)Enum.Parse(typeof(ActionName), "NOTIFY"), (ActionValue)Enum.Parse(typeof(ActionValue), "NotifyClick"));
            LaunchMain();
        }

        private void LaunchMain()
        {
            // Launch QuateLin
            if (_targetName != "")
            {
                System.Diagnostics.ProcessStartInfo proc = new System.Diagnostics.ProcessStartInfo(_targetName);
                proc.Arguments = "FromNotification";
                System.Diagnostics.Process.Start(proc);
            }
        }
        /// <summary>
        /// It is called by system when stopping check. 
        /// Freeing resources or stopping the COM objects can be put here.
        /// </summary>
        /// <returns></returns>
        public override bool StopMonitor()
        {
            try
            {
                // RM is null when StartMonitor threw before constructing it.
                if (RM != null)
                {
                    RM.Dispose();
                }

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// It is called when MonitorController is scheduled to update monitor objects.
        /// MonitorController will periodically call this object to update its status,
        /// maybe it is to update the setting of the monitor object,
        /// maybe it is to sync some info between monitor object and the OBJSocket.dll...flexible. 
        /// </summary>
        /// <returns></returns>
        public override bool UpdateMonitor()
        {
            return true;
        }
        private bool IsPolicyRegExist()
        {
            try
            {
                // Opening the key is the whole test, and any exception is treated as absent. The
                // returned handle is not disposed.
                Microsoft.Win32.RegistryKey Reg2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(_AOMAgentPolicyRegPath);
                if (Reg2 != null)
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }
    }


}
