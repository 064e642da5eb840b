/*
 * Models one server-side WebDAV resource for a Dokan file system: its path, size, dates, lock and
 * read-only state, web-publish address and extra server properties. CreateWebDAVItem asks the
 * connection for a fixed property list for one path and parses the reply in ParsePropertyXML.
 * CreateFromHash builds many resources from prop nodes already grouped by relative path.
 * FileInformation maps the stored state onto Dokan times and attributes. The Operate methods
 * change lock, read-only or publish state on the server through WebDAVConnection, update local
 * fields only after the server call returns, and retry while ConformConnectOnSSLWithError returns
 * true after a TrustFailureException.
 */
namespace ElriBex.Proself.ProselfDisk.Common{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.IO;
	using System.Net;
	using System.Xml;
	using System.Windows.Forms;

	using DokanNet;
	using log4net;

	using ElriBex.Common.Resource;
	using ElriBex.Proself.Connection;
	using static ElriBex.Proself.Constants;
	using ElriBex.Proself.Connection.Container;
	using ElriBex.Proself.Connection.Exceptions;
	using ElriBex.Proself.ProselfDisk.Common.Util;



	public class WebDAVResource {
		public enum DAVContentType {
			Directory,
			File
		};

		/// <summary>
		/// Used in the shown code only to log date parse errors in FileInformation.
		/// </summary>
		private log4net.ILog logger;

		/// <summary>
		/// A non-empty value adds "E" to GetColumnValue. Parsing stores it only when the encryptsha
		/// property has text.
		/// </summary>
		protected string    encryptsha = "";
		public string Encryptsha {
			set {this.encryptsha = value;}
			get {return this.encryptsha;}
		}

		/// <summary>
		/// True only when the suspend property is exactly "1". It adds "S" to GetColumnValue.
		/// </summary>
		private bool        isSuspend = false;
		public bool IsSuspend {
			set {this.isSuspend = value;}
			get {return this.isSuspend;}
		}

		/// <summary>
		/// Created from a non-empty lockdiscovery property. After parsing, the lockshare and
		/// lockaccess values are copied onto it.
		/// </summary>
		protected ExtendLockDiscovery lockDiscovery = null;

		private string      expire = "";
		public string Expire {
			set {this.expire = value;}
			get {return this.expire;}
		}

		private string      modificationUser = "";
		public string ModificationUser {
			set {this.modificationUser = value;}
			get {return this.modificationUser;}
		}

		/// <summary>
		/// Becomes FileInformation.Length and stays 0 until getcontentlength is parsed.
		/// </summary>
		private long       fileSize    = 0;

		/// <summary>
		/// Path below ServerRoot that starts with '/'. FileName and FullPath are derived from it.
		/// </summary>
		private string     relativePath = "";

		/// <summary>
		/// An empty value means not published. FileDeliveryOperate decides between publishing and
		/// cancelling by this value.
		/// </summary>
		private string     webPublicAddress = "";

		private string     folderType = "";

		private string     md5 = "";
		public string MD5 {
			set {this.md5 = value;}
			get {return this.md5;}
		}

		/// <summary>
		/// Raw host value from the server or connection. PublicHost turns it into a base address.
		/// </summary>
		private string publicHostFromServer = "";

		private string     creationUser = "";
		public string CreationUser {
			set {this.creationUser = value;}
			get {return this.creationUser;}
		}

		/// <summary>
		/// Set only when the checked-in property has text, so it stays null for resources without
		/// it.
		/// </summary>
		private VersionSet version = null;
		public VersionSet Version {
			set {version = value;}
			get {return version;}
		}

		/// <summary>
		/// Joins ServerRoot with RelativePath minus its leading slash, so ServerRoot must end with
		/// '/'. Example: root "R/" with "/a/b.txt" gives "R/a/b.txt". An empty RelativePath gives
		/// "".
		/// </summary>
		public string FullPath {
			get {
				if (string.IsNullOrEmpty (relativePath)) {
					return "";
				}
				if (relativePath.Length > 1) {
					return this.ServerRoot + relativePath.Substring (1);
				} else {
					// The root itself: serverRoot already ends with the slash.
					return this.ServerRoot;
				}
			}
		}

		private string serverRoot = "";
		public string ServerRoot {
			get { return serverRoot; }
			set { serverRoot = value; }
		}

		/// <summary>
		/// Defaults to File. It becomes Directory only when the first child of resourcetype is a
		/// collection element.
		/// </summary>
		private DAVContentType contentType = DAVContentType.File;
		public WebDAVResource.DAVContentType ContentType {
			get { return contentType; }
			set { contentType = value; }
		}

		private bool isWebDelivery = false;
		public bool IsWebDelivery {
			get { return isWebDelivery; }
			set { isWebDelivery = value; }
		}

		/// <summary>
		/// Set when the X-NG-CHECK-WRITABLE response header is exactly "false". It makes
		/// directories read-only in FileInformation.
		/// </summary>
		private bool serverFolderReadOnly = false;
		public bool ServerFolderReadOnly {
			get { return serverFolderReadOnly; }
			set { serverFolderReadOnly = value; }
		}

		/// <summary>
		/// Raw attribute bits stored on the server. Only its Hidden and System bits reach
		/// FileInformation.
		/// </summary>
		private FileAttributes attributes = FileAttributes.Normal;
		public FileAttributes Attributes {
			get { return attributes; }
			set { attributes = value; }
		}

		/// <summary>
		/// The readonly property is cast straight into this. FileLockOperate refuses to act on
		/// ReadOnly, and FileReadOnlyOperate refuses to act on Locked.
		/// </summary>
		private FileLockType lockType = FileLockType.None;
		public FileLockType LockType {
			get { return lockType; }
			set { lockType = value; }
		}

		public ExtendLockDiscovery LockDiscovery {
			get { return lockDiscovery; }
			set { lockDiscovery = value; }
		}

		/// <summary>
		/// Builds a fresh Dokan FileInformation on each read. The read-only flag comes from
		/// lockType or the directory rules, not from the stored attributes field.
		/// </summary>
		public FileInformation FileInformation {
			get {
				FileInformation finfo = new FileInformation ();
				finfo.Length        = fileSize;
				// Missing or unparsable dates fall back to the current time, so Dokan always gets
				// a value. Each parse failure is logged with the path and the raw text.
				if (string.IsNullOrEmpty (FileCreationDate)) {
					finfo.CreationTime  = DateTime.Now;
				} else {
					try {
						finfo.CreationTime = DateTime.Parse (FileCreationDate);
					} catch (FormatException e) {
						finfo.CreationTime = DateTime.Now;
						logger.Error ("FileInformation FileCreationDate Parse Error Name=[" + FullPath + 
							          "] Date=[" + FileCreationDate + "] " + e.Message);
					}
				}
				if (string.IsNullOrEmpty (FileLastModified)) {
					finfo.LastWriteTime = DateTime.Now;
					finfo.LastAccessTime = DateTime.Now;
				} else {
					try {
						finfo.LastWriteTime  = DateTime.Parse (FileLastModified);
						finfo.LastAccessTime = DateTime.Parse (FileLastModified);
					} catch (FormatException e) {
						finfo.LastWriteTime = DateTime.Now;
						finfo.LastAccessTime = DateTime.Now;
						logger.Error ("FileInformation FileLastModified Parse Error Name=[" + FullPath + 
							          "] Date=[" + FileLastModified + "] " +  e.Message);
					}
				}
				finfo.FileName      = FileName;
				// Directories are read-only when the name ends with the literal suffix below or
				// when the server reported the folder not writable. Files are read-only only when
				// lockType is ReadOnly.
				if (ContentType == DAVContentType.Directory) {
	                finfo.Attributes    = FileAttributes.Directory;
					if (FileName.EndsWith ("ごみ箱")) {
						finfo.Attributes |= FileAttributes.ReadOnly;
					}
					else if (serverFolderReadOnly) {
						finfo.Attributes |= FileAttributes.ReadOnly;
					}
				}
				else if (this.lockType == FileLockType.ReadOnly) {
					finfo.Attributes = FileAttributes.ReadOnly;
				} else {
					finfo.Attributes = FileAttributes.Normal;
				}
				// Hidden and System are taken from the stored bits. Normal is then cleared,
				// because Normal is only valid on its own.
				if ((attributes & FileAttributes.Hidden) != 0) {
					finfo.Attributes |= FileAttributes.Hidden;
					finfo.Attributes &= ~FileAttributes.Normal;
				}
				if ((attributes & FileAttributes.System) != 0) {
					finfo.Attributes |= FileAttributes.System;
					finfo.Attributes &= ~FileAttributes.Normal;
				}
				return finfo;
			}
		}

		public string RelativePath {
			get { return relativePath; }
			set { relativePath = value; }
		}

		private string fileCreationDate = "";
		public string FileCreationDate {
			get { return fileCreationDate; }
			set { fileCreationDate = value; }
		}

		private string fileLastModified = "";
		public string FileLastModified {
			get { return fileLastModified; }
			set { fileLastModified = value; }
		}

		public string FileName
		{
			// Example: "/a/b.txt" gives "b.txt". A path ending in '/' gives "".
			get { return Path.GetFileName(relativePath); }
		}

		public long FileSize
		{
			get { return fileSize; }
			set { fileSize = value; }
		}

		public string WebPublicAddress
		{
			set { this.webPublicAddress = value;}
			get { return this.webPublicAddress;}
		}

		public string FolderType
		{
			set { this.folderType = value;}
			get { return this.folderType;}
		}

		/// <summary>
		/// With no server value the result is ServerRoot. A value starting with http is used as is,
		/// with a trailing '/' added if it has none.
		/// </summary>
		public string PublicHost {
			get {
				String publicHostFromSVR = this.publicHostFromServer;

				if (string.IsNullOrEmpty (publicHostFromSVR)) {
					return ServerRoot;
				} 
				else if (publicHostFromSVR.ToLower ().StartsWith ("http")
				      || publicHostFromSVR.ToLower ().StartsWith ("https")) {
					// Set the public server address directly
					if (!publicHostFromSVR.EndsWith ("/")) {
						return publicHostFromSVR + "/";
					} 
					else {
						return publicHostFromSVR;
					}
				} 
				else {
					if(ServerRoot.StartsWith ("https")) {
						return "https://" + publicHostFromSVR;
					} 
					else {
						return "http://" + publicHostFromSVR;
					}
				}
			}
		}
			
		/// <summary>
		/// Write-only. PublicHost is the only reader of the stored value.
		/// </summary>
		public string PublicHostFromServer{
			set {this.publicHostFromServer = value;}
		}
		public WebDAVResource (log4net.ILog logger) {
			this.logger = logger;
		}

		/// <summary>
		/// Builds the status code as L or R for the lock type, then P if published, E if encrypted
		/// and S if suspended, always in that order. Example: a locked, published, suspended
		/// resource gives "LPS". No flags gives "".
		/// </summary>
		public string GetColumnValue ()
		{
			// determine ReadOnly,Locked and WebPublic
			string readonly_lock_public = "";
			if (lockType == FileLockType.Locked) {
				readonly_lock_public += "L";
			} else if (lockType == FileLockType.ReadOnly) {
				readonly_lock_public += "R";
			}

			if (!string.IsNullOrEmpty (this.WebPublicAddress)) {
				readonly_lock_public += "P";
			}

			if (!string.IsNullOrEmpty (this.encryptsha)) {
				readonly_lock_public += "E";
			}

			if (this.IsSuspend == true) {
				readonly_lock_public += "S";
			}

			return readonly_lock_public;
		}

		public void FileWebPublicCancel (WebDAVConnection con)
		{
			try {
				while (true) {
					try {
						// Asks the server for the current address instead of using
						// webPublicAddress. Nothing is cancelled when the server reports an empty
						// address.
						WebPublicParameter param = con.GetWebPublicParameter (FullPath);
						if (param.PublicAddress != "") {
							con.FileCancelWebPublic (FullPath, param.PublicAddress);
							this.webPublicAddress = "";
						}
						break;
					} catch ( TrustFailureException e) {
						if (!e.ConformConnectOnSSLWithError(this.FullPath, con.CertificatePolicy)){
							return;
						}
					}
				}
			} catch (Exception e) {
				// Any other error is shown in an error dialog, and the method returns normally.
				MessageBox.Show (e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Toggles publishing. It cancels and returns "" when an address is already known.
		/// Otherwise it publishes and returns the new address, or "" on refusal or error.
		/// </summary>
		public string FileDeliveryOperate (WebDAVConnection con, WebPublicParameter param, bool isChanged)
		{
			try {
				while (true) {
					try {
						// Its result is not used. An exception it throws ends the attempt before
						// any state changes.
						con.IsDAVServer (this.FullPath);
						// if exist key, cancel webpublic
						if ((this.webPublicAddress != null) && (this.webPublicAddress != "")) {
							con.FileCancelWebPublic (this.FullPath, this.webPublicAddress);
							this.webPublicAddress = "";
							return "";
						}

						// if file is something folder, popup dialog and return.
						if ((param.FolderType != "") || (this.FullPath == this.ServerRoot)) {
							// Resources with a folder type, and the server root itself, are
							// refused with a localized dialog from message ids 22 and 23.
							MessageBox.Show (ResourceMessage.GetMessage (typeof (WebDAVResource), 22), ResourceMessage.GetMessage (typeof (WebDAVResource), 23), MessageBoxButtons.OK, MessageBoxIcon.Error);
							return "";
						}

						// if file being WebPublic set key.
						this.webPublicAddress = con.FileSetWebPublic (this.FullPath, param, isChanged, true);
						// set again and get public address.
						param.PublicAddress = this.webPublicAddress;
						// When FileSetWebPublic returns no address, the address is read back from
						// the server. The field and param are then updated to the same value.
						if (param.PublicAddress == "") {
							this.webPublicAddress = (con.GetWebPublicParameter (FullPath)).PublicAddress;
							param.PublicAddress = this.webPublicAddress;
						}
						return this.webPublicAddress;
					} catch ( TrustFailureException e){
						if (!e.ConformConnectOnSSLWithError(this.FullPath, con.CertificatePolicy)){
							return "";
						}
					}
				}
			} catch (Exception e) {
				MessageBox.Show (e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return "";
			}
		}

		/// <summary>
		/// lockFlg true locks, false unlocks. The call is skipped when the resource is already in
		/// the requested state, or when it is ReadOnly, because read-only and locked states exclude
		/// each other.
		/// </summary>
		public void FileLockOperate (WebDAVConnection con, bool lockFlg)
		{
			if (lockFlg) {
				if (lockType == FileLockType.Locked) {
					return;
				}
			} else {
				if (lockType != FileLockType.Locked) {
					return;
				}
			}
			if (lockType == FileLockType.ReadOnly) {
				return;
			}
			try {
				while (true) {
					try {
						if (lockFlg) {
							con.FileLock (FullPath);
							// lockType changes only after the server call returns. A thrown error
							// leaves the local state as it was.
							lockType = FileLockType.Locked;
						} else {
							con.FileUnlock (FullPath);
							lockType = FileLockType.None;
						}
						break;
					}catch ( TrustFailureException e){
						if (!e.ConformConnectOnSSLWithError(this.FullPath, con.CertificatePolicy)){
							return;
						}
					}
				}
			} catch (WebDAVException e) {
				// Only WebDAVException is shown in a dialog here. Other exceptions propagate to
				// the caller.
				MessageBox.Show (e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
		}

		/// <summary>
		/// Toggle: None becomes read-only, ReadOnly becomes None, and Locked is left alone.
		/// </summary>
		public void FileReadOnlyOperate (WebDAVConnection con)
		{
			switch (lockType) {
				case FileLockType.None:
					FileReadOnlyOperate (con, true);
					break;
				case FileLockType.ReadOnly:
					FileReadOnlyOperate (con, false);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Mirrors FileLockOperate. It is a no-op if the state already matches or the resource is
		/// Locked, and lockType changes only after FileSetReadOnly returns.
		/// </summary>
		public void FileReadOnlyOperate (WebDAVConnection con, bool readonlyFlg)
		{
			if (readonlyFlg) {
				if (lockType == FileLockType.ReadOnly) {
					return;
				}
			} else {
				if (lockType != FileLockType.ReadOnly) {
					return;
				}
			}
			if (lockType == FileLockType.Locked) {
				return;
			}
			try {
				while(true) {
					try {
						con.FileSetReadOnly (FullPath, readonlyFlg);
						if (readonlyFlg) {
							lockType = FileLockType.ReadOnly;
						} else {
							lockType = FileLockType.None;
						}
						break;
					}catch ( TrustFailureException e){
						if (!e.ConformConnectOnSSLWithError(this.FullPath, con.CertificatePolicy)){
							return;
						}
					}
				}
			} catch (Exception e) {
				// Unlike FileLockOperate, every exception is caught and shown in a dialog.
				MessageBox.Show (e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
		}

		public void SetCreationDate (DateTime dt)
		{
			// Converts to UTC and uses the sortable pattern, giving the yyyy-MM-ddTHH:mm:ssZ form.
			fileCreationDate = dt.ToUniversalTime ().ToString ("s") + "Z";
		}

		public void SetLastModified (DateTime dt)
		{
			// Converts to UTC and uses the RFC 1123 pattern, which already ends in GMT.
			fileLastModified = dt.ToUniversalTime ().ToString ("r");
		}

		/// <summary>
		/// Fetches the properties of one path and returns a parsed resource. Exceptions from the
		/// request or the parse propagate after the stream and response are closed.
		/// </summary>
		public static WebDAVResource CreateWebDAVItem (WebDAVConnection con, string serverRoot, string fullpath, ILog logger)
		{
			HttpWebResponse response      = null;
			Stream          stream        = null;

			try {
				XmlDocument doc = new XmlDocument ();

				// Two parallel arrays: entry i of nameSpaces is the namespace of entry i of
				// propNames. All 20 slots are filled, some out of index order.
				string[] propNames = new string[20];
				string[] nameSpaces = new string[20];

				propNames [0] = "resourcetype";
				propNames [1] = "creationdate";
				propNames [2] = "getlastmodified";
				propNames [3] = "getcontentlength";
				propNames [4] = "creationuser";
				propNames [5] = "modificationuser";
				propNames [6] = "MD5";
				propNames [7] = "expire";
				propNames [8] = "readonly";
				propNames [9] = "publicaddress";
				propNames [10] = "publicmode";
				propNames [11] = "encryptsha";
				propNames [12] = "suspend";
				propNames [13] = "checked-in";

				nameSpaces [0] = "DAV:";
				nameSpaces [1] = "DAV:";
				nameSpaces [2] = "DAV:";
				nameSpaces [3] = "DAV:";
				nameSpaces [4] = "DAV:";
				nameSpaces [5] = "DAV:";
				nameSpaces [6] = "http://www.elribex.co.jp/proself/";
				nameSpaces [7] = "http://www.elribex.co.jp/proself/";
				nameSpaces [8] = "http://www.elribex.co.jp/proself/";
				nameSpaces [9] = "http://www.elribex.co.jp/proself/";
				nameSpaces [10] = "http://www.elribex.co.jp/proself/";
				nameSpaces [11] = "http://www.elribex.co.jp/proself/";
				nameSpaces [12] = "http://www.elribex.co.jp/proself/";
				nameSpaces [13] = "DAV:";

				//lockinfo
				propNames [16] = "lockdiscovery";
				propNames [17] = "lockshare";
				propNames [18] = "lockaccess";
				nameSpaces [16] = "DAV:";
				nameSpaces [17] = "http://www.elribex.co.jp/proself/";
				nameSpaces [18] = "http://www.elribex.co.jp/proself/";

				//file attributes
				propNames [14] = "proselfdisk-readonly";
				propNames [15] = "proselfdisk-attributes";
				nameSpaces [14] = "http://www.elribex.co.jp/proself/";
				nameSpaces [15] = "http://www.elribex.co.jp/proself/";

				//foldertype
				propNames [19] = "foldertype";
				nameSpaces [19] = "http://www.elribex.co.jp/proself/";

				NameValueCollection addHeaders = new NameValueCollection ();
				// Sent with an empty value. The server's answer in the same response header
				// decides ServerFolderReadOnly.
				addHeaders.Add("X-NG-CHECK-WRITABLE", "");

				// The replaced path is used both for the request and for RelativePath, so the
				// resource names the path the server actually saw.
				fullpath = con.ReplaceUserPath (fullpath);
				response = con.GetItemProperty (fullpath, propNames, nameSpaces, addHeaders);
				stream = response.GetResponseStream ();

				doc.Load (stream);

				WebDAVResource resource = WebDAVResource.ParsePropertyXML (doc, logger);
				string valWritableCheckHeader = response.Headers ["X-NG-CHECK-WRITABLE"];
				// Only the exact text "false" marks the folder read-only. A missing header or any
				// other value leaves it writable.
				if(valWritableCheckHeader != null && valWritableCheckHeader=="false")
				{
					resource.ServerFolderReadOnly = true;
				}
				resource.ServerRoot = serverRoot;
				resource.PublicHostFromServer = con.PublicHost;
				// Keeps the root's trailing slash as the leading slash. Example: root "R/" (length
				// 2) with full path "R/a.txt" gives "/a.txt", which FullPath rejoins to "R/a.txt".
				resource.RelativePath = fullpath.Substring (serverRoot.Length - 1);

				return resource;
			} finally {
				if (stream != null) {
					stream.Close ();
				}
				if (response != null) {
					response.Close ();
				}
			}
		}

		// private
		private static WebDAVResource ParsePropertyXML (XmlDocument xml, ILog logger) 
		{
			// Walks multistatus, response, propstat and prop, and fills one resource. Values from
			// several response elements all land on that same resource, and later ones overwrite
			// earlier ones.
			WebDAVResource resource = new WebDAVResource (logger);
			bool isDirectory = false;
			bool hasLockDiscovery = false;
			bool foundReadOnlyAttribute = false;
			LockFileAccess lockAccess = default (LockFileAccess);
			LockFileShare lockShare = default (LockFileShare);

			foreach (XmlNode multistatus in xml.ChildNodes) {
				if ((multistatus.HasChildNodes) && (multistatus.LocalName == "multistatus")) {
					foreach (XmlNode response in multistatus.ChildNodes) {
						if ((response.HasChildNodes) && (response.LocalName == "response")) {
							foreach (XmlNode propstat in response.ChildNodes) {
								if (propstat.LocalName == "propstat") {
									foreach (XmlNode prop in propstat.ChildNodes) {
										if ((prop.HasChildNodes) && (prop.LocalName == "prop")) {
											foreach (XmlNode item in prop.ChildNodes) {
												string localName = item.LocalName;
												switch (localName) {
													case "resourcetype":
														// Only the first child is checked. A collection
														// element in any other position leaves the resource
														// a file.
														if ((item.HasChildNodes) && (item.FirstChild.LocalName == "collection")) {
															isDirectory = true;
														}
														break;
													case "creationdate":
														resource.FileCreationDate = item.InnerText;
														break;
													case "getlastmodified":
														resource.FileLastModified = item.InnerText;
														break;
													case "getcontentlength":
														// A non-numeric length throws out of
														// ParsePropertyXML and then out of CreateWebDAVItem.
														resource.FileSize = long.Parse(item.InnerText);
														break;
													case "MD5":
														resource.MD5 = item.InnerText;
														break;
													case "creationuser":
														resource.CreationUser = item.InnerText;
														break;
													case "modificationuser":
														resource.ModificationUser = item.InnerText;
														break;
													case "readonly":
														try{
															// The number is cast straight into FileLockType.
															// Text that does not parse is ignored and leaves
															// lockType unchanged.
															int res = int.Parse(item.InnerText);
															resource.lockType = (FileLockType)res;
														}catch{
														}
														break;
													case "expire":
														resource.Expire = item.InnerText;
														break;
													case "publicaddress":
														resource.WebPublicAddress = item.InnerText;
														break;
													case "publicmode":
														if(item.InnerText=="upload"){
															resource.isWebDelivery = true;
														}
														break;
													case "encryptsha":
														if((item.InnerText != "") && item.InnerText != null){

															resource.Encryptsha = item.InnerText;
														}
														break;
													case "suspend":
														if((item.InnerText != "") && item.InnerText != null){

															resource.IsSuspend = (item.InnerText == "1")?true:false;
														}
														break;
													case "checked-in":
														if (!String.IsNullOrEmpty(item.InnerText)){
															resource.version = new VersionSet(item.InnerText);
														}
														break;
													case "proselfdisk-readonly":
														if((item.InnerText != "") && (item.InnerText != null)){
															foundReadOnlyAttribute = (item.InnerText == "1") ? true: false;
															if(foundReadOnlyAttribute){
																resource.Attributes |= FileAttributes.ReadOnly;
															}
														}
														break;
													case "proselfdisk-attributes":
														try{
															int res = int.Parse(item.InnerText);
															// Replaces every bit. ReadOnly is added back if
															// proselfdisk-readonly came first, and if it comes
															// later it ORs ReadOnly in. Either order ends with
															// ReadOnly set.
															resource.Attributes = (FileAttributes)res;
															if(foundReadOnlyAttribute){
																resource.Attributes |= FileAttributes.ReadOnly;
															}
														}catch{
														}
														break;
													case "lockdiscovery":
														if(!string.IsNullOrEmpty(item.InnerText)) {
															hasLockDiscovery = true;
															resource.lockDiscovery = ExtendLockDiscovery.CreateFromXmlNode(item);
														}
														break;
													case "lockshare":
														if(!string.IsNullOrEmpty(item.InnerText)) {
															int lockShareInt = 0;
															if (!int.TryParse (item.InnerText, out lockShareInt)) {
																// Text that does not parse moves on to the next
																// property and keeps the default share value.
																continue;
															}
															lockShare = (LockFileShare)lockShareInt;
														}
														break;
													case "lockaccess":
														if(!string.IsNullOrEmpty(item.InnerText)) {
															int lockAccessInt = 0;
															if (!int.TryParse (item.InnerText, out lockAccessInt)) {
																continue;
															}
															lockAccess = (LockFileAccess)lockAccessInt;
														}
														break;
													case "foldertype":
														if(!string.IsNullOrEmpty(item.InnerText)) {
															resource.FolderType = item.InnerText;
														}
														break;
													default:
														break;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			if (isDirectory) {
				resource.ContentType = DAVContentType.Directory;
			} else {
				resource.ContentType = DAVContentType.File;
			}
			// A Locked flag without lock details becomes None, so a resource is only reported
			// Locked when lockdiscovery was present.
			if (resource.lockType == FileLockType.Locked && !hasLockDiscovery) {
				resource.lockType = FileLockType.None;
			}
			// Share and access are applied after the loop, so their order relative to
			// lockdiscovery does not matter. Without lockdiscovery they are dropped.
			if(resource.lockDiscovery != null) {
				resource.lockDiscovery.LockFileShare = lockShare;
				resource.lockDiscovery.LockFileAccess = lockAccess;
			}
			return resource;
		}


		/// <summary>
		/// Builds one resource per hash key, with the key as RelativePath and the value as an
		/// XmlNode[] of prop nodes. The result order follows Hashtable key enumeration.
		/// </summary>
		public static WebDAVResource[] CreateFromHash (Hashtable hash, string serverRoot, string publicHostFromServer, ILog logger) {
			List<WebDAVResource> ret = new List<WebDAVResource> ();

			string[] keys = new string[hash.Count];
			// Keys are copied to an array before iterating.
			hash.Keys.CopyTo (keys, 0);
			foreach (string key in keys) {
				bool hasLockDiscovery = false;
				bool foundReadOnlyAttribute = false;
				LockFileAccess lockAccess = default (LockFileAccess);
				LockFileShare lockShare = default (LockFileShare);

				WebDAVResource resource = new WebDAVResource (logger);
				// The resource is added to the result before it is filled. An exception from a
				// parse below ends the whole call with no array returned.
				ret.Add (resource);
				resource.serverRoot = serverRoot;
		  		resource.PublicHostFromServer = publicHostFromServer;
				resource.relativePath = key;

				logger.Debug (key);

				foreach (XmlNode node in (XmlNode[]) hash [key]) {
					if ((node.LocalName == "prop") && node.HasChildNodes) {
						foreach (XmlNode item in node.ChildNodes) {
							string localName = item.LocalName;
							switch (localName) {
								case "creationdate":
									resource.FileCreationDate = item.InnerText;
									break;
								case "getlastmodified":
									resource.FileLastModified = item.InnerText;
									break;
								case "resourcetype":
									// Set on each resourcetype item, so the last one wins. Without
									// any, the resource stays a File.
									resource.ContentType = (item.HasChildNodes && (item.FirstChild.LocalName == "collection"))
										? DAVContentType.Directory : DAVContentType.File;
									break;
								case "getcontentlength":
									// Parsed as unsigned and then cast. A minus sign throws, and
									// values above long.MaxValue become negative.
									resource.FileSize = (long) ulong.Parse(item.InnerText);
									break;
								// Here an empty or unparsable value resets lockType to None
								// instead of leaving it unchanged.
								case "readonly":
									try{
										if(string.IsNullOrEmpty(item.InnerText)){
											resource.lockType = FileLockType.None;
										} else {
											int res = int.Parse (item.InnerText);
											resource.lockType = (FileLockType)res;
										}
									}catch{
										resource.lockType = FileLockType.None;
									}
									break;
								case "expire":
									if(!string.IsNullOrEmpty(item.InnerText)) {
										resource.expire = item.InnerText;
									}
									break;
								case "publicaddress":
									if((item.InnerText != "") && (item.InnerText != null)){
										resource.WebPublicAddress = item.InnerText;
									}
									break;
								case "publicmode":
									if(item.InnerText=="upload"){
										resource.isWebDelivery = true;
									}
									break;
								case "encryptsha":
									if((item.InnerText != "") && (item.InnerText != null)){
										resource.Encryptsha = item.InnerText;
									}
									break;
								case "suspend":
									if((item.InnerText != "") && (item.InnerText != null)){
										resource.IsSuspend = (item.InnerText == "1")?true:false;
									}
									break;
								case "MD5":
									if((item.InnerText != "") && (item.InnerText != null)){
										resource.md5 = item.InnerText;
									}
									break;
								case "checked-in":
									if(!string.IsNullOrEmpty(item.InnerText)) {
										resource.version = new VersionSet(item.InnerText);
									}
									break;
								case "proselfdisk-readonly":
									if((item.InnerText != "") && (item.InnerText != null)){
										foundReadOnlyAttribute = (item.InnerText == "1") ? true: false;
										if(foundReadOnlyAttribute){
											resource.Attributes |= FileAttributes.ReadOnly;
										}
									}
									break;
								case "proselfdisk-attributes":
									try{
										int res = int.Parse(item.InnerText);
										resource.Attributes = (FileAttributes)res;
										if(foundReadOnlyAttribute){
											resource.Attributes |= FileAttributes.ReadOnly;
										}
									}catch{
									}
									break;
								case "lockdiscovery":
									if(!string.IsNullOrEmpty(item.InnerText)) {
										hasLockDiscovery = true;
										resource.lockDiscovery = ExtendLockDiscovery.CreateFromXmlNode(item);
									}
									break;
								case "lockshare":
									if(!string.IsNullOrEmpty(item.InnerText)) {
										int lockShareInt = 0;
										if (!int.TryParse (item.InnerText, out lockShareInt)) {
											continue;
										}
										lockShare = (LockFileShare)lockShareInt;
									}
									break;
								case "lockaccess":
									if(!string.IsNullOrEmpty(item.InnerText)) {
										int lockAccessInt = 0;
										if (!int.TryParse (item.InnerText, out lockAccessInt)) {
											continue;
										}
										lockAccess = (LockFileAccess)lockAccessInt;
									}
									break;
								case "foldertype":
									if(!string.IsNullOrEmpty(item.InnerText)) {
										resource.FolderType = item.InnerText;
									}
									break;
								default:
									break;
							}
						}
					}
				}
				// Same rules as in ParsePropertyXML: Locked without lockdiscovery becomes None,
				// and share and access attach only when lock details exist.
				if (resource.lockType == FileLockType.Locked && !hasLockDiscovery) {
					resource.lockType = FileLockType.None;
				}
				if(resource.lockDiscovery != null) {
					resource.lockDiscovery.LockFileShare = lockShare;
					resource.lockDiscovery.LockFileAccess = lockAccess;
				}
			}

			return ret.ToArray ();
		}

		/// <summary>
		/// Builds a version record for each DAV: prop that has a version-name, with the path
		/// "base/.$name$". Size is -1 without getcontentlength, a bad length makes long.Parse
		/// throw, and props without a version name are skipped.
		/// </summary>
		public static List<FileVersioningData> CreateListFromXML (String baseProselfPath, XmlDocument doc)
		{
			List<FileVersioningData> result = new List<FileVersioningData> ();
			foreach (XmlNode node in doc.GetElementsByTagName("prop", "DAV:"))
			{
				if (node.HasChildNodes) {
					FileVersioningData fdata = new FileVersioningData ();

					string versionName = "";
					string lastModified = "";
					string proselfPath = "";
					long size = -1;
					foreach (XmlNode child in node.ChildNodes)
					{
						if (child.LocalName == "version-name") {
							versionName = child.InnerText;
							proselfPath = string.Format ("{0}/.${1}$", baseProselfPath, child.InnerText);
						}

						if (child.LocalName == "getcontentlength") {
							size = long.Parse (child.InnerText);
						}

						if (child.LocalName == "getlastmodified") {
							lastModified = WebDAVConnection.ConvertLastModified (child.InnerText);
						}
					}

					fdata.VersionName = versionName;
					fdata.Lastmodified = lastModified;
					fdata.FileSize = size;
					fdata.ProselfPath = proselfPath;

					if (!string.IsNullOrEmpty (fdata.ProselfPath)) {
						result.Add (fdata);
					}
				}
			}

			return result;
		}
	}
}
