/*
 * Runs the drive monitor against a status INI placed under a C:/ProgramData path inside a
 * temporary folder that is made the current directory. The test expects one change event per
 * [DriveN] section and then one finish event carrying both drives. Both handlers are attached to
 * the shared singleton before StartMonitor. In finally they are detached, the monitor is released
 * and the current directory is put back, so later tests find the singleton as before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Alririo.CareCenter.HDDType;
using Xunit;
using DriveType = Alririo.CareCenter.HDDType.DriveType;

namespace AlririoCareCenter.Tests
{
    public class ACCADSManagerTests
    {
        [Fact]
        public void StartMonitor_ReadsAdsIniSlots_ChangeThenFinish()
        {
            string work = Path.Combine(Path.GetTempPath(), "ads_" + Guid.NewGuid().ToString("N"));
            // Once the current directory is the work folder, the monitor's C: path resolves into
            // this folder.
            string folder = Path.Combine(work, "C:", "ProgramData", "Alririo", "CareCenter");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "StorageStatus_From_ADS.ini"),
                "[Drive1]\r\nPartition=C:\r\nDriveName=Disk A\r\nDeviceType=SSD\r\nDeviceType_Detail=OPTANE_SSD\r\nDriveSN=SN1\r\n" +
                "[Drive2]\r\nPartition=D:\r\nDriveName=Disk B\r\nDeviceType=USB\r\nDeviceType_Detail=USB\r\nDriveSN=SN2\r\n");
            string oldDir = Environment.CurrentDirectory;
            List<List<HDDDeviceInfo>> changes = new List<List<HDDDeviceInfo>>();
            List<HDDDeviceInfo> finished = null;
            // Only the finish handler sets this, so the wait ends when the full drive list is
            // reported. The 15-second limit stops a monitor that never finishes from hanging the
            // run.
            ManualResetEvent done = new ManualResetEvent(false);
            ACCADSManager manager = ACCADSManager._Instance;
            ACCADSManager.DriveEventHandler onChange = d => changes.Add(d);
            ACCADSManager.DriveInitailFinishHandler onFinish = d => { finished = d; done.Set(); };
            manager.DriveChangeEvent += onChange;
            manager.DriveFinishEvent += onFinish;
            try
            {
                Environment.CurrentDirectory = work;
                manager.StartMonitor();
                Assert.True(done.WaitOne(15000));

                Assert.Equal(2, changes.Count);
                // The first change event is expected to carry the plain DeviceType (SSD), while
                // the finish list below carries DeviceType_Detail (OPTANE_SSD).
                Assert.Equal(DriveType.SSD, changes[0][0]._DeviceType);
                Assert.Equal(2, finished.Count);
                Assert.Equal("C:", finished[0]._Partition);
                Assert.Equal("Disk A", finished[0]._HDDName);
                Assert.Equal(DriveType.OPTANE_SSD, finished[0]._DeviceType);
                Assert.Equal("SN1", finished[0]._HDDSN);
                // Drive2 has DeviceType_Detail=USB, which the test expects to come out as UnKnown.
                Assert.Equal(DriveType.UnKnown, finished[1]._DeviceType);
            }
            finally
            {
                // This sits in finally, so a failed assert still leaves the singleton stopped.
                manager.Release();
                manager.DriveChangeEvent -= onChange;
                manager.DriveFinishEvent -= onFinish;
                Environment.CurrentDirectory = oldDir;
                try { Directory.Delete(work, true); } catch (IOException) { }
            }
        }
    }
}
