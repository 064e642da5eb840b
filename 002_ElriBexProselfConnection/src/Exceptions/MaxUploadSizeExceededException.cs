/*
 * Subtype of InsufficientStorageException. Its constructors without a message pass this type's
 * resource message 1 up to the base, so the base type's default text never appears. Handlers for
 * insufficient storage also catch it.
 */
using System;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
    /// <summary>
    /// 最大アップロードサイズを超えて転送しようとした場合に発生する例外クラス
    /// </summary>
    public class MaxUploadSizeExceededException : InsufficientStorageException
    {
        public MaxUploadSizeExceededException()
            : base(ResourceMessage.GetMessage(typeof(MaxUploadSizeExceededException), 1))
        {

        }

        public MaxUploadSizeExceededException(String message)
            : base(message)
        {

        }

        public MaxUploadSizeExceededException(String message, Exception innerException)
            : base(message, innerException)
        {

        }

        public MaxUploadSizeExceededException(Exception innerException)
            : base(ResourceMessage.GetMessage(typeof(MaxUploadSizeExceededException), 1), innerException)
        {

        }
    }
}
