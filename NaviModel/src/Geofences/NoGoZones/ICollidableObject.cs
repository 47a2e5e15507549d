/*
 * Geometry that tests whether a point lies inside it, optionally counting the edge, and finds
 * where a segment crosses it.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace NaviModel.GeoFences.NoGoZones
{
    public interface ICollidableObject
    {
        bool IsPointInside(EVector3D point);
        bool IsPointInside(EVector3D point, bool includeEdge);
        IList<EVector3D> FindIntersectionPoints(EVector3D segmentStartPoint, EVector3D segmentEndPoint);
    }

}
