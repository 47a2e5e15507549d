using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NaviModel;
using NaviModel.AIS;
using NaviModel.AIS.VirtualBuoyInformation;
using Alvetro.Common.MGeometry;
using Alvetro.Utils.AIS;
using SelroNor;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsH
{
    // H50: log command "ais" makes the buoy manager; its "Open Receiver Connection" dialog connects to an AIS
    // receiver (a local sender on 127.0.0.1) whose !AIVDM position reports become the manager's active reports.
    public class AisTests
    {
        /// <summary>A type 1 position report, 6-bit armoured, with its NMEA checksum.</summary>
        static string Aivdm(int mmsi, double lat, double lon)
        {
            string bits = "";
            foreach (var (value, width) in new[] { (1L, 6), (0L, 2), (mmsi, 30), (0L, 4), (128L, 8), (100L, 10), (1L, 1),
                ((long)Math.Round(lon * 600000), 28), ((long)Math.Round(lat * 600000), 27), (0L, 52) })
                bits += Convert.ToString(value & ((1L << width) - 1), 2).PadLeft(width, '0');
            var payload = new StringBuilder();
            for (int i = 0; i < bits.Length; i += 6)
            {
                int v = Convert.ToInt32(bits.Substring(i, 6), 2);
                payload.Append((char)(v < 40 ? v + 48 : v + 56));
            }
            string body = "AIVDM,1,1,,A," + payload + ",0";
            return "!" + body + "*" + body.Aggregate(0, (x, c) => x ^ c).ToString("X2") + "\r\n";
        }

        [Fact]
        public void TheReceiverConnectionTurnsTheSendersSentencesIntoReports()
        {
            var w = MainWindow.Instance;
            var listener = new TcpListener(IPAddress.Loopback, MainWindow.FreePort());
            listener.Start();
            listener.BeginAcceptTcpClient(ar =>
            {
                var s = listener.EndAcceptTcpClient(ar).GetStream();
                string bad = Aivdm(257000003, 61.0, 6.0).Replace("*", "0*"); // a sentence whose checksum does not match: dropped
                var text = Encoding.ASCII.GetBytes(Aivdm(257000001, 60.5, 5.25) + bad + Aivdm(257000002, 58.125, -3.5));
                s.Write(text, 0, text.Length);
            }, null);

            w.Do(() => GlobalSingleton.DataModel.OnLogWindowUserCommand("ais"));
            var manager = w.Do(() => GlobalSingleton.DataModel.getSelectable<BuoyManager>());
            Assert.NotNull(manager);
            w.Context(manager, "Open Receiver Connection");
            var dialog = w.Settings("Open TCP connection to receiver");
            w.Do(() =>
            {
                MainWindow.Row(dialog, "IP Address").Text = "127.0.0.1";
                MainWindow.Row(dialog, "Port").Text = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
                MainWindow.Click(dialog, "Connect");
            });

            Assert.True(w.Wait(() => { lock (BuoyManager.ActiveReports) return BuoyManager.ActiveReports.Count >= 2; }), string.Join("; ", w.Messages));
            lock (BuoyManager.ActiveReports)
            {
                Assert.Equal(new[] { 257000001, 257000002 }, BuoyManager.ActiveReports.Keys.OrderBy(k => k));
                var r = BuoyManager.ActiveReports[257000002].MessageParameters;
                Assert.Equal(58.125, (double)r[AISReportOld.MessageParameter.Latitude], 5);
                Assert.Equal(-3.5, (double)r[AISReportOld.MessageParameter.Longitude], 5);
            }
            Assert.True(manager.ReceiverConnected);
            BuoyManager.Receiver.CloseConnection();
            listener.Stop();
        }

        // H51: "Open Transmitter Connection" connects to a NavSim transmitter (a local listener that reports a GNSS fix
        // and answers each command with success once let). Its answer names no command, so it belongs to the picking
        // tool's create that sent one: an open Create dialog that has sent nothing neither takes nor logs it, and an
        // open Delete dialog (buoy ID 1) that has sent nothing does not take buoy 1 out of the tree. The Create dialog's
        // Close gives its slot back once, so the two picks after it get buoy IDs 3 and 4.
        [Fact]
        public void EachBuoyCommandGetsItsOwnAnswerAndSlot()
        {
            var w = MainWindow.Instance;
            var answer = new SemaphoreSlim(0);
            var listener = new TcpListener(IPAddress.Loopback, MainWindow.FreePort());
            listener.Start();
            listener.BeginAcceptTcpClient(ar =>
            {
                var s = listener.EndAcceptTcpClient(ar).GetStream();
                var fix = Encoding.ASCII.GetBytes(JobsK2.NavSimRadio.Nmea("$VATONSELFDIAG,NS,0042,07,1,5,0"));
                s.Write(fix, 0, fix.Length);
                for (var reader = new StreamReader(s, Encoding.ASCII); reader.ReadLine() != null;)
                {
                    answer.Wait();
                    var ok = Encoding.ASCII.GetBytes(JobsK2.NavSimRadio.Nmea("$VATONRETVAL,0"));
                    s.Write(ok, 0, ok.Length);
                }
            }, null);

            w.Do(() => GlobalSingleton.DataModel.OnLogWindowUserCommand("ais"));
            var manager = w.Do(() => GlobalSingleton.DataModel.getSelectable<BuoyManager>());
            w.Context(manager, "Open Transmitter Connection");
            var dialog = w.Settings("Open TCP connection to transmitter");
            w.Do(() =>
            {
                MainWindow.Row(dialog, "IP Address").Text = "127.0.0.1";
                MainWindow.Row(dialog, "Port").Text = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
                MainWindow.Click(dialog, "Connect");
            });
            Assert.True(w.Wait(() => BuoyManager.TransmitterGNNSFixReceived), string.Join("; ", w.Messages));
            var virtualBuoys = w.Do(() => GlobalSingleton.DataModel.GetManager<VirtualBuoyManager>(false));
            Func<string> ids = () => string.Join(",", virtualBuoys.getSelectables<Buoy>().Select(b => b.BuoyId).OrderBy(i => i));
            Func<int> acknowledged = () => System.Text.RegularExpressions.Regex.Matches(w.Log(), @"Success\[0\]").Count;
            int before = acknowledged();

            answer.Release();
            w.Do(() => new NewVirtualBuoyTool().execute(new EVector3D(500, 600, 0)));
            Assert.True(w.Wait(() => ids() == "1"), w.Do(ids));

            w.Do(() => new NewVirtualBuoyTool().execute(new EVector3D(700, 600, 0)));
            w.Context(virtualBuoys, "Create Buoy");
            var create = w.Settings("Create Buoy");
            answer.Release();
            Assert.True(w.Wait(() => ids() == "1,2"), w.Do(ids));
            w.Do(() => MainWindow.Click(create, "Close"));

            w.Do(() => new NewVirtualBuoyTool().execute(new EVector3D(900, 600, 0)));
            w.Context(virtualBuoys, "Delete Buoy");
            var delete = w.Settings("Delete Virtual Buoy");
            answer.Release();
            Assert.True(w.Wait(() => ids() == "1,2,3"), w.Do(ids));
            w.Do(() => MainWindow.Click(delete, "Close"));
            answer.Release();
            w.Do(() => new NewVirtualBuoyTool().execute(new EVector3D(1100, 600, 0)));
            Assert.True(w.Wait(() => ids() == "1,2,3,4"), w.Do(ids));
            Assert.Equal(4, acknowledged() - before);
            Assert.Null(w.Failure);
            BuoyManager.Transmitter.CloseConnection();
            listener.Stop();
        }
    }
}
