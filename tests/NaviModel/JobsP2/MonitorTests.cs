using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.Live_Data;
using SelroNor;
using Alvetro.Utils;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;

namespace Tests.JobsP2
{
    // P69: the live monitors the JobsP tests leave: the live point cloud, the DTM difference and custom live data.
    // Each entry (DataModel.onNew...) asks GetLiveDataManager for the manager it adds to, which stops at the feature
    // check RealtimeData (granted to no product); the tests go on behind it with the manager made as it makes it.
    public class MonitorTests
    {
        static Waypoint Host(string name, double e, double n) => W.Do(() =>
        {
            var wp = new Waypoint(new EVector3D(e, n, 0));
            wp.EModel.Name = name;
            DM.GetWaypointManager(true).AddContainer(name + "s").AddWayPoint(wp);
            return wp;
        });

        /// <summary>A "Live Data Visualiser" whose "Live Data 0" Position row is linked to the source's track, as the row's
        /// pick links it, added behind the feature check.</summary>
        static LivePointCloud Cloud(Waypoint source)
        {
            W.Form.BeginInvoke(new Action(DM.onNewLivePointCloud));
            var form = W.Settings("Live Data Visualiser");
            var cloud = (LivePointCloud)form.onOkClick.Target;
            W.Do(() => ((LivePointCloudObject)Steps.Field<IList>(Steps.Host(form), "LiveDataSettings")[0]).SetPositionProvider(source, "Track"));
            W.Answer();
            W.Form.BeginInvoke(new Action(() => Click(form, "OK")));
            Assert.Contains("RealtimeData", W.Message("Missing Program Feature"));
            W.Do(() => Steps.Manager().AddChild(cloud, true));
            return cloud;
        }

        // "Live Data Visualiser": the positions its source publishes become the cloud's points, kept in cm from the
        // first position.
        [Fact]
        public void TheLivePointCloudGathersThePositionsItsSourcePublishes()
        {
            var crawler = Host("Crawler", 431000, 6530000);
            var cloud = Cloud(crawler);

            var live = GlobalSingleton.LiveDataHandler;
            foreach (var p in new[] { new EVector3D(431000, 6530000, -20), new EVector3D(431002.5, 6530001, -21.5), new EVector3D(430999, 6529999, -20.25) })
                W.Do(() => live.AddPosition(crawler, p, "Track", "Crawler"));
            Assert.True(W.Wait(() => Steps.Field<int>(cloud, "_pCount") == 3), Steps.Field<int>(cloud, "_pCount") + " points");
            Assert.Equal(new float[] { 0, 0, 0, 250, 100, -150, -100, -100, -25 }, Steps.Field<float[]>(cloud, "_points").Take(9).Select(v => (float)Math.Round(v, 2)));
        }

        // The track published from two threads at once (as two sources' threads publish) while the cloud's "Point buffer
        // size" row, set as the property grid sets it, goes back and forth between 2 and 3 points: no position fails.
        [Fact]
        public void TheLivePointCloudTakesPositionsFromTwoThreadsWhileItsBufferSizeChanges()
        {
            var rov = Host("Rov", 431000, 6530000);
            var cloud = Cloud(rov);
            var errors = new System.Collections.Concurrent.ConcurrentQueue<Exception>();
            var end = DateTime.Now.AddSeconds(5);
            var threads = Enumerable.Range(0, 2).Select(k => new System.Threading.Thread(() =>
            {
                try
                {
                    while (DateTime.Now < end)
                        GlobalSingleton.LiveDataHandler.AddPosition(rov, new EVector3D(431000 + k, 6530000, -20), "Track", "Rov");
                }
                catch (Exception e)
                {
                    errors.Enqueue(e);
                }
            })).ToList();
            threads.ForEach(t => t.Start());
            W.Do(() =>
            {
                var dgc = new dynamicGridContent(cloud);
                var row = ((System.ComponentModel.ICustomTypeDescriptor)dgc).GetProperties().Cast<System.ComponentModel.PropertyDescriptor>().First(p => p.DisplayName == "Point buffer size");
                for (int size = 2; DateTime.Now < end; size = 5 - size)
                    row.SetValue(dgc, size);
            });
            threads.ForEach(t => t.Join());
            Assert.Empty(errors);
        }

        // "DTM Difference": the height of one surface minus another's under the object chosen, each time it moves;
        // off the surfaces it gives nothing.
        [Fact]
        public void TheDtmDifferenceMonitorPublishesTheDifferenceUnderItsObject()
        {
            const double E0 = 520000, N0 = 6210000;
            var tins = new[] { ("slope", (Func<int, int, double>)((i, j) => 10 + i)), ("flat", (i, j) => 12) }.Select(t =>
            {
                W.Answer("TIN model", "Create a new TIN"); // the second beside the active TIN: a new one
                W.Drop(Tests.JobsB.Job.Xyz(Path.Combine(Dir(), t.Item1 + ".xyz"), E0, N0, 6, t.Item2));
                return W.Until(() => DM.getSelectables<TinSurvey>().FirstOrDefault(x => x.EModel.Name == t.Item1 && x.GetFastZ((E0 + 1) * 100, (N0 + 1) * 100) != int.MinValue));
            }).ToArray();
            var rov = Host("ROV", E0 + 2.25, N0 + 3.1);

            // What onNewDTMDifferenceMonitor does, the manager got behind its check.
            W.Form.BeginInvoke(new Action(() =>
            {
                var monitor = LiveDTMDifferenceProvider.GetLiveDataNode();
                if (monitor.Validate())
                    Steps.Manager().AddChild(monitor, true);
            }));
            var form = W.Settings("Select DTMs");
            W.Do(() =>
            {
                var host = Steps.Host(form);
                foreach (var (row, target) in new (string, ENMSelectable)[] { ("From", rov), ("dtm1", tins[0]), ("dtm2", tins[1]) })
                {
                    var reference = Steps.Field<object>(host, row);
                    reference.GetType().GetProperty("Target").SetValue(reference, target);
                }
                Click(form, "OK");
            });
            var monitor2 = W.Until(() => DM.getSelectables<LiveDTMDifferenceProvider>().FirstOrDefault());
            Assert.Equal("slope minus flat under ROV", monitor2.EModel.Name);
            var live = GlobalSingleton.LiveDataHandler;
            Assert.True(W.Wait(() => live.GetHistory<double>(monitor2, "DTM Difference").Count == 1));
            W.Do(() => rov.SetPositionEND_cm((E0 + 4.5) * 100, (N0 + 0.9) * 100, 0));
            Assert.True(W.Wait(() => live.GetHistory<double>(monitor2, "DTM Difference").Count == 2));
            Assert.Equal(new[] { -0.25, 2.0 }, live.GetHistory<double>(monitor2, "DTM Difference").Select(r => Math.Round(r.Data, 3)));
            W.Do(() => rov.SetPositionEND_cm((E0 + 7) * 100, (N0 + 1) * 100, 0)); // off the surfaces
            Assert.True(W.Wait(() => !monitor2.IsValidData()));
            Assert.Equal(2, live.GetHistory<double>(monitor2, "DTM Difference").Count);
        }

        // "Custom Live Data": a live value picked in the overview, published again under its own name through the
        // formula set on it.
        [Fact]
        public void CustomLiveDataPublishesThePickedValueThroughItsFormula()
        {
            var winch = Host("Winch", 100, 200);
            var live = GlobalSingleton.LiveDataHandler;
            live.AddDoubleWithZUnit(winch, 40.5, "Payout", "Winch");
            W.Form.BeginInvoke(new Action(() =>
            {
                var producer = CustomLiveDataProducer.GetCustomLiveDataProducer();
                if (producer != null)
                    Steps.Manager().AddChild(producer, true);
            }));
            var list = W.Dialog<ListSelectWindow>();
            W.Do(() =>
            {
                list.getListSelectControl().listView1.Items.Cast<ListViewItem>().Single(i => i.SubItems[0].Text == "Winch" && i.SubItems[1].Text == "Payout").Selected = true;
                list.DialogResult = DialogResult.OK;
            });
            var custom = W.Until(() => DM.getSelectables<CustomLiveDataProducer>().FirstOrDefault());
            Assert.Equal("Custom Payout", custom.EModel.Name);
            Assert.True(W.Wait(() => live.GetHistory<double>(custom, "Custom Payout").Count >= 1));
            Assert.Equal(40.5, live.GetHistory<double>(custom, "Custom Payout").Last().Data, 6);

            // Its "Formula" row: the source value doubled, then a new payout.
            W.Do(() => Steps.Field<object>(custom, "_source").GetType().GetField("Formula").SetValue(Steps.Field<object>(custom, "_source"), "[me]*2"));
            live.AddDoubleWithZUnit(winch, 41.25, "Payout", "Winch");
            Assert.True(W.Wait(() => live.GetHistory<double>(custom, "Custom Payout").Last().Data == 82.5), string.Join(", ", live.GetHistory<double>(custom, "Custom Payout").Select(r => r.Data)));
        }

        // "Volume Difference": the volumes between two models (a at 10 m; b at 13 m from a's fifth column) inside a
        // boundary (2 x 4 m in their overlap), recomputed on the timer: b lies 3 m below a over 8 m², 24 m³ cut, no fill.
        [Fact]
        public void TheVolumeDifferenceMonitorPublishesTheVolumesInsideItsBoundary()
        {
            var a = W.Dtm("va", Tests.JobsC.Steps.Xyz("va", 0, 8, 8, (i, j) => 10));
            var b = W.Dtm("vb", Tests.JobsC.Steps.Xyz("vb", 4, 8, 8, (i, j) => 13));
            var box = Tests.JobsC.Steps.Line("VolBox", (5, 2), (7, 2), (7, 6), (5, 6), (5, 2));
            // What onNewVolumeDifferenceLiveData does, the manager got behind its check.
            W.Form.BeginInvoke(new Action(() =>
            {
                var producer = LiveVolumeInfoProvider.GetLiveDataProducer();
                if (producer != null)
                    Steps.Manager().AddChild(producer, true);
            }));
            var form = W.Until(() => Application.OpenForms.OfType<SelectSurfacesWindow>().FirstOrDefault(f => f.Visible));
            W.Do(() =>
            {
                foreach (var (row, pick) in new (string, Func<object, bool>)[] { ("comboModel1", x => ((DBSurvey.DBGeo)x).sur == a && ((DBSurvey.DBGeo)x).geo.name() == "Average"),
                    ("comboModel0", x => ((DBSurvey.DBGeo)x).sur == b && ((DBSurvey.DBGeo)x).geo.name() == "Average"), ("comboBoundary", x => x == box) })
                {
                    var combo = Steps.Field<ComboBox>(form, row);
                    combo.SelectedItem = combo.Items.Cast<object>().First(pick);
                }
                ((Button)form.AcceptButton).PerformClick();
            });
            var volume = W.Until(() => DM.getSelectables<LiveVolumeInfoProvider>().FirstOrDefault());
            var live = GlobalSingleton.LiveDataHandler;
            Assert.True(W.Wait(() => live.GetHistory<double>(volume, "Cut area").Count == 1, 60));
            Assert.Equal(new[] { 24.0, 0, 24, 8, 0 }, new[] { "Cut volume", "Fill volume", "Cut-Fill volume", "Cut area", "Fill area" }.Select(n => Math.Round(live.GetHistory<double>(volume, n).Single().Data, 1)));
        }

        // "Distance to DTM": the distance from the object chosen to the surface under it (a TIN 10 m deep); an object
        // off the surface when the monitor is made gets its distance once it moves over the surface.
        [Fact]
        public void TheDistanceToDtmMonitorPublishesOnceItsObjectMovesOverTheSurface()
        {
            const double E0 = 530000, N0 = 6210000;
            W.Answer("TIN model", "Create a new TIN");
            W.Drop(Tests.JobsB.Job.Xyz(Path.Combine(Dir(), "dd.xyz"), E0, N0, 6, (i, j) => 10));
            var tin = W.Until(() => DM.getSelectables<TinSurvey>().FirstOrDefault(x => x.EModel.Name == "dd" && x.GetFastZ((E0 + 3) * 100, (N0 + 3) * 100) != int.MinValue));
            var rov = Host("DTM ROV", E0 - 10, N0 + 3);
            // What onNewDistanceToDTMMonitor does, the manager got behind its check.
            W.Form.BeginInvoke(new Action(() => Steps.Manager().AddChild(LiveDistanceToDTMProvider.GetLiveDataNode(), true)));
            var form = W.Settings("Select DTM");
            W.Do(() =>
            {
                var host = Steps.Host(form);
                foreach (var (row, target) in new (string, ENMSelectable)[] { ("From", rov), ("dtm1", tin) })
                {
                    var reference = Steps.Field<object>(host, row);
                    reference.GetType().GetProperty("Target").SetValue(reference, target);
                }
                Click(form, "OK");
            });
            var monitor = W.Until(() => DM.getSelectables<LiveDistanceToDTMProvider>().FirstOrDefault());
            W.Do(() => rov.SetPositionEND_cm((E0 + 3) * 100, (N0 + 3) * 100, 0));
            var live = GlobalSingleton.LiveDataHandler;
            Assert.True(W.Wait(() => live.GetHistory<double>(monitor, "Range 3D").Count >= 1));
            Assert.Equal(10.0, live.GetHistory<double>(monitor, "Range 3D").Last().Data, 3);
        }

        // The same volume difference in a project in US survey feet: its areas in square feet (8 m² = 86.1 ft²).
        [Fact]
        public void TheVolumeDifferenceMonitorPublishesItsAreasInTheProjectsAreaUnit()
        {
            var a = W.Dtm("fa", Tests.JobsC.Steps.Xyz("fa", 300, 8, 8, (i, j) => 10));
            var b = W.Dtm("fb", Tests.JobsC.Steps.Xyz("fb", 304, 8, 8, (i, j) => 13));
            var box = Tests.JobsC.Steps.Line("FtBox", (305, 2), (307, 2), (307, 6), (305, 6), (305, 2));
            int before = W.Do(() => DM.getSelectables<LiveVolumeInfoProvider>().Count);
            W.Command("setusfeet");
            try
            {
                W.Form.BeginInvoke(new Action(() =>
                {
                    var producer = LiveVolumeInfoProvider.GetLiveDataProducer();
                    if (producer != null)
                        Steps.Manager().AddChild(producer, true);
                }));
                var form = W.Until(() => Application.OpenForms.OfType<SelectSurfacesWindow>().FirstOrDefault(f => f.Visible));
                W.Do(() =>
                {
                    foreach (var (row, pick) in new (string, Func<object, bool>)[] { ("comboModel1", x => ((DBSurvey.DBGeo)x).sur == a && ((DBSurvey.DBGeo)x).geo.name() == "Average"),
                        ("comboModel0", x => ((DBSurvey.DBGeo)x).sur == b && ((DBSurvey.DBGeo)x).geo.name() == "Average"), ("comboBoundary", x => x == box) })
                    {
                        var combo = Steps.Field<ComboBox>(form, row);
                        combo.SelectedItem = combo.Items.Cast<object>().First(pick);
                    }
                    ((Button)form.AcceptButton).PerformClick();
                });
                var volume = W.Until(() => DM.getSelectables<LiveVolumeInfoProvider>().Skip(before).FirstOrDefault());
                var live = GlobalSingleton.LiveDataHandler;
                Assert.True(W.Wait(() => live.GetHistory<double>(volume, "Cut area").Count == 1, 60));
                Assert.Equal(86.1, Math.Round(live.GetHistory<double>(volume, "Cut area").Single().Data, 1));
            }
            finally
            {
                W.Command("setmetric");
            }
        }
    }
}
