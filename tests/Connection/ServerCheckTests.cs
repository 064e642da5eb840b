/*
 * Two tests against the shared fixture server: one checks what the connection learned from the
 * server check, and one checks that a wrong password surfaces as UnauthorizedException carrying
 * the server's reason text.
 */
using System;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Exceptions;
using Xunit;

namespace ElriBex.Tests.Connection
{
    // In the collection of the other connection tests: the library keeps one certificate policy per host for the
    // whole process, so connections to 127.0.0.1 made in parallel would replace the HTTPS test's policy.
    [Collection("ConnectionJobs")]
    public class ServerCheckTests
    {
        private readonly ConnectionJobsFixture fixture;

        public ServerCheckTests(ConnectionJobsFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ServerCheckReadsCapabilitiesAndLoginPasses()
        {
            WebDAVConnection con = fixture.Connect();

            Assert.True(con.IsProself(fixture.FullPath));
            // The expected flags are exactly these five; any extra or missing permission fails the
            // comparison.
            Assert.Equal(ProselfPermission.ReadOnly | ProselfPermission.WebPublic | ProselfPermission.Delivery
                | ProselfPermission.WebPublicSendMail | ProselfPermission.DeliverySendMail, con.ProselfPermission);
            Assert.Equal("127.0.0.1:" + fixture.Server.Port, con.PublicHost);
            Assert.True(con.IsUnixOSServer());
            Assert.Equal(FileServerProcess.User, con.User);
            // The ${user} placeholder in FullPath must resolve to the fixture server's home URL
            // for the logged-in user.
            Assert.Equal(fixture.Server.HomeUrl, con.ReplaceUserPath(fixture.FullPath));
            Assert.True(con.FileExsists(con.ReplaceUserPath(fixture.FullPath)));
        }

        [Fact]
        public void WrongPasswordGivesUnauthorizedWithTheServersReason()
        {
            WebDAVConnection con = fixture.Connect(FileServerProcess.User, "wrong");

            // Connect still passes with the wrong password, so the failure is expected only at
            // this first property request.
            UnauthorizedException ex = Assert.Throws<UnauthorizedException>(() => con.GetCollectionProperty(con.ReplaceUserPath(fixture.FullPath)));
            Assert.Equal("wrong password", ex.Reason);
        }
    }
}
