/*
 * Looks up a device string in INI files and holds Win32 interop for files, token privileges and
 * firmware variables. GetFUBString first reads key FUB in section GetFUB of a fixed INI under
 * C:\ProgramData. Only when that yields nothing or the default NULL does it read section and key
 * FUB from an INI below the Windows directory, and it wraps that value as [FUB],FUB=value,.
 * EnablePriv opens the current process token and turns on the system environment privilege,
 * returning 0 or a Win32 error code. readToNull turns a byte buffer into a string, and GetUUID
 * passes through to the hardware device manager.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace Alririo.CareCenter.LiveUpdate
{
    public static class FUB
    {
        /// <summary>
        /// Read once when the class is first used. If windir is unset this is null, and the
        /// fallback path in GetFUBString then starts with \oem, because null concatenates as an
        /// empty string.
        /// </summary>
        private static string winfold = System.Environment.GetEnvironmentVariable("windir");
        //Internal function for File

        private const short FILE_ATTRIBUTE_NORMAL = 0x80;
        private const short INVALID_HANDLE_VALUE = -1;
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint CREATE_NEW = 1;
        private const uint CREATE_ALWAYS = 2;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_BEGIN = 0;
        private const uint FILE_CURRENT = 1;
        private const uint FILE_END = 2;
        private const string ErrorFubdlr = "ERROR";
        private const string EmptyFubdlr = "EMPTY";
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int TOKEN_QUERY = 0x00000008;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        private const string SE_SYSTEM_ENVIRONMENT_NAME = "SeSystemEnvironmentPrivilege";

        private const string VARAIABLE_NAME = "FUB";
        private const string VARAIABLE_GUID = "{1DD54778-F3EA-11E0-AF9A-84914824019B}";

        /// <summary>
        /// Matches the Win32 TOKEN_PRIVILEGES layout with a single entry: a count, a 64-bit LUID
        /// and the attribute flags. It is packed with no padding so AdjustTokenPrivileges reads
        /// each field at the offset it expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        [DllImport("Kernel32.dll")]
        private static extern IntPtr CreateFile(string fileName, uint accessFlag, uint shareMode, IntPtr security, uint createFlag, uint attributeFlag, IntPtr tempfile);

        [DllImport("Kernel32.dll")]
        private static extern bool ReadFile(IntPtr handle, [System.Runtime.InteropServices.Out] byte[] buffer, uint bufferLength, ref uint length, IntPtr overLapped);

        [DllImport("Kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("Kernel32.dll")]
        private static extern uint SetFilePointer(IntPtr handle, int offset, IntPtr distance, uint flag);

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern uint GetFirmwareEnvironmentVariable(string name, string guid, IntPtr outBuffer, int outBufferSize);

        [DllImport("Kernel32.dll")]
        private static extern uint GetLastError();

        [DllImport("advapi32.dll", EntryPoint = "AdjustTokenPrivileges", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("kernel32.dll", PreserveSig = true)]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 GetPrivateProfileString(String lpAppName, String lpKeyName, String lpDefault, System.Text.StringBuilder retVal, Int32 nSize, String lpFileName);

        /// <summary>
        /// Read data from byte array, skipping NULL bytes.
        /// </summary>
        /// <param name="_byteArray">Input byte data.</param>
        /// <returns>Return string.</returns>
        private static string readToNull(byte[] _byteArray)
        {
            LogDebug.Log.t("LiveUpdate.FUB::readToNull()");
            string s = string.Empty;

            // Each byte maps to the char with the same code, and zero bytes are dropped wherever
            // they occur, not only at the end. For example {0x41, 0x00, 0x42} gives "AB", and an
            // empty array gives an empty string.
            for (int i = 0; i < _byteArray.Length; i++)
            {
                if (Convert.ToChar(_byteArray[i]) != 0)
                {
                    s = s + Convert.ToChar(_byteArray[i]);
                }
            }

            return s;
        }
        private static uint EnablePriv()
        {
            LogDebug.Log.t("LiveUpdate.FUB::EnablePriv()");
            // Starts as uint.MaxValue, which is also the result when an exception is caught, so
            // callers can tell it apart from 0 (success) and from the Win32 error codes returned
            // when a call fails.
            uint _result = uint.MaxValue;

            try
            {
                IntPtr htok = IntPtr.Zero;
                long luid = 0;

                // The token is opened with adjust and query rights, which AdjustTokenPrivileges
                // needs; once it is open, each exit path below closes it.
                if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok))
                {
                    return GetLastError();

                }

                // A null host looks the privilege up on the local system.
                if (!LookupPrivilegeValue(null, SE_SYSTEM_ENVIRONMENT_NAME, ref luid))
                {
                    CloseHandle(htok);
                    return GetLastError();
                }

                TokPriv1Luid tokprive;
                tokprive.Count = 1;
                tokprive.Luid = luid;
                tokprive.Attr = SE_PRIVILEGE_ENABLED;
                
                // Passing false leaves other privileges untouched, and a zero length with null
                // pointers asks for no copy of the previous state.
                if(!AdjustTokenPrivileges(htok, false, ref tokprive, 0, IntPtr.Zero, IntPtr.Zero))
                {
                    CloseHandle(htok);
                    return GetLastError();
                }

                CloseHandle(htok);
                _result = 0;
            }
            catch (Exception e)
            {
                LogDebug.Log.d("LiveUpdate.FUB::EnablePriv()", e);
                _result = uint.MaxValue;
            }
            
            return _result;

        }

     

  
        public static string GetFUBString()
        {
            LogDebug.Log.d("LiveUpdate.FUB::GetFUBString()");
            string _result = string.Empty;
           
            System.Text.StringBuilder buff = new System.Text.StringBuilder(255);
            string LocalIni = "C:\\ProgramData\\Alririo\\CareCenter\\FUB.ini";
            
            // A missing file or key returns the default NULL. The 255-char buffer caps the value,
            // so at most 254 characters come back. A value found here is returned as read, without
            // the [FUB] wrapper used in the fallback.
            GetPrivateProfileString("GetFUB", FUB.VARAIABLE_NAME, "NULL", buff, 255, LocalIni);
            _result = buff.ToString();

            LogDebug.Log.d("Jattt");
            if (_result == string.Empty || _result=="NULL")
            {
                System.Text.StringBuilder buff2 = new System.Text.StringBuilder(255);
                // The fallback INI lives under the Windows directory; both its section and its key
                // are named FUB, and the default is empty.
                string IniFileName = FUB.winfold + "\\oem\\IdentityCard\\FUB.ini";
                try
                {
                    GetPrivateProfileString(FUB.VARAIABLE_NAME, FUB.VARAIABLE_NAME, "", buff2, 255, IniFileName);
                    _result = buff2.ToString();
                    // For example a stored value abc becomes [FUB],FUB=abc, and an absent one
                    // becomes [FUB],FUB=EMPTY,.
                    if (_result == string.Empty)
                    {
                        _result = "[FUB],FUB=EMPTY,";
                    }
                    else
                    {
                        _result = "[FUB],FUB=" + _result + ",";
                    }
                }
                catch
                {
                    _result = "[FUB],FUB=EMPTY,";
                }
            }
            return _result;
        }

        public static string GetUUID()
        {
            string s = string.Empty;
            // s starts empty and is filled through the ref argument, so an empty string comes back
            // if the call leaves it unchanged.
            ACCUtilities.HardwareDeviceManager.GetUUID(ref s);

            return s;
        }
    }
}
