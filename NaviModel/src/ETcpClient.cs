/*
 * Keeps a TCP connection to "host:port" on its own thread and reconnects after any failure until
 * close is called. Incoming data is split into frames, each led by an 8-byte header whose bytes 4
 * to 7 hold the frame length, header included. Complete frames are queued for getMessage. Bytes
 * given to sendMessage are queued and written as they are, on the next loop pass. The status
 * string tracks the phase, from "Connecting" through "Retry in N" to "Connected" and finally
 * "Ended".
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;


namespace NaviModel
{
    /// <summary>
    /// Client usable for client/server mode
    /// </summary>
    class ETcpClient
    {
        TcpClient client;
        /// <summary>
        /// Set by close and polled by the connect loop, the read loop and the retry countdown.
        /// </summary>
        bool stop = false;
        string status = null;

        /// <summary>
        /// Both queues are shared between the connection thread and callers, so they are concurrent
        /// queues.
        /// </summary>
        ConcurrentQueue<byte[]> received = new ConcurrentQueue<byte[]>();
        ConcurrentQueue<byte[]> outqueue = new ConcurrentQueue<byte[]>();

        Action onConnected;
        /// <summary>
        /// The header buffer is reused for every frame and is only touched by the connection
        /// thread.
        /// </summary>
        private byte[] header = new byte[8];

        /// <summary>
        /// Create ETcpClient. It will keep connecting until stopped 
        /// </summary>
        /// <param name="ip_port">String of ip:port,eg 127.0.0.1:1234</param>
        public ETcpClient(string ip_port, Action onConnected=null)
        {
            this.onConnected = onConnected;
            // This is a foreground thread that runs until close sets stop.
            Thread t = new Thread(new ThreadStart(()=>run(ip_port)));
            t.Start();
        }

        public string getStatus()
        {
            return status;
        }
        public bool isConnected()
        {
            return status?.ToLower()== "connected";
        }

        private void run(string ip_port)
        {
            // Each attempt waits one second and then connects. After a failure, waitToRetry counts
            // down for about another second, so attempts come roughly two seconds apart.
            while (!stop)
            {
                status = "Connecting";
                Thread.Sleep(1000);
                try
                {
                    run_risky(ip_port);

                }
                catch (Exception)
                {
                    waitToRetry();
                }
            }
            status = "Ended";
        }

        private void waitToRetry()
        {
            for (int p = 10; p > 0; p--)
            {
                if (stop) { break;  }
                status = "Retry in " +p.ToString();

                Thread.Sleep(100);
            }
        }

        private void run_risky(string ip_port)
        {
            // A missing port or non-numeric text throws here and is caught by run, which then
            // retries.
            string[] v = ip_port.Split(':');

            string ip = v[0];
            int port = int.Parse(v[1]);

            client = new TcpClient(ip, port);
            NetworkStream ns = client.GetStream();


            while (!stop)
            {
                Thread.Sleep(10);

                var c = client.Client;
                c.Poll(1000, SelectMode.SelectError);
                // A socket that reports readable with no bytes available has been closed by the
                // peer; throwing sends control back to run, which reconnects.
                bool part1 = c.Poll(1000, SelectMode.SelectRead);
                bool part2= (c.Available == 0);
                if (part1 && part2)
                {
                    throw new Exception();
                }


                // Every 10 ms the loop reads everything waiting, then flushes the outgoing queue,
                // then marks the status as connected.
                read(ns);
                write(ns);
                status = "Connected";
            }

        }

        /// <summary>
        /// Will write outgoing message to client
        /// </summary>
        /// <param name="ns"></param>
        private void write(NetworkStream ns)
        {
            while (true)
            {
                // The loop drains the whole outgoing queue in one pass and writes each message
                // without adding a header.
                if(!outqueue.TryDequeue(out byte[] msg))
                {
                    break;
                }

                ns.Write(msg, 0, msg.Length);
            }
        }

        /// <summary>
        /// Will receive any incoming message to client
        /// </summary>
        /// <param name="ns"></param>
        private void read(NetworkStream ns)
        {
           
            while (ns.DataAvailable)
            {
                int i = 0;
                // The header is read until all 8 bytes have arrived. A read of 0 bytes means the
                // stream has ended, and the method leaves without queuing anything.
                while (i < 8)
                {
                    int k = ns.Read(header, i, 8 - i);
                    if (k == 0)
                    {
                        return;
                    }
                    i += k;
                }
                // The length counts the header. After the header loop i is 8, so for l = 20 the
                // loop below reads the remaining 12 bytes into data from index 8.
                int l = BitConverter.ToInt32(header, 4);
                // For a length above 1000000 the stream is read in 8-byte chunks until a chunk
                // comes back short, and the frame is not queued.
                if (l > 1000000) {
                    //Should not happen - drain and leave
                    do { }
                    while (ns.Read(header, 0, 8) == 8);
                    return;
                }
                byte[] data = new byte[l];
                Array.Copy(header, data, 8);
                if (l > 8)
                {
                    while (i < l) {
                        int j = ns.Read(data, i, l - i);
                        if (j == 0)
                        {
                            return;
                        }
                        i += j;
                    }
                }

                // The whole frame, header included, is queued.
                received.Enqueue(data);
                
            }

           
        }

        /// <summary>
        /// Gets any waiting input we got from client
        /// </summary>
        /// <returns>next message if any</returns>
        public byte[] getMessage()
        {
            // Returns null when nothing is waiting, so callers poll.
            if (received.TryDequeue(out byte[] data))
            {
                return data;
            }
            return null;
        }

        public void close()
        {
            stop = true;
            // After stop is set, closing the client makes pending socket calls fail; run then
            // skips the retry wait and ends with status "Ended".
            client?.Close();
        }

        internal void sendMessage(string v)
        {
            // The string is queued as its raw UTF-8 bytes; no frame header is added.
            byte[] d = System.Text.Encoding.UTF8.GetBytes(v);
            sendMessage(d);
        }

        public void sendMessage(byte[] a)
        {

            outqueue.Enqueue(a);
        }
    }
}
