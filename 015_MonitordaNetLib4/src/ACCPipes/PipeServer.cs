/*
 * Receives objects over a named pipe and hands each one to subscribers according to its runtime
 * type. Listen stores the pipe name and starts a background thread. On each pass the thread
 * creates one inbound server instance, waits for a client, reads everything the client writes and
 * passes the bytes to PipeDef.DeSerialize. RaiseMessage then raises one of three events, so
 * handlers run on the listener thread. Errors are logged and the loop tries again after a second,
 * so it keeps running until the process ends.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using LogDebug;

namespace ACCPipes
{
    public delegate void DelegateMessage_BG_To_UI(RunningStatusData data);
    public delegate void DelegateMessage_UI_To_BG(TransferData data);
    public delegate void DelegateMessage_Checkup_SMART(int arg);

    public class PipeServer
    {
        public enum PipeServerType
        {
            Main = 0,
            BackgroundToUI = 1
        }

        public event DelegateMessage_BG_To_UI PipeMessage_BG_To_UI;
        public event DelegateMessage_UI_To_BG PipeMessage_UI_To_BG;
        public event DelegateMessage_Checkup_SMART PipeMessage_Checkup_SMART;

        /// <summary>
        /// Used only to tag log lines.
        /// </summary>
        private PipeServerType _type;
        private string _pipeName = string.Empty;
        private Thread _listenThread;

        public PipeServer() : this(PipeServerType.Main)
        {
        }

        public PipeServer(PipeServerType _serverType)
        {
            _type = _serverType;
        }

        public void Listen(string PipeName)
        {
            _pipeName = PipeName;
            _listenThread = new Thread(ListenProc);
            // A background thread does not keep the process alive once the foreground threads end.
            _listenThread.IsBackground = true;
            _listenThread.Start();
        }

        private void ListenProc()
        {
            while (true)
            {
                try
                {
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(_pipeName, PipeDirection.In,
                        NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        pipe.WaitForConnection();
                        MemoryStream ms = new MemoryStream();
                        // CopyTo returns only when the client closes its end, so each connection
                        // carries one message.
                        pipe.CopyTo(ms);
                        if (ms.Length > 0)
                        {
                            RaiseMessage(PipeDef.DeSerialize(ms.ToArray()));
                        }
                    }
                }
                catch (Exception ee)
                {
                    Log.e("[PipeServer] " + _type + " Listen " + _pipeName + " exception --> " + ee.Message);
                    // The pause keeps a pipe that fails at once from spinning the loop.
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Objects of any other type, and events that have no subscribers, are dropped without a
        /// log entry.
        /// </summary>
        private void RaiseMessage(object data)
        {
            if (data is RunningStatusData)
            {
                PipeMessage_BG_To_UI?.Invoke((RunningStatusData)data);
            }
            else if (data is TransferData)
            {
                PipeMessage_UI_To_BG?.Invoke((TransferData)data);
            }
            else if (data is int)
            {
                PipeMessage_Checkup_SMART?.Invoke((int)data);
            }
        }
    }
}
