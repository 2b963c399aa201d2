using System;

namespace DiagnosticPlugin
{
    /// <summary>
    /// Raised by the device change detectors when a device interface arrives or is removed.
    /// </summary>
    public delegate void DeviceChangeEventHandler(object sender, EventArgs e);
}
