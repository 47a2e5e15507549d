/*
 * Adapts AlvetroSocket to ITcpConnection. Connect joins a multicast group over UDP for multicast
 * addresses and otherwise opens TCP. Incoming bytes are cut into line-terminated onlinePackets and
 * raised through onRead, and a closed connection raises onClose. testBinarySwitch handles
 * capability negotiation. On a Request_ENV carrying CAPABILITIES it answers that BIN1.0 is
 * supported. On an Answer_ENV listing BIN1.0 it sends a Global_SetEnv and records the connection
 * as binary.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Alvetro.Utils.AlvetroIO
{
    public class TcpConnection : AlvetroSocket, ITcpConnection
    {
        /// <summary>
        /// Only the constructor taking isOutgoing sets these. They are reported back by
        /// IsOutgoingConnection and GetTargetResult.
        /// </summary>
        bool _isOutgoing;
        bool _outgoingBinary;
        AlvetroOnline.searchResult _targetResult;

        public TcpConnection(Socket sock) : base(sock)
        {
        }

        public TcpConnection()
        {
        }

        public TcpConnection(bool isOutgoing, AlvetroOnline.searchResult targetResult) : this()
        {
            _isOutgoing = isOutgoing;
            _targetResult = targetResult;
        }

        public bool Connect(IPEndPoint remote)
        {
            if(isMulticast(remote.Address))
            {
                // Multicast targets get no TCP connection: the socket is bound for UDP on the
                // group's port and joins the group. true is returned without any traffic.
                bind(connTypes.UDP, new IPEndPoint(AnyAddress(remote.Address), remote.Port));
                joinMulticastGroup(remote);
                return true;
            }
               
            return connectTCP(remote);
        }

        /// <summary>
        /// The result of connectTCP is dropped here. Use Connect to learn whether it succeeded.
        /// </summary>
        public void ConnectTCP(IPEndPoint remote)
        {
            connectTCP(remote);
        }

        void testBinarySwitch(AlvetroOnline.onlinePacket pkt)
        {
            if (pkt.type == AlvetroOnline.packetType.Request_ENV)
            {
                var cap = pkt.getValue("CAPABILITIES");
                // The answer is sent whenever the value is present, whatever it contains.
                if(cap != null)
                {
                    var answer = new AlvetroOnline.onlinePacket(AlvetroOnline.packetType.Answer_ENV);
                    answer.setValue("CAPABILITIES", "BIN1.0");
                    send(answer.createPacket());
                }
            }
            else if (pkt.type == AlvetroOnline.packetType.Answer_ENV)
            {
                var cap = pkt.getValue("CAPABILITIES");
                if (cap != null)
                {
                    // A comma-separated list such as "TXT,BIN1.0". A switch packet is sent for
                    // each BIN1.0 entry, so a duplicate entry sends it twice.
                    var ss = cap.Split(new char[] { ',' });
                    foreach (var s in ss)
                    {
                        if(s == "BIN1.0")
                        {
                            var switchP = new AlvetroOnline.onlinePacket(AlvetroOnline.packetType.Global_SetEnv);
                            switchP.setValue("CONNECTION_STATE", "BIN1.0");
                            send(switchP.createPacket());
                            _outgoingBinary = true;
                        }
                    }
                }
            }
        }
        
        public event onReadDel onRead;
        public event onCloseDel onClose;

        /// <summary>
        /// Holds trailing text that had no terminator yet. The next read prepends it.
        /// </summary>
        string _packageBuffer = string.Empty;
        protected override void onReadData(byte[] bytes, IPEndPoint remote)
        {
            // With no handler attached, the bytes are dropped and nothing is buffered.
            if (onRead != null)
            {
                // ASCII decoding turns non-ASCII bytes into '?'.
                string curStr = Encoding.ASCII.GetString(bytes);

                if (_packageBuffer.Length > 0)
                {
                    try
                    {
                        curStr = curStr.Insert(0, _packageBuffer);
                    }
                    finally
                    {
                        _packageBuffer = string.Empty;
                    }
                }

                while(curStr.Length > 0)
                {
                    // The terminator is the first '\r' if the text has one, else the first '\n',
                    // else the first '\0'. Example: buffer "" plus "A\r\nB" gives packet "A" and
                    // leaves "B" in the buffer. A later "\n" then gives packet "B".
                    int firstPos = curStr.IndexOf('\r');

                    if (firstPos < 0)
                        firstPos = curStr.IndexOf('\n');

                    if (firstPos < 0)
                        firstPos = curStr.IndexOf('\0');

                    // A terminator at the front is dropped one character at a time, so stray '\0'
                    // or blank lines make no packets.
                    if(firstPos == 0)
                    {
                        curStr = curStr.Substring(1);
                        continue;
                    }

                    if (firstPos < 0)
                    {
                        _packageBuffer = curStr;
                        break;
                    }

                    var pkg = new AlvetroOnline.onlinePacket(curStr.Substring(0, firstPos));

                    onRead.Invoke(this, remote, pkg);

                    // Skips the run of '\r' and '\n' after the packet. A '\0' stays and is dropped
                    // on the next pass by the check above.
                    for(; curStr.Length > firstPos; ++firstPos)
                    {
                        if (curStr[firstPos] != '\r' && curStr[firstPos] != '\n')
                            break;
                    }

                    curStr = curStr.Substring(firstPos);
                }
            }
        }

        /// <summary>
        /// Raises onClose with this connection when a handler is attached.
        /// </summary>
        protected override void onConnectionClosed()
        {
            if (onClose != null)
                onClose.Invoke(this);
        }

        public IPEndPoint GetRemoteEndPoint()
        {
            return remoteEndPoint();
        }

        public IPEndPoint GetLocalEndPoint()
        {
            return localEndPoint();
        }

        public bool IsOutgoingConnection()
        {
            return _isOutgoing;
        }

        public bool IsOutgoingBinaryConnection()
        {
            return _outgoingBinary;
        }

        public AlvetroOnline.searchResult GetTargetResult()
        {
            return _targetResult;
        }

        public void Send(string data)
        {
            send(data);
        }

        public void SendTo(string data, IPEndPoint remote)
        {
            sendTo(data, remote);
        }

        public int GetSizeOfQueueToSend()
        {
            return sendQueueSize();
        }

        public bool IsConnected()
        {
            return isConnected();
        }
    }
}
