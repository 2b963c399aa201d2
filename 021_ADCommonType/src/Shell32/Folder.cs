/*
 * A COM import of the Shell32 Folder interface that declares only GetDetailsOf, which returns one
 * detail column of an item as a BSTR string.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace Shell32
{
    [ComImport, Guid("BBCBDE60-C3FF-11CE-8350-444553540000"), DefaultMember("Title")]
    public interface Folder
    {
        [DispId(1610743817)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDetailsOf([In, MarshalAs(UnmanagedType.Struct)] object vItem, [In] int iColumn);
    }
}
