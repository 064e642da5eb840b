/*
 * Declares the COM enumerator, obtained from ITaskScheduler.Enum, that walks stored work item
 * names in batches; PreserveSig on each method returns failures as an HResult rather than
 * throwing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ElriBex.Common.TaskSchedulers.Unmanaged.ComHelpers;

namespace ElriBex.Common.TaskSchedulers.Interop
{
    /// <summary>
    /// Enumerates stored work item names. The Guid and layout must match the native interface
    /// exactly.
    /// </summary>
    [ComImport]
    [Guid("148BD528-A2AB-11CE-B11F-00AA00530503")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IEnumWorkItems
    {
        /// <summary>
        /// fileNames comes back as a raw pointer the marshaler leaves alone, so the caller must
        /// read and release it; fetchedNumber is a bare pointer, not an out int.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult Next(
            [MarshalAs(UnmanagedType.I4)] int taskNumber,
            [MarshalAs(UnmanagedType.SysInt)] out IntPtr fileNames,
            [MarshalAs(UnmanagedType.SysInt)] IntPtr fetchedNumber);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult Skip(
            [MarshalAs(UnmanagedType.I4)] int numberOfToSkip);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult Reset();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult Clone(
            [MarshalAs(UnmanagedType.Interface)] out IEnumWorkItems cloned);
    }
}
