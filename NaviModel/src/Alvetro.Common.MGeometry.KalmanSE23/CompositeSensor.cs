/*
 * Combines member sensors into one: Jacobians, predicted measurements and errors are computed per
 * member and stacked in list order, so the row blocks line up with the stacked noise.
 */
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry.KalmanSE23
{
    /// <summary>
    /// Stacks several sensors into one measurement, as the KalmanFilter namespace's
    /// CompositeSensor: Noise() is the block diagonal of the members' noise; the first member
    /// gives the initial state (an empty list throws there).
    /// </summary>
    public class CompositeSensor : Sensor
    {
        private readonly List<Sensor> sensors;

        public CompositeSensor(List<Sensor> sensors)
        {
            // The list is held by reference, but the noise below is computed once here, so a
            // member added later joins the stacked results without adding to the noise.
            this.sensors = sensors;
            List<EMatrix> noiseList = new List<EMatrix>();
            foreach (Sensor s in sensors)
            {
                noiseList.Add(s.Noise());
            }
            SetProcessNoise(EMatrix.BlkDiag(noiseList));
        }

        public override EMatrix CalculateJacobian(State state)
        {
            List<EMatrix> jacobians = new List<EMatrix>();
            foreach (Sensor s in sensors)
            {
                jacobians.Add(s.CalculateJacobian(state));
            }
            return EMatrix.StackY(jacobians);
        }

        public override State InitialValues(EMatrix measure)
        {
            return sensors[0].InitialValues(measure);
        }

        public override EMatrix MeasurementError(EMatrix measure, State state)
        {
            List<EMatrix> errors = new List<EMatrix>();
            int sumY = 0;
            foreach (Sensor s in sensors)
            {
                errors.Add(s.MeasurementError(measure.block(s.Noise().Y, 1)[sumY, 0], state));
                // sumY is the running row offset into the stacked measurement: with members whose
                // noise has 3 and 2 rows, the first reads from offset 0 and the second from offset
                // 3.
                sumY += s.Noise().Y;
            }
            return EMatrix.StackY(errors);
        }

        public override EMatrix PredictMeasuremnt(State state)
        {
            List<EMatrix> predictions = new List<EMatrix>();
            foreach (Sensor s in sensors)
            {
                predictions.Add(s.PredictMeasuremnt(state));
            }
            return EMatrix.StackY(predictions);
        }
    }
}
