/*
 * A lazily built singleton hands out DeviceChangeDetector objects: the first request for a GUID
 * creates a detector and stores it, later requests return that same object, and nothing is ever
 * removed.
 */
using System;
using System.Collections.Generic;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// One DeviceChangeDetector per device interface class, shared by every caller.
    /// </summary>
    public class DeviceChnageInstance
    {
        private static DeviceChnageInstance _instance = null;
        private static object _pInstanceLock = new object();
        private Dictionary<Guid, DeviceChangeDetector> _dictDetectors = new Dictionary<Guid, DeviceChangeDetector>();

        public static DeviceChnageInstance Instance
        {
            get
            {
                // The lock is taken on every access, not only the first.
                lock (_pInstanceLock)
                {
                    if (_instance == null)
                        _instance = new DeviceChnageInstance();
                }
                return _instance;
            }
        }

        public DeviceChangeDetector GetDeviceChangeInstance(Guid deviceGuid)
        {
            // Locking the dictionary makes lookup and insert one step, so two threads asking for a
            // new GUID get a single detector.
            lock (_dictDetectors)
            {
                DeviceChangeDetector detector;
                if (!_dictDetectors.TryGetValue(deviceGuid, out detector))
                {
                    detector = new DeviceChangeDetector(deviceGuid);
                    _dictDetectors[deviceGuid] = detector;
                }
                return detector;
            }
        }
    }
}
