/*
 * Turns WebDAV status codes, given directly or found in a multistatus response body, into
 * exception objects. CreateFromMultiStatusXML extracts the numeric code and hands it to
 * CreateFromStatusCode.
 */
using System;
using System.Text;
using System.Xml;
using System.Net;
using System.IO;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
	public class WebDavExceptionFactory
	{
		/// <summary>
		/// Private, so callers use only the static members.
		/// </summary>
		private WebDavExceptionFactory()
		{

		}

        /// <summary>
        /// 403 and 404 keep the caller's message. Locked gives a LockException with an empty URI
        /// and its default text. 500 and insufficient storage ignore message and use resource text.
        /// Any other code returns a bare Exception with no message of its own.
        /// </summary>
        public static Exception CreateFromStatusCode(int status, string message)
        {
            switch (status)
            {
                case (int)HttpStatusCode.Forbidden:
                    return new WebDAVException(message);
                case (int)HttpStatusCode.NotFound:
                    return new WebDAVException(message);
                case (int)WebDAVConnection.WebDAVStatusCode.Locked:
                    return new LockException("");
                case (int)HttpStatusCode.InternalServerError:
                    return new WebDAVException(ResourceMessage.GetMessage(typeof(WebDavExceptionFactory), 1));
                case (int)WebDAVConnection.WebDAVStatusCode.InsufficientStorage:
                    return new InsufficientStorageException(ResourceMessage.GetMessage(typeof(WebDavExceptionFactory), 3));
                default:
                    return new Exception();
            }
        }

        public static Exception CreateFromStatusCode(HttpStatusCode status, string message) {
			return CreateFromStatusCode((int) status, message);
		}

        /// <summary>
        /// Returns null for any response that is not multistatus, without reading its body.
        /// </summary>
        public static Exception CreateFromMultiStatusXML(HttpWebResponse response)
        {
            if (response.StatusCode == (HttpStatusCode)WebDAVConnection.WebDAVStatusCode.MultiStatus)
            {
                Stream src = null;
                StreamReader reader = null;
                try
                {
                    src = response.GetResponseStream();
                    reader = new StreamReader(src, Encoding.UTF8);
                    string body = reader.ReadToEnd();
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(body);
                    XmlNodeList statusNodeList = xml.GetElementsByTagName("status", "DAV:");
                    if (statusNodeList.Count > 0)
                    {
                        // Uses the first DAV:status element, e.g. "HTTP/1.1 404 Not Found" splits
                        // into tokens whose second is "404", giving a WebDAVException whose
                        // message is the full status text.
                        string[] splitedStatusText = statusNodeList[0].InnerText.Split(new Char[] { ' ' });
                        try
                        {
                            // A missing or non-numeric second token is swallowed here, so the
                            // method falls through to return null.
                            return CreateFromStatusCode(int.Parse(splitedStatusText[1]), statusNodeList[0].InnerText);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors while reading the body or parsing the XML are wrapped and returned,
                    // not thrown.
                    return new WebDAVException("MultiStatusからErrorStatusの特定に失敗しました", e);
                }
                finally
                {
                    // Runs on every path, so the response stream is closed even after an early
                    // return.
                    if (reader != null) reader.Close();
                    if (src != null) src.Close();
                }
            }
            return null;
        }
    }
}
