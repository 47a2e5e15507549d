using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NaviModel;
using SelroNor;
using Xunit;
using static Tests.JobsB2.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB2
{
    // Job B11, live magnetometers: the log command magcloud asks for IP:PORT entries and adds one MagSensor per entry; each
    // sensor listens on its UDP port and publishes the numeric columns of what a local sender sends as live signals.
    public class MagneticsJobTests
    {
        static ENMSelectable Sensor(string ipport) => DM.getSelectables<ENMSelectable>().FirstOrDefault(s =>
            s.GetType().Name == "MagSensor" && (string)s.GetType().GetField("ipport", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(s) == ipport);

        static string Bulb(ENMSelectable s) => W.Do(() => { var t = new TreeNodeInfo(); s.GetTreeNodeInfo(t); return t.status_bulps.status_bulps.Single().text; });

        [Fact]
        public void B11_MagcloudSensorsPublishTheColumnsThatALocalSenderSends()
        {
            int p1 = FreePort(), p2 = FreePort();
            Type("magcloud");
            // Three entries; the last has no port, which the sensor checks: it opens nothing and stays offline.
            W.Fill("Add Magnetometers", ("Comma separated", $"127.0.0.1:{p1}, 127.0.0.1:{p2},127.0.0.1"));
            var a = W.Until(() => Sensor("127.0.0.1:" + p1));
            var b = W.Until(() => Sensor("127.0.0.1:" + p2));
            var bad = W.Until(() => Sensor("127.0.0.1"));
            using (var u = new UdpClient())
            {
                // The sensor binds on the timer's first tick: send until the first reading lands.
                Assert.True(W.Wait(() =>
                {
                    foreach (var (text, port) in new[] { ("48123.5,x,-7.25\r\n", p1), ("50000,1", p2) })
                        u.Send(Encoding.ASCII.GetBytes(text), text.Length, "127.0.0.1", port);
                    return GlobalSingleton.LiveDataHandler.GetHistory<double>(a, "COL01").Any() && GlobalSingleton.LiveDataHandler.GetHistory<double>(b, "COL02").Any();
                }));
            }
            var h = GlobalSingleton.LiveDataHandler;
            Assert.Equal(48123.5, h.GetHistory<double>(a, "COL01").Last().Data);
            Assert.Empty(h.GetHistory<double>(a, "COL02")); // "x" is skipped but keeps its column number
            Assert.Equal(-7.25, h.GetHistory<double>(a, "COL03").Last().Data);
            Assert.Equal(50000.0, h.GetHistory<double>(b, "COL01").Last().Data);
            Assert.Equal(1.0, h.GetHistory<double>(b, "COL02").Last().Data);
            Assert.True(W.Wait(() => Bulb(a) == "Connected"));
            Assert.Equal("Offline", Bulb(bad));
        }
    }
}
