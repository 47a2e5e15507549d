using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.MissionPlan.ExportBehaviors;

namespace NaviModel.MissionPlan.MissionTypes
{
    /// <summary>
    /// A mission class that sends the mission to the ALVETRO ROV simulator
    /// </summary>
    public class AlvetroRov : Mission
    {
        /// <returns>This class's type name</returns>
        public new static string s_GetTypeName()
        {
            return "AlvetroRov";
        }

        /// <returns>This class's type name</returns>
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Returns a new AlvetroRov
        /// </summary>
        protected override Mission returnSpecificInstanceOfMyself()
        {
            return new AlvetroRov();
        }

        /// <summary>
        /// Runs <see cref="Mission.OnNewMissionSettings"/> and empties vessel configuration in the vehicle
        /// </summary>
        public override void OnNewMissionSettings(SelroNor.AutoControl.Handler v)
        {
            base.OnNewMissionSettings(v);
            // Replaces the parent vehicle's whole configuration, dropping any address, port or
            // instrument file that was there before.
            this.getParent<MissionVehicle>().VesselConfiguration = new VesselConfiguration()
            {
                MissionType = GetType()
            };
        }
    }
} // namespace NaviModel.MissionPlan.MissionTypes
