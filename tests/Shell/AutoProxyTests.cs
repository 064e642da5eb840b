/*
 * Tests proxy lookup from PAC scripts. A script is written to a temp file and passed as a file
 * URI. The same script is also served over HTTP by a local capture server and reached through
 * DAVSetting. A script that is absent or cannot be found must give null.
 */
using System;
using System.IO;
using ElriBex.Proself.ProselfDisk.Common;
using ElriBex.Proself.Util.AutoProxy;
using ElriBex.Tests.Connection;
using Xunit;

namespace ElriBex.Tests.Shell
{
    public class AutoProxyTests
    {
        /// <summary>
        /// The script returns two proxies for via.example, one for one.example and DIRECT for
        /// everything else. The tests expect only the first "host:port" of a proxy list, and null
        /// for DIRECT.
        /// </summary>
        const string Pac =
            "function FindProxyForURL(url, host) {\n" +
            "  if (host == \"via.example\") return \"PROXY a:8080; PROXY b:8080\";\n" +
            "  if (host == \"one.example\") return \"PROXY c:3128\";\n" +
            "  return \"DIRECT\";\n}\n";

        [Fact]
        public void PacFileGivesTheFirstProxyOfItsAnswer()
        {
            string pac = Path.Combine(Path.GetTempPath(), "shell-" + Path.GetRandomFileName() + ".pac");
            File.WriteAllText(pac, Pac);
            try
            {
                // WinHTTP.GetProxyForUrlUsingPac takes the script's location as a URI, so the temp
                // path is turned into a file URI.
                string uri = new Uri(pac).AbsoluteUri;
                // "PROXY a:8080; PROXY b:8080" is reduced to its first entry, "a:8080".
                Assert.Equal("a:8080", WinHTTP.GetProxyForUrlUsingPac("http://via.example/dav/alice/", uri));
                Assert.Equal("c:3128", WinHTTP.GetProxyForUrlUsingPac("http://one.example/", uri));
                Assert.Null(WinHTTP.GetProxyForUrlUsingPac("http://other.example/dav/alice/", uri));
            }
            finally
            {
                File.Delete(pac);
            }
        }

        [Fact]
        public void SettingWithAutoProxyAsksThePacServedOverHttp()
        {
            using (RequestCapture pacServer = new RequestCapture("200 OK", Pac))
            {
                var setting = new DAVSetting();
                setting.FullPath = "http://via.example/dav/alice/";
                // A manual proxy is set as well, to show that with UseAutoProxy true the PAC
                // answer "a:8080" wins over "manual:3128".
                setting.ProxyAddress = "manual:3128";
                setting.UseAutoProxy = true;
                setting.PacAddress = pacServer.Url + "proxy.pac";
                Assert.Equal("a:8080", setting.GetProxyAddress());
            }
        }

        [Fact]
        public void NoScriptGivesNoProxy()
        {
            // A null script location and a file URI that points at no file both give null rather
            // than an exception.
            Assert.Null(WinHTTP.GetProxyForUrlUsingPac("http://via.example/", null));
            Assert.Null(WinHTTP.GetProxyForUrlUsingPac("http://via.example/",
                new Uri(Path.Combine(Path.GetTempPath(), "shell-missing.pac")).AbsoluteUri));
        }
    }
}
