using System;
using System.Net.NetworkInformation;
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
        private readonly string m_Name;

        public SignalForm(string name) : base(name)
        {
            m_Name = name;
        }

        protected override uint GetSignalQuality()
        {
            IMbnInterfaceManager ifManager = new MbnInterfaceManager();
            foreach (IMbnInterface mbnInterface in ifManager.GetInterfaces())
            {
                foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (card.Id == mbnInterface.InterfaceID && card.Description == m_Name)
                    {
                        uint strength = ((IMbnSignal)mbnInterface).GetSignalStrength();
                        return strength > MBN_RSSI_MAX ? 0 : strength * 100 / MBN_RSSI_MAX;
                    }
                }
            }
            return 0;
        }
    }
}
