/*
 * A selectable node that serves as a route manager: it builds routes, files them under the runline
 * manager, hides or removes them, and reports creation and removal through its events and the
 * RouteManagerManager singleton. The static StartSaberToothMissionControl either makes an existing
 * plan view visible or adds a SaberToothMissionManager child and an OceanBottomNode plan view.
 * OnAdded registers the plan with RouteManagerManager, and OnRemoved reports back to it only on
 * manual removal. In test builds or during robot playback, extra actions log or add vehicles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.GeoFenceManagement;
using NaviModel.MissionPlan.SaberToothMissionPlan;
using NaviModel.ProjectTree;
using NaviModel.WPF;

namespace NaviModel.MissionPlan
{
    public class MissionPlan : ENMSelectable, IRouteManager
    {
        public EventHandler<Grid3D> OnNewGrid3DCreated;
        public event ChangeableRouteCreated OnChangeableRouteCreated;
        public event RouteManagerRemoved OnRouteManagerRemoved;

        /// <summary>
        /// Just one SaberTooth MissionControl can be created
        /// </summary>
        public static void StartSaberToothMissionControl()
        {
            // Without the MissionPlanner program feature the method returns before any manager or
            // view is looked up or created.
            if (!NaviModel.DataModel.CheckProgramFeature(true, NaviModel.DataModel.programFeatures.MissionPlanner, null))
                return;
            // The false flag only looks for an existing manager; if none is found, the else branch
            // asks again with true.
            var missionPlan = GlobalSingleton.DataModel.GetManager<MissionPlan>(false);
            if (missionPlan != null)
            {
                // The return inside the loop means only the first plan view found is made visible
                // before the method ends; if the plan exists but no such view does, execution
                // continues and adds another SaberTooth manager and view.
                foreach (var missionControlView in GlobalSingleton.DataModel
                    .GetViews().getChildsOfType(typeof(OceanBottomNodeTreeViewViewNode)))
                {
                    missionControlView.m_bVisible = true;
                    return;
                }
            }
            else
                missionPlan = GlobalSingleton.DataModel.GetManager<MissionPlan>(true);

            var saberToothMissionManager = new SaberToothMissionManager();
            missionPlan.AddChild(saberToothMissionManager);

            var ovNode = new OceanBottomNodeTreeViewViewNode(missionPlan);
            ovNode.EModel.Name = "Mission Plan";
            GlobalSingleton.DataModel.GetViews().AddChild(ovNode);
            // The number of plan views is logged only in a test build or while a robot test is
            // playing.
            if (IsDebugOrRobotTest())
            {
                var viewCount = GlobalSingleton.DataModel.GetViews().GetChildren<TreeViewViewNodeBase>().Count;
                GlobalSingleton.LogMessage(String.Format("Mission Plans in views: {0}", viewCount));
            }
        }

        public override void OnAdded()
        {
            base.OnAdded();
            // Registers this plan with the RouteManagerManager singleton once it is added;
            // OnRemoved calls RouteManagerDone on manual removal.
            RouteManagerManager.Instance.RouteManagerCreated(this);
        }

        public void NewChangeableRouteCreated(IChangeableRoute uniqueRoute)
        {
            if (OnChangeableRouteCreated != null)
                OnChangeableRouteCreated(uniqueRoute);
        }

        private ENMSelectable GetParentWithGuid(Guid parentGuid)
        {
            return RouteManagerUtility.GetParentWithChildGuid(this, parentGuid);
        }

        private void AddRouteToTree(Route3D route)
        {
            // Even with the true flag the result is checked; when there is no runline manager, the
            // route is left out of the tree.
            var runlineManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            if (runlineManager == null)
                return;

            runlineManager.AddChild(route);
        }

        public Guid CreateNewRoute(string name, IList<EVector3D> newRoute, Guid ownerGuid)
        {
            var route = RouteManagerUtility.CreateNewRoute(name, newRoute);
            // The route's Id is replaced by the caller's ownerGuid before it is added and
            // announced, so subscribers see that Guid and the method always returns ownerGuid.
            route.EModel.Id = ownerGuid;
            AddRouteToTree(route);
            NewChangeableRouteCreated(route);
            return route.EModel.Id;
        }

        public IList<IChangeableRoute> GetChangeableRoutes()
        {
            return RouteManagerUtility.GetChangeableRoutes(this);
        }

        public void MakeRouteInvisible(IRoute route)
        {
            var routeNode = RouteManagerUtility.ConvertRouteToSelectable(route, this);
            // A route this plan cannot map to a node is ignored.
            if (routeNode == null)
                return;
            routeNode.m_bVisible = false;
        }

        public void RemoveRoute(IRoute route)
        {
            var routeNode = RouteManagerUtility.ConvertRouteToSelectable(route, this);
            if (routeNode == null)
                return;

            // The node is removed from whichever node holds a child with the route's Guid; if no
            // parent is found, nothing changes.
            var routeNodeParent = RouteManagerUtility.GetParentWithChildGuid(this, route.GetGuid());
            if (routeNodeParent == null)
                return;

            routeNodeParent.RemoveChild(routeNode, RemoveEvents.Silent);
        }

        public override void GetActions(ActionCollection actionCollection)
        {
            base.GetActions(actionCollection);
            if (IsDebugOrRobotTest())
            {
                // These test actions are added only when IsDebugOrRobotTest holds at the time the
                // action list is built.
                actionCollection.Add("Add vehicle in view", AddVehicleInView_Robot);
                actionCollection.Add("Print vehicles in Log", PrintVehiclesInView_Robot);
            }
        }

        private void AddVehicleInView_Robot()
        {
            var views = GlobalSingleton.DataModel.GetViews().GetChild<TreeViewViewNodeBase>(false);
            if (views == null) return;
            // Only the first manager group of the first TreeViewViewNodeBase view is used, and it
            // must be a RovGroupViewModel for the add command to run.
            var viewManagerGroup = views.ManagerGroup.First();

            var vehicleGroup = viewManagerGroup as RovGroupViewModel;
            if (vehicleGroup != null)
                vehicleGroup.addRovCommand.Execute(null);
        }

        private void PrintVehiclesInView_Robot()
        {
            // Logs the count and Label of every ENMSelectable child of this plan, then does the
            // same for the Rovs of the first view's vehicle group.
            var vehiclesInProjectTree = GetChildren<ENMSelectable>();
            GlobalSingleton.LogMessage(
                String.Format("Vehicles in project tree: {0}", vehiclesInProjectTree.Count()));
            foreach (var v in vehiclesInProjectTree)
            {
                GlobalSingleton.LogMessage(
                    "Vehicle name in project tree: " + v.Label);
            }

            var views = GlobalSingleton.DataModel.GetViews().GetChild<TreeViewViewNodeBase>(false);
            if (views == null) return;
            var viewManagerGroup = views.ManagerGroup.First();

            var vehicleGroup = viewManagerGroup as RovGroupViewModel;
            if (vehicleGroup != null)
            {
                var vehiclesInGroup = vehicleGroup.Rovs.ToList();
                GlobalSingleton.LogMessage(
                    String.Format("Vehicles in view: {0}", vehiclesInGroup.Count()));
                foreach (var v in vehiclesInGroup)
                {
                    GlobalSingleton.LogMessage(
                        "Vehicle name in view: " + v.Label);
                }
            }
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            // Removal listeners are notified in every mode, but RouteManagerDone runs only when
            // the mode is Manual.
            OnRouteManagerRemoved?.Invoke(this);
            if (mode == RemoveEvents.Manual)
                RouteManagerManager.Instance.RouteManagerDone();
        }

        private static bool IsDebugOrRobotTest()
        {
            // True in a test version build or while TestRobotForm is playing.
            return NaviModel.DataModel.IsTestVersion() || TestRobotForm.playing;
        }
    }
}
