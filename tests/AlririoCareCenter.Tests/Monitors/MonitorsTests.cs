/*
 * Calls private members of three monitors by reflection, with their inputs placed where they read
 * them. The hardware monitor gets device test results and writes HWStatus.ini. The junk-file
 * monitor reads per-item settings from the current user's registry. The OOBE sender reads its boot
 * count and do-not-remind values from another user key. Each test restores or deletes what it
 * wrote in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.Diagnostic;
using Microsoft.Win32;
using Monitor_daNetLib4;
using MonitorControlLib;
using Xunit;
using static Monitor_daNetLib4.MonitorEnums;

namespace AlririoCareCenter.Tests
{
    public class MonitorsTests
    {
        /// <summary>
        /// Binding flags shared by the reflection lookups, covering public and non-public instance
        /// members.
        /// </summary>
        private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// 035: a failed SMART item turns the HDD result to Warning, written to HWStatus.ini under
        /// the drive's slot (matched by serial number) and as Status 3, which 007 reads.
        /// </summary>
        [Fact]
        public void MonitorHWare_FailedSmartItem_WritesWarningToHWStatusIni()
        {
            // HWStatus.ini lives at a fixed machine-wide path, so an existing file is saved here
            // and written back in finally; otherwise the file is deleted.
            Directory.CreateDirectory("C:/ProgramData/Alririo/CareCenter");
            string path = "C:/ProgramData/Alririo/CareCenter/HWStatus.ini";
            bool existed = File.Exists(path);
            string backup = existed ? File.ReadAllText(path) : null;
            try
            {
                ReadWriteIni ini = new ReadWriteIni();
                // The two serials are registered in order, and the checks below find SN1's result
                // in HDD slot 1 and SN2's in slot 2.
                ini.WriteIni_WMILog("HDD LED", "HDDsn1", "SN1", true);
                ini.WriteIni_WMILog("HDD LED", "HDDsn2", "SN2", true);

                Type type = typeof(VelriVio.MonitorPlugin).Assembly.GetType("VelriVio.MonitorHWare");
                // GetUninitializedObject skips every constructor, so only writeIni and HDDLED, set
                // next, are filled.
                object monitor = FormatterServices.GetUninitializedObject(type);
                type.GetField("writeIni", Any).SetValue(monitor, new ReadWriteIni());
                type.GetField("HDDLED", Any).SetValue(monitor, "HDD LED");

                List<ADCommonType.DeviceInfo> info = new List<ADCommonType.DeviceInfo>
                {
                    new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.SerialNumber, "Serial Number", "SN1", "HardDisk")
                };
                List<TestItem> items = new List<TestItem> { new TestItem("SMART Status Test", true, TestResult.Failed) };
                List<ADCommonType.DeviceInfo> healthyInfo = new List<ADCommonType.DeviceInfo>
                {
                    new ADCommonType.DeviceInfo(ADCommonType.DeviceInfo.Key.SerialNumber, "Serial Number", "SN2", "HardDisk")
                };
                List<TestItem> healthyItems = new List<TestItem> { new TestItem("SMART Status Test", true, TestResult.Pass) };
                // One multi-device group holds both disks: SN1 with a failed SMART item and SN2
                // with a passing one.
                List<MultiDevicesTests> list = new List<MultiDevicesTests>
                {
                    new MultiDevicesTests(new List<DeviceTests> { new DeviceTests(items, "HardDisk1", "Disk", info), new DeviceTests(healthyItems, "HardDisk2", "Disk", healthyInfo) }, "HardDisk")
                };

                object result = type.GetMethod("GetFinalTestResult", Any).Invoke(monitor, new object[] { list });

                Assert.Equal(TestResult.Warning, result);
                string value = "";
                // Slot 1 of 2 holds the failing disk's Warning.
                Assert.True(ini.GetHDDfromIni(ref value, 1, 2));
                Assert.Equal("Warning", value);
                // A healthy disk after a failing one keeps its own result.
                Assert.True(ini.GetHDDfromIni(ref value, 2, 2));
                Assert.Equal("Pass", value);
                int status = 0; long errorcode = 0, detail = 0;
                // The HDD LED section reads back status 3, and GetLogIsSMART reports the SMART
                // flag set.
                ini.GetLogIni("HDD LED", ref status, ref errorcode, ref detail);
                Assert.Equal(3, status);
                Assert.True(ini.GetLogIsSMART());

                // A stop command on the pipe before the monitor has a diagnostic controller is ignored.
                type.GetMethod("_pipeServer_ReceiveMessage", Any).Invoke(monitor, new object[] { 1 });
            }
            finally
            {
                if (existed)
                    File.WriteAllText(path, backup);
                else
                    File.Delete(path);
            }
        }

        /// <summary>
        /// 036: the junk-file monitor cleans an item only when 005's settings page stored "Enable"
        /// for it; "Disable" or a missing value leaves it alone.
        /// </summary>
        [Fact]
        public void MonitorDeleteJunkFiles_CleansOnlyItemsSetToEnable()
        {
            // A unique name keeps the test's registry key apart from any real monitor's settings.
            string monitorName = "DeleteJunkFilesTest_" + Guid.NewGuid().ToString("N");
            string keyPath = MonitorDataHelper._keyPath_projectName + @"\" + Plugins.TuneUp + @"\" + monitorName;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    // The values are stored as the enum names Enable and Disable.
                    key.SetValue("CleanRecycleBin", MonitorStatus.Enable.ToString());
                    key.SetValue("CleanTempFolder", MonitorStatus.Disable.ToString());
                }
                Type type = typeof(VellaTo.MonitorPlugin).Assembly.GetType("VellaTo.MonitorDeleteJunkFiles");
                IMonitorObject monitor = (IMonitorObject)Activator.CreateInstance(type, true);
                monitor._monitorName = monitorName;
                monitor._dataHelper = new MonitorDataHelper(Plugins.TuneUp);
                MethodInfo isEnable = type.GetMethod("IsCleanItemEnable", Any);

                Assert.True((bool)isEnable.Invoke(monitor, new object[] { "CleanRecycleBin" }));
                Assert.False((bool)isEnable.Invoke(monitor, new object[] { "CleanTempFolder" }));
                // No value was written for CleanBrowserCache, so it counts as not enabled.
                Assert.False((bool)isEnable.Invoke(monitor, new object[] { "CleanBrowserCache" }));
            }
            finally
            {
                // Removes the whole test key; false means no exception if the key is already gone.
                Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
            }
        }

        /// <summary>
        /// 020: the OOBE sender waits for the network only below the boot count limit and when the
        /// user did not ask not to be reminded; each start counts one boot.
        /// </summary>
        [Theory]
        [InlineData(0, 2, true)]
        [InlineData(0, 3, false)]
        [InlineData(1, 0, false)]
        public void MonitorSendOOBE_StartsOnlyBelowBootLimitAndWithoutDoNotRemind(int doNotRemind, int bootTime, bool expectWaiting)
        {
            // The values go under the monitor's own user key, which is deleted whole in finally.
            string keyPath = ACCSupportMonitor.CommDef._UserRegistryPath;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    key.SetValue(ACCSupportMonitor.CommDef._DoNotRemindMeKey, doNotRemind);
                    key.SetValue(ACCSupportMonitor.CommDef._BootTime, bootTime);
                }
                ACCSupportMonitor.MonitorSendOOBE monitor = new ACCSupportMonitor.MonitorSendOOBE();

                // StopMonitor is called straight after StartMonitor; the check below reads whether
                // a network timer was created.
                monitor.StartMonitor();
                monitor.StopMonitor();

                // A non-null _networkTimer means the monitor set itself to wait for the network.
                // With do-not-remind 0 it waits at boot count 2 but not at 3, and do-not-remind 1
                // stops it even at count 0.
                bool waiting = typeof(ACCSupportMonitor.MonitorSendOOBE).GetField("_networkTimer", Any).GetValue(monitor) != null;
                Assert.Equal(expectWaiting, waiting);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
            }
        }
    }
}
