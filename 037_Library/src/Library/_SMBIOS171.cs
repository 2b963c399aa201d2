/*
 * Records device support as one overall flag plus one DeviceSupport entry per device type, each
 * created by its field initializer so none is null on a new object. Each entry pairs a support
 * flag with integer vendor and product IDs. All of these default to false and zero until set.
 */
namespace Library
{
    public class _SMBIOS171
    {
        public bool IsFunctionSupport { get; set; }

        /// <summary>
        /// Each device field gets its own DeviceSupport instance, so setting one entry never
        /// affects another.
        /// </summary>
        public DeviceSupport GPU = new DeviceSupport();
        public DeviceSupport LAN = new DeviceSupport();
        public DeviceSupport CardRader = new DeviceSupport();
        public DeviceSupport CCD = new DeviceSupport();
        public DeviceSupport Audio = new DeviceSupport();
        public DeviceSupport FingerPrint = new DeviceSupport();
        public DeviceSupport WirelessLAN = new DeviceSupport();
        public DeviceSupport BT = new DeviceSupport();
        public DeviceSupport WiMax = new DeviceSupport();
        /// <summary>
        /// The leading underscore is needed because an identifier cannot begin with a digit.
        /// </summary>
        public DeviceSupport _3G = new DeviceSupport();
        public DeviceSupport TouchPad = new DeviceSupport();
        public DeviceSupport TVTunerCard = new DeviceSupport();
        public DeviceSupport TPMTCM = new DeviceSupport();
        public DeviceSupport GSensor = new DeviceSupport();
        public DeviceSupport SmartCad = new DeviceSupport();
        public DeviceSupport NFC = new DeviceSupport();
        public DeviceSupport PrecisionTouchPad = new DeviceSupport();

        /// <summary>
        /// VID and PID are plain ints that are not checked against IsSupport.
        /// </summary>
        public class DeviceSupport
        {
            public bool IsSupport { get; set; }
            public int VID { get; set; }
            public int PID { get; set; }
        }

    }
}
