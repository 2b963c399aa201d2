/*
 * Holds the live updater's server addresses, local file paths, machine facts and saved check state
 * as static members. Remote paths append fixed parts to ServerUrl, and local paths combine names
 * with DataPath, so setting either one changes every derived path on its next read. The serial
 * number, UUID and version are read once and cached in fields; the other facts are read on each
 * access. Check state is a name=value text file that is read and rewritten under one lock, and a
 * named mutex guards the metadata XML.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.LiveUpdate
{
    /// <summary>
    /// Paths, server addresses and machine facts the live update uses. The server address and the
    /// data folder are settings (appSettings LiveUpdateServerUrl, LiveUpdateDataPath,
    /// LiveUpdateInterval); the check state is kept in UpdaterStatus.ini in the data folder.
    /// </summary>
    public static class UpdaterEnvironment
    {
        /// <summary>
        /// These initializers run once, when the class is first used. A missing or empty
        /// appSettings entry, or a failure reading the config, gives the default shown here.
        /// </summary>
        private static string _serverUrl = GetSetting("LiveUpdateServerUrl", "http://127.0.0.1:8731/");
        private static string _dataPath = GetSetting("LiveUpdateDataPath", @"C:\ProgramData\Alririo\CareCenter\LiveUpdate");
        private static string _headerAlririoMsg = "?SN=";
        private static string _sn;
        private static string _uuid;
        private static string _version;
        private static readonly object _statusLock = new object();
        /// <summary>
        /// The mutex is named and starts unowned, so other processes that open the same name share
        /// it.
        /// </summary>
        private static Mutex _xmlMutex = new Mutex(false, "ALU_UPDATERMETA");

        /// <summary>
        /// Base address of the update server, ending with a slash.
        /// </summary>
        public static string ServerUrl
        {
            get { return _serverUrl; }
            set { _serverUrl = value; }
        }

        /// <summary>
        /// Folder holding manifests, metadata, report, key and downloads.
        /// </summary>
        public static string DataPath
        {
            get { return _dataPath; }
            set { _dataPath = value; }
        }

        public static string FpManifestRemotePath
        {
            get { return _serverUrl + "ALU/fp.xml"; }
        }

        public static string ApManifestRemotePath
        {
            get { return _serverUrl + "ALU_APP/ap.xml"; }
        }

        public static string DowaloadRemoteBasePath
        {
            get { return _serverUrl; }
        }

        public static string WSRemotePath
        {
            get { return _serverUrl + "ALU/Report"; }
        }

        public static string FpManifestLocalPath
        {
            get { return Path.Combine(_dataPath, "fp.xml"); }
        }

        public static string ApManifestLocalPath
        {
            get { return Path.Combine(_dataPath, "ap.xml"); }
        }

        public static string LocalDownloadDirPath
        {
            get { return Path.Combine(_dataPath, "Download"); }
        }

        /// <summary>
        /// The metadata file is created empty when it is missing, so items can record their status.
        /// </summary>
        public static string UpdaterMetaFilePath
        {
            get
            {
                string path = Path.Combine(_dataPath, "UpdaterMetaFile.xml");
                try
                {
                    if (!File.Exists(path))
                    {
                        // The folder is created first so the first write can succeed. Errors are
                        // only logged, and the path is returned anyway, so a caller may still find
                        // no file there.
                        Directory.CreateDirectory(_dataPath);
                        // The seed has an empty packages element, so the query
                        // /updater2/packages/node in LoadMetaItems matches no nodes.
                        File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<updater2><packages /></updater2>");
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::UpdaterMetaFilePath", ex);
                }
                return path;
            }
        }

        public static string ReportLocalPath
        {
            get
            {
                // Reading this property creates the data folder as a side effect. Unlike the
                // metadata path, an error here is not caught.
                Directory.CreateDirectory(_dataPath);
                return Path.Combine(_dataPath, "report.xml");
            }
        }

        public static string PublickeyLocalPath
        {
            get { return Path.Combine(_dataPath, "PublicKey.xml"); }
        }

        public static string SelfUpgradeDirPath
        {
            get { return Path.Combine(_dataPath, "SelfUpgrade"); }
        }

        public static string GetSNFailMetaFilePath
        {
            get
            {
                // Like ReportLocalPath, this creates the data folder on each read and does not
                // catch errors.
                Directory.CreateDirectory(_dataPath);
                return Path.Combine(_dataPath, "GetSNFail.meta");
            }
        }

        public static Mutex XmlMutex
        {
            // Callers call WaitOne before they touch the metadata XML and ReleaseMutex afterwards,
            // as LoadMetaItems does.
            get { return _xmlMutex; }
        }

        public static string HeaderAlririoMsg
        {
            get { return _headerAlririoMsg; }
            set { _headerAlririoMsg = value; }
        }

        public static string SN
        {
            get
            {
                // The result is cached even when it is empty, so the WMI query is not repeated.
                if (_sn == null)
                {
                    string sn = string.Empty;
                    HardwareDeviceManager.Get_WMI_Info("SELECT * FROM Win32_BIOS", "SerialNumber", ref sn);
                    _sn = sn;
                }
                return _sn;
            }
        }

        public static string UUID
        {
            get
            {
                if (_uuid == null)
                {
                    try
                    {
                        // A null result and an exception both cache an empty string, so the UUID
                        // is not looked up again.
                        _uuid = FUB.GetUUID() ?? string.Empty;
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::UUID", ex);
                        _uuid = string.Empty;
                    }
                }
                return _uuid;
            }
        }

        /// <summary>
        /// The first-boot string is sent until a check has been answered once.
        /// </summary>
        public static string FUBDLR
        {
            get
            {
                // The status file is read on every access. Once IsFUBDLRDone has been written as
                // true, FUB is no longer called.
                if (IsFUBDLRDone)
                {
                    return string.Empty;
                }
                try
                {
                    return FUB.GetFUBString();
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::FUBDLR", ex);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Product version as "ACC a.b.c.d".
        /// </summary>
        public static string Version
        {
            get
            {
                if (_version == null)
                {
                    _version = "ACC " + Report.GetVersionString();
                }
                return _version;
            }
        }

        /// <summary>
        /// Version packed as major (8 bits), minor (8 bits) and build (16 bits).
        /// </summary>
        public static uint DwordVersion
        {
            get
            {
                string[] parts = Version.Substring(3).Trim().Split('.');
                uint[] numbers = new uint[3];
                for (int i = 0; i < numbers.Length && i < parts.Length; i++)
                {
                    uint.TryParse(parts[i], out numbers[i]);
                }
                // The masks cut off high bits, so a minor part of 256 packs as 0.
                return ((numbers[0] & 0xFF) << 24) | ((numbers[1] & 0xFF) << 16) | (numbers[2] & 0xFFFF);
            }
        }

        public static string Language
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        public static string OS
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }

        public static string Model
        {
            get
            {
                string model = string.Empty;
                HardwareDeviceManager.GetModelName(ref model);
                return model;
            }
        }

        public static string SIID
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Metadata"))
                    {
                        // A missing key and a value that is not a string both give an empty
                        // string.
                        return (key == null) ? string.Empty : (key.GetValue("SIID") as string ?? string.Empty);
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::SIID", ex);
                    return string.Empty;
                }
            }
        }

        public static class ComputerBrand
        {
            public static string NameString
            {
                get
                {
                    try
                    {
                        // CheckBrand runs on every read. Any exception gives an empty string.
                        return CheckEnvironment.Instance.CheckBrand();
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::ComputerBrand", ex);
                        return string.Empty;
                    }
                }
            }
        }

        public static string LastLoginUserName
        {
            get
            {
                try
                {
                    // The last user shown on the logon screen comes first. An empty value, a
                    // missing key or an error falls back to the user running this process.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI"))
                    {
                        string user = (key == null) ? null : key.GetValue("LastLoggedOnUser") as string;
                        if (!string.IsNullOrEmpty(user))
                        {
                            return user;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::LastLoginUserName", ex);
                }
                return Environment.UserName;
            }
        }

        public static bool IsLastCheckStatusGood
        {
            // Only the exact text "True", as bool.ToString writes it, counts as true. A missing
            // file, a missing entry or any other text reads as false.
            get { return ReadStatus("IsLastCheckStatusGood") == bool.TrueString; }
            set { WriteStatus("IsLastCheckStatusGood", value.ToString()); }
        }

        public static bool IsFUBDLRDone
        {
            get { return ReadStatus("IsFUBDLRDone") == bool.TrueString; }
            set { WriteStatus("IsFUBDLRDone", value.ToString()); }
        }

        public static DateTime LastUpdateTime
        {
            get
            {
                DateTime time;
                // The value is written in the round-trip "o" format and parsed with RoundtripKind,
                // so its DateTimeKind survives. A missing or unreadable value gives
                // DateTime.MinValue.
                if (DateTime.TryParse(ReadStatus("LastUpdateTime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time))
                {
                    return time;
                }
                return DateTime.MinValue;
            }
            set { WriteStatus("LastUpdateTime", value.ToString("o")); }
        }

        /// <summary>
        /// Time between two checks; TimeSpan.MaxValue turns the check off.
        /// </summary>
        public static TimeSpan UpdateTimeInterval
        {
            get
            {
                TimeSpan interval;
                // The setting is read on each access and not cached. The default "1.00:00:00" is
                // one day in d.hh:mm:ss form, and text that does not parse also gives one day.
                if (TimeSpan.TryParse(GetSetting("LiveUpdateInterval", "1.00:00:00"), CultureInfo.InvariantCulture, out interval))
                {
                    return interval;
                }
                return TimeSpan.FromDays(1);
            }
        }

        private static string GetSetting(string name, string defaultValue)
        {
            try
            {
                // AppSettings gives null for a missing key, so a missing entry and an empty one
                // both fall back to the default.
                string value = ConfigurationManager.AppSettings[name];
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::GetSetting()", ex);
            }
            return defaultValue;
        }

        private static string StatusFilePath
        {
            get { return Path.Combine(_dataPath, "UpdaterStatus.ini"); }
        }

        private static string ReadStatus(string name)
        {
            // The lock orders reads and writes only among threads of this process.
            lock (_statusLock)
            {
                try
                {
                    if (File.Exists(StatusFilePath))
                    {
                        foreach (string line in File.ReadAllLines(StatusFilePath))
                        {
                            // Because the name must be followed by "=", it never matches the start
                            // of a longer name. The first matching line wins, e.g.
                            // "IsFUBDLRDone=True" gives "True".
                            if (line.StartsWith(name + "="))
                            {
                                return line.Substring(name.Length + 1);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::ReadStatus()", ex);
                }
                // A missing file, a missing entry and an error all give an empty string.
                return string.Empty;
            }
        }

        private static void WriteStatus(string name, string value)
        {
            lock (_statusLock)
            {
                try
                {
                    List<string> lines = new List<string>();
                    if (File.Exists(StatusFilePath))
                    {
                        lines.AddRange(File.ReadAllLines(StatusFilePath));
                    }
                    // Every line with this name is removed before the new one is appended, so each
                    // name keeps one entry. Other lines keep their order, and the updated entry
                    // moves to the end.
                    lines.RemoveAll(line => line.StartsWith(name + "="));
                    lines.Add(name + "=" + value);
                    // The folder is created so the first write succeeds. If the write fails, the
                    // error is logged and the value is lost.
                    Directory.CreateDirectory(_dataPath);
                    File.WriteAllLines(StatusFilePath, lines.ToArray());
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::WriteStatus()", ex);
                }
            }
        }
    }
}
