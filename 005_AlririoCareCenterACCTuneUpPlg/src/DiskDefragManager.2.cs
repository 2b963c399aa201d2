/*
 * Collects defragmentation details for each ready drive and asks another process, through a pipe,
 * to run defrag.exe to analyze or optimize a drive. GetDriveInfo looks up each drive's WMI volume
 * ID and reads FragmentedSpace and LastRunTime from that volume's key under
 * HKLM\SOFTWARE\Microsoft\Dfrg\Statistics. Analyze and Optimize send a StartProcess request over
 * the ACC pipe and then poll a static flag. The pipe handler of a DiskDefragManager instance sets
 * that flag when a message naming the finished operation arrives on the DiskDefrag pipe, so an
 * instance must exist, listening since its constructor ran, for a wait to end before its timeout.
 */
using Alririo.CareCenter.HDDType;
using ACCPipes;
using LogDebug;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Disk Defrag Manager
    /// </summary>
    public class DiskDefragManager
    {
        private static readonly string exeDefrag = "defrag.exe";

        /// <summary>
        /// Tag for LogDebug
        /// </summary>
        private static readonly string logDefrag = "[Tuneup][DiskDefragManager]";

        /// <summary>
        /// Analyze is done
        /// </summary>
        private static bool analyzeLock = false;

        /// <summary>
        /// Optimize is done
        /// </summary>
        private static bool optimizeLock = false;

        /// <summary>
        /// Kept for the life of the instance so the listener on the DiskDefrag pipe stays
        /// subscribed.
        /// </summary>
        private PipeServer _pipeServer;

        /// <summary>
        /// Instance constructor
        /// </summary>
        public DiskDefragManager()
        {
            _pipeServer = new PipeServer();
            _pipeServer.Listen(PipeDef._ACCPipeName_DiskDefrag);

            _pipeServer.PipeMessage_BG_To_UI += _pipeServer_PipeMessage;
        }

        /// <summary>
        /// Check message from diskdefrag.exe
        /// </summary>
        /// <param name="data"></param>
        private void _pipeServer_PipeMessage(RunningStatusData data)
        {
            // Only argList[0] is read; it names the operation that finished. Because the flags are
            // static, a message received by any instance ends the wait of whichever Analyze or
            // Optimize call is polling, and any other type string is ignored.
            List<object> list = data.argList as List<object>;
            var type = list[0] as string;
            if (type.Equals("Analyze"))
            {
                analyzeLock = true;
            }
            else if (type.Equals("Optimize"))
            {
                optimizeLock = true;
            }
        }

        /// <summary>
        /// Get Drive List
        /// </summary>
        /// <returns></returns>
        public List<MyDiskInfo> GetDriveInfo()
        {
            LogDebug.Log.i(logDefrag + "[GetDriveInfo] START.");

            var info = default(MyDiskInfo);
            var diskInfo = new List<MyDiskInfo>();

            // Get ready drive
            var drives = DriveInfo.GetDrives();
            foreach (var drive in drives)
            {
                if (drive.IsReady)
                {
                    // Drive names such as "C:\" are cut to their first two characters, "C:", the
                    // form the volume and registry lookups below take.
                    info.DiskName = drive.Name.ToString().Remove(2);
                    info.VolumeID = GetVolumeId(info.DiskName);
                    info.DiskLabel = drive.VolumeLabel.ToString();
                    info.DiskFormat = drive.DriveFormat.ToString();
                    // GetFragmentSpace and GetLastRunTime each repeat the WMI volume lookup, so
                    // every ready drive costs three queries.
                    info.FragmentSpace = GetFragmentSpace(info.DiskName);
                    info.LastRunTime = GetLastRunTime(info.DiskName);
                    info.Type = drive.DriveType;

                    diskInfo.Add(info);
                }
            }
            LogDebug.Log.i(logDefrag + "[GetDriveInfo] END.");
            return diskInfo;
        }

        /// <summary>
        /// Get Volume ID
        /// </summary>
        /// <param name="driveLetter">e.g. c:</param>
        /// <returns></returns>
        public string GetVolumeId(string driveLetter)
        {
            try
            {
                LogDebug.Log.i(logDefrag + "[GetVolumeId] START.");

                var Win32VolumeID = string.Empty;
                // Backslashes are doubled and single quotes escaped so the drive letter stays
                // inside the quoted WQL string literal.
                var escapedDriveLetter = driveLetter.Replace("\\", "\\\\").Replace("'", "\\'");
                using (var win32Volume = new ManagementObjectSearcher("SELECT * FROM Win32_Volume WHERE DriveLetter='" + escapedDriveLetter + "'"))
                {
                    foreach (ManagementObject Vol in win32Volume.Get())
                    {
                        // A DeviceID has the form \\?\Volume{GUID}\; skipping the four-character
                        // prefix and taking 44 characters leaves Volume{GUID}, the name used as
                        // the registry subkey. If several volumes match, the last one wins; if
                        // none does, the empty string is returned, and a shorter DeviceID throws
                        // into the catch below.
                        Win32VolumeID = Vol["DeviceID"].ToString().Substring(4, 44);
                        Vol.Dispose();
                    }
                    win32Volume.Dispose();
                }

                LogDebug.Log.i(logDefrag + "[GetVolumeId] END.");
                return Win32VolumeID;
            }
            catch (Exception)
            {
                LogDebug.Log.i(logDefrag + "[GetVolumeId] Can't get VolumeId.");
                return string.Empty;
            }
        }

        /// <summary>
        /// Get Fragment Space
        /// </summary>
        /// <param name="driveLetter"></param>
        /// <returns></returns>
        private string GetFragmentSpace(string driveLetter)
        {
            LogDebug.Log.i(logDefrag + "[GetFragmentSpace] START.");

            var FragmentSpace = string.Empty;
            var volumeID = GetVolumeId(driveLetter);
            var regSubkey = @"SOFTWARE\Microsoft\Dfrg\Statistics\" + volumeID;
            try
            {
                using (var Registrykey = Registry.LocalMachine.OpenSubKey(regSubkey))
                {
                    if (Registrykey != null)
                    {
                        // GetValue returns null when FragmentedSpace is absent, and ToString then
                        // throws into the catch, so a missing key or a missing value both yield
                        // the empty string.
                        FragmentSpace = Registrykey.GetValue("FragmentedSpace").ToString();
                    }
                }
            }
            catch (Exception)
            {
                LogDebug.Log.e(logDefrag + "[GetFragmentSpace] Drive: " + driveLetter);
            }

            LogDebug.Log.i(logDefrag + "[GetFragmentSpace] END.");
            return FragmentSpace;
        }

        /// <summary>
        /// Get Last Run Time
        /// </summary>
        /// <param name="driveLetter"></param>
        /// <returns></returns>
        private DateTime GetLastRunTime(string driveLetter)
        {
            LogDebug.Log.i(logDefrag + "[GetLastRunTime] START.");

            byte[] lastRunTime;
            var volumeID = GetVolumeId(driveLetter);
            var regSubkey = @"SOFTWARE\Microsoft\Dfrg\Statistics\" + volumeID;
            var Registrykey = Registry.LocalMachine.OpenSubKey(regSubkey);
            try
            {
                if (Registrykey != null)
                {
                    // A null value passes the cast and fails on the first index inside the inner
                    // try, giving DateTime.MinValue; a value that is not a byte array throws out
                    // of the method, with the key still disposed by the finally.
                    lastRunTime = (byte[])Registrykey.GetValue("LastRunTime");
                    // byte[] to DateTime
                    try
                    {
                        LogDebug.Log.i(logDefrag + "[GetLastRunTime] END.");

                        // The year is a little-endian 16-bit value in bytes 0 and 1, and month,
                        // day, hour and minute are the single bytes at offsets 2, 6, 8 and 10;
                        // seconds are set to zero. For example, bytes 0xE8 and 0x07 give 232 + 7 *
                        // 256 = 2024. Out-of-range parts or a short array throw into the catch
                        // below.
                        return new DateTime(
                            year: lastRunTime[0] + lastRunTime[1] * 256,
                            month: lastRunTime[2],
                            day: lastRunTime[6],
                            hour: lastRunTime[8],
                            minute: lastRunTime[10],
                            second: 0);
                    }
                    catch (Exception)
                    {
                        LogDebug.Log.e(logDefrag + "[GetLastRunTime] Return DateTime.MinValue.");
                        return DateTime.MinValue;
                    }
                }
                else
                {
                    LogDebug.Log.e(logDefrag + "[GetLastRunTime] Return DateTime.MinValue.");
                    return DateTime.MinValue;
                }
            }
            finally
            {
                if (Registrykey != null)
                    Registrykey.Dispose();
            }
        }

        /// <summary>
        /// Execute diskdefrag.exe /A
        /// Send data to disk defrag process through pipe
        /// </summary>
        public static void Analyze(string drive)
        {
            LogDebug.Log.i(logDefrag + "[Analyze] START.");

            try
            {
                string arg = drive + " /A";
                var hddAnalyze = new ProcessStartInfo(exeDefrag);
                hddAnalyze.Arguments = arg;
                hddAnalyze.CreateNoWindow = true;
                hddAnalyze.WindowStyle = ProcessWindowStyle.Hidden;
                // send data
                var data = new TransferData();
                data.Command = Commands.StartProcess;
                // The receiver gets three arguments in order: the start settings flattened to a
                // Name=Value string, the operation type that the completion message echoes back,
                // and the defrag.exe argument text.
                data.argList.Add(GetPropertyValues(hddAnalyze));  // drive
                data.argList.Add("Analyze");  // type
                data.argList.Add(arg); // exe argument
                new PipeClient().SendMsg(PipeDef._ACCPipeName, data, 10000);
                // wait until diskdefrag.exe finished or timed out
                int analyzeTimeOut = 0;
                do
                {
                    Thread.Sleep(5000);
                    analyzeTimeOut++;
                } while (!analyzeLock && analyzeTimeOut < 12);
                // Cleared so a completion left over from this run cannot end the next call's wait
                // at once.
                analyzeLock = false;
            }
            catch (Exception e)
            {
                LogDebug.Log.e(logDefrag + "[Analyze] Drive: '" + drive + "', exception: " + e.Message);
            }

            LogDebug.Log.i(logDefrag + "[Analyze] END.");
        }

        /// <summary>
        /// Execute diskdefrag.exe
        /// Send data to disk defrag process through pipe
        /// </summary>
        public static void Optimize(string drive)
        {
            LogDebug.Log.i(logDefrag + "[Optimize] START.");

            try
            {
                var hddDefrag = new ProcessStartInfo(exeDefrag);
                hddDefrag.Arguments = drive;
                hddDefrag.CreateNoWindow = true;
                hddDefrag.WindowStyle = ProcessWindowStyle.Hidden;
                // send data
                var data = new TransferData();
                data.Command = Commands.StartProcess;
                // Unlike Analyze, the ProcessStartInfo object itself is sent rather than its
                // flattened string, and the argument is the drive alone.
                data.argList.Add(hddDefrag);  // drive
                data.argList.Add("Optimize");  // type
                data.argList.Add(drive); // exe argument
                new PipeClient().SendMsg(PipeDef._ACCPipeName, data, 10000);
                // wait until diskdefrag.exe finished or timed out
                int analyzeTimeOut = 0;
                do
                {
                    Thread.Sleep(5000);
                    analyzeTimeOut++;
                } while (!optimizeLock && analyzeTimeOut < 12);
                optimizeLock = false;
            }
            catch (Exception e)
            {
                LogDebug.Log.e(logDefrag + "[Optimize] Drive: '" + drive + "', exception: " + e.Message);
            }

            LogDebug.Log.i(logDefrag + "[Optimize] END.");
        }

        /// <summary>
        /// Get property values
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static string GetPropertyValues(object obj)
        {
            // Builds Name=Value pairs joined by semicolons from each non-indexed public property
            // whose value is non-null, not empty and whose text contains no "System.", in the
            // order reflection returns them, then drops the trailing semicolon. For example,
            // Arguments "C: /A" contributes "Arguments=C: /A". If no property qualifies, pvalues
            // stays null and the Remove call throws.
            var properties = obj.GetType().GetProperties();
            string pvalues = null;

            foreach (var p in properties)
            {
                if (p.GetIndexParameters().Length == 0 && p.GetValue(obj, null) != null && p.GetValue(obj, null).ToString() != "" && !p.GetValue(obj, null).ToString().Contains("System."))
                {
                    pvalues += p.Name + "=" + p.GetValue(obj, null) + ";";
                }
            }

            pvalues = pvalues.Remove(pvalues.Length - 1, 1);
            return pvalues;
        }
    }
}
