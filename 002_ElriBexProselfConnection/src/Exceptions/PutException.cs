/*
 * Reports "PUT" as its method. The URI-only constructor gives the runtime's default message, and
 * an HTTP status is captured only from a WebException inner exception.
 */
namespace ElriBex.Proself.Connection.Exceptions
{
    public class PutException : WebDAVMethodException
    {
        public override string Method
        {
            get
            {
                return "PUT";
            }
        }

        public PutException(string requestUri, string message, System.Exception innerException)
            : base(requestUri, message, innerException)
        {

        }

        public PutException(string requestUri, string message)
            : base(requestUri, message)
        {

        }

        public PutException(string requestUri)
            : base(requestUri)
        {

        }
    }
}
