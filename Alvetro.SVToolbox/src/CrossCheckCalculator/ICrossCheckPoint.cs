using Alvetro.Common.MGeometry;

namespace Alvetro.SVToolbox.CrossCheckCalculator
{
    /// <summary>
    /// Cross Check Points Contract
    /// </summary>
    public interface ICrossCheckPoint
    {
        /// <summary>
        /// Location
        /// </summary>
        EVector3D Location { get; set; }

        /// <summary>
        /// Beam Angle
        /// </summary>
        double BeamAngle { get; set; }

        /// <summary>
        /// Average Velocity
        /// </summary>
        double AverageVelocity { get; set; }
    }
}
