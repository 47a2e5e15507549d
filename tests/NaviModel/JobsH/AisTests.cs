/*
 * Feeds AIS position sentences over a loopback TCP connection into the buoy manager. Aivdm encodes
 * a type 1 report by hand. The test starts a listener that, once the program connects, writes two
 * valid sentences around one with a broken checksum. It then creates the manager with the "ais"
 * command and drives its connection dialog, and finally waits for the shared ActiveReports table,
 * read under its own lock, to hold the two valid MMSIs.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using NaviModel;
using NaviModel.AIS;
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
            // The fields follow the type 1 order: message type, repeat, MMSI, navigation status,
            // rate of turn, speed, accuracy, longitude and latitude, then 52 zero bits for the
            // rest. That makes 168 bits, or 28 six-bit characters. Coordinates are degrees ×
            // 600000, and masking to the field width writes negatives in two's complement; for
            // example, longitude -3.5 becomes -2100000 in 28 bits.
            string bits = "";
            foreach (var (value, width) in new[] { (1L, 6), (0L, 2), (mmsi, 30), (0L, 4), (128L, 8), (100L, 10), (1L, 1),
                ((long)Math.Round(lon * 600000), 28), ((long)Math.Round(lat * 600000), 27), (0L, 52) })
                bits += Convert.ToString(value & ((1L << width) - 1), 2).PadLeft(width, '0');
            var payload = new StringBuilder();
            for (int i = 0; i < bits.Length; i += 6)
            {
                int v = Convert.ToInt32(bits.Substring(i, 6), 2);
                // Six-bit armouring maps values 0–39 to '0'–'W' and values 40–63 to '`'–'w',
                // skipping the characters in between.
                payload.Append((char)(v < 40 ? v + 48 : v + 56));
            }
            string body = "AIVDM,1,1,,A," + payload + ",0";
            // The checksum is the XOR of every character between '!' and '*', written as two hex
            // digits.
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
                // Runs once the program connects, and all three sentences go out in a single
                // write.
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

            // The lock is taken because ActiveReports is shared with the receiving side. Two
            // entries are awaited because the bad sentence adds none.
            Assert.True(w.Wait(() => { lock (BuoyManager.ActiveReports) return BuoyManager.ActiveReports.Count >= 2; }), string.Join("; ", w.Messages));
            lock (BuoyManager.ActiveReports)
            {
                // Exactly the two valid MMSIs are present, which shows the sentence with the
                // mismatched checksum was dropped.
                Assert.Equal(new[] { 257000001, 257000002 }, BuoyManager.ActiveReports.Keys.OrderBy(k => k));
                var r = BuoyManager.ActiveReports[257000002].MessageParameters;
                Assert.Equal(58.125, (double)r[AISReportOld.MessageParameter.Latitude], 5);
                Assert.Equal(-3.5, (double)r[AISReportOld.MessageParameter.Longitude], 5);
            }
            Assert.True(manager.ReceiverConnected);
            BuoyManager.Receiver.CloseConnection();
            listener.Stop();
        }
    }
}
