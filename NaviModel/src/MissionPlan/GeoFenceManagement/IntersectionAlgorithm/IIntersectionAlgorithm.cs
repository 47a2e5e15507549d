/*
 * Computes stateful polylines from collidable objects and a route, given either as an IRoute or as
 * raw points. The results can report whether they begin or end the route, or are irresolvable.
 */
using Alvetro.Common.MGeometry;
using NaviModel.GeoFences.NoGoZones;
using System.Collections.Generic;

namespace NaviModel.MissionPlan.GeoFenceManagement.IntersectionAlgorithm
{
    public interface IIntersectionAlgorithm
    {
        IList<IStatefulPolyline> CalculateStatefulPolylines(
            IList<ICollidableObject> collidables, 
            IRoute route);

        IList<IStatefulPolyline> CalculateStatefulPolylines(
            IList<ICollidableObject> collidables,
            IList<EVector3D> routePoints);
    }
}
