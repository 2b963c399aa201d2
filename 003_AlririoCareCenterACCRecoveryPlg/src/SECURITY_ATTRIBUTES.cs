/*
 * Mirrors the Win32 SECURITY_ATTRIBUTES record for interop, so its fields must keep this order.
 */
namespace Alririo.CareCenter.ACCRecoveryPlg
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        /// <summary>
        /// Win32 BOOL is a 4-byte int, and any nonzero value means the handle is inheritable.
        /// </summary>
        public int bInheritHandle;
    }
}
