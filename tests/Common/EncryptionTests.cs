/*
 * Exercises the string and file encryption helpers and the chunked AES streams by round trips.
 * Each value is encrypted, its cipher is checked for one property, and then it is decrypted and
 * compared with the input. The file tests work in a temporary folder that the constructor creates
 * and Dispose deletes, and xUnit makes a new instance for each test, so each test gets its own
 * folder. Content seeds its random data with the length, so equal lengths give equal bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ElriBex.Common.Encryption;
using Xunit;

namespace ElriBex.Tests.Common
{
    public class EncryptionTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "elribex-enc-" + Guid.NewGuid().ToString("N"));

        public EncryptionTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static byte[] Content(int length)
        {
            byte[] data = new byte[length];
            // Seeding with the length makes the data repeatable, so
            // FileNotEndingInEncIsDecryptedBesideItAsDec can call Content(30) a second time to get
            // the expected bytes.
            new Random(length).NextBytes(data);
            return data;
        }

        [Fact]
        public void EachStringPairRoundTrips()
        {
            const string text = "パスワード p@ss/word+1";
            string aes = StringEncryption.StringEncryptionForAES(text, "鍵 key");
            string aes256 = StringEncryption.StringEncryptionForAES256(text, "a key longer than thirty-two bytes in all");
            // The AES forms are made safe for URLs and file names.
            Assert.DoesNotContain("/", aes + aes256);
            Assert.DoesNotContain("+", aes + aes256);
            Assert.Equal(text, StringEncryption.StringDecryptionForAES(aes, "鍵 key"));
            Assert.Equal(text, StringEncryption.StringDecryptionForAES256(aes256, "a key longer than thirty-two bytes in all"));

            string des = StringEncryption.EncryptString(text, "Proself Client");
            Assert.NotEqual(text, des);
            Assert.Equal(text, StringEncryption.DecryptString(des, "Proself Client"));
            // Empty input gives null rather than an empty string, in both directions.
            Assert.Null(StringEncryption.EncryptString("", "Proself Client"));
            Assert.Null(StringEncryption.DecryptString("", "Proself Client"));
        }

        [Fact]
        public void LegacyPairIsDesEcbAndRoundTrips()
        {
            byte[] key = Encoding.ASCII.GetBytes("legacy key 123");
            string cipher = StringEncryption.StringEncryptForProselfUpdate("ABCDEFGHABCDEFGH", key);
            byte[] bytes = Convert.FromBase64String(cipher);
            // ECB: equal plain blocks give equal cipher blocks (and PKCS7 adds a third block).
            Assert.Equal(24, bytes.Length);
            // Compares the first two 8-byte cipher blocks, which come from the two identical
            // "ABCDEFGH" plain blocks.
            Assert.Equal(BitConverter.ToString(bytes, 0, 8), BitConverter.ToString(bytes, 8, 8));
            Assert.Equal("ABCDEFGHABCDEFGH", StringEncryption.StringDecryptForProselfUpdate(cipher, key));
        }

        [Fact]
        public void FileGoesToEncAndBack()
        {
            string file = Path.Combine(folder, "報告書.doc");
            byte[] data = Content(1000);
            System.IO.File.WriteAllBytes(file, data);

            FileEncryption.EncryptFile(file, "file key");
            // Deleting the plain file first shows that decryption rebuilds it from the .enc file
            // alone, under the name with that suffix removed.
            System.IO.File.Delete(file);
            Assert.NotEqual(data, System.IO.File.ReadAllBytes(file + ".enc"));
            FileEncryption.DecryptFile(file + ".enc", "file key");

            Assert.Equal(data, System.IO.File.ReadAllBytes(file));
        }

        [Fact]
        public void FileNotEndingInEncIsDecryptedBesideItAsDec()
        {
            string file = Path.Combine(folder, "a.bin");
            System.IO.File.WriteAllBytes(file, Content(30));
            FileEncryption.EncryptFile(file, "k");
            // After the rename the name no longer ends in .enc, so the decryptor has no suffix to
            // strip and appends .dec instead.
            System.IO.File.Move(file + ".enc", file + ".x");

            FileEncryption.DecryptFile(file + ".x", "k");

            Assert.Equal(Content(30), System.IO.File.ReadAllBytes(file + ".x.dec"));
        }

        /// <summary>
        /// Hands out at most 20 bytes per Read, so the decrypting stream gets short reads. A
        /// 16-byte block can then arrive split across calls.
        /// </summary>
        private sealed class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] data) : base(data) { }
            public override int Read(byte[] buffer, int offset, int count)
            {
                return base.Read(buffer, offset, Math.Min(count, 20));
            }
        }

        /// <summary>
        /// Reads in chunks of the given size until Read returns 0, then closes the stream. The
        /// 1000- and 4096-byte chunks do not line up with the streams' 8 KB buffer, so block
        /// boundaries fall inside chunks.
        /// </summary>
        private static byte[] ReadAll(AESAbstractStream stream, int chunk)
        {
            MemoryStream output = new MemoryStream();
            byte[] buf = new byte[chunk];
            int read;
            while ((read = stream.Read(buf, 0, buf.Length)) > 0)
            {
                output.Write(buf, 0, read);
            }
            stream.Close();
            return output.ToArray();
        }

        [Fact]
        public void AesStreamsEncryptAndDecryptAFileInChunks()
        {
            // Not a multiple of 16, and longer than the streams' 8 KB buffer.
            byte[] data = Content(20001);
            string file = Path.Combine(folder, "upload.dat");
            System.IO.File.WriteAllBytes(file, data);

            byte[] cipher;
            using (FileStream src = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                cipher = ReadAll(new AESEncryptStream(src, src.Length, "transfer key"), 1000);
            }
            // The length UploadThread announces: padded up to the next 16.
            Assert.Equal(data.Length + 16 - data.Length % 16, cipher.Length);

            // The chunks join into the same cipher as one AES-256-CBC pass (IV = first 16 key bytes).
            byte[] key = new byte[32];
            // "transfer key" is 12 UTF-8 bytes, so it fills the start of the 32-byte key and the
            // remaining bytes stay zero.
            Encoding.UTF8.GetBytes("transfer key").CopyTo(key, 0);
            byte[] iv = new byte[16];
            Array.Copy(key, iv, 16);
            using (Aes aes = Aes.Create())
            {
                // Aes uses CBC with PKCS7 by default, so equal output shows the stream keeps one
                // unbroken CBC chain across its buffer refills and pads only at the end.
                Assert.Equal(aes.CreateEncryptor(key, iv).TransformFinalBlock(data, 0, data.Length), cipher);
            }

            // DownloadThread decrypts a response stream, which may hand over only a few bytes per Read.
            byte[] plain = ReadAll(new AESDecryptStream(new TrickleStream(cipher), cipher.Length, "transfer key"), 4096);
            Assert.Equal(data, plain);
        }
    }
}
