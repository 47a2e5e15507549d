/*
 * Combines several sensors into one by stacking their rows: Jacobians, predictions and errors are
 * concatenated in list order, and the noise is the block diagonal of each sensor's noise. A
 * combined measurement is expected to be the sensors' measurements stacked in the same order, each
 * slice sized by that sensor's noise rows.
 */
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry.KalmanFilter
{
    public class CompositeSensor : Sensor, IEnumerable<Sensor>
    {
        private List<Sensor> sensors;

        public IEnumerator<Sensor> GetEnumerator()
        {
            return sensors.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return sensors.GetEnumerator();
        }

        public void Add(Sensor x)
        {
            // Appends to the list passed to the constructor; the block-diagonal noise built there
            // is not rebuilt.
            sensors.Add(x);
        }

        public CompositeSensor(List<Sensor> sensors)
        {
            this.sensors = sensors;
            List<EMatrix> noiseList = new List<EMatrix>();
            foreach (Sensor s in sensors)
            {
                noiseList.Add(s.Noise());
            }
            SetProcessNoise(EMatrix.BlkDiag(noiseList));
        }

        public override EMatrix CalculateJacobian(EMatrix x_state){
            List<EMatrix> JacobianList = new List<EMatrix>();
            foreach (Sensor s in sensors){
                JacobianList.Add(s.CalculateJacobian(x_state));
            }
            return EMatrix.StackY(JacobianList);
        }

        public override EMatrix InitialValues(EMatrix measure)
        {
            // Uses only the first sensor, with the whole measurement; an empty list throws.
            return sensors[0].InitialValues(measure);
        }

        public override EMatrix MeasurementError(EMatrix measure, EMatrix x_state){
            List<EMatrix> a = new List<EMatrix>();
            int sumY = 0;
            foreach (Sensor s in sensors){
                // Takes Y rows starting at sumY. Example: a camera (2 rows) followed by a USBL
                // point (3 rows) reads rows 0–1, then rows 2–4.
                a.Add(s.MeasurementError(measure.block(s.Noise().Y, 1)[sumY, 0], x_state));
                sumY += s.Noise().Y;
            }
            return EMatrix.StackY(a);
        }
        
        public override EMatrix PredictMeasuremnt(EMatrix x_state){
            List<EMatrix> a = new List<EMatrix>();
            foreach (Sensor s in sensors){
                a.Add(s.PredictMeasuremnt(x_state));
            }
            return EMatrix.StackY(a);
        }
    }
}
