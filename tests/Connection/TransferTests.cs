/*
 * Exercises uploads and downloads of a WebDAV connection against a local test server whose home
 * folder the tests read and write directly on disk. Each test gets a fresh connection from the
 * shared fixture and its own temporary folder, which Dispose removes. Transfers run on their own
 * threads, so every call goes through Wait, which joins the thread with a 30-second limit. The
 * result then goes to NoErrors or Error, which look at the first entry of the thread's error list.
 * Results are checked by comparing the bytes the server stored, or the bytes downloaded, with the
 * generated input.
 */
using System;
using System.IO;
using ElriBex.Common.Encryption;
using ElriBex.Common.Resource;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Container;
using ElriBex.Proself.Connection.Exceptions;
using ElriBex.Proself.Connection.Thread;
using Xunit;

namespace ElriBex.Tests.Connection
{
    // In the collection of the other connection tests: the library keeps one certificate policy per host for the
    // whole process, so connections to 127.0.0.1 made in parallel would replace the HTTPS test's policy.
    [Collection("ConnectionJobs")]
    public class TransferTests : IDisposable
    {
        private readonly ConnectionJobsFixture fixture;
        private readonly WebDAVConnection con;
        /// <summary>
        /// A GUID in the name keeps each test instance's folder apart; the constructor creates it
        /// and Dispose deletes it recursively.
        /// </summary>
        private readonly string local = Path.Combine(Path.GetTempPath(), "transfer-" + Guid.NewGuid().ToString("N"));

        public TransferTests(ConnectionJobsFixture fixture)
        {
            this.fixture = fixture;
            this.con = fixture.Connect();
            Directory.CreateDirectory(local);
            // Created up front because uploads target up/ and OnServer reads back from there;
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.Combine(fixture.Server.HomeFolder, "up"));
        }

        public void Dispose()
        {
            Directory.Delete(local, true);
        }

        /// <summary>
        /// Writes the bytes to a file in the test folder, overwriting any earlier file of that
        /// name, and returns the full path for use as an upload source or download target.
        /// </summary>
        private string Local(string name, byte[] body)
        {
            string path = Path.Combine(local, name);
            File.WriteAllBytes(path, body);
            return path;
        }

        private byte[] OnServer(string name)
        {
            return File.ReadAllBytes(Path.Combine(fixture.Server.HomeFolder, "up", name));
        }

        /// <summary>
        /// Join returns false if the thread still runs after 30000 ms, so a hung transfer fails the
        /// test instead of blocking it; the thread is returned so its Errors can be checked next.
        /// </summary>
        private static T Wait<T>(T thread) where T : FileTransferThread
        {
            Assert.True(thread.Thread.Join(30000));
            return thread;
        }

        private static void NoErrors(FileTransferThread thread)
        {
            // Errors is null after a successful transfer. Otherwise the assertion message shows
            // the first recorded exception, and the conditional keeps the message expression from
            // indexing a null list.
            Assert.True(thread.Errors == null, thread.Errors == null ? "" : ((FileTransferExceptionContainer)thread.Errors[0]).Exception.ToString());
        }

        /// <summary>
        /// Counterpart of NoErrors for transfers expected to fail: asserts there are errors and
        /// returns only the first container's exception.
        /// </summary>
        private static Exception Error(FileTransferThread thread)
        {
            Assert.NotNull(thread.Errors);
            return ((FileTransferExceptionContainer)thread.Errors[0]).Exception;
        }

        [Fact]
        public void UploadWholeDividedAndResumed()
        {
            byte[] body = ConnectionJobsFixture.Bytes(2500, 1);
            string file = Local("data.bin", body);

            NoErrors(Wait(con.FileUpload(file, fixture.Server.HomeUrl + "up/whole.bin", 0, false, null, null)));
            Assert.Equal(body, OnServer("whole.bin"));

            // A divide size of 1000 against the 2500-byte file makes the upload go in more than
            // one part. The size is reset to 0 afterwards so the later uploads on this connection
            // are not divided.
            con.UploadDivideSize = 1000;
            NoErrors(Wait(con.FileUpload(file, fixture.Server.HomeUrl + "up/divided.bin", 0, true, null, null)));
            Assert.Equal(body, OnServer("divided.bin"));
            con.UploadDivideSize = 0;

            // Bytes 0 through 1199 are sent first, so the server file holds 1200 bytes because the
            // end byte is inclusive. The next upload starts at byte 1200 and adds the remaining
            // 1300, giving the full 2500.
            NoErrors(Wait(con.FileUpload(file, fixture.Server.HomeUrl + "up/resumed.bin", 0, 1199, true, null, null)));
            Assert.Equal(1200, OnServer("resumed.bin").Length);
            NoErrors(Wait(con.FileUpload(file, fixture.Server.HomeUrl + "up/resumed.bin", 1200, true, null, null)));
            Assert.Equal(body, OnServer("resumed.bin"));
        }

        [Fact]
        public void EncryptedUploadIsStoredEncryptedAndDownloadsAsTheOriginal()
        {
            byte[] body = ConnectionJobsFixture.Bytes(1000, 2);
            // From here on the connection encrypts uploads and decrypts downloads with this key.
            con.EncryptKey = "key-of-the-test";

            string file = Local("plain.bin", body);
            NoErrors(Wait(con.FileUpload(file, fixture.Server.HomeUrl + "up/crypt.bin", 0, false, null, null)));
            byte[] stored = OnServer("crypt.bin");
            // 1000 plain bytes are stored as 1008, and the first 1000 stored bytes differ from the
            // input, so the content is not kept as sent.
            Assert.Equal(1008, stored.Length);
            Assert.NotEqual(body, new ArraySegment<byte>(stored, 0, 1000));
            byte[] plain = new byte[2000];
            // Decrypts the stored bytes with the same key; the buffer is larger than needed, and
            // n, the count one Read returned, must cover exactly the original 1000 bytes.
            int n = new AESDecryptStream(new MemoryStream(stored), stored.Length, con.EncryptKey).Read(plain, 0, plain.Length);
            Assert.Equal(body, new ArraySegment<byte>(plain, 0, n));

            // In parts, the server gets the whole file's cipher.
            con.UploadDivideSize = 300;
            // In parts of 300 the stored result must equal the single-request upload byte for
            // byte, so the parts are ciphered as one continuous stream.
            NoErrors(Wait(con.FileUpload(file, fixture.Server.HomeUrl + "up/crypt-parts.bin", 0, true, null, null)));
            Assert.Equal(stored, OnServer("crypt-parts.bin"));

            string back = Path.Combine(local, "back.bin");
            // Download takes the server path without scheme or host; the local file must hold the
            // decrypted original.
            NoErrors(Wait(con.FileDownload(back, "dav/alice/up/crypt.bin")));
            Assert.Equal(body, File.ReadAllBytes(back));
        }

        [Fact]
        public void EncryptedDownloadOfARangeAndFromAStartByte()
        {
            byte[] body = ConnectionJobsFixture.Bytes(3000, 7);
            con.EncryptKey = "key-of-the-test";
            NoErrors(Wait(con.FileUpload(Local("crypt-plain.bin", body), fixture.Server.HomeUrl + "up/crypt-ranged.bin", 0, false, null, null)));
            // The target is a zero-filled 3000-byte local file, so ranged downloads write into it
            // in place and untouched bytes stay zero.
            string down = Local("crypt-ranged.bin", new byte[3000]);

            // Bytes 1001 through 1999 (999 bytes, end inclusive), then byte 2400 to the end (600
            // bytes). Both ranges start inside the encrypted content, not at its beginning.
            NoErrors(Wait(con.FileDownload(down, "dav/alice/up/crypt-ranged.bin", 1001, 1999)));
            NoErrors(Wait(con.FileDownload(down, "dav/alice/up/crypt-ranged.bin", 2400)));

            // Expected: zeros except the ranges 1001..1999 and 2400..2999, copied from the
            // original.
            byte[] expected = new byte[3000];
            Array.Copy(body, 1001, expected, 1001, 999);
            Array.Copy(body, 2400, expected, 2400, 600);
            Assert.Equal(expected, File.ReadAllBytes(down));
        }

        [Fact]
        public void UploadToALockedFileNeedsItsToken()
        {
            string file = Local("lock.bin", ConnectionJobsFixture.Bytes(100, 3));
            NoErrors(Wait(con.FileUpload(file, fixture.Server.HomeUrl + "up/locked.bin", 0, false, null, null)));
            LockDiscovery lockDiscovery;
            // Locks the uploaded file; the out value carries the lock token used for the last
            // upload below.
            Assert.True(con.FileLock("dav/alice/up/locked.bin", 60, null, out lockDiscovery));

            // Without the token the PUT fails with a PutException carrying UploadThread's resource
            // message 1. Passing lockDiscovery.LockToken lets the same upload succeed.
            Exception ex = Error(Wait(con.FileUpload(file, fixture.Server.HomeUrl + "up/locked.bin", 0, false, null, null)));
            Assert.IsType<PutException>(ex);
            Assert.Equal(ResourceMessage.GetMessage(typeof(UploadThread), 1), ex.Message);
            NoErrors(Wait(con.FileUpload(file, fixture.Server.HomeUrl + "up/locked.bin", 0, false, lockDiscovery.LockToken, null)));
        }

        [Fact]
        public void RefusedExtensionAndFullQuotaFailTheUpload()
        {
            // An .exe upload is refused with UploadThread's resource message 4, formatted with the
            // extension without its dot.
            Exception refused = Error(Wait(con.FileUpload(Local("tool.exe", new byte[10]), fixture.Server.HomeUrl + "up/tool.exe", 0, false, null, null)));
            Assert.IsType<PutException>(refused);
            Assert.Equal(string.Format(ResourceMessage.GetMessage(typeof(UploadThread), 4), "exe"), refused.Message);

            // One byte over the fixture's quota gives InsufficientStorageException, and no file of
            // that name may remain in the server folder.
            string big = Local("big.bin", new byte[ConnectionJobsFixture.Quota + 1]);
            Assert.IsType<InsufficientStorageException>(Error(Wait(con.FileUpload(big, fixture.Server.HomeUrl + "up/big.bin", 0, false, null, null))));
            Assert.False(File.Exists(Path.Combine(fixture.Server.HomeFolder, "up", "big.bin")));
        }

        [Fact]
        public void DownloadSetsContentAndTimes()
        {
            byte[] body = ConnectionJobsFixture.Bytes(3000, 4);
            string file = Local("timed.bin", body);
            // The local write time is set in UTC before the upload; the downloaded copy must get
            // the same time back from the server.
            DateTime modified = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(file, modified);
            NoErrors(Wait(con.FileUpload(file, fixture.Server.HomeUrl + "up/timed.bin", 0, false, null, null)));

            string down = Path.Combine(local, "down.bin");
            NoErrors(Wait(con.FileDownload(down, "dav/alice/up/timed.bin")));

            Assert.Equal(body, File.ReadAllBytes(down));
            Assert.Equal(modified, File.GetLastWriteTimeUtc(down));
        }

        [Fact]
        public void RangedDownloadWritesIntoTheExistingFile()
        {
            byte[] body = ConnectionJobsFixture.Bytes(100, 5);
            // Placed directly on the server's disk instead of uploaded, so only the download path
            // is exercised.
            fixture.PutOnDisk("up/ranged.bin", body);
            string down = Local("ranged.bin", new byte[100]);

            // Bytes 10..19 (10 bytes, end inclusive) and byte 90 to the end (10 bytes) land at the
            // same offsets of the existing 100-byte file; everything else stays zero.
            NoErrors(Wait(con.FileDownload(down, "dav/alice/up/ranged.bin", 10, 19)));
            NoErrors(Wait(con.FileDownload(down, "dav/alice/up/ranged.bin", 90)));

            byte[] expected = new byte[100];
            Array.Copy(body, 10, expected, 10, 10);
            Array.Copy(body, 90, expected, 90, 10);
            Assert.Equal(expected, File.ReadAllBytes(down));
        }
    }
}
