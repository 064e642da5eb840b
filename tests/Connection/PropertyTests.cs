/*
 * Covers the read-only mark, custom properties and file expiry, partial MD5, file versions, and
 * HEAD and POST requests against the shared fixture's server. Files go up through fx.Put and are
 * read back through the connection or, where the server writes to disk, straight from its folder.
 * Custom properties live in the Test namespace, while the server's own marks are read from NG. Two
 * checks send a request to a RequestCapture to inspect headers it records.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Exceptions;
using ElriBex.Proself.Connection.Thread;
using ElriBex.Proself.ProselfDisk.Common.Util;
using Xunit;

namespace ElriBex.Tests.Connection
{
    /// <summary>Jobs 9-13: read-only mark, properties, partial MD5, versions, HEAD and POST.</summary>
    [Collection("ConnectionJobs")]
    public class PropertyTests
    {
        private const string NG = ElriBex.Proself.Constants.NG_NAMESPACE;
        /// <summary>
        /// Test properties use a namespace of their own, so they cannot clash with properties the
        /// server defines.
        /// </summary>
        private const string Test = "urn:elribex-tests:";
        private readonly ConnectionJobsFixture fx;

        public PropertyTests(ConnectionJobsFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void ReadOnlyMarkRefusesPutUntilCleared()
        {
            WebDAVConnection con = fx.Connect();
            string file = fx.Put(con, "ro9.txt", Encoding.ASCII.GetBytes("old"));

            // With the mark set, the server reads "1", and a later upload is refused.
            con.FileSetReadOnly(file, true);
            Assert.Equal("1", con.GetItemProperty(file, "readonly", NG));
            UploadThread refused = fx.Upload(con, "ro9.txt", Encoding.ASCII.GetBytes("new"), null);
            // The upload thread collects errors instead of throwing them. Exactly one is expected,
            // wrapping a PutException with status 403.
            PutException ex = Assert.IsType<PutException>(((FileTransferExceptionContainer)Assert.Single(refused.Errors)).Exception);
            Assert.Equal(HttpStatusCode.Forbidden, ex.StatusCode);
            Assert.False(string.IsNullOrEmpty(ex.Message));

            con.FileSetReadOnly(file, false);
            Assert.Equal("0", con.GetItemProperty(file, "readonly", NG));
            // Once the mark is cleared, the same put succeeds and replaces the file's contents on
            // disk.
            fx.Put(con, "ro9.txt", Encoding.ASCII.GetBytes("new"));
            Assert.Equal("new", File.ReadAllText(Path.Combine(fx.Server.HomeFolder, "ro9.txt")));
        }

        [Fact]
        public void PropertiesAreSetRemovedAndExpirySet()
        {
            WebDAVConnection con = fx.Connect();
            string file = fx.Put(con, "props10.txt", Encoding.ASCII.GetBytes("p"));

            NameValueCollection props = new NameValueCollection();
            props.Add("color", "red");
            props.Add("note", "a<b & \"c\"");
            // Several properties are set in one request, and the response is closed at once
            // because only the change matters.
            con.PutPropertys(file, props, Test, null).Close();
            Assert.Equal("red", con.GetItemProperty(file, "color", Test));
            // The note holds '<', '&' and quotes. Reading it from the parsed multistatus shows
            // that it came back exactly as set.
            Assert.Equal("a<b & \"c\"", ReadProperty(con, file, "note", Test));

            con.PutProperty(file, "color", "blue", Test);
            Assert.Equal("blue", con.GetItemProperty(file, "color", Test));
            // After removal, the property reads as null or empty.
            con.RemoveProperty(file, "color", Test);
            Assert.True(string.IsNullOrEmpty(con.GetItemProperty(file, "color", Test)));

            // a null value asks for removal in the same PROPPATCH as the set
            props = new NameValueCollection();
            props.Add("note", null);
            props.Add("shape", "round");
            // "note" is removed and "shape" is set by this one call.
            con.PutPropertys(file, props, Test, null).Close();
            Assert.True(string.IsNullOrEmpty(con.GetItemProperty(file, "note", Test)));
            Assert.Equal("round", con.GetItemProperty(file, "shape", Test));

            con.SetFileExpire(file, new DateTime(2031, 5, 6, 7, 8, 9));
            // The server keeps the expiry date only: it reads back year/month/day with the time
            // part as 00:00:00.
            Assert.Equal("2031/05/06 00:00:00", con.GetItemProperty(file, "expire", NG));
        }

        /// <summary>
        /// Asks for one property and returns the text of its first matching element. It throws if
        /// the server leaves that element out.
        /// </summary>
        private static string ReadProperty(WebDAVConnection con, string file, string name, string ns)
        {
            using (HttpWebResponse response = con.GetItemProperty(file, new[] { name }, new[] { ns }))
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(response.GetResponseStream());
                return xml.GetElementsByTagName(name, ns)[0].InnerText;
            }
        }

        [Fact]
        public void PartialMd5MatchesTheLocalBytes()
        {
            WebDAVConnection con = fx.Connect();
            byte[] body = new byte[1000];
            // A fixed seed gives the same 1000 bytes on every run.
            new Random(11).NextBytes(body);
            string file = fx.Put(con, "md5-11.bin", body);
            using (MD5 md5 = MD5.Create())
            {
                // The range passed to GetMD5 includes both ends: 100 to 499 covers 400 bytes,
                // which matches ComputeHash(body, 100, 400).
                Assert.Equal(md5.ComputeHash(body, 100, 400), con.GetMD5(file, 100, 499));
            }
        }

        [Fact]
        public void EarlierVersionsAreListedAndDownloaded()
        {
            WebDAVConnection con = fx.Connect();
            string file = null;
            // Three puts of the same name leave the current file plus two earlier versions.
            foreach (string content in new[] { "one", "two!", "three" })
            {
                file = fx.Put(con, "ver12.txt", Encoding.ASCII.GetBytes(content));
            }

            XmlDocument xml = new XmlDocument();
            using (HttpWebResponse response = con.GetFileVersioning(file, new[] { "version-name", "getcontentlength", "getlastmodified" }))
            {
                xml.Load(response.GetResponseStream());
            }
            var versions = FileVersioningData.CreateListFromXML(file, xml);
            // Two versions are listed, so the current one is not among them.
            Assert.Equal(2, versions.Count);
            using (RequestCapture capture = new RequestCapture("207 Multi-Status", "<D:multistatus xmlns:D=\"DAV:\"/>"))
            {
                // Prefixing the capture URL sends the request to the capture, whose recorded head
                // must carry the expected User-Agent.
                con.GetFileVersioning(capture.Url + file, new[] { "version-name" }).Close();
                Assert.Contains("\r\nUser-Agent: Proself-Servlet/", capture.Head);
            }
            // Version "1" is the first upload, "one", hence its size of 3.
            FileVersioningData first = versions.Find(v => v.VersionName == "1");
            Assert.Equal(3, first.FileSize);
            Assert.NotEqual("", first.Lastmodified);

            // The download goes to a folder beside the server's folder, whose name ends in
            // "-local".
            string local = Path.Combine(fx.Server.Folder + "-local", "ver12-1.txt");
            DownloadThread dt = con.FileDownload(local, first.ProselfPath);
            // The download runs on its own thread. The test waits up to 60 seconds, and Errors
            // stays null on success.
            Assert.True(dt.Thread.Join(60000));
            Assert.Null(dt.Errors);
            Assert.Equal("one", File.ReadAllText(local));
        }

        [Fact]
        public void HeadAnswersAndPostDeliversItsParameters()
        {
            WebDAVConnection con = fx.Connect();
            fx.Put(con, "head13.txt", Encoding.ASCII.GetBytes("h"));
            Assert.True(con.HeadMethod(fx.Server.HomeUrl + "head13.txt"));
            // HEAD on a missing file throws rather than returning false.
            Assert.Throws<SendHeadMethodException>(() => con.HeadMethod(fx.Server.HomeUrl + "missing13.txt"));

            Hashtable data = new Hashtable();
            data["name"] = "alice";
            data["word"] = "日本";
            // The server answers with the posted fields, and reading the response as UTF-8 shows
            // the Japanese value came through intact.
            using (StreamReader reader = new StreamReader(con.PostMethod(fx.Server.HomeUrl, data), Encoding.UTF8))
            {
                string answer = reader.ReadToEnd();
                Assert.Contains("name=alice", answer);
                Assert.Contains("word=日本", answer);
            }
        }
    }
}
