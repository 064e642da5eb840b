/*
 * WebDAV exception. Constructors without a message use this type's resource message 1, and the
 * others pass the caller's message and inner exception through.
 */
using System;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
    public class VirusFoundException : WebDAVException
    {
        public VirusFoundException()
            : base(ResourceMessage.GetMessage(typeof(VirusFoundException), 1))
        {

        }

        public VirusFoundException(String message)
            : base(message)
        {

        }

        public VirusFoundException(String message, Exception innerException)
            : base(message, innerException)
        {

        }

        public VirusFoundException(Exception innerException)
            : base(ResourceMessage.GetMessage(typeof(VirusFoundException), 1), innerException)
        {

        }
    }
}
