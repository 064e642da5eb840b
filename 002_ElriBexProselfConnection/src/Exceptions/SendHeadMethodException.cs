/*
 * Reports "HEAD" as its method, whatever the class name suggests. The URI-only constructor leaves
 * Message at the runtime default, and only a WebException inner exception can set StatusCode.
 */
namespace ElriBex.Proself.Connection.Exceptions
{
    public class SendHeadMethodException : WebDAVMethodException
    {
        public override string Method
        {
            get
            {
                return "HEAD";
            }
        }

        public SendHeadMethodException(string requestUri, string message, System.Exception innerException)
            : base(requestUri, message, innerException)
        {

        }

        public SendHeadMethodException(string requestUri, string message)
            : base(requestUri, message)
        {

        }

        public SendHeadMethodException(string requestUri)
            : base(requestUri)
        {

        }
    }
}
