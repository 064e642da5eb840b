/*
 * A base class that keeps a COM object for subclasses to call through Instance. CheckHR turns
 * failing HRESULTs into exceptions, and Dispose releases the runtime callable wrapper.
 */
using System;
using System.Runtime.InteropServices;
using ElriBex.Common.TaskSchedulers.Unmanaged.ComHelpers;

namespace ElriBex.Common.TaskSchedulers.Unmanaged
{
    /// <summary>
    /// COM オブジェクトを保持し、破棄時に解放する基底クラスです。
    /// </summary>
    public class ComInterfaceWrapper : IDisposable
    {
        private object instance;

        /// <summary>
        /// 保持する COM オブジェクトを指定して初期化します。
        /// </summary>
        public ComInterfaceWrapper( object comObject )
        {
            this.instance = comObject;
        }

        /// <summary>
        /// 保持している COM オブジェクト。
        /// </summary>
        protected object Instance
        {
            get
            {
                return this.instance;
            }
        }

        /// <summary>
        /// 失敗コード（負の値）のときに例外を発生させます。False などの正のコードは成功です。
        /// </summary>
        protected void CheckHR( HResult hr )
        {
            // Only the sign decides. A code such as 1 passes, while any code with the top bit set
            // is negative as an int and throws.
            if( (int)hr < 0 )
            {
                Marshal.ThrowExceptionForHR( (int)hr );
            }
        }

        /// <summary>
        /// COM オブジェクトを解放します。
        /// </summary>
        public void Dispose()
        {
            // An object that is not a COM object is simply dropped. Instance becomes null either
            // way, so a repeated Dispose does nothing more and later reads of Instance give null.
            if( this.instance != null && Marshal.IsComObject( this.instance ) )
            {
                Marshal.ReleaseComObject( this.instance );
            }
            this.instance = null;
        }
    }
}
