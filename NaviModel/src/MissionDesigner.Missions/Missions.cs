/*
 * Defines the kinds of mission task. Each task's constructor creates its settings through Required
 * or Optional, which put each setting in one of the two lists and hand it back. The task then
 * keeps it in a readonly field so code can reach it directly, while the lists serve generic code
 * such as export and import. Settings enter the lists in constructor order, and import finds them
 * by Name, so names must be unique within a task.
 */
using System.Collections.Generic;
using MissionDesigner.MissionProperties;

namespace MissionDesigner.Missions
{
    /// <summary>
    /// A task of a mission: its settings, split into those the task needs and those it may use.
    /// </summary>
    public abstract class BaseMission
    {
        public abstract string Name { get; }
        public List<IMissionProperty> RequiredProperties { get; } = new List<IMissionProperty>();
        public List<IMissionProperty> OptionalProperties { get; } = new List<IMissionProperty>();

        protected T Required<T>(T property) where T : IMissionProperty
        {
            // Required settings are switched active here, whatever active flag their constructor
            // was given.
            property.Active = true;
            RequiredProperties.Add(property);
            // Returning the same instance lets a constructor store one object in both its field
            // and the list; in WaitMission, time and RequiredProperties[0] are the same object.
            return property;
        }

        protected T Optional<T>(T property) where T : IMissionProperty
        {
            // Active is left as the setting's constructor set it, and every call shown uses the
            // default false. OrbitMission's Clockwise therefore has the value true but starts
            // inactive.
            OptionalProperties.Add(property);
            return property;
        }
    }

    /// <summary>Holds the vehicle's place for a time, optionally at a given attitude and depth.</summary>
    public class WaitMission : BaseMission
    {
        public override string Name => "Wait";
        public readonly DoubleProperty time, heading, roll, pitch, depth;

        public WaitMission()
        {
            // The only required setting of a wait is its time, which starts at 10 and is always
            // active.
            time = Required(new DoubleProperty("Time (s)", 10));
            heading = Optional(new DoubleProperty("Heading (deg)"));
            roll = Optional(new DoubleProperty("Roll (deg)"));
            pitch = Optional(new DoubleProperty("Pitch (deg)"));
            depth = Optional(new DoubleProperty("Depth (m)"));
        }
    }

    /// <summary>Goes to a waypoint.</summary>
    public class WaypointMission : BaseMission
    {
        /// <summary>
        /// Name is display text; export identifies a task by its type's FullName, not by this.
        /// </summary>
        public override string Name => "Go To Waypoint";
        public readonly WaypointProperty targetWaypoint, faceWaypoint;
        public readonly DoubleProperty heading, pitch, velocity, tolerance;
        public readonly BoolProperty adjustTarget;

        public WaypointMission()
        {
            targetWaypoint = Required(new WaypointProperty("Target waypoint"));
            faceWaypoint = Optional(new WaypointProperty("Face waypoint"));
            heading = Optional(new DoubleProperty("Heading (deg)"));
            pitch = Optional(new DoubleProperty("Pitch (deg)"));
            // Velocity starts at 0.2 and tolerance at 0.5, and both stay inactive until switched
            // on.
            velocity = Optional(new DoubleProperty("Velocity (m/s)", 0.2));
            tolerance = Optional(new DoubleProperty("Tolerance (m)", 0.5));
            adjustTarget = Optional(new BoolProperty("Correct trajectory"));
        }
    }

    /// <summary>Goes to a waypoint in three dimensions (its depth too).</summary>
    public class Waypoint3dMission : BaseMission
    {
        /// <summary>
        /// Has the same settings and defaults as WaypointMission and differs only in its type and
        /// Name, and export records the type.
        /// </summary>
        public override string Name => "Go To Waypoint 3D";
        public readonly WaypointProperty targetWaypoint, faceWaypoint;
        public readonly DoubleProperty heading, pitch, velocity, tolerance;
        public readonly BoolProperty adjustTarget;

        public Waypoint3dMission()
        {
            targetWaypoint = Required(new WaypointProperty("Target waypoint"));
            faceWaypoint = Optional(new WaypointProperty("Face waypoint"));
            heading = Optional(new DoubleProperty("Heading (deg)"));
            pitch = Optional(new DoubleProperty("Pitch (deg)"));
            velocity = Optional(new DoubleProperty("Velocity (m/s)", 0.2));
            tolerance = Optional(new DoubleProperty("Tolerance (m)", 0.5));
            adjustTarget = Optional(new BoolProperty("Correct trajectory"));
        }
    }

    /// <summary>Circles a waypoint.</summary>
    public class OrbitMission : BaseMission
    {
        public override string Name => "Orbit";
        public readonly WaypointProperty targetWaypoint;
        public readonly DoubleProperty radius, depth, velocity, coveragePercent;
        public readonly BoolProperty clockwise;
        public readonly IntProperty laps;

        public OrbitMission()
        {
            targetWaypoint = Required(new WaypointProperty("Target waypoint"));
            // The radius is a second required setting, so an orbit always uses a target and a
            // radius of 2 unless it is edited.
            radius = Required(new DoubleProperty("Radius (m)", 2));
            depth = Optional(new DoubleProperty("Depth (m)"));
            velocity = Optional(new DoubleProperty("Velocity (m/s)", 0.2));
            clockwise = Optional(new BoolProperty("Clockwise", true));
            // Coverage starts at 100 and laps at 1, both inactive.
            coveragePercent = Optional(new DoubleProperty("Coverage (%)", 100));
            laps = Optional(new IntProperty("Laps", 1));
        }
    }
}
