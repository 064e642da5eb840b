using System;
using System.Collections.Specialized;

namespace ElriBex.Proself.Connection.Exceptions
{
    /// <summary>
    /// Exception about can't create web request.
	/// See also: System.Net.WebRequest#Create(String)
    /// </summary>
    public class CreateConnectionFailException : WebDAVException {
        /// <summary>
        /// Request URI.
        /// </summary>
    	private readonly string requestUri;
    	public string RequestUri{
    		get{return requestUri;}
    	}

    	/// <summary>
    	/// Http Method.
    	/// </summary>
    	private readonly string method;
    	public string Method{
    		get{return method;}
    	}

    	/// <summary>
    	/// Xml Document.
    	/// </summary>
    	private readonly string xmlBody;
    	public string XmlBody{
    		get{return xmlBody;}
    	}

    	/// <summary>
    	/// Header list.
    	/// </summary>
    	private readonly NameValueCollection headers;
    	public NameValueCollection Headers{
    		get{return headers;}
    	}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="requestUri">Request URI.</param>
		/// <param name="method">Http Method.</param>
    	/// <param name="xmlBody">Xml Document.</param>
		/// <param name="headers">Header list.</param>
		public CreateConnectionFailException(string message, string requestUri,
    			string method, string xmlBody, NameValueCollection headers): base(message) {
			this.requestUri = requestUri;
			this.method = method;
			this.xmlBody = xmlBody;
			this.headers = headers;
    	}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="innerEx">Wrapping exceptoin object.</param>
		/// <param name="requestUri">Request URI.</param>
		/// <param name="method">Http Method.</param>
		/// <param name="xmlBody">Xml Document.</param>
		/// <param name="headers">Header list.</param>
    	public CreateConnectionFailException(string message, Exception innerEx, string requestUri,
    			string method, string xmlBody, NameValueCollection headers): base(message, innerEx) {
			this.requestUri = requestUri;
			this.method = method;
			this.xmlBody = xmlBody;
			this.headers = headers;
    	}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="requestUri">Request URI.</param>
		/// <param name="method">Http Method.</param>
		/// <param name="xmlBody">Xml Document.</param>
		/// <param name="headers">Header list.</param>
    	public CreateConnectionFailException(string requestUri, string method,
			string xmlBody, NameValueCollection headers) {
    		// This overload passes no message, so the base default message is used.
    		this.requestUri = requestUri;
    		this.method = method;
    		this.xmlBody = xmlBody;
    		this.headers = headers;
    	}
    }
}
