using System;
using System.IO;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Log;
using ElriBex.Proself.Connection.Thread;
using Xunit;

namespace ElriBex.Tests.Connection
{
    /// <summary>One storage-server stand-in shared by the tests of jobs 7-16, which run one after another.</summary>
    public sealed class ConnectionJobsFixture : IDisposable
    {
        public const int Quota = 100000;

        public FileServerProcess Server { get; private set; }

        public ConnectionJobsFixture()
        {
            Server = new FileServerProcess("--quota", Quota.ToString());
        }

        /// <summary>A connection logged in as a caller makes one: policy for the server, credentials, OPTIONS first.</summary>
        public WebDAVConnection Connect(string user = FileServerProcess.User, string password = FileServerProcess.Password)
        {
            return Connect(Server.BaseUrl, user, password);
        }

        public static WebDAVConnection Connect(string baseUrl, string user, string password)
        {
            CustomCertificatePolicy policy = new CustomCertificatePolicy();
            policy.ServerURL = baseUrl;
            WebDAVConnection con = new WebDAVConnection(policy, new LogManager(), "ConnectionJobs");
            con.AddCredential(user, password);
            con.RequestServer = baseUrl;
            Assert.True(con.IsDAVServer(baseUrl + "/dav/" + user + "/"));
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
            string local = Path.Combine(Server.Folder + "-local", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllBytes(local, body);
            UploadThread ut = con.FileUpload(local, Server.HomeUrl + name, 0, false, lockToken, "ja");
            Assert.True(ut.Thread.Join(60000));
            return ut;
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
