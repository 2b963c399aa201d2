// Interop declarations for the Task Scheduler 2.0 COM library (taskschd.dll), standing in for the interop assembly that a
// COM reference generates: the scheduler coclass and the members its callers use, reached through IDispatch.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    /// <summary>
    /// Dispatch-only, so calls bind by the DispIds given rather than by member order. Unlike the
    /// real ITaskService, only GetFolder and Connect are declared here.
    /// </summary>
    [ComImport, Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITaskService
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskFolder GetFolder([In, MarshalAs(UnmanagedType.BStr)] string Path);

        [DispId(4)]
        void Connect([In, Optional, MarshalAs(UnmanagedType.Struct)] object serverName, [In, Optional, MarshalAs(UnmanagedType.Struct)] object user,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object domain, [In, Optional, MarshalAs(UnmanagedType.Struct)] object password);
    }

    [ComImport, Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITaskFolder
    {
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IRegisteredTaskCollection GetTasks([In] int flags);

        [DispId(9)]
        void DeleteTask([In, MarshalAs(UnmanagedType.BStr)] string Name, [In] int flags);
    }

    [ComImport, Guid("86627EB4-42A7-41E4-A4D9-AC33A72F2D52"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRegisteredTaskCollection
    {
        int Count { [DispId(1610743808)] get; }

        IRegisteredTask this[[In, MarshalAs(UnmanagedType.Struct)] object index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("9C86F320-DEE3-4DD1-B972-A303F26B061E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRegisteredTask
    {
        string Name { [DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport, Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD"), ClassInterface(ClassInterfaceType.None)]
    public class TaskSchedulerClass : ITaskService
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ITaskFolder GetFolder([In, MarshalAs(UnmanagedType.BStr)] string Path);

        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Connect([In, Optional, MarshalAs(UnmanagedType.Struct)] object serverName, [In, Optional, MarshalAs(UnmanagedType.Struct)] object user,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object domain, [In, Optional, MarshalAs(UnmanagedType.Struct)] object password);
    }
}
