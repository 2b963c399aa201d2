/*
 * Runs a background thread that serves the named pipe one client at a time, reads a fixed-size
 * record from each connection, turns it into a NAMEDPIPE_COMMAND and raises CloseRequested or
 * PageRequested. The events fire on the listener thread, so subscribers marshal to the UI thread
 * themselves. Stop sets the stop flag and connects once so the blocked WaitForConnection returns
 * and the loop ends.
 */
using System;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using LogDebug;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.Host
{
    /// <summary>
    /// Listens on the named pipe "CareCenter" for the 12-byte {Command, State, Data} record that
    /// CloseApplication and the live-update checker send. Command 0xFFFFFBFF closes the program;
    /// any other Command is the plug-in type whose page is to be shown (3 = Update).
    /// </summary>
    public class PipeCommandServer
    {
        public const string PipeName = "CareCenter";
        /// <summary>
        /// unchecked lets the unsigned bit pattern be held as an int for comparison with the signed
        /// Command field.
        /// </summary>
        public const int CloseCommand = unchecked((int)0xfffffbff);

        /// <summary>
        /// Sequential layout of three ints gives 12 bytes, which sets the read buffer size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NAMEDPIPE_COMMAND
        {
            public int Command;
            public int State;
            public int Data;
        };

        public event Action CloseRequested;
        public event Action<PluginType> PageRequested;

        private Thread _pListenThread = null;
        /// <summary>
        /// volatile because Stop writes it from another thread while the listener reads it.
        /// </summary>
        private volatile bool _bStop = false;

        public void Start()
        {
            _bStop = false;
            _pListenThread = new Thread(Listen);
            _pListenThread.IsBackground = true;
            _pListenThread.Start();
        }

        /// <summary>
        /// Wakes the waiting listener with an empty connection so that its thread ends.
        /// </summary>
        public void Stop()
        {
            _bStop = true;
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    client.Connect(500);
                }
            }
            catch (Exception ex)
            {
                Log.e("[PipeCommandServer] Stop", ex);
            }
        }

        private void Listen()
        {
            byte[] buffer = new byte[Marshal.SizeOf(typeof(NAMEDPIPE_COMMAND))];
            while (!_bStop)
            {
                try
                {
                    using (NamedPipeServerStream server = new NamedPipeServerStream(PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte))
                    {
                        server.WaitForConnection();
                        int read = 0;
                        int count;
                        // Reads until 12 bytes arrive or the client closes; the wake-up connection
                        // from Stop sends nothing, reads 0 bytes and is not logged.
                        while (read < buffer.Length && (count = server.Read(buffer, read, buffer.Length - read)) > 0)
                        {
                            read += count;
                        }
                        if (read == buffer.Length)
                        {
                            HandleRecord(BytesToCommand(buffer));
                        }
                        else if (!_bStop)
                        {
                            Log.w("[PipeCommandServer] short record: " + read + " bytes");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After Stop an exception ends the loop; otherwise it is logged and the loop
                    // waits a second before making a new pipe, so a failing create does not spin.
                    if (_bStop)
                    {
                        break;
                    }
                    Log.e("[PipeCommandServer] Listen", ex);
                    Thread.Sleep(1000);
                }
            }
        }

        internal static NAMEDPIPE_COMMAND BytesToCommand(byte[] bytes)
        {
            // Pins the buffer so its address stays fixed while PtrToStructure copies the bytes as
            // they are into the fields; the handle is freed in every case.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (NAMEDPIPE_COMMAND)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(NAMEDPIPE_COMMAND));
            }
            finally
            {
                handle.Free();
            }
        }

        private void HandleRecord(NAMEDPIPE_COMMAND command)
        {
            Log.i("[PipeCommandServer] Command=" + command.Command + " State=" + command.State + " Data=" + command.Data);
            if (command.Command == CloseCommand)
            {
                CloseRequested?.Invoke();
            }
            else if (Enum.IsDefined(typeof(PluginType), command.Command))
            {
                PageRequested?.Invoke((PluginType)command.Command);
            }
        }
    }
}
