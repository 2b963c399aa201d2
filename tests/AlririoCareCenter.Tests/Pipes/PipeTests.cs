/*
 * Checks the UI-side table of monitor running states. A name with no status yet reads as
 * NotExecute, whether or not a callback is registered for it. After a RunningStatusData is sent on
 * the status-change pipe, the registered callback receives the sent arguments and the stored state
 * becomes Executing.
 */
using System;
using System.Threading;
using ACCPipes;
using Monitor_daNetLib4;
using Xunit;
using static Monitor_daNetLib4.MonitorEnums;

namespace AlririoCareCenter.Tests
{
    public class PipeTests
    {
        [Fact]
        public void MonitorToUICallBackTable_NotExecuteUntilRunningStatusArrives()
        {
            string name = MonitorObjectNames.AllDrivesDefragment.ToString();
            RunningStatusData received = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // Registered before the send, so the callback is in place when the status arrives.
            MonitorToUICallBackTable.Instance.AddRunningStatusChangeEvent(name, d => { received = d; done.Set(); });

            Assert.Equal(MonitorRunningStatus.NotExecute, MonitorToUICallBackTable.Instance.GetMonitorRunningStatus(name));
            Assert.Equal(MonitorRunningStatus.NotExecute, MonitorToUICallBackTable.Instance.GetMonitorRunningStatus("NotRegistered"));

            RunningStatusData data = new RunningStatusData(name, MonitorRunningStatus.Executing);
            data.AddArgs(new System.Collections.Generic.List<object> { new DiskStatus_forUI { _diskName = "C:", _status = "DEFRAGMENTING" } });
            // Sent through the pipe client instead of set on the table directly, so the receive
            // path is covered too.
            new PipeClient().SendMsg(PipeDef._ACCPipeName_MoniorRunningStatusChange_TellUI, data, 10000);

            Assert.True(done.WaitOne(10000));
            Assert.Equal("C:", ((DiskStatus_forUI)received.argList[0])._diskName);
            // The state is read only after the callback fired, so it reflects the received record.
            Assert.Equal(MonitorRunningStatus.Executing, MonitorToUICallBackTable.Instance.GetMonitorRunningStatus(name));
        }
    }
}
