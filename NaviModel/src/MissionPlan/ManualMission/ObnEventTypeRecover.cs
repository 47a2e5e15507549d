/*
 * Specializes the node event type for recovery: its event button is enabled only while recover
 * nodes remain queued, it reports its own type name, and its actions add a "Recover Complete"
 * entry.
 */
using System.Linq;
using NaviModel.ActionItems;

namespace NaviModel.MissionPlan.ManualMission
{
    public class ObnEventTypeRecover : ObnEventType
    {
        public ObnEventTypeRecover() : base() { }
        public ObnEventTypeRecover(string name) : base(name) { }

        public override bool IsEventButtonEnabled
        {
            get
            {
                // The button is disabled once the recover queue is empty.
                return ObnsRecover.Any();
            }
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public new static string s_GetTypeName()
        {
            return "ObnEventTypeRecover";
        }

        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);

            ac.Add("Recover Complete", OnRecoverComplete);
        }
    }
}
