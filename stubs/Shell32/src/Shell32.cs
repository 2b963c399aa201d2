// Interop declarations for the Windows Shell automation library (shell32.dll, "Microsoft Shell Controls And Automation"),
// standing in for the interop assembly that a COM reference generates: Folder.Items() and the FolderItem2 members its
// callers use, reached through IDispatch with the type library's dispatch IDs.
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Shell32
{
    [ComImport, Guid("BBCBDE60-C3FF-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), DefaultMember("Title")]
    public interface Folder
    {
        [DispId(1610743812)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItems Items();
    }

    [ComImport, Guid("744129E0-CBE5-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItems : IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("FAC32C80-CBE4-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), DefaultMember("Name")]
    public interface FolderItem
    {
    }

    [ComImport, Guid("EDC817AA-92B8-11D1-B075-00C04FC33AA5"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), DefaultMember("Name")]
    public interface FolderItem2 : FolderItem
    {
        string Path
        {
            [DispId(1610743812)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        bool IsFolder
        {
            [DispId(1610743816)]
            get;
        }
    }
}
