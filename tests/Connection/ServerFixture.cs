using System;
using System.IO;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Log;

namespace ElriBex.Tests.Connection
{
    /// <summary>
    /// One storage-server stand-in per test class (quota 200000 bytes, "exe" refused), and
    /// connections set up as DAVSetting.GetServerRoot does: policy for the setting's address,
    /// credentials, IsDAVServer, then paths below the server root.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const long Quota = 200000;

        public readonly FileServerProcess Server = new FileServerProcess("--quota", Quota.ToString(), "--refuse", "exe");

        /// <summary>The setting's address, e.g. http://127.0.0.1:PORT/dav/${user}/</summary>
        public string FullPath
        {
            get { return Server.BaseUrl + "/dav/${user}/"; }
        }

        public WebDAVConnection Connect()
        {
            return Connect(FileServerProcess.User, FileServerProcess.Password);
        }

        public WebDAVConnection Connect(string user, string password)
        {
            ElriBex.Proself.ProselfDisk.Common.Constants.SetUICulture();
            CustomCertificatePolicy policy = new CustomCertificatePolicy();
            policy.ServerURL = FullPath;
            WebDAVConnection con = new WebDAVConnection(policy, new LogManager(), "tests");
            con.AddCredential(new AuthInfomation(FullPath, AuthType.basic, user, password));
            con.IsDAVServer(FullPath);
            con.RequestServer = Server.BaseUrl;
            return con;
        }

        /// <summary>Writes a file straight into alice's home on the server's disk.</summary>
        public string Put(string relative, byte[] body)
        {
            string path = Path.Combine(Server.HomeFolder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, body);
            return path;
        }

        public static byte[] Bytes(int count, int seed)
        {
            byte[] b = new byte[count];
            new Random(seed).NextBytes(b);
            return b;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
