using System.Collections.Generic;
using NaviModel;
using NaviModel.RovMission;

namespace JsonRovMissionClasses
{
    /// <summary>
    /// One behaviour of an ActionList mission: its id and instrument states; the subclasses add
    /// what their Rov* behaviour needs (JsonUtil maps them both ways).
    /// </summary>
    public abstract class JBehavior
    {
        public string id;
        public List<JInstrumentState> instrumentstates = new List<JInstrumentState>();

        protected JBehavior() { }

        /// <summary>Id and instrument states of the behaviour.</summary>
        protected JBehavior(MissionBehavior b)
        {
            id = b.Id;
            instrumentstates = JsonUtil.getInstrumentStates(b);
        }
    }

    public class JDive : JBehavior
    {
        public string zmode;
        public double z;
    }

    public class JSurface : JBehavior
    {
    }

    public class JRoute : JBehavior
    {
        public string zmode;
        public double speed;
        public double finalheading;
        public List<JWaypointEN> waypoints = new List<JWaypointEN>();
    }

    /// <summary>Lawn-mower survey of an area: line spacing and direction, depth mode, start point.</summary>
    public class JSurvey : JBehavior
    {
        public string zmode;
        public double z;
        public double linespacing;
        public double surveydirection;
        public double speed;
        public JPosition startingpoint;
        public List<JPosition> area = new List<JPosition>();
        public List<JWaypointEN> waypoints = new List<JWaypointEN>();
    }

    /// <summary>Wait a number of minutes.</summary>
    public class JWait : JBehavior
    {
        public int minutes;

        public JWait() { }

        internal JWait(RovWait d) : base(d)
        {
            minutes = d.EModel.time;
        }
    }

    public class JCardinal : JBehavior
    {
        public JCardinal() { }

        internal JCardinal(RovCardinal d) : base(d) { }
    }

    public class JSearch : JBehavior
    {
        public JSearch() { }

        internal JSearch(RovSearch d) : base(d) { }
    }

    public class JInspect : JBehavior
    {
        public JInspect() { }

        internal JInspect(RovInspect d) : base(d) { }
    }
}
