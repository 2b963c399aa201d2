/*
 * Watches a registry key by turning a hive and subkey name into a native hive handle, then opening
 * the key on a worker thread and looping over a one-shot change notification. Start creates the
 * worker under a lock, and Stop signals the shared terminate event and joins it. The worker clears
 * its own thread field when it ends, so Start can run again. Any failure on the worker, including
 * one thrown by a RegChanged handler, is logged and ends the watching without reaching the caller.
 * Dispose stops first and then marks the instance, and from then on Start and Stop throw.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace RegistryUtils
{
    /// <summary>
    /// Watches one registry key, its values and its subkeys on a background thread through
    /// RegNotifyChangeKeyValue, and raises RegChanged on that thread after each change.
    /// </summary>
    public class RegistryMonitor : IDisposable
    {
        /// <summary>
        /// Prefix for every log line this class writes.
        /// </summary>
        private const string NAME = "[RegistryMonitor] ";

        /// <summary>
        /// These advapi32 calls return a Win32 error code directly, with 0 for success, and
        /// ThreadLoop turns any other value into a Win32Exception.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegOpenKeyEx(IntPtr hKey, string subKey, uint options, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool bWatchSubtree, RegChangeNotifyFilter dwNotifyFilter, IntPtr hEvent, bool fAsynchronous);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// The three rights are combined when the key is opened; KEY_NOTIFY is what
        /// RegNotifyChangeKeyValue needs on the handle.
        /// </summary>
        private const int KEY_QUERY_VALUE = 0x0001;
        private const int KEY_NOTIFY = 0x0010;
        private const int STANDARD_RIGHTS_READ = 0x00020000;

        /// <summary>
        /// The unchecked int cast makes each value negative, so on a 64-bit process the IntPtr is
        /// sign-extended, which is the form the Windows predefined key handles take.
        /// </summary>
        private static readonly IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000));
        private static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));
        private static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
        private static readonly IntPtr HKEY_USERS = new IntPtr(unchecked((int)0x80000003));
        private static readonly IntPtr HKEY_CURRENT_CONFIG = new IntPtr(unchecked((int)0x80000005));

        /// <summary>
        /// Raised with this as sender and EventArgs.Empty, so a handler learns only that something
        /// under the key changed, not what.
        /// </summary>
        public event EventHandler RegChanged;

        /// <summary>
        /// Set only by InitRegistryKey during construction and read by the worker thread when it
        /// opens the key.
        /// </summary>
        private IntPtr _registryHive;
        private string _registrySubName;
        /// <summary>
        /// Watches all four named kinds of change, and the notify call applies it to the whole
        /// subtree.
        /// </summary>
        private RegChangeNotifyFilter _regFilter = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Attribute | RegChangeNotifyFilter.Value | RegChangeNotifyFilter.Security;
        /// <summary>
        /// Serializes Start and Stop so that two callers cannot both create a thread or join the
        /// same one.
        /// </summary>
        private object _threadLock = new object();
        /// <summary>
        /// Null while not running; the worker itself sets it back to null when its loop ends.
        /// </summary>
        private Thread _thread = null;
        private bool _disposed = false;
        /// <summary>
        /// Manual reset, so once Stop sets it, it stays signaled for both the WaitAny and the loop
        /// condition until Start resets it.
        /// </summary>
        private ManualResetEvent _eventTerminate = new ManualResetEvent(false);

        /// <summary>
        /// A null key throws NullReferenceException here.
        /// </summary>
        public RegistryMonitor(RegistryKey registryKey)
        {
            // RegistryKey.Name is the full path, e.g. HKEY_CURRENT_USER\Software, so it goes
            // through the same parsing as the string constructor.
            InitRegistryKey(registryKey.Name);
        }

        /// <summary>
        /// name is a full key name that starts with its hive, e.g. HKEY_CURRENT_USER\Software.
        /// </summary>
        public RegistryMonitor(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                // An empty string is rejected with the same exception as null.
                throw new ArgumentNullException("name");
            }
            InitRegistryKey(name);
        }

        public RegistryMonitor(RegistryHive registryHive, string subKey)
        {
            // Hives outside the five handled ones, e.g. RegistryHive.PerformanceData, throw
            // InvalidEnumArgumentException.
            InitRegistryKey(registryHive, subKey);
        }

        public void Dispose()
        {
            // Stop must run before the flag is set, because Stop throws once the instance is
            // marked disposed.
            Stop();
            _disposed = true;
            GC.SuppressFinalize(this);
        }

        private void InitRegistryKey(RegistryHive hive, string name)
        {
            switch (hive)
            {
                case RegistryHive.ClassesRoot:
                    _registryHive = HKEY_CLASSES_ROOT;
                    break;
                case RegistryHive.CurrentUser:
                    _registryHive = HKEY_CURRENT_USER;
                    break;
                case RegistryHive.LocalMachine:
                    _registryHive = HKEY_LOCAL_MACHINE;
                    break;
                case RegistryHive.Users:
                    _registryHive = HKEY_USERS;
                    break;
                case RegistryHive.CurrentConfig:
                    _registryHive = HKEY_CURRENT_CONFIG;
                    break;
                default:
                    // The subkey name is kept only after the hive is known to be supported.
                    throw new InvalidEnumArgumentException("hive", (int)hive, typeof(RegistryHive));
            }
            _registrySubName = name;
        }

        private void InitRegistryKey(string name)
        {
            // Splits only at the first backslash, e.g. "HKLM\Software\Foo" gives "HKLM" and
            // "Software\Foo"; a bare hive name gives an empty subkey, so the hive itself is
            // watched.
            string[] nameParts = name.Split(new char[] { '\\' }, 2);
            string subName = nameParts.Length > 1 ? nameParts[1] : string.Empty;

            // Matching ignores case, and only the first three hives also accept a short form.
            switch (nameParts[0].ToUpperInvariant())
            {
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    InitRegistryKey(RegistryHive.ClassesRoot, subName);
                    break;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    InitRegistryKey(RegistryHive.CurrentUser, subName);
                    break;
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    InitRegistryKey(RegistryHive.LocalMachine, subName);
                    break;
                case "HKEY_USERS":
                    InitRegistryKey(RegistryHive.Users, subName);
                    break;
                case "HKEY_CURRENT_CONFIG":
                    InitRegistryKey(RegistryHive.CurrentConfig, subName);
                    break;
                default:
                    throw new ArgumentException("The registry hive '" + nameParts[0] + "' is not supported", "name");
            }
        }

        /// <summary>
        /// Starting a monitor that already runs does nothing.
        /// </summary>
        public void Start()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(null, "This instance is already disposed");
            }

            lock (_threadLock)
            {
                // A thread that is already running is kept, and no second one is created.
                if (_thread == null)
                {
                    // Clears a signal left by an earlier Stop; otherwise the new thread would see
                    // it and exit at once.
                    _eventTerminate.Reset();
                    _thread = new Thread(new ThreadStart(MonitorThread));
                    // As a background thread it does not keep the process alive when the
                    // application exits.
                    _thread.IsBackground = true;
                    _thread.Start();
                }
            }
        }

        /// <summary>
        /// Signals the watching thread and waits for it to end.
        /// </summary>
        public void Stop()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(null, "This instance is already disposed");
            }

            lock (_threadLock)
            {
                Thread thread = _thread;
                if (thread != null)
                {
                    // Join blocks until the worker leaves its loop, which includes waiting for any
                    // RegChanged handler it is running.
                    _eventTerminate.Set();
                    thread.Join();
                }
            }
        }

        private void MonitorThread()
        {
            try
            {
                ThreadLoop();
            }
            catch (Exception e)
            {
                // Errors from opening the key, arming the notification or a handler are only
                // logged here, and watching ends.
                LogDebug.Log.e(NAME + "MonitorThread() " + _registrySubName, e);
            }
            // Cleared by the worker itself so that a later Start sees no thread and creates a new
            // one.
            _thread = null;
        }

        private void ThreadLoop()
        {
            IntPtr registryKey;
            // A nonzero result is the Win32 error code, e.g. for a missing key, and the thrown
            // exception ends the thread through MonitorThread.
            int result = RegOpenKeyEx(_registryHive, _registrySubName, 0, STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_NOTIFY, out registryKey);
            if (result != 0)
            {
                throw new Win32Exception(result);
            }

            try
            {
                // Auto reset, so each change signal is used up by the WaitAny that reports it.
                AutoResetEvent eventNotify = new AutoResetEvent(false);
                // Order matters: index 0 means a change, and when both handles are signaled
                // WaitAny reports the lowest index, so a pending change is raised before the loop
                // stops.
                WaitHandle[] waitHandles = new WaitHandle[] { eventNotify, _eventTerminate };
                // A zero timeout only polls the terminate event without blocking.
                while (!_eventTerminate.WaitOne(0, true))
                {
                    // The notification fires once per call, so it is armed again on every pass
                    // before waiting.
                    result = RegNotifyChangeKeyValue(registryKey, true, _regFilter, eventNotify.SafeWaitHandle.DangerousGetHandle(), true);
                    if (result != 0)
                    {
                        throw new Win32Exception(result);
                    }

                    if (WaitHandle.WaitAny(waitHandles) == 0)
                    {
                        // Copying the delegate keeps a handler that unsubscribes at the same
                        // moment from causing a null call.
                        EventHandler handler = RegChanged;
                        if (handler != null)
                        {
                            handler(this, EventArgs.Empty);
                        }
                    }
                }
            }
            finally
            {
                // The handle is closed on every exit from the loop, including one by exception.
                if (registryKey != IntPtr.Zero)
                {
                    RegCloseKey(registryKey);
                }
            }
        }
    }
}
