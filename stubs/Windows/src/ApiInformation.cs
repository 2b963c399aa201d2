// Stand-in for the WinRT class Windows.Foundation.Metadata.ApiInformation (Windows.winmd), which net48 code on Linux
// cannot reference: the contract query its callers use. There is no Windows Runtime here, so no contract is present.
using System;

namespace Windows.Foundation.Metadata
{
    public static class ApiInformation
    {
        public static bool IsApiContractPresent(string contractName, ushort majorVersion)
        {
            return false;
        }
    }
}
