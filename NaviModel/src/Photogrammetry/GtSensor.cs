/*
 * Contract that takes an EMatrix and returns a measured EMatrix, and exposes pos_auv as an
 * EMatrix.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.Photogrammetry
{
    interface GtSensor
    {
        EMatrix Measure(EMatrix gtH_auv_world);
        EMatrix pos_auv { get; }
    }
}
