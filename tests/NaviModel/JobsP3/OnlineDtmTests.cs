using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Alvetro.DBIO;
using NaviModel;
using NaviModel.NaviScan.Instruments;
using NaviModel.OnlineConnection;
using SelroNor;
using Tests.NaviModelProgram;
using Xunit;
using static NaviScanCommunication.NaviScanPackages;
using Peer = Tests.JobsP.Steps.Peer;

namespace Tests.JobsP3
{
    // H45: the NaviScan connection's "Create Online..." with "Online DTM": a new terrain model that the connection's
    // echo sounder feeds with every scan NaviScan sends (NAVISCAN_ECHO_SOUNDER_3_STBD_AND_PORT: the common header, then
    // 14-byte records of x, y, z in 0.00001 m from the CRP and a beam index).
    public class OnlineDtmTests
    {
        const double E0 = 500000, N0 = 6200000;

        static byte[] Packet(PayloadType type, byte[] data) =>
            BitConverter.GetBytes((int)type).Concat(BitConverter.GetBytes(data.Length)).Concat(data).ToArray();

        /// <summary>A scan of echo sounder 1 from the CRP at (E0, N0, 20 m): one record per (de, dn, dz) offset in metres.</summary>
        static byte[] Scan(uint ping, params (double de, double dn, double dz)[] points)
        {
            var now = DateTimeOffset.UtcNow;
            var head = new CommonInstrumentData
            {
                sensorType = (byte)NSSensorType.NSEchoSounderSensor, sensorSeq = 1, pingno = ping, numpoints = (uint)points.Length,
                abs_time = new TIMEVAL { tv_sec = (int)now.ToUnixTimeSeconds(), tv_usec = now.Millisecond * 1000 },
                crp_easting = E0, crp_northing = N0, crp_depth = 20
            }.Serialize();
            return Packet(PayloadType.NAVISCAN_ECHO_SOUNDER_3_STBD_AND_PORT, head.Concat(points.SelectMany((p, i) =>
                new[] { p.de, p.dn, p.dz }.SelectMany(v => BitConverter.GetBytes((int)Math.Round(v * 100000))).Concat(BitConverter.GetBytes((ushort)i)))).ToArray());
        }

        [Fact]
        public void SoundingsFromNaviScanBecomeCellsOfTheOnlineDtm()
        {
            var w = MainWindow.Instance;
            NetworkStream exchange = null;
            // NaviScan's data exchange: the project's one instrument, echo sounder 1 (2 << 8 | 1, four digits).
            using (new Peer(2305, (s, p) =>
            {
                exchange = s;
                for (byte[] head; (head = Tests.JobsP.Steps.Read(s, 8)) != null;)
                {
                    Tests.JobsP.Steps.Read(s, BitConverter.ToInt32(head, 4));
                    if ((PayloadType)BitConverter.ToInt32(head, 0) == PayloadType.RequestProjectInfo)
                        lock (s)
                        {
                            var reply = Packet(PayloadType.PROJECT_INFO_REPLY, Encoding.ASCII.GetBytes("0513Echo E"));
                            s.Write(reply, 0, reply.Length);
                        }
                }
            }))
            using (new Peer(2200, (s, p) => Tests.JobsP.Steps.Read(s, 1)))
            {
                w.Command("localnaviscan");
                var con = w.Until(() => MainWindow.DM.getSelectable<NMOnlineConnection>());
                var echo = w.Until(() => con.getSelectables<Echosounder>().FirstOrDefault());

                // "Create Online...": "Online DTM" from the sources (the echo sounder, checked), then the new model's window.
                w.Context(con, "Create Online...");
                var form = w.Until(() => Application.OpenForms.OfType<AutoForm>().FirstOrDefault(f => f.Visible && f.Text == "Create Online"));
                w.Do(() =>
                {
                    var label = MainWindow.All(form).OfType<Label>().Single(l => l.Text == "Online DTM");
                    var cell = ((TableLayoutPanel)label.Parent).GetControlFromPosition(1, ((TableLayoutPanel)label.Parent).GetRow(label));
                    (cell as CheckBox ?? MainWindow.All(cell).OfType<CheckBox>().First()).Checked = true;
                    MainWindow.All(form).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                });
                w.NewModel("online", "1");
                var dtm = w.Until(() => echo.getOnlineDTM());
                Assert.Contains(dtm, w.Do(() => MainWindow.DM.GetSurveyManager(true).getSelectables<DBSurvey>()));

                // Two pings of the echo sounder: soundings in three 1 m cells, two of them in one cell (their mean).
                foreach (var scan in new[] { Scan(1, (0.5, 0.5, 0.5), (2.5, 0.5, 1.25)), Scan(2, (1.5, 3.5, 2.75), (2.25, 0.75, 1.75)) })
                    lock (exchange)
                        exchange.Write(scan, 0, scan.Length);
                var cells = new[] { (0.5, 0.5), (2.5, 0.5), (1.5, 3.5) };
                Func<double[]> depths = () => cells.Select(c => Math.Round(dtm.GetDTMZ((E0 + c.Item1) * 100, (N0 + c.Item2) * 100))).ToArray();
                Assert.True(w.Wait(() => depths().SequenceEqual(new double[] { 2050, 2150, 2275 }), 60), string.Join(", ", w.Do(depths)));
            }
        }
    }
}
