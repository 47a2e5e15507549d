using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.Controllers.Trajectory_Handling
{
    /// <summary>
    /// Interface created to represent trajectory points of any dimension.
    /// </summary>
    public interface iTrajectoryPoint
    {
    }

    /// <summary>
    /// Class created to create trajectory points.
    /// </summary>
    public class TrajectoryPoint : iTrajectoryPoint
    {
        /// <summary>
        /// Immutable after construction. Position, velocity and acceleration share one axis.
        /// </summary>
        private double position;
        private double velocity;
        private double acceleration;

        /// <summary>
        /// Method to create an instance of TrajectoryPoint.
        /// </summary>
        /// <param name="position">Position of the trajectory point.</param>
        /// <param name="velocity">Velocity of the trajectory point.</param>
        /// <param name="acceleration">Acceleration of the trajectory point.</param>
        public TrajectoryPoint(double position, double velocity, double acceleration)
        {
            this.position = position;
            this.velocity = velocity;
            this.acceleration = acceleration;
        }

        /// <summary>
        /// Method to access position of the trajectory point.
        /// </summary>
        public double Position
        {
            get
            {
                return this.position;
            }
        }

        /// <summary>
        /// Method to access velocity of the trajectory point.
        /// </summary>
        public double Velocity
        {
            get
            {
                return this.velocity;
            }
        }

        /// <summary>
        /// Method to access acceleration of the trajectory point.
        /// </summary>
        public double Acceleration
        {
            get
            {
                return this.acceleration;
            }
        }
    }

    /// <summary>
    /// Class created to create trajectory points in three dimensions.
    /// </summary>
    public class TrajectoryPoint3D : iTrajectoryPoint
    {
        /// <summary>
        /// The matrices are stored by reference. Several points can share one instance, such as
        /// deltaEMatrix-derived values or finalPosition.
        /// </summary>
        private EMatrix position;
        private EMatrix velocity;
        private EMatrix acceleration;

        /// <summary>
        /// Method to create an instance of TrajectoryPoint3D.
        /// </summary>
        /// <param name="position">Position of the trajectory point.</param>
        /// <param name="velocity">Velocity of the trajectory point.</param>
        /// <param name="acceleration">Acceleration of the trajectory point.</param>
        public TrajectoryPoint3D(EMatrix position, EMatrix velocity, EMatrix acceleration)
        {
            this.position = position;
            this.velocity = velocity;
            this.acceleration = acceleration;
        }

        /// <summary>
        /// Method to access position of the trajectory point.
        /// </summary>
        public EMatrix Position
        {
            get
            {
                return this.position;
            }
        }

        /// <summary>
        /// Method to access velocity of the trajectory point.
        /// </summary>
        public EMatrix Velocity
        {
            get
            {
                return this.velocity;
            }
        }

        /// <summary>
        /// Method to access acceleration of the trajectory point.
        /// </summary>
        public EMatrix Acceleration
        {
            get
            {
                return this.acceleration;
            }
        }
    }
}
