// Interop declarations for the Scripting runtime's FileSystemObject (scrrun.dll, reached as IWshRuntimeLibrary), standing in
// for the interop assembly that a COM reference generates: the FileSystemObject coclass, GetFolder and Folder.Size, reached
// through IDispatch with the type library's dispatch IDs.
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ComImport, Guid("2A0B9D10-4B87-11D3-A97A-00104B365C9F"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), CoClass(typeof(FileSystemObjectClass))]
    public interface FileSystemObject
    {
        [DispId(10013)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Folder GetFolder([In, MarshalAs(UnmanagedType.BStr)] string FolderPath);
    }

    [ComImport, Guid("0D43FE01-F093-11CF-8940-00A0C9054228"), ClassInterface(ClassInterfaceType.None)]
    public class FileSystemObjectClass
    {
    }

    [ComImport, Guid("C7C3F5A2-88A3-11D0-ABCB-00A0C90FFFC0"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Folder
    {
        object Size
        {
            [DispId(1009)]
            get;
        }
    }
}
