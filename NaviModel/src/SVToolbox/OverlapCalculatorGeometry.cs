/*
 * Computes the overlap of two items with the library's own polygon intersection. It returns every
 * intersection ring, each closed, plus one midpoint taken over all of them.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel.SVToolbox
{
    public class OverlapCalculatorGeometry : IOverlapCalculator
    {
        public bool ItemsAreOverlapping(Alvetro.SVToolbox.IOverlapItem blockA, Alvetro.SVToolbox.IOverlapItem blockB, out List<List<EVector2D>> intersectionList, out EVector2D centroid) {
            EPolygon2D polygonA = blockA.OutlineAsPolygon;
            EPolygon2D polygonB = blockB.OutlineAsPolygon;
            intersectionList = Geometry.polygonIntersection(polygonA.getPoints(true), polygonB.getPoints(true));
            foreach (var intersection in intersectionList) {
                if (!intersection.First().Equals(intersection.Last())) {
                    // Appends the first point when the last point differs, so each ring ends where
                    // it starts.
                    intersection.Add(intersection.First());
                }
            }
            centroid = new EVector2D(new EPolygon2D(intersectionList).GetMidPoint());
            // An empty list means the items do not overlap.
            return (intersectionList.Count > 0);
        }
    }
}
