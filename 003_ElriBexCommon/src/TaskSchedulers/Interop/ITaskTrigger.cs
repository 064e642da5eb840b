/*
 * Declares the COM interface for one task trigger, obtained from ITask.CreateTrigger or
 * GetTrigger, which reads and writes its schedule as a TaskTrigger class marshaled by pointer.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ElriBex.Common.TaskSchedulers.Unmanaged;
using ElriBex.Common.TaskSchedulers.Unmanaged.ComHelpers;

namespace ElriBex.Common.TaskSchedulers.Interop
{
    /// <summary>
    /// The Guid and member order must match the native layout.
    /// </summary>
    [ComImport]
    [Guid("148BD52B-A2AB-11CE-B11F-00AA00530503")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITaskTrigger
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetTrigger([In, MarshalAs(UnmanagedType.LPStruct)] TaskTrigger trigger);

        /// <summary>
        /// The caller must pass an existing TaskTrigger; the Out marker copies the native values
        /// back into it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetTrigger([Out, MarshalAs(UnmanagedType.LPStruct)] TaskTrigger trigger);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetTriggerString(
            [MarshalAs(UnmanagedType.SysInt)] out System.IntPtr trigger);
    }
}
