/*
 * Announces over UDP broadcast that a function needs workers. It sends one datagram to port 23579
 * on every IPv4 broadcast address of the machine's active, non-loopback adapters. The payload is a
 * QueenRequest instruction byte followed by the function ID's name in UTF-16 little-endian.
 */
using Alvetro.Utils.BumbleBeeGoby.Communication.Consts;
using Alvetro.Utils.BumbleBeeGoby.Log;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Alvetro.Utils.BumbleBeeGoby.Communication.Sockets
{
    public class UDPSocket : IDisposable
    {
        private LogARA _log;
        private Socket _socket;

        public UDPSocket(LogARA Log)
        {
            _log = Log;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Sending to a broadcast address fails unless broadcasting is enabled on the socket.
            _socket.EnableBroadcast = true;
        }

        public void BroadcastNeedForWorkers(FunctionID FunctionID)
        {
            
            // This encodes the enum's name, not its numeric value; the receiver must decode the
            // name from the bytes after the first.
            Byte[] messageID = Encoding.Unicode.GetBytes(FunctionID.ToString());
            Byte[] data = new Byte[messageID.Length + 1];
            data[0] = (Byte)Consts.Instructions.QueenRequest;
            Array.Copy(messageID, 0, data, 1, messageID.Length);

            // When no adapter qualifies, the list is empty and nothing is sent.
            foreach (IPAddress _broadcastAddr in findBroadcastAddress())
            {
                IPEndPoint _broadcastEP = new IPEndPoint(_broadcastAddr, 23579);
                _log.LogEntry("Broadcasting " + Instructions.QueenRequest.ToString() + " on " + _broadcastEP.ToString());
                _socket.SendTo(data, _broadcastEP);
            }
        }
        private List<IPAddress> findBroadcastAddress()
        {
            Byte[] ipAdress = null;
            Byte[] subnetMask = null;
            Byte[] broadcastAddress = null;

            List<IPAddress> broadcastAddresses = new List<IPAddress>();

            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && adapter.OperationalStatus == OperationalStatus.Up)
                {
                    // Reset for each adapter so that an adapter without IPv4 does not reuse the
                    // previous adapter's address.
                    ipAdress = null;
                    subnetMask = null;
                    foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                    {
                        Byte[] candidateAddress = unicastIPAddressInformation.Address.GetAddressBytes();
                        // Only 4-byte (IPv4) addresses that have a mask are used; if an adapter
                        // has several, the last one wins.
                        if (candidateAddress.Length == 4 && unicastIPAddressInformation.IPv4Mask != null)
                        {
                            ipAdress = candidateAddress;
                            subnetMask = unicastIPAddressInformation.IPv4Mask.GetAddressBytes();
                        }
                    }

                    if (ipAdress != null && subnetMask != null && subnetMask.Length == ipAdress.Length)
                    {
                        broadcastAddress = new Byte[ipAdress.Length];
                        for (Int32 i = 0; i < ipAdress.Length; i++) { broadcastAddress[i] = (Byte)(ipAdress[i] | (~subnetMask[i])); }
                        broadcastAddresses.Add(new IPAddress(broadcastAddress));
                    }
                }
            }

            return broadcastAddresses;
        }

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected internal void Dispose(Boolean itIsSafeToAlsoFreeManagedObjects)
        {
            if (_socket != null)
            {
                _socket.Dispose();
                // Nulling the field makes a second Dispose call do nothing.
                _socket = null;
            }
        }

        ~UDPSocket()
        {
            Dispose(false);
        }
        #endregion
    }
}
