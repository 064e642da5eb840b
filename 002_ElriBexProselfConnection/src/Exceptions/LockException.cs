/*
 * Lock failure whose method name is a field: every constructor sets it to "LOCK", and SetMethod
 * can replace it. Method, and the error dialog built from it, therefore report whichever name was
 * set last.
 */
using System;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
	public class LockException: WebDAVMethodException
	{
		protected string method;

		public override string Method 
		{
			get
			{
				return method;
			}
		}

		public LockException(string requestUri, string message, Exception innerException)
			:base(requestUri, message, innerException)
		{
			this.method ="LOCK";
		}

		public LockException(string requestUri, string message) 
			:base(requestUri, message)
		{
			this.method = "LOCK";
		}

		public LockException(string requestUri)
			: base(requestUri, ResourceMessage.GetMessage(typeof(LockException), 1))
		{
			this.method = "LOCK";
		}


		public void SetMethod(String method)
		{
			this.method = method;
		}

	}

}
