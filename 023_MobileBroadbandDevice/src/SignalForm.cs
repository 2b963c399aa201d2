using System;
using MbnApi;

namespace MobileBroadbandDevice
{
    /// <summary>
    /// Signal Check of a mobile broadband adapter: the WiFiDevice signal form, with the strength read through the
    /// adapter's IMbnSignal (0-31, 99 unknown).
    /// </summary>
    public class SignalForm : WiFiDevice.SignalForm
    {
        private const uint MBN_RSSI_MAX = 31;
        private readonly string m_InterfaceID;

        public SignalForm(string name, string interfaceID) : base(name)
        {
            m_InterfaceID = interfaceID;
        }

        protected override uint GetSignalQuality()
        {
            IMbnInterfaceManager ifManager = new MbnInterfaceManager();
            uint strength = ((IMbnSignal)ifManager.GetInterface(m_InterfaceID)).GetSignalStrength();
            return strength > MBN_RSSI_MAX ? 0 : strength * 100 / MBN_RSSI_MAX;
        }
    }
}
