/*
 * Pinhole camera model holding a 3×3 intrinsic matrix whose focal lengths and principal point are
 * properties that read and write its entries. project maps a camera-frame point to image
 * coordinates, and CalculateJacobian gives the 2×3 derivative of that mapping, which CameraPoint
 * uses.
 */
namespace Alvetro.Common.MGeometry.KalmanFilter
{
    public class Camera
    {
        public double f1
        {
            get { return projectionMatrix[0, 0]; }
            set { projectionMatrix[0, 0] = value; }
        }
        public double f2
        {
            get { return projectionMatrix[1, 1]; }
            set { projectionMatrix[1, 1] = value; }
        }
        public double ppx
        {
            get { return projectionMatrix[0, 2]; }
            set { projectionMatrix[0, 2] = value; }
        }
        public double ppy
        {
            get { return projectionMatrix[1, 2]; }
            set { projectionMatrix[1, 2] = value; }
        }

        /// <summary>
        /// Replaced by whichever constructor runs.
        /// </summary>
        public EMatrix projectionMatrix = EMatrix.Eye(3);

        public Camera(EMatrix projectionMatrix)
        {
            this.projectionMatrix = projectionMatrix;
        }

        public Camera(double f1, double f2, double ppx, double ppy)
        {
            this.projectionMatrix = new EMatrix(3, 3){
                { f1, 0, ppx },
                { 0, f2, ppy },
                { 0, 0, 1}
            };
        }

        /// <summary>
        /// Entries are the partial derivatives of u = f1·X/Z and v = f2·Y/Z with respect to X, Y
        /// and Z, the rows of pLed_camera; Z must be non-zero. Example: f1 = f2 = 1 and the point
        /// (1, 0, 2) give [0.5, 0, −0.25; 0, 0.5, 0].
        /// </summary>
        public EMatrix CalculateJacobian(EMatrix pLed_camera)
        {
            return (new EMatrix(2, 3){
                { f1, 0, -pLed_camera[0, 0] * f1 / pLed_camera[2,0]},
                { 0, f2, -pLed_camera[1, 0] * f2 / pLed_camera[2,0]}
            })/pLed_camera[2, 0];
        }
        public EMatrix project(EMatrix pLed_camera)
        {
            return (this.projectionMatrix * pLed_camera.hnormalized()).hnormalized();
        }
    }
}
