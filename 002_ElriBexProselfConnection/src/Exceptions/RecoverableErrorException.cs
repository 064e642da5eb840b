/*
 * WebDAV exception subtype that KeepAliveFailureException extends. Its constructors forward
 * message and inner exception unchanged.
 */
using System;

namespace ElriBex.Proself.Connection.Exceptions
{
	public class RecoverableErrorException : WebDAVException
	{
		public RecoverableErrorException()
			: base()
		{
		}

		public RecoverableErrorException(string message)
			: base(message)
		{
		}

		public RecoverableErrorException(string message, Exception innerException) 
			: base(message, innerException)
		{
		}
	}
}
