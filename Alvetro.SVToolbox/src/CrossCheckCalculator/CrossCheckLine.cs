using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace Alvetro.SVToolbox.CrossCheckCalculator
{
    /// <summary>
    /// Cross Check Line for Calaculations
    /// </summary>
    public class CrossCheckLine : ICrossCheckLine
    {
        /// <summary>
        /// Line ID
        /// </summary>
        public string LineID { get; set; }

        /// <summary>
        /// Block ID
        /// </summary>
        public int BlockID { get; set; }

        /// <summary>
        /// Transducer Depth
        /// </summary>
        public double TransducerDepth { get; set; }

        /// <summary>
        /// Cross Check Point Data
        /// </summary>
        public List<CrossCheckPoint> Data { get; set; } = new List<CrossCheckPoint>();
    }

    /// <summary>
    /// Cross Check Point
    /// </summary>
    public class CrossCheckPoint : ICrossCheckPoint
    {
        /// <summary>
        /// Location
        /// </summary>
        public EVector3D Location { get; set; } = new EVector3D();

        /// <summary>
        /// Beam Angle
        /// </summary>
        public double BeamAngle { get; set; }

        /// <summary>
        /// Average Velocity
        /// </summary>
        public double AverageVelocity { get; set; }
    }
}
