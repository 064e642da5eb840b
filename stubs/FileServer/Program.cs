// Stand-in for the WebDAV storage server that ElriBex.Proself.Connection (WebDAVConnection and its
// transfer threads) talks to. It does the real work on a folder of this machine, as described in
// the README (its "Stand-ins" section): each user's home <folder>/<user> is served at /dav/<user>/, with Basic
// authentication, the server's X-NG extension headers and properties, locks, shares, read-only
// marks and versions (these last kept in memory for the process's life).
//
// Usage: mono FileServer.exe PORT FOLDER user:password [user:password ...] [--quota BYTES] [--refuse ext,ext]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace FileServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: FileServer.exe PORT FOLDER user:password [...] [--quota BYTES] [--refuse ext,ext]");
                return 2;
            }
            Store store = new Store(Path.GetFullPath(args[1]));
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "--quota" && i + 1 < args.Length)
                {
                    store.Quota = long.Parse(args[++i]);
                }
                else if (args[i] == "--refuse" && i + 1 < args.Length)
                {
                    foreach (string ext in args[++i].Split(','))
                    {
                        if (ext.Trim() != "")
                        {
                            store.Refused.Add(ext.Trim().TrimStart('.').ToLowerInvariant());
                        }
                    }
                }
                else
                {
                    int colon = args[i].IndexOf(':');
                    if (colon <= 0)
                    {
                        Console.Error.WriteLine("bad user argument: " + args[i]);
                        return 2;
                    }
                    store.Users[args[i].Substring(0, colon)] = args[i].Substring(colon + 1);
                }
            }
            Directory.CreateDirectory(store.Root);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Prefixes.Add("http://localhost:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("FileServer listening on 127.0.0.1:" + args[0] + ", folder " + store.Root);
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(delegate { new Exchange(store, context).Serve(); });
            }
            return 0;
        }
    }

    /// <summary>
    /// One request and its answer: authentication, path mapping and dispatch to the handlers
    /// (the partial class is split by area: FileHandlers.cs, PropHandlers.cs, LockHandlers.cs).
    /// </summary>
    public partial class Exchange
    {
        public const string DavNs = "DAV:";
        public const string NgNs = "http://www.elribex.co.jp/proself/";

        private readonly Store store;
        private readonly HttpListenerContext context;
        private readonly HttpListenerRequest req;
        private readonly HttpListenerResponse res;
        private string user;

        /// <summary>Decoded request path without trailing slash, e.g. /dav/alice/a b.txt</summary>
        private string key;

        public Exchange(Store store, HttpListenerContext context)
        {
            this.store = store;
            this.context = context;
            this.req = context.Request;
            this.res = context.Response;
        }

        public void Serve()
        {
            int status = 500;
            try
            {
                key = Store.Normalize(DecodePath(req.RawUrl));
                status = Dispatch();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    status = Send(500, null);
                }
                catch (Exception)
                {
                }
            }
            Console.WriteLine(req.HttpMethod + " " + req.RawUrl + " -> " + status);
            try
            {
                res.Close();
            }
            catch (Exception)
            {
            }
        }

        private int Dispatch()
        {
            if (req.HttpMethod == "OPTIONS")
            {
                Authenticate();
                return Options();
            }
            if (!Authenticate())
            {
                Drain();
                res.AddHeader("WWW-Authenticate", "Basic realm=\"FileServer\"");
                return Send(401, null);
            }
            if (req.HttpMethod == "POST")
            {
                return Post();
            }
            if (!store.IsOwnPath(user, key))
            {
                Drain();
                return Send(403, null);
            }
            lock (store)
            {
                switch (req.HttpMethod)
                {
                    case "PROPFIND": return PropFind();
                    case "PROPPATCH": return PropPatch();
                    case "ACL": return Acl();
                    case "REPORT": return Report();
                    case "MKCOL": return MkCol();
                    case "PUT": return Put();
                    case "GET": return Get(false);
                    case "HEAD": return Get(true);
                    case "DELETE": return Delete();
                    case "COPY": return CopyMove(false);
                    case "MOVE": return CopyMove(true);
                    case "LOCK": return Lock();
                    case "UNLOCK": return Unlock();
                }
            }
            Drain();
            return Send(405, null);
        }

        /// <summary>Basic authentication against the users given on the command line.</summary>
        private bool Authenticate()
        {
            string auth = req.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return false;
            }
            int colon = pair.IndexOf(':');
            string name = colon < 0 ? pair : pair.Substring(0, colon);
            string password = colon < 0 ? "" : pair.Substring(colon + 1);
            string expected;
            if (!store.Users.TryGetValue(name, out expected))
            {
                res.AddHeader("X-NG-Login-Failed-Reason", "unknown user");
                return false;
            }
            if (expected != password)
            {
                res.AddHeader("X-NG-Login-Failed-Reason", "wrong password");
                return false;
            }
            user = name;
            Directory.CreateDirectory(store.Physical("/dav/" + name));
            return true;
        }

        private int Options()
        {
            Drain();
            res.AddHeader("DAV", "1,2");
            res.AddHeader("Allow", "OPTIONS, GET, HEAD, POST, PUT, DELETE, PROPFIND, PROPPATCH, MKCOL, COPY, MOVE, LOCK, UNLOCK, REPORT, ACL");
            res.AddHeader("X-NG-Proself-Version", "5.0");
            res.AddHeader("X-NG-Proself-Enable", "w,u,wm,um");
            res.AddHeader("X-NG-Publicweb-Enable", "1");
            res.AddHeader("X-NG-Sendmail-Enable", "1");
            res.AddHeader("X-NG-Readonly-Enable", "1");
            res.AddHeader("X-NG-Host", HostPort());
            if (user != null)
            {
                res.AddHeader("X-NG-User", Uri.EscapeDataString(user));
            }
            res.AddHeader("X-NG-Platform", "u");
            return Send(200, null);
        }

        /// <summary>POST: answers the received form parameters as name=value lines.</summary>
        private int Post()
        {
            string body = ReadBodyText();
            StringBuilder lines = new StringBuilder();
            foreach (string pair in body.Split('&'))
            {
                if (pair != "")
                {
                    lines.Append(pair).Append("\n");
                }
            }
            res.ContentType = "text/plain; charset=utf-8";
            return Send(200, Encoding.UTF8.GetBytes(lines.ToString()));
        }

        // ---- helpers shared by the handlers ----

        private string HostPort()
        {
            string host = req.Headers["Host"];
            return string.IsNullOrEmpty(host) ? req.LocalEndPoint.ToString() : host;
        }

        /// <summary>Percent-decoded UTF-8 path of a request target or absolute URL, without query.</summary>
        public static string DecodePath(string target)
        {
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                int slash = target.IndexOf('/', target.IndexOf("//", StringComparison.Ordinal) + 2);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            int q = target.IndexOf('?');
            if (q >= 0)
            {
                target = target.Substring(0, q);
            }
            return Uri.UnescapeDataString(target);
        }

        /// <summary>Absolute href of a resource: UTF-8 percent-encoded segments, collections end in /.</summary>
        public static string Href(string key, bool collection)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string seg in key.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                sb.Append('/').Append(Uri.EscapeDataString(seg));
            }
            if (collection || sb.Length == 0)
            {
                sb.Append('/');
            }
            return sb.ToString();
        }

        /// <summary>First token of the Depth header ("0,0" gives "0"); absent gives the default.</summary>
        private string Depth(string absent)
        {
            string d = req.Headers["Depth"];
            if (string.IsNullOrEmpty(d))
            {
                return absent;
            }
            return d.Split(',')[0].Trim().ToLowerInvariant();
        }

        /// <summary>Lock tokens named in the If header, e.g. &lt;url&gt; (&lt;opaquelocktoken:x&gt;).</summary>
        private List<string> IfTokens()
        {
            List<string> tokens = new List<string>();
            string h = req.Headers["If"];
            if (h == null)
            {
                return tokens;
            }
            int pos = 0;
            while ((pos = h.IndexOf('(', pos)) >= 0)
            {
                int end = h.IndexOf(')', pos);
                if (end < 0)
                {
                    break;
                }
                foreach (string part in h.Substring(pos + 1, end - pos - 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (part.StartsWith("<", StringComparison.Ordinal) && part.EndsWith(">", StringComparison.Ordinal))
                    {
                        tokens.Add(part.Substring(1, part.Length - 2));
                    }
                }
                pos = end;
            }
            return tokens;
        }

        /// <summary>True when the resource is locked by a token not given in If.</summary>
        private bool LockedForUs(string k)
        {
            LockInfo l = store.FindLock(k);
            return l != null && !IfTokens().Contains(l.Token);
        }

        private bool HasHeader(string name)
        {
            return req.Headers[name] != null;
        }

        private byte[] ReadBody()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private string ReadBodyText()
        {
            return Encoding.UTF8.GetString(ReadBody());
        }

        /// <summary>The request body as XML, or null when it is not well-formed.</summary>
        private static XmlDocument ParseXml(string body)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(body);
            }
            catch (XmlException)
            {
                return null;
            }
            return doc;
        }

        /// <summary>Reads and drops the request body so that an early answer reaches the client.</summary>
        private void Drain()
        {
            try
            {
                byte[] buf = new byte[65536];
                while (req.InputStream.Read(buf, 0, buf.Length) > 0)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        private static readonly Dictionary<int, string> Reasons = new Dictionary<int, string>
        {
            { 200, "OK" }, { 201, "Created" }, { 204, "No Content" }, { 206, "Partial Content" },
            { 207, "Multi-Status" }, { 400, "Bad Request" }, { 401, "Unauthorized" }, { 403, "Forbidden" },
            { 404, "Not Found" }, { 405, "Method Not Allowed" }, { 409, "Conflict" },
            { 412, "Precondition Failed" }, { 416, "Requested Range Not Satisfiable" }, { 423, "Locked" },
            { 500, "Internal Server Error" }, { 507, "Insufficient Storage" },
        };

        public static string StatusLine(int status)
        {
            return "HTTP/1.1 " + status + " " + Reasons[status];
        }

        /// <summary>Sends the status and body (always with Content-Length) and returns the status.</summary>
        private int Send(int status, byte[] body)
        {
            res.StatusCode = status;
            res.StatusDescription = Reasons[status];
            res.KeepAlive = req.KeepAlive;
            // A HEAD answer always reports Content-Length 0, whereas HTTP lets it carry the length
            // that a GET would send.
            if (body == null || req.HttpMethod == "HEAD")
            {
                res.ContentLength64 = 0;
            }
            else
            {
                res.ContentLength64 = body.Length;
                res.OutputStream.Write(body, 0, body.Length);
            }
            return status;
        }

        private int SendXml(int status, string xml)
        {
            res.ContentType = "text/xml; charset=\"utf-8\"";
            return Send(status, Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + xml));
        }

        public static string Escape(string s)
        {
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        public static string Rfc1123(DateTime utc)
        {
            return utc.ToUniversalTime().ToString("r", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
