/*
 * Lock exception whose Method reports "LOCK" through the base constructors. Its URI-only
 * constructor supplies this type's resource message 1 instead of LockException's default text.
 */
using System;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
	/// <summary>
	/// 取得したロック情報がNULLの場合にthrowします
	/// </summary>
	public class LockDiscoveryNullException : LockException
	{
		public LockDiscoveryNullException(string requestUri, string message, Exception innerException) :
			base(requestUri, message, innerException)
		{

		}

		public LockDiscoveryNullException(string requestUri, string message)
			: base(requestUri, message)
		{

		}

		public LockDiscoveryNullException(string requestUri)
			: base(requestUri, ResourceMessage.GetMessage(typeof(LockDiscoveryNullException), 1))
		{

		}
	}

}
