/*
 * A COM interop view of a network list manager, exposing only the connectivity flag through
 * IDispatch.
 */
using System;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetworkListManager
    {
        bool IsConnectedToInternet
        {
            [DispId(5)]
            get;
        }

    }

}
