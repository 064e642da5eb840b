// Part of the storage-server stand-in (see Program.cs): the folder on disk and the state kept in
// memory for the process's life (properties, locks, read-only marks, shares, versions, times).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FileServer
{
    public class LockInfo
    {
        public string Token;
        public string Owner;
        public string Scope;
        public DateTime Expires;
    }

    public class VersionInfo
    {
        public byte[] Body;
        public DateTime Modified;
    }

    public class ShareInfo
    {
        public string Address;
        public Dictionary<string, string> Props = new Dictionary<string, string>();
    }

    public class Store
    {
        public readonly string Root;
        public readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        public readonly HashSet<string> Refused = new HashSet<string>();
        /// <summary>Bytes each user may keep; -1 for no limit.</summary>
        public long Quota = -1;

        /// <summary>Dead properties per resource: "{namespace}name" to value.</summary>
        public readonly Dictionary<string, Dictionary<string, string>> Props = new Dictionary<string, Dictionary<string, string>>();
        public readonly Dictionary<string, LockInfo> Locks = new Dictionary<string, LockInfo>();
        public readonly HashSet<string> ReadOnly = new HashSet<string>();
        public readonly Dictionary<string, ShareInfo> Shares = new Dictionary<string, ShareInfo>();
        public readonly Dictionary<string, List<VersionInfo>> Versions = new Dictionary<string, List<VersionInfo>>();
        /// <summary>Creation and modification times given by PUT (UTC); they win over the disk's.</summary>
        public readonly Dictionary<string, DateTime> Created = new Dictionary<string, DateTime>();
        public readonly Dictionary<string, DateTime> Modified = new Dictionary<string, DateTime>();

        public Store(string root)
        {
            Root = root;
        }

        /// <summary>"/dav//a/b/" gives "/dav/a/b"; "." and ".." segments are dropped.</summary>
        public static string Normalize(string path)
        {
            string[] segs = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Where(s => s != "." && s != "..").ToArray();
            return "/" + string.Join("/", segs);
        }

        public static string Parent(string key)
        {
            int i = key.LastIndexOf('/');
            return i <= 0 ? "/" : key.Substring(0, i);
        }

        public static string Name(string key)
        {
            return key.Substring(key.LastIndexOf('/') + 1);
        }

        /// <summary>/dav/USER and below belong to USER.</summary>
        public bool IsOwnPath(string user, string key)
        {
            string home = "/dav/" + user;
            return key == home || key.StartsWith(home + "/", StringComparison.Ordinal);
        }

        /// <summary>/dav/alice/a/b.txt lives at ROOT/alice/a/b.txt.</summary>
        public string Physical(string key)
        {
            string rest = key.Length > 5 ? key.Substring(5) : "";
            return Path.Combine(Root, rest.Replace('/', Path.DirectorySeparatorChar));
        }

        public bool IsDir(string key)
        {
            return Directory.Exists(Physical(key));
        }

        public bool IsFile(string key)
        {
            return File.Exists(Physical(key));
        }

        public bool Exists(string key)
        {
            return IsDir(key) || IsFile(key);
        }

        /// <summary>Bytes in the user's home (file bodies on disk).</summary>
        public long Used(string user)
        {
            string home = Physical("/dav/" + user);
            if (!Directory.Exists(home))
            {
                return 0;
            }
            return new DirectoryInfo(home).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }

        public static string UserOf(string key)
        {
            string[] segs = key.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return segs.Length > 1 ? segs[1] : "";
        }

        public bool IsRefused(string key)
        {
            string ext = Path.GetExtension(Name(key)).TrimStart('.').ToLowerInvariant();
            return ext != "" && Refused.Contains(ext);
        }

        /// <summary>The lock on the resource, if any; an expired lock goes.</summary>
        public LockInfo FindLock(string key)
        {
            LockInfo l;
            if (Locks.TryGetValue(key, out l))
            {
                if (l.Expires > DateTime.UtcNow)
                {
                    return l;
                }
                Locks.Remove(key);
            }
            return null;
        }

        public DateTime CreatedUtc(string key)
        {
            DateTime t;
            if (Created.TryGetValue(key, out t))
            {
                return t;
            }
            string p = Physical(key);
            return IsDir(key) ? Directory.GetCreationTimeUtc(p) : File.GetCreationTimeUtc(p);
        }

        public DateTime ModifiedUtc(string key)
        {
            DateTime t;
            if (Modified.TryGetValue(key, out t))
            {
                return t;
            }
            string p = Physical(key);
            return IsDir(key) ? Directory.GetLastWriteTimeUtc(p) : File.GetLastWriteTimeUtc(p);
        }

        public Dictionary<string, string> DeadProps(string key)
        {
            Dictionary<string, string> d;
            if (!Props.TryGetValue(key, out d))
            {
                d = new Dictionary<string, string>();
                Props[key] = d;
            }
            return d;
        }

        /// <summary>Keys of the state held for the resource and everything below it.</summary>
        private IEnumerable<string> Below(IEnumerable<string> keys, string key)
        {
            return keys.Where(k => k == key || k.StartsWith(key + "/", StringComparison.Ordinal)).ToList();
        }

        /// <summary>Drops (move: false) or carries over (move: true) the memory state of a resource tree.</summary>
        public void ForgetOrMove(string from, string to, bool copyOnly)
        {
            MoveState(Props, from, to, copyOnly, v => new Dictionary<string, string>(v));
            MoveState(Created, from, to, copyOnly, v => v);
            MoveState(Modified, from, to, copyOnly, v => v);
            if (!copyOnly)
            {
                MoveState(Versions, from, to, false, v => v);
                MoveState(Locks, from, to, false, v => v);
                MoveState(Shares, from, to, false, v => v);
                foreach (string k in Below(ReadOnly, from))
                {
                    ReadOnly.Remove(k);
                    if (to != null)
                    {
                        ReadOnly.Add(to + k.Substring(from.Length));
                    }
                }
            }
        }

        private void MoveState<T>(Dictionary<string, T> dict, string from, string to, bool copyOnly, Func<T, T> clone)
        {
            foreach (string k in Below(dict.Keys, from))
            {
                T v = dict[k];
                if (!copyOnly)
                {
                    dict.Remove(k);
                }
                if (to != null)
                {
                    dict[to + k.Substring(from.Length)] = clone(v);
                }
            }
        }
    }
}
