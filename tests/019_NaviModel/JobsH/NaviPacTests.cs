using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Alvetro.Utils;
using NaviModel;
using NaviModel.NaviPac;
using NaviSuiteCommunication;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsH
{
    // H44: the workspace setting NAVIPACCONNECTION (host in the recent value, 127.0.0.1) connects the project to
    // NaviPac on load; a local peer on 127.0.0.1:4884 sends position packets as NaviPac does.
    public class NaviPacTests
    {
        static byte[] Position(int no, double easting, double northing, double height)
        {
            var p = new HK2_PACKET();
            // Sent from "no address", as another process would be: the program drops packets of its own process.
            HKInterf.Initialize_HK2_HEADER(ref p.head, HK_CMD.CMD_KH_NEW_ORD_DATA, null, (uint)Marshal.SizeOf(typeof(HK2_POS_DATA)));
            p.data.pos_data = new HK2_POS_DATA { no = no, valid = HK_POS_VALID.PV_ALLOK, easting = easting, northing = northing, height = height };
            p.data.pos_data.tv.tv32.tv_sec = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var raw = new byte[HKInterf.PACKET_SIZE];
            MarshalUtils.StructToBytes(ref p, raw);
            HKInterf.SetPacketChecksum(raw);
            return raw;
        }

        [Fact]
        public void TheNaviPacSettingConnectsToThePeerAndItsObjectsTakeThePositionsSent()
        {
            var w = MainWindow.Instance;
            var listener = new TcpListener(IPAddress.Loopback, 4884);
            listener.Start();
            var peer = Task.Run(() =>
            {
                var client = listener.AcceptTcpClient();
                var s = client.GetStream();
                var bad = Position(3, 9.0, 9.0, 9.0);
                bad[60] ^= 0x55; // a payload byte changed after the checksum: the code drops the packet
                foreach (var packet in new[] { Position(1, 500123.25, 6700456.5, -2.5), bad, Position(2, 500200.0, 6700300.0, -40.0) })
                    s.Write(packet, 0, packet.Length);
                return client;
            });

            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ws-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
            File.WriteAllText(Path.Combine(folder, "Settings.xml"), "<Settings version='1.0'>\r\n <NAVIPACCONNECTION Value=\"TRUE\" />\r\n</Settings>");
            Recent.setString("NAVIPACCONNECTION", "127.0.0.1");
            var before = GlobalSingleton.CurrentWorkspace;
            try
            {
                GlobalSingleton.LoadWorkspace(new NaviModel.Workspace.Workspace(new DirectoryInfo(folder)));
                NaviPacConnectionNode node = null;
                Assert.True(w.Wait(() => (node = GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>()) != null
                    && node.getSelectables<NaviPacConnectionObject>().Count() == 2), string.Join("; ", w.Messages));
                Assert.Equal("127.0.0.1", node.GetConnectionHost());
                Assert.True(node.isConnected());
                var objects = w.Do(() => node.getSelectables<NaviPacConnectionObject>().OrderBy(o => o.ObjectNo).ToList());
                Assert.Equal(new short[] { 1, 2 }, objects.Select(o => o.ObjectNo));
                Assert.Equal(500123.25, objects[0].viewablePositionalData.Easting, 3);
                Assert.Equal(6700456.5, objects[0].viewablePositionalData.Northing, 3);
                Assert.Equal(40.0, objects[1].viewablePositionalData.Depth, 3);
            }
            finally
            {
                listener.Stop();
                if (peer.IsCompleted && !peer.IsFaulted)
                    peer.Result.Close();
                GlobalSingleton.LoadWorkspace(before);
            }
        }
    }
}
