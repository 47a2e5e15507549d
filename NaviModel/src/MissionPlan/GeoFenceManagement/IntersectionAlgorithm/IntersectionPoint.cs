/*
 * A point that copies the coordinates of a computed intersection and keeps the start and end of
 * the segment it lies on, so callers can tell which segment produced it.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace NaviModel.MissionPlan.GeoFenceManagement.IntersectionAlgorithm
{
    public class IntersectionPoint : EVector3D
    {
        private IList<EVector3D> segmentContainingThePoint = new List<EVector3D>();

        public IntersectionPoint(EVector3D intersectionPoint, EVector3D segmentStart, EVector3D segmentEnd)
        {
            x = intersectionPoint.x;
            y = intersectionPoint.y;
            z = intersectionPoint.z;
            segmentContainingThePoint.Add(segmentStart);
            segmentContainingThePoint.Add(segmentEnd);
        }

        public IList<EVector3D> GetSegmentContainingThePoint()
        {
            return segmentContainingThePoint;
        }
    }
}
