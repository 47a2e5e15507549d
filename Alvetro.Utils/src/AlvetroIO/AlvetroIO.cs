/*
 * Opens a byte stream for a URI whose scheme selects the transport. CreatePort maps "com", "tcp",
 * "udp", "file" and "http" (compared in lower case) to a serial port, TCP or UDP socket, file or
 * HTTP request. Every transport derives from IOStream, whose line and text helpers are built only
 * on the Read, ReadByte, Write and BytesToRead members each subclass supplies. TCP and UDP share
 * IOSocketPort, which holds the socket and the optional send-to endpoint. HTTPPort wraps its own
 * IOTCPPort and writes the request header lazily on the first Read or Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Alvetro.Utils;

namespace Alvetro.Utils.AlvetroIO
{
    public class AlvetroIO
    {
        /// <summary>
        /// Create a IO port based on a URI.
        /// </summary>
        /// <param name="ur">The address of the port.</param>
        /// <param name="access">Whether we want to read, write or both.</param>
        /// <param name="mode">How a file is opened.</param>
        public static IOStream CreatePort(EUri ur, FileAccess access = FileAccess.ReadWrite, FileMode mode = FileMode.OpenOrCreate)
        {
            // A null URI or a URI without a scheme yields null rather than an exception.
            if (ur?.Scheme == null) return null;

            var scheme = ur.Scheme.ToLower();
            switch (scheme)
            {
                case "com":
                    return new IOComPort(ur);
                case "tcp":
                    return new IOTCPPort(ur);
                case "udp":
                    return new IOUDPPort(ur, access);

                // Only this branch catches exceptions and turns them into null; failures in the
                // serial, TCP, UDP and HTTP constructors reach the caller.
                case "file":
                    try
                    {
                        // For OpenOrCreate the requested mode is not passed on; the access-only
                        // IOFile constructor chooses the mode from the access value.
                        if (mode == FileMode.OpenOrCreate)
                            return new IOFile(ur, access);

                        // Appending for write-only access lets other writers share the file; every
                        // other mode and access combination opens it exclusively.
                        if (mode == FileMode.Append && access == FileAccess.Write)
                        {
                            return new IOFile(ur, mode, access, FileShare.Write);
                        }

                        return new IOFile(ur, mode, access, FileShare.None);
                    }
                    catch (Exception)
                    {
                        return null;
                    }

                case "http":
                    return new HTTPPort(ur, access);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Non-seekable Stream base for all transports. Subclasses supply Read, Write, BytesToRead,
        /// BytesToWrite, waitForData and isOpen, and the helpers below rely on them.
        /// </summary>
        public abstract class IOStream : Stream
        {
            public abstract int BytesToWrite();
            public abstract int BytesToRead();
            public abstract bool waitForData(int timeout_us);
            public abstract bool isOpen();

            /// <summary>
            /// Read from a stream whose CanReadFrom returns true.
            /// </summary>
            public virtual int ReadFrom(byte[] buffer, int offset, int count, ref EndPoint remoteEndpoint)
            {
                // The base class cannot report a sender; socket-based subclasses override this
                // together with CanReadFrom.
                throw new NotSupportedException();
            }

            public virtual bool CanReadFrom { get { return false; } }

            /// <summary>
            /// Builds a line one byte at a time through ReadByte: carriage returns are dropped and
            /// a line feed ends the line without being included. Each byte becomes one char, so
            /// multi-byte UTF-8 text is not decoded. At end of stream it returns the partial text,
            /// or null if nothing was read.
            /// </summary>
            public string ReadLine()
            {
                var s = "";
                while (true)
                {
                    var b = ReadByte();
                    if (b < 0 || b > 255)
                    {
                        if (s.Length == 0)
                            return null;
                        return s;
                    }

                    var c = (char)b;
                    if (c == '\r')
                        continue;
                    if (c == '\n')
                        break;
                    s += c;
                }

                return s;
            }

            /// <summary>
            /// Polling variant that only reads when BytesToRead reports data, and sleeps 10 ms
            /// between empty polls when useThreadSleep is set. keepRunning is checked before each
            /// pass; once it becomes false the text gathered so far is returned.
            /// </summary>
            public string ReadLine(ref bool keepRunning, bool useThreadSleep)
            {
                var s = "";
                while (keepRunning)
                {
                    if (BytesToRead() > 0)
                    {
                        var b = 0;
                        // The exact-type check sends UDP down a datagram path: a whole datagram is
                        // read at once, so a line cannot be assembled byte by byte.
                        if (GetType() == typeof(IOUDPPort))
                        {
                            var buffer = new byte[65535];

                            var n = Read(buffer, 0, 65533);

                            // Bytes are taken as ISO-8859-1 and converted to UTF-8, then decoded,
                            // so each byte maps to one char. The result keeps any CR and LF, and
                            // it is returned as soon as the accumulated text contains a line feed
                            // anywhere.
                            var notUsed = Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, buffer, 0, n);

                            s += Encoding.UTF8.GetString(notUsed);
                            if (s.Contains("\n"))
                                return s;
                        }
                        else
                        {
                            // Non-UDP streams follow the same per-byte rules as ReadLine(): CR
                            // skipped, LF ends the line, and end of stream gives the partial text
                            // or null.
                            b = ReadByte();
                            if (b < 0 || b > 255)
                            {
                                if (s.Length == 0)
                                    return null;
                                return s;
                            }

                            var c = (char)b;
                            if (c == '\r')
                                continue;
                            if (c == '\n')
                                break;
                            s += c;
                        }
                    }
                    else if (useThreadSleep)
                    {
                        Thread.Sleep(10);
                    }
                }

                return s;
            }

            /// <summary>
            /// Return what is BytesToRead right away as a string.
            /// Will not wait for EOL
            /// </summary>
            public string ReadExisting()
            {
                var s = "";

                // Keeps reading while BytesToRead is positive, so data that arrives during the
                // loop is included too. It returns an empty string when nothing is pending.
                while (BytesToRead() > 0)
                {
                    // UDP datagrams go through the same ISO-8859-1 conversion as in ReadLine,
                    // while other streams are decoded as UTF-8 one read at a time.
                    if (GetType() == typeof(IOUDPPort))
                    {
                        var buffer = new byte[65535];

                        var n = Read(buffer, 0, 65533);

                        var notUsed = Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, buffer, 0, n);

                        s += Encoding.UTF8.GetString(notUsed);
                    }
                    else
                    {
                        var buffer = new byte[65535];

                        var n = Read(buffer, 0, 65533);

                        s += Encoding.UTF8.GetString(buffer, 0, n);
                    }
                }

                return s;
            }

            /// <summary>
            /// Return what is BytesToRead right away as bytes.
            /// Will not wait for EOL
            /// </summary>
            public byte[] ReadExistingBytes()
            {
                int maxReadLen = 65535;
                int nBytesInStreamer = BytesToRead();
                // The read size is capped at 65535 bytes. The returned array length equals the
                // number of bytes actually read.
                if (nBytesInStreamer < 65535)
                    maxReadLen = nBytesInStreamer;

                // Example: with 100 bytes pending the buffer holds 100; if Read returns 60 it is
                // shrunk to 60. With nothing pending a zero-length array is read into and
                // returned.
                var buffer = new byte[maxReadLen];
                var n = Read(buffer, 0, maxReadLen);
                if (n < maxReadLen)
                    Array.Resize(ref buffer, n);

                return buffer;
            }

            public void Write(byte[] bytes)
            {
                Write(bytes, 0, bytes.Length);
            }

            public void Write(string s)
            {
                // Encoded as ASCII, so characters outside ASCII are replaced by the encoder's
                // fallback character.
                Write(Encoding.ASCII.GetBytes(s));
            }

            public void WriteLine(string s)
            {
                Write(s + "\n");
            }

            /// <summary>
            /// Appends "*", the XOR of the characters from checkSumStartIndex onward as two
            /// uppercase hex digits, and CRLF. Example: "AB" gives 0x41 ^ 0x42 = 0x03, so
            /// "AB*03\r\n" is sent.
            /// </summary>
            public void WriteLineWithCheckSum(string s, int checkSumStartIndex = 0)
            {
                int check = 0;
                for (int i = checkSumStartIndex; i < s.Length; i++)
                {
                    check ^= s[i];
                }
                Write(string.Format("{0}*{1:X2}\r\n", s, check));
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }

            public virtual bool CanSendBreak { get { return false; } }
            public virtual void SendBreak() { }
            public override void Flush() { }

            /// <summary>
            /// Length is reported as long.MaxValue rather than throwing, even though the stream
            /// cannot seek.
            /// </summary>
            public override long Length { get { return long.MaxValue; } }
            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public delegate void InteruptEventHandler(object sender, EventArgs e);

            /// <summary>
            /// Raised through OnInterupt; IOComPort raises it on serial pin changes with
            /// SerialInteruptEventArgs.
            /// </summary>
            public event InteruptEventHandler Interupt;

            protected virtual void OnInterupt(EventArgs e)
            {
                Interupt?.Invoke(this, e);
            }
        }

        /// <summary>
        /// HTTP/1.1 client over a TCP connection to the URI host on its port, or 80 when none is
        /// given. The first operation decides the request: a Read sends a GET and a Write sends a
        /// chunked POST. Later writes after a GET are ignored.
        /// </summary>
        private class HTTPPort : IOStream
        {
            private readonly IOTCPPort socket;

            private bool gotHeader = false;

            private int nRead;

            private bool   headerSend;
            private bool   post;
            private EUri   ur;

            /// <summary>
            /// Raw response header lines in arrival order, filled by the first Read.
            /// </summary>
            public  List<string> http_headers = new List<string>();

            /// <summary>
            /// Body length from Content-Length, or -1 when it is absent or not a number.
            /// </summary>
            int    contentLength = -1;

            public HTTPPort(EUri ur, FileAccess direction)
            {
                this.ur = ur;
                // The TCP connection is made here in the constructor, before any request is
                // written.
                socket  = new IOTCPPort(new EUri("tcp://" + ur.Host + ":" + ur.port(80) + "/"));

            }

            public override bool isOpen()
            {
                return socket.isOpen();
            }
            
            public override int Read(byte[] buffer, int offset, int count)
            {
                if (!headerSend)
                {
                    // Connection: Close asks the server to close after the response, so the body
                    // ends when the socket does.
                    socket.Write("GET /" + ur.FileAndParameters + " HTTP/1.1\r\nHOST: " + ur.Host + "\r\nConnection: Close\r\n\r\n");

                    headerSend = true;
                }

                // After a POST, the first Read sends the zero-length chunk that ends the chunked
                // body before the response is read.
                if (post)
                {
                    socket.Write("0\r\n\r\n");
                    post = false;
                }

                if (!gotHeader)
                {
                    // ReadLine strips CR, so the blank line that ends the headers arrives as "".
                    // If the connection ends first, 0 is returned and the headers are read again
                    // on the next call.
                    while (true)
                    {
                        var line = socket.ReadLine();
                        if (line == "")
                            break;
                        if (line == null)
                            return 0;

                        http_headers.Add(line);

                        if (line.StartsWith("Content-Length: "))
                        {
                            // Takes the text after the first colon; for "Content-Length: 512" it
                            // yields 512.
                            if (!int.TryParse(line.Split(':')[1].Trim(), out contentLength))
                                contentLength = -1;
                        }
                    }
                }

                gotHeader = true;

                var n =  socket.Read(buffer, offset, count);
                // Counts body bytes so BytesToRead can report how many are left.
                nRead += n;
                return n;

            }

            public override int BytesToWrite() { return 0; }

            public override int BytesToRead()
            {
                if (contentLength == -1)
                    return socket.BytesToRead();
                // Example: with Content-Length 500 and 200 bytes read, 300 remain. Without a
                // length it falls back to what the socket has buffered.
                return contentLength - nRead;
            }

            public override bool waitForData(int timeout_us)
            {
                return socket.waitForData(timeout_us);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (!headerSend)
                {
                    socket.Write("POST /" + ur.File + " HTTP/1.1\r\nHOST: " + ur.Host + "\r\nTransfer-Encoding: chunked\r\nConnection: Close\r\n\r\n");

                    headerSend = true;
                    post = true;
                }

                // Reached when a GET was already sent by Read; the data is then dropped.
                if (!post)
                    return;

                // Each chunk is preceded by its size in hex and CRLF, e.g. 26 bytes give "1A\r\n".
                socket.Write(count.ToString("X") + "\r\n");
                socket.Write(buffer, offset,count);
            }
        }

        /// <summary>
        /// File-backed stream over a FileStream opened in the constructor; unlike the base class it
        /// supports Seek.
        /// </summary>
        private class IOFile : IOStream
        {
            private readonly FileStream s;
            string fn;

            public IOFile(EUri ur, FileAccess access)
            {
                fn = EUri.UriToPath(ur);

                // The mode follows the access: Read opens an existing file, Write appends
                // (creating if needed), and ReadWrite opens or creates.
                FileMode mode = FileMode.OpenOrCreate;
                if (access == FileAccess.Read)
                    mode = FileMode.Open;
                if (access == FileAccess.Write)
                    mode = FileMode.Append;

                s = new FileStream(fn, mode, access);

            }

            public IOFile(EUri ur, FileMode mode, FileAccess access, FileShare share = FileShare.None)
            {
                fn = EUri.UriToPath(ur);

                s = new FileStream(fn, mode, access, share);
            }

            public override bool isOpen()
            {
                return true;
            }

            void ensureFile(bool read)
            {
            }

            public override int BytesToWrite() { return 0; }
            public override int BytesToRead()
            {
                // Remaining bytes from the current position to the end, cast to int.
                return (int)(s.Length - s.Position);
            }

            public override bool waitForData(int timeout_us)
            {
                // Returns at once without waiting, whatever the timeout.
                return BytesToRead() > 0;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return s.Read(buffer, offset, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                s.Write(buffer, offset, count);
            }


            public override bool CanSeek { get { return true; } }
            public override long Seek(long offset, SeekOrigin origin)
            {
                return s.Seek(offset, origin);
            }

            public override void Flush()
            {
                s.Flush();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    s.Dispose();
                base.Dispose(disposing);
            }
        }

        public class SerialInteruptEventArgs : EventArgs
        {
            public SerialPinChange Event { get; set; }
            public bool CDHolding { get; set; }
            public bool CtsHolding { get; set; }
            public bool BreakState { get; set; }
            public bool DsrHolding { get; set; }
        }

        /// <summary>
        /// Serial port opened in the constructor; baud, device name and line settings come from the
        /// URI, and pin changes are forwarded as Interupt events.
        /// </summary>
        private class IOComPort : IOStream
        {
            private readonly SerialPort sp;
            public IOComPort(EUri ur)
            {
                // The URI port number is used as the baud rate, 115200 when none is given.
                var baud = ur.port(115200);

                var name = ur.Host;

                // Mono's runtime type is taken as a sign of a Unix system, where the host name
                // becomes a device path, e.g. ttyUSB0 becomes /dev/ttyUSB0.
                var isUnix = Type.GetType("Mono.Runtime") != null;

                if (isUnix) name = "/dev/" + name;

                sp = new SerialPort(name, baud);

                sp.Handshake = Handshake.None;

                if (ur.Parameters.ContainsKey("DataBits"))
                    sp.DataBits = Convert.ToInt32(ur.Parameters["DataBits"]);

                if (ur.Parameters.ContainsKey("StopBits"))
                    sp.StopBits = (StopBits)Convert.ToInt32(ur.Parameters["StopBits"]);

                if (ur.Parameters.ContainsKey("Parity"))
                {
                    // Only the exact strings "Odd" and "Even" are recognised; any other value sets
                    // no parity.
                    switch (ur.Parameters["Parity"])
                    {
                        case "Odd":
                            sp.Parity = Parity.Odd;
                            break;
                        case "Even":
                            sp.Parity = Parity.Even;
                            break;
                        default:
                            sp.Parity = Parity.None;
                            break;
                    }
                }

                // The handler is attached before Open so pin changes are reported from the start.
                sp.PinChanged += SpOnPinChanged;
                sp.Open();
            }

            private void SpOnPinChanged(object sender, SerialPinChangedEventArgs e)
            {
                // Forwards the change type with a snapshot of the line states read from the port
                // when the handler runs.
                OnInterupt(new SerialInteruptEventArgs
                {
                    Event = e.EventType,
                    DsrHolding = sp.DsrHolding,
                    CDHolding = sp.CDHolding,
                    CtsHolding = sp.CtsHolding,
                    BreakState = sp.BreakState
                });
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return  sp.Read(buffer, offset, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                sp.Write(buffer, offset, count);
            }

            public override bool isOpen()
            {
                return sp != null && sp.IsOpen;
            }

            protected override void Dispose(bool disposing)
            {
                // Buffers are discarded before closing, so unsent output is lost; exceptions
                // during shutdown are swallowed.
                try
                {
                    base.Dispose(disposing);
                    sp.DiscardInBuffer();
                    sp.DiscardOutBuffer();
                    sp.Close();
                    sp.Dispose();

                }
                catch (Exception)
                {
                }
            }

            public override bool waitForData(int timeout_us)
            {
                // The microsecond timeout becomes whole milliseconds and is polled in 10 ms steps.
                // Example: 25000 µs gives 25 ms, and sleeps happen at 25, 15 and 5 before -5 ends
                // the loop, so about 30 ms. Under 1000 µs it still sleeps once.
                timeout_us /= 1000;
                while (sp.BytesToRead == 0 && timeout_us >= 0 && sp.IsOpen)
                {
                    Thread.Sleep(10);
                    timeout_us -= 10;
                }

                // A port that closed while waiting reports no data.
                if (!sp.IsOpen)
                    return false;

                return sp.BytesToRead != 0;
            }

            public override int BytesToRead()
            {
                return sp.BytesToRead;
            }


            public override int BytesToWrite()
            {
                return sp.BytesToWrite;
            }


            public override bool CanSendBreak { get { return true; } }
            /// <summary>
            /// Holds the line in break state for 200 ms, blocking the caller for that time.
            /// </summary>
            public override void SendBreak()
            {
                sp.BreakState = true;

                Thread.Sleep(200);

                sp.BreakState = false;
            }
        }

        /// <summary>
        /// TCP client whose connection is made in the constructor; it sends with Send because
        /// sendToEP is never set.
        /// </summary>
        private class IOTCPPort : IOSocketPort
        {
            public IOTCPPort(EUri ur)
            {
                try
                {
                    IPAddress address     = null;
                    // A literal IP address is used as is; otherwise the first address DNS returns
                    // for the host is taken.
                    if (!IPAddress.TryParse(ur.Host, out address) )
                    {
                        IPAddress[] addresses = Dns.GetHostAddresses(ur.Host);
                        if (addresses != null && addresses.Length > 0)
                        {
                            address = addresses[0];
                        }
                    }
                    if (address != null)
                    {
                        // The socket's address family comes from the address
                        // AlvetroSocket.AnyAddress returns for the target. The bind to port 0 lets
                        // the system pick the local port.
                        var any = AlvetroSocket.AnyAddress(address);

                        socket = new Socket(any.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                        socket.Bind(new IPEndPoint(any, 0));

                        // The URI port, or 0 when none is given, is the remote port.
                        socket.Connect(new IPEndPoint(address, ur.port(0)));
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

            public override bool isOpen()
            {
                return socket.Connected;
            }
        }

        /// <summary>
        /// UDP endpoint that sends datagrams to the URI host and port and receives on a socket
        /// bound in the constructor.
        /// </summary>
        private class IOUDPPort : IOSocketPort
        {
            /// <summary>
            /// Passed by reference to ReceiveFrom, which replaces it with each datagram's sender.
            /// </summary>
            private EndPoint ep = new IPEndPoint(IPAddress.Any, 0);

            public IOUDPPort(EUri ur, FileAccess direction)
            {
                IPAddress ipaddr = null;
                if (!IPAddress.TryParse(ur.Host, out ipaddr))
                {
                    IPAddress[] addresses = Dns.GetHostAddresses(ur.Host);
                    if (addresses != null && addresses.Length > 0)
                    {
                        ipaddr = addresses[0];
                    }
                }
                if (ipaddr == null)
                {
                    // Host resolution matches IOTCPPort, but a missing address or missing port
                    // throws IOException here.
                    throw new IOException("No IP?");
                }

                if (ur.port(-1) < 0)
                    throw new IOException("No port number given");
    
                sendToEP     = new IPEndPoint(ipaddr, ur.port(0));
    
                IPEndPoint ep2;
                // Write-only ports bind an ephemeral local port. Readable ports bind the URI port
                // so datagrams sent to it arrive.
                if (direction == FileAccess.Write)
                {
                    ep2 = new IPEndPoint(AlvetroSocket.AnyAddress(ipaddr), 0);
                }
                else
                {
                    ep2 = new IPEndPoint(AlvetroSocket.AnyAddress(ipaddr), ur.port(0));
                }
    
                socket = new Socket(ep2.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                ep = new IPEndPoint(ep2.Address, 0);

                // ReuseAddress allows several sockets to bind the same local port; EnableBroadcast
                // allows sending to broadcast addresses.
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                socket.EnableBroadcast = true;

                socket.Bind(ep2);

            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                var n = ReadFrom(buffer, offset, count, ref ep);
                var have = sendToEP as IPEndPoint;
                // A datagram whose sender address differs from the target address is dropped by
                // returning 0, unless the target is IPAddress.Any. It is still consumed from the
                // socket.
                if (have != null && !(have.Address.Equals(IPAddress.Any) ||
                    have.Address.Equals(((IPEndPoint)ep).Address)))
                    return 0;

                return n;
            }

            public override bool isOpen()
            {
                return true;
            }
        }

        /// <summary>
        /// Socket base shared by TCP and UDP. Derived constructors create the socket and may set
        /// sendToEP.
        /// </summary>
        private abstract class IOSocketPort : IOStream
        {
            public Socket   socket;
            public EndPoint sendToEP;

            public override int Read(byte[] buffer, int offset, int count)
            {
                return socket.Receive(buffer, offset, count,SocketFlags.None);
            }

            public override void Close()
            {
                socket.Close();
            }
            

            public override int ReadFrom(byte[] buffer, int offset, int count, ref EndPoint remoteEndpoint)
            {
                return socket.ReceiveFrom(buffer, offset, count, SocketFlags.None, ref remoteEndpoint);
            }

            public override bool CanReadFrom { get { return true; } }


            public override void Write(byte[] buffer, int offset, int count)
            {

                // Datagram ports have a target set and use SendTo; connected TCP sockets leave it
                // null and use Send.
                if (sendToEP != null)
                    socket.SendTo(buffer, offset, count, SocketFlags.None, sendToEP);
                else
                    socket.Send(buffer, offset, count, SocketFlags.None);
            }

            public override bool waitForData(int timeout_us)
            {
                // Socket.Poll takes microseconds, so timeout_us is passed straight through.
                return socket.Poll(timeout_us, SelectMode.SelectRead);
            }

            public override int BytesToRead()
            {
                // Bytes already received and buffered by the socket, not bytes still in transit.
                return socket.Available;
            }

            public override int BytesToWrite()
            {
                return 0;
            }

        }

    }
}
