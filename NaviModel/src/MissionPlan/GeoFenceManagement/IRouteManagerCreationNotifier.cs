/*
 * Announces a newly created route manager, and signals without arguments when route manager
 * creation is done.
 */
namespace NaviModel.MissionPlan.GeoFenceManagement
{
    public delegate void RouteManagerCreated(IRouteManager routeManager);
    public delegate void RouteManagerDone();

    public interface IRouteManagerCreationNotifier
    {
        event RouteManagerCreated OnRouteManagerCreated;

        event RouteManagerDone OnRouteManagerDone;
    }
}
