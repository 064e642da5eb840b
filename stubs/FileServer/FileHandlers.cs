// Part of the storage-server stand-in (see Program.cs): MKCOL, PUT, GET, HEAD, DELETE, COPY, MOVE.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace FileServer
{
    public partial class Exchange
    {
        private int MkCol()
        {
            Drain();
            if (store.Exists(key))
            {
                return Send(405, null);
            }
            if (!store.IsDir(Store.Parent(key)))
            {
                return Send(409, null);
            }
            Directory.CreateDirectory(store.Physical(key));
            return Send(201, null);
        }

        private int Put()
        {
            string path = store.Physical(key);
            int refusal = 0;
            if (store.IsDir(key))
            {
                refusal = 405;
            }
            else if (!store.IsDir(Store.Parent(key)))
            {
                refusal = 409;
            }
            else if (LockedForUs(key))
            {
                refusal = 423;
            }
            else if (store.ReadOnly.Contains(key))
            {
                refusal = 403;
            }
            else if (store.IsRefused(key))
            {
                res.AddHeader("X-NG-REFUSAL-EXTENSION", Path.GetExtension(path).TrimStart('.'));
                refusal = 403;
            }
            if (refusal != 0)
            {
                Drain();
                return Send(refusal, null);
            }

            // Content-Range: bytes s-e/total (bytes 0--1/0 for an empty file); none = whole body.
            byte[] whole = null;
            long start = 0, end, total;
            Match range = Regex.Match(req.Headers["Content-Range"] ?? "", @"bytes\s+(\d+)-(-?\d+)/(\d+)");
            if (range.Success)
            {
                start = long.Parse(range.Groups[1].Value);
                end = long.Parse(range.Groups[2].Value);
                total = long.Parse(range.Groups[3].Value);
            }
            else
            {
                whole = ReadBody();
                total = whole.Length;
                end = total - 1;
            }
            bool existed = File.Exists(path);
            long current = existed ? new FileInfo(path).Length : 0;
            if (store.Quota >= 0 && store.Used(user) - current + total > store.Quota)
            {
                Drain();
                return Send(507, null);
            }
            if (existed && start == 0)
            {
                List<VersionInfo> versions;
                if (!store.Versions.TryGetValue(key, out versions))
                {
                    versions = new List<VersionInfo>();
                    store.Versions[key] = versions;
                }
                versions.Add(new VersionInfo { Body = File.ReadAllBytes(path), Modified = store.ModifiedUtc(key) });
            }
            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
            {
                if (start == 0)
                {
                    fs.SetLength(0);
                }
                fs.Seek(start, SeekOrigin.Begin);
                if (whole != null)
                {
                    fs.Write(whole, 0, whole.Length);
                }
                else
                {
                    long rest = end - start + 1;
                    byte[] buf = new byte[65536];
                    int n;
                    while (rest > 0 && (n = req.InputStream.Read(buf, 0, (int)Math.Min(buf.Length, rest))) > 0)
                    {
                        fs.Write(buf, 0, n);
                        rest -= n;
                    }
                    Drain();
                }
                if (end + 1 >= total)
                {
                    fs.SetLength(total);
                }
            }
            KeepTime(store.Created, "X-NG-CreationDate", !existed);
            KeepTime(store.Modified, "X-NG-LastModified", true);
            if (store.Modified.ContainsKey(key))
            {
                File.SetLastWriteTimeUtc(path, store.Modified[key]);
            }
            return Send(existed ? 204 : 201, null);
        }

        /// <summary>Keeps the time an X-NG header gives; without it, forgets a kept time when reset is set.</summary>
        private void KeepTime(Dictionary<string, DateTime> times, string header, bool reset)
        {
            DateTime t;
            if (DateTime.TryParseExact(req.Headers[header] ?? "", "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out t))
            {
                times[key] = t;
            }
            else if (reset)
            {
                times.Remove(key);
            }
        }

        /// <summary>GET and HEAD; FILE/.$N$ is version N of FILE; HEAD answers X-NG-Partial-MD5.</summary>
        private int Get(bool head)
        {
            Drain();
            byte[] body;
            DateTime modified, created;
            Match version = Regex.Match(Store.Name(key), @"^\.\$(\d+)\$$");
            List<VersionInfo> versions;
            int n = version.Success ? int.Parse(version.Groups[1].Value) : 0;
            if (version.Success && store.Versions.TryGetValue(Store.Parent(key), out versions) && n >= 1 && n <= versions.Count)
            {
                body = versions[n - 1].Body;
                modified = versions[n - 1].Modified;
                created = store.CreatedUtc(Store.Parent(key));
            }
            else if (store.IsFile(key))
            {
                body = File.ReadAllBytes(store.Physical(key));
                modified = store.ModifiedUtc(key);
                created = store.CreatedUtc(key);
            }
            else if (store.IsDir(key) && head)
            {
                return Send(200, null);
            }
            else
            {
                return Send(store.IsDir(key) ? 405 : 404, null);
            }
            res.AddHeader("Last-Modified", Rfc1123(modified));
            res.AddHeader("X-NG-CreationDate", Rfc1123(created));
            if (head)
            {
                Match md5 = Regex.Match(req.Headers["X-NG-Partial-MD5"] ?? "", @"bytes=(\d+)-(\d+)");
                if (md5.Success)
                {
                    long a = Math.Min(long.Parse(md5.Groups[1].Value), body.Length);
                    long b = Math.Min(long.Parse(md5.Groups[2].Value), body.Length - 1);
                    using (MD5 m = MD5.Create())
                    {
                        byte[] hash = m.ComputeHash(body, (int)a, (int)Math.Max(0, b - a + 1));
                        res.AddHeader("X-NG-Partial-MD5", string.Concat(hash.Select(x => x.ToString("x2"))));
                    }
                }
                return Send(200, null);
            }
            res.ContentType = "application/octet-stream";
            Match r = Regex.Match(req.Headers["Range"] ?? "", @"bytes=(\d*)-(\d*)");
            if (!r.Success || (r.Groups[1].Value == "" && r.Groups[2].Value == ""))
            {
                return Send(200, body);
            }
            long from, to;
            if (r.Groups[1].Value == "")
            {
                from = Math.Max(0, body.Length - long.Parse(r.Groups[2].Value));
                to = body.Length - 1;
            }
            else
            {
                from = long.Parse(r.Groups[1].Value);
                to = r.Groups[2].Value == "" ? body.Length - 1 : Math.Min(long.Parse(r.Groups[2].Value), body.Length - 1);
            }
            if (from >= body.Length || to < from)
            {
                res.AddHeader("Content-Range", "bytes */" + body.Length);
                return Send(416, null);
            }
            res.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + body.Length);
            byte[] part = new byte[to - from + 1];
            Array.Copy(body, from, part, 0, part.Length);
            return Send(206, part);
        }

        private int Delete()
        {
            Drain();
            if (!store.Exists(key))
            {
                return Send(404, null);
            }
            if (key == "/dav/" + user || store.ReadOnly.Contains(key))
            {
                return Send(403, null);
            }
            if (LockedBelow(key))
            {
                // a locked member of a folder fails the delete with 207, naming each locked member (RFC 4918 9.6.1)
                List<string> tokens = IfTokens();
                List<string> locked = store.Locks.Keys.Where(l => l.StartsWith(key + "/", StringComparison.Ordinal)
                    && store.FindLock(l) != null && !tokens.Contains(store.Locks[l].Token)).ToList();
                if (locked.Count == 0)
                {
                    return Send(423, null);
                }
                return SendXml(207, "<D:multistatus xmlns:D=\"DAV:\">" + string.Concat(locked.Select(l => "<D:response><D:href>"
                    + Href(l, store.IsDir(l)) + "</D:href><D:status>" + StatusLine(423) + "</D:status></D:response>")) + "</D:multistatus>");
            }
            Remove(key);
            return Send(204, null);
        }

        /// <summary>COPY (Depth infinity) and MOVE with Destination and Overwrite.</summary>
        private int CopyMove(bool move)
        {
            Drain();
            string destination = req.Headers["Destination"];
            if (string.IsNullOrEmpty(destination))
            {
                return Send(400, null);
            }
            string dest = Store.Normalize(DecodePath(destination));
            if (!store.IsOwnPath(user, dest) || dest == "/dav/" + user || dest == key)
            {
                return Send(403, null);
            }
            if (!store.Exists(key))
            {
                return Send(404, null);
            }
            if (dest.StartsWith(key + "/", StringComparison.Ordinal) || !store.IsDir(Store.Parent(dest)))
            {
                return Send(409, null);
            }
            if (move && store.ReadOnly.Contains(key))
            {
                return Send(403, null);
            }
            if ((move && LockedBelow(key)) || LockedBelow(dest))
            {
                return Send(423, null);
            }
            bool existed = store.Exists(dest);
            if (!move && store.Quota >= 0 && store.Used(user) - Size(dest) + Size(key) > store.Quota)
            {
                return Send(507, null);
            }
            if (existed)
            {
                if ((req.Headers["Overwrite"] ?? "T").Trim().ToUpperInvariant() == "F")
                {
                    return Send(412, null);
                }
                if (store.ReadOnly.Contains(dest))
                {
                    return Send(403, null);
                }
                Remove(dest);
            }
            string from = store.Physical(key), to = store.Physical(dest);
            if (store.IsDir(key))
            {
                if (move)
                {
                    Directory.Move(from, to);
                }
                else
                {
                    CopyTree(from, to);
                }
            }
            else if (move)
            {
                File.Move(from, to);
            }
            else
            {
                File.Copy(from, to);
            }
            store.ForgetOrMove(key, dest, !move);
            return Send(existed ? 204 : 201, null);
        }

        /// <summary>Bytes of a file or of all files below a folder; 0 when missing.</summary>
        private long Size(string k)
        {
            string p = store.Physical(k);
            if (store.IsDir(k))
            {
                return new DirectoryInfo(p).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            }
            return store.IsFile(k) ? new FileInfo(p).Length : 0;
        }

        private static void CopyTree(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
            {
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            }
            foreach (string d in Directory.GetDirectories(from))
            {
                CopyTree(d, Path.Combine(to, Path.GetFileName(d)));
            }
        }

        /// <summary>True when the resource or anything below it is locked by a token not given in If.</summary>
        private bool LockedBelow(string k)
        {
            List<string> tokens = IfTokens();
            return store.Locks.Keys.ToList().Any(l => (l == k || l.StartsWith(k + "/", StringComparison.Ordinal))
                && store.FindLock(l) != null && !tokens.Contains(store.Locks[l].Token));
        }

        private void Remove(string k)
        {
            if (store.IsDir(k))
            {
                Directory.Delete(store.Physical(k), true);
            }
            else
            {
                File.Delete(store.Physical(k));
            }
            store.ForgetOrMove(k, null, false);
        }
    }
}
