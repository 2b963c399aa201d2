/*
 * Reads a short marker string either from a UEFI firmware variable or, when firmware variables are
 * unavailable, from a 512-byte block on physical drive 0, and returns it in the form
 * "[FUB],FUB=value,". GetFUBString drives the whole flow: it enables the system-environment
 * privilege through EnablePriv, probes the firmware to pick the UEFI or disk path, reads 512
 * bytes, and passes them through readToNull. It then turns CRLF pairs into commas and substitutes
 * EMPTY or ERROR placeholders when the result is blank or malformed. No state is shared between
 * calls; every helper is static.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using LogDebug;

namespace DeviceDiagnoser
{
    public class FUB_Memory
    {
        const short FILE_ATTRIBUTE_NORMAL = 0x80;
        const short INVALID_HANDLE_VALUE = -1;
        const uint GENERIC_READ = 0x80000000;
        const uint GENERIC_WRITE = 0x40000000;
        const uint FILE_SHARE_READ = 0x00000001;
        const uint FILE_SHARE_WRITE = 0x00000002;
        const uint CREATE_NEW = 1;
        const uint CREATE_ALWAYS = 2;
        const uint OPEN_EXISTING = 3;

        const uint FILE_BEGIN = 0;
        const uint FILE_CURRENT = 1;
        const uint FILE_END = 2;
        /// <summary>
        /// Placeholder values spliced after "[FUB],FUB=" when the read fails or fails validation.
        /// </summary>
        private const string ErrorFubdlr = "ERROR";
        private const string EmptyFubdlr = "EMPTY";

        const int SE_PRIVILEGE_ENABLED = 2;
        const int TOKEN_QUERY = 8;
        const int TOKEN_ADJUST_PRIVILEGES = 32;
        /// <summary>
        /// Privilege that must be enabled on the process token before
        /// GetFirmwareEnvironmentVariable can read firmware variables.
        /// </summary>
        const string SE_SYSTEM_ENVIRONMENT_NAME = "SeSystemEnvironmentPrivilege";
        const string VARAIABLE_NAME = "FUB";
        const string VARAIABLE_GUID = "{1DD54778-F3EA-11E0-AF9A-84914824019B}";

        [DllImport("Kernel32.dll", SetLastError = false)]
        static extern IntPtr CreateFile(string fileName, uint accessFlag, uint shareMode, IntPtr security, uint createFlag, uint attributeFlag, IntPtr tempfile);

        [DllImport("Kernel32.dll", SetLastError = false)]
        static extern bool ReadFile(IntPtr handle, [Out] Byte[] buffer, uint bufferLength, ref uint length, IntPtr overLapped);
        [DllImport("Kernel32.dll", SetLastError = false)]
        static extern bool CloseHandle(IntPtr handle);
        [DllImport("Kernel32.dll", SetLastError = false)]
        static extern uint SetFilePointer(IntPtr handle, Int32 offset, IntPtr distance, uint flag);

        /// <summary>
        /// SetLastError is true so Marshal.GetLastWin32Error reports this call's error, which
        /// GetFUBString uses to decide between UEFI and disk.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        static extern uint GetFirmwareEnvironmentVariable(string name, string guid, IntPtr outBuffer, int outBufferSize);
        [DllImport("Kernel32.dll", SetLastError = false)]
        static extern uint GetLastError();

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);
        /// <summary>
        /// Pack = 1 places Luid right after Count with no padding, giving 4 + 8 + 4 = 16 bytes: a
        /// TOKEN_PRIVILEGES holding exactly one LUID and attribute pair.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        /// <summary>
        /// Drops every zero byte anywhere in the array, not just trailing ones, and maps each other
        /// byte to the char with the same code; bytes 'A',0,'B',0,0 give "AB".
        /// </summary>
        private static string readToNull(byte[] _byteArray)
        {
            LogDebug.Log.t(@"LiveUpdate.FUB::readToNull()");

            String showString = string.Empty;
            for (int i = 0; i < _byteArray.Length; i++)
            {
                if (Convert.ToChar(_byteArray[i]) != 0x0)
                {
                    showString += Convert.ToChar(_byteArray[i]);
                }
            }

            return showString;
        }

        /// <summary>
        /// Returns 0 on success, the GetLastError value when a token call fails, or uint.MaxValue
        /// if an exception is thrown; GetFUBString only tries UEFI when this returns 0.
        /// </summary>
        private static uint EnablePriv()
        {
            LogDebug.Log.t(@"LiveUpdate.FUB::EnablePriv()");

            uint result = uint.MaxValue;
            try
            {
                IntPtr htok = IntPtr.Zero;
                long luid = 0;

                // Adjust rights are needed to enable the privilege, and query rights come with
                // them; on failure no handle exists, so nothing is closed.
                if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok))
                {
                    return GetLastError();
                }

                // A null host name looks the privilege up on the local system.
                if (!LookupPrivilegeValue(null, SE_SYSTEM_ENVIRONMENT_NAME, ref luid))
                {
                    CloseHandle(htok);
                    return GetLastError();
                }

                TokPriv1Luid tp;
                tp.Count = 1;
                tp.Luid = luid;
                tp.Attr = SE_PRIVILEGE_ENABLED;

                // A length of 0 and null pointers mean the previous privilege state is not
                // returned.
                if (!AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero))
                {
                    CloseHandle(htok);
                    return GetLastError();
                }

                CloseHandle(htok);
                result = 0;
            }
            catch (Exception ex)
            {
                LogDebug.Log.d(@"LiveUpdate.FUB::EnablePriv()", ex);
                result = uint.MaxValue;
            }
            return result;
        }

        /// <summary>
        /// A failed privilege step, a probe returning error 1, or any exception sends control to
        /// the raw-disk branch. Either branch yields at most 32 characters or a 16-character EMPTY
        /// or ERROR string.
        /// </summary>
        public string GetFUBString()
        {
            LogDebug.Log.t(@"LiveUpdate.FUB::GetFUBString()");

            string FUBDLRString = string.Empty;
            bool isUEFI = false;

            try
            {
                if (EnablePriv() == 0)
                {
                    // Probes the firmware with an empty name and an all-zero GUID; only the
                    // resulting error code matters, not the data.
                    GetFirmwareEnvironmentVariable("", "{00000000-0000-0000-0000-000000000000}", IntPtr.Zero, 0);
                    uint lastError = (uint)Marshal.GetLastWin32Error();

                    // Error 1 is treated as a system without UEFI variables; any other code,
                    // including the expected failure for the dummy name, selects the UEFI path.
                    if (lastError == 1)
                        isUEFI = false;
                    else
                        isUEFI = true;
                }
                else
                    isUEFI = false;
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdate.FUB::GetFUBString()", ex);
                isUEFI = false;
            }

            if (isUEFI)
            {
                try
                {
                    LogDebug.Log.d(@"LiveUpdate.FUB::GetFUBString(): isUEFI == true.");

                    // The buffer is zeroed and copied to unmanaged memory, so any bytes the
                    // firmware leaves unwritten stay zero and readToNull discards them.
                    byte[] variablesData = new byte[512];
                    Array.Clear(variablesData, 0, 512);
                    IntPtr lpVariables = Marshal.AllocHGlobal(512);
                    Marshal.Copy(variablesData, 0, lpVariables, 512);

                    uint ret = GetFirmwareEnvironmentVariable(VARAIABLE_NAME, VARAIABLE_GUID, lpVariables, 512);

                    // A failed read is only logged; if nothing was written, the buffer stays zero,
                    // readToNull returns "", and the EMPTY placeholder follows.
                    if (ret == 0)
                    {
                        LogDebug.Log.d(@"LiveUpdate.FUB::GetFUBString(): IsUEFI -> Error Code : " + Marshal.GetLastWin32Error().ToString());
                    }

                    Marshal.Copy(lpVariables, variablesData, 0, 512);

                    FUBDLRString = readToNull(variablesData);

                    // Turns line breaks into separators, so "[FUB]\r\nFUB=AB\r\n" becomes
                    // "[FUB],FUB=AB,", which is 13 characters.
                    FUBDLRString = FUBDLRString.Replace("\r\n", ",");

                    if (FUBDLRString == string.Empty)
                    {
                        FUBDLRString = "[FUB],FUB=" + EmptyFubdlr + ",";
                    }

                    // The 10-character prefix must appear and the whole string must be at most 32
                    // characters, leaving 22 for the value and commas; the EMPTY placeholder
                    // passes this check.
                    if (FUBDLRString.Contains("[FUB],FUB=") == false || FUBDLRString.Length > 32)
                        FUBDLRString = "[FUB],FUB=ERROR,";

                    // The unmanaged buffer is released only after its contents have been copied
                    // back into variablesData.
                    Marshal.FreeHGlobal(lpVariables);
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdate.FUB::GetFUBString()", ex);
                    FUBDLRString = "[FUB],FUB=" + ErrorFubdlr + ",";
                }
            }
            else
            {
                try
                {
                    LogDebug.Log.d(@"LiveUpdate.FUB::GetFUBString(): isUEFI == false.");

                    // Opens the first physical disk for reading, sharing read and write so other
                    // users of the drive are not locked out.
                    IntPtr hDev = CreateFile("\\\\.\\physicaldrive0",
                                            GENERIC_READ,
                                            FILE_SHARE_READ | FILE_SHARE_WRITE,
                                            IntPtr.Zero,
                                            OPEN_EXISTING,
                                            0,
                                            IntPtr.Zero);

                    byte[] buf = new byte[512];
                    uint lpNumberOfBytesRead = 0;

                    // Seeks to byte offset 0x2000 (8192) from the start of the disk before reading
                    // one 512-byte block.
                    SetFilePointer(hDev, 0x2000, IntPtr.Zero, FILE_BEGIN);
                    ReadFile(hDev, buf, 512, ref lpNumberOfBytesRead, IntPtr.Zero);

                    CloseHandle(hDev);

                    // The disk branch applies the same zero-stripping, comma conversion and EMPTY
                    // or ERROR rules as the UEFI branch.
                    FUBDLRString = readToNull(buf);

                    FUBDLRString = FUBDLRString.Replace("\r\n", ",");

                    if (FUBDLRString == string.Empty)
                    {
                        FUBDLRString = "[FUB],FUB=" + EmptyFubdlr + ",";
                    }

                    if (FUBDLRString.Contains("[FUB],FUB=") == false || FUBDLRString.Length > 32)
                        FUBDLRString = "[FUB],FUB=" + ErrorFubdlr + ",";
                }
                catch
                {
                    FUBDLRString = "[FUB],FUB=" + ErrorFubdlr + ",";
                }
            }

            LogDebug.Log.d("LiveUpdate.FUB::GetFUBString(): FUBDLRString = " + FUBDLRString);

            return FUBDLRString;
        }
    }
}
