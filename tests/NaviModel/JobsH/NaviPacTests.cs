using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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
    // NaviPac on load; a local peer on 127.0.0.1:4884 sends position, object-info, AIS and rig-move packets as
    // NaviPac does.
    public class NaviPacTests
    {
        static byte[] Packet(HK_CMD cmd, Type payload, Func<HK2_PACKET, HK2_PACKET> fill)
        {
            var p = fill(new HK2_PACKET());
            // Sent from "no address", as another process would be: the program drops packets of its own process.
            HKInterf.Initialize_HK2_HEADER(ref p.head, cmd, null, (uint)Marshal.SizeOf(payload));
            var raw = new byte[HKInterf.PACKET_SIZE];
            MarshalUtils.StructToBytes(ref p, raw);
            HKInterf.SetPacketChecksum(raw);
            return raw;
        }

        static byte[] Position(int no, double easting, double northing, double height) => Packet(HK_CMD.CMD_KH_NEW_ORD_DATA, typeof(HK2_POS_DATA), p =>
        {
            p.data.pos_data = new HK2_POS_DATA { no = no, valid = HK_POS_VALID.PV_ALLOK, easting = easting, northing = northing, height = height };
            p.data.pos_data.tv.tv32.tv_sec = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return p;
        });

        static byte[] RigMove(HK_CMD cmd, HK_WAYPOINT_STATE state, double easting, double northing) => Packet(cmd, typeof(HK2_RIGMOVE_DATA), p =>
        {
            p.data.rm = new HK2_RIGMOVE_DATA { objectNo = 1, anchorId = 3, state = (int)state, heading = 30,
                anchor = new HK2_POSITION { easting = easting, northing = northing }, proposed = new HK2_POSITION { easting = 500400, northing = 6700400 } };
            p.data.rm.anchorName = cmd == HK_CMD.CMD_RM_UPDATE_BARGE ? "Barge" : "A3";
            return p;
        });

        [Fact]
        public void TheNaviPacSettingConnectsToThePeerAndItsObjectsTakeThePositionsSent()
        {
            var w = MainWindow.Instance;
            var listener = new TcpListener(IPAddress.Loopback, 4884);
            listener.Start();
            var sendRigMove = new System.Threading.ManualResetEventSlim();
            var peer = Task.Factory.StartNew(() =>
            {
                var client = listener.AcceptTcpClient();
                var s = client.GetStream();
                var bad = Position(3, 9.0, 9.0, 9.0);
                bad[60] ^= 0x55; // a payload byte changed after the checksum: the code drops the packet
                var info = Packet(HK_CMD.CMD_KH_OBJECT_DETAILS, typeof(HK2_OBJINF), p => { p.data.obj_inf.objectNo = 2; p.data.obj_inf.objName = "Survey ROV"; return p; });
                var ais = Packet(HK_CMD.CMD_KH_AIS_DATA, typeof(HK2_AIS_DATA), p => { p.data.ais_data = new HK2_AIS_DATA { AISId = 20001, dx = 12 }; p.data.ais_data.call_sign = "LAKS"; return p; });
                foreach (var packet in new[] { Position(1, 500123.25, 6700456.5, -2.5), bad, Position(2, 500200.0, 6700300.0, -40.0), info,
                    Position(20001, 500500, 6700500, 0), ais })
                    s.Write(packet, 0, packet.Length);
                sendRigMove.Wait();
                foreach (var packet in new[] { RigMove(HK_CMD.CMD_RM_UPDATE_ANCHOR, HK_WAYPOINT_STATE.WPS_LAID, 500010, 6700020),
                    RigMove(HK_CMD.CMD_RM_UPDATE_ANCHOR, HK_WAYPOINT_STATE.ANCHOR_LOST, 500300, 6700350), RigMove(HK_CMD.CMD_RM_UPDATE_BARGE, 0, 0, 0) })
                    s.Write(packet, 0, packet.Length);
                return client;
            }, TaskCreationOptions.LongRunning);

            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ws-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
            File.WriteAllText(Path.Combine(folder, "Settings.xml"), "<Settings version='1.0'>\r\n <NAVIPACCONNECTION Value=\"TRUE\" />\r\n</Settings>");
            Recent.setString("NAVIPACCONNECTION", "127.0.0.1");
            var before = GlobalSingleton.CurrentWorkspace;
            var timer = (System.Windows.Forms.Timer)typeof(MainForm).GetField("m_ProgramTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w.Form);
            try
            {
                GlobalSingleton.LoadWorkspace(new NaviModel.Workspace.Workspace(new DirectoryInfo(folder)));
                NaviPacConnectionNode node = null;
                Assert.True(w.Wait(() => (node = GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>()) != null
                    && node.getSelectables<NaviPacConnectionObject>().Count() == 3 && node.getSelectables<AisNavipacConnectionObject>().Any(o => o.GetAttributesOfType<AISAttribute>().Any())), string.Join("; ", w.Messages));
                Assert.Equal("127.0.0.1", node.GetConnectionHost());
                Assert.True(node.isConnected());
                var objects = w.Do(() => node.getSelectables<NaviPacConnectionObject>().OrderBy(o => o.ObjectNo).ToList());
                Assert.Equal(new short[] { 1, 2, 20001 }, objects.Select(o => o.ObjectNo));
                Assert.Equal(new[] { "Object 1", "Survey ROV" }, objects.Take(2).Select(o => o.EModel.Name));
                Assert.Equal(500123.25, objects[0].viewablePositionalData.Easting, 3);
                Assert.Equal(6700456.5, objects[0].viewablePositionalData.Northing, 3);
                Assert.Equal(40.0, objects[1].viewablePositionalData.Depth, 3);
                // AIS objects (from number 20000) go under the node's AIS branch and take their AIS details.
                Assert.IsType<AisConnectionType>(objects[2].m_Parent);
                Assert.Equal(12.0, objects[2].GetAttributesOfType<AISAttribute>().Single().DX);
                // A rig move's anchors ask the program's timer to bind the rig-move window, which is WPF, and a lost
                // anchor's tick asks the rig move for a line style that it has for no lost anchor: under Mono both throw
                // out of the timer and the window's message loop. The timer stands still while the rig move is in the
                // project, and the rig move and its anchors are taken out before it runs again.
                w.Do(() => timer.Stop());
                sendRigMove.Set();
                Assert.True(w.Wait(() => node.getSelectable<IntendedBargePosition>() != null));
                // The first update lays the anchor where it says, and the update that reports it lost moves it.
                var anchor = w.Do(() => node.getSelectable<NaviModel.RigMove>().getSelectables<Anchor>().Single());
                Assert.Equal(("A3", 3, 500300.0, 6700350.0), (anchor.Name, anchor.Id, anchor.Easting, anchor.Northing));
                // No object is the anchor's fairlead (852), so its range and bearing to it are blank, not a crash.
                Assert.True(double.IsNaN(w.Do(() => anchor.RangeFairleadToAnchor_m())));
                Assert.Equal("", w.Do(() => anchor.GridBearing_degrees));
                // The intended barge position is where a barge update proposes it.
                Assert.Equal(6700400.0, w.Do(() => node.getSelectable<IntendedBargePosition>().Northing));
            }
            finally
            {
                sendRigMove.Set();
                listener.Stop();
                if (peer.IsCompleted && !peer.IsFaulted)
                    peer.Result.Close();
                GlobalSingleton.LoadWorkspace(before);
                w.Do(() =>
                {
                    var rigMove = GlobalSingleton.DataModel.getSelectable<NaviModel.RigMove>();
                    rigMove?.getSelectables<Anchor>().ForEach(a => rigMove.RemoveChild(a));
                    rigMove?.m_Parent.RemoveChild(rigMove);
                    timer.Start();
                });
            }
        }

        // A position fix's heading spread is taken across north: headings of 359 and 1 degrees are 2 apart, not 358.
        [Fact]
        public void APositionFixHeadingSpreadAcrossNorthIsSmall()
        {
            var data = new NaviModel.NaviPac.PositionFix.Model.PositionalFixDataContainer();
            foreach (var heading in new[] { 359.0, 1.0 })
                data.AddFixSample(new NaviModel.NaviPac.PositionFix.Model.PositionalFixData { TrueHeading = heading, GridHeading = heading });
            var stat = MainWindow.Instance.Do(() => new NaviModel.NaviPac.PositionFix.BusinessLogic.PositionFixFactory().CreateCalculatorInstance()
                .CalculatePositionFix(data, NaviModel.NaviPac.PositionFix.Model.PositionalFixTechnique.Average).statistics);
            Assert.Equal(Math.Sqrt(2), stat.TrueHeadingStdDev, 9);
            Assert.Equal(Math.Sqrt(2), stat.GridHeadingStdDev, 9);
        }
    }
}
