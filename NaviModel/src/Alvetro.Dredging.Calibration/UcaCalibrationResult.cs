using System;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace Alvetro.Dredging.Calibration
{
    /// <summary>
    /// The outcome of an excavator bucket calibration: the calibration angle of the bucket (deg,
    /// x holds the single-bucket angle) for the excavator setup with the given GUID. IsDirty marks
    /// a value not yet published on the live data stream (set on creation, load and setup restart).
    /// </summary>
    public class UcaCalibrationResult : ESerializable
    {
        /// <summary>Name of the calibration angle on the live data stream.</summary>
        public const string LiveDataLabel = "Bucket Calibration Angle";

        public Guid SetupGuid;
        public EVector3D BucketCalibrationAngle = new EVector3D();
        public bool IsDirty = true;

        public UcaCalibrationResult()
        { }

        public UcaCalibrationResult(Guid setupGuid, EVector3D bucketCalibrationAngle)
        {
            SetupGuid = setupGuid;
            BucketCalibrationAngle = bucketCalibrationAngle;
        }

        public void Serialize(ESerializer ser)
        {
            ser.SerializeGuid(ref SetupGuid, "SetupGuid", Guid.Empty);
            ser.SerializeVector("BucketCalibrationAngle", () => BucketCalibrationAngle, v => BucketCalibrationAngle = v, new EVector3D());
            if (ser.IsLoading()) IsDirty = true;
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        { }

        public string GetTypeName() => "UcaCalibrationResult";
    }
}
