/*
 * Runs the live update client end to end against a local LiveUpdateServer. Each test gets a fresh
 * data folder holding the server's public key and seeds the installed-package metadata file. It
 * then sets the manifests or package the server serves and drives LiveUpdateManager, UpdateItem or
 * Report, checking the returned codes, events and files. UpdaterEnvironment is static, so the
 * constructor points DataPath and ServerUrl at this test's folder and server before any client
 * object is made. xUnit creates the class once per test and runs a class's tests one at a time, so
 * each test sees only its own setup. The CheckUpdates and DownloadItem helpers turn asynchronous
 * calls into blocking ones by waiting on a ManualResetEventSlim set from the completion event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Alririo.CareCenter.LiveUpdate;
using Xunit;

namespace AlririoCareCenter.Tests
{
    /// <summary>
    /// Live update client (029) against the stand-in update server on 127.0.0.1.
    /// </summary>
    public class LiveUpdateTests : IDisposable
    {
        /// <summary>
        /// The install path shared by every manifest item and downloaded item; PackagePath names
        /// the same folder in URL form and lower case, and the package zip is served there.
        /// </summary>
        private const string InstallFile = @"Application\Fixpack\FP0000000000000001\FpSetup.exe";
        private const string PackagePath = "/application/fixpack/fp0000000000000001/";
        private readonly string m_dataPath;
        private readonly LiveUpdateServer.LiveUpdateServer m_server;

        public LiveUpdateTests()
        {
            // A GUID in the folder name keeps each test's data apart.
            m_dataPath = Path.Combine(Path.GetTempPath(), "alu_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dataPath);
            m_server = new LiveUpdateServer.LiveUpdateServer();
            m_server.Start();
            // The server's public key goes into the client's data folder before any check or
            // install runs.
            m_server.WritePublicKey(Path.Combine(m_dataPath, "PublicKey.xml"));
            UpdaterEnvironment.DataPath = m_dataPath;
            UpdaterEnvironment.ServerUrl = m_server.Url;
        }

        public void Dispose()
        {
            m_server.Dispose();
            // A short pause comes before the folder is deleted; any delete error is swallowed, so
            // cleanup never fails a test.
            Thread.Sleep(200);
            try
            {
                Directory.Delete(m_dataPath, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a manifest response with one Item per id, each with a new GUID, version 1.0 and
        /// the shared install file. With no ids it gives an empty Application element, used for the
        /// application manifest when only fixpacks are tested.
        /// </summary>
        private static string Manifest(params string[] objIds)
        {
            string items = string.Concat(objIds.Select(id =>
                "<Item ObjID=\"" + id + "\" GUID=\"" + Guid.NewGuid() + "\" Version=\"1.0\" InstallFile=\"" + InstallFile +
                "\" ExecuteCmd=\"FpSetup.bat\" InstallType=\"P\" R9=\"2\" Name=\"Fix " + id + "\" />"));
            return "<ACC-ALU-Response><Application>" + items + "</Application></ACC-ALU-Response>";
        }

        /// <summary>
        /// Adds a node for objId to UpdaterMetaFile.xml. On first use it creates the file with an
        /// updater2/packages root; after that it inserts the node before the closing packages tag,
        /// so repeated calls build one list.
        /// </summary>
        private void SeedStatus(string objId, string status)
        {
            File.WriteAllText(Path.Combine(m_dataPath, "UpdaterMetaFile.xml"),
                File.Exists(Path.Combine(m_dataPath, "UpdaterMetaFile.xml"))
                    ? File.ReadAllText(Path.Combine(m_dataPath, "UpdaterMetaFile.xml")).Replace("</packages>", Node(objId, status) + "</packages>")
                    : "<updater2><packages>" + Node(objId, status) + "</packages></updater2>");
        }

        /// <summary>
        /// Only objId, version and the status inside fpStauts vary; every other attribute is
        /// present but empty.
        /// </summary>
        private static string Node(string objId, string status)
        {
            return "<node objId=\"" + objId + "\" version=\"1.0\" installFile=\"\" fileSize=\"\" reboot=\"\" upgradeClass=\"\" displayName=\"\" executeCmd=\"\" publisher=\"\" desctiption=\"\" guid=\"\" installType=\"\" fileId=\"\" ro=\"\" ra=\"\" r2=\"\" r3=\"\" r4=\"\" r5=\"\" r6=\"\" r7=\"\" r8=\"\" r9=\"\">" +
                "<installedTime /><isPresented>True</isPresented><isHidden>False</isHidden><currentIgnoreTimes>0</currentIgnoreTimes><fpStauts>" + status + "</fpStauts></node>";
        }

        /// <summary>
        /// Starts a check on the given manager or a new one and waits up to 30 seconds for
        /// CheckUpdatesCompleted, then up to 10 seconds for LastUpdateTime to move. It asserts the
        /// error code against expected, and the good-check flag against whether expected is
        /// SUCCESS. It returns the object ids of the updates found.
        /// </summary>
        private static List<string> CheckUpdates(CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode expected = CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.SUCCESS, LiveUpdateManager manager = null)
        {
            manager = manager ?? new LiveUpdateManager();
            Updates result = null;
            CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode code = CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.STARTTOCHECK;
            ManualResetEventSlim done = new ManualResetEventSlim(false);
            manager.CheckUpdatesCompleted += e =>
            {
                code = e.GetErrorCode();
                result = e.GetUpdates();
                done.Set();
            };
            // Captured before the check starts so the change can be detected below.
            DateTime lastCheck = UpdaterEnvironment.LastUpdateTime;
            // CheckUpdates returns STARTTOCHECK at once; the result only comes through the event.
            Assert.Equal(CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.STARTTOCHECK, manager.CheckUpdates());
            Assert.True(done.Wait(30000), "check updates did not complete");
            // The check records its status after the completed event, and its time last.
            SpinWait.SpinUntil(() => UpdaterEnvironment.LastUpdateTime != lastCheck, 10000);
            Assert.Equal(expected, code);
            // 018 checks again at its next start only after a check that was not good.
            Assert.Equal(expected == CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.SUCCESS, UpdaterEnvironment.IsLastCheckStatusGood);
            // Each entry of Updates is a DictionaryEntry keyed by object id.
            return result.Cast<DictionaryEntry>().Select(pair => (string)pair.Key).ToList();
        }

        [Fact]
        public void CheckUpdates_FindsNewItem_SkipsInstalledOne()
        {
            // Both ids are in the metadata and in the server manifest, but only the GOOD one comes
            // back as an update.
            SeedStatus("1001", "GOOD");
            SeedStatus("1002", "INSTALLED");
            m_server.SetManifest("/ALU/fp.xml", "0", Manifest("1001", "1002"));
            m_server.SetManifest("/ALU_APP/ap.xml", "0", Manifest());

            Assert.Equal(new[] { "1001" }, CheckUpdates());
            // The downloaded manifest is still saved locally in full, INSTALLED item included.
            Assert.Contains("1002", File.ReadAllText(UpdaterEnvironment.FpManifestLocalPath));
        }

        [Fact]
        public void CheckUpdates_Alurc1_ReusesLocalManifest()
        {
            SeedStatus("2001", "GOOD");
            File.WriteAllText(UpdaterEnvironment.FpManifestLocalPath, Manifest("2001"));
            File.WriteAllText(UpdaterEnvironment.ApManifestLocalPath, Manifest());
            // Answering with code 1 and an empty body makes the check use the manifests already on
            // disk, written just above.
            m_server.SetManifest("/ALU/fp.xml", "1", "");
            m_server.SetManifest("/ALU_APP/ap.xml", "1", "");

            Assert.Equal(new[] { "2001" }, CheckUpdates());
        }

        [Fact]
        public void CheckUpdates_SkipsCommentsInManifest_AndFailsWithoutApplication()
        {
            SeedStatus("6001", "GOOD");
            // An XML comment placed inside Application does not stop item 6001 from being read.
            m_server.SetManifest("/ALU/fp.xml", "0", Manifest("6001").Replace("<Application>", "<Application><!-- fixpacks -->"));
            m_server.SetManifest("/ALU_APP/ap.xml", "0", Manifest());
            Assert.Equal(new[] { "6001" }, CheckUpdates());

            // An application manifest with no Application element fails the whole check with
            // UNKNOWNERROR, and the helper then expects IsLastCheckStatusGood to be false.
            m_server.SetManifest("/ALU_APP/ap.xml", "0", "<ACC-ALU-Response />");
            CheckUpdates(CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.UNKNOWNERROR);
        }

        [Fact]
        public void HiddenHistories_TakeEveryHiddenUpdate()
        {
            SeedStatus("7001", "GOOD");
            SeedStatus("7002", "GOOD");
            m_server.SetManifest("/ALU/fp.xml", "0", Manifest("7001", "7002"));
            m_server.SetManifest("/ALU_APP/ap.xml", "0", Manifest());
            LiveUpdateManager manager = new LiveUpdateManager();
            // Passing the manager in keeps its Updates for the loop below.
            Assert.Equal(2, CheckUpdates(manager: manager).Count);

            foreach (DictionaryEntry pair in manager.Updates)
            {
                ((UpdateItem)pair.Value).IsHidden = true;
            }
            // HiddenHistories picks up both items once each is marked hidden, with no further
            // check.
            Assert.Equal(2, manager.HiddenHistories.Count);
        }

        [Fact]
        public void CheckUpdates_ServerStopped_IsNoGoodCheck()
        {
            // Set to true first, so the helper's check that it turned false means something.
            UpdaterEnvironment.IsLastCheckStatusGood = true;
            // With the server gone, the request fails and the check ends with UNKNOWNERROR.
            m_server.Dispose();

            CheckUpdates(CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.UNKNOWNERROR);
        }

        /// <summary>
        /// Serves a zip holding FpSetup.bat and FpPost.bat, both exiting 0, at the package path,
        /// with a broken signature if asked. It downloads the zip through a new UpdateItem and
        /// waits for the first non-TRANSFERRING event, which must be COMPLETED with FpSetup.bat
        /// unpacked in FPBLocalDirPath.
        /// </summary>
        private UpdateItem DownloadItem(string objId, bool breakSignature)
        {
            Dictionary<string, string> files = new Dictionary<string, string>
            {
                { "FpSetup.bat", "@echo off\r\nexit 0\r\n" },
                { "FpPost.bat", "@echo off\r\nexit 0\r\n" },
            };
            m_server.SetPackage(PackagePath + "Fixpack-B.zip", files, breakSignature);
            // The arguments mirror a manifest item: version 1.0, the shared install file,
            // FpSetup.bat as the command, a new GUID, install type P, and 2 in the last slot, as
            // R9 has in Manifest.
            UpdateItem item = new UpdateItem(objId, null, "1.0", InstallFile, null, null, null, "Fix " + objId, "FpSetup.bat",
                null, null, Guid.NewGuid().ToString(), "P", null, null, null, null, null, null, null, null, null, "2");
            ManualResetEventSlim done = new ManualResetEventSlim(false);
            DownloadEventArgs.DownloadUpdateErrorCode last = DownloadEventArgs.DownloadUpdateErrorCode.TRANSFERRING;
            item.DownloadEvent += e =>
            {
                // Progress events are ignored; the first code of any other kind ends the wait.
                if (e.GetErrorCode() != DownloadEventArgs.DownloadUpdateErrorCode.TRANSFERRING)
                {
                    last = e.GetErrorCode();
                    done.Set();
                }
            };
            Assert.Equal(DownloadEventArgs.DownloadUpdateErrorCode.STARTTODWONLOADSUCCEEDED, item.Download());
            Assert.True(done.Wait(30000), "download did not finish");
            Assert.Equal(DownloadEventArgs.DownloadUpdateErrorCode.COMPLETED, last);
            Assert.True(File.Exists(Path.Combine(item.FPBLocalDirPath, "FpSetup.bat")));
            return item;
        }

        [Fact]
        public void Install_PackageWithBadSignature_IsRefused()
        {
            // The download itself completes even with the broken signature; the refusal comes at
            // install.
            UpdateItem item = DownloadItem("3001", true);
            List<InstallCompletedEventArgs.InstallUpdateErrorCode> events = new List<InstallCompletedEventArgs.InstallUpdateErrorCode>();
            item.InstallCompleted += e => events.Add(e.GetErrorCode());

            // Install refuses at once, raises FAILED exactly once and removes the downloaded
            // package folder.
            Assert.Equal(InstallCompletedEventArgs.InstallUpdateErrorCode.STARTTOINSTALLFAILED, item.Install());
            Assert.Equal(InstallCompletedEventArgs.InstallUpdateErrorCode.FAILED, Assert.Single(events));
            Assert.False(Directory.Exists(item.FPBLocalDirPath));
        }

        [Theory]
        [InlineData(0, InstallCompletedEventArgs.InstallUpdateErrorCode.SUCCESS, UpdateItem.FixpackStatus.INSTALLED)]
        [InlineData(128, InstallCompletedEventArgs.InstallUpdateErrorCode.POST, UpdateItem.FixpackStatus.POST)]
        [InlineData(5, InstallCompletedEventArgs.InstallUpdateErrorCode.FAILED, UpdateItem.FixpackStatus.START)]
        public void Install_MapsExitCode(int exitCode, InstallCompletedEventArgs.InstallUpdateErrorCode expected, UpdateItem.FixpackStatus status)
        {
            // Object ids 4000, 40128 and 4005 keep the three cases apart. Exit code 0 maps to
            // SUCCESS with status INSTALLED, 128 to POST with status POST, and 5 to FAILED with
            // status START.
            UpdateItem item = DownloadItem("400" + exitCode, false);
            ManualResetEventSlim done = new ManualResetEventSlim(false);
            InstallCompletedEventArgs result = null;
            item.InstallCompleted += e =>
            {
                // The launcher's own result comes first when no session agent runs the command.
                if (e.GetExitCode() == exitCode)
                {
                    result = e;
                    done.Set();
                }
            };

            Assert.Equal(InstallCompletedEventArgs.InstallUpdateErrorCode.STARTTOINSTALLSUCCEEDED, item.Install());
            // The launcher reports the exit code when the session agent renames ReturnCodeInfo.ini into the
            // package folder; Mono's file watcher reports no renames, so the test hands the launcher's report on.
            typeof(UpdateItem).GetMethod("InstallLaunchCompleted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item, new object[]
            {
                new LaunchCompletedEventArgs(LaunchCompletedEventArgs.LaunchErrorCode.EXITSUCCEEDED, "FpSetup.bat", exitCode, DateTime.Now, "")
            });

            Assert.True(done.Wait(30000), "no install result");
            Assert.Equal(expected, result.GetErrorCode());
            // FPStatus is read after the event, so it holds the status the exit code produced.
            Assert.Equal(status, item.FPStatus);
        }

        [Fact]
        public void Report_IsPosted_AndDeletedOnlyOnAlurc0()
        {
            // With report code 1, the report is posted but the local report file is kept.
            m_server.ReportAlurc = "1";
            new Report().AddFPToResult(new Result("5001", Guid.Empty.ToString(), "Fix 5001", "", "0", "first"));
            Assert.True(SpinWait.SpinUntil(() => m_server.Requests.Any(r => r.Method == "POST" && r.Body.Contains("first")), 20000), "report not posted");
            // The short pause after the POST is seen gives the client time to handle the reply
            // before the file is checked.
            Thread.Sleep(500);
            Assert.True(File.Exists(UpdaterEnvironment.ReportLocalPath));

            // With code 0, the file is deleted after posting.
            m_server.ReportAlurc = "0";
            new Report().AddFPToResult(new Result("5002", Guid.Empty.ToString(), "Fix 5002", "", "0", "second"));
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(UpdaterEnvironment.ReportLocalPath), 20000), "report not deleted");
            // The last POST carries both results, so the report kept after the first reply was
            // sent again with the second result added. It goes to /ALU/Report with header RT set
            // to 4.
            LiveUpdateServer.ServedRequest post = m_server.Requests.Last(r => r.Method == "POST");
            Assert.Equal("/ALU/Report", post.Path);
            Assert.Equal("4", post.Headers["RT"]);
            Assert.Contains("first", post.Body);
            Assert.Contains("second", post.Body);
        }
    }
}
