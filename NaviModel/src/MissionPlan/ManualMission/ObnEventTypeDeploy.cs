/*
 * Specializes the node event type for deployment: its event button is enabled only while deploy
 * nodes remain queued, it reports its own type name, and its actions add a "Deploy Completed"
 * entry.
 */
using System.Linq;
using NaviModel.ActionItems;

namespace NaviModel.MissionPlan.ManualMission
{
    public class ObnEventTypeDeploy : ObnEventType
    {
        public override bool IsEventButtonEnabled
        {
            get
            {
                // The button is disabled as soon as the last queued deploy node has been used.
                return ObnsDeploy.Any();
            }
        }

        public ObnEventTypeDeploy() : base() { }

        public ObnEventTypeDeploy(string name) : base(name) { }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public new static string s_GetTypeName()
        {
            return "ObnEventTypeDeploy";
        }

        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);

            ac.Add("Deploy Completed", OnDeployCompleted);
        }
    }
}
