using Alvetro.Common.MGeometry;

namespace NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior
{
    /// <summary>
    /// Describes a point in 3D space and a respective heading in degrees
    /// </summary>
    public struct CardinalPoint
    {
        /// <summary>
        /// The position of the cardinal point
        /// </summary>
        public EVector3D position_m;

        /// <summary>
        /// Heading at respective cardinal point
        /// </summary>
        public double heading_deg;
    }
}
