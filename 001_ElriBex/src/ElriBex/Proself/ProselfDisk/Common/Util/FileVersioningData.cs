/*
 * Turns a WebDAV multistatus reply listing a file's versions into FileVersioningData records. It
 * makes one record for each DAV: prop element that has children and carries a version-name. Each
 * record holds the version name, the size, the last-modified text converted by
 * WebDAVConnection.ConvertLastModified, and a path built from the base path and the version name.
 */
using System;
using System.Xml;
using System.Collections.Generic;


using log4net;
using static ElriBex.Proself.Constants;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Exceptions;
using ElriBex.Proself.Connection.Container;

namespace ElriBex.Proself.ProselfDisk.Common.Util {
	public class FileVersioningData
	{
		private string    versionName;
		public string VersionName {
			set{ versionName = value; }
			get { return versionName; }
		}

		private long    fileSize;
		public long FileSize {
			set{ fileSize = value; }
			get { return fileSize; }
		}

		private string lastmodified;
		public string Lastmodified {
			set{ lastmodified = value; }
			get { return lastmodified; }
		}

		private string    proselfPath;
		public string ProselfPath {
			set{ proselfPath = value; }
			get { return proselfPath; }
		}

		/// <summary>
		/// Props without version-name leave ProselfPath empty and are dropped. Example: base
		/// "/d/f.txt" with version "3" gives "/d/f.txt/.$3$". Size stays -1 when getcontentlength
		/// is absent, and a non-numeric length makes long.Parse throw out of the method.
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
