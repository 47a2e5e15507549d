/*
 * Holds one sensor calibration as three matrices: a 3x3 calibration matrix, a 3x1 offset and a 3x3
 * rotation matrix. It starts from identity matrices and a zero offset. Constructors and the
 * SaveCalibration overloads set these values, and the shorter overloads fill the missing parts
 * with identity before handing off to the longer ones. IsDefaultCalibration and IsDefaultOffset
 * test the current state against those defaults. Two static helpers move values between the
 * matrices and a packed 3x3 parameter matrix.
 */
using Alvetro.Common.MGeometry;
using System.Linq;

namespace NaviModel.ROV_Protocols.Calibrators
{
    #region Calibration Output Object
    public class CalibrationOutput
    {
        private EMatrix calibrationMatrix;
        private EMatrix offset;
        private EMatrix rotationMatrix;

        public EMatrix CalibrationMatrix
        {
            get { return calibrationMatrix; }
        }

        public EMatrix Offset
        {
            get { return offset; }
        }

        public EMatrix RotationMatrix
        {
            get { return rotationMatrix; }
        }

        /// <summary>
        /// Identity rotation used by the two-matrix constructor, which takes no rotation argument.
        /// </summary>
        readonly private EMatrix DefaultRotationMatrix = new EMatrix(3, 3) { 1, 0, 0, 0, 1, 0, 0, 0, 1 };

        public CalibrationOutput()
        {
            InitializeDefaultCalibration();
        }

        public bool IsDefaultCalibration
        {
            get
            {
                // Compares with a fresh identity using a tolerance of double.Epsilon, so only a
                // calibration matching the identity to within the smallest positive double counts
                // as default.
                if (calibrationMatrix.Equals(new EMatrix(3, 3) { 1, 0, 0, 0, 1, 0, 0, 0, 1 }, double.Epsilon))
                    return true;
                else
                    return false;
            }
        }
        public bool IsDefaultOffset
        {
            get
            {
                // Checks every element of the offset through LINQ; any nonzero entry, however
                // small, means the offset is not default.
                if (offset.All(value => value == 0))
                    return true;
                else
                    return false;
            }
        }
        public CalibrationOutput(CalibrationOutput calibrationOutput)
        {
            this.calibrationMatrix = calibrationOutput.CalibrationMatrix;
            this.rotationMatrix = calibrationOutput.RotationMatrix;
            this.offset = calibrationOutput.Offset;
        }

        public CalibrationOutput(EMatrix calibrationMatrix, EMatrix offset, EMatrix rotationMatrix)
        {
            this.calibrationMatrix = calibrationMatrix;
            this.offset = offset;
            this.rotationMatrix = rotationMatrix;
        }

        public CalibrationOutput(EMatrix calibrationMatrix, EMatrix offset)
        {
            this.calibrationMatrix = calibrationMatrix;
            this.offset = offset;
            this.rotationMatrix = DefaultRotationMatrix;
        }

        public void SaveCalibration(EMatrix calibrationMatrix, EMatrix offset, EMatrix rotationMatrix)
        {
            this.calibrationMatrix = calibrationMatrix;
            this.offset = offset;
            this.rotationMatrix = rotationMatrix;
        }

        public void SaveCalibration(EMatrix calibrationMatrix, EMatrix offset)
        {
            // Saving only calibration and offset always resets the rotation to identity.
            EMatrix rotationMatrix = new EMatrix(3, 3) { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            SaveCalibration(calibrationMatrix, offset, rotationMatrix);
        }

        public void SaveCalibration(EMatrix offset)
        {
            EMatrix rotationMatrix = new EMatrix(3, 3) { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            // Passes the identity as the calibration matrix, so saving an offset alone also resets
            // calibration and, through the two-argument overload, rotation to identity.
            SaveCalibration(rotationMatrix, offset);
        }

        /// <summary>
        /// Restores the state built by the parameterless constructor, which is the state both
        /// default checks compare against.
        /// </summary>
        public void InitializeDefaultCalibration()
        {
            offset = new EMatrix(3, 1) { 0, 0, 0 };
            calibrationMatrix = new EMatrix(3, 3) { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            rotationMatrix = new EMatrix(3, 3) { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
        }

        public static void CreateParametersFromCalibrationAndOffset(out EMatrix parameters, EMatrix calibration, EMatrix offset)
        {
            // Packs nine values in initializer order: the three offset entries, then the
            // calibration diagonal (0,0), (1,1), (2,2), then the entries below the diagonal (1,0),
            // (2,0), (2,1); entries above the diagonal are not stored.
            parameters = new EMatrix(3, 3)
            {
                offset[0, 0], offset[1, 0], offset[2, 0],
                calibration[0, 0], calibration[1, 1], calibration[2, 2],
                calibration[1, 0], calibration[2, 0], calibration[2, 1]
            };
        }

        public static void CreateCalibrationAndOffsetFromParameters(EMatrix parameters, out EMatrix calibration, out EMatrix offset)
        {
            // The list mirrors itself, so the result is symmetric: (0,1) and (1,0) both take
            // parameters[2,0], (0,2) and (2,0) take parameters[2,1], (1,2) and (2,1) take
            // parameters[2,2], and the diagonal takes parameters[1,0], [1,1], [1,2].
            calibration = new EMatrix(3, 3)
            {
                parameters[1,0], parameters[2,0], parameters[2,1],
                parameters[2,0], parameters[1,1], parameters[2,2],
                parameters[2,1], parameters[2,2], parameters[1,2]
            };
            // The offset takes parameters[0,0], [0,1] and [0,2].
            offset = new EMatrix(3, 1)
            {
                parameters[0,0],parameters[0,1],parameters[0,2]
            };
        }
    }
    #endregion

}
