/*
 * Caches a widget's rendering in an offscreen bitmap and repaints it only when the widget's
 * getPaintHash result changes. Touch rectangles recorded during the offscreen paint are shifted
 * into screen coordinates and appended to pa.touch on every paint. That way hit testing keeps
 * working while the cached bitmap is reused.
 */
using Alvetro.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Alvetro.Common.MGeometry;
using System.Drawing.Imaging;

namespace NaviModel.Touchpad
{
    class Painter
    {
        /// <summary>
        /// Hash of the rendering held in cbm.
        /// </summary>
        int dirtyhash = -1;
        controlbitmap cbm;

        public void paint(GraphicsWrapper gw, ERectangle r, PaintArgs pa, TouchWidget owner)
        {
            int hash = owner.getPaintHash(r, pa);
            if(dirtyhash != hash)
            {
                dirtyhash = hash;
                cbm?.dispose();
                cbm = createBitmap(gw, r, owner, pa);
            }
            gw.DrawBitmap(cbm.bm, r);
            pa.touch.AddRange(cbm.touch);
        }

        class controlbitmap
        {
            public Bitmap bm;
            public List<TouchObject> touch;

            internal void dispose()
            {
                bm.Dispose();
            }
        }

        private controlbitmap createBitmap(GraphicsWrapper q, ERectangle r, TouchWidget host, PaintArgs pa)
        {
            // The bitmap size is r's size truncated to whole pixels.
            int width = (int)r.Width;
            int height = (int)r.Height;
            Bitmap bm = new Bitmap(width, height);
            var g = Graphics.FromImage(bm);
            var gw = new FormGraphicsWrapper(g, new Rectangle(0, 0, width, height));
            copyTextRenderer(q, gw); //copy text rendering-special cases from whatever the GraphicsWrapper pased to was
            // pa.touch is swapped for an empty list so only this widget's touch rectangles are
            // captured. The old list is restored before returning.
            var oldtouch = pa.touch;
            pa.touch = new List<TouchObject>();
            host.onPaint(gw, new ERectangle(0, 0, width,height), pa);

            g.Dispose();
            controlbitmap ret = new controlbitmap();
            ret.bm = bm;
            ret.touch = pa.touch;
            foreach(var t in ret.touch)
            {
                // The offscreen paint uses an origin of 0,0, so r's top-left is added; for
                // example, r.Left 100 and a touch rect at x 10 gives 110.
                t.r.Left += r.Left;
                t.r.Top += r.Top;
            }
            pa.touch = oldtouch;

            return ret;
        }

        private void copyTextRenderer(GraphicsWrapper q, FormGraphicsWrapper gw)
        {
            FormGraphicsWrapper fgw = q as FormGraphicsWrapper;
            if(fgw == null)
            {
                return;
            }
            gw.textRenderer = fgw.textRenderer;
        }
    }
}
