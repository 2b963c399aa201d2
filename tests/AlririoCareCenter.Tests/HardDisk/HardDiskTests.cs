/*
 * Drives the hard-disk diagnostic code through its private members by reflection and checks the
 * verdicts it reports. smartctl text goes to the SMART queue element's parser, and a running
 * process is handed to that element's stop call. A wear-level XML file is written beside the test
 * binary and queried. SMART and surface-scan results are pushed into HDDStorage and SurfaceScan.
 * The helpers Lines, ParseSmartctl and SMARTStatusResult hold the reflection set-up, so each test
 * states only its input and its expected outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ADCommonType;
using DiagnosticEvent;
using HardDisk;
using Xunit;

namespace AlririoCareCenter.Tests
{
    public class HardDiskTests
    {
        /// <summary>
        /// Joins the lines with Environment.NewLine, so the parser gets the platform's own line
        /// breaks; calling it with no arguments gives an empty string.
        /// </summary>
        private static string Lines(params string[] lines)
        {
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Finds the non-public SMARTInfoQueueElem type through the assembly of a public type
        /// beside it and creates it with non-public constructors allowed. It then calls the private
        /// ParserSmartctlResult with a fixed HDD drive-0 detail and a fresh SMARTInfo; the bool it
        /// returns says whether the text was accepted.
        /// </summary>
        private static bool ParseSmartctl(string output, out SMARTInfo info)
        {
            Type elemType = typeof(DiagnosticPlugin.SMARTInfoTest).Assembly.GetType("DiagnosticPlugin.SMARTInfoQueueElem");
            object elem = Activator.CreateInstance(elemType, true);
            MethodInfo parser = elemType.GetMethod("ParserSmartctlResult", BindingFlags.Instance | BindingFlags.NonPublic);
            DiskDriveDetail detail = new DiskDriveDetail() { driveType = HDDDriveType.HDD, m_iDiskDriveNumber = 0, m_ModelName = "TEST DISK" };
            // The array is kept so args[2] can be read after Invoke: reflection writes ref and out
            // parameter values back into the argument array, and otherwise the slot keeps the
            // instance passed in.
            object[] args = new object[] { output, detail, new SMARTInfo(), false };
            bool ret = (bool)parser.Invoke(elem, args);
            info = (SMARTInfo)args[2];
            return ret;
        }

        /// <summary>
        /// Each attribute block in these tests starts with this header line.
        /// </summary>
        private const string AttributeTitle = "ID# ATTRIBUTE_NAME          FLAG     VALUE WORST THRESH TYPE      UPDATED  WHEN_FAILED RAW_VALUE";

        [Fact]
        public void SmartctlOutput_IsReadIntoSMARTInfo_AndJudgedAgainstThresholds()
        {
            SMARTInfo info;
            // Worked case: attribute 5 has VALUE 100 over THRESH 010, so it is OK; attribute 9 has
            // VALUE 005 under THRESH 010 and is FAILING_NOW, so it is Error. The polling time of 2
            // after the short self-test line becomes m_iTimeShort.
            bool ret = ParseSmartctl(Lines(
                "=== START OF READ SMART DATA SECTION ===",
                "Short self-test routine ",
                "recommended polling time: \t (   2) minutes.",
                "Conveyance Self-test supported.",
                "Selective Self-test supported.",
                AttributeTitle,
                "  5 Reallocated_Sector_Ct   0x0033   100   100   010    Pre-fail  Always       -       0",
                "194 Temperature_Celsius     0x0022   036   045   000    Old_age   Always       -       36 (Min/Max 20/45)",
                "  9 Power_On_Hours          0x0032   005   005   010    Old_age   Always   FAILING_NOW 1234",
                "",
                "SMART Error Log Version: 1"), out info);

            Assert.True(ret);
            Assert.Equal(2, info.selfTestTime.m_iTimeShort);
            Assert.True(info.isSupportConveyance);
            // Keys keep the order in which the rows appear (5, 194, 9), not numeric order.
            Assert.Equal(new[] { 5, 194, 9 }, info.Attributes.Keys);
            Assert.Equal("OK", info.Attributes[5].m_IsOK);
            Assert.Equal(100, info.Attributes[5].m_Current);
            Assert.Equal(10, info.Attributes[5].m_Threshold);
            // RAW_VALUE is kept whole, including the text after the first number.
            Assert.Equal("36 (Min/Max 20/45)", info.Attributes[194].m_Data);
            Assert.Equal("Error", info.Attributes[9].m_IsOK);
            // One Error attribute is enough to make the whole drive Error.
            Assert.Equal(SMARTStatus.Error, info.IsOK);

            // A table with only a passing row gives an overall OK.
            ret = ParseSmartctl(Lines(AttributeTitle,
                "  5 Reallocated_Sector_Ct   0x0033   100   100   010    Pre-fail  Always       -       0"), out info);
            Assert.True(ret);
            Assert.Equal(SMARTStatus.OK, info.IsOK);

            // A Warning attribute after an Error one leaves the drive at Error.
            ParseSmartctl(Lines(AttributeTitle,
                "  9 Power_On_Hours          0x0032   005   005   010    Old_age   Always   FAILING_NOW 1234",
                "190 Airflow_Temperature_Cel 0x0022   064   005   010    Old_age   Always       -       36"), out info);
            // Attribute 190, with VALUE 064 above THRESH 010 and WORST 005 below it, is judged
            // Warning.
            Assert.Equal("Warning", info.Attributes[190].m_IsOK);
            Assert.Equal(SMARTStatus.Error, info.IsOK);

            // Text with no attribute table or self-test lines makes the parser return false.
            Assert.False(ParseSmartctl("smartctl: no such device", out info));
        }

        [Fact]
        public void StopWork_EndsTheSmartctlRunThatTimedOut()
        {
            Type elemType = typeof(DiagnosticPlugin.SMARTInfoTest).Assembly.GetType("DiagnosticPlugin.SMARTInfoQueueElem");
            object elem = Activator.CreateInstance(elemType, true);
            // Starts a 60-second sleep process and puts it in the element's private
            // pSMARTInfoProcess field as the run to be stopped.
            Process smartctl = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            // A second Process handle on the same id lets the test wait for the exit even if
            // StopWork disposes or clears the first handle.
            Process watcher = Process.GetProcessById(smartctl.Id);
            elemType.GetField("pSMARTInfoProcess", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(elem, smartctl);

            elemType.GetMethod("StopWork").Invoke(elem, null);

            // Ten seconds is far below the sleep's 60, so a pass means the process was ended
            // rather than left to finish.
            Assert.True(watcher.WaitForExit(10000), "smartctl kept running after StopWork");
        }

        [Fact]
        public void WearLevelXml_ChoosesMethodByModelAndFirmware()
        {
            // WearLevel reads its list from the file named m_fname_AttList in the current
            // directory, so the test writes its own two-method list there.
            string file = Path.Combine(Directory.GetCurrentDirectory(), WearLevel.m_fname_AttList);
            // Method 1 lists its drive without a firmware attribute; method 2 ties its drive to
            // firmware X231.
            File.WriteAllText(file,
                "<WearLevel>" +
                "<Method id=\"1\" name=\"SandiskU\"><Parameters><Parameter id=\"1\" name=\"threshold\" type=\"uint\">5</Parameter></Parameters>" +
                "<Drives><Drive>SanDisk U110</Drive></Drives></Method>" +
                "<Method id=\"2\" name=\"SandiskX\"><Parameters><Parameter id=\"1\" name=\"threshold\" type=\"uint\">5</Parameter></Parameters>" +
                "<Drives><Drive firmware=\"X231\">SanDisk X110</Drive></Drives></Method>" +
                "</WearLevel>");
            try
            {
                int id;
                Assert.True(WearLevel.GetMethodList());
                // A drive listed without firmware matches whatever firmware string is passed.
                Assert.True(WearLevel.GetMethodID("SanDisk U110", "ANY", out id));
                Assert.Equal((int)WearLevel.WEARLEVELMETHODID.SandiskU, id);
                Assert.True(WearLevel.GetMethodID("SanDisk X110", "X231", out id));
                Assert.Equal((int)WearLevel.WEARLEVELMETHODID.SandiskX, id);
                // With a firmware attribute, only that exact firmware matches; a mismatch returns
                // false and sets id to 0.
                Assert.False(WearLevel.GetMethodID("SanDisk X110", "X100", out id));
                Assert.Equal(0, id);
            }
            finally
            {
                // Deleted in finally, so a failed assertion does not leave the list behind for
                // later runs.
                File.Delete(file);
            }
        }

        /// <summary>
        /// Builds an HDDStorage whose progress handler collects events and feeds one SMARTInfo into
        /// the private GetSMARTStatusTestResult. It returns the status of the single event raised.
        /// When cancel is true, CancelSMARTStatus is called before the result arrives.
        /// </summary>
        private static TestProgressEventArgs.TestStatus SMARTStatusResult(SMARTStatus status, bool cancel)
        {
            HDDStorage hdd = new HDDStorage(false, false, 0, "TEST DISK", "SN01");
            hdd.m_drivedetail = new DiskDriveDetail() { driveType = HDDDriveType.HDD };
            hdd.Etime = new ExecutionTime();
            List<TestProgressEventArgs> events = new List<TestProgressEventArgs>();
            hdd.m_TestProgressEventHandler = (s, e) => events.Add(e);
            // the retries before the final result are used up
            typeof(HDDStorage).GetField("m_retrySMARTStatusCount", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hdd, 4u);
            if (cancel)
            {
                hdd.CancelSMARTStatus();
            }
            // Serial and model are the same values passed to the HDDStorage constructor above.
            SMARTInfo info = new SMARTInfo() { Serial = "SN01", Model = "TEST DISK", IsOK = status };
            typeof(HDDStorage).GetMethod("GetSMARTStatusTestResult", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(hdd, new object[] { null, new SMARTInfoEvent(new List<SMARTInfo>() { info }, string.Empty) });
            // Exactly one progress event is expected, so a retry or a second report fails the
            // helper.
            Assert.Single(events);
            return events[0].m_TestStatus;
        }

        [Fact]
        public void SurfaceScanResult_PassesWithNoBadBlock_FailsWithOne()
        {
            string log = null;
            long badBlocks = 0;
            float elapsed = 0;
            HDDStorage hdd = new HDDStorage(false, false, 0, "TEST DISK", "SN01") { m_DriveNumber = "0" };
            SurfaceScan scan = new SurfaceScan(null, hdd, false, "Bad Sector Check");
            // The second argument is 0 here and 1 below; the state read back turns from PASS to
            // BADBLOCK.
            scan.SurfaceScanResult(0, 0, 10, "no bad block");
            Assert.Equal(ENUM_SCANRESULTSTATE.SCANRESULT_PASS, scan.GetResultState(ref log, ref badBlocks, ref elapsed));
            scan.SurfaceScanResult(0, 1, 10, "one bad block");
            Assert.Equal(ENUM_SCANRESULTSTATE.SCANRESULT_BADBLOCK, scan.GetResultState(ref log, ref badBlocks, ref elapsed));
        }

        [Fact]
        public void SMARTStatusTest_ReportsPassFailAndCancel()
        {
            Assert.Equal(TestProgressEventArgs.TestStatus.Pass, SMARTStatusResult(SMARTStatus.OK, false));
            Assert.Equal(TestProgressEventArgs.TestStatus.Failed, SMARTStatusResult(SMARTStatus.Error, false));
            // A cancel made before the result wins over an OK SMART status.
            Assert.Equal(TestProgressEventArgs.TestStatus.Cancelled, SMARTStatusResult(SMARTStatus.OK, true));
        }
    }
}
