using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.ProjectTree;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;

namespace Tests.JobsE
{
    // E32 camera paths and fly-through recording; E33 extra views.
    public class ProjectViewTests
    {
        // The project's "New Bulls eye View" adds the view; its range and bearing rows (45 m at 90°, of 90 m full
        // scale) put the target dot halfway out on the starboard axis, right of the centre.
        [Fact]
        public void BullsEyeViewDrawsTheTargetAtTheRangeAndBearingGiven()
        {
            W.Context(DM.GetProjectManager(), "New Bulls eye View");
            var node = W.Until(() => DM.GetViews().getSelectables<BullsEyeWindowNode>().LastOrDefault());
            Property(node, "Range", "45");
            Property(node, "Bearing", "90");
            var (bmp, c) = W.Do(() =>
            {
                var f = node.getForm();
                var b = new Bitmap(f.ClientSize.Width, f.ClientSize.Height);
                using (var g = Graphics.FromImage(b))
                    typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { new PaintEventArgs(g, f.ClientRectangle) });
                return (b, f.ClientSize);
            });
            double r = (System.Math.Min(c.Width, c.Height) / 2.0 - 20) / 2;
            Assert.Equal(Color.Yellow.ToArgb(), bmp.GetPixel((int)(c.Width / 2.0 + r), c.Height / 2).ToArgb());
            Assert.NotEqual(Color.Yellow.ToArgb(), bmp.GetPixel((int)(c.Width / 2.0 - r), c.Height / 2).ToArgb());
        }

        // "Add Camera Key" keeps the view's camera as a key frame with its thumbnail; "Record fly-through..." refuses
        // one key frame, and with two sets the camera to the first and stops at the FFmpeg check (no ffmpeg.exe in
        // the install folder: the recorder is an outside program).
        [Fact]
        public void CameraKeysKeepTheViewsAndTheFlyThroughRunsToTheFfmpegCheck()
        {
            var targets = new[] { new EVector3D(100000, 200000, 0), new EVector3D(150000, 260000, -500) };
            W.Answer("Only 3D Window", "Continue anyway", "GO", "OK");
            for (int i = 0; i < 2; i++)
            {
                W.Do(() => GlobalSingleton.glp.Camera.SetupCamera(targets[i], targets[i] + new EVector3D(0, -3000, 4000)));
                W.Menu("AddCameraKey");
                var manager = W.Until(() => DM.GetCameraPathManager(false)?.getSelectables<ECameraKeyFrame>().Count == i + 1 ? DM.GetCameraPathManager(false) : null);
                if (i == 0)
                {
                    W.Context(manager, "Record fly-through...");
                    Assert.Contains("No key frames", W.Message("Record fly-through"));
                }
            }
            var cpm = W.Do(() => DM.GetCameraPathManager(false));
            var keys = W.Do(() => cpm.getSelectables<ECameraKeyFrame>());
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(targets[i].x, keys[i].target.x, 3);
                Assert.Equal(targets[i].y, keys[i].target.y, 3);
                Assert.Equal(targets[i].y - 3000, keys[i].position.y, 3);
                Assert.StartsWith("POI_00" + (i + 1) + "_", W.Do(() => keys[i].EModel.Name));
            }
            W.Do(() => GlobalSingleton.glp.Camera.SetupCamera(new EVector3D(0, 0, 0), new EVector3D(0, -1000, 1000)));
            W.Context(cpm, "Record fly-through...");
            Assert.Contains("FFmpeg not found", W.Message("Start Recording"));
            Assert.Equal(targets[0].x, W.Do(() => GlobalSingleton.glp.Camera.TargetENZ_cm.x), 3);
        }

        // The project's Theme menu (in the test version: the log command "testversion", which also stores the flag in
        // the machine's Recent file, so the test sets the flag alone) lists the themes embedded in 024; choosing Dark
        // sets the settings forms' skin from its settings.txt.
        [Fact]
        public void ChoosingTheDarkThemeSetsTheFormsSkinFromItsSettings()
        {
            var file = new MapFile(typeof(Alvetro.Utils.EUtil).Assembly.GetManifestResourceStream("Alvetro.Utils.Themes.Dark.settings.txt"), "Dark");
            var project = W.Do(() => DM.GetProjectManager());
            var (before, testversion) = (ThemeManager.current, DataModel.testversion);
            DataModel.testversion = true;
            try
            {
                W.Context(project, "Theme", "Dark");
                Assert.Equal("Dark", W.Until(() => ThemeManager.current != before ? ThemeManager.current : null).name);
            }
            finally
            {
                DataModel.testversion = testversion;
            }
            var skin = SelroNor.AutoControl.defaultSkin;
            Assert.Equal(file.getColor("AutoForm.Background.Color", Color.Red), skin.bgColor);
            Assert.Equal(file.getColor("AutoForm.Label.Font.Color", Color.Red), skin.labelTextColor);
            Assert.Equal(file.getInt("AutoForm.Layout.Margin", -1), skin.margin);
            Assert.Equal(file.getDouble("AutoForm.Section.Font.SizeFrac", -1), skin.sectionFontSizeFrac);
            Assert.Equal(file.getBool("AutoForm.Check.Left", true), skin.checkLeft);
        }
    }
}
