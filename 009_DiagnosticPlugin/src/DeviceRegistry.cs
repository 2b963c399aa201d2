/*
 * Reads a device's driver settings from the driver registry key that SetupAPI associates with a
 * device-info element. It returns either all seven known values as a DriverRegData or one chosen
 * value as a string. Both public methods open the key for reading, pull values through
 * GetRegistryKeyValue, and close the key themselves before returning; GetRegistryKeyValue only
 * reads from a handle it is given. The caller supplies hDevInfo and DevInfoData from its own
 * SetupAPI enumeration and keeps ownership of them.
 */
using System;
using System.Runtime.InteropServices;

namespace DiagnosticPlugin
{
    public class DeviceRegistry
    {
        public enum DriverRegPropertyName
        {
            /// <summary>
            /// Each member's name, through ToString, is the exact registry value name that is
            /// queried, so renaming a member changes which value is read.
            /// </summary>
            DriverDate, DriverDesc, InfPath, InfSection, ProviderName, DriverVersion, MatchingDeviceId
        }

        /// <summary>
        /// When GetDriverData cannot open the driver key, every field stays null rather than empty;
        /// a value that is missing or of an unhandled type comes back as an empty string.
        /// </summary>
        public struct DriverRegData
        {
            public string sDriverDate;
            public string sDriverDesc;
            public string sInfPath;
            public string sInfSection;
            public string sProviderName;
            public string sDriverVersion;
            public string sMatchingDeviceId;
        }

        #region constant

        internal const UInt32 ERROR_SUCCESS = 0;
        internal const UInt32 DICS_FLAG_GLOBAL = 0x00000001;   // open/create/delete global key (instead of per-HW-profile key)
        internal const UInt32 DIREG_DEV = 0x00000001;  // open/create/delete device key
        internal const UInt32 DIREG_DRV = 0x00000002;  // open/create/delete driver key
        internal const UInt32 KEY_READ = 0x20019;      // Combines STANDARD_RIGHTS_READ, KEY_QUERY_VALUE, KEY_ENUMERATE_SUB_KEYS and KEY_NOTIFY
        /// <summary>
        /// Compared against the handle returned when opening the key, to tell whether the open
        /// failed.
        /// </summary>
        internal IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        #endregion
        #region constructor

        public DeviceRegistry()
        {
        }

        #endregion
        #region public method

        public DriverRegData GetDriverData(IntPtr hDevInfo, ref Win32Wrapper.SP_DEVINFO_DATA DevInfoData)
        {
            DriverRegData pRegData = new DriverRegData();

            // DIREG_DRV selects the device's driver (software) key, opened with KEY_READ; a handle
            // that opens successfully has to be released with RegCloseKey.
            IntPtr hDevRegKey = Win32Wrapper.SetupDiOpenDevRegKey(hDevInfo, ref DevInfoData, DIREG_DEV, 0, DIREG_DRV, KEY_READ);

            // Both handles are narrowed with ToInt32 before comparing; if the open failed, nothing
            // is read and the struct goes back with all fields null.
            if (hDevRegKey.ToInt32() != INVALID_HANDLE_VALUE.ToInt32())
            {
                pRegData.sDriverDate = GetRegistryKeyValue(hDevRegKey, DriverRegPropertyName.DriverDate.ToString());
                pRegData.sDriverDesc = GetRegistryKeyValue(hDevRegKey, DriverRegPropertyName.DriverDesc.ToString());
                pRegData.sDriverVersion = GetRegistryKeyValue(hDevRegKey, DriverRegPropertyName.DriverVersion.ToString());
                pRegData.sInfPath = GetRegistryKeyValue(hDevRegKey, DriverRegPropertyName.InfPath.ToString());
                pRegData.sInfSection = GetRegistryKeyValue(hDevRegKey, DriverRegPropertyName.InfSection.ToString());
                pRegData.sMatchingDeviceId = GetRegistryKeyValue(hDevRegKey, DriverRegPropertyName.MatchingDeviceId.ToString());
                pRegData.sProviderName = GetRegistryKeyValue(hDevRegKey, DriverRegPropertyName.ProviderName.ToString());

                // Closed only after all seven reads, since every read goes through this same
                // handle.
                Win32Wrapper.RegCloseKey(hDevRegKey);
            }

            return pRegData;
        }

        public string GetDriverPropertyValue(IntPtr hDevInfo, ref Win32Wrapper.SP_DEVINFO_DATA DevInfoData, DriverRegPropertyName DriverPropertyName)
        {
            // Starts empty, so a key that fails to open yields string.Empty here, unlike the null
            // fields GetDriverData returns in that case.
            string PropertyValue = string.Empty;

            IntPtr hDevRegKey = Win32Wrapper.SetupDiOpenDevRegKey(hDevInfo, ref DevInfoData, DIREG_DEV, 0, DIREG_DRV, KEY_READ);
            
            if (hDevRegKey.ToInt32() != INVALID_HANDLE_VALUE.ToInt32())
            {
                PropertyValue = GetRegistryKeyValue(hDevRegKey, DriverPropertyName.ToString());
                Win32Wrapper.RegCloseKey(hDevRegKey);
            }

            return PropertyValue;
        }

        #endregion
        #region private method

        /// <summary>
        /// Get value type string
        /// </summary>
        private string GetRegistryKeyValue(IntPtr hDevRegKey, string sPropertyName)
        {
            // Uses the two-call registry pattern: first ask for size and type, then allocate and
            // read, then convert by type.
            string sValue = string.Empty;

            IntPtr pData = IntPtr.Zero;
            Int32 vDataSize = 0;
            Microsoft.Win32.RegistryValueKind dataType = Microsoft.Win32.RegistryValueKind.Unknown;
            // The first call passes a null buffer, so only the size and type are filled in; if the
            // value does not exist the size stays 0 and the method returns string.Empty.
            UInt32 nResult = Win32Wrapper.RegQueryValueEx(hDevRegKey, sPropertyName, 0, ref dataType, IntPtr.Zero, ref vDataSize);

            if (vDataSize != 0)
            {
                // Sized from the first call; the buffer is freed below whether or not the second
                // call succeeds.
                pData = Marshal.AllocHGlobal(vDataSize);
                nResult = Win32Wrapper.RegQueryValueEx(hDevRegKey, sPropertyName, 0, ref dataType, pData, ref vDataSize);

                if (nResult == ERROR_SUCCESS)
                {
                    // Only String, DWord and QWord are converted, for example a DWord holding 5
                    // becomes "5"; MultiString, ExpandString, Binary and other kinds fall through
                    // and give string.Empty.
                    switch (dataType)
                    {
                        case Microsoft.Win32.RegistryValueKind.String:
                            // Reads bytes up to the first null as an ANSI string.
                            sValue = Marshal.PtrToStringAnsi(pData);
                            break;
                        case Microsoft.Win32.RegistryValueKind.DWord:
                            sValue = Marshal.ReadInt32(pData).ToString();
                            break;
                        case Microsoft.Win32.RegistryValueKind.QWord:
                            sValue = Marshal.ReadInt64(pData).ToString();
                            break;
                    }
                }

                Marshal.FreeHGlobal(pData);
            }
            return sValue;
        }

        #endregion
    }
}
