/*
 * Checks folder listing, property reads, existence and collection tests, and the quota check of
 * the file-size query. Each test writes its own folder straight into the server's home folder,
 * then reads it through the connection made in the constructor. xUnit builds the class anew for
 * each test, so each test gets a fresh connection while the fixture and its server are shared
 * across the collection. Two private helpers load a response stream as XML and pick a named
 * property out of a listing entry.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Xml;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Exceptions;
using Xunit;

namespace ElriBex.Tests.Connection
{
    // In the collection of the other connection tests: the library keeps one certificate policy per host for the
    // whole process, so connections to 127.0.0.1 made in parallel would replace the HTTPS test's policy.
    [Collection("ConnectionJobs")]
    public class ListingTests
    {
        private readonly ConnectionJobsFixture fixture;
        private readonly WebDAVConnection con;

        public ListingTests(ConnectionJobsFixture fixture)
        {
            this.fixture = fixture;
            // A new instance is made for every test, so no connection state carries over between
            // tests.
            this.con = fixture.Connect();
        }

        [Fact]
        public void FileListHoldsFilesFoldersAndNamesWithSpacesAndJapanese()
        {
            fixture.PutOnDisk("list/file.txt", new byte[] { 1, 2, 3 });
            fixture.PutOnDisk("list/a b 日本語.txt", new byte[] { 4 });
            Directory.CreateDirectory(Path.Combine(fixture.Server.HomeFolder, "list", "sub"));
            bool writable;

            // The keys are the server paths of the children only; the listed folder itself is not
            // among the three. The out flag reports whether the folder can be written.
            Hashtable files = con.GetFileList(fixture.Server.HomeUrl + "list", fixture.Server.BaseUrl, out writable);

            // Hashtable order is unspecified, so the keys are copied out and sorted ordinally
            // before the comparison. Ordinal order puts "a b …" before "file.txt" and "sub".
            string[] keys = (string[])new ArrayList(files.Keys).ToArray(typeof(string));
            Array.Sort(keys, StringComparer.Ordinal);
            Assert.Equal(new[] { "/dav/alice/list/a b 日本語.txt", "/dav/alice/list/file.txt", "/dav/alice/list/sub" }, keys);
            Assert.True(writable);
            // Each value is an array of property nodes. The length "3" matches the three bytes
            // written above.
            Assert.Equal("3", Prop((XmlNode[])files["/dav/alice/list/file.txt"], "getcontentlength").InnerText);
            // A folder's resourcetype holds a "collection" element as its first child.
            Assert.Equal("collection", Prop((XmlNode[])files["/dav/alice/list/sub"], "resourcetype").FirstChild.LocalName);
        }

        [Fact]
        public void ReadOnlyFolderListsAsNotWritable()
        {
            Directory.CreateDirectory(Path.Combine(fixture.Server.HomeFolder, "frozen"));
            // Marking the folder read-only through the connection is what makes its listing report
            // it as not writable.
            con.FileSetReadOnly("dav/alice/frozen", true);
            bool writable;

            con.GetFileList(fixture.Server.HomeUrl + "frozen", fixture.Server.BaseUrl, out writable);

            Assert.False(writable);
        }

        [Fact]
        public void PropertiesOfFilesAndFolders()
        {
            fixture.PutOnDisk("props/data.bin", new byte[] { 1, 2, 3, 4, 5 });
            string folder = "dav/alice/props";
            string file = folder + "/data.bin";

            using (HttpWebResponse res = con.GetCollectionProperty(folder))
            {
                // Listing the folder returns one response for the folder itself and one for its
                // single file, hence 2.
                Assert.Equal(2, Load(res.GetResponseStream()).GetElementsByTagName("response", "DAV:").Count);
            }
            using (HttpWebResponse res = con.GetItemProperty(file))
            {
                Assert.Equal("5", Load(res.GetResponseStream()).GetElementsByTagName("getcontentlength", "DAV:")[0].InnerText);
            }
            // Only the named properties come back, each in its own namespace. MD5 is read from the
            // custom namespace, and displayname was not asked for, so it is absent.
            using (HttpWebResponse res = con.GetItemProperty(file, new[] { "getcontentlength", "MD5" }, new[] { "DAV:", "http://www.elribex.co.jp/proself/" }))
            {
                XmlDocument doc = Load(res.GetResponseStream());
                Assert.Equal("7cfdd07889b3295d6a550914ab35e068", doc.GetElementsByTagName("MD5", "http://www.elribex.co.jp/proself/")[0].InnerText);
                Assert.Equal(0, doc.GetElementsByTagName("displayname", "DAV:").Count);
            }
            // This overload returns the text of a single property instead of the response.
            Assert.Equal("5", con.GetItemProperty(file, "getcontentlength", "DAV:"));
            Assert.Equal("data.bin", Load(con.GetCollectionPropertyList(file)).GetElementsByTagName("displayname", "DAV:")[0].InnerText);
            Assert.Equal("props", Load(con.GetCollectionProperty(folder, "displayname")).GetElementsByTagName("displayname", "DAV:")[0].InnerText);
            // The capture answers with an empty multistatus so the call can finish. Its recorded
            // head shows the folder request was sent with depth 0, which covers the folder but not
            // its children.
            using (RequestCapture capture = new RequestCapture("207 Multi-Status", "<D:multistatus xmlns:D=\"DAV:\"/>"))
            {
                con.GetCollectionProperty(capture.Url + folder, "displayname").Close();
                Assert.Contains("\r\nDepth: 0\r\n", capture.Head);
            }
            Assert.True(con.IsCollection(folder));
            Assert.False(con.IsCollection(file));
            Assert.True(con.FileExsists(file));
            // A missing file gives false rather than an exception.
            Assert.False(con.FileExsists(folder + "/missing.bin"));
        }

        [Fact]
        public void FileSizeAsksWhetherAnUploadFitsTheQuota()
        {
            fixture.PutOnDisk("size/ten.bin", new byte[10]);
            string file = "dav/alice/size/ten.bin";

            // The second argument is the size of a planned upload. A 100-byte upload fits, and the
            // file's own size of 10 is returned.
            Assert.Equal(10, con.GetFileSize(file, 100));
            // An upload one byte over the quota raises InsufficientStorageException instead of
            // returning a size.
            Assert.Throws<InsufficientStorageException>(() => con.GetFileSize(file, ConnectionJobsFixture.Quota + 1));
            // The answer reads "used/limit". Used is at least 10 because of this file, but other
            // tests' files count too, hence the >= comparison.
            string[] quota = con.GetQuotaString("dav/alice/size").Split('/');
            Assert.True(long.Parse(quota[0]) >= 10);
            Assert.Equal(ConnectionJobsFixture.Quota.ToString(), quota[1]);
        }

        private static XmlDocument Load(Stream s)
        {
            XmlDocument doc = new XmlDocument();
            // The stream is disposed once loaded, so every caller hands it over, and response
            // streams are closed this way.
            using (s)
            {
                doc.Load(s);
            }
            return doc;
        }

        /// <summary>
        /// Looks through each node's children and returns the first one with a matching local name,
        /// or null when none matches.
        /// </summary>
        private static XmlNode Prop(XmlNode[] nodes, string name)
        {
            foreach (XmlNode prop in nodes)
            {
                foreach (XmlNode p in prop.ChildNodes)
                {
                    if (p.LocalName == name)
                    {
                        return p;
                    }
                }
            }
            return null;
        }
    }
}
