using static Alririo.CareCenter.ACCUtilities.GADefine;
using Alririo.CareCenter.ACCUtilities;
using MonitorControlLib;
using RegistryUtils;
using System;
using System.IO;
using System.Reflection;

namespace VelnoVia
{
    /// <summary>
    /// Watches the fleet agent's software-deployment key under HKLM. Unlike the policy monitor, a
    /// change here only re-checks that the key exists and shows nothing.
    /// </summary>
    class MonitorNewSoftwareCome : IMonitorObject
    {
        RegistryMonitor RM;
        private const string _AOMAgentSWDeploymentRegPath = @"Software\OEM\Office Manager Agent\ACC_Software";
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
            // The main programs are looked for one directory above the folder holding this
            // assembly.
            string MyDocument = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            MyDocument = Directory.GetParent(MyDocument).FullName;
            _mainProgramNameACC = MyDocument + @"\CareCenter.exe";
            _mainProgramNameQuateLin = MyDocument + @"\ControlCenter.exe";
            _targetName = "";
            // CareCenter.exe wins when both executables exist. When neither exists _targetName
            // stays empty and LaunchMain does nothing.
            if(File.Exists(_mainProgramNameACC))
            {
                _targetName = _mainProgramNameACC;
            }
            else if(File.Exists(_mainProgramNameQuateLin))
            {
                _targetName = _mainProgramNameQuateLin;
            }
            try
            {
                // OpenSubKey returns null when the key is absent, and that null is handed to
                // RegistryMonitor as is. Any exception here makes StartMonitor report failure.
                Microsoft.Win32.RegistryKey targetKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(_AOMAgentSWDeploymentRegPath);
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
            // The result of the existence check is discarded, so a change to this key has no
            // visible effect.
            this.IsSWDeploymentRegExist();
        }
        /// <summary>
        /// The balloon and toast handlers send the same NotifyClick event and launch the same
        /// program. Nothing in this class subscribes them.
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
            if(_targetName != "")
            {
                System.Diagnostics.ProcessStartInfo proc = new System.Diagnostics.ProcessStartInfo(_targetName);
                // "FromNotification" tells the launched program it was opened from a notification.
                // The receiving side depends on this exact string.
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
                // RM stays null when StartMonitor failed before creating it, so stopping is still
                // allowed.
                if(RM != null)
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
        /// <summary>
        /// Only reports whether the key can be opened. The key handle is never closed, and an
        /// exception counts as "not present".
        /// </summary>
        private bool IsSWDeploymentRegExist()
        {
            try
            {
                Microsoft.Win32.RegistryKey Reg2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(_AOMAgentSWDeploymentRegPath);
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
