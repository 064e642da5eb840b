// Part of the storage-server stand-in (see Program.cs): LOCK (new and refresh) and UNLOCK.
using System;
using System.Text.RegularExpressions;
using System.Xml;

namespace FileServer
{
    public partial class Exchange
    {
        private int Lock()
        {
            string body = ReadBodyText();
            if (!store.Exists(key))
            {
                // A LOCK on a missing path gives 404 here. RFC 4918 instead creates an empty
                // locked resource and answers 201.
                return Send(404, null);
            }
            Match seconds = Regex.Match(req.Headers["Timeout"] ?? "", @"Second-(\d+)", RegexOptions.IgnoreCase);
            DateTime expires = seconds.Success ? DateTime.UtcNow.AddSeconds(long.Parse(seconds.Groups[1].Value)) : DateTime.MaxValue;
            LockInfo l = store.FindLock(key);
            if (body.Trim() == "")
            {
                // Refresh of a lock named in If.
                if (l == null || !IfTokens().Contains(l.Token))
                {
                    return Send(412, null);
                }
                l.Expires = expires;
            }
            else
            {
                if (l != null)
                {
                    // Any existing lock refuses a new one, even when both are shared, though
                    // WebDAV lets shared locks coexist.
                    return Send(423, null);
                }
                XmlDocument doc = ParseXml(body);
                if (doc == null)
                {
                    return Send(400, null);
                }
                XmlNodeList owner = doc.GetElementsByTagName("owner", DavNs);
                l = new LockInfo
                {
                    Token = "opaquelocktoken:" + Guid.NewGuid().ToString("D"),
                    Owner = owner.Count > 0 ? owner[0].InnerText : "",
                    Scope = doc.GetElementsByTagName("shared", DavNs).Count > 0 ? "shared" : "exclusive",
                    Expires = expires,
                };
                store.Locks[key] = l;
            }
            res.AddHeader("Lock-Token", "<" + l.Token + ">");
            return SendXml(200, "<D:prop xmlns:D=\"DAV:\"><D:lockdiscovery>" + ActiveLock(l) + "</D:lockdiscovery></D:prop>");
        }

        private int Unlock()
        {
            Drain();
            string token = (req.Headers["Lock-Token"] ?? "").Trim().TrimStart('<').TrimEnd('>');
            LockInfo l = store.FindLock(key);
            if (l == null || l.Token != token)
            {
                return Send(409, null);
            }
            store.Locks.Remove(key);
            return Send(204, null);
        }

        private static string ActiveLock(LockInfo l)
        {
            string timeout = l.Expires == DateTime.MaxValue ? "Infinite"
                : "Second-" + (long)Math.Max(0, (l.Expires - DateTime.UtcNow).TotalSeconds);
            return "<D:activelock><D:locktype><D:write/></D:locktype><D:lockscope><D:" + l.Scope + "/></D:lockscope>"
                + "<D:depth>0</D:depth><D:owner>" + Escape(l.Owner) + "</D:owner><D:timeout>" + timeout + "</D:timeout>"
                + "<D:locktoken><D:href>" + l.Token + "</D:href></D:locktoken></D:activelock>";
        }
    }
}
