/*
 * Carries spiral settings on a MissionBehaviorModel: a z mode and value, a minimum altitude or
 * maximum depth, radius, lap count and a port-direction flag.
 */
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;

namespace NaviModel
{
    public class RovSpiralModel : MissionBehaviorModel
    {
        public string zmode { get; set; }
        public double _z { get; set; }
        public double MinAltitudeOrMaxDepth { get; set; }
        public int Radius { get; set; }
        public double Laps { get; set; }
        public bool PortDirection { get; set; }
        public RovSpiralModel() { }
        /// <summary>
        /// Also copies instruments, events and the template flag.
        /// </summary>
        public RovSpiralModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            Instruments = baseModel.Instruments;
            sabertoothEvents = baseModel.sabertoothEvents;
            IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
    }
}
