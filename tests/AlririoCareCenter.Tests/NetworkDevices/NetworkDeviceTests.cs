/*
 * Runs the network plug-ins' ping, download, connectivity and batch tests against local targets.
 * Each test builds an adapter and its manager, points the host's settings at a loopback address, a
 * temp file or a local port, and runs the adapter's test method on an STA thread. A Recorder
 * collects the adapter's progress events, and the last one at 100 percent or more is read as the
 * result. The settings and the managers' static cancel flags are shared by every test in the
 * process, so tests set what they need first and reset the flags in finally blocks. Cancel cases
 * start a second thread that calls the manager's CancelTest while the adapter's test is still
 * running.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ADCommonType;
using DiagnosticEvent;
using EthernetDevice;
using MobileBroadbandDevice;
using WiFiDevice;
using Xunit;

namespace AlririoCareCenter.Tests
{
    /// <summary>
    /// The network plug-ins' tests that run here: each adapter in ACC mode (no cable prompt), its forms shown under Xvfb.
    /// The host program's settings (DefaultPingAddress, DefaultDownloadAddress) are set in memory for this process.
    /// </summary>
    public class NetworkDeviceTests
    {
        /// <summary>
        /// Collects the progress events an adapter raises. They arrive on the STA test thread, so
        /// the list is locked on every add and read.
        /// </summary>
        private class Recorder
        {
            public readonly List<TestProgressEventArgs> Events = new List<TestProgressEventArgs>();

            public void OnProgress(object sender, TestProgressEventArgs e)
            {
                lock (Events)
                    Events.Add(e);
            }

            public TestProgressEventArgs Final
            {
                // The completion report is the last event at 100 percent or more. This is null
                // when the test never got that far, which the connectivity cancel test relies on.
                get { lock (Events) return Events.LastOrDefault(e => e.m_Percentage >= 100); }
            }
        }

        /// <summary>
        /// Mono builds AppSettings anew from the process's cached configuration on each read, so the setting goes there;
        /// on .NET Framework the cached collection itself is made writable.
        /// </summary>
        private static void SetAppSetting(string key, string value)
        {
            // The collection is fetched before the reflection so that the .NET Framework branch
            // unlocks and writes this same object.
            NameValueCollection settings = ConfigurationManager.AppSettings;
            object configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // When the config system has a non-public Configuration property, the Mono branch is
            // taken and the value goes into that cached configuration. When the property is
            // missing, the code falls through to the collection unlock below.
            PropertyInfo cached = configSystem.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance);
            if (cached != null)
            {
                Configuration config = (Configuration)cached.GetValue(configSystem);
                // Removing the key first makes the new value replace any earlier one instead of
                // sitting beside it.
                config.AppSettings.Settings.Remove(key);
                config.AppSettings.Settings.Add(key, value);
                return;
            }
            // The non-public IsReadOnly setter is cleared so the indexer on the next line can
            // assign.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings[key] = value;
        }

        /// <summary>
        /// A plug-in's adapter (built without a device: the Windows-host queries fail and are logged) and its manager.
        /// </summary>
        private static dynamic CreateAdapter(string kind, Recorder recorder, out dynamic manager)
        {
            dynamic adapter;
            // Any kind other than "Ethernet" or "WiFi" gets a mobile broadband adapter, including
            // "MobileBroadband" itself.
            switch (kind)
            {
                case "Ethernet":
                    adapter = new EthernetAdapter(null, 0, null, true);
                    manager = new EthernetManager();
                    break;
                case "WiFi":
                    adapter = new WiFiAdapter(null, 0, null, true);
                    manager = new WiFiManager();
                    break;
                default:
                    adapter = new MobileBroadbandAdapter(null, 0, true);
                    manager = new MobileBroadbandManager();
                    break;
            }
            // Generates the adapter's device type for index 0. The tests later pass
            // m_DeviceTypeForMulitDevice to CancelTest and SelectDevice to name this adapter.
            adapter.GenerateDeviceTypeForMulitDevice(0);
            adapter.m_TestProgressEvent += new TestProgressEventHandler(recorder.OnProgress);
            // Adding the adapter to the manager's device list ties the two together, so the cancel
            // and batch calls below can reach it.
            manager.m_DeviceList.Add(adapter);
            // Plain assignment replaces any handler already on the manager's event with one that
            // does nothing.
            manager.m_TestProgressEvent = new TestProgressEventHandler((s, e) => { });
            return adapter;
        }

        private static void RunOnStaThread(Action action)
        {
            Thread thread = new Thread(() => action());
            // STA is set because the tests drive the adapter's forms and prompts on this thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The thread gets 120000 ms, that is two minutes. If Join times out, the assertion
            // fails with the given message.
            Assert.True(thread.Join(120000), "test thread did not finish");
        }

        [Theory]
        [InlineData("Ethernet")]
        [InlineData("WiFi")]
        [InlineData("MobileBroadband")]
        public void PingTest_PassesWithRepliesFromLoopback(string kind)
        {
            // The loopback address answers echo requests locally, so the test needs no network.
            SetAppSetting("DefaultPingAddress", "127.0.0.1");
            Recorder recorder = new Recorder();
            dynamic manager;
            dynamic adapter = CreateAdapter(kind, recorder, out manager);

            RunOnStaThread(() => adapter.THREAD_PING_TEST());

            TestProgressEventArgs final = recorder.Final;
            Assert.NotNull(final);
            // The log is the assertion message, so a failure shows what the adapter reported.
            Assert.True(final.m_TestStatus == TestProgressEventArgs.TestStatus.Pass, final.m_Log);
            Assert.Contains("Reply from 127.0.0.1", final.m_Log);
            Assert.DoesNotContain("WARNING", final.m_Log);
        }

        [Theory]
        [InlineData("Ethernet")]
        [InlineData("WiFi")]
        [InlineData("MobileBroadband")]
        public void PingTest_FailsWithoutReplies(string kind)
        {
            // The limited broadcast address: no echo request to it is answered here, so all five tries fail at once.
            SetAppSetting("DefaultPingAddress", "255.255.255.255");
            Recorder recorder = new Recorder();
            dynamic manager;
            dynamic adapter = CreateAdapter(kind, recorder, out manager);
            try
            {
                RunOnStaThread(() => adapter.THREAD_PING_TEST());
            }
            finally
            {
                // Restored in finally so later tests see the loopback address even if this run
                // throws.
                SetAppSetting("DefaultPingAddress", "127.0.0.1");
            }

            Assert.Equal(TestProgressEventArgs.TestStatus.Failed, recorder.Final.m_TestStatus);
            Assert.DoesNotContain("Reply from", recorder.Final.m_Log);
        }

        [Theory]
        [InlineData("Ethernet")]
        [InlineData("WiFi")]
        [InlineData("MobileBroadband")]
        public void DownloadTest_ReportsPassFailAndCancelFromTheForm(string kind)
        {
            // A GUID in the name keeps parallel or repeated runs from sharing a file. The file's
            // 4096 zero bytes are what the download fetches.
            string file = Path.Combine(Path.GetTempPath(), "NetworkDeviceTests_" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(file, new byte[4096]);
            // Port 0 lets the OS pick a free port. The listener never accepts or answers, so an
            // HTTP request to it gets no response.
            TcpListener silentServer = new TcpListener(IPAddress.Loopback, 0);
            silentServer.Start();
            try
            {
                Recorder recorder = new Recorder();
                dynamic manager;
                dynamic adapter = CreateAdapter(kind, recorder, out manager);

                SetAppSetting("DefaultDownloadAddress", new Uri(file).AbsoluteUri);
                RunOnStaThread(() => adapter.THREAD_DOWNLOAD_TEST());
                Assert.Equal(TestProgressEventArgs.TestStatus.Pass, recorder.Final.m_TestStatus);

                // Nothing listens on a port just released, so the connection is refused.
                TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                // The assigned port is read before Stop, because afterwards nothing listens there.
                int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
                closed.Stop();
                SetAppSetting("DefaultDownloadAddress", "http://127.0.0.1:" + closedPort + "/file");
                RunOnStaThread(() => adapter.THREAD_DOWNLOAD_TEST());
                Assert.Equal(TestProgressEventArgs.TestStatus.Failed, recorder.Final.m_TestStatus);
                Assert.False(string.IsNullOrEmpty(recorder.Final.m_Log));

                // A server that never answers keeps the download open until the manager cancels the item.
                SetAppSetting("DefaultDownloadAddress", "http://127.0.0.1:" + ((IPEndPoint)silentServer.LocalEndpoint).Port + "/file");
                // Clearing the events makes Final reflect only the cancelled run, not the two runs
                // before it.
                recorder.Events.Clear();
                Thread cancel = new Thread(() =>
                {
                    // Waits up to 30000 ms for the download form to be visible. CancelTest is
                    // called even if that wait times out.
                    SpinWait.SpinUntil(() => adapter.downloadForm != null && adapter.downloadForm.Visible, 30000);
                    manager.CancelTest("Download Function Test", (string)adapter.m_DeviceTypeForMulitDevice);
                });
                cancel.Start();
                RunOnStaThread(() => adapter.THREAD_DOWNLOAD_TEST());
                cancel.Join();
                Assert.Equal(TestProgressEventArgs.TestStatus.Cancelled, recorder.Final.m_TestStatus);
            }
            finally
            {
                silentServer.Stop();
                File.Delete(file);
                // The cancel flags live on static hintMessage objects shared across tests, so all
                // three are cleared to keep a later test from starting out cancelled.
                EthernetManager.hintMessage.ResetCancelFlag();
                WiFiManager.hintMessage.ResetCancelFlag();
                MobileBroadbandManager.hintMessage.ResetCancelFlag();
            }
        }

        [Fact]
        public void ConnectivityCheck_CancelClosesTheCablePromptWithoutAFailure()
        {
            Recorder recorder = new Recorder();
            dynamic manager;
            EthernetAdapter adapter = CreateAdapter("Ethernet", recorder, out manager);
            adapter.SetSupportTestItem(false, false);
            // Cleared first so a cancel left over from an earlier test cannot close the prompt at
            // once.
            EthernetManager.hintMessage.ResetCancelFlag();
            Thread cancel = new Thread(() =>
            {
                // The 2000 ms delay gives the adapter thread time to open the cable prompt before
                // the cancel arrives.
                Thread.Sleep(2000);
                manager.CancelTest(EthernetManager.CONNECTIVITY_CHECK, adapter.m_DeviceTypeForMulitDevice);
            });
            cancel.Start();

            // No adapter has this (empty) interface ID, so the prompt stays open until the cancel.
            RunOnStaThread(() => adapter.THREAD_CONNECTIVITY_CHECK());
            cancel.Join();

            // The cancel set the flag, and the null Final shows that no completion report, and so
            // no failure, was raised.
            Assert.True(EthernetManager.hintMessage.bIsCancel);
            Assert.Null(recorder.Final);
            EthernetManager.hintMessage.ResetCancelFlag();
        }

        [Fact]
        public void DownloadHugeFile_TakesAFileOnANetworkShareByItsUncPath()
        {
            // GetUninitializedObject creates the form without running its constructor, so no
            // window is built. IsNetworkDrive is given only the path.
            DownloadHugeFileForm form = (DownloadHugeFileForm)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(DownloadHugeFileForm));
            // Suppressing finalization keeps the finalizer from running on the half-built form.
            GC.SuppressFinalize(form);
            MethodInfo isNetworkDrive = typeof(DownloadHugeFileForm).GetMethod("IsNetworkDrive", BindingFlags.Instance | BindingFlags.NonPublic);

            // A UNC path counts as a network drive, and a local temp path does not.
            Assert.True((bool)isNetworkDrive.Invoke(form, new object[] { @"\\server\share\huge.bin" }));
            Assert.False((bool)isNetworkDrive.Invoke(form, new object[] { Path.Combine(Path.GetTempPath(), "huge.bin") }));
        }

        [Fact]
        public void MobileBroadband_ParallelBatchReportsAllDone()
        {
            string file = Path.Combine(Path.GetTempPath(), "NetworkDeviceTests_" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(file, new byte[1024]);
            try
            {
                SetAppSetting("DefaultDownloadAddress", new Uri(file).AbsoluteUri);
                Recorder recorder = new Recorder();
                dynamic dynManager;
                MobileBroadbandAdapter adapter = CreateAdapter("MobileBroadband", recorder, out dynManager);
                MobileBroadbandManager manager = dynManager;
                MethodInfo relay = typeof(MobileBroadbandManager).GetMethod("TestProgressUpdate", BindingFlags.NonPublic | BindingFlags.Instance);
                // The manager's private TestProgressUpdate is subscribed to the adapter's event,
                // so the adapter's reports pass through the manager as in a full run.
                adapter.m_TestProgressEvent += (TestProgressEventHandler)Delegate.CreateDelegate(typeof(TestProgressEventHandler), manager, relay);
                // Seeds the manager's current-device list with an entry for this adapter. The
                // results are read from this entry's item list after the batch.
                manager.m_CurrentDeviceList.Add(new SelectDevice(new List<DeviceTestItem>(), adapter.m_DeviceTypeForMulitDevice, adapter.m_Name, manager.m_Type));
                ManualResetEvent allDone = new ManualResetEvent(false);
                // The manager's all-done event releases the wait below.
                manager.m_TestAllDoneEvent = (s, e) => allDone.Set();

                List<DeviceTestItem> items = new List<DeviceTestItem> { new DeviceTestItem(MobileBroadbandManager.DOWNLOAD_TEST, "FunctionTest", true),
                                                                        new DeviceTestItem(MobileBroadbandManager.STABILITY_TEST, "FunctionTest", true) };
                // Runs both items for the one device, with true as the second argument, which the
                // test name calls a parallel batch.
                manager.RunDeviceTestItem(new List<SelectDevice> { new SelectDevice(items, adapter.m_DeviceTypeForMulitDevice, adapter.m_Name, manager.m_Type) }, true);

                // Waits up to 60000 ms for the all-done event. The download item must pass because
                // its address is the local temp file.
                Assert.True(allDone.WaitOne(60000), "no all-done event");
                Assert.Equal(TestExcuteResult.Pass, manager.m_CurrentDeviceList[0].m_TestItemList[0].m_TestResult);
                // No adapter has this (empty) interface ID, so the stability test fails at once.
                Assert.Equal(TestExcuteResult.Failed, manager.m_CurrentDeviceList[0].m_TestItemList[1].m_TestResult);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
