/*
 * Reports how long the interactive session has gone without keyboard or mouse input, through
 * GetLastInputInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace MonitorControlLib
{
    public class Win32API
    {
        [StructLayout(LayoutKind.Sequential)]
        struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Milliseconds since the last keyboard or mouse input of the session.
        /// </summary>
        public static uint GetIdleTime()
        {
            LASTINPUTINFO lastInput = new LASTINPUTINFO();
            // The Windows call needs cbSize set to the struct size before it is made.
            lastInput.cbSize = (uint)Marshal.SizeOf(lastInput);
            // If the call fails, the result is 0, the same as input that arrived just now.
            if (!GetLastInputInfo(ref lastInput))
                return 0;
            // Both counts are 32-bit milliseconds since system start, and unsigned subtraction
            // keeps the difference right across a wrap, e.g. 5 - 4294967291 = 10.
            return (uint)Environment.TickCount - lastInput.dwTime;
        }
    }
}
