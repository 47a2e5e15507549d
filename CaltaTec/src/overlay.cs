/*
 * Paints a 2D layer over the 3D view. Each call has the caller draw with GDI+ into a transparent
 * bitmap the size of the view's client area, then copies that bitmap into a GL texture and draws
 * it as one quad over the window in orthographic mode. The bitmap and texture are recreated only
 * when the client size changes. Otherwise the existing texture is refilled each frame with a
 * sub-image upload. The callback receives the cursor position in client coordinates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Utils;
namespace CaltaTec
{
    using static eGl;

    public class Overlay
    {
        public Overlay()
        {
            
        }
        GlTextureMap id;
        Bitmap bm;
        int w, h;
        int mousex, mousey;
        public class Parameters
        {
            public int mousex, mousey;
            public Parameters()
            {
                
            }
        }

        public void onPaint(GLParameters Glp, Action<GraphicsWrapper, Parameters> onPaint)
        {
            // The screen cursor position is converted to client pixels of the 3D view, which is
            // what the callback gets.
            var p = Glp.m_MapView3D.PointToClient(Cursor.Position);
            mousex = p.X;
            mousey = p.Y;
            Rectangle r = Glp.m_MapView3D.ClientRectangle;
            w = r.Width; h = r.Height;
            // A minimized or empty view has zero size, and no bitmap or texture is made for it.
            if (w <= 0 || h <= 0) return;
            // The texture must be reallocated with the bitmap because the per-frame sub-image
            // upload writes exactly w × h pixels.
            if (newBitmap())
            {
                updateBitmap(); updateTexture();
            }

            Graphics g = Graphics.FromImage(bm);

            // Clearing to transparent means only pixels the callback draws will cover the 3D
            // scene.
            g.Clear(Color.Transparent);
            var p2 = new Overlay.Parameters();
            p2.mousex = mousex;p2.mousey = mousey;
            onPaint(new Alvetro.Utils.FormGraphicsWrapper(g, Glp.m_MapView3D.ClientRectangle), p2);
            drawTexture(Glp);

            g.Dispose();
        }

        private void updateTexture()
        {
            // The previous texture is deleted before its replacement is generated, so resizing
            // does not pile up textures.
            if (id != null) id.delete();
            id = glGenTextures();
            BindTexture2D(id.ID);

            System.Drawing.Imaging.BitmapData bitmapData = bm.LockBits(new Rectangle(0, 0, w, h),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            // This allocates texture storage of w × h and fills it with the new bitmap's pixels.
            TexImage2DAlpha(w, h, bitmapData.Scan0);
            bm.UnlockBits(bitmapData);
        }

        private void updateBitmap()
        {
            if (bm != null) bm.Dispose();
            try
            {
                bm = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }
            catch (ArgumentException)
            {
            }
        }

        private bool newBitmap()
        {
            if (bm == null) return true;
            return bm.Width != w || bm.Height != h;
        }

        private void drawTexture(GLParameters Glp)
        {
            double startTime = HiPerfTimer.GetTime_ms();
            PushAttributes(AttributeMask.CurrentBit,
                AttributeMask.LineBit,
                AttributeMask.TextureBit
                );

            BindTexture2D(id.ID);
            eGl.Texture2DWrap(eTextureWrapMode.Repeat);
            Texture2DMinMagFilter(eTextureMinFilter.Linear);

            // The callback's latest drawing is copied into the existing texture every frame.
            System.Drawing.Imaging.BitmapData bitmapData = bm.LockBits(new Rectangle(0, 0, w, h),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            SubImage2DAlpha(bitmapData.Scan0, w, h);

            bm.UnlockBits(bitmapData);
            Glp.OrthoBeg();
            eGl.PushMatrix();
            // y becomes h - y, which flips the quad vertically so the bitmap's top-down row order
            // matches the ortho coordinates.
            eGl.glTranslate(0, h, 0);
            eGl.Scale(1, -1, 1);
            eGl.EnableTexture2D();
            eGl.DisableDepthTest();
            BeginQuads();
            TexCoord(0, 0);glVertex(0, 0);
            TexCoord(1, 0);glVertex(w, 0);
            TexCoord(1, 1);glVertex(w, h);
            TexCoord(0, 1);glVertex(0, h);
            End();
            // Depth test is not in the pushed attribute groups, so it is turned back on by hand.
            eGl.EnableDepthTest();
            eGl.PopMatrix();
            Glp.OrthoEnd();
            PopAttributes();

            double renderTime = HiPerfTimer.GetTime_ms();
        }
    }
}
