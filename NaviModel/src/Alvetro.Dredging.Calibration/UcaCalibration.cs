using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Dredging.Calibration
{
    /// <summary>
    /// UCA calibration of an excavator from its setup geometry. Link i runs from position i to
    /// position i + 1 (position 0 is the root) with the arm length i; its calibration angle (deg, x)
    /// is the elevation the positions give the link less the link's set angle about X. The bucket
    /// is the last link. No file shows the UCA method: this rule is the program's own.
    /// </summary>
    public class UcaCalibration
    {
        public enum CalibrationTypes
        {
            SingleBucket,
        }

        private readonly ICalibrationSetup setup;
        private readonly List<EVector3D> calibrationAngles = new List<EVector3D>();

        public UcaCalibration(ICalibrationSetup setup, CalibrationTypes calibrationType)
        {
            // Single bucket is the only calibration type.
            this.setup = setup;
        }

        /// <summary>False when the setup has no links or its positions do not pair with its links.</summary>
        public bool PerformCalibration()
        {
            calibrationAngles.Clear();
            setup.UpdateReadings();
            List<EVector3D> angles = setup.GetLinkAngles();
            List<EVector3D> positions = setup.GetLinkPositions();
            List<double> lengths = setup.GetArmLengths();
            if (angles.Count == 0 || positions.Count != angles.Count + 1 || lengths.Count != angles.Count)
            {
                return false;
            }
            // A right-handed vector hierarchy mirrors Z (see VectorHierarchy.UpdatePosition), so
            // there the elevation is counted downwards to match the set angles.
            double sign = setup.GetCoordinateSystem() == CoordinateSystem.RightHanded ? -1 : 1;
            for (int i = 0; i < angles.Count; i++)
            {
                EVector3D link = positions[i + 1] - positions[i];
                double elevation = Math.Asin(link.z / lengths[i]) * 180 / Math.PI;
                calibrationAngles.Add(new EVector3D(sign * elevation - angles[i].x, 0, 0));
            }
            return true;
        }

        public List<EVector3D> GetCalibrationAngleList()
        {
            return calibrationAngles;
        }

        /// <summary>Single bucket: the bucket is the last link of the setup.</summary>
        public EVector3D GetBucketCalibrationAngle()
        {
            return calibrationAngles[calibrationAngles.Count - 1];
        }
    }
}
