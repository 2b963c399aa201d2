/*
 * Wraps a progress handler together with a fixed test type and device name, so callers only supply
 * percentage, status and log text. Every report goes out under the fixed test name Connection
 * Stability Test.
 */
using System;
using DiagnosticEvent;

namespace MobileBroadbandDevice
{
    public class EventSender
    {
        private String Type;
        private String DeviceTypeForMulitDevice;

        private TestProgressEventHandler TestProgressEvent;
        public EventSender(TestProgressEventHandler testProgressEvent, String type, String deviceTypeForMulitDevice)
        {
            this.TestProgressEvent = testProgressEvent;
            this.Type = type;
            this.DeviceTypeForMulitDevice = deviceTypeForMulitDevice;
        }

        public void SendProgress(int Percentage, TestProgressEventArgs.TestStatus tStatus, String sLog)
        {
            // When no handler is attached, reports are dropped without any error.
            if (TestProgressEvent != null)
            {
                TestProgressEvent(this, new TestProgressEventArgs(Type, DeviceTypeForMulitDevice, "Connection Stability Test", Percentage, "Connection Stability Test",  sLog, tStatus));
            }
        }
    }
}
