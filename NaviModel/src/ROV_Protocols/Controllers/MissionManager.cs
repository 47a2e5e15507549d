/*
 * Keeps a list of saved mission containers plus one current container, which is edited through a
 * builder, and turns each running task into a configured controller on the controller manager. The
 * executer raises start, pause, unpause and end events. On task start the manager swaps the
 * complex controller for one that matches the task type and pushes each active parameter to it
 * under a string key. A reachable controller's OnReached moves on to the next task, and mission
 * end installs station keeping. The handlers are attached in the constructor and detached in the
 * finalizer.
 */
using Alvetro.Utils;

using MissionDesigner;
using MissionDesigner.Missions;

using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.Controllers
{
    internal class MissionManager
    {
        /// <summary>
        /// Maps each mission's Name to a factory that builds a fresh instance. Each key comes from
        /// a throwaway instance, so Name must be set when the mission is constructed. Two types
        /// sharing a Name would make the initializer throw.
        /// </summary>
        public static Dictionary<string, Func<BaseMission>> AllMissionTypes = new Dictionary<string, Func<BaseMission>>
        {
            {new WaitMission().Name, () => new WaitMission()},
            {new WaypointMission().Name, () => new WaypointMission()},
            {new Waypoint3dMission().Name, () => new Waypoint3dMission()},
            {new OrbitMission().Name, () => new OrbitMission()},
        };
        /// <summary>
        /// Owns the complex controller that this class removes, installs and configures at every
        /// task start and at mission end.
        /// </summary>
        public DefaultControllerManager controllerManager;
        public List<MissionContainer> MissionContainers { get; }

        /// <summary>
        /// Has no field of its own: reads and writes go to the builder, so what the builder edits
        /// is what SaveMission stores and what the executer is given.
        /// </summary>
        public MissionContainer CurrentMissionContainer
        {
            get => MissionContainerBuilder.MissionContainer;
            set => MissionContainerBuilder.MissionContainer = value;
        }

        public BaseMissionExecuter MissionExecuter { get; }
        public IMissionContainerBuilder MissionContainerBuilder { get; }

        /// <summary>
        /// Initialize runs first so the handlers are attached before any mission can start.
        /// CreateMission then gives the builder a fresh container to edit.
        /// </summary>
        public MissionManager(DefaultControllerManager controllerManager)
        {
            MissionContainers = new List<MissionContainer>();
            MissionExecuter = new BaseMissionExecuter();
            MissionContainerBuilder = new BaseMissionContainerBuilder();
            this.controllerManager = controllerManager;

            Initialize();
            CreateMission();
        }

        /// <summary>
        /// Detaches the four executer handlers that Initialize attached.
        /// </summary>
        ~MissionManager()
        {
            Dispose();
        }

        /// <summary>
        /// Replaces the current container with a new one. The previous container survives only if
        /// SaveMission has already put it in MissionContainers.
        /// </summary>
        public void CreateMission()
        {
            MissionContainerBuilder.MissionContainer = new MissionContainer();
        }

        /// <summary>
        /// Upserts by GuidProperty. A saved container with the same Guid is replaced at its
        /// existing position; otherwise the current one is appended. Saving twice never creates a
        /// duplicate.
        /// </summary>
        public void SaveMission()
        {
            if (MissionContainers.Any(mc => mc.GuidProperty == CurrentMissionContainer.GuidProperty))
            {
                var index = MissionContainers.FindIndex(mc => mc.GuidProperty == CurrentMissionContainer.GuidProperty);
                MissionContainers[index] = CurrentMissionContainer;
            }
            else
            {
                MissionContainers.Add(CurrentMissionContainer);
            }
        }

        /// <summary>
        /// Removes every saved container whose Guid matches the current one, so an unsaved current
        /// container removes nothing. There is always a current container afterwards. For example,
        /// with saved [A, B, C] and current B, the list becomes [A, C] and current becomes C.
        /// </summary>
        public void DeleteMission()
        {
            MissionContainers.RemoveAll(mc => mc.GuidProperty == CurrentMissionContainer.GuidProperty);
            if (MissionContainers.Count == 0)
            {
                CreateMission();
            }
            else
            {
                MissionContainerBuilder.MissionContainer = MissionContainers.Last();
            }
        }

        public void ExportMission()
        {
            var missionPath = EUtil.GetDocumentsFolder();
            MissionContainerBuilder.ExportMission(missionPath);
        }

        public void ImportMission()
        {
            // The path returned by EFile.Exists for the documents folder is passed unchanged to
            // the builder.
            var missionPath = EFile.Exists(EUtil.GetDocumentsFolder(), true);

            MissionContainerBuilder.ImportMission(missionPath);
        }

        /// <summary>
        /// No bounds check is done here, so index 0 passes -1 to SwapTaskPosition. MoveMissionDown
        /// likewise passes the last index plus one.
        /// </summary>
        public void MoveMissionUp(int index)
        {
            MissionContainerBuilder.SwapTaskPosition(index, index - 1);
        }

        public void MoveMissionDown(int index)
        {
            MissionContainerBuilder.SwapTaskPosition(index, index + 1);
        }

        /// <summary>
        /// While the executer is active, this only toggles pause. Otherwise it hands the current
        /// container to the executer and starts it. The return value is the executer's own result.
        /// </summary>
        public bool ToggleStartPauseContinueMission()
        {
            if (MissionExecuter.IsActive()) return MissionExecuter.TogglePause();

            MissionExecuter.SetMissionContainer(CurrentMissionContainer);
            return MissionExecuter.StartMission();
        }

        public bool StopMission()
        {
            return MissionExecuter.StopMission();
        }

        /// <summary>
        /// Advances by asking for the active index plus one. Behaviour past the last task is left
        /// to StartTask.
        /// </summary>
        public bool NextTask()
        {
            return MissionExecuter.StartTask(MissionExecuter.GetActiveTaskIndex() + 1);
        }

        public bool StartTask(int index)
        {
            return MissionExecuter.StartTask(index);
        }

        /// <summary>
        /// Runs when the executer starts a task. If it is called off the UI thread, it re-posts
        /// itself through BeginInvoke on the main form and returns, so the body always runs on the
        /// UI thread.
        /// </summary>
        private void MissionExecuter_OnTaskStart(BaseMission mission)
        {
            if (GlobalSingleton.MF_InvokeRequired)
            {
                GlobalSingleton.MF.BeginInvoke(new UIMutationMethod(() => MissionExecuter_OnTaskStart(mission)));
                return;
            }

            // Removing first also detaches OnReached from the outgoing controller, so the previous
            // task cannot advance the mission.
            RemoveComplexController();

            // A mission of none of these types leaves no complex controller installed.
            switch (mission)
            {
                case WaitMission mis:
                    OnWaitMission(mis);
                    break;
                case WaypointMission mis:
                    OnGoToWaypointMission(mis);
                    break;
                case OrbitMission mis:
                    OnOrbitMission(mis);
                    break;
                case Waypoint3dMission mis:
                    OnWaypoint3dMission(mis);
                    break;
            }

            // Subscribes only after the new controller is installed and configured, so reaching
            // the target advances from this task.
            if (controllerManager.complexController is IReachableController reachableContr)
            {
                reachableContr.OnReached += OnReached;
            }
        }

        /// <summary>
        /// Replaces whatever task controller is left with a StationKeepingController.
        /// </summary>
        private void MissionExecuter_OnMissionEnd()
        {
            RemoveComplexController();
            controllerManager.AddComplexController<StationKeepingController>();
        }

        /// <summary>
        /// Pause and unpause share the key "pauseunpause": true pauses and false unpauses.
        /// </summary>
        private void MissionExecuter_OnTaskPause()
        {
            controllerManager.UpdateComplexController("pauseunpause", true);
        }

        private void MissionExecuter_OnTaskUnpause()
        {
            controllerManager.UpdateComplexController("pauseunpause", false);
        }

        /// <summary>
        /// Unsubscribes itself before advancing so the same controller cannot trigger a second
        /// advance. NextTask then raises a task start that installs the next controller.
        /// </summary>
        private void OnReached(object sender, EventArgs e)
        {
            if (controllerManager.complexController is IReachableController reachableController)
            {
                reachableController.OnReached -= OnReached;
            }

            NextTask();
        }

        /// <summary>
        /// Installs station keeping and passes the whole mission first. Each parameter is then sent
        /// only when its Active flag is set, so an inactive parameter leaves the controller's value
        /// unchanged.
        /// </summary>
        private void OnWaitMission(WaitMission mission)
        {
            controllerManager.AddComplexController<StationKeepingController>();
            controllerManager.UpdateComplexController(mission);

            if (mission.time.Active)
            {
                controllerManager.UpdateComplexController("waittime", mission.time.value);
            }

            if (mission.heading.Active)
            {
                controllerManager.UpdateComplexController("heading", mission.heading.value);
            }

            if (mission.roll.Active)
            {
                controllerManager.UpdateComplexController("roll", mission.roll.value);
            }

            if (mission.pitch.Active)
            {
                controllerManager.UpdateComplexController("pitch", mission.pitch.value);
            }

            if (mission.depth.Active)
            {
                controllerManager.UpdateComplexController("depth", mission.depth.value);
            }
        }

        /// <summary>
        /// Target and facing waypoints are matched by Label among the data model's selectable
        /// waypoints. The first match wins, and a label with no match is skipped silently. Velocity
        /// goes under "newvelocity" and adjustTarget under "correcttrajectory"; the orbit
        /// controller uses "velocity" instead.
        /// </summary>
        private void OnGoToWaypointMission(WaypointMission mission)
        {
            controllerManager.AddComplexController<WaypointController>();
            var selectableWaypoints = GlobalSingleton.DataModel.getSelectables<Waypoint>();

            if (mission.targetWaypoint.Active)
            {
                var targetWaypoint = selectableWaypoints.Where(waypoint => waypoint.Label == mission.targetWaypoint.value)
                                                        .FirstOrDefault();
                if (targetWaypoint != null)
                {
                    controllerManager.UpdateComplexController("targetwaypoint", targetWaypoint);
                }
            }

            if (mission.faceWaypoint.Active)
            {
                var faceWaypoint = selectableWaypoints.Where(waypoint => waypoint.Label == mission.faceWaypoint.value)
                                                       .FirstOrDefault();
                if (faceWaypoint != null)
                {
                    controllerManager.UpdateComplexController("lookatwaypoint", faceWaypoint);
                }
            }

            if (mission.heading.Active)
            {
                controllerManager.UpdateComplexController("heading", mission.heading.value);
            }

            if (mission.pitch.Active)
            {
                controllerManager.UpdateComplexController("pitch",mission.pitch.value);
            }

            if (mission.velocity.Active)
            {
                controllerManager.UpdateComplexController("newvelocity", mission.velocity.value);
            }

            if (mission.tolerance.Active)
            {
                controllerManager.UpdateComplexController("tolerance", mission.tolerance.value);
            }

            if (mission.adjustTarget.Active)
            {
                controllerManager.UpdateComplexController("correcttrajectory", mission.adjustTarget.value);
            }
        }

        /// <summary>
        /// Configures AngleBasedOrbitController. The clockwise flag is sent under the key
        /// "direction", and the other active parameters are sent under their lower-case names.
        /// </summary>
        private void OnOrbitMission(OrbitMission mission)
        {
            controllerManager.AddComplexController<AngleBasedOrbitController>();
            var selectableWaypoints = GlobalSingleton.DataModel.getSelectables<Waypoint>();

            if (mission.targetWaypoint.Active)
            {
                var targetWaypoint = selectableWaypoints.Where(waypoint => waypoint.Label == mission.targetWaypoint.value)
                                                        .FirstOrDefault();
                if (targetWaypoint != null)
                {
                    controllerManager.UpdateComplexController("targetwaypoint", targetWaypoint);
                }
            }

            if (mission.radius.Active)
            {
                controllerManager.UpdateComplexController("radius", mission.radius.value);
            }

            if (mission.depth.Active)
            {
                controllerManager.UpdateComplexController("depth", mission.depth.value);
            }

            if (mission.velocity.Active)
            {
                controllerManager.UpdateComplexController("velocity", mission.velocity.value);
            }

            if (mission.clockwise.Active)
            {
                controllerManager.UpdateComplexController("direction", mission.clockwise.value);
            }

            if (mission.coveragePercent.Active)
            {
                controllerManager.UpdateComplexController("coveragepercent", mission.coveragePercent.value);
            }

            if (mission.laps.Active)
            {
                controllerManager.UpdateComplexController("laps", mission.laps.value);
            }
        }

        /// <summary>
        /// Uses the same keys and label lookup as OnGoToWaypointMission, but installs a
        /// Waypoint3dController.
        /// </summary>
        private void OnWaypoint3dMission(Waypoint3dMission mission)
        {
            controllerManager.AddComplexController<Waypoint3dController>();
            var selectableWaypoints = GlobalSingleton.DataModel.getSelectables<Waypoint>();

            if (mission.targetWaypoint.Active)
            {
                var targetWaypoint = selectableWaypoints.Where(waypoint => waypoint.Label == mission.targetWaypoint.value)
                                                        .FirstOrDefault();
                if (targetWaypoint != null)
                {
                    controllerManager.UpdateComplexController("targetwaypoint", targetWaypoint);
                }
            }

            if (mission.faceWaypoint.Active)
            {
                var faceWaypoint = selectableWaypoints.Where(waypoint => waypoint.Label == mission.faceWaypoint.value)
                                                        .FirstOrDefault();
                if (faceWaypoint != null)
                {
                    controllerManager.UpdateComplexController("lookatwaypoint", faceWaypoint);
                }
            }

            if (mission.heading.Active)
            {
                controllerManager.UpdateComplexController("heading", mission.heading.value);
            }

            if (mission.pitch.Active)
            {
                controllerManager.UpdateComplexController("pitch", mission.pitch.value);
            }

            if (mission.velocity.Active)
            {
                controllerManager.UpdateComplexController("newvelocity", mission.velocity.value);
            }

            if (mission.tolerance.Active)
            {
                controllerManager.UpdateComplexController("tolerance", mission.tolerance.value);
            }

            if (mission.adjustTarget.Active)
            {
                controllerManager.UpdateComplexController("correcttrajectory", mission.adjustTarget.value);
            }
        }

        /// <summary>
        /// Attaches the executer events that drive controller changes; Dispose detaches the same
        /// four.
        /// </summary>
        private void Initialize()
        {
            MissionExecuter.OnMissionEnd += MissionExecuter_OnMissionEnd;
            MissionExecuter.OnTaskStart += MissionExecuter_OnTaskStart;
            MissionExecuter.OnTaskPause += MissionExecuter_OnTaskPause;
            MissionExecuter.OnTaskUnpause += MissionExecuter_OnTaskUnpause;
        }

        private void Dispose()
        {
            MissionExecuter.OnMissionEnd -= MissionExecuter_OnMissionEnd;
            MissionExecuter.OnTaskStart -= MissionExecuter_OnTaskStart;
            MissionExecuter.OnTaskPause -= MissionExecuter_OnTaskPause;
            MissionExecuter.OnTaskUnpause -= MissionExecuter_OnTaskUnpause;
        }

        /// <summary>
        /// Detaches OnReached before removal so the removed controller no longer calls back into
        /// this manager.
        /// </summary>
        private void RemoveComplexController()
        {
            if (controllerManager.complexController is IReachableController reachableContr)
            {
                reachableContr.OnReached -= OnReached;
            }
            controllerManager.RemoveComplexController();
        }

        /// <summary>
        /// Parameterless delegate that lets MissionExecuter_OnTaskStart be re-posted through
        /// BeginInvoke.
        /// </summary>
        private delegate void UIMutationMethod();
    }
}
