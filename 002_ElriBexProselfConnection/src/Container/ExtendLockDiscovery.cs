/*
 * Parses a single WebDAV activelock element into a lock record that also carries file access and
 * share modes and an emptiness flag. CreateFromXmlNode fills the inherited fields by element local
 * name and marks the result non-empty. An instance built directly with new stays empty.
 */
using System.Xml;

namespace ElriBex.Proself.Connection.Container
{
	/// <summary>
	/// ProSelfLockDiscoveryの拡張仕様です
	/// </summary>
	public class ExtendLockDiscovery :LockDiscovery
	{
		/// <summary>
		/// CreateFromXmlNode reads neither mode from XML, so both stay None (0) until a caller sets
		/// them.
		/// </summary>
		protected LockFileAccess lockFileAccess;
		protected LockFileShare lockFileShare;

		public LockFileAccess LockFileAccess
		{
			set
			{
				this.lockFileAccess = value;
			}
			get
			{
				return this.lockFileAccess;
			}
		}

		public LockFileShare LockFileShare
		{
			set
			{
				this.lockFileShare = value;
			}
			get
			{
				return this.lockFileShare;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return this.empty;
			}
		}


        /// <summary>
        /// Requires parent to have exactly one child node, with local name activelock in any
        /// namespace; otherwise returns null. Child elements with other names are skipped.
        /// </summary>
        public static ExtendLockDiscovery CreateFromXmlNode(XmlNode parent)
        {
            XmlNodeList xnl = parent.ChildNodes;
            if (xnl == null || xnl.Count != 1)
            {
                return null;
            }
            XmlNode node = xnl[0];
            if (node.LocalName != "activelock")
            {
                return null;
            }
            ExtendLockDiscovery ld = new ExtendLockDiscovery();
            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.LocalName)
                {
                    case "locktype":
                        // locktype and lockscope take the local name of their first child node, so
                        // these elements must have a child, e.g.
                        // <lockscope><exclusive/></lockscope> gives "exclusive".
                        ld.locktype = n.FirstChild.LocalName;
                        break;
                    case "lockscope":
                        ld.lockscope = n.FirstChild.LocalName;
                        break;
                    case "depth":
                        ld.depth = n.InnerText;
                        break;
                    case "owner":
                        ld.owner = n.InnerText;
                        break;
                    case "timeout":
                        ld.timeout = n.InnerText;
                        break;
                    case "locktoken":
                        ld.locktoken = n.InnerText;
                        break;
                }
            }
            // Cleared only after every child has been read, so IsEmpty is false only for records
            // built here.
            ld.empty = false;
            return ld;
        }

		/// <summary>
		/// Starts true, so IsEmpty reports true for any instance not produced by CreateFromXmlNode.
		/// </summary>
		protected bool empty = true;
	}
}
