/*
 * Abstract base for exceptions tied to one WebDAV request, recording the request URI and, when
 * available, the HTTP status. Subclasses supply the method name, and showErrorMessage combines
 * URI, method and message into an error dialog.
 */
using System;
using System.Net;
using System.Windows.Forms;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
	public abstract class WebDAVMethodException : WebDAVException
	{
        private readonly string requestUri;

        public abstract string Method
        {
            get;
        }

        public string RequestUri
        {
            get
            {
                return requestUri;
            }
        }

        /// <summary>
        /// Stays OK (200) unless the three-argument constructor finds an HTTP response in the inner
        /// exception, so OK here means no status was captured.
        /// </summary>
        private HttpStatusCode status = HttpStatusCode.OK;

        public HttpStatusCode StatusCode
        {
            get
            {
                return status;
            }
        }

        public WebDAVMethodException(string requestUri, string message, Exception innerException)
            : base(message, innerException)
        {
            // Only a WebException with ProtocolError status carries a response to read, e.g. a 404
            // reply sets StatusCode to NotFound. Other statuses, such as a timeout, leave OK. The
            // local status shadows the field, hence this.status.
            if (innerException is WebException)
            {
                HttpWebResponse resp;
                WebException exp = (WebException)innerException;
                WebExceptionStatus status = exp.Status;
                switch (status)
                {
                    case WebExceptionStatus.ProtocolError:
                        resp = (HttpWebResponse)exp.Response;
                        this.status = resp.StatusCode;
                        break;
                }
            }
            this.requestUri = requestUri;
        }

        public WebDAVMethodException(string requestUri, string message)
            : base(message)
        {
            this.requestUri = requestUri;
        }

        public WebDAVMethodException(string requestUri)
        {
            this.requestUri = requestUri;
        }

        /// <summary>
        /// Method is read at display time, so a name set through LockException.SetMethod shows in
        /// the dialog. Format arguments are RequestUri, Method and Message, in that order.
        /// </summary>
        public virtual void showErrorMessage()
        {
            MessageBox.Show(

                 string.Format(
                     ResourceMessage.GetMessage(typeof(WebDAVMethodException), 1),
                     RequestUri,
                     Method,
                     Message
                 ),
                 ResourceMessage.GetMessage(typeof(WebDAVMethodException), 2),
                 MessageBoxButtons.OK,
                 MessageBoxIcon.Error
            );
        }
    }
}
