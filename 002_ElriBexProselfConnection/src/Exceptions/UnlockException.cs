/*
 * Reports "UNLOCK" as its method. Unlike most method exceptions here, its URI-only constructor
 * supplies a message, this type's resource message 1, instead of the runtime default.
 */
namespace ElriBex.Proself.Connection.Exceptions
{
    /// <summary>
    /// UNLOCK に失敗した際にthrowされる例外クラス
    /// </summary>
    public class UnlockException : WebDAVMethodException
    {
        public override string Method
        {
            get
            {
                return "UNLOCK";
            }
        }

        public UnlockException(string requestUri, string message, System.Exception innerException)
            : base(requestUri, message, innerException)
        {

        }

        public UnlockException(string requestUri, string message)
            : base(requestUri, message)
        {

        }

        public UnlockException(string requestUri)
            : base(requestUri, ElriBex.Common.Resource.ResourceMessage.GetMessage(typeof(UnlockException), 1))
        {

        }
    }
}
