/*
 * Tests terrain drawing of a DBTree built on an in-memory MemDB. BuildTree fills a 4 x 4 grid of 1
 * m cells whose depth grows from 11 m in the west column to 14 m in the east one, then creates the
 * maps. It gives the tree a depth colour mode over 11..14 m, a three-colour palette, no lighting
 * and the test's GLParameters. The first test reads the colour texture that createNodeBitmap makes
 * for a tile, with no window involved. The second draws a tile's mesh into an Fbo under a visible
 * GL control's context and counts pixel colours. Each test stops the GLParameters thread in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Utils;
using CaltaTec;
using CaltaTec.Controls;
using CaltaTec.Maps;
using CaltaTec.Shaders;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace Tests.CaltaTecPart
{
    [Collection("WinForms")]
    public class TerrainDrawingTests
    {
        static TerrainDrawingTests()
        {
            // Windows sets it; GLParameters' command thread sizes itself by it.
            if (Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS") == null)
                Environment.SetEnvironmentVariable("NUMBER_OF_PROCESSORS", Environment.ProcessorCount.ToString());
        }

        class Palette : SelroNor.IPalette
        {
            /// <summary>
            /// Colours are 0xRRGGBB values for red, green and blue. Spread over 11..14 m, each
            /// colour covers about one metre.
            /// </summary>
            public int[] colors = { 0xFF0000, 0x00FF00, 0x0000FF };
            public int[] getColors() { return colors; }
            public int getNumColors() { return colors.Length; }
        }

        /// <summary>4 x 4 cells of 1 m, depth 11 m in the west column to 14 m in the east one, coloured 11..14 m in three bands.</summary>
        static DBTree BuildTree(GLParameters glp)
        {
            var db = new MemDB("test", 100);
            int fid = db.getFileID("survey1", true);
            var pts = new List<DatabaseRecord>();
            // One point at the centre of each cell, with a depth that depends only on x, at 11 + x
            // metres.
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 4; y++)
                    pts.Add(new DatabaseRecord(x + 0.5, y + 0.5, 11 + x, new AttributesBuffer(1, new AttributesInfo()), 0));
            var indexer = NaviModelBaseDB.createIndexer(db, fid);
            indexer.addPoints(pts);
            indexer.done();
            db.createMapsFromPoints(null, null);

            var tree = new DBTree(db);
            // The 1100..1400 cm range spans exactly the depths of the data, from the west column
            // to the east one.
            tree.m_currentColor = new ColMode_DepthDisplayer(new ColorModeDepth { from_cm = 1100, to_cm = 1400 });
            tree.m_DrawEnv.glp = glp;
            tree.m_DrawEnv.pal = new Palette();
            tree.m_DrawEnv.lightSettings = new LightSettings { m_bLightEnabled = false };
            return tree;
        }

        [Fact]
        public void DepthPaletteColoursTheTileTexture()
        {
            var glp = new GLParameters();
            try
            {
                var tree = BuildTree(glp);
                // Each 1 m cell becomes one texel: pixel (0, h - 1) is the cell at x 0..1 m, y
                // 0..1 m.
                using (Bitmap b = tree.createNodeBitmap(new[] { 0, 0, 32 }))
                {
                    int h = b.Height;
                    // Rows are flipped: the tile's south row is the bitmap's bottom row.
                    Assert.Equal(Color.FromArgb(255, 255, 0, 0), b.GetPixel(0, h - 1));
                    // Column 1 lies at 12 m, in the second band. Column 3 lies at 14 m, the top of
                    // the range, which still gets the last colour.
                    Assert.Equal(Color.FromArgb(255, 0, 255, 0), b.GetPixel(1, h - 2));
                    Assert.Equal(Color.FromArgb(255, 0, 0, 255), b.GetPixel(3, h - 4));
                    // Column 5 lies beyond the 4 m of data, so its texel stays fully transparent.
                    Assert.Equal(0, b.GetPixel(5, h - 1).A);
                }
                // A tile at {5, 5, 32} holds no data, and createNodeBitmap returns null for it
                // rather than an empty bitmap.
                Assert.Null(tree.createNodeBitmap(new[] { 5, 5, 32 }));
            }
            finally
            {
                // Stops GLParameters' command thread so that it does not outlive the test.
                glp.StopThread();
            }
        }

        [Fact]
        public void TileMeshIsDrawnIntoAnOffScreenBuffer()
        {
            var glp = new GLParameters();
            var form = new Form { ClientSize = new Size(64, 64) };
            var view = new OpenGLWinFormsControl { Dock = DockStyle.Fill };
            form.Controls.Add(view);
            try
            {
                form.Show();
                // Binds the control's GL context to this thread, because the mesh preparation and
                // every GL call below need a current context.
                view.MakeCurrent();
                var tree = BuildTree(glp);
                // Node for tile (0, 0) of size 32, given prepare data from the tree's draw
                // environment. wPrepare builds the mesh that is later passed as node.m_Mesh.
                var node = new DBDummyNode(tree, 0, 0, 32, true, PrepareData.FromDrawEnv(tree.m_DrawEnv));
                node.wPrepare(PrepareData.FromDrawEnv(tree.m_DrawEnv));

                glp.Camera = new ECamera();
                glp.Camera.SetWindowSize_px(64, 64);
                // The target sits over the data at 200, 200 cm and at 1250 cm, the middle depth.
                // The eye is 10 cm south of it and 1500 cm along the up direction, so the view
                // looks almost straight down from 15 m.
                glp.Camera.SetupCamera(new EVector3D(200, 200, 1250), new EVector3D(200, 190, 1250 + 1500 * glp.Camera.GetUpDirection()));
                var fbo = new Fbo();
                // Builds a 64 x 64 off-screen target with an RGBA8 colour texture and a combined
                // 24-bit depth and 8-bit stencil attachment, and each step reports failure as
                // false.
                Assert.True(fbo.init(64, 64));
                Assert.True(fbo.initColor(PixelInternalFormat.Rgba, PixelFormat.Rgba, PixelType.UnsignedByte, TextureMagFilter.Nearest));
                Assert.True(fbo.initDepth(TextureWrapMode.ClampToEdge, PixelInternalFormat.Depth24Stencil8, TextureMagFilter.Nearest));
                Assert.True(fbo.IsValid);

                Assert.True(fbo.Start());
                // Clears to opaque black, so that pixels the mesh does not cover count as black
                // below.
                eGl.Clear(0, 0, 0, 1);
                glp.Camera.PrepareRender(glp);
                // Object-linear texture generation with these planes makes s equal to x and t
                // equal to y, which places the tile texture by world position.
                eGl.EnableTextureGen_Linear(new double[] { 1, 0, 0, 0 }, new double[] { 0, 1, 0, 0 });
                node.drawContents(glp, node.m_Mesh, 0, 0);
                var px = new byte[64 * 64 * 4];
                // Reads the colour while the FBO is still bound, before Stop.
                GL.ReadPixels(0, 0, 64, 64, PixelFormat.Rgba, PixelType.UnsignedByte, px);
                fbo.Stop();

                int red = 0, green = 0, blue = 0, black = 0;
                // Each pixel is 4 bytes in R, G, B, A order. The colour thresholds tolerate
                // filtering, while black must be exactly zero.
                for (int i = 0; i < px.Length; i += 4)
                {
                    if (px[i] > 200 && px[i + 1] < 50 && px[i + 2] < 50) red++;
                    else if (px[i + 1] > 200 && px[i] < 50 && px[i + 2] < 50) green++;
                    else if (px[i + 2] > 200 && px[i] < 50 && px[i + 1] < 50) blue++;
                    else if (px[i] == 0 && px[i + 1] == 0 && px[i + 2] == 0) black++;
                }
                Assert.True(red > 0 && green > 0 && blue > 0, "red " + red + " green " + green + " blue " + blue);
                // Only the 4 x 4 m of data is drawn; the rest of the view stays clear.
                Assert.True(black > 64 * 64 / 2, "black " + black);
                // Reset runs while the control's context still exists, before the form is closed.
                fbo.Reset();
            }
            finally
            {
                form.Close();
                glp.StopThread();
            }
        }
    }
}
