using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.GDAL.Raster;
using NaviModel.Dredging;

namespace NaviModel.DTM.Exporters
{
    public class WriterHelper
    {

        /// <summary>
        /// Bounding box is in centimetres and outputs are in metres. X snaps down to a cell
        /// multiple, and Y, taken from ymax, snaps up to one, so the raster starts at or above the
        /// box. Example: xmin 123456 cm at 2 m cells gives 1234.56 m, remainder 0.56, so the origin
        /// is 1234 m.
        /// </summary>
        public static void CalcRasterDimensions(EBoundingBox bb, double cellSize_m, out double topLeftX_m, out double topLeftY_m, out int width_px, out int height_px, bool rasterModeIsPixel)
        {
            topLeftX_m = bb.xmin * DBSurveyExporterHelper.CM2M;
            double remainder_m = topLeftX_m % cellSize_m;
            // The C# % keeps the sign of the dividend, so a negative coordinate gives a negative
            // remainder and is left unsnapped.
            if (remainder_m > 0)
                topLeftX_m = topLeftX_m - remainder_m;
            double xMinStart_m = topLeftX_m;
            // In pixel mode the origin moves half a cell outward, left in X and up in Y, as the
            // other overloads move it in grid mode; the LAS writer's half-pixel step into the
            // cell then brings its samples back onto the cells below and right of the snapped
            // corner.
            if (rasterModeIsPixel)
                topLeftX_m = topLeftX_m - 0.5 * cellSize_m;

            topLeftY_m = bb.ymax * DBSurveyExporterHelper.CM2M;
            remainder_m = topLeftY_m % cellSize_m;
            if (remainder_m > 0)
                topLeftY_m = topLeftY_m + (cellSize_m - remainder_m);
            double yMaxStart_m = topLeftY_m;
            if (rasterModeIsPixel)
                topLeftY_m = topLeftY_m + 0.5 * cellSize_m;

            // Extents run from the snapped origin to the far edges of the box and round up to
            // whole cells, so the raster covers the box. Example: 5.3 m at 2 m cells becomes 6 m,
            // which is 3 pixels.
            double width_m = bb.xmax * DBSurveyExporterHelper.CM2M - xMinStart_m;
            remainder_m = width_m % cellSize_m;
            if (remainder_m > 0)
                width_m += (cellSize_m - remainder_m);

            double height_m = yMaxStart_m - bb.ymin * DBSurveyExporterHelper.CM2M;
            remainder_m = height_m % cellSize_m;
            if (remainder_m > 0)
                height_m += (cellSize_m - remainder_m);

            // Dividing by 1 leaves the cell size unchanged.
            double pixel_m = cellSize_m / 1;
            width_px = CalcPixelCounts(pixel_m, width_m, rasterModeIsGrid: !rasterModeIsPixel);
            height_px = CalcPixelCounts(pixel_m, height_m, rasterModeIsGrid: !rasterModeIsPixel);
        }

        

        /// <summary>
        ///  Calculate the upper-left projected coordinate, as well as the width and height as number of pixels
        ///  given a cell size and a clip geometry. Scaled down raster expressed in cell size.
        /// </summary>
        public static void CalcRasterDimensions<T>(
        IExportRasterGeometry clipGeometry,
        double cellSize_m, // cell size corresponding to the DEM top level of storage, or converted cell size by scaling it up
        out double topLeftX_m,
        out double topLeftY_m,
        out int width_px,
        out int height_px,
        out double angle_deg,
        bool rasterModeIsPixel)
        {
            // Rounding to 6 decimals trims floating-point noise from the modulo steps, so
            // 1234.0000000001 does not add an extra pixel.
            int DECIMALS = 6;
            topLeftX_m = double.NaN;
            topLeftY_m = double.NaN;
            width_px = -1;
            height_px = -1;
            // Coordinates here are already metres, so no CM2M conversion is applied.
            angle_deg = clipGeometry.Angle_deg;

            topLeftX_m = clipGeometry.PosUpperLeft_m.x;
            double remainder_m = topLeftX_m % cellSize_m;
            if (remainder_m>0)
                topLeftX_m = topLeftX_m - remainder_m;
            double xMinStart_m = topLeftX_m;

            topLeftY_m = clipGeometry.PosUpperLeft_m.y;
            remainder_m = topLeftY_m % cellSize_m;
            // Y snaps up to the next cell multiple so the top edge stays at or above the clip
            // geometry.
            if (remainder_m > 0)
                topLeftY_m = topLeftY_m + (cellSize_m - remainder_m);
            double yMaxStart_m = topLeftY_m;
            // Grid mode puts pixel centres on cell corners, so the origin shifts half a cell
            // outward: left in X and up in Y.
            if (!rasterModeIsPixel)
                topLeftX_m = topLeftX_m - 0.5 * cellSize_m;
            if (!rasterModeIsPixel)
                topLeftY_m = topLeftY_m + 0.5 * cellSize_m;
            topLeftX_m = Math.Round(topLeftX_m, DECIMALS);
            topLeftY_m = Math.Round(topLeftY_m, DECIMALS);


            // The extents grow by what the snapping moved the origin, so the raster still reaches
            // the far edges of the clip geometry.
            double width_m = clipGeometry.Width_m + (clipGeometry.PosUpperLeft_m.x - xMinStart_m);
            remainder_m = width_m % cellSize_m;
            if (remainder_m > 0)
                width_m += (cellSize_m - remainder_m);

            double height_m = clipGeometry.Height_m + (yMaxStart_m - clipGeometry.PosUpperLeft_m.y);
            remainder_m = height_m % cellSize_m;
            if (remainder_m > 0)
                height_m += (cellSize_m - remainder_m);
            width_m = Math.Round(width_m, digits: DECIMALS);
            height_m = Math.Round(height_m, digits: DECIMALS);

            double pixel_m = cellSize_m;
            width_px = CalcPixelCounts(pixel_m, width_m, rasterModeIsGrid: !rasterModeIsPixel);
            height_px = CalcPixelCounts(pixel_m, height_m, rasterModeIsGrid: !rasterModeIsPixel);
        }

        /// <summary>
        /// Builds one raster that covers every provider. X takes the minimum snapped xmin and Y the
        /// maximum snapped ymax. Width and height come from the union of the bounding boxes. With
        /// an empty list the origin stays NaN.
        /// </summary>
        public static void CalcRasterDimensions<T>(
            List<IValueProvider> valueProviderList,
            double cellSize_m, // cell size corresponding to the DEM top level of storage, or converted cell size by scaling it up
            out double topLeftX_m,
            out double topLeftY_m,
            out int width_px,
            out int height_px,
            bool rasterModeIsPixel)
        {
            int DECIMALS = 6;
            topLeftX_m = double.NaN;
            topLeftY_m = double.NaN;
            double xMinStart_m = double.NaN;
            double yMaxStart_m = double.NaN;
            width_px = -1;
            height_px = -1;
            //-------------
            bool firstRun = false;
            EBoundingBox commonBB = new EBoundingBox();
            foreach (IValueProvider provider in valueProviderList)
            {
                topLeftX_m = provider.GlobalBoundingBox.xmin * DBSurveyExporterHelper.CM2M;
                double remainder_m = topLeftX_m % cellSize_m;
                if (remainder_m > 0)
                    topLeftX_m = topLeftX_m - remainder_m;

                topLeftY_m = provider.GlobalBoundingBox.ymax * DBSurveyExporterHelper.CM2M;
                remainder_m = topLeftY_m % cellSize_m;
                if (remainder_m > 0)
                    topLeftY_m = topLeftY_m + (cellSize_m - remainder_m);
                if (!firstRun)
                {
                    xMinStart_m = topLeftX_m;
                    yMaxStart_m = topLeftY_m;
                    firstRun = true;
                }
                else
                {
                    xMinStart_m = Math.Min(xMinStart_m, topLeftX_m);
                    yMaxStart_m = Math.Max(yMaxStart_m, topLeftY_m);
                }
                commonBB.Add(provider.GlobalBoundingBox);
            }


            topLeftX_m = xMinStart_m;
            topLeftY_m = yMaxStart_m;
            if (!rasterModeIsPixel)
                topLeftX_m = topLeftX_m - 0.5 * cellSize_m;
            if (!rasterModeIsPixel)
                topLeftY_m = topLeftY_m + 0.5 * cellSize_m;
            topLeftX_m = Math.Round(topLeftX_m, DECIMALS);
            topLeftY_m = Math.Round(topLeftY_m, DECIMALS);
            // Width and height run from the snapped origin to the far edges of the union box, so
            // the raster reaches xmax and ymin.
            double width_m = firstRun
                ? commonBB.xmax * DBSurveyExporterHelper.CM2M - xMinStart_m
                : commonBB.dx * DBSurveyExporterHelper.CM2M;
            double remainder = width_m % cellSize_m;
            if (remainder > 0)
                width_m += (cellSize_m - remainder);

            double height_m = firstRun
                ? yMaxStart_m - commonBB.ymin * DBSurveyExporterHelper.CM2M
                : commonBB.dy * DBSurveyExporterHelper.CM2M;
            remainder = height_m % cellSize_m;
            if (remainder > 0)
                height_m += (cellSize_m - remainder);

            width_m = Math.Round(width_m, digits: DECIMALS);
            height_m = Math.Round(height_m, digits: DECIMALS);
            double pixel_m = cellSize_m;
            width_px = CalcPixelCounts(pixel_m, width_m, rasterModeIsGrid: !rasterModeIsPixel);
            height_px = CalcPixelCounts(pixel_m, height_m, rasterModeIsGrid: !rasterModeIsPixel);
        }

        /// <summary>
        /// Convert.ToInt32 rounds to nearest with banker's rounding, so a ratio of 2.5 gives 2.
        /// Grid mode adds one so both end corners are sampled: 6 m at 2 m cells gives 3 pixels, or
        /// 4 in grid mode.
        /// </summary>
        private static int CalcPixelCounts(double pixelSize_m, double rasterWidth_m, bool rasterModeIsGrid)
        {
            // The extra pixel is only applicable for grid mode where corners are centered
            int numPx = Convert.ToInt32(rasterWidth_m / pixelSize_m);
            if (rasterModeIsGrid)
                numPx += 1;
            return numPx;
        }
    }
}
