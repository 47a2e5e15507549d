/*
 * Builds a one-dimensional point-to-point trajectory sampled at a fixed step. The move duration
 * follows from distance and average velocity, a helper supplies six polynomial coefficients for
 * that span, and each sample time becomes a TrajectoryPoint holding position, velocity and
 * acceleration. The class keeps no state between calls, so each call depends only on its
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.Controllers.Trajectory_Handling
{
    public static class PolynomialTrajectoryGenerator
    {
        /// <summary>
        /// Returns one point per entry of the time vector, in order, starting at time zero. The
        /// points carry no time stamp, so the i-th point belongs to the i-th sample time. The
        /// default sampleTime of 0.025 s gives 40 samples per second.
        /// </summary>
        public static IReadOnlyCollection<TrajectoryPoint> GenerateTrajectorySmoothVelocity(
            double                                          initialPosition,
            double                                          finalPosition,
            double                                          averageVelocity,
            double                                          sampleTime = 0.025)
        {
            double                                          initialTime      = 0;

            // The duration comes from distance over average speed: moving 2 m at 0.5 m/s takes 4
            // s. A zero average velocity would give an infinite duration and is rejected, and equal
            // positions give a zero duration.
            double                                          finalTime        = Math.Abs(initialPosition - finalPosition) / averageVelocity;
            if(double.IsInfinity(finalTime))
                throw new ArgumentOutOfRangeException(nameof(averageVelocity));
            
            var                                             polynomialParams = CalculatePolynomialParametersOrder5(
                                                                                                                       initialPosition,
                                                                                                                       finalPosition,
                                                                                                                       initialTime,
                                                                                                                       finalTime);
            // Coefficients are read by index as the factor of t raised to that index, so a0 is the
            // constant term and a5 multiplies t^5. The helper must return them in this order.
            double                                          a0        = polynomialParams.ElementAt(0);
            double                                          a1        = polynomialParams.ElementAt(1);
            double                                          a2        = polynomialParams.ElementAt(2);
            double                                          a3        = polynomialParams.ElementAt(3);
            double                                          a4        = polynomialParams.ElementAt(4);
            double                                          a5        = polynomialParams.ElementAt(5);

            // The time vector is materialised into a list once, so the sequence is enumerated a
            // single time.
            var                                             timeVector       = TimeVector.CreateTimeVector(initialTime, finalTime, sampleTime).ToList();
            var                                             trajectoryPoints = new List<TrajectoryPoint>();

            foreach(double t in timeVector)
            {
                double trajectoryPosition;
                double trajectoryVelocity;
                double trajectoryAcceleration;

                // Samples up to finalTime use the polynomial. Any sample the time vector places
                // past finalTime holds the target with zero velocity and acceleration, so the tail
                // never extrapolates the polynomial.
                if(t <= finalTime)
                {
                    //define trajectory with 5th order polynomial to have smooth velocity
                    trajectoryPosition     = a0 + a1 * t                 + a2 * t * t                          + a3 * Math.Pow(t, 3) + a4 * Math.Pow(t, 4)  + a5 * Math.Pow(t, 5);
                    // Velocity and acceleration are the first and second time derivatives of the
                    // position polynomial. For example, the term a5·t^5 becomes 5·a5·t^4 here and
                    // 20·a5·t^3 in the acceleration.
                    trajectoryVelocity     = a1 + (2 * a2) * t           + (3 * a3) * Math.Pow(t, 2)           + (4 * a4) * Math.Pow(t, 3)  + (5 * a5) * Math.Pow(t, 4);
                    trajectoryAcceleration =      (2 * a2) + (6 * a3) * t + (12 * a4) * Math.Pow(t, 2) + (20 * a5) * Math.Pow(t, 3);
                }
                else
                {
                    trajectoryPosition     = finalPosition;
                    trajectoryVelocity     = 0;
                    trajectoryAcceleration = 0;
                }

                trajectoryPoints.Add(new TrajectoryPoint(trajectoryPosition, trajectoryVelocity, trajectoryAcceleration));
            }

            return trajectoryPoints;
        }

        /// <summary>
        /// Forwards its arguments unchanged to TrajectoryGeneratorHelper. The six returned
        /// coefficients are consumed above in ascending power order.
        /// </summary>
        private static IReadOnlyCollection<double>          CalculatePolynomialParametersOrder5(
                                                                                                double initialPosition,
                                                                                                double finalPosition,
                                                                                                double initialTime,
                                                                                                double finalTime) =>
            TrajectoryGeneratorHelper.CalculatePolynomialParametersOrder5(
                                                                          initialPosition,
                                                                          finalPosition,
                                                                          initialTime,
                                                                          finalTime);
    }
}
