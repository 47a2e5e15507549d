using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using NaviModel.Waterfall;
using SelroNor;
using IW = NaviModel.IntensityWaterfall.IntensityWaterfall;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB2
{
    // Job B16: the model's "Intensity waterfall" (the intensities of its survey files gridded into an image), and a side-scan waterfall (.waterfall: the lookup file and its numbered chunk files, as ChannelTextures
    // writes them) dropped as "Waterfall" becomes a waterfall whose channel 0 holds the scans, positions and ranges read back.
    public class WaterfallJobTests
    {
        /// <summary>A lookup of the given version and one chunk of 3 scans of 8 samples, 2 m apart eastwards from (E0, N0).</summary>
        static string Write(string path, int version)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(version); w.Write(1); w.Write(3L); w.Write(90f); w.Write(0f); w.Write(false);
            }
            Chunk(path + "0", 0, 3);
            return path;
        }

        /// <summary>A chunk file of count scans from scan first on, 2 m apart eastwards from (E0, N0) at scan 0.</summary>
        static void Chunk(string file, int first, int count)
        {
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write(0); w.Write(8); w.Write((long)first);
                for (int s = first; s < first + count; s++)
                {
                    w.Write(Steps.E0 + 2 * s); w.Write(Steps.N0); w.Write(-5.0);
                    w.Write(1e-4f); w.Write(1500f); w.Write(12.5f + s); w.Write(90f); w.Write(100 * s);
                    for (int i = 0; i < 8; i++) w.Write(10f * s + i);
                }
            }
        }

        [Fact]
        public void B16_ADroppedWaterfallHoldsItsScansWithTheirPositions()
        {
            var f = Write(Path.Combine(Dir(), "sss.waterfall"), 1);
            W.Answer("Waterfall");
            W.Drop(f);
            var c = W.Until(() => DM.getSelectables<Waterfall>().Select(x => x.GetChannel(0)).FirstOrDefault(x => x?.FilePath == f && x.LastHeader != null));
            var h = W.Do(() => c.HeaderQueue.ToList());
            Assert.Equal(new[] { 12.5f, 13.5f, 14.5f }, h.Select(x => x.Altitude_m));
            Assert.Equal(new[] { Steps.E0, Steps.E0 + 2, Steps.E0 + 4 }, h.Select(x => x.CRP_m.x));
            Assert.Equal(3L, c.ScanCount);
            Assert.Equal(8, c.LastHeader.SampleCount);
            Assert.Equal(0.075f, c.LastHeader.Sample2Meter(), 5); // 0.1 ms two way at 1500 m/s
        }

        // A second chunk of 2 scans (from scan 3 on, further east and higher) after Write's: the newest chunk cannot fill
        // the channel, so the 3 scans of the chunk before it come first.
        [Fact]
        public void B16_AWaterfallOfTwoChunksHoldsTheScansOfBoth()
        {
            var f = Write(Path.Combine(Dir(), "two.waterfall"), 1);
            using (var w = new BinaryWriter(File.Create(f)))
            {
                w.Write(1); w.Write(2); w.Write(5L); w.Write(90f); w.Write(0f); w.Write(false);
            }
            Chunk(f + "1", 3, 2);
            W.Answer("Waterfall");
            W.Drop(f);
            var c = W.Until(() => DM.getSelectables<Waterfall>().Select(x => x.GetChannel(0)).FirstOrDefault(x => x?.FilePath == f && x.LastHeader != null));
            Assert.Equal(new[] { 12.5f, 13.5f, 14.5f, 15.5f, 16.5f }, W.Do(() => c.HeaderQueue.Select(x => x.Altitude_m).ToArray()));
            Assert.Equal(5L, c.ScanCount);
        }

        [Fact]
        public void B16_AWaterfallOfANewerVersionIsRefused()
        {
            var f = Write(Path.Combine(Dir(), "new.waterfall"), 2);
            W.Answer("Waterfall");
            W.Drop(f);
            Assert.Equal("Waterfall data version error: Wrong version of waterfall data, no data loaded.", W.Message("Waterfall data version error"));
            Assert.Null(W.Do(() => DM.getSelectables<Waterfall>().Select(x => x.GetChannel(0)).FirstOrDefault(x => x?.FilePath == f)?.LastHeader));
        }
    
        [Fact]
        public void B16_TheModelsIntensityWaterfallGridsTheIntensitiesOfItsFile()
        {
            var f = Path.Combine(Dir(), "sss.xyzi");
            var t = new StringBuilder();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    t.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} 12 {2}\n", Steps.E0 + i + 0.5, Steps.N0 + j + 0.5, 10 * i + j);
            File.WriteAllText(f, t.ToString());
            var s = W.Dtm("sss", f);
            W.Answer();
            W.Context(s, "Intensity waterfall");
            var form = W.Settings("Setup waterfall window");
            W.Do(() => { All(form).OfType<ComboBox>().First().SelectedIndex = 1; Click(form, "OK"); }); // gridded, at the model's cell size (1 m)
            var wf = W.Until(() => DM.getSelectables<IW>().FirstOrDefault(x => x.EModel.Name == "Intensity waterfall"));
            var image = ((System.Collections.Generic.List<IW.IntensityImage>)typeof(IW).GetField("images", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wf)).Single();
            Assert.Equal(new[] { 4, 4, 100 }, new[] { image.image.Width, image.image.Height, image.cellsize_cm });
            // Grey levels span the lowest (0) to the highest (33) intensity; north up.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    Assert.Equal((int)(255f * (10 * i + j) / 33f), W.Do(() => image.image.GetPixel(i, 3 - j).R));
        }

        // The model's stacked "Intensity waterfall" of a file whose ping (time 0, as the .xyzi reader gives it) lies at the start
        // of its NaviEdit block (which the model holds as an import from NaviEdit records it; no NaviEdit here), beside a
        // track: an event made from the image's rows in its view lies where the track was at that time.
        [Fact]
        public void B16_AnEventFromAStackedWaterfallsRowsLiesWhereTheTrackWasAtThosePings()
        {
            var f = Path.Combine(Dir(), "pings.xyzi");
            File.WriteAllText(f, string.Concat(Enumerable.Range(0, 8).Select(i => FormattableString.Invariant($"{Steps.E0 + i} {Steps.N0} 12 {i}\n"))));
            var s = W.Dtm("pings", f);
            W.Do(() => s.tree.db.setNEBlockStartTime(s.getSelectables<NaviModel.DBSurveyFile>()[0].fileID, "2026-12-13 10:00:01.000"));
            var etr = Path.Combine(Dir(), "Pass.etr");
            File.WriteAllLines(etr, new[] { "13.12.2026 10:00:00 500.0 700.0 -5.0 0 0 90 0", "13.12.2026 10:00:02 504.0 702.0 -5.0 0 0 90 0" });
            W.Answer("Create a new track");
            W.Do(() => DM.addTrackData(NaviModel.ETrack.LoadTrack(etr, out bool _), "Pass"));
            W.Answer();
            W.Context(s, "Intensity waterfall");
            W.Do(() => Click(W.Settings("Setup waterfall window"), "OK")); // stacked pings
            var wf = W.Until(() => DM.getSelectables<IW>().FirstOrDefault(x => ((System.Collections.Generic.List<IW.IntensityImage>)typeof(IW)
                .GetField("images", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(x)).Any(i => i.BlockID == "pings.xyzi")));
            W.Context(wf, "Open waterfall");
            var view = W.Until(() => W.Form.DockPanel.Contents.OfType<NaviModel.IntensityWaterfall.IntensityWaterfallView>().FirstOrDefault(v => v.Text == "Intensity waterfall" && v.Visible));
            // "Create Event (E)", then the rows picked as the mouse picks them: the image's one row, all its beams.
            W.Do(() =>
            {
                ((ContextMenuStrip)typeof(NaviModel.IntensityWaterfall.IntensityWaterfallView).GetField("contextMenuStrip1", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(view)).Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Create Event (E)").PerformClick();
                view.SelectionStartPosition = new System.Drawing.Point(0, 0);
                view.SelectionEndPosition = new System.Drawing.Point(8, 1);
            });
            W.Form.BeginInvoke(new System.Action(() => typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(All(view).OfType<PictureBox>().Single(), new object[] { new MouseEventArgs(MouseButtons.Left, 2, 4, 0, 0) })));
            W.Do(() => Click(W.Settings("Event name"), "OK"));
            var e = W.Until(() => DM.getSelectables<NaviModel.Event.PolygonEvent>().FirstOrDefault(x => x.EModel.Name == "intensity"));
            // The track at 10:00:01, halfway between its two records.
            Assert.Equal(new[] { 502.0, 701.0 }, W.Do(() => new[] { e.Location_m.x, e.Location_m.y }).Select(v => Math.Round(v, 3)));
        }
    }
}
