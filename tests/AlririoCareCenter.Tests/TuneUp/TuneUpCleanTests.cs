/*
 * Tests the tune-up cleaners. The temp test builds a Temp tree whose files differ in last-write
 * and last-access times, points XDG_DATA_HOME at it and turns the S-mode flag off through
 * reflection. Both the size count and the clean are then expected to touch only entries that were
 * neither written nor accessed within the last seven days, removing a whole subfolder when all of
 * its contents are old. The large-file tests call the filters and the size-level formatter
 * directly. The environment variable and the flag are saved first and restored in finally.
 */
using System;
using System.IO;
using System.Reflection;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCTuneUpPlg;
using Xunit;

namespace AlririoCareCenter.Tests
{
    // CleanTempFolder reads LocalApplicationData, which Mono takes from XDG_DATA_HOME (the tests run one after another).
    public class TuneUpCleanTests
    {
        /// <summary>
        /// Private instance field of the EnvironmentHelper singleton. The test saves the value from
        /// Get_IS_S_Mode_Result and writes it back through this field afterwards.
        /// </summary>
        private static readonly FieldInfo SMode = typeof(EnvironmentHelper).GetField("_Is_S_Mode", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void TempFileSizeAndCleanCountOnlyFilesUnusedForMoreThanSevenDays()
        {
            string root = Path.Combine(Path.GetTempPath(), "tuneup_" + Guid.NewGuid().ToString("N"));
            string temp = Path.Combine(root, "Temp");
            string saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Ten days back, past the seven-day limit in the test name.
            DateTime old = DateTime.Now.AddDays(-10);
            bool sMode = EnvironmentHelper._Instance.Get_IS_S_Mode_Result();
            try
            {
                Directory.CreateDirectory(Path.Combine(temp, "oldDir"));
                Directory.CreateDirectory(Path.Combine(temp, "newDir"));
                string oldFile = WriteFile(Path.Combine(temp, "old.tmp"), old, old);
                // Written ten days ago but read one day ago, and expected to stay, so a recent
                // access alone keeps a file.
                string readFile = WriteFile(Path.Combine(temp, "read.tmp"), old, DateTime.Now.AddDays(-1));
                string newFile = WriteFile(Path.Combine(temp, "new.tmp"), DateTime.Now, DateTime.Now);
                // This old file is the only entry in oldDir, so the test expects the whole folder
                // to be deleted.
                WriteFile(Path.Combine(temp, "oldDir", "a.tmp"), old, old);
                string keptInDir = WriteFile(Path.Combine(temp, "newDir", "b.tmp"), DateTime.Now, DateTime.Now);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
                // Outside S mode (here SModeChangeDetection.exe is missing, which counts as S mode).
                SMode.SetValue(EnvironmentHelper._Instance, false);

                // 2 bytes: old.tmp and oldDir/a.tmp each hold the single character x, and the
                // three recent files are not counted.
                Assert.Equal(2, CleanJunkFileManager.Instance.GetTempFileSize());
                Assert.True(CleanJunkFileManager.Instance.CleanTempFolder());

                Assert.False(File.Exists(oldFile));
                Assert.False(Directory.Exists(Path.Combine(temp, "oldDir")));
                Assert.True(File.Exists(readFile));
                Assert.True(File.Exists(newFile));
                Assert.True(File.Exists(keptInDir));
            }
            finally
            {
                SMode.SetValue(EnvironmentHelper._Instance, sMode);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void LargeFileScanSkipsSystemFilesHiddenAndRecycleFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), "tuneup_" + Guid.NewGuid().ToString("N"));
            string hidden = Path.Combine(root, ".hidden");
            string recycle = Path.Combine(root, "$Recycle.Bin");
            try
            {
                Directory.CreateDirectory(hidden);
                Directory.CreateDirectory(recycle);
                CleanDiskManager manager = new CleanDiskManager();

                // True is expected for pagefile.sys with the extension given in upper case,
                // meaning the file is filtered out of the scan.
                Assert.True(manager.FilterFiles(".SYS", Path.Combine(root, "pagefile.sys")));
                // The second argument is true for the dot-named folder and false for $Recycle.Bin,
                // and both folders are expected to be filtered.
                Assert.True(manager.FilterDirectory(hidden, true));
                Assert.True(manager.FilterDirectory(recycle, false));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Sizes are in 1024-based units. 100 MB minus 1 KB reads as below 100 MB, and exactly 100
        /// MB reads as 100 MB. 6 GB falls into the 5 GB level and 10 GB into its own level.
        /// </summary>
        [Theory]
        [InlineData(100L * 1024 * 1024 - 1024, "< 100 MB")]
        [InlineData(100L * 1024 * 1024, "100 MB")]
        [InlineData(6L * 1024 * 1024 * 1024, "5 GB")]
        [InlineData(10L * 1024 * 1024 * 1024, "10 GB")]
        public void LargeFileSizeLevelUsesKilobyteThresholds(long bytes, string level)
        {
            Assert.Equal(level, new CleanDiskManager().GetFileSizeLevel(bytes));
        }

        /// <summary>
        /// Both timestamps are set after the content is written, because the write itself updates
        /// them.
        /// </summary>
        private static string WriteFile(string path, DateTime written, DateTime accessed)
        {
            File.WriteAllText(path, "x");
            File.SetLastWriteTime(path, written);
            File.SetLastAccessTime(path, accessed);
            return path;
        }
    }
}
