/*
 * Covers locking and public sharing of files uploaded through the shared fixture. On the locking
 * side it checks taking, refreshing, reading back and releasing a lock, the refusal of a second
 * lock, and the refusal to unlock another owner's lock. On the sharing side it checks setting,
 * reading, changing and cancelling a public link. Each test puts a file under its own name, so no
 * test sees another's lock. Lock state is checked both through the returned lock discovery and
 * through the server's own properties in the namespace held in NG.
 */
using System;
using System.Net;
using System.Text;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Container;
using ElriBex.Proself.Connection.Exceptions;
using ElriBex.Proself.Connection.Log;
using Xunit;

namespace ElriBex.Tests.Connection
{
    /// <summary>Jobs 7 and 8: locks, and the public share of a file.</summary>
    [Collection("ConnectionJobs")]
    public class LockShareTests
    {
        private const string NG = ElriBex.Proself.Constants.NG_NAMESPACE;
        private readonly ConnectionJobsFixture fx;

        public LockShareTests(ConnectionJobsFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void LockIsReadBackAndReleased()
        {
            WebDAVConnection con = fx.Connect();
            string file = fx.Put(con, "lock7.txt", Encoding.ASCII.GetBytes("locked"));

            LockDiscovery taken;
            // The lock lasts 600 seconds with read-write access and no sharing. The out discovery
            // carries the scope, the owner and the token that later calls compare against.
            Assert.True(con.FileLock(file, 600, false, LockFileAccess.ReadWrite, LockFileShare.None, null, out taken));
            Assert.Equal("exclusive", taken.LockScope);
            Assert.Equal(FileServerProcess.User, taken.Owner);
            // The server mirrors the lock in its own properties, read here as strings.
            Assert.Equal("3", con.GetItemProperty(file, "lockaccess", NG));
            Assert.Equal("0", con.GetItemProperty(file, "lockshare", NG));
            Assert.Equal("2", con.GetItemProperty(file, "readonly", NG));
            // Reading the lock back yields the same token that was taken.
            Assert.Equal(taken.LockToken, con.GetLock(file).LockToken);

            // After unlocking, GetLock returns null and the lockaccess property reads empty.
            Assert.True(con.FileUnlock(file));
            Assert.Null(con.GetLock(file));
            Assert.True(string.IsNullOrEmpty(con.GetItemProperty(file, "lockaccess", NG)));
        }

        [Fact]
        public void LockIsRefreshedWithItsTokenAndRefusedToAnotherLock()
        {
            WebDAVConnection con = fx.Connect();
            string file = fx.Put(con, "lock7b.txt", Encoding.ASCII.GetBytes("x"));
            LockDiscovery first;
            // A 60-second lock is taken with no existing lock passed in.
            Assert.True(con.FileLock(file, 60, null, out first));

            LockDiscovery refreshed;
            // Passing the earlier discovery refreshes that lock rather than taking a new one, so
            // the token stays the same.
            Assert.True(con.FileLock(file, 120, first, out refreshed));
            Assert.Equal(first.LockToken, refreshed.LockToken);

            // A new lock request on the locked file is refused with status 423, and the exception
            // carries a message.
            LockException refused = Assert.Throws<LockException>(() => con.FileLock(file));
            Assert.Equal((HttpStatusCode)423, refused.StatusCode);
            Assert.False(string.IsNullOrEmpty(refused.Message));
            // The lock is released with the refreshed discovery that holds its token.
            con.FileUnlock(file, refreshed);
        }

        [Fact]
        public void AnotherOwnersLockIsNotUnlocked()
        {
            WebDAVConnection other = fx.Connect();
            // the lock's owner is the connection's user
            other.SetReplaceInfo("", "carol");
            // The file is put and locked by the connection whose user was replaced, so the lock's
            // owner differs from the default connection's user.
            string file = fx.Put(other, "lock7c.txt", Encoding.ASCII.GetBytes("x"));
            Assert.True(other.FileLock(file));

            WebDAVConnection con = fx.Connect();
            // A second connection with the default user cannot release the lock. The lock
            // survives, and only the owning connection unlocks it.
            UnlockException ex = Assert.Throws<UnlockException>(() => con.FileUnlock(file));
            Assert.False(string.IsNullOrEmpty(ex.Message));
            Assert.NotNull(con.GetLock(file));
            Assert.True(other.FileUnlock(file));
        }

        [Fact]
        public void MissingFileHasNoLockAndAServerOfUnknownVersionIsLocked()
        {
            WebDAVConnection con = fx.Connect();
            // A missing file has no lock to read, and unlocking it throws because there is no lock
            // discovery to act on.
            Assert.Null(con.GetLock("dav/alice/missing7.txt"));
            Assert.Throws<LockDiscoveryNullException>(() => con.FileUnlock("dav/alice/missing7.txt"));

            // a connection that has not asked the server for its version, as with a server that sends none
            CustomCertificatePolicy policy = new CustomCertificatePolicy();
            policy.ServerURL = fx.FullPath;
            // This connection is built by hand with the same credentials and base server, not
            // through fx.Connect().
            WebDAVConnection plain = new WebDAVConnection(policy, new LogManager(), "ConnectionJobs");
            plain.AddCredential(FileServerProcess.User, FileServerProcess.Password);
            plain.RequestServer = fx.Server.BaseUrl;
            // The file is put and checked with the fixture's connection, so a lock taken by the
            // plain connection is seen from a different connection.
            string file = fx.Put(con, "lock7d.txt", Encoding.ASCII.GetBytes("x"));
            Assert.True(plain.FileLock(file));
            Assert.NotNull(con.GetLock(file));
            Assert.True(plain.FileUnlock(file));
            Assert.Null(con.GetLock(file));
        }

        [Fact]
        public void PublicShareIsSetReadAndCancelled()
        {
            WebDAVConnection con = fx.Connect();
            string file = fx.Put(con, "share8.txt", Encoding.ASCII.GetBytes("shared"));
            // By default, the server's settings for this file turn public expiry on and give a
            // non-empty default expiry.
            ServerCoercionContainer defaults = con.GetServerDefault(file, true);
            Assert.True(defaults.DefaultWebpubExpireFlg);
            Assert.NotEqual("", defaults.DefaultWebpubExpire);
            Assert.NotNull(defaults.ProselfVersion);

            WebPublicParameter param = new WebPublicParameter();
            param.IsExpire = true;
            param.Expire = new DateTime(2030, 1, 2, 3, 4, 5);
            param.Comment = "for bob";
            // The returned address lies on the connection's public host under "/public/".
            string address = con.FileSetWebPublic(file, param, false, true);
            Assert.StartsWith("http://" + con.PublicHost + "/public/", address);

            // Reading the share back gives the same address and expiry with the expiry flag set,
            // and web delivery reports as on.
            WebPublicParameter read = con.GetWebPublicParameter(file);
            Assert.Equal(address, read.PublicAddress);
            Assert.True(read.IsExpire);
            Assert.Equal(param.Expire, read.Expire);
            Assert.True(read.IsWebDelivery);

            // a change keeps the address
            read.Comment = "for carol";
            Assert.Equal(address, con.FileSetWebPublic(file, read, true, true));

            // Cancelling with the read parameter clears the share, so its address then reads as
            // empty.
            con.FileCancelWebPublic(file, read);
            Assert.Equal("", con.GetWebPublicParameter(file).PublicAddress);
            // Cancelling again by the old address fails, because the share no longer exists.
            WebDAVException again = Assert.Throws<WebDAVException>(() => con.FileCancelWebPublic(file, address));
            Assert.False(string.IsNullOrEmpty(again.Message));
        }
    }
}
