/*
 * Reads text from the network on its own thread and queues each received chunk, trimmed, for
 * callers to poll with TryDequeue. createReader picks a UDP, TCP or no-op reader from the prefix
 * of the connect string. The base constructor starts the thread. That thread keeps calling the
 * subclass's run_risky, pausing between attempts and retrying after any exception, until close
 * sets stop. status and connected are written by that thread and read by callers through getStatus
 * and isConnected.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Alvetro.Utils.AlvetroIO
{
    //Indlæser en textstream over netværket
    public class JekNetworkTextReader
    {
        protected ConcurrentQueue<string> received;
        protected bool stop = false;
        protected string status;
        protected bool connected = false;

        protected JekNetworkTextReader(string connectstring)
        {
            received = new ConcurrentQueue<string>();

            // A thread created this way is a foreground thread, so it keeps the process alive
            // until close is called.
            Thread t = new Thread(() => run(connectstring));
            t.Start();
        }

        public bool TryDequeue(out string message)
        {
            return received.TryDequeue(out message);
        }

        private void run(string connectstring)
        {
            // Every pass waits one second first. If run_risky returns normally, for example after
            // a TCP peer closes, the reader reconnects after that second. If it throws, about four
            // more seconds pass first.
            while (!stop)
            {
                status = "Connecting";
                Thread.Sleep(1000);

                try
                {
                    run_risky(connectstring);
                }
                catch (Exception)
                {
                    status = "Connecting";
                    connected = false;

                    Thread.Sleep(3000);
                    waitToRetry();
                }
            }

            status = "Ended";
        }

        private void waitToRetry()
        {
            // Ten 100 ms naps that each check stop, so close ends the wait within about 100 ms
            // instead of a full second.
            for(int i = 10; i > 0; i--)
            {
                if (stop)
                    break;

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Overrides connect and read until stop is set. Returning or throwing both lead run to try
        /// again.
        /// </summary>
        protected virtual void run_risky(string connectstring)
        {
        }

        public virtual void close()
        {
            // Only sets the flag. A read blocked in a subclass is released by that subclass's
            // close override closing its socket.
            stop = true;
        }

        public string getStatus()
        {
            return status;
        }

        public virtual bool isConnected()
        {
            return connected;
        }

        public static JekNetworkTextReader  createReader(string connectstring)
        {
            if (connectstring != null)
            {
                string conStr = connectstring.ToLower();

                if (conStr.StartsWith("udp://"))
                    return new JekUdpReader(conStr);

                if (conStr.StartsWith("tcp://"))
                    return new JekTcpReader(conStr);
            }

            return new JekNoReader();
        }
    }

    //Indlæser en text stream over UDP
    public class JekUdpReader : JekNetworkTextReader
    {
        UdpClient client;

        public JekUdpReader(string connectstring) : base(connectstring)
        {
        }

        protected override void run_risky(string connectstring)
        {
            int port = Int32.Parse(connectstring.Substring("udp://".Length));
            // Any client left from a failed attempt is closed before the port is bound again.
            client?.Close();
            client = new UdpClient(port);

            IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);

            connected = true;
            status = "Listening on UDP port " + port;

            while (!stop)
            {
                // Each datagram becomes one queued message, decoded as UTF-8.
                byte[] data = client.Receive(ref ep);

                string received = Encoding.UTF8.GetString(data);

                base.received.Enqueue(received.Trim());
            }
        }

        public override void close()
        {
            base.close();
            client?.Close();
        }

    }

    //Indlæser en text stream over TCP
    public class JekTcpReader : JekNetworkTextReader
    {
        private TcpClient client;
        private NetworkStream ns;

        public JekTcpReader(string connectstring) : base(connectstring)
        { }

        protected override void run_risky(string connectstring)
        {
            string[] server = connectstring.Substring("tcp://".Length).Split(new char[] { ':' });

            int port = Int32.Parse(server[1]);
            ns?.Close();
            client?.Close();
            client = new TcpClient(server[0], port);
            ns = client.GetStream();

            // Each Read result is queued as one message, so a line split across reads arrives as
            // two entries, and several lines may arrive in one.
            byte[] data = new byte[8192];

            connected = true;
            status = "Connected on TCP " + server[0] + ":" + port;

            while (!stop)
            {
                int bytes = ns.Read(data, 0, data.Length);

                // Zero bytes means the peer closed the connection. Returning lets run reconnect
                // after its one-second pause.
                if (bytes == 0)
                {
                    connected = false;
                    break;
                }

                String received = Encoding.UTF8.GetString(data, 0, bytes);

                base.received.Enqueue(received.Trim());
            }
        }

        public override void close()
        {
            base.close();

            ns?.Close();
            client?.Close();
        }
    }

    //Dummy reader som ikke indlæser noget. 
    public class JekNoReader : JekNetworkTextReader
    {
        public JekNoReader() : base(null)
        {
        }

        /// <summary>
        /// Never connects. It idles until close so the retry loop in run stays quiet, and status
        /// reads "offline".
        /// </summary>
        protected override void run_risky(string connectstring)
        {
            connected = false;
            status = "offline";
            while (!stop)
                Thread.Sleep(1000);
        }
    }
}
