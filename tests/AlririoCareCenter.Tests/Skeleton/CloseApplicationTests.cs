using System;
using System.IO.Pipes;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace AlririoCareCenter.Tests
{
    public class CloseApplicationTests
    {
        [Fact]
        public void SendsTheCloseRecordToTheCareCenterPipe()
        {
            using (NamedPipeServerStream server = new NamedPipeServerStream("CareCenter", PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                Task wait = server.WaitForConnectionAsync();
                Type program = Type.GetType("CloseApplication.Program, CloseApplication", true);
                program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
                Assert.True(wait.Wait(5000));

                byte[] record = new byte[12];
                int read = 0;
                while (read < record.Length)
                {
                    int n = server.Read(record, read, record.Length - read);
                    if (n == 0) break;
                    read += n;
                }
                Assert.Equal(12, read);
                Assert.Equal(unchecked((int)0xFFFFFBFF), BitConverter.ToInt32(record, 0));
                Assert.Equal(0, BitConverter.ToInt32(record, 4));
                Assert.Equal(0, BitConverter.ToInt32(record, 8));
            }
        }
    }
}
