/*
 * Tests WebDAVResource operations against the local test server, on a connection built the way a
 * disk setting builds one. GetServerRoot supplies the root, Connect applies the setting's policy,
 * HTTP version and credentials, and ReplaceUserPath turns the ${user} path into the home path.
 * Files are placed straight into the server's home folder, and resources are then created through
 * Item, which queries the server. Lock, read-only and share state are changed through one resource
 * and verified through freshly created ones, so the checks reflect what the server holds. A
 * DialogAnswerer closes or answers the error boxes the code opens.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Container;
using ElriBex.Proself.ProselfDisk.Common;
using ElriBex.Proself.ProselfDisk.Common.Util;
using ElriBex.Tests.Connection;
using Xunit;
using static ElriBex.Proself.Constants;

namespace ElriBex.Tests.Disk
{
    /// <summary>WebDAVResource's jobs against the storage-server stand-in, on a connection set up as GetServerRoot does.</summary>
    [Collection("Disk application data")]
    public class ResourceTests : IClassFixture<ConnectionJobsFixture>, IDisposable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ResourceTests));
        private readonly FileServerProcess server;
        private readonly string root;
        private readonly string home;
        private readonly WebDAVConnection con;
        // Closes any dialog a test does not answer itself, so that none can hang.
        private readonly DialogAnswerer dialogs = new DialogAnswerer(f => f.Close());

        public ResourceTests(ConnectionJobsFixture fixture)
        {
            server = fixture.Server;
            // Uses the stored-login setting of ServerRootTests; its server root is needed by Item
            // and by CreateFromHash.
            DAVSetting setting = ServerRootTests.Setting(server.BaseUrl, true);
            root = setting.GetServerRoot();
            con = Connect(setting);
            // Replaces the ${user} placeholder of the setting's path, giving the home path that
            // every test prefixes to item names.
            home = con.ReplaceUserPath(setting.FullPath);
        }

        public void Dispose()
        {
            dialogs.Dispose();
        }

        private static WebDAVConnection Connect(DAVSetting setting)
        {
            // Built from the setting's policy, log manager and display name, with its HTTP version
            // and credentials. IsDAVServer queries the full path once before the connection is
            // used.
            WebDAVConnection c = new WebDAVConnection(setting.Policy, setting.LogManager, setting.DisplayName);
            c.HttpVersion = setting.UseHttpVersion;
            c.AddCredential(setting.AuthInfo);
            c.IsDAVServer(setting.FullPath);
            return c;
        }

        private string Put(string name, string text)
        {
            string path = Path.Combine(server.HomeFolder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Queries the server for one item under the home path, so each call gives a new object
        /// holding the server's current state.
        /// </summary>
        private WebDAVResource Item(string name)
        {
            return WebDAVResource.CreateWebDAVItem(con, root, home + name, Log);
        }

        [Fact]
        public void ItemsOfAFileAndAFolderAndOfTheListing()
        {
            string local = Put("list/a.txt", "hello");
            Directory.CreateDirectory(Path.Combine(server.HomeFolder, "list", "sub"));
            // Marks the file Hidden through a custom property and the folder read-only on the
            // server, so the items' attributes can be checked against these settings.
            con.PutProperty(home + "list/a.txt", "proselfdisk-attributes", ((int)FileAttributes.Hidden).ToString(), "http://www.elribex.co.jp/proself/");
            con.FileSetReadOnly(home + "list/sub", true);

            WebDAVResource file = Item("list/a.txt");
            Assert.Equal(WebDAVResource.DAVContentType.File, file.ContentType);
            Assert.Equal(home + "list/a.txt", file.FullPath);
            Assert.Equal(5, file.FileSize);
            // The item's MD5 must match the hex MD5 of the body "hello", compared ignoring case.
            Assert.Equal(BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("hello"))).Replace("-", ""), file.MD5, true);
            Assert.Equal(FileLockType.None, file.LockType);
            // An unlocked, unshared file has an empty status column.
            Assert.Equal("", file.GetColumnValue());
            Assert.Equal(server.BaseUrl, file.PublicHost);
            DokanNet.FileInformation info = file.FileInformation;
            Assert.Equal("a.txt", info.FileName);
            Assert.Equal(5, info.Length);
            Assert.Equal(FileAttributes.Hidden, info.Attributes);
            // Write times need only agree within one second, allowing for different rounding on
            // the server.
            Assert.InRange((info.LastWriteTime.Value - File.GetLastWriteTime(local)).Duration().TotalSeconds, 0, 1);

            WebDAVResource folder = Item("list/sub/");
            Assert.Equal(WebDAVResource.DAVContentType.Directory, folder.ContentType);
            Assert.True(folder.ServerFolderReadOnly);
            // The read-only server folder shows as Directory plus ReadOnly; its unmarked parent is
            // not read-only.
            Assert.Equal(FileAttributes.Directory | FileAttributes.ReadOnly, folder.FileInformation.Attributes);
            Assert.False(Item("list/").ServerFolderReadOnly);

            // Items built from the folder listing must carry the same path, size, MD5, time,
            // attributes and public host as the item built by querying the file alone.
            WebDAVResource[] items = WebDAVResource.CreateFromHash(con.GetFileList(home + "list/", root), root, con.PublicHost, Log);
            Assert.Equal(new[] { "a.txt", "sub" }, items.Select(i => i.FileName).OrderBy(n => n));
            WebDAVResource listed = items.Single(i => i.FileName == "a.txt");
            Assert.Equal(string.Join("|", file.FullPath, file.FileSize, file.MD5, file.FileLastModified, file.Attributes, file.PublicHost),
                string.Join("|", listed.FullPath, listed.FileSize, listed.MD5, listed.FileLastModified, listed.Attributes, listed.PublicHost));
            Assert.Equal(WebDAVResource.DAVContentType.Directory, items.Single(i => i.FileName == "sub").ContentType);
        }

        [Fact]
        public void LockAndReadOnlyAreSeenOnTheServerAndExcludeEachOther()
        {
            Put("lock.txt", "x");
            WebDAVResource r = Item("lock.txt");
            // After locking through r, a fresh item sees Locked, a lock discovery and the column
            // value L. While the file is locked, FileReadOnlyOperate leaves the state Locked.
            r.FileLockOperate(con, true);
            Assert.Equal(FileLockType.Locked, r.LockType);
            WebDAVResource seen = Item("lock.txt");
            Assert.Equal(FileLockType.Locked, seen.LockType);
            Assert.NotNull(seen.LockDiscovery);
            Assert.Equal("L", seen.GetColumnValue());
            r.FileReadOnlyOperate(con);
            Assert.Equal(FileLockType.Locked, Item("lock.txt").LockType);

            // Unlocking clears the state both on r and on the server.
            r.FileLockOperate(con, false);
            Assert.Equal(FileLockType.None, r.LockType);
            Assert.Equal(FileLockType.None, Item("lock.txt").LockType);

            // FileReadOnlyOperate toggles. The first call gives ReadOnly, with the ReadOnly
            // attribute and column R, and locking then leaves it ReadOnly. The second call clears
            // it back to None.
            r.FileReadOnlyOperate(con);
            seen = Item("lock.txt");
            Assert.Equal(FileLockType.ReadOnly, seen.LockType);
            Assert.Equal(FileAttributes.ReadOnly, seen.FileInformation.Attributes);
            Assert.Equal("R", seen.GetColumnValue());
            r.FileLockOperate(con, true);
            Assert.Equal(FileLockType.ReadOnly, Item("lock.txt").LockType);
            r.FileReadOnlyOperate(con);
            Assert.Equal(FileLockType.None, Item("lock.txt").LockType);
        }

        [Fact]
        public void LockHeldByAnotherConnectionIsShownAndLeavesTheStateAlone()
        {
            Put("other.txt", "x");
            WebDAVResource r = Item("other.txt");
            // A second setting and connection with the same login take the lock, so it is held by
            // a connection other than con.
            DAVSetting second = ServerRootTests.Setting(server.BaseUrl, true);
            second.GetServerRoot();
            Assert.True(Connect(second).FileLock(home + "other.txt"));
            // Locking through con then shows one box, captioned Error, answered with OK; r's lock
            // state stays None.
            dialogs.Answer = f => DialogAnswerer.Click(f, DialogResult.OK);
            r.FileLockOperate(con, true);
            Assert.Equal(new[] { "Error" }, dialogs.Captions);
            Assert.Equal(FileLockType.None, r.LockType);
        }

        [Fact]
        public void DeliveryShareIsCreatedThenCancelled()
        {
            Put("share.txt", "x");
            WebDAVResource r = Item("share.txt");
            // A new share returns an address under the server's /public/ path, and a fresh item
            // reports the same address and IsWebDelivery. With both a lock and a share the column
            // reads LP.
            string address = r.FileDeliveryOperate(con, new WebPublicParameter(), false);
            Assert.StartsWith(server.BaseUrl + "/public/", address);
            WebDAVResource seen = Item("share.txt");
            Assert.Equal(address, seen.WebPublicAddress);
            Assert.True(seen.IsWebDelivery);
            r.FileLockOperate(con, true);
            Assert.Equal("LP", Item("share.txt").GetColumnValue());
            r.FileLockOperate(con, false);

            // On a file already shared the same call cancels the share and returns an empty
            // string; calling it again shares anew.
            Assert.Equal("", r.FileDeliveryOperate(con, new WebPublicParameter(), false));
            Assert.Equal("", Item("share.txt").WebPublicAddress);

            Assert.NotEqual("", r.FileDeliveryOperate(con, new WebPublicParameter(), false));
            // stale is read while the share exists; after r cancels it, cancelling through stale
            // again must not open a dialog, as the single caption counted at the end shows.
            WebDAVResource stale = Item("share.txt");
            r.FileWebPublicCancel(con);
            Assert.Equal("", r.WebPublicAddress);
            Assert.Equal("", Item("share.txt").WebPublicAddress);
            stale.FileWebPublicCancel(con);

            // Folder type upload on a file gives an empty result, one error box and no share.
            WebPublicParameter folderParam = new WebPublicParameter();
            folderParam.FolderType = "upload";
            Assert.Equal("", Item("share.txt").FileDeliveryOperate(con, folderParam, false));
            Assert.Single(dialogs.Captions);
            Assert.Equal("", Item("share.txt").WebPublicAddress);
        }

        [Fact]
        public void VersionListsFromTheServersVersionTree()
        {
            string local = Path.Combine(server.Folder + "-local.txt");
            foreach (string body in new[] { "one", "second", "third!" })
            {
                File.WriteAllText(local, body);
                // The name contains braces, which the version paths checked below keep unchanged.
                ElriBex.Proself.Connection.Thread.UploadThread up = con.FileUpload(local, home + "v{1}.txt", 0, false, null, null);
                up.Thread.Join();
                Assert.Null(up.Errors);
            }
            File.Delete(local);

            XmlDocument doc = new XmlDocument();
            // Asks the version tree for name, length and modification time, then parses the XML
            // for the file's /dav/ path.
            using (HttpWebResponse res = con.GetFileVersioning(home + "v{1}.txt", new[] { "version-name", "getcontentlength", "getlastmodified" }))
            {
                doc.Load(res.GetResponseStream());
            }
            var versions = FileVersioningData.CreateListFromXML("/dav/alice/v{1}.txt", doc);
            // Three uploads give two listed versions: 1 with 3 bytes ("one") and 2 with 6 bytes
            // ("second"); the current content is not among them. Each path is the file path
            // followed by /.$n$.
            Assert.Equal(new[] { "1:3:/dav/alice/v{1}.txt/.$1$", "2:6:/dav/alice/v{1}.txt/.$2$" }, versions.Select(v => v.VersionName + ":" + v.FileSize + ":" + v.ProselfPath));
            Assert.All(versions, v => Assert.False(string.IsNullOrEmpty(v.Lastmodified)));
            // WebDAVResource.CreateListFromXML must produce the same list as
            // FileVersioningData.CreateListFromXML.
            Assert.Equal(versions.Select(v => v.VersionName + v.FileSize + v.Lastmodified + v.ProselfPath),
                WebDAVResource.CreateListFromXML("/dav/alice/v{1}.txt", doc).Select(v => v.VersionName + v.FileSize + v.Lastmodified + v.ProselfPath));
        }
    }
}
