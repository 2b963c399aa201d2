/*
 * Maps a device type to the matching element control for a DiagnosticCg page, passing that page to
 * each control's constructor.
 */
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;
using Monitor_daNetLib4;
using Alririo.ADS.Manager;
using Alririo.CareCenter.ACCPlugin;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    public class CgElementCtlBuilder
    {
        private DiagnosticCg _pDiagnosticCg;
        private DeviceType _enDeviceType;

        public CgElementCtlBuilder(DiagnosticCg diagnosticCg, DeviceType dType)
        {
            _pDiagnosticCg = diagnosticCg;
            _enDeviceType = dType;
        }

        /// <summary>
        /// Each call builds a new control; nothing is cached here.
        /// </summary>
        public CgElementCtl Build()
        {

            switch (_enDeviceType)
            {
                case DeviceType.HardDisk:
                    return new HddElementCtl(_pDiagnosticCg);

                case DeviceType.BatteryManager:
                    return new BatteryElementCtl(_pDiagnosticCg);

                case DeviceType.Network:
                    return new NetworkElementCtl(_pDiagnosticCg);

                case DeviceType.RAM:
                    return new MemoryElementCtl(_pDiagnosticCg);
            }
            // Any other DeviceType yields null, so callers must pass one of the four handled
            // values.
            return null;
        }
    }
}
