/*
 * Route that raises events carrying itself when it changes or is removed; ChangeableRouteCreated
 * announces a new one.
 */
using Alvetro.Common.MGeometry;
using System;

namespace NaviModel.MissionPlan.GeoFenceManagement
{
    public delegate void ChangeableRouteCreated(IChangeableRoute changeableRoute);

    public interface IChangeableRoute : IRoute
    {
        event EventHandler<IChangeableRoute> OnRouteChanged;

        event EventHandler<IChangeableRoute> OnRouteRemoved;
    }
}
