/*
 * Exercises the host's named-pipe command server end to end. Each test starts a new server,
 * attaches handlers that set a wait event, sends a command from outside and waits on that event.
 * It then stops the server in finally, so the pipe name is free for the next test. One test runs
 * the CloseApplication program's Main through reflection, and the other writes the raw 12-byte
 * record itself.
 */
using System;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using Alririo.CareCenter.Host;
using Xunit;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace AlririoCareCenter.Tests
{
    public class PipeCommandServerTests
    {
        [Fact]
        public void CloseApplicationClosesTheHost()
        {
            PipeCommandServer server = new PipeCommandServer();
            ManualResetEvent closed = new ManualResetEvent(false);
            server.CloseRequested += () => closed.Set();
            server.Start();
            try
            {
                // CloseApplication gives up quietly when the listener thread has not opened the pipe
                // yet, so it is started again until the record arrives.
                Type program = Type.GetType("CloseApplication.Program, CloseApplication", true);
                bool arrived = false;
                // Ten tries with a 500 ms wait each give the listener about five seconds to open
                // the pipe.
                for (int i = 0; i < 10 && !arrived; i++)
                {
                    // Main is non-public static, so it is found with those binding flags and
                    // called with an empty argument array.
                    program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
                    arrived = closed.WaitOne(500);
                }
                Assert.True(arrived);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void UpdateRecordAsksForTheUpdatePage()
        {
            PipeCommandServer server = new PipeCommandServer();
            // The starting value differs from the expected Update, so the final assert fails if
            // the handler never ran.
            PluginType requested = PluginType.MainUI;
            ManualResetEvent asked = new ManualResetEvent(false);
            server.PageRequested += type => { requested = type; asked.Set(); };
            // A close request also ends the wait, so a wrong command fails on the type check
            // instead of timing out.
            server.CloseRequested += () => asked.Set();
            server.Start();
            try
            {
                // As the live-update checker sends it: Command = PluginType.Update, State = Data = 0.
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", "CareCenter", PipeDirection.Out))
                {
                    client.Connect(5000);
                    // Three 4-byte integers: bytes 0 to 3 get the value 3, and bytes 4 to 11 stay
                    // zero.
                    byte[] record = new byte[12];
                    BitConverter.GetBytes(3).CopyTo(record, 0);
                    client.Write(record, 0, record.Length);
                }
                Assert.True(asked.WaitOne(5000));
                Assert.Equal(PluginType.Update, requested);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
