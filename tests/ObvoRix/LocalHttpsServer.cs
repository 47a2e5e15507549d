using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Tests.ObvoRixPart
{
    /// <summary>
    /// A small HTTPS server on 127.0.0.1 for the client tests: a self-signed certificate made with
    /// openssl, trusted in Mono's user store while the server runs; one request per connection.
    /// </summary>
    public sealed class LocalHttpsServer : IDisposable
    {
        public class Request
        {
            public string Method, Path;
            /// <summary>
            /// Header names compare case-insensitively, so lookups such as "Content-Length" match
            /// whatever casing the client sends.
            /// </summary>
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Body;
            public string BodyText => Encoding.UTF8.GetString(Body);
        }

        public class Response
        {
            public int Status = 200;
            public Dictionary<string, string> Headers = new Dictionary<string, string>();
            public string Body = "";
        }

        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly X509Certificate2 certificate;
        private readonly string trustedFile;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "obvorix-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Until a test replaces it, every request gets a 404.
        /// </summary>
        public Func<Request, Response> Handler = r => new Response { Status = 404 };
        /// <summary>
        /// Handler threads add to this list under a lock on the list itself.
        /// </summary>
        public readonly List<Request> Received = new List<Request>();
        public Uri SiteUrl { get; }

        public LocalHttpsServer()
        {
            Directory.CreateDirectory(dir);
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1");
            // Key and certificate are bundled into c.pfx with password x, using SHA1/3DES-based
            // encryption and MAC. The constructor on the next line opens that bundle.
            OpenSsl("pkcs12 -export -inkey k.pem -in c.pem -out c.pfx -passout pass:x -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            certificate = new X509Certificate2(Path.Combine(dir, "c.pfx"), "x");
            string trustDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trustDir);
            // The trusted file is named after the certificate's subject hash plus ".0", the
            // hashed-directory naming used by openssl.
            trustedFile = Path.Combine(trustDir, OpenSsl("x509 -hash -noout -in c.pem").Trim() + ".0");
            File.Copy(Path.Combine(dir, "c.pem"), trustedFile, true);

            // The listener starts only after the certificate is trusted, so no client can connect
            // before then.
            listener.Start();
            SiteUrl = new Uri($"https://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private string OpenSsl(string args)
        {
            var p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                // Once Dispose stops the listener, AcceptTcpClient throws and the accept thread
                // returns.
                try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                new Thread(() => Handle(client)) { IsBackground = true }.Start();
            }
        }

        private void Handle(TcpClient client)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream()))
            {
                // No client certificate is requested, only TLS 1.2 is accepted, and revocation is
                // not checked.
                ssl.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                var head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)ssl.ReadByte());
                var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // The request line is split on spaces into method, path and protocol.
                var request = new Request { Method = lines[0].Split(' ')[0], Path = lines[0].Split(' ')[1] };
                // Each header is split at its first colon and the value trimmed. A repeated name
                // keeps its last value.
                for (int i = 1; i < lines.Length; i++) request.Headers[lines[i].Substring(0, lines[i].IndexOf(':'))] = lines[i].Substring(lines[i].IndexOf(':') + 1).Trim();
                // Without a Content-Length header the body is empty.
                request.Body = new byte[request.Headers.TryGetValue("Content-Length", out var len) ? int.Parse(len) : 0];
                // Read can return fewer bytes than asked for, so the loop runs until the body is
                // full.
                for (int read = 0; read < request.Body.Length;) read += ssl.Read(request.Body, read, request.Body.Length - read);
                lock (Received) Received.Add(request);

                var response = Handler(request);
                byte[] body = Encoding.UTF8.GetBytes(response.Body);
                // Content-Length counts UTF-8 bytes, not characters. Connection: close matches the
                // one request handled per connection.
                var text = new StringBuilder($"HTTP/1.1 {response.Status} X\r\nContent-Length: {body.Length}\r\nConnection: close\r\n");
                foreach (var h in response.Headers) text.Append($"{h.Key}: {h.Value}\r\n");
                byte[] headBytes = Encoding.UTF8.GetBytes(text.Append("\r\n").ToString());
                ssl.Write(headBytes, 0, headBytes.Length);
                ssl.Write(body, 0, body.Length);
                ssl.Flush();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            // The trusted certificate is removed along with the server, so it is trusted only
            // while the server runs.
            File.Delete(trustedFile);
            Directory.Delete(dir, true);
        }
    }
}
