/*
 * Common base for the connection exceptions here. Its three constructors pass message and inner
 * exception straight to System.Exception.
 */
using System;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
    public class WebDAVException : System.Exception
    {
        public WebDAVException(String message, Exception innerException)
            : base(message, innerException)
        {
        }


        public WebDAVException(String message)
            : base(message)
        {
        }


        public WebDAVException()
            : base()
        {
        }
    }
}
