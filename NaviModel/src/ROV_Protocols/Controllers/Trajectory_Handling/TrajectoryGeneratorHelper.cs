using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Trajectory_Handling
{
    /// <summary>
    /// Class created to implement methods that facilitate the creation of trajectories.
    /// </summary>
    public static class TrajectoryGeneratorHelper
    {
        /// <summary>
        /// Method to calculate parameters for a fifth grade polynomial.
        /// </summary>
        /// <param name="initialPosition">Initial position of the trajectory, should be double.</param>
        /// <param name="finalPosition">Final position of the trajectory, should be double.</param>
        /// <param name="initialTime">Initial time of the trajectory, should be double.</param>
        /// <param name="finalTime">Final time of the trajectory, should be double.</param>
        /// <returns>Returns six parameters that create a fifth grade polynomial.</returns>
        public static IReadOnlyCollection<double> CalculatePolynomialParametersOrder5(double initialPosition, double finalPosition, double initialTime, double finalTime)
        {
            // The rows hold position, velocity and acceleration at initialTime and then at
            // finalTime. Solving gives coefficients a0..a5 with zero velocity and zero
            // acceleration at both ends.
            EMatrix timeMatrix = new EMatrix(6, 6);

            timeMatrix.Add(1); timeMatrix.Add(initialTime); timeMatrix.Add(Math.Pow(initialTime, 2)); timeMatrix.Add(Math.Pow(initialTime, 3)); timeMatrix.Add(Math.Pow(initialTime, 4)); timeMatrix.Add(Math.Pow(initialTime, 5));
            timeMatrix.Add(0); timeMatrix.Add(1); timeMatrix.Add(2 * initialTime); timeMatrix.Add(3 * Math.Pow(initialTime, 2)); timeMatrix.Add(4 * Math.Pow(initialTime, 3)); timeMatrix.Add(5 * Math.Pow(initialTime, 4));
            timeMatrix.Add(0); timeMatrix.Add(0); timeMatrix.Add(2); timeMatrix.Add(6 * initialTime); timeMatrix.Add(12 * Math.Pow(initialTime, 2)); timeMatrix.Add(20 * Math.Pow(initialTime, 3));

            timeMatrix.Add(1); timeMatrix.Add(finalTime); timeMatrix.Add(Math.Pow(finalTime, 2)); timeMatrix.Add(Math.Pow(finalTime, 3)); timeMatrix.Add(Math.Pow(finalTime, 4)); timeMatrix.Add(Math.Pow(finalTime, 5));
            timeMatrix.Add(0); timeMatrix.Add(1); timeMatrix.Add(2 * finalTime); timeMatrix.Add(3 * Math.Pow(finalTime, 2)); timeMatrix.Add(4 * Math.Pow(finalTime, 3)); timeMatrix.Add(5 * Math.Pow(finalTime, 4));
            timeMatrix.Add(0); timeMatrix.Add(0); timeMatrix.Add(2); timeMatrix.Add(6 * finalTime); timeMatrix.Add(12 * Math.Pow(finalTime, 2)); timeMatrix.Add(20 * Math.Pow(finalTime, 3));

            // The targets are the two positions, with velocity and acceleration both zero at each
            // end.
            EMatrix positionsMatrix = new EMatrix(6, 1) { initialPosition, 0, 0, finalPosition, 0, 0 };

            // The matrix is singular when initialTime equals finalTime, because the two sets of
            // rows are then the same.
            EMatrix response = timeMatrix.i() * positionsMatrix;

            List<double> parameters = new List<double>();
            foreach (double parameter in response)
            {
                parameters.Add(parameter);
            }
            return parameters;
        }
    }
}
