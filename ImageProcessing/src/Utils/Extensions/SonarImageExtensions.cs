using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace ImageProcessing.Utils.Extensions
{
    /// <summary>
    /// Pixel to world conversion for a forward-looking sonar image: rows are range lines and
    /// columns beams, the image scaled to imageWidth pixels across; bearings are clockwise from
    /// the sonar's forward (y) axis.
    /// </summary>
    public static class SonarImageExtensions
    {
        /// <summary>Range (m) of the pixel's row: row * (beams / imageWidth) * range / lines.</summary>
        public static double ComputeDistance(this EVector2D pt, uint lines, uint beams, double range, int imageWidth)
        {
            return pt.y * ((double)beams / imageWidth) * range / lines;
        }

        /// <summary>Bearing (radians) of the beam under the pixel's column.</summary>
        public static double GetAngle(this EVector2D pt, float[] beamBearingDeg, int imageWidth)
        {
            int beam = (int)(pt.x * beamBearingDeg.Length / imageWidth);
            beam = Math.Max(0, Math.Min(beamBearingDeg.Length - 1, beam));
            return beamBearingDeg[beam] * Math.PI / 180.0;
        }

        /// <summary>Range and bearing to sonar x (starboard) and y (forward).</summary>
        public static EVector2D Polar2Cartesian(this double magnitude, double angle)
        {
            return new EVector2D(magnitude * Math.Sin(angle), magnitude * Math.Cos(angle));
        }

        public static IEnumerable<EVector3D> ConvertTo3D(this IEnumerable<EVector2D> v)
        {
            return v.Select(p => new EVector3D(p.x, p.y, 0));
        }
    }
}
