using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Dredging.Calibration
{
    /// <summary>
    /// The geometry an excavator calibration reads: per link its angles and position (metres,
    /// root first) and arm length, and the handedness of the setup's coordinate system.
    /// </summary>
    public interface ICalibrationSetup
    {
        /// <summary>Reads the current link geometry into the lists the getters return.</summary>
        void UpdateReadings();
        List<EVector3D> GetLinkAngles();
        List<EVector3D> GetLinkPositions();
        List<double> GetArmLengths();
        CoordinateSystem GetCoordinateSystem();
    }
}
