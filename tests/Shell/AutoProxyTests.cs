using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ElriBex.Proself.ProselfDisk.Common;
using ElriBex.Proself.Util.AutoProxy;
using Xunit;

namespace ElriBex.Tests.Shell
{
    public class AutoProxyTests
    {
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
                string uri = new Uri(pac).AbsoluteUri;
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
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    var request = new StringBuilder();
                    var buffer = new byte[1024];
                    int read = 1;
                    while (read > 0 && !request.ToString().Contains("\r\n\r\n"))
                    {
                        read = stream.Read(buffer, 0, buffer.Length);
                        request.Append(Encoding.ASCII.GetString(buffer, 0, read));
                    }
                    byte[] body = Encoding.ASCII.GetBytes(Pac);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            });
            try
            {
                var setting = new DAVSetting();
                setting.FullPath = "http://via.example/dav/alice/";
                setting.ProxyAddress = "manual:3128";
                setting.UseAutoProxy = true;
                setting.PacAddress = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/proxy.pac";
                Assert.Equal("a:8080", setting.GetProxyAddress());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void NoScriptGivesNoProxy()
        {
            Assert.Null(WinHTTP.GetProxyForUrlUsingPac("http://via.example/", null));
            Assert.Null(WinHTTP.GetProxyForUrlUsingPac("http://via.example/",
                new Uri(Path.Combine(Path.GetTempPath(), "shell-missing.pac")).AbsoluteUri));
        }
    }
}
