/*
 * StartMonitor checks two Tools values, the do-not-remind registry value and the boot counter, and
 * if neither stops it, starts a one-minute timer. Each tick calls Tools.NetworkExist. The first
 * tick that finds a network stops the timer and sends the registration once, so a failed send is
 * only logged and is not retried in this run. All three overrides return true whether or not
 * anything was started.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.Timers;
using LogDebug;
using MonitorControlLib;
using ACCSupportMonitor.WS_UAT_GREGV2;

namespace ACCSupportMonitor
{
    /// <summary>
    /// Registers the OOBE e-mail through the registration web service once the network is up,
    /// within the boot count limit and unless the user asked not to be reminded. 025 starts it even
    /// when its status value is missing from the registry.
    /// </summary>
    public class MonitorSendOOBE : IMonitorObject
    {
        private static string CLASSNAME = "[MonitorSendOOBE]";
        /// <summary>
        /// 60 * 1000 ms = 60,000 ms, so the network is checked once a minute.
        /// </summary>
        private int _networkCheckInterval = 60 * 1000;
        private System.Timers.Timer _networkTimer;

        public override bool StartMonitor()
        {
            if (Tools.GetDoNotRemindMeRegistry() == 1)
            {
                Log.i(CLASSNAME + " Do not remind me is set.");
                return true;
            }
            // Reached only when the do-not-remind value is not 1; with a limit of 4, any returned
            // count of 4 or more skips the timer.
            if (Tools.AddBootTime() >= CommDef._BootTimeLimit)
            {
                Log.i(CLASSNAME + " Boot count limit reached.");
                return true;
            }
            _networkTimer = new System.Timers.Timer(_networkCheckInterval);
            // Removing the handler before adding it leaves exactly one attached; on a new timer
            // the removal does nothing.
            _networkTimer.Elapsed -= new ElapsedEventHandler(CheckNetwork);
            _networkTimer.Elapsed += new ElapsedEventHandler(CheckNetwork);
            _networkTimer.Start();
            return true;
        }

        public override bool StopMonitor()
        {
            if (_networkTimer != null)
            {
                // If StartMonitor returned early, the timer is still null and nothing happens
                // here.
                _networkTimer.Elapsed -= new ElapsedEventHandler(CheckNetwork);
                _networkTimer.Stop();
            }
            return true;
        }

        public override bool UpdateMonitor()
        {
            return true;
        }

        private void CheckNetwork(object sender, ElapsedEventArgs e)
        {
            bool isConnected = false;
            try
            {
                // An exception here counts as no network, so the next tick tries again.
                isConnected = Tools.NetworkExist();
            }
            catch (Exception ex)
            {
                Log.e(CLASSNAME + " NetworkExist", ex);
            }
            if (!isConnected)
            {
                return;
            }
            // Stopping the timer first keeps later ticks from sending a second registration.
            StopMonitor();
            SendOOBE();
        }

        /// <summary>
        /// The service address is the host program's appSettings value; without it nothing is sent.
        /// </summary>
        private void SendOOBE()
        {
            // AppSettings reads the configuration of the running program.
            string url = ConfigurationManager.AppSettings[CommDef._WebServiceSetting];
            if (string.IsNullOrEmpty(url))
            {
                Log.w(CLASSNAME + " No " + CommDef._WebServiceSetting + " in the config.");
                return;
            }
            try
            {
                Registration registration = new Registration();
                registration.serialNumber = Tools.getSN();
                registration.brand = Tools.GetBrand();
                registration.country = Tools.GetCountry();
                registration.language = Tools.GetLanguage();
                registration.os = Tools.GetOS();

                WebServiceCustomerRegistrationTypeClient client = new WebServiceCustomerRegistrationTypeClient(new BasicHttpBinding(), new EndpointAddress(url));
                RegisterEmailOOBEV2Response response = client.RegisterEmailOOBEV2(new RegisterEmailOOBEV2() { registration = registration });
                client.Close();
                Log.i(CLASSNAME + " RegisterEmailOOBEV2 done.");
            }
            catch (Exception ex)
            {
                Log.e(CLASSNAME + " RegisterEmailOOBEV2", ex);
            }
        }
    }
}
