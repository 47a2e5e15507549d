namespace Alvetro.Common.MGeometry.KalmanSE23
{
    /// <summary>
    /// The pinhole camera of the SE2(3) sensors: the KalmanFilter namespace's camera (its 3x3
    /// intrinsic matrix, projection and image Jacobian), so the ground-truth sensors take it too.
    /// </summary>
    public class Camera : KalmanFilter.Camera
    {
        public Camera(double f1, double f2, double ppx, double ppy) : base(f1, f2, ppx, ppy)
        {
        }
    }
}
