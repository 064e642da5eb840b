/*
 * Declares the standard COM file-persistence interface under its well-known IID, so a COM object
 * cast to it can be loaded from or saved to a named file.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ElriBex.Common.TaskSchedulers.Interop
{
    [ComImport]
    [Guid("0000010b-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IPersistFile
    {
        void GetClassID(out Guid clsid);

        /// <summary>
        /// Only IsDirty keeps PreserveSig and returns its raw code; the other methods throw on a
        /// failing HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsDirty();

        void Load(
            string fileName,
            int mode);

        void Save(
            string fileName,
            bool remember);

        void SaveCompleted(
            string fileName);

        void GetCurFile(
            [MarshalAs(UnmanagedType.LPWStr)] out string fileName);
    }
}
