/*
 * WebDAV exception, not a RecoverableErrorException. Its constructors without a message use this
 * type's resource message 1, and the other two pass the caller's message and inner exception
 * through.
 */
using System;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
    /// <summary>
    /// 503 など、サービスが一時的に利用できない場合の例外クラス
    /// </summary>
    public class ServiceUnavailableException : WebDAVException
    {
        public ServiceUnavailableException()
            : base(ResourceMessage.GetMessage(typeof(ServiceUnavailableException), 1))
        {

        }

        public ServiceUnavailableException(String message)
            : base(message)
        {

        }

        public ServiceUnavailableException(String message, Exception innerException)
            : base(message, innerException)
        {

        }

        public ServiceUnavailableException(Exception innerException)
            : base(ResourceMessage.GetMessage(typeof(ServiceUnavailableException), 1), innerException)
        {

        }
    }
}
