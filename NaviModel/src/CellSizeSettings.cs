/*
 * Works out and shows the raster size that a chosen cell size would produce over a fixed bounding
 * box. ExposeGui binds the cell size and background mode to editable fields and shows a read-only
 * summary string. getResString turns the cell size into whole centimetres, has getBounds snap a
 * copy of the box and divide it into pixels, and then reports the pixel count and the memory at
 * four bytes per pixel.
 */
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using CaltaTec;
using static CaltaTec.GLParameters;
using Alvetro.Utils;
using System;

namespace NaviModel
{
    public class CellSizeSettings : Host
    {
        /// <summary>
        /// Box the raster must cover; getBounds copies it before snapping, so it is never changed.
        /// </summary>
        private readonly EBoundingBox box;

        public double cellSize;
        public BgMode BgMode;

        public CellSizeSettings(EBoundingBox bb)
        {
            this.box = bb;
        }

        /// <summary>
        /// The summary string is rebuilt on every call, so it follows the cell size edited in the
        /// first field.
        /// </summary>
        public void ExposeGui(Handler v)
        {
            v.DoubleWithXYUnit("Cell Size", ref cellSize);
            v.Combo("Background", ref BgMode);
            v.String("Image size", getResString());
        }

        private string getResString()
        {
            int resx, resy;
            EBoundingBox snappedbb;
            int cellSize_cm = (int) (cellSize * 100);
            // Anything below 1 cm, including zero or a negative value, is clamped to 1 so
            // getBounds never divides by zero.
            if (cellSize_cm < 1) cellSize_cm = 1;
            getBounds(cellSize_cm, out snappedbb, out resx, out resy);

            // resy is widened to long before multiplying so large rasters cannot overflow int; for
            // example 50000 x 50000 pixels gives 1e10 bytes.
            long rasterSize = resx * (long)resy * sizeof(int);
            var rasterSizeString = rasterSize > 1e10 ? "INSANE!" : EUtil.FormatFileSize(rasterSize);
            return resx + " x " + resy + " pixels (" + rasterSizeString + ")";
        }

        private void getBounds(int pixelSize_cm, out EBoundingBox snappedbb, out int resx, out int resy)
        {
            // Snaps a copy of the box, not the box itself, so later calls with another cell size
            // start from the same bounds.
            snappedbb = new EBoundingBox(box);
            snappedbb.SnapBounding(pixelSize_cm);

            // The width and height are divided by the cell size and truncated; for example dx
            // 10000 at 50 cm gives 200 pixels.
            resx = (int) (snappedbb.dx / pixelSize_cm);
            resy = (int) (snappedbb.dy / pixelSize_cm);
        }
    }
}
