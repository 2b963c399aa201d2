/*
 * Runs the ServiceXmlBuilder program's Main by reflection with a Brand value set in the
 * 32-bit-view OEM Metadata key under HKLM. It then checks which country XML files appear under a
 * C:/ProgramData path resolved inside a temporary working folder. For the Gateway brand, the
 * Canada and US files are expected and the Germany file is not. The finally block restores the
 * current directory and deletes the key and the folder.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace AlririoCareCenter.Tests
{
    public class ServiceXmlBuilderTests
    {
        [Fact]
        public void GatewayBrandWritesOnlyItsCountryFiles()
        {
            string work = Path.Combine(Path.GetTempPath(), "sxb_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            string oldDir = Environment.CurrentDirectory;
            // The key is closed by the using block before Main runs, so the value is written when
            // the program reads it.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\OEM\Metadata"))
            {
                key.SetValue("Brand", "Gateway Inc.");
            }
            try
            {
                Environment.CurrentDirectory = work;
                Type program = Type.GetType("ServiceXmlBuilder.Program, ServiceXmlBuilder", true);
                program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });

                string folder = Path.Combine(work, "C:", "ProgramData", "Alririo", "CareCenter", "SupportCountry");
                Assert.True(File.Exists(Path.Combine(folder, "CA_Canada.xml")));
                Assert.True(File.Exists(Path.Combine(folder, "US_United States.xml")));
                Assert.False(File.Exists(Path.Combine(folder, "DE_Germany (Deutschland).xml")));
            }
            finally
            {
                Environment.CurrentDirectory = oldDir;
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\OEM\Metadata", false);
                try { Directory.Delete(work, true); } catch (IOException) { }
            }
        }
    }
}
