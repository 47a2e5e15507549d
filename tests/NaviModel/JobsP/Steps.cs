using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.JobsP
{
    /// <summary>The steps the H/P peer and monitor tests share: a local peer on 127.0.0.1 and the open-file dialog.</summary>
    static class Steps
    {
        /// <summary>A TCP listener on 127.0.0.1 (port 0: any free one) whose peer side runs on its own thread for each client.</summary>
        public sealed class Peer : IDisposable
        {
            readonly TcpListener listener;
            public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            public Peer(int port, Action<NetworkStream, Peer> side)
            {
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var client = listener.AcceptTcpClient();
                            new Thread(() => { try { side(client.GetStream(), this); } catch (Exception) { } finally { client.Close(); } }) { IsBackground = true }.Start();
                        }
                    }
                    catch (Exception) { } // stopped
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => listener.Stop();
        }

        /// <summary>Reads exactly n bytes; null when the other side closed.</summary>
        public static byte[] Read(NetworkStream s, int n)
        {
            var b = new byte[n];
            for (int got = 0, r; got < n; got += r)
                if ((r = s.Read(b, got, n - got)) == 0)
                    return null;
            return b;
        }

    }
}
