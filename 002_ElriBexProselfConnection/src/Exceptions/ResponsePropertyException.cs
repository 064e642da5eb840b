/*
 * Derives directly from System.Exception and keeps the request XML text passed in. The
 * one-argument constructor sets no message.
 */
using System;

namespace ElriBex.Proself.Connection.Exceptions
{
	public class ResponsePropertyException :Exception
	{
		private string requestXml = "";
		private string RequestXml
		{
			get
			{
				return this.requestXml;
			}
		}

		public ResponsePropertyException(string message, string requestXml_)
			:base(message)
		{
			this.requestXml = requestXml_;
		}

		public ResponsePropertyException(string requestXml_)
		{
			this.requestXml = requestXml_;
		}
	}

}
