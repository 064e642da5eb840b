using ElriBex.Common.Util;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
	/// <summary>
	/// Connection time out exception.
	/// </summary>
	public class ConnectionTimeOutException : ConnectFailureException
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ConnectionTimeOutException() : base(ResourceMessage.GetMessage(typeof(ConnectionTimeOutException), 1))
		{
		}
	}
}
