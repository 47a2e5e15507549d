/*
 * Filters a list of records down to those lying inside a 2D polygon. It bounds all the points
 * first and asks the polygon for a clip code: a box wholly inside gives back the caller's own
 * list, one wholly outside gives the shared empty list, and only a partial overlap tests each
 * point in turn.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.BasicStructure.Helpers
{
    public class PolygonFilter : PointFilter
    {
        private EPolygon2D polygon;
        /// <summary>
        /// Static, so every instance returns this same list object whenever the whole box falls
        /// outside the polygon.
        /// </summary>
        private static List<DatabaseRecord> emptylist = new List<DatabaseRecord>();

        public PolygonFilter(EPolygon2D polygon)
        {
            this.polygon = polygon;
        }

        public override List<DatabaseRecord> selectBeams(List<DatabaseRecord> pts)
        {
            // Point box is built in metres and scaled to centimetres to match the polygon.
            var bb = calculateBoundingBox(pts);
            var cc = polygon.calculateClipCode(bb);
            if (cc == EPolygon2D.ClipCodes.BoxInsidePolygon)
                return pts;
            if (cc == EPolygon2D.ClipCodes.BoxOusidePolygon)
                return emptylist;

            // Only reached on partial overlap; a new list keeps the passing points in their input
            // order.
            var selection = new List<DatabaseRecord>();
            foreach (var item in pts)
            {
                // Per-point test uses centimetre coordinates, matching the scaled box.
                if (polygon.Contains(item.E_cm, item.N_cm))
                    selection.Add(item);
            }
            return selection;
        }

        private static EBoundingBox calculateBoundingBox(List<DatabaseRecord> pts)
        {
            var bb = new EBoundingBox();
            foreach (var pt in pts)
                bb.AddXY(pt.X, pt.Y);
            bb.Scale(100.0); //m -> cm
            return bb;
        }
    }
}
