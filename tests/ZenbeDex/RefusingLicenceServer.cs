/*
 * Serves minimal HTTP/1.1 on the loopback interface for the licence tests. The constructor starts
 * the listener on a port the system picks and runs Serve in the background. Serve handles one
 * connection at a time: it records each request's path and body in Requests, answers 403 Refused
 * or, for /getSettings with an entry in Answers, 200 with that entry, and then closes the
 * connection. Dispose stops the listener, which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests.Licence
{
    /// <summary>
    /// A licence server for tests on 127.0.0.1: it refuses every request (403); only the settings path
    /// (/getSettings) may be answered, with its entry in Answers. Licence paths are refused whatever Answers holds.
    /// </summary>
    public sealed class RefusingLicenceServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Port reads it back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public Dictionary<string, string> Answers { get; } = new Dictionary<string, string>();
        public List<string> Requests { get; } = new List<string>();
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public RefusingLicenceServer()
        {
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
        public static int ClosedPort()
        {
            // Binding and then stopping at once yields a port that was free and now has no
            // listener.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                // Accept throws once Dispose has stopped the listener, which ends the loop.
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch { return; }
                using (client)
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    // The path is the second word of the request line, e.g. POST /checkout
                    // HTTP/1.1 gives /checkout.
                    var path = (reader.ReadLine() ?? "").Split(' ')[1];
                    string line;
                    var length = 0;
                    // Headers run until the first empty line; only Content-Length is used, and
                    // without it the body is taken as empty.
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                        // 15 is the length of Content-Length:, so the rest of the line is the
                        // number.
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            length = int.Parse(line.Substring(15).Trim());
                    }
                    var body = new char[length];
                    // Read may return fewer chars than asked, so it loops until the whole body is
                    // in; with ASCII one char is one byte.
                    for (var read = 0; read < length;)
                        read += reader.Read(body, read, length - read);
                    // Serve runs on a pool thread while the tests read Requests, hence the lock.
                    lock (Requests) Requests.Add(path + " " + new string(body));

                    string answer = null;
                    // Only /getSettings can be answered, so an Answers entry for any other path is
                    // ignored.
                    var ok = path == "/getSettings" && Answers.TryGetValue(path, out answer);
                    var bytes = Encoding.UTF8.GetBytes(ok ? answer : "Refused");
                    // Connection: close and an exact Content-Length tell the client where the
                    // answer ends; the using blocks then close the connection.
                    var head = Encoding.ASCII.GetBytes((ok ? "HTTP/1.1 200 OK" : "HTTP/1.1 403 Forbidden") +
                        "\r\nContent-Type: text/plain\r\nConnection: close\r\nContent-Length: " + bytes.Length + "\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        public void Dispose() => _listener.Stop();
    }
}
