/*
 * Runs the connection against the shared test server to check certificate handling and request
 * logging. A self-signed root is refused until the policy is told to accept it, and the check on
 * each certificate problem matches the policy's switches or, for a host without a policy, the
 * framework's error flags. The log test confirms that requests and responses reach the log4net
 * logger named after the connection, with the credential masked. The fixture starts its TLS port
 * lazily, on first need, and a nested subclass of the connection lets the tests call its
 * certificate callback directly.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Exceptions;
using ElriBex.Proself.Connection.Log;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Xunit;

namespace ElriBex.Tests.Connection
{
    /// <summary>Jobs 15 and 16: HTTPS through the TLS front, and the request/response log.</summary>
    [Collection("ConnectionJobs")]
    public class HttpsLogTests
    {
        /// <summary>
        /// The collection fixture is shared by every test class in "ConnectionJobs" and holds the
        /// running file server.
        /// </summary>
        private readonly ConnectionJobsFixture fx;

        public HttpsLogTests(ConnectionJobsFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void SelfSignedServerIsRefusedUntilItsRootIsAccepted()
        {
            // by name: the policy is kept per host in a static table, which the other tests fill for 127.0.0.1
            string https = (fx.Server.TlsPort == 0 ? fx.Server.StartTls() : "https://127.0.0.1:" + fx.Server.TlsPort).Replace("127.0.0.1", "localhost");
            // The connection built with this policy is what ties it to the localhost URL.
            // UntrustRoot is still unset, so the first request must fail.
            CustomCertificatePolicy policy = new CustomCertificatePolicy();
            policy.ServerURL = https;
            WebDAVConnection con = new WebDAVConnection(policy, new LogManager(), "HttpsLogTests");
            con.AddCredential(FileServerProcess.User, FileServerProcess.Password);

            // The first request fails with the trust exception, which carries a message, and the
            // policy records an untrusted root as its last problem.
            TrustFailureException ex = Assert.Throws<TrustFailureException>(() => con.IsDAVServer(https + "/dav/alice/"));
            Assert.False(string.IsNullOrEmpty(ex.Message));
            Assert.Equal((int)CertificateProblem.UNTRUSTEDROOT, policy.LastCertificateProblem);

            // With UntrustRoot set, the same connection and policy now pass the check for both
            // calls.
            policy.UntrustRoot = true;
            Assert.True(con.IsDAVServer(https + "/dav/alice/"));
            Assert.True(con.FileExsists(https + "/dav/alice/"));
        }

        /// <summary>Calls the connection's certificate check as the framework does for a request.</summary>
        private sealed class CertificateCheck : WebDAVConnection
        {
            private CertificateCheck() : base("HttpsLogTests")
            {
            }

            /// <summary>
            /// The request object only lets the callback see which host the check is for. Creating
            /// it sends nothing, and the chain argument is passed as null.
            /// </summary>
            public static bool Accepts(string url, X509Certificate certificate, SslPolicyErrors errors)
            {
                return RemoteCertificateValidationCallback(WebRequest.Create(url), certificate, null, errors);
            }
        }

        [Fact]
        public void CertificateProblemsAreTakenForWhatTheyAre()
        {
            if (fx.Server.TlsPort == 0)
            {
                fx.Server.StartTls();
            }
            // The server's certificate file is loaded here. The outcomes below are driven by the
            // host and the error flags passed with it.
            X509Certificate certificate = new X509Certificate(fx.Server.CertificateFile);

            // a name that does not match is refused, even where a wrong usage is accepted
            CustomCertificatePolicy policy = new CustomCertificatePolicy();
            policy.ServerURL = "https://mismatch.invalid/";
            policy.WrongUsage = true;
            // The connection object is not kept. Only its constructor's binding of the policy to
            // mismatch.invalid is needed by the checks that follow.
            new WebDAVConnection(policy, new LogManager(), "HttpsLogTests");
            // A name mismatch is recorded as CN_NO_MATCH and refused, even though the policy
            // accepts a wrong usage.
            Assert.False(CertificateCheck.Accepts("https://mismatch.invalid/dav/", certificate, SslPolicyErrors.RemoteCertificateNameMismatch));
            Assert.Equal((int)CertificateProblem.CN_NO_MATCH, policy.LastCertificateProblem);
            // Asking the policy directly shows its switches: the WRONG_USAGE code passes because
            // WrongUsage is true, while CN_NO_MATCH has no switch and fails.
            Assert.True(policy.CheckValidationResult(null, null, null, (int)CertificateProblem.WRONG_USAGE));
            Assert.False(policy.CheckValidationResult(null, null, null, (int)CertificateProblem.CN_NO_MATCH));

            // a host without a policy: a sound certificate is accepted, a broken one refused
            Assert.True(CertificateCheck.Accepts("https://nopolicy.invalid/", certificate, SslPolicyErrors.None));
            Assert.False(CertificateCheck.Accepts("https://nopolicy.invalid/", certificate, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void RequestsAndResponsesAreLoggedWithCredentialsMasked()
        {
            // the connection writes to the log4net logger named after it
            string name = "HttpsLogTests-" + Guid.NewGuid().ToString("N");
            MemoryAppender memory = new MemoryAppender();
            // A log4net appender must be activated before it takes events.
            memory.ActivateOptions();
            Logger logger = (Logger)log4net.LogManager.GetLogger(name).Logger;
            logger.AddAppender(memory);
            // log4net treats an unconfigured hierarchy as disabled and drops events, so the
            // repository is marked configured by hand.
            logger.Repository.Configured = true;

            CustomCertificatePolicy policy = new CustomCertificatePolicy();
            policy.ServerURL = fx.Server.BaseUrl;
            WebDAVConnection con = new WebDAVConnection(policy, new LogManager(), name);
            con.AddCredential(FileServerProcess.User, FileServerProcess.Password);
            // With RequestServer set, the relative path "dav/alice/" below resolves against the
            // server's base URL.
            con.RequestServer = fx.Server.BaseUrl;
            Assert.True(con.IsDAVServer(fx.Server.HomeUrl));
            Assert.True(con.FileExsists("dav/alice/"));

            // The messages are joined with '\n', so the Authorization check below can match the
            // header at the start of a line.
            string log = string.Join("\n", memory.GetEvents().Select(e => e.RenderedMessage));
            Assert.Contains("OPTIONS " + fx.Server.BaseUrl + "/dav/alice", log);
            Assert.Contains("PROPFIND " + fx.Server.BaseUrl + "/dav/alice", log);
            Assert.Contains("207 ", log);
            Assert.Contains("X-NG-Proself-Version: ", log);
            string basic = Convert.ToBase64String(Encoding.ASCII.GetBytes(FileServerProcess.User + ":" + FileServerProcess.Password));
            // The header is logged with its value replaced by X's. The next two asserts check that
            // neither the base64 Basic pair nor the raw password appears anywhere.
            Assert.Contains("\nAuthorization: XXXXXXXX", log);
            Assert.DoesNotContain(basic, log);
            Assert.DoesNotContain(FileServerProcess.Password, log);
        }
    }
}
