/*
 * Receives obstacle data over TCP and hands it to callers as ObstaclesPackage objects. A
 * background thread started by the constructor accepts a client on port 11000. It then reads a
 * 10-byte big-endian header, a protobuf AlvetroMessage body and two trailing bytes. The resulting
 * packages go onto a concurrent stack, which getMessage pops from the caller's thread. Any
 * exception on that thread closes the server, and sending is not supported.
 */
using FenveVio;
using Google.Protobuf;
using NaviModel;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RovBridge.Velbemex
{
    public class VelbemexConnection : IConnection
    {
        IPEndPoint _localEndPoint;
        Thread _serverListener;

        TcpListener _server;
        TcpClient _client;

        /// <summary>
        /// The listener thread pushes and getMessage callers pop, so this must stay a concurrent
        /// collection; the newest package comes out first.
        /// </summary>
        ConcurrentStack<ObstaclesPackage> _stack = new ConcurrentStack<ObstaclesPackage>();

        int _port = 11000;
        public VelbemexConnection()
        {      
            _localEndPoint = new IPEndPoint(IPAddress.Any, _port);
            StartServer();
        }

        private void StartServer()
        {
            _serverListener = new Thread(StartListening);
            _serverListener.Start();
        }

        private void StartListening()
        {
            _server = new TcpListener(_localEndPoint);
            _server.Start();
            try
            {
                while (true)
                {
                    // A client is accepted when none is held, the held one has dropped, or another
                    // connection is waiting. AcceptTcpClient blocks until a connection arrives,
                    // and a waiting connection replaces the current client.
                    if (_client == null || !_client.Connected || _server.Pending())
                    {
                        _client = _server.AcceptTcpClient();
                    }

                    // The header is read only once all ten bytes are buffered, so one Read call
                    // gets the whole header.
                    if (_client.Available >= 10)
                    {
                        NetworkStream networkStream = _client.GetStream();
                        byte[] headerBytes = new byte[10];
                        networkStream.Read(headerBytes, 0, headerBytes.Length);
                        short messageType, version, headerSize;
                        int messageSize;
                        if (BitConverter.IsLittleEndian)
                        {
                            // The fields arrive big-endian, and reversing the whole array flips
                            // both field order and byte order, so each field is read at its
                            // mirrored offset. For example, version bytes 0x00 0x64 at offsets 2-3
                            // land at 6-7 as 0x64 0x00 and read as 100.
                            Array.Reverse(headerBytes);
                            messageType = BitConverter.ToInt16(headerBytes, 8);
                            version = BitConverter.ToInt16(headerBytes, 6);
                            headerSize = BitConverter.ToInt16(headerBytes, 4);
                            messageSize = BitConverter.ToInt32(headerBytes, 0);
                        }
                        else
                        {
                            messageType = BitConverter.ToInt16(headerBytes, 0);
                            version = BitConverter.ToInt16(headerBytes, 2);
                            headerSize = BitConverter.ToInt16(headerBytes, 4);
                            messageSize = BitConverter.ToInt32(headerBytes, 6);
                        }

                        // Only this exact type, version and header-size combination is decoded.
                        // Any other header is skipped together with its body and trailing bytes.
                        if (messageType == 30306 && version == 100 && headerSize == 256 && messageSize >= 0)
                        {
                            // The body is read in full, waiting for any part that has not yet
                            // arrived, so it stays matched with its header.
                            byte[] buffer = new byte[messageSize];
                            ObstaclesPackage o = null;
                            // Throws IOException if the peer closes partway through the body,
                            // which ends the loop through the catch.
                            ReadFully(networkStream, buffer);
                            var aliveMessage = AlvetroMessage.Parser.ParseFrom(buffer.ToArray());
                            // Other message kinds produce no package, but their trailing bytes are
                            // still consumed below.
                            switch(aliveMessage.MessageContentCase) {
                                case AlvetroMessage.MessageContentOneofCase.AliveMessage:
                                    o = new ObstaclesPackage(0);
                                    _stack.Push(o);
                                    break;
                                case AlvetroMessage.MessageContentOneofCase.ObstaclesMessage:
                                    o = new ObstaclesPackage(0);
                                    foreach (var oo in aliveMessage.ObstaclesMessage.ObstacleMessage)
                                    {
                                        // Converts polar values to forward and side offsets, with
                                        // the bearing in radians. For example, range 5 at bearing
                                        // 0 gives forward 5 and side 0, and at bearing π/2 it
                                        // gives forward about 0 and side 5.
                                        var forward = Math.Cos(oo.Bearing) * oo.Range;
                                        var side = Math.Sin(oo.Bearing) * oo.Range;
                                        o.obstacles.Add(new ObstaclesPackage.Obstacle { forward_m = forward, side_m = side, size = oo.Size });
                                    }
                                    _stack.Push(o);
                                    break;
                            }


                            // Consumes the two bytes that follow each body and discards them.
                            buffer = new byte[2];
                            ReadFully(networkStream, buffer);
                        }
                        else if (messageSize >= 0)
                        {
                            // The body and its two trailing bytes are read and thrown away, so
                            // the next read starts on a header.
                            ReadFully(networkStream, new byte[messageSize + 2]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a parse error or a closed connection, stops the listener
                // and ends this thread; the listener is not restarted.
                close(); // Close the server...
            }
        }
        public void Dispose()
        {
            _serverListener?.Abort(); // Stop the server thread
        }

        /// <summary>
        /// Loops because Read may return fewer bytes than asked for. A zero return means the peer
        /// closed, and this is raised as IOException.
        /// </summary>
        private static void ReadFully(NetworkStream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                    throw new System.IO.IOException("Connection closed.");
                offset += read;
            }
        }
        public void close()
        {
            _server.Stop(); // Stop the TCP server
            _client?.Client?.Close(); // Close the client connection
            Dispose(); // Stop the server thread
        }

        public void getCommands(ActionEater ae)
        {
            
        }

        public object getMessage()
        {
            // TryPop leaves o null when the stack is empty, so callers get null when no package is
            // waiting; older packages stay on the stack.
            _stack.TryPop(out ObstaclesPackage o);
            return o;
        }

        public string getStatus()
        {
            return "";
        }

        public bool isConnected()
        {
            // True only when a client socket exists and reports itself connected.
            return _client?.Client?.Connected==true;
        }

        public void sendMessage(byte[] buffer)
        {
            throw new NotSupportedException();
        }

        public void SendMessage(RequestStatus s, object r)
        {
            throw new NotSupportedException();
        }
    }
}
