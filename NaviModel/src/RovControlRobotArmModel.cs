/*
 * Carries the settings of a robot-arm mission behavior as plain properties on a
 * MissionBehaviorModel, including on/off and start/stop controls.
 */
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;


namespace NaviModel
{
    public class RovControlRobotArmModel : MissionBehaviorModel
    {
        public int x { get; set; }
        public int y { get; set; }
        public int z { get; set; }
        public OnOffControl onOffControl { get; set; }
        public StartStopControl startStopControl { get; set; }
        public RovControlRobotArmModel() { }
        
        /// <summary>
        /// Besides the base constructor, copies instruments, events and the template flag from the
        /// given model.
        /// </summary>
        public RovControlRobotArmModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            Instruments = baseModel.Instruments;
            sabertoothEvents = baseModel.sabertoothEvents;
            IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
    }
}
