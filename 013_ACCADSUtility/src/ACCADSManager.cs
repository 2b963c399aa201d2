/*
 * Builds a list of drive entries from the devices held by the shared diagnostic controller
 * instance. Each device's customize-data strings are split on semicolons. The first two fields
 * become the name and partition, and the third is mapped to a drive type. Each call returns a new
 * list.
 */
using System;
using System.Collections.Generic;

using Alririo.CareCenter.Diagnostic;
using DiagnosticPlugin;

namespace ACCADSUtility
{
    public class ACCADSManager
    {
        public static List<HDDDeviceInfo> GetHDDInformation()
        {
            List<HDDDeviceInfo> result = new List<HDDDeviceInfo>();
            List<Device> devices = DiagnosticController._DiagnosticControllerInstance._Devices;

            foreach (Device d in devices)
            {
                foreach (string str in d.m_CustomizeData)
                {
                    // If a string has fewer than three fields, indexing it throws, and the empty
                    // catch drops only that string before the loop moves on.
                    try
                    {
                        // The expected layout is name;partition;type: "Disk0;C:;ssd" gives name
                        // Disk0, partition C: and type SSD, and any extra fields are ignored.
                        string[] info = str.Split(';');
                        ACCADSManager.DriveType deviceType = ACCADSManager.DriveType.UnKnown;

                        // Upper-casing makes the match case-insensitive, so "Raid0Component_Hdd"
                        // counts as HDD, and any text not listed falls to UnKnown.
                        string type = (string)info[2].ToUpperInvariant();
                        if (type == "HDD" || type == "RAID0COMPONENT_HDD" || type == "HDDSCSI" || type == "USBSTORAGE_HDD")
                        {
                            deviceType = ACCADSManager.DriveType.HDD;
                        }
                        else if (type == "SSD" || type == "RAID0COMPONENT_SSD" || type == "SSDSCSI" || type == "USBSTORAGE_SSD")
                        {
                            deviceType = ACCADSManager.DriveType.SSD;
                        }
                        else if (type == "EMMC")
                        {
                            deviceType = ACCADSManager.DriveType.EMMC;
                        }
                        else
                        {
                            deviceType = ACCADSManager.DriveType.UnKnown;
                        }
                        HDDDeviceInfo hdd = new HDDDeviceInfo(info[0], info[1], deviceType);
                        result.Add(hdd);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return result;
        }

        public enum DriveType
        {
            HDD = 0x0,
            SSD = 0x1,
            EMMC = 0x2,
            UnKnown = 0x3,
        }

        /// <summary>
        /// Holds one parsed string, with public fields set only by the constructor.
        /// </summary>
        public class HDDDeviceInfo
        {
            public string _HDDName = "";
            public ACCADSManager.DriveType _DeviceType = ACCADSManager.DriveType.UnKnown;
            public string _Partition = "";

            public HDDDeviceInfo(string hDDName, string partition, ACCADSManager.DriveType deviceType)
            {
                _HDDName = hDDName;
                _DeviceType = deviceType;
                _Partition = partition;
            }
        }
    }
}
