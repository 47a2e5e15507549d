/*
 * Holds one compass sample, an attitude matrix and a magnetic field matrix, both stored as given
 * to the constructor.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.Calibrators
{
    class CompassSample
    {
        internal EMatrix attitude;
        internal EMatrix magneticField;

        internal CompassSample(EMatrix attitude, EMatrix magneticField)
        {
            this.attitude = attitude;
            this.magneticField = magneticField;
        }
    }
}
