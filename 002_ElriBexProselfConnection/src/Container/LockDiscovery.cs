/*
 * Reads the lock details from a WebDAV lock response stream into read-only string properties.
 * CreateFromStream is the only way to fill them, and fields the response lacks stay null.
 */
using System.IO;
using System.Xml;

namespace ElriBex.Proself.Connection.Container
{
	public class LockDiscovery
	{
		protected string locktype;
		protected string lockscope;
		protected string depth;
		protected string owner;
		protected string timeout;
		protected string locktoken;

		public string LockType
		{
			get
			{
				return locktype;
			}
		}

		public string LockScope
		{
			get
			{
				return lockscope;
			}
		}

		public string Depth
		{
			get
			{
				return depth;
			}
		}

		public string Owner
		{
			get
			{
				return owner;
			}
		}

		public string TimeOut
		{
			get
			{
				return timeout;
			}
		}

		public string LockToken
		{
			get
			{
				return locktoken;
			}
		}

		/// <summary>
		/// Closes s whether or not Load succeeds, so the caller must not reuse it, and a malformed
		/// document passes the XmlException on. Returns null unless the document holds exactly one
		/// activelock in the DAV: namespace, searched at any depth.
		/// </summary>
		public static LockDiscovery CreateFromStream(Stream s)
		{
			LockDiscovery ld = new LockDiscovery();

			XmlDocument xml = new XmlDocument();
			try
			{
				xml.Load(s);
			}
			finally
			{
				s.Close();
			}

			XmlNodeList xnl = xml.GetElementsByTagName("activelock", "DAV:");
			if (xnl == null || xnl.Count != 1)
			{
				return null;
			}

			foreach(XmlNode node in xnl[0].ChildNodes)
			{
				switch(node.LocalName)
				{
					case "locktype":
						// Scope and type come from child element names, e.g.
						// <locktype><write/></locktype> yields "write"; depth, owner, timeout and
						// token keep their full inner text.
						ld.locktype = node.FirstChild.LocalName;
						break;
					case "lockscope":
						ld.lockscope = node.FirstChild.LocalName;
						break;
					case "depth":
						ld.depth = node.InnerText;
						break;
					case "owner":
						ld.owner = node.InnerText;
						break;
					case "timeout":
						ld.timeout = node.InnerText;
						break;
					case "locktoken":
						ld.locktoken = node.InnerText;
						break;
				}
			}
			return ld;
		}

	}
}
