/*
 * Runs the full 3D view on a survey terrain and checks colours on screen. A 12 x 12 m MemDB
 * terrain is given a depth colour mode over 7..11 m with a red and blue palette, and SurveyRoot
 * hands the tree to the view's draw loop. The test drives that loop as the program's timer would,
 * until at least one node has been drawn. It then grabs the last frame and samples pixels at the
 * screen positions of chosen world points: the raised block, the flat floor and a spot outside the
 * data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using CaltaTec;
using Xunit;

namespace Tests.CaltaTecPart
{
    [Collection("WinForms")]
    public class TerrainViewTests
    {
        static TerrainViewTests()
        {
            if (Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS") == null)
                Environment.SetEnvironmentVariable("NUMBER_OF_PROCESSORS", Environment.ProcessorCount.ToString());
        }

        class Palette : SelroNor.IPalette
        {
            public int[] colors = { 0xFF0000, 0x0000FF };
            public int[] getColors() { return colors; }
            public int getNumColors() { return colors.Length; }
        }

        /// <summary>Draws the terrain tree as 019's survey node does (DBSurvey.initTree, then drawTree).</summary>
        class SurveyRoot : IDrawRoot
        {
            /// <summary>
            /// Set by the test before SetDrawRoot and used by DrawGL on every frame.
            /// </summary>
            public DBTree tree;
            public void BeginRender(GLParameters glp) { }
            public void DrawGL(GLParameters glp)
            {
                // The draw environment is refreshed from the view's parameters on every frame, so
                // changes to light settings or to raw-point display apply at the next draw.
                tree.m_DrawEnv.glp = glp;
                tree.m_DrawEnv.lightSettings = glp.StaticPar.lightSettings;
                tree.m_DrawEnv.needRawBeams = glp.StaticPar.m_bDrawRawPoints;
                eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
                // White current colour, so that the terrain is not tinted. The surrounding push
                // and pop restore the previous colour.
                eGl.glColor(1.0, 1.0, 1.0, 1.0);
                tree.DrawTransparentGL(glp);
                eGl.PopAttributes();
            }
            public void DrawOverlay(GLParameters glp) { }
            public void OnEndDraw() { }
            public bool OnMouseMove(GLParameters glp, MouseEventArgs e) { return false; }
            public bool OnMouseDown(GLParameters glp, MouseEventArgs e) { return false; }
            public bool OnMouseUp(GLParameters glp, MouseEventArgs e) { return false; }
            public bool OnMouseWheel(GLParameters glp, MouseEventArgs e) { return false; }
            public bool OnDoubleClick(GLParameters glp, EventArgs e) { return false; }
            public void OnMouseLeave(GLParameters glp) { }
            public bool OnKeyDown(KeyEventArgs e) { return false; }
            public void OnDragDrop(IEnumerable<string> files, bool userDrop = false) { }
        }

        [Fact]
        public void SurveyTerrainShowsInThe3DView()
        {
            // 12 x 12 m at 25 cm, 10 m deep, with a 4 x 4 m bump up to 8 m in the middle; depths 7..9 m red, 9..11 m blue.
            var db = new MemDB("terrain", 25);
            int fid = db.getFileID("survey1", true);
            var pts = new List<DatabaseRecord>();
            for (int i = 0; i < 48; i++)
                for (int j = 0; j < 48; j++)
                {
                    // Cell centres run from 0.125 m for index 0 to 11.875 m for index 47.
                    double x = i * 0.25 + 0.125, y = j * 0.25 + 0.125;
                    // The largest axis distance from (6, 6) decides the depth. For example,
                    // (5.125, 7.875) is 1.875 away and lies in the block, while (3.875, 6) is
                    // 2.125 away and stays at 10 m.
                    double z = Math.Max(Math.Abs(x - 6), Math.Abs(y - 6)) < 2 ? 8 : 10;
                    pts.Add(new DatabaseRecord(x, y, z, new AttributesBuffer(1, new AttributesInfo()), 0));
                }
            var indexer = NaviModelBaseDB.createIndexer(db, fid);
            indexer.addPoints(pts);
            indexer.done();
            db.createMapsFromPoints(null, null);
            var tree = new DBTree(db);
            // The 700..1100 cm range brackets both depths, 800 and 1000, so neither is clamped to
            // an end of the range.
            tree.m_currentColor = new ColMode_DepthDisplayer(new ColorModeDepth { from_cm = 700, to_cm = 1100 });
            tree.m_DrawEnv.pal = new Palette();
            tree.m_DrawEnv.contourSettings = new CaltaTec.Maps.ContourSettings();

            var form = new Form { ClientSize = new Size(160, 120) };
            var view = new MapView3D { Dock = DockStyle.Fill };
            form.Controls.Add(view);
            try
            {
                view.GlParam.StaticPar.EdlEnabled = true; // the program's default: off-screen buffer + EDL
                form.Show();
                Application.DoEvents();
                var glp = view.GlParam;
                // A solid environment with a fixed background makes the pixels outside the terrain
                // exactly (10, 20, 30), which the last assertion relies on.
                glp.StaticPar.EnvironmentType = EStaticParameters.efog.Solid;
                glp.StaticPar.m_BackgroundColor = Color.FromArgb(10, 20, 30);
                view.SetDrawRoot(new SurveyRoot { tree = tree });
                // A 3D view from the south-west, 45 degrees down onto the bump.
                glp.Camera.SetupCamera(new EVector3D(600, 600, 800), 3000, 30, 45);
                glp.updateView();
                // The program's timer: the survey node turns its tree's new tiles into a view update
                // (DBSurvey.ColorModeRefreshCheck), and the map form's tick redraws the view (MapView3D.OnTimer).
                for (int tick = 0; tick < 200 && glp.DynamicPar.m_nNumNodesDrawn == 0; tick++)
                {
                    // Tiles arrive over several ticks and are signalled through tree.newNodes. The
                    // loop stops as soon as a node is drawn, or after 200 ticks of at least 30 ms
                    // each.
                    if (tree.newNodes)
                    {
                        // The flag is cleared before updateView, so a tile that arrives during the
                        // update raises it again for the next tick.
                        tree.newNodes = false;
                        glp.updateView();
                    }
                    // DoEvents pumps the form's messages on this thread, and the sleep leaves time
                    // for tile work between ticks.
                    view.OnTimer();
                    Application.DoEvents();
                    Thread.Sleep(30);
                }
                // What the view shows: the last frame it drew.
                using (Bitmap shot = view.GrabScreenshot())
                {
                    // Projects a world point given in cm with the current camera and reads that
                    // pixel. It first asserts that the point falls inside the shot, so an off-view
                    // point fails with a message instead of an out-of-range read.
                    Func<double, double, double, Color> at = (x, y, z) =>
                    {
                        EVector2D s = glp.Camera.ProjectToScreen(new EVector3D(x, y, z));
                        Assert.True(s != null && s.x >= 0 && s.y >= 0 && s.x < shot.Width && s.y < shot.Height, x + "," + y + " is off the view");
                        return shot.GetPixel((int)s.x, (int)s.y);
                    };
                    Color bump = at(600, 600, 800);
                    // Loose thresholds allow some blending while still telling red from blue.
                    Assert.True(bump.R > 100 && bump.B < 60, "bump " + bump);
                    // (300, 900) cm lies on the 10 m floor, outside the block's 4..8 m square.
                    Color flat = at(300, 900, 1000);
                    Assert.True(flat.B > 100 && flat.R < 60, "flat " + flat);
                    // (24, 24) m lies well outside the 12 m of data, so only the background colour
                    // shows there.
                    Assert.Equal(Color.FromArgb(255, 10, 20, 30), at(2400, 2400, 1000));
                }
            }
            finally
            {
                form.Close();
                // The view's own GLParameters thread is stopped after the form has closed.
                view.GlParam.StopThread();
            }
        }
    }
}
