/*
 * Appends timestamped lines to a log file named after the running application, in the folder set
 * by SetLogPath or else the application's base directory. Every level method goes through Write,
 * which formats time, level, thread ID, message and exception, and serializes appends with one
 * lock; any failure while logging is swallowed so it does not reach the caller.
 */
using System;
using System.IO;
using System.Threading;

namespace LogDebug
{
    public static class Log
    {
        private static readonly object _lock = new object();
        private static string _logPath = string.Empty;

        public static void SetLogPath(string path)
        {
            // Null resets to the base-directory default.
            _logPath = path ?? string.Empty;
        }

        public static void i(string message) { Write("I", message, null); }
        public static void i(string message, Exception ex) { Write("I", message, ex); }
        public static void i(string tag, string message) { Write("I", tag + " " + message, null); }
        public static void d(string message) { Write("D", message, null); }
        public static void d(string message, Exception ex) { Write("D", message, ex); }
        public static void e(string message) { Write("E", message, null); }
        public static void e(string message, Exception ex) { Write("E", message, ex); }
        public static void w(string message) { Write("W", message, null); }
        public static void w(string message, Exception ex) { Write("W", message, ex); }
        public static void t(string message) { Write("T", message, null); }
        public static void v(string message) { Write("V", message, null); }

        private static void Write(string level, string message, Exception ex)
        {
            try
            {
                // The folder is read on each call, so SetLogPath takes effect from the next line.
                string folder = string.IsNullOrEmpty(_logPath) ? AppDomain.CurrentDomain.BaseDirectory : _logPath;
                string file = Path.Combine(folder, Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log");
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}{4}", DateTime.Now, level,
                    Thread.CurrentThread.ManagedThreadId, message, ex == null ? string.Empty : " " + ex);
                // The lock covers only the append, so lines from threads of this process are
                // written whole; other processes writing the same file are not covered.
                lock (_lock)
                {
                    File.AppendAllText(file, line + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
