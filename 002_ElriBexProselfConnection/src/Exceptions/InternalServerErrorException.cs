/*
 * WebDAV exception whose constructors without a message fall back to this type's resource message
 * 1, with or without an inner exception. The factory's 500 mapping returns a plain
 * WebDAVException, not this type.
 */
using System;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
    /// <summary>
    /// [500] サーバ内部でエラーが発生した際に発生する例外クラス
    /// </summary>
    public class InternalServerErrorException : WebDAVException
    {
        public InternalServerErrorException()
            : base(ResourceMessage.GetMessage(typeof(InternalServerErrorException), 1))
        {

        }

        public InternalServerErrorException(String message)
            : base(message)
        {

        }

        public InternalServerErrorException(String message, Exception innerException)
            : base(message, innerException)
        {

        }

        public InternalServerErrorException(Exception innerException)
            : base(ResourceMessage.GetMessage(typeof(InternalServerErrorException), 1), innerException)
        {

        }
    }
}
