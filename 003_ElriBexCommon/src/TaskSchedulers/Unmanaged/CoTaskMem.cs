/*
 * Owns a pointer to memory from the COM task allocator and frees it on Dispose. An IntPtr converts
 * to it implicitly, so a caller can wrap a returned pointer in a using block. Inside that block it
 * can read strings, structures or raw bytes before the memory is released.
 */
using System;
using System.Runtime.InteropServices;

namespace ElriBex.Common.TaskSchedulers.Unmanaged
{
    /// <summary>
    /// CoTaskMem で確保されたメモリを保持し、破棄時に解放します。
    /// </summary>
    public sealed class CoTaskMem : IDisposable
    {
        private IntPtr pointer;

        private CoTaskMem( IntPtr pointer )
        {
            this.pointer = pointer;
        }

        public static implicit operator CoTaskMem( IntPtr pointer )
        {
            return new CoTaskMem( pointer );
        }

        /// <summary>
        /// 指定した文字セットの null 終端文字列として読み込みます。
        /// </summary>
        public string ReadString( CharSet charSet )
        {
            // A null pointer reads as a null string instead of throwing.
            if( this.pointer == IntPtr.Zero )
            {
                return null;
            }
            if( charSet == CharSet.Unicode )
            {
                return Marshal.PtrToStringUni( this.pointer );
            }
            return Marshal.PtrToStringAnsi( this.pointer );
        }

        public object ReadStructure( Type type )
        {
            return this.ReadStructure( type, 0 );
        }

        /// <summary>
        /// 先頭から offset バイトの位置にある構造体を読み込みます。
        /// </summary>
        public object ReadStructure( Type type, int offset )
        {
            // The offset is added in 64-bit arithmetic. For example, offset 16 reads the structure
            // that begins 16 bytes past the start.
            return Marshal.PtrToStructure( new IntPtr( this.pointer.ToInt64() + offset ), type );
        }

        public byte[] ReadBytes( int count )
        {
            byte[] bytes = new byte[count];
            // A zero count returns an empty array without touching the pointer.
            if( count > 0 )
            {
                Marshal.Copy( this.pointer, bytes, 0, count );
            }
            return bytes;
        }

        public void Dispose()
        {
            if( this.pointer != IntPtr.Zero )
            {
                Marshal.FreeCoTaskMem( this.pointer );
                // Zeroing the pointer makes a second Dispose do nothing.
                this.pointer = IntPtr.Zero;
            }
        }
    }
}
