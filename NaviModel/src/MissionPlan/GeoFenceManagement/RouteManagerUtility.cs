/*
 * Finds route managers and walks their selectable trees: the manager whose subtree holds a route,
 * the node or parent matching a guid, and every changeable route below a node. It also creates new
 * named 3D routes. Each tree search is recursive and depth first, checks the starting node before
 * its children and stops at the first match.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.Model;

namespace NaviModel.MissionPlan.GeoFenceManagement
{
    public static class RouteManagerUtility
    {
        /// <summary>
        /// Searches the runline manager before the mission plan manager. routeManager comes from an
        /// as-cast, so it is null when the manager holding the route is not an IRouteManager,
        /// although true is still returned.
        /// </summary>
        public static bool TryGetRouteManagerWithRoute(IRoute route, out IRouteManager routeManager)
        {
            routeManager = null;

            IList<ENMSelectable> routeManagers = RouteManagerNotifierUtility.GetAllRouteManagersAsSelectables();
            foreach (ENMSelectable selectable in routeManagers)
            {
                if (selectable == null)
                {
                    continue;
                }

                bool found = RouteManagerNotifierUtility.FindRouteAsChild(selectable, route);

                if (found)
                {
                    routeManager = selectable as IRouteManager;
                    return true;
                }
            }

            return false;
        }

        public static IList<IRouteManager> GetAllRouteManagers()
        {
            IList<IRouteManager> selectables = GetSelectableRouteManagers();
            IList<IRouteManager> otherManagers = GetOtherRouteManagers();

            // The selectable managers come first in the combined list.
            return selectables.Concat(otherManagers).ToList();
        }


        private static IList<IRouteManager> GetSelectableRouteManagers()
        {
            return GlobalSingleton.DataModel.getSelectables<IRouteManager>();
        }

        private static IList<IRouteManager> GetOtherRouteManagers()
        {
            return new List<IRouteManager>();
        }

        /// <summary>
        /// The route gets a fresh Id, so each call gives a distinct model Id; its type is set to
        /// None.
        /// </summary>
        public static Route3D CreateNewRoute(string name, IList<EVector3D> newRoute)
        {
            const double max3DLength = 2.0;
            Route3D route = new Route3D(newRoute, max3DLength)
            {
                m_type = EDigitizedLine.Types.None
            };

            route.EModel.Name = name;
            route.EModel.Id = Guid.NewGuid();

            return route;
        }

        /// <summary>
        /// Returns the node in parent's subtree, parent included, whose model Id equals the route's
        /// guid, or null when none matches.
        /// </summary>
        public static ENMSelectable ConvertRouteToSelectable(IRoute route, ENMSelectable parent)
        {
            bool found = FindRouteAsChild(parent, route, out ENMSelectable selectable);

            return found ? selectable : null;
        }

        /// <summary>
        /// selectable is assigned only on a match, so it stays null whenever false is returned.
        /// </summary>
        private static bool FindRouteAsChild(ENMSelectable parent, IRoute route, out ENMSelectable selectable)
        {
            selectable = null;
            if (parent == null)
            {
                return false;
            }

            if (parent.EModel.Id == route.GetGuid())
            {
                selectable = parent;
                return true;
            }
            if (parent.m_Children.Count == 0)
            {
                return false;
            }

            foreach (object child in parent.m_Children)
            {
                if (FindRouteAsChild((ENMSelectable)child, route, out selectable))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Pre-order walk that adds the manager itself and each descendant implementing
        /// IChangeableRoute, in tree order.
        /// </summary>
        public static IList<IChangeableRoute> GetChangeableRoutes(ENMSelectable manager)
        {
            IList<IChangeableRoute> changeableRoutes = new List<IChangeableRoute>();
            GetChangeableRoutes(manager, ref changeableRoutes);

            return changeableRoutes;
        }

        private static void GetChangeableRoutes(ENMSelectable selectable, ref IList<IChangeableRoute> changeableRoutes)
        {
            if (selectable == null)
            {
                return;
            }

            if (selectable is IChangeableRoute asChange)
            {
                changeableRoutes.Add(asChange);
            }

            if (selectable.m_Children.Count == 0)
            {
                return;
            }

            foreach (object child in selectable.m_Children)
            {
                GetChangeableRoutes((ENMSelectable)child, ref changeableRoutes);
            }
        }

        /// <summary>
        /// Returns the parent of the first node whose Id is childGuid. Null comes back both when
        /// nothing matches and when the match has no parent; if the starting node itself matches,
        /// its parent lies outside the searched tree.
        /// </summary>
        public static ENMSelectable GetParentWithChildGuid(ENMSelectable selectable, Guid childGuid)
        {
            bool found = GetParentWithChildGuid(selectable, childGuid, out ENMSelectable parent);
            return found ? parent : null;
        }

        private static bool GetParentWithChildGuid(ENMSelectable selectable, Guid childGuid, out ENMSelectable parent)
        {
            parent = null;
            if (selectable == null)
            {
                return false;
            }

            if (selectable.EModel.Id == childGuid)
            {
                parent = selectable.getParent<ENMSelectable>();
                return true;
            }
            if (selectable.m_Children.Count == 0)
            {
                return false;
            }

            foreach (object selectableChild in selectable.m_Children)
            {
                if (GetParentWithChildGuid((ENMSelectable)selectableChild, childGuid, out parent))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
