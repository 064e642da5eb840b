using System.IO;
using ElriBex.Common.Resource;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Exceptions;
using Xunit;

namespace ElriBex.Tests.Connection
{
    public class FileOperationTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture fixture;
        private readonly WebDAVConnection con;

        public FileOperationTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            this.con = fixture.Connect();
        }

        private string Disk(string relative)
        {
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
            Assert.Equal("dav/alice/made" + ResourceMessage.GetMessage(typeof(WebDAVConnection), 64), ex.Message);
        }

        [Fact]
        public void CopyMoveAndRemove()
        {
            fixture.Put("ops/one.txt", new byte[] { 1 });
            fixture.Put("ops/two.txt", new byte[] { 2 });

            Assert.True(con.FileCopy("dav/alice/ops/one.txt", "dav/alice/ops/copy.txt", false));
            Assert.True(con.FileMove("dav/alice/ops/copy.txt", "dav/alice/ops/moved.txt"));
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
            fixture.Put("fail/one.txt", new byte[] { 1 });
            fixture.Put("fail/two.txt", new byte[] { 2 });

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
