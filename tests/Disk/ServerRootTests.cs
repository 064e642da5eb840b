/*
 * Tests DAVSetting.GetServerRoot against the local test server in four ways: with a stored login,
 * through a proxy, through the login dialog, and over HTTPS with a self-signed certificate. A
 * DialogAnswerer answers the forms GetServerRoot opens as each test chooses, closing them by
 * default. Its caption list shows how many forms appeared.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ElriBex.Proself.ProselfDisk.Common;
using ElriBex.Tests.Connection;
using Xunit;

namespace ElriBex.Tests.Disk
{
    /// <summary>DAVSetting.GetServerRoot against the storage-server stand-in, with its login dialog and certificate prompt.</summary>
    [Collection("Disk application data")]
    public class ServerRootTests : IClassFixture<ConnectionJobsFixture>, IDisposable
    {
        private readonly FileServerProcess server;
        // Closes any dialog a test does not answer itself, so that none can hang.
        private readonly DialogAnswerer dialogs = new DialogAnswerer(f => f.Close());

        public ServerRootTests(ConnectionJobsFixture fixture)
        {
            server = fixture.Server;
        }

        public void Dispose()
        {
            dialogs.Dispose();
        }

        /// <summary>A setting for the stand-in's ${user} home, with or without a stored login.</summary>
        internal static DAVSetting Setting(string url, bool login)
        {
            // FullPath carries the ${user} placeholder. Without login, IsAuthentication is false
            // and no account is set, so GetServerRoot has to ask through its dialog.
            DAVSetting s = new DAVSetting();
            s.FullPath = url + "/dav/${user}";
            s.DisplayName = "disk-tests";
            s.LogManager.FileOption = false;
            s.IsAuthentication = login;
            if (login)
            {
                s.AuthInfo.UsrAcc = FileServerProcess.User;
                s.AuthInfo.Password = FileServerProcess.Password;
            }
            return s;
        }

        [Fact]
        public void StoredLoginGivesTheServerRoot()
        {
            Assert.Equal(server.BaseUrl + "/", Setting(server.BaseUrl, true).GetServerRoot());

            // through a proxy that asks for no login
            DAVSetting viaProxy = Setting(server.BaseUrl, true);
            viaProxy.UseProxy = true;
            viaProxy.ProxyAddress = server.BaseUrl + "/";
            // With the proxy pointed at the test server itself the root is the same, and neither
            // call opens a dialog.
            Assert.Equal(server.BaseUrl + "/", viaProxy.GetServerRoot());
            Assert.Empty(dialogs.Captions);
        }

        [Fact]
        public void LoginDialogAsksAgainAfterAWrongPasswordAndKeepsTheLogin()
        {
            DAVSetting s = Setting(server.BaseUrl, false);
            string[] passwords = { "wrong", FileServerProcess.Password };
            int asked = 0;
            bool retryShown = false;
            // Each login form gets the next password, the wrong one first. The first label's
            // visibility is recorded on every ask, so after two asks it tells whether the second
            // form showed its retry note.
            dialogs.Answer = f =>
            {
                retryShown = f.Controls.OfType<Label>().First().Visible;
                DialogAnswerer.Login(f, FileServerProcess.User, passwords[asked++]);
            };
            Assert.Equal(server.BaseUrl + "/", s.GetServerRoot());
            Assert.Equal(2, asked);
            Assert.True(retryShown);
            // The login typed into the dialog is kept on the setting, while IsAuthentication stays
            // false.
            Assert.Equal(FileServerProcess.User + "/" + FileServerProcess.Password, s.AuthInfo.UsrAcc + "/" + s.AuthInfo.Password);
            Assert.False(s.IsAuthentication);

            dialogs.Answer = f => DialogAnswerer.Click(f, DialogResult.Cancel);
            // Cancelling the dialog gives null; the caption count reaches 3, the two login forms
            // above plus this one.
            Assert.Null(Setting(server.BaseUrl, false).GetServerRoot());
            Assert.Equal(3, dialogs.Captions.Count);
        }

        [Fact]
        public void SelfSignedCertificateIsAcceptedThroughThePrompt()
        {
            // The untrusted-certificate prompt is answered Yes, after which the setting's policy
            // accepts an untrusted root.
            string https = server.StartTls();
            DAVSetting s = Setting(https, true);
            dialogs.Answer = f => DialogAnswerer.Click(f, DialogResult.Yes);
            Assert.Equal(https + "/", s.GetServerRoot());
            Assert.Single(dialogs.Captions);
            Assert.True(s.Policy.UntrustRoot);
        }
    }
}
