/*
 * Describes a finite line segment as a center, a unit direction and two signed distances along
 * that direction. The end points and the length are derived on each read. FromLineAndPoints builds
 * a segment from a line and a set of points, using the first and last point in order along the
 * direction.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel.Lidar
{
    public class LineSegment
    {
        public EVector3D CenterPoint_m;
        public double StartDistante_m;
        public double EndDistance_m;
        public EVector3D Direction
        {
            get => direction;
            // Each assignment is normalized, including the one in the constructor. For example, a
            // direction of (2,0,0) is stored as (1,0,0).
            set => direction = value.normalize();
        }

        private EVector3D direction;

        /// <summary>
        /// With center (0,0,0), direction (1,0,0), start -1 and end 3, the segment runs from
        /// (-1,0,0) to (3,0,0), and Length_m is 4.
        /// </summary>
        public EVector3D StartPoint_m => CenterPoint_m + (direction * StartDistante_m);
        public EVector3D EndPoint_m => CenterPoint_m + (direction * EndDistance_m);
        public double Length_m => EndDistance_m - StartDistante_m;

        public LineSegment(EVector3D center_m, EVector3D direction, double startDistante_m, double endDistance_m)
        {
            CenterPoint_m = center_m;
            Direction = direction;
            StartDistante_m = startDistante_m;
            EndDistance_m = endDistance_m;
        }

        public static LineSegment FromLineAndPoints(EVector3D center_m, EVector3D direction,
            List<EVector3D> pointsOnLine)
        {
            // Returns null when an input is null, when the direction has zero length, or when
            // there are fewer than two points.
            if (center_m == null || direction == null || direction.Length == 0 || pointsOnLine == null ||
                pointsOnLine.Count < 2)
            {
                return null;
            }

            direction = direction.normalize();
            // Points are projected onto the line and ordered by their position along the direction,
            // and the first and last define the ends.
            var sortetPoints =
                pointsOnLine
                    .Select(p => p + Geometry.LineProjection(center_m, direction, p))
                    .OrderBy(p => (p - center_m) * direction);
            // Start is the negated distance of the first sorted point from the center, and end is
            // the distance of the last. For example, sorted points 2 and 5 units from the center,
            // before and after it along the direction, give start -2 and end 5, a length of 7.
            var start = -(sortetPoints.First() - center_m).Length;
            var end = (sortetPoints.Last() - center_m).Length;
            return new LineSegment(center_m, direction, start, end);
        }
    }
}
