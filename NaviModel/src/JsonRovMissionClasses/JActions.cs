using System.Collections.Generic;

namespace JsonRovMissionClasses
{
    // The ActionList mission format (ActionFormat writes it, JsonUtil reads it back): field names are the
    // JSON names; JsonUtil turns the "$type" entries of these classes into "type": "<name without J>".

    /// <summary>A mission as a list of actions, in the geodesy (UTM zone) its positions use.</summary>
    public class JActionList
    {
        public string mission_id;
        public string geodesy;
        public List<JAction> actions = new List<JAction>();
    }

    /// <summary>One action of an action list.</summary>
    public abstract class JAction
    {
    }

    /// <summary>Action that hands the vehicle a new list of behaviours.</summary>
    public class JNewBehaviors : JAction
    {
        public List<JBehavior> behaviors = new List<JBehavior>();
    }

    /// <summary>Easting/northing in metres.</summary>
    public class JPosition
    {
        public double easting_m;
        public double northing_m;
    }

    /// <summary>Waypoint: easting/northing and z in metres.</summary>
    public class JWaypointEN
    {
        public double easting_m;
        public double northing_m;
        public double z_pos_m;
    }

    /// <summary>Whether one instrument is on during a behaviour.</summary>
    public class JInstrumentState
    {
        public string name;
        public bool enabled;
    }

    /// <summary>Order to move the vehicle's ghost (target pose) to a position and attitude.</summary>
    public class JGotoGhost
    {
        public double e;
        public double n;
        public double z;
        public double roll;
        public double pitch;
        public double heading;

        public JGotoGhost() { }

        public JGotoGhost(NaviModel.GotoGhost gg)
        {
            e = gg.e;
            n = gg.n;
            z = gg.z;
            roll = gg.roll;
            pitch = gg.pitch;
            heading = gg.heading;
        }
    }
}
