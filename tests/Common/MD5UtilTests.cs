/*
 * Tests the MD5 helper on small text files in a temporary folder made for each test. It covers the
 * hex digest of known content, comparing two files by content, and which exceptions reach the
 * caller when a file is missing or is held open.
 */
using System;
using System.IO;
using ElriBex.Common.File;
using Xunit;

namespace ElriBex.Tests.Common
{
    public class MD5UtilTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "elribex-md5-" + Guid.NewGuid().ToString("N"));

        public MD5UtilTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Write(string name, string content)
        {
            string path = Path.Combine(folder, name);
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void Md5OfAKnownContentAndComparisonOfFiles()
        {
            string a = Write("a.txt", "abc");
            string b = Write("b.txt", "abc");
            string c = Write("c.txt", "abd");

            // The digest is expected as 32 lowercase hexadecimal characters with no separators,
            // two for each of the hash's 16 bytes.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Util.GetFileMD5String(a));
            Assert.True(MD5Util.EqualsFile(a, b));
            Assert.False(MD5Util.EqualsFile(a, c));
        }

        [Fact]
        public void MissingFileThrowsFileNotFound()
        {
            Assert.Throws<FileNotFoundException>(() => MD5Util.GetFileMD5String(Path.Combine(folder, "none.txt")));
        }

        [Fact]
        public void FileThatCannotBeReadThrowsItsIOError()
        {
            string a = Write("locked.txt", "abc");
            // Opening with FileShare.None holds the file exclusively, so any other open inside
            // this block fails with IOException. EqualsFile is expected to pass that error on
            // rather than return false.
            using (new FileStream(a, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Throws<IOException>(() => MD5Util.GetFileMD5String(a));
                Assert.Throws<IOException>(() => MD5Util.EqualsFile(a, a));
            }
        }
    }
}
