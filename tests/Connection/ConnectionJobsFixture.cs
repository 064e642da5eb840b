using System;
using System.IO;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Log;
using ElriBex.Proself.Connection.Thread;
using Xunit;

namespace ElriBex.Tests.Connection
{
    /// <summary>
    /// One storage-server stand-in (quota 100000 bytes, "exe" refused) shared by the connection tests, and one per class
    /// of the disk tests that need a server. The collection runs the connection tests one after another: the library
    /// keeps its certificate policy per host, process-wide.
    /// </summary>
    public sealed class ConnectionJobsFixture : IDisposable
    {
        public const int Quota = 100000;

        public FileServerProcess Server { get; private set; }

        public ConnectionJobsFixture()
        {
            Server = new FileServerProcess("--quota", Quota.ToString(), "--refuse", "exe");
        }

        /// <summary>The setting's address, e.g. http://127.0.0.1:PORT/dav/${user}/</summary>
        public string FullPath
        {
            get { return Server.BaseUrl + "/dav/${user}/"; }
        }

        /// <summary>
        /// A connection set up as DAVSetting.GetServerRoot does: policy for the setting's address, credentials,
        /// IsDAVServer, then paths below the server root.
        /// </summary>
        public WebDAVConnection Connect(string user = FileServerProcess.User, string password = FileServerProcess.Password)
        {
            ElriBex.Proself.ProselfDisk.Common.Constants.SetUICulture();
            CustomCertificatePolicy policy = new CustomCertificatePolicy();
            policy.ServerURL = FullPath;
            WebDAVConnection con = new WebDAVConnection(policy, new LogManager(), "ConnectionJobs");
            con.AddCredential(user, password);
            Assert.True(con.IsDAVServer(FullPath));
            con.RequestServer = Server.BaseUrl;
            return con;
        }

        /// <summary>Uploads bytes as dav/alice/NAME with FileUpload, waiting on the returned thread.</summary>
        public string Put(WebDAVConnection con, string name, byte[] body, string lockToken = null)
        {
            UploadThread ut = Upload(con, name, body, lockToken);
            Assert.Null(ut.Errors);
            return "dav/" + FileServerProcess.User + "/" + name;
        }

        public UploadThread Upload(WebDAVConnection con, string name, byte[] body, string lockToken)
        {
            string local = Write(Path.Combine(Server.Folder + "-local", Guid.NewGuid().ToString("N")), body);
            UploadThread ut = con.FileUpload(local, Server.HomeUrl + name, 0, false, lockToken, "ja");
            Assert.True(ut.Thread.Join(60000));
            return ut;
        }

        /// <summary>Writes a file straight into alice's home on the server's disk.</summary>
        public string PutOnDisk(string relative, byte[] body)
        {
            return Write(Path.Combine(Server.HomeFolder, relative), body);
        }

        private static string Write(string path, byte[] body)
        {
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
            try { Directory.Delete(Server.Folder + "-local", true); } catch (IOException) { }
            Server.Dispose();
        }
    }

    [CollectionDefinition("ConnectionJobs")]
    public class ConnectionJobsCollection : ICollectionFixture<ConnectionJobsFixture>
    {
    }
}
