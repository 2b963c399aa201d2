/*
 * Holds baseboard manufacturer, product, version and serial number, plus an enclosure asset tag,
 * as settable strings.
 */
using System;

namespace Library
{
    public class Win32_BaseBoard
    {
        public string Manufacturer { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string SerialNumber { get; set; }
    }

    public class Win32_SystemEnllosure
    {
        public string SMBIOSAssetTag { get; set; }
    }

}
