using System;
using System.Windows;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    /// <summary>
    /// Error suggestion
    /// </summary>
    public class NetworkSuggestion
    {
        /// <summary>
        /// Gets or sets Lan Connectivity Error
        /// </summary>
        public static String LanConnectivityError = (String)Application.Current.FindResource("Checkup_NwSg_Conn_Lan");

        /// <summary>
        /// Gets or sets Wifi Connectivity Error
        /// </summary>
        public static String WifiConnectivityError = (String)Application.Current.FindResource("Checkup_NwSg_Conn_Wifi");

        /// <summary>
        /// Gets or sets Mobile Connectivity Error
        /// </summary>
        public static String MobileConnectivityError = (String)Application.Current.FindResource("Checkup_NwSg_Conn_Mobile");

        /// <summary>
        /// Gets or sets Lan Wifi Connectivity Error
        /// </summary>
        public static String LanWifiConnectivityError = (String)Application.Current.FindResource("Checkup_NwSg_Conn_LanWifi");

        /// <summary>
        /// Gets or sets Lan Mobile Connectivity Error
        /// </summary>
        public static String LanMobileConnectivityError = (String)Application.Current.FindResource("Checkup_NwSg_Conn_LanMobile");

        /// <summary>
        /// Gets or sets Wifi Mobile Connectivity Error
        /// </summary>
        public static String WifiMobileConnectivityError = (String)Application.Current.FindResource("Checkup_NwSg_Conn_WifiMobile");

        /// <summary>
        /// Gets or sets Lan Wifi Mobile Connectivity Error
        /// </summary>
        public static String AllConnectivityError = (String)Application.Current.FindResource("Checkup_NwSg_Conn_All");

        /// <summary>
        /// Gets or sets Ip Error
        /// </summary>
        public static String IpError = (String)Application.Current.FindResource("Checkup_NwSg_Ip");

        /// <summary>
        /// Gets or sets Mobile Ping Error
        /// </summary>
        public static String MobilePingError = (String)Application.Current.FindResource("Checkup_NwSg_Ping_Mobile");

        /// <summary>
        /// Gets or sets Ping Error
        /// </summary>
        public static String PingError = (String)Application.Current.FindResource("Checkup_NwSg_Ping_LanWifi");
    }
}
