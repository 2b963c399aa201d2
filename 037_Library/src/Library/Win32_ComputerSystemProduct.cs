/*
 * Holds a product's identifying number, name, UUID, vendor and version as settable strings.
 */
using System;

namespace Library
{
    public class Win32_ComputerSystemProduct
    {
        public string IdentifyingNumber { get; set; }
        public string Name { get; set; }
        public String UUID { get; set; }
        public string Vendor { get; set; }
        public string Version { get; set; }
    }
}
