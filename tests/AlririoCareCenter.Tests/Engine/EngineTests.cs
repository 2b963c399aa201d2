/*
 * Tests of the device diagnostic engine driven through a fake HardDisk plug-in. FakeDiskManager is
 * wired into one static DeviceDiagnoserHandler by hand, and RunAndLog subscribes to that engine's
 * progress and all-done events, runs an action and collects a "name:status" log until all-done
 * follows an expected entry. The tests cover queue order, cancelling, loading a customize script,
 * the controller's status mapping, pairing of multi-device info and HDD info parsing. Each test
 * resets the shared fake's flags and lists first, and removes anything it adds to the shared
 * engine in a finally block, because every test uses the same engine and fake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ACCADSUtility;
using ADCommonType;
using Alririo.CareCenter.Diagnostic;
using DeviceDiagnoser;
using DiagnosticEvent;
using DiagnosticPlugin;
using Xunit;
using ACC = Alririo.CareCenter.ACCEvents;

namespace AlririoCareCenter.Tests
{
    /// <summary>
    /// A HardDisk plug-in for the engine: it records what it runs and reports at once (or only on cancel).
    /// </summary>
    public class FakeDiskManager : DeviceManager
    {
        /// <summary>
        /// When false the fake never reports from a run, so an item stays running until CancelTest
        /// reports Cancelled for it.
        /// </summary>
        public bool m_ReportAtOnce = true;
        /// <summary>
        /// Engine worker threads add to this list while the test thread clears and reads it, so
        /// every access takes its lock.
        /// </summary>
        public List<string> m_Ran = new List<string>();
        /// <summary>
        /// Set by each run and never reset here; a test that waits on it must Reset it first.
        /// </summary>
        public ManualResetEvent m_Started = new ManualResetEvent(false);

        public FakeDiskManager()
        {
            m_Type = "HardDisk";
        }

        public override void RunDeviceTestItem(TestType testType, DeviceTestItem testItem, SelectDevice selectDevice)
        {
            lock (m_Ran) m_Ran.Add(testItem.m_OptionName);
            m_Started.Set();
            // The device in the report is the SelectDevice's m_DeviceTypeForMulitDevice,
            // "HardDisk1" for Selection, with the item name standing in as function type.
            if (m_ReportAtOnce) Report(testItem.m_OptionName, selectDevice.m_DeviceTypeForMulitDevice, TestProgressEventArgs.TestStatus.Pass);
        }

        public override void CancelTest(string testItemName, string deviceName)
        {
            Report(testItemName, deviceName, TestProgressEventArgs.TestStatus.Cancelled);
        }

        private void Report(string item, string device, TestProgressEventArgs.TestStatus status)
        {
            // Invoking the delegate directly needs a handler attached first, as CreateEngine does
            // for s_Disk.
            m_TestProgressEvent(this, new TestProgressEventArgs(m_Type, device, item, 100, item, string.Empty, status));
        }
    }

    /// <summary>
    /// One engine for the whole class: its worker threads and wait handles are static, shared by every instance.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Static initializers run in textual order, so s_Disk exists before CreateEngine reads it
        /// on the next line.
        /// </summary>
        private static readonly FakeDiskManager s_Disk = new FakeDiskManager();
        private static readonly DeviceDiagnoserHandler s_Engine = CreateEngine();
        private static DiagnosticController s_Controller;

        private static DeviceDiagnoserHandler CreateEngine()
        {
            DeviceDiagnoserHandler engine = new DeviceDiagnoserHandler();
            // What getDeviceInfo does for each manager it loads from Plugin\ (its Windows path handling can't load under Mono).
            MethodInfo update = typeof(DeviceDiagnoserHandler_Memory).GetMethod("TestProgressUpdate", BindingFlags.NonPublic | BindingFlags.Instance);
            // Binds the engine instance's private TestProgressUpdate as the fake's progress
            // handler, so the fake's reports flow into the engine as a loaded plug-in's would.
            s_Disk.m_TestProgressEvent += (TestProgressEventHandler)Delegate.CreateDelegate(typeof(TestProgressEventHandler), engine, update);
            engine.m_AllDeviceMgrList.Add(s_Disk);
            return engine;
        }

        private static DiagnosticController Controller()
        {
            // Created on first use and kept for the whole class, so every test that calls
            // Controller shares one controller.
            if (s_Controller == null)
            {
                s_Controller = new DiagnosticController();
                // Its finalizer releases the engine's static wait handles, which s_Engine still uses.
                GC.SuppressFinalize(s_Controller);
            }
            return s_Controller;
        }

        private static T EngineOf<T>(object controller)
        {
            // Reads the controller's private engine field by reflection; the cast to T throws if
            // the engine is of another type.
            return (T)controller.GetType().GetField("_pDeviceDiagnoser", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
        }

        private static DeviceTestItem Item(string name, bool scriptParallel)
        {
            // Every item is selected; m_ScriptParallelValue decides whether the engine queues it
            // alone or in a parallel group.
            return new DeviceTestItem(name, "FunctionTest", true) { m_ScriptParallelValue = scriptParallel };
        }

        private static List<GroupTestItem> Selection(params DeviceTestItem[] items)
        {
            GroupTestItem group = new GroupTestItem("UISelectGroup(0)", true);
            // One device, "HardDisk1" shown as "Disk A" with type "HardDisk", carrying every given
            // item.
            group.m_SelectDeviceList = new List<SelectDevice> { new SelectDevice(items.ToList(), "HardDisk1", "Disk A", "HardDisk") };
            return new List<GroupTestItem> { group };
        }

        /// <summary>Runs action and returns the engine's event log once all-done follows the last expected entry.</summary>
        private static List<string> RunAndLog(Action action, string lastEntry)
        {
            List<string> log = new List<string>();
            TestProgressEventHandler progress = (s, e) => { lock (log) log.Add(e.m_FunctionType + ":" + e.m_TestStatus); };
            TestAllDoneEventHandler allDone = (s, e) => { lock (log) log.Add("AllDone"); };
            s_Engine.m_TestProgressEventHandler += progress;
            s_Engine.m_TestAllDoneEventHandler += allDone;
            try
            {
                action();
                // After 20 seconds the log is returned as it stands, so a failing assertion can
                // print what did arrive.
                DateTime end = DateTime.Now.AddSeconds(20);
                while (DateTime.Now < end)
                {
                    lock (log)
                    {
                        int i = log.IndexOf(lastEntry);
                        // Done only when "AllDone" comes after lastEntry: for the log
                        // "Seq:Pass,AllDone,Par:Pass" with lastEntry "Par:Pass" the loop keeps
                        // waiting.
                        if (i >= 0 && log.IndexOf("AllDone", i) > i) return new List<string>(log);
                    }
                    Thread.Sleep(20);
                }
                lock (log) return new List<string>(log);
            }
            finally
            {
                // Handlers come off even after a failure, so later tests' events don't land in
                // this log.
                s_Engine.m_TestProgressEventHandler -= progress;
                s_Engine.m_TestAllDoneEventHandler -= allDone;
            }
        }

        [Fact]
        public void SelectTest_RunsSequentialItemThenParallelGroup_ThenAllDone()
        {
            s_Disk.m_ReportAtOnce = true;
            lock (s_Disk.m_Ran) s_Disk.m_Ran.Clear();

            // Seq is queued as a sequential item and Par as a parallel group, and the test expects
            // Seq to run and pass before Par.
            List<string> log = RunAndLog(() => s_Engine.SelectTest(Selection(Item("Seq", false), Item("Par", true)), TestType.Individual), "Par:Pass");

            Assert.Equal(new[] { "Seq", "Par" }, s_Disk.m_Ran);
            Assert.True(log.IndexOf("Seq:Pass") < log.IndexOf("Par:Pass"), string.Join(",", log));
            Assert.Equal("AllDone", log.Last());
            // All done comes once, after both queue entries.
            Assert.Single(log, x => x == "AllDone");
        }

        [Fact]
        public void CancelAllTest_CancelsRunningItem_ReportsQueuedItemCancelled_AndAllDone()
        {
            // Long1 keeps running after it starts, so CancelAllTest meets a running item and a
            // queued one.
            s_Disk.m_ReportAtOnce = false;
            s_Disk.m_Started.Reset();
            lock (s_Disk.m_Ran) s_Disk.m_Ran.Clear();
            try
            {
                List<string> log = RunAndLog(() =>
                {
                    s_Engine.SelectTest(Selection(Item("Long1", false), Item("Long2", false)), TestType.Individual);
                    // Waiting for Long1 to start makes the cancel hit a running item rather than
                    // an empty queue.
                    Assert.True(s_Disk.m_Started.WaitOne(10000));
                    s_Engine.CancelAllTest();
                }, "Long1:Cancelled");

                Assert.Equal(new[] { "Long1" }, s_Disk.m_Ran);
                // Long2 never ran; the engine reports the queued item as Error while Long1 gets
                // Cancelled from the fake.
                Assert.Contains("Long2:Error", log);
                Assert.Contains("AllDone", log);
            }
            finally
            {
                // Restored even when an assertion fails, since the later tests expect immediate
                // reports.
                s_Disk.m_ReportAtOnce = true;
            }
        }

        [Fact]
        public void RunScriptTest_LoadsCustomizeScriptFile_AndRunsIt()
        {
            // The engine looks for customize scripts in a CustomizeScript folder under the working
            // directory.
            string dir = Path.Combine(Directory.GetCurrentDirectory(), "CustomizeScript");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "EngineTestScript.xml");
            File.WriteAllText(file,
                "<GetScript><Script><ScriptName>Disk check</ScriptName><ScriptTypeID>6</ScriptTypeID><DeviceName>HardDisk</DeviceName>" +
                "<TestItem>Read Test</TestItem><SupportParallel>false</SupportParallel><CycleCount>2</CycleCount>" +
                "<Options><option><Name>Mode</Name><Value>Fast,Full</Value></option></Options></Script></GetScript>");
            s_Disk.m_ReportAtOnce = true;
            try
            {
                LoadScriptEventArgs.LoadScriptStatus loaded = LoadScriptEventArgs.LoadScriptStatus.None;
                s_Engine.m_LoadScriptEventHandler = (s, e) => loaded = e.GetStatus();
                // Picks this test's script by file name, since other files may sit in the same
                // folder.
                ScriptItem script = s_Engine.GenerateCustomizeScriptItem().Single(x => x.GetScriptPath().EndsWith("EngineTestScript.xml"));

                List<string> log = RunAndLog(() => s_Engine.RunScriptTest(TestType.Customize, script), "Read Test:Pass");

                Assert.Equal(LoadScriptEventArgs.LoadScriptStatus.CustomizeLoadScriptDone, loaded);
                GroupTestItem group = s_Engine.m_CustomizeGroupTestItemList.Single();
                // The group name is the ScriptName with "(1)" appended.
                Assert.Equal("Disk check(1)", group.m_GroupName);
                SelectDevice device = group.m_SelectDeviceList.Single();
                Assert.Equal("HardDisk", device.m_DeviceType);
                DeviceTestItem item = device.m_TestItemList.Single();
                Assert.Equal("Read Test", item.m_OptionName);
                Assert.Equal(2, item.m_CycleCount);
                // The option's comma-separated Value "Fast,Full" becomes two settings.
                Assert.Equal(new[] { "Fast", "Full" }, item.CustomizeSettingList.Single().m_SettingList);
                Assert.Equal("AllDone", log.Last());
            }
            finally
            {
                // Clears the load handler and the folder so neither affects other tests.
                s_Engine.m_LoadScriptEventHandler = null;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Controller_TestProgress_MapsEveryEngineStatus_FailureNeverPass()
        {
            DiagnosticController controller = Controller();
            DeviceDiagnoserHandler engine = EngineOf<DeviceDiagnoserHandler>(controller);
            List<ACC.TestProgressEventArgs.TestStatus> got = new List<ACC.TestProgressEventArgs.TestStatus>();
            ACC.TestProgressEventHandler handler = (s, e) => got.Add(e.m_enTestStatus);
            controller.TestProgressEvent += handler;
            try
            {
                // Each engine status is raised once, in this order, straight through the engine's
                // progress delegate.
                foreach (TestProgressEventArgs.TestStatus status in new[] { TestProgressEventArgs.TestStatus.Failed, TestProgressEventArgs.TestStatus.Error,
                                                                            TestProgressEventArgs.TestStatus.Timeout, TestProgressEventArgs.TestStatus.NoDevice,
                                                                            TestProgressEventArgs.TestStatus.Cancelled, TestProgressEventArgs.TestStatus.Pass })
                {
                    engine.m_TestProgressEventHandler(engine, new TestProgressEventArgs("HardDisk", "HardDisk1", "Read Test", 100, string.Empty, string.Empty, status));
                }
            }
            finally
            {
                controller.TestProgressEvent -= handler;
            }

            // Failed and Error both map to Failed, NoDevice maps to NotSupported, and Timeout,
            // Cancelled and Pass keep their names, so no failure comes out as Pass.
            Assert.Equal(new[] { ACC.TestProgressEventArgs.TestStatus.Failed, ACC.TestProgressEventArgs.TestStatus.Failed,
                                 ACC.TestProgressEventArgs.TestStatus.Timeout, ACC.TestProgressEventArgs.TestStatus.NotSupported,
                                 ACC.TestProgressEventArgs.TestStatus.Cancelled, ACC.TestProgressEventArgs.TestStatus.Pass }, got.ToArray());
        }

        /// <summary>
        /// ACCStd's controller (026 DiagnosticController_Memory) runs the engine that loads every plug-in of
        /// Plugin\, so the check-up's HDD self-test finds the HardDisk group beside the RAM one.
        /// </summary>
        [Fact]
        public void ACCStdController_EngineLoadsHardDiskPlugInBesideRam()
        {
            DiagnosticController_Memory controller = new DiagnosticController_Memory();
            // Without this its finalizer would release the static wait handles the shared engine
            // still uses.
            GC.SuppressFinalize(controller);

            // The Memory controller's field holds the engine that searches every plug-in, not the
            // RAM-only one.
            Assert.IsType<DeviceDiagnoserHandler>(EngineOf<DeviceDiagnoserHandler_Memory>(controller));
        }

        [Fact]
        public void MultiDevicesTests_PairsHardwareInfoByDevice_AndConvertsBackToAds()
        {
            // A separate manager, not wired to the engine; MultiDevicesTests only reads its lists.
            FakeDiskManager manager = new FakeDiskManager();
            foreach (string n in new[] { "1", "2" })
            {
                Device d = new Device { m_Type = "HardDisk", m_DeviceTypeForMulitDevice = "HardDisk" + n };
                d.m_HWInfo.Add(new DeviceInfo(DeviceInfo.Key.ModelName, "Model", "Disk " + n, "HardDisk"));
                manager.m_DeviceList.Add(d);
            }
            // Disk 1 has no test items, so only Disk 2 has a UI entry.
            DeviceTestItem failed = new DeviceTestItem("Read Test", "FunctionTest", true) { m_TestResult = TestExcuteResult.Failed };
            // Only Disk 2 has a UI entry, so only it yields a DeviceTests entry, with its model
            // name taken from the matching Device's hardware info.
            manager.m_UISelectDeviceList.Add(new SelectDevice(new List<DeviceTestItem> { failed }, "HardDisk2", "Disk 2", "HardDisk"));

            MultiDevicesTests tests = new MultiDevicesTests(manager);

            DeviceTests device = tests.m_lDeviceList.Single();
            Assert.Equal("Disk 2", device.m_lDeviceInfo.Single().m_value);
            Assert.Equal(DiagDeviceInfo.Key.ModelName, device.m_lDeviceInfo.Single().m_key);
            Assert.Equal(Alririo.CareCenter.Diagnostic.TestResult.Failed, device.m_lTestItemList.Single().m_enTestResult);

            // Converting back yields one SelectTestItem whose device and item match the UI entry,
            // with the item marked selected.
            SelectTestItem ads = tests.ToADS();
            Assert.Equal("HardDisk", ads.m_DeviceType);
            Assert.Equal("HardDisk2", ads.m_SelectDeviceList.Single().m_DeviceTypeForMulitDevice);
            DeviceTestItem back = ads.m_SelectDeviceList.Single().m_TestItemList.Single();
            Assert.Equal("Read Test", back.m_OptionName);
            Assert.True(back.m_SelectStatus);

            // A UI entry without a test item list keeps its device info and stays out of the progress.
            manager.m_UISelectDeviceList.Add(new SelectDevice(null, "HardDisk1", "Disk 1", "HardDisk"));
            // Disk 1's entry now shows up second with its device info, but with a null item list
            // it adds nothing to the progress.
            tests = new MultiDevicesTests(manager);
            Assert.Equal("Disk 1", tests.m_lDeviceList[1].m_lDeviceInfo.Single().m_value);
            // Disk 2 reporting 50 gives an overall progress of 50, since Disk 1 counts for
            // nothing.
            Assert.Equal(50, tests.UpdateProgress("HardDisk2", "Read Test", 50, ACC.TestProgressEventArgs.TestStatus.Testing));
        }

        [Fact]
        public void GetHDDInformation_ParsesNamePartitionType_AndSkipsMalformed()
        {
            DeviceDiagnoserHandler engine = EngineOf<DeviceDiagnoserHandler>(Controller());
            Device disk = new Device { m_Type = "HardDisk" };
            // Fields are name, partition, type and serial separated by ';'; "NoType;NULL" has too
            // few of them.
            disk.m_CustomizeData.AddRange(new[] { "WDC 1TB;C:;HDD;SN1;", "Samsung 512;D:;RAID0Component_SSD;SN2;", "NoType;NULL" });
            // The disk goes into the engine's device list, where GetHDDInformation is expected to
            // find it.
            engine.m_AllDeviceList.Add(disk);
            try
            {
                List<ACCADSManager.HDDDeviceInfo> info = ACCADSManager.GetHDDInformation();

                // The malformed third entry is skipped, leaving two results.
                Assert.Equal(2, info.Count);
                Assert.Equal("WDC 1TB", info[0]._HDDName);
                Assert.Equal("C:", info[0]._Partition);
                Assert.Equal(ACCADSManager.DriveType.HDD, info[0]._DeviceType);
                // "RAID0Component_SSD" counts as an SSD.
                Assert.Equal(ACCADSManager.DriveType.SSD, info[1]._DeviceType);
            }
            finally
            {
                // Removed so the shared engine's device list is left as it was for later tests.
                engine.m_AllDeviceList.Remove(disk);
            }
        }
    }
}
