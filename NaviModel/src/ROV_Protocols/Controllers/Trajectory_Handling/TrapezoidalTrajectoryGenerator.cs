using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.Controllers.Trajectory_Handling
{
    /// <summary>
    /// Class created to handle the usage of trapezoidal trajectories measured by analytical functions, where the velocity
    /// are piecewise linear and the acceleration are piecewise constants. 
    /// </summary>
    public static class TrapezoidalTrajectoryGenerator
    {
        /// <summary>
        /// Method to create a trajectory for a 1-dimensional vector.
        /// </summary>
        /// <param name="initialPosition">Initial position of the trajectory, should be double.</param>
        /// <param name="finalPosition">Final position of the trajectory, should be double.</param>
        /// <param name="maximumVelocity">Maximum velocity of the trajectory, should be double.</param>
        /// <param name="sampleTime">Sample time of the trajectory, should be double.</param>
        /// <returns>Returns a simulated trapezoidal trajectory.</returns>
        public static IReadOnlyCollection<TrajectoryPoint> GenerateTrapezoidalTrajectory(double initialPosition, double finalPosition, double maximumVelocity, double sampleTime = 0.025)
        {
            // The acceleration is always a fifth of the velocity, so reaching full speed takes 5 s
            // unless the triangular check below shortens it. Example: maximumVelocity 0.5 gives
            // 0.1 per second squared.
            double maximumAcceleration = maximumVelocity * 0.2;

            // Determination of the triangular velocity shape, if the acceleration phase is more than 75% of the total trajectory.
            double accelerationTime = maximumVelocity / maximumAcceleration;
            // Falls back to a shorter ramp when the 5 s ramp would take at least 75% of the time
            // needed to cover the distance at full speed.
            if (accelerationTime >= (0.75 * (Math.Abs(finalPosition - initialPosition) / maximumVelocity)))
            {
                // The ramp becomes half of 75% of the full-speed travel time, and the acceleration
                // is raised so full speed is still reached. Example: distance 1, velocity 0.5
                // gives 1.5 * 0.5 = 0.75 s and an acceleration of 0.5 / 0.75 ≈ 0.667.
                accelerationTime = 0.75 * (Math.Abs(finalPosition - initialPosition) / maximumVelocity) * 0.5;
                maximumAcceleration = maximumVelocity * (1 / accelerationTime);
            }

            // Ramping up and down together cover maximumVelocity * accelerationTime, and the rest
            // of the distance is travelled at full speed. Example: distance 10, velocity 0.5 and a
            // 5 s ramp give (10 - 2.5) / 0.5 = 15 s of cruise and 25 s in total.
            double cruiseTime = (Math.Abs(finalPosition - initialPosition) - (maximumVelocity * accelerationTime)) / maximumVelocity;
            double trajectoryTime = cruiseTime + (2.0 * accelerationTime);

            // The time vector always ends exactly at trajectoryTime, so the last sample falls into
            // the final branch and lands on finalPosition.
            List<double> timeVector = TimeVector.CreateTimeVector(0, trajectoryTime, sampleTime).ToList();
            List<TrajectoryPoint> trajectory = new List<TrajectoryPoint>();

            double desiredPosition;
            double desiredVelocity;
            double desiredAcceleration;
            // All the formulas below use magnitudes, and this sign turns them toward the target
            // when it lies at a lower position.
            int directionFlag = 1;
            if (initialPosition > finalPosition) directionFlag = -1;

            for(int i = 0; i < timeVector.Count; i++)
            {
                double time = timeVector[i];

                if (time < accelerationTime)
                {
                    desiredAcceleration = directionFlag * maximumAcceleration;
                    desiredVelocity = directionFlag * maximumAcceleration * time;
                    desiredPosition = initialPosition + (directionFlag * 0.5 * maximumAcceleration * time * time);
                }
                else if (time >= accelerationTime && time < (accelerationTime + cruiseTime))
                {
                    desiredAcceleration = 0;
                    desiredVelocity = directionFlag * maximumVelocity;
                    // This is the distance covered while cruising minus the distance lost during
                    // the ramp, v*t - v²/(2a), so it joins the acceleration phase without a jump.
                    desiredPosition = initialPosition + (directionFlag * ((maximumVelocity * time) - (maximumVelocity * maximumVelocity / (2.0 * maximumAcceleration))));
                }
                else if (time >= (accelerationTime + cruiseTime) && time < trajectoryTime)
                {
                    desiredAcceleration = -directionFlag * maximumAcceleration;
                    desiredVelocity = directionFlag * maximumAcceleration * (trajectoryTime - time);
                    // Total distance minus the remaining braking distance, a·(T-t)²/2, so the
                    // position reaches the full distance exactly at trajectoryTime.
                    double calculation = ((2.0 * maximumAcceleration * trajectoryTime * maximumVelocity) - (2.0 * maximumVelocity * maximumVelocity) - (Math.Pow(maximumAcceleration, 2.0) * (Math.Pow(time - trajectoryTime, 2.0)))) / (2.0 * maximumAcceleration);
                    desiredPosition = initialPosition + (directionFlag * calculation);
                }
                else
                {
                    // Reached only by the closing sample at t == trajectoryTime, which pins the
                    // end point to finalPosition.
                    desiredAcceleration = 0;
                    desiredVelocity = 0;
                    desiredPosition = finalPosition;
                }
                trajectory.Add(new TrajectoryPoint(desiredPosition, desiredVelocity, desiredAcceleration));
            }
            return trajectory;
        }

        /// <summary>
        /// Method to create a trajectory for a 3-dimensional vector, maintaining the 3-d direction.
        /// </summary>
        /// <param name="initialPosition">Initial position of the trajectory, should be a 3x1 EMatrix.</param>
        /// <param name="finalPosition">Final position of the trajectory, should be a 3x1 EMatrix.</param>
        /// <param name="maximumVelocity">Maximum velocity of the trajectory, should be double.</param>
        /// <param name="sampleTime">Sample time of the trajectory, should be double.</param>
        /// <returns>Returns a simulated trapezoidal trajectory.</returns>
        public static IReadOnlyCollection<TrajectoryPoint3D> GenerateTrapezoidalTrajectory(EMatrix initialPosition, EMatrix finalPosition, double maximumVelocity, double sampleTime = 0.025)
        {
            // Same profile as the one-dimensional overload, run along the straight line between
            // the two points.
            double maximumAcceleration = maximumVelocity * 0.2;

            // Determination of the triangular velocity shape, if the acceleration phase is more than 75% of the total trajectory.
            double accelerationTime = maximumVelocity / maximumAcceleration;
            if (accelerationTime >= (0.75 * ((finalPosition - initialPosition).l2norm() / maximumVelocity)))
            {
                accelerationTime = 0.75 * ((finalPosition - initialPosition).l2norm() / maximumVelocity) * 0.5;
                maximumAcceleration = maximumVelocity * (1 / accelerationTime);
            }

            double cruiseTime = ((finalPosition - initialPosition).l2norm() - (maximumVelocity * accelerationTime)) / maximumVelocity;
            double trajectoryTime = cruiseTime + (2.0 * accelerationTime);

            List<double> timeVector = TimeVector.CreateTimeVector(0, trajectoryTime, sampleTime).ToList();
            List<TrajectoryPoint3D> trajectory = new List<TrajectoryPoint3D>();

            // Unit direction vector. Equal start and end points give a zero norm, so the division
            // has no finite result.
            EMatrix deltaEMatrix = (finalPosition - initialPosition) / (finalPosition - initialPosition).l2norm();

            EMatrix desiredPosition;
            EMatrix desiredVelocity;
            EMatrix desiredAcceleration;
            for (int i = 0; i < timeVector.Count; i++)
            {
                double time = timeVector[i];
                if (time < accelerationTime)
                {
                    desiredAcceleration = deltaEMatrix * maximumAcceleration;
                    desiredVelocity = deltaEMatrix * maximumAcceleration * time;
                    desiredPosition = initialPosition + (deltaEMatrix * 0.5 * maximumAcceleration * time * time);
                }
                else if (time >= accelerationTime && time < (accelerationTime + cruiseTime))
                {
                    desiredAcceleration = new EMatrix(3, 1);
                    desiredVelocity = deltaEMatrix * maximumVelocity;
                    desiredPosition = initialPosition + (deltaEMatrix * ((maximumVelocity * time) - (maximumVelocity * maximumVelocity / (2.0 * maximumAcceleration))));
                }
                else if (time >= (accelerationTime + cruiseTime) && time < trajectoryTime)
                {
                    desiredAcceleration = -deltaEMatrix * maximumAcceleration;
                    desiredVelocity = deltaEMatrix * maximumAcceleration * (trajectoryTime - time);
                    double calculation = ((2.0 * maximumAcceleration * trajectoryTime * maximumVelocity) - (2.0 * maximumVelocity * maximumVelocity) - (Math.Pow(maximumAcceleration, 2.0) * (Math.Pow(time - trajectoryTime, 2.0)))) / (2.0 * maximumAcceleration);
                    desiredPosition = initialPosition + (deltaEMatrix * calculation);
                }
                else
                {
                    desiredAcceleration = new EMatrix(3, 1);
                    desiredVelocity = new EMatrix(3, 1);
                    desiredPosition = finalPosition;
                }
                trajectory.Add(new TrajectoryPoint3D(desiredPosition, desiredVelocity, desiredAcceleration));
            }
            return trajectory;
        }

        /// <summary>
        /// Method to create a trajectory for a 3-dimensional vector, maintaining the 3-d direction.
        /// </summary>
        /// <param name="initialPosition">Initial position of the trajectory, should be a 3x1 EMatrix.</param>
        /// <param name="finalPosition">Final position of the trajectory, should be a 3x1 EMatrix.</param>
        /// <param name="initialVelocity">Initial velocity of the trajectory, should be double.</param>
        /// <param name="maximumVelocity">Maximum velocity of the trajectory, should be double.</param>
        /// <param name="sampleTime">Sample time of the trajectory, should be double.</param>
        /// <returns>Returns a simulated trapezoidal trajectory.</returns>
        public static IReadOnlyCollection<TrajectoryPoint3D> GenerateTrapezoidalTrajectory(EMatrix initialPosition, EMatrix finalPosition, double initialVelocity, double maximumVelocity, double sampleTime = 0.025)
        {
            double maximumAcceleration = maximumVelocity * 0.2;

            // Only the ramp up starts from initialVelocity. The ramp down always runs from
            // maximumVelocity to zero.
            double accelerationTime = Math.Abs(maximumVelocity - initialVelocity) / maximumAcceleration;
            double decelerationTime = maximumVelocity / maximumAcceleration;
            if (accelerationTime >= (0.75 * ((finalPosition - initialPosition).l2norm() / maximumVelocity)))
            {
                accelerationTime = 0.75 * ((finalPosition - initialPosition).l2norm() / maximumVelocity) * 0.5;
                maximumAcceleration = maximumVelocity * (1 / accelerationTime);
                decelerationTime = maximumVelocity / maximumAcceleration;
            }

            // Cruise time is the distance left after both ramps, the ramp up counted from the
            // initial velocity and the ramp down as a·t²/2, divided by the cruise speed.
            double cruiseTime = ((finalPosition - initialPosition).l2norm() - (initialVelocity * accelerationTime) - (0.5 * Math.Sign(maximumVelocity - initialVelocity) * maximumAcceleration * accelerationTime * accelerationTime) - (0.5 * maximumAcceleration * decelerationTime * decelerationTime)) / maximumVelocity;
            double trajectoryTime = cruiseTime + accelerationTime + decelerationTime;

            List<double> timeVector = TimeVector.CreateTimeVector(0, trajectoryTime, sampleTime).ToList();
            List<TrajectoryPoint3D> trajectory = new List<TrajectoryPoint3D>();

            EMatrix deltaEMatrix = (finalPosition - initialPosition) / (finalPosition - initialPosition).l2norm();

            EMatrix desiredPosition;
            EMatrix desiredVelocity;
            EMatrix desiredAcceleration;
            // Ramp-up acceleration, toward the target when the initial velocity is below the
            // maximum velocity and against it when above.
            EMatrix rampAcceleration = deltaEMatrix * maximumAcceleration * Math.Sign(maximumVelocity - initialVelocity);

            for (int i = 0; i < timeVector.Count; i++)
            {
                double time = timeVector[i];
                if (time < accelerationTime)
                {
                    desiredAcceleration = rampAcceleration;
                    desiredVelocity = (deltaEMatrix * initialVelocity) + (rampAcceleration * time);
                    desiredPosition = initialPosition + (deltaEMatrix * initialVelocity * time) + (0.5 * rampAcceleration * time * time);
                }
                else if (time >= accelerationTime && time < (accelerationTime + cruiseTime))
                {
                    desiredAcceleration = new EMatrix(3, 1);
                    desiredVelocity = deltaEMatrix * maximumVelocity;
                    desiredPosition = initialPosition + (deltaEMatrix * initialVelocity * accelerationTime) + (0.5 * rampAcceleration * accelerationTime * accelerationTime) + (desiredVelocity * (time - accelerationTime));
                }
                else if (time >= (accelerationTime + cruiseTime) && time < trajectoryTime)
                {
                    desiredAcceleration = -deltaEMatrix * maximumAcceleration;
                    desiredVelocity = deltaEMatrix * (maximumVelocity - (maximumAcceleration * (time - (accelerationTime + cruiseTime))));
                    double calculation = ((2.0 * maximumAcceleration * trajectoryTime * maximumVelocity) - (2.0 * maximumVelocity * maximumVelocity) - (Math.Pow(maximumAcceleration, 2.0) * (Math.Pow(time - trajectoryTime, 2.0)))) / (2.0 * maximumAcceleration);
                    double calculation2 = desiredVelocity.l2norm();
                    desiredPosition = initialPosition + (deltaEMatrix * initialVelocity * accelerationTime) + (0.5 * rampAcceleration * accelerationTime * accelerationTime) + (deltaEMatrix * maximumVelocity * cruiseTime) + (deltaEMatrix * maximumVelocity * (time - accelerationTime - cruiseTime)) - (0.5 * deltaEMatrix * maximumAcceleration * ((time - accelerationTime - cruiseTime) * (time - accelerationTime - cruiseTime)));
                }
                else
                {
                    desiredAcceleration = new EMatrix(3, 1);
                    desiredVelocity = new EMatrix(3, 1);
                    desiredPosition = finalPosition;
                }
                trajectory.Add(new TrajectoryPoint3D(desiredPosition, desiredVelocity, desiredAcceleration));
            }
            return trajectory;
        }

        /// <summary>
        /// Method to create a trajectory for a 3-dimensional vector, maintaining the 3-d direction.
        /// </summary>
        /// <param name="initialPosition">Initial position of the trajectory, should be a 3x1 EMatrix.</param>
        /// <param name="finalPosition">Final position of the trajectory, should be a 3x1 EMatrix.</param>
        /// <param name="initialVelocity">Initial velocity of the trajectory, should be double.</param>
        /// <param name="finalVelocity">Final velocity of the trajectory, should be double.</param>
        /// <param name="cruiseVelocity">Cruise velocity of the trajectory, should be double.</param>
        /// <param name="accelerationReference">Reference that should be utilized as acceleration during calculations, should be double.</param>
        /// <param name="sampleTime">Sample time of the trajectory, should be double.</param>
        /// <returns>Returns a simulated trapezoidal trajectory.</returns>
        public static IReadOnlyCollection<TrajectoryPoint3D> GenerateTrapezoidalTrajectory(EMatrix initialPosition, EMatrix finalPosition, double initialVelocity, double cruiseVelocity, double finalVelocity, double accelerationReference, double sampleTime = 0.025)
        {
            // A move of zero length returns a single resting point, which also avoids dividing by
            // a zero norm further down.
            if (initialPosition.Equals(finalPosition, Double.Epsilon))
            {
                return new List<TrajectoryPoint3D>() { new TrajectoryPoint3D(initialPosition, new EMatrix(3,1), new EMatrix(3, 1)) };
            }

            // The ramp directions come from Math.Sign of the velocity differences, so only the
            // magnitude of the reference is used.
            accelerationReference = Math.Abs(accelerationReference);

            double accelerationTime = Math.Abs(cruiseVelocity - initialVelocity) / (accelerationReference);
            double desaccelerationTime = Math.Abs(cruiseVelocity - finalVelocity) / (accelerationReference);

            // Signed kinematics: with v0 = 0, vc = 1 and a = 0.5, the ramp lasts 2 s and covers 0
            // + 0.5 * 1 * 4 / 2 = 1.
            double accelerationDistance = ((initialVelocity * accelerationTime) + (accelerationReference * Math.Sign(cruiseVelocity - initialVelocity) * Math.Pow(accelerationTime, 2.0) / 2));
            double desaccelerationDistance = ((cruiseVelocity * desaccelerationTime) + (accelerationReference * Math.Sign(finalVelocity - cruiseVelocity) * Math.Pow(desaccelerationTime, 2.0) / 2));

            bool recalculateCruiseVelocity = accelerationDistance + desaccelerationDistance >= (finalPosition - initialPosition).l2norm();

            // Lowers the cruise speed in steps of 0.005 until the two ramps fit strictly inside
            // the distance, leaving a cruise time above zero.
            while (recalculateCruiseVelocity)
            {
                cruiseVelocity -= 0.005;

                accelerationTime = Math.Abs(cruiseVelocity - initialVelocity) / (accelerationReference);
                desaccelerationTime = Math.Abs(cruiseVelocity - finalVelocity) / (accelerationReference);

                accelerationDistance = ((initialVelocity * accelerationTime) + (accelerationReference * Math.Sign(cruiseVelocity - initialVelocity) * Math.Pow(accelerationTime, 2.0) / 2));
                desaccelerationDistance = ((cruiseVelocity * desaccelerationTime) + (accelerationReference * Math.Sign(finalVelocity - cruiseVelocity) * Math.Pow(desaccelerationTime, 2.0) / 2));

                recalculateCruiseVelocity = accelerationDistance + desaccelerationDistance >= (finalPosition - initialPosition).l2norm();
            }

            // Divides by the cruise speed that remains after the loop above.
            double cruiseTime = ((finalPosition - initialPosition).l2norm() - accelerationDistance - desaccelerationDistance) / cruiseVelocity;
            double trajectoryTime = cruiseTime + accelerationTime + desaccelerationTime;

            List<double> timeVector = TimeVector.CreateTimeVector(0, trajectoryTime, sampleTime).ToList();
            List<TrajectoryPoint3D> trajectory = new List<TrajectoryPoint3D>();

            EMatrix deltaEMatrix = (finalPosition - initialPosition) / (finalPosition - initialPosition).l2norm();

            EMatrix desiredPosition;
            EMatrix desiredVelocity;
            EMatrix desiredAcceleration = deltaEMatrix * accelerationReference;

            for (int i = 0; i < timeVector.Count; i++)
            {
                double time = timeVector[i];

                if (time < accelerationTime)
                {
                    desiredAcceleration = deltaEMatrix * accelerationReference * Math.Sign(cruiseVelocity - initialVelocity);
                    desiredVelocity = deltaEMatrix * (initialVelocity + accelerationReference * time * Math.Sign(cruiseVelocity - initialVelocity));
                    desiredPosition = initialPosition + deltaEMatrix * ((initialVelocity * time) + (0.5 * accelerationReference * time * time * Math.Sign(cruiseVelocity - initialVelocity)));
                }
                else if (time >= accelerationTime && time < (accelerationTime + cruiseTime))
                {
                    desiredAcceleration = deltaEMatrix * 0;
                    desiredVelocity = deltaEMatrix * cruiseVelocity;
                    desiredPosition = initialPosition + deltaEMatrix * accelerationDistance + desiredVelocity * (time - accelerationTime);
                }
                else if (time >= (accelerationTime + cruiseTime) && time <= trajectoryTime)
                {
                    desiredAcceleration = deltaEMatrix * accelerationReference * Math.Sign(finalVelocity - cruiseVelocity);
                    desiredVelocity = deltaEMatrix * (cruiseVelocity + accelerationReference * (time - accelerationTime - cruiseTime) * Math.Sign(finalVelocity - cruiseVelocity));
                    desiredPosition = initialPosition + deltaEMatrix * (accelerationDistance + cruiseVelocity * cruiseTime);
                    desiredPosition += deltaEMatrix * (((time - accelerationTime - cruiseTime) * cruiseVelocity) + (0.5 * accelerationReference * (time - accelerationTime - cruiseTime) * (time - accelerationTime - cruiseTime) * Math.Sign(finalVelocity - cruiseVelocity)));
                }
                else
                {
                    desiredAcceleration = new EMatrix(3, 1);
                    desiredVelocity = new EMatrix(3, 1);
                    desiredPosition = finalPosition;
                }

                trajectory.Add(new TrajectoryPoint3D(desiredPosition, desiredVelocity, desiredAcceleration));
            }
            return trajectory;
        }
    }
}
