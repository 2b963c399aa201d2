using System;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    /// <summary>
    /// Network List Manager coclass (netprofm.dll); the interop assembly held it with its default
    /// interface INetworkListManager.
    /// </summary>
    [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B"), CoClass(typeof(NetworkListManagerClass))]
    public interface NetworkListManager : INetworkListManager
    {
    }

    [ComImport, Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B"), ClassInterface(ClassInterfaceType.None)]
    public class NetworkListManagerClass
    {
    }
}
