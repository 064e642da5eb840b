// Part of the storage-server stand-in (see Program.cs): PROPFIND, PROPPATCH (with public shares
// and file expiry), ACL (read-only marks) and REPORT (version tree).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace FileServer
{
    public partial class Exchange
    {
        /// <summary>The server's own publishing settings, given by X-NG-QUERY-DEFAULT-PROP.</summary>
        private static readonly string[][] ServerDefaults =
        {
            new[] { "system_default_deleteafterdownloadflg", "0" },
            new[] { "system_default_deleteafterdownload", "3" },
            new[] { "system_default_webpubexpireflg", "1" },
            new[] { "system_default_webpubexpiredays", "7" },
            new[] { "system_default_usewebpubpassword", "0" },
            new[] { "system_default_sendmailafterdownload", "0" },
            new[] { "system_default_public_mailauth_webpub_use", "0" },
            new[] { "system_default_public_mailauth_webpub_onymous", "0" },
            new[] { "system_deleteafterdownload", "0" },
            new[] { "system_publicexpire", "0" },
            new[] { "system_webpubexpiredays", "30" },
            new[] { "system_usewebpubpassword", "0" },
            new[] { "system_webpubpassword_hidden", "0" },
            new[] { "system_sendmailafterdownload", "0" },
            new[] { "system_webpubsubfoldernotvisible", "0" },
            new[] { "system_default_webpubsubfoldernotvisible", "0" },
            new[] { "system_deliveryfilenotvisible", "0" },
            new[] { "system_default_deliveryfilenotvisible", "0" },
        };

        private int PropFind()
        {
            string body = ReadBodyText();
            if (!store.Exists(key))
            {
                return Send(404, null);
            }
            // Named props as "{ns}name"; null = allprop (also for an empty body).
            HashSet<string> wanted = null;
            if (body.Trim() != "")
            {
                XmlDocument doc = ParseXml(body);
                if (doc == null)
                {
                    return Send(400, null);
                }
                XmlNodeList props = doc.GetElementsByTagName("prop", DavNs);
                if (props.Count > 0)
                {
                    wanted = new HashSet<string>();
                    foreach (XmlNode n in props[0].ChildNodes)
                    {
                        if (n.NodeType == XmlNodeType.Element)
                        {
                            wanted.Add("{" + n.NamespaceURI + "}" + n.LocalName);
                        }
                    }
                }
            }
            if (HasHeader("X-NG-CHECK-WRITABLE"))
            {
                res.AddHeader("X-NG-CHECK-WRITABLE", store.ReadOnly.Contains(key) || LockedForUs(key) ? "false" : "true");
            }
            if (HasHeader("X-NG-GET-QUOTA"))
            {
                res.AddHeader("X-NG-GET-QUOTA", store.Used(user) + "/" + store.Quota);
            }
            long asked;
            if (long.TryParse(req.Headers["X-NG-QUERY-UPLOAD-V2"], out asked))
            {
                res.AddHeader("X-NG-QUERY-UPLOAD", store.Quota >= 0 && store.Used(user) + asked > store.Quota ? "false" : "true");
            }

            List<string> keys = new List<string> { key };
            // Any Depth other than "0", including "infinity", lists only the direct children here,
            // whereas a WebDAV Depth of infinity reports the whole subtree.
            if (store.IsDir(key) && Depth("0") != "0")
            {
                string dir = store.Physical(key);
                keys.AddRange(Directory.GetDirectories(dir).Concat(Directory.GetFiles(dir))
                    .Select(p => key + "/" + Path.GetFileName(p)).OrderBy(k => k, StringComparer.Ordinal));
            }
            StringBuilder xml = new StringBuilder("<D:multistatus xmlns:D=\"DAV:\" xmlns:P=\"" + NgNs + "\">");
            bool first = true;
            foreach (string k in keys)
            {
                StringBuilder found = new StringBuilder();
                foreach (string[] p in LiveAndDeadProps(k))
                {
                    // Named properties that the resource lacks are simply left out, and only one
                    // propstat with status 200 is sent, whereas WebDAV reports such properties in
                    // a second propstat with status 404.
                    if (wanted == null || wanted.Contains("{" + p[0] + "}" + p[1]))
                    {
                        found.Append(Element(p[0], p[1], p[2]));
                    }
                }
                if (first && HasHeader("X-NG-QUERY-DEFAULT-PROP"))
                {
                    foreach (string[] d in ServerDefaults)
                    {
                        found.Append(Element(NgNs, d[0], d[1]));
                    }
                }
                first = false;
                xml.Append("<D:response><D:href>").Append(Href(k, store.IsDir(k))).Append("</D:href>");
                xml.Append("<D:propstat><D:prop>").Append(found).Append("</D:prop><D:status>").Append(StatusLine(200));
                xml.Append("</D:status></D:propstat></D:response>");
            }
            xml.Append("</D:multistatus>");
            return SendXml(207, xml.ToString());
        }

        /// <summary>Every property of a resource as {namespace, name, inner XML}.</summary>
        private List<string[]> LiveAndDeadProps(string k)
        {
            bool dir = store.IsDir(k);
            string path = store.Physical(k);
            List<string[]> props = new List<string[]>();
            props.Add(new[] { DavNs, "resourcetype", dir ? "<D:collection/>" : "" });
            props.Add(new[] { DavNs, "displayname", Escape(Store.Name(k)) });
            props.Add(new[] { DavNs, "creationdate", store.CreatedUtc(k).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'") });
            props.Add(new[] { DavNs, "getlastmodified", Rfc1123(store.ModifiedUtc(k)) });
            LockInfo l = store.FindLock(k);
            props.Add(new[] { DavNs, "lockdiscovery", l == null ? "" : ActiveLock(l) });
            props.Add(new[] { NgNs, "readonly", l != null ? "2" : store.ReadOnly.Contains(k) ? "1" : "0" });
            if (dir)
            {
                props.Add(new[] { NgNs, "foldertype", "" });
            }
            else
            {
                props.Add(new[] { DavNs, "getcontentlength", new FileInfo(path).Length.ToString() });
                props.Add(new[] { DavNs, "getcontenttype", "application/octet-stream" });
                using (MD5 md5 = MD5.Create())
                {
                    props.Add(new[] { NgNs, "MD5", string.Concat(md5.ComputeHash(File.ReadAllBytes(path)).Select(b => b.ToString("x2"))) });
                }
                List<VersionInfo> versions;
                if (store.Versions.TryGetValue(k, out versions) && versions.Count > 0)
                {
                    props.Add(new[] { DavNs, "checked-in", "<D:href>" + Href(k + "/.$" + versions.Count + "$", false) + "</D:href>" });
                }
            }
            ShareInfo share;
            if (store.Shares.TryGetValue(k, out share))
            {
                foreach (KeyValuePair<string, string> p in share.Props)
                {
                    props.Add(new[] { NgNs, p.Key, Escape(p.Value) });
                }
            }
            Dictionary<string, string> dead;
            if (store.Props.TryGetValue(k, out dead))
            {
                foreach (KeyValuePair<string, string> p in dead)
                {
                    int close = p.Key.IndexOf('}');
                    string ns = p.Key.Substring(1, close - 1), name = p.Key.Substring(close + 1);
                    if (!props.Any(x => x[0] == ns && x[1] == name))
                    {
                        props.Add(new[] { ns, name, Escape(p.Value) });
                    }
                }
            }
            return props;
        }

        private static string Element(string ns, string name, string inner)
        {
            string open = ns == DavNs ? "D:" + name : ns == NgNs ? "P:" + name : "X:" + name + " xmlns:X=\"" + Escape(ns) + "\"";
            string close = ns == DavNs ? "D:" + name : ns == NgNs ? "P:" + name : "X:" + name;
            return inner == "" ? "<" + open + "/>" : "<" + open + ">" + inner + "</" + close + ">";
        }

        /// <summary>PROPPATCH: set/remove dead props, or create/change/cancel a public share.</summary>
        private int PropPatch()
        {
            string body = ReadBodyText();
            if (!store.Exists(key))
            {
                return Send(404, null);
            }
            if (store.ReadOnly.Contains(key))
            {
                return Send(403, null);
            }
            if (LockedForUs(key))
            {
                return Send(423, null);
            }
            XmlDocument doc = ParseXml(body);
            if (doc == null)
            {
                return Send(400, null);
            }
            // In document order: {ns, name, value} to set, value null to remove.
            List<string[]> changes = new List<string[]>();
            foreach (XmlNode op in doc.DocumentElement.ChildNodes)
            {
                if (op.NamespaceURI != DavNs || (op.LocalName != "set" && op.LocalName != "remove"))
                {
                    continue;
                }
                foreach (XmlNode prop in op.ChildNodes)
                {
                    if (prop.LocalName != "prop")
                    {
                        continue;
                    }
                    foreach (XmlNode p in prop.ChildNodes)
                    {
                        if (p.NodeType == XmlNodeType.Element)
                        {
                            // Only the text of a set property is kept, so any child elements in
                            // its value are lost, whereas WebDAV keeps a dead property's XML
                            // content.
                            changes.Add(new[] { p.NamespaceURI, p.LocalName, op.LocalName == "set" ? p.InnerText : null });
                        }
                    }
                }
            }

            if (HasHeader("X-NG-CANCEL-PUBLIC"))
            {
                string[] address = changes.FirstOrDefault(c => c[1] == "publicaddress");
                ShareInfo share;
                if (address == null || !store.Shares.TryGetValue(key, out share) || share.Address != address[2])
                {
                    return Send(400, null);
                }
                store.Shares.Remove(key);
            }
            else if (HasHeader("X-NG-SET-PUBLIC") || HasHeader("X-NG-CHANGE-PUBLIC"))
            {
                ShareInfo old;
                store.Shares.TryGetValue(key, out old);
                ShareInfo share = new ShareInfo();
                share.Address = old != null && HasHeader("X-NG-CHANGE-PUBLIC") ? old.Address
                    : "http://" + HostPort() + "/public/" + Guid.NewGuid().ToString("N").Substring(0, 16);
                foreach (string[] c in changes.Where(c => c[2] != null))
                {
                    if (c[1] != "publicaddress" && c[1] != "publicaddress_updateflg" && c[1] != "password")
                    {
                        share.Props[c[1]] = c[2];
                    }
                }
                share.Props["publicaddress"] = share.Address;
                store.Shares[key] = share;
                res.AddHeader("X-NG-SET-PUBLIC", share.Address);
            }
            else
            {
                Dictionary<string, string> dead = store.DeadProps(key);
                foreach (string[] c in changes)
                {
                    if (c[2] == null)
                    {
                        dead.Remove("{" + c[0] + "}" + c[1]);
                    }
                    else
                    {
                        dead["{" + c[0] + "}" + c[1]] = c[2];
                    }
                }
            }
            StringBuilder xml = new StringBuilder("<D:multistatus xmlns:D=\"DAV:\" xmlns:P=\"" + NgNs + "\"><D:response><D:href>");
            xml.Append(Href(key, store.IsDir(key))).Append("</D:href><D:propstat><D:prop>");
            foreach (string[] c in changes)
            {
                xml.Append(Element(c[0], c[1], ""));
            }
            // Every listed property is answered 200 here, whereas WebDAV gives each property its
            // own status in a PROPPATCH and applies all of the changes or none of them.
            xml.Append("</D:prop><D:status>").Append(StatusLine(200)).Append("</D:status></D:propstat></D:response></D:multistatus>");
            return SendXml(207, xml.ToString());
        }

        /// <summary>ACL with X-NG-SET-READONLY / X-NG-CANCEL-READONLY sets or clears the read-only mark.</summary>
        private int Acl()
        {
            Drain();
            if (!store.Exists(key))
            {
                return Send(404, null);
            }
            if (LockedForUs(key))
            {
                return Send(423, null);
            }
            if (HasHeader("X-NG-SET-READONLY"))
            {
                store.ReadOnly.Add(key);
            }
            else if (HasHeader("X-NG-CANCEL-READONLY"))
            {
                store.ReadOnly.Remove(key);
            }
            else
            {
                return Send(400, null);
            }
            return Send(200, null);
        }

        /// <summary>REPORT version-tree: one response per kept version of the file.</summary>
        private int Report()
        {
            // The request body is discarded, so the report type and the properties it asks for are
            // ignored, whereas a WebDAV version-tree report returns the properties named in the
            // request.
            Drain();
            if (!store.Exists(key))
            {
                return Send(404, null);
            }
            StringBuilder xml = new StringBuilder("<D:multistatus xmlns:D=\"DAV:\">");
            List<VersionInfo> versions;
            if (store.Versions.TryGetValue(key, out versions))
            {
                for (int i = 0; i < versions.Count; i++)
                {
                    xml.Append("<D:response><D:href>").Append(Href(key + "/.$" + (i + 1) + "$", false)).Append("</D:href>");
                    xml.Append("<D:propstat><D:prop><D:version-name>").Append(i + 1).Append("</D:version-name>");
                    xml.Append("<D:getcontentlength>").Append(versions[i].Body.Length).Append("</D:getcontentlength>");
                    xml.Append("<D:getlastmodified>").Append(Rfc1123(versions[i].Modified)).Append("</D:getlastmodified>");
                    xml.Append("</D:prop><D:status>").Append(StatusLine(200)).Append("</D:status></D:propstat></D:response>");
                }
            }
            xml.Append("</D:multistatus>");
            return SendXml(207, xml.ToString());
        }
    }
}
