/*
 * Collects the runline and mission plan managers that exist, and searches a selectable tree depth
 * first for a node whose model Id equals a route's guid.
 */
using System.Collections.Generic;

namespace NaviModel.MissionPlan.GeoFenceManagement
{
    internal static class RouteManagerNotifierUtility
    {
        public static IList<ENMSelectable> GetAllRouteManagersAsSelectables()
        {
            IList<ENMSelectable> routeManagers = new List<ENMSelectable>();

            // Either manager may be absent, so the list can hold zero, one or two entries.
            NaviModel.ProjectTree.RunlineManager runlineManager = GlobalSingleton.DataModel.GetManager<NaviModel.ProjectTree.RunlineManager>(false);
            if (runlineManager != null)
            {
                routeManagers.Add(runlineManager);
            }

            MissionPlan missionPlanManager = GlobalSingleton.DataModel.GetManager<MissionPlan>(false);
            if (missionPlanManager != null)
            {
                routeManagers.Add(missionPlanManager);
            }

            return routeManagers;
        }

        /// <summary>
        /// The starting node is checked first, then the children in order, and the first match
        /// returns true; if no branch matches, the result is false.
        /// </summary>
        public static bool FindRouteAsChild(ENMSelectable selectable, IRoute route)
        {
            if (selectable == null)
            {
                return false;
            }

            if (selectable.EModel.Id == route.GetGuid())
            {
                return true;
            }
            if (selectable.m_Children.Count == 0)
            {
                return false;
            }

            foreach (object child in selectable.m_Children)
            {
                if (FindRouteAsChild((ENMSelectable)child, route))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
