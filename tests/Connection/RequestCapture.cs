/*
 * Runs a one-shot HTTP responder on a loopback port that the system picks. The constructor starts
 * listening and hands the single accept to a background task, whose result is the request head
 * that Head waits for. The task reads the head byte by byte up to the blank line, answers Expect:
 * 100-continue, skips the body by its Content-Length and then writes a fixed reply. Dispose only
 * stops the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ElriBex.Tests.Connection
{
    /// <summary>
    /// Takes one HTTP request on a free port of 127.0.0.1, keeps its head (request line and headers as sent) and
    /// answers it with the given status and body: for headers the storage-server stand-in does not tell apart, and
    /// for files served over HTTP.
    /// </summary>
    public sealed class RequestCapture : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly System.Threading.Tasks.Task<string> head;

        /// <summary>http://127.0.0.1:PORT/</summary>
        public string Url { get; private set; }

        public RequestCapture(string status, string body)
        {
            listener.Start();
            // The chosen port is read only after Start, because it is assigned then.
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            head = System.Threading.Tasks.Task.Run(() => Serve(status, Encoding.UTF8.GetBytes(body)));
        }

        /// <summary>The request's head, waited for up to 30 seconds.</summary>
        public string Head
        {
            get
            {
                // Blocks up to 30 seconds for the serving task. If that task failed, Wait rethrows
                // its exception wrapped in an AggregateException.
                if (!head.Wait(30000))
                {
                    throw new TimeoutException("no request came");
                }
                return head.Result;
            }
        }

        private string Serve(string status, byte[] body)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                StringBuilder text = new StringBuilder();
                // Reading one byte at a time stops exactly at the blank line, so no body bytes are
                // taken as part of the head. Each byte is cast straight to a char, without UTF-8
                // decoding.
                while (!text.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
                {
                    int b = stream.ReadByte();
                    // If the stream ends before the blank line, whatever arrived is kept as the
                    // head.
                    if (b < 0)
                    {
                        break;
                    }
                    text.Append((char)b);
                }
                string received = text.ToString();
                // A client that sends Expect would otherwise wait before sending its body.
                if (received.IndexOf("\r\nExpect: 100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                }
                foreach (string line in received.Split(new[] { "\r\n" }, StringSplitOptions.None))
                {
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    {
                        // 15 is the length of "Content-Length:". The body is read and thrown away
                        // so that the reply is not sent while the client is still writing, and the
                        // loop stops early at end of stream.
                        for (long left = long.Parse(line.Substring(15).Trim()); left > 0 && stream.ReadByte() >= 0; left--)
                        {
                        }
                    }
                }
                // Content-Length counts the body's UTF-8 bytes, and Connection: close tells the
                // client not to reuse the socket, which is closed when this method returns.
                Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/xml\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                Write(stream, body);
                return received;
            }
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
