/*
 * Builds a per-class catalogue of installed device drivers. DeviceDriverInfo enumerates PnP
 * devices once, in its constructor, through PnPDeviceHandler. It keeps only devices whose class
 * name matches one of fourteen selected DeviceClass values and stores each one as a read-only
 * WmiPnPSignedDriver record. Each record holds names, ids, manufacturer, and driver version, date
 * and provider. GetOneDeviceClassData then answers lookups from that dictionary and never
 * enumerates again. Enumeration failures are logged rather than thrown, so a failed or empty scan
 * leaves an empty catalogue instead of an exception.
 */
using System;
using System.Management;
using System.Collections.Generic;
using LogDebug;

namespace DiagnosticPlugin
{
    /// <summary>
    /// Store WmiPnP signed driver information.
    /// </summary>
    public class WmiPnPSignedDriver
    {
        private DeviceClass _DeviceClassType = DeviceClass.UNKNOWN;
        private string _DeviceName = string.Empty;
        private string _FriendlyName = string.Empty;
        private string _DriverVersion = string.Empty;
        private string _DeviceID = string.Empty;
        private string _DriverDate = string.Empty;
        private string _Manufacturer = string.Empty;
        private string _ParentDeviceId = string.Empty;
        private string _ProviderName = string.Empty;

        /// <summary>
        /// Values are stored as given, with no checks. ClassifyPnPDevices passes the device
        /// instance path as sDeviceID.
        /// </summary>
        public WmiPnPSignedDriver(DeviceClass DevClassType, string sDeviceName, string sFriendName, string sDriverVersion, 
                                  string sDeviceID, string sManufacturer, string sDriverDate, string sParentDevID, string sProviderName)
        {
            _DeviceClassType = DevClassType;
            _DeviceName      = sDeviceName;
            _FriendlyName    = sFriendName;
            _DriverVersion   = sDriverVersion;
            _DeviceID        = sDeviceID;
            _Manufacturer    = sManufacturer;
            _DriverDate      = sDriverDate;
            _ParentDeviceId  = sParentDevID;
            _ProviderName    = sProviderName;
        }

        public DeviceClass DeviceClassType {
            get { return _DeviceClassType; }
        }
        public string DeviceName {
            get { return _DeviceName; }
        }
        public string FriendlyName {
            get { return _FriendlyName; }
        }
        public string DriverVersion {
            get { return _DriverVersion; }
        }
        public string DeviceID {
            get { return _DeviceID; }
        }
        public string Manufacturer {
            get { return _Manufacturer; }
        }
        public string DriverDate {
            get { return _DriverDate; }
        }
        public string ParentDeviceID {
            get { return _ParentDeviceId; }
        }
        public string ProviderName {
            get { return _ProviderName; }
        }
        
    } //End of class WmiPnPSignedDriver


    public class DeviceDriverInfo
    {
        /// <summary>
        /// Classes to collect; a device whose class is not listed here is dropped during
        /// classification.
        /// </summary>
        private List<DeviceClass> _NeedGetDevClasses = new List<DeviceClass>();
        /// <summary>
        /// Filled once by ClassifyPnPDevices. Keys exist only if the enumeration returned at least
        /// one device.
        /// </summary>
        private Dictionary<DeviceClass, List<WmiPnPSignedDriver>> _DeviceClassDriverList = new Dictionary<DeviceClass, List<WmiPnPSignedDriver>>();

        public DeviceDriverInfo()
        {
            // The list must be filled before the scan below, because classification reads it to
            // create the dictionary keys.
            _NeedGetDevClasses.Add(DeviceClass.DISKDRIVE);
            _NeedGetDevClasses.Add(DeviceClass.CDROM);
            _NeedGetDevClasses.Add(DeviceClass.USB);
            _NeedGetDevClasses.Add(DeviceClass.KEYBOARD);
            _NeedGetDevClasses.Add(DeviceClass.MONITOR);
            _NeedGetDevClasses.Add(DeviceClass.MOUSE);
            _NeedGetDevClasses.Add(DeviceClass.NET);
            _NeedGetDevClasses.Add(DeviceClass.HIDCLASS);
            _NeedGetDevClasses.Add(DeviceClass.MEDIA);
            _NeedGetDevClasses.Add(DeviceClass.DISPLAY);
            _NeedGetDevClasses.Add(DeviceClass.IMAGE);
            _NeedGetDevClasses.Add(DeviceClass.SYSTEM);
            _NeedGetDevClasses.Add(DeviceClass.SCSIADAPTER);
            _NeedGetDevClasses.Add(DeviceClass.HDC);

            // Scanning inside the constructor means that creating a DeviceDriverInfo costs a full
            // PnP enumeration.
            GetAllDeviceDriversInfo();
        }


        private void GetAllDeviceDriversInfo()
        {
            PnPDeviceHandler _PnPDeviceHandler = new PnPDeviceHandler();
            List<PnPDevice> _AllPnPDevices = new List<PnPDevice>();
            uint FilterFlag = 0x111;
            
            try
            {
                // A false result only writes a log entry and leaves the dictionary empty.
                bool bSuccess = _PnPDeviceHandler.EnumAllPnPDevicesWithCondition(ref _AllPnPDevices, FilterFlag);
                if (bSuccess)
                {
                    ClassifyPnPDevices(ref _AllPnPDevices);
                }
                else
                {
                    Log.e("[DeviceDriverInfo] GetAllDeviceDriversInfo(): Enum all PnP Devices failed !!");
                }
            }
            catch (Exception ex)
            {
                Log.e("[DeviceDriverInfo] GetAllDeviceDriversInfo(): Exception => " + ex.ToString());
            }
        }


        private void ClassifyPnPDevices(ref List<PnPDevice> _AllPnPDevices)
        {
            List<WmiPnPSignedDriver> _OneDevClassTypeData;
            DeviceClass DevClassTypeEnum;
            WmiPnPSignedDriver _oneDevData;

            // Returns before any keys are created, so with zero devices every lookup falls back to
            // a new empty list.
            if(0 == _AllPnPDevices.Count) {
                return;
            }

            // Keys are added before matching so each device can find its list. A class listed
            // twice would make Add throw.
            foreach(DeviceClass devClassKey in _NeedGetDevClasses) {
                _OneDevClassTypeData = new List<WmiPnPSignedDriver>();
                _DeviceClassDriverList.Add(devClassKey, _OneDevClassTypeData);
            }

            foreach(PnPDevice _PnPDevice in _AllPnPDevices)
            {
                // A failure while building one record is logged, and the remaining devices are
                // still processed.
                try
                {
                    _OneDevClassTypeData = null;
                    DevClassTypeEnum = DeviceClass.UNKNOWN;
                    foreach(KeyValuePair<DeviceClass, List<WmiPnPSignedDriver>> keyvalue in _DeviceClassDriverList)
                    {
                        // The enum name is compared with the device's class name upper-cased
                        // invariantly, so a class reported as "DiskDrive" becomes "DISKDRIVE" and
                        // lands in that list. The comparison itself is case-sensitive.
                        if(string.Compare(keyvalue.Key.ToString(), _PnPDevice.DeviceClass.ToUpperInvariant()) == 0)
                        {
                            DevClassTypeEnum = keyvalue.Key;
                            _OneDevClassTypeData = keyvalue.Value;
                            break;
                        }   
                    }
                    // No list was found, meaning the device's class is not among the collected
                    // ones, so it is skipped.
                    if (null == _OneDevClassTypeData) {
                        continue;
                    }

                    _oneDevData = new WmiPnPSignedDriver(DevClassTypeEnum,
                                                         _PnPDevice.DeviceDescription,
                                                         _PnPDevice.FriendlyName,
                                                         _PnPDevice._DeviceDriverInfo.sDriverVersion,
                                                         _PnPDevice.DeviceInstancePath,
                                                         _PnPDevice.Manufacturer,
                                                         _PnPDevice._DeviceDriverInfo.sDriverDate,
                                                         _PnPDevice.ParentDeviceID,
                                                         _PnPDevice._DeviceDriverInfo.sProviderName);
                    _OneDevClassTypeData.Add(_oneDevData);
                }
                catch (Exception ex)
                {
                    Log.e("[DeviceDriverInfo] ClassifyPnPDevices(): Exception => " + ex.ToString());
                }
            }

        } //End of ClassifyPnPDevices


        public List<WmiPnPSignedDriver> GetOneDeviceClassData(DeviceClass _tarDevClass)
        {
            List<WmiPnPSignedDriver> _oneDevClassTypeData = null;
            // An unknown class, or a catalogue left empty by a failed scan, yields a new empty
            // list rather than null. For a known class the stored list itself is returned, so a
            // caller's changes to it affect later lookups.
            this._DeviceClassDriverList.TryGetValue(_tarDevClass, out _oneDevClassTypeData);
            if (null == _oneDevClassTypeData)
            {
                _oneDevClassTypeData = new List<WmiPnPSignedDriver>();
            }
            return _oneDevClassTypeData;
        }
    } //End of class DeviceDriverInfo

}
