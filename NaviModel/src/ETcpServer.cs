/*
 * Runs a TCP listener on a background thread. For each accepted client it starts one thread that
 * logs incoming UTF-8 text and another that sends the local time every five seconds. The two
 * per-client threads share the client's NetworkStream. Each thread ends on its own when a read or
 * write fails or the peer closes. s_onStartServer binds the server to the loopback address on a
 * fixed port.
 */
using SelroNor;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NaviModel
{
    /// <summary>
    /// Tcp server
    /// </summary>
    class ETcpServer
    {
        public static void s_onStartServer(ENMSelectable.logWindowParams parameters)
        {
            ETcpServer server = new ETcpServer();
            server.start("127.0.0.1", 8370);
        }

        public static void s_onStopServer(ENMSelectable.logWindowParams parameters)
        {

        }

        public void start(string ip, int port)
        {
            // The accept loop blocks forever, so it runs on its own thread instead of the
            // caller's.
            Thread t = new Thread(new ThreadStart(()=>run(ip,port)));
            t.Start();
        }

        private void run(string ip, int port)
        {
            TcpListener server = new TcpListener(IPAddress.Parse(ip), port);
            try
            {
                // Start throws SocketException if the port cannot be bound, for example when it is
                // already in use; the failure is logged and the thread ends.
                server.Start();
            }
            catch (SocketException)
            {
                GlobalSingleton.LogMessage("Server could not start on port " + port);
                return;
            }

            while (true)
            {
                GlobalSingleton.LogMessage("Server waiting for connection...");
                // Blocks until a client connects. The loop never exits, so the listener keeps
                // accepting further clients.
                TcpClient client = server.AcceptTcpClient();
                NetworkStream ns = client.GetStream();
                GlobalSingleton.LogMessage("Server connected to " + client.ToString());

                Thread t = new Thread(()=>reader(client, ns));
                t.Start();
                Thread t2 = new Thread(()=>writer(client, ns));
                t2.Start();

            }
        }

        private void reader(TcpClient client, NetworkStream ns)
        {
            byte[] bytes = new byte[1024];
            while (client.Connected)
            {
                int i;
                try
                {
                    i = ns.Read(bytes, 0, 1024);
                }
                catch (Exception)
                {
                    GlobalSingleton.LogMessage("Server ending reading from " + client.ToString());
                    break;
                }
                // Read returns 0 once the remote side has closed its end, which ends the reader.
                if (i == 0)
                {
                    break;
                }
                // Each read of up to 1024 bytes is decoded and logged on its own, without tracking
                // message boundaries.
                var m = Encoding.UTF8.GetString(bytes, 0, i);
                GlobalSingleton.LogMessage("SERVER: received " + m);
            }
        }

        private void writer(TcpClient client, NetworkStream ns)
        {
            try
            {
                while (true)
                {
                    var time = DateTime.Now.ToLongTimeString();
                    byte[] bytes2 = Encoding.ASCII.GetBytes(time);
                    // Writing to a closed connection throws, and that leaves the loop through the
                    // catch below.
                    ns.Write(bytes2, 0, bytes2.Length);
                    Thread.Sleep(5000);

                }
            }
            catch(Exception)
            {
                GlobalSingleton.LogMessage("Server ending writing to " + client.ToString());
            }
        }
    }
}
