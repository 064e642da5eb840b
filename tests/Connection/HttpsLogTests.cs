using System;
using System.Linq;
using System.Text;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Exceptions;
using ElriBex.Proself.Connection.Log;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using Xunit;

namespace ElriBex.Tests.Connection
{
    /// <summary>Jobs 15 and 16: HTTPS through the TLS front, and the request/response log.</summary>
    [Collection("ConnectionJobs")]
    public class HttpsLogTests
    {
        private readonly ConnectionJobsFixture fx;

        public HttpsLogTests(ConnectionJobsFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void SelfSignedServerIsRefusedUntilItsRootIsAccepted()
        {
            string https = fx.Server.TlsPort == 0 ? fx.Server.StartTls() : "https://127.0.0.1:" + fx.Server.TlsPort;
            CustomCertificatePolicy policy = new CustomCertificatePolicy();
            policy.ServerURL = https;
            WebDAVConnection con = new WebDAVConnection(policy, new LogManager(), "HttpsLogTests");
            con.AddCredential(FileServerProcess.User, FileServerProcess.Password);

            TrustFailureException ex = Assert.Throws<TrustFailureException>(() => con.IsDAVServer(https + "/dav/alice/"));
            Assert.False(string.IsNullOrEmpty(ex.Message));
            Assert.Equal((int)CertificateProblem.UNTRUSTEDROOT, policy.LastCertificateProblem);

            policy.UntrustRoot = true;
            Assert.True(con.IsDAVServer(https + "/dav/alice/"));
            Assert.True(con.FileExsists(https + "/dav/alice/"));
        }

        [Fact]
        public void RequestsAndResponsesAreLoggedWithCredentialsMasked()
        {
            string name = "HttpsLogTests-" + Guid.NewGuid().ToString("N");
            ILoggerRepository repository = log4net.LogManager.CreateRepository(name);
            MemoryAppender memory = new MemoryAppender();
            memory.ActivateOptions();
            BasicConfigurator.Configure(repository, memory);

            CustomCertificatePolicy policy = new CustomCertificatePolicy();
            policy.ServerURL = fx.Server.BaseUrl;
            WebDAVConnection con = new WebDAVConnection(policy, new LogManager(), name);
            con.AddCredential(FileServerProcess.User, FileServerProcess.Password);
            con.RequestServer = fx.Server.BaseUrl;
            Assert.True(con.IsDAVServer(fx.Server.HomeUrl));
            Assert.True(con.FileExsists("dav/alice/"));

            string log = string.Join("\n", memory.GetEvents().Select(e => e.RenderedMessage));
            Assert.Contains("OPTIONS " + fx.Server.BaseUrl + "/dav/alice", log);
            Assert.Contains("PROPFIND " + fx.Server.BaseUrl + "/dav/alice", log);
            Assert.Contains("207 ", log);
            Assert.Contains("X-NG-Proself-Version: ", log);
            string basic = Convert.ToBase64String(Encoding.ASCII.GetBytes(FileServerProcess.User + ":" + FileServerProcess.Password));
            Assert.Contains("\nAuthorization: XXXXXXXX", log);
            Assert.DoesNotContain(basic, log);
            Assert.DoesNotContain(FileServerProcess.Password, log);
        }
    }
}
