/*
 * A sequential-layout struct matching the Win32 PROCESS_INFORMATION record, which holds the
 * handles and IDs of a process and its thread.
 */
namespace Alririo.CareCenter.ACCRecoveryPlg
{
    using System.Runtime.InteropServices;
    using System;

    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
    internal struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public int dwProcessId;
        public int dwThreadId;
    }
}
