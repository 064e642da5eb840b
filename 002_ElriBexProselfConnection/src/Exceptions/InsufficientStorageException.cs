/*
 * WebDAV exception for lack of storage space. Constructors called without a message use this
 * type's resource message 1. MaxUploadSizeExceededException derives from it, so a handler for this
 * type also catches that one.
 */
using System;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
    /// <summary>
    /// 保存容量不足の場合に発生する例外クラス
    /// </summary>
    public class InsufficientStorageException : WebDAVException
    {
        public InsufficientStorageException()
            : base(ResourceMessage.GetMessage(typeof(InsufficientStorageException), 1))
        {

        }

        public InsufficientStorageException(String message)
            : base(message)
        {

        }

        public InsufficientStorageException(String message, Exception innerException)
            : base(message, innerException)
        {

        }

        public InsufficientStorageException(Exception innerException)
            : base(ResourceMessage.GetMessage(typeof(InsufficientStorageException), 1), innerException)
        {

        }
    }
}
