/*
 * Carries web-publishing settings for a resource as plain settable properties, plus helpers that
 * name the WebDAV properties involved. GetPropertys and GetNamespaces return parallel arrays, with
 * a property name and its namespace at the same index, for building a property request.
 * CreateFromStream reads back only address, expiry, folder type and publish mode from a response.
 * Every other property keeps its initial value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Collections;

namespace ElriBex.Proself.Connection.Container
{
	/// <summary>
	/// クライアントから送信するWebPubパラメータ保持クラス
	/// </summary>
	public class WebPublicParameter
	{
		/// <summary>
		/// Stays MinValue until set, and is only meaningful when isExpire is true, since parsing a
		/// valid date sets both together.
		/// </summary>
		protected DateTime expire = DateTime.MinValue;
		protected bool isExpire;
		protected string comment = "";
		protected string publicAddress = "";
		protected bool afterSendMail;
		protected int downloadCount;
		protected string password = "";
		protected string foldertype = "";
		protected bool uploadFileNotVisible;
		protected bool subFolderNotVisible;
		/// <summary>
		/// Starts as an empty list rather than null, so a new instance can be added to directly.
		/// </summary>
		protected List<string> mailAuthMailAddressList = new List<string>();
		protected bool mailAuthAnonymous;
		protected bool isWebDelivery;


		public bool UploadFileNotVisible
		{
			set
			{
				this.uploadFileNotVisible = value;
			}
			get
			{
				return this.uploadFileNotVisible;
			}
		}

		public bool SubFolderNotVisible
		{
			set
			{
				this.subFolderNotVisible = value;
			}
			get
			{
				return this.subFolderNotVisible;
			}
		}

		public string Password
		{
			set
			{
				this.password = value;
			}
			get
			{
				return this.password;
			}
		}

		public bool IsExpire
		{
			set
			{
				this.isExpire = value;
			}
			get
			{
				return this.isExpire;
			}
		}

		public string PublicAddress
		{
			set
			{
				this.publicAddress = value;
			}
			get
			{
				return this.publicAddress;
			}
		}

		public int DownloadCount
		{
			set
			{
				this.downloadCount = value;
			}
			get
			{
				return this.downloadCount;
			}
		}

		public bool AfterSendMail
		{
			set
			{
				this.afterSendMail = value;
			}
			get
			{
				return this.afterSendMail;
			}
		}

		public string Comment
		{
			set
			{
				this.comment = value;
			}
			get
			{
				return this.comment;
			}
		}

		public DateTime Expire
		{
			set
			{
				this.expire = value;
			}
			get
			{
				return this.expire;
			}
		}

		public string FolderType
		{
			set
			{
				this.foldertype = value;
			}
			get
			{
				return this.foldertype;
			}
		}

		public List<string> MailAuthMailAddressList
		{
			set
			{
				this.mailAuthMailAddressList = value;
			}
			get
			{
				return this.mailAuthMailAddressList;
			}
		}

		public bool MailAuthAnonymous
		{
			set
			{
				this.mailAuthAnonymous = value;
			}
			get
			{
				return this.mailAuthAnonymous;
			}
		}

	    public bool IsWebDelivery
	    {
	        set
	        {
	            this.isWebDelivery = value;
	        }
	        get
	        {
	            return this.isWebDelivery;
	        }
	    }

		/// <summary>
		/// Only "password" gets the first namespace; every other name, including unknown ones, gets
		/// the second.
		/// </summary>
		public static string GetXmlNamespace(string propName)
		{
			if (propName == "password")
			{
				return "http://jakarta.apache.org/slide/";
			}
			return "http://www.elribex.co.jp/proself/";
		}

		/// <summary>
		/// Builds a new array of thirteen names on each call, so a caller may change its copy
		/// freely.
		/// </summary>
		public static string[] GetPropertys()
		{
			return new string[]{
                        "publicaddress",
						"publiccomment",
						"deleteafterdownload",
						"publicexpire",
						"publicexpireid",
						"publicfilenotvisible",
						"publicsubfoldernotvisible",
						"password",
                        "publicmode",
						"sendmailafterdownload",
						"_updateflg",
						"public_mailauth_webpub_use",
                        "foldertype"
                    };
		}

		/// <summary>
		/// Keeps GetPropertys order, e.g. index 7 ("password") gets the password namespace and the
		/// other twelve entries get the default one.
		/// </summary>
		public static string[] GetNamespaces()
		{
			ArrayList al = new ArrayList();
			foreach (string str in WebPublicParameter.GetPropertys())
			{
				al.Add(WebPublicParameter.GetXmlNamespace(str));

			}
			return (string[])al.ToArray(typeof(string));
		}

        /// <summary>
        /// Closes s in every case, including when Load throws, and a malformed document passes the
        /// exception on. Returns null when no DAV:prop element exists, and reads only the first
        /// one.
        /// </summary>
        public static WebPublicParameter CreateFromStream(Stream s)
        {
            try {
                WebPublicParameter wp = new WebPublicParameter();
                XmlDocument xml = new XmlDocument();
                xml.Load(s);
                s.Close();
                XmlNodeList xnl = xml.GetElementsByTagName("prop", "DAV:");
                if (xnl == null || xnl.Count < 1)
                {
                    return null;
                }

                foreach (XmlNode node in xnl[0].ChildNodes)
                {
                    switch (node.LocalName)
                    {
                        case "publicaddress":
                            wp.PublicAddress = node.InnerText;
                            break;
                        case "publicexpire":
                            // A parsable date sets Expire and IsExpire. Any parse failure,
                            // including an empty element, clears IsExpire and leaves Expire at its
                            // earlier value (MinValue for a new instance).
                            try {
                                wp.Expire = DateTime.Parse(node.InnerText);
                                wp.IsExpire = true;
                            }
                            catch {
                                wp.IsExpire = false;
                            }
                            break;
                        case "foldertype":
                            wp.FolderType = node.InnerText;
                            break;
                        case "publicmode":
                            // The text is lower-cased before the ordinal compare, so "Upload" or
                            // "UPLOAD" also select web delivery; any other mode gives false.
                            if (node.InnerText.ToLower().Equals("upload", StringComparison.Ordinal))
                                wp.IsWebDelivery = true;
                            else
                                wp.IsWebDelivery = false;
                            break;
                    }
                }

                return wp;
            }
            finally {
                if (s != null) s.Close();
            }
		}
	}
}
