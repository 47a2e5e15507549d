/*
 * Draws PointPainter output into a 64 × 64 px off-screen framebuffer and reads single pixels back
 * to check where and in what colour points land. DrawFrames shows a WinForms OpenGL control to get
 * a current context and points the camera at (1000, 2000). It then binds a framebuffer and sets an
 * orthographic projection so that one pixel covers one unit around the target. The test body is
 * run with a pixel reader, after which the framebuffer is released and the form and the
 * GLParameters thread are stopped.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using CaltaTec;
using CaltaTec.Controls;
using CaltaTec.Shaders;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace Tests.CaltaTecPart
{
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel with each other.
    /// </summary>
    [Collection("WinForms")]
    public class PointPainterTests
    {
        static PointPainterTests()
        {
            // The static constructor fills this variable from ProcessorCount when the environment
            // lacks it, before any test in the class runs.
            if (Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS") == null)
                Environment.SetEnvironmentVariable("NUMBER_OF_PROCESSORS", Environment.ProcessorCount.ToString());
        }

        /// <summary>Runs frames in a 64 x 64 px off-screen buffer showing -32..32 cm around the camera target; pixel(x, y) reads one pixel, row 0 at the bottom.</summary>
        static void DrawFrames(Action<GLParameters, Func<int, int, Color>> frames)
        {
            var glp = new GLParameters();
            var form = new Form { ClientSize = new Size(64, 64) };
            var view = new OpenGLWinFormsControl { Dock = DockStyle.Fill };
            form.Controls.Add(view);
            try
            {
                // The form must be shown and its context made current before any GL call below.
                form.Show();
                view.MakeCurrent();
                glp.Camera = new ECamera();
                glp.Camera.SetWindowSize_px(64, 64);
                glp.Camera.SetupCamera(new EVector3D(1000, 2000, 0), 500);
                var fbo = new Fbo();
                Assert.True(fbo.init(64, 64));
                Assert.True(fbo.initColor(PixelInternalFormat.Rgba, PixelFormat.Rgba, PixelType.UnsignedByte, TextureMagFilter.Nearest));
                Assert.True(fbo.Start());
                GL.Disable(EnableCap.DepthTest); GL.Disable(EnableCap.Lighting); GL.Disable(EnableCap.Texture2D);
                // -32..32 over 64 px gives one unit per pixel. A point 8.5 east of the target
                // lands at 8.5 + 32 = 40.5, the middle of column 40.
                GL.MatrixMode(MatrixMode.Projection); GL.LoadIdentity(); GL.Ortho(-32, 32, -32, 32, -10, 10);
                GL.MatrixMode(MatrixMode.Modelview); GL.LoadIdentity();
                // Points 3 px wide cover the pixel under test and one pixel around it.
                GL.PointSize(3);
                GL.Color3((byte)255, (byte)255, (byte)255);
                frames(glp, (x, y) =>
                {
                    var px = new byte[4];
                    GL.ReadPixels(x, y, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, px);
                    // ReadPixels returns the bytes in R, G, B, A order; they are reordered into
                    // Color.FromArgb(a, r, g, b).
                    return Color.FromArgb(px[3], px[0], px[1], px[2]);
                });
                fbo.Stop();
                fbo.Reset();
            }
            finally
            {
                form.Close();
                // The painter thread in GLParameters is stopped even when a frame fails.
                glp.StopThread();
            }
        }

        [Fact]
        public void PointsAddedOnceAreDrawnInPlaceOnEveryFrame()
        {
            DrawFrames((glp, pixel) =>
            {
                var painter = new PointPainter();
                // 8.5 cm east and north of the target: the pixel at column 40, row 40.
                painter.addPoint(1008.5, 2008.5, 0);
                // A second frame with no new points must still draw the point added once.
                for (int frame = 0; frame < 2; frame++)
                {
                    eGl.Clear(0, 0, 0, 1);
                    painter.DrawGL(glp);
                    Assert.Equal(Color.FromArgb(255, 255, 255, 255), pixel(40, 40));
                }
            });
        }

        [Fact]
        public void ColoursGrowWithThePoints()
        {
            DrawFrames((glp, pixel) =>
            {
                var painter = new PointPainter();
                painter.addPoint(1008.5, 2008.5, 0, new byte[] { 255, 0, 0, 255 });
                painter.DrawGL(glp);
                // The next scan has one point more than the first.
                painter.clear();
                painter.addPoint(1008.5, 2008.5, 0, new byte[] { 255, 0, 0, 255 });
                // 8.5 west and south of the target falls at -8.5 + 32 = 23.5, the middle of pixel
                // (23, 23).
                painter.addPoint(991.5, 1991.5, 0, new byte[] { 0, 255, 0, 255 });
                eGl.Clear(0, 0, 0, 1);
                painter.DrawGL(glp);
                // Each point keeps its own colour after the point count grows.
                Assert.Equal(Color.FromArgb(255, 255, 0, 0), pixel(40, 40));
                Assert.Equal(Color.FromArgb(255, 0, 255, 0), pixel(23, 23));
            });
        }
    }
}
