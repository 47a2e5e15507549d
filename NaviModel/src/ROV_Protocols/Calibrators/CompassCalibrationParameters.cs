/*
 * Holds compass calibration values: a 3x1 offset, a radius, a scale factor, and the soft-iron
 * matrix stored as three diagonal and three off-diagonal entries. SoftIron expands these entries
 * into a symmetric 3x3 matrix each time it is read.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.Calibrators
{
    class CompassCalibrationParameters
    {
        internal double radius;
        internal EMatrix offset;
        internal EMatrix diag;
        internal EMatrix offdiag;
        internal double scaleFactor;

        public EMatrix SoftIron
        {
            get
            {
                // Each off-diagonal entry fills both mirrored positions: offdiag[0,0] goes at
                // (0,1) and (1,0), offdiag[1,0] at (0,2) and (2,0), and offdiag[2,0] at (1,2) and
                // (2,1).
                return new EMatrix(3, 3)
                {
                    diag[0,0], offdiag[0,0], offdiag[1,0],
                    offdiag[0,0], diag[1,0], offdiag[2,0],
                    offdiag[1,0], offdiag[2,0], diag[2,0]
                };
            }
        }
        public EMatrix Offset
        {
            get { return offset; }
        }

        internal CompassCalibrationParameters(EMatrix diag, EMatrix offdiag, EMatrix offset, double radius, double scaleFactor)
        {
            this.offset = offset;
            this.diag = diag;
            this.offdiag = offdiag;
            this.radius = radius;
            this.scaleFactor = scaleFactor;
        }

        public CompassCalibrationParameters()
        {
            offset = new EMatrix(3, 1);
            // The diagonal starts at ones, while the offset and offdiag are built as 3x1 matrices
            // without initial values.
            diag = new EMatrix(3, 1) { 1, 1, 1 };
            offdiag = new EMatrix(3, 1);
            radius = 1800;
            scaleFactor = 1;
        }

        internal CompassCalibrationParameters(CompassCalibrationParameters parameters)
        {
            radius = parameters.radius;
            offset = parameters.offset;
            diag = parameters.diag;
            offdiag = parameters.offdiag;
            scaleFactor = parameters.scaleFactor;
        }
    }
}
