using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.Controllers.Trajectory_Handling
{
    /// <summary>
    /// Class created to handle the usage of linear trajectories, where the velocity and acceleration are kept constant. 
    /// </summary>
    public static class LinearTrajectoryGenerator
    {
        /// <summary>
        /// Method to create a trajectory for a 3-dimensional vector, maintaining the 3-d direction and keeping the velocity constant.
        /// </summary>
        /// <param name="initialPosition">Initial position of the trajectory, should be a 3x1 EMatrix.</param>
        /// <param name="finalPosition">Final position of the trajectory, should be a 3x1 EMatrix.</param>
        /// <param name="averageVelocity">Average velocity of the trajectory, should be double.</param>
        /// <param name="sampleTime">Sample time of the trajectory, should be double.</param>
        /// <returns>Returns a simulated linear trajectory.</returns>
        public static IReadOnlyCollection<TrajectoryPoint3D> GenerateLinearTrajectory(EMatrix initialPosition, EMatrix finalPosition, double averageVelocity, double sampleTime = 0.025)
        {
            // The absolute values do not change the norm. The direction comes from the signed
            // difference below.
            double deltaX = Math.Abs(finalPosition[0, 0] - initialPosition[0, 0]);
            double deltaY = Math.Abs(finalPosition[1, 0] - initialPosition[1, 0]);
            double deltaZ = Math.Abs(finalPosition[2, 0] - initialPosition[2, 0]);

            double trajectoryDistance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ);

            // When the speed is at or below 0.05 the trajectory is a single step, so the path goes
            // from start to end in two samples.
            double trajectoryTime = averageVelocity <= 0.05 ? sampleTime : trajectoryDistance / averageVelocity;

            double movementReference = averageVelocity * sampleTime;

            // Unit direction vector. Equal points give a zero distance, so the direction is left
            // as zero.
            EMatrix deltaEMatrix = trajectoryDistance == 0 ? new EMatrix(3, 1) : (finalPosition - initialPosition) / trajectoryDistance;

            // The fixed displacement applied at each inner sample.
            EMatrix dPositionMatrix = deltaEMatrix * movementReference;
            List<double> timeVector = TimeVector.CreateTimeVector(0, trajectoryTime, sampleTime).ToList();
            List<TrajectoryPoint3D> trajectory = new List<TrajectoryPoint3D>();

            EMatrix desiredPosition = initialPosition;
            EMatrix desiredVelocity = deltaEMatrix * averageVelocity;
            EMatrix desiredAcceleration = new EMatrix(3, 1) { 0, 0, 0 };

            for (int i = 0; i < timeVector.Count; i++)
            {
                if (i == 0)
                {
                    desiredPosition = initialPosition;
                }
                else if (i == (timeVector.Count - 1))
                {
                    // The last sample is forced to finalPosition, absorbing whatever is left of
                    // the distance after the fixed steps.
                    desiredPosition = finalPosition;
                }
                else
                {
                    desiredPosition += dPositionMatrix;
                }

                trajectory.Add(new TrajectoryPoint3D(desiredPosition, desiredVelocity, desiredAcceleration));
            }
            return trajectory;
        }

        /// <summary>
        /// Method to create a trajectory for a 3-dimensional vector, maintaining the 3-d direction and keeping the acceleration constant.
        /// </summary>
        /// <param name="initialPosition">Initial position of the trajectory, should be a 3x1 EMatrix.</param>
        /// <param name="finalPosition">Final position of the trajectory, should be a 3x1 EMatrix.</param>
        /// <param name="initialVelocity">Initial velocity of the trajectory, should be double.</param>
        /// <param name="finalVelocity">Final velocity of the trajectory, should be double.</param>
        /// <param name="accelerationReference">Reference that should be utilized as acceleration during calculations, should be double.</param>
        /// <param name="sampleTime">Sample time of the trajectory, should be double.</param>
        /// <returns>Returns a simulated linear trajectory.</returns>
        public static IReadOnlyCollection<TrajectoryPoint3D> GenerateConstantAccelerationTrajectory(EMatrix initialPosition, EMatrix finalPosition, double initialVelocity, double finalVelocity, double accelerationReference, double sampleTime = 0.025)
        {
            double deltaX = Math.Abs(finalPosition[0, 0] - initialPosition[0, 0]);
            double deltaY = Math.Abs(finalPosition[1, 0] - initialPosition[1, 0]);
            double deltaZ = Math.Abs(finalPosition[2, 0] - initialPosition[2, 0]);

            double trajectoryDistance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ);

            double trajectoryAccelerationTime = Math.Abs(finalVelocity - initialVelocity) / accelerationReference;
            // After the speed change, the rest of the distance is covered at finalVelocity.
            double trajectoryConstantVelocityTime = ((finalPosition - initialPosition).l2norm() - (initialVelocity * trajectoryAccelerationTime + 0.5 * accelerationReference * trajectoryAccelerationTime * trajectoryAccelerationTime)) / finalVelocity;

            // When the speed change is 0.05 or less, the trajectory collapses to a single step.
            double trajectoryTime = Math.Abs(finalVelocity - initialVelocity) <= 0.05 ? sampleTime : trajectoryConstantVelocityTime + trajectoryAccelerationTime;

            EMatrix deltaEMatrix = trajectoryDistance == 0 ? new EMatrix(3, 1) : (finalPosition - initialPosition) / trajectoryDistance;

            List<double> timeVector = TimeVector.CreateTimeVector(0, trajectoryTime, sampleTime).ToList();
            List<TrajectoryPoint3D> trajectory = new List<TrajectoryPoint3D>();

            EMatrix desiredPosition = initialPosition;
            EMatrix desiredVelocity = initialVelocity * deltaEMatrix;
            // The acceleration is positive along the direction even when finalVelocity is below
            // initialVelocity.
            EMatrix desiredAcceleration = deltaEMatrix * accelerationReference;

            for (int i = 0; i < timeVector.Count; i++)
            {
                double currentTime = timeVector[i];

                if (i == 0)
                {
                    desiredPosition = initialPosition;
                    desiredVelocity = deltaEMatrix * initialVelocity;
                }
                else if (i == timeVector.Count - 1)
                {
                    desiredPosition = finalPosition;
                    desiredVelocity = deltaEMatrix * finalVelocity;
                }
                else
                {
                    // Inside the ramp the velocity grows linearly. After the ramp it holds
                    // finalVelocity, with the ramp distance as the offset.
                    if (currentTime <= trajectoryAccelerationTime)
                    {
                        desiredVelocity = deltaEMatrix * initialVelocity + desiredAcceleration * currentTime;
                        desiredPosition = initialPosition + deltaEMatrix * initialVelocity * currentTime + 0.5 * desiredAcceleration * currentTime * currentTime;
                    }
                    else
                    {
                        desiredVelocity = deltaEMatrix * finalVelocity;
                        desiredPosition = initialPosition + (deltaEMatrix * initialVelocity * trajectoryAccelerationTime) + (0.5 * desiredAcceleration * trajectoryAccelerationTime * trajectoryAccelerationTime) + (desiredVelocity * (currentTime - trajectoryAccelerationTime));
                    }
                }
                trajectory.Add(new TrajectoryPoint3D(desiredPosition, desiredVelocity, desiredAcceleration));
            }
            return trajectory;
        }

        /// <summary>
        /// Method to create a trajectory for a 3-dimensional vector, maintaining the 3-d direction and keeping the deceleration constant.
        /// </summary>
        /// <param name="initialPosition">Initial position of the trajectory, should be a 3x1 EMatrix.</param>
        /// <param name="finalPosition">Final position of the trajectory, should be a 3x1 EMatrix.</param>
        /// <param name="initialVelocity">Initial velocity of the trajectory, should be double.</param>
        /// <param name="finalVelocity">Final velocity of the trajectory, should be double.</param>
        /// <param name="decelerationReference">Reference that should be utilized as acceleration during calculations, should be double.</param>
        /// <param name="sampleTime">Sample time of the trajectory, should be double.</param>
        /// <returns>Returns a simulated linear trajectory.</returns>
        public static IReadOnlyCollection<TrajectoryPoint3D> GenerateConstantDecelerationTrajectory(EMatrix initialPosition, EMatrix finalPosition, double initialVelocity, double finalVelocity, double decelerationReference, double sampleTime = 0.025)
        {
            // A move of zero length returns a single resting point before any division by the
            // distance.
            if (initialPosition.Equals(finalPosition, Double.Epsilon))
            {
                return new List<TrajectoryPoint3D>() { new TrajectoryPoint3D(initialPosition, new EMatrix(3, 1), new EMatrix(3, 1)) };
            }

            double deltaX = Math.Abs(finalPosition[0, 0] - initialPosition[0, 0]);
            double deltaY = Math.Abs(finalPosition[1, 0] - initialPosition[1, 0]);
            double deltaZ = Math.Abs(finalPosition[2, 0] - initialPosition[2, 0]);

            double trajectoryDistance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ);

            double trajectoryDecelerationTime = Math.Abs(finalVelocity - initialVelocity) / decelerationReference;
            // The constant-speed part comes first, at initialVelocity. Whatever distance the
            // deceleration ramp does not cover is run at that speed.
            double trajectoryConstantVelocityTime = ((finalPosition - initialPosition).l2norm() - (initialVelocity * trajectoryDecelerationTime - 0.5 * decelerationReference * trajectoryDecelerationTime * trajectoryDecelerationTime)) / initialVelocity;

            // When the speed change is 0.05 or less, the trajectory collapses to a single step.
            double trajectoryTime = Math.Abs(finalVelocity - initialVelocity) <= 0.05 ? sampleTime : trajectoryConstantVelocityTime + trajectoryDecelerationTime;

            EMatrix deltaEMatrix = (finalPosition - initialPosition) / trajectoryDistance;

            List<double> timeVector = TimeVector.CreateTimeVector(0, trajectoryTime, sampleTime).ToList();
            List<TrajectoryPoint3D> trajectory = new List<TrajectoryPoint3D>();

            EMatrix desiredPosition = initialPosition;
            EMatrix desiredVelocity = initialVelocity * deltaEMatrix;
            // The acceleration stays zero until the first sample after the cruise, and then keeps
            // the braking value, including at the closing sample.
            EMatrix desiredAcceleration = new EMatrix(3, 1);

            for (int i = 0; i < timeVector.Count; i++)
            {
                double currentTime = timeVector[i];

                if (i == 0)
                {
                    desiredPosition = initialPosition;
                    desiredVelocity = initialVelocity * deltaEMatrix;
                }
                else if (i == timeVector.Count - 1)
                {
                    desiredPosition = finalPosition;
                    desiredVelocity = finalVelocity * deltaEMatrix;
                }
                else
                {
                    if (currentTime <= trajectoryConstantVelocityTime)
                    {
                        desiredVelocity = deltaEMatrix * initialVelocity;
                        desiredPosition = initialPosition + desiredVelocity * currentTime;
                    }
                    else
                    {
                        desiredAcceleration = deltaEMatrix * -decelerationReference;
                        desiredVelocity = deltaEMatrix * initialVelocity + desiredAcceleration * (currentTime - trajectoryConstantVelocityTime);
                        // The position is the cruise distance plus the braking displacement,
                        // measured from the end of the cruise.
                        desiredPosition = initialPosition + (0.5 * desiredAcceleration * (currentTime - trajectoryConstantVelocityTime) * (currentTime - trajectoryConstantVelocityTime)) + (deltaEMatrix * initialVelocity * trajectoryConstantVelocityTime) + (deltaEMatrix * initialVelocity * (currentTime - trajectoryConstantVelocityTime));
                    }
                }
                trajectory.Add(new TrajectoryPoint3D(desiredPosition, desiredVelocity, desiredAcceleration));
            }
            return trajectory;
        }
    }
}
