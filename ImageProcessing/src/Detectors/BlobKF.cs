/*
 * Tracks a blob's 2D position with a constant-velocity Kalman filter whose state is [x, y, vx, vy]
 * and whose time step is one. Initiate seeds the position, Predict advances the state each frame,
 * and Update corrects it with a measured position. Reset restores x and P but keeps F, H, Q and R.
 */
using Alvetro.Common.MGeometry;

namespace ImageProcessing.Detectors
{
    public class BlobKF
    {
        public EMatrix F { get; private set; }
        public EMatrix H { get; private set; }
        public EMatrix R { get; private set; }
        public EMatrix Q { get; private set; }
        public EMatrix P { get; private set; }
        public EMatrix x { get; private set; }
        public EMatrix K { get; private set; }

        int ndim;

        public BlobKF()
        {
            Initialize();
        }

        private void Initialize()
        {
            ndim = 2;
            x = EMatrix.Zeros(ndim * 2, 1);
            F = EMatrix.Eye(ndim * 2);
            H = new EMatrix(ndim, ndim * 2);
            Q = EMatrix.Eye(ndim * 2);
            P = EMatrix.Eye(ndim * 2);
            R = EMatrix.Eye(ndim);

            double tipWidth = 1;
            double delta_t = tipWidth * 1;
            double delta_s = delta_t * 1;

            for (int i = 0; i < ndim; i++)
            {
                // Adds each velocity to its position per step, so x=5, vx=2 becomes x=7.
                F[i, ndim + i] = 1;
                H[i, i] = 1;
                R[i, i] *= 2 * 2;
            }

            for (int i = 0; i < ndim * 2; i++)
            {
                if (i >= ndim)
                {
                    // Velocity variance starts at 10000 against 10 for position, so the early
                    // updates can set the velocity almost freely.
                    P[i, i] *= 10000;
                    Q[i, i] *= tipWidth;
                }
                else
                {
                    P[i, i] *= 10;
                    Q[i, i] *= delta_s / 4;
                }
            }
            // Couples each position with its own velocity in the process noise.
            Q[0, 2] = Q[2, 0] = delta_t / 2;
            Q[1, 3] = Q[3, 1] = delta_t / 2;
        }

        public void Reset()
        {
            x = EMatrix.Zeros(ndim * 2, 1);
            P = EMatrix.Eye(ndim * 2);

            for (int i = 0; i < ndim * 2; i++)
            {
                if (i >= ndim)
                {
                    P[i, i] *= 10000;
                }
                else
                {
                    // Position variance becomes 1 here, not the 10 used in Initialize.
                    P[i, i] *= 1;
                }
            }
        }

        public void Initiate(EMatrix det)
        {
            // P is not touched, so a new track keeps the current covariance unless Reset runs.
            x.fill(0);
            for (int i = 0; i < ndim; i++)
            {
                x[i, 0] = det[i, 0];
            }
        }

        public void Initiate(EVector2D det)
        {
            x.fill(0);
            x[0, 0] = det.x;
            x[1, 0] = det.y;
        }

        public void Predict(ref EVector2D dir)
        {
            EVector2D prev = new EVector2D(x[0, 0], x[1, 0]);
            x = F * x;
            P = F * P * F.t() + Q;
            EVector2D curr = new EVector2D(x[0, 0], x[1, 0]);

            // F leaves velocity unchanged, so dir equals the velocity before the step, e.g. (2,
            // -1).
            dir = curr - prev;
        }

        public void Update(EVector2D det)
        {
            EMatrix z = new EMatrix(2, 1);
            z[0, 0] = det.x;
            z[1, 0] = det.y;

            EMatrix Ht = H.t();

            EMatrix Hx = H * x;
            EMatrix Hp = H * P * Ht;
            EMatrix S = Hp + R;
            EMatrix y = z - Hx;
            // The gain uses a pseudo-inverse of the 2x2 innovation covariance S.
            K = P * Ht * EMatrix.pinv(S, double.Epsilon);

            x = x + K * y;
            P = P - K * H * P;
        }
    }
}
