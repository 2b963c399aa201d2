/*
 * Holds the identifier and firmware version of a mobile broadband device as a Device subtype.
 */
using DiagnosticPlugin;

namespace DeviceDiagnoser
{
    public class MobileBroadband : Device
    {
        public string m_DeviceID;
        public string m_FirmwareVersion;

        public MobileBroadband(string deviceID, string firmwareVersion)
        {
            m_DeviceID = deviceID;
            m_FirmwareVersion = firmwareVersion;
        }
    }
}
