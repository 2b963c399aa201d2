/*
 * Counts the disconnects reported for a mobile broadband connection and runs a reconnect wait
 * around them. Each completed disconnect does one of two things. It starts ReconnectTimer, or,
 * once the count passes the threshold, it stops both timers, unregisters the sink from
 * ConnectionPoint using cookie and sends a Failed result through EventSender. A successful connect
 * that completes while ReconnectTimer is running sets ReConnected and stops that timer, so the
 * caller can read ReConnected to see whether the connection recovered.
 */
using DiagnosticEvent;
using LogDebug;
using MbnApi;
using System;
using System.Runtime.InteropServices.ComTypes;

namespace MobileBroadbandDevice
{
    public class ConnectionEventsSink : IMbnConnectionEvents
    {
        /// <summary>
        /// Nothing here resets it, so it keeps growing for as long as the sink exists.
        /// </summary>
        public int DisconnectCount = 0;
        private int DisconnectTimesThreshold = 0; 
        public bool ReConnected = false;
        private System.Timers.Timer CheckTimer;
        private System.Timers.Timer ReconnectTimer;
        private EventSender ResultSender;
        private IConnectionPoint ConnectionPoint;
        /// <summary>
        /// Unadvise is called with this value, so the caller must set it to the registration cookie
        /// for ConnectionPoint before disconnects can pass the threshold.
        /// </summary>
        public int cookie;

        public ConnectionEventsSink(TestProgressEventHandler tProgressEvent, String sType,String sDeviceTypeForMulitDevice,int iThreshold , System.Timers.Timer tCheckTimer, System.Timers.Timer tReconnectTimer,IConnectionPoint iConnectionPoint)
        {
            this.ResultSender = new EventSender(tProgressEvent, sType,sDeviceTypeForMulitDevice);
            this.DisconnectTimesThreshold = iThreshold;
            this.CheckTimer = tCheckTimer;
            this.ReconnectTimer = tReconnectTimer;
            this.ConnectionPoint = iConnectionPoint;
        }

        public void OnConnectComplete(IMbnConnection newConnection, uint requestID, int status)
        {
            Log.d("[MobileBroadbandDevice] IMbnConnectionEvents() OnConnectComplete: " + newConnection.InterfaceID);
            // Only a connect that completes successfully while waiting for a reconnect counts;
            // other connects are ignored.
            if (ReconnectTimer.Enabled && status == 0)
            {
                this.ReConnected = true;
                ReconnectTimer.Stop();
                ReconnectTimer.Enabled = false;
            }
        }

        public void OnConnectStateChange(IMbnConnection newConnection)
        {
            MBN_ACTIVATION_STATE activationState = 0;
            string strActivationState = string.Empty;

            newConnection.GetConnectionState(out activationState, out strActivationState);
            Log.d("[MobileBroadbandDevice] IMbnConnectionEvents() OnConnectStateChange: " + newConnection.InterfaceID + " - " + activationState);
        }

        public void OnDisconnectComplete(IMbnConnection newConnection, uint requestID, int status)
        {
            try
            {
                Log.d("[MobileBroadbandDevice] IMbnConnectionEvents() OnDisconnectComplete: " + newConnection.InterfaceID);
                // Cleared on every disconnect, so only a later successful connect can set it
                // again.
                this.ReConnected = false;
                DisconnectCount = DisconnectCount + 1;
                // The test is strictly greater than. With a threshold of 2, the first and second
                // disconnects start a reconnect wait and the third fails the test.
                if (DisconnectCount > DisconnectTimesThreshold)
                {
                    CheckTimer.Stop();
                    ReconnectTimer.Stop();
                    this.ConnectionPoint.Unadvise(this.cookie);
                    Log.d("[MobileBroadbandDevice] IMbnConnectionEvents() icp.Unadvise: " + this.cookie);
                    this.ResultSender.SendProgress(100 ,TestProgressEventArgs.TestStatus.Failed, String.Format("The disconnect count({0}) is over the allowed times({1})", DisconnectCount, DisconnectTimesThreshold));
                }
                else
                {
                    ReconnectTimer.Enabled = true;
                    ReconnectTimer.Start();
                }
            }
            catch (Exception e)
            {
                // Any failure in this handler, including one from Unadvise, is only logged and
                // never sent as a test result.
                Log.e("[MobileBroadbandDevice] IMbnConnectionEvents()", e);
            }
        }

        /// <summary>
        /// Required by the interface; voice call changes play no part in the count.
        /// </summary>
        public void OnVoiceCallStateChange(IMbnConnection newConnection)
        {
            
        }
    }
}
