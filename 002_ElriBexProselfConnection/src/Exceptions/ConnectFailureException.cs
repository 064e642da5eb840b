using System;

using ElriBex.Common.Util;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
	/// <summary>
	/// Connect  exception.
	/// </summary>
	public class ConnectFailureException : WebDAVException
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ConnectFailureException() : base(ResourceMessage.GetMessage(typeof(ConnectFailureException), 1)) {

		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">Exception message.</param>
		public ConnectFailureException(string message) : base(message) {

		}

	}
}
