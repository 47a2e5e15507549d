/*
 * Rotation-group tools on 3x3 matrices and 3x1 rotation vectors. skew and iskew convert between
 * vectors and cross-product matrices, and exp is the Rodrigues formula. logm inverts exp: it
 * normalizes the scale and takes a closed-form first guess, using a separate branch near a
 * half-turn. It then refines that guess with jacobianInv and a recursive logm of the residual
 * until exp of the result reproduces the input. trace and MaxIndex serve that logarithm.
 */
using System;

namespace Alvetro.Common.MGeometry
{
    public class SO3
    {
        public class TF : EMatrix
        {
            public TF(EMatrix t) : base(t)
            {
            }

            public TF() : base(3, 3, EMatrix.Eye(3).GetData())
            {
            }
        }

        public class Twist : EMatrix
        {
            public Twist(EMatrix t) : base(t)
            {
            }

            public Twist() : base(3, 1)
            {
            }
        }

        public static EMatrix jacobianInv(EMatrix omega)
        {
            return jacobianInv(new Twist(omega));
        }
        /// <summary>
        /// Inverse left Jacobian I - 0.5*skew + C*skew^2. C switches to its series below theta^2 =
        /// 1e-4, a tighter cut than exp's 1e-3. With omega = 0 the result is I.
        /// </summary>
        public static EMatrix jacobianInv(Twist omega)
        {
            EMatrix res = EMatrix.Eye(3);

            double theta2 = (omega.t() * (EMatrix)omega)[0, 0];
            double theta = Math.Sqrt(theta2);
            double ct = Math.Cos(theta);
            double st = Math.Sin(theta);
            bool smalltheta = theta2 < 1e-4;

            EMatrix Sw = skew(omega);
            EMatrix Sw2 = Sw * Sw;

            double C = (smalltheta) ? 1.0 / 12.0 + theta2 / 720.0 : 1.0 / theta2 - st / (2 * theta * (1 - ct));

            return res - 0.5 * Sw + C * Sw2;
        }

        public static EMatrix skew(EMatrix omega)
        {
            return skew(new Twist(omega));
        }
        /// <summary>
        /// Cross-product matrix, so skew(a) * b equals a x b for a 3x1 b.
        /// </summary>
        public static EMatrix skew(Twist omega)
        {
            return new EMatrix(3, 3, new double[]{0, -omega[2,0], omega[1,0],
                                                  omega[2,0], 0, -omega[0,0],
                                                  -omega[1,0], omega[0,0], 0});
        }
        public static EMatrix iskew(EMatrix x)
        {
            return iskew(new TF(x));
        }
        /// <summary>
        /// Averages each antisymmetric pair; for a rotation by theta about unit axis a it returns
        /// sin(theta)*a.
        /// </summary>
        public static EMatrix iskew(TF x)
        {
            return new EMatrix(3, 1, new double[]{0.5 * (x[2, 1] - x[1, 2]),
                                                  0.5 * (x[0, 2] - x[2, 0]),
                                                  0.5 * (x[1, 0] - x[0, 1])});
        }

        public static Twist logm(EMatrix x)
        {
            return logm(new TF(x));
        }

        /// <summary>
        /// Sums the entries whose row equals their column. Non-square input throws.
        /// </summary>
        public static double trace(EMatrix mat)
        {
            if (mat.Y == mat.X)
            {
                double trace = 0;
                for (int x = 0; x < mat.X; x++)
                {
                    for (int y = 0; y < mat.Y; y++)
                    {
                        if (x == y) trace += mat[x, y];
                    }
                }

                return trace;
            }
            else throw new System.IO.InvalidDataException();
        }

        /// <summary>
        /// Returns the row and column of the largest entry, scanning column by column and keeping
        /// the first on ties. It returns (-1, -1) when the matrix is empty or no entry exceeds
        /// negative infinity, for example when all entries are NaN.
        /// </summary>
        private static Tuple<int, int> MaxIndex(EMatrix mat)
        {
            Tuple<int, int> maxidx = new Tuple<int, int>(-1, -1);
            double highestvalue = Double.NegativeInfinity;
            for (int x = 0; x < mat.X; x++)
            {
                for (int y = 0; y < mat.Y; y++)
                {
                    if (mat[y, x] > highestvalue)
                    {
                        highestvalue = mat[y, x];
                        maxidx = new Tuple<int, int>(y, x);
                    }
                }
            }
            return maxidx;
        }

        public static EMatrix exp(EMatrix x)
        {
            return exp(new Twist(x));
        }

        /// <summary>
        /// Rodrigues form I + A*S + B*S^2, with A = sin/theta and B = (1 - cos)/theta^2, or their
        /// series below 1e-3. Example: x = (0, 0, pi/2) gives A = 2/pi and B = 4/pi^2, and the
        /// result is [[0,-1,0],[1,0,0],[0,0,1]], a quarter-turn about z.
        /// </summary>
        public static EMatrix exp(Twist x)
        {
            EMatrix R = EMatrix.Eye(3);

            double th2 = (x.t() * (EMatrix)x)[0, 0];
            double th = Math.Sqrt(th2);
            bool smalltheta = th2 < 1e-3;

            EMatrix Sw = skew(x);
            EMatrix Sw2 = Sw * Sw;

            double A = smalltheta ? 1.0 - th2 / 6.0 : Math.Sin(th) / th;
            double B = smalltheta ? 0.5 - th2 / 24.0 : (1.0 - Math.Cos(th)) / th2;


            return R + A * Sw + B * Sw2;
        }

        public static Twist logm(TF _R)
        {
            // The cube root of the determinant rescales a uniformly scaled rotation to determinant
            // 1.
            double scale = Math.Pow(_R.det(), 1.0 / 3.0);

            EMatrix _Ra = (EMatrix)_R / scale;

            EMatrix Id = EMatrix.Eye(3);

            EMatrix res = iskew(_Ra);

            double trace2 = (trace(_Ra) - 1.0) / 2.0;

            // Clamping into [-1, 1] keeps rounding from making Acos return NaN.
            if (trace2 > 1.0) trace2 = 1.0;
            if (trace2 < -1.0) trace2 = -1.0;

            double th = Math.Acos(trace2);
            // max rotation angle, 180 deg = PI

            EMatrix r;

            if (!(Math.Abs(-1 - trace2) < 0.001))
            {
                // Away from a half-turn, iskew gives sin(th) times the axis, so multiplying by
                // th/sin(th) yields th times the axis. Below th = 1e-3 the factor is taken as 1.
                double th2 = (th < 1e-3) ? 1.0 : th / Math.Sin(th);
                res *= th2;

                r = _Ra * (exp(res)).t();

            }
            else
            {

                // Near a half-turn sin(th) is almost zero, so the axis comes from (R + I)/2
                // instead, which equals axis*axis^T at exactly pi. Square roots of its diagonal
                // give the component sizes, and NaN from slightly negative entries becomes 0. Each
                // sign is taken from the row of the largest component, whose entries carry the
                // sign of each component.
                EMatrix sum = 0.5 * (_Ra + Id);

                res = new EMatrix(3, 1);
                res[0, 0] = Math.Sqrt(sum[0, 0]);
                res[1, 0] = Math.Sqrt(sum[1, 1]);
                res[2, 0] = Math.Sqrt(sum[2, 2]);

                int i;
                for (i = 0; i < 3; i++)
                    if (Double.IsNaN(res[i, 0])) res[i, 0] = 0;

                int maxi = MaxIndex(res).Item1;

                i = 3;
                while (i-- > 0)
                    res[i, 0] = ((sum[maxi, i] < 0) ? -1 : 1) * res[i, 0];

                res *= Math.Abs(th);

                r = _Ra * (exp(res)).t();
            }



            // r is the remaining rotation R*exp(res)^T. Each pass adds the inverse Jacobian times
            // log(r) until r is within 1e-8 of I. The recursive logm receives r near I, so it
            // takes the first branch.
            while ((r - Id).l2norm() > 1e-8)
            {
                res += jacobianInv(res) * (EMatrix)logm(r);

                r = _Ra * (exp(res)).t();

            }




            return new Twist(res);
        }
    }
}
