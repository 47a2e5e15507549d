using System.IO;
using System.Linq;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsE2
{
    // E33 palettes: dropped .pal files (a colour "R G B" a line) are copied to the program's and the project's
    // palette folders; "Select Palette" (workspace key selectpalette) lists the project's palettes and the one picked
    // colours the terrain model, with the file's colours.
    public class PaletteTests
    {
        [Fact]
        public void DroppedPalettesAreOfferedAndThePickedOneColoursTheTerrainModel()
        {
            var w = MainWindow.Checked;
            string dir = MainWindow.Dir();
            var palettes = new[] { ("E2 Shallows", new[] { (10, 20, 30), (40, 50, 60), (70, 80, 90) }), ("E2 Deeps", new[] { (255, 0, 0), (0, 255, 0), (0, 0, 255), (255, 255, 255) }) };
            var files = palettes.Select(p => Path.Combine(dir, p.Item1 + ".pal")).ToArray();
            for (int i = 0; i < files.Length; i++)
                File.WriteAllLines(files[i], palettes[i].Item2.Select(c => $"{c.Item1} {c.Item2} {c.Item3}"));
            w.Answer("Palette");
            w.Drop(files);
            string projectPalettes = w.Do(() => MainWindow.DM.ProjectStyle.getPalettesDir());
            Assert.True(w.Wait(() => files.All(f => File.Exists(Path.Combine(projectPalettes, Path.GetFileName(f))))), string.Join(" / ", w.Recent));

            var dtm = w.Dtm("E2 palette", Tests.JobsC.Steps.Xyz("E2 palette", 200, 4, 4, (i, j) => 5 + i));
            foreach (var (name, colours) in palettes)
            {
                w.Do(() => MainWindow.DM.Select(dtm));
                w.Menu("selectpalette");
                var d = w.Dialog<Alvetro.Utils.EditBoxDialog>();
                w.Do(() =>
                {
                    var combo = MainWindow.All(d).OfType<System.Windows.Forms.ComboBox>().Single();
                    Assert.Contains("E2 Shallows", combo.Items.Cast<object>().Select(o => o.ToString()));
                    combo.SelectedIndex = combo.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(name);
                    d.AcceptButton.PerformClick();
                });
                Assert.True(w.Wait(() => dtm.getInstance().getColorMode().getPaletteName() == name));
                Assert.Equal(colours.Select(c => System.Drawing.Color.FromArgb(c.Item1, c.Item2, c.Item3).ToArgb()), w.Do(() => dtm.getInstance().getColorMode().getPalette().getColors()));
            }
        }

        // The palette fitted to a new terrain model (its ends on nice steps) takes in all its depths, here -3 to 9 m.
        [Fact]
        public void TheFittedPaletteCoversTheTerrainModelsDepths()
        {
            var w = MainWindow.Checked;
            var dtm = w.Dtm("E2 fit", Tests.JobsC.Steps.Xyz("E2 fit", 300, 4, 4, (i, j) => -3 + 4 * i));
            double from = 0, to = 0;
            Assert.True(w.Wait(() => w.Do(() => { string t = ""; bool f = false; dtm.getInstance().getColorMode().getRange(ref t, ref from, ref to, ref f); return from <= -3 && to >= 9; })), from + " to " + to);
        }
    }
}
