/*
 * Runs directory, copy, move and delete operations through a connection to the shared local file
 * server, then checks the results directly in the user's home folder on disk. Source files are put
 * in place by writing straight to disk, so uploads play no part. Failures are compared with the
 * connection type's numbered resource messages.
 */
using System.IO;
using ElriBex.Common.Resource;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Exceptions;
using Xunit;

namespace ElriBex.Tests.Connection
{
    // In the collection of the other connection tests: the library keeps one certificate policy per host for the
    // whole process, so connections to 127.0.0.1 made in parallel would replace the HTTPS test's policy.
    [Collection("ConnectionJobs")]
    public class FileOperationTests
    {
        private readonly ConnectionJobsFixture fixture;
        private readonly WebDAVConnection con;

        public FileOperationTests(ConnectionJobsFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new instance for each test, so each test gets a fresh connection
            // while the server comes from the shared collection fixture.
            this.con = fixture.Connect();
        }

        private string Disk(string relative)
        {
            // The server's dav/<user>/ URLs map onto its home folder, so a path relative to that
            // URL is found at the same relative path here.
            return Path.Combine(fixture.Server.HomeFolder, relative);
        }

        [Fact]
        public void MakeDirectoryAndAllDirectories()
        {
            con.FileMakeDirectory("dav/alice/made");
            con.FileMakeAllDirectorys("dav/alice/a/b/c");

            Assert.True(Directory.Exists(Disk("made")));
            Assert.True(Directory.Exists(Disk("a/b/c")));
            MkColException ex = Assert.Throws<MkColException>(() => con.FileMakeDirectory("dav/alice/made"));
            // Making a folder that already exists fails with a message made of the path followed
            // by message 64.
            Assert.Equal("dav/alice/made" + ResourceMessage.GetMessage(typeof(WebDAVConnection), 64), ex.Message);
        }

        [Fact]
        public void CopyMoveAndRemove()
        {
            fixture.PutOnDisk("ops/one.txt", new byte[] { 1 });
            fixture.PutOnDisk("ops/two.txt", new byte[] { 2 });

            Assert.True(con.FileCopy("dav/alice/ops/one.txt", "dav/alice/ops/copy.txt", false));
            Assert.True(con.FileMove("dav/alice/ops/copy.txt", "dav/alice/ops/moved.txt"));
            // Copying with overwrite set replaces moved.txt, which holds byte 1, with two.txt's
            // byte 2.
            Assert.True(con.FileCopy("dav/alice/ops/two.txt", "dav/alice/ops/moved.txt", true));
            Assert.True(con.FileRemove("dav/alice/ops/two.txt"));

            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Disk("ops/one.txt")));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Disk("ops/moved.txt")));
            Assert.False(File.Exists(Disk("ops/copy.txt")));
            Assert.False(File.Exists(Disk("ops/two.txt")));
        }

        [Fact]
        public void CopyMoveAndRemoveFailuresCarryTheirMessages()
        {
            fixture.PutOnDisk("fail/one.txt", new byte[] { 1 });
            fixture.PutOnDisk("fail/two.txt", new byte[] { 2 });

            // two.txt already exists, so copying or moving onto it without overwrite fails. The
            // last assertion shows that two.txt still holds its own byte.
            WebDAVException copy = Assert.Throws<WebDAVException>(() => con.FileCopy("dav/alice/fail/one.txt", "dav/alice/fail/two.txt", false));
            Assert.Equal(ResourceMessage.GetMessage(typeof(WebDAVConnection), 23), copy.Message);
            WebDAVException move = Assert.Throws<WebDAVException>(() => con.FileMove("dav/alice/fail/one.txt", "dav/alice/fail/two.txt"));
            Assert.Equal(ResourceMessage.GetMessage(typeof(WebDAVConnection), 16), move.Message);
            DeleteMethodException remove = Assert.Throws<DeleteMethodException>(() => con.FileRemove("dav/alice/fail/none.txt"));
            Assert.Equal(ResourceMessage.GetMessage(typeof(WebDAVConnection), 26), remove.Message);
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Disk("fail/two.txt")));
        }
    }
}
