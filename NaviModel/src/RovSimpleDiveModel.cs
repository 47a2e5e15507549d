/*
 * Carries dive settings on a MissionBehaviorModel: a z value and minimum altitude in metres,
 * obstacle avoidance, a sluggishness percentage, and a heading and hover time, each switched on by
 * its own flag.
 */
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;

namespace NaviModel
{
    public class RovSimpleDiveModel : MissionBehaviorModel
    {
        public double z_m { get; set; }
        public double minAltitude_m { get; set; }
        public bool obstacleAvoidance { get; set; }
        public int SluggishnessPercent { get; set; }
        public bool UseHeading { get; set; }
        public bool useHoverTime { get; set; }
        public double Heading_deg { get; set; }
        public int HoverTime { get; set; }

        public RovSimpleDiveModel() { }

        /// <summary>
        /// Also copies instruments, events and the template flag from the given model.
        /// </summary>
        public RovSimpleDiveModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            Instruments = baseModel.Instruments;
            sabertoothEvents = baseModel.sabertoothEvents;
            IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
    }
}
