/*
 * Wraps a non-blocking TCP or UDP Socket so that sending and receiving happen on a background
 * thread, while callers only queue data and subclasses react through virtual hooks. Starting to
 * read attaches the socket to a runner thread from a static pool shared by all instances. That
 * thread loops in runner(): it handles a requested close, drains queued packets through doWrite
 * while the socket is writable, and otherwise polls for input and calls doRead to accept a
 * connection or deliver bytes. Close and send only set a flag or enqueue data. Static helpers
 * parse endpoints and list interfaces, and multiSocket keeps one UDP socket per local address.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/*
 * Allows asynchronous send and receive on a socket, be it TCP or UDP
 */

namespace Alvetro.Utils.AlvetroIO
{
    public class AlvetroSocket
    {

        /// <summary>
        /// Outgoing byte arrays in send order: send appends, and doWrite takes from the front and
        /// puts any unsent remainder back there. The list is locked on itself because callers
        /// enqueue from their own threads while the runner thread drains it.
        /// </summary>
        private LinkedList<byte[]> pendingPackets = new LinkedList<byte[]>();

        private Socket socket;
        /// <summary>
        /// Pooled thread that is currently driving runner() for this instance; runner() clears it
        /// when the connection closes.
        /// </summary>
        private runnerThread readerThread;

        /// <summary>
        /// When true, doRead skips receiving on a non-listening socket, so incoming data stays in
        /// the socket buffer; a listen socket still accepts connections.
        /// </summary>
        public bool blockReading = false;
        private socketTypes socketType = socketTypes.ReadWrite;
        /// <summary>
        /// Set by Close, by a detected disconnect, by a failed send and by a failed or empty stream
        /// read; the runner thread acts on it and resets it after closing.
        /// </summary>
        private bool closeConnection;
        /// <summary>
        /// Set by Close(bool); it tells the close path to try sending queued packets first.
        /// </summary>
        private bool m_flushBeforeClose;
        /// <summary>
        /// Set while the socket is joined to a multicast group; remoteEndPoint then reports this
        /// value and send ignores data.
        /// </summary>
        IPEndPoint multicastEndPoint;

        /// <summary>
        /// Copies the field into a local because the runner thread can set it to null during a
        /// close.
        /// </summary>
        public bool isConnected()
        {
            Socket s = socket;
            if (s == null) return false;
            if (s.Connected) return true;
            return false;
        }

        public IPEndPoint localEndPoint()
        {
            Socket s = socket;
            if (s == null)
                return null;

            EndPoint ep = s.LocalEndPoint;
            if (!(ep is IPEndPoint))
                return null;

            return (IPEndPoint)ep;
        }

        /// <summary>
        /// A joined multicast group takes priority over the socket's own RemoteEndPoint, and a
        /// SocketException from reading the property yields null like the other failure cases.
        /// </summary>
        public IPEndPoint remoteEndPoint()
        {
            try
            {
                Socket s = this.socket;
                if (s == null)
                    return null;

                if (this.multicastEndPoint != null)
                    return this.multicastEndPoint;

                EndPoint ep = s.RemoteEndPoint;
                if (ep == null)
                    return null;

                if (!(ep is IPEndPoint))
                    return null;

                return (IPEndPoint)ep;
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
            return null;
        }

        public AlvetroSocket(Socket sock)
        {
            this.setup(sock);
        }

        /// <summary>
        /// Stores the socket and at once attaches it to a runner thread, so reading starts before
        /// the constructor returns.
        /// </summary>
        protected void setup(Socket sock)
        {
            this.socket = sock;
            this.doBeginRead();
        }

        /// <summary>
        /// Called on the runner thread at the start of a close, before any flush and before the
        /// socket is closed.
        /// </summary>
        protected virtual void onConnectionClosed()
        {

        }
        /// <summary>
        /// Called on the runner thread for each connection a listen socket accepts; the accepted
        /// Socket is passed as returned by Accept.
        /// </summary>
        protected virtual void onAcceptConnection(Socket sock, IPEndPoint remote)
        {
        }
        /// <summary>
        /// Receives exactly the bytes read, trimmed to length, along with the sender; on a
        /// connected stream this is the peer endpoint.
        /// </summary>
        protected virtual void onReadData(Byte[] bytes, IPEndPoint remote)
        {

        }
        /// <summary>
        /// The default writes one queued packet per call; runner() repeats the call while data is
        /// pending and the socket polls as writable.
        /// </summary>
        protected virtual void onWriteData(Socket s)
        {
            doWrite();
        }
        protected virtual bool pendingWriteData()
        {
            return this.pendingPackets.Count > 0;
        }
        /// <summary>
        /// Hook that doWrite raises when it finds the queue empty after a send.
        /// </summary>
        protected virtual void sendBufferEmpty()
        {
        }

        public void Close()
        {
            this.Close(false);
        }

        /// <summary>
        /// Only records the request: the runner thread closes the socket on its next loop pass, so
        /// this returns before the close happens. With doFlush set, only what can be written
        /// without waiting is sent first.
        /// </summary>
        public void Close(bool doFlush)
        {
            m_flushBeforeClose = doFlush;
            this.closeConnection = true;
        }
        public AlvetroSocket() {
        }

        /// <summary>
        /// With no socket yet, this binds a TCP socket to the wildcard address of the remote's
        /// family on port 0, so the OS picks the local port. On a SocketException the socket is
        /// closed and discarded and false is returned. On success, closeConnection is cleared so an
        /// earlier close request does not tear down the new connection, and reading starts.
        /// </summary>
        public bool connectTCP(IPEndPoint remote)
        {
            try
            {
                if (socket == null)
                {
                    bind(connTypes.TCP, new IPEndPoint(AnyAddress(remote.Address), 0));
                }

                socket.Connect(remote);
                closeConnection = false;
            }
            catch (System.Net.Sockets.SocketException)
            {
                closeConnection = true;
                socket.Close();
                socket = null;
                return false;
            }
            doBeginRead();
            return true;
        }
        /// <summary>
        /// Creates a UDP socket bound to the group's port on the wildcard address, joins the group
        /// and connects to it so the group becomes the default destination; any exception returns
        /// false.
        /// </summary>
        public bool createMulticastGroup(IPEndPoint multicastGroup)
        {
            socket = new Socket(multicastGroup.AddressFamily,
                            SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.Bind(new IPEndPoint(AnyAddress(multicastGroup.Address), multicastGroup.Port));
                joinMulticastGroup(multicastGroup);
                socket.Connect(multicastGroup);
            }
            catch (System.Exception)
            {
                return false;
            }
            doBeginRead();
            multicastGroup = null;
            return true;
        }

        public enum connTypes { UDP, TCP };

        /// <summary>
        /// UDP sockets get ReuseAddress and Broadcast and start reading at once; TCP sockets only
        /// get ReuseAddress and wait for connectTCP or listen to start the runner.
        /// </summary>
        public void bind(connTypes type, IPEndPoint local)
        {
            switch (type)
            {
                case connTypes.UDP:
                    socket = new Socket(local.AddressFamily,
                                   SocketType.Dgram, ProtocolType.Udp);

                    socket.SetSocketOption(
                    System.Net.Sockets.SocketOptionLevel.Socket,
                    System.Net.Sockets.SocketOptionName.ReuseAddress, true);
                    socket.SetSocketOption(
    System.Net.Sockets.SocketOptionLevel.Socket,
    System.Net.Sockets.SocketOptionName.Broadcast, true);
                    socket.Bind(local);

                    this.doBeginRead();
                    break;
                case connTypes.TCP:
                    socket = new Socket(local.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    socket.SetSocketOption(
                    System.Net.Sockets.SocketOptionLevel.Socket,
                    System.Net.Sockets.SocketOptionName.ReuseAddress, true);
                    socket.Bind(local);
                    break;
            }
        }

        public static IPAddress AnyAddress(IPAddress ip)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
                return IPAddress.Any;
            if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                return IPAddress.IPv6Any;
            return null;
        }

        public static bool isMulticast(IPAddress ip)
        {
            if (ip.IsIPv6Multicast)
                return true;
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] b = ip.GetAddressBytes();
                if ((b[0] & 0xf0) == 0xe0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Ignored while no socket exists, so it must follow bind, connectTCP or
        /// createMulticastGroup to have an effect.
        /// </summary>
        public void setRXSize(int size)
        {
            if (this.socket != null)
            {
                this.socket.ReceiveBufferSize = size;
            }
        }

        /// <summary>
        /// Creates and binds a UDP socket on the group's port if none exists yet, then adds
        /// membership using the option type that matches the address family, records the group and
        /// starts reading.
        /// </summary>
        protected void joinMulticastGroup(IPEndPoint ep)
        {
            if (socket == null)
            {
                socket = new Socket(ep.AddressFamily,
                            SocketType.Dgram, ProtocolType.Udp);
                socket.Bind(new IPEndPoint(AnyAddress(ep.Address), ep.Port));
            }
            IPAddress addr = ep.Address;
            if (addr.AddressFamily == AddressFamily.InterNetworkV6)
            {
                var ip = new IPv6MulticastOption(addr);
                socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, ip);
            }
            if (addr.AddressFamily == AddressFamily.InterNetwork)
            {
                var ip = new MulticastOption(addr);
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, ip);
            }
            this.multicastEndPoint = ep;
            doBeginRead();
        }

        /// <summary>
        /// Requires an existing socket; drops membership for the matching family and clears
        /// multicastEndPoint so send queues data again.
        /// </summary>
        protected void leaveMulticastGroup(IPEndPoint ep)
        {
            IPAddress addr = ep.Address;
            if (addr.AddressFamily == AddressFamily.InterNetworkV6)
            {
                var ip = new IPv6MulticastOption(addr);
                socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.DropMembership, ip);
            }
            if (addr.AddressFamily == AddressFamily.InterNetwork)
            {
                var ip = new MulticastOption(addr);
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, ip);
            }
            this.multicastEndPoint = null;
        }

        /// <summary>
        /// Allows a backlog of 200 pending connections; switching socketType makes doRead accept
        /// instead of receive. The socket must already be bound.
        /// </summary>
        public void listen()
        {
            socket.Listen(200);
            this.socketType = socketTypes.Listen;
            doBeginRead();
        }

        public void listen(int port, IPAddress addr)
        {
            this.bind(AlvetroSocket.connTypes.TCP, new IPEndPoint(addr, port));
            this.listen();
        }

        /// <summary>
        /// Each path that starts I/O comes here: the socket is made non-blocking and a pooled or
        /// new runner thread is attached to this instance.
        /// </summary>
        void doBeginRead()
        {
            this.socket.Blocking = false;
            this.readerThread = runnerThread.instance(this);
        }

        /// <summary>
        /// Runs on a runnerThread until the connection closes. Each pass handles a close request
        /// first; if packets are queued it writes while the socket is writable and restarts the
        /// loop, otherwise it waits up to 10 ms for input and reads. Returning leaves socket and
        /// readerThread null, which tells the pool thread that this instance is done.
        /// </summary>
        private void runner()
        {
            // Only a socket that was once seen connected is closed automatically when Connected
            // turns false; unconnected UDP and listening sockets do not report Connected, so they
            // keep running.
            bool wasConnected = false;
            try
            {
                while (true)
                {
                    Socket s = this.socket;
                    if (s == null)
                        break;

                    if (!s.Connected)
                    {
                        if (wasConnected)
                            this.closeConnection = true;
                    }
                    else
                    {
                        wasConnected = true;
                    }

                    // The hook runs first, then an optional flush limited to what the socket takes
                    // without blocking, then the close; exceptions from the flush and close are
                    // swallowed so the fields below still get reset.
                    if (this.closeConnection)
                    {
                        this.onConnectionClosed();
                        try
                        {
                            // flush what can be written right away
                            if (m_flushBeforeClose)
                            {
                                while (this.pendingWriteData() && s.Poll(0, SelectMode.SelectWrite))
                                    this.onWriteData(s);
                            }
                            s.Close();
                        }
                        catch (System.Exception)
                        {
                        }
                        this.socket = null;
                        this.readerThread = null;
                        this.closeConnection = false;
                        return;
                    }

                    // Writing comes before reading: a pass that finds data queued skips reading
                    // entirely.
                    if (this.pendingWriteData())
                    {
                        while (this.pendingWriteData() && s.Poll(0, SelectMode.SelectWrite))
                            this.onWriteData(s);
                        continue;
                    }

                    try
                    {
                        // Poll takes microseconds, so 10000 waits 10 ms. A timeout or a
                        // SocketException just starts the next pass, so close requests and new
                        // packets are noticed.
                        if (!s.Poll(10000, SelectMode.SelectRead))
                            continue;
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        continue;
                    }
                    // Locks the Socket object so that doRead calls sharing this socket run one at
                    // a time.
                    lock (s)
                    {
                        this.doRead();
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// A listening socket accepts one connection per call and hands it to onAcceptConnection.
        /// Otherwise the buffer is sized to Available, or to 1024 bytes when nothing is reported,
        /// and then trimmed to the bytes actually read: with Available at 300 and 120 bytes
        /// received, a 120-byte array is passed on.
        /// </summary>
        private void doRead()
        {
            Socket s = this.socket;
            if (s == null) return;
            if (this.socketType == socketTypes.Listen)
            {
                Socket con = null;
                con = s.Accept();
                this.onAcceptConnection(con, (IPEndPoint)con.RemoteEndPoint);
                return;
            }
            if (this.blockReading)
                return;

            // Stays at -1 when ReceiveFrom throws, so an exception is handled like an empty read.
            int nRead = -1;
            Byte[] data = null;
            EndPoint remote = null;

            try
            {
                if (s.Available > 0)
                {
                    data = new Byte[s.Available];
                }
                else
                {
                    data = new Byte[1024];
                }
                // ReceiveFrom needs an endpoint of the socket's address family; port 0 marks it as
                // not yet filled in.
                remote = new IPEndPoint(((IPEndPoint)socket.LocalEndPoint).Address, 0);

                nRead = s.ReceiveFrom(data, ref remote);
            }
            catch (Exception)
            {
                // no error - probably just means there was nothing there
            }
            // A datagram socket ignores empty or failed reads. For a stream socket this means the
            // peer closed or the read failed, so the connection is marked for closing.
            if (nRead <= 0)
            {
                if (s.SocketType == SocketType.Dgram)
                    return;
                this.closeConnection = true;
                return;
            }

            if (nRead != data.Length)
            {
                // shrink data array to actual data..
                Byte[] newData = new Byte[nRead];
                Array.Copy(data, newData, nRead);
                data = newData;
            }

            // If the receive left the port at 0, the socket's RemoteEndPoint is reported as the
            // sender instead.
            if (((IPEndPoint)remote).Port == 0)
                remote = s.RemoteEndPoint;
            this.onReadData(data, (IPEndPoint)remote);
        }

        /// <summary>
        /// Sends only the head packet. A partial send puts the unsent tail back at the front to
        /// keep byte order: with 1000 bytes and 600 sent, the last 400 are requeued, and with 0
        /// sent the whole packet is requeued. A send exception drops the packet and marks the
        /// connection for closing.
        /// </summary>
        private void doWrite()
        {
            lock (this.pendingPackets)
            {
                if (this.pendingPackets.Count == 0)
                    return;
                var buf = this.pendingPackets.First.Value;
                int nWrote = 0;
                this.pendingPackets.RemoveFirst();

                // try to do a write..

                try
                {
                    nWrote = this.socket.Send(buf);
                }
                catch (System.Exception)
                {
                    this.closeConnection = true;
                    return;
                }
                if (nWrote != buf.Length)
                {
                    if (nWrote > 0)
                    {
                        byte[] newBuf = new byte[buf.Length - nWrote];
                        Array.Copy(buf, nWrote, newBuf, 0, buf.Length - nWrote);
                        buf = newBuf;
                    }
                    this.pendingPackets.AddFirst(buf);
                }
            }
            // Checked outside the lock, so packets queued in the meantime count as well.
            if (this.pendingPackets.Count == 0)
            {
                this.sendBufferEmpty();
            }
        }

        /// <summary>
        /// Counts queued packets, not bytes; a partly sent packet still counts as one.
        /// </summary>
        public int sendQueueSize()
        {
            lock (this.pendingPackets)
            {
                return this.pendingPackets.Count;
            }
        }
        /// <summary>
        /// The array is queued by reference, not copied, so changing it before it goes out changes
        /// what is sent. Data is dropped while the socket is joined to a multicast group, and the
        /// runner thread does the actual sending later.
        /// </summary>
        public void send(Byte[] data)
        {
            if (this.multicastEndPoint != null)
            {
                return;
            }
            lock (this.pendingPackets)
            {
                this.pendingPackets.AddLast(data);
            }
        }
        /// <summary>
        /// Characters outside ASCII become '?' under Encoding.ASCII.
        /// </summary>
        public void send(string str)
        {
            send(Encoding.ASCII.GetBytes(str));
        }

        /// <summary>
        /// Sends at once on the caller's thread and bypasses the queue; a SocketException marks the
        /// connection for closing and is not rethrown.
        /// </summary>
        public void sendTo(byte[] data, IPEndPoint remote)
        {
            try
            {
                Socket s = socket;
                if (s == null) return;
                int nSent = s.SendTo(data, remote);
            }
            catch (System.Net.Sockets.SocketException)
            {
                this.closeConnection = true;
            }
        }
        public void sendTo(string str, IPEndPoint remote)
        {
            sendTo(System.Text.Encoding.ASCII.GetBytes(str), remote);
        }

        public static IPEndPoint parseEndpoint(string ipAndPortStr)
        {
            int port = -1;
            IPAddress ip = null;

            int idx = ipAndPortStr.LastIndexOf(':');
            if (idx < 0)
                return null;
            string ipStr = ipAndPortStr.Substring(0, idx);
            string portStr = ipAndPortStr.Substring(idx + 1);
            if (!int.TryParse(portStr, out port))
            {
                return null;
            }
            if (!IPAddress.TryParse(ipStr, out ip))
            {
                IPAddress[] addr = Dns.GetHostAddresses(ipStr);
                if (addr.Length == 0) return null;
                ip = addr[0];
            }
            return new IPEndPoint(ip, port);

        }

        /// <summary>
        /// portIdx is the length of the host part, and the port is passed separately: ("server:90",
        /// 90, 6) looks up "server". A literal address is used as given; otherwise the first DNS
        /// result is used, or null when DNS returns none.
        /// </summary>
        public static IPEndPoint GetIPEndPointFromHostName(string hostNameOrIP, int port, int portIdx)
        {
            IPAddress ip = null;
            var ipStr = hostNameOrIP.Substring(0, portIdx);
            if (!IPAddress.TryParse(ipStr, out ip))
            {
                IPAddress[] addr = Dns.GetHostAddresses(ipStr);
                if (addr.Length == 0) return null;

                return new IPEndPoint(addr[0], port);
            }

            return new IPEndPoint(ip, port);
        }

        /// <summary>
        /// Counts every interface whose status is Up, whatever its type.
        /// </summary>
        public static int GetNumberOfEnabledInterfaces()
        {
            // Get a list of all network interfaces (usually one per network card, dialup, and VPN connection)
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            int count = 0;

            foreach (NetworkInterface network in networkInterfaces)
            {
                if (network.OperationalStatus == OperationalStatus.Up)
                    count++;
            }


            return count;

        }

        /// <summary>
        /// Keeps interfaces that are Up and that either support IPv4 or IPv6 or are loopback.
        /// </summary>
        public static List<NetworkInterface> GetNetworkInterfaces()
        {
            List<NetworkInterface> networkInterfaceList = new List<NetworkInterface>();

            // Get a list of all network interfaces (usually one per network card, dialup, and VPN connection)
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface network in networkInterfaces)
            {
                if (network.Supports(NetworkInterfaceComponent.IPv4) ||
                    network.Supports(NetworkInterfaceComponent.IPv6) ||
                    network.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    if (network.OperationalStatus == OperationalStatus.Up)
                        networkInterfaceList.Add(network);
                }
            }


            return networkInterfaceList;
        }

        /// <summary>
        /// Collects the unicast addresses of the given interfaces, skipping those whose suffix is
        /// derived from the link-layer address.
        /// </summary>
        public static List<IPAddress> GetIPAdressesFromInterface(List<NetworkInterface> networkInterfaceList)
        {
            List<IPAddress> addressList = new List<IPAddress>();

            foreach (NetworkInterface network in networkInterfaceList)
            {
                // Read the IP configuration for each network
                IPInterfaceProperties properties = network.GetIPProperties();

                // Each network interface may have multiple IP addresses
                foreach (IPAddressInformation address in properties.UnicastAddresses)
                {
                    var a = ((UnicastIPAddressInformation)address);

                    if (a.SuffixOrigin == SuffixOrigin.LinkLayerAddress)
                        continue;

                    addressList.Add(address.Address);
                }
            }

            return addressList;
        }

        /// <summary>
        /// Reusable worker thread that runs AlvetroSocket.runner for one instance at a time. When
        /// an instance finishes, the thread pushes itself onto the static pool and idles.
        /// instance() hands an idle, live thread to the next socket and interrupts it to end its
        /// sleep early. A thread left idle through ten 10 ms checks exits, and instance() then
        /// skips it.
        /// </summary>
        private class runnerThread
        {
            // the common thread of execution for several connections that
            // are considered inactive..
            static Stack<runnerThread> pool = new Stack<runnerThread>();

            /// <summary>
            /// Set to null once the thread leaves its loop; instance() treats such pool entries as
            /// dead.
            /// </summary>
            Thread thr;
            /// <summary>
            /// The instance to drive, or null when idle; instance() and stop() write it under
            /// lock(this), and the worker loop reads it.
            /// </summary>
            AlvetroSocket socket;

            /// <summary>
            /// Detaches the instance, wakes the thread unless it is the caller, and returns the
            /// thread to the pool; if the thread has already exited, only the field is cleared.
            /// </summary>
            public void stop()
            {
                lock (this)
                {
                    socket = null;
                    if (thr == null)
                        return;
                    // Wake the thread if we're not the one doing the stopping..
                    if (thr != Thread.CurrentThread)
                    {
                        thr.Interrupt();
                    }
                    lock (pool)
                    {
                        pool.Push(this);
                    }
                }
            }

            /// <summary>
            /// Pops entries until it finds a live thread and assigns the socket under that thread's
            /// lock, so the exit check in runner() cannot run between the liveness test and the
            /// assignment. Dead entries are discarded, and when the pool runs out a new thread is
            /// started for sock.
            /// </summary>
            public static runnerThread instance(AlvetroSocket sock)
            {
                runnerThread t = null;
                lock (pool)
                {
                    do
                    {
                        if (pool.Count == 0)
                        {
                            var thr = new runnerThread(sock);
                            return thr;
                        }
                        t = pool.Pop();

                        if (t == null)
                        {
                            var thr = new runnerThread(sock);
                            return thr;
                        }
                        lock (t)
                        {
                            if (t.thr != null && t.thr.IsAlive == true)
                            {
                                t.socket = sock; // set up thread to handle next task
                                break; // return this thread
                            }
                            // ignore threads that have been destroyed..
                        }
                    } while (true);
                }

                // The interrupt wakes an idle thread from Thread.Sleep so it picks up the socket
                // at once; the worker's sleep catch absorbs it.
                if (t.thr != Thread.CurrentThread)
                {
                    t.thr.Interrupt();
                }

                return t;
            }
            private runnerThread(AlvetroSocket sock)
            {
                socket = sock;
                thr = new Thread(new ThreadStart(runner));
                thr.IsBackground = true;
                thr.Name = "AlvetroSocket";
                thr.Start();
            }

            public void runner()
            {
                // Number of consecutive checks that found no socket assigned.
                int nNulls = 0;
                while (true)
                {
                    var tmp = socket;
                    if (tmp != null)
                    {
                        tmp.runner();
                        nNulls = 0;
                        // If runner() returned with the instance's socket still set, as it does
                        // after catching an interrupt or disposal, the loop runs it again;
                        // otherwise the worker detaches and returns itself to the pool.
                        if (tmp.socket == null)
                        {
                            socket = null;
                        }
                        if (socket != null)
                            continue;

                        // The push is retried if an interrupt lands while the thread waits for the
                        // pool lock.
                        while (true)
                        {
                            try
                            {
                                // push this thread on the thread pool.
                                lock (pool)
                                {
                                    pool.Push(this);
                                }
                                break; // out of our push loop - now unused in pool
                            }
                            catch (ThreadInterruptedException)
                            {
                                continue;
                            }
                        }
                        continue;
                    }

                    // do we remove this thread from the pool?
                    nNulls++;
                    // After ten consecutive empty checks, about 100 ms idle, the thread exits if
                    // still unassigned. This runs under lock(this) so it cannot race an assignment
                    // from instance(), and thr is set to null so instance() skips the entry.
                    if (nNulls == 10)
                    {
                        lock (this)
                        {
                            if (socket == null)
                            {
                                // kiss the thread goodbye. You were useful and have served us well
                                thr = null;
                                break;
                            }
                        }
                    }

                    // wait a bit before looking again..
                    try
                    {
                        Thread.Sleep(10);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// ReadWrite sockets receive data in doRead, while Listen sockets accept connections there.
        /// </summary>
        private enum socketTypes { ReadWrite, Listen };
    }

    /// <summary>
    /// Binds one broadcast-enabled UDP socket to each non-loopback IPv4 address from
    /// NetUtils.getIPs, all on the same port with ReuseAddress. Poll, ReceiveFrom and SendTo then
    /// act across the whole set.
    /// </summary>
    public class multiSocket
    {
        List<Socket> sockets;
        int port;
        public multiSocket(int p)
        {
            sockets = new List<Socket>();
            port = p;

            List<IPAddress> IPs = NetUtils.getIPs();
            foreach (var ip in IPs)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork &&
                    !ip.Equals(IPAddress.Loopback))
                {
                    Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);//create socket per IP address
                    s.SetSocketOption(
                        System.Net.Sockets.SocketOptionLevel.Socket,
                        System.Net.Sockets.SocketOptionName.ReuseAddress, true);

                    s.Bind(new IPEndPoint(ip, port));
                    s.EnableBroadcast = true;
                    sockets.Add(s);
                }
            }
        }
        /// <summary>
        /// Checks every socket with a 1-microsecond poll, sleeps p milliseconds, then checks once
        /// more, returning true as soon as any socket is ready; with p = 10 a call waits about 10
        /// ms plus the polls.
        /// </summary>
        public bool Poll(int p, SelectMode selectMode)
        {
            foreach (var s in sockets)
            {
                if (s.Poll(1, selectMode))
                    return true;
            }
            Thread.Sleep(p);
            foreach (var s in sockets)
            {
                if (s.Poll(1, selectMode))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Reads from the first socket that is readable at that moment; if none is, ep becomes null
        /// and -1 is returned.
        /// </summary>
        public int ReceiveFrom(byte[] data, ref EndPoint ep)
        {
            foreach (var s in sockets)
            {
                if (s.Poll(0, SelectMode.SelectRead))
                    return s.ReceiveFrom(data, ref ep);
            }
            ep = null;
            return -1;
        }
        /// <summary>
        /// Sends the datagram through every socket, so each local address sends one copy; returns
        /// the byte count of the last send, or -1 when there are no sockets.
        /// </summary>
        public int SendTo(byte[] p, IPEndPoint iPEndPoint)
        {
            int r = -1;
            foreach (var s in sockets)
            {
                r = s.SendTo(p, iPEndPoint);
            }
            return r;
        }

    }
}
