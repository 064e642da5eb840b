/*
 * Checks how failed requests to the local file server turn into the connection library's
 * exceptions. The cases are a refused TCP connection, the status codes 401, 404 and 423, a folder
 * delete that fails on a locked member, and a copy beyond the quota. Each case also expects a
 * non-empty message, and the tests that lock a file unlock it before they return.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Container;
using ElriBex.Proself.Connection.Exceptions;
using Xunit;

namespace ElriBex.Tests.Connection
{
    /// <summary>Job 14: how failed requests become the library's exceptions, each with its message.</summary>
    [Collection("ConnectionJobs")]
    public class ErrorMappingTests
    {
        private readonly ConnectionJobsFixture fx;

        public ErrorMappingTests(ConnectionJobsFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void RefusedConnectionGivesConnectFailure()
        {
            // Binding port 0 and then stopping the listener gives a loopback port with nothing
            // listening, so the connect attempt is refused.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            WebDAVConnection con = new WebDAVConnection("ErrorMappingTests");
            con.AddCredential(FileServerProcess.User, FileServerProcess.Password);
            ConnectFailureException ex = Assert.Throws<ConnectFailureException>(() => con.IsDAVServer(url + "/dav/alice/"));
            Assert.False(string.IsNullOrEmpty(ex.Message));
        }

        [Fact]
        public void StatusCodesGiveTheirExceptions()
        {
            WebDAVConnection con = fx.Connect();

            UnauthorizedException unauthorized = Assert.Throws<UnauthorizedException>(
                () => fx.Connect(FileServerProcess.User, "wrong").GetItemProperty("dav/alice/"));
            Assert.False(string.IsNullOrEmpty(unauthorized.Message));
            Assert.False(string.IsNullOrEmpty(unauthorized.Reason));

            PropFindException notFound = Assert.Throws<PropFindException>(() => con.GetItemProperty("dav/alice/missing14.txt"));
            Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
            Assert.False(string.IsNullOrEmpty(notFound.Message));

            string file = fx.Put(con, "locked14.txt", Encoding.ASCII.GetBytes("x"));
            LockDiscovery taken;
            con.FileLock(file, 60, null, out taken);
            // The file is locked, and setting a property without passing the lock token is refused
            // with 423. That arrives as a plain WebDAVException whose inner WebException keeps the
            // response.
            WebDAVException locked = Assert.Throws<WebDAVException>(() => con.PutProperty(file, "color", "red", "urn:elribex-tests:"));
            Assert.Equal((HttpStatusCode)423, ((HttpWebResponse)((WebException)locked.InnerException).Response).StatusCode);
            Assert.False(string.IsNullOrEmpty(locked.Message));
            con.FileUnlock(file, taken);
        }

        [Fact]
        public void MultiStatusWithALockedMemberFailsTheDelete()
        {
            WebDAVConnection con = fx.Connect();
            con.FileMakeDirectory("dav/alice/folder14");
            string file = fx.Put(con, "folder14/inner.txt", Encoding.ASCII.GetBytes("x"));
            LockDiscovery taken;
            con.FileLock(file, 60, null, out taken);

            // The locked member makes the folder delete fail with a LockException inside
            // DeleteMethodException. After the unlock, the same delete succeeds.
            DeleteMethodException ex = Assert.Throws<DeleteMethodException>(() => con.FileRemove("dav/alice/folder14"));
            Assert.IsType<LockException>(ex.InnerException);
            Assert.False(string.IsNullOrEmpty(ex.Message));
            con.FileUnlock(file, taken);
            Assert.True(con.FileRemove("dav/alice/folder14"));
        }

        [Fact]
        public void CopyOverTheQuotaGivesInsufficientStorage()
        {
            WebDAVConnection con = fx.Connect();
            // 6/10 of the 100000-byte quota is 60000 bytes, and a copy would bring the total to
            // 120000, so the server refuses it for lack of storage.
            string file = fx.Put(con, "big14.bin", new byte[ConnectionJobsFixture.Quota * 6 / 10]);
            try
            {
                InsufficientStorageException ex = Assert.Throws<InsufficientStorageException>(() => con.FileCopy(file, "dav/alice/big14-copy.bin", false));
                Assert.False(string.IsNullOrEmpty(ex.Message));
            }
            finally
            {
                // Removed in finally so the 60000 bytes no longer count against the quota for
                // later tests that share the server.
                con.FileRemove(file);
            }
        }
    }
}
