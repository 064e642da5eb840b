/*
 * Tests reading, writing and deriving values of DAVSetting's settings file, without a server. Each
 * test gets its own temporary folder, created after the message resources are loaded and deleted
 * afterwards. Files are written line by line as "key = value" text with encrypted secrets, then
 * loaded, saved and reloaded. They are compared through Saved, which joins every saved value into
 * one string. Other tests cover load and save errors, cloning, naming of new files in the
 * application-data folder, and the derived proxy address, HTTP version and temporary path.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ElriBex.Common.Encryption;
using ElriBex.Proself.Connection;
using ElriBex.Proself.ProselfDisk.Common;
using Xunit;

namespace ElriBex.Tests.Disk
{
    /// <summary>DAVSetting's settings file and the values derived from it (no server needed).</summary>
    [Collection("Disk application data")]
    public class SettingTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "disk-setting-" + Guid.NewGuid().ToString("N"));

        public SettingTests()
        {
            // A program using the library loads its messages first (SetUICulture does it too).
            Constants.LoadResource();
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>The values Save writes, as one comparable line.</summary>
        private static string Saved(DAVSetting s)
        {
            return string.Join("|", s.FullPath, s.ServerRoot, s.HttpVersion, s.DisplayName, s.LogManager.LogPath, s.LogManager.FileOption,
                s.LogManager.Level, s.IsAuthentication, s.AuthInfo.AuthType, s.AuthInfo.UsrAcc, s.AuthInfo.Password, s.CERFile,
                s.Policy.Expired, s.Policy.UntrustRoot, s.Policy.WrongUsage, s.UseProxy, s.UseAutoProxy, s.PacAddress,
                s.ProxyAddress, s.UseProxyAuth, s.ProxyAuth.UsrAcc, s.ProxyAuth.Password, s.UploadDivideSize, s.EncryptKey,
                s.Startup, s.StartupWait, s.Driveletter, s.NetworkDrive, s.TemporaryPath, s.ShowUserID, s.UserToLower,
                s.OptionsTimeout, s.CacheFileSize, s.OpenWithOffice, s.UseTrashBox, s.TrashBoxExpire);
        }

        [Fact]
        public void HandWrittenFileLoadsAndSaveReloadsTheSameValues()
        {
            // Sets every key, including a comment line, values containing = and non-ASCII text,
            // and mixed-case booleans. Secrets are encrypted with their own key strings. Load must
            // ignore two lines: one without an equals sign and a commented-out Password.
            string file = Write("hand.ini",
                "#接続先", "FullPath = http://127.0.0.1:8080/dav/${user}", "ServerRoot = http://127.0.0.1:8080/", "HTTPVersion = 1",
                "DisplayName = 事務所=本社", "LogPath = ${temp}disk.log", "LogOutput = false", "LogLevel = 3",
                "IsAuthentication = True", "AuthType = 1", "UsrAcc = alice",
                "Password = " + StringEncryption.EncryptString("secret", "Proself Client"), "CERFile = ",
                "expired = True", "untrustroot = false", "wrongusage = TRUE",
                "Proxy = true", "AutoProxy = false", "PacAddress = http://127.0.0.1/proxy.pac", "ProxyAddress = http://127.0.0.1:3128/",
                "ProxyAuth = true", "ProxyUsrAcc = carol", "ProxyPassword = " + StringEncryption.EncryptString("pw", "Proself Client Proxy"),
                "UploadDivideSize = 1048576", "EncryptKey = " + StringEncryption.EncryptString("key1", "Proself Client EncryptKey"),
                "OpenWithOffice = false", "StartUp = true", "StartUpWait = 15", "DriveLetter = Q:\\", "NetworkDrive = true",
                "UseTrashBox = true", "TrashBoxExpire = 7", "TemporaryPath = D:\\Work", "ShowUserID = true", "UserToLower = true",
                "OptionsTimeout = 5000", "CacheFileSize = 300", "no equals sign here", "# Password = ignored");

            DAVSetting s = new DAVSetting();
            Assert.True(s.Load(file));
            Assert.Equal(file, s.SettingFile);
            // Load appends a slash to FullPath and gives the credentials ServerRoot as request
            // URI; HTTPVersion 1 reads as 1.0 and AuthType 1 as NTLM.
            Assert.Equal("http://127.0.0.1:8080/dav/${user}/", s.FullPath);
            Assert.Equal("http://127.0.0.1:8080/", s.AuthInfo.RequestUri);
            Assert.Equal(HTTPVersion.VER10, s.HttpVersion);
            Assert.Equal("事務所=本社", s.DisplayName);
            // ${temp} in LogPath becomes the system temp folder.
            Assert.Equal(Path.GetTempPath() + "disk.log", s.LogManager.LogPath);
            Assert.Equal(AuthType.NTLM, s.AuthInfo.AuthType);
            Assert.Equal("alice/secret", s.AuthInfo.UsrAcc + "/" + s.AuthInfo.Password);
            Assert.Equal("carol/pw/key1", s.ProxyAuth.UsrAcc + "/" + s.ProxyAuth.Password + "/" + s.EncryptKey);
            Assert.True(s.Policy.Expired && !s.Policy.UntrustRoot && s.Policy.WrongUsage && s.UseProxy && s.UseProxyAuth);
            Assert.Equal("http://127.0.0.1:3128/", s.ProxyAddress);
            Assert.Equal(1048576, s.UploadDivideSize);
            Assert.False(s.OpenWithOffice);
            Assert.True(s.Startup && s.NetworkDrive && s.UseTrashBox && s.ShowUserID && s.UserToLower);
            Assert.Equal(new[] { 15, 7, 5000, 300, 3 }, new[] { s.StartupWait, s.TrashBoxExpire, s.OptionsTimeout, s.CacheFileSize, s.LogManager.Level });
            Assert.Equal("Q:\\", s.Driveletter);
            Assert.Equal("D:\\Work", s.TemporaryPath);

            string copy = Path.Combine(dir, "copy.ini");
            // Saving to another path makes it the SettingFile, and reloading that copy must give
            // back every value Saved lists.
            s.Save(copy);
            Assert.Equal(copy, s.SettingFile);
            DAVSetting reloaded = new DAVSetting(copy);
            Assert.Equal(Saved(s), Saved(reloaded));
        }

        [Fact]
        public void SaveDropsCredentialsWhenAuthenticationIsOffAndOmitsDefaults()
        {
            // The second, unencrypted Password line does not replace the first line's decrypted
            // value.
            DAVSetting s = new DAVSetting(Write("a.ini", "FullPath = http://h/dav/", "IsAuthentication = false", "UsrAcc = alice",
                "Password = " + StringEncryption.EncryptString("secret", "Proself Client"), "CacheFileSize = 0", "OptionsTimeout = 0",
                "Password = not encrypted"));
            Assert.Equal("secret", s.AuthInfo.Password);
            // A CacheFileSize of 0 is replaced by the default.
            Assert.Equal(DAVSetting.DEFAULT_CACHE_FILE_SIZE, s.CacheFileSize);
            s.Save();

            string text = File.ReadAllText(s.SettingFile);
            // With authentication off, Save writes UsrAcc with an empty value and leaves out the
            // unset EncryptKey, ServerRoot and the default-valued sizes. The reloaded setting has
            // no password, and the unwritten OptionsTimeout reads back as -1.
            Assert.Contains("UsrAcc = " + Environment.NewLine, text);
            Assert.DoesNotContain("EncryptKey", text);
            Assert.DoesNotContain("CacheFileSize", text);
            Assert.DoesNotContain("OptionsTimeout", text);
            Assert.DoesNotContain("ServerRoot", text);
            DAVSetting reloaded = new DAVSetting(s.SettingFile);
            Assert.Null(reloaded.AuthInfo.Password);
            Assert.Equal(-1, reloaded.OptionsTimeout);

            // a file that cannot be written is not taken for saved
            string unwritable = Path.Combine(dir, "missing", "b.ini");
            // Saving into a missing folder throws an IOException and leaves SettingFile at the
            // earlier path.
            Assert.ThrowsAny<IOException>(() => s.Save(unwritable));
            Assert.Equal(Path.Combine(dir, "a.ini"), s.SettingFile);
        }

        [Fact]
        public void MissingFileThrowsAndBadNumberEndsTheLoadWithAnErrorBox()
        {
            string missing = Path.Combine(dir, "none.ini");
            // A missing file throws FileNotFoundException naming that path, with a non-empty
            // message.
            FileNotFoundException e = Assert.Throws<FileNotFoundException>(() => new DAVSetting().Load(missing));
            Assert.Equal(missing, e.FileName);
            Assert.False(string.IsNullOrEmpty(e.Message));

            DAVSetting s = new DAVSetting();
            using (DialogAnswerer answerer = new DialogAnswerer(f => DialogAnswerer.Click(f, DialogResult.OK)))
            {
                // A non-numeric StartUpWait stops the load: Load returns false after one error
                // box. DisplayName, read before the bad line, is kept, while DriveLetter after it
                // is not read and stays C:\.
                Assert.False(s.Load(Write("bad.ini", "DisplayName = before", "StartUpWait = soon", "DriveLetter = Z:\\")));
                Assert.Single(answerer.Captions);
            }
            Assert.Equal("before", s.DisplayName);
            Assert.Equal("C:\\", s.Driveletter);
        }

        [Fact]
        public void CloneCopiesOnlyTheConnectionSettings()
        {
            DAVSetting s = new DAVSetting(Write("c.ini", "FullPath = http://h/dav/${user}/", "DisplayName = x", "IsAuthentication = true",
                "UsrAcc = alice", "Password = " + StringEncryption.EncryptString("secret", "Proself Client"), "AuthType = 1", "HTTPVersion = 1",
                "EncryptKey = " + StringEncryption.EncryptString("key1", "Proself Client EncryptKey"), "untrustroot = true", "Proxy = true", "ProxyAddress = http://p:8080/", "ProxyAuth = true", "ProxyUsrAcc = carol",
                "UploadDivideSize = 99", "AutoProxy = true", "PacAddress = file:///p.pac", "StartUp = true", "DriveLetter = Q:\\"));
            // ServerRoot and the proxy password are set after loading, so the clone must pick up
            // these in-memory values too.
            s.ServerRoot = "http://h/";
            s.ProxyAuth.Password = "pw";

            // The clone has the same connection values, including the decrypted login and key, in
            // new AuthInfo, ProxyAuth and Policy objects. Drive values such as StartUp and
            // DriveLetter keep their defaults.
            DAVSetting c = (DAVSetting)s.Clone();
            Assert.Equal(string.Join("|", s.FullPath, s.DisplayName, s.IsAuthentication, s.Policy.UntrustRoot, s.UseProxy, s.ProxyAddress,
                s.UseProxyAuth, s.ProxyAuth.UsrAcc, s.ProxyAuth.Password, s.ServerRoot, s.UploadDivideSize, s.UseAutoProxy, s.PacAddress,
                "alice", "secret", AuthType.NTLM, "key1", HTTPVersion.VER10),
                string.Join("|", c.FullPath, c.DisplayName, c.IsAuthentication, c.Policy.UntrustRoot, c.UseProxy, c.ProxyAddress,
                c.UseProxyAuth, c.ProxyAuth.UsrAcc, c.ProxyAuth.Password, c.ServerRoot, c.UploadDivideSize, c.UseAutoProxy, c.PacAddress,
                c.AuthInfo.UsrAcc, c.AuthInfo.Password, c.AuthInfo.AuthType, c.EncryptKey, c.HttpVersion));
            Assert.NotSame(s.AuthInfo, c.AuthInfo);
            Assert.NotSame(s.ProxyAuth, c.ProxyAuth);
            Assert.NotSame(s.Policy, c.Policy);
            Assert.False(c.Startup);
            Assert.Equal("C:\\", c.Driveletter);
        }

        [Fact]
        public void SettingFilesAreFoundAndNumberedInTheApplicationDataFolder()
        {
            // Counted before saving, so the new file shows up as exactly one more; the
            // application-data folder exists after this call.
            string[] before = DAVSetting.GetAllSettingFiles();
            Assert.True(Directory.Exists(Constants.ApplicationDataDir));

            // GetEmptyFileName returns the same name until a file of that name is saved. After
            // saving it and adding an .INI and a .txt file of another name, the list grows by one,
            // and that entry is the saved file.
            string first = DAVSetting.GetEmptyFileName();
            Assert.EndsWith(".ini", first);
            Assert.Equal(first, DAVSetting.GetEmptyFileName());
            string other = Constants.ApplicationDataDir + "other-" + Guid.NewGuid().ToString("N");
            try
            {
                new DAVSetting().Save(first);
                File.WriteAllText(other + ".INI", "");
                File.WriteAllText(other + ".txt", "");
                Assert.NotEqual(first, DAVSetting.GetEmptyFileName());

                string[] after = DAVSetting.GetAllSettingFiles();
                Assert.Equal(before.Length + 1, after.Length);
                Assert.Contains(after, f => Unix(f) == Unix(first));
            }
            finally
            {
                File.Delete(first);
                File.Delete(other + ".INI");
                File.Delete(other + ".txt");
            }
        }

        /// <summary>
        /// Turns backslashes into slashes and collapses doubled slashes, so the same path built
        /// with different separators compares equal.
        /// </summary>
        private static string Unix(string path)
        {
            return path.Replace('\\', '/').Replace("//", "/");
        }

        [Fact]
        public void ProxyAddressAndHttpVersionFollowTheSettings()
        {
            // A proxy address without a trailing slash gets one.
            DAVSetting s = new DAVSetting(Write("p.ini", "FullPath = http://h/dav/", "Proxy = true", "AutoProxy = false", "ProxyAddress = http://proxy.example:3128"));
            Assert.Equal("http://proxy.example:3128/", s.GetProxyAddress());

            // With HTTPVersion absent from the file, proxy on gives 1.0 and proxy off gives 1.1;
            // an explicit HTTPVersion wins either way.
            Assert.Equal(new Version(1, 0), s.UseHttpVersion);
            s.UseProxy = false;
            Assert.Equal(new Version(1, 1), s.UseHttpVersion);
            foreach (bool proxy in new[] { true, false })
            {
                s.UseProxy = proxy;
                s.HttpVersion = HTTPVersion.VER10;
                Assert.Equal(new Version(1, 0), s.UseHttpVersion);
                s.HttpVersion = HTTPVersion.VER11;
                Assert.Equal(new Version(1, 1), s.UseHttpVersion);
            }
            // An empty proxy address stays empty.
            s.ProxyAddress = "";
            Assert.Equal("", s.GetProxyAddress());
        }

        [Fact]
        public void TemporaryPathGetsTheProgramFolder()
        {
            DAVSetting s = new DAVSetting();
            // With or without a trailing backslash, the program folder name is appended exactly
            // once.
            s.TemporaryPath = "D:\\Work\\";
            Assert.Equal("D:\\Work\\Proself Disk", s.ReplacedTemporaryPath);
            s.TemporaryPath = "D:\\Work";
            Assert.Equal("D:\\Work\\Proself Disk", s.ReplacedTemporaryPath);

            // ${temp} becomes the system temp folder with the program folder below it.
            s.TemporaryPath = "${temp}";
            string folder = s.ReplacedTemporaryPath;
            Assert.StartsWith(Path.GetTempPath(), folder);
            Directory.CreateDirectory(folder);
            Assert.True(Directory.Exists(Path.Combine(Path.GetTempPath(), "Proself Disk")));
        }
    }
}
