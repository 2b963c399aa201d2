/*
 * Tests the notification log helpers against the current user's registry and a temporary working
 * folder. hardwareIn is expected to write a List entry with the given attributes to
 * notif_history.xml and to set the uinotify and change values. In is expected to send an
 * UpdateNotificationStatus record over the main pipe, with its arguments in order. Each test
 * records beforehand whether Software\OEM existed and deletes that tree only if the test created
 * it.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Xml;
using ACCPipes;
using Alririo.CareCenter.ACCNotifyShow;
using Microsoft.Win32;
using Xunit;

namespace AlririoCareCenter.Tests
{
    public class LogHistoryTests
    {
        /// <summary>
        /// The key where the code under test is expected to write uinotify and change.
        /// </summary>
        private const string NotifyKey = @"Software\OEM\CareCenter\Notification";
        private const string OemKey = @"Software\OEM";

        [Fact]
        public void HardwareIn_WritesHistoryFileAndMarksChange()
        {
            string work = Path.Combine(Path.GetTempPath(), "notify_" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(work, "C:", "ProgramData", "Alririo", "CareCenter", "Notification");
            // Mono's IOMAP maps neither Directory.CreateDirectory nor File.Exists, so the folder the code
            // creates is made here and only the new-file branch is reached.
            Directory.CreateDirectory(folder);
            string oldDir = Environment.CurrentDirectory;
            // Checked before the call, so cleanup removes only a key this test caused to exist.
            bool keyExisted = Registry.CurrentUser.OpenSubKey(OemKey) != null;
            try
            {
                Environment.CurrentDirectory = work;
                // The test expects the icon enum to be stored by name (DiskDefrag) and the false
                // flag to be stored as the string False.
                LogHistory.hardwareIn("Disk", "New drive", "SSD added", "HWMonitoring", false, LogHistory.iconImg.DiskDefrag);

                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(folder, "notif_history.xml"));
                // The folder starts empty, so the first List node is the entry just written.
                XmlElement item = (XmlElement)doc.SelectSingleNode("Notification/History/List");
                Assert.Equal("Disk", item.GetAttribute("Title"));
                Assert.Equal("SSD added", item.GetAttribute("HardwareDescription"));
                Assert.Equal("DiskDefrag", item.GetAttribute("Icon"));
                Assert.Equal("False", item.GetAttribute("CanClick"));
                RegistryKey key = Registry.CurrentUser.OpenSubKey(NotifyKey);
                // Compared as a boxed int, so uinotify must be stored as an integer 0, not as a
                // string.
                Assert.Equal(0, key.GetValue("uinotify"));
                Assert.NotNull(key.GetValue("change"));
            }
            finally
            {
                Environment.CurrentDirectory = oldDir;
                if (!keyExisted)
                    Registry.CurrentUser.DeleteSubKeyTree(OemKey, false);
                try { Directory.Delete(work, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void In_SendsUpdateNotificationStatusInReceiverOrder()
        {
            bool keyExisted = Registry.CurrentUser.OpenSubKey(OemKey) != null;
            try
            {
                // The server is created before In is called, so the pipe exists when the message
                // is sent. It allows one instance and reads only.
                using (NamedPipeServerStream listener = new NamedPipeServerStream(PipeDef._ACCPipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    // A late retry of an earlier test's sender may reach this pipe first: skip it.
                    Task<TransferData> received = Task.Run(() =>
                    {
                        while (true)
                        {
                            // Each pass accepts one sender and reads until that sender closes,
                            // because CopyTo runs to the end of the stream.
                            listener.WaitForConnection();
                            MemoryStream ms = new MemoryStream();
                            listener.CopyTo(ms);
                            TransferData data = (TransferData)PipeDef.DeSerialize(ms.ToArray());
                            if (data.Command == Commands.UpdateNotificationStatus)
                                return data;
                            // Disconnect frees the single instance so the next sender can connect.
                            listener.Disconnect();
                        }
                    });
                    LogHistory.In("Startup", "Too many apps", "TuneUp", true, LogHistory.iconImg.StartupApp);

                    // Wait gives up after 10 seconds and fails the test instead of blocking the
                    // run.
                    Assert.True(received.Wait(10000));
                    // All five arguments arrive as strings: the enum as its name and the bool as
                    // True.
                    Assert.Equal(new object[] { "Startup", "Too many apps", "TuneUp", "StartupApp", "True" }, received.Result.argList);
                    Assert.Equal(0, Registry.CurrentUser.OpenSubKey(NotifyKey).GetValue("uinotify"));
                }
            }
            finally
            {
                if (!keyExisted)
                    Registry.CurrentUser.DeleteSubKeyTree(OemKey, false);
            }
        }
    }
}
