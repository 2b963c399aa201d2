namespace ACCSupportMonitor
{
    /// <summary>
    /// Per-user registry names and files of the OOBE registration reminder.
    /// </summary>
    public static class CommDef
    {
        public const string _UserRegistryPath = @"SOFTWARE\OEM\CareCenter\Support\MonitorSendOOBE";
        public const string _DoNotRemindMeKey = "DoNotRemindMe";
        public const string _BootTime = "BootTime";
        /// <summary>
        /// XML file with root/SN; when missing the serial number comes from WMI.
        /// </summary>
        public const string _SerialNumberFile = @"C:\ProgramData\Alririo\CareCenter\SerialNumber.xml";
        /// <summary>
        /// appSettings key of the registration web service address in the host program's config.
        /// </summary>
        public const string _WebServiceSetting = "RegistrationWebService";
        /// <summary>
        /// AddBootTime caps the counter here; from this boot on nothing is sent.
        /// </summary>
        public const int _BootTimeLimit = 4;
    }
}
