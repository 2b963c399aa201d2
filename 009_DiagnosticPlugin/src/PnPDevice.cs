/*
 * Builds a tree of Windows Plug and Play devices and reads their registry properties, such as
 * name, hardware ID, class and driver key. A top-level object starts from a SetupAPI device-info
 * handle and its SP_DEVINFO_DATA, and GetDeviceInterfaceProperties fills its fields.
 * EnumChildDevices then walks the child and sibling chain with CM_Get_Child and CM_Get_Sibling,
 * and builds each child through the int constructor, which reads properties with Configuration
 * Manager calls and recurses, so the whole subtree is built eagerly. Two static helpers each open
 * their own list of present devices: one collects removal policies and one checks a single
 * instance for the removable capability. Every property read first asks for the needed size, then
 * allocates and reads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using LogDebug;

namespace DiagnosticPlugin {
    public class PnPDevice {
        /// <summary>
        /// Device node handle, taken from SP_DEVINFO_DATA or from CM_Get_Child/CM_Get_Sibling; the
        /// parent and child lookups start from it.
        /// </summary>
        private int DevInst;
        /// <summary>
        /// Stays null when the node has no children, when CM_Get_Child fails, or when the third
        /// constructor is told not to look for children.
        /// </summary>
        private List<PnPDevice> _ChildDevice;

        /// <summary>
        /// Filled only by the third constructor, and only when it is given a DeviceRegistry
        /// handler.
        /// </summary>
        public DeviceRegistry.DriverRegData _DeviceDriverInfo;

        /// <summary>
        /// Every string field starts empty, so a property that cannot be read shows as an empty
        /// string and not as null.
        /// </summary>
        private string _FriendlyName = String.Empty;
        private string _DeviceDesc = String.Empty;
        private string _HardwareID = String.Empty;
        private string _DeviceInstancePath = String.Empty;
        private string _Manufacturer = String.Empty;
        private string _DeviceClass = String.Empty;
        private string _DeviceClassGuid = String.Empty;
        private string _DeviceDriverKey = String.Empty;
        private string _DevicePhysicalObjectName = String.Empty;
        private string _DeviceServiceName = String.Empty;
        private string _EnumeratorName = String.Empty;
        private string _LocationInformation = String.Empty;
        private string _Capabilities = String.Empty;
        /// <summary>
        /// On the SetupAPI path this is read with CM_Get_Parent; on the child path it is the
        /// instance path handed down by the parent.
        /// </summary>
        private string _ParentDeviceID = String.Empty;

        //Constructor
        public PnPDevice(IntPtr mhDevIn, Win32Wrapper.SP_DEVINFO_DATA mDevInfoData) {
            this.DevInst = (int)mDevInfoData.DevInst;
            // Must run before EnumChildDevices, because it sets _DeviceInstancePath, which the
            // children take as their parent ID.
            GetDeviceInterfaceProperties(mhDevIn, mDevInfoData);
            // Children get this device's own ID as their parent ID.
            EnumChildDevices(this.DevInst, this._DeviceInstancePath);

        }

        //Constructor with device device filter
        public PnPDevice(IntPtr mhDevIn, Win32Wrapper.SP_DEVINFO_DATA mDevInfoData, String sDevClass, ref Boolean bAdd) {
            // Only the class is read up front. If it does not match, the object keeps empty fields
            // and no children, and bAdd is left untouched, so the caller must start it at false.
            this.DevInst = (int)mDevInfoData.DevInst;
            _DeviceClass = GetDevicePropertyString(mhDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_CLASS);
            // Ordinal, case-sensitive comparison. A matching class stays set, so
            // GetDeviceInterfaceProperties skips reading it again.
            if (_DeviceClass == sDevClass) {
                GetDeviceInterfaceProperties(mhDevIn, mDevInfoData);
                EnumChildDevices(this.DevInst, this._DeviceInstancePath);
                bAdd = true;
            }
        }

        //Constructor with driver info and child enum filter
        public PnPDevice(IntPtr mhDevIn, Win32Wrapper.SP_DEVINFO_DATA mDevInfoData, Boolean bFindChilds, DeviceRegistry DriverInfoHandler) {
            // Reads the device's own properties first, so the driver data and children come after
            // the instance path is known.
            this.DevInst = (int)mDevInfoData.DevInst;
            GetDeviceInterfaceProperties(mhDevIn, mDevInfoData);
            if (DriverInfoHandler != null) {
                this._DeviceDriverInfo = DriverInfoHandler.GetDriverData(mhDevIn, ref mDevInfoData);
            }

            if (bFindChilds) {
                EnumChildDevices(this.DevInst, this._DeviceInstancePath);
            }
        }

        /// <summary>
        /// Sets the parent ID before reading properties; CM_ReadDeviceProperties does not touch
        /// _ParentDeviceID, so the value passed in is kept.
        /// </summary>
        public PnPDevice(int pDevInst, String sParentID) {
            this.DevInst = pDevInst;
            this._ParentDeviceID = sParentID;
            CM_ReadDeviceProperties(pDevInst);
            // Recurses: each child builds its own children, so the depth of the object tree
            // follows the depth of the device tree.
            EnumChildDevices(this.DevInst, this._DeviceInstancePath);
        }

        /// <summary>
        /// Falls back to the description when there is no friendly name; for example, an empty
        /// friendly name and the description "USB Root Hub" give "USB Root Hub".
        /// </summary>
        public String DeviceName {
            get {
                if (this._FriendlyName != String.Empty) {
                    return this._FriendlyName;
                } else {
                    return this._DeviceDesc;
                }
            }
        }

        public String FriendlyName {
            get {

                return this._FriendlyName;
            }
        }

        public String DeviceDescription {
            get {

                return this._DeviceDesc;
            }
        }

        public String HardwareID {
            get {

                return this._HardwareID;
            }
        }

        public String DeviceInstancePath {
            get {

                return this._DeviceInstancePath;
            }
        }

        public String Manufacturer {
            get {
                return this._Manufacturer;
            }
        }

        public String DeviceClass {
            get {
                return this._DeviceClass;
            }
        }

        public String DeviceClassGuid {
            get {
                return this._DeviceClassGuid;
            }
        }

        public String DeviceDriverKey {
            get {
                return this._DeviceDriverKey;
            }
        }

        public String DevicePhysicalObjName {
            get {
                return this._DevicePhysicalObjectName;
            }
        }

        public String ServiceName {
            get {
                return this._DeviceServiceName;
            }
        }

        public String EnumeratorName {
            get {
                return this._EnumeratorName;
            }
        }

        public String LocationInformation {
            get {
                return this._LocationInformation;
            }
        }

        public String ParentDeviceID {
            get {
                return this._ParentDeviceID;
            }
        }

        /// <summary>
        /// Returns null, not an empty list, for a device without children.
        /// </summary>
        public List<PnPDevice> ChildernDevices {
            get {
                return this._ChildDevice;
            }
        }

        /// <summary>
        /// Collects all child handles first and only then builds the child objects, which recurse
        /// in turn.
        /// </summary>
        private void EnumChildDevices(int DevInst, String sParentID) {
            Int32 hr = (Int32)Win32Wrapper.WinErrors.ERROR_INVALID_HANDLE;
            int iId = 0;
            List<int> devList = new List<int>();

            // Get first child 
            hr = Win32Wrapper.CM_Get_Child(ref iId, DevInst, 0);
            // A zero handle is treated the same as a failed call: no children.
            if (hr == (Int32)Win32Wrapper.WinErrors.ERROR_SUCCESS && iId != 0) {
                devList.Add(iId);
                while (true) {
                    // Get next child
                    hr = Win32Wrapper.CM_Get_Sibling(ref iId, iId, 0);
                    if (hr != (Int32)Win32Wrapper.WinErrors.ERROR_SUCCESS || iId == 0) {
                        break;
                    }
                    devList.Add(iId);
                }

                if (devList.Count > 0) {
                    _ChildDevice = new List<PnPDevice>();
                    foreach (Int32 iDevice in devList) {
                        _ChildDevice.Add(new PnPDevice(iDevice, sParentID));
                    }
                }
            }
        }

        

        /// <summary>
        /// Maps description plus hardware ID to the removal policy of every present device whose
        /// policy reads as 2 or 3.
        /// </summary>
        public static Dictionary<String, Int32> EnumerateDevicesRemovalPolicy() {
            Dictionary<String, Int32> RemoveDictionary = new Dictionary<string, Int32>();

            var hDevInf = IntPtr.Zero;
            var classGuid = new Guid();
            // Because DIGCF_ALLCLASSES is set, SetupAPI ignores the empty class GUID and returns
            // present devices of every class.
            hDevInf = Win32Wrapper.SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero, ((uint)DiGetClassFlags.DIGCF_PRESENT | (uint)DiGetClassFlags.DIGCF_ALLCLASSES));

            var mDevInfoData = new Win32Wrapper.SP_DEVINFO_DATA();
            // SetupDiEnumDeviceInfo requires cbSize to hold the struct size before the first call.
            mDevInfoData.cbSize = (UInt32)Marshal.SizeOf(mDevInfoData);

            String sProperity = String.Empty;
            String sDesc = String.Empty;
            String sHardWareID = String.Empty;
            // The loop ends at the first index for which SetupDiEnumDeviceInfo returns false.
            for (UInt32 i = 0; Win32Wrapper.SetupDiEnumDeviceInfo(hDevInf, i, ref mDevInfoData); i++) {
                try {
                    // Hardware ID is a multi-string property, and PtrToStringAuto stops at the
                    // first null, so only its first entry becomes part of the key.
                    sDesc = GetDevicePropertyStringS(hDevInf, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_DEVICEDESC);
                    sHardWareID = GetDevicePropertyStringS(hDevInf, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_HARDWAREID);
                    sProperity = GetDevicePropertyStringS(hDevInf, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_REMOVAL_POLICY);

                    // Devices whose description equals this exact text are left out of the map.
                    if (sDesc != "Generic software device") {
                        // Any other policy value, including the empty string returned when the
                        // read fails, is skipped.
                        if (sProperity == "3" || sProperity == "2") {
                            // The key is the two strings joined with no separator. The first
                            // device with a given key keeps its entry; later ones are only logged.
                            if (!RemoveDictionary.ContainsKey(sDesc + sHardWareID)) {
                                RemoveDictionary.Add(sDesc + sHardWareID, Convert.ToInt32(sProperity));
                            } else {
                                LogDebug.Log.i("[EnumerateDevicesRemovalPolicy] Duplicate added: " + sDesc + sHardWareID);
                            }

                        }
                    }

                } catch (Exception ex) {
                    LogDebug.Log.e("[EnumerateDevicesRemovalPolicy] exception: " + ex.Message);
                }

            }
            // Frees the list handle opened above; it is not used after this call.
            Win32Wrapper.SetupDiDestroyDeviceInfoList(hDevInf);

            return RemoveDictionary;
        }

        

        /// <summary>
        /// Static reader shared by the two static helpers. It returns an empty string when the
        /// property is absent or cannot be read.
        /// </summary>
        private static string GetDevicePropertyStringS(IntPtr hDevIn, ref Win32Wrapper.SP_DEVINFO_DATA mDevInfoData, Win32Wrapper.SPDRP mPropertyCode) {
            String DeviceName = String.Empty;
            UInt32 dwReg = 0;
            UInt32 dwPropertyBuffer = 0;

            // The first call passes no buffer, so it only reports the needed byte count in
            // dwPropertyBuffer and sets the last Win32 error.
            Win32Wrapper.SetupDiGetDeviceRegistryProperty(hDevIn, ref mDevInfoData, (UInt32)mPropertyCode, ref dwReg, IntPtr.Zero, 0, ref dwPropertyBuffer);
            Win32Wrapper.WinErrors lev = (Win32Wrapper.WinErrors)Marshal.GetLastWin32Error();

            // Any error other than ERROR_INSUFFICIENT_BUFFER, such as a missing property, skips
            // the read and leaves the result empty.
            if (lev == Win32Wrapper.WinErrors.ERROR_INSUFFICIENT_BUFFER) {
                IntPtr ptrBuffer = Marshal.AllocHGlobal((Int32)dwPropertyBuffer);
                if (Win32Wrapper.SetupDiGetDeviceRegistryProperty(hDevIn, ref mDevInfoData, (UInt32)mPropertyCode, ref dwReg, ptrBuffer, dwPropertyBuffer, ref dwPropertyBuffer)) {
                    // The removal policy is a DWORD and is returned as decimal text, for example a
                    // value of 3 becomes "3".
                    if (mPropertyCode == Win32Wrapper.SPDRP.SPDRP_REMOVAL_POLICY) {
                        DeviceName = Marshal.ReadInt32(ptrBuffer).ToString();
                    } else if (mPropertyCode == Win32Wrapper.SPDRP.SPDRP_CAPABILITIES) {
                        Int32 i = Marshal.ReadInt32(ptrBuffer);
                        if ((i & (Int32)Win32Wrapper.SPCRP_CAPABILITIES.CM_DEVCAP_REMOVABLE) != 0) {
                            DeviceName = "Removable";
                        } else {
                            DeviceName = "Not Removable";
                        }

                    } else {
                        DeviceName = Marshal.PtrToStringAuto(ptrBuffer);
                    }
                }
                // The buffer is freed whether or not the second call succeeded.
                Marshal.FreeHGlobal(ptrBuffer);
            }

            return DeviceName;
        }

        /// <summary>
        /// Fills the property fields through the SetupAPI handle; the constructors set DevInst
        /// first, because the parent lookup at the end needs it.
        /// </summary>
        private void GetDeviceInterfaceProperties(IntPtr hDevIn, Win32Wrapper.SP_DEVINFO_DATA mDevInfoData) {
            _FriendlyName = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_FRIENDLYNAME);
            _DeviceDesc = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_DEVICEDESC);
            _HardwareID = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_HARDWAREID);
            _Manufacturer = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_MFG);
            // Skipped when the filtering constructor has already read the class.
            if (_DeviceClass == String.Empty)
                _DeviceClass = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_CLASS);
            _DeviceClassGuid = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_CLASSGUID);
            _DeviceDriverKey = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_DRIVER);
            _DevicePhysicalObjectName = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_PHYSICAL_DEVICE_OBJECT_NAME);
            _DeviceServiceName = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_SERVICE);
            _EnumeratorName = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_ENUMERATOR_NAME);
            _LocationInformation = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_LOCATION_INFORMATION);
            _DeviceInstancePath = GetDeviceInstancePath(hDevIn, ref mDevInfoData);
            _ParentDeviceID = GetParentDeviceID(this.DevInst);
        }

        /// <summary>
        /// Instance version of the size-then-read pattern above. It turns every property into text
        /// with PtrToStringAuto, with no special case for numeric properties.
        /// </summary>
        private String GetDevicePropertyString(IntPtr hDevIn, ref Win32Wrapper.SP_DEVINFO_DATA mDevInfoData, Win32Wrapper.SPDRP mPropertyCode) {
            String DeviceName = String.Empty;
            UInt32 dwReg = 0;
            UInt32 dwPropertyBuffer = 0;

            Win32Wrapper.SetupDiGetDeviceRegistryProperty(hDevIn, ref mDevInfoData, (UInt32)mPropertyCode, ref dwReg, IntPtr.Zero, 0, ref dwPropertyBuffer);
            Win32Wrapper.WinErrors lev = (Win32Wrapper.WinErrors)Marshal.GetLastWin32Error();

            if (lev == Win32Wrapper.WinErrors.ERROR_INSUFFICIENT_BUFFER) {
                IntPtr ptrBuffer = Marshal.AllocHGlobal((Int32)dwPropertyBuffer);
                if (Win32Wrapper.SetupDiGetDeviceRegistryProperty(hDevIn, ref mDevInfoData, (UInt32)mPropertyCode, ref dwReg, ptrBuffer, dwPropertyBuffer, ref dwPropertyBuffer)) {
                    DeviceName = Marshal.PtrToStringAuto(ptrBuffer);
                }
                Marshal.FreeHGlobal(ptrBuffer);
            }

            return DeviceName;
        }

        /// <summary>
        /// Uses a fixed 256-character builder; if SetupDiGetDeviceInstanceId cannot fit the ID, the
        /// call fails and an empty string is returned.
        /// </summary>
        private String GetDeviceInstancePath(IntPtr hDevIn, ref Win32Wrapper.SP_DEVINFO_DATA mDevInfoData) {
            String DeviceName = String.Empty;
            System.Text.StringBuilder mBuffer = new System.Text.StringBuilder(256);

            if (Win32Wrapper.SetupDiGetDeviceInstanceId(hDevIn, ref mDevInfoData, mBuffer, mBuffer.Capacity, IntPtr.Zero)) {
                DeviceName = mBuffer.ToString();
            }

            return DeviceName;
        }

        /// <summary>
        /// Returns an empty string when CM_Get_Parent fails or yields a zero handle.
        /// </summary>
        private String GetParentDeviceID(int DevInst) {
            String DeviceIDName = String.Empty;
            Int32 hr = (Int32)Win32Wrapper.WinErrors.ERROR_INVALID_HANDLE;
            int iId = 0;

            hr = Win32Wrapper.CM_Get_Parent(ref iId, DevInst, 0);
            if (hr == (Int32)Win32Wrapper.WinErrors.ERROR_SUCCESS && iId != 0) {
                DeviceIDName = GetDeviceId(iId);
            }

            return DeviceIDName;
        }

        /// <summary>
        /// Configuration Manager counterpart of GetDeviceInterfaceProperties, used for child nodes
        /// that have no SetupAPI handle; it leaves the parent ID alone.
        /// </summary>
        private void CM_ReadDeviceProperties(int DevInst) {
            _FriendlyName = CM_ReadDevicePropertiyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_FRIENDLYNAME);
            _DeviceDesc = CM_ReadDevicePropertiyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_DEVICEDESC);
            _HardwareID = CM_ReadDevicePropertiyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_HARDWAREID);
            _Manufacturer = CM_ReadDevicePropertiyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_MFG);
            _DeviceClass = CM_ReadDevicePropertiyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_CLASS);
            _DeviceClassGuid = CM_ReadDevicePropertiyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_CLASSGUID);
            _DeviceDriverKey = CM_ReadDevicePropertiyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_DRIVER);
            _DevicePhysicalObjectName = CM_ReadDevicePropertiyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_PHYSICAL_DEVICE_OBJECT_NAME);
            _DeviceServiceName = CM_ReadDevicePropertiyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_SERVICE);
            _EnumeratorName = CM_ReadDevicePropertiyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_ENUMERATOR_NAME);
            _LocationInformation = CM_ReadDevicePropertiyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_LOCATION_INFORMATION);
            _DeviceInstancePath = GetDeviceId(DevInst);

        }

        /// <summary>
        /// Turns a node handle into its instance ID string; used both for a child's own path and
        /// for the parent lookup.
        /// </summary>
        private String GetDeviceId(int devInst) {
            string buffer = "";
            uint result = 0;
            uint nSize = 0;
            // The reported size does not count the terminating null. If either call fails, an
            // empty string is returned.
            result = Win32Wrapper.CM_Get_Device_ID_Size(out nSize, (uint)devInst, 0);
            if (result == 0) {
                // The builder holds the ID and its terminating null.
                var sb = new System.Text.StringBuilder((int)nSize + 1);
                result = Win32Wrapper.CM_Get_Device_ID((uint)devInst, sb, nSize + 1, 0);
                if (result == 0) {
                    buffer = sb.ToString();
                }
            }
            return buffer;
        }



        /// <summary>
        /// Reads one node registry property as text through the two overloads of
        /// CM_Get_DevNode_Registry_Property.
        /// </summary>
        private String CM_ReadDevicePropertiyString(int DevInst, Win32Wrapper.CM_CDRP CM_PropertyName) {
            var pulRegDataType = 0;
            int pulLength = 0;
            pulLength = 0;
            var pulTransferLen = 0;
            var ulProperty = (Int32)CM_PropertyName;
            // This call passes a zero length with pulTransferLen as the buffer, so the API reports
            // the needed size in pulLength.
            var hResult = Win32Wrapper.CM_Get_DevNode_Registry_Property(DevInst, ulProperty, ref pulRegDataType, ref pulTransferLen, ref pulLength, 0);
            var sb = new System.Text.StringBuilder(pulLength);
            // Neither hResult is checked; the result is whatever text the builder holds after this
            // call.
            hResult = Win32Wrapper.CM_Get_DevNode_Registry_Property(DevInst, ulProperty, ref pulRegDataType, sb, ref pulLength, 0);
            return sb.ToString();
        }


        /// <summary>
        /// Returns true only when a present device has exactly this instance ID and its
        /// capabilities do not read as "Removable". It returns false when no device matches.
        /// </summary>
        public static bool SDCheck(string instance) {
            var hDevInf = IntPtr.Zero;
            var classGuid = new Guid();
            hDevInf = Win32Wrapper.SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero, ((uint)DiGetClassFlags.DIGCF_PRESENT | (uint)DiGetClassFlags.DIGCF_ALLCLASSES));

            var mDevInfoData = new Win32Wrapper.SP_DEVINFO_DATA();
            mDevInfoData.cbSize = (UInt32)Marshal.SizeOf(mDevInfoData);

            string deviceInstanceId = String.Empty;
            string DeviceName = String.Empty;
            bool bResult = false;
            for (uint i = 0; Win32Wrapper.SetupDiEnumDeviceInfo(hDevInf, i, ref mDevInfoData); i++) {
                var mBuffer = new System.Text.StringBuilder(256);

                // If this call fails, deviceInstanceId keeps the value from the previous device.
                if (Win32Wrapper.SetupDiGetDeviceInstanceId(hDevInf, ref mDevInfoData, mBuffer, mBuffer.Capacity, IntPtr.Zero)) {
                    deviceInstanceId = mBuffer.ToString();
                }

                // Ordinal, case-sensitive match against the given instance ID.
                if (deviceInstanceId.Equals(instance)) {
                    DeviceName = GetDevicePropertyStringS(hDevInf, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_CAPABILITIES);
                    if (DeviceName.Equals("Removable")) {
                        bResult = false;
                    } else {
                        // Also reached when the capabilities read fails, because the empty string
                        // is not "Removable".
                        bResult = true;
                    }
                    // Stops at the first match, so later devices are not examined.
                    break;
                }
            }

            // Frees the list handle on both outcomes, match or no match.
            Win32Wrapper.SetupDiDestroyDeviceInfoList(hDevInf);

            return bResult;
        }

    } //End of class
}
