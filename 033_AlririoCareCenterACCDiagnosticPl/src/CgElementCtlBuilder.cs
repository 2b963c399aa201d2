/*
 * Creates the element control for one device type, handing each new control the DiagnosticCg page
 * it belongs to; a builder keeps its page and type from construction and returns a new control on
 * every Build call.
 */
using System.Windows.Controls;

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
                default:
                    // Any other device type gives null; DiagnosticCg only passes the four types
                    // handled above.
                    return null;
            }
        }
    }
}
