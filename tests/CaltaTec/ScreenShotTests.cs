/*
 * Checks that MapView3D.createScreenShot saves the frame that was drawn. A 96 x 96 form hosts the
 * view with EDL and its off-screen buffer switched on. QuadRoot is a draw root whose only work is
 * in DrawGL, where it paints one flat quad of colour (200, 60, 120) over the middle of the view.
 * The saved PNG is read back, and its centre pixel must have exactly that colour and be fully
 * opaque, so the off-screen path neither tints the frame nor leaves it transparent. The class is
 * in the WinForms collection, so it does not run in parallel with the other window tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace Tests.CaltaTecPart
{
    [Collection("WinForms")]
    public class ScreenShotTests
    {
        /// <summary>
        /// Fills in NUMBER_OF_PROCESSORS from Environment.ProcessorCount only when it is unset.
        /// This runs once, before the first test of the class.
        /// </summary>
        static ScreenShotTests()
        {
            if (Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS") == null)
                Environment.SetEnvironmentVariable("NUMBER_OF_PROCESSORS", Environment.ProcessorCount.ToString());
        }

        /// <summary>Draws one quad of a known colour over the middle of the view, in window-independent coordinates.</summary>
        class QuadRoot : IDrawRoot
        {
            public void BeginRender(GLParameters glp) { }
            public void DrawGL(GLParameters glp)
            {
                // Saves the enable flags and the current colour, so that turning off depth test,
                // lighting and texturing and setting the colour do not leak into later drawing.
                GL.PushAttrib(AttribMask.EnableBit | AttribMask.CurrentBit);
                GL.Disable(EnableCap.DepthTest); GL.Disable(EnableCap.Lighting); GL.Disable(EnableCap.Texture2D);
                // Identity projection and modelview matrices make the vertices normalised device
                // coordinates, so -0.5..0.5 covers the middle half of the viewport whatever the
                // camera is.
                GL.MatrixMode(MatrixMode.Projection); GL.PushMatrix(); GL.LoadIdentity();
                GL.MatrixMode(MatrixMode.Modelview); GL.PushMatrix(); GL.LoadIdentity();
                // With lighting and texturing off, these byte components are the colour written to
                // the framebuffer, and the assertion below expects them back unchanged.
                GL.Color3((byte)200, (byte)60, (byte)120);
                GL.Begin(PrimitiveType.Quads);
                GL.Vertex2(-0.5, -0.5); GL.Vertex2(0.5, -0.5); GL.Vertex2(0.5, 0.5); GL.Vertex2(-0.5, 0.5);
                GL.End();
                // Pops both matrices in reverse order and leaves modelview as the current mode.
                GL.PopMatrix(); GL.MatrixMode(MatrixMode.Projection); GL.PopMatrix(); GL.MatrixMode(MatrixMode.Modelview);
                GL.PopAttrib();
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
        public void ScreenShotHoldsTheDrawnFrame()
        {
            var form = new Form { ClientSize = new Size(96, 96) };
            var view = new MapView3D { Dock = DockStyle.Fill };
            form.Controls.Add(view);
            string fn = Path.Combine(Path.GetTempPath(), "caltatec_shot_" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                view.GlParam.StaticPar.EdlEnabled = true; // the program's default: off-screen buffer + EDL
                form.Show();
                // Processes the pending show and paint messages before the draw root is set and
                // the screenshot is taken.
                Application.DoEvents();
                view.SetDrawRoot(new QuadRoot());
                view.createScreenShot(fn, null);
                using (var bmp = new Bitmap(fn))
                {
                    Color mid = bmp.GetPixel(bmp.Width / 2, bmp.Height / 2);
                    // Alpha is checked on its own first, so a transparent result gives a clear
                    // failure.
                    Assert.Equal(255, mid.A);
                    Assert.Equal(Color.FromArgb(255, 200, 60, 120), mid);
                }
            }
            finally
            {
                form.Close();
                if (File.Exists(fn)) File.Delete(fn);
            }
        }
    }
}
