/*
 * Creates, hides and removes routes and lists the changeable ones. It raises events when a
 * changeable route is created and when the manager is removed. CreateNewRoute returns a Guid.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace NaviModel.MissionPlan.GeoFenceManagement
{
    public delegate void RouteManagerRemoved(IRouteManager routeManager);

    public interface IRouteManager
    {
        event ChangeableRouteCreated OnChangeableRouteCreated;

        event RouteManagerRemoved OnRouteManagerRemoved;

        Guid CreateNewRoute(string name, IList<EVector3D> newRoute, Guid ownerGuid);

        void MakeRouteInvisible(IRoute route);

        void RemoveRoute(IRoute route);

        IList<IChangeableRoute> GetChangeableRoutes();
    }
}
