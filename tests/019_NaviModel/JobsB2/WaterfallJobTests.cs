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
            using (var w = new BinaryWriter(File.Create(path + "0")))
            {
                w.Write(0); w.Write(8); w.Write(0L);
                for (int s = 0; s < 3; s++)
                {
                    w.Write(Steps.E0 + 2 * s); w.Write(Steps.N0); w.Write(-5.0);
                    w.Write(1e-4f); w.Write(1500f); w.Write(12.5f + s); w.Write(90f); w.Write(100 * s);
                    for (int i = 0; i < 8; i++) w.Write(10f * s + i);
                }
            }
            return path;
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
    }
}
