using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel;
using SelroNor;
using static Tests.NaviModelProgram.MainWindow;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests.JobsP
{
    // H52: other peers.
    public class PeerTests
    {
        // The log command "startserver" starts the program's TCP server on 127.0.0.1:8370: it sends a connected client
        // the time every 5 s and logs what the client sends. ("stopserver" is empty in the first commit: it stops nothing.)
        [Fact]
        public void TheTcpServerSendsTheTimeAndLogsWhatAClientSends()
        {
            W.Command("startserver");
            var client = new TcpClient();
            for (int i = 0; !client.Connected; i++)
                try { client.Connect("127.0.0.1", 8370); }
                catch (SocketException) when (i < 50) { Thread.Sleep(100); }
            using (client)
            {
                var s = client.GetStream();
                s.ReadTimeout = 10000;
                var buffer = new byte[64];
                int n = s.Read(buffer, 0, buffer.Length);
                var sent = DateTime.Parse(Encoding.ASCII.GetString(buffer, 0, n));
                Assert.InRange((DateTime.Now - sent).TotalSeconds, -1, 5);
                foreach (var line in new[] { "depth 12.5;", "heading 271.0;" })
                {
                    var b = Encoding.UTF8.GetBytes(line);
                    s.Write(b, 0, b.Length);
                    Assert.True(W.Wait(() => W.Log().Contains("SERVER: received " + line)), W.Log());
                }
            }
            W.Command("stopserver");
            Assert.DoesNotContain("Unknown command.", W.Log());
        }

        static string Moecs(params (double lat, double lon, int height_cm, string name)[] points) =>
            "$MOECS,CBL,SHP,7," + (points.Length - 1) + ",1," + string.Join(",", points.Select(p =>
                string.Format(CultureInfo.InvariantCulture, "{0:0.000000},{1:0.000000},{2},0,{3}", p.lat, p.lon, p.height_cm, p.name)));

        // H52 MAKAI: "connecttomakai" asks how to reach the cable-lay system (TCP 127.0.0.1 and the peer's port here);
        // the cable node reads its $MOECS shape telegrams: one point per node, at its position and depth.
        [Fact]
        public void MakaiCableTakesItsShapeFromTheTelegramsSent()
        {
            string first = Moecs((59.90, 10.70, 150, "TD"), (59.91, 10.71, 0, "VSL"));
            string bad = Moecs((1, 1, 1, "X"), (2, 2, 2, "Y")) + "*00"; // a checksum that does not match: refused
            string last = Moecs((59.90, 10.70, 210, "TD"), (59.905, 10.705, 120, "MID"), (59.91, 10.71, 0, "VSL"));
            using (var makai = new Steps.Peer(0, (s, p) =>
            {
                foreach (var t in new[] { first, last, bad })
                {
                    var b = Encoding.ASCII.GetBytes(t + "\r\n");
                    s.Write(b, 0, b.Length);
                    Thread.Sleep(1500); // one telegram per read
                }
                p.Received.Enqueue("sent");
                Steps.Read(s, 1);
            }))
            {
                W.Form.BeginInvoke(new Action(() => DM.OnLogWindowUserCommand("connecttomakai")));
                var form = W.Settings("Connect to Makai");
                W.Do(() => All(form).OfType<RadioButton>().First(b => b.Text == "TCP").Checked = true);
                W.Fill("Connect to Makai", ("IP", "127.0.0.1"), ("Port", makai.Port.ToString()));
                var cable = W.Until(() => DM.getSelectable<NMMakaiCable>());
                Assert.True(W.Wait(() => cable.pts?.Count == 3, 30), string.Join("; ", W.Messages));
                Assert.True(W.Wait(() => makai.Received.Contains("sent")));
                Thread.Sleep(1000); // the node's timer has read the last telegram, the refused one: the shape stays
                var geodesy = W.Do(() => DM.GetGeodesy());
                var mid = geodesy.WGS84LonLat2EN_m(new EVector3D(10.705, 59.905, 0));
                Assert.Equal(new[] { 2.1, 1.2, 0.0 }, cable.pts.Select(p => -p.z));
                Assert.Equal(mid.x, cable.pts[1].x, 3);
                Assert.Equal(mid.y, cable.pts[1].y, 3);
            }
        }

        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [System.Runtime.InteropServices.DllImport("libc")] static extern int grantpt(int fd);
        [System.Runtime.InteropServices.DllImport("libc")] static extern int unlockpt(int fd);
        [System.Runtime.InteropServices.DllImport("libc")] static extern IntPtr ptsname(int fd);

        static string Status(ENMSelectable reader)
        {
            var c = reader.GetType().GetField("reader", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(reader);
            return c == null ? "no connection" : (string)c.GetType().GetField("status").GetValue(c);
        }

        // H52 serial readers: "serialreader" reads "name=value" lines from the serial port last used, here a
        // pseudo-terminal (no serial port is attached). Mono's SerialPort refuses a pseudo-terminal at Open (its modem
        // line ioctl), so the job runs to the port's opening: the reader reports that error and retries.
        [Fact]
        public void TheSerialReaderOpensTheLastUsedPortAndReportsWhyItCannot()
        {
            int master = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
            Assert.True(master >= 0 && grantpt(master) == 0 && unlockpt(master) == 0);
            Alvetro.Utils.Recent.setString("serialport", System.Runtime.InteropServices.Marshal.PtrToStringAnsi(ptsname(master)));
            W.Command("serialreader");
            var reader = W.Until(() => DM.getSelectables<ENMSelectable>().LastOrDefault(x => x.GetType().Name == "SerialReader"));
            Assert.True(W.Wait(() => Status(reader) == "Inappropriate ioctl for device"), Status(reader));
            W.Do(() => DM.GetManager<LiveDataManager>(false).RemoveChild(reader)); // closes the port and ends its thread
        }

        // H52 SceneServer: "connect 127.0.0.1" finds the server by its discovery answer (UDP 9800; the peer answers the
        // search it receives), connects, and shows the objects whose positions it sends; the names come from the
        // server's answers to the program's name requests.
        [Fact]
        public void ConnectFindsTheSceneServerAndShowsItsObjects()
        {
            var names = new System.Collections.Generic.Dictionary<string, string> { { "1", "Barge" }, { "2", "Tug" } };
            using (var scene = new Steps.Peer(0, (s, p) =>
            {
                var send = new Action<string>(t => { var b = Encoding.ASCII.GetBytes(t + "*FF\r\n"); s.Write(b, 0, b.Length); });
                send("$CALTATEC,C,3,,O=1 E=431000.5 N=6530000.25 Z=12.5 G=45.5");
                send("$CALTATEC,C,3,,O=2 E=431100 N=6530100 Z=3");
                var r = new System.IO.StreamReader(s);
                for (string line; (line = r.ReadLine()) != null;)
                {
                    p.Received.Enqueue(line);
                    var obj = System.Text.RegularExpressions.Regex.Match(line, @"^\$CALTATEC,R,2,[^,]*,.*OBJ=(\w+)");
                    if (obj.Success) // a name request: the object's name
                        send("$CALTATEC,A,2,,OBJ=" + obj.Groups[1].Value + " NAME=" + names[obj.Groups[1].Value]);
                }
            }))
            using (var discovery = new UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 9800)))
            {
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                            var q = Encoding.ASCII.GetString(discovery.Receive(ref from));
                            if (!q.StartsWith("$CALTATEC,G,1,"))
                                continue;
                            var b = Encoding.ASCII.GetBytes("$CALTATEC,G,2,,PORT=" + scene.Port + " NAME=Scene1 REPO=demo*FF\r\n");
                            discovery.Send(b, b.Length, from);
                        }
                    }
                    catch (Exception) { } // closed
                }) { IsBackground = true }.Start();

                W.Do(() => DM.GetOnlineManager(true));
                // The command wants an endpoint (its port is not used): a bare address is not taken.
                int unknown = System.Text.RegularExpressions.Regex.Matches(W.Log(), "Unknown command").Count;
                W.Command("connect 127.0.0.1");
                Assert.Equal(unknown + 1, System.Text.RegularExpressions.Regex.Matches(W.Log(), "Unknown command").Count);
                W.Command("connect 127.0.0.1:9800");
                System.Collections.Generic.List<NaviPacObject> objects = null;
                Assert.True(W.Wait(() => (objects = DM.getSelectables<NaviModel.OnlineConnection.NMOnlineConnection>().Select(c => c.getSelectables<NaviPacObject>())
                    .FirstOrDefault(o => o.Count == 2 && o.All(x => names.ContainsValue(x.EModel.Name)))) != null), string.Join("|", scene.Received));
                var barge = objects.Single(o => o.EModel.Name == "Barge");
                Assert.Equal(431000.5, barge.Easting, 3);
                Assert.Equal(6530000.25, barge.Northing, 3);
                Assert.Equal(45.5, GlobalSingleton.LiveDataHandler.GetHistory<double>(barge, "Gyro").Last().Data);
                Assert.Equal(6530100.0, objects.Single(o => o.EModel.Name == "Tug").Northing, 3);
                Assert.Equal(2, scene.Received.Count(l => l.StartsWith("$CALTATEC,R,2,")));
            }
        }
    }
}
