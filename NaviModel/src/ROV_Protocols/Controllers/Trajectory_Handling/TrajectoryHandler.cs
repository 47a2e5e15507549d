using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.Controllers.Pattern_Handling;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.Controllers.Trajectory_Handling
{
    /// <summary>
    /// Class created to handle the usage of trajectories. It can handle one-dimensional and three-dimensional trajectories.
    /// </summary>
    public class TrajectoryHandler
    {
        /// <summary>
        /// Only one of the two queues is set at a time, and Advance and Stay use whichever is
        /// non-null to pick the dimension.
        /// </summary>
        private Queue<TrajectoryPoint> trajectory;
        private TrajectoryPoint previousTrajectoryPoint;
        private Queue<TrajectoryPoint3D> trajectory3D;
        private TrajectoryPoint3D previousTrajectoryPoint3D;
        private bool trajectoryEmpty;

        /// <summary>
        /// Starts with no trajectory, so Advance and Stay throw until a trajectory is populated.
        /// </summary>
        internal TrajectoryHandler()
        {
            this.trajectory = null;
            this.previousTrajectoryPoint = null;

            this.trajectory3D = null;
            this.previousTrajectoryPoint3D = null;

            this.trajectoryEmpty = true;
        }

        /// <summary>
        /// Method to create an instance of TrajectoryHandler class.
        /// </summary>
        /// <param name="trajectory">Generated trajectory, using trapezoidal generation for example.</param>
        public TrajectoryHandler(IEnumerable<TrajectoryPoint> trajectory)
        {
            this.trajectory = new Queue<TrajectoryPoint>();
            PopulateTrajectory(trajectory);
            this.trajectoryEmpty = false;

            // The one-dimensional PopulateTrajectory leaves trajectory3D as it was, so it is
            // cleared here to keep the one-dimensional mode.
            this.trajectory3D = null;
        }

        /// <summary>
        /// Method to create an instance of TrajectoryHandler class.
        /// </summary>
        /// <param name="trajectory3D">Generated trajectory, using trapezoidal generation for example.</param>
        public TrajectoryHandler(IEnumerable<TrajectoryPoint3D> trajectory3D)
        {
            this.trajectory = null;

            this.trajectory3D = new Queue<TrajectoryPoint3D>();
            PopulateTrajectory(trajectory3D);
            this.trajectoryEmpty = false;
        }

        /// <summary>
        /// Method to populate the stored trajectory, overwritting the existing trajectory.
        /// </summary>
        /// <param name="trajectory">Trajectory to be populated.</param>
        /// <returns>Returns success of operation.</returns>
        public bool PopulateTrajectory(IEnumerable<TrajectoryPoint> trajectory)
        {
            // Overwrites any stored points. If the handler was already in 3D mode, trajectory3D
            // stays non-null and Advance will then throw.
            this.ClearTrajectory();

            this.trajectory = new Queue<TrajectoryPoint>();

            if (trajectory.Any())
            {
                foreach (TrajectoryPoint point in trajectory)
                {
                    this.trajectory.Enqueue(point);
                }
            }
            else
            {
                throw new Exception("Empty trajectory.");
            }

            // The first point becomes the current point at once, so a trajectory with a single
            // point leaves the queue empty. Stay returns this point before any call to Advance.
            previousTrajectoryPoint = this.trajectory.Dequeue();

            this.trajectoryEmpty = false;

            return true;
        }

        /// <summary>
        /// Method to populate the stored trajectory, overwritting the existing trajectory.
        /// </summary>
        /// <param name="trajectory3D">Trajectory to be populated.</param>
        /// <returns>Returns success of operation.</returns>
        public bool PopulateTrajectory(IEnumerable<TrajectoryPoint3D> trajectory3D)
        {
            // Overwrites any stored points. If the handler was already in one-dimensional mode,
            // trajectory stays non-null and Advance will then throw.
            this.ClearTrajectory();

            this.trajectory3D = new Queue<TrajectoryPoint3D>();
            
            if (trajectory3D.Any())
            {
                foreach (TrajectoryPoint3D point in trajectory3D)
                {
                    this.trajectory3D.Enqueue(point);
                }
            }
            else
            {
                throw new Exception("Empty trajectory.");
            }

            // The first point becomes the current point at once, so Stay returns it before any
            // call to Advance.
            previousTrajectoryPoint3D = this.trajectory3D.Dequeue();

            this.trajectoryEmpty = false;

            return true;
        }

        /// <summary>
        /// Method to advance the trajectory point. If the trajectory is empty, it repeats the last point.
        /// </summary>
        /// <returns>Returns trajectory point.</returns>
        public iTrajectoryPoint Advance()
        {
            if (this.trajectory != null && this.trajectory3D == null)
            {
                if (this.trajectory.Any())
                {
                    TrajectoryPoint point = this.trajectory.Dequeue();
                    previousTrajectoryPoint = point;
                    return point;
                }
                else
                {
                    // Once the queue runs out, the last point is repeated every time, and the
                    // empty flag lets callers notice.
                    trajectoryEmpty = true;
                    return previousTrajectoryPoint;
                }
            }
            else if (this.trajectory == null && this.trajectory3D != null)
            {
                if (this.trajectory3D.Any())
                {
                    TrajectoryPoint3D point = this.trajectory3D.Dequeue();
                    previousTrajectoryPoint3D = point;
                    return point;
                }
                else
                {
                    trajectoryEmpty = true;
                    return previousTrajectoryPoint3D;
                }
            }
            else throw new Exception("Trajectory not created!");
        }

        /// <summary>
        /// Returns the current point without moving the trajectory forward. It throws, like
        /// Advance, when there is no single active mode.
        /// </summary>
        public iTrajectoryPoint Stay()
        {
            if (this.trajectory != null && this.trajectory3D == null)
            {
                return previousTrajectoryPoint;
            }
            else if (this.trajectory == null && this.trajectory3D != null)
            {
                return previousTrajectoryPoint3D;
            }
            else throw new Exception("Trajectory not created!");
        }

        /// <summary>
        /// Method to empty the stored trajectory.
        /// </summary>
        private void ClearTrajectory()
        {
            if (this.trajectory != null)
            {
                this.trajectory.Clear();
            }
            if (this.trajectory3D != null)
            {
                this.trajectory3D.Clear();
            }
            // The queues are emptied but stay non-null, so HasTrajectory remains true after a
            // clear.
            trajectoryEmpty = true;
        }

        /// <summary>
        /// Only tells whether a queue exists. It does not tell whether any points remain.
        /// </summary>
        public bool HasTrajectory
        {
            get
            {
                if (this.trajectory == null && this.trajectory3D == null)
                {
                    return false;
                }
                else return true;
            }
        }

        /// <summary>
        /// Method that indicates if the trajectory is empty.
        /// </summary>
        public bool TrajectoryEmpty
        {
            get
            {
                return trajectoryEmpty;
            }
        }
    }
}
