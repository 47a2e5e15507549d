using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Trajectory_Handling
{
    /// <summary>
    /// Class created to aid in the determination of trajectories, creating a generic time vector.
    /// </summary>
    public static class TimeVector
    {
        /// <summary>
        /// Method to create a time vector.
        /// </summary>
        /// <param name="initialTime">Initial time of the vector, should be double.</param>
        /// <param name="finalTime">Final time of the vector, should be double.</param>
        /// <param name="timeStep">Time step of the vector, should be double.</param>
        /// <returns>Returns a time vector.</returns>
        public static IReadOnlyCollection<double> CreateTimeVector(double initialTime, double finalTime, double timeStep)
        {
            // Negative inputs are rejected. A zero timeStep does not advance time, so the loop
            // would never end while finalTime is above initialTime.
            if (initialTime < 0 || finalTime < 0 || timeStep < 0)
            {
                throw new Exception("Negative time.");
            }

            List<double> TimeVector = new List<double>();
            // Each step is rounded to 3 decimals so that summing floating-point values does not
            // drift. A timeStep below 0.0005 rounds away to nothing and would stall the loop.
            for (double time = initialTime; time < finalTime; time = Math.Round(time + timeStep, 3))
            {
                TimeVector.Add(time);
            }
            // finalTime is always appended, even when it falls within one step of the previous
            // sample. When finalTime <= initialTime the vector holds only finalTime.
            TimeVector.Add(finalTime);
            return TimeVector;
        }
    }
}
