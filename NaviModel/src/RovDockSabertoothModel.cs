/*
 * Carries docking-behavior settings on a MissionBehaviorModel: heading, a z mode string, obstacle
 * avoidance with its radius, retry count, a quick-dock flag, garage ID and a minimum depth or
 * altitude.
 */
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;

namespace NaviModel
{
    public class RovDockSabertoothModel : MissionBehaviorModel
    {
        public double _x { get; set; }
        public double _y { get; set; }
        public double _z { get; set; }
        public int heading { get; set; }
        public string zmode { get; set; }
        public bool obstacleAvoidance { get; set; }
        public int Retries { get; set; }
        public bool QuickDock { get; set; }
        public string GarageId { get; set; }
        public double minDepthorAltitude { get; set; }
        public double AvoidanceRadius { get; set; }
        public RovDockSabertoothModel() { }

        /// <summary>
        /// Copies instruments, events and the template flag on top of the base constructor.
        /// </summary>
        public RovDockSabertoothModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            Instruments = baseModel.Instruments;
            sabertoothEvents = baseModel.sabertoothEvents;
            IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }
}
