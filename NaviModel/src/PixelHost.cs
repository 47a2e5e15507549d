using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.Utils;

namespace NaviModel
{
    /** the pixelhost is a holder of a georeferenced pixmap. It has a few standard 
     * queries allowing tiling of pixmaps.
     */
    class PixelHost
    {
        public string imagefn;
        private Bitmap bm;
        public ECoordSystem3D cs;
        private Alvetro.Common.MGeometry.EVector3D en = new EVector3D();
        private Alvetro.Common.MGeometry.EVector3D px = new EVector3D();
        /** construct by loading the bitmap from an image file.
         */
        public PixelHost(string imagefn,ECoordSystem3D cs)
        {
            this.imagefn = imagefn;
            this.cs = cs;
            // The Bitmap keeps the image file open until done() disposes it.
            bm = new Bitmap(imagefn);
        }

        /** return all tiles encompassing the boundary of the image */
        public List<int[]> getTiles(double mapsize_m)
        {
            
            EPolygon2D p2d = new EPolygon2D(getImageCorners());
            return Geometry.getTilesInBoundary(p2d, mapsize_m);
        }
 

        /** Extract the corners of the image. */
        private List<EVector3D> getImageCorners()
        {
            EVector3D p1 = cs.TransformC2P(new EVector3D(0, 0, 0));
            EVector3D p2= cs.TransformC2P(new EVector3D(bm.Width, 0, 0));
            EVector3D p3 = cs.TransformC2P(new EVector3D(bm.Width, bm.Height,0));
            EVector3D p4 = cs.TransformC2P(new EVector3D(0, bm.Height,0));
            return new List<EVector3D>(new EVector3D[]{p1,p2,p3,p4});
        }

        /** return the size of a pixel in meters */
        public double getPixelSize_m()
        {
            // Only the length of the X axis is used, so non-square pixels are sized by their X
            // extent.
            return cs.X.Length;
        }

        /** for a given image, check whether the x and y in enhihng coordinates
         * are within the local boundaries.
         */

        internal bool getPixelAt(double e, double n, out int cc)
        {
            en.x = e;
            en.y = n;
            // en and px are reused fields, so this method cannot be used from several threads at
            // once.
            cs.TransformP2C(en, px);
            // The cast truncates toward zero, so coordinates in (-1, 0) map to pixel 0 and are
            // counted as inside.
            int i = (int)px.x;
            int j = (int)px.y;
            if (0 <= i && i < bm.Width && 0 <= j && j < bm.Height)
            {
                // GetPixel is slow per call, and it is called once for every cell of every tile.
                cc = bm.GetPixel(i, j).ToArgb();
                return true;
            }
            cc = 0;
            return false;

        }



        /** after having used this pixel host, release the handle for the pixmap */
        internal void done()
        {
            bm.Dispose();
        }
    }
}
