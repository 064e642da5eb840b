using System;

using ElriBex.Common.Util;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
	/// <summary>
	/// Connection aborted exception.
	/// </summary>
	public class ConnectionClosedException : RecoverableErrorException
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ConnectionClosedException() : base(ResourceMessage.GetMessage(typeof(ConnectionClosedException), 1)){

		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">Exception message</param>
		public ConnectionClosedException(String message) : base(message){

		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">Exception message</param>
		/// <param name="innerException">Wrapping Exception object</param>
		public ConnectionClosedException(String message, Exception innerException)
			: base(message, innerException) {

		}
	}
}
