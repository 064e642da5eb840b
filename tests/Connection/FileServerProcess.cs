/*
 * Runs the file server as a child process on a free loopback port, serving a fresh temporary
 * folder, and can add a TLS front that forwards to it. The constructor returns only once the port
 * accepts connections, so callers can send requests straight away. StartTls waits the same way for
 * its own port and returns the https address. Dispose kills whichever of the two processes is
 * still running and then removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ElriBex.Tests.Connection
{
    /// <summary>
    /// Starts the storage-server stand-in (stubs/FileServer, copied beside the tests) on a free port of
    /// 127.0.0.1 with a fresh folder, and optionally a TLS front (socat, self-signed openssl certificate).
    /// </summary>
    public sealed class FileServerProcess : IDisposable
    {
        public const string User = "alice";
        public const string Password = "secret";

        /// <summary>
        /// front stays null unless StartTls is called, and Dispose skips null processes.
        /// </summary>
        private Process server;
        private Process front;

        public int Port { get; private set; }
        public int TlsPort { get; private set; }
        /// <summary>The TLS front's key and self-signed certificate (PEM), once it is started.</summary>
        public string CertificateFile { get; private set; }
        public string Folder { get; private set; }

        /// <summary>http://127.0.0.1:PORT</summary>
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
        /// <summary>http://127.0.0.1:PORT/dav/alice/</summary>
        public string HomeUrl { get { return BaseUrl + "/dav/" + User + "/"; } }
        public string HomeFolder { get { return Path.Combine(Folder, User); } }

        /// <param name="options">further command-line options, e.g. "--quota", "1000", "--refuse", "exe"</param>
        public FileServerProcess(params string[] options)
        {
            Folder = Path.Combine(Path.GetTempPath(), "fileserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Port = FreePort();
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(FileServerProcess).Assembly.CodeBase).LocalPath), "FileServer.exe");
            // The arguments are the server program, the port, the folder and user:password pairs
            // for two accounts, followed by any extra options.
            string args = "\"" + exe + "\" " + Port + " \"" + Folder + "\" " + User + ":" + Password + " bob:builder " + string.Join(" ", options);
            server = Start("mono", args);
            WaitForPort(Port);
        }

        /// <summary>Starts the TLS front and returns https://127.0.0.1:TLSPORT</summary>
        public string StartTls()
        {
            // The PEM file sits beside the served folder rather than inside it. Because -keyout
            // and -out name the same file, it holds both the key and the certificate.
            string pem = Path.Combine(Folder, "..", Path.GetFileName(Folder) + ".pem");
            Start("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=127.0.0.1 -addext subjectAltName=DNS:localhost,IP:127.0.0.1 -keyout \"" + pem + "\" -out \"" + pem + "\"").WaitForExit();
            TlsPort = FreePort();
            CertificateFile = pem;
            // socat accepts TLS with that certificate, forks a child for each connection and
            // forwards the decrypted bytes to the plain HTTP port. verify=0 turns off
            // client-certificate checks.
            front = Start("socat", "OPENSSL-LISTEN:" + TlsPort + ",bind=127.0.0.1,reuseaddr,fork,verify=0,cert=" + pem + " TCP:127.0.0.1:" + Port);
            WaitForPort(TlsPort);
            return "https://127.0.0.1:" + TlsPort;
        }

        private static Process Start(string file, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args);
            info.UseShellExecute = false;
            // Both outputs are redirected and read asynchronously so the child cannot block on a
            // full pipe. Standard output is discarded and standard error is copied to the test's
            // error output.
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            Process p = Process.Start(info);
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system choose an unused port, which is read back before
            // the listener is released for the server to bind.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static void WaitForPort(int port)
        {
            // Tries up to 200 times with a 50 ms pause after each refused attempt, about 10
            // seconds in all, before giving up with a TimeoutException.
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    using (TcpClient c = new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            throw new TimeoutException("port " + port + " did not open");
        }

        public void Dispose()
        {
            // Stops the TLS front before the server, skipping any process that was never started
            // or has already exited, and waits up to 5 seconds for each to exit.
            foreach (Process p in new[] { front, server })
            {
                if (p != null && !p.HasExited)
                {
                    p.Kill();
                    p.WaitForExit(5000);
                }
            }
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
