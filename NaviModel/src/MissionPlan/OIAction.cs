/*
 * Pairs a start and an end MissionWaypoint, each held in its own NMReference whose Target the
 * Start and End properties read and write. It derives an identifier for the pair by passing both
 * waypoints to MissionLine.GetActionId.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using static NaviModel.DataModel;
using NaviModel.MissionPlan.MissionItems;

namespace NaviModel.MissionPlan
{
    class OIAction
    {
        public MissionWaypoint Start
        {
            get
            {
                return _startRef.Target;
            }
            set
            {
                _startRef.Target = value;
            }
        }

        public MissionWaypoint End
        {
            get
            {
                return _endRef.Target;
            }
            set
            {
                _endRef.Target = value;
            }
        }

        private NMReference<MissionWaypoint> _startRef = new NMReference<MissionWaypoint>();
        private NMReference<MissionWaypoint> _endRef = new NMReference<MissionWaypoint>();

        /// <summary>
        /// Stores w1 as the start and w2 as the end. GetID later passes them in that same order,
        /// start first and end second.
        /// </summary>
        public OIAction(MissionWaypoint w1, MissionWaypoint w2)
        {
            _startRef.Target = w1;
            _endRef.Target = w2;
        }

        public string GetID()
        {
            MissionWaypoint s = this._startRef.Target, e = this._endRef.Target;
            return MissionLine.GetActionId(s, e);
        }
    }
}
