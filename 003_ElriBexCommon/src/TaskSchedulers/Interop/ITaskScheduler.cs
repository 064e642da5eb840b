/*
 * Declares the COM entry point of the scheduler: it enumerates stored work items through
 * IEnumWorkItems, opens or creates them as ITask by name, and adds or deletes them.
 * CoClass(TaskSchedulerClass) lets new ITaskScheduler() create the scheduler object, and
 * PreserveSig leaves every result as an HResult to check.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ElriBex.Common.TaskSchedulers.Unmanaged.ComHelpers;

namespace ElriBex.Common.TaskSchedulers.Interop
{
    [ComImport]
    [Guid("148BD527-A2AB-11CE-B11F-00AA00530503")]
    [CoClass(typeof(TaskSchedulerClass))]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITaskScheduler
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetTargetComputer(
            [MarshalAs(UnmanagedType.LPWStr)] string name);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetTargetComputer(
            [MarshalAs(UnmanagedType.SysInt)] out IntPtr name);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult Enum(
            [MarshalAs(UnmanagedType.Interface)] out IEnumWorkItems items);

        /// <summary>
        /// riid is passed by reference as the wanted interface ID, yet the result is always typed
        /// as ITask, so only the ITask Guid matches this declared out type.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult Activate(
            [MarshalAs(UnmanagedType.LPWStr)] string name, [In, MarshalAs(UnmanagedType.Struct)] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out ITask activated);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult Delete(
            [MarshalAs(UnmanagedType.LPWStr)] string name);

        /// <summary>
        /// NewWorkItem takes both a class ID and an interface ID by reference before handing back
        /// the new ITask.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult NewWorkItem(
            [MarshalAs(UnmanagedType.LPWStr)] string taskName, [In, MarshalAs(UnmanagedType.Struct)] ref Guid clsid, [In, MarshalAs(UnmanagedType.Struct)] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out ITask activated);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult AddWorkItem(
            [MarshalAs(UnmanagedType.LPWStr)] string taskName, [MarshalAs(UnmanagedType.Interface)] ITask workItem);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult IsOfType(
            [MarshalAs(UnmanagedType.LPWStr)] string name, [In, MarshalAs(UnmanagedType.Struct)] ref Guid riid);
    }
}
