/*
 * Carries undocking settings on a MissionBehaviorModel: range, a z value and mode, heading,
 * obstacle avoidance, retry count and a minimum depth or altitude.
 */
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;

namespace NaviModel
{
    public class RovUndockSabertoothModel : MissionBehaviorModel
    {
        public double range { get; set; }
        public double _z { get; set; }
        public int heading { get; set; }
        public string zmode { get; set; }
        public bool obstacleAvoidance { get; set; }
        public int Retries { get; set; }
        public double minDepthorAltitude { get; set; }

        public RovUndockSabertoothModel() { }

        /// <summary>
        /// Copies instruments, events and the template flag besides calling the base constructor.
        /// </summary>
        public RovUndockSabertoothModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            Instruments = baseModel.Instruments;
            sabertoothEvents = baseModel.sabertoothEvents;
            IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
    }
}
