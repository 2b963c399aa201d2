/*
 * Carries out requests that arrive over two named pipes. Messages on the main pipe are switched on
 * TransferData.Command, and messages on the management pipe are switched on MonitorName. Each case
 * reads argList by position and casts each item to the type its handler expects. The handlers
 * change the current-user registry, keep a notification history XML file, delete files, run
 * processes, clean or measure junk files, show notifications, and start or stop disk and memory
 * tests through the diagnostic manager singleton. An exception in a handler, including a wrong
 * cast or a short argList, is caught and logged by its dispatcher. Nothing is received until Start
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using ACCPipes;
using LogDebug;
using MonitorControlLib;
using Alririo.CareCenter.ACCNotifyShow;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCTuneUpPlg;
using Alririo.CareCenter.Diagnostic;

namespace Alririo.CareCenter.ACCStd
{
    /// <summary>
    /// The pipe servers of the background program: the requests the UI parts and the monitors send
    /// on PipeDef._ACCPipeName and PipeDef._ACCPipeName_NamePipeManagment are carried out here.
    /// </summary>
    public class ACCStdPipeServer
    {
        private const string NAME = "[ACCStdPipeServer] ";
        private const string HistoryPath = @"C:\ProgramData\Alririo\CareCenter\Notification\";
        private const string HistoryFile = HistoryPath + "notif_history.xml";

        /// <summary>
        /// Created lazily under _pInstanceLock, so concurrent first reads of Instance get the same
        /// object.
        /// </summary>
        private static ACCStdPipeServer _instance = null;
        private static object _pInstanceLock = new object();
        /// <summary>
        /// Serializes AddHistory and RemoveHistory, which each load the whole history file, change
        /// it and save it back; without the lock, two such passes could interleave and one save
        /// could overwrite the other's change.
        /// </summary>
        private static object _pHistoryLock = new object();

        private PipeServer _pipeServer;
        private PipeServer _pipeServer_NamePipeManagement;

        public static ACCStdPipeServer Instance
        {
            get
            {
                lock (_pInstanceLock)
                {
                    if (_instance == null)
                        _instance = new ACCStdPipeServer();
                }
                return _instance;
            }
        }

        public void Start()
        {
            Start(PipeDef._ACCPipeName, PipeDef._ACCPipeName_NamePipeManagment);
        }

        public void Start(string pipeName, string pipeName_NamePipeManagement)
        {
            // _pipeServer is set just below, so a repeated Start leaves the servers that are
            // already listening untouched.
            if (_pipeServer != null)
                return;
            _pipeServer = new PipeServer(PipeServer.PipeServerType.Main);
            _pipeServer.PipeMessage_UI_To_BG += new DelegateMessage_UI_To_BG(PipeMessage);
            _pipeServer.Listen(pipeName);

            // This server uses the same server type but its own handler, which dispatches on
            // MonitorName rather than on Command.
            _pipeServer_NamePipeManagement = new PipeServer(PipeServer.PipeServerType.Main);
            _pipeServer_NamePipeManagement.PipeMessage_UI_To_BG += new DelegateMessage_UI_To_BG(PipeMessage_NamePipeManagement);
            _pipeServer_NamePipeManagement.Listen(pipeName_NamePipeManagement);
            Log.i(NAME + "Listen " + pipeName + ", " + pipeName_NamePipeManagement);
        }

        private void PipeMessage(TransferData data)
        {
            Log.i(NAME + "PipeMessage " + data.Command);
            try
            {
                // Arguments are positional. For example, SetCUValue takes the key path, value name
                // and value from argList[0..2], and the value kind comes from data.Registrytype. A
                // missing or mistyped argument throws, and the catch below logs it.
                switch (data.Command)
                {
                    case Commands.CreateCUKey:
                        CreateCUKey((string)data.argList[0]);
                        break;
                    case Commands.SetCUValue:
                        SetCUValue((string)data.argList[0], (string)data.argList[1], data.argList[2], data.Registrytype);
                        break;
                    case Commands.UpdateNotificationStatus:
                        AddHistory(data.argList);
                        break;
                    case Commands.RemoveNotifyByTagNo:
                        // The tag is parsed from the argument's string form, so a boxed 3 and the
                        // text "3" both work; anything that is not a number throws
                        // FormatException, which the catch logs.
                        RemoveHistory(int.Parse(data.argList[0].ToString()));
                        break;
                    case Commands.RemoveNotifyAll:
                        // 0 is the value RemoveHistory treats as "clear every entry".
                        RemoveHistory(0);
                        break;
                    case Commands.TUNEUP_DELETE_FILE:
                        DeleteFile((string)data.argList[0]);
                        break;
                    case Commands.StartProcess:
                        RunDefrag(data.argList);
                        break;
                    case Commands.StartTestHardDrive:
                        StartTestHardDrive((string)data.argList[0]);
                        break;
                    case Commands.StartNVMETestHardDrive:
                        StartNVMETestHardDrive((string)data.argList[0]);
                        break;
                    case Commands.StopTestHardDrive:
                        StopTestHardDrive();
                        break;
                    case Commands.CgMemoryTestStart:
                        StartMemoryTest();
                        break;
                    default:
                        Log.w(NAME + "PipeMessage no receiver for " + data.Command);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "PipeMessage " + data.Command, ex);
            }
        }

        private void PipeMessage_NamePipeManagement(TransferData data)
        {
            Log.i(NAME + "NamePipeManagement " + data.MonitorName);
            try
            {
                // Requests here are named by plain strings; an unknown name is only logged.
                switch (data.MonitorName)
                {
                    case "showNotify":
                        ShowNotify((string)data.argList[0], (string)data.argList[1]);
                        break;
                    case "CalDirectorySize":
                        CalDirectorySize();
                        break;
                    case "CleanJunkFile":
                        CleanJunkFile((bool)data.argList[0], (bool)data.argList[1], (bool)data.argList[2]);
                        break;
                    case "LaunchProc":
                        // Argument order: file, arguments, working directory, wait-for-exit flag,
                        // hide-window flag.
                        LaunchProc((string)data.argList[0], (string)data.argList[1], (string)data.argList[2], (bool)data.argList[3], (bool)data.argList[4]);
                        break;
                    default:
                        Log.w(NAME + "NamePipeManagement no receiver for " + data.MonitorName);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "NamePipeManagement " + data.MonitorName, ex);
            }
        }

        #region registry
        private void CreateCUKey(string keyPath)
        {
            // CreateSubKey opens the key or creates it, along with any missing parent keys. The
            // empty using block only disposes the handle, so the call is made for this side effect
            // alone.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
            }
        }

        private void SetCUValue(string keyPath, string valueName, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                // With Unknown, SetValue infers the kind from the value's runtime type (a string
                // becomes REG_SZ, an int becomes REG_DWORD); any other kind is passed through as
                // given.
                if (kind == RegistryValueKind.Unknown)
                    key.SetValue(valueName, value);
                else
                    key.SetValue(valueName, value, kind);
            }
        }
        #endregion

        #region notification history
        private void AddHistory(List<object> args)
        {
            lock (_pHistoryLock)
            {
                // LoadHistory always returns a document that has Notification/History, so the
                // SelectSingleNode below finds it.
                XmlDocument doc = LoadHistory();
                XmlElement node_list = doc.CreateElement("List");
                // args holds title, description, plugin, icon and can-click flag, in that order,
                // and each is cast to string, so a non-string argument throws
                // InvalidCastException.
                node_list.SetAttribute("Title", (string)args[0]);
                node_list.SetAttribute("Description", (string)args[1]);
                node_list.SetAttribute("Plugin", (string)args[2]);
                node_list.SetAttribute("Icon", (string)args[3]);
                node_list.SetAttribute("CanClick", (string)args[4]);
                // The time is stamped here in local time; it is not taken from the message.
                node_list.SetAttribute("Time", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                // Entries are appended, so the file is ordered oldest first, and that order is the
                // 1-based tag number RemoveHistory uses.
                doc.SelectSingleNode("Notification/History").AppendChild(node_list);
                doc.Save(HistoryFile);
            }
        }

        /// <summary>
        /// tagNo is the 1-based position of the entry in the file; 0 removes every entry.
        /// </summary>
        private void RemoveHistory(int tagNo)
        {
            lock (_pHistoryLock)
            {
                XmlDocument doc = LoadHistory();
                XmlNode history = doc.SelectSingleNode("Notification/History");
                // XmlNode.RemoveAll clears the children and attributes of History but keeps the
                // History element itself.
                if (tagNo == 0)
                    history.RemoveAll();
                else if (tagNo <= history.ChildNodes.Count)
                    history.RemoveChild(history.ChildNodes[tagNo - 1]);
                doc.Save(HistoryFile);
            }
        }

        private XmlDocument LoadHistory()
        {
            XmlDocument doc = new XmlDocument();
            // When the file is missing or lacks Notification/History, a fresh skeleton replaces
            // whatever was loaded, and the directory is created so that the later Save can write.
            // A malformed file makes Load throw, and the dispatcher's catch logs it.
            if (File.Exists(HistoryFile))
            {
                doc.Load(HistoryFile);
            }
            if (doc.SelectSingleNode("Notification/History") == null)
            {
                Directory.CreateDirectory(HistoryPath);
                doc = new XmlDocument();
                XmlElement root = doc.CreateElement("Notification");
                doc.AppendChild(root);
                root.AppendChild(doc.CreateElement("History"));
            }
            return doc;
        }
        #endregion

        #region tune-up
        private void DeleteFile(string filePath)
        {
            // Setting Normal first clears the read-only attribute, which would otherwise make
            // File.Delete throw UnauthorizedAccessException.
            File.SetAttributes(filePath, FileAttributes.Normal);
            File.Delete(filePath);
        }

        /// <summary>
        /// argList: the start info as "Name=value;" pairs, the status word to answer with, the
        /// arguments. The answer goes to PipeDef._ACCPipeName_DiskDefrag when the process ends.
        /// </summary>
        private void RunDefrag(List<object> args)
        {
            string fileName = string.Empty;
            // Only the FileName pair is used. For "FileName=tool.exe;Verb=x", the name is tool.exe
            // and the other pairs are ignored. If there is no FileName pair, fileName stays empty
            // and Process.Start throws.
            foreach (string pair in args[0].ToString().Split(';'))
            {
                if (pair.StartsWith("FileName="))
                    fileName = pair.Substring("FileName=".Length);
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, (string)args[2]);
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // WaitForExit blocks this handler until the process ends, so the answer below is sent
            // only after it has finished.
            using (Process proc = Process.Start(startInfo))
            {
                proc.WaitForExit();
            }
            // The status word from args[1] is used both as the answer's name and as its only
            // argument, with the status NotExecute.
            RunningStatusData answer = new RunningStatusData((string)args[1], Monitor_daNetLib4.MonitorEnums.MonitorRunningStatus.NotExecute);
            answer.AddArgs(new List<object> { args[1] });
            new PipeClient().SendMsg(PipeDef._ACCPipeName_DiskDefrag, answer, 10000);
        }

        private void CleanJunkFile(bool bRecycleBin, bool bTempFiles, bool bBrowserCache)
        {
            CleanJunkFileManager manager = new CleanJunkFileManager();
            // Each flag selects one cleanup on its own; if all three are false, nothing is
            // cleaned.
            if (bRecycleBin)
                manager.CleanRecycleBin();
            if (bTempFiles)
                manager.CleanTempFolder();
            if (bBrowserCache)
                manager.ClearBrowserCache();
        }

        /// <summary>
        /// Writes the recycle bin, temp and browser cache sizes for ReadWriteIni.GetDriveInfo_JunkFile.
        /// </summary>
        private void CalDirectorySize()
        {
            CleanJunkFileManager manager = new CleanJunkFileManager();
            // All three sizes are measured in this process at the time of the request. The result
            // is written out through ReadWriteIni, and no pipe reply is sent.
            new ReadWriteIni().WriteDriveInfo_JunkFile(manager.GetRecycleBinSize(), manager.GetTempFileSize(), manager.GetBrowserCacheSize());
        }
        #endregion

        #region notify and launch
        private void ShowNotify(string title, string content)
        {
            NotifyPopup NPI = new NotifyPopup();
            // The balloon uses the tray icon that MainWindow creates at startup, so this handler
            // depends on CommItem._AppIcon having been set.
            NPI.initial_Balloon(CommItem._AppIcon);
            NPI.initial_Toast();
            NPI.show(title, content, CommItem._AppID);
        }

        private void LaunchProc(string fileName, string arguments, string workingDirectory, bool bWaitForExit, bool bHideWindow)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.WorkingDirectory = workingDirectory;
            // Without bHideWindow, the start info keeps its default window settings.
            if (bHideWindow)
            {
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            Process proc = Process.Start(startInfo);
            // Process.Start can return null when no new process is started; the check avoids
            // calling WaitForExit on null.
            if (bWaitForExit && proc != null)
                proc.WaitForExit();
        }
        #endregion

        #region check-up
        private void StartTestHardDrive(string serialNumber)
        {
            DiagnosticManager_ACCStd_for_Memory manager = DiagnosticManager_ACCStd_for_Memory.Instance;
            // A null list is logged and the request is dropped, so no test is started.
            List<MultiDevicesTests> hddList = manager.GetSpecificDeviceInfo(DiagnosticManager_ACCStd_for_Memory.DeviceType.HardDisk);
            if (hddList == null)
            {
                Log.w(NAME + "StartTestHardDrive no disk list yet");
                return;
            }
            List<MultiDevicesTests> testList = new List<MultiDevicesTests>();
            foreach (MultiDevicesTests mdt in hddList)
            {
                // Each group keeps only the drives whose device info has a SerialNumber entry
                // equal to the requested serial, compared with ==. The group's type and parallel
                // flag are copied into a new MultiDevicesTests so that only that drive is tested.
                // Groups with no match are skipped, so an unknown serial calls StartTest with an
                // empty list.
                List<DeviceTests> devices = mdt.m_lDeviceList.Where(d => d.m_lDeviceInfo.Any(i => i.m_key == DiagDeviceInfo.Key.SerialNumber && i.m_value == serialNumber)).ToList();
                if (devices.Count > 0)
                    testList.Add(new MultiDevicesTests(devices, mdt.m_strDeviceType, mdt.m_bSupportParallel));
            }
            manager.StartTest(testList);
        }

        /// <summary>
        /// The NVMe request carries the drive's HardIndex instead of its serial.
        /// </summary>
        private void StartNVMETestHardDrive(string hardIndex)
        {
            List<HardwareDeviceManager.HardDriveName> hddList = new List<HardwareDeviceManager.HardDriveName>();
            HardwareDeviceManager.GetDeviceHardDrive(ref hddList, false);
            foreach (HardwareDeviceManager.HardDriveName hdd in hddList)
            {
                // The first drive with a matching HardIndex is passed on by its serial; if none
                // matches, nothing is started.
                if (hdd.HardIndex == hardIndex)
                {
                    StartTestHardDrive(hdd.HardDriveSN);
                    return;
                }
            }
        }

        private void StartMemoryTest()
        {
            DiagnosticManager_ACCStd_for_Memory manager = DiagnosticManager_ACCStd_for_Memory.Instance;
            // The RAM list is passed straight to StartTest, with no null check as the disk path
            // has.
            manager.StartTest(manager.GetSpecificDeviceInfo(DiagnosticManager_ACCStd_for_Memory.DeviceType.RAM));
        }

        private void StopTestHardDrive()
        {
            DiagnosticManager_ACCStd_for_Memory manager = DiagnosticManager_ACCStd_for_Memory.Instance;
            List<MultiDevicesTests> list = manager.GetSpecificDeviceInfo(DiagnosticManager_ACCStd_for_Memory.DeviceType.HardDisk);
            // Stop is requested for the whole hard disk list, not for one drive.
            if (list != null && list.Count > 0)
                manager.StopTest(list);
        }
        #endregion
    }
}
