/*
 * Holds one lazily created object that passes route manager creation and completion notices on to
 * the handlers subscribed to its two events.
 */
using System.Windows.Forms;

namespace NaviModel.MissionPlan.GeoFenceManagement
{
    class RouteManagerManager : ENMSelectable, IRouteManagerCreationNotifier
    {
        private static RouteManagerManager instance;
        public static RouteManagerManager Instance
        {
            get
            {
                // Built on first access and reused afterwards, so every caller shares the same
                // subscribers.
                if (instance == null)
                {
                    instance = new RouteManagerManager();
                }
                return instance;
            }
        }

        public void RouteManagerCreated(IRouteManager manager)
        {
            // Does nothing if no handler is subscribed.
            OnRouteManagerCreated?.Invoke(manager);
        }

        public void RouteManagerDone()
        {
            OnRouteManagerDone?.Invoke();
        }

        public event RouteManagerCreated OnRouteManagerCreated;
        public event RouteManagerDone OnRouteManagerDone;
    }
}
