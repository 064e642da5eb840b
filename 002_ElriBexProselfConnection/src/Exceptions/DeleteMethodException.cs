using System;

namespace ElriBex.Proself.Connection.Exceptions
{
	/// <summary>
	/// Exception in process of Deleting entry.
	/// See also: System.Net.WebRequest#Create(RequestUri)
	/// </summary>
	public class DeleteMethodException : WebDAVMethodException {

		/// <summary>
		/// The method name is fixed at DELETE whatever URI is given.
		/// </summary>
		public override string Method{
			get{
				return "DELETE";
			}
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="requestUri">Request URI.</param>
		/// <param name="message">Message.</param>
		/// <param name="innerException">Wrapping exceptoin object.</param>
		public DeleteMethodException(string requestUri, string message,
			Exception innerException): base(requestUri, message, innerException) {
			
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="requestUri">Request URI.</param>
		/// <param name="message">Message.</param>
		public DeleteMethodException(string requestUri, string message)
			: base(requestUri, message)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="requestUri">Request URI.</param>
		public DeleteMethodException(string requestUri)
			: base(requestUri)
		{
			
		}
	}
}
