/*
 * Declares the COM work-item interface that ITaskScheduler hands out from Activate and NewWorkItem
 * and accepts back in AddWorkItem. CoClass(TaskClass) lets code write new ITask() to create a
 * TaskClass instance. Because the interface is IUnknown-based, calls dispatch by slot position, so
 * members must stay in this declaration order. Every method keeps PreserveSig and returns an
 * HResult the caller has to check; string setters send managed strings as wide strings, while
 * string getters return raw pointers the caller must convert and release itself.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ElriBex.Common.TaskSchedulers.Unmanaged;
using ElriBex.Common.TaskSchedulers.Unmanaged.ComHelpers;

namespace ElriBex.Common.TaskSchedulers.Interop
{
    [ComImport]
    [Guid("148BD524-A2AB-11CE-B11F-00AA00530503")]
    [CoClass(typeof(TaskClass))]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITask
    {
        /// <summary>
        /// Adds a trigger and returns both its index and an ITaskTrigger through which its schedule
        /// is then set.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult CreateTrigger(
            [MarshalAs(UnmanagedType.I2)] out short newTriggerIndex, [MarshalAs(UnmanagedType.Interface)] out ITaskTrigger newTrigger);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult DeleteTrigger(
            [MarshalAs(UnmanagedType.I2)] short triggerIndex);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetTriggerCount(
            [MarshalAs(UnmanagedType.I2)] out short count);

        /// <summary>
        /// triggerIndex is a 16-bit value, the same kind CreateTrigger returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetTrigger(
            [MarshalAs(UnmanagedType.I2)] short triggerIndex, [MarshalAs(UnmanagedType.Interface)] out ITaskTrigger trigger);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetTriggerString(
            [MarshalAs(UnmanagedType.I2)] short triggerIndex, [MarshalAs(UnmanagedType.SysInt)] out IntPtr triggerDescription);

        /// <summary>
        /// count travels both ways, so the caller must set it before the call and read it again
        /// afterwards; taskTimes is a raw pointer left for the caller to read and release.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetRunTimes(
            [In, MarshalAs(UnmanagedType.LPStruct)] SystemTimeClass begin, [In, MarshalAs(UnmanagedType.LPStruct)] SystemTimeClass end,
            [In, Out, MarshalAs(UnmanagedType.I2)] ref short count, [MarshalAs(UnmanagedType.SysInt)] out IntPtr taskTimes);

        /// <summary>
        /// The Out class parameter is filled in place, so the caller must pass an existing
        /// SystemTimeClass and read it after the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetNextRunTime(
            [Out, MarshalAs(UnmanagedType.LPStruct)] SystemTimeClass nextRunTime);

        /// <summary>
        /// Both waits are minutes held in 16-bit values, so anything above 32767 cannot be passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetIdleWait(
            [MarshalAs(UnmanagedType.I2)] short idleMinutes, [MarshalAs(UnmanagedType.I2)] short deadlineMinutes);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetIdleWait(
            [MarshalAs(UnmanagedType.I2)] out short idleMinutes, [MarshalAs(UnmanagedType.I2)] out short deadlineMinutes);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult Run();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult Terminate();

        /// <summary>
        /// parentWindow is a native window handle passed as a plain pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult EditWorkItem(
            [MarshalAs(UnmanagedType.SysInt)] IntPtr parentWindow, [MarshalAs(UnmanagedType.I4)] int reserved);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetMostRecentRunTime(
            [Out, MarshalAs(UnmanagedType.LPStruct)] SystemTimeClass lastRunTime);

        /// <summary>
        /// status maps straight onto the TaskStatus values through a 32-bit integer.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetStatus(
            [MarshalAs(UnmanagedType.I4)] out TaskStatus status);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetExitCode(
            [MarshalAs(UnmanagedType.I4)] out int exitCode);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetComment(
            [MarshalAs(UnmanagedType.LPWStr)] string comment);

        /// <summary>
        /// Like every string getter here, the text comes back as a raw pointer that the caller must
        /// turn into a string and release.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetComment(
            [MarshalAs(UnmanagedType.SysInt)] out IntPtr comment);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetCreator(
            [MarshalAs(UnmanagedType.LPWStr)] string creator);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetCreator(
            [MarshalAs(UnmanagedType.SysInt)] out IntPtr creator);

        /// <summary>
        /// The array is passed as a pointer to its first byte with no length, so dataSize is what
        /// tells the native side how many bytes to read.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetWorkItemData(
            [MarshalAs(UnmanagedType.I2)] short dataSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] data);

        /// <summary>
        /// data is a raw pointer to dataSize bytes, left to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetWorkItemData(
            [MarshalAs(UnmanagedType.I2)] out short dataSize, [MarshalAs(UnmanagedType.SysInt)] out IntPtr data);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetErrorRetryCount(
            [MarshalAs(UnmanagedType.I2)] short retryCount);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetErrorRetryCount(
            [MarshalAs(UnmanagedType.I2)] out short retryCount);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetErrorRetryInterval(
            [MarshalAs(UnmanagedType.I2)] short retryInterval);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetErrorRetryInterval(
            [MarshalAs(UnmanagedType.I2)] out short retryInterval);

        /// <summary>
        /// SetFlags and GetFlags carry the TaskFlags enum, while SetTaskFlags and GetTaskFlags
        /// below carry a plain int.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetFlags(
            [MarshalAs(UnmanagedType.I4)] TaskFlags flags);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetFlags(
            [MarshalAs(UnmanagedType.I4)] out TaskFlags flags);

        /// <summary>
        /// Account name and password are both sent as wide strings; only the name can be read back.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetAccountInformation(
            [MarshalAs(UnmanagedType.LPWStr)] string accountName,
            [MarshalAs(UnmanagedType.LPWStr)] string password);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetAccountInformation(
            [MarshalAs(UnmanagedType.SysInt)] out IntPtr accountName);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetApplicationName(
            [MarshalAs(UnmanagedType.LPWStr)] string appName);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetApplicationName(
            [MarshalAs(UnmanagedType.SysInt)] out IntPtr appName);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetParameters(
            [MarshalAs(UnmanagedType.LPWStr)] string parameters);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetParameters(
            [MarshalAs(UnmanagedType.SysInt)] out IntPtr parameters);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetWorkingDirectory(
            [MarshalAs(UnmanagedType.LPWStr)] string workingDirectory);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetWorkingDirectory(
            [MarshalAs(UnmanagedType.SysInt)] out IntPtr workingDirectory);

        /// <summary>
        /// ProcessPriorityClass is passed as its 32-bit value.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetPriority(
            [MarshalAs(UnmanagedType.I4)] ProcessPriorityClass priority);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetPriority(
            [MarshalAs(UnmanagedType.I4)] out ProcessPriorityClass priority);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetTaskFlags(
            [MarshalAs(UnmanagedType.I4)] int taskFlags);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetTaskFlags(
            [MarshalAs(UnmanagedType.I4)] out int taskFlags);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult SetMaxRunTime(
            [MarshalAs(UnmanagedType.I4)] int maxRunTime);

        /// <summary>
        /// GetMaxRunTime mirrors SetMaxRunTime with an out value of the same 32-bit width.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        HResult GetMaxRunTime(
            [MarshalAs(UnmanagedType.I4)] out int maxRunTime);
    }
}
