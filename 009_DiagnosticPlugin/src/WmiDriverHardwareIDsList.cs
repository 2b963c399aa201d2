using System;
using System.Collections.Generic;
using System.Management;
using LogDebug;

namespace DiagnosticPlugin
{
    /// <summary>
    /// Hardware IDs of all signed drivers, read once through WMI (Win32_PnPSignedDriver).
    /// </summary>
    public class WmiDriverHardwareIDsList
    {
        private struct DriverHardwareID
        {
            public string sDeviceID;
            public string sDeviceName;
            public string sHardwareID;
        }

        private List<DriverHardwareID> _DriverHardwareIDList = new List<DriverHardwareID>();

        public void GetAllDriversHardwareIdViaWMI()
        {
            try
            {
                ManagementObjectSearcher searcher = DeviceManager.GetManagementSearcherSelfDefQuery("select DeviceID, DeviceName, HardWareID from Win32_PnPSignedDriver");
                lock (searcher)
                {
                    foreach (ManagementObject driver in searcher.Get())
                    {
                        DriverHardwareID item = new DriverHardwareID();
                        item.sDeviceID = Convert.ToString(driver["DeviceID"]);
                        item.sDeviceName = Convert.ToString(driver["DeviceName"]);
                        item.sHardwareID = Convert.ToString(driver["HardWareID"]);
                        _DriverHardwareIDList.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e("[WmiDriverHardwareIDsList] GetAllDriversHardwareIdViaWMI(): Exception => " + ex.ToString());
            }
        }

        /// <summary>
        /// Hardware ID of the driver whose device ID (or, with bCheckDeviceID false, device name)
        /// equals tarCheckName; empty when none does.
        /// </summary>
        public string GetTheHardwareIDs(string tarCheckName, bool bCheckDeviceID)
        {
            foreach (DriverHardwareID item in _DriverHardwareIDList)
            {
                string sCompare = bCheckDeviceID ? item.sDeviceID : item.sDeviceName;
                if (string.Equals(sCompare, tarCheckName, StringComparison.OrdinalIgnoreCase))
                {
                    return item.sHardwareID;
                }
            }
            return string.Empty;
        }
    }
}
