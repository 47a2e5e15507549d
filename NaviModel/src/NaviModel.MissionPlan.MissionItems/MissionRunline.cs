using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using NaviModel.Runline;

namespace NaviModel.MissionPlan.MissionItems
{
    /// <summary>
    /// A line of a runline survey (MissionSurveyRunlines): one waypoint per point of its runline,
    /// which it keeps a reference to, so completing or resetting the line shows on the runline too.
    /// </summary>
    public class MissionRunline : MissionLine
    {
        private readonly NMReference<NMRunline> runlineRef = new NMReference<NMRunline>();

        public NMRunline Owner => runlineRef.Target;

        public new static string s_GetTypeName()
        {
            return "MissionRunline";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>Adds a waypoint for every point of the runline, in order.</summary>
        public void AddActions(NMRunline runline)
        {
            if (runline == null)
                return;
            runlineRef.Target = runline;
            foreach (var p_cm in runline.GetRoutePoints())
            {
                var v = new EVector3D(p_cm);
                controlPoints.Add(v);
                var mw = new MissionWaypoint(v, getParent<Mission>().getNextid());
                mw.EModel.Name = $"{getSelectables<MissionWaypoint>().Count + 1}";
                AddChild(mw);
            }
        }

        /// <summary>Resets the completion of the runline this line follows, and of its waypoints.</summary>
        public void ResetOwnerCompletionStatus()
        {
            Owner?.ResetCompletionStatus();
            ResetCompletionStatus();
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(runlineRef, "Runline");
        }
    }
}
