using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using Alvetro.Utils;
using SelroNor;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;

namespace Tests.JobsP
{
    // P69: live monitors in the live data manager. A KP monitor publishes the KP of its host along its runline; a live
    // data logger sends the values picked from the live data overview to a TCP receiver (a peer on 127.0.0.1).
    public class MonitorTests
    {
        static Waypoint Host(string name, double e, double n) => W.Do(() =>
        {
            var wp = new Waypoint(new EVector3D(e, n, 0)) { };
            wp.EModel.Name = name;
            DM.GetWaypointManager(true).AddContainer(name + "s").AddWayPoint(wp);
            return wp;
        });

        /// <summary>
        /// What the entry (DataModel.onNew...) does after its licence check: the live data manager got as
        /// GetLiveDataManager makes it (under the project), the new monitor added to it. The check (the program feature
        /// RealtimeData, which the licence table grants no product) stops the entry here, see the KP monitor test.
        /// </summary>
        static ENMSelectable Monitor(string type) => W.Do(() =>
        {
            var monitor = (ENMSelectable)Activator.CreateInstance(typeof(DataModel).Assembly.GetType(type), true);
            Manager().AddChild(monitor, true);
            return monitor;
        });

        static LiveDataManager Manager()
        {
            var manager = DM.getSelectable<LiveDataManager>();
            if (manager == null)
                DM.getSelectable<EProject>().AddChild(manager = new LiveDataManager());
            return manager;
        }

        /// <summary>Sets the monitor's reference (its property row's pick) to the object.</summary>
        static void Pick(ENMSelectable monitor, string field, ENMSelectable target)
        {
            var reference = monitor.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(monitor);
            W.Do(() => reference.GetType().GetProperty("Target").SetValue(reference, target));
        }

        [Fact]
        public void TheKpMonitorPublishesItsHostsKpAlongTheRunline()
        {
            string rlx = Path.Combine(Dir(), "Route.rlx");
            File.WriteAllText(rlx, "\"Pipe\"; 65; 0; \"Meter\"\n5000; 6000; 5300; 6000; 0; 0.3; 0; 1; 64\n");
            var runline = W.Do(() =>
            {
                var option = typeof(RunlineManager).GetNestedType("RunlineOption", BindingFlags.NonPublic);
                ((DropGeneration2_jek.DropOption)Activator.CreateInstance(option, new List<string> { rlx })).executeOption();
                return DM.getSelectables<NMRunline>().Single(r => r.EModel.Name == "Pipe");
            });
            var host = Host("ROV", 5100, 6010);

            // The entry stops at its feature check: the message, then the null manager it goes on with.
            W.Answer();
            W.Form.BeginInvoke(new Action(DM.onNewKpMonitor));
            Assert.Contains("RealtimeData", W.Message("Missing Program Feature"));

            var kp = Monitor("NaviModel.KpMonitor");
            Pick(kp, "host", host);
            Pick(kp, "runline", runline);
            var live = GlobalSingleton.LiveDataHandler;
            Assert.True(W.Wait(() => live.GetHistory<double>((Alvetro.Utils.LiveData.ILiveDataProvider)kp, "KP").Count == 1));
            W.Do(() => host.SetPositionEND_cm(525000, 599000, 0));
            Assert.True(W.Wait(() => live.GetHistory<double>((Alvetro.Utils.LiveData.ILiveDataProvider)kp, "KP").Count == 2));
            Assert.Equal(new[] { 0.1, 0.25 }, live.GetHistory<double>((Alvetro.Utils.LiveData.ILiveDataProvider)kp, "KP").Select(r => Math.Round(r.Data, 6)));
        }

        [Fact]
        public void TheLiveDataLoggerSendsThePickedValuesToItsTcpReceiver()
        {
            var host = Host("Buoy", 431000.25, 6530000.5);
            // The buoy's position as its sensor publishes it.
            GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(host, 431000.25, "Easting", "Position");
            GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(host, 6530000.5, "Northing", "Position");
            using (var receiver = new Steps.Peer(0, (s, p) =>
            {
                // Records follow each other, each starting with "$".
                string text = "";
                for (byte[] b; (b = Steps.Read(s, 1)) != null;)
                    if ((char)b[0] == '$' && text.Length > 0) { p.Received.Enqueue(text); text = "$"; }
                    else text += (char)b[0];
            }))
            {
                var logger = Monitor("NaviModel.Live_Data.Live_Data_Logger.LiveDataLogger");

                // "Select data to log...": the live data overview, with the buoy's easting and northing picked.
                W.Context(logger, "Select data to log...");
                var list = W.Dialog<ListSelectWindow>();
                string rows = W.Do(() => string.Join("; ", list.getListSelectControl().listView1.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + "/" + i.SubItems[1].Text)));
                W.Do(() =>
                {
                    foreach (ListViewItem i in list.getListSelectControl().listView1.Items)
                        i.Checked = i.SubItems[0].Text == host.GetLabel() && (i.SubItems[1].Text == "Easting" || i.SubItems[1].Text == "Northing");
                    list.DialogResult = DialogResult.OK;
                });
                // The "Logging Path" row set to the receiver; logging runs once resumed.
                W.Do(() =>
                {
                    var dgc = new dynamicGridContent();
                    dgc.addClass(logger); // as the property window builds it
                    var row = ((System.ComponentModel.ICustomTypeDescriptor)dgc).GetProperties().Cast<System.ComponentModel.PropertyDescriptor>().First(p => p.DisplayName.StartsWith("Logging Path"));
                    row.SetValue(dgc, new Alvetro.Utils.AlvetroIO.EUri("tcp://127.0.0.1:" + receiver.Port));
                });
                W.Context(logger, "Resume logging");
                Assert.True(W.Wait(() => receiver.Received.Count >= 2), rows + "; " + string.Join("; ", W.Messages));
                foreach (var line in receiver.Received.Take(2))
                {
                    var f = line.Split(',');
                    Assert.StartsWith("$", f[0]);
                    Assert.Equal(new[] { "431000.250", "6530000.500" }, f.Skip(f.Length - 2).OrderBy(x => x));
                }
            }
        }

        // P70: a dropped scour monitor file (.raw: mounting, sound velocity, then samples "angle beam-angle two-way-time")
        // becomes a survey node; its "Export ..." writes the points as XYZ.
        [Fact]
        public void AScourFileDroppedBecomesPointsExportedAsXyz()
        {
            string dir = Dir(), raw = Path.Combine(dir, "Pier4.raw"), xyz = Path.Combine(dir, "Pier4.xyz");
            File.WriteAllText(raw, "$SensorSet=1\n$MountNorthing=6000\n$MountEasting=500\n$MountDepth=10\n$SoundVel=1500\n" +
                "0 0 0.002\n90 0 0.001\n12 0.5\n"); // the last sample lacks a value: the reader drops it
            W.Answer("Load Scour Files");
            W.Drop(raw);
            var scour = W.Until(() => DM.getSelectables<ScourMonitoring>().FirstOrDefault(s => s.EModel.Name == "Pier4.raw"));
            W.Context(scour, "Export ...");
            W.FileDialog(xyz);
            Assert.True(W.Wait(() => File.Exists(xyz) && File.ReadAllText(xyz).Contains("Name")));
            var lines = File.ReadAllLines(xyz);
            Assert.Equal("Name  : Pier4.xyz", lines[5]);
            Assert.Equal(new[] { "500.000 6000.000 13.000", "500.000 6001.500 10.000" }, lines.Skip(6));
        }

        // P70: a scour file with a blank line (here a trailing one) still loads; the blank line is skipped.
        [Fact]
        public void AScourFileWithABlankLineStillLoads()
        {
            string raw = Path.Combine(Dir(), "Pier5.raw");
            File.WriteAllText(raw, "$SensorSet=1\n$MountNorthing=6000\n$MountEasting=500\n$MountDepth=10\n$SoundVel=1500\n0 0 0.002\n\n");
            W.Answer("Load Scour Files");
            W.Drop(raw);
            Assert.NotNull(W.Until(() => DM.getSelectables<ScourMonitoring>().FirstOrDefault(s => s.EModel.Name == "Pier5.raw"), 30));
        }

        /// <summary>A VLP-16 data packet: 12 blocks of 32 returns (all at distance_m, reflectivity 77), timestamp, mode, product.</summary>
        static byte[] Vlp16(double distance_m, int azimuth0)
        {
            var p = new byte[1206];
            for (int block = 0; block < 12; block++)
            {
                p[block * 100] = 0xFF;
                p[block * 100 + 1] = 0xEE;
                BitConverter.GetBytes((ushort)((azimuth0 + block * 40) % 36000)).CopyTo(p, block * 100 + 2);
                for (int r = 0; r < 32; r++)
                {
                    BitConverter.GetBytes((ushort)(distance_m / 0.002)).CopyTo(p, block * 100 + 4 + r * 3);
                    p[block * 100 + 6 + r * 3] = 77;
                }
            }
            p[1204] = 0x37;
            p[1205] = 0x22;
            return p;
        }

        // P69 Velodyne lidar: "Add VelodyneLidar" listens on the port given until a Velodyne's data packets tell its
        // model (here a sender on 127.0.0.1 that plays a VLP-16); the lidar's point cloud then takes the returns.
        [Fact]
        public void TheVelodyneLidarIsFoundByItsPacketsAndItsReturnsBecomePoints()
        {
            int port;
            using (var probe = new System.Net.Sockets.UdpClient(0)) port = ((System.Net.IPEndPoint)probe.Client.LocalEndPoint).Port;
            bool sending = true;
            var sender = new System.Threading.Thread(() =>
            {
                using (var udp = new System.Net.Sockets.UdpClient())
                    for (int n = 0; sending; n++, System.Threading.Thread.Sleep(50))
                        udp.Send(Vlp16(12.5, n * 480), 1206, "127.0.0.1", port);
            }) { IsBackground = true };
            try
            {
                W.Form.BeginInvoke(new Action(DM.onAddVelodyneLidar));
                var form = W.Settings("Velodyne Lidar Connect");
                W.Do(() => Row(form, "Port :").Text = port.ToString());
                sender.Start();
                int shown = 0;
                Assert.True(W.Wait(() =>
                {
                    Row(form, "Port :").Text = (shown++ % 2 == 0 ? " " : "") + port; // shown again
                    return All(form).Any(c => c.Text == "Found device: Velodyne VLP-16");
                }), string.Join("; ", All(form).Select(c => c.Text)));
                var target = W.Do(() => GlobalSingleton.glp.Camera.TargetENZ_cm * 0.01);
                W.Do(() => Click(form, "OK"));
                var lidar = W.Until(() => DM.getSelectables<NMLidarPointCloud>().FirstOrDefault());
                Assert.Equal("Velodyne VLP-16", lidar.EModel.Name);
                var points = typeof(NMLidarPointCloud).GetField("coordinator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lidar);
                T Field<T>(string name) => (T)points.GetType().GetField(name).GetValue(points);
                Assert.True(W.Wait(() => Field<int[]>("intensity_histogram")[77] >= 2 * 384)); // two packets' returns at least
                int i = Array.IndexOf(Field<byte[]>("intensities"), (byte)77);
                var zyx = Field<double[]>("points_zyx");
                Assert.Equal(12.5, (new EVector3D(zyx[i * 3 + 2], zyx[i * 3 + 1], zyx[i * 3]) - target).Length, 3);
            }
            finally { sending = false; }
        }

        // P69 difference monitor: the two values picked in the live data overview; each new value gives the difference
        // of the first picked minus the second, against the other's last value.
        [Fact]
        public void TheDifferenceMonitorPublishesTheDifferenceOfThePickedValues()
        {
            var live = GlobalSingleton.LiveDataHandler;
            var a = Host("Tow A", 100, 100);
            var b = Host("Tow B", 120, 100);
            live.AddDoubleWithZUnit(a, 11.0, "Cable depth", "Tow");
            live.AddDoubleWithZUnit(b, 9.0, "Cable depth", "Tow");
            // What onNewDifferenceMonitor does after its feature check.
            W.Form.BeginInvoke(new Action(() =>
            {
                var monitor = LiveDifferenceProvider.GetLiveDataNode();
                if (monitor.Validate())
                    Manager().AddChild(monitor, true);
            }));
            var list = W.Dialog<ListSelectWindow>();
            W.Do(() =>
            {
                foreach (ListViewItem i in list.getListSelectControl().listView1.Items)
                    i.Checked = i.SubItems[1].Text == "Cable depth" && (i.SubItems[0].Text == "Tow A" || i.SubItems[0].Text == "Tow B");
                list.DialogResult = DialogResult.OK;
            });
            var difference = W.Until(() => DM.getSelectables<LiveDifferenceProvider>().LastOrDefault());
            foreach (var (host, depth) in new[] { (a, 12.0), (b, 10.5), (a, 13.0) })
            {
                live.AddDoubleWithZUnit(host, depth, "Cable depth", "Tow");
                System.Threading.Thread.Sleep(300);
            }
            Assert.True(W.Wait(() => live.GetHistory<double>(difference, "Direct Difference").Count >= 2), string.Join(", ", live.GetHistory<double>(difference, "Direct Difference").Select(r => r.Data)));
            Assert.Equal(new[] { 1.5, 2.5 }, live.GetHistory<double>(difference, "Direct Difference").Skip(live.GetHistory<double>(difference, "Direct Difference").Count - 2).Select(r => r.Data));
        }
    }
}
