using System;
using System.Globalization;
using System.IO;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.Utils;

namespace Alvetro.Common.Utils
{
    /// <summary>
    /// Writes the world file (six lines: x step of a pixel column, y step of a pixel column, x step
    /// of a pixel row, y step of a pixel row, easting and northing of the upper left pixel centre)
    /// beside an image, in the XY unit of the unit scheme (the global one by default), as
    /// NMGeoTif.readWorldReference reads it back. The file name follows the image: "a.tif" gives
    /// "a.tfw", "a.png" gives "a.pgw", "a.jpg" gives "a.jgw". With a geodesy the image also gets
    /// its ".prj".
    /// </summary>
    public class WorldFileWriter
    {
        private readonly UnitScheme us;
        private readonly SimpleGeodesy geodesy;

        public WorldFileWriter() : this(null, null)
        {
        }

        public WorldFileWriter(UnitScheme us, SimpleGeodesy geodesy)
        {
            this.us = us;
            this.geodesy = geodesy;
        }

        /// <summary>
        /// Writes the world file of an image of w x h pixels whose centre is at center_m, whose
        /// x axis points angle_deg counter-clockwise from east and whose pixels are cellsize_cm wide.
        /// </summary>
        public bool writeWorldFile(string imageFile, EVector2D center_m, double angle_deg, double cellsize_cm, int w, int h)
        {
            double s = cellsize_cm * 0.01;
            double a = angle_deg * Math.PI / 180.0;
            EVector2D xStep = new EVector2D(s * Math.Cos(a), s * Math.Sin(a));
            // image rows run downwards: the x axis turned 90 degrees clockwise
            EVector2D yStep = new EVector2D(s * Math.Sin(a), -s * Math.Cos(a));
            EVector2D origin = new EVector2D(
                center_m.x - xStep.x * (w / 2.0 - 0.5) - yStep.x * (h / 2.0 - 0.5),
                center_m.y - xStep.y * (w / 2.0 - 0.5) - yStep.y * (h / 2.0 - 0.5));
            return writeWorldFile(imageFile, xStep, yStep, origin);
        }

        /// <summary>
        /// Writes the six world file terms given in metres: the step of one pixel along a row
        /// (xStep), along a column (yStep) and the upper left pixel centre (origin).
        /// </summary>
        public bool writeWorldFile(string imageFile, EVector2D xStep, EVector2D yStep, EVector2D origin)
        {
            string wfn = worldFileName(imageFile);
            if (wfn == null) return false;
            UnitScheme scheme = us ?? GlobalUnitScheme.instance;
            double[] terms = { xStep.x, xStep.y, yStep.x, yStep.y, origin.x, origin.y };
            try
            {
                File.WriteAllLines(wfn, Array.ConvertAll(terms, d => scheme.GetXYValue(d).ToString("R", CultureInfo.InvariantCulture)));
                if (geodesy != null)
                    File.WriteAllText(Path.ChangeExtension(imageFile, ".prj"), geodesy.ToPrj());
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        private static string worldFileName(string imageFile)
        {
            if (string.IsNullOrEmpty(imageFile) || imageFile.Length < 2) return null;
            return imageFile.Substring(0, imageFile.Length - 2) + imageFile[imageFile.Length - 1] + "w";
        }
    }
}
