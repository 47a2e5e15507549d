using System;
using Alvetro.Common.MGeometry;

namespace Alvetro.DBIO
{
    /// <summary>
    /// A gridded source that GridImageImporter writes into a model database tile by tile: leaf tiles are
    /// sampled from the source (createTile), coarser tiles are built from their four children.
    /// </summary>
    public abstract class GeoImporter
    {
        public abstract EBoundingBox getBoundingBox_m();

        /// <summary>True when the source has data inside the box (centimetres).</summary>
        public abstract bool Touch2D(EBoundingBox bb_cm);

        /// <summary>nPixels x nPixels values (row 0 south, int.MinValue = empty), or null when all are empty.</summary>
        public abstract int[] createTile(double E_cm, double N_cm, long pixelSize_cm, int nPixels);

        public abstract double bestCellSize_m();

        public abstract int bestRasterTileSize();

        /// <summary>
        /// Halves each child tile (width x width) into its quadrant of the parent tile; the children come in
        /// the node order SW, SE, NW, NE (slot bit 0 east, bit 1 north). A missing child leaves its quadrant empty.
        /// </summary>
        public virtual int[] createChildTile(double E_cm, double N_cm, long pixelSize_cm, int nPixels, int[][] childTiles)
        {
            int[] res = new int[nPixels * nPixels];
            int half = nPixels / 2;
            for (int i = 0; i < 4; i++)
            {
                int offset = ((i & 1) != 0 ? half : 0) + ((i & 2) != 0 ? half * nPixels : 0);
                downscale(childTiles?[i], res, offset, nPixels);
            }
            return res;
        }

        /// <summary>Averages each 2x2 block of src into one dst pixel at dst[offset + x + y * width].</summary>
        protected abstract void downscale(int[] src, int[] dst, int offset, int width);

        /// <summary>Called when the import is over.</summary>
        public virtual void finished()
        {
        }
    }
}
