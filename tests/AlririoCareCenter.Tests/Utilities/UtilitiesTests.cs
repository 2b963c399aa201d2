/*
 * Tests the shared utilities: INI access for HWStatus.ini and for Config.ini beside the assembly,
 * zip extraction, download job paths, the notification request sent over the name-pipe management
 * pipe, and the GA client factory. Tests that touch fixed files record whether the file existed
 * and its text, then restore it or delete it in finally. Tests that use temporary folders delete
 * them afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using ACCPipes;
using Alririo.CareCenter.ACCUtilities;
using Xunit;

namespace AlririoCareCenter.Tests
{
    public class UtilitiesTests
    {
        /// <summary>
        /// The HW monitor (035) writes HWStatus.ini and the HW health plugin (007) reads it back.
        /// </summary>
        [Fact]
        public void HWStatusIni_WrittenByMonitor_ReadByPlugin()
        {
            // The folder is created first so the writes below have a directory for HWStatus.ini.
            Directory.CreateDirectory("C:/ProgramData/Alririo/CareCenter");
            string path = "C:/ProgramData/Alririo/CareCenter/HWStatus.ini";
            // The original text is kept so finally can restore it, or delete the file this test
            // created.
            bool existed = File.Exists(path);
            string backup = existed ? File.ReadAllText(path) : null;
            try
            {
                ReadWriteIni ini = new ReadWriteIni();
                ini.WriteIni_WMILog("HDD LED", "Status", "3", true);
                ini.WriteIni_WMILog("HDD LED", "Errorcode", "0", true);
                ini.WriteIni_WMILog("HDD LED", "StatusDetail", "14", true);
                ini.WriteIni_WMILog("HDD LED", "FromSMART", "1", true);
                ini.WriteIni_WMILog("HDD LED", "HDD1", "Model A", true);
                ini.WriteIni_WMILog("HDD LED", "HDDsn1", "SN1", true);
                ini.WriteIni_WMILog("HDD LED", "HDDsize1", "512GB", true);
                // Written under the master section and read back below through
                // GetPluginSupportfromIni with the key HWM_State.
                ini.WriteIni_WMILog("System Health Monitor Master", "Status", "1", true);

                // errorcode starts at -1, so the later assert of 0 shows it was actually read.
                int status = 0; long errorcode = -1, detail = 0;
                Assert.True(ini.GetLogIni("HDD LED", ref status, ref errorcode, ref detail));
                Assert.Equal(3, status);
                Assert.Equal(0, errorcode);
                Assert.Equal(14, detail);
                Assert.True(ini.GetLogIsSMART());
                string value = "";
                // The last argument picks the field: 1 gives HDDsn1 (SN1) and 3 gives HDDsize1
                // (512GB). The middle argument is the drive number.
                Assert.True(ini.GetHDDfromIni(ref value, 1, 1));
                Assert.Equal("SN1", value);
                Assert.True(ini.GetHDDfromIni(ref value, 1, 3));
                Assert.Equal("512GB", value);
                // state is an object that receives a string, so it compares equal to the string 1,
                // not the number.
                object state = string.Empty;
                Assert.True(ini.GetPluginSupportfromIni("HWM_State", ref state));
                Assert.Equal("1", state);

                // A removed drive reads as "NULL"; the LED values stay.
                ini.ResetDriveData();
                // After the reset, field 0 for drive 1 returns false and sets the value to the
                // string NULL, while the LED section still reads back.
                Assert.False(ini.GetHDDfromIni(ref value, 1, 0));
                Assert.Equal("NULL", value);
                Assert.True(ini.GetLogIni("HDD LED", ref status, ref errorcode, ref detail));
                Assert.Equal(3, status);
            }
            finally
            {
                if (existed)
                    File.WriteAllText(path, backup);
                else
                    File.Delete(path);
            }
        }

        [Fact]
        public void GetIni_WriteIni_RoundTrip_NullRemovesEntry()
        {
            // The test treats the Config.ini beside the utilities assembly as the file that the
            // Localwithpath location reads and writes.
            string path = Path.Combine(Path.GetDirectoryName(typeof(ReadWriteIni).Assembly.Location), "Config.ini");
            bool existed = File.Exists(path);
            string backup = existed ? File.ReadAllText(path) : null;
            try
            {
                ReadWriteIni ini = new ReadWriteIni();
                // A missing entry reads as the string NULL, not as null or an empty string.
                Assert.Equal("NULL", ini.GetIni("GeneralUpdate", "Query", ReadWriteIni.IniLocation.Localwithpath));
                ini.WriteIni("GeneralUpdate", "Query", "http://127.0.0.1/a", ReadWriteIni.IniLocation.Localwithpath);
                // The same key in another section must keep its own value when GeneralUpdate is
                // overwritten.
                ini.WriteIni("Other", "Query", "x", ReadWriteIni.IniLocation.Localwithpath);
                ini.WriteIni("GeneralUpdate", "Query", "http://127.0.0.1/b", ReadWriteIni.IniLocation.Localwithpath);
                Assert.Equal("http://127.0.0.1/b", ini.GetIni("GeneralUpdate", "Query", ReadWriteIni.IniLocation.Localwithpath));
                Assert.Equal("x", ini.GetIni("Other", "Query", ReadWriteIni.IniLocation.Localwithpath));
                // Writing null removes the entry, so the next read returns NULL again.
                ini.WriteIni("GeneralUpdate", "Query", null, ReadWriteIni.IniLocation.Localwithpath);
                Assert.Equal("NULL", ini.GetIni("GeneralUpdate", "Query", ReadWriteIni.IniLocation.Localwithpath));
            }
            finally
            {
                if (existed)
                    File.WriteAllText(path, backup);
                else if (File.Exists(path))
                    File.Delete(path);
            }
        }

        [Fact]
        public void UnZipTo_ReplacesFiles_AndThrowsOnBadArchive()
        {
            string dir = Path.Combine(Path.GetTempPath(), "acc037_" + Guid.NewGuid().ToString("N"));
            string src = Path.Combine(dir, "src");
            string dst = Path.Combine(dir, "dst");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            Directory.CreateDirectory(Path.Combine(dst, "sub"));
            try
            {
                File.WriteAllText(Path.Combine(src, "sub", "a.txt"), "new");
                File.WriteAllText(Path.Combine(dst, "sub", "a.txt"), "old");
                string zip = Path.Combine(dir, "p.zip");
                // The archive holds sub/a.txt containing new, and the destination already holds
                // sub/a.txt containing old, so the test covers overwriting.
                ZipFile.CreateFromDirectory(src, zip);

                UnZipper.UnZipTo(zip, dst);

                Assert.Equal("new", File.ReadAllText(Path.Combine(dst, "sub", "a.txt")));
                File.WriteAllText(Path.Combine(dir, "bad.zip"), "not a zip");
                // A text file with a zip name is expected to surface as ApplicationException.
                Assert.Throws<ApplicationException>(() => UnZipper.UnZipTo(Path.Combine(dir, "bad.zip"), dst));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CreateDownload_KeepsLastFolderOfTarget()
        {
            string folder = Path.Combine(Path.GetTempPath(), "acc037dl");
            FileDownload download = new FileDownload();
            download.InitFileDownload("acc037-test");
            string jobId;
            download.CreateDownload(new List<string> { "http://127.0.0.1/pkg/file.zip" }, folder, out jobId);
            try
            {
                Assert.Equal(Path.Combine(folder, "file.zip"), download.GetJobFilesLocalPath(jobId)[0]);
            }
            finally
            {
                // Cancelled in finally, so the job does not remain after a failed assert.
                download.Cancel(jobId);
            }
        }

        [Fact]
        public void ShowNotify_SendsRequestOverNamePipeManagementPipe()
        {
            TransferData received = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // Main-type server whose UI-to-BG event receives each incoming record.
            PipeServer server = new PipeServer(PipeServer.PipeServerType.Main);
            // Requests other tests' senders still send to this pipe are skipped.
            server.PipeMessage_UI_To_BG += d => { if (d.MonitorName == "showNotify") { received = d; done.Set(); } };
            server.Listen(PipeDef._ACCPipeName_NamePipeManagment);

            // The listener thread may not have opened the pipe yet, so the request is sent again
            // until it arrives.
            bool arrived = false;
            // Twenty tries with 500 ms waits give the listener about ten seconds to open the pipe.
            for (int i = 0; i < 20 && !arrived; i++)
            {
                NamePipeManagement.Instance.showNotify("AlririoRecovery", "Create now");
                arrived = done.WaitOne(500);
            }

            Assert.True(arrived);
            // Both arguments are expected in argList in the order they were passed to showNotify.
            Assert.Equal(new object[] { "AlririoRecovery", "Create now" }, received.argList);
        }

        /// <summary>
        /// Every key gets a client and an event index, so SendData never meets a null client or a
        /// missing index.
        /// </summary>
        [Fact]
        public void CreateGAClient_EveryKeyHasClientAndIndex()
        {
            GAFactory factory = new GAFactory();
            // Enum.GetValues covers every KeyName, so a new key without a client or an index entry
            // fails here. The mapping is keyed by the enum name as a string.
            foreach (GADefine.KeyName key in Enum.GetValues(typeof(GADefine.KeyName)))
            {
                Assert.NotNull(factory.CreateGAClient(key));
                Assert.True(GADefine.KeyIndex_mapping.ContainsKey(key.ToString()), key.ToString());
            }
        }
    }
}
