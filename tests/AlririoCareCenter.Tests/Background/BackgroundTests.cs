using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using ACCPipes;
using Alririo.CareCenter.ACCStd;
using Microsoft.Win32;
using Monitor_daNetLib4;
using MonitorControlLib;
using Xunit;
using static Monitor_daNetLib4.MonitorEnums;

namespace AlririoCareCenter.Tests
{
    public class BackgroundTests
    {
        /// <summary>
        /// The server takes one connection at a time; under Mono a send while it re-opens the pipe
        /// is lost, so the message is sent again until the value shows.
        /// </summary>
        private static object SendUntilValue(string pipeName, TransferData data, string keyPath, string valueName)
        {
            // At most 20 rounds of a send (up to 10 s each) and a 300 ms pause. Returning null
            // after that makes the caller's assert fail.
            for (int i = 0; i < 20; i++)
            {
                new PipeClient().SendMsg(pipeName, data, 10000);
                // OpenSubKey gives null until the server has created the key, so a missing key
                // just means another round.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    // With no value name, only the key's existence is asked for, and its full name
                    // serves as the non-null result.
                    object value = key == null ? null : valueName == null ? key.Name : key.GetValue(valueName);
                    if (value != null)
                        return value;
                }
                Thread.Sleep(300);
            }
            return null;
        }

        [Fact]
        public void PipeServer_CreateCUKeyAndSetCUValue_WriteHKCU()
        {
            // A fresh id per run keeps both the pipe name and the registry key apart from other
            // runs.
            string id = Guid.NewGuid().ToString("N");
            string pipeName = "ACCStdTest_" + id;
            string keyPath = @"SOFTWARE\OEM\CareCenterTest_" + id + @"\TuneUp\DeleteJunkFiles";
            new ACCStdPipeServer().Start(pipeName, pipeName + "_NPM");
            try
            {
                TransferData create = new TransferData();
                create.Command = Commands.CreateCUKey;
                create.argList.Add(keyPath);
                Assert.NotNull(SendUntilValue(pipeName, create, keyPath, null));

                TransferData set = new TransferData();
                set.Command = Commands.SetCUValue;
                set.Registrytype = RegistryValueKind.DWord;
                set.argList.Add(keyPath);
                set.argList.Add("NotifyPercent");
                set.argList.Add(10);
                // A DWord reads back as a boxed int, so it equals the int 10 here.
                Assert.Equal(10, SendUntilValue(pipeName, set, keyPath, "NotifyPercent"));
            }
            finally
            {
                // A resent message may still be written while the key goes; Mono's registry then
                // refuses the delete (IOException, or InvalidOperationException when the key got
                // a subkey again), which leaves only a test key behind.
                try { Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\OEM\CareCenterTest_" + id, false); } catch (Exception e) when (e is System.IO.IOException || e is InvalidOperationException) { }
            }
        }

        /// <summary>
        /// Counts the start and stop calls, so the test sees which path the selector took for each
        /// monitor.
        /// </summary>
        private class CountingMonitor : IMonitorObject
        {
            public int Started;
            public int Stopped;
            public override bool StartMonitor() { Started++; return true; }
            public override bool StopMonitor() { Stopped++; return true; }
            public override bool UpdateMonitor() { return true; }
        }

        [Fact]
        public void MonitorSelector_NormalLaunch_StartsOnlyEnabledMonitors()
        {
            string pluginKey = MonitorDataHelper._keyPath_projectName + @"\" + Plugins.QuickLaunch;
            try
            {
                // One monitor set to Enable and one to Disable. The subkey names match the
                // _monitorName values given below.
                foreach (KeyValuePair<string, string> kv in new Dictionary<string, string> { { "On", "Enable" }, { "Off", "Disable" } })
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(pluginKey + @"\" + kv.Key))
                    {
                        key.SetValue(Attributes.MonitorStatus.ToString(), kv.Value);
                    }
                }
                MonitorSelector selector = new MonitorSelector(Plugins.QuickLaunch);
                CountingMonitor on = new CountingMonitor { _monitorName = "On" };
                CountingMonitor off = new CountingMonitor { _monitorName = "Off" };
                selector.AddMonitorObj(on);
                selector.AddMonitorObj(off);

                selector.NormalLaunch();

                Assert.Equal(1, on.Started);
                Assert.Equal(MonitorStatus.Enable, on._monitorStatus);
                Assert.Equal(0, off.Started);
                // The disabled monitor is stopped once and never started.
                Assert.Equal(1, off.Stopped);
                Assert.Equal(MonitorStatus.Disable, off._monitorStatus);
            }
            finally
            {
                // Removes the whole plug-in key, including anything it held before the test.
                Registry.CurrentUser.DeleteSubKeyTree(pluginKey, false);
            }
        }

        /// <summary>
        /// Each case puts one load just past its threshold (70.1 &gt; 70 for CPU, 90.1 &gt; 90 for
        /// disk) with the other below its own, so either load alone must give Busy.
        /// </summary>
        [Theory]
        [InlineData(70.1f, 10f)]
        [InlineData(10f, 90.1f)]
        public void DetectIdle_AboveThreshold_IsBusy(float cpu, float disk)
        {
            // Built without running the constructor, so only the thresholds and averages set below
            // are filled in.
            DetectIdle detect = (DetectIdle)FormatterServices.GetUninitializedObject(typeof(DetectIdle));
            detect.CpuThreshold = 70;
            detect.DiskThreshold = 90;
            typeof(DetectIdle).GetField("cpuUsage_list_Avg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(detect, cpu);
            typeof(DetectIdle).GetField("diskUsage_list_Avg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(detect, disk);

            object status = typeof(DetectIdle).GetMethod("DetectStatus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(detect, null);

            Assert.Equal(SystemLoadingStatus.Busy, status);
        }
    }
}
