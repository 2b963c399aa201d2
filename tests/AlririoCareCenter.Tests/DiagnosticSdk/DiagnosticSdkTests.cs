using System;
using System.Collections.Generic;
using System.IO;
using ADCommonType;
using DiagnosticEvent;
using DiagnosticPlugin;
using Xunit;

namespace AlririoCareCenter.Tests
{
    public class DiagnosticSdkTests
    {
        /// <summary>
        /// Three rules for type TestDev. IncludeItem holds for ModelA with OS 10, or for ModelB.
        /// ExcludeItem refuses serial BAD, and the cases below expect BAD1 to be refused too.
        /// ModelCheck refuses CheckedItem on any model but ModelA, with the given fail message.
        /// </summary>
        private const string ConfigXml =
            "<InExclusionConfig>" +
            " <Type type=\"TestDev\">" +
            "  <BasicTestItem name=\"IncludeItem\">" +
            "   <Include>" +
            "    <AND><property key=\"ProductName\" value=\"ModelA\"/><property key=\"OSVersion\" value=\"10\"/></AND>" +
            "    <property key=\"ProductName\" value=\"ModelB\"/>" +
            "   </Include>" +
            "  </BasicTestItem>" +
            "  <BasicTestItem name=\"ExcludeItem\">" +
            "   <Exclude><property key=\"SerialNumber\" value=\"BAD\"/></Exclude>" +
            "  </BasicTestItem>" +
            "  <DeviceCheck name=\"ModelCheck\" failMessage=\"Not on this model\">" +
            "   <TestItem><item key=\"CheckedItem\"/></TestItem>" +
            "   <Include><property key=\"ProductName\" value=\"ModelA\"/></Include>" +
            "  </DeviceCheck>" +
            " </Type>" +
            "</InExclusionConfig>";

        private static readonly object s_Lock = new object();
        private static bool s_Loaded = false;

        /// <summary>
        /// The parser reads InExclusionConfig.xml from the working directory once per process.
        /// </summary>
        private static void LoadConfig()
        {
            lock (s_Lock)
            {
                if (s_Loaded)
                {
                    return;
                }
                // A uniquely named temp folder, so the file cannot clash with another run's copy.
                string work = Path.Combine(Path.GetTempPath(), "sdk_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(work);
                string oldDir = Environment.CurrentDirectory;
                try
                {
                    // The parser opens the file by relative name, so the working directory must
                    // point at the folder while it loads.
                    Environment.CurrentDirectory = work;
                    File.WriteAllText("InExclusionConfig.xml", ConfigXml);
                    ExternalConfigParser.GetInstance().LoadConfig();
                }
                finally
                {
                    // Restored before the delete, because Windows will not delete a folder that is
                    // the process's working directory.
                    Environment.CurrentDirectory = oldDir;
                    Directory.Delete(work, true);
                }
                // The config has one Type element, so a single entry shows the file was read.
                Assert.Single(ExternalConfigParser.GetInstance().m_InExclusionConfigList);
                // Set only after the check passes, so a failed load is tried again by the next
                // test.
                s_Loaded = true;
            }
        }

        private class TestDevice : Device
        {
            public TestDevice()
            {
                // Must equal the Type attribute in ConfigXml, or none of the rules apply to this
                // device.
                m_Type = "TestDev";
                GenerateDeviceTypeForMulitDevice(1);
            }
        }

        private static Dictionary<SystemInfoKey, string> SysInfo(string model, string os, string sn)
        {
            return new Dictionary<SystemInfoKey, string>
            {
                { SystemInfoKey.ProductName, model },
                { SystemInfoKey.OSVersion, os },
                { SystemInfoKey.SerialNumber, sn }
            };
        }

        /// <summary>
        /// An item with no entry in the config (NoRuleItem) counts as supported.
        /// </summary>
        [Theory]
        [InlineData("IncludeItem", "ModelA", "10", "S1", true)]   // AND branch matches
        [InlineData("IncludeItem", "ModelA", "7", "S1", false)]   // AND branch half matches, no other branch
        [InlineData("IncludeItem", "ModelB", "7", "S1", true)]    // second OR branch
        [InlineData("ExcludeItem", "ModelA", "10", "BAD1", false)]
        [InlineData("ExcludeItem", "ModelA", "10", "GOOD", true)]
        [InlineData("NoRuleItem", "ModelC", "7", "S1", true)]
        public void TestItemSupportFollowsInExclusionConfig(string item, string model, string os, string sn, bool expected)
        {
            LoadConfig();
            TestDevice device = new TestDevice();
            TestItemFromPlugin testItem = new TestItemFromPlugin(device, item, DeviceManager.FUNCTION_TEST);

            Assert.Equal(expected, testItem.IsSupport(SysInfo(model, os, sn)));
        }

        [Fact]
        public void RunTestOnUnsupportedDeviceReportsNotSupportedAndSkipsTheItem()
        {
            LoadConfig();
            // The fake does not report by itself here, so any progress event must come from the
            // engine refusing the item.
            FakeDiskManager manager = new FakeDiskManager { m_Type = "TestDev", m_ReportAtOnce = false };
            manager.m_DeviceList.Add(new TestDevice());
            List<TestProgressEventArgs> events = new List<TestProgressEventArgs>();
            manager.m_TestProgressEvent = (s, e) => events.Add(e);
            SelectDevice selectDevice = new SelectDevice(new List<DeviceTestItem>(), "TestDev1", "Test device", "TestDev");

            // ModelB fails ModelCheck's Include, which allows ModelA only, so CheckedItem is
            // refused.
            manager.m_dBasicSysInfo = SysInfo("ModelB", "10", "S1");
            DeviceTestItem refused = new DeviceTestItem("CheckedItem", DeviceManager.FUNCTION_TEST, true);
            manager.RunTest(TestType.QuickScan, refused, selectDevice);

            TestProgressEventArgs e1 = Assert.Single(events);
            Assert.Equal(TestProgressEventArgs.TestStatus.NotSupported, e1.m_TestStatus);
            Assert.Equal(100f, e1.m_Percentage);
            Assert.Equal("Not on this model", e1.m_Log);
            // A refused item is also deselected.
            Assert.False(refused.m_SelectStatus);
            Assert.Empty(manager.m_Ran);

            manager.m_dBasicSysInfo = SysInfo("ModelA", "10", "S1");
            // A new item is used, since the refused one is now deselected. ModelA meets the rule,
            // so this one runs.
            manager.RunTest(TestType.QuickScan, new DeviceTestItem("CheckedItem", DeviceManager.FUNCTION_TEST, true), selectDevice);
            Assert.Equal(new[] { "CheckedItem" }, manager.m_Ran);
        }

        [Fact]
        public void CompareCustomizeSettingChecksIntegerSettingsOnly()
        {
            CustomizeSetting start = new CustomizeSetting(CustomizeSetting.Type.Input_Int64, "Start", "MB");
            start.SetParameterValue(100L);
            CustomizeSetting end = new CustomizeSetting(CustomizeSetting.Type.Input_Int64, "End", "MB");
            // Valid when the compared setting is greater than Start (100). Only Int64 settings are
            // compared.
            CustomizeSettingValidateRelation rule = new CustomizeSettingValidateRelation(start, CustomizeSettingValidateRelation.Compare_Operator.GT);

            end.SetParameterValue(200L);
            Assert.Equal(CustomizeSettingValidateRelation.Compare_Result.VALID, rule.CompareCustomizeSetting(end));
            end.SetParameterValue(100L);
            Assert.Equal(CustomizeSettingValidateRelation.Compare_Result.INVALID, rule.CompareCustomizeSetting(end));

            CustomizeSetting intSetting = new CustomizeSetting(CustomizeSetting.Type.Input_Interge, "Count", string.Empty);
            intSetting.SetParameterValue(500);
            // An int setting and a menu setting both give CANNOT_CHECK, not INVALID.
            Assert.Equal(CustomizeSettingValidateRelation.Compare_Result.CANNOT_CHECK, rule.CompareCustomizeSetting(intSetting));
            CustomizeSetting menu = new CustomizeSetting("Size", new List<string> { "300MB", "500MB" });
            Assert.Equal(CustomizeSettingValidateRelation.Compare_Result.CANNOT_CHECK, rule.CompareCustomizeSetting(menu));
        }

        [Fact]
        public void ExecutionTimeSubtractsUserInteraction()
        {
            // The run lasts 3700 s, with two user interactions of 5 s each (10–15 s and 30–35 s).
            // That gives 3700 − 10 = 3690 s, shown as 01h:01m:30s.
            ExecutionTime time = new ExecutionTime();
            DateTime start = time.m_StartTime.Value;
            time.m_IStartTime = start.AddSeconds(10);
            time.m_IEndTime = start.AddSeconds(15);
            // The second pair adds to the first rather than replacing it. The expected 3690 relies
            // on both intervals counting.
            time.m_IStartTime = start.AddSeconds(30);
            time.m_IEndTime = start.AddSeconds(35);
            time.m_EndTime = start.AddSeconds(3700);

            Assert.Equal(3690.0, time.m_ExecutionTime.Value, 3);
            DeviceTestItem item = new DeviceTestItem("Item", DeviceManager.FUNCTION_TEST, true) { m_ExecutionTime = time };
            Assert.Equal("01h:01m:30s", item.m_strExecutionTime);
        }
    }
}
