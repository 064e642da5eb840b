/*
 * Method is fixed to "MKCOL". The URI-only constructor sets no message, so Message falls back to
 * the runtime's default exception text. StatusCode stays OK unless a WebException inner exception
 * supplies one.
 */
namespace ElriBex.Proself.Connection.Exceptions
{
    public class MkColException : WebDAVMethodException
    {
        public override string Method
        {
            get
            {
                return "MKCOL";
            }
        }

        public MkColException(string requestUri, string message, System.Exception innerException)
            : base(requestUri, message, innerException)
        {

        }

        public MkColException(string requestUri, string message)
            : base(requestUri, message)
        {

        }

        public MkColException(string requestUri)
            : base(requestUri)
        {

        }
    }
}
