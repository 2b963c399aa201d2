/*
 * Lists the ready drives with their volume ID, label, format and defragmenter statistics, and asks
 * another process over named pipes to run defrag.exe analysis or optimization on a drive. Drive
 * data comes from DriveInfo, a WMI Win32_Volume query, and the per-volume registry values under
 * SOFTWARE\Microsoft\Dfrg\Statistics. Analyze and Optimize send a StartProcess command through a
 * PipeClient and then poll a static flag for up to one minute. That flag is set by the pipe server
 * a DiskDefragManager instance opens in its constructor, so an instance must exist for either call
 * to end early. The flags are static and shared by all instances.
 */
using ACCPipes;
using Alririo.CareCenter.HDDType;
using LogDebug;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Windows;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class DiskDefragManager
    {
        private static string exeDefrag = "defrag.exe";
        private static string logDefrag = "[Tuneup][DiskDefragManager]";

        /// <summary>
        /// Listens on the DiskDefrag pipe for the life of this object; its messages release the
        /// waits in Analyze and Optimize.
        /// </summary>
        private ACCPipes.PipeServer _pipeServer = null;

        public DiskDefragManager()
        {
            _pipeServer = new ACCPipes.PipeServer();
            _pipeServer.Listen(PipeDef._ACCPipeName_DiskDefrag);
            _pipeServer.PipeMessage_BG_To_UI += _pipeServer_PipeMessage;
        }


        /// <summary>
        /// Set lock while receive pipe message
        /// </summary>
        private static bool analyzeLock = false;
        /// <summary>
        /// Set by the pipe handler, then read and cleared by the static Analyze and Optimize wait
        /// loops.
        /// </summary>
        private static bool optimizeLock = false;

        /// <summary>
        /// The first argument, which must be a string, names the finished task. "Analyze" or
        /// "Optimize" sets the matching flag, and any other text is ignored.
        /// </summary>
        private void _pipeServer_PipeMessage(RunningStatusData data)
        {
            string runningStatus = ((List<object>)data.argList)[0] as string;

            if (runningStatus.Equals("Analyze"))
            {
                analyzeLock = true;
            }
            else if (runningStatus.Equals("Optimize"))
            {
                optimizeLock = true;
            }
        }

        #region List Drives Information
        /// <summary>
        /// Adds one entry for each drive that reports IsReady; drives that are not ready are
        /// skipped. The volume ID is looked up here and again inside GetFragmentSpace and
        /// GetLastRunTime, so each drive costs three WMI queries.
        /// </summary>
        public List<MyDiskInfo> GetDriveInfo()
        {
            LogDebug.Log.i(logDefrag + "[GetDriveInfo] START.");
           
            MyDiskInfo diskInfo = new MyDiskInfo();
            List<MyDiskInfo> diskInfoList = new List<MyDiskInfo>();


            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {

                if (drive.IsReady)
                {
                    // Keeps the first two characters of the root, so "C:\" becomes "C:", the form
                    // matched against Win32_Volume.DriveLetter.
                    diskInfo.DiskName = drive.Name.ToString().Remove(2);
                    diskInfo.VolumeID = GetVolumeId(diskInfo.DiskName);

                    diskInfo.DiskLabel = drive.VolumeLabel.ToString();
                    diskInfo.DiskFormat = drive.DriveFormat.ToString();
                    diskInfo.FragmentSpace = GetFragmentSpace(diskInfo.DiskName);
                    diskInfo.LastRunTime = GetLastRunTime(diskInfo.DiskName);


                    diskInfo.Type = drive.DriveType;

                    diskInfoList.Add(diskInfo);

                }
            }

            LogDebug.Log.i(logDefrag + "[GetDriveInfo] END.");
            
            return diskInfoList;
        }
        
        // Get volumn id
        public string GetVolumeId(string driveLetter)
        {
            try
            {
                LogDebug.Log.i(logDefrag + "[GetVolumeId] START.");
                string volumeId = string.Empty;

                // Doubles backslashes and escapes single quotes so the letter can sit inside a
                // quoted WQL string literal; null becomes an empty string.
                string safeDriveLetter = (driveLetter ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                string query = "SELECT * FROM Win32_Volume WHERE DriveLetter='" + safeDriveLetter + "'";
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {

                    foreach (ManagementObject drive in searcher.Get())
                    {
                        // DeviceID has the form \\?\Volume{GUID}\. Skipping the four-character
                        // prefix and taking 44 characters yields Volume{GUID}, which callers
                        // append to the Dfrg statistics key path. If several volumes match, the
                        // last one wins; if none match, the result stays empty.
                        volumeId = drive["DeviceID"].ToString().Substring(4, 44);
                        drive.Dispose();
                    }

                    searcher.Dispose();
                }

                LogDebug.Log.i(logDefrag + "[GetVolumeId] END.");
                return volumeId;
            }
            catch (Exception)
            {
                // Any failure, including a DeviceID shorter than expected, returns an empty string
                // rather than throwing.
                LogDebug.Log.i(logDefrag + "[GetVolumeId] Can't get VolumeId.");
                return string.Empty;
            }
        }

        // Get latest Fragment space
        private string GetFragmentSpace(string driveLetter)
        {
            LogDebug.Log.i(logDefrag + "[GetFragmentSpace] START.");
            
            string fragmentedSpace = string.Empty;
            string volumeId = GetVolumeId(driveLetter);
            string KeyPath = @"SOFTWARE\Microsoft\Dfrg\Statistics\" + volumeId;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath))
                {
                    if (key != null)
                    {
                        // A missing key leaves the result empty. A key without a FragmentedSpace
                        // value makes GetValue return null, and the ToString call then throws into
                        // the catch below, which also returns empty.
                        fragmentedSpace = key.GetValue("FragmentedSpace").ToString();
                    }
                }
            }
            catch (Exception)
            {
                LogDebug.Log.e(logDefrag + "[GetFragmentSpace] Drive: " + driveLetter);
            }

            LogDebug.Log.i(logDefrag + "[GetFragmentSpace] END.");

            return fragmentedSpace;
        }

        // Get Latest Run Time
        private DateTime GetLastRunTime(string driveLetter)
        {
            LogDebug.Log.i(logDefrag + "[GetLastRunTime] START.");
            
            string volumeId = GetVolumeId(driveLetter);
            string KeyPath = @"SOFTWARE\Microsoft\Dfrg\Statistics\" + volumeId;
            // Opened outside the try, so an exception here reaches the caller; once the key is
            // open, the finally below disposes it on every return path.
            RegistryKey subkey = Registry.LocalMachine.OpenSubKey(KeyPath);

            try
            {
                if (subkey != null)
                {
                    byte[] rawValue = (byte[])subkey.GetValue("LastRunTime");

                    try
                    {
                        LogDebug.Log.i(logDefrag + "[GetLastRunTime] END.");
                        // Reads the value as a Windows SYSTEMTIME: year little-endian in bytes 0
                        // and 1, month in byte 2, day in byte 6, hour in byte 8 and minute in byte
                        // 10, with seconds dropped. A missing value, too few bytes or an
                        // out-of-range field throws and returns DateTime.MinValue. The END log
                        // entry is written before the value is built.
                        return new DateTime((rawValue[0] + (rawValue[1] * 256)), rawValue[2], rawValue[6], rawValue[8], rawValue[10], 0);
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

                if (subkey != null)
                    subkey.Dispose();
            }
        }
        #endregion

        #region Analyze and Optimize Drive

        // Analyze: use pipe
        //send the request through the pipe and wait for the lock
        public static void Analyze( string drive)
        {
            LogDebug.Log.i(logDefrag + "[Analyze] START.");
            try
            {
                // The defrag.exe /A switch requests analysis only; for example, drive "C:" gives
                // "C: /A".
                string arguments = drive + " /A";
        
                ProcessStartInfo defrag = new ProcessStartInfo(exeDefrag);
                defrag.Arguments = arguments;
                defrag.CreateNoWindow = true;
                defrag.WindowStyle = ProcessWindowStyle.Hidden;

                // The payload holds, in order, the serialized start info, the tag "Analyze" (the
                // same text the pipe handler matches to set analyzeLock), and the arguments.
                TransferData SendData = new TransferData();
                SendData.Command = Commands.StartProcess;
                ((List<object>)SendData.argList).Add(GetPropertyValues(defrag));
                ((List<object>)SendData.argList).Add("Analyze");
                ((List<object>)SendData.argList).Add(arguments);

                PipeClient sendPipe = new PipeClient();
                // Sends to the main ACC pipe, not the DiskDefrag pipe this class listens on; 10000
                // is passed as SendMsg's timeout argument.
                sendPipe.SendMsg(PipeDef._ACCPipeName, SendData, 10000);

                //wait for pipe message
                int retrycount = 0;
                // Sleeps before the first check, so the call takes at least 5 seconds even if the
                // flag is already set. After 12 passes, or 60 seconds, it returns whether or not
                // the task reported back.
                do
                {
                    System.Threading.Thread.Sleep(5000);
                    retrycount++;
                } while (!analyzeLock && retrycount < 12); //wait 1min

                // Cleared so the next Analyze call waits for its own reply rather than an earlier
                // one.
                analyzeLock = false;
            }
            catch (Exception e)
            {
                LogDebug.Log.e(logDefrag + "[Analyze] Drive: '" + drive + "', exception: " + e.Message);
            }
            LogDebug.Log.i(logDefrag + "[Analyze] END.");
    
        }

        // Optimize: use pipe
        //send the request through the pipe and wait for the lock
        public static void Optimize(string drive)
        {
            LogDebug.Log.i(logDefrag + "[Optimize] START.");
            try
            {
                ProcessStartInfo proDefrag = new ProcessStartInfo(exeDefrag);
                // With no switch, defrag.exe runs its default operation on the given drive, for
                // example "C:".
                proDefrag.Arguments = drive;
                proDefrag.CreateNoWindow = true;
                proDefrag.WindowStyle = ProcessWindowStyle.Hidden;
        
                // Same payload layout as Analyze, with the tag "Optimize" (which sets
                // optimizeLock) and the bare drive as the arguments.
                TransferData SendData = new TransferData();
                SendData.Command = Commands.StartProcess;
                ((List<object>)SendData.argList).Add(GetPropertyValues(proDefrag));
                ((List<object>)SendData.argList).Add("Optimize");
                ((List<object>)SendData.argList).Add(drive);

                PipeClient sendPipe = new PipeClient();
                sendPipe.SendMsg(PipeDef._ACCPipeName, SendData, 10000);

          
                // Same 5-second poll as Analyze, up to 12 passes, ending early once optimizeLock
                // is set.
                int retrycount = 0;
                do
                {
                    System.Threading.Thread.Sleep(5000);
                    retrycount++;
                } while (!optimizeLock && retrycount < 12);

                // Reset so the next Optimize call waits for its own reply.
                optimizeLock = false;
            }
            catch (Exception e)
            {
                LogDebug.Log.e(logDefrag + "[Optimize] Drive: '" + drive + "', exception: " + e.Message);
            }
            LogDebug.Log.i(logDefrag + "[Optimize] END.");
        }

        #endregion

        //need in analyze function
        private static string GetPropertyValues(Object obj)
        {
            // Flattens an object, here a ProcessStartInfo, into Name=value pairs joined by ';' so
            // it can travel through the pipe as one string, in the order reflection returns the
            // properties.
            Type type = obj.GetType();
            PropertyInfo[] propertyInfos = type.GetProperties();
            string re = null;
            foreach (var item in propertyInfos)
            {
                // Leaves out indexed properties, null or empty values, and values whose text
                // contains "System.", which are types that print their type name. For example, the
                // result can read FileName=defrag.exe;Arguments=C: /A;CreateNoWindow=True along
                // with any other set properties.
                if (item.GetIndexParameters().Length == 0 && item.GetValue(obj, null) != null && item.GetValue(obj, null).ToString() != "" && !item.GetValue(obj, null).ToString().Contains("System."))
                {
                    re += item.Name + "=" + item.GetValue(obj, null) + ";";
                }
            }
            // Drops the trailing ';' left by the last pair.
            re = re.Remove(re.Length - 1, 1);
            return re;
        }

    }
}
