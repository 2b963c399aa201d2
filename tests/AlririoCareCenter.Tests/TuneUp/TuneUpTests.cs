/*
 * Checks parts of the tune-up plug-in. The startup trace XML parser must write well-formed output
 * from input holding bare ampersands, no whitespace, or a self-closing element, and must return
 * false for a missing file. Other tests cover the gauge score at the two ends of the loading
 * range, truncating byte-to-unit conversion, and which known folders appear in the library path
 * lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Alririo.CareCenter.ACCTuneUpPlg;
using Xunit;

namespace AlririoCareCenter.Tests
{
    public class TuneUpTests
    {
        [Fact]
        public void StartupInfoParserEncodesProcessValuesWithoutDuplicatingCharacters()
        {
            // A unique directory per run, deleted recursively in finally.
            string dir = Path.Combine(Path.GetTempPath(), "tuneup_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string source = Path.Combine(dir, "in.xml");
                string target = Path.Combine(dir, "out.xml");
                // The input has a bare '&' in a Name attribute and in CommandLine text, which is
                // not well-formed XML. XDocument.Load succeeding on the target shows that the
                // parser escaped it there.
                File.WriteAllText(source, "<?xml version=\"1.0\"?>\n<StartupData Version=\"1\">\n" +
                    "<Process Name=\"a&b.exe\" PID=\"10\" StartedInTraceSec=\"1.5\"><StartTime>1</StartTime><CommandLine>\"C:\\a&b.exe\" -x</CommandLine><DiskUsage>2097152</DiskUsage><CpuUsage>500000</CpuUsage><ParentPID>4</ParentPID><ParentStartTime>0</ParentStartTime><ParentName>explorer.exe</ParentName></Process>\n" +
                    "<Process Name=\"b.exe\" PID=\"11\" StartedInTraceSec=\"2\"><StartTime>2</StartTime><CommandLine>b.exe</CommandLine><DiskUsage>0</DiskUsage><CpuUsage>0</CpuUsage><ParentPID>4</ParentPID><ParentStartTime>0</ParentStartTime><ParentName>explorer.exe</ParentName></Process>\n" +
                    "</StartupData>\n");

                Assert.True(new StartupInfoXMLParser().Parser_DivideAndReplace(source, target));

                XDocument doc = XDocument.Load(target);
                XElement first = doc.Root.Element("Process");
                // After loading, the escaped value reads back as the original "a&b.exe" with one
                // ampersand.
                Assert.Equal("a&b.exe", (string)first.Attribute("Name"));
                Assert.Equal("\"C:\\a&b.exe\" -x", (string)first.Element("CommandLine"));
                Assert.Equal(2, doc.Root.Elements("Process").Count());

                // Without whitespace between the tags no character is copied twice.
                File.WriteAllText(source, File.ReadAllText(source).Replace("\n", ""));
                Assert.True(new StartupInfoXMLParser().Parser_DivideAndReplace(source, target));
                Assert.Equal(2, XDocument.Load(target).Root.Elements("Process").Count());

                // An empty self-closing element leaves the elements after it as they are.
                File.WriteAllText(source, File.ReadAllText(source).Replace("<CommandLine>b.exe</CommandLine>", "<CommandLine/>"));
                Assert.True(new StartupInfoXMLParser().Parser_DivideAndReplace(source, target));
                // The DiskUsage after the self-closing element keeps its value "0".
                Assert.Equal("0", (string)XDocument.Load(target).Root.Elements("Process").Last().Element("DiskUsage"));

                // A missing source file makes the parser return false rather than throw.
                Assert.False(new StartupInfoXMLParser().Parser_DivideAndReplace(Path.Combine(dir, "missing.xml"), target));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Loading 0 maps to -90 and loading 250 maps to 90, the two ends of the gauge.
        /// </summary>
        [Theory]
        [InlineData(0, -90)]
        [InlineData(250, 90)]
        public void StartupLoadingMapsCurrentLoadingOntoTheGauge(int current, double score)
        {
            StartupLoading loading = new StartupLoading();
            // The property name CurrentLoaing is used as it stands.
            loading.CurrentLoaing = current;
            Assert.Equal(score, loading.StartupLoadingScore);
        }

        [Fact]
        public void ConvertFileSizeTruncatesToTheRequestedUnit()
        {
            // 3 × 1073741824 + 5 × 1048576 = 3226468352 bytes.
            long bytes = 3L * 1024 * 1024 * 1024 + 5 * 1024 * 1024;
            Assert.Equal(3, TuneupUtility.Instance.ConvertFileSize(bytes, TuneupUtility.FileSizeLevel.GB));
            // 3226468352 / 1048576 = 3077 exactly. In GB it is about 3.005, which truncates to 3.
            Assert.Equal(3077, TuneupUtility.Instance.ConvertFileSize(bytes, TuneupUtility.FileSizeLevel.MB));
            // 2047 bytes is about 1.999 KB, which gives 1, so the result is truncated, not
            // rounded.
            Assert.Equal(1, TuneupUtility.Instance.ConvertFileSize(2047, TuneupUtility.FileSizeLevel.KB));
        }

        [Fact]
        public void MyLibrariesKeepsEachKnownFolderInItsOwnList()
        {
            MyLibraries libraries = new MyLibraries();
            string music = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // GetFolderPath returns an empty string when the folder is not defined, so the
            // documents check runs only when one exists.
            if (documents != string.Empty)
            {
                Assert.Contains(documents, libraries.MyDocumentsPathList);
            }
            // The music list holds no documents path, apart from entries equal to the music path
            // for the case where both folders are the same.
            Assert.DoesNotContain(documents, libraries.MyMusicsPathList.FindAll(x => x != music));
            // The music list has exactly one entry when the music folder exists, and none
            // otherwise.
            Assert.Equal(music == string.Empty ? 0 : 1, libraries.MyMusicsPathList.Count);
        }
    }
}
