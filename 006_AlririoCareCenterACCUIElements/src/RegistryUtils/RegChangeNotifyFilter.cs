/*
 * Bit flags, each a distinct power of two, so members combine with OR.
 */
using System;

namespace RegistryUtils
{
    /// <summary>
    /// With Flags, a combined value such as Key | Value (5) prints as "Key, Value".
    /// </summary>
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8
    }
}
