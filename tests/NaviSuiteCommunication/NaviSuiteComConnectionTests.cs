/*
 * Checks NaviSuiteComConnection against a real TCP socket on the loopback address. PositionPacket
 * builds a 640-byte position packet: it fills the struct, initialises the header, marshals
 * everything into the buffer and then sets the checksum. Connect pairs the connection with a
 * listener and returns the server end, which the tests write to. Events are collected in
 * BlockingCollections and waited on for at most Wait. The cases covered are decoding of every
 * field, a corrupt checksum that drops only its own packet, a packet stamped with this host's IPv4
 * address being skipped, and a truncated packet followed by a close, which must report
 * Disconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;
using NaviSuiteCommunication;

namespace Tests.NaviSuiteCommunicationPart
{
    public class NaviSuiteComConnectionTests
    {
        /// <summary>
        /// Each event wait is bounded, so a lost packet fails the test instead of hanging it.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        // A position packet as the program builds one: header, marshalled 640 bytes, checksum.
        static byte[] PositionPacket(int no, double easting, IPAddress sender_ip = null)
        {
            var packet = new HK2_PACKET();
            packet.data.pos_data = new HK2_POS_DATA
            {
                no = no, easting = easting, northing = 6543210.25, heading = 87.5,
                valid = HK_POS_VALID.PV_ALLOK, tv = new HK2_TIMEVAL { tv32 = new HK2_TIMEVAL32 { tv_sec = 1700000000, tv_usec = 250000 } }
            };
            // The header gets its command, an optional sender address, and a data length equal to
            // the marshalled size of HK2_POS_DATA.
            HKInterf.Initialize_HK2_HEADER(ref packet.head, HK_CMD.CMD_KH_NEW_ORD_DATA, sender_ip, (uint)Marshal.SizeOf(typeof(HK2_POS_DATA)));
            byte[] raw_msg = new byte[640];
            // The whole packet struct is marshalled into the fixed 640-byte buffer.
            MarshalUtils.StructToBytes(ref packet, raw_msg);
            // The checksum is set last, on the filled buffer, so that it covers the bytes that are
            // actually sent.
            HKInterf.SetPacketChecksum(raw_msg);
            return raw_msg;
        }

        // Connects a NaviSuiteComConnection to a listener on 127.0.0.1 and hands back the server side.
        static Socket Connect(NaviSuiteComConnection connection)
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The client connects first. The pending connection waits in the listener's
                // backlog until AcceptSocket takes it.
                connection.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                return listener.AcceptSocket();
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void PositionPacket_SentOverSocket_IsDecodedToTheValuesSent()
        {
            var connection = new NaviSuiteComConnection();
            var positions = new BlockingCollection<TypedMessageEventArgs<HK2_POS_DATA>>();
            connection.PositionTypedIncomingMessage += (s, e) => positions.Add(e);
            using (var server = Connect(connection))
            {
                server.Send(PositionPacket(7, 512345.5));

                Assert.True(positions.TryTake(out var e, Wait));
                Assert.Equal(HK_CMD.CMD_KH_NEW_ORD_DATA, e.header.cmd);
                Assert.Equal(7, e.value.no);
                Assert.Equal(512345.5, e.value.easting);
                Assert.Equal(6543210.25, e.value.northing);
                Assert.Equal(87.5, e.value.heading);
                Assert.Equal(HK_POS_VALID.PV_ALLOK, e.value.valid);
                Assert.Equal(1700000000, e.value.tv.tv32.tv_sec);
                Assert.Equal(250000, e.value.tv.tv32.tv_usec);
            }
            connection.Disconnect();
        }

        [Fact]
        public void PacketWithWrongChecksum_IsDropped_AndTheNextOneStillArrives()
        {
            var connection = new NaviSuiteComConnection();
            var positions = new BlockingCollection<HK2_POS_DATA>();
            connection.PositionTypedIncomingMessage += (s, e) => positions.Add(e.value);
            using (var server = Connect(connection))
            {
                byte[] corrupt = PositionPacket(1, 100.0);
                // This flips every bit of one byte, 8 bytes into the data after the header. The
                // stored checksum then no longer matches.
                corrupt[Marshal.SizeOf(typeof(HK2_HEADER)) + 8] ^= 0xFF;
                server.Send(corrupt);
                server.Send(PositionPacket(2, 200.0));

                Assert.True(positions.TryTake(out var p, Wait));
                Assert.Equal(2, p.no);
                // A 300 ms wait with nothing arriving shows that the corrupt packet was dropped,
                // not merely delivered late.
                Assert.False(positions.TryTake(out p, TimeSpan.FromMilliseconds(300)));
            }
            connection.Disconnect();
        }

        [Fact]
        public void PacketFromThisProcessOnThisHost_IsSkipped()
        {
            var handler = new NaviSuitEventHandler();
            int packets = 0;
            handler.PacketTypedIncomingMessage += (s, e) => packets++;
            // The test uses the host's first IPv4 address. A packet stamped with it raises no
            // event, while the same packet with a null sender raises exactly one.
            var host_ip = Array.Find(Dns.GetHostEntry(Dns.GetHostName()).AddressList, ip => ip.AddressFamily == AddressFamily.InterNetwork);

            handler.HandleIncomingPacket(PositionPacket(4, 400.0, host_ip));
            Assert.Equal(0, packets);
            handler.HandleIncomingPacket(PositionPacket(4, 400.0));
            Assert.Equal(1, packets);
        }

        [Fact]
        public void TruncatedPacket_ThenClose_ReportsDisconnectedAndNoMessage()
        {
            var connection = new NaviSuiteComConnection();
            var states = new BlockingCollection<NaviSuiteComSocketEventKind>();
            int messages = 0;
            connection.ConnectionStateChange += (s, e) => states.Add(e.kind);
            connection.IncomingMessage += (s, e) => messages++;
            using (var server = Connect(connection))
            {
                // Only the first 100 of the 640 bytes are sent before both directions are shut
                // down.
                server.Send(PositionPacket(3, 300.0), 0, 100, SocketFlags.None);
                server.Shutdown(SocketShutdown.Both);
            }

            NaviSuiteComSocketEventKind kind = NaviSuiteComSocketEventKind.Unknown;
            // Kinds reported before Disconnected, such as a connect, are skipped. The loop ends on
            // Disconnected, or after Wait passes with no state change.
            while (kind != NaviSuiteComSocketEventKind.Disconnected && states.TryTake(out kind, Wait)) { }
            Assert.Equal(NaviSuiteComSocketEventKind.Disconnected, kind);
            Assert.Equal(0, messages);
        }
    }
}
