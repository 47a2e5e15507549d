/*
 * Draws a PC as a point cloud in OpenGL, with vertices stored relative to the cloud center and
 * grey shades for intensity. Vertex and color arrays are rebuilt only when hashes of their inputs
 * change between frames.
 */
using Alvetro.Common.MGeometry;
using CaltaTec;
using System.Linq;

namespace NaviModel.Equalization
{
    internal class PcPainter
    {
        public double[] xyz = new double[0];
        public byte[] color = new byte[0];
        private int color_hash;
        private int xyz_hash;

        /// <summary>
        /// Translates by center minus the camera target, so the stored offsets stay small.
        /// </summary>
        public void paint(PC pc, double palmin, double palmax, double pointsize_px, GLParameters glp)
        {
            prepare_arrays(pc, palmin, palmax);
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            eGl.PointSize((float)pointsize_px);
            eGl.PushMatrix();
            eGl.glTranslate(pc.center - glp.Camera.TargetENZ_cm);
            eGl.DrawVertexArray(xyz, color, xyz.Length / 3);
            eGl.PopMatrix();
            eGl.PopAttributes();
        }

        private void prepare_arrays(PC pc, double palmin, double palmax)
        {
            var center = pc.center;
            Hash h = new Hash();
            h.add(pc.hash);
            h.add(center.x);
            h.add(center.y);
            h.add(center.z);
            // A change in the cloud's point hash or its center triggers a rebuild of the vertices.
            var moved = h.val != xyz_hash;
            xyz_hash = h.val;
            Hash coHash = new Hash();
            coHash.add(xyz_hash);
            coHash.add(palmin);
            coHash.add(palmax);
            // Colors depend on the vertex hash and the palette, so moved points are always
            // recolored.
            var recolor = coHash.val != color_hash;
            color_hash = coHash.val;
            int i;

            if (moved)
            {
                i = 0;
                xyz = new double[pc.goodpoints * 3];
                foreach (scan s in pc.scans)
                {
                    foreach (point p in s.points)
                    {
                        if (p != null)
                        {
                            xyz[i++] = p.x - center.x;
                            xyz[i++] = p.y - center.y;
                            xyz[i++] = p.z - center.z;
                        }
                    }
                }
            }

            if (recolor)
            {
                i = 0;
                color = new byte[pc.goodpoints * 4];
                // When all intensities are equal or there are none, every point gets the same mid
                // grey.
                if (!pc.good_i())
                {
                    for (int j = 0; j < pc.goodpoints; j++)
                    {
                        color[i++] = 140;
                        color[i++] = 140;
                        color[i++] = 140;
                        color[i++] = 255;
                    }
                }
                else
                {
                    foreach (point p in pc.scans.SelectMany(k => k.points.Where(q => q != null)))
                    {
                        // Intensity is clamped to the palette range and turned into a grey level;
                        // with a palette of 30..70, a value of 50 gives w = 0.5 and byte 127.
                        double w = (p.i - palmin) / (palmax - palmin);
                        if (w < 0)
                        {
                            w = 0;
                        }
                        if (w > 1)
                        {
                            w = 1;
                        }
                        byte q = (byte)(w * 255);
                        byte r = (byte)0, g = (byte)0, b = (byte)0;
                        r = q;
                        g = q;
                        b = q;
                        color[i++] = r;
                        color[i++] = g;
                        color[i++] = b;
                        color[i++] = 255;
                    }
                }
            }
        }
    }
}
