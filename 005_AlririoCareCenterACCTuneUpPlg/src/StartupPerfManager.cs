/*
 * Builds and changes the list of programs that run at logon. Rows come from three Run keys, the
 * two Startup folders and the entries saved in the config file. Each row gets CPU and disk figures
 * from the newest boot trace, or from the impact history file when the trace has no matching path.
 * Turning an app off deletes its Run value or moves its file into a backup folder, and records it
 * in the config. Turning it back on writes the value or moves the file back, then drops the config
 * entry. The Update, Rename and Remove methods resync rows after changes in a key or folder, and
 * every config file access goes through one static lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using LogDebug;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Logic of the startup-apps page: lists the Run keys and Startup folders, measures each app's impact
    /// from the Windows StartupInfo boot trace, and moves apps between Enable, Delay and Disable.
    /// Delayed and disabled apps are taken out of their Run key / Startup folder and kept in StartupConfig.xml.
    /// </summary>
    public class StartupPerfManager
    {
        /// <summary>
        /// One delegate matches each of UpdateRegistry, UpdateXMLInfo, RenameItem, RemoveItem and
        /// UpdateItems.
        /// </summary>
        public delegate void UpdateRegistryDelegate(ObservableCollection<StartupPerfData> startupAPPs, StartupPerfData workingData, StartupType startupType, RegistryKey startKey, string strStartType);
        public delegate void UpdateXMLInfoDelegate(ObservableCollection<StartupPerfData> startupAPPs);
        public delegate void RenameItemDelegate(ObservableCollection<StartupPerfData> startupAPPs, int index, string strOldName);
        public delegate void RemoveItemDelegate(ObservableCollection<StartupPerfData> startupAPPs, int index);
        public delegate void UpdateItemDelegate(ObservableCollection<StartupPerfData> startupAPPs, string strStartupFolder, StartupType startupType, string strStartType);

        private static string NAME = "[StartupPerfManager] ";
        private const string str_ConfigFile = "StartupConfig.xml";
        private const string str_HistoryFile = "APPImpactHistory.ini";
        private const string str_BackupFolder = "StartupBackup";
        private static object _pConfigLock = new object();

        private static List<string> _lBlackList = new List<string>()
        {
            "Microsoft® Windows® Operating System",
            "Alririo"
        };

        private string _strConfigFolder;
        private string _strStartupInfoFolder;
        /// <summary>
        /// Keyed by executable path without regard to case, so a path from a Run value matches the
        /// same path in the trace even when the casing differs.
        /// </summary>
        private Dictionary<string, BootXMLData> _dBootData = new Dictionary<string, BootXMLData>(StringComparer.OrdinalIgnoreCase);

        public StartupPerfManager()
        {
            _strConfigFolder = TuneupUtility.Instance.GetTuneUpCommonConfigFolder();
            // The default trace folder is wdi\LogFiles\StartupInfo under the System folder; the
            // second constructor lets the caller choose both folders.
            _strStartupInfoFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"wdi\LogFiles\StartupInfo");
        }

        public StartupPerfManager(string strConfigFolder, string strStartupInfoFolder)
        {
            _strConfigFolder = strConfigFolder;
            _strStartupInfoFolder = strStartupInfoFolder;
        }

        #region list
        public void ShowStartupAppData(ref ObservableCollection<StartupPerfData> startupAPPs)
        {
            try
            {
                // Boot data must be loaded before any row is created, because CreateData looks up
                // each path in _dBootData.
                LoadBootData();
                startupAPPs.Clear();
                // AddRegistryItems skips a value name already listed for the same type, so only
                // duplicates within one source are dropped.
                foreach (StartupType type in new StartupType[] { StartupType.Reg_HKCURun, StartupType.Reg_HKLMRun, StartupType.Reg_HKLMWow6432Run })
                {
                    using (RegistryKey key = OpenRunKey(type, false))
                    {
                        AddRegistryItems(startupAPPs, key, type);
                    }
                }
                AddFolderItems(startupAPPs, GetStartupFolder(StartupType.FolderAppdata), StartupType.FolderAppdata);
                AddFolderItems(startupAPPs, GetStartupFolder(StartupType.FolderCommonAppdata), StartupType.FolderCommonAppdata);
                // Config entries are appended last because delayed and disabled apps are no longer
                // in their key or folder. A missing attribute or an unparsable enum throws, and
                // the catch leaves the rows added so far.
                foreach (XElement entry in LoadConfig().Root.Elements("Entry"))
                {
                    StartupPerfData data = CreateData(entry.Attribute(ConfigSectionName.AliasName).Value, entry.Attribute(ConfigSectionName.FilePath).Value,
                        entry.Attribute(ConfigSectionName.CommandData).Value, (StartupType)Enum.Parse(typeof(StartupType), entry.Attribute(ConfigSectionName.StartupType).Value),
                        (RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), entry.Attribute(ConfigSectionName.RegValueType).Value));
                    data.Action = (OperationTypes)Enum.Parse(typeof(OperationTypes), entry.Attribute(ConfigSectionName.Action).Value);
                    startupAPPs.Add(data);
                }
            }
            catch (Exception e)
            {
                Log.e(NAME + "[ShowStartupAppData] can't list startup applications.", e);
            }
        }

        public int CalCurrentStartupLoading(ObservableCollection<StartupPerfData> startupAPPs)
        {
            return CalStartupPerfLoadingAlgo.Instance.CurrentLoadingAPPImpactWeight(startupAPPs);
        }

        public int CalTotalStartupLoading(ObservableCollection<StartupPerfData> startupAPPs)
        {
            return CalStartupPerfLoadingAlgo.Instance.TotalLoadingAPPImpactWeight(startupAPPs);
        }

        public bool InTheStartupApplicationBlackList(string strProductName)
        {
            if (string.IsNullOrEmpty(strProductName))
                return false;
            // Case-insensitive substring match: any product name containing "Alririo" in any
            // casing counts; null or empty names never do.
            return _lBlackList.Any(x => strProductName.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0);
        }
        #endregion

        #region enable / delay / disable
        public bool ClickEnable(StartupPerfData item, ref ObservableCollection<StartupPerfData> startupAPPs)
        {
            try
            {
                // An item that is already enabled returns true without any change.
                if (item.Action != OperationTypes.Enable)
                {
                    if (IsRegistryType(item.Boottype))
                    {
                        using (RegistryKey key = OpenRunKey(item.Boottype, true))
                        {
                            // A Regtype of None falls back to String, so such a value is written
                            // as REG_SZ.
                            key.SetValue(item.Aliasname, item.Commanddata, item.Regtype == RegistryValueKind.None ? RegistryValueKind.String : item.Regtype);
                        }
                    }
                    else
                    {
                        // The file comes back from the same backup path that ChangeToNotEnable
                        // used. If the target file already exists, File.Move throws and false is
                        // returned.
                        File.Move(GetBackupPath(item), Path.Combine(GetStartupFolder(item.Boottype), item.Aliasname));
                    }
                    // The config entry is removed only after the restore succeeds, so a failed
                    // restore keeps the item recorded.
                    RemoveConfigEntry(item);
                    item.Action = OperationTypes.Enable;
                }
                return true;
            }
            catch (Exception e)
            {
                Log.e(NAME + "[ClickEnable] can't enable " + item.Aliasname, e);
                return false;
            }
        }

        public bool ClickDelay(StartupPerfData item, ref ObservableCollection<StartupPerfData> startupAPPs)
        {
            return ChangeToNotEnable(item, OperationTypes.Delay);
        }

        public bool ClickDisable(StartupPerfData item, ref ObservableCollection<StartupPerfData> startupAPPs)
        {
            return ChangeToNotEnable(item, OperationTypes.Disable);
        }

        private bool ChangeToNotEnable(StartupPerfData item, OperationTypes action)
        {
            try
            {
                // Only an enabled item is taken out of its source; switching between Delay and
                // Disable only rewrites the config entry.
                if (item.Action == OperationTypes.Enable)
                {
                    if (IsRegistryType(item.Boottype))
                    {
                        using (RegistryKey key = OpenRunKey(item.Boottype, true))
                        {
                            // The value kind is saved before the delete, so ClickEnable can write
                            // it back with the same kind; for example, REG_EXPAND_SZ stays
                            // expandable.
                            item.Regtype = key.GetValueKind(item.Aliasname);
                            key.DeleteValue(item.Aliasname);
                        }
                    }
                    else
                    {
                        string strBackup = GetBackupPath(item);
                        // Backups go to StartupBackup\<type>\<alias> under the config folder, so
                        // files with the same name from the two Startup folders don't collide.
                        Directory.CreateDirectory(Path.GetDirectoryName(strBackup));
                        File.Move(Path.Combine(GetStartupFolder(item.Boottype), item.Aliasname), strBackup);
                    }
                }
                // Action is set before the save because CreateEntry writes item.Action into the
                // entry.
                item.Action = action;
                SaveConfigEntry(item);
                return true;
            }
            catch (Exception e)
            {
                Log.e(NAME + "[ChangeToNotEnable] can't set " + item.Aliasname + " to " + action, e);
                return false;
            }
        }
        #endregion

        #region live refresh
        /// <summary>
        /// Brings the rows of one Run key in line with the key: enabled rows whose value is gone are removed
        /// (except the row being changed), new values are added.
        /// </summary>
        public void UpdateRegistry(ObservableCollection<StartupPerfData> startupAPPs, StartupPerfData workingData, StartupType startupType, RegistryKey startKey, string strStartType)
        {
            // A null key counts as having no values, so every enabled row of that type is then
            // removed.
            string[] values = startKey == null ? new string[0] : startKey.GetValueNames();
            // The loop runs backwards so that RemoveAt doesn't shift rows that have not yet been
            // checked.
            for (int i = startupAPPs.Count - 1; i >= 0; i--)
            {
                StartupPerfData data = startupAPPs[i];
                // Delayed and disabled rows are kept because their values are expected to be
                // missing from the key; workingData is exempt from the check.
                if (data.Boottype == startupType && data.Action == OperationTypes.Enable && data != workingData &&
                    !values.Contains(data.Aliasname, StringComparer.OrdinalIgnoreCase))
                {
                    Log.i(NAME + "[UpdateRegistry] " + strStartType + " removed: " + data.Aliasname);
                    startupAPPs.RemoveAt(i);
                }
            }
            AddRegistryItems(startupAPPs, startKey, startupType);
        }

        /// <summary>
        /// Writes the delayed and disabled rows to StartupConfig.xml.
        /// </summary>
        public void UpdateXMLInfo(ObservableCollection<StartupPerfData> startupAPPs)
        {
            lock (_pConfigLock)
            {
                // The file is rebuilt from the collection alone, so entries for rows that are no
                // longer listed are dropped.
                XDocument doc = new XDocument(new XElement("StartupConfig"));
                foreach (StartupPerfData data in startupAPPs.Where(x => x.Action != OperationTypes.Enable))
                {
                    doc.Root.Add(CreateEntry(data));
                }
                doc.Save(GetConfigPath());
            }
        }

        public void RenameItem(ObservableCollection<StartupPerfData> startupAPPs, int index, string strOldName)
        {
            if (index < 0 || index >= startupAPPs.Count)
                return;
            StartupPerfData data = startupAPPs[index];
            // Only an enabled folder row whose alias still equals the old name (ignoring case) is
            // resynced; for any other row the call does nothing.
            if (IsRegistryType(data.Boottype) || data.Action != OperationTypes.Enable || !data.Aliasname.Equals(strOldName, StringComparison.OrdinalIgnoreCase))
                return;
            startupAPPs.RemoveAt(index);
            // UpdateItems re-adds the file under its new name; the type name is used as the log
            // label.
            UpdateItems(startupAPPs, GetStartupFolder(data.Boottype), data.Boottype, data.Boottype.ToString());
        }

        public void RemoveItem(ObservableCollection<StartupPerfData> startupAPPs, int index)
        {
            if (index >= 0 && index < startupAPPs.Count)
            {
                startupAPPs.RemoveAt(index);
            }
        }

        /// <summary>
        /// Brings the rows of one Startup folder in line with the folder.
        /// </summary>
        public void UpdateItems(ObservableCollection<StartupPerfData> startupAPPs, string strStartupFolder, StartupType startupType, string strStartType)
        {
            for (int i = startupAPPs.Count - 1; i >= 0; i--)
            {
                StartupPerfData data = startupAPPs[i];
                // An enabled row is dropped when its file is gone from the folder; AddFolderItems
                // then adds any new files.
                if (data.Boottype == startupType && data.Action == OperationTypes.Enable && !File.Exists(Path.Combine(strStartupFolder, data.Aliasname)))
                {
                    Log.i(NAME + "[UpdateItems] " + strStartType + " removed: " + data.Aliasname);
                    startupAPPs.RemoveAt(i);
                }
            }
            AddFolderItems(startupAPPs, strStartupFolder, startupType);
        }
        #endregion

        #region helpers
        private void AddRegistryItems(ObservableCollection<StartupPerfData> startupAPPs, RegistryKey key, StartupType type)
        {
            if (key == null)
                return;
            foreach (string name in key.GetValueNames())
            {
                // Empty names are skipped (the key's default value has an empty name), as are
                // names already listed for this type.
                if (string.IsNullOrEmpty(name) || startupAPPs.Any(x => x.Boottype == type && x.Aliasname.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    continue;
                string command = Convert.ToString(key.GetValue(name));
                string path = GetPathFromCommand(command);
                // Paths under a filtered directory are left out of the list.
                if (IsFiltered(path))
                    continue;
                startupAPPs.Add(CreateData(name, path, command, type, key.GetValueKind(name)));
            }
        }

        private void AddFolderItems(ObservableCollection<StartupPerfData> startupAPPs, string folder, StartupType type)
        {
            if (!Directory.Exists(folder))
                return;
            foreach (string file in Directory.GetFiles(folder))
            {
                string name = Path.GetFileName(file);
                // desktop.ini, the folder's own settings file, is skipped.
                if (name.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase) || startupAPPs.Any(x => x.Boottype == type && x.Aliasname.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    continue;
                // For folder items, both the path and the command are the file path, and the kind
                // is None.
                startupAPPs.Add(CreateData(name, file, file, type, RegistryValueKind.None));
            }
        }

        private StartupPerfData CreateData(string alias, string path, string command, StartupType type, RegistryValueKind kind)
        {
            // -1 marks a figure as not measured, which GetImpactLevel reports as NotMeasured when
            // both stay at -1.
            double cpu = -1, disk = -1;
            BootXMLData boot;
            string history = Path.Combine(_strConfigFolder, str_HistoryFile);
            try
            {
                // A trace hit also refreshes the history file, so later runs without a matching
                // trace reuse these figures. Without a hit, the last recorded figures are read
                // from the history file.
                if (path != null && _dBootData.TryGetValue(path, out boot))
                {
                    cpu = boot.CPUtime;
                    disk = boot.DiskUsage;
                    RWAPPImpactHistory.Instance.WriteAPPImpactHistory(alias, path, cpu, disk, type, history);
                }
                else
                {
                    cpu = RWAPPImpactHistory.Instance.GetCPUUsage(alias, path, type, history);
                    disk = RWAPPImpactHistory.Instance.GetDiskUsage(alias, path, type, history);
                }
            }
            catch (Exception e)
            {
                Log.w(NAME + "[CreateData] no impact history for " + alias, e);
            }
            return new StartupPerfData(null, 0, TuneupUtility.Instance.GetFileDescription(path), TuneupUtility.Instance.GetFileProductName(path),
                TuneupUtility.Instance.GetFilePublisher(path), cpu, disk, path, command, GetImpactLevel(cpu, disk), string.Empty, 0, 0, type, alias, kind);
        }

        /// <summary>
        /// CPU in ms, disk in MB, graded against the bounds in Constants; -1 (no trace, no history) is NotMeasured.
        /// </summary>
        public static ApplicationImactLevel GetImpactLevel(double cpu, double disk)
        {
            // A single -1 doesn't block grading: cpu -1 with a measured disk figure is graded on
            // the disk figure alone, because -1 never exceeds a bound.
            if (cpu < 0 && disk < 0)
                return ApplicationImactLevel.NotMeasured;
            // High is checked first, so one figure above its upper bound makes the row High
            // whatever the other figure is.
            if (cpu > Constants.CPUUpperBound || disk > Constants.DiskUpperBound)
                return ApplicationImactLevel.High;
            if (cpu > Constants.CPULowerBound || disk > Constants.DiskLowerBound)
                return ApplicationImactLevel.Medium;
            return ApplicationImactLevel.Low;
        }

        /// <summary>
        /// Reads the newest StartupInfo trace of this user (cleaned by StartupInfoXMLParser) into BootXMLData by file path.
        /// </summary>
        private void LoadBootData()
        {
            _dBootData.Clear();
            try
            {
                if (!Directory.Exists(_strStartupInfoFolder))
                    return;
                // Only files named after the current user's SID plus _StartupInfo*.xml are
                // considered, and the one written most recently is used.
                FileInfo latest = new DirectoryInfo(_strStartupInfoFolder).GetFiles(TuneupUtility.Instance.GetSIDstring() + "_StartupInfo*.xml")
                    .OrderByDescending(x => x.LastWriteTime).FirstOrDefault();
                if (latest == null)
                    return;
                string target = Path.Combine(_strConfigFolder, "StartupInfo.xml");
                // The trace is first written to StartupInfo.xml in the config folder. If parsing
                // fails, _dBootData stays empty and every row falls back to the history file.
                if (!StartupInfoXMLParser.Instance.Parser_DivideAndReplace(latest.FullName, target))
                    return;
                foreach (XElement process in XDocument.Load(target).Descendants("Process"))
                {
                    // CpuUsage is divided by Constants.timeThousand and DiskUsage by
                    // Constants.bytesMega, and a missing element counts as 0. The path comes from
                    // the CommandLine element, or from the Name attribute when there is none.
                    BootXMLData data = new BootXMLData((int)process.Attribute("PID"), 0, (int?)process.Element("ParentPID") ?? 0,
                        ((double?)process.Element("CpuUsage") ?? 0) / Constants.timeThousand, ((double?)process.Element("DiskUsage") ?? 0) / Constants.bytesMega,
                        GetPathFromCommand((string)process.Element("CommandLine") ?? (string)process.Attribute("Name")), (string)process.Element("CommandLine"), (string)process.Element("ParentName"));
                    if (string.IsNullOrEmpty(data.FileFullPath))
                        continue;
                    BootXMLData known;
                    if (_dBootData.TryGetValue(data.FileFullPath, out known))
                    {
                        known.CPUtime += data.CPUtime;
                        known.DiskUsage += data.DiskUsage;
                    }
                    else
                    {
                        _dBootData[data.FileFullPath] = data;
                    }
                }
            }
            catch (Exception e)
            {
                Log.e(NAME + "[LoadBootData] can't read startup trace.", e);
            }
        }

        private bool IsFiltered(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            // A path must start with the filter directory followed by a separator, so a filter of
            // C:\Foo matches C:\Foo\a.exe but not C:\Foobar\a.exe; empty filter entries are
            // ignored.
            return FilterStartupPerf.Instance.GetFilterDirectoryList().Any(x => x != string.Empty && path.StartsWith(x + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
        }

        public static string GetPathFromCommand(string command)
        {
            if (string.IsNullOrEmpty(command))
                return string.Empty;
            // "\"C:\Program Files\App\app.exe\" /min" gives C:\Program Files\App\app.exe,
            // "%windir%\x.exe -s" gives the expanded path up to .exe, and "run.bat arg" gives
            // run.bat. A quote that is never closed returns everything after it.
            command = Environment.ExpandEnvironmentVariables(command.Trim());
            if (command.StartsWith("\""))
            {
                int end = command.IndexOf('"', 1);
                return end > 0 ? command.Substring(1, end - 1) : command.Substring(1);
            }
            int exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exe > 0 ? command.Substring(0, exe + 4) : command.Split(' ')[0];
        }

        private static bool IsRegistryType(StartupType type)
        {
            // Every type except the two folder types counts as a registry type.
            return type != StartupType.FolderAppdata && type != StartupType.FolderCommonAppdata;
        }

        private static RegistryKey OpenRunKey(StartupType type, bool writable)
        {
            switch (type)
            {
                case StartupType.Reg_HKCURun:
                    // The HKCU key is opened with CreateSubKey, which returns it writable and
                    // creates it if missing, whatever writable says. The HKLM keys are only
                    // opened, and OpenSubKey returns null when they are missing.
                    return Registry.CurrentUser.CreateSubKey(Constants.str_RegRun);
                case StartupType.Reg_HKLMRun:
                    // The 64-bit view is requested explicitly, so a 32-bit process still reaches
                    // the native Run key; the Wow6432 case uses the default view with its own path
                    // constant.
                    return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(Constants.str_RegRun, writable);
                case StartupType.Reg_HKLMWow6432Run:
                    return Registry.LocalMachine.OpenSubKey(Constants.str_RegWow6432Run, writable);
                default:
                    return null;
            }
        }

        private static string GetStartupFolder(StartupType type)
        {
            // Every type other than FolderCommonAppdata resolves to the per-user ApplicationData
            // folder.
            return Path.Combine(Environment.GetFolderPath(type == StartupType.FolderCommonAppdata ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData), Constants.str_StartupFolder);
        }

        private string GetBackupPath(StartupPerfData item)
        {
            return Path.Combine(_strConfigFolder, str_BackupFolder, item.Boottype.ToString(), item.Aliasname);
        }

        private string GetConfigPath()
        {
            return Path.Combine(_strConfigFolder, str_ConfigFile);
        }

        private XDocument LoadConfig()
        {
            lock (_pConfigLock)
            {
                if (File.Exists(GetConfigPath()))
                    return XDocument.Load(GetConfigPath());
                // When the file is missing, an empty root is returned, and no file is written
                // until a save.
                return new XDocument(new XElement("StartupConfig"));
            }
        }

        private XElement CreateEntry(StartupPerfData item)
        {
            return new XElement("Entry",
                new XAttribute(ConfigSectionName.AliasName, item.Aliasname),
                new XAttribute(ConfigSectionName.FilePath, item.Filefullpath ?? string.Empty),
                new XAttribute(ConfigSectionName.CommandData, item.Commanddata ?? string.Empty),
                new XAttribute(ConfigSectionName.RegValueType, item.Regtype.ToString()),
                new XAttribute(ConfigSectionName.StartupType, item.Boottype.ToString()),
                new XAttribute(ConfigSectionName.Action, item.Action.ToString()));
        }

        private void SaveConfigEntry(StartupPerfData item)
        {
            lock (_pConfigLock)
            {
                XDocument doc = LoadConfig();
                // Any existing entries for the same alias and type are removed first, so each item
                // keeps at most one entry.
                doc.Root.Elements("Entry").Where(x => IsEntryOf(x, item)).Remove();
                doc.Root.Add(CreateEntry(item));
                doc.Save(GetConfigPath());
            }
        }

        private void RemoveConfigEntry(StartupPerfData item)
        {
            lock (_pConfigLock)
            {
                XDocument doc = LoadConfig();
                doc.Root.Elements("Entry").Where(x => IsEntryOf(x, item)).Remove();
                doc.Save(GetConfigPath());
            }
        }

        private static bool IsEntryOf(XElement entry, StartupPerfData item)
        {
            // Alias and type are compared as exact, case-sensitive strings, unlike the
            // case-insensitive matching used when building the list.
            return (string)entry.Attribute(ConfigSectionName.AliasName) == item.Aliasname && (string)entry.Attribute(ConfigSectionName.StartupType) == item.Boottype.ToString();
        }
        #endregion
    }
}
