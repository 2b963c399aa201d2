/*
 * Holds a BIOS manufacturer, release date and SMBIOS version as plain settable properties.
 */
using System;

namespace Library
{
    public class Win32_BIOS
    {
        public string Manufacturer { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string SMBIOSBIOSVersion { get; set; }    
    }
}
